/*
 * Describes a GFG BP-20 converter built on the Device_BP20Uni base. LoadVersion_2015 builds the
 * register groups for current values, common settings and range settings, and the archive and
 * report interface members queue high-priority tasks that read one record at a time. Reading an
 * archive record takes two transactions: the task first writes the channel, archive type and
 * record number or date/time into request registers, then reads the record block back. The first
 * archive request is kept in m_PrevArchTaskRef, and every follow-up request copies its archive
 * type, channel, callbacks and report flags, so BeginReadFirstArchiveRecord has to run before
 * BeginReadNextArchiveRecord. An event-journal task walks through one month's events in up to four
 * transactions. Each next-record task shares the variable objects of the task before it, so the
 * index and the loaded values carry over.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GALDELIX.DataIO.SlaveDevices.BP20Uni;

namespace GALDELIX.DataIO.SlaveDevices.GFG
{
    /// <summary>
    /// Конвертер GFG BP-20 для обмена с ПО, ранее разработанным для работы с GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.
    /// Поддерживается только инвертированный (к Device_BP20Uni) порядок следования битов и байтов в 32-битных словах.
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_GFG, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) }, FeaturesFlagsEnum.HasDeviceInfoReport | FeaturesFlagsEnum.AutoIdentificateFWVer)]
    internal class Device_BP20_GFG : GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni, IHasArchivesAndReports
    {
        #region ПЕРЕМЕННЫЕ
        /// <summary>
        /// СТРОКОВОЕ_ИМЯ_ИСПОЛНИТЕЛЯ
        /// </summary>
        internal const string C_DeviceName = "GFG BP-20";

        // Descriptions for the control register, filled in LoadVersion_2015 and handed to
        // AddCommonSettingsGroups. Each slot is one entry in order, a null slot has no text, and
        // the last slot has text only when the application is Developer.
        private string[] m_ControlRegisterCodesImpl;
        /// <summary>
        /// Специализация для конкретного конвертера общего делегата.
        /// </summary>
        private MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef;

        #endregion

        #region РЕГИСТРЫ
               
        // Сначала выставляются параметры запроса в регистры запроса.
        //=> РЕГ.НОМ.РАВХ [8192 .. 8193] 32b R/W : Номер канала + тип архива (1 байт), для которого выполняется чтение
        //=> РЕГ.НОМ.ЗАПИС [8194] 16b R/W : Номер записи
        //=> РЕГ.Д/В.ЗАП [8195 .. 8197] 48b R/W : Дата/время записи
        // Затем запрашиваются соотв. параметры
        //=> РЕГ.Д/В.ЗАП [8195 .. 8197] 48b R/W : Дата/время записи
        //=> РЕГ.Vраб.арх.час [8199 .. 8200] 32b R/W : V рабочий, час.архив, объем за расчетный час
        //=> РЕГ.Vст.арх.час [8201 .. 8202] 32b R/W : V стандартный, час.архив, объем за расчетный час
        //=> РЕГ.Vврраб.арх.час [8203 .. 8204] 32b R/W : V времен. рабочий, час.архив
        //=> РЕГ.Vврст.арх.час [8205 .. 8206] 32b R/W : V времен. станд., час.архив
        //=> РЕГ.Суммарный Vраб.арх.час [8207 .. 8208] 32b R/W : Суммарный V рабочий,час.архив
        //=> РЕГ.Суммарный Vст.арх.час [8209 .. 8210] 32b R/W : Суммарный V станд.,час.архив
        //=> РЕГ.Kсж.арх.час [8211 .. 8212] 32b R/W : Kсж, час.архив
        //=> РЕГ.Pизбвр.арх.час [8213 .. 8214] 32b R/W : Pизбвр.арх.час, час.архив
        //=> РЕГ.Tвр.арх.час [8215 .. 8216] 32b R/W : Tвр.арх.час, час.архив
        //=> РЕГ.Перевода.арх.час [8217 .. 8218] 32b R/W : Kперевода, час.архив
        //=> РЕГ.КодаНС.арх.час [8219 .. 8220] 32b R/W : Код состояния за расчетный час, час.архив
        //=> РЕГ.Заходов.арх.час [8221] 16b R/W : Кол.заходов в функцию архивации, час.архив
        //=> РЕГ.Врем.Код1.арх.час [8222] 16b R/W : Время (сек) действия НС 1, час.архив
        //        ...             ...
        //=> РЕГ.Врем.Код15.арх.час [8236] 16b R/W : Время (сек) действия НС 15, час.архив
        //=> РЕГ.Флаги.арх.час [8237] 16b R/W : Флаги архива, час.архив

        #endregion
                
        #region РЕАЛИЗАЦИЯ ВИРТУАЛЬНЫХ МЕТОДОВ И НАСЛЕДУЕМЫХ ИНТЕРФЕЙСОВ
        
        /// <summary>
        /// Создает внутренние структуры данных, связывающие исполнителя со значениями в памяти прибора.
        /// </summary>
        /// <param name="ver"></param>
        /// <param name="swApp"></param>
        protected override void LoadVersion_2015(int ver, SoftwareApplicationEnum swApp)
        {
            // The password variable is made writable because m_DiapSettings below names it as the
            // password variable for writing that group.
            this.writeParamsPasswordVar.CanWrite = true;

            // One description per slot, with nulls for slots that have no text. The final slot is
            // chosen by the m_Applicable field, so it holds text only for the Developer
            // application and is null for every other one.
            m_ControlRegisterCodesImpl = new string[] { "вкл. ведение архива", null,  null, "вкл. избыточный датчик давления", "частотный выход 1: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям", null,  "частотный выход 2: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям", null, "Токовый выход: ВЫКЛ - по рабочим условиям, ВКЛ - по стандартным условиям", null, null, null,  "Вкл. ведение объема часового архива в м³",  "Вкл. частотный выход", "Вкл. токовый выход", null, null, null, null, null, null, null, null, null, null, null, "Выход на http", "вкл. bluetooth при старте", "вкл. GSM при старте", "вкл. тест csd", "вкл. тест gprs", m_Applicable == SoftwareApplicationEnum.Developer ? "(Р) вкл. Восстановление часов из архива" : null };

            // _TmpWArr stays null and is passed as null to AddCommonSettingsGroups.
            string[] _TmpWArr = null;
            ASlaveVariable varRecv;
            uint varAdr;
            // GroupsOfVariables must already exist, since every group built below is added to it.
            System.Diagnostics.Debug.Assert(GroupsOfVariables != null);

            GroupOfVariables _GrpRef = null;

            //<= РАБОЧИЕ РЕГИСТРЫ          
            varAdr = 0x00040000;
            // The segment argument is the upper 16 bits of the start address: 0x00040000 >> 16 =
            // 4.
            _GrpRef = new GroupOfVariables(SegmentCellType.Word, (ushort)(varAdr >> 16), "Текущие значения");

            // Each 32-bit float takes two 16-bit registers, which is why the address moves on by 2
            // per value. Variables given AutoUpdateOptions carry a short caption, such as "Qст,
            // м³/ч", and the AU_WithoutUserView mode.
            _GrpRef.AddVariable(varRecv = new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Расход стандартный", "м³/ч", "N3"));//30
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qст, м³/ч", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            _GrpRef.AddVariable(varRecv = new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Температура", "°С", "N2"));//31
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("T, °С", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            _GrpRef.AddVariable(varRecv = new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Давление абсолютное", "МПа", "N6"));//32
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pабс, МПа", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Частота", "Гц", "N2"));//33
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Напряжение датчика давления", "В"));//34
            _GrpRef.AddVariable(varRecv = new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Расход рабочий", "м³/ч", "N3"));//35
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qраб, м³/ч", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            _GrpRef.AddVariable(varRecv = new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Давление избыточное", "МПа", "N6"));//36
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pизб, МПа", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Коэффициент сжимаемости"));//37
            _GrpRef.AddVariable(varRecv = new SlaveVar_Float(varAdr += 2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Перепад на фильтре", "кПа", "N3"));//38
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pф, кПа", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            // Same layout as above: consecutive 32-bit floats, two registers each, in the
            // current-value segment.
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Макс процент ошибки между расходом по F и dPf", "%"));                                                                                                                //39
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Ошибка между расходом по F и dPf", "%"));                                                                                                                //40
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Диапазон"));                                                                                                                //41
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Процент периодов", "%"));  //42
            // The alarm code and the warnings that follow are unsigned 32-bit values shown as 8
            // hex digits (X8), matching their width.
            _GrpRef.AddVariable(varRecv = new SlaveVar_Integer(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_UInt32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Код НС", null, "X8"));//43
            varRecv.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС", AutoUpdateAppEnum.AU_WithoutUserView, null, 0);
            _GrpRef.AddVariable(new SlaveVar_Integer(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_UInt32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Предупреждения", null, "X8"));//45
            // The device date/time is kept in Var_DeviceDateTime, and the serial number after it
            // starts 4 registers further on, so the date/time block takes 4 registers.
            _GrpRef.AddVariable(Var_DeviceDateTime = new SlaveVar_DateTime(varAdr +=2, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время прибора"));//46
            // The 64-bit serial number uses the 64-bit byte order, also takes 4 registers and is
            // shown as 16 hex digits. The factory number after it is a plain 32-bit value.
            _GrpRef.AddVariable(new SlaveVar_Integer(varAdr +=4, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_UInt64Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder64, "Серийный номер", null, "X16"));//50
            _GrpRef.AddVariable(new SlaveVar_Integer(varAdr +=4, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_UInt32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Заводской номер"));//54
            _GrpRef.AddVariable(new SlaveVar_Float(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Температура (процессор)", "°С"));//56
            // The value AddVariable returns for the last current-value variable is kept in varAdr,
            // and varAdr is then passed by reference to AddCommonSettingsGroups.
            varAdr = _GrpRef.AddVariable(new SlaveVar_Integer(varAdr +=2, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_UInt32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Напряжения питания процессор", "мВ"));//58
            // Current values are readable but not writable through this group.
            _GrpRef.SetReadWriteAccess(true, false);
            GroupsOfVariables.Add(_GrpRef);

            //<= РЕГИСТРЫ НАСТРОЕК         
            AddCommonSettingsGroups(ref varAdr, ver, m_ControlRegisterCodesImpl, _TmpWArr);
            //<= РЕГИСТРЫ НАСТРОЕК            
            
            // DIAP SETTINGS
            varAdr = 0x00031800;
            // Range settings live in segment 3 (0x00031800 >> 16) starting at 0x1800, and the
            // group is kept in m_DiapSettings. The event-parameter codes 0x1800..0x180B in
            // GetParamNameByCode name twelve values in the same order as the twelve floats added
            // here.
            m_DiapSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)(varAdr >> 16), "Настройки диапазонов");
            // Unlike the current values, this group is both readable and writable, and writing it
            // goes through the password variable set on the next line.
            m_DiapSettings.SetReadWriteAccess(true, true);
            m_DiapSettings.PasswordVariableForWriteGroup = this.writeParamsPasswordVar;
            // Each AddVariable result is fed back in as the next address, so the twelve floats
            // follow one another without explicit offsets.
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Минимальный расход рабочий", "м³/ч"));//0
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Максимальный расход рабочий", "м³/ч"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Расход отсечки", "м³/ч"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Расход договорной", "м³/ч"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Договорной расход при отсечке", "м³/ч"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Минимальная температура", "°С"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Максимальная температура", "°С"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Договорная температура", "°С"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Минимальное давление", "МПа"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Максимальное давление", "МПа"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Договорное давление", "МПа"));
            varAdr = m_DiapSettings.AddVariable(new SlaveVar_Float(varAdr, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_Float32Type, GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_BytesOrder32, "Договорное барометрическое давление", "МПа"));
            // The range group is registered after the common settings groups, so it follows them
            // in GroupsOfVariables.
            GroupsOfVariables.Add(m_DiapSettings);
        }

        // Passes the device name as both base-constructor arguments and declares a single
        // supported firmware version.
        public Device_BP20_GFG()
            : base(C_DeviceName, C_DeviceName)
        {
            // The only firmware entry pairs the string "1.0" with 100, and m_UsedFWverIndex 0
            // selects that entry.
            this.mp_SupportedFWVersions = new System.Collections.Generic.KeyValuePair<string, int>[1] { new KeyValuePair<string, int>("1.0", 100) };
            this.m_UsedFWverIndex = 0;
            // The device type a GFG reports in its identity block.
            this.m_MyIdentityDeviceCode = 2;
        }

        // Archive types and channels are the same static arrays the Device_BP20Uni base exposes,
        // so both devices offer the same set.
        KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives { get { return GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_SupportedArchives; } }

        KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels { get { return GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_AvailableChannels; } }

        // Starts a sequence of archive reads. It builds a first-read task for the given archive
        // type, channel and date/time with no record number, keeps it in m_PrevArchTaskRef for
        // later BeginReadNextArchiveRecord calls, and queues it. The value returned is whatever
        // AddTransactionTask returns for the queued task.
        ulong IHasArchivesAndReports.BeginReadFirstArchiveRecord(ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT,
                                                                 TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, true, archType, channelNum, archRecDT, null, trBeginCallback, trDoneCallback, tag);
            // The standard begin and done reports are switched on only when the caller supplies no
            // callback of its own. For example, a null trDoneCallback with a given trBeginCallback
            // turns on the standard done report only.
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = trBeginCallback == null;
            m_PrevArchTaskRef.EnableStandartReport_TrDone = trDoneCallback == null;

            HighPriorityTask newTask = m_PrevArchTaskRef;
            return this.AddTransactionTask(newTask);
        }

        ulong IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber,
                                                                         TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return 0;
        }

        // Queues a follow-up read that reuses the archive type, channel, callbacks and report
        // flags of the task stored by BeginReadFirstArchiveRecord, which must have run first. Only
        // the date/time, the optional record number and the tag are new. m_PrevArchTaskRef is not
        // replaced, so every follow-up copies the first task rather than the one before it.
        ulong IHasArchivesAndReports.BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag)
        {
            HighPriorityTask newTask = new MyHPTask_ReadSingleArchRecord_Impl(this, false, this.m_PrevArchTaskRef.ArchRecordType,
                                                                              this.m_PrevArchTaskRef.ChannelNum, archRecDT, recNumber,
                                                                              this.m_PrevArchTaskRef.Callback_TransactionBegin,
                                                                              this.m_PrevArchTaskRef.Callback_TransactionDone,
                                                                              tag);
            // The report flags are copied so that a chain of reads reports the same way as its
            // first read.
            newTask.EnableStandartReport_TrBegin = this.m_PrevArchTaskRef.EnableStandartReport_TrBegin;
            newTask.EnableStandartReport_TrDone = this.m_PrevArchTaskRef.EnableStandartReport_TrDone;

            return this.AddTransactionTask(newTask);
        }
        
        // Reports

        bool IHasArchivesAndReports.HasReports { get { return true; } }

        // The report UI is the shared Form_Report_Universal, built around this device.
        Form IHasArchivesAndReports.CreateAndGetReportsMakerForm()
        {
            return new GALDELIX.Forms.Devices.Form_Report_Universal(this);
        }

        // The channel list ignores the report type and is the same base channel list used for
        // archives.
        KeyValuePair<uint, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType)
        {
            return GALDELIX.DataIO.SlaveDevices.BP20Uni.Device_BP20Uni.S_AvailableChannels;
        }

        IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer)
        {
            recordContainer = null;
            return null;
        }

        // Returns the device's Var_ContractHour variable.
        SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable()
        {
            return this.Var_ContractHour;
        }

        HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask, ArchiveTypeEnum _ArchRecordType, uint channelNum,
                                                                                                     DateTime _RequestedRecordDateTime,
                                                                                                     TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return null;
        }

        #endregion

        #region Вложенные классы : специализации HighPriorityTask

        /// <summary>
        /// Класс специализации HighPriorityTask для работы конвертера GFG BP-20.
        /// </summary>
        internal class MyHPTask_ReadSingleArchRecord_Impl : HPTask_ReadSingleArchRecord_Generic
        {
            /// <summary>
            /// Limit for consecutive NoAnswer results in ProcessAnswer, also returned as
            /// MaxTransactionsCount. With a value of 2, the second failed attempt in a row ends the
            /// task.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 2;
            /// <summary>
            /// Request registers written at step 0: the channel/type word, the record number, and
            /// the date/time only when no record number is given.
            /// </summary>
            private GroupOfVariables m_PreRequestDataGrp;
            /// <summary>
            /// Date/time read back with the record. Its value becomes ReadedRecordDateTime whenever
            /// the record is not identified by number.
            /// </summary>
            private SlaveVar_DateTime m_RecordDTVar;
            /// <summary>
            /// Created only for Interval_ByRecNum and null for every other archive type, which
            /// ProcessAnswer checks before using it.
            /// </summary>
            private SlaveVar_Integer m_RecordNumberVar;

            /// <summary>
            /// Public volume format string and its matching digit count, both three decimals.
            /// </summary>
            public readonly string VolumePrecisionStr = "N3";
            public readonly int VolumePrecisionN = 3;

            /// <summary>
            /// The volume variables are kept as fields so that ProcessAnswer can change their unit
            /// after a daily record has been read.
            /// </summary>
            public SlaveVar_Integer Vw;
            public SlaveVar_Integer Vwrest;
            public SlaveVar_Integer Vwsum;
            public SlaveVar_Integer Vs;
            public SlaveVar_Integer Vsrest;
            public SlaveVar_Integer Vssum;
            /// <summary>
            /// Public references to selected record values. AlarmDuration_SecOrM is the 15th
            /// alarm-duration register, in seconds for hourly records and in minutes otherwise.
            /// </summary>
            public SlaveVar_Float T_C;
            public SlaveVar_Float P_MPa;
            public SlaveVar_Integer AlarmCode;
            public SlaveVar_Integer AlarmDuration_SecOrM;

            /// <summary>
            /// The archive-flags register is the last field of the record. Its upper four bits
            /// decide the volume unit of daily records.
            /// </summary>
            public SlaveVar_Integer ArchiveFlags;

            /// <summary>
            /// Builds the request group and the record group for one archive read, following the
            /// register list at the top of the class (0x2000 = 8192, 0x2007 = 8199). The record
            /// group is stored in SingleRecGroupOfVariables, which WriteCommandToSndBuf reads at
            /// step 1.
            /// </summary>
            public MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3 src, bool isFirstRead, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, uint? recNumber,
                                                      TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
                : base(src, isFirstRead, null, _ArchRecordType, channelNum, _RequestedRecordDateTime, recNumber, trBeginCallback, trDoneCallback, tag)
            {
                // Limits the task's lifetime to 15 seconds, the same value the event task uses.
                this.TaskMaxTimeToLife_Sec = 15;
                // Alarm durations are in seconds for hourly records and in minutes for every other
                // archive type.
                string errVMeasUnit = (_ArchRecordType == ArchiveTypeEnum.Hour) ? "сек" : "мин";

                m_PreRequestDataGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)0x3, 1);
                // Channel number and archive type share one big-endian 32-bit value at 0x2000,
                // shown as 8 hex digits. WriteCommandToSndBuf fills it as type | channel << 16.
                SlaveVar_Integer reqChannelType = new SlaveVar_Integer(0x00002000, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер канала и тип архива", null, "X8");
                SlaveVar_Integer reqRecNum = new SlaveVar_Integer(0x00002002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи");
                SlaveVar_DateTime reqRecDT = new SlaveVar_DateTime(0x00002003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время запр. записи");
                m_PreRequestDataGrp.AddVariables(reqChannelType, reqRecNum);
                // With a record number, the request group ends after the number register and no
                // date/time is sent. Without one, the date/time at 0x2003 is appended and written
                // as well.
                if (!recNumber.HasValue)
                {
                    m_PreRequestDataGrp.AddVariable(reqRecDT);
                }
                m_PreRequestDataGrp.SetReadWriteAccess(true, true);

                // The record group reads 0x2003 again, the register that holds the requested
                // date/time, because the record's date/time comes back in those same registers.
                SingleRecGroupOfVariables = new GroupOfVariables(SegmentCellType.Word, (ushort)0x3, 2);
                m_RecordDTVar = new SlaveVar_DateTime(0x00002003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи");
                // Only record-number reads add the number register at 0x2002 ahead of the
                // date/time, so only these reads can set ReadedRecordNumber.
                if (_ArchRecordType == ArchiveTypeEnum.Interval_ByRecNum)
                {
                    m_RecordNumberVar = new SlaveVar_Integer(0x00002002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи");
                    SingleRecGroupOfVariables.AddVariables(m_RecordNumberVar);
                }
                SingleRecGroupOfVariables.AddVariables(m_RecordDTVar);

                // Hourly volumes are labelled in litres and all other types in cubic metres. For
                // daily records ProcessAnswer may relabel them once the flags have been read.
                string VMeasUnit = (_ArchRecordType == ArchiveTypeEnum.Hour) ? "л" : "м³";
                // Record values start at 0x2007 (8199). Each AddVariable result is used as the
                // next address, so the fields follow in register order.
                uint curVarOrder = 0x00002007;
                {
                    // The working and standard volumes come first, then the restored ones, then
                    // the summed totals, which are labelled м³ whatever the archive type. All are
                    // unsigned 32-bit values in the class-wide byte order.
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.Vw = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Объем рабочий", VMeasUnit));//РегистрЗначения.адресJ22
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.Vs = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Объем стандартный", VMeasUnit));//РегистрЗначения.адресJ24
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.Vwrest = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Объем восстановленный рабочий", VMeasUnit));//РегистрЗначения.адресJ26
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.Vsrest = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Объем восстановленный стандартный", VMeasUnit));//РегистрЗначения.адресJ28
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.Vwsum = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Объем суммарный рабочий", "м³"));//РегистрЗначения.адресJ30
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.Vssum = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Объем суммарный стандартный", "м³"));//РегистрЗначения.адресJ32
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Float(curVarOrder, S_Float32Type, S_BytesOrder32, "Коэффициент сжимаемости"));//РегистрЗначения.адресJ34
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.P_MPa = new SlaveVar_Float(curVarOrder, S_Float32Type, S_BytesOrder32, "Давление", "МПа"));//РегистрЗначения.адресJ36
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.T_C = new SlaveVar_Float(curVarOrder, S_Float32Type, S_BytesOrder32, "Температура", "°C"));//РегистрЗначения.адресJ38
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Float(curVarOrder, S_Float32Type, S_BytesOrder32, "Коэффициент перевода"));//РегистрЗначения.адресJ40
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.AlarmCode = new SlaveVar_Integer(curVarOrder, S_UInt32Type, S_BytesOrder32, "Код НС", null, "X8"));//РегистрЗначения.адресJ42
                    // A 16-bit count comes before the fifteen alarm-duration registers.
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarOrder, S_UInt16Type, S_BytesOrder16, "Количество заходов в функцию архивирования"));
                    // This loop adds the durations for alarms 1..14; alarm 15 is added separately
                    // below so a reference to it can be kept.
                    for (int i = 1; i < 15; i++)
                    {
                        // Each duration is one 16-bit register named after its alarm number, so i
                        // = 3 gives "Время в НС 3".
                        curVarOrder = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarOrder, S_UInt16Type, S_BytesOrder16, "Время в НС " + i, errVMeasUnit, null));//РегистрЗначения.адрес+2
                    }
                    curVarOrder = SingleRecGroupOfVariables.AddVariable(this.AlarmDuration_SecOrM = new SlaveVar_Integer(curVarOrder, S_UInt16Type, S_BytesOrder16, "Время в НС 15", errVMeasUnit, null));
                    // The flags register is the last field, so the address after it is not kept.
                    SingleRecGroupOfVariables.AddVariable(this.ArchiveFlags = new SlaveVar_Integer(curVarOrder, S_UInt16Type, S_BytesOrder16, "Флаги архива", null, null));
                }
            }

            /// <summary>
            /// Reports m_MaxRetriesHPTr, which is 2, as the task's MaxTransactionsCount. This
            /// matches its two transaction steps.
            /// </summary>
            internal override int? MaxTransactionsCount { get { return m_MaxRetriesHPTr; } }

            #region Члены ASlaveFSMTask

            /// <summary>
            /// Builds the outgoing frame for the current step: step 0 writes the request registers
            /// and step 1 reads the record block. Returns the frame length, or 0 when the builder
            /// failed or the step is neither 0 nor 1. Marks the device busy until ProcessAnswer
            /// ends the task.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                System.Diagnostics.Debug.Assert(sndBuf != null);

                // Busy is set on every send and cleared only when ProcessAnswer moves the step to
                // a negative number.
                TaskSource.m_DeviceBusy = true;
                trDescr = null;
                // The default answer timeout comes from the device's IO timings. The builders may
                // adjust it through ref, and step 1 overrides it afterwards.
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                int writedBytesCount = 0;
                _FirstAnswerBlockSize = 0;


                // A negative step number is treated as step 0.
                if (trNumber < 0) trNumber = 0;
                bool trResult = false;
                if (trNumber == 0)
                {
                    //Записываем тип и номер канала, номер и время(если используется) требуемой записи. В BP-20 дата и время записи указывается в блоке данных запроса и в заголовке ответа(в arch.-storege.).
                    UInt32 req_chTypeAsUInt32 = 0x00000001; //For Hour                    
                    // Archive type codes are Hour 1, Day 2, Month 3 and Interval_ByRecNum 4. Any
                    // other type keeps the initial value 1.
                    switch (this.ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour: req_chTypeAsUInt32 = 0x00000001; break;
                        case ArchiveTypeEnum.Day: req_chTypeAsUInt32 = 0x00000002; break;
                        case ArchiveTypeEnum.Month: req_chTypeAsUInt32 = 0x00000003; break;
                        case ArchiveTypeEnum.Interval_ByRecNum: req_chTypeAsUInt32 = 0x00000004; break;
                    }
                    // The channel goes into the upper 16 bits. For example, channel 2 with a daily
                    // archive gives 0x00000002 | 0x00020000 = 0x00020002.
                    req_chTypeAsUInt32 |= (ChannelNum << 16);

                    if (RequestedRecordNumber.HasValue)
                    {
                        // The values match the group's two variables in order. The record number
                        // is cast to 16 bits, so 70000 would be sent as 70000 - 65536 = 4464.
                        writedBytesCount = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { req_chTypeAsUInt32, (ushort)RequestedRecordNumber.Value }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и номера запрашиваемой записи ({2})...", ChannelNum, this.ArchRecordType, RequestedRecordNumber.Value);
                    }
                    else
                    {
                        // Without a record number, 0 is written to the number register and the
                        // requested date/time fills the third variable.
                        writedBytesCount = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { req_chTypeAsUInt32, (ushort)0, this.RequestedRecordDateTime}, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и даты/времени запрашиваемой записи ({2})...", ChannelNum, this.ArchRecordType, this.RequestedRecordDateTime);
                    }
                    // A frame of zero bytes counts as a failed build.
                    trResult = (writedBytesCount != 0);
                }
                else if (trNumber == 1)
                {
                    // Builds a read request for the whole record group. The builder reports
                    // success itself and fills writedBytesCount by reference.
                    trResult = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref writedBytesCount, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, SingleRecGroupOfVariables);
                    trDescr = "Чтение данных архива...";
                    // The wait is set after the builder has run, so 1000 ms replaces whatever the
                    // builder stored there.
                    _MaxWaitAnswer_MS = 1000;
                }

                if (!trResult) return 0;

                return (int)writedBytesCount;
            }

            /// <summary>
            /// Loads the answer into the group used at the current step, then advances the step. A
            /// successful step 0 moves to step 1, and a successful step 1 sets -1 to finish.
            /// Failures raise m_retryCnt and can end the task, while an unchanged step makes the
            /// same request go out again.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult trResult = TransactionResult.Undefined;
                if (receivedBytes == 0) trResult = TransactionResult.NoAnswer;

                switch (newTrNumber)
                {
                    case 0:
                        // The write answer is checked through the same loader, with the request
                        // group as target and the sent frame passed alongside.
                        trResult = TaskSource.LoadDataFromBuf_TSAFE(m_PreRequestDataGrp, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1:
                        // Loads the record values. Units and the read-back number or date/time are
                        // set only after a Done result.
                        trResult = TaskSource.LoadDataFromBuf_TSAFE(SingleRecGroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (trResult == TransactionResult.Done)
                        {
                            // Units are corrected only for daily records whose flags were loaded.
                            // If any of the top four flag bits is set, for example 0x1000, the
                            // volumes become м³; otherwise they become litres.
                            if (ArchiveFlags != null)
                            {
                                if (ArchiveFlags.IsLoaded && (ArchRecordType == ArchiveTypeEnum.Day))
                                {
                                    string VMeasUnit = ((ArchiveFlags.GetAsInt32 & 0xF000) != 0) ? "м³" : "л";
                                    // All six volume variables get the same unit, including the
                                    // summed ones that were created as м³.
                                    Vw.MeasUnitStr = VMeasUnit;
                                    Vwrest.MeasUnitStr = VMeasUnit;
                                    Vwsum.MeasUnitStr = VMeasUnit;
                                    Vs.MeasUnitStr = VMeasUnit;
                                    Vsrest.MeasUnitStr = VMeasUnit;
                                    Vssum.MeasUnitStr = VMeasUnit;
                                }
                            }
                            // The record number is read back only for Interval_ByRecNum, the one
                            // type that creates m_RecordNumberVar; the others give the date/time.
                            if (RequestedRecordNumber.HasValue && m_RecordNumberVar != null)
                            {
                                // The raw value of the number register is cast to uint.
                                ReadedRecordNumber = (uint)m_RecordNumberVar.GetAsUInt64_Raw;
                            }
                            else
                            {
                                // In every other case the record's date/time, as read back from
                                // 0x2003, is reported.
                                ReadedRecordDateTime = m_RecordDTVar.VariableValue;
                            }
                        }
                        break;
                }

                if (trResult == TransactionResult.Done)
                {
                    // A successful step resets the retry count, so each step gets its own retries.
                    m_retryCnt = 0;
                    if (newTrNumber == 1) newTrNumber = -1;
                    else newTrNumber = newTrNumber + 1;
                }
                else if (trResult != TransactionResult.Undefined)
                {
                    // Every failure other than Undefined is counted. Only NoAnswer at a count of
                    // 2, or a ProtocolException at a count above 1, ends the task; other failures
                    // keep the step. For example, two NoAnswer results in a row give a count of 2
                    // and stop the task.
                    m_retryCnt++;
                    if (((trResult == TransactionResult.NoAnswer) && (m_retryCnt >= m_MaxRetriesHPTr)) ||
                        ((trResult == TransactionResult.ProtocolException) && (m_retryCnt > 1))
                       )
                    {
                        newTrNumber = -1;
                    }
                }
                if (newTrNumber < 0)
                {
                    // The busy flag set in WriteCommandToSndBuf is cleared only here, whether the
                    // task ended by success or by running out of retries.
                    TaskSource.m_DeviceBusy = false;
                };
                return trResult;
            }

            #endregion
        }

        /// <summary>
        /// Класс специализации HighPriorityTask для работы конвертера BP-20.
        /// Задача запроса одной записи журнала из прибора.
        /// </summary>
        internal class MyHPTask_ReadSingleEventRecord_Impl : HighPriorityTask
        {
            /// <summary>
            /// Consecutive NoAnswer results allowed before the task gives up: the third one in a
            /// row ends it.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 3;
            /// <summary>
            /// True for the task built by the month constructor, which starts at step 0. Tasks
            /// built from a previous task start at step 2.
            /// </summary>
            public readonly bool IsFirstRecord;
            /// <summary>
            /// The month selected in the device before its events are counted and read.
            /// </summary>
            public readonly int m_MonthNum;
            /// <summary>
            /// The month's event count, read at step 1 and copied into every following task.
            /// </summary>
            public uint m_RecsQuantityInMonth;
            /// <summary>
            /// The index written at step 2. It is 1 for the first task and the previous index plus
            /// one for following tasks whose count was loaded.
            /// </summary>
            public uint m_ToReadRecNumInMonth = 1;

            /// <summary>
            /// These variable objects are shared with the tasks that follow, so their loaded values
            /// stay visible to those tasks.
            /// </summary>
            public SlaveVar_Integer m_RecsQuantityInMonthVar;
            public SlaveVar_Integer m_MonthOfRequestingRecordVar;
            public SlaveVar_Integer m_IndexOfRequestingRecordVar;

            /// <summary>
            /// The group read at step 3: index, event code, date/time, parameter code and five
            /// 16-bit data registers.
            /// </summary>
            private GroupOfVariables m_ReadedEventRecord;
            private SlaveVar_DateTime m_RER_RecordDateTimeVar;
            private SlaveVar_Integer m_RER_EventCodeVar;
            private SlaveVar_Integer m_RER_ParamCodeVar;
            private SlaveVar_Integer m_RER_ParamData1Var;
            private SlaveVar_Integer m_RER_ParamData2Var;
            private SlaveVar_Integer m_RER_ParamData3Var;
            private SlaveVar_Integer m_RER_ParamData4Var;
            private SlaveVar_Integer m_RER_ParamData5Var;
            /// <summary>
            /// Bytes of the five data registers, built after a successful step 3. It stays null
            /// until then, which makes RER_ParamValue null.
            /// </summary>
            private byte[] m_EventParamValueData;

            // выдача свойств прочитанного события в запрашивающий отправитель для просмотра пользователем
            public uint? RER_IndexOfRecord { get { return this.m_IndexOfRequestingRecordVar.IsLoaded ? new uint?((uint)this.m_IndexOfRequestingRecordVar.GetAsInt64) : null; } }
            /// <summary>
            /// The record's date/time, or null while the record group has not been loaded.
            /// </summary>
            public DateTime? RER_RecordDateTime { get { return this.m_RER_RecordDateTimeVar.IsLoaded ? new DateTime?(this.m_RER_RecordDateTimeVar.VariableValue) : null; } }
            // Оформил как свойство,так как использую SlaveVar_Integer.GetAsInt32, которое может возбудить исключение AccessException.
            public string RER_EventString
            {
                get
                {
                    // Null until the event code is loaded; after that, the code is turned into
                    // text by GetEventStrByCode.
                    return this.m_RER_EventCodeVar.IsLoaded ? GetEventStrByCode(m_RER_EventCodeVar.GetAsInt32) : null;
                }
            }
            // Оформил как свойство,так как использую SlaveVar_Integer.GetAsInt32, которое может возбудить исключение AccessException.
            public string RER_ParamName
            {
                get
                {
                    return this.m_RER_ParamCodeVar.IsLoaded ? GetParamNameByCode(m_RER_EventCodeVar.GetAsInt32, m_RER_ParamCodeVar.GetAsInt32) : null;
                }
            }
            // Оформил как свойство,так как использую SlaveVar_Integer.GetAsXXX, которое может возбудить исключение AccessException.
            public string RER_ParamValue
            {
                get
                {
                    // The value text is built from the raw data bytes together with the event and
                    // parameter codes.
                    if (this.m_EventParamValueData != null)
                    { return GetParamValueByTypeFromRAWData(m_RER_EventCodeVar.GetAsInt32, m_RER_ParamCodeVar.GetAsInt32, m_EventParamValueData); }
                    return null;
                }
            }

            /// <summary>
            /// Формирует строку - название события по его коду для данного прибора.
            /// </summary>
            /// <param name="eventCode"></param>
            /// <returns></returns>
            private static string GetEventStrByCode(int eventCode)
            {
                // Codes 1..7 have names. Any other code, including 0, gives the unknown-event text
                // with the number appended, so the result is never null.
                string eventStr = null;
                switch (eventCode)
                {
                    case 1: eventStr = "Очистка архива событий"; break;
                    case 2: eventStr = "Служебное событие"; break;
                    case 3: eventStr = "Включение питания"; break;
                    case 4: eventStr = "Изменение настроек"; break;
                    case 5: eventStr = "Сброс настроек"; break;
                    case 6: eventStr = "Обновление ПО"; break;
                    case 7: eventStr = "Очистка архива данных"; break;
                    default: eventStr = "Неизвестное событие. Код " + eventCode; break;
                }
                return eventStr;
            }
            /// <summary>
            /// Формирует строку - название параметра по коду для данного прибора.
            /// </summary>
            /// <param name="eventCode"></param>
            /// <param name="paramCode"></param>
            /// <returns></returns>
            private static string GetParamNameByCode(int eventCode, int paramCode)
            {
                // Parameter code 0 stands for no parameter and returns null before any lookup.
                string paramName = null;
                if (paramCode == 0) return null;
                // For event 3 the parameter is a reset cause given as a single bit from 0x0001 to
                // 0x0040. Any other value, such as 0x0003, gets the unknown-cause text with the
                // decimal code, here 3.
                if (eventCode == 3)
                {
                    switch (paramCode)
                    {
                        case 0x0001: paramName = "Включение питания"; break;
                        case 0x0002: paramName = "Сбой питания 3,3В"; break;
                        case 0x0004: paramName = "Сбой питания 1,8В"; break;
                        case 0x0008: paramName = "Внешний сброс"; break;
                        case 0x0010: paramName = "Сброс от WDT"; break;
                        case 0x0020: paramName = "Сброс ядра"; break;
                        case 0x0040: paramName = "Программный сброс"; break;
                        default: paramName = "Неизвестная причина сброса №" + paramCode; break;
                    }
                    return paramName;
                }
                // The unknown-parameter text is set first, so any code missing from the switch
                // keeps it. For example, 0x1100 gives that text with 4352.
                paramName = "Неизвестный параметр: код " + paramCode;
                switch (paramCode)
                {
                    // Codes 0x1001..0x102B name general settings: clock, contract hour and day,
                    // addresses, display timing, frequency and current outputs, network and link
                    // options.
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

                    // Range-setting codes 0x1800..0x180B, followed by 0x182C for the factory
                    // number.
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

                    // 0x3000 is the compressibility calculation method, and 0x3001..0x3040 are the
                    // 64 gas-composition entries.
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
            /// Формирует строку - параметр ввиде строки.
            /// </summary>
            /// <param name="paramCode"></param>
            /// <param name="eventCode"></param>
            /// <param name="rawData"></param>
            /// <returns></returns>
            private static string GetParamValueByTypeFromRAWData(int eventCode, int paramCode, byte[] rawData)
            {
                // The result stays null for a non-date parameter with code 0.
                string paramValueInString = null;
                // The date branch covers every parameter of event 3 as well as code 0x1001 under
                // any event.
                if (eventCode == 3 || 0x1001 == paramCode)
                {
                    // Event 3 values and the device's date/time (0x1001) are shown as a date/time
                    // built from raw bytes: day from byte 7, month from byte 6, year from byte
                    // 5 * 256 + byte 4, then hours, minutes and seconds from bytes 3, 2 and 1.
                    paramValueInString = string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", rawData[7], rawData[6], (((int)rawData[5]) << 8) | (int)rawData[4], rawData[3], rawData[2], rawData[1]);
                }
                else
                {
                    Convert8BytesBlock cnvrtr = new Convert8BytesBlock();//Обеспечивает чтение 64-битных значений (в том числе и 32-битных) не изменяя последовательности чтения байт.
                    // Only the first 8 bytes of rawData are loaded into the converter.
                    cnvrtr.LoadBytes_8(rawData, 0);
                    // Float codes are frequency-output settings 0x100B..0x101A, current-output
                    // settings 0x1025..0x102A, ranges 0x1800..0x180B and gas composition
                    // 0x3001..0x3040. Because && binds tighter than ||, each pair of bounds forms
                    // one range.
                    if ((0x100B <= paramCode) && (paramCode <= 0x101A) ||
                        (0x1025 <= paramCode) && (paramCode <= 0x102A) ||
                        (0x1800 <= paramCode) && (paramCode <= 0x180B) ||
                        (0x3001 <= paramCode) && (paramCode <= 0x3040)
                       )
                    {
                        paramValueInString = cnvrtr.Float0.ToString();
                    }
                    else if (paramCode != 0)
                    {
                        // Any other nonzero code, for example 0x1002, is shown as the first 32-bit
                        // word.
                        paramValueInString = cnvrtr.DWord0.ToString();
                    }
                }
                return paramValueInString;
            }
            /// <summary>
            /// Builds the first task for a month. It creates the month, count and index variables
            /// and the record group that later tasks reuse.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(Device_BP20_GFG src, int _MonthNum, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
                : base(src, null, trBeginCallback, trDoneCallback)
            {
                this.IsFirstRecord = true;
                this.TaskMaxTimeToLife_Sec = 15;
                this.m_MonthNum = _MonthNum;

                // The month, count and index registers are at 0x32200..0x32202. The index is 32
                // bits wide; the other two are 16 bits.
                m_MonthOfRequestingRecordVar = new SlaveVar_Integer(0x00032200, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер месяца");
                m_RecsQuantityInMonthVar = new SlaveVar_Integer(0x00032201, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Кол-во событий в месяце");
                m_IndexOfRequestingRecordVar = new SlaveVar_Integer(0x00032202, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер события в месяце");
                m_MonthOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                m_RecsQuantityInMonthVar.CellStoreType = SegmentCellType.Word;
                m_IndexOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                // The month and the index can be written; the count can only be read.
                m_MonthOfRequestingRecordVar.SetReadWriteAccess(true, true);
                m_RecsQuantityInMonthVar.SetReadWriteAccess(true, false);
                m_IndexOfRequestingRecordVar.SetReadWriteAccess(true, true);

                // The record group is readable and writable and is filled only at step 3.
                m_ReadedEventRecord = new GroupOfVariables(SegmentCellType.Word, (ushort)0x3, 2);
                m_ReadedEventRecord.SetReadWriteAccess(true, true);
                // The index variable is also part of the record group, so reading at step 3
                // refreshes the index that the next task builds on.
                m_ReadedEventRecord.AddVariable(m_IndexOfRequestingRecordVar);
                m_ReadedEventRecord.AddVariable(m_RER_EventCodeVar = new SlaveVar_Integer(0x00002204, S_UInt16Type, S_BytesOrder16, "Код события"));
                m_ReadedEventRecord.AddVariable(m_RER_RecordDateTimeVar = new SlaveVar_DateTime(0x00002205, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamCodeVar = new SlaveVar_Integer(0x00002209, S_UInt16Type, S_BytesOrder16, "Код параметра"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData1Var = new SlaveVar_Integer(0x0000220a, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData2Var = new SlaveVar_Integer(0x0000220b, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData3Var = new SlaveVar_Integer(0x0000220c, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData4Var = new SlaveVar_Integer(0x0000220d, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData5Var = new SlaveVar_Integer(0x0000220e, S_UInt16Type, S_BytesOrder16, "Данные"));
            }
            /// <summary>
            /// Builds the task for the next event of the same month. It takes the month, the count
            /// and every variable object from the previous task, so the values that task loaded
            /// stay visible here.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(MyHPTask_ReadSingleEventRecord_Impl prevTask)
                : base(prevTask.TaskSource, null, prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone)
            {
                this.IsFirstRecord = false;
                this.TaskMaxTimeToLife_Sec = 15;
                this.m_MonthNum = prevTask.m_MonthNum;
                this.m_RecsQuantityInMonth = prevTask.m_RecsQuantityInMonth;
                this.m_MonthOfRequestingRecordVar = prevTask.m_MonthOfRequestingRecordVar;
                this.m_RecsQuantityInMonthVar = prevTask.m_RecsQuantityInMonthVar;

                //!!!!!Используется значение, действительное только после успешного запроса в первой Transaction (поэтому в WriteCommandToSndBuf для 2 и 4 шагов выполнения CallerObject IsFirstRecord возвращает false - чтобы была выполнена Transaction запроса количества записей в месяце):
                this.m_IndexOfRequestingRecordVar = prevTask.m_IndexOfRequestingRecordVar;
                // When the count was loaded, the next index is the previous index plus one; an
                // index of 4 read at step 3 gives 5. Otherwise it stays 1.
                if (this.m_RecsQuantityInMonthVar.IsLoaded) { this.m_ToReadRecNumInMonth = (uint)m_IndexOfRequestingRecordVar.GetAsInt64; this.m_ToReadRecNumInMonth++; }

                this.m_ReadedEventRecord = prevTask.m_ReadedEventRecord;
                this.m_RER_EventCodeVar = prevTask.m_RER_EventCodeVar;
                this.m_RER_RecordDateTimeVar = prevTask.m_RER_RecordDateTimeVar;
                this.m_RER_ParamCodeVar = prevTask.m_RER_ParamCodeVar;
                this.m_RER_ParamData1Var = prevTask.m_RER_ParamData1Var;
                this.m_RER_ParamData2Var = prevTask.m_RER_ParamData2Var;
                this.m_RER_ParamData3Var = prevTask.m_RER_ParamData3Var;
                this.m_RER_ParamData4Var = prevTask.m_RER_ParamData4Var;
                this.m_RER_ParamData5Var = prevTask.m_RER_ParamData5Var;
            }

            #region Члены ASlaveFSMTask
            /// <summary>
            /// Four steps: write the month, read the count, write the index, read the record.
            /// </summary>
            internal override int? MaxTransactionsCount { get { return 4; } }

            /// <summary>
            /// Builds the frame for the current step. Following tasks jump from step 0 to step 2
            /// and skip the month write and the count read.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                trDescr = null;
                System.Diagnostics.Debug.Assert(sndBuf != null);
                int writedBytesCount = 0;
                _FirstAnswerBlockSize = 0;

                if (trNumber < 0) trNumber = 0;
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                bool transactionResult = false;

                // ProcessAnswer applies the same shift, so each answer is matched to the request
                // that was actually sent.
                if ((trNumber == 0) && (!this.IsFirstRecord)) { trNumber += 2; }
                switch (trNumber)
                {
                    case 0:
                        // The month is written as a 16-bit value.
                        writedBytesCount = TaskSource.MakeADU_WriteVariable(this.m_MonthOfRequestingRecordVar, (ushort)m_MonthNum, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        transactionResult = writedBytesCount > 0;
                        trDescr = "Запись номера месяца...";
                        break;
                    case 1:
                        transactionResult = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref writedBytesCount, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, this.m_RecsQuantityInMonthVar);
                        trDescr = "Чтение кол-ва записей в месяце...";
                        break;
                    case 2:
                        // Writes the index for this task; the device answers with the record at
                        // that index at step 3.
                        writedBytesCount = TaskSource.MakeADU_WriteVariable(this.m_IndexOfRequestingRecordVar, this.m_ToReadRecNumInMonth, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        transactionResult = writedBytesCount > 0;
                        trDescr = "Запись номера события (" + m_ToReadRecNumInMonth + ") за месяц...";
                        break;
                    case 3:
                        transactionResult = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref writedBytesCount, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_ReadedEventRecord);
                        trDescr = "Запрос сведений...";
                        break;
                }

                // Returns 0 when the frame could not be built or the step lies outside 0..3.
                if (!transactionResult) return 0;

                return (int)writedBytesCount;
            }

            /// <summary>
            /// Loads the answer for the current step. On success, step 1 stores the month's event
            /// count and step 3 unpacks the data registers into m_EventParamValueData.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult trResult = TransactionResult.Undefined;
                if (receivedBytes == 0) trResult = TransactionResult.NoAnswer;
                // Same step shift as in WriteCommandToSndBuf. The shifted value is written back
                // through newTrNumber, so the next step follows on from 2.
                if ((newTrNumber == 0) && (!this.IsFirstRecord)) { newTrNumber += 2; }
                switch (newTrNumber)
                {
                    case 0:
                        trResult = TaskSource.LoadDataFromBuf_TSAFE(m_MonthOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1:
                        trResult = TaskSource.LoadDataFromBuf_TSAFE(m_RecsQuantityInMonthVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (trResult == TransactionResult.Done)
                        {
                            // The count is kept as a plain number so that following tasks get it
                            // without reading it again.
                            m_RecsQuantityInMonth = (uint)this.m_RecsQuantityInMonthVar.GetAsInt64;
                        }
                        break;
                    case 2:
                        trResult = TaskSource.LoadDataFromBuf_TSAFE(m_IndexOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 3:
                        trResult = TaskSource.LoadDataFromBuf_TSAFE(m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (trResult == TransactionResult.Done)
                        {
                            // Two bytes per register, low byte first: 0x1234 in 0x220a gives byte
                            // 0 = 0x34 and byte 1 = 0x12.
                            m_EventParamValueData = new byte[5 * 4];
                            //Значения из регистров 0x220a..0x220e последовательно из младших 8 битов в массив, т.е.[0x220a_LoByte == m_EventParamValueData[0] ... 0x220e_HiByte == m_EventParamValueData[9]].
                            m_EventParamValueData[0] = (byte)(this.m_RER_ParamData1Var.GetAsInt32 & 0xFF); m_EventParamValueData[1] = (byte)((this.m_RER_ParamData1Var.GetAsInt32 >> 8) & 0xFF);
                            m_EventParamValueData[2] = (byte)(this.m_RER_ParamData2Var.GetAsInt32 & 0xFF); m_EventParamValueData[3] = (byte)((this.m_RER_ParamData2Var.GetAsInt32 >> 8) & 0xFF);
                            m_EventParamValueData[4] = (byte)(this.m_RER_ParamData3Var.GetAsInt32 & 0xFF); m_EventParamValueData[5] = (byte)((this.m_RER_ParamData3Var.GetAsInt32 >> 8) & 0xFF);
                            m_EventParamValueData[6] = (byte)(this.m_RER_ParamData4Var.GetAsInt32 & 0xFF); m_EventParamValueData[7] = (byte)((this.m_RER_ParamData4Var.GetAsInt32 >> 8) & 0xFF);
                            m_EventParamValueData[8] = (byte)(this.m_RER_ParamData5Var.GetAsInt32 & 0xFF); m_EventParamValueData[9] = (byte)((this.m_RER_ParamData5Var.GetAsInt32 >> 8) & 0xFF);
                        }
                        break;
                }

                if (trResult == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    // A successful step 3 ends the task; any earlier step moves on by one.
                    if (newTrNumber == 3) { newTrNumber = -1; }
                    else { newTrNumber = newTrNumber + 1; }
                }
                else if (trResult != TransactionResult.Undefined)
                {
                    // Failures are counted as in the archive task, except that NoAnswer ends the
                    // task only at the third in a row. A ProtocolException at a count above 1
                    // still ends it.
                    m_retryCnt++;
                    if (((trResult == TransactionResult.NoAnswer) && (m_retryCnt >= m_MaxRetriesHPTr)) ||
                        ((trResult == TransactionResult.ProtocolException) && (m_retryCnt > 1))
                       )
                    {
                        newTrNumber = -1;
                    }
                }

                return trResult;
            }
            #endregion /Члены ASlaveFSMTask
        }

        #endregion

    }
}
