/*
 * Shows a device integer as a name from ValuesMap and turns a chosen name back into that integer.
 * The integer is one, two or four bytes wide, signed or unsigned according to ValueType, with byte
 * order set by BytesOrder. LoadDataFromBuffer decodes into VariableValue, and GetFormattedValue
 * looks the number up in ValuesMap, falling back to the plain number. Editing goes through
 * TryLoadFormattedValueAndWriteToBuf, which finds the key for a name and passes it to
 * TryLoadValueAndWriteToBuf for encoding. Writes and RAW import accept only numbers that are keys
 * of ValuesMap, while reads accept any number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GALDELIX.Forms;


namespace GALDELIX.DataIO
{
	[IsSlaveVariableType(VarTypeGroupsEnum.Enums, "Перечисления")]
	class SlaveVar_Enums : ASlaveVariable
	{
		//----------------------------------------------------------------------------------
		public enum ValueTypes : uint
		{
			//в битах
			E_UInt8 = 8,
			E_UInt16 = 16,
			E_UInt32 = 32,
			/// <summary>
			/// Adding 0x100 marks a signed type. The base constructor masks it off with &amp; 0xFF,
			/// so E_Int8 and E_UInt8 both give an 8-bit field. SignedInt16 has the same value as
			/// E_Int16.
			/// </summary>
			E_Int8 = 0x100 + E_UInt8,
			E_Int16 = 0x100 + E_UInt16,
			SignedInt16 = E_Int16,
			E_Int32 = 0x100 + E_UInt32,
		}

		//----------------------------------------------------------------------------------
		public long VariableValue;

		public ValueTypes ValueType = ValueTypes.E_UInt8;
		/// <summary>
		/// Only the two- and four-byte types use this; the single-byte types ignore it.
		/// </summary>
		public BytesOrder BytesOrder = BytesOrder.LE4_1234;

		/// <summary>
		/// Keys are device numbers and values are the names shown; the list is kept sorted by key.
		/// </summary>
		public SortedList<long, string> ValuesMap;

		/// <summary>
		/// Keeps the given map by reference, so later changes to that list show through here; the
		/// copy constructor, by contrast, builds its own list.
		/// </summary>
		public SlaveVar_Enums(uint _PackedByteAddress, ValueTypes valueType, BytesOrder bytesOrder,
			string _Name, SortedList<long, string> valuesMapRef)
			: base(SegmentCellType.Byte, _PackedByteAddress, (uint)valueType & 0xFF, _Name, null, null)
		{
			this.ValueType = valueType;
			this.BytesOrder = bytesOrder;
			this.ValuesMap = valuesMapRef;
		}
		/// <summary>
		/// Numbers the names consecutively from firstValue, so firstValue 1 with Off and On gives 1
		/// = Off and 2 = On.
		/// </summary>
		public SlaveVar_Enums(uint _PackedByteAddress, ValueTypes valueType, BytesOrder bytesOrder,
			string _Name, long firstValue, params string[] strValues)
			: base(SegmentCellType.Byte, _PackedByteAddress, (uint)valueType & 0xFF, _Name, null, null)
		{
			this.ValueType = valueType;
			this.BytesOrder = bytesOrder;
			ValuesMap = new SortedList<long, string>(strValues.Length);
			for (int i = 0; i < strValues.Length; i++)
			{
				ValuesMap.Add(firstValue++, strValues[i]);
			}
		}
		public SlaveVar_Enums(SlaveVar_Enums src)
			: base(src.m_InitOptions, src.LinearBeginAddress,
				src.QuantityOfBits,
				string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name),
				string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr),
				string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
		{
			ValueType = src.ValueType;
			this.BytesOrder = src.BytesOrder;
			AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
			SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
			ValuesMap = new SortedList<long, string>(src.ValuesMap);
		}

		/// <summary>
		/// The two initOptions constructors take no byte order, so BytesOrder keeps its initializer
		/// value LE4_1234.
		/// </summary>
		public SlaveVar_Enums(uint _PackedByteAddress, ValueTypes valueType,
			SlaveVariableInitOptions initOptions,
			string _Name, SortedList<long, string> valuesMapRef)
			: base(initOptions, _PackedByteAddress, (uint)valueType & 0xFF, _Name, null, null)
		{
			this.ValueType = valueType;
			this.ValuesMap = valuesMapRef;
		}
		public SlaveVar_Enums(uint _PackedByteAddress, ValueTypes valueType,
			SlaveVariableInitOptions initOptions,
			string _Name, long firstValue, params string[] strValues)
			: base(initOptions, _PackedByteAddress, (uint)valueType & 0xFF, _Name, null, null)
		{
			this.ValueType = valueType;
			ValuesMap = new SortedList<long, string>(strValues.Length);
			for (int i = 0; i < strValues.Length; i++)
			{
				ValuesMap.Add(firstValue++, strValues[i]);
			}
		}
		public override ASlaveVariable GetVariableCopy()
		{
			return new SlaveVar_Enums(this);
		}
		public override object GetValueObj()
		{
			// Returns the number even before a load, when it is still 0.
			return VariableValue;
		}
		public override string GetFormattedValue()
		{
			string fValue = null;
			if (IsLoaded)
			{
				// A number missing from the map, such as 7 when the keys are 1 and 2, is shown as
				// "7".
				if (!ValuesMap.TryGetValue(VariableValue, out fValue))
				{
					fValue = VariableValue.ToString();
				}
			}
			return fValue;
		}
		public override bool TryLoadFormattedValueAndWriteToBuf(string fValue,
			byte[] buf, int dataOffset,
			out object valueObj_IfBufIsNull)
		{
			valueObj_IfBufIsNull = null;
			// Looks up by name. IndexOfValue returns the first match in key order, so a name
			// listed twice maps to its smallest key, and an unknown name fails. With a buffer that
			// is too short, nothing is written and the result is false; with a null buffer, the
			// key comes back through the out parameter.
			int valIndex = ValuesMap.IndexOfValue(fValue);
			bool isOk = false;
			if (valIndex >= 0)
			{
				long numVal = ValuesMap.Keys[valIndex];
				if (buf != null)
				{
					if (dataOffset + DataSize <= buf.Length)
					{
						isOk = TryLoadValueAndWriteToBuf(numVal, buf, dataOffset);
					}
				}
				else
				{
					isOk = true;
					valueObj_IfBufIsNull = numVal;
				}
			}
			return isOk;
		}

		public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
		{
			bool isOk = false;
			if (_Value is SlaveVar_Enums)
			{
				_Value = ((SlaveVar_Enums)_Value).VariableValue;
			}
			if ((_Value is long) && (buf != null) && (dataOffset + DataSize <= buf.Length))
			{
				long numVal = (long)_Value;
				// Numbers that are not in the map are refused without touching buf.
				if (ValuesMap.ContainsKey(numVal))
				{
					Convert8BytesBlock convBlock = new Convert8BytesBlock();
					switch (ValueType)
					{
						// The casts keep only the low bits, so with E_Int8 the value -1 is written
						// as 0xFF.
						case ValueTypes.E_Int8:
							convBlock.SignedByte0 = (sbyte)numVal;
							buf[dataOffset] = convBlock.Byte0;
							break;
						case ValueTypes.E_UInt8:
							buf[dataOffset] = (byte)numVal;
							break;
						case ValueTypes.E_Int16:
							convBlock.SignedWord0 = (short)numVal;
							convBlock.WriteBytes_2(buf, dataOffset, BytesOrder);
							break;
						case ValueTypes.E_UInt16:
							convBlock.Word0 = (ushort)numVal;
							convBlock.WriteBytes_2(buf, dataOffset, BytesOrder);
							break;
						case ValueTypes.E_Int32:
							convBlock.SignedDWord0 = (int)numVal;
							convBlock.WriteBytes_4(buf, dataOffset, BytesOrder);
							break;
						case ValueTypes.E_UInt32:
							convBlock.DWord0 = (uint)numVal;
							convBlock.WriteBytes_4(buf, dataOffset, BytesOrder);
							break;
						default:
							break;
					}
					isOk = true;
				}
			}
			return isOk;
		}
		public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
		{
			// The decoded value is not checked against ValuesMap, and a buffer that is too short
			// leaves m_IsLoaded unchanged.
			if (dataOffset + DataSize <= buf.Length)
			{
				Convert8BytesBlock convBlock = new Convert8BytesBlock();
				switch (ValueType)
				{
					// Signed types extend the sign, so byte 0xFF reads as -1 for E_Int8 and as 255
					// for E_UInt8.
					case ValueTypes.E_Int8:
						convBlock.Byte0 = buf[dataOffset];
						VariableValue = convBlock.SignedByte0;
						break;
					case ValueTypes.E_UInt8:
						VariableValue = buf[dataOffset];
						break;
					case ValueTypes.E_Int16:
						convBlock.LoadBytes_2(buf, dataOffset, BytesOrder);
						VariableValue = convBlock.SignedWord0;
						break;
					case ValueTypes.E_UInt16:
						convBlock.LoadBytes_2(buf, dataOffset, BytesOrder);
						VariableValue = convBlock.Word0;
						break;
					case ValueTypes.E_Int32:
						convBlock.LoadBytes_4(buf, dataOffset, BytesOrder);
						VariableValue = convBlock.SignedDWord0;
						break;
					case ValueTypes.E_UInt32:
						convBlock.LoadBytes_4(buf, dataOffset, BytesOrder);
						VariableValue = convBlock.DWord0;
						break;
					default:
						break;
				}
				m_IsLoaded = true;
			}
			return (m_IsLoaded) ? 1 : 0;
		}
		public override bool CheckMinMaxDiap(string fValue)
		{
			// Range checking here means membership: only a name present in ValuesMap passes,
			// compared exactly.
			return ValuesMap.ContainsValue(fValue);
		}
		#region --- Экспорт и импорт ---

		public override string DataTypeStr { get { return ValueType.ToString(); } }
		/// <summary>
		/// Exports the number as eight little-endian bytes, whatever ValueType is; an unloaded
		/// variable writes nothing and returns 0.
		/// </summary>
		public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
		{
			int size = 0;
			outData_If_BufTooSmall = null;
			if (IsLoaded)
			{
				Convert8BytesBlock bytesConv = new Convert8BytesBlock();
				bytesConv.SignedQWord0 = VariableValue;
				UseOutDataIfBufTooSmall(ref buf, ref offset, 8, out outData_If_BufTooSmall);
				bytesConv.WriteBytes_8(buf, offset, BytesOrder.LE8_12345678);
				size = 8;
			}
			return size;
		}
		public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
		{
			object oVal = null;
			// Reads the same eight bytes back and returns null unless the number is a key of
			// ValuesMap.
			if (dataSize == 8)
			{
				Convert8BytesBlock bytesConv = new Convert8BytesBlock();
				bytesConv.LoadBytes_8(buf, offset, BytesOrder.LE8_12345678);
				long val = bytesConv.SignedQWord0;
				if (ValuesMap.ContainsKey(val))
				{
					oVal = val;
				}
			}
			return oVal;
		}
		#endregion

		public override bool? UseSpecialEditingControlForView { get { return false; } }// базовая реализация - null, значит не используется

		#region --- Устаревшие методы ---
		/// <summary>
		/// Formats a given long the same way as GetFormattedValue; any other type gives null.
		/// </summary>
		public override string GetFormattedValue(object valueObj)
		{
			string fValue = null;
			if (valueObj is long)
			{
				if (!ValuesMap.TryGetValue((long)valueObj, out fValue))
				{
					fValue = valueObj.ToString();
				}
			}
			return fValue;
		}
		public override Form GetSpecialViewAndEditingControl(bool viewOnly)
		{
			return new Form_ViewOrEditSlaveVarValue_EnumStr(this);
		}
		#endregion
	}
}
