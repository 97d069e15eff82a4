/*
 * Reads a device's gas composition in up to four numbered steps: the selected calculation method
 * (0), the density for that method (1), the composition group (2) and its second part (3). The
 * slave must implement IHasGasMix, which maps a method id to those variables. The id comes either
 * from the constructor or from the method value read at step 0, after which the variables are
 * looked up. WriteCommandToSndBuf and ProcessAnswer apply the same skips for missing variables, so
 * both work on the same step. TaskSource.m_DeviceBusy is set on each send and cleared once the
 * task ends.
 */
namespace GALDELIX.DataIO
{
	internal class ReadGasMixHPTaskImpl : HighPriorityTask
	{
		/// <summary>
		/// Calculator Identifier
		/// </summary>
		public ASlaveVariable ReadedSelectedCalcIdRef;
		/// <summary>
		/// Null until looked up from a method id; if it is still null after the lookup, step 1 is
		/// skipped.
		/// </summary>
		public ASlaveVariable ReadedDencity;
		public GroupOfVariables GasMixVars;
		/// <summary>
		/// Filled through the out parameter of GetVariablesGrp_ByCalcId; when null, step 2 ends the
		/// task.
		/// </summary>
		public GroupOfVariables GasMixVarsSecond;
		private IHasGasMix m_IGasMix;
		/// <summary>
		/// When set, the method is not read; step 0 instead looks up the variables from this id,
		/// and numbering starts at 1.
		/// </summary>
		private string m_ReadGasMixById;

		/// <summary>
		/// Passes the result to each variable and group that has been resolved so far.
		/// </summary>
		internal override TransactionResult LastTransactionResult
		{
			set
			{
				m_LastTransactionResult = value;
				if (ReadedSelectedCalcIdRef != null)
					ReadedSelectedCalcIdRef.LastTransactionResult = value;
				if (ReadedDencity != null)
					ReadedDencity.LastTransactionResult = value;
				if (GasMixVars != null)
					GasMixVars.LastTransactionResult = value;
				if (GasMixVarsSecond != null)
					GasMixVarsSecond.LastTransactionResult = value;
			}
		}
		internal override string LastTrResultTxt
		{
			set
			{
				m_LastTrResultTxt = value;
				if (ReadedSelectedCalcIdRef != null)
					ReadedSelectedCalcIdRef.LastTrResultTxt_IfProtoException = value;
				if (ReadedDencity != null)
					ReadedDencity.LastTrResultTxt_IfProtoException = value;
				if (GasMixVars != null)
					GasMixVars.LastTrResultTxt_IfProtoException = value;
				if (GasMixVarsSecond != null)
					GasMixVarsSecond.LastTrResultTxt_IfProtoException = value;
			}
		}


		/// <summary>
		/// readGasMixById needs a slave that implements IHasGasMix, since m_IGasMix is used without
		/// a check at step 0.
		/// </summary>
		public ReadGasMixHPTaskImpl(SlaveDevice_v3 slaveRef,
			string readGasMixById,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag = null)
			: base(slaveRef, tag, trBeginCallback, trDoneCallback, null)
		{
			m_ReadGasMixById = readGasMixById;

			m_IGasMix = slaveRef as IHasGasMix;
			ReadedSelectedCalcIdRef = (m_IGasMix != null) ? m_IGasMix.SelectedCalculatorIdVariableRef : null;
		}


		internal override int? MaxTransactionsCount
		{
			// Fixed at four steps, however many are skipped.
			get { return 4;	}
		}

