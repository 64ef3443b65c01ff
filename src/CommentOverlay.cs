/*
 * When replay mode is on, this draws a gameplay overlay with a scrolling message banner and a
 * column of icon buttons. If the beatmap also has an online id, it adds a collapsible panel for
 * writing and viewing time-stamped comments. Initialize builds the sprite manager first, then the
 * banner and icon column, and then the panel, which takes its Y position from the comment toggle
 * icon. Fetched comments are parsed once into a list and drawn one per scheduler callback, with
 * nextCommentIndex advancing until the list runs out. Sending a comment posts the text with the
 * audio time captured at focus and disables input until Update sees five seconds of audio time
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameModes.Play.Components;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Helpers;

internal class CommentOverlay : DrawableGameComponent
{
    /// <summary>
    /// Owns every sprite the overlay draws; Draw renders it and Dispose releases it.
    /// </summary>
    private SpriteManager3 spriteManager;

    private TextBox2 commentInput;

    /// <summary>
    /// Stays null when DoubleTime is enabled, so callers such as MoveCommentsDown must check it
    /// before use.
    /// </summary>
    internal AnimatedSprite2 replayModeBadge;

    private AnimatedSprite2 stopSpectatingButton;

    /// <summary>
    /// Built only for online beatmaps; SubscribeEvents positions the whole panel from its Y, so
    /// Initialize_2 has to run first.
    /// </summary>
    private AnimatedSprite2 commentToggleButton;

    private const string DefaultInputText = "Click to add a comment at the current time!";

    /// <summary>
    /// Top, stretch and bottom pieces form one panel: UpdateInputLayout scales the stretch piece
    /// vertically and shifts the bottom piece by the same text-height offset.
    /// </summary>
    private AnimatedSprite2 panelTop;

    private AnimatedSprite2 panelStretch;

    private AnimatedSprite2 panelBottom;

    /// <summary>
    /// Flipped on each toggle click; starts false, matching the panel sprites, which are created
    /// fully transparent.
    /// </summary>
    private bool commentsVisible;

    /// <summary>
    /// Defaults to None until a target button selects one, and OnInputCommitted refuses to send
    /// while it is None.
    /// </summary>
    private CommentTargets commentTarget;

    /// <summary>
    /// Audio time captured when focusing the input pauses playback; it is sent as the comment's
    /// time and also starts the send cooldown checked in Update.
    /// </summary>
    private int inputStartTime;

    private const int TopSpawnStart = 80;

    private const int BottomSpawnStart = 420;

    private GameplayComponent gameplay;

    /// <summary>
    /// Set before the fetch is queued, so the comment list is requested at most once per overlay,
    /// whatever the request's outcome.
    /// </summary>
    private bool commentsRequested;

    private ToggleButton mapTargetButton;

    private ToggleButton songTargetButton;

    private ToggleButton replayTargetButton;

    /// <summary>
    /// Per-target totals, bumped once for each displayed comment and once for each of the user's
    /// own sent comments, and shown in the target button labels.
    /// </summary>
    private int mapCommentCount;

    private int replayCommentCount;

    private int songCommentCount;

    /// <summary>
    /// End time of the first comment in the current top stack; a later comment that starts after it
    /// restarts the stack at Y 80.
    /// </summary>
    private int topSlotEndTime;

    private int bottomSlotEndTime;

    /// <summary>
    /// Cooldown length in audio milliseconds; Update compares against the same 5000 value.
    /// </summary>
    private const int InputIdleTimeout = 5000;

    private ToggleButton showCommentsButton;

    /// <summary>
    /// Zero or negative ids count as offline maps, for which neither the comment toggle nor the
    /// panel is built.
    /// </summary>
    private bool HasOnlineBeatmap => BeatmapLibrary.SelectedBeatmapEntry.BeatmapId > 0;

    /// <summary>
    /// Every panel sprite, so the toggle can fade them together and MoveCommentsDown can shift them
    /// together.
    /// </summary>
    private List<AnimatedSprite2> overlaySprites = new List<AnimatedSprite2>();

    /// <summary>
    /// Each displayed comment text, kept so the show-comments toggle can clip or unclip them all at
    /// once.
    /// </summary>
    private List<AnimatedSprite2> commentSprites = new List<AnimatedSprite2>();

    /// <summary>
    /// Top lane Y grows downward by each scrolling comment's height and resets to 80 past 300; the
    /// bottom lane starts at 420 and shrinks upward, resetting below 300.
    /// </summary>
    private float topSpawnY = 80f;

    private float bottomSpawnY = 420f;

    private pList<TimedComment> comments = new pList<TimedComment>();

    /// <summary>
    /// -1 means the fetch reply has not been handled yet; the reply is parsed only while it is
    /// negative, and afterwards this holds the index of the next comment to show.
    /// </summary>
    private int nextCommentIndex = -1;

    public CommentOverlay(GameplayComponent a)
        : base(GameHost.Instance)
    {
        // Kept for toggling the speed override and for switching the game phase when spectating
        // stops.
        gameplay = a;
    }

    public override void Initialize()
    {
        // Created before the replay-mode check, so Draw and Dispose always have a sprite manager
        // even when nothing else is built.
        spriteManager = new SpriteManager3(true);
        spriteManager.TimeShiftPending = false;
        // Outside replay mode the method returns here, so base.Initialize is also skipped.
        if (!InputState.ReplayMode) {
            return;
        }
        Broken_0();
        Initialize_2();
        // Both Initialize_2 and this check depend on HasOnlineBeatmap, which guarantees
        // commentToggleButton exists when SubscribeEvents reads its position.
        if (HasOnlineBeatmap) {
            SubscribeEvents();
        }
        base.Initialize();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SubscribeEvents()
    {
        // The panel sits 24 above the toggle icon, with the stretch and bottom pieces 32.5 lower;
        // all start transparent and appear only when the toggle fades them in.
        panelTop = new AnimatedSprite2(SkinManager.LoadTexture("Click to add a comment at the current time!"), FieldType.StandardSnapRight, Anchor.TopRight, RestartTarget.Game, new Vector2(70f, commentToggleButton.Position.Y - 24f), 0.95f, true, Color.TransparentWhite, "cursor");
        panelTop.layoutHeight = 52;
        overlaySprites.Add(panelTop);
        spriteManager.AddSprite(panelTop);
        panelStretch = new AnimatedSprite2(SkinManager.LoadTexture("Click to add a comment at the current time!"), FieldType.StandardSnapRight, Anchor.TopRight, RestartTarget.Game, new Vector2(70f, commentToggleButton.Position.Y - 24f), 0.95f, true, Color.TransparentWhite, "cursor_flip");
        panelStretch.layoutHeight = 1;
        panelStretch.offsetY = 52;
        panelStretch.isCulledOnScreen = true;
        // The stretch piece starts at zero height and only grows once UpdateInputLayout measures
        // wrapped text.
        panelStretch.Scale = new Vector2(1f, 0f);
        panelStretch.Position.Y += 32.5f;
        overlaySprites.Add(panelStretch);
        spriteManager.AddSprite(panelStretch);
        panelBottom = new AnimatedSprite2(SkinManager.LoadTexture("Click to add a comment at the current time!"), FieldType.StandardSnapRight, Anchor.TopRight, RestartTarget.Game, new Vector2(70f, commentToggleButton.Position.Y - 24f + 32.5f), 0.95f, true, Color.TransparentWhite, "cursor");
        panelBottom.layoutHeight = 49;
        panelBottom.offsetY = 53;
        overlaySprites.Add(panelBottom);
        spriteManager.AddSprite(panelBottom);
        // The input area spans 0.625 of the top piece: for a layoutWidth of 400, panelWidth is
        // 250, the box starts 244 left of the snapped X, and it is 226 wide.
        float panelWidth = panelTop.layoutWidth * 0.625f;
        commentInput = new TextBox2("Add Comment", 12, new Vector2(panelTop.SnappedPosition.X - panelWidth + 6f, panelTop.Position.Y + 17f + 6f), panelWidth - 24f, 1f);
        commentInput.BackgroundColour = new Color(51, 197, 234, 150);
        // The input's own display is made transparent and borderless, so only the tinted
        // background shows over the panel art.
        commentInput.InputDisplay.Opacity = 0f;
        commentInput.InputDisplay.BorderWidth = 0;
        commentInput.Focused += OnInputFocused;
        // Automatic clearing is off because OnInputFocused clears only the placeholder texts,
        // which keeps any partly typed comment.
        commentInput.ClearOnFocus = false;
        commentInput.Committed += OnInputCommitted;
        commentInput.MaxLength = 80;
        // Every edit relayouts the panel, so it grows and shrinks with wrapped lines of up to 80
        // characters.
        commentInput.OnChange += delegate
        {
            UpdateInputLayout();
        };
        overlaySprites.AddRange(commentInput.Sprites);
        spriteManager.AddSpriteList(commentInput.Sprites);

        // The three target buttons sit 250, 170 and 90 left of the panel's right edge, and each
        // routes to OnTargetChanged, which keeps their states exclusive.
        mapTargetButton = new ToggleButton(spriteManager, "Add Map Comment", 0.7f, new Vector2(panelTop.SnappedPosition.X - 250f, panelTop.SnappedPosition.Y + 7f), 1f, false);
        mapTargetButton.ValueChanged += OnTargetChanged;
        mapTargetButton.SetToggleState(true);
        mapTargetButton.SoundName = "radio.song";
        overlaySprites.AddRange(mapTargetButton.Items);
        spriteManager.AddSpriteList(mapTargetButton.Items);

        songTargetButton = new ToggleButton(spriteManager, "Add Song Comment", 0.7f, new Vector2(panelTop.SnappedPosition.X - 170f, panelTop.SnappedPosition.Y + 7f), 1f, false);
        songTargetButton.ValueChanged += OnTargetChanged;
        songTargetButton.SoundName = "radio.game";
        songTargetButton.SetToggleState(true);
        overlaySprites.AddRange(songTargetButton.Items);
        spriteManager.AddSpriteList(songTargetButton.Items);

        replayTargetButton = new ToggleButton(spriteManager, "Add Replay Comment", 0.7f, new Vector2(panelTop.SnappedPosition.X - 90f, panelTop.SnappedPosition.Y + 7f), 1f, false);
        replayTargetButton.SoundName = "generic_startall";
        replayTargetButton.ValueChanged += OnTargetChanged;
        replayTargetButton.SetToggleState(true);
        // The replay target button's sprites join the panel's fade and move lists only in
        // touristic mode.
        if (InputState.CurrentScore.touristicMode) {
            overlaySprites.AddRange(replayTargetButton.Items);
            spriteManager.AddSpriteList(replayTargetButton.Items);
        }

        // Starts from the saved setting; the change handler triggers the one-time fetch, saves the
        // new value and clips every comment sprite while comments are hidden.
        showCommentsButton = new ToggleButton(spriteManager, "Add bottom comment", 0.7f, new Vector2(panelBottom.SnappedPosition.X - 250f, panelBottom.SnappedPosition.Y + 8f), 1f, ConfigManager.ShowComments);
        showCommentsButton.ValueChanged += delegate (object a, bool b)
        {
            bool allowCommenting = b;
            receieveQueuedCommentThings();
            ConfigManager.ShowComments = allowCommenting;
            commentSprites.ForEach(delegate (AnimatedSprite2 e) {
                e.isClipped = !allowCommenting;
            });
        };
        showCommentsButton.SetToggleState(true);
        overlaySprites.AddRange(showCommentsButton.Items);
        spriteManager.AddSpriteList(showCommentsButton.Items);

        // With comments already enabled, the fetch starts now instead of waiting for the toggle.
        if (ConfigManager.ShowComments) {
            receieveQueuedCommentThings();
        }
    }

    private void UpdateInputLayout()
    {
        // The offset is the text display height beyond one 13.6-unit line: at height 27.2, the
        // offset is 13.6, the stretch scale becomes 21.76 and the bottom piece moves down 13.6.
        float offset = commentInput.InputDisplay.GetInitialOffset().Y - 13.6f;
        panelStretch.Scale.Y = offset * 1.6f;
        // This is measured from InitialPosition, so repeated calls set the position instead of
        // accumulating.
        panelBottom.Position.Y = panelBottom.InitialPosition.Y + offset;
        showCommentsButton.Position = new Vector2(panelBottom.SnappedPosition.X - 250f, panelBottom.SnappedPosition.Y + 8f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTargetChanged(object sender, bool active)
    {
        // The replay target can be chosen only in touristic mode; otherwise a notification appears
        // and the current target is left unchanged.
        if (sender == replayTargetButton)
        {
            if (!InputState.CurrentScore.touristicMode)
            {
                NotificationManager.ShowNotification("TOURISTIC MODE ENABLED (Replay Comment State not allowed to be changed)", Color.Red, 4000);
            }
            else
            {
                commentTarget = CommentTargets.Replay;
            }
        }
        else if (sender == songTargetButton)
        {
            commentTarget = CommentTargets.Song;
        }
        else if (sender == mapTargetButton)
        {
            commentTarget = CommentTargets.Map;
        }
        // All three buttons are resynced so that only the one matching commentTarget is on, or
        // none while it is None.
        replayTargetButton.SetToggleState(commentTarget == CommentTargets.Replay);
        songTargetButton.SetToggleState(commentTarget == CommentTargets.Song);
        mapTargetButton.SetToggleState(commentTarget == CommentTargets.Map);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void receieveQueuedCommentThings()
    {
        // Once-only guard shared by the config check and the show-comments toggle.
        if (commentsRequested)
        {
            return;
        }
        commentsRequested = true;
        osu_common.Libraries.NetLib.FormNetRequest formNetRequest = new osu_common.Libraries.NetLib.FormNetRequest(AppConstants.RootDirectory + "Comments/send");
        formNetRequest.AddField("u", ConfigManager.Username);
        formNetRequest.AddField("h", ConfigManager.PasswordHash);
        formNetRequest.AddField("s", BeatmapLibrary.SelectedBeatmapEntry.BeatmapSetId.ToString());
        formNetRequest.AddField("b", BeatmapLibrary.SelectedBeatmapEntry.BeatmapId.ToString());
        formNetRequest.AddField("m", InputState.CurrentScore.EnabledMods.ToString(GameHost.Culture));
        formNetRequest.AddField("t", ((int)InputState.CurrentScore.PlayMode).ToString(GameHost.Culture));
        formNetRequest.AddField("a", "sjasayaaa");
        // The reply is handled through GameHost.Scheduler, so parsing and sprite scheduling run in
        // the scheduler's context rather than inside the network callback.
        formNetRequest.onFinish += delegate (string messageReceived, Exception err) {
            GameHost.Scheduler.Add(delegate {
                if (nextCommentIndex < 0)
                {
                    // Lines split on newlines and fields on tabs; a line needs at least four
                    // fields, for example "12000\tMap\thi\tred" yields time 12000 and target Map.
                    string[] array = messageReceived.Split('\n');
                    for (int i = 0; i < array.Length; i++) {
                        if (array[i].Length != 0) {
                            string[] array2 = array[i].Split('\t');
                            if (array2.Length >= 4) {
                                int result;
                                int.TryParse(array2[0], NumberStyles.Integer, GameHost.Culture, out result);
                                // An unparsable or zero time leaves result at 0, so that line is
                                // skipped.
                                if (result != 0) {
                                    CommentTargets commentTargets = (CommentTargets)Enum.Parse(typeof(CommentTargets), array2[1], true);
                                    string text = array2[2];
                                    string text2 = array2[3];
                                    comments.AddInPlace(new TimedComment(result, commentTargets, text, text2));
                                }
                            }
                        }
                    }
                    // The index is set even for an empty list so later replies are ignored, while
                    // ShowNextComment, which indexes without a bounds check, is scheduled only
                    // when at least one comment exists.
                    nextCommentIndex = 0;
                    if (comments.Count > 0)
                    {
                        GameHost.Scheduler.Add(ShowNextComment, true);
                    }
                }
            });
        };
        osu_common.Libraries.NetLib.NetManager.AddRequest(formNetRequest);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Initialize_2()
    {
        // One shared looping colour pulse, from white to pale yellow over 100 ms, is used by each
        // icon.
        Transformation e = new Transformation(Color.White, new Color(255, 247, 197), 0, 100);
        // Next icon Y, stepping by 20 per icon created, so the column packs without gaps: for an
        // online map without DoubleTime the icons sit at 85, 105 and 125.
        int num = 85;
        if (HasOnlineBeatmap) {
            commentToggleButton = new AnimatedSprite2(SkinManager.LoadTexture("circle-warn-small"), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, num), 1f, true, Color.White, "cursor");
            commentToggleButton.FadeInFromZero(500);
            commentToggleButton.LoopTransformation = e;
            commentToggleButton.hasAnimations = true;
            commentToggleButton.Completed += OnCommentToggleClicked;
            spriteManager.AddSprite(commentToggleButton);
            num += 20;
        }
        if (!ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.DoubleTime))
        {
            replayModeBadge = new AnimatedSprite2(SkinManager.LoadTexture("cursor_relax"), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, num), 1f, true, Color.White, "cursor");
            replayModeBadge.FadeInFromZero(500);
            replayModeBadge.LoopTransformation = e;
            replayModeBadge.hasAnimations = true;
            replayModeBadge.Completed += OnSpeedOverrideClicked;
            spriteManager.AddSprite(replayModeBadge);
            num += 20;
        }
        stopSpectatingButton = new AnimatedSprite2(SkinManager.LoadTexture("cursor_stop"), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, num), 1f, true, Color.White, "short-stop-stretched");
        stopSpectatingButton.FadeInFromZero(500);
        stopSpectatingButton.LoopTransformation = e;
        stopSpectatingButton.hasAnimations = true;
        // Stops spectating and moves gameplay into the spectator-exit phase.
        stopSpectatingButton.Completed += delegate (object a, EventArgs b)
        {
            SpectatorManager.StopSpectating(true);
            gameplay.CurrentState = GamePhase.ExitingSpectator;
        };
        spriteManager.AddSprite(stopSpectatingButton);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnCommentToggleClicked(object sender, EventArgs e)
    {
        // Each click fades the whole panel in or out over 100 ms and swaps the icon to match.
        commentsVisible = !commentsVisible;
        if (commentsVisible)
        {
            overlaySprites.ForEach(delegate (AnimatedSprite2 h) {
                h.FadeIn(100);
            });
            commentToggleButton.Texture = SkinManager.LoadTexture("circle-info-on");
        }
        else
        {
            overlaySprites.ForEach(delegate (AnimatedSprite2 i) {
                i.FadeOut(100);
            });
            commentToggleButton.Texture = SkinManager.LoadTexture("circle-info-off");
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Broken_0()
    {
        string format;
        // The wording and the name used depend on whether the user is spectating or playing their
        // own score.
        if (InputState.IsSpectating) {
            format = "Hi " + SpectatorManager.SpectatedUser.Username + ", this map is broken, but you'll still be able to use training mode!\nSo target " + BeatmapLibrary.SelectedBeatmapEntry.FileName;
        } else {
            format = "Hi " + InputState.CurrentScore.PlayerName + ", this map is broken, so you can't play it.\nPlease have a do for " + BeatmapLibrary.SelectedBeatmapEntry.FileName;
        }
        TextSprite text = new TextSprite(format, 13f, new Vector2(320f, 460f), Vector2.Zero, 0.4f, true, Color.White, true);
        text.isLooping = true;
        // The text fades in over 4 seconds, then scrolls from the right window edge to fully off
        // the left at Y 60.
        Transformation fm = new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time, GameHost.Time + 4000);
        text.transformations.Add(fm);
        // The pass lasts 52 ms per unit of text width, so a 500-wide message takes 26000 ms per
        // looping pass.
        fm = new Transformation(new Vector2((float)GameHost.WindowWidth, 60f), new Vector2(0f - text.GetInitialOffset().X, 60f), GameHost.Time, GameHost.Time + (int)(text.GetInitialOffset().X * 52f));
        fm.Loop = true;
        text.transformations.Add(fm);
        spriteManager.AddSprite(text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSpeedOverrideClicked(object sender, EventArgs e)
    {
        // The icon shows the state after the toggle: the "-off" texture while the override is
        // active.
        gameplay.ToggleSpeedOverride();
        if (InputState.SpeedOverride)
        {
            replayModeBadge.Texture = SkinManager.LoadTexture("cursor_relax-off");
            return;
        }
        replayModeBadge.Texture = SkinManager.LoadTexture("cursor_relax");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnInputFocused(TextBox2 sender, bool focused)
    {
        // The placeholder shown after a send, after the re-enable timeout or for empty input is
        // cleared on focus.
        if (sender.Text == "Insert comment here..." || sender.Text == DefaultInputText)
        {
            sender.Text = string.Empty;
        }
        // The shared static flag records that this overlay paused the audio, so pausing happens
        // once per edit and commit knows to resume; the captured time becomes the comment's
        // timestamp.
        if (!GameplayComponent.IsAudioReset)
        {
            AudioEngine.TogglePause();
            GameplayComponent.IsAudioReset = true;
            inputStartTime = Clock<int>.Read(AudioEngine.CurrentTime);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnInputCommitted(TextBox2 sender, bool submitted)
    {
        // A submit with no target is rejected with a message and a deselect, and nothing is sent.
        if (commentTarget == CommentTargets.None & submitted)
        {
            NotificationManager.ShowMessage("Please select a comment target before commenting!", 1500);
            commentInput.Deselect();
            return;
        }
        // An empty submit sends nothing; a non-empty one posts the text with the target, mods,
        // play mode and inputStartTime as its time.
        if (submitted && commentInput.Text.Length > 0)
        {
            osu_common.Libraries.NetLib.FormNetRequest formNetRequest = new osu_common.Libraries.NetLib.FormNetRequest(AppConstants.RootDirectory + "Comments/send");
            formNetRequest.AddField("u", ConfigManager.Username);
            formNetRequest.AddField("h", ConfigManager.PasswordHash);
            formNetRequest.AddField("s", BeatmapLibrary.SelectedBeatmapEntry.BeatmapSetId.ToString());
            formNetRequest.AddField("b", BeatmapLibrary.SelectedBeatmapEntry.BeatmapId.ToString(GameHost.Culture));
            formNetRequest.AddField("t", ((int)InputState.CurrentScore.PlayMode).ToString(GameHost.Culture));
            formNetRequest.AddField("m", InputState.CurrentScore.EnabledMods.ToString(GameHost.Culture));
            formNetRequest.AddField("target", commentTarget.ToString().ToLower());
            formNetRequest.AddField("a", "qejshdjd");
            formNetRequest.AddField("c", inputStartTime.ToString());
            formNetRequest.AddField("mybo", commentInput.Text);
            formNetRequest.onFinish += delegate {
                GameHost.Scheduler.Add(OnCommentSent);
            };
            osu_common.Libraries.NetLib.NetManager.AddRequest(formNetRequest);
            // Input stays disabled after sending until Update's cooldown re-enables it.
            commentInput.IsAcceptingInput = false;
            commentInput.Text = "Insert comment here...";
        }
        // Empty text reverts to the default prompt so the box never sits blank.
        if (commentInput.Text.Length == 0)
        {
            commentInput.Text = "Click to add a comment at the current time!";
        }
        UpdateInputLayout();
        // Audio resumes only if the focus handler paused it.
        if (GameplayComponent.IsAudioReset)
        {
            AudioEngine.TogglePause();
            GameplayComponent.IsAudioReset = false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowNextComment()
    {
        // No bounds check here; the scheduling code only calls this while nextCommentIndex is
        // below comments.Count.
        TimedComment comment = comments[nextCommentIndex];
        int num = comment.DisplayDuration;
        IncrementTargetCount(comment.Target);
        // Non-replay comments use the top lane and replay comments use the bottom lane.
        bool bl = comment.Target != CommentTargets.Replay;
        if (bl) {
            // The stack restarts when it is empty, when its first comment has ended, or when it
            // has grown past Y 300: a comment at 10000 lasting 3000 ends at 13000, one at 11000
            // stacks below it, and one at 14000 resets to 80.
            if (topSlotEndTime == 0 || topSlotEndTime < comment.Time || topSpawnY > 300f) {
                topSpawnY = 80f;
                topSlotEndTime = comment.Time + num;
            }
        }
        else if (bottomSlotEndTime == 0 || bottomSlotEndTime < comment.Time || bottomSpawnY < 300f) {
            bottomSpawnY = 420f;
            bottomSlotEndTime = comment.Time + num;
        }
        TextSprite text = new TextSprite(comment.Message, 14f, new Vector2((float)(GameHost.WindowWidth / 2), 240f), 0.8f, false, Color.White);
        text.Anchor = Anchor.TopCentre;
        text.FontFace = "default";
        text.TextBorder = true;
        text.TextShadow = true;
        bool flag = true;
        Vector2 dimensions;
        // Orange and blue senders become static pop-ups at Y 440 and 40 with durations clamped to
        // 3000–5000 (8000 becomes 5000 and 1000 becomes 3000); red, green and any other sender
        // scroll.
        switch (comment.Sender)
        {
            case "orange":
                text.TextColour = new Color(33, 246, 22);
                flag = false;
                text.TextSize = 18f;
                text.Position = new Vector2((float)(GameHost.WindowWidth / 2), 440f);
                num = Math.Min(5000, Math.Max(3000, num));
                break;
            case "blue":
                text.TextColour = new Color(51, 224, 255);
                text.TextSize = 18f;
                flag = false;
                text.Position = new Vector2((float)(GameHost.WindowWidth / 2), 40f);
                num = Math.Min(5000, Math.Max(3000, num));
                break;
            case "red":
                text.TextColour = Color.OrangeRed;
                text.TextSize = 20f;
                break;
            case "green":
                text.TextColour = new Color(255, 223, 46);
                text.TextSize = 17f;
                break;
        }
        dimensions = text.GetInitialOffset();
        text.Origin = RestartTarget.Audio;
        if (flag)
        {
            // Scrolling text enters from the right to the centre over the first third, holds, and
            // leaves to the left over the last third: with duration 3000 at time 10000, it moves
            // in over 10000–11000, holds until 12000 and moves out over 12000–13000.
            Vector2 a = new Vector2(GameHost.WindowWidth + dimensions.X / 2f, bl ? topSpawnY : bottomSpawnY);
            Vector2 vector = new Vector2((float)(GameHost.WindowWidth / 2), bl ? topSpawnY : bottomSpawnY);
            Vector2 b = new Vector2(0f - dimensions.X / 2f, bl ? topSpawnY : bottomSpawnY);
            text.transformations.Add(new Transformation(a, vector, comment.Time, comment.Time + num / 3, FadeDirection.In));
            text.transformations.Add(new Transformation(vector, b, comment.Time + num / 3 * 2, comment.Time + num, FadeDirection.Out));
            if (bl)
            {
                // The lane position moves by the text height so the next overlapping comment
                // stacks beside this one.
                topSpawnY += dimensions.Y;
            }
            else
            {
                bottomSpawnY -= dimensions.Y;
            }
        }
        else
        {
            // Pop-ups fade in over 200 ms while shrinking from 1.8 scale to 1, then fade out over
            // 100 ms once their duration ends.
            text.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, comment.Time, comment.Time + 200));
            text.transformations.Add(new Transformation(TransformationType.Scale, 1.8f, 1f, comment.Time, comment.Time + 200, FadeDirection.In));
            text.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, comment.Time + num, comment.Time + num + 100));
        }
        commentSprites.Add(text);
        spriteManager.AddSprite(text);
        // While comments are hidden, new comment sprites start clipped, matching the show-comments
        // toggle.
        if (!ConfigManager.ShowComments)
        {
            text.isClipped = true;
        }
        // Comments are queued one per scheduler pass; the button totals refresh once, after the
        // last comment.
        nextCommentIndex++;
        if (nextCommentIndex == comments.Count)
        {
            UpdateTargetCounts();
        }
        else
        {
            GameHost.Scheduler.Add(ShowNextComment, true);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateTargetCounts()
    {
        mapTargetButton.Text = string.Format("Add Map Comment ({0})", mapCommentCount);
        replayTargetButton.Text = string.Format("Add Replay Comment ({0})", replayCommentCount);
        songTargetButton.Text = string.Format("Add Song Comment ({0})", songCommentCount);
    }

    /// <summary>
    /// A None target changes no total.
    /// </summary>
    private void IncrementTargetCount(CommentTargets target)
    {
        switch (target)
        {
            case CommentTargets.Map:
                mapCommentCount++;
                break;
            case CommentTargets.Replay:
                replayCommentCount++;
                break;
            case CommentTargets.Song:
                songCommentCount++;
                break;
        }
    }

    protected override void Dispose(bool A_0)
    {
        spriteManager.Dispose();
        // commentInput is null when the panel was never built, hence the null-conditional call.
        commentInput?.Dispose();
        base.Dispose(A_0);
    }

    public override void Draw()
    {
        spriteManager.DrawSprites();
        base.Draw();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        // The cooldown is measured from the audio time captured at focus, not from the send; after
        // more than 5000 ms, input is re-enabled with the placeholder text.
        if (commentInput != null && !commentInput.IsAcceptingInput && Clock<int>.Read(AudioEngine.CurrentTime) - inputStartTime > 5000)
        {
            commentInput.Text = "Insert comment here...";
            commentInput.IsAcceptingInput = true;
        }
        base.Update();
    }

    internal void MoveCommentsDown(int offset)
    {
        // Everything moves down by a fixed 55, eased over 500 ms.
        int num = 55;
        if (replayModeBadge != null)
        {
            replayModeBadge.MoveByWithEasing(new Vector2(0f, num), 500, FadeDirection.In);
        }
        if (stopSpectatingButton != null)
        {
            stopSpectatingButton.MoveByWithEasing(new Vector2(0f, num), 500, FadeDirection.In);
        }
        if (commentToggleButton != null)
        {
            commentToggleButton.MoveByWithEasing(new Vector2(0f, num), 500, FadeDirection.In);
        }
        overlaySprites.ForEach(delegate (AnimatedSprite2 e) {
            e.MoveByWithEasing(new Vector2(0f, num), 500, FadeDirection.In);
            // Raising InitialPosition keeps the shift when UpdateInputLayout later repositions
            // pieces from their initial positions.
            e.InitialPosition.Y += num;
        });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnCommentSent()
    {
        // The user's own comment is counted at once and the button labels are refreshed.
        IncrementTargetCount(commentTarget);
        UpdateTargetCounts();
        commentInput.Text = "Comment added :D";
        NotificationManager.ShowNotification("Comment added :D! (to spam close to the start or spam in general will make people punish you so, prepare yourself)", Color.Orange, 3000);
    }
}
