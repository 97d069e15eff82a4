namespace GALDELIX.DataIO
{
    /// <summary>
    /// Возможные состояния slave - устройства связанного с одним каналом IO
    /// </summary>
    internal enum SlaveDeviceState : int
    {
        /// <summary>
        /// Неопределенное состояние, устройство не инициализировано и не работает, <see cref="SlaveDevice_v3.Device_IO_Channel"/> не ссылается на ресурсы
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// К устройству не подключен (не авторизованы)
        /// </summary>
        NotConnected,

        /// <summary>
        /// С устройством подключение установлено, выполняется операция(программа) обмена с устройством
        /// </summary>
        Ready_AllOK,

        /// <summary>
        /// С устройством подключение установлено, но возникли проблемы с IO
        /// </summary>
        ReadyWithIOWarning,

        /// <summary>
        /// С устройством подключение установлено, но возникли проблемы с проходимостью протокола?
        /// </summary>
        ReadyWithProtoExcep,

        ReadyWithProtoErr
    }
}
