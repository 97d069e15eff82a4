namespace GALDELIX.DataIO
{
    /// <summary>
    /// Stored as a byte. 0x07 and 0x09 are not named, so those codes cast to unnamed values.
    /// </summary>
    internal enum ModBusError : byte {
        /// <summary>
        /// None = 0 means no exception code was received.
        /// </summary>
        None = 0,
        /// <summary>
        /// Несуществующая функция.
        /// Код функции, содержащийся в запросе, не определен для сервера (или подчиненного).
        /// </summary>
        IllegalFunction = 0x01,
        /// <summary>
        /// Несуществующий адрес данных.
        /// Адрес данных, полученный в запросе, не доступен для сервера (или подчиненного).
        /// </summary>
        IllegalDataAddress = 0x02, 
        /// <summary>
        /// Неверное значение в поле данных.
        /// Значение, содержащееся в поле данных запроса, является недопустимым для сервера (или подчиненного).
        /// </summary>
        IllegalDataValue = 0x03, 
        /// <summary>
        /// Ошибка ведомого.
        /// Невосстановимая ошибка имела место, пока сервер (или подчиненный) пытался выполнить запрошенное действие.
        /// </summary>
        SlaveDeviceFailure = 0x04, 
        /// <summary>
        /// Подтверждение.
        /// Сервер (или подчиненный) принял запрос и обрабатывает его, но это требует много времени.
        /// Для предотвращения ошибок в клиенте (или хозяине) только подтвердили прием запроса.
        /// </summary>
        Acknowledge = 0x05, 
        /// <summary>
        /// Подчиненное устройство занято
        /// </summary>
        SlaveDeviceBusy = 0x06, 
        /// <summary>
        /// Ошибка четности памяти
        /// </summary>
        MemoryParityError = 0x08, 

        /// <summary>
        /// Gateway path unavailable
        /// </summary>
        GatewayPathUnavailable = 0x0A, 
        /// <summary>
        /// Gateway target device failed to respond
        /// </summary>
        GatewayTargetDeviceFailedToRespond = 0x0b, 
        /// <summary>
        /// Undefined = 0xff is the largest byte and stays apart from any code below it.
        /// </summary>
        Undefined = 0xff
    }
}
