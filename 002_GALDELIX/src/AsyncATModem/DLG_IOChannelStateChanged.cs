/*
 * Signature for handlers told of an I/O channel state change.
 */
namespace AsyncATModem
{
    internal delegate void DLG_IOChannelStateChanged(object sender, IOChannelStateArg e);
}
