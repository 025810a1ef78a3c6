/*
 * When a button in the list is clicked, builds a context menu for the PinConnection held in the
 * button's Tag: Ground, Unconnected, then one item per bus in
 * MELROLORSignalMgr.Instance.CurrentBusses. Every item and signal button carries that
 * PinConnection in DataContext. Menu items keep the chosen EConnection in Tag, and signal buttons
 * keep the bus description string. A bus with MaxWidth above 1 gets a submenu holding a grid of
 * numbered signal buttons, eight to a row; otherwise the bus item itself is the choice. Signals
 * and busses already in use, as reported by MainModel.Instance, get highlight styles from
 * resources. The two click handlers read DataContext and Tag back and write the connection and
 * signal assignment into the PinConnection.
 */
using System.Windows;
using System.Windows.Controls;
using MELROLOREyescanInterface;

namespace VeldaTro
{
    /// <summary>
    /// Interaction logic for SignalListSelectorGUI.xaml
    /// </summary>
    public partial class SignalListSelectorGUI : ListView
    {
        /// <summary>
        /// Holds the menu built by the latest SignalSelectorClicked, so SignalSelectorButtonClicked
        /// can close it after a grid button is chosen.
        /// </summary>
        private ContextMenu _connectionSelectorMenu;

        public SignalListSelectorGUI()
        {
            InitializeComponent();
        }

        private void SignalSelectorClicked(object sender, RoutedEventArgs e)
        {
            // e.Source is the element that raised the click; anything other than a Button carrying
            // a PinConnection in Tag is ignored and no menu opens.
            Button b = e.Source as Button;
            if (b == null)
            {
                return;
            }

            PinConnection pc = b.Tag as PinConnection;
            if (pc == null)
            {
                return;
            }

            // A fresh menu is built on every click, so the used-signal highlighting reflects the
            // assignments at the time of opening.
            _connectionSelectorMenu = new ContextMenu();

            MenuItem mi = new MenuItem();
            mi.Header = PinConnection.EConnection.Ground.GetDescription();
            mi.Click += new RoutedEventHandler(SignalSelectorMenuItemClicked);
            mi.DataContext = pc;
            mi.Tag = PinConnection.EConnection.Ground;
            _connectionSelectorMenu.Items.Add(mi);

            Separator s = new Separator();
            _connectionSelectorMenu.Items.Add(s);

            mi = new MenuItem();
            mi.Header = PinConnection.EConnection.Unconnected.GetDescription();
            mi.Click += new RoutedEventHandler(SignalSelectorMenuItemClicked);
            mi.DataContext = pc;
            mi.Tag = PinConnection.EConnection.Unconnected;
            _connectionSelectorMenu.Items.Add(mi);

            Separator s2 = new Separator();
            _connectionSelectorMenu.Items.Add(s2);

            foreach (MELROLORBusDefinition bus in MELROLORSignalMgr.Instance.CurrentBusses)
            {
                MenuItem busItem = new MenuItem();
                busItem.Header = bus.MELROLORBus.GetDescription();
                busItem.Click += new RoutedEventHandler(SignalSelectorMenuItemClicked);
                busItem.DataContext = pc;
                // A bus item's Tag is always LAConnection, and its Header is the bus description
                // string that the menu item handler turns back into a bus.
                busItem.Tag = PinConnection.EConnection.LAConnection;

                // Add the grid of buttons to select the MELROLOR signal.
                if (bus.MaxWidth > 1)
                {
                    MenuItem busWidthMenuItem = new MenuItem();
                    Grid signalGrid = new Grid();
                    busWidthMenuItem.Header = signalGrid;

                    // Rows are MaxWidth divided by 8, rounded up: MaxWidth 12 gives 12 / 8 = 1,
                    // plus 1 for the remainder 4, so 2 rows.
                    int numRows = bus.MaxWidth / 8;
                    if ((bus.MaxWidth % 8) != 0)
                    {
                        numRows++;
                    }

                    for (int i = 0; i < numRows; i++)
                    {
                        RowDefinition rd = new RowDefinition();
                        rd.Height = new GridLength(20, GridUnitType.Pixel);
                        signalGrid.RowDefinitions.Add(rd);
                    }

                    // Allow up to 8 signals to a row.
                    for (int i = 0; i < 8; i++)
                    {
                        ColumnDefinition cd = new ColumnDefinition();
                        cd.Width = new GridLength(20, GridUnitType.Pixel);
                        signalGrid.ColumnDefinitions.Add(cd);
                    }

                    // Add all the grid buttons.
                    for (int i = 0; i < bus.MaxWidth; i++)
                    {
                        Button signalButton = new Button();
                        // Content is the boxed int index that SignalSelectorButtonClicked casts
                        // back to SignalIndex, and Tag is the bus description used to find the bus
                        // again.
                        signalButton.Content = i;
                        signalButton.Click += new RoutedEventHandler(SignalSelectorButtonClicked);
                        signalButton.DataContext = pc;
                        signalButton.Tag = bus.MELROLORBus.GetDescription();

                        MELROLORSignalAssignment melrolorSignal = new MELROLORSignalAssignment();
                        melrolorSignal.Bus = bus;
                        melrolorSignal.SignalIndex = i;
                        // A signal with any recorded connection is drawn in the used style; this
                        // count can include the pin the menu was opened for.
                        if (MainModel.Instance.GetNumberOfConnectionsToSignal(melrolorSignal) > 0)
                        {
                            Style usedSignalMouseOverButtonStyle = FindResource("UsedSignalMouseOverButtonStyle") as Style;
                            signalButton.Style = usedSignalMouseOverButtonStyle;
                        }
                        // The answer depends only on the bus, so busItem gets this style whenever
                        // every signal of the bus is assigned, whatever the loop index.
                        if (MainModel.Instance.AllSignalsInBusAssigned(bus))
                        {
                            Style usedSignalMouseOverTopLevelMenuItemStyle = FindResource("UsedSignalMouseOverTopLevelMenuItemStyle") as Style;
                            busItem.Style = usedSignalMouseOverTopLevelMenuItemStyle;
                        }

                        // Index 10, for example, lands in row 10 / 8 = 1 and column 10 % 8 = 2.
                        int signalRow = i / 8;
                        int signalColumn = i % 8;
                        Grid.SetRow(signalButton, signalRow);
                        Grid.SetColumn(signalButton, signalColumn);
                        signalGrid.Children.Add(signalButton);
                    }
                    busItem.Items.Add(busWidthMenuItem);
                }
                else
                {
                    // A bus of width one or less has only signal 0, so its usage is checked there
                    // and the highlight goes on the bus item itself.
                    MELROLORSignalAssignment melrolorSignal = new MELROLORSignalAssignment();
                    melrolorSignal.Bus = bus;
                    melrolorSignal.SignalIndex = 0;
                    if (MainModel.Instance.GetNumberOfConnectionsToSignal(melrolorSignal) > 0)
                    {
                        Style usedSignalMouseOverMenuItemStyle = FindResource("UsedSignalMouseOverMenuItemStyle") as Style;
                        busItem.Style = usedSignalMouseOverMenuItemStyle;
                    }
                }
                _connectionSelectorMenu.Items.Add(busItem);
            }

            _connectionSelectorMenu.IsOpen = true;
        }

