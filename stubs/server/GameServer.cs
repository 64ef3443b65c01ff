/*
 * Keeps chat, presence, spectating and multiplayer state in memory for clients connected over TCP
 * on the loopback address. Serve reads each frame and passes it to Handle. Handle accepts nothing
 * but a login until the session has a user id. After that it dispatches by request type to
 * helpers, which change the shared sessions, channels, lobby and matches tables and answer through
 * Packet and Send. A logged-in session that was not replaced by a newer login ends in Drop. Drop
 * runs Leave to detach the session from watching, channels, the lobby and its match, then sends a
 * quit packet to each remaining session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;

/// <summary>
/// The game server: one thread per connection reads packets (type UInt16, length Int32, payload);
/// all state changes happen under one lock.
/// </summary>
internal class GameServer
{
    /// <summary>
    /// The MD5 string of an empty password, which is refused.
    /// </summary>
    private const string EmptyPasswordHash = "d47674ac2c7e54972b55dccb0338e717";

    private const string MatchChannel = "#multiplayer";

    /// <summary>
    /// The first is the channel every user is put in at login: the one the client's chat opens on
    /// (its name is a hidden string, so it is named as the hidden-string stand-in gives it).
    /// </summary>
    private static readonly string[] PublicChannels = { "#-816351357", "#lobby" };

    private readonly object sync = new object();
    private readonly List<Session> sessions = new List<Session>();
    private readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, int> userIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, List<int>> friends = new Dictionary<int, List<int>>();
    private readonly Dictionary<string, List<Session>> channels = new Dictionary<string, List<Session>>();
    private readonly List<Session> lobby = new List<Session>();
    private readonly Dictionary<int, bMatch> matches = new Dictionary<int, bMatch>();
    private int nextUserId = 1;
    private int nextMatchId = 1;

    private class Session
    {
        internal TcpClient Client;
        internal NetworkStream Stream;
        internal readonly object SendLock = new object();
        internal int UserId = -1;
        internal string Name;
        internal bool Replaced;
        internal bStatusUpdate Status = new bStatusUpdate();
        internal string AwayMessage;
        internal bReceiveUpdates Updates = bReceiveUpdates.All;
        internal Session Watching;
        internal readonly List<Session> Spectators = new List<Session>();
        internal bMatch Match;
    }

    internal void Start(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Thread accept = new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                Thread reader = new Thread(() => Serve(client));
                reader.IsBackground = true;
                reader.Start();
            }
        });
        accept.IsBackground = true;
        accept.Start();
    }

    private void Serve(TcpClient client)
    {
        Session session = new Session { Client = client, Stream = client.GetStream() };
        try
        {
            SerializationReader reader = new SerializationReader(session.Stream);
            while (true)
            {
                RequestType type = (RequestType)reader.ReadUInt16();
                int length = reader.ReadInt32();
                byte[] payload = reader.ReadBytes(length);
                if (payload.Length != length)
                    break;
                lock (sync)
                    Handle(session, type, payload);
            }
        }
        catch (Exception e)
        {
            if (!(e is IOException || e is ObjectDisposedException || e is EndOfStreamException))
                Program.Log("Connection of " + (session.Name ?? "a client") + " failed: " + e);
        }
        lock (sync)
            Drop(session);
    }

    private void Handle(Session s, RequestType type, byte[] payload)
    {
        SerializationReader sr = new SerializationReader(new MemoryStream(payload, false));
        if (s.UserId < 0)
        {
            if (type == RequestType.Osu_Login)
                Login(s, new bLoginRequest(sr));
            return;
        }

        switch (type)
        {
            case RequestType.Osu_Exit:
                s.Client.Close();
                break;
            case RequestType.Osu_SendIrcMessage:
                SendChannelMessage(s, new bMessage(sr));
                break;
            case RequestType.Osu_SendIrcMessagePrivate:
                SendPrivateMessage(s, new bMessage(sr));
                break;
            case RequestType.Osu_SetIrcAwayMessage:
                string away = new bMessage(sr).message;
                s.AwayMessage = string.IsNullOrEmpty(away) ? null : away;
                break;
            case RequestType.Osu_ChannelJoin:
                string joined = new bString(sr).value;
                if (joined.StartsWith("#") && !Members(joined).Contains(s))
                    Members(joined).Add(s);
                // A name without '#' is a private chat, which needs no membership.
                Send(s, RequestType.Bancho_ChannelJoinSuccess, new bString(joined));
                break;
            case RequestType.Osu_ChannelLeave:
                Members(new bString(sr).value).Remove(s);
                break;
            case RequestType.Osu_RequestStatusUpdate:
                Send(s, RequestType.Bancho_UserStats, Stats(s));
                break;
            case RequestType.Osu_UserStatsRequest:
                foreach (int id in new bListInt(sr).list)
                {
                    Session user = sessions.Find(other => other.UserId == id);
                    if (user != null)
                        Send(s, RequestType.Bancho_UserStats, Stats(user));
                }
                break;
            case RequestType.Osu_ReceiveUpdates:
                s.Updates = (bReceiveUpdates)new bInt(sr).value;
                break;
            case RequestType.Osu_FriendAdd:
                int added = new bInt(sr).value;
                if (!Friends(s.UserId).Contains(added))
                    Friends(s.UserId).Add(added);
                break;
            case RequestType.Osu_FriendRemove:
                Friends(s.UserId).Remove(new bInt(sr).value);
                break;
            case RequestType.Osu_SendUserStatus:
                s.Status = new bStatusUpdate(sr);
                bUserStats stats = Stats(s);
                foreach (Session other in sessions)
                {
                    if (other == s || other.Updates == bReceiveUpdates.All || other.Updates == bReceiveUpdates.Friends && Friends(other.UserId).Contains(s.UserId))
                        Send(other, RequestType.Bancho_UserStats, stats);
                }
                break;
            case RequestType.Osu_ErrorReport:
                Program.Log("Error report from " + s.Name + ": " + new bString(sr).value);
                break;
            case RequestType.Osu_StartSpectating:
                int hostId = new bInt(sr).value;
                StartWatching(s, sessions.Find(other => other.UserId == hostId));
                break;
            case RequestType.Osu_StopSpectating:
                StopWatching(s);
                break;
            case RequestType.Osu_SpectateFrames:
                byte[] frames = Packet(RequestType.Bancho_SpectateFrames, payload);
                foreach (Session spectator in s.Spectators)
                    Send(spectator, frames);
                break;
            case RequestType.Osu_LobbyJoin:
                if (!lobby.Contains(s))
                    lobby.Add(s);
                foreach (bMatch match in matches.Values)
                    Send(s, MatchPacket(RequestType.Bancho_MatchUpdate, match, match == s.Match));
                break;
            case RequestType.Osu_LobbyPart:
                lobby.Remove(s);
                break;
            case RequestType.Osu_MatchCreate:
                CreateMatch(s, new bMatch(new MemoryStream(payload, false)));
                break;
            case RequestType.Osu_MatchJoin:
                JoinMatch(s, new bMatchJoin(sr));
                break;
            case RequestType.Osu_MatchPart:
                LeaveMatch(s);
                break;
            case RequestType.Osu_MatchChangeSlot:
                ChangeSlot(s, new bInt(sr).value);
                break;
            case RequestType.Osu_MatchChangeSettings:
                ChangeSettings(s, new bMatch(new MemoryStream(payload, false)));
                break;
            case RequestType.Osu_MatchStart:
                StartMatch(s);
                break;
            case RequestType.Osu_MatchScoreUpdate:
                RelayScore(s, new bScoreFrame(sr));
                break;
            case RequestType.Osu_MatchComplete:
                CompletePlayer(s);
                break;
            // Osu_CantSpectate and Osu_BeatmapInfoRequest get no answer: the game has no handler
            // for one.
        }
    }

    private void Login(Session s, bLoginRequest login)
    {
        string name = login.username == null ? string.Empty : login.username.Trim();
        string knownHash;
        bool refused = name.Length == 0 || string.IsNullOrEmpty(login.passwordHash) || login.passwordHash == EmptyPasswordHash ||
                       passwords.TryGetValue(name, out knownHash) && knownHash != login.passwordHash;
        if (refused)
        {
            Program.Log("Refused login of \"" + name + "\".");
            Send(s, RequestType.Bancho_LoginReply, new bInt(-1));
            s.Client.Close();
            return;
        }

        passwords[name] = login.passwordHash;
        int id;
        if (!userIds.TryGetValue(name, out id))
            userIds[name] = id = nextUserId++;

        // A second login of the same user replaces the first connection.
        Session previous = sessions.Find(other => other.UserId == id);
        if (previous != null)
        {
            previous.Replaced = true;
            Leave(previous);
            previous.Client.Close();
        }

        s.UserId = id;
        s.Name = name;
        sessions.Add(s);
        Program.Log(name + " logged in as user " + id + ".");

        Send(s, RequestType.Bancho_LoginReply, new bInt(id));
        Send(s, RequestType.Bancho_Announce, new bString("Welcome, " + name + "."));
        foreach (Session other in sessions)
            Send(s, RequestType.Bancho_UserPresence, Presence(other));
        Send(s, RequestType.Bancho_UserStats, Stats(s));
        Send(s, RequestType.Bancho_FriendsList, new bListInt(new List<int>(Friends(id))));
        Members(PublicChannels[0]).Add(s);
        Send(s, RequestType.Bancho_ChannelAvailableAutojoin, new bChannel { Name = PublicChannels[0] });
        for (int i = 1; i < PublicChannels.Length; i++)
            Send(s, RequestType.Bancho_ChannelAvailable, new bChannel { Name = PublicChannels[i] });

        byte[] presence = Packet(RequestType.Bancho_UserPresence, Presence(s));
        foreach (Session other in sessions)
        {
            if (other != s)
                Send(other, presence);
        }
    }

    /// <summary>
    /// Ends a connection: the user leaves everything and the others learn that it quit.
    /// </summary>
    private void Drop(Session s)
    {
        s.Client.Close();
        if (s.UserId < 0 || s.Replaced || !sessions.Contains(s))
            return;
        Leave(s);
        sessions.Remove(s);
        Program.Log(s.Name + " left.");
        byte[] quit = Packet(RequestType.Bancho_UserQuit, new bInt(s.UserId));
        foreach (Session other in sessions)
            Send(other, quit);
    }

    private void Leave(Session s)
    {
        StopWatching(s);
        foreach (Session spectator in s.Spectators)
            spectator.Watching = null;
        s.Spectators.Clear();
        foreach (List<Session> members in channels.Values)
            members.Remove(s);
        lobby.Remove(s);
        LeaveMatch(s);
        sessions.Remove(s);
    }

    private void SendChannelMessage(Session s, bMessage message)
    {
        message.sendingClient = s.Name;
        List<Session> receivers;
        if (message.target == MatchChannel)
            receivers = s.Match == null ? new List<Session>() : MatchMembers(s.Match);
        else
            receivers = Members(message.target);
        byte[] packet = Packet(RequestType.Bancho_SendMessage, message);
        foreach (Session receiver in receivers)
        {
            if (receiver != s)
                Send(receiver, packet);
        }
    }

    private void SendPrivateMessage(Session s, bMessage message)
    {
        Session receiver = sessions.Find(other => string.Equals(other.Name, message.target, StringComparison.OrdinalIgnoreCase));
        if (receiver == null)
            return;
        message.sendingClient = s.Name;
        message.target = receiver.Name;
        Send(receiver, RequestType.Bancho_SendMessage, message);
        if (receiver.AwayMessage != null)
            Send(s, RequestType.Bancho_SendMessage, new bMessage(receiver.Name, s.Name, receiver.AwayMessage));
    }

    private void StartWatching(Session s, Session host)
    {
        if (host == null || host == s)
            return;
        StopWatching(s);
        Send(host, RequestType.Bancho_SpectatorJoined, new bInt(s.UserId));
        byte[] fellow = Packet(RequestType.Bancho_FellowSpectatorJoined, new bInt(s.UserId));
        foreach (Session spectator in host.Spectators)
        {
            Send(spectator, fellow);
            Send(s, RequestType.Bancho_FellowSpectatorJoined, new bInt(spectator.UserId));
        }
        host.Spectators.Add(s);
        s.Watching = host;
        Program.Log(s.Name + " watches " + host.Name + ".");
    }

    private void StopWatching(Session s)
    {
        Session host = s.Watching;
        if (host == null)
            return;
        s.Watching = null;
        host.Spectators.Remove(s);
        Send(host, RequestType.Bancho_SpectatorLeft, new bInt(s.UserId));
        byte[] fellow = Packet(RequestType.Bancho_FellowSpectatorLeft, new bInt(s.UserId));
        foreach (Session spectator in host.Spectators)
            Send(spectator, fellow);
    }

    private void CreateMatch(Session s, bMatch match)
    {
        LeaveMatch(s);
        match.matchId = nextMatchId++;
        match.hostId = s.UserId;
        match.inProgress = false;
        for (int i = 0; i < match.slotId.Length; i++)
            match.slotId[i] = -1;
        if (!TakeSlot(s, match))
        {
            Send(s, RequestType.Bancho_MatchJoinFail, null);
            return;
        }
        matches[match.matchId] = match;
        Program.Log(s.Name + " created match " + match.matchId + " \"" + match.gameName + "\".");
        Send(s, MatchPacket(RequestType.Bancho_MatchJoinSuccess, match, true));
        BroadcastMatch(match);
    }

    private void JoinMatch(Session s, bMatchJoin join)
    {
        bMatch match;
        bool refused = !matches.TryGetValue(join.matchId, out match) || match.inProgress || s.Match == match ||
                       match.gamePassword != null && match.gamePassword != join.password;
        if (!refused)
        {
            LeaveMatch(s);
            refused = !TakeSlot(s, match);
        }
        if (refused)
        {
            Send(s, RequestType.Bancho_MatchJoinFail, null);
            return;
        }
        Send(s, MatchPacket(RequestType.Bancho_MatchJoinSuccess, match, true));
        BroadcastMatch(match);
    }

    /// <summary>
    /// Puts the user in the first open and empty slot.
    /// </summary>
    private static bool TakeSlot(Session s, bMatch match)
    {
        for (int i = 0; i < match.slotId.Length; i++)
        {
            if ((match.slotStatus[i] & SlotStatus.Open) != 0 && match.slotId[i] < 0)
            {
                // A taken slot is neither open nor locked.
                match.slotStatus[i] = 0;
                match.slotId[i] = s.UserId;
                s.Match = match;
                return true;
            }
        }
        return false;
    }

    private void LeaveMatch(Session s)
    {
        bMatch match = s.Match;
        if (match == null)
            return;
        s.Match = null;
        int slot = Array.IndexOf(match.slotId, s.UserId);
        if (slot >= 0)
        {
            match.slotId[slot] = -1;
            match.slotStatus[slot] = SlotStatus.Open;
        }

        if (match.slotUsedCount == 0)
        {
            matches.Remove(match.matchId);
            byte[] disband = Packet(RequestType.Bancho_MatchDisband, new bInt(match.matchId));
            foreach (Session other in lobby)
                Send(other, disband);
            return;
        }
        if (match.hostId == s.UserId)
            match.hostId = Array.Find(match.slotId, id => id >= 0);
        if (match.inProgress)
            CompleteIfDone(match);
        BroadcastMatch(match);
    }

    private void ChangeSlot(Session s, int slot)
    {
        bMatch match = s.Match;
        if (match == null || match.inProgress || slot < 0 || slot >= match.slotId.Length ||
            (match.slotStatus[slot] & SlotStatus.Open) == 0 || match.slotId[slot] >= 0)
            return;
        int from = Array.IndexOf(match.slotId, s.UserId);
        match.slotId[from] = -1;
        match.slotStatus[from] = SlotStatus.Open;
        match.slotId[slot] = s.UserId;
        match.slotStatus[slot] = 0;
        BroadcastMatch(match);
    }

    private void ChangeSettings(Session s, bMatch settings)
    {
        bMatch match = s.Match;
        if (match == null || match.hostId != s.UserId || match.inProgress)
            return;
        match.gameName = settings.gameName;
        match.gamePassword = settings.gamePassword;
        match.beatmapName = settings.beatmapName;
        match.beatmapId = settings.beatmapId;
        match.beatmapChecksum = settings.beatmapChecksum;
        match.activeMods = settings.activeMods;
        match.playMode = settings.playMode;
        match.matchType = settings.matchType;
        match.matchScoringType = settings.matchScoringType;
        match.matchTeamType = settings.matchTeamType;
        match.slotTeam = settings.slotTeam;
        BroadcastMatch(match);
    }

    private void StartMatch(Session s)
    {
        bMatch match = s.Match;
        if (match == null || match.hostId != s.UserId || match.inProgress)
            return;
        match.inProgress = true;
        for (int i = 0; i < match.slotId.Length; i++)
        {
            if (match.slotId[i] >= 0)
                match.slotStatus[i] |= SlotStatus.Playing;
        }
        Program.Log("Match " + match.matchId + " started.");
        byte[] start = MatchPacket(RequestType.Bancho_MatchStart, match, true);
        foreach (Session member in MatchMembers(match))
            Send(member, start);
        BroadcastMatch(match);
    }

    private void RelayScore(Session s, bScoreFrame frame)
    {
        bMatch match = s.Match;
        if (match == null || !match.inProgress)
            return;
        frame.id = (byte)Array.IndexOf(match.slotId, s.UserId);
        byte[] packet = Packet(RequestType.Bancho_MatchScoreUpdate, frame);
        foreach (Session member in MatchMembers(match))
        {
            if (member != s)
                Send(member, packet);
        }
    }

    private void CompletePlayer(Session s)
    {
        bMatch match = s.Match;
        if (match == null || !match.inProgress)
            return;
        match.slotStatus[Array.IndexOf(match.slotId, s.UserId)] &= ~SlotStatus.Playing;
        CompleteIfDone(match);
        BroadcastMatch(match);
    }

    /// <summary>
    /// Ends the play of a match once none of its players still plays.
    /// </summary>
    private void CompleteIfDone(bMatch match)
    {
        if (Array.Exists(match.slotStatus, status => (status & SlotStatus.Playing) != 0))
            return;
        match.inProgress = false;
        Program.Log("Match " + match.matchId + " complete.");
        foreach (Session member in MatchMembers(match))
            Send(member, RequestType.Bancho_MatchComplete, null);
    }

    /// <summary>
    /// Sends a match's state to the lobby and to its players; only the players see its password.
    /// </summary>
    private void BroadcastMatch(bMatch match)
    {
        List<Session> members = MatchMembers(match);
        byte[] open = MatchPacket(RequestType.Bancho_MatchUpdate, match, false);
        byte[] full = MatchPacket(RequestType.Bancho_MatchUpdate, match, true);
        foreach (Session member in members)
            Send(member, full);
        foreach (Session other in lobby)
        {
            if (!members.Contains(other))
                Send(other, open);
        }
    }

    private List<Session> MatchMembers(bMatch match)
    {
        return sessions.FindAll(s => s.Match == match);
    }

    private List<Session> Members(string channel)
    {
        List<Session> members;
        if (!channels.TryGetValue(channel ?? string.Empty, out members))
            channels[channel ?? string.Empty] = members = new List<Session>();
        return members;
    }

    private List<int> Friends(int userId)
    {
        List<int> list;
        if (!friends.TryGetValue(userId, out list))
            friends[userId] = list = new List<int>();
        return list;
    }

    private static bUserPresence Presence(Session s)
    {
        return new bUserPresence
        {
            userId = s.UserId,
            isOsu = true,
            username = s.Name,
            avatarExtension = AvatarExtension.None,
            rank = s.UserId,
            playMode = s.Status.playMode
        };
    }

    private static bUserStats Stats(Session s)
    {
        return new bUserStats
        {
            userId = s.UserId,
            status = s.Status,
            rank = s.UserId
        };
    }

    private static byte[] MatchPacket(RequestType type, bMatch match, bool withPassword)
    {
        match.SendPassword = withPassword;
        return Packet(type, match);
    }

    private static byte[] Packet(RequestType type, bSerializable payload)
    {
        MemoryStream body = new MemoryStream();
        if (payload != null)
        {
            SerializationWriter writer = new SerializationWriter(body);
            payload.WriteToStream(writer);
            writer.Flush();
        }
        return Packet(type, body.ToArray());
    }

    private static byte[] Packet(RequestType type, byte[] payload)
    {
        MemoryStream packet = new MemoryStream(payload.Length + 6);
        SerializationWriter writer = new SerializationWriter(packet);
        writer.Write((ushort)type);
        writer.Write(payload.Length);
        writer.Write(payload, 0, payload.Length);
        writer.Flush();
        return packet.ToArray();
    }

    private static void Send(Session to, RequestType type, bSerializable payload)
    {
        Send(to, Packet(type, payload));
    }

    private static void Send(Session to, byte[] packet)
    {
        lock (to.SendLock)
        {
            try
            {
                to.Stream.Write(packet, 0, packet.Length);
            }
            catch (Exception)
            {
                // The connection's own thread sees it closed and drops the user.
                to.Client.Close();
            }
        }
    }
}
