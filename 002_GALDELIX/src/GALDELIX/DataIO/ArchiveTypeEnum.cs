namespace GALDELIX.DataIO
{
    /// <summary>
    /// Типы архивов
    /// </summary>
    internal enum ArchiveTypeEnum 
    {
        /// <summary>
        /// Часовой архив
        /// </summary>
        Hour,
        /// <summary>
        /// Суточный архив
        /// </summary>
        Day,
        /// <summary>
        /// Месячный архив
        /// </summary>
        Month,
        /// <summary>
        /// Интервальный архив (чтение по номеру записи)
        /// </summary>
        Interval_ByRecNum,//Интервальный записей по номеру записи
        /// <summary>
        /// Интервальный архив (ОП-30)
        /// </summary>
        Interval_2,//Интервальный ОП-30
        /// <summary>
        /// Интервальный (<c>T = floor(TIME_UTC / 3600)</c>, <c>N = T + Ti, T: [1..168]</c>)
        /// </summary>
        Interval_3,
        /// <summary>
        /// NotSet is last (value 6). New archive types inserted before it shift its number.
        /// </summary>
        NotSet,
        /// <summary>
        /// Архив первичных данных (GFG)
        /// </summary>
        Primary,
        /// <summary>
        /// Минутный архив
        /// </summary>
        Minute
    }
}
