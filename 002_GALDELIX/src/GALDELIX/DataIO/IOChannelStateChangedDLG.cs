/*
 * Signature for handlers told that an I/O channel's state changed.
 */
namespace GALDELIX.DataIO
{
    internal delegate void IOChannelStateChangedDLG(object sender, IOChannelStateChangedEventArgs args);
}
