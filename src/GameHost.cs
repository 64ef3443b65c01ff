using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using osu.Constants;
using osu_common.Helpers;

/// <summary>
/// The game's clock, the change of screens, the window's coordinates and the shared layers.
/// </summary>
/// <remarks>
/// Coordinates: the screens are laid out in a 640x480 design space ("standard" coordinates). It
/// is scaled by WindowRatio to fit the window's height (or its width, in a window narrower than
/// 4:3) and centred: OffsetX and OffsetY are the window pixels left over on each side. Skin
/// textures are drawn for a 1024x768 design, so a sprite is scaled by SpriteRatio. The 512x384
/// gamefield sits in the design space at (64, 48) at a field scale of 1; a smaller FieldScale
/// shrinks it about the design space's centre horizontally and with three quarters of the spare
/// height above it. Field coordinates become window pixels through FieldRatio and the field's
/// offset.
/// </remarks>
internal class GameHost : Game
{
    internal static GameHost Instance;

    internal static readonly Scheduler Scheduler = new Scheduler();

    /// <summary>
    /// Set while a debugger is attached; the splash window is skipped then.
    /// </summary>
    internal static readonly bool IsDebug = Debugger.IsAttached;

    internal static bool ShowInfo;

    internal static bool IsCriticalError;

    internal static GameMode CurrentMode = GameMode.Unknown;

    /// <summary>
    /// The screen of the current mode; null for a mode that has no screen.
    /// </summary>
    internal static GameComponent RunningComponent;

    internal readonly GraphicsDeviceManager Graphics;

    internal bool SkipDrawcall;

    internal GameHost(string commands)
    {
        Instance = this;
        // A new game has no screen yet, whatever an earlier one in this process left.
        CurrentMode = GameMode.Unknown;
        RunningComponent = null;
        // Under Mono, two threads that open their first windows at the same time crash Windows
        // Forms: when the program runs from its own start, the game's window waits for the splash
        // window that Launcher opens on a thread of its own.
        if (!IsDebug && Assembly.GetEntryAssembly() == typeof(GameHost).Assembly)
            MainForm.Opened.WaitOne(5000);
        Graphics = new GraphicsDeviceManager(this);
        Graphics.PreferredBackBufferWidth = 1024;
        Graphics.PreferredBackBufferHeight = 768;
        Window.Title = Launcher.ExecutableName;
        if (commands != null)
            HandleArguments(commands);
    }

    internal static string GetOsuVersion(bool debug)
    {
        string version = "b" + ModVersion.BuildDate.Replace("-", "") + "." + ModVersion.ShortHash;
        return debug ? version + "-debug" : version;
    }

    /// <summary>
    /// Starts the program again once this copy has ended.
    /// </summary>
    internal static void Restart(string executablePath)
    {
        if (Type.GetType("Mono.Runtime") != null)
            Process.Start("mono", "\"" + executablePath + "\"");
        else
            Process.Start(executablePath);
    }

    /// <summary>
    /// A command line given to this copy, or handed on by a copy started after it.
    /// </summary>
    internal static void HandleArguments(string commands)
    {
        Logger.Log("Arguments: " + commands);
    }

    #region Clock

    /// <summary>
    /// The game clock in milliseconds: the time of the current frame, advancing at SpeedFactor.
    /// </summary>
    internal static int Time;

    /// <summary>
    /// Milliseconds of game time since the previous frame.
    /// </summary>
    internal static double ElapsedTime;

    /// <summary>
    /// The frame's game time in frames of 60 per second.
    /// </summary>
    internal static double ElapsedFrames;

    /// <summary>
    /// How fast game time runs against real time; 0 stops it.
    /// </summary>
    internal static double SpeedFactor = 1;

    private static double targetSpeed = 1;
    private static double exactTime;
    private static bool frameTimerReset;

    /// <summary>
    /// Milliseconds spent on the menu, counted while the menu is the current mode.
    /// </summary>
    internal static int MenuElapsed;

    private static int lastInputTime;
    private static Microsoft.Xna.Framework.Input.MouseState lastMouse;
    private static int lastKeyCount;

    /// <summary>
    /// Milliseconds since the mouse or the keyboard was last used.
    /// </summary>
    internal static int IdleTime
    {
        get { return Time - lastInputTime; }
    }

    /// <summary>
    /// Set by options when the frame limiter changes; the next frame starts its timing anew.
    /// </summary>
    internal static bool FrameLimiterChanged;

    internal static readonly Random Random = new Random();

    /// <summary>
    /// The culture numbers and dates are written and read in.
    /// </summary>
    internal static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

    /// <summary>
    /// The time of the given clock: the game's, or the playing track's.
    /// </summary>
    internal static int GetTime(RestartTarget target)
    {
        return target == RestartTarget.Audio ? Clock<int>.Read(AudioEngine.CurrentTime) : Time;
    }

