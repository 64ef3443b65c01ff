internal partial class ChatComponent : Microsoft.Xna.Framework.GameComponent
{
  /// <summary>
  /// Sits 20 units above FooterOffset on the same x; the footer offset is the one ShadowSprite uses
  /// later in this constructor.
  /// </summary>
  private readonly Microsoft.Xna.Framework.Vector2 TitleOffset = new Microsoft.Xna.Framework.Vector2(0.0f, 447f);
  private readonly Microsoft.Xna.Framework.Vector2 FooterOffset = new Microsoft.Xna.Framework.Vector2(0.0f, 467f);
  private System.Collections.Generic.List<UserPanel> UserRows = new System.Collections.Generic.List<UserPanel>();
  /// <summary>
  /// Target colour for the message labels' Reset fade; the blue channel is the byte maximum, 255.
  /// </summary>
  private Microsoft.Xna.Framework.Graphics.Color HighlightColor = new Microsoft.Xna.Framework.Graphics.Color((byte) 104, (byte) 137, (byte) byte.MaxValue);

  /// <summary>
  /// NoInlining stops the JIT from inlining this constructor, so it always runs as its own stack
  /// frame.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal ChatComponent(Microsoft.Xna.Framework.Game game)
    : base(game)
  {
    // The static Instance is published before any child object is built, so anything reached
    // through ChatComponent.Instance during construction already sees this object, even though its
    // fields are not all set yet.
    ChatComponent.Instance = this;
    this.ModeMenuField = new PlayerDotOverlay(game);
    // Highlight is not a private registry: it is GameHost.MainRegistry, so every sprite added
    // through Highlight below joins the host's shared registry.
    this.Highlight = GameHost.MainRegistry;
    this.Highlight.AddSprite(InputState.CursorSprite);
    // The panel is 259 tall and WindowWidth - 15 wide, starting at (10, 60). Any scroll only flags
    // NeedsRefresh, so redrawing is left to a later update. The panel starts hidden with its track
    // invisible.
    this.MainPanel = new ScrollBar(new Microsoft.Xna.Framework.Rectangle(10, 60, GameHost.WindowWidth - 15, 259), new Microsoft.Xna.Framework.Vector2(630f, 600f), true);
    this.MainPanel.Scrolled += new osu_common.Helpers.VoidDelegate(() => this.NeedsRefresh = true);
    this.MainPanel.Track.IsVisible = false;
    this.MainPanel.Hide();
    this.scroller = new GroupSelector(GameHost.MainRegistry, 7, new Microsoft.Xna.Framework.Vector2(50f, 60f), 0.98f, false, Microsoft.Xna.Framework.Graphics.Color.Crimson, 0);
    // Option values are registered in the order 0, 1, 2, 4, 3, so position in the selector and
    // numeric value differ for the last two entries.
    this.scroller.AddOption(Module1.GetStringA<string>(1469704062), (object) 0);
    this.scroller.AddOption(Module1.GetStringC<string>(117978648), (object) 1);
    this.scroller.AddOption(Module1.GetStringC<string>(80466930), (object) 2);
    this.scroller.AddOption(Module1.GetStringB<string>(1025888692), (object) 4);
    this.scroller.AddOption(Module1.GetStringD<string>(-648689574), (object) 3);
    // The selected option's value arrives as sender and is cast straight to UserInfoField. It is
    // saved to ConfigManager.UserSortMode, AppState is reset to 0, and MainPanel.LastTimeStamp is
    // set to -1 before the comparer is chosen.
    this.scroller.SelectionChanged += (sender, args) =>
    {
      Stage = (UserInfoField) sender;
      ConfigManager.UserSortMode = Stage;
      AppState = 0;
      this.MainPanel.LastTimeStamp = -1;
      this.NeedsRefresh = true;
      switch (Stage)
      {
        case UserInfoField.Rank:
          // Each case fills its static ChannelComparer delegate field on first use through ??=
          // style assignment and reuses it afterwards. Rank maps to Instance.Compare, Country to
          // CompareByRank, Timezone to CompareByScore, and every other value to CompareById.
          this.SortComparer = ChatComponent.ChannelComparer.CompareUsersByName ?? (ChatComponent.ChannelComparer.CompareUsersByName = new System.Comparison<UserPanel>(ChatComponent.ChannelComparer.Instance.Compare));
          break;
        case UserInfoField.Country:
          this.SortComparer = ChatComponent.ChannelComparer.CompareUsersByRank ?? (ChatComponent.ChannelComparer.CompareUsersByRank = new System.Comparison<UserPanel>(ChatComponent.ChannelComparer.Instance.CompareByRank));
          break;
        case UserInfoField.Timezone:
          this.SortComparer = ChatComponent.ChannelComparer.CompareUsersByScore ?? (ChatComponent.ChannelComparer.CompareUsersByScore = new System.Comparison<UserPanel>(ChatComponent.ChannelComparer.Instance.CompareByScore));
          break;
        default:
          this.SortComparer = ChatComponent.ChannelComparer.CompareUsersById ?? (ChatComponent.ChannelComparer.CompareUsersById = new System.Comparison<UserPanel>(ChatComponent.ChannelComparer.Instance.CompareById));
          break;
      }
      // IsActive is set only after SortComparer is assigned, so the component is switched on with
      // a comparer already in place.
      IsActive = true;
    };
    // The toggle starts from ConfigManager.PrimaryToggle, and its handler writes each change back
    // to that setting. The handler then reactivates the component and requests a refresh, the same
    // reset steps the sort selector uses.
    this.MainButtons = new ToggleButton(Module1.GetStringD<string>(1300742494), 0.8f, new Microsoft.Xna.Framework.Vector2(220f, 5f), 0.98f, ConfigManager.PrimaryToggle);
    this.MainButtons.ValueChanged += (sender, state) =>
    {
      ConfigManager.PrimaryToggle = state;
      IsActive = true;
      AppState = 0;
      this.NeedsRefresh = true;
    };
    this.Highlight.AddSpriteList(this.MainButtons.Items);
    // The toggle's sprites start fully transparent but active, so they can still take input while
    // hidden.
    foreach (AnimatedSprite2 sprite in this.MainButtons.Items)
    {
      sprite.Opacity = 0.0f;
      sprite.Tag = Module1.GetStringA<string>(-2035842747);
      sprite.isActive = true;
    }
    this.Tooltips = new ToggleButton(Module1.GetStringE<string>(693522727), 0.8f, new Microsoft.Xna.Framework.Vector2(330f, 5f), 0.98f, false);
    // This toggle always starts off, unlike MainButtons, and only mirrors its state into
    // TooltipsEnabled without touching config.
    this.Tooltips.ValueChanged += (sender, state) => this.TooltipsEnabled = state;
    this.Highlight.AddSpriteList(this.Tooltips.Items);
    foreach (AnimatedSprite2 sprite in this.Tooltips.Items)
    {
      sprite.Opacity = 0.0f;
      sprite.assetName = Module1.GetStringA<string>(-421943277);
      sprite.Tag = Module1.GetStringD<string>(-1044792734);
      sprite.isActive = true;
    }
    TextSprite label = new TextSprite(Module1.GetStringC<string>(755677854), 12f, new Microsoft.Xna.Framework.Vector2(220f, 25f), 0.97f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    label.Anchor = Anchor.TopRight;
    label.Tag = Module1.GetStringB<string>(16520232);
    label.Opacity = 0.0f;
    this.Highlight.AddSprite(label);
    // An empty text box limited to 14 characters. Any change flags NeedsRefresh, and each of its
    // sprites is passed once through the cached ResetItemState delegate before being registered.
    this.Clock = new TextBox2("", 12, new Microsoft.Xna.Framework.Vector2(220f, 25f), 100f, 0.98f);
    this.Clock.MaxLength = 14;
    this.Clock.OnChange += new TextBox2.SelectionChangedHandler((sender, state) => this.NeedsRefresh = true);
    this.Clock.Sprites.ForEach(ChatComponent.ChannelComparer.ResetItem ?? (ChatComponent.ChannelComparer.ResetItem = new System.Action<AnimatedSprite2>(ChatComponent.ChannelComparer.Instance.ResetItemState)));
    this.Highlight.AddSpriteList(this.Clock.Sprites);
    // Four mode glyphs follow at x = 340, 370, 400 and 430, 30 units apart on y = 32. All four are
    // flipped, transparent and animated, and all route Completed to OnModeItemClicked. Their
    // Lifetime values run 0 to 3 in creation order, and the first two share one Tag while the last
    // two share another.
    this.Highlighted = new AnimatedSprite2(SkinManager.LoadTexture(Module1.GetStringE<string>(188584645)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(340f, 32f))
    {
      isFlipped = true
    };
    this.Highlighted.Opacity = 0.0f;
    this.Highlighted.hasAnimations = true;
    this.Highlighted.Completed += new System.EventHandler(this.OnModeItemClicked);
    this.Highlighted.Tag = Module1.GetStringB<string>(16520232);
    this.Highlighted.Lifetime = 0;
    this.AlternateGlyph = new AnimatedSprite2(SkinManager.LoadTexture(Module1.GetStringD<string>(1949293765)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(370f, 32f))
    {
      isFlipped = true
    };
    this.AlternateGlyph.Opacity = 0.0f;
    this.AlternateGlyph.hasAnimations = true;
    this.AlternateGlyph.Completed += new System.EventHandler(this.OnModeItemClicked);
    this.AlternateGlyph.Tag = Module1.GetStringB<string>(16520232);
    this.AlternateGlyph.Lifetime = 1;
    this.Glyph = new AnimatedSprite2(SkinManager.LoadTexture(Module1.GetStringA<string>(627695831)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(400f, 32f))
    {
      isFlipped = true
    };
    this.Glyph.Opacity = 0.0f;
    this.Glyph.hasAnimations = true;
    this.Glyph.Completed += new System.EventHandler(this.OnModeItemClicked);
    this.Glyph.Tag = Module1.GetStringD<string>(-1044792734);
    this.Glyph.Lifetime = 2;
    this.FallbackGlyph = new AnimatedSprite2(SkinManager.LoadTexture(Module1.GetStringC<string>(-847885883)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(430f, 32f))
    {
      isFlipped = true
    };
    this.FallbackGlyph.Opacity = 0.0f;
    this.FallbackGlyph.hasAnimations = true;
    this.FallbackGlyph.Completed += new System.EventHandler(this.OnModeItemClicked);
    this.FallbackGlyph.Tag = Module1.GetStringD<string>(-1044792734);
    this.FallbackGlyph.Lifetime = 3;
    this.Highlight.AddSprite(this.Highlighted);
    this.Highlight.AddSprite(this.AlternateGlyph);
    this.Highlight.AddSprite(this.Glyph);
    this.Highlight.AddSprite(this.FallbackGlyph);
    // Select returns null when the saved UserSortMode matches no registered option value. In that
    // case Rank is selected instead, so the selector never starts with nothing chosen.
    if (this.scroller.Select((object) (int) ConfigManager.UserSortMode) == null)
      this.scroller.Select((object) (int) UserInfoField.Rank);
    // The selector's sprites are retagged and hidden the same way as the toggle sprites:
    // transparent but active.
    foreach (AnimatedSprite2 sprite in this.scroller.Sprites)
    {
      sprite.Opacity = 0.0f;
      sprite.Tag = Module1.GetStringC<string>(-1147979627);
      sprite.isActive = true;
    }
    // Wheel scrolling only acts while chat is active. When it does, it marks the mouse event
    // handled so other components do not also react to it.
    this.MouseInput.WheelDown += (sender, args) =>
    {
      if (!IsChatActive)
        return;
      ScrollDown(true);
      this.MouseInput.Handled = true;
    };
    this.MouseInput.WheelUp += (sender, args) =>
    {
      if (!IsChatActive)
        return;
      ScrollUp(true);
      this.MouseInput.Handled = true;
    };
    // Dragging needs both active chat and a multiplayer room. A drag is latched into isDirty only
    // when Glow's animation has finished; at that moment the start mouse Y, scaled by InputScale,
    // goes to offset and the current Origin goes to Size.
    this.MouseInput.Dragged += (sender, args) =>
    {
      if (!IsChatActive || !InMultiplayerRoom)
        return;
      if (!this.isDirty && Glow.IsFinished)
      {
        this.isDirty = true;
        this.offset = this.MouseInput.MouseY * GameHost.InputScale;
        this.Size = Origin;
      }
      if (!this.isDirty)
        return;
      // Each chat line is 12 units tall, and 132 is the visible area: 11 label rows × 12.
      int contentHeight = ChatLines.Count * 12;
      // The drag distance is scaled from the bar's free travel to the hidden content height.
      // Example: 30 lines give 360 - 132 = 228 of hidden content. With Glow.Scale.Y = 20 the
      // travel is 132 - 20 - 4 = 108, so dragging 10 units down scrolls to Size - 10 × 228 / 108 ≈
      // Size - 21.1.
      this.ScrollTo(this.Size - (this.MouseInput.MouseY * GameHost.InputScale - this.offset) * (float) (contentHeight - 132) / (132f - Glow.Scale.Y - 4f));
    };
    // Releasing only clears the latch; a new drag must again wait for Glow to be finished before
    // it records a fresh start point.
    this.MouseInput.DragReleased += (sender, args) =>
    {
      if (!this.isDirty)
        return;
      this.isDirty = false;
    };
    // The word filter is loaded here only when ChatFilter is already on in config.
    if (ConfigManager.ChatFilter)
      WordFilter.EnsureLoaded();
    // ChannelDirectory is the static directory of channel tabs. ValueChanged selects a channel,
    // ToggleClicked opens a LobbyScreen dialog, and SelectionChanged removes the channel passed as
    // sender. Senders that are not a ChatChannel are ignored.
    ChannelDirectory = new PagedItemGrid(this.Highlight, 8, new Microsoft.Xna.Framework.Vector2(46f, 334f), 0.97f, false, new Microsoft.Xna.Framework.Graphics.Color((byte) 51, (byte) 71, (byte) 157));
    ChannelDirectory.ValueChanged += new System.EventHandler(this.OnChannelSelected);
    ChannelDirectory.ToggleClicked += (sender, args) => GameHost.ShowDialog(new LobbyScreen());
    ChannelDirectory.SelectionChanged += (sender, args) =>
    {
      ChatChannel channel = sender as ChatChannel;
      if ((object) channel == null)
        return;
      RemoveChannel(channel, true);
    };
    // A default channel is created or fetched before the label arrays exist, then focused in the
    // directory so the component starts with a current channel.
    CurrentChannel = GetOrCreateChannel(Module1.GetStringA<string>(-816351357), true, false);
    ChannelDirectory.Focus((object) CurrentChannel);
    // MessageLabels, Fragments and LabelColors are parallel arrays indexed by visible row, 11 rows
    // each.
    MessageLabels = new TextSprite[11];
    Fragments = new TextSprite[11];
    LabelColors = new Microsoft.Xna.Framework.Graphics.Color[11];
    // Each row i gets two text sprites at the same spot, y = 334 + 12i; row 10 sits at 454. Only
    // the MessageLabels sprite gets Reset, Updated and Completed handlers. The Fragments sprite is
    // plain. CursorSprite is reused as a scratch variable for both.
    for (int i = 0; i < MessageLabels.Length; ++i)
    {
      // Each row gets its own handler object carrying Index, so OnFadeStart knows which row raised
      // Updated without relying on the loop variable.
      ChatComponent.IndexedHandler handler = new ChatComponent.IndexedHandler();
      handler.Index = i;
      this.CursorSprite = new TextSprite("", 12f, new Microsoft.Xna.Framework.Vector2(2f, (float) (334 + i * 12)), 0.97f, true, Microsoft.Xna.Framework.Graphics.Color.White);
      this.SlidingSprites.Add(this.CursorSprite);
      // On Reset a label fades to HighlightColor over 100.
      this.CursorSprite.Reset += (sender, args) => ((AnimatedSprite2) sender).FadeColourTo(this.HighlightColor, 100);
      this.CursorSprite.Updated += new System.EventHandler(handler.OnFadeStart);
      this.CursorSprite.Completed += new System.EventHandler(OnLabelClicked);
      MessageLabels[i] = this.CursorSprite;
      this.CursorSprite.Opacity = 0.0f;
      this.Highlight.AddSprite(this.CursorSprite);
      this.CursorSprite = new TextSprite("", 12f, new Microsoft.Xna.Framework.Vector2(2f, (float) (334 + i * 12)), 0.97f, true, Microsoft.Xna.Framework.Graphics.Color.White);
      this.SlidingSprites.Add(this.CursorSprite);
      Fragments[i] = this.CursorSprite;
      this.CursorSprite.Opacity = 0.0f;
      this.Highlight.AddSprite(this.CursorSprite);
      LabelColors[i] = Microsoft.Xna.Framework.Graphics.Color.White;
    }
    // After the loop, CursorSprite is reassigned a final time and keeps this sprite at (3, 465).
    this.CursorSprite = new TextSprite("", 12f, new Microsoft.Xna.Framework.Vector2(3f, 465f), 0.97f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    this.SlidingSprites.Add(this.CursorSprite);
    this.Highlight.AddSprite(this.CursorSprite);
    this.CursorSprite.Opacity = 0.0f;
    // The strip spans ScreenWidth, not WindowWidth like the dark panels below, and is 22 tall at y
    // = 320.
    this.DividerSprite = new AnimatedSprite2(GameHost.WhitePixel, new Microsoft.Xna.Framework.Vector2(0.0f, 320f), 0.961f, true, new Microsoft.Xna.Framework.Graphics.Color((byte) 200, (byte) 200, (byte) 200, (byte) 50));
    this.SlidingSprites.Add(this.DividerSprite);
    this.DividerSprite.isCulledOnScreen = true;
    this.DividerSprite.Scale = new Microsoft.Xna.Framework.Vector2((float) GameHost.ScreenWidth, 22f);
    this.Highlight.AddSprite(this.DividerSprite);
    this.DividerSprite.Opacity = 0.0f;
    this.Banner = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(11f, 467f), 0.974f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    this.SlidingSprites.Add(this.Banner);
    this.Banner.isLooping = true;
    this.Banner.isCulledOnScreen = true;
    this.Banner.Scale = new Microsoft.Xna.Framework.Vector2(2f, 18f);
    this.Banner.Opacity = 0.0f;
    this.Highlight.AddSprite(this.Banner);
    // The shadow starts with zero width (Scale.X = 0) and full opacity, so it draws nothing until
    // its scale is changed.
    this.shadow = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0.0f, 320f), 0.974f, true, new Microsoft.Xna.Framework.Graphics.Color((byte) 255, (byte) 255, (byte) 255, (byte) 100));
    this.SlidingSprites.Add(this.shadow);
    this.shadow.isCulledOnScreen = true;
    this.shadow.Scale = new Microsoft.Xna.Framework.Vector2(0.0f, 32f);
    this.Highlight.AddSprite(this.shadow);
    // Scale is WindowWidth × 160 multiplied by 1.6; a 640-wide window gives 1024 × 256.
    this.CloseSprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0.0f, 320f), 0.96f, true, new Microsoft.Xna.Framework.Graphics.Color((byte) 0, (byte) 0, (byte) 0, (byte) 210));
    this.SlidingSprites.Add(this.CloseSprite);
    this.CloseSprite.Opacity = 0.0f;
    this.CloseSprite.isCulledOnScreen = true;
    this.CloseSprite.Scale = new Microsoft.Xna.Framework.Vector2((float) GameHost.WindowWidth, 160f) * 1.6f;
    this.Highlight.AddSprite(this.CloseSprite);
    // This local is reassigned below, but HeaderLabel and ButtonSprite already hold the first
    // White-to-Pink value. Changing the local later does not alter what they received.
    Transformation transformation = new Transformation(Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Pink, 0, 100);
    this.HeaderLabel = new AnimatedSprite2(SkinManager.LoadTexture(Module1.GetStringA<string>(-717220394)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(30f, 474f), 0.98f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    this.HeaderLabel.LoopTransformation = transformation;
    this.HeaderLabel.Lifetime = 14;
    this.HeaderLabel.isActive = true;
    this.HeaderLabel.assetName = Module1.GetStringD<string>(-1188447783);
    this.HeaderLabel.hasAnimations = true;
    this.HeaderLabel.Completed += new System.EventHandler(OnToggleChatRequested);
    this.Highlight.AddSprite(this.HeaderLabel);
    this.ButtonSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.GetStringA<string>(1148133073)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(90f, 474f), 0.98f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    this.ButtonSprite.LoopTransformation = transformation;
    this.ButtonSprite.Lifetime = 12;
    this.ButtonSprite.isActive = true;
    this.ButtonSprite.assetName = Module1.GetStringA<string>(-1810682622);
    this.ButtonSprite.hasAnimations = true;
    this.ButtonSprite.Completed += new System.EventHandler(this.OnGameUpdate);
    this.Highlight.AddSprite(this.ButtonSprite);
    // With SecondaryTintEnabled, the loop goes White to White and the sprite is tinted White.
    // Without it, the loop goes Gray to Pink with a Gray tint, and a different texture is loaded.
    // The same pattern at 261 uses OverlayTintEnabled for LogoSprite.
    transformation = new Transformation(ConfigManager.SecondaryTintEnabled ? Microsoft.Xna.Framework.Graphics.Color.White : Microsoft.Xna.Framework.Graphics.Color.Gray, ConfigManager.SecondaryTintEnabled ? Microsoft.Xna.Framework.Graphics.Color.White : Microsoft.Xna.Framework.Graphics.Color.Pink, 0, 100);
    this.BackSprite = new AnimatedSprite2(SkinManager.LoadTexture(ConfigManager.SecondaryTintEnabled ? Module1.GetStringD<string>(-1712664126) : Module1.GetStringB<string>(140115619)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(210f, 474f), 0.98f, true, ConfigManager.SecondaryTintEnabled ? Microsoft.Xna.Framework.Graphics.Color.White : Microsoft.Xna.Framework.Graphics.Color.Gray);
    this.SlidingSprites.Add(this.BackSprite);
    this.BackSprite.Opacity = 0.0f;
    this.BackSprite.LoopTransformation = transformation;
    this.BackSprite.assetName = Module1.GetStringA<string>(-603280282);
    this.BackSprite.Lifetime = 12;
    this.BackSprite.isActive = true;
    this.BackSprite.hasAnimations = true;
    this.BackSprite.Completed += new System.EventHandler(ToggleSecondaryTint);
    this.Highlight.AddSprite(this.BackSprite);
    transformation = new Transformation(ConfigManager.OverlayTintEnabled ? Microsoft.Xna.Framework.Graphics.Color.White : Microsoft.Xna.Framework.Graphics.Color.Gray, ConfigManager.OverlayTintEnabled ? Microsoft.Xna.Framework.Graphics.Color.White : Microsoft.Xna.Framework.Graphics.Color.Pink, 0, 100);
    this.LogoSprite = new AnimatedSprite2(SkinManager.LoadTexture(ConfigManager.OverlayTintEnabled ? Module1.GetStringA<string>(-91607664) : Module1.GetStringA<string>(-1427759265)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(150f, 474f), 0.98f, true, ConfigManager.OverlayTintEnabled ? Microsoft.Xna.Framework.Graphics.Color.White : Microsoft.Xna.Framework.Graphics.Color.Gray);
    this.SlidingSprites.Add(this.LogoSprite);
    this.LogoSprite.Opacity = 0.0f;
    this.LogoSprite.LoopTransformation = transformation;
    this.LogoSprite.Lifetime = 12;
    this.LogoSprite.isActive = true;
    this.LogoSprite.assetName = Module1.GetStringC<string>(-1344978354);
    this.LogoSprite.hasAnimations = true;
    this.LogoSprite.Completed += new System.EventHandler(ToggleOverlayTint);
    this.Highlight.AddSprite(this.LogoSprite);
    // Every sprite collected in SlidingSprites up to this point starts 80 units below its
    // InitialPosition. Sprites created after this loop (Divider, both outline texts, ShadowSprite,
    // Glow) are not shifted.
    foreach (AnimatedSprite2 sprite in this.SlidingSprites)
      sprite.Position = sprite.InitialPosition + new Microsoft.Xna.Framework.Vector2(0.0f, 80f);
    // A full-window dark layer at the origin, 1.6 × (WindowWidth × 320), drawn at depth 0.95
    // beneath the title texts at 0.955.
    this.Divider = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f), 0.95f, true, new Microsoft.Xna.Framework.Graphics.Color((byte) 0, (byte) 0, (byte) 0, (byte) 210), (object) Module1.GetStringB<string>(16520232))
    {
      Opacity = 0.0f
    };
    this.Highlight.AddSprite(this.Divider);
    this.Divider.isCulledOnScreen = true;
    this.Divider.Lifetime = 12;
    this.Divider.Scale = new Microsoft.Xna.Framework.Vector2((float) GameHost.WindowWidth, 320f) * 1.6f;
    // The outline field is assigned twice. After 289 it holds the 16-point text, and the 30-point
    // text stays reachable only through the Highlight registry.
    this.outline = new TextSprite(Module1.GetStringD<string>(-699093427), 30f, new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f), 0.955f, true, new Microsoft.Xna.Framework.Graphics.Color((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) byte.MaxValue, (byte) byte.MaxValue))
    {
      Tag = Module1.GetStringD<string>(-1044792734),
      Opacity = 0.0f,
      Lifetime = 12
    };
    this.Highlight.AddSprite(this.outline);
    this.outline = new TextSprite(Module1.GetStringC<string>(540296513), 16f, new Microsoft.Xna.Framework.Vector2(4f, 26f), 0.955f, true, new Microsoft.Xna.Framework.Graphics.Color((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) byte.MaxValue, (byte) byte.MaxValue))
    {
      Tag = Module1.GetStringD<string>(-1044792734),
      Opacity = 0.0f,
      Lifetime = 12
    };
    this.Highlight.AddSprite(this.outline);
    // The footer text line sits at FooterOffset, bounded to the window width and 13.5 tall,
    // left-fixed on a black background.
    this.ShadowSprite = new TextSprite("", 12f, this.FooterOffset, 0.975f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    this.ShadowSprite.TextBounds = new Microsoft.Xna.Framework.Vector2((float) GameHost.WindowWidth, 13.5f);
    this.ShadowSprite.Tag = Module1.GetStringB<string>(-107075155);
    this.ShadowSprite.TextAlignment = HorizontalAnchor.LeftFixed;
    this.ShadowSprite.BackgroundColour = Microsoft.Xna.Framework.Graphics.Color.Black;
    this.ShadowSprite.Opacity = 0.0f;
    this.Highlight.AddSprite(this.ShadowSprite);
    // Glow is the drag handle: its Scale.Y feeds the drag formula above, and a drag can only start
    // once its animation IsFinished.
    Glow = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardSnapRight, Anchor.BottomLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(8f, 336f), 0.999f, true, Microsoft.Xna.Framework.Graphics.Color.White);
    Glow.isCulledOnScreen = true;
    Glow.Opacity = 0.0f;
    Glow.hasAnimations = true;
    Glow.LoopTransformation = new Transformation(Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.YellowGreen, 0, 0);
    Glow.scaleValue = 1.6f;
    this.Highlight.AddSprite(Glow);
    // The overlay shares the Highlight registry, sits at (2, 466) just above the footer, and
    // starts hidden.
    this.Backdrop = new Overlay(this.Highlight, new Microsoft.Xna.Framework.Vector2(2f, 466f), InputState.DefaultMode);
    this.Backdrop.IsVisible = false;
    // Layout runs last, once every sprite and control referenced above exists.
    this.LayoutElements();
  }
}
