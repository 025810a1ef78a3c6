using System;
using System.Collections.Generic;
using System.Linq;

namespace VeldaTro
{
    /// <summary>
    /// The logic analyzer side of the user's footprints: every footprint pod becomes an LA pod,
    /// numbered in footprint order, and a pod holding a signal that must be sampled twice gets a
    /// second LA pod for the signal's second instance.
    /// </summary>
    public class LAAllConnections
    {
        /// <summary>
        /// Channels of an LA pod in the configuration: data bits 0 to 15 and the clock, bit 16.
        /// </summary>
        private const int NumChannelsPerPod = 17;
        /// <summary>
        /// Pods one module card holds; the plainest reading of GetModuleSubtype, whose largest
        /// subtype takes 7 or 8 pods.
        /// </summary>
        private const int NumPodsPerCard = 8;

        public class FootprintInfo
        {
            public FootprintInfo(string footprintTypeName)
            {
                FootprintTypeName = footprintTypeName;
                PodConnections = new List<int>();
            }

            public string FootprintTypeName { get; private set; }

            /// <summary>
            /// 0-based indices of the footprint's LA pods.
            /// </summary>
            public List<int> PodConnections { get; private set; }
        }

        private readonly List<LAPodDefinition> _laPods = new List<LAPodDefinition>();
        private readonly Dictionary<string, FootprintInfo> _footprintInfo = new Dictionary<string, FootprintInfo>();

        /// <summary>
        /// Builds the LA pods from MainModel's footprints. False, with the reason, where no
        /// configuration can be made.
        /// </summary>
        public bool DoSanityCheckAndGenerateIntermediateClassInfo(out string errStr)
        {
            if (MainModel.Instance.BusType == EBusType.Undefined)
            {
                errStr = "No bus type is selected. Select a bus type before creating a configuration.";
                return false;
            }

            foreach (Footprint footprint in MainModel.Instance.UserCreatedFootprints)
            {
                FootprintInfo footprintInfo = new FootprintInfo(footprint.FullTypeName);
                _footprintInfo[footprint.UserName] = footprintInfo;

                foreach (LAPodDefinition pod in footprint.GetAllPodMappings())
                {
                    AddLAPod(pod, footprintInfo);
                    if (pod.GetNumLAPodsNeeded() == 2)
                    {
                        LAPodDefinition otherPod = new LAPodDefinition(pod);
                        otherPod.IsOtherPodInDualSamplePair = true;
                        AddLAPod(otherPod, footprintInfo);
                    }
                }
            }

            if (!_laPods.Any(pod => pod.AnyBitsAssigned()))
            {
                errStr = "No footprint pin is connected to a bus signal, so there is nothing to configure.";
                return false;
            }

            errStr = "";
            return true;
        }

        public int GetNumPodsInConfig()
        {
            return _laPods.Count;
        }

        /// <summary>
        /// The engine always writes pods 1 and 2, so at least 2.
        /// </summary>
        public int GetNumPodsToAssign()
        {
            return Math.Max(2, GetNumPodsInConfig());
        }

        public int GetNumCardsInConfig()
        {
            return (GetNumPodsToAssign() + NumPodsPerCard - 1) / NumPodsPerCard;
        }

        public int GetNumChannelsInConfig()
        {
            return GetNumPodsInConfig() * NumChannelsPerPod;
        }

        /// <summary>
        /// Channels of every pod written, numbered pod by pod: channel c of pod p is bit
        /// p * 17 + c.
        /// </summary>
        public int GetFullNumChannelsInConfig()
        {
            return GetNumPodsToAssign() * NumChannelsPerPod;
        }

        public string GetStateClockSettingForPod(int podIndex)
        {
            return "CLK";
        }

        /// <summary>
        /// "DQ" for a pod carrying a data signal (one with a unit interval group), else
        /// "CA_or_CLK".
        /// </summary>
        public string GetProbeTypeForPod(int podIndex)
        {
            if (podIndex < _laPods.Count)
            {
                foreach (LABitDefinition bit in _laPods[podIndex].AssignedBits)
                {
                    if (UnitIntervalGroup.Of(bit.Signal.Bus.MELROLORBus) != UnitIntervalGroup.EUnitIntervalGroup.None)
                    {
                        return "DQ";
                    }
                }
            }
            return "CA_or_CLK";
        }

        public string GetClockThresholdSettingForPod(int podIndex)
        {
            return podIndex < _laPods.Count ? _laPods[podIndex].GetClockBitThreshold() : "HSTL";
        }

        public string GetThresholdOffsetForPodBit(int podIndex, int channelIndex)
        {
            return "0 V";
        }

        public string GetClockingMode()
        {
            return "MasterOnly";
        }

        /// <summary>
        /// Reads the option of the bit's unit interval group: the read interval for data signals,
        /// the write interval for write-only ones, and 0 for the rest and for free channels.
        /// </summary>
        public int GetUnitIntervalValueForBit(int bitNum)
        {
            int podIndex = bitNum / NumChannelsPerPod;
            if (podIndex >= _laPods.Count)
            {
                return 0;
            }
            LABitDefinition bit = _laPods[podIndex].Bit[bitNum % NumChannelsPerPod];
            if (bit == null)
            {
                return 0;
            }

            switch (UnitIntervalGroup.Of(bit.Signal.Bus.MELROLORBus))
            {
                case UnitIntervalGroup.EUnitIntervalGroup.DataReadWrite:
                    return MainModel.Instance.Options.ReadUnitInterval;
                case UnitIntervalGroup.EUnitIntervalGroup.DataWriteOnly:
                    return MainModel.Instance.Options.WriteUnitInterval;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Keyed by footprint user name.
        /// </summary>
        public Dictionary<string, FootprintInfo> GetMapOfFootprintInfo()
        {
            return _footprintInfo;
        }

        /// <summary>
        /// The channel of the signal's instanceNum-th connection (0-based), counting LA pods and
        /// their bits in order, or null when it has no such connection.
        /// </summary>
        public string GetAssignedChannelStringForBit(MELROLORSignalAssignment signal, int instanceNum)
        {
            int instance = 0;
            foreach (LAPodDefinition pod in _laPods)
            {
                foreach (LABitDefinition bit in pod.AssignedBits)
                {
                    if (bit.Signal.Equals(signal))
                    {
                        if (instance == instanceNum)
                        {
                            return pod.GetAssignedChannelString(bit.BitNum);
                        }
                        instance++;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The emptyBitIndex-th free channel (0-based) of the LA pods, or null when there are not
        /// that many.
        /// </summary>
        public string GetAssignedChannelStringForEmptyBit(int emptyBitIndex)
        {
            int freeChannel = 0;
            foreach (LAPodDefinition pod in _laPods)
            {
                int bitNum;
                string channel = pod.GetAssignedChannelStringForEmptyBit(0, out bitNum);
                while (channel != null)
                {
                    if (freeChannel == emptyBitIndex)
                    {
                        return channel;
                    }
                    freeChannel++;
                    channel = pod.GetAssignedChannelStringForEmptyBit(bitNum + 1, out bitNum);
                }
            }
            return null;
        }

        private void AddLAPod(LAPodDefinition pod, FootprintInfo footprintInfo)
        {
            pod.PodNum = _laPods.Count;
            footprintInfo.PodConnections.Add(pod.PodNum);
            _laPods.Add(pod);
        }
    }
}
