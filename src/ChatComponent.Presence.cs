/*
 * Builds the chat-side view of the player's activity and of other users, all through static state
 * shared across the ChatComponent partial class. UpdateRichPresence turns the selected beatmap,
 * game mode and mods into a presence call and, when asked, a throttled chat command. HistoryNext
 * and HistoryPrevious move SelectedIndex through History and write the chosen entry into the chat
 * box. Incoming presence and stats packets create or update UserPanel objects in BanchoClient, and
 * ReloadChannelLists rebuilds the channel, tab and option lists from space-separated config
 * strings. ChannelComparer holds item-reset helpers and username-tiebreaking comparers for user
 * panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using osu_common;
using osu_common.Helpers;
using Microsoft.Xna.Framework;
using osu_common.Bancho;
using osu_common.Bancho.Objects;

internal partial class ChatComponent : Microsoft.Xna.Framework.GameComponent
{
    /// <summary>
    /// Does nothing without a selected beatmap. Only i controls whether a chat command is also
    /// sent. That command is throttled through the Title and frame fields.
    /// </summary>
    internal static void UpdateRichPresence(bool i, bool draw)
    {
        if (BeatmapLibrary.SelectedBeatmapEntry == null)
            return;

        // The difficulty version is appended in Play and Edit modes. For example, "Artist - Song"
        // becomes "Artist - Song [Hard]".
        string title = BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle + (GameHost.CurrentMode == GameMode.Play || GameHost.CurrentMode == GameMode.Edit ? @" [" + BeatmapLibrary.SelectedBeatmapEntry.Version + @"]" : "");
        string mods = string.Empty;

        // Any mode other than Play leaves state as "Editing", because only the Play case assigns
        // it again.
        string state = "Editing";
        switch (GameHost.CurrentMode)
        {
            case GameMode.Edit:
                state = "Editing";
                break;
            case GameMode.Play:
                // The ruleset prefix comes first in mods. For example, a Taiko play with Hidden
                // gives "(Taiko) HD ".
                switch (GameplayComponent.PlayMode2)
                {
                    case PlayModes.Taiko:
                        mods += "(Taiko) ";
                        break;
                    case PlayModes.CatchTheBeat:
                        mods += "(Catch) ";
                        break;
                    case PlayModes.OsuMania:
                        mods += "(Mania) ";
                        break;
                }

                // Every tag ends in a space, so mods always has a trailing space unless it is
                // empty.
                if (GameplayComponent.ActiveMods != null)
                {
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
                        mods += "EZ ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.NoFail))
                        mods += "NF ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Hidden))
                        mods += "HD ";
                    // Perfect takes precedence: SD is only added when PF is not.
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Perfect))
                        mods += "PF ";
                    else if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.SuddenDeath))
                        mods += "SD ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock))
                        mods += "HR ";
                    // Nightcore takes precedence: DT is only added when NC is not.
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Nightcore))
                        mods += "NC ";
                    else if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.DoubleTime))
                        mods += "DT ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HalfTime))
                        mods += "HT ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Flashlight))
                        mods += "FL ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.SpunOut))
                        mods += "SO ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Autoplay))
                        mods += "AT ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax))
                        mods += "RX ";
                    if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax2))
                        mods += "AP ";
                }

                state = InputState.IsSilent ? "Hiding" : "Playing";
                break;
        }

        // Unlike title, the version is passed only in Play mode. Edit mode gets an empty string.
        ChatWindow.SetPresence(true, state, BeatmapLibrary.SelectedBeatmapEntry.Title, BeatmapLibrary.SelectedBeatmapEntry.Artist, GameHost.CurrentMode == GameMode.Play ? BeatmapLibrary.SelectedBeatmapEntry.Version : "");

        if (i)
        {
            // The command is resent when the title changes or when more than 60000 ms of
            // GameHost.Time have passed since the last send.
            if (Title != title || GameHost.Time - frame > 1000 * 60)
            {
                Title = title;
                string downloadChecker;
                // The beatmap id is preferred, the set id is the fallback, and without either the
                // line is just title plus mods.
                if (BeatmapLibrary.SelectedBeatmapEntry.BeatmapId > 0)
                    downloadChecker = string.Format(@"[http://bloodcat.com/osu/s/{0} {0}] | [{1} {2} plays] | [http://osu.ppy.sh/u/{3} profile]", AppConstants.RootDirectory, BeatmapLibrary.SelectedBeatmapEntry.BeatmapId, title, mods);
                else if (BeatmapLibrary.SelectedBeatmapEntry.BeatmapSetId > 0)
                    downloadChecker = string.Format(@"[http://bloodcat.com/osu/s/{0} {0}] | [{1} {2} plays] | [http://osu.ppy.sh/u/{3} profile]", AppConstants.RootDirectory, BeatmapLibrary.SelectedBeatmapEntry.BeatmapSetId, title, mods);
                else
                    downloadChecker = title + mods;

                // The second argument is false, and frame is stamped only after the command is
                // handed off.
                HandleChatInput("SBN " + state + " | " + downloadChecker, false);
                frame = GameHost.Time;
            }
        }
    }

    /// <summary>
    /// History index 0 holds the newest entry. Non-empty chat text is saved into History before
    /// moving. The index is then clamped to the range 0..Count-1.
    /// </summary>
    internal static void HistoryNext()
    {
        if (History.Count == 0)
            return;

        if (InputState.ChatBox.Text.Length > 0)
        {
            // At index 0, unsaved text is inserted as a new entry. The index then shifts up by one
            // so it still points at the same older entry.
            if (SelectedIndex == 0 && InputState.ChatBox.Text != History[SelectedIndex])
            {
                History.Insert(SelectedIndex, InputState.ChatBox.Text);
                SelectedIndex++;
            }
            else
            {
                History[SelectedIndex] = InputState.ChatBox.Text;
            }
        }
        else
        {
            // For an empty box, the index steps back first so the +1 below re-selects it. For
            // example, at index 0 the index goes to -1 and back to 0, and History[0] is shown.
            SelectedIndex = Math.Max(-1, SelectedIndex - 1);
        }

        SelectedIndex = Math.Max(0, Math.Min(History.Count - 1, SelectedIndex + 1));
        if (SelectedIndex >= History.Count) return;

        if (History[SelectedIndex] != InputState.ChatBox.Text)
            InputState.SetChatText(History[SelectedIndex]);
    }

    /// <summary>
    /// Mirrors HistoryNext going toward index 0. At index 0 it clears the box instead of moving.
    /// </summary>
    internal static void HistoryPrevious()
    {
        if (InputState.ChatBox.Text.Length > 0)
        {
            // The Count check keeps History[0] from being read when History is empty. The first
            // typed text is then inserted.
            if (SelectedIndex == 0 && (History.Count == 0 || InputState.ChatBox.Text != History[SelectedIndex]))
                History.Insert(SelectedIndex, InputState.ChatBox.Text);
            else
                History[SelectedIndex] = InputState.ChatBox.Text;
        }

        // Index 0 acts as the end of the history: going further back leaves an empty input line.
        if (SelectedIndex == 0)
        {
            InputState.SetChatText(String.Empty);
            return;
        }

        // From index 2, this selects History[1] and loads it unless the box already shows that
        // text.
        SelectedIndex = Math.Max(0, SelectedIndex - 1);
        if (SelectedIndex >= History.Count) return;

        if (History[SelectedIndex] != InputState.ChatBox.Text)
            InputState.SetChatText(History[SelectedIndex]);
    }

    /// <summary>
    /// Non-osu presences always create a new panel without an id lookup. osu presences update an
    /// existing panel by userId or create one.
    /// </summary>
    public static void HandleUserPresence(bUserPresence p)
    {
        if (!p.isOsu)
        {
            UserPanel w = new UserPanel(p);
            BanchoClient.AddUser(w);
            IsActive = true;
            return;
        }

        UserPanel chatter = BanchoClient.GetUserById(p.userId);
        if (chatter != null)
        {
            chatter.ApplyPresence(p);
            // Updates to an existing user only mark the component active when Stage is not its
            // default value.
            if (Stage != default(UserInfoField))
                IsActive = true;
        }
        else
        {
            chatter = new UserPanel(p);
            // For an id queued in PendingUserIds, the panel is marked dirty and ElapsedMs is
            // stamped. The username is then toggled between PendingAlerts and PendingMessages: it
            // is removed from alerts if present, otherwise added to messages once.
            if (PendingUserIds.Contains(chatter.UserId))
            {
                chatter.IsDirty = true;
                ElapsedMs = GameHost.Time;

                if (PendingAlerts.Contains(chatter.Username))
                    PendingAlerts.Remove(chatter.Username);
                else if (!PendingMessages.Contains(chatter.Username))
                    PendingMessages.Add(chatter.Username);
            }

            BanchoClient.AddUser(chatter);
            IsActive = true;
        }
    }

    /// <summary>
    /// Stats for a user with no panel are dropped, because panels are only created from presence
    /// packets.
    /// </summary>
    public static void HandleUserStats(bUserStats s)
    {
        UserPanel chatter = BanchoClient.GetUserById(s.userId);
        if (chatter != null)
        {
            chatter.ApplyStats(s);
            if (Stage != default(UserInfoField))
                IsActive = true;
        }
    }

    public static void QueueInvoke(int i)
    {
        ChatComponent.DeferredCall h = new ChatComponent.DeferredCall();
        h.UserId = i;
        // Removal is deferred to GameHost.Scheduler, and the id is captured in its own
        // DeferredCall instance.
        GameHost.Scheduler.Add(new osu_common.Helpers.VoidDelegate(h.RemoveUser));
    }

    /// <summary>
    /// Sprites are taken off the track before the lists are cleared. Users and UserIndex are
    /// cleared together so lookups by id don't return removed panels.
    /// </summary>
    public static void ClearUserList()
    {
        foreach (UserPanel user in BanchoClient.Users)
            if (user.Sprites != null)
                Instance.MainPanel.Track.RemoveSpriteList(user.Sprites);

        BanchoClient.Users.Clear();
        BanchoClient.UserIndex.Clear();

        IsActive = true;
        AppState = 0;
    }

    public static void RemoveSystemChannels()
    {
        // Iterating over a copy lets Channels.Remove run inside the loop without changing the
        // sequence being walked.
        ChatChannel[] s = new ChatChannel[Channels.Count];
        Channels.CopyTo(s, 0);
        for (int i = s.Length - 1; i >= 0; i--)
        {
            ChatChannel t = s[i];
            if (t.Name == @"MessageBg" || t.Name == @"Message")
            {
                ChannelDirectory.Remove(t);
                Channels.Remove(t);
            }
        }
    }

    public static void AddBlockedIds(List<int> a)
    {
        PendingUserIds.AddRange(a);
    }

    /// <summary>
    /// Each config value is split on spaces. Empty tokens and duplicates are skipped.
    /// </summary>
    public static void ReloadChannelLists()
    {
        channelNames.Clear();
        string[] PMsChannels = ConfigManager.ChannelNames.Split(' ');
        foreach (string s in PMsChannels)
        {
            if (s.Length > 0 && !channelNames.Contains(s))
                channelNames.Add(s);
        }

        ChannelTabs.Clear();
        string[] highlightsLine = ConfigManager.TabNames.Split(' ');
        foreach (string s in highlightsLine)
        {
            if (s.Length > 0 && !ChannelTabs.Contains(s))
                ChannelTabs.Add(s);
        }

        // #main is always present in ChannelTabs and is placed first if the config left it out.
        if (!ChannelTabs.Contains(@"#main"))
            ChannelTabs.Insert(0, @"#main");

        highlightedChannels.Clear();
        hiddenChannels.Clear();
        ignoredUsers.Clear();
        string[] mutedLine = ConfigManager.ChannelOptions.Split(' ');
        foreach (string s in mutedLine)
        {
            if (s.Length > 0)
            {
                // Tokens take the form name@flags: m adds the name to highlightedChannels, s to
                // hiddenChannels, and h to ignoredUsers. A token without @ gets the flags
                // "settings", which contain s but not m or h. So "foo" is only hidden, and
                // "foo@mh" is highlighted and ignored.
                string[] values = s.Split('@');
                if (values.Length < 2) values = new string[] {values[0], @"settings"};
                if (values[1].Contains(@"m") && !highlightedChannels.Contains(values[0]))
                    highlightedChannels.Add(values[0]);
                if (values[1].Contains(@"s") && !hiddenChannels.Contains(values[0]))
                    hiddenChannels.Add(values[0]);
                if (values[1].Contains(@"h") && !ignoredUsers.Contains(values[0]))
                    ignoredUsers.Add(values[0]);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // MainPanel is disposed before the base component.
        MainPanel.Dispose();
        base.Dispose(disposing);
    }

    internal void LayoutElements()
    {
        DividerSprite.Scale = new Vector2(GameHost.WindowWidth * 1.6f, 22f);

        // The row count is the window height divided by 74 scaled pixels, truncated. For example,
        // 768 / (74 * 1.0) = 10.37 gives 10 rows.
        ChannelDirectory.SetRowCount((int)(GameHost.WindowHeight / (74f * GameHost.WindowRatio)));
        Divider.Scale = new Vector2(GameHost.WindowWidth, 320f) * 1.6f;
        ShadowSprite.TextBounds = new Vector2(GameHost.WindowWidth, 13.5f);
        ShadowSprite.TextBounds = new Vector2(GameHost.WindowWidth, 13.5f);
        CloseSprite.Scale = new Vector2(GameHost.WindowWidth, 160f) * 1.6f;

        // The panel's height shrinks by ChannelDirectory.FirstVisibleIndex from a base of 259.
        MainPanel.SetBounds(new Rectangle(10, 60, GameHost.WindowWidth - 15, 259 - ChannelDirectory.FirstVisibleIndex));
        LastMessage = null;
    }

    /// <summary>
    /// Buttons matching ChannelTabs come first, in tab order. All remaining buttons follow in their
    /// current order, so no button is dropped. Find returns null for a tab with no button, and that
    /// tab is skipped.
    /// </summary>
    internal static void SortChannels()
    {
        var whitelist = new List<ItemButton>();
        foreach (string item in ChannelTabs)
        {
            ChatComponent.SessionMatcher matcher = new ChatComponent.SessionMatcher();
            matcher.SessionId = item;
            var ts = ChannelDirectory.Items.Find(matcher.MatchesSession);
            if (ts != null)
                whitelist.Add(ts);
        }

        foreach (ItemButton gq in ChannelDirectory.Items)
            if (!whitelist.Contains(gq))
                whitelist.Add(gq);

        ChannelDirectory.Items = whitelist;
        ChannelDirectory.MoveSelectedLast();
    }

    private static readonly System.Collections.Generic.List<AnimatedSprite2> ActiveLabels
        = new System.Collections.Generic.List<AnimatedSprite2>();

    internal static readonly int MaxLines = 80;

    /// <summary>
    /// MaxLines is declared above this field, so it already holds 80 when the pattern is built. The
    /// pattern becomes (.{1,80}\b|.{1,80})($|\n|\r): it prefers a chunk of up to 80 characters
    /// ending at a word boundary, and otherwise takes up to 80 characters.
    /// </summary>
    private static readonly Regex LinkPattern = new Regex(@"(.{1," + MaxLines + @"}\b|.{1," + MaxLines + "})($|\n|\r)");
    internal static List<ChatChannel> Channels = new List<ChatChannel>();
    private static bool isInitialized = true;
    /// <summary>
    /// Filled from HandleUserPresence with usernames of pending ids, unless the name was already in
    /// PendingAlerts.
    /// </summary>
    private static List<string> PendingMessages = new List<string>();
    private static List<string> PendingAlerts = new List<string>();
    /// <summary>
    /// Filled by AddBlockedIds and checked when a presence arrives for a user with no panel.
    /// </summary>
    internal static List<int> PendingUserIds = new List<int>();
    internal static List<string> SavedMessages = new List<string>();
    internal static List<string> History = new List<string>();
    private static readonly List<string> channelNames = new List<string>();
    private static List<AnimatedSprite2> registeredItems = new List<AnimatedSprite2>();
    private static readonly List<string> highlightedChannels = new List<string>();
    private static readonly List<string> hiddenChannels = new List<string>();
    private static readonly List<string> ignoredUsers = new List<string>();
    private static bool[] ModeEnabled = new bool[] { false, false, false, false, false };
    private static List<VoidDelegate> queuedCallbacks = new List<VoidDelegate>();
    internal static readonly List<string> ChannelTabs = new List<string>();

    [Serializable]
    private sealed partial class ChannelComparer
    {
        /// <summary>
        /// Static delegate slots shared through the single Instance below.
        /// </summary>
        public static Action<AnimatedSprite2> ResetItem;
        public static Action<AnimatedSprite2> StartItem;
        public static Comparison<UserPanel> CompareUsersById;
        public static Comparison<UserPanel> CompareUsersByRank;
        public static Comparison<UserPanel> CompareUsersByScore;
        public static Comparison<UserPanel> CompareUsersByName;
        public static VoidDelegate LogoutCallback;
        public static Predicate<Transformation> MatchItemById;
        public static Predicate<Transformation> MatchItemByName;
        public static Predicate<UserPanel> MatchUserById;
        public static readonly ChatComponent.ChannelComparer Instance = new ChatComponent.ChannelComparer();

        internal void ResetItemState(AnimatedSprite2 a)
        {
            // Hides the item by tagging it "hidden" and making it fully transparent.
            a.Tag = @"hidden";
            a.Opacity = 0f;
        }

        /// <summary>
        /// Adds the item to registeredItems, activates it and restores its initial Y position.
        /// Outside a multiplayer room it also starts fully transparent.
        /// </summary>
        internal void RegisterItem(AnimatedSprite2 a)
        {
            ChatComponent.registeredItems.Add(a);
            a.isActive = true;
            a.Position.Y = a.InitialPosition.Y;
            if (!ChatComponent.InMultiplayerRoom)
                a.Opacity = 0f;
        }

        /// <summary>
        /// Orders panels by Username with string.CompareTo, which is culture-sensitive.
        /// </summary>
        internal int CompareById(UserPanel a, UserPanel b)
        {
            return a.Username.CompareTo(b.Username);
        }

        internal int CompareByRank(UserPanel a, UserPanel b)
        {
            // Sorts by Location, with Username breaking ties so equal locations keep a stable
            // alphabetical order.
            int result = a.Location.CompareTo(b.Location);
            if (result == 0)
                return a.Username.CompareTo(b.Username);
            return result;
        }

        internal int CompareByScore(UserPanel a, UserPanel b)
        {
            // Sorts by TimeZone, with Username breaking ties.
            int result = a.TimeZone.CompareTo(b.TimeZone);
            if (result == 0)
                return a.Username.CompareTo(b.Username);
            return result;
        }
    }
}