    /// <summary>
    /// Sets how fast game time runs; smoothly, the speed glides there over about 200 ms.
    /// </summary>
    internal static void SetSpeed(float speed, bool smooth)
    {
        targetSpeed = speed;
        if (!smooth)
            SpeedFactor = speed;
    }

    /// <summary>
    /// The next frame counts no elapsed time, so a long load does not show as one long frame.
    /// </summary>
    internal static void ResetFrameTimer()
    {
        frameTimerReset = true;
    }

    private static double realElapsed;

    private static void UpdateTime(GameTime gameTime)
    {
        realElapsed = gameTime.ElapsedRealTime.TotalMilliseconds;
        if (frameTimerReset || FrameLimiterChanged)
        {
            realElapsed = 0;
            frameTimerReset = false;
            FrameLimiterChanged = false;
        }

        if (SpeedFactor != targetSpeed)
        {
            double step = realElapsed / 200;
            SpeedFactor = SpeedFactor < targetSpeed
                ? Math.Min(targetSpeed, SpeedFactor + step)
                : Math.Max(targetSpeed, SpeedFactor - step);
        }

        ElapsedTime = realElapsed * SpeedFactor;
        ElapsedFrames = ElapsedTime / (1000d / 60);
        exactTime += ElapsedTime;
        Time = (int)exactTime;

        if (CurrentMode == GameMode.Menu)
            MenuElapsed += (int)realElapsed;
    }

    private static void UpdateIdleTime()
    {
        Microsoft.Xna.Framework.Input.MouseState mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
        int keyCount = Microsoft.Xna.Framework.Input.Keyboard.GetState().GetPressedKeys().Length;
        if (mouse.X != lastMouse.X || mouse.Y != lastMouse.Y || mouse.ScrollWheelValue != lastMouse.ScrollWheelValue
            || mouse.LeftButton != lastMouse.LeftButton || mouse.RightButton != lastMouse.RightButton
            || keyCount != lastKeyCount)
            lastInputTime = Time;
        lastMouse = mouse;
        lastKeyCount = keyCount;
    }

    #endregion

    #region Modes and the change of screens

    /// <summary>
    /// The mode before the current one; a screen entered for a while (import, package update)
    /// returns to it.
    /// </summary>
    internal static GameMode PreviousMode = GameMode.Unknown;

    internal const GameMode PlayingMode = GameMode.Play;

    /// <summary>
    /// Where the change of screens is: WaitingLoad while the new screen loads, FadeIn while the
    /// black cover fades off it, Idle once it shows; FadeOut while the game fades out to quit.
    /// </summary>
    internal static LoadingState CurrentPreviewState = LoadingState.Idle;

    /// <summary>
    /// The opacity of the black cover over the screen, in percent.
    /// </summary>
    internal static double Usage;

    /// <summary>
    /// Raised when a screen reports that it has loaded.
    /// </summary>
    internal static event EventHandler LoadCompleted;

    /// <summary>
    /// Raised on the first frame a new screen shows uncovered.
    /// </summary>
    internal static event EventHandler OnFirstPass;

    private static bool firstPassPending;
    private static bool exitPending;

    /// <summary>
    /// Percent of the cover that fades per millisecond.
    /// </summary>
    private const double FadeRate = 0.25;

    /// <summary>
    /// Set by the editor while it test-plays its beatmap; scores are not submitted then.
    /// </summary>
    internal static bool IsTestMode;

    /// <summary>
    /// Set while a play resumes from ResumeTime (a test play begun mid-map).
    /// </summary>
    internal static bool IsResuming;

    /// <summary>
    /// The time a test play starts at, and the time the editor returns to.
    /// </summary>
    internal static int ResumeTime;

    /// <summary>
    /// Set when the editor is entered from play; the editor seeks to ResumeTime once.
    /// </summary>
    internal static bool HasPendingSeek;

    /// <summary>
    /// Set while a blocking Windows Forms window is open over the game.
    /// </summary>
    internal static bool ModalOpen;

    /// <summary>
    /// The game runs a screen with no blocking window over it: the chat may be opened, and in play
    /// spectating is refused.
    /// </summary>
    internal static bool IsPlaying
    {
        get { return RunningComponent != null && !ModalOpen; }
    }

