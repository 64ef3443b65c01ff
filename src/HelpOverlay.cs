/*
 * Builds a small overlay from a background, a spinning sprite and a status line, all held in the
 * inherited clock's sprite list, and shows a help panel when a modifier key plus F1 is pressed.
 * Setting a non-empty StatusMessage makes the overlay visible, and IsVisible fades and slides
 * every clock sprite in or out. ToggleHelp either builds a fresh TextContainer on the overlay
 * sprite manager and wires its Completed and Activated events, or dismisses the current panel once
 * it reports finished. OnReset eases the clock's alpha toward 0 on the first gameplay frame and
 * toward 1 otherwise.
 */
using osu_common.Helpers;
using osu.Graphics.Sprites;
using osu.Graphics;
using osu_common;
using osu.Helpers;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

internal class HelpOverlay : ManagedResourceBase
{
	private AnimatedSprite2 spinnerSprite;

	private TextSprite statusText;

	private AnimatedSprite2 backgroundSprite;

	private bool isVisible;

	private const int SlideOffset = 25;

	private TextContainer helpContainer;

	public HelpOverlay()
	{
		this.backgroundSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-646736988)), FieldType.NativeSnapBottomCentre, Anchor.Centre, RestartTarget.Game, new Vector2(0f, 0f), 0.8f, true, new Color(0, 0, 0, 128));
		this.clock.AddSprite(this.backgroundSprite);
		this.spinnerSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1252358064)), FieldType.NativeSnapBottomCentre, Anchor.Centre, RestartTarget.Game, new Vector2(-100f, 11f), 1f, true, Color.White);
		// One full turn (2π radians) every 1500 ms from now, looped so the spinner keeps rotating.
		Transformation rotation = new Transformation(TransformationType.Rotation, 0f, 6.2831855f, GameHost.Time, GameHost.Time + 1500);
		rotation.Loop = true;
		this.spinnerSprite.isLooping = true;
		this.spinnerSprite.transformations.Add(rotation);
		this.spinnerSprite.FadeInFromZero(2000);
		this.clock.AddSprite(this.spinnerSprite);
		this.statusText = new TextSprite(Module1.rz<string>(-668274450), 8f, new Vector2(-88f, 18f), 1f, true, Color.White);
		this.statusText.AlwaysRender = false;
		this.statusText.VisibleOnSongSelect = false;
		this.statusText.LayoutMode = FieldType.NativeSnapBottomCentre;
		this.clock.AddSprite(this.statusText);
		// Every sprite starts invisible and 25 units above its spot, so the first IsVisible = true
		// fades it in and eases it down to InitialPosition.
		this.clock.Sprites.ForEach(sprite =>
		{
			sprite.Opacity = 0f;
			sprite.Position.Y -= 25f;
		});
		KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyEventHandler((object sender, Keys key) =>
		{
			if (KeyboardHandler.IsModifierHeld && key == Keys.F1)
			{
				this.ToggleHelp();
			}
		});
	}

	private void ToggleHelp()
	{
		// A panel is built when none exists or the current one has not finished; an unfinished one
		// is disposed first so only one container stays on screen.
		if (this.helpContainer == null || !this.helpContainer.isFinishedFlag)
		{
			if (this.helpContainer != null)
			{
				this.helpContainer.Dispose();
			}
			this.StatusMessage = Module1.ry<string>(-1454231756);
			this.helpContainer = new TextContainer(Module1.rw<string>(808986682), new Vector2(-100f, 0f), new Vector2(550f, GameHost.BaseHeight + 260f * GameHost.WindowRatio), 0.8f, Color.TransparentWhite);
			this.helpContainer.hasAnimations = true;
			this.helpContainer.Completed += new EventHandler(this.OnHelpClicked);
			this.helpContainer.Activated += new VoidDelegate(this.OnHelpActivated);
			GameHost.OverlaySpriteManager.AddSprite(this.helpContainer);
			return;
		}
		// Dismissal path for a finished panel: hide the overlay, slide the panel back to x = -100
		// and fade it out over 500 ms.
		this.IsVisible = false;
		this.helpContainer.isFlipped = false;
		this.helpContainer.ownsTexture = true;
		this.helpContainer.MoveToWithEasing(new Vector2(-100f, 0f), 500, FadeDirection.In);
		this.helpContainer.hasAnimations = false;
		this.helpContainer.FadeOut(500);
	}

	internal string StatusMessage
	{
		get
		{
			return this.statusText.Text;
		}
		set
		{
			// Null or empty text leaves visibility as it is; only a non-empty message shows the
			// overlay.
			if (!string.IsNullOrEmpty(value))
			{
				this.IsVisible = true;
			}
			this.statusText.Text = value;
		}
	}

	internal override void OnReset()
	{
		if (GameplayComponent.IsFirstFrame && this.clock.Alpha > 0f)
		{
			// Alpha moves 0.01 per call and is clamped to [0, 1], so going from 1 to 0 takes 100
			// calls.
			this.clock.Alpha = Math.Max(0f, this.clock.Alpha - 0.01f);
		}
		else if (!GameplayComponent.IsFirstFrame && this.clock.Alpha < 1f)
		{
			this.clock.Alpha = Math.Min(1f, this.clock.Alpha + 0.01f);
		}
		base.OnReset();
	}

	internal bool IsVisible
	{
		get
		{
			return this.isVisible;
		}
		set
		{
			// Returning early on an unchanged value keeps running fades and moves from being
			// restarted.
			if (value == this.isVisible)
			{
				return;
			}
			this.isVisible = value;
			foreach (AnimatedSprite2 sprite in this.clock.Sprites)
			{
				if (this.isVisible)
				{
					sprite.FadeIn(500);
					sprite.MoveToWithEasing(sprite.InitialPosition, 500, FadeDirection.In);
					continue;
				}
				// Hiding is slower than showing: a 3000 ms fade while easing 25 units up over 1500
				// ms.
				sprite.FadeOut(3000);
				sprite.MoveToWithEasing(new Vector2(sprite.InitialPosition.X, sprite.InitialPosition.Y - 25f), 1500, FadeDirection.Out);
			}
		}
	}

	private void OnHelpClicked(object sender, EventArgs e)
	{
		GameHost.OpenUrl(Module1.rz<string>(-218133834));
		this.IsVisible = false;
		this.helpContainer.isFlipped = false;
		this.helpContainer.ownsTexture = true;
		this.helpContainer.FadeOut(500);
	}

	private void OnHelpActivated()
	{
		this.helpContainer.FadeIn(500);
		// The panel was created at x = -100, so moving it 100 to the right lands it at x = 0.
		this.helpContainer.MoveByWithEasing(new Vector2(100f, 0f), 500, FadeDirection.In);
		this.helpContainer.offsetY = 260;
		this.StatusMessage = Module1.rw<string>(1247887147);
	}
}
