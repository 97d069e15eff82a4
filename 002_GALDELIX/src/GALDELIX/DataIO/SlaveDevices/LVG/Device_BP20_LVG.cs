/*
 * Defines a device that reports level, pressure, temperature and mass readings, built on the
 * BP20Uni base. The constructor registers two firmware versions, and LoadVersion_2015 rebuilds the
 * register map at fixed word addresses: read-only current values and pressure sensor data,
 * password-protected range and alarm settings, and test output parameters. Archive records are
 * read by queued high-priority tasks in two transactions: first a request naming channel, archive
 * type and either a record number or a date is written, then the record block is read back.
 * BeginReadNextArchiveRecord copies its settings from the task made by
 * BeginReadFirstArchiveRecord. A second task type reads the event log in four transactions; a
 * follow-on event task shares the previous task's variables and skips the month setup. Both task
 * types count retries, end by setting the transaction number to -1, and the event task also turns
 * codes and raw data words into display text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GALDELIX.DataIO.SlaveDevices.BP20Uni;

namespace GALDELIX.DataIO.SlaveDevices.LVG
{
    /// <summary>
    /// Ties the class to the LVG device group under C_DeviceName, lists the two load/save value
    /// forms it offers, and sets the feature flags for a device info report and automatic firmware
    /// version detection; the first argument is null.
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_LVG, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) }, FeaturesFlagsEnum.HasDeviceInfoReport | FeaturesFlagsEnum.AutoIdentificateFWVer)]
    internal class Device_BP20_LVG : Device_BP20Uni, IHasArchivesAndReports
    {
        // Used as both base constructor names and in the attribute above, so changing it renames
        // the device in all three places.
        internal const string C_DeviceName = "LVG BP-20";

        // Alarm text for each archive alarm bit, with 32 slots indexed by bit number;
        // LoadVersion_2015 fills only slots 16 to 24 and leaves the rest null.
        private string[] m_ArchiveAlarmCodesBitsImpl;
        // Names for the control register bits, indexed by bit position; LoadVersion_2015 fills it
        // and hands it to AddCommonSettingsGroups.
        private string[] m_ControlRegisterCodesImpl;

        // Both base name arguments are C_DeviceName; the firmware table and identity code are set
        // only after the base constructor has run.
        public Device_BP20_LVG()
            : base(C_DeviceName, C_DeviceName)
        {
            // Each entry pairs a firmware label with a numeric id. LoadVersion_2015 compares its
            // verID with 150513, so with 215 the later 'other parameters' group is left out and
            // with 150513 it is added.
            mp_SupportedFWVersions = new KeyValuePair<string, int>[] { new KeyValuePair<string, int>("ПО 2.15.0.0", 215), new KeyValuePair<string, int>("2015-0513", 150513) };
            // Index 0 selects the first entry of the table above as the version in use.
            m_UsedFWverIndex = 0;
            // The device type an LVG reports in its identity block.
            m_MyIdentityDeviceCode = 4;
        }

        // Rebuilds the whole variable map. The order matters: both lists are cleared first, each
        // group is built in address order and added to GroupsOfVariables once complete, and the
        // auto-update flags get their final values last. verID decides whether the 'other
        // parameters' group is built and is also passed on to AddCommonSettingsGroups.
        protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
        {
            // Clearing both lists makes a repeated call replace the map rather than append a
            // second copy of every group.
            GroupsOfVariables.Clear();
            NonGrpVariables.Clear();
            // These flag values hold only while the groups are built. At the end of the method
            // they are overwritten: header updates end enabled only if header variables exist, and
            // data table and trend updates end disabled.
            this.auto_HeaderVariables.UpdateEnabled = false;
            this.auto_DataTableVariables.UpdateEnabled = true;
            this.auto_TrendsVariables.UpdateEnabled = true;

            //открываем редактирование уставок без проверки пароля, для работы с пробным паролем
            this.writeParamsPasswordVar.CanWrite = true;

            // 32 slots, one per bit of a 32-bit register; slots for bits without a name stay null.
            m_ControlRegisterCodesImpl = new string[32];
            // GetFlagIndex turns a single-bit mask into its slot, as the bit notes show: 0x2000
            // goes to slot 13 and 0x80000000 to slot 31.
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x01u)] = "вкл ведение архива"; //бит0 = 1
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x2000u)] = "вкл частотный выход"; //бит13 = 1
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x4000u)] = "вкл токовый выход"; //бит14 = 1

            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x4000000u)] = "вкл http сервер"; //бит26 = 1
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x8000000u)] = "вкл блютуз при старте"; //бит27 = 1
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x10000000u)] = "вкл модем при старте"; //бит28 = 1
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x20000000u)] = "тест csd"; //бит29 = 1
            m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x40000000u)] = "тест gprs"; //бит30 = 1

            // Bit 31 gets a name only when the m_Applicable field is Developer; in every other
            // case slot 31 stays null.
            if (m_Applicable == SoftwareApplicationEnum.Developer)
                m_ControlRegisterCodesImpl[SlaveDevice_v3.GetFlagIndex(0x80000000u)] = "вкл восстановление часов из архива"; //бит31 = 1

            // Only slots 16 to 24 carry text; bits 0 to 15 and 25 to 31 keep null entries.
            string[] alarmCodesBits = new string[32];
            alarmCodesBits[16] = "Общий бит НС от ПП\t";
            alarmCodesBits[17] = "Нет питания";
            alarmCodesBits[18] = "Нет связи";
            alarmCodesBits[19] = "Q > Qmax или Qotc <= Q <= Qmin";
            alarmCodesBits[20] = "Т > Tmax или T < Tmin";
            alarmCodesBits[21] = "P > 1.1 * Pmax или P < Pmin";
            alarmCodesBits[22] = "Vs > Vs max или Vs < Vs min";
            alarmCodesBits[23] = "Vp > Vp max или Vp < Vp min";
            alarmCodesBits[24] = "Общий бит НС";
            m_ArchiveAlarmCodesBitsImpl = alarmCodesBits;

            #region Текущие значения
            // Each group takes its segment from the high 16 bits of its start address: 0x40000 >>
            // 16 = 4. AddVariable returns the next free address, so the chain places the variables
            // back to back from low word 0x0000.
            uint curAddr = 0x40000;
            GroupOfVariables currentValuesGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddr >> 16), "Текущие значения");
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Длина зонда", "мм"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_Int32Type, S_BytesOrder32, "Уровень", "мм"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Процент заполняемости", "%\t"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Объем жидкости", "м³"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Масса жидкости", "кг"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Объем газа", ""));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Температура с внешнего датчика температуры", "°С"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Количество датчиков температуры на зонде"));
            // Ten probe temperature readings named ДТ1 to ДТ10, each a 32-bit float after the
            // previous one. The sensor count read just before is a separate value and does not
            // change how many readings are mapped.
            for (int tempCnt = 1; tempCnt <= 10; tempCnt++)
                curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "ДТ" + tempCnt, "°С"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Процент износа зонда", "%"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Объем цилиндра", "м³"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Площадь сечения резервуара при данном уровне жидкости", "м²"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Код НС"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Предупреждения"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Номер текущего измерения"));
            // The device date/time uses the DT_SpiGr layout, which takes four words, as the
            // archive and event record maps below also show.
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_DateTime(curAddr, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время прибора"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Время работы", "сек"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Время простоя", "сек"));
            // The 64-bit serial number uses the 64-bit byte order and the format X16, so it is
            // shown as 16 hex digits.
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt64Type, S_BytesOrder64, "Серийный номер", null, "X16"));
            curAddr = currentValuesGrp.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Заводской номер"));
            // Reading is allowed and writing refused, so every current value is read-only from
            // this program.
            currentValuesGrp.SetReadWriteAccess(true, false);
            GroupsOfVariables.Add(currentValuesGrp);
            #endregion

            #region Параметры ДД
            // The start is set explicitly instead of continuing from where the current-values
            // group ended.
            curAddr = 0x4006F;
            GroupOfVariables ddGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddr >> 16), "Параметры датчиков давления");
            // Seven floats per pressure sensor, sensor 1 first and then sensor 2, in the same
            // order for both.
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Напряжение ДД1"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Ток ДД1"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Избыточное давление ДД1"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Абсолютно давление ДД1"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Напряжение ДД1 усредненное"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Избыточное давление газа усредненное (ДД1)"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Абсолютное давление газа усредненное (ДД1)"));

            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Напряжение ДД2"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Ток ДД2"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Избыточное давление ДД2"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Абсолютно давление ДД2"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Напряжение ДД2 усредненное"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Избыточное давление газа усредненное (ДД2)"));
            curAddr = ddGrp.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Абсолютное давление газа усредненное (ДД2)"));
            // 14 floats of two words each span 28 words, so this group ends at 0x4006F + 0x1C =
            // 0x4008B, exactly where the next group starts.
            ddGrp.SetReadWriteAccess(true, false);
            GroupsOfVariables.Add(ddGrp);
            #endregion

            #region Прочие параметры
            // Only firmware ids of 150513 and above get this group. For 215, curAddr is still
            // 0x4008B from the pressure group when it is passed below.
            if (verID >= 150513)
            {
                curAddr = 0x4008B;
                GroupOfVariables grpOtherParams = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddr >> 16), "Прочие параметры");
                // The control register is shown with format X8, as eight hex digits.
                curAddr = grpOtherParams.AddVariable(new SlaveVar_Integer(curAddr, S_UInt32Type, S_BytesOrder32, "Регистр управления ПП", null, "X8"));
                curAddr = grpOtherParams.AddVariable(new SlaveVar_Float  (curAddr, S_Float32Type, S_BytesOrder32, "Плотность среды"));
                grpOtherParams.SetReadWriteAccess(true, false);
                GroupsOfVariables.Add(grpOtherParams);
            }
            #endregion

            // Alarm titles passed to the base helper together with the control register names, in
            // the order level 1, level 2, pressure 1, pressure 2, temperature.
            string[] alarmTitles = new string[]
            {
                "Выход уровня 1 за пределы",
                "Выход уровня 2 за пределы",
                "Выход давления 1 за пределы",
                "Выход давления 2 за пределы",
                "Выход температуры за пределы",
            };
            // curAddr is passed by reference, so the helper starts from the end of the last group
            // built above: 0x4008F with the 'other parameters' group, 0x4008B without it. Whatever
            // value the helper leaves is overwritten right after, because the next group sets its
            // own start.
            base.AddCommonSettingsGroups(ref curAddr, verID, m_ControlRegisterCodesImpl, alarmTitles);

            #region Группа "Настройки диапазонов"
            // Segment 3, since 0x31800 >> 16 = 3, with low word 0x1800.
            curAddr = 0x31800;

            // Kept in the base field m_DiapSettings as well as in GroupsOfVariables, so the same
            // group object can be reached both ways.
            m_DiapSettings = new GroupOfVariables(SegmentCellType.Word, 
                (ushort)(curAddr >> 16), "Настройки диапазонов");
            // The group can be read and written, but writes go through writeParamsPasswordVar as
            // the group's password variable.
            m_DiapSettings.SetReadWriteAccess(true, true);
            m_DiapSettings.PasswordVariableForWriteGroup = this.writeParamsPasswordVar;

            // Levels are signed 32-bit millimetre values, five per level channel: min, max, 'Дог.'
            // value, min alarm and max alarm.
            for (int pnum = 1; pnum <= 2; pnum++)
            {
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Integer(curAddr, 
                    S_Int32Type, S_BytesOrder32, "Мин. уровень " + pnum, "мм"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Integer(curAddr, 
                    S_Int32Type, S_BytesOrder32, "Макс. уровень " + pnum, "мм"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Integer(curAddr, 
                    S_Int32Type, S_BytesOrder32, "Дог. уровень " + pnum, "мм"));

                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Integer(curAddr, 
                    S_Int32Type, S_BytesOrder32, 
                    ("Мин. аварийный уровень ") + pnum, "мм"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Integer(curAddr, 
                    S_Int32Type, S_BytesOrder32, 
                    ("Макс. аварийный уровень ") + pnum, "мм"));
            }

            // Pressures follow the same five-value pattern as floats in MPa. The ten level
            // integers ahead of them take 20 words, so pressure 1 starts at 0x31814.
            for (int pnum = 1; pnum <= 2; pnum++)
            {
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, "Мин. давление " + pnum, "МПа"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, "Макс. давление " + pnum, "МПа"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, "Дог. давление " + pnum, "МПа"));

                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, 
                    ("Мин. аварийное давление ") + pnum, "МПа"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, 
                    ("Макс. аварийное давление ") + pnum, "МПа"));
            }

            // One temperature channel with the same five values, starting at 0x31814 + 20 words =
            // 0x31828.
            curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                S_Float32Type, S_BytesOrder32, "Мин. температура", "°С"));
            curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                S_Float32Type, S_BytesOrder32, "Макс. температура", "°С"));
            curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                S_Float32Type, S_BytesOrder32, "Дог. температура", "°С"));

            curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                S_Float32Type, S_BytesOrder32, "Мин. аварийная температура", "°С"));
            curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                S_Float32Type, S_BytesOrder32, "Макс. аварийная температура", "°С"));

            // Masses have three values per channel and no alarm limits. The six floats run from
            // 0x31832 and end the group at 0x31832 + 12 = 0x3183E.
            for (int pnum = 1; pnum <= 2; pnum++)
            {
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, "Мин. масса " + pnum, "кг"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, "Макс. масса " + pnum, "кг"));
                curAddr = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddr, 
                    S_Float32Type, S_BytesOrder32, "Дог. масса " + pnum, "кг"));
            }

            GroupsOfVariables.Add(m_DiapSettings);
            #endregion

            #region Аварийные температуры зонда
            // Starts exactly where the range settings end (0x3183E), so the two groups sit next to
            // each other without overlap.
            curAddr = 0x3183E;
            GroupOfVariables grpTempLevel = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddr >> 16), "Аварийные температуры зонда");
            grpTempLevel.SetReadWriteAccess(true, true);
            grpTempLevel.PasswordVariableForWriteGroup = this.writeParamsPasswordVar;
            // Min and then max alarm temperature for each of the ten probe sensors: 20 floats
            // ending at 0x3183E + 0x28 = 0x31866.
            for (int tempCnt = 1; tempCnt <= 10; tempCnt++)
            {
                curAddr = grpTempLevel.AddVariable(new SlaveVar_Float(curAddr,
                     S_Float32Type, S_BytesOrder32, "Минимальная аварийная температура ДТ" + tempCnt, "°C"));
                curAddr = grpTempLevel.AddVariable(new SlaveVar_Float(curAddr,
                     S_Float32Type, S_BytesOrder32, "Максимальная аварийная температура ДТ" + tempCnt, "°C"));
            }
            GroupsOfVariables.Add(grpTempLevel);
            #endregion

            #region Параметры ЧТ, ЧВ и ТВ
            // The same base address as the range settings group; only the 0x600 offset below
            // places this group.
            const uint ResLastAddress = 0x31800;
            curAddr = ResLastAddress + 0x600;  //0x31E00
            GroupOfVariables testSignalsGroup = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddr >> 16), "Параметры ЧТ, ЧВ и ТВ");
            testSignalsGroup.SetReadWriteAccess(true, true);
            testSignalsGroup.PasswordVariableForWriteGroup = this.writeParamsPasswordVar;
            // Five floats fill 0x31E00 to 0x31E09, so the two 16-bit error codes below land at
            // 0x31E0A and 0x31E0B.
            curAddr = testSignalsGroup.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Тестовое значение тока", "мА"));
            curAddr = testSignalsGroup.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Тестовое значение частоты 1", "Гц"));
            curAddr = testSignalsGroup.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Тестовое значение частоты 2", "Гц"));
            curAddr = testSignalsGroup.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Тестовое значение переменной частотного выхода 1", null));
            curAddr = testSignalsGroup.AddVariable(new SlaveVar_Float(curAddr, S_Float32Type, S_BytesOrder32, "Тестовое значение переменной частотного выхода 2", null));

            // The error codes are held in locals so they can be marked read-only one by one, while
            // the rest of the group stays writable under the password.
            SlaveVar_Integer errCode1Var = new SlaveVar_Integer(curAddr, S_UInt16Type, S_BytesOrder16, "Код ошибки частотного выхода 1", null, "X8");
            curAddr = testSignalsGroup.AddVariable(errCode1Var);
            errCode1Var.CanWrite = false;

            SlaveVar_Integer errCode2Var = new SlaveVar_Integer(curAddr, S_UInt16Type, S_BytesOrder16, "Код ошибки частотного выхода 2", null, "X8");
            curAddr = testSignalsGroup.AddVariable(errCode2Var);
            errCode2Var.CanWrite = false;
            GroupsOfVariables.Add(testSignalsGroup);
            #endregion

            // Final update state: header updates are on only when some header variables were
            // registered; data table and trend updates are off.
            this.auto_HeaderVariables.UpdateEnabled = (this.auto_HeaderVariables.VariablesList.Count != 0);
            this.auto_DataTableVariables.UpdateEnabled = false;
            this.auto_TrendsVariables.UpdateEnabled = false;
        }
        
        #region Implementation of IHasArchivesAndReports

        // The task created by the latest BeginReadFirstArchiveRecord. BeginReadNextArchiveRecord
        // takes type, channel, callbacks and report flags from it, so a first read must come
        // before any next read.
        MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef = null;

        // Returns the archive list held as a static table on the BP20Uni base.
        KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives
        {
            get { return Device_BP20Uni.S_SupportedArchives; }
        }

        KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels
        {
            get { return S_AvailableChannels; }
        }

        // Queues a first-read task that selects the record by date: recNumber is null, so the
        // request group includes the date/time register.
        UInt64 IHasArchivesAndReports.BeginReadFirstArchiveRecord(ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT, 
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, true, archType, channelNum, archRecDT, null, trBeginCallback, trDoneCallback, tag);
            // Built-in reporting is switched on for a phase only when the caller gave no callback
            // of its own for that phase.
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = (trBeginCallback == null);
            m_PrevArchTaskRef.EnableStandartReport_TrDone = (trDoneCallback == null);
            HighPriorityTask newArchTaskRef = m_PrevArchTaskRef;
            // Returns whatever AddTransactionTask gives back for the queued task.
            return base.AddTransactionTask(newArchTaskRef);
        }

        UInt64 IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return 0;
        }

        // Copies archive type, channel, callbacks and report flags from m_PrevArchTaskRef, which
        // is not replaced here, so every next read inherits from the latest first read. A non-null
        // recNumber selects the record by number and leaves the date out of the request.
        UInt64 IHasArchivesAndReports.BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag)
        {
            HighPriorityTask newArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, false, 
                m_PrevArchTaskRef.ArchRecordType, m_PrevArchTaskRef.ChannelNum, 
                archRecDT, recNumber, 
                m_PrevArchTaskRef.Callback_TransactionBegin, m_PrevArchTaskRef.Callback_TransactionDone, tag);
            newArchTaskRef.EnableStandartReport_TrBegin = m_PrevArchTaskRef.EnableStandartReport_TrBegin;
            newArchTaskRef.EnableStandartReport_TrDone = m_PrevArchTaskRef.EnableStandartReport_TrDone;
            return base.AddTransactionTask(newArchTaskRef);
        }

        Boolean IHasArchivesAndReports.HasReports { get { return true; } }

        // Each call creates a new universal report form bound to this device; nothing here keeps a
        // reference to it.
        Form IHasArchivesAndReports.CreateAndGetReportsMakerForm()
        {
            Form reportForm = new GALDELIX.Forms.Devices.Form_Report_Universal(this);
            return reportForm; 
        }

        // The same channel list is returned for every report type.
        KeyValuePair<uint, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType)
        {
            return S_AvailableChannels;
        }

        System.Collections.Generic.IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(
            ArchiveTypeEnum archiveType, out object recordContainer)
        {
            recordContainer = null;
            return null;
        }

        // Returns the base's contract hour variable as it is.
        SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable()
        {
            return Var_ContractHour;
        }

        HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(
            HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask,
            ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime,
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return null;
        }
        #endregion

        #region Implemenration HPTask_ReadSingleArchRecord_UniReport
        // Reads one archive record in two transactions. Transaction 0 writes the channel/type code
        // plus a record number or date into the request registers, and transaction 1 reads the
        // record block back. ProcessAnswer moves 0 to 1 and then to -1. Every send marks the
        // device busy, and the busy flag is cleared once the number goes negative.
        internal class MyHPTask_ReadSingleArchRecord_Impl : HPTask_ReadSingleArchRecord_Generic
        {
            /// <summary>
            /// Request registers from 0x2000 in segment 3: the channel/type code, the record number
            /// and, when selecting by date, the requested date/time.
            /// </summary>
            private GroupOfVariables m_PreRequestDataGrp;
            //
            //3-я группа
            private SlaveVar_DateTime m_RecordDTVar;
            /// <summary>
            /// Created only for Interval_ByRecNum and null otherwise; ProcessAnswer uses this to
            /// choose between storing the record number read and storing the date read.
            /// </summary>
            private SlaveVar_Integer m_RecordNumberVar;

            /// <summary>
            /// Handles to the record's values, so callers can read them after the task completes;
            /// they are the same objects added to SingleRecGroupOfVariables.
            /// </summary>
            public SlaveVar_Integer Level_1;
            public SlaveVar_Integer Level_2;
            public SlaveVar_Float T_C;
            public SlaveVar_Float P1_MPa;
            public SlaveVar_Float P2_MPa;
            public SlaveVar_Float Mass1_kg;
            public SlaveVar_Float Mass2_kg;
            public SlaveVar_Integer AlarmCode;
            public SlaveVar_Integer ArchiveFlags;
            /// <summary>
            /// First is the index of the first alarm duration variable in
            /// SingleRecGroupOfVariables, and End is the index just past the last one. These are 10
            /// and 26 normally, and 11 and 27 with Interval_ByRecNum because of the extra leading
            /// number variable.
            /// </summary>
            public int FirstVarOfNS_Index, EndVarOfNS_Index;


            public readonly string VolumePrecisionStr = "N3";
            public readonly int VolumePrecisionN = 3;

            /// <summary>
            /// With this limit, NoAnswer ends the task on the second failure in a row.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 2;

            public  MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3 src, bool isFirstRead,
                ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, uint? recNumber,
                TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
            : base(src, isFirstRead, null, _ArchRecordType, channelNum, _RequestedRecordDateTime, recNumber,trBeginCallback, trDoneCallback, tag)
            {
                // Same 15-second lifetime as the event task.
                TaskMaxTimeToLife_Sec = 15.0;

                // Unit label for the alarm durations: seconds for hourly records and minutes for
                // every other archive type.
                string timingStr = (_ArchRecordType == ArchiveTypeEnum.Hour) ? "сек" : "мин";
                
                m_PreRequestDataGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)(0x00030000 >> 16), 1);
                // Register layout: 0x2000-0x2001 hold the 32-bit code in big-endian order, 0x2002
                // the record number, and 0x2003 onward the date/time; record data starts at
                // 0x2007.
                SlaveVar_Integer channelNumberVar = new SlaveVar_Integer(0x00002000, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер канала и тип архива", null, "X8");
                SlaveVar_Integer recordNumberVar = new SlaveVar_Integer(0x00002002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи");
                SlaveVar_DateTime requestingDT = new SlaveVar_DateTime(0x00002003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время запр. записи");
                m_PreRequestDataGrp.AddVariables(channelNumberVar, recordNumberVar);
                // When a record number is given, the date is left out, so the write covers only
                // the code and the number; WriteCommandToSndBuf supplies values to match either
                // shape.
                if (recNumber == null) m_PreRequestDataGrp.AddVariable(requestingDT);
                m_PreRequestDataGrp.SetReadWriteAccess(true, true);

                // The record block read in transaction 1; SingleRecGroupOfVariables comes from the
                // base task class.
                SingleRecGroupOfVariables = new GroupOfVariables(SegmentCellType.Word, (ushort)(0x00030000 >> 16), 2);

                // Reads the date/time back from 0x2003, the same register the request writes when
                // selecting by date.
                m_RecordDTVar = new SlaveVar_DateTime(0x00002003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи");
                // Records selected by number read the record number at 0x2002 first, which shifts
                // every later variable index by one.
                if (_ArchRecordType == ArchiveTypeEnum.Interval_ByRecNum)
                {
                    m_RecordNumberVar = new SlaveVar_Integer(0x00002002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи");
                    SingleRecGroupOfVariables.AddVariables(m_RecordNumberVar);
                }
                SingleRecGroupOfVariables.AddVariables(m_RecordDTVar);

                // Data follows the four-word date/time at 0x2003, so it starts at 0x2007.
                uint curVarAddr = 0x00002007;

                // Levels are signed 32-bit millimetre values; the remaining readings are 32-bit
                // floats, each taking two words.
                curVarAddr = SingleRecGroupOfVariables.AddVariable(Level_1 = new SlaveVar_Integer(curVarAddr, S_Int32Type, S_BytesOrder32, "Уровень 1", "мм"));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(Level_2 = new SlaveVar_Integer(curVarAddr, S_Int32Type, S_BytesOrder32, "Уровень 2", "мм"));

                curVarAddr = SingleRecGroupOfVariables.AddVariable(T_C = new SlaveVar_Float(curVarAddr, S_Float32Type, S_BytesOrder32, "Температура", "°C"));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(P1_MPa = new SlaveVar_Float(curVarAddr, S_Float32Type, S_BytesOrder32, "Давление 1", "МПа"));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(P2_MPa = new SlaveVar_Float(curVarAddr, S_Float32Type, S_BytesOrder32, "Давление 2", "МПа"));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(Mass1_kg = new SlaveVar_Float(curVarAddr, S_Float32Type, S_BytesOrder32, "Масса 1", "кг"));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(Mass2_kg = new SlaveVar_Float(curVarAddr, S_Float32Type, S_BytesOrder32, "Масса 2", "кг"));

                curVarAddr = SingleRecGroupOfVariables.AddVariable(AlarmCode = new SlaveVar_Integer(curVarAddr, S_UInt32Type, S_BytesOrder32, "Код НС", null, "X8"));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Количество точек"));

                // Taken before the add, so it is the index of the next variable: 10 when the
                // record has no number variable (date, seven readings, alarm code and point
                // count).
                FirstVarOfNS_Index = SingleRecGroupOfVariables.VariablesCount;
                // Sixteen 16-bit alarm durations in the unit chosen above, one per alarm kind,
                // including three reserve slots.
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС ПП", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Нет питания'", timingStr)) ;
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Нет связи с ПП'", timingStr));

                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'L1 > L1max или L1 < L1min'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'L2 > L2max или L2 < L2min'", timingStr));

                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Т > Tmax или T < Tmin'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'P1 > P1max или P1 < P1min'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'P2 > P2max или P2 < P2min'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'M1 > M1max или M1 < M1min'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'M2 > M2max или M2 < M2min'", timingStr));

                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'НС FRAM'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'НС FLASH'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Резерв'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Резерв'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Резерв'", timingStr));
                curVarAddr = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Время НС 'Общий бит НС'", timingStr));

                // Taken after the last duration, so it is one past it and End - First = 16.
                EndVarOfNS_Index = SingleRecGroupOfVariables.VariablesCount;
                curVarAddr = SingleRecGroupOfVariables.AddVariable(ArchiveFlags = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Флаги архива"));
            }

            /// <summary>
            /// Two transactions: the request write and the record read.
            /// </summary>
            internal override int? MaxTransactionsCount
            {
                get
                {
                    return 2;
                }
            }

            /// <summary>
            /// Builds the frame for the current transaction into sndBuf and returns its size, or 0
            /// when nothing could be built. A negative number is treated as 0, and numbers above 1
            /// build nothing.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int curTrNum = _trNumber;
                // Set on every send; ProcessAnswer clears it once the task has ended.
                this.TaskSource.m_DeviceBusy = true;
                trDescr = null;
                _MaxWaitAnswer_MS = this.TaskSource.IOTimings.MaxWaitAnswer_MS;
                int resultADU_Size = 0;
                _FirstAnswerBlockSize = 0;
                if (curTrNum < 0) curTrNum = 0;
                bool isValidADUBuilded = false;

                if (curTrNum == 0)
                {
                    // The low 16 bits carry the archive type: hour 1, day 2, month 3, interval by
                    // number 4; any other type keeps 1.
                    uint channelNumAndArchiveTypeCode1 = 1;
                    switch (ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour: channelNumAndArchiveTypeCode1 = 1; break;
                        case ArchiveTypeEnum.Day: channelNumAndArchiveTypeCode1 = 2; break;
                        case ArchiveTypeEnum.Month: channelNumAndArchiveTypeCode1 = 3; break;
                        case ArchiveTypeEnum.Interval_ByRecNum: channelNumAndArchiveTypeCode1 = 4; break;
                        default: break;
                    }
                    // The channel goes into the high 16 bits. For example, the day archive on
                    // channel 2 gives 2 | 2 << 16 = 0x00020002.
                    channelNumAndArchiveTypeCode1 |= this.ChannelNum << 16;
                    // The value lists match the two shapes of m_PreRequestDataGrp: code and number
                    // when a number was requested, otherwise code, 0 and date.
                    if (this.RequestedRecordNumber != null)
                    {
                        // The number is cut to 16 bits to fit the UInt16 register, so 70000 would
                        // be sent as 4464.
                        resultADU_Size = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { channelNumAndArchiveTypeCode1, (ushort)RequestedRecordNumber.Value }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и номера запрашиваемой записи ({2})...",
                            ChannelNum, ArchRecordType, RequestedRecordNumber.Value);
                    }
                    else
                    {
                        resultADU_Size = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { channelNumAndArchiveTypeCode1, (ushort)0, this.RequestedRecordDateTime }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и даты/времени запрашиваемой записи ({2})...",
                            ChannelNum, ArchRecordType, RequestedRecordDateTime);
                    }
                    // A zero size means the write frame could not be built.
                    isValidADUBuilded = (resultADU_Size != 0);
                }
                else if (curTrNum == 1)
                {
                    // Reads the whole record group; the wait time set by the builder is then
                    // replaced with a fixed 1000 ms.
                    bool successed = this.TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref resultADU_Size, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, 
                        this.SingleRecGroupOfVariables);
                    trDescr = "Чтение данных архива...";
                    _MaxWaitAnswer_MS = 1000;
                    isValidADUBuilded = successed;
                }

                if (!isValidADUBuilded) return 0;
                return resultADU_Size;
            }

            /// <summary>
            /// Loads the answer into the group of the current transaction and then chooses the next
            /// number: 0 goes to 1, and 1 goes to -1 (done). After a failure the number is kept, so
            /// the same transaction is sent again until a retry limit sets -1.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber,
                byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult trMiddleResult = TransactionResult.Undefined;
                // For transactions 0 and 1 the loader's result replaces this value.
                if (receivedBytes == 0) trMiddleResult = TransactionResult.NoAnswer;

                switch (newTrNumber)
                {
                    case 0:
                        {
                            trMiddleResult = this.TaskSource.LoadDataFromBuf_TSAFE(
                                m_PreRequestDataGrp, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                        }
                    case 1:
                        {
                            trMiddleResult = this.TaskSource.LoadDataFromBuf_TSAFE(
                                SingleRecGroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            // Results are copied out only after a full load: the record number
                            // when selecting by number in an interval archive, otherwise the
                            // record's date/time.
                            if (trMiddleResult == TransactionResult.Done)
                            {
                                if (RequestedRecordNumber != null && m_RecordNumberVar != null) ReadedRecordNumber = (uint)m_RecordNumberVar.GetAsUInt64_Raw;
                                else ReadedRecordDateTime = m_RecordDTVar.VariableValue;
                            }
                            break;
                        }
                };

                if (trMiddleResult == TransactionResult.Done)
                {
                    // Any success resets the counter, so the limits count failures in a row.
                    m_retryCnt = 0;
                    if (newTrNumber == 1)
                        newTrNumber = -1;
                    else
                        newTrNumber++;
                }
                else
                {
                    switch (trMiddleResult)
                    {
                        case TransactionResult.Done: //Если результат выполнения транзакции (Done то полное ОК)
                            break;
                        default: //Если то возникла ошибка: NoAnswer, CanceledByTimeLimit или CanceledByOwner
                            {
                                // NoAnswer stops the task once the count reaches 2, and
                                // ProtocolException once it exceeds 1, which is the second failure
                                // in both cases. Any other failure result leaves the number
                                // unchanged, so the same transaction is repeated.
                                m_retryCnt++;
                                if ((trMiddleResult == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
                                    (trMiddleResult == TransactionResult.ProtocolException && m_retryCnt > 1))
                                { 
                                    newTrNumber = -1;
                                }
                                break;
                            }
                    }
                }

                // -1 marks the end of the task, whether it finished or gave up, and clears the
                // busy flag set in WriteCommandToSndBuf.
                if (newTrNumber < 0)
                {
                    this.TaskSource.m_DeviceBusy = false;
                }
                return trMiddleResult;
            }
        }
        #endregion

        #region Implemenration HPTask_ReadSingleEventRecord_UniReport
        // Reads one entry of the device's event log. A first-record task runs four transactions:
        // write the month number, read how many events that month holds, write the event index,
        // then read the event record. A task built from a previous one shares its variables and
        // starts at transaction 2 with the next index.
        internal class MyHPTask_ReadSingleEventRecord_Impl : HighPriorityTask
        {
            /// <summary>
            /// True only for tasks made by the month constructor; the copy constructor sets it to
            /// false.
            /// </summary>
            public readonly bool IsFirstRecord = false;
            public readonly int m_MonthNum;
            /// <summary>
            /// Event count from transaction 1, copied forward into follow-on tasks.
            /// </summary>
            public uint m_RecsQuantityInMonth = 0;
            /// <summary>
            /// Index requested in transaction 2: 1 for a first task, or the previous index + 1 for
            /// a follow-on task.
            /// </summary>
            public uint m_ToReadRecNumInMonth = 1;

            public SlaveVar_Integer m_RecsQuantityInMonthVar;
            public SlaveVar_Integer m_MonthOfRequestingRecordVar;
            public SlaveVar_Integer m_IndexOfRequestingRecordVar;

            /// <summary>
            /// Record block read in transaction 3. It also holds m_IndexOfRequestingRecordVar, so
            /// reading it refreshes the index that a follow-on task builds on.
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
            /// Raw parameter bytes, filled from the five data words after a successful record read
            /// and null until then.
            /// </summary>
            private byte[] m_EventParamValueData = null;
            //
            #region Перевод событий и параметров в строки
            private static string GetEventStrByCode(int eventCode)
            {
                // Codes 1 to 7 get fixed text; any other code gives the 'unknown event' text with
                // the code appended, so 9 ends in 'Код 9'.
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

            private static string GetParamNameByCode(int eventCode, int paramCode)
            {
                // Power-on events (code 3) name single reset-cause bits from 1 to 64, so a
                // combined value such as 3 falls to the default and reads as unknown cause №3. For
                // other events, codes with an empty case and unlisted codes keep the preset
                // 'unknown parameter' text.
                string paramStr = null;
                // A zero parameter code means the event carries no parameter, so there is no name
                // to show.
                if (paramCode == 0) return null;

                // Preset so that every path without its own text returns this.
                paramStr = "Неизвестный параметр: код " + paramCode;
                if (eventCode == 3) //Включение питания
                {
                    switch (paramCode)
                    {
                        case 1: paramStr = "Включение питания"; break;
                        case 2: paramStr = "Сбой питания 3,3В"; break;
                        case 4: paramStr = "Сбой питания 1,8В"; break;
                        case 8: paramStr = "Внешний сброс"; break;
                        case 16: paramStr = "Сброс от WDT"; break;
                        case 32: paramStr = "Сброс ядра"; break;
                        case 64: paramStr = "Программный сброс"; break;
                        default: paramStr = "Неизвестная причина сброса №" + paramCode; break;
                    }
                }
                else //остальные события
                {
                    switch (paramCode)
                    {
                        case 0x1001: paramStr = "Дата/время прибора"; break;
                        case 0x1002: paramStr = "Расчетный час"; break;
                        case 0x1003: paramStr = "Расчетные сутки"; break;
                        case 0x1004: paramStr = "Сетевой адрес вычислителя"; break;
                        case 0x1005: paramStr = "Период опроса ПП"; break;
                        case 0x1006: paramStr = "Сетевой адрес ПП"; break;
                        case 0x1007: paramStr = "Регистр управления"; break;
                        case 0x1008: paramStr = "Время активности подсветки"; break;
                        case 0x1009: paramStr = "Время активности дисплея"; break;
                        case 0x100A: paramStr = "Время активности заставки"; break;

                        case 0x100B: paramStr = "Минимальная Частота частотного выхода 1"; break;
                        case 0x100C: paramStr = "Максимальная Частота частотного выхода 1"; break;
                        case 0x100D: paramStr = "Максимальное значение переменной частотного выхода 1"; break;
                        case 0x100E: paramStr = "Импульсный фактор частотного выхода 1"; break;
                        case 0x100F: paramStr = "Смещение Частоты частотного выхода 1"; break;
                        case 0x1010: paramStr = "Усиление Частоты частотного выхода 1"; break;
                        case 0x1011: paramStr = "Смещение Переменной частотного выхода 1"; break;
                        case 0x1012: paramStr = "Усиление Переменной частотного выхода 1"; break;

                        case 0x1013: paramStr = "Минимальная Частота частотного выхода 2"; break;
                        case 0x1014: paramStr = "Максимальная Частота частотного выхода 2"; break;
                        case 0x1015: paramStr = "Максимальное значение переменной частотного выхода 2"; break;
                        case 0x1016: paramStr = "Импульсный фактор частотного выхода 2, имп/м³"; break;
                        case 0x1017: paramStr = "Смещение Частоты частотного выхода 2, Гц"; break;
                        case 0x1018: paramStr = "Усиление Частоты частотного выхода 2"; break;
                        case 0x1019: paramStr = "Смещение Переменной частотного выхода 2, м³/ч"; break;
                        case 0x101A: paramStr = "Усиление Переменной частотного выхода 2"; break;

                        case 0x101B: paramStr = "IP адрес основной"; break;
                        case 0x101C: paramStr = "IP порт основной"; break;
                        case 0x101D: paramStr = "IP адрес резервный"; break;
                        case 0x101E: paramStr = "IP порт резервный"; break;
                        case 0x101F: paramStr = "Таймаут соединения с сервером, мин"; break;
                        case 0x1020: paramStr = "Таймаут после первой попытки подключения, мин"; break;
                        case 0x1021: paramStr = "Таймаут между попытками подключения (последующие), мин"; break;
                        case 0x1022: paramStr = "Повтор выхода на связь  "; break;
                        case 0x1023: paramStr = "Маска активных тревог "; break;

                        case 0x1024: paramStr = "Скорость обмена с ПК "; break;
                        case 0x1025: paramStr = "Минимальное значение переменной токового выхода, м³/ч"; break;
                        case 0x1026: paramStr = "Максимальное значение переменной токового выхода, м³/ч"; break;
                        case 0x1027: paramStr = "Смещение тока токового выхода"; break;
                        case 0x1028: paramStr = "Усиление тока токового выхода"; break;
                        case 0x1029: paramStr = "Смещение переменной токового выхода"; break;
                        case 0x102A: paramStr = "Усиление переменной токового выхода"; break;
                        case 0x102B: paramStr = "Режим \"моста\" с ПП"; break;

                        case 0x1805: paramStr = "Мин. температура"; break;
                        case 0x1806: paramStr = "Макс. температура"; break;
                        case 0x1807: paramStr = "Дог. температура"; break;
                        case 0x1808: paramStr = "Мин. давление 1"; break;
                        case 0x1809: paramStr = "Макс. давление 1"; break;
                        case 0x180A: paramStr = "Дог. давление 1"; break;
                        case 0x1812: paramStr = "Мин. уровень 1 "; break;
                        case 0x1813: paramStr = "Макс. уровень 1 "; break;
                        case 0x1814: paramStr = "Дог. уровень 1 "; break;
                        case 0x1815: paramStr = "Мин. аварийный уровень 1 "; break;
                        case 0x1816: paramStr = "Макс. аварийный уровень 1 "; break;
                        case 0x1817: paramStr = "Мин. уровень 2 "; break;
                        case 0x1818: paramStr = "Макс. уровень 2 "; break;
                        case 0x1819: paramStr = "Дог. уровень 2 "; break;
                        case 0x181A: paramStr = "Мин. аварийный уровень 2 "; break;
                        case 0x181B: paramStr = "Макс. аварийный уровень 2 "; break;
                        case 0x181C: paramStr = "Мин. аварийное давление 1 "; break;
                        case 0x181D: paramStr = "Макс. аварийное давление 1"; break;
                        case 0x181E: paramStr = "Мин. давление 2 "; break;
                        case 0x181F: paramStr = "Макс. давление 2 "; break;
                        case 0x1820: paramStr = "Дог. давление 2 "; break;
                        case 0x1821: paramStr = "Мин. аварийное давление 2 "; break;
                        case 0x1822: paramStr = "Макс. аварийное давление 2"; break;
                        case 0x1823: paramStr = "Мин. температура тревоги "; break;
                        case 0x1824: paramStr = "Макс. температура тревоги "; break;
                        case 0x1825: paramStr = "Мин. масса 1, кг "; break;
                        case 0x1826: paramStr = "Макс. масса 1, кг "; break;
                        case 0x1827: paramStr = "Дог. масса1, кг "; break;
                        case 0x1828: paramStr = "Мин. масса 2, кг "; break;
                        case 0x1829: paramStr = "Макс. масса 2, кг "; break;
                        case 0x182A: paramStr = "Дог. масса 2, кг"; break;

                        case 0x182C: paramStr = "Заводской номер"; break;

                        case 0x180B:  break;
                        case 0x180C:  break;
                        case 0x180D:  break;
                        case 0x180E:  break;
                        case 0x180F:  break;
                        case 0x1810:  break;
                        case 0x1811:  break;
                        case 0x182B: break;

                        default: break;
                    }
                }
                return paramStr;
            }

            /// <summary>
            /// Turns the raw parameter bytes into text. Power-on events and parameter 0x1001 become
            /// a date. Otherwise the first eight bytes are read as a float for the listed code
            /// ranges or as DWord0 for other non-zero codes, and code 0 returns null.
            /// </summary>
            private static string GetParamValueByTypeFromRAWData(int eventCode, int paramCode, byte[] rawData)
            {
                string resultStr = null;
                if (eventCode == 3 || paramCode == 0x1001) //Включение питания, дата/время
                {
                    // For power-on events and the device's date/time the bytes are read as day =
                    // [7], month = [6], year = [5]<<8 | [4], then hour [3], minute [2] and second
                    // [1]. For example, bytes 4 and 5 of 0xE1 and 0x07 give the year 0x07E1 = 2017.
                    resultStr = string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}",
                        rawData[7], rawData[6], rawData[5] << 8 | rawData[4],
                                rawData[3],  rawData[2],  rawData[1]);
                }
                else //остальные события
                {
                    // Only the first eight bytes of the buffer, meaning the first four data words,
                    // are loaded.
                    Convert8BytesBlock cb8 = new Convert8BytesBlock();
                    cb8.LoadBytes_8(rawData, 0);
                    // For example, 0x1805 (min temperature) lies in 0x1800-0x180B and is shown as
                    // a float, while 0x1812 (min level 1) is outside every range and is shown as
                    // an integer, in line with the integer level settings.
                    if ((0x100B <= paramCode && paramCode <= 0x101A) ||
                        (0x1025 <= paramCode && paramCode <= 0x102A) ||
                        (0x1800 <= paramCode && paramCode <= 0x180B) ||
                        (0x3001 <= paramCode && paramCode <= 0x3040))
                    {
                        resultStr = cb8.Float0.ToString();
                    }
                    else
                    {
                        if (paramCode != 0) //все остальные значимые параметры
                        {
                            resultStr = cb8.DWord0.ToString();
                        }
                    }
                }

                return resultStr;
            }
            #endregion

            /// <summary>
            /// Each RER_ property returns null until the variable behind it has been loaded by a
            /// successful read.
            /// </summary>
            public uint? RER_IndexOfRecord { get { if (!m_IndexOfRequestingRecordVar.IsLoaded) return null; else return (uint)m_IndexOfRequestingRecordVar.GetAsInt64; } }
            public DateTime? RER_RecordDateTime { get { if (!m_RER_RecordDateTimeVar.IsLoaded) return null; else return m_RER_RecordDateTimeVar.VariableValue; } }
            public string RER_EventString { get { if (!m_RER_EventCodeVar.IsLoaded) return null; else return GetEventStrByCode((int)m_RER_EventCodeVar.GetAsInt32); } }
            public string RER_ParamName { get { if (!m_RER_ParamCodeVar.IsLoaded) return null; else return GetParamNameByCode((int)m_RER_EventCodeVar.GetAsInt32, (int)m_RER_ParamCodeVar.GetAsInt32); } }
            /// <summary>
            /// Null until transaction 3 of this task has succeeded, since only then is the byte
            /// buffer created.
            /// </summary>
            public string RER_ParamValue
            {
                get
                {
                    if (m_EventParamValueData != null)
                        return GetParamValueByTypeFromRAWData((int)m_RER_EventCodeVar.GetAsInt32, (int)m_RER_ParamCodeVar.GetAsInt32, m_EventParamValueData);
                    return null;
                }
            }

            /// <summary>
            /// NoAnswer ends this task on the third failure in a row, one more than the archive
            /// task allows.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 3;

            /// <summary>
            /// Creates a first-record task for one month, with new request and record variables.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(Device_BP20_LVG src,
                int _MonthNum, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
                : base(src, null, trBeginCallback, trDoneCallback, null)
            {
                this.IsFirstRecord = true;

                TaskMaxTimeToLife_Sec = 15.0;

                this.m_MonthNum = _MonthNum;
                // Month, count and index sit at 0x2200-0x2202 of segment 3. The 32-bit index also
                // takes 0x2203, and the event record starts right after it at 0x2204.
                this.m_MonthOfRequestingRecordVar = new SlaveVar_Integer(0x00032200, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер месяца");
                this.m_RecsQuantityInMonthVar = new SlaveVar_Integer(0x00032201, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Кол-во событий в месяце");
                this.m_IndexOfRequestingRecordVar = new SlaveVar_Integer(0x00032202, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер события в месяце");
                // Each standalone variable gets Word cells, like the groups used here.
                m_MonthOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                m_RecsQuantityInMonthVar.CellStoreType = SegmentCellType.Word;
                m_IndexOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;

                m_MonthOfRequestingRecordVar.SetReadWriteAccess(true, true);
                // The count can only be read; month and index are written to select the entry.
                m_RecsQuantityInMonthVar.SetReadWriteAccess(true, false);
                m_IndexOfRequestingRecordVar.SetReadWriteAccess(true, true);

                this.m_ReadedEventRecord = new GroupOfVariables(SegmentCellType.Word, (ushort)(0x00030000 >> 16), (ushort)2);
                m_ReadedEventRecord.SetReadWriteAccess(true, true);

                // The index also belongs to the record group, so transaction 3 reads back the
                // index the device holds together with the event.
                m_ReadedEventRecord.AddVariable(this.m_IndexOfRequestingRecordVar);

                // Layout from 0x2204: event code (1 word), date/time (4 words, 0x2205-0x2208),
                // parameter code at 0x2209, and five data words at 0x220A to 0x220E.
                uint curVarAddr = 0x00002204;
                m_ReadedEventRecord.AddVariable(this.m_RER_EventCodeVar = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Код события")); curVarAddr++;
                m_ReadedEventRecord.AddVariable(this.m_RER_RecordDateTimeVar = new SlaveVar_DateTime(curVarAddr, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи")); curVarAddr += 4;
                m_ReadedEventRecord.AddVariable(this.m_RER_ParamCodeVar = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Код параметра")); curVarAddr++;
                m_ReadedEventRecord.AddVariable(this.m_RER_ParamData1Var = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Данные")); curVarAddr++;
                m_ReadedEventRecord.AddVariable(this.m_RER_ParamData2Var = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Данные")); curVarAddr++;
                m_ReadedEventRecord.AddVariable(this.m_RER_ParamData3Var = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Данные")); curVarAddr++;
                m_ReadedEventRecord.AddVariable(this.m_RER_ParamData4Var = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Данные")); curVarAddr++;
                m_ReadedEventRecord.AddVariable(this.m_RER_ParamData5Var = new SlaveVar_Integer(curVarAddr, S_UInt16Type, S_BytesOrder16, "Данные")); curVarAddr++;
            }

            /// <summary>
            /// Four transactions; follow-on tasks use only the last two.
            /// </summary>
            internal override int? MaxTransactionsCount { get { return 4; } }
                        
            /// <summary>
            /// Builds the task for the next event of the same month from a finished task. It keeps
            /// the month, count, callbacks and all variables, so the month write and the count read
            /// are skipped.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(MyHPTask_ReadSingleEventRecord_Impl prevTask)
                : base(prevTask.TaskSource, null, prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone, null)
            {
                this.IsFirstRecord = false;
                TaskMaxTimeToLife_Sec = 15.0;
                this.m_MonthNum = prevTask.m_MonthNum;
                this.m_RecsQuantityInMonth = prevTask.m_RecsQuantityInMonth;

                //обращение к копии сохраненных SlaveVariable по тому же адресу симулирует повторное обращение
                //    к уже загруженным GroupOfVariables (без повторной установки номера месяца и запроса кол-ва событий в месяце)
                this.m_MonthOfRequestingRecordVar = prevTask.m_MonthOfRequestingRecordVar;
                this.m_RecsQuantityInMonthVar = prevTask.m_RecsQuantityInMonthVar;
                this.m_IndexOfRequestingRecordVar = prevTask.m_IndexOfRequestingRecordVar;
                // The count variable is loaded only if an earlier transaction 1 succeeded; if not,
                // m_ToReadRecNumInMonth stays 1. Otherwise the index last read is incremented, so
                // 5 becomes 6.
                if (this.m_RecsQuantityInMonthVar.IsLoaded)
                {
                    //Предзагружаем номер следующей записи для чтения
                    this.m_ToReadRecNumInMonth = (uint)m_IndexOfRequestingRecordVar.GetAsInt64;
                    this.m_ToReadRecNumInMonth++;
                }

                // The record group and its variables are shared rather than rebuilt, so earlier
                // values stay visible until overwritten; m_EventParamValueData is not copied and
                // starts null.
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

            /// <summary>
            /// Builds the frame for the current transaction, with unknown numbers building nothing
            /// and returning 0. Follow-on tasks map 0 to 2 here, so their first send is the index
            /// write.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int curTrNum = _trNumber;
                trDescr = null;
                int resultADU_Size = 0;
                _FirstAnswerBlockSize = 0;
                if (curTrNum < 0) curTrNum = 0;

                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                bool isValidADUBuilded = false;

                // Only the local copy changes here; ProcessAnswer applies the same mapping to its
                // ref argument, so the counter itself moves to 2.
                if (curTrNum == 0 && this.IsFirstRecord == false)
                    curTrNum += 2;

                switch (curTrNum)
                {
                    case 0:
                        {
                            // The month number is written as a 16-bit value.
                            resultADU_Size = this.TaskSource.MakeADU_WriteVariable(this.m_MonthOfRequestingRecordVar, (ushort)this.m_MonthNum, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            isValidADUBuilded = (resultADU_Size > 0);
                            trDescr = "Запись номера месяца...";
                            break;
                        }
                    case 1:
                        {
                            bool successed = this.TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref resultADU_Size, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                                this.m_RecsQuantityInMonthVar);
                            isValidADUBuilded = successed;
                            trDescr = "Чтение кол-ва записей в месяце...";
                            break;
                        }
                    case 2:
                        {
                            // The index is written as a 32-bit value, taking 0x2202-0x2203.
                            resultADU_Size = this.TaskSource.MakeADU_WriteVariable(this.m_IndexOfRequestingRecordVar, (uint)this.m_ToReadRecNumInMonth, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            isValidADUBuilded = (resultADU_Size > 0);
                            trDescr = "Запись номера события (" + m_ToReadRecNumInMonth + ") за месяц...";
                            break;
                        }
                    case 3:
                        {
                            bool successed = this.TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref resultADU_Size, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                                this.m_ReadedEventRecord);
                            isValidADUBuilded = successed;
                            trDescr = "Запрос сведений...";
                            break;
                        }
                };

                if (!isValidADUBuilded) return 0;
                return resultADU_Size;
            }

            /// <summary>
            /// Loads the answer for the current transaction and moves through 0, 1, 2, 3, ending
            /// with -1 after the record read. After a failure the number is kept, so the
            /// transaction repeats until the retry limit sets -1.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult trMiddleResult = TransactionResult.Undefined;
                if (receivedBytes == 0) trMiddleResult = TransactionResult.NoAnswer;

                // A follow-on task's first answer arrives with 0. Moving the ref number to 2
                // matches the frame WriteCommandToSndBuf built and lets the success branch advance
                // to 3.
                if (newTrNumber == 0 && this.IsFirstRecord == false)
                    newTrNumber += 2;

                switch (newTrNumber)
                {
                    case 0:
                        {
                            trMiddleResult = this.TaskSource.LoadDataFromBuf_TSAFE(
                                m_MonthOfRequestingRecordVar,
                                globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                        }
                    case 1:
                        {
                            trMiddleResult = this.TaskSource.LoadDataFromBuf_TSAFE(
                                m_RecsQuantityInMonthVar,
                                globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            if (trMiddleResult == TransactionResult.Done)
                            {
                                // Kept in a field so a follow-on task can copy it.
                                m_RecsQuantityInMonth = (uint)m_RecsQuantityInMonthVar.GetAsInt64;
                            }
                            break;
                        }
                    case 2:
                        {
                            trMiddleResult = this.TaskSource.LoadDataFromBuf_TSAFE(
                                m_IndexOfRequestingRecordVar,
                                globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                        }
                    case 3:
                        {
                            trMiddleResult = this.TaskSource.LoadDataFromBuf_TSAFE(
                                this.m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            if (trMiddleResult == TransactionResult.Done)
                            {
                                // 20 bytes are allocated but only the first 10 are filled, low
                                // byte first from each data word, so 0x1234 in the first word
                                // gives bytes 0x34 and 0x12. Bytes 10 to 19 stay zero.
                                m_EventParamValueData = new byte[2 * 5 * 2];
                                m_EventParamValueData[00] = (byte)((int)m_RER_ParamData1Var.GetAsInt32 & 0xFF);
                                m_EventParamValueData[01] = (byte)((int)m_RER_ParamData1Var.GetAsInt32 >> 8);
                                m_EventParamValueData[02] = (byte)((int)m_RER_ParamData2Var.GetAsInt32 & 0xFF);
                                m_EventParamValueData[03] = (byte)((int)m_RER_ParamData2Var.GetAsInt32 >> 8);
                                m_EventParamValueData[04] = (byte)((int)m_RER_ParamData3Var.GetAsInt32 & 0xFF);
                                m_EventParamValueData[05] = (byte)((int)m_RER_ParamData3Var.GetAsInt32 >> 8);
                                m_EventParamValueData[06] = (byte)((int)m_RER_ParamData4Var.GetAsInt32 & 0xFF);
                                m_EventParamValueData[07] = (byte)((int)m_RER_ParamData4Var.GetAsInt32 >> 8);
                                m_EventParamValueData[08] = (byte)((int)m_RER_ParamData5Var.GetAsInt32 & 0xFF);
                                m_EventParamValueData[09] = (byte)((int)m_RER_ParamData5Var.GetAsInt32 >> 8);
                            }
                            break;
                        }
                };

                if (trMiddleResult == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    // Success after the record read ends the task.
                    if (newTrNumber == 3)
                        newTrNumber = -1;
                    else
                        newTrNumber++;
                }
                else
                {
                    switch (trMiddleResult)
                    {
                        case TransactionResult.Done: //Если результат выполнения транзакции (Done то полное ОК)
                            break;
                        default: //Если то возникла ошибка: NoAnswer, CanceledByTimeLimit или CanceledByOwner
                            {
                                m_retryCnt++;
                                // With a limit of 3, NoAnswer ends the task on the third failure
                                // in a row, and ProtocolException on the second. Unlike the
                                // archive task, this task never touches the busy flag.
                                if ((trMiddleResult == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
                                    (trMiddleResult == TransactionResult.ProtocolException && m_retryCnt > 1))
                                {
                                    newTrNumber = -1;
                                }
                                break;
                            }
                    }
                }
                return trMiddleResult;
            }
        }
        #endregion
    }
}
