using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A small box that asks the editor's user for one number: the angle to rotate the selection by,
/// the factor to scale it by, or how many circles a polygon gets.
/// </summary>
internal class TransformDialog : BaseForm
{
    private readonly NumericUpDown valueInput;

    private TransformDialog(string prompt, decimal value, decimal minimum, decimal maximum, int decimals)
    {
        Text = prompt;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(260, 90);

        Label label = new Label();
        label.Text = prompt;
        label.AutoSize = true;
        label.Location = new Point(12, 12);
        Controls.Add(label);

        valueInput = new NumericUpDown();
        valueInput.DecimalPlaces = decimals;
        valueInput.Increment = decimals > 0 ? 0.1m : 1m;
        valueInput.Minimum = minimum;
        valueInput.Maximum = maximum;
        valueInput.Value = value < minimum ? minimum : value > maximum ? maximum : value;
        valueInput.Location = new Point(12, 32);
        valueInput.Size = new Size(236, 21);
        Controls.Add(valueInput);

        Button okButton = new Button();
        okButton.Text = "OK";
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(92, 60);
        Controls.Add(okButton);
        AcceptButton = okButton;

        Button cancelButton = new Button();
        cancelButton.Text = "Cancel";
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(173, 60);
        Controls.Add(cancelButton);
        CancelButton = cancelButton;
    }

    /// <summary>
    /// Shows the box over the game's window; false when it was cancelled.
    /// </summary>
    internal static bool Ask(string prompt, decimal value, decimal minimum, decimal maximum, int decimals, out decimal result)
    {
        result = value;
        GameHost.ModalOpen = true;
        try
        {
            using (TransformDialog dialog = new TransformDialog(prompt, value, minimum, maximum, decimals))
            {
                if (dialog.ShowDialog(GameHost.MainWindow) != DialogResult.OK)
                    return false;
                result = dialog.valueInput.Value;
                return true;
            }
        }
        finally
        {
            GameHost.ModalOpen = false;
        }
    }
}
