using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using osu.GameplayElements.HitObjects;

/// <summary>
/// An object of a beatmap that the player hits: circle, slider, spinner, or a mode's own kinds.
/// Objects order by StartTime, so a sorted list can be searched with a PlaceholderHitObject.
/// </summary>
internal abstract class HitObject : IComparable<HitObject>
{
    internal int StartTime;

    internal int EndTime;

    /// <summary>
    /// Position on the 512x384 playfield.
    /// </summary>
    internal Vector2 Position;

    internal HitObjectType Type;

    internal HitObjectSoundType SoundType;

    /// <summary>
    /// The object's own sample set; None takes the timing point's.
    /// </summary>
    internal SampleSet SampleSet;

    /// <summary>
    /// The sample set of whistle, finish and clap; None takes SampleSet's.
    /// </summary>
    internal SampleSet SampleSetAdditions;

    /// <summary>
    /// The custom sample index; 0 takes the timing point's.
    /// </summary>
    internal int CustomSampleIndex;

    /// <summary>
    /// How many combo colours a new combo skips past the next one.
    /// </summary>
    internal int ComboOffset;

    /// <summary>
    /// Index of this object's combo colour in the beatmap's colour list.
    /// </summary>
    internal int ComboColourIndex;

    /// <summary>
    /// Set on the last object before the next new combo (and on the last object).
    /// </summary>
    internal bool LastInCombo;

    internal Color Colour = Color.White;

    /// <summary>
    /// Colour at three quarters brightness, used when the object is drawn dimmed.
    /// </summary>
    internal Color DimmedColour = Color.Gray;

    internal bool UseGrayColour;

    internal bool IsDimmed;

    internal bool IsRemoved;

    internal bool IsHighlighted;

    internal bool IsEmphasized;

    internal bool HasRenderedBody;

    /// <summary>
    /// The object lasts (slider, spinner, hold) rather than being hit at one time.
    /// </summary>
    internal bool IsLongObject;

    /// <summary>
    /// An editor preview that is not part of the beatmap yet.
    /// </summary>
    internal bool IsGhost;

    internal bool IsPlaceholder;

    /// <summary>
    /// Held still by the play screen (its sprites do not advance).
    /// </summary>
    internal bool IsFrozen;

    /// <summary>
    /// The object falls in a kiai section.
    /// </summary>
    internal bool IsKiai;

    /// <summary>
    /// How many objects this one is stacked on; each step moves it up and left.
    /// </summary>
    internal int StackCount;

    /// <summary>
    /// Judged (hit or missed); no more input reaches it.
    /// </summary>
    internal bool isHitFinished;

    /// <summary>
    /// The points of the last judgement, before combo scaling.
    /// </summary>
    internal int ScoreValue;

    internal bool RepeatHitsApplied;

    /// <summary>
    /// Length for difficulty checks: a slider's path length in playfield pixels, a hold's scroll
    /// length.
    /// </summary>
    internal float Length;

    /// <summary>
    /// The multiplayer slot this object belongs to in a tag play; -2 is everyone's.
    /// </summary>
    internal int OwnerSlot = -2;

    /// <summary>
    /// Set in a tag play on an object that another player of the team hits.
    /// </summary>
    internal bool IsTeammateObject;

    /// <summary>
    /// Set when the match gave the object its colour (the team's), which the skin's colours
    /// then leave alone.
    /// </summary>
    internal bool HasLobbyColour;

    /// <summary>
    /// Cleared in a tag play on an object that another player of the team hits.
    /// </summary>
    internal bool dcm = true;

    /// <summary>
    /// Scroll speed of the object in a scrolling mode, in playfield pixels a second.
    /// </summary>
    internal double oUSqxF8giBFLR1Jpb74tGwg;

    protected bool isBigRoll;

    protected bool flashingDrums;

    protected bool isDrumrollActive;

    private bool selected;

    internal List<AnimatedSprite2> SpriteCollection = new List<AnimatedSprite2>();

    /// <summary>
    /// The sprites of SpriteCollection that dim when the object is dimmed.
    /// </summary>
    internal List<AnimatedSprite2> DimCollection = new List<AnimatedSprite2>();

