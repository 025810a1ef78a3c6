using System.Linq;
using VeldaTro;
using Xunit;

namespace MELROLOR.Tests
{
    /// <summary>
    /// MainModel, the engine and the error logger are singletons and the engine reads the working
    /// directory, so the tests that use them run one at a time in this collection.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class VeldaTroState
    {
        public const string Name = "VeldaTro singletons";

        /// <summary>
        /// Empties MainModel as the program starts: no bus type, no footprints, default options.
        /// </summary>
        public static void Reset(EBusType busType)
        {
            foreach (Footprint footprint in MainModel.Instance.UserCreatedFootprints.ToList())
                MainModel.Instance.RemoveFootprint(footprint);
            MainModel.Instance.BusType = busType;
            MainModel.Instance.Options = new OptionsModel();
        }

        /// <summary>
        /// Makes a footprint as the footprint menu does and adds it to the model.
        /// </summary>
        public static Footprint AddFootprint(string typeName, string userName)
        {
            Footprint footprint = FootprintMgr.Instance.CreateFootprintByName(typeName);
            footprint.UserName = userName;
            MainModel.Instance.AddFootprint(footprint);
            return footprint;
        }

        /// <summary>
        /// Connects a pin to a bus signal as the signal menu does.
        /// </summary>
        public static void Connect(Footprint footprint, int pinIndex, EDDRBus bus, int signalIndex)
        {
            Pin pin = footprint.PinCollection.Pins[pinIndex];
            pin.Connection = PinConnection.EConnection.LAConnection;
            pin.LAPin.MELROLORSignal = new MELROLORSignalAssignment();
            pin.LAPin.MELROLORSignal.Bus = MELROLORSignalMgr.Instance.GetBusByEnum(bus);
            pin.LAPin.MELROLORSignal.SignalIndex = signalIndex;
        }
    }
}
