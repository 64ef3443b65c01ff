/*
 * Shows a side panel snapped to the right edge that lists active downloads and, on request, one
 * beatmap set with its banner, an audio preview and action buttons. Update runs every frame: it
 * expands or collapses the panel, starts waiting downloads, removes completed ones and shows at
 * most one queued set per call. Static entry points (ShowWithConfirmation, AddTracked,
 * EnqueueSetDownload, the link helpers) only change shared static state: ActiveDownloads with
 * IsListDirty, and pendingSets. Update then acts on that state, so their effects show on the next
 * frame. LayoutPanel sizes the indicator and scroll bar and draws the container, and it relies on
 * state that Update refreshes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Libraries.NetLib;
using osu.Graphics.Sprites;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal class NotificationOverlay : GameComponent
{
    /// <summary>
    /// Base height of the panel background. LayoutPanel adds 80 in OnlineSelection mode.
    /// </summary>
    private const int NOTIFICATION_HEIGHT = 270;

    private const int INDICATOR_Y = 250;
    /// <summary>
    /// Milliseconds the panel stays expanded after the last Expand call. It is also how long a
    /// completed entry's sprites take to slide off.
    /// </summary>
    private const int NOTIFICATION_FADEOUT_TIME = 800;

    /// <summary>
    /// Width of the panel column. Expanding moves every container sprite IndicatorWidth - 2 = 118
    /// px from its initial position.
    /// </summary>
    internal const int IndicatorWidth = 120;

    private const int INDICATOR_HEIGHT_WHOLE = 120;

    private const int MAX_NOTIFICATIONS = 2;
    private const int indicator_width = 50;

    internal static BeatmapSet ActiveSet;

    private static List<AnimatedSprite2> Notifications;

    /// <summary>
    /// Set whenever ActiveDownloads changes. Update then rebuilds the list layout once and clears
    /// the flag.
    /// </summary>
    internal static bool IsListDirty;

    private bool panelVisible;

    private AnimatedSprite2 indicator;

    /// <summary>
    /// GameHost.Time from which the collapse delay counts. It can lie in the future when Expand was
    /// called with was_clicked.
    /// </summary>
    private int notificationsVisibleSince;

    private bool isIdle;

    internal bool IsExpanded;

    private const int MAX_NOTIFICATIONS_PER_SCAN = 2;

    /// <summary>
    /// True only while a preview paused the main track, so StopPreview knows to resume it.
    /// </summary>
    private static bool pausedForPreview;

    private readonly ScrollBar scrollBar = new ScrollBar
        (new Rectangle(IndicatorWidth, 70, IndicatorWidth, 250), Vector2.Zero, true);

    private readonly SpriteManager3 notificationContainer = new SpriteManager3(true);

    /// <summary>
    /// Sets waiting to be shown. Update shows one per frame, and EnqueueSetDownload keeps out
    /// duplicates.
    /// </summary>
    private static readonly Queue<BeatmapSet> pendingSets = new Queue<BeatmapSet>();

    internal static List<DownloadEntry> ActiveDownloads = new List<DownloadEntry>();

    /// <summary>
    /// Audio channel of the set preview, or 0 when no preview is playing. Update, ShowSet and
    /// StopPreview read and reset it.
    /// </summary>
    private static int previewChannel = 0;

    public NotificationOverlay(Game game) : base(game)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Initialize()
    {
        // The background is the white pixel tinted black at alpha 180 and scaled to 120 x 270.
        // LayoutPanel later changes its height.
        indicator = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardSnapRight,
                Anchor.TopLeft, RestartTarget.Game, new Vector2(2, 50f), 0.68f, true, new Color(
                    0,
                    0,
                    0,
                    180))
            {
                isCulledOnScreen = true,
                isActive = true,
                scaleValue = 1.6f,
                Scale = new Vector2(IndicatorWidth, NOTIFICATION_HEIGHT)
            };

        notificationContainer.AddSprite(indicator);

        TextSprite t = new TextSprite(Module1.rz<string>(-359735889), 14.0f, new Vector2(2f, 50f),
            1f, true, Color.YellowGreen)
        {
            LayoutMode = FieldType.StandardNoScaleSnapRight,
            TextBold = true
        };

        notificationContainer.AddSprite(t);

        TextSprite t2 = new TextSprite(Module1.ry<string>(964146194), 12.0f, new Vector2(-38f, 58f),
            1f, true, Color.White)
        {
            LayoutMode = FieldType.StandardNoScaleSnapRight,
            TextBold = true
        };
        notificationContainer.AddSprite(t2);

        // Initialize must run before Update, Expand or LayoutPanel, because they use indicator and
        // the container sprites created here.
        notificationContainer.TimeShiftPending = false;

        base.Initialize();
    }

    internal void Collapse()
    {
        Expand(false);
    }

    /// <summary>
    /// Each call restarts the collapse timer, so CollapseIfExpired waits 800 ms from now. A click
    /// adds 2000 ms: an Expand(true) at Time 10000 sets 12000, and collapsing becomes possible at
    /// 12800. The slide only starts when the panel is not already expanded.
    /// </summary>
    internal void Expand(bool was_clicked)
    {
        notificationsVisibleSince = GameHost.Time;

        if (was_clicked)
            notificationsVisibleSince += 2000;

        if (IsExpanded) return;

        notificationContainer.Sprites.ForEach(delegate(AnimatedSprite2 b) { b.MoveToWithEasing(new Vector2(b.InitialPosition.X + IndicatorWidth - 2, b.InitialPosition.Y), 400, FadeDirection.In); });

        IsExpanded = true;
    }

    /// <summary>
    /// Moves every container sprite back to its initial position. It does so only when the panel is
    /// expanded and NOTIFICATION_FADEOUT_TIME has passed since notificationsVisibleSince.
    /// </summary>
    internal void CollapseIfExpired()
    {
        if (!IsExpanded || notificationsVisibleSince + NOTIFICATION_FADEOUT_TIME > GameHost.Time)
            return;

        notificationContainer.Sprites.ForEach(b => b.MoveToWithEasing(new Vector2(b.InitialPosition.X, b.InitialPosition.Y), 400, FadeDirection.In));

        IsExpanded = false;
    }

    internal void LayoutPanel(bool toDirect)
    {
        // Skips layout on the first gameplay frame, and while idle once the indicator has returned
        // to rest.
        if (GameplayComponent.IsFirstFrame || isIdle && indicator.Position == indicator.InitialPosition)
            return;

        // Scroll area height: 270 - 20 = 250, or 330 in OnlineSelection. The background is 20 px
        // taller (270 or 350), and the scroll area starts at y 70.
        float y = NOTIFICATION_HEIGHT + (GameHost.CurrentMode == GameMode.OnlineSelection ? 80 : 0) - 20;

        indicator.Scale.Y = y + 20;

        notificationContainer.ForceHitRegistration = toDirect && ActiveSet != null;
        notificationContainer.DrawSprites();

        // The scroll bar follows the indicator's snapped X, rounded up, so it slides with the
        // panel.
        scrollBar.SetBounds(new Rectangle((int)Math.Ceiling(indicator.SnappedPosition.X + 1), 70, IndicatorWidth, (int)y));

        scrollBar.Track.ForceHitRegistration = notificationContainer.ForceHitRegistration;
        // The download list track is hidden while a set is shown, since both share the column.
        scrollBar.Track.Alpha = ActiveSet == null ? 1 : 0;
        scrollBar.RefreshTrack();
    }

    public override void Update()
    {
        // Detects a preview that ended on its own, so that a paused main track is resumed.
        if (ActiveSet != null && previewChannel != 0 && !AudioEngine.IsPlaying(previewChannel))
            StopPreview();

        panelVisible = GameHost.CurrentMode == GameMode.OnlineSelection || ActiveSet != null;

        isIdle = ActiveDownloads.Count == 0 && !panelVisible;

        // Collapse calls Expand(false), so this branch keeps the panel open and restarts its
        // timer. That happens while a set or OnlineSelection is shown, or while downloads exist
        // and indicator.BlendMode contains the mouse or the cursor is right of the window.
        if (!isIdle && (panelVisible || !GameplayComponent.IsFirstFrame && (indicator.BlendMode.Contains(InputManager.MousePosition) || InputManager.CursorPosition.X > GameHost.WindowWidth)))
            Collapse();
        else
            CollapseIfExpired();

        if (IsListDirty)
        {
            int id = 0;

            // Entries in any state above Waiting count as running. Waiting entries are started
            // only while fewer than 2 are running.
            int tmpAliveNotifications = ActiveDownloads.FindAll(n => n.State > DownloadState.Waiting).Count;

            IsListDirty = false;

            for (int i = 0; i < ActiveDownloads.Count; i++)
            {
                DownloadEntry ns = ActiveDownloads[i];

                if (ns.State == DownloadState.Waiting && tmpAliveNotifications < 2)
                {
                    ns.BeginDownload();
                    tmpAliveNotifications++;
                }
                else if (ns.State == DownloadState.Completed)
                {
                    // A completed entry's sprites fade in place when the panel is open. Otherwise
                    // they move to the user panel manager, 70 px lower, and slide right by
                    // NOTIFICATION_FADEOUT_TIME while fading over 2500 ms.
                    if (ns.Sprites != null)
                        foreach (AnimatedSprite2 s in ns.Sprites)
                        {
                            if (IsExpanded)
                                s.FadeOut(300);
                            else
                            {
                                scrollBar.Track.RemoveSprite(s);
                                GameHost.UserPanelSpriteManager.AddSprite(s);
                                s.LayoutMode = FieldType.StandardSnapRight;
                                s.Position = new Vector2(2, s.Position.Y + 50 + 20);
                                s.FadeOut(2500);
                                s.MoveToWithEasing(new Vector2(IndicatorWidth, s.Position.Y), NOTIFICATION_FADEOUT_TIME, FadeDirection.In);
                            }

                            s.isFlipped = false;
                        }

                    // The decrement keeps i on the entry that shifted into this slot. Re-marking
                    // the list dirty makes the next frame lay it out again.
                    ActiveDownloads.RemoveAt(i--);
                    IsListDirty = true;
                    continue;
                }

                // Remaining entries are stacked 20 px apart, so three give y 0, 20 and 40 and a
                // content height of 60. When UpdateLayout returns true, the sprites are added to
                // the track and the panel opens with the extra 2000 ms.
                if (ns.UpdateLayout(new Vector2(0, id)))
                {
                    scrollBar.Track.AddSpriteList(ns.Sprites);
                    Expand(true);
                }

                id += 20;
            }

            scrollBar.SetContentSize(new Vector2(IndicatorWidth, id));
        }

        if (pendingSets.Count > 0)
        {
            // The current set is closed before the next queued one is shown, so only one set is on
            // screen at a time.
            if (ActiveSet != null)
                CloseActiveSet();

            ShowSet(pendingSets.Dequeue());
        }

        base.Update();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowSet(BeatmapSet set)
    {
        indicator.ChangeColourFromMarker(Color.Gray, 500);
        ActiveSet = set;

        // A fresh list replaces the previous set's sprites. CloseActiveSet fades only the sprites
        // in this list.
        Notifications = new List<AnimatedSprite2>();

        int viewedTillElement = 24;

        TextSprite textSprite = new TextSprite(set.Artist, 12.0f, new Vector2(indicator.Position.X, 50 + viewedTillElement),
                1f, true, Color.Orchid
            )
            {
                LayoutMode = FieldType.StandardNoScaleSnapRight,
                TextBold = true
            };

        Notifications.Add(textSprite);
        viewedTillElement += 12;

        textSprite = new TextSprite(set.Title, 12.0f, new Vector2(indicator.Position.X, 50 + viewedTillElement),
                1f, true, Color.White
            )
            {
                LayoutMode = FieldType.StandardNoScaleSnapRight,
                TextBold = true
            };

        Notifications.Add(textSprite);
        viewedTillElement += 12;

        textSprite = new TextSprite(Module1.sa<string>(-40922775) + set.eio, 12.0f, new Vector2(indicator.Position.X, 50 + viewedTillElement),
                1f, true, Color.White
            )
            { LayoutMode = FieldType.StandardNoScaleSnapRight };
        Notifications.Add(textSprite);

        viewedTillElement += 14;

        // The header starts textureless and transparent. Its X sits 60 px left of the indicator,
        // which centres it in the 120 px column.
        AnimatedSprite2 headerSprite = new AnimatedSprite2((SkinTexture)null, FieldType.StandardSnapRight,
            Anchor.Centre, RestartTarget.Game, new Vector2(indicator.Position.X - 60, 50 + viewedTillElement + 48),
            1f, true, Color.TransparentWhite)
        {
            ownsTexture = true,
            scaleValue = 1.2f
        };

        Notifications.Add(headerSprite);
        viewedTillElement += 100;

        DataNetRequest banner = new DataNetRequest(AppConstants.AltRootDirectory + Module1.rw<string>(1105773770) + set.SetId.ToString() + Module1.sa<string>(1908509293));

        banner.onFinish += delegate (byte[] data, Exception e)
        {
            // A failed or empty banner response leaves the header blank.
            if (e != null || data.Length == 0) return;

            // The texture work is deferred through GameHost.Scheduler rather than done inside the
            // request callback.
            GameHost.Scheduler.Add(delegate
            {
                headerSprite.Texture = SkinTexture.FromBytes(data);
                SkinManager.RegisterTexture(headerSprite.Texture);
                headerSprite.Opacity = 0;
                // Without a playing preview, the banner fades to 0.6 and zooms from 0.7 to 1.1 in
                // 300 ms, then creeps to 1.2 over 5 s.
                if (previewChannel == 0)
                {
                    headerSprite.FadeTo(0.6f, 500, FadeDirection.In);

                    headerSprite.transformations.Add(new Transformation(TransformationType.Scale,
                        0.7f, 1.1f, GameHost.Time,
                        GameHost.Time + 300, FadeDirection.In));

                    headerSprite.transformations.Add(new Transformation(TransformationType.Scale,
                        1.1f, 1.2f, GameHost.Time + 300, GameHost.Time + 5300));
                }
            });
        };

        NetManager.AddRequest(banner);

        // No preview is fetched in Play mode, so gameplay audio is never paused by it.
        if (GameHost.CurrentMode != GameMode.Play)
        {
            DataNetRequest preview = new DataNetRequest(AppConstants.AltRootDirectory + Module1.sa<string>(-1609793549) + set.SetId.ToString() + Module1.rw<string>(1588699313));
            preview.onFinish += delegate (byte[] data, Exception e)
            {
                if (e != null || data.Length == 0) return;

                GameHost.Scheduler.Add(delegate
                {
                    // Drops the preview if another set was shown or the panel closed before the
                    // audio arrived.
                    if (ActiveSet != set) return;

                    // When PlaybackStatus is 0, the main track is toggled and marked not ready.
                    // pausedForPreview lets StopPreview undo this.
                    if (AudioEngine.PlaybackStatus == 0)
                    {
                        AudioEngine.TogglePause();
                        AudioEngine.IsReady = false;
                        pausedForPreview = true;
                    }

                    // Plays at 80% of EffectVolume, truncated: 50 gives 40.
                    previewChannel = AudioEngine.PlayFromMemory(data, (int)(AudioEngine.EffectVolume * 0.8f));

                    headerSprite.FadeIn(500);
                    // Replaces any banner zoom with a pulse from the current scale to 1.25 in 300
                    // ms, then back to 1.2 over 400 ms.
                    headerSprite.transformations.RemoveAll(tr => tr.Type == TransformationType.Scale);
                    headerSprite.transformations.Add(new Transformation(TransformationType.Scale,
                        headerSprite.scaleValue, 1.25f, GameHost.Time,
                        GameHost.Time + 300, FadeDirection.In));
                    headerSprite.transformations.Add(new Transformation(TransformationType.Scale,
                        1.25f, 1.2f, GameHost.Time + 300,
                        GameHost.Time + 700, FadeDirection.Out));
                });
            };
            NetManager.AddRequest(preview);
        }

        TextButton sprite;

        sprite = new TextButton(set.IsInLibrary ? Module1.rw<string>(169272736) : Module1.rx<string>(-956585341),
            new Vector2(indicator.Position.X, 50 + viewedTillElement), new Vector2(IndicatorWidth, 20), 0.92f,
            Color.Bisque, delegate
            {
                set.ejk();
                CloseActiveSet();
            }, false, true);
        Notifications.AddRange(sprite.Buttons);

        viewedTillElement += 22;

        // The download button is offered only when the set is not in the library and eix is true.
        if (!set.IsInLibrary && set.eix)
        {
            sprite = new TextButton(Module1.sa<string>(1116302973), new Vector2(indicator.Position.X, 50 + viewedTillElement), new Vector2(IndicatorWidth, 20), 0.92f,
                Color.BlueViolet, delegate
                {
                    set.StartDownload(true);
                    CloseActiveSet();
                }, false, true);
            Notifications.AddRange(sprite.Buttons);

            viewedTillElement += 22;
        }

        sprite = new TextButton(Module1.rw<string>(1346561384), new Vector2(indicator.Position.X, 50 + viewedTillElement), new Vector2(IndicatorWidth, 20), 0.92f,
            Color.Gray, delegate { CloseActiveSet(); }, false, true);
        Notifications.AddRange(sprite.Buttons);

        viewedTillElement += 22;

        // A positive eit links the ranking page. Otherwise the replays page opens for
        // SetId.
        if (set.eit > 0)
        {
            sprite = new TextButton(Module1.rz<string>(709472489), new Vector2(indicator.Position.X, 50 + viewedTillElement), new Vector2(IndicatorWidth, 20), 0.92f,
                Color.YellowGreen, delegate
                {
                    GameHost.OpenUrl(String.Format(EndpointUrls.RankingUrl, set.eit));
                }, false, true);
            Notifications.AddRange(sprite.Buttons);
        }
        else
        {
            sprite = new TextButton(Module1.rx<string>(-576382083), new Vector2(indicator.Position.X, 50 + viewedTillElement), new Vector2(IndicatorWidth, 20), 0.92f,
                Color.YellowGreen, delegate
                {
                    GameHost.OpenUrl(String.Format(EndpointUrls.ReplaysUrl, set.SetId));
                }, false, true);
            Notifications.AddRange(sprite.Buttons);
        }

        viewedTillElement += 22;

        sprite = new TextButton(Module1.rw<string>(-1038716279), new Vector2(indicator.Position.X, 50 + viewedTillElement), new Vector2(IndicatorWidth, 20), 0.92f,
            Color.OrangeRed, delegate
            {
                GameHost.OpenUrl(String.Format(EndpointUrls.MessagesUrl, set.SetId));
            }, false, true);
        Notifications.AddRange(sprite.Buttons);

        // Each sprite fades in over 100 ms and is marked active before the container takes it.
        Notifications.ForEach(delegate (AnimatedSprite2 n) { n.FadeInFromZero(100); n.isActive = true; });
        notificationContainer.AddSpriteList(Notifications);

        // If the indicator is mid-move, the new sprites get a matching MovementX with the same
        // timing. They are shifted by the gap between the indicator's position and movement.EndVector.X,
        // so they travel with it.
        if (indicator.transformations.Count > 0)
        {
            Transformation movement = indicator.transformations.Find(tr => tr.Type == TransformationType.Movement);

            if (movement != null)
            {
                Notifications.ForEach(delegate (AnimatedSprite2 s)
                {
                    s.transformations.Add(new Transformation(TransformationType.MovementX,
                        s.InitialPosition.X, s.InitialPosition.X
                        - (indicator.Position.X - movement.EndVector.X),
                        movement.StartTime, movement.EndTime, movement.Easing
                    ));
                });
            }
        }
    }

    private static void CloseActiveSet()
    {
        StopPreview();

        Notifications.ForEach(delegate (AnimatedSprite2 s)
        {
            s.FadeOut(100);
            s.isFlipped = false;
        });

        ActiveSet = null;
    }

    private static void StopPreview()
    {
        if (previewChannel != 0)
        {
            AudioEngine.StopStream(previewChannel, true);
            previewChannel = 0;

            // Audio is restored only if the preview paused it. Play is called
            // only outside Play mode.
            if (pausedForPreview)
            {
                pausedForPreview = false;
                AudioEngine.IsReady = true;

                if (GameHost.CurrentMode != GameMode.Play)
                    AudioEngine.Play();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool ShowWithConfirmation(BeatmapSet set, bool downloadOption, ItemUpdateHandler onAdded)
    {
        if (ActiveDownloads.Find(n => n.Source.SetId == set.SetId) != null)
        {
            NotificationManager.ShowMessage(Module1.sa<string>(-565139118), 2000);
            return false;
        }

        // The close is queued through GameHost.Scheduler and happens only if this set is still the one
        // shown.
        GameHost.Scheduler.Add(delegate
        {
            if (ActiveSet == set)
                CloseActiveSet();
        });

        DownloadEntry entry = new DownloadEntry(set, downloadOption);
        AddTracked(entry);

        // onAdded gets the new entry after it is tracked. Update starts the download on a later
        // frame.
        onAdded(entry);

        return true;
    }

    public static bool AddTracked(DownloadEntry entry)
    {
        // Contains decides duplicates, and a duplicate is not added again.
        if (ActiveDownloads.Contains(entry)) return false;

        ActiveDownloads.Add(entry);
        IsListDirty = true;

        return true;
    }

    public static void ShowLink(LinkId link, int id, EventHandler onLinked)
    {
        ShowLinkWithHandler(link, id, onLinked, null);
    }

    /// <summary>
    /// Only users whose UserPermissions has the bit with value 4 get the set resolved in the
    /// overlay. Other users, and sets that fail to resolve when fallback is null, open the web link
    /// instead.
    /// </summary>
    public static void ShowLinkWithHandler(LinkId link, int id, EventHandler onLinked, EventHandler fallback)
    {
        if (((int)Clock<Permissions>.Read(BanchoClient.UserPermissions) & 4) > 0)
        {
            BeatmapSet.ejj(link, id.ToString(), delegate (object sender, EventArgs args)
            {
                BeatmapSet linked = sender as BeatmapSet;

                if (linked == null)
                {
                    if (fallback == null)
                    {
                        OpenLink(link, id);
                        return;
                    }

                    fallback(null, null);
                    return;
                }

                // A resolved set is queued for display, and onLinked is subscribed to its huh
                // event.
                EnqueueSetDownload(linked);
                linked.huh += onLinked;
            });
            return;
        }

        OpenLink(link, id);
    }

    /// <summary>
    /// Like ShowLinkWithHandler, but it resolves a URL with LinkId 4. It never opens a page itself:
    /// without permission, or when nothing resolves, only fallback runs if it was given.
    /// </summary>
    public static void OpenLinkOrPrompt(string url, EventHandler onLinked, EventHandler fallback)
    {
        if (((int)Clock<Permissions>.Read(BanchoClient.UserPermissions) & 4) > 0)
        {
            BeatmapSet.ejj((LinkId)4, url, delegate (object sender, EventArgs args)
            {
                BeatmapSet linked = sender as BeatmapSet;

                if (linked == null)
                {
                    if (fallback != null)
                        fallback(null, null);
                    return;
                }

                EnqueueSetDownload(linked);
                linked.huh += onLinked;
            });
            return;
        }

        if (fallback != null) fallback(null, null);
    }

    /// <summary>
    /// Maps LinkId 0 to 3 to URL templates with id filled in. Any other value, such as 4, opens
    /// nothing.
    /// </summary>
    private static void OpenLink(LinkId link, int id)
    {
        switch (link)
        {
            case (LinkId)1:
                GameHost.OpenUrl(string.Format(EndpointUrls.FriendsUrl, id));
                break;
            case (LinkId)0:
                GameHost.OpenUrl(string.Format(EndpointUrls.MessagesUrl, id));
                break;
            case (LinkId)3:
                GameHost.OpenUrl(string.Format(EndpointUrls.RankingUrl, id));
                break;
            case (LinkId)2:
                GameHost.OpenUrl(string.Format(EndpointUrls.ReplaysUrl, id));
                break;
        }
    }

    internal static void EnqueueSetDownload(BeatmapSet set)
    {
        // Skips sets already queued or currently shown, so repeated links do not stack the same
        // panel.
        if (!pendingSets.Contains(set) && ActiveSet != set)
            pendingSets.Enqueue(set);
    }
}
