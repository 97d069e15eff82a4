/*
 * Immutable event payload for one sent or received data block: a millisecond tick, a view type, a
 * byte count, the data as text and a message. Each null string stays null, and any other string is
 * copied.
 */
using System;

namespace GALDELIX.DataIO
{
    [Serializable]
    class DataSendedOrReceivedEventArgs : EventArgs
    {
        public readonly Int64 Tick_MS;
        public readonly IODataViewType MsgType;
        public readonly int DataSize;
        public readonly string DataStr;
        public readonly string Msg;

        public DataSendedOrReceivedEventArgs(Int64 _Tick_MS, IODataViewType _MsgType, int _dataSize, string _dataStr, string _msg)
        {
            Tick_MS = _Tick_MS;
            MsgType = _MsgType;
            DataSize = _dataSize;
            DataStr = (_dataStr == null) ? null : string.Copy(_dataStr);
            Msg = (_msg == null) ? null : string.Copy(_msg);
        }

    }
}
