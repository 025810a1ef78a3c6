/*
 * Checks, by XPath on the trigger XML, how each eye-scan trigger interface turns a setup into
 * trigger steps, storage qualifiers and bus-signal conditions. Setups are written as XML strings,
 * with ChipSelects supplying the repeated chip-select elements, and are fed in through Open.
 * Occurrences reduces a trigger to its step numbers and counts, so one string compares a whole
 * step sequence. The expected values also serve as worked examples of the rules: which
 * clock-enable bit a selection adds, how latency and burst become counts, and which steps a
 * trigger variety adds or drops.
 */
using System.Xml;
using Xunit;
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;

namespace MELROLOR.Tests
{
    /// <summary>
    /// Reaches the plug-in as the logic analyzer application does: factory, Initialize with the
    /// labels, LoadSetup with a saved setup's root element, then XMLTrigger and SaveSetup.
    /// </summary>
    public class EyescanTriggerTests
    {
        /// <summary>
        /// The labels give only bit counts, as empty Bit elements: CK0 has one bit, and CS#, CKE
        /// and COMMAND have three each. The expected triggers refer to these label names and to bit
        /// numbers within them.
        /// </summary>
        private const string Labels = "<Labels><Label><LabelName>CK0</LabelName><Bit/></Label>" +
                                      "<Label><LabelName>CS#</LabelName><Bit/><Bit/><Bit/></Label>" +
                                      "<Label><LabelName>CKE</LabelName><Bit/><Bit/><Bit/></Label>" +
                                      "<Label><LabelName>COMMAND</LabelName><Bit/><Bit/><Bit/></Label></Labels>";

        /// <summary>
        /// The name must be one the factory knows, because the result is used without a null check.
        /// With no setupXml the interface keeps the state Initialize leaves, which the round-trip
        /// test uses as its baseline.
        /// </summary>
        private static IScanQualGUI Open(string name, string setupXml = null)
        {
            IScanQualGUI scanQual = MELROLOREyescanInterface.MELROLOREyescanInterface.CreateEyescanInterfaceFactory().GetScanQualInterface(name);
            scanQual.Initialize(Labels);
            if (setupXml != null)
            {
                XmlDocument setup = new XmlDocument();
                // LoadSetup takes the root element rather than the document, the same thing the
                // host passes from a saved setup.
                setup.LoadXml(setupXml);
                scanQual.LoadSetup(setup.DocumentElement);
            }
            return scanQual;
        }

        /// <summary>
        /// Each argument is one chip select, in order. Null writes it inactive; any other string
        /// writes it active, with that text as its ClockEnableSelection. For example,
        /// ChipSelects("2", null, "0") gives three ChipSelect elements, and the middle one is
        /// inactive.
        /// </summary>
        private static string ChipSelects(params string[] clockEnableSelections)
        {
            string xml = "";
            foreach (string selection in clockEnableSelections)
                xml += selection == null ? "<ChipSelect><Active>False</Active></ChipSelect>"
                                         : "<ChipSelect><Active>True</Active><ClockEnableSelection>" + selection + "</ClockEnableSelection></ChipSelect>";
            return xml;
        }

        private static string Occurrences(XmlNode trigger)
        {
            string counts = "";
            foreach (XmlNode step in trigger.SelectNodes("Trigger/Step"))
                counts += step.Attributes["Number"].Value + ":" + step.SelectSingleNode("If/Occurrence/@Value").Value + " ";
            return counts.Trim();
        }

        [Theory]
        [InlineData("MELROLOR/LPDDR Chip Select")]
        [InlineData("MELROLOR/LPDDR Command/Address")]
        [InlineData("MELROLOR Data Read")]
        [InlineData("MELROLOR Data Write")]
        [InlineData("LPDDR Data Read")]
        [InlineData("LPDDR Data Write")]
        [InlineData("MELROLOR4 Data Read")]
        [InlineData("MELROLOR4 Data Write")]
        public void FactoryHandsOutEachNamedInterface(string name)
        {
            IScanQualGUI scanQual = Open(name);

            Assert.Equal(name, scanQual.TrigInterfaceName);
            Assert.Equal("Trigger", scanQual.XMLTrigger.SelectSingleNode("Trigger").Name);
        }