    /// <summary>
    /// Ends the screen that runs and starts the one of the given mode; with force the screen of
    /// the current mode starts anew. The new screen is covered in black until it has loaded, then
    /// the cover fades off.
    /// </summary>
    internal static void ChangeMode(GameMode mode, bool force = false)
    {
        if (mode == CurrentMode && !force)
            return;
        if (mode == GameMode.Quit)
        {
            Instance.Exit();
            return;
        }

        if (ActiveDialog != null)
            CloseDialog();
        if (EditorMenu != null && CurrentMode == GameMode.Edit && mode != GameMode.Edit)
        {
            EditorMenu.UnbindController();
            MainWindow.Controls.Remove(EditorMenu);
        }
        if (RunningComponent != null)
        {
            Instance.Components.Remove(RunningComponent);
            RunningComponent.Dispose();
        }

        if (mode != CurrentMode)
            PreviousMode = CurrentMode;
        if (mode == GameMode.Edit && CurrentMode == GameMode.Play)
            HasPendingSeek = true;
        if (mode == GameMode.Play)
            IsResuming = IsTestMode;
        else
            IsTestMode = false;

        CurrentMode = mode;
        // The music controls are shown, and hear their keys, on the main menu (song selection
        // gives F1 to F3 other uses).
        HudOverlay.IsHudVisible = mode == GameMode.Menu;
        Logger.Log("Mode: " + mode);
        CurrentPreviewState = LoadingState.WaitingLoad;
        Usage = 100;
        firstPassPending = true;
        RunningComponent = CreateScreen(mode);
        if (RunningComponent != null)
            Instance.Components.Add(RunningComponent);
        // A screen that does not report its loading counts as loaded once initialized.
        if (CurrentPreviewState == LoadingState.WaitingLoad)
            LoadComplete();
    }

    private static GameComponent CreateScreen(GameMode mode)
    {
        switch (mode)
        {
            case GameMode.Menu:
                return new MainMenuScreen(Instance);
            case GameMode.Edit:
                return new BeatmapEditorHost(Instance);
            case GameMode.Play:
                // A test play from the editor runs in the overlay that returns to the editor.
                if (IsTestMode)
                    return new GameplayOverlay();
                // A match's play: started by the match setup screen.
                return MultiplayerLobbyComponent.MatchState == MultiplayerState.Play ? new MultiplayerRoom2() : new GameplayComponent();
            case GameMode.SelectPlay:
            case GameMode.SelectEdit:
            case GameMode.SelectMulti:
                return new SongSelectionComponent(Instance);
            case GameMode.Options:
                return new OptionsScreen(Instance);
            case GameMode.OptionsOffsetWizard:
                return new CalibrationScreen(Instance);
            case GameMode.OptionsSkin:
                return new SkinSelectScreen(Instance);
            case GameMode.Rank:
                return new GameplayScreen(Instance);
            case GameMode.RankingVs:
                return new ModSelectScreen(Instance);
            case GameMode.RankingTagCoop:
                return new ModSelectScreen2(Instance);
            case GameMode.RankingTeam:
                return new MatchScoreOverlay(Instance);
            case GameMode.Lobby:
                return new MultiplayerLobbyComponent(Instance);
            case GameMode.MatchSetup:
                return new CurrentLobby(Instance);
            case GameMode.OnlineSelection:
                return new MessageListScreen(Instance);
            case GameMode.BeatmapImport:
                // Song selection left with nothing to import (Escape in the other play modes)
                // ends on the menu; an import returns where it came from.
                return new BeatmapImportComponent(Instance, PreviousMode == GameMode.SelectPlay && !BeatmapImportComponent.pendingImport ? GameMode.Menu : PreviousMode);
            case GameMode.PackageUpdater:
                return new MapDownloader(Instance, PreviousMode);
            case GameMode.Special:
                // The menu's "special" button: the picker of the other three play modes.
                return new MainMenuComponent(Instance);
            case GameMode.Update:
            case GameMode.Benchmark:
            case GameMode.BenchmarkLeaderboard:
                // Stand-ins: the updater (a program of its own that fetches new versions), the
                // benchmark of the renderer (which this build stands in for) and its online
                // leaderboard are not part of this build; it says so and goes back.
                NotificationManager.ShowMessage(string.Format(Messages.NotInThisBuild, mode), 3000);
                GameMode back = PreviousMode;
                Scheduler.Add(delegate { ChangeMode(back); }, true);
                return null;
            default:
                // UpdateSkin, Busy and Unknown have no screen; nothing changes to them.
                return null;
        }
    }

    /// <summary>
    /// Called by a screen once it has loaded: the cover starts to fade off it.
    /// </summary>
    internal static void LoadComplete()
    {
        if (CurrentPreviewState == LoadingState.WaitingLoad)
            CurrentPreviewState = LoadingState.FadeIn;
        EventHandler handler = LoadCompleted;
        if (handler != null)
            handler(null, EventArgs.Empty);
    }

    /// <summary>
    /// The state of a play ends with it.
    /// </summary>
    internal static void ResetMode()
    {
        IsResuming = false;
    }

