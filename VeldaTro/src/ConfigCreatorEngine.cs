/*
 * Builds a logic-analyzer configuration XML file for the current bus type by copying a starter
 * template and filling it in. The caller first runs DoSanityCheckAndGenerateIntermediateClassInfo,
 * which creates the LAAllConnections object that every later fill-in step reads pod counts, clock
 * settings, thresholds, unit intervals and footprints from. CreateConfig then deletes any old
 * output, copies the template (working-directory path first, install-folder path second), loads it
 * and runs a fixed sequence of private steps. Those steps add attributes and child elements to
 * nodes the template must already contain. Label, waveform and listing content comes from a
 * separate label definition file chosen by bus type. Problems are recorded in the shared
 * ConfigCreatorErrorLogger instead of being thrown; a failed delete or copy returns before
 * anything is written, while an error inside a later step only ends that step and the document is
 * still saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using MELROLOREyescanInterface;
using System.IO;    // for Directory
using System.Drawing;     // for Point
using System.Resources;     // for ResourceManager
using System.Reflection;    // for Assembly
using System.Windows.Forms;     // for Application
using Microsoft.Win32;   // for Registry

namespace VeldaTro
{
    /// <summary>
    /// Singleton reached through Instance; it holds the LAAllConnections produced by the last
    /// sanity check, and CreateConfig reads that object throughout.
    /// </summary>
    public class ConfigCreatorEngine
    {
        /// <summary>
        /// Private so the static _instance field below is the only instance.
        /// </summary>
        private ConfigCreatorEngine()
        {
        }

        // Properties:

        public LAAllConnections LAConnections { get; private set; }

     
        //  public methods

        public bool DoSanityCheckAndGenerateIntermediateClassInfo(out string errStr)
        {
            errStr = "";
            // (note: could also be a function which clears errors Engine.Instance.Logger.Instance.ClearAll();)

            LAConnections = new LAAllConnections();

            // Each call replaces LAConnections with a new LAAllConnections, so data from an
            // earlier check is dropped; the return value and errStr come straight from that
            // object's own check.
            return LAConnections.DoSanityCheckAndGenerateIntermediateClassInfo(out errStr);
        }

        /// <summary>
        /// Must run after DoSanityCheckAndGenerateIntermediateClassInfo, because the fill-in steps
        /// call methods on LAConnections, which is null until that method has run once.
        /// </summary>
        public void CreateConfig(string newConfigFilename)
        {
            // Clears the shared logger so errors that callers read after this method belong only
            // to this run.
            ConfigCreatorErrorLogger.Instance.ClearAll();

            try
            {
                // The delete is needed because the File.Copy overload used below does not
                // overwrite and throws when the destination already exists.
                File.Delete(newConfigFilename);     // see http://msdn.microsoft.com/en-us/library/4fke563y.aspx
                                                    // (Does not throw on nonexistent file, but will throw on a read-only file.)
            }
            catch (Exception)
            {
                // Returns without saving, so any existing file is left in place if it could not be
                // deleted.
                ConfigCreatorErrorLogger.Instance.AddError("Error writing to specified configuration filename. Is there a read-only file of that name?");
                return;
            }

            // The relative path resolves against the process working directory; for an
            // unrecognized bus type it is null, File.Copy throws, and the catch below turns that
            // into a retry with the install-folder path.
            string copyPath = GetStarterConfigRelativePath();
            bool success = true;
            try
            {
                File.Copy(copyPath, newConfigFilename);   // File.Copy doesn't copy read-only attributes either
            }
            catch (Exception)
            {
                success = false;
            }
            if (!success)
            {
                // Fallback: install folder from the registry plus the add-on folder plus the same
                // relative path.
                copyPath = GetStarterConfigAbsolutePath();
                try
                {
                    File.Copy(copyPath, newConfigFilename);
                }
                catch (Exception)
                {
                    // Both copy attempts failed, so nothing is written and the logged error is the
                    // only result.
                    ConfigCreatorErrorLogger.Instance.AddError("Error creating specified configuration file. Is there a permissions problem, or is the disk full?");
                    return;
                }
            }

            XmlDocument configDocument = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the template
            // might reference.
            configDocument.XmlResolver = null;
            // Not wrapped in a try, so a template that is not well-formed XML throws out of
            // CreateConfig instead of being logged.
            configDocument.Load(newConfigFilename);

            // Each step below finds its target with SelectSingleNode and uses the result directly,
            // so the template must contain every element named in those paths; a missing one ends
            // this method with a NullReferenceException before saving.
            UpdateFileInfo(configDocument);
            UpdateOverviewInfo(configDocument);     // do this before others templatized with module name
            SetModuleInfo(configDocument);
            // Waveform and listing content is copied in from the label definition file and then
            // tagged with the module name, which SetModuleInfo has just written into the module
            // setup.
            SetWaveformXML(configDocument);     // before updating probe and bus labels    
            SetListingXML(configDocument);
            // Probe footprints go last; they only append new Probe elements and do not depend on
            // the label-related nodes.
            UpdateProbeConnectionInfo(configDocument);      // do this after label related info

            // XmlDocument.Load has already read and closed the file, so the writer can reopen the
            // same filename and overwrite it.
            XmlNoDeclarationTextWriter noDeclarationWriter = new XmlNoDeclarationTextWriter(newConfigFilename, Encoding.UTF8);
            noDeclarationWriter.Formatting = System.Xml.Formatting.Indented;     // http://msdn.microsoft.com/en-us/library/system.xml.formatting.aspx
            noDeclarationWriter.IndentChar = ' ';
            noDeclarationWriter.QuoteChar = '\'';   // Use ' over " because " is used inside for XML info
            configDocument.Save(noDeclarationWriter);
            // Closing flushes buffered output and releases the file; without it the saved file may
            // be incomplete.
            noDeclarationWriter.Close();
        }

        //  private supporting functions

        private string GetStarterConfigRelativePath()
        {
            // (could put this porting in LAAllConnections, but MainModel.BusType is unchanged over sessions, so no reason not to access here directly)
            //  (could also make this function templated, by relevant bus type, number of pods, and pod subtype)
            EBusType busType = MainModel.Instance.BusType;
            // Returns a path relative to the working directory, e.g. MELROLOR3 gives "Starter
            // Config Files\MELROLOR3StarterConfigU4154.xml"; the same relative part is reused
            // under the install folder by GetStarterConfigAbsolutePath.
            if (busType == EBusType.MELROLOR3)
            {
                return c_starterConfigDir + "MELROLOR3StarterConfigU4154.xml";
            }
            else if (busType == EBusType.MELROLOR4LT2500)
            {
                return c_starterConfigDir + "MELROLOR4LT2500StarterConfigU4154.xml";
            }
            else if (busType == EBusType.LPDDR2)
            {
                return c_starterConfigDir + "LPDDR2StarterConfigU4154.xml";
            }
            else if (busType == EBusType.LPDDR3)
            {
                return c_starterConfigDir + "LPDDR3StarterConfigU4154.xml";
            }
            // Any other bus type yields null; both copy attempts in CreateConfig then fail and the
            // permissions/disk error is logged.
            return null;
        }

        /// <summary>
        /// Install folder from the registry plus c_VeldaTroAbsolutePathAddOn plus the
        /// relative starter path, e.g.
        /// "&lt;install&gt;ExternalApps\MELROLORApps\VeldaTro\Starter Config
        /// Files\MELROLOR3StarterConfigU4154.xml".
        /// </summary>
        private string GetStarterConfigAbsolutePath()
        {
            string laInstallPath = GetLAInstallPathFromRegistry();
            // Plain concatenation with no separator added, so the result is only a valid path if
            // the registry value ends with a directory separator.
            string labelDefPath = laInstallPath + c_VeldaTroAbsolutePathAddOn;
            return labelDefPath + GetStarterConfigRelativePath();
        }

        /// <summary>
        /// Same bus-type mapping as the starter config, but pointing into the label definition
        /// folder, e.g. LPDDR2 gives "Label Definition Files\LPDDR2Labels.xml".
        /// </summary>
        private string GetLabelInfoRelativePath()
        {
            EBusType busType = MainModel.Instance.BusType;
            if (busType == EBusType.MELROLOR3)
            {
                return c_labelDefDir + "MELROLOR3Labels.xml";
            }
            if (busType == EBusType.MELROLOR4LT2500)
            {
                return c_labelDefDir + "MELROLOR4LT2500Labels.xml";
            }
            if (busType == EBusType.LPDDR2)
            {
                return c_labelDefDir + "LPDDR2Labels.xml";
            }
            if (busType == EBusType.LPDDR3)
            {
                return c_labelDefDir + "LPDDR3Labels.xml";
            }
            // Other bus types yield null; GetLabelInfoPath then falls back to the install path,
            // which ends in the add-on folder itself, and the later XML load fails and is logged.
            return null;
        }

        private string GetLabelInfoAbsolutePath()
        {
            string laInstallPath = GetLAInstallPathFromRegistry();
            // Built the same way as the starter config path, so the same trailing-separator rule
            // applies to the registry value.
            string labelDefPath = laInstallPath + c_VeldaTroAbsolutePathAddOn;
            return labelDefPath + GetLabelInfoRelativePath();
        }

        /// <summary>
        /// Shared by GetLabelDefinitions, SetWaveformXML and SetListingXML, so all three read the
        /// same label file.
        /// </summary>
        private string GetLabelInfoPath()
        {
            string probLabelInfoPath = GetLabelInfoRelativePath();
            // File.Exists returns false for a null or missing path, so both cases move on to the
            // install-folder path without throwing.
            if (System.IO.File.Exists(probLabelInfoPath))
            {
                return probLabelInfoPath;
            }
            else  // alternative path to try
            {
                return GetLabelInfoAbsolutePath();
            }
        }

        // note:  the keys are X86 in an WOW6432Node in a X64 machine for 32-bit apps--so HKEY_LOCAL_MACHINE only for 32-bit apps
        // http://msdn.microsoft.com/en-us/library/wthct5hs.aspx
        // http://msdn.microsoft.com/en-us/library/system.diagnostics.process.environment_properties%28v=vs.71%29.aspx
        // http://msdn.microsoft.com/en-us/library/d4bee1zb(v=vs.71).aspx
        // http://msdn.microsoft.com/en-us/library/microsoft.win32.registry.classesroot.opensubkey(v=vs.71).aspx
        // http://msdn.microsoft.com/en-us/library/microsoft.win32.registry.currentuser.aspx
        // http://www.codeproject.com/Articles/9490/Introduction-to-Registry-Access-classes-in-NET-Fr
        // http://www.dreamincode.net/forums/topic/195162-retrieving-from-windows-current-version-information/
        // http://www.c-sharpcorner.com/UploadFile/Jarnel/RegInNet07012006054722AM/RegInNet.aspx
        private string GetLAInstallPathFromRegistry()
        {
            // note: we never use the $LA_LIB_LOCATION env variable, not in the app anywhere nor in the setup vdproj
            // also, never relies on the H: drive being mapped to anything

            // (note that these are keys for a 64-bit machine, because we're building the app to
            // only run with the 64-bit version of the Agilent application, so in
            // a 64-bit machine, the registry editor shows these keys as:
            // HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\ZenriTia\Logic Analyzer\Locations)
            string laInstallPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZenriTia\\Logic Analyzer\\Locations", "LogicAnalyzer", "");

            // Registry.GetValue returns the third argument when the value name is missing under an
            // existing key, and null when the key itself does not exist; the string concatenations
            // in the callers treat null as empty.
            return laInstallPath;
        }

        /// <summary>
        /// Sets Desc and Date on the root File element; XmlAttributeCollection.Append replaces an
        /// attribute of the same name, so template values are overwritten rather than duplicated.
        /// </summary>
        private void UpdateFileInfo(XmlDocument document)
        {
// <File Desc="Configuration file for MELROLOR3 and LPDDR3 created by LA Custom Configuration Creator SDA for MELROLOR/LPDDR" Date="Thursday, September 29, 2011">
            XmlNode fileNode = document.SelectSingleNode("File");
            XmlAttribute descAttr = document.CreateAttribute("Desc");
            // GetDescription is applied to the bus type enum to get display text for the
            // description.
            descAttr.Value = "Configuration file for " + MainModel.Instance.BusType.GetDescription() + " created by MELROLOR/LPDDR Custom Configuration Creator";
            fileNode.Attributes.Append(descAttr);
            XmlAttribute dateAttr = document.CreateAttribute("Date");
            // ToLongDateString follows the current culture, so the date text depends on the
            // machine running the tool.
            dateAttr.Value = DateTime.Now.ToLongDateString();       // (format example: "Thursday, September 29, 2011"; or use SortableDateTimePattern if only care about sortability...)
            fileNode.Attributes.Append(dateAttr);
        }

        /// <summary>
        /// Fills the overview module entry with the configured module name, module type, and slot,
        /// channel and subtype counts taken from LAConnections, then writes the same module name
        /// into two more Module nodes of the overview.
        /// </summary>
        private void UpdateOverviewInfo(XmlDocument document)
        {
            // example:
            //  <Setup>
            //     <Overview>
            //        <Setup>
            //          <Module Name="SDA for MELROLOR/LPDDR" Type="N4157A/WB/WC/YB/YC" NumSlots="1" NumChannels="72" Subtype="Clocking Module" />
            // (we create the module since no "Module" previously there in template...)
            XmlNode fileNode = document.SelectSingleNode("File");
            // Walks File/Configuration/Setup/Overview/Setup/Module; the final Module element must
            // already exist in the template, since attributes are appended to it directly.
            XmlNode configurationNode = fileNode.SelectSingleNode("Configuration");
            XmlNode setupNode = configurationNode.SelectSingleNode("Setup");
            XmlNode overviewNode = setupNode.SelectSingleNode("Overview");
            XmlNode overviewSetupNode = overviewNode.SelectSingleNode("Setup");
            XmlNode moduleOverviewSpecNode = overviewSetupNode.SelectSingleNode("Module");

            XmlAttribute attrModuleName = document.CreateAttribute("Name");
            attrModuleName.Value = MainModel.Instance.Options.ConfigModuleName;
            moduleOverviewSpecNode.Attributes.Append(attrModuleName);

            XmlAttribute attrModuleType = document.CreateAttribute("Type");
            attrModuleType.Value = MainModel.Instance.Options.ModuleType.GetDescription();
            moduleOverviewSpecNode.Attributes.Append(attrModuleType);

            XmlAttribute attrModuleNumSlots = document.CreateAttribute("NumSlots");
            // Slot count is the number of cards LAConnections found; channel count uses
            // GetNumChannelsInConfig, not the full count used for UIIntervals later.
            attrModuleNumSlots.Value = LAConnections.GetNumCardsInConfig().ToString();
            moduleOverviewSpecNode.Attributes.Append(attrModuleNumSlots);

            XmlAttribute attrModuleNumChannels = document.CreateAttribute("NumChannels");
            attrModuleNumChannels.Value = LAConnections.GetNumChannelsInConfig().ToString();
            moduleOverviewSpecNode.Attributes.Append(attrModuleNumChannels);

            XmlAttribute attrModuleSubtype = document.CreateAttribute("Subtype");
            // Subtype text is chosen by MainModel from the number of pods in use.
            attrModuleSubtype.Value = MainModel.Instance.GetModuleSubtype(LAConnections.GetNumPodsInConfig());
            moduleOverviewSpecNode.Attributes.Append(attrModuleSubtype);

            // (also insert the module set also for LA/DSA probe overview setup window?)
            //          <Probe Name="SDA for MELROLOR" Type="Clock">
            //              <Pods Index="1" />
            //              <Pods Index="2" />
            //              <Pods Index="3" />
            XmlNode moduleOverviewSpecNode2 = overviewNode.SelectSingleNode("Module");
            // A second Module element directly under Overview gets only the Name attribute.
            XmlAttribute attrModuleName2 = document.CreateAttribute("Name");
            attrModuleName2.Value = MainModel.Instance.Options.ConfigModuleName;
            moduleOverviewSpecNode2.Attributes.Append(attrModuleName2);

            // The first Probe element under Overview must contain a Module child, which also
            // receives only the module name.
            XmlNode moduleOverviewProbeSpecNode = overviewNode.SelectSingleNode("Probe");
            XmlNode moduleOverviewProbeSpecChildNode = moduleOverviewProbeSpecNode.SelectSingleNode("Module");
            XmlAttribute attrModuleName3 = document.CreateAttribute("Name");
            attrModuleName3.Value = MainModel.Instance.Options.ConfigModuleName;
            moduleOverviewProbeSpecChildNode.Attributes.Append(attrModuleName3);
        }

        /// <summary>
        /// Names the main Module under Configuration/Setup, then fills pod assignment, sampling,
        /// clocking and bus-signal setup in that order, each working inside this same module node.
        /// </summary>
        private void SetModuleInfo(XmlDocument document)
        {
            //  <File Desc="Configuration file for MELROLOR3 (single chip) created by user1 on comp1">
            XmlNode fileNode = document.SelectSingleNode("File");
            //  <Configuration><Setup>
            XmlNode configNode = fileNode.SelectSingleNode("Configuration");
            XmlNode configSetupNode = configNode.SelectSingleNode("Setup");
            //      <Module Name="SDA for MELROLOR/LPDDR">
            XmlNode moduleNode = configSetupNode.SelectSingleNode("Module");
            //          <PodAssignment><Pods><Pod Index="1" ClockingPod="True" />
            XmlAttribute attrModuleName = document.CreateAttribute("Name");
            // Same name as written in the overview, so the waveform and listing bus signals tagged
            // later point at this module.
            attrModuleName.Value = MainModel.Instance.Options.ConfigModuleName;
            moduleNode.Attributes.Append(attrModuleName);

            //            <PodSettings>
            //              <Pod Index="1" StateClockSetting="CLK3" ProbeType="DQ" Threshold="HSTL" ClockThreshold="HSTL">
            //                <SamplingPositions>
            // SetSamplingPositions is already handled when we set the individual pod/channel thresholds

            SetPodAssignmentInfo(document, moduleNode);
            SetSamplingInfo(document, moduleNode);
            SetClockingInfo(document, moduleNode);
            SetBusSignalSetupInfo(document, moduleNode);
        }

        /// <summary>
        /// Pods 1 and 2 are always written as clocking pods, the rest as non-clocking; e.g. 4 pods
        /// to assign gives Index 1 True, 2 True, 3 False, 4 False.
        /// </summary>
        private void SetPodAssignmentInfo(XmlDocument document, XmlNode moduleNode)
        {
            //          <PodAssignment><Pods><Pod Index="1" ClockingPod="True" />
            XmlNode podAssignmentNode = moduleNode.SelectSingleNode("PodAssignment");

            podAssignmentNode.AppendChild(GetPodAssignmentPodElement(document, 1, true));
            podAssignmentNode.AppendChild(GetPodAssignmentPodElement(document, 2, true));
            // Starts at 3 because the first two pods were appended above; if fewer than three pods
            // are to be assigned, the loop body never runs and only pods 1 and 2 are present.
            for (int podIndex = 3; podIndex <= LAConnections.GetNumPodsToAssign(); podIndex++)
            {
                podAssignmentNode.AppendChild(GetPodAssignmentPodElement(document, podIndex, false));
            }
        }

        /// <summary>
        /// Unlike the other pod helpers, podIndex here is already 1-based and is written unchanged.
        /// </summary>
        private XmlNode GetPodAssignmentPodElement(XmlDocument document, int podIndex, bool isClockPod)
        {
//            <Pod Index="3" ClockingPod="True" />
            XmlElement podElement = document.CreateElement("Pod");

            XmlAttribute attrPodIndex = document.CreateAttribute("Index");
            attrPodIndex.Value = (podIndex).ToString();
            podElement.Attributes.Append(attrPodIndex);

            XmlAttribute attrPodClocking = document.CreateAttribute("ClockingPod");
            // bool.ToString gives "True" or "False", the capitalized form shown in the template
            // example.
            attrPodClocking.Value = isClockPod.ToString();
            podElement.Attributes.Append(attrPodClocking);

            return podElement;
        }

        /// <summary>
        /// Writes the MaxSpeed that MainModel reports onto the template's SamplingSetup/Sampling
        /// element.
        /// </summary>
        private void SetSamplingInfo(XmlDocument document, XmlNode moduleNode)
        {
            //          <SamplingSetup>
            //            <Sampling MaxSpeed="1600" />
            XmlNode samplingSetupNode = moduleNode.SelectSingleNode("SamplingSetup");
            XmlNode samplingNode = samplingSetupNode.SelectSingleNode("Sampling");

            XmlAttribute attrMaxSpeed = document.CreateAttribute("MaxSpeed");
            attrMaxSpeed.Value = MainModel.Instance.GetMaxSpeed().ToString();
            samplingNode.Attributes.Append(attrMaxSpeed);
        }

        /// <summary>
        /// Sets the state clock mode from LAConnections and the edge value from MainModel; only the
        /// first Edge under Master/ClockGroup/Edges is changed.
        /// </summary>
        private void SetClockingInfo(XmlDocument document, XmlNode moduleNode)
        {
//            <StateClockSpec Mode="MasterOnly">
        //<Master ClockName="CLK">
        //    <ClockGroup>
        //      <Edges>
        //        <Edge Value="Pos" />
            XmlNode samplingSetupNode = moduleNode.SelectSingleNode("SamplingSetup");
            XmlNode stateClockSpecNode = samplingSetupNode.SelectSingleNode("StateClockSpec");

            XmlAttribute attrMode = document.CreateAttribute("Mode");
            // The clocking mode text comes from LAConnections and is written as-is, e.g.
            // "MasterOnly" in the template example.
            attrMode.Value = LAConnections.GetClockingMode();
            stateClockSpecNode.Attributes.Append(attrMode);

            XmlNode masterNode = stateClockSpecNode.SelectSingleNode("Master");
            XmlNode clockGroupNode = masterNode.SelectSingleNode("ClockGroup");
            XmlNode edgesNode = clockGroupNode.SelectSingleNode("Edges");
            XmlNode edgeNode = edgesNode.SelectSingleNode("Edge");

            XmlAttribute attrEdgeSpec = document.CreateAttribute("Value");
            attrEdgeSpec.Value = MainModel.Instance.GetClockingEdgeSpecifier();
            edgeNode.Attributes.Append(attrEdgeSpec);
        }

        /// <summary>
        /// Appends one PodSettings entry per assigned pod, then fills unit intervals, per-pod clock
        /// choices and the label bus signals, all under the same BusSignalSetup node.
        /// </summary>
        private void SetBusSignalSetupInfo(XmlDocument document, XmlNode moduleNode)
        {
//          <BusSignalSetup>
//            <PodSettings>
//              <Pod Index="1" StateClockSetting="CLK" ProbeType="CA_or_CLK" Threshold="HSTL" ClockThreshold="HSTL">
//                <SamplingPositions>
            XmlNode busSignalSetupNode = moduleNode.SelectSingleNode("BusSignalSetup");
            XmlNode podSettingsNode = busSignalSetupNode.SelectSingleNode("PodSettings");
            // Loop is 0-based because the LAConnections per-pod getters take 0-based indices;
            // GetPodSettingsPodElement converts to the 1-based Index written to the file.
            for (int podIndex = 0; podIndex < LAConnections.GetNumPodsToAssign(); podIndex++)
            {
                podSettingsNode.AppendChild(GetPodSettingsPodElement(document, podIndex));
            }

            SetUnitIntervals(document, busSignalSetupNode);

            SetStatePodClockChoices(document, busSignalSetupNode);

            // Label bus signals are built from the label definition file; if that file cannot be
            // used, the step returns and the rest of the configuration is still saved.
            CreateLabelXML(document, busSignalSetupNode);     // e.g., <BusSignals><BusSignal Source = "POD1.D0, POD1.D1" ...
        }

        /// <summary>
        /// Takes a 0-based pod index, e.g. podIndex 0 becomes Index="1", while the same 0 is passed
        /// to LAConnections for clock, probe type, clock threshold and channel offsets.
        /// </summary>
        private XmlNode GetPodSettingsPodElement(XmlDocument document, int podIndex)
        {
            //<Pod Index="1" StateClockSetting="CLK3" ProbeType="CA_or_CLK" Threshold="HSTL" ClockThreshold="HSTL">
            //  <SamplingPositions>
            XmlElement podElement = document.CreateElement("Pod");

            XmlAttribute attrPodIndex = document.CreateAttribute("Index");
            attrPodIndex.Value = (podIndex + 1).ToString();
            podElement.Attributes.Append(attrPodIndex);
            XmlAttribute attrPodStateClockSetting = document.CreateAttribute("StateClockSetting");
            attrPodStateClockSetting.Value = LAConnections.GetStateClockSettingForPod(podIndex);
            podElement.Attributes.Append(attrPodStateClockSetting);
            XmlAttribute attrPodProbeType = document.CreateAttribute("ProbeType");
            attrPodProbeType.Value = LAConnections.GetProbeTypeForPod(podIndex);
            podElement.Attributes.Append(attrPodProbeType);
            XmlAttribute attrPodThreshold = document.CreateAttribute("Threshold");
            // Data threshold is fixed to HSTL for every pod; only the clock threshold varies per
            // pod.
            attrPodThreshold.Value = "HSTL";
            podElement.Attributes.Append(attrPodThreshold);
            XmlAttribute attrPodClockThreshold = document.CreateAttribute("ClockThreshold");
            attrPodClockThreshold.Value = LAConnections.GetClockThresholdSettingForPod(podIndex);
            podElement.Attributes.Append(attrPodClockThreshold);

            // create the SamplingPositions Node
            XmlElement samplingPositionsElement = document.CreateElement("SamplingPositions");
            // The bound is inclusive, so each pod gets 17 Channel entries, Index 0 through 16.
            for (int channelIndex = 0; channelIndex <= 16; channelIndex++)
            {
                samplingPositionsElement.AppendChild(GetPodChannelElement(document, podIndex, channelIndex));
            }
            podElement.AppendChild(samplingPositionsElement);

            return podElement;
        }

        /// <summary>
        /// Channel index is the channel within the pod; LAConnections uses the pod and channel pair
        /// to look up the threshold offset.
        /// </summary>
        private XmlNode GetPodChannelElement(XmlDocument document, int podIndex, int channelIndex)
        {
//                  <Channel Index="0" SamplePosition="0ps" ThresholdOffset="0 V" />
            XmlElement channelElement = document.CreateElement("Channel");

            XmlAttribute attrChannelIndex = document.CreateAttribute("Index");
            attrChannelIndex.Value = (channelIndex).ToString();       // I think the channel number needs to be channel number in POD..
            channelElement.Attributes.Append(attrChannelIndex);
            XmlAttribute attrChannelSamplePosition = document.CreateAttribute("SamplePosition");
            attrChannelSamplePosition.Value = "0 ps";       // use of negative number this has an effect..
            channelElement.Attributes.Append(attrChannelSamplePosition);
            XmlAttribute attrChannelThresholdOffset = document.CreateAttribute("ThresholdOffset");
            // The offset string comes from LAConnections and is written unchanged; the sample
            // position is the same fixed value for every channel.
            attrChannelThresholdOffset.Value = LAConnections.GetThresholdOffsetForPodBit(podIndex, channelIndex);     // can be + or - 0.15, may be +/- 0.0...
            channelElement.Attributes.Append(attrChannelThresholdOffset);

            return channelElement;
        }

        /// <summary>
        /// One UIInterval per channel in the configuration, numbered from 0, using
        /// GetFullNumChannelsInConfig rather than the count written to NumChannels in the overview.
        /// </summary>
        private void SetUnitIntervals(XmlDocument document, XmlNode busSignalSetupNode)
        {
            XmlNode uiIntervalsNode = busSignalSetupNode.SelectSingleNode("UIIntervals");

            for (int i = 0; i < LAConnections.GetFullNumChannelsInConfig(); i++)
            {
                uiIntervalsNode.AppendChild(GetUnitIntervalSection(document, i));
            }
        }

        /// <summary>
        /// bitNum is both the written BitNumber and the key passed to LAConnections, so
        /// BitNumber="5" carries the interval value for bit 5.
        /// </summary>
        private XmlNode GetUnitIntervalSection(XmlDocument document, int bitNum)
        {
// <UIInterval BitNumber="0" UIValue="0" />
            XmlElement elem = document.CreateElement("UIInterval");

            XmlAttribute attrIntervalBitNumber = document.CreateAttribute("BitNumber");
            attrIntervalBitNumber.Value = (bitNum).ToString();
            elem.Attributes.Append(attrIntervalBitNumber);

            XmlAttribute attrIntervalUIValue = document.CreateAttribute("UIValue");
            attrIntervalUIValue.Value = LAConnections.GetUnitIntervalValueForBit(bitNum).ToString();
            elem.Attributes.Append(attrIntervalUIValue);

            return elem;
        }

        /// <summary>
        /// One PodStateClockChoices entry per assigned pod, with the same 0-based-to-1-based index
        /// shift as PodSettings.
        /// </summary>
        private void SetStatePodClockChoices(XmlDocument document, XmlNode busSignalSetupNode)
        {
//            <PodStateClockChoices>
//              <Pod Index="1" Pod="1" />
            XmlNode podStateClockChoicesNode = busSignalSetupNode.SelectSingleNode("PodStateClockChoices");

            for (int podNum = 0; podNum < LAConnections.GetNumPodsToAssign(); podNum++)
            {
                podStateClockChoicesNode.AppendChild(GetPodStateClockChoicePod(document, podNum));
            }
        }

        /// <summary>
        /// Converts the 0-based pod number to Index, e.g. podNum 2 becomes Index="3".
        /// </summary>
        private XmlNode GetPodStateClockChoicePod(XmlDocument document, int podNum)
        {
//          <Pod Index="1" Pod="1" />
            XmlElement elem = document.CreateElement("Pod");

            XmlAttribute attrPodIndex = document.CreateAttribute("Index");
            attrPodIndex.Value = (podNum + 1).ToString();
            elem.Attributes.Append(attrPodIndex);

            XmlAttribute attrPod = document.CreateAttribute("Pod");
            // Every pod gets the same Pod value of 1, independent of podNum.
            attrPod.Value = "1";
            elem.Attributes.Append(attrPod);

            return elem;
        }

        /// <summary>
        /// Adds a Clear element and then one BusSignal per label definition to the template's
        /// BusSignals node; if the label definitions cannot be loaded, nothing at all is added, not
        /// even Clear.
        /// </summary>
        private void CreateLabelXML(XmlDocument document, XmlNode busSignalSetupNode)
        {
            // write the node into busSignalSetupNode, under BusSignals
            List<LALabelDefinition> labels;
            // On failure GetLabelDefinitions has already logged the reason, or a label failed its
            // own parsing, so this method just stops.
            bool labelsExist = GetLabelDefinitions(out labels);
            if (labelsExist == false)
            {
                return;
            }

            XmlNode busSignalsNode = busSignalSetupNode.SelectSingleNode("BusSignals");
            // The Clear element goes in before any label so it precedes every appended bus signal
            // in document order.
            XmlElement node = document.CreateElement("Clear");     // appends <Clear></Clear> element to busSignalsNode...
            busSignalsNode.AppendChild(node);
            
            foreach (LALabelDefinition label in labels)
            {
                // Each label builds its own XML from LAConnections; a null result leaves that
                // label out, and the remaining labels are still added.
                XmlNode nd = label.GetConfigLabelXML(document, LAConnections);
                if (nd != null)
                {
                    busSignalsNode.AppendChild(nd);
                }
            }
        }
        /// <summary>
        /// Loads the label definition file and parses every LabelRelatedInfo/LabelDefinitions/Label
        /// element into an LALabelDefinition; returns false on a load error, a missing element or
        /// any label that fails to parse.
        /// </summary>
        private bool GetLabelDefinitions(out List<LALabelDefinition> labels)
        {
            // Assigned first so the out parameter is a non-null list on every return path,
            // including failures.
            labels = new List<LALabelDefinition>();

            // (open config file corresponding to BusType)

            string labelDefPath = GetLabelInfoPath();
            XmlDocument labelDefDocument = new XmlDocument();
            labelDefDocument.XmlResolver = null;
            try
            {
                labelDefDocument.Load(labelDefPath);
            }
            catch (Exception)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Error opening label definition file. If you are using the default label definition file, you might need to reinstall the software.");
                return false;
            }

            XmlNode labelRelatedInfoNode = labelDefDocument.SelectSingleNode("LabelRelatedInfo");
            if (labelRelatedInfoNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'LabelRelatedInfo' not found in label definition file.");
                return false;
            }
            XmlNode labelDefinitionsNode = labelRelatedInfoNode.SelectSingleNode("LabelDefinitions");
            if (labelDefinitionsNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'LabelDefinitions' not found in label definition file.");
                return false;
            }
            // An empty LabelDefinitions element yields no labels, and the method still returns
            // true, so CreateLabelXML adds only the Clear element.
            XmlNodeList labelNodes = labelDefinitionsNode.SelectNodes("Label");

            foreach (XmlNode node in labelNodes)
            {
              LALabelDefinition labelDef = new LALabelDefinition();
              // The first label that fails InitFromXML aborts the whole load; labels parsed before
              // it stay in the list but the caller discards them on false, and no error is logged
              // here.
              if (!labelDef.InitFromXML(node))
              {
                return false;
              }
              labels.Add(labelDef);
            }

            return true;
        }

        /// <summary>
        /// Appends one Probe element per footprint from LAConnections to
        /// File/Configuration/Setup/Probe/Properties/DefinedProbes, all of which must exist in the
        /// template.
        /// </summary>
        private void UpdateProbeConnectionInfo(XmlDocument document)
        {

            //<Probe Name="SDA for MELROLOR" Type="Clock">
            //  <Pods Index="1" />
            //  <Pods Index="2" />
            //  <Pods Index="3" />
            //  <Pods Index="4" />
            //  <Signals />
            //</Probe>            
            //  name of probe... type of footprint...
            
            XmlNode fileNode = document.SelectSingleNode("File");
            XmlNode configurationNode = fileNode.SelectSingleNode("Configuration");
            XmlNode setupNode = configurationNode.SelectSingleNode("Setup");
            XmlNode probeNode = setupNode.SelectSingleNode("Probe");
            XmlNode propertiesNode = probeNode.SelectSingleNode("Properties");

            XmlNode definedProbesNode = propertiesNode.SelectSingleNode("DefinedProbes");

            // Probes are appended in the dictionary's enumeration order; the key becomes the probe
            // Name and the value supplies type and pods.
            Dictionary<string, LAAllConnections.FootprintInfo> footprintMap = LAConnections.GetMapOfFootprintInfo();
            foreach (KeyValuePair<string, LAAllConnections.FootprintInfo> kvP in footprintMap)
            {
                XmlNode newProbe = GetProbeElement(document, kvP.Key, kvP.Value);
                definedProbesNode.AppendChild(newProbe);
            }
        }

        /// <summary>
        /// Builds a Probe with the footprint name and type, a Pods list built from the footprint's
        /// pod connections, and an empty Signals element.
        /// </summary>
        private XmlNode GetProbeElement(XmlDocument document, string footprintName, LAAllConnections.FootprintInfo footprintInfo)
        {
            //  <Probe Name="SDA for MELROLOR3 (single channel) (CLK)" Type="Clock">
            //      <Pods Index="1" />
            //      <Signals />
            
            XmlElement elem = document.CreateElement("Probe");

            XmlAttribute attrProbeName = document.CreateAttribute("Name");
            attrProbeName.Value = footprintName;
            elem.Attributes.Append(attrProbeName);
            XmlAttribute attrProbeType = document.CreateAttribute("Type");
            attrProbeType.Value = footprintInfo.FootprintTypeName;
            elem.Attributes.Append(attrProbeType);

            XmlElement podsElement = document.CreateElement("Pods");
            for (int i = 0; i < footprintInfo.PodConnections.Count; i++)
            {
                // Pod connections are stored 0-based and written 1-based, e.g. connections {0, 2}
                // produce Pod Index="1" and Pod Index="3".
                int podIndex = footprintInfo.PodConnections[i];
                XmlElement podElement = document.CreateElement("Pod");
                XmlAttribute podElemAttrIndex = document.CreateAttribute("Index");
                podElemAttrIndex.Value = (podIndex + 1).ToString();
                podElement.Attributes.Append(podElemAttrIndex);
                podsElement.AppendChild(podElement);
            }
            elem.AppendChild(podsElement);

            // Signals is left empty for every probe.
            XmlElement signalsElement = document.CreateElement("Signals");
            elem.AppendChild(signalsElement);

            return elem;
        }

        /// <summary>
        /// Replaces the content of the template window named "Waveform-1" with the WaveformXML
        /// block from the label definition file, then tags each copied bus signal with the
        /// configured module name.
        /// </summary>
        private void SetWaveformXML(XmlDocument document)
        {
            XmlNode fileNode = document.SelectSingleNode("File");
            XmlNode configNode = fileNode.SelectSingleNode("Configuration");
            XmlNode setupNode = configNode.SelectSingleNode("Setup");
            XmlNodeList windowNodesSearch = setupNode.SelectNodes("Window");

            XmlNode waveformWindow = null;
            foreach (XmlNode windowNodesSearchNode in windowNodesSearch)
            {
                XmlAttribute windowNameAttr = windowNodesSearchNode.Attributes["Name"];
                // Reads the Name attribute of every Window under Setup; the first one named
                // exactly "Waveform-1" is used.
                if (windowNameAttr.Value == "Waveform-1")
                {
                    waveformWindow = windowNodesSearchNode;
                    break;
                }
            }
            if (waveformWindow == null)
            {
                // Without such a window the step is skipped with no error logged.
                return;
            }

            // now, get the waveform XML from the label definition .xml file
            string labelInfoPath = GetLabelInfoPath();
            // The label file is loaded again here, separately from GetLabelDefinitions, so a
            // missing file logs the same open error once per step that needs it.
            XmlDocument labelInfoDocument = new XmlDocument();
            labelInfoDocument.XmlResolver = null;
            try
            {
                labelInfoDocument.Load(labelInfoPath);
            }
            catch (Exception)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Error opening label definition file. If you are using the default label definition file, you might need to reinstall the software.");
                return;
            }
            XmlNode labelRelatedInfoNode = labelInfoDocument.SelectSingleNode("LabelRelatedInfo");
            if (labelRelatedInfoNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'LabelRelatedInfo' not found in label definition file.");
                return;
            }
            XmlNode viewerInfoNode = labelRelatedInfoNode.SelectSingleNode("ViewerInfo");
            if (viewerInfoNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'ViewerInfo' not found in label definition file.");
                return;
            }
            XmlNode waveformXMLNode = viewerInfoNode.SelectSingleNode("WaveformXML");
            if (waveformXMLNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'WaveformXML' not found in label definition file.");
                return;
            }

            // set InnerXml of old Waveform node
            string newNodeStr = waveformXMLNode.InnerXml;
            // Setting InnerXml replaces all children of the window but keeps the window element
            // and its own attributes, including Name.
            waveformWindow.InnerXml = newNodeStr;

            // make sure the pod references are the same as our current module...
            XmlNode setupInWaveformNode = waveformWindow.SelectSingleNode("Setup");
            if (setupInWaveformNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'Setup' not found in the waveform XML obtained from the label definition file.");
                return;
            }

            XmlNode busSignalsNode = setupInWaveformNode.SelectSingleNode("BusSignals");
            if (busSignalsNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'BusSignals' not found in the waveform XML obtained from the label definition file.");
                return;
            }

            XmlNodeList busSignalNodes = busSignalsNode.SelectNodes("BusSignal");
            if (busSignalNodes == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("No 'BusSignal' elements found in the waveform XML obtained from the label definition file.");
                return;
            }
            // Every copied BusSignal gets the attribute, and Append replaces any Module attribute
            // already present in the label file's copy.
            foreach (XmlNode busSignalNode in busSignalNodes)
            {
                // add <Module Name= attribute and value to each child
                XmlAttribute attrModuleName = document.CreateAttribute("Module");
                attrModuleName.Value = MainModel.Instance.Options.ConfigModuleName;
                busSignalNode.Attributes.Append(attrModuleName);
            }
        }

        /// <summary>
        /// Same flow as SetWaveformXML but for the "Listing-1" window and the ListingXML block,
        /// with a more selective rule for which bus signals get a Module attribute.
        /// </summary>
        private void SetListingXML(XmlDocument document)
        {
            XmlNode fileNode = document.SelectSingleNode("File");
            XmlNode configNode = fileNode.SelectSingleNode("Configuration");
            XmlNode setupNode = configNode.SelectSingleNode("Setup");
            XmlNodeList windowNodesSearch = setupNode.SelectNodes("Window");

            XmlNode listingWindow = null;
            foreach (XmlNode windowNodesSearchNode in windowNodesSearch)
            {
                XmlAttribute windowNameAttr = windowNodesSearchNode.Attributes["Name"];
                // The first Window whose Name is exactly "Listing-1" is used; a template without
                // one skips the step silently.
                if (windowNameAttr.Value == "Listing-1")
                {
                    listingWindow = windowNodesSearchNode;
                    break;
                }
            }
            if (listingWindow == null)
            {
                return;
            }

            // now, get the listing XML from the label definition .xml file
            string labelInfoPath = GetLabelInfoPath();
            XmlDocument labelInfoDocument = new XmlDocument();
            labelInfoDocument.XmlResolver = null;
            try
            {
                labelInfoDocument.Load(labelInfoPath);
            }
            catch (Exception)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Error opening label definition file. If you are using the default label definition file, you might need to reinstall the software.");
                return;
            }
            XmlNode labelRelatedInfoNode = labelInfoDocument.SelectSingleNode("LabelRelatedInfo");
            if (labelRelatedInfoNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'LabelRelatedInfo' not found in label definition file.");
                return;
            }
            XmlNode viewerInfoNode = labelRelatedInfoNode.SelectSingleNode("ViewerInfo");
            if (viewerInfoNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'ViewerInfo' not found in label definition file.");
                return;
            }
            XmlNode listingXMLNode = viewerInfoNode.SelectSingleNode("ListingXML");
            if (listingXMLNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'ListingXML' not found in label definition file.");
                return;
            }

            // set InnerXml of old Listing node
            string newNodeStr = listingXMLNode.InnerXml;
            // Replaces the listing window's children with the label file's ListingXML content
            // while keeping the window element itself.
            listingWindow.InnerXml = newNodeStr;

            // make sure the pod references are the same as our current module...

            XmlNode setupInListingNode = listingWindow.SelectSingleNode("Setup");
            if (setupInListingNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'Setup' not found in the listing XML obtained from the label definition file.");
                return;
            }

            XmlNode busSignalsNode = setupInListingNode.SelectSingleNode("BusSignals");
            if (busSignalsNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("Element 'BusSignals' not found in the listing XML obtained from the label definition file.");
                return;
            }

            XmlNodeList busSignalNodes = busSignalsNode.SelectNodes("BusSignal");
            if (busSignalNodes == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("No 'BusSignal' elements found in the listing XML obtained from the label definition file.");
                return;
            }
            foreach (XmlNode busSignalNode in busSignalNodes)
            {
                XmlAttribute attrName = busSignalNode.Attributes["Name"];
                // Signals with no Name, and the "Time" and "Sample Number" columns, are left
                // without a module reference.
                if (attrName == null || attrName.Value == "Time" || attrName.Value == "Sample Number")
                {
                    continue;
                }

                // check not already set...
                XmlAttribute attrModuleName0 = busSignalNode.Attributes["Module"];
                // A Module attribute already present in the label file is kept, unlike the
                // waveform step, which always overwrites it.
                if (attrModuleName0 == null)
                {
                    // add <Module Name= attribute and value to each child
                    XmlAttribute attrModuleName = document.CreateAttribute("Module");
                    attrModuleName.Value = MainModel.Instance.Options.ConfigModuleName;
                    busSignalNode.Attributes.Append(attrModuleName);
                }
            }
        }

        //  private member variables

        private const string c_VeldaTroAbsolutePathAddOn = "ExternalApps\\MELROLORApps\\VeldaTro\\";
        /// <summary>
        /// Created once when the class is first used; Instance always returns this same object, so
        /// LAConnections is shared by every caller.
        /// </summary>
        private static readonly ConfigCreatorEngine _instance = new ConfigCreatorEngine();
        public static ConfigCreatorEngine Instance
        {
            get { return _instance; }
        }
        // note:  do not remove the directory "separators", may forget that / is never at end... 
        private const string c_starterConfigDir = "Starter Config Files\\";
        /// <summary>
        /// The trailing separators matter because file names are appended by plain concatenation,
        /// e.g. "Label Definition Files\" + "LPDDR3Labels.xml".
        /// </summary>
        private const string c_labelDefDir = "Label Definition Files\\";
    }
}
