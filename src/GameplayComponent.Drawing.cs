/*
 * Runs the per-frame gameplay presentation. It gates input while playing, fades the health
 * container, builds a text progress meter for the window title, spawns cursor flash sprites,
 * tracks a started flag, picks the screen shown after play, and draws the layers in a fixed order.
 * Draw marks a combo milestone as pending, and ApplyComboPulse consumes it and sets ShakeIntensity
 * to 1. UpdateCursorTrail then turns ShakeIntensity into a blur threshold and lowers it each
 * frame. BuildProgressBar stores LastMeterLevel, so a meter string is built only when its level
 * changes.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Bancho.Objects;

internal partial class GameplayComponent : DrawableGameComponent
{
	protected virtual void UpdateWhenPlaying()
	{
		// Input is handled only when not in replay mode, in the Playing phase, and when none of
		// the three static flags below are set.
		if (!InputState.ReplayMode && this.CurrentState == GamePhase.Playing)
		{
			if (!GameplayComponent.IsAudioReset && !StoryboardController.WasPlaying && !GameplayComponent.IsCursorHidden)
			{
				this.HandleInput();
			}
		}
	}

	public event ItemChangedHandler ScoreUpdated;

	protected virtual void UpdateHealthBar()
	{
		if (GameplayComponent.GameContext != null && this.ModeWatcher != null)
		{
			if (GameHost.IsActive2)
			{
				// Alpha moves 0.08 per call and only while the host is active, so a full fade
				// takes 13 calls: after 12 calls it is 0.04, and the 13th clamps it to 0.
				if (this.IsHealthDraining || GameplayComponent.ExitRequested || (!StoryboardController.WasPlaying && !GameplayComponent.GameContext.Reversed))
				{
					if (GameplayComponent.GameContext.container.Alpha > 0f)
					{
						GameplayComponent.GameContext.container.Alpha = Math.Max(0f, GameplayComponent.GameContext.container.Alpha - 0.08f);
					}
				}
				else if (GameplayComponent.GameContext.container.Alpha < 1f)
				{
					GameplayComponent.GameContext.container.Alpha = Math.Min(1f, GameplayComponent.GameContext.container.Alpha + 0.08f);
				}
			}
			// The watcher is re-synced only when its score differs from the current total score.
			if (this.ModeWatcher != null && this.ModeWatcher.Score != GameplayComponent.ActiveMods.TotalScore)
			{
				this.ModeWatcher.SetPlayer(GameplayComponent.ActiveMods);
				GameplayComponent.GameContext.UpdateFocus(false);
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshStatusText()
	{
		// BuildProgressBar returns null when the meter level is unchanged, so the window title is
		// rewritten only when the level changes.
		this.ComboDisplayText = this.BuildProgressBar();
		if (this.ComboDisplayText != null)
		{
			GameHost.SetWindowTitle(BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle + Module1.rw<string>(-1120193299) + this.ComboDisplayText);
		}
	}

	private void SpawnFlashEffect()
	{
		this.SpawnFlash(this.FlashColor);
	}

	private void SpawnFlash(Color color)
	{
		if (AudioEngine.SkipEffects)
		{
			return;
		}
		// Random.Next excludes its upper bound, so each flash lives 300 to 999 ms.
		int endTime = GameHost.Time + GameHost.Random.Next(300, 1000);
		AnimatedSprite2 sprite = new AnimatedSprite2(this.DifficultyInfo, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(InputState.CursorSprite.Position.X, InputState.CursorSprite.Position.Y) / GameHost.WindowRatio, 0.05f, false, color);
		// The scale grows from 1 to a random target below 1.1 with reduced effects, or below 2
		// without them.
		Transformation scale = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1f, (float)(GameHost.Random.NextDouble() * (ConfigManager.ReducedEffects ? 1.1 : 2d)), GameHost.Time, endTime);
		Transformation fade = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, InputState.CursorSprite.Opacity, 0f, GameHost.Time, endTime);
		// Rotation starts and ends at independent random angles in [-2, 2).
		Transformation rotation = new Transformation(osu.Graphics.Sprites.TransformationType.Rotation, (float)(GameHost.Random.NextDouble() * 4d - 2d), (float)(GameHost.Random.NextDouble() * 4d - 2d), GameHost.Time, endTime);
		sprite.Scale = this.ParticleVelocity * 4f;
		// In these states the sprite's Scale is replaced with a random vector, except in alternate
		// mode or while spinning. Otherwise the pressed buttons add an offset: negative x for left
		// only, positive x for right only, and a wide spread when both are pressed.
		if ((GameplayComponent.IsPaused || GameplayComponent.IsAutopilotEnabled || GameplayComponent.IsCursorHidden) && !StoryboardController.WasPlaying)
		{
			if (!GameplayComponent.IsAlternateMode && !GameplayComponent.IsSpinning)
			{
				sprite.Scale = new Vector2((float)GameHost.Random.Next(-500, 500), (float)GameHost.Random.Next(-500, 500));
			}
		}
		else if (InputState.LeftButton == ButtonState.Pressed && InputState.RightButton == ButtonState.Pressed)
		{
			sprite.Scale += new Vector2((float)GameHost.Random.Next(-460, 460), (float)GameHost.Random.Next(-160, 160));
		}
		else if (InputState.LeftButton == ButtonState.Pressed)
		{
			sprite.Scale += new Vector2((float)GameHost.Random.Next(-460, 0), (float)GameHost.Random.Next(-40, 40));
		}
		else if (InputState.RightButton == ButtonState.Pressed)
		{
			sprite.Scale += new Vector2((float)GameHost.Random.Next(0, 460), (float)GameHost.Random.Next(-40, 40));
		}
		scale.Easing = FadeDirection.In;
		rotation.Easing = FadeDirection.In;
		sprite.transformations.Add(scale);
		sprite.transformations.Add(fade);
		sprite.transformations.Add(rotation);
		// The sprite is registered with both FollowLayer and the host's effect sprite manager.
		this.FollowLayer.AddSprite(sprite);
		GameHost.EffectSpriteManager.AddSprite(sprite);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string BuildProgressBar()
	{
		if (GameplayComponent.ExitRequested)
		{
			// While exit is requested a fixed string is returned, and LastMeterLevel is not
			// updated.
			return Module1.rx<string>(1810314489);
		}
		float num = 0f;
		// After the first object, num is the elapsed fraction up to the last object's end. With a
		// start of 1000, a last end of 101000 and a time of 51000, num is 0.5, which gives level
		// 10.
		if (Clock<int>.Read(AudioEngine.CurrentTime) > this.Beatmap.HitObjects[0].StartTime)
		{
			num = ((float)Clock<int>.Read(AudioEngine.CurrentTime) - (float)this.Beatmap.HitObjects[0].StartTime) / (float)(this.Beatmap.HitObjects[this.Beatmap.HitObjectCount - 1].EndTime - this.Beatmap.HitObjects[0].StartTime);
		}
		else
		{
			// Before the first object, num runs from -1 at minus the lead-in up to 0 at the first
			// object. With a lead-in of 2000, a first start of 3000 and a time of 500, num is -1 +
			// 2500/5000 = -0.5.
			num = -1f + ((float)Clock<int>.Read(AudioEngine.CurrentTime) + (float)BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn) / ((float)BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn + (float)this.Beatmap.HitObjects[0].StartTime);
		}
		// Negative fractions clamp to 0, so the whole lead-in shows level 0.
		int num2 = (int)Math.Max(0f, num * 20f);
		if (AudioEngine.ActiveStreams > 0 && this.ProgressOverlay != null)
		{
			// The overlay gets the clamped fraction on every call, even when no meter string is
			// built.
			this.ProgressOverlay.SetProgress(Microsoft.Xna.Framework.MathHelper.Clamp(num, -2f, 1f));
		}
		// Past the last object's end the level exceeds 20 and no string is built.
		if (num2 == this.LastMeterLevel || num2 < 0 || num2 > 20)
		{
			return null;
		}
		this.LastMeterLevel = num2;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append('[');
		// The output is always 20 dashes split around the marker; level 10 gives
		// [----------|----------].
		stringBuilder.Append('-', num2);
		stringBuilder.Append('|');
		stringBuilder.Append('-', Math.Max(0, 20 - num2));
		stringBuilder.Append(']');
		return stringBuilder.ToString();
	}

	internal void OnHitResult(HitResult result)
	{
		// Only bit 4 of the result value decides the started state.
		this.SetStarted((((int)result & 4) > 0));
	}

	internal void ApplyEnabledState()
	{
		this.SetStarted(this.Health.HasFullHealth);
	}

	internal void SetStarted(bool started)
	{
		// A locked toggle or an unchanged value makes this a no-op, so the health object is
		// notified only on real transitions.
		if (this.IsToggleLocked)
		{
			return;
		}
		if (started == GameplayComponent.HasStarted)
		{
			return;
		}
		this.Health.OnReplayChanged(started);
		GameplayComponent.HasStarted = started;
		if (GameplayComponent.PlayMode != PlayModes.Taiko)
		{
			// Every mode except Taiko gets a camera scroll nudge on each transition.
			this.Camera.ApproachTargetScroll(0.2f);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void GoToResults()
	{
		// A completion bundle is sent only when spectating live, not when watching a replay.
		if (SpectatorManager.IsSpectating && !InputState.ReplayMode)
		{
			SpectatorManager.SendReplayBundle(ReplayAction.Completion);
		}
		if (GameHost.IsTestMode)
		{
			InputState.ReplayMode = false;
			GameHost.ChangeMode(GameMode.Edit);
		}
		else if (GameplayComponent.ActiveMods.Rank == Rankings.F && !(this is MultiplayerRoom2))
		{
			NotificationManager.ShowErrorNotification(Module1.rw<string>(1933154925));
			GameHost.ChangeMode(GameMode.SelectPlay);
		}
		else
		{
			this.GoToRankingScreen();
		}
	}

	protected virtual void GoToRankingScreen()
	{
		GameHost.ChangeMode(GameMode.Rank);
	}

	public override void Draw()
	{
		if (this.CurrentState == GamePhase.Busy)
		{
			return;
		}
		// Resetting LastSectionIndex when the target count is zero lets milestones fire again
		// after the count restarts.
		if (this.Health.ComboCounter.TargetCount == 0)
		{
			this.LastSectionIndex = 0;
		}
		if (this.Health.IsComboMilestone && this.LastSectionIndex < this.Health.ComboCounter.TargetCount)
		{
			this.HasPendingPulse = true;
		}
		// The foreground reset and the pulse are skipped only while spinning in a non-Taiko mode,
		// with milestone effects allowed and the first sprite fully opaque. StoryFireInFront
		// decides whether the overlay is reset before or after the pulse.
		if (this.Health is TaikoGameplayScreen || !SkinManager.Current.AllowMilestoneEffects || !GameplayComponent.IsSpinning || this.BeatmapState.SpriteCollection[0].Opacity != 1f)
		{
			this.Camera.ResetForeground();
			if (BeatmapLibrary.SelectedBeatmapEntry.StoryFireInFront)
			{
				this.Camera.ResetOverlay();
			}
			if (!GameplayComponent.IsSpinning)
			{
				// With a combo of 179 and a bar opacity of 1, the amount is 150/300 = 0.5 before
				// the difficulty-based cap. A combo of 29 or less yields 0, so ApplyComboPulse
				// returns and any pending pulse waits.
				this.ApplyComboPulse(Microsoft.Xna.Framework.MathHelper.Clamp((this.Health.ComboCounter.ComboCount - 29) / 300f * this.Health.GameplayClock.BarSprite.Opacity, 0f, (float)BeatmapLibrary.InterpolateDifficulty(ConfigManager.OverallDifficulty, 0.05, 0.3, 0.8)));
			}
			if (!BeatmapLibrary.SelectedBeatmapEntry.StoryFireInFront)
			{
				this.Camera.ResetOverlay();
			}
		}
		GameHost.PrepareDraw();
		this.DrawHealthBar();
		this.ComboLayer.DrawSprites();
		this.Beatmap.Draw();
		this.Health.UpdateFrame();
		this.BackgroundLayer.DrawSprites();
		// FollowLayer fades out as the first active effect becomes opaque, but only while the
		// audio-reset flag is set.
		this.FollowLayer.Alpha = (!GameplayComponent.IsAudioReset || this.ActiveEffects == null) ? 1f : (1f - this.ActiveEffects[0].Opacity);
		this.FollowLayer.DrawSprites();
		if (InputState.ReplayMode)
		{
			this.OverlayHost.Draw();
		}
		this.ModIconLayer.DrawSprites();
		if (this.ProgressOverlay != null)
		{
			this.ProgressOverlay.Draw();
		}
		this.ScoreLayer.DrawSprites();
		if (GameplayComponent.IsAudioReset || GameplayComponent.IsFailing2)
		{
			this.ComboLayer2.DrawSprites();
		}
		this.CursorLayer.DrawSprites();
		if (this.HitSounds != null)
		{
			this.HitSounds.UpdatePanelPosition();
		}
		base.Draw();
	}

	protected virtual void DrawHealthBar()
	{
		if (GameplayComponent.GameContext != null)
		{
			GameplayComponent.GameContext.Draw();
		}
	}

	protected virtual bool IsUserInputAllowed => true;

	private void UpdateCursorTrail()
	{
		if (ConfigManager.BlurEnabled)
		{
			if (GameplayComponent.IsAudioReset)
			{
				BlurEffectManager.EffectEnabled = false;
				return;
			}
			// Below 40 health, intensity is (40 - displayed health)/160. For example, a displayed
			// health of 20 gives 0.125.
			if (this.Health.GameplayClock.HealthPercent < 40.0 && !GameHost.IsTestMode && !GameplayComponent.IsPaused && !GameplayComponent.IsAutopilotEnabled && this.Health.ShowsHud && this.IsUserInputAllowed && GameHost.CurrentPreviewState == LoadingState.Idle)
			{
				BlurEffectManager.EffectEnabled = true;
				if (!GameplayComponent.ExitRequested)
				{
					BlurEffectManager.PixelSize = 0.0001f;
					BlurEffectManager.Threshold = 1f;
					BlurEffectManager.Intensity = (float)Math.Max(0.0, ((double)40 - this.Health.GameplayClock.DisplayedHealth) / (double)160);
					BlurEffectManager.UseAlphaMask = false;
					BlurEffectManager.UseAdditiveBlend = false;
					return;
				}
				if (GameHost.IsActive2)
				{
					// While exiting, the pixel size shrinks with the remaining fraction of the
					// pulse, and the threshold rises by 0.01 per call up to 1.
					BlurEffectManager.PixelSize = 0.006f * ((AudioEngine.PulseLength - this.PulseStartTime) / AudioEngine.PulseLength);
					BlurEffectManager.Intensity = (float)Math.Max(0.0, ((double)40 - this.Health.GameplayClock.DisplayedHealth) / (double)160);
					BlurEffectManager.UseAlphaMask = false;
					BlurEffectManager.UseAdditiveBlend = false;
					BlurEffectManager.Threshold = Math.Min(1f, BlurEffectManager.Threshold + 0.01f);
					return;
				}
			}
			else
			{
				// The spinner blur is configured only when the effect is not already on. Its
				// threshold is (|spinStep| - requiredSpins + 1)/(requiredSpins*0.6), clamped to
				// [0, 0.5]. For example, requiredSpins 10 and spinStep 12 give 3/6 = 0.5.
				if (GameplayComponent.IsSpinning && !BlurEffectManager.EffectEnabled)
				{
					Spinner spinner = (Spinner)this.BeatmapState;
					BlurEffectManager.PixelSize = 0.008f;
					BlurEffectManager.Intensity = 0f;
					BlurEffectManager.EffectEnabled = true;
					BlurEffectManager.UseAlphaMask = false;
					BlurEffectManager.UseAdditiveBlend = true;
					BlurEffectManager.Threshold = Math.Min(0.5f, Math.Max(0f, ((float)Math.Abs(spinner.spinStep) - spinner.requiredSpins + 1) / (spinner.requiredSpins * 0.6f)));
					return;
				}
				// ShakeIntensity is set to 1 by ApplyComboPulse and drops 0.05 per active call, so
				// the shake blur lasts about 20 calls.
				if (this.ShakeIntensity > 0f)
				{
					BlurEffectManager.PixelSize = 0.004f;
					BlurEffectManager.Intensity = 0f;
					BlurEffectManager.EffectEnabled = true;
					BlurEffectManager.UseAlphaMask = false;
					BlurEffectManager.UseAdditiveBlend = true;
					BlurEffectManager.Threshold = this.ShakeIntensity;
					if (GameHost.IsActive2)
					{
						this.ShakeIntensity -= 0.05f;
						return;
					}
				}
				else
				{
					BlurEffectManager.EffectEnabled = false;
				}
			}
		}
	}

	internal void ApplyComboPulse(float amount)
	{
		// A zero amount returns before the pending pulse is consumed, so the pulse stays queued
		// for a later frame.
		if (amount == 0f)
		{
			return;
		}
		if (this.HasPendingPulse)
		{
			// A fallback sample plays only when the skin has no combo burst samples. The modulo
			// cycles the index, so with 3 samples the order is 0, 1, 2, 0.
			if (SkinManager.Current.ComboBurstSamples.Count == 0)
			{
				AudioEngine.PlaySample(AudioEngine.Samples[this.SampleIndex], false);
				this.SampleIndex = (this.SampleIndex + 1) % AudioEngine.Samples.Count;
			}
			this.LastSectionIndex = this.Health.ComboCounter.TargetCount;
			this.HasPendingPulse = false;
			this.Camera.ApproachTargetScroll(ConfigManager.IntenseMilestones ? 0.8f : 0.4f);
			this.ShakeIntensity = 1f;
			this.Health.SpawnSampleSprite();
		}
		// With dynamic volume on, HitShake pulses on every nonzero call, not only on milestones.
		if (ConfigManager.DynamicVolume)
		{
			this.HitShake.Pulse(amount, this.Health.ComboCounter.TargetCount);
		}
	}

	public static void CheckSkipAvailable()
	{
		if (GameHost.CurrentMode != GameMode.Play)
		{
			GameplayComponent.IsFirstFrame = false;
		}
		else
		{
			// In Play mode every condition must hold, including the audio time having reached
			// Instance.ActiveCount. During a replay, replay input or autopilot must also be
			// enabled.
			GameplayComponent.IsFirstFrame = (!GameplayComponent.IsLoading && !GameplayComponent.IsStoryboardPlaying && Clock<int>.Read(AudioEngine.CurrentTime) >= GameplayComponent.Instance.ActiveCount && !GameplayComponent.ExitRequested && !GameplayComponent.IsAudioReset && !StoryboardController.WasPlaying && Game.IsActive && !GameplayComponent.ActiveMods.Passed && (!InputState.ReplayMode || InputState.AllowReplayInput || GameplayComponent.IsAutopilotEnabled));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void SetLowLatency(bool enabled)
	{
		// LowLatency lets the runtime avoid blocking full collections, and Interactive restores
		// the default concurrent mode.
		GCSettings.LatencyMode = (enabled ? GCLatencyMode.LowLatency : GCLatencyMode.Interactive);
	}

	private void OnSettingsChanged(object sender, EventArgs e)
	{
	}

	private void OnBeatmapLoaded(object sender, EventArgs e)
	{
	}
}
