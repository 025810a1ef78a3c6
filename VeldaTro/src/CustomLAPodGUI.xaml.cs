/*
 * Dialog window with no logic beyond its markup; OK sets DialogResult to true, which closes the
 * window when it was shown modally.
 */
using System.Windows;
using System.Windows.Controls;

namespace VeldaTro
{
    /// <summary>
    /// Interaction logic for CustomLAPodGUI.xaml
    /// </summary>
    public partial class CustomLAPodGUI : Window
    {
        public CustomLAPodGUI()
        {
            InitializeComponent();
        }

        private void OKClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
