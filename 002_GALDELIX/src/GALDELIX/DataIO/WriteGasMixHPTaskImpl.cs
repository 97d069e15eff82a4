/*
 * Writes a new gas composition to a device that implements IHasGasMix, in up to five numbered
 * steps: password (0), calculation method id (1), density (2), composition group (3) and its
 * second part (4). The constructor looks up the target variables from the new method id.
 * WriteCommandToSndBuf and ProcessAnswer skip steps whose value or variable is missing by the same
 * rules. ProcessAnswer loads each reply, builds a failed step again once, and moves on or ends the
 * sequence. TaskSource.m_DeviceBusy stays set from the first send until ProcessAnswer sets the
 * number to -1.
 */
namespace GALDELIX.DataIO
{
	internal class WriteGasMixHPTaskImpl : HighPriorityTask
	{
		public ASlaveVariable PasswordForWriteVar;
		public ASlaveVariable SelectedCalcIdRef;
		public ASlaveVariable DencityVar;
		public GroupOfVariables GasMixVars;
		public GroupOfVariables GasMixVarsSecond;
		private IHasGasMix m_IGasMix;
		private string m_PasswordStr;
		private string m_NewGasMixId;
		/// <summary>
		/// Component values boxed as objects for MakeADU_WriteGroupOfVariables; null when the
		/// caller gave no values.
		/// </summary>
		private object[] m_CmpsValues;
		private object[] m_CmpsValues_Second;
		private float? m_dencity = null;
		/// <summary>
		/// Timeout in milliseconds for the composition steps; the constructor always overwrites
		/// this default.
		/// </summary>
		private int m_WriteTimeoutMS = 1000;

		/// <summary>
		/// Passes the result to every involved variable and group that exists.
		/// </summary>
		internal override TransactionResult LastTransactionResult
		{
			set
			{
				m_LastTransactionResult = value;
				if (PasswordForWriteVar != null) PasswordForWriteVar.LastTransactionResult = value;
				if (SelectedCalcIdRef != null) SelectedCalcIdRef.LastTransactionResult = value;
				if (DencityVar != null) DencityVar.LastTransactionResult = value;
				if (GasMixVars != null) GasMixVars.LastTransactionResult = value;
				if (GasMixVarsSecond != null) GasMixVarsSecond.LastTransactionResult = value;
			}
		}
		/// <summary>
		/// Passes the text to every involved variable and group that exists.
		/// </summary>
		internal override string LastTrResultTxt
		{
			set
			{
				m_LastTrResultTxt = value;
				if (PasswordForWriteVar != null) PasswordForWriteVar.LastTrResultTxt_IfProtoException = value;
				if (SelectedCalcIdRef != null) SelectedCalcIdRef.LastTrResultTxt_IfProtoException = value;
				if (DencityVar != null) DencityVar.LastTrResultTxt_IfProtoException = value;
				if (GasMixVars != null) GasMixVars.LastTrResultTxt_IfProtoException = value;
				if (GasMixVarsSecond != null) GasMixVarsSecond.LastTrResultTxt_IfProtoException = value;
			}
		}


		/// <summary>
		/// slaveRef must implement IHasGasMix, because the cast result is used without a check. The
		/// density and both groups are looked up from newGasMixId, not from the device's current
		/// method.
		/// </summary>
		public WriteGasMixHPTaskImpl(SlaveDevice_v3 slaveRef, int writeTimeoutMS,
			string passwordStr,
			string newGasMixId,
			float? dencity,
			float[] cmpsValues,
			float[] cmpsValues_Second,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag = null)
			:base(slaveRef, tag, trBeginCallback, trDoneCallback, null)
		{
			m_WriteTimeoutMS = writeTimeoutMS;
			m_IGasMix = slaveRef as IHasGasMix;
			PasswordForWriteVar = m_IGasMix.PasswordVariableRef;
			m_PasswordStr = passwordStr;

			SelectedCalcIdRef = m_IGasMix.SelectedCalculatorIdVariableRef;
			DencityVar = m_IGasMix.GetDensityVar_ByCalcId(newGasMixId);
			GasMixVars = m_IGasMix.GetVariablesGrp_ByCalcId(newGasMixId, out GasMixVarsSecond);

			m_NewGasMixId = newGasMixId;
			m_dencity = dencity;

			// Each float is copied into a new object array, so later changes to the caller's
			// arrays do not reach the task.
			if (cmpsValues != null)
			{
				m_CmpsValues = new object[cmpsValues.Length];
				for (int i = 0; i < cmpsValues.Length; i++) m_CmpsValues[i] = cmpsValues[i];
			}
			if (cmpsValues_Second != null)
			{
				m_CmpsValues_Second = new object[cmpsValues_Second.Length];
				for (int i = 0; i < cmpsValues_Second.Length; i++) m_CmpsValues_Second[i] = cmpsValues_Second[i];
			}
		}

		internal override int? MaxTransactionsCount
		{
			get
			{
				// Fixed at five steps, even when some are skipped.
				return 5;
			}
		}


