internal partial class SongSelectionComponent : Microsoft.Xna.Framework.DrawableGameComponent {
    /// <summary>
    /// Runs once per frame. It updates the overlays, turns mouse, keyboard-snap and momentum input
    /// into fadeProgress (the list scroll as a fraction from 0 to 1) and lays out every node of
    /// BeatmapCollection.Nodes. It then spawns beat particles and applies hover-select. Several
    /// early returns skip the layout, so state that must change every frame is set before them.
    /// </summary>
    public override void Update() {
        PerformanceMonitor.Checkpoint(14000);
        animationManager.Update();
        // The overlay is hidden while in a multiplayer room or while any dialog is open.
        overlay.IsVisible = !ChatComponent.InMultiplayerRoom && (object)GameHost.ActiveDialog == null;
        if (cancelSound != null && GameHost.IsActive2) {
            // Opacity is 80/255 (about 0.31) at zero beat intensity and 50/255 (about 0.20) at
            // full intensity. A fully opaque mainSound halves that again.
            cancelSound.Opacity = (float)((80d - AudioEngine.BeatIntensity * 30d) / 255d) * (mainSound == null ? 1f : 1f - mainSound.Opacity / 2f);
        }
        // Converts window pixels into the scaled layout space. For example, with WindowRatio 1.5 a
        // cursor X of 768 becomes 512; StatusBounds and previewBounds are tested in this space.
        Microsoft.Xna.Framework.Point mousePoint = new Microsoft.Xna.Framework.Point((int)(InputManager.MousePosition.X / GameHost.WindowRatio), (int)(InputManager.MousePosition.Y / GameHost.WindowRatio));
        // seekCount is set to 100 when a dialog closes and drops by 16 each frame (100, 84 … 4,
        // -12). IsInitialized is restored on the seventh frame, so input is held off briefly after
        // the dialog goes away.
        if (seekCount > 0 && !isLooping) {
            seekCount -= 16;
            if (seekCount < 0) {
                IsInitialized = true;
            }
        }
        // The blur threshold follows the highlight opacity, so an opacity of 1 gives a threshold
        // of about 0.85.
        if (highlightSprite.Opacity > 0f && GameHost.CurrentPreviewState == LoadingState.Idle) {
            BlurEffectManager.PixelSize = 0.004f;
            BlurEffectManager.Intensity = 0f;
            BlurEffectManager.EffectEnabled = true;
            BlurEffectManager.UseAlphaMask = false;
            BlurEffectManager.UseAdditiveBlend = true;
            BlurEffectManager.Threshold = highlightSprite.Opacity / 1.18f;
        }
        // Only the edge of the dialog state matters. Opening a dialog clears IsInitialized at
        // once, and closing it starts the seekCount countdown above.
        bool wasLooping = isLooping;
        isLooping = (object)GameHost.ActiveDialog != null;
        if (isLooping != wasLooping) {
            if (isLooping) {
                IsInitialized = false;
            } else {
                seekCount = 100;
            }
        }
        if (GameHost.IsActive2) {
            // channelCount holds the cursor Y from the previous frame. While the left button is
            // held and the jump is under 150 units, the delta is scaled by 1024/WindowHeight. For
            // example, a 10 px upward move in a 768 px window gives about 13.3, which is added to
            // the lastPosition momentum.
            if (InputState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && System.Math.Abs(channelCount - InputManager.CursorPosition.Y) < 150) {
                if (isShuffled) {
                    nextPosition = (channelCount - InputManager.CursorPosition.Y) * (1024f / GameHost.WindowHeight);
                    lastPosition += nextPosition;
                }
                channelCount = InputManager.CursorPosition.Y;
            } else {
                // Both branches store the current Y so that the next frame's delta is measured
                // from this frame.
                channelCount = InputManager.CursorPosition.Y;
            }
            // Lifetime is reused to cache the last mod flags, so the mods text is rebuilt only
            // when the active flags change.
            if (overlayRender.Lifetime != (int)ModFlags.ActiveMods) {
                overlayRender.Text = ModFlags.ToModsString(ModFlags.ActiveMods, false);
                overlayRender.Lifetime = (int)ModFlags.ActiveMods;
            }
        }
        if (hasNoBeatmaps) {
            return;
        }
        if (isExpanded && !StatusBounds.Contains(mousePoint)) {
            ArrangeRowsInstant();
        }
        // These helpers run before layout every frame, so search, display state, preview and
        // shuffle stepping are settled before rows are placed.
        UpdateSearch();
        UpdateDisplayState();
        TryStartPreview();
        AdvanceSelection();
        // introFinished is a one-shot flag; it is consumed here and cleared after the page is
        // rebuilt.
        if (introFinished) {
            if (!isCached) {
                OnToggleExpand(null, null);
            }
            RebuildPage();
            introFinished = false;
        }
        // Losing the connection while isCached is set toggles the expansion back and skips the
        // rest of this frame.
        if (!BanchoClient.IsConnected && isCached) {
            OnToggleExpand(null, null);
            return;
        }
        // hasDetached is also one-shot. Time labels are refreshed only for a selected entry with a
        // nonzero BeatmapId.
        if (hasDetached) {
            if (BeatmapLibrary.SelectedBeatmapEntry != null) {
                if (BeatmapLibrary.SelectedBeatmapEntry.BeatmapId != 0) {
                    RefreshTimeLabels();
                }
                RebuildPage();
            }
            hasDetached = false;
        }
        // Each row is 48 units tall. pendingFrames is last frame's visible row count, set near the
        // end of Update, so 20 visible rows give a listHeight of 960. The total node count is used
        // only when no count is stored yet.
        int listHeight = 48 * (pendingFrames > 0 ? pendingFrames : BeatmapCollection.TotalCount);
        if (listHeight == 0) {
            return;
        }
        bool hovering = previewBounds.Contains(mousePoint);
        // The post-decrement means this branch runs only on the frame where selectionMode was
        // exactly 1. fadeProgress then snaps to the selected row's fraction, or, failing that, is
        // rescaled from the old row count to the total. For example, 0.5 with 20 of 40 rows
        // becomes 0.25.
        if (selectionMode-- == 1) {
            if (progressRatio > 0f) {
                fadeProgress = progressRatio;
            } else {
                fadeProgress = fadeProgress * pendingFrames / BeatmapCollection.TotalCount;
            }
        } else {
            bool handled = false;
            if (hovering || !ConfigManager.KeyboardSnap) {
                if (IsInitialized) {
                    if (!ChatComponent.IsLoaded || !ChatComponent.InMultiplayerRoom) {
                        // Free scrolling applies only when nothing else owns the list. handled
                        // records that mouse input took control this frame, which blocks the snap
                        // below.
                        if (!isExpanded && !focusSound.IsFinished && !isLayoutDone && beatIndex == 0 && !SpriteManager3.ClickHandled) {
                            handled = true;
                            if (InputState.RightButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed) {
                                // The right button jumps straight to a position. Cursor Y is
                                // mapped into a band starting at 70·ratio with height WindowHeight
                                // − 150·ratio. With ratio 1 and a height of 600 the band is 450,
                                // so Y 295 gives (295−70)/450 = 0.5, and momentum is dropped.
                                fadeProgress = Microsoft.Xna.Framework.MathHelper.Clamp(InputManager.CursorPosition.Y - 70f * GameHost.WindowRatio, 0f, GameHost.WindowHeight - 150f * GameHost.WindowRatio) / (GameHost.WindowHeight - 150f * GameHost.WindowRatio);
                                lastPosition = 0d;
                            } else if (GameHost.IsActive2) {
                                if (InputState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed) {
                                    isShuffled = true;
                                    // On the frame the left button goes down, leftover momentum is
                                    // cut to 10% so a grab stops the fling.
                                    if (InputState.LastLeftButton != InputState.LeftButton) {
                                        lastPosition *= 0.10000000149011612;
                                    }
                                    // 6400 is 80 squared, so isFiltered is set once the drag has
                                    // moved more than 80 units from its start.
                                    if (!isFiltered && Microsoft.Xna.Framework.Vector2.DistanceSquared(InputManager.DragStartPosition, InputManager.DragCurrentPosition) > 6400f) {
                                        isFiltered = true;
                                    }
                                    // While dragging, the list follows this frame's scaled delta
                                    // as a fraction of listHeight, and stored momentum decays by
                                    // 0.6 each frame.
                                    fadeProgress = Microsoft.Xna.Framework.MathHelper.Clamp((float)nextPosition / listHeight + fadeProgress, 0f, 1f);
                                    lastPosition *= 0.6000000238418579;
                                } else {
                                    isShuffled = false;
                                    // After release, momentum decays by 0.9 per frame. Once it
                                    // falls below 1, holding the cursor above 100·ratio or below
                                    // 380·ratio adds ±2, which keeps the list creeping toward that
                                    // edge. With listHeight 960, a momentum of 10 moves
                                    // fadeProgress by about 0.0104.
                                    if (System.Math.Abs(lastPosition) < 1d && InputManager.IsInWindow && !InputState.MouseHandled) {
                                        if (InputManager.CursorPosition.Y < 100f * GameHost.WindowRatio) {
                                            lastPosition -= 2d;
                                        } else if (InputManager.CursorPosition.Y > 380f * GameHost.WindowRatio) {
                                            lastPosition += 2d;
                                        }
                                    }
                                    fadeProgress = Microsoft.Xna.Framework.MathHelper.Clamp((float)lastPosition / listHeight + fadeProgress, 0f, 1f);
                                    lastPosition *= 0.8999999761581421;
                                }
                            }
                        }
                    }
                }
            }
            // When keyboard snap is on or beatIndex is positive and the mouse did not take over,
            // the scroll locks to last frame's row fractions: gain for the bar row, otherwise the
            // selected row.
            if (!handled && (ConfigManager.KeyboardSnap || beatIndex > 0)) {
                lastPosition = 0d;
                if (beatIndex > 0) {
                    fadeProgress = gain;
                } else {
                    fadeProgress = progressRatio;
                }
            }
        }
        bool hoverFound = false;
        int visibleCount = 0;
        int lastRank = -1;
        int rankOffset = 0;
        int spacing = 0;
        bool collapsed = false;
        int selectedRow = 0;
        // delayFrames is the easing duration passed to InterpolateVector below. While hovering or
        // beatIndex is positive it shrinks by 2% per frame down toward 200 (300 becomes 294).
        // Otherwise it is divided by 0.999 while below 500. Both results are truncated to int.
        if (hovering || beatIndex > 0) {
            if (delayFrames > 200) {
                delayFrames = (int)(delayFrames * 0.98);
            }
        } else if (delayFrames < 500) {
            delayFrames = (int)(delayFrames / 0.999);
        }
        // holdIndex is rebuilt by the loop as the visible index of the hovered row, and stays -1
        // when none is hovered.
        holdIndex = -1;
        // While isAnimating is set, rows keep their current positions and none of the layout,
        // ratios or hover-select below runs.
        if (isAnimating) {
            return;
        }
        bool expanded = false;
        int count;
        {
            count = BeatmapCollection.Nodes.Count;
            int i = 0;
            for (; i < count; i++) {
                ScoreNode node = BeatmapCollection.Nodes[i];
                // Nodes without sprites are skipped entirely and take no row. A Position 0 node
                // sets collapsed for the Position 1 nodes after it.
                if (node.Sprites.Count != 0) {
                    if (node.Position == 0) {
                        collapsed = node.IsShown;
                    }
                    // After the hovered row, every later row is pushed down by twice the current
                    // spacing, plus 50 added further on.
                    int offsetY = hoverFound ? spacing * 2 : 0;
                    int offsetX = 0;
                    // Animating nodes do not advance visibleCount, so they are placed on the same
                    // row index as the node before them.
                    if (!node.IsAnimating) {
                        visibleCount++;
                    }
                    if (i == barIndex) {
                        tickCount = visibleCount;
                    }
                    if (expanded) {
                        offsetY = spacing + 20;
                    }
                    Microsoft.Xna.Framework.Vector2 target;
                    if (node.Beatmap == null) {
                        if ((object)node == (object)focusedRow && (fallbackPlayer == null || fallbackPlayer.IsAnimating)) {
                            selectedRow = visibleCount;
                        }
                    } else if (!collapsed && node.Position == 1) {
                        // Rows whose Rank equals currentGroup move 100 left and spread out.
                        // spacing grows by 15 on a new rank and by 7 on a repeat, capped at 60, so
                        // three rows of one rank get 15, 22 and 29.
                        bool on = node.Rank == currentGroup;
                        if (on) {
                            offsetX -= 100;
                            spacing = System.Math.Min(spacing + (node.Rank != lastRank ? 15 : 7), 60);
                            offsetY = spacing;
                            expanded = true;
                        }
                        bool newGroup = !(node.Rank == lastRank);
                        lastRank = node.Rank;
                        if ((object)node.Beatmap == (object)BeatmapLibrary.SelectedBeatmapEntry && !node.IsAnimating) {
                            selectedRow = visibleCount;
                        }
                        // Consecutive rows of the same rank step 3 further right each. A new rank
                        // resets the step and clears IsAnimating on that row.
                        if (newGroup) {
                            rankOffset = 0;
                            node.IsAnimating = false;
                        } else {
                            rankOffset += 3;
                        }
                    }
                    // While dragging without the right button, a row's hovered state is cleared
                    // and its animations are turned off, so rows passing under the cursor do not
                    // react.
                    if (InputManager.IsDragging && InputState.RightButton != Microsoft.Xna.Framework.Input.ButtonState.Pressed && node.TitleSprite.IsFinished) {
                        node.TitleSprite.IsFinished = false;
                        node.TitleSprite.hasAnimations = false;
                    } else {
                        node.TitleSprite.hasAnimations = true;
                    }
                    if (hoverFound) {
                        offsetY += 50;
                    }
                    // This is the hovered row. startTime accumulates hover dwell time only while
                    // the same row stays hovered and the left button is up; hover-select checks it
                    // against 1000 ms.
                    if (!node.IsAnimating && node.TitleSprite.IsFinished && !isLayoutDone) {
                        holdIndex = visibleCount;
                        if (selectedIndex == i && IsInitialized && !focusSound.IsFinished && InputState.LeftButton != Microsoft.Xna.Framework.Input.ButtonState.Pressed) {
                            startTime += GameHost.ElapsedTime;
                        } else {
                            startTime = 0d;
                        }
                        // The post-increment debounces hover changes, so selectedIndex moves only
                        // after the counter passes 5. Because the counter is reset while the
                        // hovered row is already selected, a brief pass over a row does not
                        // retarget it or play a click.
                        if (selectedIndex != i) {
                            if (sampleRate++ > 5) {
                                selectedIndex = i;
                                sampleRate = 0;
                                if (Microsoft.Xna.Framework.Game.IsActive) {
                                    AudioEngine.PlaySample(AudioEngine.SampleClick);
                                }
                            }
                        } else {
                            sampleRate = 0;
                        }
                        // The hovered row pops out 25 down and 100 left, and hoverFound pushes all
                        // following rows down.
                        hoverFound = true;
                        offsetY += 25;
                        offsetX -= 100;
                    } else if (selectedIndex == i && !node.TitleSprite.IsFinished) {
                        startTime = 0d;
                    }
                    // Each sprite's scale follows the title's, with Lifetime acting as a
                    // percentage on top. A title scale of 1.0 with Lifetime 10 gives 1.1.
                    if (node.TitleSprite.scaleValue != node.SubtitleText.scaleValue) {
                        float scale = node.TitleSprite.scaleValue;
                        for (int sr = 0; sr < node.Sprites.Count; sr++) {
                            AnimatedSprite2 sprite = node.Sprites[sr];
                            sprite.scaleValue = scale * (100 + sprite.Lifetime) / 100f;
                        }
                    }
                    // X starts 340 in from the scaled right edge and indents 50 per Position. It
                    // adds |Y/480 − 0.5|·100, so a row at Y 240 gets 0 and rows at Y 0 or 480 get
                    // 50, forming an arc. Y is 200 + offsets + row·48 minus the scrolled part:
                    // fadeProgress 0.5 with listHeight 960 lifts rows by 480.
                    target = new Microsoft.Xna.Framework.Vector2(GameHost.WindowWidth / GameHost.WindowRatio - 340f + offsetX + rankOffset + node.Position * 50 + Microsoft.Xna.Framework.MathHelper.Clamp(System.Math.Abs(node.TitleSprite.Position.Y / 480f - 0.5f) * 100f, 0f, 200f), 200 + offsetY + visibleCount * 48 - listHeight * fadeProgress);
                    // needsRefresh places sprites at their targets without easing. It is cleared
                    // at the end of Update, so it lasts one frame.
                    if (needsRefresh) {
                        foreach (AnimatedSprite2 @add in node.Sprites) {
                            @add.Position = target;
                        }
                    } else {
                        Microsoft.Xna.Framework.Vector2 current = SpriteManager3.InterpolateVector(node.TitleSprite.Position, target, (float)GameHost.ElapsedTime / 2f, 0d, delayFrames, FadeDirection.In);
                        int moveCount;
                        bool clipped;
                        {
                            // Only the first sprite is moved when neither the title nor the
                            // subtitle has its finished flag set; otherwise every sprite follows.
                            moveCount = !node.TitleSprite.isFinishedFlag && !node.SubtitleText.isFinishedFlag ? 1 : node.Sprites.Count;
                            int hwh = 0;
                            for (; hwh < moveCount; hwh++) {
                                node.Sprites[hwh].Position = current;
                            }
                        }
                        // Rows eased outside −20 to 640, hidden or animating are clipped. The flag
                        // is written to all sprites only when the title's value changes.
                        clipped = current.Y > 640f || current.Y < -20f || node.IsHidden || node.IsAnimating;
                        if (node.TitleSprite.isClipped != clipped) {
                            for (int hwi = 0; hwi < node.Sprites.Count; hwi++) {
                                node.Sprites[hwi].isClipped = clipped;
                            }
                        }
                    }
                    // fallbackPlayer remembers the row holding the selected beatmap, for the
                    // particles below and for focusedRow handling next frame.
                    if ((object)node.Beatmap == (object)BeatmapLibrary.SelectedBeatmapEntry && node.Beatmap != null) {
                        fallbackPlayer = node;
                    }
                }
            }
        }
        if (fallbackPlayer != null && !isLayoutDone && fallbackPlayer.Beatmap != null && (object)AudioEngine.CurrentTrack != (object)AudioEngine.DefaultTrack) {
            if (BeatmapCollection.ActiveGroupMode != osu.GameplayElements.Beatmaps.TreeGroupMode.Search || !fallbackPlayer.IsAnimating) {
                // Particles fire only for beats longer than 150 ms, while current time + 300 lies
                // within min(100, BeatLength/10) of a beat. With BeatLength 500 that window is 50
                // ms, and five particles are added on each frame inside it.
                if (AudioEngine.SyncedToBeat && AudioEngine.BeatLength > 150d && System.Math.Abs(Clock<int>.Read(AudioEngine.CurrentTime) + 300 - AudioEngine.BeatOffset) % AudioEngine.BeatLength < System.Math.Min(100d, AudioEngine.BeatLength / 10d)) {
                    for (int hwj = 0; hwj < 5; hwj++) {
                        // Over 1000 ms each particle scales from 1 to 2, fades out and turns
                        // between random angles in −2 to 2. It travels right by 140 to 899 units
                        // from x −100, at the selected row's Y plus an offset from −20 to 19.
                        AnimatedSprite2 particle = new AnimatedSprite2(topIcon, FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.111f, false, Microsoft.Xna.Framework.Graphics.Color.White);
                        particle.isCulled = true;
                        particle.scaleValue = 0.8f;
                        Transformation transform = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1f, 2f, GameHost.Time, GameHost.Time + 1000);
                        transform.Easing = FadeDirection.In;
                        ((System.Collections.Generic.List<Transformation>)particle.transformations).Add(transform);
                        transform = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time, GameHost.Time + 1000);
                        transform.Easing = FadeDirection.In;
                        ((System.Collections.Generic.List<Transformation>)particle.transformations).Add(transform);
                        transform = new Transformation(osu.Graphics.Sprites.TransformationType.Rotation, (float)(GameHost.Random.NextDouble() * 4d - 2d), (float)(GameHost.Random.NextDouble() * 4d - 2d), GameHost.Time, GameHost.Time + 1000);
                        transform.Easing = FadeDirection.In;
                        ((System.Collections.Generic.List<Transformation>)particle.transformations).Add(transform);
                        Microsoft.Xna.Framework.Vector2 start = new Microsoft.Xna.Framework.Vector2(-100f, fallbackPlayer.TitleSprite.Position.Y + GameHost.Random.Next(-20, 20));
                        Microsoft.Xna.Framework.Vector2 end = start + new Microsoft.Xna.Framework.Vector2((float)GameHost.Random.Next(140, 900), 0f);
                        transform = new Transformation(start, end, GameHost.Time, GameHost.Time + 1000);
                        transform.Easing = FadeDirection.In;
                        ((System.Collections.Generic.List<Transformation>)particle.transformations).Add(transform);
                        audioSample.AddSprite(particle);
                    }
                }
            }
        }
        // These fractions feed next frame's snapping. Selected row 5 of 20 visible gives 0.25, and
        // with no visible rows only progressRatio is reset.
        if (visibleCount > 0) {
            progressRatio = (float)selectedRow / (float)visibleCount;
            gain = (float)tickCount / (float)visibleCount;
        } else {
            progressRatio = 0f;
        }
        // Hover-select needs over 1000 ms of dwell on a Position 1 row other than hoverIndex while
        // inside previewBounds. The non-short-circuit & always evaluates hovering. isDirty is
        // cleared whenever the condition fails.
        if ((startTime > 1000d && selectedIndex != hoverIndex && selectedIndex < BeatmapCollection.Nodes.Count && BeatmapCollection.Nodes[selectedIndex].Position == 1 && Microsoft.Xna.Framework.Game.IsActive) & hovering) {
            if (!isDirty && beatIndex == 0 && ConfigManager.HoverSelect) {
                ApplySelection(false, false);
            }
        } else {
            isDirty = false;
        }
        // The visible count is kept for next frame's listHeight.
        pendingFrames = visibleCount;
        autoPlayOnSelect = selectedIndex == hoverIndex;
        // The footer tracks the scroll, moving from Y 72 at the top of the list to 382 at the
        // bottom.
        footerSound.MoveToWithEasing(new Microsoft.Xna.Framework.Vector2(footerSound.Position.X, 72f + 310f * fadeProgress), 30, FadeDirection.In);
        needsRefresh = false;
        base.Update();
    }
    /// <summary>
    /// Steps selectedIndex one eligible node at a time while isLayoutDone is set. A step happens
    /// whenever retryCount passes minScrollDelta, and minScrollDelta grows 1.4× per step, so the
    /// steps slow down until the run ends.
    /// </summary>
    private void AdvanceSelection() {
        if (isLayoutDone && GameHost.IsActive2) {
            if (retryCount++ > minScrollDelta) {
                ScoreNode node = null;
                int start = selectedIndex;
                int count = BeatmapCollection.Nodes.Count;
                while (true) {
                    // Wraps around the node list. Reaching the starting index again means no node
                    // qualified.
                    selectedIndex = (selectedIndex + 1) % count;
                    node = BeatmapCollection.Nodes[selectedIndex];
                    if (selectedIndex == start) {
                        break;
                    }
                    // A candidate must be selected, not animating, at a nonzero Position and
                    // available. The search, rank and temporary-beatmap filters can then reject
                    // it.
                    if (node.IsSelected) {
                        if (!node.IsAnimating) {
                            if (node.Position != 0) {
                                if (node.Position != 0) {
                                    if (!node.Beatmap.IsAvailable) {
                                        continue;
                                    }
                                }
                                if (isSearchActive) {
                                    if (node.IsHidden) {
                                        continue;
                                    }
                                }
                                if (isPreviewMuted) {
                                    if ((int)node.Beatmap.Ranking < 4) {
                                        continue;
                                    }
                                }
                                if (excludeLowRanks) {
                                    if ((int)node.Beatmap.Ranking >= 4) {
                                        continue;
                                    }
                                }
                                if (!isPreviewPaused || node.Beatmap.IsTemporary) {
                                    break;
                                }
                            }
                        }
                    }
                }
                // With no eligible node the shuffle ends immediately without moving.
                if (start == selectedIndex) {
                    EndShuffle(true);
                    return;
                }
                // The click is quieter while steps are fast. A minScrollDelta of 0.0001 gives
                // about 40% of EffectVolume, and 30 or more gives the full effect volume.
                AudioEngine.PlaySample(AudioEngine.SampleClick, (int)(System.Math.Min(50f, minScrollDelta + 20f) / 50f * AudioEngine.EffectVolume));
                retryCount = 0;
                minScrollDelta *= 1.4f;
                delayFrames = 200;
                // The run stops once minScrollDelta passes a random limit of 20 to 49. From the
                // reset value of 0.0001 that takes about 37 steps.
                if (minScrollDelta > GameHost.Random.Next(20, 50)) {
                    EndShuffle(true);
                    minScrollDelta = 0.0001f;
                }
                SelectBeatmapIndex(selectedIndex);
                // If the selection left isLayoutDone cleared and previousStatus is 0, the first
                // non-animating Position 1 node is selected and applied instead.
                if (!isLayoutDone && previousStatus == 0) {
                    selectedIndex = BeatmapCollection.Nodes.FindIndex(new System.Predicate<ScoreNode>((ScoreNode a) => {
                        return a.Position == 1 && !a.IsAnimating;
                    } ));
                    ApplySelection(false, false);
                }
            }
        }
    }
    private void ForceRefresh() {
        ResetPlayState(true);
    }
}
