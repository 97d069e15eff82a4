/*
 * Holds the metadata and small data carriers used around slave devices and their I/O. Attribute
 * classes attach fixed descriptions to types and fields: variable type groups, device
 * implementations with their UI control and instrument forms, and instrument forms with menu data.
 * SlaveVariableInitOptions holds the byte order and cell storage choices for a variable, and packs
 * its access and report switches into one bit-flag field. SlaveVariable_AutoUpdateOptions keys an
 * auto-update entry by a CRC32 of its group name plus short name. The event-argument classes carry
 * timestamps, channel state, traffic details and transaction outcomes to event subscribers.
 */
namespace GALDELIX.DataIO
{
    using System;
    using System.Text;

    using GALDELIX.Hash;
    using System.Drawing.Imaging;


    /// <summary>
    /// Должен быть атрибутом классов описывающих различные типы SlaveDevice,
    /// а также полей класса SlaveDevice_v3 в которых хранятся ссылки на
    /// экземпляры тех классов для указания типа SlaveDevice
    /// </summary>
    class IsSlaveVariableType : Attribute
    {
        public readonly VarTypeGroupsEnum VarTypeGroup;

        public readonly string Description;

        public IsSlaveVariableType(VarTypeGroupsEnum _VarTypeGroup, string descr)
        {
            VarTypeGroup = _VarTypeGroup;
            Description = descr;
        }
    }

    /// <summary>
    /// Attribute that carries only a description string, fixed at construction.
    /// </summary>
    class SWApplicableInfo : Attribute
    {
        public readonly string Description;

        public SWApplicableInfo(string descr) { Description = descr; }
    }

    /// <summary>
    /// Attribute that ties a device implementation to its visual control type, device family,
    /// display name, instrument form types, feature flags and optional image bytes; every field is
    /// readonly and set once by one of the two constructors.
    /// </summary>
    class I_Am_SlaveDeviceImpl : Attribute
    {
        public readonly Type MyVisualControlType;
        public readonly AvailableDevicesFamiliesEnum MyDevicesGroup;
        public readonly System.String DeviceName;
        public readonly Type[] InstrumentsForms;
        public readonly FeaturesFlagsEnum FeaturesFlags;
        /// <summary>
        /// Stays null unless the six-argument constructor receives a value for it.
        /// </summary>
        public readonly byte[] DeviceTypePngImage64;

        /// <summary>
        /// The short constructor sets FeaturesFlags to NoFeatures and leaves DeviceTypePngImage64
        /// null, so attribute usages that name no features get an empty flag set.
        /// </summary>
        public I_Am_SlaveDeviceImpl(Type _MyVisualControlType, AvailableDevicesFamiliesEnum _MyDevicesGroup, string _DeviceName, Type[] instrumentsForms)
        {
            MyVisualControlType = _MyVisualControlType;
            MyDevicesGroup = _MyDevicesGroup;
            DeviceName = _DeviceName;
            InstrumentsForms = instrumentsForms;
            FeaturesFlags = FeaturesFlagsEnum.NoFeatures;
        }

        public I_Am_SlaveDeviceImpl(Type _MyVisualControlType, AvailableDevicesFamiliesEnum _MyDevicesGroup, string _DeviceName, Type[] instrumentsForms, FeaturesFlagsEnum features, byte[] _DeviceTypePngImage64 = null)
        {
            MyVisualControlType = _MyVisualControlType;
            MyDevicesGroup = _MyDevicesGroup;
            DeviceName = _DeviceName;
            InstrumentsForms = instrumentsForms;
            FeaturesFlags = features;
            DeviceTypePngImage64 = _DeviceTypePngImage64;
        }
    }

    /// <summary>
    /// Attribute describing one instrument form: which software application it applies to, its
    /// display name, its tooltip and optional menu icon bytes, which default to null.
    /// </summary>
    class ASlaveDeviceInstrumentForm : Attribute
    {
        public readonly SoftwareApplicationEnum Applicable;
        public readonly string Name;
        public readonly string ToolTip;
        public readonly byte[] MenuIcon;

        public ASlaveDeviceInstrumentForm(SoftwareApplicationEnum applicable, string name, string toolTip, byte[] menuIcon = null)
        {
            Applicable = applicable;
            Name = name;
            ToolTip = toolTip;
            MenuIcon = menuIcon;
        }
    }

