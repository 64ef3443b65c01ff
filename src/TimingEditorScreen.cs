/*
 * Runs the beatmap editor's timing mode. It builds the timing controls for beat length, offset,
 * slider multiplier, tick rate, tap tempo and the four beat markers, and plays a metronome through
 * two BASS sample channels. It estimates tempo from taps and snaps or shifts hit objects against
 * the timing points held by AudioEngine. Clicks and key presses only change AudioEngine.BeatLength
 * or BeatOffset, or the selected beatmap entry's slider settings, and raise pending flags.
 * LoadContent then calls ApplyPendingChanges, which waits for the left mouse button to be released
 * before marking the session modified and moving notes to follow the new timing. Resume and Pause
 * work as a pair: Resume scales the zoom by 0.4 once and Pause divides it back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Un4seen.Bass;

internal class TimingEditorScreen : ScreenBase
{
    /// <summary>
    /// Playback time of the latest tap; reset to zero whenever timing points are reset, added or
    /// removed here.
    /// </summary>
    private int lastTapTime;
    /// <summary>
    /// Set to 3 on every tap; UpdateMetronome spends one per beat boundary instead of clicking, so
    /// the metronome stays quiet for three beats after a tap.
    /// </summary>
    private int metronomeSkipCount;
    /// <summary>
    /// BASS channels are fetched once in the constructor and restarted on each click; the accent
    /// channel marks the first beat of a bar and the tick channel the others.
    /// </summary>
    private readonly int accentChannel;
    private readonly int tickChannel;
    internal AnimatedSprite2 bpmLabel;
    internal AnimatedSprite2 statusLabel;
    internal AnimatedSprite2 offsetLabel;
    /// <summary>
    /// Four sprites lit by Present; index 0 is the bar's first beat and indices 1 to 3 follow in
    /// order for a four-beat bar.
    /// </summary>
    internal AnimatedSprite2[] beatMarkers;
    /// <summary>
    /// Beat length captured before the first of a run of beat-length nudges; ApplyPendingChanges
    /// divides the new length by it to scale note positions.
    /// </summary>
    internal double pendingBeatLength;
    internal bool hasPendingBeatChange;
    private ToggleButton moveNotesToggle;
    /// <summary>
    /// Position in the current bar, written by UpdateMetronome and shown by Present together with
    /// barIndex.
    /// </summary>
    private int beatInBar;
    private int beatIndex;
    private int barIndex;
    /// <summary>
    /// Lets LoadContent refresh the menu's pattern checks only when the active beat timing section
    /// changes.
    /// </summary>
    private int lastTimingIndex;
    /// <summary>
    /// Indices from the previous UpdateMetronome call; comparing them with the new ones shows when
    /// a beat or subdivision boundary was crossed.
    /// </summary>
    private int lastBeatIndex;
    private int lastHalfBeatIndex;
    private int lastThirdBeatIndex;
    /// <summary>
    /// Beat offset before the first offset nudge, or before a timing dialog opens;
    /// ApplyPendingChanges computes the note shift from it and moves only objects at or after it.
    /// </summary>
    internal double selectionStartTime;
    internal bool hasPendingOffsetNudge;
    private AnimatedSprite2 tickRateLabel;
    internal bool hasPendingSettingChange;
    private AnimatedSprite2 sliderMultiplierLabel;
    private TextSprite hintText;
    /// <summary>
    /// Makes the next ApplyPendingChanges move notes after an offset nudge even with the toggle
    /// off; it is cleared after each apply.
    /// </summary>
    internal bool forceMoveNotes;
    private AnimatedSprite2 tapGlow;
    private bool zoomApplied;
    /// <summary>
    /// Playback times of taps in order; once it holds eight entries TapTempo fits a beat length and
    /// offset to it, and it may remove entries it treats as outliers.
    /// </summary>
    private List<int> tapTimes = new List<int>();
    internal bool playTickSounds = true;
    /// <summary>
    /// Clamp range for the slider multiplier buttons in OnStart.
    /// </summary>
    private float minSliderMultiplier = 0.4f;
    private float maxSliderMultiplier = 3.6f;

    internal TimingEditorScreen(BeatmapEditorHost host) : base(host)
    {
        // The second argument false lets BASS hand back an existing channel of the sample rather
        // than insisting on a new one.
        accentChannel = Bass.BASS_SampleGetChannel(AudioEngine.MetronomeAccentSample, false);
        tickChannel = Bass.BASS_SampleGetChannel(AudioEngine.MetronomeTickSample, false);
    }

    /// <summary>
    /// Snaps every timing section at the editor's saved beat divisor.
    /// </summary>
    internal void SnapAllToGrid()
    {
        SnapToGrid(false);
    }
    
    internal void SnapToGrid(bool selectedOnly)
    {
        SnapHitObjects(selectedOnly, Session.SavedRate);
    }
    
    /// <summary>
    /// For each beat timing section, walks grid lines spaced BeatLength/divisor from the section's
    /// offset to the next section's offset, or to the audio end for the last one. At each line it
    /// gathers objects whose start, or spinner end, falls within half a step. It moves one only
    /// when exactly one matches, so crowded lines are left alone. Example: beat length 500 and
    /// divisor 4 give a step of 125 and a window of ±62.5 around each line.
    /// </summary>
    internal void SnapHitObjects(bool selectedOnly, int divisor)
    {
        // Without beat timing points there is no grid, so nothing is committed or moved.
        if (AudioEngine.BeatTimingPoints.Count == 0)
        {
            return;
        }
        // The edit state is committed before any object moves.
        Session.CommitEditState();
        List<TimingPoint> points = AudioEngine.BeatTimingPoints;
        int first = 0;
        int last;
        if (selectedOnly)
        {
            // BeatTimingIndex indexes the full TimingPoints list, so its point is looked up again
            // in BeatTimingPoints; first..first+1 then covers only that one section.
            first = AudioEngine.BeatTimingIndex;
            first = points.IndexOf(AudioEngine.TimingPoints[first]);
            last = first + 1;
        }
        else
        {
            last = points.Count;
        }
        for (int i = first; i < last; i++)
        {
            TimingPoint point = points[i];
            double time = point.Offset;
            if (i == 0)
            {
                // For the first section the grid start is stepped back by whole beats until it
                // reaches zero or less, so objects before the first timing point still get grid
                // lines. Example: offset 1200 and beat length 500 give 700, 200, then -300.
                while (time > 0.0)
                {
                    time -= point.BeatLength;
                }
            }
            double step = point.BeatLength / (double)divisor;
            // A section ends where the next one starts; the last one runs to the audio length.
            double end = (i < points.Count - 1) ? points[i + 1].Offset : AudioEngine.AudioLength;
            List<HitObject> matches = new List<HitObject>();
            while (time < end)
            {
                double windowStart = time - step / 2.0;
                double windowEnd = time + step / 2.0;
                matches.Clear();
                bool matchedEnd = false;
                foreach (HitObject hitObject in Session.Beatmap.HitObjects)
                {
                    if ((double)hitObject.StartTime >= windowStart && (double)hitObject.StartTime <= windowEnd)
                    {
                        matches.Add(hitObject);
                    }
                    // A spinner whose end is in the window counts as a separate match. If its
                    // start and end both fall in the same window the count is 2 and nothing moves.
                    if ((hitObject.Type & HitObjectType.Spinner) > 0 && (double)hitObject.EndTime >= windowStart && (double)hitObject.EndTime <= windowEnd)
                    {
                        matches.Add(hitObject);
                        matchedEnd = true;
                    }
                }
                if (matches.Count == 1)
                {
                    // With exactly one match, matchedEnd can only be true if that match was a
                    // spinner end, so the end time is moved instead of the start.
                    if (matchedEnd)
                    {
                        // The cast truncates the fractional grid time toward zero.
                        matches[0].SetEndTime((int)time);
                    }
                    else
                    {
                        matches[0].SetStartTime((int)time);
                    }
                }
                time += step;
            }
        }
        Timeline.Refresh(true);
        Timeline.RefreshTimingSections(false);
    }
    
    /// <summary>
    /// Moves each selected object to its nearest grid line and then by `beats` grid steps. The step
    /// comes from the first selected object's beat length divided by the saved divisor and is used
    /// for all objects. With beats = 0, as the L key passes, the objects are only snapped.
    /// </summary>
    internal void NudgeSelectedBeats(int beats)
    {
        if (Session.Selection.SelectedObjects.Count > 0)
        {
            double step = AudioEngine.BeatLengthAt(Session.Selection.SelectedObjects[0].StartTime, false) / (double)Session.SavedRate;
            foreach (HitObject hitObject in Session.Selection.SelectedObjects)
            {
                hitObject.SetStartTime(SnapTimeToGrid((int)hitObject.StartTime) + (int)((double)beats * step));
            }
            Timeline.Refresh(true);
        }
    }

    /// <summary>
    /// Uses the time as its own reference, so neither neighbouring grid line is excluded.
    /// </summary>
    internal int SnapTimeToGrid(double time)
    {
        return GetNearestGridTime(time, Session.SavedRate, time);
    }
    
    /// <summary>
    /// When time and reference differ, a grid line equal to the reference is skipped, so the result
    /// moves away from the reference position.
    /// </summary>
    internal int SnapTimeToGrid(double time, double reference)
    {
        return GetNearestGridTime(time, Session.SavedRate, reference);
    }
    
    /// <summary>
    /// Returns the grid line nearest to time in the section that contains reference. Grid lines lie
    /// at offset + k·step with step = beat length/divisor. Example: offset 100, beat 500, divisor
    /// 4, time 370 gives step 125, index 2, neighbours 350 and 475, result 350. With no timing
    /// points the time is only truncated to an int.
    /// </summary>
    internal int GetNearestGridTime(double time, int divisor, double reference)
    {
        if (AudioEngine.TimingPoints.Count == 0)
        {
            return (int)time;
        }
        double offset = AudioEngine.BeatOffsetAt(reference);
        double step = AudioEngine.BeatLengthAt(reference, false) / (double)divisor;
        int index;
        // Casting to int truncates toward zero, so for times before the offset the index is
        // lowered by one to land on the line at or before the time. Example: offset 100, step 125,
        // time 40 gives (int)(-0.48) = 0, then -1, with neighbours -25 and 100.
        if (time - offset < 0.0)
        {
            index = (int)((time - offset) / step) - 1;
        }
        else
        {
            index = (int)((time - offset) / step);
        }
        int before = (int)((double)index * step + offset);
        int after = (int)((double)(index + 1) * step + offset);
        // Both neighbours are truncated ints and are compared with the double reference; only an
        // exact match triggers the exclusion.
        if (reference != time)
        {
            if (before == reference)
            {
                return after;
            }
            if (after == reference)
            {
                return before;
            }
        }
        // On an exact tie the later grid line wins.
        if (time - (double)before < (double)after - time)
        {
            return before;
        }
        return after;
    }
    
    protected override void PrepareContent()
    {
    }
    
    /// <summary>
    /// Resets the current beat section so it can be timed again. Its beat length becomes 0 and its
    /// offset becomes 0 for the first section, or 1000 ms after the previous section's offset.
    /// Playback then seeks there. When there is no beat section, playback is only paused or
    /// resumed. Taps are cleared and timing points refreshed in both cases.
    /// </summary>
    internal void RestartPlayback()
    {
        if (AudioEngine.BeatTimingIndex >= 0)
        {
            AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength = 0.0;
            if (AudioEngine.BeatTimingIndex == 0)
            {
                AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].Offset = 0.0;
            }
            else
            {
                AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].Offset = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex - 1].Offset + 1000.0;
            }
            lastTapTime = 0;
            AudioEngine.SeekTo((int)AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].Offset);
        }
        else
        {
            AudioEngine.TogglePause();
        }
        tapTimes.Clear();
        AudioEngine.UpdateTimingPoints(true);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TapTempo()
    {
        // Tapping starts playback, because taps are measured against the playback clock.
        if (AudioEngine.PlaybackStatus != TransportState.Playing)
        {
            AudioEngine.TogglePause();
        }
        metronomeSkipCount = 3;
        // A second tap in the same millisecond is ignored, so it cannot add a zero-length
        // interval.
        if (tapTimes.Count > 0 && Clock<int>.Read(AudioEngine.CurrentTime) == tapTimes[tapTimes.Count - 1])
        {
            return;
        }
        // A tap earlier than the last recorded one means playback was moved back, so the old taps
        // no longer line up and are discarded.
        if (tapTimes.Count > 0 && tapTimes[tapTimes.Count - 1] > Clock<int>.Read(AudioEngine.CurrentTime))
        {
            tapTimes.Clear();
        }
        // With only one earlier tap, a gap over a second treats that tap as stale and starts
        // again.
        if (tapTimes.Count == 1 && Clock<int>.Read(AudioEngine.CurrentTime) - tapTimes[0] > 1000)
        {
            tapTimes.Clear();
        }
        // Progress messages depend on the count before this tap is added: counts 0 and 2, a
        // countdown for 4 to 7 (showing 7 - count, so 3 down to 0), and milestones at 8, 16, 32
        // and 64.
        if (tapTimes.Count == 0)
        {
            NotificationManager.ShowMessage(Module1.TextX<string>(1454289331), 5000);
        }
        else
        {
            if (tapTimes.Count == 2)
            {
                NotificationManager.ShowMessage(Module1.TextX<string>(-966559874), 5000);
            }
            else
            {
                if (tapTimes.Count >= 4)
                {
                    if (tapTimes.Count < 8)
                    {
                        NotificationManager.ShowMessage(string.Format(Module1.TextZ<string>(752956127), 7 - tapTimes.Count), 5000);
                    }
                    else
                    {
                        if (tapTimes.Count == 8)
                        {
                            NotificationManager.ShowMessage(Module1.TextX<string>(-2051257478), 5000);
                        }
                        else
                        {
                            if (tapTimes.Count == 16)
                            {
                                NotificationManager.ShowMessage(Module1.TextW<string>(1175454833), 5000);
                            }
                            else
                            {
                                if (tapTimes.Count == 32)
                                {
                                    NotificationManager.ShowMessage(Module1.TextW<string>(2141305919), 5000);
                                }
                                else
                                {
                                    if (tapTimes.Count == 64)
                                    {
                                        NotificationManager.ShowMessage(Module1.TextY<string>(1126751944), 5000);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        tapTimes.Add(Clock<int>.Read(AudioEngine.CurrentTime));
        if (tapTimes.Count >= 8)
        {
            double averageGap;
            double error;
            double bestBpm;
            double beatLength;
            double bestOffset;
            // Each pass either removes taps and restarts with continue, or settles on a BPM and
            // offset and leaves with break.
            while (true)
            {
                if (tapTimes.Count < 2)
                {
                    return;
                }
                // The mean interval leaves out the first tap: it spans tap[1] to the last tap over
                // count-2 intervals. Example: eight taps 500 ms apart starting at 0 give
                // (3500-500)/6 = 500.
                averageGap = (tapTimes[tapTimes.Count - 1] - tapTimes[1]) / (tapTimes.Count - 2f);
                bool removed = false;
                for (int i = 0; i < tapTimes.Count - 1; i++)
                {
                    int gap = tapTimes[i + 1] - tapTimes[i];
                    // The first interval longer than 1.4 times the mean is treated as a missed or
                    // extra tap. The later tap is removed, and so is the one after it if there is
                    // one. Every following tap is then pulled earlier by the gap spanned, closing
                    // the hole.
                    if (Math.Abs((double)gap) > averageGap * 1.4)
                    {
                        tapTimes.RemoveAt(i + 1);
                        if (i < tapTimes.Count - 1)
                        {
                            gap = tapTimes[i + 1] - tapTimes[i];
                            tapTimes.RemoveAt(i + 1);
                        }
                        for (int j = i + 1; j < tapTimes.Count; j++)
                        {
                            tapTimes[j] -= gap;
                        }
                        removed = true;
                        break;
                    }
                }
                if (removed)
                {
                    continue;
                }
                error = 0.0;
                // The error is each interval's distance from the mean, weighted by 1 + i/64 so
                // later taps count a little more, and averaged over count-1.
                for (int i = 1; i < tapTimes.Count - 1; i++)
                {
                    error += Math.Abs(tapTimes[i + 1] - (tapTimes[i] + averageGap)) * (1.0 + i / 64.0);
                }
                error /= tapTimes.Count - 1f;
                // The candidate interval range is the mean interval widened by the error spread
                // over the same count-2 intervals.
                double maxGap = (tapTimes[tapTimes.Count - 1] - tapTimes[1] + error) / (tapTimes.Count - 2f);
                double minGap = (tapTimes[tapTimes.Count - 1] - tapTimes[1] - error) / (tapTimes.Count - 2f);
                double candidateGap = minGap;
                bestBpm = 0.0;
                beatLength = 0.0;
                double bestDifference = 10000.0;
                while (candidateGap < maxGap)
                {
                    // BPM precision grows with the tap count: whole numbers below 32 taps, one
                    // decimal from 32, two from 64. The scan step shrinks only at 64 taps: 0.1 ms
                    // below 32, 0.5 ms from 32 to 63, 0.05 ms at 64 or more.
                    double bpm = Math.Round(60000.0 / candidateGap, (tapTimes.Count >= 64) ? 2 : ((tapTimes.Count >= 32) ? 1 : 0));
                    // Keeps the rounded BPM whose beat length is closest to the mean interval.
                    // Example: range 499..501 around a mean of 500 with fewer than 32 taps rounds
                    // every candidate to 120, so 120 is chosen.
                    if (Math.Abs(60000.0 / bpm - averageGap) < bestDifference)
                    {
                        bestDifference = Math.Abs(60000.0 / bpm - averageGap);
                        bestBpm = bpm;
                    }
                    candidateGap += ((tapTimes.Count >= 64) ? 0.05 : ((tapTimes.Count < 32) ? 0.1 : 0.5));
                }
                beatLength = 60000.0 / bestBpm;
                bestOffset = -1.0;
                double bestDeviation = 1000.0;
                for (int i = 0; i < tapTimes.Count - 1; i++)
                {
                    // Assumes tap i falls on beat i and projects back to an offset; the other taps
                    // from index 1 are then checked against that grid.
                    double offset = (double)tapTimes[i] - beatLength * (double)i;
                    double deviationSum = 0.0;
                    double maxDeviation = 0.0;
                    int compared = 0;
                    for (int j = 1; j < tapTimes.Count - 1; j++)
                    {
                        if (i != j)
                        {
                            compared++;
                            deviationSum += offset + beatLength * (double)j - (double)tapTimes[j];
                            maxDeviation = Math.Max(maxDeviation, Math.Abs(offset + beatLength * (double)j - (double)tapTimes[j]));
                        }
                    }
                    double meanDeviation = Math.Abs(deviationSum) / (double)compared;
                    // A mean signed deviation above 200 ms marks tap i as off the grid. Tap 0 is
                    // dropped and the rest are shifted earlier by one mean interval. Any other tap
                    // is removed, together with the one after it, after stepping back to i-1, and
                    // the gap is closed as in the interval check.
                    if (meanDeviation > 200.0)
                    {
                        if (i == 0)
                        {
                            tapTimes.RemoveAt(i);
                            for (int j = 0; j < tapTimes.Count; j++)
                            {
                                tapTimes[j] -= (int)Math.Round(averageGap);
                            }
                            removed = true;
                            break;
                        }
                        i--;
                        int gap = tapTimes[i + 1] - tapTimes[i];
                        tapTimes.RemoveAt(i + 1);
                        if (i < tapTimes.Count - 1)
                        {
                            gap = tapTimes[i + 1] - tapTimes[i];
                            tapTimes.RemoveAt(i + 1);
                        }
                        for (int j = i + 1; j < tapTimes.Count; j++)
                        {
                            tapTimes[j] -= gap;
                        }
                        removed = true;
                        break;
                    }
                    // Of the offsets that pass, the one with the smallest worst-case deviation
                    // wins.
                    if (maxDeviation < bestDeviation)
                    {
                        bestDeviation = maxDeviation;
                        bestOffset = offset;
                    }
                }
                if (removed)
                {
                    continue;
                }
                break;
            }
            // The offset implied by the last tap, which the running offset is pulled toward below.
            double lastOffset = (double)tapTimes[tapTimes.Count - 1] - (double)(tapTimes.Count - 1) * beatLength;
            AudioEngine.BeatLength = 60000.0 / bestBpm;
            // An offset of exactly zero is taken to mean none is set yet, so the best fit is used
            // directly. Otherwise the offset moves halfway toward the last tap's offset. Example:
            // 100 and 110 give 100 - (100-110)/2 = 105.
            if (AudioEngine.BeatOffset == 0.0)
            {
                AudioEngine.BeatOffset = bestOffset;
            }
            else
            {
                AudioEngine.BeatOffset -= (AudioEngine.BeatOffset - lastOffset) / 2.0;
            }
            Session.Modified = true;
            // Outlier removal can pull the last tap earlier, so playback is moved to match it.
            if (Clock<int>.Read(AudioEngine.CurrentTime) != tapTimes[tapTimes.Count - 1])
            {
                AudioEngine.SeekTo(tapTimes[tapTimes.Count - 1]);
            }
        }
        lastTapTime = Clock<int>.Read(AudioEngine.CurrentTime);
    }
    
    /// <summary>
    /// Applies pending edits first so the metronome and labels use the settled timing, then ticks
    /// the metronome only when timing exists. It refreshes the menu's pattern checks when the beat
    /// section changes.
    /// </summary>
    internal override void LoadContent()
    {
        ApplyPendingChanges();
        if (AudioEngine.HasTiming)
        {
            UpdateMetronome();
        }
        if (AudioEngine.BeatTimingIndex != lastTimingIndex)
        {
            lastTimingIndex = AudioEngine.BeatTimingIndex;
            GameHost.EditorMenu.SetPatternChecks(AudioEngine.CurrentTimeSignature);
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void OnCopy()
    {
        StringBuilder text = new StringBuilder();
        int index = 0;
        while (index < AudioEngine.TimingPoints.Count)
        {
            TimingPoint point = AudioEngine.TimingPoints[index];
            if (point.TimingChange)
            {
                text.AppendFormat(Module1.TextY<string>(1429562482), point.Offset, point.Bpm, index + 1);
            }
            else
            {
                text.AppendFormat(Module1.TextY<string>(-1676821203), point.Offset, Math.Round(-100.0 / point.BeatLength, 1), index + 1);
            }
            index++;
        }
        try
        {
            System.Windows.Forms.Clipboard.SetText(text.ToString());
        }
        catch (Exception)
        {
            NotificationManager.ShowErrorNotification(Module1.TextW<string>(2111955867));
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnStart()
    {
        Canvas.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextZ<string>(462302520)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(120f, 85f), 0f, true, Color.White, EditorMode.Timing));
        Canvas.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextS<string>(1629960884)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(450f, 0f), 0f, true, Color.White, EditorMode.Timing));
        int row = 120;
        int rowHeight = 30;
        Canvas.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextX<string>(-1027912242)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(258f, (float)row), 0.2f, true, Color.White, EditorMode.Timing));
        AnimatedSprite2 button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextS<string>(-2000913275)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(270f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.isReversed = true;
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.assetName = Module1.TextW<string>(-1085085109);
        // The left beat button lengthens the beat, which lowers the BPM shown as 60000/BeatLength;
        // the right button does the opposite.
        button.Completed += delegate(object sender, EventArgs args)
        {
            IncreaseBeatLength();
        };
        Canvas.AddSprite(button);
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextW<string>(1278180015)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(382f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.isReversed = true;
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.assetName = Module1.TextY<string>(4090779);
        button.Completed += delegate(object sender, EventArgs args)
        {
            DecreaseBeatLength();
        };
        Canvas.AddSprite(button);
        bpmLabel = new TextSprite("", 14f, new Vector2(324f, (float)(row + 12)), 0.9f, true, Color.White);
        bpmLabel.Tag = EditorMode.Timing;
        bpmLabel.Anchor = Anchor.Centre;
        bpmLabel.hasAnimations = true;
        bpmLabel.LoopTransformation = new Transformation(Color.White, Color.YellowGreen, 0, 200);
        bpmLabel.Completed += delegate(object sender, EventArgs args)
        {
            // Clicking the BPM value opens the short form of the timing editor focused on BPM.
            OpenTimingEditor(TimingSource.BPM, false);
        };
        bpmLabel.assetName = Module1.TextW<string>(780579446);
        Canvas.AddSprite(bpmLabel);
        TextSprite label = new TextSprite(Module1.TextX<string>(-1209249247), 14f, new Vector2(155f, (float)(row + 3)), 0.9f, true, Color.White);
        label.TextAlignment = HorizontalAnchor.Right;
        label.TextBounds = new Vector2(100f, 20f);
        label.Tag = EditorMode.Timing;
        Canvas.AddSprite(label);
        row += rowHeight;
        hintText = new TextSprite(Module1.TextZ<string>(-372395413), 14f, new Vector2(145f, (float)row), 0.9f, true, Color.White);
        hintText.Tag = EditorMode.Timing;
        Canvas.AddSprite(hintText);
        // The gap after the hint text is 1.2 rows, (int)(30·1.2) = 36 px.
        row += (int)((double)rowHeight * 1.2);
        Canvas.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextW<string>(-1253847908)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(258f, (float)row), 0.2f, true, Color.White, EditorMode.Timing));
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextZ<string>(743515990)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(270f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.isReversed = true;
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        // The offset row's left button lowers the offset and the right one raises it.
        button.Completed += OnOffsetDecreaseClick;
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.assetName = Module1.TextW<string>(751229394);
        Canvas.AddSprite(button);
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextS<string>(-1049510040)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(382f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.isReversed = true;
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.assetName = Module1.TextZ<string>(1297000453);
        button.Completed += OnOffsetIncreaseClick;
        Canvas.AddSprite(button);
        offsetLabel = new TextSprite("", 14f, new Vector2(324f, (float)(row + 12)), 0.9f, true, Color.White);
        offsetLabel.Tag = EditorMode.Timing;
        offsetLabel.Anchor = Anchor.Centre;
        offsetLabel.hasAnimations = true;
        offsetLabel.LoopTransformation = new Transformation(Color.White, Color.YellowGreen, 0, 200);
        offsetLabel.Completed += delegate(object sender, EventArgs args)
        {
            OpenTimingEditor(TimingSource.Offset, false);
        };
        offsetLabel.assetName = Module1.TextW<string>(962666956);
        Canvas.AddSprite(offsetLabel);
        label = new TextSprite(Module1.TextW<string>(-1407935681), 14f, new Vector2(155f, (float)(row + 3)), 0.9f, true, Color.White);
        label.TextAlignment = HorizontalAnchor.Right;
        label.TextBounds = new Vector2(100f, 20f);
        label.Tag = EditorMode.Timing;
        Canvas.AddSprite(label);
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextS<string>(1564015165)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(455f, 146f), 0.9f, true, Color.White, EditorMode.Timing);
        button.hasAnimations = true;
        button.LoopTransformation = new Transformation(TransformationType.Scale, 1f, 1.1f, 0, 200);
        button.Completed += delegate(object sender, EventArgs args)
        {
            ShowTimingDialog();
        };
        button.assetName = Module1.TextX<string>(472047116);
        Canvas.AddSprite(button);
        row += rowHeight;
        moveNotesToggle = new ToggleButton(Module1.TextS<string>(468956881), new Vector2(145f, (float)row), 0.9f, true);
        moveNotesToggle.Caption = Module1.TextZ<string>(-897310635);
        // Each toggle sprite is tagged so it belongs to the timing mode like the other controls.
        foreach (AnimatedSprite2 sprite in moveNotesToggle.Items)
        {
            sprite.Tag = EditorMode.Timing;
        }
        Canvas.AddSpriteList(moveNotesToggle.Items);
        row += 60;
        label = new TextSprite(Module1.TextW<string>(-814947443), 14f, new Vector2(155f, (float)(row + 3)), 0.9f, true, Color.White);
        label.TextAlignment = HorizontalAnchor.Right;
        label.TextBounds = new Vector2(100f, 20f);
        label.Tag = EditorMode.Timing;
        Canvas.AddSprite(label);
        Canvas.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextZ<string>(499814238)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(258f, (float)row), 0.2f, true, Color.White, EditorMode.Timing));
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextS<string>(-2000913275)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(270f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.isReversed = true;
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.Completed += delegate(object sender, EventArgs args)
        {
            // Ctrl gives fine steps of 0.01 instead of 0.1, and Math.Max keeps the multiplier at
            // or above 0.4.
            if (KeyboardHandler.ControlPressed)
            {
                BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier = Math.Max((double)minSliderMultiplier, BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier - 0.01);
            }
            else
            {
                BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier = Math.Max((double)minSliderMultiplier, BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier - 0.1);
            }
            hasPendingSettingChange = true;
        };
        Canvas.AddSprite(button);
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextX<string>(-1720921865)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(382f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.isReversed = true;
        button.hasAnimations = true;
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.Completed += delegate(object sender, EventArgs args)
        {
            // Math.Min caps the multiplier at 3.6.
            if (KeyboardHandler.ControlPressed)
            {
                BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier = Math.Min((double)maxSliderMultiplier, BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier + 0.01);
            }
            else
            {
                BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier = Math.Min((double)maxSliderMultiplier, BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier + 0.1);
            }
            hasPendingSettingChange = true;
        };
        Canvas.AddSprite(button);
        sliderMultiplierLabel = new TextSprite("", 14f, new Vector2(324f, (float)(row + 12)), 0.9f, true, Color.White);
        sliderMultiplierLabel.Tag = EditorMode.Timing;
        sliderMultiplierLabel.Anchor = Anchor.Centre;
        Canvas.AddSprite(sliderMultiplierLabel);
        row += rowHeight;
        label = new TextSprite(Module1.TextX<string>(-1036676866), 14f, new Vector2(155f, (float)(row + 3)), 0.9f, true, Color.White);
        label.TextAlignment = HorizontalAnchor.Right;
        label.TextBounds = new Vector2(100f, 20f);
        label.Tag = EditorMode.Timing;
        Canvas.AddSprite(label);
        Canvas.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextW<string>(-1253847908)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(258f, (float)row), 0.2f, true, Color.White, EditorMode.Timing));
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextW<string>(-1568010652)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(270f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.hasAnimations = true;
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.Completed += OnTickRateDecreaseClick;
        Canvas.AddSprite(button);
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextZ<string>(-597465721)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(382f, (float)(row + 10)), 0.9f, true, Color.White, EditorMode.Timing);
        button.hasAnimations = true;
        button.LoopTransformation = new Transformation(Color.White, Color.Orange, 0, 140);
        button.PendingTransformation = new Transformation(TransformationType.Scale, 1.2f, 1f, 0, 200);
        button.Completed += delegate(object sender, EventArgs args)
        {
            // The rate is truncated to a whole number before adding one, and only below 4, so 3.5
            // becomes 4 and 4 stays 4.
            if (BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate < 4.0)
            {
                BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate = (double)((int)BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate + 1);
                hasPendingSettingChange = true;
            }
        };
        Canvas.AddSprite(button);
        tickRateLabel = new TextSprite("", 14f, new Vector2(324f, (float)(row + 12)), 0.9f, true, Color.White);
        tickRateLabel.Tag = EditorMode.Timing;
        tickRateLabel.Anchor = Anchor.Centre;
        Canvas.AddSprite(tickRateLabel);
        beatMarkers = new AnimatedSprite2[]
        {
            new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextW<string>(143566130)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(512f, 4f), 0.9f, true, Color.White),
            new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextX<string>(568457980)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(543f, 7f), 0.9f, true, Color.White),
            new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextW<string>(143566130)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(574f, 7f), 0.9f, true, Color.White),
            new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextZ<string>(987466572)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(605f, 7f), 0.9f, true, Color.White)
        };
        // The first-beat marker is drawn 15% taller than the other three.
        beatMarkers[0].Scale = new Vector2(1f, 1.15f);
        beatMarkers[0].isCulledOnScreen = true;
        Canvas.AddSpritesWithOwner(beatMarkers, EditorMode.Timing);
        AnimatedSprite2 tapButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextY<string>(-442920510)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(514f, 28f), 0.99f, true, Color.White, EditorMode.Timing);
        tapButton.assetName = Module1.TextS<string>(896143773);
        tapButton.hasAnimations = true;
        tapButton.PendingTransformation = new Transformation(TransformationType.Fade, 1f, 0.8f, 0, 200);
        tapButton.Completed += OnTapClick;
        Canvas.AddSprite(tapButton);
        // The glow is a clone of the tap button that fades 0 to 0.5 over 800 ms and back over the
        // next 800 ms, looping. Present sets its isClipped from whether timing or taps exist.
        tapGlow = tapButton.Clone();
        tapGlow.isCulled = true;
        tapGlow.isLooping = true;
        tapGlow.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.5f, 0, 800));
        tapGlow.transformations.Add(new Transformation(TransformationType.Fade, 0.5f, 0f, 800, 1600));
        tapGlow.transformations[0].Loop = true;
        tapGlow.transformations[0].LoopDelay = 800;
        tapGlow.transformations[1].Loop = true;
        tapGlow.transformations[1].LoopDelay = 800;
        tapGlow.isClipped = true;
        tapGlow.Opacity = 1f;
        Canvas.AddSprite(tapGlow);
        button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextX<string>(-1600937228)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(455f, 4f), 1f, true, Color.White, EditorMode.Timing);
        button.hasAnimations = true;
        button.PendingTransformation = new Transformation(TransformationType.Fade, 1f, 0.8f, 0, 200);
        button.Completed += OnResetClick;
        Canvas.AddSprite(button);
        statusLabel = new TextSprite("", 13f, new Vector2(230f, 20f), 1f, true, Color.White);
        statusLabel.Tag = EditorMode.Timing;
        Canvas.AddSprite(statusLabel);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DrawVelocityPreview()
    {
        List<Segment> segments = new List<Segment>();
        Color lineColour = new Color(250, 250, 250, 140);
        Color markerColour = new Color(50, 50, 50, 140);
        Vector2 centre = new Vector2(330f, 360f);
        TimingPoint active = AudioEngine.ActiveTimingPoint;
        float velocity = ((active != null) ? ((active.Bpm > 0.0) ? active.VelocityMultiplier : 1f) : 1f);
        float speed = (float)(100.0 * BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier / (double)velocity);
        float beats = (float)((int)(300f / speed));
        // When one beat is wider than 300 units the beat count truncates to 0, so half a beat is
        // drawn instead.
        if (beats == 0f)
        {
            beats = 0.5f;
        }
        float width = beats * speed;
        Vector2 halfWidth = new Vector2(width * 0.5f, 0f);
        segments.Add(new Segment(GameHost.ToScreen(centre - halfWidth), GameHost.ToScreen(centre + halfWidth)));
        GameHost.Renderer.DrawSegments(segments, BeatmapData.LineWidth * GameHost.WindowRatio, lineColour, 0f, Module1.TextY<string>(478014151), true);
        segments.Clear();
        Vector2 marker = centre - halfWidth;
        Vector2 tickStep = new Vector2((float)BeatmapData.TickInterval / velocity, 0f);
        Vector2 tick = centre - halfWidth;
        while (tick.X <= centre.X + halfWidth.X)
        {
            // Zero-length segments are drawn, one for each tick position.
            segments.Add(new Segment(GameHost.ToScreen(tick), GameHost.ToScreen(tick)));
            tick += tickStep;
        }
        GameHost.Renderer.DrawSegments(segments, BeatmapData.LineWidth * 0.2f * BeatmapData.ScaleFactor, Color.White, 0f, Module1.TextW<string>(-929239522), true);
        segments.Clear();
        double beatOffset = AudioEngine.BeatOffsetAt(Clock<int>.Read(AudioEngine.CurrentTime));
        // Beats elapsed since the section offset, times speed, is the distance travelled along the
        // track.
        double progress = (double)(Clock<int>.Read(AudioEngine.CurrentTime) - beatOffset) / AudioEngine.BeatLengthAt((double)Clock<int>.Read(AudioEngine.CurrentTime), false);
        progress *= (double)speed;
        // Distance is folded into one back-and-forth cycle of 2×width and then mirrored. Example:
        // width 280 and 400 travelled give 560 - 400 = 160. C# % keeps the sign, so negative
        // results are raised by width first.
        progress %= (double)(width * 2f);
        while (progress < 0.0)
        {
            progress += (double)width;
        }
        if (progress >= (double)width)
        {
            progress = (double)(width * 2f) - progress;
        }
        marker += new Vector2((float)progress, 0f);
        segments.Add(new Segment(GameHost.ToScreen(marker), GameHost.ToScreen(marker)));
        GameHost.Renderer.DrawSegments(segments, BeatmapData.LineWidth * GameHost.WindowRatio, markerColour, 0f, Module1.TextZ<string>(889332752), true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void Update()
    {
        foreach (TimingPoint point in AudioEngine.TimingPoints)
        {
            if (point.Offset >= Session.WindowStart && point.Offset <= Session.WindowEnd)
            {
                float position = Session.TimeToTimelineX(point.Offset) - 4f;
                // Opacity ramps over the first and last 40 px of the visible span. Example: a
                // marker 20 px in from the left edge gets 255×20/40 = 127.
                byte alpha = (byte)Math.Min(255.0, 255.0 * (double)(Math.Max(0f, Math.Min(position - Session.TickSpacing, Session.DefaultBeatLength - (position - Session.TickSpacing))) / 40.0));
                Color white = new Color(255, 255, 255, alpha);
                Color shadow = new Color(0, 0, 0, alpha);
                string caption;
                if (point.TimingChange)
                {
                    caption = string.Format(Module1.TextY<string>(-902287658), 1000.0 / point.BeatLength * 60.0, point.Offset / 1000.0);
                }
                else
                {
                    caption = string.Format(Module1.TextS<string>(-1387223991), (point.BeatLength < 0.0) ? Math.Round(-100.0 / point.BeatLength, 1) : 1.0, point.Offset / 1000.0);
                }
                // Timing changes use a white marker and inherited points a light blue one, both
                // with the edge-fade alpha.
                AnimatedSprite2 marker = new AnimatedSprite2(SkinManager.LoadTexture(Module1.TextY<string>(387232799), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(position, (float)(Session.HandleSize + (double)Session.TimelineHeight - 37f)), SpriteManager3.ComputeLowTint((int)point.Offset), true, point.TimingChange ? white : new Color(180, 210, 254, alpha), null);
                marker.hasAnimations = true;
                // Each handler captures its own point's offset, so a click seeks to the marker it
                // was made for.
                double seekTime = point.Offset;
                marker.Completed += delegate(object sender, EventArgs args)
                {
                    AudioEngine.SeekTo((int)seekTime);
                };
                TextSprite label = new TextSprite(caption, 10f, new Vector2(position + 5f, (float)(Session.HandleSize + (double)Session.TimelineHeight - 32f)), SpriteManager3.ComputeLowTint((int)point.Offset - 2), true, shadow);
                label.GetInitialOffset();
                label.TextShadow = false;
                Session.Backdrop.AddSprite(marker);
                Session.Backdrop.AddSprite(label);
            }
        }
    }
    
    internal override void OnExit()
    {
    }
    
    internal override void Resume()
    {
        GameHost.SetViewScale(1f, false);
        Session.ResetView();
        Session.DefaultZoomLevel = 5;
        Session.DefaultBeatLength = 200;
        if (!zoomApplied)
        {
            Session.ZoomFactor *= 0.4f;
        }
        zoomApplied = true;
        Session.Notes.OverlayLayer.ViewOrigin = new Vector2(0f, -13f);
        Session.Notes.ForegroundLayer.ViewOrigin = new Vector2(0f, -13f);
        base.Resume();
    }
    
    internal override void Pause()
    {
        Session.ZoomFactor /= 0.4f;
        zoomApplied = false;
        base.Pause();
    }
    
    internal override void Shutdown()
    {
        base.Shutdown();
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void Present()
    {
        byte firstBeat = 0;
        byte secondBeat = 0;
        byte thirdBeat = 0;
        byte fourthBeat = 0;
        if (AudioEngine.HasTiming)
        {
            // Holding Ctrl switches the BPM label to a second format string.
            bpmLabel.Text = string.Format((KeyboardHandler.ControlPressed) ? Module1.TextW<string>(1533642655) : Module1.TextW<string>(-376046978), 60000.0 / AudioEngine.BeatLength);
            offsetLabel.Text = string.Format(Module1.TextS<string>(-602145335), AudioEngine.BeatOffset);
            sliderMultiplierLabel.Text = string.Format(Module1.TextS<string>(356385564), BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier);
            tickRateLabel.Text = string.Format(Module1.TextZ<string>(1750609286), BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate);
            statusLabel.Text = string.Format(Module1.TextW<string>(-420072056), barIndex, beatInBar);
            if (Clock<int>.Read(AudioEngine.CurrentTime) >= AudioEngine.BeatOffset)
            {
                // Position within the bar in beats, from 0 up to the number of beats per bar.
                // Before the offset every marker stays dark.
                double beatPhase = ((double)Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) % (AudioEngine.BeatLength * (double)(int)AudioEngine.CurrentTimeSignature) / AudioEngine.BeatLength;
                if (beatPhase < 1.0)
                {
                    firstBeat = (byte)(255.0 * (1.0 - beatPhase));
                }
                else
                {
                    // After the first beat the phase is taken modulo 3, so in a four-beat bar
                    // phase 1 lights marker 1, phase 2 lights marker 2, and phase 3 wraps to 0 and
                    // lights marker 3. Example: phase 2.25 gives 255 × 0.75 = 191 on marker 2.
                    beatPhase %= 3.0;
                    if (beatPhase < 1.0)
                    {
                        fourthBeat = (byte)(255.0 * (1.0 - beatPhase));
                    }
                    else
                    {
                        if (beatPhase < 2.0)
                        {
                            secondBeat = (byte)(255.0 * (2.0 - beatPhase));
                        }
                        else
                        {
                            if (beatPhase < 3.0)
                            {
                                thirdBeat = (byte)(255.0 * (3.0 - beatPhase));
                            }
                        }
                    }
                }
            }
        }
        else
        {
            statusLabel.Text = Module1.TextX<string>(1860786461);
            bpmLabel.Text = Module1.TextY<string>(-465431863);
            offsetLabel.Text = Module1.TextW<string>(-650414028);
        }
        tapGlow.isClipped = (AudioEngine.HasTiming || tapTimes.Count > 0);
        // Every marker is refreshed each call, so markers for beats not in progress are set back
        // to zero.
        beatMarkers[0].Colour = new Color(firstBeat, firstBeat, firstBeat, 0);
        beatMarkers[1].Colour = new Color(secondBeat, secondBeat, secondBeat, 0);
        beatMarkers[2].Colour = new Color(thirdBeat, thirdBeat, thirdBeat, 0);
        beatMarkers[3].Colour = new Color(fourthBeat, fourthBeat, fourthBeat, 0);
        base.Present();
        DrawVelocityPreview();
    }
    
    private void UpdateMetronome()
    {
        // The int cast truncates toward zero, unlike Math.Floor on the next line, so before the
        // offset beatInBar is zero or negative and barIndex is too high; both are corrected below.
        beatInBar = (int)(((double)Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) / AudioEngine.BeatLength) % (int)AudioEngine.CurrentTimeSignature;
        beatIndex = (int)Math.Floor(((double)Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) / AudioEngine.BeatLength);
        barIndex = (int)(((double)Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) / AudioEngine.BeatLength) / (int)AudioEngine.CurrentTimeSignature;
        int halfBeatIndex = (int)Math.Floor(2.0 * ((double)Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) / AudioEngine.BeatLength);
        int thirdBeatIndex = (int)Math.Floor(3.0 * ((double)Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) / AudioEngine.BeatLength);
        bool subdivisionPassed = (Session.SavedRate == 3 || Session.SavedRate == 6) ? (thirdBeatIndex > lastThirdBeatIndex) : (halfBeatIndex > lastHalfBeatIndex);
        // Before the offset, beatInBar is lifted by 3 and the bar index is lowered. Example:
        // four-beat bar at -1.5 beats gives (int)-1.5 = -1, then 3 + (-1) = 2 in bar -1.
        if (Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset < 0.0)
        {
            beatInBar = 3 + beatInBar;
            barIndex--;
        }
        // A click fires when the beat index advanced by exactly one or went backwards, as after a
        // seek, while playing with tick sounds on.
        if ((lastBeatIndex == beatIndex - 1 || lastBeatIndex > beatIndex) && AudioEngine.PlaybackStatus == TransportState.Playing && playTickSounds)
        {
            if (metronomeSkipCount > 0)
            {
                metronomeSkipCount--;
            }
            else if (AudioEngine.CurrentTimeSignature == TimeSignature.SimpleQuadruple)
            {
                // In a four-beat bar the accent plays at full effect volume on beat 0, ticks at
                // 80% on beats 1 and 3, and at 60% on beat 2. Example: effect volume 50 gives 0.5,
                // 0.4 and 0.3.
                switch (beatInBar)
                {
                    case 0:
                        Bass.BASS_ChannelSetAttribute(accentChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)AudioEngine.EffectVolume / 100f);
                        Bass.BASS_ChannelPlay(accentChannel, true);
                        break;
                    case 1:
                    case 3:
                        Bass.BASS_ChannelSetAttribute(tickChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)Math.Max(0, (int)((double)AudioEngine.EffectVolume * 0.8)) / 100f);
                        Bass.BASS_ChannelPlay(tickChannel, true);
                        break;
                    case 2:
                        Bass.BASS_ChannelSetAttribute(tickChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)Math.Max(0, (int)((double)AudioEngine.EffectVolume * 0.6)) / 100f);
                        Bass.BASS_ChannelPlay(tickChannel, true);
                        break;
                }
            }
            else if (beatInBar == 0)
            {
                Bass.BASS_ChannelSetAttribute(accentChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)AudioEngine.EffectVolume / 100f);
                Bass.BASS_ChannelPlay(accentChannel, true);
            }
            else
            {
                Bass.BASS_ChannelSetAttribute(tickChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)Math.Max(0, (int)((double)AudioEngine.EffectVolume * 0.8)) / 100f);
                Bass.BASS_ChannelPlay(tickChannel, true);
            }
        }
        else if (subdivisionPassed && AudioEngine.PlaybackStatus == TransportState.Playing && playTickSounds && KeyboardHandler.ControlPressed)
        {
            Bass.BASS_ChannelSetAttribute(tickChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)Math.Max(0, (int)((double)AudioEngine.EffectVolume * 0.8)) / 100f);
            Bass.BASS_ChannelPlay(tickChannel, true);
        }
        lastBeatIndex = beatIndex;
        lastHalfBeatIndex = halfBeatIndex;
        lastThirdBeatIndex = thirdBeatIndex;
    }
    
    internal void ShowTimingDialog()
    {
        ShowTimingDialog(TimingSource.None);
    }
    
    internal void ShowTimingDialog(TimingSource source)
    {
        OpenTimingEditor(source, true);
    }
    
    internal void OpenTimingEditor(TimingSource source, bool fullDialog)
    {
        GameHost.ModalOpen = true;
        selectionStartTime = AudioEngine.BeatOffset;
        pendingBeatLength = AudioEngine.BeatLength;
        AiModSettingsForm dialog = new AiModSettingsForm(Session, source, fullDialog, Session.Mode == EditorMode.Timing);
        dialog.ShowDialog((System.Windows.Forms.IWin32Window)GameHost.MainWindow);
        GameHost.ModalOpen = false;
        AudioEngine.UpdateTimingPoints(true);
        Timeline.RefreshTimingSections(false);
        if (Session.Mode != EditorMode.Timing)
        {
            LoadContent();
        }
    }

    private void OnOffsetDecreaseClick(object sender, EventArgs args)
    {
        DecreaseOffset();
    }

    private void OnOffsetIncreaseClick(object sender, EventArgs args)
    {
        IncreaseOffset();
    }

    /// <summary>
    /// Clears the timing point list itself, so every section is gone until points are added again.
    /// </summary>
    internal void ClearTimingPoints()
    {
        AudioEngine.TimingPoints.Clear();
        lastTapTime = 0;
    }

    private void DecreaseBeatLength()
    {
        if (AudioEngine.HasTiming)
        {
            if (!hasPendingBeatChange)
            {
                pendingBeatLength = AudioEngine.BeatLength;
                hasPendingBeatChange = true;
            }
            if (KeyboardHandler.ShiftPressed)
            {
                AudioEngine.BeatLength = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength - 1.0;
                return;
            }
            if (KeyboardHandler.ControlPressed)
            {
                AudioEngine.BeatLength = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength - 0.01;
                return;
            }
            AudioEngine.BeatLength = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength - 0.1;
        }
    }

    private void IncreaseBeatLength()
    {
        if (AudioEngine.HasTiming)
        {
            if (!hasPendingBeatChange)
            {
                pendingBeatLength = AudioEngine.BeatLength;
                hasPendingBeatChange = true;
            }
            if (KeyboardHandler.ShiftPressed)
            {
                AudioEngine.BeatLength = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength + 1.0;
                return;
            }
            if (KeyboardHandler.ControlPressed)
            {
                AudioEngine.BeatLength = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength + 0.01;
                return;
            }
            AudioEngine.BeatLength = AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex].BeatLength + 0.1;
        }
    }

    private void IncreaseOffset()
    {
        if (AudioEngine.HasTiming)
        {
            if (!hasPendingOffsetNudge)
            {
                selectionStartTime = AudioEngine.BeatOffset;
                hasPendingOffsetNudge = true;
            }
            if (KeyboardHandler.ShiftPressed)
            {
                AudioEngine.BeatOffset += 10.0;
            }
            else if (KeyboardHandler.ControlPressed)
            {
                AudioEngine.BeatOffset++;
            }
            else
            {
                AudioEngine.BeatOffset += 2.0;
            }
            hasPendingOffsetNudge = true;
        }
    }

    private void DecreaseOffset()
    {
        if (AudioEngine.HasTiming)
        {
            if (!hasPendingOffsetNudge)
            {
                selectionStartTime = AudioEngine.BeatOffset;
                hasPendingOffsetNudge = true;
            }
            if (KeyboardHandler.ShiftPressed)
            {
                AudioEngine.BeatOffset -= 10.0;
                return;
            }
            if (KeyboardHandler.ControlPressed)
            {
                AudioEngine.BeatOffset--;
                return;
            }
            AudioEngine.BeatOffset -= 2.0;
        }
    }

    private void OnResetClick(object sender, EventArgs args)
    {
        RestartPlayback();
    }

    private void OnTickRateDecreaseClick(object sender, EventArgs args)
    {
        if (BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate > 1.0)
        {
            BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate = (double)((int)BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate - 1);
            hasPendingSettingChange = true;
        }
    }

    private void OnTapClick(object sender, EventArgs args)
    {
        TapTempo();
    }

    private void ApplyPendingChanges()
    {
        if (InputState.LeftButton == ButtonState.Released)
        {
            bool objectsChanged = hasPendingBeatChange || hasPendingOffsetNudge;
            if (hasPendingSettingChange)
            {
                Session.Modified = true;
                Timeline.UpdateSliderVelocity(false);
                Timeline.UpdateState(false, true);
            }
            if (hasPendingOffsetNudge)
            {
                Session.Modified = true;
                hasPendingOffsetNudge = false;
                // Objects in the current section from the old offset up to the section end are
                // shifted by the offset change. Example: old offset 1000 and new 1012 move them 12
                // ms later.
                if (moveNotesToggle.IsOn || forceMoveNotes)
                {
                    // Timing points are refreshed first so the current section's offset reflects
                    // the nudge before the shift is measured.
                    AudioEngine.UpdateTimingPoints(true);
                    List<TimingPoint> points = AudioEngine.BeatTimingPoints;
                    int index = points.IndexOf(AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex]);
                    double sectionStart = points[index].Offset;
                    double sectionEnd = (index < points.Count - 1) ? points[index + 1].Offset : AudioEngine.AudioLength;
                    int shift = (int)(sectionStart - selectionStartTime);
                    foreach (HitObject hitObject in Timeline.HitObjects)
                    {
                        if (hitObject.StartTime < sectionEnd && hitObject.StartTime >= selectionStartTime)
                        {
                            hitObject.SetStartTime(hitObject.StartTime + shift);
                        }
                    }
                }
            }
            if (hasPendingBeatChange)
            {
                Session.Modified = true;
                hasPendingBeatChange = false;
                // Beat-length changes move notes only when the toggle is on; forceMoveNotes is not
                // consulted here.
                bool moveNotes = moveNotesToggle.IsOn;
                List<TimingPoint> points = AudioEngine.BeatTimingPoints;
                int index = points.IndexOf(AudioEngine.TimingPoints[AudioEngine.BeatTimingIndex]);
                double sectionStart = points[index].Offset;
                double sectionEnd = (index < points.Count - 1) ? points[index + 1].Offset : AudioEngine.AudioLength;
                double ratio = AudioEngine.BeatLength / pendingBeatLength;
                foreach (HitObject hitObject in Timeline.HitObjects)
                {
                    if (moveNotes && hitObject.StartTime < sectionEnd && hitObject.StartTime >= sectionStart)
                    {
                        // Positions are scaled about the section start by new/old beat length and
                        // snapped to a 1/8 grid. Example: start 1000, old 500, new 490, object at
                        // 2000 gives 1980, which lies on the 61.25 ms grid if the section offset
                        // is 1000.
                        double scaled = (hitObject.StartTime - sectionStart) * ratio + sectionStart;
                        hitObject.SetStartTime(GetNearestGridTime(scaled, 8, scaled));
                    }
                }
            }
            if (objectsChanged)
            {
                Timeline.Refresh(true);
            }
            hasPendingBeatChange = false;
            hasPendingOffsetNudge = false;
            hasPendingSettingChange = false;
            forceMoveNotes = false;
        }
    }

    internal override bool OnKeyPressed(Keys key, bool first)
    {
        if (key == Keys.M && KeyboardHandler.ControlPressed)
        {
            SnapAllToGrid();
            return true;
        }
        if (key == Keys.L && !KeyboardHandler.ControlPressed)
        {
            NudgeSelectedBeats(0);
            return true;
        }
        if (key == Keys.T && first)
        {
            TapTempo();
            return true;
        }
        if (key == Keys.R)
        {
            RestartPlayback();
            return true;
        }
        return base.OnKeyPressed(key, first);
    }

    internal void SetBeatDivisor(TimeSignature signature)
    {
        if (AudioEngine.TimingPoints.Count == 0)
        {
            return;
        }
        AudioEngine.CurrentTimeSignature = signature;
        GameHost.EditorMenu.SetPatternChecks(signature);
    }

    internal void ResetSliderSpeeds()
    {
        Session.CommitEditState();
        foreach (HitObject hitObject in Timeline.HitObjects.FindAll(candidate => candidate is SliderObject))
        {
            SliderObject slider = (SliderObject)hitObject;
            slider.PixelLength = 0.0;
            slider.RecalculateCurve(true);
        }
    }

    internal void AddTimingPoint(bool timingChange)
    {
        if (AudioEngine.BeatTimingIndex >= 0 && AudioEngine.BeatLength > 0.0)
        {
            if (!timingChange && Clock<int>.Read(AudioEngine.CurrentTime) < AudioEngine.TimingPoints[0].Offset)
            {
                return;
            }
            TimingPoint point = new TimingPoint((double)Clock<int>.Read(AudioEngine.CurrentTime), AudioEngine.BeatLength);
            point.TimingChange = timingChange;
            if (!timingChange)
            {
                point.BeatLength = AudioEngine.ActiveTimingPoint.BeatLength;
            }
            if (AudioEngine.ActiveTimingIndex >= 0)
            {
                TimingPoint active = AudioEngine.ActiveTimingPoint;
                point.SampleSet = active.SampleSet;
                point.TimeSignature = active.TimeSignature;
                point.CustomSamples = AudioEngine.CurrentCustomSamples;
            }
            AudioEngine.TimingPoints.Add(point);
            Session.Modified = true;
        }
        lastTapTime = 0;
        AudioEngine.UpdateTimingPoints(true);
        if (!timingChange)
        {
            ShowTimingDialog(TimingSource.Audio);
        }
    }

    internal void RemoveTimingPoint()
    {
        if (AudioEngine.ActiveTimingIndex >= 0)
        {
            AudioEngine.TimingPoints.RemoveAt(AudioEngine.ActiveTimingIndex);
        }
        AudioEngine.ActiveTimingIndex = -1;
        lastTapTime = 0;
        AudioEngine.UpdateTimingPoints(true);
    }

    internal void NormalizeTimingPoints()
    {
        AudioEngine.BeatTimingPoints.Sort();
        TimingPoint parent = null;
        foreach (TimingPoint point in AudioEngine.TimingPoints)
        {
            if (point.TimingChange)
            {
                parent = point;
            }
            else if (parent != null)
            {
                point.TimeSignature = parent.TimeSignature;
            }
        }
    }
}
