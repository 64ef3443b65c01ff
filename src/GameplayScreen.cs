/*
 * Shows a finished score as an animated breakdown and lets the user skip the intro, watch the
 * replay, retry, export or leave. Initialize resolves which score to show, builds the static HUD
 * and buttons, then LoadScore queues every per-score sprite on timed transformations keyed to
 * animationStart. Update scrambles the total-score digits until each is revealed, and after about
 * 4.4 seconds opens the results overlay through ShowPauseOverlay. TryResume is the shared entry
 * for input: during the first five seconds it fast-forwards every animation, and afterwards it
 * opens the overlay or quits. Replay or export requests for legacy scores wait on the score's
 * Submitted event, with retryPending blocking other actions until it fires.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Keeps the screen's mode flags (introSkipped, isPaused, pauseOverlayVisible, isRestarting,
/// retryPending) on the instance; callers check them before moving between intro, overlay and
/// leaving.
/// </summary>
internal class GameplayScreen : DrawableGameComponent
{
	/// <summary>
	/// Channel returned by PlayLoopedSample when a passed score is shown; Dispose stops it.
	/// </summary>
	private int loopedSampleChannel;
	protected AnimatedSprite2 resumeSprite;
	protected AnimatedSprite2 continueButton;
	protected AnimatedSprite2 retryButton;
	/// <summary>
	/// Set once by TryResume when it fast-forwards the intro, so a second early press falls through
	/// to the overlay or quit logic.
	/// </summary>
	protected bool introSkipped;
	/// <summary>
	/// True while RequestOnlineReplay waits for Submitted; the continue, retry and exit paths do
	/// nothing until a handler clears it.
	/// </summary>
	protected bool retryPending;
	/// <summary>
	/// Stays null when the screen was entered in replay mode or with Relax or Relax2;
	/// ShowPauseOverlay then only sets isPaused.
	/// </summary>
	private ResultsScreen resultsScreen;
	/// <summary>
	/// Set after the results overlay is dismissed, or at once when there is no overlay; it switches
	/// the retry and resume buttons to their second behaviour.
	/// </summary>
	protected bool isPaused;
	protected bool pauseOverlayVisible;
	/// <summary>
	/// Copied from InputState.ReplayMode in ResolveCurrentScore, so it is true when the screen
	/// opens after a replay or spectated play.
	/// </summary>
	protected bool isRestarting;
	protected TrailAnimator progressBar;
	protected TextSprite2 timerText;
	protected AnimatedSprite2 fadeOverlay;
	protected internal Score currentScore;
	protected SpriteManager3 hudContainer;
	/// <summary>
	/// Reference time in GameHost.Time milliseconds for every staggered transformation, the digit
	/// reveal and the overlay timer; Initialize sets it 300 ms ahead and TryResume can move it
	/// back.
	/// </summary>
	protected int animationStart;
	/// <summary>
	/// Final text that Update reveals character by character in timerText; it must hold at least
	/// eight characters.
	/// </summary>
	protected string countdownText;
	private AnimatedSprite2 spinnerSprite;
	/// <summary>
	/// Sprites built by LoadScore, kept so a later LoadScore can fade them out before building the
	/// new set.
	/// </summary>
	protected readonly List<AnimatedSprite2> drawableList = new List<AnimatedSprite2>();
	protected AnimatedSprite2[] reserveSlots = new AnimatedSprite2[10];
	internal GameplayScreen(Game game) : base(game)
	{
	}
	/// <summary>
	/// Escape closes the overlay if it is open, otherwise leaves; F2 exports the score; while the
	/// overlay is open, Space and Enter are ignored and otherwise they go to TryResume.
	/// </summary>
	protected void OnKeyDown(object sender, Keys key)
	{
		if (key == Keys.Escape)
		{
			if (pauseOverlayVisible)
			{
				HidePauseOverlay();
			}
			else
			{
				QuitToMenu();
			}
		}
		if (key == Keys.F2)
		{
			// Legacy scores are submitted first and exported in OnExportSubmitted once Submitted
			// fires.
			if (currentScore.IsFromLegacy)
			{
				RequestOnlineReplay(new ChangedHandler(OnExportSubmitted));
			}
			else
			if (currentScore != null)
			{
				// With no replay frames on the shown score, GameplayComponent.ActiveMods is
				// exported instead when present.
				ScoreStore.ExportScore((currentScore.ReplayFrames == null && GameplayComponent.ActiveMods != null) ? GameplayComponent.ActiveMods : currentScore);
			}
		}
		// The overlay owns input while shown, so the resume keys are skipped.
		if (pauseOverlayVisible)
		{
			return;
		}
		if (key == Keys.Space || key == Keys.Enter)
		{
			TryResume(false);
		}
	}
	/// <summary>
	/// Detaches itself first so a later Submitted does not export again, then undoes the dimming
	/// and message that RequestOnlineReplay set up.
	/// </summary>
	private void OnExportSubmitted(object sender)
	{
		currentScore.Submitted -= OnExportSubmitted;
		ScoreStore.ExportScore(currentScore);
		retryPending = false;
		hudContainer.TargetOpacity = 0f;
		NotificationManager.QueueClearMessage();
	}
	/// <summary>
	/// Stops the audio, detaches the global event handlers and removes sprites placed in
	/// GameHost.OverlaySpriteManager, which disposing hudContainer alone would leave behind.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void Dispose(bool disposing)
	{
		AudioEngine.StopChannel(loopedSampleChannel);
		AudioEngine.StopAllLoops();
		KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyEventHandler(OnKeyDown);
		GameEvents.ExitRequested -= OnExitRequested;
		if (BeatmapLibrary.SelectedBeatmapEntry != null)
		{
			BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Clear();
		}
		if (currentScore.CursorPath != null)
		{
			currentScore.ResetCursorPath();
		}
		if (resultsScreen != null)
		{
			resultsScreen.Close();
		}
		GameHost.OverlaySpriteManager.RemoveSprite(fadeOverlay);
		// Removes the sprites tagged with this owner key in the global overlay manager; TryResume
		// uses the same key to find sprites to fast-forward.
		GameHost.OverlaySpriteManager.RemoveSpritesByOwner(Module1.rz<string>(1284823186));
		hudContainer.Dispose();
		base.Dispose(disposing);
	}
	/// <summary>
	/// Builds eight characters each frame: positions below elapsed/500 take the real character, the
	/// rest a random digit from 0 to 8. Before animationStart, elapsed is negative and integer
	/// division truncates toward zero, so revealed is 0 and all eight are random; at elapsed 1250,
	/// revealed is 2, and from 4000 all eight are real.
	/// </summary>
	public override void Update()
	{
		int elapsed = GameHost.Time - animationStart;
		int revealed = elapsed / 500;
		string text = string.Empty;
		for (int i = 0; i < 8; i++)
		{
			if (i >= revealed)
			{
				text += GameHost.Random.Next(0, 9).ToString()[0].ToString();
			}
			else
			{
				text += countdownText[i].ToString();
			}
		}
		timerText.Text = text;
		// About 400 ms after the last digit settles the overlay opens, unless it is open, was
		// dismissed, or the screen is in replay mode.
		if (elapsed > 4400 && !pauseOverlayVisible && !isPaused && !isRestarting)
		{
			ShowPauseOverlay();
		}
		base.Update();
	}
	public override void Draw()
	{
		// The spinner is clipped only once the results screen exists and reports that it has
		// loaded.
		bool loaded = resultsScreen != null && resultsScreen.isLoaded;
		spinnerSprite.isClipped = loaded;
		base.Draw();
		hudContainer.DrawSprites();
		progressBar.Draw();
	}
	/// <summary>
	/// Rebuilds every per-score sprite. Icons run on delay (starting at 600 ms) and count texts on
	/// countDelay (starting at 800 ms), each moving 300 ms per step so texts trail their icons. For
	/// an osu score the icon steps land at 600, 900, 1200, 1500, 1800 and 2100, and the rank
	/// appears at 2400; other modes add two icons and reach 3000.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void LoadScore(Score score)
	{
		if (score == null)
		{
			return;
		}
		// Osu scores get coloured icons that start at zero opacity and a three-sprite group in the
		// right column; mania and the remaining modes get the two extra right-column rows and
		// mode-specific textures.
		bool isOsu = score is OsuScore;
		bool isMania = !isOsu && score is ManiaScore;
		// Fades out and forgets the previous score's sprites before currentScore is replaced.
		foreach (AnimatedSprite2 current in drawableList)
		{
			current.FadeOut(100);
			current.isFlipped = false;
		}
		drawableList.Clear();
		currentScore = score;
		countdownText = string.Format(Module1.rw<string>(966539462), score.TotalScore);
		timerText = new TextSprite2("", SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(180f, 94f), 0.8f, true, Color.White);
		timerText.scaleValue = 1.05f;
		hudContainer.AddSprite(timerText);
		drawableList.Add(timerText);
		int delay = 600;
		int countDelay = 800;
		// Count texts slide in from 40 px to the left of their final position while fading in.
		Vector2 slideOffset = new Vector2(40f, 0f);
		AnimatedSprite2 sprite;
		Transformation transformation;
		if (isOsu)
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(975568487), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 160f), 0.9f, true, Color.Orange);
			sprite.Opacity = 0f;
			// Shrinks from scale 1 to 0.5 over 300 ms while fading in, with outward easing.
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
			// Drawn at depth 0.91, just above the 0.9 icon at the same spot, and shares its start
			// time; delay advances only after this second sprite.
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(891323392), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 160f), 0.91f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		else
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(isMania ? Module1.ry<string>(-1404992305) : Module1.rx<string>(-1171167861), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 160f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		sprite = new TextSprite2(string.Format(Module1.rw<string>(534976510), score.Count300), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(80f, 135f), 0.8f, true, Color.TransparentWhite);
		sprite.scaleValue = 1.12f;
		transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
		countDelay += 300;
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		if (isOsu)
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(778788238), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 220f), 0.9f, true, Color.YellowGreen);
			sprite.Opacity = 0f;
			transformation = new Transformation(TransformationType.Scale, 1f, 0.6f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		else
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(isMania ? Module1.rx<string>(-705434135) : Module1.rw<string>(-509650966), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 220f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		// Mania shows CountKatu in this row and Count100 in the right column; other modes do the
		// reverse.
		sprite = new TextSprite2(string.Format(Module1.rw<string>(534976510), isMania ? score.CountKatu : score.Count100), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(80f, 195f), 0.8f, true, Color.TransparentWhite);
		sprite.scaleValue = 1.12f;
		transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
		countDelay += 300;
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		if (isOsu)
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1364830110), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 280f), 0.9f, true, Color.LightBlue);
			sprite.Opacity = 0f;
			sprite.rotation = 4f;
			transformation = new Transformation(TransformationType.Scale, 1f, 0.4f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		else
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(isMania ? Module1.ry<string>(-1808739689) : Module1.rz<string>(927342130), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 280f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		sprite = new TextSprite2(string.Format(Module1.ry<string>(-1796347033), score.Count50), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(80f, 255f), 0.8f, true, Color.TransparentWhite);
		sprite.scaleValue = 1.12f;
		transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
		countDelay += 300;
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		// Only non-osu modes get these two right-column rows (geki and the row after it), placed
		// at y 160 and 220 with their counts 25 px higher.
		if (!isOsu)
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(isMania ? Module1.ry<string>(-933269298) : Module1.rz<string>(1114900720), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240f, 160f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
			sprite = new TextSprite2(string.Format(Module1.sa<string>(-577760421), score.CountGeki), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(280f, 135f), 0.8f, true, Color.TransparentWhite);
			sprite.scaleValue = 1.12f;
			transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
			transformation.Easing = FadeDirection.In;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
			countDelay += 300;
			transformation.Easing = FadeDirection.In;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(isMania ? Module1.sa<string>(-1184322041) : Module1.sa<string>(1359479190), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240f, 220f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
			sprite = new TextSprite2(string.Format(Module1.rw<string>(534976510), isMania ? score.Count100 : score.CountKatu), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(280f, 195f), 0.8f, true, Color.TransparentWhite);
			sprite.scaleValue = 1.12f;
			transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
			transformation.Easing = FadeDirection.In;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
			countDelay += 300;
			transformation.Easing = FadeDirection.In;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		// Osu stacks three sprites at the right column's top row; the last is offset by (−20, −20)
		// and shrinks from 0.7 to 0.2.
		if (isOsu)
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(975568487), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240f, 160f), 0.9f, true, Color.LightGray);
			sprite.Opacity = 0f;
			sprite.rotation = 0.8f;
			transformation = new Transformation(TransformationType.Scale, 1f, 0.4f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(891323392), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240f, 160f), 0.91f, true, Color.TransparentWhite);
			sprite.rotation = 0.8f;
			transformation = new Transformation(TransformationType.Scale, 1f, 0.4f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1133021133), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240f, 160f) - new Vector2(20f, 20f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 0.7f, 0.2f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		else
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-684400963), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240f, 280f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 0.5f, animationStart + delay, animationStart + delay + 300);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
			delay += 300;
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		// The miss count sits 25 px above its icon row: y 135 for osu, where the top right row is
		// used, and 255 for the other modes.
		sprite = new TextSprite2(string.Format(Module1.rx<string>(-240304736), score.CountMiss), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(280f, (float)((isOsu ? 160 : 280) - 25)), 0.8f, true, Color.TransparentWhite);
		sprite.scaleValue = 1.12f;
		transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
		countDelay += 300;
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(1388314957), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(5f, 312f), 0.81f, true, Color.TransparentWhite);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
		delay += 300;
		transformation.Easing = FadeDirection.Out;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		sprite = new TextSprite2(string.Format(Module1.rz<string>(-8957840), score.MaxCombo), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(15f, 330f), 0.8f, true, Color.TransparentWhite);
		sprite.scaleValue = 1.12f;
		transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
		countDelay += 300;
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1942513588), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(182f, 312f), 0.81f, true, Color.TransparentWhite);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 300);
		delay += 300;
		transformation.Easing = FadeDirection.Out;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		// The accuracy is multiplied by 100 before formatting. This is the last count text, so
		// countDelay is not advanced afterwards.
		sprite = new TextSprite2(string.Format(Module1.ry<string>(-1594473341), score.Accuracy * 100f), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(194f, 330f), 0.8f, true, Color.TransparentWhite);
		sprite.scaleValue = 1.12f;
		transformation = new Transformation(sprite.Position - slideOffset, sprite.Position, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + countDelay, animationStart + countDelay + 300);
		transformation.Easing = FadeDirection.In;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		drawableList.Add(sprite);
		// The rank badge starts at the first icon slot left after all rows: 2400 ms for osu, 3000
		// ms for the other modes.
		AddRankIndicator(delay);
		if (score.Perfect)
		{
			// This sprite goes to the global GameHost.OverlaySpriteManager instead of hudContainer, so
			// disposing hudContainer does not remove it.
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(47692474), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(200f, 430f), 0.99f, true, Color.TransparentWhite, Module1.rw<string>(2099803032));
			// Scales from 1.1 to 1 and fades in over 600 ms, starting at the same time as the rank
			// badge.
			transformation = new Transformation(TransformationType.Scale, 1.1f, 1f, animationStart + delay, animationStart + delay + 600);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 600);
			transformation.Easing = FadeDirection.Out;
			sprite.transformations.Add(transformation);
			GameHost.OverlaySpriteManager.AddSprite(sprite);
			drawableList.Add(sprite);
		}
		// Draws a 4000 ms animation for the score in a fixed rectangle, timed from animationStart;
		// Draw renders it after the HUD.
		progressBar = new TrailAnimator(animationStart, 4000, score, new FloatRectangle(94f, 373f, 186f, 86f));
		AddModIcons();
		// A window-sized white rectangle that fades from fully opaque to clear over 1400 ms,
		// starting 1000 ms after the last delay slot. For osu (delay 2400) that is 3400 to 4800 ms
		// after animationStart.
		fadeOverlay = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardNoScale, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 1f, false, Color.TransparentWhite);
		fadeOverlay.isCulledOnScreen = true;
		fadeOverlay.Scale = new Vector2((float)GameHost.WindowWidth, (float)GameHost.WindowHeight);
		transformation = new Transformation(TransformationType.Fade, 1f, 0f, animationStart + delay + 1000, animationStart + delay + 2400);
		fadeOverlay.transformations.Add(transformation);
		hudContainer.AddSprite(fadeOverlay);
		drawableList.Add(fadeOverlay);
	}
	/// <summary>
	/// Shows one icon per mod enabled on the score. Each icon is placed 20 px left of the previous
	/// one, starts 500 ms later and draws slightly deeper, so three mods sit at x 600, 580 and 560
	/// and appear at +0, +500 and +1000 ms. Timing comes from GameHost.Time, not from
	/// animationStart.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void AddModIcons()
	{
		int delay = 0;
		float depthOffset = 0f;
		int x = 600;
		foreach (Mods mods in Enum.GetValues(typeof(Mods)))
		{
			// DoubleTime is hidden when Nightcore is also set, and SuddenDeath when Perfect is
			// set, so only the stronger mod of each pair shows.
			if (ModFlags.ContainsFlag(currentScore.EnabledMods, mods) && (mods != Mods.DoubleTime || !ModFlags.ContainsFlag(currentScore.EnabledMods, Mods.Nightcore)) && (mods != Mods.SuddenDeath || !ModFlags.ContainsFlag(currentScore.EnabledMods, Mods.Perfect)))
			{
				Transformation scale = new Transformation(TransformationType.Scale, 2f, 1f, GameHost.Time + delay, GameHost.Time + delay + 400);
				Transformation fade = new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + delay, GameHost.Time + delay + 400);
				scale.Easing = FadeDirection.In;
				fade.Easing = FadeDirection.In;
				// The texture name is a fixed prefix followed by the mod's enum name in lower
				// case.
				AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1625565317) + mods.ToString().ToLower(), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)x, 260f), 0.92f + depthOffset, true, Color.TransparentWhite);
				sprite.transformations.Add(scale);
				sprite.transformations.Add(fade);
				hudContainer.AddSprite(sprite);
				delay += 500;
				depthOffset += 1E-05f;
				x -= 20;
			}
		}
	}
	/// <summary>
	/// Grows the rank badge from scale 2 to 1 while fading it in over one second, starting at the
	/// given delay after animationStart.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void AddRankIndicator(int delay)
	{
		AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(475703395) + currentScore.Rank.ToString(), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(530f, 170f), 0.9f, true, Color.TransparentWhite);
		Transformation transformation = new Transformation(TransformationType.Scale, 2f, 1f, animationStart + delay, animationStart + delay + 1000);
		transformation.Easing = FadeDirection.Out;
		sprite.transformations.Add(transformation);
		transformation = new Transformation(TransformationType.Fade, 0f, 1f, animationStart + delay, animationStart + delay + 1000);
		transformation.Easing = FadeDirection.Out;
		sprite.transformations.Add(transformation);
		hudContainer.AddSprite(sprite);
		// For rank values below 5, a second copy at the same spot bursts outward (scale 1 to 2,
		// opacity 1 to 0) during the 400 ms right after the badge settles.
		if ((int)currentScore.Rank < 5)
		{
			sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1829147068) + currentScore.Rank.ToString(), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(530f, 170f), 0.9f, true, Color.TransparentWhite);
			transformation = new Transformation(TransformationType.Scale, 1f, 2f, animationStart + delay + 1000, animationStart + delay + 1400);
			transformation.Easing = FadeDirection.In;
			sprite.transformations.Add(transformation);
			transformation = new Transformation(TransformationType.Fade, 1f, 0f, animationStart + delay + 1000, animationStart + delay + 1400);
			transformation.Easing = FadeDirection.In;
			sprite.transformations.Add(transformation);
			hudContainer.AddSprite(sprite);
		}
	}
	/// <summary>
	/// ResolveCurrentScore runs first because CreateHud and LoadScore both read currentScore. The
	/// static HUD is built before the per-score sprites so that TryResume, if called below, already
	/// finds every sprite to fast-forward.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Initialize()
	{
		ResolveCurrentScore();
		hudContainer = new SpriteManager3();
		MenuButtons menuButtons = new MenuButtons(delegate(object sender, EventArgs e)
		{
			QuitToMenu();
		});
		hudContainer.AddSpriteList(menuButtons.Buttons);
		// Streaming state is saved before replay input is reset, because the restart decision
		// below depends on it.
		bool wasStreaming = InputState.ReplayStreaming;
		InputState.ReplayMode = false;
		InputState.ReplayStreaming = false;
		InputState.ReplayFrameIndex = 0;
		// The 300 ms lead gives the first intro steps a short pause after the screen loads.
		animationStart = GameHost.Time + 300;
		KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyEventHandler(OnKeyDown);
		GameEvents.ExitRequested += OnExitRequested;
		// Marked as looping so the intro skip in TryResume leaves its endless rotation alone; one
		// turn of 2π takes 20 seconds.
		spinnerSprite = new AnimatedSprite2(SkinManager.LoadFromSkin(Module1.sa<string>(738662242)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(530f, 170f), 0.05f, true, Color.White);
		spinnerSprite.isCulled = true;
		spinnerSprite.isLooping = true;
		spinnerSprite.transformations.Add(new Transformation(TransformationType.Rotation, 0f, 6.2831855f, GameHost.Time, GameHost.Time + 20000));
		spinnerSprite.transformations[0].Loop = true;
		hudContainer.AddSprite(spinnerSprite);
		SkinTexture skinTexture = null;
		// A custom skin may supply its own background, shown untinted; otherwise the default
		// texture is tinted (146, 148, 214).
		if (SkinManager.IsCustomSkin)
		{
			skinTexture = SkinManager.LoadFromSkin(Module1.rz<string>(1819676205));
		}
		SkinTexture background = skinTexture;
		if (skinTexture == null)
		{
			background = SkinManager.LoadTexture(Module1.ry<string>(-527468737), true, false, true, SkinSource.All);
		}
		AnimatedSprite2 sprite = new AnimatedSprite2(background, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0f, true, (skinTexture != null) ? Color.White : new Color(146, 148, 214));
		hudContainer.AddSprite(sprite);
		sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1119223536), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(360f, 0f), 0.8f, true, Color.White);
		hudContainer.AddSprite(sprite);
		sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(505626458), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(80f, 360f), 0.8f, true, Color.White);
		hudContainer.AddSprite(sprite);
		sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(52050967), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 46f), 0.2f, true, Color.White);
		hudContainer.AddSprite(sprite);
		countdownText = string.Format(Module1.ry<string>(2094872879), currentScore.TotalScore);
		timerText = new TextSprite2("", SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(180f, 94f), 0.8f, true, Color.White);
		timerText.scaleValue = 1.05f;
		hudContainer.AddSprite(timerText);
		AnimatedSprite2 headerBar = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 0f), 0.7f, true, Color.Black);
		// A 1024 by 83 black strip behind the title and player lines at the top.
		headerBar.Scale = new Vector2(1024f, 83f);
		headerBar.isCulledOnScreen = true;
		hudContainer.AddSprite(headerBar);
		CreateHud();
		LoadScore(currentScore);
		base.Initialize();
		GameHost.LoadComplete();
		// After a replay that was not streamed, TryResume jumps straight to the end of the intro.
		if (isRestarting && !wasStreaming)
		{
			TryResume(false);
			return;
		}
		// The looping results sample plays only for a passed score; Dispose stops the stored
		// channel.
		if (currentScore.Passed)
		{
			loopedSampleChannel = AudioEngine.PlayLoopedSample(AudioEngine.SampleResultsLoop, false);
		}
	}
	/// <summary>
	/// In replay mode without Autoplay, the score comes from the live spectated play or from the
	/// replay being watched. Any other case, Autoplay replays included, uses
	/// GameplayComponent.ActiveMods through TryShowPauseOverlay.
	/// </summary>
	protected virtual void ResolveCurrentScore()
	{
		isRestarting = InputState.ReplayMode;
		if (isRestarting)
		{
			if (GameplayComponent.ActiveMods == null || !ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Autoplay))
			{
				if (InputState.ReplayStreaming && GameplayComponent.ActiveMods != null)
				{
					currentScore = GameplayComponent.ActiveMods;
					// A streamed score with an empty player name takes the spectated user's name.
					if (currentScore.PlayerName.Length == 0)
					{
						currentScore.PlayerName = SpectatorManager.SpectatedUser.Username;
					}
					return;
				}
				currentScore = InputState.ReplayScore;
				// Legacy replay scores are swapped for the stored entry with the same OnlineId for
				// that beatmap hash and mode, if one exists; otherwise the replay score is kept.
				if (currentScore.IsFromLegacy)
				{
					List<Score> list = ScoreStore.GetScoresForMode(currentScore.BeatmapHash, currentScore.PlayMode);
					if (list != null)
					{
						Score stored = list.Find((Score a) => a.OnlineId == currentScore.OnlineId);
						if (stored != null)
						{
							currentScore = stored;
						}
					}
				}
				// The replay is loaded from file, and if that leaves a cache, the cursor path is
				// parsed from it.
				currentScore.LoadReplayFromFile();
				if (currentScore.ReplayCache != null)
				{
					currentScore.ParseCursorPath(currentScore.ReplayCache);
				}
				return;
			}
		}
		TryShowPauseOverlay(true);
	}
	/// <summary>
	/// Uses GameplayComponent.ActiveMods as the shown score, so it must be non-null here. Unless
	/// the screen is in replay mode or Relax or Relax2 is on, an enabled score that beats the
	/// remote record, or has none to beat, sets the beatmap entry's Ranking; the ResultsScreen is
	/// then created on request.
	/// </summary>
	protected void TryShowPauseOverlay(bool createResults)
	{
		currentScore = GameplayComponent.ActiveMods;
		if (!isRestarting && !ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax) && !ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax2))
		{
			if (currentScore.IsEnabled && (BeatmapLibrary.SelectedBeatmapEntry.remoteRecord == null || currentScore.TotalScore > BeatmapLibrary.SelectedBeatmapEntry.remoteRecord.TotalScore))
			{
				BeatmapLibrary.SelectedBeatmapEntry.Ranking = currentScore.Rank;
			}
			if (createResults)
			{
				resultsScreen = new ResultsScreen(this);
			}
		}
	}
	/// <summary>
	/// Builds the buttons and info text. Retry exists only outside replay mode. The continue button
	/// is always created, because OnExitRequested and OnRetryTimeout read it, but it is hooked up
	/// and shown only when some replay source exists.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void CreateHud()
	{
		resumeSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-830208532), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(520f, 440f), 0.94f, true, new Color((byte)255, (byte)255, (byte)255, (byte)178));
		resumeSprite.Completed += OnResumeClicked;
		resumeSprite.hasAnimations = true;
		// Loops opacity between 0.7 and 1 over 200 ms.
		resumeSprite.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1f, 0, 200);
		hudContainer.AddSprite(resumeSprite);
		TextSprite textSprite = new TextSprite(BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle, 22f, new Vector2(0f, 0f), Vector2.Zero, 0.79f, true, Color.White, false);
		hudContainer.AddSprite(textSprite);
		textSprite = new TextSprite(Module1.sa<string>(-1036031045) + BeatmapLibrary.SelectedBeatmapEntry.Creator, 16f, new Vector2(1f, 20f), Vector2.Zero, 0.79f, true, Color.White, false);
		hudContainer.AddSprite(textSprite);
		textSprite = new TextSprite(string.Format(Module1.rw<string>(1148626972), currentScore.PlayerName, GeneralHelper.PerthToLocalTime(currentScore.Date)), 16f, new Vector2(1f, 34f), Vector2.Zero, 0.79f, true, Color.White, false);
		hudContainer.AddSprite(textSprite);
		if (!isRestarting)
		{
			retryButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1780951063), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(520f, 320f), 0.94f, true, new Color((byte)255, (byte)255, (byte)255, (byte)178));
			retryButton.Completed += OnRetryClicked;
			retryButton.hasAnimations = true;
			retryButton.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1f, 0, 200);
			hudContainer.AddSprite(retryButton);
		}
		continueButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-733607927), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(520f, 380f), 0.94f, true, new Color((byte)255, (byte)255, (byte)255, (byte)178));
		// A replay counts as available if there are frames, compressed data or a replay file, or
		// if the score is legacy with placement 40 or better (fetched later by
		// RequestOnlineReplay).
		if ((currentScore.ReplayFrames != null && currentScore.ReplayFrames.Count > 0) || currentScore.CompressedReplay != null || currentScore.HasReplayFile || ((currentScore.Placement <= 40 && currentScore.IsFromLegacy)))
		{
			continueButton.Completed += delegate(object sender, EventArgs e)
			{
				// The first click during the intro only fast-forwards it, since TryResume then
				// returns false; a later click starts playback.
				if (!retryPending && TryResume(false))
				{
					BeginPlayback();
				}
			};
			continueButton.hasAnimations = true;
			continueButton.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1f, 0, 200);
			hudContainer.AddSprite(continueButton);
		}
	}
	/// <summary>
	/// Before the overlay has been dismissed, a click acts like TryResume; after that, it restarts
	/// play unless an online request is pending.
	/// </summary>
	protected void OnRetryClicked(object sender, EventArgs e)
	{
		if (!isPaused)
		{
			TryResume(false);
			return;
		}
		if (!retryPending)
		{
			if (isPaused || isRestarting)
			{
				AudioEngine.PlaySample(AudioEngine.SampleClick);
				GameHost.ChangeMode(GameMode.Play);
			}
		}
	}
	/// <summary>
	/// After the overlay is dismissed, or in replay mode, resume quits to the menu; otherwise it
	/// skips the intro or opens the overlay.
	/// </summary>
	protected void OnResumeClicked(object sender, EventArgs e)
	{
		TryResume(isPaused || isRestarting);
	}
	/// <summary>
	/// Legacy scores are fetched online, and OnRetryTimeout continues from there. Otherwise frames
	/// are decompressed if missing; with frames, spectating stops and the score is handed to
	/// InputState in replay mode before switching to Play. With none, a red notification shows for
	/// 5 seconds.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void BeginPlayback()
	{
		if (currentScore.IsFromLegacy)
		{
			RequestOnlineReplay(new ChangedHandler(OnRetryTimeout));
			return;
		}
		if (currentScore.ReplayFrames == null || currentScore.ReplayFrames.Count == 0)
		{
			currentScore.DecompressReplay();
		}
		if (currentScore.ReplayFrames != null && currentScore.ReplayFrames.Count > 0)
		{
			AudioEngine.PlaySample(AudioEngine.SampleClick);
			SpectatorManager.StopSpectating(false);
			InputState.ReplayMode = true;
			InputState.ReplayScore = currentScore;
			GameHost.ChangeMode(GameMode.Play);
			return;
		}
		NotificationManager.ShowNotification(Module1.rx<string>(1265699147), Color.Red, 5000);
	}
	/// <summary>
	/// Shows a 10-second message, dims the HUD to half opacity and sets retryPending, then submits
	/// the score and waits for Submitted through the given handler. QuitToMenu detaches both
	/// possible handlers if the user leaves first.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RequestOnlineReplay(ChangedHandler handler)
	{
		NotificationManager.ShowMessage(Module1.sa<string>(-2112198054), 10000);
		hudContainer.TargetOpacity = 0.5f;
		retryPending = true;
		currentScore.SubmitScore();
		currentScore.Submitted += handler;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void OnRetryTimeout(object sender)
	{
		currentScore.Submitted -= OnRetryTimeout;
		retryPending = false;
		if (currentScore.ReplayFrames != null && currentScore.ReplayFrames.Count > 0)
		{
			NotificationManager.QueueClearMessage();
			SpectatorManager.StopSpectating(false);
			AudioEngine.PlaySample(AudioEngine.SampleClick);
			InputState.ReplayMode = true;
			InputState.ReplayScore = currentScore;
			GameHost.ChangeMode(GameMode.Play);
			return;
		}
		NotificationManager.ShowMessage(Module1.rz<string>(-1105740139), 2000);
		hudContainer.TargetOpacity = 0f;
		continueButton.FadeOut(100);
		continueButton.hasAnimations = false;
	}
	/// <summary>
	/// An exit request is ignored while an online request is pending, while any button reports
	/// IsFinished, or while a preview is still loading; otherwise it goes through TryResume.
	/// </summary>
	protected virtual void OnExitRequested(object sender, EventArgs e)
	{
		if (retryPending || (retryButton != null && retryButton.IsFinished) || continueButton.IsFinished || resumeSprite.IsFinished || GameHost.CurrentPreviewState != LoadingState.Idle)
		{
			return;
		}
		TryResume(false);
	}
	/// <summary>
	/// Within 5000 ms of animationStart and before any skip, moves animationStart 7000 ms back and
	/// rewrites every non-looping transformation to end 100 ms before that point, so all sprites
	/// jump to their final state. It returns false, so the caller does not act on that press. Later
	/// calls open the overlay if needed, quit when asked, and return true.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected bool TryResume(bool quit)
	{
		if (GameHost.Time - animationStart < 5000 && !introSkipped)
		{
			introSkipped = true;
			// Example: at Time 10000 with animationStart 9300, the new start is 3000 and
			// transformations run 2800 to 2900. The next Update sees elapsed 7000, reveals all
			// digits and, since that is past 4400, opens the overlay.
			animationStart = GameHost.Time - 7000;
			// The sprite list is locked while its transformations are rewritten so it is not
			// changed during the loop.
			lock (hudContainer.Sprites)
			{
				foreach (AnimatedSprite2 current in hudContainer.Sprites)
				{
					if (!current.isLooping)
					{
						foreach (Transformation transformation in current.transformations)
						{
							transformation.StartTime = animationStart - 200;
							transformation.EndTime = animationStart - 100;
						}
					}
				}
				// Sprites tagged with this screen's owner key in the global overlay manager are
				// fast-forwarded the same way.
				foreach (AnimatedSprite2 owned in GameHost.OverlaySpriteManager.FindSpritesByOwner(Module1.rz<string>(1284823186)))
				{
					foreach (Transformation transformation in owned.transformations)
					{
						transformation.StartTime = animationStart - 200;
						transformation.EndTime = animationStart - 100;
					}
				}
			}
			GameHost.OverlaySpriteManager.RemoveSprite(fadeOverlay);
			return false;
		}
		if (!isRestarting && !pauseOverlayVisible && !isPaused)
		{
			ShowPauseOverlay();
		}
		if (quit)
		{
			QuitToMenu();
		}
		return true;
	}
	/// <summary>
	/// Switches to song select, detaches any pending Submitted handlers so they cannot fire on a
	/// screen that is gone, drops the replay data and clears GameplayComponent.ActiveMods.
	/// </summary>
	protected virtual void QuitToMenu()
	{
		AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
		GameHost.ChangeMode(GameMode.SelectPlay);
		if (retryPending)
		{
			currentScore.Submitted -= OnRetryTimeout;
			currentScore.Submitted -= OnExportSubmitted;
		}
		currentScore.ClearReplayData();
		GameplayComponent.ActiveMods = null;
	}
	/// <summary>
	/// Only closes the results screen; pauseOverlayVisible is cleared by the Dismissed handler
	/// attached in ShowPauseOverlay.
	/// </summary>
	protected virtual void HidePauseOverlay()
	{
		if (resultsScreen != null)
		{
			resultsScreen.Close();
		}
	}
	/// <summary>
	/// Without a results screen there is nothing to show, so the state moves straight to paused.
	/// Otherwise the dialog opens and the flags change once it is dismissed.
	/// </summary>
	protected virtual void ShowPauseOverlay()
	{
		if (resultsScreen == null)
		{
			isPaused = true;
			return;
		}
		resultsScreen.Dismissed += delegate(object sender, EventArgs e)
		{
			pauseOverlayVisible = false;
			isPaused = true;
		};
		GameHost.ShowDialog(resultsScreen);
		pauseOverlayVisible = true;
	}
}
