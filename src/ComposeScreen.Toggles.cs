/*
 * Handles the compose screen's toggles and settings: hit-sound and new-combo toggles, beat snap
 * divisor, distance spacing, sample sets, combo offsets and break insertion. Toggle requests go
 * through ApplyToggle, which keeps HitSoundEnabled and its button in step, then writes the flag
 * either to the selected nodes of ActiveGroup or to every selected object. Toggle and combo edits
 * call Session.CommitEditState before changing any object. ApplySampleSet and ApplyStatus share
 * isCurveRecalculated: the first raises it, and the second reacts to Session.SavedRate once and
 * clears it. Display and Label are shared, and the Alt key decides whether they show the divisor
 * or the spacing.
 */
using System;
using System.Collections.Generic;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.Graphics.Sprites;

internal partial class ComposeScreen : ScreenBase
{
    /// <summary>
    /// Rebuilds the break period around time from the gap between hit objects. The range's
    /// MinComboIndex and MaxComboIndex hold the break's start and end times, and 0 means that bound
    /// was not found.
    /// </summary>
    internal void ApplyTimingGap(int time, bool showNotificationError)
    {
        ComboRangeFilter range = new ComboRangeFilter();
        range.MinComboIndex = 0;
        range.MaxComboIndex = 0;
        // Objects ending before time set the break start to 200 after their end, with later ones
        // overwriting earlier ones. The first object starting after time sets the break end and
        // stops the scan. An object spanning time sets neither bound. Example: a note ends at
        // 10000, the next starts at 15000, and time is 12000. The start becomes 10200 and the end
        // is 15000 minus BeatmapData.PreEmptTime.
        foreach (HitObject hitObject in Timeline.HitObjects)
        {
            if (hitObject.EndTime < time)
                range.MinComboIndex = hitObject.EndTime + 200;
            else if (hitObject.StartTime > time)
            {
                range.MaxComboIndex = hitObject.StartTime - BeatmapData.PreEmptTime;
                break;
            }
        }

        // Only the first break matched by range.IsInComboRange is taken out. It is removed before
        // the check below, so it stays removed even when no new break is registered.
        BreakPeriod h = Session.Notes.BreakPeriods.Find(new Predicate<BreakPeriod>(range.IsInComboRange));
        if (h != null)
            Session.Notes.RemoveElement(h);

        // A zero bound means no object ends before time or none starts after it, so a time before
        // the first object or after the last gives no break. Start must also be below end. If the
        // next object's preempt begins before the previous end plus 200, the gap is too short and
        // nothing is added.
        if (range.MinComboIndex != 0 && range.MaxComboIndex != 0 && range.MinComboIndex < range.MaxComboIndex)
            Session.Notes.RegisterElement(new BreakPeriod(range.MinComboIndex, range.MaxComboIndex));
        else if (showNotificationError)
        {
            // Shown only when asked for. OnTimingChanged asks, so a click that adds no break still
            // gives feedback.
            NotificationManager.ShowMessage(Module1.sa<string>(-360255656), 3000);
        }
    }

    /// <summary>
    /// Takes i as a beat snap divisor and snaps it to a supported value before storing it in the
    /// session and the config.
    /// </summary>
    internal void ApplySampleSet(int i)
    {
        // Raised so that ApplyStatus reports the new divisor on its next call.
        isCurveRecalculated = true;

        // Maps unsupported values to a neighbour: above 16 wraps to 1, 5 becomes 4, 7 becomes 6, 9
        // to 11 become 12, and 13 to 15 become 16. For example, 10 becomes 12 and 20 becomes 1.
        // Other values of 16 or lower pass unchanged, including zero and negatives.
        if (i > 16) i = 1;
        if (i == 5) i = 4;
        if (i == 7) i = 6;
        if (i >= 9 && i <= 11) i = 12;
        if (i > 12 && i < 16) i = 16;

        Session.SavedRate = i;
        ConfigManager.BeatSnapDivisor = i;

        GameHost.EditorMenu.SetLayerChecks(i);

        // Display and Label are shared with SetVolume. Without Alt they show the divisor, and with
        // Alt they show the distance spacing.
        if (!KeyboardHandler.AltPressed)
        {
            Display.SetValue(i);
            Label.Text = Module1.ry<string>(1637963675) + i;
        }
    }

