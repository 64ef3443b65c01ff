namespace osu_common.Bancho.Requests
{
    /// <summary>
    /// Packet types, the numbers on the wire. A packet is its type (UInt16), the length of its
    /// payload (Int32) and the payload as the object written by SerializationWriter (none for a
    /// request sent with no object). Osu_ values go from the client to the server, Bancho_ values
    /// from the server to the client; the comment after a value names its payload.
    /// </summary>
    internal enum RequestType
    {
        Osu_SendIrcMessage = 1, // bMessage to a channel
        Osu_SendIrcMessagePrivate = 2, // bMessage to a user
        Osu_SetIrcAwayMessage = 3, // bMessage, the away text (empty or null: back)
        Osu_ChannelJoin = 4, // bString
        Osu_ChannelLeave = 5, // bString
        Osu_RequestStatusUpdate = 6, // none: the server sends the sender's own stats
        Osu_UserStatsRequest = 7, // bListInt of user ids
        Osu_ReceiveUpdates = 8, // bInt, a bReceiveUpdates value
        Osu_FriendAdd = 9, // bInt
        Osu_FriendRemove = 10, // bInt
        Osu_StartSpectating = 11, // bInt, the player to watch
        Osu_StopSpectating = 12, // none
        Osu_SpectateFrames = 13, // bReplayFrameBundle
        Osu_CantSpectate = 14, // none
        Osu_LobbyJoin = 15, // none
        Osu_LobbyPart = 16, // none
        Osu_MatchCreate = 17, // bMatch
        Osu_MatchJoin = 18, // bMatchJoin
        Osu_MatchComplete = 19, // none
        Osu_BeatmapInfoRequest = 20, // bBeatmapInfoRequest
        Osu_Login = 21, // bLoginRequest
        Osu_Exit = 22, // none
        Osu_SendUserStatus = 23, // bStatusUpdate
        Osu_ErrorReport = 24, // bString
        Osu_MatchPart = 25, // none
        Osu_MatchChangeSlot = 26, // bInt, the slot to move to
        Osu_MatchChangeSettings = 27, // bMatch (the host only)
        Osu_MatchStart = 28, // none (the host only)
        Osu_MatchScoreUpdate = 29, // bScoreFrame

        Bancho_LoginReply = 100, // bInt: the user id, or -1 for a refused login
        Bancho_Announce = 101, // bString
        Bancho_SendMessage = 102, // bMessage
        Bancho_UserPresence = 103, // bUserPresence
        Bancho_UserStats = 104, // bUserStats
        Bancho_UserQuit = 105, // bInt
        Bancho_FriendsList = 106, // bListInt
        Bancho_ChannelAvailable = 107, // bChannel
        Bancho_ChannelAvailableAutojoin = 108, // bChannel
        Bancho_ChannelJoinSuccess = 109, // bString
        Bancho_SpectatorJoined = 110, // bInt
        Bancho_SpectatorLeft = 111, // bInt
        Bancho_FellowSpectatorJoined = 112, // bInt
        Bancho_FellowSpectatorLeft = 113, // bInt
        Bancho_SpectateFrames = 114, // bReplayFrameBundle
        Bancho_MatchUpdate = 115, // bMatch
        Bancho_MatchDisband = 116, // bInt
        Bancho_MatchJoinSuccess = 117, // bMatch
        Bancho_MatchJoinFail = 118, // none
        Bancho_MatchStart = 119, // bMatch
        Bancho_MatchScoreUpdate = 120, // bScoreFrame, id set to the player's slot
        Bancho_MatchComplete = 121 // none
    }
}
