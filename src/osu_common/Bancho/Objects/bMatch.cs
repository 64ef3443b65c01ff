using System;
using System.IO;
using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A multiplayer match with its eight slots. A slot holds a status, a team and the id of its
    /// player (-1 when empty).
    /// Wire format: matchId (Int32), inProgress, matchType (byte), activeMods (Int32), gameName,
    /// the password (see SendPassword), beatmapName, beatmapId (Int32), beatmapChecksum, the eight
    /// slot statuses (bytes), the eight teams (bytes), the eight player ids (Int32), hostId
    /// (Int32), playMode, matchScoringType and matchTeamType (bytes).
    /// </summary>
    internal class bMatch : bSerializable
    {
        private const int Slots = 8;

        internal int matchId;
        internal bool inProgress;
        internal MatchTypes matchType;
        internal Mods activeMods;
        internal string gameName;
        internal string gamePassword;
        internal string beatmapName;
        internal int beatmapId;
        internal string beatmapChecksum;
        internal SlotStatus[] slotStatus = new SlotStatus[Slots];
        internal SlotTeams[] slotTeam = new SlotTeams[Slots];
        internal int[] slotId = new int[Slots];
        internal int hostId;
        internal PlayModes playMode;
        internal MatchScoringTypes matchScoringType;
        internal MatchTeamTypes matchTeamType;

        /// <summary>
        /// Whether WriteToStream writes the password itself. Otherwise it writes an empty string
        /// for a password and null for none, so the reader still knows whether one is required.
        /// </summary>
        internal bool SendPassword;

        /// <summary>
        /// A new match whose first slotsTotal slots are open and empty and whose others are
        /// locked. A null password means none is required.
        /// </summary>
        internal bMatch(MatchTypes matchType, MatchScoringTypes matchScoringType, MatchTeamTypes matchTeamType, PlayModes playMode, string gameName, string gamePassword, int slotsTotal, string beatmapName, string beatmapChecksum, int beatmapId, Mods activeMods, int hostId)
        {
            this.matchType = matchType;
            this.matchScoringType = matchScoringType;
            this.matchTeamType = matchTeamType;
            this.playMode = playMode;
            this.gameName = gameName;
            this.gamePassword = gamePassword;
            this.beatmapName = beatmapName;
            this.beatmapChecksum = beatmapChecksum;
            this.beatmapId = beatmapId;
            this.activeMods = activeMods;
            this.hostId = hostId;
            for (int i = 0; i < Slots; i++)
            {
                slotStatus[i] = i < slotsTotal ? SlotStatus.Open : SlotStatus.Locked;
                slotId[i] = -1;
            }
        }

        /// <summary>
        /// Reads a match from the stream, which stays open.
        /// </summary>
        internal bMatch(Stream s)
        {
            ReadFromStream(new SerializationReader(s));
        }

        /// <summary>
        /// Slots that are not locked.
        /// </summary>
        internal int slotOpenCount
        {
            get { return Count(i => (slotStatus[i] & SlotStatus.Locked) == 0); }
        }

        /// <summary>
        /// Slots that hold a player.
        /// </summary>
        internal int slotUsedCount
        {
            get { return Count(i => slotId[i] >= 0); }
        }

        /// <summary>
        /// Slots that are open and empty.
        /// </summary>
        internal int slotFreeCount
        {
            get { return Count(i => (slotStatus[i] & SlotStatus.Open) != 0 && slotId[i] < 0); }
        }

        internal bool passwordRequired
        {
            get { return gamePassword != null; }
        }

        private int Count(Predicate<int> slotMatches)
        {
            int count = 0;
            for (int i = 0; i < Slots; i++)
            {
                if (slotMatches(i))
                    count++;
            }
            return count;
        }

        public void ReadFromStream(SerializationReader sr)
        {
            matchId = sr.ReadInt32();
            inProgress = sr.ReadBoolean();
            matchType = (MatchTypes)sr.ReadByte();
            activeMods = (Mods)sr.ReadInt32();
            gameName = sr.ReadString();
            gamePassword = sr.ReadString();
            beatmapName = sr.ReadString();
            beatmapId = sr.ReadInt32();
            beatmapChecksum = sr.ReadString();
            for (int i = 0; i < Slots; i++)
                slotStatus[i] = (SlotStatus)sr.ReadByte();
            for (int i = 0; i < Slots; i++)
                slotTeam[i] = (SlotTeams)sr.ReadByte();
            for (int i = 0; i < Slots; i++)
                slotId[i] = sr.ReadInt32();
            hostId = sr.ReadInt32();
            playMode = (PlayModes)sr.ReadByte();
            matchScoringType = (MatchScoringTypes)sr.ReadByte();
            matchTeamType = (MatchTeamTypes)sr.ReadByte();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(matchId);
            sw.Write(inProgress);
            sw.Write((byte)matchType);
            sw.Write((int)activeMods);
            sw.Write(gameName);
            sw.Write(SendPassword || gamePassword == null ? gamePassword : string.Empty);
            sw.Write(beatmapName);
            sw.Write(beatmapId);
            sw.Write(beatmapChecksum);
            for (int i = 0; i < Slots; i++)
                sw.Write((byte)slotStatus[i]);
            for (int i = 0; i < Slots; i++)
                sw.Write((byte)slotTeam[i]);
            for (int i = 0; i < Slots; i++)
                sw.Write(slotId[i]);
            sw.Write(hostId);
            sw.Write((byte)playMode);
            sw.Write((byte)matchScoringType);
            sw.Write((byte)matchTeamType);
        }
    }
}
