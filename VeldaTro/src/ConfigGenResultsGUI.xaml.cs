using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ConfigCreatorFramework;

namespace VeldaTro
{
    /// <summary>
    /// Interaction logic for ConfigGenResultsGUI.xaml
    /// </summary>
    public partial class ConfigGenResultsGUI : Window
    {
        /// <summary>
        /// This class controls the results view as well as allow access to view
        /// the bitmap mapping window. 
        /// </summary>
        public ConfigGenResultsGUI()
        {
            InitializeComponent();
        }

		public void SetResultsText(string results)
		{
            x_resultText.Text = results;
		}

        /// <summary>
        /// Collapsed also frees the panel's row, since that row is Auto-sized.
        /// </summary>
        public void SetBitmapInfoVisibility(System.Windows.Visibility vis)
        {
            x_bitMapInfoPanel.Visibility = vis;
        }

		private void OKClicked(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the window and makes ShowDialog return true; it throws
			// if the window was opened with Show rather than ShowDialog.
			DialogResult = true;
		}

        private void ViewMappingInfoButtonClicked(object sender, RoutedEventArgs e)
        {
            BitMapIssueGUI window = new BitMapIssueGUI();
            // Modal, so this results dialog stays blocked until the mapping window is closed.
            window.ShowDialog();
        }
    }
}
