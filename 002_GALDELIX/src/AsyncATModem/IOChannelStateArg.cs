/*
 * Immutable event data for a change of I/O channel state. It carries a timestamp, the channel's
 * description string, and the previous and new IOChannelState. All are set once in the constructor
 * and exposed as readonly fields.
 */
using System;


namespace AsyncATModem
{
    /// <summary>Информация по заданию: обнаружено изменение состояния.</summary>
    internal class IOChannelStateArg : System.EventArgs
    {
        /// <summary>Метка времени.</summary>
        public readonly TimeSpan TsTick;

        /// <summary>Строка текущего подключения.</summary>
        public readonly string MyIOChannelStr;
        
        /// <summary>Предыдущее состояние.</summary>
        public readonly IOChannelState OldState;
        
        /// <summary>Новое состояние.</summary>
        public readonly IOChannelState NewState;

        public IOChannelStateArg(TimeSpan _TsTick, string _MyIOChannelStr, IOChannelState oldState, IOChannelState newState)
        {
            TsTick = _TsTick;
            MyIOChannelStr = _MyIOChannelStr;
            OldState = oldState;
            NewState = newState;
        }
    }
}
