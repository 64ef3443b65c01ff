/*
 * Runs the beatmap editor's lifecycle. A static parser turns typed time text into a seek and,
 * optionally, a selection of hit objects. Edit history is kept as BeatmapItem snapshots, with undo
 * entries in the selectedItems list and redo entries in the redoHistory stack, and the editor
 * menu's undo and redo items are switched on and off to match. Initialize builds the history
 * containers, audio, screens and event hooks in order, and Dispose tears them down and unhooks the
 * same handlers. Static callers reach the live editor through Instance, which the constructor sets
 * and Dispose clears.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Helpers;

internal partial class BeatmapEditorHost : DrawableGameComponent
{
    /// <summary>
    /// Accepts three forms: a bare integer in milliseconds, a fixed-position "mm:ss:mmm (combos)"
    /// form, or colon-separated "m:s" or "m:s:ms". It returns false outside edit mode, on a colon
    /// form with the wrong field count, or when any parse throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool ApplyTimeInput(string input)
    {
        if (Instance == null || GameHost.CurrentMode != GameMode.Edit)
        {
            NotificationManager.ShowErrorNotification("Not in edit mode.");
            return false;
        }
        // The pause happens before any parsing, so playback stays paused even when the text is
        // rejected.
        if (!AudioEngine.IsPaused)
        {
            AudioEngine.Pause();
        }
        int milliseconds = 0;
        // For example, "65000" seeks straight to 65000 ms and skips the other forms.
        if (int.TryParse(input, out milliseconds))
        {
            AudioEngine.SeekTo(milliseconds);
            return true;
        }
        try
        {
            // A '(' at index 0 does not count here, so such text falls through to the colon
            // branch.
            if (input.IndexOf('(') > 0)
            {
                StartTimeFilter filter = new StartTimeFilter();
                // Fixed offsets are read: characters 0–1 are minutes, 3–4 are seconds and 6–8 are
                // milliseconds. "01:23:456 (1,2)" gives 60000 + 23000 + 456 - 20 = 83436.
                filter.Time = int.Parse(input.Substring(0, 2)) * 60000 + int.Parse(input.Substring(3, 2)) * 1000 + int.Parse(input.Substring(6, 3)) - 20;
                int index = Instance.Beatmap.HitObjects.FindIndex(filter.Matches);
                // With no matching object or no closing parenthesis, it seeks to the written time
                // (the 20 ms is added back) and selects nothing.
                if (index < 0 || input.IndexOf(')') < 0)
                {
                    AudioEngine.SeekTo(filter.Time + 20);
                    return true;
                }
                AudioEngine.SeekTo(Instance.Beatmap.HitObjects[index].StartTime);
                List<int> combos = new List<int>();
                // The combo list starts at index 11, just after "mm:ss:mmm (". "01:23:456 (1,2)"
                // yields "1,2", which becomes [1, 2]. A non-numeric entry throws and ends in the
                // "cannot be parsed" notification.
                string[] parts = input.Substring(11, input.IndexOf(')') - 11).Split(new char[]
                {
                    ','
                });
                foreach (string part in parts)
                {
                    combos.Add(int.Parse(part));
                }
                // The old selection is cleared and Compose mode is entered before the new objects
                // are added.
                Instance.DeselectAll();
                Instance.ChangeMode(EditorMode.Compose);
                // With one combo number, the matched object is selected whatever its own combo
                // number is.
                if (combos.Count == 1)
                {
                    Instance.Selection.AddObject(Instance.Beatmap.HitObjects[index]);
                }
                else
                {
                    // Scans forward from the matched object, taking combo numbers in order. With
                    // [1, 2, 3] it selects the first object numbered 1, then the next numbered 2
                    // after it, and so on. Objects whose number is not the next expected one are
                    // skipped, and the scan stops when the list empties or the objects run out.
                    for (int k = index; k < Instance.Beatmap.HitObjectCount; k++)
                    {
                        if (Instance.Beatmap.HitObjects[k].ComboNumber == combos[0])
                        {
                            Instance.Selection.AddObject(Instance.Beatmap.HitObjects[k]);
                            combos.RemoveAt(0);
                        }
                        if (combos.Count == 0)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // The literal "(-_-)" is stripped and the text trimmed before splitting on ':'.
                string[] fields = input.Replace("(-_-)", "").Trim().Split(new char[]
                {
                    ':'
                });
                int minutes = 0;
                int seconds = 0;
                int millis = 0;
                // Two fields mean minutes:seconds and three add milliseconds. Any other count
                // returns false without showing a notification.
                if (fields.Length != 2)
                {
                    if (fields.Length != 3)
                    {
                        return false;
                    }
                    minutes = int.Parse(fields[0]);
                    seconds = int.Parse(fields[1]);
                    millis = int.Parse(fields[2]);
                }
                else
                {
                    minutes = int.Parse(fields[0]);
                    seconds = int.Parse(fields[1]);
                }
                // For example, "2:05" gives 2 × 60000 + 5 × 1000 + 0 = 125000 ms.
                int time = minutes * 60000 + seconds * 1000 + millis;
                AudioEngine.SeekTo(time);
                return true;
            }
        }
        catch (Exception)
        {
            NotificationManager.ShowErrorNotification("Time cannot be parsed.");
            return false;
        }
        // Only the parenthesis branch reaches here, after selecting objects.
        return true;
    }

    /// <summary>
    /// Clears the host's modal flag and this editor's suspended flag together.
    /// </summary>
    public void ClearEditorFlags()
    {
        GameHost.ModalOpen = false;
        IsSuspended = false;
    }

    /// <summary>
    /// Records a snapshot after an edit. Modified is set even when undo is disabled, so
    /// unsaved-change tracking does not depend on history.
    /// </summary>
    internal void CommitEditState()
    {
        if (Beatmap.HitObjects == null)
        {
            return;
        }
        this.Modified = true;
        if (ConfigManager.UndoDisabled)
        {
            return;
        }
        this.Selection.fys();
        // Once the list holds more than 20 entries the oldest is dropped before adding, so it
        // holds at most 21 snapshots.
        if (this.selectedItems.Count > 20)
        {
            this.selectedItems.RemoveAt(0);
        }
        this.selectedItems.Add(new BeatmapItem(this.Beatmap.CloneHitObjects(), this.Notes.CloneElements()));
        // A new edit empties the redo stack, so Redo cannot reapply states from a branch that was
        // overwritten.
        this.ClearRedoStack();
        GameHost.EditorMenu.redoItem.Enabled = false;
        GameHost.EditorMenu.undoItem.Enabled = true;
    }

    /// <summary>
    /// Removes and returns the newest undo snapshot. Returns null when undo is disabled or the list
    /// is empty.
    /// </summary>
    internal BeatmapItem PopUndoState()
    {
        if (ConfigManager.UndoDisabled)
        {
            return null;
        }
        if (this.selectedItems.Count > 0)
        {
            BeatmapItem result = this.selectedItems[this.selectedItems.Count - 1];
            this.selectedItems.RemoveAt(this.selectedItems.Count - 1);
            return result;
        }
        return null;
    }

    /// <summary>
    /// Unlike ResetHistory, this also greys out both menu items.
    /// </summary>
    internal void ClearHistory()
    {
        this.selectedItems.Clear();
        this.redoHistory.Clear();
        GameHost.EditorMenu.redoItem.Enabled = false;
        GameHost.EditorMenu.undoItem.Enabled = false;
    }

    /// <summary>
    /// The current state goes onto the redo stack before the popped snapshot replaces it; in the
    /// other order, Redo would have nothing to return to. The guard also means PopUndoState cannot
    /// return null here.
    /// </summary>
    internal void Undo()
    {
        if (this.selectedItems.Count <= 0 || ConfigManager.UndoDisabled)
        {
            return;
        }
        this.PushRedoState();
        this.RestoreSnapshot(this.PopUndoState());
        if (this.selectedItems.Count == 0)
        {
            GameHost.EditorMenu.undoItem.Enabled = false;
        }
        GameHost.EditorMenu.redoItem.Enabled = true;
    }

    /// <summary>
    /// Captures the live hit objects and note elements as the next redo target.
    /// </summary>
    private void PushRedoState()
    {
        this.Selection.fys();
        this.redoHistory.Push(new BeatmapItem(this.Beatmap.HitObjects, this.Notes.AllElements));
    }

    /// <summary>
    /// Mirrors Undo: the current state is appended to the undo list and the top redo snapshot is
    /// applied.
    /// </summary>
    internal void Redo()
    {
        if (this.redoHistory.Count <= 0)
        {
            return;
        }
        this.PushUndoState();
        this.RestoreSnapshot(this.redoHistory.Pop());
        if (this.redoHistory.Count == 0)
        {
            GameHost.EditorMenu.redoItem.Enabled = false;
        }
        GameHost.EditorMenu.undoItem.Enabled = true;
    }

    /// <summary>
    /// Unlike CommitEditState, this append neither trims the list to its cap nor clears the redo
    /// stack.
    /// </summary>
    internal void PushUndoState()
    {
        this.Selection.fys();
        this.selectedItems.Add(new BeatmapItem(this.Beatmap.HitObjects, this.Notes.AllElements));
    }

    /// <summary>
    /// Replaces hit objects and note elements with the snapshot's contents. The selection is then
    /// rebuilt from the restored objects' Selected flags. A snapshot missing either part is
    /// ignored, leaving state unchanged.
    /// </summary>
    private void RestoreSnapshot(BeatmapItem item)
    {
        if (item.TimedObjects == null || item.Elements == null)
        {
            return;
        }
        this.currentSnapshot
        = item;
        this.Selection.fys();
        this.Beatmap.ReplaceHitObjects(item.TimedObjects);
        this.Notes.ReloadElements(item.Elements);
        // The timing tool's selected index is read before OnResize so it can be put back
        // afterwards.
        int index = this.TimingTool.SelectedIndex;
        this.TimingTool.OnResize();
        this.cursorTicker.Resume();
        this.Selection.SelectedObjects.Clear();
        foreach (HitObject hitObject
            in this.Beatmap.HitObjects)
        {
            if (hitObject.Selected)
            {
                this.Selection.SelectedObjects.Add(hitObject
                    );
            }
        }
        // It is restored only while the timing tool is the active ticker and the index is still
        // within the visible elements. For example, index 5 with 3 visible elements is dropped.
        if (this.cursorTicker == this.TimingTool && index >= 0 && index
            < this.Notes.VisibleElements.Count)
        {
            this.TimingTool.SelectedIndex = index;
            this.TimingTool.SelectedElement
            = this.Notes.VisibleElements[index];
        }
        this.Beatmap.Refresh(true);
    }

    /// <summary>
    /// Empties both histories but leaves the menu items' enabled state untouched.
    /// </summary>
    internal void ResetHistory()
    {
        this.redoHistory.Clear();
        this.selectedItems.Clear();
    }

    internal void ClearRedoStack()
    {
        this.redoHistory.Clear();
    }

    private readonly Color defaultColor = Color.White;

    /// <summary>
    /// The tints are RGBA colours with partial alpha, between 160 and 230 out of 255.
    /// </summary>
    private readonly Color blueTint = new Color(50, 128, byte.MaxValue, 170);

    private readonly Color yellowTint = new Color(byte.MaxValue,
                                                                                    byte.MaxValue,
                                                                                    0,
                                                                                    160);

    private readonly Color redTint = new Color(byte.MaxValue, 0, 0, 170);

    private readonly Color purpleTint = new Color(128, 0, 128, 160);

    private readonly Color whiteTint = new Color(byte.MaxValue,
                                                                                    byte.MaxValue,
                                                                                    byte.MaxValue,
                                                                                    200);

    private readonly Color ghostTint = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 230);

    internal readonly int TimelineHeight = 35;

    internal readonly int TickSpacing = 20;

    internal readonly int HandleSize = 25;

    private double pollIntervalMs = 250.0;

    internal int DefaultZoomLevel = 10;

    internal int DefaultBeatLength = 420;

    /// <summary>
    /// The menu control is created once and reused across editor instances. Instance is assigned
    /// last, after the menu is bound.
    /// </summary>
    internal BeatmapEditorHost(Game game) : base(game)
    {
        if (GameHost.EditorMenu == null)
        {
            GameHost.EditorMenu = new EditorMenuControl();
        }
        // Every menu item calls back into the editor it is bound to.
        GameHost.EditorMenu.BindController(this);
        Instance = this;
    }

    /// <summary>
    /// Initialize uses the same test to force Timing mode when the song has no timing points.
    /// </summary>
    internal static bool HasTimingPoints
    {
        get
        {
            return AudioEngine.TimingPoints.Count > 0;
        }
    }

    /// <summary>
    /// The order matters: history containers and the renderer exist before audio loading, and
    /// saving must succeed before screens are built and events hooked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Initialize()
    {
        SpectatorManager.StopSpectating(false);
        BeatmapLibrary.AddBeatmap(BeatmapLibrary.SelectedBeatmapEntry);
        this.selectedItems = new List<BeatmapItem>();
        this.redoHistory = new Stack<BeatmapItem>();
        this.Backdrop = new SpriteManager3();
        this.Beatmap = new PlaybackSegmentRenderer();
        ModFlags.ClearMods();
        // After ClearMods, DoubleTime is also masked off the active mod flags so the editor plays
        // at normal speed.
        ModFlags.ActiveMods &= ~Mods.DoubleTime;
        GameplayComponent.ActiveMods = null;
        GameHost.RegisterComponent(this);
        this.LoadSprites();
        try
        {
            BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
            // An entry with an empty title is handled as new. Its audio file is given an
            // ASCII-only name and its title and artist are filled from the audio tags.
            if (entry.Title.Length == 0)
            {
                AudioEngine.Stop();
                string audioFile = GeneralHelper.AsciiOnly(entry.AudioFilename);
                // The file is renamed only when stripping changes the name. A stripped name
                // shorter than four characters is replaced, and the entry keeps its old filename
                // if the move fails.
                if (audioFile != entry.AudioFilename)
                {
                    if (audioFile.Length < 4)
                    {
                        audioFile = Module1.rx<string>(-246953588);
                    }
                    if (GeneralHelper.FileMove(entry.AudioFilename, audioFile))
                    {
                        entry.AudioFilename = audioFile;
                    }
                }
                AudioEngine.LoadAudio(entry, true, false);
                // Title and Artist keep the ASCII-only form, while the Unicode fields keep the raw
                // tag text.
                entry.Title = GeneralHelper.AsciiOnly(AudioEngine.TagTitle);
                entry.TitleUnicode = AudioEngine.TagTitle;
                entry.Artist = GeneralHelper.AsciiOnly(AudioEngine.TagArtist);
                entry.ArtistUnicode = AudioEngine.TagArtist;
            }
            else
            {
                AudioEngine.LoadAudio(entry, false, false);
            }
        }
        catch (ValidationException)
        {
            // A ValidationException while loading shows a message for 2000 ms and exits the editor
            // before anything else is built.
            NotificationManager.ShowMessage(Module1.sa<string>(732739757), 2000);
            this.Exit(false);
            return;
        }
        // A failed save returns before the screens, menu sync, event hooks and base.Initialize
        // run.
        if (!this.SaveBeatmap(false, false))
        {
            return;
        }
        this.BuildLayout();
        this.Selection = new ComposeScreen(this);
        this.ObjectToolPanel = new TimingEditorScreen(this);
        this.TimingTool = new HistoryManager(this);
        this.Selection.Run();
        this.ObjectToolPanel.Run();
        this.TimingTool.Run();
        GameHost.EditorMenu.SetVolumeChecks(100);
        GameHost.EditorMenu.SetPatternChecks(AudioEngine.CurrentTimeSignature);
        GameHost.EditorMenu.ApplySnapToGridChecked(ComposeScreen.HitSoundEnabled[HitObjectFlags2.GridSnap]);
        this.ApplyGridSize(ConfigManager.EditorGridSize, false);
        this.ZoomFactor = 1f;
        base.Initialize();
        // Dispose removes each handler with a delegate of the same target and method; a handler
        // added here but not removed there would outlive the editor.
        GameEvents.Click += new EventHandler(this.OnClick);
        GameEvents.PlaybackStopped += new EventHandler(this.OnPlaybackStopped);
        GameEvents.MouseUp += new EventHandler(this.OnMouseUp);
        GameEvents.MouseDown += new EventHandler(this.OnMouseDown);
        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyEventHandler(this.OnKeyDown);
        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(this.OnKeyPressed);
        GameEvents.Drag += new EventHandler(this.OnDrag);
        GameEvents.WheelUp += new EventHandler(this.OnWheelUp);
        GameEvents.WheelDown += new EventHandler(this.OnWheelDown);
        AudioEngine.TimingPointChanged += new RequestHandler(this.HandleTimingPointChanged);
        AudioEngine.SetPlaybackRate(100);
        // Without timing points the editor opens in Timing mode. Otherwise it reopens the
        // previously used mode when one is set, falling back to Compose.
        if (AudioEngine.TimingPoints.Count == 0)
        {
            this.ChangeMode(EditorMode.Timing);
        }
        else
        {
            this.ChangeMode(lastBeatmap != default(EditorMode) ? lastBeatmap : EditorMode.Compose);
        }
        GameHost.EditorMenu.SetEditorMode(this.Mode);
        // A pending resume time is applied once and the flag is cleared so later entries do not
        // seek again.
        if (GameHost.HasPendingSeek)
        {
            AudioEngine.SeekTo(GameHost.ResumeTime);
            GameHost.HasPendingSeek = false;
        }
        this.SetVolumePercent(AudioEngine.Volume);
        NotificationManager.OnLayoutChanged(null, null);
        GameHost.LoadComplete();
    }

    private void HandleTimingPointChanged(TimingPoint timingPoint)
    {
    }

    /// <summary>
    /// Every teardown step is null-guarded because Initialize can return early, before the screens
    /// or layers exist.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (BeatmapLibrary.SelectedBeatmapEntry != null)
        {
            // Matching entries are marked unloaded before the selected entry reloads, and their
            // submission status is reset afterwards.
            List<BeatmapEntry> entries = BeatmapLibrary.Beatmaps.FindAll(PredicateCache.Instance.HasDefaultKind);
            foreach (BeatmapEntry entry in entries)
            {
                entry.IsLoaded = false;
            }
            BeatmapLibrary.SelectedBeatmapEntry.Reload();
            foreach (BeatmapEntry entry in entries)
            {
                entry.SubmissionStatus = SubmissionStatus.Unknown;
            }
        }
        // Clearing Instance first makes ApplyTimeInput report "Not in edit mode" from this point
        // on.
        Instance = null;
        if (this.Backdrop != null)
        {
            this.Backdrop.Dispose();
        }
        if (this.BackLayer != null)
        {
            this.BackLayer.Dispose();
        }
        if (this.FrontLayer != null)
        {
            this.FrontLayer.Dispose();
        }
        if (this.Beatmap != null)
        {
            this.Beatmap.Unload();
        }
        GameHost.ResetCursor();
        GameHost.SetSpeed(1f, false);
        GameEvents.Reset();
        if (this.ObjectToolPanel != null)
        {
            this.ObjectToolPanel.Shutdown();
        }
        if (this.Selection != null)
        {
            this.Selection.Shutdown();
        }
        if (this.TimingTool != null)
        {
            this.TimingTool.Shutdown();
        }
        // The saved playback rate and the current grid size are written back to configuration.
        ConfigManager.PlaybackRate = this.SavedRate;
        ConfigManager.EditorGridSize = this.GridSize;
        this.RestoreSettings();
        GameEvents.Click -= new EventHandler(this.OnClick);
        GameEvents.PlaybackStopped -= new EventHandler(this.OnPlaybackStopped);
        GameEvents.MouseDown -= new EventHandler(this.OnMouseDown);
        GameEvents.Drag -= new EventHandler(this.OnDrag);
        GameEvents.MouseUp -= new EventHandler(this.OnMouseUp);
        GameEvents.WheelUp -= new EventHandler(this.OnWheelUp);
        GameEvents.WheelDown -= new EventHandler(this.OnWheelDown);
        AudioEngine.TimingPointChanged -= new RequestHandler(this.HandleTimingPointChanged);
        KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyEventHandler(this.OnKeyDown);
        KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(this.OnKeyPressed);
        if (GameHost.EditorMenu != null)
        {
            GameHost.EditorMenu.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Gives focus back to the active ticker and clears the cancel flag when playback stops.
    /// </summary>
    private void OnPlaybackStopped(object sender, EventArgs e)
    {
        this.cursorTicker.OnGainFocus();
        this.isCanceled = false;
    }

    /// <summary>
    /// Forwards the flag to SnapCues with its second argument fixed to false.
    /// </summary>
    internal void ApplyDisplayMode(bool enabled)
    {
        this.SnapCues(enabled, false);
    }

    /// <summary>
    /// Holds the last snapshot applied by RestoreSnapshot.
    /// </summary>
    private BeatmapItem currentSnapshot;
}
