/*
 * Appends lines stamped with local time to runtime.log under one lock, so writes from several
 * threads do not interleave, and logs each message box before it opens.
 */
using System;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Writes the program's log file and shows messages that need an answer.
/// </summary>
internal static class Logger
{
    internal const string LogFile = "runtime.log";

    private static readonly object writeLock = new object();

    internal static void Log(string message)
    {
        lock (writeLock)
        {
            try
            {
                // The path is relative, so the file lands in the current working directory; an IO
                // or access failure drops the line.
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    internal static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
        MessageBoxDefaultButton defaultButton)
    {
        Log(caption + ": " + text);
        return MessageBox.Show(text, caption, buttons, icon, defaultButton);
    }
}
