/*
 * Defines three device-variable types: floating point, single-byte-coded text and IP address. Each
 * derives from ASlaveVariable and is tagged with an IsSlaveVariableType attribute that carries a
 * group and a caption. Each type moves its value between three forms: user text
 * (GetFormattedValue, TryLoadFormattedValueAndWriteToBuf), the device layout in a packet buffer
 * (LoadDataFromBuffer, TryLoadValueAndWriteToBuf), and a fixed RAW layout (ExportAsRAW,
 * LoadFromRAW). Only reading from a packet stores a value in VariableValue and sets m_IsLoaded,
 * which the getters and ExportAsRAW check. The write and RAW-load paths only fill a buffer or
 * return an object. Copy constructors carry over configuration, limits and auto-update options,
 * not the last value read.
 */
using System;
using System.Text;
using System.Globalization;

namespace GALDELIX.DataIO
{
    [IsSlaveVariableType(VarTypeGroupsEnum.Floats, "Числа с ПТ (4,8 байт)")]
    class SlaveVar_Float : ASlaveVariable
    {
        /// <summary>
        /// The constructors use only the low byte of each value, through valueType % 256, as the
        /// bit count for the base: 0x1020 gives 32 and 0x1040 gives 64.
        /// </summary>
        public enum ValueTypes : UInt32
        {
            Float32 = 0x1020,   // 4
            Float64 = 0x1040,    // 8
        };

        public ValueTypes ValueType = ValueTypes.Float32;

        /// <summary>
        /// Holds the last value read from a packet. The Float32 case uses Float0 and the Float64
        /// case uses Double0, and the properties below read whichever matches ValueType.
        /// </summary>
        internal Convert8BytesBlock VariableValue = new Convert8BytesBlock();

        public string VariableMinValueStr;
        public string VariableMaxValue;
        
        /// <summary>
        /// When the variable is Float64, the stored double is narrowed to float, which loses
        /// precision and becomes infinity for values beyond the float range.
        /// </summary>
        public float GetAsFloat32
        {
            get {
                return (ValueType != ValueTypes.Float32) ? (float)VariableValue.Double0 : VariableValue.Float0;
            }
        }
        /// <summary>
        /// A Float32 value is widened to double exactly; a Float64 value is returned as stored.
        /// </summary>
        public double GetAsFloat64
        {
            get {
                return (ValueType != ValueTypes.Float64) ? VariableValue.Float0 : VariableValue.Double0;
            }
        }
        /// <summary>
        /// Returns QWord0 without any conversion for ValueType.
        /// </summary>
        public UInt64 GetRawAsUInt64
        {
            get {
                return VariableValue.QWord0;
            }
        }

        

        public BytesOrder BytesOrder
        {
            // The byte order is kept in m_InitOptions, one slot per size, chosen by DataSize.
            // Setting it for a size other than 2, 4 or 8 changes nothing.
            set
            {
                switch (DataSize)
                {
                    case 2: m_InitOptions.BytesOrder_2Bytes = value; break;
                    case 4: m_InitOptions.BytesOrder_4Bytes = value; break;
                    case 8: m_InitOptions.BytesOrder_8Bytes = value; break;
                }
            }
            get
            {
                // Starts from the 2-byte slot, so any size without its own case below falls back
                // to it.
                BytesOrder res = m_InitOptions.BytesOrder_2Bytes;
                switch (DataSize)
                {
                    case 4: res = m_InitOptions.BytesOrder_4Bytes; break;
                    case 8: res = m_InitOptions.BytesOrder_8Bytes; break;
                }
                return res;
            }
        }