    private static void UpdateTransition()
    {
        double step = realElapsed * FadeRate;
        switch (CurrentPreviewState)
        {
            case LoadingState.FadeIn:
                Usage = Math.Max(0, Usage - step);
                if (Usage == 0)
                    CurrentPreviewState = LoadingState.Idle;
                break;
            case LoadingState.FadeOut:
                Usage = Math.Min(100, Usage + step);
                if (Usage == 100 && exitPending)
                    Instance.Exit();
                break;
            case LoadingState.Idle:
                if (firstPassPending)
                {
                    firstPassPending = false;
                    EventHandler handler = OnFirstPass;
                    if (handler != null)
                        handler(null, EventArgs.Empty);
                }
                break;
        }
    }

    /// <summary>
    /// Quits the game: at once, or after fading to black.
    /// </summary>
    internal static void Exit(bool immediate)
    {
        if (immediate || exitPending)
        {
            Instance.Exit();
            return;
        }
        exitPending = true;
        CurrentPreviewState = LoadingState.FadeOut;
    }

    /// <summary>
    /// Quits the game and starts it again.
    /// </summary>
    internal static void Restart()
    {
        Launcher.RestartRequested = true;
        Instance.Exit();
    }

    #endregion

    #region Window and coordinates

    internal const int BaseWidth = 640;
    internal const int BaseHeight = 480;

    /// <summary>
    /// The height skin textures are drawn for.
    /// </summary>
    internal const int NativeHeight = 768;

    /// <summary>
    /// The gamefield's size in field coordinates.
    /// </summary>
    internal const int PlayfieldWidth = 512;
    internal const int PlayfieldHeight = 384;

    /// <summary>
    /// The playfield a scrolling mode narrows to (Hidden): four fifths of its width, full height
    /// in design coordinates.
    /// </summary>
    internal const int NarrowPlayfieldWidth = PlayfieldWidth * 4 / 5;
    internal const int NarrowPlayfieldHeight = BaseHeight;

    /// <summary>
    /// The back buffer's size in pixels.
    /// </summary>
    internal static int WindowWidth = 1024;
    internal static int WindowHeight = 768;

    /// <summary>
    /// Window pixels per design unit.
    /// </summary>
    internal static float WindowRatio
    {
        get { return Math.Min((float)WindowWidth / BaseWidth, (float)WindowHeight / BaseHeight); }
    }

    /// <summary>
    /// The scale of a skin texture's pixels in the window.
    /// </summary>
    internal static float SpriteRatio
    {
        get { return WindowRatio * BaseHeight / NativeHeight; }
    }

    /// <summary>
    /// Design units per window pixel, for mouse movements.
    /// </summary>
    internal static float InputScale
    {
        get { return 1f / WindowRatio; }
    }

    /// <summary>
    /// Window pixels left of the design space (a window wider than 4:3).
    /// </summary>
    internal static int OffsetX
    {
        get { return (int)((WindowWidth - BaseWidth * WindowRatio) / 2); }
    }

    /// <summary>
    /// Window pixels above the design space (a window narrower than 4:3).
    /// </summary>
    internal static int OffsetY
    {
        get { return (int)((WindowHeight - BaseHeight * WindowRatio) / 2); }
    }

    /// <summary>
    /// The width that edge-snapped sprites are measured from, in pixels.
    /// </summary>
    internal static int ScreenWidth
    {
        get { return WindowWidth; }
    }

    /// <summary>
    /// The design space's height in pixels.
    /// </summary>
    internal static int ScreenHeight
    {
        get { return (int)(BaseHeight * WindowRatio); }
    }

    /// <summary>
    /// The window's width in design units.
    /// </summary>
    internal static int ScaledWidth
    {
        get { return (int)(WindowWidth / WindowRatio); }
    }

    internal static bool IsWidescreen
    {
        get { return WindowWidth * 3 > WindowHeight * 4; }
    }

    private static float fieldScale = 1;
    private static float targetFieldScale = 1;

    /// <summary>
    /// How far the gamefield (and the 640x480 field around it) is shrunk in the design space.
    /// </summary>
    internal static float FieldScale
    {
        get { return fieldScale; }
    }

    /// <summary>
    /// Design units per field unit.
    /// </summary>
    internal static float GamefieldRatio
    {
        get { return fieldScale; }
    }

    /// <summary>
    /// Window pixels per field unit.
    /// </summary>
    internal static float FieldRatio
    {
        get { return WindowRatio * fieldScale; }
    }

    /// <summary>
    /// The scale of a sprite laid out in the 640x480 field.
    /// </summary>
    internal static float FieldSpriteScale
    {
        get { return WindowRatio * fieldScale; }
    }

    /// <summary>
    /// The window pixel of the gamefield's top left corner.
    /// </summary>
    internal static float FieldOffsetX
    {
        get { return OffsetX + WindowRatio * (fieldScale * 64 + BaseWidth * (1 - fieldScale) * 0.5f); }
    }

    internal static float FieldOffsetY
    {
        get { return OffsetY + WindowRatio * (fieldScale * 48 + BaseHeight * (1 - fieldScale) * 0.75f); }
    }

