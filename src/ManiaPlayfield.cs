/*
 * Builds and runs a column-based rhythm playfield. Hit objects arrive through the three
 * ApplyHitObject overloads. Each overload tracks the earliest start and the latest end, remaps
 * columns, and tallies counts and note weight before adding each object. LoadComponents then
 * derives PreEmptTime, loads the hit and hold effect animations and the shared judgement sprite,
 * and calls RebuildBarLines, which lays out notes and bar lines along a scroll that changes speed
 * at each timing point and chains Y movements per section. FindVisibleRange fills cut with objects
 * near the current audio time, and UpdateHitObjects walks cut, using per-column key edges to
 * press, hold, release or time out notes, with judgements shown through ProcessHitResult.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using osu.Graphics.Sprites;
using osu_common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics;
using osu_common.Helpers;

internal class ManiaPlayfield : BeatmapData
{
    /// <summary>
    /// Replaces the base SpriteManager before anything is added, so every sprite this class adds
    /// later goes to this SpriteManager3.
    /// </summary>
    internal ManiaPlayfield()
	{
		base.SpriteManager = new SpriteManager3(true)
        {
            RequireButtonHeld = false
        };
	}

    /// <summary>
    /// Drops the effect frame arrays and disposes judgementSprite, which stays null until
    /// LoadComponents has run, before the base cleanup.
    /// </summary>
    internal override void Dispose()
    {
        hitEffectFrames = null;
        holdEffectFrames = null;
        if (judgementSprite != null)
            judgementSprite.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Filled by CountHitObject as objects are applied; LoadComponents sums the three type counts
    /// into totalHitCount.
    /// </summary>
    internal int normalHitCount;
    internal int holdHitCount;
    /// <summary>
    /// firstObjectTime starts at int.MaxValue, and lastObjectEndTime and longestObjectLength start
    /// at int.MinValue, so the first applied object replaces them; with no objects they keep these
    /// values.
    /// </summary>
    internal int firstObjectTime = int.MaxValue;
    internal int otherHitCount;
    internal int totalHitCount;
    internal int noteWeight;
    internal int lastObjectEndTime = int.MinValue;
    internal int longestObjectLength = int.MinValue;
    /// <summary>
    /// Static, so one value is shared by all instances; UpdateState overwrites these defaults with
    /// mod-scaled values (noteLeadTime becomes 158 with no mods).
    /// </summary>
    internal static int noteLeadTime = 178; 
    internal static int lineLeadTime = 20; 
    internal static int holdLeadTime = 60;
    
    /// <summary>
    /// Sized in LoadComponents with one slot per column; a slot holds the hold effect of the last
    /// long note pressed in that column.
    /// </summary>
    private AnimatedSprite[] holdEffectSprites;
    private SkinTexture[] hitEffectFrames;
    private SkinTexture[] holdEffectFrames;
    private AnimatedSprite2 judgementSprite;
    /// <summary>
    /// Set in LoadComponents when the Perfect mod is on; ProcessHitResult then turns 200, 100 and
    /// 50 judgements into misses.
    /// </summary>
    private bool perfectModeActive;
    /// <summary>
    /// Created by RebuildBarLines; each line's Tag holds its time in ms as an int, which the
    /// movement and fade steps read back.
    /// </summary>
    protected List<AnimatedSprite2> barLines;

    /// <summary>
    /// These three overrides turn off the footer, counter and background.
    /// </summary>
    protected override bool ShowsFooter
    {
        get
        {
            return false;
        }
    }

    protected override bool ShowsCounter
    {
        get
        {
            return false;
        }
    }

    protected override bool ShowsBackground
    {
        get
        {
            return false;
        }
    }

    internal override HitObjectFactory CreateHitFactory()
    {
        return new RandomHelper(this);
    }

    /// <summary>
    /// Divides the window by 1.4 under HardRock or multiplies it by 1.4 under Easy, with HardRock
    /// taking precedence. It then multiplies by 1.5 for DoubleTime or by 0.75 for HalfTime,
    /// truncating to int after each step. Example: 32 with HardRock and DoubleTime gives 32 / 1.4 =
    /// 22.86, truncated to 22, then 22 * 1.5 = 33.
    /// </summary>
    private int ScaleTimingWindow(int window)
    {
        if (GameplayComponent.ActiveMods != null)
        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock))
                window = (int)(window / 1.4);
            else if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
                window = (int)(window * 1.4);
        if (GameplayComponent.ActiveMods != null)
            if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.DoubleTime))
                window = (int)(window * 1.5);
            else if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HalfTime))
                window = (int)(window * 0.75);
        return window;
    }

    /// <summary>
    /// Each value is recomputed from a fixed base after the base update, so repeated calls never
    /// compound the scaling. Example: under Easy, noteLeadTime is 158 * 1.4 = 221.2, truncated to
    /// 221.
    /// </summary>
    internal override void UpdateState(bool firstFlag, bool secondFlag)
    {
        base.UpdateState(firstFlag, secondFlag);
        lineLeadTime = ScaleTimingWindow(16);
        HitWindow300 = ScaleTimingWindow(32);
        holdLeadTime = ScaleTimingWindow(64);
        HitWindow100 = ScaleTimingWindow(88);
        HitWindow50 = ScaleTimingWindow(120);
        noteLeadTime = ScaleTimingWindow(150 + 8);
    }

    /// <summary>
    /// With an 8-column layout and the skin setting isVisible false, rotates columns down by one
    /// through dij: column 0 goes to 7 and column 3 goes to 2. Other layouts are left as they are.
    /// </summary>
    private void RemapColumn(ManiaHitObject note)
    {
        if (ColumnLayout.ColumnCount == 8)
            if (!SkinManager.CurrentSettings.isVisible)
                if (note.Column == 0)
                    note.dij(7);
                else
                    note.dij(note.Column - 1);
    }

    /// <summary>
    /// Normal and other notes add 1 to noteWeight. A long note adds its length integer-divided by
    /// GameConstants.Points100, plus 1, so a zero-length long note still adds 1.
    /// </summary>
    private void CountHitObject(ManiaHitObject note)
    {
        if (note.NoteType == NoteType.Normal)
        {
            normalHitCount++;
            noteWeight++;
        }
        else if (note.NoteType == NoteType.Long)
        {
            holdHitCount++;
            noteWeight += (note.EndTime - note.StartTime) / GameConstants.Points100 + 1;
        }
        else
        {
            noteWeight++;
            otherHitCount++;
        }
    }

    /// <summary>
    /// Unpacks a judgement group into its notes. This overload widens firstObjectTime and
    /// lastObjectEndTime but does not touch longestObjectLength, so these notes don't raise
    /// PreEmptTime.
    /// </summary>
    protected override void ApplyHitObject(HitJudgementBase judgement)
    {
        foreach (ManiaHitObject hitObject in ((kl)judgement).Notes)
        {
            if (hitObject.StartTime < firstObjectTime)
                firstObjectTime = hitObject.StartTime;
            if (hitObject.EndTime > lastObjectEndTime)
                lastObjectEndTime = hitObject.EndTime;
            // The remap runs before counting and Add, so all later code reads the remapped Column.
            RemapColumn(hitObject);
            CountHitObject(hitObject);
            Add(hitObject);
        }
    }

    /// <summary>
    /// Same steps for the notes a slider pattern generated, also keeping the longest EndTime -
    /// StartTime for PreEmptTime.
    /// </summary>
    protected override void ApplyHitObject(SliderObjectBase slider)
    {
        foreach (ManiaHitObject hitObject in ((BezierSliderPattern)slider).GeneratedObjects)
        {
            if (hitObject.StartTime < firstObjectTime)
                firstObjectTime = hitObject.StartTime;
            if (hitObject.EndTime > lastObjectEndTime)
                lastObjectEndTime = hitObject.EndTime;
            if (hitObject.EndTime - hitObject.StartTime > longestObjectLength)
                longestObjectLength = hitObject.EndTime - hitObject.StartTime;
            RemapColumn(hitObject);
            CountHitObject(hitObject);
            Add(hitObject);
        }
    }

    /// <summary>
    /// Same steps as the slider overload, for the scattered objects of a hold pattern.
    /// </summary>
    protected override void ApplyHitObject(HoldObjectBase hold)
    {
        foreach (ManiaHitObject hitObject in ((ScatterPatternObject)hold).ScatterObjects)
        {
            if (hitObject.StartTime < firstObjectTime)
                firstObjectTime = hitObject.StartTime;
            if (hitObject.EndTime > lastObjectEndTime)
                lastObjectEndTime = hitObject.EndTime;
            if (hitObject.EndTime - hitObject.StartTime > longestObjectLength)
                longestObjectLength = hitObject.EndTime - hitObject.StartTime;
            RemapColumn(hitObject);
            CountHitObject(hitObject);
            Add(hitObject);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void LoadComponents()
    {
        // PreEmptTime is at least 400 ms. A longest object of 1500 ms gives 1700. With no tracked
        // length (int.MinValue), Math.Max picks 200, giving 400.
        PreEmptTime = Math.Max(200, longestObjectLength) + 200;
        totalHitCount = normalHitCount + holdHitCount + otherHitCount;

		// A beatmap in the mania play mode may draw on every skin source; other modes are limited
		// to Osu and Skin. ProcessHitResult uses the same rule for judgement textures.
		var source = BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.OsuMania ? SkinSource.All : SkinSource.Osu | SkinSource.Skin;
        holdEffectSprites = new AnimatedSprite[ColumnLayout.ColumnCount];
		this.hitEffectFrames = SkinManager.LoadAnimation("画面/多键模式/方向键/opj", source, true);
        this.holdEffectFrames = SkinManager.LoadAnimation("画面/多键模式/方向键/opj-b", source, true);
        // When the skin has no hold animation, the hit frames are copied into a new array so holds
        // still get an effect.
        if (holdEffectFrames == null || holdEffectFrames.Length == 0)
        {
			holdEffectFrames = new SkinTexture[hitEffectFrames.Length];
            hitEffectFrames.CopyTo(holdEffectFrames, 0);
        }
        // The judgement sprite sits centred over the column block (padding plus half the summed
        // width) at y 325 and is reused for every judgement.
        judgementSprite = new AnimatedSprite2(null, FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Microsoft.Xna.Framework.Vector2((float)ColumnLayout.ColumnPadding + (float)ColumnLayout.AccumulatedWidth / 2f, 325), 0.96f, true, Color.White);
        judgementSprite.scaleValue = 0.5f;
        SpriteManager.AddSprite(judgementSprite);

        if (GameplayComponent.ActiveMods != null)
            if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Perfect))
                perfectModeActive = true;

        // A fromTime of -1 takes every object ending after -1 ms; false skips clearing because no
        // bar lines exist yet.
        RebuildBarLines(-1, false);
    }

    /// <summary>
    /// Splits time into sections at each timing point, which may be shifted first. Within a
    /// section, ColumnLayout.ComputeScrollDistance turns time into distance for that section's beat
    /// length, and scrollOffset adds up the distance of earlier sections so positions continue
    /// across speed changes. The matching TogglePause calls at the start and end bracket the whole
    /// rebuild.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RebuildBarLines(int fromTime, bool clearExisting)
    {
        AudioEngine.TogglePause();
        // A rebuild removes and disposes the old bar lines and strips every object's
        // transformations, so the movement chains below start fresh instead of extending old ones.
        if (clearExisting)
        {
            SpriteManager.RemoveSpriteList(barLines);
            barLines.ForEach(line => line.Dispose());
            barLines.Clear();
            HitObjects.ForEach(ResetHoldObject);
        }
        var timingPoints = AudioEngine.BeatTimingPoints;
        var listNotesTexts = new List<TimingPoint>(timingPoints.Count);
        var list = HitObjects.FindAll(hitObject => hitObject.EndTime > fromTime);
        if (timingPoints.Count == 0)
            throw new Exception("noNotesLeft");
        for (int pointIndex = 0; pointIndex < timingPoints.Count; pointIndex++)
        {
            // Points are cloned so shifting offsets here leaves AudioEngine.BeatTimingPoints as
            // they are.
            TimingPoint point = (TimingPoint)timingPoints[pointIndex].Clone();

            // A point inside an object moves to 2 ms after that object's end, so a speed change
            // never lands mid-object. Example: a point at 5000 inside a hold from 4800 to 5300
            // moves to 5302. Find uses the first such object in list order.
            HitObject crossingObject = list.Find(hitObject => hitObject.StartTime < point.Offset && hitObject.EndTime > point.Offset);
            if (crossingObject != null)
                point.Offset = crossingObject.EndTime + 2;
            listNotesTexts.Add(point);
        }
        int sectionIndex = 0;
        double scrollOffset = 0;
        // Steps back from the first point by whole beats until below zero, then four beats more,
        // so the first section starts before time 0. Example: offset 500 and beat 400 go 500, 100,
        // -300, then -300 - 1600 = -1900.
        double firstBarTime = listNotesTexts[0].Offset;
        while (firstBarTime >= 0)
            firstBarTime -= listNotesTexts[0].BeatLength;
        firstBarTime -= 4 * listNotesTexts[0].BeatLength;
        barLines = new List<AnimatedSprite2>();
        for (; sectionIndex < listNotesTexts.Count; sectionIndex++)
        {
            double sectionStart = sectionIndex > 0 ? listNotesTexts[sectionIndex].Offset : firstBarTime;
            double beatLength = listNotesTexts[sectionIndex].BeatLength;
            // The last section runs to lastObjectEndTime; every other section ends at the next
            // point's offset.
            double sectionEnd = sectionIndex == listNotesTexts.Count - 1 ? lastObjectEndTime : listNotesTexts[sectionIndex + 1].Offset;
            double sectionLength = sectionEnd - sectionStart;
            double sectionDistance = ColumnLayout.ComputeScrollDistance(beatLength, (int)sectionLength);
            for (int i = 0; i < list.Count; i++)
            {
                var note = (ManiaHitObject)list[i];
                // Only objects overlapping the section get a Y here; a later overlapping section
                // overwrites it.
                if (note.StartTime > sectionEnd || note.EndTime <= sectionStart)
                    continue;
                // Y counts up from the 400 baseline, minus the in-section distance to the note
                // start and the distance of all earlier sections.
                note.Position.Y = 400 - ColumnLayout.ComputeScrollDistance(beatLength, (int)(note.StartTime - sectionStart)) - (float)scrollOffset;
            }

            // Lines are placed every beatLength * TimeSignature ms from the point's own offset,
            // even in the first section, stopping 1 ms short of the section end. Example: beat 500
            // with TimeSignature 4 gives a line every 2000 ms.
            for (double lineTime = listNotesTexts[sectionIndex].Offset; lineTime < sectionEnd - 1; lineTime += beatLength * (int)listNotesTexts[sectionIndex].TimeSignature)
            {
                AnimatedSprite2 barLine = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Microsoft.Xna.Framework.Vector2(ColumnLayout.ColumnPadding, 400), 0.62f, false, Color.White);
                // Lines start fully transparent; only the fades added at the end make them
                // visible.
                barLine.Opacity = 0f;
                barLine.isCulledOnScreen = true;
                barLine.Scale = new Vector2(ColumnLayout.AccumulatedWidth * 1.6f, 1.2f);
                barLine.InitialPosition.Y = 400 - ColumnLayout.ComputeScrollDistance(beatLength, (int)(lineTime - sectionStart)) - (float)scrollOffset;
                barLine.Tag = (int)lineTime;
                barLines.Add(barLine);
                SpriteManager.AddSprite(barLine);
            }
            // Added after the section so the next section starts where this one's scroll ended.
            scrollOffset += sectionDistance;
        }
        // Second pass: for each section, each affected sprite gets a MovementY that adds the
        // section's distance over the section's length. It starts at the end value and end time of
        // the sprite's last transform, or at its laid-out Y and the section start if it has none,
        // so the movements chain without gaps.
        for (sectionIndex = 0; sectionIndex < listNotesTexts.Count; sectionIndex++)
        {
            double sectionStart = sectionIndex > 0 ? listNotesTexts[sectionIndex].Offset : firstBarTime;
            double beatLength = listNotesTexts[sectionIndex].BeatLength;
            double sectionEnd = sectionIndex == listNotesTexts.Count - 1 ? lastObjectEndTime : listNotesTexts[sectionIndex + 1].Offset;
            double sectionLength = sectionEnd - sectionStart;
            double sectionDistance = ColumnLayout.ComputeScrollDistance(beatLength, (int)sectionLength);
            for (int i = 0; i < list.Count; i++)
            {
                var note = (ManiaHitObject)list[i];
                // Objects that ended before this section are left alone; objects starting later
                // still get this section's movement.
                if (note.EndTime <= sectionStart)
                    continue;
                for (int j = 0; j < note.SpriteCollection.Count; j++)
                {
                    int moveStart = (int)sectionStart;
                    AnimatedSprite2 sprite = note.SpriteCollection[j];
                    // A sprite's Tag, when set, is read as a float offset below the object's Y.
                    float moveFrom = note.Position.Y - (sprite.Tag != null ? (float)sprite.Tag : 0f);
                    List<Transformation> transforms = sprite.transformations;
                    if (transforms.Count > 0)
                    {
                        moveFrom = transforms[transforms.Count - 1].EndFloat;
                        moveStart = transforms[transforms.Count - 1].EndTime;
                    }
                    transforms.Add(new Transformation(TransformationType.MovementY, moveFrom, moveFrom + (float)sectionDistance, moveStart, moveStart + (int)sectionLength)); 
                    // Once a sprite has a newer transform, its oldest one is dropped if that
                    // transform ended above the top (Y < 0); at most one is dropped per section.
                    if (transforms.Count > 1 && transforms[0].EndFloat < 0) 
                        transforms.RemoveAt(0);
                }
            }
            for (int lineIndex = 0; lineIndex < barLines.Count; lineIndex++)
            {
                int lineTime = (int)barLines[lineIndex].Tag;
                // Lines at or before the section start get no movement for this section.
                if (lineTime <= sectionStart)
                    continue;
                List<Transformation> transforms = barLines[lineIndex].transformations;
                float moveFrom = barLines[lineIndex].InitialPosition.Y;
                int moveStart = (int)sectionStart;
                if (transforms.Count > 0)
                {
                    moveFrom = transforms[transforms.Count - 1].EndFloat;
                    moveStart = transforms[transforms.Count - 1].EndTime;
                }
                transforms.Add(new Transformation(TransformationType.MovementY, moveFrom, moveFrom + (float)sectionDistance, moveStart, (int)(moveStart + sectionLength))); 
                if (transforms.Count > 1 && transforms[0].EndFloat < 0) 
                    transforms.RemoveAt(0);
            }
        }
        // Each line fades in over 128 ms ending PreEmptTime before its time, then fades out over
        // the 128 ms ending at its time. Example: a line at 10000 with PreEmptTime 400 fades in
        // from 9472 to 9600 and out from 9872 to 10000.
        foreach (AnimatedSprite2 barLine in barLines)
        {
            int lineTime = (int)barLine.Tag;
            ((List<Transformation>)barLine.transformations).Add(new Transformation(TransformationType.Fade, 0f, 1f, lineTime - PreEmptTime - 128, lineTime - PreEmptTime)); 
            ((List<Transformation>)barLine.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, lineTime - 128, lineTime)); 
        }
        AudioEngine.TogglePause(); 
    }

    internal override void FindVisibleRange() 
    {
        // HitObjects must stay sorted in the order BinarySearch uses, and a miss yields the complement of
        // the insertion point. The window opens PreEmptTime + 20 ms before now.
        int first = HitObjects.BinarySearch(new PlaceholderHitObject(AudioEngine.CurrentTime - PreEmptTime - 20));
        if (first < 0) first = ~first;
        int last = first;
        // The scan stops at the first object starting more than 200 ms ahead, which is still
        // included, or at the last object. At time 1000 this includes objects up to the first one
        // starting after 1200.
        for (; last < HitObjectCount - 1; last++)
            if (HitObjects[last].StartTime > AudioEngine.CurrentTime + 200)
                break;
        // A search position past the end leaves nothing visible.
        if (first == HitObjectCount) 
        {
            cut.Clear();
            VisibleObjectCount = 0;
            return;
        }
        cut = HitObjects.GetRange(first, 1 + (last - first));
        VisibleObjectCount = cut.Count;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void UpdateHitObjects()
    {
        // Once a branch below flags a column, later objects in cut for that column are skipped in
        // this call. Because cut is walked in order, the earliest eligible object takes the key
        // edge, and the loop at the end treats unflagged columns as idle.
        bool[] columnHandled = new bool[ColumnLayout.ColumnCount]; 
        GameplayComponent.IsAlternateMode = false;

        int index;
        for (index = 0; index < VisibleObjectCount; index++)
        {
            ManiaHitObject e = (ManiaHitObject)cut[index];
            // dii is cleared so an object's sprites are removed only once, the first time it is
            // more than 20 ms past its end.
            if (e.EndTime < AudioEngine.CurrentTime - 20 && e.dii)
            { 
                e.dii = false;
                SpriteManager.RemoveSpriteList(e.SpriteCollection);
                e.SpriteCollection.Clear();
            }

            if (!columnHandled[e.Column]) 
                if (!e.isHitFinished && AudioEngine.CurrentTime >= e.StartTime - noteLeadTime)
                {
                    // Objects past EndTime by HitWindow100 are judged without input, before any key state
                    // is looked at.
                    if (AudioEngine.CurrentTime - HitWindow100 >= e.EndTime && !e.isHitFinished)
                    { 
                        ProcessHitResult(e);
                    }
                    else if (e.NoteType == NoteType.Long && !e.isHitFinished && !e.WasPressed && !e.WasReleased && AudioEngine.CurrentTime - HitWindow50 >= e.StartTime)
                    { 
                        // An untouched long note HitWindow50 ms past its start is
                        // judged, and its column is claimed.
                        ProcessHitResult(e);
                        columnHandled[e.Column] = true;
                    }
                    else if (InputState.ColumnKeysDown[e.Column] && !InputState.LastColumnKeysDown[e.Column])
                    { 
                        if (e.NoteType == NoteType.Normal)
                        {
                            e.WasPressed = true;
                            e.PressTime = AudioEngine.CurrentTime;
                            columnHandled[e.Column] = true;
                            ProcessHitResult(e);
                        }
                        else
                        {
                            if (e.NoteType == NoteType.Long && !e.WasPressed)
                            { 
                                GameplayComponent.IsAlternateMode = true;
                                e.PressTime = AudioEngine.CurrentTime;
                                columnHandled[e.Column] = true;
                                e.WasPressed = true;
                                var holdEffect = new AnimatedSprite(holdEffectFrames, FieldType.Standard, 
                                    Anchor.Centre, RestartTarget.Audio, new Microsoft.Xna.Framework.Vector2(ColumnLayout.ColumnPositions[e.Column] + ColumnLayout.ColumnWeights[e.Column] / 2f, 400),
                                    0.98f, true, Color.White); 
                                // The hold animation spreads its frames over 140 ms, so seven
                                // frames change every 20 ms.
                                holdEffect.SetFrameDelay(140f / holdEffectFrames.Length);

                                ((List<Transformation>)holdEffect.transformations).Add(new Transformation(TransformationType.Fade, 0.4f, 1f, AudioEngine.CurrentTime, AudioEngine.CurrentTime + 10, FadeDirection.In)); 

                                holdEffectSprites[e.Column] = holdEffect;
                                SpriteManager.AddSprite(holdEffect);
                                // TryHitNote returns false when the press already judged the note,
                                // so hold sounds start only when the hold goes on.
                                if (TryHitNote((HoldNote)e))
                                    e.StartHoldSounds();
                            }
                        }
                    }
                    else if (!InputState.ColumnKeysDown[e.Column] && InputState.LastColumnKeysDown[e.Column])
                    {
                        if (e.NoteType == NoteType.Long && e.WasPressed && !e.WasReleased)
                        { 
                            e.WasReleased = true;
                            e.ReleaseTime = AudioEngine.CurrentTime;
                            ProcessHitResult(e);
                        }
                    }
                    else
                        if (InputState.ColumnKeysDown[e.Column] && InputState.LastColumnKeysDown[e.Column] &&
                            e.NoteType == NoteType.Long && e.WasPressed && !e.WasReleased)
                        {
                            columnHandled[e.Column] = true;
                            RegisterHitResult((HoldNote)e);
                            GameplayComponent.IsAlternateMode = true;
                        }
                }
        }

        // Outside the Playing phase, the idle-column handling below is skipped.
        if (GameplayComponent.Instance.CurrentState != GamePhase.Playing)
            return;
        
        for (int i = 0; i < ColumnLayout.ColumnCount; i++)
            if (!columnHandled[i])
            {
                // A column no object flagged loses its hold effect at once.
                if (holdEffectSprites[i] != null)
                    holdEffectSprites[i].FadeOutImmediately();
                // For a press no object claimed, the next note in this column within cut gets
                // PlayHitSound. With none, the sample gets max(5,
                // hwa * 3 / 5): hwa 100 gives 60, and hwa 5 gives 5.
                if (InputState.ColumnKeysDown[i] && !InputState.LastColumnKeysDown[i])
                { 
                    ManiaHitObject nextNote = (ManiaHitObject)cut.Find(hitObject => hitObject.StartTime > AudioEngine.CurrentTime && ((ManiaHitObject)hitObject).Column == i);
                    if (nextNote != null) 
                        nextNote.PlayHitSound();
                    else
                        AudioEngine.PlaySkinSample("lostAHitObject", Math.Max(5, AudioEngine.EffectVolume * 3 / 5));
                }
            }
    }

    /// <summary>
    /// Checks the note's combo tick and shows it only when the result is above Ignore; _ho records
    /// the note being handled.
    /// </summary>
    internal HitResult RegisterHitResult(HoldNote note)
    {
        _ho = note;
        HitResult result = note.CheckComboTick();
            if (result > HitResult.Ignore) 
                showResult(result, string.Empty, note);
        return result;
    }

    /// <summary>
    /// When Press returns a result below Ignore, the note is judged at once as if released 1 ms
    /// after its start. Returns true for Ignore or better, meaning the hold goes on.
    /// </summary>
    internal bool TryHitNote(HoldNote note)
    {
        _ho = note;
        HitResult result = note.Press();
            if (result < HitResult.Ignore) 
            {
                note.ReleaseTime = note.StartTime + 1;
                note.WasReleased = true;
                ProcessHitResult(note);
            }
        return result >= HitResult.Ignore;
    }

    /// <summary>
    /// Judges the object, then shows the outcome. On a hit the object's sprites fade out; on a miss
    /// they turn dim gray. The shared judgement sprite restarts with a new texture, and a pressed
    /// long note's hold effect fades out. A hit also adds a one-shot hit effect and is reported
    /// through OnHitRecorded. On an Ignore result the method returns right after currentHitObject
    /// is set.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override HitResult ProcessHitResult(HitObject hitObject)
    {
        _ho = hitObject;
        HitResult result = hitObject.Judge();
        // currentHitObject is updated before the Ignore check, so it moves even for ignored results.
        int searchIndex = HitObjects.BinarySearch(hitObject);
        currentHitObject = searchIndex < 0 ? ~searchIndex : searchIndex;
        if (result == HitResult.Ignore)
            return result;
        // Under Perfect, the 200, 100 and 50 results become MissBemani before any display; all
        // other results are kept.
        if (perfectModeActive)
            switch (result)
            {
                case HitResult.BemaniHit200:
                case HitResult.BemaniHit100:
                case HitResult.BemaniHit50:
                    result = HitResult.MissBemani; break;
            }
        ManiaHitObject note = (ManiaHitObject)hitObject;
        // Ignore has already returned, so the else branch covers results below Ignore.
        if (result > HitResult.Ignore)
            note.SpriteCollection.ForEach(AddFadeIn); 
        else
            note.SpriteCollection.ForEach(FlashDimGray); 
        // Only BemaniHit300 and BemaniHit100 get their own textures; every other result, misses
        // included, uses the same path as BemaniHit200.
        string texturePath = "画面/多键模式/方向键/上/Rhythm-Red";
        switch (result)
        {
            case HitResult.BemaniHit300:
                texturePath = "画面/多键模式/方向键/上/Rhythm-Red"; break;
            case HitResult.BemaniHit200:
                texturePath = "画面/多键模式/方向键/上/Rhythm-Yellow"; break;
            case HitResult.BemaniHit100:
                texturePath = "画面/多键模式/方向键/上/Rhythm-Blue"; break;
            case HitResult.BemaniHit50:
                texturePath = "画面/多键模式/方向键/上/Rhythm-Yellow"; break;
            case HitResult.BemaniHit300g:
                texturePath = "画面/多键模式/方向键/上/Rhythm-Yellow"; break;
            case HitResult.MissBemani:
            default:
                texturePath = "画面/多键模式/方向键/上/Rhythm-Yellow"; break;
        }
            
        // Clearing the transforms first cuts off any judgement still showing. The new one fades in
        // over 10 ms, then fades out and shrinks from 0.5 to 0.2 between 130 and 160 ms.
        judgementSprite.Texture = SkinManager.LoadTexture(texturePath, BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.OsuMania ? SkinSource.All : SkinSource.Osu | SkinSource.Skin);
        ((List<Transformation>)judgementSprite.transformations).Clear();
        judgementSprite.scaleValue = 0.5f;

        ((List<Transformation>)judgementSprite.transformations).Add(new Transformation(TransformationType.Fade, 0f, 1f, AudioEngine.CurrentTime, AudioEngine.CurrentTime + 10, FadeDirection.In));
        ((List<Transformation>)judgementSprite.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, AudioEngine.CurrentTime + 130, AudioEngine.CurrentTime + 160, FadeDirection.Out));
        ((List<Transformation>)judgementSprite.transformations).Add(new Transformation(TransformationType.Scale, 0.5f, 0.2f, AudioEngine.CurrentTime + 130, AudioEngine.CurrentTime + 160, FadeDirection.Out));

        // The hold effect is faded over 10 ms here, whatever the result, so a judged long note
        // stops showing it.
        if (note.NoteType == NoteType.Long && note.WasPressed && holdEffectSprites[note.Column] != null)
            ((List<Transformation>)holdEffectSprites[note.Column].transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, AudioEngine.CurrentTime, AudioEngine.CurrentTime + 10, FadeDirection.Out));
        if (result > HitResult.Ignore)
        {
            GameplayComponent.Instance.OnHitRecorded(hitObject);
            var hitEffect = new AnimatedSprite(hitEffectFrames, FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Microsoft.Xna.Framework.Vector2(ColumnLayout.ColumnPositions[note.Column] + ColumnLayout.ColumnWeights[note.Column] / 2f, 400),
                0.98f, false, Color.White); 
            // The hit effect plays its frames once over 140 ms and fades out between 130 and 140
            // ms.
            hitEffect.SetFrameDelay(140f / hitEffectFrames.Length);
            hitEffect.LoopType = LoopMode.LoopOnce;

            ((List<Transformation>)hitEffect.transformations).Add(new Transformation(TransformationType.Fade, 0.4f, 1f, AudioEngine.CurrentTime, AudioEngine.CurrentTime + 10, FadeDirection.In));
            ((List<Transformation>)hitEffect.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, AudioEngine.CurrentTime + 130, AudioEngine.CurrentTime + 140, FadeDirection.Out));

            SpriteManager.AddSprite(hitEffect);
        }

        showResult(result, string.Empty, hitObject);

        return result;
    }

	/// <summary>
	/// Strips every sprite's transforms and, for long notes, calls UpdateDimensions with the
	/// column, so RebuildBarLines can lay objects out again.
	/// </summary>
	private static void ResetHoldObject(HitObject hitObject)
	{
		hitObject.SpriteCollection.ForEach(ClearSpriteTransforms);
		ManiaHitObject note = (ManiaHitObject)hitObject;
		if (note.NoteType == NoteType.Long)
		{
			note.UpdateDimensions(note.Column);
		}
	}

	private static void ClearSpriteTransforms(AnimatedSprite2 sprite)
	{
		((List<Transformation>)sprite.transformations).Clear();
	}

	/// <summary>
	/// Fades the sprite from 1 to 0 over 60 ms starting now; ProcessHitResult applies it to objects
	/// that were hit.
	/// </summary>
	private static void AddFadeIn(AnimatedSprite2 sprite)
	{
		((List<Transformation>)sprite.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, AudioEngine.CurrentTime, AudioEngine.CurrentTime + 60)); 
	}

	/// <summary>
	/// Tints the sprite dim gray over 60 ms; ProcessHitResult applies it to missed objects.
	/// </summary>
	private static void FlashDimGray(AnimatedSprite2 sprite)
	{
		sprite.FadeColourTo(Microsoft.Xna.Framework.Graphics.Color.DimGray, 60);
	}
}
