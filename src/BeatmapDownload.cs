/*
 * Tracks one beatmap download, from the first request until a torrent in TorrentService.Catalog
 * reports completion or the request fails. Each constructor stores the request in retryRequest and
 * either runs it at once or, if there is no scheduler yet, defers it to
 * TorrentService.StartupHook. A successful response goes to GotUploadResponse, which looks up the
 * torrent snapshot by the returned key and subscribes Update_DownloadListener to the catalog's
 * Refreshed event. Each refresh updates the sprites and progress callback until the snapshot
 * reaches 100%, and then Completed unsubscribes and reports success. Failures go through
 * RequestError, which either offers a retry dialog or ends the entry as failed.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class BeatmapDownload : DownloadEntry
{
    TorrentStatusTracker updateManager;

    /// <summary>
    /// Stays null until GotUploadResponse finds the snapshot, and Update_DownloadListener is
    /// subscribed only after that lookup.
    /// </summary>
    TorrentItem progress_Download;

    /// <summary>
    /// Kept so the Retry button in RequestError can issue the same request again.
    /// </summary>
    Action retryRequest;

    public BeatmapDownload(BeatmapSet set, bool noVideo)
        : this(set.SetId, set.Filename, set.Title, noVideo,
            noVideo ? set.SizeNoVideo : set.Size)
    {
        // Source is assigned only after the chained constructor has already sent the request.
        Source = set;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BeatmapDownload(int downloadId, string fileName, string displayName, bool noVideo, int expectedLength)
    {
        updateManager = TorrentService.Catalog;
        // The marker text is removed before the name is stored as FileName.
        bool hadPrefix = fileName.Contains("[SPB_Data]");
        if (hadPrefix)
            fileName = fileName.Replace("[SPB_Data] <MMI>", "");
        FileName = fileName;
        ExpectedLength = expectedLength;
        DisplayName = displayName;
        State = DownloadState.Downloading;

        // The delegate captures downloadId and noVideo, so a retry repeats exactly the same
        // request.
        retryRequest = delegate
        {
            BeatmapTools.RequestBeatmapDownload(downloadId, noVideo, new MagnetHandler(delegate (BeatmapTorrent torrent)
                {
                    TorrentService.FinishTorrentImport(torrent, new KeyResultCallback(GotUploadResponse));
                }));
        };
        retryRequest();
    }

    public BeatmapDownload(string url, bool localOnly)
    {
        updateManager = TorrentService.Catalog;
        State = DownloadState.Downloading;
        if (localOnly)
        {
            retryRequest = delegate { TorrentService.QueueTorrentImport(url, new KeyResultCallback(GotUploadResponse)); };
            retryRequest();
        }
        else
        {
            // Here the url itself is treated as the torrent key and passed straight to
            // GotUploadResponse.
            retryRequest = delegate { GotUploadResponse(true, url); };
            if (TorrentService.HasScheduler)
            {
                retryRequest();
            }
            else
            {
                // Without a scheduler the request waits until startup fires this hook.
                TorrentService.StartupHook += new EmptyCallback(retryRequest);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update_DownloadListener()
    {
        if (State == DownloadState.Completed)
            return;
        // Progress is on a 0 to 100 scale: at 50 the bar's X scale is 55 and the text sits 55
        // units right of the bar; at 100 the scale is 110 but the text offset is capped at 88.
        float percentage = (float)progress_Download.Progress;
        if (Sprites != null)
        {
            StatusText.Text = string.Format("{0:0.00}%", percentage);
            ProgressBar.Scale.X = percentage * 110 / 100;
            StatusText.Position = new Vector2(ProgressBar.InitialPosition.X + Math.Min(ProgressBar.Scale.X, 88), StatusText.Position.Y);
            StatusText.InitialPosition = StatusText.Position;
        }
        OnProgress.Invoke(progress_Download.Progress);
        if (percentage >= 100)
            Completed();
    }

    void Completed()
    {
        State = DownloadState.Completed;
        // Unsubscribing stops further refreshes from reporting progress after completion.
        updateManager.Refreshed -= Update_DownloadListener;
        NotificationOverlay.IsListDirty = true;
        OnComplete.Invoke(true);
    }

    void GotUploadResponse(bool success, string response)
    {
        if (!success)
            RequestError(false);
        else
        {
            // The response string is the key used to find the torrent snapshot in the catalog.
            progress_Download = updateManager.FindSnapshot(response);
            updateManager.Refreshed += Update_DownloadListener;
            State = DownloadState.Downloading;
            DisplayName = progress_Download.Location;
            if (Sprites != null)
                TitleText.Text = DisplayName;
            OnStart.Invoke();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RequestError(bool isProtocolViolation)
    {
        // Retry unsubscribes first, so the listener is not attached twice when a later success
        // subscribes it again.
        if (isProtocolViolation)
        {
            ScoreListComponent _banner = new ScoreListComponent("The Update Request Failed! Server could not be contacted or returned an erroneous response. Retry?", true);
            _banner.AddButton("Retry", Color.OrangeRed, delegate (object sender, EventArgs b)
            {
                updateManager.Refreshed -= Update_DownloadListener;
                retryRequest();
            });
            _banner.AddButton("Dismiss", Color.YellowGreen, delegate (object sender, EventArgs b)
            {

            });
            GameHost.ShowDialog(_banner);
        }
        else
        {
            // A non-protocol failure ends the entry: if a torrent was already found, it is removed
            // and the listener is detached, then a tiny progress value and a false completion are
            // reported.
            State = DownloadState.Completed;
            NotificationOverlay.IsListDirty = true;
            if (progress_Download != null)
            {
                TorrentService.RemoveTorrent(progress_Download.Manager, true);
                updateManager.Refreshed -= Update_DownloadListener;
            }
            OnProgress.Invoke(0.01);
            OnComplete.Invoke(false);
        }
    }
}
