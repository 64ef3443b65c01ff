/*
 * Builds the song-selection screen and runs part of its per-frame state. The constructor picks one
 * of three layouts (play, multiplayer pick or edit) from the current game mode. It then subscribes
 * to keyboard, mouse, library and connection events, creates every screen sprite in one sprite
 * manager, fills the grouping and sorting menus, and puts the earlier selection back among the
 * panels. UpdateDisplayState counts down the keyboard hold and the selection delay, and selects
 * the panel under barIndex when the delay runs out. The nested classes carry a beatmap or a cached
 * predicate into list searches, and BeatmapLoadClosure loads the selected background on another
 * thread, installing it under syncLock only if the selection is still current.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameplayElements.Beatmaps;
using osu.Graphics.Sprites;
using osu_common;

internal partial class SongSelectionComponent : DrawableGameComponent
{
    /// <summary>
    /// Starts Idle; the screen's loading phase.
    /// </summary>
    private LoadingState currentState = LoadingState.Idle;
    /// <summary>
    /// Sprites kept per list entry, owned by this component and separate from the sprite manager's
    /// own list.
    /// </summary>
    private readonly List<AnimatedSprite2> animatedEntries = new List<AnimatedSprite2>();
    /// <summary>
    /// -1 until a group is chosen.
    /// </summary>
    private int currentGroup = -1;
    private bool needsRefresh = true;
    private bool hasPendingChange = true;
    /// <summary>
    /// Index into BeatmapCollection.Nodes of the selected panel, or -1. The constructor sets it
    /// from the earlier selection, and UpdateDisplayState moves it to barIndex when the selection
    /// delay ends.
    /// </summary>
    private int selectedIndex = -1;
    private int pendingIndex = -1;
    private int hoverIndex = -1;
    private int pendingIndex2 = -1;
    private float minScrollDelta = 0.0001f;
    private int pageSize = 40;
    /// <summary>
    /// Lock shared with BeatmapLoadClosure. The loader checks isLoading, mainSound and the library
    /// selection, and installs its sprite, only while holding this lock. Any code that resets those
    /// fields must take it too, or a late texture can land on a changed selection.
    /// </summary>
    private object syncLock = new object();
    /// <summary>
    /// Sprites waiting to be added, guarded by syncLock where they are touched from another thread.
    /// </summary>
    private List<AnimatedSprite2> pendingSprites = new List<AnimatedSprite2>();

    /// <summary>
    /// Cleared while a dialog or mode change holds the screen; list clicks are ignored until
    /// Initialize or the dialog countdown sets it again.
    /// </summary>
    internal static bool IsInitialized;

    // What the screen was opened for: play (canEdit), a multiplayer pick (isMatchSetup), or neither
    // (edit).
    private bool canEdit;
    /// <summary>
    /// Set when the screen opened in multiplayer selection mode. It removes the edit-mode reset of
    /// mods, the fadeOutSound button, the local user's sprites and the menu buttons.
    /// </summary>
    private bool isMatchSetup;
    /// <summary>
    /// The entry selected when the screen opened, put back when leaving for match setup.
    /// </summary>
    private BeatmapEntry previewMode;
    /// <summary>
    /// Where the mouse scrolls the list and hover-selects.
    /// </summary>
    private Rectangle previewBounds;
    /// <summary>
    /// Online rankings are shown instead of local scores.
    /// </summary>
    private bool isCached;
    /// <summary>
    /// Set when the library has nothing to show.
    /// </summary>
    private bool hasNoBeatmaps;
    /// <summary>
    /// Set when the connection comes up, so the next update turns online rankings on.
    /// </summary>
    private bool introFinished;
    /// <summary>
    /// Set when the selected entry's online status arrives, so the next update rebuilds the page.
    /// </summary>
    private bool hasDetached;
    /// <summary>
    /// Background thread for the audio preview, if one is running.
    /// </summary>
    private System.Threading.Thread previewThread;
    /// <summary>
    /// Cleared when a background or preview must be loaded for the selection again.
    /// </summary>
    private bool isPlayReady;
    /// <summary>
    /// While set, BeatmapLoadClosure throws away any texture it has just loaded.
    /// </summary>
    private bool isLoading;
    private bool hasFailed;
    /// <summary>
    /// Time of the last selection change.
    /// </summary>
    private int frameCount;
    /// <summary>
    /// The backup name of a beatmap file whose update is downloading.
    /// </summary>
    private string backupFileName;

    // Sprites of the screen.
    private SpriteManager3 audioSample;
    /// <summary>
    /// Skin texture loaded first in the constructor, with the same options as the button images.
    /// </summary>
    private SkinTexture topIcon;
    /// <summary>
    /// Texture of bottomSound.
    /// </summary>
    private SkinTexture exitState;
    private SkinTexture centerIcon;
    private SkinTexture enterState;
    /// <summary>
    /// Toggle icon shown when the expanded view is on.
    /// </summary>
    private SkinTexture checkedIcon;
    /// <summary>
    /// Toggle icon shown when the expanded view is off.
    /// </summary>
    private SkinTexture rightIcon;
    /// <summary>
    /// Title text at the top left; the constructor measures it once with GetInitialOffset right
    /// after creating it.
    /// </summary>
    private TextSprite headerSprite;
    private TextSprite positionSetter;
    private TextSprite footerSprite;
    private TextSprite beatmapInfoLabel;
    private TextSprite balanceSetter;
    private TextSprite elapsedSetter;
    private TextSprite durationSetter;
    private TextSprite resizeSetter;
    private TextSprite scrollSetter;
    /// <summary>
    /// The active mods' names; its Lifetime holds the mods it shows.
    /// </summary>
    private TextSprite overlayRender;
    /// <summary>
    /// Centred at (12, 12) and created fully transparent.
    /// </summary>
    private AnimatedSprite2 bottomSound;
    /// <summary>
    /// A white pixel scaled to the window's size, starting transparent, so it can cover the whole
    /// window.
    /// </summary>
    private AnimatedSprite2 highlightSprite;
    /// <summary>
    /// In play and multiplayer modes, the overlay copy of the button at (178, 426) whose Completed
    /// event closes the screen.
    /// </summary>
    private AnimatedSprite2 playSound;
    private AnimatedSprite2 volumeSound;
    private AnimatedSprite2 stopSound;
    private AnimatedSprite2 fadeOutSound;
    private AnimatedSprite2 dividerSound;
    private AnimatedSprite2 headerSound;
    /// <summary>
    /// The scroll position marker.
    /// </summary>
    private AnimatedSprite2 footerSound;
    /// <summary>
    /// The faint artwork of the play mode.
    /// </summary>
    private AnimatedSprite2 cancelSound;
    /// <summary>
    /// Expand/collapse button, the first of the row of small buttons at y = 82.
    /// </summary>
    private AnimatedSprite2 toggleButton;
    private AnimatedSprite2 infoSound;
    private AnimatedSprite2 nextPageArrow;
    private AnimatedSprite2 bannerSprite;
    private AnimatedSprite2 loadSound;
    private AnimatedSprite2 backgroundSprite;
    private AnimatedSprite2 hoverSound;
    /// <summary>
    /// The logo that starts the selected beatmap.
    /// </summary>
    private AnimatedSprite2 focusSound;
    /// <summary>
    /// The default background. BeatmapLoadClosure fades it out over 300 ms when the beatmap's own
    /// background arrives.
    /// </summary>
    private AnimatedSprite2 backgroundFader;
    private AnimatedSprite2 overlaySprite;
    /// <summary>
    /// The selected beatmap's background, once loaded.
    /// </summary>
    private AnimatedSprite2 mainSound;
    /// <summary>
    /// The online status icon of the selected beatmap.
    /// </summary>
    private AnimatedSprite2 currentSound;
    /// <summary>
    /// The score list.
    /// </summary>
    private ScrollBar animationManager;
    /// <summary>
    /// Tab row of groupings: Date, then two modes chosen by layout, then Search.
    /// </summary>
    private GroupSelector centerRenderer;
    /// <summary>
    /// Drop-down of grouping modes; its Changed event goes to HandleSelectionChanged.
    /// </summary>
    private ContextMenu firstSprite;
    /// <summary>
    /// Drop-down of sort modes; the menu item itself is passed as sender and read back as a
    /// TreeSortMode.
    /// </summary>
    private ContextMenu rightLabel;
    /// <summary>
    /// The search box. It only takes input outside a multiplayer room.
    /// </summary>
    private SearchTextBox overlay;

    // The filter rows and their settings.
    private ToggleButton filterState;
    private ToggleButton menuRowTwo;
    private ToggleButton leftPanel;
    private ToggleButton firstOptionToggle;
    private ToggleButton menuRowFive;
    /// <summary>
    /// Mutually exclusive with excludeLowRanks: switching either toggle on clears the other.
    /// </summary>
    private bool isPreviewMuted;
    private bool excludeLowRanks;
    private bool isPreviewPaused;
    private bool isExpanded;

    // Grouping and search.
    private TreeGroupMode currentGroupMode;
    /// <summary>
    /// The grouping to go back to when a search ends; None when there is none.
    /// </summary>
    private TreeGroupMode groupMode;
    private bool isSearchActive;
    /// <summary>
    /// Set on every change of the search text.
    /// </summary>
    private bool isHidden;
    /// <summary>
    /// Last search text handled; starts empty, so the first non-empty query counts as a change.
    /// </summary>
    private string lastSearchText = string.Empty;
    /// <summary>
    /// Panels shown after the filters.
    /// </summary>
    private int candidateCount;

    // The list, its scrolling and the selection.
    private int barIndex;
    /// <summary>
    /// The panel pressed on, or -1.
    /// </summary>
    private int bufferSize = -1;
    /// <summary>
    /// Time left before keyboard selection moves the list; 0 when the list follows the mouse.
    /// </summary>
    private int beatIndex;
    /// <summary>
    /// -1 when nothing is held.
    /// </summary>
    private int holdIndex = -1;
    /// <summary>
    /// Frames left of the easing applied to the rows.
    /// </summary>
    private int delayFrames;
    /// <summary>
    /// Milliseconds left before the panel under barIndex is selected; UpdateDisplayState counts it
    /// down and acts once when it reaches zero.
    /// </summary>
    private int selectionDelay;
    /// <summary>
    /// Set while the random pick runs.
    /// </summary>
    private bool isLayoutDone;
    private int retryCount;
    private int previousStatus;
    /// <summary>
    /// Countdown, after a dialog closes, before list input is taken again.
    /// </summary>
    private int seekCount;
    /// <summary>
    /// A dialog is open.
    /// </summary>
    private bool isLooping;
    /// <summary>
    /// The press moved far enough to be a drag, not a click.
    /// </summary>
    private bool isFiltered;
    private bool isAnimating;
    private bool autoPlayOnSelect;
    /// <summary>
    /// The list is being dragged.
    /// </summary>
    private bool isShuffled;
    private bool isDirty;
    /// <summary>
    /// Cursor Y of the previous frame.
    /// </summary>
    private float channelCount;
    private float nextPosition;
    /// <summary>
    /// Scroll momentum.
    /// </summary>
    private double lastPosition;
    /// <summary>
    /// Scroll position, 0 (top) to 1 (bottom).
    /// </summary>
    private float fadeProgress;
    private float progressRatio;
    private float gain;
    private int tickCount;
    private int pendingFrames;
    private int selectionMode;
    private int sampleRate;
    /// <summary>
    /// Time the cursor has rested on the selected panel.
    /// </summary>
    private double startTime;
    private ScoreNode focusedRow;
    private ScoreNode fallbackPlayer;

    /// <summary>
    /// Page of the score list shown.
    /// </summary>
    private int currentPage;

    /// <summary>
    /// Builds the whole screen in one pass. It reads the mode and the library selection first,
    /// because the layout and the later restore of the selection both depend on them. It must run
    /// on a thread that can load textures, since every skin texture is loaded here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal SongSelectionComponent(Game a)
        : base(a)
    {
        // Holds the previously selected beatmap for the panel search at the end, after
        // SelectedBeatmap itself is cleared.
        PendingBeatmap pending = new PendingBeatmap();
        this.previewMode = BeatmapLibrary.SelectedBeatmapEntry;
        // Covers x from 270 to 1270 and y from -1000 to 1000, so only the horizontal edge at x =
        // 270 really limits where the mouse counts as over the list.
        this.previewBounds = new Rectangle(270, -1000, 1000, 2000);
        // Online rankings start on only when the expanded view is on and a search query is saved;
        // an empty query keeps local scores.
        this.isCached = (ConfigManager.ExpandedView && ConfigManager.SearchQuery.Length > 0);
        this.canEdit = (GameHost.CurrentMode == GameMode.SelectPlay);
        this.isMatchSetup = (GameHost.CurrentMode == GameMode.SelectMulti);
        // Scores must be loaded before any panel is selected below, since selection reads them.
        ScoreStore.EnsureLoaded();
        if (BeatmapLibrary.SelectedBeatmapEntry != null)
        {
            // Remote scores of the selected entry are dropped so stale online rankings are not
            // shown before a new request.
            BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Clear();
        }
        // Mods and mouse buttons are reset so that no state from the previous screen carries into
        // the first frame.
        GameplayComponent.ActiveMods = null;
        InputState.LeftButtonPressed = false;
        InputState.RightButtonPressed = false;
        this.delayFrames = 200;
        this.HandleEmptySelection();
        // Only the edit layout (neither play nor multiplayer) leaves fullscreen; the other two
        // keep the window as it is.
        if (!this.canEdit && !this.isMatchSetup && GameHost.GraphicsManager.IsFullScreen)
        {
            GameHost.ToggleFullscreen();
        }
        // In play mode, a missing, unreadable or audio-less selection is replaced with the first
        // library entry that is both playable and available. Find returns null when there is none,
        // which leaves nothing selected. The other modes keep the selection as it is.
        if (BeatmapLibrary.SelectedBeatmapEntry == null || (BeatmapLibrary.SelectedBeatmapEntry != null && (!BeatmapLibrary.SelectedBeatmapEntry.IsPlayable || !BeatmapLibrary.SelectedBeatmapEntry.IsAvailable)))
        {
            if (GameHost.CurrentMode == GameMode.SelectPlay)
            {
                // The predicate is created on first use and stored in DelegateCache, so later
                // screens reuse the same delegate.
                BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(DelegateCache.BeatmapPredicate1 ?? (DelegateCache.BeatmapPredicate1 = new Predicate<BeatmapEntry>(DelegateCache.Instance.IsBeatmapFlagged)));
            }
        }
        // These are static events, so the handlers keep this component referenced for as long as
        // they stay subscribed.
        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(this.OnKeyPressed);
        InputManager.OnWheelDown += this.ScrollPanelRight;
        InputManager.OnWheelUp += this.ScrollPanelLeft;
        InputManager.OnClick += this.HandleMouseInput;
        InputManager.OnClickUp += this.OnSelectedIndexChanged;
        BeatmapLibrary.Updated += this.OnUpdateBeatmapStates;
        BanchoClient.Connected += new BanchoClient.GlobalEventHandler(this.MarkIntroFinished);
        // Every sprite of the screen goes into this one manager; depth values decide drawing order
        // within it.
        this.audioSample = new SpriteManager3(true)
        {
            CheckAnchorBounds = true
        };
        this.topIcon = SkinManager.LoadTexture(Module1.rw<string>(1415478070), true, false, true, SkinSource.All);
        this.headerSprite = new TextSprite(Module1.rx<string>(1369364445), 18f, new Vector2(21f, -3f), Vector2.Zero, 0.79f, true, Color.White, false);
        this.headerSprite.GetInitialOffset();
        this.audioSample.AddSprite(this.headerSprite);
        this.positionSetter = new TextSprite(string.Empty, 12f, new Vector2(23f, 12f), Vector2.Zero, 0.79f, true, Color.White, false);
        this.audioSample.AddSprite(this.positionSetter);
        this.footerSprite = new TextSprite(string.Empty, 12f, new Vector2(1f, 24f), Vector2.Zero, 0.79f, true, Color.White, false);
        this.audioSample.AddSprite(this.footerSprite);
        this.beatmapInfoLabel = new TextSprite(string.Empty, 12f, new Vector2(1f, 36f), Vector2.Zero, 0.79f, true, Color.White, false);
        this.audioSample.AddSprite(this.beatmapInfoLabel);
        this.balanceSetter = new TextSprite(string.Empty, 8f, new Vector2(1f, 48f), Vector2.Zero, 1f, true, Color.White, false);
        this.balanceSetter.BackgroundColour = Color.Black;
        this.audioSample.AddSprite(this.balanceSetter);
        this.exitState = SkinManager.LoadTexture(Module1.rz<string>(-37029421));
        this.centerIcon = SkinManager.LoadTexture(Module1.ry<string>(710575107));
        this.enterState = SkinManager.LoadTexture(Module1.sa<string>(-1424577695));
        // Starts invisible (transparent white) and is only drawn once something fades it in.
        this.bottomSound = new AnimatedSprite2(this.exitState, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(12f, 12f), 0.78f, true, Color.TransparentWhite);
        this.audioSample.AddSprite(this.bottomSound);
        this.highlightSprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardNoScale, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 1f, true, Color.TransparentWhite)
        {
            isCulled = true,
            isCulledOnScreen = true,
            Scale = new Vector2((float)GameHost.WindowWidth, (float)GameHost.WindowHeight)
        };
        this.audioSample.AddSprite(this.highlightSprite);
        // Each button here is two sprites at the same position. The base image (depth 0.95) is
        // added first; then the field is overwritten with a copy at depth 0.96 and alpha 1 that
        // carries the looping fade from 0.01 to 1 and the click action. Only that overlay copy
        // stays in the field.
        if (this.isMatchSetup || this.canEdit)
        {
            this.playSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1002893952), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(178f, 426f), 0.95f, true, Color.White);
            this.audioSample.AddSprite(this.playSound);
            this.playSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1050810401), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(178f, 426f), 0.96f, true, new Color(255, 255, 255, 1));
            this.playSound.LoopTransformation = new Transformation(TransformationType.Fade, 0.01f, 1f, 0, 100);
            this.playSound.hasAnimations = true;
            this.playSound.Completed += this.OnCloseRequested;
            this.audioSample.AddSprite(this.playSound);
        }
        // The base images of the volume and stop buttons are created first and added
        // stop-then-volume. Their overlays below are added in the same order, so each overlay sits
        // on its own base.
        this.volumeSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1395119332), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(226f, 426f), 0.95f, true, Color.White);
        this.stopSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1682080121), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(274f, 426f), 0.95f, true, Color.White);
        this.audioSample.AddSprite(this.stopSound);
        this.audioSample.AddSprite(this.volumeSound);
        this.volumeSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1507982328), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(226f, 426f), 0.96f, true, new Color(255, 255, 255, 1));
        this.volumeSound.LoopTransformation = new Transformation(TransformationType.Fade, 0.01f, 1f, 0, 100);
        this.volumeSound.hasAnimations = true;
        // Completing the volume overlay opens the beatmap menu.
        this.volumeSound.Completed += delegate(object sender, EventArgs args)
        {
            this.ShowBeatmapMenu();
        };
        this.stopSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-476949584), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(274f, 426f), 0.96f, true, new Color(255, 255, 255, 1));
        this.stopSound.LoopTransformation = new Transformation(TransformationType.Fade, 0.01f, 1f, 0, 100);
        this.stopSound.hasAnimations = true;
        // The stop overlay reacts to Reset rather than Completed, rearranging the filter rows with
        // animation.
        this.stopSound.Reset += this.ArrangeRowsAnimated;
        this.audioSample.AddSprite(this.stopSound);
        this.audioSample.AddSprite(this.volumeSound);
        // A transparent black white-pixel scaled to 120 x 120 at (274, 400), behind the buttons
        // (depth 0.68).
        this.dividerSound = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(274f, 400f), 0.68f, true, new Color(0, 0, 0, 0))
        {
            isCulledOnScreen = true,
            scaleValue = 1.6f,
            Scale = new Vector2(120f, 120f)
        };
        this.audioSample.AddSprite(this.dividerSound);
        // The scroll track: 3 px wide and 330 px tall from y = 72, half-transparent black.
        // footerSound is the 20 px white marker drawn just above it (0.89 over 0.88).
        this.headerSound = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardSnapRight, Anchor.TopLeft, RestartTarget.Game, new Vector2(3f, 72f), 0.88f, true, new Color(0, 0, 0, 128))
        {
            isCulledOnScreen = true,
            scaleValue = 1.6f,
            Scale = new Vector2(3f, 330f)
        };
        this.footerSound = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardSnapRight, Anchor.TopLeft, RestartTarget.Game, new Vector2(3f, 72f), 0.89f, true, new Color(255, 255, 255, 255))
        {
            isCulledOnScreen = true,
            scaleValue = 1.6f,
            Scale = new Vector2(3f, 20f)
        };
        this.audioSample.AddSprite(this.headerSound);
        this.audioSample.AddSprite(this.footerSound);
        AnimatedSprite2 arrowSprite;
        Transformation transformation;
        SkinTexture customBackground;
        AnimatedSprite2 panelSprite;
        bool hasSelectedScore;
        // In play and multiplayer layouts, a faint art sprite (alpha 70) for the current play mode
        // is centred at half the scaled width, y = 240. Standard and any other mode use the
        // default case.
        if (this.canEdit || this.isMatchSetup)
        {
            switch (GameplayComponent.PlayMode2)
            {
                case PlayModes.CatchTheBeat:
                    this.cancelSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1941184562), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.ScaledWidth / 2), 240f), 0.12f, true, new Color(255, 255, 255, 70));
                    this.audioSample.AddSprite(this.cancelSound);
                    break;
                case PlayModes.Taiko:
                    this.cancelSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1978665554), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.ScaledWidth / 2), 240f), 0.12f, true, new Color(255, 255, 255, 70));
                    this.audioSample.AddSprite(this.cancelSound);
                    break;
                case PlayModes.OsuMania:
                    this.cancelSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(344201172), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.ScaledWidth / 2), 240f), 0.12f, true, new Color(255, 255, 255, 70));
                    this.audioSample.AddSprite(this.cancelSound);
                    break;
                default:
                    this.cancelSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(2084570197), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.ScaledWidth / 2), 240f), 0.12f, true, new Color(255, 255, 255, 70));
                    this.audioSample.AddSprite(this.cancelSound);
                    break;
            }
            this.cancelSound.isCulled = true;
            // Only the play layout gets the fadeOutSound button (which requests a full reload) and
            // the local user's sprites at (328, 429).
            if (!this.isMatchSetup)
            {
                this.fadeOutSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-117525025), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(130f, 426f), 0.95f, true, Color.White);
                this.audioSample.AddSprite(this.fadeOutSound);
                this.fadeOutSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1707389881), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(130f, 426f), 0.96f, true, new Color(255, 255, 255, 1));
                this.fadeOutSound.LoopTransformation = new Transformation(TransformationType.Fade, 0.01f, 1f, 0, 100);
                this.fadeOutSound.hasAnimations = true;
                this.fadeOutSound.Completed += this.RequestFullReload;
                this.audioSample.AddSprite(this.fadeOutSound);
                GameHost.LocalUser.BuildSprites(new Vector2(328f, 429f), false, 0);
                this.audioSample.AddSpriteList(GameHost.LocalUser.Sprites);
            }
            this.checkedIcon = SkinManager.LoadTexture(Module1.ry<string>(1676679662));
            this.rightIcon = SkinManager.LoadTexture(Module1.ry<string>(1878553354));
            // The small buttons step 18 px apart from x = 142: expand at 142, refresh at 160, next
            // page at 178 and commit results at 196. The main-menu button at 214 continues the
            // same spacing.
            int buttonX = 142;
            int buttonSpacing = 18;
            // Icon and tooltip both follow ExpandedView, so the button shows the action it will
            // take.
            this.toggleButton = new AnimatedSprite2(ConfigManager.ExpandedView ? this.checkedIcon : this.rightIcon, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)buttonX, 82f), 0.95f, true, Color.White);
            this.toggleButton.Completed += this.OnToggleExpand;
            this.toggleButton.hasAnimations = true;
            this.toggleButton.assetName = (ConfigManager.ExpandedView ? Messages.CollapseTooltip : Messages.ExpandTooltip);
            // Each small button scales from 1.1 back to 1 over 50 ms when it is triggered.
            this.toggleButton.PendingTransformation = new Transformation(TransformationType.Scale, 1.1f, 1f, 0, 50);
            this.audioSample.AddSprite(this.toggleButton);
            buttonX += buttonSpacing;
            this.infoSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-1964335904)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)buttonX, 82f), 0.95f, true, Color.TransparentWhite);
            this.infoSound.Completed += this.OnRefreshRequested;
            this.infoSound.hasAnimations = true;
            this.infoSound.assetName = Messages.RefreshTooltip;
            this.infoSound.PendingTransformation = new Transformation(TransformationType.Scale, 1.1f, 1f, 0, 50);
            this.audioSample.AddSprite(this.infoSound);
            buttonX += buttonSpacing;
            this.nextPageArrow = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(1474805970)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)buttonX, 82f), 0.95f, true, Color.TransparentWhite);
            this.nextPageArrow.Completed += delegate(object sender, EventArgs args)
            {
                this.StepPageForward();
            };
            this.nextPageArrow.hasAnimations = true;
            this.nextPageArrow.assetName = Messages.NextPageTooltip;
            this.nextPageArrow.PendingTransformation = new Transformation(TransformationType.Scale, 1.1f, 1f, 0, 50);
            this.audioSample.AddSprite(this.nextPageArrow);
            buttonX += buttonSpacing;
            this.bannerSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1499737593)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)buttonX, 82f), 0.95f, true, Color.TransparentWhite);
            this.bannerSprite.Completed += delegate(object sender, EventArgs args)
            {
                this.CommitScoreResults();
            };
            this.bannerSprite.hasAnimations = true;
            this.bannerSprite.assetName = Messages.CommitResultsTooltip;
            this.bannerSprite.PendingTransformation = new Transformation(TransformationType.Scale, 1.1f, 1f, 0, 50);
            this.audioSample.AddSprite(this.bannerSprite);
        }
        else
        {
            // The edit layout always starts with no mods and shows a fixed mode sprite instead of
            // the button row.
            ModFlags.ActiveMods = Mods.None;
            AnimatedSprite2 modeSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1388403883)), new Vector2(5f, 110f), 0.5f, true, Color.White);
            this.audioSample.AddSprite(modeSprite);
        }
        this.loadSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1570411812)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(214f, 82f), 0.95f, true, Color.TransparentWhite);
        this.loadSound.Completed += ShowMainMenu;
        this.loadSound.hasAnimations = true;
        this.loadSound.assetName = Messages.MainMenuTooltip;
        this.loadSound.PendingTransformation = new Transformation(TransformationType.Scale, 1.1f, 1f, 0, 50);
        this.audioSample.AddSprite(this.loadSound);
        // Base and overlay images share (40, 450) at scale 0.4; the overlay draws above at depth
        // 0.96.
        this.backgroundSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(600918615)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 450f), 0.95f, true, Color.White)
        {
            scaleValue = 0.4f
        };
        this.audioSample.AddSprite(this.backgroundSprite);
        this.hoverSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(233589287)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 450f), 0.96f, true, Color.White);
        this.hoverSound.scaleValue = 0.4f;
        this.audioSample.AddSprite(this.hoverSound);
        // A large copy at (460, 250) is added first. The field then takes the small logo at (40,
        // 450), which starts nearly transparent, fades in on a loop and starts the selected
        // beatmap when completed.
        this.focusSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(24051230), true, false, true, SkinSource.All), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(460f, 250f), 0.5f, true, Color.White);
        this.audioSample.AddSprite(this.focusSound);
        this.focusSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-481159816)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 450f), 1f, true, new Color(255, 255, 255, 1));
        this.focusSound.Completed += this.OnLogoPressed;
        this.focusSound.hasAnimations = true;
        this.focusSound.scaleValue = 0.55f;
        this.focusSound.isDetached = true;
        this.focusSound.depth = 125;
        this.focusSound.sequenceDuration = -100;
        this.focusSound.LoopTransformation = new Transformation(TransformationType.Fade, 0.01f, 1f, 0, 100);
        // A looping arrow at (140, 455) fades in over 300 ms. Starting at time T, it moves from x
        // 140 to 165 between T+300 and T+600, and back to 140 between T+600 and T+900. Both moves
        // repeat with a 300 ms delay, and tags 2001 and 2002 tell them apart.
        arrowSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1934388253), true, false, true, SkinSource.All), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(140f, 455f), 1f, true, Color.White)
        {
            scaleValue = 0.8f
        };
        arrowSprite.FadeInFromZero(300);
        arrowSprite.isLooping = true;
        transformation = new Transformation(TransformationType.MovementX, arrowSprite.Position.X, arrowSprite.Position.X + 25f, GameHost.Time + 300, GameHost.Time + 600, FadeDirection.In)
        {
            Loop = true,
            LoopDelay = 300,
            TagNumeric = 2001
        };
        arrowSprite.transformations.Add(transformation);
        transformation = new Transformation(TransformationType.MovementX, arrowSprite.Position.X + 25f, arrowSprite.Position.X, GameHost.Time + 600, GameHost.Time + 900, FadeDirection.Out)
        {
            Loop = true,
            LoopDelay = 300,
            TagNumeric = 2002
        };
        arrowSprite.transformations.Add(transformation);
        this.audioSample.AddSprite(arrowSprite);
        // The logo overlay is added after the arrow.
        this.audioSample.AddSprite(this.focusSound);
        // The multiplayer layout has no menu buttons.
        if (!this.isMatchSetup)
        {
            MenuButtons menuButtons = new MenuButtons(new EventHandler(this.OnExitToMenu));
            this.audioSample.AddSpriteList(menuButtons.Buttons);
        }
        this.elapsedSetter = new TextSprite(string.Empty, 16f, new Vector2(0f, 73f), Vector2.Zero, 1f, true, Color.White, false);
        this.elapsedSetter.BorderColour = Color.GreenYellow;
        this.elapsedSetter.TextBold = true;
        this.audioSample.AddSprite(this.elapsedSetter);
        this.durationSetter = new TextSprite(string.Empty, 11f, new Vector2(0f, 87f), Vector2.Zero, 1f, true, Color.White, false);
        this.audioSample.AddSprite(this.durationSetter);
        // A custom background is tried only for one particular skin. Load errors are swallowed,
        // and customBackground stays null, which falls back to the default texture.
        customBackground = null;
        if (SkinManager.Current.Name == Module1.rz<string>(768103951))
        {
            try
            {
                customBackground = SkinManager.LoadTexture(Module1.sa<string>(1029750595));
            }
            catch
            {
            }
        }
        SkinTexture backgroundTexture = customBackground;
        if (customBackground == null)
        {
            backgroundTexture = SkinManager.LoadTexture(Module1.rz<string>(1565041336), true, false, true, SkinSource.All);
        }
        // The default texture is tinted (85, 143, 208); a custom one is drawn untinted. Depth 0
        // keeps it below everything else.
        this.backgroundFader = new AnimatedSprite2(backgroundTexture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0f, true, (customBackground != null) ? Color.White : new Color(85, 143, 208));
        // On widescreen, only a custom background is stretched horizontally, by a fixed factor.
        if (customBackground != null && GameHost.IsWidescreen)
        {
            this.backgroundFader.isCulledOnScreen = true;
            this.backgroundFader.Scale.X = 1.3339844f;
        }
        this.audioSample.AddSprite(this.backgroundFader);
        // Score list area: x 0 to 240, y 104 to 302.
        this.animationManager = new ScrollBar(new Rectangle(0, 104, 240, 198), Vector2.Zero, true);
        this.centerRenderer = new GroupSelector(this.audioSample, 6, new Vector2(380f, 49f), 0.87f, true, Color.Crimson, 0);
        this.firstSprite = new ContextMenu(this.audioSample, Module1.rx<string>(-772226701), new Vector2(307f, 18f))
        {
            DefaultColor = new Color(146, 195, 230)
        };
        this.rightLabel = new ContextMenu(this.audioSample, Module1.rx<string>(25958410), new Vector2(500f, 18f))
        {
            DefaultColor = new Color(174, 210, 139)
        };
        this.firstSprite.Changed += this.HandleSelectionChanged;
        // Grouping is re-applied only when the sort mode actually changes, so picking the current
        // mode again does nothing.
        this.rightLabel.Changed += delegate(object sender, EventArgs args)
        {
            TreeSortMode treeSortMode = (TreeSortMode)sender;
            if (treeSortMode != BeatmapCollection.SortMode)
            {
                BeatmapCollection.SortMode = treeSortMode;
                this.ApplyGroupMode(this.currentGroupMode, true);
            }
        };
        // Every grouping mode is listed, with underscores turned to spaces (My_Maps shows as "My
        // Maps"), except three named modes. Mania_Keys is listed only in mania mode. Search is
        // appended last with its own label.
        foreach (TreeGroupMode groupMode in Enum.GetValues(typeof(TreeGroupMode)))
        {
            string text = groupMode.ToString();
            if (!(text == Module1.sa<string>(-82912426)))
            {
                if (!(text == Module1.ry<string>(1520123052)))
                {
                    if (!(text == Module1.rx<string>(1631093256)))
                    {
                        if (groupMode != TreeGroupMode.Mania_Keys || GameplayComponent.PlayMode2 == PlayModes.OsuMania)
                        {
                            this.firstSprite.AddEntry(text.Replace('_', ' '), groupMode);
                        }
                    }
                }
            }
        }
        this.firstSprite.AddEntry(Messages.SearchLabel, TreeGroupMode.Search);
        foreach (TreeSortMode sortMode in Enum.GetValues(typeof(TreeSortMode)))
        {
            string sortText = sortMode.ToString();
            this.rightLabel.AddEntry(sortText.Replace('_', ' '), sortMode);
        }
        // Both menus' items get the same sequenceDuration of -999.
        this.firstSprite.Items.ForEach(delegate(AnimatedSprite2 item)
        {
            item.sequenceDuration = -999;
        });
        this.rightLabel.Items.ForEach(delegate(AnimatedSprite2 item)
        {
            item.sequenceDuration = -999;
        });
        // The sort menu opens showing the current sort mode.
        this.rightLabel.SetSelected(BeatmapCollection.SortMode, true);
        this.centerRenderer.AddOption(TreeGroupMode.Date.ToString().Replace('_', ' '), TreeGroupMode.Date);
        // Play and multiplayer layouts get Artist and Difficulty tabs; the edit layout gets
        // Creator and My_Maps instead.
        if (this.canEdit || this.isMatchSetup)
        {
            this.centerRenderer.AddOption(TreeGroupMode.Artist.ToString().Replace('_', ' '), TreeGroupMode.Artist);
            this.centerRenderer.AddOption(TreeGroupMode.Difficulty.ToString().Replace('_', ' '), TreeGroupMode.Difficulty);
        }
        else
        {
            this.centerRenderer.AddOption(TreeGroupMode.Creator.ToString().Replace('_', ' '), TreeGroupMode.Creator);
            this.centerRenderer.AddOption(TreeGroupMode.My_Maps.ToString().Replace('_', ' '), TreeGroupMode.My_Maps);
        }
        this.centerRenderer.AddOption(Messages.SearchLabel, TreeGroupMode.Search);
        this.centerRenderer.SelectionChanged += this.OnGroupModeChanged;
        // All five filter rows are created at the same position and scale; ArrangeRowsInstant is
        // called once they all exist.
        this.filterState = new ToggleButton(this.audioSample, Messages.MutePreviewLabel, 0.8f, new Vector2(280f, 420f), 0.82f, this.isPreviewMuted);
        // Turning mute on clears the low-rank toggle and its flag; turning it off leaves the other
        // alone. Either way the score list is rearranged.
        this.filterState.ValueChanged += delegate(object sender, bool status)
        {
            this.isPreviewMuted = status;
            if (status)
            {
                this.menuRowTwo.SetToggleState(false);
                this.excludeLowRanks = false;
            }
            this.ArrangeHitResults(false);
        };
        this.menuRowTwo = new ToggleButton(this.audioSample, Messages.ExcludeLowRanksLabel, 0.8f, new Vector2(280f, 420f), 0.82f, this.excludeLowRanks);
        this.menuRowTwo.ValueChanged += delegate(object sender, bool status)
        {
            this.excludeLowRanks = status;
            if (status)
            {
                this.filterState.SetToggleState(false);
                this.isPreviewMuted = false;
            }
            this.ArrangeHitResults(false);
        };
        this.leftPanel = new ToggleButton(this.audioSample, Messages.PausePreviewLabel, 0.8f, new Vector2(280f, 420f), 0.82f, this.isPreviewPaused);
        this.leftPanel.ValueChanged += delegate(object sender, bool status)
        {
            this.isPreviewPaused = status;
            this.ArrangeHitResults(false);
        };
        // The last two rows write straight to the saved configuration and do not rearrange
        // anything.
        this.firstOptionToggle = new ToggleButton(this.audioSample, Messages.FirstFilterOptionLabel, 0.8f, new Vector2(280f, 420f), 0.82f, ConfigManager.FirstFilterOption)
        {
            Caption = Messages.FirstFilterOptionTooltip
        };
        this.firstOptionToggle.ValueChanged += delegate(object sender, bool status)
        {
            ConfigManager.FirstFilterOption = status;
        };
        this.menuRowFive = new ToggleButton(this.audioSample, Messages.SecondFilterOptionLabel, 0.8f, new Vector2(280f, 420f), 0.82f, ConfigManager.SecondFilterOption)
        {
            Caption = Messages.SecondFilterOptionTooltip
        };
        this.menuRowFive.ValueChanged += delegate(object sender, bool status)
        {
            ConfigManager.SecondFilterOption = status;
        };
        this.ArrangeRowsInstant();
        this.resizeSetter = new TextSprite(Messages.SearchPrompt, 13f, new Vector2(220f, 54f), Vector2.Zero, 0.81f, true, Color.White, false);
        this.resizeSetter.LayoutMode = FieldType.StandardNoScaleSnapRight;
        this.resizeSetter.TextBold = true;
        this.resizeSetter.BorderColour = Color.GreenYellow;
        this.audioSample.AddSprite(this.resizeSetter);
        // The search box starts where the prompt text ends: its x is the prompt's snapped x plus
        // the prompt's measured width.
        this.overlay = new SearchTextBox(13, new Vector2(this.resizeSetter.SnappedPosition.X + this.resizeSetter.GetInitialOffset().X, 54f), 174f)
        {
            IsAcceptingInput = !ChatComponent.InMultiplayerRoom,
            DefaultText = Messages.SearchDefaultText,
            InputDisplay =
            {
                TextBold = true
            }
        };
        // A text change only sets isHidden; the text itself is read later.
        this.overlay.OnChange += delegate(TextBox2 sender, bool changed)
        {
            this.isHidden = true;
        };
        this.audioSample.AddSpriteList(this.overlay.Sprites);
        this.scrollSetter = new TextSprite(string.Empty, 11f, new Vector2(220f, 66f), Vector2.Zero, 0.81f, true, Color.White, false);
        this.scrollSetter.TextBold = true;
        this.scrollSetter.LayoutMode = FieldType.StandardNoScaleSnapRight;
        this.audioSample.AddSprite(this.scrollSetter);
        this.overlaySprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1983557794)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(14f, 46f), 0.69f, true, new Color(0, 0, 0, 102));
        this.audioSample.AddSprite(this.overlaySprite);
        panelSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(1015438822)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 0f), 0.7f, true, Color.White)
        {
            hasAnimations = false
        };
        this.audioSample.AddSprite(panelSprite);
        panelSprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(270f, 0f), 0f, true, Color.Black)
        {
            Scale = new Vector2(592f, 85f),
            isCulledOnScreen = true,
            hasAnimations = true
        };
        this.audioSample.AddSprite(panelSprite);
        panelSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1004107376)), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Game, new Vector2(0f, 480f), 0.7f, true, Color.White);
        // Stretches the bottom bar so its width, drawn at 0.625, equals the window width divided
        // by WindowRatio.
        panelSprite.Scale = new Vector2(GameHost.WindowWidth / GameHost.WindowRatio / (panelSprite.layoutWidth * 0.625f), 1f);
        panelSprite.isCulledOnScreen = true;
        panelSprite.hasAnimations = true;
        this.audioSample.AddSprite(panelSprite);
        // The earlier selection is kept in pending before SelectedBeatmap is cleared. Grouping
        // then switches to Search when there was one, and to the last saved grouping otherwise.
        hasSelectedScore = BeatmapLibrary.SelectedBeatmap != null;
        pending.selectedScore = BeatmapLibrary.SelectedBeatmap;
        BeatmapLibrary.SelectedBeatmap = null;
        this.ApplyGroupMode(hasSelectedScore ? TreeGroupMode.Search : BeatmapCollection.LastGroupMode, false);
        if (hasSelectedScore)
        {
            // First looks for the panel of that exact beatmap.
            this.selectedIndex = BeatmapCollection.Nodes.FindIndex(new Predicate<ScoreNode>(pending.IsSelectedScore));
        }
        if (this.selectedIndex < 0)
        {
            // Falling back, picks the last panel whose beatmap is the library's selected entry; -1
            // if there is none.
            this.selectedIndex = BeatmapCollection.Nodes.FindLastIndex(DelegateCache.ScorePredicate1 ?? (DelegateCache.ScorePredicate1 = new Predicate<ScoreNode>(DelegateCache.Instance.IsOwnedByCurrentUser)));
        }
        // Walks back from the found panel to the nearest one with Position 0 and selects it first,
        // then selects the found panel. For a found index 7 whose Position-0 panel is 5, this
        // selects 5 and then 7. If panel 7 itself has Position 0, it is selected twice.
        if (this.selectedIndex >= 0)
        {
            int originalIndex = this.selectedIndex;
            for (int i = originalIndex; i >= 0; i--)
            {
                if (BeatmapCollection.Nodes[i].Position == 0)
                {
                    this.selectedIndex = i;
                    this.ApplySelection(false, false);
                    break;
                }
            }
            this.selectedIndex = originalIndex;
            this.ApplySelection(false, false);
        }
        else if (BeatmapLibrary.SelectedBeatmapEntry != null)
        {
            if (BeatmapLibrary.SelectedBeatmapEntry.IsPlayable || !this.canEdit)
            {
                this.ApplySelection(false, false);
            }
        }
        // The keyboard bar starts on the selection, or at -1 when nothing was found.
        this.barIndex = this.selectedIndex;
        // Created empty at (120, 400), half-transparent, at depth 0.3.
        this.overlayRender = new TextSprite(string.Empty, 30f, new Vector2(120f, 400f), 0.3f, true, new Color(255, 255, 255, 128));
        this.audioSample.AddSprite(this.overlayRender);
    }

    /// <summary>
    /// Counts down the keyboard's hold on the list and, once the bar has rested long enough,
    /// selects the panel under it.
    /// </summary>
    private void UpdateDisplayState()
    {
        // Elapsed time is truncated to whole milliseconds; both countdowns below use it.
        int elapsed = (int)GameHost.ElapsedTime;
        if (beatIndex > 0)
        {
            // Clamped at 0, so a long frame cannot make the keyboard hold negative.
            beatIndex = Math.Max(0, beatIndex - elapsed);
        }
        if (selectionDelay > 0)
        {
            // With selectionDelay at 50 and frames of 16 ms, it goes 34, 18, 2, then -14, which is
            // clamped to 0 and triggers the selection once.
            selectionDelay -= elapsed;
            if (selectionDelay <= 0)
            {
                selectionDelay = 0;
                // The panel is taken only if barIndex is in range and the panel has a beatmap;
                // header rows and out-of-range bars leave the selection as it is.
                if (barIndex >= 0 && barIndex < BeatmapCollection.Nodes.Count && BeatmapCollection.Nodes[barIndex].Beatmap != null)
                {
                    selectedIndex = barIndex;
                    ApplySelection(false, false);
                }
            }
        }
    }

    /// <summary>
    /// Plays the newly selected beatmap's track from its preview point; with keepAudio the track
    /// that plays goes on where it is.
    /// </summary>
    private void PlayTrack(BeatmapEntry beatmap, bool keepAudio)
    {
        // The second argument is the inverse of keepAudio, so keeping audio tells the loader not
        // to restart the track. Play is then called either way.
        AudioEngine.LoadAudio(beatmap, !keepAudio, false);
        AudioEngine.Play();
    }

    /// <summary>
    /// A key that no shortcut took is typing: the search box takes the keyboard if no other box
    /// has it, and reads what follows.
    /// </summary>
    private void ProcessTypedKey()
    {
        // Typing is ignored while the random pick runs, while the box refuses input (in a
        // multiplayer room), or while another text box holds the keyboard.
        if (isLayoutDone || !overlay.IsAcceptingInput || TextBox2.Active != null)
        {
            return;
        }
        overlay.ReceiveAllKeys();
    }

    /// <summary>
    /// The predicates and handlers that song selection creates once and keeps.
    /// </summary>
    [Serializable]
    private sealed class DelegateCache
    {
        /// <summary>
        /// Single instance whose methods back every cached delegate below.
        /// </summary>
        public static readonly SongSelectionComponent.DelegateCache Instance = new SongSelectionComponent.DelegateCache();

        /// <summary>
        /// The static fields start null and are filled on first use with delegates over Instance,
        /// then reused.
        /// </summary>
        public static Predicate<BeatmapEntry> BeatmapPredicate1;

        public static Predicate<BeatmapEntry> BeatmapPredicate4;

        public static Predicate<ScoreNode> ScorePredicate1;

        public static Predicate<ScoreNode> ScorePredicate2;

        public static Predicate<ScoreNode> ScorePredicate4;

        public static EventHandler EventHandler1;

        public static EventHandler EventHandler3;

        public static Action<AnimatedSprite2> SpriteAction13;

        /// <summary>
        /// A beatmap that can be played: read from its file, with its audio present.
        /// </summary>
        internal bool IsBeatmapFlagged(BeatmapEntry beatmap)
        {
            // Both flags must hold; either alone is not enough.
            return beatmap.IsPlayable && beatmap.IsAvailable;
        }

        /// <summary>
        /// The panel of the selected beatmap.
        /// </summary>
        internal bool IsOwnedByCurrentUser(ScoreNode node)
        {
            // The null check keeps rows without a beatmap from matching when nothing is selected.
            return node.Beatmap != null && node.Beatmap == BeatmapLibrary.SelectedBeatmapEntry;
        }

        /// <summary>
        /// A beatmap of the selected beatmap's set (its folder).
        /// </summary>
        internal bool MatchesSelectedId(BeatmapEntry beatmap)
        {
            // Reads SelectedBeatmapEntry.Folder, so it expects a selection to exist when called.
            return beatmap.Folder == BeatmapLibrary.SelectedBeatmapEntry.Folder;
        }

        /// <summary>
        /// Same folder test as MatchesSelectedId, on panels; rows without a beatmap never match.
        /// </summary>
        internal bool MatchesSelectedHost(ScoreNode node)
        {
            return node.Beatmap != null && node.Beatmap.Folder == BeatmapLibrary.SelectedBeatmapEntry.Folder;
        }

        /// <summary>
        /// Same test as MatchesSelectedHost.
        /// </summary>
        internal bool MatchesSelectedHostAlt(ScoreNode node)
        {
            return node.Beatmap != null && node.Beatmap.Folder == BeatmapLibrary.SelectedBeatmapEntry.Folder;
        }

        /// <summary>
        /// A panel the random pick may land on; the pick runs between the first and the last.
        /// </summary>
        internal bool HasPendingReplies(ScoreNode node)
        {
            // Rows without a beatmap and panels that are animating are excluded.
            return node.Beatmap != null && !node.IsAnimating;
        }

        /// <summary>
        /// Same test as HasPendingReplies.
        /// </summary>
        internal bool HasPendingReplaysAlt(ScoreNode node)
        {
            return node.Beatmap != null && !node.IsAnimating;
        }

        /// <summary>
        /// Looks through the songs folder for changes, asking first when the library is large.
        /// </summary>
        internal void RefreshOnClick(object sender, EventArgs e)
        {
            // The true argument is passed through to the import; the import itself decides whether
            // to ask first.
            BeatmapImportComponent.BeginImport(true);
        }

        /// <summary>
        /// Builds song selection anew from the library once the menu has closed.
        /// </summary>
        internal void RefreshAfterClose(object sender, EventArgs e)
        {
            // Re-entering the current mode with true makes the host build the screen again.
            GameHost.ChangeMode(GameHost.CurrentMode, true);
        }

        /// <summary>
        /// Fades the sprite out over 100 ms and clears its flip flag.
        /// </summary>
        internal void ResetAnimation(AnimatedSprite2 sprite)
        {
            sprite.FadeOut(100);
            sprite.isFlipped = false;
        }
    }

    /// <summary>
    /// The beatmap selected before the screen opened, found again among the panels.
    /// </summary>
    private sealed class PendingBeatmap
    {
        /// <summary>
        /// Null when nothing was selected, in which case IsSelectedScore never matches.
        /// </summary>
        public BeatmapEntry selectedScore;

        internal bool IsSelectedScore(ScoreNode node)
        {
            return node.Beatmap != null && node.Beatmap == selectedScore;
        }
    }

    /// <summary>
    /// Carries one beatmap into a panel search.
    /// </summary>
    private sealed class BeatmapMatcher
    {
        public BeatmapEntry targetBeatmap;

        internal bool IsSameBeatmap(ScoreNode node)
        {
            // No null check: with a null target it matches rows that have no beatmap.
            return node.Beatmap == targetBeatmap;
        }
    }

    /// <summary>
    /// Loads the selected beatmap's background off the main thread and shows it over the default
    /// one, unless the selection changed meanwhile.
    /// </summary>
    private sealed class BeatmapLoadClosure
    {
        /// <summary>
        /// The component whose fields are checked and set under its syncLock.
        /// </summary>
        public SongSelectionComponent owner;
        public BeatmapEntry beatmap;

        /// <summary>
        /// Runs off the main thread; any failure to open or decode the file is swallowed and leaves
        /// the default background.
        /// </summary>
        internal void TryLoadBeatmap()
        {
            SkinTexture texture = null;
            try
            {
                using (System.IO.Stream stream = beatmap.OpenFile(beatmap.BackgroundImage))
                {
                    // A null stream means the image could not be opened; texture stays null and
                    // nothing is shown.
                    if (stream != null)
                    {
                        texture = SkinTexture.FromStream(stream, beatmap.BackgroundImage);
                    }
                }
            }
            catch (Exception)
            {
            }
            if (texture == null)
            {
                return;
            }
            // Checks and installation happen together under the lock so the selection cannot
            // change between them.
            lock (owner.syncLock)
            {
                // A reset while loading (isLoading set) or another selection drops the result.
                if (owner.isLoading || owner.mainSound != null || BeatmapLibrary.SelectedBeatmapEntry != beatmap)
                {
                    // The texture belongs to this loader until it is installed, so a dropped
                    // result is disposed here.
                    texture.Dispose();
                    return;
                }
                AnimatedSprite2 background = new AnimatedSprite2(texture, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(320f, 240f), 0.01f, true, Color.White);
                // Covers the 640x480 field, whose textures are drawn at 0.625.
                background.scaleValue = Math.Max(1024f / Math.Max(1, texture.Width), 768f / Math.Max(1, texture.Height));
                background.FadeInFromZero(300);
                owner.audioSample.AddSprite(background);
                // Setting mainSound makes any later loader for this selection drop its texture.
                owner.mainSound = background;
                owner.backgroundFader.FadeOut(300);
            }
        }
    }
}
