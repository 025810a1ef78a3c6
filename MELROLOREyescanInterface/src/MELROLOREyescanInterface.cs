/*
 * Defines trigger models and the GUI adapters for them in an eyescan module. Each model derived
 * from DataTrigModelBase overrides only a command value, a command symbol name, a persistence
 * element name and, for the MELROLOR4 variants, SingleClockEdgeChoiceNeeded. Each interface class
 * implements IScanQualGUI by owning one model for its whole lifetime and forwarding Initialize,
 * SaveSetup, LoadSetup and XMLTrigger to it. Each read of TrigInterface builds a new GUI bound to
 * that same model. Utils converts between enum values and their DescriptionAttribute text.
 */
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Xml;

namespace MELROLOREyescanInterface
{
	/// <summary>
	/// Differs from DataWriteTrigModel in its command value and persistence element name, and it
	/// also returns true for SingleClockEdgeChoiceNeeded.
	/// </summary>
	public class MELROLOR4DataWriteTrigModel : DataTrigModelBase
	{
		protected override string CommandValue
		{
			get
			{
				return "hc";
			}
		}

		protected override string CommandSymbolName
		{
			get
			{
				return "Write";
			}
		}

		protected override string TopLevelPersistenceElementName
		{
			get
			{
				return "MELROLOR4DataWriteTrig";
			}
		}

		public override bool SingleClockEdgeChoiceNeeded
		{
			get
			{
				return true;
			}
		}
	}

	public class DataWriteTrigInterface : IScanQualGUI
	{
		/// <summary>
		/// Created once in the constructor and shared by every GUI that TrigInterface builds, so
		/// settings persist when the GUI is recreated.
		/// </summary>
		private DataWriteTrigModel _model;

		private DataWriteTrigGUI _gui;

		public string TrigInterfaceName
		{
			get
			{
				return GetTrigInterfaceNameStatic();
			}
		}

		public UserControl TrigInterface
		{
			get
			{
				// Each read makes a new GUI and overwrites _gui, but all of these GUIs stay bound
				// to the same _model.
				this._gui = new DataWriteTrigGUI();
				this._gui.BindToModel(this._model);
				return this._gui;
			}
		}

		public XmlNode XMLTrigger
		{
			get
			{
				return this._model.GetTrigger();
			}
		}

		/// <summary>
		/// Only stored on this object; nothing in this class passes it to the model.
		/// </summary>
		public int UnitIntervalValue
		{
			get;
			set;
		}

		public DataWriteTrigInterface()
		{
			// Creating the model here lets callers use Initialize, LoadSetup or XMLTrigger before
			// any GUI is requested.
			this._model = new DataWriteTrigModel();
		}

		public void Initialize(string labelXML)
		{
			this._model.Initialize(labelXML);
		}

		public XmlNode SaveSetup()
		{
			return this._model.SaveSetup();
		}

		public void LoadSetup(XmlNode xmlNode)
		{
			this._model.LoadSetup(xmlNode);
		}

		/// <summary>
		/// Static so the display name can be read without an instance; TrigInterfaceName returns
		/// the same string.
		/// </summary>
		public static string GetTrigInterfaceNameStatic()
		{
			return "MELROLOR Data Write";
		}
	}

	public class DataReadTrigInterface : IScanQualGUI
	{
		private DataReadTrigModel _model;

		private DataReadTrigGUI _gui;

		public string TrigInterfaceName
		{
			get
			{
				return GetTrigInterfaceNameStatic();
			}
		}

		public UserControl TrigInterface
		{
			get
			{
				this._gui = new DataReadTrigGUI();
				this._gui.BindToModel(this._model);
				return this._gui;
			}
		}

		public XmlNode XMLTrigger
		{
			get
			{
				return this._model.GetTrigger();
			}
		}

		public int UnitIntervalValue
		{
			get;
			set;
		}

		public DataReadTrigInterface()
		{
			this._model = new DataReadTrigModel();
		}

		public void Initialize(string labelXML)
		{
			this._model.Initialize(labelXML);
		}

		public XmlNode SaveSetup()
		{
			return this._model.SaveSetup();
		}

		public void LoadSetup(XmlNode xmlNode)
		{
			this._model.LoadSetup(xmlNode);
		}

		public static string GetTrigInterfaceNameStatic()
		{
			return "MELROLOR Data Read";
		}
	}

	/// <summary>
	/// Read counterpart of MELROLOR4DataWriteTrigModel with its own command value and persistence name.
	/// </summary>
	public class MELROLOR4DataReadTrigModel : DataTrigModelBase
	{
		protected override string CommandValue
		{
			get
			{
				return "hd";
			}
		}

