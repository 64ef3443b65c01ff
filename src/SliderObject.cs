/*
 * Models a slider: a path the player must follow from a head circle, possibly going back and forth
 * several times. ComputeCurve turns CurvePoints into short segments, trims or extends them to
 * PixelLength, and then lays out the ball and body movement, tick times and sprites, end circles
 * and EndTime for every span. RenderBody draws that geometry into an offscreen texture shown
 * through RenderSprite, through a render target on DirectX or a copied framebuffer on OpenGL, and
 * can grow it during the approach. During play, UpdateState drives slide and tick sounds, CheckTap
 * counts hit or missed ticks while the cursor follows the ball, and EvaluateHit grades the ratio.
 * Editing calls (SetPendingPoint, TrimEndPoint, SetRepeatsUntil, SetStartTime) change the inputs
 * and then recompute, so TickTimes, CurveSegments and CumulativeLengths are only valid after
 * ComputeCurve has run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;
using osu.Graphics.OpenGl;
using osu.Graphics.Sprites;
using osu_common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Un4seen.Bass;

internal class SliderObject : SliderObjectBase
{
	/// <summary>
	/// Follows the path. ComputeCurve gives it the same movement Transformation instances as
	/// BodySprite, and CheckTap reads them back to find where the ball is now.
	/// </summary>
	internal readonly AnimatedSprite BallSprite;

	/// <summary>
	/// One circle per span, placed at the point where that span ends. ComputeCurve clears and
	/// rebuilds the list, so references to its items do not survive a recompute.
	/// </summary>
	internal readonly List<HitCircleWithFade> EndCircles;

	/// <summary>
	/// Moves with the ball but is created fully transparent. Only FadeInSlider makes it visible
	/// while the cursor is following, and FadeOutSlider hides it again.
	/// </summary>
	internal readonly AnimatedSprite BodySprite;

	/// <summary>
	/// Sprite manager taken from the beatmap settings. When it is null, ComputeCurve still works
	/// out timing and ticks but builds no sprites or end circles.
	/// </summary>
	protected SpriteManager3 Storyboard;

	internal CurveTypes CurveType;

	/// <summary>
	/// Reset to 0 by ReleaseRenderTarget, which RenderBody calls before it rebuilds its segment
	/// list.
	/// </summary>
	private int renderedSegments;

	/// <summary>
	/// Set once the growth progress in RenderBody reaches 1. After that the existing texture is
	/// reused until ReleaseRenderTarget clears the flag.
	/// </summary>
	private bool fullyRendered;

	/// <summary>
	/// Created by the first successful RenderBody. It owns its texture, and ReleaseRenderTarget
	/// disposes that texture but keeps the sprite.
	/// </summary>
	internal AnimatedSprite2 RenderSprite;

	/// <summary>
	/// After the constructor, the first entry equals Position. A repeated consecutive point splits
	/// a Bezier path into separate sub-curves.
	/// </summary>
	internal List<Vector2> CurvePoints;

	/// <summary>
	/// Output of ComputeCurve. The total segment length matches PixelLength after trimming, and
	/// segments are at most about 10 pixels on linear paths and about 8 pixels on straight Bezier
	/// pieces.
	/// </summary>
	internal List<Segment> CurveSegments;

	/// <summary>
	/// Length of the untrimmed path, before it is cut or stretched to PixelLength.
	/// </summary>
	internal double TotalCurveLength;

	internal double PixelLength;

	/// <summary>
	/// Number of spans, clamped to at least 1. A value of 2 means one trip out and one trip back.
	/// </summary>
	internal int RepeatCount;

	private RenderTarget2D renderTarget;

	/// <summary>
	/// Running totals of segment lengths: entry i is the path length up to the end of segment i.
	/// RenderBody and HasCrampedCurve search these values.
	/// </summary>
	internal List<double> CumulativeLengths;

	internal HitCircle StartCircle;

	/// <summary>
	/// Tolerance used when trimming, so that a segment only slightly longer than the excess is
	/// shortened rather than removed.
	/// </summary>
	private const double LengthEpsilon = 0.0001;

	private Vector2 endPosition;

	/// <summary>
	/// Set by SetPendingPoint and consumed by the next ComputeCurve, which appends pendingPoint to
	/// the path for a preview and then decides whether to keep it.
	/// </summary>
	private bool hasPendingPoint;

	private Vector2 pendingPoint;

	/// <summary>
	/// True when the last entry in CurvePoints is an uncommitted preview point, which the next
	/// SetPendingPoint replaces.
	/// </summary>
	internal bool ignoreLastPoint;

	/// <summary>
	/// When set, the next ComputeCurve with a non-empty path stores its tick count in
	/// recordedTickCount. A pending point is later dropped if it leaves that count unchanged.
	/// </summary>
	private bool recordTickCount;

	private int recordedTickCount;

	/// <summary>
	/// Button that CheckTap treats as holding the slider. It is reset to None when no button is
	/// down.
	/// </summary>
	private MouseButtons heldButton;

	protected BeatmapData Settings;

	/// <summary>
	/// Counts hit ticks, repeats and the end in CheckTap, and the head in EvaluateHit. Together
	/// with MissedTicks it indexes the next unjudged entry of TickTimes.
	/// </summary>
	internal int SliderHitCount;

	/// <summary>
	/// Audio time at which the body last faded in. A tick only counts as hit if following had
	/// started by that tick's time.
	/// </summary>
	private int fadeInTime;

	internal bool IsFadedIn;

	/// <summary>
	/// Index of the last tick whose sound has played, or -1 while outside the slider's active time.
	/// </summary>
	private int lastTickIndex;

	internal int MissedTicks;

	/// <summary>
	/// Pixels per second: TimeAtDistance turns a distance into milliseconds as distance /
	/// SliderVelocity * 1000.
	/// </summary>
	internal double SliderVelocity;

	/// <summary>
	/// Flip chosen from the direction of the first segment. UpdateState adds a horizontal flip on
	/// return spans when the skin asks for it.
	/// </summary>
	private SpriteEffects ballFlip;

	private Vector2 tailPosition;

	/// <summary>
	/// Builds a new one-item list on each read. The item is null until RenderBody has created
	/// RenderSprite.
	/// </summary>
	internal override List<AnimatedSprite2> RenderedSprites
	{
		get
		{
			return new List<AnimatedSprite2>
			{
				RenderSprite
			};
		}
	}

	/// <summary>
	/// Starts true so that the first UpdateState forces a curve build. It is cleared only at the
	/// end of a ComputeCurve that produced segments.
	/// </summary>
	protected bool IsDirty = true;

	/// <summary>
	/// TrimEndPoint turns this off when it keeps a pending point, so later preview points are
	/// ignored.
	/// </summary>
	private bool acceptsPendingPoints = true;

	/// <summary>
	/// When true, every node uses SoundType, SampleSet and SampleSetAdditions. When false, the
	/// three per-node lists below are read by index, with the head at 0.
	/// </summary>
	internal bool UsesDefaultSamples = true;

	/// <summary>
	/// Time of the last tick entry of each span except the final one, which is when each repeat is
	/// reached. PlaySampleAt reads it for repeat nodes.
	/// </summary>
	internal List<int> RepeatSampleTimes = new List<int>();

	/// <summary>
	/// Time of every tick, repeat point and the final end, in order. Each span contributes the same
	/// number of entries, so Count / RepeatCount is the count per span.
	/// </summary>
	internal List<int> TickTimes = new List<int>();

	public List<HitObjectSoundType> SoundTypes = new List<HitObjectSoundType>();

	public List<SampleSet> NodeSampleSets = new List<SampleSet>();

	public List<SampleSet> SampleSetsTail = new List<SampleSet>();

	/// <summary>
	/// The caller's points list is used as CurvePoints itself, not copied, so inserting the head
	/// changes that list. For example, Position (0,0) with points [(100,0)] gives [(0,0),(100,0)].
	/// EndTime equals StartTime until ComputeCurve runs. SoundTypes is assigned before
	/// InitializeFadeSprites because that method reads SoundTypes[0] when custom samples are in
	/// use.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal SliderObject(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveTypes curveType, int repeatCount, double pixelLength, List<Vector2> points, List<HitObjectSoundType> soundTypes, BeatmapData settings, int comboOffset)
	{
		CurveType = curveType;
		Settings = settings;
		ComboOffset = comboOffset;
		Storyboard = settings.SpriteManager;
		StartTime = startTime;
		EndTime = startTime;
		Position = position;
		SoundType = soundType;
		if (points == null)
		{
			CurvePoints = new List<Vector2>();
			CurvePoints.Add(Position);
		}
		else
		{
			CurvePoints = points;
			if (CurvePoints.Count > 0)
			{
				if (CurvePoints[0] != Position)
				{
					CurvePoints.Insert(0, Position);
				}
			}
			else
			{
				CurvePoints.Add(Position);
			}
		}
		RepeatCount = Math.Max(1, repeatCount);
		UsesDefaultSamples = soundTypes == null || soundTypes.Count == 0;
		if (!UsesDefaultSamples)
		{
			SoundTypes = soundTypes;
			// Capacity is one entry per node: the head plus the end of each span.
			NodeSampleSets = new List<SampleSet>(repeatCount + 1);
			SampleSetsTail = new List<SampleSet>(repeatCount + 1);
		}
		PixelLength = pixelLength;
		IsLongObject = true;
		EndCircles = new List<HitCircleWithFade>();
		Type = HitObjectType.Slider;
		if (newCombo)
		{
			Type |= HitObjectType.NewCombo;
		}
		// Must run after SoundTypes is set and before anything reads ComboNumber, which delegates
		// to StartCircle.
		InitializeFadeSprites();
		BodySprite = new AnimatedSprite(SkinManager.LoadTexture(Module1.rw<string>(971176345)), FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, Position, 0.99f, false, Color.TransparentWhite, this);
		BodySprite.ResetAnimation();
		SkinTexture[] ballFrames = SkinManager.LoadAnimation(Module1.rz<string>(-1913610641), SkinSource.All, false);
		BallSprite = new AnimatedSprite(ballFrames, FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, Position, 0.99f, false, Color.White, this);
		BallSprite.isPixelSnapped = true;
	}

	/// <summary>
	/// Duration in milliseconds is PixelLength * beatLength * RepeatCount / (100 *
	/// SliderMultiplier). For example, 200 pixels, a 500 ms beat, 1 repeat and a multiplier of 1
	/// give StartTime + 1000.
	/// </summary>
	internal int CurveEndTime
	{
		get
		{
			return (int)Math.Floor(PixelLength * AudioEngine.BeatLengthAt(StartTime) * (double)RepeatCount * 0.01 / BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier + (double)StartTime);
		}
	}

	/// <summary>
	/// Works the other way from CurveEndTime, turning the current duration back into the length of
	/// one span. A 1000 ms slider with a 500 ms beat, a multiplier of 1 and 1 repeat gives 200.
	/// </summary>
	internal double SpanVelocity
	{
		get
		{
			return (double)(EndTime - StartTime) * BeatmapLibrary.SelectedBeatmapEntry.SliderMultiplier * 100.0 / (double)RepeatCount / AudioEngine.BeatLengthAt(StartTime);
		}
	}

	/// <summary>
	/// The head sits at Position with its coordinates truncated to whole numbers. The first
	/// transformation of its body sprite is replaced by a fade from 0 to 0 at StartTime - 10. The
	/// arrow gets the same replacement, using the same Transformation instance, unless Hidden is on
	/// and the new layout in standard mode does not apply.
	/// </summary>
	protected virtual void InitializeFadeSprites()
	{
		StartCircle = new HeadCircle(new Vector2((float)((int)Position.X), (float)((int)Position.Y)), StartTime, NewCombo, UsesDefaultSamples ? SoundType : SoundTypes[0], ComboOffset);
		Transformation hiddenFade = new Transformation(TransformationType.Fade, 0f, 0f, StartTime - 10, StartTime - 10);
		((List<Transformation>)StartCircle.BodySprite.transformations).RemoveAt(0);
		((List<Transformation>)StartCircle.BodySprite.transformations).Insert(0, hiddenFade);
		if (!BeatmapData.IsHidden || BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.Osu && SkinManager.UseNewLayout)
		{
			((List<Transformation>)StartCircle.Arrow.transformations).RemoveAt(0);
			((List<Transformation>)StartCircle.Arrow.transformations).Insert(0, hiddenFade);
		}
	}

	/// <summary>
	/// Builds a new list on every read, with the head first and then the end circles in span order.
	/// </summary>
	internal List<HitCircle> AllHitElements
	{
		get
		{
			List<HitCircle> list = new List<HitCircle>();
			list.Add(StartCircle);
			EndCircles.ForEach(list.Add);
			return list;
		}
	}

	/// <summary>
	/// CurvePoints is copied including its head point, so the constructor does not insert Position
	/// a second time. EndTime and RepeatSampleTimes are set after construction because the
	/// constructor resets EndTime to StartTime. The clone keeps IsDirty true, so its first
	/// UpdateState rebuilds the curve.
	/// </summary>
	internal override HitObject Clone()
	{
		List<HitObjectSoundType> list = null;
		if (SoundTypes != null)
		{
			list = new List<HitObjectSoundType>();
			list.AddRange(SoundTypes);
		}
		List<Vector2> list2 = new List<Vector2>();
		list2.AddRange(CurvePoints);
		SliderObject obj = new SliderObject(Position, StartTime, (Type & HitObjectType.NewCombo) > 0, SoundType, CurveType, RepeatCount, this.PixelLength, list2, list, Settings, ComboOffset)
		{
			ComboNumber = ComboNumber,
			RepeatSampleTimes = new List<int>(RepeatSampleTimes),
			EndTime = EndTime
		};
		obj.ApplyColour(Colour, true);
		obj.Selected = Selected;
		obj.StackCount = StackCount;
		obj.SampleSet = SampleSet;
		obj.SampleSetAdditions = SampleSetAdditions;
		if (NodeSampleSets != null)
		{
			obj.NodeSampleSets = new List<SampleSet>(NodeSampleSets);
		}
		if (SampleSetsTail != null)
		{
			obj.SampleSetsTail = new List<SampleSet>(SampleSetsTail);
		}
		return obj;
	}

	/// <summary>
	/// Dropping the texture makes the next RenderBody draw the body again without the selection
	/// tint.
	/// </summary>
	protected override void OnDeselected(bool selected)
	{
		if (RenderSprite != null)
		{
			ReleaseRenderTarget();
		}
		base.OnDeselected(selected);
	}

	public override Vector2 EndPosition
	{
		get
		{
			return endPosition;
		}
		set
		{
			endPosition = value;
		}
	}

	public override int ComboNumber
	{
		get
		{
			return StartCircle.ComboNumber;
		}
		set
		{
			StartCircle.ComboNumber = value;
		}
	}

	internal override bool IsWithinDisplayWindow
	{
		get
		{
			// Visible from PreEmptTime before the start until FadeOutTime after the end.
			return Clock<int>.Read(AudioEngine.CurrentTime) >= StartTime - BeatmapData.PreEmptTime && Clock<int>.Read(AudioEngine.CurrentTime) <= EndTime + BeatmapData.FadeOutTime;
		}
	}

	/// <summary>
	/// RecalculateCurve(IsDirty) only does work when the curve is dirty or, in the editor, when a
	/// pending point exists, because ComputeCurve returns early otherwise.
	/// </summary>
	internal override void UpdateState()
	{
		if (GameHost.CurrentMode == GameMode.Edit || IsDirty)
		{
			RecalculateCurve(IsDirty);
		}
		int num;
		if (TickTimes.Count > 0)
		{
			// Per-span tick count. Worked case with 3 per span: at lastTickIndex -1 the expression
			// gives (−1+4)/3 = 1, which is odd, so the ball is not flipped. At index 2, the first
			// repeat, it gives 6/3 = 2, which is even, so the return span is flipped.
			int num2 = TickTimes.Count / RepeatCount;
			BallSprite.isScreenSpace = (lastTickIndex + num2 + 1) / num2 % 2 == 0;
			if ((lastTickIndex + num2 + 1) / num2 % 2 == 0 && SkinManager.Current.SliderBallFlip)
			{
				BallSprite.FlipEffects = (ballFlip | SpriteEffects.FlipHorizontally);
			}
			else
			{
				BallSprite.FlipEffects = ballFlip;
			}
			// The ball animation plays faster on faster sliders. At 300 pixels per second the
			// frame delay is 0.5.
			BallSprite.FrameDelay = (float)(150.0 / SliderVelocity);
		}
		// Finds the last tick already reached. The loop stops before the final entry, so the
		// slider end is never handled here.
		num = -1;
		for (int i = 0; i < TickTimes.Count - 1; i++)
		{
			if (TickTimes[i] > Clock<int>.Read(AudioEngine.CurrentTime))
			{
				break;
			}
			num = i;
		}
		if (Clock<int>.Read(AudioEngine.CurrentTime) >= StartTime && Clock<int>.Read(AudioEngine.CurrentTime) <= EndTime && AudioEngine.PlaybackStatus == TransportState.Playing)
		{
			if (IsFadedIn)
			{
				PlayHitSounds();
				// A new tick has been passed. If (index + 1) is not a multiple of the per-span
				// count it is a plain tick; otherwise it is a repeat, and node (index + 1) /
				// perSpan is played. With 3 per span, index 2 plays node 1.
				if (num > lastTickIndex)
				{
					lastTickIndex = num;
					if ((lastTickIndex + 1) % (TickTimes.Count / RepeatCount) > 0)
					{
						PlaySampleAt(true, lastTickIndex);
					}
					else
					{
						PlaySampleAt(false, (lastTickIndex + 1) / (TickTimes.Count / RepeatCount));
					}
					// ComputeCurve sets each tick sprite's Lifetime to its tick time. Its second
					// transformation hides it at the end of the span, so moving that
					// transformation to the tick time makes the tick vanish when the ball passes
					// it.
					AnimatedSprite2 k = SpriteCollection.Find((AnimatedSprite2 a) => a.Lifetime == TickTimes[lastTickIndex]);
					if (k != null && ((List<Transformation>)k.transformations).Count > 1)
					{
						((List<Transformation>)k.transformations)[1].StartTime = TickTimes[lastTickIndex];
						((List<Transformation>)k.transformations)[1].EndTime = TickTimes[lastTickIndex];
					}
					lastTickIndex = num;
				}
			}
			else
			{
				// While the cursor is not following, sounds stay paused but the index keeps up, so
				// ticks passed without tracking never play later.
				PauseSounds();
				lastTickIndex = num;
			}
		}
		else
		{
			// Outside the active time the index goes back to -1, so seeking backwards plays ticks
			// again.
			lastTickIndex = -1;
		}
	}

	internal virtual void RecalculateCurve(bool force)
	{
		ComputeCurve(force, false);
	}

	/// <summary>
	/// snapLength forces PixelLength to be re-snapped even with no pending point. The whole method
	/// rebuilds sprites, so callers should only invoke it after changing points, repeats, start
	/// time or velocity.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void ComputeCurve(bool force, bool snapLength)
	{
		if (!force && !hasPendingPoint)
		{
			return;
		}
		// The geometry is about to change, so the cached body texture is no longer valid.
		ReleaseRenderTarget();
		SliderVelocity = BeatmapData.SliderVelocityAt(StartTime);
		List<Segment> list = new List<Segment>();
		// A preview point already on the path is not added again, and the pending state ends
		// immediately.
		if (hasPendingPoint)
		{
			if (CurvePoints.Contains(pendingPoint))
			{
				hasPendingPoint = false;
			}
			else
			{
				CurvePoints.Add(pendingPoint);
			}
		}
		int num = 8;
		switch (CurveType)
		{
		case CurveTypes.Catmull:
			// Each pair of control points uses its neighbours, and missing ones are mirrored. For
			// example, with the last pair at (0,0) and (10,0) the missing next point becomes
			// (20,0). The first pair reuses its own start as the previous point. Each pair yields
			// 50 segments.
			for (int i = 0; i < CurvePoints.Count - 1; i++)
			{
				Vector2 value = (i - 1 >= 0) ? CurvePoints[i - 1] : CurvePoints[i];
				Vector2 value2 = CurvePoints[i];
				Vector2 value3 = (i + 1 < CurvePoints.Count) ? CurvePoints[i + 1] : (value2 + (value2 - value));
				Vector2 value4 = (i + 2 < CurvePoints.Count) ? CurvePoints[i + 2] : (value3 + (value3 - value2));
				for (int j = 0; j < 50; j++)
				{
					list.Add(new Segment(Vector2.CatmullRom(value, value2, value3, value4, (float)j / 50f), Vector2.CatmullRom(value, value2, value3, value4, (float)(j + 1) / 50f)));
				}
				// ForceEnd stops RenderBody from merging segments across a control-point boundary.
				list[list.Count - 1].ForceEnd = true;
			}
			break;
		case CurveTypes.Bezier:
		{
			int num2 = 0;
			// A point equal to its successor ends one sub-curve and starts another. For points
			// A,B,B,C: at k=1 the piece [A,B] is built, k is moved past the duplicate, and [B,C]
			// is built at the last index. A duplicate among the last two points is not treated as
			// a split.
			for (int k = 0; k < CurvePoints.Count; k++)
			{
				if (BeatmapLibrary.SelectedBeatmapEntry.FormatVersion > 8)
				{
					bool flag = k < CurvePoints.Count - 2 && CurvePoints[k] == CurvePoints[k + 1];
					if (flag || k == CurvePoints.Count - 1)
					{
						List<Vector2> list2 = CurvePoints.GetRange(num2, k - num2 + 1);
						// A two-point piece becomes a straight run cut into pieces of about num
						// pixels. A 35-pixel piece gives (int)35/8 = 4 pieces of 8.75 pixels.
						if (list2.Count == 2)
						{
							Segment drawableCurve = new Segment(list2[0], list2[1]);
							int num3 = Math.Max((int)drawableCurve.LineLength / num, 1);
							for (int l = 0; l < num3; l++)
							{
								Segment i = new Segment(drawableCurve.StartPosition + (drawableCurve.EndPosition - drawableCurve.StartPosition) * ((float)l / (float)num3), drawableCurve.StartPosition + (drawableCurve.EndPosition - drawableCurve.StartPosition) * ((float)(l + 1) / (float)num3))
								{
									IsStraight = true
								};
								list.Add(i);
							}
						}
						else
						{
							// Format versions 9 and below use the non-inclusive Bezier sampler;
							// version 10 and above use the inclusive one.
							List<Vector2> list3 = (BeatmapLibrary.SelectedBeatmapEntry.FormatVersion < 10) ? GraphicsHelpers.BezierPoints(list2) : GraphicsHelpers.BezierPointsInclusive(list2);
							for (int m = 1; m < list3.Count; m++)
							{
								list.Add(new Segment(list3[m - 1], list3[m]));
							}
						}
						list[list.Count - 1].ForceEnd = true;
						if (flag)
						{
							k++;
						}
						num2 = k;
					}
					continue;
				}
				// Formats 7 and 8 split the same way but sample every piece, including two-point
				// ones, as a Bezier curve.
				if (BeatmapLibrary.SelectedBeatmapEntry.FormatVersion > 6)
				{
					bool flag2 = k < CurvePoints.Count - 2 && CurvePoints[k] == CurvePoints[k + 1];
					if (flag2 || k == CurvePoints.Count - 1)
					{
						List<Vector2> list4 = CurvePoints.GetRange(num2, k - num2 + 1);
						List<Vector2> list5 = GraphicsHelpers.BezierPointsInclusive(list4);
						for (int n = 1; n < list5.Count; n++)
						{
							list.Add(new Segment(list5[n - 1], list5[n]));
						}
						list[list.Count - 1].ForceEnd = true;
						if (flag2)
						{
							k++;
						}
						num2 = k;
					}
					continue;
				}
				// The oldest formats split at the second copy of a duplicate without skipping it.
				// A,B,B,C gives [A,B,B] and then [B,C].
				if ((k > 0 && CurvePoints[k] == CurvePoints[k - 1]) || k == CurvePoints.Count - 1)
				{
					List<Vector2> list6 = CurvePoints.GetRange(num2, k - num2 + 1);
					List<Vector2> list7 = GraphicsHelpers.BezierPointsInclusive(list6);
					for (int num4 = 1; num4 < list7.Count; num4++)
					{
						list.Add(new Segment(list7[num4 - 1], list7[num4]));
					}
					list[list.Count - 1].ForceEnd = true;
					num2 = k;
				}
			}
			break;
		}
		case CurveTypes.Linear:
			// Each leg is cut into pieces of about 10 pixels and at least 1. A 35-pixel leg gives
			// 3 pieces of about 11.67 pixels.
			for (int num5 = 1; num5 < CurvePoints.Count; num5++)
			{
				Segment drawableCurve2 = new Segment(CurvePoints[num5 - 1], CurvePoints[num5]);
				int num6 = Math.Max((int)drawableCurve2.LineLength / 10, 1);
				for (int num7 = 0; num7 < num6; num7++)
				{
					Segment item = new Segment(drawableCurve2.StartPosition + (drawableCurve2.EndPosition - drawableCurve2.StartPosition) * ((float)num7 / (float)num6), drawableCurve2.StartPosition + (drawableCurve2.EndPosition - drawableCurve2.StartPosition) * ((float)(num7 + 1) / (float)num6))
					{
						IsStraight = true
					};
					list.Add(item);
				}
				list[list.Count - 1].ForceEnd = true;
			}
			break;
		}
		double num8 = 0.0;
		int count = list.Count;
		for (int num9 = 0; num9 < count; num9++)
		{
			num8 += (double)list[num9].LineLength;
		}
		TotalCurveLength = num8;
		int num10 = 0;
		// Path distance between ticks. From format 8 on it is divided by the velocity multiplier
		// at the start, so ticks spread farther apart on faster sections.
		double num11 = (BeatmapLibrary.SelectedBeatmapEntry.FormatVersion < 8) ? BeatmapData.ScoringPointDistance : (BeatmapData.ScoringPointDistance / AudioEngine.VelocityMultiplierAt(StartTime));
		if (num8 > 0.0)
		{
			// Snaps the length while editing a preview, when no length is set yet, or on request.
			// With editor timing, num12 is one tick step, and the length becomes a whole number of
			// steps: with a step of 50 and a raw length of 149.5, (150.5)/50 gives 3, so
			// PixelLength is 150. Without editor timing the raw length is kept.
			if ((hasPendingPoint || PixelLength == 0.0) | snapLength)
			{
				if (BeatmapEditorHost.Instance != null && BeatmapEditorHost.HasTimingPoints)
				{
					double num12 = num11 * BeatmapLibrary.SelectedBeatmapEntry.SliderTickRate / BeatmapEditorHost.Instance.SavedRate;
					num10 = (int)Math.Max(0.0, (num8 + 1.0) / num12);
					PixelLength = (double)num10 * num12;
				}
				else
				{
					num10 = (int)(num8 / num11);
					PixelLength = num8;
				}
			}
			// For a slider shorter than one tick step, this clamp keeps the span end as the only
			// tick.
			if (num11 > PixelLength)
			{
				num11 = PixelLength;
			}
			if (recordTickCount)
			{
				recordedTickCount = num10;
				recordTickCount = false;
			}
			// num13 is the excess path beyond PixelLength. Whole segments are dropped from the end
			// while they fit inside the excess, then the last one is cut. For a total of 105, a
			// target of 100 and a last segment of 8: 8 > 5, so it is shortened to 3. A negative
			// excess lengthens the last segment instead.
			double num13 = num8 - PixelLength;
			while (list.Count > 0)
			{
				Segment drawableCurve3 = list[list.Count - 1];
				float num14 = Vector2.Distance(drawableCurve3.StartPosition, drawableCurve3.EndPosition);
				if ((double)num14 > num13 + LengthEpsilon)
				{
					drawableCurve3.EndPosition = drawableCurve3.StartPosition + Vector2.Normalize(drawableCurve3.EndPosition - drawableCurve3.StartPosition) * (drawableCurve3.LineLength - (float)num13);
					drawableCurve3.Recalculate();
					break;
				}
				list.Remove(drawableCurve3);
				num13 -= (double)num14;
			}
		}
		// The preview point is removed again if it left a non-zero tick count unchanged. Otherwise
		// it stays, flagged so the next preview replaces it.
		if (hasPendingPoint)
		{
			if (num10 == recordedTickCount && num10 != 0)
			{
				CurvePoints.RemoveAt(CurvePoints.Count - 1);
				ignoreLastPoint = false;
			}
			else
			{
				ignoreLastPoint = true;
			}
			hasPendingPoint = false;
		}
		count = list.Count;
		// With no segments, CurveSegments and CumulativeLengths keep their previous contents.
		if (count > 0)
		{
			CurveSegments = list;
			if (CumulativeLengths == null)
			{
				CumulativeLengths = new List<double>(count);
			}
			else
			{
				CumulativeLengths.Clear();
			}
			num8 = 0.0;
			foreach (Segment item2 in list)
			{
				num8 += (double)item2.LineLength;
				CumulativeLengths.Add(num8);
			}
		}
		// Removes the old tick, body, ball and end-circle state before rebuilding it for the new
		// geometry.
		if (Storyboard != null)
		{
			if (SpriteCollection.Count > 0)
			{
				Storyboard.RemoveSpriteList(SpriteCollection);
			}
			((List<Transformation>)BodySprite.transformations).Clear();
			((List<Transformation>)BallSprite.transformations).Clear();
			TickTimes.Clear();
			EndCircles.Clear();
		}
		// With no segments, IsDirty stays true, so UpdateState tries again on the next frame.
		if (count < 1)
		{
			return;
		}
		// Order in the collection: body texture, head sprites tagged with this slider, then body
		// and ball. Tick and end-circle sprites are appended during the span loop.
		if (Storyboard != null)
		{
			SpriteCollection.Clear();
			DimCollection.Clear();
			if (RenderSprite != null)
			{
				SpriteCollection.Add(RenderSprite);
			}
			for (int num15 = 0; num15 < StartCircle.SpriteCollection.Count; num15++)
			{
				AnimatedSprite2 headSprite = StartCircle.SpriteCollection[num15];
				headSprite.Tag = this;
				SpriteCollection.Add(headSprite);
			}
			for (int num16 = 0; num16 < StartCircle.DimCollection.Count; num16++)
			{
				AnimatedSprite2 item3 = StartCircle.DimCollection[num16];
				DimCollection.Add(item3);
			}
			SpriteCollection.Add(BodySprite);
			SpriteCollection.Add(BallSprite);
		}
		// flag3 means the current span runs backwards and flag4 means the first span. num17 is the
		// path distance of the last tick, num18 the running time in milliseconds, and num19 the
		// distance since the last tick.
		bool flag3 = false;
		bool flag4 = true;
		double num17 = 0.0;
		double num18 = StartTime;
		Vector2 zero = default(Vector2);
		Vector2 value5 = default(Vector2);
		double num19 = 0.0;
		// Taken from the list before any reversal, so this is the end of the first span.
		TailPosition = list[count - 1].EndPosition;
		if (list.Count > 2)
		{
			// An angle within ±π/2 means the first segment runs towards smaller X, that is
			// leftwards, and then the ball is flipped vertically.
			float num21 = (float)Math.Atan2((double)(list[0].StartPosition.Y - list[0].EndPosition.Y), (double)(list[0].StartPosition.X - list[0].EndPosition.X));
			ballFlip = ((num21 >= -1.5707963267948966 && num21 <= 1.5707963267948966) ? SpriteEffects.FlipVertically : SpriteEffects.None);
		}
		// Each span walks the list in order. After a span the list is reversed and flag3 swaps the
		// start and end of each segment, so the next span walks the same path backwards.
		for (int num22 = 0; num22 < RepeatCount; num22++)
		{
			int num23 = (int)num18;
			bool flag5 = false;
			List<AnimatedSprite2> list8 = new List<AnimatedSprite2>();
			for (int num24 = 0; num24 < count; num24++)
			{
				Segment drawableCurve4 = list[num24];
				if (flag3)
				{
					value5 = drawableCurve4.EndPosition;
					zero = drawableCurve4.StartPosition;
				}
				else
				{
					value5 = drawableCurve4.StartPosition;
					zero = drawableCurve4.EndPosition;
				}
				float num25 = Vector2.Distance(drawableCurve4.StartPosition, drawableCurve4.EndPosition);
				// Duration of a segment in milliseconds. For example, 10 pixels at 200 pixels per
				// second takes 50 ms. The same Transformation instance is added to both body and
				// ball.
				double num26 = 1000f * num25 / SliderVelocity;
				Transformation movement = new Transformation(value5, zero, (int)num18, (int)(num18 + num26));
				((List<Transformation>)BodySprite.transformations).Add(movement);
				((List<Transformation>)BallSprite.transformations).Add(movement);
				num18 += num26;
				num19 += (double)num25;
				// A tick is due when a full step has been covered, or once on the last segment of
				// a span for the span end. Ticks fall on segment end points, so their positions
				// are off by at most one segment.
				if (num19 >= num11 || (num24 == count - 1 && !flag5))
				{
					num17 += Math.Min(num11, num19);
					int item4 = TimeAtDistance((float)num17);
					// At a span end the leftover is carried so that the return trip mirrors the
					// tick positions. With length 250 and step 100, the forward ticks fall at 100,
					// 200 and the end at 250. num17 drops to 200 and num19 becomes 50, so the next
					// tick comes after 50 more pixels, at path position 200 again.
					if (num24 == count - 1)
					{
						num17 -= num11 - num19;
						num19 = num11 - num19;
						flag5 = true;
					}
					else
					{
						num19 -= Math.Min(num11, num19);
					}
					if (Storyboard != null && num24 != count - 1)
					{
						// Steps back from the segment end by the distance carried past the tick to
						// place the tick sprite.
						float amount = 1f - (float)(num19 / (double)Vector2.Distance(value5, zero));
						Vector2 pos = value5 + (zero - value5) * amount;
						AnimatedSprite2 item5 = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(271757970), true, false, true, SkinSource.All), FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, pos, SpriteManager3.ComputeLowTint(StartTime - 5), false, Color.White, this);
						// First-span ticks fade in with the approach of the object. Later spans
						// fade in over the 200 ms before their span starts.
						if (flag4)
						{
							((List<Transformation>)item5.transformations).Add(new Transformation(TransformationType.Fade, 0f, 1f, StartTime - BeatmapData.TickPreEmpt, StartTime - BeatmapData.TickPreEmpt + BeatmapData.FadeInTime));
						}
						else
						{
							((List<Transformation>)item5.transformations).Add(new Transformation(TransformationType.Fade, 0f, 1f, num23 - 200, num23));
						}
						float num27 = BeatmapData.HitObjectRadius * BeatmapData.HitObjectRadius;
						// In play mode, ticks within one circle radius of the head or tail get no
						// visible sprite, but their time is still recorded.
						if (GameHost.CurrentMode != GameMode.Play || ((double)Vector2.DistanceSquared(pos, TailPosition) >= num27 && Vector2.DistanceSquared(pos, Position) >= num27))
						{
							SpriteCollection.Add(item5);
							list8.Add(item5);
						}
						item5.Lifetime = item4;
					}
					TickTimes.Add(item4);
				}
			}
			// Each visible tick of this span disappears at the span's end time. UpdateState later
			// moves this to the tick's own time.
			if (Storyboard != null)
			{
				foreach (AnimatedSprite2 current in list8)
				{
					((List<Transformation>)current.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, (int)num18, (int)num18));
				}
			}
			// Uses the last segment of the span, pointing back along it, as the rotation of the
			// repeat arrow at the span end.
			float rotation = (float)Math.Atan2((double)(value5.Y - zero.Y), (double)(value5.X - zero.X));
			flag3 = !flag3;
			list.Reverse();
			if (Storyboard != null)
			{
				// Circle at the span end. The first span appears with the approach; a later span
				// appears one span length before that span starts. Every span except the last
				// counts as a repeat.
				HitCircleWithFade obj = new HitCircleWithFade(zero, (int)num18, flag4 ? (StartTime - BeatmapData.TickPreEmpt) : (num23 - (int)(num18 - num23)), num22 < RepeatCount - 1, rotation, this);
				obj.ApplyColour(StartCircle.BodySprite.Colour, true);
				EndCircles.Add(obj);
				if (flag4)
				{
					DimCollection.AddRange(obj.DimCollection);
				}
				SpriteCollection.AddRange(obj.SpriteCollection);
			}
			flag4 = false;
		}
		// After an odd number of spans the list is still reversed, and this puts CurveSegments
		// back in head-to-tail order.
		if (flag3)
		{
			list.Reverse();
		}
		if (Selected && EndCircles.Count > 0)
		{
			EndCircles[0].FadeLabelIn();
		}
		// The point where the last span finishes, which is the head when RepeatCount is even.
		EndPosition = zero;
		EndTime = (int)num18;
		if (TickTimes.Count > 0)
		{
			// The end tick is judged 36 ms early, but never before the midpoint. For a slider from
			// 0 to 1000, 1000 becomes 964; for one from 0 to 50 it becomes max(25, 14) = 25.
			TickTimes[TickTimes.Count - 1] = Math.Max(StartTime + (EndTime - StartTime) / 2, TickTimes[TickTimes.Count - 1] - 36);
		}
		RepeatSampleTimes.Clear();
		// Takes the last entry of each span except the final span. With 3 per span and 9 entries,
		// indices 2 and 5 are taken.
		for (int num28 = 0; num28 < TickTimes.Count - 1; num28++)
		{
			if (TickTimes.Count / RepeatCount > 0 && (num28 + 1) % (TickTimes.Count / RepeatCount) == 0)
			{
				RepeatSampleTimes.Add(TickTimes[num28]);
			}
		}
		// The body's transformations were cleared above, so a slider that was being followed gets
		// its fade-out again and is marked not faded in.
		if (IsFadedIn)
		{
			FadeOutSlider();
		}
		if (Storyboard != null)
		{
			Storyboard.AddSpriteList(SpriteCollection);
		}
		IsDirty = false;
	}

	/// <summary>
	/// Runs every frame while the object can be shown. It rebuilds the texture until the body is
	/// fully grown and then reuses it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal override void RenderBody()
	{
		if (!IsWithinDisplayWindow || CurveSegments == null)
		{
			ReleaseRenderTarget();
			return;
		}
		// Once fully drawn, or while the window is inactive, the existing texture is kept.
		if ((fullyRendered || !GameHost.IsActive2) && RenderSprite != null && RenderSprite.Texture != null && !RenderSprite.Texture.IsDisposed)
		{
			return;
		}
		ReleaseRenderTarget();
		List<Segment> list = new List<Segment>();
		bool hasBorderColour = SkinManager.GetColour(Module1.sa<string>(-1844636923), true).A > 0;
		int num = 0;
		bool flag = false;
		// Growth progress from 0 to 1 over the first third of the approach. With a 1200 ms
		// approach, the body is half drawn 200 ms after it appears and complete at 400 ms. The
		// editor and the no-snaking setting draw it whole at once.
		float num2 = (GameHost.CurrentMode == GameMode.Edit || !ConfigManager.SnakingSliders) ? 1f : Math.Min(1f, (float)(Clock<int>.Read(AudioEngine.CurrentTime) - (StartTime - BeatmapData.PreEmptTime)) / (BeatmapData.PreEmptTime / 3f));
		if (num2 == 1f)
		{
			fullyRendered = true;
		}
		double renderLength = (double)num2 * PixelLength;
		// Number of segments needed: the first index whose running length exceeds the drawn
		// length, plus one. If none does, the index is -1 and the result 0, which then falls back
		// to all segments.
		int num3 = fullyRendered ? CurveSegments.Count : (CumulativeLengths.FindIndex((double a) => a > renderLength) + 1);
		if (num3 == 0)
		{
			num3 = CurveSegments.Count;
		}
		// Length of the path that falls inside the last needed segment, measured from the end of
		// the one before it.
		float num4 = fullyRendered ? 0f : ((float)renderLength - ((num3 == 1) ? 0f : ((float)CumulativeLengths[num3 - 2])));
		Vector2 vector = GameHost.FieldToScreen(Position);
		Vector2 end = GameHost.FieldToScreen(TailPosition);
		for (int i = renderedSegments; i < num3; i++)
		{
			if (!flag)
			{
				num = i;
			}
			bool flag2 = i == num3 - 1;
			int num5 = CurveSegments[i].IsStraight && SkinManager.CurrentSliderStyle != SliderStyle.PeppySliders ? 32 : 6;
			// Neighbouring segments are merged into one chord until it spans more than 32 pixels
			// on straight parts (6 on curves or with the older slider style), or a forced end, the
			// last segment or the second-to-last is reached.
			if (Vector2.Distance(CurveSegments[num].StartPosition, CurveSegments[i].EndPosition) > (float)num5 || flag2 || CurveSegments[i].ForceEnd || i == num3 - 2)
			{
				// The growing end is cut to the partial length along the merged chord, and its end
				// point becomes where the tail cap is drawn.
				if (flag2 && num4 > 0f)
				{
					Segment drawableCurve = new Segment(CurveSegments[num].StartPosition, CurveSegments[i].EndPosition);
					drawableCurve.EndPosition = drawableCurve.StartPosition + Vector2.Normalize(drawableCurve.EndPosition - drawableCurve.StartPosition) * num4;
					GameHost.ScaleSegment(ref drawableCurve);
					drawableCurve.Recalculate();
					if (!fullyRendered)
					{
						end = drawableCurve.EndPosition;
					}
					list.Add(drawableCurve);
				}
				else if (num == i)
				{
					list.Add(GameHost.ScaleSegment(CurveSegments[i]));
				}
				else
				{
					list.Add(GameHost.ScaleSegment(new Segment(CurveSegments[num].StartPosition, CurveSegments[i].EndPosition)));
				}
				flag = false;
			}
			else
			{
				flag = true;
			}
		}
		renderedSegments = num3;
		if (num3 == 0)
		{
			return;
		}
		// The same vector is passed as the origin when the head and tail caps are drawn.
		Vector2 texCoord = (float)(BeatmapData.SliderTickSpacing / 2) * Vector2.One;
		int width;
		int height;
		int left = 0;
		int top = 0;
		// Body radius in screen pixels, 5% smaller on DirectX at low render quality.
		float num8 = BeatmapData.HitObjectRadius * GameHost.FieldRatio * ((GameHost.UseDirectX && GameHost.RenderQuality < 2) ? 0.95f : 1f);
		int count = list.Count;
		// Bounding box of the segment end points, padded by 1.15 radii on each side. The first
		// start point seeds it.
		if (count > 0)
		{
			Vector2 value = list[0].StartPosition;
			Vector2 value2 = list[0].StartPosition;
			for (int j = 0; j < count; j++)
			{
				Segment drawableCurve2 = list[j];
				if (drawableCurve2.EndPosition.X < value.X)
				{
					value.X = drawableCurve2.EndPosition.X;
				}
				else if (drawableCurve2.EndPosition.X > value2.X)
				{
					value2.X = drawableCurve2.EndPosition.X;
				}
				if (drawableCurve2.EndPosition.Y < value.Y)
				{
					value.Y = drawableCurve2.EndPosition.Y;
				}
				else if (drawableCurve2.EndPosition.Y > value2.Y)
				{
					value2.Y = drawableCurve2.EndPosition.Y;
				}
			}
			width = (int)(value2.X - value.X + num8 * 2.3);
			height = (int)(value2.Y - value.Y + num8 * 2.3);
			left = (int)(value.X - num8 * 1.15);
			top = (int)(value.Y - num8 * 1.15);
		}
		else
		{
			width = (height = (int)(num8 * 2.2));
		}
		int num9 = width;
		int num10 = height;
		int num11 = left;
		int num12 = top;
		// In the editor the geometry is shifted so the box stays inside the window, first against
		// the bottom and right edges and then the top and left. For example, a top of -20 moves
		// everything down 20.
		if (GameHost.CurrentMode == GameMode.Edit)
		{
			int num13 = 0;
			num13 = num12 + num10 - (GameHost.WindowHeight + GameHost.OffsetY);
			if (num13 > 0)
			{
				for (int k = 0; k < count; k++)
				{
					Segment drawableCurve3 = list[k];
					drawableCurve3.StartPosition.Y -= (float)num13;
					drawableCurve3.EndPosition.Y -= (float)num13;
				}
				num12 -= num13;
				vector.Y -= (float)num13;
				end.Y -= (float)num13;
			}
			num13 = num11 + num9 - GameHost.WindowWidth;
			if (num13 > 0)
			{
				for (int l = 0; l < count; l++)
				{
					Segment drawableCurve4 = list[l];
					drawableCurve4.StartPosition.X -= (float)num13;
					drawableCurve4.EndPosition.X -= (float)num13;
				}
				num11 -= num13;
				vector.X -= (float)num13;
				end.X -= (float)num13;
			}
			num13 = -num12;
			if (num13 > 0)
			{
				for (int m = 0; m < count; m++)
				{
					Segment drawableCurve5 = list[m];
					drawableCurve5.StartPosition.Y += (float)num13;
					drawableCurve5.EndPosition.Y += (float)num13;
				}
				num12 += num13;
				vector.Y += (float)num13;
				end.Y += (float)num13;
			}
			num13 = -num11;
			if (num13 > 0)
			{
				for (int n = 0; n < count; n++)
				{
					Segment drawableCurve6 = list[n];
					drawableCurve6.StartPosition.X += (float)num13;
					drawableCurve6.EndPosition.X += (float)num13;
				}
				num11 += num13;
				vector.X += (float)num13;
				end.X += (float)num13;
			}
		}
		// A skin border colour forces depth 0. Otherwise highlight, emphasis and stack count
		// decide the depth.
		int depth;
		if (hasBorderColour)
		{
			depth = 0;
		}
		else if (IsHighlighted)
		{
			depth = -2;
		}
		else if (IsEmphasized)
		{
			depth = -1;
		}
		else
		{
			depth = StackCount;
		}
		if (GameHost.UseDirectX)
		{
			bool clear = false;
			// The target covers the whole window and is only recreated when missing or disposed. A
			// new target is always cleared.
			if (renderTarget == null || renderTarget.IsDisposed || RenderSprite == null || RenderSprite.Texture == null)
			{
				renderTarget = new RenderTarget2D(GameHost.GraphicsManager.GraphicsDevice, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY, 1, SurfaceFormat.Color);
				clear = true;
			}
			GameHost.GraphicsManager.GraphicsDevice.SetRenderTarget(0, renderTarget);
			if (clear || SkinManager.CurrentSliderStyle == SliderStyle.PeppySliders || !GameHost.RetainsContents)
			{
				GameHost.GraphicsManager.GraphicsDevice.Clear(Color.TransparentBlack);
			}
			if (Selected)
			{
				SkinManager.SliderRenderer.DrawSpriteRepeatTinted(list, null, BeatmapData.HitObjectRadius * GameHost.FieldRatio, depth, UsesDefaultSamples ? new Color(49, 151, 255) : new Color(229, 44, 44));
			}
			else
			{
				SkinManager.SliderRenderer.DrawSpriteRepeat(list, null, BeatmapData.HitObjectRadius * GameHost.FieldRatio, depth);
			}
			// The caps are drawn with separate alpha blending, so colour is blended by source
			// alpha while alpha adds One over InverseSourceAlpha and keeps the body's coverage.
			GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			GameHost.GraphicsManager.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
			GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
			GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
			GameHost.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
			GameHost.SpriteBatch.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = true;
			GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaSourceBlend = Blend.One;
			GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
			GameHost.SpriteBatch.Draw(SkinManager.LoadTexture(Module1.rz<string>(1518587141), true, false, true, SkinSource.All).XnaTexture, end, null, StartCircle.BodySprite.Colour, 0f, texCoord, BeatmapData.SpriteScale, SpriteEffects.None, 0.3f);
			GameHost.SpriteBatch.Draw(SkinManager.LoadTexture(Module1.rz<string>(177605430), true, false, true, SkinSource.All).XnaTexture, end, null, Color.White, 0f, texCoord, BeatmapData.SpriteScale, SpriteEffects.None, 0.4f);
			GameHost.SpriteBatch.Draw(SkinManager.LoadTexture(Module1.rw<string>(1922352405), true, false, true, SkinSource.All).XnaTexture, vector, null, StartCircle.BodySprite.Colour, 0f, texCoord, BeatmapData.SpriteScale, SpriteEffects.None, 0.5f);
			GameHost.SpriteBatch.Draw(SkinManager.LoadTexture(Module1.rw<string>(-1458126396), true, false, true, SkinSource.All).XnaTexture, vector, null, Color.White, 0f, texCoord, BeatmapData.SpriteScale, SpriteEffects.None, 0.6f);
			GameHost.SpriteBatch.End();
			GameHost.GraphicsManager.GraphicsDevice.ResolveRenderTarget(0);
			// The first render creates the sprite and registers it with both the collection and
			// the storyboard. Later renders swap in the new texture and position.
			if (RenderSprite == null)
			{
				RenderSprite = new AnimatedSprite2(new SkinTexture(renderTarget.GetTexture()), FieldType.Native, Anchor.TopLeft, RestartTarget.Audio, new Vector2((float)left, (float)top), SpriteManager3.ComputeLowTint(EndTime + 10), false, Color.White);
				RenderSprite.ownsTexture = true;
				SpriteCollection.Add(RenderSprite);
				Storyboard.AddSprite(RenderSprite);
			}
			else
			{
				RenderSprite.Texture = new SkinTexture(renderTarget.GetTexture());
				RenderSprite.Position = new Vector2((float)left, (float)top);
				RenderSprite.DrawDepth = SpriteManager3.ComputeLowTint(EndTime + 10);
			}
			GameHost.GraphicsManager.GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
			// Offsets and layout size crop the window-sized texture to the slider's box.
			RenderSprite.offsetX = num11;
			RenderSprite.offsetY = num12;
			RenderSprite.layoutWidth = num9;
			RenderSprite.layoutHeight = num10;
		}
		else
		{
			int num14 = width;
			int num15 = height;
			// For that texture target the size is rounded up to powers of two, so 300×130 becomes
			// 512×256.
			if (GlConstants.TextureTarget == 3553u)
			{
				num14 = GlTexture.NextPowerOfTwo(num14);
				num15 = GlTexture.NextPowerOfTwo(num15);
			}
			GlConstants.Viewport = new System.Drawing.Rectangle(num11, num12 + num15, num11 + num14, -num15);
			GlConstants.SetupViewport(false);
			Gl.glClear(16384u);
			Gl.glClear(256u);
			if (Selected)
			{
				SkinManager.SliderRenderer.DrawSpriteRepeatTinted(list, null, BeatmapData.HitObjectRadius * GameHost.FieldRatio, depth, UsesDefaultSamples ? new Color(49, 151, 255) : new Color(229, 44, 44));
			}
			else
			{
				SkinManager.SliderRenderer.DrawSpriteRepeat(list, null, BeatmapData.HitObjectRadius * GameHost.FieldRatio, depth);
			}
			Vector2 origin = new Vector2((float)BeatmapData.SpriteScale, (float)BeatmapData.SpriteScale);
			SkinTexture pixel = SkinManager.LoadTexture(Module1.rw<string>(1922352405), true, false, true, SkinSource.All);
			SkinTexture pixel2 = SkinManager.LoadTexture(Module1.sa<string>(1285119269), true, false, true, SkinSource.All);
			// The caps are drawn twice, once into the colour channels only and once into the alpha
			// channel only with a different blend, so alpha builds up separately from colour.
			Gl.glColorMask(255, 255, 255, 0);
			Gl.glBlendFunc(770u, 771u);
			pixel.GlTexture.Draw(end, texCoord, Colour, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			pixel2.GlTexture.Draw(end, texCoord, Color.White, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			pixel.GlTexture.Draw(vector, texCoord, Colour, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			pixel2.GlTexture.Draw(vector, texCoord, Color.White, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			Gl.glColorMask(0, 0, 0, 255);
			Gl.glBlendFunc(1u, 771u);
			pixel.GlTexture.Draw(end, texCoord, Colour, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			pixel2.GlTexture.Draw(end, texCoord, Color.White, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			pixel.GlTexture.Draw(vector, texCoord, Colour, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			pixel2.GlTexture.Draw(vector, texCoord, Color.White, origin, 0f, new Rectangle?(new Rectangle(0, 0, pixel.Width, pixel.Height)), SpriteEffects.None);
			Gl.glColorMask(255, 255, 255, 255);
			int value3 = 0;
			int[] array = new int[1];
			// Copies the framebuffer region into a new texture that the sprite then owns.
			Gl.glGenTextures(1, array);
			value3 = array[0];
			Gl.glEnable(GlConstants.TextureTarget);
			Gl.glBindTexture(GlConstants.TextureTarget, value3);
			Gl.glTexParameteri(GlConstants.TextureTarget, 10241u, 9729);
			Gl.glTexParameteri(GlConstants.TextureTarget, 10240u, 9729);
			Gl.glCopyTexImage2D(GlConstants.TextureTarget, 0, 6408u, 0, 0, num14, num15, 0);
			Gl.glDisable(GlConstants.TextureTarget);
			if (RenderSprite == null)
			{
				GlTexture glTexture = new GlTexture(num14, num15);
				glTexture.SetId(value3);
				SkinTexture pixel3 = new SkinTexture(null, glTexture, num14, num15);
				RenderSprite = new AnimatedSprite2(pixel3, FieldType.Native, Anchor.TopLeft, RestartTarget.Audio, new Vector2((float)left, (float)top), SpriteManager3.ComputeLowTint(EndTime + 10), false, Color.White);
				RenderSprite.ownsTexture = true;
				SpriteCollection.Add(RenderSprite);
				Storyboard.AddSprite(RenderSprite);
			}
			else
			{
				GlTexture glTexture2 = new GlTexture(num14, num15);
				glTexture2.SetId(value3);
				RenderSprite.Texture = new SkinTexture(null, glTexture2, num14, num15);
				RenderSprite.Position = new Vector2((float)left, (float)top);
				RenderSprite.DrawDepth = SpriteManager3.ComputeLowTint(EndTime + 10);
			}
			GlConstants.RestoreViewport();
		}
		((List<Transformation>)RenderSprite.transformations).Clear();
		((List<Transformation>)RenderSprite.transformations).Add(new Transformation(TransformationType.Fade, 0f, 0.97f, StartTime - BeatmapData.PreEmptTime, StartTime - BeatmapData.PreEmptTime + BeatmapData.FadeInTime));
		((List<Transformation>)RenderSprite.transformations).Add(new Transformation(TransformationType.Fade, 0.97f, 0f, EndTime, EndTime + BeatmapData.FadeOutTime));
		// The sprite fades to 0.97 over the approach fade and back out after EndTime. Outside the
		// editor, the slider body colour is used and the sprite only joins the dim set once fully
		// drawn.
		if (GameHost.CurrentMode != GameMode.Edit)
		{
			HasRenderedBody = true;
			if (fullyRendered)
			{
				DimCollection.Add(RenderSprite);
			}
			RenderSprite.Colour = BeatmapData.SliderBodyColour;
		}
	}

	/// <summary>
	/// Disposes only the texture. The sprite stays in place, and drawing starts from the beginning
	/// on the next RenderBody.
	/// </summary>
	internal void ReleaseRenderTarget()
	{
		if (RenderSprite != null && RenderSprite.Texture != null)
		{
			RenderSprite.Texture.Dispose();
			RenderSprite.Texture = null;
		}
		renderedSegments = 0;
		fullyRendered = false;
	}

	internal override void ApplyColour(Color colour, bool store = true)
	{
		// Does nothing when storing the colour that is already set. A non-stored colour is always
		// applied.
		if (colour != Colour || !store)
		{
			StartCircle.ApplyColour(colour, store);
			foreach (HitCircleWithFade current in EndCircles)
			{
				current.ApplyColour(colour, store);
			}
			ReleaseRenderTarget();
			if (store)
			{
				Colour = colour;
				// Dimmed colour is 75% of each channel, so 200 becomes 150.
				DimmedColour = new Color((byte)Math.Max(0f, (float)colour.R * 0.75f), (byte)Math.Max(0f, (float)colour.G * 0.75f), (byte)Math.Max(0f, (float)colour.B * 0.75f), 255);
			}
		}
	}

	internal override void HideSliderBody()
	{
		if (RenderSprite != null)
		{
			RenderSprite.Dispose();
		}
		// Labels of selected circles are left as they are.
		if (!StartCircle.Selected)
		{
			StartCircle.LabelSprite.Colour = Color.White;
			StartCircle.FadeLabelIn();
		}
		if (EndCircles.Count > 0 && !EndCircles[0].Selected)
		{
			EndCircles[0].LabelSprite.Colour = Color.White;
			EndCircles[0].FadeLabelIn();
		}
	}

	internal override void DisposeElements()
	{
		if (RenderSprite != null)
		{
			RenderSprite.Dispose();
		}
		AllHitElements.ForEach(delegate(HitCircle a)
		{
			a.Selected = false;
			a.FadeLabelOut();
		});
	}

	internal override void SetStartTime(int startTime)
	{
		ApplyStartTimeInternal(startTime, true);
	}

	/// <summary>
	/// Without recalculating, EndTime drops to the start and IsDirty makes UpdateState rebuild the
	/// curve later.
	/// </summary>
	internal void ApplyStartTimeInternal(int startTime, bool recalculate)
	{
		StartCircle.SetStartTime(startTime);
		StartTime = startTime;
		if (recalculate)
		{
			RecalculateCurve(true);
			return;
		}
		EndTime = startTime;
		IsDirty = true;
	}

	/// <summary>
	/// Shifts points, segments, sprites and end circles by the same offset. Sprites in native
	/// layout are scaled by FieldScale and WindowRatio.
	/// </summary>
	internal override void TranslateTo(Vector2 position)
	{
		Vector2 diff = position - Position;
		for (int i = 0; i < CurvePoints.Count; i++)
		{
			CurvePoints[i] += diff;
		}
		if (CurveSegments != null)
		{
			for (int j = 0; j < CurveSegments.Count; j++)
			{
				CurveSegments[j].StartPosition += diff;
				CurveSegments[j].EndPosition += diff;
				CurveSegments[j].Recalculate();
			}
		}
		foreach (AnimatedSprite2 current in SpriteCollection)
		{
			if (current.LayoutMode == FieldType.Gamefield512x384)
			{
				current.InitialPosition += diff;
				current.Position += diff;
			}
			else
			{
				current.InitialPosition += diff * GameHost.FieldScale * GameHost.WindowRatio;
				current.Position += diff * GameHost.FieldScale * GameHost.WindowRatio;
			}
		}
		if (BallSprite != null)
		{
			// Body and ball share the same movement Transformation instances, so shifting the
			// ball's also shifts the body's.
			foreach (Transformation current2 in (List<Transformation>)BallSprite.transformations)
			{
				if (current2.Type == TransformationType.Movement)
				{
					current2.StartVector += diff;
					current2.EndVector += diff;
				}
			}
		}
		Position = position;
		TailPosition += diff;
		this.StartCircle.SetPosition(position);
		this.EndCircles.ForEach(delegate(HitCircleWithFade s)
		{
			s.SetPosition(s.Position + diff);
		});
		EndPosition += diff;
	}

	/// <summary>
	/// Rounds up to the number of whole spans needed to reach time. With start 0, a 500 ms span and
	/// time 1200, the span ends are 500, 1000 and 1500, giving 3. Per-node samples are cleared
	/// because their count depends on RepeatCount.
	/// </summary>
	internal void SetRepeatsUntil(int time)
	{
		int num = (EndTime - StartTime) / RepeatCount;
		if (num == 0 || time <= StartTime || CurvePoints.Count < 2)
		{
			return;
		}
		int num2 = 1;
		int num3 = StartTime + num;
		while (num3 < time)
		{
			num3 += num;
			num2++;
		}
		if (RepeatCount != num2)
		{
			RepeatCount = num2;
			RecalculateCurve(true);
		}
		ClearSamples();
	}

	/// <summary>
	/// Like SetRepeatsUntil, but the first threshold is 1.5 spans. At time 1200 that gives 750 and
	/// 1250, so 2 spans.
	/// </summary>
	internal void SetRepeatsUntilLate(int time)
	{
		int num = (EndTime - StartTime) / RepeatCount;
		if (num == 0 || time <= StartTime)
		{
			return;
		}
		int num2 = 1;
		int num3 = StartTime + (int)(num * 1.5);
		while (num3 < time)
		{
			num3 += num;
			num2++;
		}
		if (RepeatCount != num2)
		{
			RepeatCount = num2;
			RecalculateCurve(true);
		}
		ClearSamples();
	}

	/// <summary>
	/// Either drops the last point, resumes tick counting for a flagged preview point, or turns the
	/// last point into a split by duplicating it. Then it always rebuilds.
	/// </summary>
	internal void TrimEndPoint(bool keepPending, bool removeLast)
	{
		if (CurvePoints.Count > 1)
		{
			if ((!ignoreLastPoint && !keepPending) & removeLast)
			{
				CurvePoints.RemoveAt(CurvePoints.Count - 1);
			}
			else if (ignoreLastPoint && CurveSegments != null)
			{
				ignoreLastPoint = false;
				recordTickCount = true;
			}
			else if (!removeLast && !ignoreLastPoint && CurvePoints[CurvePoints.Count - 1] != CurvePoints[CurvePoints.Count - 2])
			{
				CurvePoints.Add(CurvePoints[CurvePoints.Count - 1]);
				ignoreLastPoint = false;
				recordTickCount = true;
			}
		}
		acceptsPendingPoints = !keepPending;
		RecalculateCurve(true);
	}

	internal void SetPendingPoint(Vector2 point)
	{
		if (!acceptsPendingPoints)
		{
			return;
		}
		// A previous uncommitted preview point is replaced rather than added to.
		if (ignoreLastPoint && CurvePoints[CurvePoints.Count - 1] == pendingPoint)
		{
			CurvePoints.RemoveAt(CurvePoints.Count - 1);
		}
		pendingPoint = point;
		ignoreLastPoint = false;
		hasPendingPoint = true;
	}

	/// <summary>
	/// 100 pixels at 200 pixels per second gives StartTime + 500.
	/// </summary>
	internal int TimeAtDistance(float distance)
	{
		return (int)((float)StartTime + distance / SliderVelocity * 1000f);
	}

	internal Vector2 GetPositionAtCurrentTime()
	{
		return GetPositionAtTime(Clock<int>.Read(AudioEngine.CurrentTime));
	}

	/// <summary>
	/// Measures time in spans and mirrors odd ones. With 500 ms spans, 750 ms gives 1.5, which
	/// becomes 1 - 0.5 = 0.5; 250 ms also gives 0.5.
	/// </summary>
	internal Vector2 GetPositionAtTime(int time)
	{
		float num = (float)(time - StartTime) / ((EndTime - StartTime) / (float)RepeatCount);
		if (num % 2f > 1f)
		{
			num = 1f - num % 1f;
		}
		else
		{
			num %= 1f;
		}
		float num2 = (float)(this.PixelLength * (double)num);
		return GetPositionAtDistance(num2);
	}

	/// <summary>
	/// Finds the first segment whose running end reaches distance, then steps back from its end by
	/// the overshoot.
	/// </summary>
	internal Vector2 GetPositionAtDistance(float distance)
	{
		float num = 0f;
		int num2 = 0;
		foreach (Segment current in CurveSegments)
		{
			if (num >= distance)
			{
				break;
			}
			num += Vector2.Distance(current.StartPosition, current.EndPosition);
			num2++;
		}
		if (CurveSegments.Count == 0)
		{
			return Position;
		}
		if (num2 == 0)
		{
			return CurveSegments[num2].StartPosition;
		}
		Vector2 value = (CurveSegments[num2 - 1].EndPosition - CurveSegments[num2 - 1].StartPosition) * (1f - Math.Abs(distance - num) / Vector2.Distance(CurveSegments[num2 - 1].StartPosition, CurveSegments[num2 - 1].EndPosition));
		return CurveSegments[num2 - 1].StartPosition + value;
	}

	/// <summary>
	/// True when, for some segment, every segment start between it and the segment that ends more
	/// than four radii of path earlier lies within one radius of its end, so a long stretch is
	/// packed into a small area. If no segment lies that far back, this check does not apply.
	/// </summary>
	internal bool HasCrampedCurve()
	{
		if (CurveSegments == null || CumulativeLengths == null)
		{
			return false;
		}
		float num = BeatmapData.HitObjectRadius * 1f;
		float threshold = BeatmapData.HitObjectRadius * 4f;
		int index = 0;
		while (index < CurveSegments.Count)
		{
			Vector2 segmentEnd = CurveSegments[index].EndPosition;
			int num2 = CumulativeLengths.FindLastIndex((double a) => a < CumulativeLengths[index] - threshold);
			int num3 = Math.Max(0, num2);
			int num4;
			for (num4 = index; num4 >= num3; num4--)
			{
				if (Vector2.Distance(segmentEnd, CurveSegments[num4].StartPosition) >= num)
				{
					break;
				}
			}
			// num4 only equals num2 - 1 when the loop ran out without finding a distant start.
			if (num4 + 1 == num2)
			{
				return true;
			}
			index++;
		}
		return false;
	}

	internal override Vector2 TailPosition
	{
		get
		{
			return this.tailPosition;
		}
		set
		{
			this.tailPosition = value;
		}
	}

	internal virtual bool IsHeadHit
	{
		get
		{
			return this.StartCircle.isHitFinished;
		}
	}

	/// <summary>
	/// Records which button was down when the head is judged, so CheckTap knows what holds the
	/// slider.
	/// </summary>
	internal override HitResult Judge()
	{
		if (InputState.LeftKeyDown || InputState.RightKeyDown)
		{
			heldButton = InputState.LeftKeyDown ? MouseButtons.Left : InputState.RightKeyDown ? MouseButtons.Right : InputManager.Buttons;
		}
		return StartCircle.Judge();
	}

	internal override HitResult EvaluateHit()
	{
		isHitFinished = true;
		PauseSounds();
		if (StartCircle.JudgedResult > HitResult.Ignore)
		{
			SliderHitCount++;
		}
		// A final circle is shown only if the player was following at the end.
		if (IsFadedIn)
		{
			HitCircleWithFade t = new HitCircleWithFade((EndPosition == Position) ? TailPosition : Position, EndTime, EndTime, false, 0f, this);
			t.ApplyColour(StartCircle.BodySprite.Colour, true);
			t.ApplyPlayFades();
			Storyboard.AddSpriteList(t.SpriteCollection);
		}
		// The head counts as one extra part. For example, with 4 ticks, the head plus 3 hit ticks
		// gives 4/5 = 0.8, which is a 100.
		double num = (double)SliderHitCount / (double)(TickTimes.Count + 1);
		if (num > 0.0)
		{
			ApplyRepeatHits();
		}
		if (num == 1.0)
		{
			return HitResult.Hit300;
		}
		if (num >= 0.5)
		{
			return HitResult.Hit100;
		}
		if (num > 0.0)
		{
			return HitResult.Hit50;
		}
		return HitResult.Miss;
	}

	/// <summary>
	/// Plays the head node before the midpoint and the last node after it. With no custom sound
	/// types the index is -1, which PlaySampleAt maps to the end timing point.
	/// </summary>
	internal override void ApplyRepeatHits()
	{
		PlaySampleAt(false, (Clock<int>.Read(AudioEngine.CurrentTime) > StartTime + (EndTime - StartTime) / 2) ? (SoundTypes.Count - 1) : 0);
	}

	protected override float StereoPan
	{
		get
		{
			// Maps the ball's X across the 512-pixel field to a pan from -0.5 to 0.5.
			return BallSprite.Position.X / 512f - 0.5f;
		}
	}

	internal void PlaySampleAt(bool isTick, int index)
	{
		if (Clock<int>.Read(AudioEngine.CurrentTime) <= EndTime)
		{
			PlayHitSounds();
		}
		if (isTick)
		{
			// The tick sound uses the timing point 2 ms after the tick, and the object's sample
			// set when it is set.
			TimingPoint tickPoint = AudioEngine.TimingPointAt(TickTimes[index] + 2);
			SampleSet sampleSet = (SampleSet == SampleSet.None) ? tickPoint.SampleSet : SampleSet;
			AudioEngine.PlayTickSound(new HitSoundInfo(SoundType, sampleSet, tickPoint.CustomSamples, tickPoint.Volume, (SampleSetAdditions == SampleSet.None) ? sampleSet : SampleSetAdditions), StereoPan, true);
			return;
		}
		TimingPoint timingPoint = null;
		HitObjectSoundType hitObjectSoundType;
		SampleSet sampleSet2;
		SampleSet sampleSet3;
		if (index == 0)
		{
			timingPoint = AudioEngine.TimingPointAt(StartTime + 5);
			if (UsesDefaultSamples)
			{
				hitObjectSoundType = SoundType;
				sampleSet2 = SampleSet;
				sampleSet3 = SampleSetAdditions;
			}
			else
			{
				if (0 >= SoundTypes.Count)
				{
					hitObjectSoundType = SoundType;
				}
				else
				{
					hitObjectSoundType = SoundTypes[0];
				}
				if (0 >= NodeSampleSets.Count)
				{
					sampleSet2 = SampleSet;
				}
				else
				{
					sampleSet2 = NodeSampleSets[0];
				}
				if (0 >= SampleSetsTail.Count)
				{
					sampleSet3 = SampleSetAdditions;
				}
				else
				{
					sampleSet3 = SampleSetsTail[0];
				}
			}
		}
		else
		{
			// Indices at or beyond RepeatCount, or -1, use the end time. Index n otherwise uses
			// the time of repeat n - 1.
			if (index >= RepeatCount || index == -1)
			{
				timingPoint = AudioEngine.TimingPointAt(EndTime + 5);
			}
			else
			{
				timingPoint = AudioEngine.TimingPointAt(RepeatSampleTimes[index - 1] + 5);
			}
			if (UsesDefaultSamples)
			{
				hitObjectSoundType = SoundType;
				sampleSet2 = SampleSet;
				sampleSet3 = SampleSetAdditions;
			}
			else
			{
				if (index >= SoundTypes.Count)
				{
					hitObjectSoundType = SoundType;
				}
				else
				{
					hitObjectSoundType = SoundTypes[index];
				}
				if (index >= NodeSampleSets.Count)
				{
					sampleSet2 = SampleSet;
				}
				else
				{
					sampleSet2 = NodeSampleSets[index];
				}
				if (index >= SampleSetsTail.Count)
				{
					sampleSet3 = SampleSetAdditions;
				}
				else
				{
					sampleSet3 = SampleSetsTail[index];
				}
			}
		}
		// An unset sample set falls back to the timing point, and an unset addition falls back to
		// the resolved sample set.
		if (sampleSet2 == SampleSet.None)
		{
			sampleSet2 = timingPoint.SampleSet;
		}
		if (sampleSet3 == SampleSet.None)
		{
			sampleSet3 = sampleSet2;
		}
		BeatmapData.RecordHitSound(hitObjectSoundType);
		// Normal is always layered in when nothing is set or when the skin layers hit sounds.
		if (hitObjectSoundType == HitObjectSoundType.None || SkinManager.Current.LayeredHitSounds)
		{
			hitObjectSoundType |= HitObjectSoundType.Normal;
		}
		AudioEngine.PlayHitSound(new HitSoundInfo(hitObjectSoundType, sampleSet2, timingPoint.CustomSamples, timingPoint.Volume, sampleSet3), StereoPan, true);
	}

	/// <summary>
	/// Starts each slide loop only if it is not already playing, and updates the pan on every call
	/// at 40% strength.
	/// </summary>
	internal void PlayHitSounds()
	{
		if (SkinManager.Current.LayeredHitSounds || (SoundType & HitObjectSoundType.Whistle) == HitObjectSoundType.None)
		{
			if (BASSActive.BASS_ACTIVE_PLAYING != Bass.BASS_ChannelIsActive(AudioEngine.SlideChannel))
			{
				Bass.BASS_ChannelSetAttribute(AudioEngine.SlideChannel, BASSAttribute.BASS_ATTRIB_VOL, AudioEngine.EffectVolume / 100f);
				Bass.BASS_ChannelPlay(AudioEngine.SlideChannel, true);
			}
		}
		if ((SoundType & HitObjectSoundType.Whistle) > HitObjectSoundType.None && BASSActive.BASS_ACTIVE_PLAYING != Bass.BASS_ChannelIsActive(AudioEngine.WhistleSlideChannel))
		{
			Bass.BASS_ChannelSetAttribute(AudioEngine.WhistleSlideChannel, BASSAttribute.BASS_ATTRIB_VOL, AudioEngine.EffectVolume / 100f);
			Bass.BASS_ChannelPlay(AudioEngine.WhistleSlideChannel, true);
		}
		Bass.BASS_ChannelSetAttribute(AudioEngine.SlideChannel, BASSAttribute.BASS_ATTRIB_PAN, StereoPan * 0.4f);
		Bass.BASS_ChannelSetAttribute(AudioEngine.WhistleSlideChannel, BASSAttribute.BASS_ATTRIB_PAN, StereoPan * 0.4f);
	}

	internal override void PauseSounds()
	{
		Bass.BASS_ChannelPause(AudioEngine.SlideChannel);
		Bass.BASS_ChannelPause(AudioEngine.WhistleSlideChannel);
	}

	internal void FadeInSlider()
	{
		// Keeps only movement transformations, then fades in from now, never earlier than
		// StartTime, over 60 ms and scales from half size over 180 ms. Both are capped at EndTime.
		// It fades out over 200 ms after the end.
		fadeInTime = Clock<int>.Read(AudioEngine.CurrentTime);
		((List<Transformation>)BodySprite.transformations).RemoveAll((Transformation a) => a.Type != TransformationType.Movement);
		int num;
		if (GameHost.CurrentMode == GameMode.Edit)
		{
			num = StartTime;
		}
		else
		{
			num = Math.Max(Clock<int>.Read(AudioEngine.CurrentTime), StartTime);
		}
		((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Fade, 0f, 1f, num, Math.Min(EndTime, num + 60)));
		((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Scale, 0.5f, 1f, num, Math.Min(EndTime, num + 180), FadeDirection.In));
		((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, EndTime, EndTime + 200, FadeDirection.Out));
		((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Scale, 1f, 0.8f, EndTime, EndTime + 200, FadeDirection.In));
		int count = TickTimes.Count;
		int num2 = 200;
		// Each tick except the last pulses the body from 1.1 down to num4 over at most 200 ms. A
		// 100 ms tick gap gives 1.1 - 0.05 = 1.05.
		int num3 = (count > 1) ? Math.Min(num2, TickTimes[1] - TickTimes[0]) : num2;
		float num4 = 1.1f - (float)num3 / (float)num2 * 0.1f;
		if (count > 0)
		{
			foreach (int item in TickTimes.GetRange(0, count - 1))
			{
				((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Scale, 1.1f, num4, item, Math.Min(EndTime, item + num3)));
			}
		}
		this.EndCircles.ForEach(delegate(HitCircleWithFade a)
		{
			a.ApplyPlayFades();
		});
		IsFadedIn = true;
	}

	/// <summary>
	/// Fades and expands the body over the 100 ms before the next tick, or before EndTime when no
	/// tick lies ahead.
	/// </summary>
	internal void FadeOutSlider()
	{
		if (!IsFadedIn)
		{
			return;
		}
		((List<Transformation>)BodySprite.transformations).RemoveAll((Transformation a) => a.Type != TransformationType.Movement);
		int num = EndTime;
		foreach (int current in TickTimes)
		{
			if (current > Clock<int>.Read(AudioEngine.CurrentTime))
			{
				num = current;
				break;
			}
		}
		((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Fade, 1f, 0f, num - 100, num));
		((List<Transformation>)BodySprite.transformations).Add(new Transformation(TransformationType.Scale, 1f, 2f, num - 100, num));
		if (!isHitFinished)
		{
			this.EndCircles.ForEach(delegate(HitCircleWithFade a)
			{
				a.RefreshFadeStates();
			});
		}
		IsFadedIn = false;
	}

	internal override HitResult CheckTap(Vector2 cursor)
	{
		if (isHitFinished || Clock<int>.Read(AudioEngine.CurrentTime) < StartTime)
		{
			return HitResult.Ignore;
		}
		bool flag = false;
		bool flag2 = false;
		// True whenever a button is down, except when both buttons are held and unchanged since
		// the last frame.
		bool flag3 = InputManager.AnyButtonDown && (InputManager.DownButtons != (MouseButtons.Left | MouseButtons.Right) || InputManager.LastButtons != InputManager.Buttons);
		if (InputManager.AnyButtonDown)
		{
			// A new press, or a change while not holding both, takes over as the held button.
			// Otherwise holding the current button keeps tracking.
			if (this.heldButton == MouseButtons.None || (!(InputManager.Buttons == (MouseButtons.Left | MouseButtons.Right)) && flag3))
			{
				this.heldButton = InputState.LeftKeyDown ? MouseButtons.Left : InputState.RightKeyDown ? MouseButtons.Right : InputManager.Buttons;
				flag2 = true;
			}
			else if ((InputManager.Buttons & this.heldButton) > MouseButtons.None)
			{
				flag2 = true;
			}
		}
		else
		{
			this.heldButton = MouseButtons.None;
		}
		flag2 |= (flag3 | GameplayComponent.IsPaused);
		if (flag2)
		{
			// While following, the cursor may be 2.4 radii from the ball; to start following it
			// must be within one radius.
			float num = ((this.IsFadedIn ? BeatmapData.HitObjectRadius * 2.4f : BeatmapData.HitObjectRadius) * GameHost.FieldRatio);
			int currentTime = Clock<int>.Read(AudioEngine.CurrentTime);
			// Ball position is interpolated from the active movement transformation. After the
			// last one ends, its end point is used.
			Transformation drawableCurve = ((List<Transformation>)this.BallSprite.transformations).Find((Transformation u) => u.StartTime <= currentTime && u.EndTime >= currentTime);
			if (drawableCurve == null && currentTime > ((List<Transformation>)this.BallSprite.transformations)[((List<Transformation>)this.BallSprite.transformations).Count - 1].EndTime)
			{
				drawableCurve = ((List<Transformation>)this.BallSprite.transformations)[((List<Transformation>)this.BallSprite.transformations).Count - 1];
			}
			if (drawableCurve != null)
			{
				Vector2 vector;
				if (drawableCurve.EndTime == drawableCurve.StartTime)
				{
					vector = drawableCurve.EndVector;
				}
				else
				{
					vector = drawableCurve.StartVector + (drawableCurve.EndVector - drawableCurve.StartVector) * (1f - (float)(drawableCurve.EndTime - currentTime) / (float)(drawableCurve.EndTime - drawableCurve.StartTime));
				}
				flag = (Vector2.DistanceSquared(cursor, GameHost.FieldToScreen(vector)) < num * num);
			}
		}
		if (flag && !this.IsFadedIn)
		{
			FadeInSlider();
		}
		HitResult result = HitResult.Ignore;
		int i;
		// i counts ticks already reached. At most one unjudged tick is settled per call.
		for (i = 0; i < TickTimes.Count; i++)
		{
			if (TickTimes[i] > Clock<int>.Read(AudioEngine.CurrentTime))
			{
				break;
			}
		}
		if (SliderHitCount + MissedTicks < i)
		{
			// A tick is hit only if following began no later than that tick's time.
			if (flag && fadeInTime <= TickTimes[SliderHitCount + MissedTicks])
			{
				SliderHitCount++;
				// The final entry is the end. A count that is a multiple of the per-span count
				// marks a repeat.
				if (TickTimes.Count == i)
				{
					result = HitResult.SliderEnd;
				}
				else if (i % (TickTimes.Count / RepeatCount) == 0)
				{
					result = HitResult.SliderRepeat;
				}
				else
				{
					result = HitResult.SliderTick;
				}
			}
			else
			{
				MissedTicks++;
				// Missing the last part ends the slider without combo.
				if (SliderHitCount + MissedTicks == TickTimes.Count)
				{
					result = HitResult.MissHpOnlyNoCombo;
				}
				else
				{
					result = HitResult.MissHpOnly;
				}
			}
		}
		// Losing the ball while ticks remain fades the body out.
		if (!flag && this.IsFadedIn && SliderHitCount + MissedTicks < TickTimes.Count)
		{
			FadeOutSlider();
		}
		return result;
	}

	/// <summary>
	/// Expands the shared samples into per-node lists, RepeatCount + 1 entries long. RepeatCount 2
	/// gives head, repeat and end.
	/// </summary>
	internal void PopulateSamples()
	{
		if (!UsesDefaultSamples)
		{
			return;
		}
		for (int i = 0; i < RepeatCount + 1; i++)
		{
			SoundTypes.Add(SoundType);
			NodeSampleSets.Add(SampleSet);
			SampleSetsTail.Add(SampleSetAdditions);
		}
		UsesDefaultSamples = false;
	}

	internal void ClearSamples()
	{
		UsesDefaultSamples = true;
		SampleSet = SampleSet.None;
		SampleSetAdditions = SampleSet.None;
		SoundTypes.Clear();
		NodeSampleSets.Clear();
		SampleSetsTail.Clear();
	}
}
