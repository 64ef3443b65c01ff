/*
 * Holds one sprite's texture, placement, colour and opacity, plus a list of timed Transformation
 * entries that the fade, move and colour methods replace by kind. Most of these methods first
 * remove existing entries of the same kind while holding SpriteManager3.SyncLock. They then add a
 * new entry timed from GameHost.GetTime(Origin); a zero duration sets the value directly instead.
 * The loop, pending and repeat lists are copied into the main list as entries tagged 1, shifted by
 * a base time from SpriteManager3.GetDepth. An owned texture is disposed when it is replaced or on
 * Dispose, and LoadStateChanged reports the new state.
 */
using System;

internal partial class AnimatedSprite2 : IDisposable, IComparable<AnimatedSprite2>
{
	internal bool isCulled;

	internal bool isFlipped;

	internal bool isActive;

	internal bool isDetached;

	/// <summary>
	/// TriggerCompleted restarts this at GameHost.Time with its old length and adds it if it is not
	/// already in the list.
	/// </summary>
	internal Transformation PendingTransformation;

	/// <summary>
	/// Passed to GameHost.GetTime to time every new entry the fade, move and colour methods add.
	/// </summary>
	internal RestartTarget Origin;

	internal bool isClipped;

	internal global::Microsoft.Xna.Framework.Graphics.Color displayColour;

	internal global::Microsoft.Xna.Framework.Vector2 Position;

	internal global::Microsoft.Xna.Framework.Vector2 Offset;

	internal float rotation;

	internal float scaleValue;

	/// <summary>
	/// Receives the constructors' scale argument, and Clone passes it back in that same position.
	/// </summary>
	internal float DrawDepth;

	internal bool isHidden;

	/// <summary>
	/// When true, the Texture setter and Dispose dispose the current texture; no constructor here
	/// sets it.
	/// </summary>
	internal bool ownsTexture;

	internal int layoutHeight;

	internal int offsetX;

	internal int offsetY;

	internal int layoutWidth;

	internal bool isInteractive;

	internal FieldType LayoutMode;

	internal int textureHeight;

	/// <summary>
	/// Both Apply methods clone this, give it the sprite's current values as its start, and run it
	/// from the base time for its Duration.
	/// </summary>
	internal Transformation LoopTransformation;

	internal bool isTransformationEnabled = true;

	/// <summary>
	/// Read through a List&lt;Transformation&gt; view everywhere except AddTriggerTransformations,
	/// which uses AddInPlace.
	/// </summary>
	internal osu_common.Helpers.pList<Transformation> transformations = new osu_common.Helpers.pList<Transformation>();

	/// <summary>
	/// Start and end times here are offsets, and ApplyLoopTransformations adds the base time to
	/// each copy.
	/// </summary>
	internal global::System.Collections.Generic.List<Transformation> pendingTransformations;

	/// <summary>
	/// Offsets like pendingTransformations, but ApplyRepeatTransformations does not clear other
	/// entries of the same type before adding them.
	/// </summary>
	internal global::System.Collections.Generic.List<Transformation> repeatTransformations;

	internal int sequenceDuration;

	internal bool hasAnimations;

	internal bool isReversed;

	internal bool isLooping;

	internal global::Microsoft.Xna.Framework.Vector2 layoutOffset;

	private string text;

	internal SkinTexture Sprite;

	internal bool isFinishedFlag;

	/// <summary>
	/// RefreshTriggers rebuilds the FromTrigger entries from these, and Clone copies each one.
	/// </summary>
	internal global::System.Collections.Generic.List<TriggerEvent> Triggers;

	/// <summary>
	/// Pixel origin that UpdateOrigin computes from Anchor and the texture size; text kinds keep
	/// whatever value they set.
	/// </summary>
	internal global::Microsoft.Xna.Framework.Vector2 Origin2;

	internal Anchor Anchor;

	internal int depth;

	internal FloatRectangle BlendMode;

	internal bool isScreenSpace;

	internal global::Microsoft.Xna.Framework.Graphics.SpriteEffects FlipEffects;

	internal global::Microsoft.Xna.Framework.Graphics.Color Colour;

	internal global::Microsoft.Xna.Framework.Vector2 InitialPosition;

	internal object Tag;

	internal global::Microsoft.Xna.Framework.Vector2 Scale = global::Microsoft.Xna.Framework.Vector2.One;

	internal int Lifetime;

	internal bool hasTextChanged;

	internal string assetName;

	internal bool isPixelSnapped;

	internal LayerElementType Kind;

	internal bool isCulledOnScreen;

