using Microsoft.Xna.Framework;
using osu_common;
using osu_common.Helpers;
using osu_common.Libraries.Osz2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

internal partial class BeatmapEditorHost : DrawableGameComponent
{
    private MapSelectionDialog infoForm;

    private BeatmapItem currentItem;

    internal static BeatmapEditorHost Instance;

    private bool isBusy;

    internal bool Modified;

    internal StoryboardController Notes;

    internal bool isReadOnly;

    internal BeatmapData Beatmap;

    internal bool IsMouseDown;

    private AnimatedSprite2 primaryFader;

    private AnimatedSprite2 exportMenuItem;

    private AnimatedSprite2 deleteMenuItem;

    private AnimatedSprite2 exitMenuItem;

    private const int LoadTimeoutMs = 5000;

    private const int RetryDelayMs = 200;

    private static Rectangle WindowBounds;

    internal EditorMode Mode;

    internal int GridSize;

    private bool isPlaying;

    private AnimatedSprite2[] menuItems;

    private AnimatedSprite2 activeMenuItem;

    private bool isSaveRequested;

    internal bool isLocked;

    private AnimatedSprite2 openMenuItem;

    private AnimatedSprite2 cursor;

    private Rectangle bounds;

    private AnimatedSprite2 helpMenuItem;

    private bool isUpdating;

    private TextSprite statusTimer;

    private TextSprite autoSaveTimer;

    private AnimatedSprite2 toolbarItem;

    internal SpriteManager3 BackLayer;

    internal SpriteManager3 FrontLayer;

    private static bool isShuttingDown;

    private static bool isRestarting;

    internal ObjectEditor HelpOverlay;

    private ClipboardHelper clipboardHelper;

    private bool isCanceled;

    internal int SavedRate;

    internal ScrollFollowTarget SeekState;

    private int scrollOffset;

    internal int WindowStart;

    private float volume;

    internal SpriteManager3 Backdrop;

    internal Rectangle TimelineArea;

    internal int WindowEnd;

    private System.Collections.Generic.List<BeatmapItem> selectedItems;

    private System.Collections.Generic.Stack<BeatmapItem> redoHistory;

    internal bool IsCursorInPlayfield;

    internal bool IsOverTimeline;

    internal bool isAutoSaveEnabled;

    internal ComposeScreen Selection;

    private ScreenBase cursorTicker;

    internal HistoryManager TimingTool;

    internal TimingEditorScreen ObjectToolPanel;

    private InputHandler inputHandler;

    private SegmentRenderer renderer;

    private SnapDialog dialogHelper;

    private const int ShutdownTimeoutMs = 5000;

    private static EditorMode lastBeatmap;

    /// <summary>
    /// How far the timeline is zoomed in: it shows 6000 ms divided by this around the current
    /// time. The timing mode shows more of the song by making it smaller.
    /// </summary>
    internal float ZoomFactor = 1f;

    /// <summary>
    /// Whether chat was in its multiplayer mode when the editor suspended it (IsSuspended).
    /// </summary>
    private static bool wasInMultiplayerRoom;

