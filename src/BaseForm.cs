using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The base of the game's Windows Forms dialogs.
/// </summary>
public class BaseForm : Form
{
    /// <summary>
    /// Stops a control from redrawing while many of its items change; EndControlUpdate resumes it.
    /// </summary>
    internal static void BeginControlUpdate(Control control)
    {
        ListView listView = control as ListView;
        if (listView != null)
            listView.BeginUpdate();
        control.SuspendLayout();
    }

    internal static void EndControlUpdate(Control control)
    {
        control.ResumeLayout();
        ListView listView = control as ListView;
        if (listView != null)
            listView.EndUpdate();
        control.Invalidate(true);
    }

    /// <summary>
    /// Lays out a read-only report: the text above a Close button at the bottom right, which Enter
    /// and Escape press too.
    /// </summary>
    protected void AddReport(string text)
    {
        Label label = new Label();
        label.Text = text;
        label.Location = new Point(12, 12);
        label.Size = new Size(ClientSize.Width - 24, ClientSize.Height - 56);
        Controls.Add(label);

        Button closeButton = new Button();
        closeButton.Text = "Close";
        closeButton.DialogResult = DialogResult.OK;
        closeButton.Location = new Point(ClientSize.Width - 87, ClientSize.Height - 34);
        closeButton.Click += delegate { Close(); };
        Controls.Add(closeButton);
        AcceptButton = closeButton;
        CancelButton = closeButton;
    }
}
