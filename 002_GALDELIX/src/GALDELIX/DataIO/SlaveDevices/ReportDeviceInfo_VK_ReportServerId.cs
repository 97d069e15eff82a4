using System;
using System.Text;

namespace GALDELIX.DataIO.SlaveDevices
{
	/// <summary>
	/// Получение сведений об устройстве (Report Server Id)
	/// </summary>
	class ReportDeviceInfo_VK_ReportServerId : HPTask_DeviceReport
	{
		/// <summary>
		/// The first four bytes of the block must equal this value, most significant byte first, or
		/// the block is rejected as unknown.
		/// </summary>
		private const uint C_ServerID_57F24F1E = 1475497758;

		/// <summary>
		/// Only this layout of the Server Id block is decoded; any other version byte yields an
		/// error string and leaves the table as it was.
		/// </summary>
		private const byte C_FormatVersion_1 = (byte)1;
		/// <summary>
		/// Indexed by the device-type byte; a code past the end is shown as hex, for example 0x0C
		/// as "0x0C".
		/// </summary>
		private static readonly string[] S_DeviceTypesStr = new string[12]
		{
			"Неизв. устр-во",
			"UFG",
			"GFG",
			"TFG",
			"LVG",
			"PS",
			"RS",
			"Для совместимости",
			"Для совместимости",
			"Гранд-СВ",
			"Гранд-ТЛМ",
			"РС-2М"
		};

		/// <summary>
		/// Indexed by bit number of the 32-bit function mask; null entries and bits past index 20
		/// are shown as "НФ с кодом" with the bit's value, so bit 7 gives 128.
		/// </summary>
		private static readonly string[] S_ModuleFunTypesStr = new string[21]
		{
			"Измеритель скорости звука",
			"Измеритель расхода",
			"Измеритель температуры",
			"Измеритель давления",
			"Вычислитель объёма",
			"Корректор объёма",
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			"Вычислитель объёма",
			"Корректор объёма",
			"Автономный",
			"Взрывобезопасный",
			"Содержит загрузчик"
		};

		/// <summary>
		/// Indexed by the channel byte; larger codes are shown as "Канал №" plus the number.
		/// </summary>
		private static readonly string[] S_LinkChannelTypesStr = new string[10]
		{
			"Прочее",
			"RS232",
			"RS422/RS485",
			"BluetoothOnSerial",
			"Radio",
			"InfraRed",
			"Ethernet",
			"GPRS",
			"CSD",
			"SMS"
		};

		/// <summary>
		/// Разрешенное количество ретраев для транзакций HP ()
		/// </summary>
		private readonly int m_MaxRetriesHPTr = 1;

		/// <summary>
		/// Имя устройства
		/// </summary>
		public override string DeviceName
		{
			get
			{
				// Row 0 holds the device type; null until a format 1 block has been loaded.
				if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 0)
					return null;
				return this.ServerIdValues[0, 1];
			}
		}

