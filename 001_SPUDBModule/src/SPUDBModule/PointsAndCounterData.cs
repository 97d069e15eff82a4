/*
 * Holds the results of a counter check at two levels, one record per check point and one per
 * protocol, plus the criteria for searching stored results. For a point, SetValuesFromCounter
 * takes the start and end counter readings and turns them into a residual volume. It compares that
 * residual with the accumulated reference volume as a relative error rounded to 10^-4, then looks
 * up the allowed error in the counter type's flow-speed table to set PointIsGood.
 * UpdateStatInfoByAccumulatedCVData computes statistics for six parameters in two passes over the
 * accumulated flow samples. Those statistics and two counter temperatures are packed into byte
 * arrays for storage. Both classes feed their stored fields into a hash calculator in a fixed
 * order and compare the result with a hash read from the database.
 */
using System;
using System.Collections.Generic;
using SPU_33.CommonTypes;
using SPU3DBModule_ClassesExtension;
using GALDELIX;

namespace SPUDBModule
{
    /// <summary> Измеренные параметры для одной поверочной точки </summary>
    class CheckedPointData
    {
        /// <summary> Накопленные данные измерения и расчёт объёма </summary>
        public MeasDataAcc_AndVolumeCalc AccumulatedCVData;

        /// <summary> Максимальная допустимая относительная ошибка по объёму Vcnt для среднего расхода точки</summary>
        public decimal VcntMaxRatioError;

        /// <summary> Объём Vcnt, вычисленный по показаниям счётчика (строка)</summary>
        public String Vcnt;

        /// <summary> Относительная ошибка вычисленного и измеренного объёма в долях, с округлением до 10^-4  </summary>
        public float? VcntRatioError = null;

        /// <summary> Объём Vet накопленный в ходе всей поверки</summary>
        public float Vet
        {
            // An explicitly set value wins; otherwise the volume is recomputed from
            // AccumulatedCVData on every read, so that object must exist while the property is
            // unset.
            get { return (m_Vet != null) ? m_Vet.Value : (float)AccumulatedCVData.GetAccumulatedVolume(); }
            set { m_Vet = value; }
        }
        private float? m_Vet = null;

        /// <summary> Объём Vе_w накопленный в ходе всей поверки при рабочей температуре</summary>
        public float Vet_Work
        {
            get { return (m_Vet_Work != null) ? m_Vet_Work.Value : (float)AccumulatedCVData.AccumulatedVolumeWork; }
            set { m_Vet_Work = value; }
        }
        private float? m_Vet_Work = null;
        /// <summary> Объём Vе_s накопленный в ходе всей поверки при стандартной температуре</summary>
        public float Vet_Std
        {
            // Unlike Vet and Vet_Work there is no fallback: until set this reads NaN, and NaN is
            // then what goes into the point hash.
            get { return (m_Vet_Std != null) ? m_Vet_Std.Value : float.NaN; }
            set { m_Vet_Std = value; }
        }
        private float? m_Vet_Std = null;

        /// <summary> Время выполнения отдельной поверочной точки в мс   </summary>
        public int MeasuringTimeMS
        {
            // The cast truncates any fractional millisecond of the accumulated measuring time.
            get { return (m_MeasuringTimeMS != null) ? m_MeasuringTimeMS.Value : (int)AccumulatedCVData.MeasuringTime.TotalMilliseconds; }
            set { m_MeasuringTimeMS = value; }
        }
        private int? m_MeasuringTimeMS = null;

        /// <summary> Время начала выполнения измерения UTC  </summary>
        public DateTime StartMeasureDT_Utc
        {
            get { return (m_StartMeasureDT_Utc != null) ? m_StartMeasureDT_Utc.Value : AccumulatedCVData.StartMeasuringDateTimeUTC; }
            set { m_StartMeasureDT_Utc = value; }
        }
        private DateTime? m_StartMeasureDT_Utc = null;

