using System;
using System.Text;
using System.Windows.Forms;

namespace GALDELIX.DataIO
{
  [IsSlaveVariableType(VarTypeGroupsEnum.Flags, "Флаги")]
  class SlaveVar_Flags : ASlaveVariable
  {
    public enum ValueTypes : uint
    {
      F_UInt8 = 8, F_UInt16 = 16, F_UInt32 = 32, F_UInt64 = 64,
    }

    public ulong VariableValue;
    public string[] FlagValuesArray;
    public ValueTypes ValueType = ValueTypes.F_UInt8;
    public BytesOrder BytesOrder = BytesOrder.LE4_1234;

    public SlaveVar_Flags(uint fullAddr, ValueTypes valueType, BytesOrder bytesOrder, string name, string[] flagsNames)
      : base(SegmentCellType.Byte, fullAddr, (uint)valueType & 0xFF, name)
    {
      ValueType = valueType;
      this.BytesOrder = bytesOrder;
      this.FlagValuesArray = flagsNames;
    }

    public SlaveVar_Flags(uint _PackedByteAddress, ValueTypes valueType, BytesOrder bytesOrder, string _Name, int firstFlagIndex, params string[] strFlags)
              : base(SegmentCellType.Byte, _PackedByteAddress, (uint)valueType & 0xFF, _Name, (string)null)
    {
      this.ValueType = valueType;
      this.BytesOrder = bytesOrder;
      FlagValuesArray = new string[64];
      for (int fIndex = 0; fIndex < strFlags.Length; fIndex++)
        FlagValuesArray[fIndex + firstFlagIndex] = strFlags[fIndex];
    }

    public SlaveVar_Flags(SlaveVar_Flags src)
      : base(src.m_InitOptions, src.LinearBeginAddress, src.QuantityOfBits, string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name), string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr), string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
    {
      this.ValueType = src.ValueType;
      this.BytesOrder = src.BytesOrder;
      this.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(src.AutoUpdateOptions);
      SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);