        //------------------------------------------------
        public SlaveVar_Float(UInt32 fullAddr, ValueTypes valueType, BytesOrder bytesOrder,
            string name, string unitsName = null, string stringFormat = null)
            : base(SegmentCellType.Byte, fullAddr, (UInt32)valueType % 256, name, unitsName, stringFormat)
        {
            ValueType = valueType;
            // Runs after the base constructor has received the bit count, so the setter picks its
            // slot by this variable's DataSize, the slot later reads and writes use.
            BytesOrder    = bytesOrder;
        }
        //------------------------------------------------
        public SlaveVar_Float(UInt32 _PackedByteAddress, ValueTypes valueType, SlaveVariableInitOptions initOptions,
            string _Name, string measUnitStr, string _FormatStr)
            : base(initOptions, _PackedByteAddress, (UInt32)valueType % 256, _Name, measUnitStr, _FormatStr)
        {
            // No byte order is set here; it comes from the slots in initOptions.
            ValueType = valueType;
        }
        //------------------------------------------------
        public SlaveVar_Float(SlaveVar_Float src) :
            base(src.m_InitOptions, src.LinearBeginAddress, src.QuantityOfBits,
            string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name),
            string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr),
            string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
        {
            // Only configuration is carried over: the copy starts with a fresh VariableValue, and
            // its AutoUpdateOptions is a new object built from the source's rather than the same
            // instance.
            ValueType = src.ValueType;
            AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
            // The source's limits and default are handed through SetMaxMinAndDefault, so the copy
            // rebuilds any derived state from them.
            SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
        }
        
