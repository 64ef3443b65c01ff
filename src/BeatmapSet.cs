using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Libraries.NetLib;

/// <summary>
/// A beatmap set the server offers for download, from a line of its search reply
/// ("set id|file name|artist|title|creator|size"), with the row that lists it and the actions of
/// the download panel.
/// </summary>
internal class BeatmapSet : IDisposable
{
    internal int SetId;

    /// <summary>
    /// The archive's file name on the server.
    /// </summary>
    internal string Filename = string.Empty;

    /// <summary>
    /// The artist.
    /// </summary>
    internal string Artist = string.Empty;

    internal string Title = string.Empty;

    /// <summary>
    /// The creator.
    /// </summary>
    internal string eio = string.Empty;

    /// <summary>
    /// Size of the archive, and of the archive without its video, in bytes.
    /// </summary>
    internal int Size;

    internal int SizeNoVideo;

    /// <summary>
    /// The set has a video, so it can also be fetched without.
    /// </summary>
    internal bool eix;

    /// <summary>
    /// The forum topic of the set, 0 when it has none.
    /// </summary>
    internal int eit;

    internal bool IsTournamentMatch;

    /// <summary>
    /// The sprites of the set's row in the search list.
    /// </summary>
    internal List<AnimatedSprite2> resultsContainer = new List<AnimatedSprite2>();

    /// <summary>
    /// The row was clicked (the set then shows in the download panel).
    /// </summary>
    internal event EventHandler OnClick;

    /// <summary>
    /// The set was taken on: its download started, or it is there already and was opened.
    /// </summary>
    internal event EventHandler huh;

    private TextButton row;

    private Vector2 rowPosition;

    internal BeatmapSet(string line)
    {
        string[] parts = line.Trim().Split('|');
        if (parts.Length > 0)
            int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out SetId);
        if (parts.Length > 1)
            Filename = parts[1];
        if (parts.Length > 2)
            Artist = parts[2];
        if (parts.Length > 3)
            Title = parts[3];
        if (parts.Length > 4)
            eio = parts[4];
        if (parts.Length > 5)
            int.TryParse(parts[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out Size);
        SizeNoVideo = Size;
    }

    /// <summary>
    /// The set is in the local library already.
    /// </summary>
    internal bool IsInLibrary
    {
        get { return LocalBeatmap != null; }
    }

    private BeatmapEntry LocalBeatmap
    {
        get
        {
            if (BeatmapLibrary.Beatmaps == null || SetId <= 0)
                return null;
            return BeatmapLibrary.Beatmaps.Find(b => b.BeatmapSetId == SetId);
        }
    }

    /// <summary>
    /// Places the row at the position in the list (it is made on the first call). True when its
    /// sprites are new and still have to be added to the list's sprites.
    /// </summary>
    internal bool PlaceRow(Vector2 position)
    {
        if (row == null)
        {
            rowPosition = position;
            string text = Artist + " - " + Title + " (" + eio + ")";
            row = new TextButton(text, position, new Vector2(600, 26), 0.9f, IsInLibrary ? Color.YellowGreen : Color.LightBlue, OnRowClicked);
            resultsContainer.AddRange(row.Buttons);
            return true;
        }
        Vector2 delta = position - rowPosition;
        rowPosition = position;
        if (delta != Vector2.Zero)
        {
            foreach (AnimatedSprite2 sprite in resultsContainer)
                sprite.Position += delta;
        }
        return false;
    }

    private void OnRowClicked(object sender, EventArgs e)
    {
        NotificationOverlay.EnqueueSetDownload(this);
        if (OnClick != null)
            OnClick(this, EventArgs.Empty);
    }

    /// <summary>
    /// The panel's first button: opens the set when it is there, else downloads it.
    /// </summary>
    internal void ejk()
    {
        BeatmapEntry local = LocalBeatmap;
        if (local == null)
        {
            StartDownload(false);
            return;
        }
        BeatmapLibrary.SelectedBeatmapEntry = local;
        GameHost.ChangeMode(GameMode.SelectPlay);
        if (huh != null)
            huh(this, EventArgs.Empty);
    }

    /// <summary>
    /// Starts the download of the set, without its video when asked.
    /// </summary>
    internal void StartDownload(bool noVideo)
    {
        NotificationOverlay.ShowWithConfirmation(this, noVideo, delegate
        {
            if (huh != null)
                huh(this, EventArgs.Empty);
        });
    }

    /// <summary>
    /// Looks up a set by a link's id through the search address; the handler gets the set as
    /// sender, or null when there is none (links to other than sets find none).
    /// </summary>
    internal static void ejj(LinkId link, string id, EventHandler handler)
    {
        if (link != LinkId.Set || string.IsNullOrEmpty(id))
        {
            handler(null, EventArgs.Empty);
            return;
        }
        StringNetRequest request = new StringNetRequest(string.Format(EndpointUrls.AboutUrl, ConfigManager.Username, ConfigManager.PasswordHash, 0, Uri.EscapeDataString(id)));
        request.onFinish += delegate(string result, Exception error)
        {
            BeatmapSet found = null;
            if (error == null && result != null)
            {
                string[] lines = result.Split('\n');
                for (int i = 1; i < lines.Length && found == null; i++)
                {
                    if (lines[i].Trim().Length == 0)
                        continue;
                    BeatmapSet set = new BeatmapSet(lines[i]);
                    if (set.SetId.ToString(CultureInfo.InvariantCulture) == id.Trim())
                        found = set;
                }
            }
            GameHost.Scheduler.Add(delegate { handler(found, EventArgs.Empty); });
        };
        NetManager.AddRequest(request);
    }

    internal void Hide()
    {
        foreach (AnimatedSprite2 sprite in resultsContainer)
            sprite.FadeOut(200);
    }

    public void Dispose()
    {
        foreach (AnimatedSprite2 sprite in resultsContainer)
            sprite.FadeOutImmediately();
        resultsContainer.Clear();
    }
}