        private void SignalSelectorMenuItemClicked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = e.Source as MenuItem;
            if (mi == null)
            {
                return;
            }

            PinConnection pc = mi.DataContext as PinConnection;
            if (pc == null)
            {
                return;
            }

            // Tag holds the EConnection that SignalSelectorClicked stored in each menu item it
            // built.
            PinConnection.EConnection connection = (PinConnection.EConnection)mi.Tag;
            pc.Connection = connection;
            if (connection == PinConnection.EConnection.LAConnection)
            {
                // For a bus item the header is the plain description string set in
                // SignalSelectorClicked.
                string bus = (string) mi.Header;
                // The header is a bus description, so the lookup finds its bus.
                EDDRBus busDef = Utils.GetValueFromDescription<EDDRBus>(bus);

                // The user selected an LA signal.  
                pc.LAPin.MELROLORSignal = new MELROLORSignalAssignment();
                // Only the bus is set here; SignalIndex keeps whatever a new
                // MELROLORSignalAssignment starts with, which suits buses chosen by the bus item
                // alone.
                pc.LAPin.MELROLORSignal.Bus = MELROLORSignalMgr.Instance.GetBusByEnum(busDef);
            }
        }

        private void SignalSelectorButtonClicked(object sender, RoutedEventArgs e)
        {
            Button signalButton = e.Source as Button;
            if (signalButton == null)
            {
                return;
            }

            PinConnection pc = signalButton.DataContext as PinConnection;
            if (pc == null)
            {
                return;
            }
            // A grid button always stands for a bus signal, so the connection is set to
            // LAConnection without consulting any Tag.
            pc.Connection = PinConnection.EConnection.LAConnection;

            // The user selected an LA signal.
            // Get the bus.
            string bus = (string) signalButton.Tag;
            // The description stored in Tag is turned back into the EDDRBus value, and then into
            // the bus definition that MELROLORSignalMgr holds.
            EDDRBus busDef = Utils.GetValueFromDescription<EDDRBus>(bus);
            // Get the signal.
            pc.LAPin.MELROLORSignal = new MELROLORSignalAssignment();
            pc.LAPin.MELROLORSignal.Bus = MELROLORSignalMgr.Instance.GetBusByEnum(busDef);
            // Content holds the boxed loop index from SignalSelectorClicked, so button 3 assigns
            // signal 3 of the bus.
            pc.LAPin.MELROLORSignal.SignalIndex = (int) signalButton.Content;

            // Closes the menu once a signal is picked, since the button sits inside a menu item
            // header rather than being a menu item itself.
            _connectionSelectorMenu.IsOpen = false;
        }
    }
}