        /// <summary>
        ///  Результат проверки отдельной точки; null - результат не определён
        /// </summary>
        public bool? PointIsGood = false;
        /// <summary>
        /// Does nothing when there are no accumulated flow samples, so any previously computed or
        /// loaded statistics are left as they were.
        /// </summary>
        internal void UpdateStatInfoByAccumulatedCVData()
        {
            if ((AccumulatedCVData.m_FlowMeasAccumulator != null) && (AccumulatedCVData.m_FlowMeasAccumulator.Count != 0))
            {

                // A fresh array is made on each call, so the null check below always creates new
                // entries before Reset runs on them.
                SpuParamsStatInfo    = new SpuParamStatInfo[6];
                // Only the low 24 bits of this count survive packing into SpuParamsStatInfoRAW.
                MeasPointsNumToStatInfo = AccumulatedCVData.m_FlowMeasAccumulator.Count;
                
                //Сброс и заполнение идентификаторов
                for (int i = 0; i < SpuParamsStatInfo.Length; i++)
                {
                    if (SpuParamsStatInfo[i] == null) SpuParamsStatInfo[i] = new SpuParamStatInfo();
                    SpuParamsStatInfo[i].Reset();
                }
                // This slot order fixes which sample field feeds each entry and the order of
                // blocks in the packed raw data.
                SpuParamsStatInfo[0].paramId = SpuParamsID.F;
                SpuParamsStatInfo[1].paramId = SpuParamsID.Pabs;
                SpuParamsStatInfo[2].paramId = SpuParamsID.Pizb;
                SpuParamsStatInfo[3].paramId = SpuParamsID.Qc;
                SpuParamsStatInfo[4].paramId = SpuParamsID.Qw;
                SpuParamsStatInfo[5].paramId = SpuParamsID.Temperature;

                

                //Первый проход
                for (int i = 0; i < AccumulatedCVData.m_FlowMeasAccumulator.Count; i++)
                {
                    // The calls must run in this order: AddValue for every sample, then
                    // SqmCalcInit on each entry, then SqmUpdate for every sample, then
                    // SqmCalcDone.
                    SpuParamsStatInfo[0].AddValue(AccumulatedCVData.m_FlowMeasAccumulator[i].Freq);
                    SpuParamsStatInfo[1].AddValue(AccumulatedCVData.m_FlowMeasAccumulator[i].Pabs);
                    SpuParamsStatInfo[2].AddValue(AccumulatedCVData.m_FlowMeasAccumulator[i].Pizb);
                    SpuParamsStatInfo[3].AddValue(AccumulatedCVData.m_FlowMeasAccumulator[i].Qc);
                    SpuParamsStatInfo[4].AddValue(AccumulatedCVData.m_FlowMeasAccumulator[i].Qw);
                    SpuParamsStatInfo[5].AddValue(AccumulatedCVData.m_FlowMeasAccumulator[i].T);                    
                }
                //Инициализация по первому проходу 
                for (int i = 0; i < SpuParamsStatInfo.Length; i++) SpuParamsStatInfo[i].SqmCalcInit();
                //Второй проход
                for (int i = 0; i < AccumulatedCVData.m_FlowMeasAccumulator.Count; i++)
                {
                    SpuParamsStatInfo[0].SqmUpdate(AccumulatedCVData.m_FlowMeasAccumulator[i].Freq);
                    SpuParamsStatInfo[1].SqmUpdate(AccumulatedCVData.m_FlowMeasAccumulator[i].Pabs);
                    SpuParamsStatInfo[2].SqmUpdate(AccumulatedCVData.m_FlowMeasAccumulator[i].Pizb);
                    SpuParamsStatInfo[3].SqmUpdate(AccumulatedCVData.m_FlowMeasAccumulator[i].Qc);
                    SpuParamsStatInfo[4].SqmUpdate(AccumulatedCVData.m_FlowMeasAccumulator[i].Qw);
                    SpuParamsStatInfo[5].SqmUpdate(AccumulatedCVData.m_FlowMeasAccumulator[i].T);
                }
                //Завершение СКО по второму проходу
                for (int i = 0; i < SpuParamsStatInfo.Length; i++) SpuParamsStatInfo[i].SqmCalcDone();
            }
        }
        /*
         *  ModeID -> CheckMode
         */
        public byte ModeId
        {
            // The enum value is stored in the database column as a byte.
            get { return (byte)this.CheckMode; }
            // The byte's decimal text is parsed as the enum's numeric value, so a number with no
            // named member is kept as that number.
            set { if (!System.Enum.TryParse(value.ToString(), out this.CheckMode)) this.CheckMode = CheckModeEnum.Undefined; }
        }
        /// <summary>
        /// Returns an error text, or null when there is none; VcntRatioError and PointIsGood are
        /// cleared first, so on every error path, and when no band matches, they stay null.
        /// </summary>
        public string SetValuesFromCounter(CounterTypeInfo ctInfo, SPU3_MeasDataFromCounter dataFromCounter, out string Vet_Str)
        {
            this.VcntRatioError = null;
            this.PointIsGood = null;

            string strError = null;
            // строка с накопленным эталонным объёмом передаётся наружу через out Vet_Str
            Vet_Str = null;

            // Both readings must be numbers and the end reading must exceed the start; anything
            // else goes to the error branch below.
            if (!double.IsNaN(dataFromCounter.Vcnt_1D) && !double.IsNaN(dataFromCounter.Vcnt_2D) && dataFromCounter.Vcnt_2D > dataFromCounter.Vcnt_1D)
            {
                /* Данные с устройства */
                this.DataFromCounter = dataFromCounter;
                
                /* Расчёт разности */
                double Vcnt_Residual = dataFromCounter.Vcnt_2D - dataFromCounter.Vcnt_1D;
                /* Средняя температура счётчика */
                AccumulatedCVData.Tcnt = dataFromCounter.GetMeanTemperature();
                // The accumulated volume passes through float, so only float precision is kept
                // before rounding.
                double accVol = (float)AccumulatedCVData.GetAccumulatedVolume();
               
                // Setting Vet pins it, so later reads no longer follow changes in the accumulated
                // data.
                Vet = (float)accVol;
                // The decimal places shrink by one for each power of ten in the residual, from 5
                // down to 0. Example: 12.3 → 1.23 and 0.123 are both ≥ 0.1, giving 3 digits, and
                // 0.5 keeps 5. From 10000 upward, 0 digits are used.
                int digits = 5;
                {
                    double vcnt_res_tmp = Vcnt_Residual;
                    while ((vcnt_res_tmp = vcnt_res_tmp / 10) >= 0.1)
                        if (--digits <= 0)
                            break;
                }
                // The temperature correction applies only in mode 2 and only when the input data
                // has the mode 2 type; otherwise the residual is used unscaled.
                if (CheckMode == CheckModeEnum.Mode2_Vwork_corrT && AccumulatedCVData.InputDataOfMode is ModeMain_InputData_Mode2)
                {
                    ModeMain_InputData_Mode2 dt = (ModeMain_InputData_Mode2)AccumulatedCVData.InputDataOfMode;
                    /* Пересчёт Vcnt в зависимости от температуры в режиме №2*/
                    /* целевая температура воды Tdest не задана */
                    if (double.IsNaN(dt.Tdest_C))
                    {
                        // Tcd_Average - средняя температура измерения
                        double Tcd_Average = AccumulatedCVData.GetMeanT();
                        // The residual is scaled by a ratio of absolute temperatures; for example,
                        // a mean of 20 °C and a counter temperature of 10 °C give 293.15 / 283.15
                        // ≈ 1.0353.
                        double Tcd_Over_Tcnt = (273.15 + Tcd_Average) / (273.15 + AccumulatedCVData.Tcnt);
                        // The residual, now at the measuring temperature, is compared as it is.
                        Vcnt_Residual *= Tcd_Over_Tcnt;
                    }
                    /* Случай Tdest задан */
                    else
                    {
                        // With a target temperature set, the residual is scaled to that
                        // temperature.
                        Vcnt_Residual *= (273.15 + dt.Tdest_C) / (273.15 + AccumulatedCVData.Tcnt);
                    }                    
                }
                /* в строку  Vcnt =  */
                Vcnt_Residual = System.Math.Round(Vcnt_Residual, digits);
                // The "N" format uses the current culture's group and decimal separators, so this
                // text can contain thousands separators.
                Vcnt = Vcnt_Residual.ToString("N" + digits);
                VcntRatioError = null;
                
                /* Фиксация текущего объёма */
                double accVolResult = System.Math.Round(accVol, (accVol >= 10) ? (int)5 : (int)6);

                // This reference volume uses 5 decimal places from 10 upward and 6 below that.
                Vet_Str = accVolResult.ToString(SPU_33.Consts_SPUCommon.S_VetFormat);

                // The error and pass/fail are computed only for a positive rounded volume and a
                // positive measuring time. The error is scaled by 10000 and rounded away from
                // zero. Example: a residual of 1.00123 against 1.0 gives 12.3, which becomes 13
                // and then 0.0013; a difference of −0.00123 gives −0.0013.
                if (accVolResult > 0 && AccumulatedCVData.MeasuringTime > TimeSpan.Zero)
                {
                    /* расчёт относительной ошибки с округлением до 10^-4 */
                    double tErr10TimesPercMillionOfVol = 10000 * (Vcnt_Residual - accVolResult) / accVolResult;
                    /* округление в большую сторону */
                    if (tErr10TimesPercMillionOfVol > 0)
                        tErr10TimesPercMillionOfVol = System.Math.Ceiling(tErr10TimesPercMillionOfVol);
                    /* округление в меньшую сторону */
                    if (tErr10TimesPercMillionOfVol < 0)
                        tErr10TimesPercMillionOfVol = System.Math.Floor(tErr10TimesPercMillionOfVol);
                    /* относительная ошибка */
                    this.VcntRatioError = (float)(tErr10TimesPercMillionOfVol /= 10000);
                    // average is the rounded reference volume divided by the measuring time in
                    // hours.
                    decimal average, tmpMax;
                    
                    /* средний расход по накопленному объёму и времени измерения */
                    average = (decimal)(accVolResult / AccumulatedCVData.MeasuringTime.TotalHours);
                    // When the type's min is not below its max, no band is checked, no error is
                    // set and PointIsGood stays null. An average outside 90 % of the minimum to
                    // 110 % of the maximum gives the range error instead.
                    if (ctInfo.FlowSpeedMin < ctInfo.FlowSpeedMax)
                        if (average >= ctInfo.FlowSpeedMin * 0.9M && average <= ctInfo.FlowSpeedMax * 1.1M)
                        {
                            // Each key is the lower bound of a band that ends at the next key, or
                            // at FlowSpeedMax for the last one. The first band also accepts down
                            // to 90 % of its key, and the last up to 110 % of the maximum. The
                            // first band that matches wins, so an average equal to a shared bound
                            // takes the lower band.
                            for (int i = 0; i < ctInfo.RatioErrorByFlowSpeed.Count; ++i)
                            {
                                // tmpMax is the upper bound of band i.
                                tmpMax = (i < (ctInfo.RatioErrorByFlowSpeed.Count - 1)) ? ctInfo.RatioErrorByFlowSpeed.Keys[i + 1] : ctInfo.FlowSpeedMax;

                                if ((average >= ctInfo.RatioErrorByFlowSpeed.Keys[i] && average <= tmpMax)
                                    || (i == 0 && average >= ctInfo.RatioErrorByFlowSpeed.Keys[i] * 0.9M && average <= tmpMax)
                                    || (i == ctInfo.RatioErrorByFlowSpeed.Count - 1 && average >= ctInfo.RatioErrorByFlowSpeed.Keys[i] && average <= tmpMax *1.1M))
                                {
                                    // Окончательный результат сравнения ошибки счётчика с требуемой                                    
                                    VcntMaxRatioError =  ctInfo.RatioErrorByFlowSpeed.Values[i] * 0.01M;
                                    // The table values are percents, so 2 becomes 0.02. The point
                                    // passes when the absolute rounded error does not exceed that.
                                    PointIsGood = Math.Abs((float)this.VcntRatioError) <= (float)VcntMaxRatioError;
                                    break;
                                }

                            }
                        }
                        /* средний расход вне диапазона расходов счётчика */
                        else
                            strError = String.Format("Cреднее значение эталонного расхода ({0:N" + 4 + "} м³/ч) не соответствует диапазону расходов счётчика", average);
                }
            }
            else
            {
                // Reached when either reading is NaN or the end reading is not above the start.
                // Comparisons with NaN are false, so an unparsed reading gets the format message.
                if (dataFromCounter.Vcnt_2D <= dataFromCounter.Vcnt_1D)
                    strError = ("Показание счётчика в конце измерения должно быть больше, чем в начале");
                else
                    strError = ("Указанные показания счётчика имеют неподходящий формат");
            }

            return strError;
        }
        /// <summary>
        /// Holds six entries after UpdateStatInfoByAccumulatedCVData, or as many 17-byte blocks as
        /// a loaded raw array held.
        /// </summary>
        public SpuParamStatInfo[]   SpuParamsStatInfo;
        public int                  MeasPointsNumToStatInfo;

