/*
 * Signature for handlers that receive a report of modem state.
 */
namespace AsyncATModem
{
    internal delegate void DLG_ModemStateReport(object sender, ModemStateReportEventArg e);
}
