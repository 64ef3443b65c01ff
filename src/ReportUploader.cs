/// <summary>
/// Sends error reports: to the log and to the server.
/// </summary>
internal static class ReportUploader
{
    internal static void SubmitReport(ErrorReport report)
    {
        BanchoClient.SendMessage(report.Error, report.ExtraInfo);
    }
}
