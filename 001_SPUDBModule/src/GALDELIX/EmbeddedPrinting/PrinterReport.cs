namespace GALDELIX.EmbeddedPrinting
{
    /// <summary> Вид сообщения принтера </summary>
    public enum ReportType
    {
        Message,
        Progress,
        PrinterStatus,
    }

    /// <summary> Сообщение принтера о ходе печати: progress - проценты (Progress), msg - текст </summary>
    public delegate void PrinterReportDLG(object sender, ReportType reportType, int progress, string msg);
}
