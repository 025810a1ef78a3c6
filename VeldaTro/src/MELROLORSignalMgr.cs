/*
 * Holds, in one process-wide instance, the fixed table of DDR buses each supported bus type
 * offers, with each bus's width and which buses form positive/negative differential pairs. The
 * private constructor fills two dictionaries keyed by EBusType once, when the static instance is
 * created. The Current*, DefaultBus and lookup members read MainModel.Instance.BusType on every
 * call, so their answers follow whatever bus type the model holds at that moment, and they yield
 * null, 0 or false while it is Undefined. The validation helpers build on those lookups: an
 * assignment's index is checked against its bus width, and two assignments against the current
 * pair table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELROLOREyescanInterface;

namespace VeldaTro
{
    public class MELROLORSignalMgr
    {
        /// <summary>
        /// Created by the static initializer before first use; if the constructor throws, for
        /// example from a duplicate key passed to Dictionary.Add, the type fails to initialize and
        /// every later access to Instance throws TypeInitializationException.
        /// </summary>
        static readonly MELROLORSignalMgr _instance = new MELROLORSignalMgr();
        /// <summary>
        /// Private so that Instance is the only object; the tables are never rebuilt, so the same
        /// bus definitions are shared by every caller for the life of the process.
        /// </summary>
        MELROLORSignalMgr()
        {
            // Every EBusType other than Undefined must get an entry in both dictionaries, because
            // the Current* getters index them directly and throw on a missing key.
            Busses = new Dictionary<EBusType, List<MELROLORBusDefinition>>();
            DifferentialPairs = new Dictionary<EBusType, Dictionary<EDDRBus, EDDRBus>>();

            // Each entry gives a bus and its maximum width, which GetBusWidth returns and
            // IsMELROLORSignalAssignmentValidForCurrentBusType uses as the exclusive upper bound
            // of a signal index; the third argument true is passed only for some buses, here DQ,
            // DQS, DQSNot and CB.
            List<MELROLORBusDefinition> melrolor3BusList = new List<MELROLORBusDefinition>();
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CK0, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CK0Not, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CK1, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CK1Not, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CKE, 4));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CS, 4));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.RAS, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CAS, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.WE, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.BA, 3));
            // MELROLOR3 uses ADDR, while both MELROLOR4 lists use ADDRDDR4 instead, so
            // GetBusWidth(EDDRBus.ADDR) gives 18 only under MELROLOR3 and 0 under either MELROLOR4
            // type.
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.ADDR, 18));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.DQ, 64, true));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.DQS, 9, true));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.DQSNot, 9, true));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.DM, 8));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.CB, 8, true));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.RESET, 1));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.ODT, 2));
            melrolor3BusList.Add(new MELROLORBusDefinition(EDDRBus.ZQ, 1));
            Busses[EBusType.MELROLOR3] = melrolor3BusList;
            // Maps each positive bus to its negative partner; IsDifferentialPair only matches in
            // this direction, so the key must be the positive side, and Add throws if a key is
            // repeated.
            Dictionary<EDDRBus, EDDRBus> melrolor3DiffPairs = new Dictionary<EDDRBus, EDDRBus>();
            melrolor3DiffPairs.Add(EDDRBus.CK0, EDDRBus.CK0Not);
            melrolor3DiffPairs.Add(EDDRBus.CK1, EDDRBus.CK1Not);
            melrolor3DiffPairs.Add(EDDRBus.DQS, EDDRBus.DQSNot);
            DifferentialPairs[EBusType.MELROLOR3] = melrolor3DiffPairs;

            // Compared with MELROLOR3, this list has CKE and CS at width 2 instead of 4 and BA at
            // 2 instead of 3, drops RAS, CAS and WE, and adds C, ACT, BG, PAR and ALERT.
            List<MELROLORBusDefinition> melrolor4lowerBusList = new List<MELROLORBusDefinition>();
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CK0, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CK0Not, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CK1, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CK1Not, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CKE, 2));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CS, 2));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.C, 3));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.ACT, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.BG, 2));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.BA, 2));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.ADDRDDR4, 18));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.DQ, 64, true));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.DQS, 9, true));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.DQSNot, 9, true));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.DM, 8));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.CB, 8, true));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.RESET, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.PAR, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.ODT, 2));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.ZQ, 1));
            melrolor4lowerBusList.Add(new MELROLORBusDefinition(EDDRBus.ALERT, 1));
            Busses[EBusType.MELROLOR4LT2500] = melrolor4lowerBusList;
            Dictionary<EDDRBus, EDDRBus> melrolor4lowerDiffPairs = new Dictionary<EDDRBus, EDDRBus>();
            melrolor4lowerDiffPairs.Add(EDDRBus.CK0, EDDRBus.CK0Not);
            // Both MELROLOR4 grades pair CK1 with CK1Not in addition to CK0 and DQS.
            melrolor4lowerDiffPairs.Add(EDDRBus.CK1, EDDRBus.CK1Not);
            melrolor4lowerDiffPairs.Add(EDDRBus.DQS, EDDRBus.DQSNot);
            DifferentialPairs[EBusType.MELROLOR4LT2500] = melrolor4lowerDiffPairs;

            // This list matches the MELROLOR4LT2500 one entry for entry; the two speed grades are kept
            // as separate lists, so an edit to one must be repeated in the other.
            List<MELROLORBusDefinition> melrolor4upperBusList = new List<MELROLORBusDefinition>();
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CK0, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CK0Not, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CK1, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CK1Not, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CKE, 2));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CS, 2));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.C, 3));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.ACT, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.BG, 2));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.BA, 2));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.ADDRDDR4, 18));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.DQ, 64, true));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.DQS, 9, true));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.DQSNot, 9, true));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.DM, 8));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.CB, 8, true));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.RESET, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.PAR, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.ODT, 2));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.ZQ, 1));
            melrolor4upperBusList.Add(new MELROLORBusDefinition(EDDRBus.ALERT, 1));
            Busses[EBusType.MELROLOR4GT2500] = melrolor4upperBusList;
            Dictionary<EDDRBus, EDDRBus> melrolor4upperDiffPairs = new Dictionary<EDDRBus, EDDRBus>();
            melrolor4upperDiffPairs.Add(EDDRBus.CK0, EDDRBus.CK0Not);
            melrolor4upperDiffPairs.Add(EDDRBus.CK1, EDDRBus.CK1Not);
            melrolor4upperDiffPairs.Add(EDDRBus.DQS, EDDRBus.DQSNot);
            DifferentialPairs[EBusType.MELROLOR4GT2500] = melrolor4upperDiffPairs;

            // The LPDDR lists have a single clock pair, so their pair tables omit CK1; DQ is 32
            // wide with 4 DQS strobes, and CA appears while ADDR, BA, RAS, CAS and WE do not.
            List<MELROLORBusDefinition> lpddr2BusList = new List<MELROLORBusDefinition>();
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.CK0, 1));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.CK0Not, 1));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.CKE, 2));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.CS, 2));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.CA, 10, true));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.DQ, 32, true));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.DQS, 4, true));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.DQSNot, 4, true));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.DM, 4));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.ODT, 1));
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.ZQ, 1));
            // ALERT is listed for LPDDR2 but not for LPDDR3, so lookups of ALERT return null or 0
            // once the bus type is LPDDR3.
            lpddr2BusList.Add(new MELROLORBusDefinition(EDDRBus.ALERT, 1));
            Busses[EBusType.LPDDR2] = lpddr2BusList;
            Dictionary<EDDRBus, EDDRBus> lpddr2DiffPairs = new Dictionary<EDDRBus, EDDRBus>();
            lpddr2DiffPairs.Add(EDDRBus.CK0, EDDRBus.CK0Not);
            lpddr2DiffPairs.Add(EDDRBus.DQS, EDDRBus.DQSNot);
            DifferentialPairs[EBusType.LPDDR2] = lpddr2DiffPairs;

            List<MELROLORBusDefinition> lpddr3BusList = new List<MELROLORBusDefinition>();
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.CK0, 1));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.CK0Not, 1));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.CKE, 2));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.CS, 2));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.CA, 10, true));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.DQ, 32, true));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.DQS, 4, true));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.DQSNot, 4, true));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.DM, 4));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.ODT, 1));
            lpddr3BusList.Add(new MELROLORBusDefinition(EDDRBus.ZQ, 1));
            Busses[EBusType.LPDDR3] = lpddr3BusList;
            Dictionary<EDDRBus, EDDRBus> lpddr3DiffPairs = new Dictionary<EDDRBus, EDDRBus>();
            lpddr3DiffPairs.Add(EDDRBus.CK0, EDDRBus.CK0Not);
            lpddr3DiffPairs.Add(EDDRBus.DQS, EDDRBus.DQSNot);
            DifferentialPairs[EBusType.LPDDR3] = lpddr3DiffPairs;
        }

        public static MELROLORSignalMgr Instance { get { return _instance; } }

        /// <summary>
        /// Keyed by the five defined bus types; the lists are handed out by reference, so a caller
        /// that edits one changes what every later lookup through this singleton sees.
        /// </summary>
        public Dictionary<EBusType, List<MELROLORBusDefinition>> Busses { get; private set; }
        public Dictionary<EBusType, Dictionary<EDDRBus, EDDRBus>> DifferentialPairs { get; private set; }

        public List<MELROLORBusDefinition> CurrentBusses
        {
            get
            {
                // Read on each access rather than cached, so changing MainModel's bus type takes
                // effect on the very next call.
                EBusType currentBusType = MainModel.Instance.BusType;
                if (currentBusType == EBusType.Undefined)
                {
                    return null;
                }
                else
                {
                    return Busses[currentBusType];
                }
            }
        }

        /// <summary>
        /// Same lookup as CurrentBusses but for the pair table; IsDifferentialPair reads it twice
        /// per call, each time consulting MainModel.
        /// </summary>
        public Dictionary<EDDRBus, EDDRBus> CurrentDifferentialPairs
        {
            get 
            {
                EBusType currentBusType = MainModel.Instance.BusType;
                if (currentBusType == EBusType.Undefined)
                {
                    return null;
                }
                else
                {
                    return DifferentialPairs[currentBusType];
                }
            }
        }

        public MELROLORBusDefinition DefaultBus
        {
            get
            {
                if (MainModel.Instance.BusType == EBusType.Undefined)
                {
                    return null;
                }
                else
                {
                    // Every defined list starts with CK0, so this returns the CK0 definition for
                    // any of the five bus types; First() would throw on an empty list, which the
                    // constructor never stores.
                    return Busses[MainModel.Instance.BusType].First();
                }
            }
        }

        /// <summary>
        /// Gets a bus of the current bus type by its enum value. Returns null if the appropriate one is not found
        /// </summary>
        public MELROLORBusDefinition GetBusByEnum(EDDRBus bus)
        {
            if (MainModel.Instance.BusType == EBusType.Undefined)
            {
                return null;
            }
            else
            {
                // Linear scan in list order returning the first match; each list holds a given bus
                // at most once, so the order only affects how soon the match is found.
                foreach (MELROLORBusDefinition def in CurrentBusses)
                {
                    if (def.MELROLORBus == bus)
                    {
                        return def;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns 0 both for an Undefined bus type and for a bus the current type lacks, so 0 cannot
        /// tell those cases apart.
        /// </summary>
        public int GetBusWidth(EDDRBus bus)
        {
            if(MainModel.Instance.BusType == EBusType.Undefined)
            {
                return 0;
            }
            else
            {
                foreach(MELROLORBusDefinition busDef in CurrentBusses)
                {
                    if(busDef.MELROLORBus == bus)
                    {
                        // Example: under LPDDR2, GetBusWidth(EDDRBus.DQ) finds the 32-wide entry
                        // and returns 32; under MELROLOR3 the same call returns 64.
                        return busDef.MaxWidth;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets a bus of the current bus type by its string value. It may be either the enum.ToString() or GetDescription() result 
        /// for the relevent bus. Returns null if the appropriate one is not found
        /// </summary>
        public MELROLORBusDefinition GetBusFromName(string melrolorBusName)
        {
            // Null here means the bus type is Undefined.
            if (CurrentBusses == null)
                return null;

            foreach (MELROLORBusDefinition def in CurrentBusses)
            {
                // For each definition the enum name is tried before the description, and both
                // comparisons use string ==, which is ordinal and case-sensitive; for example
                // "DQSNot" matches the DQSNot entry by name.
                if(def.MELROLORBus.ToString() == melrolorBusName)
                    return def;
                else if(def.MELROLORBus.GetDescription() == melrolorBusName)
                    return def;

            }
            return null;
        }

        /// <summary>
        /// Returns true only when both assignments exist, share one SignalIndex, and their buses
        /// form a pair of the current type with posSignal on the key side. Example under LPDDR3:
        /// DQS index 2 with DQSNot index 2 is true; DQS 2 with DQSNot 3 fails the index check, and
        /// DQSNot 2 passed as posSignal with DQS 2 is false because DQSNot is never a key.
        /// </summary>
        public bool IsDifferentialPair(MELROLORSignalAssignment posSignal, MELROLORSignalAssignment negSignal)
        {
            if (posSignal == null || negSignal == null)
            {
                return false;
            }
            if (posSignal.SignalIndex != negSignal.SignalIndex)
            {
                return false;
            }
            // CurrentDifferentialPairs is null for an Undefined bus type, which has no pairs.
            if (CurrentDifferentialPairs == null)
                return false;
            // Scans every pair rather than indexing by key; the result equals a key lookup because
            // each positive bus appears once as a key.
            foreach (KeyValuePair<EDDRBus, EDDRBus> kvp in CurrentDifferentialPairs)
            {
                EDDRBus pos = kvp.Key;
                EDDRBus neg = kvp.Value;
                if(posSignal.Bus.MELROLORBus == pos)
                {
                    if(negSignal.Bus.MELROLORBus == neg)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks an assignment against whatever bus type is current, for instance after the type
        /// changes: the bus must exist in the current list and the index must be below that bus's
        /// width.
        /// </summary>
        public bool IsMELROLORSignalAssignmentValidForCurrentBusType(MELROLORSignalAssignment signal)
        {
            // A null assignment counts as valid here, while a bus absent from the current type's
            // list, or an Undefined bus type, does not pass.
            if(signal == null)
                return true;

            // CurrentBusses is null when the bus type is Undefined, which has no valid signal.
            if (CurrentBusses == null)
                return false;
            foreach(MELROLORBusDefinition melrolorBusDef in CurrentBusses)
            {
                if(melrolorBusDef.MELROLORBus == signal.Bus.MELROLORBus)
                {
                    // MaxWidth is an exclusive bound: under MELROLOR3, DQ index 63 passes and 64
                    // fails; under LPDDR2 the DQ limit drops to 32, so an index of 40 that passed
                    // before becomes invalid.
                    if(signal.SignalIndex < melrolorBusDef.MaxWidth)
                        return true;
                    else
                        return false;
                }
            }
            // Reached when the assignment's bus is not part of the current type, for example RAS
            // once the type is MELROLOR4LT2500.
            return false;
        }
    }
}
