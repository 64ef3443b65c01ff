/*
 * Builds two pieces of editor feedback for the compose screen from the shared hit object list in
 * Timeline.HitObjects. UpdateTimingText rewrites footerLabel with a position and, where
 * neighbouring objects allow, spacing figures that compare pixel distance with time gap and slider
 * velocity. Update draws timeline markers each frame: break labels, then start, end and repeat
 * markers for every hit object except ActiveObject whose times fall inside Session.WindowStart to
 * Session.WindowEnd. All markers are new sprites handed to Session.Backdrop. DisableHitSounds
 * turns off four sound toggles through SetSoundToggle before calling OnUnloadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal partial class ComposeScreen : ScreenBase {
    /// <summary>
    /// Chooses one of four footer layouts by state: finished, a reference object with an active
    /// point, no selection, or a selection. Each spacing figure is 1000 * pixel distance / (slider
    /// velocity * gap in ms), and is only added when the gap is under 3000 ms; negative gaps also
    /// pass that test. For example, 100 px over a 500 ms gap at velocity 1 gives 1000 * 100 / 500 =
    /// 200. The velocity is always sampled at the later of the two times.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdateTimingText()
    {
        // In the finished state only the 1-based anchor number is shown, so anchorIndex 0 displays
        // as 1.
        if (isFinished) {
            footerLabel.Text = string.Format(Module1.sa<string>(-1202865829), anchorIndex + 1);
            return;
        }

        if (ReferenceObject != null && activeObjectIndex >= 0) {
            Vector2 pos;
            string str;
            HitObject replayObject, replayObject2;
            // The coloured point readout replaces the label text only when activeObjectIndex
            // addresses an existing curve point; otherwise the spacing text below is appended to
            // whatever the label already holds.
            if (activeObjectIndex < ReferenceObject.CurvePoints.Count) {
                Vector2 vector = ReferenceObject.CurvePoints[activeObjectIndex];
                footerLabel.Colour = Color.LightSalmon;
                footerLabel.Text = string.Format(Module1.sa<string>(746566239), vector.X, vector.Y);
            }
            
            pos = ReferenceObject.Position;
            Vector2 endPos = ReferenceObject.EndPosition;

            str = "";

            replayObject = Timeline.HitObjects.FindLast(IsBeforeCutoff);

            // A missing previous object or a hold object before it gets a fixed text instead of a
            // figure.
            if (replayObject != null && !(replayObject is HoldObjectBase)) {
                int timeOfHit = ReferenceObject.StartTime;
                double timeDistance = timeOfHit - replayObject.EndTime;
                double distance = BeatmapData.SliderVelocityAt(timeOfHit);

                if (timeDistance < (3000)) {
                    // Distance runs from the previous object's end position to the reference
                    // object's start, over the gap between their end and start times.
                    double speed = 1000 * (double)(pos - replayObject.EndPosition).Length() / (distance * timeDistance);
                    str += string.Format(Module1.rw<string>(-169246299), speed);
                }
            }
            else {
                str += Module1.ry<string>(-383120798);
            }
            // Objects starting within 1 ms after the reference object's end are skipped, so the
            // first object starting at least 2 ms later counts as the next one.
            replayObject2 = Timeline.HitObjects.Find(a => a.StartTime > ReferenceObject.EndTime + 1);

            if (replayObject2 != null && !(replayObject2 is HoldObjectBase)) {
                int timeOfHit = ReferenceObject.EndTime;
                int timeOfNext = replayObject2.StartTime;
                int timeDistance = timeOfNext - timeOfHit;
                double distance = BeatmapData.SliderVelocityAt(timeOfNext);

                if (timeDistance < (3000)) {
                    // Spacing here runs from the reference object's end position to the next
                    // object's start position.
                    double speed = 1000 * (double)(replayObject2.Position - endPos).Length() / (distance * timeDistance);
                    str += string.Format(Module1.rz<string>(-1524107530), speed);
                }
            }

            footerLabel.Text += str;
        }
        else
        {
            if (SelectedObjects.Count <= 0)
            {
                // && binds tighter than ||, so this branch runs for the Normal tool, or for the
                // Slider tool only while no curve is being drawn.
                if (objectKind == ComposeTool.Normal || objectKind == ComposeTool.Slider && activeCurve == null)
                {
                    Vector2 nextPos = cursorPosition2;
                    footerLabel.Text = string.Format(Module1.rw<string>(-2034910854), nextPos.X, nextPos.Y);

                    string str = "";
                    // The predicate is created once and stored in a static field of
                    // PredicateCache, so later calls reuse the same delegate instead of allocating
                    // a new one.
                    HitObject replayObject2 = Timeline.HitObjects.FindLast(PredicateCache.NewComboFilter ?? (PredicateCache.NewComboFilter = new Predicate<HitObject>(PredicateCache.Instance.IsEndingBeforeTime)));

                    if (replayObject2 != null && !(replayObject2 is HoldObjectBase))
                    {
                        // With nothing selected, the current audio time stands in for the time of
                        // the object about to be placed, and the cursor stands in for its
                        // position.
                        int timeOfHit2 = Clock<int>.Read(AudioEngine.CurrentTime);
                        int gap = timeOfHit2 - replayObject2.EndTime;
                        double timeDistance2 = BeatmapData.SliderVelocityAt(timeOfHit2);

                        if (gap < (3000))
                        {
                            double speed = 1000 * (double)(nextPos - replayObject2.EndPosition).Length() / (timeDistance2 * gap);
                            str += string.Format(Module1.rx<string>(-913367803), speed);
                        }
                    }
                    else
                    {
                        str += Module1.sa<string>(-1961762828);
                    }

                    // Same lazy caching as above, using the predicate for the first object
                    // starting after the current time.
                    HitObject replayObject4 = Timeline.HitObjects.Find(PredicateCache.EndingFilter ?? (PredicateCache.EndingFilter = new Predicate<HitObject>(PredicateCache.Instance.IsStartingAfterTime)));

                    if (replayObject4 != null && !(replayObject4 is HoldObjectBase))
                    {
                        int timeOfHit = Clock<int>.Read(AudioEngine.CurrentTime);
                        int timeOfNext = replayObject4.StartTime;
                        int timeDistance = timeOfNext - timeOfHit;
                        double distance = BeatmapData.SliderVelocityAt(timeOfNext);

                        if (timeDistance < (3000))
                        {
                            double speed = 1000 * (double)(replayObject4.Position - nextPos).Length() / (distance * timeDistance);
                            str += string.Format(Module1.sa<string>(1523230693), speed);
                        }
                    }

                    footerLabel.Text += str;
                    // Returning here keeps the plain white cursor readout below from overwriting
                    // the spacing text.
                    return;
                }

                // Reached for any tool other than Normal and Slider, or for Slider while a curve
                // is active; in the latter case the label is left untouched.
                if (objectKind != ComposeTool.Slider || activeCurve == null)
                {
                    footerLabel.Colour = Color.White;
                    footerLabel.Text = string.Format(Module1.sa<string>(746566239), cursorPosition2.X, cursorPosition2.Y);
                }
            }
            else
            {
                ReferenceFilter filter = new ReferenceFilter();
                // Sorting before an anchor drag puts SelectedObjects in its comparison order, so
                // index 0 and the last index are the ends used below.
                if (isDraggingAnchor)
                {
                    SelectedObjects.Sort();
                }

                filter.FirstObject = SelectedObjects[0];
                footerLabel.Colour = Color.Yellow;
                footerLabel.Text = string.Format(Module1.rw<string>(-2034910854), filter.FirstObject.Position.X, filter.FirstObject.Position.Y);
                string str2 = "";
                filter.SecondObject = SelectedObjects[SelectedObjects.Count - 1];
                // These indexes place the first and last selected objects in the full timeline
                // list, so their direct neighbours can be read; a -1 result from FindIndex makes
                // both checks below fail.
                int current1 = Timeline.HitObjects.FindIndex(filter.IsFirstObject);
                int current2 = Timeline.HitObjects.FindIndex(filter.IsSecondObject);

                // current1 > 0 requires a previous object to exist; the first object in the
                // timeline gets no leading figure.
                if (current1 > 0 && !(filter.FirstObject is HoldObjectBase))
                {
                    HitObject previousObject = Timeline.HitObjects[current1 - 1];
                    if (!(previousObject is HoldObjectBase) ) {
                        int timeOfHit4 = filter.FirstObject.StartTime;
                        int gap = timeOfHit4 - previousObject.EndTime;
                        double distance2 = BeatmapData.SliderVelocityAt(timeOfHit4);

                        if (gap < (3000))
                        {
                            double speed = 1000 * (double)(filter.FirstObject.Position - previousObject.EndPosition).Length() / (distance2 * gap);
                            str2 += string.Format(Module1.rz<string>(717155413), speed);
                        }
                    }
                }

                // The next figure needs current2 to be found and not the last index, so current2 +
                // 1 stays inside the list.
                if (current2 < (Timeline.HitObjectCount - 1) && current2 >= (0) && !(filter.SecondObject is HoldObjectBase))
                {
                    HitObject followingObject = Timeline.HitObjects[current2 + 1];
                    if (!(followingObject is HoldObjectBase)) {
                        int endTime = filter.SecondObject.EndTime;
                        int startTime = followingObject.StartTime;
                        int gap = startTime - endTime;
                        double distance3 = BeatmapData.SliderVelocityAt(startTime);

                        if (gap < (3000))
                        {
                            double speed = 1000 * (double)(followingObject.Position - filter.SecondObject.EndPosition).Length() / (distance3 * gap);
                            str2 += string.Format(Module1.rz<string>(-1524107530), speed);
                        }
                    }                    
                }

                // The label keeps only the yellow position when neither neighbour produced a
                // figure.
                if (!string.IsNullOrEmpty(str2))
                {
                    footerLabel.Text += str2;
                }
            }
        }
    }

    /// <summary>
    /// Clears the whistle, finish, clap and new combo toggles in that order, then calls
    /// OnUnloadContent.
    /// </summary>
    private void DisableHitSounds()
    {
        SetSoundToggle(HitObjectFlags2.Whistle, false);
        SetSoundToggle(HitObjectFlags2.Finish, false);
        SetSoundToggle(HitObjectFlags2.Clap, false);
        SetSoundToggle(HitObjectFlags2.NewCombo, false);
        OnUnloadContent();
    }

    /// <summary>
    /// Break labels are drawn first and still appear when the compose session is finished; object
    /// markers are only drawn otherwise.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal override void Update()
    {
        for (int i = 0; i < Session.Notes.BreakPeriods.Count; i++)
        {
            BreakPeriod breakPeriod = Session.Notes.BreakPeriods[i];
            // Both ends of the visible window are inclusive, so a break starting exactly at
            // WindowEnd still gets a label.
            if (breakPeriod.StartTime >= Session.WindowStart && breakPeriod.StartTime <= Session.WindowEnd)
            {                
                float breakX = Session.TimeToTimelineX(breakPeriod.StartTime);
                // The alpha fades over 40 units at both ends of the band from TickSpacing to
                // TickSpacing + DefaultBeatLength. With TickSpacing 10, DefaultBeatLength 500 and
                // x 30, the smaller edge distance is 20, so alpha = 255 * 20 / 40 = 127; at x 200
                // it is 190, which is capped at 255.
                byte breakAlpha = (byte)System.Math.Min(255.0, 255.0 * System.Math.Min(breakX - Session.TickSpacing, Session.DefaultBeatLength - (breakX - Session.TickSpacing)) / 40.0);

                // The label is offset 5 units right of the break start and placed at y 35, above
                // the object markers drawn around y 45.
                TextSprite hit = new TextSprite(Module1.rx<string>(1767700023), 16f, new Vector2(breakX + 5f, 35f), 1f, true, new Color((byte)255, (byte)255, (byte)255, breakAlpha));
                hit.GetInitialOffset();
                Session.Backdrop.AddSprite(hit);
            }
        }
        if (isFinished)
        {
            // In the finished state only the end markers from DrawHitObjectEnds are drawn, not the
            // full marker set below.
            DrawHitObjectEnds();
            return;
        }
        // timee holds the previous object's start time for stacking; it starts at -60000 so the
        // first object begins a new stack unless it starts at exactly that time.
        int timee = -60000;
        int stackIndex = 0;
        for (int i = 0; i < Timeline.HitObjects.Count; i++)
        {
            HitObject replayObject = Timeline.HitObjects[i];
            // The active object is left out here, and skipping it also leaves timee unchanged, so
            // stacking compares against the last drawn object.
            if (replayObject != ActiveObject) {
                SliderObject slider = replayObject as SliderObject;

                bool startok = replayObject.StartTime >= Session.WindowStart && replayObject.StartTime <= Session.WindowEnd;
                // Objects whose end equals their start get no separate end marker.
                bool endok = (replayObject.EndTime != replayObject.StartTime) && replayObject.EndTime >= Session.WindowStart && replayObject.EndTime <= Session.WindowEnd;

                // Consecutive objects sharing a start time are stacked: each step raises the
                // marker by 2 units and adds 3 to the depth value. Three objects at one time sit
                // at y 45, 43 and 41, with their combo numbers at 45, 42 and 39.
                if (replayObject.StartTime == timee)
                {
                    stackIndex++;
                }
                else
                {
                    stackIndex = 0;
                }
                timee = replayObject.StartTime;
                int ypos = 45 - 2 * stackIndex;
                int plusthing = 3 * stackIndex;

                if (startok)
                {
                    float startX = Session.TimeToTimelineX(replayObject.StartTime);
                    byte startAlpha = (byte)System.Math.Min(255.0, 255.0 * System.Math.Min(startX - Session.TickSpacing, Session.DefaultBeatLength - (startX - Session.TickSpacing)) / 40.0);

                    Color whiteColour = new Color((byte)255, (byte)255, (byte)255, startAlpha);
                    Color objectColour = new Color(replayObject.Colour.R, replayObject.Colour.G, replayObject.Colour.B, startAlpha);

                    // The object-coloured body, the white overlay, the combo number and the
                    // selection ring get depth values of time, time - 1, time - 2 and time - 3
                    // (each plus the stack offset), keeping the layers of one marker one unit
                    // apart.
                    AnimatedSprite2 startSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1922352405), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(startX, (float)ypos), SpriteManager3.ComputeLowTint(replayObject.StartTime + plusthing), true, objectColour, replayObject);
                    startSprite.scaleValue = 0.4f;
                    AnimatedSprite2 startOverlay = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(177605430), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(startX, (float)ypos), SpriteManager3.ComputeLowTint(replayObject.StartTime - 1 + plusthing), true, whiteColour);
                    startOverlay.scaleValue = 0.4f;
                    AnimatedSprite2 nums = new TextSprite2(replayObject.ComboNumber.ToString(), SkinManager.Current.FontHitCircle, SkinManager.Current.FontHitCircleOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(startX, (float)(45 - 3 * stackIndex)), SpriteManager3.ComputeLowTint(replayObject.StartTime - 2 + plusthing), true, whiteColour);
                    nums.scaleValue = 0.32f;

                    if (replayObject.Selected)
                    {                        
                        // The selection ring turns red when the slider's start circle itself is
                        // selected, as opposed to the whole object.
                        AnimatedSprite2 newCombo = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(776391648), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(startX, (float)ypos), SpriteManager3.ComputeLowTint(replayObject.StartTime - 3 + plusthing), true, (slider != null && slider.StartCircle.Selected) ? Color.Red : whiteColour);
                        newCombo.scaleValue = 0.4f;
                        Session.Backdrop.AddSprite(newCombo);
                    }

                    Session.Backdrop.AddSprite(startSprite);
                    Session.Backdrop.AddSprite(startOverlay);
                    Session.Backdrop.AddSprite(nums);
                }
                // End markers reuse the body texture and stack height of the start marker, with
                // their own overlay texture and alpha computed at the end position.
                if (endok) {
                    float endX = Session.TimeToTimelineX(replayObject.EndTime);
                    byte endAlpha = (byte)System.Math.Min(255.0, 255.0 * System.Math.Min(endX - Session.TickSpacing, Session.DefaultBeatLength - (endX - Session.TickSpacing)) / 40.0);

                    Color endWhite = new Color((byte)255, (byte)255, (byte)255, endAlpha);
                    Color endColour = new Color(replayObject.Colour.R, replayObject.Colour.G, replayObject.Colour.B, endAlpha);
                    AnimatedSprite2 endSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1922352405), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(endX, (float)ypos), SpriteManager3.ComputeLowTint(replayObject.EndTime + plusthing), true, endColour, replayObject);
                    endSprite.scaleValue = 0.4f;
                    AnimatedSprite2 endOverlay = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-377108455), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(endX, (float)ypos), SpriteManager3.ComputeLowTint(replayObject.EndTime - 1 + plusthing), true, endWhite);
                    endOverlay.scaleValue = 0.4f;

                    if (replayObject.Selected)
                    {
                        // The end ring turns red when the slider's last end circle is selected;
                        // the Count check guards an empty EndCircles list.
                        AnimatedSprite2 endCombo = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-276171609), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(endX, (float)ypos), SpriteManager3.ComputeLowTint(replayObject.EndTime - 3 + plusthing), true, (slider != null && slider.EndCircles.Count > 0 && slider.EndCircles[slider.EndCircles.Count - 1].Selected) ? Color.Red : endWhite);
                        endCombo.scaleValue = 0.4f;
                        Session.Backdrop.AddSprite(endCombo);
                    }

                    Session.Backdrop.AddSprite(endSprite);
                    Session.Backdrop.AddSprite(endOverlay);
                }
                if (slider != null) {
                    // Repeat markers are considered when either end is visible or when the slider
                    // starts before the window and ends at or after its right edge, covering
                    // sliders that span the whole view.
                    if ((startok || endok || ((replayObject.StartTime < Session.WindowStart) && (replayObject.EndTime >= Session.WindowEnd))) ) {
                        for (int j = 0; j < slider.RepeatSampleTimes.Count; j++) {
                            int repeatTime = slider.RepeatSampleTimes[j];
                            // Each repeat time is checked against the window on its own, because a
                            // slider can be partly visible.
                            if (repeatTime >= Session.WindowStart && repeatTime <= Session.WindowEnd) {
                                float repeatX = Session.TimeToTimelineX(repeatTime);

                                byte a = (byte)System.Math.Min(255.0, 255.0 * System.Math.Min(repeatX - Session.TickSpacing, Session.DefaultBeatLength - (repeatX - Session.TickSpacing)) / 40.0);
                                Color repeatWhite = new Color((byte)255, (byte)255, (byte)255, a);
                                Color repeatColour = new Color(replayObject.Colour.R, replayObject.Colour.G, replayObject.Colour.B, a);
                                
                                AnimatedSprite2 repeatSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-458490286), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(repeatX, (float)ypos), SpriteManager3.ComputeLowTint(repeatTime + plusthing), true, repeatColour, replayObject);
                                repeatSprite.scaleValue = 0.4f;
                                AnimatedSprite2 repeatOverlay = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1285119269), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(repeatX, (float)ypos), SpriteManager3.ComputeLowTint(repeatTime - 1 + plusthing), true, repeatWhite);
                                repeatOverlay.scaleValue = 0.4f;
                                AnimatedSprite2 item = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1893704321), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(repeatX, (float)ypos), SpriteManager3.ComputeLowTint(repeatTime - 2 + plusthing), true, repeatWhite);
                                item.scaleValue = 0.4f;
                                Session.Backdrop.AddSprite(item);

                                // Repeat j is paired with EndCircles[j]; the red ring is shown
                                // only when that index exists and that circle is selected.
                                if (j < slider.EndCircles.Count && slider.EndCircles[j].Selected) {
                                    AnimatedSprite2 newCombo = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-460093776), true, false, true, (osu_common.SkinSource)7), FieldType.Standard, Anchor.Centre, RestartTarget.Audio, new Vector2(repeatX, (float)ypos), SpriteManager3.ComputeLowTint(repeatTime - 3 + plusthing), true, Color.Red);
                                    newCombo.scaleValue = 0.4f;
                                    Session.Backdrop.AddSprite(newCombo);
                                }
                                // The extra sprite at depth repeatTime - 2 is added before the
                                // body and overlay, and the selection ring, when present, also
                                // goes in ahead of them.
                                Session.Backdrop.AddSprite(repeatSprite);
                                Session.Backdrop.AddSprite(repeatOverlay);                                
                            }
                        }
                    }
                }
            }
        }
    }
}
