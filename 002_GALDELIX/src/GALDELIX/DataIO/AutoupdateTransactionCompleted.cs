/*
 * Signature for handlers told that an auto-update transaction has completed.
 */
namespace GALDELIX.DataIO
{
    internal delegate void AutoupdateTransactionCompleted(object sender, AUTransactionCompletedEventArgs args);
}
