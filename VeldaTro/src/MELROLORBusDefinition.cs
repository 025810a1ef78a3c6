using System;

namespace VeldaTro
{
    /// <summary>
    /// One bus of a bus type: its signal, how many bits it has, and whether each of its signals
    /// must be sampled twice (dual sample), so that a single connection needs two LA pods.
    /// </summary>
    public class MELROLORBusDefinition
    {
        public MELROLORBusDefinition(EDDRBus melrolorBus, int maxWidth)
            : this(melrolorBus, maxWidth, false)
        {
        }

        public MELROLORBusDefinition(EDDRBus melrolorBus, int maxWidth, bool requiresTwoCopies)
        {
            MELROLORBus = melrolorBus;
            MaxWidth = maxWidth;
            RequiresTwoCopies = requiresTwoCopies;
        }

        public EDDRBus MELROLORBus { get; private set; }
        public int MaxWidth { get; private set; }
        public bool RequiresTwoCopies { get; private set; }

        /// <summary>
        /// The BitNames of the bus's EDDRBus member, or null when it has none.
        /// </summary>
        public string[] SignalNames
        {
            get
            {
                BitNames bitNames = (BitNames)Attribute.GetCustomAttribute(typeof(EDDRBus).GetField(MELROLORBus.ToString()), typeof(BitNames));
                return bitNames == null ? null : bitNames.Names;
            }
        }
    }
}
