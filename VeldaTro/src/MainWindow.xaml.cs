using System;
using System.Collections;
using System.Windows;
using Microsoft.Win32;
using MELROLOREyescanInterface;

namespace VeldaTro
{
    /// <summary>
    /// Joins the jobs: bus type, footprints, options, save and load of the setup, and creating the
    /// configuration file.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string XmlFileFilter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";

        public MainWindow()
        {
            InitializeComponent();
            // Undefined, the first member, is not offered: the signal lists need a bus type.
            IList busTypes = Utils.EnumToList(typeof(EBusType));
            busTypes.RemoveAt(0);
            x_busType.ItemsSource = busTypes;
            DataContext = MainModel.Instance;
            // The footprints can be edited only once a bus type is chosen, from the list or by Load Setup.
            MainModel.Instance.PropertyChanged += (sender, e) => x_footprints.IsEnabled = MainModel.Instance.BusType != EBusType.Undefined;
        }

        /// <summary>
        /// The options window edits a copy, which replaces the options only on OK.
        /// </summary>
        private void OptionsClicked(object sender, RoutedEventArgs e)
        {
            OptionsModel options = new OptionsModel(MainModel.Instance.Options);
            OptionsGUI optionsGUI = new OptionsGUI();
            optionsGUI.Owner = this;
            optionsGUI.BindToModel(options);
            if (optionsGUI.ShowDialog() == true)
            {
                MainModel.Instance.Options = options;
            }
        }

        private void SaveSetupClicked(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = XmlFileFilter;
            if (dialog.ShowDialog(this) != true)
                return;

            string errStr;
            if (!MainModel.Instance.Save(dialog.FileName, out errStr))
                MessageBox.Show(this, errStr, "Save Setup");
        }

        /// <summary>
        /// Load throws on a file it cannot parse, so that is reported here like its own errors.
        /// </summary>
        private void LoadSetupClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = XmlFileFilter;
            if (dialog.ShowDialog(this) != true)
                return;

            string errStr;
            try
            {
                if (!MainModel.Instance.Load(dialog.FileName, out errStr))
                    MessageBox.Show(this, errStr, "Load Setup");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Load Setup");
            }
        }

        private void CreateConfigClicked(object sender, RoutedEventArgs e)
        {
            string errStr;
            if (!ConfigCreatorEngine.Instance.DoSanityCheckAndGenerateIntermediateClassInfo(out errStr))
            {
                MessageBox.Show(this, errStr, "Create Configuration");
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = XmlFileFilter;
            if (dialog.ShowDialog(this) != true)
                return;

            ConfigCreatorEngine.Instance.CreateConfig(dialog.FileName);

            ConfigGenResultsGUI resultsGUI = new ConfigGenResultsGUI();
            resultsGUI.Owner = this;
            resultsGUI.SetResultsText(ConfigCreatorErrorLogger.Instance.GetWarningErrorResults());
            resultsGUI.SetBitmapInfoVisibility(ConfigCreatorErrorLogger.Instance.IsThereAnyBitMappingInfo() ? Visibility.Visible : Visibility.Collapsed);
            resultsGUI.ShowDialog();
        }
    }
}
