using System.Collections.Generic;
using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// Asks the server for the online state of beatmaps, given by beatmap id or, for maps without
    /// one, by file name. Wire format: Int32 count and the file names, Int32 count and the ids.
    /// </summary>
    internal class bBeatmapInfoRequest : bSerializable
    {
        internal List<string> filenames;
        internal List<int> ids;

        /// <summary>
        /// An empty request with room for the given numbers of ids and file names.
        /// </summary>
        internal bBeatmapInfoRequest(int idCapacity, int filenameCapacity)
        {
            ids = new List<int>(idCapacity);
            filenames = new List<string>(filenameCapacity);
        }

        internal bBeatmapInfoRequest(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            int count = sr.ReadInt32();
            filenames = new List<string>(count);
            for (int i = 0; i < count; i++)
                filenames.Add(sr.ReadString());
            count = sr.ReadInt32();
            ids = new List<int>(count);
            for (int i = 0; i < count; i++)
                ids.Add(sr.ReadInt32());
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(filenames.Count);
            foreach (string name in filenames)
                sw.Write(name);
            sw.Write(ids.Count);
            foreach (int id in ids)
                sw.Write(id);
        }
    }
}