    internal bool NewCombo
    {
        get { return (Type & HitObjectType.NewCombo) > 0; }
        set
        {
            if (value)
                Type |= HitObjectType.NewCombo;
            else
                Type &= ~HitObjectType.NewCombo;
        }
    }

    internal bool Selected
    {
        get { return selected; }
        set
        {
            if (selected == value)
                return;
            selected = value;
            OnDeselected(value);
        }
    }

    /// <summary>
    /// Whistle bit of SoundType.
    /// </summary>
    internal bool hsw
    {
        get { return (SoundType & HitObjectSoundType.Whistle) > 0; }
        set { SetSoundBit(HitObjectSoundType.Whistle, value); }
    }

    /// <summary>
    /// Finish bit of SoundType.
    /// </summary>
    internal bool hsx
    {
        get { return (SoundType & HitObjectSoundType.Finish) > 0; }
        set { SetSoundBit(HitObjectSoundType.Finish, value); }
    }

    /// <summary>
    /// Clap bit of SoundType.
    /// </summary>
    internal bool hsy
    {
        get { return (SoundType & HitObjectSoundType.Clap) > 0; }
        set { SetSoundBit(HitObjectSoundType.Clap, value); }
    }

    private void SetSoundBit(HitObjectSoundType bit, bool on)
    {
        if (on)
            SoundType |= bit;
        else
            SoundType &= ~bit;
    }

    private int comboNumber;

    public virtual int ComboNumber
    {
        get { return comboNumber; }
        set { comboNumber = value; }
    }

    public virtual Vector2 EndPosition
    {
        get { return Position; }
        set { Position = value; }
    }

    /// <summary>
    /// Where the object ends on the playfield (a slider's last path point).
    /// </summary>
    internal virtual Vector2 TailPosition
    {
        get { return EndPosition; }
        set { EndPosition = value; }
    }

    internal virtual List<AnimatedSprite2> RenderedSprites
    {
        get { return SpriteCollection; }
    }

    internal virtual bool CountsTowardScore
    {
        get { return true; }
    }

    /// <summary>
    /// The combo the object adds when played through: one for a circle or spinner; for a slider
    /// one for its head and one per tick, repeat and end.
    /// </summary>
    internal virtual int ComboValue
    {
        get
        {
            SliderObject slider = this as SliderObject;
            return slider == null ? 1 : slider.TickTimes.Count + 1;
        }
    }

    internal virtual int PreEmpt
    {
        get { return BeatmapData.PreEmptTime; }
    }

    internal virtual int TickEndTime
    {
        get { return EndTime; }
    }

    /// <summary>
    /// Where the object's own time begins: its start (a drum roll takes taps from a tick before
    /// it, and is not extended when the next object begins within a tick of its end).
    /// </summary>
    internal virtual int VisibleEndTime
    {
        get { return StartTime; }
    }

    /// <summary>
    /// True from the approach until the fade-out after the end.
    /// </summary>
    internal virtual bool IsWithinDisplayWindow
    {
        get
        {
            int time = Clock<int>.Read(AudioEngine.CurrentTime);
            return time >= StartTime - PreEmpt && time <= EndTime + BeatmapData.FadeOutTime;
        }
    }

    /// <summary>
    /// Left-right balance of the object's sounds, from -1 (left edge) to 1 (right edge).
    /// </summary>
    protected virtual float StereoPan
    {
        get { return Math.Max(-1f, Math.Min(1f, (Position.X - 256f) / 256f)); }
    }

    /// <summary>
    /// Length of one beat at the object, in ms.
    /// </summary>
    protected virtual int BeatDuration
    {
        get { return (int)AudioEngine.BeatLengthAt(StartTime); }
    }

    internal virtual HitObject Clone()
    {
        HitObject copy = (HitObject)MemberwiseClone();
        copy.SpriteCollection = new List<AnimatedSprite2>(SpriteCollection);
        copy.DimCollection = new List<AnimatedSprite2>(DimCollection);
        return copy;
    }

    internal virtual void SetPosition(Vector2 position)
    {
        Position = position;
    }

    internal virtual void TranslateTo(Vector2 position)
    {
        SetPosition(position);
    }

