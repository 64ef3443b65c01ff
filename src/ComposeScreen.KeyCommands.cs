/*
 * Handles the compose screen's keyboard shortcuts and the editing operations they trigger, and
 * overrides OnExit to draw selection and timeline overlays before the base class runs.
 * OnKeyPressed routes each press through fixed tiers in order: drum placement, Shift shortcuts,
 * Ctrl shortcuts, editor bindings, then raw keys. Any press no tier claims goes to the base class.
 * Most editing operations call Session.CommitEditState before changing objects and then call
 * Timeline.Refresh, so the change is recorded first and the timeline is rebuilt afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.Input;

internal partial class ComposeScreen : ScreenBase
{
	internal override void OnExit()
	{
		// The rectangle is drawn only when the drag has extent on both axes, because a zero-width
		// or zero-height box would be degenerate.
		if (this.isDragging && this.cursorPosition.X != this.selectionDragEnd.X && this.cursorPosition.Y != this.selectionDragEnd.Y)
		{
			Color color = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 180);
			Vector2 cornerA = new Vector2(this.selectionDragEnd.X, this.cursorPosition.Y);
			Vector2 cornerB = new Vector2(this.cursorPosition.X, this.selectionDragEnd.Y);
			// The rectangle's four edges are given as vertex pairs (cursor to cornerA, cornerA to
			// drag end, and so on), and the shaded band is drawn over them afterwards.
			GameHost.LineBatch.Begin();
			GameHost.LineBatch.AddVertex(this.cursorPosition, color);
			GameHost.LineBatch.AddVertex(cornerA, color);
			GameHost.LineBatch.AddVertex(cornerA, color);
			GameHost.LineBatch.AddVertex(this.selectionDragEnd, color);
			GameHost.LineBatch.AddVertex(this.selectionDragEnd, color);
			GameHost.LineBatch.AddVertex(cornerB, color);
			GameHost.LineBatch.AddVertex(cornerB, color);
			GameHost.LineBatch.AddVertex(this.cursorPosition, color);
			GameHost.LineBatch.End();
			GameHost.Renderer.DrawBand(this.cursorPosition, this.selectionDragEnd, this.ghostColor);
		}
		else if (this.isPlacementCommitted && this.dragStartTime != this.dragEndTime)
		{
			// The committed time range is turned into screen X and clamped to the timeline area,
			// so only the visible part is shaded.
			float left = Math.Max((float)this.Session.TimelineArea.Left, this.Session.TimeToScreenX(Math.Min(this.dragStartTime, this.dragEndTime)));
			float right = Math.Min((float)this.Session.TimelineArea.Right, this.Session.TimeToScreenX(Math.Max(this.dragStartTime, this.dragEndTime)));
			// If both ends clamp to the same edge, the range lies fully off screen and nothing is
			// drawn.
			if (left != right)
			{
				GameHost.Renderer.DrawBand(new Vector2(left, (float)this.Session.TimelineArea.Top), new Vector2(right, (float)this.Session.TimelineArea.Bottom), this.guideLineColor);
			}
		}
		if (this.IsPanelOpen)
		{
			GameHost.LineBatch.Begin();
			float originX = this.LanePanel.BlendMode.Left;
			float originY = this.LanePanel.BlendMode.Top;
			// Separators are spaced 30 units apart, scaled by the window ratio, and are drawn only
			// between rows: i runs from 1 to ColumnCount - 2, so no line is drawn at the outer
			// edges.
			float rowHeight = 30f * GameHost.WindowRatio;
			for (int i = 1; i < ColumnLayout.ColumnCount - 1; i++)
			{
				GameHost.LineBatch.AddVertex(new Vector2(originX, originY + rowHeight * (float)i), Color.LightGray);
				GameHost.LineBatch.AddVertex(new Vector2(originX + this.Session.TimelineArea.Width + 20f * GameHost.WindowRatio, originY + rowHeight * (float)i), Color.LightGray);
			}
			GameHost.LineBatch.End();
		}
		base.OnExit();
	}
	internal void PlaceHitObject(bool clap)
	{
		this.Session.CommitEditState();
		// The new circle is placed at cursorPosition2 and the session's current time. The clap
		// argument only chooses the sound, Clap instead of Normal.
		HitCircle hit = new HitCircle(this.cursorPosition2, this.Session.GetCurrentTime(), false, (!clap) ? HitObjectSoundType.Normal : HitObjectSoundType.Clap, 0);
		this.Timeline.Add(hit);
		this.Timeline.Refresh(true);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void ToggleMode()
	{
		this.Session.fnh = !this.Session.fnh;
		// The message shown is chosen by the flag's new value, after the toggle.
		NotificationManager.ShowMessage((!this.Session.fnh) ? Module1.rz<string>(-1374060658) : Module1.ry<string>(575028628), 3000);
	}
	internal override bool OnKeyPressed(Keys key, bool pressed)
	{
		// In a multiplayer room every key is refused outright, and even the base class never sees
		// it.
		if (ChatComponent.InMultiplayerRoom)
		{
			return false;
		}
		if (pressed)
		{
			Bindings bindings = KeyBindings.GetBinding(key, BindingTarget.Universal);
			// Drum placement needs fnh and IsTaikoMap both set and a playback status
			// of zero. Otherwise the drum bindings fall through to the shortcuts below.
			if (this.Session.fnh && this.Session.IsTaikoMap && (int)AudioEngine.PlaybackStatus == 0)
			{
				switch (bindings)
				{
				case Bindings.TaikoInnerLeft:
					// Both inner drum bindings place a Normal-sound object, and both outer ones
					// place a Clap-sound object.
					this.PlaceHitObject(false);
					return true;
				case Bindings.TaikoInnerRight:
					this.PlaceHitObject(false);
					return true;
				case Bindings.TaikoOuterLeft:
					this.PlaceHitObject(true);
					return true;
				case Bindings.TaikoOuterRight:
					this.PlaceHitObject(true);
					return true;
				}
			}
			if (KeyboardHandler.ShiftPressed)
			{
				// Every Shift case returns, so no Shift combination reaches the Ctrl or editor
				// tiers. Keys such as D5 and D7 go straight to the base class.
				switch (key)
				{
				case Keys.D1:
					this.ApplySampleSet(1);
					return true;
				case Keys.D2:
					this.ApplySampleSet(2);
					return true;
				case Keys.D3:
					this.ApplySampleSet(3);
					return true;
				case Keys.D4:
					this.ApplySampleSet(4);
					return true;
				case Keys.D6:
					this.ApplySampleSet(6);
					return true;
				case Keys.D8:
					this.ApplySampleSet(8);
					return true;
				case Keys.Q:
					this.gridSnapSettings.SetSelected(SampleSet.None, false);
					return true;
				case Keys.W:
					this.gridSnapSettings.SetSelected(SampleSet.Normal, false);
					return true;
				case Keys.E:
					this.gridSnapSettings.SetSelected(SampleSet.Soft, false);
					return true;
				case Keys.R:
					// Ctrl+Shift+R calls Session.fqc instead of selecting the Drum set.
					if (KeyboardHandler.ControlPressed)
					{
						this.Session.fqc();
					}
					else
					{
						this.gridSnapSettings.SetSelected(SampleSet.Drum, false);
					}
					return true;
				default:
					return base.OnKeyPressed(key, pressed);
				}
			}
			if (KeyboardHandler.ControlPressed)
			{
				switch (key)
				{
				case Keys.M:
					// Doubling and then taking modulo 15 cycles through 1, 2, 4, 8. For example, a
					// SavedRate of 8 gives 16 % 15 = 1.
					this.ApplySampleSet(this.Session.SavedRate * 2 % 15);
					return true;
				case Keys.G:
					this.ReverseSelectedObjects();
					return true;
				case Keys.OemComma:
					this.RotateSelected();
					return true;
				case Keys.OemPeriod:
					this.RotateClockwise();
					return true;
				case Keys.H:
					this.FlipHorizontal();
					return true;
				case Keys.J:
					this.FlipVertical();
					return true;
				case Keys.D:
					this.DuplicateSelected();
					return true;
				case Keys.V:
					this.OnSeek();
					return true;
				case Keys.X:
					this.DeleteSelected();
					return true;
				case Keys.A:
					this.OnFrameEnd();
					return true;
				case Keys.Q:
					this.distanceSnapSettings.SetSelected(SampleSet.None, false);
					return true;
				case Keys.W:
					this.distanceSnapSettings.SetSelected(SampleSet.Normal, false);
					return true;
				case Keys.E:
					this.distanceSnapSettings.SetSelected(SampleSet.Soft, false);
					return true;
				case Keys.R:
					this.distanceSnapSettings.SetSelected(SampleSet.Drum, false);
					return true;
				case Keys.Tab:
					this.ToggleMode();
					return true;
				default:
					return base.OnKeyPressed(key, pressed);
				}
			}
			// Editor bindings are looked up only when neither Shift nor Ctrl is held.
			switch (KeyBindings.GetBinding(key, BindingTarget.Editor))
			{
			case Bindings.NoteLockToggle:
				this.ToggleSound(HitObjectFlags2.NoteLock);
				return true;
			case Bindings.DistSnapToggle:
				this.ToggleSound(HitObjectFlags2.DistSnap);
				return true;
			case Bindings.SelectTool:
				this.SelectTool(ComposeScreen.ComposeTool.Select);
				return true;
			case Bindings.NormalTool:
				this.SelectTool(ComposeScreen.ComposeTool.Normal);
				return true;
			case Bindings.SliderTool:
				this.SelectTool(ComposeScreen.ComposeTool.Slider);
				return true;
			case Bindings.SpinnerTool:
				this.SelectTool(ComposeScreen.ComposeTool.Spinner);
				return true;
			case Bindings.NewComboToggle:
				this.ToggleSound(HitObjectFlags2.NewCombo);
				return true;
			case Bindings.WhistleToggle:
				this.ToggleSound(HitObjectFlags2.Whistle);
				return true;
			case Bindings.FinishToggle:
				this.ToggleSound(HitObjectFlags2.Finish);
				return true;
			case Bindings.ClapToggle:
				this.ToggleSound(HitObjectFlags2.Clap);
				return true;
			case Bindings.GridSnapToggle:
				this.ToggleSound(HitObjectFlags2.GridSnap);
				return true;
			case Bindings.NudgeLeft:
				this.NudgeLeft();
				return true;
			case Bindings.NudgeRight:
				this.NudgeRight();
				return true;
			default:
				// Unbound keys still get fixed meanings here: Delete, numpad plus and numpad
				// minus. Any other key breaks out and goes to the base class.
				switch (key)
				{
				case Keys.Delete:
					this.fyn();
					return true;
				case Keys.Add:
					this.MoveSelectionForward();
					return true;
				case Keys.Subtract:
					this.MoveSelectionBackward();
					return true;
				}
				break;
			}
		}
		return base.OnKeyPressed(key, pressed);
	}
	/// <summary>
	/// Swaps each selected object with the object just before it when CompareTo reports them equal.
	/// This changes only the order among objects that compare equal.
	/// </summary>
	private void MoveSelectionBackward()
	{
		List<HitObject> list = this.Timeline.HitObjects;
		// The scan runs upward, so an object that has moved back to i - 1 is not looked at again.
		// Each selected object moves at most one place per call.
		for (int i = 1; i < list.Count; i++)
		{
			if (list[i].Selected && list[i - 1].CompareTo(list[i]) == 0)
			{
				HitObject temp = list[i];
				list[i] = list[i - 1];
				list[i - 1] = temp;
			}
		}
		this.Timeline.Refresh(false);
	}
	/// <summary>
	/// Mirrors MoveSelectionBackward. Here a selected object moved to i + 1 is checked again on the
	/// next pass, so it can move past several equal neighbours in one call.
	/// </summary>
	private void MoveSelectionForward()
	{
		List<HitObject> list = this.Timeline.HitObjects;
		for (int i = 0; i < list.Count - 1; i++)
		{
			if (list[i].Selected && list[i].CompareTo(list[i + 1]) == 0)
			{
				HitObject temp = list[i + 1];
				list[i + 1] = list[i];
				list[i] = temp;
			}
		}
		this.Timeline.Refresh(false);
	}
	internal void DeleteSelected()
	{
		if (this.SelectedObjects.Count == 0)
		{
			return;
		}
		this.Session.CommitEditState();
		// OnCopy runs while SelectedObjects still holds the objects being removed.
		this.OnCopy();
		this.Timeline.Remove(this.SelectedObjects.ToArray());
		this.SelectedObjects.Clear();
		this.Timeline.Refresh(true);
	}
	internal void NudgeLeft()
	{
		if (this.SelectedObjects.Count == 0)
		{
			return;
		}
		this.Session.CommitEditState();
		// Shifts the selection by one beat through the object tool panel, -1 here and +1 in
		// NudgeRight. An empty selection returns before anything is committed.
		this.Session.ObjectToolPanel.NudgeSelectedBeats(-1);
	}
	internal void NudgeRight()
	{
		if (this.SelectedObjects.Count == 0)
		{
			return;
		}
		this.Session.CommitEditState();
		this.Session.ObjectToolPanel.NudgeSelectedBeats(1);
	}
	internal void ReverseSelectedObjects()
	{
		if (this.SelectedObjects.Count < 1)
		{
			return;
		}
		// Sorting puts the selection in time order, so newCombos can be read back in reverse
		// below.
		this.SelectedObjects.Sort();
		this.Session.CommitEditState();
		int latestEnd = this.SelectedObjects[0].EndTime;
		int earliestStart = this.SelectedObjects[0].StartTime;
		bool[] newCombos = new bool[this.SelectedObjects.Count];
		for (int i = 0; i < this.SelectedObjects.Count; i++)
		{
			// Records each object's new-combo flag and finds the span from the earliest start to
			// the latest end.
			newCombos[i] = ((this.SelectedObjects[i].Type & HitObjectType.NewCombo) > (HitObjectType)0);
			if (this.SelectedObjects[i].EndTime > latestEnd)
			{
				latestEnd = this.SelectedObjects[i].EndTime;
			}
			if (this.SelectedObjects[i].StartTime < earliestStart)
			{
				earliestStart = this.SelectedObjects[i].StartTime;
			}
		}
		int position = 1;
		foreach (HitObject current in this.SelectedObjects)
		{
			// The object at sorted position k takes the combo flag of position Count - 1 - k, so
			// combo starts are reversed along with the timing.
			current.NewCombo = newCombos[this.SelectedObjects.Count - position];
			position++;
			// Each object is mirrored in time within the span. With objects 1000–1000 and
			// 1500–2000 (earliest 1000, latest 2000), the first starts at 1000 + (2000 - 1000) =
			// 2000 and the second at 1000 + 0 = 1000.
			current.SetStartTime(earliestStart + (latestEnd - current.EndTime));
			if ((current.Type & HitObjectType.Slider) > (HitObjectType)0)
			{
				SliderObject slider = (SliderObject)current;
				List<Vector2> points = new List<Vector2>(slider.CurvePoints);
				points.Reverse();
				// This holds when the drawn curve length and PixelLength differ by 1 or more. In
				// that case the reversed path starts at the slider's tail position rather than the
				// old last control point.
				if (slider.TotalCurveLength + 1.0 <= slider.PixelLength || slider.TotalCurveLength - 1.0 >= slider.PixelLength)
				{
					points[0] = current.TailPosition;
				}
				current.SetPosition(points[0]);
				slider.CurvePoints = points;
				slider.RecalculateCurve(true);
			}
		}
		this.Timeline.Refresh(true);
	}
	internal void DuplicateSelected()
	{
		if (this.SelectedObjects.Count < 1)
		{
			return;
		}
		List<HitObject> list = new List<HitObject>();
		int latestEnd = this.SelectedObjects[0].EndTime;
		int earliestStart = this.SelectedObjects[0].StartTime;
		for (int i = 0; i < this.SelectedObjects.Count; i++)
		{
			if (this.SelectedObjects[i].EndTime > latestEnd)
			{
				latestEnd = this.SelectedObjects[i].EndTime;
			}
			if (this.SelectedObjects[i].StartTime < earliestStart)
			{
				earliestStart = this.SelectedObjects[i].StartTime;
			}
		}
		// Copies start one whole beat after the selection's latest end, snapped to the grid. For
		// example, with a latest end of 2000 and a beat of 500, the base time is the snap of 2500.
		latestEnd = this.Session.ObjectToolPanel.SnapTimeToGrid(latestEnd + AudioEngine.WholeBeatLength);
		foreach (HitObject current in this.SelectedObjects)
		{
			HitObject copy = current.Clone();
			if (current is SliderObject)
			{
				((SliderObject)copy).ApplyStartTimeInternal(latestEnd + (current.StartTime - earliestStart), false);
			}
			else
			{
				copy.SetStartTime(latestEnd + (current.StartTime - earliestStart));
			}
			list.Add(copy);
			this.Timeline.Add(copy);
		}
		this.OnUnloadContent();
		// The copies replace the previous selection, and MarkAllSelected flags them as selected.
		this.SelectedObjects = list;
		this.MarkAllSelected();
		this.Timeline.Refresh(false);
	}
	internal void FlipHorizontal()
	{
		if (this.SelectedObjects.Count == 0)
		{
			return;
		}
		this.Session.CommitEditState();
		foreach (HitObject current in this.SelectedObjects)
		{
			if ((current.Type & HitObjectType.Slider) > (HitObjectType)0)
			{
				SliderObject slider = (SliderObject)current;
				for (int i = 0; i < slider.CurvePoints.Count; i++)
				{
					// Mirrors X across the playfield: with a width of 512, x = 100 becomes 412. Y
					// is kept.
					slider.CurvePoints[i] = new Vector2(GameHost.PlayfieldWidth - slider.CurvePoints[i].X, slider.CurvePoints[i].Y);
				}
				// For sliders, the start circle and Position are both set to the mirrored point
				// before the curve is recalculated.
				slider.StartCircle.SetPosition(new Vector2(GameHost.PlayfieldWidth - current.Position.X, current.Position.Y));
				slider.Position = new Vector2(GameHost.PlayfieldWidth - current.Position.X, current.Position.Y);
				slider.RecalculateCurve(true);
			}
			else
			{
				current.SetPosition(new Vector2(GameHost.PlayfieldWidth - current.Position.X, current.Position.Y));
			}
		}
	}
	internal void RotateSelected()
	{
		if (this.SelectedObjects.Count == 0)
		{
			return;
		}
		this.Session.CommitEditState();
		// The pivot uses integer halves of the playfield size.
		Vector2 center = new Vector2((float)(GameHost.PlayfieldWidth / 2), (float)(GameHost.PlayfieldHeight / 2));
		foreach (HitObject current in this.SelectedObjects)
		{
			// A quarter turn about the centre: (x, y) becomes (y - cy + cx, -(x - cx) + cy). With
			// centre (256, 192), the point (356, 192) maps to (256, 92).
			Vector2 rotated = new Vector2(current.Position.Y - center.Y + center.X, -(current.Position.X - center.X) + center.Y);
			if ((current.Type & HitObjectType.Slider) > (HitObjectType)0)
			{
				SliderObject slider = (SliderObject)current;
				for (int i = 0; i < slider.CurvePoints.Count; i++)
				{
					// Slider control points get the same transform, so the path turns with the
					// head.
					slider.CurvePoints[i] = new Vector2(slider.CurvePoints[i].Y - center.Y + center.X, -(slider.CurvePoints[i].X - center.X) + center.Y);
				}
				slider.StartCircle.SetPosition(rotated);
				slider.Position = rotated;
				slider.RecalculateCurve(true);
			}
			else
			{
				current.SetPosition(rotated);
			}
		}
	}
}
