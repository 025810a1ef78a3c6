/*
 * Shared model for data triggers: it holds latency, chip-select, burst-length, scan-mode,
 * trigger-variety and clock-edge settings, saves and loads them as XML, and turns them into a
 * stepped trigger document. Derived classes supply only the command value and symbol to match and
 * the root element name used when saving. GetTrigger picks one of two fixed templates by
 * TriggerVariety; each builder loads its template fresh, swaps Anything events for chip-select and
 * command conditions built from ChipSelectCollection, and overwrites Occurrence counts derived
 * from Latency, BurstLength, SingleClockEdge and OverlayOrBurstScan. The GUI properties create
 * controls bound to these same sub-models, so edits made there feed the next GetTrigger call.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MELROLOREyescanInterface
{
    public abstract class DataTrigModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Four steps, and only the third stores a sample. GetTriggerStandard puts the command
        /// condition into the Event of the element numbered 2, overwrites the Occurrence 15 of the
        /// element numbered 3 with the latency count and the Occurrence 8 of the element numbered 4
        /// with the burst count or 1; that last step goes back to step 2. The element numbered 1 is
        /// left as written.
        /// </summary>
        private const string DataTrigTemplate = @"<Trigger Mode='State' Type='Normal'>" +
                                                @"<StoreQual Mode='Custom'><Event ParensNeeded='F'><Anything/></Event></StoreQual>" +
                                                @"<Step Number='1'><If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='1'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='Next'/></Action></If></Step>" +
                                                @"<Step Number='2'><If><Event ParensNeeded='F'><Anything /></Event><Occurrence Value='1'/><Action><Store Operator='Don&apos;t store sample'/><Goto Step='Next'/></Action></If></Step>" +
                                                @"<Step Number='3'><If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='15'/><Action><Store Operator='Store Sample and Turn off default storing'/><Goto Step='Next'/></Action></If></Step>" +
                                                @"<Step Number='4'><If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='8'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='2'/></Action></If></Step>" +
                                                @"</Trigger>";

        /// <summary>
        /// Six steps, every Occurrence in Eventual mode. GetTriggerNoBackToBack replaces the Events
        /// of the elements numbered 2 to 4, the first Occurrence of the element numbered 4 (10
        /// here), and the Occurrences of steps 5 and 6; step 1, the Occurrence 20 of step 2's
        /// negated If, and the Anything events of steps 5 and 6 stay as written. Step 5 is the only
        /// storing step and is removed when no latency remains.
        /// </summary>
        private const string DataNoBackToBackTrigTemplate = @"<Trigger Mode='State' Type='Normal'>" +
                                                            @"<StoreQual Mode='Custom'><Event ParensNeeded='F'><Anything/></Event></StoreQual>" +
                                                            @"<Step Number='1'><If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='1' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='Next'/></Action></If></Step>" +
                                                            @"<Step Number='2'>" +
                                                              @"<If Negated='True'><Event><Anything/></Event><Occurrence Value='20' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample'/><Goto Step='Next'/></Action></If>" +
                                                              @"<If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='1' Mode='Eventual'/><Action><ResetOccurrenceCount/><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='2'/></Action></If>" +
                                                            @"</Step>" +
                                                            @"<Step Number='3'>" + 
                                                              @"<If><Event><Anything/></Event><Occurrence Value='1' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='Next'/></Action></If>" +
                                                              @"<If><Event><Anything/></Event><Occurrence Value='1' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='2'/></Action></If>" +
                                                            @"</Step>" +
                                                            @"<Step Number='4'>" +
                                                              @"<If Negated='True'><Event><Anything/></Event><Occurrence Value='10' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='Next'/></Action></If>" +
                                                              @"<If><Event><Anything/></Event><Occurrence Value='1' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='2'/></Action></If>" +
                                                            @"</Step>" +
                                                            @"<Step Number='5'><If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='5' Mode='Eventual'/><Action><Store Operator='Store Sample and Turn on default storing'/><Goto Step='Next'/></Action></If></Step>" +
                                                            @"<Step Number='6'><If><Event ParensNeeded='F'><Anything/></Event><Occurrence Value='1' Mode='Eventual'/><Action><Store Operator='Don&apos;t store sample and Turn off default storing'/><Goto Step='2'/></Action></If></Step>" +
                                                            @"</Trigger>";

        /// <summary>
        /// Latency a new model starts with; the trigger builders truncate it to an int and double
        /// it for double-edge clocking, so 5 becomes 10.
        /// </summary>
        private static readonly decimal DefaultLatency = 5;
        public virtual bool SingleClockEdgeChoiceNeeded { get { return false; } }
        public ChipSelectSelectionCollectionModel ChipSelectCollection { get; set; }

        decimal _latency;
        /// <summary>
        /// Kept as a decimal for editing and saving, but only the integer part reaches the trigger:
        /// the (int) cast truncates toward zero, so 5.9 counts as 5.
        /// </summary>
        public decimal Latency 
        { 
            get { return _latency;}
            set
            {
                _latency = value;
                OnPropertyChanged("Latency");
            }
        }

        /// <summary>
        /// Each sub-model property raises PropertyChanged only when the instance is replaced;
        /// changes inside a sub-model do not pass through these setters. The GUI properties and the
        /// trigger builders use whatever instance is current when they run.
        /// </summary>
        BurstLengthModel _burstLength; 
        public BurstLengthModel BurstLength 
        { 
            get { return _burstLength;}
            set
            {
                _burstLength = value;
                OnPropertyChanged("BurstLength");
            }
        }

        OverlayOrBurstScanModel _overlayOrBurstScan;
        public OverlayOrBurstScanModel OverlayOrBurstScan 
        { 
            get { return _overlayOrBurstScan;}
            set
            {
                _overlayOrBurstScan = value;
                OnPropertyChanged("OverlayOrBurstScan");
            }
        }

        RegularOrNoBackToBackModel _regularOrNoBackToBack;
        public RegularOrNoBackToBackModel RegularOrNoBackToBack 
        { 
            get { return _regularOrNoBackToBack;}
            set
            {
                _regularOrNoBackToBack = value;
                OnPropertyChanged("RegularOrNoBackToBack");
            }
        }

        SingleClockEdgeModel _singleClockEdge;
        public SingleClockEdgeModel SingleClockEdge 
        { 
            get { return _singleClockEdge;}
            set
            {
                _singleClockEdge = value;
                OnPropertyChanged("SingleClockEdge");
            }
        }

        /// <summary>
        /// Every sub-model is created here, so saving, loading and the trigger builders never meet
        /// a null sub-model; setting Latency through its property raises PropertyChanged, which no
        /// one can have subscribed to yet.
        /// </summary>
        public DataTrigModelBase()
        {
            ChipSelectCollection = new ChipSelectSelectionCollectionModel();
            Latency = DefaultLatency;
            BurstLength = new BurstLengthModel();
            OverlayOrBurstScan = new OverlayOrBurstScanModel();
            RegularOrNoBackToBack = new RegularOrNoBackToBackModel();
            SingleClockEdge = new SingleClockEdgeModel();

        }

        /// <summary>
        /// Only the chip-select collection takes the label XML; latency and the other sub-models
        /// keep their values.
        /// </summary>
        public void Initialize(string labelXML)
        {
            ChipSelectCollection.Initialize(labelXML);
        }

        //note:  since these are just created once and disappear almost immediately, we don't implement "usercontrol.Dispose()"
        public ChipSelectSelectionCollectionGUI ChipSelectSelectionCollectionGUI
        {
            get {
                ChipSelectSelectionCollectionGUI gui = new ChipSelectSelectionCollectionGUI();
                gui.BindToModel(ChipSelectCollection); 
                return gui;
            }
        }

        /// <summary>
        /// Like the other GUI properties here, every read makes a new control bound to the current
        /// sub-model instance, so edits made in it reach the next GetTrigger call.
        /// </summary>
        public BurstLengthGUI BurstLengthGUI
        {
            get {
                BurstLengthGUI gui = new BurstLengthGUI();
                gui.BindToModel(BurstLength); 
                return gui;
            }
        }

        public OverlayOrBurstScanGUI OverlayOrBurstScanGUI
        {
            get
            {
                OverlayOrBurstScanGUI gui = new OverlayOrBurstScanGUI();
                gui.BindToModel(OverlayOrBurstScan); 
                return gui;
            }
        }

        public RegularOrNoBackToBackGUI RegularOrNoBackToBackGUI
        {
            get
            {
                RegularOrNoBackToBackGUI gui = new RegularOrNoBackToBackGUI();
                gui.BindToModel(RegularOrNoBackToBack); 
                return gui;
            }
        }

        public SingleClockEdgeControl SingleClockEdgeGUI
        {
            get {
                SingleClockEdgeControl gui = new SingleClockEdgeControl();
                gui.BindToModel(SingleClockEdge); 
                return gui;
            }
        }

        #region Save/Load
        /// <summary>
        /// Writes Latency first, then each sub-model's own elements, under a root named by
        /// TopLevelPersistenceElementName, and returns the whole XmlDocument; callers pass its
        /// DocumentElement to LoadSetup, because the document node's name never matches.
        /// </summary>
        public XmlNode SaveSetup()
        {
            XmlDocument dataTrigDoc = new XmlDocument();
            System.Xml.XPath.XPathNavigator rootNav = dataTrigDoc.CreateNavigator();

            using (XmlWriter writer = rootNav.AppendChild())
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(TopLevelPersistenceElementName);
                {
                    // Latency.ToString here and Convert.ToDecimal in LoadSetup both use the
                    // current culture, so a saved latency reads back the same under the same
                    // culture settings.
                    writer.WriteElementString("Latency", Latency.ToString());

                    ChipSelectCollection.Write(writer);
                    
                    BurstLength.Write(writer);
                    OverlayOrBurstScan.Write(writer);
                    RegularOrNoBackToBack.Write(writer);
                    SingleClockEdge.Write(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            return dataTrigDoc;
        }

        /// <summary>
        /// A null node or one with another name is ignored and every setting stays. Otherwise a
        /// missing Latency element keeps the current latency, and each sub-model is handed the same
        /// root to read its own part.
        /// </summary>
        public void LoadSetup(XmlNode xmlNode)
        {
            if (xmlNode == null) return;
            if (xmlNode.Name != TopLevelPersistenceElementName) return;

            XmlNode latencyNode = xmlNode.SelectSingleNode("Latency");
            // LastChild of the Latency element is its text node, so <Latency>5</Latency> sets
            // Latency to 5.
            if (latencyNode != null)  Latency = Convert.ToDecimal(latencyNode.LastChild.InnerText);

            ChipSelectCollection.Read(xmlNode);
            BurstLength.Read(xmlNode);
            OverlayOrBurstScan.Read(xmlNode);
            RegularOrNoBackToBack.Read(xmlNode);
            SingleClockEdge.Read(xmlNode);
        }
        #endregion
        #region Store Qualification XML for DataTrig

        /// <summary>
        /// Only StandardRegular selects the standard trigger; every other ETriggerVariety value
        /// builds the no-back-to-back trigger.
        /// </summary>
        public XmlNode GetTrigger()
        {
             if (RegularOrNoBackToBack.TriggerVariety == RegularOrNoBackToBackModel.ETriggerVariety.StandardRegular)
                return GetTriggerStandard();
            else
                return GetTriggerNoBackToBack();
        }

        /// <summary>
        /// Builds a new document on each call. Steps are taken by zero-based position from
        /// SelectNodes, so stepNodes[1], [2] and [3] are the elements numbered 2, 3 and 4, and the
        /// step 1, 2 and 3 of the comments below mean those; the element numbered 1 is never
        /// changed.
        /// </summary>
        public XmlNode GetTriggerStandard()
        {
            XmlDocument dataTrigDoc = new XmlDocument();
            dataTrigDoc.LoadXml(DataTrigTemplate);

            // update step 1, if there are any chip selects that need activation
            XmlNode rootNode = dataTrigDoc.SelectSingleNode("Trigger");
            XmlNodeList stepNodes = rootNode.SelectNodes("Step");
            int numChipSelectsInScan = ChipSelectCollection.NumChipSelectsInScan;
            if (numChipSelectsInScan > 0) // ha ha ha, what would an eyescan with no active chip selects mean?  Nothing.
            {
                // The Anything of the element numbered 2 is swapped for the command condition from
                // GetCommandNode; with no chip select in scan it stays Anything.
                XmlNode step1Node = stepNodes[1];
                XmlNode if1Node = step1Node.SelectSingleNode("If");
                XmlNode event1Node = if1Node.SelectSingleNode("Event");
                XmlNode anything1Node = event1Node.SelectSingleNode("Anything");
                event1Node.RemoveChild(anything1Node);
                XmlNode commandNode = GetCommandNode(dataTrigDoc);
                event1Node.AppendChild(commandNode);
            }

            // update step 2
            XmlNode step2Node = stepNodes[2];
            XmlNode if2Node = step2Node.SelectSingleNode("If");
            XmlNode occurrence2Node = if2Node.SelectSingleNode("Occurrence");
            occurrence2Node.Attributes.RemoveNamedItem("Value");
            XmlAttribute valueAttribute2 = dataTrigDoc.CreateAttribute("Value");
            // Example with Latency 5 and a burst count of 8: double-edge clocking gives 10, or 14
            // with MiddleOfBurst and 18 with EndOfBurst; single-edge clocking halves the burst to
            // 4 and gives 5, 7 or 9. Halving uses integer division, so a burst of 6 gives 3 and a
            // middle shift of 1.
            int latencyCount = (int)Latency;
            if (!SingleClockEdge.SingleEdgeClocking) latencyCount *= 2;
            int burstLengthOccurrenceCount2 = BurstLength.BurstLengthOccurrenceCount;
            if (SingleClockEdge.SingleEdgeClocking) burstLengthOccurrenceCount2 /= 2;
            // Only SignalTraceScan shifts the latency, and only for MiddleOfBurst and EndOfBurst;
            // any other position or scan mode keeps the plain count.
            if (OverlayOrBurstScan.ScanMode == OverlayOrBurstScanModel.EScanMode.SignalTraceScan)
            {
                if (OverlayOrBurstScan.SignalTraceScanPosition == OverlayOrBurstScanModel.ESignalTraceScanPosition.MiddleOfBurst)
                    latencyCount += burstLengthOccurrenceCount2 / 2;
                else if (OverlayOrBurstScan.SignalTraceScanPosition == OverlayOrBurstScanModel.ESignalTraceScanPosition.EndOfBurst)
                    latencyCount += burstLengthOccurrenceCount2;
            }
            valueAttribute2.Value = latencyCount.ToString();
            occurrence2Node.Attributes.Append(valueAttribute2);

            // update step 3
            XmlNode step3Node = stepNodes[3];
            XmlNode if3Node = step3Node.SelectSingleNode("If");
            XmlNode occurrence3Node = if3Node.SelectSingleNode("Occurrence");
            occurrence3Node.Attributes.RemoveNamedItem("Value");
            XmlAttribute valueAttribute3 = dataTrigDoc.CreateAttribute("Value");
            // The burst count is computed again from the same inputs, without the scan-position
            // shift; OverlayScan writes it as the Occurrence of the element numbered 4, other
            // modes use 1.
            int burstLengthOccurrenceCount = BurstLength.BurstLengthOccurrenceCount;
            if (SingleClockEdge.SingleEdgeClocking)
                burstLengthOccurrenceCount /= 2;
            if (OverlayOrBurstScan.ScanMode == OverlayOrBurstScanModel.EScanMode.OverlayScan)
                valueAttribute3.Value = burstLengthOccurrenceCount.ToString();
            else
                valueAttribute3.Value = "1";
            occurrence3Node.Attributes.Append(valueAttribute3);

            return dataTrigDoc;
        }

        /// <summary>
        /// Returns one condition covering every chip select in scan, each term requiring that chip
        /// select, CK0 and the derived class's command; a single term comes back bare and more are
        /// joined with Ors. At least one chip select must be in scan, as the Or building indexes
        /// the first entries directly.
        /// </summary>
        private XmlNode GetCommandNode(XmlDocument xmlDoc)
        {
            List<XmlNode> chipSelectElements = new List<XmlNode>();

            //for chip selects, generate an Or of the csActiveNodes
            //but if there is exactly 1 chip select, then generate just the ecNode for that chip select...
            //as element of the condition type, e.g.
            //<And>
            //  <BusSignal Name="CS#" Bit="1" Operator="Low"/>
            //  <BusSignal Name="CK0" Bit="All" Operator="High" />
            //</And>

            List<ChipSelectSelectionModel> chipSelectsInScan = ChipSelectCollection.GetChipSelectsInScan();

            foreach (ChipSelectSelectionModel chipSelect in chipSelectsInScan)
            {
                XmlElement csActiveNode = xmlDoc.CreateElement("BusSignal");
                csActiveNode.SetAttribute("Name", "CS#");
                csActiveNode.SetAttribute("Bit", chipSelect.ChipSelectNum.ToString());
                csActiveNode.SetAttribute("Operator", "Low");

                XmlElement ckActiveNode = xmlDoc.CreateElement("BusSignal");
                ckActiveNode.SetAttribute("Name", "CK0");
                ckActiveNode.SetAttribute("Bit", "All");
                ckActiveNode.SetAttribute("Operator", "High");

                XmlElement myAnd = xmlDoc.CreateElement("And");
                myAnd.AppendChild(csActiveNode);
                myAnd.AppendChild(ckActiveNode);

                //now commandNode (DESL command needed on falling because command and address bits from prev. are still there, and data bits from prev. burst may still be
                //on the bus during this dead clock cycle, but they will be clipped off during event qualification of not minus 1 burst length.
                XmlElement commandNode = xmlDoc.CreateElement("BusSignal");
                commandNode.SetAttribute("Name", "COMMAND");
                commandNode.SetAttribute("Bit", "All");
                commandNode.SetAttribute("Operator", "Equals");
                commandNode.SetAttribute("Base", "Symbol");
                // CommandValue and CommandSymbolName come from the derived class;
                // LPDDRDataWriteTrigModel, for one, supplies the Write symbol.
                commandNode.SetAttribute("Value", CommandValue);
                commandNode.SetAttribute("SymbolName", CommandSymbolName);

                XmlElement myOtherAnd = xmlDoc.CreateElement("And");
                myOtherAnd.AppendChild(myAnd);
                myOtherAnd.AppendChild(commandNode);

                //if chip select requires a clock enable, then add that on...need And in middle, but need Or on outside...
                if (chipSelect.ClockEnableSelection == 0)
                {
                    chipSelectElements.Add(myOtherAnd);
                }
                else
                {
                    XmlElement ecActiveNode = xmlDoc.CreateElement("BusSignal");
                    ecActiveNode.SetAttribute("Name", "CKE");
                    // ClockEnableSelection n maps to CKE bit n-1, e.g. selection 1 gives Bit='0';
                    // the CKE term wraps the command And, giving And(And(And(CS#, CK0), COMMAND),
                    // CKE).
                    int clockEnableBit = chipSelect.ClockEnableSelection - 1;
                    ecActiveNode.SetAttribute("Bit", clockEnableBit.ToString());
                    ecActiveNode.SetAttribute("Operator", "High");

                    XmlElement yetAnotherAnd = xmlDoc.CreateElement("And");
                    yetAnotherAnd.AppendChild(myOtherAnd);
                    yetAnotherAnd.AppendChild(ecActiveNode);

                    chipSelectElements.Add( yetAnotherAnd);
                }
            }

            //to get rid of the case where an "or" has two "identical" child nodes
            if (chipSelectElements.Count == 1)
                return chipSelectElements[0];

            // More terms form a left-nested chain of two-child Ors: three give Or(Or(t0, t1), t2),
            // and each extra term adds one outer Or.
            XmlElement chipSelectConditionElement = xmlDoc.CreateElement("Or");
            chipSelectConditionElement.AppendChild(chipSelectElements[0]);
            chipSelectConditionElement.AppendChild(chipSelectElements[1]);

            for (int i = 2; i < chipSelectElements.Count; i++)
            {
                XmlElement newChipSelectConditionElement = xmlDoc.CreateElement("Or");
                newChipSelectConditionElement.AppendChild(chipSelectConditionElement);
                newChipSelectConditionElement.AppendChild(chipSelectElements[i]);
                chipSelectConditionElement = newChipSelectConditionElement;
            }

            return chipSelectConditionElement;
        }

        /// <summary>
        /// Builds a new document from the six-step template. Steps are picked by zero-based
        /// position, so index 1 is the element numbered 2 and index 5 the element numbered 6; read
        /// each stepNode variable by its index, not its name.
        /// </summary>
        private XmlNode GetTriggerNoBackToBack()
        {
            XmlDocument dataTrigDoc = new XmlDocument();
            dataTrigDoc.LoadXml(DataNoBackToBackTrigTemplate);

            XmlNode rootNode = dataTrigDoc.SelectSingleNode("Trigger");
            XmlNodeList rootStepNodes = rootNode.SelectNodes("Step");

            XmlNode step1Node = rootStepNodes[1];
            XmlNodeList stepall1ifNodes = step1Node.SelectNodes("If");
            XmlNode if11Node = stepall1ifNodes[0];
            XmlNode event11Node = if11Node.SelectSingleNode("Event");
            // RemoveAll clears both the children and the attributes of the Event, so ParensNeeded
            // is dropped too before the new condition goes in.
            event11Node.RemoveAll();
            event11Node.AppendChild(GetAnyValidReadOrWriteCommand(dataTrigDoc));  //i.e, CK, ReadWrite and (CS or (1)), and (CKE or (1))

            XmlNode if12Node = stepall1ifNodes[1];
            XmlNode event12Node = if12Node.SelectSingleNode("Event");
            event12Node.RemoveAll();
            // GetAnyValidReadOrWriteCommand is called for each Event because an XmlNode can have
            // only one parent; each call builds new elements.
            event12Node.AppendChild(GetAnyValidReadOrWriteCommand(dataTrigDoc));

            XmlNode step2Node = rootStepNodes[2];
            XmlNodeList stepall2ifNodes = step2Node.SelectNodes("If");
            XmlNode if21Node = stepall2ifNodes[0];
            XmlNode event21Node = if21Node.SelectSingleNode("Event");
            event21Node.RemoveAll();
            // The element numbered 3 moves on only for the derived class's command from a chip
            // select in scan, and goes back to step 2 on any read or write; GetCommandNode needs
            // at least one chip select in scan here.
            event21Node.AppendChild(GetCommandNode(dataTrigDoc));

            XmlNode if22Node = stepall2ifNodes[1];
            XmlNode event22Node = if22Node.SelectSingleNode("Event");
            event22Node.RemoveAll();
            event22Node.AppendChild(GetAnyValidReadOrWriteCommand(dataTrigDoc));

            //for these next two, need latency in clock cycles, and number of clock cycles spanned by burst, latency has to be in clock cycles, while
            //burstlength has to be in single-clock-edge cycles
            int latencyCount = (int)Latency;
            if (!SingleClockEdge.SingleEdgeClocking) latencyCount *= 2;
            int burstLengthOccurrenceCount4 = BurstLength.BurstLengthOccurrenceCount;
            if (SingleClockEdge.SingleEdgeClocking) burstLengthOccurrenceCount4 /= 2;
            // burstLengthOccurrenceCount keeps the unshifted burst count for the element numbered
            // 6, while burstLengthOccurrenceCount4 takes the scan-position shift and the clamp for
            // the element numbered 4.
            int burstLengthOccurrenceCount = burstLengthOccurrenceCount4;
            // Example: Latency 5, double-edge clocking, burst count 8 and MiddleOfBurst give
            // latency 14 and shifted burst 12. With OverlayScan they stay 10 and 8.
            if (OverlayOrBurstScan.ScanMode == OverlayOrBurstScanModel.EScanMode.SignalTraceScan)
            {
                if (OverlayOrBurstScan.SignalTraceScanPosition == OverlayOrBurstScanModel.ESignalTraceScanPosition.MiddleOfBurst)
                {
                    latencyCount += burstLengthOccurrenceCount / 2;
                    burstLengthOccurrenceCount4 += burstLengthOccurrenceCount / 2;
                }
                else if (OverlayOrBurstScan.SignalTraceScanPosition == OverlayOrBurstScanModel.ESignalTraceScanPosition.EndOfBurst)
                {
                    latencyCount += burstLengthOccurrenceCount;
                    burstLengthOccurrenceCount4 += burstLengthOccurrenceCount;
                }
            }
            // The clamp keeps remainingLatencyCount below from going negative. Example: Latency 2
            // with double-edge clocking gives 4, so a burst count of 8 is cut to 4 and the two
            // become equal.
            if (burstLengthOccurrenceCount4 > latencyCount)
                burstLengthOccurrenceCount4 = latencyCount;

            XmlNode step4Node = rootStepNodes[3];
            XmlNodeList stepall4ifNodes = step4Node.SelectNodes("If");
            XmlNode if41Node = stepall4ifNodes[0];
            XmlNode event41Node = if41Node.SelectSingleNode("Event");
            event41Node.RemoveAll();
            event41Node.AppendChild(GetAnyValidReadOrWriteCommand(dataTrigDoc));
            // The negated first If of the element numbered 4 gets the clamped count in place of
            // the template's 10.
            XmlNode occurrence41Node = if41Node.SelectSingleNode("Occurrence");
            occurrence41Node.Attributes.RemoveNamedItem("Value");
            XmlAttribute valueAttribute4 = dataTrigDoc.CreateAttribute("Value");
            valueAttribute4.Value = burstLengthOccurrenceCount4.ToString();
            occurrence41Node.Attributes.Append(valueAttribute4);

            XmlNode if42Node = stepall4ifNodes[1];
            XmlNode event42Node = if42Node.SelectSingleNode("Event");
            event42Node.RemoveAll();
            event42Node.AppendChild(GetAnyValidReadOrWriteCommand(dataTrigDoc));

            bool burstMiddleCase = false;
            // Equal counts leave no latency for the element numbered 5, so it is removed further
            // down rather than given Occurrence 0; with the 14 and 12 of the earlier example, its
            // Occurrence becomes 2.
            if (latencyCount == burstLengthOccurrenceCount4)
            {
                burstMiddleCase = true;
            }
            else
            {
                int remainingLatencyCount = latencyCount - burstLengthOccurrenceCount4;

                XmlNode step5Node = rootStepNodes[4];
                XmlNodeList stepall5ifNodes = step5Node.SelectNodes("If");
                XmlNode if51Node = stepall5ifNodes[0];
                XmlNode occurrence51Node = if51Node.SelectSingleNode("Occurrence");
                occurrence51Node.Attributes.RemoveNamedItem("Value");
                XmlAttribute valueAttribute5 = dataTrigDoc.CreateAttribute("Value");
                valueAttribute5.Value = remainingLatencyCount.ToString();
                occurrence51Node.Attributes.Append(valueAttribute5);
            }
            XmlNode stepXNode = rootStepNodes[5];
            XmlNode stepXifNode = stepXNode.SelectSingleNode("If");
            XmlNode occurrenceXNode = stepXifNode.SelectSingleNode("Occurrence");
            occurrenceXNode.Attributes.RemoveNamedItem("Value");
            XmlAttribute valueAttributeX = dataTrigDoc.CreateAttribute("Value");
            // Same rule as the standard trigger: OverlayScan uses the unshifted burst count, any
            // other scan mode 1.
            if (OverlayOrBurstScan.ScanMode == OverlayOrBurstScanModel.EScanMode.OverlayScan)
                valueAttributeX.Value = burstLengthOccurrenceCount.ToString();
            else
                valueAttributeX.Value = "1";
            occurrenceXNode.Attributes.Append(valueAttributeX);

            if (burstMiddleCase)
            {
                //it would be cleanest to do this before making the change above, but it works the same either way, and doesn't hurt anybody.
                rootNode.RemoveChild(rootStepNodes[4]);
            }


            return dataTrigDoc;
        }

        /// <summary>
        /// Builds a condition for any read or write on an active chip select, regardless of the
        /// derived class's command: CK0 high And the fixed Read/Write COMMAND symbol, And the CS#
        /// term, And a CKE term only when some active chip select needs a clock enable.
        /// </summary>
        private XmlNode GetAnyValidReadOrWriteCommand(XmlDocument xmlDoc)
        {
            //chip select condition becomes And of ck and Readwrite and (Or of all cs)...
            XmlElement ckActiveNode = xmlDoc.CreateElement("BusSignal");
            ckActiveNode.SetAttribute("Name", "CK0");
            ckActiveNode.SetAttribute("Bit", "All");
            ckActiveNode.SetAttribute("Operator", "High");

            XmlElement commandNode = xmlDoc.CreateElement("BusSignal");
            commandNode.SetAttribute("Name", "COMMAND");
            commandNode.SetAttribute("Bit", "All");
            commandNode.SetAttribute("Operator", "Equals");
            commandNode.SetAttribute("Base", "Symbol");
            commandNode.SetAttribute("Value", "b10X");
            commandNode.SetAttribute("SymbolName", "Read/Write");

            XmlElement myAnd = xmlDoc.CreateElement("And");
            myAnd.AppendChild(ckActiveNode);
            myAnd.AppendChild(commandNode);

            XmlElement csActiveNode = xmlDoc.CreateElement("BusSignal");
            csActiveNode.SetAttribute("Name", "CS#");
            // With more than one chip select, the whole CS# bus is compared against the pattern
            // from GetNotEqualAllChipSelectString; with one, that line only has to be Low and no
            // Bit is set.
            if (ChipSelectCollection.NumChipSelects > 1)
            {
                csActiveNode.SetAttribute("Bit", "All");
                csActiveNode.SetAttribute("Operator", "Not Equal To");
                csActiveNode.SetAttribute("Value", GetNotEqualAllChipSelectString());
            }
            else
            {
                csActiveNode.SetAttribute("Operator", "Low");
            }

            XmlElement myOtherAnd = xmlDoc.CreateElement("And");
            myOtherAnd.AppendChild(myAnd);
            myOtherAnd.AppendChild(csActiveNode);

            string allClockEnableMeans;

            // False means no active chip select uses a clock enable, so the result ends without a
            // CKE term and the pattern is discarded.
            if (!GetNotEqualAllClockEnableString(out allClockEnableMeans))
                return myOtherAnd;


            XmlElement ecActiveNode = xmlDoc.CreateElement("BusSignal");
            ecActiveNode.SetAttribute("Name", "CKE");
            // Same split as CS#: several clock enables are tested as a bus against the pattern, a
            // single one only has to be High.
            if (ChipSelectCollection.NumClockEnables > 1)
            {
                ecActiveNode.SetAttribute("Bit", "All");
                ecActiveNode.SetAttribute("Operator", "Not Equal To");
                ecActiveNode.SetAttribute("Value", allClockEnableMeans);
            }
            else
            {
                ecActiveNode.SetAttribute("Operator", "High");
            }

            XmlElement yetAnotherAnd = xmlDoc.CreateElement("And");
            yetAnotherAnd.AppendChild(myOtherAnd);
            yetAnotherAnd.AppendChild(ecActiveNode);

            return yetAnotherAnd;

        }

        /// <summary>
        /// Builds the CS# pattern by prepending one character per chip select, so index 0 ends up
        /// rightmost: '1' for an active one, 'X' for the rest, then a leading 'b'. Example: four
        /// chip selects with indices 0 and 2 active build 1, X1, 1X1, X1X1, giving bX1X1.
        /// </summary>
        private string GetNotEqualAllChipSelectString()
        {
            string chipSelectNotAllAreTrueMeans = "";

            ObservableCollection<ChipSelectSelectionModel> chipSelects = ChipSelectCollection.ChipSelectCollection;

            // Indexes the first NumChipSelects entries, so the collection must hold at least that
            // many.
            for (int i = 0; i < ChipSelectCollection.NumChipSelects; i++)
            {
                ChipSelectSelectionModel chipSelect = chipSelects[i];

                if (chipSelect.ChipSelectActive)
                    chipSelectNotAllAreTrueMeans = '1' + chipSelectNotAllAreTrueMeans;
                else
                    chipSelectNotAllAreTrueMeans = 'X' + chipSelectNotAllAreTrueMeans;
            }

            chipSelectNotAllAreTrueMeans = 'b' + chipSelectNotAllAreTrueMeans;

            return chipSelectNotAllAreTrueMeans;
        }

        /// <summary>
        /// Returns whether any active chip select uses a clock enable, and always outputs a CKE
        /// pattern built like the CS# one: '0' for each clock enable some active chip select uses,
        /// 'X' otherwise, index 0 rightmost, then 'b'. Example: two clock enables with only
        /// selection 2 in use give b0X.
        /// </summary>
        private bool GetNotEqualAllClockEnableString(out string clockEnableString)
        {
            bool clockEnableRequired = false;

            bool[] clockEnablesUsed = new bool[ChipSelectCollection.NumClockEnables];
            for (int i = 0; i < ChipSelectCollection.NumClockEnables; i++)
                clockEnablesUsed[i] = false;

            foreach (ChipSelectSelectionModel cs in ChipSelectCollection.ChipSelectCollection)
            {
                if (cs.ChipSelectActive)
                {
                    if (cs.ClockEnableSelection > 0)
                    {
                        // ClockEnableSelection n marks slot n-1, so every selection must lie
                        // between 1 and NumClockEnables or the array index fails.
                        clockEnablesUsed[cs.ClockEnableSelection - 1] = true;
                        clockEnableRequired = true;
                    }
                }
            }

            clockEnableString = "";
            for (int i = 0; i < ChipSelectCollection.NumClockEnables; i++)
            {
                if (clockEnablesUsed[i])
                    clockEnableString = '0' + clockEnableString;
                else
                    clockEnableString = 'X' + clockEnableString;
            }

            clockEnableString = 'b' + clockEnableString;
            return clockEnableRequired;
        }
        #endregion

        /// <summary>
        /// Raised by the property setters when Latency or a sub-model instance is replaced.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>
        /// CommandValue and CommandSymbolName fill the COMMAND term of GetCommandNode;
        /// TopLevelPersistenceElementName names SaveSetup's root and must match for LoadSetup to
        /// read anything.
        /// </summary>
        protected abstract string CommandValue { get; }
        protected abstract string CommandSymbolName { get; }
        protected abstract string TopLevelPersistenceElementName { get; }
    }
}
