/*
 * Processes one pass of editor mouse and modifier-key input. Alt and Control each flip a snapping
 * toggle on press and flip it back on release. The cursor is then mapped into 512 by 384 field
 * coordinates and passed through distance snap, angle snap and grid snap to give cx/cy. Those
 * snapped coordinates drive whichever drag is under way. With the button up, the pass recomputes
 * the hover targets, the placeholder object and the cursor shape that the next press will use. It
 * ends by choosing the reference slider, syncing the hitsound toggles to the selection, and
 * storing the final point in cursorPosition2.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal partial class ComposeScreen : ScreenBase
{
    /// <summary>
    /// The stages run in a fixed order: snapping must finish before cx/cy are read by the drag
    /// branches. The hover results set while the button is up (activeObjectIndex, hoveredSlider,
    /// isNewComboPending) are only read by the drag branches on later calls, after a press.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    override internal void LoadContent()
    {
        Session.ApplyDisplayMode(false);

        //DistSnap
        if (KeyboardHandler.AltPressed)
        {
            // isSlidingVelocity records that the Alt-held state has already been applied. Because
            // of it, the DistSnap toggle and the Display range change happen once when Alt goes
            // down, not on every call while Alt is held.
            if (!isSlidingVelocity)
            {
                ToggleSound(HitObjectFlags2.DistSnap);

                draggedHitObject.Text = LanguageManager.Localization(LocalString.GridSnap);

                // While Alt is held, the shared Display control edits baseSnapDistance in the 0.1
                // to 2 range. Releasing Alt restores the 1 to 16 range bound to Session.SavedRate.
                Display.SetRange(0.1, 2, baseSnapDistance);
                SetVolume(baseSnapDistance);

                isSlidingVelocity = true;
            }
        }
        else
        {
            if (isSlidingVelocity)
            {
                // Toggling DistSnap a second time undoes the press, so holding Alt flips distance
                // snapping only for as long as the key is down.
                ToggleSound(HitObjectFlags2.DistSnap);
                draggedHitObject.Text = LanguageManager.Localization(LocalString.GridSnapDistSnap);

                Display.SetRange(1, 16, Session.SavedRate);
                ApplySampleSet(Session.SavedRate);
                isSlidingVelocity = false;
            }
        }
        //GridSnap
        if (KeyboardHandler.ControlPressed)
        {
            // isCursorOverSlider is the edge flag for Control in the same way: grid snap is
            // flipped once on press and flipped back once on release.
            if (!isCursorOverSlider)
            {
                ToggleSound(HitObjectFlags2.GridSnap);

                isCursorOverSlider = true;
            }
        }
        else if (isCursorOverSlider)
        {
            ToggleSound(HitObjectFlags2.GridSnap);

            isCursorOverSlider = false;
        }

        ApplyStatus();

        // mouseX/mouseY are the truncated field coordinates of the raw cursor. lastSnapPosition
        // keeps this unsnapped point for the control-point and circle hover tests further down.
        // cx/cy are the copy that the snapping stages change.
        int mouseX = (int)GameHost.ScreenToFieldX(InputManager.MousePosition.X);
        int mouseY = (int)GameHost.ScreenToFieldY(InputManager.MousePosition.Y);
        Vector2 precisePosition = InputManager.CursorPosition;
        lastSnapPosition = new Vector2(mouseX, mouseY);

        float cx = mouseX;
        float cy = mouseY;

        // With a hovered object and a non-empty selection, placementOffset is subtracted,
        // truncated to whole units, before any snapping. Snapping therefore acts on the offset
        // position.
        if (hoveredSlider != null && SelectedObjects.Count > 0)
        {
            cx -= (int)placementOffset.X;
            cy -= (int)placementOffset.Y;
        }

        if (Session.IsMouseDown || ActiveObject != null)
        {
            // Distance snap applies only when no slider is being drawn, no slider point past the
            // first is grabbed (activeObjectIndex is -1 or 0), and the cursor is not over the
            // timeline.
            if (HitSoundEnabled[HitObjectFlags2.DistSnap] && activeCurve == null && activeObjectIndex <= 0 && !Session.IsOverTimeline)
            {
                // The reference time is the current audio time. When objects are selected, it is
                // instead the earliest StartTime among them, so the selection snaps relative to
                // the object before it.
                int time = Clock<int>.Read(AudioEngine.CurrentTime);
                HitObject prevNote = null;

                if (SelectedObjects.Count > 0)
                {
                    prevNote = SelectedObjects[0];
                    for (int i = 1; i < SelectedObjects.Count; i++)
                    {
                        if (SelectedObjects[i].StartTime < prevNote.StartTime)
                        {
                            prevNote = SelectedObjects[i];
                        }
                    }

                    time = prevNote.StartTime;
                }

                // BinarySearch looks up a placeholder at time - 1. On a miss it returns the
                // complement of the insertion index, and subtracting 1 gives the last object
                // ordered before it. Example: an insertion index of 3 becomes 2, while an
                // insertion index of 0 becomes -1, which the bounds check below rejects.
                int found = Timeline.HitObjects.BinarySearch(new PlaceholderHitObject(time - 1));

                if (found < 0)
                {
                    found = ~found - 1;
                }

                // Hold objects are never used as the snap source.
                if (found >= 0 && found < Timeline.HitObjectCount && !(Timeline.HitObjects[found] is HoldObjectBase))
                {
                    Vector2 source = Timeline.HitObjects[found].EndPosition;
                    int sourceTime = Timeline.HitObjects[found].EndTime;

                    // awk keeps only the direction from the previous object's end toward the
                    // cursor; the cursor's distance is replaced by the computed one.
                    Vector2 awk = Vector2.Normalize(new Vector2(cx, cy) - source);

                    // The snapped distance is the slider velocity at the reference time, times
                    // baseSnapDistance, times the seconds elapsed since the source's EndTime.
                    // Example: velocity 100, multiplier 1.5 and a 400 ms gap give 100 * 1.5 * 0.4
                    // = 60 units from the source.
                    Vector2 target = source + awk * (float)(BeatmapData.SliderVelocityAt(time) * baseSnapDistance * (time - sourceTime) / 1000.0);

                    // Only a target inside the 512 by 384 field replaces cx/cy. Otherwise
                    // ComboLabels[5] fades to red and the unsnapped position is kept.
                    if (target.X >= 0 && target.X < 512 && target.Y >= 0 && target.Y < 384)
                    {
                        cx = target.X;
                        cy = target.Y;

                        if (ComboLabels[5].Colour == Color.Red)
                            ComboLabels[5].FadeColourTo(Color.White, 100);

                        // While a selection is being dragged, hoveredSlider becomes its earliest
                        // object, so the move branch below shifts everything relative to that
                        // object.
                        if (Session.IsMouseDown && SelectedObjects.Count > 0)
                            hoveredSlider = prevNote;
                    }
                    else
                    {
                        ComboLabels[5].FadeColourTo(Color.Red, 100);
                    }

                    // angleSnap means Control is held while grid snap is off. Working through the
                    // cases, the condition passes only when grid snap is off and exactly one of
                    // Control or Shift is held; holding both cancels angle snapping.
                    bool angleSnap = !HitSoundEnabled[HitObjectFlags2.GridSnap] && KeyboardHandler.ControlPressed;
                    if ((angleSnap && !KeyboardHandler.ShiftPressed) || (!angleSnap && !HitSoundEnabled[HitObjectFlags2.GridSnap] && KeyboardHandler.ShiftPressed))
                    {
                        // Atan2 is given (dx, dy), so the angle is measured from the +Y axis
                        // toward +X. It is then rounded to the nearest multiple of 45 degrees.
                        double angle = Math.Atan2(target.X - source.X, target.Y - source.Y) * 180 / Math.PI;

                        int r = (int)(Math.Round(angle / 45) * 45);

                        double diff = Math.Abs(angle - r);

                        // Snapping applies only within 10 degrees of a 45-degree line. The
                        // expression -r + 90 converts back to an angle measured from +X for
                        // Cos/Sin. Example: dx=1, dy=0 gives 90, which becomes 0 and points along
                        // +X. dx=1, dy=1 gives 45, which stays 45.
                        if (diff < 10)
                        {
                            r = -r + 90;

                            // The length is the current distance of cx/cy from the source, so
                            // angle snapping keeps the distance and only rotates the point onto
                            // the 45-degree line.
                            float length = Vector2.Distance(new Vector2(cx, cy), source);

                            Vector2 direction = new Vector2((float)Math.Cos(r * Math.PI / 180), (float)Math.Sin(r * Math.PI / 180));

                            cx = (float)(source.X + direction.X * length);
                            cy = (float)(source.Y + direction.Y * length);

                            // fadingSegment is a guide line in screen coordinates. It runs from
                            // the source along the snapped direction for twice the length.
                            fadingSegment = new Segment(GameHost.FieldToScreen(source), GameHost.FieldToScreen(source + direction * length * 2));
                        }
                    }
                }
            }
            else
            {
                // Outside distance-snap mode, any red out-of-field warning is faded back to white.
                if (ComboLabels[5].Colour == Color.Red)
                    ComboLabels[5].FadeColourTo(Color.White, 100);
            }
        }
        else
        {
            if (ComboLabels[5].Colour == Color.Red)
                ComboLabels[5].FadeColourTo(Color.White, 100);
        }

        //GridSnap
        if (HitSoundEnabled[HitObjectFlags2.GridSnap])
        {
            // Grid snap rounds each axis to the nearest multiple of GridSize. It runs after
            // distance and angle snap, so it overrides them. Example: GridSize 16 and cx 23 give
            // round(1.4375) = 1, so cx becomes 16.
            cx = (int)Math.Round(cx / Session.GridSize) * Session.GridSize;
            cy = (int)Math.Round(cy / Session.GridSize) * Session.GridSize;
        }

        // While the Display control is being dragged, its value is written back to the setting it
        // currently edits. Without Alt, it goes to Session.SavedRate rounded to a whole number.
        // With Alt, it goes to baseSnapDistance rounded to one decimal, or two while Control is
        // held.
        if (!KeyboardHandler.AltPressed && Display.isTracking && Display.currentValue != Session.SavedRate)
        {
            ApplySampleSet((int)Math.Round(Display.currentValue));
        }
        else if (KeyboardHandler.AltPressed && Display.isTracking && Display.currentValue != baseSnapDistance)
        {
            SetVolume((float)Math.Round(Display.currentValue, KeyboardHandler.ControlPressed ? 2 : 1));
        }

        // Control-point dragging runs when a point of ReferenceObject was found under the cursor
        // by an earlier hover pass and the button is down.
        if (ReferenceObject != null && activeObjectIndex >= 0 && Session.IsMouseDown)
        {
            Vector2 pos = new Vector2(cx, cy);

            // Under isFinished, the X coordinate is pinned to the slider's start X.
            if (isFinished)
                pos.X = ReferenceObject.Position.X;

            if (activeCurve == null)
            {
                // prev is saved so the move can be undone if the new curve ends up with no length.
                Vector2 prev = ReferenceObject.CurvePoints[activeObjectIndex];
                // Moving the last point always counts as an edit. Moving point 0 also moves the
                // slider's Position and start circle, but only when pos actually differs from
                // Position.
                if (activeObjectIndex == ReferenceObject.CurvePoints.Count - 1)
                {
                    ReferenceObject.CurvePoints[activeObjectIndex] = pos;
                    isPlacingNewHitObject = true;
                }
                else if (activeObjectIndex == 0)
                {
                    if (pos != ReferenceObject.Position)
                    {
                        ReferenceObject.CurvePoints[activeObjectIndex] = pos;
                        ReferenceObject.Position = pos;
                        ReferenceObject.StartCircle.SetPosition(pos);
                        isPlacingNewHitObject = true;
                    }
                }
                else if (ReferenceObject.CurvePoints[activeObjectIndex] != lastSnapPosition)
                {
                    // Because the last index is handled above, activeObjectIndex + 1 is a valid
                    // index here. A point that sits exactly on the next point is moved together
                    // with it.
                    if (activeObjectIndex < ReferenceObject.CurvePoints.Count && ReferenceObject.CurvePoints[activeObjectIndex + 1] == ReferenceObject.CurvePoints[activeObjectIndex])
                    {
                        ReferenceObject.CurvePoints[activeObjectIndex + 1] = pos;
                    }

                    ReferenceObject.CurvePoints[activeObjectIndex] = pos;
                    isPlacingNewHitObject = true;
                }

                // PixelLength is zeroed so that RecalculateCurve derives the length from the
                // points. A result of 0 means the edit collapsed the curve. In that case the old
                // point is restored (with Position and the start circle for point 0) and the curve
                // is rebuilt.
                ReferenceObject.PixelLength = 0;
                ReferenceObject.RecalculateCurve(true);

                if (ReferenceObject.PixelLength == 0)
                {
                    ReferenceObject.CurvePoints[activeObjectIndex] = prev;
                    if (activeObjectIndex == 0)
                    {
                        ReferenceObject.Position = prev;
                        ReferenceObject.StartCircle.SetPosition(prev);
                    }
                    ReferenceObject.PixelLength = 0;
                    ReferenceObject.RecalculateCurve(true);
                }
            }
        }
        else if (Session.SeekState == ScrollFollowTarget.Timeline)
        {
            //Timeline Offset Dragging
            dragEndTime = Session.TimeAtPosition(InputManager.MousePosition.X);
            // During playback (non-zero status), dragging past either edge of the visible window
            // seeks by half the overshoot on each call. Example: a window starting at 10000 with
            // the cursor at 9600 seeks back 200 ms.
            if (AudioEngine.PlaybackStatus != 0)
            {
                //Function that scrolls the timeline based on mouse movement
                int offset = 0;
                if (dragEndTime < Session.WindowStart)
                {
                    offset = (dragEndTime - Session.WindowStart) / 2;
                }
                else if (dragEndTime > Session.WindowEnd)
                {
                    offset = (dragEndTime - Session.WindowEnd) / 2;
                }
                if (offset != 0)
                    AudioEngine.SeekTo(Clock<int>.Read(AudioEngine.CurrentTime) + offset);

            }

            // isNewComboPending is armed by the hover pass when the cursor is near a hovered
            // object's end on the timeline. The drag then moves that end: sliders get repeats up
            // to dragEndTime, and spinners get a grid-snapped end time.
            if (isNewComboPending && hoveredSlider != null)
            {
                if ((hoveredSlider.Type & HitObjectType.Slider) > 0)
                {
                    ((SliderObject)hoveredSlider).SetRepeatsUntilLate(dragEndTime);
                    Timeline.Refresh(true);
                }
                else if ((hoveredSlider.Type & HitObjectType.Spinner) > 0)
                {
                    hoveredSlider.SetEndTime(Session.ObjectToolPanel.SnapTimeToGrid(dragEndTime));
                }

                isPlacingNewHitObject = true;
                hoveredSlider.UpdateState();
            }
            else
            {
                if (isPlacementCommitted)
                {
                    // For range selection, dragEndTime is clamped to the visible window. An object
                    // is selected when its start or end time lies between dragStartTime and that
                    // time, in either direction; every other object is deselected.
                    int time = Math.Min(Math.Max(Session.WindowStart, dragEndTime), Session.WindowEnd);

                    for (int i = 0; i < Timeline.HitObjects.Count; i++)
                    {
                        HitObject o = Timeline.HitObjects[i];

                        if ((o.StartTime >= dragStartTime && o.StartTime <= time) ||
                            (o.StartTime <= dragStartTime && o.StartTime >= time) ||
                            (o.EndTime >= dragStartTime && o.EndTime <= time) ||
                            (o.EndTime <= dragStartTime && o.EndTime >= time))
                        {
                            AddObject(o);
                        }
                        else
                        {
                            RemoveObject(o);
                        }
                    }
                }
                else if (SelectedObjects.Count > 0 && hoveredSlider != null)
                {
                    // Time-shifting the selection: the cursor's time minus timeOffset becomes
                    // hoveredSlider's new start. It is snapped to the beat grid unless Control is
                    // held.
                    int beats = Session.TimeAtPosition(InputManager.MousePosition.X);

                    if (!KeyboardHandler.ControlPressed)
                    {
                        beats = Session.ObjectToolPanel.SnapTimeToGrid(beats - timeOffset);
                    }
                    else
                    {
                        beats -= timeOffset;
                    }

                    int offset = beats - hoveredSlider.StartTime;

                    // lockc stays true only if every selected object's shifted start lies in [0,
                    // AudioLength). One object out of range cancels the whole move, and the
                    // NoteLock toggle blocks it as well.
                    bool lockc = true;

                    for (int i = 0; i < SelectedObjects.Count; i++)
                    {
                        HitObject n = SelectedObjects[i];

                        if (n.StartTime + offset < 0 || n.StartTime + offset >= AudioEngine.AudioLength)
                        {
                            lockc = false;
                            break;
                        }
                    }

                    if (lockc && !HitSoundEnabled[HitObjectFlags2.NoteLock])
                    {
                        isPlacingNewHitObject = true;

                        for (int i = 0; i < SelectedObjects.Count; i++)
                        {
                            HitObject n = SelectedObjects[i];
                            n.SetStartTime(n.StartTime + offset);
                        }

                        Timeline.Refresh(true);
                    }
                }
                else if (snappedSliderTarget is BreakPeriod)
                {
                    // Dragging a break period: isEndSnap chooses whether the grid-snapped time
                    // becomes the period's end or its start.
                    if (isEndSnap)
                    {
                        snappedSliderTarget.EndTime = Session.ObjectToolPanel.SnapTimeToGrid(dragEndTime);
                        ((BreakPeriod)snappedSliderTarget).IsDisplayed = true;
                    }
                    else
                    {
                        snappedSliderTarget.StartTime = Session.ObjectToolPanel.SnapTimeToGrid(dragEndTime);
                        ((BreakPeriod)snappedSliderTarget).IsLocked = true;
                    }

                    isPlacingNewHitObject = true;

                    Session.ApplyDisplayMode(false);
                }

            }
        }
        else if (selectedSlider != null)
        {
            //Object Dragging
            if (SelectedObjects.Count > 0)
            {
                // This is the same snapped time as the timeline branch. offset is measured from
                // selectedSlider's StartTime under isSelectingEnd, and from its EndTime otherwise.
                int beats = Session.TimeAtPosition(InputManager.MousePosition.X);

                if (!KeyboardHandler.ControlPressed)
                {
                    beats = Session.ObjectToolPanel.SnapTimeToGrid(beats - timeOffset);
                }
                else
                {
                    beats -= timeOffset;
                }

                int offset;

                if (isSelectingEnd)
                {
                    offset = beats - selectedSlider.StartTime;
                }
                else
                {
                    offset = beats - selectedSlider.EndTime;
                }

                bool lockc = true;

                for (int i = 0; i < SelectedObjects.Count; i++)
                {
                    HitObject n = SelectedObjects[i];

                    if (n.StartTime + offset < 0 || n.StartTime + offset >= AudioEngine.AudioLength)
                    {
                        lockc = false;
                        break;
                    }
                }

                if (lockc && !HitSoundEnabled[HitObjectFlags2.NoteLock])
                {
                    isPlacingNewHitObject = true;

                    // Start times are only changed when isSelectingEnd is set; in the other case
                    // only isPlacingNewHitObject and the refresh take effect.
                    for (int i = 0; i < SelectedObjects.Count; i++)
                    {
                        HitObject n = SelectedObjects[i];

                        if (isSelectingEnd)
                        {
                            n.SetStartTime(n.StartTime + offset);
                        }
                    }

                    Timeline.Refresh(true);
                }
            }
        }
        else if (Session.SeekState == ScrollFollowTarget.Gamefield && objectKind == ComposeTool.Select)
        {
            // Rectangle selection spans from cursorPosition to the precise cursor, in screen
            // coordinates. Each object passing the HasNewCombo predicate is selected when its
            // field position, mapped to the screen, falls inside the box, and is deselected
            // otherwise.
            if (isDragging)
            {
                selectionDragEnd = precisePosition;
                Rectangle pos = new Rectangle((int)Math.Min(cursorPosition.X, selectionDragEnd.X),
                    (int)Math.Min(cursorPosition.Y, selectionDragEnd.Y),
                    (int)Math.Abs(selectionDragEnd.X - cursorPosition.X),
                    (int)Math.Abs(selectionDragEnd.Y - cursorPosition.Y));
                foreach (HitObject points in Timeline.HitObjects.FindAll(PredicateCache.Instance.HasNewCombo))
                {
                    if (pos.Contains((int)GameHost.FieldToScreenX((int)points.Position.X), (int)GameHost.FieldToScreenY((int)points.Position.Y)))
                    {
                        AddObject(points);
                    }
                    else
                    {
                        RemoveObject(points);
                    }
                }

                // An empty selection switches off the whistle, finish, clap and new-combo toggles.
                if (SelectedObjects.Count == 0)
                {
                    SetSoundToggle(HitObjectFlags2.Whistle, false);
                    SetSoundToggle(HitObjectFlags2.Finish, false);
                    SetSoundToggle(HitObjectFlags2.Clap, false);
                    SetSoundToggle(HitObjectFlags2.NewCombo, false);
                }
            }
            else if (SelectedObjects.Count > 0 && hoveredSlider != null)
            {
                bool disallow = true;

                // The shift moves hoveredSlider's position to the cursor, clamped to 0..512 and
                // 0..384. The move goes ahead only while every selected object's head and tail
                // stay in the field after the shift, and NoteLock is off.
                float shiftx = (Math.Min(512, Math.Max(0, cx)) - hoveredSlider.Position.X);
                float shifty = (Math.Min(384, Math.Max(0, cy)) - hoveredSlider.Position.Y);

                foreach (HitObject n in SelectedObjects)
                {
                    if (!GameHost.IsInField(new Vector2(n.Position.X + shiftx, n.Position.Y + shifty)) || !GameHost.IsInField(new Vector2(n.TailPosition.X + shiftx, n.TailPosition.Y + shifty)))
                    {
                        disallow = false;
                        break;
                    }
                }
                if (disallow && !HitSoundEnabled[HitObjectFlags2.NoteLock])
                {
                    isPlacingNewHitObject = true;

                    foreach (HitObject n in SelectedObjects)
                    {
                        // New positions are truncated to whole units.
                        n.SetPosition(new Vector2((int)(n.Position.X + shiftx), (int)(n.Position.Y + shifty)));
                    }
                }
            }
            else
            {
                // Pressing on an empty part of the field starts a selection box. OnUnloadContent
                // runs first, and the box starts with zero size at cursorPosition.
                isDragging = true;
                OnUnloadContent();
                selectionDragEnd = cursorPosition;
            }
        }

        // This hover pass runs while the button is up. Its results are what the drag branches
        // above act on after the next press.
        if (!Session.IsMouseDown)
        {
            //Mouse highlights, if you hover over a point (slider points counted) it will highlight that.
            HitObject n2click = null;
            bool reversemouseover = false;

            // activeObjectIndex resets to -1. It then becomes the first point of ReferenceObject
            // within 4 units of the unsnapped cursor.
            activeObjectIndex = -1;

            if (ReferenceObject != null)
            {
                for (int j = 0; j < ReferenceObject.CurvePoints.Count; j++)
                {
                    if (Vector2.Distance(lastSnapPosition, ReferenceObject.CurvePoints[j]) < 4)
                    {
                        activeObjectIndex = j;
                        break;
                    }
                }
            }

            StoryboardObject selnewsection = null;

            // Over the timeline, the first break period strictly containing the cursor's time
            // becomes hoveredTimelineObject. Otherwise hoveredTimelineObject is set to null.
            if (Session.IsOverTimeline)
            {
                for (int i = 0; i < Session.Notes.BreakPeriods.Count; i++)
                {
                    BreakPeriod section = Session.Notes.BreakPeriods[i];

                    if (Session.TimeAtPosition(InputManager.MousePosition.X) > section.StartTime && Session.TimeAtPosition(InputManager.MousePosition.X) < section.EndTime)
                    {
                        selnewsection = section;
                        break;
                    }
                }
            }

            hoveredTimelineObject = selnewsection;

            if (Session.IsOverTimeline)
            {
                if (activeCurve == null)
                {
                    // A labelled sprite counts as a timeline hit in two ways. Either the cursor is
                    // within a fifth of the sprite's scaled width of it, or the cursor's time
                    // falls inside the object's time span. minimum keeps the nearest hit, and a
                    // selected object ends the search so it wins over unselected ones.
                    double minimum = 1000;

                    List<AnimatedSprite2> notes = Session.Backdrop.Sprites.FindAll(PredicateCache.Instance.HasLabel);
                    for (int i = 0; i < notes.Count; i++)
                    {
                        AnimatedSprite2 note = notes[i];
                        double dist = Vector2.Distance(precisePosition, note.Position * GameHost.FieldRatio +
                                new Vector2(GameHost.FieldOffsetX, GameHost.FieldOffsetY));

                        HitObject note2 = (HitObject)note.Tag;

                        bool within = Session.TimeAtPosition(InputManager.MousePosition.X) > note2.StartTime && Session.TimeAtPosition(InputManager.MousePosition.X) < note2.EndTime && Session.IsOverTimeline;
                        bool selected = SelectedObjects.Contains(note2);

                        if (((dist < note.layoutWidth * note.scaleValue * GameHost.FieldRatio / 5) && (dist < minimum || selected)) || within)
                        {
                            reversemouseover = true;
                            minimum = dist;
                            n2click = note2;

                            if (selected)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // On the field, selected objects are checked first. A match is the object's head,
                // or any curve segment start of a visible slider, within HitObjectRadius of the
                // cursor; the first match wins.
                for (int i = 0; i < SelectedObjects.Count; i++)
                {
                    HitObject n = SelectedObjects[i];

                    if (Vector2.Distance(GameHost.ScreenToField(precisePosition), n.Position) < BeatmapData.HitObjectRadius)
                    {
                        n2click = n;
                    }


                    if ((n.Type & HitObjectType.Slider) > 0 && n.IsWithinDisplayWindow)
                    {
                        SliderObject slider = n as SliderObject;

                        if (slider.CurveSegments != null)
                        {
                            foreach (Segment sliderEvent in slider.CurveSegments)
                            {
                                if (Vector2.Distance(GameHost.ScreenToField(precisePosition), sliderEvent.StartPosition) < BeatmapData.HitObjectRadius)
                                {
                                    n2click = n;
                                    break;
                                }
                            }

                        }
                    }

                    if (n2click != null)
                        break;
                }
                // If nothing matched, the lookup depends on the tool. Select takes the object
                // under the raw cursor within 0.8 radius. Other tools take the nearest object:
                // within 0.5 radius of the raw cursor under distance snap, or within 0.8 radius of
                // the snapped point otherwise.
                if (n2click == null)
                {
                    if (objectKind == ComposeTool.Select)
                    {
                        n2click = Timeline.FindObjectAt(mouseX, mouseY, BeatmapData.HitObjectRadius * 0.8f);
                    }
                    else
                    {
                        if (HitSoundEnabled[HitObjectFlags2.DistSnap])
                            n2click = Timeline.FindNearestObject(mouseX, mouseY, false, BeatmapData.HitObjectRadius * 0.5f);
                        else
                            n2click = Timeline.FindNearestObject(cx, cy, false, BeatmapData.HitObjectRadius * 0.8f);
                    }

                }
            }

            hoveredSlider = n2click;

            // cx/cy are truncated before any placeholder is built from them.
            cx = (int)cx;
            cy = (int)cy;

            // With the spinner tool and no spinner being placed (sliderPathCache is null), a ghost
            // spinner is added as a preview. It spans one millisecond either side of the current
            // time, at 0.4 scale.
            if (objectKind == ComposeTool.Spinner && sliderPathCache == null && Session.IsCursorInPlayfield)
            {
                ActiveObject = new Spinner(Clock<int>.Read(AudioEngine.CurrentTime) - 1, Clock<int>.Read(AudioEngine.CurrentTime) + 1, ActiveSoundType);
                for (int i = 0; i < ActiveObject.SpriteCollection.Count; i++)
                {
                    AnimatedSprite2 se = ActiveObject.SpriteCollection[i];
                    se.scaleValue = 0.4f;
                    if (se.Anchor == 0)
                        se.transformations.Clear();
                }
                ActiveObject.IsPlaceholder = true;
                ActiveObject.IsGhost = true;

                Timeline.Add(ActiveObject, false);
            }
            else
            {
                // The circle tool, and the slider tool before drawing starts, show a ghost circle
                // at cx/cy. If an object is hovered, the ghost moves to that object's head when
                // the raw cursor is within one radius of it, and to its tail otherwise.
                if ((objectKind == ComposeTool.Normal || (objectKind == ComposeTool.Slider && activeCurve == null)) && Session.IsCursorInPlayfield)
                {
                    if (hoveredSlider != null)
                    {
                        if (Vector2.DistanceSquared(lastSnapPosition, hoveredSlider.Position) < BeatmapData.HitObjectRadius * BeatmapData.HitObjectRadius)
                        {
                            cx = hoveredSlider.Position.X;
                            cy = hoveredSlider.Position.Y;
                        }
                        else
                        {
                            cx = hoveredSlider.TailPosition.X;
                            cy = hoveredSlider.TailPosition.Y;
                        }
                    }

                    // The ghost shows new combo when the toggle is on or HasLaterObject returns
                    // true.
                    ActiveObject = new HitCircle(new Vector2(cx, cy), Clock<int>.Read(AudioEngine.CurrentTime) - 1, HitSoundEnabled[HitObjectFlags2.NewCombo] || HasLaterObject());
                    ActiveObject.IsPlaceholder = true;
                    ActiveObject.IsGhost = true;

                    Timeline.Add(ActiveObject, false);
                    Timeline.Refresh(false);
                }
                else if (ActiveObject != null)
                {
                    // In every other case, an existing placeholder reference is dropped after a
                    // refresh.
                    Timeline.Refresh(false);
                    ActiveObject = null;
                }
            }

            // reversemouseover is only set by the timeline hover. Within 6 pixels of the end time
            // of a hovered object that is not a plain circle, the cursor becomes a resize cursor
            // and isNewComboPending is armed for dragging that end.
            if (reversemouseover && (n2click.Type & HitObjectType.Normal) == 0 && Math.Abs(InputManager.MousePosition.X - Session.TimeToScreenX(n2click.EndTime)) < 6f)
            {
                CursorManager.SetCursor(Cursors.SizeWE);
                isNewComboPending = true;
            }
            else if (Session.IsCursorInPlayfield && objectKind != ComposeTool.Select)
            {
                CursorManager.SetCursor(Cursors.Cross);
                if (SelectedObjects.Count > 0)
                    OnUnloadContent();
            }
            else if (FindSliderNearTime(out bool val) != null)
            {
                CursorManager.SetCursor(Cursors.SizeWE);
            }
            else
            {
                CursorManager.ResetCursor();
                isNewComboPending = false;
            }
        }

        // ReferenceObject is the slider whose points the hover pass can grab. The order of
        // preference is a single selected slider, then the slider being drawn, then a hovered
        // slider. ActiveGroup is set in the first two cases, left unchanged in the third, and
        // cleared along with ReferenceObject in the last.
        if (SelectedObjects.Count == 1 && (SelectedObjects[0].Type & HitObjectType.Slider) > 0)
        {
            ActiveGroup = (SliderObject)SelectedObjects[0];
            ReferenceObject = ActiveGroup;
        }
        else if (activeCurve != null)
        {
            ActiveGroup = activeCurve;
            ReferenceObject = activeCurve;
        }
        else if (hoveredSlider != null && (hoveredSlider.Type & HitObjectType.Slider) > 0)
        {
            ReferenceObject = (SliderObject)hoveredSlider;
        }
        else
        {
            ActiveGroup = null;
            ReferenceObject = null;
        }

        if (isDraggingAnchor)
        {
            // These selection-dependent UI updates run only while isDraggingAnchor is set.
            UpdateComboSelection();
            ApplySampleSets();

            GameHost.EditorMenu.SetGamepadEnabled(SelectedObjects.Count == 1 && SelectedObjects[0] is SliderObject);
        }

        if (SelectedObjects.Count > 0 && isDraggingAnchor)
        {
            // While a placing tool is over the field and the timeline is not being dragged, the
            // hitsound toggles are disabled instead of synced.
            if (Session.SeekState != ScrollFollowTarget.Timeline && objectKind != ComposeTool.Select && Session.IsCursorInPlayfield)
            {
                DisableHitSounds();
            }
            else
            {
                // Each toggle starts true and is ANDed across its sources, so it ends up on only
                // if all of them have that sound. Example: two selected objects, one with a
                // whistle and one without, leave whistle off.
                bool finish = true;
                bool whistle = true;
                bool clap = true;
                bool newCombo = true;

                if (ActiveGroup != null)
                {
                    newCombo = (ActiveGroup.Type & HitObjectType.NewCombo) > 0;

                    // ActiveGroup with default samples uses its own SoundType. Otherwise the
                    // SoundTypes of its selected elements are used, and SoundType is the fallback
                    // when none of them are selected. newCombo comes only from ActiveGroup's own
                    // type.
                    if (ActiveGroup.UsesDefaultSamples)
                    {
                        whistle &= (ActiveGroup.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Whistle) > 0;
                        finish &= (ActiveGroup.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Finish) > 0;
                        clap &= (ActiveGroup.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Clap) > 0;
                    }
                    else
                    {
                        int count = 0;
                        for (int i = 0; i < ActiveGroup.AllHitElements.Count; i++)
                        {
                            HitCircle se = ActiveGroup.AllHitElements[i];

                            if (se.Selected)
                            {
                                whistle &= (ActiveGroup.SoundTypes[i] & osu.GameplayElements.HitObjects.HitObjectSoundType.Whistle) > 0;
                                finish &= (ActiveGroup.SoundTypes[i] & osu.GameplayElements.HitObjects.HitObjectSoundType.Finish) > 0;
                                clap &= (ActiveGroup.SoundTypes[i] & osu.GameplayElements.HitObjects.HitObjectSoundType.Clap) > 0;
                                count++;
                            }
                        }

                        if (count == 0)
                        {
                            whistle &= (ActiveGroup.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Whistle) > 0;
                            finish &= (ActiveGroup.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Finish) > 0;
                            clap &= (ActiveGroup.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Clap) > 0;
                        }
                    }
                }
                else
                {
                    // Without ActiveGroup, every selected object contributes to all four toggles,
                    // including new combo.
                    foreach (HitObject p in SelectedObjects)
                    {
                        newCombo &= (p.Type & HitObjectType.NewCombo) > 0;
                        whistle &= (p.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Whistle) > 0;
                        finish &= (p.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Finish) > 0;
                        clap &= (p.SoundType & osu.GameplayElements.HitObjects.HitObjectSoundType.Clap) > 0;
                    }
                }

                SetSoundToggle(HitObjectFlags2.Whistle, whistle);
                SetSoundToggle(HitObjectFlags2.Finish, finish);
                SetSoundToggle(HitObjectFlags2.Clap, clap);
                SetSoundToggle(HitObjectFlags2.NewCombo, newCombo);
            }
        }

        if (objectKind == ComposeTool.Slider && activeCurve != null)
        {
            // While a slider is being drawn, the snapped cursor becomes its pending point (X
            // pinned to the start under isFinished), and its repeats extend to the current audio
            // time.
            curveOriginOffset = new Vector2(cx, cy);

            if (isFinished)
                curveOriginOffset.X = activeCurve.Position.X;

            activeCurve.SetRepeatsUntil(Clock<int>.Read(AudioEngine.CurrentTime));
            activeCurve.SetPendingPoint(curveOriginOffset);
        }
        else if (objectKind == ComposeTool.Spinner && sliderPathCache != null)
        {
            // A spinner being placed gets its end set to the later of its start and the
            // offset-corrected audio time, so the end never falls before the start.
            sliderPathCache.SetEndTime(Math.Max(sliderPathCache.StartTime, Session.GetAudioTime() + (int)AudioEngine.AudioOffset));
        }

        Timeline.Refresh();

        // cursorPosition2 keeps the final snapped point. That point is whole-numbered only when
        // the hover pass truncated it.
        cursorPosition2 = new Vector2(cx, cy);

        UpdateTimingText();

        // Clearing the flag means the selection sync above runs again only after something sets
        // isDraggingAnchor anew.
        isDraggingAnchor = false;
    }
}
