using System.Collections.Generic;
using System.Windows;
using MELROLOREyescanInterface;
using VeldaTro;

namespace ConfigCreatorFramework
{
    /// <summary>
    /// Lists what the last configuration run logged about bits and labels that found no logic
    /// analyzer channel: the bit-mapping info per bus, then the labels that were not created.
    /// </summary>
    public partial class BitMapIssueGUI : Window
    {
        public BitMapIssueGUI()
        {
            InitializeComponent();

            List<string> lines = new List<string>();
            foreach (KeyValuePair<EDDRBus, List<ConfigCreatorErrorLogger.EBitMapInfo>> busInfo in ConfigCreatorErrorLogger.Instance.BitMappingInfo)
            {
                lines.Add(busInfo.Key.GetDescription() + ":");
                foreach (ConfigCreatorErrorLogger.EBitMapInfo info in busInfo.Value)
                {
                    lines.Add("    " + info.ErrorLevel + ": " + info.Text);
                }
            }
            lines.AddRange(ConfigCreatorErrorLogger.Instance.LabelNotCreatedMessages);
            x_issueList.ItemsSource = lines;
        }
    }
}
