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

    internal bool IsSeekActive;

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

    internal Rectangle Bounds;

    internal int WindowEnd;

    private System.Collections.Generic.List<BeatmapItem> selectedItems;

    private System.Collections.Generic.Stack<BeatmapItem> redoHistory;

    internal bool IsPaused;

    internal bool IsPointerInBounds;

    internal bool isAutoSaveEnabled;

    internal ComposeScreen Selection;

    private ScreenBase cursorTicker;

    internal HistoryManager TimingTool;

    internal TimingEditorScreen ObjectToolPanel;

    private LayoutManager layoutManager;

    private InputHandler inputHandler;

    private Renderer renderer;

    private SnapDialog dialogHelper;

    private const int ShutdownTimeoutMs = 5000;

    private static EditorMode lastBeatmap;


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
        GameHost.SetWindowTitle(System.IO.Path.GetFileName(BeatmapLibrary.SelectedBeatmapEntry.dnp));
        BeatmapEditorHost.Instance.fpm();
        SkinManager.ReloadBeatmapSkin();
        if (forceSkinReload)
        {
            SkinManager.iquyfdtYZhQotB7LWMs7WTuV0oUI2akgPlxllBjOxvCf();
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
        Notes = Beatmap.WdCuWKaSrLyXkCA9uz4QAZuYXliyUStjpTXh83_sFdZb;
        Notes.ForegroundLayer.d5Fev6MkLGMtoup6dNEWjmdERm00fNL1GtPu8s5bCy30 = true;
        Notes.OverlayLayer.d5Fev6MkLGMtoup6dNEWjmdERm00fNL1GtPu8s5bCy30 = true;
        // A failed load, or an empty array on the entry, opens the options dialog in its
        // non-closing form.
        if (!loaded || BeatmapLibrary.SelectedBeatmapEntry.Z4n_sQ2GSFEiJovUhwWzDYM.Length == 0)
        {
            if (Selection != null)
            {
                Selection.SetVolume(0.800000011920929);
            }
            ShowStartupDialog(false);
        }
        BeatmapLibrary.SelectedBeatmapEntry.dna = 10;
        if (BeatmapLibrary.SelectedBeatmapEntry.GAq5nwL2OlMOQROPmT1cGv4 == PlayModes.OsuMania)
        {
            // The column count is set only for mania maps, so other modes leave ColumnLayout as it
            // was.
            ColumnLayout.ColumnCount = BeatmapLibrary.SelectedBeatmapEntry.dnh;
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
            HelpOverlay.QTpcdTogB2g_H_XNpC4Azk8();
        }
        SnapCues(false, true);
        GameHost.EditorMenu.xW2hZeWS09hqSLVsouvFHeE();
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
        if (!BeatmapLibrary.SelectedBeatmapEntry.afYmC3xDi9ryI96f9YsAY_CotcEFri10uBc3TLkzqICC)
        {
            SkinManager.ReloadBeatmapSkin();
        }
        Beatmap.bTozPJnMX6WA6fhFo5Hc4ir6nmpw_WtjAvdj6D7kqYjb();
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
        rcf8kkCAJzeu07H_jVQLfZsLWyeQihQDcceUcui_segu();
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
            BeatmapLibrary.ScanFolder(BeatmapLibrary.SelectedBeatmapEntry.DZFCRWAQ99Y3VX4ZKojH181kLLhI3neFADOl4ARJviFt ? BeatmapLibrary.SelectedBeatmapEntry.htt : BeatmapLibrary.SelectedBeatmapEntry.PathPrefix);
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(Module1.sa<string>(-1515766020), Module1.rx<string>(-250579550), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                Beatmap.SIvSymKtccmHqjfqebAbNd0();
            }
        }
        // The flag is cleared whether or not the dialog returned OK.
        GameHost.ModalOpen = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void OpenEditorWindow()
    {
        bool canOpen = true;
        if (!GameHost.z_W80kTTWpC9kwa3FGjG_eg)
        {
            LoginForm loginForm = new LoginForm();
            loginForm.ShowDialog(GameHost.MainWindow);
            // Login is checked again after the dialog, so closing it without logging in blocks
            // opening.
            if (!GameHost.z_W80kTTWpC9kwa3FGjG_eg)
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
        if (BeatmapLibrary.SelectedBeatmapEntry.DZFCRWAQ99Y3VX4ZKojH181kLLhI3neFADOl4ARJviFt)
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
        saveFileDialog.FileName = GeneralHelper.WindowsFilenameStrip(BeatmapLibrary.SelectedBeatmapEntry.FTSatr1oLyHpAmr2JuDHgdA);
        DialogResult dialogResult = saveFileDialog.ShowDialog(GameHost.MainWindow);
        if (dialogResult == DialogResult.OK)
        {
            MapPackage mapPackage = BeatmapLibrary.SelectedBeatmapEntry.dph(saveFileDialog.FileName, false);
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
        if (BeatmapLibrary.SelectedBeatmapEntry.DZFCRWAQ99Y3VX4ZKojH181kLLhI3neFADOl4ARJviFt)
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
        saveFileDialog.FileName = GeneralHelper.WindowsFilenameStrip(BeatmapLibrary.SelectedBeatmapEntry.FTSatr1oLyHpAmr2JuDHgdA) + Module1.rz<string>(1171541542);
        DialogResult dialogResult = saveFileDialog.ShowDialog(GameHost.MainWindow);
        // Cleanup runs before the zip is written and whether or not the dialog was confirmed, so a
        // cancelled export can still offer to delete files.
        BeatmapEditorHost.CleanTemporaryFiles();
        if (dialogResult == DialogResult.OK)
        {
            // SharpZipLib's DefaultCodePage is static, so this code page (932, Shift-JIS) stays in
            // force for every later zip operation in the process, not just this export.
            ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 932;
            ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
            // The true argument recurses into subfolders, so the archive takes the whole map
            // folder, filtered by the last argument.
            fastZip.CreateZip(saveFileDialog.FileName, BeatmapLibrary.SelectedBeatmapEntry.PathPrefix, true, Module1.rx<string>(36536015));
            System.Windows.Forms.MessageBox.Show(Module1.ry<string>(1135001449));
        }
        GameHost.ModalOpen = false;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void CleanTemporaryFiles()
    {
        // Flagged entries are skipped, so their folder is never scanned or touched.
        if (BeatmapLibrary.SelectedBeatmapEntry.DZFCRWAQ99Y3VX4ZKojH181kLLhI3neFADOl4ARJviFt)
        {
            return;
        }
        // A missing or locked file here must not abort the cleanup scan.
        try
        {
            System.IO.File.Delete(BeatmapLibrary.SelectedBeatmapEntry.PathPrefix + Module1.sa<string>(-1469140422));
        }
        catch { }
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        // GetFiles is not recursive, so only the top level of the map folder is ever offered for
        // deletion.
        string[] files = System.IO.Directory.GetFiles(BeatmapLibrary.SelectedBeatmapEntry.PathPrefix);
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
}
