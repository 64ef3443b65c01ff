internal partial class ComposeScreen : ScreenBase {
    private const osu.GameplayElements.HitObjects.Osu.CurveTypes DefaultCurveType = osu.GameplayElements.HitObjects.Osu.CurveTypes.Bezier;

    /// <summary>
    /// The slider shown by this screen.
    /// </summary>
    internal Slider Display;

    private AnimatedSprite2 Label;

    /// <summary>
    /// One sprite per tool, indexed by the ComposeTool value. SelectTool fades the current tool's
    /// sprite to full opacity and the others to 0.4 over 100 ms.
    /// </summary>
    private AnimatedSprite2[] hitObjectBuffer;

    internal System.Collections.Generic.List<HitObject> CopiedObjects;

    /// <summary>
    /// The current tool. The Ctrl+Alt handlers in IsFinished and HasPendingChanges step it by one,
    /// kept between 0 and 3.
    /// </summary>
    private ComposeScreen.ComposeTool objectKind;

    /// <summary>
    /// The placement preview. fys takes it out of Timeline but keeps this reference; fyt clears it.
    /// </summary>
    internal HitObject ActiveObject;

    /// <summary>
    /// Read as the current distance spacing. The Alt handlers step it by 0.1 (0.01 with Shift) and
    /// clamp it to 0–2 before passing it to SetVolume.
    /// </summary>
    private double baseSnapDistance;

    private bool isSlidingVelocity;

    /// <summary>
    /// Set to the click position on every press in IsOverlay.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 cursorPosition;

    private Microsoft.Xna.Framework.Vector2 lastCursorPosition;

    private bool isDragging;

    private Microsoft.Xna.Framework.Vector2 placementOffset;

    /// <summary>
    /// Time between the click and the grabbed edge of an object or break, so a drag keeps the grab
    /// point. For example, a click at 5200 ms on an object starting at 5000 gives 200.
    /// </summary>
    private int timeOffset;

    private bool isCursorOverSlider;

    private StoryboardObject hoveredTimelineObject;

    /// <summary>
    /// The object under the cursor. A press or click on it selects or grabs it before any placement
    /// tool acts.
    /// </summary>
    private HitObject hoveredSlider;

    /// <summary>
    /// A held object that IsOverlay tests against the timeline or lane area. On release it is
    /// passed to RemoveObject and cleared.
    /// </summary>
    private HitObject selectedSlider;

    /// <summary>
    /// Chooses whether the selectedSlider offset in IsOverlay is measured from StartTime (set) or
    /// EndTime (clear).
    /// </summary>
    private bool isSelectingEnd;

    private bool isNewComboPending;

    private SliderObject ReferenceObject;

    /// <summary>
    /// Cleared on every press in IsOverlay. At release it decides between ApplyDisplayMode plus
    /// sorting and popping the committed undo state.
    /// </summary>
    private bool isPlacingNewHitObject;

    private Microsoft.Xna.Framework.Vector2 lastSnapPosition;

    /// <summary>
    /// Filled by FindSliderNearTime: true when the end edge of a break was grabbed, false for its
    /// start.
    /// </summary>
    private bool isEndSnap;

    /// <summary>
    /// The break whose edge the current timeline drag moves; reset to null on each press.
    /// </summary>
    private StoryboardObject snappedSliderTarget;

    internal System.Collections.Generic.List<HitObject> SelectedObjects;

    private SliderObject ActiveGroup;

    /// <summary>
    /// Index of the grabbed anchor; negative means none. It is reset to -1 on release, and any
    /// value of 0 or more makes IsSliderPlacementActive true.
    /// </summary>
    private int activeObjectIndex;

    private bool isDraggingAnchor;

    private AnimatedSprite2 draggedHitObject;

    /// <summary>
    /// The slider being drawn with the slider tool, already in Timeline; null when no slider is in
    /// progress.
    /// </summary>
    private SliderObject activeCurve;

    private Microsoft.Xna.Framework.Vector2 curveOriginOffset;

    private bool isCurveRecalculated;

    private AnimatedSprite2[] ComboLabels;

    /// <summary>
    /// Toggle states keyed by flag. ActiveSoundType and OnClick index Whistle, Finish, Clap and
    /// NewCombo directly, so each must be present or the Dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<HitObjectFlags2, bool> HitSoundEnabled;

    /// <summary>
    /// The spinner being placed with the spinner tool, already in Timeline; null otherwise.
    /// </summary>
    private Spinner sliderPathCache;

    /// <summary>
    /// Timeline time where a drag on empty timeline started; dragEndTime starts equal to it.
    /// </summary>
    private int dragStartTime;

    private int dragEndTime;

    /// <summary>
    /// Set when a press on empty timeline starts a drag; cleared on release.
    /// </summary>
    private bool isPlacementCommitted;

    private TextSprite bottomInfo;

    /// <summary>
    /// Playfield position that OnClick uses for new circles, slider starts and slider points.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 cursorPosition2;

    private Segment fadingSegment;

    private AnimatedSprite2 Scoreboard;

    private AnimationGroup cursorSnapper;

    private TextSprite boundingStyle;

    private TextSprite selectionStyle;

    private ContextMenu gridSnapSettings;

    private ContextMenu distanceSnapSettings;

    private TextSprite footerLabel;

    /// <summary>
    /// When set, a press tests selectedSlider against the timeline or lane area, and release snaps
    /// each selected object to its column centre.
    /// </summary>
    private bool isFinished;

    /// <summary>
    /// Selects playfieldBounds instead of Session.TimelineArea as the hit area for the
    /// selectedSlider press.
    /// </summary>
    internal bool IsPanelOpen;

    /// <summary>
    /// The dark panel behind the lane rows of the timeline, shown in mania maps while IsPanelOpen.
    /// </summary>
    internal AnimatedSprite2 LanePanel;

    /// <summary>
    /// The corner of the drag selection box opposite cursorPosition, in window pixels.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 selectionDragEnd;

    /// <summary>
    /// The circles that the slider-to-stream dialog made from the slider it converts.
    /// </summary>
    internal System.Collections.Generic.List<HitObject> GeneratedObjects = new System.Collections.Generic.List<HitObject>();

    private AnimatedSprite2 hoverOverlay;

    private AnimatedSprite2 overlayArrow;

    private int anchorIndex;

    private Microsoft.Xna.Framework.Rectangle playfieldBounds;

    private bool isSnapAdjusted;

    /// <summary>
    /// White at alpha 20 of 255.
    /// </summary>
    private readonly Microsoft.Xna.Framework.Graphics.Color ghostColor = new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)20);

    /// <summary>
    /// White at alpha 50 of 255.
    /// </summary>
    private readonly Microsoft.Xna.Framework.Graphics.Color guideLineColor = new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)50);

    public ComposeScreen(BeatmapEditorHost host) : base(host) {
        SelectedObjects = new System.Collections.Generic.List<HitObject>();
    }

    protected bool IsSliderPlacementActive {
        get {
            // True while a slider is being drawn or an anchor is grabbed. A spinner in progress
            // does not count.
            return activeCurve != null || !(activeObjectIndex < 0);
        }
    }

    private osu.GameplayElements.HitObjects.HitObjectSoundType ActiveSoundType {
        get {
            // Builds the sample flags by OR-ing each enabled toggle. For example, Whistle and Clap
            // on gives Whistle|Clap, and none on gives None. NewCombo is not a sound and is
            // ignored here.
            osu.GameplayElements.HitObjects.HitObjectSoundType soundType = osu.GameplayElements.HitObjects.HitObjectSoundType.None;
            if (HitSoundEnabled[HitObjectFlags2.Whistle]) {
                soundType |= osu.GameplayElements.HitObjects.HitObjectSoundType.Whistle;
            }
            if (HitSoundEnabled[HitObjectFlags2.Finish]) {
                soundType |= osu.GameplayElements.HitObjects.HitObjectSoundType.Finish;
            }
            if (HitSoundEnabled[HitObjectFlags2.Clap]) {
                soundType |= osu.GameplayElements.HitObjects.HitObjectSoundType.Clap;
            }
            return soundType;
        }
    }

    protected override void PrepareContent() {
        // A beatmap with objects opens with the select tool; an empty one opens ready to place
        // circles.
        if (Timeline.HitObjects.Count > 0) {
            SelectTool(ComposeScreen.ComposeTool.Select);
        }
        else {
            SelectTool(ComposeScreen.ComposeTool.Normal);
        }
        // Refreshes the buttons of these seven toggles to their stored states.
        SetToggles(HitObjectFlags2.NewCombo | HitObjectFlags2.Whistle | HitObjectFlags2.Finish | HitObjectFlags2.GridSnap | HitObjectFlags2.DistSnap | HitObjectFlags2.NoteLock | HitObjectFlags2.Clap);
        // Restores the beat snap divisor and distance spacing saved in the config.
        ApplySampleSet(ConfigManager.BeatSnapDivisor);
        SetVolume(ConfigManager.DistanceSpacing);
    }

    /// <summary>
    /// Modifier handler that returns true when it consumed the input. Ctrl+Alt moves to the next
    /// tool, capped at 3. Alt lowers the spacing. Ctrl halves the divisor with integer division,
    /// never below 1: 4 gives 2, then 1, then stays 1, and 3 gives 1.
    /// </summary>
    internal override bool IsFinished() {
        if (KeyboardHandler.ControlPressed && KeyboardHandler.AltPressed) {
            SelectTool((ComposeScreen.ComposeTool) System.Math.Min(3, (int) objectKind + 1));
            return true;
        }
        if (KeyboardHandler.AltPressed) {
            SetVolume(Microsoft.Xna.Framework.MathHelper.Clamp((float) baseSnapDistance - (KeyboardHandler.ShiftPressed ? 0.01f : 0.1f), 0f, 2f));
            return true;
        }
        if (KeyboardHandler.ControlPressed) {
            ApplySampleSet(System.Math.Max(1, Session.SavedRate / 2));
            return true;
        }
        return false;
    }

    internal override bool HasPendingChanges() {
        if (KeyboardHandler.ControlPressed && KeyboardHandler.AltPressed) {
            // Previous tool with a floor of 0. From tool 0, -1 becomes 0.1 after Max and casts
            // back to 0.
            SelectTool((ComposeScreen.ComposeTool) (int) System.Math.Max(0.1f, (float) ((int) objectKind - 1)));
            return true;
        }
        if (KeyboardHandler.AltPressed) {
            SetVolume(Microsoft.Xna.Framework.MathHelper.Clamp((float) baseSnapDistance + (KeyboardHandler.ShiftPressed ? 0.01f : 0.1f), 0f, 2f));
            return true;
        }
        if (KeyboardHandler.ControlPressed) {
            // Doubles the divisor, capped at 16. For example, 12 would give 24 and is held at 16.
            ApplySampleSet(System.Math.Min(16, Session.SavedRate * 2));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the hovered break only when the cursor is within 8 px of one of its edges. The time
    /// 8 px left of the cursor at or before StartTime means the start edge. The time 8 px right at
    /// or after EndTime means the end edge, with isEnd set. Inside the break it returns null. The
    /// start edge is tested first, so it wins on a break narrower than 16 px.
    /// </summary>
    private BreakPeriod FindSliderNearTime(out bool isEnd) {
        isEnd = false;
        BreakPeriod breakPeriod = hoveredTimelineObject as BreakPeriod;
        if (breakPeriod == null) {
            return null;
        }
        int time = Session.TimeAtPosition((int) InputManager.CursorPosition.X - 8);
        if (time <= breakPeriod.StartTime) {
            return breakPeriod;
        }
        time = Session.TimeAtPosition((int) InputManager.CursorPosition.X + 8);
        if (time >= breakPeriod.EndTime) {
            isEnd = true;
            return breakPeriod;
        }
        return null;
    }

    /// <summary>
    /// Mouse-press handler. Returning true captures the drag that follows. The per-press flags are
    /// reset first so nothing from the last drag leaks in.
    /// </summary>
    internal override bool IsOverlay() {
        isPlacingNewHitObject = false;
        isSnapAdjusted = false;
        snappedSliderTarget = null;
        cursorPosition = InputManager.ClickPosition;
        if (isFinished && selectedSlider != null) {
            bool isInside;
            if (!IsPanelOpen) {
                isInside = Session.TimelineArea.Contains(new Microsoft.Xna.Framework.Point(InputManager.MousePosition.X, InputManager.MousePosition.Y));
            }
            else {
                isInside = playfieldBounds.Contains(new Microsoft.Xna.Framework.Point(InputManager.MousePosition.X, InputManager.MousePosition.Y));
            }
            if (isInside) {
                // Snapshot for undo before anything moves. isSnapAdjusted records this so release
                // can pop the state again when nothing was placed.
                Session.CommitEditState();
                isSnapAdjusted = true;
                if (isSelectingEnd) {
                    // Adds 10 ms to the measured offset. For example, a click at 5000 ms on a
                    // slider starting at 4800 gives 210.
                    timeOffset = Session.TimeAtPosition((int) InputManager.ClickPosition.X) - selectedSlider.StartTime + 10;
                }
                else {
                    timeOffset = Session.TimeAtPosition((int) InputManager.ClickPosition.X) - selectedSlider.EndTime + 10;
                }
                return true;
            }
        }
        else {
            // On the timeline with no anchor grabbed: a hovered object is grabbed first, then a
            // break edge, and otherwise a time-range drag starts at the click.
            if (!isFinished && Session.IsOverTimeline && activeObjectIndex < 0) {
                BreakPeriod breakPeriod = this.FindSliderNearTime(out isEndSnap);
                Session.SeekState = ScrollFollowTarget.Timeline;
                if (hoveredSlider != null) {
                    Session.CommitEditState();
                    isSnapAdjusted = true;
                    timeOffset = Session.TimeAtPosition((int) InputManager.ClickPosition.X) - hoveredSlider.StartTime;
                    return true;
                }
                if (breakPeriod != null) {
                    Session.CommitEditState();
                    isSnapAdjusted = true;
                    // The offset is taken from whichever break edge FindSliderNearTime chose.
                    timeOffset = Session.TimeAtPosition((int) InputManager.ClickPosition.X) - (isEndSnap ? breakPeriod.EndTime : breakPeriod.StartTime);
                    snappedSliderTarget = breakPeriod;
                    return true;
                }
                dragStartTime = Session.TimeAtPosition((int) InputManager.ClickPosition.X);
                dragEndTime = dragStartTime;
                // Same call OnClick makes before a new selection when Ctrl is not held.
                this.OnUnloadContent();
                isPlacementCommitted = true;
                return true;
            }
            // && binds tighter than ||, so this is either a hovered object while
            // Session.isAutoSaveEnabled is false, or any press inside the playfield.
            if (hoveredSlider != null && !Session.isAutoSaveEnabled || Session.IsCursorInPlayfield) {
                if (hoveredSlider != null) {
                    Session.CommitEditState();
                }
                Session.SeekState = ScrollFollowTarget.Gamefield;
                if (hoveredSlider != null && activeObjectIndex < 0) {
                    // Offset of the click from the object's position in field coordinates, so
                    // dragging keeps the grab point. A click at (110,50) on an object at (100,40)
                    // gives (10,10).
                    placementOffset = GameHost.ScreenToField(InputManager.ClickPosition) - hoveredSlider.Position;
                }
                return true;
            }
        }
        // Elsewhere the press is captured only when an anchor is grabbed.
        return activeObjectIndex >= 0;
    }

    /// <summary>
    /// Mouse-release handler; ends every drag state set up by IsOverlay.
    /// </summary>
    internal override void OnLoseFocus() {
        isDragging = false;
        isPlacementCommitted = false;
        activeObjectIndex = -1;
        placementOffset = Microsoft.Xna.Framework.Vector2.Zero;
        if (selectedSlider != null) {
            RemoveObject(selectedSlider);
        }
        selectedSlider = null;
        if (isPlacingNewHitObject) {
            Session.ApplyDisplayMode(true);
            if (isFinished) {
                foreach (HitObject hitObject in SelectedObjects) {
                    hitObject.SetPosition(ColumnLayout.SnapToColumnCenter(hitObject.Position));
                    Timeline.RefreshObject(hitObject);
                }
            }
        }
        // A committed snapshot with nothing placed is popped, so a plain click leaves no undo
        // step.
        if (!isPlacingNewHitObject && isSnapAdjusted) {
            Session.PopUndoState();
        }
        // Objects placed through the playfield are re-sorted by time.
        if (isPlacingNewHitObject && Session.SeekState == ScrollFollowTarget.Gamefield) {
            Timeline.Sort(true);
        }
        base.OnLoseFocus();
    }
    /// <summary>
    /// Makes tool the one that clicks in the playfield use. A slider or spinner still being placed
    /// is finished first.
    /// </summary>
    internal void SelectTool(ComposeScreen.ComposeTool tool)
    {
        // Finishes any slider or spinner still in progress before the tool changes.
        fyu(true);
        objectKind = tool;
        for (int i = 0; i < hitObjectBuffer.Length; i++)
        {
            hitObjectBuffer[i].FadeTo(i == (int)tool ? 1f : 0.4f, 100);
        }
    }

    /// <summary>
    /// Brings the buttons of the given toggles to their current states.
    /// </summary>
    private void SetToggles(HitObjectFlags2 flags)
    {
        foreach (HitObjectFlags2 flag in System.Enum.GetValues(typeof(HitObjectFlags2)))
        {
            // A flag counts when it shares any bit with flags. Enum.GetValues also yields
            // composite members, which then match too, and a zero-valued member never does.
            if ((flags & flag) > 0)
            {
                UpdateToggleButton(flag);
            }
        }
    }

    /// <summary>
    /// Takes the placement preview out of the beatmap's objects, so that whatever looks at them
    /// next (a save, an undo snapshot, this frame's hover) sees only real objects. The preview
    /// stays in ActiveObject until LoadContent replaces or drops it.
    /// </summary>
    internal void fys()
    {
        // The Contains check avoids calling Remove when the preview is already out of the beatmap.
        if (ActiveObject != null && Timeline.HitObjects.Contains(ActiveObject))
        {
            Timeline.Remove(new HitObject[] { ActiveObject });
        }
    }

    /// <summary>
    /// Removes the selected objects; unlike DeleteSelected, nothing is copied.
    /// </summary>
    internal void fyn()
    {
        if (SelectedObjects.Count == 0)
        {
            return;
        }
        // Snapshot first, so undo restores the removed objects.
        Session.CommitEditState();
        Timeline.Remove(SelectedObjects.ToArray());
        SelectedObjects.Clear();
        isDraggingAnchor = true;
        // Redraws the timeline after the removal.
        Timeline.Refresh(true);
    }

    /// <summary>
    /// Ends the placement of a slider or spinner. With keep, a slider with a curve and a spinner
    /// that lasts are kept and selected; anything else being placed is taken out again.
    /// </summary>
    internal void fyu(bool keep)
    {
        if (activeCurve != null)
        {
            SliderObject slider = activeCurve;
            // Cleared before the slider is finished, so IsSliderPlacementActive and OnClick
            // already see no slider in progress.
            activeCurve = null;
            slider.TrimEndPoint(true, false);
            // A kept slider needs at least two points and a positive length. A right click right
            // after the first click leaves one point, so that slider is removed.
            if (keep && slider.CurvePoints.Count > 1 && slider.PixelLength > 0)
            {
                OnUnloadContent();
                AddObject(slider);
            }
            else
            {
                Timeline.Remove(new HitObject[] { slider });
            }
        }
        if (sliderPathCache != null)
        {
            Spinner spinner = sliderPathCache;
            sliderPathCache = null;
            // A spinner is created 1 ms long, so it is kept only if its end has moved at least 2
            // ms past its start.
            if (keep && spinner.EndTime > spinner.StartTime + 1)
            {
                OnUnloadContent();
                AddObject(spinner);
            }
            else
            {
                Timeline.Remove(new HitObject[] { spinner });
            }
        }
        // Redraws the timeline after either outcome.
        Timeline.Refresh(true);
    }

    /// <summary>
    /// Drops the placement preview and the placement cursor, as when the screen is left.
    /// </summary>
    internal void fyt()
    {
        fys();
        ActiveObject = null;
        // Also drops a pending new-combo request along with the preview.
        isNewComboPending = false;
        CursorManager.ResetCursor();
    }

    /// <summary>
    /// Keeps a circle made by the slider-to-stream dialog and selects it.
    /// </summary>
    internal void AddGenerated(HitObject hitObject)
    {
        GeneratedObjects.Add(hitObject);
        AddObject(hitObject);
    }

    /// <summary>
    /// A click in the playfield: the select tool selects what is under the cursor (adding to the
    /// selection with Ctrl), the other tools place a circle, add a point to the slider being drawn
    /// (a right click ends it) or start and end a spinner at the current time.
    /// </summary>
    internal override void OnClick()
    {
        // Clicks outside the playfield or over the timeline do nothing here.
        if (!Session.IsCursorInPlayfield || Session.IsOverTimeline)
        {
            return;
        }
        bool rightClick = InputManager.ClickedButton == System.Windows.Forms.MouseButtons.Right;
        // A hovered object is selected instead of placing, with any tool, unless a slider or
        // spinner is in progress. Ctrl adds it to the selection instead of replacing it.
        if (objectKind == ComposeTool.Select || (hoveredSlider != null && activeCurve == null && sliderPathCache == null))
        {
            if (!KeyboardHandler.ControlPressed)
            {
                OnUnloadContent();
            }
            if (hoveredSlider != null)
            {
                AddObject(hoveredSlider);
            }
            return;
        }
        // Placement uses the current playback time, not the cursor's timeline position.
        int time = Session.GetCurrentTime();
        switch (objectKind)
        {
            case ComposeTool.Normal:
                if (rightClick)
                {
                    return;
                }
                // Snapshot before adding, so one undo removes the new circle. A right click with
                // the circle tool does nothing.
                Session.CommitEditState();
                // New combo is forced when the toggle is on or HasLaterObject returns true.
                HitCircle circle = new HitCircle(cursorPosition2, time, HitSoundEnabled[HitObjectFlags2.NewCombo] || HasLaterObject(), HitSoundEnabled[HitObjectFlags2.Whistle], HitSoundEnabled[HitObjectFlags2.Finish], HitSoundEnabled[HitObjectFlags2.Clap], 0);
                Timeline.Add(circle);
                OnUnloadContent();
                AddObject(circle);
                break;
            case ComposeTool.Slider:
                if (activeCurve == null)
                {
                    if (rightClick)
                    {
                        return;
                    }
                    Session.CommitEditState();
                    System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2> points = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2>();
                    points.Add(cursorPosition2);
                    // The slider starts with the click as its only point. Its curve type comes
                    // from the config rather than DefaultCurveType.
                    activeCurve = new SliderObject(cursorPosition2, time, HitSoundEnabled[HitObjectFlags2.NewCombo] || HasLaterObject(), ActiveSoundType, ConfigManager.CurveType, 1, 0, points, null, Timeline, 0);
                    Timeline.Add(activeCurve);
                }
                else if (rightClick)
                {
                    fyu(true);
                }
                else
                {
                    // Each later left click appends a control point and rebuilds the curve; a
                    // right click ends the slider instead.
                    activeCurve.CurvePoints.Add(cursorPosition2);
                    activeCurve.RecalculateCurve(true);
                }
                break;
            case ComposeTool.Spinner:
                if (sliderPathCache == null)
                {
                    if (rightClick)
                    {
                        return;
                    }
                    Session.CommitEditState();
                    // First click starts a 1 ms spinner. A later left click ends it and keeps it
                    // if it lasts; a right click discards it.
                    sliderPathCache = new Spinner(time, time + 1, ActiveSoundType);
                    Timeline.Add(sliderPathCache);
                }
                else
                {
                    fyu(!rightClick);
                }
                break;
        }
    }

    [System.Serializable]
    private sealed class PredicateCache
    {
        internal static readonly PredicateCache Instance = new PredicateCache();

        internal static System.Predicate<HitCircleWithFade> SelectedFilterA;

        internal static System.Predicate<HitCircleWithFade> SelectedFilterB;

        internal static System.Predicate<HitCircleWithFade> SelectedFilterC;

        internal static System.Predicate<HitObject> NewComboFilter;

        internal static System.Predicate<HitObject> EndingFilter;

        internal bool IsSelectedCircle(HitCircleWithFade a)
        {
            return a.Selected;
        }

        internal bool IsSelectedSlider(HitCircleWithFade a)
        {
            return a.Selected;
        }

        internal bool IsSelectedGroup(HitCircleWithFade a)
        {
            return a.Selected;
        }

        /// <summary>
        /// Objects that end before the current time; the placement preview is never one.
        /// </summary>
        internal bool IsEndingBeforeTime(HitObject a)
        {
            // Strict comparison, so an object ending exactly at the current time is not counted.
            return !a.IsGhost && a.EndTime < Clock<int>.Read(AudioEngine.CurrentTime);
        }

        internal bool IsStartingAfterTime(HitObject a)
        {
            // Strict comparison, so an object starting exactly now is not counted.
            return !a.IsGhost && a.StartTime > Clock<int>.Read(AudioEngine.CurrentTime);
        }

        /// <summary>
        /// The objects that a drag box can select: those shown in the playfield now.
        /// </summary>
        internal bool HasNewCombo(HitObject a)
        {
            return !a.IsGhost && a.IsWithinDisplayWindow;
        }

        /// <summary>
        /// The timeline marks that stand for an object (their Tag is the object).
        /// </summary>
        internal bool HasLabel(AnimatedSprite2 a)
        {
            return a.Tag is HitObject;
        }
    }

    /// <summary>
    /// The gap a break is made in: from MinComboIndex (200 ms after the object before) to
    /// MaxComboIndex (the preempt before the object after); 0 where there is no object.
    /// </summary>
    private sealed class ComboRangeFilter
    {
        internal int MinComboIndex;

        internal int MaxComboIndex;

        internal bool IsInComboRange(BreakPeriod a)
        {
            // Inclusive overlap test. With a gap of 1000–3000, a break of 2500–4000 overlaps (2500
            // ≤ 3000 and 4000 ≥ 1000), and one of 3001–4000 does not.
            return a.StartTime <= MaxComboIndex && a.EndTime >= MinComboIndex;
        }
    }

    /// <summary>
    /// Finds the first and the last selected object in the beatmap's list.
    /// </summary>
    private sealed class ReferenceFilter
    {
        internal HitObject FirstObject;

        internal HitObject SecondObject;

        internal bool IsFirstObject(HitObject a)
        {
            // Compares with ==, so only the stored object itself matches, not another with the
            // same values.
            return a == FirstObject;
        }

        internal bool IsSecondObject(HitObject a)
        {
            return a == SecondObject;
        }
    }
}
