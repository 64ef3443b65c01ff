/*
 * Models a single-time hit object and builds all of its sprites and their timed transformations up
 * front, in the constructor. The constructor collects preempt, combo and sound flags. It reloads
 * the static skin textures shared by every instance when they are missing, disposed or named for
 * another texture. It then creates an approach ring, a body, an animated overlay and a
 * combo-number sprite, each with a fade-in keyed to the start time. Later calls rewrite those same
 * transformation lists: OnJudged replaces them with a hit burst or clears them, SetStartTime
 * shifts them, and ApplyColour recolours the body and ring.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics;
using osu.Graphics.Notifications;
using osu.Graphics.Primitives;
using osu.Graphics.Skinning;
using osu.Graphics.Sprites;
using osu_common;
using osu.Audio;
using osu.Input;
using osu.Input.Handlers;
using osu.GameplayElements;
using osu.GameplayElements.HitObjects;
using osu.GameModes.Play;
using osu.GameplayElements.Beatmaps;
using osu.Graphics.Rendering;
using osu.Graphics.Renderers;
using osu.Helpers;
using osu.GameModes.Play.Rulesets.Osu;
using osu.GameModes.Edit;
using System.Linq;
internal class HitCircle : HitJudgementBase
{
	/// <summary>
	/// Kept in step with ComboSprite's text by the ComboNumber setter, so that setter needs
	/// ComboSprite to exist already.
	/// </summary>
	private int comboNumber;

	private const float NumberScale = 0.8f;

	/// <summary>
	/// Static and shared by every instance; the constructor reloads this and the three below
	/// together.
	/// </summary>
	private static SkinTexture approachTexture;

	private static SkinTexture bodyTexture;

	private static SkinTexture labelTexture;

	private static SkinTexture[] arrowTextures;

	public override int ComboNumber
	{
		get
		{
			return this.comboNumber;
		}
		set
		{
			// Only positive numbers are shown, for example 3 → "3"; zero or a negative value
			// leaves the text empty.
			if (value > 0)
			{
				this.ComboSprite.Text = value.ToString();
			}
			else
			{
				this.ComboSprite.Text = string.Empty;
			}
			this.comboNumber = value;
		}
	}

	public override Vector2 EndPosition
	{
		get
		{
			// A circle has no duration, so its end is its own position and the setter ignores the
			// value.
			return this.Position;
		}
		set
		{
		}
	}

	/// <summary>
	/// Holds the last editor colour transformation so ApplyColour can remove it before adding a new
	/// one, keeping at most one on the body.
	/// </summary>
	private Transformation editorColourTransform;

	internal virtual string TextureName
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Module1.rx<string>(-1097726443);
		}
	}

	internal AnimatedSprite2 CircleSprite;

	internal AnimatedSprite2 BodySprite;

	internal AnimatedSprite Arrow;

	internal AnimatedSprite2 ComboSprite;

	internal AnimatedSprite2 LabelSprite;

	internal HitCircle(Vector2 a, int b, bool newCombo) : this(a, b, newCombo, false, false, false, 0)
	{
	}

	/// <summary>
	/// Splits the flag set into three booleans, for example Whistle|Clap → h true, k false, s true;
	/// other flags are dropped.
	/// </summary>
	internal HitCircle(Vector2 a, int b, bool newCombo, HitObjectSoundType hitSoundType, int combo) : this(a, b, newCombo, (hitSoundType & HitObjectSoundType.Whistle) > HitObjectSoundType.None, (hitSoundType & HitObjectSoundType.Finish) > HitObjectSoundType.None, (hitSoundType & HitObjectSoundType.Clap) > HitObjectSoundType.None, combo)
	{
	}

	protected override void OnDeselected(bool state)
	{
		base.OnDeselected(state);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal HitCircle(Vector2 a, int b, bool newCombo, bool h, bool k, bool s, int comboNumber)
	{
		this.Position = a;
		this.StartTime = b;
		this.EndTime = b;
		this.Type = HitObjectType.Circle;
		this.SoundType = HitObjectSoundType.None;
		this.SampleSet = SampleSet.None;
		this.SampleSetAdditions = SampleSet.None;
		// Preempt, the time before StartTime at which the object appears; every fade-in below
		// starts at b - num.
		int num = this.PreEmpt;
		if (newCombo)
		{
			this.Type |= HitObjectType.NewCombo;
			// The comboNumber argument is stored only for a new combo and is ignored otherwise.
			this.ComboOffset = comboNumber;
		}
		if (h)
		{
			this.SoundType |= HitObjectSoundType.Whistle;
		}
		if (k)
		{
			this.SoundType |= HitObjectSoundType.Finish;
		}
		if (s)
		{
			this.SoundType |= HitObjectSoundType.Clap;
		}
		// True when the Hidden mod is active; ActiveMods is checked for null first.
		bool flag = GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Hidden);
		Color color = Color.White;
		// A body texture loaded under another TextureName also forces a reload, so building an
		// instance whose TextureName differs from the last one reloads all four shared textures.
		if (approachTexture == null || bodyTexture == null || bodyTexture.IsDisposed || bodyTexture.AssetName != this.TextureName || approachTexture.IsDisposed)
		{
			approachTexture = SkinManager.LoadTexture(Module1.rz<string>(-160000032), true, false, true, SkinSource.All);
			bodyTexture = SkinManager.LoadTexture(this.TextureName, true, false, true, SkinSource.All);
			arrowTextures = SkinManager.LoadAnimation(this.TextureName + Module1.rz<string>(1443563705));
			labelTexture = SkinManager.LoadTexture(Module1.rw<string>(1929689918), true, false, true, SkinSource.All);
		}
		this.CircleSprite = new AnimatedSprite2(approachTexture, FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, this.Position, SpriteManager3.ComputeHighTint(this.StartTime - num), false, color);
		// Without skin fallback, or under Hidden, the ring is not drawn but still receives its
		// transformations below.
		if (this.UseSkinFallback && !flag)
		{
			this.SpriteCollection.Add(this.CircleSprite);
		}
		// The ring fades to 0.9 over twice FadeInTime, capped at the hit time: b=1000, num=600,
		// FadeInTime=400 → fades from 400 to min(1000, 1200)=1000.
		this.CircleSprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, b - num, Math.Min(b, b - num + BeatmapData.FadeInTime * 2)));
		// The ring shrinks from 4× to 1× across the whole preempt, meeting the body exactly at b.
		this.CircleSprite.transformations.Add(new Transformation(TransformationType.Scale, 4f, 1f, b - num, b));
		this.BodySprite = new AnimatedSprite2(bodyTexture, FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, this.Position, SpriteManager3.ComputeLowTint(this.StartTime), false, color);
		this.SpriteCollection.Add(this.BodySprite);
		this.BodySprite.Lifetime = 1;
		this.DimCollection.Add(this.BodySprite);
		// The offsets subtracted from StartTime for Arrow and ComboSprite swap with
		// OverlayAboveNumber (2 and 1, or 1 and 2).
		this.Arrow = new AnimatedSprite(arrowTextures, FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, this.Position, SpriteManager3.ComputeLowTint(this.StartTime - (BeatmapData.OverlayAboveNumber ? 2 : 1)), false, Color.White);
		this.Arrow.FrameDelay = 30d;
		this.SpriteCollection.Add(this.Arrow);
		this.DimCollection.Add(this.Arrow);
		this.ComboSprite = new TextSprite2(null, SkinManager.Current.FontHitCircle, SkinManager.Current.FontHitCircleOverlap, FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, this.Position, SpriteManager3.ComputeLowTint(this.StartTime - (BeatmapData.OverlayAboveNumber ? 1 : 2)), false, Color.White);
		// Same value as NumberScale.
		this.ComboSprite.scaleValue = 0.8f;
		// When false, the number stays out of the drawn and dimmed collections but still gets the
		// fades below.
		if (this.IsVisibleByDefault)
		{
			this.SpriteCollection.Add(this.ComboSprite);
			this.DimCollection.Add(this.ComboSprite);
		}

		Transformation tr;
		if (flag)
		{
			// Under Hidden the fade-in covers the first 40% of preempt: b=1000, num=600 → 400 to
			// 640.
			tr = new Transformation(TransformationType.Fade, 0f, 1f, b - num, b - (int)(num * 0.6));
		}
		else
		{
			tr = new Transformation(TransformationType.Fade, 0f, 1f, b - num, b - num + BeatmapData.FadeInTime);
		}
		// Each sprite gets its own clone rather than sharing one instance.
		this.BodySprite.transformations.Add(tr.Clone());
		this.Arrow.transformations.Add(tr.Clone());
		this.ComboSprite.transformations.Add(tr.Clone());
		// In the editor a label sprite is added, everything fades out over EditorFadeOutTime after
		// the hit, and the ring grows to 1.1 over 100 ms. The return skips the play-mode fade-out.
		if (GameHost.CurrentMode == GameMode.Edit)
		{
			this.LabelSprite = new AnimatedSprite2(labelTexture, FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Game, this.Position, SpriteManager3.ComputeLowTint(this.StartTime - 2), true, Color.TransparentWhite);
			this.SpriteCollection.Add(this.LabelSprite);
			tr = new Transformation(TransformationType.Fade, 1f, 0f, b, b + BeatmapData.EditorFadeOutTime);
			this.BodySprite.transformations.Add(tr.Clone());
			this.Arrow.transformations.Add(tr.Clone());
			this.ComboSprite.transformations.Add(tr.Clone());
			this.CircleSprite.transformations.Add(tr.Clone());
			this.CircleSprite.transformations.Add(new Transformation(TransformationType.Scale, 1f, 1.1f, b, b + 100));
			return;
		}
		if (flag)
		{
			// Under Hidden the body fades out from 60% to 30% of preempt before the hit (b=1000,
			// num=600 → 640 to 820), so it is gone before b; otherwise it fades across HitWindow50
			// after b.
			tr = new Transformation(TransformationType.Fade, 1f, 0f, b - (int)(num * 0.6), b - (int)(num * 0.3));
		}
		else
		{
			tr = new Transformation(TransformationType.Fade, 1f, 0f, b, b + BeatmapData.HitWindow50);
		}
		this.BodySprite.transformations.Add(tr.Clone());
		this.Arrow.transformations.Add(tr.Clone());
		this.ComboSprite.transformations.Add(tr.Clone());
	}

	/// <summary>
	/// Read from the base constructor, so an override runs before the subclass constructor body and
	/// cannot rely on fields that body assigns.
	/// </summary>
	protected virtual bool IsVisibleByDefault
	{
		get
		{
			return true;
		}
	}

	protected virtual bool UseSkinFallback
	{
		get
		{
			return true;
		}
	}

	internal override void OnComboCountSet(int endTime)
	{
		throw new Exception();
	}

	internal override HitObject Clone()
	{
		// Rebuilding through the constructor regenerates every transformation from StartTime;
		// colour, combo number and sample settings are then copied over.
		HitCircle result = new HitCircle(this.Position, this.StartTime, (this.Type & HitObjectType.NewCombo) > HitObjectType.None, (this.SoundType & HitObjectSoundType.Whistle) > HitObjectSoundType.None, (this.SoundType & HitObjectSoundType.Finish) > HitObjectSoundType.None, (this.SoundType & HitObjectSoundType.Clap) > HitObjectSoundType.None, this.ComboOffset);
		result.ApplyColour(this.Colour, true);
		result.ComboNumber = this.ComboNumber;
		result.CustomSampleIndex = this.CustomSampleIndex;
		result.SampleSet = this.SampleSet;
		result.SampleSetAdditions = this.SampleSetAdditions;
		return result;
	}

	internal override void SetPosition(Vector2 value)
	{
		this.Position = value;
		// Only drawn sprites move. A ring kept out of SpriteCollection keeps its old position.
		foreach (AnimatedSprite2 sprite in this.SpriteCollection)
		{
			sprite.Position = value;
		}
	}

	internal override void SetStartTime(int value)
	{
		// The delta moves every sprite's timeline, for example from 1000 to 1250 → each shifts by
		// 250.
		int num = value - this.StartTime;
		this.StartTime = value;
		this.EndTime = this.StartTime;
		this.CircleSprite.ShiftTime(num);
		this.BodySprite.ShiftTime(num);
		this.Arrow.ShiftTime(num);
		this.ComboSprite.ShiftTime(num);
		this.LabelSprite.ShiftTime(num);
	}

	internal override void FadeLabelIn()
	{
		this.LabelSprite.FadeIn(100);
	}

	internal override void FadeLabelOut()
	{
		this.LabelSprite.FadeOut(100);
	}

	internal override void OnJudged(bool keep)
	{
		if (keep)
		{
			// Burst at judgement time: with FadeOutTime=240 at time T, the scale eases 1.1→1.9
			// over T..T+168, then 1.9→2 over T+168..T+240, while alpha fades 1→0 over T..T+240.
			Transformation tr = new Transformation(TransformationType.Scale, 1.1f, 1.9f, GameHost.Time, (int)(GameHost.Time + BeatmapData.FadeOutTime * 0.7));
			tr.Easing = FadeDirection.In;
			Transformation tr2 = new Transformation(TransformationType.Scale, 1.9f, 2f, (int)(GameHost.Time + BeatmapData.FadeOutTime * 0.7), GameHost.Time + BeatmapData.FadeOutTime);
			Transformation tr3 = tr.Clone();
			// The number's burst is scaled by 0.8 to match its base scale: 0.88→1.52, then
			// 1.52→1.6.
			tr3.StartFloat *= 0.8f;
			tr3.EndFloat *= 0.8f;
			Transformation tr4 = tr2.Clone();
			tr4.StartFloat *= 0.8f;
			tr4.EndFloat *= 0.8f;
			Transformation tr5 = new Transformation(TransformationType.Fade, 1f, 0f, GameHost.Time, GameHost.Time + BeatmapData.FadeOutTime);
			this.BodySprite.transformations.Clear();
			// Origin switches to Game because the new times come from GameHost.Time rather than
			// beatmap audio time; the body and arrow share the same transformation instances.
			this.BodySprite.Origin = RestartTarget.Game;
			this.BodySprite.transformations.Add(tr);
			this.BodySprite.transformations.Add(tr2);
			this.BodySprite.transformations.Add(tr5);
			this.Arrow.transformations.Clear();
			this.Arrow.Origin = RestartTarget.Game;
			this.Arrow.transformations.Add(tr);
			this.Arrow.transformations.Add(tr2);
			this.Arrow.transformations.Add(tr5);
			this.ComboSprite.transformations.Clear();
			this.ComboSprite.Origin = RestartTarget.Game;
			this.ComboSprite.transformations.Add(tr3);
			this.ComboSprite.transformations.Add(tr4);
			this.ComboSprite.transformations.Add(tr5);
			// The ring loses its animation without getting a burst.
			this.CircleSprite.transformations.Clear();
			return;
		}
		// Without keep, every drawn sprite just loses its animation; a ring outside
		// SpriteCollection keeps its own.
		foreach (AnimatedSprite2 sprite in this.SpriteCollection)
		{
			sprite.transformations.Clear();
		}
	}

	internal override bool IsWithinDisplayWindow
	{
		get
		{
			// Visible from StartTime - PreEmpt through EndTime + FadeOutTime + EditorFadeOutTime,
			// inclusive: start 1000, preempt 600, fades 240 and 300 → 400..1540.
			return Clock<int>.Read(AudioEngine.CurrentTime) >= this.StartTime - this.PreEmpt && !(Clock<int>.Read(AudioEngine.CurrentTime) > this.EndTime + BeatmapData.FadeOutTime + BeatmapData.EditorFadeOutTime);
		}
	}

	internal override void ApplyColour(Color value, bool overwriteDefault = true)
	{
		// Setting the same colour again does nothing, unless overwriteDefault is false. In that
		// case the sprites are recoloured but Colour and DimmedColour keep their values.
		if (value != this.Colour || !overwriteDefault)
		{
			this.BodySprite.Colour = value;
			this.CircleSprite.Colour = value;
			if (GameHost.CurrentMode == GameMode.Edit)
			{
				if (this.editorColourTransform != null)
				{
					this.BodySprite.transformations.Remove(this.editorColourTransform);
				}
				// StartTime equals EndTime for a circle, so this colour change is a zero-length
				// step 5 ms before the hit.
				this.BodySprite.transformations.Add(this.editorColourTransform = new Transformation(value, Color.White, this.StartTime - 5, this.EndTime - 5));
			}
			if (overwriteDefault)
			{
				this.Colour = value;
				// DimmedColour is 75% of each channel, for example (200,100,40) → (150,75,30). Alpha
				// is always 255.
				this.DimmedColour = new Color((byte)Math.Max(0f, (float)value.R * 0.75f), (byte)Math.Max(0f, (float)value.G * 0.75f), (byte)Math.Max(0f, (float)value.B * 0.75f), 255);
			}
		}
	}
}
