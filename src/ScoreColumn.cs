/*
 * Keeps score entries sorted in a column with one focused entry, and draws them all through one
 * shared sprite manager. AddItem registers an entry and its sprites, and SetFocusedItem adds and
 * tints the focused one. UpdateFocus sorts the list, plays a highlight when the focused entry
 * climbs, then calls LayoutItems. LayoutItems scrolls, numbers, ranks and positions every entry,
 * and in team mode it puts red entries in a second column at TeamOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameModes.Edit.AiMod;
using osu.GameModes.Play.Components;
using osu.GameModes.Play.Rulesets.Taiko;
using osu.GameModes.Tournament.Components;
using osu.Graphics.Primitives;
using osu.Graphics.Sprites;
using osu.Helpers;
using osu_common;

internal class ScoreColumn : IDisposable
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal ScoreColumn(int a, ScoreEntry b, Vector2 e, bool h)
	{
		this.Reversed = h;
		this.VisibleCount = a;
		this.Origin = e;
		if(b != null)
		{
			this.SetFocusedItem(b);
		}
	}

	/// <summary>
	/// Runs after AddItem for a new entry, so this tint replaces the one AddItem set.
	/// </summary>
	internal virtual void SetFocusedItem(ScoreEntry a)
	{
		this.Focused = a;
		if(!this.Items.Contains(this.Focused))
		{
			this.AddItem(this.Focused);
		}
		this.Focused.Background.Colour = new Color(250, 250, 250, 100);
	}

	internal void AddItem(ScoreEntry a)
	{
		this.Items.Add(a);
		a.Manager = this;
		if(a.RankEnabled)
		{
			if(a.SlotIndex == 0 && this.IsTeamMode)
			{
				a.Background.Colour = new Color(97, 190, 255, 150);
			}
			else
			{
				a.Background.Colour = new Color(31, 115, 153, 150);
			}
		}
		this.container.AddSpriteList(a.Sprites);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal virtual bool UpdateFocus(bool a)
	{
		this.Items.Sort();

		bool changed = false;
		if(this.Focused != null)
		{
			int num = this.Items.IndexOf(this.Focused);
			bool isRedTeam = this.Focused.IsRedTeam;
			// A lower index than on the last call means the focused entry climbed; the sprites sit
			// beside its rank text and are mirrored for red, or at its background otherwise.
			if(num < this.lastFocusedIndex)
			{
				this.Focused.Background.ChangeColourFromMarker(Color.White, 200);
				AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1882801930), false, false, true, SkinSource.All), isRedTeam ? Anchor.CentreRight : Anchor.CentreLeft, (isRedTeam ? (this.Focused.RankText.Position + new Vector2(24f, 0f)) : this.Focused.Background.Position) + new Vector2(0f, 15f), 0.99f, false, Color.White);
				sprite.isCulled = true;
				sprite.FadeOut(400);
				// The first sprite stretches to 16 times wide and 1.2 tall over 200 while fading
				// over 400; the second only grows to 1.3 tall over 700.
				sprite.transformations.Add(new Transformation(TransformationType.VectorScale, new Vector2(1f, 1f), new Vector2(16f, 1.2f), GameHost.Time, GameHost.Time + 200, FadeDirection.In));
				if(isRedTeam)
				{
					sprite.FlipEffects = SpriteEffects.FlipHorizontally;
				}
				this.container.AddSprite(sprite);
				AnimatedSprite2 sprite2 = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-586960943), false, false, true, SkinSource.All), isRedTeam ? Anchor.CentreRight : Anchor.CentreLeft, (isRedTeam ? (this.Focused.RankText.Position + new Vector2(24f, 0f)) : this.Focused.Background.Position) + new Vector2(0f, 15f), 1f, false, Color.White);
				this.container.AddSprite(sprite2);
				sprite2.FadeOut(700);
				sprite2.isCulled = true;
				sprite2.transformations.Add(new Transformation(TransformationType.VectorScale, new Vector2(1f, 1f), new Vector2(1f, 1.3f), GameHost.Time, GameHost.Time + 700, FadeDirection.In));
				if(isRedTeam)
				{
					sprite.FlipEffects = SpriteEffects.FlipHorizontally;
					sprite2.FlipEffects = SpriteEffects.FlipHorizontally;
				}
			}
			// A move either way counts as a change; lastFocusedIndex starts at 0, so the first
			// call reports a change unless focus is at index 0.
			changed = !(num == this.lastFocusedIndex);
			this.lastFocusedIndex = num;
			this.LayoutItems(a);
		}
		return changed;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void LayoutItems(bool a)
	{
		int num = this.Items.IndexOf(this.Focused);
		// Scrolls so the focused entry is the last visible row: VisibleCount 5 with focus at index
		// 7 makes index 3 the first visible one. Team mode skips one more, since index 0 stays
		// visible there.
		int num2 = (num > this.VisibleCount - 1) ? (num - (this.VisibleCount - 1)) : 0;
		if(this.IsTeamMode && num2 > 0)
		{
			num2++;
		}
		int num3 = 0;
		int num4 = 0;
		// Rank cutoff: SlotCount in live online play without spectating or Autoplay, otherwise the
		// entry count, minus one offline when the last entry is the replay score.
		int num5 = (InputState.IsOnline && !InputState.IsSpectating && !ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Autoplay)) ? this.SlotCount : this.Items.Count;
		if(!InputState.IsOnline && this.Items.Count > 0 && this.Items[this.Items.Count - 1].Player != null && (object)this.Items[this.Items.Count - 1].Player == (object)InputState.ReplayScore)
		{
			num5--;
		}
		int num6 = 1;
		int num7 = 0;
		while(num7<this.Items.Count)
		{
			ScoreEntry y = this.Items[num7];
			bool flag2 = this.Items[num7].Team == SlotTeams.Red;
			int num8 = flag2 ? num4 : num3;
			bool flag3 = (num7 >= num2 && num8 < this.VisibleCount) || (this.IsTeamMode && num7 == 0);
			if(flag3 && this.IsHighlighting && y != this.Focused && y.RankEnabled)
			{
				// SlotCount 10 and index 5 give 0.8 - 0.15 = 0.65.
				y.Alpha = 0.8f - (float)num7 / (float)this.SlotCount * 0.3f;
			}
			if(num7 > 0)
			{
				// With GroupByKey, equal scores share a slot: scores 900, 900, 800 give slots 1,
				// 1, 2.
				if(!this.GroupByKey || this.Items[num7 - 1].Score != y.Score)
				{
					num6++;
				}
			}
			y.SlotIndex = num6;
			if(y.Passed)
			{
				// The rank text is index + 1, not SlotIndex, so tied entries still show different
				// numbers; passed entries beyond the cutoff get a fixed text, except in
				// MultiplayerRoom2.
				y.SetRank(((y.SlotIndex > num5) && !(GameplayComponent.Instance is MultiplayerRoom2)) ? Module1.ry<string>(-679845399) : ((num7 + 1).ToString()));
			}
			// Hidden entries don't advance their team's row counter, so they move to the row that
			// the next visible entry of the same team takes.
			y.Animate(this.Origin + (flag2 ? this.TeamOffset : Vector2.Zero) + this.ItemSpacing * (float)num8, flag3, a);
			if(flag3)
			{
				if(flag2)
				{
					num4++;
				}
				else
				{
					num3++;
				}
			}
			num7++;
		}
	}

	internal void Draw()
	{
		this.container.DrawSprites();
	}

	public void ShowLabel(string a)
	{
		if(this.labelSprite != null)
		{
			this.labelSprite.FadeOut(100);
		}
		// The label goes one row below the last visible row; the old label fades over 100 and this
		// one over 6000.
		this.labelSprite = new TextSprite(a, 12f, this.Origin + this.ItemSpacing * (float)this.VisibleCount, 1f, false, Color.White);
		this.labelSprite.TextBold = true;
		this.labelSprite.FadeOut(6000);
		this.container.AddSprite(this.labelSprite);
	}

	public void Dispose()
	{
		if(this.scoreboard != null)
		{
			this.scoreboard.Detach();
		}
		if(this.container != null)
		{
			this.container.Dispose();
			this.container = null;
		}
	}

	internal readonly int VisibleCount;

	internal readonly List<ScoreEntry> Items = new List<ScoreEntry>();

	internal Vector2 Origin;

	internal Vector2 ItemSpacing = new Vector2(0f, 36f);

	internal SpriteManager3 container = new SpriteManager3(true);

	internal bool Reversed;

	internal bool IsHighlighting;

	private int lastFocusedIndex;

	internal ScoreEntry Focused;

	internal int SlotCount;

	internal Vector2 TeamOffset = new Vector2((float)(GameHost.ScreenWidth - 115), 0f);
	public bool IsTeamMode;

	public bool GroupByKey;

	private TextSprite labelSprite;

	/// <summary>
	/// Made on the first read of Scoreboard; Dispose detaches it.
	/// </summary>
	private ScoreboardDisplay scoreboard;

	/// <summary>
	/// How the column shows: its opacity, title and scrolling.
	/// </summary>
	internal ScoreboardDisplay Scoreboard
	{
		get
		{
			if (this.scoreboard == null)
			{
				this.scoreboard = new ScoreboardDisplay(this);
			}
			return this.scoreboard;
		}
	}
}