		public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
		{
			int trNb = _trNumber;
			// Set on every send; ProcessAnswer clears it when the task ends.
			TaskSource.m_DeviceBusy = true;

			trDescr = null;
			_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
			int wrtNb = 0;
			_FirstAnswerBlockSize = 0;

			// The skips chain in order: with no password, no method variable and no density, step
			// 0 becomes 3. They change only a local copy, so ProcessAnswer repeats them.
			if (trNb < 0) trNb = 0;
			if (m_PasswordStr == null || PasswordForWriteVar == null)
				if (trNb == 0) trNb++;
			if (SelectedCalcIdRef == null && trNb == 1) trNb++;
			if ((!m_dencity.HasValue || DencityVar == null) && trNb == 2) trNb++;

			switch (trNb)
			{
				case 0:
					wrtNb = TaskSource.MakeADU_WriteVariable(PasswordForWriteVar, m_PasswordStr, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = "Запись пароля...";
					break;
				case 1:
					wrtNb = TaskSource.MakeADU_WriteVariable(SelectedCalcIdRef, m_NewGasMixId, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = "Запись метода расчёта...";
					break;
				case 2:
					// Reached only when m_dencity has a value and DencityVar exists, because of
					// the skip above.
					wrtNb = TaskSource.MakeADU_WriteVariable(DencityVar, m_dencity.Value, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = "Запись плотности...";
					break;
				case 3:
					wrtNb = TaskSource.MakeADU_WriteGroupOfVariables(GasMixVars, m_CmpsValues, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					// The composition writes use the constructor's timeout instead of the one
					// MakeADU_WriteGroupOfVariables set.
					_MaxWaitAnswer_MS = m_WriteTimeoutMS;
					trDescr = "Запись состава газа...";
					break;
				case 4:
					wrtNb = TaskSource.MakeADU_WriteGroupOfVariables(GasMixVarsSecond, m_CmpsValues_Second, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					_MaxWaitAnswer_MS = m_WriteTimeoutMS;
					trDescr = "Запись второй части состава газа...";
					break;
			}

			// Returns the builder's result as it is; a number above 4 builds nothing and returns
			// 0.
			return wrtNb;
		}

		public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
		{
			TransactionResult trRez = TransactionResult.Undefined;
			if (receivedBytes == 0 && sendedBytes != 0) trRez = TransactionResult.NoAnswer;

			if (m_PasswordStr == null || PasswordForWriteVar == null)
				if (newTrNumber == 0) newTrNumber++;

			// The same chain of skips as in WriteCommandToSndBuf, so the reply is matched to the
			// step actually sent.
			if (SelectedCalcIdRef == null && newTrNumber == 1) newTrNumber++;
			if ((!m_dencity.HasValue || DencityVar == null) && newTrNumber == 2) newTrNumber = 3;

			switch (newTrNumber)
			{
				case 0:
					trRez = TaskSource.LoadDataFromBuf_TSAFE(PasswordForWriteVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					// A protocol exception on the password ends the task at once.
					if (trRez == TransactionResult.ProtocolException) newTrNumber = -1;
					break;
				case 1:
					trRez = TaskSource.LoadDataFromBuf_TSAFE(SelectedCalcIdRef, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				case 2:
					trRez = TaskSource.LoadDataFromBuf_TSAFE(DencityVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				case 3:
					// Steps 3 and 4 load only if their group exists; otherwise trRez keeps its
					// initial value.
					if (GasMixVars != null) trRez = TaskSource.LoadDataFromBuf_TSAFE(GasMixVars, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				case 4:
					if (GasMixVarsSecond != null) trRez = TaskSource.LoadDataFromBuf_TSAFE(GasMixVarsSecond, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				default:
					newTrNumber = -1;
					break;
			}


			// Example with every variable and value present: the steps run 0, 1, 2, 3, 4, then -1.
			// Without a second group the task ends after 3.
			if (trRez == TransactionResult.Done)
			{
				// сбросим колличество попыток в случае успешной трназакции
				m_retryCnt = 0;
				// Ends after the method when there is no density or composition variable, after
				// the density when there is no composition variable, after the first part when
				// no second exists, and always after part 4.
				if ((newTrNumber == 1 && DencityVar == null && GasMixVars == null)
					|| (newTrNumber == 2 && GasMixVars == null)
					|| (newTrNumber == 3 && GasMixVarsSecond == null))
					newTrNumber = -1;
				else if (newTrNumber == 4 || (newTrNumber == 3 && GasMixVarsSecond == null) || (newTrNumber == 1 && DencityVar == null && GasMixVars == null))
					newTrNumber = -1;
				else
					newTrNumber++;// setting next transaction
			}
			// определим колличество попыток
			else if (trRez != TransactionResult.Undefined)
			{
				// Any other definite result keeps the number, so the step is built again, and a
				// second failure in a row ends the task.
				m_retryCnt++;

				if (m_retryCnt >= 2)
				{
					newTrNumber = -1;
				}
			}

			// With no method, density or composition variable, nothing is left to write after the
			// password, so the task ends.
			if (SelectedCalcIdRef == null && DencityVar == null && GasMixVars == null && newTrNumber != -1) newTrNumber = -1;

			// Clears the busy flag set by WriteCommandToSndBuf.
			if (newTrNumber < 0) TaskSource.m_DeviceBusy = false;

			return trRez;
		}

		public int aduIsMaked { get; set; }
	}
}
