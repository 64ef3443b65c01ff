/*
 * Runs the multiplayer lobby screen. It keeps a shared, static list of rooms that incoming match
 * updates and removals edit, and it redraws the room list and user list only when the RoomsDirty
 * flag is set. Initialize builds the sprites, hooks keyboard and connection events and joins the
 * lobby. Update filters, sorts and lays out the rooms. Dispose unhooks those events and leaves the
 * lobby. Static helpers move MatchState through its join, create and setup states and guard
 * against sending duplicate requests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;

internal class MultiplayerLobbyComponent : DrawableGameComponent
{
	/// <summary>
	/// Set by the filter controls, search text and match updates or removals. Update rebuilds the
	/// room and user lists once and then clears it, so any change that must show on screen has to
	/// set it.
	/// </summary>
	internal static bool RoomsDirty;

	/// <summary>
	/// Shared across instances and read by the static join and create helpers. Update dims the main
	/// sprites to 0.6 opacity whenever this is not Idle.
	/// </summary>
	internal static MultiplayerState MatchState;

	private TextSprite userListText;

	private SpriteManager3 spriteManager;

	/// <summary>
	/// Only read in LeaveLobby. When true, it stops LeaveLobby from switching the chat mode.
	/// </summary>
	internal static bool SkipLoginCheck;

	private TextSprite noGamesText;

	private bool searchActive;

	/// <summary>
	/// The filter panel's full slide distance in pixels. Update divides the search button's offset
	/// by it to get the panel's alpha.
	/// </summary>
	private const int FilterPanelHeight = 40;

	/// <summary>
	/// Makes JoinLobby and LeaveLobby idempotent, so a reconnect or a second Dispose does not send
	/// a duplicate join or part request.
	/// </summary>
	private static bool lobbyJoined;

	private GroupSelector modeSelector;

	private ToggleButton openSlotsToggle;

	private ToggleButton passwordFilterToggle;

	private ToggleButton beatmapFilterToggle;

	private TextSprite statusText;

	private SpriteManager3 filterSpriteManager;

	private ToggleButton readyFilterToggle;

	private TextBox2 searchBox;

	private TextButton searchButton;

	/// <summary>
	/// Room list viewport. Its Y of 52 and height of 228 are the values Update shifts when the
	/// filter panel slides open.
	/// </summary>
	private readonly ScrollBar gameList = new ScrollBar(new Rectangle(0, 52, 560, 228), Vector2.Zero, false);

	private readonly ScrollBar userList = new ScrollBar(new Rectangle(560, 65, 80, 216), Vector2.Zero, false);

	/// <summary>
	/// Every read and write of this list in this file happens inside lock(Rooms).
	/// </summary>
	internal static List<MatchListItem> Rooms = new List<MatchListItem>();

	public MultiplayerLobbyComponent(Game game) : base(game)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Initialize()
	{
		// Clears any room left over from an earlier visit before the lobby starts tracking join
		// state again.
		CurrentLobby.Room = null;
		SpectatorManager.StopSpectating(false);
		this.spriteManager = new SpriteManager3();
		this.filterSpriteManager = new SpriteManager3();
		// The filter panel starts invisible. Its view rect clips it to the strip above the room
		// list, and Update fades it in as the search button slides.
		this.filterSpriteManager.Alpha = 0f;
		this.filterSpriteManager.SetViewRect(new Rectangle(0, 52, 640, 100));
		// Both handlers are removed in Dispose. Without that, the static events would keep calling
		// into a disposed lobby.
		BanchoClient.Connected += new BanchoClient.GlobalEventHandler(this.OnBanchoConnected);
		KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(this.OnKeyPress);
		TextSprite title = new TextSprite(Module1.rw<string>(-1124473304), 24f, new Vector2(0f, 0f), 0.955f, true, new Color((byte)255, (byte)255, (byte)255, (byte)255));
		this.spriteManager.AddSprite(title);
		this.statusText = new TextSprite(Module1.sa<string>(-936509877), 12f, new Vector2(4f, 23f), 0.955f, true, new Color((byte)255, (byte)255, (byte)255, (byte)255));
		this.spriteManager.AddSprite(this.statusText);
		AnimatedSprite2 background = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1788898220), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0f, true, Color.White);
		this.spriteManager.AddSprite(background);
		TextButton button = new TextButton(Module1.sa<string>(-746229230), new Vector2(270f, 285f), new Vector2(350f, 30f), 0.92f, new Color((byte)99, (byte)139, (byte)228), new EventHandler(this.OnCreateGameClicked));
		this.spriteManager.AddSpriteList(button.Buttons);
		button = new TextButton(Module1.ry<string>(-1740690472), new Vector2(10f, 285f), new Vector2(250f, 30f), 0.92f, new Color((byte)235, (byte)160, (byte)62), new EventHandler(this.OnBackClicked));
		this.spriteManager.AddSpriteList(button.Buttons);
		this.userListText = new TextSprite("", 12f, new Vector2(0f, 0f), 1f, true, Color.White);
		this.userListText.TextBold = true;
		this.userList.Track.AddSprite(this.userListText);
		this.noGamesText = new TextSprite(Module1.rw<string>(792553842), 20f, new Vector2(280f, 115f), new Vector2(400f, 0f), 1f, true, Color.White, false);
		this.noGamesText.TextBold = true;
		this.noGamesText.Opacity = 0f;
		this.noGamesText.TextAlignment = HorizontalAnchor.Centre;
		this.noGamesText.Anchor = Anchor.Centre;
		this.gameList.Track.AddSprite(this.noGamesText);
		this.modeSelector = new GroupSelector(this.spriteManager, 6, new Vector2(50f, 52f), 0.98f, false, Color.Crimson, 0);
		this.modeSelector.AddOption(Module1.rw<string>(-2028337718), -1);
		this.modeSelector.AddOption(Module1.rw<string>(-1077518536), 0);
		this.modeSelector.AddOption(Module1.sa<string>(1583764132), 1);
		this.modeSelector.AddOption(Module1.ry<string>(1266846341), 2);
		this.modeSelector.AddOption(Module1.ry<string>(1468720033), 3);
		// Shows the saved mode filter. The tags passed to AddOption run from -1 to 3, and
		// MatchesFilter treats -1 as any mode.
		this.modeSelector.Select(ConfigManager.hdh, true);
		this.modeSelector.SelectionChanged += new EventHandler(this.OnModeChanged);
		this.beatmapFilterToggle = new ToggleButton(this.filterSpriteManager, Module1.ry<string>(863098957), 0.8f, new Vector2(5f, 2f), 1f, ConfigManager.hdj);
		// Each toggle writes its new value back to ConfigManager and marks the rooms dirty, so the
		// next Update re-filters with the changed setting.
		this.beatmapFilterToggle.ValueChanged += delegate(object sender, bool value)
		{
			ConfigManager.hdj = value;
			RoomsDirty = true;
		};
		this.readyFilterToggle = new ToggleButton(this.filterSpriteManager, Module1.rx<string>(1191956193), 0.8f, new Vector2(5f, 18f), 1f, ConfigManager.hdl);
		this.readyFilterToggle.ValueChanged += delegate(object sender, bool value)
		{
			ConfigManager.hdl = value;
			RoomsDirty = true;
		};
		this.openSlotsToggle = new ToggleButton(this.filterSpriteManager, Module1.rw<string>(1253466846), 0.8f, new Vector2(180f, 2f), 1f, ConfigManager.hdg);
		this.openSlotsToggle.ValueChanged += delegate(object sender, bool value)
		{
			ConfigManager.hdg = value;
			RoomsDirty = true;
		};
		this.passwordFilterToggle = new ToggleButton(this.filterSpriteManager, Module1.sa<string>(-1363696769), 0.8f, new Vector2(180f, 18f), 1f, ConfigManager.KoUGb2iJTXjqGbRkZxi1sN2hn6rxLyvafbMC_tN7aDCh);
		this.passwordFilterToggle.ValueChanged += delegate(object sender, bool value)
		{
			ConfigManager.KoUGb2iJTXjqGbRkZxi1sN2hn6rxLyvafbMC_tN7aDCh = value;
			RoomsDirty = true;
		};
		TextSprite filterLabel = new TextSprite(Module1.rx<string>(1443410190), 16f, new Vector2(360f, 3f), 1f, true, Color.White);
		this.filterSpriteManager.AddSprite(filterLabel);
		this.searchBox = new TextBox2("", 16, new Vector2(416f, 2f), 134f, 1f);
		this.searchBox.OnChange += new TextBox2.SelectionChangedHandler(this.OnSearchTextChanged);
		this.filterSpriteManager.AddSpriteList(this.searchBox.Sprites);
		this.searchButton = new TextButton(Module1.sa<string>(-1666548733), new Vector2(390f, 32f), new Vector2(100f, 20f), 1f, Color.YellowGreen, new EventHandler(this.OnSearchButtonClicked));
		this.spriteManager.AddSpriteList(this.searchButton.Buttons);
		// Rooms is cleared inside JoinLobby, and RoomsDirty is then set so the first Update fills
		// in the empty list text and counts.
		base.Initialize();
		JoinLobby();
		RoomsDirty = true;
		GameHost.LoadComplete();
		// Skipped when chat is already in its multiplayer-room state. Otherwise chat is toggled if
		// loaded and then switched mode.
		if (!ChatComponent.InMultiplayerRoom)
		{
			if (ChatComponent.IsLoaded)
			{
				ChatComponent.ToggleChat();
			}
			ChatComponent.SwitchMode();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSearchButtonClicked(object sender, EventArgs e)
	{
		TextButton button = sender as TextButton;
		// Flips between the open and closed search state. The button slides 40 pixels down when
		// opening and back up when closing, and Update reads that motion to resize the room list.
		this.searchActive = !this.searchActive;
		if (this.searchActive)
		{
			button.SetBaseColor(Color.Red);
			button.label.Text = Module1.rz<string>(921136783);
			button.Buttons.ForEach(sprite => sprite.MoveByWithEasing(new Vector2(0f, 40f), 200, FadeDirection.In));
			return;
		}
		button.SetBaseColor(Color.YellowGreen);
		button.label.Text = Module1.rx<string>(202459544);
		button.Buttons.ForEach(sprite => sprite.MoveByWithEasing(new Vector2(0f, -40f), 200, FadeDirection.In));
	}

	/// <summary>
	/// Rejoins after a reconnect. JoinLobby returns early if the lobby was already joined.
	/// </summary>
	private void OnBanchoConnected()
	{
		JoinLobby();
	}

	private void OnKeyPress(object sender, Keys key, bool down)
	{
		if (!down)
		{
			return;
		}
		if (key == Keys.Escape)
		{
			this.OnBackClicked(null, null);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnCreateGameClicked(object sender, EventArgs e)
	{
		if (!BanchoClient.IsConnected)
		{
			NotificationManager.ShowErrorNotification(Module1.ry<string>(88565412));
			return;
		}
		if (MatchState == MultiplayerState.PendingCreate)
		{
			return;
		}
		if (BeatmapLibrary.Beatmaps.Count == 0)
		{
			NotificationManager.ShowErrorNotification(Module1.sa<string>(-509322985));
			return;
		}
		if (BeatmapLibrary.SelectedBeatmapEntry == null)
		{
			BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps[0];
		}
		MatchCreateScreen screen = new MatchCreateScreen();
		GameHost.ShowDialog(screen);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void JoinLobby()
	{
		if (lobbyJoined)
		{
			return;
		}
		lobbyJoined = true;
		// Clears stale rooms so the server's response fills the list from scratch. The state is
		// then set to Idle, which the join and create helpers require.
		lock (Rooms)
		{
			Rooms.Clear();
		}
		MatchState = MultiplayerState.Idle;
		BanchoClient.SendRequest(RequestType.Osu_LobbyJoin, null);
		ChatComponent.AddChannel(ChatComponent.GetOrCreateChannel(Module1.rx<string>(-287149491), false, true));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void LeaveLobby(bool returnToMenu)
	{
		if (!lobbyJoined)
		{
			return;
		}
		lobbyJoined = false;
		lock (Rooms)
		{
			Rooms.Clear();
		}
		BanchoClient.SendRequest(RequestType.Osu_LobbyPart, null);
		// Only when no match is joined or pending does it close the lobby channel and reset the
		// state to NotJoined. A pending or running match keeps its state unless returnToMenu
		// forces NotJoined.
		if (MatchState == MultiplayerState.Idle)
		{
			ChatComponent.CloseChannelNamed(Module1.rw<string>(972348221));
			if (!SkipLoginCheck && ChatComponent.InMultiplayerRoom)
			{
				ChatComponent.SwitchModeCore(true);
			}
			MatchState = MultiplayerState.NotJoined;
		}
		if (returnToMenu)
		{
			AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
			MatchState = MultiplayerState.NotJoined;
			GameHost.ChangeMode(GameMode.Menu);
		}
	}

	protected override void Dispose(bool disposing)
	{
		KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(this.OnKeyPress);
		BanchoClient.Connected -= new BanchoClient.GlobalEventHandler(this.OnBanchoConnected);
		// Sends the lobby part request once, because the lobbyJoined flag makes any later call a
		// no-op.
		LeaveLobby(false);
		this.spriteManager.Dispose();
		this.filterSpriteManager.Dispose();
		this.gameList.Dispose();
		lock (Rooms)
		{
			Rooms.Clear();
		}
		this.searchBox.Dispose();
		// Clears IsLoaded on every user, so the user list text built from loaded users starts
		// empty on the next visit.
		BanchoClient.Users.ForEach(user => user.IsLoaded = false);
		base.Dispose(disposing);
	}

	private void OnBackClicked(object sender, EventArgs e)
	{
		AudioEngine.SuppressPreview = true;
		AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
		GameHost.ChangeMode(GameMode.Menu);
	}

	public override void Draw()
	{
		this.spriteManager.DrawSprites();
		this.filterSpriteManager.DrawSprites();
		this.gameList.RefreshTrack();
		this.userList.RefreshTrack();
		base.Draw();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Update()
	{
		// Drops back to the menu with an error whenever the connection is lost while no preview is
		// loading.
		if (!BanchoClient.IsConnected && GameHost.CurrentPreviewState == LoadingState.Idle)
		{
			GameHost.ChangeMode(GameMode.Menu);
			NotificationManager.ShowErrorNotification(Module1.rx<string>(-2131347748));
		}
		this.spriteManager.CurrentOpacity = MultiplayerState.Idle != MatchState ? 0.6f : 0f;
		// Runs only while the search button's slide animation is active. Its Y runs from 32 to 72,
		// so the offset runs from 0 to 40. At an offset of 20, the list moves to Y 72 with height
		// 208 and the filter panel's alpha is 0.5. At 40, the list is at Y 92 with height 188 and
		// alpha 1.
		if (this.searchButton.Buttons[0].transformations.Count > 0)
		{
			int offset = (int)(this.searchButton.Buttons[0].Position.Y - 32f);
			Rectangle bounds = this.gameList.Bounds;
			bounds.Y = 52 + offset;
			bounds.Height = 228 - offset;
			this.filterSpriteManager.Alpha = offset / (float)FilterPanelHeight;
			this.gameList.SetBounds(bounds);
		}
		if (RoomsDirty)
		{
			// Builds one string from the names of loaded users. The separator after each name ends
			// in a newline that Trim then removes.
			string userNames = string.Empty;
			List<UserPanel> loadedUsers = BanchoClient.Users.FindAll(user => user.IsLoaded);
			foreach (UserPanel user in loadedUsers)
			{
				userNames = string.Concat(userNames, user.Username, Module1.rz<string>(-1824434701));
			}
			this.userListText.Text = userNames.Trim(new char[]
			{
				'\n'
			});
			int y = 0;
			lock (Rooms)
			{
				// Sorts in place using MatchListItem's own ordering before laying rooms out, so
				// the visible order follows that comparison.
				Rooms.Sort();
				int visibleCount = 0;
				foreach (MatchListItem item in Rooms)
				{
					if (this.MatchesFilter(item))
					{
						visibleCount++;
						// Shown rooms are stacked 49 pixels apart. Refresh returns true when an
						// item's sprites must be added to the track. Items that were hidden
						// earlier (SkipIntro) also fade back in.
						bool refreshed = item.Refresh(new Vector2(3f, (float)y));
						if (refreshed || item.SkipIntro)
						{
							item.Sprites.ForEach(sprite => sprite.FadeInFromZero(500));
						}
						if (refreshed)
						{
							this.gameList.Track.AddSpriteList(item.Sprites);
						}
						item.SkipIntro = false;
						y += 49;
					}
					else if (!item.SkipIntro)
					{
						if (item.Sprites != null)
						{
							item.Sprites.ForEach(sprite => sprite.FadeOut(300));
						}
						item.SkipIntro = true;
					}
				}
				// The status line reports the visible count next to the total count, for example 3
				// of 10 rooms.
				this.statusText.Text = string.Concat(new string[]
				{
					Module1.sa<string>(-1135204726),
					visibleCount.ToString(),
					Module1.rw<string>(1436904671),
					Rooms.Count.ToString(),
					Module1.ry<string>(-1122676740)
				});
				if (visibleCount > 0)
				{
					this.noGamesText.FadeOut(50);
				}
				else
				{
					this.noGamesText.FadeIn(50);
				}
			}
			// Leaves 50 pixels below the last row. With 3 visible rooms, y is 147 and the content
			// height is 197.
			this.gameList.SetContentSize(new Vector2(540f, (float)(y + 50)));
			this.userList.SetContentSize(this.userListText.GetInitialOffset());
			RoomsDirty = false;
		}
		this.gameList.Update();
		this.userList.Update();
		base.Update();
	}

	private bool MatchesFilter(MatchListItem item)
	{
		// A non-empty search overrides every other filter. It does a case-insensitive substring
		// match on the game name, then the beatmap name, then the username of any of the 8 slots
		// holding an id of 0 or more. Slots whose user cannot be found are skipped.
		if (this.searchBox.Text.Length > 0)
		{
			string search = this.searchBox.Text.ToLower();
			bool found = false;
			if (item.Match.gameName.ToLower().Contains(search))
			{
				found = true;
			}
			else if (item.Match.beatmapName.ToLower().Contains(search))
			{
				found = true;
			}
			else
			{
				for (int i = 0; i < 8; i++)
				{
					if (item.Match.slotId[i] >= 0)
					{
						UserPanel user = BanchoClient.GetUserById(item.Match.slotId[i]);
						if (user != null && user.Username.ToLower().Contains(search))
						{
							found = true;
							break;
						}
					}
				}
			}
			return found;
		}
		// A mode value below zero matches every mode. Otherwise the room's play mode must equal
		// it.
		if (ConfigManager.hdh >= 0 && (int)item.Match.playMode != ConfigManager.hdh)
		{
			return false;
		}
		// With the open-slots toggle off, rooms with no free slot are hidden. The password toggle
		// works the same way for rooms that need a password.
		if (!this.openSlotsToggle.IsOn && item.Match.slotFreeCount == 0)
		{
			return false;
		}
		if (this.readyFilterToggle.IsOn)
		{
			bool anyReady = false;
			for (int j = 0; j < 8; j++)
			{
				if (item.Match.slotId[j] >= 0)
				{
					UserPanel user = BanchoClient.GetUserById(item.Match.slotId[j]);
					if (user != null && user.IsDirty)
					{
						anyReady = true;
						break;
					}
				}
			}
			if (!anyReady)
			{
				return false;
			}
		}
		if (!this.passwordFilterToggle.IsOn && item.Match.passwordRequired)
		{
			return false;
		}
		// When ConfigManager.hdj is on, it hides rooms whose beatmap checksum is not found in the
		// local library.
		if (ConfigManager.hdj && BeatmapLibrary.FindBeatmapByHash(item.Match.beatmapChecksum) == null)
		{
			return false;
		}
		return true;
	}

	public static void UpdateMatch(MatchCreateRequest match)
	{
		// Forwards the update to the room currently joined, if its id matches, before the list
		// entry is changed.
		if (CurrentLobby.Room != null && CurrentLobby.Room.matchId == match.matchId)
		{
			CurrentLobby.OnMatchUpdated(match);
		}
		lock (Rooms)
		{
			// Keyed by matchId. An existing entry keeps its MatchListItem and sprites and only
			// swaps in the new data. A new id appends an entry that gets laid out on the next
			// Update.
			int index = Rooms.FindIndex(room => room.Match.matchId == match.matchId);
			if (index < 0)
			{
				Rooms.Add(new MatchListItem(match));
			}
			else
			{
				Rooms[index].Match = match;
			}
		}
		RoomsDirty = true;
	}

	public static void RemoveMatch(int matchId)
	{
		// Tells the joined room it was disbanded first, if its id matches.
		if (CurrentLobby.Room != null && CurrentLobby.Room.matchId == matchId)
		{
			CurrentLobby.OnMatchDisbanded();
		}
		lock (Rooms)
		{
			// Collects the matches into a separate list first, so removing them does not change
			// the list being looped over. Their sprites fade out over 50 ms, because Update no
			// longer sees them once they are gone.
			List<MatchListItem> removed = Rooms.FindAll(room => room.Match.matchId == matchId);
			foreach (MatchListItem room in removed)
			{
				if (room.Sprites != null)
				{
					foreach (AnimatedSprite2 sprite in room.Sprites)
					{
						sprite.FadeOut(50);
						sprite.isFlipped = false;
					}
				}
				lock (Rooms)
				{
					Rooms.Remove(room);
				}
			}
		}
		RoomsDirty = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void JoinMatch(int matchId, string password = null)
	{
		// Ignores a second join while one is pending. The password falls back to
		// CurrentLobby.Room's, so a caller passing null needs Room set beforehand.
		if (MatchState == MultiplayerState.PendingJoin)
		{
			return;
		}
		NotificationManager.ShowMessage(Module1.ry<string>(469654255), 1500);
		BanchoClient.SendRequest(RequestType.Osu_MatchJoin, new bMatchJoin(matchId, password ?? CurrentLobby.Room.gamePassword));
		MatchState = MultiplayerState.PendingJoin;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void TryJoinMatch(bMatch match, string password = null)
	{
		if (MatchState == MultiplayerState.PendingJoin)
		{
			return;
		}
		// Rejects rooms whose open slot count is not above the used count, and any attempt made
		// while not Idle. A room needing a password with none given opens the join dialog instead
		// of sending a request.
		if (match.slotOpenCount <= match.slotUsedCount || MatchState != MultiplayerState.Idle)
		{
			NotificationManager.ShowErrorNotification(Module1.rw<string>(-999735583));
			AudioEngine.PlaySkinSample(Module1.rx<string>(-1159985929));
			return;
		}
		else if (match.passwordRequired && string.IsNullOrEmpty(password))
		{
			MatchJoinScreen screen = new MatchJoinScreen(match);
			GameHost.ShowDialog(screen);
			return;
		}
		// Room is set before JoinMatch, because JoinMatch reads its password when none is passed
		// in.
		CurrentLobby.Room = new MatchCreateRequest(match);
		if (password != null)
		{
			CurrentLobby.Room.gamePassword = password;
		}
		JoinMatch(match.matchId, password);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void ResetMatchState()
	{
		CurrentLobby.Room = null;
		NotificationManager.ShowMessage(Module1.sa<string>(61518956), 2000);
		AudioEngine.PlaySkinSample(Module1.rw<string>(-33884497));
		// Returns to Idle only while the lobby mode is current. Otherwise it goes to NotJoined,
		// because the lobby is no longer joined.
		MatchState = GameHost.CurrentMode == GameMode.Lobby ? MultiplayerState.Idle : MultiplayerState.NotJoined;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void BeginMatchSetup()
	{
		AudioEngine.PlaySkinSample(Module1.rz<string>(-982520698));
		// Records whether this client created the match based on which request was pending. Any
		// other state leaves MatchState and IsMatchCreator unchanged, but the mode still changes
		// to setup.
		switch (MatchState)
		{
		case MultiplayerState.PendingJoin:
			CurrentLobby.IsMatchCreator = false;
			MatchState = MultiplayerState.Setup;
			break;
		case MultiplayerState.PendingCreate:
			CurrentLobby.IsMatchCreator = true;
			MatchState = MultiplayerState.Setup;
			break;
		}
		GameHost.ChangeMode(GameMode.MatchSetup);
	}

	private void OnModeChanged(object sender, EventArgs e)
	{
		// Stores the tag read from the mode selector, one of the -1 to 3 values given to
		// AddOption, and marks the rooms dirty so the list is filtered again.
		ConfigManager.hdh = (int)this.modeSelector.cld.tag;
		RoomsDirty = true;
	}

	private void OnSearchTextChanged(TextBox2 sender, bool changed)
	{
		RoomsDirty = true;
		// While text is entered, the toggles are disabled and the selector shows -1, because
		// MatchesFilter ignores them during a search. Clearing the text re-enables them and
		// re-selects the saved mode.
		if (this.searchBox.Text.Length > 0)
		{
			this.readyFilterToggle.Disable();
			this.openSlotsToggle.Disable();
			this.passwordFilterToggle.Disable();
			this.beatmapFilterToggle.Disable();
			this.modeSelector.Select(-1, true);
			return;
		}
		this.readyFilterToggle.Enable();
		this.openSlotsToggle.Enable();
		this.passwordFilterToggle.Enable();
		this.beatmapFilterToggle.Enable();
		this.modeSelector.Select(ConfigManager.hdh, true);
	}
}