        [Fact]
        public void FactoryGivesNullForAnUnknownName()
        {
            IScanQualGUIFactory factory = MELROLOREyescanInterface.MELROLOREyescanInterface.CreateEyescanInterfaceFactory();

            // The lower-case spelling of a known display name gives null, so names must match in
            // case.
            Assert.Null(factory.GetScanQualInterface("melrolor data read"));
        }

        [Fact]
        public void ChipSelectTriggerQualifiesStorageOnTheActiveClockEnables()
        {
            const string active = "<ClockEnable><Active>True</Active></ClockEnable>";
            const string inactive = "<ClockEnable><Active>False</Active></ClockEnable>";

            // A setup lists one ClockEnable element per CKE bit, in bit order. Only the active
            // ones enter the storage qualifier.
            XmlNode one = Open("MELROLOR/LPDDR Chip Select", "<MELROLORChipSelectTrig>" + inactive + active + "</MELROLORChipSelectTrig>").XMLTrigger;
            XmlNode several = Open("MELROLOR/LPDDR Chip Select", "<MELROLORChipSelectTrig>" + active + active + active + "</MELROLORChipSelectTrig>").XMLTrigger;

            // One active clock enable (bit 1 here) becomes a bare BusSignal with Operator High.
            // Three active bits become an And whose first BusSignal is bit 2 and whose nested And
            // holds bits 0 and 1.
            Assert.Equal("<BusSignal Name=\"CKE\" Bit=\"1\" Operator=\"High\" />", one.SelectSingleNode("Trigger/StoreQual/Event").InnerXml);
            XmlNode and = several.SelectSingleNode("Trigger/StoreQual/Event/And");
            Assert.Equal("2", and.SelectSingleNode("BusSignal/@Bit").Value);
            Assert.Equal("0 1", and.SelectSingleNode("And/BusSignal[1]/@Bit").Value + " " + and.SelectSingleNode("And/BusSignal[2]/@Bit").Value);
        }

        [Fact]
        public void CommandAddrTriggerOrsTheChipSelectsWithTheirClockEnables()
        {
            // Chip select 0 selects "2", chip select 1 is inactive, and chip select 2 selects "0".
            XmlNode trigger = Open("MELROLOR/LPDDR Command/Address",
                                   "<MELROLORCommandAddrTrig>" + ChipSelects("2", null, "0") + "</MELROLORCommandAddrTrig>").XMLTrigger;

            // The qualifier ANDs CK0 with an Or of the chip selects. Selection "2" pairs CS# bit 0
            // Low with CKE bit 1, while selection "0" leaves CS# bit 2 on its own with no clock
            // enable, and the inactive chip select 1 does not appear. So a selection n above 0
            // adds CKE bit n - 1.
            XmlNode and = trigger.SelectSingleNode("Trigger/StoreQual/Event/And");
            Assert.Equal("CK0", and.SelectSingleNode("BusSignal/@Name").Value);
            XmlNode withClockEnable = and.SelectSingleNode("Or/And");
            Assert.Equal("CS# 0 Low", withClockEnable.SelectSingleNode("BusSignal[1]/@Name").Value + " " + withClockEnable.SelectSingleNode("BusSignal[1]/@Bit").Value + " " + withClockEnable.SelectSingleNode("BusSignal[1]/@Operator").Value);
            Assert.Equal("CKE 1", withClockEnable.SelectSingleNode("BusSignal[2]/@Name").Value + " " + withClockEnable.SelectSingleNode("BusSignal[2]/@Bit").Value);
            Assert.Equal("2", and.SelectSingleNode("Or/BusSignal[@Name='CS#']/@Bit").Value);
        }

