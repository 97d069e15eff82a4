/*
 * Reads a list of slave variables as a run of numbered transactions: an optional password write at
 * number 0, then one read per subgroup. SubGroupReadTask builds those subgroups from the list
 * once, in the constructor. WriteCommandToSndBuf fills the send buffer for the current number.
 * ProcessAnswer loads the reply, counts failures and moves the number on, or sets it to -1 to end
 * the task. Results and messages set on the task are passed down to every subgroup.
 */
namespace GALDELIX.DataIO
{
	using System;
	using System.Collections.Generic;

	internal class HPTask_ReadListOfVariables : HighPriorityTask
	{
		#region private members

		/// <summary>
		/// One entry per read transaction: transaction n (counting from 1) reads entry n-1.
		/// </summary>
		private IList<SubGroupReadTask> m_SubGroups_ReadTasks;

		/// <summary>
		/// Needed for password writing capability.
		/// </summary>
		/// 
		private string m_PasswordStr;
		/// <summary>
		/// Transaction 0 writes m_PasswordStr into this variable; when either of the two is null,
		/// the password step is skipped.
		/// </summary>
		private ASlaveVariable m_PwdVar;


		#endregion // private members

		#region public members

		/// <summary>
		/// When GroupOfVariablesRef is non-null, this holds that group's VariablesList; otherwise
		/// it holds the list given to the constructor.
		/// </summary>
		public IList<ASlaveVariable> SlaveVariablesList;
		public GroupOfVariables GroupOfVariablesRef;

		#endregion // public members

		#region HighPriorityTask overrides

