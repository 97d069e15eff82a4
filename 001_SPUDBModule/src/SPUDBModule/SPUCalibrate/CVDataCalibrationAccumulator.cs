/*
 * Collects calibration samples. Each AddNewMeasData call pairs a device current-values record with
 * the caller's reference flow in a CalibrationAccCVData and appends it to a list. Three aggregates
 * are kept beside the list: the minimum, maximum and running mean of each field. All four members
 * stay null until the first sample creates them. Alarm and warning codes in every aggregate keep
 * each bit seen in any sample.
 */
using System;
using System.Collections.Generic;
using GALDELIX.DataIO.SlaveDevices;

namespace SPUDBModule.SPUCalibrate
{
    /// <summary>
    /// One sample: the reference flow QwEt plus the measured fields copied from the record. The
    /// only constructor assigns every field, so the initializers below never survive construction.
    /// </summary>
    class CalibrationAccCVData
    {
        public long DataTick_MS = -1;       // Если максим или минимальный, то DataTick_MS = -1
        public double QwEt = double.NaN;
        public float T = float.NaN;
        public float Pabs = float.NaN;
        public float Freq = float.NaN;
        public float Qw = float.NaN;
        public float Pizb = float.NaN;
        public float PerPerc = float.NaN;
        public UInt32 AlarmCode = 0xFFFFFFFF;
        public UInt32 WarningCode = 0xFFFFFFFF;

        public CalibrationAccCVData(double _QwEt, GFG_A_SPU3_CurValues newCv)
        {
            DataTick_MS = newCv.DataTick_MS;
            QwEt = _QwEt;
            T = newCv.T;
            Pabs = newCv.Pabs;
            Freq = newCv.Freq;
            Qw = newCv.Qw;
            Pizb = newCv.Pizb;
            PerPerc = newCv.PerPerc;
            AlarmCode = newCv.AlarmCode;
            WarningCode = newCv.WarningCode;
        }

    }
    class CVDataCalibrationAccumulator
    {
        /// <summary>
        /// Samples in arrival order. Count, read before the Add at the end of AddNewMeasData, is
        /// how many samples the mean already covers.
        /// </summary>
        public List<CalibrationAccCVData> AccumulatedData;
        public CalibrationAccCVData MaxValues;
        public CalibrationAccCVData MinValues;
        public CalibrationAccCVData MeanValues;

        public CVDataCalibrationAccumulator()
        {
            AccumulatedData = null;
            MaxValues = null;
            MinValues = null;
            MeanValues = null;
        }

        public void AddNewMeasData(double qEt, GFG_A_SPU3_CurValues newCv)
        {
            CalibrationAccCVData newAccData = new CalibrationAccCVData(qEt, newCv);
            // On the first sample, min, max and mean all start as copies of it, and no aggregate
            // update runs in this call.
            if (AccumulatedData == null)
            {
                AccumulatedData = new List<CalibrationAccCVData>();
                MaxValues = new CalibrationAccCVData(qEt, newCv);
                MinValues = new CalibrationAccCVData(qEt, newCv);
                MeanValues = new CalibrationAccCVData(qEt, newCv);
                MaxValues.DataTick_MS = -1;
                MinValues.DataTick_MS = -1;
                MeanValues.DataTick_MS = -1;
            }
            else
            {
                //---------------- Минимальные
                {
                    // OR-ing keeps any bit seen in any sample, so codes 0x1 then 0x4 give 0x5. The
                    // maximum and mean aggregates do the same.
                    MinValues.AlarmCode |= newCv.AlarmCode;
                    MinValues.WarningCode |= newCv.WarningCode;
                    // Comparisons with NaN are false, so a NaN in a new sample never replaces a
                    // held extreme, and a NaN held since the first sample is never replaced.
                    if (MinValues.QwEt > qEt) MinValues.QwEt = qEt;
                    if (MinValues.Freq > newCv.Freq) MinValues.Freq = newCv.Freq;
                    if (MinValues.Pabs > newCv.Pabs) MinValues.Pabs = newCv.Pabs;
                    if (MinValues.PerPerc > newCv.PerPerc) MinValues.PerPerc = newCv.PerPerc;
                    if (MinValues.Pizb > newCv.Pizb) MinValues.Pizb = newCv.Pizb;
                    if (MinValues.Qw > newCv.Qw) MinValues.Qw = newCv.Qw;
                    if (MinValues.T > newCv.T) MinValues.T = newCv.T;
                }
                //---------------- Максимальные
                {
                    MaxValues.AlarmCode |= newCv.AlarmCode;
                    MaxValues.WarningCode |= newCv.WarningCode;
                    if (MaxValues.QwEt < qEt) MaxValues.QwEt = qEt;
                    if (MaxValues.Freq < newCv.Freq) MaxValues.Freq = newCv.Freq;
                    if (MaxValues.Pabs < newCv.Pabs) MaxValues.Pabs = newCv.Pabs;
                    if (MaxValues.PerPerc < newCv.PerPerc) MaxValues.PerPerc = newCv.PerPerc;
                    if (MaxValues.Pizb < newCv.Pizb) MaxValues.Pizb = newCv.Pizb;
                    if (MaxValues.Qw < newCv.Qw) MaxValues.Qw = newCv.Qw;
                    if (MaxValues.T < newCv.T) MaxValues.T = newCv.T;
                }
                //---------------- Средние
                {
                    // The new sample joins the list only after this block, so cnt counts the
                    // earlier samples alone.
                    float cnt = AccumulatedData.Count;
                    MeanValues.AlarmCode |= newCv.AlarmCode;
                    MeanValues.WarningCode |= newCv.WarningCode;
                    // Running mean with no stored sums: 2 earlier samples averaging 10 and a new
                    // 16 give (16 + 2*10) / 3 = 12. A NaN on either side makes the mean NaN.
                    MeanValues.QwEt = (qEt + cnt * MeanValues.QwEt) / (cnt + 1.0f);
                    MeanValues.Freq = (newCv.Freq + cnt * MeanValues.Freq) / (cnt + 1.0f);
                    MeanValues.Pabs = (newCv.Pabs + cnt * MeanValues.Pabs) / (cnt + 1.0f);
                    MeanValues.PerPerc = (newCv.PerPerc + cnt * MeanValues.PerPerc) / (cnt + 1.0f);
                    MeanValues.Pizb = (newCv.Pizb + cnt * MeanValues.Pizb) / (cnt + 1.0f);
                    MeanValues.Qw = (newCv.Qw + cnt * MeanValues.Qw) / (cnt + 1.0f);
                    MeanValues.T = (newCv.T + cnt * MeanValues.T) / (cnt + 1.0f);
                }
            }
            AccumulatedData.Add(newAccData);
        }
    }
}
