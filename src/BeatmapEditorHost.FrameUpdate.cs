internal partial class BeatmapEditorHost : Microsoft.Xna.Framework.DrawableGameComponent {
	/// <summary>
	/// Snaps each break into the gap around it. The start goes 200 ms after the end of the hit
	/// object before the break, and the end goes PreEmptTime before the next object's start.
	/// IsLocked marks a start, and IsDisplayed an end, that is kept in place within set limits.
	/// With removeInvalid set, breaks outside the objects or overlapping the previous break are
	/// dropped, and gaps over 5000 ms get a new break.
	/// </summary>
	internal void SnapCues(bool removeInvalid, bool markChanged) {
		// With no hit objects there is nothing to snap to, so every break is cleared.
		if (Beatmap.HitObjects.Count == 0 && Notes.BreakPeriods.Count > 0) {
			Notes.ClearBreakPeriods();

			return;
		}

		// Removals are gathered here and applied after the loop, so BreakPeriods is not changed
		// while it is being enumerated.
		System.Collections.Generic.List<BreakPeriod> toRemove = new System.Collections.Generic.List<BreakPeriod>();

		// End time of the last break kept by the loop, used to detect overlaps; it starts at 0.
		int previousEnd = 0;

		foreach (BreakPeriod breakPeriod in Notes.BreakPeriods) {
			// Index of the first hit object after the break: the object before it bounds the
			// start, and this one bounds the end.
			var startTime = Beatmap.IndexOfObjectAfter(breakPeriod);
			int previousIndex = startTime - 1;

			int newStartTime = breakPeriod.StartTime;

			int newEndTime = breakPeriod.EndTime;

			// Example: a previous object ending at 10000 gives newStartTime 10200. With no
			// previous object the break keeps its own start.
			if (previousIndex >= 0) {
				newStartTime = Beatmap.HitObjects[previousIndex].EndTime + 200;
			}

			// If no object follows the break, its end is kept.
			if (startTime < Beatmap.HitObjectCount) {
				newEndTime = Beatmap.HitObjects[startTime].StartTime - BeatmapData.PreEmptTime;
			}

			if (removeInvalid) {
				// Matches a break that ends before the first object or starts after the last
				// object ends.
				if (breakPeriod.EndTime < Beatmap.HitObjects [0].StartTime || breakPeriod.StartTime > Beatmap.HitObjects [Beatmap.HitObjectCount - 1].EndTime) {
					toRemove.Add(breakPeriod);
				}
			}

			if (removeInvalid) {
				// Matches a break that starts before the previous break's end, or a gap too small
				// once snapped. The continue leaves previousEnd at the earlier break.
				if (breakPeriod.StartTime < previousEnd || newEndTime < newStartTime) {
					toRemove.Add(breakPeriod);

					continue;
				}
			}

			// Flags each edge that differs from its snapped value, so the steps below keep it.
			if (markChanged) {
				if (breakPeriod.StartTime != newStartTime) {
					breakPeriod.IsLocked = true;
				}

				if (breakPeriod.EndTime != System.Math.Max(newStartTime, newEndTime)) {
					breakPeriod.IsDisplayed = true;
				}
			}

			// An unflagged start takes the snapped value. A flagged start earlier than the snap is
			// moved to it and unflagged. One more than 4800 ms after the snap is pulled to
			// newStartTime + 4800; e.g. snap 10000 and start 16000 give 14800.
			if (!breakPeriod.IsLocked) {
				breakPeriod.StartTime = newStartTime;
			} else if (breakPeriod.StartTime < newStartTime) {
				breakPeriod.StartTime = newStartTime;

				breakPeriod.IsLocked = false;
			} else if (breakPeriod.StartTime - 5000 + 200 > newStartTime) {
				breakPeriod.StartTime = newStartTime + 5000 - 200;
			}

			// An unflagged end takes the snapped end, never below the start. A flagged end later
			// than the snap is moved back to it and unflagged.
			if (!breakPeriod.IsDisplayed) {
				breakPeriod.EndTime = System.Math.Max(breakPeriod.StartTime, newEndTime);
			} else if (breakPeriod.EndTime > newEndTime) {
				breakPeriod.EndTime = System.Math.Max(breakPeriod.StartTime, newEndTime);

				breakPeriod.IsDisplayed = false;
			} else if (breakPeriod.EndTime + 5000 - BeatmapData.PreEmptTime < newEndTime) {
				// A pinned end may sit at most 5000 minus PreEmptTime before its
				// snapped end; past that it is pulled forward.
				breakPeriod.EndTime = System.Math.Max(breakPeriod.StartTime, newEndTime) - 5000 + BeatmapData.PreEmptTime;
			}

			// For breaks under 50 ms: with only IsDisplayed set, the end becomes start + 50. With
			// only IsLocked set, the start becomes end - 50.
			if (breakPeriod.EndTime - breakPeriod.StartTime < 50) {
				if (!breakPeriod.IsLocked && breakPeriod.IsDisplayed) {
					breakPeriod.EndTime = breakPeriod.StartTime + 50;
				} else if (breakPeriod.IsLocked && !breakPeriod.IsDisplayed) {
					breakPeriod.StartTime = breakPeriod.EndTime - 50;
				}
			}

			// A break still under 50 ms falls back to its snapped times and loses both flags.
			if (breakPeriod.EndTime - breakPeriod.StartTime < 50) {
				breakPeriod.StartTime = newStartTime;
				breakPeriod.EndTime = newEndTime;
				breakPeriod.IsLocked = false;
				breakPeriod.IsDisplayed = false;
			}

			previousEnd = breakPeriod.EndTime;
		}

		if (removeInvalid) {
			foreach (BreakPeriod invalidBreak in toRemove) {
				Notes.RemoveElement(invalidBreak);
			}

			// Checks each pair of neighbouring hit objects. A gap over 5000 ms that no break
			// covers, judged by GapPair.IsWithinRange, gets a break at its midpoint; e.g. 20000
			// and 30000 give 25000.
			for (int i = 1; i < Beatmap.HitObjectCount; i++) {
				GapPair gap = new GapPair();

				gap.MinimumTime = Beatmap.HitObjects[i - 1].EndTime;
				gap.MaximumTime = Beatmap.HitObjects[i].StartTime;

				if (gap.MaximumTime - gap.MinimumTime > 5000 && Notes.BreakPeriods.Find(gap.IsWithinRange) == null) {
					Selection.ApplyTimingGap(gap.MinimumTime + (gap.MaximumTime - gap.MinimumTime) / 2, false);
				}
			}
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public override void Update() {
		if (Notes == null) {
			return;
		}

		base.Update();

		Notes.Update();

		Selection.fys();

		cursorTicker.LoadContent();

		ResetWindow();

		IsCursorInPlayfield = GameHost.IsInField(GameHost.ScreenToField(InputManager.CursorPosition));

		IsOverTimeline = TimelineArea.Contains(new Microsoft.Xna.Framework.Point(InputManager.MousePosition.X, InputManager.MousePosition.Y));

		// Releasing the mouse ends any seek drag.
		if (!IsMouseDown) {
			SeekState = ScrollFollowTarget.None;
		}

		// GameHost.Time % 125 < 16 limits these seeks to the first 16 ms of each 125 ms period.
		// Dragging past cursor.BlendMode's left or right edge jumps 10 s back or forward.
		if (SeekState == ScrollFollowTarget.Seekbar && GameHost.Time % 125 < 16) {
			if (InputManager.MousePosition.X < cursor.BlendMode.Left) {
				AudioEngine.SeekTo(Clock<int>.Read(AudioEngine.CurrentTime) - 10000);
			}

			if (InputManager.MousePosition.X > cursor.BlendMode.Right) {
				AudioEngine.SeekTo(Clock<int>.Read(AudioEngine.CurrentTime) + 10000);
			}
		}

		if (SeekState == ScrollFollowTarget.SeekbarFollow) {
			if (GameHost.Time % 125 < 16 || AudioEngine.PlaybackStatus == TransportState.Stopped) {
				// Pointer X maps linearly across bounds, so a quarter of the width seeks to a
				// quarter of AudioLength. While stopped, this seeks on every frame.
				AudioEngine.SeekTo((int) (AudioEngine.AudioLength * ((float) (InputManager.MousePosition.X - bounds.Left) / (float) bounds.Width)));
			}
		}

		if (GameHost.IsActive2) {
			// isSaveRequested holds the last playing state seen, so the fades run only when
			// playback starts or stops. On start, any scale transformation is replaced by a 160 ms
			// scale from 1.6 to 1.
			bool isPlaying = !AudioEngine.IsPaused;

			if (isPlaying != isSaveRequested) {
				isSaveRequested = isPlaying;

				if (isPlaying) {
					activeMenuItem.FadeIn(100);

					((System.Collections.Generic.List<Transformation>)activeMenuItem.transformations).RemoveAll(PredicateCache.Instance.IsScaleTransformation);

					((System.Collections.Generic.List<Transformation>)activeMenuItem.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.6f, 1f, GameHost.Time, GameHost.Time + 160, FadeDirection.In));
				} else {
					activeMenuItem.FadeOut(100);
				}
			}

			// With no transformations running, hev drives the item: hev 0 gives scale 1.2 and
			// opacity 1, and hev 1 gives scale 1 and opacity 0.8.
			if (isPlaying && ((System.Collections.Generic.List<Transformation>)activeMenuItem.transformations).Count == 0) {
				activeMenuItem.scaleValue = (float) (1d - AudioEngine.hev) * 0.2f + 1f;
				activeMenuItem.Opacity = 1f - (float) AudioEngine.hev * 0.2f;
			}
		}

		// Inside bounds, the items fade in only when primaryFader has nothing running. Outside
		// both bounds and WindowBounds they fade out once fully opaque. isBusy is set only when
		// neither case applies and isFinishedFlag is set.
		if (bounds.Contains(InputManager.MousePosition)) {
			if (((System.Collections.Generic.List<Transformation>)primaryFader.transformations).Count == 0) {
				primaryFader.FadeIn(200);

				helpMenuItem.FadeIn(200);

				deleteMenuItem.FadeIn(200);

				exportMenuItem.FadeIn(200);

				exitMenuItem.FadeIn(200);
			}

			isBusy = false;
		} else if (!WindowBounds.Contains(InputManager.MousePosition) && primaryFader.Opacity == 1f) {
			primaryFader.FadeOut(200);

			helpMenuItem.FadeOut(200);

			deleteMenuItem.FadeOut(200);

			exportMenuItem.FadeOut(200);

			exitMenuItem.FadeOut(200);

			isBusy = false;
		} else if (primaryFader.isFinishedFlag) {
			Selection.fys();

			isBusy = true;
		} else {
			isBusy = false;
		}

		if (GameHost.IsActive2) {
			// Shown as signed minutes:seconds:milliseconds: 75250 gives +01:15:250, and -1500
			// gives -00:01:500.
			if (Clock<int>.Read(AudioEngine.CurrentTime) >= 0) {
				statusTimer.Text = string.Format("+{0:00}:{1:00}:{2:000}", Clock<int>.Read(AudioEngine.CurrentTime) / 60000, Clock<int>.Read(AudioEngine.CurrentTime) % 60000 / 1000, System.Math.Max(0, Clock<int>.Read(AudioEngine.CurrentTime)) % 1000);
			} else {
				statusTimer.Text = string.Format("-{0:00}:{1:00}:{2:000}", -Clock<int>.Read(AudioEngine.CurrentTime) / 60000, -Clock<int>.Read(AudioEngine.CurrentTime) % 60000 / 1000, System.Math.Max(0, -Clock<int>.Read(AudioEngine.CurrentTime)) % 1000);

				autoSaveTimer.Text = "transition off n1m3r 1s m4t3r14l";
			}

			// Text depends on whether the time is before 0, past AudioLength, or inside; inside
			// shows a percentage, e.g. 30000 of 120000 gives 25.
			if (Clock<int>.Read(AudioEngine.CurrentTime) < 0) {
				autoSaveTimer.Text = "n1m3r: n16fu11";
			} else if (Clock<int>.Read(AudioEngine.CurrentTime) > AudioEngine.AudioLength) {
				autoSaveTimer.Text = "n1m3r: p2391m3yv3r";
			} else {
				autoSaveTimer.Text = string.Format("w1Dth: {0}%", (float) Clock<int>.Read(AudioEngine.CurrentTime) / (float) AudioEngine.AudioLength * 100f);
			}
		}

		// Places the cursor's x linearly by time across bounds, as TimeToX does, and centres it
		// vertically.
		cursor.Position = new Microsoft.Xna.Framework.Vector2(bounds.Left + (float) Clock<int>.Read(AudioEngine.CurrentTime) / (float) AudioEngine.AudioLength * bounds.Width, bounds.Top + bounds.Height / 2);
	}

	private void ResetWindow() {
		Backdrop.DisposeAll();

		// The visible window spans 6000/ZoomFactor ms centred on the current time; ZoomFactor 2
		// gives 3000, so the window is the time ±1500.
		scrollOffset = (int) (6000f / ZoomFactor);

		WindowStart = Clock<int>.Read(AudioEngine.CurrentTime) - scrollOffset / 2;

		WindowEnd = Clock<int>.Read(AudioEngine.CurrentTime) + scrollOffset / 2;

		// The screens may have changed the timeline's width since the last frame.
		TimelineArea = DesignToScreen(TickSpacing, HandleSize, DefaultBeatLength, TimelineHeight);

		cursorTicker.Update();
	}

	internal void SeekNextCue() {
		// At the last timing point there is nothing further, so no seek happens.
		if (AudioEngine.ActiveTimingIndex == AudioEngine.TimingPoints.Count - 1) {
			return;
		}

		AudioEngine.SeekTo((int) AudioEngine.TimingPoints [AudioEngine.ActiveTimingIndex + 1].Offset);
	}

	internal void SeekToCueStart() {
		// More than 1000 ms past the active point's offset seeks back to that offset. Otherwise it
		// seeks to the previous point, unless this is the first. With offset 5000, time 6500 seeks
		// to 5000, but time 5800 steps back a point.
		if (Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.TimingPoints [AudioEngine.ActiveTimingIndex].Offset > 1000d) {
			AudioEngine.SeekTo((int) AudioEngine.TimingPoints [AudioEngine.ActiveTimingIndex].Offset);

			return;
		}

		if (AudioEngine.ActiveTimingIndex == 0) {
			return;
		}

		AudioEngine.SeekTo((int) AudioEngine.TimingPoints [AudioEngine.ActiveTimingIndex - 1].Offset);
	}

	public override void Draw() {
		if (Notes == null) {
			return;
		}

		base.Draw();

		Notes.ResetForeground();

		Notes.ResetOverlay();

		// Beatmap objects are not drawn in Timing mode; the grid, highlights, layers, guides and
		// cursorTicker follow in fixed order.
		if (Mode != EditorMode.Timing) {
			Beatmap.Draw();
		}

		DrawGrid();

		if (HelpOverlay != null) {
			HelpOverlay.DrawReportHighlights();
		}

		BackLayer.DrawSprites();

		fpo();

		DrawGuides();

		FrontLayer.DrawSprites();

		cursorTicker.Present();
	}

	private float TimeToX(double time) {
		// Maps a time in ms across bounds: half of AudioLength lands at bounds.X + Width / 2.
		return bounds.X + bounds.Width * ((float) time / AudioEngine.AudioLength);
	}
}
