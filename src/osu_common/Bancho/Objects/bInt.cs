using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A packet whose payload is one Int32 (such as a user id).
    /// </summary>
    internal class bInt : bSerializable
    {
        internal int value;

        internal bInt(int value)
        {
            this.value = value;
        }

        internal bInt(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            value = sr.ReadInt32();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(value);
        }
    }
}
