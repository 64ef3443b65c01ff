/*
 * Runs the gameplay screen's per-frame update. It first sets HUD opacity from the audio time,
 * fading in before the lead-in ends and fading out after the last hit object. It then handles the
 * states that return early or hold back play: busy, paused, failing and loading. Next it advances
 * health, hit objects and input in a fixed pre-hit, input, post-hit order. After that it runs
 * clock-consistency checks, break handling and map completion. Several fields carry state between
 * frames, such as PendingKey/queuedScore, lastSeekTime/lastPollTick and pendingHits/missCount.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Runtime.CompilerServices;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Helpers;

internal partial class GameplayComponent : DrawableGameComponent
{
    /// <summary>
    /// Called once per frame; base.Update runs only near the end, after all gameplay processing,
    /// and is skipped on the early-return paths.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        // Becomes true only when none of the fade branches ran, meaning the HUD is already at full
        // opacity; it later decides whether UpdateHealthBar runs.
        bool sbChannelPaused = false;

        if ((IsAudioReset || IsFailing2) && ActiveEffects != null)
        {
            // Before ActiveCount, Audio opacity is the inverse of the first effect's opacity
            // scaled by 0.6; an effect at 0.5 gives 0.3.
            if (Clock<int>.Read(AudioEngine.CurrentTime) < ActiveCount)
                Audio.Opacity = (1f - ActiveEffects[0].Opacity) * 0.6f;
        }
        else if (Clock<int>.Read(AudioEngine.CurrentTime) < 0 && ActiveCount > 6000)
        {
            // Lead-in fade, used only when ActiveCount exceeds 6000: alpha = (time + 1000) / 1000,
            // clamped at zero. At -1000 ms it is 0 and at -500 ms it is 0.5; because this branch
            // needs time below 0, alpha stays under 1 here.
            ModIconLayer.Alpha = Math.Max(0f, (Clock<int>.Read(AudioEngine.CurrentTime) + 1000) / 1000f);
            ScoreLayer.Alpha = ModIconLayer.Alpha;
            Beatmap.SpriteManager.Alpha = ModIconLayer.Alpha;
            ComboLayer.Alpha = ModIconLayer.Alpha;

            if (GameContext != null)
            {
                GameContext.container.Alpha = ModIconLayer.Alpha;
            }
        }
        else if (IsHealthDraining)
        {
            // Outro fade: alpha = (1000 + lastEnd - time) / 1000, clamped only at zero. With
            // lastEnd 90000 and time 90500 it is 0.5, and it reaches 0 one second after the last
            // object ends.
            ModIconLayer.Alpha = Math.Max(0f, (1000 + Beatmap.HitObjects[Beatmap.HitObjectCount - 1].EndTime - Clock<int>.Read(AudioEngine.CurrentTime)) / 1000f);
            ScoreLayer.Alpha = ModIconLayer.Alpha;
            Beatmap.SpriteManager.Alpha = ModIconLayer.Alpha;
            ComboLayer.Alpha = ModIconLayer.Alpha;

            if (GameContext != null)
            {
                GameContext.container.Alpha = ModIconLayer.Alpha;
            }
        }
        else if (ModIconLayer.Alpha != 1f)
        {
            // Restores full opacity once; afterwards the alpha check fails and the else sets
            // sbChannelPaused instead.
            ModIconLayer.Alpha = 1f;
            ScoreLayer.Alpha = 1f;
            ComboLayer.Alpha = 1f;
            Beatmap.SpriteManager.Alpha = 1f;

            if (Clock<int>.Read(AudioEngine.CurrentTime) < ActiveCount)
                Audio.Opacity = 0.6f;

            if (GameContext != null)
                GameContext.container.Alpha = 1f;
        }
        else sbChannelPaused = true;

        // The fades above still apply while busy or while the preview waits to load, but nothing
        // after this point does.
        if (CurrentState == GamePhase.Busy || GameHost.CurrentPreviewState == LoadingState.WaitingLoad)
            return;

        // The intro phase ends IntroDuration ms before ActiveCount.
        if (CurrentState == GamePhase.Intro && Clock<int>.Read(AudioEngine.CurrentTime) >= ActiveCount - BeatmapData.IntroDuration)
        {
            FinishFadeOutSprites();
            CurrentState = GamePhase.Playing;
        }

        // Live input is not read during replays or for GameplayOverlay instances.
        if (!InputState.ReplayMode && !(this is GameplayOverlay))
            UpdateInput();

        // isScoreSaved makes sure the fail bundle goes out only once when exiting while being
        // spectated.
        if (ExitRequested && SpectatorManager.IsSpectating && !InputState.ReplayMode && !isScoreSaved)
        {
            SpectatorManager.SendReplayBundle(ReplayAction.Fail);
            isScoreSaved = true;
        }

        IsBeatmapCompleted = Health.IsFinished && !IsAudioReset;

        if (InputState.ReplayMode)
        {
            // Local pause mirrors the host's: TogglePause runs only when the host flag and
            // IsAudioReset disagree, so repeated frames do not flip it back and forth.
            if (InputState.IsSpectatorReplay)
            {
                if (InputState.IsHostPaused && !IsAudioReset)
                    TogglePause();
                else if (!InputState.IsHostPaused && IsAudioReset)
                    TogglePause();
            }
            OverlayHost.Update();
        }

        if (FrameCountdown > 0 && !IsAudioReset && !IsFailing2)
            UpdatePlayState();

        // Once the audio passes ActiveCount, a looping Audio is stopped. During the outro, Audio
        // is instead faded out over 300 ms if more than 3000 ms of camera content remain.
        if (Clock<int>.Read(AudioEngine.CurrentTime) >= ActiveCount && AudioEngine.PlaybackStatus == TransportState.Playing)
        {
            if (!IsHealthDraining)
            {
                if (Audio.IsAnimating && Audio.LoopStartTime != -1)
                {
                    Audio.LoopStartTime = -1;
                    RestartAudioLoop();
                }
            }
            else if (!Audio.IsAnimating && Audio.transformations.Count == 0 && Camera.MaxEndTime - Clock<int>.Read(AudioEngine.CurrentTime) > 3000)
            {
                end = true;
                Audio.IsDisposable = true;
                Audio.transformations.Clear();
                Audio.FadeOut(300);
            }
        }

        if (GameHost.IsActive2)
        {
            // && binds tighter than ||, so this means (spectated live with the setting on) or
            // (spectator replay with fellow spectators).
            if (SpectatorManager.IsSpectating && !InputState.ReplayMode && ConfigManager.ShowSpectators || InputState.IsSpectatorReplay && SpectatorManager.FellowSpectators.Count > 0)
            {
                // The text is built as prefix + label + count + suffix, followed by non-friend
                // names. Friend names collect separately and are appended after them. Spectators
                // is locked even when FellowSpectators is the list being iterated.
                List<UserPanel> spectators = InputState.IsSpectatorReplay ? SpectatorManager.FellowSpectators : SpectatorManager.Spectators;
                string prefix = InputState.IsSpectatorReplay ? Module1.rx<string>(1705139001) : "";
                string label = Module1.rz<string>(-2126752512);
                int spectatorCount = spectators.Count;
                string spectatorText = string.Concat(prefix, label, spectatorCount.ToString(), Module1.rz<string>(2093191348));
                string friendText = Module1.rx<string>(-177743714);
                int friendCount = 0;

                lock (SpectatorManager.Spectators)
                {
                    foreach (UserPanel spectator in spectators)
                    {
                        if (spectator.IsFriend)
                        {
                            friendCount++;
                            friendText = string.Concat(friendText, Module1.rz<string>(-1824434701), spectator.Username);
                        }
                        else
                            spectatorText = string.Concat(spectatorText, Module1.rz<string>(-1824434701), spectator.Username);
                    }
                }

                if (friendCount > 0)
                    spectatorText += friendText;

                // The overlay text is assigned only when it changed, so an unchanged list causes
                // no update.
                if (Overlay != null && Overlay.Text != spectatorText)
                    Overlay.Text = spectatorText;
            }
            else if (Overlay != null && Overlay.Text.Length > 0)
                Overlay.Text = string.Empty;
        }

        if (HitSounds != null)
            HitSounds.Update();

        Camera.Update();

        // While paused, the desync baseline is cleared so timing starts fresh after resume, and
        // the method returns before any hit processing.
        if (IsAudioReset)
        {
            PendingKey = Clock<int>.From(-1);
            queuedScore = -1;
            return;
        }

        if (IsFailing2)
        {
            // The fail sequence starts only when isHoldingKey is set and either there are no
            // effects or the first effect has finished animating; until then the update stops
            // here.
            bool failReady = isHoldingKey && (ActiveEffects == null || ActiveEffects.Count > 0 && !ActiveEffects[0].IsAnimating);
            if (!failReady)
                return;

            BeginFail();
            Audio.IsDisposable = true;
            if (AudioEngine.IsTrackLoaded && !ShowHitErrors)
                AudioEngine.Stop();
        }

        if (IsLoading)
        {
            // Loading ends once the buffered or played position reaches the preview time, the
            // preview is idle and isCompleted is set; playback then restarts from the reset
            // position.
            if (AudioEngine.BufferedTime >= BeatmapLibrary.SelectedBeatmapEntry.PreviewTime || Clock<int>.Read(AudioEngine.CurrentTime) >= BeatmapLibrary.SelectedBeatmapEntry.PreviewTime)
            {
                if (GameHost.CurrentPreviewState == LoadingState.Idle && isCompleted)
                {
                    IsLoading = false;
                    AudioEngine.ResetPosition();
                    AudioEngine.Play();
                }
            }
        }

        // Because IsStoryboardPlaying is set here and is also part of the condition, this
        // automatic restart of stopped audio happens at most once.
        if (AudioEngine.PlaybackStatus == TransportState.Stopped && !ShowHitErrors && !IsLoading && !IsStoryboardPlaying)
        {
            AudioEngine.Play();
            IsStoryboardPlaying = true;
        }

        // The order matters: health and frame state update first, then pre-hit object logic, then
        // input judgement, then post-hit logic that sees those judgements.
        Health.FinishUpdate();
        ProcessFrame();
        Beatmap.UpdatePreHit();

        // In replay mode, hits are judged only when the replay supplies full input.
        if (!InputState.ReplayMode || InputState.HasFullInput)
        {
            Health.CheckPlayerFlag();
            HandleInput();
        }

        Beatmap.UpdatePostHit();
        Health.UpdateDisplay();
        RefreshStatusText();
        UpdateScoreboard();

        if (sbChannelPaused)
            UpdateHealthBar();

        UpdateCursorTrail();

        if (Overlay != null)
        {
            float foregroundFill = GameContext == null ? 1f : GameContext.container.Alpha;
            Overlay.Opacity = IsAudioReset ? Math.Max(foregroundFill, ComboLayer2.Alpha) : foregroundFill;
        }

        // Failing needs zero health, no NoFail mod, and neither IsPaused nor autopilot. Taiko also
        // waits until the first object's end time, other modes until its start time, so nobody
        // fails before play begins.
        if (Health.GameplayClock.CurrentValue <= 0d && !ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.NoFail) && !IsPaused && !IsAutopilotEnabled)
        {
            if (!InputState.ReplayMode || InputState.CanFail)
            {
                if (!GameHost.IsResuming)
                {
                    if (PlayMode2 == PlayModes.Taiko && Clock<int>.Read(AudioEngine.CurrentTime) > Beatmap.HitObjects[0].EndTime ||
                        PlayMode2 != PlayModes.Taiko && Clock<int>.Read(AudioEngine.CurrentTime) > Beatmap.HitObjects[0].StartTime)
                        TriggerFail();
                }
            }
        }

        // UpdateWhenPlaying runs only when the score version, skip time or exit flag differs from
        // the cached copies; the copies are refreshed right after.
        if (currentFrameIndex != ActiveMods.ScoreVersion || ActiveMods.SkipTime != SkipTargetTime || ExitRequested != IsSkipAvailable)
        {
            UpdateWhenPlaying();
            IsSkipAvailable = ExitRequested;
            currentFrameIndex = ActiveMods.ScoreVersion;
            SkipTargetTime = ActiveMods.SkipTime;
            isDimmed = true;
        }

        if (ExitRequested)
        {
            UpdateExit();
            return;
        }

        // Playback resumes once the displayed health is within 5 of the current value.
        if (ShowHitErrors && Health.GameplayClock.DisplayedHealth > Health.GameplayClock.CurrentValue - 5d)
        {
            ShowHitErrors = false;
            AudioEngine.SetPlaybackRate(AudioEngine.PlaybackRate, false);
            AudioEngine.Play();
        }

        if (!InputState.ReplayMode && !GameHost.IsResuming)
        {
            // Clock desync check. Each time at least 1000 ms of audio time has passed, the audio
            // elapsed time is scaled by 1/rate and compared with host elapsed time.
            if (Clock<int>.Read(PendingKey) == -1)
            {
                if (Clock<int>.Read(AudioEngine.CurrentTime) > 0)
                {
                    PendingKey = AudioEngine.CurrentTime;
                    queuedScore = GameHost.Time;
                }
            }
            else if (Clock<int>.Read(AudioEngine.CurrentTime) - Clock<int>.Read(PendingKey) >= 1000)
            {
                float MapPlayRate = 1f;

                if (ModFlags.DoubleTime)
                    MapPlayRate = 1.5f;
                else if (ModFlags.HalfTime)
                    MapPlayRate = 0.75f;

                // Example with DoubleTime: 1500 ms of audio becomes 1000 ms expected. If the host
                // advanced 1100 ms, the gap of 100 exceeds 60 and counts as a mismatch.
                float comparisonTime = (Clock<int>.Read(AudioEngine.CurrentTime) - Clock<int>.Read(PendingKey)) * (1f / MapPlayRate);
                if (Math.Abs(comparisonTime - (GameHost.Time - queuedScore)) > 60f)
                {
                    pendingHits++;
                    // The sixth mismatch in a row shows an error, makes the score unsubmittable
                    // and schedules RestoreAfterDesync after 200 ms. Setting -500 needs 506
                    // further mismatches to trigger again, but any matching sample resets the
                    // count to 0.
                    if (pendingHits > 5)
                    {
                        NotificationManager.ShowErrorNotification(Module1.rw<string>(1303479122));
                        ActiveMods.IsSubmittable = false;
                        GameHost.Scheduler.Add(new VoidDelegate(RestoreAfterDesync), 200);
                        pendingHits = -500;
                    }
                }
                else
                    pendingHits = 0;

                PendingKey = Clock<int>.From(-1);
            }

            if ((InitialMode & CheatDetectionFlags.SpeedHackDetected) == 0)
            {
                // Compares wall-clock milliseconds (ticks / 10000) with host time. Drift over 2000
                // ms counts a miss and re-bases both. The fifth miss sets the flag, which disables
                // this check; missCount is never reset here.
                long now = DateTime.Now.Ticks / 10000L;
                if (lastSeekTime == -1L)
                {
                    if (Clock<int>.Read(AudioEngine.CurrentTime) > 0)
                    {
                        lastSeekTime = now;
                        lastPollTick = GameHost.Time;
                    }
                }
                else if (Math.Abs(now - lastSeekTime - (GameHost.Time - lastPollTick)) > 2000L)
                {
                    missCount++;
                    if (missCount > 4)
                        InitialMode |= CheatDetectionFlags.SpeedHackDetected;

                    lastSeekTime = now;
                    lastPollTick = GameHost.Time;
                }
            }
        }

        if (IsPaused && PlayMode2 != PlayModes.Taiko)
        {
            foreach (HitObject hitObject in Beatmap.HitObjects)
            {
                // StartTime - time < 12 also matches objects already past. Unhit circles and unhit
                // slider heads are auto-hit, and the cursor flashes pink to white over 150 ms.
                if (hitObject.StartTime - Clock<int>.Read(AudioEngine.CurrentTime) < 12)
                {
                    if ((hitObject.Type & HitObjectType.Normal) > 0 && !hitObject.isHitFinished ||
                        (hitObject.Type & HitObjectType.Slider) > 0 && !((SliderObject)hitObject).IsHeadHit)
                    {
                        OnAutoHit(this, null);
                        if (GameHost.IsActive2)
                        {
                            Transformation flash = new Transformation(Color.Pink, Color.White, GameHost.Time, GameHost.Time + 150);
                            InputState.CursorSprite.transformations.Add(flash);
                        }
                    }
                }
            }
        }

        if (IsPaused || IsAutopilotEnabled || IsCursorHidden && (InputState.LeftButton == ButtonState.Pressed || InputState.RightButton == ButtonState.Pressed))
        {
            if (GameHost.IsActive2)
            {
                if (IsAlternateMode || IsFlashEnabled)
                    SpawnFlashEffect();
            }
        }

        if (IsCursorHidden)
            Health.UpdateHitFlashes();

        UpdateKeyOverlay();

        if (GameHost.CurrentPreviewState == LoadingState.Idle && !IsLoading)
        {
            // True only when any resume time has passed and any replay has ended. The current time
            // must also lie between (first start - intro) and the last end, lastSampleIndex must
            // be negative, audio must not be stopped, and CanAcceptInput must hold.
            IsFrozen = (!GameHost.IsResuming || Clock<int>.Read(AudioEngine.RawTime) > GameHost.ResumeTime)
                && (!InputState.ReplayMode || InputState.ReplayEndTime < Clock<int>.Read(AudioEngine.RawTime))
                && (Clock<int>.Read(AudioEngine.CurrentTime) >= Beatmap.HitObjects[0].StartTime - BeatmapData.IntroDuration
                    && Clock<int>.Read(AudioEngine.CurrentTime) <= Beatmap.HitObjects[Beatmap.HitObjectCount - 1].EndTime
                    && lastSampleIndex < 0
                    && AudioEngine.PlaybackStatus != TransportState.Stopped)
                && CanAcceptInput();

            UpdateSkipButton();

            // Completion comes 3000 ms after the last object ends, once no camera elements remain
            // or they end within 500 ms. It applies only during the outro or in MultiplayerRoom2.
            if (Beatmap.HitObjects[Beatmap.HitObjectCount - 1].EndTime + 3000 <= Clock<int>.Read(AudioEngine.CurrentTime))
            {
                if (Camera.AllElements.Count == 0 || Camera.MaxEndTime - 500 <= Clock<int>.Read(AudioEngine.CurrentTime))
                {
                    if (IsHealthDraining || this is MultiplayerRoom2)
                        CompleteMap();
                }
            }

            if (StoryboardController.WasPlaying && StoryboardController.CurrentBreak != null && Clock<int>.Read(AudioEngine.CurrentTime) > Beatmap.HitObjects[0].StartTime && !IsBreakActive)
            {
                // A break starts only when no hit object is still pending. A rank shows for breaks
                // over 5000 ms with combo above 5, and arrows for breaks over 2880 ms.
                if (Beatmap.HitObjects.Find(new Predicate<HitObject>(IsPendingHitObject)) == null)
                {
                    ApplyEnabledState();
                    Health.ResetPlaybackState();
                    IsBreakActive = true;

                    if (StoryboardController.CurrentBreak.Length > 5000 && ActiveMods.CurrentCombo > 5 && !IsPaused && !IsAutopilotEnabled)
                        ShowBreakRank();

                    if (StoryboardController.CurrentBreak.Length > 2880 && !IsHealthDraining && !ExitRequested)
                        ShowBreakArrows();
                }
            }
            else if (!StoryboardController.WasPlaying && Health.GameplayClock.GameContext2.Opacity == 0f && !IsHealthDraining && !ExitRequested && IsBreakActive)
            {
                // The break ends once the controller stops and the context opacity is back at 0.
                IsBreakActive = false;
                Health.ResetTimingState();
            }
        }

        UpdatePassFail();

        if (!StoryboardController.WasPlaying && !IsHealthDraining)
            Health.GameplayClock.Update();

        // Every 3000 ms of host time, a positive int Tag is set to -1 and a status refresh starts
        // on a new thread; the -1 stops repeat starts until Tag turns positive again.
        if (GameHost.Time - lastComboSeen > 3000)
        {
            lastComboSeen = GameHost.Time;
            if (GameHost.MainWindow.Tag != null && (int)GameHost.MainWindow.Tag > 0)
            {
                GameHost.MainWindow.Tag = -1;
                new Thread(new ThreadStart(RefreshUserStatus)).Start();
            }
        }

        base.Update();

        // When the spectator replay reaches ScoreFrameIndex, more frames are requested, and the
        // index is set to -1 so the request goes out only once.
        if (InputState.IsSpectatorReplay && InputState.ReplayFrameIndex == SpectatorManager.ScoreFrameIndex)
        {
            RequestMoreFrames();
            SpectatorManager.ScoreFrameIndex = -1;
        }

        // IsHudVisible is cleared at the end of every frame that gets this far.
        IsHudVisible = false;
    }
}
