using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A request to join a match. Wire format: matchId (Int32), password.
    /// </summary>
    internal class bMatchJoin : bSerializable
    {
        internal int matchId;
        internal string password;

        internal bMatchJoin(int matchId, string password)
        {
            this.matchId = matchId;
            this.password = password;
        }

        internal bMatchJoin(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        /// <summary>
        /// Reads in the same order WriteToStream writes: matchId, then password; both sides must
        /// change together.
        /// </summary>
        public void ReadFromStream(SerializationReader sr)
        {
            matchId = sr.ReadInt32();
            password = sr.ReadString();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(matchId);
            sw.Write(password);
        }
    }
}