        /// <summary>
        /// упакованные бинарные данные статистики параметров
        /// </summary>
        public byte[] SpuParamsStatInfoRAW
        {
            // Layout: byte 0 is version 1, bytes 1–3 hold the point count low byte first, and
            // bytes 4–9 stay zero. Then come 17 bytes per entry: the id byte followed by Mean,
            // Max, Min and Sqm as 4-byte floats in BytesOrder.C2_0x13. Six entries give 10 + 6·17
            // = 112 bytes.
            get
            {
                if (SpuParamsStatInfo == null)
                    return null;
                byte[] tRes = new byte[10 + 17 * SpuParamsStatInfo.Length];

                tRes[0] = 1; //rawDataStarterVersion
                tRes[1] = (byte)(MeasPointsNumToStatInfo);
                tRes[2] = (byte)(MeasPointsNumToStatInfo >> 8);
                tRes[3] = (byte)(MeasPointsNumToStatInfo >> 16);
                /* indexes 4..9 зарезервированы */

                //позиция текущего записываемого байта
                int curPosInRes = 10;
                var dblock = new Convert8BytesBlock();
                /* записываем данные о параметрах */
                for (int i = 0; i < SpuParamsStatInfo.Length; ++i)
                {
                    // Each entry's block starts with its parameter id narrowed to a byte.
                    tRes[curPosInRes++] = (byte)SpuParamsStatInfo[i].paramId;

                    dblock.Float0 = (float)SpuParamsStatInfo[i].Mean;
                    dblock.WriteBytes_4(tRes, curPosInRes, BytesOrder.C2_0x13)   ;
                    curPosInRes += 4;

                    dblock.Float0 = (float)SpuParamsStatInfo[i].Max;
                    dblock.WriteBytes_4(tRes, curPosInRes, BytesOrder.C2_0x13);
                    curPosInRes += 4;

                    dblock.Float0 = (float)SpuParamsStatInfo[i].Min;
                    dblock.WriteBytes_4(tRes, curPosInRes, BytesOrder.C2_0x13);
                    curPosInRes += 4;

                    dblock.Float0 = (float)SpuParamsStatInfo[i].Sqm;
                    dblock.WriteBytes_4(tRes, curPosInRes, BytesOrder.C2_0x13);
                    curPosInRes += 4;                    
                }
                return tRes;
            }
            // The statistics are cleared first, so an array that is null, shorter than 10 bytes or
            // of another version leaves SpuParamsStatInfo null. A 10-byte array gives an empty
            // one.
            set
            {
                SpuParamsStatInfo = null;
                /* 1 = версия данных упаковщика (пока только эта версия) */
                if (value != null && value.Length >= 10 && value[0] == 1)
                {
                    // This rebuilds the 24-bit count from bytes 1–3, low byte first.
                    MeasPointsNumToStatInfo = value[1] | (value[2] << 8) | (value[3] << 16);
                    SpuParamsStatInfo = new SpuParamStatInfo[(value.Length - 10) / 17];
                    var dblock = new Convert8BytesBlock();
                    for (int i = 10; i < value.Length; i += 17)
                    {
                        int index = (i - 10) / 17;
                        SpuParamsStatInfo[index] = new SpuParamStatInfo();
                        // The entry is created before its id is parsed, so if parsing fails it
                        // keeps the default values of a new SpuParamStatInfo.
                        if (System.Enum.TryParse(value[i].ToString(), out SpuParamsStatInfo[index].paramId) == true)
                        {
                            /* распаковка float[4] */
                            dblock.LoadBytes_4(value, i + 1, BytesOrder.C2_0x13);
                            SpuParamsStatInfo[index].Mean = dblock.Float0;
                            dblock.LoadBytes_4(value, i + 5, BytesOrder.C2_0x13);
                            SpuParamsStatInfo[index].Max = dblock.Float0;
                            dblock.LoadBytes_4(value, i + 9, BytesOrder.C2_0x13);
                            SpuParamsStatInfo[index].Min = dblock.Float0;
                            dblock.LoadBytes_4(value, i + 13, BytesOrder.C2_0x13);
                            SpuParamsStatInfo[index].Sqm = dblock.Float0;
                        }
                    }
                }   /* конец проверки d[0] = 1 и полученных данных */              


            }
        }
        /// <summary>
        /// Данные измерения с устройства (устанавливаются в SetValuesFromCounter)
        /// </summary>
        public SPU3_MeasDataFromCounter DataFromCounter;
        /// <summary>
        /// сырые байты
        /// </summary>
        public byte[] CheckModeDataRAW
        {
            // Gives 8 bytes, counter temperatures T1 and T2 as two floats in
            // BytesOrder.C2_0x76543210, or null when no counter data is attached.
            get
            {
                if (DataFromCounter != null)
                {
                    byte[] tRes = new byte[8];
                    var dblock = new Convert8BytesBlock();
                    dblock.Float0 = (float)DataFromCounter.CounterT1;
                    dblock.Float1 = (float)DataFromCounter.CounterT2;
                    dblock.WriteBytes_8(tRes, 0, BytesOrder.C2_0x76543210);
                    return tRes;
                }
                return null;
            }
            // The bytes only update an existing DataFromCounter; if none is attached they are
            // dropped, so it must be assigned before raw data is loaded.
            set
            {
                if (value != null && value.Length >= 8)
                {
                    var dblock = new Convert8BytesBlock();
                    dblock.LoadBytes_8(value, 0, BytesOrder.C2_0x76543210);
                    if (DataFromCounter != null)
                    {
                        DataFromCounter.CounterT1 = dblock.Float0;
                        DataFromCounter.CounterT2 = dblock.Float1;                        
                    }
                }
            }
        }

