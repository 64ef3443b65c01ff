/*
 * Builds and updates the on-screen row for one multiplayer match from its bMatch data. Refresh
 * builds the row's sprites on its first call, and on later calls slides them to a new row
 * position. On every call it then restyles the slot frames, avatars, mode icon, background and
 * text from the match's current state. The host's slot feeds one large avatar, and other slots
 * feed up to seven small ones in slot order. Update events on the background and frames call
 * Highlight, completion events ask the lobby to join the match, and CompareTo orders rows.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho;
using osu_common.Helpers;
using Objects = osu_common.Bancho.Objects;

internal class MatchListItem : IComparable<MatchListItem>
{
	internal Objects.bMatch Match;

	private List<AvatarSprite> slotAvatars = new List<AvatarSprite>();

	/// <summary>
	/// Null until the first Refresh, so its null-ness tells Refresh whether to build or move the
	/// row; it holds every sprite the row draws, with the background added last.
	/// </summary>
	internal List<AnimatedSprite2> Sprites;

	private TextSprite infoText;

	private TextSprite rankText;

	private List<AnimatedSprite2> slotFrames = new List<AnimatedSprite2>();

	private AvatarSprite hostAvatar;

	private AnimatedSprite2 modeSprite;

	private AnimatedSprite2 backgroundSprite;

	private TextSprite nameText;

	private TextSprite beatmapText;

	private AnimatedSprite2 lockSprite;

	/// <summary>
	/// Position given to the first Refresh; later calls place each sprite by its offset from this
	/// point.
	/// </summary>
	private Vector2 initialPosition;

	private AnimatedSprite2 hostFrame;

	private static readonly Color occupiedSlotColour = new Color(255, 255, 255, 255);

	private static readonly Color hostColour = new Color(60, 255, 0, 255);

	internal bool SkipIntro;

	/// <summary>
	/// Starts null, so the library lookup runs only when the checksum differs from the last one
	/// seen.
	/// </summary>
	private string lastBeatmapChecksum;

	private bool hasBeatmap;

	private static readonly Color openSlotColour = new Color(0, 0, 0, 100);

	public MatchListItem(Objects.bMatch match)
	{
		Match = match;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Refresh(Vector2 position)
	{
		// Returned to the caller, so only the building call reports true.
		bool created = Sprites == null;
		if (created)
		{
			initialPosition = position;
			Sprites = new List<AnimatedSprite2>();
			backgroundSprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, 0.89f, true, new Color(255, 255, 255, 25));
			backgroundSprite.isCulledOnScreen = true;
			backgroundSprite.Scale = new Vector2(544f, 48f);
			backgroundSprite.scaleValue = 1.6f;
			backgroundSprite.Reset += delegate
			{
				backgroundSprite.Opacity = 0.4f;
			};
			backgroundSprite.Updated += OnHover;
			backgroundSprite.Completed += OnClick;
			infoText = new TextSprite(string.Empty, 12f, position + new Vector2(20f, 0f), 0.9f, true, Color.White);
			infoText.TextBold = true;
			Sprites.Add(infoText);
			rankText = new TextSprite(string.Empty, 11f, position + new Vector2(56f, 13f), 0.9f, true, Color.White);
			Sprites.Add(rankText);
			nameText = new TextSprite(string.Empty, 12f, position + new Vector2(240f, 0f), 0.9f, true, Color.White);
			nameText.TextBold = true;
			Sprites.Add(nameText);
			beatmapText = new TextSprite(string.Empty, 11f, position + new Vector2(240f, 11f), 0.9f, true, Color.White);
			Sprites.Add(beatmapText);
			lockSprite = new AnimatedSprite2(SkinManager.LoadTexture(StringPool.DecodeA<string>(2122819318)), position + new Vector2(3f, 5f), 0.895f, true, Color.TransparentWhite);
			Sprites.Add(lockSprite);
			modeSprite = new AnimatedSprite2((SkinTexture)null, position + new Vector2(0f, 3f), 0.894f, true, Color.White);
			Sprites.Add(modeSprite);
			Vector2 slotPosition = position + new Vector2(210f, 25f);
			hostAvatar = new AvatarSprite(null, null, 200, slotPosition, 0.920001f);
			hostFrame = new AnimatedSprite2(SkinManager.LoadTexture(StringPool.DecodeB<string>(-1598303520)), Anchor.Centre, slotPosition, 0.92f, true, hostColour);
			hostFrame.Opacity = 1f;
			hostFrame.scaleValue = 1.4f;
			hostFrame.hasAnimations = true;
			hostFrame.Updated += delegate
			{
				Highlight();
			};
			hostFrame.Completed += OnClick;
			Sprites.Add(hostAvatar);
			Sprites.Add(hostFrame);
			// Seven small slots spaced 33 apart from x 251.4, so the last one (i = 6) sits at
			// offset 449.4.
			for (int i = 0; i < 7; i++)
			{
				slotPosition = position + new Vector2((float)i * 33f + 251.4f, 34.4f);
				slotAvatars.Add(new AvatarSprite(null, null, 200, slotPosition, 0.920001f));
				AnimatedSprite2 frame = new AnimatedSprite2(SkinManager.LoadTexture(StringPool.DecodeA<string>(-1104979622)), Anchor.Centre, slotPosition, 0.92f, true, Color.TransparentWhite);
				frame.Opacity = 0f;
				frame.scaleValue = 0.82f;
				frame.hasAnimations = true;
				frame.Updated += delegate
				{
					Highlight();
				};
				frame.Completed += OnClick;
				slotFrames.Add(frame);
			}
			Sprites.AddRange(slotFrames);
			foreach (AvatarSprite item in slotAvatars)
			{
				Sprites.Add(item);
			}
			Sprites.Add(backgroundSprite);
		}
		else
		{
			foreach (AnimatedSprite2 item2 in Sprites)
			{
				// Keeps the layout by keeping each offset: a sprite built at initial+(240,0) eases
				// to position+(240,0) over 500 ms.
				Vector2 target = position + (item2.InitialPosition - initialPosition);
				item2.MoveToWithEasing(target, 500, FadeDirection.In);
			}
		}
		// The lock shows only when a password is required; otherwise it is clipped.
		lockSprite.isClipped = !Match.passwordRequired;
		// minRank starts high so the first ranked player lowers it; a GlobalRank of 0 counts as
		// unranked and sets hasUnranked instead of touching minRank.
		float minRank = 1000000f;
		float maxRank = 0f;
		bool hasUnranked = false;
		// Counts non-host slots only. If more than seven non-host slots come up, the break ends
		// the whole loop, so later slots are not processed.
		int slotIndex = -1;
		for (int i = 0; i < 8; i++)
		{
			MatchSlotContext context = new MatchSlotContext();
			context.Owner = this;
			int userId = Match.slotId[i];
			AnimatedSprite2 frame;
			// The slot holding the host's id goes to the large host avatar and frame; every other
			// slot takes the next small slot.
			if (userId != Match.hostId)
			{
				slotIndex++;
				if (slotIndex >= slotAvatars.Count)
				{
					break;
				}
				context.Slot = slotAvatars[slotIndex];
				frame = slotFrames[slotIndex];
				if (Match.slotStatus[i] != Objects.SlotStatus.Locked)
				{
					frame.isClipped = false;
					if (Match.slotStatus[i] != Objects.SlotStatus.Open)
					{
						frame.hasAnimations = true;
						frame.FadeColourTo(occupiedSlotColour, 200);
						frame.FadeTo(1f, 200, FadeDirection.None);
					}
					else
					{
						frame.hasAnimations = false;
						frame.FadeColourTo(openSlotColour, 200);
						// 0.39215687 is 100/255, matching the alpha of openSlotColour.
						frame.FadeTo(0.39215687f, 200, FadeDirection.None);
					}
				}
				else
				{
					// Locked slots hide their frame by clipping it and skip the colour fades.
					frame.isClipped = true;
				}
			}
			else
			{
				context.Slot = hostAvatar;
				frame = hostFrame;
			}
			// A negative id means no user; a slot that still shows someone is then cleared and
			// faded out over 500 ms.
			if (userId >= 0)
			{
				UserPanel user = BanchoClient.GetUserById(userId);
				if (user != null)
				{
					if (user.GlobalRank < minRank)
					{
						if (user.GlobalRank == 0)
						{
							hasUnranked = true;
						}
						else
						{
							minRank = user.GlobalRank;
						}
					}
					if (user.GlobalRank > maxRank)
					{
						maxRank = user.GlobalRank;
					}
					// Tag is compared by reference, so the avatar is reloaded only when a
					// different user object fills the slot.
					if (context.Slot.Tag != (object)user)
					{
						context.Slot.Tag = user;
						frame.assetName = string.Format(user.Username + StringPool.DecodeC<string>(-1174079759) + user.GlobalRank.ToString() + StringPool.DecodeC<string>(284353167) + user.Location, new object[0]);
						// Host avatars are sized 63 and others 36; when ApplyAvatar returns true,
						// the scale-in intro runs once the texture has loaded.
						if (user.ApplyAvatar(context.Slot, context.Slot == hostAvatar ? 63f : 36f))
						{
							context.Slot.TextureLoaded += new VoidDelegate(context.AddScaleTransform);
						}
					}
				}
			}
			else if (context.Slot.Tag != null)
			{
				frame.assetName = null;
				context.Slot.Tag = null;
				context.Slot.Texture = null;
				context.Slot.FadeOut(500);
			}
		}
		// Any other play mode keeps whatever mode texture was set before.
		switch (Match.playMode)
		{
			case PlayModes.Osu:
				modeSprite.Texture = SkinManager.LoadTexture(StringPool.DecodeD<string>(-547792139));
				break;
			case PlayModes.CatchTheBeat:
				modeSprite.Texture = SkinManager.LoadTexture(StringPool.DecodeE<string>(190142344));
				break;
			case PlayModes.Taiko:
				modeSprite.Texture = SkinManager.LoadTexture(StringPool.DecodeA<string>(-708455770));
				break;
			case PlayModes.OsuMania:
				modeSprite.Texture = SkinManager.LoadTexture(StringPool.DecodeB<string>(678847701));
				break;
		}
		if (lastBeatmapChecksum != Match.beatmapChecksum)
		{
			hasBeatmap = !string.IsNullOrEmpty(Match.beatmapChecksum) && BeatmapLibrary.FindBeatmapByHash(Match.beatmapChecksum) != null;
			lastBeatmapChecksum = Match.beatmapChecksum;
		}
		backgroundSprite.hasAnimations = true;
		// All alpha 25: dark grey while in progress, otherwise green if the beatmap is found
		// locally and red if not.
		backgroundSprite.Colour = Match.inProgress ? new Color(20, 20, 20, 25) : (hasBeatmap ? new Color(159, 229, 38, 25) : new Color(229, 65, 38, 25));
		infoText.Colour = Match.inProgress ? Color.Gray : Color.White;
		nameText.Colour = Match.inProgress ? Color.Gray : Color.White;
		infoText.Text = string.Format(StringPool.DecodeA<string>(1038121714), GeneralHelper.FormatEnum(Match.playMode.ToString()), Match.slotUsedCount, Match.slotOpenCount, GeneralHelper.FormatEnum(Match.matchTeamType.ToString()));
		// With an unranked player, the second format is chosen only when some ranked player exists
		// (maxRank > 0). Otherwise ranks 120 and 4500 give differing min and max and pick the
		// range format, while a single rank picks the other one.
		if (hasUnranked)
		{
			rankText.Text = StringPool.DecodeD<string>(-1521603827) + string.Format(maxRank > 0f ? StringPool.DecodeA<string>(-37811266) : StringPool.DecodeE<string>(-926809137), minRank, maxRank);
		}
		else
		{
			rankText.Text = StringPool.DecodeE<string>(2005109898) + string.Format(minRank != maxRank ? StringPool.DecodeE<string>(-736528490) : StringPool.DecodeB<string>(-676477512), minRank, maxRank);
		}
		nameText.Text = Match.gameName + (Match.inProgress ? StringPool.DecodeD<string>(-1859209289) : string.Empty);
		beatmapText.Text = string.IsNullOrEmpty(Match.beatmapChecksum) ? StringPool.DecodeE<string>(1989568032) : string.Format(StringPool.DecodeA<string>(482625976), ModFlags.ToModsFullString(Match.activeMods, true, true), Match.beatmapName);
		beatmapText.Colour = new Color(255, 215, 109);
		return created;
	}

	private void Highlight()
	{
		// Dims the background to 0.1 opacity only when its BlendMode does not contain the cursor
		// position.
		if (!backgroundSprite.BlendMode.Contains(InputManager.CursorPosition))
		{
			backgroundSprite.Opacity = 0.1f;
		}
	}

	private void OnClick(object sender, EventArgs e)
	{
		MultiplayerLobbyComponent.TryJoinMatch(Match, null);
	}

	private void OnHover(object sender, EventArgs e)
	{
		Highlight();
	}

	/// <summary>
	/// Idle matches sort before in-progress ones, then by ascending match id; for example, idle
	/// match 9 comes before in-progress match 3.
	/// </summary>
	public int CompareTo(MatchListItem other)
	{
		if (Match.inProgress && !other.Match.inProgress)
		{
			return 1;
		}
		if (!Match.inProgress && other.Match.inProgress)
		{
			return -1;
		}
		return Match.matchId.CompareTo(other.Match.matchId);
	}

	/// <summary>
	/// A new context is made for each slot in the loop, so each TextureLoaded handler keeps its own
	/// slot and owner.
	/// </summary>
	private sealed class MatchSlotContext
	{
		public AvatarSprite Slot;

		public MatchListItem Owner;

		internal void AddScaleTransform()
		{
			// Scales the avatar up from 0 to its scaleValue over 700 ms starting now, and fades it
			// in over 500 ms unless SkipIntro is set.
			Slot.transformations.Add(new Transformation(TransformationType.Scale, 0f, Slot.scaleValue, GameHost.Time, GameHost.Time + 700, FadeDirection.In));
			if (!Owner.SkipIntro)
			{
				Slot.FadeIn(500);
			}
		}
	}
}
