using System.ComponentModel;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Типы каналов связи между приложением и устройством
    /// </summary>
    [System.Serializable]
    internal enum IOChannelType : byte 
    {
        /// <summary>
        /// The type is serializable and stored as a byte, so inserting or reordering members
        /// changes how saved settings are read back.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Интерфейс RS232 (прямой или через модем):
        /// </summary>
        /// <remarks>
        /// точка с устройством.
        /// Для работы без программного потока: установить перемычку между 2 и 3 контактом в коннекторе подключения
        /// </remarks>
        [Description("Интерфейс RS232")]
        SerialPort_RS232,

        /// <summary>
        /// Интерфейс RS422/RS485:
        /// </summary>
        /// <remarks>
        /// многоточка с устройствами
        /// </remarks>
        [Description("Интерфейс RS422/RS485")]
        SerialPort_RS422,

        /// <summary>
        /// АТ-модем (RS232)
        /// </summary>
        [Description("АТ-модем (RS232)")]
        Serial_ATModem_CSD,//GSM / CSDmodem over RS232 (COM port),

        /// <summary>
        /// АТ-модем (TCP/IP)
        /// </summary>
        [Description("АТ-модем (TCP/IP)")]
        IP_ATModem_CSD,


        /// <summary>
        /// Интернет
        /// </summary>
        [Description("Интернет")]
        Internet,//Internet (IP ATModem) over Socket Connection. Протокол MODBUS UDP

        /// <summary>
        /// Локальная сеть
        /// </summary>
        [Description("Локальная сеть")]
        LAN,//LAN (Socket IP - universal IO channel )

        // Names the device classes give their own interfaces in GetRemoteConnectionInfo (shown only).
        [Description("Интерфейс RS422/RS485")]
        RS422,
        [Description("Виртуальный COM-порт USB")] USB_ACM,
        [Description("Порт прибора-ретранслятора")] COM_ToSlave_PhysicalPort,
        [Description("Канал прибора-ретранслятора")] COM_ToSlave_FullClone,
        Se232 = SerialPort_RS232, Se422 = SerialPort_RS422, SerialPort = SerialPort_RS232, ComPort = SerialPort_RS232,
    }
}
