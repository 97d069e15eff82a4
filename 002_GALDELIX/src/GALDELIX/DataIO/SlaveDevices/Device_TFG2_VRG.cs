/*
 * Defines a Modbus slave device whose constructor registers one firmware map version, whose
 * LoadVersion_2015 lays out every register group for that map id, and whose nested report task
 * reads and parses the device identification block. Register addresses are 32-bit values: the
 * upper 16 bits select the segment and the lower 16 bits the cell. Most groups are built by
 * feeding each AddVariable result into the next variable, so declaration order fixes the register
 * layout. The report task fills name, serial number and firmware version, then reports a detected
 * map version string equal to the one the constructor pairs with id 100, which links
 * identification to the map LoadVersion_2015 builds.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace GALDELIX.DataIO.SlaveDevices {
    /// <summary>
    /// The two form types and the feature flags are handed to the attribute; the device info report
    /// flag is backed here by GetDeviceReportTask, and firmware identification by LoadRawInfo
    /// setting the detected version.
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_TFG, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) }, FeaturesFlagsEnum.HasDeviceInfoReport | FeaturesFlagsEnum.AutoIdentificateFWVer)]
    class Device_TFG2_VRG : SlaveDevice_UniModbus {
        // Used twice: paired with map id 100 in the constructor and reported by LoadRawInfo as the
        // detected version, so the two uses must stay equal for a detected device to select the
        // map built below.
        internal const string C_DeviceVer_700 = "7.19.2.48";
        internal const string C_DeviceName = "Вычислитель объёма TFG";

        // Builds groups only for verID 100, the single id the constructor registers; any other id
        // adds nothing to GroupsOfVariables. Inserting, removing or resizing a chained variable
        // shifts every later address chained from it, including those in following groups that
        // keep using cellAddr.
        protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp) {
           
            if (verID == 100) {
                uint cellAddr;

                #region 0-я группа 
                // Address packing example: 0x4_5000 >> 16 gives segment 4, and the low word 0x5000
                // is the first cell of the live values.
                cellAddr = 0x4_5000u;
                m_curValues_VRG = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), "Мгновенные значения");
                // The value AddVariable returns becomes the next variable's address, so the
                // fourteen values through the warning word sit back to back; the AutoUpdateOptions
                // strings are short captions given only to selected values.
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Qst = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Расход приведенный к стандартным условиям", "м³/ч"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qст, м³/ч")});
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Diapazon = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Номер диапазона"));
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Pizb = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Избыточное давление газа", "МПа"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pизб, МПа")});
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Pabs = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Абсолютное давление газа", "МПа"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pабс, МПа")});
                cellAddr = m_curValues_VRG.AddVariable(m_Var_T = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Температура газа", "°С"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("T, °С")});
                cellAddr = m_curValues_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Температура анемометра", "°С"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Tа, °С")});
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Delta = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Дельта", "°С"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("∆T, °С")});
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Rej = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Число Рейнольдса"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Re")});
                cellAddr = m_curValues_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "MgnModBus.Up"));
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Anem_I = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Ток термоанемометра", "мА"));
                cellAddr = m_curValues_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Сопротивление термометра", "Ом"));
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Anem_U = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Напряжение термоанемометра", "В"));
                // The "X8" format shows the alarm word as eight hex digits, e.g. a value of 0x1A
                // is displayed as 0000001A.
                cellAddr = m_curValues_VRG.AddVariable(m_Var_Alarms = new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "32-битное слово НС", null, "X8"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС") });
                cellAddr = m_curValues_VRG.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "32-битное слово предупреждений", null, "X8"){ AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код ПР") });
                // Live values are given read access only, so this group accepts no writes.
                m_curValues_VRG.SetReadWriteAccess(true, false);
                GroupsOfVariables.Add(m_curValues_VRG);
                #endregion
                
                string grGroupName;
                #region 1-я группа 
                // Group titles are a shared prefix, a NUL character, then the subgroup title; the
                // prefix in grGroupName is reused by every following group until it is reassigned.
                grGroupName = "Настройки\0";
                cellAddr = 0x3_4000u;
                // System settings start at cell 0x4000 of segment 3; the password cell 0x3_4009
                // and the fixed archive-read cells 0x400A and 0x400B fall inside the same segment.
                GroupOfVariables gSystem = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Системные");
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Начало суток (час)"));
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Расчётные сутки"));
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "dTimeArhive"));
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "lengthRecArhive"));
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Количество каналов для архивации"));
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Log_N"));
                cellAddr = gSystem.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Номер ПП"));
                // The control register is 32-bit and is displayed as eight hex digits like the
                // alarm words.
                cellAddr = gSystem.AddVariable(m_Var_ControlReg = new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "Управляющий регистр", null, "X8"));
                // Ten cells are passed over without declaring variables, so the device date/time
                // is placed after that gap; changing the number moves the date/time cell.
                cellAddr += 10u;
                cellAddr = gSystem.AddVariable(new SlaveVar_DateTime(cellAddr, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время по прибору"));
                gSystem.SetReadWriteAccess(true, true);
                // Writes to this group are tied to the password variable set up in the
                // constructor; the same assignment is repeated for the archive-read, flow-range
                // and gas-mix groups, while the parameter and correction groups further down get
                // none.
                gSystem.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                GroupsOfVariables.Add(gSystem);

                // Uses fixed cell addresses in segment 0x0003 instead of the running cellAddr and
                // discards the AddVariable results, so this group stays put if the system group's
                // layout changes and does not disturb the chain.
                GroupOfVariables gArchRead = new GroupOfVariables(SegmentCellType.Word, 0x0003, grGroupName + "Для чтения архивов");
                gArchRead.AddVariable(new SlaveVar_Integer(0x400Au, S_UInt16Type, S_BytesOrder16, "Номер архива"));
                gArchRead.AddVariable(new SlaveVar_DateTime(0x400Bu, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время архивной записи"));
                gArchRead.AddVariable(new SlaveVar_Integer(0x4022u, S_UInt32Type, S_BytesOrder32, "Номер события"));
                gArchRead.SetReadWriteAccess(true, true);
                gArchRead.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                GroupsOfVariables.Add(gArchRead);

                // Restarts the chain at 0x3_4024; from here the gas-mix, main, sensor, info and
                // correction groups each start where the previous one ended.
                cellAddr = 0x3_4024u;
                GroupOfVariables gRanges = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Диапазоны расхода");
                cellAddr = gRanges.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Минимальный расход", "м³/ч"));
                cellAddr = gRanges.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Максимальный расход", "м³/ч"));
                cellAddr = gRanges.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Порог отсечки по расходу", "м³/ч"));
                cellAddr = gRanges.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Договорной расход", "м³/ч"));
                cellAddr = gRanges.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Договорной минимальный расход", "м³/ч"));
                gRanges.SetReadWriteAccess(true, true);
                gRanges.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                GroupsOfVariables.Add(gRanges);

                // No new start address: gas composition follows directly after the five flow-range
                // floats, and its segment comes from the running address, still 3.
                m_settings_GasMix = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Состав газа");
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Metan = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Метан", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Etan = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Этан", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Propan = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Пропан", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Butan1 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Бутан", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Pentan1 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Пентан", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Azot = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Азот", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_CO2 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "CO2", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Oxigen = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Кислород", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_H2S = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Сероводород", "%"));
                cellAddr = m_settings_GasMix.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Humidity", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Butan2 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "N_butan", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Pentan2 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "N_pentan", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_Var_GM_Gexan = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Гексан", "%"));
                cellAddr = m_settings_GasMix.AddVariable(m_GasMixDensityVar = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Плотность газа", "кг/м³"));
                m_settings_GasMix.SetReadWriteAccess(true, true);
                // After the group-wide read/write call, only the density is switched back to
                // read-only, leaving the composition percentages writable.
                m_GasMixDensityVar.CanWrite = false;
                m_settings_GasMix.PasswordVariableForWriteGroup = writeParamsPasswordVar;
                GroupsOfVariables.Add(m_settings_GasMix);
                #endregion

                #region 2-я группа 
                // Prefix changes for the next three groups, while the address chain continues from
                // the end of the gas composition.
                grGroupName = "Параметры ПП\0";
                // The main pipeline parameters are writable but are not tied to the password
                // variable.
                GroupOfVariables gMain = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Основные");
                cellAddr = gMain.AddVariable(m_Var_Dy = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Диаметр трубы (внутр.)", "мм"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Барометрическое давление", "мм.рт.ст."));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Договорное давление", "МПа"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Договорная температура", "°С"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.Rndog"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.dTdog"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.KdT"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Максимальная температура", "°С"));
                cellAddr = gMain.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Минимальная температура", "°С"));
                gMain.SetReadWriteAccess(true, true);
                GroupsOfVariables.Add(gMain);

                // Sensor coefficients continue the chain straight after the nine main floats.
                GroupOfVariables gDD = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Параметры ДД");
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.Up_max"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.Up_min"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.UncMaxDD"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.UncMinDD"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.PmaxU"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.PminU"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.Ip_max"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.Ip_min"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.IncMaxDD"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.IncMinDD"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.PmaxI"));
                cellAddr = gDD.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.PminI"));
                gDD.SetReadWriteAccess(true, true);
                GroupsOfVariables.Add(gDD);
                
                GroupOfVariables gIspInfo = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Сведения о ПП");
                cellAddr = gIspInfo.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, ">KoefPP.NetworkAdress"));
                cellAddr = gIspInfo.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, ">KoefPP.driveReg", null, "X8"));
                // The serial-number string is also kept in m_IspSerialNumber so it can be reached
                // outside the group list.
                cellAddr = gIspInfo.AddVariable(m_IspSerialNumber = new SlaveVar_String_ACSII(cellAddr, 20, false, true, ">KoefPP.Серийный номер"));
                cellAddr = gIspInfo.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.vMPO"));
                cellAddr = gIspInfo.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, ">KoefPP.vPO"));
                cellAddr = gIspInfo.AddVariable(new SlaveVar_String_ACSII(cellAddr, 20, false, true, ">KoefPP.NameDevice"));
                cellAddr = gIspInfo.AddVariable(new SlaveVar_String_ACSII(cellAddr, 20, false, true, ">KoefPP.DateProduction"));
                cellAddr = gIspInfo.AddVariable(new SlaveVar_String_ACSII(cellAddr, 20, false, true, ">KoefPP.Producer"));
                gIspInfo.SetReadWriteAccess(true, true);
                GroupsOfVariables.Add(gIspInfo);

                // The prefix returns to the settings title, so the correction group is listed with
                // the settings groups even though its cells follow the info group in the address
                // chain.
                grGroupName = "Настройки\0";
                m_popravki_VRG = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Коррекция");
                // The first two correction coefficients are kept in m_Var_X1 and m_Var_X2; the
                // rest are reachable only through the group.
                cellAddr = m_popravki_VRG.AddVariable(m_Var_X1 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Qk"));
                cellAddr = m_popravki_VRG.AddVariable(m_Var_X2 = new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Qb"));
                cellAddr = m_popravki_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Tk"));
                cellAddr = m_popravki_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Tb"));
                cellAddr = m_popravki_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "TAk"));
                cellAddr = m_popravki_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "TAb"));
                cellAddr = m_popravki_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Pk"));
                cellAddr = m_popravki_VRG.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, "Pb"));
                m_popravki_VRG.SetReadWriteAccess(true, true);
                GroupsOfVariables.Add(m_popravki_VRG);
                #endregion

                #region 3-я группа 
                grGroupName = "Аппроксимация\0";
                // The approximation tables get their own start address, 0x3_40B4, instead of
                // continuing the chain.
                cellAddr = 0x3_40B4u;
                // Six sections of eight floats each give 48 variables named by suffix index, e.g.
                // Rej_0 to Rej_7, then A_0 to A_7; because the address chains across sections, the
                // A table starts right after the last Rej float, and reordering sections moves
                // their cells.
                foreach (var sect in new KeyValuePair<string, string>[] {
                    new KeyValuePair<string, string>("Число Рейнольдса", "Rej_"),
                    new KeyValuePair<string, string>("Коэффициенты A", "A_"),
                    new KeyValuePair<string, string>("Коэффициенты N", "N_"),
                    new KeyValuePair<string, string>("Коэффициенты B", "B_"),
                    new KeyValuePair<string, string>("Коэффициенты K", "K_"),
                    new KeyValuePair<string, string>("Диап. по давлению", "P_"),
                }) {
                    // Each section becomes its own group under the shared prefix, with the segment
                    // taken from the current chained address.
                    GroupOfVariables gv = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + sect.Key);
                    for (int i = 0; i < 8; i++) {
                        cellAddr = gv.AddVariable(new SlaveVar_Float(cellAddr, S_Float32Type, S_BytesOrder32, sect.Value + i.ToString()));
                    }
                    gv.SetReadWriteAccess(true, true);
                    GroupsOfVariables.Add(gv);
                }

                grGroupName = "Состояние архивов\0";
                // Archive status lives in segment 4 at 0x7000 and is read-only, since
                // SetReadWriteAccess below denies writes.
                cellAddr = 0x4_7000u;
                GroupOfVariables goe;
                goe = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Архив событий");
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "ArhiveEvInfModbus.BeginAdr"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "ArhiveEvInfModbus.EndAdr"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "ArhiveEvInfModbus.Cnt"));
                cellAddr = goe.AddVariable(new SlaveVar_DateTime(cellAddr, SlaveVar_DateTime.ValueTypes.DT_AKO, "ArhiveEvInfModbus.BeginTDT"));
                cellAddr = goe.AddVariable(new SlaveVar_DateTime(cellAddr, SlaveVar_DateTime.ValueTypes.DT_AKO, "ArhiveEvInfModbus.EndTDT"));
                goe.SetReadWriteAccess(true, false);
                GroupsOfVariables.Add(goe);

                // The data-archive status starts at 0x4_8000 and mixes 64-bit floats with 32- and
                // 16-bit integers, all big-endian, so each variable's type decides how far the
                // chain advances.
                cellAddr = 0x4_8000u;
                goe = new GroupOfVariables(SegmentCellType.Word, (ushort)(cellAddr >> 16), grGroupName + "Архив данных");
                cellAddr = goe.AddVariable(new SlaveVar_DateTime(cellAddr, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата и время последней записи в архив"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "Время работы", "сек"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt32Type, S_BytesOrder32, "Время простоя", "сек"));
                cellAddr = goe.AddVariable(new SlaveVar_Float(cellAddr, S_Float64Type, S_BytesOrder64, "Расход нормальный средний для восстановления при НС (Qn_sr)"));
                cellAddr = goe.AddVariable(new SlaveVar_Float(cellAddr, S_Float64Type, S_BytesOrder64, "Для расчета средней Т и востановления при НС (sumT)"));
                cellAddr = goe.AddVariable(new SlaveVar_Float(cellAddr, S_Float64Type, S_BytesOrder64, "Для расчета среднего P и востановления при НС (sumP)"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Для востановления при НС (dTimeArhive)"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Для востановления при НС (lengthRecArhive)"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Счетчик пребывания в НС (cnt_NS)"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Номер архива (N_arhieve)"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "Логический номер опрашиваемого ПП (ID_PP)"));
                cellAddr = goe.AddVariable(new SlaveVar_Integer(cellAddr, S_UInt16Type, S_BytesOrder16, "CRC16"));
                goe.SetReadWriteAccess(true, false);
                GroupsOfVariables.Add(goe);
                #endregion

                #region 4-я группа 
                // Identification uses a byte-cell segment, 0x11, with its serial number at cell 0
                // of that segment.
                GroupOfVariables gHolidays = new GroupOfVariables(SegmentCellType.Byte, 0x11, "Идентификация");
                // The UInt64 is read big-endian and masked to its low 48 bits: a raw
                // 0x0102_0304_0506_0708 becomes 0x0304_0506_0708, matching the six serial bytes
                // LoadRawInfo assembles.
                m_Var_SerialNumber = new SlaveVar_Integer(0x11_0000u, SlaveVar_Integer.ValueTypes.UInt64, BytesOrder.BE8_87654321, "Заводской номер"){ MaskAfterRead = 0xFFFF_FFFF_FFFF };
                gHolidays.AddVariable(m_Var_SerialNumber);
                gHolidays.SetReadWriteAccess(true, false);
                GroupsOfVariables.Add(gHolidays);
                #endregion
            }
        }

        #region Групповые переменные
        // References to individual variables, assigned while LoadVersion_2015 builds the map for
        // id 100, so other code can read them without searching the groups.
        protected SlaveVar_Integer m_Var_SerialNumber;
        protected SlaveVar_Integer m_Var_ControlReg;
        protected SlaveVar_Integer m_Var_Alarms;
        protected SlaveVar_Float m_Var_Diapazon;
        protected SlaveVar_Float m_Var_Qst;

        protected SlaveVar_Float m_Var_T;
        protected SlaveVar_Float m_Var_Pabs;
        protected SlaveVar_Float m_Var_Pizb;
        protected SlaveVar_Float m_Var_Anem_U; 
        protected SlaveVar_Float m_Var_Anem_I;
        protected SlaveVar_Float m_Var_Delta;
        protected SlaveVar_Float m_Var_Rej;

        protected SlaveVar_Float m_Var_Dy;
        protected SlaveVar_Float m_Var_X1;
        protected SlaveVar_Float m_Var_X2;

        // Gas-composition variables are internal, unlike the protected fields above, so code
        // elsewhere in the assembly can reach them; both butane and pentane have two entries,
        // taken from separate cells in the gas-mix group.
        internal SlaveVar_Float
            m_Var_GM_Azot,
            m_Var_GM_CO2,
            m_Var_GM_Metan,
            m_Var_GM_Etan,
            m_Var_GM_Propan,
            m_Var_GM_Butan1,
            m_Var_GM_Butan2,
            m_Var_GM_Pentan1,
            m_Var_GM_Pentan2,
            m_Var_GM_Gexan,
            m_Var_GM_Oxigen,
            m_Var_GM_H2S;
        #endregion

        // Created by the field initializer, which runs before the constructor body; the
        // constructor then makes it writable and word-stored, and LoadVersion_2015 attaches it to
        // the settings groups as their write password.
        ASlaveVariable writeParamsPasswordVar = new SlaveVar_String_ACSII(0x3_4009u, (byte)20, false, true, "Пароль");

        SlaveVar_Float m_GasMixDensityVar;
        GroupOfVariables m_settings_GasMix;
        GroupOfVariables m_curValues_VRG;
        ASlaveVariable m_IspSerialNumber;
        GroupOfVariables m_popravki_VRG;

        // Sets a 3000 ms answer timeout, which WriteCommandToSndBuf reads as its starting wait, a
        // single port speed of 9600, and unit id 1.
        public Device_TFG2_VRG() : base(C_DeviceName, "РШ TFG", 100, 120) {
            IOTimings.MaxWaitAnswer_MS = 3000;
            this.m_MySerialPortSpeeds = new int[] { 9600 };
            UnitID = 1;
            writeParamsPasswordVar.CanWrite = true;
            writeParamsPasswordVar.CellStoreType = SegmentCellType.Word;

            // Only one firmware map is offered: the version string paired with id 100, and index 0
            // selects that entry.
            mp_SupportedFWVersions = new KeyValuePair<string, int>[] { new KeyValuePair<string, int>(C_DeviceVer_700, 100) };  m_UsedFWverIndex = 0;
        }

        // Shorthands for value types and byte orders shared by all variables above; changing one
        // changes the width or byte order of every variable built with it.
        private static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;
        private static readonly SlaveVar_Float.ValueTypes S_Float64Type = SlaveVar_Float.ValueTypes.Float64;
        private static readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
        private static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
        private static readonly SlaveVar_Integer.ValueTypes S_UInt32Type = SlaveVar_Integer.ValueTypes.UInt32;
        private static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;
        private static readonly SlaveVar_Integer.ValueTypes S_UInt16Type = SlaveVar_Integer.ValueTypes.UInt16;

        // Gives the device-info report a task of the nested class below, which parses this
        // device's own identification block.
        internal override HPTask_DeviceReport GetDeviceReportTask(TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag) {
            return new TfgJalreliaReportDeviceInfo(this, trBeginCallback, trDoneCallback, tag);
        }

        #region Переопределённый класс сведений об устройстве
        // Report task that sends one Report Slave ID request, checks the answer, parses name,
        // serial number and firmware version into ServerIdValues, and marks the firmware map
        // version as detected.
        class TfgJalreliaReportDeviceInfo : HPTask_DeviceReport {
            /// <summary>
            /// With a limit of one, the first failed answer already ends the task.
            /// </summary>
            readonly int m_MaxRetriesHPTr = 1;
            public TfgJalreliaReportDeviceInfo(SlaveDevice_UniModbus src, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null) : base(src, trBeginCallback, trDoneCallback, tag) {
                // Turns off the base class's standard begin and done reporting flags for this
                // task.
                EnableStandartReport_TrBegin = false; EnableStandartReport_TrDone = false;
            }

            /// <summary>
            /// Builds the request through the device's MakeADU_ReportSlaveId, starting from the
            /// device's answer timeout, which that call can adjust through its ref arguments;
            /// returns the number of bytes to send, or 0 when the request could not be built.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr) {
                int trNumber = _trNumber; trDescr = null;
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                int dataSize = 0;
                _FirstAnswerBlockSize = 0;
                if (trNumber < 0) { trNumber = 0; }
                var srcDev = (SlaveDevice_UniModbus)TaskSource;
                bool res = srcDev.MakeADU_ReportSlaveId(globalTickMS, sndBuf, ref dataSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                trDescr = "Запрос сведений об устройстве..."; if (!res) return 0; else return dataSize;
            }

            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes) {
                var srcDev = (SlaveDevice_UniModbus)TaskSource;
                TransactionResult loadResult = TransactionResult.Undefined;
                // An empty receive is first marked as no answer, but for transaction 0 the result
                // is then replaced by the packet check.
                if (receivedBytes == 0) { loadResult = TransactionResult.NoAnswer; }
                if (newTrNumber == 0) {
                    loadResult = srcDev.CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes, null, this);
                }
                if (loadResult == TransactionResult.Done) {
                    // The reply follows the Modbus Report Server ID layout: the byte after the
                    // function code is the data byte count and the data starts one byte later, so
                    // the count is passed as the size.
                    LoadRawInfo(rcvBuf, srcDev.PDUOffset + 2, rcvBuf[srcDev.PDUOffset + 1]);
                    this.m_retryCnt = 0;
                    // Success resets the retry count and sets the transaction number to -1, which
                    // ends the task.
                    newTrNumber = -1;
                } else if (loadResult != 0) {
                    // Any other non-zero result counts as a failed attempt, and the task ends once
                    // the count reaches the limit.
                    m_retryCnt++;
                    if (m_retryCnt >= m_MaxRetriesHPTr) newTrNumber = -1;
                }
                return loadResult;
            }

            /// <summary>
            /// Holds the decoded identification string; LoadRawInfo splits it into the name and
            /// firmware parts.
            /// </summary>
            string m_IdStr;
            /// <summary>
            /// Row 0 of ServerIdValues is the name, row 1 the serial number and row 2 the firmware
            /// version; each getter returns null when ServerIdValues is null or too short.
            /// </summary>
            public override string DeviceName { get { return ServerIdValues == null || ServerIdValues.GetLength(0) <= 0 ? null : this.ServerIdValues[0, 1]; } }
            public override string DeviceSerialNum { get { return ServerIdValues == null || ServerIdValues.GetLength(0) <= 1 ? null : this.ServerIdValues[1, 1]; } }
            public override string DeviceMtrFWVer { get { return ServerIdValues == null || ServerIdValues.GetLength(0) <= 2 ? null : this.ServerIdValues[2, 1]; } }
            public override string DeviceNonMtrFWVer { get { return ServerIdValues == null || ServerIdValues.GetLength(0) <= 2 ? null : this.ServerIdValues[2, 1]; } }

            /// <summary>
            /// Returns null when the header matches, even if the name check below rejects the
            /// string, and an error text only when the header, marker or terminator check fails.
            /// </summary>
            public string LoadRawInfo(byte[] buf, int dataOffset, int dataSize) {
                string errStr = null;
                int zeroPos;
                // Requires fixed marker bytes at offsets 0, 1 and 8 of the data and a zero byte
                // after offset 9 that is not at offset 9 itself, so the text is at least one
                // character long; when no zero byte exists IndexOf returns -1 and the block is
                // rejected.
                if (buf[dataOffset] == 0xA1 && buf[dataOffset + 1] == 0x31 && buf[dataOffset + 8] == 0xFF && (zeroPos = Array.IndexOf<byte>(buf, 0, dataOffset + 9)) > dataOffset + 9) {
                    // The identification text runs from offset 9 up to the zero byte and is
                    // decoded with Windows code page 1251.
                    m_IdStr = Encoding.GetEncoding(1251).GetString(buf, dataOffset + 9, zeroPos - (dataOffset + 9));
                    // Data bytes 2 to 7 are copied in reverse order into the six lowest block
                    // bytes, so a big-endian serial in the packet becomes QWord0; the two highest
                    // bytes are not assigned here.
                    Convert8BytesBlock snTmp = new Convert8BytesBlock() { Byte0 = buf[dataOffset + 7], Byte1 = buf[dataOffset + 6], Byte2 = buf[dataOffset + 5], Byte3 = buf[dataOffset + 4], Byte4 = buf[dataOffset + 3], Byte5 = buf[dataOffset + 2], };
                    // The text is split at " v.": everything before it is the device name and
                    // everything after it the firmware version.
                    int fwTypeDev = m_IdStr.IndexOf(" v.");
                    // Requires the expected device marker substring and a " v." that is not at the
                    // very start; otherwise no values are stored and no version is detected.
                    if (m_IdStr.Contains("TFG") && fwTypeDev > 0) {
                        ServerIdValues = new string[,] { { "Прибор", m_IdStr.Substring(0, fwTypeDev) }, { "Заводской номер", snTmp.QWord0.ToString() }, { "Версия ПО", m_IdStr.Substring(fwTypeDev + 3) } };
                        if (ServerIdValues[2, 1].Length == 7) ServerIdValues[2, 1] = string.Format("{0}.{1}.{2}.{3}", ServerIdValues[2, 1][0] - '0', ServerIdValues[2, 1][2] - '0', ServerIdValues[2, 1][4] - '0', ServerIdValues[2, 1][6] - '0');
                        // Reports the version string that the constructor pairs with map id 100,
                        // so the detected device uses the map built by LoadVersion_2015.
                        m_ParamsMapVersionDetected = Device_TFG2_VRG.C_DeviceVer_700;
                    }
                } else errStr = "Неизвестный блок";
                return errStr;
            }
        }
        #endregion

        #region IModbusTCPSupport support
        // Reports a single RS422 connection string whose 9600 speed matches the only port speed
        // set in the constructor.
        public override System.Collections.Generic.KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo() {
            return new KeyValuePair<IOChannelType, string>[] { new KeyValuePair<IOChannelType, string>(IOChannelType.RS422, "RS422;COM1;9600;N;2") };
        }

        public override UInt32 AddressesDiap { get { return 0xFF_0001u; } }
        #endregion
    }
}
