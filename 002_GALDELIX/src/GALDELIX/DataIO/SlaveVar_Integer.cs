/*
 * Holds one integer value of 1, 2, 4 or 8 bytes (signed, unsigned or BCD) and converts it between
 * raw byte buffers with a configurable byte order, display text and boxed objects. Reading goes
 * through LoadDataFromBuffer into VariableValue, which GetValueObj, GetFormattedValue and the
 * GetAs properties then view. Writing goes from text through TryLoadFormattedValueAndWriteToBuf,
 * or from an object through TryLoadValueAndWriteToBuf, into LastToWriteValue and then into the
 * caller's buffer. Both values are eight-byte blocks whose byte, word, dword and qword views the
 * code reads interchangeably, so one loader of a given width serves signed, unsigned and BCD types
 * alike. The ValueType enum packs the bit width in its low byte, which the constructors hand to
 * the base class, while byte orders for 2, 4 and 8 bytes are read from m_InitOptions, except in
 * ExportAsRAW, which always writes little-endian.
 */
using System;
using System.Linq;

using System.Windows.Forms;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// The attribute files the class under the Integers group with a caption saying it covers 1, 2,
    /// 4 and 8 byte integers.
    /// </summary>
    [IsSlaveVariableType(VarTypeGroupsEnum.Integers, "Целые числа (1,2,4,8 байт)")]
    internal class SlaveVar_Integer : ASlaveVariable
    {
        #region Внутрение поля для быстрого доступа и приведения каждого типа

        /// <summary>
        /// Selects which view of the eight-byte blocks every switch below uses; it is UInt8 only
        /// until a constructor assigns the real type, and a value no switch lists falls to each
        /// default, giving null, false or the initial view.
        /// </summary>
        public ValueTypes ValueType = ValueTypes.UInt8;

        #endregion

        #region Внутрение буфер для хранения под все типы и последнее записываемое значение

        /// <summary>
        /// Value last read from a device buffer; BCD types are kept here already decoded to their
        /// decimal number, so GetValueObj and GetFormattedValue never see BCD digits.
        /// </summary>
        internal Convert8BytesBlock VariableValue = new Convert8BytesBlock();
        /// <summary>
        /// Value prepared for the next write, kept in device form: for BCD types it holds the
        /// encoded byte or word, not the decimal number typed in.
        /// </summary>
        protected Convert8BytesBlock LastToWriteValue = new Convert8BytesBlock();

        #endregion

        #region Публичные поля спецификой вывода, быстрого доступа, дополнительного формата

        public string VariableMinValueStr;
        public string VariableMaxValue;

        /// <summary>
        /// All eight bytes of the pending write value; a text parse overwrites only the bytes of
        /// the current width, so higher bytes can still carry an earlier value.
        /// </summary>
        public ulong LastToWriteValueRaw
        {
            get
            {
                return LastToWriteValue.QWord0;
            }
        }
        /// <summary>
        /// Full eight-byte view of the read value, the same as GetAsUInt64_Raw, with MaskAfterRead
        /// already applied; a load overwrites only the bytes of its width, so a negative Int8 shows
        /// only its own byte here, not a sign-extended value.
        /// </summary>
        public ulong VariableValueRaw
        {
            get
            {
                return VariableValue.QWord0;
            }
        }

        /// <summary>
        /// Narrows the read value to Int32 through the view that matches ValueType; Int32 itself
        /// takes the SignedDWord0 default. The casts for Int64, UInt32 and UInt64 keep only the low
        /// 32 bits in the default unchecked context, so a UInt32 of 0xFFFFFFFF comes back as -1.
        /// </summary>
        public Int32 GetAsInt32
        {
            get
            {
                Int32 retV = VariableValue.SignedDWord0;
                switch (ValueType)
                {
                    case ValueTypes.Int8:
                        retV = VariableValue.SignedByte0;
                        break;
                    case ValueTypes.Int16:
                        retV = VariableValue.SignedWord0;
                        break;
                    case ValueTypes.Int64:
                        retV = (Int32)VariableValue.SignedQWord0;
                        break;
                    case ValueTypes.UInt8:
                    case ValueTypes.Bcd8:
                        retV = VariableValue.Byte0;
                        break;
                    case ValueTypes.UInt16:
                    case ValueTypes.Bcd16:
                        retV = VariableValue.Word0;
                        break;
                    case ValueTypes.UInt32:
                        retV = (Int32)VariableValue.DWord0;
                        break;
                    case ValueTypes.UInt64:
                        retV = (Int32)VariableValue.QWord0;
                        break;
                    default:
                        break;
                }
                return retV;
            }
        }
        
        /// <summary>
        /// Widens with sign for signed types and without it for unsigned and BCD ones, so a byte
        /// 0xFF gives 255 as UInt8 but -1 as Int8; a UInt64 above Int64.MaxValue comes back
        /// negative through the cast.
        /// </summary>
        public Int64 GetAsInt64
        {
            get
            {
                Int64 retV = VariableValue.SignedQWord0;
                switch (ValueType)
                {
                    case ValueTypes.Int8:
                        retV = VariableValue.SignedByte0;
                        break;
                    case ValueTypes.Int16:
                        retV = VariableValue.SignedWord0;
                        break;
                    case ValueTypes.Int64:
                        retV = VariableValue.SignedQWord0;
                        break;
                    case ValueTypes.UInt8:
                    case ValueTypes.Bcd8:
                        retV = VariableValue.Byte0;
                        break;
                    case ValueTypes.UInt16:
                    case ValueTypes.Bcd16:
                        retV = VariableValue.Word0;
                        break;
                    case ValueTypes.Int32:
                        retV = VariableValue.SignedDWord0;
                        break;
                    case ValueTypes.UInt32:
                        retV = VariableValue.DWord0;
                        break;
                    case ValueTypes.UInt64:
                        retV = (Int64)VariableValue.QWord0;
                        break;
                    default:
                        break;
                }
                return retV;
            }
        }

        public ulong GetAsUInt64_Raw
        {
            get
            {
                return VariableValue.QWord0;
            }
        }

        #endregion

        #region Варианты Порядка Байт. Допускается изменять - при записи.

        /// <summary>
        /// The order is picked from m_InitOptions by DataSize: sizes 4 and 8 have their own
        /// entries, and any other size, 1 included, reports the 2-byte entry. The setter changes
        /// only the entry for a size of 2, 4 or 8, so setting it on a one-byte variable has no
        /// effect.
        /// </summary>
        public BytesOrder BytesOrder
        {
            get
            {
                BytesOrder retVal = m_InitOptions.BytesOrder_2Bytes;
                switch (DataSize)
                {
                    case 4:
                        retVal = m_InitOptions.BytesOrder_4Bytes;
                        break;
                    case 8:
                        retVal = m_InitOptions.BytesOrder_8Bytes;
                        break;
                    default:
                        break;
                }
                return retVal;
            }
            set
            {
                switch (DataSize)
                {
                    case 2:
                        m_InitOptions.BytesOrder_2Bytes = value;
                        break;
                    case 4:
                        m_InitOptions.BytesOrder_4Bytes = value;
                        break;
                    case 8:
                        m_InitOptions.BytesOrder_8Bytes = value;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Вспомогательные типы

        /// <summary>
        /// The low byte is the width in bits (0x08, 0x10, 0x20, 0x40), 0x100 marks signed types and
        /// 0x10000 marks BCD. For example Int16 is 0x110, whose low byte 0x10 gives 16 bits, and
        /// Bcd16 is 0x10010. The constructors mask with 0xFF and the text parser tests the 0x100
        /// bit.
        /// </summary>
        public enum ValueTypes : UInt32
        {
            Bcd8 = 0x00010008,
            Bcd16 = 0x00010010,
            UInt8 = 0x00000008,
            UInt16 = 0x00000010,
            UInt32 = 0x00000020,
            UInt64 = 0x00000040,
            Int8 = 0x00000108,
            Int16 = 0x00000110,
            Int32 = 0x00000120,
            Int64 = 0x00000140,
        }

        #endregion

        #region Поля для вывода без формата

        /// <summary>
        /// битовая маска: Обрезать значение после чтения!
        /// </summary>
        public Nullable<UInt64> MaskAfterRead = null;

        #endregion

        #region Конструкторы и реализация абстрактных методов

        /// <summary>
        /// The base constructor receives the width from the low byte of valueType; the BytesOrder
        /// property switches on DataSize, so it is set only after that, and it changes only the
        /// m_InitOptions entry for this variable's width.
        /// </summary>
        public SlaveVar_Integer(UInt32 fullAddr, ValueTypes valueType, BytesOrder bytesOrder, string name, string unitsName)
            : base(SegmentCellType.Byte, fullAddr, (UInt32)valueType & 0xFF, name, unitsName, null)
        {
            ValueType = valueType;
            this.BytesOrder = bytesOrder;
        }

        /// <summary>
        /// Same sequence as the constructor above, with unitsName optional and a format string that
        /// GetFormattedValue and the text parser read to choose hex.
        /// </summary>
        public SlaveVar_Integer(UInt32 fullAddr, ValueTypes valueType, BytesOrder bytesOrder, string name, string unitsName = null, string strFormatD = null)
            : base(SegmentCellType.Byte, fullAddr, (UInt32)valueType & 0xFF, name, unitsName, strFormatD)
        {
            ValueType = valueType;
            this.BytesOrder = bytesOrder;
        }

        /// <summary>
        /// Passes src's m_InitOptions, address and width to the base and copies the name, units and
        /// format strings, turning empty ones into null. Type, limits, auto-update options and mask
        /// follow below, while the read and pending values are not carried over, so the copy starts
        /// with fresh blocks.
        /// </summary>
        public SlaveVar_Integer(SlaveVar_Integer src) :
            base(
                src.m_InitOptions,
                src.LinearBeginAddress,
                src.QuantityOfBits,
                src.Name == null || src.Name == String.Empty ? null : String.Copy(src.Name),
                src.MeasUnitStr == null || src.MeasUnitStr == String.Empty ? null : String.Copy(src.MeasUnitStr),
                src.FormatStr == null || src.FormatStr == String.Empty ? null : String.Copy(src.FormatStr)
            )
        {
            ValueType = src.ValueType;
            // Limits are passed as maximum, minimum, then default.
            SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
            AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
            MaskAfterRead = src.MaskAfterRead;
        }

        /// <summary>
        /// Превентивный шаблон - не удалять.
        /// </summary>
        public SlaveVar_Integer(UInt32 _PackedByteAddress, ValueTypes valueType, SlaveVariableInitOptions initOptions, string _Name, string measUnitStr = null, string _FormatStr = null)
            : base(initOptions, _PackedByteAddress, (UInt32)valueType & 0xFF, _Name, measUnitStr, _FormatStr)
        {
            // Unlike the other constructors, the byte orders are taken as they stand in
            // initOptions and not set here.
            ValueType = valueType;
        }

        /// <summary>
        /// The copy carries the configuration but not the read value.
        /// </summary>
        public override ASlaveVariable GetVariableCopy()
        {
            SlaveVar_Integer var = new SlaveVar_Integer(this);
            return var;
        }

        /// <summary>
        /// Boxes the read value as the CLR type of its width and sign, with BCD types as byte or
        /// ushort holding the decoded number. These are exactly the boxed types
        /// TryLoadValueAndWriteToBuf accepts, so a value read here can be written back unchanged.
        /// Null until a load has succeeded.
        /// </summary>
        public override object GetValueObj()
        {
            object obj = null;
            if (IsLoaded)
            {
                switch (ValueType)
                {
                    case ValueTypes.Int8:
                        obj = VariableValue.SignedByte0;
                        break;
                    case ValueTypes.Int16:
                        obj = VariableValue.SignedWord0;
                        break;
                    case ValueTypes.Int32:
                        obj = VariableValue.SignedDWord0;
                        break;
                    case ValueTypes.Int64:
                        obj = VariableValue.SignedQWord0;
                        break;
                    case ValueTypes.UInt8:
                    case ValueTypes.Bcd8:
                        obj = VariableValue.Byte0;
                        break;
                    case ValueTypes.UInt16:
                    case ValueTypes.Bcd16:
                        obj = VariableValue.Word0;
                        break;
                    case ValueTypes.UInt32:
                        obj = VariableValue.DWord0;
                        break;
                    case ValueTypes.UInt64:
                        obj = VariableValue.QWord0;
                        break;
                    default:
                        break;
                }
            }
            return obj;
        }

        /// <summary>
        /// Формируем и отдаём пользователю значение текущей переменной (VariableValue)
        /// </summary>
        public override string GetFormattedValue()
        {
            // Null when not loaded; otherwise the view for ValueType is formatted with FormatStr,
            // or with plain ToString when FormatStr is null or empty.
            string retValue = null;
            if (IsLoaded)
            {
                switch (ValueType)
                {
                    case ValueTypes.Int8:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.SignedByte0.ToString() : VariableValue.SignedByte0.ToString(FormatStr);
                        break;
                    case ValueTypes.Int16:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.SignedWord0.ToString() : VariableValue.SignedWord0.ToString(FormatStr);
                        break;
                    case ValueTypes.Int32:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.SignedDWord0.ToString() : VariableValue.SignedDWord0.ToString(FormatStr);
                        break;
                    case ValueTypes.Int64:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.SignedQWord0.ToString() : VariableValue.SignedQWord0.ToString(FormatStr);
                        break;
                    case ValueTypes.UInt8:
                    case ValueTypes.Bcd8:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.Byte0.ToString() : VariableValue.Byte0.ToString(FormatStr);
                        break;
                    case ValueTypes.UInt16:
                    case ValueTypes.Bcd16:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.Word0.ToString() : VariableValue.Word0.ToString(FormatStr);
                        break;
                    case ValueTypes.UInt32:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.DWord0.ToString() : VariableValue.DWord0.ToString(FormatStr);
                        break;
                    case ValueTypes.UInt64:
                        retValue = string.IsNullOrEmpty(FormatStr) ? VariableValue.QWord0.ToString() : VariableValue.QWord0.ToString(FormatStr);
                        break;
                    default:
                        break;
                }
                // The 0x prefix is added only for the four plain unsigned types, and only when
                // FormatStr contains an X in either case anywhere: UInt16 0x1A with "X4" becomes
                // "0x001A", while Int16 or Bcd16 with the same format get no prefix. The text
                // parser strips this prefix again.
                if (!string.IsNullOrEmpty(FormatStr))
                {
                    if (ValueType == ValueTypes.UInt16 ||
                        ValueType == ValueTypes.UInt8 ||
                        ValueType == ValueTypes.UInt32 ||
                        ValueType == ValueTypes.UInt64)
                    {
                        if (FormatStr.Contains('X') || FormatStr.Contains('x'))
                        {
                            retValue = "0x" + retValue;
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// 1. пытаемся ПРИВЕСТИ значение fValue к LastToWriteValue и записать его в buf
        /// 2. если buf == null, то только смотрим - привелось ли, и отдаём значение в valueObj_IfBufIsNull
        /// </summary>
        /// <param name="fValue">Форматированное значение из textBox</param>
        public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
        {
            valueObj_IfBufIsNull = null;
            bool retValue = false;
            // Decimal with NumberStyles.Integer is the default, allowing surrounding whitespace
            // and a leading sign; the null provider means the current culture.
            System.Globalization.NumberStyles NStyle = System.Globalization.NumberStyles.Integer;
            // Hex is chosen only when the 0x100 signed bit is clear, which includes both BCD
            // types, and FormatStr starts with x or X; unlike GetFormattedValue, an X later in the
            // format string does not count.
            if ((((UInt32)ValueType) & 0x100) == 0 && !string.IsNullOrEmpty(FormatStr))
            {
                if (FormatStr[0] == 'x' || FormatStr[0] == 'X')
                {
                    // HexNumber accepts no prefix, so "0x1A" is cut to "1A" and parses as 26; a
                    // bare "0x" of length 2 is left as is and fails to parse.
                    NStyle = System.Globalization.NumberStyles.HexNumber;
                    // Отрезать начальное 0x
                    if (fValue.Length > 2 && fValue[0] == '0')
                        if (fValue[1] == 'x' || fValue[1] == 'X')
                            fValue = fValue.Substring(2);

                }
            }
            // Each parse writes straight into its view of LastToWriteValue, so even a check-only
            // call with buf null replaces the pending value's low bytes, and a failed TryParse
            // overwrites them with zero.
            switch (ValueType)
            {
                // BCD text is read as a number, decimal unless the format selects hex, and must be
                // below 100 for Bcd8 or 10000 for Bcd16 before it is encoded; "150" parses as a
                // byte but fails the range test and returns false.
                case ValueTypes.Bcd8:
                    if (byte.TryParse(fValue, NStyle, null, out LastToWriteValue.Byte0))
                        if (LastToWriteValue.Byte0 < 100)
                        {
                            LastToWriteValue.Byte0 = GALDELIX.BCDConverter.ByteToBCD8(LastToWriteValue.Byte0);
                            retValue = true;
                        }
                    break;
                case ValueTypes.Bcd16:
                    if (ushort.TryParse(fValue, NStyle, null, out LastToWriteValue.Word0))
                        if (LastToWriteValue.Word0 < 10000)
                        {
                            LastToWriteValue.Word0 = GALDELIX.BCDConverter.UInt16ToBCD16(LastToWriteValue.Word0);
                            retValue = true;
                        }
                    break;
                case ValueTypes.Int8:
                    retValue = sbyte.TryParse(fValue, NStyle, null, out LastToWriteValue.SignedByte0);
                    break;
                case ValueTypes.Int16:
                    retValue = Int16.TryParse(fValue, NStyle, null, out LastToWriteValue.SignedWord0);
                    break;
                case ValueTypes.Int32:
                    retValue = Int32.TryParse(fValue, NStyle, null, out LastToWriteValue.SignedDWord0);
                    break;
                case ValueTypes.Int64:
                    retValue = Int64.TryParse(fValue, NStyle, null, out LastToWriteValue.SignedQWord0);
                    break;
                case ValueTypes.UInt8:
                    retValue = byte.TryParse(fValue, NStyle, null, out LastToWriteValue.Byte0);
                    break;
                case ValueTypes.UInt16:
                    retValue = ushort.TryParse(fValue, NStyle, null, out LastToWriteValue.Word0);
                    break;
                case ValueTypes.UInt32:
                    retValue = uint.TryParse(fValue, NStyle, null, out LastToWriteValue.DWord0);
                    break;
                case ValueTypes.UInt64:
                    retValue = UInt64.TryParse(fValue, NStyle, null, out LastToWriteValue.QWord0);
                    break;
                default:
                    break;
            }
            // With a buffer, the encoded block itself goes to TryLoadValueAndWriteToBuf, which
            // takes its Convert8BytesBlock branch and only applies the byte order; without one,
            // the parsed value is boxed for the caller instead.
            if (retValue)
            {
                if (buf != null)
                { retValue = TryLoadValueAndWriteToBuf(LastToWriteValue, buf, dataOffset); }
                else
                {
                    // Bcd8 and Bcd16 have no case here, so for them the method returns true with a
                    // null object, and CheckMinMaxDiap, which compares only non-null objects, lets
                    // such values pass.
                    switch (ValueType)
                    {
                        case ValueTypes.Int8:
                            valueObj_IfBufIsNull = LastToWriteValue.SignedByte0;
                            break;
                        case ValueTypes.Int16:
                            valueObj_IfBufIsNull = LastToWriteValue.SignedWord0;
                            break;
                        case ValueTypes.Int32:
                            valueObj_IfBufIsNull = LastToWriteValue.SignedDWord0;
                            break;
                        case ValueTypes.Int64:
                            valueObj_IfBufIsNull = LastToWriteValue.SignedQWord0;
                            break;
                        case ValueTypes.UInt8:
                            valueObj_IfBufIsNull = LastToWriteValue.Byte0;
                            break;
                        case ValueTypes.UInt16:
                            valueObj_IfBufIsNull = LastToWriteValue.Word0;
                            break;
                        case ValueTypes.UInt32:
                            valueObj_IfBufIsNull = LastToWriteValue.DWord0;
                            break;
                        case ValueTypes.UInt64:
                            valueObj_IfBufIsNull = LastToWriteValue.QWord0;
                            break;
                        default:
                            break;
                    }
                }
            }
            return retValue;
        }

        public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
        {
            // dataOffset plus DataSize must fit in buf; otherwise nothing is written and false is
            // returned.
            if (dataOffset + DataSize > buf.Length)
            {
                return false;
            }
            bool retValue = false;
            // A Convert8BytesBlock is taken as already in device form and used as is, with no BCD
            // range check or encoding; parsed text and LoadFromRAW results reach the buffer this
            // way.
            if (_Value is Convert8BytesBlock)
            {
                LastToWriteValue = (Convert8BytesBlock)_Value;
                retValue = true;
            }
            else
            {
                // Any other object must be boxed exactly as ValueType's CLR type, with no
                // conversion: an int passed for a UInt16 variable fails and returns false. A new
                // block is started for each such object.
                LastToWriteValue = new Convert8BytesBlock();
                switch (ValueType)
                {
                    // BCD objects carry the decimal number, as GetValueObj gives it, and are
                    // range-checked and encoded here; 99 is accepted, 100 is rejected.
                    case ValueTypes.Bcd8:
                        if (_Value is byte)
                        {
                            LastToWriteValue.Byte0 = (byte)_Value;
                            if (LastToWriteValue.Byte0 < 100)
                            {
                                LastToWriteValue.Byte0 = GALDELIX.BCDConverter.ByteToBCD8(LastToWriteValue.Byte0);
                                retValue = true;
                            }
                        }
                        break;
                    case ValueTypes.Bcd16:
                        if (_Value is UInt16)
                        {
                            LastToWriteValue.Word0 = (UInt16)_Value;
                            if (LastToWriteValue.Word0 < 10000)
                            {
                                LastToWriteValue.Word0 = GALDELIX.BCDConverter.UInt16ToBCD16(LastToWriteValue.Word0);
                                retValue = true;
                            }
                        }
                        break;
                    case ValueTypes.Int8:
                        if (_Value is sbyte)
                        {
                            LastToWriteValue.SignedByte0 = (sbyte)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.Int16:
                        if (_Value is Int16)
                        {
                            LastToWriteValue.SignedWord0 = (Int16)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.Int32:
                        if (_Value is Int32)
                        {
                            LastToWriteValue.SignedDWord0 = (Int32)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.Int64:
                        if (_Value is Int64)
                        {
                            LastToWriteValue.SignedQWord0 = (Int64)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.UInt8:
                        if (_Value is byte)
                        {
                            LastToWriteValue.Byte0 = (byte)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.UInt16:
                        if (_Value is UInt16)
                        {
                            LastToWriteValue.Word0 = (UInt16)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.UInt32:
                        if (_Value is uint)
                        {
                            LastToWriteValue.DWord0 = (uint)_Value;
                            retValue = true;
                        }
                        break;
                    case ValueTypes.UInt64:
                        if (_Value is UInt64)
                        {
                            LastToWriteValue.QWord0 = (UInt64)_Value;
                            retValue = true;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Only the bytes of the variable's width are written, in the order stored in
            // m_InitOptions for that width; a single byte needs no order.
            if (retValue)
                switch (ValueType)
                {
                    case ValueTypes.UInt8:
                    case ValueTypes.Int8:
                    case ValueTypes.Bcd8:
                        buf[dataOffset] = LastToWriteValue.Byte0;
                        break;
                    case ValueTypes.UInt16:
                    case ValueTypes.Int16:
                    case ValueTypes.Bcd16:
                        LastToWriteValue.WriteBytes_2(buf, dataOffset, m_InitOptions.BytesOrder_2Bytes);
                        break;
                    case ValueTypes.UInt32:
                    case ValueTypes.Int32:
                        LastToWriteValue.WriteBytes_4(buf, dataOffset, m_InitOptions.BytesOrder_4Bytes);
                        break;
                    case ValueTypes.UInt64:
                    case ValueTypes.Int64:
                        LastToWriteValue.WriteBytes_8(buf, dataOffset, m_InitOptions.BytesOrder_8Bytes);
                        break;
                    default:
                        break;
                }
            return retValue;
        }


        /// <summary>
        /// Clears the loaded flag first, so a buffer too short for DataSize bytes at dataOffset, or
        /// an out-of-range BCD value, leaves the variable unloaded; returns 1 when loaded and 0
        /// otherwise.
        /// </summary>
        public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
        {
            m_IsLoaded = false;
            if (dataOffset + (int)DataSize <= buf.Length)
            {
                // BCD bytes are decoded to their decimal number before storing; a decoded result
                // of 100 or more for Bcd8, or 10000 or more for Bcd16, marks the load as failed,
                // though the decoded value stays in VariableValue.
                if (ValueType == ValueTypes.Bcd8 || ValueType == ValueTypes.Bcd16)
                {
                    switch (ValueType)
                    {
                        case ValueTypes.Bcd8:
                            VariableValue.Byte0 = buf[dataOffset];
                            VariableValue.Byte0 = GALDELIX.BCDConverter.BCDToByte(VariableValue.Byte0);
                            m_IsLoaded = VariableValue.Byte0 < 100;
                            break;
                        case ValueTypes.Bcd16:
                            VariableValue.LoadBytes_2(buf, dataOffset, m_InitOptions.BytesOrder_2Bytes);
                            VariableValue.Word0 = GALDELIX.BCDConverter.BCDToUInt16(VariableValue.Word0);
                            m_IsLoaded = VariableValue.Word0 < 10000;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Signed and unsigned types share one loader per width because the signed
                    // views read the same bytes; only the bytes of that width are overwritten.
                    switch (ValueType)
                    {
                        case ValueTypes.UInt8:
                        case ValueTypes.Int8:
                            VariableValue.Byte0 = buf[dataOffset];
                            break;
                        case ValueTypes.UInt16:
                        case ValueTypes.Int16:
                            VariableValue.LoadBytes_2(buf, dataOffset, m_InitOptions.BytesOrder_2Bytes);
                            break;
                        case ValueTypes.UInt32:
                        case ValueTypes.Int32:
                            VariableValue.LoadBytes_4(buf, dataOffset, m_InitOptions.BytesOrder_4Bytes);
                            break;
                        case ValueTypes.UInt64:
                        case ValueTypes.Int64:
                            VariableValue.LoadBytes_8(buf, dataOffset, m_InitOptions.BytesOrder_8Bytes);
                            break;
                        default:
                            break;
                    }
                    m_IsLoaded = true;
                }
                // The mask is applied to all eight bytes after any BCD decoding, so it cuts the
                // decimal number, not BCD digits; mask 0x0FFF on a UInt16 read of 0xF123 leaves
                // 0x0123. It runs whenever the bounds check passed, even if a BCD load failed.
                if (MaskAfterRead != null)
                {
                    VariableValue.QWord0 = VariableValue.QWord0 & (UInt64)MaskAfterRead;
                }
            }
            return (m_IsLoaded ? 1 : 0);
        }

        /// <summary>
        /// Returns true when no limit is set or when fValue itself does not parse; otherwise fValue
        /// and each non-empty limit string go through the same parser and FormatStr, so with a hex
        /// format the limits are read as hex too. Every parse here overwrites LastToWriteValue, so
        /// afterwards it holds the last string parsed.
        /// </summary>
        public override bool CheckMinMaxDiap(string fValue)
        {
            bool retV = true;
            if (!string.IsNullOrEmpty(MinimumValueStr) || !string.IsNullOrEmpty(MaximumValueStr))
            {
                object valueObj = null;
                if (TryLoadFormattedValueAndWriteToBuf(fValue, null, 0, out valueObj))
                {
                    if (valueObj != null)
                    {
                        bool bInValid = false;
                        object minValueObj = null, maxValueObj = null;
                        // An unparseable limit is skipped; for Int16 with limits "-10" and "100",
                        // the value "150" passes this minimum test and fails the maximum test
                        // below, which runs only when this one passed.
                        if (!string.IsNullOrEmpty(MinimumValueStr) && TryLoadFormattedValueAndWriteToBuf(MinimumValueStr, null, 0, out minValueObj) && minValueObj != null)
                        {
                            switch (ValueType)
                            {
                                case ValueTypes.Int8:
                                    bInValid = ((SByte)valueObj) < ((SByte)minValueObj);
                                    break;
                                case ValueTypes.Int16:
                                    bInValid = ((Int16)valueObj) < ((Int16)minValueObj);
                                    break;
                                case ValueTypes.Int32:
                                    bInValid = ((Int32)valueObj) < ((Int32)minValueObj);
                                    break;
                                case ValueTypes.Int64:
                                    bInValid = ((Int64)valueObj) < ((Int64)minValueObj);
                                    break;
                                case ValueTypes.UInt8:
                                case ValueTypes.Bcd8:
                                    bInValid = ((Byte)valueObj) < ((Byte)minValueObj);
                                    break;
                                case ValueTypes.UInt16:
                                case ValueTypes.Bcd16:
                                    bInValid = ((UInt16)valueObj) < ((UInt16)minValueObj);
                                    break;
                                case ValueTypes.UInt32:
                                    bInValid = ((UInt32)valueObj) < ((UInt32)minValueObj);
                                    break;
                                case ValueTypes.UInt64:
                                    bInValid = ((UInt64)valueObj) < ((UInt64)minValueObj);
                                    break;
                                default:
                                    break;
                            }
                        }
                        if (!bInValid && !string.IsNullOrEmpty(MaximumValueStr) && TryLoadFormattedValueAndWriteToBuf(MaximumValueStr, null, 0, out maxValueObj) && maxValueObj != null)
                        {
                            switch (ValueType)
                            {
                                case ValueTypes.Int8:
                                    bInValid = ((SByte)valueObj) > ((SByte)maxValueObj);
                                    break;
                                case ValueTypes.Int16:
                                    bInValid = ((Int16)valueObj) > ((Int16)maxValueObj);
                                    break;
                                case ValueTypes.Int32:
                                    bInValid = ((Int32)valueObj) > ((Int32)maxValueObj);
                                    break;
                                case ValueTypes.Int64:
                                    bInValid = ((Int64)valueObj) > ((Int64)maxValueObj);
                                    break;
                                case ValueTypes.UInt8:
                                case ValueTypes.Bcd8:
                                    bInValid = ((Byte)valueObj) > ((Byte)maxValueObj);
                                    break;
                                case ValueTypes.UInt16:
                                case ValueTypes.Bcd16:
                                    bInValid = ((UInt16)valueObj) > ((UInt16)maxValueObj);
                                    break;
                                case ValueTypes.UInt32:
                                    bInValid = ((UInt32)valueObj) > ((UInt32)maxValueObj);
                                    break;
                                case ValueTypes.UInt64:
                                    bInValid = ((UInt64)valueObj) > ((UInt64)maxValueObj);
                                    break;
                                default:
                                    break;
                            }
                        }
                        retV = !bInValid;
                    }
                }
            }

            return retV;
        }
        #endregion

        #region Методы: тип данных и RAW-экспорт/импорт
        /// <summary>
        /// The enum member name, such as "Int16" or "Bcd8".
        /// </summary>
        public override string DataTypeStr
        {
            get
            {
                return ValueType.ToString();
            }
        }
        /// <summary>
        /// Запись загруженного значения в буфер байт (порядок LE) со смещения offset.
        /// Возвращает размер данных в байтах.
        /// </summary>
        public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
        {
            // Stays 0, with nothing written, when no value is loaded.
            int retV = 0;
            outData_If_BufTooSmall = null;
            if (IsLoaded)
            {
                // buf and offset go in by ref, so the writes below land in whatever buffer and at
                // whatever offset this call leaves; DataSize is the byte count returned.
                UseOutDataIfBufTooSmall(ref buf, ref offset, DataSize, out outData_If_BufTooSmall);
                retV = DataSize;
                // The order is fixed little-endian whatever m_InitOptions holds: 16-bit values are
                // written Byte0 then Byte1 and wider ones with the LE orders. BCD types export the
                // decoded number held in VariableValue, not BCD digits.
                switch (ValueType)
                {
                    case ValueTypes.UInt8:
                    case ValueTypes.Int8:
                    case ValueTypes.Bcd8:
                        buf[offset] = VariableValue.Byte0;
                        break;
                    case ValueTypes.UInt16:
                    case ValueTypes.Int16:
                    case ValueTypes.Bcd16:
                        buf[offset] = VariableValue.Byte0;
                        buf[offset + 1] = VariableValue.Byte1;
                        break;
                    case ValueTypes.UInt32:
                    case ValueTypes.Int32:
                        VariableValue.WriteBytes_4(buf, offset, GALDELIX.BytesOrder.LE4_1234);
                        break;
                    case ValueTypes.UInt64:
                    case ValueTypes.Int64:
                        VariableValue.WriteBytes_8(buf, offset, GALDELIX.BytesOrder.LE8_12345678);
                        retV = 8;
                        break;
                    default:
                        break;
                }
            }
            return retV;
        }

        /// <summary>
        /// Чтение значения из байт в Convert8BytesBlock
        /// </summary>
        public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
        {
            object retV = null;
            // Only a block of exactly DataSize bytes is accepted, otherwise null is returned; the
            // bytes go into a new block rather than VariableValue, and TryLoadValueAndWriteToBuf
            // takes such a block through its Convert8BytesBlock branch.
            if (dataSize == DataSize)
            {
                var c8BB = new Convert8BytesBlock();
                c8BB.LoadBytes(buf, offset, dataSize);
                retV = c8BB;
            }
            return retV;
        }
        #endregion

    }
}
