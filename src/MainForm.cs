using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The splash window shown on its own thread while the game loads; BanchoClient.CloseSplash
/// closes it.
/// </summary>
internal class MainForm : Form
{
    internal static MainForm Instance;

    /// <summary>
    /// Set once the window is on screen.
    /// </summary>
    internal static readonly ManualResetEvent Opened = new ManualResetEvent(false);

    internal MainForm()
    {
        Instance = this;
        Text = Launcher.ExecutableName;
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(400, 200);
        BackColor = Color.Black;
        ShowInTaskbar = false;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        Opened.Set();
    }

    /// <summary>
    /// Safe to call from any thread, and before or after the window has opened.
    /// </summary>
    internal void CloseFromAnyThread()
    {
        if (IsDisposed)
            return;
        if (!IsHandleCreated)
        {
            HandleCreated += delegate { BeginInvoke(new MethodInvoker(Close)); };
            return;
        }
        BeginInvoke(new MethodInvoker(Close));
    }
}
