/*
 * Signature for handlers notified when data is sent or received.
 */
namespace GALDELIX.DataIO
{
    internal delegate void DataSendedOrReceivedDLG(object sender, DataSendedOrReceivedEventArgs args);
}
