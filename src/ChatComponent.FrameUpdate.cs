/*
 * Runs the chat component's per-frame work and its switch into and out of the room view. Update
 * first drains the callbacks that EnqueueChatMessage queues under a lock. It then updates the
 * active panel, keeps the chat history at 500 lines at most and echoes the newest line in a fading
 * sprite. While loaded and in the room view, it periodically re-sorts and lays out user panels in
 * 205-pixel slots, then schedules a stats request for panels flagged finished. SwitchModeCore
 * flips InMultiplayerRoom, slides sprites in or out and ends with AnimateSpriteLists, while Update
 * also tracks the chat box text to place the cursor and selection sprites.
 */
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal partial class ChatComponent : GameComponent
{
    /// <summary>
    /// Shows the main panel and marks the component active only when it is both loaded and in the
    /// room view, and hides it otherwise. Sprites under the same fixed owner key in both the main
    /// registry and the overlay manager then fade in or out over 300 ms on that same condition.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AnimateSpriteLists()
    {
        if (IsLoaded && InMultiplayerRoom)
        {
            Instance.MainPanel.Show();
            IsActive = true;
        }
        else
            Instance.MainPanel.Hide();

        foreach (AnimatedSprite2 cc in GameHost.MainRegistry.FindSpritesByOwner(Module1.sa<string>(-1044792734)))
            if (IsLoaded && InMultiplayerRoom)
                cc.FadeIn(300);
            else
                cc.FadeOut(300);

        foreach (AnimatedSprite2 cc in GameHost.OverlaySpriteManager.FindSpritesByOwner(Module1.sa<string>(-1044792734)))
            if (IsLoaded && InMultiplayerRoom)
                cc.FadeIn(300);
            else
                cc.FadeOut(300);
    }

    /// <summary>
    /// Passes false for userRequested, so while a lobby screen is running and the room view is
    /// open, this toggles the chat instead of leaving the view.
    /// </summary>
    internal static void SwitchMode()
    {
        SwitchModeCore(false);
    }

    /// <summary>
    /// Returns early while loaded with the editor host suspended, and when trying to enter the room
    /// view without a connection. Leaving the view is allowed offline.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SwitchModeCore(bool userRequested)
    {
        if (IsLoaded && BeatmapEditorHost.IsSuspended)
            return;

        if (!InMultiplayerRoom && !BanchoClient.IsConnected)
            return;

        // An automatic switch made from inside a lobby screen never leaves the room view. It only
        // toggles the chat, and only if loaded.
        if (!userRequested && InMultiplayerRoom)
        {
            if (GameHost.RunningComponent is MultiplayerLobbyComponent || GameHost.RunningComponent is CurrentLobby)
            {
                if (IsLoaded)
                    ToggleChat();

                return;
            }
        }

        InMultiplayerRoom = !InMultiplayerRoom;

        Instance.HeaderLabel.Texture = SkinManager.LoadTexture(InMultiplayerRoom ? Module1.ry<string>(-1419254153) : Module1.rz<string>(1205818470));

        // This reduces to !InMultiplayerRoom || IsLoaded. The gray and pink colours appear only
        // when the room view has just been entered while not loaded.
        bool highlight = !InMultiplayerRoom || InMultiplayerRoom && IsLoaded;

        // Sets a 100 ms looping colour change on the button: white to white when highlighted, gray
        // to pink otherwise.
        Instance.ButtonSprite.LoopTransformation = new Transformation(highlight ? Color.White : Color.Gray, highlight ? Color.White : Color.Pink, 0, 100);
        Instance.ButtonSprite.FadeColourTo(highlight ? Color.White : Color.Gray, 100);

        if (InMultiplayerRoom)
        {
            // Messages are rebuilt before the sprites slide in, so they appear with current
            // content.
            RebuildMessages();

            lock (SpriteManager3.SyncLock)
            {
                foreach (AnimatedSprite2 c in Instance.SlidingSprites)
                {
                    c.FadeIn(300);
                    // Entering moves each sprite back to its InitialPosition, while leaving moves
                    // it 80 px below that point. Because both targets come from InitialPosition,
                    // repeated toggles do not build up an offset.
                    c.MoveToWithEasing(c.InitialPosition, 400, FadeDirection.In);
                }
            }

            Instance.ShadowSprite.FadeOut(20);
            UpdateScrollbar();
        }
        else
        {
            lock (GameHost.MainRegistry.Sprites)
            {
                foreach (AnimatedSprite2 c in Instance.SlidingSprites)
                {
                    c.FadeOut(300);
                    c.MoveToWithEasing(c.InitialPosition + new Vector2(0, 80), 400, FadeDirection.Out);
                }
            }

            // The glow slides down 80 px and the chat sprite moves 10 px left only while
            // IsFinished is set. The flag is then cleared, so this happens once per time it is
            // set.
            if (IsFinished)
            {
                Glow.FadeOut(300);
                Glow.MoveByWithEasing(new Vector2(0, 80), 400, FadeDirection.Out);
                GameHost.ChatSprite.MoveBy(new Vector2(-10, 0), 400);
                IsFinished = false;
            }
        }

        AnimateSpriteLists();

        // The compact chat flag in InputState follows the new mode.
        InputState.IsChatCompact = InMultiplayerRoom;
    }

    /// <summary>
    /// Returns true only while playing. When not playing and the mode is not Play, it resets the
    /// mode before returning false; in Play mode without playing, it returns false with no reset.
    /// </summary>
    private static bool IsPlayStateReady()
    {
        if (!GameHost.IsPlaying && GameHost.CurrentMode != GameMode.Play)
        {
            GameHost.ResetMode();
            return false;
        }

        if (!GameHost.IsPlaying)
            return false;

        return true;
    }

    /// <summary>
    /// Adds a message to the current chat.
    /// </summary>
    /// <param name="m">The message.</param>
    /// <param name="open">Whether the message comes from the system.</param>
    internal static void EnqueueChatMessage(bMessage m, bool open)
    {
        // Wraps the message and its sender flag in a handler. Only the handler's HandleMessage
        // delegate is queued, and Update runs it later under the same lock.
        MessageHandler c = new MessageHandler();
        c.Message = m;
        c.IsSystemSender = open;
        lock (queuedCallbacks)
        {
            queuedCallbacks.Add(new VoidDelegate(c.HandleMessage));
        }
    }

    /// <summary>
    /// Returns true when the username, a space-substituted form of it, or any channel name occurs
    /// in a as a whole word. The substituted form is tried only when a space appears after the
    /// first character, since IndexOf must be greater than 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool MatchesSearchText(string a)
    {
        if (ContainsWholeWord(ConfigManager.Username, a)) return true;

        if (ConfigManager.Username.IndexOf(' ') > 0)
            if (ContainsWholeWord(ConfigManager.Username.Replace(Module1.rw<string>(-1120193299), Module1.rz<string>(1710858098)), a)) return true;

        for (int i = 0; i < channelNames.Count; i++)
            if (ContainsWholeWord(channelNames[i], a)) return true;

        return false;
    }

    #region char validation
    /// <summary>
    /// Searches case-insensitively and accepts a match only when neither neighbouring character is
    /// a letter; digits and punctuation count as boundaries. For example, "ann" in "joanna, ann!"
    /// first matches at 2 after the letter 'o' and is rejected. The search resumes at 5, matches at
    /// 8 between a space and '!', and returns true.
    /// </summary>
    static bool ContainsWholeWord(string toTest, string against)
    {
        int testOffset = 0;

        for (;;)
        {
            int pos = against.IndexOf(toTest, testOffset, against.Length - testOffset, StringComparison.InvariantCultureIgnoreCase);

            if (pos < 0)
                return false;

            bool charsOk = true;
            if (pos > 0)
                charsOk &= !Char.IsLetter(against[pos - 1]);

            if (pos + toTest.Length < against.Length)
                charsOk &= !Char.IsLetter(against[pos + toTest.Length]);

            if (charsOk)
                return true;

            testOffset = pos + toTest.Length;

            // The search stops once the offset reaches the last character, so a one-character tail
            // is never searched.
            if (testOffset >= against.Length - 1)
                return false;
        }
    }
    #endregion

    /// <summary>
    /// Sets a username.
    /// </summary>
    /// <param name="oldUser">The username to be replaced.</param>
    /// <param name="newUser">The new username.</param>
    internal static void RenameBeatmap(string oldUser, string newUser)
    {
        // The name is copied to a local that the anonymous predicate captures.
        string old = oldUser;
        // Renames only the first panel with IsOsu false whose name equals oldUser. If none
        // matches, the method does nothing, and IsActive is left unchanged.
        UserPanel sr = BanchoClient.Users.Find(delegate(UserPanel panel) { return !panel.IsOsu && panel.Username == old; });
        if (sr == null)
            return;

        sr.Username = newUser;
        IsActive = true;
    }

    internal static void SelectByTitle(string tab, string title)
    {
        ChannelNameFilter filter = new ChannelNameFilter();
        filter.Name = title;
        // Opens a private channel with the first user that the title filter matches. If no user
        // matches, nothing happens.
        UserPanel cc = BanchoClient.Users.Find(filter.MatchesChannel);
        if (cc == null)
            return;

        OpenPrivateChannel(cc);
    }

    /// <summary>
    /// Scrolls the list up.
    /// </summary>
    internal static void ScrollUp(bool fast)
    {
        // A fast scroll moves 3 lines and a normal one 7. Clearing LastMessage drops the
        // last-message reference on every scroll.
        int amount = fast ? 3 : 7;
        LastMessage = null;

        // Scrolling up subtracts the amount plus one and clamps at 0. For example, offset 10 with
        // a normal scroll gives 10-7-1=2. Origin.Y uses 12 px per line and stops 11 lines before
        // the end; with 30 lines and offset 25, it is min(300, 228)=228.
        ScrollOffset = Math.Min(ChatLines.Count + amount, Math.Max(0, ScrollOffset - amount - 1));
        Origin.Y = Math.Min(ScrollOffset * 12, (ChatLines.Count - 11) * 12);
    }

    /// <summary>
    /// Scrolls the list down.
    /// </summary>
    internal static void ScrollDown(bool fast)
    {
        int amount = fast ? 3 : 7;
        LastMessage = null;

        // Unlike ScrollUp, no extra line is subtracted, and the offset may run up to Count+amount
        // even though Origin.Y stays capped.
        ScrollOffset = Math.Min(ChatLines.Count + amount, Math.Max(0, ScrollOffset + amount));
        Origin.Y = Math.Min(ScrollOffset * 12, (ChatLines.Count - 11) * 12);
    }

    /// <summary>
    /// Called every frame.
    /// </summary>     
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        // Queued callbacks run only when in the room view or when gameplay is not on its first
        // frame. Otherwise they wait, uncleared, for a later frame.
        if (InMultiplayerRoom || !GameplayComponent.IsFirstFrame)
        {
            lock (queuedCallbacks)
            {
                foreach (VoidDelegate prehandler in queuedCallbacks)
                    prehandler();

                queuedCallbacks.Clear();
            }
        }

        // The world-map sort mode updates ModeMenuField instead of MainPanel.
        if (ConfigManager.UserSortMode != UserInfoField.WorldMap)
            MainPanel.Update();
        else
            ModeMenuField.Update();

        FlushPendingNotices();

        // IsEnabled works as a one-shot request: it toggles the chat if loaded and is then
        // cleared.
        if (IsEnabled)
        {
            if (IsLoaded)
                ToggleChat();

            IsEnabled = false;
        }

        // IsHovered only ever switches into the room view, never out of it, and is then cleared.
        if (IsHovered)
        {
            if (!InMultiplayerRoom)
                SwitchMode();

            IsHovered = false;
        }

        // Drops the oldest lines until at most 500 remain.
        while (ChatLines != null && ChatLines.Count > 500)
            ChatLines.RemoveAt(0);

        if (ConfigManager.ShowNowPlaying && ChatLines != null)
        {
            int lastHistory = ChatLines.Count;
            // SelectedBeatmap remembers the last chat line, so the sprite is updated once per new
            // line rather than every frame. Colour and the 8-second fade apply only outside the
            // room view.
            if (lastHistory > 0 && SelectedBeatmap != ChatLines[lastHistory - 1])
            {
                SelectedBeatmap = ChatLines[lastHistory - 1];

                ShadowSprite.Position = GameHost.CurrentMode == GameMode.Edit ? TitleOffset : FooterOffset;

                if (SelectedBeatmap != null && SelectedBeatmap.Body.Length > 0)
                {
                    ShadowSprite.Text = SelectedBeatmap.Author + Module1.sa<string>(-392892054) + SelectedBeatmap.Body;
                    if (!InMultiplayerRoom)
                    {
                        ShadowSprite.Colour = SelectedBeatmap.Tint;
                        ShadowSprite.FadeOutFromOne(8000);
                    }
                }
            }
        }

        if (IsLoaded && InMultiplayerRoom)
        {
            // Asks for friends-only updates when PrimaryToggle is set and for all updates
            // otherwise. delay is stamped every frame here so the else branch can stop updates 40
            // s after leaving.
            SetReceiveUpdates(ConfigManager.PrimaryToggle ? bReceiveUpdates.Friends : bReceiveUpdates.All);
            delay = GameHost.Time;

            // When the panel has a timestamp less than 10 s old, sorting and sprite building are
            // skipped for this pass.
            bool longerUpdateAllowed = MainPanel.LastTimeStamp > 0 && !(GameHost.Time - MainPanel.LastTimeStamp > 10000);
            // columns is a pixel width: the window width rounded down to a multiple of 205, minus
            // one more slot on an exact multiple. For example, 1000 gives 820, and 1025 also gives
            // 820.
            int columns = GameHost.WindowWidth - (GameHost.WindowWidth % 205 == 0 ? 205 : GameHost.WindowWidth % 205);

            bool blockedUpdate = !Game.IsActive || GameHost.IdleTime > 60000;

            // The refresh interval is 15 s, or 60 s when the game is inactive or idle for over a
            // minute. It drops to 1 s on NeedsRefresh, on the first pass (column 0), when the user
            // count moved by more than 100, or while loading. Otherwise PrimaryToggle gives 5 s,
            // or 15 s when blocked.
            int updateCap = blockedUpdate ? 60000 : 15000;
            int userCount = BanchoClient.Users.Count;

            if (NeedsRefresh)
            {
                updateCap = 1000;
                longerUpdateAllowed = false;
            }
            else if (column == 0 || Math.Abs(column - BanchoClient.Users.Count) > 100 || isLoading)
                updateCap = 1000;
            else if (ConfigManager.PrimaryToggle)
                updateCap = blockedUpdate ? 15000 : 5000;

            // AppState holds the time of the last layout pass; 0 forces an immediate pass.
            if (GameHost.Time - AppState > updateCap || AppState == 0)
            {
                AppState = GameHost.Time;
                isLoading = false;

                if (!longerUpdateAllowed && !SkipLayout)
                    BanchoClient.Users.Sort(SortComparer);

                IsActive = false;

                if (NeedsRefresh)
                {
                    // The comparer's state is reset one second later, and the flag is cleared so
                    // this is scheduled once.
                    GameHost.Scheduler.Add(new VoidDelegate(ChannelComparer.Instance.ResetAppState), 1000);
                    NeedsRefresh = false;
                }

                int count = 0;
                int userRow = 0;
                int otherUsers = 0;
                column = 0;
                string filter = Clock.Text.ToLower();
                List<UserPanel> processBatch = new List<UserPanel>();

                // activeOnly shows only dirty panels when PrimaryToggle is on and the filter is
                // empty. Either that or a non-empty filter bypasses the per-mode check and clips
                // the glyphs.
                bool activeOnly = ConfigManager.PrimaryToggle && filter.Length == 0;
                bool showAll = activeOnly || filter.Length > 0;

                Highlighted.isClipped = showAll;
                AlternateGlyph.isClipped = showAll;
                Glyph.isClipped = showAll;
                FallbackGlyph.isClipped = showAll;

                for (int i = 0; i < userCount; i++)
                {
                    UserPanel u = BanchoClient.Users[i];
                    // column ends up as this pass's total user count, which the next pass compares
                    // against.
                    column++;

                    if (!u.IsOsu)
                    {
                        otherUsers++;
                        continue;
                    }

                    bool visible = (!activeOnly || u.IsDirty)
                                   && (filter.Length == 0 || u.Username.ToLower().Contains(filter))
                                   && (showAll || ModeEnabled[(int)u.PlayMode]);

                    if (visible)
                    {
                        // count advances 205 per visible panel, so count % columns is its x and
                        // count / columns * 52 its row y. With columns 820, the fifth panel (count
                        // 820) lands at x 0, y 52.
                        if (!longerUpdateAllowed && !SkipLayout && u.BuildSprites(new Vector2(count % columns, count / columns * 52), true, userRow))
                        {
                            u.Panel.hasAnimations = true;
                            u.Panel.isActive = true;
                            u.Panel.Completed += OnLabelClicked;
                            u.Panel.Tag = u;
                            u.Container = MainPanel.Track;
                            MainPanel.Track.AddSpriteList(u.Sprites);

                            if (IsLoaded && InMultiplayerRoom)
                            {
                                foreach (AnimatedSprite2 sprite in u.Sprites)
                                    sprite.transformations.Add(new Transformation(TransformationType.Fade, 0, sprite.Opacity, GameHost.Time, GameHost.Time + 500));
                            }
                        }

                        if (u.Panel != null && u.Panel.isFinishedFlag)
                            processBatch.Add(u);

                        count += 205;
                    }
                    else if (u.Sprites != null)
                        u.BuildSprites(new Vector2(-500, u.Sprites[0].InitialPosition.Y), true, 0);

                    userRow++;
                }

                // With no finished panels, NeedsRefresh makes the next pass run within a second.
                // Otherwise the stats request is sent after 500 ms.
                if (processBatch.Count == 0)
                {
                    IsActive = true;
                    NeedsRefresh = true;
                }
                else
                {
                    GameHost.Scheduler.Add(delegate
                                               {
                                                   SendBeatmapListRequest(processBatch, false);
                                               }, 500);
                }

                int total = userRow + otherUsers;
                outline.Text = Module1.rw<string>(-206290742) + total.ToString(Module1.sa<string>(-334073999), GameHost.Culture);
                // The content height is the number of used rows times 52, plus one extra row.
                MainPanel.SetContentSize(new Vector2(columns, count / columns * 52 + 52));
            }
        }
        else if (delay > 0 && delay + 40000 < GameHost.Time)
        {
            delay = 0;

            SetReceiveUpdates(bReceiveUpdates.None);

            if (UserRows.Count > 0)
                UserRows.Clear();
        }

        if (InMultiplayerRoom)
        {
            ChannelDirectory.Refresh();

            string currentText = InputState.ChatBox.Text;
            if (currentText != label)
            {
                // A new text resets row, adds a prefix, then skips leading characters in steps of
                // 4 until the measured width fits within WindowWidth-60. When characters are
                // skipped, the sprite shows the input text without the prefix, minus row
                // characters.
                label = currentText;
                row = 0;

                CursorSprite.Text = Module1.sa<string>(442590455) + currentText;

                float xDifference = CursorSprite.MeasureText(row, CursorSprite.Text.Length - row).X;

                while (xDifference > GameHost.WindowWidth - 60)
                {
                    row += 4;
                    xDifference = CursorSprite.MeasureText(row, CursorSprite.Text.Length - row).X;
                }

                if (row > 0)
                {
                    currentText = currentText.Remove(0, row);
                    CursorSprite.Text = currentText;
                }

                // Long input hides the logo, back and button sprites once it exceeds
                // WindowWidth-240.
                if (xDifference > GameHost.WindowWidth - 240)
                {
                    LogoSprite.FadeOut(200);
                    BackSprite.FadeOut(200);
                    ButtonSprite.FadeOut(200);
                }
                else
                {
                    LogoSprite.FadeIn(200);
                    BackSprite.FadeIn(200);
                    ButtonSprite.FadeIn(200);
                }
            }

            // height keeps the previous frame's caret index, so the caret is moved only when the
            // index changes.
            height = width;

            width = Math.Max(0, InputState.ChatBox.SelectionStart + (row == 0 ? 1 : -row));
            // The selection length is clipped to the characters left after the caret index.
            int selectionLength = Math.Min(InputState.ChatBox.SelectionLength,
                                           CursorSprite.Text.Length - width);

            if (selectionLength > 0)
            {
                shadow.Position = CursorSprite.Position;
                // Measuring errors are ignored, which leaves the highlight at whatever position
                // was set before the failure.
                try
                {
                    shadow.Position.X += CursorSprite.MeasureText(0, width).X - 2;
                    shadow.Scale = new Vector2(
                                       (CursorSprite.MeasureText(width, selectionLength).X - 4),
                                       32) * 1.6f;
                }
                catch (Exception)
                {
                }

                Banner.FadeOut(50);
                Banner.isLooping = false;
                shadow.FadeIn(50);
                // Setting both to -1 makes the next frame's index differ from height, so the caret
                // is repositioned after a selection ends.
                height = -1;
                width = -1;
            }
            else
            {
                shadow.FadeOut(50);

                // The caret blink, a looping 1 s fade from 1 to 0.4, is added only when the banner
                // has no transformations.
                if (Banner.transformations.Count == 0)
                {
                    Transformation t = new Transformation(TransformationType.Fade, 1, 0.4f, GameHost.Time, GameHost.Time + 1000);
                    t.Easing = FadeDirection.In;
                    Banner.transformations.Add(t);
                    t.Loop = true;
                }

                Banner.isLooping = true;
                if (height != width)
                {
                    // The caret x is the sprite x plus the width of the first width characters,
                    // clamped to the text length, minus 2.5.
                    Banner.Position.X = 1 + CursorSprite.Position.X +
                                        CursorSprite.MeasureText(0,
                                                                 Math.Min(CursorSprite.Text.Length,
                                                                          width)).X - 3.5f;
                    Banner.InitialPosition.X = Banner.Position.X;
                }
            }

            Backdrop.Offset.X = Banner.Position.X;
            Backdrop.ApplyOffset();
        }

        // These three run every frame, whatever the mode.
        UpdateScrollbar();
        RebuildMessages();
        UpdateHeaderState();

        base.Update();
    }

    /// <summary>
    /// Without forceRefresh, sends at most once per second using the attempts timestamp; a
    /// throttled batch is dropped, not retried. An empty batch returns before the timestamp
    /// changes. Only users with no panel, or with a finished panel, are requested.
    /// </summary>
    internal static void SendBeatmapListRequest(List<UserPanel> batch, bool forceRefresh = false)
    {
        if (batch.Count == 0)
            return;

        if (!forceRefresh)
        {
            if (GameHost.Time - attempts < 1000)
                return;
            else attempts = GameHost.Time;
        }

        List<int> batchBuffer = new List<int>(batch.Count);

        foreach (UserPanel u in batch)
        {
            if (u.Panel == null || u.Panel.isFinishedFlag)
                batchBuffer.Add(u.UserId);
        }

        BanchoClient.SendRequest(RequestType.Osu_UserStatsRequest, new bListInt(batchBuffer));
    }

    /// <summary>
    /// When disconnected, Receiver is reset to None without sending, so the next call after
    /// reconnecting sends again. Otherwise a request goes out only when the state changes.
    /// </summary>
    private void SetReceiveUpdates(bReceiveUpdates state)
    {
        if (!BanchoClient.IsConnected)
        {
            Receiver = bReceiveUpdates.None;
            return;
        }

        if (Receiver == state)
            return;

        BanchoClient.SendIntRequest(RequestType.Osu_ReceiveUpdates, (int)state);
        Receiver = state;
    }
}
