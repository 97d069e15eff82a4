/*
 * Models one flow meter for the surrounding I/O framework. It lays out the device registers as
 * segment-addressed variable groups, and it runs multi-step tasks that read archive and event
 * records. It also exposes gas-composition variables for each calculation method and feeds per-ray
 * diagnostics to a display control. LoadVersion_2015 stores the version value that later branches
 * test and builds every group, calling AddCommonSettingsGroups for the settings part. Archive
 * reads chain through m_PrevArchTaskRef, and event reads chain through a constructor that takes
 * the previous task. The ray arrays are shared by the transaction handler, AvailableRaysMask and
 * the IUfgDiagnosticData getters.
 */
#region using
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GALDELIX.DataIO.SlaveDevices.BP20Uni;
#endregion

namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// Расходомер-счетчик "UFG" (вычислитель ВР-20)
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_UFG, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2), typeof(FormEditSettings_BP20EpOuts), typeof(Device_BP20_EditForm_Pbar) }, FeaturesFlagsEnum.HasDeviceInfoReport | FeaturesFlagsEnum.AutoIdentificateFWVer)]
    internal class Device_BP20_UFG_Ep: Device_BP20Uni,IHasGasMix, IHasGasMix_v2, IHasArchivesAndReports, ISpecificVisualizations, IDisposable, IUfgDiagnosticData
    {
        #region Static

        /// <summary>
        /// User readable device type identification string
        /// </summary>
        internal const string C_DeviceName = "Расходомер-счётчик газа 'UFG' (ВР-20)";

        /// <summary>
        /// User friendly device type (short)
        /// </summary>
        internal const string C_DeviceNameShort = "UFG ВР-20";

        /// <summary>
        /// Короткое имя для переменной "Расход стандартный" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_Qst = "Qст, м³/ч";
        /// <summary>
        /// Короткое имя для переменной "Расход рабочий" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_Qwr = "Qр, м³/ч";
        /// <summary>
        /// Короткое имя для переменной "Температура" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_T_C = "Т, °C";
        /// <summary>
        /// Короткое имя для переменной "Давление абсолютно" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_P_MPA = "Pабс, МПа";
        /// <summary>
        /// Короткое имя для переменной "Скорость потока" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_Vflow = "Vпот, м/с";
        /// <summary>
        /// Короткое имя для переменной "Скорость звука" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_Vs = "Vзв, м/с";
        /// <summary>
        /// Короткое имя для переменной "Давление избыточное" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_Pizb = "Pизб, МПа";
        /// <summary>
        /// Короткое имя для переменной "Стандартный объём" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_VolSt = "Vст,м³";
        /// <summary>
        /// Короткое имя для переменной "Стандартный объём" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_VolStRev = "Vст,обр[м³]";
        /// <summary>
        /// Короткое имя для переменной "Код НС" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_AlarmCode = "Код НС";
        /// <summary>
        /// Короткое имя для переменной "Скорость звука луча X" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_Vray_X = "VRay";
        /// <summary>
        /// Короткое имя для переменной "Скорость потока луча X" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
        internal static readonly string S_ShortName_VFlow_X = "VFlow";
        /// <summary>
        /// Короткое имя для переменной "Кол-во лучей" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
       internal static readonly string S_ShortName_NRays = "NRays";
        /// <summary>
        /// Короткое имя для переменной "Смещение лучей" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
       internal static readonly string S_ShortName_OffRays = "OffRays";
        /// <summary>
        /// Короткое имя для переменной "Статусы каналов" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
       internal static readonly string S_ShortName_ChsSt = "ChsSt";
        /// <summary>
        /// Короткое имя для переменной "Массовый расход" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
       internal static readonly string S_ShortName_MassFlow = "Qm, кг/ч";
        /// <summary>
        /// Короткое имя для переменной "Масса" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
       internal static readonly string S_ShortName_MassSum = "M, кг";
        /// <summary>
        /// Короткое имя для переменной "Масса (обр)" с единицами измерений для вывода во всплывающих тултипах
        /// </summary>
       internal static readonly string S_ShortName_MassSumRev = "M,обр[кг]";

        #endregion

        #region HighPriorityTask

        // Reads one archive record in two transactions. Transaction 0 writes the channel, the
        // archive type and either a record number or a requested date into the request registers
        // at segment 3 from 0x2000. Transaction 1 reads the record block back from the same area.
        // The decoded fields are public so the caller can take values from the finished task. The
        // date or number the device actually returned goes to ReadedRecordDateTime or
        // ReadedRecordNumber.
        internal class MyHPTask_ReadSingleArchRecord_Impl : HPTask_ReadSingleArchRecord_Generic
        {
            //Variables for pre request writting
            private GroupOfVariables m_PreRequestDataGrp;
            //Variables for single record data reading
            private SlaveVar_DateTime m_RecordDTVar;
            /// <summary>
            /// Created only for Interval_ByRecNum archives. For every other archive type it stays
            /// null, and ProcessAnswer tests for null before taking a record number from it.
            /// </summary>
            private SlaveVar_Integer m_RecordNumberVar;
            /// <summary>
            /// The twelve volume fields are declared forward first and reverse second, but the
            /// register layout in the constructor interleaves them: working, standard, restored
            /// working, restored standard, sum working, sum standard. Field order therefore says
            /// nothing about addresses. Units are set at construction and may be replaced after a
            /// Day record is read.
            /// </summary>
            public SlaveVar_Integer Vw;
            public SlaveVar_Integer Vwrest;
            public SlaveVar_Integer Vwsum;
            public SlaveVar_Integer Vs;
            public SlaveVar_Integer Vsrest;
            public SlaveVar_Integer Vssum;
            public SlaveVar_Integer Vw_rev;
            public SlaveVar_Integer Vwrest_rev;
            public SlaveVar_Integer Vwsum_rev;
            public SlaveVar_Integer Vs_rev;
            public SlaveVar_Integer Vsrest_rev;
            public SlaveVar_Integer Vssum_rev;
            public SlaveVar_Float T_C;
            public SlaveVar_Float P_MPa;
            public SlaveVar_Integer AlarmCode;
            public SlaveVar_Integer AlarmDuration_SecOrM;//Длительность в секундах (для часового архива) или минутах (для суточного и 5-ти минутного архивов)
            /// <summary>
            /// The last 16-bit word of the record. For Day records ProcessAnswer tests its 0x8000
            /// bit to choose the volume unit of all twelve volume fields.
            /// </summary>
            public SlaveVar_Integer ArchiveFlags;
            //
            private readonly int m_MaxRetriesHPTr = 2;
            //
            public readonly string VolumePrecisionStr;
            /// <summary>
            /// Paired with VolumePrecisionStr. The constructor fixes them to 3 and "N3", so
            /// anything formatting volumes from this task gets three decimals.
            /// </summary>
            public readonly int VolumePrecisionN;
            /// <summary>
            /// Builds two variable groups: a short write group for the request and a long read
            /// group for the record. A null recNumber selects a read by date, which adds the date
            /// variable to the write group. A non-null recNumber leaves the write group two
            /// variables long. Both groups live only in this task instance.
            /// </summary>
            public MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3 src, bool isFirstRead, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, uint? recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
                :
                base(src, isFirstRead, null, _ArchRecordType, channelNum, _RequestedRecordDateTime, recNumber, trBeginCallback, trDoneCallback, tag)
            {
                // Both precision values are fixed here and are not changed by archive type or
                // unit.
                VolumePrecisionStr = "N3";
                VolumePrecisionN = 3;
                TaskMaxTimeToLife_Sec = 15d;
                // Alarm-time fields count seconds in hour records and minutes in every other
                // archive type. This string becomes the unit of each of them. Example: a Day
                // record labels every "Время НС" field in мин.
                string minOrSec = (_ArchRecordType == ArchiveTypeEnum.Hour ? "сек" : "мин");
                //Составляем группу переменных (при необходимости считываем только одну запись архива)
                m_PreRequestDataGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)3, 1);
                //Упаковываем "Номер канала и тип архива"
                SlaveVar_Integer ChannelNumAndArchRecordType = new SlaveVar_Integer(0x00002000, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер канала и тип архива", null, "X8");
                // The 32-bit channel/type word fills 0x2000-0x2001, so the record number at 0x2002
                // follows it directly and both go out in one contiguous write.
                SlaveVar_Integer RecordNumberVar = new SlaveVar_Integer(0x00002002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи", null);
                // Placed at 0x2003, straight after the record number. It is added to the write
                // group only when the read is by date, so a by-number request never writes a date.
                SlaveVar_DateTime RequestedRecordDateTimeVar = new SlaveVar_DateTime(0x00002003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время запр. записи", null);
                // The order of variables here fixes the order of the object[] values in
                // WriteCommandToSndBuf: channel/type word, then record number, then date.
                // Reordering one side without the other writes values into the wrong registers.
                m_PreRequestDataGrp.AddVariables(ChannelNumAndArchRecordType, RecordNumberVar);
                if (recNumber == null)// Запись по дате, добавляем чтение параметров дата/время
                {
                    // With the date added, the write carries three values and the record number is
                    // sent as 0. Without it, only two values are sent.
                    m_PreRequestDataGrp.AddVariable(RequestedRecordDateTimeVar);
                }
                // Readable as well as writable because ProcessAnswer passes the answer to the
                // write through LoadDataFromBuf_TSAFE for this same group.
                m_PreRequestDataGrp.SetReadWriteAccess(true, true);
                //
                SingleRecGroupOfVariables = new GroupOfVariables(SegmentCellType.Word, (ushort)3, 2);
                // Uses 0x2003, the address the requested date is written to. The read returns the
                // record's own date/time from the place where the request put its date, which may
                // differ from the requested one.
                m_RecordDTVar = new SlaveVar_DateTime(0x00002003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи", null);
                // Interval records are addressed by number. The number at 0x2002 is read back
                // ahead of the date and becomes ReadedRecordNumber after a successful read.
                if (_ArchRecordType == ArchiveTypeEnum.Interval_ByRecNum)
                {
                    // Same address and type as the write-side record number, but a separate
                    // object, so the value read back does not overwrite the request variable.
                    m_RecordNumberVar = new SlaveVar_Integer(0x00002002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи", null);
                    SingleRecGroupOfVariables.AddVariables(m_RecordNumberVar);
                }
                SingleRecGroupOfVariables.AddVariables(m_RecordDTVar);
                //
                string VolumeMeasUnitStr = (_ArchRecordType == ArchiveTypeEnum.Hour) ? "л" : "м³";
                // Each AddVariable result is fed into the next constructor, so fields sit back to
                // back from 0x2007 in the order listed. Inserting, removing or reordering a line
                // shifts the address of every later field and desynchronises the record decode.
                uint varAddr = 0x00002007;
                // Working volume comes first and standard volume second. The interleaving
                // continues through the restored and sum pairs and then repeats for the reverse
                // direction.
                varAddr = SingleRecGroupOfVariables.AddVariable(Vw = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем рабочий", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vs = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем стандартный", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vwrest = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем восстановленный рабочий", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vsrest = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем восстановленный стандартный", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vwsum = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем суммарный рабочий", "м³", null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vssum = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем суммарный стандартный", "м³", null));
                // The reverse-direction block mirrors the six forward fields in the same
                // interleaved order and units.
                varAddr = SingleRecGroupOfVariables.AddVariable(Vw_rev = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем рабочий реверсивный", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vs_rev = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем стандартный реверсивный", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vwrest_rev = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем восстановленный рабочий реверсивный", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vsrest_rev = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем восстановленный стандартный реверсивный", VolumeMeasUnitStr, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vwsum_rev = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем суммарный рабочий реверсивный", "м³", null));
                varAddr = SingleRecGroupOfVariables.AddVariable(Vssum_rev = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Объем суммарный стандартный реверсивный", "м³", null));
                // The compressibility factor is read but kept in no field, so it is reachable only
                // through the group. It still takes its place in the address sequence.
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Float(varAddr, Device_BP20Uni.S_Float32Type, Device_BP20Uni.S_BytesOrder32, "Коэффициент сжимаемости", null, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(P_MPa = new SlaveVar_Float(varAddr, Device_BP20Uni.S_Float32Type, Device_BP20Uni.S_BytesOrder32, "Давление", "МПа", null));
                varAddr = SingleRecGroupOfVariables.AddVariable(T_C = new SlaveVar_Float(varAddr, Device_BP20Uni.S_Float32Type, Device_BP20Uni.S_BytesOrder32, "Температура", "°C", null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Float(varAddr, Device_BP20Uni.S_Float32Type, Device_BP20Uni.S_BytesOrder32, "Коэффициент перевода", null, null));
                // Shown in hex (X8) because it is a bit mask. The bit names are in
                // m_ArchiveAlarmCodesBitsImpl, indexed by bit position.
                varAddr = SingleRecGroupOfVariables.AddVariable(AlarmCode = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Код НС", null, "X8"));
                // From here on each field is a single 16-bit word, so each one advances the
                // address by one.
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Количество точек", null, null));
                // Per-condition alarm times, all in the unit chosen by minOrSec. The first eight
                // labels follow the names that m_ArchiveAlarmCodesBitsImpl gives to bits
                // 0x00010000 through 0x00800000.
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Общий бит НС от ПП)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Нет питания)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Нет связи)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Q > Qmax или Qotc <= Q <= Qmin)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Т > Tmax или T < Tmin)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (P > 1.1 * Pmax или P < Pmin)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Vs > Vs max или Vs < Vs min)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Vp > Vp max или Vp < Vp min)", minOrSec, null));
                // The seven fields labelled with hex values have no named condition. They still
                // occupy one word each and must stay in place to keep the later fields at their
                // addresses.
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х01000000)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х02000000)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х04000000)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х08000000)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х10000000)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х20000000)", minOrSec, null));
                varAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (0х40000000)", minOrSec, null));
                // The general alarm time is the only duration kept in a public field. Its unit is
                // seconds for Hour records and minutes otherwise.
                varAddr = SingleRecGroupOfVariables.AddVariable(AlarmDuration_SecOrM = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Время НС (Общий бит НС)", minOrSec, null));
                // The last field, so the returned next address is not needed.
                SingleRecGroupOfVariables.AddVariable(ArchiveFlags = new SlaveVar_Integer(varAddr, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Флаги архива", null, null));
            }

            /// <summary>
            /// Two transactions: 0 for the request write and 1 for the record read. ProcessAnswer
            /// ends the task after transaction 1.
            /// </summary>
            internal override int? MaxTransactionsCount
            {
                get { return 2; }
            }

            /// <summary>
            /// Builds the request bytes for the current transaction into sndBuf and returns their
            /// count, or 0 when building failed. It also marks the device busy. The flag is cleared
            /// only in ProcessAnswer once the task finishes or gives up.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                // Set on every transaction, including retries, so the device stays marked busy for
                // the whole task.
                TaskSource.m_DeviceBusy = true;
                trDescr = null;
                // Starts from the device's default answer timeout. The builders may adjust it by
                // ref, and transaction 1 then forces it to 1000 ms.
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                int bytesForSendCount = 0;
                _FirstAnswerBlockSize = 0;
                // A negative transaction number is treated as the first one.
                if (trNumber < 0) trNumber = 0;
                bool success = false;
                if (trNumber == 0)
                {
                    // The low 16 bits carry the archive type code: Hour 1, Day 2, Month 3,
                    // Interval_ByRecNum 4. Any other type keeps the initial 1. The channel goes in
                    // the high 16 bits, so Day on channel 2 gives 0x00020002.
                    uint myChannelNumAndType = 0x00000001;
                    switch (this.ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour: myChannelNumAndType = 0x00000001; break;
                        case ArchiveTypeEnum.Day: myChannelNumAndType = 0x00000002; break;
                        case ArchiveTypeEnum.Month: myChannelNumAndType = 0x00000003; break;
                        case ArchiveTypeEnum.Interval_ByRecNum: myChannelNumAndType = 0x00000004; break;
                    }
                    // Only the low 16 bits of ChannelNum survive the shift into the 32-bit word.
                    myChannelNumAndType |= this.ChannelNum << 16;
                    // Reading by number: the write group holds no date variable, so exactly two
                    // values are passed. The ushort cast keeps only the low 16 bits of the number.
                    if (this.RequestedRecordNumber != null)
                    {
                        bytesForSendCount = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { myChannelNumAndType, (ushort)this.RequestedRecordNumber }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = String.Format("Запись номера канала ({0}), типа архива ({1}) и номера запрашиваемой записи ({2})...", this.ChannelNum, this.ArchRecordType, (uint)this.RequestedRecordNumber);
                    }
                    else
                    {
                        // Reading by date: a record number of 0 fills the slot at 0x2002, and the
                        // requested date follows at 0x2003.
                        bytesForSendCount = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { myChannelNumAndType, (ushort)0, this.RequestedRecordDateTime }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = String.Format("Запись номера канала ({0}), типа архива ({1}) и даты/времени запрашиваемой записи ({2})...", this.ChannelNum, this.ArchRecordType, this.RequestedRecordDateTime);
                    }
                    // A zero byte count from the builder means the request could not be made.
                    success = (bytesForSendCount != 0);
                }
                else if (trNumber == 1)
                {
                    // Requests the whole SingleRecGroupOfVariables in one read. The builder
                    // reports success itself and fills the byte count through the ref parameter.
                    success = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref bytesForSendCount, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, SingleRecGroupOfVariables);
                    trDescr = "Чтение данных архива...";
                    // Set after the builder ran, so this 1000 ms replaces whatever timeout the
                    // builder chose.
                    _MaxWaitAnswer_MS = 1000;
                }

                if (!success)
                {
                    // Any transaction number other than 0 or 1 also ends up here, because success
                    // stays false.
                    return 0;
                }

                return bytesForSendCount;
            }

            /// <summary>
            /// Loads the answer for the current transaction, then advances or retries. newTrNumber
            /// becomes -1 when the task ends, either by completion or by running out of retries,
            /// and at that point the device busy flag is cleared.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult result = TransactionResult.Undefined;
                //
                if (receivedBytes == 0) { result = TransactionResult.NoAnswer; }
                //
                switch (newTrNumber)
                {
                    case 0://Запрос записи
                        // The answer to the write is checked against the request through the same
                        // group.
                        result = TaskSource.LoadDataFromBuf_TSAFE(m_PreRequestDataGrp, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1://Чтение записи            
                        // Decodes the full record. The unit and date/number steps below run only
                        // when decoding reports Done.
                        result = TaskSource.LoadDataFromBuf_TSAFE(SingleRecGroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (result == TransactionResult.Done)
                        {
                            // Day records only: bit 0x8000 of the archive flags chooses the volume
                            // unit for all twelve volume fields, including the sums created as m³.
                            // Example: flags 0x8001 give м³, and flags 0x0001 give м³/10³. The
                            // same 0x8000 value appears in the producer-only archive command list
                            // as the daily-in-m³ marker.
                            if (this.ArchiveFlags != null && this.ArchiveFlags.IsLoaded && this.ArchRecordType == ArchiveTypeEnum.Day)
                            {
                                string measUnitStr = ((ArchiveFlags.GetAsInt32 & 0x8000) == 0) ? "м³/10³" : "м³";
                                this.Vw.MeasUnitStr = measUnitStr;
                                this.Vwrest.MeasUnitStr = measUnitStr;
                                this.Vwsum.MeasUnitStr = measUnitStr;
                                this.Vs.MeasUnitStr = measUnitStr;
                                this.Vsrest.MeasUnitStr = measUnitStr;
                                this.Vssum.MeasUnitStr = measUnitStr;
                                this.Vw_rev.MeasUnitStr = measUnitStr;
                                this.Vwrest_rev.MeasUnitStr = measUnitStr;
                                this.Vwsum_rev.MeasUnitStr = measUnitStr;
                                this.Vs_rev.MeasUnitStr = measUnitStr;
                                this.Vsrest_rev.MeasUnitStr = measUnitStr;
                                this.Vssum_rev.MeasUnitStr = measUnitStr;
                            }
                            // A record number is reported only when one was requested and the
                            // interval variable exists. A by-number request for another archive
                            // type reports the date instead.
                            if (RequestedRecordNumber != null && m_RecordNumberVar != null)
                            {
                                // The raw value is narrowed to uint for ReadedRecordNumber.
                                ReadedRecordNumber = (uint)m_RecordNumberVar.GetAsUInt64_Raw;
                            }
                            else
                            {
                                // The date comes from m_RecordDTVar, the value at 0x2003 in the
                                // answer, not from the requested date.
                                ReadedRecordDateTime = m_RecordDTVar.VariableValue;
                            }
                        }
                        break;
                }
                //
                if (result == TransactionResult.Done)
                {
                    // Success clears the retry count and moves on. After transaction 1 the task is
                    // finished.
                    m_retryCnt = 0;
                    if (newTrNumber == 1) { newTrNumber = -1; } else { newTrNumber++; }
                }
                else if (result != TransactionResult.Undefined)
                {
                    // Any failure other than Undefined counts a retry and leaves newTrNumber
                    // unchanged, so the same transaction is sent again. NoAnswer aborts once the
                    // count reaches 2, and ProtocolException aborts on its second occurrence.
                    // Example: two NoAnswer results in a row give counts 1 and then 2, and the
                    // second sets newTrNumber to -1. Other failure kinds do not abort here.
                    m_retryCnt++;
                    if (
                        ((result == TransactionResult.NoAnswer) && (m_retryCnt >= m_MaxRetriesHPTr)) ||
                        ((result == TransactionResult.ProtocolException) && (m_retryCnt > 1))
                        )
                        newTrNumber = -1;
                }
                //
                if (newTrNumber < 0)
                {
                    // Reached both on completion and on abort, so the busy flag set in
                    // WriteCommandToSndBuf is released whenever this method ends the task.
                    TaskSource.m_DeviceBusy = false;
                }

                return result;
            }
        }

        // Reads one entry from the event archive of one month. A task built from a month number
        // sends four transactions: write the month, read the number of events in it, write the
        // event index, read the event. A task built from a previous task skips the first two,
        // reuses all of its variable objects and asks for the next index. Reading a month
        // therefore means creating one task per event in sequence.
        internal class MyHPTask_ReadSingleEventRecord_Impl : HighPriorityTask
        {
            /// <summary>
            /// True only for the month constructor. It decides whether transactions 0 and 1 run.
            /// </summary>
            public readonly bool IsFirstRecord;
            public readonly int m_MonthNum;
            /// <summary>
            /// Set from the device in transaction 1 and carried over to each following task.
            /// </summary>
            public uint m_RecsQuantityInMonth;
            /// <summary>
            /// Event indexes start at 1. A following task sets this to the previous index plus one.
            /// </summary>
            public uint m_ToReadRecNumInMonth = 1;
            //
            public SlaveVar_Integer m_RecsQuantityInMonthVar;
            public SlaveVar_Integer m_MonthOfRequestingRecordVar;
            public SlaveVar_Integer m_IndexOfRequestingRecordVar;
            private GroupOfVariables m_ReadedEventRecord;
            private SlaveVar_DateTime m_RER_RecordDateTimeVar;
            private SlaveVar_Integer m_RER_EventCodeVar;
            private SlaveVar_Integer m_RER_ParamCodeVar;
            private SlaveVar_Integer m_RER_ParamData1Var;
            private SlaveVar_Integer m_RER_ParamData2Var;
            private SlaveVar_Integer m_RER_ParamData3Var;
            private SlaveVar_Integer m_RER_ParamData4Var;
            private SlaveVar_Integer m_RER_ParamData5Var;
            //
            private byte[] m_EventParamValueData;
            //
            private static string GetEventStrByCode(int eventCode)
            {
                // Maps event codes 1-8 to text. Any other code gives an "unknown event" text with
                // the number appended, so the result is never null.
                string eventString = null;
                switch (eventCode)
                {
                    case 1: eventString = "Очистка архива событий"; break;
                    case 2: eventString = "Служебное событие"; break;
                    case 3: eventString = "Включение питания"; break;
                    case 4: eventString = "Изменение настроек"; break;
                    case 5: eventString = "Сброс настроек"; break;
                    case 6: eventString = "Обновление ПО"; break;
                    case 7: eventString = "Очистка архива данных"; break;
                    case 8: eventString = "Смена направления потока"; break;
                    default: eventString = "Неизвестное событие. Код " + eventCode; break;
                }
                return eventString;
            }
            /// <summary>
            /// Names the parameter an event refers to. Code 0 means no parameter. For event 8 the
            /// code is a flow direction, and for event 3 it is a reset cause. Every other event
            /// looks the code up in the settings table and falls back to an "unknown parameter"
            /// text.
            /// </summary>
            private static string GetParamNameByCode(int eventCode, int paramCode)
            {
                string paramName = null;
                if (paramCode == 0)
                {
                    return null;
                }
                if (eventCode == 8)
                {
                    switch (paramCode)
                    {
                        case 1: paramName = "Прямой поток"; return paramName;
                        case 2: paramName = "Обратный поток"; return paramName;
                        // Any direction other than 1 or 2.
                        default: paramName = "Неизвестное направление №" + paramCode; return paramName;
                    }
                }
                // Reset causes are matched as single values 1, 2, 4 ... 64. A combined value such
                // as 3 falls to the default text.
                if (eventCode == 3)
                {
                    switch (paramCode)
                    {
                        case 1: paramName = "Включение питания"; return paramName;
                        case 2: paramName = "Сбой питания 3,3В"; return paramName;
                        case 4: paramName = "Сбой питания 1,8В"; return paramName;
                        case 8: paramName = "Внешний сброс"; return paramName;
                        case 16: paramName = "Сброс от WDT"; return paramName;
                        case 32: paramName = "Сброс ядра"; return paramName;
                        case 64: paramName = "Программный сброс"; return paramName;
                        default: paramName = "Неизвестная причина сброса №" + paramCode; return paramName;
                    }
                }
                // Set before the switch so a code with no case keeps this text.
                paramName = "Неизвестный параметр: код " + paramCode;
                switch (paramCode)
                {
                    case 0x1001: paramName = "Дата/время прибора"; break;
                    case 0x1002: paramName = "Расчетный час"; break;
                    case 0x1003: paramName = "Расчетные сутки"; break;
                    case 0x1004: paramName = "Сетевой адрес вычислителя"; break;
                    case 0x1005: paramName = "Период опроса ПП"; break;
                    case 0x1006: paramName = "Сетевой адрес ПП"; break;
                    case 0x1007: paramName = "Регистр управления"; break;
                    case 0x1008: paramName = "Время активности подсветки"; break;
                    case 0x1009: paramName = "Время активности дисплея"; break;
                    case 0x100A: paramName = "Время активности заставки"; break;
                    case 0x100B: paramName = "Минимальная Частота частотного выхода 1"; break;
                    case 0x100C: paramName = "Максимальная Частота частотного выхода 1"; break;
                    case 0x100D: paramName = "Максимальное значение переменной частотного выхода 1"; break;
                    case 0x100E: paramName = "Импульсный фактор частотного выхода 1"; break;
                    case 0x100F: paramName = "Смещение Частоты частотного выхода 1"; break;
                    case 0x1010: paramName = "Усиление Частоты частотного выхода 1"; break;
                    case 0x1011: paramName = "Смещение Переменной частотного выхода 1"; break;
                    case 0x1012: paramName = "Усиление Переменной частотного выхода 1"; break;
                    case 0x1013: paramName = "Минимальная Частота частотного выхода 2"; break;
                    case 0x1014: paramName = "Максимальная Частота частотного выхода 2"; break;
                    case 0x1015: paramName = "Максимальное значение переменной частотного выхода 2"; break;
                    case 0x1016: paramName = "Импульсный фактор частотного выхода 2, имп/м³"; break;
                    case 0x1017: paramName = "Смещение Частоты частотного выхода 2, Гц"; break;
                    case 0x1018: paramName = "Усиление Частоты частотного выхода 2"; break;
                    case 0x1019: paramName = "Смещение Переменной частотного выхода 2, м³/ч"; break;
                    case 0x101A: paramName = "Усиление Переменной частотного выхода 2"; break;
                    case 0x101B: paramName = "IP адрес основной"; break;
                    case 0x101C: paramName = "IP порт основной"; break;
                    case 0x101D: paramName = "IP адрес резервный"; break;
                    case 0x101E: paramName = "IP порт резервный"; break;
                    case 0x101F: paramName = "Таймаут соединения с сервером, мин"; break;
                    case 0x1020: paramName = "Таймаут после первой попытки подключения, мин"; break;
                    case 0x1021: paramName = "Таймаут между попытками подключения (последующие), мин"; break;
                    case 0x1022: paramName = "Повтор выхода на связь  "; break;
                    case 0x1023: paramName = "Маска активных тревог "; break;
                    case 0x1024: paramName = "Скорость обмена с ПК "; break;
                    case 0x1025: paramName = "Минимальное значение переменной токового выхода, м³/ч"; break;
                    case 0x1026: paramName = "Максимальное значение переменной токового выхода, м³/ч"; break;
                    case 0x1027: paramName = "Смещение тока токового выхода"; break;
                    case 0x1028: paramName = "Усиление тока токового выхода"; break;
                    case 0x1029: paramName = "Смещение переменной токового выхода"; break;
                    case 0x102A: paramName = "Усиление переменной токового выхода"; break;
                    case 0x102B: paramName = "Режим \"моста\" с ПП"; break;
                    case 0x1800: paramName = "Мин. расход"; break;
                    case 0x1801: paramName = "Макс. расход"; break;
                    case 0x1802: paramName = "Порог отсечки по расходу"; break;
                    case 0x1803: paramName = "Дог. расход"; break;
                    case 0x1804: paramName = "Дог. мин. расход"; break;
                    case 0x1805: paramName = "Мин. температура"; break;
                    case 0x1806: paramName = "Макс. температура"; break;
                    case 0x1807: paramName = "Дог. температура"; break;
                    case 0x1808: paramName = "Мин. давление"; break;
                    case 0x1809: paramName = "Макс. давление"; break;
                    case 0x180A: paramName = "Дог. давление"; break;
                    case 0x180B: paramName = "Давление барометрическое"; break;
                    case 0x182C: paramName = "Заводской номер"; break;
                    case 0x3000: paramName = "Метод расчета коэффициента сжимаемости"; break;
                    case 0x3001: paramName = "Состав газа. Плотность"; break;
                    case 0x3002: paramName = "Состав газа. Азот"; break;
                    case 0x3003: paramName = "Состав газа. Диоксид углерода"; break;
                    case 0x3004: paramName = "Состав газа. Метан"; break;
                    case 0x3005: paramName = "Состав газа. Этан"; break;
                    case 0x3006: paramName = "Состав газа. Пропан"; break;
                    case 0x3007: paramName = "Состав газа. н-Бутан"; break;
                    case 0x3008: paramName = "Состав газа. Изобутан"; break;
                    case 0x3009: paramName = "Состав газа. н-Пентан"; break;
                    case 0x300A: paramName = "Состав газа. Изопентан"; break;
                    case 0x300B: paramName = "Состав газа. н-Гексан"; break;
                    case 0x300C: paramName = "Состав газа. н-Гептан"; break;
                    case 0x300D: paramName = "Состав газа. н-Октан"; break;
                    case 0x300E: paramName = "Состав газа. н-Нонан"; break;
                    case 0x300F: paramName = "Состав газа. н-Декан"; break;
                    case 0x3010: paramName = "Состав газа. Водород"; break;
                    case 0x3011: paramName = "Состав газа. Кислород"; break;
                    case 0x3012: paramName = "Состав газа. Монооксид углерода"; break;
                    case 0x3013: paramName = "Состав газа. Вода"; break;
                    case 0x3014: paramName = "Состав газа. Сероводород "; break;
                    case 0x3015: paramName = "Состав газа. Гелий"; break;
                    case 0x3016: paramName = "Состав газа. Аргон"; break;
                    case 0x3017: paramName = "Состав газа. Компонент 22"; break;
                    case 0x3018: paramName = "Состав газа. Компонент 23"; break;
                    case 0x3019: paramName = "Состав газа. Компонент 24"; break;
                    case 0x301A: paramName = "Состав газа. Компонент 25"; break;
                    case 0x301B: paramName = "Состав газа. Компонент 26"; break;
                    case 0x301C: paramName = "Состав газа. Компонент 27"; break;
                    case 0x301D: paramName = "Состав газа. Компонент 28"; break;
                    case 0x301E: paramName = "Состав газа. Компонент 29"; break;
                    case 0x301F: paramName = "Состав газа. Компонент 30"; break;
                    case 0x3020: paramName = "Состав газа. Компонент 31"; break;
                    case 0x3021: paramName = "Состав газа. Компонент 32"; break;
                    case 0x3022: paramName = "Состав газа. Компонент 33"; break;
                    case 0x3023: paramName = "Состав газа. Компонент 34"; break;
                    case 0x3024: paramName = "Состав газа. Компонент 35"; break;
                    case 0x3025: paramName = "Состав газа. Компонент 36"; break;
                    case 0x3026: paramName = "Состав газа. Компонент 37"; break;
                    case 0x3027: paramName = "Состав газа. Компонент 38"; break;
                    case 0x3028: paramName = "Состав газа. Компонент 39"; break;
                    case 0x3029: paramName = "Состав газа. Компонент 40"; break;
                    case 0x302A: paramName = "Состав газа. Компонент 41"; break;
                    case 0x302B: paramName = "Состав газа. Компонент 42"; break;
                    case 0x302C: paramName = "Состав газа. Компонент 43"; break;
                    case 0x302D: paramName = "Состав газа. Компонент 44"; break;
                    case 0x302E: paramName = "Состав газа. Компонент 45"; break;
                    case 0x302F: paramName = "Состав газа. Компонент 46"; break;
                    case 0x3030: paramName = "Состав газа. Компонент 47"; break;
                    case 0x3031: paramName = "Состав газа. Компонент 48"; break;
                    case 0x3032: paramName = "Состав газа. Компонент 49"; break;
                    case 0x3033: paramName = "Состав газа. Компонент 50"; break;
                    case 0x3034: paramName = "Состав газа. Компонент 51"; break;
                    case 0x3035: paramName = "Состав газа. Компонент 52"; break;
                    case 0x3036: paramName = "Состав газа. Компонент 53"; break;
                    case 0x3037: paramName = "Состав газа. Компонент 54"; break;
                    case 0x3038: paramName = "Состав газа. Компонент 55"; break;
                    case 0x3039: paramName = "Состав газа. Компонент 56"; break;
                    case 0x303A: paramName = "Состав газа. Компонент 57"; break;
                    case 0x303B: paramName = "Состав газа. Компонент 58"; break;
                    case 0x303C: paramName = "Состав газа. Компонент 59"; break;
                    case 0x303D: paramName = "Состав газа. Компонент 60"; break;
                    case 0x303E: paramName = "Состав газа. Компонент 61"; break;
                    case 0x303F: paramName = "Состав газа. Компонент 62"; break;
                    case 0x3040: paramName = "Состав газа. Компонент 63"; break;
                }
                return paramName;
            }
            /// <summary>
            /// Turns the event's raw data into text. Events 3 and 8 carry their meaning in the
            /// parameter code, so they yield null. For other events the parameter code decides the
            /// view. Codes in the float ranges print a float, a non-zero code outside them prints a
            /// 32-bit integer, and code 0 gives null.
            /// </summary>
            private static string GetParamValueByTypeFromRAWData(int eventCode, int paramCode, byte[] rawData)
            {
                string paramValueString = null;
                switch (eventCode)
                {
                    case 3:
                    case 8: break;
                    default:
                        {
                            // Takes the first eight raw bytes into the converter. Only these are
                            // interpreted, so the bytes from the fifth data word never reach the
                            // text.
                            Convert8BytesBlock dummyBlockCnv = new Convert8BytesBlock();
                            dummyBlockCnv.LoadBytes_8(rawData, 0);
                            // The float ranges match names in GetParamNameByCode: frequency
                            // outputs 0x100B-0x101A, current output 0x1025-0x102A, range settings
                            // 0x1800-0x180B and gas composition 0x3001-0x3040. Example: 0x3004
                            // (methane) prints as a float, while 0x3000 (calculation method) and
                            // 0x182C (serial number) print as integers.
                            if (
                                ((0x100B <= paramCode) && (paramCode <= 0x101A)) ||//"Настройка float 
                                ((0x1025 <= paramCode) && (paramCode <= 0x102A)) ||//"Настройка float 
                                ((0x1800 <= paramCode) && (paramCode <= 0x180B)) ||//Вычислитель. Настройки диапазонов 
                                ((0x3001 <= paramCode) && (paramCode <= 0x3040))
                                )
                            {
                                paramValueString = dummyBlockCnv.Float0.ToString();
                            }
                            else if (0x1001 == paramCode)
                            {
                                try
                                {
                                    DateTime dummyDTValue = new DateTime();
                                    paramValueString = dummyDTValue.ToString();
                                }
                                catch { }
                            }
                            else if (paramCode != 0)
                            {
                                // Integer settings such as network addresses and timeouts end up
                                // here.
                                paramValueString = dummyBlockCnv.DWord0.ToString();
                            }
                            break;
                        }
                }
                return paramValueString;
            }

            public uint? RER_IndexOfRecord
            {
                // The RER_ properties return null until the corresponding variable has been
                // loaded, which for a fresh index happens in transaction 2 or 3.
                get { return m_IndexOfRequestingRecordVar.IsLoaded ? new Nullable<uint>((uint)m_IndexOfRequestingRecordVar.GetAsInt64) : null; }
            }
            public DateTime? RER_RecordDateTime
            {
                get { return m_RER_RecordDateTimeVar.IsLoaded ? new Nullable<DateTime>(m_RER_RecordDateTimeVar.VariableValue) : null; }
            }
            public string RER_EventString
            {
                // Text for the event code, using GetEventStrByCode.
                get { return m_RER_EventCodeVar.IsLoaded ? GetEventStrByCode(m_RER_EventCodeVar.GetAsInt32) : null; }
            }
            public string RER_ParamName
            {
                // Only the parameter variable's load state is checked. The event code comes from
                // the same group read, so both are loaded together.
                get { return m_RER_ParamCodeVar.IsLoaded ? GetParamNameByCode(m_RER_EventCodeVar.GetAsInt32, m_RER_ParamCodeVar.GetAsInt32) : null; }
            }
            public string RER_ParamValue
            {
                // Tests the byte buffer instead of load flags. The buffer is created only after a
                // full record decode.
                get { return (m_EventParamValueData != null) ? GetParamValueByTypeFromRAWData(m_RER_EventCodeVar.GetAsInt32, m_RER_ParamCodeVar.GetAsInt32, m_EventParamValueData) : null; }
            }


            /// <summary>
            /// NoAnswer retry limit for this task, one more than for the archive task.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 3;

            /// <summary>
            /// Sets up the month-level registers at segment 3 and the event group. All three month
            /// registers are stored as words, and the event count is readable but not writable.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(Device_BP20_UFG_Ep src, int _MonthNum, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
                :
                base(src, null, trBeginCallback, trDoneCallback, null)
            {
                this.IsFirstRecord = true;
                TaskMaxTimeToLife_Sec = 15d;
                m_MonthNum = _MonthNum;
                // Month number at 0x00032200, event count at 0x00032201, and the 32-bit event
                // index starting at 0x00032202.
                m_MonthOfRequestingRecordVar = new SlaveVar_Integer(0x00032200, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер месяца", null);
                m_RecsQuantityInMonthVar = new SlaveVar_Integer(0x00032201, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Кол-во событий в месяце", null);
                m_IndexOfRequestingRecordVar = new SlaveVar_Integer(0x00032202, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер события в месяце", null);
                m_MonthOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                m_RecsQuantityInMonthVar.CellStoreType = SegmentCellType.Word;
                m_IndexOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                m_MonthOfRequestingRecordVar.SetReadWriteAccess(true, true);
                m_RecsQuantityInMonthVar.SetReadWriteAccess(true, false);
                m_IndexOfRequestingRecordVar.SetReadWriteAccess(true, true);
                //
                m_ReadedEventRecord = new GroupOfVariables(SegmentCellType.Word, (ushort)3, 2);
                m_ReadedEventRecord.SetReadWriteAccess(true, true);
                //
                m_ReadedEventRecord.AddVariable(m_IndexOfRequestingRecordVar);
                // Event code, record date/time and parameter code follow, then five data words.
                m_ReadedEventRecord.AddVariable(m_RER_EventCodeVar = new SlaveVar_Integer(0x00002204, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Код события", null));
                m_ReadedEventRecord.AddVariable(m_RER_RecordDateTimeVar = new SlaveVar_DateTime(0x00002205, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи", null));
                m_ReadedEventRecord.AddVariable(m_RER_ParamCodeVar = new SlaveVar_Integer(0x00002209, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Код параметра", null));
                // Five 16-bit data words. ProcessAnswer packs them into bytes for
                // GetParamValueByTypeFromRAWData.
                m_ReadedEventRecord.AddVariable(m_RER_ParamData1Var = new SlaveVar_Integer(0x0000220A, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Данные", null));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData2Var = new SlaveVar_Integer(0x0000220B, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Данные", null));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData3Var = new SlaveVar_Integer(0x0000220C, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Данные", null));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData4Var = new SlaveVar_Integer(0x0000220D, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Данные", null));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData5Var = new SlaveVar_Integer(0x0000220E, Device_BP20Uni.S_UInt16Type, Device_BP20Uni.S_BytesOrder16, "Данные", null));
            }
            /// <summary>
            /// Continuation constructor. All variable objects are shared with prevTask rather than
            /// created again, so the month, count and index values loaded earlier stay available.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(Device_BP20_UFG_Ep.MyHPTask_ReadSingleEventRecord_Impl prevTask)
                :
                base(prevTask.TaskSource, null, prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone, null)
            {
                this.IsFirstRecord = false;
                TaskMaxTimeToLife_Sec = 15d;
                m_MonthNum = prevTask.m_MonthNum;
                m_RecsQuantityInMonth = prevTask.m_RecsQuantityInMonth;
                m_MonthOfRequestingRecordVar = prevTask.m_MonthOfRequestingRecordVar;
                m_RecsQuantityInMonthVar = prevTask.m_RecsQuantityInMonthVar;
                m_IndexOfRequestingRecordVar = prevTask.m_IndexOfRequestingRecordVar;
                // Advances the index only when the previous task got the event count; otherwise
                // the index stays 1. Example: a previous index of 5 gives 6.
                if (m_RecsQuantityInMonthVar.IsLoaded)
                {
                    m_ToReadRecNumInMonth = (uint)m_IndexOfRequestingRecordVar.GetAsInt64;
                    m_ToReadRecNumInMonth++;
                }
                m_ReadedEventRecord = prevTask.m_ReadedEventRecord;
                m_RER_EventCodeVar = prevTask.m_RER_EventCodeVar;
                m_RER_RecordDateTimeVar = prevTask.m_RER_RecordDateTimeVar;
                m_RER_ParamCodeVar = prevTask.m_RER_ParamCodeVar;
                m_RER_ParamData1Var = prevTask.m_RER_ParamData1Var;
                m_RER_ParamData2Var = prevTask.m_RER_ParamData2Var;
                m_RER_ParamData3Var = prevTask.m_RER_ParamData3Var;
                m_RER_ParamData4Var = prevTask.m_RER_ParamData4Var;
                m_RER_ParamData5Var = prevTask.m_RER_ParamData5Var;

            }

            /// <summary>
            /// Four transaction numbers exist. Continuation tasks use only 2 and 3.
            /// </summary>
            internal override int? MaxTransactionsCount
            {
                get { return 4; }
            }
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                trDescr = null;
                int bytesForSendCount = 0;
                _FirstAnswerBlockSize = 0;
                if (trNumber < 0) trNumber = 0;
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                bool success = false;
                //
                if ((trNumber == 0) && !this.IsFirstRecord) { trNumber += 2; }
                switch (trNumber)
                {
                    case 0:
                        // The month number is sent as a 16-bit value.
                        bytesForSendCount = TaskSource.MakeADU_WriteVariable(m_MonthOfRequestingRecordVar, (ushort)m_MonthNum, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        success = (bytesForSendCount > 0);
                        trDescr = "Запись номера месяца...";
                        break;
                    case 1:
                        // Reads only the count register, which answers how many events the chosen
                        // month holds.
                        success = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref bytesForSendCount, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_RecsQuantityInMonthVar);
                        trDescr = "Чтение кол-ва записей в месяце...";
                        break;
                    case 2:
                        // Writes the index of the event to fetch, and the log text shows it. The
                        // index is not checked against m_RecsQuantityInMonth here.
                        bytesForSendCount = TaskSource.MakeADU_WriteVariable(m_IndexOfRequestingRecordVar, m_ToReadRecNumInMonth, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        success = (bytesForSendCount > 0);
                        trDescr = "Запись номера события (" + m_ToReadRecNumInMonth + ") за месяц...";
                        break;
                    case 3:
                        success = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref bytesForSendCount, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_ReadedEventRecord);
                        trDescr = "Запрос сведений...";
                        break;
                }

                if (!success)
                {
                    return 0;
                }

                return bytesForSendCount;
            }

            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult result = TransactionResult.Undefined;
                //
                if (receivedBytes == 0) { result = TransactionResult.NoAnswer; }
                //
                if (newTrNumber == 0 && !this.IsFirstRecord) { newTrNumber += 2; }
                // newTrNumber is shifted just as in WriteCommandToSndBuf, so the answer is
                // processed for the transaction that was really sent.
                switch (newTrNumber)
                {
                    case 0://Запроса записи
                        // The answer to the month write is checked through the month variable.
                        result = TaskSource.LoadDataFromBuf_TSAFE(m_MonthOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1://Чтение кол-ва записей в месячном архиве
                        result = TaskSource.LoadDataFromBuf_TSAFE(m_RecsQuantityInMonthVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (result == TransactionResult.Done)
                        {
                            // Kept as a plain number so it can be copied into following tasks.
                            m_RecsQuantityInMonth = (uint)m_RecsQuantityInMonthVar.GetAsInt64;
                        }
                        break;
                    case 2://Чтение записи
                        // The answer to the index write is checked through the shared index
                        // variable.
                        result = TaskSource.LoadDataFromBuf_TSAFE(m_IndexOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 3://Чтение записи
                        result = TaskSource.LoadDataFromBuf_TSAFE(m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (result == TransactionResult.Done)
                        {
                            // Buffer of 20 bytes, of which the first 10 are filled, with each data
                            // word stored low byte first. Example: a first word of 0x1234 gives
                            // bytes 0x34, 0x12. The remaining bytes stay zero.
                            m_EventParamValueData = new byte[5 * 4];
                            //
                            m_EventParamValueData[0] = (byte)((m_RER_ParamData1Var.GetAsInt32) & 0xFF);
                            m_EventParamValueData[1] = (byte)((m_RER_ParamData1Var.GetAsInt32) >> 8);
                            m_EventParamValueData[2] = (byte)((m_RER_ParamData2Var.GetAsInt32) & 0xFF);
                            m_EventParamValueData[3] = (byte)((m_RER_ParamData2Var.GetAsInt32) >> 8);
                            m_EventParamValueData[4] = (byte)((m_RER_ParamData3Var.GetAsInt32) & 0xFF);
                            m_EventParamValueData[5] = (byte)((m_RER_ParamData3Var.GetAsInt32) >> 8);
                            m_EventParamValueData[6] = (byte)((m_RER_ParamData4Var.GetAsInt32) & 0xFF);
                            m_EventParamValueData[7] = (byte)((m_RER_ParamData4Var.GetAsInt32) >> 8);
                            m_EventParamValueData[8] = (byte)((m_RER_ParamData5Var.GetAsInt32) & 0xFF);
                            m_EventParamValueData[9] = (byte)((m_RER_ParamData5Var.GetAsInt32) >> 8);
                        }
                        break;
                }

                //
                if (result == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    // After transaction 3 the task ends and one event has been read.
                    if (newTrNumber == 3) { newTrNumber = -1; } else { newTrNumber++; }
                }
                else if (result != TransactionResult.Undefined)
                {
                    m_retryCnt++;
                    // Same retry rule as the archive task, but with a NoAnswer limit of 3: three
                    // NoAnswer results in a row end the task.
                    if (
                        ((result == TransactionResult.NoAnswer) && (m_retryCnt >= m_MaxRetriesHPTr)) ||
                        ((result == TransactionResult.ProtocolException) && (m_retryCnt > 1))
                        )
                        newTrNumber = -1;
                }

                return result;
            }
        }

        #endregion

        //---------------------------------------------------
        private string[] m_ArchiveAlarmCodesBitsImpl;

        // Version value passed to LoadVersion_2015. It chooses which display control is built and
        // which branches the diagnostics code takes.
        private int m_MyVer;

        // Current-value variables, created in LoadVersion_2015 inside m_CurValuesDataGrp.
        internal SlaveVar_Float m_Cv_Flow_Std;
        internal SlaveVar_Float m_Cv_Flow_Work;
        internal SlaveVar_Float m_Cv_T_C;
        internal SlaveVar_Float m_Cv_Pabs_MPa;
        private SlaveVar_Float m_Cv_FlowSpeed;
        private SlaveVar_Float m_Cv_SoundSpeed;
        private SlaveVar_Float m_Cv_Pizb_MPa;
        private SlaveVar_Integer m_Cv_AlarmCode;
        private SlaveVar_Float m_Cv_DeviceT_C;
        private SlaveVar_Integer m_Cv_Volume_Std;
        private SlaveVar_Integer m_Cv_VolumeRev_Std;
        // The three mass variables exist only when the version value is at least 150929; otherwise
        // they stay null.
        private SlaveVar_Float m_Cv_MassFlowRate;
        private SlaveVar_Integer m_Cv_MassSum;
        private SlaveVar_Integer m_Cv_MassSumRev;
        public SlaveVar_DateTime m_Cv_DeviceDateTime;

        // Calculation method register at 0x00033000. Its value selects which gas-mix variables
        // apply.
        private ASlaveVariable m_SelectedGasMixCalculatorIdVariable;


        //-============-
        private SlaveVar_Float m_GasMix_Ksg;

        // Gas density. Its CanWrite flag is switched by IHasGasMix.GetDensityVar_ByCalcId.
        private SlaveVar_Float m_GasMix_density;
        // Gas component fractions in percent, stored as 32-bit floats from 0x00033004, one every
        // two words.
        internal SlaveVar_Float m_GasMix_Azot;
        internal SlaveVar_Float m_GasMix_CO2;
        internal SlaveVar_Float m_GasMix_Metan;
        internal SlaveVar_Float m_GasMix_Etan;
        internal SlaveVar_Float m_GasMix_Propan;
        internal SlaveVar_Float m_GasMix_Butan1;
        internal SlaveVar_Float m_GasMix_Butan2;
        private SlaveVar_Float m_GasMix_Pentan1;
        private SlaveVar_Float m_GasMix_Pentan2;
        private SlaveVar_Float m_GasMix_Gexan;
        private SlaveVar_Float m_GasMix_Geptan;
        private SlaveVar_Float m_GasMix_Octan;
        private SlaveVar_Float m_GasMix_Nonan;
        private SlaveVar_Float m_GasMix_Decan;
        private SlaveVar_Float m_GasMix_Hydrogen;
        private SlaveVar_Float m_GasMix_Oxigen;
        private SlaveVar_Float m_GasMix_CO;
        private SlaveVar_Float m_GasMix_H2O;
        internal SlaveVar_Float m_GasMix_H2S;
        private SlaveVar_Float m_GasMix_Helium;
        private SlaveVar_Float m_GasMix_Argon;

        //-------------
        public SlaveVar_Integer m_Var_SerialNumber;
        // Writable barometric pressure variable. The range-settings group holds a separate
        // read-only object built from it.
        internal SlaveVar_Float Var_Pbar;

        //-----
        protected readonly SlaveVariableInitOptions m_InitOptions_Reg = new SlaveVariableInitOptions(SegmentCellType.Word, S_BytesOrder16, S_BytesOrder32, S_BytesOrder64);

        // Per-ray arrays for eight rays. The IUfgDiagnosticData getters return these same arrays,
        // so callers see every later update in place. rayErrorsPerc is filled from packed pairs,
        // and the speed arrays from per-ray variables.
        private uint[] rayErrorsPerc = new uint[8];
        private float[] raySpeeds = new float[8];
        private float[] flowSpeeds = new float[8];

        // AGC index and signal-to-noise value per ray, filled only when the matching variables
        // exist.
        private ushort[] m_vis_rayAgcIndexes = new ushort[8];
        private float[] m_vis_snrValues = new float[8];
        // NaN until the newer diagnostics variables have been read once.
        private float m_vis_FirstGain_RG = float.NaN;
        private float m_vis_Criteria_1 = float.NaN;
        private float m_vis_Criteria_2 = float.NaN;


        // The first archive task. BeginReadNextArchiveRecord takes the type, channel, callbacks
        // and report flags from it.
        private Device_BP20_UFG_Ep.MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef;

        //---------
        private UserControl_BP20_UFG_Ep m_Visualization_Uctrl_1;
        // Which of the two controls is built depends on m_MyVer in CreateAndGetCustomControl.
        private UserControl_SevaDevice m_Visualization_Uctrl_2 = null;

        // When true, ray data are mirrored before being passed to the first control.
        private bool m_ReverseRays;
        // Sound-speed status mask from the device, exposed as vis_SOSErrorRaysMask.
        private int m_vis_SOSErrorRaysMask;

        #region Синхронизированные переменные и доступ
        // Current values group, built in LoadVersion_2015 from 0x00040000 and read-only.
        public GroupOfVariables m_CurValuesDataGrp = null;
        #endregion

        //#########################################################
        #region Construction and Initialization

        public Device_BP20_UFG_Ep()
            : base(C_DeviceName, C_DeviceNameShort)
        {
            // список поддерживаемых прошивок. 
            mp_SupportedFWVersions = new KeyValuePair<string, int>[] 
            { 
                new KeyValuePair<string, int>("2.46.1.0", 150323), 
                new KeyValuePair<string, int>("2.48.1.0", 150520),
                new KeyValuePair<string, int>("2.50.1.0", 150929),
            };


            base.m_MyIdentityDeviceCode = 0x01;
            m_UsedFWverIndex = 0;

            #region Initalization of Spase-v2 variables

            // 32-bit calculation method register, stored as words and writable so the method can
            // be switched.
            m_SelectedGasMixCalculatorIdVariable = new SlaveVar_Integer(0x00033000, S_UInt32Type, Device_BP20Uni.S_BytesOrder32, "Номер метода расчёта");
            m_SelectedGasMixCalculatorIdVariable.CellStoreType = SegmentCellType.Word;
            m_SelectedGasMixCalculatorIdVariable.CanWrite = true;


            // Density sits two words after the method register.
            m_GasMix_density = new SlaveVar_Float(0x00033002, S_Float32Type, Device_BP20Uni.S_BytesOrder32, "Плотность", "кг/м³", "N4");
            m_GasMix_density.CellStoreType = SegmentCellType.Word;
            m_GasMix_density.CanWrite = true;
            //
            SlaveVariableInitOptions GMixInitOptions = new SlaveVariableInitOptions(SegmentCellType.Word, S_BytesOrder16, S_BytesOrder32, S_BytesOrder64);
            // Shared options for every component variable: word storage, readable and writable.
            GMixInitOptions.CanRead = true;
            GMixInitOptions.CanWrite = true;


            // The compressibility factor lives at 0x00033084, apart from the component block. It
            // is the only variable for method 0.
            m_GasMix_Ksg = new SlaveVar_Float(0x00033084, S_Float32Type, GMixInitOptions, "Коэффициент сжимаемости", null, "N6");
            //
            m_GasMix_Azot = new SlaveVar_Float(0x00033004, S_Float32Type, GMixInitOptions, "Азот", "%", "N4");
            //
            m_GasMix_CO2 = new SlaveVar_Float(0x00033006, S_Float32Type, GMixInitOptions, "Диоксид углерода", "%", "N4");
            //
            m_GasMix_Metan = new SlaveVar_Float(0x00033008, S_Float32Type, GMixInitOptions, "Метан", "%", "N4");
            //
            m_GasMix_Etan = new SlaveVar_Float(0x0003300A, S_Float32Type, GMixInitOptions, "Этан", "%", "N4");
            //
            m_GasMix_Propan = new SlaveVar_Float(0x0003300C, S_Float32Type, GMixInitOptions, "Пропан", "%", "N4");
            //
            m_GasMix_Butan1 = new SlaveVar_Float(0x0003300E, S_Float32Type, GMixInitOptions, "н-Бутан", "%", "N4");
            //
            m_GasMix_Butan2 = new SlaveVar_Float(0x00033010, S_Float32Type, GMixInitOptions, "Изобутан", "%", "N4");
            //
            m_GasMix_Pentan1 = new SlaveVar_Float(0x00033012, S_Float32Type, GMixInitOptions, "н-Пентан\t", "%", "N4");
            //
            m_GasMix_Pentan2 = new SlaveVar_Float(0x00033014, S_Float32Type, GMixInitOptions, "Изопентан", "%", "N4");
            //
            m_GasMix_Gexan = new SlaveVar_Float(0x00033016, S_Float32Type, GMixInitOptions, "н-Гексан\t", "%", "N4");
            //
            m_GasMix_Geptan = new SlaveVar_Float(0x00033018, S_Float32Type, GMixInitOptions, "н-Гептан\t", "%", "N4");
            //
            m_GasMix_Octan = new SlaveVar_Float(0x0003301A, S_Float32Type, GMixInitOptions, "н-Октан", "%", "N4");
            //
            m_GasMix_Nonan = new SlaveVar_Float(0x0003301C, S_Float32Type, GMixInitOptions, "н-Нонан", "%", "N4");
            //
            m_GasMix_Decan = new SlaveVar_Float(0x0003301E, S_Float32Type, GMixInitOptions, "н-Декан", "%", "N4");
            //
            m_GasMix_Hydrogen = new SlaveVar_Float(0x00033020, S_Float32Type, GMixInitOptions, "Водород", "%", "N4");
            //
            m_GasMix_Oxigen = new SlaveVar_Float(0x00033022, S_Float32Type, GMixInitOptions, "Кислород", "%", "N4");
            //
            m_GasMix_CO = new SlaveVar_Float(0x00033024, S_Float32Type, GMixInitOptions, "Монооксид углерода", "%", "N4");
            //
            m_GasMix_H2O = new SlaveVar_Float(0x00033026, S_Float32Type, GMixInitOptions, "Вода", "%", "N4");
            //
            m_GasMix_H2S = new SlaveVar_Float(0x00033028, S_Float32Type, GMixInitOptions, "Сероводород", "%", "N4");
            //
            m_GasMix_Helium = new SlaveVar_Float(0x0003302A, S_Float32Type, GMixInitOptions, "Гелий", "%", "N4");
            //
            m_GasMix_Argon = new SlaveVar_Float(0x0003302C, S_Float32Type, GMixInitOptions, "Аргон", "%", "N4");

            #endregion

        }
        #endregion

        //#########################################################

        internal override void AddCommonSettingsGroups(ref uint curAddress, int ver, string[] _ControlRegisterCodesImpl, string[] _activeAlarmsFlags)
        {
            {
                // Settings start at a fixed address, so the incoming value of curAddress is
                // ignored. The group's segment is the high 16 bits: 0x00030FFA gives segment 3.
                curAddress = 0x00030FFA;
                m_CommonSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Общие настройки");
                m_CommonSettings.SetReadWriteAccess(true, true);
                // Writes to this group require the write-parameters password variable.
                m_CommonSettings.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                //
                curAddress = m_CommonSettings.AddVariable(Var_DeviceDateTime = new SlaveVar_DateTime(curAddress, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время прибора"));
                // Var_ContractHour is kept in a field because
                // IHasArchivesAndReports.GetContractHourVariable returns it.
                curAddress = m_CommonSettings.AddVariable(Var_ContractHour = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Расчетный час"));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Расчетные сутки"));
                // Kept in a field as the device's own address setting.
                curAddress = m_CommonSettings.AddVariable(m_DeviceAddressConfigVarRef = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Сетевой адрес вычислителя"));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Период опроса ПП", "мс", null));
                curAddress = m_CommonSettings.AddVariable(Var_IspAddress = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Сетевой адрес ПП"));
                //
                Var_CtrlReg = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt32, S_BytesOrder32, "Регистр управления (HEX)", null, "X8");
                // Hex view of the control register. It is created at the same address as the flags
                // variable added next but kept out of the group, and curAddress is not advanced
                // for it.
                Var_CtrlReg.CellStoreType = m_CommonSettings.CellStoreType;
                Var_CtrlReg.SetReadWriteAccess(true, true);
                //
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, Device_BP20Uni.S_BytesOrder32, "Регистр управления", _ControlRegisterCodesImpl));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Время активности подсветки", "с", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Время активности дисплея", "с", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Время активности заставки", "с", null));
                //
                int commonSettings_FreqOut1_Settings_StartIdx = m_CommonSettings.VariablesCount;
                // First of eight frequency-output-1 floats. The index recorded just above marks
                // where they start in the group.
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальная Частота частотного выхода 1", "Гц", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальная Частота частотного выхода 1", "Гц", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальный расход 1", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Частотный фактор выхода 1", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Частоты частотного выхода 1", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Частоты частотного выхода 1", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Переменной частотного выхода 1", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Переменной частотного выхода 1", null));

                // Both indexes have the same value because output 2 starts directly after output
                // 1.
                int commonSettings_FreqOut1_Settings_NextFirstIdx = m_CommonSettings.VariablesCount;
                int commonSettings_FreqOut2_Settings_StartIdx = m_CommonSettings.VariablesCount;
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальная Частота частотного выхода 2", "Гц", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальная Частота частотного выхода 2", "Гц", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальный расход 2", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Частотный фактор выхода 2", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Частоты частотного выхода 2", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Частоты частотного выхода 2", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Переменной частотного выхода 2", null));
                curAddress = m_CommonSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Переменной частотного выхода 2", null));

                int commonSettings_FreqOut2_Settings_NextFirstIdx = m_CommonSettings.VariablesCount;
                //
                m_FreqOut1_Settings
                    = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Настройки частотного выхода 1");
                // Copies the same variable objects, not new ones, into the subgroup, so a value
                // loaded through either group is seen by both.
                for (int i = commonSettings_FreqOut1_Settings_StartIdx; i < commonSettings_FreqOut1_Settings_NextFirstIdx; i++)
                {
                    m_FreqOut1_Settings.AddVariable(m_CommonSettings.VariablesList[i]);
                }
                m_FreqOut1_Settings.SetReadWriteAccess(true, true);
                m_FreqOut1_Settings.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                // -------------
                m_FreqOut2_Settings
                    = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Настройки частотного выхода 2");
                for (int i = commonSettings_FreqOut2_Settings_StartIdx; i < commonSettings_FreqOut2_Settings_NextFirstIdx; i++)
                {
                    m_FreqOut2_Settings.AddVariable(m_CommonSettings.VariablesList[i]);
                }
                m_FreqOut2_Settings.SetReadWriteAccess(true, true);
                m_FreqOut2_Settings.PasswordVariableForWriteGroup = writeParamsPasswordVar;


                // Only the common group is registered. The two frequency-output subgroups are kept
                // in fields.
                GroupsOfVariables.Add(m_CommonSettings);
            }
            // ------
            {
                // Bluetooth group, starting where the common settings ended.
                m_bthSettingsGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Настройки Bluetooth");
                m_bthSettingsGrp.SetReadWriteAccess(true, true);
                m_bthSettingsGrp.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                //
                curAddress = m_bthSettingsGrp.AddVariable(m_BthNameVarRef = new SlaveVar_String_ACSII(curAddress, 20, false, true, "Имя bluetooth (не считывать при подключении по bluetooth!)"));
                //

                GroupsOfVariables.Add(m_bthSettingsGrp);
            }
            // ------
            {
                // Server connection settings. The group is registered at the end of this block,
                // after the interface group.
                GroupOfVariables m_N1436NetworksSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Выход на связь");
                m_N1436NetworksSettings.SetReadWriteAccess(true, true);
                m_N1436NetworksSettings.PasswordVariableForWriteGroup = writeParamsPasswordVar;

                // IPv4 address and port pairs: main first, then backup.
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_IPAddress(curAddress, SlaveVar_IPAddress.ValueTypes.IpV4, "IP адрес основной"));
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "IP порт основной"));
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_IPAddress(curAddress, SlaveVar_IPAddress.ValueTypes.IpV4, "IP адрес резервный"));
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "IP порт резервный"));

                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Таймаут соединения с сервером", "мин", null));
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Таймаут после первой попытки подключения", "мин", null));
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Таймаут между попытками подключения (последующие)", "мин", null));
                //
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Shedule_BP20(curAddress, SlaveVar_Shedule_BP20.ValueTypes.BP20UDT1, "Повтор выхода на связь"));

                // Alarm mask bits named by _activeAlarmsFlags.
                curAddress = m_N1436NetworksSettings.AddVariable(new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, Device_BP20Uni.S_BytesOrder32, "Маска активных тревог", _activeAlarmsFlags));

                // Interface and current-output settings continue the address sequence after the
                // connection group.
                GroupOfVariables m_IspInterfaceSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Настройки интерфейса и токового выхода");
                m_IspInterfaceSettings.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                m_IspInterfaceSettings.SetReadWriteAccess(true, true);
                //Опорный список скоростей
                SortedList<long, string> m_IspInterfaceSpeedValsDct = new SortedList<long, string>();
                // Maps each supported port speed to a label. SortedList.Add throws on a duplicate
                // speed.
                for (int i = 0; i < m_MySerialPortSpeeds.Length; i++)
                {
                    m_IspInterfaceSpeedValsDct.Add(m_MySerialPortSpeeds[i], m_MySerialPortSpeeds[i] + " Бит/с");
                }
                // The speed register accepts only the listed values.
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt32, Device_BP20Uni.S_BytesOrder32, "Скорость обмена по внешнему интерфейсу", m_IspInterfaceSpeedValsDct));
                //
                int m_CurrentOut_Settings_StartIdx = m_IspInterfaceSettings.VariablesCount;
                // Six current-output floats. Their start and end indexes are recorded to build
                // m_CurrentOut_Settings below.
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Значение расхода для тока 4 мА", "м³/ч", null));
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Значение расхода для тока 20 мА", "м³/ч", null));
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение тока токового выхода, мА", null));
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление тока токового выхода, мА", null));
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение переменной токового выхода по расходу", null));
                curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление переменной токового выхода по расходу", null));
                int m_CurrentOut_Settings_NextFirstIdx = m_IspInterfaceSettings.VariablesCount;
                //
                SortedList<long, string> m_RetranslateEnableValsDct = new SortedList<long, string>();
                // The retranslation register has two labelled values: 0 off and 0x65 on for 30
                // minutes.
                m_RetranslateEnableValsDct.Add(0x0000, "ВЫКЛ");
                m_RetranslateEnableValsDct.Add(0x0065, "ВКЛ на 30 минут");

                // Kept in a field, with its own password, so it can be written apart from the
                // group.
                Var_EnableTransport = new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt16, Device_BP20Uni.S_BytesOrder16,
                    "Ретранслирование данных для ИСП", m_RetranslateEnableValsDct);
                Var_EnableTransport.PasswordVariableForWriteGroup = writeParamsPasswordVar;

                // Only developer builds show the retranslation register. Others skip its one word
                // so every later address stays the same.
                if (base.m_Applicable == SoftwareApplicationEnum.Developer)
                {
                    curAddress = m_IspInterfaceSettings.AddVariable(Var_EnableTransport);
                }
                else
                {
                    // One word, matching the E_UInt16 size of the skipped variable.
                    curAddress += 1;
                }

                // Access is set even when the variable is not in a group.
                Var_EnableTransport.SetReadWriteAccess(true, true);

                //
                if (base.m_Applicable == SoftwareApplicationEnum.Developer || base.m_Applicable == SoftwareApplicationEnum.FirstTune)
                {
                    // The serial number is shown to developer and first-tune builds only.
                    curAddress = m_IspInterfaceSettings.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Заводской номер", null));
                }
                else
                {
                    // Two words, the size of the skipped 32-bit serial number.
                    curAddress += 2;
                }
                // -------
                if (m_MyVer >= 150323)
                {
                    // The answer delay option exists only from version value 150323.
                    curAddress = m_IspInterfaceSettings.AddVariable(
                        new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt16, S_BytesOrder16, 
                        "Задержка отправки ответа на 50 мс", 0,
                    new string[]{"Отключена", "Включена"}));
                }
                // The interface group is registered before the current-output subgroup is built
                // from its variables.
                GroupsOfVariables.Add(m_IspInterfaceSettings);
                //
                m_CurrentOut_Settings = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Настройки токового выхода");
                m_CurrentOut_Settings.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                m_CurrentOut_Settings.SetReadWriteAccess(true, true);
                //
                for (int i = m_CurrentOut_Settings_StartIdx; i < m_CurrentOut_Settings_NextFirstIdx; i++)
                {
                    // Shares the same variable objects with m_IspInterfaceSettings.
                    m_CurrentOut_Settings.AddVariable(m_IspInterfaceSettings.VariablesList[i]);
                }
                //
                m_N1436NetworksSettings.SetReadWriteAccess(true, true);
                m_N1436NetworksSettings.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                // Final registration order of groups from this method: common settings, Bluetooth,
                // interface, connection.
                GroupsOfVariables.Add(m_N1436NetworksSettings);
            }
        }

        // Builds every group for the given version value: current values, diagnostics, settings
        // via AddCommonSettingsGroups, ranges and, for producers, archive control. It stores ver
        // in m_MyVer before anything else. curAddress carries over from the current values into
        // the diagnostics block.
        protected override void LoadVersion_2015(int ver, SoftwareApplicationEnum swApp)
        {
            m_MyVer = ver;

            {
                // The index is the bit position of the archive alarm code; null means the bit has
                // no name.
                m_ArchiveAlarmCodesBitsImpl = new string[] 
                { 
                    "Сбой УЗ датчика",  //0000 0001
                    "Отказ УЗ датчика", //0000 0002
                    "АЦП2 не отвечает", //0000 0004
                    "НС датчика температуры",//0000 0008
                    "НС датчика давления",  //0000 0010
                    "НС оперативной памяти", //0000 0020
                    null, //0000 0040
                    null, //0000 0080
                    null, //0000 0100
                    null, //0000 0200
                    null, //0000 0400
                    null, //0000 0800
                    null, //0000 1000
                    null, //0000 2000
                    null, //0000 4000
                    null, //0000 8000

                    "Общий бит НС от ПП\t", //0001 0000
                    "Нет питания", //0002 0000
                    "Нет связи", //0004 0000
                    "Q > Qmax или Qotc <= Q <= Qmin", //0008 0000
                    "Т > Tmax или T < Tmin", //0010 0000
                    "P > 1.1 * Pmax или P < Pmin", //0020 0000
                    "Vs > Vs max или Vs < Vs min", //0040 0000
                    "Vp > Vp max или Vp < Vp min", //0080 0000
                    "Общий бит НС", //0100 0000
                    null, //0200 0000
                    null, //0400 0000
                    null, //0800 0000
                    null, //1000 0000
                    null, //2000 0000
                    null, //4000 0000
                    null, //8000 0000
                };
            }

            #region m_CurValuesDataGrp: Текущие значения и параметры прибора (с адреса 0x00040000)

            // Current values start at 0x00040000, segment 4.
            uint curAddress = 0x00040000;
            m_CurValuesDataGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Текущие значения");

            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_Flow_Std = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Расход стандартный", "м³/ч", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_Flow_Work = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Расход рабочий", "м³/ч", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_T_C = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Температура", "°C", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_Pabs_MPa = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Давление абсолютное", "МПа", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_FlowSpeed = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Скорость потока", "м/с", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_SoundSpeed = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Скорость звука", "м/с", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_Pizb_MPa = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Давление избыточное", "МПа", null));
            // The compressibility factor is read but kept in no field.
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Коэффициент сжимаемости", null, null));

            //
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_DeviceDateTime = new SlaveVar_DateTime(curAddress, SlaveVar_DateTime.ValueTypes.DT_SpiGr, m_InitOptions_Reg, "Дата/время в устройстве"));

            //Составная переменная для удобного формирования сообщения о скл.обстоятельствах
            SlaveVar_Integer alarmCodeVarRef = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt32, m_InitOptions_Reg, "Код НС", null, "X8");
            // m_Cv_AlarmCode is a second object built from alarmCodeVarRef. Only alarmCodeVarRef
            // goes into the group and later gets the auto-update options.
            alarmCodeVarRef.CellStoreType = SegmentCellType.Word;
            m_Cv_AlarmCode = new SlaveVar_Integer(alarmCodeVarRef);
            curAddress = m_CurValuesDataGrp.AddVariable(alarmCodeVarRef);

            //
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Время работы", "сек", null));
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Время простоя", "сек", null));
            // 64-bit identifier shown as 16 hex digits.
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt64Type, m_InitOptions_Reg, "Иденитиф. номер УЗПР", null, "X16"));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Var_SerialNumber = new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Заводской номер", null, null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_DeviceT_C = new SlaveVar_Float(curAddress, S_Float32Type, m_InitOptions_Reg, "Температура прибора", "°C", null));
            //
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Напряжения питания прибора", "мВ", null));
            //
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Рабочий объём", "м³", null));
            // Only the standard volumes keep field references, because they get auto-update
            // options below.
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_Volume_Std = new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Стандартный объём", "м³", null));
            curAddress = m_CurValuesDataGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Рабочий объём реверсивный", "м³", null));
            curAddress = m_CurValuesDataGrp.AddVariable(m_Cv_VolumeRev_Std = new SlaveVar_Integer(curAddress, S_UInt32Type, m_InitOptions_Reg, "Стандартный объём реверсивный", "м³", null));
            //
            if (ver >= 150929)
            {// "Массовый расход", "кг/ч"
             // "Масса", "кг"


                m_CurValuesDataGrp.AddVariable(m_Cv_MassFlowRate = new SlaveVar_Float((curAddress & 0xFFFF0000) | 0x0076, S_Float32Type, m_InitOptions_Reg, "Массовый расход", "кг/ч", null));
                // The mass variables sit at fixed offsets 0x76, 0x78 and 0x7A in segment 4, not at
                // curAddress, and curAddress is not advanced. Example: 0x0004xxxx masked with
                // 0xFFFF0000 and or-ed with 0x76 gives 0x00040076. The diagnostics block that
                // follows still starts right after the reverse standard volume.
                m_CurValuesDataGrp.AddVariable(m_Cv_MassSum = new SlaveVar_Integer((curAddress & 0xFFFF0000) | 0x0078, S_UInt32Type, m_InitOptions_Reg, "Масса", "кг", null));
                m_CurValuesDataGrp.AddVariable(m_Cv_MassSumRev = new SlaveVar_Integer((curAddress & 0xFFFF0000) | 0x007A, S_UInt32Type, m_InitOptions_Reg, "Масса (обр.)", "кг", null));
            }

            // Read-only: current values are never written back.
            m_CurValuesDataGrp.SetReadWriteAccess(true, false);
            GroupsOfVariables.Add(m_CurValuesDataGrp);
            //
            m_Cv_Flow_Std.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_Qst, AutoUpdateAppEnum.AU_All, "N2", 0);
            // Each auto-update entry pairs a short name from the static region with a format
            // string and an integer.
            m_Cv_Flow_Work.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_Qwr, AutoUpdateAppEnum.AU_All, "N2", 1);
            m_Cv_T_C.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_T_C, AutoUpdateAppEnum.AU_All, "N2", 2);
            m_Cv_Pabs_MPa.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_P_MPA, AutoUpdateAppEnum.AU_All, "N2", 3);
            // Gauge pressure uses three decimals. Like the volumes and alarm code below, it uses
            // AU_WithoutUserView rather than AU_All.
            m_Cv_Pizb_MPa.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_Pizb, AutoUpdateAppEnum.AU_WithoutUserView, "N3", 4);

            m_Cv_Volume_Std.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_VolSt, AutoUpdateAppEnum.AU_WithoutUserView, null, 5);
            m_Cv_VolumeRev_Std.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_VolStRev, AutoUpdateAppEnum.AU_WithoutUserView, null, 6);
            alarmCodeVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_AlarmCode, AutoUpdateAppEnum.AU_WithoutUserView, null, 7);

            m_Cv_FlowSpeed.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_Vflow, AutoUpdateAppEnum.AU_All, "N2", 8);//"Скорость потока", "м/с"
            if (m_Cv_SoundSpeed != null) { m_Cv_SoundSpeed.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_Vs, AutoUpdateAppEnum.AU_All, "G5", 20); } //"Скорость звука", "м/с"
            // Set only when all three mass variables were created, that is from version value
            // 150929.
            if ((m_Cv_MassFlowRate != null) && (m_Cv_MassSum != null) && (m_Cv_MassSumRev != null))
            {
                m_Cv_MassFlowRate.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_MassFlow, AutoUpdateAppEnum.AU_All, null, 21);//"Массовый расход", "кг/ч"
                m_Cv_MassSum.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_MassSum, AutoUpdateAppEnum.AU_All, null, 22);//"Масса", "кг"
                m_Cv_MassSumRev.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_MassSumRev, AutoUpdateAppEnum.AU_All, null, 23);//"Масса (обр.)", "кг"
            }

            #endregion

            //
            if (ver >= 1023)
            {
                //
                #region m_DiagnosticsDataGrp: Диагностика

                GroupOfVariables m_DiagnosticsDataGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Диагностика");

                // Channel statuses, two bits per ray, looked up later under the short name ChsSt.
                SlaveVar_Integer localVarRef = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt32, S_BytesOrder32, "Расширенные статусы каналов", null, "X8");
                localVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_ChsSt, AutoUpdateAppEnum.AU_UserView, null, 0);
                localVarRef.CellStoreType = SegmentCellType.Word;
                curAddress = m_DiagnosticsDataGrp.AddVariable(localVarRef);
                //
                for (int i = 0; i < 1 * 4; i++)
                {
                    // Four words, each carrying error percentages for two rays. The short name is
                    // built by concatenation: i = 0 gives ErrorPerc_Rays01 and i = 3 gives
                    // ErrorPerc_Rays67. These exact names are looked up in
                    // CustomControl_LoadResultOfDoneAUTransaction.
                    localVarRef = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt32, S_BytesOrder32, String.Format("Проценты ошибок подлучей {0} и {1}", 2 * i, 2 * i + 1), null, "X8");
                    localVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("ErrorPerc_Rays" + 2 * i + "" + (2 * i + 1), AutoUpdateAppEnum.AU_UserView, null, 0);
                    localVarRef.CellStoreType = SegmentCellType.Word;
                    curAddress = m_DiagnosticsDataGrp.AddVariable(localVarRef);
                }
                //
                for (int i = 0; i < 8; i++)
                {
                    SlaveVar_Float localRayFltRef = new SlaveVar_Float(curAddress, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Скорость потока фильтрованная луча " + i, null, null);
                    // Short names VFlow0 to VFlow7, and VRay0 to VRay7 in the next loop. The ray
                    // code finds these variables by name, so renaming them breaks the lookups.
                    localRayFltRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_VFlow_X + i, AutoUpdateAppEnum.AU_UserView, null, 0);
                    localRayFltRef.CellStoreType = SegmentCellType.Word;
                    curAddress = m_DiagnosticsDataGrp.AddVariable(localRayFltRef);
                }
                //
                for (int i = 0; i < 8; i++)
                {
                    SlaveVar_Float localRayFltRef = new SlaveVar_Float(curAddress, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Скорость звука фильтрованная луча " + i, null, null);
                    localRayFltRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_Vray_X + i, AutoUpdateAppEnum.AU_UserView, null, 0);
                    localRayFltRef.CellStoreType = SegmentCellType.Word;
                    curAddress = m_DiagnosticsDataGrp.AddVariable(localRayFltRef);
                }
                // Newer firmware adds ray count, ray offset, AGC, status, Rg, criteria and SNR.
                // Without this block the group has 21 variables (1 + 4 + 8 + 8); with it, 43 (22
                // more). 43 is also the threshold the ray code tests.
                if (ver >= 150520)
                {
                    SlaveVar_Integer varRaysQuantity = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt16, S_BytesOrder16, "Кол-во лучей", null, null);
                    curAddress = m_DiagnosticsDataGrp.AddVariable(varRaysQuantity);
                    varRaysQuantity.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_NRays, AutoUpdateAppEnum.AU_UserView, null, 0);
                    //
                    SlaveVar_Integer varRaysOffset = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt16, S_BytesOrder16, "Смещение лучей", null, null);
                    curAddress = m_DiagnosticsDataGrp.AddVariable(varRaysOffset);
                    varRaysOffset.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions(S_ShortName_OffRays, AutoUpdateAppEnum.AU_UserView, null, 0);
                    //
                    for (int i = 0; i < 8; i++)
                    {
                        // Short names Agc_0 to Agc_7, read per ray into m_vis_rayAgcIndexes.
                        SlaveVar_Integer m_SndcVarRef = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt16, S_BytesOrder16, "Индекс АРУ луча " + i, null, null);
                        m_SndcVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Agc_" + i, AutoUpdateAppEnum.AU_UserView, null, 0);
                        curAddress = m_DiagnosticsDataGrp.AddVariable(m_SndcVarRef);
                    }
                    //
                    SlaveVar_Integer m_StOfSSVarRef = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt16, S_BytesOrder16, "Статусы лучей по скорости звука", null, null);
                    m_StOfSSVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("StatusOfSS", AutoUpdateAppEnum.AU_UserView, null, 0);
                    curAddress = m_DiagnosticsDataGrp.AddVariable(m_StOfSSVarRef);
                    //
                    SlaveVar_Integer m_RGVarRef = new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt16, S_BytesOrder16, "Значение резистора Rg", null, null);
                    m_RGVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Rg", AutoUpdateAppEnum.AU_UserView, null, 0);
                    curAddress = m_DiagnosticsDataGrp.AddVariable(m_RGVarRef);
                    //
                    SlaveVar_Float m_AlarmVarRef = new SlaveVar_Float(curAddress, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Критерий тревоги по скорости звука", null, null);
                    m_AlarmVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("SS Alarm", AutoUpdateAppEnum.AU_UserView, null, 0);
                    curAddress = m_DiagnosticsDataGrp.AddVariable(m_AlarmVarRef);
                    //
                    SlaveVar_Float m_WarnVarRef = new SlaveVar_Float(curAddress, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Критерий предупреждения по скорости звука", null, null);
                    m_WarnVarRef.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("SS Warning", AutoUpdateAppEnum.AU_UserView, null, 0);
                    curAddress = m_DiagnosticsDataGrp.AddVariable(m_WarnVarRef);
                    //
                    for (int i = 0; i < 8; i++)
                    {
                        // Short names SNR_0 to SNR_7, read into m_vis_snrValues.
                        SlaveVar_Float m_SNRref = new SlaveVar_Float(curAddress, SlaveVar_Float.ValueTypes.Float32, S_BytesOrder32, "Сигнал/Шум луча " + i, null, null);
                        m_SNRref.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("SNR_" + i, AutoUpdateAppEnum.AU_UserView, null, 0);
                        curAddress = m_DiagnosticsDataGrp.AddVariable(m_SNRref);
                    }
                }
                // Always readable, and writable only in developer builds.
                m_DiagnosticsDataGrp.SetReadWriteAccess(true, m_Applicable == SoftwareApplicationEnum.Developer);
                GroupsOfVariables.Add(m_DiagnosticsDataGrp);
                //
                #endregion
                //
                if (m_Cv_DeviceDateTime != null) { m_Cv_DeviceDateTime.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("DevDateTime", AutoUpdateAppEnum.AU_UserView, null, 0); }
            }

            // The index is the bit of the control register; null entries have no name. Bit
            // 0x00001000 is named only from version value 714, and the top bit only in developer
            // builds.
            string[] _ControlRegisterCodesImpl = new string[]
                {
                    "вкл. ведение архива", //0x00000001
                    null,//0x00000002
                    null,//0x00000004
                    "вкл. избыточный датчик давления",//0x00000008
                    "частотный выход 1: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям",//0x00000010
                    "импульсный выход 1: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям",//0x00000020
                    "частотный выход 2: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям",//0x00000040
                    "импульсный выход 2: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям",//0x00000080
                    "Токовый выход: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям",//0x00000100
                    null,//0x00000200
                    "Вкл. импульсный выход вместо частотного",//0x00000400
                    "Вкл. дублирование импульсного выхода",//0x00000800
                    (ver >= 714) ?"вкл. ведение объема часового архива в м³" : null,//0x00001000
                    null,//0x00002000
                    null,//0x00004000
                    null,//0x00008000

                    null,//0x00010000
                    null,//0x00020000
                    null,//0x00040000
                    null,//0x00080000
                    null,//0x00100000
                    null,//0x00200000
                    null,//0x00400000
                    null,//0x00800000
                    null,//0x01000000
                    null,//0x02000000
                    "Выход на http",//0x04000000
                    "вкл. bluetooth при старте",//0x08000000
                    "вкл. GSM при старте",//0x10000000
                    "вкл. тест csd",//0x20000000
                    "вкл. тест gprs",//0x40000000
                    (m_Applicable == SoftwareApplicationEnum.Developer) ? "(Р) вкл. Восстановление часов из архива":null,//0x80000000
                };
            {
                // Names for the five lowest bits of the alarm mask.
                string[] _activeAlarmsFlags = new string[] { "Выход за диапазон уровня 1", "Выход за диапазон уровня 2", "Выход за диапазон давления 1", "Выход за диапазон давления 2", "Выход за диапазон температуры" };
                // AddCommonSettingsGroups sets curAddress itself, and the ranges group below sets
                // it again.
                AddCommonSettingsGroups(ref curAddress, ver, _ControlRegisterCodesImpl, _activeAlarmsFlags);
                #region m_DiapSettings: Настройки диапазонов (с адреса 0x00031800)

                // Range settings start at 0x00031800 in segment 3.
                curAddress = 0x00031800;
                m_DiapSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Настройки диапазонов");
                m_DiapSettings.SetReadWriteAccess(true, true);
                m_DiapSettings.PasswordVariableForWriteGroup = writeParamsPasswordVar;

                // Flow, temperature and pressure limits with their agreed substitute values, laid
                // out back to back.
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Ограничение по минимальному расходу", "м³/ч", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Ограничение по максимальному расходу", "м³/ч", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Отсечка по расходу", "м³/ч", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Договорной расход", "м³/ч", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Договорной расход при Qотс<Q<Qмин", "м³/ч", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальная температура", "°C", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальная температура", "°C", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Договорная температура", "°C", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальное давление", "МПа", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальное давление", "МПа", null));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Договорное давление", "МПа", null));
                //-----
                Var_Pbar = new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Барометрическое давление", "МПа", null);
                // Var_Pbar stays writable on its own, while the object placed in the group is made
                // read-only, so writing the range group leaves barometric pressure alone.
                Var_Pbar.CellStoreType = m_DiapSettings.CellStoreType;
                Var_Pbar.SetReadWriteAccess(true, true);

                SlaveVar_Float tmp_PbarRef = new SlaveVar_Float(Var_Pbar);
                curAddress = m_DiapSettings.AddVariable(tmp_PbarRef);
                tmp_PbarRef.CanWrite = false;
                if (ver >= 150323)
                {
                    // Pulse weight exists only from version value 150323.
                    curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Вес импульса", "м³/Имп", null));
                }
                GroupsOfVariables.Add(m_DiapSettings);

                #endregion
                #region m_FlashDataArchiveControlGrp: Управление архивом (адрес 0x0003203A)

                // Archive control is created only for producer use.
                if (OnlyForProducer)
                {
                    curAddress = 0x0003203A;
                    GroupOfVariables m_FlashDataArchiveControlGrp
                        = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Управление архивом");
                    //
                    m_FlashDataArchiveControlGrp.SetReadWriteAccess(true, true);
                    m_FlashDataArchiveControlGrp.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                    //
                    SortedList<long, string> ArchStatesList = new SortedList<long, string>(2);

                    // Command values: 0 none, 4 reset counters, 0x8000 the daily-archive-in-m³
                    // marker.
                    ArchStatesList.Add(0x0000, "Нет операции");
                    ArchStatesList.Add(0x0004, "Сброс счетчиков");
                    ArchStatesList.Add(0x8000, "Признак ведения суточных архивов в м³");

                    // The only variable in the group, so the next address is not needed.
                    m_FlashDataArchiveControlGrp.AddVariable(new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt16, Device_BP20Uni.S_BytesOrder16, "Команды архива", ArchStatesList));
                    GroupsOfVariables.Add(m_FlashDataArchiveControlGrp);
                }

                #endregion
            }
        }


        #region IHasGasMix Members
        ASlaveVariable IHasGasMix.PasswordVariableRef
        {
            get { return writeParamsPasswordVar; }
        }
        ASlaveVariable IHasGasMix.SelectedCalculatorIdVariableRef
        {
            get { return m_SelectedGasMixCalculatorIdVariable; }
        }
        // Three methods identified by the strings 0, 1 and 2. Elsewhere only the first character
        // of an id is tested.
        KeyValuePair<string, string>[] IHasGasMix.AvailableCalculators
        {
            get
            {
                return new KeyValuePair<string, string>[] 
                {
                    //Название
                    new KeyValuePair<string, string>("Заданное значение Ксж", "0"),
                    new KeyValuePair<string, string>("GERG-91", "1"),
                    new KeyValuePair<string, string>("ВНИЦ СМВ", "2"),
                };
            }
        }
        // Method 1 returns density as writable, method 2 as read-only, and anything else returns
        // null. The CanWrite change is made on the shared variable and persists for later callers.
        // An empty calcId throws on calcId[0].
        ASlaveVariable IHasGasMix.GetDensityVar_ByCalcId(string calcId)
        {
            if ((calcId[0] == '1') || (calcId[0] == '2'))
            {// может быть расчитана или заступлена
                m_GasMix_density.CanWrite = (calcId[0] == '1');// только если есть заступление
                return m_GasMix_density;
            }
            return null;
        }

        // Method 0 gives a group holding only the compressibility factor, and method 1 gives
        // nitrogen and CO2. Method 2 gives those two plus the other nineteen components, 21 in
        // all. secondGrp is always null, and any other id returns null.
        GroupOfVariables IHasGasMix.GetVariablesGrp_ByCalcId(string calcId, out GroupOfVariables secondGrp)
        {
            GroupOfVariables remGrpRef = null;
            secondGrp = null;
            if (calcId[0] == '0')
            {
                // The group takes its segment from the compressibility variable itself.
                remGrpRef = new GroupOfVariables(SegmentCellType.Word, (ushort)m_GasMix_Ksg.Segment, "Состав газа");
                remGrpRef.AddVariable(m_GasMix_Ksg);
            }
            if ((calcId[0] == '1') || (calcId[0] == '2'))
            {
                uint curAddress = 0x00033004;
                remGrpRef = new GroupOfVariables(SegmentCellType.Word, (ushort)((curAddress >> 16) & 0xFFFF), "Состав газа");
                //----------
                remGrpRef.AddVariable(m_GasMix_Azot);
                curAddress = remGrpRef.AddVariable(m_GasMix_CO2);
                if (calcId[0] == '2')
                {
                    remGrpRef.AddVariable(m_GasMix_Metan);
                    remGrpRef.AddVariable(m_GasMix_Etan);
                    remGrpRef.AddVariable(m_GasMix_Propan);
                    remGrpRef.AddVariable(m_GasMix_Butan1);
                    remGrpRef.AddVariable(m_GasMix_Butan2);
                    remGrpRef.AddVariable(m_GasMix_Pentan1);
                    remGrpRef.AddVariable(m_GasMix_Pentan2);
                    remGrpRef.AddVariable(m_GasMix_Gexan);
                    remGrpRef.AddVariable(m_GasMix_Geptan);
                    remGrpRef.AddVariable(m_GasMix_Octan);
                    remGrpRef.AddVariable(m_GasMix_Nonan);
                    remGrpRef.AddVariable(m_GasMix_Decan);
                    remGrpRef.AddVariable(m_GasMix_Hydrogen);
                    remGrpRef.AddVariable(m_GasMix_Oxigen);
                    remGrpRef.AddVariable(m_GasMix_CO);
                    remGrpRef.AddVariable(m_GasMix_H2O);
                    remGrpRef.AddVariable(m_GasMix_H2S);
                    remGrpRef.AddVariable(m_GasMix_Helium);
                    curAddress = remGrpRef.AddVariable(m_GasMix_Argon);
                }
            }
            return remGrpRef;
        }
        ulong IHasGasMix.BeginReadGasMix(string calcId, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
        {
            // Queues a read task with the scheduler and returns the identifier the scheduler gives
            // back.
            HighPriorityTask tmpTaskRef = new ReadGasMixHPTaskImpl(this, calcId, trBeginCallback, trDoneCallback, null);
            return this.PacketShedulerRef.AddHighPriorityTask_NonCopy(tmpTaskRef);
        }
        ulong IHasGasMix.BeginWriteGasMix(string password, string newGasMixId, float? dencity, float[] cmpsValues, float[] cmpsValues_Second, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
        {
            // Queues a write task for the new method id, density and component values, and returns
            // the scheduler's identifier.
            HighPriorityTask tmpTaskRef = new WriteGasMixHPTaskImpl(this, 3000, password, newGasMixId, dencity, cmpsValues, cmpsValues_Second, trBeginCallback, trDoneCallback, null);
            return this.PacketShedulerRef.AddHighPriorityTask_NonCopy(tmpTaskRef);
        }
        #endregion

        #region IHasArchivesAndReports Members
        KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives
        {
            get { return S_SupportedArchives; }
        }
        KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels
        {
            get { return S_AvailableChannels; }
        }

        ulong IHasArchivesAndReports.BeginReadFirstArchiveRecord(ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            // Stored so that later BeginReadNextArchiveRecord calls can reuse its type, channel
            // and callbacks.
            m_PrevArchTaskRef = new Device_BP20_UFG_Ep.MyHPTask_ReadSingleArchRecord_Impl(this, true, archType, channelNum, archRecDT, null, trBeginCallback, trDoneCallback, tag);
            // Standard reporting is switched on for each callback the caller did not supply.
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = (trBeginCallback == null);
            m_PrevArchTaskRef.EnableStandartReport_TrDone = (trDoneCallback == null);

            HighPriorityTask tmpTaskImpl = m_PrevArchTaskRef;
            return PacketShedulerRef.AddHighPriorityTask_NonCopy(tmpTaskImpl);
        }
        ulong IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return 0;
        }
        ulong IHasArchivesAndReports.BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag)
        {
            // Builds the next task from m_PrevArchTaskRef, which BeginReadFirstArchiveRecord must
            // have set. It does not replace m_PrevArchTaskRef, so every later read inherits from
            // the first task. A recNumber reads by number; null reads by date.
            HighPriorityTask tmpTaskImpl = new Device_BP20_UFG_Ep.MyHPTask_ReadSingleArchRecord_Impl(this, false, m_PrevArchTaskRef.ArchRecordType, m_PrevArchTaskRef.ChannelNum, archRecDT, recNumber, m_PrevArchTaskRef.Callback_TransactionBegin, m_PrevArchTaskRef.Callback_TransactionDone, tag);
            tmpTaskImpl.EnableStandartReport_TrBegin = m_PrevArchTaskRef.EnableStandartReport_TrBegin;
            tmpTaskImpl.EnableStandartReport_TrDone = m_PrevArchTaskRef.EnableStandartReport_TrDone;
            return PacketShedulerRef.AddHighPriorityTask_NonCopy(tmpTaskImpl);
        }

        bool IHasArchivesAndReports.HasReports { get { return true; } }
        Form IHasArchivesAndReports.CreateAndGetReportsMakerForm()
        {
            // The report form receives this device.
            return new GALDELIX.Forms.Devices.Form_Report_Universal(this);
        }
        KeyValuePair<uint, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType)
        {
            // Report channels are the same list as the archive channels for every report type.
            return S_AvailableChannels;
        }
        System.Collections.Generic.IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer)
        {
            recordContainer = null;
            return null;
        }

        SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable()
        {
            // Set in AddCommonSettingsGroups, so it is null before the groups are built.
            return Var_ContractHour;
        }

        HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return null;
        }

        //-=====================================================================

        #endregion

        #region ISpecificVisualizations Members
        UserControl ISpecificVisualizations.CreateAndGetCustomControl(IOChannelState curIOState)
        {
            // Version values below 150520 get UserControl_BP20_UFG_Ep, and others get
            // UserControl_SevaDevice. Each kind is cached and rebuilt only after the cached one is
            // disposed or disposing.
            UserControl uCtrlRetVal = null;
            //
            if (m_MyVer < 150520)
            {
                if (m_Visualization_Uctrl_1 != null) //Проверяем - еще жив ли элемент ?
                {
                    if (m_Visualization_Uctrl_1.IsDisposed || m_Visualization_Uctrl_1.Disposing || m_Visualization_Uctrl_1.IsDisposed)
                    {
                        m_Visualization_Uctrl_1 = null;
                    }
                }

                if (m_Visualization_Uctrl_1 == null)
                {
                    m_Visualization_Uctrl_1 = new UserControl_BP20_UFG_Ep(this, curIOState);
                }
                uCtrlRetVal = m_Visualization_Uctrl_1;
            }
            else
            {
                if (m_Visualization_Uctrl_2 != null) //Проверяем - еще жив ли элемент ?
                {
                    if (m_Visualization_Uctrl_2.IsDisposed || m_Visualization_Uctrl_2.Disposing || m_Visualization_Uctrl_2.IsDisposed)
                    {
                        m_Visualization_Uctrl_2 = null;
                    }
                }

                if (m_Visualization_Uctrl_2 == null)
                {
                    m_Visualization_Uctrl_2 = new UserControl_SevaDevice(this, curIOState);
                }
                uCtrlRetVal = m_Visualization_Uctrl_2;
            }
            //
            return uCtrlRetVal;
        }

        // Eight rays at most, matching the sizes of the ray arrays.
        int IUfgDiagnosticData.C_MaxRaysQuantity { get { return 8; } }
        uint[] IUfgDiagnosticData.vis_rayCommonStatuses { get { return rayErrorsPerc; } }
        ushort[] IUfgDiagnosticData.vis_rayAgcIndexes { get { return m_vis_rayAgcIndexes; } }
        float[] IUfgDiagnosticData.vis_raySpeeds { get { return raySpeeds; } }
        float[] IUfgDiagnosticData.vis_flowSpeeds { get { return flowSpeeds; } }
        float[] IUfgDiagnosticData.vis_snrValues { get { return m_vis_snrValues; } }
        float IUfgDiagnosticData.vis_FirstGain_RG { get { return m_vis_FirstGain_RG; } }
        float IUfgDiagnosticData.vis_Criteria_1 { get { return m_vis_Criteria_1; } }
        float IUfgDiagnosticData.vis_Criteria_2 { get { return m_vis_Criteria_2; } }
        int IUfgDiagnosticData.vis_SOSErrorRaysMask { get { return m_vis_SOSErrorRaysMask; } }

        // Builds a bit mask of available rays and, as a side effect, refreshes flowSpeeds and
        // raySpeeds. With 43 or more variables and version value 150520 or later, the count and
        // offset come from the device. Otherwise the count is every ray with non-zero sound speed
        // or non-zero status bits, and the offset is the first such ray. Example: count 4, offset
        // 2 gives bits 2-5, mask 0x3C. An empty variable list gives 0.
        int IUfgDiagnosticData.AvailableRaysMask
        {
            get
            {
                int retVal = 0;
                //
                int m_AvailableRaysQuantity = 0;
                int m_RaysOffset = -1;
                if (auto_UserFormVariables.VariablesList.Count != 0)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        flowSpeeds[i] = ((SlaveVar_Float)auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_VFlow_X + i)).GetAsFloat32;
                        raySpeeds[i] = ((SlaveVar_Float)auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_Vray_X + i)).GetAsFloat32;
                    }
                    if (auto_UserFormVariables.VariablesList.Count >= 43 && m_MyVer >= 150520)
                    {
                        m_AvailableRaysQuantity = ((SlaveVar_Integer)auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_NRays)).GetAsInt32;
                        m_RaysOffset = ((SlaveVar_Integer)auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_OffRays)).GetAsInt32;
                    }
                    else
                    {
                        uint channelsStatus = (uint)((SlaveVar_Integer)auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_ChsSt)).GetAsInt64;
                        for (int i = 0; i < 8; i++)
                        {
                            // Ray i uses bits 2i and 2i+1 of the status word, so ray 3 tests
                            // (status >> 6) & 3.
                            if ((raySpeeds[i] != 0) || (((channelsStatus >> 2 * i) & 3) != 0))
                            {
                                if (m_RaysOffset < 0) { m_RaysOffset = i; }
                                m_AvailableRaysQuantity++;
                            }
                        }
                    }
                    // Sets count consecutive bits from the offset upward. Example: rays 2 and 3
                    // active gives offset 2, count 2 and mask 0x0C. With no active ray the count
                    // is 0 and no shift runs.
                    for (int i = 0; i < m_AvailableRaysQuantity; i++)
                    {
                        retVal |= (1 << (m_RaysOffset + i));
                    }
                }
                return retVal;
            }
        }

        // Refreshes the ray arrays from the newest auto-update values and pushes them to the
        // display. It acts only when the device is Ready_AllOK and a live control exists,
        // preferring the first control. It reads under a lock on auto_UserFormVariables and stops
        // if any of the five status variables is missing.
        void ISpecificVisualizations.CustomControl_LoadResultOfDoneAUTransaction(AUTransactionCompletedEventArgs trDoneData)
        {
            System.Windows.Forms.UserControl tmpControlRef = (m_Visualization_Uctrl_1 != null) ? (System.Windows.Forms.UserControl)m_Visualization_Uctrl_1 : (System.Windows.Forms.UserControl)m_Visualization_Uctrl_2;
            bool m_Vis_IsLive = (tmpControlRef != null) && (!tmpControlRef.IsDisposed && !tmpControlRef.Disposing && !tmpControlRef.IsDisposed);
            //----------------------
            if (this.DeviceState == SlaveDeviceState.Ready_AllOK)
            {
                //Если на экране переменные можно выводить
                if (m_Vis_IsLive)
                {
                    int m_AvailableRaysQuantity = 0;
                    int m_RaysOffset = -1;
                    uint tmpV_distrib = 0;
                    // The lock is held only while values are copied out; the controls are updated
                    // after it is released.
                    lock (auto_UserFormVariables)
                    {
                        int i = 0;
                        SlaveVar_Integer localVarRef = auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_ChsSt) as SlaveVar_Integer;
                        SlaveVar_Integer localVarRef2 = auto_UserFormVariables.GetVariableRefByShortName("ErrorPerc_Rays01") as SlaveVar_Integer;
                        SlaveVar_Integer localVarRef3 = auto_UserFormVariables.GetVariableRefByShortName("ErrorPerc_Rays23") as SlaveVar_Integer;
                        SlaveVar_Integer localVarRef4 = auto_UserFormVariables.GetVariableRefByShortName("ErrorPerc_Rays45") as SlaveVar_Integer;
                        SlaveVar_Integer localVarRef5 = auto_UserFormVariables.GetVariableRefByShortName("ErrorPerc_Rays67") as SlaveVar_Integer;
                        if ((localVarRef != null) && (localVarRef2 != null) && (localVarRef3 != null) && (localVarRef4 != null) && (localVarRef5 != null))
                        {
                            // Channel status word, two bits per ray. It is used for the ray count
                            // and passed to the first control.
                            tmpV_distrib = (uint)localVarRef.GetAsInt64;

                            uint tmpLongVal = (uint)localVarRef2.GetAsInt64;
                            // Each packed word holds the even ray in its low 16 bits and the odd
                            // ray in its high 16 bits. Example: 0x00050003 gives ray 0 = 3 and ray
                            // 1 = 5.
                            rayErrorsPerc[0] = tmpLongVal & 0xFFFF;
                            rayErrorsPerc[1] = (tmpLongVal >> 16) & 0xFFFF;

                            tmpLongVal = (uint)localVarRef3.GetAsInt64;
                            rayErrorsPerc[2] = tmpLongVal & 0xFFFF;
                            rayErrorsPerc[3] = (tmpLongVal >> 16) & 0xFFFF;

                            tmpLongVal = (uint)localVarRef4.GetAsInt64;
                            rayErrorsPerc[4] = tmpLongVal & 0xFFFF;
                            rayErrorsPerc[5] = (tmpLongVal >> 16) & 0xFFFF;

                            tmpLongVal = (uint)localVarRef5.GetAsInt64;
                            rayErrorsPerc[6] = tmpLongVal & 0xFFFF;
                            rayErrorsPerc[7] = (tmpLongVal >> 16) & 0xFFFF;
                            //
                            for (i = 0; i < 8; i++)
                            {
                                SlaveVar_Float m_RayVarRef1 = auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_VFlow_X + i) as SlaveVar_Float;
                                SlaveVar_Float m_RayVarRef2 = auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_Vray_X + i) as SlaveVar_Float;
                                // A ray whose two speed variables are missing keeps its old array
                                // values and is not counted.
                                if ((m_RayVarRef1 != null) && (m_RayVarRef2 != null))
                                {
                                    flowSpeeds[i] = m_RayVarRef1.GetAsFloat32;
                                    raySpeeds[i] = m_RayVarRef2.GetAsFloat32;
                                    //
                                    if ((raySpeeds[i] != 0) || (((tmpV_distrib >> 2 * i) & 3) != 0))
                                    {
                                        if (m_RaysOffset < 0) { m_RaysOffset = i; }
                                        m_AvailableRaysQuantity++;
                                    }
                                    //
                                    SlaveVar_Integer agcVarRef = auto_UserFormVariables.GetVariableRefByShortName("Agc_" + i) as SlaveVar_Integer;
                                    SlaveVar_Float snrVarRef = auto_UserFormVariables.GetVariableRefByShortName("SNR_" + i) as SlaveVar_Float;
                                    if ((agcVarRef != null) && (snrVarRef != null))
                                    {
                                        // The AGC index is narrowed to 16 bits. Both arrays keep
                                        // their old values for rays whose variables are missing.
                                        m_vis_rayAgcIndexes[i] = (ushort)agcVarRef.GetAsInt32;
                                        m_vis_snrValues[i] = snrVarRef.GetAsFloat32;
                                    }
                                }
                            }
                            //
                            if (auto_UserFormVariables.VariablesList.Count >= 43 && m_MyVer >= 150520)
                            {
                                // Newer firmware: these values replace the count and offset found
                                // by the status heuristic above. Criteria_1 comes from the warning
                                // variable and Criteria_2 from the alarm variable.
                                SlaveVar_Integer varFirstGain_RG = auto_UserFormVariables.GetVariableRefByShortName("Rg") as SlaveVar_Integer;
                                SlaveVar_Float varCriteria_1 = auto_UserFormVariables.GetVariableRefByShortName("SS Warning") as SlaveVar_Float;
                                SlaveVar_Float varCriteria_2 = auto_UserFormVariables.GetVariableRefByShortName("SS Alarm") as SlaveVar_Float;
                                SlaveVar_Integer varSOSErrorRaysMask = auto_UserFormVariables.GetVariableRefByShortName("StatusOfSS") as SlaveVar_Integer;
                                SlaveVar_Integer varRaysQuantity = auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_NRays) as SlaveVar_Integer;
                                SlaveVar_Integer varRaysOffset = auto_UserFormVariables.GetVariableRefByShortName(S_ShortName_OffRays) as SlaveVar_Integer;

                                if ((varFirstGain_RG != null) && (varCriteria_1 != null) && (varCriteria_2 != null) && (varSOSErrorRaysMask != null) && (varRaysQuantity != null) && (varRaysOffset != null))
                                {
                                    // Rg is an integer register exposed as a float.
                                    m_vis_FirstGain_RG = (float)varFirstGain_RG.GetAsInt32;
                                    m_vis_Criteria_1 = varCriteria_1.GetAsFloat32;
                                    m_vis_Criteria_2 = varCriteria_2.GetAsFloat32;
                                    m_vis_SOSErrorRaysMask = varSOSErrorRaysMask.GetAsInt32;
                                    //
                                    m_AvailableRaysQuantity = varRaysQuantity.GetAsInt32;
                                    m_RaysOffset = varRaysOffset.GetAsInt32;
                                }
                            }
                        }
                    }
                    // The first control is updated only for 1 to 8 rays, so a device count outside
                    // that range leaves its display unchanged.
                    if ((m_Visualization_Uctrl_1 != null) && (m_AvailableRaysQuantity > 0) && (m_AvailableRaysQuantity <= 8))
                    {
                        if (m_ReverseRays)
                        {
                            // Mirrors the first count entries around their middle, starting at
                            // index 0. Example: count 4 swaps 0 with 3 and 1 with 2. An odd count
                            // leaves the middle ray in place.
                            int halfIdx = m_AvailableRaysQuantity / 2;
                            for (int i = 0; i < halfIdx; i++)
                            {
                                int crossIdx = m_AvailableRaysQuantity - 1 - i;
                                //
                                float tmpVal = raySpeeds[i];
                                raySpeeds[i] = raySpeeds[crossIdx];
                                raySpeeds[crossIdx] = tmpVal;
                                //
                                tmpVal = flowSpeeds[i];
                                flowSpeeds[i] = flowSpeeds[crossIdx];
                                flowSpeeds[crossIdx] = tmpVal;
                                //
                                uint tmpValInt = rayErrorsPerc[2 * i];
                                rayErrorsPerc[2 * i] = rayErrorsPerc[2 * crossIdx];
                                rayErrorsPerc[2 * crossIdx] = tmpValInt;

                                tmpValInt = rayErrorsPerc[2 * i + 1];
                                rayErrorsPerc[2 * i + 1] = rayErrorsPerc[2 * crossIdx + 1];
                                rayErrorsPerc[2 * crossIdx + 1] = tmpValInt;
                            }
                        }
                        // The status word, speeds and flow speeds are sent with the same offset
                        // and count.
                        m_Visualization_Uctrl_1.LoadRaysStatuses(tmpV_distrib, m_RaysOffset, m_AvailableRaysQuantity);
                        m_Visualization_Uctrl_1.LoadRaysSpeeds(raySpeeds, m_RaysOffset, m_AvailableRaysQuantity);
                        m_Visualization_Uctrl_1.LoadFlowsSpeeds(flowSpeeds, m_RaysOffset, m_AvailableRaysQuantity);
                    }
                    if (m_Visualization_Uctrl_2 != null && m_AvailableRaysQuantity > 0)
                    {
                        // The second control receives the device itself rather than the arrays.
                        m_Visualization_Uctrl_2.UpdateMyView(this);
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members

        // For each live control with a non-null update delegate, runs its disposing routine on the
        // control's own thread via Invoke and drops the reference. A control whose delegate is
        // null, or which is already disposed, keeps its reference.
        void IDisposable.Dispose()
        {
            if (m_Visualization_Uctrl_1 != null)
            {
                if (!m_Visualization_Uctrl_1.IsDisposed && !m_Visualization_Uctrl_1.Disposing && !m_Visualization_Uctrl_1.IsDisposed)
                {
                    if (m_Visualization_Uctrl_1.m_UpdateIfIOChannelConnectedChanged_DLG != null)
                    {
                        m_Visualization_Uctrl_1.Invoke((Delegate)new UserControl_BP20_UFG_Ep.SlaveBeginDisposing_DLG(m_Visualization_Uctrl_1.Disposing_InvokeImpl));
                        m_Visualization_Uctrl_1 = null;
                    }
                }

            }
            if (m_Visualization_Uctrl_2 != null)
            {
                if (!m_Visualization_Uctrl_2.IsDisposed && !m_Visualization_Uctrl_2.Disposing && !m_Visualization_Uctrl_2.IsDisposed)
                {
                    if (m_Visualization_Uctrl_2.m_UpdateIfIOChannelConnectedChanged_DLG != null)
                    {
                        m_Visualization_Uctrl_2.Invoke((Delegate)new UserControl_BP20_UFG_Ep.SlaveBeginDisposing_DLG(m_Visualization_Uctrl_2.Disposing_InvokeImpl));
                        m_Visualization_Uctrl_2 = null;
                    }
                }
            }
        }

        #endregion
        //
        #region IHasGasMix_v2 Members

        ASlaveVariable IHasGasMix_v2.PasswordVariableRef
        {
            get { return writeParamsPasswordVar; }
        }
        // Same ids as in IHasGasMix, with a shorter label for method 0.
        KeyValuePair<string, string>[] IHasGasMix_v2.AvailableCalculators
        {
            get
            {
                return new KeyValuePair<string, string>[] 
                {
                    //Название
                    new KeyValuePair<string, string>("Ксж=CONST", "0"),
                    new KeyValuePair<string, string>("GERG-91", "1"),
                    new KeyValuePair<string, string>("ВНИЦ СМВ", "2"),
                };
            }
        }
        ASlaveVariable IHasGasMix_v2.SelectedCalculatorIdVariableRef
        {
            get { return m_SelectedGasMixCalculatorIdVariable; }
        }
        // Method 0 gives the compressibility factor, and method 1 gives nitrogen, CO2 and density
        // (3 variables). Method 2 gives nitrogen, CO2 and nineteen more components, 21 in all,
        // without density. Unlike the group version, the list is never null: an unknown id gives
        // an empty list.
        System.Collections.Generic.IList<ASlaveVariable> IHasGasMix_v2.GetVariables_ByCalcId(string calcId)
        {
            List<ASlaveVariable> retVal = new List<ASlaveVariable>();
            //
            if (calcId[0] == '0')
            {
                retVal.Add(m_GasMix_Ksg);
            }
            if ((calcId[0] == '1') || (calcId[0] == '2'))
            {
                retVal.Add(m_GasMix_Azot);
                retVal.Add(m_GasMix_CO2);
                //
                if (calcId[0] == '2')
                {
                    retVal.Add(m_GasMix_Metan);
                    retVal.Add(m_GasMix_Etan);
                    retVal.Add(m_GasMix_Propan);
                    retVal.Add(m_GasMix_Butan1);
                    retVal.Add(m_GasMix_Butan2);
                    retVal.Add(m_GasMix_Pentan1);
                    retVal.Add(m_GasMix_Pentan2);
                    retVal.Add(m_GasMix_Gexan); 
                    retVal.Add(m_GasMix_Geptan); 
                    retVal.Add(m_GasMix_Octan);
                    retVal.Add(m_GasMix_Nonan);
                    retVal.Add(m_GasMix_Decan);
                    retVal.Add(m_GasMix_Hydrogen);
                    retVal.Add(m_GasMix_Oxigen);
                    retVal.Add(m_GasMix_CO);
                    retVal.Add(m_GasMix_H2O);
                    retVal.Add(m_GasMix_H2S);
                    retVal.Add(m_GasMix_Helium);
                    retVal.Add(m_GasMix_Argon);
                }
                else
                {
                    retVal.Add(m_GasMix_density);
                }
            }
            //
            return retVal;
        }
        // Compares the whole string, unlike the first-character tests above. "2" gives true, while
        // "20" gives false even though GetVariables_ByCalcId returns the full component list for
        // it.
        bool IHasGasMix_v2.IsFullParts(string calcId)
        {
            return calcId == "2";
        }
        SlaveDevice_v3 IHasGasMix_v2.Device { get { return this; } }

        #endregion
    }
}
