/*
 * Accumulates a series of flow readings into a volume for one check run and keeps the flow values
 * for stability statistics. StartAccumulation resets state, starts a stopwatch and takes the last
 * device reading as a baseline. Each AddCVData call then adds one newer reading, integrates its
 * flow over the time since the previous stored point and applies the mode's pressure, temperature
 * and compressibility correction. StopAccumulation closes the run by crediting the last flow for
 * the stopwatch time not yet covered by sample ticks. GetAccumulatedVolume reads the corrected
 * total, and in Mode3 it applies the counter-temperature factor from Tcnt at read time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using VK_ZALLAZO_Ver8;
using VK_ZALLAZO_Ver8.GasPropsCalcs;

namespace SPUDBModule
{
    /// <summary>
    /// One instance serves one run at a time. The Start, Add and Stop calls share the raw and
    /// corrected totals, the sample list, the flow list and the stopwatch, and Reset clears them.
    /// </summary>
    internal class MeasDataAcc_AndVolumeCalc
    {
        /// <summary>
        /// Selects the correction branch in AddCVData, StopAccumulation and GetAccumulatedVolume.
        /// </summary>
        private readonly CheckModeEnum m_CheckMode;

        /// <summary>
        /// Stays null unless the mode is Mode4 with a calculated compressibility. While it is null,
        /// the volume is divided by the constant Zk instead.
        /// </summary>
        private WorkWithGasMixProps_Common m_gasMixPropsCalc = null;

        /// <summary>
        /// Baseline reading taken in StartAccumulation. AddCVData ignores every reading until it is
        /// set, and any reading whose tick is not later than it. Later readings do not advance it.
        /// </summary>
        private SPU3_CurrentValues m_BeforeAccValues = null;
        /// <summary>
        /// Counter temperature in °C, read only by GetAccumulatedVolume in Mode3. NaN, as after
        /// Reset, means no correction is applied.
        /// </summary>
        public float Tcnt = float.NaN;

        /// <summary>
        /// Sum of flow × time increments before any correction.
        /// </summary>
        private double m_AccumulatedVolumeWork;
        /// <summary>
        /// Sum of increments after the mode's correction. GetAccumulatedVolume reads this total and
        /// CorrectEtalonVolumeByPulsesTime scales it.
        /// </summary>
        private double m_AccumulatedVolume;

        /// <summary>
        /// _inputDataOfMode - не null
        /// </summary>
        public ModeMain_InputData InputDataOfMode;

        /// <summary>
        /// True integrates each interval with the later sample's flow (rectangle); false uses the
        /// mean of both ends (trapezoid).
        /// </summary>
        public readonly bool UseBoxMethod;

        public MeasDataAcc_AndVolumeCalc(CheckModeEnum _CheckMode, ModeMain_InputData _inputDataOfMode, bool useBoxMethod = true)
        {
            this.UseBoxMethod = useBoxMethod;
            this.m_CheckMode = _CheckMode;
            this.InputDataOfMode = _inputDataOfMode;
            // Only Mode4 with Mode4 input data prepares a gas property calculator; the other modes
            // use no compressibility model.
            if ((_CheckMode == CheckModeEnum.Mode4_Vstd) && (_inputDataOfMode is ModeMain_InputData_Mode4))
            {
                ModeMain_InputData_Mode4 _cmd = (ModeMain_InputData_Mode4)_inputDataOfMode;
                if (_cmd.CalcZk_Method != CalcZk_MethodEnum.Const_Zk)
                {
                    switch (_cmd.CalcZk_Method)
                    {
                        case CalcZk_MethodEnum.GERG91_mod:
                            m_gasMixPropsCalc = new VK_GERG91_mod();
                            break;
                        case CalcZk_MethodEnum.Nx19_mod:
                            m_gasMixPropsCalc = new VK_NX19_mod();
                            break;
                    }
                    // The calculator receives only the nitrogen and carbon dioxide molar parts
                    // from the input. Density is passed only when the chosen model asks for it.
                    SortedList<GasMixComponentsEnum, double> gasComponents = new SortedList<GasMixComponentsEnum, double>();
                    gasComponents.Add(GasMixComponentsEnum.Nitrogen, _cmd.N2);
                    gasComponents.Add(GasMixComponentsEnum.CarbonDioxide, _cmd.CO2);
                    m_gasMixPropsCalc.SetGasCmpsMolarParts(gasComponents);
                    if (m_gasMixPropsCalc.NeedEnterDencity)
                    {
                        m_gasMixPropsCalc.GasDensity = _cmd.Dencity;
                    }
                }//if (_cmd.CalcZk_Method != CalcZk_MethodEnum.Const_Zk)
            }
        }//ctor


        private GasMixPropsResult m_GasMixProps = new GasMixPropsResult();

        /// <summary>
        /// Holds the synthetic start point followed by every accepted reading, in arrival order.
        /// Its first and last items give the time span that StopAccumulation subtracts.
        /// </summary>
        public System.Collections.Generic.List<SPU3_CurrentValues>
            m_FlowMeasAccumulator = new List<SPU3_CurrentValues>();

        /// <summary>
        /// Flow values of accepted readings only, without the synthetic start point, fed to the
        /// flow statistics.
        /// </summary>
        public List<float> FlowsForStatCalc = new List<float>();

        /// <summary>
        /// Measures the real elapsed time of the run. AddCVData uses it to place the start point,
        /// and StopAccumulation uses it to find the uncovered tail.
        /// </summary>
        private Stopwatch m_MeasuringTicker = new Stopwatch();

        public TimeSpan MeasuringTime
        {
            get
            {
                return m_MeasuringTicker.Elapsed;
            }
        }

        /// <summary>
        /// Clears the totals, the lists, Tcnt and the stopwatch, but leaves the baseline reading
        /// and StartMeasuringDateTimeUTC unchanged.
        /// </summary>
        public void Reset()
        {
            this.m_AccumulatedVolumeWork = 0d;
            this.m_AccumulatedVolume = 0d;
            this.Tcnt = float.NaN;
            this.m_FlowMeasAccumulator.Clear();
            this.m_MeasuringTicker.Reset();
            this.FlowsForStatCalc.Clear();
        }//Reset

        /// <summary>
        /// Объем при рабочих условиях (без учета температуры и давления)
        /// </summary>
        public double AccumulatedVolumeWork
        {
            get
            {
                return double.NaN;
            }
        }//AccumulatedVolumeWork

        /// <summary>
        /// Объем с учетом температуры и давления
        /// </summary>
        public double AccumulatedVolumeStd
        {
            get
            {
                return double.NaN;
            }
        }//AccumulatedVolumeStd

        /// <summary>
        /// Returns the corrected total. In Mode3, with Mode3 input and a set Tcnt, it multiplies
        /// the whole total by one factor rather than correcting each increment; e.g. a total of 2.0
        /// with a factor of 1.48 gives 2.96.
        /// </summary>
        public double GetAccumulatedVolume()
        {
            double Vresult = this.m_AccumulatedVolume;
            if ((!float.IsNaN(Tcnt))
                    && (this.m_CheckMode == CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk)
                    && (this.InputDataOfMode is ModeMain_InputData_Mode3))
            {
                ModeMain_InputData_Mode3 inpMode3 = (ModeMain_InputData_Mode3)this.InputDataOfMode;
                Vresult = this.m_AccumulatedVolume * inpMode3.GetCorr_P_Z_Tapp(Tcnt);
            }
            return Vresult;
        }//GetAccumulatedVolume

        /// <summary>
        /// Начальное время в UTC
        /// </summary>
        public DateTime StartMeasuringDateTimeUTC
        {
            get;
            private set;
        }

        /// <summary>
        /// Must precede AddCVData. It clears state, stamps the UTC start, restarts the stopwatch
        /// and copies the given reading as the baseline.
        /// </summary>
        public void StartAccumulation(GALDELIX.DataIO.SlaveDevices.GFG_A_SPU3_CurValues lastCV_DataRef)
        {
            this.Reset();
            this.StartMeasuringDateTimeUTC = DateTime.UtcNow;
            m_MeasuringTicker.Restart();
            m_BeforeAccValues = new SPU3_CurrentValues(lastCV_DataRef);
        }//StartAccumulation

        /// <summary>
        /// Если истинно - сбор точек на нестабильном расходе больше максимума
        /// </summary>
        /// <param name="curCV_DataRef"></param>
        /// <param name="_StatInfoWorkFlow"></param>
        public bool AddCVData(GALDELIX.DataIO.SlaveDevices.GFG_A_SPU3_CurValues curCV_DataRef, ref StatInfoF_1 _StatInfoWorkFlow
            , int minPointForStableFlowAnalyz)
        {
            bool CheckDataMax = false;
            // Readings that arrive before StartAccumulation, or are not newer than the baseline,
            // are dropped and the method returns false.
            if ((m_BeforeAccValues != null) && (m_BeforeAccValues.DataTick_MS < curCV_DataRef.DataTick_MS))
            {
                SPU3_CurrentValues curData = new SPU3_CurrentValues(curCV_DataRef);
                // On the first accepted reading a start point is inserted, so the first interval
                // begins when accumulation started rather than at the reading's tick.
                if (m_FlowMeasAccumulator.Count == 0)
                {
                    // Device tick at which accumulation started, estimated as the current tick
                    // minus the stopwatch time. Example: current tick 1500 and 200 ms elapsed give
                    // 1300.
                    double Rel_TimeMean = curData.DataTick_MS - m_MeasuringTicker.ElapsedMilliseconds;
                    // Qw and Qc are linearly interpolated between the baseline and the current
                    // reading at that tick, or extrapolated if the estimate falls outside the two
                    // ticks. With baseline tick 1000 and Qw going from 10 to 20, the result is 10
                    // + (10/500)·300 = 16. The divisor is never zero, because the current tick is
                    // later than the baseline.
                    double FlowMean = GetLinearApproximatedValue(Rel_TimeMean, m_BeforeAccValues.DataTick_MS, curData.DataTick_MS,
                        m_BeforeAccValues.Qw, curData.Qw);
                    double TempMean = GetLinearApproximatedValue(Rel_TimeMean, m_BeforeAccValues.DataTick_MS, curData.DataTick_MS,
                        m_BeforeAccValues.Qc, curData.Qc);
                    // The start point copies the current reading for all other values, so its T,
                    // pressures and codes are the current ones.
                    SPU3_CurrentValues lastData = new SPU3_CurrentValues(curCV_DataRef);
                    lastData.Qc = (float)TempMean;
                    lastData.Qw = (float)FlowMean;
                    lastData.DataTick_MS = (long)Rel_TimeMean;
                    m_FlowMeasAccumulator.Add(lastData);
                }
                // Read before the current reading is added, so this is the previous point; on the
                // first call it is the start point.
                SPU3_CurrentValues backData = m_FlowMeasAccumulator[m_FlowMeasAccumulator.Count - 1];
                m_FlowMeasAccumulator.Add(curData);
                this.FlowsForStatCalc.Add(curData.Qw);

                // Statistics are recomputed over the whole flow list on every call. The result is
                // true once the list holds at least minPointForStableFlowAnalyz values.
                CheckDataMax = StatInfoF_1.GetStatisticInfo(this.FlowsForStatCalc, minPointForStableFlowAnalyz, ref _StatInfoWorkFlow, true);

                // Converts the tick difference in ms to hours. Example: 2000 ms is 1/1800 h. With
                // Qw 36 the rectangle gives 0.02; with a previous Qw of 30 the trapezoid gives
                // 0.5·(1/1800)·66 ≈ 0.0183.
                double _dT_hours = (1d / 3600000d) * (curData.DataTick_MS - backData.DataTick_MS);
                double dVolumeInWorkCondition = (UseBoxMethod) ? (_dT_hours * curData.Qw) : (0.5 * _dT_hours * (curData.Qw + backData.Qw));
                this.m_AccumulatedVolumeWork
                      += dVolumeInWorkCondition;
                //
                // Формулы:
                // (273,15 + 20) / (273,15 + TПТ) * (Pабс / Pатм);            (Приведение к ст. условиям)
                // (273,15 + 20) / (273,15 + TПТ) * (Pизб + Pбар / 101,325);  (Приведение к ст. условиям)
                // (273,15 + 20) / (273,15 + Тексп) * (Рбар / 101,325).       (С коррекций P и Т до рабочих условий эксплуатации – для СПГ и для СУГ)
                //
                double dVolumeWithTP = dVolumeInWorkCondition;
                // Mode4 brings the volume to 20 °C and reference pressure: pressure in MPa over
                // 0.101325, times 293.15 over the absolute temperature, divided by
                // compressibility.
                if ((this.m_CheckMode == CheckModeEnum.Mode4_Vstd) && (this.InputDataOfMode is ModeMain_InputData_Mode4))
                {
                    ModeMain_InputData_Mode4 _cmd = (ModeMain_InputData_Mode4)this.InputDataOfMode;
                    // The reading's absolute pressure is used unless a barometric pressure is
                    // given. In that case gauge pressure plus PBar_kPa/1000 (kPa to MPa) is used.
                    double pWork_MPa = curData.Pabs;
                    if (!float.IsNaN(_cmd.PBar_kPa))
                    {
                        pWork_MPa = curData.Pizb + _cmd.PBar_kPa / 1000f;
                    }
                    // Example: 0.2 MPa at 20 °C gives 0.2/0.101325·293.15/293.15 ≈ 1.974 before
                    // the Z division.
                    dVolumeWithTP = dVolumeInWorkCondition * ((pWork_MPa / 0.101325)
                                            * 293.15 / (273.15 + curData.T));
                    if ((_cmd.CalcZk_Method == CalcZk_MethodEnum.Const_Zk) || (m_gasMixPropsCalc == null))
                    {
                        dVolumeWithTP /= _cmd.Zk;
                    }
                    else
                    {
                        // If the property calculation returns an error message, the increment
                        // keeps its pressure and temperature factor but is not divided by Z.
                        string errMsgGasProps = m_gasMixPropsCalc.CalculateProperties(curData.T, pWork_MPa,
                            ref this.m_GasMixProps);
                        if (string.IsNullOrEmpty(errMsgGasProps))
                        {
                            dVolumeWithTP /= this.m_GasMixProps.Zs_20;
                        }
                    }
                }//if (this.m_CheckMode == CheckModeEnum.Mode4_Vstd)
                else if ((this.m_CheckMode == CheckModeEnum.Mode2_Vwork_corrT) && (this.InputDataOfMode is ModeMain_InputData_Mode2))
                {
                    // Mode2 rescales by the ratio of absolute temperatures to Tdest_C; with
                    // Tdest_C NaN the increment stays in working conditions. Example: Tdest_C 20
                    // and T 30 give 293.15/303.15 ≈ 0.967.
                    ModeMain_InputData_Mode2 _cmd = (ModeMain_InputData_Mode2)this.InputDataOfMode;
                    if (!double.IsNaN(_cmd.Tdest_C))
                    {
                        dVolumeWithTP = dVolumeInWorkCondition * (273.15 + _cmd.Tdest_C) / (273.15 + curData.T);
                    }
                }//if (this.m_CheckMode == CheckModeEnum.Mode2_Vwork_corrT)

                // Mode3 and other modes add the increment uncorrected here; Mode3 is corrected as
                // a whole later, in GetAccumulatedVolume.
                m_AccumulatedVolume += dVolumeWithTP;
            }
            return CheckDataMax;
        }//AddCVData

        /// <summary>
        /// Остановить накопление данных
        /// Если истинно - сбор точек на нестабильном расходе больше максимума
        /// </summary>
        public bool StopAccumulation(int minPointForStableFlowAnalyz, ref StatInfoF_1 _StatInfoWorkFlow)
        {
            bool CheckDataMax = false;
            // Stopping the stopwatch first fixes the elapsed time used for the tail interval
            // below.
            this.m_MeasuringTicker.Stop();
            // With no accepted reading there is nothing to extend, so the statistics and the
            // volume stay untouched and false is returned.
            if (m_FlowMeasAccumulator.Count != 0)
            {
                CheckDataMax = StatInfoF_1.GetStatisticInfo(this.FlowsForStatCalc, minPointForStableFlowAnalyz, ref _StatInfoWorkFlow, true);

                SPU3_CurrentValues lastData = m_FlowMeasAccumulator[m_FlowMeasAccumulator.Count - 1];
                // The first item is the start point, so the last tick minus the first tick is the
                // device time already integrated. The rest of the stopwatch time is the tail after
                // the last reading. Example: 10500 ms elapsed with ticks from 1300 to 11500 gives
                // a 300 ms tail.
                long T_Start_ms = m_FlowMeasAccumulator[0].DataTick_MS;
                //
                double _dT_hours = (1d / 3600000d)
                        * (m_MeasuringTicker.ElapsedMilliseconds - (lastData.DataTick_MS - T_Start_ms));
                // A zero or negative tail, which occurs when device ticks ran ahead of the
                // stopwatch, adds nothing.
                if (_dT_hours > 0)
                {
                    // The tail is always a rectangle using the last flow, whatever UseBoxMethod
                    // says.
                    double dVolumeInWorkCondition = _dT_hours * lastData.Qw;
                    this.m_AccumulatedVolumeWork
                          += dVolumeInWorkCondition;
                    //
                    // Формулы:
                    // (273,15 + 20) / (273,15 + TПТ) * (Pабс / Pатм);            (Приведение к ст. условиям)
                    // (273,15 + 20) / (273,15 + TПТ) * (Pизб + Pбар / 101,325);  (Приведение к ст. условиям)
                    // (273,15 + 20) / (273,15 + Тексп) * (Рбар / 101,325).       (С коррекций P и Т до рабочих условий эксплуатации – для СПГ и для СУГ)
                    //
                    double dVolumeWithTP = dVolumeInWorkCondition;
                    // The same Mode4 correction as in AddCVData, using the last reading's pressure
                    // and temperature.
                    if (this.m_CheckMode == CheckModeEnum.Mode4_Vstd)
                    {
                        ModeMain_InputData_Mode4 _cmd = (ModeMain_InputData_Mode4)this.InputDataOfMode;
                        double pWork_MPa = lastData.Pabs;
                        if (!float.IsNaN(_cmd.PBar_kPa))
                        {
                            pWork_MPa = lastData.Pizb + _cmd.PBar_kPa / 1000f;
                        }
                        dVolumeWithTP = dVolumeInWorkCondition * ((pWork_MPa / 0.101325)
                                            * 293.15 / (273.15 + lastData.T));
                        if ((_cmd.CalcZk_Method == CalcZk_MethodEnum.Const_Zk) || (m_gasMixPropsCalc == null))
                        {
                            dVolumeWithTP /= _cmd.Zk;
                        }
                        else
                        {
                            string errMsgGasProps = m_gasMixPropsCalc.CalculateProperties(lastData.T, pWork_MPa,
                                ref this.m_GasMixProps);
                            if (string.IsNullOrEmpty(errMsgGasProps))
                            {
                                dVolumeWithTP /= this.m_GasMixProps.Zs_20;
                            }
                        }
                    }//if (this.m_CheckMode == CheckModeEnum.Mode4_Vstd)
                    else //if (this.m_CheckMode != CheckModeEnum.Mode4_Vstd)
                    {
                        // Here any non-Mode4 run with Mode2 input gets the Tdest_C correction;
                        // m_CheckMode is not checked again.
                        if (this.InputDataOfMode is ModeMain_InputData_Mode2)
                        {
                            ModeMain_InputData_Mode2 _cmd = (ModeMain_InputData_Mode2)this.InputDataOfMode;
                            if (!double.IsNaN(_cmd.Tdest_C))
                            {
                                dVolumeWithTP = dVolumeInWorkCondition * (273.15 + _cmd.Tdest_C) / (273.15 + lastData.T);
                            }
                        }
                    }//if (this.m_CheckMode != CheckModeEnum.Mode4_Vstd)
                    m_AccumulatedVolume += dVolumeWithTP;
                }
            }
            return CheckDataMax;
        }//StopAccumulation

        /// <summary>
        /// за время сбора данных по расходу
        /// </summary>
        public double GetMeanT()
        {
            // Arithmetic mean of T over all stored points. This includes the start point, which
            // repeats the first reading's T; the result is 0 when nothing was accumulated.
            double TempMeanSum = 0;
            for (int idx = 0; idx < m_FlowMeasAccumulator.Count; idx++)
            {
                TempMeanSum += m_FlowMeasAccumulator[idx].T;
            }//for
            return (m_FlowMeasAccumulator.Count == 0) ? 0d : (TempMeanSum / m_FlowMeasAccumulator.Count);
        }//GetMeanT

        /// <summary>
        /// Value at x of the straight line through (xL, fxL) and (xR, fxR). Callers must ensure xR
        /// differs from xL.
        /// </summary>
        private static double GetLinearApproximatedValue(double x, double xL, double xR, double fxL, double fxR)
        {
            return (fxL + ((fxR - fxL) / (xR - xL)) * (x - xL));
        }//GetLinearApproximatedValue

        /// <summary>
        /// Scales the corrected total by the ratio of p mean pulse spans to the measured span from
        /// the first to the last event, but only when the two agree within ±0.5%. Keys are event
        /// times; the int values are not read.
        /// </summary>
        internal void CorrectEtalonVolumeByPulsesTime(int p, List<KeyValuePair<long, int>> impulsesEvents)
        {
            // Fewer than 7 events leave the volume unchanged.
            if (impulsesEvents.Count >= 7)
            {
                List<float> periods = new List<float>(impulsesEvents.Count);
                for (int idx = 2; idx < impulsesEvents.Count; idx++)
                {
                    // Each period spans two consecutive intervals, from event idx-2 to event idx,
                    // so n events give n-2 periods.
                    periods.Add((float)(impulsesEvents[idx].Key - impulsesEvents[idx - 2].Key));
                }//for
                if (periods.Count >= 3)
                {
                    // With 10 or more periods, the lowest and highest tenth are dropped after
                    // sorting. For example, 25 periods lose 2 from each end, leaving 21.
                    if (periods.Count >= 10)
                    {
                        periods.Sort();
                        int trimCount = periods.Count / 10;
                        periods.RemoveRange(periods.Count - trimCount, trimCount);
                        periods.RemoveRange(0, trimCount);
                    }
                    float meanPeriod = periods.Sum() / periods.Count;
                    float deltaAll = impulsesEvents[impulsesEvents.Count - 1].Key - impulsesEvents[0].Key;
                    float deltaAll_M = p * meanPeriod;
                    // Example: events every 100 ticks from 0 to 600 give periods of 200. With p =
                    // 3 the model span is 600, equal to the measured 600, so the factor is 1. A
                    // ratio outside 0.995 to 1.005 leaves the volume as it is.
                    if ((deltaAll > 0f) && (0.995 <= deltaAll_M / deltaAll) && (deltaAll_M / deltaAll <= 1.005))
                    {
                        m_AccumulatedVolume *= deltaAll_M / deltaAll;
                    }
                }//if (periods.Count >= 3)
            }
        }//CorrectEtalonVolumeByPulsesTime

    }
}
