// Stand-in for the MonoTorrent library (MonoTorrent.Common), not the real one: .torrent files read
// and written for real (their bencoding, piece hashes and info hash), the torrent states, and the
// byte helpers the code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MonoTorrent.BEncoding;

namespace MonoTorrent.Common
{
    public enum TorrentState
    {
        Stopped,
        Paused,
        Downloading,
        Seeding,
        Stopping
    }

    public class MonoTorrentCollection<T> : List<T>
    {
    }

    public static class Toolbox
    {
        /// <summary>Whether both arrays hold the same bytes; two nulls match, a null and an array do not.</summary>
        public static bool ByteMatch(byte[] array1, byte[] array2)
        {
            if (array1 == null || array2 == null)
                return array1 == array2;
            if (array1.Length != array2.Length)
                return false;
            for (int i = 0; i < array1.Length; i++)
                if (array1[i] != array2[i])
                    return false;
            return true;
        }
    }

    /// <summary>The SHA-1 of a torrent's bencoded info dictionary, which names the torrent.</summary>
    public sealed class InfoHash
    {
        internal readonly byte[] Hash;

        internal InfoHash(byte[] hash)
        {
            Hash = hash;
        }

        /// <summary>The hash as 40 upper-case hex digits.</summary>
        public string ToHex()
        {
            return BitConverter.ToString(Hash).Replace("-", "");
        }
    }

    public sealed class TorrentFile
    {
        /// <summary>The file's path under the download folder.</summary>
        public readonly string Path;
        public readonly long Length;

        internal TorrentFile(string path, long length)
        {
            Path = path;
            Length = length;
        }
    }

    public sealed class Torrent
    {
        public string Name { get; private set; }
        public string Comment { get; set; }
        public int PieceLength { get; private set; }
        /// <summary>The 20-byte SHA-1 of each piece.</summary>
        public IList<byte[]> Pieces { get; private set; }
        public TorrentFile[] Files { get; private set; }
        public InfoHash InfoHash { get; private set; }
        /// <summary>Tracker tiers, each a list of announce URLs.</summary>
        public MonoTorrentCollection<MonoTorrentCollection<string>> AnnounceUrls { get; } = new MonoTorrentCollection<MonoTorrentCollection<string>>();

        private Torrent()
        {
        }

        /// <summary>
        /// Reads a bencoded .torrent: name, piece length and hashes, files (one, or the "files"
        /// list under a folder of the torrent's name), trackers and comment. The info hash is the
        /// SHA-1 of the info dictionary's bytes as they stand in the file. Throws FormatException
        /// if the data is not a torrent.
        /// </summary>
        public static Torrent Load(byte[] data)
        {
            if (data == null || data.Length == 0 || data[0] != 'd')
                throw new FormatException("Not a torrent: the data is not a bencoded dictionary.");
            BEncodedDictionary root = new BEncodedDictionary();
            byte[] infoBytes = null;
            int position = 1;
            while (position < data.Length && data[position] != 'e')
            {
                BEncodedString key = BEncodedValue.Read(data, ref position) as BEncodedString;
                int start = position;
                BEncodedValue value = BEncodedValue.Read(data, ref position);
                if (key == null)
                    throw new FormatException("Not a torrent: a key is not a string.");
                root[key] = value;
                if (key.Text == "info")
                {
                    infoBytes = new byte[position - start];
                    Buffer.BlockCopy(data, start, infoBytes, 0, infoBytes.Length);
                }
            }
            BEncodedDictionary info = root.Get<BEncodedDictionary>("info");
            BEncodedString name = info?.Get<BEncodedString>("name");
            BEncodedString pieces = info?.Get<BEncodedString>("pieces");
            BEncodedNumber pieceLength = info?.Get<BEncodedNumber>("piece length");
            if (name == null || pieces == null || pieces.Bytes.Length % 20 != 0 || pieceLength == null || pieceLength.Number <= 0)
                throw new FormatException("Not a torrent: its info dictionary lacks a name, pieces or piece length.");

            Torrent torrent = new Torrent { Name = name.Text, PieceLength = checked((int)pieceLength.Number), Comment = root.Get<BEncodedString>("comment")?.Text };
            using (SHA1 sha1 = SHA1.Create())
                torrent.InfoHash = new InfoHash(sha1.ComputeHash(infoBytes));
            List<byte[]> hashes = new List<byte[]>();
            for (int i = 0; i < pieces.Bytes.Length; i += 20)
            {
                byte[] hash = new byte[20];
                Buffer.BlockCopy(pieces.Bytes, i, hash, 0, 20);
                hashes.Add(hash);
            }
            torrent.Pieces = hashes.AsReadOnly();

            BEncodedList files = info.Get<BEncodedList>("files");
            if (files == null)
                torrent.Files = new[] { new TorrentFile(torrent.Name, Number(info, "length")) };
            else
                torrent.Files = files.Items.ConvertAll(item =>
                {
                    BEncodedDictionary file = item as BEncodedDictionary;
                    BEncodedList parts = file?.Get<BEncodedList>("path");
                    if (parts == null)
                        throw new FormatException("Not a torrent: a file has no path.");
                    string path = torrent.Name;
                    foreach (BEncodedValue part in parts.Items)
                        path = System.IO.Path.Combine(path, ((BEncodedString)part).Text);
                    return new TorrentFile(path, Number(file, "length"));
                }).ToArray();

            BEncodedList tiers = root.Get<BEncodedList>("announce-list");
            if (tiers != null)
                foreach (BEncodedValue tier in tiers.Items)
                {
                    MonoTorrentCollection<string> urls = new MonoTorrentCollection<string>();
                    foreach (BEncodedValue url in ((BEncodedList)tier).Items)
                        urls.Add(((BEncodedString)url).Text);
                    torrent.AnnounceUrls.Add(urls);
                }
            else if (root.Get<BEncodedString>("announce") != null)
                torrent.AnnounceUrls.Add(new MonoTorrentCollection<string> { root.Get<BEncodedString>("announce").Text });
            return torrent;
        }

