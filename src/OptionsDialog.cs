using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using osu_common.Helpers;

/// <summary>
/// The editor's song setup: the map's names and its difficulty settings. OK writes them into the
/// difficulty (they are saved with it). For a new difficulty the current one is saved under the
/// new difficulty name as another file of the same folder, which the editor then goes on with.
/// </summary>
internal class OptionsDialog : BaseForm
{
    /// <summary>
    /// Set once; it decides the title, whether the difficulty name starts empty, and whether OK
    /// writes a new file.
    /// </summary>
    private readonly bool newDifficulty;

    private readonly TextBox artistBox = new TextBox();
    private readonly TextBox titleBox = new TextBox();
    private readonly TextBox creatorBox = new TextBox();
    private readonly TextBox versionBox = new TextBox();
    private readonly TextBox sourceBox = new TextBox();
    private readonly TextBox tagsBox = new TextBox();
    private readonly NumericUpDown drainInput = new NumericUpDown();
    private readonly NumericUpDown circleSizeInput = new NumericUpDown();
    private readonly NumericUpDown overallInput = new NumericUpDown();
    private readonly NumericUpDown sliderMultiplierInput = new NumericUpDown();
    private readonly NumericUpDown tickRateInput = new NumericUpDown();

    /// <summary>
    /// The y of the next row. Each AddRow moves it down by 28 pixels, and the buttons sit 10 pixels
    /// below the last row.
    /// </summary>
    private int nextRow;

    /// <summary>
    /// canCancel is false when the editor opens the setup itself because the map is not usable yet
    /// (it could not be read, or has no audio): it must be filled in and confirmed.
    /// </summary>
    internal OptionsDialog(bool newDifficulty, bool canCancel)
    {
        this.newDifficulty = newDifficulty;
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;

        Text = newDifficulty ? "New difficulty" : "Song setup";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(320, 370);

        AddRow("Artist", artistBox, entry.Artist);
        AddRow("Title", titleBox, entry.Title);
        AddRow("Creator", creatorBox, entry.Creator);
        // A new difficulty starts with no name, so the user must type one; OK rejects it while it
        // still equals the current one.
        AddRow("Difficulty", versionBox, newDifficulty ? string.Empty : entry.Version);
        AddRow("Source", sourceBox, entry.Source);
        AddRow("Tags", tagsBox, entry.Tags);
        AddNumber("HP drain", drainInput, entry.HpDrainRate, 0, 10, 0);
        AddNumber("Circle size", circleSizeInput, entry.CircleSize, 2, 7, 0);
        AddNumber("Overall difficulty", overallInput, entry.OverallDifficulty, 0, 10, 0);
        AddNumber("Slider velocity", sliderMultiplierInput, (decimal)entry.SliderMultiplier, 0.4m, 3.6m, 2);
        // With the 11 rows above, nextRow reaches 308, which puts the buttons at y 318, inside the
        // 370-pixel-high client area.
        AddNumber("Slider tick rate", tickRateInput, (decimal)entry.SliderTickRate, 0.5m, 8, 1);

        Button okButton = new Button();
        okButton.Text = "OK";
        okButton.Location = new Point(152, nextRow + 10);
        okButton.Click += OnOkClick;
        Controls.Add(okButton);
        AcceptButton = okButton;

        Button cancelButton = new Button();
        cancelButton.Text = "Cancel";
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(233, nextRow + 10);
        // When cancel is not allowed, the dialog also drops its control box and has no
        // CancelButton. Neither the close box nor Escape can dismiss it, which leaves OK as the
        // only way out.
        cancelButton.Enabled = canCancel;
        Controls.Add(cancelButton);
        if (canCancel)
            CancelButton = cancelButton;
        else
            ControlBox = false;
    }

    private void AddRow(string caption, Control control, string value)
    {
        Label label = new Label();
        label.Text = caption;
        // The label sits 3 pixels below its control's top so its text lines up with the text in
        // the box.
        label.Location = new Point(12, nextRow + 15);
        label.Size = new Size(110, 18);
        Controls.Add(label);
        control.Text = value;
        control.Location = new Point(128, nextRow + 12);
        control.Size = new Size(180, 21);
        Controls.Add(control);
        nextRow += 28;
    }

