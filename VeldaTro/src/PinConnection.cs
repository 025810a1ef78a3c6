using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace VeldaTro
{
    public class PinConnection : INotifyPropertyChanged
    {
        #region Private data members

        public event PinConnectionChangedHandler PinConnectionChanged;
        private EConnection _connection;
        private LogicAnalyzerPin _laPin;

        #endregion

        #region Notify Property Changed stuff

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        #endregion // Notify Property Changed stuff

        #region Types

        public enum EConnection
        {
            [Description("NC")]
            Unconnected,
            [Description("Grnd")]
            Ground,
            [Description("Logic Analyzer")]
            LAConnection
        }

        public delegate void PinConnectionChangedHandler(object sender, EventArgs e);

        #endregion // Types

        #region Constructors

        // Constructor used by the deserialization code, when the connection to the
        // logic analyzer is read in from a file.
        public PinConnection(string name)
        {
            Name = name;
            // Both values equal the field defaults, so these setters return early and no events
            // fire during construction.
            Connection = EConnection.Unconnected;
            LAPin = null;
        }

        public PinConnection(string name, EConnection connection)
        {
            Name = name;
            Connection = connection;
            // A new logic analyzer connection starts at pod 0, bit 0.
            if (Connection == EConnection.LAConnection)
                LAPin = new LogicAnalyzerPin(0, 0);
            else
                LAPin = null;
        }

        public PinConnection(string name, int pod, int bit)
        {
            Name = name;
            Connection = EConnection.LAConnection;
            LAPin = new LogicAnalyzerPin(pod, bit);
        }

        // Copy constructor
        public PinConnection(PinConnection pinConnectionToCopy)
        {
            Copy(pinConnectionToCopy);
        }

        // Constructor that just calls the parent constructor
        public PinConnection()
        {
        }

        #endregion // Constructors

        #region Properties

        public string Name { get; private set; }

        public EConnection Connection
        {
            get { return _connection; }
            set
            {
                // Setting the same value raises nothing. The constructors rely on this, since
                // Unconnected is the enum's default.
                if (_connection == value)
                    return;

                _connection = value;
                OnPropertyChanged("Connection");
                // The duplicate flag depends on the connection type, so bindings must re-read it
                // whenever the type changes.
                OnPropertyChanged("ErroneouslyConnectedToSameMELROLORSignal");
                // LAPin is hidden unless the connection is a logic analyzer one, so it changes too.
                OnPropertyChanged("LAPin");
                OnPinConnectionChanged(EventArgs.Empty);
            }
        }

        public LogicAnalyzerPin LAPin
        {
            get 
            {
                // While the connection is not a logic analyzer connection, the stored pin stays in
                // _laPin but is hidden from callers. Switching back to LAConnection brings back
                // the earlier pod and bit.
                if (Connection != EConnection.LAConnection)
                    return null;
                else
                    return _laPin; 
            }
            private set
            {
                // This compares against the stored pin, not the getter, so it still works while
                // the getter is hiding the pin.
                if (_laPin == value)
                    return;

                // Unhook from the old pin before replacing it, so a discarded pin no longer raises
                // change events on this connection.
                if (_laPin != null)
                    _laPin.LAPinChanged -= LAPinChanged;

                _laPin = value;
                if (_laPin != null)
                    _laPin.LAPinChanged += LAPinChanged;

                OnPropertyChanged("LAPin");
                OnPropertyChanged("ErroneouslyConnectedToSameMELROLORSignal");
                OnPinConnectionChanged(EventArgs.Empty);
            }
        }

        // True when more than one pin in the model is connected to the
        // same MELROLOR signal as this one.
        public bool ErroneouslyConnectedToSameMELROLORSignal
        {
            get 
            {
                MELROLORSignalAssignment signal = GetMELROLORSignalAssignment();
                if (signal == null)
                    return false;

                // The model-wide count includes this pin, so a count above 1 means at least one
                // other pin shares the signal.
                int numConnections = MainModel.Instance.GetNumberOfConnectionsToSignal(signal);
                if (numConnections > 1)
                    return true;
                else
                    return false;
            }
        }
        #endregion // Properties

        #region Query functions

        /// <summary>
        /// With no visible pin, pod and bit come back as -1.
        /// </summary>
        public bool ConnectedToMELROLORSignal(MELROLORSignalAssignment signal, out int pod, out int bit)
        {
            if (LAPin == null)
            {
                pod = -1;
                bit = -1;
                return false;
            }
            else
                return LAPin.ConnectedToMELROLORSignal(signal, out pod, out bit);
        }

        public MELROLORSignalAssignment GetMELROLORSignalAssignment()
        {
            // A hidden pin left from an earlier LAConnection never counts as a signal assignment.
            if (Connection != EConnection.LAConnection)
                return null;

            if (LAPin == null)
                return null;

            return LAPin.MELROLORSignal;
        }

        public void ConnectToPinConnectionChangedHandler(PinConnectionChangedHandler handler)
        {
            PinConnectionChanged += handler;
        }

        public void DisconnectFromPinConnectionChangedHandler(PinConnectionChangedHandler handler)
        {
            PinConnectionChanged -= handler;
        }

        /// <summary>
        /// The duplicate flag depends on every other pin in the model, so it is re-raised here when
        /// any pin anywhere changes.
        /// </summary>
        public void SomePinConnectionSomewhereChanged()
        {
            OnPropertyChanged("ErroneouslyConnectedToSameMELROLORSignal");
        }
        #endregion // Query functions

        #region Other public member functions

        // Call the Validate function if the bus type changes
        public void Validate()
        {
            // Disconnecting only changes the type. The pin is kept, so its old assignment
            // reappears if the type is set back. A connection with no pin has no signal to check.
            if (Connection != EConnection.LAConnection || LAPin == null)
                return;

            // If we are no longer a valid pin to where we are connected, disconnect entirely.
            // Otherwise take the new bus type's definition of the bus, since signals match by it.
            if (!LAPin.IsMELROLORSignalAssignmentValidForCurrentBusType())
                Connection = PinConnection.EConnection.Unconnected;
            else if (LAPin.MELROLORSignal != null)
                LAPin.MELROLORSignal.Bus = MELROLORSignalMgr.Instance.GetBusByEnum(LAPin.MELROLORSignal.Bus.MELROLORBus);

        }

        /// <summary>
        /// Forwards changes made inside the pin (pod, bit or signal) as changes to this connection.
        /// </summary>
        public void LAPinChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("LAPin");
            OnPinConnectionChanged(EventArgs.Empty);
        }

        public void SaveSetup(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("PinConnection");

            // Write the name and connection type
            xmlWriter.WriteElementString("Name", Name);
            xmlWriter.WriteElementString("Connection", Connection.ToString());

            // If this connection is a Logic Analyzer connection, write the 
            // LogicAnalyzerPin information; a pin hidden by Ground or NC keeps its pod and bit,
            // so that it can take a signal again after loading.
            if (LAPin != null)
                LAPin.SaveSetup(xmlWriter);
            else if (_laPin != null)
                new LogicAnalyzerPin(_laPin.Pod, _laPin.Bit).SaveSetup(xmlWriter);
            
            xmlWriter.WriteEndElement();
        }

        public bool LoadSetup(XmlNode pinNode, out string errStr)
        {
            // Find the PinConnection node in the passed pin node
            XmlNode pinConnectionNode = pinNode.SelectSingleNode("PinConnection");
            if (pinConnectionNode == null)
            {
                errStr = "PinConnection information not found.\n";
                return false;
            }

            XmlNode nameNode = pinConnectionNode.SelectSingleNode("Name");
            if (nameNode == null)
            {
                errStr = "Pin name not found.\n";
                return false;
            }

            Name = nameNode.InnerText;

            // Set the connection based on what the setup file says it should be.
            XmlNode connectionNode = pinConnectionNode.SelectSingleNode("Connection");
            if (connectionNode != null)
                Connection = (EConnection)Enum.Parse(typeof(PinConnection.EConnection), connectionNode.InnerText);
            else
            {
                errStr = "Connection information in PinConnection object not found.\n";
                return false;
            }

            // Look for a LogicAnalyzerPin node. If it's present, we probably have a logic analyzer
            // connection, and we should try loading the LogicAnalyzerPin information.
            if (pinConnectionNode.SelectSingleNode("LogicAnalyzerPin") != null)
            {
                // The pin is loaded into a temporary object, so a failed load cannot leave a
                // half-read pin attached.
                LogicAnalyzerPin tempLAPin = new LogicAnalyzerPin();
                if (tempLAPin.LoadSetup(pinConnectionNode, out errStr))
                    LAPin = tempLAPin;
                else
                {
                    // The pin's own error text comes first, and this line is appended after it.
                    errStr = errStr + "Error loading LogicAnalyzerPin information.\n";
                    LAPin = null;
                    return false;
                }
            }
            else
            {
                LAPin = null;
            }

            errStr = "";
            return true;
        }

        #endregion

        #region Private member functions

        // Copy constructor helper
        private void Copy(PinConnection pinConnectionToCopy)
        {
            Name = pinConnectionToCopy.Name;
            // A pin hidden by Ground or NC is copied with its pod and bit only, so the copy can
            // take a signal again.
            Connection = pinConnectionToCopy.Connection;
            if (pinConnectionToCopy.LAPin != null)
                LAPin = new LogicAnalyzerPin(pinConnectionToCopy.LAPin);
            else if (pinConnectionToCopy._laPin != null)
                LAPin = new LogicAnalyzerPin(pinConnectionToCopy._laPin.Pod, pinConnectionToCopy._laPin.Bit);
            else
                LAPin = null;
        }

        private void OnPinConnectionChanged(EventArgs e)
        {
            if (PinConnectionChanged != null)
                PinConnectionChanged(this, e);
        }

        #endregion // Private member functions
    }

    public partial class ManageFootprintsGUI : UserControl
    {
        public ManageFootprintsGUI()
        {
            InitializeComponent();
        }

        private void NewFootprintClicked(object sender, RoutedEventArgs e)
        {
            // Create a context menu and populate it with all
            // possible components from the footprint list.
            ContextMenu contextMenu = new ContextMenu();
            MenuItem item;
            // The menu is rebuilt on every click. Each item's header is the footprint type name
            // that CreateFootprintByName expects later.
            foreach (Footprint footprint in FootprintMgr.Instance.FootprintTypeList)
            {
                item = new MenuItem();
                item.Header = footprint.Name;
                item.Click += FootprintMenuItemClicked;
                contextMenu.Items.Add(item);
            }
            contextMenu.IsOpen = true;
        }

       
        private void FootprintMenuItemClicked(object sender, RoutedEventArgs e)
        {
            MenuItem source = (MenuItem)e.Source;
            string footprintName = (string)source.Header;
            Footprint footprint = FootprintMgr.Instance.CreateFootprintByName(footprintName);

            // Bring up a dialog to get the footprint name.
            bool validFootprintName = false;
            FootprintNameGUI footprintNameGUI;
            // Keeps asking until the name is unique among footprints in the model. Cancelling the
            // dialog drops the new footprint before it is ever added.
            while (!validFootprintName)
            {
                footprintNameGUI = new FootprintNameGUI();
                bool? res = footprintNameGUI.ShowDialog();
                if (res.HasValue == false || res.Value == false)
                    return;

                if (MainModel.Instance.IsFootprintNameUnique(footprintNameGUI.FootprintName))
                {
                    validFootprintName = true;
                    footprint.UserName = footprintNameGUI.FootprintName;
                }
                else
                {
                    System.Windows.MessageBox.Show("There is already a footprint with that name - please select another name.");
                }
            }

            // Add the footprint to the model
            MainModel.Instance.AddFootprint(footprint);

            // Now open the window to edit the footprint
            Window footprintWindow = footprint.GUI;
            bool? footprintSelected = footprintWindow.ShowDialog();
            // Only an explicit false removes the footprint again. A null dialog result keeps it.
            if (footprintSelected.HasValue && footprintSelected.Value == false)
            {
                MainModel.Instance.RemoveFootprint(footprint);
            }
        }

        private void EditFootprintClicked(object sender, RoutedEventArgs e)
        {
            Button src = sender as Button;
            if (src == null)
                return;
            Footprint footprintToEdit = src.Tag as Footprint;

            // The editor changes the live footprint directly, so a snapshot is taken first to
            // allow undoing the edits.
            Footprint footprintClone = footprintToEdit.Clone();

            // Now open the window to edit the footprint
            Window footprintWindow = footprintToEdit.GUI;
            bool? footprintSelected = footprintWindow.ShowDialog();

            // On cancel, the edited footprint is swapped out for the untouched snapshot.
            if (footprintSelected.HasValue && footprintSelected.Value == false)
            {
                MainModel.Instance.ReplaceFootprint(footprintToEdit, footprintClone);
            }
        }

        private void DeleteFootprintClicked(object sender, RoutedEventArgs e)
        {
            Button src = sender as Button;
            if (src == null)
                return;
            // Tag holds the bound footprint item from the template.
            Footprint footprintToDelete = src.Tag as Footprint;

            MainModel.Instance.RemoveFootprint(footprintToDelete);
 
        }

    }

    public abstract class Footprint : INotifyPropertyChanged
    {
        #region Notify Property Changed stuff

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        #endregion // Notify Property Changed stuff

        #region Constructors

        protected Footprint(string footprintName, string footprintFullTypeName)
        {
            Name = footprintName;
            FullTypeName = footprintFullTypeName;
            // Each footprint owns its own pin collection.
            PinCollection = new PinCollection();
        }

        // Copy constructor
        protected Footprint(Footprint footprintToCopy)
        {
            Copy(footprintToCopy);
        }

        #endregion

        #region Properties

        public string Name { get; private set; }
        public string FullTypeName { get; private set; }

        // This is the "nickname" for this footprint that the user wants.
        // Examples: Memory, FPGA-1, FPGA-2
        public string UserName { get; set; } 

        public PinCollection PinCollection { get; private set; }

        public abstract System.Windows.Window GUI { get; }

        public abstract int NumPossiblePodConnections { get; }

        #endregion // Properties

        #region Query functions

        public bool ContainsMELROLORSignal(MELROLORSignalAssignment signal, out int pod, out int bit)
        {
            return PinCollection.ContainsMELROLORSignal(signal, out pod, out bit);
        }

        // Count the number of pins connected to the given signal.
        public int GetNumberOfConnectionsToSignal(MELROLORSignalAssignment signal)
        {
            return PinCollection.GetNumberOfConnectionsToSignal(signal);
        }

        public void PinConnectionChanged()
        {
            PinCollection.PinConnectionChanged();
        }

        public void ConnectToAllPinConnectionChangedHandlers(PinConnection.PinConnectionChangedHandler handler)
        {
            PinCollection.ConnectToAllPinConnectionChangedHandlers(handler);
        }

        public void DisconnectFromAllPinConnectionChangedHandlers(PinConnection.PinConnectionChangedHandler handler)
        {
            PinCollection.DisconnectAllPinConnectionChangedHandlers(handler);
        }
        #endregion // Query functions

        #region Other public member functions

        // Check the footprint assignments to see if they are still valid after a change in bus type.
        public void Validate()
        {
            PinCollection.Validate();
        }

        public void SaveSetup(XmlWriter xmlWriter)
        {
            // Write Footprint xml header stuff
            xmlWriter.WriteStartElement("Footprint");
            xmlWriter.WriteElementString("Name", Name);
            xmlWriter.WriteElementString("FullTypeName", FullTypeName);
            // UserName is always written, because LoadSetup rejects a footprint that lacks it.
            xmlWriter.WriteElementString("UserName", UserName);

            // Write the contents of the PinCollection object
            PinCollection.SaveSetup(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Name, FullTypeName and UserName must all be present, in that order. The first missing
        /// element stops the load with only its own message, and fields read before it stay
        /// changed.
        /// </summary>
        public bool LoadSetup(XmlNode footprintNode, out string errStr)
        {
            XmlNode nameNode = footprintNode.SelectSingleNode("Name");
            if (nameNode == null)
            {
                errStr = "Footprint name not found.\n";
                return false;
            }

            Name = nameNode.InnerText;

            XmlNode fullTypeNameNode = footprintNode.SelectSingleNode("FullTypeName");
            if (fullTypeNameNode == null)
            {
                errStr = "Footprint full type name not found.\n";
                return false;
            }
            FullTypeName = fullTypeNameNode.InnerText;

            XmlNode userNameNode = footprintNode.SelectSingleNode("UserName");
            if (userNameNode == null)
            {
                errStr = "Footprint user name not found.\n";
                return false;
            }
            UserName = userNameNode.InnerText;

            // The collection's error text is kept, and the footprint's user name is appended to
            // it.
            if (!PinCollection.LoadSetup(footprintNode, out errStr))
            {
                errStr = errStr + "Error loading pin collection information for footprint " + UserName + "\n";
                return false;
            }

            return true;
        }

        // Convert the current state of connections on this footprint
        // into a set of pod mappings.
        public abstract List<LAPodDefinition> GetAllPodMappings();

        // Creates a copy of the footprint.
        public abstract Footprint Clone();
        #endregion

        #region Private member functions

        // Copy constructor helper
        private void Copy(Footprint footprintToCopy)
        {
            Name = footprintToCopy.Name;
            FullTypeName = footprintToCopy.FullTypeName;
            UserName = footprintToCopy.UserName;

            // The pin collection is copied, so Clone results do not share pins with the original.
            PinCollection = new PinCollection(footprintToCopy.PinCollection);
        }

        #endregion // Private member functions
    }
}
