/*
 * Exercises the configurator's setup model: footprints made from the type list, pin connections,
 * snapshots, bus-type changes, saving and loading the setup file, and the sanity check run before
 * configuration. Every test works on the MainModel, FootprintMgr and MELROLORSignalMgr singletons,
 * so each starts with VeldaTroState.Reset to a bus type and runs in the same collection as the
 * configuration tests. SignalOn reads a pin back as text, so one string can compare several pins
 * at once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using VeldaTro;
using Xunit;

namespace MELROLOR.Tests
{
    [Collection(VeldaTroState.Name)]
    public class VeldaTroSetupTests
    {
        /// <summary>
        /// Gives the assigned signal's name, or else the pin's Connection value. For example, a
        /// grounded pin reads "Ground".
        /// </summary>
        private static string SignalOn(Footprint footprint, string pinName)
        {
            MELROLORSignalAssignment signal = footprint.PinCollection[pinName].GetMELROLORSignalAssignment();
            return signal == null ? footprint.PinCollection[pinName].Connection.ToString() : signal.Name;
        }

        [Fact]
        public void NewFootprintsComeFromTheTypeMenuWithUniqueNamesAndCanBeDeleted()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);

            // The type list holds a Softtouch with 36 pins and a Custom LA Pod with 18 pins.
            Assert.Equal(new[] { "Softtouch:36", "Custom LA Pod:18" },
                         FootprintMgr.Instance.FootprintTypeList.Select(f => f.Name + ":" + f.PinCollection.Pins.Count));
            Footprint memory = VeldaTroState.AddFootprint("Softtouch", "Memory");
            // A second footprint named Memory, even of the other type, does not join the list,
            // which keeps only the first.
            VeldaTroState.AddFootprint("Custom LA Pod", "Memory");

            Assert.False(MainModel.Instance.IsFootprintNameUnique("Memory"));
            Assert.Same(memory, Assert.Single(MainModel.Instance.UserCreatedFootprints));
            // Pin index NumBitsPerPod + ClockBit is the clock pin of the second pod.
            Assert.Equal("Pod 2 CLK", memory.PinCollection.Pins[LAPodDefinition.NumBitsPerPod + LABitDefinition.ClockBit].Name);

            // Removing the footprint frees its name again.
            MainModel.Instance.RemoveFootprint(memory);
            Assert.Empty(MainModel.Instance.UserCreatedFootprints);
            Assert.True(MainModel.Instance.IsFootprintNameUnique("Memory"));
        }

        [Fact]
        public void CancellingAPinEditRestoresTheFootprint()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint fpga = VeldaTroState.AddFootprint("Custom LA Pod", "FPGA");
            VeldaTroState.Connect(fpga, 0, EDDRBus.DQ, 1);
            fpga.PinCollection.Pins[1].Connection = PinConnection.EConnection.Ground;

            // The clone stands for the copy kept while the pins are edited, which ReplaceFootprint
            // puts back below as a cancel would.
            Footprint snapshot = fpga.Clone();
            VeldaTroState.Connect(fpga, 0, EDDRBus.DM, 2);
            fpga.PinCollection.Pins[2].Connection = PinConnection.EConnection.Ground;
            MainModel.Instance.ReplaceFootprint(fpga, snapshot);

            Footprint restored = Assert.Single(MainModel.Instance.UserCreatedFootprints);
            Assert.Equal("DQ[1] Ground LAConnection", SignalOn(restored, "Pod 1 D0") + " " + SignalOn(restored, "Pod 1 D1") + " " + SignalOn(restored, "Pod 1 D2"));
            // The discarded edit's DM[2] connection no longer counts toward that signal.
            Assert.Equal(0, MainModel.Instance.GetNumberOfConnectionsToSignal(new MELROLORSignalAssignment(MELROLORSignalMgr.Instance.GetBusByEnum(EDDRBus.DM), 2)));
            // The restored footprint's pins stay live: a new connection on it shows up in its pod
            // mappings at pod 0, bit 1.
            VeldaTroState.Connect(restored, 1, EDDRBus.DM, 3);
            Assert.Equal("DM[3]", restored.GetAllPodMappings()[0].Bit[1].Signal.Name);
        }

        [Fact]
        public void GroundingAPinAnnouncesThatItsSignalIsHidden()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint fpga = VeldaTroState.AddFootprint("Custom LA Pod", "FPGA");
            VeldaTroState.Connect(fpga, 0, EDDRBus.DQ, 31);
            Pin pin = fpga.PinCollection.Pins[0];
            List<string> announced = new List<string>();
            // Collects every property name the pin announces.
            pin.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

            pin.Connection = PinConnection.EConnection.Ground;

            // Grounding hides the pin's DQ[31] signal, and the pin announces LAPin so that
            // bindings to it read it again.
            Assert.Contains("LAPin", announced);
        }

        [Fact]
        public void SavedSetupLoadsBackWithBusTypeOptionsFootprintsAndSignals()
        {
            VeldaTroState.Reset(EBusType.MELROLOR4LT2500);
            MainModel.Instance.Options.ConfigModuleName = "Board A";
            MainModel.Instance.Options.ModuleType = EModuleType.Grizzly;
            MainModel.Instance.Options.ReadUnitInterval = 625;
            MainModel.Instance.Options.WriteUnitInterval = 700;
            Footprint memory = VeldaTroState.AddFootprint("Softtouch", "Memory");
            VeldaTroState.Connect(memory, 0, EDDRBus.DQ, 63);
            // Pin 34 (18 + 16) is read back below by name as "Pod 2 CLK". On MELROLOR4LT2500,
            // ADDRDDR4 bit 15 carries the name ADDR[15]/CAS#.
            VeldaTroState.Connect(memory, 18 + 16, EDDRBus.ADDRDDR4, 15);
            memory.PinCollection.Pins[5].Connection = PinConnection.EConnection.Ground;
            Footprint fpga = VeldaTroState.AddFootprint("Custom LA Pod", "FPGA");
            VeldaTroState.Connect(fpga, 17, EDDRBus.CK0Not, 0);
            // Two files, so a second save after loading can be compared as text with the first.
            string file = Path.GetTempFileName();
            string otherFile = Path.GetTempFileName();
            string errStr;
            Assert.True(MainModel.Instance.Save(file, out errStr));

            // Resetting to Undefined first ensures every checked value comes from the file and not
            // from the state before saving.
            VeldaTroState.Reset(EBusType.Undefined);
            Assert.True(MainModel.Instance.Load(file, out errStr), errStr);

            Assert.Equal(EBusType.MELROLOR4LT2500, MainModel.Instance.BusType);
            OptionsModel options = MainModel.Instance.Options;
            Assert.Equal("Board A Grizzly 625 700", options.ConfigModuleName + " " + options.ModuleType + " " + options.ReadUnitInterval + " " + options.WriteUnitInterval);
            Assert.Equal(new[] { "Memory Softtouch", "FPGA Custom LA Pod" }, MainModel.Instance.UserCreatedFootprints.Select(f => f.UserName + " " + f.Name));
            Footprint loadedMemory = MainModel.Instance.UserCreatedFootprints[0];
            // Pin D6 was never touched and reads LAConnection, the state a new footprint's pin
            // starts in.
            Assert.Equal("DQ[63] ADDR[15]/CAS# Ground LAConnection", SignalOn(loadedMemory, "Pod 1 D0") + " " + SignalOn(loadedMemory, "Pod 2 CLK") + " " + SignalOn(loadedMemory, "Pod 1 D5") + " " + SignalOn(loadedMemory, "Pod 1 D6"));
            Assert.Equal("CK0#", SignalOn(MainModel.Instance.UserCreatedFootprints[1], "Pod 1 CLK#"));
            // A loaded pin refers to the manager's own bus object itself.
            Assert.Same(MELROLORSignalMgr.Instance.GetBusByEnum(EDDRBus.DQ), loadedMemory.PinCollection["Pod 1 D0"].GetMELROLORSignalAssignment().Bus);
            Assert.True(MainModel.Instance.Save(otherFile, out errStr));
            // Saving the loaded state gives the same text as the original save.
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(otherFile));
            // Loaded pins can be reconnected like new ones.
            VeldaTroState.Connect(loadedMemory, 5, EDDRBus.DQ, 8);
            Assert.Equal("DQ[8]", SignalOn(loadedMemory, "Pod 1 D5"));
        }

        [Fact]
        public void LoadingASetupWithNoFootprintsAnnouncesTheEmptiedList()
        {
            VeldaTroState.Reset(EBusType.LPDDR2);
            VeldaTroState.AddFootprint("Softtouch", "Memory");
            string file = Path.GetTempFileName();
            // The file names a different bus type and has an empty Footprints element.
            File.WriteAllText(file, "<MELROLORCustomConfiguratorSettings><BusType>LPDDR3</BusType><Footprints/></MELROLORCustomConfiguratorSettings>");
            List<string> announced = new List<string>();
            PropertyChangedEventHandler listener = (sender, e) => announced.Add(e.PropertyName);
            MainModel.Instance.PropertyChanged += listener;

            string errStr;
            // The listener is removed in finally, so a failed load does not leave it attached to
            // the shared MainModel for later tests.
            try { Assert.True(MainModel.Instance.Load(file, out errStr), errStr); }
            finally { MainModel.Instance.PropertyChanged -= listener; }

            // Loading replaces the footprint list and announces UserCreatedFootprints even when
            // the new list is empty.
            Assert.Contains("UserCreatedFootprints", announced);
            Assert.Empty(MainModel.Instance.UserCreatedFootprints);
        }

        [Fact]
        public void AFileThatIsNotASetupIsRefused()
        {
            VeldaTroState.Reset(EBusType.LPDDR2);
            string file = Path.GetTempFileName();
            // A well-formed XML file whose root is a trigger setup, not a configurator setup.
            File.WriteAllText(file, "<MELROLORDataReadTrig><Latency>5</Latency></MELROLORDataReadTrig>");

            string errStr;
            Assert.False(MainModel.Instance.Load(file, out errStr));

            // Load reports the wrong root through its return value and message rather than by
            // throwing.
            Assert.Equal("Selected file does not appear to be a MELROLOR Custom Confitguration Creator setup file.", errStr);
            Assert.Equal(EBusType.LPDDR2, MainModel.Instance.BusType);
        }

        [Fact]
        public void ChangingTheBusTypeDisconnectsPinsWhoseSignalTheNewTypeLacks()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint memory = VeldaTroState.AddFootprint("Softtouch", "Memory");
            VeldaTroState.Connect(memory, 0, EDDRBus.DQ, 3);
            VeldaTroState.Connect(memory, 1, EDDRBus.RAS, 0);
            // LPDDR3's DQ is 32 wide, so DQ[32] is the first index it lacks.
            VeldaTroState.Connect(memory, 2, EDDRBus.DQ, 32);

            // Setting BusType directly rechecks the connected pins against the new type's buses.
            MainModel.Instance.BusType = EBusType.LPDDR3;

            // RAS# has no LPDDR3 counterpart and DQ[32] lies past the width, so those two pins
            // become Unconnected, while DQ[3] stays connected.
            Assert.Equal(new[] { PinConnection.EConnection.LAConnection, PinConnection.EConnection.Unconnected, PinConnection.EConnection.Unconnected },
                         memory.PinCollection.Pins.Take(3).Select(p => p.Connection));
            MELROLORSignalAssignment lpddr3Signal = new MELROLORSignalAssignment(MELROLORSignalMgr.Instance.GetBusByEnum(EDDRBus.DQ), 3);
            // The kept pin now counts toward LPDDR3's DQ[3], looked up through the new type's bus.
            Assert.Equal(1, MainModel.Instance.GetNumberOfConnectionsToSignal(lpddr3Signal));
        }

        [Fact]
        public void APinLoadedWithNoChannelKeepsItsLogicAnalyzerConnectionThroughABusTypeChange()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            string file = Path.GetTempFileName();
            // The pin element holds only a name and Unconnected, with no signal.
            File.WriteAllText(file, "<MELROLORCustomConfiguratorSettings><BusType>MELROLOR3</BusType><Footprints><Footprint><Name>Custom LA Pod</Name><FullTypeName>Custom LA Pod</FullTypeName><UserName>Old</UserName>"
                + "<PinCollection><Pin><PinConnection><Name>Pod 1 D0</Name><Connection>Unconnected</Connection></PinConnection></Pin></PinCollection></Footprint></Footprints></MELROLORCustomConfiguratorSettings>");
            string errStr;
            Assert.True(MainModel.Instance.Load(file, out errStr), errStr);
            Pin pin = MainModel.Instance.UserCreatedFootprints[0].PinCollection["Pod 1 D0"];
            // Set to LAConnection after loading, so the pin has a logic analyzer connection but no
            // signal.
            pin.Connection = PinConnection.EConnection.LAConnection;

            MainModel.Instance.BusType = EBusType.LPDDR3;

            // With no signal to check against the new type, the pin keeps LAConnection.
            Assert.Equal(PinConnection.EConnection.LAConnection, pin.Connection);
        }

        [Fact]
        public void WithNoBusTypeASignalIsNotValidAndNoClockPairIsDifferential()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint fpga = VeldaTroState.AddFootprint("Custom LA Pod", "FPGA");
            // ClockBit and ClockBit + 1 are the clock pair's pins.
            VeldaTroState.Connect(fpga, LABitDefinition.ClockBit, EDDRBus.CK0, 0);
            VeldaTroState.Connect(fpga, LABitDefinition.ClockBit + 1, EDDRBus.CK0Not, 0);
            MELROLORSignalAssignment clock = fpga.PinCollection.Pins[LABitDefinition.ClockBit].GetMELROLORSignalAssignment();
            MELROLORSignalAssignment clockNot = fpga.PinCollection.Pins[LABitDefinition.ClockBit + 1].GetMELROLORSignalAssignment();

            // Undefined drops the signals of the connected pins.
            MainModel.Instance.BusType = EBusType.Undefined;

            Assert.Equal(PinConnection.EConnection.Unconnected, fpga.PinCollection.Pins[LABitDefinition.ClockBit].Connection);
            // The two signal assignments read before the change no longer form a differential pair
            // once no bus type is set.
            Assert.False(MELROLORSignalMgr.Instance.IsDifferentialPair(clock, clockNot));
        }

        [Fact]
        public void SanityCheckRefusesASetupWithNoBusTypeOrNoAssignedSignal()
        {
            string errStr;
            VeldaTroState.Reset(EBusType.Undefined);
            // With no bus type, the check fails and its message says so.
            Assert.False(ConfigCreatorEngine.Instance.DoSanityCheckAndGenerateIntermediateClassInfo(out errStr));
            Assert.Contains("No bus type", errStr);

            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint memory = VeldaTroState.AddFootprint("Softtouch", "Memory");
            // A grounded pin alone does not count as a connection.
            memory.PinCollection.Pins[0].Connection = PinConnection.EConnection.Ground;
            Assert.False(ConfigCreatorEngine.Instance.DoSanityCheckAndGenerateIntermediateClassInfo(out errStr));
            Assert.Contains("No footprint pin is connected", errStr);

            // One signal-carrying pin, CKE[1] on pin 3, is enough for the check to pass.
            VeldaTroState.Connect(memory, 3, EDDRBus.CKE, 1);
            Assert.True(ConfigCreatorEngine.Instance.DoSanityCheckAndGenerateIntermediateClassInfo(out errStr));
        }
    }
}
