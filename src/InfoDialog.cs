/*
 * Builds a fixed-size dialog with a text report on the editor's open storyboard: each layer's
 * element count, then its break and sample counts, passed to AddReport as one block.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Design > storyboard information: how many elements each layer of the open difficulty's
/// storyboard holds, and its breaks and samples.
/// </summary>
internal class InfoDialog : BaseForm
{
    internal InfoDialog()
    {
        Text = "Storyboard";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(260, 170);

        StringBuilder text = new StringBuilder();
        // The editor host may not exist, so storyboard is null both without a host and without a
        // loaded storyboard; either way the report is a single line.
        StoryboardController storyboard = BeatmapEditorHost.Instance != null ? BeatmapEditorHost.Instance.Notes : null;
        if (storyboard == null)
        {
            text.AppendLine("No storyboard is loaded.");
        }
        else
        {
            // Each index i is cast to StoryLayer to name its line, so LayerElements is read in
            // that enum's order.
            for (int i = 0; i < storyboard.LayerElements.Length; i++)
                text.AppendLine(string.Format("{0}: {1} element(s){2}", (osu.GameplayElements.Events.StoryLayer)i, storyboard.LayerElements[i].Count, storyboard.LayerHidden[i] ? "" : " (hidden)"));
            text.AppendLine(string.Format("Breaks: {0}", storyboard.BreakPeriods.Count));
            text.AppendLine(string.Format("Samples: {0}", storyboard.Samples.Count));
        }

        AddReport(text.ToString());
    }
}
