/*
 * Models one pod as 18 bit slots and turns them into channel label strings; each slot is either
 * null or a bit definition tied to a signal assignment. Slots are filled through SetBit. Labels
 * read PodNum, so it must be set before they are built. They also read RequiresTwoCopies, which
 * asks MainModel how many connections each assigned signal has, so the same pod can give different
 * labels as that model changes. The copy constructor gives the new pod its own bit objects, so the
 * copy can be edited without touching the source.
 */
using System;
using System.Collections.Generic;

namespace VeldaTro
{
    public class LAPodDefinition
    {
        /// <summary>
        /// Fixed slot count used for the Bit array and every loop over it, so bit numbers run from
        /// 0 to 17.
        /// </summary>
        public const int NumBitsPerPod = 18;

        public LAPodDefinition(string footprintName, string footprintTypeName, int footprintNumPossiblePodConnections, int footprintPodIndex)
        {
            // -1 means no pod number yet; labels print PodNum plus one, so a pod left unset would
            // show as pod 0.
            this.PodNum = -1;
            this.FootprintName = footprintName;
            this.FootprintTypeName = footprintTypeName;
            this.FootprintNumPossiblePodConnections = footprintNumPossiblePodConnections;
            this.FootprintPodIndex = footprintPodIndex;
            this.IsOtherPodInDualSamplePair = false;

            // Every slot starts null, meaning no signal on that bit; AssignedBits and the
            // empty-bit search use null to tell free slots apart.
            this.Bit = new LABitDefinition[NumBitsPerPod];
            for (int bitNum = 0; bitNum < NumBitsPerPod; bitNum++)
            {
                this.Bit[bitNum] = null;
            }
        }

        public LAPodDefinition(LAPodDefinition podDefToCopy)
        {
            this.Copy(podDefToCopy);
        }

        public string FootprintName { get; private set; }
        public string FootprintTypeName { get; private set; }
        public int FootprintNumPossiblePodConnections { get; private set; }
        public int FootprintPodIndex { get; private set; }
        public bool IsOtherPodInDualSamplePair { get; set; }

        public int PodNum { get; set; }

        public LABitDefinition[] Bit { get; private set; }

        public List<LABitDefinition> AssignedBits
        {
            get
            {
                // A new list is built on each read, holding the non-null slots in bit order, so
                // editing it does not change Bit.
                List<LABitDefinition> assignedBits = new List<LABitDefinition>();
                foreach (LABitDefinition bit in this.Bit)
                {
                    if (bit != null)
                    {
                        assignedBits.Add(bit);
                    }
                }
                return assignedBits;
            }
        }