        [Fact]
        public void CommandAddrTriggerWithoutChipSelectsStoresEverything()
        {
            // With no setup loaded, no chip select is active and the qualifier falls back to
            // Anything.
            XmlNode trigger = Open("MELROLOR/LPDDR Command/Address").XMLTrigger;

            Assert.NotNull(trigger.SelectSingleNode("Trigger/StoreQual/Event/Anything"));
        }

        [Fact]
        public void StandardDataTriggerCountsLatencyAndBurstForOverlayAndSignalTrace()
        {
            // Both triggers use latency 5 and chip select 0 with selection "1"; they differ only
            // in scan mode and position.
            XmlNode overlay = Open("MELROLOR Data Write",
                                   "<MELROLORDataWriteTrig><Latency>5</Latency>" + ChipSelects("1") + "</MELROLORDataWriteTrig>").XMLTrigger;
            XmlNode endOfBurst = Open("MELROLOR Data Write",
                                      "<MELROLORDataWriteTrig><Latency>5</Latency>" + ChipSelects("1") +
                                      "<ScanMode>SignalTraceScan</ScanMode><SignalTraceScanPosition>EndOfBurst</SignalTraceScanPosition></MELROLORDataWriteTrig>").XMLTrigger;

            // In the default mode, step 3 counts 10 and step 4 counts 8. At the end of the burst
            // the two merge into 18 (10 + 8) in step 3, and step 4 drops to 1.
            Assert.Equal("1:1 2:1 3:10 4:8", Occurrences(overlay));
            Assert.Equal("1:1 2:1 3:18 4:1", Occurrences(endOfBurst));
            XmlNode command = overlay.SelectSingleNode("//BusSignal[@Name='COMMAND']");
            Assert.Equal("h4 Write", command.Attributes["Value"].Value + " " + command.Attributes["SymbolName"].Value);
            // Selection "1" on chip select 0 appears as CKE bit 0 in step 2's condition, the same
            // n - 1 rule as in the command/address trigger.
            Assert.NotNull(overlay.SelectSingleNode("Trigger/Step[2]/If/Event/And[BusSignal[@Name='CKE' and @Bit='0']]"));
        }

        [Fact]
        public void NoBackToBackDataTriggerGuardsAgainstCloseBursts()
        {
            XmlNode middle = Open("LPDDR Data Read",
                                  "<LPDDRDataReadTrig><Latency>5</Latency>" + ChipSelects(null, "0", "3") +
                                  "<ScanMode>SignalTraceScan</ScanMode><SignalTraceScanPosition>MiddleOfBurst</SignalTraceScanPosition>" +
                                  "<TriggerVariety>NoBackToBack</TriggerVariety></LPDDRDataReadTrig>").XMLTrigger;

            // The NoBackToBack variety yields six steps rather than four, with a 20-count step 2
            // placed ahead of the step that matches the command.
            Assert.Equal("1:1 2:20 3:1 4:12 5:2 6:1", Occurrences(middle));
            XmlNode anyReadOrWrite = middle.SelectSingleNode("Trigger/Step[2]/If[1]/Event/And");
            Assert.Equal("b0XX", anyReadOrWrite.SelectSingleNode("BusSignal[@Name='CKE']/@Value").Value);
            Assert.Equal("b11X", anyReadOrWrite.SelectSingleNode("And/BusSignal[@Name='CS#']/@Value").Value);
            Assert.Equal("ha", middle.SelectSingleNode("Trigger/Step[3]/If[1]//BusSignal[@Name='COMMAND']/@Value").Value);
        }

