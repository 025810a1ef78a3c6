/*
 * Builds footprints and pin connections in the shared VeldaTro singletons, runs the sanity check
 * that produces the logic-analyzer connections, and checks the result at three levels: a whole
 * configuration file, one label's bus signal, and single channel assignments. Each test resets the
 * shared state through VeldaTroState and then connects footprint pins to bus signals. Connections
 * must run before CreateConfig or GetConfigLabelXML, since those read what the check generates.
 * The constructor and Dispose change the process-wide working directory, so the file reads in
 * between resolve to this test's copies.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using VeldaTro;
using Xunit;

namespace MELROLOR.Tests
{
    /// <summary>
    /// The collection shares MainModel, the engine, the signal manager and the error logger with
    /// the setup tests. xUnit runs the tests of one collection one after another, so no test sees
    /// another's changes part way through.
    /// </summary>
    [Collection(VeldaTroState.Name)]
    public class VeldaTroConfigTests : IDisposable
    {
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// Each test instance gets its own temporary directory, which also receives the generated
        /// configuration file.
        /// </summary>
        private readonly string _workDirectory = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// The engine opens "Starter Config Files\..." and "Label Definition Files\..." from the
        /// working directory (off Windows each of those names is a single file name), so the shipped
        /// files are laid out under those names in a directory of the test's own.
        /// </summary>
        public VeldaTroConfigTests()
        {
            foreach (string folder in new[] { "Starter Config Files", "Label Definition Files" })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, folder)))
                {
                    // For example, a file x.xml lands at work\Label Definition Files\x.xml on
                    // Windows, while elsewhere it is a single file of that whole name directly in
                    // the work directory. That is why CreateDirectory is given the target's
                    // parent.
                    string target = Path.Combine(_workDirectory, folder + "\\" + Path.GetFileName(file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            Directory.SetCurrentDirectory(_workDirectory);
        }

        public void Dispose()
        {
            // Puts back the directory the process had before; the temporary directory itself stays
            // on disk.
            Directory.SetCurrentDirectory(_previousDirectory);
        }

        /// <summary>
        /// Runs the sanity check, using its message as the failure text, and returns the
        /// connections it generated. Calling it again after footprints change gives freshly built
        /// connections, which the dual-sample test relies on.
        /// </summary>
        private static LAAllConnections Connections()
        {
            string errStr;
            Assert.True(ConfigCreatorEngine.Instance.DoSanityCheckAndGenerateIntermediateClassInfo(out errStr), errStr);
            return ConfigCreatorEngine.Instance.LAConnections;
        }

        private static MELROLORSignalAssignment Signal(EDDRBus bus, int index)
        {
            return new MELROLORSignalAssignment(MELROLORSignalMgr.Instance.GetBusByEnum(bus), index);
        }

        private static string Attributes(XmlNodeList nodes, params string[] names)
        {
            // Joins each node's named attributes with ":" and the nodes with spaces. For example,
            // two Pod nodes with Index and ClockingPod give "1:True 2:True".
            return string.Join(" ", nodes.Cast<XmlNode>().Select(n => string.Join(":", names.Select(a => n.Attributes[a].Value))));
        }

        [Fact]
        public void CreatesAWholeMELROLOR3Configuration()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            MainModel.Instance.Options.ConfigModuleName = "Board A";
            MainModel.Instance.Options.ReadUnitInterval = 625;
            MainModel.Instance.Options.WriteUnitInterval = 700;
            Footprint memory = VeldaTroState.AddFootprint("Softtouch", "Memory");
            for (int i = 0; i < 3; i++)
                VeldaTroState.Connect(memory, i, EDDRBus.DQ, i);
            // Pins 16 and 17 of the Softtouch carry the clock pair, and pin 18 carries DM, which
            // lands on pod 3.
            VeldaTroState.Connect(memory, 16, EDDRBus.CK0, 0);
            VeldaTroState.Connect(memory, 17, EDDRBus.CK0Not, 0);
            VeldaTroState.Connect(memory, 18, EDDRBus.DM, 0);
            Footprint fpga = VeldaTroState.AddFootprint("Custom LA Pod", "FPGA");
            VeldaTroState.Connect(fpga, 0, EDDRBus.CS, 0);
            VeldaTroState.Connect(fpga, 1, EDDRBus.CS, 1);
            VeldaTroState.Connect(fpga, 2, EDDRBus.CKE, 0);
            VeldaTroState.Connect(fpga, 3, EDDRBus.RAS, 0);
            VeldaTroState.Connect(fpga, 4, EDDRBus.CAS, 0);
            VeldaTroState.Connect(fpga, 5, EDDRBus.WE, 0);
            string configFile = Path.Combine(_workDirectory, "board.xml");

            // As in the main window, the check runs before CreateConfig, which writes from what
            // the check generated.
            Connections();
            ConfigCreatorEngine.Instance.CreateConfig(configFile);

            // The file begins directly with the File element, with no XML declaration before it.
            Assert.StartsWith("<File", File.ReadAllText(configFile));
            XmlDocument config = new XmlDocument();
            config.Load(configFile);
            Assert.Equal(4, config.SelectNodes("//Module[@Name='Board A']").Count);
            Assert.Empty(config.SelectNodes("//Module[not(@Name='Board A')]").Cast<XmlNode>());
            // The only window bus signals that come from another module are Sample Number and
            // Time.
            Assert.Equal("Sample Number Time", Attributes(config.SelectNodes("//Window//BusSignal[not(@Module='Board A')]"), "Name"));
            Assert.Equal("1:68:16852A", Attributes(config.SelectNodes("File/Configuration/Setup/Overview/Setup/Module"), "NumSlots", "NumChannels", "Subtype"));

            XmlNode busSignalSetup = config.SelectSingleNode("File/Configuration/Setup/Module/BusSignalSetup");
            Assert.Equal("1:True 2:True 3:False 4:False", Attributes(config.SelectNodes("//PodAssignment/Pod"), "Index", "ClockingPod"));
            // Pods 1 to 3 use the DQ probe type and pod 4 uses CA_or_CLK. Only pods 1 and 2 have a
            // differential clock threshold.
            Assert.Equal("1:DQ:Differential 2:DQ:Differential 3:DQ:HSTL 4:CA_or_CLK:HSTL", Attributes(busSignalSetup.SelectNodes("PodSettings/Pod"), "Index", "ProbeType", "ClockThreshold"));
            Assert.All(busSignalSetup.SelectNodes("PodSettings/Pod").Cast<XmlNode>(), pod => Assert.Equal(17, pod.SelectNodes("SamplingPositions/Channel").Count));
            // 4 pods of 17 sampling channels each give 68 UI intervals, one per bit, matching the
            // 68 channels of the overview module.
            Assert.Equal(68, busSignalSetup.SelectNodes("UIIntervals/UIInterval").Count);
            // Bit 0 takes the read interval 625 and bit 34 takes the write interval 700, while
            // bits 3 and 51 get 0.
            Assert.Equal("0:625 3:0 34:700 51:0", Attributes(busSignalSetup.SelectNodes("UIIntervals/UIInterval[@BitNumber='0' or @BitNumber='3' or @BitNumber='34' or @BitNumber='51']"), "BitNumber", "UIValue"));
            Assert.Equal(4, busSignalSetup.SelectNodes("PodStateClockChoices/Pod").Count);

            XmlNodeList probes = config.SelectNodes("//DefinedProbes/Probe");
            Assert.Equal("Memory:Soft Touch Probe FPGA:Custom Logic Analyzer Pod", Attributes(probes, "Name", "Type"));
            // The Softtouch footprint spans pods 1 to 3, and the FPGA footprint takes pod 4.
            Assert.Equal("1 2 3", Attributes(probes[0].SelectNodes("Pods/Pod"), "Index"));
            Assert.Equal("4", Attributes(probes[1].SelectNodes("Pods/Pod"), "Index"));

            XmlNode busSignals = busSignalSetup.SelectSingleNode("BusSignals");
            // BusSignals opens with a Clear element before any bus signal.
            Assert.Equal("Clear", busSignals.FirstChild.Name);
            // CK0 comes from a clock channel, and CK0# and DQ from pod 1's S channels. COMMAND
            // reuses the RAS#, CAS# and WE# channels, Pod 4[3] to Pod 4[5], and CS# lists both
            // connected bits.
            Assert.Equal("CK0:Clks[C1S] CK0#:Pod 1S[17] CKE:Pod 4[2] CS#:Pod 4[0], Pod 4[1] RAS#:Pod 4[3] CAS#:Pod 4[4] WE#:Pod 4[5] " +
                         "DQ:Pod 1S[0], Pod 1S[1], Pod 1S[2] DM:Pod 3[0] COMMAND:Pod 4[3], Pod 4[4], Pod 4[5]",
                         Attributes(busSignals.SelectNodes("BusSignal"), "Name", "Source"));
            // Each DQ bit gets its own Name child, in bit order.
            Assert.Equal("DQ[0] DQ[1] DQ[2]", string.Join(" ", busSignals.SelectNodes("BusSignal[@Name='DQ']/Name").Cast<XmlNode>().Select(n => n.InnerText)));

            ConfigCreatorErrorLogger logger = ConfigCreatorErrorLogger.Instance;
            Assert.StartsWith("Configuration file successfully generated.", logger.GetWarningErrorResults());
            Assert.True(logger.IsThereAnyBitMappingInfo());
            // Only CS# bits 0 and 1 are connected, so the remaining bits 2 to 3 come back as one
            // ranged message.
            Assert.Equal("Bits 2 - 3 of bus CS# on bus/signal CS# were not found.", Assert.Single(logger.BitMappingInfo[EDDRBus.CS]).Text);
            // CK1# was never connected, and the logger records that its label was not created.
            Assert.Contains(logger.LabelNotCreatedMessages, message => message.Contains("CK1#"));
        }

        [Fact]
        public void LabelBitsTakeTheirChannelsAFreeChannelOrReportAMissingRun()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint memory = VeldaTroState.AddFootprint("Custom LA Pod", "Memory");
            VeldaTroState.Connect(memory, 0, EDDRBus.ADDR, 0);
            VeldaTroState.Connect(memory, 1, EDDRBus.ADDR, 5);
            LAAllConnections connections = Connections();
            XmlDocument labelDoc = new XmlDocument();
            // The label asks for an empty bit, ADDR 0 to 5, ADDR 17, and ADDR 9 named A9, which
            // may fall back to an empty bit. Only ADDR 0 and ADDR 5 have channels, on pins 0 and
            // 1.
            labelDoc.LoadXml("<Label><LabelName>DATA</LabelName><Bit><Empty/></Bit>" +
                             string.Concat(new[] { 0, 1, 2, 3, 4, 5, 17 }.Select(i => "<Bit><MELROLORBusEnum>ADDR</MELROLORBusEnum><SignalIndex>" + i + "</SignalIndex></Bit>")) +
                             "<Bit><MELROLORBusEnum>ADDR</MELROLORBusEnum><SignalIndex>9</SignalIndex><BitName>A9</BitName><SubstituteEmptyBitIfNotMapped/></Bit></Label>");
            LALabelDefinition label = new LALabelDefinition();
            // Cleared after Connections, so the bit-mapping info checked below comes only from
            // this label.
            ConfigCreatorErrorLogger.Instance.ClearAll();

            Assert.True(label.InitFromXML(labelDoc.DocumentElement));
            XmlNode busSignal = label.GetConfigLabelXML(new XmlDocument(), connections);

            // Channels follow label order. The empty bit takes the first free channel, Pod 1[2];
            // ADDR 0 and ADDR 5 take their own Pod 1[0] and Pod 1[1]; and the unmapped A9 takes
            // the next free channel, Pod 1[3]. ADDR 1 to 4 and ADDR 17 get no channel.
            Assert.Equal("Pod 1[2], Pod 1[0], Pod 1[1], Pod 1[3]", busSignal.Attributes["Source"].Value);
            // Index 0 is named N/A for the empty bit, and the substituted bit keeps its BitName,
            // A9.
            Assert.Equal("0:N/A 1:ADDR[0] 2:ADDR[5] 3:A9", string.Join(" ", busSignal.SelectNodes("Name").Cast<XmlNode>().Select(n => n.Attributes["Index"].Value + ":" + n.InnerText)));
            // The missing run ADDR 1 to 4 becomes one Error message, while ADDR 17 becomes a
            // Warning.
            Assert.Equal(new[] { "Error: Bits 1 - 4 of bus ADDR on bus/signal DATA were not found.", "Warning: Bit 17 of bus ADDR on bus/signal DATA was not found." },
                         ConfigCreatorErrorLogger.Instance.BitMappingInfo[EDDRBus.ADDR].Select(info => info.ErrorLevel + ": " + info.Text));
        }

        [Fact]
        public void ATwoCopiesSignalConnectedOnceGetsADualSamplePod()
        {
            VeldaTroState.Reset(EBusType.MELROLOR3);
            Footprint memory = VeldaTroState.AddFootprint("Softtouch", "Memory");
            // DQ[0] is connected on a single Softtouch pin, pin 4, with no second connection.
            VeldaTroState.Connect(memory, 4, EDDRBus.DQ, 0);
            VeldaTroState.Connect(memory, 16, EDDRBus.CK0, 0);
            VeldaTroState.Connect(memory, 18, EDDRBus.DM, 0);

            LAAllConnections connections = Connections();

            // The Memory footprint's pod connections are 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, connections.GetMapOfFootprintInfo()["Memory"].PodConnections);
            // Copy 0 of DQ[0] is sampled at Pod 1S[4] and copy 1 at Pod 2M[4], the same bit on the
            // next pod. CK0's copy 1 uses clock channel C2M, and DM keeps its single channel.
            Assert.Equal("Pod 1S[4] Pod 2M[4] Clks[C2M] Pod 3[0]", connections.GetAssignedChannelStringForBit(Signal(EDDRBus.DQ, 0), 0) + " " +
                         connections.GetAssignedChannelStringForBit(Signal(EDDRBus.DQ, 0), 1) + " " +
                         connections.GetAssignedChannelStringForBit(Signal(EDDRBus.CK0, 0), 1) + " " +
                         connections.GetAssignedChannelStringForBit(Signal(EDDRBus.DM, 0), 0));
            // There is no third copy, so the lookup gives null.
            Assert.Null(connections.GetAssignedChannelStringForBit(Signal(EDDRBus.DQ, 0), 2));

            Footprint fpga = VeldaTroState.AddFootprint("Custom LA Pod", "FPGA");
            // Once DQ[0] also has its own FPGA pin, each copy comes from a separate connection
            // without the S/M suffixes, and the configuration holds 3 pods.
            VeldaTroState.Connect(fpga, 7, EDDRBus.DQ, 0);
            connections = Connections();

            Assert.Equal(3, connections.GetNumPodsInConfig());
            Assert.Equal("Pod 1[4] Pod 3[7]", connections.GetAssignedChannelStringForBit(Signal(EDDRBus.DQ, 0), 0) + " " +
                         connections.GetAssignedChannelStringForBit(Signal(EDDRBus.DQ, 0), 1));
        }
    }
}
