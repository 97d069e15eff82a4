/*
 * Describes a flowmeter as a slave device on the UniModbus base. The device class lays out its
 * register map as groups of typed variables: current values, settings, ranges and a write
 * password. It exposes hour and day archives through IHasArchivesAndReports.
 * BeginReadFirstArchiveRecord queues a MyHPTask_ReadSingleArchRecord_Impl and keeps it in
 * m_PrevArchTaskRef, and every later BeginReadNextArchiveRecord copies that task's archive type,
 * callbacks and report flags, so the first call has to come first. Each task is a transaction
 * state machine: WriteCommandToSndBuf builds the frame for the current transaction number, and
 * ProcessAnswer loads the reply and then advances, retries or ends the sequence. A second task
 * class reads one event record the same way and turns its raw parameter words into text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices.RS2M
{
    /// <summary>
    /// Registers the class in the device list under the RS2M family and C_DeviceName, with the two
    /// load/save value forms and the device info report feature flag; the first attribute argument
    /// is left null.
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_RS2M, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) }, FeaturesFlagsEnum.HasDeviceInfoReport)]
    internal class Device_RS2M_VRG : SlaveDevice_UniModbus, IHasArchivesAndReports
    {
        // Shorthands for the integer and float widths used throughout the register map, so each
        // variable declaration names its width with one field.
        private static readonly SlaveVar_Integer.ValueTypes S_UInt16Type = SlaveVar_Integer.ValueTypes.UInt16;
        private static readonly SlaveVar_Integer.ValueTypes S_UInt32Type = SlaveVar_Integer.ValueTypes.UInt32;

        private static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
        private static readonly SlaveVar_Float.ValueTypes S_Float64Type = SlaveVar_Float.ValueTypes.Float64;

        // One fixed byte order per value size: 16-bit values, 32-bit values (integers and floats
        // alike) and 64-bit floats. Changing one of these changes how every variable of that size
        // is encoded and decoded.
        private static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;
        private static readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
        private static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;

        // The same constant feeds the registration attribute and the base constructor, so both
        // always show the same display name.
        internal const string C_DeviceName = "Расходомер жидкости";



        #region Specific variables and groups

        // Write-only ASCII password built in LoadVersion_2015; it joins no group and is only
        // referenced as the write password of the settings and ranges groups.
        protected ASlaveVariable m_PasswordOfProvider; //Пароль входа на запись для поставщика
        internal SlaveVar_DateTime Var_DeviceCurrentDateTime;
        // Returned by GetContractHourVariable; these three fields are assigned in LoadVersion_2015
        // and stay null until it has run.
        internal SlaveVar_Integer Var_ContractHour;
        internal SlaveVar_Integer Var_DeviceChannels;
        #endregion

        // Set by each BeginReadFirstArchiveRecord; BeginReadNextArchiveRecord reads its archive
        // type, callbacks and report flags, so it requires a first read to have been started on
        // this device.
        private MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef;

        // Flat list of every settings and ranges variable, rebuilt at the end of LoadVersion_2015
        // in group order: settings first, then ranges.
        internal List<ASlaveVariable> SettingsVarsList = new List<ASlaveVariable>();

        // The 100 passed to the base matches the version id of the single entry in
        // mp_SupportedFWVersions, which m_UsedFWverIndex 0 selects; 9600 is the only port speed
        // offered.
        public Device_RS2M_VRG()
            : base(C_DeviceName, "РС2М", 100)
        {
            //Дополнительная инициализация
            m_MySerialPortSpeeds = new int[] { 9600 };

            // Default reply wait of 2000 ms. The archive task starts from this value, then sets a
            // fixed 10 s wait for its record reads.
            IOTimings.MaxWaitAnswer_MS = 2000;

            //Поддерживаемые версии ПО
            mp_SupportedFWVersions = new KeyValuePair<string, int>[] { 
                new KeyValuePair<string, int>("РС2М 1.0", 100)
            };

            //Текущая версия прибора
            m_UsedFWverIndex = 0;

        }

        // Builds the register map. Each group takes its segment from the high 16 bits of the base
        // address, and each variable's address is that base ORed with a word offset. Float32 and
        // UInt32 values take two words, so their offsets step by 2. verID and swApp are not read
        // here; whether the calibration variables are added depends on m_Applicable.
        protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
        {
            ASlaveVariable tVar = null;

            // Segment 0x0004 for current values: (ushort)(testVarAddr >> 16) gives segment 4, and
            // testVarAddr | 0xA gives 0x0004000A.
            uint testVarAddr = 0x00040000;
            #region Current_Values_0x0004_0000
            //"Текущие значения" Расходомер жидкост и газа (ВРГ) Руководство
            GroupOfVariables tGr_VRG = new GroupOfVariables(SegmentCellType.Word,
                   (ushort)(testVarAddr >> 16), "Текущие значения");

            // Auto-update options put a value on the background update list without a user view;
            // only the flow rate gets an explicit N2 format.
            tGr_VRG.AddVariable(tVar = new SlaveVar_Float(testVarAddr | 0, S_Float32Type, S_BytesOrder32, "Расход", "м³/ч", null));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Расход, м³/ч", AutoUpdateAppEnum.AU_WithoutUserView, "N2");
            tGr_VRG.AddVariable(tVar = new SlaveVar_Float(testVarAddr | 2, S_Float32Type, S_BytesOrder32, "Скорость", "м/с", null));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Скорость, м/с", AutoUpdateAppEnum.AU_WithoutUserView);
            tGr_VRG.AddVariable(tVar = new SlaveVar_Float(testVarAddr | 4, S_Float32Type, S_BytesOrder32, "Температура внутренняя", "°C", null));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Tвнутр., °C", AutoUpdateAppEnum.AU_WithoutUserView);
            tGr_VRG.AddVariable(tVar = new SlaveVar_Float(testVarAddr | 6, S_Float32Type, S_BytesOrder32, "Температура внешняя", "°C", null));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Твнеш., °C", AutoUpdateAppEnum.AU_WithoutUserView);
            tGr_VRG.AddVariable(tVar = new SlaveVar_Float(testVarAddr | 8, S_Float32Type, S_BytesOrder32, "Давление", "МПа", null));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("P, МПа", AutoUpdateAppEnum.AU_WithoutUserView);
            // Status codes are shown as eight hex digits (X8); the two time counters below are
            // added without auto-update options.
            tGr_VRG.AddVariable(tVar = new SlaveVar_Integer(testVarAddr | 0xA, S_UInt32Type, S_BytesOrder32, "Код НС ПП", null, "X8"));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС ПП", AutoUpdateAppEnum.AU_WithoutUserView);
            tGr_VRG.AddVariable(new SlaveVar_Integer(testVarAddr | 0xC, S_UInt32Type, S_BytesOrder32, "Время работы", "сек", null));
            tGr_VRG.AddVariable(new SlaveVar_Integer(testVarAddr | 0xE, S_UInt32Type, S_BytesOrder32, "Время простоя", "сек", null));
            tGr_VRG.AddVariable(tVar = new SlaveVar_Integer(testVarAddr | 0x10, S_UInt32Type, S_BytesOrder32, "Код НС РШ", null, "X8"));
            tVar.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС РШ", AutoUpdateAppEnum.AU_WithoutUserView);

            // The whole current-values group is readable but not writable.
            tGr_VRG.SetReadWriteAccess(true, false);
            GroupsOfVariables.Add(tGr_VRG);
            #endregion
            #region Password
            //Пароль доступа
            testVarAddr = 0x00031000;
            // A 20-character ASCII string at 0x00031000, the same base address the settings and
            // ranges groups use for their offsets; the two flags are passed to the string variable
            // as they stand.
            m_PasswordOfProvider = new SlaveVar_String_ACSII(testVarAddr, 20, false, true, "Пароль поставщика");
            // Access is write-only, the reverse of the current-values group; the value is never
            // polled.
            m_PasswordOfProvider.SetReadWriteAccess(false, true);
            m_PasswordOfProvider.CellStoreType = SegmentCellType.Word;
            #endregion

            #region Settings_0x0003_1000
            // Настройки
            GroupOfVariables tGr_Settings = new GroupOfVariables(SegmentCellType.Word,
                   (ushort)(testVarAddr >> 16), "Настройки");
            {
                // Settings offsets are ORed into 0x00031000, so 0x0A gives 0x0003100A. DT_AKO is
                // the same date/time layout the archive and event tasks use.
                tGr_Settings.AddVariable(Var_DeviceCurrentDateTime = new SlaveVar_DateTime(testVarAddr | 0x0A, SlaveVar_DateTime.ValueTypes.DT_AKO,
                    "Дата/время прибора"));
                tGr_Settings.AddVariable(new SlaveVar_Integer(testVarAddr | 0x11, S_UInt16Type, S_BytesOrder16, "Номер канала(нумерация с нуля)"));
                tGr_Settings.AddVariable(Var_ContractHour = new SlaveVar_Integer(testVarAddr | 0x12, S_UInt16Type, S_BytesOrder16, "Расчётный час"));
                tGr_Settings.AddVariable(new SlaveVar_Integer(testVarAddr | 0x13, S_UInt16Type, S_BytesOrder16, "Расчётные сутки"));
                // m_DeviceAddressConfigVarRef is a base-class field; assigning it here ties the
                // base's network address setting to offset 0x36 of this group.
                tGr_Settings.AddVariable(m_DeviceAddressConfigVarRef = new SlaveVar_Integer(testVarAddr | 0x36, S_UInt16Type, S_BytesOrder16, "Сетевой адрес РШ"));
                tGr_Settings.AddVariable(new SlaveVar_Integer(testVarAddr | 0x37, S_UInt16Type, S_BytesOrder16, "Сетевой адрес ПП"));
                tGr_Settings.AddVariable(new SlaveVar_Float(testVarAddr | 0x38, S_Float32Type, S_BytesOrder32, "Диаметр", "мм"));
                tGr_Settings.AddVariable(new SlaveVar_Integer(testVarAddr | 0x3A, S_UInt16Type, S_BytesOrder16, "Время активности дисплея", "сек"));
                tGr_Settings.AddVariable(new SlaveVar_Integer(testVarAddr | 0x3B, S_UInt16Type, S_BytesOrder16, "Период опроса", "сек"));
                tGr_Settings.AddVariable(new SlaveVar_Integer(testVarAddr | 0x3C, S_UInt16Type, S_BytesOrder16, "Глубина архива"));
                tGr_Settings.AddVariable(Var_DeviceChannels = new SlaveVar_Integer(testVarAddr | 0x3D, S_UInt16Type, S_BytesOrder16, "Количество каналов"));
                // Held in a local so its access can be set after it is added; the group-wide
                // SetReadWriteAccess below applies the same read/write access again.
                SlaveVar_Integer tr = new SlaveVar_Integer(testVarAddr | 0x3E, S_UInt32Type, S_BytesOrder32, "Регистр управления РШ", null, "X8");
                    tGr_Settings.AddVariable(tr);
                tr.SetReadWriteAccess(true, true);
                // X1 and X2 are added only in developer, first-tune or calibration modes. In any
                // other mode, the settings group and SettingsVarsList each hold two fewer
                // variables.
                if (m_Applicable == SoftwareApplicationEnum.Developer ||
                    m_Applicable == SoftwareApplicationEnum.FirstTune ||
                    m_Applicable == SoftwareApplicationEnum.Calibrate)
                {
                    tGr_Settings.AddVariable(new SlaveVar_Float(testVarAddr | 0x40, S_Float32Type, S_BytesOrder32, "X1"));
                    tGr_Settings.AddVariable(new SlaveVar_Float(testVarAddr | 0x42, S_Float32Type, S_BytesOrder32, "X2"));
                }

                // Reading and writing are both allowed, and group writes carry
                // m_PasswordOfProvider as their password variable.
                tGr_Settings.SetReadWriteAccess(true, true);
                tGr_Settings.PasswordVariableForWriteGroup = m_PasswordOfProvider;
            }
            GroupsOfVariables.Add(tGr_Settings);
            #endregion
            #region Characteristics_of_measured_parameters_0003_1000
            // Диапазоны
            GroupOfVariables tGr_Ranges = new GroupOfVariables(SegmentCellType.Word,
                   (ushort)(testVarAddr >> 16), "Диапазоны");
            {
                // Ranges share segment 3 with the settings. Their offsets 0x14 to 0x34 fill the
                // gap between settings offsets 0x13 and 0x36, each float taking two words.
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x14, S_Float32Type, S_BytesOrder32, "Qmin", "м³/ч"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x16, S_Float32Type, S_BytesOrder32, "Qmax", "м³/ч"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x18, S_Float32Type, S_BytesOrder32, "Qотс", "м³/ч"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x1A, S_Float32Type, S_BytesOrder32, "Qдог", "м³/ч"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x1C, S_Float32Type, S_BytesOrder32, "Qдог,мин", "м³/ч"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x1E, S_Float32Type, S_BytesOrder32, "T1min", "°C"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x20, S_Float32Type, S_BytesOrder32, "T1max", "°C"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x22, S_Float32Type, S_BytesOrder32, "T1дог", "°C"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x24, S_Float32Type, S_BytesOrder32, "T2min", "°C"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x26, S_Float32Type, S_BytesOrder32, "T2max", "°C"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x28, S_Float32Type, S_BytesOrder32, "T2дог", "°C"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x2A, S_Float32Type, S_BytesOrder32, "Pmin", "МПа"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x2C, S_Float32Type, S_BytesOrder32, "Pmax", "МПа"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x2E, S_Float32Type, S_BytesOrder32, "Pдог", "МПа"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x30, S_Float32Type, S_BytesOrder32, "Vmin", "м/с"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x32, S_Float32Type, S_BytesOrder32, "Vmax", "м/с"));
                tGr_Ranges.AddVariable(new SlaveVar_Float(testVarAddr | 0x34, S_Float32Type, S_BytesOrder32, "Vдог", "м/с"));

                tGr_Ranges.SetReadWriteAccess(true, true);
                tGr_Ranges.PasswordVariableForWriteGroup = m_PasswordOfProvider;
            }
            GroupsOfVariables.Add(tGr_Ranges);
            #endregion
            #region All variables for Settings and Measuring taskes
            //Настройки
            SettingsVarsList.Clear();
            // Clearing first keeps a repeated load from duplicating entries. Outside the
            // calibration modes, the list ends up as 12 settings followed by 17 ranges (14
            // settings when X1 and X2 are present).
            for (int i = 0; i < tGr_Settings.VariablesCount; i++)
            {
                SettingsVarsList.Add(tGr_Settings.VariablesList[i]);
            }
            //Диапазоны
            for (int i = 0; i < tGr_Ranges.VariablesCount; i++)
            {
                SettingsVarsList.Add(tGr_Ranges.VariablesList[i]);
            }
            #endregion
        }

        // Two serial presets that differ only in the interface: RS422 or RS232 on COM1 at 9600
        // baud, with the "N;2" framing in both.
        public override KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo()
        {
            return new KeyValuePair<IOChannelType, string>[] {
                             new KeyValuePair<IOChannelType, string>(IOChannelType.ComPort,"RS422;COM1;9600;N;2"),
                             new KeyValuePair<IOChannelType, string>(IOChannelType.ComPort,"RS232;COM1;9600;N;2")};
        }

        // The device information report is built by RS2MJalreliaReportDeviceInfo, using this
        // device and the caller's callbacks and tag.
        internal override HPTask_DeviceReport GetDeviceReportTask(TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return new RS2MJalreliaReportDeviceInfo(this, trBeginCallback, trDoneCallback, tag);
        }

        // Only hour and day archives are offered. The archive task encodes Day as type bit 1 and
        // any other type as 0, and labels its duration counters in seconds for Hour and minutes
        // otherwise.
        private static readonly KeyValuePair<ArchiveTypeEnum, string>[] S_SupportedArchives = new KeyValuePair<ArchiveTypeEnum, string>[] {
           new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Hour, "Данные за час" ),
           new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Day, "Данные за сутки" ),
            };

        KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives
        {
            get { return S_SupportedArchives; }
        }

        // A single channel numbered 0 and labelled "Канал 1"; the same array is returned for
        // archives and for reports.
        private static readonly KeyValuePair<uint, string>[] S_AvailableChannels = new KeyValuePair<uint, string>[] {
            new KeyValuePair<uint, string>(0, "Канал 1") };

        KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels
        {
            get { return S_AvailableChannels; }
        }

        // Queues an archive read with isFirstRead true, so its transaction 0 writes the
        // channel/type register before the date is written. The task is kept in m_PrevArchTaskRef
        // as the template for following reads, and the result is whatever AddTransactionTask
        // returns for it.
        ulong IHasArchivesAndReports.BeginReadFirstArchiveRecord(ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT,
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, true,
                archType, archRecDT,
                trBeginCallback, trDoneCallback, tag);
            // Standard begin/done reporting is switched on for each callback the caller left null,
            // and off for each one supplied.
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = trBeginCallback == null;
            m_PrevArchTaskRef.EnableStandartReport_TrDone = trDoneCallback == null;
            var task = m_PrevArchTaskRef;
            return AddTransactionTask(task);
        }

        // Queues a follow-up read with isFirstRead false, so the channel/type write is skipped and
        // only the new date is written before the record is read. Archive type, callbacks and
        // report flags are copied from m_PrevArchTaskRef, which this method does not replace, so
        // every follow-up reuses the settings of the first read.
        ulong IHasArchivesAndReports.BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag)
        {
            var task = new MyHPTask_ReadSingleArchRecord_Impl(this, false,
                m_PrevArchTaskRef.ArchRecordType, archRecDT,
                m_PrevArchTaskRef.Callback_TransactionBegin, m_PrevArchTaskRef.Callback_TransactionDone, tag)
            {
                EnableStandartReport_TrBegin = m_PrevArchTaskRef.EnableStandartReport_TrBegin,
                EnableStandartReport_TrDone = m_PrevArchTaskRef.EnableStandartReport_TrDone
            };
            return AddTransactionTask(task);
        }

        bool IHasArchivesAndReports.HasReports
        {
            get { return true; }
        }

        // Each call creates a new report form bound to this device.
        Form IHasArchivesAndReports.CreateAndGetReportsMakerForm()
        {
            return new Device_RS_VRG_ReportForm(this);
        }

        ulong IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber,
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return 0;
        }

        KeyValuePair<uint, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType)
        {
            return S_AvailableChannels;
        }

        IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer)
        {
            recordContainer = null;
            return null;
        }

        // Exposes the contract hour register of the settings group; it is null before
        // LoadVersion_2015 runs.
        SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable() { return Var_ContractHour; }

        HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask,
            ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime,
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return null;
        }


        #region Task_classes
        // Reads one archive record as a transaction sequence. Transaction 0 writes the channel and
        // archive type and runs on first reads only. Transaction 1 writes the requested date/time.
        // Transactions 2 and up each read one subgroup of SingleRecVariables. The registers sit at
        // 0x32000 and the offsets above it.
        internal class MyHPTask_ReadSingleArchRecord_Impl : HPTask_ReadSingleArchRecord_Generic
        {
            /// <summary>
            /// Channel/type register at the archive base 0x32000; m_ArchivChannelAndTypeValue is
            /// the value transaction 0 writes into it, computed once in the constructor.
            /// </summary>
            private SlaveVar_Integer m_ArchivChannelAndType;
            private uint m_ArchivChannelAndTypeValue;
            /// <summary>
            /// The requested and read-back date/time variables share offset 2. The first is written
            /// in transaction 1; the second is read as part of the record and copied into
            /// ReadedRecordDateTime.
            /// </summary>
            public SlaveVar_DateTime m_Arhiv_RequestedDataDateTime;
            public SlaveVar_DateTime m_Arhiv_ReadedDataDateTimeRef;
            public SlaveVar_Float Volume;
            public SlaveVar_Float Vvost;
            public SlaveVar_Float Vsum;
            public SlaveVar_Float T_C;
            public SlaveVar_Float P_MPa;
            public SlaveVar_Float Tint_C;
            public SlaveVar_Float Speed;
            public SlaveVar_Integer AlarmCode;
            public SlaveVar_Integer cnt_has;
            public SlaveVar_Integer timeNS_0;
            public SlaveVar_Integer timeNS_1;
            public SlaveVar_Integer timeNS_2;
            public SlaveVar_Integer timeNS_3;
            public SlaveVar_Integer timeNS_4;
            public SlaveVar_Integer timeNS_5;
            public SlaveVar_Integer timeNS_6;
            public SlaveVar_Integer timeNS_7;
            public SlaveVar_Integer timeNS_8;
            public SlaveVar_Integer timeNS_9;
            public SlaveVar_Integer timeNS_10;
            public SlaveVar_Integer timeNS_11;
            public SlaveVar_Integer timeNS_12;
            /// <summary>
            /// Number of consecutive NoAnswer results that ends the sequence; a ProtocolException
            /// ends it already on the second consecutive failure.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 2;

            /// <summary>
            /// Precision for volume values, 2 decimals, matching the N2 format given to the three
            /// volume variables.
            /// </summary>
            public readonly int VolumePrecisionN = 2;
            public readonly string VolumePrecisionStr = "N2";

            /// <summary>
            /// Passes the archive type and requested date/time to the base. SingleRecVariables and
            /// SubGroupReadTaskList are built here and stay fixed for the task's life, apart from
            /// the two removals when it ends.
            /// </summary>
            public MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3 src,
              bool isFirstRead, ArchiveTypeEnum _ArchRecordType, DateTime _RequestedRecordDateTime,
              TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null) :
              base(src, isFirstRead, null, _ArchRecordType, 0, _RequestedRecordDateTime, null, trBeginCallback, trDoneCallback, tag)
            {
                // Lifetime limit of 15 s for this task, set through the base property.
                TaskMaxTimeToLife_Sec = 15.0;
                // Unit label for the timeNS_* counters: "сек" for Hour archives and "мин" for any
                // other type.
                string sign_vr = ((int)_ArchRecordType == (int)ArchiveTypeEnum.Hour) ? "сек" : "мин";

                uint testVarAddr = 0x32000;

                // Two-word unsigned register using the same 4321 order as S_BytesOrder32; it is
                // written rather than read.
                m_ArchivChannelAndType = new SlaveVar_Integer(testVarAddr, S_UInt32Type, BytesOrder.BE4_4321, "Номер канала и тип архива");
                m_ArchivChannelAndType.SetReadWriteAccess(true, true);
                m_ArchivChannelAndType.CellStoreType = SegmentCellType.Word;
                // Channel number in the high 16 bits, archive type in bit 0. For example, channel
                // 1 of a Day archive gives 0x00010001, and channel 0 of an Hour archive gives 0.
                m_ArchivChannelAndTypeValue = ((uint)ChannelNum << 16);
                if (_ArchRecordType == ArchiveTypeEnum.Day)
                {
                    m_ArchivChannelAndTypeValue |= 0x1;
                }
                // Requested date/time register, written in transaction 1; it is not part of
                // SingleRecVariables, so it is never read back as record data.
                m_Arhiv_RequestedDataDateTime = new SlaveVar_DateTime(testVarAddr | 2, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время запрашиваемой архивной записи");
                m_Arhiv_RequestedDataDateTime.SetReadWriteAccess(true, true);
                m_Arhiv_RequestedDataDateTime.CellStoreType = SegmentCellType.Word;
                m_Arhiv_ReadedDataDateTimeRef = new SlaveVar_DateTime(testVarAddr | 2, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время архивной записи");
                // Float64 volumes take four words each (offsets 9, 13, 17), Float32 values two (21
                // to 27), and the 16-bit alarm code, value count and thirteen duration counters
                // one each (29 to 43).
                Volume = new SlaveVar_Float(testVarAddr | 9, SlaveVar_Float.ValueTypes.Float64, S_BytesOrder64, "Объем", "м³", VolumePrecisionStr);
                Vvost = new SlaveVar_Float(testVarAddr | 13, SlaveVar_Float.ValueTypes.Float64, S_BytesOrder64, "Объем восстановленный", "м³", VolumePrecisionStr);
                Vsum = new SlaveVar_Float(testVarAddr | 17, SlaveVar_Float.ValueTypes.Float64, S_BytesOrder64, "Объем с нарастающим итогом", "м³", VolumePrecisionStr);
                Tint_C = new SlaveVar_Float(testVarAddr | 21, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Температура внутренняя", "°C", "N2");
                T_C = new SlaveVar_Float(testVarAddr | 23, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Температура внешняя", "°C", "N2");
                P_MPa = new SlaveVar_Float(testVarAddr | 25, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Давление", "МПа", "N3");
                Speed = new SlaveVar_Float(testVarAddr | 27, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Скорость", "м/с", "N3");
                AlarmCode = new SlaveVar_Integer(testVarAddr | 29, S_UInt16Type, S_BytesOrder16, "Код НС", null, "X4");
                cnt_has = new SlaveVar_Integer(testVarAddr | 30, S_UInt16Type, S_BytesOrder16, "Кол-во значений", null, null);
                timeNS_0 = new SlaveVar_Integer(testVarAddr | 31, S_UInt16Type, S_BytesOrder16, "Время НС нет питания", sign_vr);
                timeNS_1 = new SlaveVar_Integer(testVarAddr | 32, S_UInt16Type, S_BytesOrder16, "Время НС нет связи с ПП", sign_vr);
                timeNS_2 = new SlaveVar_Integer(testVarAddr | 33, S_UInt16Type, S_BytesOrder16, "Время НС расход выше или ниже нормы", sign_vr);
                timeNS_3 = new SlaveVar_Integer(testVarAddr | 34, S_UInt16Type, S_BytesOrder16, "Время НС внутреннего датчика температуры ПП", sign_vr);
                timeNS_4 = new SlaveVar_Integer(testVarAddr | 35, S_UInt16Type, S_BytesOrder16, "Время НС внешнего датчика температуры ПП", sign_vr);
                timeNS_5 = new SlaveVar_Integer(testVarAddr | 36, S_UInt16Type, S_BytesOrder16, "Время НС энергонезависимой памяти ПП", sign_vr);
                timeNS_6 = new SlaveVar_Integer(testVarAddr | 37, S_UInt16Type, S_BytesOrder16, "Время НС датчика давления ПП", sign_vr);
                timeNS_7 = new SlaveVar_Integer(testVarAddr | 38, S_UInt16Type, S_BytesOrder16, "Общее время НС от ПП", sign_vr);
                timeNS_8 = new SlaveVar_Integer(testVarAddr | 39, S_UInt16Type, S_BytesOrder16, "Время НС скорость выше или ниже нормы", sign_vr);
                timeNS_9 = new SlaveVar_Integer(testVarAddr | 40, S_UInt16Type, S_BytesOrder16, "Время НС температура внутреннего датчика выше или ниже нормы", sign_vr);
                timeNS_10 = new SlaveVar_Integer(testVarAddr | 41, S_UInt16Type, S_BytesOrder16, "Время НС температура внешнего датчика выше или ниже нормы", sign_vr);
                timeNS_11 = new SlaveVar_Integer(testVarAddr | 42, S_UInt16Type, S_BytesOrder16, "Время НС давление выше или ниже нормы", sign_vr);
                timeNS_12 = new SlaveVar_Integer(testVarAddr | 43, S_UInt16Type, S_BytesOrder16, "Общее время НС", sign_vr);

                // Record layout in list order: read-back date first, then volumes, measurements,
                // alarm code, value count and the thirteen duration counters.
                SingleRecVariables = new List<ASlaveVariable>();
                SingleRecVariables.Add(m_Arhiv_ReadedDataDateTimeRef);
                SingleRecVariables.Add(Volume);
                SingleRecVariables.Add(Vvost);
                SingleRecVariables.Add(Vsum);
                SingleRecVariables.Add(Tint_C);
                SingleRecVariables.Add(T_C);
                SingleRecVariables.Add(P_MPa);
                SingleRecVariables.Add(Speed);
                SingleRecVariables.Add(AlarmCode);
                SingleRecVariables.Add(cnt_has);
                SingleRecVariables.Add(timeNS_0);
                SingleRecVariables.Add(timeNS_1);
                SingleRecVariables.Add(timeNS_2);
                SingleRecVariables.Add(timeNS_3);
                SingleRecVariables.Add(timeNS_4);
                SingleRecVariables.Add(timeNS_5);
                SingleRecVariables.Add(timeNS_6);
                SingleRecVariables.Add(timeNS_7);
                SingleRecVariables.Add(timeNS_8);
                SingleRecVariables.Add(timeNS_9);
                SingleRecVariables.Add(timeNS_10);
                SingleRecVariables.Add(timeNS_11);
                SingleRecVariables.Add(timeNS_12);

                // Every record variable is made read-only and word-stored. This runs before the
                // channel/type register is appended, so that register keeps its read/write access.
                for (int i = 0; i < SingleRecVariables.Count; i++)
                {
                    SingleRecVariables[i].SetReadWriteAccess(true, false);
                    SingleRecVariables[i].CellStoreType = SegmentCellType.Word;
                }
                // Appended after the loop so it takes part in subgroup building while staying
                // writable; it and cnt_has are removed from the list when the sequence ends.
                SingleRecVariables.Add(m_ArchivChannelAndType);
                // Splits the list into the subgroups that transactions 2 and up read; their count
                // fixes MaxTransactionsCount.
                SubGroupReadTaskList = SubGroupReadTask.GetSubgroupsFromListOfVariables(src, 4, SingleRecVariables);
            }

            /// <summary>
            /// Two write transactions plus one per subgroup; for example, 3 subgroups give 5
            /// transactions, numbered 0 to 4.
            /// </summary>
            internal override int? MaxTransactionsCount
            {
                get
                {
                    return 2 + SubGroupReadTaskList.Count;
                }
            }

            /// <summary>
            /// Builds the request for the current transaction number and returns its length, or 0
            /// when nothing is to be sent. It marks the device busy on every call; ProcessAnswer
            /// clears the flag only when the sequence ends.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf,
                 out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                TaskSource.m_DeviceBusy = true;
                trDescr = null;
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                int tempLen = 0;
                _FirstAnswerBlockSize = 0;

                // A negative transaction number is treated as the start of the sequence.
                if (trNumber < 0) trNumber = 0;
                bool needTransmitt = false;

                // Follow-up reads jump from 0 to 1, skipping the channel/type write; ProcessAnswer
                // applies the same shift so both methods handle the same transaction.
                if (trNumber == 0 && !this.IsFirstRead) trNumber = 1;

                if (trNumber < 2)
                {
                    switch (trNumber)
                    {
                        case 0:
                            // Transaction 0 writes m_ArchivChannelAndTypeValue; a zero length from
                            // the builder means nothing is sent.
                            tempLen = TaskSource.MakeADU_WriteVariable(
                                  m_ArchivChannelAndType, m_ArchivChannelAndTypeValue, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            trDescr = String.Format("Запись номера канала ({0}) и типа архива ({1})...", this.ChannelNum, this.ArchRecordType);
                            needTransmitt = tempLen != 0;
                            break;
                        case 1:
                            // Transaction 1 writes the requested record date/time into the
                            // offset-2 register.
                            tempLen = TaskSource.MakeADU_WriteVariable(
                                m_Arhiv_RequestedDataDateTime, this.RequestedRecordDateTime, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            trDescr = String.Format("Запись даты/времени запрашиваемой записи ({0})...", this.RequestedRecordDateTime);
                            needTransmitt = tempLen != 0;
                            break;
                    }
                }
                else if (trNumber >= 2 && trNumber < SubGroupReadTaskList.Count + 2)
                {
                    // Transactions 2 and up map to subgroup trNumber - 2, so transaction 4 reads
                    // subgroup 2.
                    needTransmitt = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref tempLen,
                        ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, SubGroupReadTaskList[(trNumber - 2)]);
                    trDescr = "Чтение данных архива...";
                    // Archive reads get a fixed 10 s reply wait, set after the builder call so it
                    // overrides any wait the builder chose.
                    _MaxWaitAnswer_MS = 10000;
                }

                // A number past the last subgroup matches neither branch, so 0 is returned and
                // nothing is sent.
                return needTransmitt ? tempLen : 0;
            }

            /// <summary>
            /// Loads the reply for the current transaction, then picks the next number. Done
            /// advances it, or sets -1 after the last transaction. Failures leave it unchanged so
            /// the same transaction is retried, until a retry limit sets -1. Recieving leaves both
            /// the number and the retry count untouched while a reply is still arriving.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber,
              byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult tr = TransactionResult.Undefined;
                // This preset is replaced by the load result in whichever branch below handles the
                // transaction.
                if (receivedBytes == 0) tr = TransactionResult.NoAnswer;

                if (newTrNumber == 0 && !this.IsFirstRead) newTrNumber = 1;
                if (newTrNumber < 2)
                {
                    switch (newTrNumber)
                    {
                        case 0:
                            tr = TaskSource.LoadDataFromBuf_TSAFE(
                                m_ArchivChannelAndType, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                        case 1:
                            tr = TaskSource.LoadDataFromBuf_TSAFE(
                                    m_Arhiv_RequestedDataDateTime, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                    }
                }
                else
                {
                    // Subgroup replies fill the record variables. Each completed subgroup
                    // refreshes ReadedRecordDateTime from the read-back date variable.
                    tr = TaskSource.LoadDataFromBuf_TSAFE(SubGroupReadTaskList[(newTrNumber - 2)], globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                    if (tr == TransactionResult.Done)
                    {
                        this.ReadedRecordDateTime = m_Arhiv_ReadedDataDateTimeRef.VariableValue;
                    }
                }

                if (tr == TransactionResult.Done)
                {
                    // A success resets the retry counter, so the limits below count consecutive
                    // failures only.
                    m_retryCnt = 0;
                    newTrNumber++;
                    // After the last transaction the number becomes -1. For example, with
                    // MaxTransactionsCount 5, finishing transaction 4 makes it 5, which is then
                    // replaced by -1.
                    if (newTrNumber == MaxTransactionsCount.Value) newTrNumber = -1;
                }
                else if (tr != TransactionResult.Recieving)
                {
                    // Any result other than Done or Recieving counts as a failure, but only
                    // NoAnswer and ProtocolException can end the sequence; other failures keep the
                    // number, so the transaction is retried.
                    m_retryCnt++;
                    // With m_MaxRetriesHPTr 2, the second consecutive NoAnswer ends the sequence.
                    // A ProtocolException ends it once the counter passes 1: for example, a
                    // timeout followed by a protocol error gives a count of 2.
                    if ((tr == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
                      (tr == TransactionResult.ProtocolException && m_retryCnt > 1))
                    {
                        newTrNumber = -1;
                    }
                }

                // Whether the sequence ended by success or by failure, the channel/type register
                // and cnt_has are dropped from SingleRecVariables and the device busy flag is
                // cleared.
                if (newTrNumber < 0)
                {
                    SingleRecVariables.Remove(m_ArchivChannelAndType);
                    SingleRecVariables.Remove(cnt_has); 
                    TaskSource.m_DeviceBusy = false;
                }
                return tr;
            }//ProcessAnswer
        }

        // Reads one record of the device's event archive in up to three transactions. Transaction
        // 0 reads the archive summary (record count, first and last dates) unless it is already
        // loaded. Transaction 1 writes the index of the wanted record. Transaction 2 reads the
        // record group, whose ten data words are then reassembled into bytes and formatted on
        // demand by the RER_* properties.
        internal class MyHPTask_ReadSingleEventRecord_Impl : HighPriorityTask
        {
            /// <summary>
            /// True when no previous task was given, which is also when this task creates its own
            /// summary group.
            /// </summary>
            public readonly bool IsFirstRecord;
            public readonly DateTime m_RequestedRecordDateTime;
            public readonly uint? m_RequestedRecordNumber;
            /// <summary>
            /// The third consecutive NoAnswer ends this task, one more attempt than the archive
            /// task allows.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 3;

            //Summary of events archive info:
            private GroupOfVariables m_SummaryEventArchInfo;
            /// <summary>
            /// Summary variables, shared by reference with any task chained from this one, so a
            /// chain reads the summary once.
            /// </summary>
            private SlaveVar_Integer m_SEA_QuantityOfRecordsVar;
            private SlaveVar_DateTime m_SEA_FirstRecordDateTimeVar;
            private SlaveVar_DateTime m_SEA_LastRecordDateTimeVar;
            private SlaveVar_Integer m_IndexOfRequestingRecordVar;

            /// <summary>
            /// Each SEAI_* value is null until the summary group has been loaded.
            /// </summary>
            public uint? SEAI_QuantityOfRecords
            {
                get { return m_SEA_QuantityOfRecordsVar.IsLoaded ?
                        (uint?)m_SEA_QuantityOfRecordsVar.GetAsUInt64_Raw : null; }
            }
            public DateTime? SEAI_FirstRecordDateTime
            {
                get { return m_SEA_FirstRecordDateTimeVar.IsLoaded ?
                        (DateTime?)m_SEA_FirstRecordDateTimeVar.VariableValue : null; }
            }
            public DateTime? SEAI_LastRecordDateTime
            {
                get { return m_SEA_LastRecordDateTimeVar.IsLoaded ?
                        (DateTime?)m_SEA_LastRecordDateTimeVar.VariableValue : null; }
            }

            /// <summary>
            /// Record group: index, date, event code, parameter type, parameter code and byte
            /// count, then ten 16-bit data words and one trailing access word, at consecutive
            /// offsets from 0x2200.
            /// </summary>
            private GroupOfVariables m_ReadedEventRecord;
            private SlaveVar_Integer m_IndexOfReadedRecordVar;
            private SlaveVar_DateTime m_RER_RecordDateTimeVar;
            private SlaveVar_Integer m_RER_EventCodeVar;
            private SlaveVar_Integer m_RER_ParamTypeVar;
            private SlaveVar_Integer m_RER_ParamCodeVar;
            private SlaveVar_Integer m_RER_ParamDataSizeVar;
            private SlaveVar_Integer m_RER_ParamData1Var;
            private SlaveVar_Integer m_RER_ParamData2Var;
            private SlaveVar_Integer m_RER_ParamData3Var;
            private SlaveVar_Integer m_RER_ParamData4Var;
            private SlaveVar_Integer m_RER_ParamData5Var;
            private SlaveVar_Integer m_RER_ParamData6Var;
            private SlaveVar_Integer m_RER_ParamData7Var;
            private SlaveVar_Integer m_RER_ParamData8Var;
            private SlaveVar_Integer m_RER_ParamData9Var;
            private SlaveVar_Integer m_RER_ParamData10Var;
            /// <summary>
            /// RER_* values are null until the record group has been read in transaction 2.
            /// </summary>
            public uint? RER_IndexOfRecord
            {
                get { return m_IndexOfReadedRecordVar.IsLoaded ?
                        (uint?)m_IndexOfReadedRecordVar.GetAsUInt64_Raw : null; }
            }
            public DateTime? RER_RecordDateTime
            {
                get { return m_RER_RecordDateTimeVar.IsLoaded ?
                        (DateTime?)m_RER_RecordDateTimeVar.VariableValue : null; }
            }

            /// <summary>
            /// Maps event codes 1 to 8 to text; any other code yields an "unknown event" string
            /// containing the code, never null.
            /// </summary>
            private static string GetEventStrByCode(int eventCode)
            {
                string retStr = null;
                switch (eventCode)
                {
                    case 1: retStr = "Включение питания"; break;
                    case 2: retStr = "Изменение настроек по внешнему интерф."; break;
                    case 3: retStr = "Изменение настроек из меню прибора"; break;
                    case 4: retStr = "Изменение настроек ИСП"; break;
                    case 5: retStr = "Инициализация архива"; break;
                    case 6: retStr = "Изменение даты/времени внутренних часов"; break;
                    case 7: retStr = "Обновление ПО"; break;
                    case 8: retStr = "Подключение по GPRS"; break;
                    default: retStr = "Неизвестное событие. Код " + eventCode; break;
                }
                return retStr;
            }
            /// <summary>
            /// Null until the event code has been loaded; after that, always a string.
            /// </summary>
            public string RER_EventString
            {
                get
                {
                    return m_RER_EventCodeVar.IsLoaded ?
                      GetEventStrByCode(m_RER_EventCodeVar.GetAsInt32) : null;
                }
            }

            /// <summary>
            /// Maps parameter codes in the 0x1000, 0x2000 and 0x3000 ranges to display names,
            /// several of them only as their "ev" identifier text. Any unlisted code yields an
            /// "unknown parameter" string, never null.
            /// </summary>
            private static string GetParamNameByCode(int paramCode)
            {
                string retStr = null;
                switch (paramCode)
                {
                    case 0x0001: retStr = "Дата/время включения"; break;
                    case 0x0002: retStr = "evGPRSConnect"; break;
                    case 0x0003: retStr = "Дата/время инициализации"; break;
                    case 0x0004: retStr = "Новая версия ПО"; break;
                    case 0x0005: retStr = "evChangePP"; break;
                    case 0x0006: retStr = "evInitInterval"; break;
                    case 0x0007: retStr = "evFactorySettings"; break;
                    case 0x100A: retStr = "evReadDt"; break;
                    case 0x100B: retStr = "Новое значение даты/времени"; break;
                    case 0x100C: retStr = "Новое значение начала суток"; break;
                    case 0x100D: retStr = "Новое значение расчётных суток"; break;
                    case 0x100E: retStr = "evLog_N"; break;
                    case 0x100F: retStr = "evPP_ID"; break;
                    case 0x1010: retStr = "Новое значение Qмин"; break;
                    case 0x1011: retStr = "Новое значение Qмакс"; break;
                    case 0x1012: retStr = "Новое значение Qотс"; break;
                    case 0x1013: retStr = "Новое значение Qдог"; break;
                    case 0x1014: retStr = "Новое значение Qдог,мин"; break;
                    case 0x1015: retStr = "Новое значение Tмин"; break;
                    case 0x1016: retStr = "Новое значение Tмакс"; break;
                    case 0x1017: retStr = "Новое значение Tдог"; break;
                    case 0x1018: retStr = "Новое значение Pмин"; break;
                    case 0x1019: retStr = "Новое значение Pмакс"; break;
                    case 0x101A: retStr = "Новое значение Pдог"; break;
                    case 0x101B: retStr = "Новое значение Pбар"; break;
                    case 0x101C: retStr = "evVs_min"; break;
                    case 0x101D: retStr = "evVs_max"; break;
                    case 0x101E: retStr = "evVs_dog"; break;
                    case 0x101F: retStr = "evVp_min"; break;
                    case 0x1020: retStr = "evVp_max"; break;
                    case 0x1021: retStr = "evVp_dog"; break;
                    case 0x1022: retStr = "evD"; break;
                    case 0x1023: retStr = "Новое значение: Азот,%"; break;
                    case 0x1024: retStr = "Новое значение: CO2,%"; break;
                    case 0x1025: retStr = "Новое значение: плотность, кг/м³"; break;
                    case 0x1026: retStr = "evdriveReg"; break;
                    case 0x1027: retStr = "evdTimeArhive"; break;
                    case 0x1028: retStr = "evX1"; break;
                    case 0x1029: retStr = "evX2"; break;
                    case 0x102A: retStr = "evLengthRecArhive"; break;
                    case 0x102B: retStr = "evCountArhieve"; break;
                    case 0x102C: retStr = "evTimeLCDEnabled"; break;
                    case 0x102D: retStr = "Новое значение веса импульса"; break;
                    case 0x102E: retStr = "evdTimeClean"; break;
                    case 0x102F: retStr = "evQnc"; break;
                    case 0x1030: retStr = "evTipDD"; break;
                    case 0x1031: retStr = "evCleanOn"; break;
                    case 0x1032: retStr = "evIdacMin"; break;
                    case 0x1033: retStr = "evIdacMax"; break;
                    case 0x1034: retStr = "evDac"; break;
                    case 0x1035: retStr = "evDacType"; break;
                    case 0x1036: retStr = "evKsg"; break;
                    case 0x1037: retStr = "evTypeCalc"; break;

                    case 0x2000: retStr = "evArchRecord"; break;
                    case 0x2001: retStr = "evIntRecord"; break;
                    case 0x2100: retStr = "evInfoRec"; break;
                    case 0x2101: retStr = "evReadInfoBDT"; break;
                    case 0x2102: retStr = "evReadInfoEDT"; break;
                    case 0x2200: retStr = "evEventRec"; break;
                    case 0x2300: retStr = "Новый заводской номер"; break;
                    case 0x2301: retStr = "evIPAddrBootPr"; break;
                    case 0x2302: retStr = "evIPPortBootPr"; break;
                    case 0x2303: retStr = "evIPAddrBootRes"; break;
                    case 0x2304: retStr = "evIPPortBootRes"; break;
                    case 0x2305: retStr = "evAPName"; break;
                    case 0x2306: retStr = "evUserName"; break;
                    case 0x2307: retStr = "evUserPass"; break;
                    case 0x2308: retStr = "evIntervalSize"; break;
                    case 0x2309: retStr = "Коэфф. сжимаемости: константа"; break;

                    case 0x3000: retStr = "Метод расчёта Ксж"; break;
                    case 0x3001: retStr = "Новое значение: плотность, кг/м³"; break;
                    case 0x3002: retStr = "Новое значение: Азот,%"; break;
                    case 0x3003: retStr = "Новое значение: CO2,%"; break;
                    case 0x3004: retStr = "Метан"; break;
                    case 0x3005: retStr = "Этан"; break;
                    case 0x3006: retStr = "Пропан "; break;
                    case 0x3007: retStr = "н-Бутан"; break;
                    case 0x3008: retStr = "Изобутан"; break;
                    case 0x3009: retStr = "н-Пентан"; break;
                    case 0x300A: retStr = "Изопентан"; break;
                    case 0x300B: retStr = "н-Гексан"; break;
                    case 0x300C: retStr = "н-Гептан"; break;
                    case 0x300D: retStr = "н-Октан"; break;
                    case 0x300E: retStr = "н-Нонан"; break;
                    case 0x300F: retStr = "н-Декан"; break;
                    case 0x3010: retStr = "Водород"; break;
                    case 0x3011: retStr = "Кислород"; break;
                    case 0x3012: retStr = "Монооксид углерода"; break;
                    case 0x3013: retStr = "Вода "; break;
                    case 0x3014: retStr = "Сероводород"; break;
                    case 0x3015: retStr = "Гелий"; break;
                    case 0x3016: retStr = "Аргон"; break;
                    case 0x3017: retStr = "Компонент 22"; break;
                    case 0x3018: retStr = "Компонент 23"; break;
                    case 0x3019: retStr = "Компонент 24"; break;
                    case 0x301A: retStr = "Компонент 25"; break;
                    case 0x301B: retStr = "Компонент 26"; break;
                    case 0x301C: retStr = "Компонент 27"; break;
                    case 0x301D: retStr = "Компонент 28"; break;
                    case 0x301E: retStr = "Компонент 29"; break;
                    case 0x301F: retStr = "Компонент 30"; break;
                    case 0x3020: retStr = "Компонент 31"; break;
                    case 0x3021: retStr = "Компонент 32"; break;
                    case 0x3022: retStr = "Компонент 33"; break;
                    case 0x3023: retStr = "Компонент 34"; break;
                    case 0x3024: retStr = "Компонент 35"; break;
                    case 0x3025: retStr = "Компонент 36"; break;
                    case 0x3026: retStr = "Компонент 37"; break;
                    case 0x3027: retStr = "Компонент 38"; break;
                    case 0x3028: retStr = "Компонент 39"; break;
                    case 0x3029: retStr = "Компонент 40"; break;
                    case 0x302A: retStr = "Компонент 41"; break;
                    case 0x302B: retStr = "Компонент 42"; break;
                    case 0x302C: retStr = "Компонент 43"; break;
                    case 0x302D: retStr = "Компонент 44"; break;
                    case 0x302E: retStr = "Компонент 45"; break;
                    case 0x302F: retStr = "Компонент 46"; break;
                    case 0x3030: retStr = "Компонент 47"; break;
                    case 0x3031: retStr = "Компонент 48"; break;
                    case 0x3032: retStr = "Компонент 49"; break;
                    case 0x3033: retStr = "Компонент 50"; break;
                    case 0x3034: retStr = "Компонент 51"; break;
                    case 0x3035: retStr = "Компонент 52"; break;
                    case 0x3036: retStr = "Компонент 53"; break;
                    case 0x3037: retStr = "Компонент 54"; break;
                    case 0x3038: retStr = "Компонент 55"; break;
                    case 0x3039: retStr = "Компонент 56"; break;
                    case 0x303A: retStr = "Компонент 57"; break;
                    case 0x303B: retStr = "Компонент 58"; break;
                    case 0x303C: retStr = "Компонент 59"; break;
                    case 0x303D: retStr = "Компонент 60"; break;
                    case 0x303E: retStr = "Компонент 61"; break;
                    case 0x303F: retStr = "Компонент 62"; break;
                    case 0x3040: retStr = "Компонент 63"; break;
                    case 0x3041: retStr = "Сумма долей компонент смеси"; break;

                    // The code is appended in decimal, so a code of 0x4000 would read as 16384.
                    default: retStr = "Неизвестный параметр. Код " + paramCode; break;
                }
                return retStr;
            }
            public string RER_ParamName
            {
                get
                {
                    return m_RER_ParamCodeVar.IsLoaded ?
                      GetParamNameByCode(m_RER_ParamCodeVar.GetAsInt32) : null;
                }
            }

            /// <summary>
            /// Twenty bytes rebuilt from the ten data words after a successful record read. It
            /// stays null until then, which makes RER_ParamValue return null.
            /// </summary>
            private byte[] m_EventParamValueData;

            /// <summary>
            /// Formats raw parameter bytes by type code. It starts from a fallback text with a hex
            /// dump of the data, and that text remains the result for unknown types, structure
            /// types and sizes a case does not handle. For the loop-built integers, byte 0 is the
            /// least significant.
            /// </summary>
            private static string GetParamValueByTypeFromRAWData(int paramId, int typeCode, int dataSize, byte[] rawData)
            {
                // A declared size of zero yields null, and a size above the buffer is clamped to
                // its length, which is 20 bytes for event data.
                if (dataSize == 0) return null;
                if (dataSize > rawData.Length) dataSize = rawData.Length;

                Convert8BytesBlock cnv = new Convert8BytesBlock();
                string retValue = "Неизвестный тип данных: код " + typeCode + ", данные 0x" + BitConverter.ToString(rawData, 0, dataSize);

                switch (typeCode)
                {
                    // Signed integers of 1, 2, 4 or 8 bytes go through the converter. Other sizes
                    // up to 8 are accumulated like the unsigned case and printed unsigned. Sizes
                    // over 8 keep the fallback text.
                    case 0x0000: //signed int
                        if (dataSize < 9)
                        {
                            ulong sint = 0;
                            switch (dataSize)
                            {
                                case 1:
                                    cnv.Byte0 = rawData[0];
                                    retValue = cnv.SignedByte0.ToString();
                                    break;
                                case 2:
                                    cnv.Byte0 = rawData[0];
                                    cnv.Byte1 = rawData[1];
                                    retValue = cnv.SignedWord0.ToString();
                                    break;
                                case 4:
                                    cnv.Byte0 = rawData[0];
                                    cnv.Byte1 = rawData[1];
                                    cnv.Byte2 = rawData[2];
                                    cnv.Byte3 = rawData[3];
                                    retValue = cnv.SignedDWord0.ToString();
                                    break;
                                case 8:
                                    cnv.Byte0 = rawData[0];
                                    cnv.Byte1 = rawData[1];
                                    cnv.Byte2 = rawData[2];
                                    cnv.Byte3 = rawData[3];
                                    cnv.Byte4 = rawData[4];
                                    cnv.Byte5 = rawData[5];
                                    cnv.Byte6 = rawData[6];
                                    cnv.Byte7 = rawData[7];
                                    retValue = cnv.SignedQWord0.ToString();
                                    break;
                                default:
                                    for (int i = dataSize - 1; i >= 0; i--)
                                    {
                                        sint = (sint << 8) | rawData[i];
                                    }
                                    retValue = sint.ToString();
                                    break;
                            }
                        }
                        break;
                    // Builds the value with rawData[0] as the lowest byte: size 2 with bytes 0x34,
                    // 0x12 gives 0x1234, printed as 4660.
                    case 0x0001: //unsigned int
                        if (dataSize < 9)
                        {
                            ulong uint_ = 0;
                            for (int i = dataSize - 1; i >= 0; i--)
                            {
                                uint_ = (uint_ << 8) | rawData[i];
                            }
                            retValue = uint_.ToString();
                            switch (paramId)
                            {
                                // For parameter 0x3000, the values 0, 1 and 2 are replaced by
                                // calculation method names; any other value keeps its number.
                                case 0x3000: //метод расчёта Ксж
                                    switch (uint_)
                                    {
                                        case 0: retValue = "Ксж=CONST"; break;
                                        case 1: retValue = "GERG-91 mod"; break;
                                        case 2: retValue = "ВНИЦ СМВ"; break;
                                        default: break; //Значение неизвестно
                                    }
                                    break;
                            }
                        }
                        break;
                    // Float and double codes share one path chosen by size: 4 bytes decode as a
                    // float, 8 as a double, and any other size keeps the fallback text.
                    case 0x0002: //float
                    case 0x0003: //double
                        if (dataSize == 4)
                        {
                            cnv.Byte0 = rawData[0];
                            cnv.Byte1 = rawData[1];
                            cnv.Byte2 = rawData[2];
                            cnv.Byte3 = rawData[3];
                            retValue = cnv.Float0.ToString();
                        }
                        if (dataSize == 8)
                        {
                            cnv.Byte0 = rawData[0];
                            cnv.Byte1 = rawData[1];
                            cnv.Byte2 = rawData[2];
                            cnv.Byte3 = rawData[3];
                            cnv.Byte4 = rawData[4];
                            cnv.Byte5 = rawData[5];
                            cnv.Byte6 = rawData[6];
                            cnv.Byte7 = rawData[7];
                            retValue = cnv.Double0.ToString();
                        }
                        break;
                    // Decoded with code page 1251 over the first dataSize bytes.
                    case 0x0004: //ASCII
                        retValue = System.Text.Encoding.GetEncoding(1251).GetString(rawData, 0, dataSize);
                        break;
                    // Only a 7-byte value is formatted, as day.month.year hour:minute, taken from
                    // byte 4, byte 5, byte 6 plus 2000, byte 2 and byte 1; bytes 0 and 3 are not
                    // shown.
                    case 0x000A: //DT
                        if (dataSize == 7)
                        {
                            retValue = String.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}", rawData[4], rawData[5], rawData[6] + 2000, rawData[2], rawData[1]);
                        }
                        break;
                    // Structure types have no decoder here, so their result is the fallback hex
                    // text.
                    case 0x000B: //Struct_ChangeSettings
                        break;
                    case 0x000C: //Struct_GPRSConnect
                        break;
                    case 0x000D: //Struct_DateTime
                        break;
                    case 0x000E: //Struct_EquipList
                        break;

                    case 0x000F: //Struct_ChannelsList
                        break;
                }

                return retValue;
            }

            /// <summary>
            /// Needs the type, size and rebuilt data. The parameter code is read without an
            /// IsLoaded check and only matters for the 0x3000 special case.
            /// </summary>
            public string RER_ParamValue
            {
                get
                {
                    if (m_RER_ParamTypeVar.IsLoaded &&
                        m_RER_ParamDataSizeVar.IsLoaded &&
                        m_EventParamValueData != null)
                    {
                        return GetParamValueByTypeFromRAWData(
                            m_RER_ParamCodeVar.GetAsInt32, m_RER_ParamTypeVar.GetAsInt32, m_RER_ParamDataSizeVar.GetAsInt32, m_EventParamValueData);
                    }
                    return null;
                }
            }

            /// <summary>
            /// With prevTask null, the task builds its own summary group and reads it in
            /// transaction 0; otherwise it reuses the previous task's summary variables. A non-null
            /// recNumber selects a fixed record; when it is null, the record count from the summary
            /// is written as the index.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(SlaveDevice_v3 src, MyHPTask_ReadSingleEventRecord_Impl prevTask, DateTime _RequestedRecordDateTime, uint? recNumber,
              TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback) :
              base(src, null, trBeginCallback, trDoneCallback)
            {
                IsFirstRecord = prevTask == null;
                TaskMaxTimeToLife_Sec = 15.0;
                m_RequestedRecordDateTime = _RequestedRecordDateTime; //Запрашиваемая дата/время - может отличаться от фактически считанных
                m_RequestedRecordNumber = recNumber; //Допускается задавать фиксированный номер читаемой записи (например, при опросе новых событий)

                if (prevTask == null)
                {//Ещё нет SEASII, надо считать
                    // Summary group in segment 3: the 32-bit record count at 0x2100, then two
                    // DT_AKO dates at 0x2102 and 0x2109.
                    m_SummaryEventArchInfo = new GroupOfVariables(SegmentCellType.Word, 0x3, 1);
                    m_SummaryEventArchInfo.AddVariable(m_SEA_QuantityOfRecordsVar = new SlaveVar_Integer(
                        0x2100, S_UInt32Type, S_BytesOrder32, "Кол-во записей"));
                    m_SummaryEventArchInfo.AddVariable(m_SEA_FirstRecordDateTimeVar = new SlaveVar_DateTime(
                        0x2102, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время первой записи"));
                    m_SummaryEventArchInfo.AddVariable(m_SEA_LastRecordDateTimeVar = new SlaveVar_DateTime(
                        0x2109, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время последней записи"));
                }
                else
                {
                    // The same objects, not new ones, so their loaded state carries over and
                    // transaction 0 is skipped once the summary has been read.
                    m_SummaryEventArchInfo = prevTask.m_SummaryEventArchInfo;
                    m_SEA_QuantityOfRecordsVar = prevTask.m_SEA_QuantityOfRecordsVar;
                    m_SEA_FirstRecordDateTimeVar = prevTask.m_SEA_FirstRecordDateTimeVar;
                    m_SEA_LastRecordDateTimeVar = prevTask.m_SEA_LastRecordDateTimeVar;
                }

                // Index register written in transaction 1, at the full address 0x32200, with read
                // and write access like the archive control registers.
                m_IndexOfRequestingRecordVar = new SlaveVar_Integer(
                    0x32200, S_UInt32Type, S_BytesOrder32, "Номер события");
                m_IndexOfRequestingRecordVar.SetReadWriteAccess(true, true);
                m_IndexOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;

                //Определение группы запрашиваемых значений:
                m_ReadedEventRecord = new GroupOfVariables(
                    SegmentCellType.Word, 0x3, 2);
                // The read-back index comes first in the record group; RER_IndexOfRecord shows
                // which record the device returned.
                m_ReadedEventRecord.AddVariable(
                  m_IndexOfReadedRecordVar = new SlaveVar_Integer(
                      0x2200, S_UInt32Type, S_BytesOrder32, "Номер события"));
                m_ReadedEventRecord.AddVariable(
                  m_RER_RecordDateTimeVar = new SlaveVar_DateTime(
                      0x2202, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время записи"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_EventCodeVar = new SlaveVar_Integer(
                    0x2209, S_UInt16Type, S_BytesOrder16, "Код события"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamTypeVar = new SlaveVar_Integer(
                    0x220A, S_UInt16Type, S_BytesOrder16, "Тип параметра"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamCodeVar = new SlaveVar_Integer(
                    0x220B, S_UInt16Type, S_BytesOrder16, "Код параметра"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamDataSizeVar = new SlaveVar_Integer(
                    0x220C, S_UInt16Type, S_BytesOrder16, "Кол-во байт данных"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData1Var = new SlaveVar_Integer(
                    0x220D, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData2Var = new SlaveVar_Integer(
                    0x220E, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData3Var = new SlaveVar_Integer(
                    0x220F, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData4Var = new SlaveVar_Integer(
                    0x2210, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData5Var = new SlaveVar_Integer(
                    0x2211, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData6Var = new SlaveVar_Integer(
                    0x2212, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData7Var = new SlaveVar_Integer(
                    0x2213, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData8Var = new SlaveVar_Integer(
                    0x2214, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData9Var = new SlaveVar_Integer(
                    0x2215, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(
                    m_RER_ParamData10Var = new SlaveVar_Integer(
                    0x2216, S_UInt16Type, S_BytesOrder16, "Данные"));
                // The trailing word is read with the record but kept in no field or property.
                m_ReadedEventRecord.AddVariable(
                        new SlaveVar_Integer(
                        0x2217, S_UInt16Type, S_BytesOrder16, "Разграничение доступа к архивной информации"));
            }

            /// <summary>
            /// Chains from a previous task, taking its device and callbacks and sharing its summary
            /// variables.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(MyHPTask_ReadSingleEventRecord_Impl prevTask,
              DateTime _RequestedRecordDateTime, uint? recNumber) :
              this(prevTask.TaskSource, prevTask, _RequestedRecordDateTime, recNumber,
                  prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone)
            { }

            /// <summary>
            /// Builds the request for transaction 0, 1 or 2 and returns its length, or 0 when
            /// nothing is to be sent; unlike the archive task, it does not touch the device busy
            /// flag.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf,
                out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                trDescr = null;
                int tempLen = 0;
                _FirstAnswerBlockSize = 0;
                if (trNumber < 0) trNumber = 0;
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;

                bool needTransmitt = false;
                // When the summary is already loaded, transaction 0 becomes 1; ProcessAnswer
                // applies the same shift.
                if (trNumber == 0 && m_SummaryEventArchInfo.IsLoaded) trNumber++;

                switch (trNumber)
                {
                    case 0:  //Запрос сведений об архиве событий
                        // Each transaction sets its own reply wait: 2000 ms for the summary, 1500
                        // ms for the index write and 6000 ms for the record.
                        _MaxWaitAnswer_MS = 2000;
                        needTransmitt = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref tempLen, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                            m_SummaryEventArchInfo);
                        trDescr = "Запрос сведений об архиве событий...";
                        break;
                    case 1:
                        _MaxWaitAnswer_MS = 1500;
                        if (m_RequestedRecordNumber.HasValue)
                        {
                            tempLen = TaskSource.MakeADU_WriteVariable(m_IndexOfRequestingRecordVar, m_RequestedRecordNumber.Value, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            trDescr = String.Format("Запись номера запрашиваемой записи ({0})...", m_RequestedRecordNumber);
                            needTransmitt = tempLen != 0;
                        }
                        else
                        {
                            // Without a fixed number, the index written is the record count (250
                            // records writes 250), which the description labels as the last
                            // record.
                            tempLen = TaskSource.MakeADU_WriteVariable(m_IndexOfRequestingRecordVar, (uint)m_SEA_QuantityOfRecordsVar.GetAsUInt64_Raw, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            trDescr = String.Format("Запись номера последней записи ({0})...", m_SEA_QuantityOfRecordsVar.GetAsUInt64_Raw);
                            needTransmitt = tempLen != 0;
                        }
                        break;
                    case 2:
                        // The 6000 ms wait is set after the builder call, overriding the wait it
                        // chose.
                        needTransmitt = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref tempLen, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                            m_ReadedEventRecord);
                        _MaxWaitAnswer_MS = 6000;
                        trDescr = "Запрос сведений...";
                        break;
                }

                return needTransmitt ? tempLen : 0;
            }

            /// <summary>
            /// Loads the reply and steps 0 → 1 → 2 → -1 on Done. Recieving keeps the number, and
            /// any other result counts toward the retry limits.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber,
              byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult tr = TransactionResult.Undefined;
                if (receivedBytes == 0) tr = TransactionResult.NoAnswer;

                // NoAnswer is only a preset; the load result for transaction 0, 1 or 2 replaces
                // it.
                if (newTrNumber == 0 && m_SummaryEventArchInfo.IsLoaded) newTrNumber++;
                switch (newTrNumber)
                {
                    case 0:
                        tr = TaskSource.LoadDataFromBuf_TSAFE(m_SummaryEventArchInfo, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1:
                        tr = TaskSource.LoadDataFromBuf_TSAFE(m_IndexOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 2:
                        tr = TaskSource.LoadDataFromBuf_TSAFE(m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (tr == TransactionResult.Done)
                        {
                            // Rebuilds the parameter bytes in reverse word order. Data10 supplies
                            // bytes 0 and 1 and Data1 bytes 18 and 19, with the low byte first in
                            // each pair, so Data10 = 0x1234 gives [0] = 0x34 and [1] = 0x12.
                            m_EventParamValueData = new byte[20];
                            m_EventParamValueData[19] = (byte)(m_RER_ParamData1Var.GetAsInt32 >> 8);
                            m_EventParamValueData[18] = (byte)(m_RER_ParamData1Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[17] = (byte)(m_RER_ParamData2Var.GetAsInt32 >> 8);
                            m_EventParamValueData[16] = (byte)(m_RER_ParamData2Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[15] = (byte)(m_RER_ParamData3Var.GetAsInt32 >> 8);
                            m_EventParamValueData[14] = (byte)(m_RER_ParamData3Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[13] = (byte)(m_RER_ParamData4Var.GetAsInt32 >> 8);
                            m_EventParamValueData[12] = (byte)(m_RER_ParamData4Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[11] = (byte)(m_RER_ParamData5Var.GetAsInt32 >> 8);
                            m_EventParamValueData[10] = (byte)(m_RER_ParamData5Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[9] = (byte)(m_RER_ParamData6Var.GetAsInt32 >> 8);
                            m_EventParamValueData[8] = (byte)(m_RER_ParamData6Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[7] = (byte)(m_RER_ParamData7Var.GetAsInt32 >> 8);
                            m_EventParamValueData[6] = (byte)(m_RER_ParamData7Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[5] = (byte)(m_RER_ParamData8Var.GetAsInt32 >> 8);
                            m_EventParamValueData[4] = (byte)(m_RER_ParamData8Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[3] = (byte)(m_RER_ParamData9Var.GetAsInt32 >> 8);
                            m_EventParamValueData[2] = (byte)(m_RER_ParamData9Var.GetAsInt32 & 0xFF);
                            m_EventParamValueData[1] = (byte)(m_RER_ParamData10Var.GetAsInt32 >> 8);
                            m_EventParamValueData[0] = (byte)(m_RER_ParamData10Var.GetAsInt32 & 0xFF);
                        }
                        break;
                }

                if (tr == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    // Done on transaction 2 ends the sequence; earlier transactions advance by
                    // one.
                    if (newTrNumber == 2)
                    {
                        newTrNumber = -1;
                    }
                    else
                    {
                        newTrNumber++;
                    }
                }
                else if (tr != TransactionResult.Recieving)
                {
                    // With m_MaxRetriesHPTr 3, the third consecutive NoAnswer ends the task, and a
                    // ProtocolException ends it once the counter exceeds 1.
                    m_retryCnt++;
                    if ((tr == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
                      (tr == TransactionResult.ProtocolException && m_retryCnt > 1))
                    {
                        newTrNumber = -1;
                    }
                }

                return tr;
            }//ProcessAnswer
        }

        #endregion
    }
}
