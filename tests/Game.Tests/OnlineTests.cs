using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;
using Xunit;

public class OnlineTests
{
    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string ServerExe()
    {
        string dir = Path.GetDirectoryName(typeof(OnlineTests).Assembly.Location);
        while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "stubs", "server", "bin", "Debug", "net48", "server.exe");
    }

    /// <summary>
    /// Another user, logged in over the game's wire format.
    /// </summary>
    private static TcpClient LogIn(int port, string name, string passwordHash)
    {
        TcpClient other = null;
        // The server may still be starting.
        for (int tries = 0; other == null; tries++)
        {
            try { other = new TcpClient("127.0.0.1", port); }
            catch (SocketException) when (tries < 50) { System.Threading.Thread.Sleep(100); }
        }
        MemoryStream payload = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(payload);
        new bLoginRequest(name, passwordHash).WriteToStream(writer);
        writer.Flush();
        SerializationWriter packet = new SerializationWriter(other.GetStream());
        packet.Write((ushort)RequestType.Osu_Login);
        packet.Write((int)payload.Length);
        packet.Write(payload.ToArray(), 0, (int)payload.Length);
        packet.Flush();
        return other;
    }

    // Points the game at the server on the port, logs the other user in over the wire and starts
    // the game's own login as name; returns the other's connection.
    private static TcpClient LogInBoth(int port, string name, string otherName)
    {
        ConfigManager.ServerAddress = "127.0.0.1";
        ConfigManager.ServerPort = port;
        ConfigManager.Username = name;
        ConfigManager.PasswordHash = "1a1dc91c907325c69271ddf0c944bc72";
        TcpClient other = LogIn(port, otherName, "9e107d9d372bb6826bd81d3542a419d6");
        BanchoClient.alw(true);
        return other;
    }

    [Fact]
    public void TheClientLogsInSeesAnotherUserReconnectsAndHandlesARefusal()
    {
        int port = FreePort();
        ProcessStartInfo start = Server(port);
        Process server = Process.Start(start);
        TcpClient other = null;
        try
        {
            GameHost host = new GameHost(null);
            bool sawOther = false, dropped = false, reconnected = false, refused = false;
            EventHandler onLogin = (sender, e) => { if (!(bool)sender) refused = true; };
            BanchoClient.LoginResult += onLogin;
            Stopwatch clock = Stopwatch.StartNew();
            osu_common.Helpers.VoidDelegate poll = null;
            poll = delegate
            {
                if (other == null)
                    other = LogInBoth(port, "first", "second");
                else if (!sawOther && BanchoClient.IsConnected && BanchoClient.GetUser("second") != null)
                {
                    sawOther = true;
                    server.Kill();
                    server.WaitForExit();
                }
                else if (sawOther && !dropped && !BanchoClient.IsConnected)
                {
                    dropped = true;
                    server = Process.Start(start);
                }
                else if (dropped && !reconnected && BanchoClient.IsConnected)
                {
                    reconnected = true;
                    // The server keeps the first password a name used; another one is refused.
                    ConfigManager.PasswordHash = "e4d909c290d0fb1ca068ffaddf22cbd0";
                    BanchoClient.alw(true);
                }
                if (refused || clock.ElapsedMilliseconds > 40000)
                {
                    host.Exit();
                    return;
                }
                GameHost.Scheduler.Add(poll, 50);
            };
            GameHost.Scheduler.Add(poll, 500);
            host.Run();
            BanchoClient.LoginResult -= onLogin;

            Assert.True(sawOther);
            Assert.True(reconnected);
            Assert.True(refused);
            Assert.False(BanchoClient.IsConnected);
        }
        finally
        {
            Offline(other, server);
        }
    }

    // A user's level from the stats the server sends: the whole part counts the levels passed, the
    // rest is the part of the current level reached (a total of 12 is 7 of level 2's 10).
    [Fact]
    public void AUsersLevelProgressIsThePartOfItsLevelReached()
    {
        UserPanel user = new UserPanel(2, "second");
        user.ApplyStats(new bUserStats { totalScore = 12 });
        Assert.Equal(2.7, user.LevelProgress, 3);
    }

    private static void Send(TcpClient client, RequestType type, osu_common.Bancho.bSerializable payload)
    {
        MemoryStream data = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(data);
        payload.WriteToStream(writer);
        writer.Flush();
        SerializationWriter packet = new SerializationWriter(client.GetStream());
        packet.Write((ushort)type);
        packet.Write((int)data.Length);
        packet.Write(data.ToArray(), 0, (int)data.Length);
        packet.Flush();
    }

    // Reads what the server sends to the other user, in the background until the connection
    // ends, and hands each packet of the type to take.
    private static void Receive(TcpClient client, RequestType type, Action<SerializationReader> take)
    {
        new System.Threading.Thread(() =>
        {
            SerializationReader reader = new SerializationReader(client.GetStream());
            try
            {
                while (true)
                {
                    RequestType received = (RequestType)reader.ReadUInt16();
                    byte[] payload = reader.ReadBytes(reader.ReadInt32());
                    if (received == type)
                        take(new SerializationReader(new MemoryStream(payload)));
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    // The server stand-in on the port, serving beatmaps from the temporary folder.
    private static ProcessStartInfo Server(int port)
    {
        return new ProcessStartInfo("mono", "\"" + ServerExe() + "\" " + port + " \"" + Path.GetTempPath() + "\"") { UseShellExecute = false };
    }

    // Ends the other user's connection and the server, and sets the game's login back.
    private static void Offline(TcpClient other, Process server)
    {
        if (other != null)
            other.Close();
        if (!server.HasExited)
            server.Kill();
        server.WaitForExit();
        // As a new login in the dialog would: the client may try again.
        ConfigManager.ServerPort = 13381;
        BanchoClient.als = false;
        // As leaving the lobby does: out of any match, and the lobby joined again by the next game.
        CurrentLobby.Room = null;
        MultiplayerLobbyComponent.MatchState = MultiplayerState.Idle;
        MultiplayerLobbyComponent.LeaveLobby(false);
        MultiplayerLobbyComponent.MatchState = MultiplayerState.NotJoined;
        // The chat's channels, joined here, and its mode stay for the next game of this process
        // otherwise (the lobby and the chat's commands switch it).
        if (ChatComponent.InMultiplayerRoom)
            ChatComponent.SwitchMode();
        ChatComponent.Channels.Clear();
    }

    // Runs a game logged in as the name, with another user logged in over the wire, on a
    // server and in a folder of their own. Each poll once both are online runs the step with the
    // other's connection, until it returns true or 40 s pass.
    private static void Online(string name, string otherName, Func<TcpClient, bool> step)
    {
        int port = FreePort();
        Process server = Process.Start(Server(port));
        TcpClient other = null;
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            GameHost host = new GameHost(null);
            Stopwatch clock = Stopwatch.StartNew();
            osu_common.Helpers.VoidDelegate poll = null;
            poll = delegate
            {
                if (other == null)
                {
                    // A name of its own: an earlier game of this process may have logged in as
                    // another with a password of its own before this step.
                    other = LogInBoth(port, name, otherName);
                }
                else if (clock.ElapsedMilliseconds > 40000 || BanchoClient.IsConnected && BanchoClient.GetUser(otherName) != null && step(other))
                {
                    host.Exit();
                    return;
                }
                GameHost.Scheduler.Add(poll, 50);
            };
            GameHost.Scheduler.Add(poll, 500);
            host.Run();
        }
        finally
        {
            Offline(other, server);
            Environment.CurrentDirectory = saved;
        }
    }

    // The chat from the start: Escape closes the first-run question (asked once a process), F8
    // opens the chat, a line typed and Enter go to the channel it opened on; "/pm" opens a
    // private chat, "/mp" and "/np" send actions. Another user's messages arrive, a listed word
    // masked.
    [Fact]
    public void ChatMessagesGoToTheChannelAndToOneUserAndArriveFiltered()
    {
        string longMessage = "wrap" + string.Concat(System.Linq.Enumerable.Repeat(" a long private message", 20));
        var received = new System.Collections.Generic.List<bMessage>();
        var keys = new System.Collections.Generic.List<System.Windows.Forms.Keys> { System.Windows.Forms.Keys.F8, System.Windows.Forms.Keys.H, System.Windows.Forms.Keys.I, System.Windows.Forms.Keys.Enter };
        int step = -1;
        string[] log = null;
        System.Collections.Generic.List<ColoredMessage> channel = null, own = null;
        try
        {
            Online("chatter", "second", other =>
            {
                if (step == -1)
                {
                    // The word list, under the names the filter's hidden strings give it, and
                    // the filter switched on, as the options do.
                    File.WriteAllText("#-256640872", "badword\n");
                    File.WriteAllText("#436803423", "badword\n");
                    ConfigManager.ChatFilter = true;
                    WordFilter.EnsureLoaded();
                    ConfigManager.LogPrivateMessages = true;
                    Receive(other, RequestType.Bancho_SendMessage, payload =>
                    {
                        lock (received)
                            received.Add(new bMessage(payload));
                    });
                    if (GameHost.ActiveDialog != null)
                        keys.Insert(0, System.Windows.Forms.Keys.Escape);
                    step++;
                }
                else if (step < keys.Count * 2)
                {
                    // A key down in one frame, up in a later one.
                    SongSelectionTests.Window(step % 2 == 0 ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(keys[step / 2]));
                    step++;
                }
                else if (step == keys.Count * 2)
                {
                    ChatComponent.HandleChatInput("/pm second", true);
                    ChatComponent.HandleChatInput("just you", true);
                    ChatComponent.HandleChatInput("/mp waves", true);
                    ChatComponent.HandleChatInput("/np", true);
                    Send(other, RequestType.Osu_SendIrcMessage, new bMessage(null, "#-816351357", "no badword here"));
                    Send(other, RequestType.Osu_SendIrcMessagePrivate, new bMessage(null, "chatter", longMessage));
                    Send(other, RequestType.Osu_SendIrcMessagePrivate, new bMessage(null, "chatter", "psst"));
                    step++;
                }
                else if (Lines("#-816351357").Exists(m => m.Body.Contains("here")) && Lines("second").Exists(m => m.Body.Contains("psst")) && received.Count >= 4)
                {
                    channel = Lines("#-816351357");
                    own = Lines("second");
                    // Private messages, sent and received, are logged a line each in the day's folder.
                    log = File.ReadAllLines(Path.Combine("features", "dlm", DateTime.Now.ToString("yy.MM.dd"), "all.log"));
                    return true;
                }
                return false;
            });

            lock (received)
            {
                Assert.Equal(new[] { "chatter #-816351357 hi", "chatter second just you", "chatter second ACTION is waves." }, received.GetRange(0, 3).ConvertAll(m => m.sendingClient + " " + m.target + " " + m.message));
                // The now-playing command is sent as the action it is rewritten to.
                Assert.StartsWith("ACTION is listening to", received[3].message);
            }
            Assert.Contains(channel, m => m.Body.Contains("no #2137662473 here"));
            Assert.DoesNotContain(channel, m => m.Body.Contains("badword"));
            Assert.Contains(own, m => m.Body.Contains("psst"));
            Assert.Contains(log, line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[\d\d\.\d\d\.\d\d \d\d:\d\d:\d\d\] <chatter> just you$"));
            Assert.Contains(log, line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[\d\d\.\d\d\.\d\d \d\d:\d\d:\d\d\] <second> psst$"));
            // A private message wrapped over several lines is logged once, whole.
            Assert.Single(log, line => line.Contains("long private"));
            Assert.Contains(log, line => line.EndsWith("<second> " + longMessage));
        }
        finally
        {
            ConfigManager.ChatFilter = false;
            ConfigManager.LogPrivateMessages = false;
        }
    }

    // Watching another user (as the chat's command starts it) who plays Alpha: the player's
    // frames come through the server in bundles, the play waits for them, pauses and goes on
    // with the player, and judges each press at its own time, as the player's was: a 300 on
    // time, a 100 80 ms early, and the slider and spinner missed.
    [Fact]
    public void AWatchedPlayIsPlayedBackFromThePlayersFrames()
    {
        Score watched = null;
        int step = 0;
        bool paused = false;
        Stopwatch clock = Stopwatch.StartNew();
        long playing = 0;
        try
        {
            Online("watcher", "player", player =>
            {
                UserPanel user = BanchoClient.GetUser("player");
                if (GameHost.CurrentMode == GameMode.Rank)
                {
                    watched = GameplayComponent.ActiveMods;
                    return true;
                }
                if (step == 0)
                {
                    Send(player, RequestType.Osu_SendUserStatus, new bStatusUpdate { status = bStatus.Playing, beatmapChecksum = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha").Hash, playMode = osu_common.PlayModes.Osu });
                    step++;
                }
                else if (step == 1 && user.BeatmapChecksum.Length > 0)
                {
                    SpectatorManager.StartSpectating(user);
                    playing = clock.ElapsedMilliseconds;
                    step++;
                }
                else if (step == 2 && clock.ElapsedMilliseconds > playing + 500)
                {
                    Send(player, RequestType.Osu_SpectateFrames, new bReplayFrameBundle(new System.Collections.Generic.List<bReplayFrame>(), ReplayAction.NewSong, new bScoreFrame()));
                    step++;
                }
                else if (step == 3 && GameHost.CurrentMode == GameMode.Play && Clock<int>.Read(AudioEngine.CurrentTime) > 0)
                {
                    playing = clock.ElapsedMilliseconds;
                    step++;
                }
                // The player pauses and goes on; the frames come when the song would be past the
                // first circle, had it not waited.
                else if (step == 4 && clock.ElapsedMilliseconds > playing + 3000)
                {
                    Send(player, RequestType.Osu_SpectateFrames, new bReplayFrameBundle(new System.Collections.Generic.List<bReplayFrame>(), ReplayAction.Pause, new bScoreFrame()));
                    step++;
                }
                else if (step == 5 && GameplayComponent.IsAudioReset)
                {
                    paused = true;
                    Send(player, RequestType.Osu_SpectateFrames, new bReplayFrameBundle(new System.Collections.Generic.List<bReplayFrame>(), ReplayAction.Unpause, new bScoreFrame()));
                    step++;
                }
                else if (step == 6 && !GameplayComponent.IsAudioReset)
                {
                    var frames = new System.Collections.Generic.List<bReplayFrame>
                    {
                        new bReplayFrame(0, 256, 192, pButtonState.None),
                        new bReplayFrame(2000, 256, 192, pButtonState.Left1), new bReplayFrame(2050, 256, 192, pButtonState.None),
                        new bReplayFrame(6920, 400, 300, pButtonState.Left1), new bReplayFrame(6980, 400, 300, pButtonState.None),
                    };
                    Send(player, RequestType.Osu_SpectateFrames, new bReplayFrameBundle(frames, ReplayAction.Completion, new bScoreFrame()));
                    step++;
                }
                return false;
            });

            Assert.True(paused);
            Assert.Equal(1, watched.Count300);
            Assert.Equal(1, watched.Count100);
            Assert.Equal(2, watched.CountMiss);
        }
        finally
        {
            SpectatorManager.StopSpectating(false);
            InputState.ReplayMode = false;
            InputState.ReplayStreaming = false;
        }
    }

    private static object DialogField(string name)
    {
        return GameHost.ActiveDialog.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameHost.ActiveDialog);
    }

    // The lobby lists a match that another user made with a password (its filter set to list
    // such matches); a click on its row asks for the password: a wrong one is refused and the
    // game stays in the lobby, the right one joins the match in its second slot; leaving goes back
    // to the lobby, where the match has one player.
    [Fact]
    public void TheLobbyListsAProtectedMatchAndJoinsItWithItsPassword()
    {
        int step = 0;
        var typing = new System.Collections.Generic.Queue<System.Windows.Forms.Keys>();
        var clicks = new System.Collections.Generic.Queue<Func<bool>>();
        float listTop = -1;
        bool down = true;
        GameMode refusedIn = GameMode.Unknown;
        int joinedSlot = -1;
        bool left = false;
        Online("joiner", "owner", owner =>
        {
            MatchListItem item = MultiplayerLobbyComponent.Rooms.Count > 0 ? MultiplayerLobbyComponent.Rooms[0] : null;
            if (clicks.Count > 0)
                return OptionsTests.Send(clicks);
            if (typing.Count > 0)
            {
                // A key down in one poll, up in the next.
                SongSelectionTests.Window(down ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(down ? typing.Peek() : typing.Dequeue()));
                down = !down;
                return false;
            }
            if (step == 0)
            {
                // The lobby's filter that lists protected matches.
                ConfigManager.KoUGb2iJTXjqGbRkZxi1sN2hn6rxLyvafbMC_tN7aDCh = true;
                GameHost.ChangeMode(GameMode.Lobby);
                Send(owner, RequestType.Osu_MatchCreate, new bMatch(osu_common.MatchTypes.Standard, osu_common.MatchScoringTypes.Score, osu_common.MatchTeamTypes.HeadToHead, osu_common.PlayModes.Osu, "owned", "pw", 4, "Alpha", BeatmapLibrary.Beatmaps[0].Hash, 11, osu_common.Mods.None, 0) { SendPassword = true });
            }
            else if ((step == 1 || step == 3) && item != null && item.Sprites != null && item.Sprites[item.Sprites.Count - 1].isFinishedFlag)
            {
                listTop = ((ScrollBar)typeof(MultiplayerLobbyComponent).GetField("gameList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameHost.RunningComponent)).Track.ViewOrigin.Y;
                OptionsTests.Click(clicks, item.Sprites[item.Sprites.Count - 1]);
            }
            else if ((step == 2 || step == 4) && GameHost.ActiveDialog is MatchJoinScreen)
            {
                foreach (System.Windows.Forms.Keys key in step == 2 ? new[] { System.Windows.Forms.Keys.X } : new[] { System.Windows.Forms.Keys.P, System.Windows.Forms.Keys.W })
                    typing.Enqueue(key);
                typing.Enqueue(System.Windows.Forms.Keys.Enter);
                if (step == 2)
                    step = 20;
            }
            else if (step == 21 && CurrentLobby.Room == null && GameHost.ActiveDialog == null)
            {
                refusedIn = GameHost.CurrentMode;
                step = 2;
            }
            else if (step == 5 && GameHost.CurrentMode == GameMode.MatchSetup)
            {
                joinedSlot = CurrentLobby.LocalSlot(CurrentLobby.Room);
                CurrentLobby.Leave();
            }
            else if (step == 6 && GameHost.CurrentMode == GameMode.Lobby && item != null && item.Match.slotUsedCount == 1)
                return left = true;
            else
                return false;
            step++;
            return false;
        });

        ConfigManager.KoUGb2iJTXjqGbRkZxi1sN2hn6rxLyvafbMC_tN7aDCh = false;
        // The list, shorter than its view, stands at its top.
        Assert.Equal(0f, listTop);
        Assert.Equal(GameMode.Lobby, refusedIn);
        Assert.Equal(1, joinedSlot);
        Assert.True(left);
    }

    // A team match that another user made and starts: the game joins the red team; when the
    // whole blue team (the other user) fails in play, the game's team wins and its team ranking
    // shows at once.
    [Fact]
    public void AMatchOfTeamsEndsWhenAWholeTeamFails()
    {
        int step = 0;
        bool redWon = false;
        Online("red", "blue", blue =>
        {
            if (GameHost.CurrentMode == GameMode.RankingTeam)
            {
                redWon = MultiplayerRoom2.TeamWon(osu_common.SlotTeams.Red) && !MultiplayerRoom2.TeamWon(osu_common.SlotTeams.Blue);
                return true;
            }
            if (step == 0)
            {
                GameHost.ChangeMode(GameMode.Lobby);
                bMatch teams = new bMatch(osu_common.MatchTypes.Standard, osu_common.MatchScoringTypes.Score, osu_common.MatchTeamTypes.TeamVs, osu_common.PlayModes.Osu, "teams", null, 2, "Alpha", BeatmapLibrary.Beatmaps[0].Hash, 11, osu_common.Mods.None, 0);
                teams.slotTeam[0] = osu_common.SlotTeams.Blue;
                teams.slotTeam[1] = osu_common.SlotTeams.Red;
                Send(blue, RequestType.Osu_MatchCreate, teams);
            }
            else if (step == 1 && MultiplayerLobbyComponent.Rooms.Count > 0)
                MultiplayerLobbyComponent.TryJoinMatch(MultiplayerLobbyComponent.Rooms[0].Match);
            else if (step == 2 && GameHost.CurrentMode == GameMode.MatchSetup)
                Send(blue, RequestType.Osu_MatchStart, new bInt(0));
            else if (step == 3 && GameHost.CurrentMode == GameMode.Play && GameplayTests.Time() > 0)
                Send(blue, RequestType.Osu_MatchScoreUpdate, new bScoreFrame { countMiss = 1, pass = false });
            else
                return false;
            step++;
            return false;
        });

        Assert.True(redWon);
    }

    // A match of players (no teams) that another user made and starts: when the game's health
    // runs out it plays on, its score frames say failed, and once its health is back above 190
    // it has recovered and its frames say passing again.
    [Fact]
    public void AMatchPlayerWhoseHealthRunsOutPlaysOnFailedAndRecovers()
    {
        int step = 0;
        var passes = new System.Collections.Generic.List<bool>();
        bool recovered = false;
        Online("player", "host", host =>
        {
            MultiplayerRoom2 room = GameHost.RunningComponent as MultiplayerRoom2;
            if (step == 0)
            {
                GameHost.ChangeMode(GameMode.Lobby);
                Send(host, RequestType.Osu_MatchCreate, new bMatch(osu_common.MatchTypes.Standard, osu_common.MatchScoringTypes.Score, osu_common.MatchTeamTypes.HeadToHead, osu_common.PlayModes.Osu, "players", null, 2, "Alpha", BeatmapLibrary.Beatmaps[0].Hash, 11, osu_common.Mods.None, 0));
                Receive(host, RequestType.Bancho_MatchScoreUpdate, payload =>
                {
                    lock (passes)
                        passes.Add(new bScoreFrame(payload).pass);
                });
            }
            else if (step == 1 && MultiplayerLobbyComponent.Rooms.Count > 0)
                MultiplayerLobbyComponent.TryJoinMatch(MultiplayerLobbyComponent.Rooms[0].Match);
            else if (step == 2 && GameHost.CurrentMode == GameMode.MatchSetup)
                Send(host, RequestType.Osu_MatchStart, new bInt(0));
            else if (step == 3 && room != null && GameplayTests.Time() > 0)
                room.Health.GameplayClock.SetCurrent(0);
            else if (step == 4 && room.IsFailing && passes.Contains(false))
                room.Health.GameplayClock.SetCurrent(200);
            else if (step == 5 && !room.IsFailing)
                lock (passes)
                    passes.Clear();
            else if (step == 6 && passes.Count > 0)
                return recovered = true;
            else
                return false;
            step++;
            return false;
        });

        Assert.True(recovered);
        lock (passes)
            Assert.DoesNotContain(false, passes);
    }

    // A tag match of one team that another user made and starts: each new combo is the next
    // player's turn, in slot order (the spinner is everyone's); during the other's turn the game
    // plays back (its own input does not count), during its own the player plays.
    [Fact]
    public void ATagMatchGivesEachNewComboToTheNextPlayer()
    {
        int step = 0;
        int[] owners = null;
        bool replayInOthersTurn = false, replayInOwnTurn = true;
        try
        {
            Online("second", "first", first =>
            {
                MultiplayerRoom2 room = GameHost.RunningComponent as MultiplayerRoom2;
                if (step == 0)
                {
                    GameHost.ChangeMode(GameMode.Lobby);
                    bMatch tag = new bMatch(osu_common.MatchTypes.Standard, osu_common.MatchScoringTypes.Score, osu_common.MatchTeamTypes.TagTeamVs, osu_common.PlayModes.Osu, "tag", null, 2, "Alpha", BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha").Hash, 11, osu_common.Mods.None, 0);
                    tag.slotTeam[0] = tag.slotTeam[1] = osu_common.SlotTeams.Blue;
                    Send(first, RequestType.Osu_MatchCreate, tag);
                }
                else if (step == 1 && MultiplayerLobbyComponent.Rooms.Count > 0)
                    MultiplayerLobbyComponent.TryJoinMatch(MultiplayerLobbyComponent.Rooms[0].Match);
                else if (step == 2 && GameHost.CurrentMode == GameMode.MatchSetup)
                    Send(first, RequestType.Osu_MatchStart, new bInt(0));
                else if (step == 3 && room != null && GameplayTests.Time() > 1500)
                {
                    owners = room.Beatmap.HitObjects.ConvertAll(h => h.OwnerSlot).ToArray();
                    replayInOthersTurn = InputState.ReplayMode;
                }
                else if (step == 4 && GameplayTests.Time() > 7050)
                {
                    replayInOwnTurn = InputState.ReplayMode;
                    return true;
                }
                else
                    return false;
                step++;
                return false;
            });
        }
        finally
        {
            InputState.ReplayMode = false;
        }

        Assert.Equal(new[] { 0, 0, -2, 1 }, owners);
        Assert.True(replayInOthersTurn);
        Assert.False(replayInOwnTurn);
    }

    // A match from the lobby: the game creates it (a click on the lobby's create button, a
    // password typed in its dialog, Enter), another user joins it over the wire with the
    // password, the host chooses Bravo in song selection, starts the match, both play it (the
    // host hits the first circle with Z, the other's score comes in its frames) and the ranking
    // lists both scores.
    [Fact]
    public void AMatchIsCreatedJoinedPlayedAndRanked()
    {
        int step = 0;
        double at = 0;
        string[] ranked = null;
        string played = null;
        // A click on the window at a point: the mouse moves there, presses and lets go, one poll each.
        var mouse = new System.Collections.Generic.Queue<Func<bool>>();
        Func<int, int, bool> click = (x, y) =>
        {
            OptionsTests.Click(mouse, x, y);
            at = GameHost.Time;
            return true;
        };
        Online("host", "guest", guest =>
        {
            if (!OptionsTests.Send(mouse))
                return false;
            if (GameHost.CurrentMode == GameMode.RankingVs)
            {
                ranked = MultiplayerRoom2.Players.FindAll(p => p != null).ConvertAll(p => p.PlayerName + " " + p.Score).ToArray();
                played = BeatmapLibrary.SelectedBeatmapEntry.Title;
                return true;
            }
            if (step == 0)
                GameHost.ChangeMode(GameMode.Lobby);
            else if (step == 1 && GameHost.Time > 1000)
                click(712, 480);
            else if (step == 2 && GameHost.ActiveDialog is MatchCreateScreen && GameHost.Time > at + 1000)
            {
                // The dialog's password toggle shows the password box; a click in its middle
                // takes the typing, and Enter creates the match.
                OptionsTests.Click(mouse, ((ToggleButton)DialogField("match_checkpass")).Items[1]);
                at = GameHost.Time;
            }
            else if (step == 3 && GameHost.Time > at + 500)
            {
                OptionsTests.Click(mouse, ((TextBox2)DialogField("match_pass")).Sprites[0]);
                foreach (System.Windows.Forms.Keys key in new[] { System.Windows.Forms.Keys.P, System.Windows.Forms.Keys.W, System.Windows.Forms.Keys.Enter })
                    OptionsTests.Press(mouse, key);
            }
            else if (step == 4 && GameHost.CurrentMode == GameMode.MatchSetup && CurrentLobby.Room != null)
                Send(guest, RequestType.Osu_MatchJoin, new bMatchJoin(CurrentLobby.Room.matchId, "pw"));
            else if (step == 5 && CurrentLobby.Room.slotUsedCount == 2)
                click(848, 248);
            else if (step == 6 && GameHost.CurrentMode == GameMode.SelectMulti && GameHost.Time > at + 1000)
            {
                foreach (Microsoft.Xna.Framework.Input.Keys key in new[] { Microsoft.Xna.Framework.Input.Keys.B, Microsoft.Xna.Framework.Input.Keys.R, Microsoft.Xna.Framework.Input.Keys.A, Microsoft.Xna.Framework.Input.Keys.V, Microsoft.Xna.Framework.Input.Keys.O })
                    KeyboardHandler.OnKeyPressed.Raise(key, true);
                at = GameHost.Time;
            }
            else if ((step == 7 || step == 8) && GameHost.Time > at + 2000)
            {
                KeyboardHandler.OnKeyPressed.Raise(step == 7 ? Microsoft.Xna.Framework.Input.Keys.Down : Microsoft.Xna.Framework.Input.Keys.Enter, true);
                at = GameHost.Time;
            }
            else if (step == 9 && GameHost.CurrentMode == GameMode.MatchSetup && CurrentLobby.Room.beatmapName == "Bravo")
                click(848, 120);
            else if (step == 10 && GameHost.CurrentMode == GameMode.Play && GameplayTests.Time() > 0)
            {
                SongSelectionTests.Window("OnMouseMove", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 512, 384, 0));
                Send(guest, RequestType.Osu_MatchScoreUpdate, new bScoreFrame { count300 = 2, totalScore = 12345, maxCombo = 2, currentHp = 200 });
            }
            else if ((step == 11 || step == 12) && GameplayTests.Time() > 1970)
                SongSelectionTests.Window(step == 11 ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Z));
            else if (step == 13)
                Send(guest, RequestType.Osu_MatchComplete, new bInt(0));
            else
                return false;
            step++;
            return false;
        });

        Assert.Equal("Bravo", played);
        Assert.Equal(2, ranked.Length);
        Assert.Matches("^host [13]00$", ranked[0]);
        Assert.Equal("guest 12345", ranked[1]);
    }

    // A comment during an autoplay of an online beatmap (Bravo): a click on the comment button,
    // on the map target and in the text box (which holds the song), the text typed and Enter post
    // it to the web stand-in; the next autoplay of the beatmap fetches it and shows it at its
    // time, in the middle of the top lane for the middle third of its display.
    [Fact]
    public void ACommentPostedDuringPlayIsShownAtItsTimeWhenPlayedAgain()
    {
        int port = FreePort();
        Process server = Process.Start(Server(port));
        // The window's input events, one a frame.
        var input = new System.Collections.Generic.Queue<Func<bool>>();
        Func<bool> send = () => OptionsTests.Send(input);
        Func<object, string, object> field = (owner, name) => owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        Func<object> overlay = () => typeof(GameplayComponent).GetField("OverlayHost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameplayComponent.Instance);
        // A click where the sprite is drawn, once drawn.
        Func<Func<AnimatedSprite2>, Func<bool>> click = sprite => () =>
        {
            AnimatedSprite2 target = sprite();
            if (!target.isFinishedFlag)
                return false;
            OptionsTests.Click(input, target);
            return true;
        };
        Func<bool> type = () =>
        {
            foreach (System.Windows.Forms.Keys key in new[] { System.Windows.Forms.Keys.H, System.Windows.Forms.Keys.I, System.Windows.Forms.Keys.Enter })
                OptionsTests.Press(input, key);
            return true;
        };
        int postedAt = -1;
        TimedComment shown = null;
        Microsoft.Xna.Framework.Vector2 middle = Microsoft.Xna.Framework.Vector2.Zero;
        try
        {
            ConfigManager.ServerAddress = "127.0.0.1";
            ConfigManager.ServerPort = port;
            ConfigManager.Username = "commenter";
            ConfigManager.PasswordHash = "1a1dc91c907325c69271ddf0c944bc72";
            // Each game reads the configuration file at its start.
            ConfigManager.Save();
            GameplayTests.Play("Bravo", osu_common.PlayModes.Osu, osu_common.Mods.Autoplay,
                () => GameplayComponent.Instance != null && GameplayTests.Time() > 1500, click(() => (AnimatedSprite2)field(overlay(), "commentToggleButton")), send,
                click(() => ((ToggleButton)field(overlay(), "mapTargetButton")).Items[1]), send,
                click(() => ((TextBox2)field(overlay(), "commentInput")).Sprites[0]), send, type, send,
                () => ((TextBox2)field(overlay(), "commentInput")).Text == "Comment added :D" && (postedAt = (int)field(overlay(), "inputStartTime")) > 0);
            GameplayTests.Play("Bravo", osu_common.PlayModes.Osu, osu_common.Mods.Autoplay, () => GameplayComponent.Instance != null, () =>
            {
                var comments = (System.Collections.Generic.List<TimedComment>)field(overlay(), "comments");
                shown = comments.Count > 0 ? comments[0] : null;
                return shown != null && GameplayTests.Time() > shown.Time + 1000;
            }, () =>
            {
                middle = ((System.Collections.Generic.List<AnimatedSprite2>)field(overlay(), "commentSprites"))[0].Position;
                return true;
            });
        }
        finally
        {
            Offline(null, server);
            ConfigManager.Save();
        }

        Assert.True(postedAt > 1500);
        Assert.Equal(postedAt, shown.Time);
        Assert.Equal(osu.GameModes.Play.Components.CommentTargets.Map, shown.Target);
        // The box keeps the text it was made with when it takes the keyboard.
        Assert.Equal("Add Commenthi", shown.Message);
        Assert.Equal(new Microsoft.Xna.Framework.Vector2(GameHost.WindowWidth / 2, 80), middle);
    }

    // The online rankings list (a supporter's, set by the test itself: the server stand-in grants
    // no paid status) from the menu's D: the text typed is searched on the web stand-in, and the
    // list holds the archive of its folder that matches, with the set id and title of its name. A
    // click on its row opens its panel, whose first button downloads it: the downloads panel
    // tracks it until it ends, failed (its address is a hidden string, which the stand-in does
    // not serve).
    [Fact]
    public void TheRankingsListShowsTheSetsTheServerFindsForASearch()
    {
        string archive = Path.Combine(Path.GetTempPath(), "77 Searchtest - Delta.osz");
        File.WriteAllBytes(archive, new byte[100]);
        // The window's key events, one a poll.
        var keys = new System.Collections.Generic.Queue<Func<bool>>();
        string status = null;
        BeatmapSet[] found = null;
        DownloadEntry download = null;
        bool? succeeded = null;
        int ended = 0;
        try
        {
            Online("searcher", "lister", other =>
            {
                BanchoClient.UserPermissions |= osu_common.Permissions.Supporter;
                if (keys.Count > 0)
                    OptionsTests.Send(keys);
                else if (GameHost.CurrentMode == GameMode.Menu)
                    // The first-run question closes, the first key wakes the menu.
                    OptionsTests.Press(keys, GameHost.ActiveDialog != null ? System.Windows.Forms.Keys.Escape : System.Windows.Forms.Keys.D);
                else if (GameHost.CurrentMode == GameMode.OnlineSelection && status == null)
                {
                    foreach (char key in "SEARCHTEST")
                        OptionsTests.Press(keys, (System.Windows.Forms.Keys)key);
                    status = string.Empty;
                }
                else if (status != null && found == null)
                {
                    object screen = GameHost.RunningComponent;
                    status = ((TextSprite)typeof(MessageListScreen).GetField("statusText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen)).Text;
                    found = ((System.Collections.Generic.List<BeatmapSet>)typeof(MessageListScreen).GetField("results", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen)).ToArray();
                    // A click on the found set's row, once placed, opens its panel; the download
                    // it starts is tracked by the downloads panel.
                    TextButton row = found.Length == 0 ? null : (TextButton)typeof(BeatmapSet).GetField("row", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(found[0]);
                    if (row == null || !row.Buttons[0].isFinishedFlag)
                        found = null;
                    else
                    {
                        OptionsTests.Click(keys, row.Buttons[0]);
                        found[0].huh += delegate
                        {
                            download = NotificationOverlay.ActiveDownloads.Find(entry => entry.Source.SetId == 77);
                            download.OnComplete += ok => succeeded = ok;
                        };
                    }
                }
                else if (found != null && download == null)
                {
                    // The panel's first button, once drawn, downloads the set.
                    var panel = (System.Collections.Generic.List<AnimatedSprite2>)typeof(NotificationOverlay).GetField("Notifications", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                    AnimatedSprite2 button = NotificationOverlay.ActiveSet == null || panel == null ? null : panel.Find(sprite => sprite.Tag is TextButton);
                    if (button != null && button.isFinishedFlag && button.Opacity == 1)
                        OptionsTests.Click(keys, button);
                }
                // The stand-in answers 404: the download ends failed and leaves the overlay; its
                // row fades out.
                else if (download != null && !NotificationOverlay.ActiveDownloads.Contains(download))
                    return (ended = ended > 0 ? ended : GameHost.Time) + 4000 < GameHost.Time;
                return false;
            });
        }
        finally
        {
            File.Delete(archive);
            BanchoClient.UserPermissions = 0;
        }

        Assert.Equal("1 result found", status);
        Assert.Equal(77, found[0].SetId);
        Assert.Equal("Delta", found[0].Title);
        Assert.Equal(DownloadState.Completed, download.State);
        Assert.Equal(false, succeeded);
    }

    // The lines of a channel of the chat (none when it is not open).
    private static System.Collections.Generic.List<ColoredMessage> Lines(string channel)
    {
        ChatChannel found = ChatComponent.Channels.Find(c => c.Name == channel);
        return found == null ? new System.Collections.Generic.List<ColoredMessage>() : found.Messages;
    }
}
