/*
 * Abstract base for a high-priority task that reads one archive record of a given type and channel
 * from a slave device, located by requested date-time or optionally by record number. One
 * constructor can link the task to a previous read task and a first-read flag. Read results go
 * into the public record time, number, variable group and variable list fields. Setting the
 * transaction result or its text also copies it onto that group and each variable.
 */
using System;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
	[Obsolete("Разрабатывается альтернативный алгоритм")]
	internal abstract class HPTask_ReadSingleArchRecord_Generic : HighPriorityTask
	{

		public readonly ArchiveTypeEnum ArchRecordType;

		public readonly uint ChannelNum;
		public readonly DateTime RequestedRecordDateTime;
		/// <summary>
		/// The second constructor leaves this true, RequestedRecordNumber null and
		/// PrevReadArchRecordTask null.
		/// </summary>
		public readonly bool IsFirstRead = true;
		public readonly uint? RequestedRecordNumber = null;
		protected readonly HPTask_ReadSingleArchRecord_Generic PrevReadArchRecordTask;

		

		public DateTime ReadedRecordDateTime;
		public uint ReadedRecordNumber;
		public GroupOfVariables SingleRecGroupOfVariables;
		public List<ASlaveVariable> SingleRecVariables;

		protected IList<SubGroupReadTask> SubGroupReadTaskList;

		public HPTask_ReadSingleArchRecord_Generic(SlaveDevice_v3 src, bool _IsFirstRead, HPTask_ReadSingleArchRecord_Generic _PrevReadArchRecordTask,
			ArchiveTypeEnum _ArchRecordType, uint channelNum,
			DateTime _RequestedRecordDateTime, uint? recNumber,
			TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
			: base(src, tag, trBeginCallback, trDoneCallback)
		{
			IsFirstRead = _IsFirstRead;
			PrevReadArchRecordTask = _PrevReadArchRecordTask;
			ArchRecordType = _ArchRecordType;

			ChannelNum = channelNum;
			RequestedRecordDateTime = _RequestedRecordDateTime;
			RequestedRecordNumber = recNumber;

		}

		public HPTask_ReadSingleArchRecord_Generic(SlaveDevice_v3 src, ArchiveTypeEnum _ArchRecordType, uint? channelNum, DateTime _RequestedRecordDateTime,
			TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, int? userWaitAnswerTime_MS, object tag)
			: base(src, tag, trBeginCallback, trDoneCallback, userWaitAnswerTime_MS)
		{
			ArchRecordType = _ArchRecordType;
			// A null channel becomes channel 0.
			ChannelNum = channelNum ?? 0;
			RequestedRecordDateTime = _RequestedRecordDateTime;
		}

		internal override TransactionResult LastTransactionResult
		{
			set
			{
				m_LastTransactionResult = value;
				// The group and the list are checked separately, since either may still be null
				// when no record has been read.
				if (SingleRecGroupOfVariables != null)
				{
					//Вообще-то не совсем корректно
					SingleRecGroupOfVariables.LastTransactionResult = value;
				}
				if (SingleRecVariables != null)
				{
					// Every variable gets the same result. An empty list changes nothing.
					for (int i = 0; i < SingleRecVariables.Count; i++)
					{
						SingleRecVariables[i].LastTransactionResult = value;
					}
				}
			}
		}
		internal override string LastTrResultTxt
		{
			set
			{
				// The task keeps the text as given, but the group and variables receive it through
				// their protocol-exception text property.
				m_LastTrResultTxt = value;
				if (SingleRecGroupOfVariables != null)
				{
					//Вообще-то не совсем корректно
					SingleRecGroupOfVariables.LastTrResultTxt_IfProtoException = value;
				}
				if (SingleRecVariables != null)
				{
					for (int i = 0; i < SingleRecVariables.Count; i++)
					{
						SingleRecVariables[i].LastTrResultTxt_IfProtoException = value;
					}
				}
			}
		}
	}
}
