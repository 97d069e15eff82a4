using System;
using System.Collections.Generic;
using System.Linq;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// A run of consecutive cells of one segment that one transaction reads or writes, with the
    /// variables lying in it.
    /// </summary>
    internal abstract class SubGroupBaseTask
    {
        /// <summary>First linear address of the run.</summary>
        public readonly UInt32 FirstAddress;
        /// <summary>Linear address just past the run.</summary>
        public readonly UInt32 EndAddress;
        public List<ASlaveVariable> ListOfVariablesRef = new List<ASlaveVariable>();

        protected SubGroupBaseTask(UInt32 _FirstLinAddress, UInt32 _LastLinAddress)
        {
            FirstAddress = _FirstLinAddress;
            EndAddress = _LastLinAddress + 1;
        }
    }

    /// <summary>
    /// Read task of one run: the variables of a list are split into runs no longer than the
    /// device reads at once, with gaps of at most MaxDummyCellsToRead unused cells inside a run.
    /// </summary>
    internal class SubGroupReadTask : SubGroupBaseTask
    {
        public TransactionResult LastTransactionResult;

        public SubGroupReadTask(UInt32 _FirstLinAddress, UInt32 _LastLinAddress)
            : base(_FirstLinAddress, _LastLinAddress)
        {
        }

        /// <summary>Every variable of the run has been read.</summary>
        public bool AllVarsIsDone
        {
            get { return ListOfVariablesRef.TrueForAll(v => v.IsLoaded); }
        }

        public void SetTransactionResultForVariables(TransactionResult trResult, string protoExceptionTxt)
        {
            LastTransactionResult = trResult;
            foreach (ASlaveVariable v in ListOfVariablesRef)
            {
                v.LastTransactionResult = trResult;
                v.LastTrResultTxt_IfProtoException = protoExceptionTxt;
            }
        }

        public static IList<SubGroupReadTask> GetSubgroupsFromListOfVariables(SlaveDevice_v3 slaveRef, IList<ASlaveVariable> listOfVariables)
        {
            return GetSubgroupsFromListOfVariables(slaveRef, -1, listOfVariables);
        }

        /// <param name="maxGroupSize">Most cells in one run; below 1 the device's own limit for the segment</param>
        public static IList<SubGroupReadTask> GetSubgroupsFromListOfVariables(SlaveDevice_v3 src, int maxGroupSize, IList<ASlaveVariable> listOfVariables)
        {
            List<SubGroupReadTask> res = new List<SubGroupReadTask>();
            List<ASlaveVariable> run = null;
            UInt32 first = 0, end = 0;
            foreach (ASlaveVariable v in listOfVariables.Where(v => v.CanRead).OrderBy(v => v.LinearBeginAddress))
            {
                UInt32 vEnd = v.LinearLastAddress + 1;
                int maxCells = maxGroupSize > 0 ? maxGroupSize : src.MaxCellsToRead_OneTransaction(v.Segment);
                if (run != null && v.Segment == (ushort)(first >> 16)
                    && v.LinearBeginAddress <= end + (UInt32)src.MaxDummyCellsToRead
                    && Math.Max(vEnd, end) - first <= maxCells)
                {
                    end = Math.Max(vEnd, end);
                    run.Add(v);
                    continue;
                }
                if (run != null) res.Add(new SubGroupReadTask(first, end - 1) { ListOfVariablesRef = run });
                run = new List<ASlaveVariable> { v };
                first = v.LinearBeginAddress;
                end = vEnd;
            }
            if (run != null) res.Add(new SubGroupReadTask(first, end - 1) { ListOfVariablesRef = run });
            return res;
        }
    }
}
