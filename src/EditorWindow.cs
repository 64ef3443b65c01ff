using System.Drawing;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The window of File > submit: what the map that would go out holds (its difficulty, objects,
/// length, video and storyboard), for the mapper to check before sending it from the website.
/// </summary>
internal class EditorWindow : BaseForm
{
    internal EditorWindow(BeatmapEditorHost editor, bool hasVideo, bool hasStoryboard)
    {
        Text = "Beatmap submission";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(340, 190);

        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        StringBuilder text = new StringBuilder();
        text.AppendLine(entry.FullTitle);
        text.AppendLine();
        text.AppendLine(string.Format("Objects: {0}", editor.Beatmap.HitObjectCount));
        text.AppendLine(string.Format("Timing points: {0}", AudioEngine.TimingPoints.Count));
        text.AppendLine(string.Format("Length: {0}:{1:00}", AudioEngine.AudioLength / 60000, AudioEngine.AudioLength % 60000 / 1000));
        text.AppendLine(string.Format("Video: {0}", hasVideo ? "yes" : "no"));
        text.AppendLine(string.Format("Storyboard: {0}", hasStoryboard ? "yes" : "no"));

        AddReport(text.ToString());

        // The editor's dialogs block the game while open; this window gives the game back when it
        // closes, whether it was shown modal or not.
        FormClosed += delegate { GameHost.ModalOpen = false; };
    }
}
