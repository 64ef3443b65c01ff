using System;

/// <summary>
/// An error to report, with what was known around it.
/// </summary>
internal class ErrorReport
{
    internal readonly Exception Error;

    internal string ExtraInfo;

    internal ErrorReport(Exception error)
    {
        Error = error;
    }
}
