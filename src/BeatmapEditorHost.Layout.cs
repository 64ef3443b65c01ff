internal partial class BeatmapEditorHost : Microsoft.Xna.Framework.DrawableGameComponent
{
	/// <summary>
	/// Creates both sprite layers from scratch and fills them, storing the sprites that other code
	/// needs in fields and wiring each clickable sprite's Completed event to its handler. Every
	/// field set here is replaced on each call, so a handler only ever sees the sprites from the
	/// latest build. The four background sprites and most buttons are kept only through BackLayer,
	/// with no field of their own.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void BuildLayout()
	{
		// Both managers are new instances, so nothing added by an earlier build carries over into
		// these layers.
		BackLayer = new SpriteManager3();
		FrontLayer = new SpriteManager3();
		// The text starts empty. OpenDetailsWindow copies whatever Text this sprite holds at click
		// time into the ClipboardHelper, so the text set on it elsewhere is what that window
		// receives.
		statusTimer = new TextSprite("", 14f, new Microsoft.Xna.Framework.Vector2(65f, 463f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
		statusTimer.Anchor = Anchor.TopRight;
		statusTimer.hasAnimations = true;
		statusTimer.assetName = Module1.ry<string>(-1635610475);
		statusTimer.Completed += new System.EventHandler(OpenDetailsWindow);
		BackLayer.AddSprite(statusTimer);
		// Created with opacity 0, so it is invisible until other code raises its opacity.
		activeMenuItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-2074844350)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(86f, 90f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		activeMenuItem.Opacity = 0f;
		BackLayer.AddSprite(activeMenuItem);
		autoSaveTimer = new TextSprite("", 12f, new Microsoft.Xna.Framework.Vector2(107f, 465f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
		autoSaveTimer.Anchor = Anchor.TopRight;
		autoSaveTimer.TextShadow = true;
		BackLayer.AddSprite(autoSaveTimer);
		// These four sprites are not stored in fields, so BackLayer is the only place they can be
		// reached after this method returns.
		BackLayer.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(495620889)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Microsoft.Xna.Framework.Vector2.Zero, 0f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null));
		BackLayer.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1572272729)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0f, 452f), 0f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null));
		BackLayer.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1893180792)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null));
		BackLayer.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(755839510)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Microsoft.Xna.Framework.Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null));
		toolbarItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1618197273)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		BackLayer.AddSprite(toolbarItem);
		// Only index 1 is filled here, created TransparentWhite. Indexes 0, 2 and 3 are null when
		// the array is handed to AddSprites.
		menuItems = new AnimatedSprite2[] { null, new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(49326499)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Microsoft.Xna.Framework.Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite), null, null };
		BackLayer.AddSprites(menuItems);
		// The local b is reused for many sprites. Each one is added to BackLayer before b is
		// reassigned, so the layer keeps every earlier sprite. The pending transformation scales
		// from 1.1 to 1 over the range 0 to 200.
		AnimatedSprite2 b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(969083958)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(10f, 37f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		b.hasAnimations = true;
		b.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		b.Completed += new System.EventHandler(OnUpperSideButtonClicked);
		b.assetName = Module1.ry<string>(-1757152685);
		BackLayer.AddSprite(b);
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-68639473)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(10f, 53f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		b.hasAnimations = true;
		b.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		b.assetName = Module1.rz<string>(894060522);
		b.Completed += new System.EventHandler(OnLowerSideButtonClicked);
		BackLayer.AddSprite(b);
		// Scales the info text by screen DPI relative to 96. At 144 DPI, e is 1.5 and the font
		// size becomes 15. At 96 DPI it stays at 10.
		float e = Display.GetDpi(GameHost.MainWindow, false) / 96f;
		// The text box spans the full window size and starts TransparentWhite, so only the fade
		// transformations added below make it visible.
		TextSprite a = new TextSprite(GetInfoText(), 10f * e, new Microsoft.Xna.Framework.Vector2(70f, 70f), new Microsoft.Xna.Framework.Vector2((float)GameHost.WindowWidth, (float)GameHost.WindowHeight), 1f, false, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, true);
		a.isInteractive = true;
		a.TextBorder = false;
		a.TextAlignment = HorizontalAnchor.Centre;
		// The two fades queued after this hold full opacity from now until 10000 later, then fade
		// from 1 to 0 over the next 500. With GameHost.Time at 5000, the text stays visible until
		// 15000 and is gone by 15500.
		a.TextBold = false;
		((System.Collections.Generic.List<Transformation>)a.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 1f, GameHost.Time, GameHost.Time + 10000));
		((System.Collections.Generic.List<Transformation>)a.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 10000, GameHost.Time + 10500));
		BackLayer.AddSprite(a);
		// Placed at the left edge of bounds, halfway down. With Top 100 and Height 301, integer
		// division gives y = 100 + 150 = 250. It is the only sprite on FrontLayer and the only one
		// here using NativeStandardScale.
		cursor = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1003667545)), FieldType.NativeStandardScale, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2((float)bounds.Left, (float)(bounds.Top + bounds.Height / 2)), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		cursor.isCulled = true;
		FrontLayer.AddSprite(cursor);
		// This is the first of five buttons in a row at y 450 (x 150, 170, 190, 210 and 240). Each
		// starts TransparentWhite, gets the same 1.1 to 1 pending scale, and gets its own
		// Completed handler.
		primaryFader = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(747074886)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(150f, 450f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)Module1.rw<string>(-1992236091));
		primaryFader.hasAnimations = true;
		primaryFader.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		primaryFader.Completed += new System.EventHandler(OnPrimaryFaderClicked);
		primaryFader.assetName = Module1.rw<string>(868629602);
		BackLayer.AddSprite(primaryFader);
		helpMenuItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1422225857)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(170f, 450f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)Module1.rw<string>(-1992236091));
		helpMenuItem.hasAnimations = true;
		helpMenuItem.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		helpMenuItem.assetName = Module1.sa<string>(301774610);
		helpMenuItem.Completed += new System.EventHandler(OnHelpClicked);
		BackLayer.AddSprite(helpMenuItem);
		deleteMenuItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1366230171)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(190f, 450f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)Module1.rw<string>(-1992236091));
		deleteMenuItem.hasAnimations = true;
		deleteMenuItem.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		deleteMenuItem.assetName = Module1.rw<string>(-2021586143);
		deleteMenuItem.Completed += new System.EventHandler(OnDeleteClicked);
		BackLayer.AddSprite(deleteMenuItem);
		// Unlike the three buttons before it, this one and exitMenuItem pass their own string as
		// the last constructor argument instead of the shared one.
		exportMenuItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-184339163)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(210f, 450f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)Module1.rx<string>(-615370587));
		exportMenuItem.hasAnimations = true;
		exportMenuItem.assetName = Module1.rz<string>(2131947216);
		exportMenuItem.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		exportMenuItem.Completed += new System.EventHandler(OnExportClicked);
		BackLayer.AddSprite(exportMenuItem);
		exitMenuItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-879634745)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(240f, 450f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)Module1.rz<string>(-484432907));
		exitMenuItem.hasAnimations = true;
		exitMenuItem.assetName = Module1.rz<string>(-1806783174);
		exitMenuItem.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1f, 0, 200);
		exitMenuItem.Completed += new System.EventHandler(OnExitClicked);
		BackLayer.AddSprite(exitMenuItem);
		// The constructor receives a null final argument, and no handler is attached, so clicking
		// it raises no event set up here.
		openMenuItem = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-787942968)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(600f, 483f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		BackLayer.AddSprite(openMenuItem);
		// One Transformation instance is assigned as LoopTransformation to all four rate buttons
		// below, so any change to h while they are alive applies to all four at once. It fades
		// from 0.5 to 1 over 100.
		Transformation h = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.5f, 1f, 0, 100);
		h.Easing = FadeDirection.In;
		// Alpha 128 draws the button at about half opacity until its loop fade runs.
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-1823473292)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(555f, 470f), 1f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)128), (object)null);
		b.hasAnimations = true;
		b.LoopTransformation = h;
		// All four rate buttons share OnPlaybackRateClicked. Each has a distinct Tag (25, 50, 75,
		// 100) that the handler can read from its sender.
		b.Tag = 25;
		b.Completed += new System.EventHandler(OnPlaybackRateClicked);
		BackLayer.AddSprite(b);
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-2132859193)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(578f, 470f), 1f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)128), (object)null);
		b.hasAnimations = true;
		b.Tag = 50;
		b.LoopTransformation = h;
		b.Completed += new System.EventHandler(OnPlaybackRateClicked);
		BackLayer.AddSprite(b);
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(525116806)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(599f, 470f), 1f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)128), (object)null);
		b.hasAnimations = true;
		b.Tag = 75;
		b.Completed += new System.EventHandler(OnPlaybackRateClicked);
		b.LoopTransformation = h;
		BackLayer.AddSprite(b);
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(332858342)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(622f, 470f), 1f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)128), (object)null);
		b.hasAnimations = true;
		b.Tag = 100;
		b.Completed += new System.EventHandler(OnPlaybackRateClicked);
		b.LoopTransformation = h;
		BackLayer.AddSprite(b);
		// A plain sprite with no animations or handler, drawn in among the rate buttons at x 563.
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-1852823344)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(563f, 470f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		BackLayer.AddSprite(b);
		// h now refers to a new object. The rate buttons above keep the earlier fade instance,
		// while the transport buttons below share this scale 1 to 1.2.
		h = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1f, 1.2f, 0, 100);
		h.Easing = FadeDirection.In;
		// The pending scale starts at 1.1 instead of 1, so it begins partway through the 1.2
		// enlargement that the loop applies.
		Transformation k = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.1f, 1.2f, 0, 100);
		k.Easing = FadeDirection.In;
		// The play, pause, stop and option buttons at x 395, 415, 435 and 465 all share the same h
		// and k instances.
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1988393665)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(395f, 470f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		b.hasAnimations = true;
		b.PendingTransformation = k;
		b.LoopTransformation = h;
		b.Completed += new System.EventHandler(OnPlayClicked);
		BackLayer.AddSprite(b);
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-1273366136)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(415f, 470f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		b.hasAnimations = true;
		b.PendingTransformation = k;
		b.LoopTransformation = h;
		b.Completed += new System.EventHandler(OnPauseClicked);
		BackLayer.AddSprite(b);
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1085682757)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(435f, 470f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		b.hasAnimations = true;
		b.PendingTransformation = k;
		b.LoopTransformation = h;
		b.Completed += new System.EventHandler(OnStopClicked);
		BackLayer.AddSprite(b);
		// This is the only transport button given an assetName.
		b = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1065690837)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(465f, 470f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)null);
		b.hasAnimations = true;
		b.assetName = Module1.ry<string>(2066091604);
		b.PendingTransformation = k;
		b.LoopTransformation = h;
		b.Completed += new System.EventHandler(OnPlaybackOptionClicked);
		BackLayer.AddSprite(b);
	}

	/// <summary>
	/// Opens a ClipboardHelper window showing statusTimer's text, allowing at most one such window
	/// at a time.
	/// </summary>
	private void OpenDetailsWindow(object a, System.EventArgs b)
	{
		// Does nothing while isUpdating is set or while a window from an earlier click is still
		// open, so repeated clicks never stack windows.
		if (isUpdating || clipboardHelper != null)
		{
			return;
		}
		// isCanceled is set before the window exists, so it is already true even if constructing
		// or showing the helper throws.
		isCanceled = true;
		clipboardHelper = new ClipboardHelper(statusTimer.Text);
		
		// Clearing the field when the form closes is what lets the guard above allow the next
		// click. If FormClosed never fires, every later click returns early.
		clipboardHelper.FormClosed += new System.Windows.Forms.FormClosedEventHandler((object e, System.Windows.Forms.FormClosedEventArgs h) =>
		{
			clipboardHelper = null;
			return;
		});
		// The window is positioned by ShowAt using the bottom-left anchor.
		clipboardHelper.ShowAt(Anchor.BottomLeft);
	}
}
