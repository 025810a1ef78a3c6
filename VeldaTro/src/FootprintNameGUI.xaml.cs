/*
 * Modal dialog that asks for a footprint name: the OK handler sets DialogResult to true, which
 * closes the window, and FootprintName returns the text box contents.
 */
using System.Windows;
using System.Windows.Controls;

namespace VeldaTro
{
    public partial class FootprintNameGUI : Window
    {
        public FootprintNameGUI()
        {
            InitializeComponent();
        }

        public string FootprintName
        {
            get { return this.x_nameBox.Text; }
        }

        private void OKClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
