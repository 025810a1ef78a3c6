using System.Collections.Generic;
using System.Windows;

namespace VeldaTro
{
    /// <summary>
    /// A footprint whose pins are logic analyzer channels: LAPodDefinition.NumBitsPerPod pins per
    /// pod, bit 16 being the pod's clock and bit 17 the clock's complement.
    /// </summary>
    public class CustomLAPodFootprint : Footprint
    {
        private readonly int _numPods;

        // The plainest custom probe: one LA pod.
        public CustomLAPodFootprint()
            : this("Custom LA Pod", "Custom Logic Analyzer Pod", 1)
        {
        }

        protected CustomLAPodFootprint(string footprintName, string footprintFullTypeName, int numPods)
            : base(footprintName, footprintFullTypeName)
        {
            _numPods = numPods;
            for (int pod = 0; pod < numPods; pod++)
            {
                for (int bit = 0; bit < LAPodDefinition.NumBitsPerPod; bit++)
                {
                    PinCollection.Pins.Add(new Pin(GetPinName(pod, bit), pod, bit));
                }
            }
        }

        // Copy constructor
        protected CustomLAPodFootprint(CustomLAPodFootprint footprintToCopy)
            : base(footprintToCopy)
        {
            _numPods = footprintToCopy._numPods;
        }

        /// <summary>
        /// The pin editor, bound to this footprint; it edits the pins in place.
        /// </summary>
        public override Window GUI
        {
            get
            {
                CustomLAPodGUI gui = new CustomLAPodGUI();
                gui.DataContext = this;
                return gui;
            }
        }

        public override int NumPossiblePodConnections
        {
            get { return _numPods; }
        }

        /// <summary>
        /// One pod definition per pod of the footprint, with each pin's signal on the pin's bit.
        /// </summary>
        public override List<LAPodDefinition> GetAllPodMappings()
        {
            List<LAPodDefinition> pods = new List<LAPodDefinition>();
            for (int podIndex = 0; podIndex < NumPossiblePodConnections; podIndex++)
            {
                pods.Add(new LAPodDefinition(UserName, FullTypeName, NumPossiblePodConnections, podIndex));
            }

            foreach (Pin pin in PinCollection.Pins)
            {
                MELROLORSignalAssignment signal = pin.GetMELROLORSignalAssignment();
                if (signal != null)
                {
                    pods[pin.LAPin.Pod].SetBit(pin.LAPin.Bit, signal);
                }
            }
            return pods;
        }

        public override Footprint Clone()
        {
            return new CustomLAPodFootprint(this);
        }

        // e.g. "Pod 1 D3", "Pod 2 CLK"
        private static string GetPinName(int pod, int bit)
        {
            string bitName;
            if (bit == LABitDefinition.ClockBit)
                bitName = "CLK";
            else if (bit == LABitDefinition.ClockNotBit)
                bitName = "CLK#";
            else
                bitName = "D" + bit;
            return "Pod " + (pod + 1) + " " + bitName;
        }
    }

    /// <summary>
    /// A soft touch probe footprint: two LA pods (the plainest soft touch connector).
    /// </summary>
    public class SofttouchFootprint : CustomLAPodFootprint
    {
        public SofttouchFootprint()
            : base("Softtouch", "Soft Touch Probe", 2)
        {
        }

        // Copy constructor
        private SofttouchFootprint(SofttouchFootprint footprintToCopy)
            : base(footprintToCopy)
        {
        }

        public override Footprint Clone()
        {
            return new SofttouchFootprint(this);
        }
    }
}