	internal bool isTransformsStarted;

	internal int textureWidth;

	/// <summary>
	/// Starts at the colour's alpha divided by 255, and fade entries are created starting from this
	/// value.
	/// </summary>
	public float Opacity;

	public global::Microsoft.Xna.Framework.Graphics.SpriteEffects DrawEffects;

	/// <summary>
	/// Same value ChangeColourFromMarker uses to tag and later find its colour entry.
	/// </summary>
	internal const int ColourMarker = 51458;

	internal bool isDrawing;

	public bool IsSelected;

	/// <summary>
	/// In the two snap-right layout modes, X is measured from the right edge: with ScaledWidth 640
	/// and Position.X 40, the result is (600, Y).
	/// </summary>
	internal global::Microsoft.Xna.Framework.Vector2 SnappedPosition
	{
		get
		{
			if (LayoutMode == FieldType.StandardSnapRight || LayoutMode == FieldType.StandardNoScaleSnapRight)
			{
				return new global::Microsoft.Xna.Framework.Vector2(GameHost.ScaledWidth - Position.X, Position.Y);
			}
			return Position;
		}
	}

	/// <summary>
	/// Turns the integer coordinates into a Vector2 and uses scale 1, no flip and white.
	/// </summary>
	internal AnimatedSprite2(SkinTexture texture, FieldType layoutMode, Anchor anchor, RestartTarget origin, int x, int y) : this(texture, layoutMode, anchor, origin, new global::Microsoft.Xna.Framework.Vector2((float)x, (float)y), 1f, false, global::Microsoft.Xna.Framework.Graphics.Color.White)
	{
	}

	internal AnimatedSprite2(SkinTexture texture, FieldType layoutMode, Anchor anchor, RestartTarget origin, global::Microsoft.Xna.Framework.Vector2 position) : this(texture, layoutMode, anchor, origin, position, 1f, false, global::Microsoft.Xna.Framework.Graphics.Color.White)
	{
	}

	/// <summary>
	/// Uses FieldType.Standard and RestartTarget.Game as defaults; the next overload also uses
	/// Anchor.TopLeft.
	/// </summary>
	internal AnimatedSprite2(SkinTexture texture, Anchor anchor, global::Microsoft.Xna.Framework.Vector2 position, float scale, bool flipped, global::Microsoft.Xna.Framework.Graphics.Color colour) : this(texture, FieldType.Standard, anchor, RestartTarget.Game, position, scale, flipped, colour, null)
	{
	}

	internal AnimatedSprite2(SkinTexture texture, global::Microsoft.Xna.Framework.Vector2 position, float scale, bool flipped, global::Microsoft.Xna.Framework.Graphics.Color colour) : this(texture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, scale, flipped, colour, null)
	{
	}

	internal AnimatedSprite2(SkinTexture texture, FieldType layoutMode, Anchor anchor, RestartTarget origin, global::Microsoft.Xna.Framework.Vector2 position, float scale, bool flipped, global::Microsoft.Xna.Framework.Graphics.Color colour) : this(texture, layoutMode, anchor, origin, position, scale, flipped, colour, null)
	{
	}

	/// <summary>
	/// Sprite and Anchor are set before UpdateTextureSize and UpdateOrigin, because the origin is
	/// computed from the texture size and the anchor.
	/// </summary>
	internal AnimatedSprite2(SkinTexture texture, FieldType layoutMode, Anchor anchor, RestartTarget origin, global::Microsoft.Xna.Framework.Vector2 position, float scale, bool flipped, global::Microsoft.Xna.Framework.Graphics.Color colour, object tag)
	{
		Sprite = texture;
		Anchor = anchor;
		UpdateTextureSize();
		UpdateOrigin();
		Origin = origin;
		Position = position;
		InitialPosition = Position;
		scaleValue = 1f;
		DrawDepth = scale;
		isFlipped = flipped;
		LayoutMode = layoutMode;
		// An alpha of 128 gives Opacity 128/255, about 0.502.
		Opacity = colour.A / 255f;
		Colour = colour;
		Tag = tag;
	}