        /// <summary>
        /// Marks pieces first to last as not wanted. Nothing is ever downloaded here, so no piece is
        /// requested either way.
        /// </summary>
        public void IgnorePiecesRange(int first, int last)
        {
        }

        private static long Number(BEncodedDictionary dictionary, string key)
        {
            BEncodedNumber number = dictionary.Get<BEncodedNumber>(key);
            if (number == null || number.Number < 0)
                throw new FormatException("Not a torrent: a file has no length.");
            return number.Number;
        }
    }

    /// <summary>Writes a single-file .torrent: the file's piece hashes and the trackers.</summary>
    public sealed class TorrentCreator
    {
        public string Path { get; set; }
        public long PieceLength { get; set; }
        /// <summary>Tracker tiers, each a list of announce URLs.</summary>
        public List<List<string>> Announces { get; } = new List<List<string>>();

        /// <summary>
        /// A power of two from 16 KiB to 4 MiB that cuts the file at Path into about 1500 pieces;
        /// 16 KiB while there is no file.
        /// </summary>
        public long RecommendedPieceSize()
        {
            long size = File.Exists(Path) ? new FileInfo(Path).Length : 0;
            long pieceLength = 16 * 1024;
            while (pieceLength < 4 * 1024 * 1024 && size / pieceLength > 1500)
                pieceLength *= 2;
            return pieceLength;
        }

        public void Create(Stream stream)
        {
            if (PieceLength <= 0 || PieceLength > int.MaxValue)
                throw new InvalidOperationException("The piece length must be positive.");
            BEncodedDictionary info = new BEncodedDictionary();
            using (FileStream file = File.OpenRead(Path))
            using (SHA1 sha1 = SHA1.Create())
            using (MemoryStream pieces = new MemoryStream())
            {
                byte[] buffer = new byte[PieceLength];
                int read;
                while ((read = ReadPiece(file, buffer)) > 0)
                    pieces.Write(sha1.ComputeHash(buffer, 0, read), 0, 20);
                info["length"] = new BEncodedNumber(file.Length);
                info["pieces"] = new BEncodedString(pieces.ToArray());
            }
            info["name"] = (BEncodedString)System.IO.Path.GetFileName(Path);
            info["piece length"] = new BEncodedNumber(PieceLength);

            BEncodedDictionary torrent = new BEncodedDictionary();
            torrent["info"] = info;
            BEncodedList tiers = new BEncodedList();
            foreach (List<string> announces in Announces)
            {
                BEncodedList tier = new BEncodedList();
                tier.Items.AddRange(announces.ConvertAll(url => (BEncodedValue)(BEncodedString)url));
                tiers.Items.Add(tier);
            }
            if (tiers.Items.Count > 0 && Announces[0].Count > 0)
            {
                torrent["announce"] = (BEncodedString)Announces[0][0];
                torrent["announce-list"] = tiers;
            }
            byte[] bytes = torrent.Encode();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Fills the buffer from the file as far as it goes; the count read.</summary>
        private static int ReadPiece(Stream file, byte[] buffer)
        {
            int total = 0, read;
            while (total < buffer.Length && (read = file.Read(buffer, total, buffer.Length - total)) > 0)
                total += read;
            return total;
        }
    }
}
