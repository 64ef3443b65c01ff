/*
 * Turns one incoming chat message into wrapped, coloured lines in the right chat channel, and
 * holds small helper objects whose single field is read by a predicate or event handler.
 * HandleMessage filters the text, picks or creates the target channel and rewrites action
 * messages. It then measures the text against the window width and appends one ColoredMessage per
 * line, with notifications and highlight routing along the way. Each helper's field must be
 * assigned before its method is handed out, because the method reads only that field. Shared state
 * lives in static ChatComponent members such as Channels, ChannelDirectory, ChatLines and
 * ScrollOffset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using osu_common.Bancho.Objects;

internal partial class ChatComponent : GameComponent
    {
        #region Helper classes

        private sealed partial class ChannelComparer
    {
        /// <summary>
        /// Puts non-IsOsu panels first, ordered by username. IsOsu panels follow by ascending
        /// GlobalRank, with rank 0 placed after every ranked panel, and equal ranks or two zero
        /// ranks fall back to username. Example: ranks 5, 0 and 2 sort as 2, 5, 0.
        /// </summary>
        internal int Compare(UserPanel a, UserPanel b)
      {
        if (!a.IsOsu && !b.IsOsu)
          return a.Username.CompareTo(b.Username);
        if (!a.IsOsu)
          return -1;
        if (!b.IsOsu)
          return 1;
        // e is computed before the zero-rank checks but is only returned once both ranks are known
        // to be non-zero.
        int e = a.GlobalRank.CompareTo(b.GlobalRank);
        if (a.GlobalRank == (byte) 0 && b.GlobalRank == (byte) 0)
          return a.Username.CompareTo(b.Username);
        if (a.GlobalRank == (byte) 0)
          return 1;
        if (b.GlobalRank == (byte) 0)
          return -1;
        if (e == 0)
          return a.Username.CompareTo(b.Username);
        return e;
      }

    internal void ResetAppState()
    {
      ChatComponent.AppState = 0;
    }

    /// <summary>
    /// This predicate and IsColour split transformations on Type, suited to List.FindAll or
    /// RemoveAll.
    /// </summary>
    internal bool IsNotColour(Transformation a)
    {
      return !(a.Type == TransformationType.Colour);
    }

    internal bool IsColour(Transformation a)
    {
      return a.Type == TransformationType.Colour;
    }

    internal bool IsNotSystemUser(UserPanel a)
    {
      return !a.IsOsu;
    }
  }

    private sealed class PrefixFilter
    {
        /// <summary>
        /// Must be set before StartsWithPrefix runs, since a null argument makes String.StartsWith
        /// throw.
        /// </summary>
        public string Prefix;

        public PrefixFilter()
        {
        }

        internal bool StartsWithPrefix(UserPanel a)
        {
            // The comparison is invariant-culture and ignores case, so a prefix of "ab" matches
            // "AbCd".
            return a.SafeUsername.StartsWith(this.Prefix, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    private sealed class MessageHandler
    {
        /// <summary>
        /// Both fields must be set before HandleMessage. IsSystemSender replaces the sending client
        /// with StatusText as the sender name.
        /// </summary>
        public bMessage Message;
        public bool IsSystemSender;

        public MessageHandler()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void HandleMessage()
        {
            string target = this.Message.target;
            string sender = this.IsSystemSender ? ChatComponent.StatusText : this.Message.sendingClient.ToString();
            string text = this.Message.message;
            // Empty messages are dropped before any filtering or channel work.
            if (text.Length == 0)
                return;
            if (ConfigManager.ChatFilter)
                text = WordFilter.FilterText(text);

            if (ConfigManager.ChatRemoveForeign)
            {
                // Replace swaps every occurrence of the found character at once, so later copies
                // are already spaces and replaced counts distinct characters above '~'. Example:
                // "héé" becomes "h  " with replaced = 1.
                int replaced = 0;
                for (int i = 0; i < text.Length; ++i)
                {
                    if (text[i] > '~')
                    {
                        text = text.Replace(text[i], ' ');
                        ++replaced;
                    }
                }

                // The message is discarded when the count exceeds half its length under integer
                // division. Example: 3 replaced in a 5-character text passes 3 > 2.
                if (replaced > text.Length / 2)
                    return;
            }

            int lineCount = 0;
            bool isAction = false;
            bool inlineSender = false;
            if (target == Module1.sa<string>(-404226819) && !ConfigManager.ShowSpectatorChat && SpectatorManager.SpectatedUser == null)
                return;
            UserPanel user = (UserPanel) null;
            if (!this.IsSystemSender)
            {
                user = BanchoClient.GetUser(sender);
                if (user != null)
                {
                    // Names are compared in underscore form, as in the other set lookups in this
                    // method, and only public messages are dropped here.
                    if (!this.Message.isprivate && ChatComponent.highlightedChannels.Contains(sender.Replace(' ', '_')))
                        return;
                }
            }

            bool channelExists = false;
            // A private message from a real user is looked up under the sender's name, and every
            // other message under its target.
            ChatChannel channel = ChatComponent.Channels.Find(new Predicate<ChatChannel>(((ChatChannel a) => a.Name == (this.Message.isprivate && !this.IsSystemSender ? sender : target))));
            if (channel != null)
            {
                channelExists = true;
            }
            else
            {
                // Falls back to the current channel. Only a system message aimed at that channel's
                // name counts as an existing channel.
                channel = ChatComponent.CurrentChannel;
                if (this.IsSystemSender && this.Message.target == channel.Name)
                    channelExists = true;
            }

            string prefix = sender;
            if (this.Message.isprivate)
            {
                if (!this.IsSystemSender && ChatComponent.ignoredUsers.Contains(sender.Replace(' ', '_')))
                    return;
                if (!this.IsSystemSender)
                {
                    if (!channelExists)
                    {
                        // A private message with no channel opens one that stays open and is
                        // listed in the directory.
                        channel = ChatComponent.GetOrCreateChannel(sender, true, false);
                        channel.KeepOpen = true;
                        channelExists = true;
                        ChatComponent.ChannelDirectory.Add(channel);
                    }

                    if (sender == Module1.sa<string>(-114853850))
                        ChatComponent.AddChannel(channel);
                }
            }

            // The resolved channel is added to ChannelDirectory again, even when it was added just
            // above.
            if (channel != null)
                ChatComponent.ChannelDirectory.Add(channel);

            // Handles a marked action message: the first 8 characters are cut, \x0001 is trimmed,
            // and the sender is moved into the text itself. The prefix is then emptied, so after
            // the timestamp is added it holds only the time.
            if (text.StartsWith(Module1.sa<string>(1644297571)) && text.Length >= 8)
            {
                text = text.Substring(8).Trim('\x0001');
                text = Module1.ry<string>(583057351) + prefix + Module1.sa<string>(-392892054) + text;
                prefix = string.Empty;
                inlineSender = true;
                isAction = true;
            }
            else
            {
                // A non-action message that still contains \x0001, or that starts with '/', is
                // dropped.
                if (text.IndexOf('\x0001') >= 0 || text.IndexOf('/') == 0)
                    return;

                prefix = prefix + Module1.rz<string>(1046580291);
            }

            List<ColoredMessage> messages = channel.Messages;
            DateTime now = DateTime.Now;
            prefix = now.ToString(Module1.rx<string>(-193458726)) + prefix;
            Vector2 prefixSize;
            // The prefix is measured once, and its width is reserved on every wrapped line.
            TextRenderer.MeasureText(prefix, 13f * GameHost.WindowRatio, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.Color.White, false, false, false, HorizontalAnchor.Left, false, out prefixSize, Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.White, 0, true, Module1.ry<string>(-1546992691));
            bool firstLine = true;
            while (true)
            {
                int length = text.Length;
                Vector2 size;
                // Shrinks length until the slice plus the prefix fits in WindowWidth. It drops a
                // trailing space, cuts back to just after the last space, or removes 4 characters
                // when there is no space. Example: "hello world" (11) that is too wide becomes
                // length 6, "hello ", on the next pass.
                do
                {
                    string part = text.Length > length ? text.Remove(length) : text;
                    TextRenderer.MeasureText(part, 13f * GameHost.WindowRatio, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.Color.White, false, false, false, HorizontalAnchor.Left, false, out size, Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.White, 0, true, Module1.ry<string>(-1546992691));
                    if (size.X + prefixSize.X > GameHost.WindowWidth)
                    {
                        int lastSpace = part.LastIndexOf(' ');
                        if (lastSpace == part.Length - 1)
                            --length;
                        if (lastSpace >= 0)
                            length -= part.Length - part.LastIndexOf(' ') - 1;
                        else
                            length -= 4;
                    }
                }
                while (length > 0 && size.X + prefixSize.X > GameHost.WindowWidth);

                // This block sits inside the wrap loop, so it is limited to the first line, when
                // text still holds the whole message.
                if (firstLine && this.Message.isprivate && !this.IsSystemSender)
                {
                    if (!ChatComponent.InMultiplayerRoom)
                        NotificationManager.ShowNotification(Module1.rx<string>(613491009) + sender + Module1.sa<string>(-1671961013), Microsoft.Xna.Framework.Graphics.Color.DarkOrchid, 6000);
                    if (!Microsoft.Xna.Framework.Game.IsActive || GameHost.IsMinimized)
                        GameHost.FlashWindow();
                    if (ConfigManager.LogPrivateMessages && sender != Module1.rx<string>(-1976606151))
                        ChatComponent.AppendChatLog(sender, text, false);
                    ChatComponent.HoverText = this.Message.sendingClient.ToString();
                }

                Microsoft.Xna.Framework.Graphics.Color colour;
                // Continuation lines of normal messages use TransparentWhite, while action
                // messages work out a colour on every line.
                if (!firstLine && !isAction)
                    colour = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;
                else if (sender == ChatComponent.StatusText)
                {
                    colour = Microsoft.Xna.Framework.Graphics.Color.White;
                }
                else
                {
                    // On the first action line, matching starts at the first space, so the text
                    // before it is not searched. Users in hiddenChannels never trigger a
                    // highlight.
                    if (!this.Message.isprivate && !this.IsSystemSender && (user == null || !ChatComponent.hiddenChannels.Contains(user.Username.Replace(' ', '_'))) && ChatComponent.MatchesSearchText(isAction & firstLine ? text.Substring(text.IndexOf(' ')) : text))
                    {
                        colour = Microsoft.Xna.Framework.Graphics.Color.YellowGreen;
                        if (ConfigManager.NotifyOnHighlight)
                        {
                            if (!ChatComponent.InMultiplayerRoom)
                                NotificationManager.ShowNotification(Module1.rw<string>(73885067) + this.Message.sendingClient + Module1.ry<string>(-1064893408), Microsoft.Xna.Framework.Graphics.Color.DarkOrchid, 6000);
                            if (!Microsoft.Xna.Framework.Game.IsActive || GameHost.IsMinimized)
                                GameHost.FlashWindow();
                        }

                        // A highlighted line is also copied into a kept-open highlights channel,
                        // with the target name joined to the text.
                        ChatChannel highlights = ChatComponent.GetOrCreateChannel(Module1.rz<string>(-87713726), true, false);
                        highlights.KeepOpen = true;
                        ChatComponent.ChannelDirectory.Add(highlights);
                        highlights.Messages.Add(new ColoredMessage(user, prefix, Module1.rz<string>(-162737162) + target + Module1.ry<string>(325563895) + text, Microsoft.Xna.Framework.Graphics.Color.YellowGreen));

                    }
                    else if (sender == Module1.rw<string>(725573409))
                    {
                        colour = new Microsoft.Xna.Framework.Graphics.Color((byte) 250, (byte) 129, (byte) 198);
                    }
                    else if (isAction)
                        colour = Microsoft.Xna.Framework.Graphics.Color.White;
                    else if (this.Message.isprivate)
                        colour = new Microsoft.Xna.Framework.Graphics.Color((byte) 89, (byte) 116, byte.MaxValue);
                    else if (user == null)
                        colour = new Microsoft.Xna.Framework.Graphics.Color(byte.MaxValue, (byte) 240, (byte) 154);
                    else if (((int) user.AccessLevel & 16) > 0)
                        colour = new Microsoft.Xna.Framework.Graphics.Color((byte) 116, (byte) 208, byte.MaxValue);
                    else if (((int) user.AccessLevel & 2) > 0)
                        colour = Microsoft.Xna.Framework.Graphics.Color.OrangeRed;
                    else if (((int) user.AccessLevel & 8) > 0)
                        colour = new Microsoft.Xna.Framework.Graphics.Color((byte) 183, (byte) 232, byte.MaxValue);
                    else if (((int) user.AccessLevel & 4) > 0)
                        colour = new Microsoft.Xna.Framework.Graphics.Color(byte.MaxValue, (byte) 223, (byte) 46);
                    else
                        colour = new Microsoft.Xna.Framework.Graphics.Color(byte.MaxValue, (byte) 240, (byte) 154);
                }

                // When the fitted length is shorter than the text, that slice is emitted and the
                // rest loops again. If length fell to 0, the else branch emits all remaining text
                // as one unsplit line.
                if (length > 0 && text.Length > length)
                {
                    if (inlineSender)
                        messages.Add(new ColoredMessage(user, (firstLine ? prefix + Module1.rx<string>(1369364445) : "") + text.Remove(length), "", colour));
                    else
                        messages.Add(new ColoredMessage(user, prefix, text.Remove(length), colour));
                    ++lineCount;
                    text = text.Remove(0, length);
                }
                else
                {
                    if (inlineSender)
                        messages.Add(new ColoredMessage(user, (firstLine ? prefix + Module1.rw<string>(-1120193299) : "") + text, "", colour));
                    else
                        messages.Add(new ColoredMessage(user, prefix, text, colour));
                    ++lineCount;
                    break;
                }

                firstLine = false;
            }

            // When the view is scrolled up and has room, the offset moves by the number of added
            // lines, so the same lines stay in view.
            if (ChatComponent.ScrollOffset + lineCount < ChatComponent.ChatLines.Count && ChatComponent.ScrollOffset > 0)
                ChatComponent.ScrollOffset += lineCount;
            // The notice goes into ChatLines only while isInitialized is set, and clearing the
            // flag prevents a repeat.
            if (!this.Message.isprivate || this.IsSystemSender || (!ChatComponent.isInitialized || channelExists))
                return;
            ChatComponent.ChatLines.Add(new ColoredMessage(Module1.rw<string>(51872528), "", new Microsoft.Xna.Framework.Graphics.Color((byte) 86, (byte) 131, (byte) 243)));
            ChatComponent.isInitialized = false;
        }
    }

    private sealed class ChannelNameFilter
    {
        public string Name;

        public ChannelNameFilter()
        {
        }

        /// <summary>
        /// Matches only non-IsOsu panels whose username equals Name exactly.
        /// </summary>
        internal bool MatchesChannel(UserPanel a)
        {
            return !a.IsOsu && this.Name == a.Username;
        }
    }

    private sealed class UserBatch
    {
        public List<UserPanel> Users;

        public UserBatch()
        {
        }

        /// <summary>
        /// Users must be assigned before this runs. It is passed unchanged with false as the second
        /// argument.
        /// </summary>
        internal void UpdateUserList()
        {
            ChatComponent.SendBeatmapListRequest(this.Users, false);
        }
    }

    private sealed class ClickHandler
    {
        public string LinkTarget;

        public ClickHandler()
        {
        }

        /// <summary>
        /// Forwards LinkTarget to BeatmapEditorHost.ApplyTimeInput whatever the sender or event
        /// arguments.
        /// </summary>
        internal void OnLinkClicked(object a, EventArgs b)
        {
            BeatmapEditorHost.ApplyTimeInput(this.LinkTarget);
        }
    }

    private sealed class ChannelHandler
    {
        public string ChannelName;
        public ChatChannel Channel;

        public ChannelHandler()
        {
        }

        /// <summary>
        /// ChannelName feeds this predicate and Channel feeds OnChannelClosed; each method reads
        /// only its own field.
        /// </summary>
        internal bool MatchesName(ChatChannel a)
        {
            return a.Name == this.ChannelName;
        }

        internal void OnChannelClosed(object a, EventArgs b)
        {
            ChatComponent.AddChannel(this.Channel);
        }
    }

    private sealed class ToggleHandler
    {
        public TextSprite Toggle;

        public ToggleHandler()
        {
        }

        /// <summary>
        /// Mode is set to 1 on show and 0 on hide, and RefreshTexture follows each change so the
        /// sprite redraws with the new mode.
        /// </summary>
        internal void OnShow(object a, EventArgs b)
        {
            this.Toggle.Mode = 1;
            this.Toggle.RefreshTexture();
        }

        internal void OnHide(object a, EventArgs b)
        {
            this.Toggle.Mode = 0;
            this.Toggle.RefreshTexture();
        }
    }

    private sealed class CommandMessage
    {
        public string Target;

        public CommandMessage()
        {
        }

        /// <summary>
        /// Each of the four handlers opens Target through GameHost.OpenUrl, whichever event fired.
        /// </summary>
        internal void OnOpen(object a, EventArgs b)
        {
            GameHost.OpenUrl(this.Target);
        }

        internal void OnShowRequested(object a, EventArgs b)
        {
            GameHost.OpenUrl(this.Target);
        }

        internal void OnConfirm(object a, EventArgs b)
        {
            GameHost.OpenUrl(this.Target);
        }

        internal void OnCancel(object a, EventArgs b)
        {
            GameHost.OpenUrl(this.Target);
        }
    }

    private sealed class DeferredCall
    {
        public int UserId;

        public DeferredCall()
        {
        }

        /// <summary>
        /// Looks the user up by id and does nothing if none is found. A dirty user stamps the alert
        /// start time and moves the username from PendingMessages to PendingAlerts without
        /// duplicating it. Shown sprites fade out over 500 ms, while hidden ones are made invisible
        /// at once.
        /// </summary>
        internal void RemoveUser()
        {
            UserPanel user = BanchoClient.GetUserById(this.UserId);
            if (user != null)
            {
                if (user.IsDirty)
                {
                    ChatComponent.PendingAlertStart = GameHost.Time;
                    if (ChatComponent.PendingMessages.Contains(user.Username))
                        ChatComponent.PendingMessages.Remove(user.Username);
                    if (!ChatComponent.PendingAlerts.Contains(user.Username))
                        ChatComponent.PendingAlerts.Add(user.Username);
                }
                if (user.Sprites != null)
                {
                    foreach (AnimatedSprite2 sprite in user.Sprites)
                    {
                        if (user.IsShown)
                            sprite.FadeOut(500);
                        else
                            sprite.Opacity = 0.0f;
                        sprite.isFlipped = false;
                    }
                }
                BanchoClient.RemoveUser(user);
                // Monitor.Enter with try/finally acts like a lock statement. The spectated-user
                // check and StopSpectating happen together with respect to other code that locks
                // SyncRoot.
                object syncRoot = SpectatorManager.SyncRoot;
                Monitor.Enter(syncRoot);
                try
                {
                    if ((object) SpectatorManager.SpectatedUser == (object) user)
                        SpectatorManager.StopSpectating(true);
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }
    }

    private sealed class SessionMatcher
    {
        public string SessionId;

        public SessionMatcher()
        {
        }

        /// <summary>
        /// Compares the button's label text with SessionId by string equality.
        /// </summary>
        internal bool MatchesSession(ItemButton a)
        {
            return a.label.Text == this.SessionId;
        }
    }

    private sealed class IndexedHandler
    {
        public int Index;

        public IndexedHandler()
        {
        }

        /// <summary>
        /// The sender is cast to AnimatedSprite2, so this handler fits only such sprites. Index
        /// must be a valid LabelColors index, and the fade takes 700 ms.
        /// </summary>
        internal void OnFadeStart(object a, EventArgs b)
        {
            ((AnimatedSprite2) a).FadeColourTo(ChatComponent.LabelColors[this.Index], 700);
        }
    }

    private sealed class ChannelMatcher
    {
        public ChatChannel Channel;

        public ChannelMatcher()
        {
        }

        /// <summary>
        /// Compares by name rather than by reference, so a different ChatChannel instance with the
        /// same name matches.
        /// </summary>
        internal bool MatchesSelectedName(ChatChannel a)
        {
            return a.Name == this.Channel.Name;
        }
    }

    private sealed class NameFilter
    {
        public string Name;

        public NameFilter()
        {
        }

        /// <summary>
        /// Exact, case-sensitive name match, used as a predicate over channels.
        /// </summary>
        internal bool IsNamed(ChatChannel a)
        {
            return a.Name == this.Name;
        }
    }

        #endregion
    }
