namespace GALDELIX.DataIO
{
    /// <summary>
    /// Stored as a byte. Undefined = 0 is the value before any transaction result is set.
    /// </summary>
    internal enum TransactionResult : byte {
        Undefined = 0,

        /// <summary>
        /// Channel at this moment is not ready - busy in processing, not connected or damaged
        /// </summary>
        ChannelNotReady,

        /// <summary>
        /// Транзакция произошла без ошибок
        /// </summary>
        Done,

        /// <summary>
        /// Прибор ответил, но произошла ошибка
        /// </summary>
        BadAnswer, 

        /// <summary>
        /// Прибор не ответил
        /// </summary>
        NoAnswer,

        /// <summary>
        /// Произошла ошибка во время работы протокола
        /// </summary>
        ProtocolException,

        /// <summary>
        /// Прибор выдал ошибку протокола
        /// </summary>
        ProtocolError,

        /// <summary>
        /// Ошибка сервера протокола. Данные запроса не могут быть обработаны получателем сообщения
        /// </summary>
        ServerError,
        
        /// <summary>
        /// Истек периода максимального времени работы задачи
        /// </summary>
        TaskLifeTimeout,
        
        /// <summary>
        /// Процесс был отменен
        /// </summary>
        Cancelled
    }
}
