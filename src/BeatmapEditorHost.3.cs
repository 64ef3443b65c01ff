internal partial class BeatmapEditorHost : Microsoft.Xna.Framework.DrawableGameComponent {
	internal void SnapCues(bool removeInvalid, bool markChanged) {
		// With no cus, every break is cleared.
		if (Beatmap.cus.Count == 0 && Notes.BreakPeriods.Count > 0) {
			Notes.ClearBreakPeriods();

			return;
		}

		System.Collections.Generic.List<BreakPeriod> toRemove = new System.Collections.Generic.List<BreakPeriod>();

		int previousEnd = 0;

		foreach (BreakPeriod breakPeriod in Notes.BreakPeriods) {
			var startTime = Beatmap.cvt(breakPeriod);
			int previousIndex = startTime - 1;

			int newStartTime = breakPeriod.StartTime;

			int newEndTime = breakPeriod.EndTime;

			if (previousIndex >= 0) {
				// A break starts 200 ms after the end of the element before it. When previousIndex
				// is negative, the current start is kept.
				newStartTime = Beatmap.cus[previousIndex].EndTime + 200;
			}

			if (startTime < Beatmap.eAUqGRQbwFhk2XQV93QvD5JgWGq24iFwBJBc84Y8Vlod) {
				newEndTime = Beatmap.cus[startTime].StartTime - BeatmapData.AakKqj9aKXWlOfMqfYyObnI;
			}

			if (removeInvalid) {
				if (breakPeriod.EndTime < Beatmap.cus [0].StartTime || breakPeriod.StartTime > Beatmap.cus [Beatmap.eAUqGRQbwFhk2XQV93QvD5JgWGq24iFwBJBc84Y8Vlod - 1].EndTime) {
					toRemove.Add(breakPeriod);
				}
			}

			if (removeInvalid) {
				if (breakPeriod.StartTime < previousEnd || newEndTime < newStartTime) {
					toRemove.Add(breakPeriod);

					// Skipping the previousEnd update means the next break is checked against the
					// last break that was kept.
					continue;
				}
			}

			// An edge that differs from its snapped value is flagged so that later passes respect
			// it: IsLocked for the start, IsDisplayed for the end.
			if (markChanged) {
				if (breakPeriod.StartTime != newStartTime) {
					breakPeriod.IsLocked = true;
				}

				if (breakPeriod.EndTime != System.Math.Max(newStartTime, newEndTime)) {
					breakPeriod.IsDisplayed = true;
				}
			}

			if (!breakPeriod.IsLocked) {
				breakPeriod.StartTime = newStartTime;
			} else if (breakPeriod.StartTime < newStartTime) {
				breakPeriod.StartTime = newStartTime;

				breakPeriod.IsLocked = false;
			} else if (breakPeriod.StartTime - 5000 + 200 > newStartTime) {
				breakPeriod.StartTime = newStartTime + 5000 - 200;
			}

			if (!breakPeriod.IsDisplayed) {
				breakPeriod.EndTime = System.Math.Max(breakPeriod.StartTime, newEndTime);
			} else if (breakPeriod.EndTime > newEndTime) {
				breakPeriod.EndTime = System.Math.Max(breakPeriod.StartTime, newEndTime);

				breakPeriod.IsDisplayed = false;
			} else if (breakPeriod.EndTime + 5000 - BeatmapData.AakKqj9aKXWlOfMqfYyObnI < newEndTime) {
				// A pinned end may sit at most 5000 minus AakKqj9aKXWlOfMqfYyObnI before its
				// snapped end; past that it is pulled forward.
				breakPeriod.EndTime = System.Math.Max(breakPeriod.StartTime, newEndTime) - 5000 + BeatmapData.AakKqj9aKXWlOfMqfYyObnI;
			}

			// Breaks must last at least 50 ms, so the edge that is not pinned is moved.
			if (breakPeriod.EndTime - breakPeriod.StartTime < 50) {
				if (!breakPeriod.IsLocked && breakPeriod.IsDisplayed) {
					breakPeriod.EndTime = breakPeriod.StartTime + 50;
				} else if (breakPeriod.IsLocked && !breakPeriod.IsDisplayed) {
					breakPeriod.StartTime = breakPeriod.EndTime - 50;
				}
			}

			// If both edges are pinned and the span is still under 50 ms, fall back to the snapped
			// times and clear both flags.
			if (breakPeriod.EndTime - breakPeriod.StartTime < 50) {
				breakPeriod.StartTime = newStartTime;
				breakPeriod.EndTime = newEndTime;
				breakPeriod.IsLocked = false;
				breakPeriod.IsDisplayed = false;
			}

			previousEnd = breakPeriod.EndTime;
		}

		// Removal waits until after the loop because BreakPeriods is being enumerated during it.
		if (removeInvalid) {
			foreach (BreakPeriod invalidBreak in toRemove) {
				Notes.RemoveElement(invalidBreak);
			}

			for (int i = 1; i < Beatmap.eAUqGRQbwFhk2XQV93QvD5JgWGq24iFwBJBc84Y8Vlod; i++) {
				GapPair gap = new GapPair();

				gap.MinimumTime = Beatmap.cus[i - 1].EndTime;
				gap.MaximumTime = Beatmap.cus[i].StartTime;

				// A gap over 5000 ms with no break inside gets one at its midpoint, so cus ending
				// at 10000 and starting at 18000 give 14000.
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

		IsPaused = GameHost.adl(InputState.roJBphNsTpZrrwEH2o1AoU3T05u6yPpu6xdLhNDmYq56);

		IsPointerInBounds = Bounds.Contains(new Microsoft.Xna.Framework.Point(InputState.MousePosition.X, InputState.MousePosition.Y));

		if (!IsSeekActive) {
			SeekState = ScrollFollowTarget.None;
		}

		// This is true only while the time mod 125 is below 16, which throttles the 10000 ms jumps
		// while the seekbar is held.
		if (SeekState == ScrollFollowTarget.Seekbar && GameHost.xQAe1XPgLrmrVEjBhbkH_5A % 125 < 16) {
			if (InputState.MousePosition.X < cursor.BlendMode.hqt) {
				AudioEngine.Sw5ESy1WsVZ1yvCuiP0mtjY(Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) - 10000);
			}

			if (InputState.MousePosition.X > cursor.BlendMode.SzIhR96NM7abbwQW8o_eFIQ) {
				AudioEngine.Sw5ESy1WsVZ1yvCuiP0mtjY(Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) + 10000);
			}
		}

		if (SeekState == ScrollFollowTarget.SeekbarFollow) {
			if (GameHost.xQAe1XPgLrmrVEjBhbkH_5A % 125 < 16 || AudioEngine.PlaybackStatus == TransportState.Stopped) {
				// Pointer X maps linearly across bounds, so a quarter of the width seeks to a
				// quarter of p9mjrtyPYbpv5HMXnk5KNqE. While stopped, this seeks on every frame.
				AudioEngine.Sw5ESy1WsVZ1yvCuiP0mtjY((int) (AudioEngine.p9mjrtyPYbpv5HMXnk5KNqE * ((float) (InputState.MousePosition.X - bounds.Left) / (float) bounds.Width)));
			}
		}

		if (GameHost.IsActive2) {
			bool isPlaying = AudioEngine.hwe;

			// isSaveRequested stores the last hwe value, so the fade runs only when hwe changes.
			if (isPlaying != isSaveRequested) {
				isSaveRequested = isPlaying;

				if (isPlaying) {
					activeMenuItem.FadeIn(100);

					((System.Collections.Generic.List<Transformation>)activeMenuItem.transformations).RemoveAll(PredicateCache.Instance.IsScaleTransformation);

					((System.Collections.Generic.List<Transformation>)activeMenuItem.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1.6f, 1f, GameHost.xQAe1XPgLrmrVEjBhbkH_5A, GameHost.xQAe1XPgLrmrVEjBhbkH_5A + 160, FadeDirection.In));
				} else {
					activeMenuItem.FadeOut(100);
				}
			}

			// The pulse runs only after queued transformations finish. An hev of 0 gives scale 1.2
			// and opacity 1, and an hev of 1 gives scale 1 and opacity 0.8.
			if (isPlaying && ((System.Collections.Generic.List<Transformation>)activeMenuItem.transformations).Count == 0) {
				activeMenuItem.scaleValue = (float) (1d - AudioEngine.hev) * 0.2f + 1f;
				activeMenuItem.Opacity = 1f - (float) AudioEngine.hev * 0.2f;
			}
		}

		if (bounds.Contains(InputState.MousePosition)) {
			// The fade starts only when idle, so hovering does not restart it every frame.
			if (((System.Collections.Generic.List<Transformation>)primaryFader.transformations).Count == 0) {
				primaryFader.FadeIn(200);

				helpMenuItem.FadeIn(200);

				deleteMenuItem.FadeIn(200);

				exportMenuItem.FadeIn(200);

				exitMenuItem.FadeIn(200);
			}

			isBusy = false;
		} else if (!WindowBounds.Contains(InputState.MousePosition) && primaryFader.Opacity == 1f) {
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
			if (Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) >= 0) {
				// For example, 75250 ms shows as +01:15:250.
				statusTimer.Text = string.Format("+{0:00}:{1:00}:{2:000}", Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) / 60000, Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) % 60000 / 1000, System.Math.Max(0, Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk)) % 1000);
			} else {
				// Negative times are negated for formatting, so -1500 shows as -00:01:500.
				statusTimer.Text = string.Format("-{0:00}:{1:00}:{2:000}", -Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) / 60000, -Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) % 60000 / 1000, System.Math.Max(0, -Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk)) % 1000);

				autoSaveTimer.Text = "transition off n1m3r 1s m4t3r14l";
			}

			if (Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) < 0) {
				autoSaveTimer.Text = "n1m3r: n16fu11";
			} else if (Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) > AudioEngine.p9mjrtyPYbpv5HMXnk5KNqE) {
				autoSaveTimer.Text = "n1m3r: p2391m3yv3r";
			} else {
				autoSaveTimer.Text = string.Format("w1Dth: {0}%", (float) Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) / (float) AudioEngine.p9mjrtyPYbpv5HMXnk5KNqE * 100f);
			}
		}

		cursor.Position = new Microsoft.Xna.Framework.Vector2(bounds.Left + (float) Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) / (float) AudioEngine.p9mjrtyPYbpv5HMXnk5KNqE * bounds.Width, bounds.Top + bounds.Height / 2);
	}

	private void ResetWindow() {
		Backdrop.DisposeAll();

		// The window is centred on the current time, with scrollOffset / 2 on each side.
		scrollOffset = (int) (6000f / HJ7BfJH9EzVsOKS0vAbKLjViHotYL6zhbT8k7VLksfcR);

		WindowStart = Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) - scrollOffset / 2;

		WindowEnd = Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) + scrollOffset / 2;

		cursorTicker.Update();
	}

	internal void SeekNextCue() {
		if (AudioEngine.hfg == AudioEngine.hvv.Count - 1) {
			return;
		}

		AudioEngine.Sw5ESy1WsVZ1yvCuiP0mtjY((int) AudioEngine.hvv [AudioEngine.hfg + 1].hef);
	}

	internal void SeekToCueStart() {
		// If more than 1000 ms past the current entry, seek to its start. Otherwise seek to the
		// previous entry, or stay put at the first one.
		if (Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(AudioEngine.WqadbJmpFKLczMjf2FI1Vuk) - AudioEngine.hvv [AudioEngine.hfg].hef > 1000d) {
			AudioEngine.Sw5ESy1WsVZ1yvCuiP0mtjY((int) AudioEngine.hvv [AudioEngine.hfg].hef);

			return;
		}

		if (AudioEngine.hfg == 0) {
			return;
		}

		AudioEngine.Sw5ESy1WsVZ1yvCuiP0mtjY((int) AudioEngine.hvv [AudioEngine.hfg - 1].hef);
	}

	public override void Draw() {
		if (Notes == null) {
			return;
		}

		base.Draw();

		Notes.ResetForeground();

		Notes.ResetOverlay();

		if (Mode != EditorMode.Timing) {
			Beatmap.C8XXpQzAcTPV7Gtu5pmrsXk();
		}

		DrawGrid();

		if (HelpOverlay != null) {
			HelpOverlay.tG5tmLm1bIHuhK6DffNNXus();
		}

		BackLayer.DrawSprites();

		fpo();

		DrawGuides();

		FrontLayer.DrawSprites();

		cursorTicker.Present();
	}

	private float TimeToX(double time) {
		// This is the inverse of the seekbar mapping used in Update.
		return bounds.X + bounds.Width * ((float) time / AudioEngine.p9mjrtyPYbpv5HMXnk5KNqE);
	}
}
