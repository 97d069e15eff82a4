using System.ComponentModel;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Undefined = 0 is the default. The real starting state is NotConnected = 1, and the states
    /// after it take 2 to 7 in order.
    /// </summary>
    internal enum ConnectionStateEnum {

        Undefined = 0,

        /// <summary>
        /// По интерфейсу связи не установлено, [cтартовое значение]
        /// </summary>
        [Description("Устройство не подключено")]
        NotConnected = 1,

        /// <summary>
        /// Ожидание начала связи с прибором - выделен task по обмену  [состояние немонитор]
        /// </summary>
        [Description("Ожидание подключения")]
        WaitConnection,

        /// <summary>
        /// Установка соединения (авторизация) с прибором [состояние немонитор]
        /// </summary>
        [Description("Подключение")]
        Connecting,

        /// <summary>
        /// Соединение настроено, дополнительная информация о статусе выполнения программы опроса устройства  имеется в <see cref="SlaveDevice_v3.LastOperProgram_Done_Result"/>
        /// </summary>
        [Description("Устройство подключено")]
        Connected,

        /// <summary>
        /// Возникла ошибка при работе, что-то пошло не так как ожидалось, дополнительная информация в <see cref="SlaveDevice_v3.ErrorDescriptionText"/>
        /// </summary>
        [Description("Ошибка связи")]
        Broken,

        /// <summary>
        /// Идет автоматическое переподключение к устройству
        /// </summary>
        [Description("Идет переподключение")]
        ReConnect,

        /// <summary>
        /// Закрытие связи с прибором, будет выделен задание <see cref="HPTask_Disconnect{TDeviceRef}"/> на отключение.  [состояние немонитор]
        /// </summary>
        [Description("Отключение")]
        Disconnecting
    }
}
