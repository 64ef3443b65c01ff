/*
 * Builds and runs a settings screen as a drawable game component. The constructor creates a shared
 * chrome layer and seven sprite-manager sections, then fills each section with controls whose
 * handlers mostly write straight to ConfigManager; a tab selector decides which section Draw
 * shows. Update copies the volume, offset and sensitivity slider values into the audio engine and
 * ConfigManager on every frame while the preview state is idle, so those sliders need no change
 * handlers. Display changes ask GameHost to reload the current mode and park the follow-up work in
 * a static delegate, which the next instance's constructor runs once. Dispose unhooks the global
 * key handler before it releases the sprite managers, menus and sliders.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Helpers;
using Size = System.Drawing.Size;

internal class OptionsScreen : DrawableGameComponent
{
    /// <summary>
    /// Top y of each section's first row. The graphics, interface and input builders reset y to
    /// this value to start a second column at the same height; for example, the input section's
    /// mouse heading and sensitivity heading both sit at 90.
    /// </summary>
    private const int SectionTop = 90;
    /// <summary>
    /// X position shared by the centred audio headings and the right-hand toggle column in the
    /// graphics and interface sections, so those rows line up across tabs.
    /// </summary>
    private const int RightColumn = 340;

    /// <summary>
    /// Supported display modes, refilled from DisplayModes by every constructor. In fullscreen,
    /// PopulateResolutions shows a fixed size only when this list contains it, and it treats the
    /// largest entry as the native size. Because the list is static, each new instance overwrites
    /// it.
    /// </summary>
    private static List<Size> Resolutions;
    /// <summary>
    /// Follow-up work for a display change. The fullscreen toggle and OnResolutionChanged each call
    /// GameHost.ChangeMode with the current mode and then assign this delegate. It holds only one
    /// action, so a second assignment before the next constructor runs replaces the first. For the
    /// action to be picked up, the replacement screen has to be constructed after the assignment.
    /// </summary>
    private static VoidDelegate registerResolutionChanged;
    /// <summary>
    /// Static, so it outlives one instance. The blur handler sets its Enabled flag from
    /// ConfigManager.BlurEnabled alone, while UpdateDetailToggles also requires low detail mode to
    /// be off.
    /// </summary>
    private static ToggleButton blurExtraToggle;

    /// <summary>
    /// Chrome drawn on every tab: version text, tab selector, back button, titles and the
    /// full-window background. Draw draws it before whichever section is current.
    /// </summary>
    private readonly SpriteManager3 Components;
    private readonly SpriteManager3 audioSection;
    private readonly SpriteManager3 graphicsSection;
    private readonly SpriteManager3 inputSection;
    private readonly SpriteManager3 interfaceSection;
    private readonly SpriteManager3 experimentalSection;
    private readonly SpriteManager3 maintenanceSection;
    private readonly SpriteManager3 serverSection;
    /// <summary>
    /// The section currently shown; only OnSectionChanged assigns it. Draw calls DrawSprites on it
    /// and compares it with inputSection without a null check, so a tab must be selected before the
    /// first frame is drawn.
    /// </summary>
    private SpriteManager3 CurrentBackground;

    /// <summary>
    /// Used by Draw while the volume-control toggle has an active item, and by that toggle's
    /// handler through TryEnable when the option is switched on.
    /// </summary>
    private AudioVolumeController volumeController;
    private AnimatedSprite2 accountLabel;
    private AnimatedSprite2 offsetText;
    private AnimatedSprite2 sensitivityText;
    private AnimatedSprite2 skinNameText;
    private Slider offsetSlider;
    private Slider masterVolumeSlider;
    private Slider musicVolumeSlider;
    private Slider effectVolumeSlider;
    private Slider sensitivitySlider;
    private ContextMenu progressDisplayMenu;
    private ContextMenu screenshotFormatMenu;
    private ContextMenu resolutionMenu;
    private ContextMenu languageMenu;
    private ContextMenu frameLimiterMenu;
    private KeyBindingsScreen keyBindingsScreen;
    private TextBox2 highlightWordsBox;
    private TextBox2 ignoreWordsBox;
    private ToggleButton volumeControlToggle;
    private ToggleButton blurToggle;
    private ToggleButton lowDetailToggle;
    private ToggleButton hitLightingToggle;
    private ToggleButton storyboardToggle;
    private ToggleButton comboBurstToggle;
    internal ToggleButton LockCursorToggle;

    /// <summary>
    /// Build order matters. Resolutions is loaded before BuildGraphicsSection because
    /// PopulateResolutions filters against it. UpdateAccountText needs accountLabel, which
    /// BuildInterfaceSection creates. UpdateDetailToggles reads every detail toggle field that
    /// BuildGraphicsSection creates, and those fields would still be null if it ran earlier.
    /// </summary>
    internal OptionsScreen(Game game)
        : base(game)
    {
        // KeyboardHandler outlives this screen, and Dispose removes this subscription first.
        // Without that removal, Escape would keep calling OnBackClicked after the screen is gone.
        KeyboardHandler.OnKeyPressed += ControlManager_onKeyDown;

        // The pending action was stored by an earlier OptionsScreen just before it asked GameHost
        // to rebuild the mode. It runs here, before any section is built, so this instance's
        // resolution list and toggles read the updated window size and ConfigManager.Fullscreen. It is
        // cleared straight away so that it runs only once.
        if (registerResolutionChanged != null)
        {
            registerResolutionChanged();
            registerResolutionChanged = null;
        }

        Components = new SpriteManager3(true);
        audioSection = new SpriteManager3();
        graphicsSection = new SpriteManager3();
        inputSection = new SpriteManager3();
        interfaceSection = new SpriteManager3();
        maintenanceSection = new SpriteManager3();
        experimentalSection = new SpriteManager3();
        serverSection = new SpriteManager3();

        // The AudioVolumeController is constructed while ConfigManager.DimLevel reads 10. The
        // saved level is written back straight after, so the stored setting is the same once the
        // constructor finishes.
        int previousDimLevel = ConfigManager.DimLevel;
        ConfigManager.DimLevel = 10;
        volumeController = new AudioVolumeController();
        ConfigManager.DimLevel = previousDimLevel;

        // The version label joins AppConstants.VersionTag and AppConstants.ConfigFile with fixed
        // text between them. It is anchored top right at y 52, the same row as the tabs.
        TextSprite versionText = new TextSprite(Module1.sa<string>(1606862508) + AppConstants.VersionTag + Module1.rz<string>(-588274414) + AppConstants.ConfigFile, 10, new Vector2(0, 52), 0.99f, true, Color.White);
        versionText.LayoutMode = FieldType.StandardNoScaleSnapRight;
        versionText.Anchor = Anchor.TopRight;
        versionText.TextShadow = false;
        versionText.TextBorder = false;
        Components.AddSprite(versionText);

        // Each tab pairs a label with a section manager. OnSectionChanged casts the sender to
        // SpriteManager3, so the selector has to raise SelectionChanged with the chosen section as
        // the sender. Selecting graphicsSection last makes it the tab shown first.
        GroupSelector tabs = new GroupSelector(Components, 5, new Vector2(250, 52), 0.9f, true, Color.Tomato, 0);
        tabs.AddOption(Messages.GraphicsTab, graphicsSection);
        tabs.AddOption(Messages.AudioTab, audioSection);
        tabs.AddOption(Messages.InputTab, inputSection);
        tabs.AddOption(Messages.InterfaceTab, interfaceSection);
        tabs.AddOption(Messages.MaintenanceTab, maintenanceSection);
        tabs.AddOption(Module1.rz<string>(1502941657), serverSection);
        tabs.SelectionChanged += OnSectionChanged;
        tabs.Select(graphicsSection);

        // The back button shares OnBackClicked with the Escape branch of the key handler.
        MenuButtons menuButtons = new MenuButtons(OnBackClicked);
        Components.AddSpriteList(menuButtons.Buttons);

        TextSprite title = new TextSprite(Messages.OptionsTitle, 30, new Vector2(0, 0), 0.955f, true, Color.White);
        Components.AddSprite(title);
        TextSprite subtitle = new TextSprite(Messages.OptionsSubtitle, 16, new Vector2(4, 26), 0.955f, true, Color.White);
        Components.AddSprite(subtitle);

        AnimatedSprite2 background = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-2092360499), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0, true, Color.White);
        background.isCulledOnScreen = true;
        // The scale on each axis is the window size divided by GameHost.WindowRatio and then by
        // the base size. For example, a 1600-wide window with ratio 2 and base width 800 gives
        // 1600 / 2 = 800, then 800 / 800 = scale 1.
        background.Scale = new Vector2(GameHost.WindowWidth / GameHost.WindowRatio / GameHost.BaseWidth, GameHost.WindowHeight / GameHost.WindowRatio / GameHost.BaseHeight);
        Components.AddSprite(background);

        Resolutions = DisplayModes.GetSupportedResolutions();

        BuildGraphicsSection();
        BuildAudioSection();
        BuildInputSection();
        BuildInterfaceSection();
        BuildMaintenanceSection();
        BuildExperimentalSection();
        BuildServerSection();
        UpdateAccountText();
        UpdateDetailToggles();
    }

    /// <summary>
    /// One column, with labels at x 160 and inputs at x 300. The title is at y 90, the address,
    /// port and name rows at 134, 156 and 178, and the two buttons at 222 and 266. Each box writes
    /// ConfigManager only when its text passes the checks below; otherwise an error notification is
    /// shown and the stored value is left unchanged.
    /// </summary>
    private void BuildServerSection()
    {
        int y = SectionTop;
        int spacing = 44;

        TextSprite title = new TextSprite(Module1.ry<string>(-1606755606), 24, new Vector2(160, y), Vector2.Zero, 1, true, Color.White, true);
        serverSection.AddSprite(title);
        y += spacing;

        TextSprite label = new TextSprite(Module1.rz<string>(1896690281), 14, new Vector2(160, y), 1, true, Color.White);
        serverSection.AddSprite(label);
        TextBox2 ipAddressInput = new TextBox2(ConfigManager.ServerAddress, 16, new Vector2(300, y), 200, 1);
        ipAddressInput.OnChange += delegate
        {
            string address = ipAddressInput.InputDisplay.Text;
            if (string.IsNullOrEmpty(address))
            {
                NotificationManager.ShowErrorNotification(Module1.sa<string>(80839077));
                return;
            }

            string[] parts = address.Split('.');
            if (parts.Length != 4)
            {
                NotificationManager.ShowErrorNotification(Module1.rz<string>(649612280));
                return;
            }

            foreach (string part in parts)
            {
                byte value;
                if (!byte.TryParse(part, out value))
                {
                    NotificationManager.ShowErrorNotification(Module1.rw<string>(1137416953) + part + Module1.rw<string>(-1946631638));
                    return;
                }
            }

            ConfigManager.ServerAddress = address;
        };
        serverSection.AddSpriteList(ipAddressInput.Sprites);
        y += spacing / 2;

        label = new TextSprite(Module1.rx<string>(-1960891139), 14, new Vector2(160, y), 1, true, Color.White);
        serverSection.AddSprite(label);
        TextBox2 portInput = new TextBox2(ConfigManager.ServerPort.ToString(), 16, new Vector2(300, y), 200, 1);
        portInput.OnChange += delegate
        {
            short port;
            // short.TryParse caps the value at 32767, and port < 1 rejects zero and negatives, so
            // accepted ports run from 1 to 32767. "40000" fails to parse, and "0" fails the range
            // test.
            if (!short.TryParse(portInput.InputDisplay.Text, out port) || port < 1)
            {
                NotificationManager.ShowErrorNotification(Module1.ry<string>(-1617058288));
                return;
            }

            ConfigManager.ServerPort = port;
        };
        serverSection.AddSpriteList(portInput.Sprites);
        y += spacing / 2;

        label = new TextSprite(Module1.rx<string>(-884958159), 14, new Vector2(160, y), 1, true, Color.White);
        serverSection.AddSprite(label);
        TextBox2 nameInput = new TextBox2(ConfigManager.ServerName, 16, new Vector2(300, y), 200, 1);
        // The name has no checks, so any text, including empty text, is stored on every change.
        nameInput.OnChange += delegate { ConfigManager.ServerName = nameInput.InputDisplay.Text; };
        serverSection.AddSpriteList(nameInput.Sprites);
        y += spacing;

        // Writes a fixed address, port 13381 and a fixed name straight into ConfigManager, then
        // shows a message for 3000 ms. The three boxes above read ConfigManager only when they are
        // built, so their text changes on the next build of the screen.
        TextButton button = new TextButton(Module1.sa<string>(-1453169710), new Vector2(160, y), new Vector2(260, 30), 0.9f, Color.Blue, delegate
        {
            ConfigManager.ServerAddress = Module1.sa<string>(2045813011);
            ConfigManager.ServerPort = 13381;
            ConfigManager.ServerName = Module1.ry<string>(-753943756);
            NotificationManager.ShowMessage(Module1.rw<string>(1166767005), 3000);
        });
        serverSection.AddSpriteList(button.Buttons);
        y += spacing;

        // Calls GameHost.Restart at once, without the confirmation dialog used by the restart
        // prompts in the graphics section.
        button = new TextButton(Module1.sa<string>(-1966827621), new Vector2(160, y), new Vector2(260, 30), 0.9f, Color.DarkOrange, delegate { GameHost.Restart(); });
        serverSection.AddSpriteList(button.Buttons);
    }

    /// <summary>
    /// One centred title at y 90, then a toggle and a reset button on rows 22 apart.
    /// </summary>
    private void BuildExperimentalSection()
    {
        int y = SectionTop;
        int spacing = 22;

        AnimatedSprite2 title = new TextSprite(Module1.ry<string>(-688021310), 24, new Vector2(160, y), Vector2.Zero, 1, true, Color.White, true);
        title.Anchor = Anchor.Centre;
        experimentalSection.AddSprite(title);
        y += spacing;

        ToggleButton onlineToggle = new ToggleButton(experimentalSection, Module1.rz<string>(-382084380), new Vector2(10, y), 0.8f, ConfigManager.OnlineInputEnabled);
        // The bool argument is ignored: the handler flips ConfigManager.OnlineInputEnabled itself
        // and then resyncs the toggle from it. Turning the option on adds an OnlineInputHandler
        // only when InputState.Handlers holds none, so repeated on/off cycles add no second one
        // from here. Turning it off leaves any existing handler in the list.
        onlineToggle.ValueChanged += delegate
        {
            ConfigManager.OnlineInputEnabled = !ConfigManager.OnlineInputEnabled;
            if (ConfigManager.OnlineInputEnabled)
            {
                if (!InputState.Handlers.Exists(handler => handler is OnlineInputHandler))
                    InputState.AddHandler(new OnlineInputHandler());
            }
            onlineToggle.SetToggleState(ConfigManager.OnlineInputEnabled);
        };
        y += spacing;

        // Does nothing while online input is off. Otherwise it finds the first OnlineInputHandler
        // in InputState.Handlers and calls Reset; the pending action from OnResolutionChanged
        // makes the same call after a resolution change.
        TextButton button = new TextButton(Module1.rz<string>(368149980), new Vector2(10, y), new Vector2(230, 30), 0.9f, Color.DarkOrange, delegate
        {
            if (!ConfigManager.OnlineInputEnabled)
                return;
            (InputState.Handlers.Find(handler => handler is OnlineInputHandler) as OnlineInputHandler).Reset();
        });
        experimentalSection.AddSpriteList(button.Buttons);
    }

    /// <summary>
    /// Three buttons at x 10, spaced 44 apart at y 90, 134 and 178. The second and third give each
    /// of their sprites a tooltip message through assetName.
    /// </summary>
    private void BuildMaintenanceSection()
    {
        int y = SectionTop;
        int spacing = 22;

        TextButton button = new TextButton(Messages.CleanUpBeatmaps, new Vector2(10, y), new Vector2(230, 30), 0.9f, Color.DarkOrange, ConfirmClearScores);
        maintenanceSection.AddSpriteList(button.Buttons);
        y += spacing * 2;

        button = new TextButton(Messages.ReloadSongs, new Vector2(10, y), new Vector2(230, 30), 0.9f, Color.DarkOrange, delegate
        {
            GameHost.ReloadSongs(false);
            NotificationManager.ShowNotification(Messages.SongsReloaded, Color.YellowGreen, 4000);
        });
        button.Buttons.ForEach(sprite => sprite.assetName = Messages.ReloadSongsTooltip);
        maintenanceSection.AddSpriteList(button.Buttons);
        y += spacing * 2;

        button = new TextButton(Messages.ClearTemporaryFlags, new Vector2(10, y), new Vector2(230, 30), 0.9f, Color.DarkOrange, ClearOnlineFlags);
        button.Buttons.ForEach(sprite => sprite.assetName = Messages.ClearTemporaryFlagsTooltip);
        maintenanceSection.AddSpriteList(button.Buttons);
    }

    /// <summary>
    /// The deletion list is computed before the prompt so that its count can appear in the
    /// formatted message. GameHost.ModalOpen is raised around MessageBox.Show, which blocks until
    /// the player answers. On OK, every listed entry is deleted and BeatmapImportComponent is
    /// initialised again; on Cancel, nothing is deleted. The selected beatmap entry is cleared in
    /// both cases.
    /// </summary>
    private static void ConfirmClearScores(object sender, EventArgs e)
    {
        List<BeatmapEntry> deletable = BeatmapLibrary.Beatmaps.FindAll(IsRankedScoreDeletable);
        GameHost.ModalOpen = true;
        if (System.Windows.Forms.MessageBox.Show(string.Format(Messages.CleanUpConfirm, deletable.Count), Module1.rx<string>(-250579550), System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
        {
            deletable.ForEach(entry => BeatmapLibrary.DeleteBeatmap(entry, true));
            BeatmapImportComponent.Initialize(false);
        }
        GameHost.ModalOpen = false;
        BeatmapLibrary.SelectedBeatmapEntry = null;
    }

    /// <summary>
    /// An entry qualifies only when its status is Pending or NotSubmitted, its Creator differs from
    /// ConfigManager.Username, and no entry in the same Folder is Ranked or made by the current
    /// user. For example, a folder holding one Ranked and one Pending difficulty keeps both. The
    /// inner FindAll scans the whole library once for each candidate.
    /// </summary>
    private static bool IsRankedScoreDeletable(BeatmapEntry entry)
    {
        if (entry.SubmissionStatus == osu_common.SubmissionStatus.Pending || entry.SubmissionStatus == osu_common.SubmissionStatus.NotSubmitted)
        {
            if (entry.Creator != ConfigManager.Username)
            {
                return BeatmapLibrary.Beatmaps.FindAll(other => other.Folder == entry.Folder && (other.SubmissionStatus == osu_common.SubmissionStatus.Ranked || other.Creator == ConfigManager.Username)).Count == 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets IsTemporary to false on every loaded entry and then shows a notice for 4000 ms; no
    /// entry is removed.
    /// </summary>
    private static void ClearOnlineFlags(object sender, EventArgs e)
    {
        BeatmapLibrary.Beatmaps.ForEach(entry => entry.IsTemporary = false);
        NotificationManager.ShowNotification(Messages.TemporaryFlagsCleared, Color.YellowGreen, 4000);
    }

    /// <summary>
    /// Left column: ten toggles at x 10 under a heading at 160, rows 22 apart. After a 44 gap come
    /// a chat heading and two chat toggles. The right column starts again at y 90, with the account
    /// button at x 480, three filter toggles at RightColumn and the two word boxes at x 330.
    /// </summary>
    private void BuildInterfaceSection()
    {
        int y = SectionTop;
        int spacing = 22;

        AnimatedSprite2 sprite = new TextSprite(Messages.InterfaceTitle, 24, new Vector2(160, y), Vector2.Zero, 1, true, Color.White, true);
        sprite.Anchor = Anchor.Centre;
        interfaceSection.AddSprite(sprite);
        y += spacing;

        ToggleButton skipIntroToggle = new ToggleButton(interfaceSection, Messages.SkipIntro, new Vector2(10, y), 0.8f, ConfigManager.SkipIntro);
        skipIntroToggle.Caption = Messages.SkipIntroTooltip;
        // This handler never writes ConfigManager.SkipIntro. It calls
        // ChatComponent.ToggleSecondaryTint and then sets the toggle to whatever SkipIntro holds
        // afterwards, so the box shows the stored value rather than the click.
        skipIntroToggle.ValueChanged += delegate
        {
            ChatComponent.ToggleSecondaryTint(null, null);
            skipIntroToggle.SetToggleState(ConfigManager.SkipIntro);
        };
        y += spacing;

        ToggleButton warnToggle = new ToggleButton(interfaceSection, Messages.ShowWarnings, new Vector2(10, y), 0.8f, ConfigManager.ShowWarnings);
        warnToggle.Caption = Messages.ShowWarningsTooltip;
        // Same shape as the handler above, using ChatComponent.ToggleOverlayTint; the toggle is
        // then resynced from ConfigManager.ShowWarnings.
        warnToggle.ValueChanged += delegate
        {
            ChatComponent.ToggleOverlayTint(null, null);
            warnToggle.SetToggleState(ConfigManager.ShowWarnings);
        };
        y += spacing;

        ToggleButton showFpsToggle = new ToggleButton(interfaceSection, Messages.ShowFps, new Vector2(10, y), 0.8f, ConfigManager.ShowFps);
        showFpsToggle.Caption = Messages.ShowFpsTooltip;
        // Flip-style handler: it ignores the bool, inverts the ConfigManager value and then calls
        // SetToggleState from it, so the stored setting decides what the box shows. The
        // lambda-style handlers further down store the passed value directly and do no resync.
        showFpsToggle.ValueChanged += delegate
        {
            ConfigManager.ShowFps = !ConfigManager.ShowFps;
            showFpsToggle.SetToggleState(ConfigManager.ShowFps);
        };
        y += spacing;

        ToggleButton showComboToggle = new ToggleButton(interfaceSection, Messages.ShowCombo, new Vector2(10, y), 0.8f, ConfigManager.ShowCombo);
        showComboToggle.Caption = Messages.ShowComboTooltip;
        showComboToggle.ValueChanged += delegate
        {
            ConfigManager.ShowCombo = !ConfigManager.ShowCombo;
            showComboToggle.SetToggleState(ConfigManager.ShowCombo);
        };
        y += spacing;

        ToggleButton showNetworkToggle = new ToggleButton(interfaceSection, Messages.ShowNetwork, new Vector2(10, y), 0.8f, ConfigManager.ShowNetwork);
        showNetworkToggle.Caption = Messages.ShowNetworkTooltip;
        showNetworkToggle.ValueChanged += delegate
        {
            ConfigManager.ShowNetwork = !ConfigManager.ShowNetwork;
            showNetworkToggle.SetToggleState(ConfigManager.ShowNetwork);
        };
        y += spacing;

        ToggleButton showCursorToggle = new ToggleButton(interfaceSection, Messages.ShowCursor, new Vector2(10, y), 0.8f, ConfigManager.ShowCursor);
        showCursorToggle.Caption = Messages.ShowCursorTooltip;
        showCursorToggle.ValueChanged += delegate
        {
            ConfigManager.ShowCursor = !ConfigManager.ShowCursor;
            showCursorToggle.SetToggleState(ConfigManager.ShowCursor);
        };
        y += spacing;

        ToggleButton toggle = new ToggleButton(interfaceSection, Messages.ShowScoreboard, new Vector2(10, y), 0.8f, ConfigManager.ShowScoreboard);
        toggle.Caption = Messages.ShowScoreboardTooltip;
        toggle.ValueChanged += (sender, value) => ConfigManager.ShowScoreboard = value;
        y += spacing;

        toggle = new ToggleButton(interfaceSection, Messages.HitPreview, new Vector2(10, y), 0.8f, ConfigManager.HitPreview);
        toggle.Caption = Messages.HitPreviewTooltip;
        toggle.ValueChanged += (sender, value) => ConfigManager.HitPreview = value;
        y += spacing;

        toggle = new ToggleButton(interfaceSection, Messages.ShowPreview, new Vector2(10, y), 0.8f, ConfigManager.ShowPreview);
        toggle.Caption = Messages.ShowPreviewTooltip;
        toggle.ValueChanged += (sender, value) => ConfigManager.ShowPreview = value;
        y += spacing;

        toggle = new ToggleButton(interfaceSection, Module1.rz<string>(593220288), new Vector2(10, y), 0.8f, ConfigManager.SubmitBenchmarks);
        toggle.Caption = Module1.sa<string>(-1088150282);
        toggle.ValueChanged += (sender, value) => ConfigManager.SubmitBenchmarks = value;
        // The double gap of 44 separates the interface toggles from the chat heading.
        y += spacing * 2;

        TextSprite chatTitle = new TextSprite(Messages.ChatTitle, 24, new Vector2(160, y), Vector2.Zero, 1, true, Color.White, true);
        chatTitle.Anchor = Anchor.Centre;
        interfaceSection.AddSprite(chatTitle);
        y += spacing;

        ToggleButton richPresenceToggle = new ToggleButton(interfaceSection, Messages.RichPresence, new Vector2(10, y), 0.8f, ConfigManager.RichPresence);
        richPresenceToggle.Caption = Messages.RichPresenceTooltip;
        // The toggle is resynced first, then the handler branches. When the option is now on,
        // ChatComponent.UpdateRichPresence is asked to publish again; when it is off, a presence
        // made of four empty strings is sent.
        richPresenceToggle.ValueChanged += delegate
        {
            ConfigManager.RichPresence = !ConfigManager.RichPresence;
            richPresenceToggle.SetToggleState(ConfigManager.RichPresence);
            if (ConfigManager.RichPresence)
            {
                ChatComponent.UpdateRichPresence(false, true);
                return;
            }
            ChatWindow.SetPresence(false, string.Empty, string.Empty, string.Empty, string.Empty);
        };
        y += spacing;

        ToggleButton showScoreToggle = new ToggleButton(interfaceSection, Messages.ShareScoreStatus, new Vector2(10, y), 0.8f, ConfigManager.ShareScoreStatus);
        showScoreToggle.Caption = Messages.ShareScoreStatusTooltip;
        // Same pattern as rich presence, except that turning the option off clears the score
        // status with four empty strings.
        showScoreToggle.ValueChanged += delegate
        {
            ConfigManager.ShareScoreStatus = !ConfigManager.ShareScoreStatus;
            showScoreToggle.SetToggleState(ConfigManager.ShareScoreStatus);
            if (ConfigManager.ShareScoreStatus)
            {
                ChatComponent.UpdateRichPresence(false, true);
                return;
            }
            ChatWindow.SetScoreStatus(false, string.Empty, string.Empty, string.Empty, string.Empty);
        };

        // The right column restarts at the section top, so its heading at y 90 lines up with the
        // interface heading on the left.
        y = SectionTop;
        sprite = new TextSprite(Messages.AccountTitle, 24, new Vector2(480, y), Vector2.Zero, 1, true, Color.White, true);
        sprite.Anchor = Anchor.Centre;
        interfaceSection.AddSprite(sprite);
        y += spacing * 2;

        // Clickable account button whose Completed event runs OnAccountClicked. It starts at 0.7
        // opacity with a looping fade, and accountLabel is drawn centred over the same point.
        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1983557794), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(480, y), 0.8f, true, Color.White);
        sprite.Completed += OnAccountClicked;
        sprite.scaleValue = 0.7f;
        sprite.Opacity = 0.7f;
        sprite.hasAnimations = true;
        sprite.LoopTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.7f, 1, 0, 200);
        interfaceSection.AddSprite(sprite);

        accountLabel = new TextSprite(Messages.AccountButton, 20, new Vector2(480, y), Vector2.Zero, 1, true, Color.Black, false);
        accountLabel.Anchor = Anchor.Centre;
        interfaceSection.AddSprite(accountLabel);
        y += spacing * 2;

        sprite = new TextSprite(Messages.ChatFilterTitle, 24, new Vector2(480, y), Vector2.Zero, 1, true, Color.White, true);
        sprite.Anchor = Anchor.Centre;
        interfaceSection.AddSprite(sprite);
        y += spacing;

        ToggleButton wordFilterToggle = new ToggleButton(interfaceSection, Messages.FilterWords, new Vector2(RightColumn, y), 0.8f, ConfigManager.ChatFilter);
        wordFilterToggle.Caption = Messages.FilterWordsTooltip;
        wordFilterToggle.ValueChanged += delegate
        {
            // Flip-style handler. When the filter becomes on, WordFilter.EnsureLoaded runs before
            // the toggle is resynced; turning the filter off unloads nothing.
            ConfigManager.ChatFilter = !ConfigManager.ChatFilter;
            if (ConfigManager.ChatFilter)
                WordFilter.EnsureLoaded();
            wordFilterToggle.SetToggleState(ConfigManager.ChatFilter);
        };
        y += spacing;

        ToggleButton showAccuracyToggle = new ToggleButton(interfaceSection, Messages.ShowAccuracy, new Vector2(RightColumn, y), 0.8f, ConfigManager.ShowAccuracy);
        showAccuracyToggle.Caption = Messages.ShowAccuracyTooltip;
        showAccuracyToggle.ValueChanged += delegate
        {
            ConfigManager.ShowAccuracy = !ConfigManager.ShowAccuracy;
            showAccuracyToggle.SetToggleState(ConfigManager.ShowAccuracy);
        };
        y += spacing;

        ToggleButton showKeyOverlayToggle = new ToggleButton(interfaceSection, Module1.sa<string>(748710469), new Vector2(RightColumn, y), 0.8f, ConfigManager.ShowKeyOverlay);
        showKeyOverlayToggle.Caption = Module1.ry<string>(142131999);
        showKeyOverlayToggle.ValueChanged += delegate
        {
            ConfigManager.ShowKeyOverlay = !ConfigManager.ShowKeyOverlay;
            showKeyOverlayToggle.SetToggleState(ConfigManager.ShowKeyOverlay);
        };
        y += spacing * 2;

        sprite = new TextSprite(Messages.HighlightWords, 16, new Vector2(330, y), Vector2.Zero, 1, true, Color.White, true);
        interfaceSection.AddSprite(sprite);
        y += spacing;

        highlightWordsBox = new TextBox2(ConfigManager.HighlightWords, 12, new Vector2(330, y), 300, 1);
        highlightWordsBox.InputDisplay.Lifetime = 1337;
        interfaceSection.AddSpriteList(highlightWordsBox.Sprites);
        // Only a committed change, where the second argument is true, is saved and triggers
        // ChatComponent.ReloadChannelLists. Plain edits change only the box text, so the channel
        // lists are not reloaded on every keystroke.
        highlightWordsBox.OnChange += (box, committed) =>
        {
            if (committed)
            {
                ConfigManager.HighlightWords = highlightWordsBox.InputDisplay.Text;
                ChatComponent.ReloadChannelLists();
            }
        };
        // Three rows (66) leave room below the highlight box before the ignore heading.
        y += spacing * 3;

        sprite = new TextSprite(Messages.IgnoreWords, 16, new Vector2(330, y), Vector2.Zero, 1, true, Color.White, true);
        sprite.assetName = Messages.IgnoreWordsTooltip;
        sprite.hasAnimations = true;
        interfaceSection.AddSprite(sprite);
        y += spacing;

        ignoreWordsBox = new TextBox2(ConfigManager.IgnoreWords, 12, new Vector2(330, y), 300, 1);
        ignoreWordsBox.InputDisplay.Lifetime = 1338;
        interfaceSection.AddSpriteList(ignoreWordsBox.Sprites);
        // Same commit rule for the ignore list, which is saved to ConfigManager.IgnoreWords.
        ignoreWordsBox.OnChange += (box, committed) =>
        {
            if (committed)
            {
                ConfigManager.IgnoreWords = ignoreWordsBox.InputDisplay.Text;
                ChatComponent.ReloadChannelLists();
            }
        };
    }

    /// <summary>
    /// On true, sets the flag and adds a new InputHelperHandler to InputState. On false, clears the
    /// flag and leaves InputState.Handlers as it is.
    /// </summary>
    private void OnInputHelperToggled(object sender, bool value)
    {
        if (value)
        {
            ConfigManager.InputHelper = true;
            InputState.AddHandler(new InputHelperHandler());
            return;
        }
        ConfigManager.InputHelper = false;
    }

    /// <summary>
    /// The sensitivity block is built first in the right column at x 480, with the slider at y 134.
    /// y then resets to 90 for the mouse column, which has five toggles at 112, 134, 156, 178 and
    /// 200, followed by the keyboard heading at 222.
    /// </summary>
    private void BuildInputSection()
    {
        int y = SectionTop;
        int spacing = 22;

        TextSprite text = new TextSprite(Messages.SensitivityTitle, 24, new Vector2(480, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        inputSection.AddSprite(text);
        y += spacing;

        text = new TextSprite(Messages.SensitivityDescription, 12, new Vector2(480, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        inputSection.AddSprite(text);
        y += spacing;

        // Range 0.5 to 4, starting at the stored sensitivity. The handler only refreshes the
        // label; Update writes the rounded value to ConfigManager on each idle frame.
        sensitivitySlider = new Slider(inputSection, 0.5, 4, ConfigManager.MouseSensitivity, new Vector2(370, y), 200);
        sensitivitySlider.ValueChanged += delegate { UpdateSensitivityText(); };
        sensitivityText = new TextSprite(string.Empty, 20, new Vector2(600, y), Vector2.Zero, 1, true, Color.White, true);
        sensitivityText.Anchor = Anchor.Centre;
        // Runs once, after sensitivityText exists, so the label shows a value before the slider is
        // first moved.
        UpdateSensitivityText();
        inputSection.AddSprite(sensitivityText);

        y = SectionTop;
        text = new TextSprite(Messages.MouseTitle, 24, new Vector2(160, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        inputSection.AddSprite(text);
        y += spacing;

        ToggleButton toggle = new ToggleButton(inputSection, Messages.DisableWheel, new Vector2(10, y), 0.8f, ConfigManager.DisableMouseWheel);
        toggle.Caption = Messages.DisableWheelTooltip;
        toggle.ValueChanged += (sender, value) => ConfigManager.DisableMouseWheel = value;
        y += spacing;

        // Internal rather than local, so code outside this class can reach it; the handler stores
        // the passed value as is.
        LockCursorToggle = new ToggleButton(inputSection, Messages.LockCursor, new Vector2(10, y), 0.8f, ConfigManager.LockCursor);
        LockCursorToggle.Caption = Messages.LockCursorTooltip;
        LockCursorToggle.ValueChanged += (sender, value) => ConfigManager.LockCursor = value;
        y += spacing;

        ToggleButton rawInputToggle = new ToggleButton(inputSection, Messages.RawInput, new Vector2(10, y), 0.8f, ConfigManager.RawInput);
        rawInputToggle.Caption = Messages.RawInputTooltip;
        // Stores the new value first. Enabling then calls RawInputManager.Start, and if that
        // returns false the toggle is switched back off. Disabling calls RawInputManager.Stop.
        rawInputToggle.ValueChanged += (sender, value) =>
        {
            ConfigManager.RawInput = value;
            if (value)
            {
                if (!RawInputManager.Start())
                {
                    rawInputToggle.SetToggleState(false);
                    return;
                }
            }
            else
            {
                RawInputManager.Stop();
            }
        };
        y += spacing;

        toggle = new ToggleButton(inputSection, Messages.InputHelper, new Vector2(10, y), 0.8f, ConfigManager.InputHelper);
        toggle.Caption = Messages.InputHelperTooltip;
        toggle.ValueChanged += OnInputHelperToggled;
        y += spacing;

        toggle = new ToggleButton(inputSection, Messages.DisableMouseButtons, new Vector2(10, y), 0.8f, ConfigManager.DisableMouseButtons);
        toggle.Caption = Messages.DisableMouseButtonsTooltip;
        toggle.ValueChanged += (sender, value) => ConfigManager.DisableMouseButtons = value;
        y += spacing;

        // The two menus to the right are placed relative to this heading's y of 222: the key-style
        // label and menu at 157 and 159, and the layout label and menu at 177 and 179.
        text = new TextSprite(Messages.KeyboardTitle, 24, new Vector2(320, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        inputSection.AddSprite(text);

        text = new TextSprite(Module1.rx<string>(-668562658), 18, new Vector2(470, y - 65), 1, true, Color.White);
        text.Anchor = Anchor.TopRight;
        inputSection.AddSprite(text);

        // Each entry carries one key-style value. Changed receives the chosen value as sender and
        // casts it back, and the initial selection comes from ConfigManager.KeyStyle.
        ContextMenu menu = new ContextMenu(inputSection, "", new Vector2(480, y - 63), 120, 1, false);
        menu.AddEntry(Module1.rx<string>(667588943), BemaniKeyStyle.Left);
        menu.AddEntry(Module1.rz<string>(1493501520), BemaniKeyStyle.Right);
        menu.SetSelected(ConfigManager.KeyStyle, false);
        menu.Changed += (sender, args) => ConfigManager.KeyStyle = (BemaniKeyStyle)sender;

        text = new TextSprite(Module1.ry<string>(-1674731229), 18, new Vector2(470, y - 45), 1, true, Color.White);
        text.Anchor = Anchor.TopRight;
        inputSection.AddSprite(text);

        // Values 1 and 2 are boxed ints, cast back with (int) in Changed and passed to
        // ApplyKeyBindings. No entry is selected at build time, so bindings change only when the
        // player picks one.
        menu = new ContextMenu(inputSection, "", new Vector2(480, y - 43), 120, 1, false);
        menu.AddEntry(Module1.ry<string>(20589789), 1);
        menu.AddEntry(Module1.sa<string>(-963815354), 2);
        menu.Changed += (sender, args) => ApplyKeyBindings((int)sender);

        // Created last in this section. ApplyKeyBindings, Update, Draw and Dispose all call into
        // it, so it must exist before any of them runs.
        keyBindingsScreen = new KeyBindingsScreen();
    }

    /// <summary>
    /// Trace: the title is at 90, then the three volume sliders at 112, 137 and 162 (25 apart). The
    /// offset title is 105 lower at 267, its description at 292, the offset slider at 327 and the
    /// wizard button at 362. The volume sliders have no handlers because Update reads their values.
    /// </summary>
    private void BuildAudioSection()
    {
        int y = SectionTop;
        int spacing = 30;

        AnimatedSprite2 text = new TextSprite(Messages.AudioTitle, 24, new Vector2(RightColumn, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        audioSection.AddSprite(text);
        y += spacing - 8;
        spacing = 25;

        text = new TextSprite(Messages.MasterVolume, 20, new Vector2(230, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        audioSection.AddSprite(text);
        masterVolumeSlider = new Slider(audioSection, 0, 100, AudioEngine.MasterVolume, new Vector2(280, y), 180);
        y += spacing;

        text = new TextSprite(Messages.MusicVolume, 20, new Vector2(230, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        audioSection.AddSprite(text);
        musicVolumeSlider = new Slider(audioSection, 0, 100, AudioEngine.MusicVolume, new Vector2(280, y), 180);
        y += spacing;

        text = new TextSprite(Messages.EffectVolume, 20, new Vector2(230, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        audioSection.AddSprite(text);
        spacing = 35;
        effectVolumeSlider = new Slider(audioSection, 0, 100, AudioEngine.EffectVolume, new Vector2(280, y), 180);
        y += spacing * 3;

        text = new TextSprite(Messages.OffsetTitle, 20, new Vector2(RightColumn, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        audioSection.AddSprite(text);
        y += 25;

        text = new TextSprite(Messages.OffsetDescription, 12, new Vector2(RightColumn, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        audioSection.AddSprite(text);
        y += spacing;

        // Range -300 to 300, starting at ConfigManager.Offset, with keyboard adjustment on.
        // UpdateOffsetText is then called with nulls once offsetText exists, so the label is
        // filled from the start.
        offsetSlider = new Slider(audioSection, -300, 300, ConfigManager.Offset, new Vector2(180, y), 200);
        offsetSlider.keyboardEnabled = true;
        offsetSlider.ValueChanged += UpdateOffsetText;
        offsetText = new TextSprite(string.Empty, 20, new Vector2(440, y), Vector2.Zero, 1, true, Color.White, true);
        offsetText.Anchor = Anchor.Centre;
        audioSection.AddSprite(offsetText);
        UpdateOffsetText(null, null);
        y += spacing;

        TextButton wizardButton = new TextButton(Messages.OffsetWizard, new Vector2(230, y), new Vector2(180, 30), 1, Color.Orchid, delegate { OpenOffsetWizard(); });
        audioSection.AddSpriteList(wizardButton.Buttons);
    }

    /// <summary>
    /// Left column: the mode toggles at y 120, the frame limiter at 150, the benchmark buttons at
    /// 180, the display block from 220 and the language block after it. Right column: the skin
    /// picker from 109, then a detail grid of toggles and two menus from 220.
    /// </summary>
    private void BuildGraphicsSection()
    {
        int y = SectionTop;
        int spacing = 30;

        TextSprite text = new TextSprite(Messages.GraphicsTitle, 24, new Vector2(160, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        graphicsSection.AddSprite(text);
        y += spacing;

        ToggleButton standardModeToggle = new ToggleButton(graphicsSection, Messages.StandardMode, new Vector2(10, y), 0.8f, GameHost.StandardMode);
        standardModeToggle.Caption = Messages.StandardModeTooltip;
        ToggleButton benchmarkModeToggle = new ToggleButton(graphicsSection, Messages.BenchmarkMode, new Vector2(160, y), 0.8f, GameHost.BenchmarkMode);
        benchmarkModeToggle.Caption = Messages.BenchmarkModeTooltip;
        // Standard and benchmark mode exclude each other: either click clears the other toggle and
        // opens a restart prompt. Restart stores a startup mode value and restarts. Cancel
        // restores benchmark on and standard off, on the assumption that this was the state before
        // the click.
        standardModeToggle.ValueChanged += delegate
        {
            benchmarkModeToggle.SetToggleState(false);
            ScoreListComponent dialog = new ScoreListComponent(Messages.RestartRequired, true);
            dialog.AddButton(Messages.RestartNow, Color.YellowGreen, delegate
            {
                ConfigManager.StartupMode = Module1.rx<string>(1304687651);
                GameHost.Restart();
            });
            dialog.AddButton(Messages.Cancel, Color.OrangeRed, delegate
            {
                standardModeToggle.SetToggleState(false);
                benchmarkModeToggle.SetToggleState(true);
            });
            GameHost.ShowDialog(dialog);
        };
        // Mirror of the handler above. Here Cancel restores standard on and benchmark off, and
        // confirming stores the other startup mode value.
        benchmarkModeToggle.ValueChanged += delegate
        {
            standardModeToggle.SetToggleState(false);
            ScoreListComponent dialog = new ScoreListComponent(Messages.RestartRequired, true);
            dialog.AddButton(Messages.RestartNow, Color.YellowGreen, delegate
            {
                ConfigManager.StartupMode = Module1.sa<string>(613122135);
                GameHost.Restart();
            });
            dialog.AddButton(Messages.Cancel, Color.OrangeRed, delegate
            {
                standardModeToggle.SetToggleState(true);
                benchmarkModeToggle.SetToggleState(false);
            });
            GameHost.ShowDialog(dialog);
        };
        y += spacing;

        text = new TextSprite(Messages.FrameLimiter, 14, new Vector2(155, y), 1, true, Color.White);
        text.Anchor = Anchor.TopRight;
        text.TextBold = true;
        graphicsSection.AddSprite(text);

        frameLimiterMenu = new ContextMenu(graphicsSection, string.Empty, new Vector2(160, y), 140, 0.98f);
        frameLimiterMenu.Changed += delegate(object sender, EventArgs args)
        {
            FrameLimiter limiter = (FrameLimiter)sender;
            // In benchmark mode the choice is kept in a separate setting and applied live.
            // Vertical sync and fixed time step both follow ConfigManager.VSyncEnabled, and ApplyChanges
            // pushes them to the device.
            if (GameHost.BenchmarkMode)
            {
                ConfigManager.BenchmarkFrameLimiter = limiter;
                GameHost.FrameLimiterChanged = true;
                GameHost.GraphicsManager.SynchronizeWithVerticalRetrace = ConfigManager.VSyncEnabled;
                GameHost.Instance.IsFixedTimeStep = ConfigManager.VSyncEnabled;
                GameHost.GraphicsManager.ApplyChanges();
                return;
            }

            // Outside benchmark mode, a restart is needed only when the choice crosses between the
            // VSync group (VSync and LowLatencyVSync) and the other limiters. For example,
            // Limit120 to Unlimited is saved at once, while Limit120 to VSync opens the restart
            // dialog.
            bool wasVSync = ConfigManager.FrameLimiter == FrameLimiter.VSync || ConfigManager.FrameLimiter == FrameLimiter.LowLatencyVSync;
            bool isVSync = limiter == FrameLimiter.VSync || limiter == FrameLimiter.LowLatencyVSync;
            if (wasVSync == isVSync)
            {
                ConfigManager.FrameLimiter = limiter;
                return;
            }

            ScoreListComponent dialog = new ScoreListComponent(Messages.RestartRequired, true);
            dialog.AddButton(Messages.RestartNow, Color.YellowGreen, delegate
            {
                // ConfigManager.FrameLimiter is written only on confirm. Cancel re-selects the stored
                // limiter so the menu matches what is still in effect.
                ConfigManager.FrameLimiter = limiter;
                GameHost.Restart();
            });
            dialog.AddButton(Messages.Cancel, Color.OrangeRed, delegate
            {
                frameLimiterMenu.SetSelected(ConfigManager.FrameLimiter, true);
            });
            GameHost.ShowDialog(dialog);
        };
        // Entries must exist before SetSelected can find ConfigManager.CurrentFrameLimiter.
        frameLimiterMenu.AddEntry(Messages.LimiterVSync, FrameLimiter.VSync);
        frameLimiterMenu.AddEntry(Messages.LimiterLowLatencyVSync, FrameLimiter.LowLatencyVSync);
        frameLimiterMenu.AddEntry(Messages.Limiter120, FrameLimiter.Limit120);
        frameLimiterMenu.AddEntry(Messages.LimiterUnlimited, FrameLimiter.Unlimited);
        frameLimiterMenu.AddEntry(Messages.LimiterCompletelyUnlimited, FrameLimiter.CompletelyUnlimited);
        frameLimiterMenu.SetSelected(ConfigManager.CurrentFrameLimiter, true);

        // Both buttons use the fixed y 180, one row below the frame limiter at 150, rather than
        // the running y.
        TextButton benchmarkButton = new TextButton(Module1.rx<string>(1854741936), new Vector2(8, 180), new Vector2(100, 20), 0.9f, Color.DarkGray, delegate { StartBenchmark(); });
        graphicsSection.AddSpriteList(benchmarkButton.Buttons);
        TextButton leaderboardButton = new TextButton(Module1.rw<string>(-384734806), new Vector2(120, 180), new Vector2(100, 20), 0.9f, Color.DarkGray, delegate
        {
            GameHost.ChangeMode(GameMode.BenchmarkLeaderboard);
        });
        graphicsSection.AddSpriteList(leaderboardButton.Buttons);

        // The fixed y 220 starts the display block; the right column's detail heading uses the
        // same 220, so the two headings align.
        y = 220;
        text = new TextSprite(Messages.DisplayTitle, 24, new Vector2(160, y), Vector2.Zero, 0.9f, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        graphicsSection.AddSprite(text);
        y += spacing;

        text = new TextSprite(Messages.Resolution, 14, new Vector2(155, y), 0.9f, true, Color.White);
        text.Anchor = Anchor.TopRight;
        text.TextBold = true;
        graphicsSection.AddSprite(text);

        resolutionMenu = new ContextMenu(graphicsSection, string.Empty, new Vector2(160, y));
        // Changed is hooked before PopulateResolutions fills and selects the entries.
        resolutionMenu.Changed += OnResolutionChanged;
        PopulateResolutions();
        y += spacing;

        ToggleButton toggle = new ToggleButton(graphicsSection, Messages.Fullscreen, new Vector2(10, y), 0.8f, ConfigManager.Fullscreen);
        // The bool argument is ignored. The mode reload is requested first and
        // ApplyFullscreenChange is then stored as the pending action, which reads the real
        // fullscreen state back from the graphics manager instead of trusting the click.
        toggle.ValueChanged += delegate
        {
            GameHost.ChangeMode(GameHost.CurrentMode, true);
            registerResolutionChanged = ApplyFullscreenChange;
        };

        toggle = new ToggleButton(graphicsSection, Messages.Widescreen, new Vector2(160, y), 0.8f, ConfigManager.Widescreen);
        toggle.Caption = Messages.WidescreenTooltip;
        // OnWidescreenToggled ignores the bool and relies on GameHost.ToggleWidescreen alone.
        toggle.ValueChanged += OnWidescreenToggled;
        y += spacing;
        y += spacing;

        text = new TextSprite(Messages.LanguageTitle, 24, new Vector2(160, y), Vector2.Zero, 0.8f, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        graphicsSection.AddSprite(text);
        y += spacing;

        text = new TextSprite(Messages.Language, 14, new Vector2(155, y), 0.9f, true, Color.White);
        text.Anchor = Anchor.TopRight;
        text.TextBold = true;
        graphicsSection.AddSprite(text);

        languageMenu = new ContextMenu(graphicsSection, string.Empty, new Vector2(160, y), true);
        languageMenu.Changed += delegate(object sender, EventArgs args)
        {
            // The entry value arrives as sender and is read as a string. When GameHost.SetLanguage
            // returns true, the Options mode is reloaded so that this screen is built again; when
            // it returns false, nothing else happens.
            string language = sender as string;
            if (GameHost.SetLanguage(language))
                GameHost.ChangeMode(GameMode.Options, true);
        };
        languageMenu.AddEntry(Module1.rx<string>(509825711), Module1.rx<string>(1884361489));
        languageMenu.AddEntry(Module1.sa<string>(-1169637867), Module1.ry<string>(-2138204731));
        languageMenu.AddEntry(Module1.rx<string>(2114960557), Module1.rz<string>(358958673));
        languageMenu.AddEntry(Module1.rw<string>(2015217883), Module1.rz<string>(1146704751));
        languageMenu.AddEntry(Module1.ry<string>(603552324), Module1.rx<string>(1837212688));
        languageMenu.AddEntry(Module1.ry<string>(-1998147131), Module1.sa<string>(-859658239));
        languageMenu.AddEntry(Module1.rw<string>(1020016745), Module1.ry<string>(1792135935));
        languageMenu.AddEntry(Module1.ry<string>(1893072781), Module1.rw<string>(551766228));
        languageMenu.AddEntry(Module1.ry<string>(1388388551), Module1.sa<string>(-218234632));
        languageMenu.AddEntry(Module1.ry<string>(-607689828), Module1.sa<string>(255577858));
        languageMenu.AddEntry(Module1.rx<string>(483531839), Module1.rw<string>(-919022940));
        languageMenu.AddEntry(Module1.ry<string>(-1549082665), Module1.ry<string>(-1347208973));
        languageMenu.AddEntry(Module1.rw<string>(1473592236), Module1.sa<string>(244243093));
        languageMenu.AddEntry(Module1.sa<string>(-536628462), Module1.rw<string>(-1862861487));
        languageMenu.AddEntry(Module1.ry<string>(446995714), Module1.sa<string>(430316639));
        languageMenu.AddEntry(Module1.rz<string>(-606905858), Module1.rx<string>(-71963899));
        languageMenu.AddEntry(Module1.rw<string>(-465447449), Module1.rx<string>(-628063964));
        languageMenu.SetSelected(ConfigManager.Language, true);

        // With spacing 35, y becomes 125. The skin heading and its two side images sit at 109 (125
        // minus 16), with the images at x 400 and 560 on either side of the heading at 480. The
        // skin button and its name label sit at 160.
        y = SectionTop;
        spacing = 35;
        y += spacing;

        AnimatedSprite2 sprite = new TextSprite(Module1.rx<string>(-1954846614), 24, new Vector2(480, y - 16), Vector2.Zero, 1, true, Color.White, true);
        sprite.Anchor = Anchor.Centre;
        graphicsSection.AddSprite(sprite);

        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-970563970), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(400, y - 16), 0.3f, true, Color.White);
        sprite.scaleValue = 0.8f;
        graphicsSection.AddSprite(sprite);

        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-26725423), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(560, y - 16), 0.3f, true, Color.White);
        sprite.scaleValue = 0.8f;
        graphicsSection.AddSprite(sprite);
        y += spacing;

        // Joins the current skin's Name and Author with a fixed separator. The label is built once
        // and is not refreshed while this screen lives.
        skinNameText = new TextSprite(SkinManager.Current.Name + Module1.rw<string>(-1686761175) + SkinManager.Current.Author, 20, new Vector2(480, y), Vector2.Zero, 1, true, Color.Black, false);
        skinNameText.Anchor = Anchor.Centre;
        graphicsSection.AddSprite(skinNameText);

        // Same texture, opacity and looping fade as the account button; Completed opens the skin
        // options mode through OnSkinClicked.
        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1983557794), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(480, y), 0.8f, true, Color.White);
        sprite.Completed += OnSkinClicked;
        sprite.scaleValue = 0.7f;
        sprite.Opacity = 0.7f;
        sprite.hasAnimations = true;
        sprite.LoopTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.7f, 1, 0, 200);
        graphicsSection.AddSprite(sprite);

        // Detail grid: rows at 255, 290, 325 and 360, each with one toggle at RightColumn (340)
        // and one at 480. The progress menu follows at 395 and the screenshot menu at 421.
        y = 220;
        text = new TextSprite(Messages.DetailTitle, 24, new Vector2(480, y), Vector2.Zero, 1, true, Color.White, true);
        text.Anchor = Anchor.Centre;
        graphicsSection.AddSprite(text);
        y += spacing;

        toggle = new ToggleButton(graphicsSection, Messages.BackgroundVideo, new Vector2(RightColumn, y), 0.8f, ConfigManager.ShowBackgroundVideo);
        toggle.Caption = Messages.BackgroundVideoTooltip;
        toggle.ValueChanged += OnBackgroundVideoToggled;

        storyboardToggle = new ToggleButton(graphicsSection, Messages.Storyboard, new Vector2(480, y), 0.8f, ConfigManager.ShowStoryboard);
        storyboardToggle.Caption = Messages.StoryboardTooltip;
        storyboardToggle.ValueChanged += OnStoryboardToggled;
        y += spacing;

        comboBurstToggle = new ToggleButton(graphicsSection, Messages.ComboBursts, new Vector2(RightColumn, y), 0.8f, ConfigManager.ShowComboBursts);
        comboBurstToggle.Caption = Messages.ComboBurstsTooltip;
        comboBurstToggle.ValueChanged += OnComboBurstsToggled;

        blurToggle = new ToggleButton(graphicsSection, Messages.Blur, new Vector2(480, y), 0.8f, ConfigManager.BlurEnabled);
        blurToggle.Caption = Messages.BlurTooltip;
        blurToggle.ValueChanged += (sender, value) =>
        {
            // Unchecks low detail first, then writes BlurEnabled. If
            // BlurEffectManager.TryInitialize fails, both the setting and the toggle roll back to
            // false, and the extra-blur toggle is enabled only when blur ends up on.
            // lowDetailToggle is created further down this method; that is fine because the
            // handler runs only after building is done.
            lowDetailToggle.IsOn = false;
            ConfigManager.BlurEnabled = value;
            if (!BlurEffectManager.TryInitialize())
            {
                ConfigManager.BlurEnabled = false;
                ((ToggleButton)sender).SetToggleState(false);
            }
            blurExtraToggle.Enabled = ConfigManager.BlurEnabled;
        };
        y += spacing;

        volumeControlToggle = new ToggleButton(graphicsSection, Messages.VolumeControl, new Vector2(RightColumn, y), 0.8f, ConfigManager.VolumeControl);
        volumeControlToggle.Caption = Messages.VolumeControlTooltip;
        volumeControlToggle.ValueChanged += (sender, value) =>
        {
            // Unchecks low detail and stores the value. Enabling also needs
            // volumeController.TryEnable to succeed; if it fails, the toggle is switched back off.
            lowDetailToggle.IsOn = false;
            ConfigManager.VolumeControl = value;
            if (value && !volumeController.TryEnable())
                ((ToggleButton)sender).SetToggleState(false);
        };

        blurExtraToggle = new ToggleButton(graphicsSection, Messages.BlurExtra, new Vector2(480, y), 0.8f, ConfigManager.BlurExtra);
        // Starts disabled when blur is off, matching what the blur handler and UpdateDetailToggles
        // set later.
        if (!ConfigManager.BlurEnabled)
            blurExtraToggle.Enabled = false;
        blurExtraToggle.Caption = Messages.BlurExtraTooltip;
        blurExtraToggle.ValueChanged += OnBlurExtraToggled;
        y += spacing;

        hitLightingToggle = new ToggleButton(graphicsSection, Messages.HitLighting, new Vector2(RightColumn, y), 0.8f, ConfigManager.ShowHitLighting);
        hitLightingToggle.Caption = Messages.HitLightingTooltip;
        hitLightingToggle.ValueChanged += OnHitLightingToggled;

        lowDetailToggle = new ToggleButton(graphicsSection, Messages.LowDetail, new Vector2(480, y), 0.8f, ConfigManager.LowDetailMode);
        lowDetailToggle.Caption = Messages.LowDetailTooltip;
        // Turning low detail on unchecks every detail toggle. Turning it off restores none of
        // them. UpdateDetailToggles must run after ConfigManager.LowDetailMode is written, because it
        // reads that value.
        lowDetailToggle.ValueChanged += (sender, value) =>
        {
            if (value)
            {
                hitLightingToggle.IsOn = false;
                storyboardToggle.IsOn = false;
                comboBurstToggle.IsOn = false;
                volumeControlToggle.IsOn = false;
                blurToggle.IsOn = false;
                blurExtraToggle.IsOn = false;
            }
            ConfigManager.LowDetailMode = value;
            UpdateDetailToggles();
            lowDetailToggle.SetToggleState(value);
        };
        y += spacing;

        text = new TextSprite(Messages.ProgressDisplay, 14, new Vector2(475, y), 1, true, Color.White);
        text.Anchor = Anchor.TopRight;
        graphicsSection.AddSprite(text);

        progressDisplayMenu = new ContextMenu(graphicsSection, string.Empty, new Vector2(480, y));
        // Changed casts the sender back to HudOverlayMode, so each entry's value must be one of
        // its members.
        progressDisplayMenu.Changed += (sender, args) => ConfigManager.ProgressDisplay = (HudOverlayMode)sender;
        progressDisplayMenu.AddEntry(Messages.ProgressPie, HudOverlayMode.Pie);
        progressDisplayMenu.AddEntry(Messages.ProgressTopRight, HudOverlayMode.TopRight);
        progressDisplayMenu.AddEntry(Messages.ProgressBottomRight, HudOverlayMode.BottomRight);
        progressDisplayMenu.AddEntry(Messages.ProgressBottom, HudOverlayMode.Bottom);
        progressDisplayMenu.SetSelected(ConfigManager.ProgressDisplay, true);
        // 35 * 0.75 = 26.25, which the cast truncates to 26, so the screenshot row sits 26 below
        // the progress row.
        y += (int)(spacing * 0.75f);

        text = new TextSprite(Messages.ScreenshotFormat, 14, new Vector2(475, y), 1, true, Color.White);
        text.Anchor = Anchor.TopRight;
        graphicsSection.AddSprite(text);

        screenshotFormatMenu = new ContextMenu(graphicsSection, string.Empty, new Vector2(480, y));
        screenshotFormatMenu.Changed += (sender, args) => ConfigManager.ScreenshotFormat = (ImageFileFormat)sender;
        screenshotFormatMenu.AddEntry(Messages.FormatPng, ImageFileFormat.Png);
        screenshotFormatMenu.AddEntry(Messages.FormatJpg, ImageFileFormat.Jpg);
        screenshotFormatMenu.SetSelected(ConfigManager.ScreenshotFormat, true);
    }

    /// <summary>
    /// A null value comes from the group header entries, and the custom entry carries its own
    /// label. Either one just rebuilds the list, which puts the selection back on the current size.
    /// Any other value must hold the width and height separated by 'x'; for example, "1280x720"
    /// splits into "1280" and "720". Parsing and the call to GameHost.SetResolution wait for the
    /// pending action, after which the online input handler is reset when online input is on.
    /// </summary>
    private void OnResolutionChanged(object sender, EventArgs e)
    {
        string resolution = sender as string;
        if (resolution == null || resolution == Messages.CustomResolution)
        {
            PopulateResolutions();
            return;
        }

        string[] parts = resolution.Split('x');
        GameHost.ChangeMode(GameHost.CurrentMode, true);
        registerResolutionChanged = delegate
        {
            GameHost.SetResolution(int.Parse(parts[0]), int.Parse(parts[1]));
            if (ConfigManager.OnlineInputEnabled)
                (InputState.Handlers.Find(handler => handler is OnlineInputHandler) as OnlineInputHandler).Reset();
        };
    }

    /// <summary>
    /// Mode 2 binds the nine keys to A, S, D, F, Space, J, K, L and semicolon. Any other value
    /// binds them to Z, S, X, D, C, F, V, G and none. Left Shift is always the special key.
    /// keyBindingsScreen then rebuilds its rows to show the new keys.
    /// </summary>
    internal void ApplyKeyBindings(int mode)
    {
        if (mode == 2)
        {
            KeyBindings.Bind(osu.Input.Bindings.KeySpecial, Keys.LeftShift);
            KeyBindings.Bind(osu.Input.Bindings.Key1, Keys.A);
            KeyBindings.Bind(osu.Input.Bindings.Key2, Keys.S);
            KeyBindings.Bind(osu.Input.Bindings.Key3, Keys.D);
            KeyBindings.Bind(osu.Input.Bindings.Key4, Keys.F);
            KeyBindings.Bind(osu.Input.Bindings.Key5, Keys.Space);
            KeyBindings.Bind(osu.Input.Bindings.Key6, Keys.J);
            KeyBindings.Bind(osu.Input.Bindings.Key7, Keys.K);
            KeyBindings.Bind(osu.Input.Bindings.Key8, Keys.L);
            KeyBindings.Bind(osu.Input.Bindings.Key9, Keys.OemSemicolon);
        }
        else
        {
            KeyBindings.Bind(osu.Input.Bindings.KeySpecial, Keys.LeftShift);
            KeyBindings.Bind(osu.Input.Bindings.Key1, Keys.Z);
            KeyBindings.Bind(osu.Input.Bindings.Key2, Keys.S);
            KeyBindings.Bind(osu.Input.Bindings.Key3, Keys.X);
            KeyBindings.Bind(osu.Input.Bindings.Key4, Keys.D);
            KeyBindings.Bind(osu.Input.Bindings.Key5, Keys.C);
            KeyBindings.Bind(osu.Input.Bindings.Key6, Keys.F);
            KeyBindings.Bind(osu.Input.Bindings.Key7, Keys.V);
            KeyBindings.Bind(osu.Input.Bindings.Key8, Keys.G);
            KeyBindings.Bind(osu.Input.Bindings.Key9, Keys.None);
        }
        keyBindingsScreen.BuildItems();
    }

    /// <summary>
    /// Adds the size only when Resolutions contains it, and adds a native suffix to the label when
    /// the size equals native. The return value is size == native even when nothing was added;
    /// PopulateResolutions ORs it into its found flag.
    /// </summary>
    private bool AddResolutionOption(Size size, Size native)
    {
        string suffix = size == native ? Module1.rz<string>(-1261758931) + Messages.NativeResolution : string.Empty;
        if (Resolutions.Contains(size))
            resolutionMenu.AddEntry(size.Width + Module1.rw<string>(-1412751003) + size.Height + suffix, size.Width + Module1.sa<string>(1211188194) + size.Height);
        return size == native;
    }

    /// <summary>
    /// Windowed sizes are not checked against Resolutions; a size is listed when it fits inside the
    /// primary screen bounds. For example, on a 1366x768 screen, 1366x768 is listed and 1440x900 is
    /// not.
    /// </summary>
    private void AddWindowedResolution(Size size, Size screenSize)
    {
        if (size.Width <= screenSize.Width && size.Height <= screenSize.Height)
            resolutionMenu.AddEntry(size.Width + Module1.rx<string>(-1316842043) + size.Height, size.Width + Module1.ry<string>(-817923416) + size.Height);
    }

    private void UpdateDetailToggles()
    {
        // Greys out every detail toggle while low detail mode is on, and the extra-blur toggle
        // also needs ConfigManager.BlurEnabled. It reads only ConfigManager, so it must run after
        // the setting it depends on has been written.
        hitLightingToggle.Enabled = !ConfigManager.LowDetailMode;
        storyboardToggle.Enabled = !ConfigManager.LowDetailMode;
        comboBurstToggle.Enabled = !ConfigManager.LowDetailMode;
        volumeControlToggle.Enabled = !ConfigManager.LowDetailMode;
        blurToggle.Enabled = !ConfigManager.LowDetailMode;
        blurExtraToggle.Enabled = !ConfigManager.LowDetailMode && ConfigManager.BlurEnabled;
    }

    /// <summary>
    /// Rebuilds the whole menu each time: a standard group, a widescreen group, then the selection
    /// of the current window size. Fullscreen filters against Resolutions and may append the native
    /// size; windowed mode filters against the screen bounds.
    /// </summary>
    private void PopulateResolutions()
    {
        resolutionMenu.ClearEntries();
        Size screenSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;

        if (ConfigManager.Fullscreen)
        {
            // Widest mode wins, and height breaks ties, starting from 640x480. For example, from
            // 1920x1080 and 1920x1200 the loop keeps 1920x1200. An empty list leaves 640x480.
            Size largest = new Size(640, 480);
            foreach (Size size in Resolutions)
            {
                if (size.Width > largest.Width || size.Width == largest.Width && size.Height > largest.Height)
                    largest = size;
            }

            // Height * 16 / width at most 10 counts as widescreen, which covers 16:10 and wider.
            // For 1920x1080, 1080 * 16 / 1920 = 9, so it is widescreen; for 1280x1024 the result
            // is 12.8, so it is not.
            bool widescreen = largest.Height * 16f / largest.Width <= 10f;
            bool found = false;

            resolutionMenu.AddEntry(Messages.StandardResolutions, null, Color.MidnightBlue);
            found |= AddResolutionOption(new Size(4, 3), largest);
            found |= AddResolutionOption(new Size(320, 240), largest);
            found |= AddResolutionOption(new Size(640, 480), largest);
            found |= AddResolutionOption(new Size(800, 600), largest);
            found |= AddResolutionOption(new Size(1024, 768), largest);
            found |= AddResolutionOption(new Size(1280, 960), largest);
            found |= AddResolutionOption(new Size(1600, 1200), largest);
            // The native size is appended to its own group only when no fixed entry matched it and
            // its shape fits the group. For example, 2560x1440 is widescreen and unmatched, and
            // 2560 * 9 / (1440 * 16) = 1, so it is appended with the native suffix. 1280x1024
            // gives 3840 / 4096 < 1, so it is not appended.
            if (!widescreen && !found && largest.Width * 3f / (largest.Height * 4f) >= 1f)
                AddResolutionOption(largest, largest);

            resolutionMenu.AddEntry(Messages.WidescreenResolutions, null, Color.MidnightBlue);
            found |= AddResolutionOption(new Size(1024, 600), largest);
            found |= AddResolutionOption(new Size(1280, 800), largest);
            found |= AddResolutionOption(new Size(1366, 768), largest);
            found |= AddResolutionOption(new Size(1440, 900), largest);
            found |= AddResolutionOption(new Size(1680, 1050), largest);
            found |= AddResolutionOption(new Size(1920, 1080), largest);
            found |= AddResolutionOption(new Size(1920, 1200), largest);
            if (widescreen && !found && largest.Width * 9f / (largest.Height * 16f) <= 1f)
                AddResolutionOption(largest, largest);
        }
        else
        {
            resolutionMenu.AddEntry(Messages.StandardResolutions, null, Color.MidnightBlue);
            AddWindowedResolution(new Size(4, 3), screenSize);
            AddWindowedResolution(new Size(320, 240), screenSize);
            AddWindowedResolution(new Size(640, 480), screenSize);
            AddWindowedResolution(new Size(800, 600), screenSize);
            AddWindowedResolution(new Size(1024, 768), screenSize);
            AddWindowedResolution(new Size(1280, 960), screenSize);
            AddWindowedResolution(new Size(1600, 1200), screenSize);

            resolutionMenu.AddEntry(Messages.WidescreenResolutions, null, Color.MidnightBlue);
            AddWindowedResolution(new Size(1024, 600), screenSize);
            AddWindowedResolution(new Size(1280, 800), screenSize);
            AddWindowedResolution(new Size(1366, 768), screenSize);
            AddWindowedResolution(new Size(1440, 900), screenSize);
            AddWindowedResolution(new Size(1680, 1050), screenSize);
            AddWindowedResolution(new Size(1920, 1080), screenSize);
            AddWindowedResolution(new Size(1920, 1200), screenSize);
        }

        // When the current window size matches no entry, a custom entry is added and selected, so
        // the menu never shows a wrong size. Picking that custom entry later only runs this method
        // again.
        if (!resolutionMenu.SetSelected(GameHost.WindowWidth + Module1.rz<string>(1031183637) + GameHost.WindowHeight, true))
        {
            resolutionMenu.AddEntry(Messages.CustomResolution, Messages.CustomResolution);
            resolutionMenu.SetSelected(Messages.CustomResolution, true);
        }
    }

    private void UpdateOffsetText(object sender, EventArgs e)
    {
        // The cast truncates toward zero, so a slider at -12.7 shows -12, the same value Update
        // stores in ConfigManager.Offset.
        offsetText.Text = ((int)offsetSlider.currentValue).ToString() + Module1.rz<string>(-1499239933);
    }

    private void UpdateSensitivityText()
    {
        sensitivityText.Text = string.Format(Module1.rx<string>(-1416880124), sensitivitySlider.currentValue);
    }

    private void OnSectionChanged(object sender, EventArgs e)
    {
        // The outgoing section is set to alpha 0 and drawn once more before CurrentBackground
        // moves on. From then on, Draw draws only the new section, which is set to alpha 1. The
        // sender is the section manager that was paired with the chosen tab.
        if (CurrentBackground != null)
        {
            CurrentBackground.Alpha = 0;
            CurrentBackground.DrawSprites();
        }
        CurrentBackground = (SpriteManager3)sender;
        CurrentBackground.Alpha = 1;
    }

    private void OnStoryboardToggled(object sender, bool value)
    {
        // Any manual change to a detail option unchecks low detail first; the combo-burst,
        // extra-blur, hit-lighting, blur and volume handlers start the same way.
        lowDetailToggle.IsOn = false;
        ConfigManager.ShowStoryboard = value;
    }

    private void OnComboBurstsToggled(object sender, bool value)
    {
        lowDetailToggle.IsOn = false;
        ConfigManager.ShowComboBursts = value;
    }

    private void OnWidescreenToggled(object sender, bool value)
    {
        GameHost.ToggleWidescreen();
    }

    private void OnSkinClicked(object sender, EventArgs e)
    {
        AudioEngine.PlaySample(AudioEngine.SampleClick);
        GameHost.ChangeMode(GameMode.OptionsSkin);
    }

    private void UpdateAccountText()
    {
        // A non-empty username shows the logged-in text formatted with that name; an empty one
        // shows the not-logged-in text.
        if (ConfigManager.Username.Length > 0)
        {
            accountLabel.Text = string.Format(Messages.LoggedInAs, ConfigManager.Username);
            return;
        }
        accountLabel.Text = Messages.NotLoggedIn;
    }

    private static void OnBackgroundVideoToggled(object sender, bool value)
    {
        ConfigManager.ShowBackgroundVideo = value;
    }

    private void OnBlurExtraToggled(object sender, bool value)
    {
        lowDetailToggle.IsOn = false;
        ConfigManager.BlurExtra = value;
    }

    private void OnHitLightingToggled(object sender, bool value)
    {
        lowDetailToggle.IsOn = false;
        ConfigManager.ShowHitLighting = value;
    }

    private static void OnBackClicked(object sender, EventArgs e)
    {
        // ResumeMusic is set before the sample plays and before the mode changes to the menu; the
        // Escape key also reaches this method.
        AudioEngine.ResumeMusic = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        GameHost.ChangeMode(GameMode.Menu);
    }

    private void OnAccountClicked(object sender, EventArgs e)
    {
        // The label is refreshed straight after GameHost.Login returns, so it reflects whatever
        // username is stored by then.
        GameHost.Login();
        UpdateAccountText();
    }

    private static void ControlManager_onKeyDown(object sender, Keys k)
    {
        // Escape behaves like the back button, and Home shows a message for 5000 ms. All other
        // keys are ignored.
        switch (k)
        {
            case Keys.Escape:
                OnBackClicked(null, null);
                break;
            case Keys.Home:
                NotificationManager.ShowMessage(Module1.rw<string>(-1416623509), 5000);
                break;
        }
    }

    private static void OpenOffsetWizard()
    {
        GameHost.ChangeMode(GameMode.OptionsOffsetWizard);
    }

    protected override void Dispose(bool disposing)
    {
        // The static key subscription is removed first, so no key press can reach the screen while
        // its parts are being released. The menus are closed, the sprite managers and sliders are
        // disposed, and the key-binding panel is released through DisposePanel.
        KeyboardHandler.OnKeyPressed -= ControlManager_onKeyDown;
        frameLimiterMenu.Close();
        resolutionMenu.Close();
        Components.Dispose();
        audioSection.Dispose();
        graphicsSection.Dispose();
        inputSection.Dispose();
        maintenanceSection.Dispose();
        interfaceSection.Dispose();
        experimentalSection.Dispose();
        highlightWordsBox.Dispose();
        progressDisplayMenu.Close();
        screenshotFormatMenu.Close();
        keyBindingsScreen.DisposePanel();
        masterVolumeSlider.Dispose();
        effectVolumeSlider.Dispose();
        musicVolumeSlider.Dispose();
        offsetSlider.Dispose();
        sensitivitySlider.Dispose();

        base.Dispose(disposing);
    }

    public override void Update()
    {
        // The key-binding panel is updated on every frame. The slider values are pushed only while
        // GameHost.CurrentPreviewState is Idle. Volumes and offset are truncated to int, and
        // sensitivity is rounded to one decimal, so 1.26 is stored as 1.3.
        keyBindingsScreen.UpdatePanel();

        if (GameHost.CurrentPreviewState == LoadingState.Idle)
        {
            AudioEngine.SetMasterVolume((int)masterVolumeSlider.currentValue);
            AudioEngine.SetEffectVolume((int)effectVolumeSlider.currentValue);
            AudioEngine.SetMusicVolume((int)musicVolumeSlider.currentValue);
            ConfigManager.Offset = (int)offsetSlider.currentValue;
            ConfigManager.MouseSensitivity = Math.Round(sensitivitySlider.currentValue, 1);
        }
        base.Update();
    }

    public override void Draw()
    {
        // Chrome is drawn before the current section, so the section draws over it. The
        // key-binding panel fades in only while the input tab is current. While the volume-control
        // toggle has an active item and the option is on, the volume preview is applied on every
        // frame from a value computed from ConfigManager.DimLevel.
        base.Draw();
        Components.DrawSprites();
        CurrentBackground.DrawSprites();
        if (CurrentBackground == inputSection)
            keyBindingsScreen.FadeIn();
        else
            keyBindingsScreen.FadeOut();
        if (volumeControlToggle.HasActiveItem && ConfigManager.VolumeControl)
            volumeController.Apply((float)BeatmapLibrary.ComputeApproachRate(ConfigManager.DimLevel, 0.05, 0.3, 0.8), 0);
    }

    public override void Initialize()
    {
        // GameHost.LoadComplete runs only after the base initialisation has finished.
        base.Initialize();

        GameHost.LoadComplete();
    }

    private void StartBenchmark()
    {
        // Asks only while ConfigManager.AskBeforeBenchmark is set. The first two buttons set
        // SubmitBenchmarks to true or false, clear the ask flag and run the benchmark. The third
        // closes the dialog and changes nothing, so the question comes back next time.
        if (ConfigManager.AskBeforeBenchmark)
        {
            ScoreListComponent dialog = new ScoreListComponent(Module1.ry<string>(-1567708446), true);
            dialog.AddButton(Module1.rw<string>(1105187832), Color.YellowGreen, delegate
            {
                ConfigManager.SubmitBenchmarks = true;
                ConfigManager.AskBeforeBenchmark = false;
                RunBenchmark();
            });
            dialog.AddButton(Module1.rz<string>(1958292300), Color.Orange, delegate
            {
                ConfigManager.SubmitBenchmarks = false;
                ConfigManager.AskBeforeBenchmark = false;
                RunBenchmark();
            });
            dialog.AddButton(Module1.rw<string>(1346561384), Color.Red, delegate { });
            GameHost.ShowDialog(dialog);
            return;
        }
        RunBenchmark();
    }

    private void RunBenchmark()
    {
        // The benchmark mode is entered only when IsFrameLimitUnlimited is true. Otherwise a
        // dialog with one dismiss button is shown and no mode changes.
        if (IsFrameLimitUnlimited())
        {
            GameHost.ChangeMode(GameMode.Benchmark);
            return;
        }

        ScoreListComponent dialog = new ScoreListComponent(Module1.sa<string>(194696932), true);
        dialog.AddButton(Module1.rz<string>(-365194746), Color.YellowGreen, delegate { });
        GameHost.ShowDialog(dialog);
    }

    private bool IsFrameLimitUnlimited()
    {
        // True when either limiter setting is CompletelyUnlimited. For example, FrameLimiter set
        // to VSync with BenchmarkFrameLimiter set to CompletelyUnlimited still counts.
        return ConfigManager.BenchmarkFrameLimiter == FrameLimiter.CompletelyUnlimited || ConfigManager.FrameLimiter == FrameLimiter.CompletelyUnlimited;
    }

    private void ApplyFullscreenChange()
    {
        // Runs as the pending action in the next constructor. After the toggle,
        // ConfigManager.Fullscreen is set from the graphics manager's actual state, so a failed
        // switch leaves the setting matching the window. The resolution list is then rebuilt for
        // that mode.
        GameHost.ToggleFullscreen();
        ConfigManager.Fullscreen = GameHost.GraphicsManager.IsFullScreen;
        PopulateResolutions();
    }
}
