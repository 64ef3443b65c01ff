using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using osu_common.Bancho;

namespace osu_common.Helpers
{
    /// <summary>
    /// Reads what SerializationWriter writes (the format is described there).
    /// </summary>
    internal class SerializationReader : BinaryReader
    {
        internal SerializationReader(Stream s) : base(s, Encoding.UTF8)
        {
        }

        public override string ReadString()
        {
            byte presence = ReadByte();
            if (presence == 0)
                return null;
            if (presence != 11)
                throw new InvalidDataException("Bad string marker " + presence + ".");
            return base.ReadString();
        }

        internal byte[] ReadByteArray()
        {
            int length = ReadInt32();
            if (length < 0)
                return null;
            byte[] bytes = ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException();
            return bytes;
        }

        internal DateTime ReadDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }

        /// <summary>
        /// Reads a list written by SerializationWriter.Write(List). Each item is made with its
        /// parameterless constructor, public or not, and then reads itself.
        /// </summary>
        internal List<T> ReadBList<T>() where T : bSerializable
        {
            int count = ReadInt32();
            if (count < 0)
                return null;
            List<T> list = new List<T>(Math.Min(count, 4096));
            for (int i = 0; i < count; i++)
            {
                T item = (T)Activator.CreateInstance(typeof(T), true);
                item.ReadFromStream(this);
                list.Add(item);
            }
            return list;
        }
    }
}
