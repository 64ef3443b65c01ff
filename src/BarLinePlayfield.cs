/*
 * Lays out a horizontally scrolling playfield. UpdateState writes a 1.4× slider multiplier and
 * ruleset version into the selected beatmap entry, runs the base update, then sets draw sizes, hit
 * windows and dashTime. ApplyHitObject stretches each drum roll and either replaces it with a run
 * of hit circles or hands it to the base handling. LayoutBars moves each object to a fixed centre
 * and adds a slide-in from the right and a slide-out to the left, then generates bar lines from
 * the audio timing points. Judgement sprites get their own entrance and hit animations timed from
 * the current audio time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using osu.Audio;
using osu.Graphics.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

internal class BarLinePlayfield : BeatmapData
{
    /// <summary>
    /// Every hit object and bar line is placed here before its scroll transforms are built, and its
    /// slide-in starts travelDistance to the right of it.
    /// </summary>
    internal static Vector2 CentrePosition = new Vector2(160, 125);

    protected override bool ShowsComboCounter { get { return false; } }
    protected override bool ShowsJudgementText { get { return false; } }
    protected override bool ShowsHitBurst { get { return false; } }

    internal BarLinePlayfield()
    {
        
    }

    internal override HitObjectFactory CreateHitFactory()
    {
        return new TaikoHitFactory(this);
    }

    internal override void UpdateState(bool reload, bool restart)
    {
        // These writes change the shared selected beatmap entry before the base update runs. Each
        // call multiplies the slider multiplier by 1.4 again.
        BeatmapLibrary.SelectedBeatmapEntry.RulesetVersion = 2;
        BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier *= 1.4f;
        
        base.UpdateState(reload, restart);

        // drawHeight is 1.42/8 of the window height, e.g. a 600 px window gives 106.5; the
        // playfield middle and distance multiplier are derived from it.
        drawHeight = GameHost.WindowHeight / 8f * 1.42f;
        playfieldMiddle = drawHeight / 2f / GameHost.GamefieldHeight;
        playfieldDistanceMultiplier = drawHeight / BeatmapData.SliderTickSpacing; 
        // Three hit windows come from overall difficulty, widest for holding and narrowest for the
        // hard window, each truncated to whole milliseconds.
        hitHoldingTolerance = (int)BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 135, 95, 70);
        hitTolerance = (int)BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 120, 80, 50);
        hitHardTolerance = (int)BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 50, 35, 20);
        // dashTime is inversely proportional to the slider velocity at time zero.
        dashTime = (int)(600d / SliderVelocityAt(0) / 0.6000000238418579 * 1000d);
    }

    protected override void ApplyHitObject(SliderObjectBase slider)
    {
        // This is a plain cast, so a slider that is not a DrumRollObject throws
        // InvalidCastException.
        DrumRollObject drumRoll = (DrumRollObject)slider;
        // The length is stretched in place, and LayoutBars later adds this stretched length to the
        // scroll-out travel.
        drumRoll.PixelLength *= 1.4f;
        double distance = drumRoll.PixelLength;
        distance *= drumRoll.RepeatCount;
        double velocity = ScoringPointDistance * BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate;
        double beatLength = AudioEngine.BeatLengthAt(drumRoll.StartTime, true);
        // The end time is the total distance divided by the distance per beat, times the beat
        // length. For example, 280 px, one repeat, 140 px per beat and 500 ms beats end 1000 ms
        // after the start.
        drumRoll.EndTime = drumRoll.StartTime + (int)(distance / velocity * beatLength);

        double sliderVelocity = SliderVelocityAt(drumRoll.StartTime);
        // The beat length is looked up again with its flag set by whether the format version is
        // below 8, so ticks can use a different beat length from the end-time step.
        beatLength = AudioEngine.BeatLengthAt(drumRoll.StartTime, BeatmapLibrary.SelectedBeatmapEntry.FormatVersion < 8);
        // Tick spacing is one tick-rate step of a beat, capped at one span's duration so that a
        // short roll still gets a tick at its start and at its end.
        double tickSpacing = Math.Min(beatLength / BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate, (double)(drumRoll.EndTime - drumRoll.StartTime) / drumRoll.RepeatCount);

        // Outside Taiko mode, a roll that would take less than two beats at the current slider
        // velocity becomes individual hit circles and skips the base handling.
        if (BeatmapLibrary.SelectedBeatmapEntry.Mode != PlayModes.Taiko && distance / sliderVelocity * 1000d < 2d * beatLength)
        {
            int soundIndex = 0;
            // The spacing/8 slack keeps a tick that falls on the end time even when the summed t
            // drifts slightly past it.
            for (double t = drumRoll.StartTime; t <= drumRoll.EndTime + tickSpacing / 8d; t += tickSpacing)
            {
                HitJudgementBase circle;
                if (drumRoll.UsesDefaultSamples)
                {
                    circle = HitFactory.CreateHitCircle(Vector2.Zero, (int)t, false, drumRoll.SoundType, 0, SampleSet.None, SampleSet.None);
                }
                else
                {
                    circle = HitFactory.CreateHitCircle(Vector2.Zero, (int)t, false, drumRoll.SoundTypes[soundIndex], 0, SampleSet.None, SampleSet.None);
                    // Per-tick sounds cycle through SoundTypes and wrap back to the first entry
                    // after the last.
                    soundIndex = (soundIndex + 1) % drumRoll.SoundTypes.Count;
                }
                Add(circle, false);
            }
            return;
        }

        base.ApplyHitObject(drumRoll);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void LayoutBars()
    {
        // In editor mode no scroll transforms or bar lines are built.
        if (GameHost.CurrentMode == GameMode.Edit)
            return;

        // An empty list returns here, before HitObjects[HitObjectCount - 1] is read further down.
        HitObjectCount = HitObjects.Count;
        if (HitObjectCount == 0)
            return;

        Vector2 centre = CentrePosition;
        int travelDistance = GameHost.PlayfieldWidth - 40;
        double speedMultiplier = 1d;

        // Hidden without HardRock narrows both the travel distance and the sprite view rectangle.
        bool narrowPlayfield = ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Hidden) && !ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock);
        if (narrowPlayfield)
        {
            travelDistance = GameHost.NarrowPlayfieldWidth - 40;
            SpriteManager.SetViewRect(new Rectangle(0, 0, GameHost.NarrowPlayfieldWidth, GameHost.NarrowPlayfieldHeight));
        }

        // HardRock speeds scrolling by 1.4 times the full-to-narrow width ratio, and Easy slows it
        // to 0.8. The narrow view never combines with HardRock, because narrowPlayfield excludes
        // it.
        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock))
            speedMultiplier *= 1.4f * GameHost.PlayfieldWidth / GameHost.NarrowPlayfieldWidth;
        else if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
            speedMultiplier *= 0.8f;

        for (int i = 0; i < HitObjectCount; i++)
        {
            HitObject h = HitObjects[i];
            h.TranslateTo(centre);

            // Objects exit 300 px left of the centre, plus a drum roll's pixel length so that its
            // whole body scrolls off.
            double travel = 300d;
            double velocity = SliderVelocityAt(h.StartTime) * speedMultiplier;

            DrumRollObject drumRoll = h as DrumRollObject;
            if (drumRoll != null)
            {
                drumRoll.RebuildSprites(true, speedMultiplier);
                travel += drumRoll.PixelLength;
            }

            // Velocity is in pixels per second. For example, 600 px of travel at 1200 px/s gives a
            // 500 ms preempt and a 250 ms exitTime.
            int preempt = (int)(travelDistance / velocity * 1000d);
            int exitTime = (int)(300d / velocity * 1000d);

            SpinnerHitObject spinner = h as SpinnerHitObject;
            if (spinner != null)
            {
                AnimatedSprite2 sprite = spinner.SpinnerSprite;
                // Spinners slide in like the other objects, but at StartTime they move to
                // (256,196), scale up threefold and fade out over 200 ms.
                sprite.transformations.Add(new Transformation(new Vector2(sprite.Position.X + travelDistance, sprite.Position.Y), new Vector2(sprite.Position.X, sprite.Position.Y), h.StartTime - preempt, h.StartTime));
                sprite.transformations.Add(new Transformation(new Vector2(sprite.Position.X, sprite.Position.Y), new Vector2(256f, 196f), h.StartTime, h.StartTime + 200));
                sprite.transformations.Add(new Transformation(TransformationType.Scale, 1f, 3f, h.StartTime, h.StartTime + 200, FadeDirection.In));
                sprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, h.StartTime, h.StartTime + 200));
            }
            else
            {
                for (int j = 0; j < h.SpriteCollection.Count; j++)
                {
                    AnimatedSprite2 sprite = h.SpriteCollection[j];
                    sprite.transformations.Add(new Transformation(new Vector2(sprite.Position.X + travelDistance, sprite.Position.Y), new Vector2(sprite.Position.X, sprite.Position.Y), h.StartTime - preempt, h.StartTime));
                    // The scroll-out runs from StartTime to EndTime plus exitTime, so a longer
                    // object covers the same travel more slowly.
                    sprite.transformations.Add(new Transformation(new Vector2(sprite.Position.X, sprite.Position.Y), new Vector2(sprite.Position.X - (float)travel, sprite.Position.Y), h.StartTime, h.EndTime + exitTime));
                }
            }
        }

        int lastEndTime = HitObjects[HitObjectCount - 1].EndTime;
        List<TimingPoint> timingPoints = AudioEngine.TimingPoints;
        if (timingPoints == null || timingPoints.Count == 0)
            return;

        int timingIndex = 0;
        double barTime = timingPoints[0].Offset;
        int meter = (int)timingPoints[0].TimeSignature;
        double beatLength = timingPoints[0].BeatLength;

        // This steps back whole bars until barTime is at or below zero, then moves one bar
        // forward. For example, offset 2500 with 500 ms beats in 4/4 gives 500, and an offset of
        // exactly 0 gives 2000.
        while (barTime > 0d)
            barTime -= beatLength * meter;
        barTime += beatLength * meter;

        // One texture is loaded and shared by every bar line sprite.
        SkinTexture barLineTexture = SkinManager.LoadTexture(StringTable.Resolve<string>(2015181952));

        while (barTime < lastEndTime)
        {
            AnimatedSprite2 barLine = new AnimatedSprite2(barLineTexture, FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Audio, centre, 0.0001f, false, Color.White);
            barLine.scaleValue = 0.88f;

            int barStart = (int)barTime;
            double velocity = SliderVelocityAt(barStart) * speedMultiplier;
            int preempt = (int)(travelDistance / velocity * 1000d);
            int exitTime = (int)(300d / velocity * 1000d);
            TimingPoint timingPoint = timingPoints[timingIndex];

            // A bar whose slide-in would start at or before time zero is not added, but it still
            // advances barTime.
            if (barStart - preempt > 0)
            {
                // With OmitFirstBarLine set, the bar that sits at the timing point's own offset is
                // skipped.
                if ((timingPoint.EffectFlags & TimingEffects.OmitFirstBarLine) == 0 || barTime > timingPoint.Offset)
                {
                    SpriteManager.AddSprite(barLine);
                    barLine.transformations.Add(new Transformation(new Vector2(barLine.Position.X + travelDistance, barLine.Position.Y), new Vector2(barLine.Position.X, barLine.Position.Y), barStart - preempt, barStart));
                    barLine.transformations.Add(new Transformation(new Vector2(barLine.Position.X, barLine.Position.Y), new Vector2(barLine.Position.X - 300f, barLine.Position.Y), barStart, barStart + exitTime));
                }
            }

            // Beats under 800 ms step a whole bar and longer beats step a single beat. For
            // example, 500 ms in 4/4 steps 2000 ms, while 1000 ms steps 1000 ms.
            double step = timingPoint.BeatLength;
            if (step < 800d)
                step *= (int)timingPoint.TimeSignature;
            barTime += step;

            // Reaching the next timing point's offset snaps barTime onto it, so each section's
            // bars restart on that section's grid.
            if (timingIndex + 1 < timingPoints.Count && barTime >= timingPoints[timingIndex + 1].Offset)
            {
                timingIndex++;
                barTime = timingPoints[timingIndex].Offset;
            }
        }
    }

    protected override void ApplyEntranceTransforms(AnimatedSprite2 a)
    {
        // The sprite rises from (320,240) to (320,150) and grows from 0.4 to full scale over two
        // judgement durations, then fades between 3 and 5.5 durations after now.
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        a.transformations.Add(new Transformation(new Vector2(320, 240), new Vector2(320, 150), now, now + JudgementDuration * 2, FadeDirection.In));
        a.transformations.Add(new Transformation(TransformationType.Scale, 0.4f, 1, now, now + JudgementDuration * 2, FadeDirection.In));
        a.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, now + JudgementDuration * 3, (int)(now + JudgementDuration * 5.5)));
    }

    protected override void ApplyHitTransforms(AnimatedSprite2 a, bool b = true)
    {
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        // With b set, the scale overshoots to 1.1 and then settles back through 0.9 to 1; the fade
        // in and fade out happen either way.
        if (b)
        {
            a.transformations.Add(new Transformation(TransformationType.Scale, 0.6f, 1.1f, now, (int)(now + JudgementDuration * 0.8)));
            a.transformations.Add(new Transformation(TransformationType.Scale, 1.1f, 0.9f, now + JudgementDuration, (int)(now + JudgementDuration * 1.2)));
            a.transformations.Add(new Transformation(TransformationType.Scale, 0.9f, 1, now + JudgementDuration, (int)(now + JudgementDuration * 1.4)));
        }
        a.transformations.Add(new Transformation(TransformationType.Fade, 0, 1.0f, now, now + JudgementDuration));
        a.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0.0f, now + JudgementDuration, (int)(now + JudgementDuration * 2.5)));
    }

    protected override void InitializeSprite(AnimatedSprite2 a)
    {
        // The layout is set first so it is already in place when the base initialisation runs.
        a.LayoutMode = FieldType.Gamefield512x384Wide;
        base.InitializeSprite(a);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override SkinTexture[] LoadSampleSets(string name)
    {
        // Textures are looked up under a prefixed name first, falling back to the bare name if
        // none are found; the result can still be null or empty.
        SkinTexture[] textures = SkinManager.LoadTextures(StringTable.Fetch<string>(171169710) + name);
        if (textures == null || textures.Length == 0)
            textures = SkinManager.LoadTextures(name);
        return textures;
    }
}
