/*
 * Builds a match-creation request as a bMatch. It can be made from a set of match settings, from
 * an existing match, or by reading a stream. The field-based constructors only set SendPassword.
 * The stream constructor reads the base match and then fills an eight-entry slots array by looking
 * up each slotId through BanchoClient. A static flag shared by every instance means only the first
 * unknown user is reported with SendMessage, but every lookup that fails still throws.
 */
using System;
using osu_common.Bancho.Helpers;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;

class MatchCreateRequest : bMatch
{
    /// <summary>
    /// Static, so once any instance has reported a missing user, later misses in any instance only
    /// throw.
    /// </summary>
    static bool reportedMissingUser;

    /// <summary>
    /// Copies each setting of an existing match into the field-based constructor; slots is not
    /// filled on this path and stays all null.
    /// </summary>
    public MatchCreateRequest(bMatch matchCopy) : this(matchCopy.matchType,matchCopy.matchScoringType,matchCopy.matchTeamType,matchCopy.playMode,matchCopy.gameName,matchCopy.gamePassword,matchCopy.slotOpenCount,matchCopy.beatmapName,matchCopy.beatmapChecksum,matchCopy.beatmapId,matchCopy.activeMods,matchCopy.hostId)
    {
    }

    /// <summary>
    /// Indexed in step with slotId; a null entry means the slot id was -1.
    /// </summary>
    public UserPanel[] slots = new UserPanel[8];
    internal MatchCreateRequest(osu_common.MatchTypes type, osu_common.MatchScoringTypes scoringType, osu_common.MatchTeamTypes teamType, osu_common.PlayModes playmode, string matchName, string matchPassword, int slotsTotal, string beatmapName, string beatmapHash, int beatmapID, osu_common.Mods mods, int hostID): base(type,scoringType, teamType, playmode, matchName, matchPassword, slotsTotal, beatmapName, beatmapHash, beatmapID, mods, hostID)

    {
        // Both constructors set SendPassword, so every instance has it true.
        SendPassword = true;
    }

    internal MatchCreateRequest(System.IO.Stream s)
        : base(s)
    {
        SendPassword = true;

        // Assumes base(s) has filled slotId with at least eight entries.
        for (int i = 0; i < 8; i++)
        {
            if (slotId[i] != -1)
            {
                UserPanel player = BanchoClient.GetUserById(slotId[i]);
                if (player != null)
                {
                    slots[i] = player;
                }
                else
                {
                    // For example, if slotId[3] is 1234 and no user matches, the exception is sent
                    // the first time only and then thrown, so construction fails and no request
                    // object results.
                    System.Exception fail = new System.Exception("din't find user:" + slotId[i]);
                    if (!reportedMissingUser)
                    {
                        BanchoClient.SendMessage(fail, "");
                        reportedMissingUser = true;
                    }
                    throw fail;
                }
            }
            else
            {
                slots[i] = null;
            }
        }
    }
}