		public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
		{
			int trNb = _trNumber;
			// Set on every send; ProcessAnswer clears it once the number goes negative.
			TaskSource.m_DeviceBusy = true;

			trDescr = null;
			_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
			int rdNb = -1;
			_FirstAnswerBlockSize = 0;
			if (trNb < 0) trNb = 0;

			bool varCorrect = false;
			// With a given id, step 0 looks up the variables instead of sending a request, clears
			// the method reference and goes on to step 1. This happens on each call made with 0,
			// because trNb is a local copy.
			if (m_ReadGasMixById != null && trNb == 0)
			{
				ReadedDencity = m_IGasMix.GetDensityVar_ByCalcId(m_ReadGasMixById);
				GasMixVars = m_IGasMix.GetVariablesGrp_ByCalcId(m_ReadGasMixById, out GasMixVarsSecond);
				ReadedSelectedCalcIdRef = null;
				trNb++;
			}


			// A missing density moves step 1 on to step 2; a missing second group is not skipped
			// here and builds nothing.
			if (trNb == 1 && ReadedDencity == null) trNb = 2;

			switch (trNb)
			{
				case 0:
					if (ReadedSelectedCalcIdRef != null)
					{
						varCorrect = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref rdNb, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, ReadedSelectedCalcIdRef);
						trDescr = "Чтение метода расчёта...";
					}
					else
						rdNb = 0;
					break;
				case 1:
					if (ReadedDencity != null)
					{
						varCorrect = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref rdNb, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, ReadedDencity);
						trDescr = "Чтение плотности...";
					}
					else
						rdNb = 0;
					break;
				case 2:
					if (GasMixVars != null)
					{
						varCorrect = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref rdNb, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, GasMixVars);
						trDescr = "Чтение состава газа...";
					}
					else
						rdNb = 0;
					break;
				case 3:
					if (GasMixVarsSecond != null)
					{
						varCorrect = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref rdNb, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, GasMixVarsSecond);
						trDescr = "Чтение второй части состава газа...";
					}
					else
						rdNb = 0;
					break;
			}

			// Returns 0 when no request was built, which covers every missing-variable case;
			// otherwise returns the byte count set by MakeADU_ForUpdateObject.
			if (varCorrect == false) return 0;

			return rdNb;
		}

		public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
		{
			TransactionResult trRez = TransactionResult.Undefined;
			if (receivedBytes == 0 && sendedBytes != 0) trRez = TransactionResult.NoAnswer;

			// была попытка обращаться к метанам через метод, но в таком случае метод расчёта не считывается
			if (m_ReadGasMixById != null && newTrNumber == 0)
				newTrNumber++;

			// Repeats the skips of WriteCommandToSndBuf, which changed only its local copy, so the
			// reply is matched to the step actually sent.
			if (newTrNumber == 1 && ReadedDencity == null) newTrNumber = 2;

			switch (newTrNumber)
			{
				case 0:
					// When there is no method reference, the else branch clears it, and the check
					// below then treats step 0 as done without loading a reply.
					if (ReadedSelectedCalcIdRef != null && m_ReadGasMixById == null)
					{
						trRez = TaskSource.LoadDataFromBuf_TSAFE(ReadedSelectedCalcIdRef, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						if (trRez == TransactionResult.Done)
						{
							// The formatted method value just read picks the density variable and
							// the composition groups.
							ReadedDencity = m_IGasMix.GetDensityVar_ByCalcId(ReadedSelectedCalcIdRef.GetFormattedValue());
							GasMixVars = m_IGasMix.GetVariablesGrp_ByCalcId(ReadedSelectedCalcIdRef.GetFormattedValue(), out GasMixVarsSecond);
						}
					}
					else ReadedSelectedCalcIdRef = null;
					break;
				case 1:
					if (ReadedDencity != null) trRez = TaskSource.LoadDataFromBuf_TSAFE(ReadedDencity, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				case 2:
					if (GasMixVars != null) trRez = TaskSource.LoadDataFromBuf_TSAFE(GasMixVars, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				case 3:
					if (GasMixVarsSecond != null) trRez = TaskSource.LoadDataFromBuf_TSAFE(GasMixVarsSecond, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					break;
				default:
					newTrNumber = -1;
					break;
			}


			// Step 0 also counts as done when there was no method to read, so it moves on without
			// a retry.
			if ((trRez == TransactionResult.Done)
				|| (newTrNumber == 0 && ReadedSelectedCalcIdRef == null))
			{
				// сбросим колличество попыток в случае успешной трназакции
				m_retryCnt = 0;
				// From step 0, a missing density with a group present goes to 1, which the next
				// send maps to 2. Example: with the method, density and both groups present, the
				// steps run 0, 1, 2, 3, then -1; without a second group the task ends after 2.
				if (newTrNumber == 0 && ReadedDencity == null && GasMixVars != null)
					newTrNumber = 1;
				else if (newTrNumber == 3 || (newTrNumber == 2 && GasMixVarsSecond == null) || (newTrNumber == 0 && ReadedDencity == null && GasMixVars == null))
					newTrNumber = -1;
				else
					newTrNumber++;// setting next transaction
			}
			// определим колличество попыток
			else if (trRez != TransactionResult.Undefined)
			{
				// A failed step is built again; a second failure in a row ends the task.
				m_retryCnt++;

				if (m_retryCnt >= 2)
				{
					newTrNumber = -1;
				}
			}

			// Ends the task whenever neither the density nor the composition is resolved. At step
			// 0, a method read that is not Done leaves both null, so the task ends without a
			// retry.
			if (ReadedDencity == null && GasMixVars == null && newTrNumber != -1) newTrNumber = -1;

			// Clears the busy flag set by WriteCommandToSndBuf whenever the task ends.
			if (newTrNumber < 0) TaskSource.m_DeviceBusy = false;

			return trRez;
		}

		
	}
}
