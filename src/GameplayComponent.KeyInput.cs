/*
 * Handles keyboard input during gameplay and on the after-game menu, and drives the intro skip and
 * the end-of-map step. HandleKeyPress sends each key down one path in a fixed order: skip, then
 * pause or escape, then the scoreboard toggle, then menu navigation, then offset or scroll-speed
 * changes. Menu navigation goes through MoveSelection, which keeps SelectionIndex and the arrow
 * sprites in FloatingSprites in step with the entries in ActiveEffects. ExitRequested,
 * IsAudioReset and InputState.ReplayMode are read across several methods and decide which branch
 * each one takes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;
using Bindings = osu.Input.Bindings;

internal partial class GameplayComponent : DrawableGameComponent
{
	/// <summary>
	/// Returns true only outside MultiplayerRoom2, when the current time is before the lead-in
	/// threshold and ActiveCount exceeds 6000. For example, AudioLeadIn 2000 gives leadIn -2000, or
	/// -2050 in replay mode; at time -2100 with ActiveCount 7000 the result is true. A lead-in of
	/// 10000 or more uses a threshold of 0.
	/// </summary>
	protected Boolean ShouldAutoExit
		{
			get
			{
				int leadIn = BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn < 10000 ? -BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn : 0;
				if (!(this is MultiplayerRoom2))
				{
					if (Clock<int>.Read(AudioEngine.CurrentTime) < leadIn - (InputState.ReplayMode ? 50 : 0))
					{
						return (this.ActiveCount > 6000);
					}
				}
				return false;
			}
		}

	/// <summary>
	/// The player name comes from the spectated user when a replay is streaming, from the replay
	/// score in replay mode, and from the config otherwise. The one score object is stored in both
	/// ActiveMods and PendingScore. Its IsEnabled flag stays on only if the factory set it and
	/// AllowScoreSubmission holds, and it is forced off in replay or test mode. HasStarted is set
	/// last.
	/// </summary>
	private void SetupScore()
		{
			string text = InputState.ReplayMode ? (InputState.ReplayStreaming ? SpectatorManager.SpectatedUser.Username : InputState.ReplayScore.PlayerName) : ConfigManager.Username;
			ActiveMods = ScoreFactory.CreateForModeFull(PlayMode, text, BeatmapLibrary.SelectedBeatmapEntry.Hash);
			PendingScore = ActiveMods;
			ActiveMods.IsEnabled = ActiveMods.IsEnabled && (AllowScoreSubmission);
			ActiveMods.EnabledMods = InputState.ReplayMode ? InputState.ReplayScore.EnabledMods : ModFlags.ActiveMods;
			if (InputState.ReplayMode || GameHost.IsTestMode)
			{
				ActiveMods.IsEnabled = false;
			}
			ActiveMods.HpGraph = new List<Vector2>();
			Health.SyncScore();
			if (Beatmap != null)
			{
				Beatmap.cuo = 0;
				Beatmap.cup = 0;
			}
			epa();
			HasStarted = true;
		}

	/// <summary>
	/// Returns an empty string while ComboCounter is null. Otherwise it joins several parts in
	/// order: a numeric sum of score, target count, playback rate, a test-mode term and the mod
	/// flags; a fixed string; a rating term; a root term; and a string that depends on replay mode.
	/// For TargetCount 12 and rating 3.5, the rating term is (int)(3.5*4*2)=28 and the root term is
	/// (int)sqrt(20736 % 89 = 88) = 9.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private String BuildScoreSignature()
		{
			if (Health.ComboCounter == null)
			{
				return "";
			}
			return (ActiveMods.TotalScore * 2 + Health.ComboCounter.TargetCount + AudioEngine.PlaybackRate * 5 + (GameHost.IsTestMode ? 2 : 3) + (int)ActiveMods.EnabledMods).ToString() + Module1.rw<string>(-536886326) + ((int)(BeatmapLibrary.SelectedBeatmapEntry.SkillRating * 4.0d * (Health.ComboCounter.TargetCount % 11 + 1))).ToString() + ((int)Math.Sqrt(Math.Pow((double)Health.ComboCounter.TargetCount, 4.0d) % 89.0d)).ToString() + ((InputState.ReplayMode && !GameHost.IsTestMode) ? Module1.sa<string>(-1356569105) : Module1.sa<string>(-183801491));
		}

	/// <summary>
	/// Input is ignored unless the preview state is Idle. Each branch before the menu block
	/// returns, so a key only ever reaches the later checks if no earlier branch matched it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void HandleKeyPress(Object sender, Keys key)
		{
			if (GameHost.CurrentPreviewState != LoadingState.Idle)
			{
				return;
			}
			Bindings bindings = KeyBindings.GetBindingForKey(key);
			if (key == KeyBindings.GetKey(Bindings.Skip))
			{
				OnIntroAnimationCompleted(null, null);
				return;
			}
			// While health is draining, pause completes the map. Otherwise, outside multiplayer,
			// in replay or after an exit request, it leaves to the editor in test mode or stops
			// spectating in a replay. It then changes mode if the audio was reset, or else sets
			// PulseStartTime to 300. In every other case it toggles pause.
			if (bindings == Bindings.Pause || key == Keys.Escape)
			{
				if (IsHealthDraining)
				{
					CompleteMap();
				}
				else if (!(this is MultiplayerRoom2) && (InputState.ReplayMode || ExitRequested))
				{
					if (GameHost.IsTestMode)
					{
						InputState.ReplayMode = false;
						GameHost.ChangeMode(GameMode.Edit);
					}
					else
					{
						if (InputState.ReplayMode)
						{
							SpectatorManager.StopSpectating(true);
							CurrentState = GamePhase.ExitingSpectator;
						}
					}
					if (IsAudioReset)
					{
						if (GameHost.IsTestMode)
						{
							GameHost.ChangeMode(GameMode.Edit);
						}
						else
						{
							GameHost.ChangeMode(GameMode.SelectPlay);
						}
					}
					else
					{
						PulseStartTime = 300;
					}
				}
				else
				{
					TogglePause();
				}
				return;
			}
			// The new Reversed value is written to the config only outside replay mode, so
			// watching a replay does not overwrite the stored setting. The label is shown only
			// when StoryboardController.WasPlaying is set.
			if (bindings == Bindings.ToggleScoreboard)
			{
				if (GameContext != null)
				{
					GameContext.Reversed = !GameContext.Reversed;
					if (StoryboardController.WasPlaying)
					{
						if (!GameContext.Reversed)
						{
							GameContext.ShowLabel(Module1.rz<string>(1079628472));
						}
						else
						{
							GameContext.ShowLabel(Module1.rx<string>(584778574));
						}
					}
					if (!InputState.ReplayMode)
					{
						ConfigManager.hcl = GameContext.Reversed;
					}
				}
				return;
			}
			if (IsAudioReset && !InputState.ReplayMode)
			{
				// F1 on the after-game menu restarts Play with the current score record placed
				// into InputState.ReplayScore and the flags set.
				if (ExitRequested && key == Keys.F1 && ActiveMods != null)
				{
					InputState.ReplayScore = ActiveMods;
					InputState.ReplayMode = true;
					InputState.bic = true;
					GameHost.ChangeMode(GameMode.Play, true);
					return;
				}
				else
				{
					// Each play mode maps confirm, down and up to MoveSelection with 0, 1 and -1,
					// adding its own bindings to the arrow keys. Mania confirms with Enter or Skip
					// only, not Space. This block does not return, so the offset keys below are
					// still checked afterwards.
					switch (PlayMode2)
					{
					case PlayModes.CatchTheBeat:
						if (bindings == Bindings.Skip || key == Keys.Enter || key == Keys.Space || bindings == Bindings.FruitsDash)
						{
							MoveSelection(0);
						}
						else if (key == Keys.Down || bindings == Bindings.FruitsRight)
						{
							MoveSelection(1);
						}
						else if (key == Keys.Up || bindings == Bindings.FruitsLeft)
						{
							MoveSelection(-1);
						}
						break;
					case PlayModes.Osu:
						if (bindings == Bindings.Skip || key == Keys.Enter || key == Keys.Space)
						{
							MoveSelection(0);
						}
						else if (key == Keys.Down)
						{
							MoveSelection(1);
						}
						else if (key == Keys.Up)
						{
							MoveSelection(-1);
						}
						break;
					case PlayModes.Taiko:
						if (bindings == Bindings.Skip || key == Keys.Enter || key == Keys.Space || bindings == Bindings.TaikoInnerLeft || bindings == Bindings.TaikoInnerRight)
						{
							MoveSelection(0);
						}
						else if (key == Keys.Down || bindings == Bindings.TaikoOuterRight)
						{
							MoveSelection(1);
						}
						else if (key == Keys.Up || bindings == Bindings.TaikoOuterLeft)
						{
							MoveSelection(-1);
						}
						break;
					case PlayModes.OsuMania:
						if (bindings == Bindings.Skip || key == Keys.Enter)
						{
							MoveSelection(0);
						}
						else if (key == Keys.Down)
						{
							MoveSelection(1);
						}
						else if (key == Keys.Up)
						{
							MoveSelection(-1);
						}
						break;
					}
				}
			}
			// In mania, Ctrl changes the scroll speed by one step. In every other case the offset
			// moves by 5, or by 1 with Alt held.
			if (bindings == Bindings.IncreaseAudioOffset)
			{
				if (KeyboardHandler.ControlPressed && PlayMode2 == PlayModes.OsuMania)
				{
					AdjustPlaybackRate(1);
				}
				else
				{
					AdjustAudioOffset(((!KeyboardHandler.AltPressed) ? 5 : 1));
				}
			}
			else if (bindings == Bindings.DecreaseAudioOffset)
			{
				if (KeyboardHandler.ControlPressed && PlayMode2 == PlayModes.OsuMania)
				{
					AdjustPlaybackRate(-1);
				}
				else
				{
					AdjustAudioOffset(((!KeyboardHandler.AltPressed) ? (-5) : (-1)));
				}
			}
			else
			{
				// Triggers the replay badge's completion only when all of these hold: the F key,
				// replay mode, the override key allowed, not test mode, and an existing badge.
				if (key == Keys.F && InputState.ReplayMode && InputState.AllowSpeedOverrideKey && !GameHost.IsTestMode && OverlayHost.replayModeBadge != null)
				{
					OverlayHost.replayModeBadge.TriggerCompleted();
				}
			}
		}

	/// <summary>
	/// Changes ColumnLayout.ScrollSpeed, not the audio rate, then rebuilds bar lines at the current
	/// time. The cast expects Beatmap to be a ManiaPlayfield, which holds because the only callers
	/// check for mania first.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AdjustPlaybackRate(Int32 amount)
		{
			ColumnLayout.ScrollSpeed += amount;
			NotificationManager.ShowMessage(Module1.sa<string>(1843209) + ColumnLayout.ScrollSpeed.ToString(), 1000);
			((ManiaPlayfield)(object)this.Beatmap).RebuildBarLines(Clock<int>.Read(AudioEngine.CurrentTime), true);
		}

	/// <summary>
	/// Refused with a message after an audio reset or while failing. Changes are rate-limited to
	/// one per 150 units of GameHost.Time, and presses inside that window are dropped rather than
	/// queued. For example, with the last change at 1000, a press at 1100 is ignored and one at
	/// 1150 applies.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AdjustAudioOffset(Int32 amount)
		{
			if (IsAudioReset || IsFailing2)
			{
				NotificationManager.ShowMessage(Module1.rw<string>(-532835381), 1000);
				return;
			}
			if ((GameHost.Time - lastOffsetChangeTime) >= 150)
			{
				lastOffsetChangeTime = GameHost.Time;
				BeatmapLibrary.SelectedBeatmapEntry.LocalOffset += amount;
				NotificationManager.ShowMessage(Module1.rw<string>(433015705) + BeatmapLibrary.SelectedBeatmapEntry.LocalOffset.ToString() + Module1.rw<string>(-39285757), 1000);
			}
		}

	/// <summary>
	/// Direction 0 activates the current entry: 0 continues, 1 and 2 call their handlers, and any
	/// other index, including -1 when nothing is selected, toggles pause. A nonzero direction with
	/// no selection yet picks the first entry and creates the two arrow sprites.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void MoveSelection(Int32 direction)
		{
			if (direction == 0)
			{
				switch (SelectionIndex)
				{
				default:
					TogglePause();
					break;
				case 0:
					OnContinueClicked(null, null);
					break;
				case 1:
					eoe(null, null);
					break;
				case 2:
					eod(null, null);
					break;
				}
				return;
			}
			if (SelectionIndex < 0)
			{
				// Moving up selects entry 2 first. Moving down selects entry 1 after an exit
				// request, otherwise entry 0.
				SelectionIndex = ((direction != -1) ? (ExitRequested ? 1 : 0) : 2);
				SkinTexture texture = SkinManager.LoadTexture(Module1.ry<string>(-1312231370), true, false, true, SkinSource.Osu | SkinSource.Skin);
				// The left arrow sits at x -170, level with the entry ActiveEffects[SelectionIndex
				// + 2]. It slides in over 300, then loops 45 pixels outward and back, with each
				// leg lasting 300.
				AnimatedSprite2 sprite = new AnimatedSprite2(texture, FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, new Vector2(-170f, ActiveEffects[SelectionIndex + 2].Position.Y), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
				sprite.scaleValue = 0.8f;
				sprite.FadeInFromZero(300);
				sprite.transformations.Add(new Transformation(TransformationType.MovementX, sprite.Position.X - 170f, sprite.Position.X, GameHost.Time, GameHost.Time + 300, FadeDirection.Out));
				sprite.isLooping = true;
				Transformation transform = new Transformation(TransformationType.MovementX, sprite.Position.X, sprite.Position.X - 45f, GameHost.Time + 300, GameHost.Time + 600, FadeDirection.In);
				transform.Loop = true;
				transform.LoopDelay = 300;
				transform.TagNumeric = 1001;
				sprite.transformations.Add(transform);
				transform = new Transformation(TransformationType.MovementX, sprite.Position.X - 45f, sprite.Position.X, GameHost.Time + 600, GameHost.Time + 900, FadeDirection.Out);
				transform.Loop = true;
				transform.LoopDelay = 300;
				transform.TagNumeric = 1002;
				sprite.transformations.Add(transform);
				ComboLayer2.AddSprite(sprite);
				FloatingSprites.Add(sprite);
				// The right arrow mirrors the left one: it is flipped horizontally, sits at x +170
				// and bounces outward to the right.
				sprite = new AnimatedSprite2(texture, FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, new Vector2(170f, ActiveEffects[SelectionIndex + 2].Position.Y), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
				sprite.FlipEffects = SpriteEffects.FlipHorizontally;
				sprite.scaleValue = 0.8f;
				sprite.FadeInFromZero(300);
				sprite.transformations.Add(new Transformation(TransformationType.MovementX, sprite.Position.X + 170f, sprite.Position.X, GameHost.Time, GameHost.Time + 300, FadeDirection.Out));
				sprite.isLooping = true;
				transform = new Transformation(TransformationType.MovementX, sprite.Position.X, sprite.Position.X + 45f, GameHost.Time + 300, GameHost.Time + 600, FadeDirection.In);
				transform.Loop = true;
				transform.LoopDelay = 300;
				transform.TagNumeric = 2001;
				sprite.transformations.Add(transform);
				transform = new Transformation(TransformationType.MovementX, sprite.Position.X + 45f, sprite.Position.X, GameHost.Time + 600, GameHost.Time + 900, FadeDirection.Out);
				transform.Loop = true;
				transform.LoopDelay = 300;
				transform.TagNumeric = 2002;
				sprite.transformations.Add(transform);
				ComboLayer2.AddSprite(sprite);
				FloatingSprites.Add(sprite);
			}
			else
			{
				AudioEngine.PlaySample(AudioEngine.SampleClick);
				// After an exit request the index cycles over 1 and 2 only; for example, 1 with +1
				// gives (3%2)+1=2, and 2 with +1 gives 1. Otherwise it wraps over 0 to 2; for
				// example, 0 with -1 gives (2%3)=2.
				SelectionIndex = (ExitRequested ? (((SelectionIndex + direction + 1) % 2) + 1) : ((SelectionIndex + direction + 3) % 3));
				FloatingSprites.ForEach(delegate(AnimatedSprite2 floating)
				{
					// Each arrow drops the transformations matched by the cached predicate, then
					// gets a 100-long vertical move to the new entry's Y.
					floating.transformations.RemoveAll(GameplayComponent.DelegateCache.epi ?? (GameplayComponent.DelegateCache.epi = new Predicate<Transformation>(GameplayComponent.DelegateCache.epg.epw)));
					floating.transformations.Add(new Transformation(TransformationType.MovementY, floating.Position.Y, ActiveEffects[SelectionIndex + 2].Position.Y, GameHost.Time, GameHost.Time + 100, FadeDirection.In));
				});
			}
		}

	/// <summary>
	/// Does nothing under DoubleTime. Each call flips InputState.bhz and sets the rate to double
	/// the normal one or back: 100 to 200, or 75 to 150 under HalfTime.
	/// </summary>
	internal void ToggleSpeedOverride()
		{
			if (ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.DoubleTime))
			{
				return;
			}
			InputState.bhz = !InputState.bhz;
			if (InputState.bhz)
			{
				AudioEngine.PlaybackRate = ((!ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.HalfTime)) ? 200 : 150);
			}
			else
			{
				AudioEngine.PlaybackRate = ((!ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.HalfTime)) ? 100 : 75);
			}
		}

	/// <summary>
	/// Returns false unless the game is in Play mode, not audio-reset, not failing, and isCompleted
	/// is set. Every later path returns true, even when neither branch acts.
	/// </summary>
	internal virtual Boolean UpdatePlayState()
		{
			if (GameHost.CurrentMode != GameMode.Play)
			{
				return false;
			}
			if (IsAudioReset)
			{
				return false;
			}
			if (IsFailing2)
			{
				return false;
			}
			if (!isCompleted)
			{
				return false;
			}
			if (Clock<int>.Read(AudioEngine.CurrentTime) < this.ActiveCount)
			{
				// Before ActiveCount, the skip runs only once, and only during the Intro phase.
				if (IsIntroPlayed)
				{
					return false;
				}
				if ((CurrentState != GamePhase.Intro))
				{
					return false;
				}
				GameHost.Usage = 80.0d;
				GameHost.CurrentPreviewState = LoadingState.FadeIn;
				AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
				FinishFadeOutSprites();
				// When ShouldAutoExit holds, the phase stays Intro, IsIntroPlayed stays false, the
				// seek goes to 0 and no health is added.
				bool skip = this.ShouldAutoExit;
				if (!skip)
				{
					IsIntroPlayed = true;
					Audio.hasAnimations = false;
					CurrentState = GamePhase.Playing;
				}
				// Random.Next excludes its upper bound, so the seek lands between ActiveCount-80
				// and ActiveCount+89.
				Int32 nextTime = !(skip) ? (ActiveCount + GameHost.Random.Next(-80, 90)) : 0;
				if (IsLoading)
				{
					AudioEngine.Stop();
				}
				AudioEngine.ResetBeatState();
				if (IsLoading)
				{
					IsLoading = false;
					AudioEngine.Play();
				}
				AudioEngine.SeekTo(nextTime);
				PendingKey = Clock<System.Int32>.From(-1);
				SpectatorManager.SendReplayBundle(ReplayAction.Skip);
				if (!skip)
				{
					this.Health.IncreaseHealth();
				}
				--FrameCountdown;
			}
			else if (end && !this.exitStarted)
			{
				this.exitStarted = true;
				AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
				CompleteMap();
				CurrentState = GamePhase.Exiting;
			}
			return true;
		}
}
