/*
 * A HitCircle variant with no sounds, combo or new-combo flag, whose ring and combo number are
 * dropped from drawing. Body and overlay lose their normal fades and keep only a zero-alpha fade
 * plus an instant vanish at startTime. With an arrow, a separate sprite replaces ComboSprite: it
 * fades in from appearTime, then pulses and rocks every 300 ms until startTime. The six
 * transformation instances are reused, so RefreshFadeStates and ApplyPlayFades first remove them
 * and then re-add them, switching sprites between the instant vanish and a play-mode fade-out with
 * a scale burst.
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
using osu.GameModes.Play;
using osu.GameplayElements.Beatmaps;
using osu.Graphics.Rendering;
using osu.Graphics.Renderers;
using osu.Helpers;
using osu.GameModes.Play.Rulesets.Osu;
using osu.GameModes.Edit;
using System.Linq;
internal class HitCircleWithFade : HitCircle
{
	private readonly Transformation instantFade;

	private readonly Transformation fadeOut;

	private readonly Transformation scaleUp;

	private readonly Transformation scaleEnd;

	private readonly Transformation numberFadeIn;

	private readonly Transformation hiddenFade;

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal HitCircleWithFade(Vector2 position, int startTime, int appearTime, bool hasArrow, float arrowRotation, SliderObject slider) : base(position, startTime, false, false, false, false, 0)
	{
		// The base constructor already added these; removing them keeps the ring and the original
		// number from drawing.
		this.SpriteCollection.Remove(this.CircleSprite);
		this.SpriteCollection.Remove(this.ComboSprite);
		this.numberFadeIn = new Transformation(TransformationType.Fade, 0f, 1f, appearTime, appearTime + 150);
		// Fades from 0 to 0, so alpha stays zero over this window, which starts PreEmptTime before
		// appearTime.
		this.hiddenFade = new Transformation(TransformationType.Fade, 0f, 0f, appearTime - BeatmapData.PreEmptTime, appearTime - BeatmapData.PreEmptTime + BeatmapData.FadeInTime);
		this.instantFade = new Transformation(TransformationType.Fade, 1f, 0f, startTime, startTime);
		this.fadeOut = new Transformation(TransformationType.Fade, 1f, 0f, startTime, startTime + BeatmapData.FadeOutTime);
		this.scaleUp = new Transformation(TransformationType.Scale, 1f, 1.9f, startTime, (int)(startTime + BeatmapData.FadeOutTime * 0.7));
		this.scaleUp.Easing = FadeDirection.In;
		this.scaleEnd = new Transformation(TransformationType.Scale, 1.9f, 2f, (int)(startTime + BeatmapData.FadeOutTime * 0.7), startTime + BeatmapData.FadeOutTime);
		if (hasArrow)
		{
			// Replaces the base number sprite with a texture sprite; the original stays referenced
			// nowhere in the drawn collections.
			this.ComboSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1464755220), true, false, true, SkinSource.All), FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, this.Position, SpriteManager3.ComputeLowTint(startTime - 2), false, Color.White);
			this.ComboSprite.transformations.Add(this.numberFadeIn);
			this.SpriteCollection.Add(this.ComboSprite);
			this.DimCollection.Add(this.ComboSprite);
		}
		// The base fade-in and fade-out are discarded in favour of hiddenFade, then
		// RefreshFadeStates adds the instant vanish.
		this.BodySprite.transformations.Clear();
		this.BodySprite.transformations.Add(this.hiddenFade);
		this.Arrow.transformations.Clear();
		this.Arrow.transformations.Add(this.hiddenFade);
		this.RefreshFadeStates();
		if (hasArrow)
		{
			// One 300 ms pulse per step, the last cut short: appearTime 0, startTime 700 → 0–300,
			// 300–600, 600–700. None run when appearTime ≥ startTime.
			for (int time = appearTime; time < startTime; time += 300)
			{
				int duration = Math.Min(300, startTime - time);
				this.ComboSprite.transformations.Add(new Transformation(TransformationType.Scale, 1.3f, 1f, time, time + duration));
				// Rocks between arrowRotation plus and minus 0.09817477 radians during each pulse.
				this.ComboSprite.transformations.Add(new Transformation(TransformationType.Rotation, arrowRotation + 0.09817477f, arrowRotation - 0.09817477f, time, time + duration));
			}
		}
	}

	internal void RefreshFadeStates()
	{
		for (int i = 0; i < this.SpriteCollection.Count; i++)
		{
			AnimatedSprite2 sprite = this.SpriteCollection[i];
			// Sprites whose Origin is Game, as set in OnJudged, keep their burst and are skipped.
			if (sprite.Origin != RestartTarget.Game)
			{
				// Removing all four first means repeated calls never stack duplicates.
				sprite.transformations.Remove(this.instantFade);
				sprite.transformations.Remove(this.fadeOut);
				sprite.transformations.Remove(this.scaleUp);
				sprite.transformations.Remove(this.scaleEnd);
				sprite.transformations.Add(this.instantFade);
			}
		}
	}

	internal void ApplyPlayFades()
	{
		// Editor mode keeps the instant vanish.
		if (GameHost.CurrentMode == GameMode.Edit)
		{
			return;
		}
		for (int i = 0; i < this.SpriteCollection.Count; i++)
		{
			AnimatedSprite2 sprite = this.SpriteCollection[i];
			sprite.transformations.Remove(this.instantFade);
			sprite.transformations.Remove(this.fadeOut);
			sprite.transformations.Remove(this.scaleUp);
			sprite.transformations.Remove(this.scaleEnd);
			// Unlike RefreshFadeStates, this also covers judged Game-origin sprites, swapping the
			// vanish for a FadeOutTime fade with a 1→1.9→2 scale burst.
			sprite.transformations.Add(this.fadeOut);
			sprite.transformations.Add(this.scaleUp);
			sprite.transformations.Add(this.scaleEnd);
		}
	}
}