    /// <summary>
    /// While set, the drum keys place hits at the current time in a taiko map (Ctrl+Tab).
    /// </summary>
    internal bool fnh;


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void ResetEditorState()
    {
        Selection.fys();
        ApplyDisplayMode(true);
        Beatmap.Save(false, false, false);
        BeatmapLibrary.InsertBeatmap(BeatmapLibrary.SelectedBeatmapEntry);
        NotificationManager.ShowMessage(Module1.rz<string>(-1891246747), 1000);
        Modified = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal bool SaveBeatmap(bool promptIfModified, bool forceSkinReload)
    {
        // Only Yes goes on to reload. No and Cancel both return false and leave the map untouched.
        if (promptIfModified && HasUnsavedChanges())
        {
            switch (NotificationManager.ShowMessageBox(Module1.rx<string>(878544246), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Exclamation))
            {
                case DialogResult.Cancel:
                    return false;
                case DialogResult.No:
                    return false;
            }
        }
        GameHost.SetWindowTitle(System.IO.Path.GetFileName(BeatmapLibrary.SelectedBeatmapEntry.FileName));
        BeatmapEditorHost.Instance.DeselectAll();
        SkinManager.ReloadBeatmapSkin();
        if (forceSkinReload)
        {
            SkinManager.ReloadSkin();
        }
        AudioEngine.LoadAudio(BeatmapLibrary.SelectedBeatmapEntry, false, false);
        SetVolumePercent(100);
        bool loaded;
        try
        {
            loaded = Beatmap.Load();
        }
        catch (HandledException)
        {
            // On a handled load failure the host switches to SelectEdit mode and Notes keeps its
            // old value.
            GameHost.ChangeMode(GameMode.SelectEdit, true);
            return false;
        }
        // Notes is read only after the load, because the load may replace it.
        Notes = Beatmap.Events;
        Notes.ForegroundLayer.CountPixels = true;
        Notes.OverlayLayer.CountPixels = true;
        // A failed load, or an empty array on the entry, opens the options dialog in its
        // non-closing form.
        if (!loaded || BeatmapLibrary.SelectedBeatmapEntry.Title.Length == 0)
        {
            if (Selection != null)
            {
                Selection.SetVolume(0.800000011920929);
            }
            ShowStartupDialog(false);
        }
        BeatmapLibrary.SelectedBeatmapEntry.FormatVersion = 10;
        if (BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.OsuMania)
        {
            // The column count is set only for mania maps, so other modes leave ColumnLayout as it
            // was.
            ColumnLayout.ColumnCount = BeatmapLibrary.SelectedBeatmapEntry.CircleSize;
        }
        Beatmap.cvk(false);
        if (TimingTool != null)
        {
            TimingTool.OnResize();
        }
        if (cursorTicker != null)
        {
            cursorTicker.Resume();
        }
        ResetHistory();
        if (HelpOverlay != null)
        {
            HelpOverlay.RefreshReports();
        }
        SnapCues(false, true);
        GameHost.EditorMenu.UpdateMenuState();
        // Modified is cleared only after a successful reload. Every early return leaves it
        // unchanged.
        Modified = false;
        return true;
    }


    internal void CloseWithDialog()
    {
        ShowStartupDialog(true);
    }


    internal void ShowStartupDialog(bool isClosing)
    {
        CloseInfoForm();
        // The flag is raised only for as long as the modal dialog is open.
        GameHost.ModalOpen = true;
        OptionsDialog optionsDialog = new OptionsDialog(false, isClosing);
        optionsDialog.ShowDialog(GameHost.MainWindow);
        GameHost.ModalOpen = false;
        if (!BeatmapLibrary.SelectedBeatmapEntry.KeepBeatmapSkin)
        {
            SkinManager.ReloadBeatmapSkin();
        }
        Beatmap.RefreshAllObjects();
        Beatmap.Refresh(true);
    }


    internal bool HasUnsavedChanges()
    {
        // fys runs before every cva call in this class, so cva always sees the state fys leaves.
        Selection.fys();
        return Beatmap.Save(false, false, true);
    }


    internal void StartPlayback()
    {
        // The mode is recorded even when the early return below is taken.
        BeatmapEditorHost.lastBeatmap = Mode;
        // With no objects there is nothing to test, so playback is not started.
        if (Beatmap.HitObjects.Count == 0)
        {
            return;
        }
        if (AudioEngine.PlaybackStatus == TransportState.Stopped)
        {
            fpj();
        }
        Selection.fys();
        RestoreSettings();
        GameHost.IsTestMode = true;
        GameHost.ResumeTime = Clock<int>.Read(AudioEngine.CurrentTime);
        // When no object ends after the limit, the start time is reset to 0.
        if (Beatmap.HitObjects.FindAll(PredicateCache.Instance.EndsAfterLimit).Count == 0)
        {
            GameHost.ResumeTime = 0;
        }
        // Play starts only if nothing changed or the changes were committed. Otherwise aas is
        // cleared again so play does not begin.
        if (!Modified || Beatmap.Save(true, false, false))
        {
            CloseInfoForm();
            GameHost.ChangeMode(GameMode.Play);
            return;
        }
        GameHost.IsTestMode = false;
    }


    internal bool TryCommitChanges(bool force = false)
    {
        // When nothing is modified this returns true without calling cva.
        if (Modified)
        {
            Selection.fys();
            if (!Beatmap.Save(force, false, false))
            {
                return false;
            }
            // Modified is cleared only after cva succeeds, so a failed commit keeps the changes
            // marked.
            Modified = false;
        }
        return true;
    }


    internal void CloseInfoForm()
    {
        if (infoForm != null)
        {
            infoForm.Close();
            // Nulling the field makes ShowInfoForm build a fresh form next time.
            infoForm = null;
        }
    }


    internal void ShowInfoForm()
    {
        // An existing form is reused only if it is undisposed and visible. A hidden or disposed
        // one is replaced.
        if (infoForm != null && !infoForm.IsDisposed && infoForm.Visible)
        {
            infoForm.Focus();
            return;
        }
        infoForm = new MapSelectionDialog();
        // The form is placed at an offset of 10, 55 from the main window's top-left corner.
        infoForm.Location = new System.Drawing.Point(GameHost.MainWindow.Location.X + 10, GameHost.MainWindow.Location.Y + 55);
        infoForm.Show(GameHost.MainWindow);
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void ShowSortDialog()
    {
        CloseInfoForm();
        GameHost.ModalOpen = true;
        OptionsDialog optionsDialog = new OptionsDialog(true, false);
        if (optionsDialog.ShowDialog(GameHost.MainWindow) == System.Windows.Forms.DialogResult.OK)
        {
            BeatmapLibrary.Beatmaps.Sort();
            BeatmapLibrary.ScanFolder(BeatmapLibrary.SelectedBeatmapEntry.IsPackaged ? BeatmapLibrary.SelectedBeatmapEntry.htt : BeatmapLibrary.SelectedBeatmapEntry.Folder);
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(Module1.sa<string>(-1515766020), Module1.rx<string>(-250579550), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                Beatmap.RemoveInvalidObjects();
            }
        }
        // The flag is cleared whether or not the dialog returned OK.
        GameHost.ModalOpen = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void OpenEditorWindow()
    {
        bool canOpen = true;
        if (!GameHost.IsLoggedIn)
        {
            LoginForm loginForm = new LoginForm();
            loginForm.ShowDialog(GameHost.MainWindow);
            // Login is checked again after the dialog, so closing it without logging in blocks
            // opening.
            if (!GameHost.IsLoggedIn)
            {
                System.Windows.Forms.MessageBox.Show(GameHost.MainWindow, Module1.rz<string>(-915942079));
                canOpen = false;
            }
        }
        if (Beatmap.HitObjectCount == 0)
        {
            System.Windows.Forms.MessageBox.Show(GameHost.MainWindow, Module1.rx<string>(1659200109));
            canOpen = false;
        }
        if (canOpen)
        {
            ResetEditorState();
            BeatmapEditorHost.CleanTemporaryFiles();
            EditorWindow editorWindow = new EditorWindow(this, Notes.AllElements.FindAll(PredicateCache.Instance.IsAnimatedElement).Count > 0, Notes.AllElements.FindAll(PredicateCache.Instance.IsSpriteElement).Count > 0);
            editorWindow.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            // This branch shows the editor window modeless and returns at once. The other branch
            // blocks until the window closes.
            if (BanchoClient.IsConnected)
            {
                editorWindow.Show(GameHost.MainWindow);
                return;
            }
            editorWindow.ShowDialog(GameHost.MainWindow);
            return;
        }
        // Reached only when opening was refused.
        GameHost.ModalOpen = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void ExportMapPackage()
    {
        // Entries with this flag set are never exported.
        if (BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
        {
            return;
        }
        ResetEditorState();
        GameHost.ModalOpen = true;
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.RestoreDirectory = true;
        saveFileDialog.AddExtension = true;
        saveFileDialog.Filter = Module1.rz<string>(-465801463);
        saveFileDialog.DefaultExt = Module1.rz<string>(578803551);
        saveFileDialog.FileName = GeneralHelper.WindowsFilenameStrip(BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle);
        DialogResult dialogResult = saveFileDialog.ShowDialog(GameHost.MainWindow);
        if (dialogResult == DialogResult.OK)
        {
            MapPackage mapPackage = BeatmapLibrary.SelectedBeatmapEntry.ExportMapPackage(saveFileDialog.FileName, false);
            // Closing the package releases the output file once it has been written.
            mapPackage.Close();
        }
        GameHost.ModalOpen = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void ExportZipArchive()
    {
        // Entries with this flag set are never exported, and CleanTemporaryFiles skips them the
        // same way.
        if (BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
        {
            return;
        }
        ResetEditorState();
        GameHost.ModalOpen = true;
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.RestoreDirectory = true;
        saveFileDialog.AddExtension = true;
        saveFileDialog.Filter = Module1.rz<string>(1850484916);
        saveFileDialog.DefaultExt = Module1.rx<string>(317306774);
        saveFileDialog.FileName = GeneralHelper.WindowsFilenameStrip(BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle) + Module1.rz<string>(1171541542);
        DialogResult dialogResult = saveFileDialog.ShowDialog(GameHost.MainWindow);
        // Cleanup runs before the zip is written and whether or not the dialog was confirmed, so a
        // cancelled export can still offer to delete files.
        BeatmapEditorHost.CleanTemporaryFiles();
        if (dialogResult == DialogResult.OK)
        {
            // SharpZipLib's DefaultCodePage is static, so this code page (932, Shift-JIS) stays in
            // force for every later zip operation in the process, not just this export.
            ICSharpCode.SharpZipLib.Zip.ZipStrings.CodePage = 932;
            ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
            // The true argument recurses into subfolders, so the archive takes the whole map
            // folder, filtered by the last argument.
            fastZip.CreateZip(saveFileDialog.FileName, BeatmapLibrary.SelectedBeatmapEntry.Folder, true, Module1.rx<string>(36536015));
            System.Windows.Forms.MessageBox.Show(Module1.ry<string>(1135001449));
        }
        GameHost.ModalOpen = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void CleanTemporaryFiles()
    {
        // Flagged entries are skipped, so their folder is never scanned or touched.
        if (BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
        {
            return;
        }
        // A missing or locked file here must not abort the cleanup scan.
        try
        {
            System.IO.File.Delete(BeatmapLibrary.SelectedBeatmapEntry.Folder + Module1.sa<string>(-1469140422));
        }
        catch { }
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        // GetFiles is not recursive, so only the top level of the map folder is ever offered for
        // deletion.
        string[] files = System.IO.Directory.GetFiles(BeatmapLibrary.SelectedBeatmapEntry.Folder);
        for (int i = 0; i < files.Length; i++)
        {
            string text = files[i];
            // The extension is compared lowercased and without its dot, so "a.Foo" is tested as
            // "foo".
            string text2 = System.IO.Path.GetExtension(text).TrimStart(new char[]
            {
                '.'
            }).ToLower();
            string fileName = System.IO.Path.GetFileName(text);
            if (text2 == Module1.rx<string>(-1741169957)
                || text2 == Module1.rx<string>(-1577363455)
                || text2 == Module1.sa<string>(1653059260)
                || text2 == Module1.rz<string>(-351788732)
                || text2 == Module1.ry<string>(-245116375)
                || text2 == Module1.rx<string>(-1940036210)
                || text2 == Module1.sa<string>(177439682)
                || text2 == Module1.sa<string>(-1329182269)
                || text2 == Module1.rz<string>(-501835604)
                || text2 == Module1.sa<string>(-1802994759)
                || text2 == Module1.rz<string>(-1945912332))
            {
                // These extensions are always kept.
                continue;
            }
            if (text2 == Module1.sa<string>(1319204923))
            {
                if (fileName == Module1.rw<string>(1837767256))
                {
                    continue;
                }
                // Files of this type are kept if they carry one of two fixed names or match a
                // storyboard element's FilePath. The match is on the bare file name, and
                // Instance.Notes must be set by this point.
                if (fileName == Module1.rz<string>(-84976596) || BeatmapEditorHost.Instance.Notes.AllElements.Find((StoryboardObject element) => element.FilePath == fileName) != null)
                {
                    continue;
                }
            }
            list.Add(text);
        }
        if (list.Count > 0)
        {
            string text3 = string.Empty;
            foreach (string current in list)
            {
                text3 = text3 + current + Module1.rz<string>(-708523298);
            }
            // Trim strips commas only at the two ends of the joined text, never between entries.
            text3 = text3.Trim(new char[]
            {
                ','
            });
            // Nothing is deleted unless the user answers Yes. If the list is empty, no prompt is
            // shown.
            if (DialogResult.Yes == System.Windows.Forms.MessageBox.Show(Module1.sa<string>(1350207296) + text3, Module1.rx<string>(-250579550), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
            {
                string[] array = list.ToArray();
                for (int i = 0; i < array.Length; i++)
                {
                    string path = array[i];
                    // Each failed delete is swallowed on its own, so one locked file does not stop
                    // the rest.
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch { }
                }
            }
        }
    }
    /// <summary>
    /// Whether the selected map is a taiko map, the only kind where the drum keys place hits.
    /// </summary>
    internal bool IsTaikoMap
    {
        get { return BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.Taiko; }
    }

    /// <summary>
    /// Lays out the areas that the mouse is tested against, in window pixels: the song's seek bar
    /// at the bottom (bounds), the strip above it where its buttons fade in (WindowBounds) and the
    /// timeline at the top (TimelineArea). Called again when the window changes size.
    /// </summary>
    internal void LoadSprites()
    {
        bounds = DesignToScreen(112, 457, 270, 20);
        WindowBounds = DesignToScreen(112, 438, 270, 42);
        TimelineArea = DesignToScreen(TickSpacing, HandleSize, DefaultBeatLength, TimelineHeight);
    }

    /// <summary>
    /// The window changed size; the areas are laid out again.
    /// </summary>
    internal void OnResolutionChanged()
    {
        LoadSprites();
    }

    private static Rectangle DesignToScreen(float x, float y, float width, float height)
    {
        Vector2 topLeft = GameHost.ToScreen(new Vector2(x, y));
        return new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(width * GameHost.WindowRatio), (int)(height * GameHost.WindowRatio));
    }

    /// <summary>
    /// Where the timeline draws the given time, in design units: WindowStart at TickSpacing,
    /// WindowEnd DefaultBeatLength further right.
    /// </summary>
    internal float TimeToTimelineX(double time)
    {
        int span = Math.Max(1, WindowEnd - WindowStart);
        return TickSpacing + (float)((time - WindowStart) / span * DefaultBeatLength);
    }

    /// <summary>
    /// Where the timeline draws the given time, in window pixels.
    /// </summary>
    internal float TimeToScreenX(double time)
    {
        return GameHost.ToScreen(new Vector2(TimeToTimelineX(time), 0)).X;
    }

    /// <summary>
    /// The time under a window pixel column of the timeline; columns outside it give times outside
    /// the shown window.
    /// </summary>
    internal int TimeAtPosition(float x)
    {
        float designX = (x - GameHost.OffsetX) / GameHost.WindowRatio;
        return WindowStart + (int)((designX - TickSpacing) / DefaultBeatLength * (WindowEnd - WindowStart));
    }

    /// <summary>
    /// The time new objects are placed at: the current time, snapped to the beat divisor.
    /// </summary>
    internal int GetCurrentTime()
    {
        return ObjectToolPanel.SnapTimeToGrid(Clock<int>.Read(AudioEngine.CurrentTime));
    }

    internal int GetAudioTime()
    {
        return Clock<int>.Read(AudioEngine.CurrentTime);
    }

    /// <summary>
    /// Whether the song is being moved with the seek bar held.
    /// </summary>
    internal bool IsScrubbing
    {
        get { return SeekState == ScrollFollowTarget.Seekbar || SeekState == ScrollFollowTarget.SeekbarFollow; }
    }

    /// <summary>
    /// Drops the timeline marks that the screen shown before left behind.
    /// </summary>
    internal void ResetView()
    {
        Backdrop.DisposeAll();
    }

    /// <summary>
    /// Draws the timeline's marks, which the screens add anew every frame.
    /// </summary>
    private void fpo()
    {
        Backdrop.DrawSprites();
    }

    internal void DeselectAll()
    {
        if (Selection != null)
        {
            Selection.OnUnloadContent();
        }
    }

    /// <summary>
    /// Shows the screen of the given mode and hides the one shown before.
    /// </summary>
    internal void ChangeMode(EditorMode mode)
    {
        ScreenBase screen;
        switch (mode)
        {
            case EditorMode.Timing:
                screen = ObjectToolPanel;
                break;
            case EditorMode.Design:
                screen = TimingTool;
                break;
            default:
                mode = EditorMode.Compose;
                screen = Selection;
                break;
        }
        if (cursorTicker == screen)
        {
            return;
        }
        // A screen that was never shown is not paused: pausing undoes what showing it did.
        if (cursorTicker != null && cursorTicker.IsRunning)
        {
            cursorTicker.Pause();
        }
        Mode = mode;
        cursorTicker = screen;
        ResetView();
        cursorTicker.Resume();
        if (GameHost.EditorMenu != null)
        {
            GameHost.EditorMenu.SetEditorMode(mode);
        }
    }

    /// <summary>
    /// Puts back what the editor changed for its own use: the song's normal speed, and chat and the
    /// menu if a dialog had suspended them.
    /// </summary>
    internal void RestoreSettings()
    {
        AudioEngine.SetPlaybackRate(100);
        IsSuspended = false;
    }

    /// <summary>
    /// Leaves the editor for the song selection. With prompt, unsaved changes are offered for
    /// saving first, and Cancel stays in the editor.
    /// </summary>
    internal void Exit(bool prompt)
    {
        if (prompt && Modified && Beatmap != null && Beatmap.HitObjects != null)
        {
            switch (NotificationManager.ShowMessageBox("Save the changes to this difficulty before leaving?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation))
            {
                case DialogResult.Cancel:
                    return;
                case DialogResult.Yes:
                    ResetEditorState();
                    break;
            }
        }
        CloseInfoForm();
        GameHost.ChangeMode(GameMode.SelectEdit);
    }

    /// <summary>
    /// File > Exit.
    /// </summary>
    internal void fpy()
    {
        Exit(true);
    }

    /// <summary>
    /// Starts the song from where it is.
    /// </summary>
    private void fpj()
    {
        AudioEngine.Play();
    }

    /// <summary>
    /// Edit > Copy: what the shown screen has selected.
    /// </summary>
    internal void Copy()
    {
        cursorTicker.OnCopy();
    }

    /// <summary>
    /// Edit > Paste, at the current time.
    /// </summary>
    internal void fpl()
    {
        cursorTicker.OnSeek();
    }

    /// <summary>
    /// Edit > Select All.
    /// </summary>
    internal void XCACdT43g3OEvJ0qxkk7Tl8()
    {
        cursorTicker.OnFrameEnd();
    }

    /// <summary>
    /// Help: the editor's pages of the wiki.
    /// </summary>
    internal void fpi()
    {
        GameHost.OpenUrl(EndpointUrls.WikiUrl);
    }

    /// <summary>
    /// File > the automatic modding check: opens its report window (or brings it forward) and
    /// checks the map.
    /// </summary>
    internal void fpx()
    {
        if (HelpOverlay == null || HelpOverlay.IsDisposed)
        {
            HelpOverlay = new ObjectEditor(this);
        }
        HelpOverlay.RefreshReports();
        if (!HelpOverlay.Visible)
        {
            HelpOverlay.Show(GameHost.MainWindow);
        }
        HelpOverlay.Focus();
    }

    /// <summary>
    /// Edit > Rotate by: turns the selection about its centre (or the field's, with Shift held) by
    /// the angle entered.
    /// </summary>
    internal void fqc()
    {
        if (Mode != EditorMode.Compose || Selection.SelectedObjects.Count == 0)
        {
            return;
        }
        decimal angle;
        if (!TransformDialog.Ask("Rotate by (degrees)", 90, -360, 360, 0, out angle))
        {
            return;
        }
        CommitEditState();
        Selection.RotateBy((int)angle, KeyboardHandler.ShiftPressed);
        Beatmap.Refresh(true);
    }

    /// <summary>
    /// Edit > Scale by: scales the selection about its centre (or the field's, with Shift held) by
    /// the factor entered, no further than keeps it inside the field.
    /// </summary>
    internal void fqd()
    {
        if (Mode != EditorMode.Compose || Selection.SelectedObjects.Count == 0)
        {
            return;
        }
        bool fieldCentre = KeyboardHandler.ShiftPressed;
        float limit = Selection.GetMaxScale(fieldCentre);
        decimal factor;
        if (!TransformDialog.Ask("Scale by", 1, 0.1m, limit > 0 ? (decimal)Math.Max(0.1f, limit) : 10m, 2, out factor))
        {
            return;
        }
        CommitEditState();
        Selection.ScaleBy(new Vector2((float)factor, (float)factor), fieldCentre);
        Beatmap.Refresh(true);
    }

    /// <summary>
    /// Compose > polygon circles: replaces the selection with circles in a ring around the middle
    /// of the field, one beat division apart, as many sides as entered.
    /// </summary>
    internal void CreatePolygonCircles()
    {
        if (Mode != EditorMode.Compose)
        {
            return;
        }
        int most = Math.Max(3, Selection.CalculateSpokeCount(ConfigManager.DistanceSpacing));
        decimal sides;
        if (!TransformDialog.Ask("Number of circles", Math.Min(6, most), 3, most, 0, out sides))
        {
            return;
        }
        Selection.ArrangeInCircle((int)sides, 1, 0, ConfigManager.DistanceSpacing);
    }

    /// <summary>
    /// Compose > slider to stream: opens the dialog that turns the one selected slider into circles.
    /// </summary>
    internal void ConvertSliderToStream()
    {
        if (Selection.SelectedObjects.Count != 1 || !(Selection.SelectedObjects[0] is SliderObject))
        {
            return;
        }
        Selection.GeneratedObjects.Clear();
        GameHost.ModalOpen = true;
        dialogHelper = new SnapDialog((SliderObject)Selection.SelectedObjects[0]);
        dialogHelper.ShowDialog(GameHost.MainWindow);
        dialogHelper = null;
        GameHost.ModalOpen = false;
        Selection.GeneratedObjects.Clear();
    }

    private void OnUpperSideButtonClicked(object sender, EventArgs e)
    {
        SeekToCueStart();
    }

    private void OnLowerSideButtonClicked(object sender, EventArgs e)
    {
        SeekNextCue();
    }

    /// <summary>
    /// The label shown over the editor for its first ten seconds: which map is open.
    /// </summary>
    private string GetInfoText()
    {
        return BeatmapLibrary.SelectedBeatmapEntry.FullTitle;
    }

    private void OnPrimaryFaderClicked(object sender, EventArgs e)
    {
        ResetEditorState();
    }

    private void OnHelpClicked(object sender, EventArgs e)
    {
        fpi();
    }

    private void OnDeleteClicked(object sender, EventArgs e)
    {
        if (Mode == EditorMode.Compose)
        {
            Selection.fyn();
        }
    }

    private void OnExportClicked(object sender, EventArgs e)
    {
        ExportMapPackage();
    }

    private void OnExitClicked(object sender, EventArgs e)
    {
        Exit(true);
    }

    /// <summary>
    /// The rate buttons carry their rate in percent in Tag.
    /// </summary>
    private void OnPlaybackRateClicked(object sender, EventArgs e)
    {
        AnimatedSprite2 button = sender as AnimatedSprite2;
        if (button == null || !(button.Tag is int))
        {
            return;
        }
        AudioEngine.SetPlaybackRate((int)button.Tag);
        NotificationManager.ShowMessage(string.Format("{0}%", button.Tag), 1000);
    }

    private void OnPlayClicked(object sender, EventArgs e)
    {
        if (AudioEngine.PlaybackStatus == TransportState.Playing)
        {
            // Play while playing starts the song again from the start.
            AudioEngine.SeekTo(0);
        }
        AudioEngine.Play();
    }

    private void OnPauseClicked(object sender, EventArgs e)
    {
        AudioEngine.TogglePause();
    }

    private void OnStopClicked(object sender, EventArgs e)
    {
        AudioEngine.Stop();
    }

    private void OnPlaybackOptionClicked(object sender, EventArgs e)
    {
        StartPlayback();
    }

    /// <summary>
    /// No mouse input reaches the screens while a dialog of the editor or the game is open.
    /// </summary>
    private bool InputBlocked
    {
        get { return GameHost.ModalOpen || IsSuspended || Notes == null || cursorTicker == null || !GameHost.IsActive2; }
    }

    private void OnMouseDown(object sender, EventArgs e)
    {
        if (InputBlocked)
        {
            return;
        }
        IsMouseDown = true;
        if (cursorTicker.IsOverlay())
        {
            return;
        }
        if (bounds.Contains(InputManager.MousePosition))
        {
            SeekState = ScrollFollowTarget.SeekbarFollow;
        }
        else if (IsOverTimeline)
        {
            SeekState = ScrollFollowTarget.Timeline;
        }
    }

    private void OnMouseUp(object sender, EventArgs e)
    {
        if (!IsMouseDown)
        {
            return;
        }
        IsMouseDown = false;
        if (cursorTicker != null)
        {
            cursorTicker.OnLoseFocus();
        }
        SeekState = ScrollFollowTarget.None;
    }

    /// <summary>
    /// A click on the timeline seeks there, unless the shown screen takes the click.
    /// </summary>
    private void OnClick(object sender, EventArgs e)
    {
        if (InputBlocked)
        {
            return;
        }
        if (Mode != EditorMode.Compose && IsOverTimeline)
        {
            AudioEngine.SeekTo(TimeAtPosition(InputManager.MousePosition.X));
            return;
        }
        cursorTicker.OnClick();
    }

    private void OnDrag(object sender, EventArgs e)
    {
        if (InputBlocked)
        {
            return;
        }
        cursorTicker.OnSpeedChanged();
    }

    /// <summary>
    /// The wheel is the screen's first (Ctrl and Alt change the divisor, the spacing or the tool);
    /// otherwise it moves the song by one beat division.
    /// </summary>
    private void OnWheelUp(object sender, EventArgs e)
    {
        if (InputBlocked || cursorTicker.HasPendingChanges())
        {
            return;
        }
        SeekByDivision(-1);
    }

    private void OnWheelDown(object sender, EventArgs e)
    {
        if (InputBlocked || cursorTicker.IsFinished())
        {
            return;
        }
        SeekByDivision(1);
    }

    private void SeekByDivision(int steps)
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        double step = AudioEngine.TimingPoints.Count > 0 ? AudioEngine.BeatLengthAt(time, false) / Math.Max(1, SavedRate) : 250;
        AudioEngine.SeekTo(ObjectToolPanel.SnapTimeToGrid(time + steps * step));
    }

    /// <summary>
    /// The editor's own keys, on the first press: the three modes (F1 to F3, as the menu), test
    /// play (F5), saving (Ctrl+S), undo and redo (Ctrl+Z, Ctrl+Y), playing and pausing the song
    /// (Space) and leaving (Escape).
    /// </summary>
    private void OnKeyDown(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        if (GameHost.ModalOpen || IsSuspended || Notes == null || cursorTicker == null)
        {
            return;
        }
        switch (key)
        {
            case Microsoft.Xna.Framework.Input.Keys.F1:
                ChangeMode(EditorMode.Compose);
                break;
            case Microsoft.Xna.Framework.Input.Keys.F2:
                ChangeMode(EditorMode.Design);
                break;
            case Microsoft.Xna.Framework.Input.Keys.F3:
                ChangeMode(EditorMode.Timing);
                break;
            case Microsoft.Xna.Framework.Input.Keys.F5:
                StartPlayback();
                break;
            case Microsoft.Xna.Framework.Input.Keys.Space:
                AudioEngine.TogglePause();
                break;
            case Microsoft.Xna.Framework.Input.Keys.Escape:
                Exit(true);
                break;
            case Microsoft.Xna.Framework.Input.Keys.S:
                if (KeyboardHandler.ControlPressed)
                {
                    ResetEditorState();
                }
                break;
        }
    }

    /// <summary>
    /// Every press, repeats too: the shown screen first, then undo and redo.
    /// </summary>
    private void OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key, bool first)
    {
        if (GameHost.ModalOpen || IsSuspended || Notes == null || cursorTicker == null)
        {
            return;
        }
        if (cursorTicker.OnKeyPressed(key, first) || !KeyboardHandler.ControlPressed)
        {
            return;
        }
        if (key == Microsoft.Xna.Framework.Input.Keys.Z)
        {
            Undo();
        }
        else if (key == Microsoft.Xna.Framework.Input.Keys.Y)
        {
            Redo();
        }
    }
}
