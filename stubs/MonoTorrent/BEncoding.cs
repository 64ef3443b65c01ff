// Stand-in for the MonoTorrent library (MonoTorrent.BEncoding), not the real one: bencoding, the
// format of .torrent files and of fast resume data, read and written for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MonoTorrent.BEncoding
{
    public abstract class BEncodedValue
    {
        public byte[] Encode()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Write(stream);
                return stream.ToArray();
            }
        }

        internal abstract void Write(Stream stream);

        /// <summary>Reads the value at the start of data; throws FormatException if it is not one.</summary>
        public static T Decode<T>(byte[] data) where T : BEncodedValue
        {
            int position = 0;
            return (T)Read(data, ref position);
        }

        /// <summary>Reads the value that starts at position and moves position past it.</summary>
        internal static BEncodedValue Read(byte[] data, ref int position)
        {
            // Bad or cut-off data throws FormatException here, or OverflowException for a number
            // or length too large for its type, where MonoTorrent throws its own
            // BEncodingException, so code that catches only that type will not catch these.
            if (position >= data.Length)
                throw new FormatException("Bencoded data ends too early.");
            switch ((char)data[position])
            {
                case 'i':
                    position++;
                    return new BEncodedNumber(long.Parse(Until(data, ref position, 'e'), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                case 'l':
                    BEncodedList list = new BEncodedList();
                    for (position++; Peek(data, position) != 'e';)
                        list.Items.Add(Read(data, ref position));
                    position++;
                    return list;
                case 'd':
                    BEncodedDictionary dictionary = new BEncodedDictionary();
                    for (position++; Peek(data, position) != 'e';)
                    {
                        BEncodedString key = Read(data, ref position) as BEncodedString;
                        if (key == null)
                            throw new FormatException("A bencoded dictionary key is not a string.");
                        dictionary[key] = Read(data, ref position);
                    }
                    position++;
                    return dictionary;
                default:
                    int length = int.Parse(Until(data, ref position, ':'), NumberStyles.None, CultureInfo.InvariantCulture);
                    if (length < 0 || position + length > data.Length)
                        throw new FormatException("A bencoded string runs past the end of the data.");
                    byte[] bytes = new byte[length];
                    Buffer.BlockCopy(data, position, bytes, 0, length);
                    position += length;
                    return new BEncodedString(bytes);
            }
        }

        private static char Peek(byte[] data, int position)
        {
            if (position >= data.Length)
                throw new FormatException("Bencoded data ends too early.");
            return (char)data[position];
        }

        private static string Until(byte[] data, ref int position, char end)
        {
            int start = position;
            while (Peek(data, position) != end)
                position++;
            return Encoding.ASCII.GetString(data, start, position++ - start);
        }

        internal static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public sealed class BEncodedString : BEncodedValue, IEquatable<BEncodedString>
    {
        internal readonly byte[] Bytes;

        internal BEncodedString(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal string Text => Encoding.UTF8.GetString(Bytes);

        public static implicit operator BEncodedString(string text)
        {
            return new BEncodedString(Encoding.UTF8.GetBytes(text));
        }

        internal override void Write(Stream stream)
        {
            WriteAscii(stream, Bytes.Length + ":");
            stream.Write(Bytes, 0, Bytes.Length);
        }

        public bool Equals(BEncodedString other) => other != null && CompareTo(other) == 0;

        public override bool Equals(object obj) => Equals(obj as BEncodedString);

        public override int GetHashCode()
        {
            int hash = Bytes.Length;
            foreach (byte b in Bytes)
                hash = hash * 31 + b;
            return hash;
        }

        /// <summary>Byte by byte, the order keys take in an encoded dictionary.</summary>
        internal int CompareTo(BEncodedString other)
        {
            for (int i = 0; i < Math.Min(Bytes.Length, other.Bytes.Length); i++)
                if (Bytes[i] != other.Bytes[i])
                    return Bytes[i].CompareTo(other.Bytes[i]);
            return Bytes.Length.CompareTo(other.Bytes.Length);
        }
    }

    public sealed class BEncodedNumber : BEncodedValue
    {
        internal readonly long Number;

        internal BEncodedNumber(long number)
        {
            Number = number;
        }

        internal override void Write(Stream stream)
        {
            WriteAscii(stream, "i" + Number.ToString(CultureInfo.InvariantCulture) + "e");
        }
    }

    public sealed class BEncodedList : BEncodedValue
    {
        internal readonly List<BEncodedValue> Items = new List<BEncodedValue>();

        internal override void Write(Stream stream)
        {
            stream.WriteByte((byte)'l');
            foreach (BEncodedValue item in Items)
                item.Write(stream);
            stream.WriteByte((byte)'e');
        }
    }

    public sealed class BEncodedDictionary : BEncodedValue
    {
        private readonly Dictionary<BEncodedString, BEncodedValue> entries = new Dictionary<BEncodedString, BEncodedValue>();

        /// <summary>The value under key; throws KeyNotFoundException if there is none.</summary>
        public BEncodedValue this[BEncodedString key]
        {
            get { return entries[key]; }
            set { entries[key] = value; }
        }

        public bool ContainsKey(BEncodedString key)
        {
            return entries.ContainsKey(key);
        }

        /// <summary>The value under key if it is a T, else null.</summary>
        internal T Get<T>(string key) where T : BEncodedValue
        {
            entries.TryGetValue(key, out BEncodedValue value);
            return value as T;
        }

        /// <summary>Writes the keys in byte order, as bencoding requires.</summary>
        internal override void Write(Stream stream)
        {
            List<BEncodedString> keys = new List<BEncodedString>(entries.Keys);
            keys.Sort((a, b) => a.CompareTo(b));
            stream.WriteByte((byte)'d');
            foreach (BEncodedString key in keys)
            {
                key.Write(stream);
                entries[key].Write(stream);
            }
            stream.WriteByte((byte)'e');
        }
    }
}
