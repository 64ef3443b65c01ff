using System;
using osu_common.Bancho;
using osu_common.Helpers;

namespace osu_common.Libraries.Osz2
{
    /// <summary>
    /// A file of a package: its name, where its entry sits in the data section (Offset, from the
    /// start of that section) and how long the entry is (Length: a 4-byte content length plus
    /// the content), the MD5 of the content, and its times (UTC).
    /// Format: Filename, Offset (Int32), Length (Int32), Hash (byte array), CreationTime,
    /// ModifiedTime.
    /// </summary>
    internal class FileInfo : bSerializable
    {
        internal string Filename { get; private set; }
        internal int Offset { get; private set; }
        internal int Length { get; private set; }
        internal byte[] Hash { get; private set; }
        internal DateTime CreationTime { get; private set; }
        internal DateTime ModifiedTime { get; private set; }

        internal FileInfo(string filename, int offset, int length, byte[] hash, DateTime creationTime, DateTime modifiedTime)
        {
            Filename = filename;
            Offset = offset;
            Length = length;
            Hash = hash;
            CreationTime = creationTime;
            ModifiedTime = modifiedTime;
        }

        private FileInfo()
        {
        }

        public void ReadFromStream(SerializationReader sr)
        {
            Filename = sr.ReadString();
            Offset = sr.ReadInt32();
            Length = sr.ReadInt32();
            Hash = sr.ReadByteArray();
            CreationTime = sr.ReadDateTime();
            ModifiedTime = sr.ReadDateTime();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(Filename);
            sw.Write(Offset);
            sw.Write(Length);
            sw.Write(Hash);
            sw.Write(CreationTime);
            sw.Write(ModifiedTime);
        }
    }
}
