namespace GALDELIX.DataIO
{
    /// <summary>
    /// Тип архива событий
    /// </summary>
    internal enum EventTypeEnum 
    {
        /// <summary>
        /// Журнал изменения настроек - журнал событий по указанному типу событий
        /// </summary>
        ChangedSettingsEvents,
        /// <summary>
        /// Журнал аварийных событий
        /// </summary>
        AlarmsEvents,
        /// <summary>
        /// Архив событий по индексам
        /// </summary>
        EventsByIndexes,
        /// <summary>
        /// Архив событий по выбранному времени запроса
        /// </summary>
        EventsByDT,
        /// <summary>
        /// Тип журнала событий не задан
        /// </summary>
        NotSet
    }
}