	/// <summary>
	/// Resolves the texture by name through SkinManager.LoadTexture and then runs the full
	/// constructor; ownsTexture stays false.
	/// </summary>
	internal AnimatedSprite2(string textureName, FieldType layoutMode, Anchor anchor, RestartTarget origin, global::Microsoft.Xna.Framework.Vector2 position, float scale, bool flipped, global::Microsoft.Xna.Framework.Graphics.Color colour, object tag) : this(SkinManager.LoadTexture(textureName, true, false, true, osu_common.SkinSource.All), layoutMode, anchor, origin, position, scale, flipped, colour, tag)
	{
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public virtual string ToString2()
	{
		// Joins asset name, X, Y and opacity as a percentage rounded to one decimal, using
		// separator strings from Module1. For example, 0.4567 shows as 45.7. Without a texture it
		// falls back to the base ToString.
		if (Sprite != null)
		{
			return Sprite.AssetName + Module1.rx<string>(-1266067280) + Position.X.ToString() + Module1.sa<string>(-2027708547) + Position.Y.ToString() + Module1.rw<string>(1720188609) + System.Math.Round((double)(Opacity * 100f), 1).ToString() + Module1.ry<string>(-1855889166);
		}
		return base.ToString();
	}

	internal bool IsFinished
	{
		get
		{
			return finished;
		}
		// Raises Reset when set to true and Updated when set to false. Either way it fires even if
		// the value did not change, with null event args.
		set
		{
			finished = value;
			EventHandler handler = value ? Reset : Updated;
			if (handler != null)
			{
				handler(this, null);
			}
		}
	}

	internal bool IsAnimating
	{
		get
		{
			// The value GetDepth returns for this sprite serves as the current time; the property
			// is true while any entry ends after it.
			int time = SpriteManager3.GetDepth(this);
			return ((global::System.Collections.Generic.List<Transformation>)transformations).Exists((Transformation t) => t.EndTime > time);
		}
	}

	internal virtual string Text
	{
		get
		{
			return text;
		}
		set
		{
			// hasTextChanged is only raised here and never cleared, so the flag marks any real
			// change since whoever last reset it.
			if (text == value)
			{
				return;
			}
			hasTextChanged = true;
			text = value;
		}
	}

	internal virtual SkinTexture Texture
	{
		get
		{
			return Sprite;
		}
		set
		{
			// The check compares references, so assigning the same texture again neither disposes
			// it nor raises the event.
			if ((object)value == (object)Sprite)
			{
				return;
			}
			if (Sprite != null && ownsTexture)
			{
				Sprite.Dispose();
			}
			Sprite = value;
			UpdateTextureSize();
			UpdateOrigin();
			// The sender is a boxed bool that is true when a texture is now set, and the event
			// args are null.
			if (LoadStateChanged != null)
			{
				LoadStateChanged(value != null, null);
			}
		}
	}

	internal bool HasMatchingAlpha
	{
		get
		{
			// Compares only the alpha channel of displayColour against Colour.
			return displayColour.A == Colour.A;
		}
	}

	/// <summary>
	/// Both sprites must have at least one transformation, because index 0 is read without a count
	/// check. The order is by that first entry's StartTime.
	/// </summary>
	public int CompareTo(AnimatedSprite2 other)
	{
		return ((global::System.Collections.Generic.List<Transformation>)transformations)[0].StartTime.CompareTo(((global::System.Collections.Generic.List<Transformation>)other.transformations)[0].StartTime);
	}

	~AnimatedSprite2()
	{
		// Dispose(bool) returns at once for true, so finalization releases nothing.
		Dispose(true);
	}

	public virtual void Dispose()
	{
		GC.SuppressFinalize(this);
		// Passing false lets the release run; finalization is suppressed first so the finalizer
		// does not run later.
		Dispose(false);
	}

	/// <summary>
	/// Releases an owned texture and reports the unload. From the finalizer (finalizing) nothing
	/// is touched.
	/// </summary>
	protected virtual void Dispose(bool finalizing)
	{
		// With no texture there is nothing to dispose, and LoadStateChanged is not raised either.
		if (finalizing || Sprite == null)
		{
			return;
		}
		if (ownsTexture)
		{
			Sprite.Dispose();
		}
		if (LoadStateChanged != null)
		{
			LoadStateChanged(false, null);
		}
	}

	private void ApplyLoopTransformations()
	{
		// Base time for every copy made below.
		int startTime = SpriteManager3.GetDepth(this);
		if (LoopTransformation != null)
		{
			// Clears the earlier loop copy, which carries tag 1, before adding a fresh one.
			global::System.Object syncLock = SpriteManager3.SyncLock;
			bool lockTaken = false;
			try
			{
				global::System.Threading.Monitor.Enter(syncLock, ref lockTaken);
				((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsUnitMarker));
			}
			finally
			{
				if (lockTaken)
				{
					global::System.Threading.Monitor.Exit(syncLock);
				}
			}
			Transformation transformation = LoopTransformation.Clone();
			transformation.StartVector = Position;
			// Only fade, scale and rotation get a current float start value; other types keep the
			// cloned StartFloat. StartVector and StartColour are overwritten for every type.
			switch (LoopTransformation.Type)
			{
			case global::osu.Graphics.Sprites.TransformationType.Fade:
				transformation.StartFloat = Opacity;
				break;
			case global::osu.Graphics.Sprites.TransformationType.Scale:
				transformation.StartFloat = scaleValue;
				break;
			case global::osu.Graphics.Sprites.TransformationType.Rotation:
				transformation.StartFloat = rotation;
				break;
			}
			transformation.StartColour = Colour;
			int duration = LoopTransformation.Duration;
			transformation.StartTime = startTime;
			transformation.EndTime = startTime + duration;
			// Tag 1 marks entries this method and ApplyRepeatTransformations rebuild, so the next
			// call can remove them.
			transformation.TagNumeric = 1;
			((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
		}
		if (pendingTransformations != null)
		{
			// Clears every entry tagged 1 before the pending entries are added again.
			object obj = SpriteManager3.SyncLock;
			lock (obj)
			{
				((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.TagNumeric == 1);
			}
			bool first = true;
			foreach (Transformation pending in pendingTransformations)
			{
				KindMatcher matcher = new KindMatcher();
				matcher.template = pending.Clone();
				// Only the first pending entry removes existing entries of its type and starts
				// from the current state; later ones keep their own start values so they continue
				// a chain.
				if (first)
				{
					((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(matcher.MatchesKind));
					matcher.template.StartVector = Position;
					switch (matcher.template.Type)
					{
					case global::osu.Graphics.Sprites.TransformationType.Fade:
						matcher.template.StartFloat = Opacity;
						break;
					case global::osu.Graphics.Sprites.TransformationType.Scale:
						matcher.template.StartFloat = scaleValue;
						break;
					case global::osu.Graphics.Sprites.TransformationType.Rotation:
						matcher.template.StartFloat = rotation;
						break;
					}
					matcher.template.StartColour = Colour;
					first = false;
				}
				// Pending times are offsets from the base. A StartTime of 200 with a base of 1000
				// becomes 1200.
				matcher.template.StartTime += startTime;
				matcher.template.EndTime += startTime;
				matcher.template.TagNumeric = 1;
				((global::System.Collections.Generic.List<Transformation>)transformations).Add(matcher.template);
			}
		}
	}

	/// <summary>
	/// Same steps as ApplyLoopTransformations, but taken from repeatTransformations. For example,
	/// an entry at 0..500 with a base of 2000 becomes 2000..2500.
	/// </summary>
	private void ApplyRepeatTransformations()
	{
		int startTime = SpriteManager3.GetDepth(this);
		if (LoopTransformation != null)
		{
			global::System.Object syncLock = SpriteManager3.SyncLock;
			bool lockTaken = false;
			try
			{
				global::System.Threading.Monitor.Enter(syncLock, ref lockTaken);
				((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsSingleStep));
			}
			finally
			{
				if (lockTaken)
				{
					global::System.Threading.Monitor.Exit(syncLock);
				}
			}
			Transformation transformation = LoopTransformation.Clone();
			transformation.StartVector = Position;
			switch (LoopTransformation.Type)
			{
			case global::osu.Graphics.Sprites.TransformationType.Fade:
				transformation.StartFloat = Opacity;
				break;
			case global::osu.Graphics.Sprites.TransformationType.Scale:
				transformation.StartFloat = scaleValue;
				break;
			case global::osu.Graphics.Sprites.TransformationType.Rotation:
				transformation.StartFloat = rotation;
				break;
			}
			transformation.StartColour = Colour;
			int duration = LoopTransformation.Duration;
			transformation.StartTime = startTime;
			transformation.EndTime = startTime + duration;
			transformation.TagNumeric = 1;
			((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
		}
		if (repeatTransformations != null)
		{
			object obj = SpriteManager3.SyncLock;
			lock (obj)
			{
				((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.TagNumeric == 1);
			}
			bool first = true;
			foreach (Transformation repeat in repeatTransformations)
			{
				Transformation copy = repeat.Clone();
				// Unlike the pending case, the first copy does not remove other entries of its
				// type; it only takes the current state as its start.
				if (first)
				{
					copy.StartVector = Position;
					switch (copy.Type)
					{
					case global::osu.Graphics.Sprites.TransformationType.Fade:
						copy.StartFloat = Opacity;
						break;
					case global::osu.Graphics.Sprites.TransformationType.Scale:
						copy.StartFloat = scaleValue;
						break;
					case global::osu.Graphics.Sprites.TransformationType.Rotation:
						copy.StartFloat = rotation;
						break;
					}
					copy.StartColour = Colour;
					first = false;
				}
				copy.StartTime += startTime;
				copy.EndTime += startTime;
				copy.TagNumeric = 1;
				((global::System.Collections.Generic.List<Transformation>)transformations).Add(copy);
			}
		}
	}

	internal void UpdateTextureSize()
	{
		// Without a texture the previous texture size is kept. The layout size is then reset to it
		// and both offsets are zeroed.
		if (Sprite != null)
		{
			textureWidth = Sprite.Width;
			textureHeight = Sprite.Height;
		}
		layoutWidth = textureWidth;
		layoutHeight = textureHeight;
		offsetY = 0;
		offsetX = 0;
	}

	internal void UpdateOrigin()
	{
		// Text kinds return early, so Origin2 keeps whatever value it already had.
		if (Kind == LayerElementType.NativeText || Kind == LayerElementType.SpriteText)
		{
			return;
		}
		switch (Anchor)
		{
		case Anchor.TopLeft:
			Origin2 = global::Microsoft.Xna.Framework.Vector2.Zero;
			return;
		case Anchor.Centre:
			// The halves use integer division, so a width of 65 gives an origin X of 32.
			Origin2 = new global::Microsoft.Xna.Framework.Vector2((float)(textureWidth / 2), (float)(textureHeight / 2));
			return;
		case Anchor.TopCentre:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2((float)(textureWidth / 2), 0f);
			return;
		case Anchor.CentreLeft:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2(0f, (float)(textureHeight / 2));
			return;
		case Anchor.CentreRight:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2((float)textureWidth, (float)(textureHeight / 2));
			return;
		case Anchor.BottomCentre:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2((float)(textureWidth / 2), (float)textureHeight);
			return;
		case Anchor.BottomLeft:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2(0f, (float)textureHeight);
			return;
		case Anchor.BottomRight:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2((float)textureWidth, (float)textureHeight);
			return;
		case Anchor.TopRight:
			Origin2 = new global::Microsoft.Xna.Framework.Vector2((float)textureWidth, 0f);
			return;
		// Any other anchor value leaves Origin2 unchanged.
		default:
			return;
		}
	}

	internal void RefreshTriggers()
	{
		// With no triggers, the existing trigger entries are left in place.
		if (Triggers == null || Triggers.Count == 0)
		{
			return;
		}
		((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.FromTrigger);
		foreach (TriggerEvent trigger in Triggers)
		{
			AddTriggerTransformations(trigger);
		}
	}

	internal void AddTriggerTransformations(TriggerEvent trigger)
	{
		// A null list adds nothing. Entries are added exactly as GetTransformations returns them,
		// with no clone taken here.
		global::System.Collections.Generic.List<Transformation> list = trigger.GetTransformations();
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			Transformation transformation = list[i];
			transformations.AddInPlace(transformation);
		}
	}

	internal void FadeIn(int duration)
	{
		int count = ((global::System.Collections.Generic.List<Transformation>)transformations).Count;
		// Returns early when nothing is running and the sprite is already fully opaque, or when
		// the only entry is already a fade to 1 with this duration.
		if (count == 0 && Opacity == 1f)
		{
			return;
		}
		if (count == 1)
		{
			Transformation existing = ((global::System.Collections.Generic.List<Transformation>)transformations)[0];
			if (existing.Type == global::osu.Graphics.Sprites.TransformationType.Fade && existing.EndFloat == 1f && existing.EndTime - existing.StartTime == duration)
			{
				return;
			}
		}
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.Type == global::osu.Graphics.Sprites.TransformationType.Fade);
		}
		// 1.401298E-45 is the smallest positive float, so this means Opacity is already 1; the old
		// fades have already been removed and nothing new is added.
		if (1f - Opacity < 1.401298E-45f)
		{
			return;
		}
		if (duration == 0)
		{
			Opacity = 1f;
			return;
		}
		// The target is the colour's alpha over 255, or 1 if the alpha is 0. The start is one
		// frame's elapsed time before now: with time 10000, ElapsedTime 16 and duration 300, the
		// entry runs 9984..10300.
		Transformation transformation = new Transformation(global::osu.Graphics.Sprites.TransformationType.Fade, Opacity, (Colour.A != 0) ? ((float)Colour.A / 255f) : 1f, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration);
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	/// <summary>
	/// No early exits: the fade always starts from 0, whatever the current opacity.
	/// </summary>
	internal void FadeInFromZero(int duration)
	{
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsFadeTransform));
		}
		Transformation transformation = new Transformation(global::osu.Graphics.Sprites.TransformationType.Fade, 0f, (Colour.A != 0) ? ((float)Colour.A / 255f) : 1f, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration);
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	internal void FadeOut(int duration)
	{
		// Mirrors FadeIn with target 0: it returns early for an idle transparent sprite or an
		// identical single fade-out.
		int count = ((global::System.Collections.Generic.List<Transformation>)transformations).Count;
		if (count == 0 && Opacity == 0f)
		{
			return;
		}
		if (count == 1)
		{
			Transformation existing = ((global::System.Collections.Generic.List<Transformation>)transformations)[0];
			if (existing.Type == global::osu.Graphics.Sprites.TransformationType.Fade && existing.EndFloat == 0f && existing.EndTime - existing.StartTime == duration)
			{
				return;
			}
		}
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsFadeKind));
		}
		// Opacity already at 0 (below the smallest positive float) leaves no fade at all, because
		// the old ones were removed just above.
		if (Opacity < 1.401298E-45f)
		{
			return;
		}
		if (duration == 0)
		{
			Opacity = 0f;
			return;
		}
		Transformation transformation = new Transformation(global::osu.Graphics.Sprites.TransformationType.Fade, Opacity, 0f, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration);
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	/// <summary>
	/// Always runs from 1 to 0, whatever the current opacity.
	/// </summary>
	internal void FadeOutFromOne(int duration)
	{
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.Type == global::osu.Graphics.Sprites.TransformationType.Fade);
		}
		Transformation transformation = new Transformation(global::osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration);
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	internal void MoveTo(global::Microsoft.Xna.Framework.Vector2 destination, int duration)
	{
		MoveToWithEasing(destination, duration, FadeDirection.None);
	}

	internal void MoveToWithEasing(global::Microsoft.Xna.Framework.Vector2 destination, int duration, FadeDirection easing)
	{
		object syncLock = SpriteManager3.SyncLock;
		// Entries whose Type shares any bit with Movement are removed even when the method then
		// returns without adding one.
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsMovementKind));
		}
		if (destination == Position)
		{
			return;
		}
		if (duration == 0)
		{
			Position = destination;
			return;
		}
		// Backs the start up by at least 1 ms: an ElapsedTime of 0.4 gives now-1, and an
		// ElapsedTime of 16.7 gives now-16.
		Transformation transformation = new Transformation(Position, destination, GameHost.GetTime(Origin) - (int)global::System.Math.Max(1d, GameHost.ElapsedTime), GameHost.GetTime(Origin) + duration);
		transformation.Easing = easing;
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	internal void MoveBy(global::Microsoft.Xna.Framework.Vector2 distance, int duration)
	{
		// Jumps to the end of the previous MoveBy entry, so chained calls add up. From (0,0), two
		// quick moves of (10,0) put Position at (10,0) and then target (20,0).
		Transformation marker = ((global::System.Collections.Generic.List<Transformation>)transformations).Find(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsMoveMarker));
		if (marker != null)
		{
			Position = marker.EndVector;
		}
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsMovementKindOther));
		}
		// Starts exactly at now, not backed up by ElapsedTime.
		Transformation transformation = new Transformation(Position, Position + distance, GameHost.GetTime(Origin), GameHost.GetTime(Origin) + duration);
		// Tag 12585 lets the next MoveBy find this entry through IsMoveMarker.
		transformation.TagNumeric = 12585;
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	/// <summary>
	/// Unlike MoveBy, this does not jump to a previous target; it starts from the current Position
	/// and adds no tag.
	/// </summary>
	internal void MoveByWithEasing(global::Microsoft.Xna.Framework.Vector2 distance, int duration, FadeDirection easing)
	{
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll(new global::System.Predicate<Transformation>(PredicateCache.Instance.IsMovementKindLast));
		}
		Transformation transformation = new Transformation(Position, Position + distance, GameHost.GetTime(Origin), GameHost.GetTime(Origin) + duration);
		transformation.Easing = easing;
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	/// <summary>
	/// Shifts every entry, including trigger entries, with no lock taken. An offset of -500 turns
	/// 1000..1500 into 500..1000.
	/// </summary>
	internal void ShiftTime(int offset)
	{
		if (offset == 0)
		{
			return;
		}
		foreach (Transformation transformation in (global::System.Collections.Generic.List<Transformation>)transformations)
		{
			transformation.StartTime += offset;
			transformation.EndTime += offset;
		}
	}

	internal void TriggerCompleted()
	{
		// Completed is raised first, then the pending entry is restarted with the same length,
		// based on GameHost.Time rather than GetTime(Origin).
		if (Completed != null)
		{
			Completed(this, null);
		}
		if (PendingTransformation != null)
		{
			int duration = PendingTransformation.EndTime - PendingTransformation.StartTime;
			PendingTransformation.StartTime = GameHost.Time;
			PendingTransformation.EndTime = GameHost.Time + duration;
			if (!((global::System.Collections.Generic.List<Transformation>)transformations).Contains(PendingTransformation))
			{
				((global::System.Collections.Generic.List<Transformation>)transformations).Add(PendingTransformation);
			}
		}
	}

	internal event global::System.EventHandler Completed;

	internal event global::System.EventHandler Reset;

	internal event global::System.EventHandler Updated;

	/// <summary>
	/// Raised when the texture is set or released; the sender is the new state as a boxed bool
	/// (false: no texture any more).
	/// </summary>
	internal event global::System.EventHandler LoadStateChanged;

	/// <summary>
	/// Goes through ChangeColour without force, so an unchanged colour on an idle sprite is
	/// skipped.
	/// </summary>
	internal void FadeColourTo(global::Microsoft.Xna.Framework.Graphics.Color colour, int duration)
	{
		ChangeColour(colour, duration, false);
	}

	internal void ChangeColour(global::Microsoft.Xna.Framework.Graphics.Color colour, int duration, bool force)
	{
		// Skips only when not forced, the colour is unchanged and no entries run at all; otherwise
		// every colour entry is replaced.
		if (!force && Colour == colour && ((global::System.Collections.Generic.List<Transformation>)transformations).Count == 0)
		{
			return;
		}
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.Type == global::osu.Graphics.Sprites.TransformationType.Colour);
		}
		if (duration == 0)
		{
			Colour = colour;
			return;
		}
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(new Transformation(Colour, colour, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration));
	}

	/// <summary>
	/// Runs from the given colour to the end colour of a previous entry with tag 51458, or to the
	/// current Colour if there is none. Starting from white, a call with red fades red to white,
	/// and a second call during that still ends at white.
	/// </summary>
	internal void ChangeColourFromMarker(global::Microsoft.Xna.Framework.Graphics.Color colour, int duration)
	{
		if (Colour == colour)
		{
			return;
		}
		global::Microsoft.Xna.Framework.Graphics.Color endColour = Colour;
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			Transformation marker = ((global::System.Collections.Generic.List<Transformation>)transformations).Find((Transformation t) => t.TagNumeric == 51458);
			if (marker != null)
			{
				endColour = marker.EndColour;
			}
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.Type == global::osu.Graphics.Sprites.TransformationType.Colour);
		}
		Transformation transformation = new Transformation(colour, endColour, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration);
		transformation.TagNumeric = 51458;
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	/// <summary>
	/// Base version adds no offset.
	/// </summary>
	internal virtual global::Microsoft.Xna.Framework.Vector2 GetInitialOffset()
	{
		return global::Microsoft.Xna.Framework.Vector2.Zero;
	}

	public virtual AnimatedSprite2 Clone()
	{
		// The constructor receives InitialPosition, and the current Position is copied in
		// afterwards. Opacity comes from Colour's alpha, not from this sprite's Opacity.
		// ownsTexture stays false, so disposing the clone leaves the shared texture alone.
		AnimatedSprite2 clone = new AnimatedSprite2(Texture, LayoutMode, Anchor, Origin, InitialPosition, DrawDepth, isFlipped, Colour, Tag);
		clone.Origin2 = Origin2;
		clone.Position = Position;
		clone.offsetX = offsetX;
		clone.offsetY = offsetY;
		clone.layoutWidth = layoutWidth;
		clone.layoutHeight = layoutHeight;
		clone.isCulledOnScreen = isCulledOnScreen;
		clone.Scale = Scale;
		clone.scaleValue = scaleValue;
		foreach (Transformation transformation in (global::System.Collections.Generic.List<Transformation>)transformations)
		{
			// Trigger entries are skipped because the triggers are cloned below and
			// RefreshTriggers can rebuild those entries.
			if (!transformation.FromTrigger)
			{
				((global::System.Collections.Generic.List<Transformation>)clone.transformations).Add(transformation.Clone());
			}
		}
		if (Triggers != null)
		{
			clone.Triggers = new global::System.Collections.Generic.List<TriggerEvent>(Triggers.Count);
			foreach (TriggerEvent trigger in Triggers)
			{
				((global::System.Collections.Generic.List<TriggerEvent>)clone.Triggers).Add(trigger.Clone());
			}
		}
		return clone;
	}

	public void FadeTo(float opacity, int duration, FadeDirection easing = FadeDirection.None)
	{
		// The only early exit before removal is a single fade that already has this target and
		// duration.
		if (((global::System.Collections.Generic.List<Transformation>)transformations).Count == 1)
		{
			Transformation existing = ((global::System.Collections.Generic.List<Transformation>)transformations)[0];
			if (existing.Type == global::osu.Graphics.Sprites.TransformationType.Fade && existing.EndFloat == opacity && existing.EndTime - existing.StartTime == duration)
			{
				return;
			}
		}
		object syncLock = SpriteManager3.SyncLock;
		lock (syncLock)
		{
			((global::System.Collections.Generic.List<Transformation>)transformations).RemoveAll((Transformation t) => t.Type == global::osu.Graphics.Sprites.TransformationType.Fade);
		}
		// Compares against the unscaled opacity, while the entry's target below is scaled by the
		// colour's alpha.
		if (Opacity == opacity)
		{
			return;
		}
		// With alpha 255 and opacity 0.5 the target is 0.5; with alpha 128 it is about 0.251; with
		// alpha 0 the opacity is used as is.
		Transformation transformation = new Transformation(global::osu.Graphics.Sprites.TransformationType.Fade, Opacity, (Colour.A != 0) ? ((float)Colour.A / 255f * opacity) : opacity, GameHost.GetTime(Origin) - (int)GameHost.ElapsedTime, GameHost.GetTime(Origin) + duration);
		transformation.Easing = easing;
		((global::System.Collections.Generic.List<Transformation>)transformations).Add(transformation);
	}

	internal void ClearOnCompleted()
	{
		// Drops every subscriber at once, not just one.
		Completed = null;
	}

	public event global::System.EventHandler Removed;

	internal void FadeOutImmediately()
	{
		// Subject to FadeOut's early exits; otherwise it removes all fades and sets Opacity to 0
		// directly.
		FadeOut(0);
	}

	internal void FadeInImmediately()
	{
		// Subject to FadeIn's early exits; otherwise it removes all fades and sets Opacity to 1
		// directly.
		FadeIn(0);
	}

	private bool finished;

	/// <summary>
	/// A single shared instance supplies the predicates used with RemoveAll and Find. IsUnitMarker
	/// and IsSingleStep both test for tag 1, and the three movement predicates test the same
	/// Movement bits.
	/// </summary>
	[Serializable]
	private sealed class PredicateCache
	{
		public static readonly PredicateCache Instance = new PredicateCache();

		internal bool IsUnitMarker(Transformation transformation)
		{
			return transformation.TagNumeric == 1;
		}

		internal bool IsSingleStep(Transformation transformation)
		{
			return transformation.TagNumeric == 1;
		}

		internal bool IsFadeTransform(Transformation transformation)
		{
			return transformation.Type == global::osu.Graphics.Sprites.TransformationType.Fade;
		}

		internal bool IsFadeKind(Transformation transformation)
		{
			return transformation.Type == global::osu.Graphics.Sprites.TransformationType.Fade;
		}

		internal bool IsMovementKind(Transformation transformation)
		{
			// True when the Type shares any bit with Movement.
			return (transformation.Type & global::osu.Graphics.Sprites.TransformationType.Movement) > global::osu.Graphics.Sprites.TransformationType.None;
		}

		internal bool IsMoveMarker(Transformation transformation)
		{
			return transformation.TagNumeric == 12585;
		}

		internal bool IsMovementKindOther(Transformation transformation)
		{
			return (transformation.Type & global::osu.Graphics.Sprites.TransformationType.Movement) > global::osu.Graphics.Sprites.TransformationType.None;
		}

		internal bool IsMovementKindLast(Transformation transformation)
		{
			return (transformation.Type & global::osu.Graphics.Sprites.TransformationType.Movement) > global::osu.Graphics.Sprites.TransformationType.None;
		}
	}

	/// <summary>
	/// Holds a copy of the first pending entry, so RemoveAll can drop entries of that same Type.
	/// </summary>
	private sealed class KindMatcher
	{
		internal bool MatchesKind(Transformation transformation)
		{
			return transformation.Type == this.template.Type;
		}

		public Transformation template;
	}
}
