/*
 * Holds four user options: config module name, module type, and read and write unit intervals.
 * Every setter raises PropertyChanged only on a real change, so controls bound to the model, such
 * as the options dialog, stay in step with it. Save writes the values as child elements of an
 * Options element, and Load looks for those same element names under a given node. The copy
 * constructor goes through the setters, so a copy starts from the source's values rather than from
 * the defaults.
 */
using System;
using System.Xml;

namespace VeldaTro
{
    public class OptionsModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Used only by the parameterless constructor; a copy takes its values from the source
        /// model instead.
        /// </summary>
        private const string DefaultConfigModuleName = "MELROLOR/LPDDR Module";
        private const EModuleType DefaultModuleType = EModuleType.Nemo;
        private const int DefaultReadUnitInterval = 0;
        private const int DefaultWriteUnitInterval = 0;

        /// <summary>
        /// Written only through the property setters, so every change that passes a setter's
        /// equality check is announced.
        /// </summary>
        private string _configModuleName;
        private EModuleType _moduleType;
        private int _readUnitInterval;
        private int _writeUnitInterval;

        /// <summary>
        /// Assigns through the setters; no handler can be attached yet, so any notification raised
        /// here reaches nobody.
        /// </summary>
        public OptionsModel()
        {
            ConfigModuleName = DefaultConfigModuleName;
            ModuleType = DefaultModuleType;
            ReadUnitInterval = DefaultReadUnitInterval;
            WriteUnitInterval = DefaultWriteUnitInterval;
        }

        /// <summary>
        /// Copy reads each property of modelToCopy, so a null argument throws
        /// NullReferenceException before any value is set.
        /// </summary>
        public OptionsModel(OptionsModel modelToCopy)
        {
            Copy(modelToCopy);
        }

        /// <summary>
        /// A string that contains the name of the config module.
        /// For the user to remember which board they made the config file for.
        /// </summary>
        public string ConfigModuleName
        {
            get { return _configModuleName; }
            set
            {
                // Skipping equal values means re-assigning the same name, for example during Load,
                // fires no PropertyChanged and bound controls are not refreshed needlessly.
                if (_configModuleName == value)
                {
                    return;
                }

                _configModuleName = value;
                OnPropertyChanged("ConfigModuleName");
            }
        }

        public EModuleType ModuleType
        {
            get { return _moduleType; }
            set
            {
                if (_moduleType == value)
                {
                    return;
                }

                _moduleType = value;
                OnPropertyChanged("ModuleType");
            }
        }

        public int ReadUnitInterval
        {
            get { return _readUnitInterval; }

            set
            {
                if (_readUnitInterval == value)
                {
                    return;
                }

                _readUnitInterval = value;
                OnPropertyChanged("ReadUnitInterval");
            }
        }

        public int WriteUnitInterval
        {
            get { return _writeUnitInterval; }

            set
            {
                if (_writeUnitInterval == value)
                {
                    return;
                }

                _writeUnitInterval = value;
                OnPropertyChanged("WriteUnitInterval");
            }
        }

        /// <summary>
        /// Because it assigns through the setters, listeners already attached to this instance are
        /// told only about the values that actually differ.
        /// </summary>
        private void Copy(OptionsModel modelToCopy)
        {
            ConfigModuleName = modelToCopy.ConfigModuleName;
            ModuleType = modelToCopy.ModuleType;
            ReadUnitInterval = modelToCopy.ReadUnitInterval;
            WriteUnitInterval = modelToCopy.WriteUnitInterval;
        }

        /// <summary>
        /// Produces, for example,
        /// &lt;Options&gt;&lt;ModuleName&gt;…&lt;/ModuleName&gt;&lt;ModuleType&gt;Nemo&lt;/ModuleType&gt;&lt;ReadUnitInterval&gt;0&lt;/ReadUnitInterval&gt;&lt;WriteUnitInterval&gt;0&lt;/WriteUnitInterval&gt;&lt;/Options&gt;;
        /// the enum goes out as its name and the intervals as decimal text. It returns true, and
        /// any exception from the writer propagates to the caller.
        /// </summary>
        public System.Boolean Save(XmlWriter xmlTextWriter)
        {
            xmlTextWriter.WriteStartElement("Options");
            xmlTextWriter.WriteElementString("ModuleName", ConfigModuleName);
            xmlTextWriter.WriteElementString("ModuleType", ModuleType.ToString());
            xmlTextWriter.WriteElementString("ReadUnitInterval", ReadUnitInterval.ToString());
            xmlTextWriter.WriteElementString("WriteUnitInterval", WriteUnitInterval.ToString());
            xmlTextWriter.WriteEndElement();

            return true;
        }

        /// <summary>
        /// SelectSingleNode with a bare name matches only a direct child, so Options must sit
        /// directly under mainNode and each value directly under Options. A missing Options element
        /// or a missing child element leaves that value as it was, and the method still returns
        /// true.
        /// </summary>
        public System.Boolean Load(XmlNode mainNode)
        {
            XmlNode optionsNode = mainNode.SelectSingleNode("Options");
            if (optionsNode == null)
            {
                return true;
            }

            XmlNode configModuleNameNode = optionsNode.SelectSingleNode("ModuleName");
            if (configModuleNameNode != null)
            {
                ConfigModuleName = configModuleNameNode.InnerText;
            }

            XmlNode moduleTypeNode = optionsNode.SelectSingleNode("ModuleType");
            if (moduleTypeNode != null)
            {
                // Enum.Parse accepts the member name that Save wrote, such as "Nemo", and also a
                // numeric string; text that matches no member throws ArgumentException.
                ModuleType = (EModuleType)Enum.Parse(typeof(EModuleType), moduleTypeNode.InnerText);
            }

            XmlNode readUnitIntervalNode = optionsNode.SelectSingleNode("ReadUnitInterval");
            if (readUnitIntervalNode != null)
            {
                // For <ReadUnitInterval>5</ReadUnitInterval> the last child is the text node "5",
                // giving 5; non-numeric text makes Convert.ToInt32 throw FormatException.
                ReadUnitInterval = Convert.ToInt32(readUnitIntervalNode.LastChild.InnerText);
            }

            XmlNode writeUnitIntervalNode = optionsNode.SelectSingleNode("WriteUnitInterval");
            if (writeUnitIntervalNode != null)
            {
                WriteUnitInterval = Convert.ToInt32(writeUnitIntervalNode.LastChild.InnerText);
            }
            return true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The names the setters pass must match their property names exactly, or WPF bindings on
        /// those properties will not refresh.
        /// </summary>
        private void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(strPropertyName));
            }
        }
    }
}
