/*
 * Keeps the chat overlay's visible state in step with the game: it batches rate-limit notices,
 * shows or hides the chat header and button, and lays recent chat lines into a fixed set of row
 * sprites. It also adds clickable link and channel highlights over those rows and routes clicks on
 * links and user labels. RebuildMessages fills the shared label arrays and ActiveLabels, and the
 * link sprites it creates lead back into HandleLink or channel handlers when clicked.
 * UpdateHeaderState and RebuildMessages act only when their guards show something has changed, so
 * they can be called repeatedly.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

internal partial class ChatComponent : GameComponent
{
    /// <summary>
    /// Two independent one-second windows are tracked: ElapsedMs opens a window for outgoing
    /// messages and PendingAlertStart opens one for incoming ones, with 0 meaning no window is
    /// open. Once a window is more than 1000 ms old and has queued text, the lines are joined with
    /// newlines into a single 8-second notification and the window resets. For example, ElapsedMs =
    /// 5000 and now = 6200 gives 1200 &gt; 1000, so the queue is flushed. The closing sentence
    /// changes when more than one line was queued.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void FlushPendingNotices()
    {
        if (!ConfigManager.ShowSpamWarnings)
            return;

        var now = GameHost.Time;

        if (ElapsedMs > 0 && now - ElapsedMs > 1000 && PendingMessages.Count > 0)
        {
            ElapsedMs = 0;

            var s = PendingMessages[0];
            for (var i = 1; i < PendingMessages.Count; i++) s += "\n" + PendingMessages[i];

            NotificationManager.ShowNotification("Tried to send multiple public messages within 1 second:\n" + s +
                                                 (PendingMessages.Count > 1 ? "\nAre your messages inappropriate/spam?." : ".") +
                                                 "\nDo not do that.", Color.YellowGreen, 8000);

            PendingMessages.Clear();
        }

        if (PendingAlertStart > 0 && now - PendingAlertStart > 1000 && PendingAlerts.Count > 0)
        {
            PendingAlertStart = 0;

            var s = PendingAlerts[0];
            for (var i = 1; i < PendingAlerts.Count; i++) s += "\n" + PendingAlerts[i];

            NotificationManager.ShowNotification("Received multiple public messages within 1 second:\n" + s +
                                                 (PendingAlerts.Count > 1 ? "\nAre they inappropriate/spam?" : ".") +
                                                 "\nReport them to the developer and/or global mod.", Color.OrangeRed, 8000);
            PendingAlerts.Clear();
        }
    }

    private void UpdateHeaderState()
    {
        if (!BanchoClient.IsConnected)
        {
            if (InMultiplayerRoom)
                SwitchMode();

            // The header is hidden only once it is fully shown and no transformations are still
            // running, so a fade that is in progress is not cut off.
            if (HeaderLabel.isFinishedFlag && HeaderLabel.transformations.Count == 0)
            {
                HeaderLabel.FadeOut(50);
                ButtonSprite.FadeOut(50);
                // When the header hides, the chat button returns to its initial position; when the
                // header shows, the button is raised by 16 px.
                GameHost.ChatButton.MoveToWithEasing(GameHost.ChatButton.InitialPosition, 300, FadeDirection.In);
            }

            return;
        }

        if (GameHost.CurrentMode == GameMode.Play && !InputState.ReplayMode)
        {
            // Outside a room, the header is hidden during gameplay when the game is paused or
            // failing and it is the first frame, a break or the end.
            if (!InMultiplayerRoom && (AudioEngine.IsPaused || GameplayComponent.IsFailing2) &&
                (GameplayComponent.IsFirstFrame || GameplayComponent.IsBreakTime || GameplayComponent.IsEnded))
            {
                if (HeaderLabel.isFinishedFlag && HeaderLabel.transformations.Count == 0)
                {
                    HeaderLabel.FadeOut(50);
                    ButtonSprite.FadeOut(50);
                    GameHost.ChatButton.MoveToWithEasing(GameHost.ChatButton.InitialPosition, 300, FadeDirection.In);
                }
            }
            else if (!HeaderLabel.isFinishedFlag)
            {
                HeaderLabel.FadeIn(50);
                ButtonSprite.FadeIn(50);
                GameHost.ChatButton.MoveToWithEasing(GameHost.ChatButton.InitialPosition - new Vector2(0, 16), 300, FadeDirection.In);
            }

            if (!ConfigManager.AutoToggleChat)
                return;

            // AwaitingRelease pairs the two SwitchMode calls, so each one fires only once per
            // transition into and out of the first frame rather than on every update.
            if (GameplayComponent.IsFirstFrame && InMultiplayerRoom)
            {
                if (!AwaitingRelease)
                {
                    AwaitingRelease = true;
                    SwitchMode();
                }
            }
            else if (!GameplayComponent.IsFirstFrame && !InMultiplayerRoom && AwaitingRelease)
            {
                AwaitingRelease = false;
                SwitchMode();
            }

            return;
        }

        // The header shows when no dialog is open and the player is in a room or on one of the
        // listed screens, and is hidden everywhere else.
        if (GameHost.ActiveDialog == null &&
            (InMultiplayerRoom || GameHost.CurrentMode == GameMode.Menu || GameHost.CurrentMode == GameMode.Rank ||
             GameHost.CurrentMode == GameMode.RankingVs || GameHost.CurrentMode == GameMode.RankingTagCoop ||
             GameHost.CurrentMode == GameMode.RankingTeam || GameHost.CurrentMode == GameMode.Play ||
             GameHost.CurrentMode == GameMode.OnlineSelection || GameHost.CurrentMode == GameMode.Options ||
             GameHost.CurrentMode == GameMode.BeatmapImport))
        {
            if (!HeaderLabel.isFinishedFlag)
            {
                HeaderLabel.FadeIn(50);
                ButtonSprite.FadeIn(50);
                GameHost.ChatButton.MoveToWithEasing(GameHost.ChatButton.InitialPosition - new Vector2(0, 16), 300, FadeDirection.In);
            }

            return;
        }

        if (HeaderLabel.isFinishedFlag)
        {
            HeaderLabel.FadeOut(50);
            ButtonSprite.FadeOut(50);
            GameHost.ChatButton.MoveToWithEasing(GameHost.ChatButton.InitialPosition, 300, FadeDirection.In);
        }
    }

    /// <summary>
    /// ChatLines is rendered into the fixed row arrays MessageLabels and Fragments, counted back
    /// from the newest line by ScrollOffset.
    /// </summary>
    private static void RebuildMessages()
    {
        var lineCount = ChatLines.Count;

        // An empty room clears every row once, and IsDragging records that this was done so later
        // calls skip the work until lines arrive.
        if (InMultiplayerRoom && lineCount == 0)
        {
            if (!IsDragging)
            {
                for (var i = 0; i < MessageLabels.Length; i++)
                {
                    MessageLabels[i].Text = string.Empty;
                    MessageLabels[i].Tag = null;

                    Fragments[i].Text = string.Empty;
                }

                foreach (var sp in ActiveLabels) sp.isFlipped = false;

                ActiveLabels.Clear();
                LastMessage = null;

                IsDragging = true;
            }

            return;
        }

        IsDragging = false;

        // The rebuild is skipped when the newest line is the same one as last time, or while row 0
        // still has non-colour transformations running.
        if (!InMultiplayerRoom || LastMessage == ChatLines[lineCount - 1] ||
            MessageLabels[0].transformations.FindAll(ChannelComparer.Instance.IsNotColour).Count > 0) return;

        LastMessage = ChatLines[lineCount - 1];

        var offset = lineCount - MessageLabels.Length - ScrollOffset;
        var row = 0;

        // Highlights from the previous build are unflipped before they are dropped from
        // ActiveLabels.
        foreach (var sp in ActiveLabels) sp.isFlipped = false;

        ActiveLabels.Clear();

        for (var i = offset; i < offset + MessageLabels.Length; i++)
            if (i < 0 || i >= lineCount)
            {
                MessageLabels[row].Text = string.Empty;
                MessageLabels[row].Tag = null;

                Fragments[row].Text = string.Empty;
                ++row;
            }
            else
            {
                var post = ChatLines[i];

                var sprText = MessageLabels[row];
                var sprName = Fragments[row];

                sprText.transformations.RemoveAll(ChannelComparer.Instance.IsColour);

                // A line counts as an action when its Author is longer than 8 characters and has
                // '*' at index 7. Its links and channels are then searched in the Author text at
                // zero offset, not in the Body.
                var isAction = post.Author.Length > 8 && post.Author[7] == '*';

                sprName.Text = post.Body;
                sprText.Text = post.Author;

                sprText.Colour = post.Tint;
                LabelColors[row] = post.Tint;

                sprText.hasAnimations = !isAction && post.Channel != null;

                sprText.Tag = post.Channel;

                // For normal lines, the Body sprite starts at least 50 px right of the row origin,
                // or further if the Author label's own offset is larger.
                var inputPosition = isAction ? Vector2.Zero : new Vector2(Math.Max(50f, sprText.GetInitialOffset().X), 0f);

                sprName.Position = sprText.Position + inputPosition;
                sprName.InitialPosition = sprText.InitialPosition + inputPosition;

                var input = isAction ? post.Author : post.Body;

                var txt = isAction ? sprText : sprName;

                // A fully transparent tint blanks the Author text while still drawing the Body.
                if (post.Tint.A == 0)
                    sprText.Text = string.Empty;

                ++row;

                int mIndex;

                // LinkPattern runs only when ':' and '-' appear after the first character. Only
                // the first match is highlighted, and continue skips the channel search for that
                // row.
                if (input.IndexOf(':') > 0 && input.IndexOf('-') > 0)
                {
                    var match = LinkPattern.Match(input);

                    if (match.Success)
                    {
                        var clickHandler = new ClickHandler();

                        mIndex = match.Index;
                        var iLength = match.Index + match.Length;
                        if (iLength < 0) iLength = input.Length;

                        clickHandler.LinkTarget = input.Substring(mIndex, iLength - mIndex);

                        var inputSubPos = inputPosition;
                        // The highlight is shifted right by the measured width of the text before
                        // the match, minus 3 px and truncated to an int, so that it sits over the
                        // matched characters.
                        if (mIndex > 0)
                            inputSubPos.X = (int) (inputSubPos.X + txt.MeasureText(0, Math.Max(0, mIndex)).X - 3f);

                        var linkText = new TextSprite(clickHandler.LinkTarget, 12f, sprText.Position + inputSubPos, 0.98f, true, Color.White);

                        linkText.InitialPosition = sprText.InitialPosition + inputSubPos;
                        ApplyHighlight(linkText);

                        linkText.Completed += clickHandler.OnLinkClicked;

                        ActiveLabels.Add(linkText);
                        AllLinkLabels.Add(linkText);
                        continue;
                    }
                }

                // A channel name is '#' followed by the letters and '-' characters that come after
                // it; it stops at the first other character.
                mIndex = input.IndexOf('#');
                if (mIndex >= 0)
                {
                    var iLength = mIndex + 1;

                    while (iLength < input.Length)
                        if (!char.IsLetter(input[iLength]) && input[iLength] != '-')
                            break;
                        else
                            ++iLength;

                    if (iLength > mIndex)
                    {
                        var channelHandler = new ChannelHandler();

                        channelHandler.ChannelName = input.Substring(mIndex, iLength - mIndex);

                        // A highlight is created only when the name matches an existing entry in
                        // Channels.
                        channelHandler.Channel = Channels.Find(channelHandler.MatchesName);

                        if (channelHandler.Channel != null)
                        {
                            if (mIndex > 0)
                                inputPosition.X = (int)(inputPosition.X + txt.MeasureText(0, Math.Max(0, mIndex)).X - 3f);

                            var channelText = new TextSprite(channelHandler.ChannelName, 12f, sprText.Position + inputPosition, 0.98f, true, Color.White);

                            channelText.InitialPosition = sprText.InitialPosition + inputPosition;
                            ApplyHighlight(channelText);

                            channelText.Completed += channelHandler.OnChannelClosed;

                            ActiveLabels.Add(channelText);
                            AllLinkLabels.Add(channelText);
                        }
                    }
                }
            }

        // The rebuilt highlight sprites are registered with the main sprite registry so they are
        // drawn.
        GameHost.MainRegistry.AddSpriteList(ActiveLabels);
    }

    /// <summary>
    /// The highlight sprite is restyled in place: it is moved down 1.3 px, its height is scaled to
    /// 0.86, it gets a translucent blue background and a stronger blue on hover, and its Reset and
    /// Updated events are tied to a ToggleHandler.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ApplyHighlight(TextSprite label)
    {
        var toggle = new ToggleHandler();

        toggle.Toggle = label;
        toggle.Toggle.InitialPosition.Y += 1.3f;
        toggle.Toggle.Position.Y += 1.3f;
        toggle.Toggle.Scale = new Vector2(1, 0.86f);
        toggle.Toggle.isCulledOnScreen = true;
        toggle.Toggle.isActive = true;
        toggle.Toggle.Tag = "info";
        toggle.Toggle.BackgroundColour = new Color(39, 156, 255, 40);
        toggle.Toggle.hasAnimations = true;
        toggle.Toggle.BorderColour = Color.TransparentWhite;
        toggle.Toggle.TextAlignment = 0;
        toggle.Toggle.HoverColour = new Color(39, 156, 255, 200);
        toggle.Toggle.Reset += toggle.OnShow;
        toggle.Toggle.Updated += toggle.OnHide;
    }

    internal static void AddChannel(ChatChannel channel)
    {
        // A tab is created only if none exists with that name, but the channel is added to
        // ChannelDirectory every time.
        if (!ChannelTabs.Contains(channel.Name)) GetOrCreateChannel(channel.Name, false, true);
        ChannelDirectory.Add(channel);
    }

    /// <summary>
    /// The sender's displayed Text is used as the link. The cast throws if the sender is not an
    /// AnimatedSprite2.
    /// </summary>
    private static void OnLinkClicked(object sender, EventArgs e)
    {
        var msg = ((AnimatedSprite2)sender).Text;
        HandleLink(msg);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void HandleLink(string link)
    {
        var command = new CommandMessage();

        command.Target = link;
        try
        {
            var cleanedLink = command.Target.Replace(ProtocolTag, "");

            string linkType = null;

            // Regex.Escape makes characters in the root directory, such as dots, match literally.
            // The patterns are tried from most specific to least, because the plain /b/ pattern
            // would also match the m= variants.
            var pattern = Regex.Escape(AppConstants.RootDirectory);
            var regex = new Regex(pattern + @"/b/(\d+)\?m=1");
            var matched = regex.Match(cleanedLink);

            if (matched.Success) linkType = matched.Groups[1].Value;

            if (linkType == null)
            {
                regex = new Regex(pattern + @"/b/(\d+)\?m=2");
                matched = regex.Match(cleanedLink);
                if (matched.Success) linkType = matched.Groups[1].Value;
            }

            if (linkType == null)
            {
                regex = new Regex(pattern + @"/b/(\d+)\?m=3");
                matched = regex.Match(cleanedLink);
                if (matched.Success) linkType = "MODE_MANIA";
            }

            if (linkType == null)
            {
                regex = new Regex(pattern + @"/b/(\d+)");
                matched = regex.Match(cleanedLink);
                if (matched.Success) linkType = "MODE_REGULAR";
            }

            // A /b/ number that is not under the root directory is treated as a match id and used
            // to join a multiplayer match.
            if (linkType == null)
            {
                var regex4 = new Regex(@"/b/(\d+)");
                matched = regex4.Match(cleanedLink);

                if (matched.Success)
                {
                    if (CurrentLobby.Room != null)
                    {
                        NotificationManager.ShowErrorNotification("Spectating is not possible while logged-in.");
                        return;
                    }

                    int matchId;
                    // TryParse returns quietly on numbers that do not fit an int, such as
                    // 99999999999.
                    if (!int.TryParse(matched.Groups[1].Value, out matchId))
                        return;

                    var matchPassword = matched.Groups[2].Value;

                    MultiplayerLobbyComponent.JoinMatch(matchId, matchPassword);
                    return;
                }
            }

            var songSelection = GameHost.RunningComponent as SongSelectionComponent;
            if (songSelection != null)
            {
                BeatmapEntry beatmap = null;
                if (linkType == "MODE_CTB") beatmap = BeatmapLibrary.FindBeatmapByNumber(int.Parse(matched.Groups[2].Value));
                else if (linkType == "MODE_TAIKO") beatmap = BeatmapLibrary.GetBeatmapById(int.Parse(matched.Groups[2].Value));

                if (beatmap != null)
                {
                    songSelection.SelectBeatmap(beatmap, false);
                    return;
                }
            }

            // The in-game link prompts are offered only when bit 4 of the user's permissions is
            // set.
            if (linkType != null && ((int)Clock<Permissions>.Read(BanchoClient.UserPermissions) & 4) > 0)
                if (linkType == "MODE_REGULAR")
                {
                    NotificationOverlay.ShowLinkWithHandler(LinkId.Set, int.Parse(matched.Groups[1].Value), null, command.OnOpen);
                    return;
                }
                else if (linkType == "MODE_TAIKO")
                {
                    NotificationOverlay.ShowLinkWithHandler(LinkId.Beatmap, int.Parse(matched.Groups[2].Value), null, command.OnShowRequested);
                    return;
                }
                else if (linkType == "MODE_MANIA")
                {
                    NotificationOverlay.ShowLinkWithHandler(LinkId.Topic, int.Parse(matched.Groups[1].Value), null, command.OnConfirm);
                    return;
                }
                else if (linkType == "MODE_CTB")
                {
                    NotificationOverlay.ShowLinkWithHandler(LinkId.Post, int.Parse(matched.Groups[1].Value), null, command.OnCancel);
                    return;
                }
        }
        catch
        {
        }

        // DefaultProtocolTag is added only when the target starts with neither the secure tag nor
        // the plain tag. The unmodified Target is used here, not cleanedLink.
        if (!command.Target.StartsWith(SecureProtocolTag))
            if (!command.Target.StartsWith(ProtocolTag))
                command.Target = DefaultProtocolTag + command.Target;

        GameHost.OpenUrl(command.Target);
    }

    /// <summary>
    /// A label's Tag must hold a UserPanel for a click to do anything. A click on the local user's
    /// panel goes to its own handler.
    /// </summary>
    private static void OnLabelClicked(object sender, EventArgs e)
    {
        var label = sender as AnimatedSprite2;
        if (label == null || label.Tag == null) return;
        var panel = label.Tag as UserPanel;
        if (panel == null) return;

        if (panel == GameHost.LocalUser)
        {
            GameHost.OnLocalUserClicked(null, null);
            return;
        }

        // The second argument is true for any sender that is not a TextSprite.
        WindowManager.ShowUserPanel(panel, !(sender is TextSprite));
    }
}
