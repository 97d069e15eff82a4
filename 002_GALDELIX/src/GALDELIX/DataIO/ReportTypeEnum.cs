using System;
using System.ComponentModel;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Тип отчета, который можно создавать для устройства
    /// </summary>
    [Flags()]
    internal enum ReportTypeEnum : uint 
    {
        /// <summary>
        /// Тип отчета не задан
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// Отчет по часовым архивам
        /// </summary>
        DataArchive_Hours = 0x00000001,

        /// <summary>
        /// Отчет по суточным архивам
        /// </summary>
        DataArchive_Days = 0x00000002,

        /// <summary>
        /// Отчет по месячным архивам
        /// </summary>
        DataArchive_Months = 0x00000004,

        /// <summary>
        /// Отчет на основе интервального архива
        /// </summary>
        DataArchive_Intervals = 0x00000080,


        /// <summary>
        /// Отчет на основе архива событий
        /// </summary>
        [Description("Журнал событий")]
        Archive_Events = 0x01000000,

        /// <summary>
        /// Отчет на основе архива аварий
        /// </summary>
        [Description("Аварийный архив")]
        Archive_Alarms = 0x02000000,

        /// <summary>
        /// Отчет на основе архива изменения настроек
        /// </summary>
        [Description("Журнал изменений")]
        Archive_Changes = 0x04000000,

        /// <summary>
        /// Отчет на основе системного архива
        /// </summary>
        [Description("Системный журнал")]
        SystemLog = 0x08000000,

        /// <summary>
        /// Отчет на основе всех настроек
        /// </summary>
        [Description("Все настройки")]
        Settings = 0x10000000,

        /// <summary>
        /// Отчет на основе метрологических настроек
        /// </summary>
        [Description("Метрологические настройки")]
        MetrologicSettings = 0x20000000,
    }
}
