using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A user's figures and current activity. accuracy is a fraction (0.95 for 95%).
    /// Wire format: userId (Int32), status (as bStatusUpdate writes it), rankedScore (Int64),
    /// accuracy (Single), playcount (Int32), totalScore (Int64), rank (Int32), performance
    /// (Int16).
    /// </summary>
    internal class bUserStats : bSerializable
    {
        internal int userId;
        internal bStatusUpdate status = new bStatusUpdate();
        internal long rankedScore;
        internal float accuracy;
        internal int playcount;
        internal long totalScore;
        internal int rank;
        internal short performance;

        internal bUserStats()
        {
        }

        internal bUserStats(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            userId = sr.ReadInt32();
            status = new bStatusUpdate(sr);
            rankedScore = sr.ReadInt64();
            accuracy = sr.ReadSingle();
            playcount = sr.ReadInt32();
            totalScore = sr.ReadInt64();
            rank = sr.ReadInt32();
            performance = sr.ReadInt16();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(userId);
            status.WriteToStream(sw);
            sw.Write(rankedScore);
            sw.Write(accuracy);
            sw.Write(playcount);
            sw.Write(totalScore);
            sw.Write(rank);
            sw.Write(performance);
        }
    }
}