		protected override string CommandSymbolName
		{
			get
			{
				return "Read";
			}
		}

		protected override string TopLevelPersistenceElementName
		{
			get
			{
				return "MELROLOR4DataReadTrig";
			}
		}

		public override bool SingleClockEdgeChoiceNeeded
		{
			get
			{
				return true;
			}
		}
	}

	/// <summary>
	/// This is the model that DataReadTrigInterface uses. It does not override
	/// SingleClockEdgeChoiceNeeded, so the base class value applies.
	/// </summary>
	public class DataReadTrigModel : DataTrigModelBase
	{
		protected override string CommandValue
		{
			get
			{
				return "h5";
			}
		}

		protected override string CommandSymbolName
		{
			get
			{
				return "Read";
			}
		}

		protected override string TopLevelPersistenceElementName
		{
			get
			{
				return "MELROLORDataReadTrig";
			}
		}
	}

	public class DataWriteTrigModel : DataTrigModelBase
	{
		protected override string CommandValue
		{
			get
			{
				return "h4";
			}
		}

		protected override string CommandSymbolName
		{
			get
			{
				return "Write";
			}
		}

		protected override string TopLevelPersistenceElementName
		{
			get
			{
				return "MELROLORDataWriteTrig";
			}
		}
	}

	public static class Utils
	{
		/// <summary>
		/// Looks up the enum field whose name equals value.ToString() and returns its
		/// DescriptionAttribute text, or the plain name when the field has no attribute.
		/// </summary>
		public static string GetDescription(this Enum value)
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			DescriptionAttribute descriptionAttribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
			if (descriptionAttribute != null)
			{
				return descriptionAttribute.Description;
			}
			return value.ToString();
		}

		/// <summary>
		/// Scans the public fields of T in declaration order and returns the first attributed field
		/// whose description or name equals the argument. Throws InvalidOperationException when T
		/// is not an enum and ArgumentException when nothing matches.
		/// </summary>
		public static T GetValueFromDescription<T>(string description)
		{
			Type typeFromHandle = typeof(T);
			if (!typeFromHandle.IsEnum)
			{
				throw new InvalidOperationException();
			}
			FieldInfo[] fields = typeFromHandle.GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				DescriptionAttribute descriptionAttribute = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) as DescriptionAttribute;
				if (descriptionAttribute != null)
				{
					if (descriptionAttribute.Description == description)
					{
						return (T)fieldInfo.GetValue(null);
					}
					// The name check is nested inside the attribute check, so a member with no
					// DescriptionAttribute cannot be found even by its exact name.
					if (fieldInfo.Name == description)
					{
						return (T)fieldInfo.GetValue(null);
					}
				}
			}
			throw new ArgumentException("Not found.", "description");
		}

		/// <summary>
		/// Returns an ArrayList of KeyValuePair&lt;Enum, string&gt; entries, one per value from
		/// Enum.GetValues, each paired with its GetDescription text.
		/// </summary>
		public static IList EnumToList(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			Array values = Enum.GetValues(type);
			ArrayList arrayList = new ArrayList();
			foreach (Enum item in values)
			{
				arrayList.Add(new KeyValuePair<Enum, string>(item, item.GetDescription()));
			}
			return arrayList;
		}
	}

	/// <summary>
	/// Uses the same forwarding pattern as the data trigger interfaces, with ChipSelectTrigModel
	/// and ChipSelectTrigGUI.
	/// </summary>
	public class ChipSelectTrigInterface : IScanQualGUI
	{
		private ChipSelectTrigModel _model;

		private ChipSelectTrigGUI _gui;

		public string TrigInterfaceName
		{
			get
			{
				return GetTrigInterfaceNameStatic();
			}
		}

		public UserControl TrigInterface
		{
			get
			{
				this._gui = new ChipSelectTrigGUI();
				this._gui.BindToModel(this._model);
				return this._gui;
			}
		}

		public XmlNode XMLTrigger
		{
			get
			{
				return this._model.GetTrigger();
			}
		}

		public int UnitIntervalValue
		{
			get;
			set;
		}

		public ChipSelectTrigInterface()
		{
			this._model = new ChipSelectTrigModel();
		}

		public void Initialize(string labelXML)
		{
			this._model.Initialize(labelXML);
		}

		public XmlNode SaveSetup()
		{
			return this._model.SaveSetup();
		}

		public void LoadSetup(XmlNode xmlNode)
		{
			this._model.LoadSetup(xmlNode);
		}

		public static string GetTrigInterfaceNameStatic()
		{
			return "MELROLOR/LPDDR Chip Select";
		}
	}
}
