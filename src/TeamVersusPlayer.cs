/*
 * Lets a multiplayer team take turns on one beatmap. OnStart gives each combo to the next team
 * member in turn, with spinners and HitItem objects shared, and records windows for the local
 * player's turns. OnPause then turns InputState.ReplayMode on during a teammate's turn. The replay
 * built in Start plays those objects, and OnPause moves it to the teammate's next object.
 * Teammates' score frames arrive through ApplyScoreFrame, which rebuilds teamScore and edits
 * upcoming replay frames so the replay matches each teammate's judgement. IsPlayerTurnAt and
 * UpdateTeamScore read turnWindows and teamSlots, so OnStart must have filled them first.
 */
using System.Collections.Generic;
using osu.GameplayElements.HitObjects;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

internal class TeamVersusPlayer : RoomStateBase {
    /// <summary>
    /// Audio time at which ReplayMode was last switched on. OnPause makes no further switch until
    /// HitWindow50 after it.
    /// </summary>
    private int autoplayStartTime;
    /// <summary>
    /// Time intervals of the local player's turns and of shared objects, built by OnStart.
    /// IsPlayerTurnAt searches them and ScheduleTurnFlashes flashes the objects ahead of each one.
    /// </summary>
    private List<BreakPeriod> turnWindows;
    /// <summary>
    /// Set by CreateSlotPanel. RebuildSlots, OnPause and Dispose all call into it, so the panel
    /// must exist before they run.
    /// </summary>
    private PlayerSlotDisplay slotDisplay;
    /// <summary>
    /// Indices (0–7) of the playing slots on the local player's team, in slot order. The turn
    /// rotation in OnStart indexes into this list.
    /// </summary>
    private List<int> teamSlots;
    /// <summary>
    /// Furthest replay frame reached by AdjustSliderHit's held-button scan. The next call resumes
    /// the scan from here instead of rescanning from the current frame.
    /// </summary>
    private int lastHeldFrameIndex;
    /// <summary>
    /// Team aggregate that ParentScreen exposes in place of a single player's score. It is rebuilt
    /// from the teammates' scores on every team frame.
    /// </summary>
    private readonly Score teamScore = new Score();
    /// <summary>
    /// Slot whose name and highlight OnPause last showed. Its value of -3 is neither of the -1 and
    /// -2 that ActiveSlot and OnStart use, nor a slot index, so the first OnPause refreshes the
    /// display.
    /// </summary>
    private int shownSlot = -3;

    /// <summary>
    /// The speed override key stays off until Dispose turns it back on. teamScore starts disabled
    /// and passed.
    /// </summary>
    internal TeamVersusPlayer(MultiplayerRoom2 room)
        : base(room) {
        BanchoClient.ale = true;
        InputState.AllowSpeedOverrideKey = false;
        teamScore.IsEnabled = false;
        teamScore.Passed = true;
    }

    internal override bool IsEnabled {
        get {
            return false;
        }
    }

    internal override bool IsActive {
        get {
            return false;
        }
    }

    /// <summary>
    /// IsPlayerTurnAt evaluated at the current audio time.
    /// </summary>
    private bool IsPlayerTurnNow {
        get {
            return IsPlayerTurnAt(Clock<int>.Read(AudioEngine.CurrentTime));
        }
    }

    internal override Score ParentScreen {
        get {
            return teamScore;
        }
    }

    /// <summary>
    /// Uses the OwnerSlot of the first object in Room.Beatmap.cut whose EndTime has not passed.
    /// Returns -1 while the storyboard WasPlaying or once no such object remains.
    /// </summary>
    private int ActiveSlot {
        get {
            if (StoryboardController.WasPlaying) {
                return -1;
            }

            var current = Room.Beatmap.cut.Find(hitObject => hitObject.EndTime >= Clock<int>.Read(AudioEngine.CurrentTime));
            if (current == null) {
                return -1;
            }

            return current.OwnerSlot;
        }
    }

