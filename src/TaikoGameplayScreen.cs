/// <summary>
/// Runs the drum-mode play screen on top of GameplayObject. It builds the playfield sprites, reads
/// the four drum inputs each frame, judges them against open hit objects and animates the response.
/// CreatePlayfieldSprites must run before the frame, input and intro methods, because it assigns
/// the mascot, the four flash sprites, kiaiGlow and the scrolling background that they use.
/// CheckPlayerFlag writes this frame's presses into InputState's hit flags, and OnScoreUpdated
/// reads those same flags to play the drum sound, flash the drum and launch flying copies of scored
/// notes. OnBeforeFrame and UpdateFrame advance the flying notes, the note arrow frame and the
/// tiled background. LoadContent writes a full replay frame list for automatic play.
/// </summary>
internal class TaikoGameplayScreen : GameplayObject
{
	/// <summary>
	/// One flash sprite per drum zone, all created fully transparent. OnScoreUpdated fades a flash
	/// in and out when its flag is set: innerLeft follows LeftCentreHit, innerRight follows
	/// RightCentreHit, outerLeft follows bid and outerRight follows bif.
	/// </summary>
	private AnimatedSprite2 innerLeftFlash;

	private AnimatedSprite2 innerRightFlash;

	private AnimatedSprite2 outerLeftFlash;

	private AnimatedSprite2 outerRightFlash;

	/// <summary>
	/// Created in CreatePlayfieldSprites. Its state is switched through eso by the hit, pass,
	/// intro, sample and replay handlers, and it is updated and faded with SpriteLayer in
	/// UpdateFrame.
	/// </summary>
	private MascotSprite mascot;

	/// <summary>
	/// Set in Initialize to the first object whose Type has bit 1 set, or null when there is none.
	/// HandlePause refuses while this object is unfinished.
	/// </summary>
	private HitObject firstHitCircle;

	/// <summary>
	/// Either 0 or 1. OnBeforeFrame writes it once the combo target reaches 50, and
	/// SetNoteAnimationFrame copies it into each open note's arrow Iterator.
	/// </summary>
	private int noteAnimationFrame;

	/// <summary>
	/// Matches the literal Y of 135 used for the bar sprites and for the top of the camera view
	/// rectangles in CreatePlayfieldSprites.
	/// </summary>
	internal const int PlayfieldOffsetY = 135;

	/// <summary>
	/// Starts with zero alpha. OnIntroStart fades it in with a scale pop, and OnScoreUpdated pulses
	/// its scale on scored notes while the cursor is hidden.
	/// </summary>
	private AnimatedSprite2 kiaiGlow;

	/// <summary>
	/// Assigned three times in CreatePlayfieldSprites. Only the last assignment, the bar at (113,
	/// 135), stays referenced, and OnIntroStart swaps its texture.
	/// </summary>
	private AnimatedSprite2 layerSprite;

	private AnimatedSprite2 barLeftSprite;

	/// <summary>
	/// The newest background tile. ExtendScrollingBackground measures its right edge and clones it,
	/// and OnReplayChanged points it at the last faded copy.
	/// </summary>
	private AnimatedSprite2 scrollingSprite;

	/// <summary>
	/// Loaded in CreatePlayfieldSprites and put onto the background copies by OnReplayChanged:
	/// passTexture when the flag is true, failTexture otherwise.
	/// </summary>
	private SkinTexture passTexture;

	private SkinTexture failTexture;

	/// <summary>
	/// Body and arrow copies of scored notes. Each starts with Lifetime 169 and is moved every
	/// active frame by OnBeforeFrame until it is removed.
	/// </summary>
	private readonly System.Collections.Generic.List<AnimatedSprite2> flyingNotes = new System.Collections.Generic.List<AnimatedSprite2>();

	/// <summary>
	/// Every live background tile. It is not readonly because OnReplayChanged replaces the whole
	/// list with faded copies.
	/// </summary>
	private System.Collections.Generic.List<AnimatedSprite2> scrollingSprites = new System.Collections.Generic.List<AnimatedSprite2>();

	public TaikoGameplayScreen(GameplayComponent a)
		: base(a)
	{
	}

	internal override bool UsesComboCounter
	{
		get
		{
			return false;
		}
	}

	internal override Microsoft.Xna.Framework.Vector2 CursorOffset
	{
		get
		{
			// X is 0 when either of the first two flags is set. Otherwise X is 320 when neither of
			// the other two is set, and 640 when one of them is. Y is always 9999.
			return new Microsoft.Xna.Framework.Vector2((float)((!InputState.DeTWBTB7m4K0RNox_wFxHR0 && !InputState.WkVPg5JymtgGvATjpAhzeaeB2sAfx1IjZF8JdCELm1S8) ? ((!InputState.Dp39tDR091528ZBpLQwD4nY && !InputState.bie) ? 320 : 640) : 0), 9999f);
		}
	}

	internal override bool UsesScoreCounter
	{
		get
		{
			return true;
		}
	}

	internal override Microsoft.Xna.Framework.Vector2 SpawnPosition
	{
		get
		{
			return new Microsoft.Xna.Framework.Vector2(0f, 264f);
		}
	}

	internal override bool AcceptsInput
	{
		get
		{
			return true;
		}
	}

	internal override bool IsBreakTime
	{
		get
		{
			return true;
		}
	}

	internal override bool ShowsHud
	{
		get
		{
			return false;
		}
	}

	internal override bool ShowsAccuracy
	{
		get
		{
			return false;
		}
	}

	internal override bool ShowsProgressBar
	{
		get
		{
			return false;
		}
	}

	internal override bool IsPerfect
	{
		get
		{
			// This counts TaikoLargeHit objects and compares that count with Score.TotalHits.
			int num = Beatmap.HitObjects.FindAll(TaikoGameplayScreen.DelegateCache.IsSliderPredicate ?? (TaikoGameplayScreen.DelegateCache.IsSliderPredicate = new System.Predicate<HitObject>(TaikoGameplayScreen.DelegateCache.Instance.IsLargeHit))).Count;
			// For example, 300 large hits and 300 total hits give true, while 300 large hits and
			// 299 total hits give false.
			return num == Score.TotalHits;
		}
	}

