/*
 * Keeps one user's presence and statistics as received from the Bancho server, and draws them as a
 * panel of sprites: a background, cover, name, stats line, rank, mode icon and avatar, plus either
 * an info overlay or a level bar. The constructors, ApplyPresence and ApplyStats fill the data
 * fields, and UpdateStatsText and UpdateColours turn those fields into text and colours. Sprites
 * stays null until BuildSprites runs, and most methods skip their sprite work while it is null.
 * The first BuildSprites call creates the sprites and later calls move them as a group.
 * RequestUserData sets IsUpdating, and only the end of ApplyStats clears it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Graphics.Skinning;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;

/// <summary>
/// Panels sort by username. A clone shares all data fields but drops the sprite list, so the copy
/// builds sprites of its own.
/// </summary>
internal class UserPanel : IDisposable, IComparable<UserPanel>, ICloneable
{
	/// <summary>
	/// Each entry is the score span of one level, and ApplyStats adds them up in order. Level 1
	/// spans 5 points and level 2 spans 10, so level 3 starts at a total of 15.
	/// </summary>
	private static readonly long[] LevelThresholds = new long[]
	{
		5L,
		10L,
		50L,
		150L,
		500L,
		1000L,
		2000L,
		5000L,
		10000L,
		20000L,
		50000L,
		100000L,
		200000L,
		400000L,
		600000L,
		800000L,
		1000000L,
		2000000L,
		3000000L,
		4000000L,
		5000000L,
		6000000L,
		7000000L,
		8000000L,
		9000000L,
		10000000L,
		11000000L,
		12000000L,
		13000000L,
		14000000L,
		15000000L,
		16000000L,
		17000000L,
		18000000L,
		19000000L,
		20000000L,
		21000000L,
		22000000L,
		23000000L,
		24000000L,
		25000000L,
		26000000L,
		27000000L,
		28000000L,
		29000000L,
		30000000L,
		31000000L,
		32000000L,
		33000000L,
		34000000L,
		35000000L,
		36000000L,
		37000000L,
		38000000L,
		39000000L,
		40000000L,
		41000000L,
		42000000L,
		43000000L,
		44000000L,
		45000000L,
		46000000L,
		47000000L,
		48000000L,
		49000000L,
		50000000L,
		51000000L,
		52000000L,
		53000000L,
		54000000L,
		55000000L,
		56000000L,
		57000000L,
		58000000L,
		59000000L,
		60000000L
	};

	/// <summary>
	/// Indexed directly by the country byte of a presence. Entry 0 holds "??".
	/// </summary>
	private static string[] CountryCodes = new string[]
	{
		"??",
		"AP",
		"AQ",
		"AL",
		"DZ",
		"AO",
		"AI",
		"AG",
		"AR",
		"AM",
		"AW",
		"AU",
		"AT",
		"AZ",
		"BS",
		"BH",
		"BD",
		"BB",
		"BY",
		"BE",
		"BZ",
		"BJ",
		"BM",
		"BT",
		"BO",
		"BA",
		"BW",
		"BR",
		"BN",
		"BG",
		"BF",
		"BI",
		"KH",
		"CM",
		"CA",
		"CV",
		"KY",
		"CF",
		"TD",
		"CL",
		"CN",
		"CX",
		"CO",
		"KM",
		"CG",
		"CK",
		"CR",
		"HR",
		"CU",
		"CY",
		"CZ",
		"CI",
		"DK",
		"DJ",
		"DM",
		"DO",
		"EC",
		"EG",
		"SV",
		"GQ",
		"ER",
		"EE",
		"ET",
		"FK",
		"FO",
		"FJ",
		"FI",
		"FR",
		"GF",
		"PF",
		"TF",
		"GA",
		"GM",
		"GE",
		"DE",
		"GH",
		"GI",
		"GR",
		"GL",
		"GD",
		"GP",
		"GU",
		"GT",
		"GG",
		"GN",
		"GW",
		"GY",
		"HT",
		"VA",
		"HN",
		"HK",
		"HU",
		"IS",
		"IN",
		"ID",
		"IR",
		"IQ",
		"IE",
		"IM",
		"IL",
		"IT",
		"JM",
		"JP",
		"JE",
		"JO",
		"KZ",
		"KE",
		"KI",
		"KP",
		"KR",
		"XK",
		"KW",
		"KG",
		"LA",
		"LV",
		"LB",
		"LS",
		"LR",
		"LY",
		"LI",
		"LT",
		"LU",
		"MO",
		"MK",
		"MG",
		"MW",
		"MY",
		"MV",
		"ML",
		"MT",
		"MH",
		"MQ",
		"MR",
		"MU",
		"YT",
		"MX",
		"FM",
		"MD",
		"MC",
		"MN",
		"ME",
		"MS",
		"MA",
		"MZ",
		"MM",
		"NA",
		"NR",
		"NP",
		"NL",
		"NC",
		"NZ",
		"NI",
		"NE",
		"NG",
		"NU",
		"NF",
		"MP",
		"NO",
		"OM",
		"PK",
		"PW",
		"PA",
		"PG",
		"PY",
		"PE",
		"PH",
		"PN",
		"PL",
		"PT",
		"PR",
		"QA",
		"RE",
		"RO",
		"RU",
		"RW",
		"SH",
		"KN",
		"LC",
		"PM",
		"VC",
		"WS",
		"SM",
		"ST",
		"SA",
		"SN",
		"RS",
		"SC",
		"SL",
		"SG",
		"SK",
		"SI",
		"SB",
		"SO",
		"ZA",
		"GS",
		"SS",
		"ES",
		"LK",
		"SD",
		"SR",
		"SJ",
		"SZ",
		"SE",
		"CH",
		"SY",
		"TW",
		"TJ",
		"TZ",
		"TH",
		"TL",
		"TG",
		"TK",
		"TO",
		"TT",
		"TN",
		"TR",
		"TM",
		"TV",
		"UG",
		"UA",
		"AE",
		"GB",
		"US",
		"UM",
		"UY",
		"UZ",
		"VU",
		"VE",
		"VN",
		"VG",
		"VI",
		"WF",
		"EH",
		"YE",
		"ZM",
		"ZW"
	};

	/// <summary>
	/// Stored as a percentage rounded to two places, so a fraction of 0.9812 becomes 98.12.
	/// </summary>
	internal double Accuracy;

	internal int BeatmapId;

	/// <summary>
	/// The set of the beatmap the user is on; 0 when not known.
	/// </summary>
	internal int BeatmapSetId;

	internal bool IsFriend = false;

	internal Mods CurrentMods;

	/// <summary>
	/// Set by the presence constructors and by BuildSprites. It selects the info overlay instead of
	/// the ranking sprite and level bar, and it drops the " (*)" suffix from the stats line.
	/// </summary>
	private bool isDetailed = false;

	internal int UserId;

	internal bool IsLoaded = false;

	/// <summary>
	/// False while another screen (the results) shows the panel's sprites among its own.
	/// </summary>
	internal bool Detached = true;

	/// <summary>
	/// Kept in step with Username by its setter: every space becomes an underscore.
	/// </summary>
	internal string SafeUsername;

	internal bool IsDirty = false;

	internal bool IsOsu;

	/// <summary>
	/// The whole part is the level and the fraction is how far into it the user is. The fraction
	/// sets the width of the level bar.
	/// </summary>
	internal float LevelProgress;

	private AnimatedSprite2 rankingSprite;

	private AnimatedSprite2 levelBar;

	internal string Location;

	/// <summary>
	/// Picked from the status in ApplyStats and applied by UpdateColours. The starting value equals
	/// the default case of that switch.
	/// </summary>
	private Color backgroundColour = new Color(10, 29, 75);

	internal string StatusMessage = string.Empty;

	internal string BeatmapChecksum = string.Empty;

	private string username;

	internal Permissions AccessLevel;

	internal int PlayCount;

	internal PlayModes PlayMode;

	internal int GlobalRank;

	/// <summary>
	/// ApplyStats compares the old and new values of this field and of performance to decide which
	/// change popups to show.
	/// </summary>
	private long rankedScore;

	private short performance;

	private string rankText;

	private AvatarSprite avatar;

	private AvatarExtension avatarExtension;

	internal AnimatedSprite2 Panel;

	private AnimatedSprite2 coverSprite;

	internal TextSprite PerformanceText;

	private TextSprite nameText;

	private TextSprite rankTextSprite;

	/// <summary>
	/// Null means "not built yet", and many methods rely on that. Entry 0 is always Panel, which
	/// serves as the origin when repositioning and holds the IsSelected flag.
	/// </summary>
	internal List<AnimatedSprite2> Sprites = null;

	/// <summary>
	/// While true, ApplyStats shows no change popups and RequestUserData may show "Requesting
	/// user". The first ApplyStats call clears it.
	/// </summary>
	private bool isFirstUpdate = true;

	private string statsText = string.Empty;

	/// <summary>
	/// The shared sprite manager that receives the popups. While its Alpha is 0, changes are
	/// applied at once instead of animated.
	/// </summary>
	internal SpriteManager3 Container = GameHost.UserPanelSpriteManager;

	/// <summary>
	/// ApplyStats compares this with the freshly formatted text, and a difference triggers
	/// ShowInfoText.
	/// </summary>
	private string infoText = "Cs";

	private TextSprite infoTextSprite;

	/// <summary>
	/// Controls the starting alpha of every sprite, and whether moves and colour changes animate or
	/// snap.
	/// </summary>
	internal bool IsShown = true;

	internal bool HasStats;

	internal bool IsActive = true;

	/// <summary>
	/// Set by RequestUserData and cleared at the end of ApplyStats. While set, further requests
	/// return false.
	/// </summary>
	internal bool IsUpdating;

	internal bStatus Status;

	internal int TimeZone;

	/// <summary>
	/// The most recent change popup. BuildSprites carries it along when the panel moves.
	/// </summary>
	private TextSprite lastPopup;

	private AnimatedSprite2 modeIcon;

	internal float Longitude;

	internal float Latitude;

	/// <summary>
	/// Setting this re-applies the avatar to an existing avatar sprite at that sprite's current fit
	/// size, so the URL and cache path follow the new extension.
	/// </summary>
	internal AvatarExtension AvatarType
	{
		get
		{
			return this.avatarExtension;
		}
		set
		{
			this.avatarExtension = value;
			if (this.avatar != null)
			{
				this.ApplyAvatar(this.avatar, this.avatar.FitSize);
			}
		}
	}

	/// <summary>
	/// UserId 123 with Png gives "123.png". None gives an empty string.
	/// </summary>
	public string AvatarFileName
	{
		get
		{
			AvatarExtension extension = this.avatarExtension;
			if (extension != AvatarExtension.Png)
			{
				if (extension != AvatarExtension.Jpg)
				{
					return string.Empty;
				}
				return this.UserId.ToString() + ".jpg";
			}
			else
			{
				return this.UserId.ToString() + ".png";
			}
		}
	}

	/// <summary>
	/// The setter calls Replace on the value, so a null name throws here.
	/// </summary>
	public string Username
	{
		get
		{
			return this.username;
		}
		set
		{
			this.username = value;
			this.SafeUsername = value.Replace(' ', '_');
		}
	}

	/// <summary>
	/// Places the avatar 25,24 from the panel's top-left, centred, and just above the panel in draw
	/// depth. It is scaled so its longer side is 74 pixels: a 148×100 texture gets scale 0.5. When
	/// the texture is not loaded yet, a TextureLoaded handler repeats the scaling once it arrives.
	/// A newly created avatar joins Sprites only when the list exists.
	/// </summary>
	private void UpdateAvatar()
	{
		Vector2 initialPosition = (this.Panel != null) ? this.Panel.Position : Vector2.Zero;
		Vector2 position = (this.Panel != null) ? this.Panel.Position : Vector2.Zero;
		float zOrder = (this.Panel != null) ? (this.Panel.DrawDepth + 1E-06f) : 0f;
		if (this.avatar != null)
		{
			this.avatar.InitialPosition = initialPosition + new Vector2(25f, 24f);
			if (this.avatar.Texture == null)
			{
				this.avatar.TextureLoaded += delegate()
				{
					this.avatar.scaleValue = 74f / Math.Max(this.avatar.textureWidth, this.avatar.textureHeight);
				};
			}
			this.avatar.scaleValue = 74f / Math.Max(this.avatar.textureWidth, this.avatar.textureHeight);
		}
		else
		{
			this.avatar = this.CreateAvatarSprite(initialPosition + new Vector2(25f, 24f), zOrder, 74f);
			if (this.Sprites != null)
			{
				this.Sprites.Add(this.avatar);
			}
		}
		this.avatar.Position = position + new Vector2(25f, 24f);
		this.avatar.Anchor = Anchor.Centre;
	}

	/// <summary>
	/// The BarHeightUpdater holds the new sprite and the target size, so its TextureLoaded handler
	/// can scale the sprite once the texture exists. The URL format for the local user differs from
	/// the one for other users. When AvatarType is None, the sprite gets a null URL.
	/// </summary>
	internal AvatarSprite CreateAvatarSprite(Vector2 dynamicSpriteRelativePosition, float zOrder, float size)
	{
		UserPanel.BarHeightUpdater updater = new UserPanel.BarHeightUpdater();
		updater.Scale = size;
		bool isSelf = this.UserId == GameHost.LocalUser.UserId;
		updater.Bar = new AvatarSprite((this.AvatarType != AvatarExtension.None) ? string.Format(isSelf ? EndpointUrls.ReportUrl : EndpointUrls.ReplayDownloadUrl, new object[]
		{
			this.AvatarFileName
		}) : null, "Avatars/" + Path.GetFileNameWithoutExtension(this.AvatarFileName), isSelf ? 0 : 500, dynamicSpriteRelativePosition, zOrder);
		updater.Bar.TextureLoaded += updater.UpdateBarHeight;
		return updater.Bar;
	}

	/// <summary>
	/// Returns false and clears hqg when there is no avatar. Otherwise it points the sprite at the
	/// URL and cache path for this user and returns true only while the sprite's LoadStatus is
	/// still Unknown.
	/// </summary>
	public bool ApplyAvatar(AvatarSprite dynamicSprite, float size)
	{
		if (this.AvatarType == AvatarExtension.None)
		{
			dynamicSprite.hqg = null;
			return false;
		}
		dynamicSprite.Anchor = Anchor.Centre;
		dynamicSprite.hqg = string.Format((this.UserId == GameHost.LocalUser.UserId) ? EndpointUrls.ReportUrl : EndpointUrls.ReplayDownloadUrl, new object[]
		{
			this.AvatarFileName
		});
		dynamicSprite.CachePath = "Avatars/" + Path.GetFileNameWithoutExtension(this.AvatarFileName);
		dynamicSprite.FitSize = size;
		return dynamicSprite.LoadStatus == LoadState.Unknown;
	}

	internal UserPanel()
	{
	}

	internal UserPanel(int userId, string userName)
	{
		this.UserId = userId;
		this.Username = userName;
	}

	internal UserPanel(string userName) : this(-1, userName)
	{
	}

	internal UserPanel(bUserPresence presence) : this(presence, null)
	{
	}

	/// <summary>
	/// The presence is applied before the stats, so the play mode from the stats wins when both are
	/// given.
	/// </summary>
	internal UserPanel(bUserPresence presence, bUserStats stats)
	{
		this.IsOsu = presence.isOsu;
		this.isDetailed = true;
		this.ApplyPresence(presence);
		if (stats != null)
		{
			this.ApplyStats(stats);
		}
	}

	/// <summary>
	/// Compares usernames with culture-sensitive string ordering. A null argument throws.
	/// </summary>
	public int CompareTo(UserPanel u)
	{
		return this.Username.CompareTo(u.Username);
	}

	/// <summary>
	/// Disposes only the four text sprites. The other sprites in Sprites are left alone.
	/// </summary>
	public void Dispose()
	{
		this.DisposeChildren(false);
		GC.SuppressFinalize(this);
	}

	~UserPanel()
	{
		this.DisposeChildren(false);
	}

	internal void DisposeChildren(bool f)
	{
		if (this.nameText != null)
		{
			this.nameText.Dispose();
		}
		if (this.PerformanceText != null)
		{
			this.PerformanceText.Dispose();
		}
		if (this.infoTextSprite != null)
		{
			this.infoTextSprite.Dispose();
		}
		if (this.rankTextSprite != null)
		{
			this.rankTextSprite.Dispose();
		}
	}

	/// <summary>
	/// Returns true at once when stats already exist, unless ignoreSelf is set. Returns false while
	/// an earlier request is still pending. A status update is sent to the server only when the
	/// name matches the configured username. For any other non-empty name, the method only marks
	/// the panel as updating and flashes it crimson for 3000 ms.
	/// </summary>
	internal bool RequestUserData(bool ignoreSelf)
	{
		if (this.HasStats && !ignoreSelf)
		{
			return true;
		}
		if (this.IsUpdating)
		{
			return false;
		}
		if (this.Username.Length > 0)
		{
			this.IsUpdating = true;
			if (this.Sprites != null)
			{
				this.Panel.ChangeColourFromMarker(Color.Crimson, 3000);
				this.nameText.Text = this.Username;
				if (this.isFirstUpdate)
				{
					this.PerformanceText.Text = "Requesting user";
				}
			}
			if (this.Username == ConfigManager.Username)
			{
				BanchoClient.SendRequest(RequestType.Osu_RequestStatusUpdate, null);
			}
		}
		else
		{
			// An empty name falls back to placeholder text. This branch writes to the sprites
			// without a check, so BuildSprites must have run first; only a plain panel has a level bar.
			this.Username = "Unknown user";
			this.statsText = "Unknown user";
			this.nameText.Text = this.Username;
			this.PerformanceText.Text = this.statsText;
			this.rankTextSprite.Text = string.Empty;
			this.AvatarType = AvatarExtension.None;
			if (this.levelBar != null)
			{
				this.levelBar.layoutWidth = 0;
			}
		}
		return true;
	}

	/// <summary>
	/// Location is the country code plus the city in brackets, for example "GB (London)", or just
	/// the code when the city is null. The play mode is taken from the presence only before any
	/// stats have arrived, because ApplyStats sets it from the user's current status.
	/// </summary>
	internal void ApplyPresence(bUserPresence presence)
	{
		this.UserId = presence.userId;
		this.Username = presence.username;
		this.TimeZone = (int)presence.timezone;
		string text = UserPanel.CountryCodes[(int)presence.country];
		if (presence.city != null)
		{
			text = text + " (" + presence.city + ")";
		}
		this.Location = text;
		this.AvatarType = presence.avatarExtension;
		this.Longitude = presence.longitude;
		this.Latitude = presence.latitude;
		this.AccessLevel = presence.permission;
		this.GlobalRank = presence.rank;
		if (!this.HasStats)
		{
			this.PlayMode = presence.playMode;
		}
		this.UpdateStatsText();
		this.UpdateColours();
	}

	/// <summary>
	/// Snapshots the old score, accuracy, performance and rank so changes can be shown as popups.
	/// It then recomputes the level, copies the status fields, picks a background colour by status,
	/// rebuilds the info text, and finally refreshes the colours and the stats line.
	/// </summary>
	internal void ApplyStats(bUserStats stats)
	{
		this.HasStats = true;
		long previousRankedScore = this.rankedScore;
		double previousAccuracy = this.Accuracy;
		short previousPerformance = this.performance;
		int previousRank = this.GlobalRank;
		long num = 0L;
		int num2 = 0;
		// The strict < keeps a total that lands exactly on a boundary in the lower level. A total
		// of 5 stops at index 0, giving 1 + 5/5 = 2.0.
		while (num + UserPanel.LevelThresholds[num2] < (long)stats.totalScore)
		{
			num += UserPanel.LevelThresholds[num2];
			num2++;
		}
		// Whole part is num2 + 1, and the remainder is divided by the width of that level, the entry
		// the loop stopped on. Example: total 12 gives 2 + (12 - 5) / 10 = 2.7. A total of 0 gives
		// exactly 1.0.
		this.LevelProgress = (float)(num2 + 1) + (float)((double)stats.totalScore - (double)num) / (float)UserPanel.LevelThresholds[num2];
		this.rankedScore = stats.rankedScore;
		// The incoming accuracy is a fraction, scaled here to a percentage.
		this.Accuracy = Math.Round((double)(stats.accuracy * 100f), 2);
		this.PlayCount = stats.playcount;
		this.performance = stats.performance;
		this.GlobalRank = stats.rank;
		// Records whether the play mode changed. A mode switch replaces every figure, so the
		// popups below are skipped in that case.
		bool flag = this.PlayMode != stats.status.playMode;
		this.PlayMode = stats.status.playMode;
		// Popups need built sprites and an earlier update. For a detailed panel, the panel's own
		// transformations must also have finished.
		if (this.Sprites != null && !this.isFirstUpdate && (!this.isDetailed || this.Panel.isFinishedFlag) && !flag)
		{
			if (this.rankedScore != previousRankedScore)
			{
				bool flag2 = previousRankedScore < this.rankedScore;
				// Gains get an explicit "+", while losses carry the minus sign of the negative
				// difference. Going from 1,000 to 1,500 shows "+500".
				TextSprite scorePopup = new TextSprite(((!flag2) ? "" : "+") + (this.rankedScore - previousRankedScore).ToString("#,0", GameHost.Culture), 10f, this.PerformanceText.Position + new Vector2(this.PerformanceText.GetInitialOffset().X, 0f) / 2f, Vector2.Zero, 0.98f, false, Color.YellowGreen, true)
				{
					isInteractive = true,
					Tag = this
				};
				scorePopup.MoveToWithEasing(this.PerformanceText.Position + new Vector2(this.PerformanceText.GetInitialOffset().X + 2f, 0f), 1000, FadeDirection.In);
				scorePopup.FadeOut(6000);
				this.Container.AddSprite(scorePopup);
				this.lastPopup = scorePopup;
			}
			if (this.Accuracy != previousAccuracy)
			{
				bool flag3 = previousAccuracy < this.Accuracy;
				TextSprite accuracyPopup = new TextSprite(string.Concat(new object[]
				{
					"Accuracy: ",
					(!flag3) ? "" : "+",
					string.Format("{0:N}%", Math.Round(this.Accuracy - previousAccuracy, 2))
				}), 10f, this.PerformanceText.Position + new Vector2(this.PerformanceText.GetInitialOffset().X, 0f) / 2f, Vector2.Zero, 0.98f, false, (!flag3) ? Color.OrangeRed : Color.YellowGreen, true)
				{
					isInteractive = true
				};
				accuracyPopup.MoveToWithEasing(this.PerformanceText.Position + new Vector2(this.PerformanceText.GetInitialOffset().X + 2f, 0f), 1000, FadeDirection.In);
				accuracyPopup.Tag = this;
				accuracyPopup.FadeOut(6000);
				this.Container.AddSprite(accuracyPopup);
				this.lastPopup = accuracyPopup;
			}
			if (this.GlobalRank != previousRank)
			{
				// A smaller rank number is better. Moving from 120 to 100 shows "+20"; moving from
				// 100 to 120 shows "-20".
				bool flag4 = previousRank > this.GlobalRank;
				TextSprite rankPopup = new TextSprite(((!flag4) ? "" : "+") + (-this.GlobalRank + previousRank).ToString(), 30f, this.rankTextSprite.Position, Vector2.Zero, 0.976f, true, Color.White, false)
				{
					isInteractive = true,
					Anchor = Anchor.TopRight
				};
				rankPopup.MoveByWithEasing(new Vector2(0f, -19f), 1000, FadeDirection.In);
				rankPopup.Tag = this;
				rankPopup.FadeOut(4000);
				this.Container.AddSprite(rankPopup);
				this.lastPopup = rankPopup;
			}
		}
		this.StatusMessage = stats.status.statusText;
		this.BeatmapId = stats.status.beatmapId;
		this.BeatmapChecksum = stats.status.beatmapChecksum;
		this.CurrentMods = stats.status.currentMods;
		this.Status = stats.status.status;
		// The icon is reloaded when it has no texture yet or when the mode changed.
		if (this.modeIcon != null && (this.modeIcon.Texture == null | flag))
		{
			this.modeIcon.Texture = this.GetModeIcon();
		}
		string str = string.Empty;
		// Playing and Paused share a colour, and so do Multiplayer and Lobby. Any status not
		// listed falls back to the starting dark blue.
		switch (stats.status.status)
		{
		case bStatus.Playing:
		case bStatus.Paused:
			this.backgroundColour = new Color(140, 160, 160);
			str = "Map: " + this.StatusMessage;
			break;
		case bStatus.Editing:
			this.backgroundColour = new Color(160, 60, 60);
			str = "Map: " + this.StatusMessage;
			break;
		case bStatus.Modding:
			this.backgroundColour = new Color(60, 160, 60);
			str = "Map: " + this.StatusMessage;
			break;
		case bStatus.Watching:
			this.backgroundColour = new Color(60, 60, 160);
			str = "Map: " + this.StatusMessage;
			break;
		case bStatus.Testing:
			this.backgroundColour = new Color(160, 60, 160);
			str = "Beatmap: " + this.StatusMessage;
			break;
		case bStatus.Multiplayer:
		case bStatus.Lobby:
			this.backgroundColour = new Color(164, 108, 28);
			break;
		case bStatus.Multiplaying:
			this.backgroundColour = new Color(232, 221, 39);
			str = "Selecting: " + this.StatusMessage;
			break;
		case bStatus.Submitting:
			this.backgroundColour = new Color(139, 238, 180);
			str = "Selecting: " + this.StatusMessage;
			break;
		case bStatus.Afk:
			this.backgroundColour = new Color(10, 10, 10);
			break;
		default:
			this.backgroundColour = new Color(10, 29, 75);
			break;
		}
		// The local time is UTC shifted by TimeZone hours, followed by the signed offset: 9
		// becomes "+9" and -5 stays "-5".
		string a = string.Format("IP: {0}\r\nTime: {1} (UTC, {2})\r\nLocation: {3}\r\n{4}", new object[]
		{
			this.Status,
			DateTime.UtcNow.AddHours((double)this.TimeZone),
			((this.TimeZone >= 0) ? "+" : "") + this.TimeZone,
			this.Location,
			this.StatusMessage
		});
		// The overlay is shown only when the text actually changed, so repeated identical updates
		// do not flash it.
		bool flag5 = a != this.infoText;
		this.infoText = a;
		if (flag5)
		{
			this.ShowInfoText();
		}
		// isFirstUpdate is cleared only after the popup check above has read it. IsUpdating is
		// cleared last, which lets RequestUserData send new requests again.
		this.isFirstUpdate = false;
		this.UpdateColours();
		this.UpdateStatsText();
		this.IsUpdating = false;
	}

	/// <summary>
	/// Writes one of four stats lines: a prompt when there are no stats, a full line when
	/// performance is positive, a line without performance when only the ranked score is positive,
	/// or "No data". It also rebuilds the rank text, and pushes the results into the sprites when
	/// they exist.
	/// </summary>
	private void UpdateStatsText()
	{
		if (!this.HasStats)
		{
			this.statsText = "Press F8 to request stats...";
		}
		else if (this.performance > 0)
		{
			// The score is divided by 1e9, 1e6 or 1e3 depending on its size and gets the matching
			// suffix. It is printed without a decimal when whole and with one decimal otherwise,
			// so 2,500,000 prints as 2.5 and 3,000,000 as 3.
			float num = (float)this.rankedScore;
			string text = string.Empty;
			if (num > 1E+09f)
			{
				text = "Harmony";
				num /= 1E+09f;
			}
			else if (num > 1000000f)
			{
				text = "bpm";
				num /= 1000000f;
			}
			else if (num > 0f)
			{
				text = "mrph";
				num /= 1000f;
			}
			string arg = ((double)(num % 1f) == 0.0) ? num.ToString("#,0", GameHost.Culture) : num.ToString("#,0.0", GameHost.Culture);
			arg += text;
			// Placeholder {3} gets the whole part of LevelProgress. " (*)" marks a panel built
			// without details.
			this.statsText = string.Format(GameHost.Culture, "Ranked Score: {0} | Acc: {1:N2}% | Plays: {2} | Rank: #{3} | PP: {4}" + ((!this.isDetailed) ? " (*)" : ""), new object[]
			{
				arg,
				this.Accuracy,
				this.PlayCount,
				(int)this.LevelProgress,
				this.performance
			});
		}
		else if (this.rankedScore > 0L)
		{
			this.statsText = string.Format(GameHost.Culture, "Ranked Score: {0:#,0} | Acc: {1:N2}% | Plays: {2} | Rank: #{3}" + ((!this.isDetailed) ? " (*)" : ""), new object[]
			{
				this.rankedScore,
				this.Accuracy,
				this.PlayCount,
				(int)this.LevelProgress
			});
		}
		else
		{
			this.statsText = "No data";
		}
		// A rank of 0 shows no rank text at all.
		this.rankText = ((this.GlobalRank == 0) ? "" : ("#" + this.GlobalRank.ToString()));
		if (this.Sprites != null)
		{
			this.PerformanceText.Text = this.statsText;
			this.nameText.Text = this.Username;
			if (this.infoTextSprite != null)
			{
				this.infoTextSprite.Text = this.infoText;
			}
			if (this.levelBar != null)
			{
				// The bar is 198 pixels at full width and scales with the fraction of
				// LevelProgress: 2.7 gives about 138.
				this.levelBar.layoutWidth = (int)(198f * (this.LevelProgress - (float)((int)this.LevelProgress)));
			}
			this.rankTextSprite.Text = this.rankText;
		}
	}

	/// <summary>
	/// Swaps the stats line for the info overlay over 100 ms. After 4 seconds both fade back over
	/// one more second. Nothing happens while the panel is hidden or has no overlay.
	/// </summary>
	private void ShowInfoText()
	{
		if (!this.IsShown || this.infoTextSprite == null)
		{
			return;
		}
		this.PerformanceText.FadeOut(100);
		this.infoTextSprite.FadeIn(100);
		this.infoTextSprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 4000, GameHost.Time + 5000));
		this.PerformanceText.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, GameHost.Time + 4000, GameHost.Time + 5000));
	}

	/// <summary>
	/// The first call creates the sprites and returns true; later calls only move them and return
	/// false. Each panel gets its own depth band 0.0001 wide (order 3 gives 0.9203), and its
	/// children sit a few millionths above the panel within that band.
	/// </summary>
	internal bool BuildSprites(Vector2 position, bool detailed, int order)
	{
		this.isDetailed = detailed;
		if (this.Sprites == null)
		{
			this.Sprites = new List<AnimatedSprite2>();
			float index = 0.92f + (float)order * 0.0001f;
			this.Panel = new AnimatedSprite2(SkinManager.LoadTexture("Dynamic/cursormiddle"), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, index, true, new Color(this.backgroundColour.R, this.backgroundColour.G, this.backgroundColour.B, (byte)(this.IsShown ? 200 : 0)));
			this.Sprites.Add(this.Panel);
			this.coverSprite = new AnimatedSprite2(SkinManager.LoadTexture("Dynamic/usercover"), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, index + 2E-06f, true, new Color(255, 255, 255, (byte)(this.IsShown ? 255 : 0)));
			this.Sprites.Add(this.coverSprite);
			this.nameText = new TextSprite(this.Username, 14f, position + new Vector2(50f, 1f), Vector2.Zero, index + 3E-06f, true, new Color(255, 255, 255, (byte)(this.IsShown ? 255 : 0)), true);
			this.Sprites.Add(this.nameText);
			this.nameText.isInteractive = true;
			this.PerformanceText = new TextSprite(this.statsText, 10f, position + new Vector2(50f, 15f), new Vector2(150f, 33f), index + 3E-06f, true, new Color(255, 255, 255, (byte)(this.IsShown ? 255 : 0)), true)
			{
				isInteractive = true,
				Lifetime = 2
			};
			this.Sprites.Add(this.PerformanceText);
			this.rankTextSprite = new TextSprite(this.rankText, 36f, position + new Vector2(204f, (float)(this.isDetailed ? 14 : 7)), Vector2.Zero, index + 1E-06f, true, new Color(255, 255, 255, (byte)(this.IsShown ? 255 : 0)), false);
			this.rankTextSprite.Anchor = Anchor.TopRight;
			this.rankTextSprite.isInteractive = true;
			this.Sprites.Add(this.rankTextSprite);
			this.modeIcon = new AnimatedSprite2(this.GetModeIcon(), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position + new Vector2(178f, 2f), index + 2E-06f, true, new Color(255, 255, 255, (byte)(this.IsShown ? 70 : 0)))
			{
				Lifetime = 1
			};
			this.Sprites.Add(this.modeIcon);
			this.UpdateAvatar();
			// A detailed panel gets the hidden info overlay, which the panel's Reset and Updated
			// events show and hide. A plain panel gets the ranking sprite and the level bar
			// instead.
			if (this.isDetailed)
			{
				this.infoTextSprite = new TextSprite(this.infoText, 10f, position + new Vector2(50f, 15f), new Vector2(150f, 33f), index + 4E-06f, true, new Color(255, 255, 255, 0), true)
				{
					isInteractive = true,
					Lifetime = 1
				};
				this.Sprites.Add(this.infoTextSprite);
				this.Panel.Reset += this.ShowInfoOverlay;
				this.Panel.Updated += this.HideInfoOverlay;
			}
			else
			{
				this.rankingSprite = new AnimatedSprite2(SkinManager.LoadTexture("Dynamic/rankingXH"), position, index + 3E-06f, true, new Color(255, 255, 255, (byte)((this.IsShown && !detailed) ? 255 : 0)))
				{
					Origin2 = new Vector2(-120f, -62f)
				};
				this.Sprites.Add(this.rankingSprite);
				this.rankingSprite.Lifetime = 1;
				this.levelBar = new AnimatedSprite2(SkinManager.LoadTexture("Dynamic/rankingpipXH"), position, index + 3.5E-06f, true, new Color(252, 184, 6, (byte)((this.IsShown && !detailed) ? 255 : 0)))
				{
					Origin2 = new Vector2(-120f, -62f),
					layoutWidth = (int)(198f * (this.LevelProgress - (float)((int)this.LevelProgress)))
				};
				this.Sprites.Add(this.levelBar);
				this.levelBar.Lifetime = 1;
			}
			this.UpdateColours();
			return true;
		}
		// Every sprite keeps its offset from Sprites[0]'s initial position. With the panel at
		// 100,100 and the name at 150,101, moving to 200,300 puts the name at 250,301.
		Vector2 origin = this.Sprites[0].InitialPosition;
		bool flag = false;
		foreach (AnimatedSprite2 sprite in this.Sprites)
		{
			Vector2 vector = position + (sprite.InitialPosition - origin);
			// A sprite already in place with no pending transformations is left alone, so a
			// repeated call with the same position does nothing.
			if (!(vector == sprite.Position) || sprite.transformations.Count != 0)
			{
				flag = true;
				// A detailed, visible panel glides to its place over 500 ms. When hidden, it drops
				// any pending moves and snaps into place. A plain panel always snaps.
				if (this.isDetailed)
				{
					if (this.IsShown && this.Container.Alpha > 0f)
					{
						sprite.MoveToWithEasing(vector, 500, FadeDirection.In);
					}
					else
					{
						List<Transformation> transformations = sprite.transformations;
						Predicate<Transformation> match;
						if ((match = UserPanel.FilterCache.MovementFilter) == null)
						{
							match = (UserPanel.FilterCache.MovementFilter = new Predicate<Transformation>(UserPanel.FilterCache.Instance.IsMovement));
						}
						transformations.RemoveAll(match);
						sprite.Position = vector;
					}
				}
				else
				{
					sprite.Position = vector;
				}
				sprite.InitialPosition = vector;
				// Only sprites with Lifetime 0 have their opacity reset. Sprites given a Lifetime
				// here, such as the overlay, the stats line and the mode icon, keep their own
				// alpha.
				if (sprite.Lifetime == 0)
				{
					sprite.Opacity = (this.IsShown ? 1 : 0);
				}
			}
		}
		this.UpdateColours();
		// After a move, a popup whose isFinishedFlag is false is dropped from tracking and left
		// where it is. Otherwise it is moved along with the panel.
		if (flag && this.lastPopup != null)
		{
			if (!this.lastPopup.isFinishedFlag)
			{
				this.lastPopup = null;
			}
			else
			{
				this.lastPopup.MoveToWithEasing(position + (this.lastPopup.Position - origin), 500, FadeDirection.In);
			}
		}
		return false;
	}

	/// <summary>
	/// Returns null, meaning no icon, when the user has no ranked score and is not playing,
	/// multiplaying or testing. It also returns null when the mode is none of the four listed.
	/// </summary>
	private SkinTexture GetModeIcon()
	{
		if (this.rankedScore > 0L || this.Status == bStatus.Playing || this.Status == bStatus.Multiplaying || this.Status == bStatus.Testing)
		{
			PlayModes playMode = this.PlayMode;
			if (playMode == PlayModes.CatchTheBeat)
			{
				return SkinManager.LoadTexture("Dynamic/catchthebeatsmall");
			}
			if (playMode == PlayModes.OsuMania)
			{
				return SkinManager.LoadTexture("Dynamic/maniasmall");
			}
			if (playMode == PlayModes.Osu)
			{
				return SkinManager.LoadTexture("Dynamic/osusmall");
			}
			if (playMode == PlayModes.Taiko)
			{
				return SkinManager.LoadTexture("Dynamic/taikosmall");
			}
		}
		return null;
	}

	/// <summary>
	/// The panel fades to the background colour over 300 ms when visible. When hidden, it drops
	/// pending colour transformations and sets the colour at once. The loop transformation
	/// brightens each channel by 40, capped at 255, so (232,221,39) pairs with (255,255,79).
	/// rankTextSprite is created together with Panel, so it exists whenever this branch runs.
	/// </summary>
	private void UpdateColours()
	{
		if (this.Panel != null)
		{
			if (this.IsShown && this.Container.Alpha > 0f)
			{
				this.Panel.ChangeColour(this.backgroundColour, 300, true);
			}
			else
			{
				List<Transformation> transformations = this.Panel.transformations;
				Predicate<Transformation> match;
				if ((match = UserPanel.FilterCache.ColourFilter) == null)
				{
					match = (UserPanel.FilterCache.ColourFilter = new Predicate<Transformation>(UserPanel.FilterCache.Instance.IsColour));
				}
				transformations.RemoveAll(match);
				this.Panel.Colour = this.backgroundColour;
			}
			this.Panel.LoopTransformation = new Transformation(this.backgroundColour, new Color((byte)Math.Min(255, (int)(this.backgroundColour.R + 40)), (byte)Math.Min(255, (int)(this.backgroundColour.G + 40)), (byte)Math.Min(255, (int)(this.backgroundColour.B + 40))), 0, 100);
			// Worse ranks get fainter white text: 150000 gets alpha 40 and 500 gets alpha 80.
			// Ranks 2 to 10 are gold, and rank 1 is blue. A rank of 0 also falls through to blue.
			if (this.GlobalRank > 200000)
			{
				this.rankTextSprite.TextColour = new Color(255, 255, 255, 20);
				return;
			}
			if (this.GlobalRank > 100000)
			{
				this.rankTextSprite.TextColour = new Color(255, 255, 255, 40);
				return;
			}
			if (this.GlobalRank > 50000)
			{
				this.rankTextSprite.TextColour = new Color(255, 255, 255, 60);
				return;
			}
			if (this.GlobalRank > 1000)
			{
				this.rankTextSprite.TextColour = new Color(255, 255, 255, 80);
				return;
			}
			if (this.GlobalRank > 10)
			{
				this.rankTextSprite.TextColour = new Color(255, 255, 255, 100);
				return;
			}
			if (this.GlobalRank > 1)
			{
				this.rankTextSprite.TextColour = new Color(244, 218, 73, 120);
				return;
			}
			this.rankTextSprite.TextColour = new Color(88, 171, 248, 120);
		}
	}

	/// <summary>
	/// Handler for the panel's Updated event. It is attached only in detailed mode, where
	/// infoTextSprite exists.
	/// </summary>
	private void HideInfoOverlay(object sender, EventArgs e)
	{
		this.PerformanceText.FadeIn(100);
		this.infoTextSprite.FadeOut(100);
	}

	/// <summary>
	/// Handler for the panel's Reset event. It has the same detailed-only wiring as
	/// HideInfoOverlay.
	/// </summary>
	private void ShowInfoOverlay(object sender, EventArgs e)
	{
		this.PerformanceText.FadeOut(100);
		this.infoTextSprite.FadeIn(100);
	}

	/// <summary>
	/// Skips the HasStats shortcut in RequestUserData, but an update already in progress still
	/// blocks it.
	/// </summary>
	internal void ForceRefresh()
	{
		this.RequestUserData(true);
	}

	/// <summary>
	/// Does nothing when already hidden. It fades the background, cover, text, name and avatar over
	/// 200 ms. The rank text, mode icon, ranking sprite and level bar are not faded here.
	/// </summary>
	internal void FadeOut()
	{
		if (!this.IsShown)
		{
			return;
		}
		this.IsShown = false;
		if (this.Sprites != null)
		{
			this.Panel.FadeOut(200);
			this.coverSprite.FadeOut(200);
			this.PerformanceText.FadeOut(200);
			if (this.infoTextSprite != null)
			{
				this.infoTextSprite.FadeOut(200);
			}
			this.nameText.FadeOut(200);
			this.avatar.FadeOut(200);
		}
	}

	/// <summary>
	/// Does nothing when already shown. The info overlay is not faded in here; it appears only
	/// through ShowInfoText or the Reset handler.
	/// </summary>
	internal void FadeIn()
	{
		if (this.IsShown)
		{
			return;
		}
		this.IsShown = true;
		if (this.Sprites != null)
		{
			this.Panel.FadeIn(200);
			this.coverSprite.FadeIn(200);
			this.PerformanceText.FadeIn(200);
			this.nameText.FadeIn(200);
			this.avatar.FadeIn(200);
		}
	}

	/// <summary>
	/// Stored on Panel's hasAnimations flag, so BuildSprites must have run before this is read or
	/// set.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return this.Sprites[0].hasAnimations;
		}
		set
		{
			this.Sprites[0].hasAnimations = value;
		}
	}

	/// <summary>
	/// MemberwiseClone copies the fields, including references to the original's sprites. Clearing
	/// Sprites and the avatar makes the copy's next BuildSprites call create and assign a fresh
	/// set.
	/// </summary>
	public object Clone()
	{
		UserPanel obj = this.MemberwiseClone() as UserPanel;
		obj.ClearSprites();
		return obj;
	}

	private void ClearSprites()
	{
		this.Sprites = null;
		this.avatar = null;
	}

	/// <summary>
	/// Holds a sprite and its target size until the sprite's texture loads. It then scales the
	/// longer side to that size, the same formula UpdateAvatar uses.
	/// </summary>
	private sealed class BarHeightUpdater
	{
		public AvatarSprite Bar;

		public float Scale;

		public BarHeightUpdater()
		{
		}

		internal void UpdateBarHeight()
		{
			this.Bar.scaleValue = this.Scale / Math.Max(this.Bar.textureWidth, this.Bar.textureHeight);
		}
	}

	/// <summary>
	/// Holds the predicates passed to RemoveAll. Each one is created on first use in BuildSprites
	/// or UpdateColours and reused after that.
	/// </summary>
	[Serializable]
	private sealed class FilterCache
	{
		public static readonly UserPanel.FilterCache Instance = new UserPanel.FilterCache();

		public static Predicate<Transformation> MovementFilter;

		public static Predicate<Transformation> ColourFilter;

		public FilterCache()
		{
		}

		internal bool IsMovement(Transformation transformation)
		{
			return transformation.Type == osu.Graphics.Sprites.TransformationType.Movement;
		}

		internal bool IsColour(Transformation transformation)
		{
			return transformation.Type == osu.Graphics.Sprites.TransformationType.Colour;
		}
	}
}
