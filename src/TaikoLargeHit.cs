/*
 * Represents one taiko drum hit, centre or rim, normal or big, and decides for each key press
 * whether the input counts and what result it earns. IsHitInputValid runs on each press and
 * records the hand and key kind, and Judge then reads those fields. A big note finishes in one
 * press with both keys, or in two presses: the first stores its result and time, and a press with
 * the other hand under 30 ms later returns that stored result tagged as the second half.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

internal class TaikoLargeHit : HitCircle
{
    /// <summary>
    /// Set once a big note has taken its first single-key hit; from then on Judge only looks for
    /// the second hit.
    /// </summary>
    private bool mainHit;
    private int mainHitTime;
    private bool isMarkedFinished;
    private bool isCentreHit;
    private bool hitWithLeft;
    private bool previousHitWithLeft;
    private bool bigHit;
    private bool secondHitValid;
    private bool diagonalAuthoring;
    private HitResult mainHitValue;

    internal bool IsMarkedFinished
    {
        get { return isMarkedFinished; }
        private set { isMarkedFinished = value; }
    }

    internal bool IsCentreHit
    {
        get { return isCentreHit; }
        private set { isCentreHit = value; }
    }

    public override int ComboNumber
    {
        get { return -1; }
        // The combo number is fixed at -1, and any value assigned is replaced by -1.
        set { base.ComboNumber = -1; }
    }

    public TaikoLargeHit(Vector2 position, int startTime, bool newCombo, osu.GameplayElements.HitObjects.HitObjectSoundType type, bool hasFlashingDrums)
        : base(position, startTime, newCombo, type, 0)
    {
        IsMarkedFinished = false;
        // A note is centre (red) when its sound type has no bits other than 0b100 and 0b1. Any
        // other bit, such as 0b10 or 0b1000, makes it a rim note (blue).
        IsCentreHit = ((int)SoundType & (~0b100 & ~0b1)) == 0;

        // Notes without the 0b100 bit are normal notes and are drawn at 65% of the big-note size.
        if (!FirstDrum)
            foreach (AnimatedSprite2 circle in SpriteCollection)
                circle.scaleValue *= 0.65f;

        if (IsCentreHit)
            ApplyColour(new Color(235, 69, 44), true);
        else ApplyColour(new Color(67, 142, 172), true);

        Arrow.Visible = false;

        SpriteCollection.ForEach(x => x.LayoutMode = FieldType.Gamefield512x384Wide);
        flashingDrums = hasFlashingDrums;
    }

    protected override bool UseSkinFallback
    {
        get { return false; }
    }

    protected override bool IsVisibleByDefault
    {
        get { return false; }
    }

    internal override void PlayHitSound()
    {
        BeatmapData.RecordHitSound(SoundType);

        // Only big notes play a second sample on top of the recorded sound: Finish for centre and
        // Whistle for rim, using the sample set, custom samples and volume of the timing point 5
        // ms after the start.
        if (((int)SoundType & 0b100) > 0)
        {
            TimingPoint timingPoint = AudioEngine.TimingPointAt(StartTime + 5);
            AudioEngine.PlayHitSound(new HitSoundInfo(IsCentreHit ? osu.GameplayElements.HitObjects.HitObjectSoundType.Finish : osu.GameplayElements.HitObjects.HitObjectSoundType.Whistle,
                                                    timingPoint.SampleSet,
                                                    timingPoint.CustomSamples,
                                                    timingPoint.Volume), StereoPan, true);
        }
    }

    internal override bool IsHitInputValid(Vector2 pos, bool keyDown, float diffticalt)
    {
        // The hand used on the previous press is saved before the fields are reset, so Judge can
        // require the second hit of a big note to come from the other hand.
        previousHitWithLeft = hitWithLeft;
        hitWithLeft = false;
        bigHit = false;
        diagonalAuthoring = false;

        bool isCorrectKey = false;

        // While paused, every press counts as the right key kind. A key of the wrong colour sets
        // diagonalAuthoring instead.
        if (InputState.LeftCentrePressed || InputState.RightCentrePressed || GameplayComponent.IsPaused)
        {
            if (IsCentreHit || GameplayComponent.IsPaused)
            {
                isCorrectKey = true;
                hitWithLeft = InputState.LeftCentrePressed;
                bigHit = InputState.LeftCentrePressed && InputState.RightCentrePressed;
            }
            else
                diagonalAuthoring = true;
        }
        // Rim keys are checked after centre keys, so when both are pressed together the rim values
        // for hand and bigHit win.
        if (InputState.LeftRimPressed || InputState.RightRimPressed)
        {
            if (!IsCentreHit || GameplayComponent.IsPaused)
            {
                isCorrectKey = true;
                hitWithLeft = InputState.LeftRimPressed;
                bigHit = InputState.LeftRimPressed && InputState.RightRimPressed;
            }
            else
                diagonalAuthoring = true;
        }

        // A wrong-colour press before any first hit is still accepted inside the miss window, so
        // that Judge, which refuses 300 and 100 while diagonalAuthoring is set, scores it as a
        // Miss.
        if (diagonalAuthoring && !mainHit)
            return Math.Abs(StartTime - Clock<int>.Read(AudioEngine.CurrentTime)) <= BeatmapData.HitWindowMiss && !isHitFinished;

        secondHitValid = mainHit && FirstDrum;
        bool RotationKeyDown = (InputState.LeftCentrePressed || InputState.RightCentrePressed);
        // A second hit needs both keys of the same kind held down and must land under 30 ms after
        // the first. With a first hit at 1000 ms, a second at 1029 passes and one at 1030 fails.
        if (secondHitValid)
        {
            if (RotationKeyDown)
            {
                if (!(InputState.LeftCentreDown && InputState.RightCentreDown))
                    secondHitValid = false;
            }
            else if (!(InputState.LeftRimDown && InputState.RightRimDown))
                secondHitValid = false;
            secondHitValid = secondHitValid && Clock<int>.Read(AudioEngine.CurrentTime) - mainHitTime < 30; // last condition
        }

        // A first hit must fall inside the miss window, while a valid second hit skips that window
        // check.
        return (Math.Abs(StartTime - Clock<int>.Read(AudioEngine.CurrentTime)) <= BeatmapData.HitWindowMiss && !mainHit || secondHitValid) && isCorrectKey && !isHitFinished;
    }

    private bool FirstDrum
    {
        get { return ((int)SoundType & 0b100) > 0; }
    }

    internal override string TextureName
    {
        get
        {
            if (!FirstDrum)
                return Module1.rw<string>(-681700333);
            else return Module1.rw<string>(-198774790);
        }
    }

    internal override HitResult Judge()
    {
        // Distance in ms from the note's start time, early or late.
        int num = Math.Abs(Clock<int>.Read(AudioEngine.CurrentTime) - StartTime);

        if (num < BeatmapData.HitWindow300 && (diagonalAuthoring == false))
        {
            JudgedResult = HitResult.Hit300;
        }
        else if (num < BeatmapData.HitWindow100 && (diagonalAuthoring == false))
            JudgedResult = HitResult.Hit100;
        else
            JudgedResult = HitResult.Miss;


        if (mainHit == false)
        {
            // A big note struck with both keys at once finishes here. A single key stores the
            // result and time and waits for the partner hit.
            if (FirstDrum && JudgedResult != HitResult.Miss)
            {
                if (bigHit)
                {
                    isHitFinished = true;
                    IsMarkedFinished = true;
                    JudgedResult |= HitResult.TaikoLargeHitBoth;
                }
                else
                {
                    mainHit = true;
                    mainHitValue = JudgedResult;
                    mainHitTime = Clock<int>.Read(AudioEngine.CurrentTime);
                    JudgedResult |= HitResult.TaikoLargeHitFirst;
                }
            }
            else isHitFinished = true;


            if (JudgedResult > 0) PlayHitSound();
            OnJudged(JudgedResult > 0);

            return JudgedResult;
        }
        else
        {
            if (secondHitValid && FirstDrum)
            {
                isHitFinished = true;
                isDrumrollActive = false;
                // If the time or hand check fails, the note still closes but returns Ignore, so
                // the first-hit result stands on its own.
                if (Clock<int>.Read(AudioEngine.CurrentTime) - mainHitTime < 30 && previousHitWithLeft != hitWithLeft)
                {
                    IsMarkedFinished = true;
                    return mainHitValue | HitResult.TaikoLargeHitSecond;
                }
            }
        }

        return HitResult.Ignore;
    }

    /// <summary>
    /// The play-sound flag is discarded, so the base class is always called with false and Judge
    /// plays the sound through PlayHitSound instead.
    /// </summary>
    internal override void OnJudged(bool playSound)
    {
        base.OnJudged(false);
    }

    protected override int BeatDuration
    {
        // At 120 BPM: 600/120 = 5, divided by 0.6000000238 gives about 8.3333, and times 1000
        // gives 8333 after truncation.
        get { return (int)(600d / BeatmapData.BpmAt(StartTime) / 0.6000000238418579 * 1000.0); }
    }
}
