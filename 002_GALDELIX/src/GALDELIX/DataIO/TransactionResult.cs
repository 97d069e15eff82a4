using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GALDELIX.IOChannels;
using System.Xml.Serialization;
namespace GALDELIX.DataIO
{
    #region CLASS_EventsArgs
    /// <summary>
    /// Outcome of one transaction or auto-update pass; Undefined also means a subgroup did not
    /// fail, so the read goes on.
    /// </summary>
    public enum TransactionResult
    {
        Undefined = 0,
        /// <summary>
        /// Ошибка сервера протокола. Данные запроса не могут быть обработаны получателем сообщения
        /// </summary>
        ServerError,
        NoConnection,
        /// <summary>
        /// Истек периода максимального времени работы задачи
        /// </summary>
        TaskLifeTimeout,
        /// <summary>
        /// Транзакция произошла без ошибок
        /// </summary>
        Done,
        /// <summary>
        /// Channel at this moment is not ready - busy in processing, not connected or damaged
        /// </summary>
        ChannelNotReady,
        /// <summary>
        /// Прибор не ответил
        /// </summary>
        NoAnswer,
        /// <summary>
        /// Произошла ошибка во время работы протокола
        /// </summary>
        ProtocolException,
        /// <summary>
        /// Процесс был отменен
        /// </summary>
        Cancelled,
        /// <summary>
        /// Прибор ответил, но произошла ошибка
        /// </summary>
        BadAnswer,
        /// <summary>
        /// Прибор выдал ошибку протокола
        /// </summary>
        ProtocolError,
        Recieving,
        Processing
    }
    #endregion
}
