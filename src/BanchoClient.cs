using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;

/// <summary>
/// The connection to the game's server: a thread of its own connects to the configured address
/// and port, logs in with the stored user name and password hash, reads the packets (type,
/// length, payload: see RequestType) and hands each one to the game's thread. It connects again
/// after a dropped connection, waiting longer after each failed attempt.
/// </summary>
internal static class BanchoClient
{
    internal delegate void GlobalEventHandler();

    /// <summary>
    /// Raised on the game's thread each time a login is accepted.
    /// </summary>
    internal static event GlobalEventHandler Connected;

    /// <summary>
    /// Raised on the game's thread when UserPermissions changes.
    /// </summary>
    internal static event GlobalEventHandler PermissionsChanged;

    /// <summary>
    /// The answer to a login, raised on the connection's thread. The sender is a bool, true when
    /// the login was accepted.
    /// </summary>
    internal static event EventHandler LoginResult;

    /// <summary>
    /// The online users, the local one among them; used on the game's thread only.
    /// </summary>
    internal static readonly List<UserPanel> Users = new List<UserPanel>();

    /// <summary>
    /// The users of Users that are in the game, by user id.
    /// </summary>
    internal static readonly Dictionary<int, UserPanel> UserIndex = new Dictionary<int, UserPanel>();

    /// <summary>
    /// The local user's permissions, from the server's presence of the local user.
    /// </summary>
    internal static Permissions UserPermissions;

    /// <summary>
    /// True once the server has offered a public channel; until then only the match chat works.
    /// </summary>
    internal static bool ChatAvailable;

    /// <summary>
    /// Connection attempts that failed in a row. The next one waits a second for each (at most
    /// 30); at 0 it is made at once.
    /// </summary>
    internal static volatile int FailedAttempts;

    /// <summary>
    /// Set when the server refused the stored login or the user logged out: no attempt is made
    /// until new credentials clear it.
    /// </summary>
    internal static volatile bool als;

    /// <summary>
    /// Set by the tag co-op room state; nothing reads it.
    /// </summary>
    internal static bool ale;

    private const int ConnectTimeout = 5000;

    private static readonly object sendLock = new object();
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    private static volatile bool isConnected;
    private static volatile bool dropRequested;
    private static TcpClient client;
    private static NetworkStream stream;
    private static long lastFailure;
    private static int localUserId;
    private static string sentUsername;
    private static string sentPasswordHash;

    static BanchoClient()
    {
        Thread thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Name = "BanchoClient";
        thread.Start();
    }

    /// <summary>
    /// True while logged in to the server.
    /// </summary>
    internal static bool IsConnected
    {
        get { return isConnected; }
    }

    private static string StoredUsername
    {
        get { return ConfigManager.Username; }
    }

    private static string StoredPasswordHash
    {
        get { return ConfigManager.PasswordHash; }
    }

    private static bool HasLogin
    {
        get { return !als && !string.IsNullOrEmpty(StoredUsername); }
    }

    /// <summary>
    /// True when a login is stored (connected or not). Otherwise the login dialog opens, and the
    /// answer is whether a login is stored once it closes.
    /// </summary>
    internal static bool CheckLogin()
    {
        if (HasLogin)
            return true;
        GameHost.Login();
        return HasLogin;
    }

    /// <summary>
    /// Logs out: tells the server and closes the connection. No attempt follows until new
    /// credentials are entered, and the permissions of the logged-out user are dropped.
    /// </summary>
    internal static void amd()
    {
        SendRequest(RequestType.Osu_Exit, null);
        als = true;
        alw(false);
        Schedule(() =>
        {
            UserPermissions = 0;
            PermissionsChanged?.Invoke();
        });
    }

    /// <summary>
    /// Drops the connection, or the attempt under way. With reconnectNow the next attempt is made
    /// at once; otherwise it counts as a failed attempt.
    /// </summary>
    internal static void alw(bool reconnectNow)
    {
        if (reconnectNow)
        {
            dropRequested = true;
            FailedAttempts = 0;
        }
        CloseConnection();
    }