        /// <summary>
        /// The fields are fed in a fixed order, and any change to that order or to the set of
        /// fields makes hashes already stored no longer match. DataFromCounter is read directly, so
        /// it must be set before this runs.
        /// </summary>
        public bool UpdateMyDataHash(ISPUHashCalc hashCalc, byte[] dbHash)
        {
            hashCalc.ResetHashCalc();

            hashCalc.UpdateDataHash_Int32(ProtocolId);
            hashCalc.UpdateDataHash_Int32(MeasNumber);

            // Vet_Std adds NaN when unset, while Vet, Vet_Work and MeasuringTimeMS fall back to
            // the accumulated data.
            hashCalc.UpdateDataHash_Float32(Vet_Std);
            hashCalc.UpdateDataHash_Float32(Vet_Work);
            hashCalc.UpdateDataHash_Float32(Vet);
            hashCalc.UpdateDataHash(DataFromCounter.Vcnt2);
            hashCalc.UpdateDataHash(DataFromCounter.Vcnt1);
            hashCalc.UpdateDataHash(this.Vcnt);
            hashCalc.UpdateDataHash_Float32((float)VcntMaxRatioError);
            // The ratio error adds bytes only when it was computed, so a point with and without an
            // error value hash differently.
            if (VcntRatioError != null)
                hashCalc.UpdateDataHash_Float32(VcntRatioError.Value);            
            hashCalc.UpdateDataHash_Int32(MeasuringTimeMS);
            hashCalc.UpdateDataHash_Int32(ModeId);
            hashCalc.UpdateDataHash_Int32(Diapason);

            // Both raw properties are rebuilt from the current objects at this moment, so the
            // statistics and temperatures take part in the hash in their packed form.
            hashCalc.UpdateDataHash(CheckModeDataRAW);
            hashCalc.UpdateDataHash(SpuParamsStatInfoRAW);
            

            // The computed hash is kept in MyDataHash whether or not it matches.
            MyDataHash = hashCalc.CloneHashValue();
            bool hashEquaw = false;
            if (dbHash != null)
            {
                hashEquaw = (MyDataHash.Length == dbHash.Length);
                // The result is true only when the lengths are equal and every byte matches; a
                // null dbHash gives false.
                for (int i = 0; (i < MyDataHash.Length) && (i < dbHash.Length) && hashEquaw; i++) hashEquaw = (MyDataHash[i] == dbHash[i]);
            }
            return hashEquaw;
        }
        public byte[] MyDataHash;
       
