namespace GALDELIX.DataIO
{
    /// <summary>
    /// Интерфейс для устройств в которых поддерживается пересылка произвольных данных Modbus TCP (бинарный протокол), например блок управления телеметрией СИМ30
    /// </summary>
    internal interface IModbusTCPSupport
    {
        /// <summary>
        /// Запустить задачу обмена, отправки данных peer-TCP-MbinarySlave 
        /// </summary>
        /// <param name="caller">Получатель, через этот интерфейс устройством сообщается об ошибках и о завершении транзакции обмена</param>
        /// <param name="tcpData">Данные протокола IP-TCP</param>
        /// <param name="tcpDataSize">Длина данных протокола IP-TCP</param>
        HighPriorityTask GetModbusTcpTransactionTask(object caller, TransactionDoneEventDLG _Callback_TransactionDone,
            byte[] tcpData, int tcpDataSize);
    }
}
