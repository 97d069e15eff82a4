namespace GALDELIX.DataIO
{
    /// <summary>
    /// Типы отображаемой информации на элементе управления (DataGridView) для отображения данных обмена
    /// </summary>
    internal enum IODataViewType : int
    {
        /// <summary>
        /// Информация о прошедшем обмене
        /// </summary>
        SendedData,

        /// <summary>
        /// Информация о принятых байтах
        /// </summary>
        ReceivedData,

        /// <summary>
        /// Информация об ожидании запроса
        /// </summary>
        WaitAnswer,

        /// <summary>
        /// Информация о прошедшем сообщении
        /// </summary>
        Message,

        /// <summary>
        /// Информация о ходе выполнения программного блока
        /// </summary>
        ReportProgress
    }
}
