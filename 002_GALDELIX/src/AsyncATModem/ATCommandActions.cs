namespace AsyncATModem
{
    using System;
    /// <summary>
    /// Values are single bits so that one answer can carry several actions at once, for example
    /// ReadValue | WriteValue = 3.
    /// </summary>
    [Flags()]
    internal enum ATCommandActions : uint
    {
        /// <summary>
        /// Устройство отвечает на вопрос
        /// </summary>
        ReadValue = 1,

        /// <summary>
        /// Устройство посылает уведомление, которое содержит значение переменной.
        /// </summary>
        WriteValue = 2,

        /// <summary>
        /// Устройство посылает уведомление, которое содержит список доступных значений переменной, не имеющее вопроса.
        /// </summary>
        ReadAvailables = 4
    }
}
