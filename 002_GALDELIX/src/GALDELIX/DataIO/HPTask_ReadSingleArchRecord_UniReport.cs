/*
 * Defines a high-priority task that reads one hourly, daily or monthly archive record for a
 * channel at a requested time. Tasks can be chained through a previous task, and the first task in
 * a chain has none. When the task's transaction result or result text is set, the value is also
 * copied to each variable in SingleRecVariables if that list exists, so per-variable status
 * follows the task's status. After a read, RecordTimeStampIsOK compares the read timestamp with
 * the requested one at the archive's granularity.
 */
using System;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
    #region HPTask_ReadArchRecord
    internal abstract class HPTask_ReadSingleArchRecord_UniReport : HighPriorityTask
    {
        public readonly ArchiveTypeEnum ArchRecordType;
        public readonly UInt32 ChannelNum;
        public readonly DateTime RequestedRecordDateTime;
        /// <summary>
        /// Link to the preceding task in a chain; null marks the first record, which IsFirstRecord
        /// reports.
        /// </summary>
        protected readonly HPTask_ReadSingleArchRecord_UniReport PrevReadRecordTask;


        /// <summary>
        /// MinValue means no record time has been read yet, and while it is MinValue
        /// RecordTimeStampIsOK returns null.
        /// </summary>
        public DateTime  ReadedRecordDateTime                           = DateTime.MinValue;
        public IList<ASlaveVariable> SingleRecVariables                 = null;
        protected IList<SubGroupReadTask> SubGroupReadTaskList          = null;


        public bool IsFirstRecord                                       { get { return (PrevReadRecordTask == null); } }

        internal override TransactionResult LastTransactionResult
        {
            set
            {
                // The task keeps its own copy before propagating, so the result is stored even
                // when no variables are attached.
                m_LastTransactionResult = value;
                if (SingleRecVariables != null)
                    for (int i = 0; i < SingleRecVariables.Count; i++)
                        SingleRecVariables[i].LastTransactionResult = value;
            }
        }
        internal override String LastTrResultTxt
        {
            set
            {
                m_LastTrResultTxt = value;
                if (SingleRecVariables != null)
                    for (int i = 0; i < SingleRecVariables.Count; i++)
                        SingleRecVariables[i].LastTrResultTxt_IfProtoException = value;
            }
        }

        protected HPTask_ReadSingleArchRecord_UniReport(SlaveDevice_v3 src, 
                                                        HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask,
                                                        ArchiveTypeEnum _ArchRecordType, 
                                                        UInt32 channelNum, 
                                                        DateTime _RequestedRecordDateTime, 
                                                        TransactionBeginEventDLG trBeginCallback, 
                                                        TransactionDoneEventDLG trDoneCallback,
                                                        int? userWaitAnswerTime_MS = null, 
                                                        object tag = null)
            : base(src, tag, trBeginCallback, trDoneCallback, userWaitAnswerTime_MS)
        {
            PrevReadRecordTask = _PrevReadArchRecordTask;
            ArchRecordType = _ArchRecordType;
            ChannelNum = channelNum;
            RequestedRecordDateTime = _RequestedRecordDateTime;
        }


        public bool? RecordTimeStampIsOK
        {
            get
            {
                bool? ret = null;
                // Gives null when either time is still MinValue or when the archive type is not
                // Hour, Day or Month.
                if (RequestedRecordDateTime != DateTime.MinValue && ReadedRecordDateTime != DateTime.MinValue)
                    switch (ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour:
                            // Both the date and the hour must match. For example, 14:00 requested
                            // and 14:45 read on the same day give true, but 15:00 read gives
                            // false.
                            ret = (RequestedRecordDateTime.Date == ReadedRecordDateTime.Date) &&
                                  (RequestedRecordDateTime.Hour == ReadedRecordDateTime.Hour);
                            break;
                        case ArchiveTypeEnum.Day:
                            // The time of day is ignored, so any record stamped on the requested
                            // date counts as matching.
                            ret = RequestedRecordDateTime.Date == ReadedRecordDateTime.Date;
                            break;
                        case ArchiveTypeEnum.Month:
                            // The day is ignored, but the year must match too, so month 3 of one
                            // year does not match month 3 of the next year.
                            ret = (RequestedRecordDateTime.Year == ReadedRecordDateTime.Year) &&
                                  (RequestedRecordDateTime.Month == ReadedRecordDateTime.Month);
                            break;
                    }
                return ret;
            }
        }
    }
    #endregion HPTask_ReadArchRecord
}
