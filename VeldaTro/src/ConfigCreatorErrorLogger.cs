/*
 * Collects the diagnostics raised while a configuration file is built. These are free-text
 * warnings and errors, messages about labels that were not created, and per-bus bit-mapping notes
 * graded Info, Warning or Error. Every caller shares the one instance reached through Instance, so
 * all writes go into the same collections until ClearAll replaces them. The public
 * AddBitMappingInfo consumes a label's bit list and files its notes by bus through the private
 * overload. GetWarningErrorResults turns Errors and Warnings into one summary text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MELROLOREyescanInterface;

namespace VeldaTro
{
    public class ConfigCreatorErrorLogger
    {
        /// <summary>
        /// Created once on first use of the class; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly ConfigCreatorErrorLogger _instance = new ConfigCreatorErrorLogger();

        private ConfigCreatorErrorLogger()
        {
            ClearAll();
        }

        public enum EBitMapErrorLevel
        {
            Info,
            Warning,
            Error
        }

        public struct EBitMapInfo
        {
            public String Text;
            public EBitMapErrorLevel ErrorLevel;
        }

        /// <summary>
        /// A bus appears as a key only after its first note has been added by the private
        /// AddBitMappingInfo.
        /// </summary>
        public Dictionary<EDDRBus, List<EBitMapInfo>> BitMappingInfo
        {
            get;
            private set;
        }

        public List<string> LabelNotCreatedMessages
        {
            get;
            private set;
        }

        public List<string> Warnings
        {
            get;
            private set;
        }

        public List<string> Errors
        {
            get;
            private set;
        }

        public static ConfigCreatorErrorLogger Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Assigns new collections instead of clearing the old ones, so a list reference obtained
        /// before this call keeps its old contents.
        /// </summary>
        public void ClearAll()
        {
            BitMappingInfo = new Dictionary<EDDRBus, List<EBitMapInfo>>();
            LabelNotCreatedMessages = new List<string>();
            Warnings = new List<string>();
            Errors = new List<string>();
        }

        /// <summary>
        /// Works on the caller's bitList in place and leaves it empty on return; an empty list on
        /// entry records nothing.
        /// </summary>
        public void AddBitMappingInfo(LALabelDefinition label, List<LALabelBitDefinition> bitList)
        {
            if (bitList.Count == 0)
            {
                return;
            }

            //Remove any empty bits we didn't have channels left over for
            Boolean foundEmptyBit = false;
            // Rescans from the start after each removal, because changing a List inside its own
            // foreach makes the enumerator throw on its next step; each empty bit becomes one
            // Error note.
            while (!foundEmptyBit)
            {
                foundEmptyBit = true;
                foreach (LALabelBitDefinition bit in bitList)
                {
                    if (bit.IsEmptyBit)
                    {
                        string emptyBitText = "Could not find unused logic analyzer channel for " + bit.GetBitName() + " in bus/signal " + label.LabelName;
                        AddBitMappingInfo(bit.Signal.Bus.MELROLORBus, emptyBitText, EBitMapErrorLevel.Error);
                        bitList.Remove(bit);
                        foundEmptyBit = false;
                        break;
                    }
                }
            }

            // Each pass takes the bus of bitList[0], finds the lowest index on that bus, walks
            // upward to the end of the consecutive run, then removes that run.
            while (bitList.Count > 0)
            {
                LALabelBitDefinition leftMostBit = bitList[0];
                foreach (LALabelBitDefinition bit in bitList)
                {
                    if (bit.Signal.Bus.MELROLORBus == leftMostBit.Signal.Bus.MELROLORBus && bit.Signal.SignalIndex < leftMostBit.Signal.SignalIndex)
                    {
                        leftMostBit = bit;
                    }
                }

                Int32 index = leftMostBit.Signal.SignalIndex + 1;
                bool foundBit = false;
                // Example with MaxWidth 8: bits 3, 4 and 5 stop the scan at the missing index 6,
                // so the Error branch reports Bits 3 - 5; bits 6 and 7 run index up to 8 and reach
                // the Warning branch below instead.
                while (index < leftMostBit.Signal.Bus.MaxWidth)
                {
                    foundBit = false;
                    foreach (LALabelBitDefinition bit in bitList)
                    {
                        if (bit.Signal.Bus.MELROLORBus == leftMostBit.Signal.Bus.MELROLORBus && bit.Signal.SignalIndex == index)
                        {
                            foundBit = true;
                            break;
                        }
                    }
                    if (!foundBit)
                    {
                        string info = "Bits " + leftMostBit.Signal.SignalIndex + " - " + (index - 1) + " of bus " + leftMostBit.Signal.Bus.MELROLORBus.GetDescription() + " on bus/signal " + label.LabelName + " were not found.";
                        AddBitMappingInfo(leftMostBit.Signal.Bus.MELROLORBus, info, EBitMapErrorLevel.Error);
                        // Removes one bit per index of the run, breaking after each Remove for the
                        // same enumerator reason; a duplicate index leaves its second copy for a
                        // later pass.
                        for (int i = leftMostBit.Signal.SignalIndex; i < index; i++)
                        {
                            foreach (LALabelBitDefinition bit in bitList)
                            {
                                if (bit.Signal.Bus.MELROLORBus == leftMostBit.Signal.Bus.MELROLORBus && bit.Signal.SignalIndex == i)
                                {
                                    bitList.Remove(bit);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    index++;
                }
                // True only when the run reached the last index, MaxWidth - 1, since the gap
                // branch exits with index below MaxWidth; uses singular wording when the run is
                // that one bit.
                if (index == leftMostBit.Signal.Bus.MaxWidth)
                {
                    string info;
                    if (leftMostBit.Signal.SignalIndex == index - 1)
                    {
                        info = "Bit " + leftMostBit.Signal.SignalIndex + " of bus " + leftMostBit.Signal.Bus.MELROLORBus.GetDescription() + " on bus/signal " + label.LabelName + " was not found.";
                    }
                    else
                    {
                        info = "Bits " + leftMostBit.Signal.SignalIndex + " - " + (index - 1) + " of bus " + leftMostBit.Signal.Bus.MELROLORBus.GetDescription() + " on bus/signal " + label.LabelName + " were not found.";
                    }
                    AddBitMappingInfo(leftMostBit.Signal.Bus.MELROLORBus, info, EBitMapErrorLevel.Warning);
                    for (int i = leftMostBit.Signal.SignalIndex; i < index; i++)
                    {
                        foreach (LALabelBitDefinition bit in bitList)
                        {
                            if (bit.Signal.Bus.MELROLORBus == leftMostBit.Signal.Bus.MELROLORBus && bit.Signal.SignalIndex == i)
                            {
                                bitList.Remove(bit);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void AddLabelNotCreatedMessage(string msg)
        {
            LabelNotCreatedMessages.Add(msg);
        }

        public void AddWarning(string warning)
        {
            Warnings.Add(warning);
        }

        public void AddError(string error)
        {
            Errors.Add(error);
        }

        /// <summary>
        /// With no errors, the text opens with the success line and adds warnings only if there are
        /// any; otherwise errors come first, then warnings, one per line. LabelNotCreatedMessages
        /// and BitMappingInfo are not part of this text.
        /// </summary>
        public string GetWarningErrorResults()
        {
            string messages;
            if (Errors.Count == 0)
            {
                messages = "Configuration file successfully generated.";
                if (Warnings.Count != 0)
                {
                    messages += "\n\nThere were warnings - see below:\n";
                    foreach (string warning in Warnings)
                    {
                        messages += "\n" + warning;
                    }
                }
                return messages;
            }

            messages = "There were one or more errors while constructing the configuration file - see below:\n\nErrors:\n";
            foreach (string error in Errors)
            {
                messages += "\n" + error;
            }
            if(Warnings.Count > 0)
            {
                messages += "\n\nWarnings:\n";
                foreach (string warning in Warnings)
                {
                    messages += "\n" + warning;
                }
            }
            return messages;
       }

        public Boolean IsThereAnyBitMappingInfo()
        {
            // Warnings and Errors are not checked here.
            return (BitMappingInfo.Count > 0 || LabelNotCreatedMessages.Count > 0);
        }

        /// <summary>
        /// Creates the bus's list on its first note and appends after that, so notes keep their
        /// insertion order per bus.
        /// </summary>
        private void AddBitMappingInfo(EDDRBus bus, string info, EBitMapErrorLevel errorLevel)
        {
            EBitMapInfo mapInfo;
            mapInfo.Text = info;
            mapInfo.ErrorLevel = errorLevel;

            if (BitMappingInfo.ContainsKey(bus))
            {
                BitMappingInfo[bus].Add(mapInfo);
            }
            else
            {
                List<EBitMapInfo> list = new List<EBitMapInfo>();
                list.Add(mapInfo);
                BitMappingInfo.Add(bus, list);
            }
        }

    }
}
