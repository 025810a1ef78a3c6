/*
 * Holds an editable mapping of logic-analyzer pod/bit pins to bus signals, with XML save and load.
 * A MELROLORSignalAssignment names one signal as a shared bus definition plus an index.
 * LogicAnalyzerPin holds one optional assignment and relays its change events, and PinCollection
 * forwards queries and handler wiring to each of its Pin objects. MainModel is a process-wide
 * singleton that owns the footprints, bus type and options. It writes them to one XML file and
 * reads them back by following the same element nesting. The LoadSetup methods of the assignment,
 * pin and pin-collection classes each take the parent of the element their SaveSetup wrote.
 * Pin-connection change events from any footprint are routed to
 * MainModel.SomePinConnectionChanged, which tells every footprint about the change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

using System.Xml;
using MELROLOREyescanInterface;

namespace VeldaTro
{
	/// <summary>
	/// Identifies one signal as a bus definition plus a bit index; each setter raises
	/// PropertyChanged for its property and for Name, then MELROLORSignalAssignmentChanged, which
	/// LogicAnalyzerPin listens to.
	/// </summary>
	public class MELROLORSignalAssignment: INotifyPropertyChanged
	{
		public MELROLORSignalAssignment()
		{
			// Starts on the manager's default bus at index 0, so Name has a bus to read from
			// before anything is assigned.
			Bus = MELROLORSignalMgr.Instance.DefaultBus;
			SignalIndex = 0;
		}

		public MELROLORSignalAssignment(MELROLORSignalAssignment signalToCopy)
		{
			// Goes through the property setters; no handlers can be attached yet, so the copy
			// raises no visible events. The bus reference is shared rather than cloned, which
			// keeps the reference equality used by Equals.
			Copy(signalToCopy);
		}

		public MELROLORSignalAssignment(MELROLORBusDefinition bus, int bitIndex)
		{
			Bus = bus;
			SignalIndex = bitIndex;
		}

		// A delegate type for hooking up change notifications.
		public delegate void MELROLORSignalAssignmentChangedHandler(object sender, EventArgs e);
		// An event that clients can use to be notified whenever the
		// signal assignment changes
		public event MELROLORSignalAssignmentChangedHandler MELROLORSignalAssignmentChanged;

		public MELROLORBusDefinition Bus
		{
			get { return _bus; }
			set
			{
				// Returning early on an unchanged value keeps no-op sets from raising any events.
				if (_bus == value)
					return;
				_bus = value;

				// Name is derived from Bus, so its change is announced as well.
				OnPropertyChanged("Bus");
				OnPropertyChanged("Name");

				OnMELROLORSignalAssignmentChanged(EventArgs.Empty);
			}
		}
		private MELROLORBusDefinition _bus;

		public int SignalIndex
		{
			get { return _signalIndex; }
			set
			{
				if (_signalIndex == value)
					return;
				_signalIndex = value;

				OnPropertyChanged("SignalIndex");
				OnPropertyChanged("Name");

				OnMELROLORSignalAssignmentChanged(EventArgs.Empty);
			}
		}
		private int _signalIndex;

		/// <summary>
		/// Picks one of three forms: for a bus with MaxWidth 1, just the bus description; for a bus
		/// with SignalNames, the entry at SignalIndex; otherwise the description plus the index, so
		/// index 3 gives the description followed by "[3]". In the second case SignalNames must
		/// hold at least SignalIndex+1 entries.
		/// </summary>
		public string Name
		{
			get
			{
				// for single-bit signals like RAS_, CAS_, etc...
				if (Bus.MaxWidth == 1)
				{
					return Bus.MELROLORBus.GetDescription();
				}
				else if (Bus.SignalNames != null)
				{
					return Bus.SignalNames[SignalIndex];
				}
				else
				{
					// base and index
					return Bus.MELROLORBus.GetDescription() + "[" + SignalIndex + "]";
				}
			}
		}

		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			// Any object that is not an assignment becomes null through the as-cast and so
			// compares unequal.
			MELROLORSignalAssignment p = obj as MELROLORSignalAssignment;
			return Equals(p);
		}

		public bool Equals(MELROLORSignalAssignment melrolorSig)
		{
			if (melrolorSig == null) return false;
			// Bus is compared by reference, so both sides must hold the shared bus instances from
			// MELROLORSignalMgr; an equal-looking bus built elsewhere never matches.
			return (ReferenceEquals(Bus,melrolorSig.Bus) && (SignalIndex == melrolorSig.SignalIndex));
		}

		/// <summary>
		/// Hashing on SignalIndex alone stays consistent with Equals, since equal assignments share
		/// an index; assignments at the same index on different buses land in the same bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return SignalIndex;
		}

		public void SaveSetup(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("MELROLORSignalAssignment");
				xmlWriter.WriteElementString("SignalIndex", SignalIndex.ToString());
				// The bus is stored by its enum name, which LoadSetup parses back and maps to the
				// shared bus instance.
				xmlWriter.WriteElementString("MELROLORBusName", Bus.MELROLORBus.ToString());
			xmlWriter.WriteEndElement();
		}

		public bool LoadSetup(XmlNode laPinNode, out string errStr)
		{
			// Takes the parent node and looks for the MELROLORSignalAssignment child, which matches the
			// nesting written by SaveSetup.
			XmlNode melrolorSigNode = laPinNode.SelectSingleNode("MELROLORSignalAssignment");
			if (melrolorSigNode == null)
			{
				errStr = "MELROLORSignalAssignmentNode information not found.\n";
				return false;
			}

			XmlNode sigIndexNode = melrolorSigNode.SelectSingleNode("SignalIndex");
			if (sigIndexNode == null)
			{
				errStr = "SignalIndex not found.\n";
				return false;
			}

			// Convert.ToInt32 throws on non-numeric text instead of returning an error string.
			SignalIndex = Convert.ToInt32(sigIndexNode.InnerText);

			XmlNode busNameNode = melrolorSigNode.SelectSingleNode("MELROLORBusName");
			if (busNameNode != null)
			{
				// Enum.Parse throws for a name that is not an EDDRBus member. The parsed value is
				// mapped to the manager's shared instance, so reference equality in Equals holds
				// after loading.
				EDDRBus b = (EDDRBus)Enum.Parse(typeof(EDDRBus), busNameNode.InnerText);
				Bus = MELROLORSignalMgr.Instance.GetBusByEnum(b);
				if (Bus == null)
				{
					errStr = "Error - MELROLOR Bus name not recognized.\n";
					return false;
				}
			}
			else
			{
				errStr = "Bus name node not found.";
				return false;
			}

			errStr = "";
			return true;
		}

		private void Copy(MELROLORSignalAssignment signalToCopy)
		{
			Bus = signalToCopy.Bus;
			SignalIndex = signalToCopy.SignalIndex;
		}

		private void OnMELROLORSignalAssignmentChanged(EventArgs e)
		{
			if (MELROLORSignalAssignmentChanged != null)
				MELROLORSignalAssignmentChanged(this, e);
		}

		// INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string strPropertyName)
		{
			if (PropertyChanged != null )
				PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
		}
	}

	/// <summary>
	/// Wraps a list of Pin objects and forwards queries, validation, handler wiring and XML to each
	/// pin in list order.
	/// </summary>
	public class PinCollection
	{
		//----------------------------- Public -------------------------------------
		public PinCollection()
		{
			Pins = new ObservableCollection<Pin>();
		}

		public PinCollection(PinCollection pinCollectionToCopy)
		{
			Copy(pinCollectionToCopy);
		}

		public ObservableCollection<Pin> Pins { get; private set; }

		/// <summary>
		/// Linear search that returns the first pin with a matching Name, or null when none
		/// matches; a repeated name hides every later pin that carries it.
		/// </summary>
		public Pin this[string pinName]
		{
			get
			{
				foreach (Pin p in Pins)
				{
					if (p.Name == pinName)
						return p;
				}

				return null;
			}
		}

		/// <summary>
		/// Stops at the first connected pin and reports its pod and bit; -1 for both means no pin
		/// matched.
		/// </summary>
		public bool ContainsMELROLORSignal( MELROLORSignalAssignment signal, out int pod, out int bit )
		{
			foreach (Pin p in Pins)
			{
				if (p.ConnectedToMELROLORSignal(signal, out pod, out bit))
					return true;
			}

			pod = -1;
			bit = -1;
			return false;
		}

		/// <summary>
		/// Counts every connected pin, so a result above 1 means the signal is wired more than
		/// once; the pod and bit outputs are discarded.
		/// </summary>
		public int GetNumberOfConnectionsToSignal(MELROLORSignalAssignment signal)
		{
			int nNumConnections = 0;
			foreach (Pin p in Pins)
			{
				int pod, bit;
				if (p.ConnectedToMELROLORSignal(signal, out pod, out bit))
					++nNumConnections;
			}

			return nNumConnections;
		}

		public void PinConnectionChanged()
		{
			foreach (Pin p in Pins)
			{
				p.SomePinConnectionSomewhereChanged();
			}
		}

		/// <summary>
		/// Connect and disconnect must receive equal delegates, as MainModel passes them, because
		/// delegate removal matches on target and method.
		/// </summary>
		public void ConnectToAllPinConnectionChangedHandlers( PinConnection.PinConnectionChangedHandler handler)
		{
			foreach (Pin p in Pins)
			{
				p.ConnectToPinConnectionChangedHandler(handler);
			}
		}

		public void DisconnectAllPinConnectionChangedHandlers( PinConnection.PinConnectionChangedHandler handler)
		{
			foreach (Pin p in Pins)
			{
				p.DisconnectFromPinConnectionChangedHandler(handler);
			}
		}

		public void Validate()
		{
			foreach (Pin p in Pins)
			{
				p.Validate();
			}
		}

		public void SaveSetup(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("PinCollection");

			foreach (Pin p in Pins)
			{
				p.SaveSetup(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}

		public bool LoadSetup(XmlNode footprintNode, out string errStr)
		{
			// Pins is replaced before any checks. On a failed load the list holds only the pins
			// read so far, and anyone holding the previous Pins reference keeps the old list.
			Pins = new ObservableCollection<Pin>();

			XmlNode pinCollectionNode = footprintNode.SelectSingleNode("PinCollection");
			if (pinCollectionNode == null)
			{
				errStr = "Pin collection information not found.\n";
				return false;
			}

			XmlNodeList pinNodeList = pinCollectionNode.SelectNodes("Pin");
			if (pinNodeList == null)
			{
				errStr = "No pin information found for pin collection.\n";
				return false;
			}

			foreach (XmlNode pinNode in pinNodeList)
			{
				Pin p = new Pin();
				// The first pin that fails stops the load; its own error text is kept and a suffix
				// is appended.
				if (!p.LoadSetup(pinNode, out errStr))
				{
					errStr += "Error loading Pin.\n";
					return false;
				}

				Pins.Add(p);
			}

			errStr = "";
			return true;
		}

		/// <summary>
		/// Builds a new list of new Pin objects made by the Pin copy constructor, so adding or
		/// removing pins in the copy leaves the source list untouched.
		/// </summary>
		private void Copy(PinCollection pinCollectionToCopy)
		{
			Pins = new ObservableCollection<Pin>();

			foreach (Pin p in pinCollectionToCopy.Pins)
				Pins.Add(new Pin(p));
		}
	}

	/// <summary>
	/// Process-wide singleton created by the static field initializer; the private constructor
	/// leaves Instance as the only way to reach it.
	/// </summary>
	public class MainModel : INotifyPropertyChanged
	{
		//----------------------------- Public -------------------------------------

		public static MainModel Instance { get { return _instance; } }

		public EBusType BusType
		{
			get { return _busType; }
			set
			{
				if (_busType == value)
					return;

				_busType = value;

				// Changing the bus type re-validates every footprint before listeners hear of the
				// change.
				ValidateFootprints();

				OnPropertyChanged("BusType");
			}
		}
		private EBusType _busType;

		public ObservableCollection<Footprint> UserCreatedFootprints { get; private set; }
		/// <summary>
		/// Returns a fresh collection of clones on every read, so changes made through it never
		/// reach UserCreatedFootprints; edits must go through AddFootprint, ReplaceFootprint or
		/// RemoveFootprint.
		/// </summary>
		public ObservableCollection<Footprint> Footprints
		{
			get
			{
				var copiedFootprints = new ObservableCollection<Footprint>();
				foreach (var footprint in UserCreatedFootprints)
				{
					copiedFootprints.Add(footprint.Clone());
				}
				return copiedFootprints;
			}
		}

		public OptionsModel Options { get; set; }

		public bool IsFootprintNameUnique(string footprintName)
		{
			foreach (Footprint f in UserCreatedFootprints)
			{
				if (f.UserName == footprintName)
					return false;
			}

			return true;
		}

		/// <summary>
		/// A duplicate name is dropped without any signal, so callers that need to know should call
		/// IsFootprintNameUnique first. The subscription routes any pin-connection change in this
		/// footprint to SomePinConnectionChanged.
		/// </summary>
		public void AddFootprint(Footprint footprint)
		{
			// Verify name
			if (!IsFootprintNameUnique(footprint.UserName))
				return;

			footprint.ConnectToAllPinConnectionChangedHandlers( new PinConnection.PinConnectionChangedHandler(SomePinConnectionChanged) );
			UserCreatedFootprints.Add(footprint);
			OnPropertyChanged("UserCreatedFootprints");
		}

		/// <summary>
		/// originalFootprint must be in the collection, or IndexOf gives -1 and Insert throws.
		/// Inserting at its index pushes the original one place down, so removing it afterwards
		/// leaves the replacement in the same position. No name check is made here.
		/// </summary>
		public void ReplaceFootprint(Footprint originalFootprint, Footprint replacementFootprint)
		{
			replacementFootprint.ConnectToAllPinConnectionChangedHandlers( new PinConnection.PinConnectionChangedHandler(SomePinConnectionChanged) );
			UserCreatedFootprints.Insert(UserCreatedFootprints.IndexOf(originalFootprint), replacementFootprint);
			// A new delegate over the same method and instance compares equal, so it removes the
			// handler that was added earlier.
			originalFootprint.DisconnectFromAllPinConnectionChangedHandlers( new PinConnection.PinConnectionChangedHandler(SomePinConnectionChanged) );
			UserCreatedFootprints.Remove(originalFootprint);
			OnPropertyChanged("UserCreatedFootprints");
		}

		public void RemoveFootprint(Footprint footprintToRemove)
		{
			footprintToRemove.DisconnectFromAllPinConnectionChangedHandlers( new PinConnection.PinConnectionChangedHandler(SomePinConnectionChanged) );
			UserCreatedFootprints.Remove(footprintToRemove);	
			OnPropertyChanged("UserCreatedFootprints");
		}

		public int GetNumberOfConnectionsToSignal(MELROLORSignalAssignment signal)
		{
			int nNumTotalConnections = 0;
			foreach (Footprint fp in UserCreatedFootprints)
			{
				nNumTotalConnections += fp.GetNumberOfConnectionsToSignal(signal);
			}

			return nNumTotalConnections;
		}

		/// <summary>
		/// Builds an assignment for each index from 0 to MaxWidth-1 and returns false at the first
		/// one that no footprint connects to, so a bus with MaxWidth 0 counts as fully assigned.
		/// bus must be the shared instance because Equals compares buses by reference.
		/// </summary>
		public bool AllSignalsInBusAssigned(MELROLORBusDefinition bus)
		{
			// Iterate over all the signals in the bus: D[],A[],BA[],DM[], etc...
			for (int i = 0; i < bus.MaxWidth; ++i)
			{
				var signal = new MELROLORSignalAssignment();
				signal.Bus = bus;
				signal.SignalIndex = i;
				if (GetNumberOfConnectionsToSignal(signal) == 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Grizzly maps to one fixed subtype. Otherwise the pod count picks a tier: up to 2, up to
		/// 4, up to 6, then anything above. For example, 5 pods falls in the third tier, and 0 or a
		/// negative count falls in the first.
		/// </summary>
		public string GetModuleSubtype(int numPods)
		{
			if (Options.ModuleType == EModuleType.Grizzly)
				return "U4154A";
			else
			{
				if (numPods <= 2)
					return "16851A";
				else if (numPods <= 4)
					return "16852A";
				else if (numPods <= 6)
					return "16853A";
				else
					return "16854A";
			}
		}

		public int GetMaxSpeed()
		{
			if (Options.ModuleType == EModuleType.Grizzly)
				return 350;
			else
				return 800;
		}

		/// <summary>
		/// Only MELROLOR4GT2500 gives "Falling"; every other bus type, Undefined included, gives
		/// "Either".
		/// </summary>
		public string GetClockingEdgeSpecifier()
		{
			if (BusType == EBusType.MELROLOR4GT2500)
				return "Falling";
			else
				return "Either";
		}

		/// <summary>
		/// Matches PinConnection.PinConnectionChangedHandler; a change in one footprint is
		/// broadcast to all of them, the sender's own footprint included.
		/// </summary>
		public void SomePinConnectionChanged( object sender, EventArgs e )
		{
			foreach (Footprint fp in UserCreatedFootprints)
			{
				fp.PinConnectionChanged();
			}
		}

		//----------------------------- Private ------------------------------------
		private static readonly MainModel _instance = new MainModel();

		private MainModel()
		{
			BusType = EBusType.Undefined;
			UserCreatedFootprints = new ObservableCollection<Footprint>();
			Options = new OptionsModel();
		}

		// Save settings to an xml file
		public bool Save(string filename, out string errStr)
		{
			// Any exception from creating or writing the file is caught, and its message is
			// returned in errStr along with false.
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.NewLineHandling = NewLineHandling.Replace;
				settings.Indent = true;
				// Indenting with empty IndentChars puts each element on its own line without
				// leading whitespace, and no XML declaration is written.
				settings.IndentChars = ("");
				settings.OmitXmlDeclaration = true;
				using XmlWriter xmlWriter = XmlWriter.Create(filename, settings);

				// Write footprint setup information
				xmlWriter.WriteStartElement("MELROLORCustomConfiguratorSettings");
					// The element order must match what Load selects: BusType, then the options,
					// then Footprints.
					xmlWriter.WriteElementString("BusType", BusType.ToString());

					// Write options
					Options.Save(xmlWriter);

					xmlWriter.WriteStartElement("Footprints");
					foreach (Footprint fp in UserCreatedFootprints)
						fp.SaveSetup(xmlWriter);
					xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();

				xmlWriter.Close();
			}
			catch (Exception e)
			{
				errStr = e.Message;
				return false;
			}

			errStr = null;
			return true;
		}

		// Load settings from an xml file
		public bool Load( string filename, out string errStr )
		{
			// Reading and parsing happen outside any try, so I/O or malformed-XML failures throw
			// instead of being returned in errStr.
			XmlDocument doc = new XmlDocument();
			// A null XmlResolver stops the document from resolving external resources such as DTDs
			// while it loads.
			doc.XmlResolver = null;
			doc.Load(filename);

			XmlNode melrolorConfiguratorNode = doc.SelectSingleNode("MELROLORCustomConfiguratorSettings");
			if (melrolorConfiguratorNode == null)
			{
				errStr = "Selected file does not appear to be a MELROLOR Custom Confitguration Creator setup file.";
				return false;
			}

			XmlNode busTypeNode = melrolorConfiguratorNode.SelectSingleNode("BusType");
			if (busTypeNode != null)
			{
				// Setting BusType validates the footprints already held, before they are replaced
				// below; Enum.Parse throws for an unknown name.
				BusType = (EBusType)Enum.Parse(typeof(EBusType), busTypeNode.InnerText);
			}
			else
			{
				errStr = "Bus Type node not found.";
				return false;
			}

			// Load options
			Options.Load(melrolorConfiguratorNode);

			// When the Footprints element is absent, the current footprints are kept unchanged.
			XmlNode footprintsNode = melrolorConfiguratorNode.SelectSingleNode("Footprints");
			if (footprintsNode != null)
			{
				// The empty list is announced before it is filled. AddFootprint then raises the
				// change again for each footprint and skips any whose name repeats.
				UserCreatedFootprints = new ObservableCollection<Footprint>();
				OnPropertyChanged("UserCreatedFootprints");

				XmlNodeList footprintNodeList = footprintsNode.SelectNodes("Footprint");
				if (footprintNodeList != null)
				{
					foreach (XmlNode footprintNode in footprintNodeList)
					{
						XmlNode footprintNameNode = footprintNode.SelectSingleNode("Name");
						if (footprintNameNode == null)
						{
							errStr = "Footprint name not found.";
							return false;
						}

						string footprintName = footprintNameNode.InnerText;
						// The footprint is created from its stored name and then filled from the
						// same node.
						Footprint footprint = FootprintMgr.Instance.CreateFootprintByName(footprintName);
						if (!footprint.LoadSetup(footprintNode, out errStr))
						{
							errStr += "Error loading footprint.";
							return false;
						}

						AddFootprint(footprint);
					}
				}
			}

			errStr = "";
			return true;
		}

		private void ValidateFootprints()
		{
			foreach (Footprint fp in UserCreatedFootprints)
			{
				fp.Validate();
			}
		}

		// INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string strPropertyName)
		{
			if (PropertyChanged != null )
				PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
		}
	}

	/// <summary>
	/// One logic-analyzer channel at a fixed pod and bit with an optional signal assignment;
	/// changes inside the assignment object are relayed as this pin's own events.
	/// </summary>
	public class LogicAnalyzerPin : INotifyPropertyChanged
	{
		// A delegate type for hooking up change notifications.
		public delegate void LAPinChangedHandler(object sender, EventArgs e);
		// An event that clients can use to be notified whenever the LA Pin changes
		public event LAPinChangedHandler LAPinChanged;

		public LogicAnalyzerPin(int podNum, int bitNum)
		{
			Pod = podNum;
			Bit = bitNum;
			MELROLORSignal = null;
		}

		public LogicAnalyzerPin(LogicAnalyzerPin laPinToCopy)
		{
			Copy(laPinToCopy);
		}

		/// <summary>
		/// Leaves Pod and Bit at 0 and no signal assigned; LoadSetup fills them in.
		/// </summary>
		public LogicAnalyzerPin()
		{
		}

		public int Pod { get; private set; }
		public int Bit { get; private set; }

		public MELROLORSignalAssignment MELROLORSignal
		{
			get { return _melrolorSignal; }
			set
			{
				// MELROLORSignalAssignment does not overload ==, so this is a reference check:
				// assigning an equal but distinct object still swaps the subscription.
				if (_melrolorSignal == value)
					return;

				// Unhooking the old object before hooking the new one stops a replaced assignment
				// from still raising this pin's events.
				if (_melrolorSignal != null)
					_melrolorSignal.MELROLORSignalAssignmentChanged -= MELROLORSignalChanged;
				_melrolorSignal = value;
				if (_melrolorSignal != null)
					_melrolorSignal.MELROLORSignalAssignmentChanged += MELROLORSignalChanged;

				OnPropertyChanged("MELROLORSignal");
				OnLAPinChanged(EventArgs.Empty);
			}
		}
		private MELROLORSignalAssignment _melrolorSignal;

		/// <summary>
		/// Pod and bit are reported whenever a signal is assigned, even when it does not match and
		/// false is returned; -1 for both means no signal is assigned.
		/// </summary>
		public bool ConnectedToMELROLORSignal(MELROLORSignalAssignment signal, out int pod, out int bit)
		{
			if (MELROLORSignal == null)
			{
				pod = -1;
				bit = -1;
				return false;
			}

			pod = Pod;
			bit = Bit;
			return MELROLORSignal.Equals(signal);
		}

		public bool IsMELROLORSignalAssignmentValidForCurrentBusType()
		{
			return MELROLORSignalMgr.Instance.IsMELROLORSignalAssignmentValidForCurrentBusType(MELROLORSignal);
		}

		/// <summary>
		/// Subscribed to the assigned object's MELROLORSignalAssignmentChanged, so a bus or index
		/// change inside it raises this pin's events as if the property had been set.
		/// </summary>
		public void MELROLORSignalChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("MELROLORSignal");
			OnLAPinChanged(EventArgs.Empty);
		}

		public void SaveSetup(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("LogicAnalyzerPin");
				xmlWriter.WriteElementString("Pod", Pod.ToString());
				xmlWriter.WriteElementString("Bit", Bit.ToString());

				if (MELROLORSignal != null)
				{
					MELROLORSignal.SaveSetup(xmlWriter);
				}
			xmlWriter.WriteEndElement();
		}

		public bool LoadSetup(XmlNode pinConnectionNode, out string errStr)
		{
			XmlNode laPinNode = pinConnectionNode.SelectSingleNode("LogicAnalyzerPin");
			if (laPinNode == null)
			{
				errStr = "LAPin information not found.\n";
				return false;
			}

			XmlNode podNode = laPinNode.SelectSingleNode("Pod");
			if (podNode == null)
			{
				errStr = "Pod number not found.\n";
				return false;
			}
			Pod = Convert.ToInt32(podNode.InnerText);

			XmlNode bitNode = laPinNode.SelectSingleNode("Bit");
			if (bitNode == null)
			{
				errStr = "Bit number not found.\n";
				return false;
			}
			Bit = Convert.ToInt32(bitNode.InnerText);

			// A pin saved without an assignment loads with MELROLORSignal null.
			if (laPinNode.SelectSingleNode("MELROLORSignalAssignment") != null)
			{
				// The new object is assigned, and so subscribed, before it loads. Its Bus and
				// SignalIndex changes during loading therefore raise this pin's events.
				MELROLORSignal = new MELROLORSignalAssignment();
				if (!MELROLORSignal.LoadSetup(laPinNode, out errStr))
				{
					errStr += "Error loading MELROLORSignalAssignment information.\n";
					return false;
				}
			}
			else
			{
				MELROLORSignal = null;
			}

			errStr = "";
			return true;
		}

		private void Copy(LogicAnalyzerPin laPinToCopy)
		{
			Pod = laPinToCopy.Pod;
			Bit = laPinToCopy.Bit;

			if (laPinToCopy.MELROLORSignal != null)
			{
				// The assignment is copied into a new object so the two pins don't share one,
				// while the bus reference stays shared.
				MELROLORSignal = new MELROLORSignalAssignment(laPinToCopy.MELROLORSignal);
			}
			else
			{
				MELROLORSignal = null;
			}
		}

		private void OnLAPinChanged(EventArgs e)
		{
			if (LAPinChanged != null)
				LAPinChanged(this, e);
		}

		// INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string strPropertyName)
		{
			if (PropertyChanged != null )
				PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
		}
	}

	/// <summary>
	/// Pairs a bit number with a signal assignment; BitNum 16 and 17 are flagged by IsClockBit and
	/// IsClockNotBit.
	/// </summary>
	public class LABitDefinition
	{
		public const int ClockBit = 16;
		public const int ClockNotBit = 17;

		public LABitDefinition(int bitNum, MELROLORSignalAssignment signalAssigment)
		{
			BitNum = bitNum;
			// Keeps the caller's assignment object by reference, whereas the copy constructor
			// makes a new one.
			Signal = signalAssigment;
		}

		public LABitDefinition(LABitDefinition bitDefToCopy)
		{
			Copy(bitDefToCopy);
		}

		public int BitNum { get; private set; }
		public MELROLORSignalAssignment Signal { get; private set; }

		public bool IsClockBit { get { return BitNum == ClockBit; } }
		public bool IsClockNotBit { get { return BitNum == ClockNotBit; } }

		/// <summary>
		/// bitDefToCopy.Signal must be non-null, because the copy constructor of
		/// MELROLORSignalAssignment dereferences it.
		/// </summary>
		private void Copy(LABitDefinition bitDefToCopy)
		{
			BitNum = bitDefToCopy.BitNum;
			Signal = new MELROLORSignalAssignment(bitDefToCopy.Signal);
		}
	}
}