      FlagValuesArray = new string[src.FlagValuesArray.Length];
      for (int fIndex = 0; fIndex < src.FlagValuesArray.Length; fIndex++)
        this.FlagValuesArray[fIndex] = src.FlagValuesArray[fIndex];
    }

    public SlaveVar_Flags(uint _PackedByteAddress, ValueTypes valueType, SlaveVariableInitOptions initOptions, string _Name, string[] flagValuesArray)
      : base(initOptions, _PackedByteAddress, (uint)valueType & 0xFF, _Name)
    {
      this.ValueType = valueType;
      this.FlagValuesArray = flagValuesArray;
    }
    public SlaveVar_Flags(uint _PackedByteAddress, ValueTypes valueType, SlaveVariableInitOptions initOptions, string _Name, int firstFlagIndex, params string[] strFlags)
      : base(initOptions, _PackedByteAddress, (uint)valueType & 0xFF, _Name)
    {
      this.ValueType = valueType;
      FlagValuesArray = new string[64];
      for (int fIndex = 0; fIndex < strFlags.Length; fIndex++)
        FlagValuesArray[fIndex + firstFlagIndex] = strFlags[fIndex];
    }

    public override ASlaveVariable GetVariableCopy()
    {
      return new SlaveVar_Flags(this);
    }

    public override object GetValueObj()
    {
      return VariableValue;
    }

    public override string GetFormattedValue()
    {
      string retVal = null;
      if (IsLoaded)
        retVal = string.Format("0x{0:X" + DataSize / 4 + "}", VariableValue);

      return retVal;
    }
    public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
    {
      valueObj_IfBufIsNull = null;
      bool isParsed = false;

      System.Globalization.NumberStyles numStyle = System.Globalization.NumberStyles.Integer;
#if !PocketPC
      numStyle = System.Globalization.NumberStyles.HexNumber;
#endif

      if (fValue.Length > 2 && fValue[0] == '0' && (fValue[1] == 'x' || fValue[1] == 'X'))
      {
        fValue = fValue.Substring(2);
        ulong temp;
        if (ulong.TryParse(fValue, numStyle, null, out temp))
        {
          if (buf != null)
            isParsed = TryLoadValueAndWriteToBuf(temp, buf, dataOffset);
          else
          {
            isParsed = true;
            valueObj_IfBufIsNull = temp;
          }
        }
      }

      return isParsed;
    }
    public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
    {
      bool retVal = false;

      ulong tempVal = 0;
      bool fromString = false;
      if (_Value is SlaveVar_Flags)
      {
        tempVal = ((SlaveVar_Flags)_Value).VariableValue;
        fromString = true;
      }
      else
        fromString = _Value != null && ulong.TryParse(_Value.ToString(), out tempVal);

      if (fromString && (dataOffset + DataSize <= buf.Length))
      {
        Convert8BytesBlock convBlock = new Convert8BytesBlock();
        convBlock.QWord0 = tempVal;

        switch (ValueType)
        {
          case ValueTypes.F_UInt8:
            buf[dataOffset] = convBlock.Byte0;
            break;

          case ValueTypes.F_UInt16:
            convBlock.WriteBytes_2(buf, dataOffset, BytesOrder);
            break;
          case ValueTypes.F_UInt32:
            convBlock.WriteBytes_4(buf, dataOffset, BytesOrder);
            break;

          case ValueTypes.F_UInt64:
            convBlock.WriteBytes_8(buf, dataOffset, BytesOrder);
            break;
        }

        retVal = true;
      }

      return retVal;
    }

    public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
    {
      Convert8BytesBlock tConv = new Convert8BytesBlock();

      if ((dataOffset + DataSize) <= buf.Length)
      {
        switch (ValueType)
        {
          case ValueTypes.F_UInt8:
            tConv.Byte0 = buf[dataOffset];
            break;
          case ValueTypes.F_UInt16:
            tConv.LoadBytes_2(buf, dataOffset, BytesOrder);
            break;
          case ValueTypes.F_UInt32:
            tConv.LoadBytes_4(buf, dataOffset, BytesOrder);
            break;
          case ValueTypes.F_UInt64:
            tConv.LoadBytes_8(buf, dataOffset, BytesOrder);
            break;
        }
        this.VariableValue = tConv.QWord0;
        this.m_IsLoaded = true;
      }

      return this.m_IsLoaded ? 1 : 0;
    }
    public override bool CheckMinMaxDiap(string fValue)
    {
      object objToSet;
      bool retVal = TryLoadFormattedValueAndWriteToBuf(fValue, null, 0, out objToSet);
      if (retVal && objToSet is ulong)
      {
        ulong val2 = (ulong)objToSet;
        ulong maxVal = 0;
        for (int fIndex = 0; fIndex < FlagValuesArray.Length; fIndex++)
        {
          if (!string.IsNullOrEmpty(FlagValuesArray[fIndex]))
            maxVal |= 1UL << fIndex;
        }

        retVal = (val2 & ~maxVal) == 0;
      }

      return retVal;
    }

    public override string DataTypeStr
    {
      get { return ValueType.ToString(); }
    }

    public override int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall)
    {
      int retVal = 0;
      outData_If_BufTooSmall = null;

      if (IsLoaded)
      {
        int quantOfBytes = 8;
        for (int fIndex = 0; fIndex < FlagValuesArray.Length; fIndex++)
        {
          quantOfBytes += 2;
          if (!string.IsNullOrEmpty(FlagValuesArray[fIndex]))
            quantOfBytes += Encoding.Unicode.GetByteCount(FlagValuesArray[fIndex]);
        }

        if (quantOfBytes <= ushort.MaxValue)
        {
          outData_If_BufTooSmall = new byte[quantOfBytes];
          Convert8BytesBlock conv = new Convert8BytesBlock();
          int curIndex = 0;

          conv.QWord0 = VariableValue;
          conv.WriteBytes_8(outData_If_BufTooSmall, curIndex, BytesOrder.LE8_12345678);
          curIndex += 8;

          for (int fIndex = 0; fIndex < FlagValuesArray.Length; fIndex++)
          {
            int strLen = 0;
            if (!string.IsNullOrEmpty(FlagValuesArray[fIndex]))
              strLen = Encoding.Unicode.GetBytes(FlagValuesArray[fIndex], 0, FlagValuesArray[fIndex].Length, outData_If_BufTooSmall, curIndex + 2);

            outData_If_BufTooSmall[curIndex++] = (byte)(strLen & 0xFF);
            outData_If_BufTooSmall[curIndex++] = (byte)(strLen >> 8);
            curIndex += strLen;
          }

          retVal = curIndex;
        }
      }

      return retVal;
    }
    public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
    {
      object loadedObj = null;
      if (dataSize > 10)
      {
        Convert8BytesBlock conv = new Convert8BytesBlock();
        int endOffset = offset + dataSize;

        conv.LoadBytes_8(buf, offset, BytesOrder.LE8_12345678);
        ulong loadedVal = conv.QWord0;
        loadedObj = loadedVal;

        offset += 8;
        int curIndex = 0;
        while (offset < endOffset)
        {
          int strLen = (buf[offset] | (buf[offset + 1] << 8));
          offset += 2;

          if (strLen != 0)
          {
            string s1 = Encoding.Unicode.GetString(buf, offset, strLen);
            FlagValuesArray[curIndex] = s1;
            offset += strLen;
          }
          else
            FlagValuesArray[curIndex] = null;

          curIndex++;
        }
      }

      return loadedObj;
    }

    public override bool? UseSpecialEditingControlForView
    {
      get { return true; }
    }
    public override string GetFormattedValue(object valueObj)
    {
      string retVal = null;

      if (valueObj is ulong)
        retVal = string.Format("0x{0:X" + DataSize / 4 + "}", valueObj);

      return retVal;
    }

    public override Form GetSpecialViewAndEditingControl(bool viewOnly)
    {
      return new GALDELIX.Forms.Form_ViewOrEditSlaveVarValue_Flags(this, viewOnly);
    }
  }
}
