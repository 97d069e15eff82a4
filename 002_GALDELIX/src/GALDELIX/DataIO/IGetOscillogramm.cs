namespace GALDELIX.DataIO
{
    /// <summary>
    /// Групповой интерфейс для загрузки осциллограмм для различных приборов которые поддерживают осциллограмму с различными свойствами
    /// </summary>
    internal interface IGetOscillogramm
    {
        /// <summary>
        /// ID осуществленной транзакции
        /// </summary>
        /// <param name="cascadeIndex">Номер каскада</param>
        /// <param name="triggerIndex">Номер тригера</param>
        /// <param name="channelsFlags">Флаги выбранных каналов для загрузки осциллограмм</param>
        ulong BeginReadOscillogramms(int cascadeIndex, int triggerIndex, uint channelsFlags, object userData);

        /// <summary>
        /// Максимальное количество каналов осциллограмм на один раз
        /// </summary>
        /// <value>Значение больше чем единица требует синхронизации запуска считывания осциллограмм, иначе пакет памяти будет перезаписан</value>
        int MaxChannelsPerOscillogramm { get; }

        /// <summary>
        /// Каскады для работы с осциллограммами
        /// </summary>
        string[] Cascades { get; }

        /// <summary>
        /// Получить каналы для формирования осциллограмм
        /// </summary>
        /// <param name="cascadeName">Имя каскада взятого из <see cref="P:Cascades"/></param>
        /// <returns>Массив каналов для указанного каскада</returns>
        string[] GetChannels(string cascadeName);

        /// <summary>
        /// Получить тригеры по имени
        /// </summary>
        /// <param name="cascadeName">Имя каскада взятого из <see cref="P:Cascades"/></param>
        string[] GetTriggers(string cascadeName, out string triggersTitle);
    };
}
