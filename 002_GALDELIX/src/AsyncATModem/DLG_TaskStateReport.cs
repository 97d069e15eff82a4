/*
 * Signature for handlers that receive a report of task state.
 */
namespace AsyncATModem
{
    internal delegate void DLG_TaskStateReport(object sender, TaskStateReportEventArg e);
}
