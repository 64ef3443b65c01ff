/*
 * Shows a results-style HUD for a score taken from GameplayComponent.ActiveMods: a pinned
 * scoreboard, a black header bar with title, beatmap and score text, a pulsing resume sprite, and
 * one animated icon per enabled mod. CreateHud and AddModIcons both add their sprites to
 * hudContainer. Exiting calls TryResume(false), pausing only sets flags, and quitting returns to
 * match setup.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using osu_common;

internal class ModSelectScreen2 : GameplayScreen
{
	internal ModSelectScreen2(Microsoft.Xna.Framework.Game game)
		: base(game)
	{
	}

	public override void Draw()
	{
		// The base screen draws first, so GameContext is drawn over it.
		base.Draw();
		GameplayComponent.GameContext.Draw();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void AddModIcons()
	{
		// Each enabled mod's icon starts 500 ms after the previous one, sits 1E-05 deeper and 20
		// px further left; the third enabled mod gets delay 1000, depth 0.92002 and x 320.
		int delay = 0;
		float depth = 0f;
		int positionX = 360;
		foreach (Mods mod in Enum.GetValues(typeof(Mods)))
		{
			if (!ModFlags.ContainsFlag(currentScore.EnabledMods, mod))
			{
				continue;
			}
			// The icon shrinks from double size while fading in over 400 ms, so each animation
			// ends 100 ms before the next icon's begins.
			Transformation scale = new Transformation(TransformationType.Scale, 2f, 1f, GameHost.Time + delay, GameHost.Time + delay + 400);
			Transformation fade = new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + delay, GameHost.Time + delay + 400);
			scale.Easing = FadeDirection.In;
			fade.Easing = FadeDirection.In;
			// The texture name is a fixed prefix plus the lowercased mod name, and
			// TransparentWhite keeps the icon invisible until its fade starts.
			AnimatedSprite2 icon = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1331308107) + mod.ToString().ToLower(), true, false, true, (SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)positionX, 440f), 0.92f + depth, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
			icon.transformations.Add(scale);
			icon.transformations.Add(fade);
			hudContainer.AddSprite(icon);
			delay += 500;
			depth += 1E-05f;
			positionX -= 20;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void CreateHud()
	{
		GameplayComponent.GameContext.Origin = new Vector2(515f, 120f);
		GameplayComponent.GameContext.Scoreboard.AlwaysVisible = true;
		// Each entry's Tag points back to the entry, its rank text is cleared, and its background
		// loops a colour shift towards YellowGreen.
		foreach (ScoreEntry item in GameplayComponent.GameContext.Items)
		{
			item.Background.Texture = SkinManager.LoadTexture(Module1.rz<string>(-1566565042), true, false, true, (SkinSource)7);
			item.Background.Origin2 = new Vector2(26f, 20f);
			item.Background.Tag = item;
			item.RankText.Text = string.Empty;
			item.Background.LoopTransformation = new Transformation(item.Background.Colour, Microsoft.Xna.Framework.Graphics.Color.YellowGreen, 0, 100);
		}
		GameplayComponent.GameContext.Scoreboard.SetTitle(Module1.sa<string>(-1688360571));
		GameplayComponent.GameContext.Scoreboard.Visible = true;
		GameplayComponent.GameContext.Scoreboard.Alpha = 1f;
		// The score is flagged complete before it is handed to LoadScore.
		currentScore.IsComplete = true;
		LoadScore(currentScore);
		animationStart = GameHost.Time + 300;
		// A 1x1 white pixel scaled to 1024x83 and tinted black forms the header bar; the texts use
		// depth 0.79, above the bar's 0.7.
		AnimatedSprite2 background = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 0f), 0.7f, true, Microsoft.Xna.Framework.Graphics.Color.Black);
		background.Scale = new Vector2(1024f, 83f);
		background.isCulledOnScreen = true;
		hudContainer.AddSprite(background);
		TextSprite text = new TextSprite(Module1.rw<string>(-276786803), 22f, new Vector2(0f, 0f), Vector2.Zero, 0.79f, true, Microsoft.Xna.Framework.Graphics.Color.White, false);
		hudContainer.AddSprite(text);
		text = new TextSprite(Module1.ry<string>(310970874) + BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle, 16f, new Vector2(1f, 20f), Vector2.Zero, 0.79f, true, Microsoft.Xna.Framework.Graphics.Color.White, false);
		hudContainer.AddSprite(text);
		text = new TextSprite(Module1.rw<string>(1640240343) + currentScore.TotalScore.ToString(Module1.rw<string>(2123165886), GameHost.Culture), 16f, new Vector2(1f, 34f), Vector2.Zero, 0.79f, true, Microsoft.Xna.Framework.Graphics.Color.White, false);
		hudContainer.AddSprite(text);
		// Alpha 178 of 255 gives the resume sprite partial opacity, and its loop pulses the fade
		// between 0.7 and 1.
		resumeSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1707141051), true, false, true, (SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(520f, 430f), 0.94f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)178));
		resumeSprite.Completed += OnResumeClicked;
		resumeSprite.hasAnimations = true;
		resumeSprite.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1f, 0, 200);
		hudContainer.AddSprite(resumeSprite);
	}

	protected override void ResolveCurrentScore()
	{
		currentScore = GameplayComponent.ActiveMods;
	}

	protected override void OnExitRequested(object sender, EventArgs e)
	{
		// An exit request goes to TryResume(false) instead of leaving the screen.
		TryResume(false);
	}

	protected override void QuitToMenu()
	{
		AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
		GameHost.ChangeMode(GameMode.MatchSetup);
	}

	protected override void HidePauseOverlay()
	{
	}

	protected override void Dispose(bool disposing)
	{
		// The room cleanup runs before base disposal.
		MultiplayerRoom2.Cleanup();
		base.Dispose(disposing);
	}

	protected override void ShowPauseOverlay()
	{
		// Pausing marks the screen paused but leaves the pause overlay flag false.
		pauseOverlayVisible = false;
		isPaused = true;
	}
}
