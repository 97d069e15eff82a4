/*
 * Defines an abstract Modbus slave device with serial defaults, plus three nested parts. The first
 * is an 8-byte schedule variable that turns a mode word and time words into readable text. The
 * second is a two-step task that writes a month number, then reads one four-value event record and
 * decodes its packed date, event code and parameters. The third is a task that sends one firmware
 * block in a function-0x30 frame with a CRC-32 of the data, built byte by byte through
 * AddByteToCRC32. Both tasks step through transaction numbers: WriteCommandToSndBuf builds the
 * packet for the current number, and ProcessAnswer loads the reply, advances the number, and sets
 * it to -1 after the last transaction or when retries run out.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices.Grands
{
	/// <summary>
	/// Abstract base: subclasses get the shared byte orders and value types below and the serial
	/// and transaction defaults set in the constructor.
	/// </summary>
	abstract class Device_GrandUni : SlaveDevice_UniModbus
	{

		/// <summary>
		/// Shared byte orders and value types, used by subclasses and by the event-record task when
		/// they declare their variables.
		/// </summary>
		protected static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;
		protected static readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
		protected static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;

		protected static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt64Type = SlaveVar_Integer.ValueTypes.UInt64;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt32Type = SlaveVar_Integer.ValueTypes.UInt32;
		protected static readonly SlaveVar_Integer.ValueTypes S_Int32Type = SlaveVar_Integer.ValueTypes.Int32;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt16Type = SlaveVar_Integer.ValueTypes.UInt16;


		[IsSlaveVariableType(VarTypeGroupsEnum.Other, "Расписание Гранд")]
		internal class SlaveVar_Shedule_Grand : ASlaveVariable
		{
			public enum ValueTypes : UInt32
			{
				GR_UDT1 = 0x40,
			}

			public ValueTypes ValueType = ValueTypes.GR_UDT1;
			/// <summary>
			/// Raw 8-byte schedule as GetFormattedValue reads it: Word0 minute, Word1 hour, Word2
			/// weekday mask or day of month, Word3 mode.
			/// </summary>
			public Convert8BytesBlock VariableValue = new Convert8BytesBlock();

			/// <summary>
			/// Passes the value type's low byte as the bit count, so GR_UDT1 (0x40) makes a 64-bit
			/// variable, the size of the 8-byte VariableValue block.
			/// </summary>
			public SlaveVar_Shedule_Grand(UInt32 _PackedByteAddress, ValueTypes valueType, string _Name)
				: base(SegmentCellType.Word, _PackedByteAddress, (UInt32)valueType & 0xff, _Name, null, null)
			{
				ValueType = valueType;
			}

			/// <summary>
			/// Used by GetVariableCopy: strings are duplicated and settings copied, but
			/// VariableValue comes from its field initializer as a new block, not from src.
			/// </summary>
			public SlaveVar_Shedule_Grand(SlaveVar_Shedule_Grand src)
				: base(src.CellStoreType, src.LinearBeginAddress, src.QuantityOfBits,
				string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name),
				string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr),
				string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
			{
				this.ValueType = src.ValueType;
				this.AutoUpdateOptions = src.AutoUpdateOptions;
				this.SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
			}

			public override ASlaveVariable GetVariableCopy()
			{
				return new SlaveVar_Shedule_Grand(this);
			}


			/// <summary>
			/// Returns VariableValue, or null before a successful load.
			/// </summary>
			public override object GetValueObj()
			{
				object result = null;
				if (IsLoaded) { result = this.VariableValue; }
				return result;
			}

			/// <summary>
			/// Word3 selects the mode: 0 off, 1 hourly at minute Word0, 2 daily at Word1:Word0, 3
			/// on the weekdays in the Word2 bit mask, 4 monthly on day Word2; any other code is
			/// printed as a number. Returns null until loaded.
			/// </summary>
			public override string GetFormattedValue()
			{
				string result = null;
				if (IsLoaded)
				{
					if (VariableValue.Word3 == 0)
					{
						result = string.Format("Выход на связь отключен");
					}
					else
					{
						result = "Выход на связь: ";
						switch (VariableValue.Word3)
						{
							case 1: result += string.Format("ежечасно в {0:D2} мин.", VariableValue.Word0); break;
							case 2: result += string.Format("ежедневно в {0:D2} ч. {1:D2} мин.", VariableValue.Word1, VariableValue.Word0); break;
							case 3:
								{
									// Only the low seven bits count, one per weekday; the mask is
									// applied to the stored Word2 itself.
									VariableValue.Word2 &= 0x7f;
									string weekList = string.Empty;
									// Bit i adds day i+1: Word2 = 0x05 gives "1,3", and a mask of
									// 0 gives the no-days message.
									for (int i = 0; i < 7; i++)
									{
										if ((VariableValue.Word2 >> i & 0x1) != 0)
										{
											if (weekList.Length != 0) { weekList += ','; }
											weekList += (i + 1).ToString();
										}
									}
									if (weekList.Length != 0) { result += string.Format("по дням недели {0} в {1:D2} ч. {2:D2} мин.", weekList, VariableValue.Word1, VariableValue.Word0); }
									else result += "Не задан ни один день недели";
								}
								break;
							case 4:
								{
									// Days outside 1..31 are reported as nonexistent; month length
									// is not checked, so 31 passes for every month.
									if (VariableValue.Word2 > 0 && VariableValue.Word2 <= 31)
									{
										result += string.Format("ежемес., {0}-го числа в {1:D2} ч. {2:D2} мин.", VariableValue.Word2, VariableValue.Word1, VariableValue.Word0);
									}
									else
									{
										result += "Задан несуществующий день месяца: " + VariableValue.Word2;
									}
								}
								break;
							default: result += string.Format("(код {0})", VariableValue.Word3); break;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Every string is rejected and valueObj_IfBufIsNull stays null, so this variable can't
			/// be set from text.
			/// </summary>
			public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
			{
				bool result = false;
				valueObj_IfBufIsNull = null;
				return result;
			}

			/// <summary>
			/// Accepts another schedule variable or a raw Convert8BytesBlock and writes it
			/// big-endian. The result is true for either type even when buf is null or too short
			/// and nothing is written, and false for any other object.
			/// </summary>
			public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
			{
				bool result = false;
				if (_Value is SlaveVar_Shedule_Grand)
				{
					result = true;
					SlaveVar_Shedule_Grand var = (SlaveVar_Shedule_Grand)_Value;
					if (buf != null && (dataOffset + DataSize) <= buf.Length) { var.VariableValue.WriteBytes_8(buf, dataOffset, BytesOrder.BE8_87654321); }
				}
				if (_Value is Convert8BytesBlock)
				{
					result = true;
					Convert8BytesBlock var = (Convert8BytesBlock)_Value;
					if (buf != null && (dataOffset + DataSize) <= buf.Length) { var.WriteBytes_8(buf, dataOffset, BytesOrder.BE8_87654321); }
				}
				return result;
			}

			/// <summary>
			/// Loads eight bytes big-endian when they fit and returns 1; when they don't, the
			/// result is 1 only if an earlier load already set m_IsLoaded, otherwise 0.
			/// </summary>
			public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
			{
				if ((dataOffset + DataSize) <= buf.Length) { this.VariableValue.LoadBytes_8(buf, dataOffset, BytesOrder.BE8_87654321); m_IsLoaded = true; }
				if (!m_IsLoaded) { return 0; }
				return 1;
			}

			public override bool CheckMinMaxDiap(string fValue)
			{
				return true;
			}

			public override string DataTypeStr { get { return ValueType.ToString(); } }

			
			/// <summary>
			/// Exports little-endian, the reverse of the register order, returning DataSize bytes
			/// written or 0 when nothing is loaded; outData_If_BufTooSmall stays null.
			/// </summary>
			public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
			{
				int result = 0;
				outData_If_BufTooSmall = null;
				if (IsLoaded) { result = (int)DataSize; VariableValue.WriteBytes_8(buf, offset, BytesOrder.LE8_12345678); }
				return result;
			}

			/// <summary>
			/// Only a block of exactly DataSize bytes is accepted; any other size returns null.
			/// </summary>
			public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
			{
				object result = null;
				if (dataSize == DataSize)
				{
					Convert8BytesBlock var = new Convert8BytesBlock();
					var.LoadBytes(buf, offset, dataSize);
					// The whole 8-byte RAW value is returned.
					result = var;
				}
				return result;
			}

			public override bool? UseSpecialEditingControlForView { get { return true; } }

			/// <summary>
			/// Formats any Convert8BytesBlock by swapping it into VariableValue for the call; other
			/// input gives DataFormatErrorStr when that is set, otherwise null.
			/// </summary>
			public override string GetFormattedValue(object valueObj)
			{
				string result = null;
				if (valueObj is Convert8BytesBlock)
				{
					ulong QWord0_BS = this.VariableValue.QWord0;
					this.VariableValue.QWord0 = ((Convert8BytesBlock)valueObj).QWord0;
					// The loaded flag is forced on so the formatter runs on the given value, then
					// restored together with VariableValue.
					bool IsLoaded_BS = IsLoaded; m_IsLoaded = true;
					result = GetFormattedValue();
					m_IsLoaded = IsLoaded_BS;
					this.VariableValue.QWord0 = QWord0_BS;
				}
				else if (!string.IsNullOrEmpty(DataFormatErrorStr)) { result = DataFormatErrorStr; }
				return result;
			}


			/// <summary>
			/// Opens the day-scheduler form for this variable, read-only when viewOnly is set.
			/// </summary>
			public override Form GetSpecialViewAndEditingControl(bool viewOnly)
			{
				return new BP20Uni.Form_ViewOrEditSlaveVarValue_DaySheduler(this, viewOnly);
			}
		}

		public SlaveVar_Integer Var_WorkNumber64;
		public SlaveVar_Integer Var_ContractHour;
		public SlaveVar_DateTime Var_DeviceDateTime;
		public SlaveVar_IPAddress Var_ServerIP;
		public SlaveVar_Integer Var_ServerPort;
		public SlaveVar_Integer Var_ResetVolume;
		public SlaveVar_Integer Var_ArchiveOfEventsInit;
		public SlaveVar_Integer Var_ArchivesInit;

		public SlaveVar_DateTime Var_ArchRecord_FirstArchDate;
		public SlaveVar_Integer Var_ArchRecord_ArchRead;
		public SlaveVar_DateTime Var_ArchRecord_DateTime;
		public SlaveVar_Integer Var_ArchRecord_SumVolume_L;
		public SlaveVar_Integer Var_ArchRecord_DayVolume_L;
		public SlaveVar_Float Var_ArchRecord_T_C;
		public SlaveVar_Float Var_ArchRecord_P_MPa;
		/// <summary>
		/// Password as 20 ASCII characters at address 0x31000; the constructor switches its cells
		/// to Word.
		/// </summary>
		protected ASlaveVariable writeParamsPasswordVar = new SlaveVar_String_ACSII(0x31000, 20, false, true, "Пароль");
		public List<ASlaveVariable> SettingsVarsList = new List<ASlaveVariable>();
		/// <summary>
		/// Defaults inherited by subclasses: 9600 baud only, at most 100 cells per read or write
		/// transaction, a 2 s answer timeout, no Modbus TCP framing, unit 1, and empty variable
		/// lists for subclasses to fill.
		/// </summary>
		public Device_GrandUni(string childDeviceName, string childDeviceShortName)
			: base(childDeviceName, childDeviceShortName, 0x64, 50, null, 0, 0)
		{
			m_MySerialPortSpeeds = new int[] { 9600 };
			m_MaxCellsToWrite_OneTransaction = 100;
			m_MaxCellsToRead_OneTransaction = 100;
			IOTimings.MaxWaitAnswer_MS = 2000;
			UseModbus_TCP = false;
			UnitID = 1;
			GroupsOfVariables = new List<GroupOfVariables>();
			NonGrpVariables = new List<ASlaveVariable>();
			writeParamsPasswordVar.CellStoreType = SegmentCellType.Word;
		}

		///<summary>Адреса: 0...AddressesDiap</summary>
		public override UInt32 AddressesDiap
		{
			// 65536 * 255 = 16,711,680, so addresses such as 0x31000 for the password or 0x30108
			// for the month number fall inside the range.
			get { return 65536 * 255; }
		}

		public override KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo()
		{ return new KeyValuePair<IOChannelType, string>[] { new KeyValuePair<IOChannelType, string>(IOChannelType.SerialPort_RS232, "RS232;COM1;9600;N;2"), }; }

		internal override HPTask_DeviceReport GetDeviceReportTask(
			TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
		{
			ReportDeviceInfo_VK_ReportServerId result = new ReportDeviceInfo_VK_ReportServerId(this, trBeginCallback, trDoneCallback, tag);
			return result;
		}


		/// <summary>
		/// Transaction 0 writes the month number to 0x30108 and transaction 1 reads four 32-bit
		/// values from 0x200. A task built from a previous one skips the month write and reuses
		/// that task's variables, so each follow-up costs one transaction.
		/// </summary>
		internal class ReadSingleEventRecord_Impl : HighPriorityTask
		{
			/// <summary>
			/// Indexed by the parameter code in Data 1 of a settings-change event (0x12); index 0
			/// is null, so code 0 falls through to the hex message.
			/// </summary>
			private static string[] S_ParamNameByCode = new string[] 
			  { 
					null,
					"Содержание азота",
					"Содержание углекислого газа",
					"Плотность газа",
					"Коэффициент сжимаемости",
					"Температура максимальная",
					"Температура минимальная"
			  };
			/// <summary>
			/// Indexed by the 6-bit event code; index 0 is null, so code 0 and codes above 33 are
			/// shown as unknown events.
			/// </summary>
			private static string[] S_EventNameByCode = new string[] 
			  { 
					null,
					"Инициализация архива событий",
					"Переход через месяц",
					"Ошибка датчика температуры",
					"Превышение температуры",
					"Занижение температуры",
					"Температура в норме",
					"Превышение давления",
					"Давление ниже нормы",
					"Давление в норме",
					"Сим карта вставлена",
					"Сим карта извлечена",
					"Смарткарта вставлена",
					"Смарткарта извлечена",
					"Превышение расхода",
					"Расход в норме",
					"Датчик загазованности",
					"Датчик загазованности восстановился",
					"Изменение настроек",
					"Открытие корпуса",
					"Закрытие корпуса",
					"Поднесли магнит",
					"Убрали магнит",
					"Сброс объема через АРМ",
					"Обнуление счетчиков через АРМ",
					"Ошибка расчета коэффициента сжимаемости",
					"Коэффициент сжимаемости в норме",
					"Подключение внешнего источника питания",
					"Отключение внешнего источника питания",
					"Установка объема в корректоре",
					"Обрыв импульсного кабеля",
					"Подключение импульсного кабеля				",
					"Обрыв кабеля газосигнализатора",
					"Подключение кабеля газосигнализатора"
			  };
			/// <summary>
			/// NoAnswer ends the task after this many failures in a row.
			/// </summary>
			private readonly int m_MaxRetriesHPTr = 3;

			public readonly bool IsFirstRecord = false;
			public readonly int m_MonthNum;
			public SlaveVar_Integer m_MonthOfRequestingRecordVar;
			private GroupOfVariables m_ReadedEventRecord;
			private SlaveVar_Integer m_RER_EventIdVar;
			private SlaveVar_Integer m_RER_ParamData1Var;
			private SlaveVar_Integer m_RER_ParamData2Var;
			private SlaveVar_Integer m_RER_ParamData3Var;

			private byte[] m_EventParamValueData;

			/// <summary>
			/// The event ID packs bits 0-5 event code, 6-11 years after 2000, 12-15 month, 16-20
			/// day, 21-25 hour, 26-31 minute; seconds are 0. Masking after each shift drops sign
			/// bits from shifting a negative Int32. An impossible field, such as month 0 or minute
			/// 60 to 63, makes the DateTime constructor throw, and the catch turns that into null.
			/// </summary>
			public virtual DateTime? RER_RecordDateTime
			{
				get
				{
					DateTime? result = null;
					try
					{
						result = new DateTime(
							2000 + ((m_RER_EventIdVar.GetAsInt32 >> 6) & 0x3f),
							((m_RER_EventIdVar.GetAsInt32) >> 12) & 0x0f,
							((m_RER_EventIdVar.GetAsInt32) >> 16) & 0x1f,
							((m_RER_EventIdVar.GetAsInt32) >> 21) & 0x1f,
							((m_RER_EventIdVar.GetAsInt32) >> 26) & 0x3f,
							0);
					}
					catch { }

					return result;
				}
			}

			/// <summary>
			/// Returns null until the event ID is loaded.
			/// </summary>
			public virtual string RER_EventString
			{
				get
				{
					string result = null;
					if (m_RER_EventIdVar.IsLoaded)
					{
						int eventCode = m_RER_EventIdVar.GetAsInt32 & 0x3f;
						if (eventCode < S_EventNameByCode.Length && !string.IsNullOrEmpty(S_EventNameByCode[eventCode])) { result = S_EventNameByCode[eventCode]; }
						else { result = "Неизвестное событие " + eventCode; }
					}
					return result;
				}
			}

			/// <summary>
			/// Needs all four record values loaded. Data 1 and Data 2 go into 8-byte blocks so
			/// their bits can be read as Float0 or DWord0. Codes 0x04-0x09 give temperature or
			/// pressure, 0x12 a settings change, 0x1D a volume; any other code returns null.
			/// </summary>
			public virtual string RER_EventMessage
			{
				get
				{
					string result = null;
					if (m_RER_EventIdVar.IsLoaded && m_RER_ParamData1Var.IsLoaded && m_RER_ParamData2Var.IsLoaded && m_RER_ParamData3Var.IsLoaded)
					{
						int eventCode = (m_RER_EventIdVar.GetAsInt32) & 0x3f;
						Convert8BytesBlock data1 = new Convert8BytesBlock();
						Convert8BytesBlock data2 = new Convert8BytesBlock();
						data1.SignedQWord0 = m_RER_ParamData1Var.GetAsInt64;
						data2.SignedQWord0 = m_RER_ParamData2Var.GetAsInt64;
						switch (eventCode)
						{
							case 0x04: result = string.Format("T={0:N2} °C; Tmax={1:N2} °C", data1.Float0, data2.Float0); break;
							case 0x05: result = string.Format("T={0:N2} °C; Tmin={1:N2} °C", data1.Float0, data2.Float0); break;
							case 0x06: result = string.Format("T={0:N2} °C", data1.Float0); break;
							case 0x07: result = string.Format("P={0:N2} МПа; Pmax={1:N2} МПа", data1.Float0, data2.Float0); break;
							case 0x08: result = string.Format("P={0:N2} МПа; Pmin={1:N2} МПа", data1.Float0, data2.Float0); break;
							case 0x09: result = string.Format("{0:N2} МПа", data1.Float0); break;
							case 0x12:
								{
									// Parameter codes 1-6 print the new value as a float; any
									// other code prints both raw values, e.g. code 9 with data
									// 0x10 gives "Параметр '9' изменен на 0x00000010".
									if (data1.DWord0 < S_ParamNameByCode.Length && !string.IsNullOrEmpty(S_ParamNameByCode[data1.DWord0]))
									{
										result = string.Format("Значение '{0}' изменено на {1:N3}", S_ParamNameByCode[data1.DWord0], data2.Float0);
									}
									else { result = string.Format("Параметр '{0}' изменен на 0x{1:X8}", data1.DWord0, data2.DWord0); }
								}
								break;
							case 0x1D: result = string.Format("{0:N3} м³", data1.Float0); break;
						}
					}
					return result;
				}
			}
			/// <summary>
			/// First task of a chain: creates the month variable, written as UInt16, and the record
			/// group of four UInt32 values at 0x200, 0x202, 0x204 and 0x206.
			/// </summary>
			protected ReadSingleEventRecord_Impl(Device_GrandUni src, int _MonthNum, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
				: base(src, null, trBeginCallback, trDoneCallback, null)
			{
				this.IsFirstRecord = true;
				this.TaskMaxTimeToLife_Sec = 15.0;
				this.m_MonthNum = _MonthNum;
				m_MonthOfRequestingRecordVar = new SlaveVar_Integer(0x30108, SlaveVar_Integer.ValueTypes.UInt16, S_BytesOrder16, "Номер месяца", null);
				m_MonthOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
				m_MonthOfRequestingRecordVar.SetReadWriteAccess(true, true);
				m_ReadedEventRecord = new GroupOfVariables(SegmentCellType.Word, 3, 2);
				m_ReadedEventRecord.SetReadWriteAccess(true, false);
				m_ReadedEventRecord.AddVariable(m_RER_EventIdVar = new SlaveVar_Integer(0x200, S_UInt32Type, S_BytesOrder32, "Идентификатор события", null));
				m_ReadedEventRecord.AddVariable(m_RER_ParamData1Var = new SlaveVar_Integer(0x202, S_UInt32Type, S_BytesOrder32, "Данные 1", null));
				m_ReadedEventRecord.AddVariable(m_RER_ParamData2Var = new SlaveVar_Integer(0x204, S_UInt32Type, S_BytesOrder32, "Данные 2", null));
				m_ReadedEventRecord.AddVariable(m_RER_ParamData3Var = new SlaveVar_Integer(0x206, S_UInt32Type, S_BytesOrder32, "Данные 3", null));
			}

			/// <summary>
			/// Follow-up task: shares the previous task's variable objects instead of creating new
			/// ones, and keeps its month number.
			/// </summary>
			protected ReadSingleEventRecord_Impl(ReadSingleEventRecord_Impl prevTask)
				: base(prevTask.TaskSource, null, prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone, null)
			{
				this.IsFirstRecord = false;
				this.TaskMaxTimeToLife_Sec = 15.0;
				this.m_MonthNum = prevTask.m_MonthNum;
				this.m_MonthOfRequestingRecordVar = prevTask.m_MonthOfRequestingRecordVar;
				this.m_ReadedEventRecord = prevTask.m_ReadedEventRecord;
				this.m_RER_EventIdVar = prevTask.m_RER_EventIdVar;
				this.m_RER_ParamData1Var = prevTask.m_RER_ParamData1Var;
				this.m_RER_ParamData2Var = prevTask.m_RER_ParamData2Var;
				this.m_RER_ParamData3Var = prevTask.m_RER_ParamData3Var;
			}

			///<summary>Максимальное кол-во трнзакций для этого задания</summary>
			internal override int? MaxTransactionsCount { get { return 2; } }

			///<summary>return: sendBytesCount; sndBuf: bufer for sending packet, its length always not less that TaskSource.S_BufSize bytes; 
			///_FirstAnswerBlockSize: size in bytes of fist block of answer (it contains byte-count field), only part of bytes, process without CRC;
			///_trNumber: номер транзакции(последоват.)</summary>
			///<param name="globalTickMS">Длительность выполнения потока-обменника в мсек</param>
			public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf,
				out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
			{
				int trNumber = _trNumber;
				trDescr = null;
				int bytesToSend = 0;
				_FirstAnswerBlockSize = 0;
				// A negative number restarts at 0, and a follow-up task jumps to transaction 1
				// because only the first task writes the month.
				if (trNumber < 0) { trNumber = 0; };
				_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
				bool aduMaked = false;
				if (trNumber == 0 && !IsFirstRecord) { trNumber++; }
				switch (trNumber)
				{
					case 0:
						bytesToSend = TaskSource.MakeADU_WriteVariable(m_MonthOfRequestingRecordVar, (ushort)m_MonthNum, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
						aduMaked = bytesToSend > 0;
						// Both steps wait 10 s, replacing the device timeout and any value the ADU
						// builders set.
						_MaxWaitAnswer_MS = 10000;
						trDescr = "Запись номера месяца...";
						break;
					case 1:
						aduMaked = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref bytesToSend, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_ReadedEventRecord);
						_MaxWaitAnswer_MS = 10000;
						trDescr = "Запрос сведений...";
						break;
				}

				if (!aduMaked) { return 0; }

				return bytesToSend;
			}

			public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
			{
				TransactionResult result = TransactionResult.Undefined;
				if (receivedBytes == 0) { result = TransactionResult.NoAnswer; }
				// The same skip is applied here so the answer is handled by the step whose packet
				// WriteCommandToSndBuf built.
				if (newTrNumber == 0 && !IsFirstRecord) { newTrNumber++; }
				switch (newTrNumber)
				{
					case 0:
						result = TaskSource.LoadDataFromBuf_TSAFE(m_MonthOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						break;
					case 1:
						result = TaskSource.LoadDataFromBuf_TSAFE(m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						if (result == TransactionResult.Done)
						{
							// Keeps the low 32 bits of Data 1, 2 and 3 as 12 bytes, least
							// significant first: Data 1 = 0x11223344 gives 44 33 22 11 at indexes
							// 0..3.
							m_EventParamValueData = new byte[12];
							m_EventParamValueData[0] = (byte)(m_RER_ParamData1Var.GetAsInt64 & 0xff);
							m_EventParamValueData[1] = (byte)((m_RER_ParamData1Var.GetAsInt64 >> 8) & 0xff);
							m_EventParamValueData[2] = (byte)((m_RER_ParamData1Var.GetAsInt64 >> 16) & 0xff);
							m_EventParamValueData[3] = (byte)((m_RER_ParamData1Var.GetAsInt64 >> 24) & 0xff);
							m_EventParamValueData[4] = (byte)((m_RER_ParamData2Var.GetAsInt64) & 0xff);
							m_EventParamValueData[5] = (byte)((m_RER_ParamData2Var.GetAsInt64 >> 8) & 0xff);
							m_EventParamValueData[6] = (byte)((m_RER_ParamData2Var.GetAsInt64 >> 16) & 0xff);
							m_EventParamValueData[7] = (byte)((m_RER_ParamData2Var.GetAsInt64 >> 24) & 0xff);
							m_EventParamValueData[8] = (byte)((m_RER_ParamData3Var.GetAsInt64) & 0xff);
							m_EventParamValueData[9] = (byte)((m_RER_ParamData3Var.GetAsInt64 >> 8) & 0xff);
							m_EventParamValueData[10] = (byte)((m_RER_ParamData3Var.GetAsInt64 >> 16) & 0xff);
							m_EventParamValueData[11] = (byte)((m_RER_ParamData3Var.GetAsInt64 >> 24) & 0xff);
						}
						break;
				}
				// Done clears the retry count; after transaction 1 the number becomes -1, after
				// transaction 0 it moves on to 1.
				if (result == TransactionResult.Done)
				{
					m_retryCnt = 0;
					if (newTrNumber == 1) { newTrNumber = -1; }
					else { newTrNumber++; }
				}
				else if (result != TransactionResult.Processing)
				{
					// Failures other than Processing count in m_retryCnt: three NoAnswer results
					// or a second ProtocolException set -1; otherwise newTrNumber is left
					// unchanged.
					m_retryCnt++;
					if ((result == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
						(result == TransactionResult.ProtocolException && m_retryCnt > 1))
					{
						newTrNumber = -1;
					}
				}
				return result;
			}
		}


		/// <summary>
		/// Sends one firmware block in a single function-0x30 frame; a password write comes first
		/// only when both m_PasswordStr and m_PasswordVar are set.
		/// </summary>
		public class HPTask_FirmwareBlock : HighPriorityTask
		{
			public readonly UInt16 BlockNum;
			private readonly int m_RegsQuantity;
			private readonly byte[] BlockData;
			private Device_GrandUni m_GrDeviceRef;
			private readonly string m_PasswordStr;
			private readonly bool needAppendZeroByte;
			public int aduIsMaked { get; set; }
			private ASlaveVariable m_PasswordVar;

			public HPTask_FirmwareBlock(Device_GrandUni slaveRef, UInt16 _BlockNum, byte[] _BlockData,
				TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
				: base(slaveRef, tag, trBeginCallback, trDoneCallback, null)
			{
				this.BlockNum = _BlockNum;
				this.BlockData = _BlockData;
				// An odd-length block gets one zero pad byte, and two extra registers carry the
				// CRC-32: a 101-byte block gives 2 + 50 + 1 = 53 registers, i.e. 101 data + 1 pad
				// + 4 CRC = 106 bytes.
				this.needAppendZeroByte = (BlockData.Length % 2 != 0) ? true : false;
				this.m_RegsQuantity = 2 + (BlockData.Length / 2) + (needAppendZeroByte ? 1 : 0);
				this.m_GrDeviceRef = slaveRef;
				// With Modbus TCP framing on a serial channel, a 1000 ms packet-to-packet interval
				// is set on the device's IOTimings, not on the task.
				if (slaveRef.UseModbus_TCP) 
				{
					if (slaveRef.m_iOChannelType == IOChannelType.SerialPort_RS232 || slaveRef.m_iOChannelType == IOChannelType.SerialPort_RS422) 
					{ slaveRef.IOTimings.PacketToPacketInterval_MS = 1000; } 
				}
			}

			///<summary>Максимальное кол-во трнзакций для этого задания</summary>
			internal override int? MaxTransactionsCount { get { return 2; } }

			///<summary>return: sendBytesCount; sndBuf: bufer for sending packet, its length always not less that TaskSource.S_BufSize bytes; 
			///_FirstAnswerBlockSize: size in bytes of fist block of answer (it contains byte-count field), only part of bytes, process without CRC;
			///_trNumber: номер транзакции(последоват.)</summary>
			///<param name="globalTickMS">Длительность выполнения потока-обменника в мсек</param>
			public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf,
				out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
			{
				int trNumber = _trNumber;
				trDescr = null;
				_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
				int bytesToSend = 0;
				_FirstAnswerBlockSize = 0;
				if (trNumber < 0) { trNumber = 0; }
				// When either password field is null, transaction 0 is skipped and the block goes
				// out as transaction 1.
				if (m_PasswordStr == null || m_PasswordVar == null) { if (trNumber == 0) { trNumber++; } }
				switch (trNumber)
				{
					case 0:
						bytesToSend = TaskSource.MakeADU_WriteVariable(m_PasswordVar, m_PasswordStr, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
						trDescr = "Запись пароля...";
						break;
					case 1:
						_MaxWaitAnswer_MS = 5000;
						bytesToSend = 0;
						if (m_GrDeviceRef.UseModbus_TCP)
						{
							// MBAP header: incremented transaction ID, protocol ID 0, and a length
							// filled in once the frame size is known.
							m_GrDeviceRef.m_TransactionID++;
							sndBuf[bytesToSend++] = (byte)(m_GrDeviceRef.m_TransactionID >> 8);
							sndBuf[bytesToSend++] = (byte)(m_GrDeviceRef.m_TransactionID & 0xff);
							sndBuf[bytesToSend++] = 0;
							sndBuf[bytesToSend++] = 0;
							sndBuf[bytesToSend++] = 0;
							sndBuf[bytesToSend++] = 0;
						}
						// Body: unit address, function 0x30, then block number and register count
						// big-endian, then the block data.
						sndBuf[bytesToSend++] = (byte)m_GrDeviceRef.Address;
						sndBuf[bytesToSend++] = 0x30;
						sndBuf[bytesToSend++] = (byte)(this.BlockNum >> 8);
						sndBuf[bytesToSend++] = (byte)(this.BlockNum & 0xff);
						sndBuf[bytesToSend++] = (byte)(m_RegsQuantity >> 8);
						sndBuf[bytesToSend++] = (byte)(m_RegsQuantity & 0xff);
						Buffer.BlockCopy(this.BlockData, 0, sndBuf, bytesToSend, this.BlockData.Length);

						bytesToSend += this.BlockData.Length;
						if (needAppendZeroByte) { sndBuf[bytesToSend++] = 0; }
						// The CRC-32 covers BlockData only, not the pad byte, and is sent least
						// significant byte first.
						UInt32 blockCRC = 0;
						for (int i = 0; i < this.BlockData.Length; i++) { blockCRC = AddByteToCRC32(blockCRC, this.BlockData[i]); }
						sndBuf[bytesToSend++] = (byte)(blockCRC & 0xff);
						sndBuf[bytesToSend++] = (byte)((blockCRC >> 8) & 0xff);
						sndBuf[bytesToSend++] = (byte)((blockCRC >> 16) & 0xff);
						sndBuf[bytesToSend++] = (byte)((blockCRC >> 24) & 0xff);
						if (m_GrDeviceRef.UseModbus_TCP) 
						{
							// The MBAP length counts bytes after its own field: a 101-byte block
							// makes 6 + 6 + 101 + 1 + 4 = 118 bytes in all, so the length is 112.
							sndBuf[4] = (byte)((bytesToSend - 6) >> 8); 
							sndBuf[5] = (byte)((bytesToSend - 6) & 0xff); 
							_FirstAnswerBlockSize = 9;
						}
						else
						{
							// Without TCP, the frame ends with the S_GetCRC checksum of every byte
							// so far, low byte first.
							int crc = S_GetCRC(sndBuf, 0, bytesToSend);
							sndBuf[bytesToSend++] = (byte)(crc & 0xff);
							sndBuf[bytesToSend++] = (byte)((crc >> 8) & 0xff);
							_FirstAnswerBlockSize = 3;
						}
						// Block numbers are shown counting from 1.
						trDescr = "Запись блока " + (this.BlockNum + 1) + "...";
						break;
				}
				return bytesToSend;
			}

			public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
			{
				TransactionResult result = TransactionResult.Undefined;
				if (receivedBytes == 0 && sendedBytes != 0) { result = TransactionResult.NoAnswer; }
				if (m_PasswordStr == null || m_PasswordVar == null) { if (newTrNumber == 0) { newTrNumber++; } }

				switch (newTrNumber)
				{
					case 0:
						result = m_GrDeviceRef.LoadDataFromBuf_TSAFE(m_PasswordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						if (result == TransactionResult.ProtocolException) { newTrNumber = -1; }
						break;
					case 1:
						// The reply is checked as a single-variable answer; a ProtocolException
						// here ends the task at once.
						result = m_GrDeviceRef.CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes, null, this);
						if (result == TransactionResult.ProtocolException) { newTrNumber = -1; }
						break;
					default:
						newTrNumber = -1;
						break;
				}
				if (result == TransactionResult.Done)
				{
					m_retryCnt = 0;
					if (newTrNumber == 1) { newTrNumber = -1; }
					else { newTrNumber++; }
				}
				else if (result != TransactionResult.Processing)
				{
					// Any result other than Done or Processing counts as a failure, and the fourth
					// in a row sets -1.
					m_retryCnt++;
					if (m_retryCnt >= 4) { newTrNumber = -1; }
				}
				return result;
			}
		}

		/// <summary>
		/// Feeds one byte into a running CRC-32 with the reflected polynomial 0xEDB88320, shifting
		/// out eight bits least significant first. It then combines the result with the old value's
		/// upper 24 bits and XORs FINAL_XOR after every byte. The firmware task starts from 0 and
		/// calls it once per data byte in order, so the result depends on both.
		/// </summary>
		public static UInt32 AddByteToCRC32(UInt32 OldCRC32, Byte Byte)
		{
			UInt32 CRC32_CONST = 0xEDB88320;
			UInt32 FINAL_XOR = 0xD202EF8D;
			UInt32 CRC = (OldCRC32 & 0xFF) ^ Byte;
			for (int i = 0; i < 8; i++)
			{
				if ((CRC & 1) != 0) CRC = (CRC >> 1) ^ CRC32_CONST;
				else CRC >>= 1;
			}
			return CRC ^ (OldCRC32 >> 8) ^ FINAL_XOR;
		}
	}
}
