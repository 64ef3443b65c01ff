using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// The editor's design mode: the storyboard's elements of the shown layers, one of them selected
/// with the arrow keys. The timeline marks where each element starts; the selected one is white
/// and its file is named in the corner.
/// </summary>
internal class HistoryManager : ScreenBase
{
    /// <summary>
    /// The selected element's place in the storyboard's VisibleElements; -1 for none.
    /// </summary>
    internal int SelectedIndex = -1;

    internal StoryboardObject SelectedElement;

    private TextSprite selectionLabel;

    internal HistoryManager(BeatmapEditorHost host) : base(host)
    {
    }

    protected override void PrepareContent()
    {
        selectionLabel = new TextSprite("", 12f, new Vector2(5f, 70f), 1f, true, Color.White);
        selectionLabel.Tag = EditorMode.Design;
        Canvas.AddSprite(selectionLabel);
    }

    internal override void LoadContent()
    {
        selectionLabel.Text = SelectedElement != null ? SelectedElement.FilePath : string.Empty;
    }

    /// <summary>
    /// Marks on the timeline each shown element that starts inside its window.
    /// </summary>
    internal override void Update()
    {
        if (Session.Notes == null)
            return;
        foreach (StoryboardObject element in Session.Notes.VisibleElements)
        {
            if (element.StartTime < Session.WindowStart || element.StartTime > Session.WindowEnd)
                continue;
            Color colour = element == SelectedElement ? Color.White : new Color(130, 180, 255, 200);
            AnimatedSprite2 mark = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(Session.TimeToTimelineX(element.StartTime), 45f), SpriteManager3.ComputeLowTint(element.StartTime), true, colour);
            mark.Scale = new Vector2(2f, 20f);
            Session.Backdrop.AddSprite(mark);
        }
    }

    /// <summary>
    /// After the storyboard was reloaded: the selection is kept by its place in the list while it
    /// still exists, and cleared otherwise.
    /// </summary>
    internal override void OnResize()
    {
        int count = Session.Notes == null ? 0 : Session.Notes.VisibleElements.Count;
        if (SelectedIndex >= count)
            SelectedIndex = -1;
        SelectedElement = SelectedIndex >= 0 ? Session.Notes.VisibleElements[SelectedIndex] : null;
    }

    /// <summary>
    /// Up and Down move the selection through the elements, and the song goes to the selected
    /// one's start.
    /// </summary>
    internal override bool OnKeyPressed(Keys key, bool first)
    {
        if (key != Keys.Up && key != Keys.Down)
            return base.OnKeyPressed(key, first);
        int count = Session.Notes.VisibleElements.Count;
        if (count == 0)
            return true;
        SelectedIndex = key == Keys.Down ? (SelectedIndex + 1) % count : (SelectedIndex <= 0 ? count - 1 : SelectedIndex - 1);
        SelectedElement = Session.Notes.VisibleElements[SelectedIndex];
        AudioEngine.SeekTo(SelectedElement.StartTime);
        return true;
    }
}
