/*
 * Maps a device date/time field to a .NET DateTime and back, using one of five byte layouts chosen
 * by ValueType. The layouts are a fourteen-byte one with each part in an odd byte, eight- and
 * four-byte ones with a big-endian year, a six-byte one run through BCDConverter, and a big-endian
 * OLE Automation double. LoadDataFromBuffer decodes device bytes into VariableValue and sets the
 * loaded flag, after which GetFormattedValue renders that value with FormatStr. Editing runs the
 * other way: TryLoadFormattedValueAndWriteToBuf parses text with the same FormatStr, and
 * TryLoadValueAndWriteToBuf encodes the result. Export and import ignore the device layout and use
 * the eight-byte Ticks count instead.
 */
using System;
using System.Windows.Forms;

using GALDELIX.Forms;


namespace GALDELIX.DataIO
{
	//0x00000000 HH_mm_ss_skip__skip_DD_MM_skip_YY. АКО
	//0xDD000000 ss.ff_mm_HH_DD_MM_yyyy. СпиГр. PDS-4500, PDS-2500
	//0xDD000000 DD_MM_yyyy. СпиГр
	//0xBBAAAAAA AAAAаааа_АААААБББ. ХХХХ_ХХХ_АБ_ДД_ЧЧ_ММ_СС. пример сетки 00.128.1.7 - показывает дату/время (СПУ-ПГ)
	//double_constant_1899_12_30. Дата/Точное время в формате OLE Automation
	[IsSlaveVariableType(VarTypeGroupsEnum.DateAndTime, "Дата/время")]
	class SlaveVar_DateTime : ASlaveVariable
	{
		//----------------------------------------------------------------------------------
		public enum ValueTypes : uint
		{
			/// <summary>
			/// The low byte of each value is the field width in bits passed to the base
			/// constructor: DT_AKO 0x70 = 112 bits = 14 bytes, DT_SpiGr 64 bits = 8 bytes,
			/// Date_SpiGr 32 = 4, DT_SPUPG 48 = 6 and DT_OLE 0x40 = 64 = 8. These widths match the
			/// bytes each encoder below writes, and the higher bits play no part in the size.
			/// </summary>
			DT_AKO = 0x00010070,
			DT_SpiGr = 0x00010000 | 64,
			Date_SpiGr = 0x00010000 | 32,
			DT_SPUPG = 48,
			DT_OLE = 0x00020040,
		}

		//----------------------------------------------------------------------------------
		public DateTime VariableValue;
		/// <summary>
		/// Every constructor overwrites this default with the layout it is given.
		/// </summary>
		public ValueTypes ValueType = ValueTypes.DT_AKO;

		public string VariableMinValueStr;
		public string VariableMaxValue;

