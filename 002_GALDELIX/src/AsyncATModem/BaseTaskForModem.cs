namespace AsyncATModem
{
	#region А2В.Modem tasks
	/// <summary>Базовый класс задания для модема.</summary>
	internal abstract class BaseTaskForModem
	{
		/// <summary>Пауза перед выполнением задания.</summary>
		public readonly int PauseBeforeRun_MS, PauseAfterDone_MS;

		/// <summary>Количество шагов (команд)۔</summary>
		protected int m_AllSteps = 1;

        /// <summary>Количество шагов (команд)۔</summary>
        public int AllSteps
        {
            get { return m_AllSteps; }
        }

		/// <summary>Количество повторов шага, если не прошла обработка, решение принимается в InternalDoNextCmdStep.</summary>
		public readonly int				MaxStepTries = 3;

		/// <summary>Идентификатор задания (можно будет использовать для контроля).</summary>
		public ulong					TaskId;	

		/// <summary>Сообщение об ошибки ввода вывода в процессе выполнения задачи.</summary>
		public string					IOErrorTxt;

		/// <summary>Сообщение об ошибки в процессе выполнения задачи.</summary>
		public string					TaskErrorTxt;

		/// <summary>Колбэк выполнения задания.</summary>
		public DLG_TaskStateReport		TaskStatusReportCallback;

		/// <summary>Сброс задачи.</summary>
		internal virtual void Reset()
		{
			IOErrorTxt = null;
			TaskErrorTxt = null;
		}

		/// <summary>Основной конструктор.</summary>
		protected BaseTaskForModem(DLG_TaskStateReport taskReportCallback, int _AllSteps, int _PauseBeforeRun_MS, int _PauseAfterDone_MS, int _MaxStepTries)
		{
			TaskStatusReportCallback = taskReportCallback;
			// The step count is fixed at construction; MaxTimeOfRunTask_MS iterates over it.
			m_AllSteps = _AllSteps;
			PauseBeforeRun_MS = _PauseBeforeRun_MS;
			PauseAfterDone_MS = _PauseAfterDone_MS;
			// This overrides the field initializer of 3, so each subclass sets its own retry
			// limit.
			MaxStepTries = _MaxStepTries;
		}

		/// <summary>Метод слишком муторный и тяжелый для вычисления, оставим его, если нужно будет, но посмотрим.</summary>
		/// <returns>Примерное значение времени работы задания в милисекундах.</returns>
		public int MaxTimeOfRunTask_MS { get 
		{
			// Estimate: pauses around the task plus, for each step, its send pause and answer
			// timeout; for example 2 steps with 0 ms pauses and 200 ms timeouts give 400 ms.
			int locRes = PauseBeforeRun_MS + PauseAfterDone_MS;
			// A scratch 4096-byte buffer is filled only to read each step's timeout; commands
			// longer than that would overflow it.
			byte[] loc_SndBuf = new byte[4096];
			int subTaskIndex, answerTimeout, bytesInAnswer;  string errStr;
			for (int i = 0; i < m_AllSteps; i++)
			{
				locRes += GetPauseBeforeSend_MS(i);
				subTaskIndex = i;
				// This calls the real command builder, so any side effects it has on the task also
				// happen when this property is read.
				WriteCommandToSndBuf(loc_SndBuf, ref subTaskIndex, out answerTimeout, out bytesInAnswer, out errStr);
				locRes += answerTimeout;
			}
			return locRes;
		}}

		/// <summary>Метод возвращает кол-во байт, которые нужно принять по результату команды in_subTaskIndex или 0, если это не имеет значения.</summary>
		/// <param name="subtaskIndex">Индекс ответа (под-задания).</param>
		/// <param name="loc_SndBuf">Исходящий буфер, содержащий передаваемый запрос.</param>
		/// <param name="bytesToSend">Кол-во байт в исходящем буфере.</param>
		/// <param name="loc_RcvBuf">Входящий буфер, содержащий принятые данные.</param>
		/// <returns>Кол-во байт, успешное приближение окончания обработки можно будет определить с помощью TryLoadAnswer.</returns>
		public virtual int GetBytesInAnswerP2(int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf)
		{
			// 0 means the answer length is not known in advance and completion is decided by
			// TryLoadAnswer alone.
			return 0;
		}

		/// <summary>Метод обрабатывает ответ под-задания in_subTaskIndex по алгоритму "В ЛОБ": оценка readedBytes и "если не хватает байт, то TryLoadAnswer попробует обработать".</summary>
		/// <param name="subtaskIndex">Индекс ответа (под-задания).</param>
		/// <param name="loc_SndBuf">Исходящий буфер, содержащий передаваемый запрос.	После обработки выходной буфер не гарантируется, если вернулось значение false.</param>
		/// <param name="bytesToSend">Кол-во байт в исходящем буфере.</param>
		/// <param name="loc_RcvBuf">Входящий буфер, содержащий принятые данные.</param>
		/// <param name="readedBytes">Кол-во принятых байт.</param>
		/// <returns>Возвращает false, если нужно еще принимать данные, т.к. readedBytes меньше чем GetBytesInAnswerP2, или TryLoadAnswer вернуло false.</returns>
		public virtual bool ParseAnswer(ref int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes)
		{
            // With no bytes received the answer is never parsed, so the worker keeps waiting.
            if (readedBytes <= 0)
            {
                return false;
            }
			int bytesInAnswer = GetBytesInAnswerP2(subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf);
			if (bytesInAnswer > 0 && readedBytes < bytesInAnswer)
				return false;
			return TryLoadAnswer(subtaskIndex, loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes);
		}

		/// <summary>Вычисление и формирование выходного буфера.</summary>
		/// <param name="loc_SndBuf">Выходной буфер.</param>
		/// <param name="subtaskIndex">Коррекция под-задания (если надо пропустить под-задание, то он модифицирует этот параметр).</param>
		/// <param name="waitAnswerMS">Время ожидания ответа.</param>
		/// <param name="bytesInAnswerP1">Кол-во байт ответа примерная грубая и пересекающаяся с GetBytesInAnswerP2 статическая оценка для инициализации алгоритма чтения.</param>
		/// <returns>Кол-во байт выходного буфера, если 0, то нужно проанализировать WorkerErrorStr.</returns>
		public abstract int WriteCommandToSndBuf(byte[] loc_SndBuf, ref int subtaskIndex, out int waitAnswerMS, out int bytesInAnswerP1, out string WorkerErrorStr);

		/// <summary>Обработка ответа, возвращает true, если полностью распознан ответ на команду.</summary>
		/// <param name="subtaskIndex">Индекс ответа (под-задания).</param>
		/// <param name="loc_SndBuf">Исходящий буфер, содержащий передаваемый запрос.</param>
		/// <param name="bytesToSend">Кол-во байт в исходящем буфере.</param>
		/// <param name="loc_RcvBuf">Входящий буфер, содержащий принятые данные.</param>
		/// <param name="readedBytes">Кол-во принятых байт.</param>
		public abstract bool TryLoadAnswer(int subtaskIndex, byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes);

		/// <summary>Метод возвращает значение дополнительной задержки перед выдачей следующей команды (можно не использовать).</summary>
		/// <param name="subtaskIndex">Индекс ответа (под-задания).</param>
		public abstract int GetPauseBeforeSend_MS(int subtaskIndex);
	}

	#endregion
}