    internal static Vector2 GamefieldOffset
    {
        get { return new Vector2(FieldOffsetX, FieldOffsetY); }
    }

    /// <summary>
    /// The gamefield's size in window pixels.
    /// </summary>
    internal static float GamefieldWidth
    {
        get { return PlayfieldWidth * FieldRatio; }
    }

    internal static float GamefieldHeight
    {
        get { return PlayfieldHeight * FieldRatio; }
    }

    /// <summary>
    /// Shrinks or grows the gamefield; animated, it glides there over about 300 ms.
    /// </summary>
    internal static void SetViewScale(float scale, bool animate)
    {
        targetFieldScale = scale;
        if (!animate)
            fieldScale = scale;
    }

    private static void UpdateFieldScale()
    {
        if (fieldScale == targetFieldScale)
            return;
        float step = (float)(realElapsed / 300);
        fieldScale = fieldScale < targetFieldScale
            ? Math.Min(targetFieldScale, fieldScale + step)
            : Math.Max(targetFieldScale, fieldScale - step);
    }

    internal static Vector2 FieldToScreen(Vector2 position)
    {
        return new Vector2(FieldToScreenX(position.X), FieldToScreenY(position.Y));
    }

    internal static float FieldToScreenX(float x)
    {
        return x * FieldRatio + FieldOffsetX;
    }

    internal static float FieldToScreenY(float y)
    {
        return y * FieldRatio + FieldOffsetY;
    }

    internal static Vector2 ScreenToField(Vector2 position)
    {
        return new Vector2(ScreenToFieldX(position.X), ScreenToFieldY(position.Y));
    }

    internal static float ScreenToFieldX(float x)
    {
        return (x - FieldOffsetX) / FieldRatio;
    }

    internal static float ScreenToFieldY(float y)
    {
        return (y - FieldOffsetY) / FieldRatio;
    }

    internal static void GamefieldToScreen(ref Vector2 position)
    {
        position = FieldToScreen(position);
    }

    /// <summary>
    /// As GamefieldToScreen, but the field starts at the window's left edge rather than in the
    /// centred design space, so a wide window gives it room on the right.
    /// </summary>
    internal static void GamefieldToScreenWide(ref Vector2 position)
    {
        position = new Vector2(FieldToScreenX(position.X) - OffsetX, FieldToScreenY(position.Y));
    }

    /// <summary>
    /// From design coordinates to window pixels.
    /// </summary>
    internal static Vector2 ToScreen(Vector2 position)
    {
        return position * WindowRatio + new Vector2(OffsetX, OffsetY);
    }

    internal static bool IsInField(Vector2 position)
    {
        return position.X >= 0 && position.X <= PlayfieldWidth && position.Y >= 0 && position.Y <= PlayfieldHeight;
    }

    /// <summary>
    /// A segment in field coordinates, moved to window pixels.
    /// </summary>
    internal static Segment ScaleSegment(Segment segment)
    {
        Segment scaled = new Segment(FieldToScreen(segment.StartPosition), FieldToScreen(segment.EndPosition), segment.Depth, segment.ColourOuter);
        scaled.ForceEnd = segment.ForceEnd;
        scaled.IsStraight = segment.IsStraight;
        return scaled;
    }

    internal static void ScaleSegment(ref Segment segment)
    {
        segment = ScaleSegment(segment);
    }

    private static void UpdateLayout()
    {
        WindowWidth = GraphicsManager.PreferredBackBufferWidth;
        WindowHeight = GraphicsManager.PreferredBackBufferHeight;
    }

    internal static void SetResolution(int width, int height)
    {
        GraphicsManager.PreferredBackBufferWidth = width;
        GraphicsManager.PreferredBackBufferHeight = height;
        GraphicsManager.ApplyChanges();
        DeviceChanged();
    }

    internal static void ToggleFullscreen()
    {
        GraphicsManager.ToggleFullScreen();
        DeviceChanged();
    }

    /// <summary>
    /// Switches between a 4:3 and a 16:9 window of the same height.
    /// </summary>
    internal static void ToggleWidescreen()
    {
        SetResolution(IsWidescreen ? WindowHeight * 4 / 3 : WindowHeight * 16 / 9, WindowHeight);
    }

    private static void DeviceChanged()
    {
        UpdateLayout();
        Action<bool> handler = TexturesReloaded;
        if (handler != null)
            handler(true);
    }

    /// <summary>
    /// Raised after the device was reset (new size, full screen); true when textures drawn for
    /// the old device must be made again.
    /// </summary>
    internal static event Action<bool> TexturesReloaded;

    #endregion

    #region Drawing

    internal static GraphicsDeviceManager GraphicsManager
    {
        get { return Instance.Graphics; }
    }

    internal static ContentManager YZm3u3V3wwS0LSLIpa0dQpI
    {
        get { return Instance.Content; }
    }

    internal static SpriteBatch SpriteBatch;

