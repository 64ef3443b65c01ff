internal partial class GameplayComponent : Microsoft.Xna.Framework.DrawableGameComponent
{
	/// <summary>
	/// Runs as a handler for GameHost.LoadCompleted and unsubscribes itself at the end, so each
	/// subscription adds the mod icons only once.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void ShowModIcons(object sender, System.EventArgs args)
	{
		// Each shown icon starts 500 ms after the previous one, sits IconVerticalStep further left
		// and gets a slightly different depth. For example, the third icon shown sits at x = 610 -
		// 2 * IconVerticalStep and starts at delay 1000.
		int delay = 0;
		float depthOffset = 0;
		int positionX = 610;
		bool anyShown = false;
		foreach (osu_common.Mods mod in System.Enum.GetValues(typeof(osu_common.Mods)))
		{
			if (ModFlags.ContainsFlag(ActiveMods.EnabledMods, mod))
			{
				// DoubleTime is skipped when Nightcore is also enabled, so only the Nightcore icon
				// appears.
				if (mod != osu_common.Mods.DoubleTime || !ModFlags.ContainsFlag(ActiveMods.EnabledMods, osu_common.Mods.Nightcore))
				{
					// SuddenDeath is skipped when Perfect is also enabled, for the same reason.
					if (mod != osu_common.Mods.SuddenDeath || !ModFlags.ContainsFlag(ActiveMods.EnabledMods, osu_common.Mods.Perfect))
					{
						anyShown = true;
						// Both the scale (2 to 1) and the fade-in (0 to 1) run over the same 400
						// ms window.
						Transformation scaleIn = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 2, 1, GameHost.Time + delay, GameHost.Time + delay + 400);
						scaleIn.Easing = FadeDirection.In;
						Transformation fadeIn = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0, 1, GameHost.Time + delay, GameHost.Time + delay + 400);
						AnimatedSprite2 icon = new AnimatedSprite2(SkinManager.LoadTexture(StringTable.Get<string>(1625565317) + mod.ToString().ToLower(), true, false, true, osu_common.SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(positionX, 94), 0.9f + depthOffset, InputState.ReplayMode, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
						// In live play the icon also gets a 5000 ms fade from 1 to 0 starting at
						// the same time. In replay mode it gets only the fade-in and scale, and
						// the ReplayMode flag is also passed to the sprite constructor above.
						if (!InputState.ReplayMode)
						{
							((System.Collections.Generic.List<Transformation>)icon.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1, 0, GameHost.Time + delay, GameHost.Time + delay + 5000));
						}
						((System.Collections.Generic.List<Transformation>)icon.transformations).Add(fadeIn);
						((System.Collections.Generic.List<Transformation>)icon.transformations).Add(scaleIn);
						ModIconLayer.AddSprite(icon);
						delay += 500;
						depthOffset += 0.00001f;
						positionX -= IconVerticalStep;
					}
				}
			}
		}
		// Comments are moved down by 44 only when at least one icon was added.
		if (anyShown)
		{
			OverlayHost.MoveCommentsDown(44);
		}
		GameHost.LoadCompleted -= new System.EventHandler(ShowModIcons);
	}
	protected override void Dispose(bool disposing)
	{
		AudioEngine.ResetPlayback();
		SetLowLatency(false);
		CurrentState = GamePhase.Exiting;
		IsPaused = false;
		IsAutopilotEnabled = false;
		IsAudioReset = false;
		// UpdateSession works on ActiveMods, so this assignment decides which object it finalizes
		// and may upload.
		ActiveMods = PendingScore;
		Instance = null;
		ActiveStoryboard = null;
		UpdateSession();
		UnsubscribeEvents();
		// Playback rate and stream frequency are restored only when the rate is not locked.
		if (!AudioEngine.IsRateLocked)
		{
			AudioEngine.PlaybackRate = 100;
			Un4seen.Bass.Bass.BASS_ChannelSetAttribute(AudioEngine.AudioStream, Un4seen.Bass.BASSAttribute.BASS_ATTRIB_FREQ, AudioEngine.DefaultFrequency);
		}
		if (Beatmap != null)
		{
			Beatmap.Unload();
		}
		// Each layer is null-checked because it may never have been created.
		if (BackgroundLayer != null)
		{
			BackgroundLayer.Dispose();
		}
		if (ComboLayer != null)
		{
			ComboLayer.Dispose();
		}
		if (FollowLayer != null)
		{
			FollowLayer.Dispose();
		}
		if (ModIconLayer != null)
		{
			ModIconLayer.Dispose();
		}
		if (ScoreLayer != null)
		{
			ScoreLayer.Dispose();
		}
		if (ComboLayer2 != null)
		{
			ComboLayer2.Dispose();
		}
		if (CursorLayer != null)
		{
			CursorLayer.Dispose();
		}
		if (ReplayPlayer != null)
		{
			ReplayPlayer.UnbindEvents();
		}
		if (ProgressOverlay != null)
		{
			ProgressOverlay.Dispose();
		}
		if ((object)OverlayHost != null)
		{
			((Microsoft.Xna.Framework.GameComponent)OverlayHost).Dispose();
		}
		if ((object)HitSounds != null)
		{
			HitSounds.Dispose();
		}
		// A MultiplayerRoom2 keeps its GameContext; other instances dispose it and clear the
		// field.
		if (GameContext != null && !((object)this is MultiplayerRoom2))
		{
			GameContext.Dispose();
			GameContext = null;
		}
		// PlayerCount counts consecutive disposals with IsIntroShown set and resets to zero
		// otherwise.
		if (IsIntroShown)
		{
			PlayerCount++;
		}
		else
		{
			PlayerCount = 0;
		}
		if (Health != null)
		{
			Health.Dispose();
		}
		InputState.ReplayFrameIndex = 0;
		PlayMode2 = PreviousPlayMode;
		base.Dispose(disposing);
	}
	internal void UpdateSession()
	{
		// An uninitialized component shuts down and ends the whole process with exit code -1.
		if (!IsInitialized)
		{
			Shutdown();
			System.Environment.Exit(-1);
		}
		if (ActiveMods == null)
		{
			return;
		}
		if (!InputState.ReplayMode)
		{
			// Only live plays get a new date and checksum, and this happens even when submission
			// is disabled.
			ActiveMods.Date = System.DateTime.Now;
			FinalizeScore();
		}
		// With submission disabled, the method returns here, after any date and checksum update.
		if (!AllowScoreSubmission)
		{
			return;
		}
		// An upload starts only when all three flags hold; otherwise the score object is disabled.
		if (IsSessionReady && CanSubmitScore && IsFailing)
		{
			Health.ProcessedCount++;
			FinalizeScore();
			if (!ActiveMods.Passed)
			{
				if (!ExitRequested)
				{
					ActiveMods.IsFlagged = true;
				}
				// Attempt uses RequestedScoreVersion when it is nonzero, otherwise the current
				// audio time read through Clock<int>.Read.
				ActiveMods.Attempt = RequestedScoreVersion == 0 ? Clock<int>.Read(AudioEngine.CurrentTime) : RequestedScoreVersion;
			}
			ActiveMods.SubmissionComplete += new ChangedHandler((object state) =>
			{
			});
			ActiveMods.BeginUpload();
		}
		else
		{
			ActiveMods.IsEnabled = false;
		}
		// This step is reached only when submission is allowed; it marks a temporary selected
		// entry as permanent after a live play.
		if (!InputState.ReplayMode && BeatmapLibrary.SelectedBeatmapEntry.IsTemporary)
		{
			BeatmapLibrary.SelectedBeatmapEntry.IsTemporary = false;
		}
	}
}