    /// <summary>
    /// Sends a request to the server; dropped while not logged in. A null request sends the type
    /// alone.
    /// </summary>
    internal static void SendRequest(RequestType type, bSerializable request)
    {
        if (isConnected)
            Send(type, request);
    }

    internal static void SendIntRequest(RequestType type, int value)
    {
        SendRequest(type, new bInt(value));
    }

    /// <summary>
    /// Reports an error: written to the log and sent to the server.
    /// </summary>
    internal static void SendMessage(Exception error, string details)
    {
        string report = error + (string.IsNullOrEmpty(details) ? string.Empty : Environment.NewLine + details);
        Logger.Log(report);
        SendRequest(RequestType.Osu_ErrorReport, new bString(report));
    }

    /// <summary>
    /// Tells the server what the local user is doing, from the current mode and beatmap.
    /// </summary>
    internal static void UpdateStatus()
    {
        if (!isConnected)
            return;
        SendRequest(RequestType.Osu_SendUserStatus, CurrentStatus());
    }

    private static bStatusUpdate CurrentStatus()
    {
        bStatusUpdate update = new bStatusUpdate();
        switch (GameHost.CurrentMode)
        {
            case GameMode.Play:
                update.status = SpectatorManager.SpectatedUser != null ? bStatus.Watching : bStatus.Playing;
                break;
            case GameMode.Edit:
                update.status = bStatus.Editing;
                break;
            case GameMode.Lobby:
                update.status = bStatus.Lobby;
                break;
            case GameMode.MatchSetup:
                update.status = bStatus.Multiplayer;
                break;
            default:
                update.status = bStatus.Idle;
                break;
        }

        BeatmapEntry beatmap = BeatmapLibrary.SelectedBeatmapEntry;
        if (beatmap != null && update.status != bStatus.Idle)
        {
            update.statusText = beatmap.DisplayTitle + " [" + beatmap.Version + "]";
            update.beatmapChecksum = beatmap.Hash;
            update.beatmapId = beatmap.BeatmapId;
        }
        if (GameplayComponent.ActiveMods != null)
            update.currentMods = GameplayComponent.ActiveMods.EnabledMods;
        update.playMode = GameplayComponent.PlayMode2;
        return update;
    }

    /// <summary>
    /// Asks the server again for the stats of every listed user.
    /// </summary>
    internal static void RequestRefresh()
    {
        List<int> ids = new List<int>(Users.Count);
        foreach (UserPanel user in Users)
        {
            if (user.IsOsu)
                ids.Add(user.UserId);
        }
        SendRequest(RequestType.Osu_UserStatsRequest, new bListInt(ids));
    }

    internal static UserPanel GetUser(string name)
    {
        return Users.Find(user => string.Equals(user.Username, name, StringComparison.OrdinalIgnoreCase));
    }

    internal static UserPanel GetUserById(int userId)
    {
        UserPanel user;
        UserIndex.TryGetValue(userId, out user);
        return user;
    }

    internal static void AddUser(UserPanel user)
    {
        Users.Add(user);
        if (user.IsOsu)
            UserIndex[user.UserId] = user;
    }

    internal static void RemoveUser(UserPanel user)
    {
        Users.Remove(user);
        UserPanel indexed;
        if (UserIndex.TryGetValue(user.UserId, out indexed) && indexed == user)
            UserIndex.Remove(user.UserId);
    }