    /// <summary>
    /// A white 1x1 texture, stretched and tinted for plain rectangles.
    /// </summary>
    internal static SkinTexture WhitePixel;

    private static Texture2D whitePixelTexture;

    internal static LineBatch LineBatch;

    internal static QuadBatch QuadBatch;

    /// <summary>
    /// Draws lines, bands and points of segments in window pixels.
    /// </summary>
    internal static SegmentRenderer Renderer;

    /// <summary>
    /// The game draws through XNA, on DirectX.
    /// </summary>
    internal static bool UseXna = true;
    internal static bool UseDirectX = true;
    internal static bool UseOpenGl = false;

    /// <summary>
    /// Set when segments are drawn with the XNA effect rather than through OpenGL.
    /// </summary>
    internal static bool IsArgon
    {
        get { return UseXna; }
    }

    /// <summary>
    /// The version of the segment effect; below 2 the cylinder techniques are used.
    /// </summary>
    internal static int Build = 2;

    internal static int RenderQuality = 2;

    /// <summary>
    /// XNA's render targets discard their contents when set, so they are cleared before use.
    /// </summary>
    internal static bool RetainsContents = false;

    /// <summary>
    /// Sets the device back to drawing on the window.
    /// </summary>
    internal static void PrepareDraw()
    {
        GraphicsManager.GraphicsDevice.SetRenderTarget(0, null);
    }

    private static void DrawCover()
    {
        if (Usage <= 0)
            return;
        SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        SpriteBatch.Draw(whitePixelTexture, new Rectangle(0, 0, WindowWidth, WindowHeight), null,
            new Color(0, 0, 0, (byte)(Usage * 255 / 100)));
        SpriteBatch.End();
    }

    #endregion

    #region Shared layers and sprites

    /// <summary>
    /// Sprites over every screen: notifications, volume, flashes.
    /// </summary>
    internal static SpriteManager3 OverlaySpriteManager;

    /// <summary>
    /// Information over the overlay (warnings, the tooltip).
    /// </summary>
    internal static SpriteManager3 InfoSpriteManager;

    /// <summary>
    /// Effects a screen adds over itself.
    /// </summary>
    internal static SpriteManager3 EffectSpriteManager;

    /// <summary>
    /// The layer user panels are drawn in.
    /// </summary>
    internal static SpriteManager3 UserPanelSpriteManager;

    /// <summary>
    /// The chat's layer, which also holds the cursor.
    /// </summary>
    internal static SpriteManager3 MainRegistry;

    private static SpriteManager3 tooltipLayer;

    /// <summary>
    /// The text shown by the cursor while a sprite with a name is hovered.
    /// </summary>
    internal static TextSprite Tooltip;

    /// <summary>
    /// Set during a frame's drawing when the tooltip is to show.
    /// </summary>
    internal static bool ShowTooltip;

    /// <summary>
    /// Falling sprites: stars, hit lights.
    /// </summary>
    internal static readonly ParticleManager ParticlePhysics = new ParticleManager();

    /// <summary>
    /// The help panel (Ctrl+F1) and the status line under it.
    /// </summary>
    private static HelpOverlay help;

    /// <summary>
    /// The downloads in progress, and the rankings list's panel of a set.
    /// </summary>
    private static NotificationOverlay notifications;

    /// <summary>
    /// The chat's button, moved up while the chat shows.
    /// </summary>
    internal static AnimatedSprite2 ChatButton;

    /// <summary>
    /// The chat's tab, nudged sideways when messages overflow.
    /// </summary>
    internal static AnimatedSprite2 ChatSprite;

    /// <summary>
    /// The player's own panel, shown on the menu, in song selection and on the ranking.
    /// </summary>
    internal static UserPanel LocalUser;

    /// <summary>
    /// The editor's menu, while the editor runs.
    /// </summary>
    internal static EditorMenuControl EditorMenu;

    private static ChatComponent chat;

    /// <summary>
    /// The music controls and beatmap picker.
    /// </summary>
    internal static HudOverlay Hud;

    /// <summary>
    /// Binds the editor's menu to the editor and shows it at the top of the window.
    /// </summary>
    internal static void RegisterComponent(BeatmapEditorHost editor)
    {
        EditorMenu.BindController(editor);
        if (EditorMenu.Parent == null)
        {
            EditorMenu.Dock = DockStyle.Top;
            MainWindow.Controls.Add(EditorMenu);
        }
    }

    #endregion

    #region Dialogs

    /// <summary>
    /// The dialog over the screen, or null.
    /// </summary>
    internal static ScoreListComponent ActiveDialog;

    /// <summary>
    /// Shows a dialog over the screen, in place of the one that shows.
    /// </summary>
    internal static void ShowDialog(ScoreListComponent dialog)
    {
        if (ActiveDialog != null)
            CloseDialog();
        ActiveDialog = dialog;
        Instance.Components.Add(dialog);
        dialog.FadeInEntries();
        dialog.OnShow();
    }

