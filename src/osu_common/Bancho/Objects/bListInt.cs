using System.Collections.Generic;
using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A packet whose payload is a list of Int32 (such as user ids). Wire format: Int32 count,
    /// then the values.
    /// </summary>
    internal class bListInt : bSerializable
    {
        internal List<int> list;

        internal bListInt(List<int> list)
        {
            this.list = list;
        }

        internal bListInt(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            int count = sr.ReadInt32();
            list = new List<int>(count);
            for (int i = 0; i < count; i++)
                list.Add(sr.ReadInt32());
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(list.Count);
            foreach (int value in list)
                sw.Write(value);
        }
    }
}
