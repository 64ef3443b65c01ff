/*
 * Runs a spinner hit object: the player circles the cursor around a disc while holding a button,
 * and rotations are counted toward a total set by the spinner's length. CheckTap turns cursor
 * movement into an angle delta and a target velocity, then calls ProcessSpins. UpdateState eases
 * the disc's velocity toward that target, rotates the disc and turns the accumulated rotation into
 * a step number. ProcessSpins counts each change of that step as one rotation and yields spin or
 * bonus results, and EvaluateHit grades the final count. The constructor must run CreateSprites,
 * then RefreshTransforms, then InitializeSprites, and RefreshTransforms runs again whenever the
 * timing changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using osu_common;
using osu.GameplayElements.HitObjects;
using osu.Graphics.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Un4seen.Bass;

class Spinner : HoldObjectBase
{
    protected bool useAlternateSprite;
    Random random;
    protected AnimatedSprite2 scaleSprite;
    protected AnimatedSprite2 topLeftSprite;
    protected AnimatedSprite2 burstSprite;
    protected AnimatedSprite2 hintSprite;
    protected TextSprite2 rpmText;
    protected AnimatedSprite2 spinnerMeter;
    protected AnimatedSprite2 glowSprite;
    protected Transformation rotationTransform;
    int updateCount;
    double lastAngle;
    /// <summary>
    /// Step value seen on the previous ProcessSpins call; any difference from spinStep counts as
    /// one rotation.
    /// </summary>
    int lastSpinStep = 0;
    double acceleration;
    bool clearShown;
    internal int spinStep;
    internal int requiredSpins;
    double rpm;
    internal int rotationCount;
    bool glowFaded = false;
    protected AnimatedSprite2 bonusText;
    protected AnimatedSprite2 spinnerDisc;
    /// <summary>
    /// Disc angular velocity in radians per millisecond, kept within ±0.05 by UpdateState.
    /// </summary>
    internal double spinVelocity = 0.0;
    /// <summary>
    /// Velocity the disc eases toward, set from cursor movement in CheckTap.
    /// </summary>
    protected double targetVelocity = 0;
    /// <summary>
    /// Number of consecutive CheckTap calls with no angle change.
    /// </summary>
    int idleCount;
    /// <summary>
    /// Radius sampling stays on until five batches have been checked or one steady batch has been
    /// reported.
    /// </summary>
    bool checkRadius;
    List<float> radiusSamples;
    const int RadiusSampleCount = 20;
    const float RadiusTolerance = 1.0f;
    /// <summary>
    /// Milliseconds per frame at 60 fps, about 16.67. Velocities are treated as one frame's
    /// movement per update.
    /// </summary>
    const double FrameLength = 1000d / 60d;
    float averageRadius;
    float radiusSum;
    int radiusChecks;

    const int CursorClampRadius = 666;

    const int SpinnerTypeId = 4;

    const int SpinnerVersion = 1;

    /// <summary>
    /// Vertical origin of the spinner layout. CreateSprites lowers it to 29 on widescreen before
    /// any sprite uses it.
    /// </summary>
    protected int baseY = 45;

    internal Spinner(int startTime, int endTime, HitObjectSoundType soundType)
        : base(startTime, endTime, soundType)
    {
        // RefreshTransforms clears the transformations of every sprite already in
        // SpriteCollection. InitializeSprites runs after it, so the glow and burst sprites keep
        // their own fades at construction.
        CreateSprites();
        RefreshTransforms();
        InitializeSprites();
        checkRadius = true;
        radiusSamples = new List<float>(RadiusSampleCount);
        random = new Random();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void InitializeSprites()
    {
        if (GameHost.CurrentMode == GameMode.Play)
        {
            // The glow fades in over the second half of the pre-empt window. It fades out over the
            // last 400 ms, or over the whole spinner if that is shorter.
            glowSprite = new AnimatedSprite2(SkinManager.LoadTexture("dgp", true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(320, baseY + 335), SpriteManager3.NormalizeTime(StartTime + 2), false, Color.White);
            glowSprite.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, StartTime - (BeatmapData.PreEmptTime / 2), StartTime));
            glowSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, EndTime - Math.Min(400, EndTime - StartTime), EndTime));
            SpriteCollection.Add(glowSprite);
            burstSprite = new AnimatedSprite2(SkinManager.LoadTexture("dgq", true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(320, baseY + 115), SpriteManager3.NormalizeTime(StartTime + 3), false, Color.White);
            // Transparent for the spinner's whole length. UpdateState replaces this with a burst
            // once the required spins are reached.
            burstSprite.transformations.Add(new Transformation(TransformationType.Fade, 0, 0, StartTime, EndTime));
            SpriteCollection.Add(burstSprite);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void CreateSprites()
    {
        if (GameHost.IsWidescreen)
        {
            // With the default of 45, the layout origin moves up to 29.
            baseY = baseY - 16;
        }

        // SpunOut, or autopilot, spins automatically, so the spinner is drawn gray to show this.
        // Otherwise it is drawn white.
        Color skinColour = GameHost.CurrentMode == GameMode.Play && (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.SpunOut) || GameplayComponent.IsAutopilotEnabled) ? (Color.Gray) : (Color.White);
        SkinTexture spinWaitTexture;
        if (GameHost.CurrentMode == GameMode.Play && SkinManager.Current.ShowLetterbox)
        {
            AnimatedSprite2 bar = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(0, 0), SpriteManager3.NormalizeTime(StartTime - 1), false, Color.Black);
            bar.scaleValue = 1.6f;
            bar.isCulledOnScreen = true;
            // The top black bar covers everything above baseY. On widescreen a second bar covers
            // from y 461 to the bottom, 19 units high.
            bar.Scale = new Vector2(640, baseY);
            SpriteCollection.Add(bar);
            if (GameHost.IsWidescreen)
            {
                bar = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(0, 461), SpriteManager3.NormalizeTime(StartTime - 1), false, Color.Black);
                bar.scaleValue = 1.6f;
                bar.isCulledOnScreen = true;
                bar.Scale = new Vector2(640, 19);
                SpriteCollection.Add(bar);
            }
        }

        SkinTexture backgroundTexture = SkinManager.LoadTexture("lighting", true, true, true, SkinSource.Beatmap);
        if (backgroundTexture == null)
        {
            // A beatmap-supplied lighting texture takes priority. The skin texture is only a
            // fallback.
            backgroundTexture = SkinManager.LoadTexture("dgr", true, false, true, SkinSource.All);
        }
        topLeftSprite = new AnimatedSprite2(backgroundTexture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(0, baseY), SpriteManager3.NormalizeTime(StartTime - 1), false, skinColour);
        SpriteCollection.Add(topLeftSprite);

        spinnerDisc = new AnimatedSprite2(SkinManager.LoadTexture("dgs", true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(320, baseY + 219), SpriteManager3.NormalizeTime(StartTime), false, skinColour);
        SpriteCollection.Add(spinnerDisc);

        spinnerMeter = new AnimatedSprite2(SkinManager.LoadTexture("dgt", true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(0, baseY), SpriteManager3.NormalizeTime(StartTime + 1), false, skinColour);
        // Zero height leaves the meter empty until UpdateMeter sizes it.
        spinnerMeter.layoutHeight = 0;
        SpriteCollection.Add(spinnerMeter);
        if (GameHost.CurrentMode == GameMode.Play)
        {
            hintSprite = new AnimatedSprite2(SkinManager.LoadTexture("dgu", true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(233, 445), SpriteManager3.NormalizeTime(StartTime + 3), false, skinColour);
            rpmText = new TextSprite2("", SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopRight, RestartTarget.Audio, new Vector2(400, 448), SpriteManager3.NormalizeTime(StartTime + 4), false, skinColour);
            rpmText.scaleValue = 0.9f;
            SpriteCollection.Add(rpmText);
            SpriteCollection.Add(hintSprite);
        }

        spinWaitTexture = SkinManager.LoadTexture("spinner-spinwait", true, true, true, SkinSource.All);
        // The alternate sprite is chosen by the skin flag or by the presence of a spin-wait
        // texture. It changes both the tint and the scale range used in RefreshTransforms.
        useAlternateSprite = SkinManager.UseNewSpinner || spinWaitTexture != null;
        if (useAlternateSprite)
        {
            scaleSprite = new AnimatedSprite2(SkinManager.LoadTexture("dhk", true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(320, baseY + 219), SpriteManager3.NormalizeTime(StartTime + 2), false, skinColour);
        }
        else
        {
            scaleSprite = new AnimatedSprite2(SkinManager.LoadTexture("dhk", true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(320, baseY + 219), SpriteManager3.NormalizeTime(StartTime + 2), false,
                SkinManager.GetColour("spinner-spinfast", true));
        }
        // Under Hidden the shrinking sprite is created and animated but never added for drawing.
        if (GameplayComponent.ActiveMods == null || !ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Hidden))
        {
            SpriteCollection.Add(scaleSprite);
        }
        bonusText = new TextSprite2("", SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(320, baseY + 299), SpriteManager3.NormalizeTime(StartTime + 3), false, skinColour);
        SpriteCollection.Add(bonusText);
    }

    public override int ComboNumber
    {
        get
        {
            // A spinner always reports combo number 1, and the setter discards any value.
            return 1;
        }
        set
        {
        }
    }

    public override Vector2 EndPosition
    {
        get
        {
            // A spinner does not move, so its end position is the same as its start position.
            return Position;
        }
        set
        {
            Position = value;
        }
    }

    internal override bool IsWithinDisplayWindow
    {
        get
        {
            // Visible from the start of the pre-empt window through EndTime, with both ends
            // inclusive.
            return (Clock<int>.Read(AudioEngine.CurrentTime) >= StartTime - BeatmapData.PreEmptTime && Clock<int>.Read(AudioEngine.CurrentTime) <= EndTime);
        }
    }

    internal override void SetEndTime(int time)
    {
        // The end time is clamped so the spinner is never shorter than zero length. The required
        // spins and acceleration are then recomputed from the new duration.
        EndTime = Math.Max(StartTime, time);
        RefreshTransforms();
    }

    protected virtual Transformation FadeInTransform
    {
        get
        {
            return new Transformation(TransformationType.Fade, 0, 1, StartTime - BeatmapData.PreEmptTime, StartTime);
        }
    }

    protected virtual void RefreshTransforms()
    {
        foreach (AnimatedSprite2 s in SpriteCollection)
        {
            // Sprites whose Lifetime is -5 keep their existing transformations. Every other sprite
            // fades in over the pre-empt window and fades out over FadeOutTime after EndTime.
            if (s.Lifetime != -5)
            {
                s.transformations.Clear();
                s.transformations.Add(FadeInTransform);
                s.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, EndTime, EndTime + BeatmapData.FadeOutTime));
            }
        }
        if (useAlternateSprite)
        {
            // The shrinking sprite scales from 1.86 (alternate) or 6.0 (classic) down to 0.1
            // across the spinner's duration.
            scaleSprite.transformations.Add(new Transformation(TransformationType.Scale, 1.86f, 0.1f, StartTime, EndTime));
        }
        else
        {
            scaleSprite.transformations.Add(new Transformation(TransformationType.Scale, 6.0f, 0.1f, StartTime, EndTime));
        }
        // The rotation transform starts at zero. Edit mode sets its end angle, and play mode
        // removes it from the disc so the disc can be rotated by hand.
        rotationTransform = new Transformation(TransformationType.Rotation, 0, 0, StartTime, EndTime);
        spinnerDisc.transformations.Add(rotationTransform);
        if (rpmText != null)
        {
            // The RPM text and hint slide up 50 units into place while fading in.
            rpmText.transformations.Add(new Transformation(rpmText.Position + new Vector2(0, 50), rpmText.Position, StartTime - BeatmapData.PreEmptTime, StartTime, FadeDirection.In));
        }
        if (hintSprite != null)
        {
            hintSprite.transformations.Add(new Transformation(hintSprite.Position + new Vector2(0, 50), hintSprite.Position, StartTime - BeatmapData.PreEmptTime, StartTime, FadeDirection.In));
        }
        spinStep = 0;
        // For example, a 3000 ms spinner with a rotation ratio of 3 needs (int)(3 × 3) = 9
        // rotations.
        requiredSpins = (int)((EndTime - StartTime) / 1000f * BeatmapData.SpinnerRotationRatio);
        // Shorter spinners accelerate faster. At 5000 ms or longer the value is 0.00008, about
        // 0.0013 rad/ms gained per update, so reaching the 0.05 cap takes roughly 37 updates. At
        // 1000 ms the value is 0.00208, about 0.035 per update.
        acceleration = 0.00008 + Math.Max(0, (5000 - (EndTime - StartTime)) / 1000.0 / 2000.0);
    }

    internal override void ResetState()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void UpdateState()
    {
        // Does nothing once the spinner is graded, while the game is inactive, or before
        // StartTime.
        if (isHitFinished || !InputState.GameActive || Clock<int>.Read(AudioEngine.CurrentTime) < StartTime)
            return;

        updateCount++;
        // This is an exponential average, 90% old and 10% new. |v| × FrameLength × 60 is radians
        // per second, dividing by 2π gives revolutions per second, and multiplying by 60 gives
        // RPM. For example, the capped 0.05 rad/ms settles at about 477 RPM.
        rpm = rpm * 0.9 + 0.1 * (Math.Abs(spinVelocity) * FrameLength * 60.0) / (2 * Math.PI) * 60.0;
        if (rpmText != null)
        {
            rpmText.Text = String.Format("{0:0}", rpm);
        }

        // The percentage of required rotations done drives the meter, which UpdateMeter caps at
        // 99.
        UpdateMeter((int)((float)rotationCount / requiredSpins * 100));

        if (GameHost.CurrentMode == GameMode.Edit)
        {
            // In the editor the disc animates through requiredSpins half-turns over the duration,
            // and the step follows time instead of input.
            rotationTransform.EndFloat = (float)(requiredSpins * Math.PI);
            spinStep = (int)((Clock<int>.Read(AudioEngine.CurrentTime) - StartTime) / 1000f * BeatmapData.SpinnerRotationRatio);
        }
        else if (Clock<int>.Read(AudioEngine.CurrentTime) < EndTime && Clock<int>.Read(AudioEngine.CurrentTime) > StartTime && !GameplayComponent.ShowHitErrors)
        {
            // The scripted rotation would override the manual angle set below, so it is removed on
            // the first active frame.
            if (spinnerDisc.transformations.Contains(rotationTransform))
                spinnerDisc.transformations.Remove(rotationTransform);

            double step = acceleration * FrameLength;
            // By operator precedence, autopilot forces the fixed 0.03 rad/ms even outside play
            // mode, while SpunOut only forces it in play mode.
            if (GameHost.CurrentMode == GameMode.Play && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.SpunOut) || GameplayComponent.IsAutopilotEnabled)
            {
                spinVelocity = 0.03;
            }
            else if (targetVelocity > spinVelocity)
            {
                // Velocity moves toward the target by at most one step per update. While paused, a
                // velocity on the opposite side of zero recovers at a quarter step.
                spinVelocity += Math.Min(targetVelocity * 1 - spinVelocity, spinVelocity < 0 && GameplayComponent.IsPaused ? step / 4 : step);
            }
            else
            {
                spinVelocity += Math.Max(targetVelocity * 1 - spinVelocity, spinVelocity > 0 && GameplayComponent.IsPaused ? -step / 4 : -step);
            }

            spinVelocity = Math.Max(-0.05, Math.Min(spinVelocity, 0.05));

            // One update advances the disc by one frame's worth of rotation.
            spinnerDisc.rotation = spinnerDisc.rotation + (float)(spinVelocity * FrameLength);
            if (spinVelocity != 0)
            {
                PlaySpinSound();
            }
            else
            {
                PauseSounds();
            }

            if (GameHost.CurrentMode == GameMode.Play && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.DoubleTime))
            {
                spinStep = (int)(spinnerDisc.rotation / (Math.PI) * 1.5);
            }
            else if (GameHost.CurrentMode == GameMode.Play && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HalfTime))
            {
                spinStep = (int)(spinnerDisc.rotation / (Math.PI) * 0.75);
            }
            else
            {
                // Each π radians of accumulated rotation is one step. Under DoubleTime a step
                // takes 2π/3 radians, and under HalfTime 4π/3 radians.
                spinStep = (int)(spinnerDisc.rotation / ((Math.PI)));
            }
        }

        // This runs once, when the required count is first reached. The glow fades out, and the
        // burst fades in over up to 400 ms while scaling 2→0.8→1, with every stage capped at
        // EndTime, and it fades out in the final 50 ms.
        if (rotationCount >= requiredSpins && !clearShown)
        {
            clearShown = true;

            if (glowSprite != null)
            {
                glowSprite.FadeOut(100);

                burstSprite.transformations.Clear();
                burstSprite.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, Clock<int>.Read(AudioEngine.CurrentTime), Math.Min(EndTime, Clock<int>.Read(AudioEngine.CurrentTime) + 400), FadeDirection.In));
                burstSprite.transformations.Add(new Transformation(TransformationType.Scale, 2f, 0.8f, Clock<int>.Read(AudioEngine.CurrentTime), Math.Min(EndTime, Clock<int>.Read(AudioEngine.CurrentTime) + 240), FadeDirection.In));
                burstSprite.transformations.Add(new Transformation(TransformationType.Scale, 0.8f, 1f, Math.Min(EndTime, Clock<int>.Read(AudioEngine.CurrentTime) + 240), Math.Min(EndTime, Clock<int>.Read(AudioEngine.CurrentTime) + 400), FadeDirection.None));
                burstSprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0, EndTime - 50, EndTime));
            }
        }

        // The glow fades out after the first counted rotation, but not within the first 500 ms of
        // the spinner.
        if (rotationCount > 0 && !glowFaded)
        {
            if (glowSprite != null && Clock<int>.Read(AudioEngine.CurrentTime) > StartTime + 500)
            {
                glowSprite.FadeOut(300);
                glowFaded = true;
            }
        }
    }

    void PlaySpinSound()
    {
        if (SkinManager.Current.SpinnerFrequencyModulate)
        {
            // Pitch rises with progress: 20000 at zero, 40000 at half, 60000 when complete. It is
            // capped at 100000, reached at 4× the required count.
            Bass.BASS_ChannelSetAttribute(AudioEngine.SpinnerChannel, BASSAttribute.BASS_ATTRIB_FREQ, (float)Math.Min(100000, 20000 + (int)(40000f * ((float)rotationCount / requiredSpins))));
        }
        if (!AudioEngine.IsPlaying(AudioEngine.SpinnerChannel))
        {
            Bass.BASS_ChannelPlay(AudioEngine.SpinnerChannel, false);
        }
        // Volume is re-applied on every call, so changes to the global volume take effect during a
        // spin.
        Bass.BASS_ChannelSetAttribute(AudioEngine.SpinnerChannel, BASSAttribute.BASS_ATTRIB_VOL, AudioEngine.Volume / 100.0f);
    }

    internal override void PauseSounds()
    {
        Bass.BASS_ChannelPause(AudioEngine.SpinnerChannel);
    }

    void UpdateMeter(int vol)
    {
        // The percentage is split into a tens digit (the number of lit segments) and a ones digit.
        // The ones digit sets the chance of lighting one more segment, which makes the top segment
        // flicker. For example, 47% lights 5 segments 70% of the time and 4 otherwise. With
        // SpinnerNoBlink it always lights 5.
        vol = Math.Min(99, vol);
        int ones = vol % 10;
        int hundreds = vol / 10;

        if (SkinManager.Current.SpinnerNoBlink || random.NextDouble() < ones / 10f)
        {
            hundreds += 1;
        }

        if (spinnerMeter != null)
        {
            // The meter is cropped from the top so only the lower segments show. 69.2 is 1.6 ×
            // 43.25, so the layout values are the position values scaled by 1.6.
            spinnerMeter.offsetY = (int)(69.2 * (10 - hundreds));
            spinnerMeter.layoutHeight = (int)(69.2 * (hundreds));
            spinnerMeter.Position.Y = (float)(baseY + (43.25) * (10 - hundreds));
            spinnerMeter.textureHeight = (int)(43.25 * (10 - hundreds));
        }
    }

    internal override void ApplyColour(Color color, bool feed = true)
    {
    }

    internal override HitResult EvaluateHit()
    {
        PauseSounds();
        isHitFinished = true;
        HitResult returnType = HitResult.Miss;

        // For example, with 9 required: 11 or more gives 300, 10 gives 100, exactly 9 gives 50,
        // and fewer is a miss.
        if (rotationCount > requiredSpins + 1)
        {
            returnType = HitResult.Hit300;
        }
        else if (rotationCount > requiredSpins)
        {
            returnType = HitResult.Hit100;
        }
        else if (rotationCount > requiredSpins - 1)
        {
            returnType = HitResult.Hit50;
        }

        // The hit sound plays only for a result whose numeric value is positive.
        if ((int)returnType > 0)
        {
            PlayHitSound();
        }

        return returnType;
    }

    internal override HitObject Clone()
    {
        // Only the timing, sound and sample settings are copied. The copy starts with no spin
        // progress.
        HitObject copy = new Spinner(StartTime, EndTime, SoundType);

        copy.SampleSet = SampleSet;
        copy.NewCombo = NewCombo;
        copy.SampleSetAdditions = SampleSetAdditions;
        copy.CustomSampleIndex = CustomSampleIndex;
        return copy;
    }

    internal override void FadeLabelIn()
    {
        // The label tint is cleared back to plain white, not to the gray used under SpunOut or
        // autopilot.
        spinnerDisc.Colour = Color.BlueViolet;
    }

    internal override void FadeLabelOut()
    {
        spinnerDisc.Colour = Color.White;
    }

    internal override void SetStartTime(int time)
    {
        // Both ends shift by the same amount, so the duration is kept. For example, 1000–4000
        // moved to 1500 becomes 1500–4500.
        int offset = time - StartTime;
        StartTime += offset;
        SetEndTime(EndTime + offset);
    }

    internal override void SetPosition(Vector2 newPosition)
    {
    }

    internal override HitResult CheckTap(Vector2 mousePosition)
    {
        if (!InputState.GameActive)
            return HitResult.Ignore;

        // The angle is measured around the disc's on-screen centre.
        Vector2 diff = mousePosition - spinnerDisc.Offset;
        double angle = Math.Atan2(diff.Y, diff.X);
        // The squared distance is what gets passed on, so the radius check works on squared
        // values.
        float radiusSquared = diff.LengthSquared();

        double du = angle - lastAngle;

        CheckSpinRadius(radiusSquared);

        // This unwraps the jump across ±π. For example, going from 3.1 to -3.1 gives a raw delta
        // of -6.2, which becomes 2π - 6.2 ≈ 0.083, a small forward move.
        if (angle - lastAngle < -Math.PI)
        {
            du = 2 * Math.PI + angle - lastAngle;
        }
        else if (lastAngle - angle < -Math.PI)
        {
            du = -2 * Math.PI - lastAngle + angle;
        }

        if (du == 0)
        {
            // The first idle call cuts the target velocity to a third, and later idle calls set it
            // to zero, so a single missed movement does not stop the disc dead.
            if (idleCount++ < 1)
            {
                targetVelocity /= 3;
            }
            else
            {
                targetVelocity = 0;
            }
        }
        else
        {
            idleCount = 0;

            if (!GameplayComponent.IsPaused
                && ((InputState.LeftButton == ButtonState.Released && InputState.RightButton == ButtonState.Released)
                    || (Clock<int>.Read(AudioEngine.CurrentTime) < StartTime || Clock<int>.Read(AudioEngine.CurrentTime) > EndTime)))
            {
                // Movement counts only while a button is held inside the spinner's time window.
                // Pausing bypasses this check.
                du = 0;
            }
            else
            {
                double distance = Vector2.Distance(mousePosition, spinnerDisc.Offset);
                // In windowed mode without cursor lock, a cursor farther than WindowRatio × 333
                // from the centre is pulled back onto that circle along the same direction.
                if (distance > GameHost.WindowRatio * 666f / 2f && !ConfigManager.LockCursor && !GameHost.GraphicsManager.IsFullScreen)
                {
                    Vector2 cursorTarget = spinnerDisc.Offset + diff * (float)(GameHost.WindowRatio * 666f / 2f / distance);
                    CursorManager.Target = cursorTarget;
                    InputManager.MousePosition = new Point((int)cursorTarget.X, (int)cursorTarget.Y);
                    Mouse.SetPosition((int)cursorTarget.X, (int)cursorTarget.Y);
                }
            }

            // A delta of π or more has no clear direction, so it gives zero target velocity.
            // Otherwise the delta is treated as one frame's movement.
            if (Math.Abs(du) < Math.PI && GameHost.SpeedFactor > 0)
            {
                targetVelocity = du / FrameLength;
            }
            else
            {
                targetVelocity = 0;
            }
        }

        // The angle is stored even when the delta was zeroed, so the next delta is measured from
        // the current position.
        lastAngle = angle;
        return ProcessSpins();
    }

    internal HitResult ProcessSpins()
    {
        HitResult returnType = HitResult.Ignore;
        // Each call counts at most one rotation, however far or in whichever direction the step
        // changed.
        if (spinStep != lastSpinStep)
        {
            rotationCount++;

            if (SkinManager.Current.SpinnerFrequencyModulate)
            {
                Bass.BASS_ChannelSetAttribute(AudioEngine.SpinnerChannel, BASSAttribute.BASS_ATTRIB_FREQ, (float)Math.Min(100000, 20000 + (int)(40000f * ((float)rotationCount / requiredSpins))));
            }

            // Bonus spins start beyond required + 3 and come on every second extra rotation. At
            // required + 5 the text shows 1000, at required + 7 it shows 2000, and so on.
            if (rotationCount > requiredSpins + 3 && (rotationCount - (requiredSpins + 3)) % 2 == 0)
            {
                returnType = HitResult.SpinnerBonus;
                AudioEngine.PlaySample(AudioEngine.SpinnerBonusSample, AudioEngine.Volume);

                bonusText.Text = (1000 * (rotationCount - (requiredSpins + 3)) / 2).ToString();
                bonusText.transformations.Clear();
                bonusText.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 800));
                bonusText.transformations.Add(new Transformation(TransformationType.Scale, 1.28f, 2.0f, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 800));
                bonusText.transformations[0].Easing = FadeDirection.In;
                bonusText.transformations[1].Easing = FadeDirection.In;
                // A zero-opacity fade at EndTime + 800 keeps the bonus text hidden after the
                // spinner ends.
                bonusText.transformations.Add(new Transformation(TransformationType.Fade, 0, 0, EndTime + 800, EndTime + 800));
            }
            else if (rotationCount > 1 && rotationCount % 2 == 0)
            {
                returnType = HitResult.SpinnerSpinPoints;
            }
            else if (rotationCount > 1)
            {
                returnType = HitResult.SpinnerSpin;
            }
        }
        lastSpinStep = spinStep;
        return returnType;
    }

    void CheckSpinRadius(float radius)
    {
        if (!checkRadius)
            return;

        // Samples are taken only at a squared distance of at least 100 (10 units from the centre)
        // and at 450 RPM or more.
        if (radius < 100 || rpm < 30 * 15) return;

        if (radiusSamples.Count == RadiusSampleCount)
        {
            radiusSum -= radiusSamples[0];
            radiusSamples.RemoveAt(0);
        }

        radiusSum += radius;
        radiusSamples.Add(radius);

        // A full batch is 20 samples. The batch is checked against its own average and then
        // discarded.
        if (radiusSamples.Count < RadiusSampleCount)
        {
            return;
        }

        averageRadius = radiusSum / radiusSamples.Count;

        int matching = 0;
        for (int i = 0; i < RadiusSampleCount; i++)
        {
            // The 1.0 tolerance applies to squared distances.
            if (Math.Abs(radiusSamples[i] - averageRadius) < 1.0f)
            {
                matching++;
            }
        }

        radiusSamples.Clear();
        radiusSum = 0;
        radiusChecks++;
        // Sampling stops after five checked batches, or as soon as all 20 samples in one batch lie
        // within tolerance of the average, which is reported once to the gameplay component.
        if (radiusChecks >= 5)
        {
            checkRadius = false;
        }

        if (matching == RadiusSampleCount)
        {
            GameplayComponent.Instance.ReportSteadySpin();
            checkRadius = false;
        }
    }
}
