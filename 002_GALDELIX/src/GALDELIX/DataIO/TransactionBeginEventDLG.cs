/*
 * Signature for handlers told that a transaction has begun.
 */
namespace GALDELIX.DataIO
{
    internal delegate void TransactionBeginEventDLG(object sender, TransactionBeginEventArgs args);
}
