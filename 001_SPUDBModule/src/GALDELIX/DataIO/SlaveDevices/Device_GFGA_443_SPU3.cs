/*
 * Drives one SPU unit as a register-based slave over UDP: it polls current measurements into a
 * lock-guarded snapshot and queues three kinds of multi-step high-priority tasks on the device's
 * packet scheduler. These tasks switch the measuring diapason by moving valves and writing the
 * control register, switch external charging power, and read the control register and barometric
 * pressure. Each task is a small state machine. WriteCommandToSndBuf builds the request for step
 * trNumber. ProcessAnswer decodes the reply and moves to the next step, or ends the run by setting
 * newTrNumber to -1, giving up after five failed attempts. The valve task reports its progress to
 * other threads through the volatile mv_ChangeValvesStateProgress100 field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using U3RamAddr_Device = System.UInt32;
using SPU_33.CommonTypes;
using GALDELIX.WMI.Battery;

namespace GALDELIX.DataIO.SlaveDevices
{
    /// <summary>
    /// IExternalPowerOnOff is implemented explicitly, so Available and SetExternalPower can be
    /// reached only through an interface-typed reference, not through a Device_GFGA_443_SPU3
    /// variable.
    /// </summary>
    class Device_GFGA_443_SPU3 : SlaveDevice_UniModbus, IExternalPowerOnOff
    {
        /// <summary>
        /// Дискретные выходы СПУ
        /// </summary>
        [Flags]
        private enum SPU3_DiscretteOuts : ushort
        {
            None                = 0x0000,
            Charge_PC_On        = 0x2000,   // Вывод в состояние "Оn" подключения внешней батареи ПК (ОБЩИЙ!)

            OnOffPowerFREQ_1   = 0x0002,   // вывод в состояние "Оn" включения питания преобразователя поверки.
            OnOffPowerFREQ_2   = 0x0004,   // вывод в состояние "Оn" включения питания преобразователя поверки.
        }

        /// <summary>
        /// The control register address is shared by the diapason-switch task (steps 9 and 10) and
        /// the standard-volume task (step 0). Each task declares its own variable at this address.
        /// </summary>
        private const uint C_CtrlRegAddress = 0x00030022;
        private const uint C_PbarRegAddress = 0x00030064;

        /// <summary>
        /// Byte order and value types shared by every 32-bit variable declared in this class and
        /// its nested tasks. Changing them here changes how all of these values are encoded and
        /// decoded.
        /// </summary>
        internal static readonly BytesOrder S_BytesOrder32 = BytesOrder.BA_DC;
        internal static readonly SlaveVar_Float.ValueTypes S_FloatType = SlaveVar_Float.ValueTypes.Float32;
        internal static readonly SlaveVar_Integer.ValueTypes S_UIntType = SlaveVar_Integer.ValueTypes.UInt32;

 
        #region Data for SPU
        /// <summary>
        /// Each 32-bit value spans two 16-bit registers, so consecutive addresses step by 2.
        /// Address 0x08 is not part of this group, and 0x10 and 0x12 are used by the power-control
        /// variables.
        /// </summary>
        private SlaveVar_Float m_Qc = new SlaveVar_Float(0x00000, S_FloatType, S_BytesOrder32,
                                                                "Расход приведенный к стандартным условиям", null,null);
        private SlaveVar_Float m_T = new SlaveVar_Float(0x00002, S_FloatType, S_BytesOrder32,
                                                                "Температура газа, °C", null,null);
        private SlaveVar_Float m_Pabs = new SlaveVar_Float(0x00004, S_FloatType, S_BytesOrder32,
                                                                 "Абсолютное давление газа (МПа)", null,null);
        private SlaveVar_Float m_Freq = new SlaveVar_Float(0x00006, S_FloatType, S_BytesOrder32,
                                                                 "Частота (Гц)", null,null);
        private SlaveVar_Float m_Qw = new SlaveVar_Float(0x0000A, S_FloatType, S_BytesOrder32,
                                                                 "Рабочий расход газа (м³/ч)", null,null);
        private SlaveVar_Float m_Pizb = new SlaveVar_Float(0x0000C, S_FloatType, S_BytesOrder32,
                                                                "Избыточное давление газа (МПа)", null,null);
        private SlaveVar_Float m_Diap = new SlaveVar_Float(0x00016, S_FloatType, S_BytesOrder32,
                                                                "Диапазон", null,null);
        private SlaveVar_Float m_PerPerc = new SlaveVar_Float(0x00018, S_FloatType, S_BytesOrder32,
                                                                 "Процент периодов (%)", null,null);
        private SlaveVar_Integer m_AlarmCode = new SlaveVar_Integer(0x0001A, S_UIntType, S_BytesOrder32,
                                                                 "Код НС", "X8",null);
        private SlaveVar_Integer m_WarningCode = new SlaveVar_Integer(0x0001C, S_UIntType, S_BytesOrder32,
                                                                 "Код предупреждений", "X8",null);
        /// <summary>
        /// Last member of the polled group, at 0x2C. Its value is not copied into curValues.
        /// </summary>
        private SlaveVar_Integer m_Dummy = new SlaveVar_Integer(0x0002C, S_UIntType, S_BytesOrder32,
                                                                 "Dummy");

        /// <summary>
        /// Polled group holding the eleven current-value variables. LoadDataFromBuf_TSAFE
        /// recognises answers for this group by reference equality with this instance, so the field
        /// must keep the same object.
        /// </summary>
        public readonly GroupOfVariables CV_grp = new GroupOfVariables(1,1000, 4);

        /// <summary>
        /// Device-level variables for the apply-command register (0x10) and the power-state
        /// register (0x12). Each nested task declares its own variables at the same addresses, so
        /// reads made by a task do not update these two.
        /// </summary>
        private SlaveVar_Integer m_ApplyPowerCmd = new SlaveVar_Integer(0x00010, S_UIntType, S_BytesOrder32,
                                                                 "Применить состояние цепей управления питанием");
        private SlaveVar_Integer m_SetPowerState = new SlaveVar_Integer(0x00012, S_UIntType, S_BytesOrder32,
                                                                 "Состояние цепей управления питанием", null, "X8");

        public readonly GroupOfVariables Power_grp = new GroupOfVariables(2,4000, 3);


        /// <summary>
        /// Address cast to U3RamAddr_Device, in segment 3 like the control register and Pbar. This is
        /// a different address space from the plain register numbers above.
        /// </summary>
        public readonly SlaveVar_Integer ApproximationPointsVariable = new SlaveVar_Integer(
                                                                (U3RamAddr_Device)0x00030078,
                                                                S_UIntType, S_BytesOrder32,
                                                                "Кол-во точек аппроксимации");

        
        /// <summary>
        /// Four per-diapason calibration blocks, numbered 1 to 4. Their base addresses are 0x310
        /// apart (0x112, 0x422, 0x732, 0xA42). They are built in the constructor and are not part
        /// of GroupsOfVariables.
        /// </summary>
        public readonly GFG_A_SPU3_SingleDiapCalibrData[] DiapsCalibrationGroups;


        /// <summary>
        /// Snapshot written after each successful CV_grp poll and read by UpdateCVInExtContainer.
        /// Both sides lock on this instance, so the field must not be reassigned while polling
        /// runs, or readers and the writer would lock different objects.
        /// </summary>
        public GFG_A_SPU3_CurValues curValues = new GFG_A_SPU3_CurValues();

        #endregion


        /// <summary>
        /// Registers the variables in their groups, then installs the group list the base class
        /// works from. CV_grp is placed first and Power_grp second.
        /// </summary>
        public Device_GFGA_443_SPU3()
            : base(100, 10)
        {
            UseModbus_TCP = false;// для UDP-пакета режим модбас TCP не исп.
            // Unit identifier placed in requests addressed to this slave.
            UnitID = 2;
        
            CV_grp.AddVariable( m_Qc );
            CV_grp.AddVariable( m_T);
            CV_grp.AddVariable( m_Pabs);
            CV_grp.AddVariable( m_Freq);
            CV_grp.AddVariable( m_Qw);
            CV_grp.AddVariable( m_Pizb);
            CV_grp.AddVariable( m_Diap);
            CV_grp.AddVariable( m_PerPerc);
            CV_grp.AddVariable( m_AlarmCode);
            CV_grp.AddVariable( m_WarningCode);
            CV_grp.AddVariable( m_Dummy );

            Power_grp.AddVariable(m_ApplyPowerCmd);
            Power_grp.AddVariable(m_SetPowerState);

            // A fresh list is assigned here, so any list the base constructor may have set is
            // replaced by these two groups.
            GroupsOfVariables = new List<GroupOfVariables>();
            GroupsOfVariables.Add( CV_grp );
            GroupsOfVariables.Add( Power_grp );

            DiapsCalibrationGroups = new GFG_A_SPU3_SingleDiapCalibrData[]
            {
                new GFG_A_SPU3_SingleDiapCalibrData(1, 0x00112),
                new GFG_A_SPU3_SingleDiapCalibrData(2, 0x00422),
                new GFG_A_SPU3_SingleDiapCalibrData(3, 0x00732),
                new GFG_A_SPU3_SingleDiapCalibrData(4, 0x00A42),
            };
        }

        internal override bool PollsGroupsOfVariables { get { return true; } }

        /// <summary>
        /// Copies the latest snapshot into the caller's container while holding the same lock the
        /// poll handler uses. The caller therefore never gets a mix of values from two different
        /// polls.
        /// </summary>
        public void UpdateCVInExtContainer( GFG_A_SPU3_CurValues extContainer )
        {
            lock (curValues)
            {
                extContainer.UpdateFrom(curValues);
            }
        }

        /// <summary>
        /// Lets the base class decode every answer first. The snapshot is refreshed only when the
        /// result is Done and the request is CV_grp itself. Power_grp answers and task answers pass
        /// through untouched, and the base result is returned unchanged.
        /// </summary>
        internal override TransactionResult LoadDataFromBuf_TSAFE(object requestID, long globalTick_MS,
                                              byte[] loc_SndBuf, int sendedBytes,
                                              bool hasAnswer, byte[] loc_RcvBuf, int readedBytes)
        {
            TransactionResult result = base.LoadDataFromBuf_TSAFE(requestID, globalTick_MS, loc_SndBuf, sendedBytes, hasAnswer, loc_RcvBuf, readedBytes);
            if ((result == TransactionResult.Done) && (object.ReferenceEquals(requestID, CV_grp)))
            {
                lock (curValues)
                {
                    // After a failed poll the previous values and their DataTick_MS stay in place,
                    // so a consumer can see how old the data is from this tick.
                    curValues.DataTick_MS = globalTick_MS;
                    curValues.Qc = m_Qc.VariableValue.Float0;
                    curValues.T = m_T.VariableValue.Float0;
                    curValues.Pabs = m_Pabs.VariableValue.Float0;
                    curValues.Freq = m_Freq.VariableValue.Float0;
                    curValues.Qw = m_Qw.VariableValue.Float0;
                    curValues.Pizb = m_Pizb.VariableValue.Float0;
                    curValues.Diap = m_Diap.VariableValue.Float0;
                    curValues.PerPerc = m_PerPerc.VariableValue.Float0;
                    curValues.AlarmCode = m_AlarmCode.VariableValue.DWord0;
                    curValues.WarningCode = m_WarningCode.VariableValue.DWord0;
                }
            }

            return result;
        }

        #region Управление изменениями состояния клапанов
        /// <summary>
        /// Describes one valve's control bits in the power-state word. PowerMask and MotionMask are
        /// the OR of each flag pair and are used to clear that valve's bits before the new flags
        /// are ORed in.
        /// </summary>
        private class ValveMotionDescr
        {
            public uint PowerMask;
            public uint PowerOnFlag;
            public uint PowerOffFlag;

            public uint MotionMask;
            public uint ForwardFlag;
            public uint ReverseFlag;

            /// <summary>
            /// The initializer value 2 is always replaced, because the only constructor assigns the
            /// argument.
            /// </summary>
            public readonly int MaxOperationTime_Sec = 2;

            public ValveMotionDescr(int _MaxOperationTime_Seс)
            {
                this.MaxOperationTime_Sec = _MaxOperationTime_Seс;
            }

            /// <summary>
            /// Example: arguments (0, 0x00100010, 0, 0x00800080) give PowerMask 0x00100010 and
            /// MotionMask 0x00800080.
            /// </summary>
            public void SetPowerAndMotionFlags(uint _PowerOnFlag, uint _PowerOffFlag, uint _ForwardFlag, uint _ReverseFlag)
            {
                this.PowerOnFlag = _PowerOnFlag;
                this.PowerOffFlag = _PowerOffFlag;
                this.PowerMask = this.PowerOnFlag | this.PowerOffFlag;
                
                this.ForwardFlag = _ForwardFlag;
                this.ReverseFlag = _ReverseFlag;
                this.MotionMask = (_ForwardFlag | _ReverseFlag);
            }
        }

        /// <summary>
        /// Switches the flow sensor to a new diapason in eleven steps (0..10). It reads the
        /// power-state word and writes the valve direction bits, then applies them. It re-reads the
        /// state, writes and applies power bits, then writes power-off bits. It polls frequency
        /// until the longest valve time has passed and applies again. Finally it reads the control
        /// register and writes the diapason number into its top four bits.
        /// </summary>
        public class GFGA_443_HPTask_SetDiapason : HighPriorityTask
        {

            /// <summary>
            /// Обработчик команд перехода на новый диапазон.
            /// Режим: слегка синхронный, без завершающего кадра.
            /// </summary>
            public GFGA_443_HPTask_SetDiapason(Device_GFGA_443_SPU3 src, SingleDiapasonInfo _NewDiapInfo,
                                                uint? curValvesState, 
                                                int maxOpsTime_Valve1, int maxOpsTime_Valve2, int maxOpsTime_Valve3)
                : base(src)
            {
                // Shares the device's own m_Freq instance, so a step-7 read also updates the value
                // that the CV_grp poll uses.
                m_FrequencyVar = src.m_Freq;

                this.m_NewDiapInfo = _NewDiapInfo;
                // Starts at 1 second. The wait at step 7 is therefore at least one second, and the
                // progress division in ProcessAnswer never divides by zero.
                m_MaxValvesMotionTime = 1;
                this.ValveDescs = new ValveMotionDescr[3] 
                {
                    new ValveMotionDescr(maxOpsTime_Valve1),
                    new ValveMotionDescr(maxOpsTime_Valve2),
                    new ValveMotionDescr(maxOpsTime_Valve3)
                };

                // PowerOnFlag and ForwardFlag are zero for every valve. Power-on and opening are
                // therefore expressed by clearing that valve's bits within the mask, while
                // power-off and closing set them.
                this.ValveDescs[0].SetPowerAndMotionFlags(0x0000, 0x00100010, 0x00000000, 0x00800080);
                this.ValveDescs[1].SetPowerAndMotionFlags(0x0000, 0x00200020, 0x00000000, 0x01000100);
                this.ValveDescs[2].SetPowerAndMotionFlags(0x0000, 0x00400040, 0x00000000, 0x02000200);

                // Bit i of MaskOfActiveValves selects valve i. Only the first min(ValvesCnt, 3)
                // bits are examined. Example: active 0b101 with need-open 0b001 gives a power mask
                // of 0x00500050, a motion mask of 0x02800280 and motion flags of 0x02000200. Valve
                // 0 opens, which adds 0, and valve 2 closes, which adds 0x02000200.
                int maskOfActiveValves = this.m_NewDiapInfo.MaskOfActiveValves;

                for (int valveNum = 0; (valveNum < this.m_NewDiapInfo.ValvesCnt) && (valveNum < ValveDescs.Length); valveNum++)
                {                        // Проверяем, присутствует ли данный клапан в новом состоянии
                    if ((maskOfActiveValves & (1 << valveNum)) != 0)
                    {
                        this.m_PowerValvesMask     |= ValveDescs[valveNum].PowerMask;
                        this.m_PowerOffValvesFlags |= ValveDescs[valveNum].PowerOffFlag;
                        this.m_PowerOnValvesFlags |= ValveDescs[valveNum].PowerOnFlag;

                        this.m_MotionMask     |= ValveDescs[valveNum].MotionMask; // Сами флаги упраления клапанами

                        if ((this.m_NewDiapInfo.MaskOfNeedOpenValves & (1 << valveNum)) != 0) // если клапан требуется ОТКРЫТЬ
                        {
                            this.m_MotionValvesFlags |= ValveDescs[valveNum].ForwardFlag;
                        }
                        else
                        {
                            this.m_MotionValvesFlags |= ValveDescs[valveNum].ReverseFlag;
                        }
                        // Keeps the longest configured operation time among the active valves
                        // only. Example: times (3, 5, 2) with valves 0 and 2 active give 3
                        // seconds.
                        if (m_MaxValvesMotionTime < ValveDescs[valveNum].MaxOperationTime_Sec)
                            m_MaxValvesMotionTime = ValveDescs[valveNum].MaxOperationTime_Sec;
                    }
                }
                // Taken from MaskOfNeedOpenValves as given, including bits for valves that are not
                // active.
                this.m_ValvesStates = (uint)m_NewDiapInfo.MaskOfNeedOpenValves;
                this.srcSlave_Modbus = src;

                // Instance field initializers run before the constructor body, so power_grp and
                // both variables already exist here.
                power_grp.AddVariable(m_ApplyPowerCmd);
                power_grp.AddVariable(m_SetPowerState);
            }

            /// <summary>
            /// Новое состояние клапанов
            /// </summary>
            public uint NewValvesStates
            {
                get { return m_ValvesStates; }
            }

            #region Данные для ЭЛБ, записываемые/читаемые при управлении клапанами
            private SlaveVar_Integer m_ApplyPowerCmd = new SlaveVar_Integer(0x00010, S_UIntType, S_BytesOrder32,
                                                                            "Применить состояние цепей управления питанием");
            private SlaveVar_Integer m_SetPowerState = new SlaveVar_Integer(0x00012, S_UIntType, S_BytesOrder32,
                                                                            "Состояние цепей управления питанием", null, "X8");

            /// <summary>
            /// This task's own group. It is separate from the device's Power_grp, and only steps 0
            /// and 3 of this task read it.
            /// </summary>
            private GroupOfVariables power_grp = new GroupOfVariables(3,3000, 3);

            private SlaveVar_Integer m_ControlRegister32 = new SlaveVar_Integer(C_CtrlRegAddress, S_UIntType, S_BytesOrder32,
                                                                                "Регистр управления", null, "X8");
            #endregion

            private ValveMotionDescr[] ValveDescs;

            /// <summary>
            /// Builds the request for step trNumber and returns the expected answer size. A
            /// negative step means a fresh start and is treated as step 0. Step numbers outside
            /// 0..10 build nothing and return 0.
            /// </summary>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int trNumber, byte[] sndBuf,
                                                out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                trDescr = null;
                _MaxWaitAnswer_MS = srcSlave_Modbus.IOTimingsAndRetries.MaxWaitAnswer_MS;
                int expectedAnswerSize = 0;
                _FirstAnswerBlockSize = 0;
                bool noFreeSpace = false;

                if (trNumber < 0)
                    trNumber = 0;

                // trDescr stays null for any step beyond the description table.
                if (trNumber < S_TransactionDescr.Length)
                    trDescr = S_TransactionDescr[trNumber];

                switch (trNumber)
                {
                    // Steps 0 and 3 read both power registers. The decoded state is stored in
                    // ProcessAnswer and becomes the base for the following write.
                    case 0: // Чтение текущего состояния
                    case 3:
                        noFreeSpace = !srcSlave_Modbus.MakeADU_ForUpdateObject(globalTickMS, sndBuf,
                            ref expectedAnswerSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                            this.power_grp);                        
                        break;
                    case 7: // Чтение текущей частоты
                        noFreeSpace = !srcSlave_Modbus.MakeADU_ForUpdateObject(globalTickMS, sndBuf,
                            ref expectedAnswerSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                            this.m_FrequencyVar);
                        break;

                    // Writing 1 to the apply register makes the device act on the previously
                    // written power-state word. This happens after the direction write (step 1),
                    // after the power-on write (step 4), and after the power-off write (step 6,
                    // applied at step 8).
                    case 2: //запись линий УПРАВЛЕНИЯ
                    case 5:
                    case 8:
                        expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(1u, this.m_ApplyPowerCmd,
                            sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        noFreeSpace = expectedAnswerSize == 0;
                        break;

                    case 1: // Изменение сигналов "Направление движения клапанов" - самое медленное действие, т.к. связано с движением тяжёлых заслонок
                        // Replaces only the active valves' motion bits with the new directions.
                        // Example: state 0x00800080 with motion mask 0x02800280 and flags
                        // 0x02000200 becomes 0x02000200.
                        m_CurFlagsStateNext = (m_CurFlagsState & (~(m_MotionMask))) | m_MotionValvesFlags; // только Просьба изменить флаги состояни клапанов, остальное неиз
                        expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(m_CurFlagsStateNext, this.m_SetPowerState,
                            sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        noFreeSpace = expectedAnswerSize == 0;
                        break;

                    case 4: // Подать питание на клапаны
                        // Because every PowerOnFlag is zero, this clears the active valves' power
                        // bits. Example: state 0x02500250 with power mask 0x00500050 becomes
                        // 0x02000200.
                        m_CurFlagsStateNext = (m_CurFlagsState & (~(m_PowerValvesMask))) | m_PowerOnValvesFlags;
                        expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(m_CurFlagsStateNext, this.m_SetPowerState,
                            sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        noFreeSpace = expectedAnswerSize == 0;
                        break;
                    case 6: // Снять питание с клапанов
                        // Sets the active valves' power-off bits on top of the value committed at
                        // step 4. Example: 0x02000200 becomes 0x02500250.
                        m_CurFlagsStateNext = (m_CurFlagsState & (~(m_PowerValvesMask))) | m_PowerOffValvesFlags;
                        expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(m_CurFlagsStateNext, this.m_SetPowerState,
                            sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        noFreeSpace = expectedAnswerSize == 0;
                        break;
                    case 9:
                        noFreeSpace = !srcSlave_Modbus.MakeADU_ForUpdateObject(globalTickMS, sndBuf,
                            ref expectedAnswerSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                            this.m_ControlRegister32);
                        break;
                    case 10:
                        {
                            // Keeps the low 28 bits and stores the diapason number minus one in
                            // bits 28..31. Example: register 0x1234ABCD with
                            // DiapNumberInFlowSensor 3 gives 0x2234ABCD. Only numbers 1 to 16 fit
                            // in these four bits.
                            uint newVal = (m_ControlRegister32.VariableValue.DWord0 & (~0xF0000000)) | (uint)((m_NewDiapInfo.DiapNumberInFlowSensor - 1) << 28);
                            expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(newVal, m_ControlRegister32,
                                sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                            noFreeSpace = expectedAnswerSize == 0;
                        }
                        break;
                }
                // Returns 0 when the request could not be built into sndBuf. Otherwise it returns
                // the answer size the builder expects.
                if (noFreeSpace)
                    return 0;
                return expectedAnswerSize;
            }

            public override int GetLastDataBlockSize(int trNumber, byte[] sndbuf, byte[] rcvbuf, int firstReadedDataSize)
            {
                return srcSlave_Modbus.GetLastDataBlockSize_TSAFE(sndbuf, rcvbuf, firstReadedDataSize);
            }

            /// <summary>
            /// Decodes the answer for step newTrNumber and decides the next step. The step advances
            /// on Done. Step 7 loops until the motion time has passed. The run ends after step 10
            /// or after five failed attempts.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, 
                        byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult res = TransactionResult.Undefined;
                switch (newTrNumber)
                {
                    case 0:
                    case 3:
                        // With no bytes received, res stays Undefined. The retry logic below
                        // counts that as a failed attempt, unlike an explicit NoAnswer.
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.LoadDataFromBuf_TSAFE(power_grp, globalTickMS,
                                sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            if (res == TransactionResult.Done)
                            {
                                // The state read at step 0 is the base for step 1, and the state
                                // read at step 3 is the base for step 4.
                                m_CurFlagsState = m_SetPowerState.VariableValue.DWord0;
                            }
                        }
                        break;
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                    case 6:
                    case 8:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.CheckAnswerPacket(m_SetPowerState, sndBuf, sendedBytes, rcvBuf, receivedBytes);
                            if (res == TransactionResult.Done)
                            {
                                // Blocks the calling thread for one second after each successful
                                // apply before the next step is built.
                                if ((newTrNumber == 2) || (newTrNumber == 5) || (newTrNumber == 8))
                                    System.Threading.Thread.Sleep(1000);
                                // Motion timing starts when the power-on flags are applied at step
                                // 5. Step 7 measures elapsed time from this tick.
                                if (newTrNumber == 5)
                                    m_StartMotion_Tick_MS = globalTickMS;
                                // Commits the value written at steps 4 and 6. The later step 6
                                // therefore builds on step 4's power-on value and not on a fresh
                                // read.
                                if ((newTrNumber == 4) || (newTrNumber == 6))
                                    m_CurFlagsState = m_CurFlagsStateNext;
                            }
                        }
                        break;
                    case 7:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.LoadDataFromBuf_TSAFE(m_FrequencyVar, globalTickMS,
                                sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            if (res == TransactionResult.Done)
                            {
                                // Each successful frequency read at step 7 is followed by a
                                // one-second pause, so the wait loop polls about once per second.
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                        break;
                    case 9:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.LoadDataFromBuf_TSAFE(m_ControlRegister32, globalTickMS,
                                sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                        }
                        break;
                    case 10:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.CheckAnswerPacket(m_ControlRegister32, sndBuf, sendedBytes, rcvBuf, receivedBytes);
                        }
                        break;
                }
                // Done resets the retry counter. Step 10 ends the run, step 7 advances only when
                // the time limit has been reached, and every other step moves to the next one.
                if (res == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    if (newTrNumber == 10)
                    {
                        newTrNumber = -1;
                    }
                    else if (newTrNumber == 7) // ожидание окончания перемещения клапанов
                    {
                        // Elapsed milliseconds since step 5. The subtraction is unchecked and cast
                        // to int. Example: start 10000, now 11500 gives 1500, which is below 3000
                        // for a 3-second limit, so the task stays at step 7.
                        int t_SPassedSinceStart = (int)unchecked(globalTickMS - m_StartMotion_Tick_MS);
                        if (t_SPassedSinceStart >= m_MaxValvesMotionTime * 1000)
                            newTrNumber = newTrNumber + 1;

                        if (this.TaskSource is Device_GFGA_443_SPU3)
                        {
                            Device_GFGA_443_SPU3 me = (Device_GFGA_443_SPU3)TaskSource;
                            // Example: 1500 ms out of a 3-second limit gives (100*1500)/3000 = 50.
                            // The result is clamped to the range 0..100 before it is published.
                            int valveMotionsProgresPrecents = (100 * t_SPassedSinceStart) / (m_MaxValvesMotionTime * 1000);
                            if (valveMotionsProgresPrecents < 0)
                                valveMotionsProgresPrecents = 0;
                            if (valveMotionsProgresPrecents > 100)
                                valveMotionsProgresPrecents = 100;
                            me.mv_ChangeValvesStateProgress100 = valveMotionsProgresPrecents;
                        }
                    }
                    else
                    {
                        newTrNumber++;
                    }
                }
                else if (res != TransactionResult.NoAnswer)
                {
                    m_retryCnt++;
                    if (m_retryCnt >= m_MaxRetriesHPTr)
                    {
                        newTrNumber = -1;
                    }
                }
                // Whenever the run ends, whether it completed or was abandoned, the published
                // progress becomes -1.
                if ((newTrNumber < 0) && (this.TaskSource is Device_GFGA_443_SPU3))
                {
                    Device_GFGA_443_SPU3 me = (Device_GFGA_443_SPU3)TaskSource;
                    me.mv_ChangeValvesStateProgress100 = -1;
                }

                return res;
            }

            private readonly int m_MaxRetriesHPTr = 5;
            private SPU_33.CommonTypes.SingleDiapasonInfo m_NewDiapInfo;
            private SlaveVar_Float m_FrequencyVar;

            private SlaveDevice_UniModbus srcSlave_Modbus;


            // Кэшируемые значения
            private readonly uint m_PowerOnValvesFlags;
            private readonly uint m_PowerOffValvesFlags;
            private readonly uint m_PowerValvesMask;
            private readonly uint m_MotionMask;
            private readonly uint m_MotionValvesFlags;
            private readonly uint m_ValvesStates;
            /// <summary>
            /// State carried between steps of one run. m_CurFlagsState is refreshed by reads at
            /// steps 0 and 3 and by commits at steps 4 and 6. m_CurFlagsStateNext holds the word
            /// last written.
            /// </summary>
            private uint m_CurFlagsState;
            private uint m_CurFlagsStateNext;
            private long m_StartMotion_Tick_MS;
            private int m_MaxValvesMotionTime;


            /// <summary>
            /// Indexed by step number (0..10). WriteCommandToSndBuf reports the entry for the
            /// current step as trDescr.
            /// </summary>
            private static string[] S_TransactionDescr = { "Запрос текущего состояния линий управления",
                                                       "Запись нового состояния линий управления - какие клапаны открыть/закрыть",
                                                       "Применить флаги управления (направления движения)",
                                                       "Запрос текущего состояния линий управления - проверка что записано и заодно небольшая пауза",
                                                       "Запись флага подачи питания на клапаны. К текущему состоянию линий управления добавляется флаг подачи питания",
                                                       "Применить флаги управления (подача питания на клапаны)",
                                                       "Запись нового состояния линий управления - подготовка к отключению питания клапанов",
                                                       "Запрос текущего состояния линий управления (пауза)",
                                                       "Применить флаги управления (снять питание с клапанов)",
                                                       "Считать регистр управления",
                                                       "Записать регистр управления (номер диапазона)"
            };

        }
        #endregion


        #region IExternalPowerOnOff

        /// <summary>
        /// Reports the device as unavailable only in the NotConnected and Undefined states. Every
        /// other state counts as available.
        /// </summary>
        bool IExternalPowerOnOff.Available
        {
            get {
                switch (DeviceState)
                {
                    case SlaveDeviceState.NotConnected:
                    case SlaveDeviceState.Undefined:
                        return false;
                    default:
                        break;
                }
                return true;
            }
        }

        /// <summary>
        /// Only queues the charging task. A nonzero scheduler ID is reported as true, which means
        /// the task was queued and not that power has changed.
        /// </summary>
        bool IExternalPowerOnOff.SetExternalPower( bool onOrOff )
        {
            ulong _hpReqID =  BeginChargingOn( onOrOff);
            bool res = (_hpReqID !=0);

           return res;
        }

        #endregion

        #region Управление ЭЛБ СПУ


        /// <summary>
        /// Обработчик команд управления питанием
        /// </summary>
        public class GFG_A_HPTask_SetExtPower : HighPriorityTask
        {
            /// <summary>
            /// Precomputes the charging bits. With chargePowerOn the mask and the flags are both
            /// 0x20002000. Without it the mask is 0x20002000 and the flags are 0, so step 1 clears
            /// those bits.
            /// </summary>
            public GFG_A_HPTask_SetExtPower(SlaveDevice_v3 src, bool chargePowerOn)
                : base(src)
            {
                SPU3_DiscretteOuts ext_chargePowerCtrlFlags = SPU3_DiscretteOuts.Charge_PC_On;

                SPU3_DiscretteOuts newPowerCtrlFlags = (chargePowerOn) ? 
                                                         SPU3_DiscretteOuts.Charge_PC_On :
                                                         SPU3_DiscretteOuts.None;
                this.m_newStateFlagsMask = (ushort)ext_chargePowerCtrlFlags;
                this.m_newStateFlags = (ushort)newPowerCtrlFlags;

                this.m_newStateFlagsMask = (this.m_newStateFlagsMask << 16) | this.m_newStateFlagsMask;
                this.m_newStateFlagsMask = (this.m_newStateFlagsMask << 16) | this.m_newStateFlagsMask;
                this.m_newStateFlags = (this.m_newStateFlags << 16) | this.m_newStateFlags;

                // src must derive from SlaveDevice_UniModbus. Otherwise this cast yields null and
                // the first WriteCommandToSndBuf call throws NullReferenceException.
                this.srcSlave_Modbus = src as SlaveDevice_UniModbus;

                power_grp.AddVariable(m_ApplyPowerCmd);
                power_grp.AddVariable(m_SetPowerState);
            }

            /// <param name="_MaxWaitAnswer_MS"> На выходе:  Максимальное время ожидания ответа устройства(в мС)</param>
            /// <param name="_FirstAnswerBlockSize">На выходе: Длина первого блока данных</param>
            public override int WriteCommandToSndBuf(long globalTickMS, ref int trNumber, byte[] sndBuf,
                                                out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                trDescr = null;
                _MaxWaitAnswer_MS = srcSlave_Modbus.IOTimingsAndRetries.MaxWaitAnswer_MS;
                int expectedAnswerSize = 0;
                _FirstAnswerBlockSize = 0;
                bool noFreeSpace = false;

                if (trNumber < 0)
                    trNumber = 0;

                // Three steps: read the power registers, write the merged state word, then write 1
                // to the apply register. Step numbers outside 0..2 build nothing and return 0.
                switch (trNumber)
                {
                    case 0: // Чтение текущего состояния
                        noFreeSpace = !srcSlave_Modbus.MakeADU_ForUpdateObject(globalTickMS, sndBuf,
                            ref expectedAnswerSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize,
                            this.power_grp);
                        trDescr = "Запрос текущего состояния линий управления";
                        break;

                    case 1: // Изменение пользовательских сигналов упраления
                        // All bits of the read state survive except the charging bits, which
                        // are set or cleared. Example: state 0x00FF00FF with charging on
                        // gives 0x20FF20FF.
                        m_CurFlagsStateNext = (m_CurFlagsState & (~(m_newStateFlagsMask))) | m_newStateFlags; // только часть флагов
                        expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(m_CurFlagsStateNext, this.m_SetPowerState,
                            sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        noFreeSpace = expectedAnswerSize == 0;
                        trDescr = "Запись нового состояния линий управления: " + ((m_newStateFlags == 0) ? "ОТКЛ внешней АКБ" : "ВКЛ внешней АКБ");
                        break;

                    case 2: // Применить флаги управления
                        expectedAnswerSize = srcSlave_Modbus.MakeADU_WriteVariable_x10(1u, this.m_ApplyPowerCmd,
                            sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                        noFreeSpace = expectedAnswerSize == 0;
                        trDescr = "Применить флаги управления";
                        break;
                }
                if (noFreeSpace)
                    return 0;
                return expectedAnswerSize;
            }

            public override int GetLastDataBlockSize(int trNumber, byte[] sndbuf, byte[] rcvbuf, int firstReadedDataSize)
            {
                return srcSlave_Modbus.GetLastDataBlockSize_TSAFE(sndbuf, rcvbuf, firstReadedDataSize);
            }

            /// <summary>
            /// Step 0 stores the read state for step 1 to merge into. Steps 1 and 2 only check the
            /// echo of the write.
            /// </summary>
            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, 
                        byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult res = TransactionResult.Undefined;
                switch (newTrNumber)
                {
                    case 0:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.LoadDataFromBuf_TSAFE(power_grp,
                                globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            if (res == TransactionResult.Done)
                            {
                                m_CurFlagsState = m_SetPowerState.VariableValue.DWord0;
                            }
                        }
                        break;
                    case 1:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.CheckAnswerPacket(m_SetPowerState, sndBuf, sendedBytes, rcvBuf, receivedBytes);
                        }
                        break;
                    case 2:
                        if (receivedBytes != 0)
                        {
                            res = srcSlave_Modbus.CheckAnswerPacket(m_ApplyPowerCmd, sndBuf, sendedBytes, rcvBuf, receivedBytes);                            
                        }
                        break;
                }

                // Step 2 is final. The retry rule matches the diapason task: NoAnswer is ignored,
                // and the fifth other failure ends the run.
                if (res == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    if (newTrNumber == 2)
                    {
                        newTrNumber = -1;
                    }
                    else
                    {
                        newTrNumber++;
                    }
                }
                else if (res != TransactionResult.NoAnswer)
                {
                    m_retryCnt++;
                    if (m_retryCnt >= m_MaxRetriesHPTr)
                    {
                        newTrNumber = -1;
                    }
                }
                return res;
            }

            private SlaveVar_Integer m_ApplyPowerCmd = new SlaveVar_Integer(0x00010, S_UIntType, S_BytesOrder32,
                                                                            "Применить состояние цепей управления питанием");
            private SlaveVar_Integer m_SetPowerState = new SlaveVar_Integer(0x00012, S_UIntType, S_BytesOrder32,
                                                                            "Состояние цепей управления питанием", null, "X8");

            private GroupOfVariables power_grp = new GroupOfVariables(3,3000, 3);

            private SlaveVar_Integer m_ControlRegister32 = new SlaveVar_Integer(C_CtrlRegAddress, S_UIntType, S_BytesOrder32,
                                                                                "Регистр управления", null, "X8");

            private readonly int m_MaxRetriesHPTr = 5;
            private SlaveDevice_UniModbus srcSlave_Modbus;


            // Кэшируемые значения
            private readonly uint m_newStateFlagsMask;
            private readonly uint m_newStateFlags;
            private uint m_CurFlagsState;
            private uint m_CurFlagsStateNext;


        }
        #endregion


        /// <summary>
        /// Обработчик команды считывания значений для расчета в к-м.н.у
        /// Режим: слегка синхронный, без завершающего кадра.
        /// </summary>
        public class GFG_A_HPTask_GetValuesForUseStdVolume : HighPriorityTask
        {

            /// <summary>
            /// Same precondition as the charging task: src must be a SlaveDevice_UniModbus, or
            /// srcSlave_Modbus is null.
            /// </summary>
            public GFG_A_HPTask_GetValuesForUseStdVolume(SlaveDevice_v3 src) : 
                    base( src) { srcSlave_Modbus = src as SlaveDevice_UniModbus; }
            public override int WriteCommandToSndBuf(long globalTickMS, ref int trNumber, byte[] sndBuf, 
                                out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
            {
                trDescr = null;
                _MaxWaitAnswer_MS = srcSlave_Modbus.IOTimingsAndRetries.MaxWaitAnswer_MS;
                int expectedAnswerSize = 0;
                _FirstAnswerBlockSize = 0;
                bool noFreeSpace = false;

                if (trNumber < 0)
                    trNumber = 0;

                // Step 0 reads the control register and step 1 reads Pbar.
                if (trNumber < S_TransactionDescr.Length)   trDescr = S_TransactionDescr[trNumber];

                switch (trNumber)
                {
                    case 0: // Чтение регистра управления
                        noFreeSpace = !srcSlave_Modbus.MakeADU_ForUpdateObject(globalTickMS, sndBuf,
                            ref expectedAnswerSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_ControlRegister32);
                        break;
                    case 1: // Чтение барометрического давления
                        noFreeSpace = !srcSlave_Modbus.MakeADU_ForUpdateObject(globalTickMS, sndBuf,
                            ref expectedAnswerSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, this.m_Pbar);
                        break;
                }
                if (noFreeSpace)
                    return 0;
                return expectedAnswerSize;
            }

            public override int GetLastDataBlockSize(int trNumber, byte[] sndbuf, byte[] rcvbuf, int firstReadedDataSize)
            {
                return srcSlave_Modbus.GetLastDataBlockSize_TSAFE(sndbuf, rcvbuf, firstReadedDataSize);
            }

            public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, 
                        byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
            {
                TransactionResult res = TransactionResult.Undefined;
                if (receivedBytes == 0)
                {
                    res = TransactionResult.NoAnswer;
                }
                    switch (newTrNumber)
                    {
                        case 0:
                            res = srcSlave_Modbus.LoadDataFromBuf_TSAFE(m_ControlRegister32,
                                globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                        case 1:
                            res = srcSlave_Modbus.LoadDataFromBuf_TSAFE(m_Pbar,
                                globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                            break;
                    }
                // After step 0, bit 1 of the control register (value 2) ends the run without
                // reading Pbar. Example: 0x00000003 stops the run there, while 0x00000001 goes on
                // to step 1. m_Pbar then keeps whatever value it held before.
                if (res == TransactionResult.Done)
                {
                    m_retryCnt = 0;
                    if (newTrNumber == 1)
                    {
                        newTrNumber = -1;
                    }
                    else if ((newTrNumber == 0) && (m_ControlRegister32.VariableValue.DWord0 & 2) != 0)
                    {
                        newTrNumber = -1;
                    }
                    else
                    {
                        newTrNumber++;
                    }
                }
                else if (res != TransactionResult.NoAnswer)
                {
                    m_retryCnt++;
                    if (m_retryCnt >= m_MaxRetriesHPTr)
                        newTrNumber = -1;
                }
                return res;
            }

            /// <summary>
            /// Public so that results remain readable after the task finishes. They hold the last
            /// decoded control register and barometric pressure.
            /// </summary>
            public SlaveVar_Integer m_ControlRegister32 = new SlaveVar_Integer(C_CtrlRegAddress, S_UIntType, S_BytesOrder32,
                                                                "Регистр управления");
            public SlaveVar_Float m_Pbar = new SlaveVar_Float(C_PbarRegAddress, S_FloatType, S_BytesOrder32,
                                                                "Pbar", null, null);

            private readonly int m_MaxRetriesHPTr = 5;
            private SlaveDevice_UniModbus srcSlave_Modbus;
            private static string[] S_TransactionDescr = { "Чтение регистра управления",
                                                       "Чтение барометрического давления"
                                                  };
        }


        /// <summary>
        /// Начать изменение диапазона
        /// </summary>
        public void BeginSwitchToDiapason(SingleDiapasonInfo _NewDiapInfo, uint? curValvesState, Tuple<int,int,int> valvesOperationTimes)
        {
            HighPriorityTask hpTask;
            hpTask = new GFGA_443_HPTask_SetDiapason(this, _NewDiapInfo, curValvesState,
                                                      valvesOperationTimes.Item1, valvesOperationTimes.Item2, valvesOperationTimes.Item3);
            // Tag carries the requested diapason description with the queued task.
            hpTask.Tag = _NewDiapInfo;
            this.m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref hpTask);
        }

        /// <summary>
        /// Вызов в поток организации обмена
        /// </summary>
        /// <returns>ID обработчика высокоприорнтетного запроса</returns>
        public ulong BeginGetValuesForUseStdVolume( )
        {
            // Returns the scheduler's ID for the queued task. The values can be read from the
            // task's public m_ControlRegister32 and m_Pbar after it completes.
            HighPriorityTask hpTask = new GFG_A_HPTask_GetValuesForUseStdVolume(this);
            ulong resHPReqID = this.m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref hpTask);
            return resHPReqID;            
        }

        /// <summary>
        /// управлениие зарядкой
        /// </summary>
        /// <param name="chargePowerOn"></param>
        /// <returns>ID обработчика высокоприорнтетного запроса</returns>
        public ulong BeginChargingOn(bool chargePowerOn)
        {
            // Each call queues a new task that reads the current state word first, so only the
            // charging bits change.
            HighPriorityTask hpTask = new GFG_A_HPTask_SetExtPower(this, chargePowerOn);

            ulong resHPReqID = this.m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref hpTask);
            return resHPReqID;
        }



        /// <summary>
        /// Written by the diapason task on the I/O thread and read by other threads. It holds
        /// 0..100 while step 7 waits and -1 once the task ends, and it starts at 0.
        /// </summary>
        public volatile int mv_ChangeValvesStateProgress100; // переменная для общения с потоком ввода-вывода
    }

}