        [Fact]
        public void NoBackToBackDataTriggerDropsStepFiveWhenLatencyEqualsTheBurst()
        {
            // Latency 4 with chip select 0 on selection "0", so no clock enable is selected.
            XmlNode overlay = Open("LPDDR Data Write",
                                   "<LPDDRDataWriteTrig><Latency>4</Latency>" + ChipSelects("0") +
                                   "<TriggerVariety>NoBackToBack</TriggerVariety></LPDDRDataWriteTrig>").XMLTrigger;

            // Step 5 is missing from the sequence, the case the test name describes. With
            // selection "0", no CKE condition appears anywhere in the trigger.
            Assert.Equal("1:1 2:20 3:1 4:8 6:8", Occurrences(overlay));
            Assert.Null(overlay.SelectSingleNode("//BusSignal[@Name='CKE']"));
        }

        [Fact]
        public void SingleClockEdgeOnMELROLOR4CountsEachClockOnce()
        {
            // Latency 5 gives a count of 5 and the burst a count of 4. These are half the 10 and 8
            // that the MELROLOR Data Write trigger produced from the same latency.
            XmlNode trigger = Open("MELROLOR4 Data Read",
                                   "<MELROLOR4DataReadTrig><Latency>5</Latency>" + ChipSelects("0") +
                                   "<SingleEdgeClocking>True</SingleEdgeClocking></MELROLOR4DataReadTrig>").XMLTrigger;

            Assert.Equal("1:1 2:1 3:5 4:4", Occurrences(trigger));
            Assert.Equal("hd", trigger.SelectSingleNode("//BusSignal[@Name='COMMAND']/@Value").Value);
        }

        [Theory]
        [InlineData("MELROLOR/LPDDR Chip Select", "<MELROLORChipSelectTrig><ClockEnable><Active>True</Active></ClockEnable></MELROLORChipSelectTrig>")]
        [InlineData("MELROLOR/LPDDR Command/Address", "<MELROLORCommandAddrTrig><ChipSelect><Active>True</Active><ClockEnableSelection>3</ClockEnableSelection></ChipSelect></MELROLORCommandAddrTrig>")]
        [InlineData("MELROLOR4 Data Write", "<MELROLOR4DataWriteTrig><Latency>7</Latency><ChipSelect><Active>True</Active><ClockEnableSelection>2</ClockEnableSelection></ChipSelect>" +
                                            "<BurstLength>Sixteen</BurstLength><ScanMode>SignalTraceScan</ScanMode><SignalTraceScanPosition>EndOfBurst</SignalTraceScanPosition>" +
                                            "<TriggerVariety>NoBackToBack</TriggerVariety><SingleEdgeClocking>True</SingleEdgeClocking></MELROLOR4DataWriteTrig>")]
        public void SavedSetupLoadsBackIntoTheSameTrigger(string name, string setupXml)
        {
            // Each setup differs from the interface's default.
            IScanQualGUI original = Open(name, setupXml);

            IScanQualGUI reloaded = Open(name);
            // SaveSetup's result is cast to XmlDocument, and its root element is what LoadSetup
            // takes, as in Open.
            reloaded.LoadSetup(((XmlDocument)original.SaveSetup()).DocumentElement);

            // If the setup left the trigger at its default, the equality below would pass without
            // proving the round trip.
            Assert.NotEqual(Open(name).XMLTrigger.OuterXml, original.XMLTrigger.OuterXml);
            Assert.Equal(original.XMLTrigger.OuterXml, reloaded.XMLTrigger.OuterXml);
        }

        [Fact]
        public void SetupForAnotherInterfaceIsIgnored()
        {
            IScanQualGUI scanQual = Open("MELROLOR Data Read");
            string before = scanQual.SaveSetup().OuterXml;

            // A Data Write setup with latency 9 is offered to a Data Read interface.
            XmlDocument writeSetup = (XmlDocument)Open("MELROLOR Data Write", "<MELROLORDataWriteTrig><Latency>9</Latency>" + ChipSelects("1") + "</MELROLORDataWriteTrig>").SaveSetup();
            scanQual.LoadSetup(writeSetup.DocumentElement);

            // The read interface ignores a setup whose root belongs to another interface, so its
            // own saved setup is unchanged.
            Assert.Equal(before, scanQual.SaveSetup().OuterXml);
        }
    }
}
