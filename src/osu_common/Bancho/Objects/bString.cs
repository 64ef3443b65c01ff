using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A packet whose payload is one string (such as a channel name).
    /// </summary>
    internal class bString : bSerializable
    {
        internal string value;

        internal bString(string value)
        {
            this.value = value;
        }

        internal bString(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            value = sr.ReadString();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(value);
        }
    }
}