    /// <summary>
    /// Sets distance spacing rounded to two decimals, so 1.2345 becomes 1.23. It keeps
    /// baseSnapDistance and the config value in agreement, and updates the shared display too when
    /// Alt is held.
    /// </summary>
    internal void SetVolume(double d)
    {
        d = Math.Round(d, 2);
        baseSnapDistance = d;

        ConfigManager.DistanceSpacing = d;
        if (KeyboardHandler.AltPressed)
        {
            Display.SetValue(d);
            Label.Text = string.Format(Module1.rz<string>(-1636891514), baseSnapDistance);
        }
    }

    private void OnTimingChanged(object sender, EventArgs e)
    {
        // Reads the playback position as an int and uses it as the break's anchor time, with the
        // error message enabled.
        ApplyTimingGap(Clock<int>.Read(AudioEngine.CurrentTime), true);
    }

    /// <summary>
    /// Flips the current state of a and writes it to the selection.
    /// </summary>
    internal void ToggleSound(HitObjectFlags2 a)
    {
        ApplyToggle(a, !HitSoundEnabled[a], true);
    }

    /// <summary>
    /// Sets an explicit state. Because updateObjects is false, only HitSoundEnabled, the button and
    /// the grid snap menu check can change.
    /// </summary>
    private void SetSoundToggle(HitObjectFlags2 modifier, bool b)
    {
        ApplyToggle(modifier, b, false);
    }

    /// <summary>
    /// Shows a status line for the divisor stored in Session.SavedRate, at most once per change.
    /// </summary>
    private void ApplyStatus()
    {
        if (isCurveRecalculated)
        {
            // Divisors 3 and 6 show a message that fades out over 6000. A divisor of 8 shows one
            // that fades in over 500 and remains. Any other value hides the line within 100.
            switch(Session.SavedRate)
            {
                case 3:
                    bottomInfo.Text = Module1.rz<string>(-323981384);
                    bottomInfo.FadeOutFromOne(6000);
                    break;
                case 6:
                    bottomInfo.Text = Module1.rw<string>(-549446660);
                    bottomInfo.FadeOutFromOne(6000);
                    break;
                case 8: 
                    bottomInfo.Text = Module1.rw<string>(695229920);
                    bottomInfo.FadeIn(500);
                    break;
                default:
                    bottomInfo.FadeOut(100);
                    break;
            }
        }
        // Cleared even when nothing was shown, so repeated calls stay idle until ApplySampleSet
        // runs again.
        isCurveRecalculated = false;
    }

    /// <summary>
    /// Starts a new combo at the single selected object, using the clicked overlay's depth as the
    /// combo offset. A multi-selection, an empty selection, or a sender that is not a
    /// HighlightOverlay is ignored.
    /// </summary>
    private void OnComboChanged(object sender, EventArgs e)
    {
        if (SelectedObjects.Count != 1)
            return;
        HighlightOverlay overlay = sender as HighlightOverlay;
        if (overlay == null)
            return;
        Session.CommitEditState();
        SelectedObjects[0].NewCombo = true;
        SelectedObjects[0].ComboOffset = overlay.depth;
        Timeline.Refresh(false);
        UpdateComboSelection();
    }

    /// <summary>
    /// Applies the pending sample set from gridSnapSettings to the selection, then calls
    /// ApplySampleSets.
    /// </summary>
    private void OnSampleSetChanged(object sender, EventArgs e)
    {
        SampleSet ss = (SampleSet)gridSnapSettings.PendingTarget;
        // Within the active group, selected nodes take the set one by one. Index 0 is the start
        // circle and end circle i is index i + 1, so the second end circle writes
        // NodeSampleSets[2]. With no node selected, the whole group takes the set.
        if (ActiveGroup != null)
        {
            bool changePrimary = ActiveGroup.StartCircle.Selected;
            // The predicate delegate is created on first use and cached in PredicateCache, so
            // later calls reuse it.
            List<HitCircleWithFade> secondaryCombos = ActiveGroup.EndCircles.FindAll(PredicateCache.SelectedFilterA ?? (PredicateCache.SelectedFilterA = new Predicate<HitCircleWithFade>(PredicateCache.Instance.IsSelectedCircle)));
            if (changePrimary || secondaryCombos.Count > 0)
            {
                // PopulateSamples runs before any per-node write, on both the node path and the
                // whole-group path.
                ActiveGroup.PopulateSamples();
                ActiveGroup.HideSliderBody();

                if (changePrimary)
                    ActiveGroup.NodeSampleSets[0] = ss;

                for (int i = 0; i < ActiveGroup.EndCircles.Count; i++)
                    if (ActiveGroup.EndCircles[i].Selected)
                        ActiveGroup.NodeSampleSets[i + 1] = ss;
            }
            else
            {
                ActiveGroup.PopulateSamples();
                ActiveGroup.SampleSet = ss;
            }
        }
        else
        {
            // Without an active group, every selected object takes the set, and sliders populate
            // their samples first.
            foreach (HitObject hitObject in SelectedObjects)
            {
                if (hitObject is SliderObject)
                    ((SliderObject)hitObject).PopulateSamples();
                hitObject.SampleSet = ss;
            }
        }
        ApplySampleSets();
    }

