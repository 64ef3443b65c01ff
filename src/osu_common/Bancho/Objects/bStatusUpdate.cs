using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A user's current activity: what they do, on which beatmap, with which mods and mode.
    /// Wire format: status (byte), statusText, beatmapChecksum, currentMods (Int32), playMode
    /// (byte), beatmapId (Int32).
    /// </summary>
    internal class bStatusUpdate : bSerializable
    {
        internal bStatus status;
        internal string statusText;
        internal string beatmapChecksum;
        internal Mods currentMods;
        internal PlayModes playMode;
        internal int beatmapId;

        internal bStatusUpdate()
        {
        }

        internal bStatusUpdate(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            status = (bStatus)sr.ReadByte();
            statusText = sr.ReadString();
            beatmapChecksum = sr.ReadString();
            currentMods = (Mods)sr.ReadInt32();
            playMode = (PlayModes)sr.ReadByte();
            beatmapId = sr.ReadInt32();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write((byte)status);
            sw.Write(statusText);
            sw.Write(beatmapChecksum);
            sw.Write((int)currentMods);
            sw.Write((byte)playMode);
            sw.Write(beatmapId);
        }
    }
}
