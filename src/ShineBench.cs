/*
 * Builds overlay and menu pieces on top of sprite managers and animated sprites. HighlightOverlay
 * owns one rectangle sprite plus optional child sprites. It fades them in and out through Show and
 * Hide and raises Clicked from the sprite's Completed event. MessageTicker posts text lines
 * through the game scheduler, pushing older lines upward and fading them beside a looping spinner.
 * PagedItemGrid keeps a ToggleMenuItem among its items and moves it to the end on relayout, and
 * SelectableListItem adds an optional badge sprite whose opacity is driven by its parent sprite.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal class HighlightOverlay : IDisposable
{
	private Point Pos;

	private Point Hitbox;

	private bool isClickable;

	private bool isVisible;

	internal List<AnimatedSprite2> children = new List<AnimatedSprite2>();

	internal Color dimColor = new Color(0, 0, 0, 85);

	internal Color fadeColor = new Color(170, 170, 170, 128);

	internal Color highlightColor = new Color(0, 85, 85, 85);

	internal object tag;

	internal string label;

	internal int depth;

	private AnimatedSprite2 sprite;

	private AnimationGroup group;

	private SpriteManager3 spriteManager;

	internal Point Position
	{
		get
		{
			return Pos;
		}
		set
		{
			Pos = value;
			// Scale is each coordinate divided by 16, so (320, 32) gives a scale of (20, 2).
			sprite.Scale = new Vector2((float)value.X / 16f, (float)value.Y / 16f);
		}
	}

	internal Point Size
	{
		get
		{
			return Hitbox;
		}
		set
		{
			Hitbox = value;
			// Moves the sprite to the point's coordinates with zero duration, so the change is
			// immediate.
			sprite.MoveTo(new Vector2(value.X, value.Y), 0);
		}
	}

	/// <summary>
	/// Setting true calls Show with no delay. Both Show and Hide do nothing if the overlay is
	/// already in that state.
	/// </summary>
	internal bool Active
	{
		get
		{
			return isVisible;
		}
		set
		{
			if (value)
			{
				Show(0);
				return;
			}
			Hide();
		}
	}

	internal bool DarkMode
	{
		get
		{
			return isClickable;
		}
		set
		{
			// The getter and setter share isClickable with the constructor and Show, which pick
			// highlightColor or dimColor from it. Clearing transformations first stops any running
			// fade from overriding the instant recolour.
			isClickable = value;
			if (value)
			{
				sprite.transformations.Clear();
				sprite.FadeColourTo(highlightColor, 0);
			}
			else
			{
				sprite.transformations.Clear();
				sprite.FadeColourTo(dimColor, 0);
			}
		}
	}

	internal event EventHandler Clicked;

	internal HighlightOverlay(AnimationGroup anim, SpriteManager3 game, Point pos, Point point, bool newbox)
	{
		Pos = pos;
		Hitbox = point;
		group = anim;
		spriteManager = game;
		isClickable = newbox;
		isVisible = false;
		// The colour is chosen by the flag and is used as both ends of the pulse below.
		Color col = newbox ? highlightColor : dimColor;
		sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1058697080)), FieldType.Gamefield640x480, Anchor.TopLeft, RestartTarget.Game, new Vector2(point.X, point.Y), 1f, true, Color.TransparentBlack, null);
		sprite.isCulledOnScreen = true;
		sprite.Scale = new Vector2((float)pos.X / 16f, (float)pos.Y / 16f);
		sprite.pendingTransformations = new List<Transformation>();
		sprite.pendingTransformations.Add(new Transformation(col, fadeColor, 0, 10));
		// Alpha becomes a 0–1 fade value: highlightColor's 85 gives about 0.333, and fadeColor's
		// 128 gives about 0.502.
		sprite.pendingTransformations.Add(new Transformation(TransformationType.Fade, (float)col.A / 255f, (float)fadeColor.A / 255f, 0, 20));
		sprite.repeatTransformations = new List<Transformation>();
		// The repeating pair reverses the pending pair, going from fadeColor back to the chosen
		// colour over a longer span.
		sprite.repeatTransformations.Add(new Transformation(fadeColor, col, 0, 100));
		sprite.repeatTransformations.Add(new Transformation(TransformationType.Fade, (float)fadeColor.A / 255f, (float)col.A / 255f, 0, 200));
		// The sprite's Completed event is forwarded as this overlay's Clicked event.
		sprite.Completed += new EventHandler(OnSpriteClicked);
		spriteManager.AddSprite(sprite);
	}

	private void OnSpriteClicked(object p, EventArgs e)
	{
		if (this.Clicked != null)
		{
			this.Clicked(this, EventArgs.Empty);
		}
	}

	internal void Show(int dur)
	{
		if (!isVisible)
		{
			Color col = isClickable ? highlightColor : dimColor;
			foreach (AnimatedSprite2 child in children)
			{
				child.transformations.Clear();
				child.FadeIn(200);
			}
			sprite.transformations.Clear();
			sprite.FadeColourTo(col, 0);
			// The fade starts dur ms after the current time and lasts 200 ms. With Time 1000 and
			// dur 500, it runs from 1500 to 1700.
			sprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, (float)col.A / 255f, GameHost.Time + dur, GameHost.Time + dur + 200));
			sprite.isFinishedFlag = true;
			sprite.hasAnimations = true;
			isVisible = true;
		}
	}

	internal void Hide()
	{
		if (!isVisible)
		{
			return;
		}
		foreach (AnimatedSprite2 item in children)
		{
			item.transformations.Clear();
			item.FadeOut(0);
		}
		// Children and the main sprite fade out at once, and their transformations are cleared
		// first, so no pending fade-in can bring them back.
		sprite.hasAnimations = false;
		sprite.transformations.Clear();
		sprite.FadeOut(0);
		isVisible = false;
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		// Sprites are touched only when disposing is true, because the finalizer passes false and
		// must not reach other managed objects.
		if (disposing)
		{
			foreach (AnimatedSprite2 item in children)
			{
				spriteManager.RemoveSprite(item);
				item.Dispose();
			}
			spriteManager.RemoveSprite(sprite);
			sprite.Dispose();
		}
	}

	~HighlightOverlay()
	{
		Dispose(false);
	}
}

internal class MessageTicker : IDisposable
{
	private TextSprite textTemplate;

	private AnimatedSprite2 spinner;

	/// <summary>
	/// Messages and the spinner live in separate managers, so each can be drawn and disposed
	/// independently.
	/// </summary>
	private SpriteManager3 messageSprites = new SpriteManager3(true);

	private SpriteManager3 spinnerSprites = new SpriteManager3(true);

	/// <summary>
	/// ShowMessage clears this flag and only Reset sets it again, so at most one message is
	/// scheduled between Resets.
	/// </summary>
	private bool canShow = true;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public MessageTicker(string name)
	{
		textTemplate = new TextSprite("", 14f, new Vector2((float)(GameHost.WindowWidth / 2), 240f), 1f, true, Color.White);
		textTemplate.Anchor = Anchor.Centre;
		spinnerSprites.AddSprite(new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(131999233)), Vector2.Zero, 1f, true, Color.White));
		spinner = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1097850319)), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, new Vector2(0f, 70f), 1f, true, Color.White);
		// One full turn every 1500 ms, set to loop.
		Transformation rotation = new Transformation(TransformationType.Rotation, 0f, (float)Math.PI * 2f, GameHost.Time, GameHost.Time + 1500);
		rotation.Loop = true;
		spinner.isLooping = true;
		spinner.transformations.Add(rotation);
		spinner.FadeInFromZero(2000);
		spinnerSprites.AddSprite(spinner);
		// The name becomes the first message, which uses up the canShow gate until Reset.
		ShowMessage(name);
	}

	public void Dispose()
	{
		DisposeResources(true);
	}

	protected virtual void DisposeResources(bool disposing)
	{
		messageSprites.Dispose();
		spinnerSprites.Dispose();
	}

	public void ShowMessage(string text)
	{
		if (!canShow)
		{
			return;
		}
		canShow = false;
		// The work runs later on the scheduler. The new message is added before the loop, so it is
		// moved and faded along with the older visible lines.
		GameHost.Scheduler.Add(delegate
		{
			AnimatedSprite2 message = textTemplate.Clone();
			message.Text = text;
			messageSprites.AddSprite(message);
			foreach (AnimatedSprite2 sprite in messageSprites.Sprites)
			{
				// Lines already above the top edge have their transformations cleared instead of
				// being moved further.
				if (sprite.Position.Y < 0f)
				{
					sprite.transformations.Clear();
					sprite.isFlipped = false;
				}
				else if (sprite.Opacity > 0.01)
				{
					sprite.MoveBy(new Vector2(0f, -20f), 500);
					sprite.FadeOut(10000);
					sprite.isFlipped = false;
				}
			}
		});
	}

	public void Reset()
	{
		// Both managers are drawn before the gate reopens for the next message.
		messageSprites.DrawSprites();
		spinnerSprites.DrawSprites();
		canShow = true;
	}
}

/// <summary>
/// Registers actionOn with the first button and actionOff with the second, each with its own
/// colour.
/// </summary>
internal class DualOptionMenu : ScoreListComponent
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal DualOptionMenu(string name, EventHandler actionOn, EventHandler actionOff)
		: base(name, true)
	{
		AddButton(Module1.rz<string>(1995804018), Color.YellowGreen, actionOn);
		AddButton(Module1.rx<string>(760978172), Color.OrangeRed, actionOff);
	}
}

internal class ToggleMenuItem : ItemButton
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal ToggleMenuItem(Vector2 position, float depth, bool hyperE, bool ex)
		: base(null, null, position, depth, hyperE, ex, new Transformation(Color.LightGray, Color.White, 0, 200))
	{
		sprite.Texture = SkinManager.LoadTexture(Module1.rx<string>(1298944662));
		sprite.Colour = Color.LightGray;
		sprite.Origin2 = new Vector2(70f, 12f);
		sprite.hasAnimations = true;
		sprite.Completed += OnInnerClicked;
	}
}

internal partial class PagedItemGrid : ItemGrid
{
	private ToggleMenuItem toggleItem;

	internal event EventHandler SelectionChanged;

	internal event EventHandler ToggleClicked;

	internal PagedItemGrid(SpriteManager3 manager, int size, Vector2 position, float depth, bool hyperE, Color colour)
		: base(manager, size, position, depth, hyperE, colour)
	{
		// The offset depends on Items.Count after the base constructor. With ItemsPerColumn 5 and
		// Count 7, X gains 2*74+1*10 = 158, and Y changes by 6-14*2 = -22.
		Vector2 pos = new Vector2(position.X + (float)(Items.Count % ItemsPerColumn * 74 + Items.Count / ItemsPerColumn * 10), position.Y + 6f - 14f * (float)(1 + Items.Count / ItemsPerColumn));
		toggleItem = new ToggleMenuItem(pos, 1f, false, false);
		toggleItem.Clicked += delegate
		{
			if (this.ToggleClicked != null)
			{
				this.ToggleClicked(this, null);
			}
		};
		SpriteList.AddRange(toggleItem.children);
		manager.AddSpriteList(toggleItem.children);
		// The toggle is inserted first, and MoveSelectedLast later moves it to the end.
		Items.Insert(0, toggleItem);
	}

	internal override ItemButton InsertItem(string name, object coll, bool top)
	{
		// A non-top insert goes at Count-1, just before the last item.
		return InsertAt(name, coll, top ? 0 : (Items.Count - 1));
	}

	protected override ItemButton CreateElement(string name, object data, Vector2 position, float depth)
	{
		ChatChannel channel = data as ChatChannel;
		// A badge is requested only when the data is a ChatChannel with AutoJoin set.
		bool autoJoin = channel != null && channel.AutoJoin;
		SelectableListItem item = new SelectableListItem(name, data, position, depth, ItemHyperE, ItemEx, ItemTransformation, autoJoin);
		item.Clicked2 += new EventHandler(OnItemBadgeClicked);
		return item;
	}

	internal void UpdateItemsPerRow()
	{
		// The grid uses 13 per row when something is current or the active sprite is tagged with
		// an ItemButton, and 6 otherwise. It relays out only when this changes.
		int num = ((Current != null || Manager.ActiveSprite != null && Manager.ActiveSprite.Tag is ItemButton) ? 13 : 6);
		if (num != ItemsPerRow)
		{
			ItemsPerRow = num;
			MoveSelectedLast();
		}
	}

	internal void SelectPrevious()
	{
		// Wraps backward and skips the last slot. With Count 5 and index 0, 4 becomes 3.
		int index = (Items.IndexOf(SelectedItem) - 1 + Items.Count) % Items.Count;
		if (index == Items.Count - 1)
		{
			index--;
		}
		Select(Items[index], false);
	}

	internal void SelectNext()
	{
		// Wraps forward and skips the last slot. With Count 5 and index 3, 4 becomes 0.
		int index = (Items.IndexOf(SelectedItem) + 1 + Items.Count) % Items.Count;
		if (index == Items.Count - 1)
		{
			index = 0;
		}
		Select(Items[index], false);
	}

	internal override void MoveSelectedLast()
	{
		if (Items.Count != 0)
		{
			// The toggle is put back at the end before the base reorders, so the last-slot skips
			// above stay aligned.
			if (Items[Items.Count - 1] != toggleItem)
			{
				Items.Remove(toggleItem);
				Items.Add(toggleItem);
			}
			base.MoveSelectedLast();
		}
	}

	public int FirstVisibleIndex
	{
		get
		{
			// With Count 11, ItemsPerColumn 5 and ItemsPerRow 6, this gives 10/5*6 = 12.
			return (Items.Count - 1) / ItemsPerColumn * ItemsPerRow;
		}
	}
}

internal class SelectableListItem : ItemButton
{
	internal AnimatedSprite2 badgeSprite;

	internal bool hasBadge;

	internal event EventHandler Clicked2;

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal SelectableListItem(string name, object obj, Vector2 pos, float depth, bool hyperE, bool ex, Transformation t, bool notes)
		: base(name, obj, pos, depth, hyperE, ex, t)
	{
		hasBadge = notes;
		// Without a badge, badgeSprite stays null and no opacity handlers are attached.
		if (!notes)
		{
			return;
		}
		// An alpha of 1 starts the badge nearly invisible, and a depth of +0.0002 places it just
		// past the item's own sprite.
		badgeSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1390887788)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, pos, depth + 0.0002f, true, new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 1))
		{
			Origin2 = new Vector2(-45f, 10f),
			hasAnimations = true
		};
		badgeSprite.Completed += OnBadgeClicked;
		badgeSprite.Tag = this;
		badgeSprite.sequenceDuration = -10;
		// The badge's own Reset copies the parent's opacity, and its Updated sets 1% of it. The
		// parent's Reset and Updated set fixed values of 0.4 and 0.01.
		badgeSprite.Reset += delegate
		{
			badgeSprite.Opacity = sprite.Opacity * 1f;
		};
		badgeSprite.Updated += delegate
		{
			badgeSprite.Opacity = sprite.Opacity * 0.01f;
		};
		sprite.Reset += delegate
		{
			badgeSprite.Opacity = 0.4f;
		};
		sprite.Updated += delegate
		{
			badgeSprite.Opacity = 0.01f;
		};
		children.Add(badgeSprite);
	}

	private void OnBadgeClicked(object sender, EventArgs e)
	{
		// Clicked2 carries null event args, and PagedItemGrid subscribes OnItemBadgeClicked to it.
		if (this.Clicked2 != null)
		{
			this.Clicked2(this, null);
		}
	}
}
