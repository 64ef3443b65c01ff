/*
 * Moves or extracts files waiting in a drop folder into beatmap folders, has the beatmap library
 * process the changes, then returns to the game mode it came from. The constructor hooks
 * GameHost.OnFirstPass, and that handler unhooks itself and starts RunImport on a background
 * thread. RunImport may ask for confirmation with a dialog queued on GameHost.Scheduler, polling a
 * static flag until the dialog answers. The static flags pendingImport, awaitingConfirmation and
 * ready are shared by BeginImport, the import thread, the dialog callbacks and ExitImport. Mode
 * changes are queued through GameHost.Scheduler rather than made from the import thread.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using osu_common.Helpers;
using ICSharpCode.SharpZipLib.Zip;

internal partial class SongSelectionComponent : Microsoft.Xna.Framework.DrawableGameComponent
{
    private sealed partial class CompletionState
    {
        /// <summary>
        /// Settles the backup after an import: a null error keeps the beatmap's backup, and an
        /// error discards the backup file. In both cases the overlay visibility is updated
        /// afterwards.
        /// </summary>
        internal void OnImportFinished(string message, Exception error)
        {
            if (error == null)
                beatmap.ReplaceWithBackup();
            else
            {
                // A failed delete is swallowed, so a locked or missing backup file cannot stop the
                // overlay update below.
                try
                {
                    File.Delete(owner.backupFileName);
                }
                catch { }
            }

            // The overlay is shown only when eventArgs is null.
            owner.SetOverlayVisible(eventArgs == null);
        }
    }
}

internal class BeatmapImportComponent : Microsoft.Xna.Framework.DrawableGameComponent
{
    readonly GameMode returnMode;

    /// <summary>
    /// Set by BeginImport and Initialize, cleared by ExitImport, and passed to
    /// BeatmapLibrary.ProcessChanges to choose a full import.
    /// </summary>
    internal static bool pendingImport;

    MessageTicker messageTicker;

    /// <summary>
    /// Read by the import thread's wait loop and cleared by either dialog button or by
    /// ClearImportFlag on dismissal, so the loop can end.
    /// </summary>
    static bool awaitingConfirmation;

    /// <summary>
    /// Set back to true by Initialize and cleared by ExitImport once an import pass has ended.
    /// </summary>
    static bool ready = true;

    internal static bool IsReady
    {
        get { return ready; }
    }

    /// <summary>
    /// Passing skipImport = true marks the next pass as not needing an import.
    /// </summary>
    internal static void Initialize(bool skipImport = false)
    {
        pendingImport = !skipImport;
        ready = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BeatmapImportComponent(Game game, GameMode returnMode)
        : base(game)
    {
        this.returnMode = returnMode;
        // OnImportTriggered removes itself from this event, so the import thread starts only once
        // per component.
        GameHost.OnFirstPass += OnImportTriggered;
        GameHost.Usage = 0;
        GameHost.CurrentPreviewState = LoadingState.Idle;
        GameHost.LoadComplete();

        messageTicker = new MessageTicker(Module1.ry<string>(1204956655));

        if (GameHost.Hud != null)
            GameHost.Hud.DisposeBeatmapSearch();
    }

    protected override void Dispose(bool disposing)
    {
        messageTicker.Dispose();

        base.Dispose(disposing);
    }

    void OnImportTriggered(object sender, EventArgs e)
    {
        GameHost.OnFirstPass -= OnImportTriggered;

        Thread importThread = new Thread(RunImport);
        // A background thread does not keep the process alive if the game exits during a long
        // import.
        importThread.IsBackground = true;
        importThread.Start();
    }

    public override void Draw()
    {
        // The ticker is reset on every draw before the base component draws.
        messageTicker.Reset();
        base.Draw();
    }

    public override void Update()
    {
        base.Update();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void RunImport()
    {
        // -1 means the directory count was never taken, so the count restore near the end is
        // skipped.
        int oldFileCount = -1;

        // If files were just extracted or the library already tracks deletions or changed folders,
        // the directory count comparison is skipped.
        if (ExtractPendingFiles() ||
            (BeatmapLibrary.DeletedFiles.Count > 0 || BeatmapLibrary.ChangedDirectories.Count > 0))
            pendingImport = false;
        else
        {
            oldFileCount = Directory.GetDirectories(Module1.rw<string>(-1776518524)).Length + Directory.GetFiles(Module1.rw<string>(-1776518524)).Length;

            // Example: the library counts 10 beatmaps and the folder holds 12 entries, so the
            // third message is shown and pendingImport is set; a library count of 0 instead shows
            // the first message and cancels any confirmation prompt.
            if (BeatmapLibrary.BeatmapCount != oldFileCount)
            {
                if (BeatmapLibrary.BeatmapCount == 0)
                {
                    messageTicker.ShowMessage(Module1.rx<string>(-424361840));
                    awaitingConfirmation = false;
                }
                else if (BeatmapLibrary.BeatmapCount < oldFileCount)
                    messageTicker.ShowMessage(Module1.rw<string>(1077952472));
                else
                    messageTicker.ShowMessage(Module1.sa<string>(2012237562));


                pendingImport = true;
            }
            else if (BeatmapLibrary.SelectedBeatmapEntry != null && (object)BeatmapLibrary.SelectedBeatmapEntry != (object)AudioEngine.CurrentTrack)
            {
                pendingImport = true;
            }
        }

        // Library status messages go to the ticker only while this thread is working; every exit
        // path unsubscribes.
        BeatmapLibrary.StatusChanged += messageTicker.ShowMessage;

        // The prompt appears only when a caller asked for it and the library holds more than 1000
        // beatmaps.
        if (pendingImport && awaitingConfirmation && BeatmapLibrary.Beatmaps.Count > 1000)
        {
            //if we are in a major update, ask the player if they want a reimport.
            bool result = false;
            ScoreListComponent dialogWip = new ScoreListComponent(Module1.rx<string>(1709974872), false);
            // The handler is created once and cached in a static field, so the same delegate is
            // reused on later imports.
            dialogWip.Dismissed += ImportCallbacks.importedHandler ?? (ImportCallbacks.importedHandler = ImportCallbacks.Instance.ClearImportFlag);
            dialogWip.AddButton(Messages.Yes, Color.YellowGreen, delegate { result = true; awaitingConfirmation = false; });
            dialogWip.AddButton(Messages.hjr, Color.OrangeRed, delegate { result = false; awaitingConfirmation = false; });

            // The dialog is handed to GameHost.Scheduler instead of being shown from this background
            // thread.
            GameHost.Scheduler.Add(delegate { GameHost.ShowDialog(dialogWip); });

            //wait for input.
            while (awaitingConfirmation && GameHost.CurrentMode == GameMode.BeatmapImport)
                Thread.Sleep(50);

            // Closing the dialog without a button leaves result false, so the import is abandoned
            // and the mode is restored.
            if (!result)
            {
                GameHost.Scheduler.Add(ExitImport);
                BeatmapLibrary.StatusChanged -= messageTicker.ShowMessage;

                return;
            }
        }


        BeatmapLibrary.ProcessChanges(pendingImport);

        BeatmapLibrary.StatusChanged -= messageTicker.ShowMessage;
        // Restores the count measured from the folder, overwriting whatever processing left
        // behind.
        if (oldFileCount >= 0)
            BeatmapLibrary.BeatmapCount = oldFileCount;

        //clean up.
        GameHost.Scheduler.Add(ExitImport);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ExtractPendingFiles()
    {
        // Set for every archive or file handled, even when moving or extracting it failed.
        bool importRequired = false;
        //first, figure out if we need an import.
        foreach (string file in Directory.GetFiles(Module1.rw<string>(-1776518524)))
        {
            string ext = Path.GetExtension(file).ToLower();
            if (ext == Module1.ry<string>(-1913819686))
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
            else if (ext == Module1.ry<string>(55714580) || ext == Module1.rx<string>(-2021940716))
            {
                string filename = Path.GetFileName(file);

                // Example: a 60-character name is shown as its first 50 characters followed by a
                // fixed suffix; names of 50 characters or fewer are shown whole.
                messageTicker.ShowMessage(Module1.rz<string>(1482319573) + (filename.Length > 50 ? Path.GetFileName(file).Remove(50) + Module1.ry<string>(214250773) : filename));

                string beatmapFolder = Module1.ry<string>(1697395417) + Path.GetFileNameWithoutExtension(file);

                if (!Directory.Exists(beatmapFolder))
                {
                    // BeatmapCount grows only when a new folder is created, not when the file
                    // joins an existing one.
                    Directory.CreateDirectory(beatmapFolder);
                    BeatmapLibrary.BeatmapCount++; //Only update count if we really extracted a file
                }

                try
                {
                    //delete file if exists
                    if (File.Exists(beatmapFolder + Module1.rx<string>(278622316) + Path.GetFileName(file)))
                        File.Delete(beatmapFolder + Module1.rz<string>(866720028) + Path.GetFileName(file));
                }
                catch { }

                try
                {
                    // Watcher events are turned off during the move so the file system watcher
                    // does not react to this move.
                    BeatmapLibrary.Watcher.EnableRaisingEvents = false;
                    try
                    {
                        // If the move throws, the file is copied instead, which leaves the source
                        // file in the folder.
                        File.Move(Module1.sa<string>(-2043679259) + Path.GetFileName(file), beatmapFolder + Module1.sa<string>(-179084185) + Path.GetFileName(file));
                    }
                    catch
                    {
                        File.Copy(Module1.sa<string>(-2043679259) + Path.GetFileName(file), beatmapFolder + Module1.rz<string>(866720028) + Path.GetFileName(file));
                    }
                    BeatmapLibrary.Watcher.EnableRaisingEvents = true;
                }
                catch (Exception)
                {
                    NotificationManager.ShowErrorNotification(Module1.rx<string>(-1257605447) + Path.GetFileName(file) + Module1.ry<string>(1934173118));
                }

                importRequired = true;
            }
            else if (ext == Module1.rz<string>(1171541542) || ext == Module1.rw<string>(1531527963))
            {
                string strippedFilename = Path.GetFileName(file);
                // The folder name is the file name without extension, with a fixed substring
                // removed.
                string nonstrippedFilename = Path.GetFileNameWithoutExtension(file).Replace(Module1.rx<string>(-728403581), "");

                messageTicker.ShowMessage(Module1.sa<string>(2074405026) + (strippedFilename.Length > 50 ? Path.GetFileName(file).Remove(50) + Module1.ry<string>(214250773) : strippedFilename));

                //extract the zip to a temporary directory, and then merge it with the main beatmap directory to avoid conflicts with existing filenames
                string tempDirectory = Path.GetTempPath() + Module1.ry<string>(1998152778) + nonstrippedFilename;

                try
                {
                    try
                    {
                        // Up to three attempts to clear a leftover temp folder; each failure
                        // appends a fixed suffix to the path and retries, so after three failures
                        // the suffix appears three times.
                        for (int i = 3; i > 0; i--)
                        {
                            try
                            {
                                if (Directory.Exists(tempDirectory))
                                    Directory.Delete(tempDirectory, true);

                                break;
                            }
                            catch
                            {
                                tempDirectory += Module1.rz<string>(1710858098);
                            }
                        }
                    }
                    finally
                    {
                        // Runs even when every delete failed, so extraction always gets a folder.
                        if (!Directory.Exists(tempDirectory))
                            Directory.CreateDirectory(tempDirectory);
                    }

                    // Checked before extraction, so a rejected archive takes the ZipException path
                    // below and nothing is extracted.
                    EnsureEntriesStayInTarget(file);

                    FastZip fz = new FastZip();
                    // The third argument of FastZip.ExtractZip is a file filter that picks which
                    // entries are extracted.
                    fz.ExtractZip(file, tempDirectory, Module1.rw<string>(448684168));

                    FileInfo fileInfo = new FileInfo(file);
                    // File.Delete throws on read-only files, so that attribute is cleared before
                    // the archive is deleted below.
                    if ((fileInfo.Attributes & FileAttributes.ReadOnly) != 0)
                        fileInfo.Attributes &= ~FileAttributes.ReadOnly;

                    // Contents are merged into the destination folder named after the archive,
                    // after WindowsPathStrip.
                    GeneralHelper.RecursiveMove(tempDirectory, Module1.sa<string>(-2043679259) + GeneralHelper.WindowsPathStrip(nonstrippedFilename));
                    File.Delete(file);
                }
                catch (ICSharpCode.SharpZipLib.Zip.ZipException)
                {
                    NotificationManager.ShowErrorNotification(Module1.ry<string>(-970336875) + Path.GetFileName(file) + Module1.ry<string>(265690589));

                    //if zip is corrupt, move it elsewhere, so we don't try to extract it again.
                    if (!Directory.Exists(Module1.rx<string>(2040914812)))
                        Directory.CreateDirectory(Module1.rx<string>(2040914812));

                    try
                    {
                        File.Move(file, file.Replace(Module1.ry<string>(1697395417), Module1.rw<string>(79464766)));
                    }
                    catch { }

                    try
                    {
                        Directory.Delete(tempDirectory, true);
                    }
                    catch { }
                }
                catch (Exception e)
                {
                    NotificationManager.ShowErrorNotification(Module1.rw<string>(1509515424) + Path.GetFileName(file) + Module1.ry<string>(1252400508));

                    try
                    {
                        // The full exception text is written to a file; any failure to write it is
                        // ignored.
                        File.WriteAllText(Module1.rz<string>(-1058290624), e.ToString());
                    }
                    catch { }
                    if (!Directory.Exists(Module1.ry<string>(-440867333)))
                        Directory.CreateDirectory(Module1.rx<string>(2040914812));

                    try
                    {
                        File.Move(file, file.Replace(Module1.rw<string>(-1776518524), Module1.rz<string>(-1958571856)));
                    }
                    catch { }

                    try
                    {
                        Directory.Delete(tempDirectory, true);
                    }
                    catch { }
                }

                importRequired = true;
            }
        }
        return importRequired;
    }

    private static void EnsureEntriesStayInTarget(string zipFileName)
    {
        // Opens the archive only to read entry names; the finally block closes it even when an
        // entry is rejected.
        ZipFile zip = new ZipFile(zipFileName);
        try
        {
            foreach (ZipEntry entry in zip)
            {
                foreach (string part in entry.Name.Split('/', '\\'))
                {
                    // A path segment is rejected when it contains ".." and consists only of dots
                    // and spaces. Example: "maps/../x" fails on "..", while "a..b" and ". ." pass.
                    if (part.IndexOf("..") >= 0 && part.TrimEnd(' ', '.').Length == 0)
                        throw new ZipException("Entry name leaves the extraction directory: " + entry.Name);
                }
            }
        }
        finally
        {
            zip.Close();
        }
    }

    /// <summary>
    /// This runs through GameHost.Scheduler, after the import thread has finished its work.
    /// </summary>
    void ExitImport()
    {
        // Clears the import state before leaving the mode, and ready stays false until Initialize
        // runs again.
        BeatmapLibrary.IsFetchingRankings = false;
        pendingImport = false;
        ready = false;

        GameHost.ChangeMode(returnMode);
    }

    public static void BeginImport(bool askConfirmation)
    {
        // Stores the confirmation request for RunImport, then queues the switch into BeatmapImport
        // mode on the scheduler.
        awaitingConfirmation = askConfirmation;
        pendingImport = true;
        GameHost.Scheduler.Add(ImportCallbacks.completedCallback ?? (ImportCallbacks.completedCallback = ImportCallbacks.Instance.ResumeImport));
    }

    [Serializable]
    sealed class ImportCallbacks
    {
        /// <summary>
        /// A single shared instance supplies the cached delegates used by BeginImport and the
        /// confirmation dialog.
        /// </summary>
        public static readonly ImportCallbacks Instance = new ImportCallbacks();
        public static EventHandler importedHandler;
        public static VoidDelegate completedCallback;

        public ImportCallbacks()
        {
        }

        /// <summary>
        /// Lets the import thread's wait loop end when the dialog is dismissed without a button.
        /// </summary>
        internal void ClearImportFlag(object sender, EventArgs e)
        {
            awaitingConfirmation = false;
        }

        internal void ResumeImport()
        {
            // Switches to BeatmapImport mode; it is queued on the scheduler by BeginImport.
            GameHost.ChangeMode(GameMode.BeatmapImport, true);
        }
    }
}