        #region Fields of DB tables columns
        public int PointId;
        public int ProtocolId;
        public byte MeasNumber;
        /// <summary> Режим поверки </summary>
        public CheckModeEnum CheckMode;
                
        /// <summary>
        /// Диапазон
        /// </summary>
        public byte Diapason;
        #endregion Fields of DB tables columns
    }

    /// <summary>
    /// Holds one protocol-level check record: counter and subscriber data, the check mode with its
    /// input data, times, the overall result and the list of checked points.
    /// </summary>
    class CounterCheckResultData
    {
        public ModeMain_InputData CheckMode_InputData;
        
        public int      ProtocolNumber;
        public string   CounterSerNumber;
        public string   CounterFirstValue;
        public string   CounterLastValue;
        public string   AbonentID;
        public string   AbonentProviderID;
        public string   OperatorID;
        
        public CounterTypeInfo      CounterType = new CounterTypeInfo();
        /// <summary>
        /// DateTime.MinValue marks a time that has not been set; Reset restores it.
        /// </summary>
        public DateTime         BeginCheckTime = DateTime.MinValue;
        public DateTime         DoneCheckTime = DateTime.MinValue;
        public bool?            CheckResult = null;
        public List<CheckedPointData> CheckedPointsList = new List<CheckedPointData>();
        