    /// <summary>
    /// The connection's thread: waits for a stored login, connects, reads until the connection
    /// ends, and starts over.
    /// </summary>
    private static void Run()
    {
        while (true)
        {
            if (!HasLogin || clock.ElapsedMilliseconds - lastFailure < Math.Min(30, FailedAttempts) * 1000L)
            {
                Thread.Sleep(100);
                continue;
            }

            dropRequested = false;
            try
            {
                Connect();
                ReadPackets();
            }
            catch (Exception e)
            {
                if (!dropRequested && !als)
                    Logger.Log("Server connection ended: " + e.Message);
            }

            bool wasConnected = isConnected;
            isConnected = false;
            CloseConnection();
            if (!dropRequested)
            {
                FailedAttempts++;
                lastFailure = clock.ElapsedMilliseconds;
            }
            if (wasConnected)
                Schedule(OnDisconnected);
        }
    }

    private static void Connect()
    {
        sentUsername = StoredUsername;
        sentPasswordHash = StoredPasswordHash;

        TcpClient connection = new TcpClient();
        lock (sendLock)
            client = connection;
        IAsyncResult attempt = connection.BeginConnect(ConfigManager.ServerAddress, ConfigManager.ServerPort, null, null);
        if (!attempt.AsyncWaitHandle.WaitOne(ConnectTimeout))
            throw new TimeoutException("No answer from " + ConfigManager.ServerAddress + ":" + ConfigManager.ServerPort + ".");
        connection.EndConnect(attempt);
        connection.NoDelay = true;
        lock (sendLock)
        {
            if (client != connection)
                throw new IOException("The connection was dropped.");
            stream = connection.GetStream();
        }
        Send(RequestType.Osu_Login, new bLoginRequest(sentUsername, sentPasswordHash));
    }

    private static void CloseConnection()
    {
        lock (sendLock)
        {
            if (client != null)
                client.Close();
            client = null;
            stream = null;
        }
    }

    private static void Send(RequestType type, bSerializable request)
    {
        MemoryStream payload = new MemoryStream();
        if (request != null)
        {
            SerializationWriter payloadWriter = new SerializationWriter(payload);
            request.WriteToStream(payloadWriter);
            payloadWriter.Flush();
        }

        MemoryStream packet = new MemoryStream((int)payload.Length + 6);
        SerializationWriter writer = new SerializationWriter(packet);
        writer.Write((ushort)type);
        writer.Write((int)payload.Length);
        writer.Flush();
        payload.WriteTo(packet);

        lock (sendLock)
        {
            if (stream == null)
                return;
            try
            {
                packet.WriteTo(stream);
            }
            catch (Exception e)
            {
                // The reading thread sees the closed connection and starts over.
                Logger.Log("Sending to the server failed: " + e.Message);
                client.Close();
            }
        }
    }

    /// <summary>
    /// Reads packets until the connection ends, or until other credentials are stored (the login
    /// dialog): then it returns, and the next attempt logs in with them at once.
    /// </summary>
    private static void ReadPackets()
    {
        SerializationReader reader;
        Socket socket;
        lock (sendLock)
        {
            if (stream == null)
                throw new IOException("The connection was dropped.");
            reader = new SerializationReader(stream);
            socket = client.Client;
        }

        while (true)
        {
            while (!socket.Poll(100000, SelectMode.SelectRead))
            {
                if (!LoginChanged())
                    continue;
                // The dialog stores the hash and the name one after the other: both are in place
                // a moment later.
                Thread.Sleep(100);
                if (LoginChanged())
                {
                    dropRequested = true;
                    FailedAttempts = 0;
                    return;
                }
            }
            RequestType type = (RequestType)reader.ReadUInt16();
            int length = reader.ReadInt32();
            byte[] payload = reader.ReadBytes(length);
            if (payload.Length != length)
                throw new EndOfStreamException();
            Dispatch(type, payload);
        }
    }

    private static bool LoginChanged()
    {
        return StoredUsername != sentUsername || StoredPasswordHash != sentPasswordHash;
    }

