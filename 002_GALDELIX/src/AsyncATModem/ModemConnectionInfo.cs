using System;
using System.Linq;
using System.IO.Ports;

namespace AsyncATModem
{
    /// <summary>Параметры интерфейса соединения с модемом.</summary>
    internal class ModemConnectionInfo
    {
        /// <summary>Пауза перед новой попыткой соединения.</summary>
        public readonly int         ReconnectPause_MS = 5000;

        /// <summary>Имя порта (по similinux это /dev/ttyUSBx, а для windows нужно будет конвертировать это в "x-й COM-порт").</summary>
        public string               SerialPortName;

        /// <summary>Скорость обмена.</summary>
        public int                  BaudRate = 115200;
        
        /// <summary>Паритет.</summary>
        public Parity               Parity;
        
        /// <summary>Кол-во стоп-бит.</summary> 
        public StopBits             StopBits = System.IO.Ports.StopBits.One;
        
        /// <summary>Режим квитирования.</summary>
        public Handshake            Handshake = System.IO.Ports.Handshake.RequestToSend;

        /// <summary>Метод упаковывает информацию о соединении для переноса в строку.</summary>
        /// <returns>Строка</returns>
        public string PackToString()
        {
            // The NUL separator cannot occur in these values, so Split in UnpackFromString
            // restores exactly five parts.
            char stopper = '\0';
            return string.Join(stopper + "", new string[] { SerialPortName, BaudRate.ToString(), Parity.ToString(), StopBits.ToString(), Handshake.ToString() });
        }

        /// <summary>Метод распаковывает ранее упакованную информацию о соединении (используется для переноса параметров с предыдущей сессии).</summary>
        /// <param name="connStr">Строка с параметрами (может быть пустой или null).</param>
        /// <returns>Если строка не указана или повреждена, то будет возвращено значение null.</returns>
        public static ModemConnectionInfo UnpackFromString(string connStr)
        {
            ModemConnectionInfo locRes = null;
            string[] connStrPart = (connStr == null) ? null : connStr.Split(new char[] { '\0' });
            // Extra parts past the fifth are ignored; fewer than five gives null.
            if (connStrPart != null && connStrPart.Length >= 5)
            {
                int baudRate = 115200;
                Parity parity;
                StopBits stopBits;
                Handshake handshake;

                int invParamCount = 0;
                // Any one invalid field rejects the whole string, so no partially filled settings
                // are returned.
                if (!int.TryParse(connStrPart[1], out baudRate)) { invParamCount++; }
                // Enum.TryParse accepts numeric text too, so an out-of-range number still passes.
                if (!Enum.TryParse(connStrPart[2], out parity)) { invParamCount++; }
                if (!Enum.TryParse(connStrPart[3], out stopBits)) { invParamCount++; }
                if (!Enum.TryParse(connStrPart[4], out handshake)) { invParamCount++; }

                if (invParamCount == 0)
                {
                    locRes = new ModemConnectionInfo();
                    locRes.SerialPortName = connStrPart[0];
                    locRes.BaudRate = baudRate;
                    locRes.Parity = parity;
                    locRes.StopBits = stopBits;
                    locRes.Handshake = handshake;
                }
            }
            return locRes;
        }
    }
}
