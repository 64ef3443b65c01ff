/*
 * Drives the chat overlay: play-mode filter buttons, the channel registry, channel selection,
 * scrolling, keyboard shortcuts, nickname completion and showing or hiding the panel. Channels are
 * created through GetOrCreateChannel, which always hands off to RegisterChannel. RegisterChannel
 * deduplicates by name into the shared Channels list and places entries in ChannelDirectory.
 * Selecting a channel sets CurrentChannel and points ChatLines at its message list. ScrollTo and
 * UpdateScrollbar size the view and scrollbar from ChatLines, and HandleKeyPress routes keys to
 * these paths.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal partial class ChatComponent : GameComponent
{
    /// <summary>
    /// The sprite's Lifetime value doubles as the PlayModes index, so a click flips the enabled
    /// flag stored for that mode.
    /// </summary>
    private void OnModeItemClicked(object sender, EventArgs e)
    {
        AnimatedSprite2 item = sender as AnimatedSprite2;
        PlayModes mode = (PlayModes)item.Lifetime;
        UpdateModeButton(mode, !ModeEnabled[item.Lifetime]);
    }

    /// <summary>
    /// Walks every PlayModes value, so exactly the active mode ends up enabled and every other mode
    /// button is greyed out.
    /// </summary>
    internal void SetActiveMode(PlayModes activeMode)
    {
        foreach (PlayModes mode in Enum.GetValues(typeof(PlayModes)))
            UpdateModeButton(mode, activeMode == mode);
    }

    /// <summary>
    /// Taiko, CatchTheBeat and OsuMania each map to their own sprite; any other mode falls to
    /// Highlighted. The flag is stored before the 100-unit colour fade, full white when enabled and
    /// mid-grey when not, and AppState is reset to 0 afterwards.
    /// </summary>
    internal void UpdateModeButton(PlayModes mode, bool enabled)
    {
        AnimatedSprite2 button;
        switch (mode)
        {
            default:
                button = Highlighted;
                break;
            case PlayModes.Taiko:
                button = AlternateGlyph;
                break;
            case PlayModes.CatchTheBeat:
                button = Glyph;
                break;
            case PlayModes.OsuMania:
                button = FallbackGlyph;
                break;
        }
        ModeEnabled[(int)mode] = enabled;
        if (enabled)
            button.FadeColourTo(new Color(255, 255, 255, 255), 100);
        else
            button.FadeColourTo(new Color(128, 128, 128, 255), 100);
        AppState = 0;
    }

    internal static bool IsChatAvailable
    {
        // All four conditions must hold; an empty SavedMessages list alone makes chat unavailable.
        get { return BanchoClient.IsConnected && !InputState.InputLocked && SavedMessages.Count > 0 && GameHost.CurrentMode == GameMode.Play; }
    }

    private void OnChatRefresh(object sender, bool e)
    {
        BanchoClient.RequestRefresh();
    }

    /// <summary>
    /// The second constructor argument is false for "#highlight", "#highlight_old" and "BanchoBot"
    /// and true for any other name; the result then goes through RegisterChannel, so it can be
    /// null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static ChatChannel GetOrCreateChannel(string nametoseek, bool ischan, bool private_)
    {
        string c = nametoseek; bool m;
        if (nametoseek != "#highlight" && nametoseek != "#highlight_old")
            m = nametoseek != "BanchoBot";
        else
            m = false;
        return RegisterChannel(new ChatChannel(c, m), ischan, private_);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static ChatChannel RegisterChannel(ChatChannel tmp, bool ischan, bool private_)
    {
        ChatChannel c = tmp;
        // "BanchoBot" is refused, with null returned, when the config hides it and nobody is being
        // spectated; callers must handle null.
        if (c.Name == "BanchoBot" && !ConfigManager.ShowBotChannel && SpectatorManager.SpectatedUser == null)
            return null;
        // A name that already has a tab is treated as private unless it arrives as a joined
        // channel, so it is rejoined below.
        private_ |= ChannelTabs.Contains(c.Name) && !ischan;
        ChatChannel channel = Channels.Find(delegate (ChatChannel m) { return m.Name == c.Name; });
        bool exists = channel != null;

        // A new name is added with IsJoined taken from ischan. An existing entry is kept, and its
        // topic and user count are overwritten only when the incoming data carries a topic or a
        // positive count, so an empty update does not erase known values.
        if (!exists)
        {
            channel = c;
            channel.IsJoined = ischan;
            Channels.Add(channel);
        }
        else if (!String.IsNullOrEmpty(c.Topic) || c.UserCount > 0)
        {
            channel.Topic = c.Topic;
            channel.UserCount = c.UserCount;
        }
        // Names not starting with '#' (private chats) are marked selected, which also makes
        // RemoveChannel drop them from Channels later.
        if (channel.Name[0] != '#')
            channel.IsSelected = true;
        channel.AutoJoin = (channel.Name != "BanchoBot" && channel.Name != "#highlight" && channel.Name != "BanchoBot");
        // Highlight channels are inserted and focused; private ones are added and joined; plain
        // joined channels are only added to the directory.
        if (channel.Name == "#highlight" || channel.Name == "#highlight_old")
        {
            channel.IsSelected = true;
            ChannelDirectory.InsertItem(channel.Name, channel, true);
            ChannelDirectory.Focus(channel);
        }
        else if (private_)
        {
            ChannelDirectory.AddChannel(channel.Name, channel);
            channel.Join(false);
        }
        else if (ischan)
        {
            ChannelDirectory.AddChannel(channel.Name, channel);
        }

        // Every directory sprite is re-registered with the shared comparer on each registration,
        // not only the new one.
        ChannelDirectory.SpriteList.ForEach(ChannelComparer.Instance.RegisterItem);

        // The channel saved in config is focused at most once; the flag stops later registrations
        // from stealing focus.
        if (!LastChannelRestored && ConfigManager.LastChannel == channel.Name)
        {
            ChannelDirectory.Focus(channel);
            LastChannelRestored = true;
        }
        return channel;
    }

    /// <summary>
    /// Unknown names are ignored; removal by name never edits the saved channel list.
    /// </summary>
    public static void CloseChannelNamed(string nametoremove)
    {
        ChatChannel nametoclose = Channels.Find(delegate (ChatChannel m) { return m.Name == nametoremove; });
        if (nametoclose == null)
            return;
        RemoveChannel(nametoclose, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RemoveChannel(ChatChannel channelRemove, bool notify = false)
    {
        // Only entries marked IsSelected are removed from Channels; others stay registered but
        // leave the tabs and the directory.
        channelRemove.Leave();
        ChannelTabs.Remove(channelRemove.Name);
        if (channelRemove.IsSelected)
            Channels.Remove(channelRemove);
        if (notify)
        {
            // With notify set, both this name and "#osu" are stripped from the saved channel
            // string. Example: with "#osu #english", removing "#english" leaves " ".
            ConfigManager.SavedChannels = ConfigManager.SavedChannels.Replace(channelRemove.Name, "").Replace("#osu", "");
        }
        ChannelDirectory.Remove(channelRemove);
        // Moving to the next channel happens only after this one has left the directory, and only
        // when it was the current channel.
        if (CurrentChannel == channelRemove)
            ChannelDirectory.SelectNext();
    }

    /// <summary>
    /// Non-channel senders are ignored. Otherwise the channel is joined, its message list becomes
    /// the visible ChatLines, and scrolling resets to the top.
    /// </summary>
    private void OnChannelSelected(object sender, EventArgs e)
    {
        if (sender == null)
            return;
        CurrentChannel = sender as ChatChannel;
        if (CurrentChannel == null)
            return;
        CurrentChannel.Join(false);
        ChatLines = CurrentChannel.Messages;
        // The channel is remembered only once restore has finished, after 20000 time units, or
        // when nothing is saved; this keeps selections made while starting up from overwriting the
        // saved channel before it is restored. Only '#' channels are saved.
        if (LastChannelRestored || GameHost.Time > 20000 || ConfigManager.LastChannel.Length == 0)
        {
            if (CurrentChannel.Name[0] == '#')
                ConfigManager.LastChannel = CurrentChannel.Name;
        }
        ScrollOffset = 0;
        Origin.Y = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void NormalizeInputText()
    {
        StatusText = ConfigManager.StatusTemplate.Replace("1yuw", "osuyw");
    }

    private void OnGameUpdate(object sender, EventArgs e)
    {
        // The condition reduces to InMultiplayerRoom || !IsLoaded, so outside a room it only
        // toggles while the chat is not loaded.
        if (InMultiplayerRoom || !InMultiplayerRoom && !IsLoaded)
            ToggleChat();
        if (!InMultiplayerRoom && IsPlayStateReady())
            IsHovered = true;
    }

    public void Draw()
    {
        // The panel height shrinks by ChannelDirectory.FirstVisibleIndex; for example, an index of
        // 9 gives a height of 250.
        if (IsLoaded)
            MainPanel.SetBounds(new Rectangle(10, 60, GameHost.WindowWidth - 15, 259 - ChannelDirectory.FirstVisibleIndex));

        UserInfoField field = ConfigManager.UserSortMode;
        // In WorldMap sort mode the mode menu field is drawn with the outline opacity instead of
        // the panel, and the panel track is hidden.
        if (field == UserInfoField.WorldMap)
        {
            ModeMenuField.Particles.Alpha = outline.Opacity;
            MainPanel.Track.Alpha = 0f;
            ModeMenuField.Draw();
            return;
        }
        MainPanel.Track.Alpha = outline.Opacity;
        MainPanel.DrawContent();
    }

    internal static bool IsChatActive
    {
        get { return InMultiplayerRoom && GameHost.ActiveDialog == null; }
    }

    private static void UpdateScrollbar()
    {
        if (!InMultiplayerRoom)
            return;
        // Each line is 12 pixels tall and the view shows 132 pixels, so 12 or more lines overflow.
        // IsFinished records whether the scrollbar is shown, so its fade and the 10-pixel chat
        // shift run once per transition.
        bool overflow = ChatLines.Count > 11;
        int height = ChatLines.Count * 12;
        if (overflow && !IsFinished)
        {
            Glow.FadeInFromZero(300);
            GameHost.ChatSprite.MoveBy(new Vector2(10f, 0f), 300);
            IsFinished = true;
        }
        else if (!overflow && IsFinished)
        {
            Glow.FadeOutFromOne(300);
            GameHost.ChatSprite.MoveBy(new Vector2(-10f, 0f), 300);
            IsFinished = false;
        }
        Glow.hasAnimations = overflow;
        if (overflow)
        {
            // The thumb height is inversely proportional to content height, with a minimum of 14.
            // For 20 lines, height is 240, 17424/240 is 72 in integer division, and 72 - 4 gives
            // 68. With Origin.Y at its maximum of 108, the position is 466 - 108/108 * (132 - 68 -
            // 4) = 406.
            Glow.Scale = new Vector2(6f, Math.Max(14, 17424 / height - 4));
            Glow.Position = new Vector2(8f, 466f - Origin.Y / (height - 132) * (132f - Glow.Scale.Y - 4f));
        }
    }

    internal void ScrollTo(Vector2 newpos)
    {
        // The scroll range is 0 to contentHeight - 132. For 20 lines that is 108, which gives a
        // ScrollOffset of 108/12 = 9 lines.
        int red = ChatLines.Count * 12;
        float newpos2 = MathHelper.Clamp(newpos.Y, 0, red - 132);
        Origin = new Vector2(0, newpos2);
        if (float.IsNaN(Origin.X))
            Origin.X = 0;
        if (float.IsNaN(Origin.Y))
            Origin.Y = 0;
        LastMessage = null;
        ScrollOffset = (int)Math.Max(newpos2 / 12, 0);
        UpdateScrollbar();
    }

    /// <summary>
    /// Flips the config flag, then rebuilds the looping colour (white/white when on, gray/pink when
    /// off), fades the sprite and swaps its texture to match.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ToggleOverlayTint(object sender, EventArgs e)
    {
        ConfigManager.OverlayTintEnabled = !ConfigManager.OverlayTintEnabled;
        Instance.LogoSprite.LoopTransformation = new Transformation(ConfigManager.OverlayTintEnabled ? Color.White : Color.Gray, ConfigManager.OverlayTintEnabled ? Color.White : Color.Pink, 0, 100);
        Instance.LogoSprite.FadeColourTo(ConfigManager.OverlayTintEnabled ? Color.White : Color.Gray, 100);
        Instance.LogoSprite.Texture = SkinManager.LoadTexture(ConfigManager.OverlayTintEnabled ? "Showing unread messages." : "Showing all");
    }

    /// <summary>
    /// Same sequence as ToggleOverlayTint, applied to SecondaryTintEnabled and BackSprite.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ToggleSecondaryTint(object sender, EventArgs e)
    {
        ConfigManager.SecondaryTintEnabled = !ConfigManager.SecondaryTintEnabled;
        Instance.BackSprite.LoopTransformation = new Transformation(ConfigManager.SecondaryTintEnabled ? Color.White : Color.Gray, ConfigManager.SecondaryTintEnabled ? Color.White : Color.Pink, 0, 100);
        Instance.BackSprite.FadeColourTo(ConfigManager.SecondaryTintEnabled ? Color.White : Color.Gray, 100);
        Instance.BackSprite.Texture = SkinManager.LoadTexture(ConfigManager.SecondaryTintEnabled ? "Hiding right usernames" : "Showing right usernames");
    }

    /// <summary>
    /// Outside a room a loaded chat is toggled first, then the mode switches.
    /// </summary>
    private static void OnToggleChatRequested(object sender, EventArgs e)
    {
        if (IsPlayStateReady() || InMultiplayerRoom)
        {
            if (!InMultiplayerRoom && IsLoaded)
                ToggleChat();
            SwitchMode();
        }
    }

    /// <summary>
    /// Returns true when the key is consumed. Inside a multiplayer room, every key is swallowed
    /// while caps lock is on or within MaxLines time units of CapsLockTime.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool HandleKeyPress(object sender, Keys key, bool keyDown)
    {
        if (InMultiplayerRoom)
        {
            if (InputState.ChatBox.CapsLock || InputState.ChatBox.CapsLockTime > 0 && GameHost.Time - InputState.ChatBox.CapsLockTime < MaxLines)
            {
                Console.WriteLine("Console: Capslock on/9hase");
                return true;
            }
        }
        if (keyDown)
        {
            if (key == KeyBindings.GetKey(osu.Input.Bindings.ToggleChat))
            {
                if (InMultiplayerRoom || IsPlayStateReady())
                    SwitchMode();
                return true;
            }
            if (key == KeyBindings.GetKey(osu.Input.Bindings.ToggleExtendedChat))
            {
                if (IsPlayStateReady())
                {
                    if (InMultiplayerRoom)
                    {
                        ToggleChat();
                    }
                    else
                    {
                        if (!IsLoaded)
                            ToggleChat();
                        if (IsPlayStateReady())
                            SwitchMode();
                    }
                }
                return true;
            }
            // Ctrl with the offset bindings changes ColumnLayout.ScrollSpeed by 1, but only during
            // match setup in OsuMania; the key is not marked consumed, so handling continues
            // below.
            if (InMultiplayerRoom && MultiplayerLobbyComponent.MatchState == MultiplayerState.Setup && GameplayComponent.PlayMode2 == PlayModes.OsuMania && KeyboardHandler.ControlPressed)
            {
                if (key == KeyBindings.GetKey(osu.Input.Bindings.IncreaseAudioOffset))
                {
                    ColumnLayout.ScrollSpeed++;
                    NotificationManager.ShowMessage("AO:" + ColumnLayout.ScrollSpeed.ToString(), 1000);
                }
                else if (key == KeyBindings.GetKey(osu.Input.Bindings.DecreaseAudioOffset))
                {
                    ColumnLayout.ScrollSpeed--;
                    NotificationManager.ShowMessage("AO:" + ColumnLayout.ScrollSpeed.ToString(), 1000);
                }
            }
        }
        if (InMultiplayerRoom)
        {
            // Alt+1 to Alt+9 map to directory indexes 0 to 8, and Alt+0 maps to 9. Out-of-range
            // indexes fall through without consuming the key.
            if (KeyboardHandler.AltPressed && !KeyboardHandler.ShiftPressed && !KeyboardHandler.ControlPressed && key >= Keys.D0 && key <= Keys.D9)
            {
                int n = key == Keys.D0 ? 9 : key - Keys.D1;
                if (n < ChannelDirectory.Items.Count)
                {
                    ChannelDirectory.Focus(ChannelDirectory.Items[n].Channel);
                    return true;
                }
            }
            if (keyDown)
            {
                // Ctrl+Tab moves between channels but does not return, so the Tab case below also
                // runs nickname completion.
                if (KeyboardHandler.ControlPressed && key == Keys.Tab)
                {
                    if (KeyboardHandler.ShiftPressed)
                        ChannelDirectory.SelectPrevious();
                    else
                        ChannelDirectory.SelectNext();
                }
                switch (key)
                {
                    case Keys.Tab:
                        AutoCompleteChannel();
                        return true;
                    case Keys.Enter:
                        if (InputState.ChatBox.Text.Length == 0)
                            return true;
                        HandleChatInput(InputState.ChatBox.Text, true);
                        InputState.SetChatText("");
                        return true;
                    // Escape goes to the menu from Idle and leaves the lobby in Setup. In other
                    // joined states except Play it does nothing. When not joined or in Play it
                    // switches mode instead.
                    case Keys.Escape:
                        if (InMultiplayerRoom)
                        {
                            if (MultiplayerLobbyComponent.MatchState != MultiplayerState.NotJoined && MultiplayerLobbyComponent.MatchState != MultiplayerState.Play)
                            {
                                switch (MultiplayerLobbyComponent.MatchState)
                                {
                                    case MultiplayerState.Idle:
                                        GameHost.ChangeMode(GameMode.Menu);
                                        break;
                                    case MultiplayerState.Setup:
                                        CurrentLobby.Leave();
                                        break;
                                }
                            }
                            else
                            {
                                SwitchMode();
                            }
                        }
                        return true;
                }
            }
            // These scroll and history keys are consumed on both press and release.
            switch (key)
            {
                case Keys.PageUp:
                    ScrollDown(false);
                    return true;
                case Keys.PageDown:
                    ScrollUp(false);
                    return true;
                case Keys.Down:
                    HistoryPrevious();
                    return true;
                case Keys.Up:
                    HistoryNext();
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Completes the word under the caret against connected usernames. A single match replaces the
    /// word; several matches insert their shared prefix and post the candidate names into the
    /// current channel.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AutoCompleteChannel()
    {
        PrefixFilter filter = new PrefixFilter();
        string text = InputState.ChatBox.Text;
        if (text.Length == 0)
            return;

        // The caret is first advanced to the end of its word. Example: "hi jo" with the caret at 4
        // moves it to 5, giving start 3, end 5 and prefix "jo".
        int cursor = InputState.ChatBox.SelectionStart;
        while (cursor < text.Length && text[cursor] != ' ')
            cursor++;

        int start = text.LastIndexOf(' ', cursor - 1);
        int end = text.IndexOf(' ', cursor - 1);
        end = end == -1 ? text.Length : end;
        start = start == -1 ? 0 : start + 1;
        if (end < start)
            end = start;

        // Spaces become underscores, matching how usernames are compared by the filter.
        filter.Prefix = text.Substring(start, end - start).Replace(' ', '_').Trim();
        if (filter.Prefix.Length == 0)
            return;

        List<UserPanel> matches = BanchoClient.Users.FindAll(filter.StartsWithPrefix);
        if (matches.Count == 1)
        {
            // With a single match "joe", the text becomes "hi joe" and the caret moves to 5 + (3 -
            // 2) = 6.
            string completion = matches[0].SafeUsername + (start == 0 ? "" : "");
            InputState.ChatBox.Text = InputState.ChatBox.Text.Remove(start, end - start).Insert(start, completion);
            InputState.ChatBox.SelectionStart = cursor + (completion.Length - filter.Prefix.Length);
            InputState.ChatBox.SelectionLength = 0;
            return;
        }
        if (matches.Count <= 1)
            return;

        // The common prefix is compared case-insensitively but copied with the first match's
        // casing. Example: "Alice" and "alina" give "Ali"; a name shorter than the current index
        // ends the scan.
        string common = string.Empty;
        string firstName = matches[0].SafeUsername;
        bool matching = true;
        for (int index = 0; matching && index < firstName.Length; index++)
        {
            char current = firstName[index];
            for (int i = 1; i < matches.Count; i++)
            {
                string otherName = matches[i].SafeUsername;
                if (otherName.Length - 1 < index || char.ToLower(otherName[index]) != char.ToLower(current))
                {
                    matching = false;
                    break;
                }
            }
            if (matching)
                common += current.ToString();
        }

        common = common.Replace(' ', '_');
        InputState.ChatBox.Text = InputState.ChatBox.Text.Remove(start, end - start).Insert(start, common);
        InputState.ChatBox.SelectionStart = cursor + (common.Length - filter.Prefix.Length);
        InputState.ChatBox.SelectionLength = 0;

        string names = string.Empty;
        foreach (UserPanel user in matches)
            names = names + user.SafeUsername + "";
        CurrentChannel.Messages.Add(new ColoredMessage("" + names, "", Color.YellowGreen));
    }

    /// <summary>
    /// While the editor is suspended, a loaded chat cannot be hidden; any other state flips
    /// IsLoaded and animates the sprite lists.
    /// </summary>
    internal static void ToggleChat()
    {
        if (IsLoaded && BeatmapEditorHost.IsSuspended)
            return;
        IsLoaded = !IsLoaded;
        AnimateSpriteLists();
        // This reduces to !InMultiplayerRoom || IsLoaded: the button is shown white unless in a
        // room with the chat hidden, where it loops gray to pink.
        bool applyHighlight = !InMultiplayerRoom || InMultiplayerRoom && IsLoaded;
        Instance.ButtonSprite.LoopTransformation = new Transformation(applyHighlight ? Color.White : Color.Gray, applyHighlight ? Color.White : Color.Pink, 0, 100);
        Instance.ButtonSprite.FadeColourTo(applyHighlight ? Color.White : Color.Gray, 100);
    }
}