    /// <summary>
    /// Undoes the turn setup: white cursor, speed key back on, replay mode off, turn flashes
    /// removed with the objects faded out, and no slot highlighted.
    /// </summary>
    public override void Dispose() {
        InputState.CursorSprite.Colour = Color.White;
        InputState.AllowSpeedOverrideKey = true;
        InputState.ReplayMode = false;
        ResetHitObjectAnimations();
        slotDisplay.ezh(null);
        base.Dispose();
    }

    /// <summary>
    /// Team matches go to the team ranking screen. All other matches return to match setup.
    /// </summary>
    internal override void OnEnd() {
        Room.CompleteMatch();
        if (MultiplayerRoom2.IsTeamMatch) {
            GameHost.ChangeMode(GameMode.RankingTeam);
            NotificationManager.OnLayoutChanged(null, null);
            return;
        }
        GameHost.ChangeMode(GameMode.MatchSetup);
    }

    /// <summary>
    /// True means the local player's input drives play. Builds a TeamWindowFilter so the list
    /// searches below can see the time, this instance and the matched window.
    /// </summary>
    private bool IsPlayerTurnAt(int time) {
        var filter = new TeamWindowFilter();
        filter.windowTime = time;
        filter.owner = this;
        // While the storyboard plays, health drains, an exit is requested or the room is not
        // playing, control always stays local.
        if (StoryboardController.WasPlaying || Room.IsHealthDraining || GameplayComponent.ExitRequested || Room.CurrentState != GamePhase.Playing) {
            return true;
        }

        // Once the last object's end time has passed, play is local again.
        if (Clock<int>.Read(AudioEngine.CurrentTime) > Room.Beatmap.HitObjects[Room.Beatmap.HitObjectCount - 1].EndTime) {
            return true;
        }

        // Takes the first window where StartTime ≤ time ≤ EndTime. Both ends are inclusive.
        filter.window = turnWindows.Find(filter.OverlapsWindow);
        if (filter.window == null) {
            return false;
        }
        // Being inside a window is not enough: at least one local or shared object must still be
        // unfinished and must end no later than HitWindow50 past the window's end. With a window
        // end of 6200 and a HitWindow50 of 200, an object ending at 6350 counts but one ending at
        // 6450 does not. Once all of them finish, the turn passes on before the window closes.
        return Room.Beatmap.cut.FindIndex(filter.IsUnclaimedInWindow) >= 0;
    }

    /// <summary>
    /// If no exit was requested, team matches move to the team ranking. All other matches set the
    /// health clock to 0 and fail the room.
    /// </summary>
    internal override void ClearSlotText(int slot) {
        base.ClearSlotText(slot);
        if (GameplayComponent.ExitRequested) {
            return;
        }

        if (MultiplayerRoom2.IsTeamMatch) {
            GameHost.ChangeMode(GameMode.RankingTeam);
            Room.CompleteMatch();
            NotificationManager.OnLayoutChanged(null, null);
            return;
        }
        Room.Health.GameplayClock.SetCurrent(0);
        Room.Fail();
    }

    internal override ScoreColumn CreateSlotPanel() {
        // The panel sits 40 down in Taiko and 150 otherwise. It uses Blue when
        // IsTeamMatch is false.
        slotDisplay = new PlayerSlotDisplay(MultiplayerRoom2.eki.slotUsedCount, null, new Vector2(0, (GameplayComponent.PlayMode2 == PlayModes.Taiko ? 40 : 150)), true, MultiplayerRoom2.IsTeamMatch ? MultiplayerRoom2.eki.slotTeam[(int)Room.LocalSlotIndex] : SlotTeams.Blue);
        // The panel is also kept in slotDisplay for the later calls that highlight slots.
        return slotDisplay;
    }

    /// <summary>
    /// frame.id is used directly as the PlayingSlots index. Every frame updates its slot's entry,
    /// but only frames from the local player's team change the team score.
    /// </summary>
    internal override void ApplyScoreFrame(osu_common.Bancho.Objects.bScoreFrame frame) {
        ScoreEntry entry = Room.PlayingSlots[(int)frame.id];
        entry.ApplyFrame(frame);
        if (entry.Team != Room.ModeWatcher.Team) {
            return;
        }

        UpdateTeamScore(entry);
    }