    /// <summary>
    /// Construction settings for a slave variable: how its value is stored in a segment cell, the
    /// byte order used for 2-, 4- and 8-byte values, and a set of access and report bits kept in
    /// one flag field.
    /// </summary>
    class SlaveVariableInitOptions
    {
        public BytesOrder BytesOrder_2Bytes;

        public BytesOrder BytesOrder_4Bytes;

        public BytesOrder BytesOrder_8Bytes;

        public SegmentCellType CellStoreType;

        public bool m_leastByteLast;

        public bool m_swapBytesPair;

        /// <summary>
        /// Starts as CanRead alone, so a fresh options object is readable, not writable, not hidden
        /// and in no report until a property below changes it.
        /// </summary>
        protected SpecialApplicableOfSlaveVar m_SpecialApplicableOfSlaveVar = SpecialApplicableOfSlaveVar.CanRead;

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned directly.
        /// </summary>
        public ASlaveVariable VarToWritePassword;

        public SlaveVariableInitOptions(SegmentCellType _CellStoreType, BytesOrder _BytesOrder_2Bytes, BytesOrder _BytesOrder_4Bytes, BytesOrder _BytesOrder_8Bytes)
        {
            CellStoreType = _CellStoreType;
            BytesOrder_2Bytes = _BytesOrder_2Bytes;
            BytesOrder_4Bytes = _BytesOrder_4Bytes;
            BytesOrder_8Bytes = _BytesOrder_8Bytes;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: enums and bools become independent, but the copy
        /// shares the same VarToWritePassword object as the original.
        /// </summary>
        public SlaveVariableInitOptions GetCopy()
        {
            SlaveVariableInitOptions v = this.MemberwiseClone() as SlaveVariableInitOptions;
            return v;
        }

        public SpecialApplicableOfSlaveVar SpecialApplicableOfSlaveVar
        {
            get { return m_SpecialApplicableOfSlaveVar; }
            set { m_SpecialApplicableOfSlaveVar = value; }
        }

        /// <summary>
        /// Each bool property below reads or changes exactly one bit of
        /// m_SpecialApplicableOfSlaveVar, setting it with OR and clearing it with AND-NOT so the
        /// other bits stay as they were; for example, from CanRead alone, setting CanWrite true
        /// gives CanRead|CanWrite, and then setting CanRead false leaves CanWrite alone.
        /// </summary>
        public bool CanRead
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.CanRead) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.CanRead;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.CanRead;
            }
        }

        public bool CanWrite
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.CanWrite) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.CanWrite;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.CanWrite;
            }
        }

        /// <summary>
        /// Derived and read-only: true only when the CanWrite bit is set and the CanRead bit is
        /// clear, so the CanWrite-only state in the example above counts as a command.
        /// </summary>
        public bool IsCommand { get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.CanWrite) != 0 && (m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.CanRead) == 0); } }

        public bool Hidden
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.Hidden) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.Hidden;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.Hidden;
            }
        }

        public bool UseInReport_Settings
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.UseInReport_Settings) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.UseInReport_Settings;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.UseInReport_Settings;
            }
        }

        public bool UseInReport_HisData_Sum
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
            }
        }

        public bool UseInReport_HisData_Mean
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.UseInReport_HisData_Mean) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Mean;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.UseInReport_HisData_Mean;
            }
        }

        public bool UseInReport_HisData_LastValue
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.UseInReport_HisData_LastValue) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.UseInReport_HisData_LastValue;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.UseInReport_HisData_LastValue;
            }
        }

        public bool UseInReport_HisData_Empty
        {
            get { return ((m_SpecialApplicableOfSlaveVar & SpecialApplicableOfSlaveVar.UseInReport_HisData_Empty) != 0); }
            set
            {
                if (value == true) m_SpecialApplicableOfSlaveVar |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Empty;
                else m_SpecialApplicableOfSlaveVar &= ~SpecialApplicableOfSlaveVar.UseInReport_HisData_Empty;
            }
        }
    }//class


    /// <summary>
    /// Settings for one auto-update entry: a short name or image, which applications it applies to,
    /// a sort order, an optional new format string and a switch that can be flipped at run time.
    /// </summary>
    class SlaveVariable_AutoUpdateOptions
    {
        /// <summary>
        /// Zero after every constructor; it gets a real value only once SetHash32 is called.
        /// </summary>
        private uint m_HashCode32 = 0u;
        public readonly string ShortName;
        public byte[] PngImageBytes;
        public AutoUpdateAppEnum AutoUpdateApplicable;
        public uint Order;
        public string NewFormat;
        /// <summary>
        /// Volatile so a change made on one thread is seen by readers on other threads; no
        /// constructor sets it, so it starts false, and the copy constructor does not carry it
        /// over.
        /// </summary>
        public volatile bool AutoUpdateEnabled;

        /// <summary>
        /// The hash depends on both the group name and ShortName: the two strings are concatenated,
        /// encoded as UTF-16 bytes, and CRC32 runs over the whole byte array, so the same pair
        /// always yields the same value.
        /// </summary>
        public void SetHash32(string _AUGrpName)
        {
            // If ShortName is null, as it is after the image constructor, the concatenation treats
            // it as empty and the hash then depends only on the group name.
            byte[] tmp = Encoding.Unicode.GetBytes(_AUGrpName + ShortName);
            m_HashCode32 = CalculatorCRC32.S_CalculateCRC32(tmp, 0, tmp.Length);
        }

        public uint HashCode32
        {
            get { return m_HashCode32; }
        }

        /// <summary>
        /// Copies name, image, applicability, order and format, but not the hash or
        /// AutoUpdateEnabled; a null source leaves every field at its default, including a null
        /// ShortName, so SetHash32 must be called again on the copy.
        /// </summary>
        public SlaveVariable_AutoUpdateOptions(SlaveVariable_AutoUpdateOptions src)
        {
            if (src != null)
            {
                ShortName = src.ShortName;
                PngImageBytes = src.PngImageBytes;
                AutoUpdateApplicable = src.AutoUpdateApplicable;
                Order = src.Order;
                NewFormat = src.NewFormat;
            }
            m_HashCode32 = 0u;
        }

        /// <summary>
        /// Name-based entry: PngImageBytes stays null, applicability defaults to AU_All, the format
        /// to null and the order to 0.
        /// </summary>
        public SlaveVariable_AutoUpdateOptions(string _ShortName, AutoUpdateAppEnum _AutoUpdateApplicable = AutoUpdateAppEnum.AU_All, string newFormat = null, uint _Order = 0u)
        {
            ShortName = _ShortName;
            AutoUpdateApplicable = _AutoUpdateApplicable;
            Order = _Order;
            NewFormat = newFormat;
            m_HashCode32 = 0u;
        }
        /// <summary>
        /// Image-based entry: ShortName stays null, and unlike the name-based constructor the
        /// applicability must be given explicitly.
        /// </summary>
        public SlaveVariable_AutoUpdateOptions(byte[] _PngImageBytes, AutoUpdateAppEnum _AutoUpdateApplicable, string newFormat = null, uint _Order = 0u)
        {
            PngImageBytes = _PngImageBytes;
            AutoUpdateApplicable = _AutoUpdateApplicable;
            Order = _Order;
            NewFormat = newFormat;
            m_HashCode32 = 0u;
        }
    }

    /// <summary>
    /// Аргументы события изменения состояния канала обмена: время события, код статуса, сообщение, тип канала
    /// </summary>
    [Serializable]
    class IOChannelStateChangedEventArgs : EventArgs
    {
        public readonly Int64 Tick_MS;

        public readonly IOChannelState IOChannelState;

        public readonly string Msg;

        public readonly IOChannelType IOChannelType;

        public IOChannelStateChangedEventArgs(Int64 _Tick_MS, IOChannelState _IOChannelState, string _msg, IOChannelType _IOChannelType)
        {
            Tick_MS = _Tick_MS;
            IOChannelState = _IOChannelState;
            // String.Copy makes a separate string instance; a null message stays null instead of
            // throwing.
            Msg = (_msg != null) ? String.Copy(_msg) : null;
            IOChannelType = _IOChannelType;
        }
    }//class

    /// <summary>
    /// Аргументы события получения или отправки даннных по каналу
    /// </summary>
    [Serializable]
    class DataSendedOrReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Когда событие
        /// </summary>
        public readonly Int64 Tick_MS;

        /// <summary>
        /// Тип события - какие данные переданы или полчены, для разделения
        /// </summary>
        public readonly IODataViewType MsgType;

        /// <summary>
        /// Размер данных должен быть постоянно указан (независимо от того задана строка или нет)
        /// </summary>
        public readonly int DataSize;

        public readonly string DataStr;

        public readonly string Msg;

        /// <summary>
        /// DataSize is stored as given and is not derived from DataStr; both strings are copied the
        /// same null-tolerant way as in the channel-state arguments.
        /// </summary>
        public DataSendedOrReceivedEventArgs(Int64 _Tick_MS, IODataViewType _MsgType, int _dataSize, string _dataStr, string _msg)
        {
            Tick_MS = _Tick_MS;
            MsgType = _MsgType;
            DataSize = _dataSize;
            DataStr = (_dataStr != null) ? String.Copy(_dataStr) : null;
            Msg = (_msg != null) ? String.Copy(_msg) : null;
        }
    }



    /// <summary>
    /// Аргумент - начало транзакции
    /// </summary>
    class TransactionBeginEventArgs : EventArgs
    {
        /// <summary>
        /// Target, start tick and an arbitrary transaction object are passed through untouched;
        /// nothing here inspects TrObject.
        /// </summary>
        public readonly SlaveDevice_v3 Target;
        public readonly Int64 BeginTrTick;
        public readonly object TrObject;

        public TransactionBeginEventArgs(SlaveDevice_v3 _Target, Int64 _BeginTrTick, object _TrObject)
        {
            Target = _Target;
            BeginTrTick = _BeginTrTick;
            TrObject = _TrObject;
        }
    }//class

    /// <summary>
    /// Аргумент - конец транзакции
    /// </summary>
    class TransactionCompletedEventArgs : TransactionBeginEventArgs
    {
        /// <summary>
        /// Adds the completion tick and outcome; the target, start tick and transaction object come
        /// through the base constructor.
        /// </summary>
        public readonly Int64 DoneTrTick;
        public readonly TransactionResult TrResult;

        public TransactionCompletedEventArgs(SlaveDevice_v3 _Target, Int64 _BeginTrTick, Int64 _DoneTrTick, TransactionResult _TrResult, object _TrObject)
            : base(_Target, _BeginTrTick, _TrObject)
        {
            DoneTrTick = _DoneTrTick;
            TrResult = _TrResult;
        }

        /// <summary>
        /// Maps the result to Russian display text for the nine listed values.
        /// </summary>
        public string TrResult_Txt
        {
            get
            {
                // Starting from the enum name means any value the switch does not list is shown by
                // its ToString form instead of an empty string.
                string str = TrResult.ToString();
                switch (TrResult)
                {
                    case TransactionResult.Undefined:
                        str = "Не определён";
                        break;
                    case TransactionResult.ChannelNotReady:
                        str = "Канал не готов";
                        break;
                    case TransactionResult.Done:
                        str = "Завершена";
                        break;
                    case TransactionResult.BadAnswer:
                        str = "Ответ повреждён";
                        break;
                    case TransactionResult.NoAnswer:
                        str = "Нет ответа";
                        break;
                    case TransactionResult.ProtocolException:
                        str = "Исключение на протокольном уровне";
                        break;
                    case TransactionResult.ProtocolError:
                        str = "Ошибка протокола";
                        break;
                    case TransactionResult.ServerError:
                        str = "Ошибка в сервере";
                        break;
                    case TransactionResult.TaskLifeTimeout:
                        str = "Время жизни задания закончилось";
                        break;
                }//switch
                return str;
            }
        }
    }//class


    /// <summary>
    /// Summary of an auto-update pass: target device, start and finish ticks, the end time up to
    /// which data was updated and the last transaction outcome; unlike the other argument classes
    /// it does not derive from EventArgs.
    /// </summary>
    class AUTransactionCompletedEventArgs
    {
        public readonly SlaveDevice_v3 Target;
        public readonly Int64 BeginTrTick;
        public readonly Int64 DoneTrTick;
        public readonly DateTime LastUpdatedEndTime;
        public readonly TransactionResult LastTrResult;

        public AUTransactionCompletedEventArgs(SlaveDevice_v3 _Target, Int64 _BeginTrTick, Int64 _DoneTrTick, DateTime _LastUpdatedEndTime, TransactionResult _LastTrResult)
        {
            Target = _Target;
            LastUpdatedEndTime = _LastUpdatedEndTime;
            BeginTrTick = _BeginTrTick;
            DoneTrTick = _DoneTrTick;
            LastTrResult = _LastTrResult;
        }
    }//class
}
