/*
 * Immutable event payload for an I/O channel state change: a millisecond tick, the new state, the
 * channel type and an optional message, which stays null when none is given.
 */
using System;

namespace GALDELIX.DataIO
{
    [Serializable]
    class IOChannelStateChangedEventArgs : EventArgs
    {
        public readonly Int64 Tick_MS;
        public readonly IOChannelState IOChannelState;
        public readonly string Msg;
        public readonly IOChannelType IOChannelType;

        public IOChannelStateChangedEventArgs(Int64 _Tick_MS, IOChannelState _IOChannelState, string _msg, IOChannelType _IOChannelType)
        {
            Tick_MS = _Tick_MS;
            IOChannelState = _IOChannelState;
            Msg = (_msg == null) ? null : string.Copy(_msg);
            IOChannelType = _IOChannelType;
        }
    }
}
