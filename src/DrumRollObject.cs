/*
 * A drum roll hit object built on the slider base: it stretches a body and an end sprite across
 * the roll's length, lays out evenly spaced tick sprites, and counts taps that land on ticks.
 * RebuildSprites creates circle, circle2 and score and fills Ticks, so it must run before
 * UpdateState or CheckTap touch them. TickInterval caches a spacing taken from the beat length at
 * the start time. That spacing drives the end-time extension, the visible-end shortening, the tick
 * layout and the tap windows. CheckTap follows the tap rhythm in failedsince, marks the nearest
 * unhit tick, bumps roll and zoomtarget, and UpdateState decays zoomtarget each active frame into
 * a colour fade.
 */
using System;
using System.Collections.Generic;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;
using osu.Graphics.Sprites;
using osu_common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class DrumRollObject : SliderObject
{
    private TextSprite2 score;
    /// <summary>
    /// Count of ticks hit so far, shown in the score sprite after each accepted tap.
    /// </summary>
    private int roll;
    /// <summary>
    /// zoomtarget rises by 2 per accepted tick and falls by 0.2 per active frame, zoom climbs
    /// toward it in 0.4 steps, and zoomfloat maps zoom to a colour factor, e.g. zoom 5 gives 0.5.
    /// </summary>
    private float zoomfloat;
    private float zoomtarget;
    private float zoom;
    private AnimatedSprite2 circle2;
    private AnimatedSprite2 circle;
    /// <summary>
    /// Cache for TickInterval, where 0 means not yet computed; nothing shown resets it.
    /// </summary>
    private double subdivisions;
    /// <summary>
    /// Expected time of the last in-rhythm tap, where 0 means no tap has been seen yet.
    /// </summary>
    private double failedsince;
    internal bool IsTickable;

    private bool IsFinisher
    {
        get
        {
            return (SoundType & HitObjectSoundType.Finish) > 0;
        }
    }

    /// <summary>
    /// Cleared in RebuildSprites when the next object follows too closely to allow one extra tick
    /// interval past the end.
    /// </summary>
    private bool extendEnd = true;

    internal readonly List<TickEntry> Ticks = new List<TickEntry>();

    internal DrumRollObject(Vector2 pos, int type, bool isNewCombo, HitObjectSoundType hitsound, CurveTypes curveType, int repeatCount,
                         double sliderLength, List<Vector2> aPoints, List<HitObjectSoundType> aAdditions, BeatmapData beatmap, bool bigroll)
        : base(pos, type, isNewCombo, hitsound, curveType, repeatCount, sliderLength, aPoints, aAdditions, beatmap, 0)
    {
        // The class overrides ApplyColour with an empty body, so the base version is called
        // directly to set the starting orange.
        base.ApplyColour(new Color(252, 184, 6), true);
        isBigRoll = bigroll;
    }

    internal override bool IsHeadHit { get { return true; } }

    /// <summary>
    /// The roll never moves, so its end position is its start and assignments are discarded.
    /// </summary>
    public override Vector2 EndPosition
    {
        get { return Position; }
        set
        {
        }
    }

    public override int ComboNumber
    {
        get
        {
            return -1;
        }
        set
        {
            base.ComboNumber = -1;
        }
    }

    internal override List<AnimatedSprite2> RenderedSprites
    {
        get
        {
            // Builds a new list on each read, so callers get a fresh snapshot holding the start
            // circle's first sprite, the body and the end sprite.
            return new List<AnimatedSprite2>()
            {
                StartCircle.SpriteCollection[0],
                circle,
                circle2
            };
        }
    }

    public double TickInterval
    {
        get
        {
            // Computed once and then reused. The beat length is split into 6 for slider
            // multipliers 3, 6 or 1.5 and into 8 otherwise. Older formats always split into 8 and
            // call BeatLengthAt without the extra argument.
            if (subdivisions == 0)
            {
                double BPM;
                if (BeatmapLibrary.SelectedBeatmapEntry.FormatVersion >= 8)
                {
                    if (BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier == 3.0 || BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier == 6.0 || BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier == 1.5)
                    {
                        BPM = AudioEngine.BeatLengthAt(StartTime, false) / 6.0;
                    }
                    else
                    {
                        BPM = AudioEngine.BeatLengthAt(StartTime, false) / 8.0;
                    }
                }
                else
                {
                    BPM = AudioEngine.BeatLengthAt(StartTime) / 8.0;
                }
                // Despite the name, BPM holds a span of time and is folded into 60..120 by
                // doubling or halving. For example, a 300 beat length divided by 8 gives 37.5,
                // which doubles to 75, and a 500 beat divided by 8 gives 62.5, which stays as it
                // is.
                while (BPM < 60)
                {
                    BPM *= 2;
                }
                while (BPM > 120)
                {
                    BPM /= 2;
                }
                subdivisions = BPM;
            }

            return subdivisions;
        }
    }

    internal override bool IsHitInputValid(Vector2 cursorPos, bool flip, float dx)
    {
        return VisibleEndTime <= Clock<int>.Read(AudioEngine.CurrentTime) && TickEndTime >= Clock<int>.Read(AudioEngine.CurrentTime) && !isHitFinished;
    }

    internal override HitResult Judge()
    {
        // Judging returns Ignore because scoring comes from the per-tick results of CheckTap.
        return HitResult.Ignore;
    }

    internal override void ApplyColour(Color c, bool sel = true)
    {

    }

    internal override HitResult EvaluateHit()
    {
        // Setting isHitFinished makes CheckTap and IsHitInputValid reject any later taps.
        isHitFinished = true;
        return HitResult.Ignore;
    }

    internal override int TickEndTime
    {
        get
        {
            if (!extendEnd)
            {
                return base.TickEndTime;
            }
            // Adds one truncated tick interval so the tick loop in RebuildSprites places one more
            // tick past the base end.
            return base.TickEndTime + (int)TickInterval;
        }
    }

    internal override int VisibleEndTime
    {
        get
        {
            return base.VisibleEndTime - (int)TickInterval;
        }
    }

    internal override void ResetEffects()
    {
    }

    internal override void UpdateState()
    {
        // Zoom and colour only advance while the host is active, so the pulse freezes rather than
        // decays when inactive.
        if (GameHost.IsActive2)
        {
            if (zoom < zoomtarget)
            {
                zoom += 0.4f;
            }
            else
            {
                zoom = zoomtarget;
            }

            // zoom 0 keeps the original orange (252,184,6), and zoom 10 or more fades green and
            // blue to 0, giving pure red.
            zoomfloat = Math.Max(0, 1.0f - zoom / 10f);
            Color color = new Color(252, (byte)(184 * (zoomfloat)), (byte)(6 * zoomfloat));

            // Colours are pushed only on change. The start circle receives the previous Colour
            // before it is overwritten, so it trails the body by one change.
            if (Colour != color)
            {
                StartCircle.ApplyColour(Colour, true);
                Colour = color;
                circle.Colour = color;
                circle2.Colour = color;
            }

            // A single tap's +2 falls back to 0 after ten active frames without further taps.
            zoomtarget = Math.Max(0, zoomtarget - 0.2f);
        }

        base.UpdateState();
        // Runs after the base update so any flip the base applied to the ball is undone.
        BallSprite.FlipEffects = SpriteEffects.None;
    }

    internal override void ResetState()
    {
    }

    protected override void InitializeFadeSprites()
    {
        StartCircle = (HitCircle)Settings.HitFactory.CreateHitCircle(Position, StartTime, false, SoundType, 0, SampleSet.None, SampleSet.None);
        StartCircle.ApplyColour(Colour, true);
    }

    /// <summary>
    /// Runs when forced or before the first build. Each run rescales PixelLength in place and
    /// appends to Ticks and the sprite collections.
    /// </summary>
    internal void RebuildSprites(bool force, double scale)
    {
        if (force || circle == null)
        {
            List<HitObject> hitObjects = Settings.HitObjects;
            int position = hitObjects.IndexOf(this);
            // This uses EndTime before it is recomputed below. For example, with EndTime 1000, an
            // interval of 100 and the next object's VisibleEndTime at 1150, 1150-1100=50 is at
            // most 100, so the extension is dropped.
            if (position < hitObjects.Count - 1 && hitObjects[position + 1].VisibleEndTime - (EndTime + (int)TickInterval) <= (int)TickInterval)
            {
                extendEnd = false;
            }

            // Finishers are drawn at full size and other rolls at 0.7. Every sprite collected so
            // far is shrunk by this factor further down.
            float sizeScale = (SoundType & HitObjectSoundType.Finish) == 0 ? 0.7f : 1f;
            PixelLength *= RepeatCount;
            double velocity = BeatmapData.VelocityBase * BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier;
            double beatLength = AudioEngine.BeatLengthAt(StartTime);
            // Duration is length over velocity, in beats, times the beat length. With a length of
            // 280, a velocity of 140 and a 500 beat, EndTime = StartTime + 1000. The later scaling
            // of PixelLength does not affect this value.
            EndTime = StartTime + (int)(PixelLength / velocity * beatLength);
            PixelLength *= scale;

            // The body sprite sits above Position by the hit radius times sizeScale. The differing
            // depth arguments (EndTime+10 here, +8 for the end sprite, StartTime+1 for ticks) keep
            // a fixed stacking order.
            circle = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1669411229), true, false, true, SkinSource.All), FieldType.Gamefield512x384Wide, Anchor.TopLeft, RestartTarget.Audio, new Vector2(Position.X, Position.Y - BeatmapData.HitObjectRadius * sizeScale + 2f), SpriteManager3.ComputeLowTint(EndTime + 10), false, new Color(252, 184, 6));
            circle.isCulledOnScreen = true;
            circle.Scale = new Vector2((float)PixelLength * GameHost.WindowRatio / BeatmapData.SpriteRatio * (1f / sizeScale), 0.95f);
            circle.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, StartTime - BeatmapData.PreEmptTime, StartTime));
            circle.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, EndTime, EndTime + BeatmapData.FadeOutTime));
            Storyboard.AddSprite(circle);
            SpriteCollection.Add(circle);
            DimCollection.Add(circle);

            circle2 = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1726899793), true, false, true, SkinSource.All), FieldType.Gamefield512x384Wide, Anchor.TopLeft, RestartTarget.Audio, new Vector2(Position.X, Position.Y - BeatmapData.HitObjectRadius * sizeScale + 2f), SpriteManager3.ComputeLowTint(EndTime + 8), false, new Color(252, 184, 6));
            // A negative origin the width of the body places the end sprite at the far end of the
            // roll.
            circle2.Origin2 = new Vector2((float)(-PixelLength) * GameHost.WindowRatio / BeatmapData.SpriteRatio * (1f / sizeScale), 0f);
            circle2.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, StartTime - BeatmapData.PreEmptTime, StartTime));
            circle2.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, EndTime, EndTime + BeatmapData.FadeOutTime));
            circle2.isCulledOnScreen = true;
            circle2.Scale = new Vector2(1f, 0.95f);
            Storyboard.AddSprite(circle2);
            SpriteCollection.Add(circle2);
            DimCollection.Add(circle2);

            // Ball and body are held at the start circle's position for the whole roll.
            BallSprite.transformations.Add(new Transformation(StartCircle.Position, StartCircle.Position, StartTime - 500, EndTime));
            BodySprite.transformations.Add(new Transformation(StartCircle.Position, StartCircle.Position, StartTime, EndTime));

            // The score sits at the playfield centre, appears at StartTime and fades from 0.6 to 0
            // over 300 after EndTime.
            score = new TextSprite2(Module1.rw<string>(-1856211305), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Audio, BarLinePlayfield.CentrePosition, 0.9f, false, Color.White);
            score.scaleValue = 0.8f;
            score.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, StartTime, StartTime));
            score.transformations.Add(new Transformation(TransformationType.Fade, 0.6f, 0, EndTime, EndTime + 300));

            Storyboard.AddSprite(score);

            int index = 0;
            // Ticks run from StartTime up to TickEndTime. For example, with a start of 1000, an
            // interval of 100 and TickEndTime 1450, ticks fall at 1000 through 1400. The first
            // tick has no sprite because the start circle stands for it.
            for (double i = StartTime; i < TickEndTime; i += TickInterval)
            {
                if (i == StartTime)
                {
                    Ticks.Add(new TickEntry((int)i, null));
                    index++;
                }
                else
                {
                    // index counts the sprite-less first tick as 0, so every third tick (for
                    // multipliers 3, 6 or 1.5) or every fourth tick is a yellow full-size
                    // downbeat.
                    bool downbeat = (BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier == 3 || BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier == 6 || BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier == 1.5) ? index % 3 == 0 : index % 4 == 0;
                    AnimatedSprite2 tst = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-356503091), true, false, true, SkinSource.All), FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Audio, new Vector2(Position.X, Position.Y), SpriteManager3.ComputeLowTint(StartTime + 1), false, downbeat ? Color.Yellow : Color.White, this);

                    if (!downbeat)
                    {
                        tst.scaleValue *= 0.8f;
                    }

                    // Each tick is shifted by its share of elapsed time times the length and
                    // divided by its own scaleValue, so shrunk off-beat ticks still line up. Ticks
                    // in the extension lie past the body.
                    tst.Origin2.X -= (float)(PixelLength * (float)(i - StartTime) / (EndTime - StartTime)) * GameHost.WindowRatio / BeatmapData.SpriteRatio / tst.scaleValue * (1.0f / sizeScale);
                    tst.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, StartTime - BeatmapData.PreEmptTime, StartTime));
                    tst.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, EndTime, EndTime + BeatmapData.FadeOutTime));
                    Ticks.Add(new TickEntry((int)i, tst));
                    Storyboard.AddSprite(tst);
                    SpriteCollection.Add(tst);
                    DimCollection.Add(tst);
                    index++;
                }
            }

            IsDirty = false;

            // Start circle sprites are added after this loop, so they are not shrunk here.
            if (sizeScale != 1)
            {
                foreach (AnimatedSprite2 spr in SpriteCollection)
                {
                    spr.scaleValue *= sizeScale;
                }
            }

            for (int i = 0; i < StartCircle.SpriteCollection.Count; i++)
            {
                AnimatedSprite2 k = StartCircle.SpriteCollection[i];
                foreach (Transformation ztht in k.transformations)
                {
                    // Start circle fades that begin at full opacity are moved to EndTime, keeping
                    // the head visible for the whole roll.
                    if (ztht.Type == TransformationType.Fade && ztht.StartFloat == 1)
                    {
                        ztht.StartTime = EndTime;
                        ztht.EndTime = EndTime;
                    }
                }

                SpriteCollection.Add(k);
                DimCollection.Add(k);
                Storyboard.AddSprite(k);
            }
        }
    }

    internal override HitResult CheckTap(Vector2 p)
    {
        if (isHitFinished)
            return HitResult.Ignore;

        bool accepted = InputManager.HitAllowed;
        if (!accepted)
            return HitResult.Ignore;

        double r = TickInterval;

        // While paused the rhythm check is skipped and the tap is accepted.
        if (!GameplayComponent.IsPaused)
        {
            // The first tap seeds the rhythm at StartTime. Later taps advance it when they are
            // within half an interval of one interval ahead, or within a full interval of two or
            // four intervals ahead. With r=100 and failedsince 1000, a tap at 1130 moves it to
            // 1100, then a tap at 1260 moves it to 1200.
            if (failedsince == 0)
            {
                failedsince = StartTime;
            }
            else if (Math.Abs(Clock<int>.Read(AudioEngine.CurrentTime) - (failedsince + r)) < r / 2)
            {
                failedsince += r;
            }
            else if (Math.Abs(Clock<int>.Read(AudioEngine.CurrentTime) - (failedsince + r * 2.0)) < r)
            {
                failedsince += r * 2.0;
            }
            else if (Math.Abs(Clock<int>.Read(AudioEngine.CurrentTime) - (failedsince + r * 4.0)) < r)
            {
                failedsince += r * 4.0;
            }
            else
            {
                accepted = false;
            }
        }

        IsTickable = accepted;

        if (!accepted)
        {
            // A rejected tap pushes failedsince to the first StartTime plus a multiple of 2r that
            // is at or after now. For example, a start of 1000, r of 100 and a tap at 1250 give
            // 1400.
            double i = StartTime;
            while (i < Clock<int>.Read(AudioEngine.CurrentTime))
            {
                i += r * 2;
            }
            failedsince = (int)i;
            return HitResult.Ignore;
        }

        // Only the first unhit tick within half an interval of now can score, so repeated taps
        // cannot hit the same tick twice.
        TickEntry thc = Ticks.Find(
            delegate(TickEntry h)
            {
                return Math.Abs(h.Time - Clock<int>.Read(AudioEngine.CurrentTime)) < r / 2 && !h.IsHit;
            });
        if (thc == null)
        {
            return HitResult.Ignore;
        }

        thc.MarkHit();
        roll++;

        score.Text = roll.ToString();

        // Tag 1 marks the pulse fade, and removing the old one keeps a single pulse when taps come
        // quickly.
        score.transformations.RemoveAll(delegate(Transformation a) { return a.TagNumeric == 1; });
        Transformation ttttt = new Transformation(TransformationType.Fade, 1f, 0.6f, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 300);
        ttttt.TagNumeric = 1;
        score.transformations.Add(ttttt);

        zoomtarget += 2;

        if (IsFinisher)
        {
            // Finishers report the large-hit flag along with the drum-roll flag.
            return HitResult.TaikoDrumRoll | HitResult.TaikoLargeHitBoth;
        }
        return HitResult.TaikoDrumRoll;
    }

    protected override int BeatDuration
    {
        get
        {
            // The factor is 0.6 held in single precision, so a slider velocity of 2 gives
            // 600/2/0.6*1000 = 500000.
            return (int)(600.0 / BeatmapData.SliderVelocityAt(StartTime) / (0.6000000238418579) * 1000);
        }
    }

    /// <summary>
    /// Holds one expected tap time, its optional sprite (null for the first tick) and whether it
    /// has been hit.
    /// </summary>
    internal class TickEntry
    {
        internal readonly int Time;
        internal readonly AnimatedSprite2 Sprite;
        internal bool IsHit;

        internal TickEntry(int time, AnimatedSprite2 sprite)
        {
            Time = time;
            Sprite = sprite;
        }

        internal void MarkHit()
        {
            IsHit = true;
            if (Sprite != null)
            {
                Sprite.FadeOut(40);
            }
        }
    }
}