    /// <summary>
    /// Reads a packet on the connection's thread and hands it to the game's thread.
    /// </summary>
    private static void Dispatch(RequestType type, byte[] payload)
    {
        MemoryStream data = new MemoryStream(payload, false);
        SerializationReader sr = new SerializationReader(data);
        switch (type)
        {
            case RequestType.Bancho_LoginReply:
                HandleLoginReply(new bInt(sr).value);
                break;
            case RequestType.Bancho_Announce:
                string announcement = new bString(sr).value;
                Schedule(() => NotificationManager.ShowMessage(announcement, 3000));
                break;
            case RequestType.Bancho_SendMessage:
                bMessage message = new bMessage(sr);
                Schedule(() => ChatComponent.EnqueueChatMessage(message, false));
                break;
            case RequestType.Bancho_UserPresence:
                bUserPresence presence = new bUserPresence(sr);
                Schedule(() => HandlePresence(presence));
                break;
            case RequestType.Bancho_UserStats:
                bUserStats stats = new bUserStats(sr);
                Schedule(() => ChatComponent.HandleUserStats(stats));
                break;
            case RequestType.Bancho_UserQuit:
                int quitId = new bInt(sr).value;
                Schedule(() => ChatComponent.QueueInvoke(quitId));
                break;
            case RequestType.Bancho_FriendsList:
                bListInt friends = new bListInt(sr);
                Schedule(() => ChatComponent.AddBlockedIds(friends.list));
                break;
            case RequestType.Bancho_ChannelAvailable:
            case RequestType.Bancho_ChannelAvailableAutojoin:
                ChatChannel channel = new ChatChannel(data);
                bool autojoin = type == RequestType.Bancho_ChannelAvailableAutojoin;
                Schedule(() =>
                {
                    ChatAvailable = true;
                    ChatComponent.RegisterChannel(channel, false, autojoin);
                });
                break;
            case RequestType.Bancho_ChannelJoinSuccess:
                string channelName = new bString(sr).value;
                Schedule(() => HandleChannelJoined(channelName));
                break;
            case RequestType.Bancho_SpectatorJoined:
                int spectatorId = new bInt(sr).value;
                Schedule(() => HandleSpectator(spectatorId, true));
                break;
            case RequestType.Bancho_SpectatorLeft:
                int leftId = new bInt(sr).value;
                Schedule(() => HandleSpectator(leftId, false));
                break;
            case RequestType.Bancho_FellowSpectatorJoined:
                int fellowId = new bInt(sr).value;
                Schedule(() => HandleFellowSpectator(fellowId, true));
                break;
            case RequestType.Bancho_FellowSpectatorLeft:
                int fellowLeftId = new bInt(sr).value;
                Schedule(() => HandleFellowSpectator(fellowLeftId, false));
                break;
            case RequestType.Bancho_SpectateFrames:
                bReplayFrameBundle bundle = new bReplayFrameBundle(sr);
                Schedule(() => SpectatorManager.HandleReplayBundle(bundle));
                break;
            case RequestType.Bancho_MatchUpdate:
                // A match is read on the game's thread: its players are looked up in Users.
                Schedule(() => MultiplayerLobbyComponent.UpdateMatch(new MatchCreateRequest(data)));
                break;
            case RequestType.Bancho_MatchDisband:
                int disbandedId = new bInt(sr).value;
                Schedule(() => MultiplayerLobbyComponent.RemoveMatch(disbandedId));
                break;
            case RequestType.Bancho_MatchJoinSuccess:
                Schedule(() =>
                {
                    CurrentLobby.Room = new MatchCreateRequest(data);
                    MultiplayerLobbyComponent.BeginMatchSetup();
                });
                break;
            case RequestType.Bancho_MatchJoinFail:
                Schedule(MultiplayerLobbyComponent.ResetMatchState);
                break;
            case RequestType.Bancho_MatchStart:
                Schedule(() => CurrentLobby.StartGame(new MatchCreateRequest(data)));
                break;
            case RequestType.Bancho_MatchScoreUpdate:
                bScoreFrame scoreFrame = new bScoreFrame(sr);
                Schedule(() => MultiplayerRoom2.HandleScoreFrame(scoreFrame));
                break;
            // Bancho_MatchComplete has no handler in the game: each player's ranking shows once
            // their own map ends. Like unknown types, it is dropped.
        }
    }