    /// <summary>
    /// Compares teamScore's counts before and after the rebuild to find which judgement the latest
    /// frame added. It then edits the replay to match, but only for frames from other players.
    /// </summary>
    private void UpdateTeamScore(ScoreEntry entry) {
        var previous300 = teamScore.Count300;
        var previous100 = teamScore.Count100;
        var previous50 = teamScore.Count50;
        var previousMiss = teamScore.CountMiss;
        teamScore.HpGraph = GameplayComponent.ActiveMods.HpGraph;
        // Player totals are cumulative, so the sum is rebuilt from zero each time. Adding them
        // onto the previous team totals would count earlier hits again.
        teamScore.ResetStats();
        foreach (var slot in teamSlots) {
            var player = Room.PlayingSlots[slot].Player;
            if (player != null) {
                teamScore.TotalScore += player.TotalScore;
                teamScore.Count50 += player.Count50;
                teamScore.Count100 += player.Count100;
                teamScore.Count300 += player.Count300;
                teamScore.CountMiss += player.CountMiss;
                teamScore.CountGeki += player.CountGeki;
                teamScore.CountKatu += player.CountKatu;
                // Hp and MaxCombo take the best teammate's value rather than the sum.
                teamScore.Hp = System.Math.Max(teamScore.Hp, player.Hp);
                teamScore.MaxCombo = System.Math.Max(teamScore.MaxCombo, player.MaxCombo);
            }
        }
        if (entry != Room.ModeWatcher) {
            // The kind of object just judged comes from the frame's tagByte.
            var type = (HitObjectType)entry.LastFrame.tagByte;
            // Only the first count that rose is acted on, checked in the order written. For
            // circles a rise in Count300 leads to no edit, while sliders also check Count300.
            if ((type & HitObjectType.Normal) > 0) {
                if (teamScore.Count50 > previous50) {
                    AdjustCircleHit(HitResult.Hit50);
                } else if (teamScore.Count100 > previous100) {
                    AdjustCircleHit(HitResult.Hit100);
                } else if (teamScore.CountMiss > previousMiss) {
                    AdjustCircleHit(HitResult.Miss);
                }
            } else if ((type & HitObjectType.Slider) > 0) {
                if (teamScore.Count50 > previous50) {
                    AdjustSliderHit(HitResult.Hit50);
                } else if (teamScore.Count100 > previous100) {
                    AdjustSliderHit(HitResult.Hit100);
                } else if (teamScore.Count300 > previous300) {
                    AdjustSliderHit(HitResult.Hit300);
                } else if (teamScore.CountMiss > previousMiss) {
                    AdjustSliderHit(HitResult.Miss);
                }
            }
        }
        // The HUD's target count follows the summed team score.
        Room.Health.Hud.SetTargetCount(teamScore.TotalScore);
    }

