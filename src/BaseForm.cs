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
}
