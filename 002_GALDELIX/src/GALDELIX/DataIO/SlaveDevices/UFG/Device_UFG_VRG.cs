/*
 * Defines a Modbus slave device for a UFG flow calculator. LoadVersion_2015 builds two register
 * maps: a read-only block of current values and a settings block guarded by a password variable.
 * The IHasGasMix members create the calculation-method, density and gas-composition variables on
 * demand, and queue read and write tasks for them. Archive and event records are read by nested
 * multi-step tasks, each writing request parameters to the device and then reading the result
 * group back. BeginReadNextArchiveRecord copies archive type, channel and callbacks from
 * m_PrevArchTaskRef, so one of the BeginReadFirst methods must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using VSRO = GALDELIX.DataIO.VariablesStringsResourcesOwner;

namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// The attribute arguments tie this class to family Group_UFG, to C_DeviceName, to the two
    /// load/save form types listed and to the HasDeviceInfoReport flag.
    /// </summary>
    [I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_UFG, C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) }, FeaturesFlagsEnum.HasDeviceInfoReport, null)]
    internal class Device_UFG_VRG: SlaveDevice_UniModbus, IHasGasMix, IHasArchivesAndReports, ISpecificVisualizations, IDisposable
    {
        #region Variables and constants

        // Hides the inherited constant with `new`. The constructor passes the same literal to the
        // base separately, so renaming the device means changing both places.
        internal new const string C_DeviceName = "Вычислитель расхода UFG";

        // These selectors fix the byte order and width of every variable the class creates.
        // Changing one alters how all registers of that size are encoded and decoded.
        private static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;
        private static readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
        private static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;
        private static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
        private static readonly SlaveVar_Float.ValueTypes S_Float64Type = SlaveVar_Float.ValueTypes.Float64;
        private static readonly SlaveVar_Integer.ValueTypes S_UInt32Type = SlaveVar_Integer.ValueTypes.UInt32;
        private static readonly SlaveVar_Integer.ValueTypes S_UInt16Type = SlaveVar_Integer.ValueTypes.UInt16;



        // Kept so MakeADU_ForUpdateObject can recognise the settings group by reference and give
        // it its own answer timeout.
        private GroupOfVariables m_Settings_1_GrpVariablesRef;
        // The same instance is the write password of the settings group and is returned by
        // IHasGasMix.PasswordVariableRef, so both paths use one password cell at 0x31000.
        private ASlaveVariable m_PasswordVar_Write;
        // Public and also returned by GetContractHourVariable; LoadVersion_2015 gives it a range
        // of 0 to 23 with default 10, and it is null until that method has run.
        public SlaveVar_Integer Var_ContractHour;

        // Null until SelectedCalculatorIdVariableRef is first read, which creates and caches it.
        private SlaveVar_Integer m_SelectedGasMixCalculatorIdVariable;


        #endregion Variables and constants

        // Builds the register map from scratch, using an address cursor that AddVariable advances
        // and returns. The swApp flags decide which variables exist; where one is left out, the
        // cursor is still moved past its cells so later addresses stay the same for every
        // application type. verID is not used.
        protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
        {
            SegmentCellType varCellsType = SegmentCellType.Word;
            // Clearing first lets a second call rebuild the map without leaving duplicate groups
            // behind.
            GroupsOfVariables.Clear();
            uint varMemAddr = 0x40000u;
            // The group number is the address shifted right by 16, so 0x40000 gives group 4, with
            // the low 16 bits used as cell addresses inside it.
            GroupOfVariables currntValsGrp = new GroupOfVariables(varCellsType, (ushort)(varMemAddr >> 16), "Текущие значения", 5000);
            // Read enabled and write disabled: current values can only be polled.
            currntValsGrp.SetReadWriteAccess(true, false);
            ASlaveVariable var;
            // Each Float32 spans two word cells, so the eight floats here sit at 0x40000, 0x40002
            // and so on up to 0x4000E, and the cursor ends at 0x40010.
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Расход стандартный", "м"+VSRO.SuperScriptDigit3+"/ч"));
            // The first argument is the short column caption. The second picks AU_WithoutUserView
            // here and AU_AccTable for the velocity, sound-speed and compressibility values below.
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qст, м" + VSRO.SuperScriptDigit3 + "/ч", AutoUpdateAppEnum.AU_WithoutUserView);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Расход рабочий", "м" + VSRO.SuperScriptDigit3 + "/ч"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qр, м" + VSRO.SuperScriptDigit3 + "/ч", AutoUpdateAppEnum.AU_WithoutUserView);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Температура", "°C"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("T, °C", AutoUpdateAppEnum.AU_WithoutUserView);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Давление абсолютное", "МПа"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pабс, МПа", AutoUpdateAppEnum.AU_WithoutUserView);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Давление избыточное", "МПа"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pизб, МПа", AutoUpdateAppEnum.AU_WithoutUserView);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Скорость потока", "м/с"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Vпот, м/с", AutoUpdateAppEnum.AU_AccTable);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Скорость звука", "м/с"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Vзв, м/с", AutoUpdateAppEnum.AU_AccTable);
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Коэффициент сжимаемости"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Ксж", AutoUpdateAppEnum.AU_AccTable);
            // True only when neither the ResourceProvider nor the CommercialUser bit is set. In
            // those two cases the range number is not created, but the cursor still skips its two
            // cells so the following fault code stays at 0x40012 either way.
            if ((swApp & (SoftwareApplicationEnum.ResourceProvider | SoftwareApplicationEnum.CommercialUser)) == SoftwareApplicationEnum.Undefined)
            {
                varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Integer(varMemAddr, S_UInt32Type, S_BytesOrder32, "Номер диапазона"));
                var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("№диап.", AutoUpdateAppEnum.AU_AccTable);
            }
            else
                varMemAddr += 2;
            // The "X8" format shows the 32-bit fault code as eight hex digits.
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Integer(varMemAddr, S_UInt32Type, S_BytesOrder32, "Код НС ПП", null, "X8"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС ПР", AutoUpdateAppEnum.AU_WithoutUserView);
            // The two time counters get no AutoUpdateOptions, unlike the values around them.
            varMemAddr = currntValsGrp.AddVariable(new SlaveVar_Integer(varMemAddr, S_UInt32Type, S_BytesOrder32, "Время работы", "сек"));
            varMemAddr = currntValsGrp.AddVariable(new SlaveVar_Integer(varMemAddr, S_UInt32Type, S_BytesOrder32, "Время простоя", "сек"));
            varMemAddr = currntValsGrp.AddVariable(var = new SlaveVar_Integer(varMemAddr, S_UInt32Type, S_BytesOrder32, "Код НС РШ", null, "X8"));
            var.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС РШ", AutoUpdateAppEnum.AU_WithoutUserView);
            // The group is registered only after all of its variables have been added.
            GroupsOfVariables.Add(currntValsGrp);
            // Twenty characters stored in word cells occupy ten cells, from 0x31000 to 0x31009.
            // The variable is added to no group and is used only as a password.
            m_PasswordVar_Write = new SlaveVar_String_ACSII(0x31000, 20, false, true, "Пароль поставщика");
            m_PasswordVar_Write.CanWrite = true;
            m_PasswordVar_Write.CellStoreType = SegmentCellType.Word;
            // The cursor returns to 0x31000, so the settings group is group 3 and starts at the
            // password area.
            varMemAddr = 0x31000u;
            m_Settings_1_GrpVariablesRef = new GroupOfVariables(varCellsType, (ushort)(varMemAddr >> 16), "Настройки");
            // Reading is always allowed, and writing only when the CommercialUser bit is clear.
            m_Settings_1_GrpVariablesRef.SetReadWriteAccess(true, (swApp & SoftwareApplicationEnum.CommercialUser) == SoftwareApplicationEnum.Undefined);
            m_Settings_1_GrpVariablesRef.PasswordVariableForWriteGroup = m_PasswordVar_Write;
            // Skips the ten password cells, so the date/time lands at 0x3100A.
            varMemAddr += 10;
            // The return value of AddVariable is ignored here and the cursor is moved by hand
            // instead, treating DT_AKO as seven cells: 0x3100A + 7 = 0x31011.
            m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_DateTime(varMemAddr, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время"));
            varMemAddr += 7;
            // The channel number at 0x31011 is only created for applications other than resource
            // provider or commercial user. The increment after the block runs in every case, so
            // the contract hour is always at 0x31012.
            if ((swApp & (SoftwareApplicationEnum.ResourceProvider | SoftwareApplicationEnum.CommercialUser)) == SoftwareApplicationEnum.Undefined)
            {
                var = new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Номер канала");
                // The arguments are maximum, minimum and default as strings, giving a range of 0
                // to 4 with default 0.
                var.SetMaxMinAndDefault("4", "0", "0");
                m_Settings_1_GrpVariablesRef.AddVariable(var);
            }
            varMemAddr++;
            // The contract hour sits at 0x31012, with range 0 to 23 and default 10.
            Var_ContractHour = new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Расчетный час");
            Var_ContractHour.SetMaxMinAndDefault("23", "0", "10");
            m_Settings_1_GrpVariablesRef.AddVariable(Var_ContractHour);
            varMemAddr++;
            // The contract day sits at 0x31013, with range 1 to 31 and default 1.
            var = new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Расчетные сутки");
            var.SetMaxMinAndDefault("31", "1", "1");
            m_Settings_1_GrpVariablesRef.AddVariable(var);
            varMemAddr++;
            // The inherited m_DeviceAddressConfigVarRef is bound to 0x31014 here, with range 1 to
            // 255.
            m_DeviceAddressConfigVarRef = new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Сетевой адрес РШ");
            m_DeviceAddressConfigVarRef.SetMaxMinAndDefault("255", "1", "1");
            m_Settings_1_GrpVariablesRef.AddVariable(m_DeviceAddressConfigVarRef);
            varMemAddr++;
            // Five variables that take six cells: three UInt16 values and the PP address at
            // 0x31015 to 0x31018, then the 32-bit control register at 0x31019 to 0x3101A. The else
            // branch skips the same six cells, so the limits below start at 0x3101B either way.
            if ((swApp & (SoftwareApplicationEnum.ResourceProvider | SoftwareApplicationEnum.CommercialUser)) == SoftwareApplicationEnum.Undefined)
            {
                varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Период записи", "сек"));
                var = new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Кол-во каналов");
                var.SetMaxMinAndDefault("5", "1", "1");
                varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(var);
                varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Период опроса ПП", "сек"));
                var = new SlaveVar_Integer(varMemAddr, S_UInt16Type, S_BytesOrder16, "Сетевой адрес ПП");
                var.SetMaxMinAndDefault("255", "1", "1");
                varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(var);
                varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Integer(varMemAddr, S_UInt32Type, S_BytesOrder32, "Регистр управления", null, "X8"));
            }
            else varMemAddr += 6;
            // Twenty Float32 values follow, two cells each, from 0x3101B up to the pipe diameter
            // at 0x31041; the cursor ends at 0x31043.
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Мин. расход", "м" + VSRO.SuperScriptDigit3 + "/ч"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Макс. расход", "м" + VSRO.SuperScriptDigit3 + "/ч"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Порог отсечки по расходу", "м" + VSRO.SuperScriptDigit3 + "/ч"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Дог. расход", "м" + VSRO.SuperScriptDigit3 + "/ч"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Дог. мин. расход", "м" + VSRO.SuperScriptDigit3 + "/ч"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Мин. температура", "°С"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Макс. температура", "°С"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Дог. температура", "°С"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Мин. давление", "МПа"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Макс. давление", "МПа"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Дог. давление", "МПа"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Давление барометрическое", "МПа"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Мин. скорость звука", "м/с"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Макс. скорость звука", "м/с"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Дог. скорость звука", "м/с"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Мин. скорость потока", "м/с"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Макс. скорость потока", "м/с"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Дог. скорость потока", "м/с"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Коэффициент сжимаемости"));
            varMemAddr = m_Settings_1_GrpVariablesRef.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Диаметр трубы", "мм"));
            GroupsOfVariables.Add(m_Settings_1_GrpVariablesRef);
            // Turns off UpdateEnabled on the inherited auto_DataTableVariables once the map is
            // built.
            auto_DataTableVariables.UpdateEnabled = false;
        }

        
        #region UpTasksSupport

        // The returned task is the nested UfgVrg2ReportDeviceInfo, which builds its version string
        // from two firmware parts.
        internal override HPTask_DeviceReport GetDeviceReportTask(TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            HPTask_DeviceReport task = new UfgVrg2ReportDeviceInfo(this, trBeginCallback, trDoneCallback, tag);
            return task;
        }


        #endregion UpTasksSupport



        // Serial-only setup: one port speed of 9600, Modbus TCP off, unit ID 1. The 4000 ms answer
        // timeout set here is the default that the archive and event tasks start from before they
        // override it for particular steps.
        public Device_UFG_VRG()
            : base("Вычислитель расхода UFG", "UFG РШ(Б+)", 200, 10)
        {
            m_MySerialPortSpeeds = new int[] { 9600 };
            UseModbus_TCP = false;
            UnitID = 1;
            IOTimings.MaxWaitAnswer_MS = 4000;
            m_MaxDummyCellsToRead = 0;
            // Only one firmware version entry is listed, and m_UsedFWverIndex 0 selects it.
            mp_SupportedFWVersions = new KeyValuePair<string, int>[] { new KeyValuePair<string, int>("0.0.1.6", 16) };
            m_UsedFWverIndex = 0;
        }

        public override uint AddressesDiap { get { return 0xFF0000U; } }

        
        // Both entries describe COM1 at 9600, matching the single speed in m_MySerialPortSpeeds;
        // they differ only in channel type.
        public override KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo()
        {
            return new KeyValuePair<IOChannelType, string>[]
            {
                new KeyValuePair<IOChannelType, string>(IOChannelType.Se232, "RS232;COM1;9600;N;2"),
                new KeyValuePair<IOChannelType, string>(IOChannelType.Se422, "RS422;COM1;9600;N;2"),
            };
        }

        // The base builds the request as usual. Only when the object being updated is the settings
        // group instance itself is the answer timeout replaced with 2500 ms. Other objects keep
        // the base's value, and the base's return value is passed through unchanged.
        internal override bool MakeADU_ForUpdateObject(long globalTick_MS, byte[] adubuf, ref int aduSize, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize, object needUpdateObj)
        {
            bool ret = base.MakeADU_ForUpdateObject(globalTick_MS, adubuf, ref aduSize, ref maxWaitAnswer_MS, ref firstAnswerBlockSize, needUpdateObj);
            if (object.ReferenceEquals(needUpdateObj, m_Settings_1_GrpVariablesRef))
            {
                maxWaitAnswer_MS = 2500;
            }
            return ret;
        }

        #region IHasGasMix Members


        // Returns the same variable the settings group uses as its write password, or null before
        // LoadVersion_2015 has run.
        ASlaveVariable IHasGasMix.PasswordVariableRef
        {
            get { return m_PasswordVar_Write; }
        }

        ASlaveVariable IHasGasMix.SelectedCalculatorIdVariableRef
        {
            // Created on the first call and cached, so every later call returns the same instance.
            // The UInt32 at 0x33000 takes two cells, which is why density follows at 0x33002 and
            // the gas components at 0x33004.
            get {
                if (m_SelectedGasMixCalculatorIdVariable == null)
                {
                    m_SelectedGasMixCalculatorIdVariable = new SlaveVar_Integer(0x33000U, S_UInt32Type, S_BytesOrder32, "Номер метода расчёта");
                    m_SelectedGasMixCalculatorIdVariable.CellStoreType = SegmentCellType.Word;
                    m_SelectedGasMixCalculatorIdVariable.CanWrite = true;
                }
                return m_SelectedGasMixCalculatorIdVariable;
            }
        }

        KeyValuePair<string, string>[] IHasGasMix.AvailableCalculators
        {
            get
            {
                // A new array on each call. The ids "0", "1" and "2" are what
                // GetDensityVar_ByCalcId and GetVariablesGrp_ByCalcId test through the first
                // character, and the names match the 0x3000 decoding in the event task.
                return new KeyValuePair<string, string>[3]
                {
                    new KeyValuePair<string, string>("Заданное значение Ксж", "0"),
                    new KeyValuePair<string, string>("GERG-91 mod", "1"),
                    new KeyValuePair<string, string>("ВНИЦ СМВ", "2"),
                };
            }
        }

        // Only the first character of calcId is examined, so "1" and "1x" act the same. An empty
        // string throws IndexOutOfRangeException at calcId[0], and a null one throws
        // NullReferenceException.
        ASlaveVariable IHasGasMix.GetDensityVar_ByCalcId(string calcId)
        {
            SlaveVar_Float ret = null;
            // Ids '1' and '2' get a density variable at 0x33002; '0' and any other id get null.
            if (calcId[0] == '1' || calcId[0] == '2')
            {
                ret = new SlaveVar_Float(0x33002U, S_Float32Type, S_BytesOrder32, "Плотность", "кг/м" + VSRO.SuperScriptDigit3, "N4");
                ret.CellStoreType = SegmentCellType.Word;
                // Density is writable only for method '1'. For '2' it is read only, because that
                // method works from the full composition instead.
                ret.CanWrite = ( calcId[0] == '1' );
            }
            return ret;
        }

        // secondGrp is always null. Id '1' yields only nitrogen and CO2 at 0x33004 and 0x33006. Id
        // '2' adds nineteen more components, 21 in all, the last at 0x3302C. Any other first
        // character returns null.
        GroupOfVariables IHasGasMix.GetVariablesGrp_ByCalcId(string calcId, out GroupOfVariables secondGrp)
        {
            GroupOfVariables ret = null;
            secondGrp = null;
            if (calcId[0] == '1' || calcId[0] == '2')
            {
                uint varMemAddr = 0x33004U;
                // Group 3 from 0x33004 >> 16; no read/write access is set here, so the group keeps
                // whatever GroupOfVariables starts with.
                ret = new GroupOfVariables(SegmentCellType.Word, (ushort)(varMemAddr >> 16), "Состав газа");
                // Addresses are advanced by hand, two cells per Float32, rather than taken from
                // AddVariable's return value.
                ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Азот", "%", "N4")); varMemAddr += 2U;
                ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Диоксид углерода", "%", "N4")); varMemAddr += 2U;
                if (calcId[0] == '2')
                {
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Метан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Этан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Пропан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Бутан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Изобутан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Пентан\t", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Изопентан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Гексан\t", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Гептан\t", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Октан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Нонан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "н-Декан", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Водород", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Кислород", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Монооксид углерода", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Вода", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Сероводород", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Гелий", "%", "N4")); varMemAddr += 2U;
                    ret.AddVariable(new SlaveVar_Float(varMemAddr, S_Float32Type, S_BytesOrder32, "Аргон", "%", "N4")); varMemAddr += 2U;
                }
            }
            return ret;
        }

        // The task reads the mix for calcId. The return value is whatever AddTransactionTask gives
        // for the queued task.
        ulong IHasGasMix.BeginReadGasMix(string calcId, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
        {
            HighPriorityTask transaction;
            transaction = new ReadGasMixHPTaskImpl(this, calcId, trBeginCallback, trDoneCallback);
            return AddTransactionTask(transaction);
        }

        ulong IHasGasMix.BeginWriteGasMix(string password, string newGasMixId, float? dencity, float[] cmpsValues, float[] cmpsValues_Second, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
        {
            HighPriorityTask transaction;
            // The 15000 is passed to WriteGasMixHPTaskImpl as given, together with the password,
            // the density and both component arrays.
            transaction = new WriteGasMixHPTaskImpl(this, 15000, password, newGasMixId, dencity, cmpsValues, cmpsValues_Second, trBeginCallback, trDoneCallback);
            return AddTransactionTask(transaction);
        }

        #endregion IHasGasMix Members

        #region IHasArchivesAndReports Members

        // Only hour and day archives are offered, though the archive task also maps Month and
        // Interval_ByRecNum. The same static array is returned to every caller, so it must not be
        // changed.
        private static readonly KeyValuePair<ArchiveTypeEnum, string>[] S_SupportedArchives =
            new KeyValuePair<ArchiveTypeEnum, string>[2]
            {
                new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Hour, "Данные за час"),
                new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Day, "Данные за сутки")
            };

        KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives
        {
            get { return S_SupportedArchives;}
        }

        // A single channel with id 0, shared by AvailableChannels and
        // GetAvailableChannelsForReport.
        private static readonly KeyValuePair<uint, string>[] S_AvailableChannels =
            new KeyValuePair<uint, string>[1]
            {
                new KeyValuePair<uint, string>(0U, "Канал 1")
            };

        KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels
        {
            get { return S_AvailableChannels; }
        }

        // Reads one archive record in two steps. Step 0 writes channel, archive type and either a
        // record number or a date/time. Step 1 reads the record group back into the public fields.
        // ProcessAnswer moves between the steps, and the device busy flag stays set until the task
        // ends.
        internal class MyHPTask_ReadSingleArchRecord_Impl: HPTask_ReadSingleArchRecord_Generic
        {
            #region Variables

            /// <summary>
            /// Holds the request parameters written in step 0; its contents depend on whether a
            /// record number was given.
            /// </summary>
            private GroupOfVariables m_PreRequestDataGrp;

            /// <summary>
            /// These map the same addresses the request writes (0x2003 and 0x2002), read back as
            /// part of the result so the record found can be reported.
            /// </summary>
            private SlaveVar_DateTime m_RecordDTVar;
            private SlaveVar_Integer m_RecordNumberVar;

            /// <summary>
            /// Public so callers can take the values once the task reports Done.
            /// </summary>
            public SlaveVar_Float Vw;
            public SlaveVar_Float Vwrest;
            public SlaveVar_Float Vwsum;
            public SlaveVar_Float Vs;
            public SlaveVar_Float Vsrest;
            public SlaveVar_Float Vssum;
            public SlaveVar_Float T_C;
            public SlaveVar_Float P_MPa;
            public SlaveVar_Integer AlarmCode;
            /// <summary>
            /// Its unit is "сек" for hour archives and "мин" otherwise, like the other fault-time
            /// counters.
            /// </summary>
            public SlaveVar_Integer AlarmDuration_SecOrM;

            /// <summary>
            /// With 2, the task ends on the second NoAnswer counted since the last successful step.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 2;

            #endregion Variables

            public readonly string VolumePrecisionStr = "N4";
            public readonly int VolumePrecisionN = 4;

            /// <summary>
            /// Request variables sit at 0x2000 to 0x2003 and result variables from 0x2002 to
            /// 0x2036, all given as fixed addresses instead of a cursor.
            /// </summary>
            public MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3 src, bool isFirstRead,  ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, uint? recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
                : base(src, isFirstRead, null, _ArchRecordType, channelNum, _RequestedRecordDateTime, recNumber, trBeginCallback, trDoneCallback, tag)
            {
                TaskMaxTimeToLife_Sec = 15;
                // Hour records label fault durations in seconds and every other archive type in
                // minutes.
                string hourString = ArchRecordType == ArchiveTypeEnum.Hour ? "сек" : "мин";
                m_PreRequestDataGrp = new GroupOfVariables(SegmentCellType.Word, 3, 1);
                // The 32-bit selector takes 0x2000 and 0x2001, so the record number is at 0x2002
                // and the date/time at 0x2003.
                ASlaveVariable channelNumAndArchTypeVar = new SlaveVar_Integer(0x2000U, S_UInt32Type, S_BytesOrder32, "Номер канала и тип архива", null, "X8");
                ASlaveVariable recNumVar = new SlaveVar_Integer(0x2002U, S_UInt16Type, S_BytesOrder16, "Номер записи");
                ASlaveVariable recDtVar = new SlaveVar_DateTime(0x2003U, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время запр. записи");
                m_PreRequestDataGrp.AddVariables(channelNumAndArchTypeVar, recNumVar);
                // The date/time is included only when no record number is given. The value array
                // in WriteCommandToSndBuf must therefore have two entries in the number case and
                // three in the date case, in this order.
                if (recNumber == null)
                    m_PreRequestDataGrp.AddVariable(recDtVar);
                m_PreRequestDataGrp.SetReadWriteAccess(true, true);
                // Read and written in step 1 only.
                SingleRecGroupOfVariables = new GroupOfVariables(SegmentCellType.Word, 3, 2);
                m_RecordDTVar = new SlaveVar_DateTime(0x2003U, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время записи");
                m_RecordNumberVar = new SlaveVar_Integer(0x2002U, S_UInt16Type, S_BytesOrder16, "Номер записи");
                SingleRecGroupOfVariables.AddVariables(m_RecordDTVar, m_RecordNumberVar);
                // Float64 volumes take four cells each: 0x200A, 0x200E and so on to 0x201E. The
                // seven-cell date/time at 0x2003 ends at 0x2009, so the first volume follows it
                // directly.
                SingleRecGroupOfVariables.AddVariable(Vw = new SlaveVar_Float(0x200AU, S_Float64Type, S_BytesOrder64, "Объем рабочий", "м" + VSRO.SuperScriptDigit3, VolumePrecisionStr));
                SingleRecGroupOfVariables.AddVariable(Vs = new SlaveVar_Float(0x200EU, S_Float64Type, S_BytesOrder64, "Объем стандартный", "м" + VSRO.SuperScriptDigit3, VolumePrecisionStr));
                SingleRecGroupOfVariables.AddVariable(Vwrest = new SlaveVar_Float(0x2012, S_Float64Type, S_BytesOrder64, "Объем восстановленный рабочий", "м" + VSRO.SuperScriptDigit3, VolumePrecisionStr));
                SingleRecGroupOfVariables.AddVariable(Vsrest = new SlaveVar_Float(0x2016, S_Float64Type, S_BytesOrder64, "Объем восстановленный стандартный", "м" + VSRO.SuperScriptDigit3, VolumePrecisionStr));
                SingleRecGroupOfVariables.AddVariable(Vwsum = new SlaveVar_Float(0x201A, S_Float64Type, S_BytesOrder64, "Объем суммарный рабочий", "м" + VSRO.SuperScriptDigit3, VolumePrecisionStr));
                SingleRecGroupOfVariables.AddVariable(Vssum = new SlaveVar_Float(0x201E, S_Float64Type, S_BytesOrder64, "Объем суммарный стандартный", "м" + VSRO.SuperScriptDigit3, VolumePrecisionStr));
                SingleRecGroupOfVariables.AddVariable(T_C = new SlaveVar_Float(0x2022, S_Float32Type, S_BytesOrder32, "Температура", "°C"));
                SingleRecGroupOfVariables.AddVariable(P_MPa = new SlaveVar_Float(0x2024U, S_Float32Type, S_BytesOrder32, "Давление", "МПа"));
                // The conversion factor and the point count are kept only in the group, with no
                // field of their own.
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Float(0x2026U, S_Float32Type, S_BytesOrder32, "Коэффициент перевода"));
                SingleRecGroupOfVariables.AddVariable(AlarmCode = new SlaveVar_Integer(0x2028U, S_UInt16Type, S_BytesOrder16, "Код НС", null, "X4"));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2029U, S_UInt16Type, S_BytesOrder16, "Количество точек"));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x202AU, S_UInt16Type, S_BytesOrder16, "Время НС (Нет питания)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x202BU, S_UInt16Type, S_BytesOrder16, "Время НС (Нет связи с ПП)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x202CU, S_UInt16Type, S_BytesOrder16, "Время НС (Сбой УЗ датчика)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x202DU, S_UInt16Type, S_BytesOrder16, "Время НС (Отказ УЗ датчика)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x202EU, S_UInt16Type, S_BytesOrder16, "Время НС (НС датчика температуры)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x202FU, S_UInt16Type, S_BytesOrder16, "Время НС (НС датчика давления)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2030U, S_UInt16Type, S_BytesOrder16, "Время НС (НС оперативной памяти)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2031U, S_UInt16Type, S_BytesOrder16, "Время НС (НС АЦП2)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2032U, S_UInt16Type, S_BytesOrder16, "Время НС (Общий бит НС от ПП)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2033U, S_UInt16Type, S_BytesOrder16, "Время НС (Q>Qmax или Qотс<=Q<=Qmin)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2034, S_UInt16Type, S_BytesOrder16, "Время НС (Т>Tmax или T<Tmin)", hourString));
                SingleRecGroupOfVariables.AddVariable(new SlaveVar_Integer(0x2035, S_UInt16Type, S_BytesOrder16, "Время НС (P>1.1*Pmax или P<Pmin)", hourString));
                SingleRecGroupOfVariables.AddVariable(AlarmDuration_SecOrM = new SlaveVar_Integer(0x2036U, S_UInt16Type, S_BytesOrder16, "Время НС (Общий бит НС)", hourString));
            }

            #region HPTask impl

            /// <summary>
            /// Sets the device busy flag on every call; ProcessAnswer clears it when the task ends.
            /// A negative step number is treated as 0, and any step other than 0 or 1 builds
            /// nothing and returns 0.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNum = _trNumber;
                TaskSource.m_DeviceBusy = true;

                trDescr = null;
                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                int aduSize = 0;
                _FirstAnswerBlockSize = 0;
                if (trNum < 0)
                    trNum = 0;
                bool need = false;
                
                if (trNum == 0)
                {
                    // Hour maps to 0, Day to 1, Month to 2 and Interval_ByRecNum to 4. Any other
                    // type keeps the initial 1, so it is requested as a day record.
                    uint recType = 0x01;
                    switch (ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour:
                            recType = 0x00;
                            break;
                        case ArchiveTypeEnum.Day:
                            recType = 0x01;
                            break;
                        case ArchiveTypeEnum.Month:
                            recType = 0x2;
                            break;
                        case ArchiveTypeEnum.Interval_ByRecNum:
                            recType = 0x4;
                            break;
                        default:
                            break;
                    }
                    // The channel goes into the upper 16 bits. Channel 0 with Day gives
                    // 0x00000001; channel 2 with Hour gives 0x00020000.
                    recType |= (ChannelNum << 16);
                    // The record number is cast to ushort, so values over 65535 wrap: 70000
                    // becomes 4464.
                    if (RequestedRecordNumber.HasValue)
                    {
                        aduSize = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[]{recType, (ushort)RequestedRecordNumber.Value}, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и номера запрашиваемой записи ({2})...", ChannelNum, ArchRecordType, RequestedRecordNumber.Value);
                    }
                    else
                    {
                        // The record-number cell gets 0 when the request is by date/time.
                        aduSize = TaskSource.MakeADU_WriteGroupOfVariables(m_PreRequestDataGrp, new object[] { recType, (ushort)0, RequestedRecordDateTime }, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        trDescr = string.Format("Запись номера канала ({0}), типа архива ({1}) и даты/времени запрашиваемой записи ({2})...", ChannelNum, ArchRecordType, RequestedRecordDateTime);
                    }
                    // An aduSize of 0 means no request was built, and the method then returns 0.
                    need = aduSize != 0;
                }
                else if(trNum==1)
                {
                    // The timeouts below replace whatever MakeADU_ForUpdateObject set, so longer
                    // archives get more time. Other archive types keep the value it produced.
                    need = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref aduSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, SingleRecGroupOfVariables);
                    trDescr = "Чтение данных архива...";
                    switch (ArchRecordType)
                    {
                        case ArchiveTypeEnum.Hour:
                            _MaxWaitAnswer_MS = 5000;
                            break;
                        case ArchiveTypeEnum.Day:
                            _MaxWaitAnswer_MS = 12000;
                            break;
                        case ArchiveTypeEnum.Month:
                            _MaxWaitAnswer_MS = 60000;
                            break;
                        case ArchiveTypeEnum.Interval_ByRecNum:
                            _MaxWaitAnswer_MS = 4000;
                            break;
                    }
                }
                if (!need)
                    return 0;
                return aduSize;
            }

            /// <summary>
            /// Both step cases overwrite ret, so the NoAnswer preset for an empty answer only
            /// survives for other step numbers.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult ret = TransactionResult.Undefined;
                if (receivedBytes == 0)
                    ret = TransactionResult.NoAnswer;
                switch (newTrNumber)
                {
                    case 0:
                        ret = TaskSource.LoadDataFromBuf_TSAFE(m_PreRequestDataGrp, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1:
                        ret = TaskSource.LoadDataFromBuf_TSAFE(SingleRecGroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (ret == TransactionResult.Done)
                        {
                            // A read by number records both the number and the date/time found. A
                            // read by date/time records only the date/time.
                            if (RequestedRecordNumber.HasValue)
                            {
                                ReadedRecordNumber = (uint)m_RecordNumberVar.GetAsUInt64_Raw;
                                ReadedRecordDateTime = m_RecordDTVar.VariableValue;
                            }
                            else ReadedRecordDateTime = m_RecordDTVar.VariableValue;
                        }
                        break;
                }
                // Success resets the retry counter and moves from step 0 to 1, or from step 1 to
                // -1, which ends the task.
                if (ret == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    if (newTrNumber == 1)
                        newTrNumber = -1;
                    else
                        ++newTrNumber;
                }
                else if (ret != TransactionResult.Undefined)
                {
                    // The counter is shared by both steps and cleared only on success. NoAnswer
                    // ends the task at two failures and ProtocolException at the second failure.
                    // Other results leave newTrNumber unchanged.
                    ++m_retryCnt;
                    if (ret == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr ||
                        ret == TransactionResult.ProtocolException && m_retryCnt > 1)
                        newTrNumber = -1;
                }
                // The busy flag set in WriteCommandToSndBuf is released only once the task has
                // ended, whether it succeeded or gave up.
                if (newTrNumber < 0)
                    TaskSource.m_DeviceBusy = false;
                return ret;
            }

            #endregion HPTask impl
        }

        // Starts a chain by date/time with no record number, and stores the task so
        // BeginReadNextArchiveRecord can take its settings. The standard begin or done report is
        // enabled only when the matching callback is null.
        ulong IHasArchivesAndReports.BeginReadFirstArchiveRecord(ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, true,archType, channelNum, archRecDT, null, trBeginCallback, trDoneCallback, tag);
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = trBeginCallback == null;
            m_PrevArchTaskRef.EnableStandartReport_TrDone = trDoneCallback == null;
            HighPriorityTask newTask = m_PrevArchTaskRef;
            return AddTransactionTask(newTask);
        }

        // The record number is non-null, so the request is built by number and the
        // DateTime.MinValue passed in is never written.
        ulong IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(this, true, ArchiveTypeEnum.Interval_ByRecNum, channelNum, DateTime.MinValue, recNumber, trBeginCallback, trDoneCallback, tag);
            m_PrevArchTaskRef.EnableStandartReport_TrBegin = trBeginCallback == null;
            m_PrevArchTaskRef.EnableStandartReport_TrDone = trDoneCallback == null;
            HighPriorityTask newTask = m_PrevArchTaskRef;
            return AddTransactionTask(newTask);
        }

        // Set only by the two BeginReadFirst methods. BeginReadNextArchiveRecord dereferences it,
        // so calling that method before either of them throws NullReferenceException.
        private MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef;

        // Builds a new task with isFirstRead false, copying archive type, channel, callbacks and
        // report flags from the stored first task. A null recNumber selects the date/time request.
        ulong IHasArchivesAndReports.BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag)
        {
            HighPriorityTask newTask;
            newTask = new MyHPTask_ReadSingleArchRecord_Impl(this, false ,m_PrevArchTaskRef.ArchRecordType, m_PrevArchTaskRef.ChannelNum, archRecDT, recNumber, m_PrevArchTaskRef.Callback_TransactionBegin, m_PrevArchTaskRef.Callback_TransactionDone, tag);
            newTask.EnableStandartReport_TrBegin = m_PrevArchTaskRef.EnableStandartReport_TrBegin;
            newTask.EnableStandartReport_TrDone = m_PrevArchTaskRef.EnableStandartReport_TrDone;
            return AddTransactionTask(newTask);
        }

        // Reads one event record in up to three steps. Step 0 reads the archive summary (count and
        // first and last dates), step 1 writes the wanted record index, and step 2 reads the
        // record. The read-only properties then decode it. A task built from a previous one shares
        // its summary variables, so a chain reads the summary only once.
        internal class MyHPTask_ReadSingleEventRecord_Impl : HighPriorityTask
        {
            #region Variables

            /// <summary>
            /// True only when the task was built without a previous task.
            /// </summary>
            public readonly bool IsFirstRecord; 

            public readonly DateTime m_RequestedRecordDateTime;
            public readonly uint? m_RequestedRecordNumber;

            //прочитанное описание событийного архива
            private GroupOfVariables m_SummaryEventArchInfo;
            /// <summary>
            /// Count at 0x2100 to 0x2101, first date at 0x2102 to 0x2108, last date from 0x2109.
            /// These variables are created once and shared along a chain.
            /// </summary>
            private SlaveVar_Integer m_SEA_QuantityOfRecordsVar;
            private SlaveVar_DateTime m_SEA_FirstRecordDateTimeVar;
            private SlaveVar_DateTime m_SEA_LastRecordDateTimeVar;

            //Номер запрашиваемого события для чтения
            private SlaveVar_Integer m_IndexOfRequestingRecordVar;

            //Прочитанное событие
            private GroupOfVariables m_ReadedEventRecord;
            /// <summary>
            /// The record read back starts with its index at 0x2200 to 0x2201, then the seven-cell
            /// date/time at 0x2202 to 0x2208, then the event code at 0x2209.
            /// </summary>
            private SlaveVar_Integer m_IndexOfReadedRecordVar;
            private SlaveVar_DateTime m_RER_RecordDateTimeVar;
            private SlaveVar_Integer m_RER_EventCodeVar;
            private SlaveVar_Integer m_RER_ParamTypeVar;
            private SlaveVar_Integer m_RER_ParamCodeVar;
            private SlaveVar_Integer m_RER_ParamDataSizeVar;
            /// <summary>
            /// The ten data words at 0x220D to 0x2216 are repacked into m_EventParamValueData after
            /// step 2.
            /// </summary>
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
            /// Null until step 2 succeeds, so RER_ParamValue returns null before then.
            /// </summary>
            private byte[] m_EventParamValueData; 

            /// <summary>
            /// Codes 1 to 8 have names. Any other code gives the unknown-event text with the code
            /// in decimal.
            /// </summary>
            private static string GetEventStrByCode(int eventCode)
            {
                string ret = null;
                switch (eventCode)
                {
                    case 0x01: ret = "Включение питания"; break;
                    case 0x02: ret = "Изменение настроек по внешнему интерф."; break;
                    case 0x03: ret = "Изменение настроек из меню прибора"; break;
                    case 0x04: ret = "Изменение настроек ИСП"; break;
                    case 0x05: ret = "Инициализация архива"; break;
                    case 0x06: ret = "Изменение даты/времени внутренних часов"; break;
                    case 0x07: ret = "Обновление ПО"; break;
                    case 0x08: ret = "Подключение по GPRS"; break;
                    default:
                        ret = "Неизвестное событие. Код " + eventCode;
                        break;
                }
                return ret;
            }

            /// <summary>
            /// Unlisted codes give the unknown-parameter text in decimal, so 0x4000 reads as "Код
            /// 16384".
            /// </summary>
            private static string GetParamNameByCode(int paramCode)
            {
                string ret = null;
                switch (paramCode)
                {
                    case 0x0001: ret = "Дата/время включения"; break;
                    case 0x0002: ret = "evGPRSConnect"; break;
                    case 0x0003: ret = "Дата/время инициализации"; break;
                    case 0x0004: ret = "Новая версия ПО"; break;
                    case 0x0005: ret = "evChangePP"; break;
                    case 0x0006: ret = "evInitInterval"; break;
                    case 0x0007: ret = "evFactorySettings"; break;
                    case 0x100A: ret = "evReadDt"; break;
                    case 0x100B: ret = "Новое значение даты/времени"; break;
                    case 0x100C: ret = "Новое значение начала суток"; break;
                    case 0x100D: ret = "Новое значение расчётных суток"; break;
                    case 0x100E: ret = "evLog_N"; break;
                    case 0x100F: ret = "evPP_ID"; break;
                    case 0x1010: ret = "Новое значение Qмин"; break;
                    case 0x1011: ret = "Новое значение Qмакс"; break;
                    case 0x1012: ret = "Новое значение Qотс"; break;
                    case 0x1013: ret = "Новое значение Qдог"; break;
                    case 0x1014: ret = "Новое значение Qдог,мин"; break;
                    case 0x1015: ret = "Новое значение Tмин"; break;
                    case 0x1016: ret = "Новое значение Tмакс"; break;
                    case 0x1017: ret = "Новое значение Tдог"; break;
                    case 0x1018: ret = "Новое значение Pмин"; break;
                    case 0x1019: ret = "Новое значение Pмакс"; break;
                    case 0x101A: ret = "Новое значение Pдог"; break;
                    case 0x101B: ret = "Новое значение Pбар"; break;
                    case 0x101C: ret = "evVs_min"; break;
                    case 0x101D: ret = "evVs_max"; break;
                    case 0x101E: ret = "evVs_dog"; break;
                    case 0x101F: ret = "evVp_min"; break;
                    case 0x1020: ret = "evVp_max"; break;
                    case 0x1021: ret = "evVp_dog"; break;
                    case 0x1022: ret = "evD"; break;
                    case 0x1023: ret = "Новое значение: Азот,%"; break;
                    case 0x1024: ret = "Новое значение: CO2,%"; break;
                    case 0x1025: ret = "Новое значение: плотность, кг/м³"; break;
                    case 0x1026: ret = "evdriveReg"; break;
                    case 0x1027: ret = "evdTimeArhive"; break;
                    case 0x1028: ret = "evX1"; break;
                    case 0x1029: ret = "evX2"; break;
                    case 0x102A: ret = "evLengthRecArhive"; break;
                    case 0x102B: ret = "evCountArhieve"; break;
                    case 0x102C: ret = "evTimeLCDEnabled"; break;
                    case 0x102D: ret = "Новое значение веса импульса"; break;
                    case 0x102E: ret = "evdTimeClean"; break;
                    case 0x102F: ret = "evQnc"; break;
                    case 0x1030: ret = "evTipDD"; break;
                    case 0x1031: ret = "evCleanOn"; break;
                    case 0x1032: ret = "evIdacMin"; break;
                    case 0x1033: ret = "evIdacMax"; break;
                    case 0x1034: ret = "evDac"; break;
                    case 0x1035: ret = "evDacType"; break;
                    case 0x1036: ret = "evKsg"; break;
                    case 0x1037: ret = "evTypeCalc"; break;
                    case 0x2000: ret = "evArchRecord"; break;
                    case 0x2001: ret = "evIntRecord"; break;
                    case 0x2100: ret = "evInfoRec"; break;
                    case 0x2101: ret = "evReadInfoBDT"; break;
                    case 0x2102: ret = "evReadInfoEDT"; break;
                    case 0x2200: ret = "evEventRec"; break;
                    case 0x2300: ret = "Новый заводской номер"; break;
                    case 0x2301: ret = "evIPAddrBootPr"; break;
                    case 0x2302: ret = "evIPPortBootPr"; break;
                    case 0x2303: ret = "evIPAddrBootRes"; break;
                    case 0x2304: ret = "evIPPortBootRes"; break;
                    case 0x2305: ret = "evAPName"; break;
                    case 0x2306: ret = "evUserName"; break;
                    case 0x2307: ret = "evUserPass"; break;
                    case 0x2308: ret = "evIntervalSize"; break;
                    case 0x2309: ret = "Коэфф. сжимаемости: константа"; break;
                    case 0x3000: ret = "Метод расчёта Ксж"; break;
                    case 0x3001: ret = "Новое значение: плотность, кг/м³"; break;
                    case 0x3002: ret = "Новое значение: Азот,%"; break;
                    case 0x3003: ret = "Новое значение: CO2,%"; break;
                    case 0x3004: ret = "Метан"; break;
                    case 0x3005: ret = "Этан"; break;
                    case 0x3006: ret = "Пропан "; break;
                    case 0x3007: ret = "н-Бутан"; break;
                    case 0x3008: ret = "Изобутан"; break;
                    case 0x3009: ret = "н-Пентан"; break;
                    case 0x300A: ret = "Изопентан"; break;
                    case 0x300B: ret = "н-Гексан"; break;
                    case 0x300C: ret = "н-Гептан"; break;
                    case 0x300D: ret = "н-Октан"; break;
                    case 0x300E: ret = "н-Нонан"; break;
                    case 0x300F: ret = "н-Декан"; break;
                    case 0x3010: ret = "Водород"; break;
                    case 0x3011: ret = "Кислород"; break;
                    case 0x3012: ret = "Монооксид углерода"; break;
                    case 0x3013: ret = "Вода "; break;
                    case 0x3014: ret = "Сероводород"; break;
                    case 0x3015: ret = "Гелий"; break;
                    case 0x3016: ret = "Аргон"; break;
                    case 0x3017: ret = "Компонент 22"; break;
                    case 0x3018: ret = "Компонент 23"; break;
                    case 0x3019: ret = "Компонент 24"; break;
                    case 0x301A: ret = "Компонент 25"; break;
                    case 0x301B: ret = "Компонент 26"; break;
                    case 0x301C: ret = "Компонент 27"; break;
                    case 0x301D: ret = "Компонент 28"; break;
                    case 0x301E: ret = "Компонент 29"; break;
                    case 0x301F: ret = "Компонент 30"; break;
                    case 0x3020: ret = "Компонент 31"; break;
                    case 0x3021: ret = "Компонент 32"; break;
                    case 0x3022: ret = "Компонент 33"; break;
                    case 0x3023: ret = "Компонент 34"; break;
                    case 0x3024: ret = "Компонент 35"; break;
                    case 0x3025: ret = "Компонент 36"; break;
                    case 0x3026: ret = "Компонент 37"; break;
                    case 0x3027: ret = "Компонент 38"; break;
                    case 0x3028: ret = "Компонент 39"; break;
                    case 0x3029: ret = "Компонент 40"; break;
                    case 0x302A: ret = "Компонент 41"; break;
                    case 0x302B: ret = "Компонент 42"; break;
                    case 0x302C: ret = "Компонент 43"; break;
                    case 0x302D: ret = "Компонент 44"; break;
                    case 0x302E: ret = "Компонент 45"; break;
                    case 0x302F: ret = "Компонент 46"; break;
                    case 0x3030: ret = "Компонент 47"; break;
                    case 0x3031: ret = "Компонент 48"; break;
                    case 0x3032: ret = "Компонент 49"; break;
                    case 0x3033: ret = "Компонент 50"; break;
                    case 0x3034: ret = "Компонент 51"; break;
                    case 0x3035: ret = "Компонент 52"; break;
                    case 0x3036: ret = "Компонент 53"; break;
                    case 0x3037: ret = "Компонент 54"; break;
                    case 0x3038: ret = "Компонент 55"; break;
                    case 0x3039: ret = "Компонент 56"; break;
                    case 0x303A: ret = "Компонент 57"; break;
                    case 0x303B: ret = "Компонент 58"; break;
                    case 0x303C: ret = "Компонент 59"; break;
                    case 0x303D: ret = "Компонент 60"; break;
                    case 0x303E: ret = "Компонент 61"; break;
                    case 0x303F: ret = "Компонент 62"; break;
                    case 0x3040: ret = "Компонент 63"; break;
                    case 0x3041: ret = "Сумма долей компонент смеси"; break;
                    default:
                        ret = "Неизвестный параметр. Код " + paramCode;
                        break;
                }
                return ret;
            }
            /// <summary>
            /// Turns raw event-parameter bytes into text according to the type code. rawData[0] is
            /// the least significant byte for the integer paths. A size of 0 gives null, and a size
            /// above the buffer is cut to the buffer length of 20. Any type or size not handled
            /// below returns the unknown-type text with a hex dump of the bytes used.
            /// </summary>
            private static string GetParamValueByTypeFromRAWData(int paramId, int typeCode, int dataSize, byte[] rawData)
            {
                if (dataSize == 0)
                    return null;
                if (dataSize > rawData.Length)
                    dataSize = rawData.Length;

                Convert8BytesBlock cnvBlock = new Convert8BytesBlock();

                string ret = "Неизвестный тип данных: код " + typeCode + ", данные 0x" + BitConverter.ToString(rawData, 0, dataSize);
                switch (typeCode)
                {
                    case 0x00: //целочисленное со знаком
                        // Sizes 1, 2, 4 and 8 are read through the signed views of
                        // Convert8BytesBlock. Sizes 3, 5, 6 and 7 are built without sign, highest
                        // index first: bytes 01 02 03 give 0x030201 = 197121. Sizes 9 and up keep
                        // the fallback text.
                        if (dataSize < 9)
                        {
                            ulong intVal = 0;
                            switch (dataSize)
                            {
                                case 1:
                                    cnvBlock.Byte0 = rawData[0];
                                    ret = cnvBlock.SignedByte0.ToString();
                                    break;
                                case 2:
                                    cnvBlock.Byte0 = rawData[0]; cnvBlock.Byte1 = rawData[1];
                                    ret = cnvBlock.SignedWord0.ToString();
                                    break;
                                case 4:
                                    cnvBlock.Byte0 = rawData[0]; cnvBlock.Byte1 = rawData[1]; cnvBlock.Byte2 = rawData[2]; cnvBlock.Byte3 = rawData[3];
                                    ret = cnvBlock.SignedDWord0.ToString();
                                    break;
                                case 8:
                                    cnvBlock.Byte0 = rawData[0]; cnvBlock.Byte1 = rawData[1]; cnvBlock.Byte2 = rawData[2]; cnvBlock.Byte3 = rawData[3];
                                    cnvBlock.Byte4 = rawData[4]; cnvBlock.Byte5 = rawData[5]; cnvBlock.Byte6 = rawData[6]; cnvBlock.Byte7 = rawData[7];
                                    ret = cnvBlock.SignedQWord0.ToString();
                                    break;
                                default:
                                    for (int dodI = dataSize - 1; dodI >= 0;  dodI--)
                                    {
                                        intVal = (intVal << 8) | rawData[dodI];
                                    }
                                    ret = intVal.ToString();
                                    break;
                            }
                        }
                        break;
                    case 0x01: //целочисленное беззнаковое
                        // The bytes are built into an unsigned value from the last index down.
                        // With paramId 0x3000, the values 0, 1 and 2 become method names; any
                        // other value stays as a decimal number.
                        if (dataSize < 9)
                        {
                            ulong intVal = 0;
                            for (int dodI = dataSize - 1; dodI >= 0; dodI--)
                            {
                                intVal = (intVal << 8) | rawData[dodI];
                            }
                            ret = intVal.ToString();
                            switch (paramId)
                            {
                                case 0x3000:
                                    switch (intVal)
                                    {
                                        case 0: ret = "Ксж=CONST"; break;
                                        case 1: ret = "GERG-91 mod"; break;
                                        case 2: ret = "ВНИЦ СМВ"; break;
                                    }
                                    break;
                            }
                        }
                        break;
                    // Both float codes are handled the same way. Four bytes are shown as a float
                    // and eight as a double, read from Byte0 up; any other size keeps the fallback
                    // text.
                    case 0x02:// floating point format with 32bits ( Most significant first )
                    case 0x03: //floating point format with 32bits ( Least significant first )
                        if (dataSize == 4)
                        {
                            cnvBlock.Byte0 = rawData[0]; cnvBlock.Byte1 = rawData[1]; cnvBlock.Byte2 = rawData[2]; cnvBlock.Byte3 = rawData[3];
                            ret = cnvBlock.Float0.ToString();
                        }
                        if (dataSize == 8)
                        {
                            cnvBlock.Byte0 = rawData[0]; cnvBlock.Byte1 = rawData[1]; cnvBlock.Byte2 = rawData[2]; cnvBlock.Byte3 = rawData[3];
                            cnvBlock.Byte4 = rawData[4]; cnvBlock.Byte5 = rawData[5]; cnvBlock.Byte6 = rawData[6]; cnvBlock.Byte7 = rawData[7];
                            ret = cnvBlock.Double0.ToString();
                        }
                        break;
                    case 0x04: //текст
                        // Text is decoded with Windows code page 1251 over the clamped size.
                        ret = Encoding.GetEncoding(1251).GetString(rawData, 0, dataSize);
                        break;
                    // These type codes, and 0x0B to 0x0F below, have no decoding and keep the
                    // fallback text.
                    case 0x05: break;
                    case 0x06: break;
                    case 0x07: break;
                    case 0x08: break;
                    case 0x09: break;
                    case 0x0A: //Date/time franct type
                        // Only a seven-byte value is formatted: day from byte 4, month from byte
                        // 5, year as 2000 plus byte 6, hour from byte 2 and minute from byte 1.
                        // Bytes 0 and 3 are not used.
                        if (dataSize == 7)
                            ret = string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}", rawData[4], rawData[5], 2000 + rawData[6], rawData[2], rawData[1]);
                        break;
                    case 0x0B: break;
                    case 0x0C: break;
                    case 0x0D: break;
                    case 0x0E: break;
                    case 0x0F: break;
                }
                return ret;
            }

            #endregion
            #region summary event archive info
            
            public uint? SEAI_QuantityOfRecords
            {
                get
                {
                    // Like the other summary and record properties, this returns null until its
                    // variable has been loaded by the matching step.
                    return m_SEA_QuantityOfRecordsVar.IsLoaded ? (uint?)m_SEA_QuantityOfRecordsVar.GetAsUInt64_Raw : null;
                }
            }
            public DateTime? SEAI_FirstRecordDateTime
            {
                get
                {
                    return m_SEA_FirstRecordDateTimeVar.IsLoaded ? (DateTime?)m_SEA_FirstRecordDateTimeVar.VariableValue : null;
                }
            }
            public DateTime? SEAI_LastRecordDateTime
            {
                get
                {
                    return m_SEA_LastRecordDateTimeVar.IsLoaded ? (DateTime?)m_SEA_LastRecordDateTimeVar.VariableValue : null;
                }
            }

            #endregion
            #region event record
            
            public uint? RER_IndexOfRecord
            {
                get
                {
                    return m_IndexOfReadedRecordVar.IsLoaded ? (uint?)m_IndexOfReadedRecordVar.GetAsUInt64_Raw : null;
                }
            }

            public DateTime? RER_RecordDateTime
            {
                get
                {
                    return m_RER_RecordDateTimeVar.IsLoaded ? (DateTime?)m_RER_RecordDateTimeVar.VariableValue : null;
                }
            }
            
            public string RER_EventString
            {
                get
                {
                    // Turns the code into text through GetEventStrByCode, so unknown codes still
                    // give a string once the record is loaded.
                    return m_RER_EventCodeVar.IsLoaded ? GetEventStrByCode(m_RER_EventCodeVar.GetAsInt32) : null;
                }
            }

            public string RER_ParamName
            {
                get
                {
                    return m_RER_ParamCodeVar.IsLoaded ? GetParamNameByCode(m_RER_ParamCodeVar.GetAsInt32) : null;
                }
            }

            public string RER_ParamValue
            {
                get
                {
                    // Needs type, size and the repacked buffer. The parameter code is passed as
                    // well, so that 0x3000 values can be shown as method names.
                    if (m_RER_ParamTypeVar.IsLoaded && m_RER_ParamDataSizeVar.IsLoaded && m_EventParamValueData != null)
                        return GetParamValueByTypeFromRAWData(m_RER_ParamCodeVar.GetAsInt32, m_RER_ParamTypeVar.GetAsInt32, m_RER_ParamDataSizeVar.GetAsInt32, m_EventParamValueData);
                    else return null;
                }
            }
            #endregion

            /// <summary>
            /// Event reads allow three NoAnswer failures, one more than archive reads.
            /// </summary>
            private readonly int m_MaxRetriesHPTr = 3;

            /// <summary>
            /// With no previous task it creates the summary group. Otherwise it takes over the
            /// previous task's summary group and variables, so step 0 is skipped once they are
            /// loaded. The request and result variables are always new.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(SlaveDevice_v3 src, MyHPTask_ReadSingleEventRecord_Impl prevTask,  DateTime _RequestedRecordDateTime, uint? recNumber, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback)
                : base(src, null, trBeginCallback, trDoneCallback)
            {
                IsFirstRecord = prevTask == null;
                TaskMaxTimeToLife_Sec = 15;
                m_RequestedRecordDateTime = _RequestedRecordDateTime;
                m_RequestedRecordNumber = recNumber;
                if (prevTask == null)
                {
                    m_SummaryEventArchInfo = new GroupOfVariables(SegmentCellType.Word, 3, 1);
                    m_SummaryEventArchInfo.AddVariable(m_SEA_QuantityOfRecordsVar = new SlaveVar_Integer(0x2100U, S_UInt32Type, S_BytesOrder32, "Кол-во записей"));
                    m_SummaryEventArchInfo.AddVariable(m_SEA_FirstRecordDateTimeVar = new SlaveVar_DateTime(0x2102, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время первой записи"));
                    m_SummaryEventArchInfo.AddVariable(m_SEA_LastRecordDateTimeVar = new SlaveVar_DateTime(0x2109, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время последней записи"));
                }
                else
                {
                    m_SummaryEventArchInfo = prevTask.m_SummaryEventArchInfo;
                    m_SEA_QuantityOfRecordsVar = prevTask.m_SEA_QuantityOfRecordsVar;
                    m_SEA_FirstRecordDateTimeVar = prevTask.m_SEA_FirstRecordDateTimeVar;
                    m_SEA_LastRecordDateTimeVar = prevTask.m_SEA_LastRecordDateTimeVar;
                }
                // 0x32200 splits into 3 above bit 16 and 0x2200 below, the low address that
                // m_IndexOfReadedRecordVar reads back in the result group.
                m_IndexOfRequestingRecordVar = new SlaveVar_Integer(0x32200U, S_UInt32Type, S_BytesOrder32, "Номер события");
                m_IndexOfRequestingRecordVar.SetReadWriteAccess(true, true);
                m_IndexOfRequestingRecordVar.CellStoreType = SegmentCellType.Word;
                m_ReadedEventRecord = new GroupOfVariables(SegmentCellType.Word, 3, 2);
                m_ReadedEventRecord.AddVariable(m_IndexOfReadedRecordVar = new SlaveVar_Integer(0x2200, S_UInt32Type, S_BytesOrder32, "Номер события"));
                m_ReadedEventRecord.AddVariable(m_RER_RecordDateTimeVar = new SlaveVar_DateTime(0x2202U, SlaveVar_DateTime.ValueTypes.DT_AKO, "Дата/время записи"));
                m_ReadedEventRecord.AddVariable(m_RER_EventCodeVar = new SlaveVar_Integer(0x2209, S_UInt16Type, S_BytesOrder16, "Код события"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamTypeVar = new SlaveVar_Integer(0x220AU, S_UInt16Type, S_BytesOrder16, "Тип параметра"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamCodeVar = new SlaveVar_Integer(0x220BU, S_UInt16Type, S_BytesOrder16, "Код параметра"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamDataSizeVar = new SlaveVar_Integer(0x220CU, S_UInt16Type, S_BytesOrder16, "Кол-во байт данных"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData1Var = new SlaveVar_Integer(0x220D, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData2Var = new SlaveVar_Integer(0x220E, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData3Var = new SlaveVar_Integer(0x220F, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData4Var = new SlaveVar_Integer(0x2210, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData5Var = new SlaveVar_Integer(0x2211, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData6Var = new SlaveVar_Integer(0x2212, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData7Var = new SlaveVar_Integer(0x2213, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData8Var = new SlaveVar_Integer(0x2214, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData9Var = new SlaveVar_Integer(0x2215, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(m_RER_ParamData10Var = new SlaveVar_Integer(0x2216, S_UInt16Type, S_BytesOrder16, "Данные"));
                m_ReadedEventRecord.AddVariable(new SlaveVar_Integer(0x2217U, S_UInt16Type, S_BytesOrder16, "Разграничение доступа к архивной информации"));
            }

            /// <summary>
            /// Continues a chain on the same device, with the same callbacks and the shared
            /// summary.
            /// </summary>
            public MyHPTask_ReadSingleEventRecord_Impl(MyHPTask_ReadSingleEventRecord_Impl prevTask, DateTime _RequestedRecordDateTime, uint? recNumber)
                : this(prevTask.TaskSource, prevTask, _RequestedRecordDateTime, recNumber, prevTask.Callback_TransactionBegin, prevTask.Callback_TransactionDone)
            {
            }

            #region HPTask impl

            /// <summary>
            /// Unlike the archive task, this method does not touch the device busy flag.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                int trNum = _trNumber;

                trDescr = null;
                int aduSize = 0;
                _FirstAnswerBlockSize = 0;

                if (trNum < 0)
                    trNum = 0;

                _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
                bool need = false;

                // Later tasks in a chain start at step 1, because the shared summary is already
                // loaded.
                if (trNum == 0 && m_SummaryEventArchInfo.IsLoaded)
                    trNum = 1;
                switch (trNum)
                {
                    case 0:
                        // 2000 ms is only the starting value passed by reference, and
                        // MakeADU_ForUpdateObject may change it.
                        _MaxWaitAnswer_MS = 2000;
                        need = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref aduSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_SummaryEventArchInfo);
                        trDescr = "Запрос сведений об архиве событий...";
                        break;
                    case 1:
                        _MaxWaitAnswer_MS = 1500;
                        if (m_RequestedRecordNumber.HasValue)
                        {
                            aduSize = TaskSource.MakeADU_WriteVariable(m_IndexOfRequestingRecordVar, m_RequestedRecordNumber.Value, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            trDescr = string.Format("Запись номера запрашиваемой записи ({0})...", m_RequestedRecordNumber);
                            need = aduSize != 0;
                        }
                        else
                        {
                            // With no number requested, the record count from the summary is
                            // written as the index. The count is always loaded here, because step
                            // 1 is reached only after step 0 succeeds or the summary was already
                            // loaded.
                            aduSize = TaskSource.MakeADU_WriteVariable(m_IndexOfRequestingRecordVar, (uint)m_SEA_QuantityOfRecordsVar.GetAsUInt64_Raw, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            trDescr = string.Format("Запись номера последней записи ({0})...", m_SEA_QuantityOfRecordsVar.GetAsUInt64_Raw);
                            need = aduSize != 0;
                        }
                        break;
                    case 2:
                        // The 6000 ms timeout is set after the request is built, so it replaces
                        // any value MakeADU_ForUpdateObject chose.
                        need = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref aduSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_ReadedEventRecord);
                        _MaxWaitAnswer_MS = 6000;
                        trDescr = "Запрос сведений...";
                        break;
                }
                if (!need)
                    return 0;
                return aduSize;
            }

            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult ret = TransactionResult.Undefined;
                if (receivedBytes == 0)
                    ret = TransactionResult.NoAnswer;
                // This mirrors the skip in WriteCommandToSndBuf, so the answer is parsed as the
                // step that was actually sent.
                if (newTrNumber == 0 && m_SummaryEventArchInfo.IsLoaded)
                    ++newTrNumber;
                switch (newTrNumber)
                {
                    case 0:
                        ret = TaskSource.LoadDataFromBuf_TSAFE(m_SummaryEventArchInfo, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 1:
                        ret = TaskSource.LoadDataFromBuf_TSAFE(m_IndexOfRequestingRecordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        break;
                    case 2:
                        ret = TaskSource.LoadDataFromBuf_TSAFE(m_ReadedEventRecord, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        if (ret == TransactionResult.Done)
                        {
                            // Data word k lands at bytes 20-2k (low) and 21-2k (high), so word 10
                            // fills bytes 0 and 1 and word 1 fills bytes 18 and 19. With word 10 =
                            // 0x1234, type 1 and size 2, the result is 0x1234 = 4660.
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
                // Success ends the task after step 2, or moves on to the next step. Failures count
                // toward three NoAnswers or two ProtocolExceptions before newTrNumber becomes -1.
                if (ret == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    if (newTrNumber == 2)
                        newTrNumber = -1;
                    else
                        ++newTrNumber;
                }
                else if (ret != TransactionResult.Undefined)
                {
                    ++m_retryCnt;
                    if (ret == TransactionResult.NoAnswer && m_retryCnt >= m_MaxRetriesHPTr ||
                        ret == TransactionResult.ProtocolException && m_retryCnt > 1)
                        newTrNumber = -1;
                }
                return ret;
            }

            #endregion
        }

        bool IHasArchivesAndReports.HasReports
        {
            // Always true, so the reports form from CreateAndGetReportsMakerForm is offered.
            get { return true; }
        }

        Form IHasArchivesAndReports.CreateAndGetReportsMakerForm()
        {
            return new GALDELIX.Forms.Devices.Form_Report_Universal(this);
        }

        //для записи отчетов по архиву: графиков, таблиц;
        KeyValuePair<uint, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType)
        {
            // The same single channel is returned for every report type.
            return S_AvailableChannels;
        }

        System.Collections.Generic.IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer)
        {
            // Returns null with a null container for every archive type.
            recordContainer = null;
            return null;
        }

        SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable()
        {
            return Var_ContractHour;
        }

        HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            // Always null for any archive type or earlier task.
            return  null;
        }


        // Reports the parameter-map version by joining the two firmware version parts.
        private class UfgVrg2ReportDeviceInfo : ReportDeviceInfo_VK_ReportServerId
        {
            public UfgVrg2ReportDeviceInfo(SlaveDevice_UniModbus src, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
                : base(src, trBeginCallback, trDoneCallback, tag) { }
            public override string ParamsMapVersionDetected
            {
                get
                {
                    // Returns null unless both parts are present; otherwise it joins them with a
                    // dot, so "1" and "16" give "1.16".
                    if (string.IsNullOrEmpty(DeviceMtrFWVer) || string.IsNullOrEmpty(DeviceNonMtrFWVer))
                        return null;
                    return DeviceMtrFWVer + '.' + DeviceNonMtrFWVer;
                }
            }
        }
        #endregion

        UserControl ISpecificVisualizations.CreateAndGetCustomControl(IOChannelState curIOState)
        {
            // No custom control exists, so null is returned for every I/O state.
            return null;
        }

        // Does nothing with the completed transaction data.
        void ISpecificVisualizations.CustomControl_LoadResultOfDoneAUTransaction(AUTransactionCompletedEventArgs trDoneData)
        {
        }

        // Nothing is released here.
        void  IDisposable.Dispose()
        {
        }
    }
}
