/*
 * Builds the modem tasks that a worker runs one step at a time. Each class derives from
 * BaseTaskForModem and takes a step index. For that step it gives a pause, writes the request
 * bytes into a send buffer with a reply timeout, checks whether the receive buffer holds a
 * finished reply, and parses that reply. ParseAnswer takes the step index by ref, so it can move
 * the task to another step. Most classes hold a fixed list of AT command objects and pass each
 * step to the matching command. They differ in how ParseAnswer counts failures in FailsCnt, which
 * their success properties read, and Reset clears that state and every command so a task can run
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AsyncATModem
{
	#region Tasks for Worker

    /// <summary>
    /// Последовательность из нескольких шагов (подзадач) AT команд, отсылаемых через модем
    /// </summary>
	internal class TaskForATCommands : BaseTaskForModem
	{
		#region Data 

		// команды, которые необходимо выполнить
		protected IList<ATCommand> m_MyCommands;
		/// <summary>
		/// Returns the same list object the task uses, not a copy, so callers can read each
		/// command's answer after the run.
		/// </summary>
		public IList<ATCommand> MyCommands { get { return m_MyCommands; } }
		#endregion

		#region Constructor and sync/async task execution methods

		/// <summary>
		/// Sigle command constructor
		/// </summary>
		public TaskForATCommands( DLG_TaskStateReport taskReportCallback, ATCommand atCmd ) : 
			base( taskReportCallback, 1, 0, 0, 3 )
		{
			// A single command is put into a list so that the index-based step methods work the
			// same as in the multi-command form.
			m_MyCommands = new List<ATCommand>();
			m_MyCommands.Add( atCmd );
		}
		/// <summary>
		/// Multiple command constructor
		/// </summary>
		public TaskForATCommands( DLG_TaskStateReport taskReportCallback, IList<ATCommand> atCmds ) :
			base( taskReportCallback, atCmds.Count, 0, 0, 3 )
		{
			// The list is kept by reference, and the step count given to the base was taken from
			// its Count at construction.
			m_MyCommands = atCmds;
		}
		#endregion

		internal override void Reset()
		{
			base.Reset();

			if( m_MyCommands != null )
			{
				// Each command is reset as well, so answers from a previous run are not seen by
				// the next one.
				for( int i = 0; i < m_MyCommands.Count; ++i ) m_MyCommands[i].Reset();
			}
		}
		//-----------------------------------------------------------------------------------
		public override int GetPauseBeforeSend_MS( int subtaskIndex )
		{
			// An index outside the list gives a zero pause instead of throwing.
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count ) return m_MyCommands[subtaskIndex].PauseBeforeSendCmd_MS;
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override int WriteCommandToSndBuf( byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr )
		{
			bytesInAnswerP1 = 0;
			// For an index outside the list, nothing is written: the method returns 0 bytes, a
			// zero timeout and an error text.
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count )
			{
				WorkerErrorStr = null;
				waitAnswerMS = m_MyCommands[subtaskIndex].AnswerTimeout_MS;
				// The byte count returned is whatever the command wrote into the buffer.
				return m_MyCommands[subtaskIndex].WriteCommandToSndBuf( loc_SndBuf );
			}
			waitAnswerMS = 0;
			WorkerErrorStr = "Неверный индекс задания";
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override bool TryLoadAnswer( int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			// Unlike the two methods above, there is no range check here; an index outside the
			// list throws from the indexer.
			return m_MyCommands[subtaskIndex].TryLoadAnswer( loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
		}
	}

    /// <summary>
    /// Последовательность из нескольких шагов (подзадач), в ходе которых производится:
    /// - определяется, может ли модем общаться в AT-командном режиме
    /// - если модем отвечает эхом, производится переход в командный режим (+++)
    /// - выполняется AT-команда отключения эха (ATE0)
    /// - производится попытка сброса вызова
    /// </summary>
	internal class TaskForInitializeModem : BaseTaskForModem
	{
		#region Data 

		// команды, которые необходимо выполнить
		protected IList<ATCommandRaw> m_MyCommands;
		/// <summary>
		/// Counts failed steps during one run; Reset sets it back to zero.
		/// </summary>
		protected int FailsCnt;

		/// <summary>
		/// True only when no step has been counted as failed since the last Reset.
		/// </summary>
		public bool ModemInitialized { get { return FailsCnt == 0; } }
		#endregion

		#region Constructor and sync/async task execution methods

		/// <summary>
		/// No report callback is given to the base for this task.
		/// </summary>
		public TaskForInitializeModem() :
			base( null, 1, 0, 0, 2 )
		{
			// The order is fixed and matters, because ParseAnswer branches on index 0, on 1 and on
			// 2 or more, and it jumps to the last entry (AT+CHUP) on failure.
			m_MyCommands = new ATCommandRaw[]
			{
				// 0 - Проверяем, что модем отвечает
				new ATCommandRaw( "AT\r\n", 200, 0, 100 ),
				// 1
				new ATCommandRaw( "+++", 2001, 2000, 0 ),
				// 2
				new ATCommandRaw( "ATE0\r\n", 200, 0, 0 ),
				// 3
				new ATCommandRaw("AT+CHUP\r\n", 500, 0, 0)
			};

			// Replaces the step count with the real number of commands (4), so the last index used
			// for the failure jump is 3.
			m_AllSteps = m_MyCommands.Count;
		}
		#endregion

		//-----------------------------------------------------------------------------------
		internal override void Reset()
		{
			base.Reset();

			for( int i = 0; i < m_MyCommands.Count; ++i ) m_MyCommands[i].Reset();
			// Cleared so that failures from an earlier run do not force the jump to the last step.
			FailsCnt = 0;
		}
		//-----------------------------------------------------------------------------------
		public override int GetPauseBeforeSend_MS( int subtaskIndex )
		{
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count ) return m_MyCommands[subtaskIndex].PauseBeforeSendCmd_MS;
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override int WriteCommandToSndBuf( byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr )
		{
			bytesInAnswerP1 = 0;
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count )
			{
				WorkerErrorStr = null;
				waitAnswerMS = m_MyCommands[subtaskIndex].AnswerTimeout_MS;
				return m_MyCommands[subtaskIndex].WriteCommandToSndBuf( loc_SndBuf );
			}
			waitAnswerMS = 0;
			WorkerErrorStr = "Неверный индекс задания";
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override bool TryLoadAnswer( int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			return m_MyCommands[subtaskIndex].TryLoadAnswer( loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
		}
		//-----------------------------------------------------------------------------------
		public override bool ParseAnswer( ref int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			bool ans = base.ParseAnswer( ref subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
			// The command is chosen after the base call, using whatever index that call leaves.
			ATCommandRaw MyAtSubtask = m_MyCommands[subtaskIndex];
			
			// Если шаг 2 или выше НЕ отработал, то считаем ошибку и разрываем звонок
			if( subtaskIndex >= 2 ) if( ans == false || MyAtSubtask.AnswerError ) ++FailsCnt;
			
			// Если шаг 1 закончился штатно, то модем уже перешел в командный режим
			// Если шаг закончился с ошибкой, то считаем ошибку
			if( subtaskIndex == 1 )
			{
				// A good result on the "+++" step clears any earlier count, and a bad one adds a
				// failure.
				if( ans ) FailsCnt = 0; else ++FailsCnt;
			}
			// Шаг 0 определяет, с какого шага продолжать работу
			if( subtaskIndex == 0 )
			{
				// The probe result is forced to true, so a missing or odd reply to "AT" does not
				// fail the task by itself.
				ans = true;  // Тестовый запрос ни на что не влияет

				// A null or empty answer leaves the index unchanged.
				if( !String.IsNullOrEmpty( MyAtSubtask.AnswerFromModem ) )
				{
					// An answer that starts with "AT" is an echo and sets index 1. An answer equal
					// to "OK" sets index 2. Both can never match at once, since "OK" does not
					// start with "AT".
					if( MyAtSubtask.AnswerFromModem.IndexOf( "AT" ) == 0 ) subtaskIndex = 1;		// Модем отвечает эхом, значит он НЕ в командном режиме
					if( MyAtSubtask.AnswerFromModem == "OK" ) subtaskIndex = 2;						// Модем в командном режиме
				}
			}

			// Any counted failure moves the task to index 3. For example, if ATE0 at step 2 fails,
			// FailsCnt becomes 1 and the index becomes 3, so the hang-up command runs next.
			if( FailsCnt > 0 ) subtaskIndex = m_AllSteps-1;		// Переход на последний шаг задания

			return ans;
		}
	}

    /// <summary>
    /// Последовательность из нескольких шагов (подзадач), в ходе которых производится:
    /// - считывание состояния SIM-карты в модеме GSM
    /// - настройка Timing Advance в модеме GSM
    /// </summary>
	internal class TaskForUpdateSimStatusAndSetupTA : BaseTaskForModem
	{
        #region Data

        // команды, которые необходимо выполнить
        protected IList<ATCommand> m_MyCommands;
        protected int FailsCnt;
        /// <summary>
        /// Used only to decode the SIM status from step 0's answer.
        /// </summary>
        protected ATModem_Generic m_modemRef;

        /// <summary>
        /// True only while no step has been counted as failed.
        /// </summary>
        public bool ModemIsTuned { get { return FailsCnt == 0; } }

        public IList<ATCommand> MyCommands { get { return m_MyCommands; } }
        #endregion

        #region Constructor and sync/async task execution methods

        /// <summary>
        /// The command list comes from the caller and is kept by reference; no report callback is
        /// passed to the base.
        /// </summary>
        public TaskForUpdateSimStatusAndSetupTA( ATModem_Generic modemRef, IList<ATCommand> atCmds ) :
			base( null, atCmds.Count, 0, 0, 3 )
		{
            m_modemRef = modemRef;
			m_MyCommands = atCmds;
		}
        #endregion

        internal override void Reset()
        {
            base.Reset();

            if (m_MyCommands != null)
            {
                for (int i = 0; i < m_MyCommands.Count; ++i) m_MyCommands[i].Reset();
            }
            // Cleared with the commands so that a new run starts with no failures.
            FailsCnt = 0;
        }
        //-----------------------------------------------------------------------------------
        public override int GetPauseBeforeSend_MS(int subtaskIndex)
        {
            if (subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count) return m_MyCommands[subtaskIndex].PauseBeforeSendCmd_MS;
            return 0;
        }
        //-----------------------------------------------------------------------------------
        public override int WriteCommandToSndBuf(byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr)
        {
            bytesInAnswerP1 = 0;
            if (subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count)
            {
                WorkerErrorStr = null;
                waitAnswerMS = m_MyCommands[subtaskIndex].AnswerTimeout_MS;
                return m_MyCommands[subtaskIndex].WriteCommandToSndBuf(loc_SndBuf);
            }
            waitAnswerMS = 0;
            WorkerErrorStr = "Неверный индекс задания";
            return 0;
        }
        //-----------------------------------------------------------------------------------
        public override bool TryLoadAnswer(int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes)
        {
            return m_MyCommands[subtaskIndex].TryLoadAnswer(loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes);
        }
        //-----------------------------------------------------------------------------------
        public override bool ParseAnswer(ref int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes)
        {
            bool result = base.ParseAnswer(ref subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes);
            // The command at the index left by the base parse is the one checked below.
            ATCommand MyAtCommand = m_MyCommands[subtaskIndex];

            // Для последущих шагов после CPIN=? - проверка, что был ответ без ошибок
            if (subtaskIndex > 0)
            {
                // Later steps fail on a false base result or on a command that reports an error
                // answer.
                if (result == false || MyAtCommand.AnswerError) ++FailsCnt;
            }
            else
            {   // Для первого шага - проверка, статус SIM-карты "ГОТОВ"
                SimCardStatusEnum SimCardStatus;
                // Step 0 counts as a failure if its answer can't be parsed or if the status is
                // anything other than READY.
                bool parsingWasSuccessful = m_modemRef.ParseAnswer_CPIN(MyAtCommand, null, out SimCardStatus);
                if ( !parsingWasSuccessful || SimCardStatus != SimCardStatusEnum.READY) ++FailsCnt;
            }
			
			// One failure skips all remaining middle commands and jumps to the last one. For
			// example, a SIM that is not READY at step 0 goes straight to the final command. The
			// returned value is still only the base result.
			if (FailsCnt > 0) subtaskIndex = m_AllSteps-1;		// Переход на последний шаг задания

            return result;
        }
	}

    /// <summary>
    /// Последовательность из одного шага, в ходе которого производится:
    /// - AT-запрос для модема на установку соединения с удаленным модемом (ATDxxx)
    /// - считывание ответа модема
    /// </summary>
	internal class TaskForCallRemoteModem : BaseTaskForModem
	{
		#region Data 

		// определения возможных концов ответа модема на AT команду. Например, "\r\nERROR\r\n"
		internal static byte[][] EndATCommandSubstrings =
		{
			Encoding.ASCII.GetBytes("\r\nNO CARRIER\r\n"),
			Encoding.ASCII.GetBytes("\r\nNO DIALTONE\r\n"),
			Encoding.ASCII.GetBytes("\r\nDISCONNECTED\r\n"),
			Encoding.ASCII.GetBytes("\r\nBUSY\r\n"),
			Encoding.ASCII.GetBytes("\r\nERROR\r\n")
		};
		// определения типов возможных начал ответа с "\r\nCONNECT"
		static protected byte[] S_CONNECT_str = Encoding.ASCII.GetBytes("\r\nCONNECT");

		// команды, которые необходимо выполнить
		protected IList<ATCommandRaw> m_MyCommands;
		protected int FailsCnt;
		
		/// <summary>
		/// Set only when a CONNECT reply is recognised; Reset clears it.
		/// </summary>
		protected bool m_CallOK;
		public bool CallOK { get { return m_CallOK; } }
		#endregion

		#region Constructor and sync/async task execution methods

		public TaskForCallRemoteModem( DLG_TaskStateReport taskReportCallback, string remoteEndPoint ) :
			base( taskReportCallback, 1, 0, 0, 1 )
		{
			// The single step sends ATD, then the given endpoint text, then CR LF.
			m_MyCommands = new ATCommandRaw[]
			{
				// 0 - Устанавливаем соединение
				new ATCommandRaw("ATD"+remoteEndPoint + "\r" + "\n", 40 * 1000, 10, 10 ),
			};

			// Step count is one, so the last index is 0.
			m_AllSteps = m_MyCommands.Count;
		}
		#endregion

		#region Sync Task Execution

		//-----------------------------------------------------------------------------------
		internal override void Reset()
		{
			base.Reset();

			for( int i = 0; i < m_MyCommands.Count; ++i ) m_MyCommands[i].Reset();
			FailsCnt = 0;
			m_CallOK = false;
		}
		//-----------------------------------------------------------------------------------
		public override int GetPauseBeforeSend_MS( int subtaskIndex )
		{
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count ) return m_MyCommands[subtaskIndex].PauseBeforeSendCmd_MS;
			return 0;
		}
		//-----------------------------------------------------------------------------------
		
		public override int WriteCommandToSndBuf( byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr )
		{
			bytesInAnswerP1 = 0;
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count )
			{
				WorkerErrorStr = null;
				waitAnswerMS = m_MyCommands[subtaskIndex].AnswerTimeout_MS;
				return m_MyCommands[subtaskIndex].WriteCommandToSndBuf( loc_SndBuf );
			}
			waitAnswerMS = 0;
			WorkerErrorStr = "Неверный индекс задания";
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override bool TryLoadAnswer( int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			bool ansLoaded = false;

			// Only step 0 uses the custom scan below; any other index goes to the command object.
			if( subtaskIndex == 0 )
			{
				string AnswFromModem = null;
				// The buffer must be longer than the 9-byte "\r\nCONNECT" prefix before a search
				// makes sense.
				if( readedBytes > S_CONNECT_str.Length )
				{
					int S_CONNECT_FoundIndex = -1;
					// Start positions 0 up to readedBytes-10 are tried, and the scan stops at the
					// first match.
					for( int OuterCycle = 0; (OuterCycle < (readedBytes-S_CONNECT_str.Length)) && S_CONNECT_FoundIndex < 0 ; OuterCycle++ )
					{
						bool EqualFlag = true;
						for( int InnerCycle = 0; EqualFlag && InnerCycle < S_CONNECT_str.Length; InnerCycle++ )
						{
							EqualFlag = S_CONNECT_str[InnerCycle] == loc_RcvBuf[OuterCycle + InnerCycle];
						}

						// Points just past the prefix, that is, at the first byte after "CONNECT".
						if( EqualFlag ) S_CONNECT_FoundIndex = OuterCycle + S_CONNECT_str.Length;
					}

					// This accepts a reply only if text follows CONNECT and the buffer ends in CR
					// LF. For example, "\r\nCONNECT 9600\r\n" (16 bytes) gives index 9, which is
					// less than 14, so it is accepted. "\r\nCONNECT\r\n" (11 bytes) gives 9, which
					// is not less than 9, so it is not accepted.
					if( S_CONNECT_FoundIndex > 0 && S_CONNECT_FoundIndex < (readedBytes-2) &&
						(loc_RcvBuf[readedBytes-2] == '\r' && loc_RcvBuf[readedBytes-1] == '\n') )
					{	// Есть CONNECT и что-то после него и - EOL
						m_CallOK = true;
						ansLoaded = true;
						AnswFromModem = Encoding.ASCII.GetString(loc_RcvBuf, 0, readedBytes);
						TaskErrorTxt = null;
					}
				}

				if( !ansLoaded )
				{
					// If there was no CONNECT, each failure ending is compared against the tail of
					// the buffer, in table order, until one matches.
					for( int EndATCommandSubstringsCurrentIndex = 0; !ansLoaded && EndATCommandSubstringsCurrentIndex < EndATCommandSubstrings.GetLength(0); ++EndATCommandSubstringsCurrentIndex )
					{
						int ConnectionClosedTestIndx = readedBytes - EndATCommandSubstrings[EndATCommandSubstringsCurrentIndex].Length;
						// A buffer shorter than the ending can't contain it, so that ending is
						// skipped.
						if( ConnectionClosedTestIndx >= 0 )
						{
							bool BytesEqual = true;
							for( int ConnectionClosedTestInnerCycleIndx = 0; BytesEqual && ConnectionClosedTestInnerCycleIndx < EndATCommandSubstrings[EndATCommandSubstringsCurrentIndex].Length; ConnectionClosedTestInnerCycleIndx++ )
							{
								BytesEqual = EndATCommandSubstrings[EndATCommandSubstringsCurrentIndex][ConnectionClosedTestInnerCycleIndx] == loc_RcvBuf[ ConnectionClosedTestIndx + ConnectionClosedTestInnerCycleIndx];
							}

							if( BytesEqual)
							{	// Нашли что EndATCommandSubstrings[EndATCommandSubstringsCurrentIndex] слово есть в тексте
								int startAnswTextPos = -1;
								int endAnswTextPos = -1;
								// If the ending starts at 0, the whole buffer is scanned.
								// Otherwise the scan goes up to and including the ending's first
								// byte, so a line just before the ending still finds its
								// terminating CR.
								int p_TextLimit = (ConnectionClosedTestIndx == 0) ? readedBytes : (ConnectionClosedTestIndx+1);
								// This takes the first non-empty line: CR and LF bytes are skipped
								// to find its start, and the next CR or LF marks its end.
								for( int Cycle = 0; Cycle < p_TextLimit; Cycle++ )
								{	// Выделяем подстроку ответа модема в отдельный массив
									if( endAnswTextPos < 0 && startAnswTextPos >= 0 )
									{
										if( (loc_RcvBuf[Cycle] == '\r') || (loc_RcvBuf[Cycle] == '\n') )
										{	// Уже нашли начало и нашли конец строки потом
											endAnswTextPos = Cycle;
											break;
										}
									}
									
									if( startAnswTextPos < 0 )
									{	// Не нашли еще начала текста ответа
										if( (loc_RcvBuf[Cycle] != '\r') && (loc_RcvBuf[Cycle] != '\n') )
										{	// Нашли начало текста ответа
											startAnswTextPos = Cycle;
										}
									}
								}

								// If no end was found, endAnswTextPos stays -1 and the difference
								// is not positive, so the whole buffer is used. For example,
								// "\r\nBUSY\r\n" gives start 2 and end 6, which is "BUSY".
								if( (endAnswTextPos-startAnswTextPos) > 0 )
								{
									AnswFromModem = Encoding.ASCII.GetString(loc_RcvBuf, startAnswTextPos, (endAnswTextPos-startAnswTextPos));
								}
								else
								{
									AnswFromModem = Encoding.ASCII.GetString(loc_RcvBuf, 0, readedBytes);
								}

								// The reply counts as loaded, but m_CallOK stays false; the
								// extracted line becomes the task's error text.
								TaskErrorTxt = AnswFromModem;	// Подозрение, что тут на самом деле ошибка
								ansLoaded = true;
								break;
							}
						}
					}
				}
			}
			else
			{
				ansLoaded = m_MyCommands[subtaskIndex].TryLoadAnswer( loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
			}

			return ansLoaded;
		}
		//-----------------------------------------------------------------------------------
		public override bool ParseAnswer( ref int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			ATCommandRaw MyAtSubtask = m_MyCommands[subtaskIndex];
			bool ans = false;
			
			// Step 0 does not use the base parse. It repeats the scan above, so the result is true
			// for either a CONNECT reply or a recognised failure ending, and CallOK tells the two
			// apart.
			if( subtaskIndex == 0 )
			{	// Шаг 1 - ATD - AnwerError не имеет смысла
				ans = TryLoadAnswer( subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
			}
			else
			{
				ans = base.ParseAnswer( ref subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
			}

			return ans;
		}
		#endregion
	}

    /// <summary>
    /// Последовательность из нескольких шагов (подзадач), в ходе которых производится:
    /// - переход модема в командный режим
    /// - отсылка AT-команды для сброса соединения (AT+CHUP)
    /// </summary>
	internal class TaskForCloseDataSession : BaseTaskForModem
	{
		#region Data 

		// команды, которые необходимо выполнить
		protected IList<ATCommandRaw> m_MyCommands;
		protected int FailsCnt;

		/// <summary>
		/// True only while FailsCnt is zero.
		/// </summary>
		public bool SessionClosed { get { return FailsCnt == 0; } }
		#endregion

		#region Constructor and sync/async task execution methods

		public TaskForCloseDataSession( DLG_TaskStateReport report ) :
			base( report, 1, 0, 0, 2 )
		{
			// The list has two steps: "+++" to leave data mode, then AT+CHUP. Index 1 is both the
			// hang-up step and the target of the failure jump.
			m_MyCommands = new ATCommandRaw[]
			{
				// 0 - Выход в командный режим
				new ATCommandRaw( "+++", 2001, 2000, 0 ),
				// 1 - Выход из связи
				new ATCommandRaw( "AT+CHUP\r\n", 1000, 100, 0 )
			};

			m_AllSteps = m_MyCommands.Count;
		}
		//-----------------------------------------------------------------------------------
		internal override void Reset()
		{
			base.Reset();

			for( int i = 0; i < m_MyCommands.Count; ++i ) m_MyCommands[i].Reset();
			FailsCnt = 0;
		}
		//-----------------------------------------------------------------------------------
		public override int GetPauseBeforeSend_MS( int subtaskIndex )
		{
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count ) return m_MyCommands[subtaskIndex].PauseBeforeSendCmd_MS;
			return 0;
		}
		//-----------------------------------------------------------------------------------
		
		public override int WriteCommandToSndBuf( byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr )
		{
			bytesInAnswerP1 = 0;
			if( subtaskIndex >= 0 && subtaskIndex < m_MyCommands.Count )
			{
				WorkerErrorStr = null;
				waitAnswerMS = m_MyCommands[subtaskIndex].AnswerTimeout_MS;
				return m_MyCommands[subtaskIndex].WriteCommandToSndBuf( loc_SndBuf );
			}
			waitAnswerMS = 0;
			WorkerErrorStr = "Неверный индекс задания";
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override bool TryLoadAnswer( int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			return m_MyCommands[subtaskIndex].TryLoadAnswer( loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
		}
		//-----------------------------------------------------------------------------------
		public override bool ParseAnswer( ref int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			bool ans = base.ParseAnswer( ref subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes );
			ATCommandRaw MyAtSubtask = m_MyCommands[subtaskIndex];
			
			// Если шаг 1 закончился с ошибкой, то считаем ошибку, иначе сбрасываем счётчик
			if( subtaskIndex >= 1 ) if( ans == false || MyAtSubtask.AnswerError ) ++FailsCnt; else FailsCnt = 0;
			
			// Если шаг 0 закончился штатно, то модем должен был перейти в командный режим
			// Если шаг закончился с ошибкой, то считаем ошибку
			if( subtaskIndex == 0 ) { if( ans ) FailsCnt = 0; else ++FailsCnt; }

			// The jump needs more than one failure. For example, if "+++" fails, the count is 1
			// and step 1 still runs normally; if AT+CHUP then succeeds, the count goes back to 0
			// and SessionClosed becomes true.
			if( FailsCnt > 1 ) subtaskIndex = m_AllSteps-1;		// Переход на последний шаг задания

			return ans;
		}
		#endregion
	}

    /// <summary>
    /// Последовательность в один шаг (подзадачу), в ходе которой производится:
    /// - отсылка данных
    /// - приём ответа модема
    /// </summary>
	internal class TaskForSendAndRcvData : BaseTaskForModem
	{
		#region Data 

		/// <summary>
		/// Added twice to the caller's reply timeout. For example, a timeout of 5000 becomes 5000 +
		/// 2 * 1500 = 8000 ms.
		/// </summary>
		protected int m_DataLinkLatency_MS = 1500;
		protected byte[] m_DataToSend;
		/// <summary>
		/// Filled by ParseAnswer with a new array holding exactly the bytes read.
		/// </summary>
		protected byte[] m_ReceivedData;
		public byte[] ReceivedData { get { return m_ReceivedData; } }
		protected int m_ReceivedDataSize;
		protected int m_WaitAnswerTimeout;
		/// <summary>
		/// Counts reads that returned no bytes; two or more of them trigger the jump to the last
		/// step.
		/// </summary>
		protected int RcvFailsCnt;
		#endregion

		#region Constructor and sync/async task execution methods

		public TaskForSendAndRcvData( DLG_TaskStateReport report, byte[] _DataToSend, int offset, int dataSize, int _WaitAnswerTimeout ) :
			base( report, 1, 0, 0, 2 )
		{
			// The caller's bytes from offset are copied now, so later changes to that array do not
			// change what is sent. An offset and size outside the array make BlockCopy throw.
			m_DataToSend = new byte[dataSize];
			Buffer.BlockCopy( _DataToSend, offset, m_DataToSend, 0, dataSize );
			m_WaitAnswerTimeout = _WaitAnswerTimeout;
		}
		#endregion

		internal override void Reset()
		{
			base.Reset();

			// Only the empty-read counter is cleared; m_ReceivedData keeps its last value until a
			// new non-empty reply replaces it.
			RcvFailsCnt = 0;
		}
		//-----------------------------------------------------------------------------------
		public override int GetPauseBeforeSend_MS( int subtaskIndex )
		{
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override int WriteCommandToSndBuf( byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr )
		{
			bytesInAnswerP1 = 0;
			// This task has only step 0; any other index returns 0 bytes and an error text.
			if( subtaskIndex == 0 )
			{
				WorkerErrorStr = null;
				waitAnswerMS = m_WaitAnswerTimeout + 2 * m_DataLinkLatency_MS;
				// The payload is sent as it is, with no AT framing; the send buffer must hold at
				// least m_DataToSend.Length bytes.
				Buffer.BlockCopy( m_DataToSend, 0, loc_SndBuf, 0, m_DataToSend.Length );
				return m_DataToSend.Length;
			}
			waitAnswerMS = 0;
			WorkerErrorStr = "Неверный индекс задания";
			return 0;
		}
		//-----------------------------------------------------------------------------------
		public override bool TryLoadAnswer( int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			// Never marks a reply as finished early, so the reply is complete only when
			// ParseAnswer is called with whatever bytes were read.
			return false;
		}
		//-----------------------------------------------------------------------------------
		public override bool ParseAnswer( ref int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes )
		{
			// Any non-empty read counts as success, whatever its content.
			bool ans = readedBytes > 0;

			if( subtaskIndex == 0 && readedBytes > 0 )
			{
				// Copy readed data into task buffers for return
				m_ReceivedData = new byte[readedBytes];
				Buffer.BlockCopy( loc_RcvBuf, 0, m_ReceivedData, 0, readedBytes );
				m_ReceivedDataSize = readedBytes;
			}

			// A zero-byte read adds to the counter; the first one alone does not change the step
			// index.
			if( readedBytes == 0 ) ++RcvFailsCnt;

			if( RcvFailsCnt > 1 ) subtaskIndex = m_AllSteps-1;		// Переход на последний шаг задания

			return ans;
		}
	}
		
	#endregion
}
