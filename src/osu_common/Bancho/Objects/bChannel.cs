/*
 * Holds a chat channel's details and moves them to and from a serialized stream, through the
 * reading constructor or ReadFromStream, and through WriteToStream.
 */
using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A chat channel. Wire format: Name, Topic, UserCount.
    /// </summary>
    internal class bChannel : bSerializable
    {
        internal string Name;
        internal string Topic;
        internal int UserCount;

        internal bChannel()
        {
        }

        internal bChannel(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        /// <summary>
        /// Reads fields in exactly the order WriteToStream writes them; otherwise every later field
        /// comes out shifted.
        /// </summary>
        public void ReadFromStream(SerializationReader sr)
        {
            Name = sr.ReadString();
            Topic = sr.ReadString();
            UserCount = sr.ReadInt32();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(Name);
            sw.Write(Topic);
            sw.Write(UserCount);
        }
    }
}
