/*
 * Signature for handlers notified when data is sent or received.
 */
namespace AsyncATModem
{
    internal delegate void DLG_DataSendedOrReceived(object sender, DataSendedOrReceivedEventArg e);
}