    /// <summary>
    /// Central toggle path. It returns at once when the state is unchanged, so no edit state is
    /// committed and the button is not animated again.
    /// </summary>
    private void ApplyToggle(HitObjectFlags2 modifier, bool b, bool updateObjects)
    {
        if (HitSoundEnabled[modifier] == b) return;

        // Stored before the button update, so UpdateToggleButton reads the new state. The button
        // is animated only when its sprite's isFinishedFlag is set. FindSpritesByOwner must return
        // at least one sprite for modifier, or indexing [0] throws.
        HitSoundEnabled[modifier] = b;

        //update button
        if (Canvas.FindSpritesByOwner(modifier)[0].isFinishedFlag)
            UpdateToggleButton(modifier);

        switch (modifier)
        {
            // Grid snap goes to GameHost.EditorMenu.gnh and never touches the selection.
            case HitObjectFlags2.GridSnap:
                GameHost.EditorMenu.SetSnapToGridChecked(b);
                break;
            // Distance snap changes only HitSoundEnabled and its button.
            case HitObjectFlags2.DistSnap:
                return;
            default:
                // Objects change only when updateObjects is true and something is selected. The
                // commit comes before every change.
                if (updateObjects)
                {
                    if (SelectedObjects.Count == 0) return;

                    Session.CommitEditState();
                    if (ActiveGroup != null)
                    {
                        // Selected nodes are edited one by one: index 0 for the start circle, i +
                        // 1 for end circle i. Each write sets or clears a single
                        // HitObjectSoundType bit and keeps the others.
                        bool changePrimary = ActiveGroup.StartCircle.Selected;
                        List<HitCircleWithFade> secondaryCombos = ActiveGroup.EndCircles.FindAll(PredicateCache.SelectedFilterC ?? (PredicateCache.SelectedFilterC = new Predicate<HitCircleWithFade>(PredicateCache.Instance.IsSelectedGroup)));
                        if (changePrimary || secondaryCombos.Count > 0)
                        {
                            ActiveGroup.PopulateSamples();
                            ActiveGroup.HideSliderBody();
                            if (changePrimary)
                            {
                                switch (modifier)
                                {
                                    case HitObjectFlags2.Whistle:
                                        ActiveGroup.SoundTypes[0] = b ? ActiveGroup.SoundTypes[0] | HitObjectSoundType.Whistle : ActiveGroup.SoundTypes[0] & ~HitObjectSoundType.Whistle;
                                        break;
                                    case HitObjectFlags2.Finish:
                                        ActiveGroup.SoundTypes[0] = b ? ActiveGroup.SoundTypes[0] | HitObjectSoundType.Finish : ActiveGroup.SoundTypes[0] & ~HitObjectSoundType.Finish;
                                        break;
                                    case HitObjectFlags2.Clap:
                                        ActiveGroup.SoundTypes[0] = b ? ActiveGroup.SoundTypes[0] | HitObjectSoundType.Clap : ActiveGroup.SoundTypes[0] & ~HitObjectSoundType.Clap;
                                        break;
                                }
                            }
                            for (int i = 0; i < ActiveGroup.EndCircles.Count; i++)
                            {
                                if (ActiveGroup.EndCircles[i].Selected)
                                {
                                    switch (modifier)
                                    {
                                        case HitObjectFlags2.Whistle:
                                            ActiveGroup.SoundTypes[i + 1] = b ? ActiveGroup.SoundTypes[i + 1] | HitObjectSoundType.Whistle : ActiveGroup.SoundTypes[i + 1] & ~HitObjectSoundType.Whistle;
                                            break;
                                        case HitObjectFlags2.Finish:
                                            ActiveGroup.SoundTypes[i + 1] = b ? ActiveGroup.SoundTypes[i + 1] | HitObjectSoundType.Finish : ActiveGroup.SoundTypes[i + 1] & ~HitObjectSoundType.Finish;
                                            break;
                                        case HitObjectFlags2.Clap:
                                            ActiveGroup.SoundTypes[i + 1] = b ? ActiveGroup.SoundTypes[i + 1] | HitObjectSoundType.Clap : ActiveGroup.SoundTypes[i + 1] & ~HitObjectSoundType.Clap;
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no node selected, the group-wide fields hsw, hsx and hsy take
                            // the new state.
                            if (ActiveGroup.UsesDefaultSamples)
                            {
                                switch (modifier)
                                {
                                    case HitObjectFlags2.Whistle:
                                        ActiveGroup.hsw = HitSoundEnabled[modifier];
                                        break;
                                    case HitObjectFlags2.Finish:
                                        ActiveGroup.hsx = HitSoundEnabled[modifier];
                                        break;
                                    case HitObjectFlags2.Clap:
                                        ActiveGroup.hsy = HitSoundEnabled[modifier];
                                        break;
                                }
                            }
                            else
                            {
                                switch (modifier)
                                {
                                    case HitObjectFlags2.Whistle:
                                        ActiveGroup.hsw = HitSoundEnabled[modifier];
                                        break;
                                    case HitObjectFlags2.Finish:
                                        ActiveGroup.hsx = HitSoundEnabled[modifier];
                                        break;
                                    case HitObjectFlags2.Clap:
                                        ActiveGroup.hsy = HitSoundEnabled[modifier];
                                        break;
                                }
                            }
                        }
                        // Turning new combo off also resets ComboOffset to 0.
                        // Timeline.cvw gets the object's index in Timeline.HitObjects.
                        if (modifier == HitObjectFlags2.NewCombo)
                        {
                            bool oldNewCombos = ActiveGroup.NewCombo = HitSoundEnabled[modifier];
                            Timeline.cvw(Timeline.HitObjects.IndexOf(ActiveGroup));
                            if (!oldNewCombos)
                                ActiveGroup.ComboOffset = 0;
                        }
                    }
                    else
                    {
                        // Without an active group, each selected object is updated in the same
                        // way, including the new-combo handling. Modifier values with no case,
                        // such as NewCombo combined with Whistle, change nothing.
                        foreach (HitObject hitObject in SelectedObjects)
                        {
                            switch (modifier)
                            {
                                case HitObjectFlags2.Whistle:
                                    hitObject.hsw = HitSoundEnabled[modifier];
                                    break;
                                case HitObjectFlags2.Finish:
                                    hitObject.hsx = HitSoundEnabled[modifier];
                                    break;
                                case HitObjectFlags2.Clap:
                                    hitObject.hsy = HitSoundEnabled[modifier];
                                    break;
                                case HitObjectFlags2.NewCombo:
                                    bool oldNewCombos = hitObject.NewCombo = HitSoundEnabled[modifier];
                                    Timeline.cvw(Timeline.HitObjects.IndexOf(hitObject));
                                    if (!oldNewCombos)
                                        hitObject.ComboOffset = 0;
                                    break;
                                case HitObjectFlags2.NewCombo | HitObjectFlags2.Whistle:
                                    break;
                            }
                        }
                    }

                    // A new-combo change redraws the timeline and the combo selection once, after
                    // all objects are updated.
                    if (modifier == HitObjectFlags2.NewCombo)
                    {
                        Timeline.Refresh(true);
                        UpdateComboSelection();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Replaces any running transformations with one fade lasting 100 from GameHost.Time. Turning
    /// on fades from 1 to 0.9, and turning off fades from the current opacity to 0.4.
    /// </summary>
    private void UpdateToggleButton(HitObjectFlags2 modifier)
    {
        AnimatedSprite2 button = Canvas.FindSpritesByOwner(modifier)[0];
        button.transformations.Clear();

        if (HitSoundEnabled[modifier])
            button.transformations.Add(new Transformation(TransformationType.Fade, 1, 0.9F, GameHost.Time, GameHost.Time + 100));
        else
            button.transformations.Add(new Transformation(TransformationType.Fade, button.Opacity, 0.4F, GameHost.Time, GameHost.Time + 100));
    }
}
