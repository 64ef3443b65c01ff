using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A chat channel. Wire format: Name.
    /// </summary>
    internal class bChannel : bSerializable
    {
        internal string Name;

        internal bChannel()
        {
        }

        internal bChannel(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            Name = sr.ReadString();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(Name);
        }
    }
}
