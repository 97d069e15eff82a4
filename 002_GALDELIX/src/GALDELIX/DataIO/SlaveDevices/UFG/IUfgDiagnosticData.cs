namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// Интерфейс для управляемых классов диагностических данных специфичных для УЗ расходомеров
    /// </summary>
    internal interface IUfgDiagnosticData
    {
        /// <summary>
        /// Макс. кол-во лучей в диагностической порции
        /// </summary>
        int C_MaxRaysQuantity { get; }
        /// <summary>
        /// Общие состояния каждого из лучей
        /// </summary>
        uint[] vis_rayCommonStatuses { get; }
        /// <summary>
        /// Результат автоматической регулировки усиления для каждого из лучей
        /// </summary>
        ushort[] vis_rayAgcIndexes { get; }
        /// <summary>
        /// Значения линейных скоростей для каждого из лучей
        /// </summary>
        float[] vis_raySpeeds { get; }
        /// <summary>
        /// Значения скоростей потоков для каждого из лучей
        /// </summary>
        float[] vis_flowSpeeds { get; }
        /// <summary>
        /// Расчетные значения отношения сигнал/шум для каждого из лучей
        /// </summary>
        float[] vis_snrValues { get; }
        /// <summary>
        /// Значение АРУ (взятая первая ненулевая запись)
        /// </summary>
        float vis_FirstGain_RG { get; }
        /// <summary>
        /// Значение 1-го параметра качества (взятая первая ненулевая запись)
        /// </summary>
        float vis_Criteria_1 { get; }
        /// <summary>
        /// Значение 2-го параметра качества (взятая первая ненулевая запись)
        /// </summary>
        float vis_Criteria_2 { get; }
        /// <summary>
        /// Маска потерь синхронизации для каждого из лучей. Биты 0..19 (>>).
        /// </summary>
        int vis_SOSErrorRaysMask { get; }
        /// <summary>
        /// Маска наличия данных лучей
        /// </summary>
        int AvailableRaysMask { get; }
    }
}