		/// <summary>
		/// Stores the result and passes it to the variables of every subgroup, with null as the
		/// text.
		/// </summary>
		internal override TransactionResult LastTransactionResult
		{
			set
			{
				m_LastTransactionResult = value;
				if (m_SubGroups_ReadTasks != null)
				{
					for (int i = 0; i < m_SubGroups_ReadTasks.Count; i++)
					{
						m_SubGroups_ReadTasks[i].SetTransactionResultForVariables(value, null);
					}
				}
			}
		}
		/// <summary>
		/// Passes the text together with the result already stored. Setting LastTransactionResult
		/// first therefore gives each subgroup a matching pair; setting it afterwards resends the
		/// result with null text.
		/// </summary>
		internal override string LastTrResultTxt
		{
			set
			{
				m_LastTrResultTxt = value;
				if (m_SubGroups_ReadTasks != null)
				{
					for (int i = 0; i < m_SubGroups_ReadTasks.Count; i++)
					{
						m_SubGroups_ReadTasks[i].SetTransactionResultForVariables(m_LastTransactionResult, value);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the password pair; it is used the next time transaction 0 is built.
		/// </summary>
		public void SetPassword(ASlaveVariable pwdVar, string passwordStr)
		{
			m_PasswordStr = passwordStr;
			m_PwdVar = pwdVar;
		}

		/// <summary>
		/// True when no subgroup reports AllVarsIsDone as false, so an empty subgroup list also
		/// yields true.
		/// </summary>
		public bool AllVariablesIsReaded
		{
			get 
			{
				int cnt = 0;
				for (int i = 0; i < this.m_SubGroups_ReadTasks.Count; i++)
				{
					if (!m_SubGroups_ReadTasks[i].AllVarsIsDone) cnt++;
				}
				return cnt == 0;
			}
		}
		#endregion // HighPriorityTask overrides

		#region Constructors....



		/// <summary>
		/// grpVars wins over newVarsAndValues when both are given, and the subgroups are split from
		/// whichever list is chosen.
		/// </summary>
		protected HPTask_ReadListOfVariables(SlaveDevice_v3 slaveRef
			, ASlaveVariable pwdVar
			, string passwordStr
			, GroupOfVariables grpVars
			, IList<ASlaveVariable> newVarsAndValues
			, TransactionBeginEventDLG trBeginCallback
			, TransactionDoneEventDLG trDoneCallback
			, object tag)
			: base(slaveRef, tag, trBeginCallback, trDoneCallback, null)
		{
			GroupOfVariablesRef = grpVars;
			SlaveVariablesList = (grpVars != null) ? grpVars.VariablesList : newVarsAndValues;

			m_PasswordStr = passwordStr;
			m_PwdVar = pwdVar;
			m_SubGroups_ReadTasks = SubGroupReadTask.GetSubgroupsFromListOfVariables(slaveRef, SlaveVariablesList);
		}
		public HPTask_ReadListOfVariables(SlaveDevice_v3 slaveRef
			, ASlaveVariable pwdVar
			, string passwordStr
			, GroupOfVariables grpVars
			, TransactionBeginEventDLG trBeginCallback
			, TransactionDoneEventDLG trDoneCallback
			, object tag)
			: this(slaveRef, pwdVar, passwordStr, grpVars, null, trBeginCallback, trDoneCallback, tag)
		{ }

		public HPTask_ReadListOfVariables(SlaveDevice_v3 slaveRef,
			ASlaveVariable pwdVar,
			string passwordStr,
			IList<ASlaveVariable> varsToRead,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag
			)
			: this(slaveRef, pwdVar, passwordStr, null, varsToRead, trBeginCallback, trDoneCallback, tag)
		{ }


		public HPTask_ReadListOfVariables(SlaveDevice_v3 slaveRef,
			IList<ASlaveVariable> varsToRead,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag = null
			)
			:this(slaveRef, null, null, null, varsToRead, trBeginCallback, trDoneCallback, tag)
		{}
		#endregion // Constructors....




		/// <summary>
		/// One transaction per subgroup, plus one when m_PwdVar is set; for example, 3 subgroups
		/// with a password give 4.
		/// </summary>
		internal override int? MaxTransactionsCount
		{
			get
			{
				return (m_SubGroups_ReadTasks != null) ? m_SubGroups_ReadTasks.Count + ((m_PwdVar == null) ? 0 : 1) : 0;
			}
		}
		/// <summary>
		/// Returns the number of bytes put into sndBuf, or -1 when nothing was built, either
		/// because the number is out of range or because the subgroup request failed.
		/// </summary>
		public override int WriteCommandToSndBuf(long globalTickMS, ref int trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
		{
			trDescr = null;
			_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
			int wrtNb = 0;
			_FirstAnswerBlockSize = 0;

			// A negative number restarts at 0. Without a complete password pair, 0 becomes 1, and
			// this is written back through ref, so the caller's number also moves past the
			// password step.
			if (trNumber < 0) trNumber = 0;
			if (m_PasswordStr == null || m_PwdVar == null) 
				if (trNumber == 0) trNumber++;


			if (trNumber == 0)
			{
				wrtNb = TaskSource.MakeADU_WriteVariable(m_PwdVar, m_PasswordStr, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
				trDescr = "Запись пароля...";
			}
			else if (m_SubGroups_ReadTasks != null && trNumber <= (m_SubGroups_ReadTasks.Count))
			{
				// For example, with 3 subgroups, transaction 2 builds the request for entry 1.
				if (!TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref wrtNb, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_SubGroups_ReadTasks[trNumber - 1]))
					wrtNb = 0;
				else
					trDescr = String.Format("Чтение подгруппы {0} из {1}" , trNumber, m_SubGroups_ReadTasks.Count);
			}

			if (wrtNb == 0) wrtNb = -1;

			return wrtNb;
		}

		/// <summary>
		/// Loads the reply for transaction newTrNumber, then sets newTrNumber to the next number,
		/// or to -1 to end the task.
		/// </summary>
		public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
		{
			TransactionResult trRez = TransactionResult.Undefined;
			// NoAnswer stands only when no branch below replaces it, for example for an
			// out-of-range number.
			if (receivedBytes == 0 && sendedBytes != 0) trRez = TransactionResult.NoAnswer;

			if (newTrNumber == 0)
			{
				trRez = TaskSource.LoadDataFromBuf_TSAFE(m_PwdVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
				// A protocol exception on the password write ends the task at once.
				if (trRez == TransactionResult.ProtocolException) newTrNumber = -1;
			}
			else if (m_SubGroups_ReadTasks != null && newTrNumber <= (m_SubGroups_ReadTasks.Count))
			{
				trRez = TaskSource.LoadDataFromBuf_TSAFE(m_SubGroups_ReadTasks[newTrNumber - 1], globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
			}
			else
			{
				newTrNumber = -1;
			}

			if (trRez == TransactionResult.Done)
			{
				// сбросим колличество попыток в случае успешной трназакции
				m_retryCnt = 0;
				// The last subgroup ends the task: with 3 subgroups, Done on 3 sets -1, while Done
				// on 2 moves to 3.
				if (m_SubGroups_ReadTasks == null || newTrNumber == m_SubGroups_ReadTasks.Count)
				{
					newTrNumber = -1;
				}
				else
					newTrNumber++;// setting next transaction
			}
			// определим колличество попыток
			else if (trRez != TransactionResult.Undefined)
			{
				// Any other definite result is a failed attempt. The number stays the same, so
				// that transaction is built again, and a second failure in a row ends the task.
				// Undefined is not counted.
				m_retryCnt++;

				if (m_retryCnt >= 2)
				{
					newTrNumber = -1;
				}
			}

			return trRez;
		}
	}
}
