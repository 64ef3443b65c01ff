/*
 * Sets up and tears down a play session's timing, on-screen extras and event wiring. Session setup
 * resets or adopts the replay and spectator state. Intro setup decides whether play opens in an
 * intro phase with a skip animation and seeds the replay with two idle frames. Break setup creates
 * blinking sprites and queues times for later breaks. Intro text is parsed from the selected
 * beatmap entry into timed, sliding text sprites. Event handlers are attached and detached in
 * matching pairs, and some of them flip shared flags such as IsCursorHidden and IsHudVisible.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using osu;
using osu.Database;
using osu.GameModes.Play;
using osu.GameModes.Play.Components;
using osu.GameModes.Play.Rulesets;
using osu.GameModes.Play.Rulesets.Mania;
using osu.GameModes.Play.Rulesets.Osu;
using osu.GameplayElements;
using osu.GameplayElements.Beatmaps;
using osu.GameplayElements.Events;
using osu.Graphics;
using osu.Graphics.Primitives;
using osu.Graphics.Renderers;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using OsuP2P;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal partial class GameplayComponent : DrawableGameComponent
{
    private void MarkPassedObjects()
	{
		// The && binds tighter than ||, so a replay with a start time above zero takes this path
		// even when not resuming.
		if (GameHost.IsResuming && GameHost.ResumeTime > Beatmap.HitObjects[0].StartTime || InputState.ReplayStartTime > 0)
		{
			AudioEngine.Offset = BeatmapLibrary.SelectedBeatmapEntry.LocalOffset;
			// Every object that ended at or before the current audio time counts as already done,
			// and its ComboValue goes into the combo counter so the combo matches the point play
			// starts from.
			for (int i2 = 0; i2 < Beatmap.HitObjectCount; i2++)
			{
				if (Beatmap.HitObjects[i2].EndTime <= Clock<int>.Read(AudioEngine.CurrentTime))
				{
					Beatmap.HitObjects[i2].isHitFinished = true;
					Health.ComboCounter.Add(Beatmap.HitObjects[i2].ComboValue);
				}
			}
			// Kiai state is read once here because the TimingPointChanged handler only reacts to
			// later changes.
			IsCursorHidden = AudioEngine.ActiveTimingPoint.KiaiMode;
		}
	}
    private void CreateResultScreen()
	{
		// A ProgressDisplay of zero means no overlay; while paused or on autopilot none is created
		// either.
		if (ConfigManager.ProgressDisplay != 0 && !IsPaused && !IsAutopilotEnabled)
		{
			HudOverlayMode hcw = ConfigManager.ProgressDisplay;
			if (hcw == HudOverlayMode.Pie)
			{
				ProgressOverlay = new PieProgressOverlay(ScoreLayer, Health.ProgressColour);
			}
			else
			{
				// Every nonzero mode other than Pie gets a bar overlay, which receives the mode
				// itself.
				ProgressOverlay = new BarProgressOverlay(ScoreLayer, ConfigManager.ProgressDisplay);
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void LoadStoryboardSprites()
	{
		pendingIndices = new Queue<int>();
		// Nothing is created, and pendingIndices stays empty, when the beatmap has no break
		// periods.
		if (Camera.BreakPeriods.Count > 0)
		{
			lastHitObject = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(371498584), true, false, true, SkinSource.All), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Audio, Vector2.Zero, 0.96f, true, Color.TransparentWhite, null);
			previousHitObject = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(509677403), true, false, true, SkinSource.All), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Audio, Vector2.Zero, 0.96f, true, Color.TransparentWhite, null);
			BackgroundLayer.AddSprite(lastHitObject);
			BackgroundLayer.AddSprite(previousHitObject);
			if (Health.ShowBreakArrows)
			{
				// The four arrows sit near the corners of the 640x480 field: (80,100), (80,380),
				// (560,100) and (560,380).
				AllHitObjects.Add(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-2024403985), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(80f, 100f), 1f, false, Color.TransparentWhite));
				AllHitObjects.Add(new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-24604576), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(80f, 380f), 1f, false, Color.TransparentWhite));
				AllHitObjects.Add(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1973517919), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(560f, 100f), 1f, false, Color.TransparentWhite));
				AllHitObjects.Add(new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-24604576), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(560f, 380f), 1f, false, Color.TransparentWhite));
				// Indexes 2 and 3 are the right-hand pair, mirrored to face the other way.
				AllHitObjects[2].FlipEffects = SpriteEffects.FlipHorizontally;
				AllHitObjects[3].FlipEffects = SpriteEffects.FlipHorizontally;
				ModIconLayer.AddSpriteList(AllHitObjects);
			}
			using (List<BreakPeriod>.Enumerator enumerator = Camera.BreakPeriods.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameplayComponent.FadeTransforms nb = new GameplayComponent.FadeTransforms();
					BreakPeriod current = enumerator.Current;
					// Seven blinks per break, i = 0, 200, …, 1200. Each fades in instantly, then
					// out 100 ms later. Example: a break ending at 50000 blinks on at 49000,
					// 49200, … 50200 and off at 49100, … 50300.
					for (int i = 0; i < 1300; i += 200)
					{
						nb.First = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, current.EndTime - 1000 + i, current.EndTime - 1000 + i);
						nb.Second = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, current.EndTime - 900 + i, current.EndTime - 900 + i);
						AllHitObjects.ForEach(new Action<AnimatedSprite2>(nb.AddPairTo));
					}
					// Only breaks that end after the current audio time and start after the first
					// hit object queue a value. Earlier breaks are already past or lie before play
					// begins.
					if (current.EndTime > Clock<int>.Read(AudioEngine.CurrentTime) && current.StartTime > Beatmap.HitObjects[0].StartTime)
					{
						pendingIndices.Enqueue(Beatmap.HitObjects[Beatmap.GetObjectIndex(current)].EndTime);
					}
				}
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
    private void BuildInfoText()
	{
		// When IsToggleLocked is set, neither the player-count text nor the intro text is shown.
		if (IsToggleLocked)
		{
			return;
		}
		if (PlayerCount > 1)
		{
			TextSprite sprite = new TextSprite(PlayerCount.ToString() + Module1.rw<string>(-1436699795), 14f, new Vector2(0f, 30f), 1f, false, Color.White);
			sprite.TextShadow = true;
			sprite.GetInitialOffset();
			// The count text slides in from x=-20 to its initial position and fades in between
			// 1000 and 1500 ms from now, then fades out between 3500 and 4500 ms.
			sprite.transformations.Add(new Transformation(new Vector2(-20f, 30f), sprite.InitialPosition, GameHost.Time + 1000, GameHost.Time + 1500, FadeDirection.In));
			sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, GameHost.Time + 1000, GameHost.Time + 1500));
			sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 3500, GameHost.Time + 4500));
			ScoreLayer.AddSprite(sprite);
		}
		if (GameHost.IsResuming || !Health.ShowIntroText)
		{
			return;
		}
		if (string.IsNullOrEmpty(BeatmapLibrary.SelectedBeatmapEntry.IntroText))
		{
			return;
		}
		// Each newline-separated line may start with a bracketed list of key:value pairs,
		// separated by commas, that overrides that line's size, shadow, colour, delay or timing.
		string[] array = BeatmapLibrary.SelectedBeatmapEntry.IntroText.Split(new char[]
		{
			'\n'
		});
		List<TextSprite> list = new List<TextSprite>();
		Vector2 zero = new Vector2(320f, 0f);
		// num is the running fade-in time and num2 the fade-out time, both in ms. num3 scales both
		// and stays 1.
		int num = 200;
		// Example: two plain lines give num2 = 3800 + 2*800 = 5400. Line one fades in 700–1200 and
		// out 5900–6400. Line two fades in 1400–1900 and out 6400–6900.
		int num2 = 3800 + array.Length * 800;
		float num3 = 1f;
		foreach (string text in array)
		{
			float num4 = 40f;
			bool flag = true;
			Color white = Color.White;
			int num5 = 500;
			string text2 = text;
			// An empty line adds no sprites and moves neither the times nor the vertical position.
			if (text != string.Empty)
			{
				if (text[0] == '[')
				{
					string text3 = text.Substring(1, text.IndexOf(']') - 1);
					string[] array3 = text3.Split(new char[]
					{
						','
					});
					for (int j = 0; j < array3.Length; j++)
					{
						string[] array4 = array3[j].Split(new char[]
						{
							':'
						});
						if (array4.Length == 2)
						{
							string text4 = array4[0];
							if (!(text4 == Module1.rz<string>(-120746504)))
							{
								if (!(text4 == Module1.rw<string>(-1904950312)))
								{
									if (!(text4 == Module1.ry<string>(179162779)))
									{
										if (!(text4 == Module1.ry<string>(-1917852446)))
										{
											if (!(text4 == Module1.rz<string>(-1164371601)))
											{
												if (text4 == Module1.rw<string>(-946436739))
												{
													// This key sets the fade-out time relative to the
													// current fade-in time rather than to the line
													// count.
													num2 = num + int.Parse(array4[1]);
												}
											}
											else
											{
												num = int.Parse(array4[1]);
												// Setting the start time also resets the fade-out
												// time from it, so a later key in the same list can
												// still override num2.
												num2 = num + 4000 + array.Length * 800;
											}
										}
										else
										{
											num5 = int.Parse(array4[1]);
										}
									}
									else
									{
										string[] array5 = array4[1].Split(new char[]
										{
											'.'
										});
										if (array5.Length == 3)
										{
											// The colour value is three dot-separated bytes,
											// red.green.blue. Any other count keeps white.
											white = new Color(byte.Parse(array5[0]), byte.Parse(array5[1]), byte.Parse(array5[2]));
										}
									}
								}
								else
								{
									flag = (array4[1] == Module1.rz<string>(-1888525020));
								}
							}
							else
							{
								float.TryParse(array4[1], out num4);
							}
						}
					}
					text2 = text.Substring(text.IndexOf(']') + 1);
				}
				// num5 (500 by default) delays both the fade-in and the fade-out of this line.
				num += num5;
				num2 += num5;
				TextSprite sprite = new TextSprite(text2, num4, zero, 0.87f, false, white);
				sprite.Origin = RestartTarget.Audio;
				sprite.AlignCentre = true;
				sprite.TextShadow = flag;
				sprite.Anchor = Anchor.Centre;
				sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, (int)((float)num * num3), (int)((float)(num + 500) * num3)));
				sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, (int)((float)num2 * num3), (int)((float)(num2 + 500) * num3)));
				Camera.OverlayLayer.AddSprite(sprite);
				list.Add(sprite);
				// The second sprite is a double-size copy at most 10% opaque, drawn with the same
				// timing. list therefore holds sprites in pairs: normal, then large.
				sprite = new TextSprite(text2, num4 * 2f, zero, 0.86f, false, white);
				sprite.Origin = RestartTarget.Audio;
				sprite.isCulled = true;
				sprite.AlignCentre = true;
				sprite.TextShadow = flag;
				sprite.Anchor = Anchor.Centre;
				sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0f, 0.1f, (int)((float)num * num3), (int)((float)(num + 500) * num3)));
				sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.1f, 0f, (int)((float)num2 * num3), (int)((float)(num2 + 500) * num3)));
				Camera.OverlayLayer.AddSprite(sprite);
				list.Add(sprite);
				num += 200;
				// The next line moves down 60 px per 40 px of font size, so zero.Y ends as the
				// block's total height.
				zero.Y += 60f * (num4 / 40f);
			}
		}
		for (int k = 0; k < list.Count; k++)
		{
			// flag2 alternates per text line (k/2 is the line number) and flag3 marks the large
			// copy.
			bool flag2 = k / 2 % 2 == 0;
			bool flag3 = k % 2 == 1;
			TextSprite lineSprite = list[k];
			float num6 = lineSprite.GetInitialOffset().X * 0.625f / 2f;
			// Shifting every sprite up by half the block height centres the block vertically
			// around y=150.
			lineSprite.Position.Y += 150f - zero.Y / 2f;
			if (flag2)
			{
				// On even lines the normal sprite drifts from 50 px left to 50 px right, and the
				// large copy moves by num6 each way. Both drift over the whole span from fade-in
				// start to fade-out end.
				lineSprite.transformations.Add(new Transformation(lineSprite.Position - new Vector2(flag3 ? num6 : 50f, 0f), lineSprite.Position - new Vector2(flag3 ? -num6 : -50f, 0f), lineSprite.transformations[0].StartTime, lineSprite.transformations[1].EndTime));
			}
			else
			{
				// On odd lines the drift runs right to left.
				lineSprite.transformations.Add(new Transformation(lineSprite.Position - new Vector2(flag3 ? -num6 : -50f, 0f), lineSprite.Position - new Vector2(flag3 ? num6 : 50f, 0f), lineSprite.transformations[0].StartTime, lineSprite.transformations[1].EndTime));
			}
		}
	}

	protected virtual void InitializeOverlayText()
	{
		Overlay = new TextSprite(string.Empty, 11f, new Vector2(0f, 80f), 1f, true, Color.White);
		Overlay.AlignCentre = true;
		// Overlay is always created, but it is only drawn outside replays with the setting on, or
		// while a replay is streaming.
		if (!InputState.ReplayMode && ConfigManager.ShowOverlayText || InputState.ReplayStreaming)
		{
			CursorLayer.AddSprite(Overlay);
		}
	}
    private void SubscribeEvents()
	{
		// Each handler here has a matching removal in UnsubscribeEvents. Beatmap must be non-null
		// at this point, unlike there.
		EventManager.WindowChanged += new EventHandler(OnWindowChanged);
		KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyEventHandler(HandleKeyPress);
		GameHost.LoadCompleted += new EventHandler(ShowModIcons);
		EventManager.BeatmapLoaded += new EventHandler(OnBeatmapLoaded);
		EventManager.SettingsChanged += new EventHandler(OnSettingsChanged);
		AudioEngine.TimingPointChanged += new RequestHandler(OnOffsetChanged);
		AudioEngine.PlaybackStarted += new VoidDelegate(MarkReady);
		Beatmap.HitObjectsChanged += new BeatmapData.HitObjectsChangedHandler(OnHitObjectsChanged);
	}
    private void MarkReady()
	{
		IsHudVisible = true;
	}
    private void UnsubscribeEvents()
	{
		// Removing a freshly built delegate works because delegate equality compares the target
		// and method.
		EventManager.WindowChanged -= new EventHandler(OnWindowChanged);
		KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyEventHandler(HandleKeyPress);
		EventManager.SettingsChanged -= new EventHandler(OnSettingsChanged);
		EventManager.BeatmapLoaded -= new EventHandler(OnBeatmapLoaded);
		GameHost.LoadCompleted -= new EventHandler(ShowModIcons);
		AudioEngine.TimingPointChanged -= new RequestHandler(OnOffsetChanged);
		AudioEngine.PlaybackStarted -= new VoidDelegate(MarkReady);
		if (Beatmap != null)
		{
			Beatmap.HitObjectsChanged -= new BeatmapData.HitObjectsChangedHandler(OnHitObjectsChanged);
		}
	}
    private void OnOffsetChanged(TimingPoint a)
	{
		// Only a change in kiai state updates the flag and notifies Health.
		if (IsCursorHidden != a.KiaiMode)
		{
			IsCursorHidden = a.KiaiMode;
			Health.OnIntroStart(IsCursorHidden);
		}
	}
    private void InitializeSession()
	{
		OverlayHost = new CommentOverlay(this);
		OverlayHost.Initialize();
		if (InputState.ReplayMode)
		{
			GameHost.IsResuming = false;
			InputState.IsSeeking = false;
			InputState.ReplayFrameIndex = 0;
			InputState.ResetReplay();
			if (!InputState.ReplayStreaming)
			{
				SpectatorManager.ResetSpectator();
			}
			if (InputState.ReplayStartTime > 0)
			{
				// A replay starting part-way in becomes the active score record, gets a fresh
				// cursor path and has its score set up again.
				ActiveMods = InputState.CurrentReplay;
				ActiveMods.CursorPath = new List<Vector2>();
				SetupScore();
			}
			// When the second frame's time is earlier than the first's, the first time moves to
			// the second frame and the first frame is set to 0.
			if (InputState.CurrentReplay.ReplayFrames.Count >= 2 && InputState.CurrentReplay.ReplayFrames[1].time < InputState.CurrentReplay.ReplayFrames[0].time)
			{
				InputState.CurrentReplay.ReplayFrames[1].time = InputState.CurrentReplay.ReplayFrames[0].time;
				InputState.CurrentReplay.ReplayFrames[0].time = 0;
				return;
			}
		}
		else
		{
			// Outside replays, the previous replay is discarded only for a fresh start. Resuming,
			// autopilot or pause keep it.
			if (!GameHost.IsResuming && !IsAutopilotEnabled && !IsPaused)
			{
				InputState.CurrentReplay = null;
			}
			SpectatorManager.ResetSpectator();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupIntroSequence()
	{
		Audio = new AnimatedSprite(SkinManager.LoadAnimation(Module1.sa<string>(-1212914056)), FieldType.StandardSnapRight, Anchor.BottomRight, RestartTarget.Game, new Vector2(0f, 480f), GameHost.ShowSkip ? 1f : 0f, true, new Color(255, 255, 255, 153));
		Audio.StartAnimation();
		Audio.Completed += new EventHandler(OnIntroAnimationCompleted);
		Audio.hasAnimations = true;
		Audio.LoopTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.6f, 1f, 0, 300);
		Audio.Opacity = 0f;
		// The intro phase is only considered in the first 6 seconds of audio; later starts go
		// straight to Playing.
		if (Clock<int>.Read(AudioEngine.CurrentTime) <= 6000)
		{
			if (Beatmap.HitObjects[0].StartTime + BeatmapLibrary.SelectedBeatmapEntry.LocalOffset <= 6000)
			{
				// A first object within 6 s (after local offset) leaves no time to skip, so the
				// skip sprite is never shown.
				ActiveCount = Beatmap.HitObjects[0].StartTime - 2000;
				CurrentState = GamePhase.Playing;
			}
			else
			{
				if (AudioEngine.HasTiming)
				{
					// Example: the first object at 20000 ms with a 500 ms beat gives ActiveCount =
					// 20000 − 4*500 = 18000.
					ActiveCount = (int)(Beatmap.HitObjects[0].StartTime - AudioEngine.BeatLength * 4d);
				}
				else
				{
					ActiveCount = Beatmap.HitObjects[0].StartTime - 2000;
				}
				Audio.FadeIn(400);
				Audio.isActive = true;
				CursorLayer.AddSprite(Audio);
				CurrentState = GamePhase.Intro;
			}
		}
		else
		{
			CurrentState = GamePhase.Playing;
		}
		// Live play and streamed replays get two idle frames at (256,-500) with no buttons, at
		// time 0 and just before ActiveCount.
		if (!InputState.ReplayMode || InputState.ReplayStreaming)
		{
			ActiveMods.ReplayFrames.Insert(0, new bReplayFrame(0, 256f, -500f, pButtonState.None));
			ActiveMods.ReplayFrames.Insert(1, new bReplayFrame(ActiveCount - 1, 256f, -500f, pButtonState.None));
			return;
		}
		// Local replays skip the inserted frames and only update play state when FrameCountdown is
		// positive.
		if (FrameCountdown > 0)
		{
			UpdatePlayState();
		}
	}
}
