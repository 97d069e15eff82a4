/*
 * Writes a list of variable/value pairs as numbered transactions: an optional password write at
 * number 0, then one write per SubGroupWriteTask. Those subgroup tasks are built from the pairs in
 * the constructor. WriteCommandToSndBuf fills the send buffer for the current number.
 * ProcessAnswer loads the reply, counts failures and moves the number on, or sets -1 to stop.
 * AllVariablesIsWrited judges completion from the IsWrited flag of each original variable.
 */
namespace GALDELIX.DataIO
{
	using System;
	using System.Collections.Generic;

	internal class HPTask_WriteVariablesList : HighPriorityTask
	{
		#region private members

		/// <summary>
		/// Transaction n (counting from 1) writes entry n-1.
		/// </summary>
		private IList<SubGroupWriteTask> m_SubGroupWriteTasks;
		#endregion // private members

		#region public members

		/// <summary>
		/// Variables and values
		/// </summary>
		/// 
		public IList<KeyValuePair<ASlaveVariable, object>> ToWriteVarsAndValues_Origin;
		/// <summary>
		/// Filled by the subgroup builder as an out value; ToWriteVarsAndValues_Origin keeps the
		/// list the caller passed in.
		/// </summary>
		public IList<KeyValuePair<ASlaveVariable, object>> ToWriteVarsAndValues_Processed;

		/// <summary>
		/// Needed for password writing capability.
		/// </summary>
		/// 
		private string m_PasswordStr;
		/// <summary>
		/// Transaction 0 writes m_PasswordStr into this variable; when either of the two is null,
		/// that step is skipped.
		/// </summary>
		private ASlaveVariable m_PwdVar;
		public void SetPassword(ASlaveVariable pwdVar, string passwordStr)
		{
			m_PasswordStr = passwordStr;
			m_PwdVar = pwdVar;
		}

		/// <summary>
		/// True when every key in the original list has IsWrited set, so an empty list also yields
		/// true.
		/// </summary>
		public bool AllVariablesIsWrited
		{
			get
			{
				int cnt = 0;
				for (int i = 0; i < this.ToWriteVarsAndValues_Origin.Count; i++)
				{
					if (!ToWriteVarsAndValues_Origin[i].Key.IsWrited) cnt++;
				}
				return cnt == 0;
			}
		}
		#endregion // public members


		/// <summary>
		/// userWaitAnswerMS, when given, replaces the write timeout for subgroup transactions only,
		/// not for the password.
		/// </summary>
		public HPTask_WriteVariablesList(SlaveDevice_v3 slaveRef,
			ASlaveVariable pwdVar,
			string passwordStr,
			IList<KeyValuePair<ASlaveVariable, object>> newVarsAndValues,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag = null,
			int? userWaitAnswerMS = null)
			:base(slaveRef, tag, trBeginCallback, trDoneCallback, userWaitAnswerMS)
		{
			ToWriteVarsAndValues_Origin = newVarsAndValues;

			m_PasswordStr = passwordStr;
			m_PwdVar = pwdVar;

			m_SubGroupWriteTasks = SubGroupWriteTask.GetSubgroupsFromListOfVariables(slaveRef, newVarsAndValues, out ToWriteVarsAndValues_Processed);
		}
		public HPTask_WriteVariablesList(SlaveDevice_v3 slaveRef,
			IList<KeyValuePair<ASlaveVariable, object>> newVarsAndValues,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag = null, int? userWaitAnswerMS = null)
			:this(slaveRef, null, null, newVarsAndValues, trBeginCallback, trDoneCallback, tag, userWaitAnswerMS)
		{}


		/// <summary>
		/// Always counts a password slot, even when no password is set: 2 subgroups give 3.
		/// </summary>
		internal override int? MaxTransactionsCount
		{
			get
			{
				return (m_SubGroupWriteTasks != null) ? m_SubGroupWriteTasks.Count + 1 : 0;
			}
		}
		public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
		{
			// Works on a local copy, so the password skip below never reaches the caller, and
			// ProcessAnswer has to repeat it.
			int trNb = _trNumber;
			trDescr = null;
			_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
			int wrtNb = 0;
			_FirstAnswerBlockSize = 0;

			if (trNb < 0) trNb = 0;
			if (m_PasswordStr == null || m_PwdVar == null)
				if (trNb == 0) trNb++;

			if (trNb == 0)
			{
				wrtNb = TaskSource.MakeADU_WriteVariable(m_PwdVar, m_PasswordStr, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
				trDescr = "Запись пароля...";
			}
			else if (m_SubGroupWriteTasks != null && trNb <= (m_SubGroupWriteTasks.Count))
			{
				wrtNb = TaskSource.MakeADU_WriteSubGroup(m_SubGroupWriteTasks[trNb - 1], sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
				trDescr = String.Format("Запись подгруппы {0} из {1}", trNb, m_SubGroupWriteTasks.Count);
				// Overrides whatever timeout MakeADU_WriteSubGroup set: UserWaitAnswerMS when
				// given, otherwise the standard write timeout.
				_MaxWaitAnswer_MS = (UserWaitAnswerMS != null) ? UserWaitAnswerMS.Value : TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
			}

			// Nothing built, such as a number past the last subgroup, is reported as -1.
			if (wrtNb == 0) wrtNb = -1;

			return wrtNb;
		}

		public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
		{
			TransactionResult trRez = TransactionResult.Undefined;
			if (receivedBytes == 0 && sendedBytes != 0) trRez = TransactionResult.NoAnswer;



			// Mirrors the skip in WriteCommandToSndBuf, so without a password, number 0 maps to
			// the first subgroup.
			if (m_PasswordStr == null || m_PwdVar == null)
				if (newTrNumber == 0) newTrNumber++;

			if (newTrNumber == 0)
			{
				trRez = TaskSource.LoadDataFromBuf_TSAFE(m_PwdVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
				if (trRez == TransactionResult.ProtocolException) newTrNumber = -1;
			}
			else if (m_SubGroupWriteTasks != null && newTrNumber <= (m_SubGroupWriteTasks.Count))
			{
				trRez = TaskSource.LoadDataFromBuf_TSAFE(m_SubGroupWriteTasks[newTrNumber - 1], globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
			}
			else
			{
				newTrNumber = -1;
			}


			if (trRez == TransactionResult.Done)
			{
				// сбросим колличество попыток в случае успешной трназакции
				m_retryCnt = 0;
				// Done on the last subgroup ends the task: with 2 subgroups, Done on 2 sets -1,
				// while Done on 1 moves to 2.
				if (m_SubGroupWriteTasks == null || newTrNumber == m_SubGroupWriteTasks.Count)
				{
					newTrNumber = -1;
				}
				else
					newTrNumber++;// setting next transaction
			}
			// определим колличество попыток
			else if (trRez != TransactionResult.Undefined)
			{
				// Any other definite result keeps the number for another attempt; a second failure
				// in a row ends the task, and a Done in between resets the count.
				m_retryCnt++;

				if (m_retryCnt >= 2)
				{
					newTrNumber = -1;
				}
			}


			return trRez;
		}

		public int aduIsMaked { get; set; }

	}
}
