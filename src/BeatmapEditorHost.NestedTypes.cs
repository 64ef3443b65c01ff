/*
 * Nested helper types for the beatmap editor host. A grid-size enum, a snapshot of hit objects
 * plus storyboard elements, shared translucent colours, and small classes whose methods test or
 * act on single items. PredicateCache keeps one static instance whose methods read global state:
 * the current audio time and the selected beatmap entry. StartTimeFilter and GapPair carry their
 * comparison bounds in public fields, which must be set before their test methods are used.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

internal partial class BeatmapEditorHost : DrawableGameComponent
{
	/// <summary>
	/// Each value doubles the previous one, from 4 up to 32.
	/// </summary>
	internal enum GridSizes
	{
		Tiny = 4,
		Small = 8,
		Medium = 16,
		Large = 32
	}

	internal class BeatmapItem
	{
		internal List<HitObject> TimedObjects;

		internal List<StoryboardObject> Elements;

		/// <summary>
		/// Copies both lists, so later adds or removes on the caller's lists don't change this
		/// item, though the contained objects are shared; a null argument throws.
		/// </summary>
		internal BeatmapItem(List<HitObject> a, List<StoryboardObject> b)
		{
			TimedObjects = new List<HitObject>(a);
			Elements = new List<StoryboardObject>(b);
		}
	}

	private static Color AccentColor = new Color(byte.MaxValue, 146, 18, 140);

	private static Color EventColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 140);

	private static Color BorderBlueColor = new Color(58, 110, 170, 240);

	private static Color BaselineColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 128);

	private static Color DangerRedColor = new Color(180, 20, 20, 150);

	private static Color LimeWarningColor = new Color(156, byte.MaxValue, 0, 100);

	private static Color MarkerColor = new Color(byte.MaxValue, 247, 17, 150);

	private static Color FaintOverlayColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 25);

	private static Color GridHighlightColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 75);

	[Serializable]
	private sealed class PredicateCache
	{
		public static readonly PredicateCache Instance;

		public static Predicate<HitObject> TimedObjectFilter;

		public static Predicate<StoryboardObject> ElementSelector;

		public static Predicate<StoryboardObject> SpriteElementSelector;

		public static Predicate<BeatmapEntry> AnimationSelector;

		public static Predicate<Transformation> TransformationSelector;

		public static Action<HitObject> TimedObjectAction;

		public static Predicate<BeatmapEntry> ActiveAnimationSelector;

		public static Predicate<BeatmapEntry> LoopingAnimationSelector;

		public static Action<BeatmapEntry> AnimationAction;

		static PredicateCache()
		{
			Instance = new PredicateCache();
		}

		/// <summary>
		/// True only when the object ends strictly after the current audio time, read through
		/// Clock&lt;int&gt;.
		/// </summary>
		internal bool EndsAfterLimit(HitObject a)
		{
			return a.EndTime > Clock<int>.Read(AudioEngine.CurrentTime);
		}

		internal bool IsAnimatedElement(StoryboardObject a)
		{
			return a is StoryboardVideo;
		}

		internal bool IsSpriteElement(StoryboardObject a)
		{
			return a.Kind == ElementKind.Sprite;
		}

		internal bool HasDefaultKind(BeatmapEntry a)
		{
			// Matches entries whose FullTitle equals that of the currently selected library entry.
			return a.FullTitle == BeatmapLibrary.SelectedBeatmapEntry.FullTitle;
		}

		internal bool IsScaleTransformation(Transformation a)
		{
			return a.Type == osu.Graphics.Sprites.TransformationType.Scale;
		}

		internal void ResetTimedObject(HitObject a)
		{
			a.ResetState();
		}

		internal bool IsAvailableStandard(BeatmapEntry a)
		{
			return !a.IsWidescreen && a.IsAvailable;
		}

		internal bool IsLockedAnimation(BeatmapEntry a)
		{
			return a.IsWidescreen;
		}

		internal void ReleaseAnimation(BeatmapEntry a)
		{
			BeatmapLibrary.RemoveBeatmap(a);
		}
	}

	private sealed class StartTimeFilter
	{
		public int Time;

		internal bool Matches(HitObject a)
		{
			// Strictly later: an object starting exactly at Time is excluded.
			return a.StartTime > Time;
		}
	}

	private sealed class GapPair
	{
		public int MinimumTime;

		public int MaximumTime;

		internal bool IsWithinRange(BreakPeriod a)
		{
			// Bounds are inclusive; with range 1000–2000, a break 500–1500 matches through its
			// end, but one spanning 500–2500 matches neither test.
			return a.StartTime >= MinimumTime && a.StartTime <= MaximumTime || a.EndTime >= MinimumTime && a.EndTime <= MaximumTime;
		}
	}
}