		/// <summary>
		/// Серийный (НЕ НОМЕР!) вычислителя
		/// </summary>
		public override string DeviceSerialNum
		{
			get
			{
				// Row 6 holds the serial string read from the report.
				if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 6)
					return null;
				return this.ServerIdValues[6, 1];
			}
		}

		/// <summary>
		/// FIRMWARE МЗЧ
		/// </summary>
		public override string DeviceMtrFWVer
		{
			get
			{
				if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 3)
					return null;
				return this.ServerIdValues[3, 1];
			}
		}

		/// <summary>
		/// FIRMWARE МНЗЧ
		/// </summary>
		public override string DeviceNonMtrFWVer
		{
			get
			{
				if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 2)
					return null;
				return this.ServerIdValues[2, 1];
			}
		}

		// ======================
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="src">источник данных .. SlaveDevice_UniModbus</param>
		/// <param name="trBeginCallback">функция обратного вызова при старте транзакции</param>
		/// <param name="trDoneCallback">функция обратного вызова при окончании транзакции</param>
		/// <param name="tag">что угодно</param>
		public ReportDeviceInfo_VK_ReportServerId(
			SlaveDevice_UniModbus src,
			TransactionBeginEventDLG trBeginCallback, 
			TransactionDoneEventDLG trDoneCallback, 
			object tag = null
			)
			: base(src, trBeginCallback, trDoneCallback, tag)
		{
			this.EnableStandartReport_TrBegin = false;
			this.EnableStandartReport_TrDone = false;
		}
		// ======================


		/// <summary>
		/// ЗАГРУЗИТЬ СЫРЫЕ ДАННЫЕ ИЗ ОТВЕТНОГО БУФЕРА
		/// </summary>
		/// <param name="buf">буфер с СЫРЫМИ данными ответа</param>
		/// <param name="dataOffset">смещение в буфере до данных</param>
		/// <param name="dataSize">количество байтов до конца ФАКТИЧЕСКИХ данных в буфере (т.е., это СМЕЩЕНИЕ ПОСЛЕ ПОСЛЕДНИХ ДАННЫХ! Не содержит: аппаратной контр.суммы, служебных байт)</param>
		/// <returns>строка, описывающая ошибки (так как буфер, в принципе, мог повредиться при передачи и данные могут не соотвествовать действительности)</returns>
		public string LoadRawInfo(byte[] buf, int dataOffset, int dataSize)
		{
			string result = null;
			// Signature check on the first four data bytes, big-endian; the buffer length is not
			// checked here, so a short answer throws.
			if (buf[dataOffset + 0] == ((byte)(ReportDeviceInfo_VK_ReportServerId.C_ServerID_57F24F1E >> 24)) && buf[dataOffset + 1] == unchecked((byte)(ReportDeviceInfo_VK_ReportServerId.C_ServerID_57F24F1E >> 16))
				&& buf[dataOffset + 2] == unchecked((byte)(ReportDeviceInfo_VK_ReportServerId.C_ServerID_57F24F1E >> 8)) && buf[dataOffset + 3] == unchecked((byte)ReportDeviceInfo_VK_ReportServerId.C_ServerID_57F24F1E))
			{
				// ... разбираемся с идентификатором формата
				byte bt = buf[dataOffset + 4];
				if (bt == ReportDeviceInfo_VK_ReportServerId.C_FormatVersion_1)
				{
					// Skips the signature and version, then one more byte that is not decoded.
					dataOffset += 5;
					dataOffset++;

					// Ten name/value rows; row order is relied on by the properties above (0 type,
					// 2 and 3 firmware, 6 serial).
					this.ServerIdValues = new string[10, 2];

					this.ServerIdValues[0, 0] = "Прибор";
					if (buf[dataOffset] < ReportDeviceInfo_VK_ReportServerId.S_DeviceTypesStr.Length)
						this.ServerIdValues[0, 1] = ReportDeviceInfo_VK_ReportServerId.S_DeviceTypesStr[buf[dataOffset]];
					else
						this.ServerIdValues[0, 1] = "0x" + buf[dataOffset].ToString("X2");
					dataOffset++;

					this.ServerIdValues[1, 0] = "Основные функции";
					string str = string.Empty;
					// Big-endian mask; the loop stops once no set bits remain, so a zero mask
					// leaves an empty string.
					UInt32 words = (((UInt32)buf[dataOffset + 0]) << 24) | (((UInt32)buf[dataOffset + 1]) << 16) | (((UInt32)buf[dataOffset + 2]) << 8) | ((UInt32)buf[dataOffset + 3]);
					for (int cnt = 0; cnt < 32 && words != 0; words >>= 1, cnt++)
					{
						if ((words & 1) != 0)
						{
							if (str.Length != 0)
								str += ", ";
							if (cnt < ReportDeviceInfo_VK_ReportServerId.S_ModuleFunTypesStr.Length && !string.IsNullOrEmpty(ReportDeviceInfo_VK_ReportServerId.S_ModuleFunTypesStr[cnt]))
								str += ReportDeviceInfo_VK_ReportServerId.S_ModuleFunTypesStr[cnt];
							else
								str += "НФ с кодом " + (1u << cnt);
						}
					}
					this.ServerIdValues[1, 1] = str;
					dataOffset += 4;

					this.ServerIdValues[2, 0] = "Версия МНЗЧ";
					// Two bytes shown as major.minor, for example 2 and 5 give "2.5".
					this.ServerIdValues[2, 1] = buf[dataOffset + 0] + "." + buf[dataOffset + 1];
					dataOffset += 2;

					this.ServerIdValues[3, 0] = "Версия МЗЧ";
					this.ServerIdValues[3, 1] = buf[dataOffset + 0] + "." + buf[dataOffset + 1];
					dataOffset += 2;

					words = (((UInt32)buf[dataOffset + 0]) << 24) | (((UInt32)buf[dataOffset + 1]) << 16) | (((UInt32)buf[dataOffset + 2]) << 8) | ((UInt32)buf[dataOffset + 3]);
					this.ServerIdValues[4, 0] = "Контрольная сумма МЗЧ ПО";
					this.ServerIdValues[4, 1] = words.ToString("X8");
					dataOffset += 4;

					this.ServerIdValues[5, 0] = "Версия аппаратной части";
					// Fixed 20-byte field, cut at the first zero byte; without one the whole 20
					// bytes are decoded as Windows-1251.
					int end = Array.IndexOf(buf, (byte)0, dataOffset);
					if (end < 0 || end > dataOffset + 20) end = dataOffset + 20;
					if (end <= dataOffset)
						this.ServerIdValues[5, 1] = string.Empty; // пропустить 20 символов как пустые
					else
						this.ServerIdValues[5, 1] = Encoding.GetEncoding(1251).GetString(buf, dataOffset, end - dataOffset);
					// Always advances by the full field width, whatever length the text had.
					dataOffset += 20;

					this.ServerIdValues[6, 0] = "Заводской номер";
					end = Array.IndexOf(buf, (byte)0, dataOffset);
					if (end < 0 || end > dataOffset + 20) end = dataOffset + 20;
					if (end <= dataOffset)
						this.ServerIdValues[6, 1] = string.Empty;
					else
						this.ServerIdValues[6, 1] = Encoding.GetEncoding(1251).GetString(buf, dataOffset, end - dataOffset);
					dataOffset += 20;

					this.ServerIdValues[7, 0] = "Дата/время (устройство)";
					this.ServerIdValues[8, 0] = null;
					// A zero year means the device has no clock; both clock rows then read as
					// unsupported.
					if ((((int)buf[dataOffset + 0]) << 8 | (int)buf[dataOffset + 1]) != 0)
					{
						// Out-of-range date fields make the constructor throw; the raw numbers are
						// then shown unformatted instead.
						try
						{ this.m_DateTimeByDevice = new DateTime((((int)buf[dataOffset + 0]) << 8 | (int)buf[dataOffset + 1]), buf[dataOffset + 2], buf[dataOffset + 3], buf[dataOffset + 4], buf[dataOffset + 5], buf[dataOffset + 6]); }
						catch { this.m_DateTimeByDevice = null; }
						this.ServerIdValues[7, 1] = this.m_DateTimeByDevice == null ? (string.Format("{0:D4}.{1:D2}.{2:D2} {3:D2}:{4:D2}:{5:D2}", (((int)buf[dataOffset + 0]) << 8 | (int)buf[dataOffset + 1]), buf[dataOffset + 2], buf[dataOffset + 3], buf[dataOffset + 4], buf[dataOffset + 5], buf[dataOffset + 6])) :
						(this.m_DateTimeByDevice.Value.ToString("yyyy.MM.dd HH:mm:ss"));
						// Bit 0x40 of the zone byte marks a UTC clock; the whole byte is still
						// shown as a signed value, so this flag also affects the number printed.
						this.DeviceClockSetToUTC = (buf[dataOffset + 7] & 0x40) == 0 ? false : true;
						this.ServerIdValues[8, 0] = (buf[dataOffset + 7] & 0x40) == 0 ? "Локальные часы. Часовой пояс" : "Часы по UTC. Часовой пояс";
						this.ServerIdValues[8, 1] = ((sbyte)buf[dataOffset + 7]).ToString();
					}
					else
					{
						this.ServerIdValues[7, 1] = "Не поддерживается";
						this.ServerIdValues[8, 1] = "Не поддерживается";
					}
					// Seven date/time bytes plus the zone byte.
					dataOffset += 8;

					this.ServerIdValues[9, 0] = "Канал связи (внутри прибора)";
					this.ServerIdValues[9, 1] = buf[dataOffset] < ReportDeviceInfo_VK_ReportServerId.S_LinkChannelTypesStr.Length ? ReportDeviceInfo_VK_ReportServerId.S_LinkChannelTypesStr[buf[dataOffset]] : "Канал №" + buf[dataOffset];
					dataOffset++;
				}
				else
					result = "Неизвестный формат блока Server Id";
			}
			else
				result = "Неизвестный блок";
			return result;
		}

		/// <summary>
		/// Сформировать тело транзакции СВЯЗИ для отправки
		/// </summary>
		/// <param name="globalTickMS">глоб.таймер 100 МИЛИСЕКУНД</param>
		/// <param name="_trNumber">ссылка на номер транзакции (инициализировать внешней переменной своим значением!). Когда транзакция завершена, возвращает номер СЛЕДУЮЩЕЙ (внутренняя инициалазиция 0 при создании объекта; в WriteCommandToSndBuf() ОБРАБАТЫВАТЬ неизвестные значения as "0")</param>
		/// <param name="sndBuf">буфер передачи</param>
		/// <param name="_MaxWaitAnswer_MS"> максимальное время ожидания окончания ответа (с момента последнего полученного байта)</param>
		/// <param name="_FirstAnswerBlockSize">минимальный размер первого блока данных ответа</param>
		/// <param name="trDescr">короткое описание выполняемой транзакции</param>
		/// <returns>количество байт для отправки (размер фрейма с учетом CRC)</returns>
		public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, Byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
		{
			int trNumber = _trNumber;
			trDescr = null;
			_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
			int PDUSize = 0;
			_FirstAnswerBlockSize = 0;

			//-------------
			if (trNumber < 0)
				trNumber = 0; // Неизвестный номер -- приводим к НУЛЮ
			//-------------
			SlaveDevice_UniModbus src = (SlaveDevice_UniModbus)this.TaskSource;
			// A false return means no frame was built, and zero bytes are reported for sending.
			bool newTrNumbe = src.MakeADU_ReportSlaveId(globalTickMS, sndBuf, ref PDUSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
			trDescr = "Запрос сведений об устройстве (Report Slave ID)...";
			if (!newTrNumbe)
				return 0;
			//-------------
			return PDUSize;
		}


		/// <summary>
		/// Прием данных из rcvBuf 
		/// </summary>
		/// <param name="globalTickMS">глоб.таймер 100 МИЛИСЕКУНД</param>
		/// <param name="newTrNumber">ссылка на номер транзакции (инициализировать внешней переменной своим значением!). Когда транзакция завершена, возвращает номер СЛЕДУЮЩЕЙ (внутренняя инициалазиция 0 при создании объекта; в WriteCommandToSndBuf() ОБРАБАТЫВАТЬ неизвестные значения as "0")</param>
		/// <param name="sndBuf">буфер передачи транзакции СВЯЗИ</param>
		/// <param name="sendedBytes">количество байт передачи транзакции СВЯЗИ</param>
		/// <param name="rcvBuf">буфер приема, данные считывать СРАЗУ ЖЕ</param>
		/// <param name="receivedBytes">количество байт в буфере приема</param>
		/// <returns>результат обработки транзакции</returns>
		public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, Byte[] sndBuf, int sendedBytes, Byte[] rcvBuf, int receivedBytes)
		{
			SlaveDevice_UniModbus src = (SlaveDevice_UniModbus)this.TaskSource;

			TransactionResult result = TransactionResult.Undefined;
			// An empty answer is flagged here but, with a zero transaction number, is still passed
			// to the packet check, which overrides it.
			if (receivedBytes == 0)
			{
				result = TransactionResult.NoAnswer;
			}
			if (newTrNumber == 0)
			{
				result = src.CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes, null, this);
			}

			if (result == TransactionResult.Done)
			{
				// The byte after the function code is used as the data size; the return string
				// from the parser is ignored.
				this.LoadRawInfo(rcvBuf, src.PDUOffset + 2, rcvBuf[src.PDUOffset + 1]);
				m_retryCnt = 0;
				// -1 ends the task.
				newTrNumber = -1; // ЗАВЕРШЕНА
			}
			else if (result != TransactionResult.Undefined)
			{
				m_retryCnt++;
				// With the limit at 1, the first failed answer already ends the task.
				if (m_retryCnt >= m_MaxRetriesHPTr)
					newTrNumber = -1;
			}

			return result;
		}
	} // class ReportDeviceInfo_VK_ReportServerId
}
