/*
 * Channel states with explicit values 0 to 8, where WaitConnection is 0, the default value.
 */
namespace GALDELIX.DataIO
{
    internal enum IOChannelState
    {
        WaitConnection = 0,
        BeginConnect = 1,
        Connected = 2,
        BeginDisconnect = 3,
        Disconnected = 4,
        BeginReconnect = 5,
        Reconnected = 6,
        IOError = 7,
        Undefined = 8
    }
}
