using System;

namespace AsyncATModem
{
    /// <summary>Информация по заданию: обнаружено изменение состояния.</summary>
    internal class ModemStateReportEventArg : EventArgs
    {
        /// <summary>Метка времени.</summary>
        public readonly TimeSpan TsTick;

        /// <summary>Идентификатор задания.</summary>
        public readonly ulong TaskId;

        /// <summary>ВНИМАНИЕ! Это прямая внутренняя ссылка на класс, которую ЗАПРЕЩЕНО использовать в других потоках.</summary>
        public readonly ATModem_Generic ATModemRef;

        /// <summary>Состояние сим-карты</summary>
        public readonly SimCardStatusEnum SimCardStatus;

        /// <summary>Статус регистрации моб. устройства GSM в сети.</summary>
        public readonly NetStatusEnum NetStatus = NetStatusEnum.Undefined;

        /// <summary>Битовая ошибка.</summary>
        public readonly string BER;

        /// <summary>"Sinad" числом, вычисленный по RSSI значению.</summary>
        public readonly int SINAD;

        /// <summary>Расширенная информация по сотам, если заказывали.</summary>
        public readonly GsmCellInfo[] AdvancedCellsInfo;

        public ModemStateReportEventArg(TimeSpan _TsTick, ulong _TaskId, ATModem_Generic _ATModemRef,
            SimCardStatusEnum _SimCardStatus, NetStatusEnum _NetStatus, string _BER, int _SINAD, GsmCellInfo[] _advCellsInfo)
        {
            // Every status field is given here, unlike the short constructor.
            TsTick = _TsTick;
            TaskId = _TaskId;
            ATModemRef = _ATModemRef;
            SimCardStatus = _SimCardStatus;
            NetStatus = _NetStatus;
            BER = _BER;
            SINAD = _SINAD;
            AdvancedCellsInfo = _advCellsInfo;
        }

        /// <summary>
        /// Leaves SIM status at its default, NetStatus Undefined, BER and cell info null and SINAD
        /// 0; receivers must treat these as not read.
        /// </summary>
        public ModemStateReportEventArg(TimeSpan _TsTick, ulong _TaskId, ATModem_Generic _ATModemRef)
        {
            TsTick = _TsTick;
            TaskId = _TaskId;
            // The modem reference is shared, not copied; other threads must read it only through
            // its locked getters.
            ATModemRef = _ATModemRef;
        }
    }
}