    internal static void CloseDialog()
    {
        ScoreListComponent dialog = ActiveDialog;
        if (dialog == null)
            return;
        ActiveDialog = null;
        dialog.OnExit();
        Instance.Components.Remove(dialog);
        dialog.Dispose();
    }

    #endregion

    #region Window

    private static Form mainWindow;

    /// <summary>
    /// The game's window.
    /// </summary>
    internal static Form MainWindow
    {
        get { return mainWindow ?? (mainWindow = (Form)Control.FromHandle(Instance.Window.Handle)); }
    }

    internal static bool IsMinimized
    {
        get { return MainWindow.WindowState == FormWindowState.Minimized; }
    }

    /// <summary>
    /// Whether the game is in front and taking input: its window has the focus, is not
    /// minimized and no blocking window is open over it. Updated every frame.
    /// </summary>
    internal static bool IsActive2;

    /// <summary>
    /// Shows or hides the shared overlay layer drawn over the window's screen, and with
    /// includeInfo the information layer with it.
    /// </summary>
    internal static void ToggleOverlay(Form window, bool includeInfo)
    {
        if (window != MainWindow)
            return;
        OverlaySpriteManager.IsVisible = !OverlaySpriteManager.IsVisible;
        if (includeInfo)
            InfoSpriteManager.IsVisible = OverlaySpriteManager.IsVisible;
    }

    [DllImport("user32.dll", EntryPoint = "FlashWindow")]
    private static extern bool NativeFlashWindow(IntPtr handle, bool invert);

