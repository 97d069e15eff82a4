/*
 * Task progress: started, then progress reports along the way, then completed.
 */
namespace AsyncATModem {
    enum ModemTaskState { Started, ProgressReport, Completed }
}