		/// <summary>
		/// The width comes from the low byte of valueType. With no format given, the base gets
		/// yyyy.MM.dd HH:mm:ss, and the body changes it for the SpiGr layouts: DT_SpiGr adds
		/// milliseconds because its layout stores them, and Date_SpiGr drops the time because it
		/// stores none.
		/// </summary>
		public SlaveVar_DateTime(uint fullAddr, ValueTypes valueType,
			string name, string _FormatStr = null)
			: base(SegmentCellType.Byte, fullAddr, (uint)valueType & 0xFF,
				name, null, string.IsNullOrEmpty(_FormatStr) ? "yyyy.MM.dd HH:mm:ss" : _FormatStr)
		{
			if (string.IsNullOrEmpty(_FormatStr))
			{
				if (valueType == ValueTypes.DT_SpiGr)
				{
					FormatStr = "yyyy.MM.dd HH:mm:ss.fff";
				}
				if (valueType == ValueTypes.Date_SpiGr)
				{
					FormatStr = "yyyy.MM.dd";
				}
			}
			ValueType = valueType;
		}
		/// <summary>
		/// Applies the same format defaulting as the constructor above, but sets up the base from
		/// initOptions instead of a cell type.
		/// </summary>
		public SlaveVar_DateTime(uint _PackedByteAddress, ValueTypes valueType,
			SlaveVariableInitOptions initOptions,
			string _Name, string _FormatStr = null)
			: base(initOptions, _PackedByteAddress, (uint)valueType & 0xFF,
				_Name, null, string.IsNullOrEmpty(_FormatStr) ? "yyyy.MM.dd HH:mm:ss" : _FormatStr)
		{
			if (string.IsNullOrEmpty(_FormatStr))
			{
				if (valueType == ValueTypes.DT_SpiGr)
				{
					FormatStr = "yyyy.MM.dd HH:mm:ss.fff";
				}
				if (valueType == ValueTypes.Date_SpiGr)
				{
					FormatStr = "yyyy.MM.dd";
				}
			}
			ValueType = valueType;
		}
		/// <summary>
		/// Rebuilds the base from the source's init options, address and bit count, so the copy
		/// keeps the same width; AutoUpdateOptions gets its own new instance built from the
		/// source's.
		/// </summary>
		public SlaveVar_DateTime(SlaveVar_DateTime src)
			: base(src.m_InitOptions, src.LinearBeginAddress,
				src.QuantityOfBits,
				string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name),
				string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr),
				string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
		{
			ValueType = src.ValueType;
			AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
			// The source's max, min and default strings are passed to the setter, so the copy
			// takes the source's limits.
			SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
		}
		public override ASlaveVariable GetVariableCopy()
		{
			return new SlaveVar_DateTime(this);
		}
		public override object GetValueObj()
		{
			// Returns null until a load succeeds, so callers can tell an unloaded variable from a
			// default DateTime.
			if (!IsLoaded)
			{
				return null;
			}
			return VariableValue;
		}
		public override string GetFormattedValue()
		{
			string fValue = null;
			if (IsLoaded)
			{
				fValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.ToString() : VariableValue.ToString(FormatStr);
			}
			else if (!string.IsNullOrEmpty(DataFormatErrorStr))
			{
				fValue = DataFormatErrorStr;
			}
			return fValue;
		}
		public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
		{
			valueObj_IfBufIsNull = null;
			bool isOk = false;
			DateTime tempValue;
			// Parsing is exact against FormatStr, so the text must match the display format field
			// for field; AssumeLocal marks the result as local time.
			isOk = DateTime.TryParseExact(fValue, FormatStr, null, System.Globalization.DateTimeStyles.AssumeLocal, out tempValue);
			if (isOk)
			{
				// When the buffer is null or too short, nothing is written and the parsed value
				// comes back through the out parameter; CheckMinMaxDiap relies on this null-buffer
				// path.
				if ((buf != null) && (dataOffset + DataSize <= buf.Length))
				{
					isOk = TryLoadValueAndWriteToBuf(tempValue, buf, dataOffset);
				}
				else
				{
					valueObj_IfBufIsNull = tempValue;
				}
			}
			return isOk;
		}
		public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
		{
			bool isOk = false;
			// Accepts either a DateTime or another SlaveVar_DateTime, whose current value is used.
			if (_Value is SlaveVar_DateTime)
			{
				_Value = ((SlaveVar_DateTime)_Value).VariableValue;
			}
			if ((_Value is DateTime) && (buf != null) && (dataOffset + DataSize <= buf.Length))
			{
				DateTime tempDT = (DateTime)_Value;
				Convert8BytesBlock convBlock = new Convert8BytesBlock();
				switch (ValueType)
				{
					// Each field sits in an odd byte with a zero byte before it. The year is
					// stored minus 2000, so it survives the byte cast only for years 2000 to 2255.
					case ValueTypes.DT_AKO:
						buf[dataOffset] = (byte)0;
						buf[dataOffset + 1] = (byte)tempDT.Second;
						buf[dataOffset + 2] = (byte)0;
						buf[dataOffset + 3] = (byte)tempDT.Minute;
						buf[dataOffset + 4] = (byte)0;
						buf[dataOffset + 5] = (byte)tempDT.Hour;
						buf[dataOffset + 6] = (byte)0;
						buf[dataOffset + 7] = (byte)0;
						buf[dataOffset + 8] = (byte)0;
						buf[dataOffset + 9] = (byte)tempDT.Day;
						buf[dataOffset + 10] = (byte)0;
						buf[dataOffset + 11] = (byte)tempDT.Month;
						buf[dataOffset + 12] = (byte)0;
						buf[dataOffset + 13] = (byte)(tempDT.Year - 2000);
						break;
					case ValueTypes.DT_SpiGr:
						buf[dataOffset] = (byte)tempDT.Day;
						buf[dataOffset + 1] = (byte)tempDT.Month;
						// The year is split big-endian, so 2024 gives 0x07 and then 0xE8.
						buf[dataOffset + 2] = (byte)(tempDT.Year >> 8);
						buf[dataOffset + 3] = (byte)(tempDT.Year & 0xFF);
						buf[dataOffset + 4] = (byte)tempDT.Hour;
						buf[dataOffset + 5] = (byte)tempDT.Minute;
						buf[dataOffset + 6] = (byte)tempDT.Second;
						// Milliseconds are kept in 5 ms steps, so 123 ms is stored as 24 and reads
						// back as 120 ms.
						buf[dataOffset + 7] = (byte)(tempDT.Millisecond / 5);
						break;
					case ValueTypes.Date_SpiGr:
						buf[dataOffset] = (byte)tempDT.Day;
						buf[dataOffset + 1] = (byte)tempDT.Month;
						buf[dataOffset + 2] = (byte)(tempDT.Year >> 8);
						buf[dataOffset + 3] = (byte)(tempDT.Year & 0xFF);
						break;

					case ValueTypes.DT_SPUPG:
						// Each part goes through BCDConverter, and the year is again stored as an
						// offset from 2000.
						buf[dataOffset] = BCDConverter.ByteToBCD8((byte)(tempDT.Year - 2000));
						buf[dataOffset + 1] = BCDConverter.ByteToBCD8((byte)tempDT.Month);
						buf[dataOffset + 2] = BCDConverter.ByteToBCD8((byte)tempDT.Day);
						buf[dataOffset + 3] = BCDConverter.ByteToBCD8((byte)tempDT.Hour);
						buf[dataOffset + 4] = BCDConverter.ByteToBCD8((byte)tempDT.Minute);
						buf[dataOffset + 5] = BCDConverter.ByteToBCD8((byte)tempDT.Second);
						break;
					case ValueTypes.DT_OLE:
						// The OLE Automation day count is written as a big-endian double.
						convBlock.Double0 = tempDT.ToOADate();
						convBlock.WriteBytes_8(buf, dataOffset, BytesOrder.BE8_87654321);
						break;
					default:
						break;
				}
				// isOk is set as soon as the guard passes, whichever case ran.
				isOk = true;
			}
			return isOk;
		}
		public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
		{
			// A buffer that is too short leaves m_IsLoaded as it was, so the return value reports
			// the previous state.
			if (dataOffset + DataSize <= buf.Length)
			{
				// Bytes that form no valid date, such as a month byte of 0 or 13, make the
				// DateTime constructor throw; the catch then marks the variable unloaded and
				// stores an error string that GetFormattedValue shows.
				try
				{
					Convert8BytesBlock convBlock = new Convert8BytesBlock();
					switch (ValueType)
					{
						case ValueTypes.DT_AKO:
							// Reads back the odd bytes written by the encoder; the zero bytes
							// between them are not checked.
							VariableValue = new DateTime(2000 + buf[dataOffset + 13], (int)buf[dataOffset + 11], (int)buf[dataOffset + 9],
								(int)buf[dataOffset + 5], (int)buf[dataOffset + 3], (int)buf[dataOffset + 1]);
							break;
						case ValueTypes.DT_SpiGr:
							// The millisecond byte is multiplied by 5, so any byte above 199 gives
							// more than 999 ms and throws into the catch below.
							VariableValue = new DateTime((buf[dataOffset + 2] << 8) | buf[dataOffset + 3], (int)buf[dataOffset + 1], (int)buf[dataOffset],
								(int)buf[dataOffset + 4], (int)buf[dataOffset + 5], (int)buf[dataOffset + 6],
								buf[dataOffset + 7] * 5);
							break;
						case ValueTypes.Date_SpiGr:
							VariableValue = new DateTime((buf[dataOffset + 2] << 8) | buf[dataOffset + 3], (int)buf[dataOffset + 1], (int)buf[dataOffset]);
							break;
						case ValueTypes.DT_SPUPG:
							VariableValue = new DateTime(2000 + BCDConverter.BCDToByte(buf[dataOffset]), (int)BCDConverter.BCDToByte(buf[dataOffset + 1]), (int)BCDConverter.BCDToByte(buf[dataOffset + 2]),
								(int)BCDConverter.BCDToByte(buf[dataOffset + 3]), (int)BCDConverter.BCDToByte(buf[dataOffset + 4]), (int)BCDConverter.BCDToByte(buf[dataOffset + 5]));
							break;
						case ValueTypes.DT_OLE:
							convBlock.LoadBytes_8(buf, dataOffset, BytesOrder.BE8_87654321);
							// FromOADate throws for doubles outside the DateTime range, which also
							// lands in the catch.
							VariableValue = DateTime.FromOADate(convBlock.Double0);
							break;
						default:
							break;
					}
					m_IsLoaded = true;
					DataFormatErrorStr = null;
				}
				catch
				{
					m_IsLoaded = false;
					DataFormatErrorStr = "Неподходящие значения для даты/времени";
				}
			}
			return (m_IsLoaded) ? 1 : 0;
		}
		public override bool CheckMinMaxDiap(string fValue)
		{
			bool isOk = true;
			// With no limits set, every value passes. The input and each limit are parsed through
			// the null-buffer path, so limits must also be written in FormatStr. An input or limit
			// that fails to parse is skipped and leaves the result true.
			if (!string.IsNullOrEmpty(MinimumValueStr) || !string.IsNullOrEmpty(MaximumValueStr))
			{
				object oVal = null;
				if (TryLoadFormattedValueAndWriteToBuf(fValue, null, 0, out oVal))
				{
					if (oVal != null)
					{
						bool isOutsideRange = false;
						object minXxx = null;
						object maxXxx = null;
						if (!string.IsNullOrEmpty(MinimumValueStr))
						{
							if (TryLoadFormattedValueAndWriteToBuf(MinimumValueStr, null, 0, out minXxx))
							{
								if (minXxx != null)
								{
									isOutsideRange = ((DateTime)oVal) < ((DateTime)minXxx);
								}
							}
						}
						// The maximum is checked only when the value is not already below the
						// minimum.
						if (!isOutsideRange)
						{
							if (!string.IsNullOrEmpty(MaximumValueStr))
							{
								if (TryLoadFormattedValueAndWriteToBuf(MaximumValueStr, null, 0, out maxXxx))
								{
									if (maxXxx != null)
									{
										isOutsideRange = ((DateTime)oVal) > ((DateTime)maxXxx);
									}
								}
							}
						}
						isOk = !isOutsideRange;
					}
				}
			}
			return isOk;
		}
		#region --- Экспорт и импорт ---

