using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Интерфейс устройства в котором есть возможность работы с архивами и формирования отчетов
    /// </summary>
    internal interface IHasArchivesAndReports
    {
        /// <summary>
        /// Массив архивов,  которые использует устройство для чтения данных
        /// </summary>
        KeyValuePair<ArchiveTypeEnum, string>[] SupportedArchives { get; }
        /// <summary>
        /// Массив с названием и ссылкой на переменную числовое значения канала архива в котором хранятся данные в архиве
        /// </summary>
        KeyValuePair<uint, string>[] AvailableChannels { get; }

        /// <summary>
        /// Запуск загрузки архива (1'ая запись в запрашиваемой БД)
        /// </summary>
        ulong BeginReadFirstArchiveRecord(ArchiveTypeEnum archType, uint channelNum, DateTime archRecDT, 
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag);

        /// <summary>
        /// Запуск загрузки архива (1'ая запись в ОП-30)
        /// </summary>
        ulong BeginReadFirstIntervalArchiveRecord(uint channelNum, uint recNumber, 
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag);

        /// <summary>
        /// Запуск загрузки архива (Следующая запись)
        /// </summary>
        ulong BeginReadNextArchiveRecord(DateTime archRecDT, uint? recNumber, object tag);

        /// <summary>
        /// Может ли это устройство формировать отчет?
        /// </summary>
        bool HasReports { get; }

        /// <summary>
        /// Creates a new report form on each call, and the caller owns it.
        /// </summary>
        Form CreateAndGetReportsMakerForm();

        /// <summary>
        /// Интерфейс устройства с поддержкой отчетов, возвращает имеющиеся у него каналы для указанного "Типа отчета"
        /// </summary>
        /// <returns>Список доступных каналов</returns>
        KeyValuePair<uint, string>[] GetAvailableChannelsForReport(ReportTypeEnum reportType);

        /// <summary>
        /// Получить обобщенный список переменных для указанного архива (уже спроектированных в методе BeginReadFirstArchiveRecord, 
        /// или другом методе начала чтения архива для конкретного устройства.
        /// Возвращает новый УЖЕ инициализированный список с данными для указанного источника данных.
        /// </summary>
        /// <param name="archiveType">Тип архива в котором производится поиск соответствующих переменных</param>
        /// <param name="recordContainer">Ссылка на объект в котором собирается информация для архива</param>
        /// <returns>Доступные архивные переменные</returns>
        IList<ASlaveVariable> GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer);

        /// <summary>
        /// Получить контрактный час (для архивов по контрактным часам)
        /// </summary>
        SlaveVar_Integer GetContractHourVariable();

        /// <summary>
        /// Получить задачу чтения архива
        /// </summary>
        HPTask_ReadSingleArchRecord_UniReport GetTaskForReadSingleArchRecord(HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask, ArchiveTypeEnum _ArchRecordType,
            uint channelNum, DateTime _RequestedRecordDateTime, 
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag);
    }
}