        //--------------------------------------------------
        public override ASlaveVariable GetVariableCopy()
        {
            return new SlaveVar_Float(this);
        }
        //--------------------------------------------------
        public override object GetValueObj()
        {
            object res = null;
            
            if (IsLoaded)
            {
                // Returns a boxed float or double matching ValueType, or null while nothing has
                // been loaded.
                switch (ValueType)
                {
                    case ValueTypes.Float32: res = VariableValue.Float0; break;
                    case ValueTypes.Float64: res = VariableValue.Double0; break;
                }
            }
            return res;
        }
        //--------------------------------------------------
        public override string GetFormattedValue()
        {
            string res = null;
            
            if (IsLoaded)
            {
                // Without FormatStr the default ToString is used. Both paths format with the
                // current culture, so the decimal separator may be a comma, which
                // TryLoadFormattedValueAndWriteToBuf accepts back.
                switch (ValueType)
                {
                    case ValueTypes.Float32: res = String.IsNullOrEmpty(this.FormatStr) ? VariableValue.Float0.ToString() : VariableValue.Float0.ToString(FormatStr); break;
                    case ValueTypes.Float64: res = String.IsNullOrEmpty(this.FormatStr) ? VariableValue.Double0.ToString() : VariableValue.Double0.ToString(FormatStr); break;
                }
            }
            return res;
        }
        //--------------------------------------------------
        public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
        {
            valueObj_IfBufIsNull = null;
            bool operation_success = false;

            // Parses into a local block, so a failed parse or write never touches VariableValue.
            Convert8BytesBlock valueTemp = new Convert8BytesBlock();
            // Parsing uses the invariant culture after every comma is replaced with a period, so
            // "1,5" and "1.5" both give 1.5. Group separators are not accepted: "1,234.5" becomes
            // "1.234.5" and fails. fValue must not be null, since Replace is called on it.
            NumberFormatInfo numberFormatInfo = NumberFormatInfo.InvariantInfo;

            switch (this.ValueType)
            {
                // NumberStyles.Float allows surrounding whitespace, a leading sign, a decimal
                // point and an exponent, as in " -2.5e3 ".
                case ValueTypes.Float32: operation_success = float.TryParse(fValue.Replace(",", numberFormatInfo.NumberDecimalSeparator), System.Globalization.NumberStyles.Float, numberFormatInfo, out valueTemp.Float0); break;
                case ValueTypes.Float64: operation_success = double.TryParse(fValue.Replace(",", numberFormatInfo.NumberDecimalSeparator), System.Globalization.NumberStyles.Float, numberFormatInfo, out valueTemp.Double0); break;
            }

            if (operation_success)
            {
                // With a buffer, the parsed block goes through TryLoadValueAndWriteToBuf, which
                // checks room and applies BytesOrder. Without one, the number is only handed back
                // boxed, which CheckMinMaxDiap uses to compare values.
                if (buf != null)
                {
                    operation_success = TryLoadValueAndWriteToBuf(valueTemp, buf, dataOffset);
                }
                else
                {
                    switch (this.ValueType)
                    {
                        case ValueTypes.Float32: valueObj_IfBufIsNull = valueTemp.Float0; break;
                        case ValueTypes.Float64: valueObj_IfBufIsNull = valueTemp.Double0; break;
                    }
                }
            }

            return operation_success;
        }
        //---------------------------------------------
        public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
        {
            // Room is checked before anything else, so a too-small buffer returns false with
            // nothing written. buf must not be null, since its Length is read.
            if (dataOffset + DataSize > buf.Length) return false;

            bool operation_success = false;

            Convert8BytesBlock valueTemp;
            // A Convert8BytesBlock is taken as is, as TryLoadFormattedValueAndWriteToBuf passes
            // it. Any other value must box exactly the matching type, so a double 1.0 given to a
            // Float32 variable returns false instead of being converted.
            if (_Value is Convert8BytesBlock)
            {
                valueTemp = (Convert8BytesBlock)_Value;
                operation_success = true;
            }
            else
            {
                valueTemp = new Convert8BytesBlock();
                switch (this.ValueType)
                {
                    case ValueTypes.Float32: if (_Value is float) { operation_success = true; valueTemp.Float0 = (float)_Value; } break;
                    case ValueTypes.Float64: if (_Value is double) { operation_success = true; valueTemp.Double0 = (double)_Value; } break;
                }
            }

            if (operation_success)
            {
                // Writes 4 or 8 bytes at dataOffset in this variable's device byte order;
                // VariableValue itself is not changed.
                switch (this.ValueType)
                {
                    case ValueTypes.Float32: valueTemp.WriteBytes_4(buf, dataOffset, this.BytesOrder); break;
                    case ValueTypes.Float64: valueTemp.WriteBytes_8(buf, dataOffset, this.BytesOrder); break;
                }
            }

            return operation_success;
        }
        //-----------------------------------------
        public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
        {
            // When the field does not fit, m_IsLoaded keeps its earlier value, so a variable
            // loaded before still returns 1 and keeps its old number.
            if (dataOffset + DataSize <= buf.Length)      // если данные пакета вошли
            {
                switch (this.ValueType)
                {
                    case ValueTypes.Float32: VariableValue.LoadBytes_4(buf, dataOffset, this.BytesOrder); break;
                    case ValueTypes.Float64: VariableValue.LoadBytes_8(buf, dataOffset, this.BytesOrder); break;
                }
                this.m_IsLoaded = true;
            }
            return m_IsLoaded ? 1 : 0;
        }
        //--------------------------------------------------
        public override bool CheckMinMaxDiap(string fValue)
        {
            // Every value passes when neither limit is set, and also when fValue itself cannot be
            // parsed.
            bool res = true;
            if (!String.IsNullOrEmpty(MinimumValueStr) || !String.IsNullOrEmpty(MaximumValueStr))
            {
                object valueTemp = null;
                // A null buffer makes the call only parse, returning the number boxed in
                // valueTemp.
                if (TryLoadFormattedValueAndWriteToBuf(fValue, null, 0, out valueTemp))
                {
                    if (valueTemp != null)
                    {
                        bool belowRange = false;
                        object minValAsObj = null;
                        object maxValAsObj = null;

                        // A limit string that fails to parse is skipped, so that bound does not
                        // constrain the value.
                        if (!String.IsNullOrEmpty(MinimumValueStr))
                            if (TryLoadFormattedValueAndWriteToBuf(MinimumValueStr, null, 0, out minValAsObj))
                                if (minValAsObj != null)
                                    switch (ValueType)
                                    {
                                        case ValueTypes.Float32: belowRange = (float)valueTemp < (float)minValAsObj; break;
                                        case ValueTypes.Float64: belowRange = (double)valueTemp < (double)minValAsObj; break;
                                    }

                        // belowRange is reused for the upper check, which runs only if the lower
                        // check passed. Example: with limits "0" and "10,5" and value "11", 11 < 0
                        // is false, then 11 > 10.5 is true, so the result is false. A NaN value
                        // compares false against both bounds and passes.
                        if (belowRange == false)
                            if (!String.IsNullOrEmpty(MaximumValueStr))
                                if (TryLoadFormattedValueAndWriteToBuf(MaximumValueStr, null, 0, out maxValAsObj))
                                    if (maxValAsObj != null)
                                        switch (ValueType)
                                        {
                                            case ValueTypes.Float32: belowRange = (float)valueTemp > (float)maxValAsObj; break;
                                            case ValueTypes.Float64: belowRange = (double)valueTemp > (double)maxValAsObj; break;
                                        }
                        res = !belowRange;
                    }
                }
            }

            return res;
        }