        public byte[] MyDataHash;

        /// <summary>
        /// режим поверки
        /// </summary>
        public CheckModeEnum     CheckMode;

        /// <summary>
        /// The byte setter follows the same rule as ModeId on a point.
        /// </summary>
        public byte CheckModeId
        {
            get { return (byte)this.CheckMode; }
            set { if (!System.Enum.TryParse(value.ToString(), out this.CheckMode)) this.CheckMode = CheckModeEnum.Undefined; }
        }
        /// <summary>
        /// сырые байты данных проверки в зависимости от режима проверки счётчика
        /// </summary>        
        public byte[] InputDataOfModeRAW
        {
            // The raw form depends on CheckMode, so CheckMode should be set before this is read.
            get
            {
                if (CheckMode_InputData != null)
                    return CheckMode_InputData.GetRAWData(CheckMode);
                else
                    return null;
            }          
            // Assigning replaces CheckMode_InputData with whatever CreateFromRawData builds from
            // the bytes.
            set
            {
                CheckMode_InputData = ModeMain_InputData.CreateFromRawData(value);
            }
        }

        /// <summary>
        /// DoneCheckTime is fed only down to the minute, so seconds do not affect the hash.
        /// CheckResult adds one byte, 1 or 0, only when it is known.
        /// </summary>
        public bool UpdateMyDataHash(ISPUHashCalc hashCalc, int _spuDeviceId, int operatorId, byte[] dbHash)
        {
            hashCalc.ResetHashCalc();
            hashCalc.UpdateDataHash_Int32(_spuDeviceId);
            hashCalc.UpdateDataHash_Int32(CounterType.DeviceTypeID);
            hashCalc.UpdateDataHash_Int32(DoneCheckTime.Year);
            hashCalc.UpdateDataHash_Int32(DoneCheckTime.Month);
            hashCalc.UpdateDataHash_Int32(DoneCheckTime.Day);
            hashCalc.UpdateDataHash_Int32(DoneCheckTime.Hour);
            hashCalc.UpdateDataHash_Int32(DoneCheckTime.Minute);
            hashCalc.UpdateDataHash_Int32(operatorId);
            hashCalc.UpdateDataHash(AbonentProviderID);
            hashCalc.UpdateDataHash(AbonentID);
            hashCalc.UpdateDataHash(CounterSerNumber);
            hashCalc.UpdateDataHash(CounterFirstValue);
            hashCalc.UpdateDataHash(CounterLastValue);

            hashCalc.UpdateDataHash_Int32(CheckModeId);

            hashCalc.UpdateDataHash(InputDataOfModeRAW);

            hashCalc.UpdateDataHash(CounterType.DeviceTypeName);
            if (CheckResult != null)
                hashCalc.UpdateDataHash_Byte((byte)(CheckResult.Value ? 1 : 0));
            
            MyDataHash = hashCalc.CloneHashValue();
            bool hashEquaw = false;
            if (dbHash != null)
            {
                hashEquaw = (MyDataHash.Length == dbHash.Length);
                for (int i = 0; (i < MyDataHash.Length) && (i < dbHash.Length) && hashEquaw; i++)
                {
                    
                    hashEquaw = (MyDataHash[i] == dbHash[i]);
                    // After the comparison, each byte holds the difference from the stored one. On
                    // a full match MyDataHash becomes all zeros; otherwise the bytes up to the
                    // first mismatch are differences and the rest stay as computed.
                    MyDataHash[i] -= dbHash[i];                    
                }
            }
            return hashEquaw;
        }
        /// <summary>
        /// Clears times, mode, result, hash and points. The serial number, subscriber and operator
        /// ids, counter values, CounterType and CheckMode_InputData are left unchanged.
        /// </summary>
        public void Reset()
        {
            BeginCheckTime = DateTime.MinValue;
            DoneCheckTime = DateTime.MinValue;
            CheckMode = CheckModeEnum.Undefined;
            CheckResult = null;            
            MyDataHash = null;           
            //Data
            CheckedPointsList.Clear();
        }
    }
    /// <summary> Основные критерии поиска результатов </summary>
    class SearchCriterias_CheckResults
    {
        /// <summary>
        /// The counter serial number to search for.
        /// </summary>
        public String CounterNumber;
        /// <summary> Период от.. </summary>
        public DateTime BeginDate = DateTime.MinValue;
        /// <summary> период до </summary>
        public DateTime LastDate = DateTime.MinValue;
        /// <summary> Номер поверки, если не null, остальные поля не учитываются..  </summary>
        public int? ProtocolNumber = null;
        /// <summary>
        /// The check mode to search for.
        /// </summary>
        public CheckModeEnum CheckMode;
    }   
}