    /// <summary>
    /// Runs a packet's handling on the game's thread. A packet the game cannot take (such as a
    /// match naming a user not listed yet) is logged and dropped.
    /// </summary>
    private static void Schedule(VoidDelegate task)
    {
        GameHost.Scheduler.Add(delegate
        {
            try
            {
                task();
            }
            catch (Exception e)
            {
                Logger.Log("A server packet could not be handled: " + e);
            }
        });
    }

    private static void HandleLoginReply(int userId)
    {
        if (userId < 0)
        {
            als = true;
            Logger.Log("The server refused the login of " + sentUsername + ".");
            LoginResult?.Invoke(false, EventArgs.Empty);
            throw new IOException("The server refused the login.");
        }

        localUserId = userId;
        FailedAttempts = 0;
        isConnected = true;
        LoginResult?.Invoke(true, EventArgs.Empty);
        Schedule(OnLoggedIn);
    }

    /// <summary>
    /// The local user joins the user list under its id, so the server's presence and stats for it
    /// update the local panel.
    /// </summary>
    private static void OnLoggedIn()
    {
        UserPanel local = GameHost.LocalUser;
        local.UserId = localUserId;
        local.IsOsu = true;
        if (GetUserById(localUserId) == null)
            AddUser(local);
        Connected?.Invoke();
        UpdateStatus();
    }

    private static void OnDisconnected()
    {
        ChatAvailable = false;
        ChatComponent.ClearUserList();
        foreach (ChatChannel channel in ChatComponent.Channels)
            channel.ClearJoinState();
        lock (SpectatorManager.Spectators)
            SpectatorManager.Spectators.Clear();
        SpectatorManager.IsSpectating = false;
        SpectatorManager.FellowSpectators.Clear();
    }

    private static void HandlePresence(bUserPresence presence)
    {
        if (presence.userId == localUserId && presence.permission != UserPermissions)
        {
            UserPermissions = presence.permission;
            PermissionsChanged?.Invoke();
        }
        ChatComponent.HandleUserPresence(presence);
    }

    private static void HandleChannelJoined(string name)
    {
        ChatChannel channel = ChatComponent.Channels.Find(c => c.Name == name);
        if (channel != null)
            channel.NotifyJoined();
        else
            ChatComponent.GetOrCreateChannel(name, true, false);
    }

    /// <summary>
    /// A user starts or stops watching the local user. Frames are sent while anyone watches.
    /// </summary>
    private static void HandleSpectator(int userId, bool joined)
    {
        UserPanel user = GetUserById(userId);
        if (user == null)
            return;
        lock (SpectatorManager.Spectators)
        {
            if (joined && !SpectatorManager.Spectators.Contains(user))
                SpectatorManager.Spectators.Add(user);
            else if (!joined)
                SpectatorManager.Spectators.Remove(user);
            SpectatorManager.IsSpectating = SpectatorManager.Spectators.Count > 0;
        }
    }

    /// <summary>
    /// Another user starts or stops watching the player the local user watches.
    /// </summary>
    private static void HandleFellowSpectator(int userId, bool joined)
    {
        UserPanel user = GetUserById(userId);
        if (user == null)
            return;
        if (joined && !SpectatorManager.FellowSpectators.Contains(user))
            SpectatorManager.FellowSpectators.Add(user);
        else if (!joined)
            SpectatorManager.FellowSpectators.Remove(user);
    }

    /// <summary>
    /// Closes the splash window once the game is up (and on every way out of it).
    /// </summary>
    internal static void CloseSplash()
    {
        MainForm splash = MainForm.Instance;
        if (splash != null)
            splash.CloseFromAnyThread();
    }
}
