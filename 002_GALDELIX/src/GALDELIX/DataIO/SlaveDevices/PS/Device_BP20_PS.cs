/*
 * Defines the register map, alarm bit names, and archive and event readers for a BP20 pressure
 * sensor working as a processing station. The constructor lists the supported firmware versions.
 * LoadVersion_2015 then fills the bit-name tables and builds the variable groups, adding extra
 * registers when verID is 245 or higher. Archive records are read by
 * MyHPTask_ReadSingleArchRecord_Impl tasks that the IHasArchivesAndReports members queue; the
 * first read is kept in m_PrevArchTaskRef, and reads started through BeginReadNextArchiveRecord
 * copy its archive type, channel and callbacks. MyHPTask_ReadSingleEventRecord_Impl walks one
 * month of the event log, each follow-up task built from the previous one so it can skip selecting
 * the month and ask for the next index.
 */
using System;
using System.Collections.Generic;
using GALDELIX.DataIO;

namespace GALDELIX.DataIO.SlaveDevices.PS
{
    /// <summary>
    /// Класс для работы с датчиком давления BP20 в режиме Prossesing Station (ПС)
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_PS, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) }, FeaturesFlagsEnum.HasDeviceInfoReport | FeaturesFlagsEnum.AutoIdentificateFWVer)]
    internal class Device_BP20_PS : BP20Uni.Device_BP20Uni, IHasArchivesAndReports
    {
        /// <summary>
        /// Название устройства для DataIO ядра
        /// </summary>
        internal new const string C_DeviceName = "Датчик давления BP20";


        // Registers the supported firmware versions as pairs of display string and numeric id. 245
        // is also the threshold LoadVersion_2015 compares verID against to add the newer
        // registers.
        public Device_BP20_PS()
            : base(C_DeviceName, "PS BP-20")
        {
            mp_SupportedFWVersions = new KeyValuePair<string, int>[]
            {
                new KeyValuePair<string, int>("2.15", 215),
                new KeyValuePair<string, int>("2.45", 245),
            };
            // Index 0 points at the first entry, "2.15".
            m_UsedFWverIndex = 0;

            m_MyIdentityDeviceCode = 5;
        }

        // Builds everything that depends on the firmware. The four bit-name tables are filled
        // first, because the flag variables and AddCommonSettingsGroups take them as arguments.
        // The groups are then added in address order, and verID >= 245 switches on the registers
        // of firmware 2.45.
        protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
        {
            // The ranges and analog output groups below are bound to this variable through
            // PasswordVariableForWriteGroup, so it is made writable before they are built.
            writeParamsPasswordVar.CanWrite = true;

            #region Регистр управления
            // Each table has one entry per bit of a 32-bit register, with index equal to bit
            // number; null marks a bit with no text. Bit 31 only gets its label when the
            // application mode is Developer, otherwise it stays null like the unused bits.
            m_ControlRegisterCodesImpl = new string[32]	// вывод текста из описания ( $07 )
			{ "вкл. ведение архива", 
				null,  
				null, 
				null,
				"ВКЛ частотный выход",
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null, 
				"ВКЛ Токовый выход",
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				"Выход на http",
				"вкл. bluetooth при старте",
				"вкл. GSM при старте",
				"вкл. тест csd", 
				"вкл. тест gprs",
				this.m_Applicable == SoftwareApplicationEnum.Developer ? "(Р) вкл. Восстановление часов из архива" : null
			};
            #endregion

            #region Регистр кода ошибки 1 + "резерв"
            // Alarm bit names for archive records. It equals the current alarm table below except
            // that bits 24, 25 and 31 are null here.
            m_ArchiveAlarmCodesBitsImpl = new string[32]
			{ null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				"Неисправность ПП (общая)", 
				"Нет питания прибора", 
				"Нет связи с датчиком", 
				"Выход за пределы по температуре",
				"Выход за пределы по давлению", 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null, 
				"Ошибка токового выхода", 
				null,
				null,
				null
			};
            #endregion

            #region Регистр НС
            // Names for the alarm (НС) register; this table labels the "Код НС" flags variable of
            // the current values group.
            m_AlarmCodesBitsImpl = new string[32]
			{ null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				"Неисправность ПП (общая)", 
				"Нет питания прибора", 
				"Нет связи с датчиком", 
				"Выход за пределы по температуре",
				"Выход за пределы по давлению", 
				null, 
				null, 
				null, 
				"Сбой работы м/с FRAM",
				"Сбой работы м/с FLASH", 
				null, 
				null, 
				"Ошибка токового выхода", 
				null,
				null,
				"Общая неисправность ВР"
			};
            #endregion

            #region Регистр Общих тревог/НС
            // Matches the alarm table on bits 16–20, 24, 25 and 28, adds the alarm-limit bits 21,
            // 22, 26 and 27 and the two connection triggers 30 and 31, and gives bit 31 a
            // different label. It labels the three summary flag registers of firmware 2.45 and
            // supplies parameter names for alarm events in the event log.
            m_SummaryAlarmCodesBitsImpl = new string[32]
			{ null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				null, 
				null, 
				null,
				null, 
				"Неисправность ПП (общая)", 
				"Нет питания прибора", 
				"Нет связи с датчиком", 
				"Выход за пределы по температуре",
				"Выход за пределы по давлению", 
				"Тревога: давление ниже предела тревоги", 
				"Тревога: давление выше предела тревоги", 
				null, 
				"Сбой работы м/с FRAM",
				"Сбой работы м/с FLASH", 
				"Тревога: температура ниже предела тревоги", 
				"Тревога: температура выше предела тревоги",
				"Ошибка токового выхода", 
				null, 
				"Выход на связь по расписанию", 
				"Выход на связь по изменению состояния тревог"
			};
            // The active-alarm list is the summary table with bits 0, 30 and 31 left null; it goes
            // to AddCommonSettingsGroups together with the control register names.
            m_activeAlarmsFlags = new string[m_SummaryAlarmCodesBitsImpl.Length];
            for (int i = 0; i < m_SummaryAlarmCodesBitsImpl.Length; i++)
            {
                switch (i)
                {
                    // Bit 0 is null in the summary table as well; skipping it keeps the copy null
                    // there.
                    case 0: continue;
                    case 31: continue;	//только служебный бит ВР для записи и хранения в архиве для пользователя
                    case 30: continue;	//выход на связь по расписанию не может оказаться активным ни при каких условиях
                    default:
                        m_activeAlarmsFlags[i] = m_SummaryAlarmCodesBitsImpl[i]; break;
                }
            }
            #endregion


            #region Памяти для доступа к эл. регистрам в группе Текущие значения (Только для чтения)
            // The segment is the high 16 bits of the start address: 0x40000 >> 16 = 4. The value
            // each AddVariable returns becomes the next variable's address, so the call order is
            // the register layout and inserting a variable moves every later one.
            uint curAddress = 0x40000;
            GroupOfVariables grpCurrentValues = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Текущие значения");
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Давление", "МПа"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Температура", "°С"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_DateTime(curAddress, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время прибора"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, S_BytesOrder32, "Код НС", m_AlarmCodesBitsImpl));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Время работы", "сек"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Время простоя", "сек"));
            // The 64-bit serial number is shown as 16 hex digits ("X16").
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Integer(curAddress, S_UInt64Type, S_BytesOrder64, "Серийный номер", strFormatD: "X16"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Заводской номер"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Температура прибора", "°С"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Напряжения питания прибора", "мВ"));
            curAddress = grpCurrentValues.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Среднее давление за прошлые сутки", "МПа"));
            // Firmware 2.45 appends four registers after the common ones, so every address above
            // is the same for both versions.
            if (verID >= 245)
            {
                curAddress = grpCurrentValues.AddVariable(new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, S_BytesOrder32, "Общие активные тревоги и НС", m_SummaryAlarmCodesBitsImpl));
                curAddress = grpCurrentValues.AddVariable(new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, S_BytesOrder32, "Накопленное состояние тревог с момента последнего выхода на связь", m_SummaryAlarmCodesBitsImpl));
                curAddress = grpCurrentValues.AddVariable(new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, S_BytesOrder32, "Изменение состояния тревог с момента последнего выхода на связь", m_SummaryAlarmCodesBitsImpl));
                curAddress = grpCurrentValues.AddVariable(new SlaveVar_DateTime(curAddress, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время последнего успешного выхода на связь"));
            }
            // Read-only group: readable, not writable.
            grpCurrentValues.SetReadWriteAccess(true, false);
            this.GroupsOfVariables.Add(grpCurrentValues);
            #endregion

            // The command group exists only from firmware 2.45 on.
            if (verID >= 245)
            {
                #region Команды
                #region Память групп для передачи команд
                // Segment 3 is passed directly and each command has a fixed absolute address, not
                // the running curAddress, so the commands are not contiguous.
                GroupOfVariables grpCommands = new GroupOfVariables(SegmentCellType.Word, 3, "Команды");

                grpCommands.AddVariable(new SlaveVar_Integer(0x30020, S_UInt64Type, S_BytesOrder64, "Сброс даты/времени последнего успешного выхода на связь"));

                grpCommands.AddVariable(new SlaveVar_Integer(0x31200, S_UInt16Type, S_BytesOrder16, "Регистр подтверждения приема данных сервером", strFormatD: null));
                grpCommands.AddVariable(new SlaveVar_Integer(0x31201, S_UInt16Type, S_BytesOrder16, "Регистр завершения связи сервером", strFormatD: null));

                // Each enum variable lists the one value that may be written, with its label. A
                // new list is created for the second command instead of adding to the one already
                // handed to the first.
                SortedList<long, string> enumsImpl = new SortedList<long, string>();
                enumsImpl.Add(4, "Сброс счетчиков");
                grpCommands.AddVariable(new SlaveVar_Enums(0x3201E, SlaveVar_Enums.ValueTypes.E_UInt16, S_BytesOrder16, "Сброс счётчиков", enumsImpl));

                enumsImpl = new SortedList<long, string>();
                enumsImpl.Add(101, "Очистить");
                grpCommands.AddVariable(new SlaveVar_Enums(0x3220F, SlaveVar_Enums.ValueTypes.E_UInt16, S_BytesOrder16, "Очистка архива событий", enumsImpl));

                // Every command starts write-only. The loop then makes the first three readable:
                // the reset of the last-connection date/time and the two server registers. The two
                // enum commands stay write-only, and the VariablesCount bound keeps the loop
                // inside the list if fewer than three were added.
                grpCommands.SetReadWriteAccess(false, true);

                for (int i = 0; i < 3 && i < grpCommands.VariablesCount; i++)
                    grpCommands.VariablesList[i].CanRead = true;
                this.GroupsOfVariables.Add(grpCommands);
                #endregion
                #endregion
            }


            // Shared settings groups come from AddCommonSettingsGroups. It takes curAddress by
            // reference, but the ranges group below restarts from its own fixed address, so the
            // value it leaves is not used afterwards.
            this.AddCommonSettingsGroups(ref curAddress, verID, m_ControlRegisterCodesImpl, m_activeAlarmsFlags);


            #region Настройки диапазонов отображения
            // 0x31800 >> 16 = 3, so the ranges sit in segment 3. The group is readable and
            // writable, and writes are tied to the password variable.
            curAddress = 0x31800;
            m_DiapSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки диапазонов");
            m_DiapSettings.SetReadWriteAccess(true, true);
            m_DiapSettings.PasswordVariableForWriteGroup = this.writeParamsPasswordVar;

            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Мин. давление", "МПа"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Макс. давление", "МПа"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Дог. давление", "МПа"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Мин. давление тревоги", "МПа"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Макс. давление тревоги", "МПа"));
            // The user pressure correction is only mapped in producer mode. Otherwise curAddress
            // skips two words in its place, so the temperature and working-pressure addresses do
            // not depend on OnlyForProducer.
            if (this.OnlyForProducer)
            {
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Поправка давления пользователя", "МПа"));
            }
            else
            {
                curAddress += 2;
            }

            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Мин. температура", "°С"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Макс. температура", "°С"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Дог. температура", "°С"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Мин. температура тревоги", "°С"));
            curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Макс. температура тревоги", "°С"));

            // Working pressure limits are appended last, only for firmware 2.45 and later.
            if (verID >= 245)
            {
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Мин. рабочее давление", "МПа"));
                curAddress = m_DiapSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Макс. рабочее давление", "МПа"));
            }
            this.GroupsOfVariables.Add(m_DiapSettings);
            #endregion

            #region Настройки аналогового выхода
            // Analog output settings start at 0x31E00, again segment 3, and are writable under the
            // same password variable.
            curAddress = 0x31E00;
            GroupOfVariables grpAnalogOutputSettings = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки аналогового выхода");
            grpAnalogOutputSettings.SetReadWriteAccess(true, true);
            grpAnalogOutputSettings.PasswordVariableForWriteGroup = this.writeParamsPasswordVar;

            curAddress = grpAnalogOutputSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Тестовое значение тока", "мА"));
            curAddress = grpAnalogOutputSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Тестовое значение частоты 1", "Гц"));
            curAddress = grpAnalogOutputSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Тестовое значение частоты 2", "Гц"));
            curAddress = grpAnalogOutputSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Тестовое значение переменной частотного выхода 1"));
            curAddress = grpAnalogOutputSettings.AddVariable(new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Тестовое значение переменной частотного выхода 2"));

			// var serves both error codes. Each one's CanWrite is cleared right after it is added
			// and before var is reassigned, which overrides the group-wide write access set above.
			SlaveVar_Integer var;
			// "X8" shows the 16-bit code as eight hex digits with leading zeros.
			var = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Код ошибки частотного выхода 1", strFormatD: "X8");
            curAddress = grpAnalogOutputSettings.AddVariable(var);

            var.CanWrite = false;
            var = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Код ошибки частотного выхода 2", strFormatD: "X8");
            curAddress = grpAnalogOutputSettings.AddVariable(var);
            var.CanWrite = false;
            this.GroupsOfVariables.Add(grpAnalogOutputSettings);
            #endregion
        }


        #region IHasArchivesAndReports Members
        KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives
        {
            get { return S_SupportedArchives; }
        }

        KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels
        {
            get { return S_AvailableChannels; }
        }

        // Starts an archive read. It builds a first-read task with no record number, keeps it in
        // m_PrevArchTaskRef as the template for later BeginReadNextArchiveRecord calls, and queues
        // it. The built-in begin and done reports are turned on only for the callbacks the caller
        // left null.
        ulong IHasArchivesAndReports.BeginReadFirstArchiveRecord(
            ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            this.m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, true, archType, channelNum, archRecDT, null, trBeginCallback, trDoneCallback, tag);
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = (trBeginCallback == null);
            m_PrevArchTaskRef.EnableStandartReport_TrDone = (trDoneCallback == null);
            return this.AddTransactionTask(this.m_PrevArchTaskRef);
        }

        // Queues no task and returns 0.
        ulong IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return 0;
        }

        // Needs an earlier BeginReadFirstArchiveRecord: archive type, channel, callbacks and
        // report flags come from m_PrevArchTaskRef, which starts null, so calling this first
        // throws NullReferenceException. m_PrevArchTaskRef is not replaced here, so each follow-up
        // copies the first task's settings and only the date, record number and tag change. A
        // non-null recNumber leaves the date out of the task's request group.
        ulong IHasArchivesAndReports.BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag)
        {
            HighPriorityTask reportTask = new MyHPTask_ReadSingleArchRecord_Impl(this, false, m_PrevArchTaskRef.ArchRecordType, m_PrevArchTaskRef.ChannelNum, archRecDT, recNumber, m_PrevArchTaskRef.Callback_TransactionBegin, m_PrevArchTaskRef.Callback_TransactionDone, tag);
            reportTask.EnableStandartReport_TrBegin = m_PrevArchTaskRef.EnableStandartReport_TrBegin;
            reportTask.EnableStandartReport_TrDone = m_PrevArchTaskRef.EnableStandartReport_TrDone;
            return this.AddTransactionTask(reportTask);
        }

        // Reports are always offered, and the report form is built around this device.
        bool IHasArchivesAndReports.HasReports
        {
            get { return true; }
        }

        System.Windows.Forms.Form IHasArchivesAndReports.CreateAndGetReportsMakerForm()
        {
            return new GALDELIX.Forms.Devices.Form_Report_Universal(this);
        }


        KeyValuePair<uint, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType)
        {
            return S_AvailableChannels;
        }

        // No per-record variable list is supplied: both the list and the container are null.
        IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer)
        {
            recordContainer = null;
            return null;
        }

        SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable()
        {
            return this.Var_ContractHour;
        }

        // Returns no task; archive reads go through the Begin* members above.
        HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(
            HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return null;
        }
        #endregion


        // Bit-name tables and the active-alarm list, filled by LoadVersion_2015; each has 32
        // entries indexed by bit number. The summary table is also read by the event task to name
        // alarm parameters.
        private string[] m_activeAlarmsFlags;
        private string[] m_AlarmCodesBitsImpl;
        private string[] m_SummaryAlarmCodesBitsImpl;
        private string[] m_ArchiveAlarmCodesBitsImpl;

        private string[] m_ControlRegisterCodesImpl;

        // First-read archive task, used as the template for next-record reads; null until
        // BeginReadFirstArchiveRecord runs.
        private MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef = null;


