using System;

namespace GALDELIX.EmbeddedPrinting
{
    /// <summary>
    /// Kind of a printer report: a text message, a progress value (0..100) or the decoded printer
    /// status.
    /// </summary>
    public enum ReportType
    {
        Message,
        Progress,
        PrinterStatus
    }

    /// <summary>
    /// Report of a printer to its user, called on the printing thread.
    /// </summary>
    public delegate void PrinterReportDLG(object sender, ReportType reportType, int progress, string msg);
}