    /// <summary>
    /// Moves the object to start at the given time, keeping its length.
    /// </summary>
    internal virtual void SetStartTime(int time)
    {
        int offset = time - StartTime;
        StartTime = time;
        EndTime += offset;
    }

    internal virtual void SetEndTime(int time)
    {
        EndTime = Math.Max(StartTime, time);
    }

    internal virtual void ApplyColour(Color colour, bool overwriteDefault = true)
    {
        if (!overwriteDefault)
            return;
        Colour = colour;
        DimmedColour = new Color((byte)(colour.R * 0.75f), (byte)(colour.G * 0.75f), (byte)(colour.B * 0.75f), 255);
    }

    /// <summary>
    /// Shows the editor's selection marking.
    /// </summary>
    internal virtual void FadeLabelIn()
    {
    }

    internal virtual void FadeLabelOut()
    {
    }

    /// <summary>
    /// Called when the beatmap has counted the combo; the argument is the time the combo ends.
    /// </summary>
    internal virtual void OnComboCountSet(int endTime)
    {
    }

    /// <summary>
    /// Called when Selected changes, with the new value.
    /// </summary>
    protected virtual void OnDeselected(bool selected)
    {
    }

    /// <summary>
    /// Per-frame update of an object that changes while it is on screen.
    /// </summary>
    internal virtual void UpdateState()
    {
    }

    internal virtual void RenderBody()
    {
    }

    internal virtual void HideSliderBody()
    {
    }

    internal virtual void DisposeElements()
    {
    }

    /// <summary>
    /// Puts the object back to unplayed.
    /// </summary>
    internal virtual void ResetState()
    {
        isHitFinished = false;
        RepeatHitsApplied = false;
        ScoreValue = 0;
    }

    internal virtual void ResetEffects()
    {
    }

    /// <summary>
    /// Judges a press on the object.
    /// </summary>
    internal virtual HitResult Judge()
    {
        return HitResult.Ignore;
    }

    /// <summary>
    /// The final judgement of the object once its time has passed.
    /// </summary>
    internal virtual HitResult EvaluateHit()
    {
        return Judge();
    }

    /// <summary>
    /// Checks the cursor (in window pixels) against the object each frame a click is held: a new
    /// press (any frame under Relax) on an object judged by its press is judged when it lands
    /// within the object's radius and within HitWindowMiss of its time. Sliders and spinners
    /// check it in their own way.
    /// </summary>
    internal virtual HitResult CheckTap(Vector2 cursor)
    {
        if (isHitFinished || InputManager.DownButtons == System.Windows.Forms.MouseButtons.None && !GameplayComponent.IsPaused || Math.Abs(Clock<int>.Read(AudioEngine.CurrentTime) - StartTime) > BeatmapData.HitWindowMiss
            || Vector2.Distance(GameHost.ScreenToField(cursor), Position) > BeatmapData.HitObjectRadius)
            return HitResult.Ignore;
        return Judge();
    }

    internal virtual bool IsHitInputValid(Vector2 cursor, bool keyDown, float tolerance)
    {
        return true;
    }

    internal virtual void ApplyRepeatHits()
    {
    }

    internal virtual void PauseSounds()
    {
    }

    /// <summary>
    /// Plays the object's hit sound at its start: the sample set and custom samples of the object
    /// or, where it has none, of the timing point there.
    /// </summary>
    internal virtual void PlayHitSound()
    {
        TimingPoint timingPoint = AudioEngine.TimingPointAt(StartTime + 5);
        if (timingPoint == null)
            return;
        HitObjectSoundType soundType = SoundType;
        BeatmapData.RecordHitSound(soundType);
        if (soundType == HitObjectSoundType.None || SkinManager.Current.LayeredHitSounds)
            soundType |= HitObjectSoundType.Normal;
        SampleSet sampleSet = SampleSet == SampleSet.None ? timingPoint.SampleSet : SampleSet;
        SampleSet additions = SampleSetAdditions == SampleSet.None ? sampleSet : SampleSetAdditions;
        AudioEngine.PlayHitSound(new HitSoundInfo(soundType, sampleSet, timingPoint.CustomSamples, timingPoint.Volume, additions), StereoPan, true);
    }

    public int CompareTo(HitObject other)
    {
        return StartTime.CompareTo(other.StartTime);
    }
}
