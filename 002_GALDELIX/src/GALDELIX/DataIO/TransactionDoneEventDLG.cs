/*
 * Signature for handlers told that a transaction has completed.
 */
namespace GALDELIX.DataIO
{
    internal delegate void TransactionDoneEventDLG(object sender, TransactionCompletedEventArgs args);
}