    /// <summary>
    /// Searches forward from the frame after ReplayFrameIndex, stopping three frames before the
    /// end. It looks for a lone press frame outside the local player's turns and edits the first
    /// one it can: a miss clears the press, and a 50 or 100 moves it earlier.
    /// </summary>
    private void AdjustCircleHit(HitResult result) {
        var frames = InputState.ReplayScore.ReplayFrames;
        for (int index = InputState.ReplayFrameIndex + 1; index < frames.Count - 2; index++) {
            var previous = frames[index - 1];
            var current = frames[index];
            var next = frames[index + 1];
            if (current.mouseLeft) {
                // Frames that are part of a longer hold, or that fall in the local player's turn,
                // are left alone.
                if (previous.mouseLeft || next.mouseLeft || IsPlayerTurnAt(current.time)) {
                    continue;
                } else {
                    if (result == HitResult.Miss) {
                        current.SetButtonStates(pButtonState.None);
                        return;
                    }
                    switch (result) {
                        case HitResult.Hit50:
                            {
                                // Moves the press earlier by 1.1 × BeatmapData.HitWindow100, e.g. 100
                                // becomes 110. It only moves if the gap to the previous frame is
                                // larger than that, so frames stay in time order. Otherwise the
                                // scan goes on.
                                var shift50 = (int)(BeatmapData.HitWindow100 * 1.1f);
                                if (current.time - previous.time > shift50) {
                                    current.time -= shift50;
                                    return;
                                }
                                break;
                            }
                        case HitResult.Hit100:
                            {
                                // With a HitWindow300 of 50 the shift is 55. As in the 50 case,
                                // the press only moves if the gap to the previous frame is larger
                                // than the shift.
                                var shift100 = (int)(BeatmapData.HitWindow300 * 1.1f);
                                if (current.time - previous.time > shift100) {
                                    current.time -= shift100;
                                    return;
                                }
                                break;
                            }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Edits the first slider press in the upcoming replay frames that falls outside the local
    /// player's turns. A miss releases the whole hold, while a 50 or 100 releases the button over
    /// part of the slider. A 300 leaves the frames unchanged.
    /// </summary>
    private void AdjustSliderHit(HitResult result) {
        List<osu_common.Bancho.Objects.bReplayFrame> frames = InputState.ReplayScore.ReplayFrames;
        int index = InputState.ReplayFrameIndex + 1;
        int count = frames.Count;
        // Nothing lies ahead of the current frame, so there is nothing to edit.
        if (index > count - 1) {
            return;
        }

        int heldIndex = System.Math.Max(lastHeldFrameIndex, index);

        // Extends lastHeldFrameIndex over consecutive pressed frames. The loop body is empty
        // because the condition does the stepping.
        for (; heldIndex < count - 2 && frames[heldIndex + 1].mouseLeft; heldIndex++) {
        }
        lastHeldFrameIndex = heldIndex;
        while (index < count - 2) {
            var filter = new FrameWindowFilter();
            osu_common.Bancho.Objects.bReplayFrame previous = frames[index - 1];
            filter.currentFrame = frames[index];
            filter.nextFrame = frames[index + 1];
            // A press start is a pressed frame followed by another pressed frame, with an
            // unpressed frame before it.
            if (filter.currentFrame.mouseLeft && filter.nextFrame.mouseLeft && !previous.mouseLeft && !IsPlayerTurnAt(filter.currentFrame.time)) {
                var startFilter = new StartTimeFilter();
                startFilter.startTime = frames[index].time;
                // The slider must start at exactly this frame's time. Presses that match no
                // slider, or match a non-slider object, are skipped.
                SliderObject slider = Room.Beatmap.HitObjects.Find(startFilter.MatchesStartTime) as SliderObject;
                if (slider == null) {
                    index++;
                    continue;
                }

                int ticksToDrop;
                switch (result) {
                    // Clears the press frame and every pressed frame after it, so the whole hold
                    // disappears.
                    case HitResult.Miss: {
                        filter.currentFrame.SetButtonStates(pButtonState.None);
                        if (index == count - 1) {
                            return;
                        }
                        filter.currentFrame = frames[++index];
                        while (filter.currentFrame.mouseLeft) {
                            filter.currentFrame.SetButtonStates(pButtonState.None);
                            if (index == count - 1) {
                                return;
                            }
                            filter.currentFrame = frames[++index];
                        }
                        return;
                    }

                    case HitResult.Hit50: {
                        // Rounds (TickTimes.Count + 1) / 2 up. With 4 ticks, 5 / 2 is 2 against
                        // 2.5, giving 3. With 3 ticks, 4 / 2 equals 2.0, giving 2.
                        ticksToDrop = (slider.TickTimes.Count + 1) / 2 == (slider.TickTimes.Count + 1) / 2f ? (slider.TickTimes.Count + 1) / 2 : (slider.TickTimes.Count + 1) / 2 + 1;
                        break;
                    }

                    case HitResult.Hit100: {
                        ticksToDrop = 1;
                        break;
                    }

                    case HitResult.Hit300: {
                        return;
                    }

                    default: {
                        index++;
                        continue;
                    }
                }
                // With a 50 on a 4-tick slider and a SliderHitCount of 1, 3 − 1 = 2 drops remain.
                // A result of zero or less moves on to the next frame.
                ticksToDrop -= slider.SliderHitCount;

                if (ticksToDrop <= 0) {
                    index++;
                    continue;
                }

                // Begins in the phase that releases the first part of the press.
                var releasingStart = true;
                // The first drop comes from releasing the start of the press until
                // min(TickTimes[0], BeatmapData.HitWindow50) after it. Each later drop
                // releases the frame pair that spans a tick.
                var startReleaseEnd = filter.currentFrame.time + System.Math.Min(slider.TickTimes[0], BeatmapData.HitWindow50);
                while (filter.currentFrame.time <= slider.EndTime && ticksToDrop > 0) {
                    if (releasingStart) {
                        if (filter.currentFrame.time < startReleaseEnd) {
                            filter.currentFrame.SetButtonStates(pButtonState.None);
                        } else {
                            releasingStart = false;
                            ticksToDrop--;
                        }
                    }

                    if (!releasingStart) {
                        // A tick lies on this frame pair if its time falls in [current.time,
                        // next.time). The predicate is created once and cached in frameFilter. It
                        // reads the filter's fields as they advance, so it always checks the
                        // current pair.
                        bool onTick = slider.TickTimes.FindIndex(filter.frameFilter ?? (filter.frameFilter = new System.Predicate<int>(filter.IsWithinFrame))) >= 0;
                        if (onTick) {

                            if (ticksToDrop > 0) {
                                ticksToDrop--;
                                filter.currentFrame.SetButtonStates(pButtonState.None);
                                filter.nextFrame.SetButtonStates(pButtonState.None);
                            } else {
                                return;
                            }
                        }
                    }
                    // Stops before the next pair would run past the end of the list.
                    if (index >= count - 2) {
                        break;
                    }
                    filter.currentFrame = frames[++index];
                    filter.nextFrame = frames[index + 1];
                }
                // Only one slider press is edited per call.
                return;
            }
            index++;
        }
    }

    /// <summary>
    /// Sets InputState.ReplayScore to a new score from ScoreFactory.CreateNamed for PlayMode2
    /// before base.Start. OnPause and the Adjust methods later move through and edit this score's
    /// frames. ActiveMods is disabled here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal override void Start() {
        InputState.ReplayScore = ScoreFactory.CreateNamed(GameplayComponent.PlayMode2, Module1.sa<string>(-163542319));
        Room.Health.__na8f1e7ca7d9f428bd9f5db28();
        GameplayComponent.ActiveMods.IsEnabled = false;
        base.Start();
    }

    /// <summary>
    /// Collects the team's slots, then walks the hit objects once in beatmap order. The walk gives
    /// each object an owner, builds the local turn windows and marks teammates' objects.
    /// </summary>
    internal override void OnStart() {
        var match = MultiplayerRoom2.eki;
        teamSlots = new List<int>();
        int teamSize = 0;
        for (int slot = 0; slot < 8; slot++) {
            // A slot joins the team when its status has the Playing flag and its team equals the
            // local player's team.
            if ((match.slotStatus[slot] & SlotStatus.Playing) > 0 && match.slotTeam[slot] == match.slotTeam[(int)Room.LocalSlotIndex]) {
                teamSlots.Add(slot);
                teamSize++;
            }
        }

        var beatmap = Room.Beatmap;
        int turnIndex = -1;
        turnWindows = new List<BreakPeriod>();
        BreakPeriod window = null;
        bool firstCombo = true;
        bool useLobbyColour;
        // The lobby colour is used whenever it differs from TransparentWhite. Skin hru is only set
        // when the slider style is not PeppySliders.
        if ((useLobbyColour = CurrentLobby.flh != Color.TransparentWhite) && SkinManager.CurrentSliderStyle != SliderStyle.PeppySliders) {
            SkinManager.Current.hru = CurrentLobby.flh;
        }
        for (int i = 0; i < beatmap.HitObjectCount; i++) {
            var hitObject = beatmap.HitObjects[i];
            // firstCombo stays true until the first non-shared object starts a turn, so that
            // object starts a turn even without NewCombo.
            bool newTurn = hitObject.NewCombo | firstCombo;
            bool shared = (hitObject.Type & HitObjectType.Spinner) > 0 || hitObject is HitItem;
            if (newTurn) {
                if (!shared) {
                    // Turns rotate through teamSlots by combo. With team slots [1, 4, 6],
                    // successive combos go to 1, 4, 6, 1 and so on. Shared objects do not advance
                    // the rotation.
                    turnIndex = (turnIndex + 1) % teamSize;
                    firstCombo = false;
                }
                if (shared || teamSlots[turnIndex] == (int)Room.LocalSlotIndex) {
                    // The window opens BeatmapData.HitWindow50 before the object, but
                    // never before the previous object ends. With a start of 5000, a previous end
                    // of 4900 and a lead of 200, the result is max(4800, 4901) = 4901.
                    int windowStart = i > 0 ? System.Math.Max(hitObject.StartTime - BeatmapData.HitWindow50, beatmap.HitObjects[i - 1].EndTime + 1) : hitObject.StartTime - BeatmapData.HitWindow50;
                    int windowEnd = hitObject.EndTime;
                    window = new BreakPeriod(windowStart, windowEnd);
                    turnWindows.Add(window);
                } else {
                    // Teammates' turns get no window, so their objects cannot stretch an earlier
                    // local window.
                    window = null;
                }
            }

            if (shared || teamSlots[turnIndex] == (int)Room.LocalSlotIndex) {
                hitObject.IsTeammateObject = false;
                if (window != null) {
                    // The window is kept open through every object of the turn, ending
                    // HitWindow50 after the last one.
                    window.SetEndTime(hitObject.EndTime + BeatmapData.HitWindow50);
                }
                if (useLobbyColour) {
                    hitObject.ApplyColour(CurrentLobby.flh, true);
                    hitObject.HasLobbyColour = true;
                }
            } else {
                // Objects in a teammate's turn are flagged IsTeammateObject, and their dcm is set
                // to false.
                hitObject.dcm = false;
                hitObject.IsTeammateObject = true;
            }
            // Shared objects get owner -2. Every other object gets the slot whose turn it falls
            // in.
            hitObject.OwnerSlot = shared ? -2 : teamSlots[turnIndex];
        }
        // Runs after all windows exist, because the flashes are placed relative to window start
        // times.
        ScheduleTurnFlashes();
    }

    /// <summary>
    /// Clears every hit-object sprite's transformations, then adds seven instant flashes before
    /// each turn window. With offsets 0 to 1200 in steps of 200 and a window starting at 5000, the
    /// sprites appear at 4000, 4200, ..., 5200 and vanish 100 ms after each.
    /// </summary>
    private void ScheduleTurnFlashes() {
        Room.AllHitObjects.ForEach(sprite => ((List<Transformation>)sprite.transformations).Clear());
        foreach (var turnWindow in turnWindows) {
            for (int offset = 0; offset < 1300; offset += 200) {
                var fade = new FadeAnimation();
                fade.fadeIn = new Transformation(TransformationType.Fade, 0, 1, turnWindow.StartTime - 1000 + offset, turnWindow.StartTime - 1000 + offset);
                fade.fadeOut = new Transformation(TransformationType.Fade, 1, 0, turnWindow.StartTime - 900 + offset, turnWindow.StartTime - 900 + offset);
                Room.AllHitObjects.ForEach(fade.ApplyFades);
            }
        }
    }

    /// <summary>
    /// Drops every queued transformation on the hit-object sprites, including the turn flashes, and
    /// fades each sprite out over 1000 ms.
    /// </summary>
    private void ResetHitObjectAnimations() {
        Room.AllHitObjects.ForEach(sprite => {
            ((List<Transformation>)sprite.transformations).Clear();
            sprite.FadeOutFromOne(1000);
        });
    }

    internal override void OnPause() {
        // Once ReplayMode is set and health is not draining, no switch happens until
        // HitWindow50 after autoplayStartTime. This keeps the switch from flipping
        // straight back.
        if (InputState.ReplayMode && !Room.IsHealthDraining && Clock<int>.Read(AudioEngine.CurrentTime) < autoplayStartTime + BeatmapData.HitWindow50) {
            return;
        }
        // -2 means a shared object and -1 means no current object.
        int slot = ActiveSlot;
        // The local player plays when the current object is theirs or when IsPlayerTurnAt says so.
        bool playerTurn = slot == (int)Room.LocalSlotIndex || IsPlayerTurnNow;
        // ReplayMode is kept equal to !playerTurn. The display refreshes when it
        // disagrees or when the active slot changes.
        if (shownSlot != slot || InputState.ReplayMode == playerTurn) {
            shownSlot = slot;
            UpdateStatusText();
            // The cursor turns gray during a teammate's turn and white during the player's own.
            InputState.CursorSprite.FadeColourTo(playerTurn ? Color.White : Color.Gray, 50);
            if (slot == -2) {
                slotDisplay.MarkWholeTeam();
            } else {
                slotDisplay.ezh(slot == -1 ? null : Room.PlayingSlots[slot]);
            }
            if (InputState.ReplayMode == playerTurn) {
                InputState.ReplayMode = !playerTurn;
                Room.epa();
                // Switching into replay moves ReplayFrameIndex to the teammate's upcoming object,
                // so the replay resumes at the right place instead of where it stopped.
                if (InputState.ReplayMode) {
                    var filter = new TargetTimeFilter();
                    autoplayStartTime = Clock<int>.Read(AudioEngine.CurrentTime);
                    // Targets the next unfinished object of the shown slot,
                    // HitWindow50 ahead of its start. If there is none, it targets
                    // now.
                    var nextObject = Room.Beatmap.cut.Find(hitObject => hitObject.StartTime >= Clock<int>.Read(AudioEngine.CurrentTime) - BeatmapData.HitWindow50 && hitObject.OwnerSlot == shownSlot && !hitObject.isHitFinished);
                    filter.targetTime = nextObject != null ? nextObject.StartTime - BeatmapData.HitWindow50 : Clock<int>.Read(AudioEngine.CurrentTime);
                    // Moves forward to the first frame at or after the target time, or to the last
                    // frame.
                    while (InputState.ReplayFrameIndex < InputState.ReplayScore.ReplayFrames.Count - 1 && InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].time < filter.targetTime) {
                        InputState.ReplayFrameIndex++;
                    }
                    // From a pressed frame, it steps back through earlier pressed frames so the
                    // replay starts at the beginning of the press. From a released frame, it steps
                    // back over released frames after the target.
                    if (InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].mouseLeft) {
                        while (InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].time > filter.targetTime && InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex - 1].mouseLeft) {
                            InputState.ReplayFrameIndex--;
                        }
                    } else {
                        while (InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].time > filter.targetTime && !InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].mouseLeft) {
                            InputState.ReplayFrameIndex--;
                        }
                    }
                    filter.targetTime = InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].time;
                    nextObject = Room.Beatmap.cut.Find(filter.MatchesTargetTime);
                    // If an object of another slot starts exactly at the chosen frame's time, the
                    // replay starts one frame later.
                    if (nextObject != null && nextObject.OwnerSlot != shownSlot) {
                        InputState.ReplayFrameIndex++;
                    }

                    var anchor = InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex];
                    // A button-free frame 1 ms before the anchor, at the anchor's position, is
                    // inserted at ReplayFrameIndex ahead of the anchor. The replay therefore
                    // starts with the button up.
                    var release = new osu_common.Bancho.Objects.bReplayFrame(anchor.time - 1, anchor.mouseX, anchor.mouseY, pButtonState.None);
                    InputState.ReplayScore.ReplayFrames.Insert(InputState.ReplayFrameIndex, release);
                    InputState.ReplayScore.ReplayFrames.Insert(InputState.ReplayFrameIndex, release);
                } else {
                    // Handing control back to the player resets the replay state.
                    InputState.ResetReplay();
                }
            }
        }

        // Every path runs base.OnPause except the early return during the hold-off.
        base.OnPause();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal override void RebuildSlots() {
        GameplayComponent.GameContext.SlotCount = MultiplayerRoom2.eki.slotUsedCount;
        for (int slot = 0; slot < 8; slot++) {
            if (MultiplayerRoom2.eki.slotStatus[slot] != SlotStatus.Playing) {
                Room.PlayingSlots.Add(null);
            } else {
                var player = new PlayerSlot2(slot, MultiplayerRoom2.eki.slots[slot], MultiplayerRoom2.eki.matchScoringType, GameplayComponent.PlayMode2, MultiplayerRoom2.eki.slotTeam[slot]);
                Room.PlayingSlots.Add(player);
                GameplayComponent.GameContext.AddItem(player);
            }
        }
        Room.ModeWatcher = Room.PlayingSlots[(int)Room.LocalSlotIndex];
        // The local slot's entry becomes the focused item. If it is null, an exception report is
        // sent with the local user id.
        if (Room.ModeWatcher != null) {
            GameplayComponent.GameContext.SetFocusedItem(Room.ModeWatcher);
        } else {
            BanchoClient.SendMessage(new System.Exception(Module1.rw<string>(959966326)), GameHost.LocalUser.UserId.ToString());
        }
        slotDisplay.ezh(null);
        GameplayComponent.GameContext.LayoutItems(false);
    }

    /// <summary>
    /// Tag co-op has its own ranking screen.
    /// </summary>
    internal override void ShowRankingMode() {
        GameHost.ChangeMode(GameMode.RankingTagCoop);
        NotificationManager.OnLayoutChanged(null, null);
    }

    internal override void UpdateStatusText() {
        // Names the player whose turn is shown. The text is empty for shared objects (-2) or no
        // current object (-1).
        Room.StatusText.Text = shownSlot < 0 ? "" : Room.PlayingSlots[shownSlot].PlayerName;
        Room.StatusText.ChangeColourFromMarker(Color.White, 300);
    }

    /// <summary>
    /// Carries the time, owner and matched window that IsPlayerTurnAt's list searches need.
    /// </summary>
    private sealed class TeamWindowFilter {
        public int windowTime;
        public TeamVersusPlayer owner;
        public BreakPeriod window;

        public TeamWindowFilter() {
        }

        internal bool OverlapsWindow(BreakPeriod period) {
            return period.StartTime <= windowTime && !(period.EndTime < windowTime);
        }

        internal bool IsUnclaimedInWindow(HitObject hitObject) {
            // Only objects owned by the local slot or shared (-2) can keep the local turn open.
            if (hitObject.OwnerSlot == owner.Room.LocalSlotIndex || hitObject.OwnerSlot == -2) {
                if (hitObject.EndTime <= window.EndTime + BeatmapData.HitWindow50) {
                    return !hitObject.isHitFinished;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the frame pair that AdjustSliderHit is examining, as the tick search reads it.
    /// </summary>
    private sealed class FrameWindowFilter {
        public osu_common.Bancho.Objects.bReplayFrame currentFrame;
        public osu_common.Bancho.Objects.bReplayFrame nextFrame;
        public System.Predicate<int> frameFilter;

        public FrameWindowFilter() {
        }

        internal bool IsWithinFrame(int time) {
            // Half-open range: a tick exactly at nextFrame.time belongs to the following pair.
            return currentFrame.time <= time && nextFrame.time > time;
        }
    }

    private sealed class StartTimeFilter {
        public int startTime;

        public StartTimeFilter() {
        }

        /// <summary>
        /// Exact equality: a press even 1 ms off a slider's start matches no slider.
        /// </summary>
        internal bool MatchesStartTime(HitObject hitObject) {
            return hitObject.StartTime == startTime;
        }
    }

    private sealed class FadeAnimation {
        public Transformation fadeIn;
        public Transformation fadeOut;

        public FadeAnimation() {
        }

        /// <summary>
        /// The same two Transformation instances are added to every sprite.
        /// </summary>
        internal void ApplyFades(AnimatedSprite2 sprite) {
            ((System.Collections.Generic.List<Transformation>)sprite.transformations).Add(fadeIn);
            ((System.Collections.Generic.List<Transformation>)sprite.transformations).Add(fadeOut);
        }
    }

    private sealed class TargetTimeFilter {
        public int targetTime;

        public TargetTimeFilter() {
        }

        /// <summary>
        /// Exact start-time match against the frame time chosen in OnPause.
        /// </summary>
        internal bool MatchesTargetTime(HitObject hitObject) {
            return hitObject.StartTime == targetTime;
        }
    }
}