        public override string DataTypeStr
        {
            // Gives the enum member's name, "Float32" or "Float64".
            get { return ValueType.ToString(); }
        }

        public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
        {
            outData_If_BufTooSmall = null;
            int res = 0;
            if (IsLoaded)
            {
                // UseOutDataIfBufTooSmall takes buf and offset by ref together with the size
                // needed, and sets outData_If_BufTooSmall. The writes below go to whatever buf and
                // offset it leaves.
                UseOutDataIfBufTooSmall(ref buf, ref offset, DataSize, out outData_If_BufTooSmall);
                switch (ValueType)
                {
                    // The RAW form is always little-endian, whatever the device BytesOrder, and
                    // LoadFromRAW reads it back with the same fixed order.
                    case ValueTypes.Float32:
                        VariableValue.WriteBytes_4(buf, offset, BytesOrder.LE4_1234);
                        res = 4;
                        break;
                    case ValueTypes.Float64:
                        VariableValue.WriteBytes_8(buf, offset, BytesOrder.LE8_12345678);
                        res = 8;
                        break;
                }
            }
            // Returns the number of bytes written, 4 or 8, or 0 when nothing is loaded.
            return res;
        }

        public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
        {
            object res = null;

            // dataSize must equal DataSize, otherwise null is returned. The decoded number is only
            // returned, never stored in VariableValue.
            if ((UInt32)dataSize == DataSize)
            {
                Convert8BytesBlock temp =  new Convert8BytesBlock();
                if (ValueType == ValueTypes.Float32 && dataSize == 4)
                {
                    temp.LoadBytes_4(buf, offset, BytesOrder.LE4_1234);
                    res = temp.Float0;
                }
                if (ValueType == ValueTypes.Float64 && dataSize == 8)
                {
                    temp.LoadBytes_8(buf, offset, BytesOrder.LE8_12345678);
                    res = temp.Double0;
                }
            }

            return res;
        }
    }


    [IsSlaveVariableType(VarTypeGroupsEnum.Strings, "Строка ASCII")]
    class SlaveVar_String_ACSII : ASlaveVariable
    {

        /// <summary>
        /// Text decoded from the last packet read, cut at the first zero byte.
        /// </summary>
        public string VariableValue;

        /// <summary>
        /// Only copied between instances; the read and write paths below arrange bytes with the
        /// m_InitOptions flags instead.
        /// </summary>
        public BytesOrder BytesOrder = BytesOrder.LE4_1234;

        //------------------------------------------------
        public SlaveVar_String_ACSII(UInt32 _PackedByteAddress, byte sizeBytes, bool leastByteFirst, bool swapBytesPair,
            string _Name)
            : base(SegmentCellType.Byte, _PackedByteAddress, 8 * sizeBytes, _Name, null, null)
        {   
            // m_leastByteLast reverses the whole field and m_swapBytesPair swaps each adjacent
            // byte pair. The size in bits is 8 * sizeBytes, at most 2040 for a 255-byte field.
            m_InitOptions.m_leastByteLast = leastByteFirst;
            m_InitOptions.m_swapBytesPair = swapBytesPair;
        }
        //------------------------------------------------
        public SlaveVar_String_ACSII(SlaveVar_String_ACSII src) :
            base(src.m_InitOptions, src.LinearBeginAddress, src.QuantityOfBits, 
            string.IsNullOrEmpty(src.Name) ? null :string.Copy(src.Name),
            string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr),
            string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
        {
            this.BytesOrder = src.BytesOrder;
            AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
            SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
        }


        //------------------------------------------------
        public SlaveVar_String_ACSII(UInt32 _PackedByteAddress, SlaveVariableInitOptions initOptions, byte sizeBytes,
            string _Name)
            : base(initOptions, _PackedByteAddress, 8 * sizeBytes, _Name, null, null)
        {  
        }
        //--------------------------------------------------
        public override ASlaveVariable GetVariableCopy()
        {
            return new SlaveVar_String_ACSII(this);
        }
        //--------------------------------------------------
        public override object GetValueObj()
        {
            return IsLoaded ? VariableValue : null;
        }
        //--------------------------------------------------
        public override string GetFormattedValue()
        {
            // The stored text is returned as is, with no FormatStr applied.
            return IsLoaded ? VariableValue : null;
        }
        //--------------------------------------------------
        public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset,
            out object valueObj_IfBufIsNull)
        {
            valueObj_IfBufIsNull = null;

            // Length is counted in characters against DataSize in bytes. Code page 1251 encodes
            // one byte per character, so a string of DataSize characters exactly fills the field.
            bool operation_success = fValue.Length <= DataSize;

            if (operation_success)
            {
                // When buf is null or the field does not fit, the text is returned through
                // valueObj_IfBufIsNull and the call still reports true, with nothing written.
                if ((buf != null) && (dataOffset + DataSize <= buf.Length))
                {
                    // Zeroing first pads shorter text with zero bytes, which LoadDataFromBuffer
                    // treats as the end of the string; empty text leaves the field all zero.
                    for (int i = dataOffset; i < dataOffset + DataSize; i++)
                        buf[i] = 0;
                    if (fValue.Length != 0)
                    {
                        Encoding.GetEncoding(1251).GetBytes(fValue, 0, fValue.Length, buf, dataOffset);
                        // Here reversal comes before the pair swap, and on reading it comes after,
                        // so each path undoes the other. Example with DataSize 4 and "AB": A B 0 0
                        // becomes 0 0 B A, then 0 0 A B after the swap.
                        if (m_InitOptions.m_leastByteLast)
                        {
                            for (int i = 0; i < DataSize / 2; i++)
                            {
                                byte tt = buf[dataOffset + i];
                                buf[dataOffset + i] = buf[dataOffset + DataSize - 1 - i];
                                buf[dataOffset + DataSize - 1 - i] = tt;
                            }
                        }
                        if (m_InitOptions.m_swapBytesPair)
                        {
                            // With an odd DataSize the last byte has no partner and stays in
                            // place.
                            for (int i = dataOffset; i < dataOffset + DataSize - 1; i += 2)
                            {
                                byte tt = buf[i];
                                buf[i] = buf[i + 1];
                                buf[i + 1] = tt;
                            }
                        }
                    }
                }
                else
                    valueObj_IfBufIsNull = fValue;
            }

            return operation_success;
        }
        //---------------------------------------------
        public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
        {
            // Only a string is accepted; any other type, including null, returns false.
            if (!(_Value is string)) return false;
            object valueObj_IfBufIsNull;
            return TryLoadFormattedValueAndWriteToBuf((string)_Value, buf, dataOffset, out valueObj_IfBufIsNull);
        }
        //-----------------------------------------
        public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
        {
            if (dataOffset + DataSize <= buf.Length)      // если данные пакета вошли
            {
                // Works on a copy, so the swaps leave the packet buffer unchanged.
                byte[] temp = new byte[DataSize];
                Buffer.BlockCopy(buf, dataOffset, temp, 0, (int)DataSize);
                // Undoes the write path in reverse order, pair swap first, then full reversal.
                // Continuing the example, 0 0 A B becomes 0 0 B A, then A B 0 0, which decodes to
                // "AB".
                if (m_InitOptions.m_swapBytesPair)
                {
                    for (int i = 0; i < DataSize - 1; i += 2)
                    {
                        byte tt = temp[i];
                        temp[i] = temp[i + 1];
                        temp[i + 1] = tt;
                    }
                }
                if (m_InitOptions.m_leastByteLast)
                {
                    for (int i = 0; i < DataSize / 2; i++)
                    {
                        byte tt = temp[i];
                        temp[i] = temp[DataSize - 1 - i];
                        temp[DataSize - 1 - i] = tt;
                    }
                }
                // Text ends at the first zero byte; with none, the whole field is decoded. A field
                // starting with zero gives an empty string.
                int strLen = Array.IndexOf<byte>(temp, 0);
                if (strLen < 0) strLen = temp.Length;
                if (strLen > 0)
                    VariableValue = Encoding.GetEncoding(1251).GetString(temp, 0, strLen);
                else
                    VariableValue = string.Empty;
                m_IsLoaded = true;
            }
            return m_IsLoaded ? 1 : 0;
        }
        //--------------------------------------------------
        public override bool CheckMinMaxDiap(string fValue)
        {
            // Text has no range to check, so any value passes.
            return true;
        }

        public override string DataTypeStr
        {
            get { return "String (ASCII)"; }
        }


        public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
        {
            int res = 0;
            outData_If_BufTooSmall = null;
            if (IsLoaded)
            {
                // Output is UTF-16 little-endian, two bytes per character, not the device's
                // single-byte encoding. It goes into buf only when strictly fewer bytes are needed
                // than remain after offset. Otherwise, even on an exact fit, a new array is
                // returned through outData_If_BufTooSmall. Example: "AB" needs 4 bytes, so with 4
                // bytes remaining it goes to the out array.
                int bufLength = buf.Length - offset;
                int outBytesNum = System.Text.Encoding.Unicode.GetByteCount(VariableValue);
                if (outBytesNum < bufLength)
                {
                    outBytesNum = System.Text.Encoding.Unicode.GetBytes(VariableValue, 0, VariableValue.Length, buf, offset);
                }
                else
                {
                    outData_If_BufTooSmall = System.Text.Encoding.Unicode.GetBytes(VariableValue);
                    outBytesNum = outData_If_BufTooSmall.Length;
                }
                // Returns the byte count either way, or 0 when nothing is loaded.
                res = outBytesNum;
            }
            return res;
        }
        public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
        {
            object res = null;
            // Decoding expects UTF-16 bytes. dataSize may be up to twice DataSize, the device
            // field size in bytes, as ExportAsRAW writes two bytes per character.
            if ((UInt32)dataSize <= 2 * DataSize)
            {  
                res = System.Text.Encoding.Unicode.GetString(buf, offset, dataSize);
            }
            return res;
        }
    }

    [IsSlaveVariableType(VarTypeGroupsEnum.IPAddressOrEndPoint, "IP-Адрес")]
    class SlaveVar_IPAddress : ASlaveVariable
    {
        /// <summary>
        /// The values are bit counts, 32 and 128, passed to the base through valueType % 256; the
        /// comments beside them give the byte sizes.
        /// </summary>
        public enum ValueTypes : UInt32
        {
            IpV4    = 32,       // 4
            IpV6    = 128,      // 16
        };

        public ValueTypes ValueType = ValueTypes.IpV4;

        /// <summary>
        /// Holds the last address read; LoadDataFromBuffer sets it to null when the field does not
        /// fit.
        /// </summary>
        public System.Net.IPAddress VariableValue;


        //------------------------------------------------
        public SlaveVar_IPAddress(UInt32 _PackedByteAddress, ValueTypes valueType,
            string _Name)
            : base(SegmentCellType.Byte, _PackedByteAddress, (UInt32)valueType % 256, _Name, null, null)
        {
            ValueType = valueType;
        }
        //------------------------------------------------
        public SlaveVar_IPAddress(UInt32 _PackedByteAddress, ValueTypes valueType, SlaveVariableInitOptions initOptions,
            string _Name)
            : base(initOptions, _PackedByteAddress, (UInt32)valueType % 256, _Name, null, null)
        {
            ValueType = valueType;
        }
        //------------------------------------------------
        public SlaveVar_IPAddress(SlaveVar_IPAddress src) :
            base(src.m_InitOptions, src.LinearBeginAddress, src.QuantityOfBits, 
            string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name),
            string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr),
            string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
        {
            ValueType       = src.ValueType;
            AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
            SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
        }

        //--------------------------------------------------
        public override ASlaveVariable GetVariableCopy()
        {
            return new SlaveVar_IPAddress(this);
        }
        //--------------------------------------------------
        public override object GetValueObj()
        {
            return IsLoaded ? VariableValue : null;
        }
        //--------------------------------------------------
        public override string GetFormattedValue()
        {
            // LoadDataFromBuffer ties m_IsLoaded to VariableValue being non-null, so after a read
            // ToString is called on an address.
            return IsLoaded ? VariableValue.ToString() : null;
        }
        //--------------------------------------------------
        public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset,
            out object valueObj_IfBufIsNull)
        {
            valueObj_IfBufIsNull = null;
            bool operation_success = false;

            System.Net.IPAddress ip;
            // A buffer that is too small still returns true without writing. With a buffer given,
            // an address of the other family returns false.
            if (System.Net.IPAddress.TryParse(fValue, out ip))
            {
                operation_success = true;
                // Without a buffer no family check is made: an IPv6 text parsed for an IpV4
                // variable still returns true with that address.
                if (buf == null) valueObj_IfBufIsNull = ip;
                else
                {
                    // Summing in long keeps a large dataOffset from wrapping before the bounds
                    // test. A negative offset also skips the write.
                    long dataOffsetMax = (long)dataOffset + DataSize;
                    if (dataOffset >= 0 && dataOffsetMax <= buf.Length)
                    {
                        operation_success = TryLoadValueAndWriteToBuf(ip, buf, dataOffset);
                    }
                }
            }

            return operation_success;
        }
        //---------------------------------------------
        public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
        {
            bool operation_success = false;

            System.Net.IPAddress val = _Value as System.Net.IPAddress;
            if (val != null)
            {
                operation_success = true;
                // A null buffer, or one with no room, still leaves the result true without
                // writing; only the family check can turn it false.
                if (buf != null)
                {
                    if (dataOffset + DataSize <= buf.Length)
                    {
                        // GetAddressBytes gives the address in network order, and those bytes are
                        // copied as they are with no BytesOrder applied: 4 bytes for IPv4, 16 for
                        // IPv6.
                        byte[] valBytes = val.GetAddressBytes();
                        if ((valBytes.Length == 4 && ValueType == ValueTypes.IpV4) || (valBytes.Length == 16 && ValueType == ValueTypes.IpV6))
                        {
                            for (int i = 0; i < valBytes.Length; i++)
                                buf[dataOffset + i] = valBytes[i];
                        }
                        else operation_success = false;
                    }
                }
            }

            return operation_success;
        }
        //-----------------------------------------
        public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
        {
            // Clearing first means that a field that does not fit leaves the variable unloaded and
            // returns 0, instead of keeping an older address.
            VariableValue = null;
            if (dataOffset + DataSize <= buf.Length)      // если данные пакета вошли
            {
                // Reads 4 or 16 bytes straight from the buffer, in the same order
                // TryLoadValueAndWriteToBuf writes them.
                byte[] ipBytesAr = new byte[ValueType == ValueTypes.IpV4 ? 4 : 16];
                for (int i = 0; i < ipBytesAr.Length; i++) ipBytesAr[i] = buf[i + dataOffset];
                VariableValue = new System.Net.IPAddress(ipBytesAr);
            }
            m_IsLoaded = (VariableValue != null);
            return m_IsLoaded ? 1 : 0;
        }

        public override string DataTypeStr
        {
            // Gives "IpV4" or "IpV6".
            get { return ValueType.ToString(); }
        }

        public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
        {
            int res = 0;
            outData_If_BufTooSmall = null;
            if (IsLoaded)
            {
                // Export writes 4 or 16 address bytes; when buf has no room for them from offset,
                // they go to outData_If_BufTooSmall.
                byte[] outBytes = VariableValue.GetAddressBytes();
                res = outBytes.Length;
                UseOutDataIfBufTooSmall(ref buf, ref offset, res, out outData_If_BufTooSmall);
                for (int i = 0; i < outBytes.Length; i++)
                    buf[offset + i] = outBytes[i];
            }
            return res;
        }
        public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
        {
            object res = null;

            // dataSize must equal DataSize; the address is returned, but VariableValue is not
            // changed.
            if ((UInt32)dataSize == DataSize)
            {
                byte[] ipBytesAr = new byte[dataSize];
                for (int i = 0; i < dataSize; i++) ipBytesAr[i] = buf[offset + i];
                res = new System.Net.IPAddress(ipBytesAr);
            }

            return res;
        }


        //--------------------------------------------------
        public override bool CheckMinMaxDiap(string fValue)
        {
            // No range applies to addresses, so every value passes.
            bool res = true;

            return res;
        }
    }


}
