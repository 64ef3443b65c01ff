using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Tells the user that the game has failed. The message, and for an exception its full text, is
/// also written to the log when writeToLog is set.
/// </summary>
internal class ErrorDialog : Form
{
    internal ErrorDialog(Exception error, bool writeToLog)
        : this(error == null ? "Unknown error" : error.ToString(), writeToLog)
    {
    }

    internal ErrorDialog(string message, bool writeToLog)
    {
        if (writeToLog)
            Logger.Log(message);

        Text = "Error";
        ClientSize = new Size(480, 240);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;

        Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        TextBox details = new TextBox
        {
            Text = message,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Dock = DockStyle.Fill
        };
        Controls.Add(details);
        Controls.Add(ok);
        AcceptButton = ok;
    }
}