    /// <summary>
    /// Draws the user's attention to the window (Windows flashes its taskbar button).
    /// </summary>
    internal static void FlashWindow()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            NativeFlashWindow(MainWindow.Handle, true);
    }

    /// <summary>
    /// Shows the given text after the program's name in the window's title; null or empty shows
    /// the name alone.
    /// </summary>
    internal static void SetWindowTitle(string title)
    {
        Instance.Window.Title = string.IsNullOrEmpty(title) ? Launcher.ExecutableName : Launcher.ExecutableName + " - " + title;
    }

    internal static void ResetCursor()
    {
        MainWindow.Cursor = Cursors.Default;
    }

    internal static void OpenUrl(string url)
    {
        OpenWithSystem(url);
    }

    internal static void OpenFolder(string path)
    {
        OpenWithSystem(path);
    }

    /// <summary>
    /// Hands an address or a folder to the system's browser or file manager; where the system has
    /// none, it is only logged.
    /// </summary>
    private static void OpenWithSystem(string target)
    {
        try
        {
            Process.Start(target);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            Logger.Log("Nothing to open " + target + " with");
        }
    }

    /// <summary>
    /// Opens a file with the given program.
    /// </summary>
    internal static void OpenWithProgram(string program, string path)
    {
        Process.Start(program, "\"" + path + "\"");
    }

    /// <summary>
    /// Runs a task on a pool thread; true when it was queued.
    /// </summary>
    internal static bool RunInBackground(VoidDelegate task)
    {
        return ThreadPool.QueueUserWorkItem(delegate { task(); });
    }

    /// <summary>
    /// Whether the player is logged in.
    /// </summary>
    internal static bool IsLoggedIn
    {
        get { return BanchoClient.IsConnected; }
    }

    /// <summary>
    /// Shows the login window over the game.
    /// </summary>
    internal static void Login()
    {
        ModalOpen = true;
        new LoginForm().ShowDialog(MainWindow);
        ModalOpen = false;
    }

    internal static void OnLocalUserClicked(object sender, EventArgs e)
    {
        Login();
    }

    /// <summary>
    /// Switches the interface to the given language; false when it was already in use.
    /// </summary>
    internal static bool SetLanguage(string language)
    {
        if (string.IsNullOrEmpty(language) || Thread.CurrentThread.CurrentUICulture.Name == language)
            return false;
        Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
        return true;
    }

    #endregion

    #region Music and songs

    /// <summary>
    /// Set once a track was started on the menu.
    /// </summary>
    internal static bool MusicStarted;

    /// <summary>
    /// Set while the menu's background loads.
    /// </summary>
    internal static bool LoadingBackground;

    /// <summary>
    /// Set when the game starts with no beatmaps, so the menu welcomes the player.
    /// </summary>
    internal static bool FirstRun;

    internal static bool StandardMode;

    internal static bool BenchmarkMode;

    /// <summary>
    /// Whether a play's skip button shows from its start.
    /// </summary>
    internal static bool ShowSkip;

    /// <summary>
    /// Plays another beatmap's track, picked at random.
    /// </summary>
    internal static void PlayNextTrack()
    {
        HudOverlay.ChooseRandomBeatmap(true);
        AudioEngine.Play();
        MusicStarted = true;
    }

    internal static void StopMusic()
    {
        AudioEngine.Stop();
        MusicStarted = false;
    }

    /// <summary>
    /// Looks through the songs folder again; incrementally, only for changes.
    /// </summary>
    internal static void ReloadSongs(bool incremental)
    {
        BeatmapLibrary.RescanBeatmaps(incremental);
    }

    #endregion

    #region The game's own steps

    protected override void Initialize()
    {
        Scheduler.SetMainThread();
        mainWindow = (Form)Control.FromHandle(Window.Handle);
        ConfigManager.Load();
        // The game's own folders: beatmaps, replays and package data, skins.
        Directory.CreateDirectory("Songs");
        Directory.CreateDirectory(Path.Combine("Data", "r"));
        Directory.CreateDirectory("Skins");
        // The folder that the import screen reads at start (a hidden name, like the library's).
        Directory.CreateDirectory(Module1.rw<string>(-1776518524));

        OverlaySpriteManager = new SpriteManager3(true);
        InfoSpriteManager = new SpriteManager3(true);
        EffectSpriteManager = new SpriteManager3();
        UserPanelSpriteManager = new SpriteManager3(true);
        MainRegistry = new SpriteManager3(true);
        tooltipLayer = new SpriteManager3(true);
        LocalUser = new UserPanel(ConfigManager.Username);

        base.Initialize();

        BeatmapLibrary.Initialize();
        FirstRun = BeatmapLibrary.Beatmaps == null || BeatmapLibrary.Beatmaps.Count == 0;

        chat = new ChatComponent(this);
        Components.Add(chat);
        Components.Add(notifications = new NotificationOverlay(this));
        Hud = new HudOverlay(this);
        help = new HelpOverlay();
        Components.Add(Hud);

        // The game opens on the import screen, which reads new files into the library and then
        // returns to the menu.
        CurrentMode = GameMode.Menu;
        ChangeMode(GameMode.BeatmapImport);
    }

    protected override void LoadContent()
    {
        base.LoadContent();
        UpdateLayout();

        SpriteBatch = new SpriteBatch(GraphicsDevice);
        whitePixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        whitePixelTexture.SetData(new[] { Color.White });
        WhitePixel = new SkinTexture(whitePixelTexture);
        LineBatch = new LineBatch(GraphicsDevice);
        QuadBatch = new QuadBatch(GraphicsDevice);
        Renderer = new SegmentRenderer();
        Renderer.LoadContent(GraphicsDevice, Content);

        Tooltip = new TextSprite(string.Empty, 10f, Vector2.Zero, 1f, true, Color.White);
        tooltipLayer.AddSprite(Tooltip);
        ChatButton = new AnimatedSprite2(WhitePixel, Vector2.Zero, 1f, true, Color.TransparentWhite);
        ChatSprite = new AnimatedSprite2(WhitePixel, Vector2.Zero, 1f, true, Color.TransparentWhite);

        BanchoClient.CloseSplash();
    }

    protected override void UnloadContent()
    {
        ConfigManager.Save();
        BeatmapLibrary.SaveCache();
        ScoreStore.SaveScores();
        // The last screen ends with the game, and lets go of the input it listens to.
        if (RunningComponent != null)
            RunningComponent.Dispose();
        base.UnloadContent();
    }

    protected override void Update(GameTime gameTime)
    {
        UpdateTime(gameTime);
        UpdateIdleTime();
        IsActive2 = IsActive && !ModalOpen && !IsMinimized;

        Scheduler.Update();
        // The song's time first: a replay's input is read at the time this frame plays.
        AudioEngine.Update();
        InputManager.Update();
        UpdateFieldScale();
        ParticlePhysics.UpdateParticles();
        help.OnReset();
        UpdateTransition();

        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        if (SkipDrawcall)
            return;
        ShowTooltip = false;

        base.Draw(gameTime);

        EffectSpriteManager.DrawSprites();
        UserPanelSpriteManager.DrawSprites();
        HudOverlay.ResetOverlays();
        // In the rankings list the panel is the list's; elsewhere it shows the downloads.
        notifications.LayoutPanel(CurrentMode == GameMode.OnlineSelection);
        chat.Draw();
        MainRegistry.DrawSprites();
        help.ResetClock();
        OverlaySpriteManager.DrawSprites();
        if (ActiveDialog != null)
            ActiveDialog.ResetLayer();
        InfoSpriteManager.DrawSprites();
        DrawCover();

        // Set by the layers above when the hovered sprite has a name.
        if (ShowTooltip)
        {
            Microsoft.Xna.Framework.Input.MouseState mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            Tooltip.Position = new Vector2((mouse.X - OffsetX) / WindowRatio, (mouse.Y - OffsetY) / WindowRatio + 20);
            tooltipLayer.DrawSprites();
        }
    }

    #endregion
}
