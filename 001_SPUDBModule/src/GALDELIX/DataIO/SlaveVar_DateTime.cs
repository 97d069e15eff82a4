/*
 * Maps a date-time variable between text, a DateTime and a 14-byte record in a shared byte buffer.
 * In the DT_AKO layout, second, minute, hour, day, month and year minus 2000 each sit in the odd
 * byte of a two-byte slot. The even bytes are zero, and the slot at offsets 6–7 is all zeros.
 * Parsed text is either written into a buffer or, when no usable buffer is given, handed back as a
 * DateTime; CheckMinMaxDiap relies on that second path to compare against its limits.
 * LoadValueFromBuf sets ValueIsLoaded, which gates what GetValueObj and GetFormattedValue return.
 */
using SPU33Common;
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Globalization;

namespace GALDELIX.DataIO {
	[IsSlaveVariableType(VarTypeGroupsEnum.Floats, "Числа с ПТ (4,8 байт)")]
	internal class SlaveVar_DateTime : ASlaveVariable
	{
		public DateTime VariableValue;
		public string VariableMinValueStr;
		public string VariableMaxValue;

		/// <summary>
		/// Only the low eight bits of the enum value reach the base constructor. An empty format
		/// falls back to a pattern that matches the six fields the record stores.
		/// </summary>
		public SlaveVar_DateTime(uint _PackedByteAddress, ValueTypes valueType, string _Name, string _FormatStr) :
			base(_PackedByteAddress, (uint)valueType & 255, _Name, null, string.IsNullOrEmpty(_FormatStr) ? "yyyy.MM.dd HH:mm:ss" : _FormatStr)
		{
			ValueType = valueType;
		}


		public enum ValueTypes : uint
		{
			DT_AKO = 65810U,
		}

		public ValueTypes ValueType = ValueTypes.DT_AKO;
		public BytesOrder BytesOrder = BytesOrder.LowHighByteOrder;

		public override System.Object GetValueObj()
		{
			if (!ValueIsLoaded) {
				return null;
			}
			return VariableValue;
		}

		public override string GetFormattedValue()
		{
			string retValue = null;
			if (ValueIsLoaded) {
				retValue = string.IsNullOrEmpty(FormatStr) ? (VariableValue.ToString()) : (VariableValue.ToString(FormatStr));
			}
			return retValue;
		}

		public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
		{
			valueObj_IfBufIsNull = null;
			bool retValue = false;
			{
				DateTime ret;
				// A null provider means the current culture is used. The text must match FormatStr
				// exactly, or parsing fails and nothing is written.
				retValue = DateTime.TryParseExact(fValue, FormatStr, null, DateTimeStyles.AssumeLocal, out ret);
				if (retValue) {
					// A null buffer, or one too short for DataSize from this offset, still returns
					// true and yields the parsed value instead of writing it.
					if (buf != null && dataOffset + DataSize <= buf.Length) {
						retValue = TryLoadValueAndWriteToBuf(ret, buf, dataOffset);
					} else {
						valueObj_IfBufIsNull = ret;
					}
				}

			}
			return retValue;
		}

		public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
		{
			bool retValue = false;
			if (_Value is DateTime && buf != null) {
				if (dataOffset + DataSize <= buf.Length) {
					DateTime value = (DateTime)_Value;
					switch (ValueType) {
						case ValueTypes.DT_AKO:
							buf[dataOffset] = 0;
							buf[dataOffset + 1] = (byte)value.Second;
							buf[dataOffset + 2] = 0;
							buf[dataOffset + 3] = (byte)value.Minute;
							buf[dataOffset + 4] = 0;
							buf[dataOffset + 5] = (byte)value.Hour;
							buf[dataOffset + 6] = 0;
							buf[dataOffset + 7] = 0;
							buf[dataOffset + 8] = 0;
							buf[dataOffset + 9] = (byte)value.Day;
							buf[dataOffset + 10] = 0;
							buf[dataOffset + 11] = (byte)value.Month;
							buf[dataOffset + 12] = 0;
							// Only two-digit offsets from 2000 fit: 2024 is stored as 24, and
							// years outside 2000–2255 wrap when cast to byte.
							buf[dataOffset + 13] = (byte)(value.Year - 2000);
							retValue = true;
							break;
					}
				}
			}
			return retValue;
		}

		public override void LoadValueFromBuf(byte[] buf, int dataOffset)
		{
			if (dataOffset + DataSize <= buf.Length) {
				try {
					switch (ValueType) {
						case ValueTypes.DT_AKO:
							// Bytes that form no valid date, such as a month of 0, make the
							// constructor throw. The catch then clears ValueIsLoaded and leaves
							// the old VariableValue in place. A buffer that is too short changes
							// nothing at all.
							VariableValue = new DateTime((int)2000 + buf[dataOffset + 13], buf[dataOffset + 11], buf[dataOffset + 9], buf[dataOffset + 5], buf[dataOffset + 3], buf[dataOffset + 1]);
							break;
					}
					ValueIsLoaded = true;
				} catch {
					ValueIsLoaded = false;
				}
			}
		}

		public override bool CheckMinMaxDiap(string fValue)
		{
			// Returns true when the text lies within the limits; with no limits set, or when the
			// text does not parse, it passes without a check.
			bool inRange = true;
			if (!string.IsNullOrEmpty(MinimumValueStr) || !string.IsNullOrEmpty(MaximumValueStr)) {
				object val_Orig = null;
				{
					if (TryLoadFormattedValueAndWriteToBuf(fValue, null, 0, out val_Orig) && val_Orig != null) {
						bool MaxLessThanMin = false;
						object min = null;
						object max = null;

						if (!string.IsNullOrEmpty(MinimumValueStr) && TryLoadFormattedValueAndWriteToBuf(MinimumValueStr, null, 0, out min) && min != null) {
							// The maximum is checked only if the value is not already below the
							// minimum. A limit that fails to parse is simply skipped.
							MaxLessThanMin = (DateTime)val_Orig < (DateTime)min;
						}
						if (!MaxLessThanMin && !string.IsNullOrEmpty(MaximumValueStr) && TryLoadFormattedValueAndWriteToBuf(MaximumValueStr, null, 0, out max) && max != null) {
							MaxLessThanMin = (DateTime)val_Orig > (DateTime)max;
						}
						inRange = !MaxLessThanMin;
					}
				}
			}
			return inRange;
		}

		public override string DataTypeStr {
			get { return ValueType.ToString(); }
		}
	}
}