#pragma warning disable 660, 661
        // Reads one archive record in two transactions. Transaction 0 writes the channel, the
        // archive type and either a record number or a date into the request registers.
        // Transaction 1 reads the record back. The device is flagged busy from the first request
        // until the task ends. The request group depends on whether a record number was given, and
        // the record group depends on the archive type.
        internal class MyHPTask_ReadSingleArchRecord_Impl : HPTask_ReadSingleArchRecord_Generic
        {
            /// <summary>
            /// NoAnswer ends the task once the shared failure counter reaches this value.
            /// </summary>
            readonly int m_MaxRetriesHPTr = 2; //2 и более
            private GroupOfVariables m_PreRequestDataGrp;

            public readonly string VolumePrecisionStr = "N3";
            public readonly int VolumePrecisionN = 3;



            private SlaveVar_DateTime m_RecordDTVar;
            private SlaveVar_Integer m_RecordNumberVar;
            public SlaveVar_Float T_C;
            public SlaveVar_Float P1_MPa;
            public SlaveVar_Integer AlarmCode;
            public SlaveVar_Integer ArchiveFlags;
            /// <summary>
            /// FirstVarOfNS_Index and EndVarOfNS_Index bound the alarm-duration variables in
            /// SingleRecGroupOfVariables: the first is inclusive and the end exclusive, 16 apart.
            /// </summary>
            public int FirstVarOfNS_Index;
            public int EndVarOfNS_Index;


            public MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3 src, bool isFirstRead, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, uint? recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
                : base(src, isFirstRead, null, _ArchRecordType, channelNum, _RequestedRecordDateTime, recNumber, trBeginCallback, trDoneCallback, tag)
            {
                TaskMaxTimeToLife_Sec = 15;
                // Alarm durations are labelled in seconds for minute archives and in minutes for
                // every other type.
                string unit_min_sec = (ArchRecordType == ArchiveTypeEnum.Minute) ?
                    "сек" : "мин";

                #region Группа для записи предварительных даных
                // The request group holds channel/type (0x2000, 32-bit) and record number
                // (0x2002). The requested date (0x2003) is added only when recNumber is null.
                // WriteCommandToSndBuf passes two values when requesting by number and three by
                // date, so the two places must stay in step.
                this.m_PreRequestDataGrp = new GroupOfVariables(SegmentCellType.Word, 3, 1);
                SlaveVar_Integer archIndAndTypeVar = new SlaveVar_Integer(0x2000, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер канала и тип архива", null, "X8");
                SlaveVar_Integer recordNumAddressVar = new SlaveVar_Integer(0x2002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи");
                SlaveVar_DateTime recordDTAddressVar = new SlaveVar_DateTime(0x2003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время запр. записи");
                this.m_PreRequestDataGrp.AddVariables(
                    archIndAndTypeVar,
                    recordNumAddressVar);
                if (recNumber == null) { this.m_PreRequestDataGrp.AddVariable(recordDTAddressVar); }
                this.m_PreRequestDataGrp.SetReadWriteAccess(true, true);
                #endregion

                // The record group reuses the request addresses: the record's date at 0x2003 and,
                // for Interval_ByRecNum, its number at 0x2002. The number is added first so that
                // it comes before the date in the group.
                this.SingleRecGroupOfVariables = new GroupOfVariables(SegmentCellType.Word, 3, 2);

                this.m_RecordDTVar = new SlaveVar_DateTime(0x2003, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи");
                if (_ArchRecordType == ArchiveTypeEnum.Interval_ByRecNum)
                {
                    m_RecordNumberVar = new SlaveVar_Integer(0x2002, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер записи");
                    SingleRecGroupOfVariables.AddVariables(m_RecordNumberVar);
                }
                SingleRecGroupOfVariables.AddVariables(m_RecordDTVar);

                // Measured values start at 0x2007 and are chained through the addresses
                // AddVariable returns.
                uint curAddress = 0x2007;
                curAddress = SingleRecGroupOfVariables.AddVariable(P1_MPa = new SlaveVar_Float(curAddress, BP20Uni.Device_BP20Uni.S_Float32Type, BP20Uni.Device_BP20Uni.S_BytesOrder32, "Давление", "МПа", stringFormat: "N6"));
                curAddress = SingleRecGroupOfVariables.AddVariable(T_C = new SlaveVar_Float(curAddress, BP20Uni.Device_BP20Uni.S_Float32Type, BP20Uni.Device_BP20Uni.S_BytesOrder32, "Температура", "°C", stringFormat: "N2"));
                curAddress = SingleRecGroupOfVariables.AddVariable(AlarmCode = new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt32Type, BP20Uni.Device_BP20Uni.S_BytesOrder32, "Код НС", strFormatD: "X8"));
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Количество точек"));

                // Without the record number, the group holds date, pressure, temperature, alarm
                // code and point count, so FirstVarOfNS_Index is 5; after 16 duration variables
                // EndVarOfNS_Index is 21. With Interval_ByRecNum both are one higher: 6 and 22.
                this.FirstVarOfNS_Index = SingleRecGroupOfVariables.VariablesCount;
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС ПП", unit_min_sec));
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Нет питания'", unit_min_sec));	// 'Нет питания прибора'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Нет связи с ПП'", unit_min_sec));	// 'Нет связи с датчиком'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'L1 > L1max или L1 < L1min'", unit_min_sec));	// 'Выход за пределы 1го'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'L2 > L2max или L2 < L2min'", unit_min_sec));	// 'Выход за пределы 2го'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Т > Tmax или T < Tmin'", unit_min_sec));	// 'Выход за пределы по температуре'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'P1 > P1max или P1 < P1min'", unit_min_sec));	// 'Выход за пределы по давлению'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'P2 > P2max или P2 < P2min'", unit_min_sec));	// 'Выход за пределы по давлениюсреднему'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'M1 > M1max или M1 < M1min'", unit_min_sec));// 'Ошибка сигнализации'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'M2 > M2max или M2 < M2min'", unit_min_sec));// 'Ошибка сигнализации'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'НС FRAM'", unit_min_sec));				// 'Ошибка м/с FRAM'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'НС FLASH'", unit_min_sec));				// 'Ошибка м/с FLASH'
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Резерв'", unit_min_sec));
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Резерв'", unit_min_sec));
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Резерв'", unit_min_sec));
                curAddress = SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Время НС 'Общий бит НС'", unit_min_sec));
                this.EndVarOfNS_Index = SingleRecGroupOfVariables.VariablesCount;
                // The archive flags follow the last duration variable and lie outside the NS index
                // range.
                curAddress = SingleRecGroupOfVariables.AddVariable(ArchiveFlags = new SlaveVar_Integer(curAddress, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Флаги архива", strFormatD: null));

            }

            /// <summary>
            /// Two transactions: 0 writes the request, 1 reads the record.
            /// </summary>
            internal override int? MaxTransactionsCount
            {
                get { return 2; }
            }


            /// <summary>
            /// Builds the frame for the current transaction and returns its length, or 0 when it
            /// could not be built. A negative transaction number is treated as 0.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                // Marks the device busy; ProcessAnswer clears the flag when the task ends, whether
                // it succeeded or gave up.
                this.TaskSource.m_DeviceBusy = true;
                trDescr = null;

                _MaxWaitAnswer_MS = this.TaskSource.IOTimings.MaxWaitAnswer_MS;
                int lengthToSend = 0;
                _FirstAnswerBlockSize = 0;
                if (trNumber < 0) { trNumber = 0; }

                bool isOk = false;
                if (trNumber == 0)
                {
                    // Запись номера канала и таблицы архива. Либо приоритета (получасовой или минутный, и тд)
                    uint archiveIndexAndType = 1;	//часовой
                    // Archive codes are Hour 1, Day 2, Month 3 and Interval_ByRecNum 4; any other
                    // type keeps the default 1.
                    switch (this.ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour: archiveIndexAndType = 1; break;
                        case ArchiveTypeEnum.Day: archiveIndexAndType = 2; break;
                        case ArchiveTypeEnum.Month: archiveIndexAndType = 3; break;
                        case ArchiveTypeEnum.Interval_ByRecNum: archiveIndexAndType = 4; break;
                    }
                    // The channel goes in the upper 16 bits and the code in the lower. For
                    // example, channel 2 with a Day archive gives (2 << 16) | 2 = 0x00020002.
                    archiveIndexAndType = ((uint)this.ChannelNum << 16) | archiveIndexAndType;
                    if (this.RequestedRecordNumber != null)
                    {	// через номер записи
                        // Two values, matching the two-variable request group built when a record
                        // number is given.
                        lengthToSend = this.TaskSource.MakeADU_WriteGroupOfVariables(this.m_PreRequestDataGrp, new object[] { archiveIndexAndType, (ushort)RequestedRecordNumber.Value }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);

                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и номера запрашиваемой записи ({2})...", this.ChannelNum, this.ArchRecordType, RequestedRecordNumber.Value);
                    }
                    else	// через дату
                    {
                        // Three values: the record-number word is written as 0 and the date
                        // follows.
                        lengthToSend = this.TaskSource.MakeADU_WriteGroupOfVariables(this.m_PreRequestDataGrp, new object[] { archiveIndexAndType, (ushort)0, RequestedRecordDateTime }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);

                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и даты/времени запрашиваемой записи ({2})...", this.ChannelNum, this.ArchRecordType, this.RequestedRecordDateTime);
                    }
                    isOk = lengthToSend != 0;
                }
                else if (trNumber == 1)
                {
                    // Reads the whole record group. The wait limit is forced to 1000 ms after the
                    // frame is built, replacing whatever IOTimings or the builder set.
                    isOk = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref lengthToSend, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, this.SingleRecGroupOfVariables);
                    trDescr = "Чтение данных архива...";
                    _MaxWaitAnswer_MS = 1000;
                }
                if (!isOk) return 0;
                return lengthToSend;
            }

            /// <summary>
            /// Loads the answer for the current transaction, then advances, retries or ends the
            /// task. The NoAnswer preset for an empty reply is replaced by the load result for
            /// transactions 0 and 1.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult lastTrRez = TransactionResult.Undefined;
                if (receivedBytes == 0) lastTrRez = TransactionResult.NoAnswer;

                switch (newTrNumber)
                {
                    case 0:
                        {
                            lastTrRez = TaskSource.LoadDataFromBuf_TSAFE(this.m_PreRequestDataGrp, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                        }
                    case 1:
                        {
                            lastTrRez = TaskSource.LoadDataFromBuf_TSAFE(this.SingleRecGroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            if (lastTrRez == TransactionResult.Done)
                            {
                                // The record number is taken from the reply only when a number was
                                // requested and the group has the number variable
                                // (Interval_ByRecNum). Otherwise the record's date is reported.
                                if (this.RequestedRecordNumber != null && m_RecordNumberVar != null) this.ReadedRecordNumber = (uint)m_RecordNumberVar.GetAsUInt64_Raw;
                                else ReadedRecordDateTime = m_RecordDTVar.VariableValue;
                            }
                            break;
                        }
                }

                // Success resets the failure counter and moves to the next transaction. After
                // transaction 1, newTrNumber becomes -1, which ends the task.
                if (lastTrRez == TransactionResult.Done)
                {
                    this.m_retryCnt = 0;
                    if (newTrNumber == 1)
                    {
                        newTrNumber = -1;
                    }
                    else newTrNumber++;
                }
                else if (lastTrRez != TransactionResult.Undefined)
                {
                    // The counter is shared by both transactions. NoAnswer ends the task at count
                    // 2, and so does ProtocolException (> 1). Any other failure leaves newTrNumber
                    // unchanged, so the same transaction repeats. For example, one missing reply
                    // gives count 1 and a retry; a second gives count 2 and -1.
                    m_retryCnt++;
                    if ((lastTrRez == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
                        (lastTrRez == TransactionResult.ProtocolException && m_retryCnt > 1))
                    {
                        newTrNumber = -1;
                    }
                }

                // Every ending, success or failure, releases the busy flag set in
                // WriteCommandToSndBuf.
                if (newTrNumber < 0)
                {
                    this.TaskSource.m_DeviceBusy = false;
                }

                return lastTrRez;
            }
        }

        // Reads one record of the event log for a given month. A first task runs four
        // transactions: write the month number, read how many events it holds, write the event
        // index, read the event. A follow-up task is built from the previous one, starts at the
        // index write and asks for the index after the last one read. The RER_* properties turn
        // the loaded record into date, event text, parameter name and value.
        internal class MyHPTask_ReadSingleEventRecord_Impl : HighPriorityTask
        {
            /// <summary>
            /// NoAnswer ends the task at the third failure.
            /// </summary>
            readonly int m_MaxRetriesHPTr = 3; //2 и более
            /// <summary>
            /// Event index to request: 1 for a first task, and the last loaded index plus one for a
            /// follow-up.
            /// </summary>
            public uint m_ToReadRecNumInMonth = 1;

            public readonly bool IsFirstRecord;
            public readonly int m_MonthNum;
            /// <summary>
            /// Event count read in transaction 1 and passed on to follow-up tasks.
            /// </summary>
            public uint m_RecsQuantityInMonth;
            public SlaveVar_Integer m_RecsQuantityInMonthVar;
            public SlaveVar_Integer m_MonthOfRequestingRecordVar;
            public SlaveVar_Integer m_IndexOfRequestingRecordVar;
            /// <summary>
            /// Null until the index variable has been loaded. Both the index write and the record
            /// read load it.
            /// </summary>
            public uint? RER_IndexOfRecord
            {
                get { if (m_IndexOfRequestingRecordVar.IsLoaded) return (uint)m_IndexOfRequestingRecordVar.GetAsInt64; else return null; }
            }

            private GroupOfVariables m_ReadedEventRecord;
            private SlaveVar_DateTime m_RER_RecordDateTimeVar;
            private SlaveVar_Integer m_RER_EventCodeVar;
            private SlaveVar_Integer m_RER_ParamCodeVar;
            private SlaveVar_Integer m_RER_ParamData1Var, m_RER_ParamData2Var, m_RER_ParamData3Var, m_RER_ParamData4Var, m_RER_ParamData5Var;
            /// <summary>
            /// Parameter bytes packed from the five data words after a record is read. It stays
            /// null until then, which makes RER_ParamValue null.
            /// </summary>
            private byte[] m_EventParamValueData;

            /// <summary>
            /// Maps event codes 1–9 to text. Any other code gives an "unknown event" string with
            /// the number, so the result is never null.
            /// </summary>
            private static string GetEventStrByCode(int eventCode)
            {
                string eventStr = null;	//допустим и null - если не будет выяснено
                switch (eventCode)
                {
                    default: eventStr = "Неизвестное событие. Код " + eventCode; break;

                    case 1: eventStr = "Очистка архива событий"; break;
                    case 2: eventStr = "Служебное событие"; break;
                    case 3: eventStr = "Включение питания"; break;
                    case 4: eventStr = "Изменение настроек"; break;
                    case 5: eventStr = "Сброс настроек"; break;
                    case 6: eventStr = "Обновление ПО"; break;
                    case 7: eventStr = "Очистка архива данных"; break;
                    case 8: eventStr = "Возникновение тревоги"; break;
                    case 9: eventStr = "Восстановление состояния после тревоги"; break;
                }
                return eventStr;
            }

            /// <summary>
            /// Names the event parameter; code 0 means the event has none. For alarm events 8 and 9
            /// the code is a bit number in the summary alarm table; for example, 20 gives the
            /// pressure out-of-range text. A bit with a null entry yields null, and a code outside
            /// 0–31 keeps the fallback. For power-on (3) the code is a reset cause. Other events
            /// use the settings code table.
            /// </summary>
            private string GetParamNameByCode(int eventCode, int paramCode)
            {
                string paramName = null;	//допустим и null - если не будет выяснено
                if (paramCode == 0) return null;	//если нет параметра

                if (eventCode == 8 || eventCode == 9)
                {
                    paramName = "Код " + eventCode;
                    Device_BP20_PS device = TaskSource as Device_BP20_PS;
                    if (device!=null && device.m_SummaryAlarmCodesBitsImpl != null && paramCode >= 0 && paramCode < device.m_SummaryAlarmCodesBitsImpl.Length)
                    {
                        paramName = device.m_SummaryAlarmCodesBitsImpl[paramCode];
                    }
                }
                else if (eventCode == 3)
                {
                    // Only the seven single-bit causes are named; a combination such as 0x0003
                    // falls to the numbered default.
                    switch (paramCode)
                    {
                        case 0x0020 : paramName = "Сброс ядра"; break;
                        case 0x0010 : paramName = "Сброс от WDT"; break;
                        case 0x0008 : paramName = "Внешний сброс"; break;
                        case 0x0040 : paramName = "Программный сброс"; break;
                        case 0x0001 : paramName = "Включение питания"; break;
                        case 0x0002 : paramName = "Сбой питания 3,3В"; break;
                        case 0x0004 : paramName = "Сбой питания 1,8В"; break;
                        default: paramName = "Неизвестная причина сброса №" + paramCode; break;
                    }
                }
                else
                {
                    paramName = "Неизвестный параметр: код " + paramCode;
                    // The fallback text is set first and replaced when the code is in the table.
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
                        case 0x100a: paramName = "Время активности заставки"; break;
                        case 0x100b: paramName = "Минимальная Частота частотного выхода 1"; break;
                        case 0x100c: paramName = "Максимальная Частота частотного выхода 1"; break;
                        case 0x100d: paramName = "Максимальное значение переменной частотного выхода 1"; break;
                        case 0x100e: paramName = "Импульсный фактор частотного выхода 1"; break;
                        case 0x100f: paramName = "Смещение Частоты частотного выхода 1"; break;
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
                        case 0x1805: paramName = "Мин. температура"; break;
                        case 0x1806: paramName = "Макс. температура"; break;
                        case 0x1807: paramName = "Дог. температура"; break;
                        case 0x1808: paramName = "Мин. давление"; break;
                        case 0x1809: paramName = "Макс. давление"; break;
                        case 0x180A: paramName = "Дог. давление"; break;
                        case 0x181C: paramName = "Мин. аварийное давление"; break;
                        case 0x181D: paramName = "Макс. аварийное давление"; break;
                        case 0x1823: paramName = "Мин. температура тревоги "; break;
                        case 0x1824: paramName = "Макс. температура тревоги "; break;
                        case 0x182C: paramName = "Заводской номер"; break;
                    }
                }
                return paramName;
            }
            /// <summary>
            /// Turns the parameter bytes into text. Alarm events read a float from the first 8-byte
            /// block, and reset events give null. Settings use a float for the listed ranges, a
            /// date-time for 0x1001, and the 32-bit word value for any other non-zero code.
            /// </summary>
            private static string GetParamValueByTypeFromRAWData(int eventCode, int paramCode, byte[] rawData)
            {
                string paramValue = null;

                if (eventCode == 9 || eventCode == 8) //Значения Время НС/Накопл время
                {
                    Convert8BytesBlock val = new Convert8BytesBlock();
                    val.LoadBytes_8(rawData, 0);
                    paramValue = val.Float0.ToString();
                }
                else if (eventCode == 3) //Причина сброса
                {
                }
                else
                {
                    Convert8BytesBlock stringBytesHolder = new Convert8BytesBlock();
                    stringBytesHolder.LoadBytes_8(rawData, 0);

                    // Inclusive code ranges whose stored value is a float.
                    if (    (0x100B <= paramCode && paramCode <= 0x101A) //Значения частотных выходов
                            || (0x1025 <= paramCode && paramCode <= 0x102A)	//Значения токового выхода
                            || (0x1800 <= paramCode && paramCode <= 0x180B)	//Границы тревог и диапазонов
                            || (0x3001 <= paramCode && paramCode <= 0x3040) //Границы тревог Р1 и Р2
                        )
                    {
                        paramValue = stringBytesHolder.Float0.ToString();
                    }
                    else if (paramCode == 0x1001) //Дата/время прибора, *auto* - время и дата должны быть в бинарном представлении в занк регистра
                    {
                        // Byte positions follow the way ProcessAnswer packs the data words, low
                        // byte first. Seconds are the high byte of word 1, minutes and hours are
                        // word 2, the year is word 3 as a whole, and month and day are the low and
                        // high bytes of word 4. The output reads day.month.year
                        // hours:minutes:seconds.
                        paramValue = string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", rawData[7], rawData[6], (rawData[5] << 8) | rawData[4], rawData[3], rawData[2], rawData[1]);
                    }
                    else if (paramCode != 0)
                    { paramValue = stringBytesHolder.DWord0.ToString(); }
                }
                return paramValue;
            }

            /// <summary>
            /// Month selection, event count and event index registers sit at fixed addresses in
            /// segment 3, and the count is read-only. The record group also contains the index
            /// variable, so reading a record reloads the index the next task continues from.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(Device_BP20_PS src, int _MonthNum, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
                : base(src, null, trBeginCallback, trDoneCallback, null)
            {
                IsFirstRecord = true;
                TaskMaxTimeToLife_Sec = 15;
                this.m_MonthNum = _MonthNum;
                this.m_MonthOfRequestingRecordVar = new SlaveVar_Integer(0x32200, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Номер месяца");
                this.m_RecsQuantityInMonthVar = new SlaveVar_Integer(0x32201, SlaveVar_Integer.ValueTypes.UInt16, BytesOrder.BE2_21, "Кол-во событий в месяце");
                this.m_IndexOfRequestingRecordVar = new SlaveVar_Integer(0x32202, SlaveVar_Integer.ValueTypes.UInt32, BytesOrder.BE4_4321, "Номер события в месяце");

                this.m_MonthOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                this.m_RecsQuantityInMonthVar.CellStoreType = SegmentCellType.Word;
                this.m_IndexOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                this.m_MonthOfRequestingRecordVar.SetReadWriteAccess(true, true);
                this.m_RecsQuantityInMonthVar.SetReadWriteAccess(true, false);
                this.m_IndexOfRequestingRecordVar.SetReadWriteAccess(true, true);

                m_ReadedEventRecord = new GroupOfVariables(SegmentCellType.Word, 3, 2);
                m_ReadedEventRecord.SetReadWriteAccess(true, true);

                m_ReadedEventRecord.AddVariable(m_IndexOfRequestingRecordVar);

                m_ReadedEventRecord.AddVariable(m_RER_EventCodeVar = new SlaveVar_Integer(0x2204, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Код события"));
                m_ReadedEventRecord.AddVariable(m_RER_RecordDateTimeVar = new SlaveVar_DateTime(0x2205, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время записи"));

                m_ReadedEventRecord.AddVariable(m_RER_ParamCodeVar = new SlaveVar_Integer(0x2209, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Код параметра"));

                m_ReadedEventRecord.AddVariable(m_RER_ParamData1Var = new SlaveVar_Integer(0x220A, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData2Var = new SlaveVar_Integer(0x220B, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData3Var = new SlaveVar_Integer(0x220C, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData4Var = new SlaveVar_Integer(0x220D, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData5Var = new SlaveVar_Integer(0x220E, BP20Uni.Device_BP20Uni.S_UInt16Type, BP20Uni.Device_BP20Uni.S_BytesOrder16, "Данные"));
            }

            /// <summary>
            /// Конструктор для чтения следующей записи
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(MyHPTask_ReadSingleEventRecord_Impl prevTask)
                : base(prevTask.TaskSource, null, prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone, null)
            {
                // A follow-up task takes over the previous task's variables and record group
                // instead of creating new ones, and skips the month transactions.
                IsFirstRecord = false;
                TaskMaxTimeToLife_Sec = 15;
                this.m_MonthNum = prevTask.m_MonthNum;

                this.m_RecsQuantityInMonth = prevTask.m_RecsQuantityInMonth;
                this.m_MonthOfRequestingRecordVar = prevTask.m_MonthOfRequestingRecordVar;
                this.m_RecsQuantityInMonthVar = prevTask.m_RecsQuantityInMonthVar;
                this.m_IndexOfRequestingRecordVar = prevTask.m_IndexOfRequestingRecordVar;
                
                // инкремент, дабы точно не получить архивную запись, за адрес которой следует ответ прибора
                if (this.m_RecsQuantityInMonthVar.IsLoaded)	
                {
                    // For example, if the previous task loaded index 4, this task requests 5. The
                    // check is on the count variable, which only a first task's transaction 1
                    // loads; if it was never loaded, the index stays 1.
                    m_ToReadRecNumInMonth = (uint)this.m_IndexOfRequestingRecordVar.GetAsInt64;
                    m_ToReadRecNumInMonth++;
                }

                // m_EventParamValueData is not carried over, so RER_ParamValue stays null until
                // this task reads its own record.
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
            /// Up to four transactions; a follow-up task uses only 2 and 3.
            /// </summary>
            internal override int? MaxTransactionsCount
            {
                get { return 4; }
            }

            public System.DateTime? RER_RecordDateTime
            {
                get
                {
                    if (!m_RER_RecordDateTimeVar.IsLoaded) return null;
                    return m_RER_RecordDateTimeVar.VariableValue;
                }
            }
            public string RER_EventString
            {
                get
                {
                    if (!m_RER_EventCodeVar.IsLoaded) return null;
                    return GetEventStrByCode(m_RER_EventCodeVar.GetAsInt32);
                }
            }
            /// <summary>
            /// Only the parameter code is checked for being loaded; the event code is read
            /// alongside it.
            /// </summary>
            public string RER_ParamName
            {
                get
                {
                    if (!m_RER_ParamCodeVar.IsLoaded) return null;
                    return GetParamNameByCode(m_RER_EventCodeVar.GetAsInt32, m_RER_ParamCodeVar.GetAsInt32);
                }
            }
            /// <summary>
            /// Uses the bytes packed by this task's last successful record read.
            /// </summary>
            public string RER_ParamValue
            {
                get
                {
                    if (m_EventParamValueData != null)
                        return GetParamValueByTypeFromRAWData(m_RER_EventCodeVar.GetAsInt32, m_RER_ParamCodeVar.GetAsInt32, m_EventParamValueData);
                    return null;
                }
            }


            /// <summary>
            /// A negative number starts at 0. For a follow-up task, transaction 0 becomes 2, so the
            /// month write and count read are skipped. ProcessAnswer applies the same shift so that
            /// each reply is loaded into the variable that was requested.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNumber = _trNumber;
                trDescr = null;
                int lengthToSend = 0;
                _FirstAnswerBlockSize = 0;
                if (trNumber < 0) { trNumber = 0; }
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                bool isOk = false;
                #region Код проверяющий была ли передана запись архива выше
                if (trNumber == 0 && !IsFirstRecord) { trNumber += 2; }
                #endregion
                switch (trNumber)
                {
                    case 0:
                        // The month number is written as a 16-bit value.
                        lengthToSend = TaskSource.MakeADU_WriteVariable(m_MonthOfRequestingRecordVar, (ushort)m_MonthNum, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        isOk = lengthToSend > 0;
                        trDescr = "Запись номера месяца...";
                        break;
                    case 1:
                        isOk = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref lengthToSend, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_RecsQuantityInMonthVar);
                        trDescr = "Чтение кол-ва записей в месяце...";
                        break;
                    case 2:
                        // Writes the index to request; ProcessAnswer loads the reply back into the
                        // same variable.
                        lengthToSend = TaskSource.MakeADU_WriteVariable(m_IndexOfRequestingRecordVar, m_ToReadRecNumInMonth, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        isOk = lengthToSend > 0;
                        trDescr = "Запись номера события (" + m_ToReadRecNumInMonth + ") за месяц...";
                        break;
                    case 3:
                        isOk = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref lengthToSend, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_ReadedEventRecord);
                        trDescr = "Запрос сведений...";
                        break;
                }
                if (!isOk) return 0;
                return lengthToSend;
            }

            /// <summary>
            /// newTrNumber is passed by reference, so the shift for follow-up tasks is written back
            /// and the task continues from 2.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult lastTrRez = TransactionResult.Undefined;
                if (receivedBytes == 0) lastTrRez = TransactionResult.NoAnswer;
                #region Код проверяющий была ли передана запись архива выше
                if (newTrNumber == 0 && !IsFirstRecord) { newTrNumber += 2; }
                #endregion
                switch (newTrNumber)
                {
                    case 0:
                        lastTrRez = TaskSource.LoadDataFromBuf_TSAFE(m_MonthOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1:
                        lastTrRez = TaskSource.LoadDataFromBuf_TSAFE(m_RecsQuantityInMonthVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (lastTrRez == TransactionResult.Done)
                        {
                            m_RecsQuantityInMonth = (uint)m_RecsQuantityInMonthVar.GetAsInt64;
                        }
                        break;
                    case 2:
                        lastTrRez = TaskSource.LoadDataFromBuf_TSAFE(m_IndexOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 3:
                        lastTrRez = TaskSource.LoadDataFromBuf_TSAFE(m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (lastTrRez == TransactionResult.Done)
                        {
                            #region Сборка полученных данных в массив
                            // The five 16-bit data words are packed low byte first into bytes 0–9;
                            // for example, a word 0x1234 gives 0x34 then 0x12. Bytes 10–19 stay
                            // zero.
                            m_EventParamValueData = new byte[20];
                            m_EventParamValueData[0] = (byte)(m_RER_ParamData1Var.GetAsInt32 & 0x00ff);
                            m_EventParamValueData[1] = (byte)(m_RER_ParamData1Var.GetAsInt32 >> 8);
                            m_EventParamValueData[2] = (byte)(m_RER_ParamData2Var.GetAsInt32 & 0x00ff);
                            m_EventParamValueData[3] = (byte)(m_RER_ParamData2Var.GetAsInt32 >> 8);
                            m_EventParamValueData[4] = (byte)(m_RER_ParamData3Var.GetAsInt32 & 0x00ff);
                            m_EventParamValueData[5] = (byte)(m_RER_ParamData3Var.GetAsInt32 >> 8);
                            m_EventParamValueData[6] = (byte)(m_RER_ParamData4Var.GetAsInt32 & 0x00ff);
                            m_EventParamValueData[7] = (byte)(m_RER_ParamData4Var.GetAsInt32 >> 8);
                            m_EventParamValueData[8] = (byte)(m_RER_ParamData5Var.GetAsInt32 & 0x00ff);
                            m_EventParamValueData[9] = (byte)(m_RER_ParamData5Var.GetAsInt32 >> 8);
                            #endregion
                        }
                        break;
                }

                // Success resets the counter. After transaction 3, the task ends with -1.
                if (lastTrRez == TransactionResult.Done)
                {
                    this.m_retryCnt = 0;
                    if (newTrNumber == 3)
                    {
                        newTrNumber = -1;
                    }
                    else newTrNumber++;
                }
                else if (lastTrRez != TransactionResult.Undefined)
                {
                    // NoAnswer ends the task at the third failure and ProtocolException at the
                    // second; other failures repeat the same transaction.
                    m_retryCnt++;
                    if ((lastTrRez == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr) ||
                        (lastTrRez == TransactionResult.ProtocolException && m_retryCnt > 1))
                    {
                        newTrNumber = -1;
                    }
                }

                return lastTrRez;
            }
        }
#pragma warning restore 660, 661

    }
}
