/*
 * Runs the main menu. Initialize builds the logo, the flame, two sets of menu buttons with
 * highlight twins, the background, the visualizers, the text and the icons into one
 * SpriteManager3, and hooks keyboard, permission and load events. Each Update handles kiai
 * particle fountains, idle detection, audio-level visualizers and background brightness, and each
 * Draw pulses the logo to the beat and spawns stars and ripples. menuState picks which menuButtons
 * list is shown, and a button sprite's Lifetime holds the state it belongs to. Clicks and keys go
 * through ChangeMenuState, HideButtons and GameHost.ChangeMode, and Dispose removes the static
 * handlers Initialize added.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Helpers;

internal partial class MainMenuScreen : Microsoft.Xna.Framework.DrawableGameComponent {
    /// <summary>
    /// Full-window white flash, created only while isFirstRun is true. Update reads it only behind
    /// an isFirstRun check, so on later menu visits it stays null without being touched.
    /// </summary>
    private AnimatedSprite2 flashSprite;
    /// <summary>
    /// Current menu level. It keys menuButtons and is compared to each button's Lifetime, and it
    /// starts at Main, the first enum value.
    /// </summary>
    private MenuState menuState;
    private AnimatedSprite2 statusText;
    private AnimatedSprite2 musicText;
    /// <summary>
    /// Avatar sprite for LoginName, replaced or faded out through the running instance by the
    /// static UpdateLoginState.
    /// </summary>
    private AvatarSprite avatar;
    private AnimatedSprite2 selectionModeOver;
    private AnimatedSprite2 selectionMode;
    private AnimatedSprite2 onlineIcon;
    private AnimatedSprite2 chatIcon;
    /// <summary>
    /// GameHost.Time of the last status refresh, advanced in fixed 1000 ms steps. Because it starts
    /// at 0, a large Time is caught up one step per Update rather than all at once.
    /// </summary>
    private int lastStatusUpdate;
    private AnimatedSprite2 logo;
    private AnimatedSprite2 logoOverlay;
    private SpriteManager3 spriteManager;
    private VolumeOverlay volumeOverlay;
    private AnimatedSprite2 background;
    private AnimatedSprite2 leftVisualizer;
    private AnimatedSprite2 rightVisualizer;
    private AnimatedSprite2 loadingCircle;
    internal static string LoginName;
    internal static string LoginHash;
    /// <summary>
    /// Permissions the current background was chosen for. UpdateBackground skips rebuilding while
    /// they match and a background exists.
    /// </summary>
    private Permissions lastPermissions;

    /// <summary>
    /// Extra logo scale added in Draw. A logo click subtracts 0.08, and Update moves it back by
    /// 0.012 per active frame, capped at 0 or 0.1 depending on logo.IsFinished.
    /// </summary>
    private float logoPulse;

    /// <summary>
    /// Beat index seen by the previous Draw; a change spawns a ripple.
    /// </summary>
    private int lastBeat;

    /// <summary>
    /// Kiai flag from the previous Update, so a fountain fires only on the transition into kiai.
    /// </summary>
    private bool wasKiai;
    /// <summary>
    /// Time of the last fountain. 0 means there has been none yet, and a new one needs more than
    /// 500 ms since the last.
    /// </summary>
    private int lastKiaiFountain;

    /// <summary>
    /// When true, menu buttons and info text are hidden and the logo sits centred. It is set only
    /// through SetIdle.
    /// </summary>
    private bool isIdle;

    /// <summary>
    /// Time of the last counted interaction. UpdateIdleState goes idle 6000 ms after it, but only
    /// once it is non-zero, so the menu stays idle from Initialize until the first interaction.
    /// </summary>
    private int lastInteraction;
    private Vector2 lastMousePosition;

    /// <summary>
    /// While idle, counts down from 5 on each horizontal mouse reversal; reaching 0 counts as an
    /// interaction.
    /// </summary>
    private int shakeCount;

    /// <summary>
    /// Deadline 200 ms after the last counted reversal; missing it resets shakeCount to 5.
    /// lastShakeDirection holds that reversal's sign (-1 or 1) and is 0 right after entering idle.
    /// </summary>
    private int shakeTimeout;
    private int lastShakeDirection;

    /// <summary>
    /// Texture shared by the beat stars in Draw and the fountain particles in Update.
    /// </summary>
    private SkinTexture starTexture;

    /// <summary>
    /// For each MenuState, its buttons and their highlight sprites, added in pairs by
    /// AddMenuButton. Every key is filled in Initialize before any button is added.
    /// </summary>
    private readonly Dictionary<MenuState, List<AnimatedSprite2>>
        menuButtons =
            new Dictionary<MenuState, List<AnimatedSprite2>>();

    /// <summary>
    /// Text sprites that fade out on idle and back in on wake.
    /// </summary>
    private List<AnimatedSprite2>
        infoSprites =
            new List<AnimatedSprite2>();

    /// <summary>
    /// Kept between 0 and 1. Update darkens the background by 1 minus this value, so 0.6 means 40
    /// percent darker.
    /// </summary>
    private float backgroundBrightness = 1.0f;

    internal MainMenuScreen(Game game) : base(game)
    {
    }

    public override void Initialize()
    {
        base.Initialize();
        // Dispose removes these keyboard handlers again.
        InputState.InputLocked = false;
        KeyboardHandler.OnKeyPressed += OnKeyPressed;
        KeyboardHandler.KeyRepeated += OnKeyRepeated;
        spriteManager = new SpriteManager3(true);
        // ShowWelcomeDialog clears GameHost.FirstRun itself, so the dialog appears on only one
        // menu entry.
        if (GameHost.FirstRun) ShowWelcomeDialog();
        volumeOverlay = new VolumeOverlay(null);
        // Flash overlay, held fully opaque from 0 to 300 and faded to 0 by 900. It sits on the
        // overlay sprite manager rather than this screen's manager.
        if (isFirstRun) {
            flashSprite = new AnimatedSprite2(GameHost.WhitePixel,
                FieldType.Native, Anchor.TopLeft, RestartTarget.Game,
                Vector2.Zero, 1f, false, Color.White);
            flashSprite.isCulledOnScreen = true;
            flashSprite.Scale = new Vector2(GameHost.WindowWidth, GameHost.WindowHeight);
            flashSprite.isFinishedFlag = true;

            GameHost.OverlaySpriteManager.AddSprite(flashSprite);
            flashSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 1, 0, 300));
            flashSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, 300, 900));
        }

        // Completed runs OnLogoClicked. scaleValue is overwritten in every Draw, so the logo's
        // size is driven from there.
        logo = new AnimatedSprite2(SkinManager.LoadTexture("menu-osu"), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, new Vector2(-120, -20), 0.98f, true, Color.White);
        logo.Completed += OnLogoClicked;
        logo.isDetached = true;
        logo.depth = 300;
        logo.hasAnimations = true;

        spriteManager.AddSprite(logo);

        // Every state needs its list before AddMenuButton, which indexes menuButtons[state]
        // directly and would otherwise throw KeyNotFoundException.
        foreach (MenuState state in
            Enum.GetValues(typeof(MenuState))) {
            menuButtons.Add(state, new List<AnimatedSprite2>());
        }

        // Main and Play buttons share the same four slots. Depth is 0.8 minus state/10, so Main
        // buttons sit at 0.8 and Play buttons at 0.7, and only the current state's set starts
        // visible.
        AddMenuButton("play", new Vector2(-122, -145), OnPlayClicked, MenuState.Main);
        AddMenuButton("edit", new Vector2(-102, -80), OnEditClicked, MenuState.Main);
        AddMenuButton("options", new Vector2(-112, -15), OnOptionsClicked, MenuState.Main);
        AddMenuButton("exit", new Vector2(-132, 50), OnExitClicked, MenuState.Main);

        AddMenuButton("singleplayer", new Vector2(-122, -145), OnSingleplayerClicked, MenuState.Play);
        AddMenuButton("multiplayer", new Vector2(-102, -80), OnMultiplayerClicked, MenuState.Play);
        AddMenuButton("special", new Vector2(-112, -15), OnSpecialClicked, MenuState.Play);
        AddMenuButton("back", new Vector2(-132, 50), OnBackClicked, MenuState.Play);

        logoOverlay = new AnimatedSprite2(SkinManager.LoadTexture("menu-osu-overlay"), FieldType.StandardSnapCentre,
            Anchor.Centre, RestartTarget.Game, new Vector2(-120, -20), 0.981f, true, Color.White);
        // With reduced effects the overlay is clipped.
        if (ConfigManager.ReducedEffects) {
            logoOverlay.isClipped = true;
        }

        // The background is built here while the background field is still null, so the permission
        // guard in UpdateBackground cannot skip it.
        UpdateBackground();
        // The flame sits at the bottom-left, either at the window's bottom in standard units or at
        // y 490, as configured.
        var flame = new AnimatedSprite2(SkinManager.LoadTexture("menu-osu-flame"), FieldType.Standard, Anchor.BottomLeft,
            RestartTarget.Game, new Vector2(0,
                ConfigManager.FlameAtWindowBottom ? GameHost.WindowHeight / GameHost.WindowRatio : 490), 0.1f, true,
            Color.White);
        flame.hasAnimations = true;

        // The pending steps tint the flame orange over 100 ms and bounce its scale through 1,
        // 1.15, 1.05, 1.1, 1.07 and 1.085 across 900 ms; the repeat steps return it to white and
        // scale 1.
        flame.pendingTransformations = new List<Transformation>();
        flame.pendingTransformations.Add(new Transformation(Color.White, new Color(255, 179, 59), 0, 100));
        flame.pendingTransformations.Add(new Transformation(TransformationType.Scale, 1f, 1.15f, 0, 180, FadeDirection.In));
        flame.pendingTransformations.Add(new Transformation(TransformationType.Scale, 1.15f, 1.05f, 180, 360, FadeDirection.Out));
        flame.pendingTransformations.Add(new Transformation(TransformationType.Scale, 1.05f, 1.1f, 360, 540, FadeDirection.In));
        flame.pendingTransformations.Add(new Transformation(TransformationType.Scale, 1.1f, 1.07f, 540, 720, FadeDirection.Out));
        flame.pendingTransformations.Add(new Transformation(TransformationType.Scale, 1.07f, 1.085f, 720, 900, FadeDirection.In));

        flame.repeatTransformations = new List<Transformation>();
        flame.repeatTransformations.Add(new Transformation(new Color(255, 179, 59), Color.White, 0, 400));
        flame.repeatTransformations.Add(new Transformation(TransformationType.Scale, 1.085f, 1f, 0, 600, FadeDirection.In));

        flame.Completed += OnFlameClicked;

        spriteManager.AddSprite(flame);
        spriteManager.AddSprite(logoOverlay);
        // statusText must exist before UpdateStatusText writes to it, and joining infoSprites
        // makes it fade with the idle state.
        statusText = new TextSprite("", 14f, new Vector2(220, 0), Vector2.Zero, 0.95f, true, Color.White, true);
        spriteManager.AddSprite(statusText);
        infoSprites.Add(statusText);
        UpdateStatusText();
        musicText = new TextSprite("", 14f, new Vector2(64, 0), Vector2.Zero, 0.95f, true, Color.White, true);
        spriteManager.AddSprite(musicText);
        // Clicking the music text skips to the next track, then refreshes the local user and the
        // status line.
        musicText.Completed += (sender, args) => {
            GameHost.PlayNextTrack();
            GameHost.LocalUser.ForceRefresh();
            UpdateStatusText();
        };
        musicText.hasAnimations = true;
        infoSprites.Add(musicText);
        // The tip starts at the bottom edge, spanning the window width. It slides to y 360 and
        // fades in over one second, then fades out between 12000 and 12500 ms after creation.
        // NextTip also advances the stored tip index.
        var tipText = new TextSprite(NextTip(), 18f, new Vector2(0, GameHost.WindowHeight / GameHost.WindowRatio),
            new Vector2(GameHost.WindowWidth / GameHost.WindowRatio, 0), 1f, false, Color.White, false);
        tipText.BackgroundColour = new Color(0, 0, 0, 180);
        tipText.TextAlignment = HorizontalAnchor.Centre;
        tipText.MoveToWithEasing(new Vector2(0, 360), 1000, FadeDirection.In);
        tipText.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, GameHost.Time,
            GameHost.Time + 1000));
        spriteManager.AddSprite(tipText);
        tipText.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, GameHost.Time + 12000,
            GameHost.Time + 12500));

        // Local user sprites are built at the origin, and the first one is drawn at depth 0.8.
        GameHost.LocalUser.BuildSprites(new Vector2(0, 0), false, 0);
        GameHost.LocalUser.Sprites[0].DrawDepth = 0.8f;
        spriteManager.AddSpriteList(GameHost.LocalUser.Sprites);

        // The online and chat icons start transparent, 80 and 30 units from the right edge and 40
        // from the bottom in scaled units. UpdatePermissionIcons fades them in or out.
        onlineIcon = new AnimatedSprite2(SkinManager.LoadTexture("connection"), FieldType.Standard, Anchor.Centre,
            RestartTarget.Game,
            new Vector2(GameHost.WindowWidth / GameHost.WindowRatio - 80, GameHost.WindowHeight / GameHost.WindowRatio - 40), 0.96f, true,
            Color.TransparentWhite);
        onlineIcon.assetName = "online-better";
        onlineIcon.hasAnimations = true;
        spriteManager.AddSprite(onlineIcon);

        chatIcon = new AnimatedSprite2(SkinManager.LoadTexture("chat"), FieldType.Standard, Anchor.Centre, RestartTarget.Game,
            new Vector2(GameHost.WindowWidth / GameHost.WindowRatio - 30, GameHost.WindowHeight / GameHost.WindowRatio - 40), 0.96f, true,
            Color.TransparentWhite);
        chatIcon.assetName = "chat-notification";
        chatIcon.hasAnimations = true;
        spriteManager.AddSprite(chatIcon);

        selectionMode = new AnimatedSprite2(SkinManager.LoadTexture("selection-mode"),
            FieldType.Standard, Anchor.CentreRight, RestartTarget.Game,
            new Vector2(GameHost.WindowWidth / GameHost.WindowRatio, 200), 0.95f, true, Color.TransparentWhite);
        spriteManager.AddSprite(selectionMode);

        // The over sprite starts at alpha 1/255 with Opacity 0 and loops a 140 ms fade from 0.005
        // to 1. Its click opens online selection.
        selectionModeOver = new AnimatedSprite2(SkinManager.LoadTexture("selection-mode-over"),
            FieldType.Standard, Anchor.CentreRight, RestartTarget.Game,
            new Vector2(GameHost.WindowWidth / GameHost.WindowRatio, 200), 0.96f, true,
            new Color(255, 255, 255, (byte) 1));
        spriteManager.AddSprite(selectionModeOver);
        selectionModeOver.Opacity = 0;
        selectionModeOver.LoopTransformation = new Transformation(TransformationType.Fade, 0.005f, 1f, 0, 140);
        selectionModeOver.hasAnimations = true;
        selectionModeOver.Completed += OnOnlineSelectionClicked;

        // The visualizers start transparent and stretched four times vertically, and the left one
        // is mirrored. Update sets their opacity from audio levels on beats.
        leftVisualizer = new AnimatedSprite2(
            SkinManager.LoadTexture("visualizer", false, false, true,
                SkinSource.All), Anchor.CentreLeft, new Vector2(0, 240), 0.05f, true, Color.TransparentWhite);
        leftVisualizer.isCulledOnScreen = true;
        leftVisualizer.FlipEffects = SpriteEffects.FlipHorizontally;
        leftVisualizer.isCulled = true;
        leftVisualizer.Scale = new Vector2(1, 4);

        spriteManager.AddSprite(leftVisualizer);

        rightVisualizer = new AnimatedSprite2(
            SkinManager.LoadTexture("visualizer", false, false, true,
                SkinSource.All), Anchor.CentreRight, new Vector2(GameHost.WindowWidth / GameHost.WindowRatio, 240),
            0.05f, true, Color.TransparentWhite);
        rightVisualizer.isCulledOnScreen = true;
        rightVisualizer.isCulled = true;
        rightVisualizer.Scale = new Vector2(1, 4);

        spriteManager.AddSprite(rightVisualizer);

        // The loading circle sits at half the scaled width and 7/8 of the scaled height, e.g.
        // (320, 420) for a 640 by 480 area. Its Reset event shakes it.
        loadingCircle = new AnimatedSprite2(
            SkinManager.LoadTexture("loading-circle", false, false, true, SkinSource.All),
            Anchor.Centre, new Vector2(GameHost.WindowWidth / GameHost.WindowRatio / 2,
                GameHost.WindowHeight / GameHost.WindowRatio * 7 / 8), 0.05f, true, Color.TransparentWhite);
        loadingCircle.hasAnimations = true;
        loadingCircle.Reset += OnLoadingCircleHover;

        spriteManager.AddSprite(loadingCircle);

        // The icons reflect current permissions now, and again whenever BanchoClient reports a
        // change.
        UpdatePermissionIcons();

        BanchoClient.PermissionsChanged += UpdatePermissionIcons;

        // Rebuilds the avatar for the current LoginName on the scheduler.
        UpdateLoginState();

        starTexture = SkinManager.LoadTexture("welcome");
        // OnLoadCompleted unsubscribes itself, so it runs once; Dispose also removes it in case it
        // never fired.
        GameHost.LoadCompleted += OnLoadCompleted;
        GameHost.ResetFrameTimer();

        if (isFirstRun) {
            GameHost.MenuElapsed = 0;
        }


        // Starts idle instantly: buttons and text get 0 ms fade-outs and the logo jumps to the
        // centre. The first interaction wakes the menu.
        SetIdle(true, true);
    }

    /// <summary>
    /// Shakes the circle 6 units right, then left, then right and back, over 180 ms in legs of 30,
    /// 60, 60 and 30 ms. Every leg is computed from the rest position, so returning while any
    /// Movement is queued stops shakes from stacking and that position from drifting.
    /// </summary>
    private void OnLoadingCircleHover(object sender, EventArgs args) {
        if (loadingCircle.transformations.FindAll(transformation =>
            transformation.Type == TransformationType.Movement).Count > 0) {
            return;
        }

        loadingCircle.transformations.Add(new Transformation(loadingCircle.Position,
            loadingCircle.Position + new Vector2(6, 0), GameHost.Time,
            GameHost.Time + 30));
        loadingCircle.transformations.Add(new Transformation(loadingCircle.Position + new Vector2(6, 0),
            loadingCircle.Position - new Vector2(6, 0), GameHost.Time + 30,
            GameHost.Time + 90));
        loadingCircle.transformations.Add(new Transformation(loadingCircle.Position - new Vector2(6, 0),
            loadingCircle.Position + new Vector2(6, 0), GameHost.Time + 90,
            GameHost.Time + 150));
        loadingCircle.transformations.Add(new Transformation(loadingCircle.Position + new Vector2(6, 0),
            loadingCircle.Position, GameHost.Time + 150,
            GameHost.Time + 180));
    }

    /// <summary>
    /// A null name keeps LoginName, and an empty one clears it. The rest runs later on the
    /// scheduler, and only if the menu is still in Menu mode and running. Any existing avatar fades
    /// out. With no LoginName the circle is unclipped and nothing more happens; otherwise the
    /// circle is clipped and a new avatar is built, scaled to 1.1 on Reset, clickable, and faded in
    /// once its texture loads. A constructor exception leaves avatar null.
    /// </summary>
    internal static void UpdateLoginState(string name = null) {
        if (name != null) {
            LoginName = name.Length == 0 ? null : name;
        }

        GameHost.Scheduler.Add(() => {
            if (GameHost.CurrentMode != GameMode.Menu) {
                return;
            }

            MainMenuScreen owner = GameHost.RunningComponent as MainMenuScreen;

            if (owner == null) {
                return;
            }

            if (owner.avatar != null) {
                owner.avatar.FadeOut(500);
                owner.avatar.isFlipped = false;
                owner.avatar.ownsTexture = true;
            }

            owner.loadingCircle.isClipped = false;

            if (LoginName == null) {
                return;
            }

            owner.loadingCircle.isClipped = true;

            // LoginHash becomes a fixed address prefix plus the MD5 string of LoginName, and it is
            // passed to AvatarSprite.
            LoginHash = "https://a.ppy.sh/" +
                        CryptoHelper.GetMd5String(LoginName);

            try {
                owner.avatar = new AvatarSprite(LoginName, LoginHash, 0,
                    Vector2.Zero, 0.99f) {LayoutMode = FieldType.StandardSnapBottomCentre, Anchor = Anchor.BottomCentre, isFlipped = true};
                owner.avatar.ownsTexture = true;
                owner.avatar.Reset += (sender, args) => {
                    owner.avatar.scaleValue = 1.1f;
                };
                owner.avatar.Updated += (sender, args) => {
                    owner.avatar.scaleValue = 1f;
                };
            } catch {
                owner.avatar = null;
            }

            if (owner.avatar != null) {
                owner.avatar.hasAnimations = true;
                owner.avatar.Completed += (sender, args) => {
                    GameHost.OpenUrl(AppConstants.RootDirectory + "b/1");
                    // The clone flashes at depth 1 and fades out in 200 ms.
                    AnimatedSprite2 flash = owner.avatar.Clone();

                    flash.isCulled = true;
                    flash.DrawDepth = 1;
                    flash.FadeOutFromOne(200);
                    owner.spriteManager.AddSprite(flash);
                };

                owner.spriteManager.AddSprite(owner.avatar);
                owner.avatar.TextureLoaded += () => {
                    owner.avatar.FadeInFromZero(1000);
                };
            }
        });
    }

    /// <summary>
    /// Animations start 250 ms from now. With the BAT flag, the online icon fades in over 200 ms
    /// and bounces its scale through 0.25, 1.1, 0.9, 1.05 and 1 over 600 ms; time then moves 400 ms
    /// later, so the chat icon's same bounce starts at 650 ms. The Supporter flag shows the chat
    /// icon and both selection-mode sprites. A missing flag fades its sprites out in 100 ms. The
    /// background choice depends on Supporter, hence the final UpdateBackground.
    /// </summary>
    private void UpdatePermissionIcons() {
        int time = GameHost.Time + 250;
        if ((BanchoClient.UserPermissions & Permissions.BAT) > 0) {
            onlineIcon.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, time, time + 200));
            onlineIcon.transformations.Add(new Transformation(TransformationType.Scale, 0.25f, 1.1f, time, time + 300, FadeDirection.Out));
            onlineIcon.transformations.Add(new Transformation(TransformationType.Scale, 1.1f, 0.9f, time + 300, time + 400));
            onlineIcon.transformations.Add(new Transformation(TransformationType.Scale, 0.9f, 1.05f, time + 400, time + 500));
            onlineIcon.transformations.Add(new Transformation(TransformationType.Scale, 1.05f, 1f, time + 500, time + 600));
            time += 400;
        } else {
            onlineIcon.FadeOut(100);
        }

        if ((BanchoClient.UserPermissions & Permissions.Supporter) > 0) {
            chatIcon.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, time, time + 200));
            chatIcon.transformations.Add(new Transformation(TransformationType.Scale, 0.25f, 1.1f, time, time + 300, FadeDirection.Out));
            chatIcon.transformations.Add(new Transformation(TransformationType.Scale, 1.1f, 0.9f, time + 300, time + 400));
            chatIcon.transformations.Add(new Transformation(TransformationType.Scale, 0.9f, 1.05f, time + 400, time + 500));
            chatIcon.transformations.Add(new Transformation(TransformationType.Scale, 1.05f, 1f, time + 500, time + 600));
            selectionModeOver.FadeIn(200);
            selectionMode.FadeIn(200);
        } else {
            chatIcon.FadeOut(100);
            selectionModeOver.FadeOut(100);
            selectionMode.FadeOut(100);
        }

        UpdateBackground();
    }

    /// <summary>
    /// Called with no arguments, it picks a background. Supporters with a non-default skin first
    /// load the skin's texture on a background thread, then come back through the scheduler with
    /// reloaded set. Without that path, or if that load returned null, the default texture is used.
    /// </summary>
    private void UpdateBackground(SkinTexture texture = null, bool reloaded = false) {
        // Skips when nothing has changed or another component is running; a null background is
        // never skipped on permissions.
        if (BanchoClient.UserPermissions == lastPermissions && background != null || GameHost.RunningComponent != this) {
            return;
        }

        GameHost.LoadingBackground = true;
        if (!reloaded && (BanchoClient.UserPermissions & Permissions.Supporter) > 0 && !SkinManager.IsDefaultSkin) {
            GameHost.RunInBackground(() => {
                texture = SkinManager.LoadTexture("", SkinSource.Skin);
                GameHost.Scheduler.Add(() => UpdateBackground(texture, true));
            });
            return;
        }

        if (texture == null || (BanchoClient.UserPermissions & Permissions.Supporter) == 0) {
            GameHost.LoadingBackground = false;
            texture = SkinManager.LoadTexture("");
        }

        // Recorded before the null check, so a failed load is not retried just because permissions
        // stay the same. While background is still null, however, the next call tries again.
        lastPermissions = BanchoClient.UserPermissions;
        if (texture == null) {
            return;
        }

        // If the new texture is the same asset as the current background, the current one is kept.
        if (background != null && texture.AssetKey == background.Texture.AssetKey) {
            return;
        }

        bool replaced = false;
        if (background != null) {
            background.isFlipped = false;
            background.FadeOut(500);
            replaced = true;
        }

        // The depth is read from the old background before the field is replaced, which puts the
        // new one 0.0001 above the old one while the old one fades out over 500 ms.
        background = new AnimatedSprite2(texture, FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game,
            Vector2.Zero, background != null ? background.DrawDepth + 0.0001f : 0f, true, Color.White);
        // Fits the height first, then widens to cover the window if needed. For example,
        // NativeHeight 768 and a 1024x768 texture give 1; with SpriteRatio 1 and WindowWidth 1366,
        // 1024 is too narrow, so the scale becomes 1366/1024, about 1.33.
        background.scaleValue = (float) GameHost.NativeHeight / texture.Height;
        if (background.textureWidth * background.scaleValue * GameHost.SpriteRatio < GameHost.WindowWidth) {
            background.scaleValue = GameHost.WindowWidth / (background.textureWidth * GameHost.SpriteRatio);
        }

        // The first background is not faded in while the sprite manager has a time shift pending;
        // replacements always fade in.
        if (replaced || !spriteManager.TimeShiftPending) {
            background.FadeInFromZero(500);
        }

        spriteManager.AddSprite(background);
    }

    /// <summary>
    /// FirstRun is cleared before the dialog is shown, so it appears once. "yes" switches to update
    /// mode, and "no" runs OnWelcomeDeclined.
    /// </summary>
    public static void ShowWelcomeDialog() {
        GameHost.FirstRun = false;
        ScoreListComponent dialog =
            new ScoreListComponent("is this your first time using GartaNix?", false);
        dialog.AddButton("yes", Color.GreenYellow, OnUpdateClicked);
        dialog.AddButton("no", Color.Red, OnWelcomeDeclined);

        GameHost.ShowDialog(dialog);
    }

    private static void OnUpdateClicked(object sender, EventArgs args) {
        GameHost.ChangeMode(GameMode.Update);
    }

    /// <summary>
    /// Static, so only the first menu entry in the process gets the flash and the first-run music
    /// start; Update clears it.
    /// </summary>
    internal static bool isFirstRun = true;
    /// <summary>
    /// Each button gets a highlight twin from the "-sel" texture, at a depth 0.01 higher, linked
    /// through Tag. The button's Lifetime holds its state and the highlight's is -1, so code that
    /// fades in only sprites with Lifetime equal to menuState never shows a highlight directly. The
    /// pending steps nudge the button 30 units right over 140 ms and settle it at 20 by 280 ms; the
    /// repeat step runs from Vector2.Zero to its position over 400 ms.
    /// </summary>
    private void AddMenuButton(string name, Vector2 position, EventHandler onClick, MenuState state) {
        AnimatedSprite2 button = new AnimatedSprite2(SkinManager.LoadTexture("menu-" + name),
                FieldType.StandardSnapCentre, Anchor.TopLeft, RestartTarget.Game, position, 0.8f - (int) state / 10f,
                true, state == menuState ? Color.White : Color.TransparentWhite),
            highlight = new AnimatedSprite2(SkinManager.LoadTexture("menu-" + name + "-sel"),
                FieldType.StandardSnapCentre, Anchor.TopLeft, RestartTarget.Game, position, 0.81f - (int) state / 10f, true,
                Color.TransparentWhite);
        List<Transformation> transformations = new List<Transformation>();
        Transformation transformation = new Transformation(button.Position, button.Position + new Vector2(30, 0), 0, 140);
        transformation.Easing = FadeDirection.In;
        transformations.Add(transformation);
        transformation = new Transformation(transformation.EndVector, button.Position + new Vector2(20, 0), 140, 280);
        transformation.Easing = FadeDirection.Out;
        transformations.Add(transformation);
        button.pendingTransformations = transformations;
        transformations = new List<Transformation>();
        transformation = new Transformation(Vector2.Zero, button.Position, 0, 400);
        transformation.Easing = FadeDirection.In;
        transformations.Add(transformation);
        button.repeatTransformations = transformations;

        // Hover is ignored unless the button belongs to the current state. The highlight copies
        // the button's transformations so it moves in step, then fades in; the hover sound plays
        // only while the game window is active.
        button.Reset += delegate(object sender, EventArgs args) {
            AnimatedSprite2 hovered = sender as AnimatedSprite2;
            if ((int) menuState != hovered.Lifetime) {
                return;
            }

            if (hovered.Tag != null) {
                var tagged = hovered.Tag as AnimatedSprite2;
                tagged.transformations.Clear();
                tagged.transformations.AddRange(hovered.transformations);
                tagged.FadeIn(150);
            }

            if (Microsoft.Xna.Framework.Game.IsActive) {
                AudioEngine.PlaySample(AudioEngine.SampleMenuHover);
            }
        };

        // On leave, the highlight takes the button's transformations again and fades out over 300
        // ms.
        button.Updated += (sender, args) => {
            var left = sender as AnimatedSprite2;
            if (left.Tag == null) {
                return;
            }

            var tagged = left.Tag as AnimatedSprite2;
            tagged.transformations.Clear();
            tagged.transformations.AddRange(left.transformations);
            tagged.FadeOut(300);
        };
        button.Tag = highlight;
        button.Lifetime = (int) state;
        button.hasAnimations = true;
        // onClick is added first, so it runs before the glow clone below.
        button.Completed += onClick;
        button.Completed += (sender, args) => {
            AnimatedSprite2 clicked = sender as AnimatedSprite2;
            // The glow clone gets a blue tint, opacity 0.6 and a depth just beneath the logo's. It
            // fades out in 500 ms unless it already carries a fade.
            AnimatedSprite2 glow = clicked.Clone();

            glow.isFlipped = false;
            glow.isCulled = true;
            glow.DrawDepth = logo.DrawDepth - 0.001f;
            glow.Colour = new Color(0, 78, 165, 255);
            glow.Opacity = 0.6f;

            if (glow.transformations.Find(existing =>
                existing.Type == TransformationType.Fade) == null) {
                glow.FadeOut(500);
            }

            spriteManager.AddSprite(glow);
        };

        highlight.Lifetime = -1;
        spriteManager.AddSprite(button);
        spriteManager.AddSprite(highlight);
        // Button first, then highlight, so the lists alternate; SetIdle's stagger relies on
        // highlights never matching menuState.
        menuButtons[state].Add(button);
        menuButtons[state].Add(highlight);
    }

    /// <summary>
    /// Any click dips the logo pulse. If the menu is idle, the click only wakes it; otherwise Main
    /// opens the Play level, and Play starts singleplayer.
    /// </summary>
    private void OnLogoClicked(object sender, EventArgs args) {
        logoPulse -= 0.08f;
        if (WakeFromIdle(false)) {
            return;
        }

        if (menuState == MenuState.Main) {
            OnPlayClicked(null, null);
            return;
        }

        OnSingleplayerClicked(null, null);
    }

    /// <summary>
    /// Always counts as an interaction by refreshing lastInteraction. Returns true when idle so the
    /// caller drops the action; isIdle itself is cleared on the next UpdateIdleState, which sees
    /// the fresh time. silent suppresses the hit sound.
    /// </summary>
    private bool WakeFromIdle(bool silent = false) {
        lastInteraction = GameHost.Time;
        if (isIdle) {
            if (!silent) {
                AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs a login and a live connection; otherwise it shows a notification and stays in the
    /// menu. KeepMusicPlaying lets the track continue into the lobby.
    /// </summary>
    private void OnMultiplayerClicked(object sender, EventArgs args) {
        if (!BanchoClient.CheckLogin()) {
            return;
        }

        if (!BanchoClient.IsConnected) {
            NotificationManager.ShowErrorNotification("you are disconnected form the server :(");
            return;
        }

        AudioEngine.KeepMusicPlaying = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        GameHost.ChangeMode(GameMode.Lobby);
        MultiplayerLobbyComponent.SkipLoginCheck =
            ChatComponent.InMultiplayerRoom;
        // Leaves the clicked button and its highlight visible. Key presses pass null, which hides
        // all of them.
        HideButtons(sender);
    }

    /// <summary>
    /// Forces the Osu play mode before song selection.
    /// </summary>
    private void OnSingleplayerClicked(object sender, EventArgs args) {
        AudioEngine.KeepMusicPlaying = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);

        GameplayComponent.PlayMode2 = PlayModes.Osu;
        GameHost.ChangeMode(GameMode.SelectPlay);
        HideButtons(sender);
    }

    private void OnSpecialClicked(object sender, EventArgs args) {
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        GameHost.ChangeMode(GameMode.Special);
        HideButtons(sender);
    }

    /// <summary>
    /// Only leads from Play back to Main; ChangeMenuState ignores a call that changes nothing.
    /// </summary>
    private void OnBackClicked(object sender, EventArgs args) {
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        ChangeMenuState(MenuState.Main);
    }

    /// <summary>
    /// The index is taken modulo the tip count, so an out-of-range stored index still works, and
    /// the next index is stored. With 5 entries and TipIndex 7, index 2 is returned and 3 is saved.
    /// </summary>
    private static string NextTip() {
        int index = ConfigManager.TipIndex %
                    AppConstants.SectionNames.Length;
        ConfigManager.TipIndex = (index + 1) %
                                 AppConstants.SectionNames.Length;
        return AppConstants.SectionNames[index];
    }

    /// <summary>
    /// Opens a page only outside first run and outside a multiplayer room.
    /// </summary>
    private static void OnFlameClicked(object sender, EventArgs args) {
        if (!GameHost.FirstRun && !ChatComponent.InMultiplayerRoom) {
            GameHost.OpenUrl(AppConstants.RootDirectory +
                "b/5");
        }
    }

    private void OnKeyRepeated(object sender, Keys key, bool repeated) {
    }
    private void OnLoadCompleted(object sender, EventArgs args) {
        GameHost.LoadCompleted -= OnLoadCompleted;
    }

    /// <summary>
    /// With a username set, GameHost.Time is split into hours, minutes and seconds and appended in
    /// a format chosen by the largest non-zero unit. For example, 3,725,000 ms gives 1 hour; the
    /// remaining 125,000 give 2 minutes; the remaining 5,000 give 5 seconds. Without a username
    /// only the beatmap count is shown.
    /// </summary>
    private void UpdateStatusText()
    {
        string text;
        if (ConfigManager.Username.Length > 0) {
            string elapsed;
            int remaining = GameHost.Time;
            int hours = remaining / 3600000;
            remaining -= hours * 3600000;
            int minutes = remaining / 60000;
            remaining -= minutes * 60000;
            int seconds = remaining / 1000;

            if (hours > 0) {
                elapsed = $"cn{hours}qd{minutes}f{seconds}";
            } else if (minutes > 0) {
                elapsed = $"hhgg{minutes}a{seconds}";
            } else {
                elapsed = seconds + "x";
            }

            text = string.Format("{0} garbage files taking up space ({1})", BeatmapLibrary.Beatmaps.Count, elapsed);
        } else {
            text = String.Format("{0} garbage files taking up space", BeatmapLibrary.Beatmaps.Count);
        }

        statusText.Text = text;
    }

    /// <summary>
    /// Removes every external handler Initialize added, so the static event sources no longer
    /// reference this screen, then releases the overlay's events and all sprites.
    /// </summary>
    protected override void Dispose(bool disposing) {
        KeyboardHandler.OnKeyPressed -=
            OnKeyPressed;
        KeyboardHandler.KeyRepeated -= OnKeyRepeated;

        GameHost.LoadCompleted -= OnLoadCompleted;
        BanchoClient.PermissionsChanged -= UpdatePermissionIcons;

        if (volumeOverlay != null) {
            volumeOverlay.UnbindEvents();
        }

        if (spriteManager != null) {
            spriteManager.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Beat timing defaults to a 1000 ms clock from GameHost.Time. With a selected beatmap,
    /// unpaused audio with timing, and playback past the beat offset, it follows the song instead:
    /// for example, CurrentTime 10,250, BeatOffset 250 and BeatLength 500 give progress 0 and beat
    /// 20.
    /// </summary>
    public override void Draw() {
        int previousBeat = lastBeat;
        int beatProgress = GameHost.Time % 1000;
        lastBeat = GameHost.Time / 1000;
        int beatLength = 1000;
        if (BeatmapLibrary.SelectedBeatmapEntry != null && !AudioEngine.IsPaused && AudioEngine.HasTiming &&
            AudioEngine.CurrentTime - AudioEngine.BeatOffset > 0) {
            beatProgress = (int) ((AudioEngine.CurrentTime - AudioEngine.BeatOffset) %
                (logo.IsFinished
                    ? AudioEngine.BeatLength
                    : AudioEngine.BeatLength));
            lastBeat = (int) ((AudioEngine.CurrentTime -
                          AudioEngine.BeatOffset) / AudioEngine.BeatLength);
            beatLength = (int) AudioEngine.BeatLength;
        }

        // A new beat index spawns a ripple from the logo.
        if (previousBeat != lastBeat) {
            SpawnBeatRipple();
        }

        if (GameHost.IsActive2) {
            // Stars spawn on every frame whose beat progress is below the window: 50 ms, 100 ms in
            // kiai, or 2000 ms while logo.IsFinished. Without IsFinished they therefore come in a
            // burst at the start of each beat.
            if (beatProgress < (logo.IsFinished ? 2000 : AudioEngine.KiaiActive ? 100 : 50)) {
                // Placed at a random spot in the scaled window. Over 1000 ms the star scales from
                // 0.5 to 1 and rotates between two random angles in [-2, 2); it fades in within 80
                // ms and is gone by 1000 ms.
                AnimatedSprite2 star = new AnimatedSprite2(starTexture,
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                    new Vector2(GameHost.Random.Next(0, (int) (GameHost.WindowWidth / GameHost.WindowRatio)),
                        GameHost.Random.Next(0, (int) (GameHost.WindowHeight / GameHost.WindowRatio))), 0.2f, false,
                    Color.White);
                star.scaleValue = 0.8f;
                Transformation scale = new Transformation(TransformationType.Scale, 0.5f, 1, GameHost.Time,
                    GameHost.Time + 1000);
                Transformation fadeIn = new Transformation(TransformationType.Fade, 0, 1, GameHost.Time,
                    GameHost.Time + 80);
                Transformation fadeOut = new Transformation(TransformationType.Fade, 1, 0, GameHost.Time + 80, GameHost.Time + 1000);
                Transformation rotation = new Transformation(TransformationType.Rotation, (float) (GameHost.Random.NextDouble() * 4 - 2),
                    (float) (GameHost.Random.NextDouble() * 4 - 2),
                    GameHost.Time, GameHost.Time + 1000);
                scale.Easing = FadeDirection.In;
                fadeIn.Easing = FadeDirection.In;
                fadeOut.Easing = FadeDirection.In;
                rotation.Easing = FadeDirection.In;
                star.transformations.Add(scale);
                star.transformations.Add(fadeIn);
                star.transformations.Add(fadeOut);
                star.transformations.Add(rotation);
                spriteManager.AddSprite(star);
            }
        }

        bool kiaiActive = AudioEngine.KiaiActive &&
                          !AudioEngine.IsPaused;

        // Across each beat, the logo eases from 1.05 to 1 (plus the pulse). The overlay goes from
        // 0.4 opacity (0.1 in kiai) to 0 and from 1.05 to 1.08 scale, and it is culled during
        // kiai.
        logo.scaleValue = SpriteManager3.EaseIn(beatProgress, 1.05f + logoPulse, 1 + logoPulse, beatLength);
        logoOverlay.Opacity = SpriteManager3.EaseIn(beatProgress, kiaiActive ? 0.1f : 0.4f, 0, beatLength);
        logoOverlay.scaleValue = SpriteManager3.EaseIn(beatProgress, 1.05f + logoPulse, 1.08f + logoPulse, beatLength);
        logoOverlay.isCulled = kiaiActive;

        // The values set above apply to this frame's draw.
        spriteManager.DrawSprites();

        base.Draw();
    }


    /// <summary>
    /// The ripple grows from the logo's current scale to 1.4 times it over 1000 ms, starting at 0.1
    /// opacity and fading out.
    /// </summary>
    private void SpawnBeatRipple() {
        AnimatedSprite2 ripple = new AnimatedSprite2(SkinManager.LoadTexture("circles/0"),
            FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game,
            logo.Position, 0.2f, false, Color.White);
        ripple.isCulled = true;
        ripple.Opacity = 0.1f;
        ripple.FadeOut(1000);
        ripple.transformations.Add(new Transformation(TransformationType.Scale, logo.scaleValue, logo.scaleValue * 1.4f,
            GameHost.Time, GameHost.Time + 1000, FadeDirection.In));
        spriteManager.AddSprite(ripple);
    }

    /// <summary>
    /// A fountain fires only on entering kiai, at most once per 500 ms, and only when playback is
    /// within 500 ms of the active timing point's offset, so seeking into the middle of a kiai
    /// section does not fire it.
    /// </summary>
    public override void Update() {
        if (wasKiai != AudioEngine.KiaiActive) {
            wasKiai = AudioEngine.KiaiActive;
            if (wasKiai) {
                if (lastKiaiFountain == 0 || GameHost.Time - lastKiaiFountain > 500) {
                    if (Math.Abs(AudioEngine.CurrentTime -
                                 AudioEngine.ActiveTimingPoint.Offset) < 500) {
                        // direction is -1, 0 or 1, since the upper bound is exclusive. It sets
                        // which way the spread leans; 0 leaves only the jitter.
                        int direction =
                            GameHost.Random.Next(-1, 2);
                        // Spawns 100 pairs of stars with starts staggered 10 ms apart, the last at
                        // 990 ms, each living 300 to 1299 ms. Each star's scale grows from 1 to at
                        // most 2.8 (2.1 with reduced effects) while it fades to 0. The same three
                        // transformation objects are shared by the left and right star.
                        for (int i = 0; i < 100; i++) {
                            int start = GameHost.Time + i * 10;
                            int end = start + GameHost.Random.Next(300, 1300);

                            Transformation scale = new Transformation(TransformationType.Scale, 1f,
                                (float) (GameHost.Random.NextDouble() *
                                         (ConfigManager.ReducedEffects ? 1.1 : 1.8) + 1), start, end);
                            Transformation fade = new Transformation(TransformationType.Fade, 1f, 0, start, end);
                            Transformation rotation = new Transformation(TransformationType.Rotation,
                                (float) (GameHost.Random.NextDouble() * 4 - 2),
                                (float) (GameHost.Random.NextDouble() * 4 - 2), start, end);

                            scale.Easing = FadeDirection.In;
                            fade.Easing = FadeDirection.In;
                            rotation.Easing = FadeDirection.In;

                            // The left origin is 100 units from the left at y 490; the right
                            // origin mirrors it from ScaledWidth.
                            Vector2 origin = new Vector2(100, 490);
                            AnimatedSprite2 leftStar = new AnimatedSprite2(starTexture,
                                FieldType.Standard, Anchor.Centre, RestartTarget.Game, origin, 1f,
                                false, Color.White);
                            leftStar.isCulled = true;
                            // Scale x spreads with i. For direction 1, i 0 gives -450, i 50 gives
                            // 0 and i 99 gives 441, each plus a jitter of -50 to 49; the right
                            // star mirrors this with -450. Y is -800 to -701. Each star is handed
                            // to ParticlePhysics with transformations disabled.
                            leftStar.Scale = new Vector2(direction * (i - 50f) / 50f * 450 +
                                                         GameHost.Random.Next(-50, 50),
                                (float) GameHost.Random.Next(-800, -700));
                            leftStar.Lifetime = 60;
                            leftStar.isTransformationEnabled = false;

                            leftStar.transformations.Add(scale);
                            leftStar.transformations.Add(fade);
                            leftStar.transformations.Add(rotation);
                            spriteManager.AddSprite(leftStar);
                            GameHost.ParticlePhysics.AddParticle(leftStar);

                            origin = new Vector2(GameHost.ScaledWidth - 100,
                                490);
                            AnimatedSprite2 rightStar = new AnimatedSprite2(starTexture,
                                FieldType.Standard, Anchor.Centre, RestartTarget.Game, origin, 1f,
                                false, Color.White);
                            rightStar.Scale = new Vector2(direction * (i - 50f) / 50f * -450 +
                                                          GameHost.Random.Next(-50, 50),
                                (float) GameHost.Random.Next(-800, -700));
                            rightStar.Lifetime = 60;
                            rightStar.isCulled = true;
                            rightStar.transformations.Add(scale);
                            rightStar.transformations.Add(fade);
                            rightStar.transformations.Add(rotation);
                            rightStar.isTransformationEnabled = false;
                            spriteManager.AddSprite(rightStar);
                            GameHost.ParticlePhysics.AddParticle(rightStar);
                        }

                        lastKiaiFountain = GameHost.Time;
                    }
                }
            }
        }

        // One-time first-run step, reached only once flashSprite's isFinishedFlag reads false. It
        // starts the music if needed, refreshes the status and clears isFirstRun, so flashSprite
        // is never read again.
        if (isFirstRun && !flashSprite.isFinishedFlag) {
            if (!GameHost.MusicStarted) {
                GameHost.PlayNextTrack();
            }

            UpdateStatusText();
            isFirstRun = false;
        }

        // After a click's -0.08, the pulse climbs back by 0.012 per frame, taking about seven
        // frames. It then rises to 0.1 while logo.IsFinished, or decays to 0 otherwise.
        if (GameHost.IsActive2) {
            if (logo.IsFinished || logoPulse < 0) {
                logoPulse = Math.Min(logoPulse + 0.012f, 0.1f);
            } else {
                logoPulse = Math.Max(logoPulse - 0.012f, 0);
            }
        }

        // The level packs the left channel into the low word and the right channel into the high
        // word.
        int level = Un4seen.Bass.Bass.BASS_ChannelGetLevel(AudioEngine.AudioStream);
        int leftLevel = Un4seen.Bass.Utils.LowWord32(level);
        int rightLevel = Un4seen.Bass.Utils.HighWord32(level);

        UpdateIdleState();

        // Paused audio hides both visualizers within 50 ms. Otherwise they pulse only on the first
        // beat of each bar, or on every beat in kiai, where even beats light the left side and odd
        // beats the right, and only while the preview is idle.
        if (AudioEngine.IsPaused) {
            leftVisualizer.FadeOut(50);
            rightVisualizer.FadeOut(50);
        } else if (AudioEngine.IsNewBeat) {
            if (AudioEngine.KiaiActive ||
                AudioEngine.BeatIndex %
                (int) AudioEngine.CurrentTimeSignature == 0) {
                if (GameHost.CurrentPreviewState == LoadingState.Idle) {
                    if (!AudioEngine.KiaiActive ||
                        AudioEngine.BeatIndex % 2 == 0) {
                        // Opacity maps the level to 0..0.5: a level of 32768 gives
                        // (65536-20000)/45536 = 1, halved to 0.5, and levels up to 10000 give 0.
                        // The visualizer then fades out over one beat.
                        leftVisualizer.Opacity =
                            Math.Max(0, (2 * leftLevel - 20000) / 45536f) / 2;
                        leftVisualizer.FadeOut(
                            (int) AudioEngine.BeatLength);
                    }

                    if (!AudioEngine.KiaiActive ||
                        AudioEngine.BeatIndex % 2 == 1) {
                        rightVisualizer.Opacity =
                            Math.Max(0, (2 * rightLevel - 20000) / 45536f) / 2;
                        rightVisualizer.FadeOut(
                            (int) AudioEngine.BeatLength);
                    }
                }
            }
        }

        // Steps by exactly 1000, so the refresh stays aligned to whole seconds.
        if (GameHost.Time - lastStatusUpdate >= 1000) {
            lastStatusUpdate += 1000;
            UpdateStatusText();
        }

        if (GameHost.IsActive2) {
            // The target is 1 in kiai, else 0.6 plus 0.4 times the clamped loudness: a summed
            // level of 52768 gives 12768/25536 = 0.5, so 0.8. Brightness rises by 0.005 per frame
            // but falls by only 0.0005, so it brightens quickly and dims slowly.
            float targetBrightness = AudioEngine.KiaiActive
                ? 1f
                : 0.6f + Math.Min(1, Math.Max(0, (leftLevel + rightLevel - 40000) / 25536f)) * 0.4f;
            if (targetBrightness > backgroundBrightness) {
                backgroundBrightness = Math.Min(1, backgroundBrightness + 0.005f);
            } else {
                backgroundBrightness = Math.Max(0, backgroundBrightness - 0.0005f);
            }

            if (background != null) {
                background.Colour = ColorMath.Darken(Color.White, 1 - backgroundBrightness);
            }
        }

        base.Update();
    }

    /// <summary>
    /// While awake, mouse movement while the window is active refreshes lastInteraction. While
    /// idle, only a horizontal shake wakes the menu. Each mainly horizontal move opposite to the
    /// last counted one (in any direction the first time) must come within 200 ms of it. Five in a
    /// row bring shakeCount to 0, which counts as an interaction and plays the hover sound.
    /// </summary>
    private void UpdateIdleState() {
        if (!isIdle) {
            if (InputManager.MousePosition != lastMousePosition &&
                Microsoft.Xna.Framework.Game.IsActive) {
                lastInteraction = GameHost.Time;
            }
        } else {
            int direction = 0;
            if (lastMousePosition.X < InputManager.MousePosition.X) {
                direction = 1;
            } else if (lastMousePosition.X > InputManager.MousePosition.X) {
                direction = -1;
            }

            if (Microsoft.Xna.Framework.Game.IsActive && direction != 0 && direction != lastShakeDirection &&
                Math.Abs(InputManager.MousePosition.X - lastMousePosition.X) >
                Math.Abs(InputManager.MousePosition.Y - lastMousePosition.Y)) {
                shakeTimeout = GameHost.Time + 200;
                lastShakeDirection = direction;
                shakeCount--;
            } else if (GameHost.Time > shakeTimeout) {
                shakeCount = 5;
            }

            if (shakeCount == 0) {
                lastInteraction = GameHost.Time;
                AudioEngine.PlaySample(AudioEngine.SampleMenuHover);
            }
        }

        // Toggles when the 6000 ms inactivity test disagrees with isIdle. A last interaction at
        // 10,000 means idle from 16,001, and a fresh interaction wakes the menu on the same call.
        // Nothing toggles while lastInteraction is still 0.
        if (lastInteraction > 0 && GameHost.Time - lastInteraction > 6000 != isIdle) {
            SetIdle(!isIdle);
        }

        // Stored on every call, so the next call measures movement since this frame.
        lastMousePosition = InputManager.MousePosition;
    }

    /// <summary>
    /// instant turns the fade and move durations to 0; Initialize uses it.
    /// </summary>
    private void SetIdle(bool idle, bool instant = false) {
        isIdle = idle;
        // Going idle resets shake detection, hides the current state's buttons and info text with
        // animations off, and slides the logo and overlay to x 0 over 2000 ms. It also loops the
        // loading circle: fade in over 2 s, hold, fade out by 5 s, repeating with a 4000 ms loop
        // delay.
        if (isIdle) {
            shakeCount = 5;
            lastShakeDirection = 0;
            menuButtons[menuState].ForEach(sprite => {
                sprite.FadeOut(instant ? 0 : 500);
                sprite.hasAnimations = false;
            });

            infoSprites.ForEach(sprite => {
                sprite.FadeOut(instant ? 0 : 500);
            });

            logo.MoveToWithEasing(new Vector2(0, logoOverlay.Position.Y), instant ? 0 : 2000,
                FadeDirection.In);
            logoOverlay.MoveToWithEasing(new Vector2(0, logoOverlay.Position.Y), instant ? 0 : 2000,
                FadeDirection.In);

            loadingCircle.isLooping = true;
            loadingCircle.hasAnimations = true;
            loadingCircle.scaleValue = 1f;
            loadingCircle.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, GameHost.Time,
                GameHost.Time + 2000));
            loadingCircle.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, GameHost.Time + 3000,
                GameHost.Time + 5000));
            loadingCircle.transformations.ForEach(transformation => {
                transformation.LoopDelay = 4000;
                transformation.Loop = true;
            });
        } else {
            infoSprites.ForEach(sprite => {
                sprite.FadeIn(instant ? 0 : 500);
            });

            // Waking staggers the buttons: duration = delay += 100 gives 200, 300, 400 and 500 ms
            // for the four, each fading in and sliding from 50 units left. Highlights skip this
            // but regain their animations.
            int delay = 100;
            menuButtons[menuState].ForEach(sprite => {
                if (sprite.Lifetime == (int) menuState) {
                    int duration = delay += 100;
                    sprite.FadeIn(500);
                    sprite.Position = sprite.InitialPosition - new Vector2(50, 0);
                    sprite.MoveToWithEasing(sprite.InitialPosition, duration, FadeDirection.In);
                }

                sprite.hasAnimations = true;
            });

            // The overlay returns to the logo's initial position, keeping the two aligned.
            logo.MoveToWithEasing(logo.InitialPosition, 500, FadeDirection.In);
            logoOverlay.MoveToWithEasing(logo.InitialPosition, 500, FadeDirection.In);
            // Clears the idle loop, then pops the circle from scale 1 to 3 while fading it out
            // over 140 ms.
            loadingCircle.transformations.Clear();
            loadingCircle.hasAnimations = false;
            loadingCircle.FadeOutFromOne(140);
            loadingCircle.transformations.Add(new Transformation(TransformationType.Scale, 1, 3, GameHost.Time,
                GameHost.Time + 140));
        }
    }

    /// <summary>
    /// Needs a login. The hit sound plays only from Main, and a call made while already in Play
    /// changes nothing.
    /// </summary>
    private void OnPlayClicked(object sender, EventArgs args) {
        if (!BanchoClient.CheckLogin()) {
            return;
        }

        if (menuState == MenuState.Main) {
            AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        }

        ChangeMenuState(MenuState.Play);
    }

    /// <summary>
    /// A lower enum value means going back. The new state's sprites have their transformations
    /// cleared and return to their initial positions. Its buttons fade in over 80 ms, sliding in
    /// from 15 units right when going back or 30 units left when going forward. Every other state's
    /// sprites move by -30 or +5, fade out in 160 ms and stop animating. Highlights of the new
    /// state stay transparent until hovered.
    /// </summary>
    private void ChangeMenuState(MenuState state) {
        if (menuState == state) {
            return;
        }

        bool goingBack = state < menuState;
        menuState = state;
        foreach (KeyValuePair<MenuState, List<AnimatedSprite2>> entry in menuButtons) {
            if (menuState == entry.Key) {
                foreach (AnimatedSprite2 sprite in entry.Value) {
                    sprite.transformations.Clear();
                    sprite.Position = sprite.InitialPosition;
                    sprite.hasAnimations = true;
                    if (sprite.Lifetime == (int) menuState) {
                        sprite.FadeIn(80);
                        sprite.Position =
                            sprite.InitialPosition + new Vector2(goingBack ? 15 : -30, 0);
                        sprite.MoveToWithEasing(sprite.InitialPosition, 200, FadeDirection.In);
                    }
                }
            } else {
                foreach (AnimatedSprite2 sprite in entry.Value) {
                    sprite.MoveByWithEasing(new Vector2(goingBack ? -30 : 5, 0), 200, FadeDirection.In);
                    sprite.FadeOut(160);
                    sprite.hasAnimations = false;
                }
            }
        }
    }

    /// <summary>
    /// Slides every button and highlight of every state 50 units left and fades them out in 100 ms,
    /// except the clicked sprite and the highlight in its Tag.
    /// </summary>
    private void HideButtons(object except) {
        foreach (var entry in menuButtons) {
            foreach (var sprite in entry.Value) {
                if (except == null || sprite != except && sprite != ((AnimatedSprite2)except).Tag) {
                    sprite.transformations.Clear();
                    sprite.MoveBy(new Vector2(-50, 0), 100);
                    sprite.FadeOut(100);
                }
            }
        }
    }

    /// <summary>
    /// The login is checked before the idle check, whereas options and exit check idle first.
    /// </summary>
    private void OnEditClicked(object sender, EventArgs args) {
        if (!BanchoClient.CheckLogin()) {
            return;
        }

        if (WakeFromIdle())
            return;

        GameplayComponent.PlayMode2 = PlayModes.Osu;
        AudioEngine.KeepMusicPlaying = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        GameHost.ChangeMode(GameMode.SelectEdit);
        HideButtons(sender);
    }

    /// <summary>
    /// Idle check first, so a click while idle only wakes the menu, without a login check.
    /// </summary>
    private void OnOptionsClicked(object sender, EventArgs args) {
        if (WakeFromIdle()) return;
        if (!BanchoClient.CheckLogin()) return;
        AudioEngine.KeepMusicPlaying = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        GameHost.ChangeMode(GameMode.Options);
        HideButtons(sender);
    }

    /// <summary>
    /// Passes whether a multiplayer room is open to GameHost.Exit.
    /// </summary>
    private void OnExitClicked(object sender, EventArgs args) {
        if (WakeFromIdle()) return;
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        GameHost.Exit(ChatComponent.InMultiplayerRoom);
    }

    /// <summary>
    /// Main has no general idle check: P wakes silently and opens Play regardless, E and O rely on
    /// their handlers' own idle checks, Escape and Q exit at once, and D, F and B act directly. In
    /// Play, any key only wakes an idle menu; P behaves like a logo click, which in Play starts
    /// singleplayer.
    /// </summary>
    private void OnKeyPressed(object sender, Keys key) {
        if (menuState == MenuState.Main) {
            switch (key) {
                case Keys.P:
                    WakeFromIdle(true);
                    OnPlayClicked(null, null);
                    break;
                case Keys.E:
                    OnEditClicked(null, null);
                    break;
                case Keys.O:
                    OnOptionsClicked(null, null);
                    break;
                case Keys.Escape:
                case Keys.Q:
                    GameHost.Exit(true);
                    break;
                case Keys.D:
                    OnOnlineSelectionClicked(null, null);
                    break;
                case Keys.F:
                    GameHost.ToggleFullscreen();
                    break;
                case Keys.B:
                    StartBenchmark();
                    break;
            }
        } else {
            if (WakeFromIdle()) return;
            switch (key) {
                case Keys.B:
                case Keys.Escape:
                    OnBackClicked(null, null);
                    break;
                case Keys.P:
                    OnLogoClicked(null, null);
                    break;
                case Keys.M:
                    OnMultiplayerClicked(null, null);
                    break;
                case Keys.S:
                    OnSpecialClicked(null, null);
                    break;
            }
        }
    }

    /// <summary>
    /// Needs the Supporter flag, so without it the D key does nothing, just as the hidden selection
    /// sprite does nothing.
    /// </summary>
    private void OnOnlineSelectionClicked(object sender, EventArgs args) {
        if ((BanchoClient.UserPermissions & Permissions.Supporter) == 0) return;
        AudioEngine.KeepMusicPlaying = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        GameHost.ChangeMode(GameMode.OnlineSelection);
    }

    /// <summary>
    /// Full benchmark: results are submitted and the question is not asked again.
    /// </summary>
    private void OnFullBenchmarkSelected(object sender, EventArgs args) {
        ConfigManager.SubmitBenchmarks = true;
        ConfigManager.AskBeforeBenchmark = false;
        RunBenchmark();
    }

    /// <summary>
    /// Adds the bar and message only when InfoSpriteManager finds no sprites for the "modkeyerrors"
    /// owner, the tag the message carries, so repeated declines do not stack them. The bar is a
    /// black 24-unit strip across the window that rises 24 units over 1500 ms; clicking it switches
    /// to update mode. The dialog closes either way.
    /// </summary>
    private static void OnWelcomeDeclined(object sender, EventArgs args) {
        if (GameHost.InfoSpriteManager.FindSpritesByOwner("modkeyerrors").Count < 1) {
            AnimatedSprite2 bar = new AnimatedSprite2(
                GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0, 480), 0.7f, true, Color.Black, "logo");
            bar.scaleValue = 1.6f;
            bar.Scale = new Vector2(GameHost.ScaledWidth, 24);
            bar.isCulledOnScreen = true;
            bar.MoveBy(new Vector2(0, -24), 1500);
            Transformation hover = new Transformation(TransformationType.Fade, 0.8f, 1, 0, 300);
            hover.Easing = FadeDirection.Out;
            bar.hasAnimations = true;
            bar.isActive = true;
            bar.Completed += OnUpdateClicked;
            bar.LoopTransformation = hover;
            GameHost.InfoSpriteManager.AddSprite(bar);

            TextSprite message = new TextSprite("You are disabling mods Gartanix can no longer handle. Please make sure you don't have mods that affect gameplay enabled.", 24, new Vector2(GameHost.ScaledWidth / 2, 492), Vector2.Zero, 0.9f,
                true, Color.GreenYellow, false);
            message.Tag = "modkeyerrors";
            message.Anchor = Anchor.Centre;
            message.MoveBy(new Vector2(0, -24), 1500);
            GameHost.InfoSpriteManager.AddSprite(message);
        }

        GameHost.CloseDialog();
    }

    /// <summary>
    /// With AskBeforeBenchmark set, it offers a dialog whose first two choices both clear the flag,
    /// so later presses go straight to RunBenchmark.
    /// </summary>
    private void StartBenchmark() {
        if (ConfigManager.AskBeforeBenchmark) {
            ScoreListComponent dialog = new ScoreListComponent(
                "Are you sure you want to skip the benchmark? (requires 60fps+)", true);
            dialog.AddButton("100% do not skip", Color.YellowGreen, OnFullBenchmarkSelected);
            dialog.AddButton("yes skip", Color.Orange, (sender, args) => {
                ConfigManager.SubmitBenchmarks = false;
                ConfigManager.AskBeforeBenchmark = false;
                RunBenchmark();
            });
            dialog.AddButton("YES!!!!!!", Color.Red, (sender, args) => {
            });

            GameHost.ShowDialog(dialog);
        } else {
            RunBenchmark();
        }
    }

    /// <summary>
    /// Benchmark mode opens only with an unlimited frame limiter; otherwise a dialog is shown and
    /// the mode stays the same.
    /// </summary>
    private void RunBenchmark() {
        if (IsFrameLimiterUnlimited()) {
            GameHost.ChangeMode(GameMode.Benchmark);
            return;
        }

        ScoreListComponent dialog = new ScoreListComponent(
            "first time users require a GartaNix benchmark before playing any other maps", true);
        dialog.AddButton("play everything at the bottom", Color.YellowGreen, (sender, args) => {
        });

        GameHost.ShowDialog(dialog);
    }

    /// <summary>
    /// Either the benchmark or the general frame limiter setting being CompletelyUnlimited is
    /// enough.
    /// </summary>
    private bool IsFrameLimiterUnlimited() {
        return ConfigManager.BenchmarkFrameLimiter == FrameLimiter.CompletelyUnlimited ||
               ConfigManager.FrameLimiter == FrameLimiter.CompletelyUnlimited;
    }
}
