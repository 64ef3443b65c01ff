/*
 * Runs the game-mode selection menu. Initialize loads a back button, a header and three mode
 * buttons into one sprite manager. A button's Completed event, or a matching key, sets the play
 * mode, plays a sound and switches the host to SelectPlay; the back button returns to Menu. On
 * each new audio beat Update spawns ten faint particles and steers them toward whichever mode
 * button reports IsFinished, and the Reset handlers re-aim already spawned sprites the same way.
 * Draw renders the shared manager, and Dispose unhooks the keyboard handler and releases it.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

internal class MainMenuComponent : DrawableGameComponent
{
	private SpriteManager3 spriteManager;
	/// <summary>
	/// These three buttons are kept as fields, unlike the back button and header, because the
	/// click, reset and particle code reads their Position and IsFinished and clones them.
	/// </summary>
	private AnimatedSprite2 taikoButton;
	private AnimatedSprite2 catchButton;
	private AnimatedSprite2 maniaButton;

	internal MainMenuComponent(Game game) : base(game)
	{
	}

	//Initialization Methods
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Initialize()
	{
		// The handler is removed in Dispose, and that removal works because a new delegate for the
		// same method and target compares equal to this one.
		KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(HandleKeyPress);
		spriteManager = new SpriteManager3(true);
		AnimatedSprite backButton = new AnimatedSprite(SkinManager.LoadAnimation(Module1.DecryptStringD<string>(-151555215)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0, 480), 0.8f, true, new Color((byte)255, (byte)255, (byte)255, (byte)153));
		backButton.StartAnimation();
		// The origin is pushed 146 pixels down while the sprite sits at y 480, so the button hangs
		// upward from that point rather than below it.
		backButton.Origin2 = new Vector2(0, 146);
		backButton.Completed += new EventHandler(OnBackClicked);
		backButton.hasAnimations = true;
		backButton.LoopTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.6f, 1, 0, 300);
		spriteManager.AddSprite(backButton);
		AnimatedSprite2 header = new AnimatedSprite2(SkinManager.LoadTexture(Module1.DecryptStringA<string>(-222723582), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0f, true, Color.White);
		spriteManager.AddSprite(header);
		// The three buttons step diagonally by 125 in x and 130 in y: (180,143), (305,273),
		// (430,403), each shifted by GameHost.OffsetX.
		taikoButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.DecryptStringC<string>(797102917), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(GameHost.OffsetX + 180f, 143f), 0.5f, true, Color.LightGray);
		taikoButton.hasAnimations = true;
		taikoButton.scaleValue = 0.7f;
		// Each mode button shares this LightGray to White loop over 0 to 60 ms, which matches its
		// LightGray starting colour.
		taikoButton.LoopTransformation = new Transformation(Color.LightGray, Color.White, 0, 60);
		taikoButton.Reset += new EventHandler(OnTaikoReset);
		taikoButton.Completed += new EventHandler(OnTaikoClicked);
		spriteManager.AddSprite(taikoButton);
		catchButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.DecryptStringD<string>(825988923), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(GameHost.OffsetX + 305f, 273f), 0.5f, true, Color.LightGray);
		catchButton.hasAnimations = true;
		catchButton.scaleValue = 0.7f;
		catchButton.Reset += new EventHandler(OnCatchReset);
		catchButton.LoopTransformation = new Transformation(Color.LightGray, Color.White, 0, 60);
		catchButton.Completed += new EventHandler(OnCatchClicked);
		spriteManager.AddSprite(catchButton);
		maniaButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.DecryptStringB<string>(-1640528804), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(GameHost.OffsetX + 430f, 403f), 0.5f, true, Color.LightGray);
		maniaButton.hasAnimations = true;
		maniaButton.scaleValue = 0.7f;
		maniaButton.Reset += new EventHandler(OnManiaReset);
		maniaButton.LoopTransformation = new Transformation(Color.LightGray, Color.White, 0, 60);
		maniaButton.Completed += new EventHandler(OnManiaClicked);
		spriteManager.AddSprite(maniaButton);
		base.Initialize();
		// LoadComplete is called only after every sprite is added and base initialization has run.
		GameHost.LoadComplete();
	}

	//Event Methods
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnCatchReset(object sender, EventArgs e)
	{
		// Only found sprites with isFinishedFlag set are sent to the catch button, through
		// MoveToCatchButton.
		spriteManager.FindSpritesByOwner(Module1.DecryptStringD<string>(638430333)).ForEach(new Action<AnimatedSprite2>(MoveToCatchButton));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnTaikoReset(object sender, EventArgs e)
	{
		// This does the same as the catch handler but targets the taiko button's current position.
		spriteManager.FindSpritesByOwner(Module1.DecryptStringD<string>(638430333)).ForEach(sprite =>
		{
			if (sprite.isFinishedFlag)
				sprite.MoveToWithEasing(taikoButton.Position, 4000, FadeDirection.In);
		});
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnManiaReset(object sender, EventArgs e)
	{
		// This uses its own owner key, unlike the taiko and catch handlers, which share one.
		spriteManager.FindSpritesByOwner(Module1.DecryptStringB<string>(-304377203)).ForEach(sprite =>
		{
			if (sprite.isFinishedFlag)
				sprite.MoveToWithEasing(maniaButton.Position, 4000, FadeDirection.In);
		});
	}

	private void OnTaikoClicked(object sender, EventArgs e)
	{
		// The play mode is set before ChangeMode is called, so it is already in place when the
		// switch begins.
		GameplayComponent.PlayMode2 = PlayModes.Taiko;
		AudioEngine.SampleOverride = true;
		AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
		GameHost.ChangeMode(GameMode.SelectPlay);
		// A ghost copy starts at opacity 0.5, fades out and grows from scale 0.7 to 1 over the
		// same 500 ms, while the original button stays in place.
		AnimatedSprite2 clone = taikoButton.Clone();
		clone.Opacity = 0.5f;
		clone.FadeOut(500);
		clone.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.7f, 1, GameHost.Time, GameHost.Time + 500, FadeDirection.In));
		clone.isCulled = true;
		spriteManager.AddSprite(clone);
	}

	private void OnCatchClicked(object sender, EventArgs e)
	{
		GameplayComponent.PlayMode2 = PlayModes.CatchTheBeat;
		AudioEngine.SampleOverride = true;
		AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
		GameHost.ChangeMode(GameMode.SelectPlay);
		AnimatedSprite2 clone = catchButton.Clone();
		clone.Opacity = 0.5f;
		clone.FadeOut(500);
		clone.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.7f, 1, GameHost.Time, GameHost.Time + 500, FadeDirection.In));
		clone.isCulled = true;
		spriteManager.AddSprite(clone);
	}

	private void OnManiaClicked(object sender, EventArgs e)
	{
		GameplayComponent.PlayMode2 = PlayModes.OsuMania;
		// Mania always starts with seven columns and the default scroll speed, overwriting
		// whatever was set before.
		ColumnLayout.ColumnCount = 7;
		ColumnLayout.ScrollSpeed = ColumnLayout.DefaultScrollSpeed;
		AudioEngine.SampleOverride = true;
		AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
		GameHost.ChangeMode(GameMode.SelectPlay);
		AnimatedSprite2 clone = maniaButton.Clone();
		clone.Opacity = 0.5f;
		clone.FadeOut(500);
		clone.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.7f, 1, GameHost.Time, GameHost.Time + 500, FadeDirection.In));
		clone.isCulled = true;
		spriteManager.AddSprite(clone);
	}

	/// <summary>
	/// The method is static because it touches no instance state; Escape in HandleKeyPress calls it
	/// too.
	/// </summary>
	private static void OnBackClicked(object sender, EventArgs e)
	{
		AudioEngine.SampleOverride = true;
		AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
		GameHost.ChangeMode(GameMode.Menu);
	}

	private void HandleKeyPress(object sender, Microsoft.Xna.Framework.Input.Keys key, bool isDown)
	{
		// Only key-down events act, so holding a key does not also fire on release.
		if (isDown)
		{
			switch (key)
			{
				case Microsoft.Xna.Framework.Input.Keys.D:
				case Microsoft.Xna.Framework.Input.Keys.E:
					break;
				case Microsoft.Xna.Framework.Input.Keys.Escape:
					OnBackClicked(sender, null);
					break;
				// Keys call the click handlers directly with null arguments, which is safe because
				// those handlers ignore sender and e.
				case Microsoft.Xna.Framework.Input.Keys.C:
				case Microsoft.Xna.Framework.Input.Keys.F:
					OnCatchClicked(null, null);
					break;
				case Microsoft.Xna.Framework.Input.Keys.T:
					OnTaikoClicked(null, null);
					break;
				case Microsoft.Xna.Framework.Input.Keys.B:
				case Microsoft.Xna.Framework.Input.Keys.M:
					OnManiaClicked(null, null);
					break;
			}
		}
	}

	//Destruction Methods
	protected override void Dispose(bool disposing)
	{
		// Unsubscribing stops this component from reacting to keys after it is disposed.
		KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(HandleKeyPress);
		spriteManager.Dispose();
		base.Dispose(disposing);
	}

	//Logic methods
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Update()
	{
		if (AudioEngine.IsNewBeat)
		{
			// Ten particles are spawned per beat, and none at all between beats.
			for (int i = 0; i < 10; i++)
			{
				// The window is split into 40-pixel cells; for example, an 800x600 window gives x
				// as a multiple of 40 from 0 and y as a multiple of 40 starting at 80, skipping
				// the top two rows.
				Vector2 position = new Vector2(GameHost.Random.Next(0, GameHost.WindowWidth / 40) * 40, GameHost.Random.Next(2, GameHost.WindowHeight / 40) * 40);
				AnimatedSprite2 particle = new AnimatedSprite2(SkinManager.LoadTexture(Module1.DecryptStringA<string>(-1650252049), false, false, true, SkinSource.All), Anchor.Centre, position, 0.5f, false, new Color((byte)255, (byte)255, (byte)255, (byte)0));
				particle.Tag = Module1.DecryptStringE<string>(-1653927430);
				particle.isCulled = true;
				particle.scaleValue = 2f;
				// With a 500 ms beat, the particle fades 0 to 0.2 over T+250 to T+500, scales 1.9
				// to 2 over T+250 to T+1000, then fades back to 0 over T+500 to T+1000.
				int beatLength = (int) AudioEngine.BeatLength;
				particle.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0, 0.2f, GameHost.Time + beatLength / 2, GameHost.Time + beatLength));
				particle.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.9f, 2f, GameHost.Time + beatLength / 2, GameHost.Time + 1000));
				particle.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.2f, 0, GameHost.Time + beatLength, GameHost.Time + 1000, FadeDirection.Out));
				spriteManager.AddSprite(particle);
				// Only the first finished button in taiko, catch, mania order gets the particles,
				// and when none is finished they stay put.
				if (taikoButton.IsFinished)
					particle.MoveToWithEasing(taikoButton.Position, 4000, FadeDirection.In);
				else if (catchButton.IsFinished)
					particle.MoveToWithEasing(catchButton.Position, 4000, FadeDirection.In);
				else if (maniaButton.IsFinished)
					particle.MoveToWithEasing(maniaButton.Position, 4000, FadeDirection.In);
			}
		}

		base.Update();
	}

	//Rendering methods
	public override void Draw()
	{
		// Every button, clone and particle lives in this one manager, so a single call draws them
		// all.
		spriteManager.DrawSprites();
		base.Draw();
	}

	/// <summary>
	/// This is the named form of the taiko and mania lambdas, used by OnCatchReset.
	/// </summary>
	private void MoveToCatchButton(AnimatedSprite2 sprite)
	{
		if (sprite.isFinishedFlag)
			sprite.MoveToWithEasing(catchButton.Position, 4000, FadeDirection.In);
	}
}