		public override string DataTypeStr { get { return ValueType.ToString(); } }
		/// <summary>
		/// Exports the loaded value as its Ticks count in eight little-endian bytes, whatever
		/// ValueType is; an unloaded variable writes nothing and returns 0. UseOutDataIfBufTooSmall
		/// may change buf and offset through its ref parameters before the write.
		/// </summary>
		public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
		{
			int size = 0;
			outData_If_BufTooSmall = null;
			if (IsLoaded)
			{
				Convert8BytesBlock bytesConv = new Convert8BytesBlock();
				bytesConv.SignedQWord0 = VariableValue.Ticks;
				UseOutDataIfBufTooSmall(ref buf, ref offset, 8, out outData_If_BufTooSmall);
				bytesConv.WriteBytes_8(buf, offset, BytesOrder.LE8_12345678);
				size = 8;
			}
			return size;
		}
		public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
		{
			object oVal = null;
			// Import accepts the 8-byte Ticks block that export writes, whatever the device format.
			if (dataSize == 8)
			{
				Convert8BytesBlock bytesConv = new Convert8BytesBlock();
				bytesConv.LoadBytes(buf, offset, dataSize);
				long Ticks = bytesConv.SignedQWord0;
				// new DateTime(long) throws for tick counts outside the DateTime range.
				oVal = new DateTime(Ticks);
			}
			return oVal;
		}
		#endregion

		public override bool? UseSpecialEditingControlForView { get { return false; } }// базовая реализация - null, значит не используется

		#region --- Устаревшие методы ---
		/// <summary>
		/// Formats the given object instead of VariableValue; input that is not a DateTime falls
		/// back to the stored decode error, or null.
		/// </summary>
		public override string GetFormattedValue(object valueObj)
		{
			string fValue = null;
			if (valueObj is DateTime)
			{
				DateTime tempDT = (DateTime)valueObj;
				fValue = string.IsNullOrEmpty(FormatStr) ? tempDT.ToString() : tempDT.ToString(FormatStr);
			}
			else if (!string.IsNullOrEmpty(DataFormatErrorStr))
			{
				fValue = DataFormatErrorStr;
			}
			return fValue;
		}
		public override Form GetSpecialViewAndEditingControl(bool viewOnly)
		{
			return new Form_ViewOrEditSlaveVarValue_DateTime(this, viewOnly);
		}
		#endregion
	}
}
