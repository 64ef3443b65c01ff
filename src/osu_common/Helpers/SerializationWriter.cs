using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using osu_common.Bancho;

namespace osu_common.Helpers
{
    /// <summary>
    /// Writes the binary format of the caches, score files, packages and server packets; the
    /// SerializationReader reads it back. Numbers are little-endian as BinaryWriter writes them.
    /// A string is a presence byte (0 for null, 11 for a value) followed by the value's UTF-8
    /// length as a 7-bit encoded integer and its bytes. A byte array is an Int32 length (-1 for
    /// null) and the bytes. A DateTime is the Int64 of DateTime.ToBinary. A list of objects is an
    /// Int32 count (-1 for null) and each object as it writes itself.
    /// </summary>
    internal class SerializationWriter : BinaryWriter
    {
        internal SerializationWriter(Stream s) : base(s, Encoding.UTF8)
        {
        }

        public override void Write(string value)
        {
            if (value == null)
            {
                Write((byte)0);
                return;
            }
            Write((byte)11);
            base.Write(value);
        }

        public override void Write(byte[] buffer)
        {
            if (buffer == null)
            {
                Write(-1);
                return;
            }
            Write(buffer.Length);
            base.Write(buffer);
        }

        internal void Write(DateTime value)
        {
            Write(value.ToBinary());
        }

        internal void Write<T>(List<T> list) where T : bSerializable
        {
            if (list == null)
            {
                Write(-1);
                return;
            }
            Write(list.Count);
            foreach (T item in list)
                item.WriteToStream(this);
        }
    }
}