    private void AddNumber(string caption, NumericUpDown input, decimal value, decimal minimum, decimal maximum, int decimals)
    {
        input.DecimalPlaces = decimals;
        // The step follows the decimals: 0 gives 1, 1 gives 0.5 and 2 gives 0.1. Slider velocity
        // therefore steps by 0.1 while showing two decimals.
        input.Increment = decimals == 0 ? 1 : decimals == 1 ? 0.5m : 0.1m;
        input.Minimum = minimum;
        input.Maximum = maximum;
        // Minimum and Maximum are set first and the value is clamped, because NumericUpDown.Value
        // throws ArgumentOutOfRangeException outside that range. A stored circle size of 9
        // therefore shows as 7.
        input.Value = Math.Max(minimum, Math.Min(maximum, value));
        // The text uses the current culture because the control parses its text that way.
        AddRow(caption, input, input.Value.ToString(CultureInfo.CurrentCulture));
    }

    private void OnOkClick(object sender, EventArgs e)
    {
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        string version = versionBox.Text.Trim();
        // All checks come before any write, so a rejected OK leaves the entry and the file
        // untouched.
        if (artistBox.Text.Trim().Length == 0 || titleBox.Text.Trim().Length == 0 || version.Length == 0)
        {
            MessageBox.Show(this, "Artist, title and difficulty name are needed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }
        if (newDifficulty && version == entry.Version)
        {
            MessageBox.Show(this, "The new difficulty needs a name of its own.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }

        entry.Artist = artistBox.Text.Trim();
        entry.Title = titleBox.Text.Trim();
        entry.Creator = creatorBox.Text.Trim();
        entry.Version = version;
        entry.Source = sourceBox.Text.Trim();
        entry.Tags = tagsBox.Text.Trim();
        // The casts to byte drop nothing, because these three inputs have no decimals and a range
        // of 0 to 10.
        entry.HpDrainRate = (byte)drainInput.Value;
        entry.CircleSize = (byte)circleSizeInput.Value;
        entry.OverallDifficulty = (byte)overallInput.Value;
        entry.SliderMultiplier = (double)sliderMultiplierInput.Value;
        entry.SliderTickRate = (double)tickRateInput.Value;

        BeatmapEditorHost editor = BeatmapEditorHost.Instance;
        if (editor != null && editor.Beatmap != null)
        {
            BeatmapData beatmap = editor.Beatmap;
            beatmap.SetFileValue("Metadata", "Artist", entry.Artist);
            beatmap.SetFileValue("Metadata", "Title", entry.Title);
            beatmap.SetFileValue("Metadata", "Creator", entry.Creator);
            beatmap.SetFileValue("Metadata", "Version", entry.Version);
            beatmap.SetFileValue("Metadata", "Source", entry.Source);
            beatmap.SetFileValue("Metadata", "Tags", entry.Tags);
            // Numbers are written with the invariant culture, so the file always gets a point as
            // the separator: 1.4, never 1,4.
            beatmap.SetFileValue("Difficulty", "HPDrainRate", entry.HpDrainRate.ToString(CultureInfo.InvariantCulture));
            beatmap.SetFileValue("Difficulty", "CircleSize", entry.CircleSize.ToString(CultureInfo.InvariantCulture));
            beatmap.SetFileValue("Difficulty", "OverallDifficulty", entry.OverallDifficulty.ToString(CultureInfo.InvariantCulture));
            beatmap.SetFileValue("Difficulty", "SliderMultiplier", entry.SliderMultiplier.ToString(CultureInfo.InvariantCulture));
            beatmap.SetFileValue("Difficulty", "SliderTickRate", entry.SliderTickRate.ToString(CultureInfo.InvariantCulture));
            editor.Modified = true;

            if (newDifficulty)
            {
                // The name follows "Artist - Title (Creator) [Version].osu" after the characters
                // Windows forbids in file names are stripped. Two versions that strip to the same
                // name collide here.
                entry.FileName = GeneralHelper.WindowsFilenameStrip(string.Format("{0} - {1} ({2}) [{3}].osu", entry.Artist, entry.Title, entry.Creator, entry.Version));
                // An existing file is never overwritten. The check runs after FileName has been
                // set to the new name.
                if (File.Exists(entry.FullFilePath) || !beatmap.Save(true))
                {
                    MessageBox.Show(this, "The new difficulty could not be written.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // Cleared only after the save succeeded, so a failed save leaves the changes
                // marked as unsaved.
                editor.Modified = false;
            }
        }
        DialogResult = DialogResult.OK;
        Close();
    }
}
