namespace osu_common.Bancho.Requests
{
    /// <summary>
    /// Packet types that the client sends to the server. The values are the packet type numbers
    /// on the wire.
    /// </summary>
    internal enum RequestType
    {
        Osu_SendIrcMessage = 1,
        Osu_SendIrcMessagePrivate = 2,
        Osu_SetIrcAwayMessage = 3,
        Osu_ChannelJoin = 4,
        Osu_ChannelLeave = 5,
        Osu_RequestStatusUpdate = 6,
        Osu_UserStatsRequest = 7,
        Osu_ReceiveUpdates = 8,
        Osu_FriendAdd = 9,
        Osu_FriendRemove = 10,
        Osu_StartSpectating = 11,
        Osu_StopSpectating = 12,
        Osu_SpectateFrames = 13,
        Osu_CantSpectate = 14,
        Osu_LobbyJoin = 15,
        Osu_LobbyPart = 16,
        Osu_MatchCreate = 17,
        Osu_MatchJoin = 18,
        Osu_MatchComplete = 19,
        Osu_BeatmapInfoRequest = 20
    }
}
