using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A player's score at one moment of a play, sent with spectator frames and in multiplayer
    /// matches. id is the player's slot in a match; tagByte carries the type of the object that
    /// was last judged; pass is false once the player has failed.
    /// Wire format: time (Int32), id (byte), count300, count100, count50, countGeki, countKatu,
    /// countMiss (UInt16), totalScore (Int32), maxCombo, currentCombo (UInt16), perfect (bool),
    /// currentHp (byte), tagByte (byte), pass (bool).
    /// </summary>
    internal class bScoreFrame : bSerializable
    {
        internal int time;
        internal byte id;
        internal ushort count300;
        internal ushort count100;
        internal ushort count50;
        internal ushort countGeki;
        internal ushort countKatu;
        internal ushort countMiss;
        internal int totalScore;
        internal ushort maxCombo;
        internal ushort currentCombo;
        internal bool perfect;
        internal byte currentHp;
        internal byte tagByte;
        internal bool pass = true;

        internal bScoreFrame()
        {
        }

        internal bScoreFrame(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            time = sr.ReadInt32();
            id = sr.ReadByte();
            count300 = sr.ReadUInt16();
            count100 = sr.ReadUInt16();
            count50 = sr.ReadUInt16();
            countGeki = sr.ReadUInt16();
            countKatu = sr.ReadUInt16();
            countMiss = sr.ReadUInt16();
            totalScore = sr.ReadInt32();
            maxCombo = sr.ReadUInt16();
            currentCombo = sr.ReadUInt16();
            perfect = sr.ReadBoolean();
            currentHp = sr.ReadByte();
            tagByte = sr.ReadByte();
            pass = sr.ReadBoolean();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(time);
            sw.Write(id);
            sw.Write(count300);
            sw.Write(count100);
            sw.Write(count50);
            sw.Write(countGeki);
            sw.Write(countKatu);
            sw.Write(countMiss);
            sw.Write(totalScore);
            sw.Write(maxCombo);
            sw.Write(currentCombo);
            sw.Write(perfect);
            sw.Write(currentHp);
            sw.Write(tagByte);
            sw.Write(pass);
        }
    }
}