	internal override bool IsCursorStill
	{
		get
		{
			return base.IsCursorStill || InputState.ReplayMode;
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal override void PreloadSkinAssets()
	{
		// Loads seven skin textures with the same flags that CreatePlayfieldSprites uses. The
		// returned textures are discarded, so these calls only act through SkinManager's side
		// effects.
		SkinManager.LoadTexture(Module1.rw<string>(456200120), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		SkinManager.LoadTexture(Module1.rw<string>(-509650966), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		SkinManager.LoadTexture(Module1.rx<string>(433966985), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		SkinManager.LoadTexture(Module1.ry<string>(-403873350), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		SkinManager.LoadTexture(Module1.rz<string>(1114900720), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		SkinManager.LoadTexture(Module1.sa<string>(186711576), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		SkinManager.LoadTexture(Module1.ry<string>(-1034206144), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
	}

	protected override void CreateHud()
	{
		Hud = new ScorePopupCounter(Skin);
	}

	/// <summary>
	/// True during the second half of each period of 2·AudioEngine.BeatLength / a, measured from
	/// AudioEngine.BeatOffset. For example, with hvt = 500 and a = 1 the period is 1000 and the result is
	/// true for remainders 500–999. With a = 2 the period is 500 and the result is true from 250
	/// on.
	/// </summary>
	internal static bool RollSwapChance(int a)
	{
		double hvt = AudioEngine.BeatLength;
		// When the current time is before BeatOffset the difference is negative, and C#'s % keeps
		// the dividend's sign. So for a positive BeatLength the remainder is below hvt / a and the
		// result is false.
		return (Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.BeatOffset) % (hvt * 2.0 / (double)a) >= hvt / (double)a;
	}

	public override void Dispose()
	{
		// mascot is only assigned in CreatePlayfieldSprites, so before that it is null. The
		// IsLoaded gate keeps Dispose from reaching it in that state.
		if (IsLoaded)
		{
			mascot.Dispose();
		}
		base.Dispose();
	}

	internal override void UpdateFrame()
	{
		if (!IsLoaded)
		{
			return;
		}
		base.UpdateFrame();
		// Keeps the mascot's opacity in step with the gameplay sprite layer, so fades applied to
		// that layer also cover the mascot.
		mascot.btm.Alpha = SpriteLayer.Alpha;
		mascot.Update();
		// Runs after base.UpdateFrame, so the tile positions measured here are the ones just
		// advanced this frame.
		ExtendScrollingBackground();
	}

	internal override void OnBeforeFrame()
	{
		mascot.__nd92bb00643a88677416cdf13();
		if (scrollingSprites.Count > 1)
		{
			// Once there are at least two tiles, any tile whose first transformation ended before
			// the current audio time is dropped from the list. Every tile must have at least one
			// transformation, because IsEarlySprite reads index 0.
			scrollingSprites.RemoveAll(TaikoGameplayScreen.DelegateCache.IsSwellActive ?? (TaikoGameplayScreen.DelegateCache.IsSwellActive = new System.Predicate<AnimatedSprite2>(TaikoGameplayScreen.DelegateCache.Instance.IsEarlySprite)));
		}
		if (GameHost.IsActive2)
		{
			// Flying notes only move while GameHost.IsActive2 is true. Every step is per frame,
			// not per millisecond, so the motion's speed follows the frame rate.
			foreach (AnimatedSprite2 item in flyingNotes)
			{
				// X eases 6.5% of the way toward InitialPosition.X + 2 each frame, and the scale
				// shrinks by 3.5%.
				item.Position.X += (item.InitialPosition.X - item.Position.X + 2f) * 0.065f;
				item.scaleValue *= 0.965f;
				// Y is lowered by Lifetime / 11.5 before Lifetime drops by 7. The first frame
				// moves it by about 14.7. As Lifetime falls the motion slows, and once Lifetime
				// turns negative Y grows again, which gives the note an arc.
				item.Position.Y -= item.Lifetime / 11.5f;
				item.Lifetime -= 7;
				// From Lifetime 169, after n frames Lifetime is 169 − 7n. It first falls below 70
				// at n = 15 (value 64), and a 300 ms fade starts then if no transformation is
				// pending.
				if (item.Lifetime < 70 && ((System.Collections.Generic.List<Transformation>)item.transformations).Count < 1)
				{
					item.FadeOut(300);
				}
				// Lifetime first falls below −32 at n = 29 (value −34). Clearing isFlipped then
				// marks the sprite for the RemoveAll that follows, which drops sprites whose
				// isFlipped is false.
				if (item.Lifetime < -32)
				{
					item.isFlipped = false;
				}
			}
			flyingNotes.RemoveAll(TaikoGameplayScreen.DelegateCache.IsSpriteFinished ?? (TaikoGameplayScreen.DelegateCache.IsSpriteFinished = new System.Predicate<AnimatedSprite2>(TaikoGameplayScreen.DelegateCache.Instance.IsSpriteVisible)));
		}
		// Below a combo target of 50, noteAnimationFrame is left unchanged.
		bool num = ComboCounter.TargetCount >= 50;
		if (num)
		{
			// At 150 or more the half-period test runs twice as fast (a = 2). When RollSwapChance
			// is true the frame is 0, otherwise it is 1. With BeatLength 500 and a = 1, frame 1
			// holds for remainders 0–499 and frame 0 holds for remainders 500–999.
			noteAnimationFrame = ((!((ComboCounter.TargetCount >= 150) ? RollSwapChance(2) : RollSwapChance(1))) ? 1 : 0);
			// Beatmap.cut holds the objects still open for judging, so only those get the new
			// arrow frame.
			Beatmap.cut.ForEach(new System.Action<HitObject>(SetNoteAnimationFrame));
		}
		base.OnBeforeFrame();
	}

	/// <summary>
	/// Keeps tiling the scrolling background. While the newest tile's right edge, in screen pixels,
	/// is at or left of GameHost.WindowWidth, a clone is placed starting at that edge. The loop adds as
	/// many tiles as it takes in a single frame. Every tile's movement must be transformations[0].
	/// </summary>
	private void ExtendScrollingBackground()
	{
		if (scrollingSprite == null)
		{
			return;
		}
		while (true)
		{
			// The right edge in screen pixels is (X + layoutWidth × scaleValue × 0.625) ×
			// WindowRatio. For example, X = −100, layoutWidth 1000 and scale 1.4 give −100 + 875 =
			// 775. With a ratio of 1 and a window width of 800, a new tile is placed at 775.
			float num = (scrollingSprite.Position.X + (float)scrollingSprite.layoutWidth * scrollingSprite.scaleValue * 0.625f) * GameHost.WindowRatio;
			if (num <= GameHost.WindowWidth)
			{
				AnimatedSprite2 previous = scrollingSprite;
				scrollingSprite = scrollingSprite.Clone();
				scrollingSprites.Add(scrollingSprite);
				float startX = num / GameHost.WindowRatio;
				// The clone takes the same end X as the tile it follows, and its start X is the
				// previous tile's right edge in field units. Adjacent tiles therefore touch and
				// travel toward one destination.
				float endX = ((System.Collections.Generic.List<Transformation>)previous.transformations)[0].EndVector.X;
				scrollingSprite.Position.X = startX;
				((System.Collections.Generic.List<Transformation>)scrollingSprite.transformations)[0].StartVector.X = startX;
				((System.Collections.Generic.List<Transformation>)scrollingSprite.transformations)[0].EndVector.X = endX;
				((System.Collections.Generic.List<Transformation>)scrollingSprite.transformations)[0].StartTime = Clock<int>.Read(AudioEngine.CurrentTime);
				((System.Collections.Generic.List<Transformation>)scrollingSprite.transformations)[0].EndTime = (int)(Clock<int>.Read(AudioEngine.CurrentTime) + (endX - startX) / (((System.Collections.Generic.List<Transformation>)previous.transformations)[0].EndVector.X - ((System.Collections.Generic.List<Transformation>)previous.transformations)[0].StartVector.X) * (float)((System.Collections.Generic.List<Transformation>)previous.transformations)[0].Duration);
				// The loop runs again after each clone, so several tiles can be added in a single
				// frame until the newest right edge passes the window width.
				Controller.ComboLayer.AddSprite(scrollingSprite);
				continue;
			}
			break;
		}
	}

	internal override ShakeReaction ClassifyHitObject(HitObject a)
	{
		return ShakeReaction.Hit;
	}

	internal override void UpdateHitAnimation(HitResult a, double b, HitObject e)
	{
		// Completing a TaikoDenDenComplete result sets the mascot to Clear before the base class
		// handles the animation.
		if (a == HitResult.TaikoDenDenComplete)
		{
			mascot.eso(ScoreStatus.Clear, true);
		}
		base.UpdateHitAnimation(a, b, e);
	}

	/// <summary>
	/// Large hits with ScoreValue &gt; 0 and tickable drum rolls launch a flying copy
	/// of their body and arrow. After that, the drum side flashes for whichever input flags are
	/// set.
	/// </summary>
	internal override void OnScoreUpdated(HitObject a)
	{
		TaikoLargeHit largeHit = a as TaikoLargeHit;
		DrumRollObject drumRoll = a as DrumRollObject;
		bool innerLeft = false;
		bool innerRight = false;
		bool outerLeft = false;
		bool outerRight = false;
		// Only large hits with a positive ScoreValue, or tickable drum rolls, launch flying
		// copies. A drum roll borrows the body and arrow textures from its StartCircle.
		if ((largeHit != null && largeHit.ScoreValue > 0) || (drumRoll != null && drumRoll.IsTickable))
		{
			SkinTexture bodyTexture;
			SkinTexture arrowTexture;
			if (largeHit != null)
			{
				bodyTexture = largeHit.BodySprite.Texture;
				arrowTexture = largeHit.Arrow.Texture;
				BeatmapData.RecordHitSound(largeHit.SoundType);
			}
			else
			{
				bodyTexture = drumRoll.StartCircle.BodySprite.Texture;
				arrowTexture = drumRoll.StartCircle.Arrow.Texture;
			}
			// The draw depth is 1 minus 0.03 times the tint value at the object's start time,
			// divided by 0.8. Depth therefore varies with the time the note was placed.
			float by = 1f - 0.03f * SpriteManager3.ComputeLowTint(a?.StartTime ?? 0.1f) / 0.8f;
			AnimatedSprite2 sprite = new AnimatedSprite2(bodyTexture, FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Audio, BarLinePlayfield.CentrePosition, by, true, a != null ? a.Colour : new Microsoft.Xna.Framework.Graphics.Color((byte)252, (byte)184, (byte)6));
			sprite.scaleValue = a?.SpriteCollection[0].scaleValue ?? 0.7f;
			Skin.AddSprite(sprite);
			// Both copies share the same InitialPosition.X, converted from GameplayClock.huz into
			// field units. OnBeforeFrame eases each copy's X toward that value.
			sprite.InitialPosition.X = GameHost.ScreenToFieldX(GameplayClock.huz);
			sprite.Lifetime = 169;
			flyingNotes.Add(sprite);
			// The arrow is drawn at a depth 0.0001 above the body, so it sits on top of the body.
			sprite = new AnimatedSprite2(arrowTexture, FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Audio, BarLinePlayfield.CentrePosition, by + 0.0001f, true, Microsoft.Xna.Framework.Graphics.Color.White);
			sprite.scaleValue = a?.SpriteCollection[0].scaleValue ?? 0.7f;
			sprite.InitialPosition.X = GameHost.ScreenToFieldX(GameplayClock.huz);
			sprite.Lifetime = 169;
			Skin.AddSprite(sprite);
			flyingNotes.Add(sprite);
			// Any existing scale transformations are removed before the 0.85 → 0.7 pulse over 80
			// ms is added, so rapid hits restart the pulse instead of stacking pulses.
			if (GameplayComponent.IsCursorHidden)
			{
				((System.Collections.Generic.List<Transformation>)kiaiGlow.transformations).RemoveAll(TaikoGameplayScreen.DelegateCache.IsScaleTransform ?? (TaikoGameplayScreen.DelegateCache.IsScaleTransform = new System.Predicate<Transformation>(TaikoGameplayScreen.DelegateCache.Instance.IsScaleType)));
				((System.Collections.Generic.List<Transformation>)kiaiGlow.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.85f, 0.7f, GameHost.Time, GameHost.Time + 80, FadeDirection.In));
			}
		}
		// While paused on a large hit, the four flags are saved and rewritten so that any press on
		// a side matches the note's type. They are restored at the end of this method.
		if (GameplayComponent.IsPaused && largeHit != null)
		{
			innerLeft = InputState.LeftCentreHit;
			innerRight = InputState.RightCentreHit;
			outerLeft = InputState.bid;
			outerRight = InputState.bif;
			// For example, on a centre note with only outer-left pressed, LeftCentreHit becomes
			// true and bid becomes false. The inner-left flash and the centre sample play instead
			// of the rim ones.
			InputState.LeftCentreHit = largeHit.IsCentreHit && (outerLeft | innerLeft);
			InputState.RightCentreHit = largeHit.IsCentreHit && (outerRight | innerRight);
			InputState.bid = !largeHit.IsCentreHit && (outerLeft | innerLeft);
			InputState.bif = !largeHit.IsCentreHit && (outerRight | innerRight);
		}
		// The centre sample plays once even if both centre flags are set. Each set flag then
		// clears its flash's pending fades, so a new press restarts the flash.
		if (InputState.LeftCentreHit || InputState.RightCentreHit)
		{
			AudioEngine.PlaySample(AudioEngine.DrumCentreSample, AudioEngine.EffectVolume);
			// The fade-in length depends on the current opacity: (1 − Opacity) × 80 ms. For
			// example, at 0.5 opacity it takes 40 ms, and at 1 it takes 0 ms. A 50 ms fade-out
			// always starts 100 ms after the hit.
			if (InputState.LeftCentreHit)
			{
				((System.Collections.Generic.List<Transformation>)innerLeftFlash.transformations).Clear();
				((System.Collections.Generic.List<Transformation>)innerLeftFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, innerLeftFlash.Opacity, 1f, GameHost.Time, GameHost.Time + (int)((1f - innerLeftFlash.Opacity) * 80f), FadeDirection.In));
				((System.Collections.Generic.List<Transformation>)innerLeftFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 100, GameHost.Time + 150));
			}
			if (InputState.RightCentreHit)
			{
				((System.Collections.Generic.List<Transformation>)innerRightFlash.transformations).Clear();
				((System.Collections.Generic.List<Transformation>)innerRightFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, innerRightFlash.Opacity, 1f, GameHost.Time, GameHost.Time + (int)((1f - innerRightFlash.Opacity) * 80f), FadeDirection.In));
				((System.Collections.Generic.List<Transformation>)innerRightFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 100, GameHost.Time + 150));
			}
		}
		// Same handling as the centre hits, but for the rim flags bid and bif, the rim sample and
		// the outer flash sprites.
		if (InputState.bid || InputState.bif)
		{
			AudioEngine.PlaySample(AudioEngine.DrumRimSample, AudioEngine.EffectVolume);
			if (InputState.bid)
			{
				((System.Collections.Generic.List<Transformation>)outerLeftFlash.transformations).Clear();
				((System.Collections.Generic.List<Transformation>)outerLeftFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, outerLeftFlash.Opacity, 1f, GameHost.Time, GameHost.Time + (int)((1f - outerLeftFlash.Opacity) * 80f), FadeDirection.In));
				((System.Collections.Generic.List<Transformation>)outerLeftFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 100, GameHost.Time + 150));
			}
			if (InputState.bif)
			{
				((System.Collections.Generic.List<Transformation>)outerRightFlash.transformations).Clear();
				((System.Collections.Generic.List<Transformation>)outerRightFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, outerRightFlash.Opacity, 1f, GameHost.Time, GameHost.Time + (int)((1f - outerRightFlash.Opacity) * 80f), FadeDirection.In));
				((System.Collections.Generic.List<Transformation>)outerRightFlash.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 100, GameHost.Time + 150));
			}
		}
		// The restore runs under the same condition as the rewrite above, so the caller sees the
		// flags as they were before this method ran.
		if (!GameplayComponent.IsPaused || largeHit == null)
		{
			return;
		}
		InputState.LeftCentreHit = innerLeft;
		InputState.RightCentreHit = innerRight;
		InputState.bid = outerLeft;
		InputState.bif = outerRight;
	}

