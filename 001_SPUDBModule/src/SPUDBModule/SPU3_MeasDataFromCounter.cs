namespace SPUDBModule
{
    /// <summary>
    /// Измерения температуры в счетчике (в начале и в конце)
    /// </summary>
    internal class SPU3_MeasDataFromCounter
    {
        /// <summary>
        /// Объем по окончанию этапа (счетчик 1): XXXXXXXX.XXX м³
        /// </summary>
        public string Vcnt1;
        /// <summary>
        /// Объем по окончанию этапа (счетчик 2): XXXXXXXX.XXX м³
        /// </summary>
        public string Vcnt2;

        /// <summary>
        /// Numeric forms of Vcnt1 and Vcnt2. NaN means the value was not read.
        /// </summary>
        public double Vcnt_1D = double.NaN;
        public double Vcnt_2D = double.NaN;

        /// <summary>
        /// Температура по счетчику (в начале)
        /// </summary>
        public float CounterT1 = float.NaN;
        /// <summary>
        /// Температура по счетчику (в конце)
        /// </summary>
        public float CounterT2 = float.NaN;

        public SPU3_MeasDataFromCounter(CheckModeEnum _CheckMode)
        {
            CheckMode = _CheckMode;
        }//SPU3_MeasDataFromCounter
        /// <summary>
        /// Режим, с которым работаем
        /// </summary>
        public readonly CheckModeEnum CheckMode;

        /// <summary>
        /// Средняя температура по этапу
        /// </summary>
        internal float GetMeanTemperature()
        {
            // If either reading is missing, the result is NaN, so no average is formed from only
            // one end of the stage.
            if (!(float.IsNaN(CounterT1) || float.IsNaN(CounterT2)))
            {
                return 0.5f * (this.CounterT1 + this.CounterT2);
            }
            return float.NaN;
        }//GetMeanTemperature
    }
}
