/*
 * Signature for handlers told a slave device was added or removed, as toRemove shows.
 */
namespace GALDELIX.DataIO
{
    internal delegate void SlaveDeviceAddedOrRemovedEventDLG(object sender, SlaveDevice_v3 slaveRef, bool toRemove);
}
