/*
 * Brings the selected beatmap's map package up to date on a background thread, then switches back
 * to the game mode passed to the constructor. The constructor subscribes to the host's first pass,
 * and that handler starts a thread running DoPackageUpdate and then ReturnToMode. DoPackageUpdate
 * fetches a file list from the server and downloads each listed file whose name and hash have no
 * local match. It then saves and closes the package, downloads package data and writes it to the
 * beatmap's folder path. Progress goes to the shared ticker, while notifications and the final
 * reimport are posted through GameHost.Scheduler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoTorrent.Common;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using osu_common.Libraries.Osz2;
using FileInfo = osu_common.Libraries.Osz2.FileInfo;

internal class MapDownloader : DrawableGameComponent
{
    private readonly GameMode returnMode;
    private MessageTicker ticker;

    public MapDownloader(Game game, GameMode mode)
        : base(game)
    {
        returnMode = mode;

        // The update waits for the host's first pass, and UpdateWhenFirstReady removes this
        // handler so the update thread is started only once.
        GameHost.OnFirstPass += UpdateWhenFirstReady;
        GameHost.Usage = 0;
        GameHost.CurrentPreviewState = LoadingState.Idle;
        GameHost.LoadComplete();
        ticker = new MessageTicker("" + BeatmapLibrary.SelectedBeatmapEntry.Folder);
    }

    protected override void Dispose(bool disposing)
    {
        ticker.Dispose();
        base.Dispose(disposing);
    }

    private void UpdateWhenFirstReady(object s, EventArgs e)
    {
        GameHost.OnFirstPass -= UpdateWhenFirstReady;
        // ReturnToMode follows DoPackageUpdate on the same thread, so it also runs after any of
        // that method's early returns.
        Thread updateThread = new Thread
                                  (() => {
                                              DoPackageUpdate();
                                              ReturnToMode();
                                          }) { IsBackground = true };
        updateThread.Start();
    }

    private void DoPackageUpdate()
    {
        BeatmapEntry beatmap = BeatmapLibrary.SelectedBeatmapEntry;
        if (beatmap.MapPackage == null)
            throw new Exception(@"PackageUpdater: The supplied beatmap has no MapPackage!");

        AudioEngine.Stop();
        AudioEngine.Unload();

        var fileInfo = beatmap.MapPackage.GetFileInfo();
        var package = beatmap.MapPackage;
        var requestFileList = new StringNetRequest(string.Format(EndpointUrls.StatusUrl,
                                                                 ConfigManager.Username,
                                                                 ConfigManager.PasswordHash,
                                                                 beatmap.BeatmapSetId));
        ticker.ShowMessage("Comparing package...");
        string files = null;
        // Only a successful callback sets files, so a failed or throwing request leaves it null
        // and reaches the failure check below.
        requestFileList.onFinish += (response, exception) => {if (exception == null) files = response; };
        try { requestFileList.BlockingPerform(); }
        catch { }
        // An empty reply, or one starting with -3, ends the update with a short notification and
        // leaves the package untouched.
        if (files == null || files.Trim() == "" || files.StartsWith("-3"))
        {
            string displayText = @"Failed to auto-update map.";
            GameHost.Scheduler.Add(
                () => NotificationManager.ShowNotification(displayText, Color.Cyan, 3000), 100);
            return;
        }

        // The first line holds the pipe-separated file records and the second line holds the
        // integer later passed to Pad as expectedCrc, so fewer than two lines aborts.
        string[] filesSplit = files.Split('\n');
        if (filesSplit.Length < 2)
        {
            string displayText = @"Failed to auto-update map.";
            GameHost.Scheduler.Add(
                () => NotificationManager.ShowNotification(displayText, Color.Cyan, 3000), 100);
            return;
        }
        string[] filesParts = filesSplit[0].Split('|');
        List<FileInfo> webFileInfo = new List<FileInfo>(filesParts.Length);

        ticker.ShowMessage("Comparing package.");
        //Generate file infos from the string returned from the server.
        foreach (string str in filesParts)
        {
            // Each record needs six colon-separated fields: name, offset, compressed size, hash,
            // and two DateTime binary values. A record with fewer fields aborts the update, and a
            // non-numeric number field throws from Convert.
            string[] parts = str.Split(':');
            if (parts.Length < 6)
            {
                string displayText = @"Failed to auto-update map.";
                GameHost.Scheduler.Add(
                    () => NotificationManager.ShowNotification(displayText, Color.Cyan, 3000), 100);
                return;
            }
            string filename = parts[0];
            int off = Convert.ToInt32(parts[1]);
            int sizeCompressed = Convert.ToInt32(parts[2]);
            byte[] hash = GeneralHelper.StringToByteArray(parts[3]);
            DateTime time1 = DateTime.FromBinary(Convert.ToInt64(parts[4]));
            DateTime time2 = DateTime.FromBinary(Convert.ToInt64(parts[5]));
            FileInfo item = new FileInfo(filename, off, sizeCompressed, hash, time1, time2);

            webFileInfo.Add(item);
        }

        ticker.ShowMessage("Comparing package..");
        foreach (FileInfo fi in webFileInfo)
        {
            //A remote file is missing locally when no local file has both its filename and its hash.
            if (fileInfo.FindIndex(item => (item.Filename == fi.Filename && Toolbox.ByteMatch(item.Hash, fi.Hash))) ==
                -1)
            {
                //Video files are skipped for packages without video.
                if (package.NoVideoVersion && MapPackage.IsVideoFile(fi.Filename)) continue;

                // Missing files are fetched one at a time and added to the package. The first
                // failed download ends the update before Save, so earlier additions are never
                // written.
                ticker.ShowMessage("Downloading " + fi.Filename + "....");
                string requestMapFile = string.Format(EndpointUrls.FavoritesUrl,
                                                      ConfigManager.Username,
                                                      ConfigManager.PasswordHash,
                                                      beatmap.BeatmapSetId,
                                                      fi.Filename);

                byte[] data = null;
                DataNetRequest request = new DataNetRequest(requestMapFile);
                request.onFinish += (d, e) => 
                                        {
                                            if (e == null)
                                                data = d;
                                        };
                // Exceptions from Perform are swallowed here, and only data set by a successful
                // callback counts as a download.
                try { request.Perform(); }
                catch {};
                if (data == null)
                {
                    string displayText = string.Format(@"Connection to retrieve {0} failed.", fi.Filename);

                    GameHost.Scheduler.Add
                        (() =>
                            NotificationManager.ShowNotification(displayText, Color.Cyan, 3300)
                            );
                    return;
                }

                package.AddFile(fi.Filename, data, fi.CreationTime, fi.ModifiedTime, true);
            }
        }

        // The package is saved and closed before the file at beatmap.Folder is padded and
        // overwritten below.
        ticker.ShowMessage("Saving...");
        package.Save(true);
        Osz2Factory.CloseMapPackage(package);

        ticker.ShowMessage("Downloading package...");
        var requestData = string.Format(EndpointUrls.CommentsUrl,
                            ConfigManager.Username, 
                            ConfigManager.PasswordHash, 
                            beatmap.BeatmapSetId);

        byte[] responseData = null; 
        DataNetRequest req = new DataNetRequest(requestData);
        req.onFinish += (response, exception) =>
                            {
                                if (exception == null)
                                    responseData = response;
                            };
        req.Perform();

        // Replies shorter than 60 bytes count as failed, so the file keeps the state saved above.
        if (responseData == null || responseData.Length < 60)
        {
            var displayText =
                @"Connection failed: may not have newest package version. Check your internet connection and try again soon.";
            GameHost.Scheduler.Add(
                () => { NotificationManager.ShowNotification(displayText, Color.Cyan, 3300); });
            return;
        }

        // The size is the sum of Length over the server's files. For example, with expectedCrc
        // 1000 and lengths 100 and 250, Pad receives 1350. The sum is done in int before the cast
        // to long.
        int expectedCrc = Convert.ToInt32(filesSplit[1]);

        int newDirSize = 0;

        webFileInfo.ForEach(i => newDirSize += i.Length);

        MapPackage.Pad(beatmap.Folder, webFileInfo, expectedCrc, (long)(expectedCrc + newDirSize));

        //Done. Write the file to the disk.
        {
            // FileMode.Open writes from the start of the existing file without truncating it, so
            // any bytes past responseData's length remain as Pad left them.
            using(FileStream outStream = File.Open(beatmap.Folder, FileMode.Open, FileAccess.Write))
            outStream.Write(responseData, 0, responseData.Length);
        }

        // The reimport and the DeletedFiles entry for the folder's full path run together on the
        // host scheduler, after the write has finished.
        GameHost.Scheduler.Add
            (() =>
                {
                    BeatmapImportComponent.Initialize(true);
                    BeatmapLibrary.DeletedFiles.Add(Path.GetFullPath(beatmap.Folder));
                });
    }

    public override void Draw()
    {
        ticker.Reset();
        base.Draw();
    }

    public override void Update() { base.Update(); }

    /// <summary>
    /// This runs on the update thread. It clears IsFetchingRankings and switches back to the mode
    /// captured in the constructor.
    /// </summary>
    private void ReturnToMode()
    {
        BeatmapLibrary.IsFetchingRankings = false;
        GameHost.ChangeMode(returnMode);
    }

    internal static void EnablePackageUpdater() { GameHost.ChangeMode(GameMode.PackageUpdater, true); }
}