        public bool RequiresTwoCopies
        {
            get
            {
                foreach (LABitDefinition assignedBit in this.AssignedBits)
                {
                    // True as soon as one bit's bus needs two copies and the model reports exactly
                    // one connection to that signal; zero, or two or more, connections do not
                    // count. It is recomputed on every read.
                    if (assignedBit.Signal.Bus.RequiresTwoCopies && 
                        MainModel.Instance.GetNumberOfConnectionsToSignal(assignedBit.Signal) == 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool AnyBitsAssigned()
        {
            // Returns on the first element, so true means at least one slot is non-null.
            foreach (LABitDefinition laBit in this.AssignedBits)
            {
                return true;
            }
            return false;
        }

        public void SetBit(int bitNum, MELROLORSignalAssignment signalAssignment)
        {
            // Replaces whatever the slot held; a bitNum outside 0 to 17 throws
            // IndexOutOfRangeException.
            LABitDefinition bitAssignment = new LABitDefinition(bitNum, signalAssignment);
            this.Bit[bitNum] = bitAssignment;
        }

        public LABitDefinition FindMELROLORSignalAssignment(MELROLORSignalAssignment signalAssignment)
        {
            // Returns the first match in bit order, compared with Equals, or null when no assigned
            // bit carries that signal.
            foreach (LABitDefinition bit in this.AssignedBits)
            {
                if (bit.Signal.Equals(signalAssignment))
                {
                    return bit;
                }
            }
            return null;
        }

        public int GetNumLAPodsNeeded()
        {
            if (this.RequiresTwoCopies)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        public String GetAssignedChannelString(int bitNum)
        {
            // Read once, since each read loops over the bits and queries the model. Example:
            // PodNum 2, bit 5, two copies needed: this pod gives "Pod 3S[5]", the other pod of the
            // pair gives "Pod 3M[5]", and without two copies the result is "Pod 3[5]".
            bool requiresTwoCopies = this.RequiresTwoCopies;

            // The clock bit uses the Clks form instead, e.g. "Clks[C3S]" for the same pod.
            if (bitNum == LABitDefinition.ClockBit)
            {  // Clock
                if (requiresTwoCopies)
                {
                    if (IsOtherPodInDualSamplePair)
                    {
                        return "Clks[C" + (this.PodNum + 1) + "M]";
                    } 
                    else 
                    {
                        return "Clks[C" + (this.PodNum + 1) + "S]";
                    }
                }
                else
                {
                    return "Clks[C" + (this.PodNum + 1) + "]";
                }
            } 
            else 
            {
                if (requiresTwoCopies)
                {
                    if (IsOtherPodInDualSamplePair)
                    {
                        return "Pod " + (this.PodNum + 1) + "M[" + bitNum + "]";
                    } 
                    else 
                    {
                        return "Pod " + (this.PodNum + 1) + "S[" + bitNum + "]";
                    }
                }
                else
                {
                    return "Pod " + (this.PodNum + 1) + "[" + bitNum + "]";
                }
            }
        }

        public String GetAssignedChannelStringForEmptyBit(int startingBit, out int foundBitNum)
        {
            // Scans from startingBit up to, but not including, NumBitsPerPod-1, so the last slot
            // is not scanned; with no empty slot in range, foundBitNum is -1 and the result is
            // null.
            for (int bitNum = startingBit; bitNum < LAPodDefinition.NumBitsPerPod-1; bitNum++)
            {
                if (this.Bit[bitNum] == null)
                {
                    foundBitNum = bitNum;
                    return GetAssignedChannelString(bitNum);
                }
            }
            foundBitNum = -1;
            return null;
        }

        public string GetClockBitThreshold()
        {
            // The result is HSTL unless both clock slots are filled and the signal manager reports
            // their signals as a differential pair.
            if (this.Bit[LABitDefinition.ClockBit] == null || this.Bit[LABitDefinition.ClockNotBit] == null)
            {
                return "HSTL";
            }

            if (MELROLORSignalMgr.Instance.IsDifferentialPair(this.Bit[LABitDefinition.ClockBit].Signal, this.Bit[LABitDefinition.ClockNotBit].Signal))
            {
                return "Differential";
            }
            return "HSTL";
        }

        private void Copy(LAPodDefinition podDefToCopy)
        {
            this.FootprintName = podDefToCopy.FootprintName;
            this.FootprintTypeName = podDefToCopy.FootprintTypeName;
            this.FootprintNumPossiblePodConnections = podDefToCopy.FootprintNumPossiblePodConnections;
            this.FootprintPodIndex = podDefToCopy.FootprintPodIndex;
            this.IsOtherPodInDualSamplePair = podDefToCopy.IsOtherPodInDualSamplePair;
            this.PodNum = podDefToCopy.PodNum;

            // A fresh array filled with copied bit objects, so later SetBit calls on either pod
            // leave the other unchanged.
            this.Bit = new LABitDefinition[NumBitsPerPod];
            for (int bitNum = 0; bitNum < LAPodDefinition.NumBitsPerPod; bitNum++)
            {
                if (podDefToCopy.Bit[bitNum] != null)
                {
                    this.Bit[bitNum] = new LABitDefinition(podDefToCopy.Bit[bitNum]);
                }
                else
                {
                    this.Bit[bitNum] = null;
                }
            }
        }
    }
}
