/*
 * Builds a small fixed tool window with read-only text and a Copy button, then places it against
 * an edge or corner of the game window's client area. Copy puts the text on the clipboard and
 * closes the window; if the clipboard call throws, an error notification appears and the window
 * stays open. ShowAt reads the window's Width and Height, which the constructor sets through
 * ClientSize.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A small window with a piece of text from the editor (the song position it was opened at) that
/// the user can copy to the clipboard, for example to paste it into a modding post.
/// </summary>
internal class ClipboardHelper : BaseForm
{
    private readonly TextBox textBox;

    internal ClipboardHelper(string text)
    {
        Text = "Copy";
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        ClientSize = new Size(220, 58);

        textBox = new TextBox();
        textBox.ReadOnly = true;
        textBox.Text = text;
        textBox.Location = new Point(8, 8);
        textBox.Size = new Size(204, 21);
        Controls.Add(textBox);

        Button copyButton = new Button();
        copyButton.Text = "Copy";
        copyButton.Location = new Point(137, 30);
        copyButton.Click += delegate
        {
            try
            {
                Clipboard.SetText(textBox.Text);
                // Close runs only after SetText succeeds, so a failure leaves the window open for
                // another try.
                Close();
            }
            catch (System.Exception)
            {
                NotificationManager.ShowErrorNotification("The clipboard cannot be used now.");
            }
        };
        Controls.Add(copyButton);
        // Pressing Enter in the window triggers the copy.
        AcceptButton = copyButton;
    }

    /// <summary>
    /// Shows the window beside the given corner of the game's window.
    /// </summary>
    internal void ShowAt(global::Anchor corner)
    {
        Form main = GameHost.MainWindow;
        Rectangle area = main.RectangleToScreen(main.ClientRectangle);
        int x;
        int y;
        // Left anchors line up the left edges and right anchors the right edges; any other anchor
        // centres the window, e.g. area left 0, width 800, window width 220 gives x = 290.
        switch (corner)
        {
            case global::Anchor.TopLeft:
            case global::Anchor.CentreLeft:
            case global::Anchor.BottomLeft:
                x = area.Left;
                break;
            case global::Anchor.TopRight:
            case global::Anchor.CentreRight:
            case global::Anchor.BottomRight:
                x = area.Right - Width;
                break;
            default:
                x = area.Left + (area.Width - Width) / 2;
                break;
        }
        // Same rule vertically: top anchors meet the area's top, bottom anchors its bottom, and
        // the rest are centred.
        switch (corner)
        {
            case global::Anchor.TopLeft:
            case global::Anchor.TopCentre:
            case global::Anchor.TopRight:
                y = area.Top;
                break;
            case global::Anchor.BottomLeft:
            case global::Anchor.BottomCentre:
            case global::Anchor.BottomRight:
                y = area.Bottom - Height;
                break;
            default:
                y = area.Top + (area.Height - Height) / 2;
                break;
        }
        Location = new Point(x, y);
        Show(main);
        // Selecting and focusing the text lets Ctrl+C copy it without the button.
        textBox.SelectAll();
        textBox.Focus();
    }
}
