/*
 * Holds the static state for watching another player and for sending one's own play to spectators,
 * plus a map overlay of online players. HandleReplayBundle reacts to the action in each incoming
 * bundle and starts playback through TryStartPlayback when needed. It then appends the bundle's
 * frames to InputState.ReplayScore under SyncRoot and remembers where the latest score frame sits.
 * Outgoing frames collect in FrameBuffer through AddReplayFrame and go to the server in
 * SendReplayBundle. StartSpectating and StopSpectating set SpectatedUser and tell the server.
 * TryStartPlayback switches to Play only when the watched user's beatmap is found locally, and
 * otherwise offers a download and marks the beatmap missing. PlayerDotOverlay draws a dot for each
 * cluster of users by latitude and longitude, rebuilt at most every five seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal static class SpectatorManager
{
    /// <summary>
    /// Guards SpectatedUser changes and appends to the replay frame list in HandleReplayBundle,
    /// StartSpectating, StopSpectating and TryStartPlayback.
    /// </summary>
    internal static object SyncRoot = new object();

    internal static UserPanel SpectatedUser;
    /// <summary>
    /// Set when TryStartPlayback cannot find the beatmap. While it is set, HandleReplayBundle makes
    /// no playback attempts; a NewSong bundle or StartSpectating clears it.
    /// </summary>
    private static bool missingBeatmap;
    internal static bool NeedsPlaybackReset;
    /// <summary>
    /// Index in ReplayScore.ReplayFrames of the last frame of the latest bundle that carried a
    /// nonzero score, paired with LastScoreFrame.
    /// </summary>
    internal static int ScoreFrameIndex;
    internal static osu_common.Bancho.Objects.bScoreFrame LastScoreFrame;
    internal static bool IsSpectating;
    /// <summary>
    /// Makes the first successful playback after StartSpectating enable chat once.
    /// </summary>
    private static bool startedWatching;
    internal static osu_common.Bancho.Objects.ReplayAction LastAction;

    #region Replayer Transmit

    /// <summary>
    /// Action attached to the next automatic flush in AddReplayFrame, reset to Standard after each
    /// flush.
    /// </summary>
    private static osu_common.Bancho.Objects.ReplayAction replayactionbackup = osu_common.Bancho.Objects.ReplayAction.Standard;
    internal static Queue<Score> PendingEvents = new Queue<Score>();
    public static List<UserPanel> Spectators = new List<UserPanel>();
    public static List<UserPanel> FellowSpectators = new List<UserPanel>();
    /// <summary>
    /// After each send this list is replaced with a new one rather than cleared.
    /// </summary>
    internal static List<osu_common.Bancho.Objects.bReplayFrame> FrameBuffer = new List<osu_common.Bancho.Objects.bReplayFrame>();

    /// <summary>
    /// Received a Replay Bundle from the server.
    /// </summary>
    public static void HandleReplayBundle(osu_common.Bancho.Objects.bReplayFrameBundle bundle)
    {
        switch (bundle.Action)
        {
            // Completion and Fail both only mark the replay as ended.
            case osu_common.Bancho.Objects.ReplayAction.Completion:
                InputState.ReplayEnded = true;
                break;

            case osu_common.Bancho.Objects.ReplayAction.Fail:
                InputState.ReplayEnded = true;
                break;
            case osu_common.Bancho.Objects.ReplayAction.NewSong:
                // NewSong clears the missing flag and calls TryStartPlayback with start true,
                // which resets BufferTime to 0.
                missingBeatmap = false;
                TryStartPlayback(true);
                break;
            case osu_common.Bancho.Objects.ReplayAction.Skip:
                GameplayComponent.DoSkip();
                break;

            case osu_common.Bancho.Objects.ReplayAction.Pause:
                // Pause toggles only while IsAudioReset is false, and Unpause only while it is
                // true, so a repeated action of the same kind does not flip the state back.
                if (!GameplayComponent.IsAudioReset && GameplayComponent.Instance != null)
                    GameplayComponent.Instance.TogglePause();
                break;
            case osu_common.Bancho.Objects.ReplayAction.Unpause:
                if (GameplayComponent.IsAudioReset && GameplayComponent.Instance != null)
                    GameplayComponent.Instance.TogglePause();
                break;
            case osu_common.Bancho.Objects.ReplayAction.Standard:
                break;
        }

        LastAction = bundle.Action;

        if (!missingBeatmap)
        {
            // Playback restarts when a reset was requested or no replay score exists. BufferTime
            // is set 50 ms before the first frame, so a first frame at 12000 gives 11950; an empty
            // bundle gives 1.
            if (NeedsPlaybackReset || InputState.ReplayScore == null)
            {
                if (bundle.ReplayFrames.Count > 0)
                {
                    InputState.BufferTime = bundle.ReplayFrames[0].time - 50;
                }
                else
                {
                    InputState.BufferTime = 1;
                }
                TryStartPlayback(false);
                NeedsPlaybackReset = false;
            }
        }

        lock (SyncRoot)
        {
            // Without a replay score, for example while the beatmap is missing, the bundle's
            // frames are dropped.
            if (InputState.ReplayScore != null && InputState.ReplayScore.ReplayFrames != null)
            {
                foreach (osu_common.Bancho.Objects.bReplayFrame rf in bundle.ReplayFrames)
                {
                    InputState.ReplayScore.ReplayFrames.Add(rf);
                }

                // The score frame position is refreshed when it is unset, behind the playback
                // position, or past the end of the list, and only if the bundle's score is above
                // zero. With 40 frames after appending and an index of 0, it becomes 39.
                if (ScoreFrameIndex <= 0 || ScoreFrameIndex < InputState.ReplayFrameIndex || InputState.ReplayScore.ReplayFrames.Count - 1 < ScoreFrameIndex)
                {
                    if (bundle.ScoreFrame.totalScore > 0)
                    {
                        ScoreFrameIndex = InputState.ReplayScore.ReplayFrames.Count - 1;
                        LastScoreFrame = bundle.ScoreFrame;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called to send our replaydata to the server.
    /// </summary>
    public static void AddReplayFrame(osu_common.Bancho.Objects.bReplayFrame newframe)
    {
        // While IsSpectating is false, a non-empty buffer is cleared and the new frame dropped, so
        // the buffer never holds more than one frame in that state.
        if (!IsSpectating && FrameBuffer.Count > 0)
        {
            FrameBuffer.Clear();
            return;
        }

        FrameBuffer.Add(newframe);
        // Frames are flushed in groups of 30.
        if (FrameBuffer.Count >= 30)
        {
            SendReplayBundle(replayactionbackup);
            replayactionbackup = osu_common.Bancho.Objects.ReplayAction.Standard;
        }
    }

    internal static void SendReplayBundle(osu_common.Bancho.Objects.ReplayAction data)
    {
        // Nothing is sent while IsSpectating is false or in replay mode, and FrameBuffer is left
        // as it is.
        if (!IsSpectating || InputState.ReplayMode)
            return;

        osu_common.Bancho.Objects.bScoreFrame score;

        if (data == osu_common.Bancho.Objects.ReplayAction.NewSong)
        {
            // Monitor.Enter and Exit on the list behave like a lock statement; on NewSong every
            // spectator's IsFriend flag is cleared.
            List<UserPanel> users1 = Spectators;
            Monitor.Enter((object)users1);
            try
            {
                foreach (UserPanel spectator in Spectators)
                    spectator.IsFriend = false;
            }
            finally
            {
                Monitor.Exit((object)users1);
            }
        }

        score = GameplayComponent.GetScoreFrame();
        BanchoClient.SendRequest(osu_common.Bancho.Requests.RequestType.Osu_SpectateFrames, new osu_common.Bancho.Objects.bReplayFrameBundle(FrameBuffer, data, score));
        FrameBuffer = new List<osu_common.Bancho.Objects.bReplayFrame>();
    }

    /// <summary>
    /// Stops watching a user.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void StopSpectating(bool remote)
    {
        // A remote stop during Play leaves replay mode and goes to SelectPlay if nobody is being
        // watched, or to the Menu otherwise.
        if (remote && GameHost.CurrentMode == GameMode.Play)
        {
            InputState.ReplayMode = false;
            if (SpectatedUser == null)
            {
                GameHost.ChangeMode(GameMode.SelectPlay, true);
            }
            else
            {
                GameHost.ChangeMode(GameMode.Menu, true);
            }
        }

        lock (SyncRoot)
        {
            // The server request and notification are sent only if a user was actually being
            // watched.
            if (SpectatedUser != null)
            {
                BanchoClient.SendRequest(osu_common.Bancho.Requests.RequestType.Osu_StopSpectating, null);
                NotificationManager.ShowNotification("Stopped watching " + SpectatedUser.Username, Color.Tomato, 3000);
                SpectatedUser = null;
            }
        }

        FellowSpectators.Clear();
        PendingEvents.Clear();
        InputState.BufferTime = 0;
    }

    /// <summary>
    /// Watching a user.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void StartSpectating(UserPanel user)
    {
        // Watching is refused while in a multiplayer match.
        if (MultiplayerLobbyComponent.MatchState != MultiplayerState.NotJoined)
        {
            NotificationManager.ShowNotification("User watching unsupported until osu!pixels v5.", Color.Tomato, 3000);
            return;
        }

        // Computed before the lock so the notification appears only when switching to a different
        // user; restarting on the same user, as BringBeatmap does, is silent.
        bool newTarget = user != SpectatedUser;

        lock (SyncRoot)
        {
            startedWatching = true;
            FellowSpectators.Clear();

            if (GameHost.CurrentMode == GameMode.Edit || GameHost.CurrentMode == GameMode.Play)
            {
                GameHost.ChangeMode(GameMode.Menu, true);
            }

            SpectatedUser = user;
            missingBeatmap = false;
            // Clearing the replay score makes the next incoming bundle call TryStartPlayback.
            InputState.ReplayScore = null;

            BanchoClient.SendRequest(osu_common.Bancho.Requests.RequestType.Osu_StartSpectating, new osu_common.Bancho.Objects.bInt(user.UserId));
            if (newTarget)
            {
                NotificationManager.ShowNotification("Watching " + user.Username, Color.Green, 3000);
            }
        }
    }

    /// <summary>
    /// Switches the Replayer to replay syncing from the usermanager.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TryStartPlayback(bool start)
    {
        lock (SyncRoot)
        {
            if (SpectatedUser == null)
            {
                return;
            }
            // The beatmap is looked up by the watched user's checksum.
            BeatmapEntry info = BeatmapLibrary.FindBeatmapByHash(SpectatedUser.BeatmapChecksum);
            if (info != null)
            {
                NotificationManager.ShowNotification("Found beatmap " + info.LongTitle, Color.Green, 1000);
                BeatmapLibrary.SelectedBeatmapEntry = info;
                InputState.ReplayMode = true;
                InputState.ReplayEnded = false;
                InputState.ReplayStreaming = true;
                InputState.ReplayScore = ScoreFactory.CreateForMode(SpectatedUser.PlayMode);
                InputState.ReplayScore.IsEnabled = false;
                InputState.ReplayScore.EnabledMods = SpectatedUser.CurrentMods;

                // start is true only for NewSong; otherwise the BufferTime set by
                // HandleReplayBundle is kept.
                if (start)
                {
                    InputState.BufferTime = 0;
                }

                if (startedWatching)
                {
                    ChatComponent.IsEnabled = true;
                    startedWatching = false;
                }

                GameHost.ChangeMode(GameMode.Play, true);
            }
            else if (!string.IsNullOrEmpty(SpectatedUser.StatusMessage))
            {
                // A download link needs a known set id and the Supporter permission, and it is
                // shown only if no active download or active set already matches that id;
                // otherwise an error notification quotes the status message.
                if (SpectatedUser.BeatmapSetId > 0 &&
                    (Clock<osu_common.Permissions>.Read(BanchoClient.UserPermissions) & osu_common.Permissions.Supporter) > 0)
                {
                    if (NotificationOverlay.ActiveDownloads.Find(delegate (DownloadEntry d) { return d.Source != null && d.Source.SetId == SpectatedUser.BeatmapSetId; }) == null &&
                        (NotificationOverlay.ActiveSet == null || NotificationOverlay.ActiveSet.SetId != SpectatedUser.BeatmapSetId))
                    {
                        NotificationOverlay.ShowLink(osu_common.LinkId.Set, SpectatedUser.BeatmapSetId, new EventHandler(BringBeatmap));
                    }
                }
                else
                {
                    string brimg = string.Format("Request starting missing beatmap:\n{0}", SpectatedUser.StatusMessage);
                    NotificationManager.ShowErrorNotification(brimg);
                }
                // The server is told this client cannot watch, and playback is kept off until a
                // NewSong bundle or a new StartSpectating.
                BanchoClient.SendRequest(osu_common.Bancho.Requests.RequestType.Osu_CantSpectate, null);

                missingBeatmap = true;
                InputState.ReplayMode = false;

                if (GameHost.CurrentMode == GameMode.Play)
                {
                    GameHost.ChangeMode(GameMode.Menu, true);
                }
            }
        }

        // This is not reached when SpectatedUser is null, because the early return leaves the
        // method.
        NeedsPlaybackReset = false;
    }

    /// <summary>
    /// Callback for the download link: it starts an import and then restarts watching the same
    /// user, which clears the missing flag and the replay score.
    /// </summary>
    private static void BringBeatmap(object sender, EventArgs e)
    {
        UserPanel user = SpectatedUser;
        if (user == null)
            return;
        BeatmapImportComponent.BeginImport(false);
        StartSpectating(user);
    }

    /// <summary>
    /// Discards buffered frames, sends an empty NewSong bundle if sending is allowed, then stops
    /// watching without changing mode.
    /// </summary>
    public static void ResetSpectator()
    {
        FrameBuffer = new List<osu_common.Bancho.Objects.bReplayFrame>();
        SendReplayBundle(osu_common.Bancho.Objects.ReplayAction.NewSong);
        StopSpectating(false);
    }
    #endregion
}


internal class PlayerDotOverlay : DrawableGameComponent
{
    /// <summary>
    /// Its Alpha gates both Draw and Update; at 0 the overlay does no work.
    /// </summary>
    internal SpriteManager3 Particles;
    private AnimatedSprite2 legend;
    bool _legendInitialized;
    /// <summary>
    /// Game time of the last rebuild. It starts at 0, so the first rebuild happens once
    /// GameHost.Time passes 5000.
    /// </summary>
    int lastUpdate;

    /// <summary>
    /// One entry per cluster of nearby users, and Layer counts how many more users were merged into
    /// it.
    /// </summary>
    List<PlacementInfo> georankRows = new List<PlacementInfo>();

    public PlayerDotOverlay(Game baseGame)
        : base(baseGame)
    {
        Particles = new SpriteManager3(true);
        Particles.ViewOrigin = new Vector2(0, -65);
    }

    protected override void Dispose(bool disposing)
    {
        Particles.Dispose();
        base.Dispose(disposing);
    }

    public override void Draw()
    {
        if (!_legendInitialized)
            InitializeLegend();
        if (Particles.Alpha == 0)
            return;
        Particles.DrawSprites();
        foreach (PlacementInfo row in georankRows)
        {
            // Dot alpha is Particles.Alpha times 100 times min(2, 1 + 0.08 × Layer). With Alpha 1,
            // Layer 0 gives 100, Layer 5 gives 140, and Layer 13 or more gives 200.
            GameHost.Renderer.DrawPoint(row.Position.X, row.Position.Y,
                 new Color(255, 0, 0, (byte)(Particles.Alpha * 100 * Math.Min(2, 1 + (8 * row.Layer / 100.0F)))));
        }
        base.Draw();
    }

    public override void Update()
    {
        if (Particles.Alpha == 0)
            return;

        if (GameHost.Time - lastUpdate > 5000)
            UpdateGeorankList();
        base.Update();
    }

    void UpdateGeorankList()
    {
        georankRows.Clear();

        int leftOffset = 42, topOffset = 62;
        float leftScale = 1.5416666F;
        float topScale = 1.55F;
        float CHUNKING_FACTOR = 4.0F;

        foreach (UserPanel user in BanchoClient.Users)
        {
            // Longitude and latitude map linearly onto the screen. Longitude 0 and latitude 0 give
            // about (319.5, 201.5) before WindowRatio scaling and the OffsetY shift.
            PlacementInfo row = new PlacementInfo(new Vector2(((user.Longitude + 180) * leftScale + leftOffset) * GameHost.WindowRatio,
                ((-user.Latitude + 90) * topScale + topOffset) * GameHost.WindowRatio + GameHost.OffsetY), 0);
            // A squared distance under 4 means within 2 pixels, and the user joins the first
            // matching cluster, so clusters depend on the order of users.
            PlacementInfo otherRow = georankRows.Find(delegate (PlacementInfo b) { return Vector2.DistanceSquared(b.Position, row.Position) < CHUNKING_FACTOR; });
            if (otherRow != null)
                otherRow.Layer++;
            else
                georankRows.Add(row);
        }

        lastUpdate = GameHost.Time;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void InitializeLegend()
    {
        if (_legendInitialized)
            return;

        // The legend is anchored top centre at x 320 and is added to Particles once, on the first
        // Draw.
        legend = new AnimatedSprite2(
                SkinManager.LoadTexture("GeoSmallCount"),
                FieldType.Standard, Anchor.TopCentre,
                RestartTarget.Game, new Vector2(320, 0)
                );
        legend.scaleValue = 1;
        legend.isFlipped = true;
        Particles.AddSprite(legend);

        _legendInitialized = true;
    }
}
