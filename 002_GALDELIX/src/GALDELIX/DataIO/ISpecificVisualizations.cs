/*
 * Disposable provider of a custom control built for the channel state and fed auto-update results.
 */
using System;
using System.Windows.Forms;

namespace GALDELIX.DataIO
{
    internal interface ISpecificVisualizations : IDisposable
    {
        UserControl CreateAndGetCustomControl(IOChannelState curIOState);
        void CustomControl_LoadResultOfDoneAUTransaction(AUTransactionCompletedEventArgs trDoneData);
    }
}