	internal override BeatmapData CreateBeatmapData()
	{
		return new BarLinePlayfield();
	}

	internal override void ApplyStartOffset()
	{
		// HitScale is 200 / (0.36 × largeHitCount × rate). For example, 500 large hits and a rate
		// of 1 give 200 / 180 ≈ 1.11. A map with no large hits divides by zero in floating point,
		// which gives infinity.
		HitScale = 200.0 / (0.36 * (double)Beatmap.HitObjects.FindAll(TaikoGameplayScreen.DelegateCache.IsSliderNotDrum ?? (TaikoGameplayScreen.DelegateCache.IsSliderNotDrum = new System.Predicate<HitObject>(TaikoGameplayScreen.DelegateCache.Instance.IsSliderSwell))).Count * BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 0.5, 0.75, 0.9800000190734863));
		BonusScale = 0.0;
		// MaxCombo counts every object that is not a DrumRollObject, so drum rolls add nothing to
		// it.
		MaxCombo = Beatmap.HitObjects.FindAll(TaikoGameplayScreen.DelegateCache.IsNonSliderNote ?? (TaikoGameplayScreen.DelegateCache.IsNonSliderNote = new System.Predicate<HitObject>(TaikoGameplayScreen.DelegateCache.Instance.IsNotSpinner))).Count;
		// Every object's oUSqxF8giBFLR1Jpb74tGwg is set to 200.0 before the base class applies its
		// own start offset.
		Beatmap.HitObjects.ForEach(TaikoGameplayScreen.DelegateCache.ResetSliderScale ?? (TaikoGameplayScreen.DelegateCache.ResetSliderScale = new System.Action<HitObject>(TaikoGameplayScreen.DelegateCache.Instance.ResetSliderDuration)));
		base.ApplyStartOffset();
	}

	internal override void CreateComboCounter()
	{
		ComboCounter = new ComboCounter(Skin);
	}

	internal override void CreateGameClock()
	{
		GameplayClock = new PulseSprite(Skin);
	}

	internal override bool IsClickHeld()
	{
		return false;
	}

	/// <summary>
	/// The drum, each frame: this frame's strokes are kept for the flashes, and a stroke judges the
	/// first open object that takes it (a note in its window, a roll's tick, a spinner's hit). A
	/// stroke that judges nothing still sounds and flashes the drum.
	/// </summary>
	internal override void CheckPlayerFlag()
	{
		// The hit flags are overwritten with this frame's presses before any early return.
		// OnScoreUpdated reads the same flags, so they are current even when nothing is judged.
		InputState.LeftCentreHit = InputState.LeftCentrePressed;
		InputState.RightCentreHit = InputState.RightCentrePressed;
		InputState.bid = InputState.LeftRimPressed;
		InputState.bif = InputState.RightRimPressed;
		// Nothing is judged when the screen is not loaded, when the controller refuses input, or
		// when none of the four zones was pressed.
		if (!IsLoaded || !Controller.CanAcceptInput() || !(InputState.LeftCentreHit || InputState.RightCentreHit || InputState.bid || InputState.bif))
		{
			return;
		}
		// The loop walks a copy of the open objects, so ApplyJudgement can change Beatmap.cut
		// without disturbing the loop.
		foreach (HitObject hitObject in Beatmap.cut.ToArray())
		{
			if (hitObject.isHitFinished || !hitObject.IsHitInputValid(InputManager.MousePosition, true, 0f))
			{
				continue;
			}
			// Large hits are judged by Judge, which takes no position. All other objects go
			// through CheckTap with the mouse position. The first result that is not Ignore is
			// applied, and the loop stops there.
			HitResult result = hitObject is TaikoLargeHit ? hitObject.Judge() : hitObject.CheckTap(InputManager.MousePosition);
			if (result != HitResult.Ignore)
			{
				ApplyJudgement(result, hitObject);
				return;
			}
		}
		// This point is reached when no open object took the stroke. ScoreDetails is cleared
		// before the controller is notified of the hit.
		Controller.ScoreDetails = null;
		Controller.NotifyHit();
	}

	internal override void OnPassed()
	{
		// The pass test is a strict comparison with 100. A clock value of exactly 100 fails, and
		// 100.5 passes.
		Score.Passed = GameplayClock.CurrentValue > 100.0;
		// A failed score resets the clock to 0 and skips base.OnPassed, unless ContainsFlag
		// reports the NoFail|Relax mask or the game is in test mode. In those cases the mascot
		// shows Clear and the base handler runs.
		if (!Score.Passed && !ModFlags.ContainsFlag(Score.EnabledMods, osu_common.Mods.NoFail | osu_common.Mods.Relax) && !GameHost.IsTestMode)
		{
			GameplayClock.SetCurrent(0.0);
		}
		else
		{
			mascot.eso(ScoreStatus.Clear, true);
			base.OnPassed();
		}
	}

	/// <summary>
	/// Pausing is refused while the first object found by IsDrumHit is unfinished, and also while
	/// the last object is unfinished unless SuddenDeath is on. Beyond that it needs
	/// Hp below 100 without NoFail, or hsi &gt; 0 with
	/// CountMiss at 0. Even then, the base class gets the final
	/// say.
	/// </summary>
	internal override bool HandlePause(bool a)
	{
		// The last object is read at index HitObjectCount − 1, so this requires at least one hit
		// object.
		if ((firstHitCircle != null && !firstHitCircle.isHitFinished) || (!Beatmap.HitObjects[Beatmap.HitObjectCount - 1].isHitFinished && !ModFlags.ContainsFlag(Score.EnabledMods, osu_common.Mods.SuddenDeath)))
		{
			return false;
		}
		bool num = Score.TotalHits > 0 && Score.CountMiss == 0;
		// For example, Hp 80 without NoFail allows the pause. Hp 100 with 5 hits and no misses
		// also allows it. Hp 100 with a miss refuses it.
		num = (((Score.Hp < 100.0 && !ModFlags.ContainsFlag(Score.EnabledMods, osu_common.Mods.NoFail)) || num) ? true : false);
		if (num && base.HandlePause(a))
		{
			return true;
		}
		return false;
	}

	internal override void UpdateFlashlight()
	{
		if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, osu_common.Mods.Flashlight))
		{
			// With Flashlight on, the overlay is pinned at (208, 208) before the base update runs.
			OverlaySprite.Position = new Microsoft.Xna.Framework.Vector2(208f, 208f);
		}
		base.UpdateFlashlight();
	}

	internal override bool HasFullHealth
	{
		get
		{
			return Score.Accuracy > 0.8f;
		}
	}

	internal override void IncreaseHealth()
	{
	}

	internal override void Initialize()
	{
		// InputState.bht is set before base.Initialize runs.
		InputState.bht = true;
		base.Initialize();
		// List.Find returns null when no object has Type bit 1. HandlePause checks for that null.
		firstHitCircle = Beatmap.HitObjects.Find(TaikoGameplayScreen.DelegateCache.IsFirstSwell ?? (TaikoGameplayScreen.DelegateCache.IsFirstSwell = new System.Predicate<HitObject>(TaikoGameplayScreen.DelegateCache.Instance.IsDrumHit)));
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal override void ShowSkinWarning()
	{
		// When the config flag is set, a background is loaded from the skin. Otherwise the
		// configured skin is restored.
		if (ConfigManager.PWo48zx7JDg7VUIJ_dK4HWUfvNrHzVhwdETso4gRoNIA)
		{
			SkinManager.TryLoadBackground(Module1.ry<string>(821851432));
		}
		else
		{
			SkinManager.RestoreConfiguredSkin();
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal override void OnIntroStart(bool a)
	{
		// The intro on path: clears the glow's transformations, fades it in over 100 ms, pops its
		// scale from 0.1 to 0.7 over 120 ms, swaps the bar texture and sets the mascot to Kiai.
		if (a)
		{
			((System.Collections.Generic.List<Transformation>)kiaiGlow.transformations).Clear();
			kiaiGlow.FadeIn(100);
			((System.Collections.Generic.List<Transformation>)kiaiGlow.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.1f, 0.7f, GameHost.Time, GameHost.Time + 120, FadeDirection.In));
			// This texture key is the same one CreatePlayfieldSprites loads ahead of time near its
			// end.
			layerSprite.Texture = SkinManager.LoadTexture(Module1.rx<string>(1330980268), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
			mascot.eso(ScoreStatus.Kiai, false);
		}
		else
		{
			((System.Collections.Generic.List<Transformation>)kiaiGlow.transformations).Clear();
			// The off path swaps the bar back, fades the glow out over 600 ms and sets the mascot
			// to Idle. Clearing first drops any scale pop still running.
			layerSprite.Texture = SkinManager.LoadTexture(Module1.sa<string>(-1792170199), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
			kiaiGlow.FadeOut(600);
			mascot.eso(ScoreStatus.Idle, false);
		}
		base.OnIntroStart(a);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal override void CreatePlayfieldSprites()
	{
		// All playfield sprites below go into Beatmap.SpriteManager, except the scrolling
		// background, the Hidden cover and sample sprites, which go to ComboLayer.
		Beatmap.SpriteManager.HoldSprites = false;
		mascot = new MascotSprite();
		mascot.__n249e5513a4f2e8cff5c7075a();
		mascot.Position = new Microsoft.Xna.Framework.Vector2(0f, 160f);
		// Two overlapping layers at the playfield centre, with alpha 180 at scale 0.73 and alpha
		// 120 at scale 0.7. The second reassigns layerSprite, so only the SpriteManager keeps the
		// first.
		layerSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-648770933), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Game, BarLinePlayfield.CentrePosition, 0.021f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)180));
		layerSprite.scaleValue = 0.73f;
		Beatmap.SpriteManager.AddSprite(layerSprite);
		layerSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1634596831), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Game, BarLinePlayfield.CentrePosition, 0.021f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)255, (byte)255, (byte)120));
		layerSprite.scaleValue = 0.7f;
		Beatmap.SpriteManager.AddSprite(layerSprite);
		// The glow's colour has zero alpha, so it stays invisible until OnIntroStart fades it in.
		kiaiGlow = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-767635797), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Gamefield512x384Wide, Anchor.Centre, RestartTarget.Game, BarLinePlayfield.CentrePosition, 0.02f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)228, (byte)0, (byte)0));
		kiaiGlow.scaleValue = 0.7f;
		Beatmap.SpriteManager.AddSprite(kiaiGlow);
		barLeftSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1053232399), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0f, 135f), 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.White);
		Beatmap.SpriteManager.AddSprite(barLeftSprite);
		// The bar sprite at depth 0 whose texture OnIntroStart later swaps.
		layerSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1577974331), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(113f, 135f), 0f, true, Microsoft.Xna.Framework.Graphics.Color.White);
		if (GameHost.IsWidescreen)
		{
			layerSprite.isCulledOnScreen = true;
			// On widescreen the bar is stretched in X to cover both side offsets. For example,
			// OffsetX 100, SpriteRatio 1 and a texture width of 400 give a scale of 1 + 200 / 400
			// = 1.5.
			layerSprite.Scale = new Microsoft.Xna.Framework.Vector2(1f + (float)(2 * GameHost.OffsetX) / GameHost.SpriteRatio / (float)layerSprite.Texture.Width, 1f);
			if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, osu_common.Mods.Hidden))
			{
				// With Hidden, a black cover starts at ScaledWidth − 2 × OffsetX / WindowRatio.
				// Its width is 2 × OffsetX / SpriteRatio + 1, for example 201 for an OffsetX of
				// 100.
				AnimatedSprite2 coverSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1358852182), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(GameHost.ScaledWidth - (float)(2 * GameHost.OffsetX) / GameHost.WindowRatio, 135f), 0.1f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)0, (byte)0, (byte)0, byte.MaxValue));
				coverSprite.layoutWidth = (int)((float)(2 * GameHost.OffsetX) / GameHost.SpriteRatio) + 1;
				Controller.ComboLayer.AddSprite(coverSprite);
			}
		}
		Beatmap.SpriteManager.AddSprite(layerSprite);
		// Each drum zone gets a flash sprite and a bold label with its bound key name. Each label
		// fades out over 5000 ms.
		innerLeftFlash = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1174278672), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(18f, 166f), 0.96f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
		Beatmap.SpriteManager.AddSprite(innerLeftFlash);
		TextSprite keyLabel = new TextSprite(KeyBindings.GetBindingKeyName(osu.Input.Bindings.TaikoInnerLeft), 18f, new Microsoft.Xna.Framework.Vector2(25f, 185f), Microsoft.Xna.Framework.Vector2.Zero, 0.98f, false, Microsoft.Xna.Framework.Graphics.Color.White, true);
		keyLabel.TextBold = true;
		keyLabel.FadeOut(5000);
		Beatmap.SpriteManager.AddSprite(keyLabel);
		innerRightFlash = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1905583296), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(54f, 166f), 0.96f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
		// The right inner flash and the left outer flash are mirrored horizontally.
		innerRightFlash.FlipEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
		Beatmap.SpriteManager.AddSprite(innerRightFlash);
		keyLabel = new TextSprite(KeyBindings.GetBindingKeyName(osu.Input.Bindings.TaikoInnerRight), 18f, new Microsoft.Xna.Framework.Vector2(64f, 185f), Microsoft.Xna.Framework.Vector2.Zero, 0.98f, false, Microsoft.Xna.Framework.Graphics.Color.White, true);
		keyLabel.TextBold = true;
		keyLabel.FadeOut(5000);
		Beatmap.SpriteManager.AddSprite(keyLabel);
		outerLeftFlash = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-560667071), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(8f, 158f), 0.96f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
		outerLeftFlash.FlipEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
		Beatmap.SpriteManager.AddSprite(outerLeftFlash);
		keyLabel = new TextSprite(KeyBindings.GetBindingKeyName(osu.Input.Bindings.TaikoOuterLeft), 18f, new Microsoft.Xna.Framework.Vector2(8f, 158f), Microsoft.Xna.Framework.Vector2.Zero, 0.98f, false, Microsoft.Xna.Framework.Graphics.Color.White, true);
		keyLabel.TextBold = true;
		keyLabel.FadeOut(5000);
		Beatmap.SpriteManager.AddSprite(keyLabel);
		outerRightFlash = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(198215289), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(53f, 158f), 0.96f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
		Beatmap.SpriteManager.AddSprite(outerRightFlash);
		keyLabel = new TextSprite(KeyBindings.GetBindingKeyName(osu.Input.Bindings.TaikoOuterRight), 18f, new Microsoft.Xna.Framework.Vector2(75f, 158f), Microsoft.Xna.Framework.Vector2.Zero, 0.98f, false, Microsoft.Xna.Framework.Graphics.Color.White, true);
		keyLabel.TextBold = true;
		keyLabel.FadeOut(5000);
		Beatmap.SpriteManager.AddSprite(keyLabel);
		// The camera's foreground and overlay layers are clipped to the 640 × 345 area below Y 135
		// only when the camera has no layer content.
		if (!Controller.Camera.HasLayerContent)
		{
			Controller.Camera.ForegroundLayer.SetViewRect(new Microsoft.Xna.Framework.Rectangle(0, 135, 640, 345));
			Controller.Camera.OverlayLayer.SetViewRect(new Microsoft.Xna.Framework.Rectangle(0, 135, 640, 345));
		}
		// The scrolling background is created when the camera has no layer content, or when its
		// two layers hold fewer than 10 sprites between them.
		if (!Controller.Camera.HasLayerContent || Controller.Camera.ForegroundLayer.TotalCount + Controller.Camera.OverlayLayer.TotalCount < 10)
		{
			scrollingSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-624225635), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin), FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Microsoft.Xna.Framework.Vector2(0f, 0f), 0f, false, Microsoft.Xna.Framework.Graphics.Color.White);
			Controller.ComboLayer.AddSprite(scrollingSprite);
			// The first tile moves from X 0 to −1400 over 34400 ms of audio time.
			// ExtendScrollingBackground copies this speed for every later tile.
			scrollingSprite.scaleValue = 1.4f;
			((System.Collections.Generic.List<Transformation>)scrollingSprite.transformations).Add(new Transformation(Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(-1400f, 0f), Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 34400));
			scrollingSprites.Add(scrollingSprite);
		}
		if (ConfigManager.hcv)
		{
			// SampleSprites is only loaded when ConfigManager.hcv is set. SpawnSampleSprite checks
			// it for null and for zero length.
			SampleSprites = SkinManager.LoadTextures(Module1.rw<string>(2063879844));
		}
		SkinManager.LoadTexture(Module1.rx<string>(1330980268), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		passTexture = SkinManager.LoadTexture(Module1.rz<string>(1887001314), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		failTexture = SkinManager.LoadTexture(Module1.sa<string>(-557235121), true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
		base.CreatePlayfieldSprites();
	}

	internal override void ApplyJudgement(HitResult a, HitObject b)
	{
		// A default HitResult leaves the started state untouched. Any other result marks the
		// controller as started, with true for anything but a miss.
		if (a != default(HitResult))
		{
			Controller.SetStarted(a != HitResult.Miss);
		}
		base.ApplyJudgement(a, b);
	}

	internal override bool IsComboMilestone
	{
		get
		{
			// Milestones are exactly 50, and every multiple of 100 from 100 up. For example, 50,
			// 100 and 200 give true, while 0, 99 and 150 give false.
			if (ComboCounter.TargetCount != 50)
			{
				if (ComboCounter.TargetCount > 99)
				{
					return ComboCounter.TargetCount % 100 == 0;
				}
				return false;
			}
			return true;
		}
	}

	internal override void SpawnSampleSprite()
	{
		mascot.eso(ScoreStatus.Clear, true);
		if (SampleSprites != null && SampleSprites.Length != 0)
		{
			// The sample sprite fades in over 200 ms, grows from 0.6 to 1 over 800 ms and fades
			// out between 1600 and 1900 ms.
			AnimatedSprite2 sampleSprite = new AnimatedSprite2(SampleSprites[SampleIndex], Anchor.BottomCentre, new Microsoft.Xna.Framework.Vector2(54f, 140f), 0.05f, false, Microsoft.Xna.Framework.Graphics.Color.White);
			((System.Collections.Generic.List<Transformation>)sampleSprite.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, GameHost.Time, GameHost.Time + 200));
			((System.Collections.Generic.List<Transformation>)sampleSprite.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.6f, 1f, GameHost.Time, GameHost.Time + 800, FadeDirection.In));
			((System.Collections.Generic.List<Transformation>)sampleSprite.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 1600, GameHost.Time + 1900, FadeDirection.Out));
			Controller.ComboLayer.AddSprite(sampleSprite);
			// SampleIndex cycles through the loaded sprites. With three of them it goes 0, 1, 2,
			// 0.
			SampleIndex = (SampleIndex + 1) % SampleSprites.Length;
		}
		// The background sparks spawn whether or not a sample sprite was shown.
		SpawnBackgroundSparks();
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal override void OnReplayChanged(bool a)
	{
		bool passed = a;
		if (passed)
		{
			// On true, the mascot shows Lose when the cursor is hidden and Win otherwise. On
			// false, it shows Fail.
			mascot.eso((GameplayComponent.IsCursorHidden ? ScoreStatus.Lose : ScoreStatus.Win), false);
		}
		else
		{
			mascot.eso(ScoreStatus.Fail, false);
		}
		System.Collections.Generic.List<AnimatedSprite2> fadedSprites = new System.Collections.Generic.List<AnimatedSprite2>();
		// Each tile gets a copy drawn 0.0001 above it that fades in over 200 ms with the pass or
		// fail texture. The original tile drops to zero opacity in one step at 200 ms, once its
		// copy has fully appeared.
		scrollingSprites.ForEach(new System.Action<AnimatedSprite2>((AnimatedSprite2 h) => {
			AnimatedSprite2 copy = h.Clone();
			copy.DrawDepth += 0.0001f;
			copy.FadeInFromZero(200);
			((System.Collections.Generic.List<Transformation>)h.transformations).Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, Clock<int>.Read(AudioEngine.CurrentTime) + 200, Clock<int>.Read(AudioEngine.CurrentTime) + 200));
			copy.Texture = (passed ? passTexture : failTexture);
			fadedSprites.Add(copy);
		}));
		// Writes the copy count, the old tile count and the flag to the console through the format
		// string.
		System.Console.WriteLine(Module1.rz<string>(1586907570), fadedSprites.Count, scrollingSprites.Count, passed);
		Controller.ComboLayer.AddSpriteList(fadedSprites);
		// The copies replace the tile list. Moving scrollingSprite to the last copy lets
		// ExtendScrollingBackground keep tiling from it. With an empty list, scrollingSprite is
		// left unchanged.
		scrollingSprites = fadedSprites;
		if (fadedSprites.Count > 0)
		{
			scrollingSprite = fadedSprites[fadedSprites.Count - 1];
		}
		base.OnReplayChanged(passed);
	}

	/// <summary>
	/// Builds the automatic-play input sequence from Beatmap.HitObjects, which must hold at least one
	/// object because the second frame reads index 0. `flag` alternates the hand from one note to
	/// the next and is shared with drum-roll ticks.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal override void LoadContent()
	{
		InputState.ReplayScore.ReplayFrames = new System.Collections.Generic.List<osu_common.Bancho.Objects.bReplayFrame>();
		System.Collections.Generic.List<osu_common.Bancho.Objects.bReplayFrame> frames = InputState.ReplayScore.ReplayFrames;
		bool flag = true;
		// The first frame at −100000 gives playback a rest state long before the map. The second
		// frame idles until 1000 ms before the first object.
		frames.Add(new osu_common.Bancho.Objects.bReplayFrame(-100000, 320f, 240f, osu_common.Bancho.Objects.pButtonState.None));
		frames.Add(new osu_common.Bancho.Objects.bReplayFrame(Beatmap.HitObjects[0].StartTime - 1000, 320f, 240f, osu_common.Bancho.Objects.pButtonState.None));
		for (int i = 0; i < Beatmap.HitObjectCount; i++)
		{
			HitObject hitObject = Beatmap.HitObjects[i];
			SpinnerHitObject spinner = hitObject as SpinnerHitObject;
			osu_common.Bancho.Objects.pButtonState pButtonState;
			if (spinner != null)
			{
				int i2 = 0;
				int num = 0;
				// num counts presses and the loop breaks once num exceeds requiredSpins + 1.
				int num2 = spinner.requiredSpins + 1;
				int j;
				// Spinner-type objects get a press every 85 ms, cycling through Left1, Right1,
				// Left2, Right2. This stops at EndTime or after
				// requiredSpins + 2 presses, whichever comes first.
				// For example, a value of 3 allows 5 presses; over 1000 ms, 12 would otherwise
				// fit.
				for (j = hitObject.StartTime; j < hitObject.EndTime; j += 85)
				{
					switch (i2)
					{
					case 1:
						pButtonState = osu_common.Bancho.Objects.pButtonState.Right1;
						break;
					case 2:
						pButtonState = osu_common.Bancho.Objects.pButtonState.Left2;
						break;
					case 3:
						pButtonState = osu_common.Bancho.Objects.pButtonState.Right2;
						break;
					default:
						pButtonState = osu_common.Bancho.Objects.pButtonState.Left1;
						break;
					}
					frames.Add(new osu_common.Bancho.Objects.bReplayFrame(j, hitObject.Position.X, hitObject.Position.Y, pButtonState));
					i2 = (i2 + 1) % 4;
					if (++num > num2)
					{
						break;
					}
				}
			}
			else if (hitObject is DrumRollObject)
			{
				DrumRollObject drumRoll = hitObject as DrumRollObject;
				// The tick times build up in a double and are truncated for each frame. For
				// example, with a start of 1000 and an interval of 125.5, frames land at 1000,
				// 1125 and 1251.
				double tickInterval = drumRoll.TickInterval;
				double num3 = drumRoll.StartTime;
				for (int k = 0; k < drumRoll.Ticks.Count; k++)
				{
					// Ticks alternate between Left1 and Left2 through the shared flag, so the next
					// note's hand continues from the roll's last tick.
					frames.Add(new osu_common.Bancho.Objects.bReplayFrame((int)num3, hitObject.Position.X, hitObject.Position.Y, flag ? osu_common.Bancho.Objects.pButtonState.Left1 : osu_common.Bancho.Objects.pButtonState.Left2));
					num3 += tickInterval;
					flag = !flag;
				}
			}
			else
			{
				// SoundType bits 2 or 8 send the note to the Right buttons. Adding bit 4 presses
				// both Right1 and Right2, so 6 gives Right1|Right2. Bit 4 alone gives Left1|Left2.
				// Otherwise one Left button is chosen by the flag.
				if (((int)hitObject.SoundType & 2) > 0 || ((int)hitObject.SoundType & 8) > 0)
				{
					pButtonState = (((int)hitObject.SoundType & 4) > 0) ? (osu_common.Bancho.Objects.pButtonState.Right1 | osu_common.Bancho.Objects.pButtonState.Right2) : (flag ? osu_common.Bancho.Objects.pButtonState.Right1 : osu_common.Bancho.Objects.pButtonState.Right2);
				}
				else if (((int)hitObject.SoundType & 4) > 0)
				{
					pButtonState = osu_common.Bancho.Objects.pButtonState.Left1 | osu_common.Bancho.Objects.pButtonState.Left2;
				}
				else
				{
					pButtonState = (flag ? osu_common.Bancho.Objects.pButtonState.Left1 : osu_common.Bancho.Objects.pButtonState.Left2);
				}
				frames.Add(new osu_common.Bancho.Objects.bReplayFrame(hitObject.StartTime, hitObject.Position.X, hitObject.Position.Y, pButtonState));
			}
			// Every object ends with a release one millisecond after its EndTime, at its end
			// position.
			frames.Add(new osu_common.Bancho.Objects.bReplayFrame(hitObject.EndTime + 1, hitObject.EndPosition.X, hitObject.EndPosition.Y, osu_common.Bancho.Objects.pButtonState.None));
			if (i < Beatmap.HitObjectCount - 1)
			{
				// When the next object starts more than 1000 ms after this one ends, an idle frame
				// is added 1000 ms before it.
				int startTime = Beatmap.HitObjects[i + 1].StartTime - 1000;
				if (startTime > hitObject.EndTime)
				{
					frames.Add(new osu_common.Bancho.Objects.bReplayFrame(startTime, hitObject.EndPosition.X, hitObject.EndPosition.Y, osu_common.Bancho.Objects.pButtonState.None));
				}
			}
			// The flag flips once more per object, on top of any flips from drum-roll ticks.
			flag = !flag;
		}
		// The finished list is handed to ActiveMods, and dac is set from a fixed string.
		GameplayComponent.ActiveMods.ReplayFrames = InputState.ReplayScore.ReplayFrames;
		GameplayComponent.ActiveMods.dac = Module1.ry<string>(-1633594095);
		// Runs after all frames are built, so every frame's mouse position is overwritten to
		// (−150, −150), including the object positions written above.
		InputState.ReplayScore.ReplayFrames.ForEach(TaikoGameplayScreen.DelegateCache.ResetReplayPosition ?? (TaikoGameplayScreen.DelegateCache.ResetReplayPosition = new System.Action<osu_common.Bancho.Objects.bReplayFrame>(TaikoGameplayScreen.DelegateCache.Instance.ResetReplayCursor)));
	}

	private void SetNoteAnimationFrame(HitObject a)
	{
		// Drum rolls take the frame on their StartCircle arrow, and large hits on their own arrow.
		// Other object types are left unchanged.
		if (a is DrumRollObject drumRoll)
		{
			drumRoll.StartCircle.Arrow.Iterator = noteAnimationFrame;
		}
		else if (a is TaikoLargeHit largeHit)
		{
			largeHit.Arrow.Iterator = noteAnimationFrame;
		}
	}

	/// <summary>
	/// Holds one shared instance and static delegate fields. Each field is filled at first use with
	/// a method bound to Instance and reused on later calls. The check a field holds is the method
	/// it was assigned, not its name: IsSliderPredicate holds IsLargeHit, for example.
	/// </summary>
	[System.Serializable]
	private sealed class DelegateCache
	{
		public static readonly TaikoGameplayScreen.DelegateCache Instance = new TaikoGameplayScreen.DelegateCache();

		public static System.Predicate<HitObject> IsSliderPredicate;

		public static System.Predicate<AnimatedSprite2> IsSwellActive;

		public static System.Predicate<AnimatedSprite2> IsSpriteFinished;

		public static System.Predicate<Transformation> IsScaleTransform;

		public static System.Predicate<HitObject> IsSliderNotDrum;

		public static System.Predicate<HitObject> IsNonSliderNote;

		public static System.Action<HitObject> ResetSliderScale;

		public static System.Predicate<HitObject> IsFirstSwell;

		public static System.Action<osu_common.Bancho.Objects.bReplayFrame> ResetReplayPosition;

		internal bool IsLargeHit(HitObject hitObject)
		{
			return hitObject is TaikoLargeHit;
		}

		/// <summary>
		/// Reads transformations[0], so every sprite tested must have at least one transformation.
		/// </summary>
		internal bool IsEarlySprite(AnimatedSprite2 sprite)
		{
			return ((System.Collections.Generic.List<Transformation>)sprite.transformations)[0].EndTime < Clock<int>.Read(AudioEngine.CurrentTime);
		}

		/// <summary>
		/// Returns true for sprites whose isFlipped is false. As the RemoveAll predicate for flying
		/// notes, it therefore removes those sprites.
		/// </summary>
		internal bool IsSpriteVisible(AnimatedSprite2 sprite)
		{
			return !sprite.isFlipped;
		}

		internal bool IsScaleType(Transformation transformation)
		{
			return transformation.Type == osu.Graphics.Sprites.TransformationType.Scale;
		}

		internal bool IsSliderSwell(HitObject hitObject)
		{
			return hitObject is TaikoLargeHit;
		}

		internal bool IsNotSpinner(HitObject hitObject)
		{
			return !(hitObject is DrumRollObject);
		}

		internal void ResetSliderDuration(HitObject hitObject)
		{
			hitObject.oUSqxF8giBFLR1Jpb74tGwg = 200.0;
		}

		/// <summary>
		/// True when bit 1 of the object's Type is set. Initialize uses it to find firstHitCircle.
		/// </summary>
		internal bool IsDrumHit(HitObject hitObject)
		{
			return ((int)hitObject.Type & 1) > 0;
		}

		/// <summary>
		/// Moves a replay frame's mouse to (−150, −150), leaving its time and buttons as they are.
		/// </summary>
		internal void ResetReplayCursor(osu_common.Bancho.Objects.bReplayFrame bReplayFrame)
		{
			bReplayFrame.mouseX = -150f;
			bReplayFrame.mouseY = -150f;
		}
	}
}
