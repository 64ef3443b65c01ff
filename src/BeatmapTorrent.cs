/*
 * Wraps a torrent stored inside an encrypted container, together with the package hashes, file
 * table and offsets needed to rebuild the package after download. CreateTorrentPackage writes the
 * container: the torrent bytes, then the hashes, title, set ID, a flag, the file info, the data
 * offset and the video range. initFromStream reads those fields back in the same order, so the two
 * must change together. While loading, it also checks whether a package of that name already sits
 * in the temp directory and compares its hashes. CopyToTarget later copies that temp package to
 * the download directory and pads it.
 */
using System;
using osu_common.Helpers;
using System.IO;
using System.Collections.Generic;
using osu_common.Libraries.Osz2;
using MonoTorrent.Common;

internal delegate void MagnetHandler(BeatmapTorrent magnet);

class BeatmapTorrent
{
    private const string TrackerUrl = "http://tracker.example/announce";

    private Torrent _torrent;
    internal Torrent Torrent { get { return _torrent; } private set { _torrent = value; } }

    /// <summary>
    /// PackageFound is set when a package with the torrent's name opens in the temp directory.
    /// HashesMatch additionally requires its hashes to equal the expected ones.
    /// </summary>
    private bool _packageFound;
    internal bool PackageFound { get { return _packageFound; } private set { _packageFound = value; } }

    private bool _hashesMatch;
    internal bool HashesMatch { get { return _hashesMatch; } private set { _hashesMatch = value; } }

    private byte[] _expectedBodyHash;
    internal byte[] ExpectedBodyHash { get { return _expectedBodyHash; } private set { _expectedBodyHash = value; } }

    private byte[] _expectedMetaHash;
    internal byte[] ExpectedMetaHash { get { return _expectedMetaHash; } private set { _expectedMetaHash = value; } }

    private byte[] _bodyHash;
    internal byte[] BodyHash { get { return _bodyHash; } private set { _bodyHash = value; } }

    private byte[] _metaHash;
    internal byte[] MetaHash { get { return _metaHash; } private set { _metaHash = value; } }

    private string _fileName;
    internal string FileName { get { return _fileName; } private set { _fileName = value; } }

    private string _comment;
    internal string Comment { get { return _comment; } private set { _comment = value; } }

    private int _formatVersion;
    internal int FormatVersion { get { return _formatVersion; } private set { _formatVersion = value; } }

    private List<osu_common.Libraries.Osz2.FileInfo> _fileInfos;

    internal List<osu_common.Libraries.Osz2.FileInfo> FileInfos
    {
        get { return _fileInfos; }
        private set { _fileInfos = value; }
    }

    /// <summary>
    /// These are read from the container: the start of package data, then the byte start and length
    /// of the video. A video offset of -1 skips piece ignoring.
    /// </summary>
    private int _bodyOffset;
    private int _videoOffset;
    private int _videoSize;

    /// <summary>
    /// Length of the torrent's first file, later handed to MapPackage.Pad.
    /// </summary>
    private long _packageSize;

    private MapPackage package;

    internal string SourcePath;

    /// <summary>
    /// Set to true only by the path constructor.
    /// </summary>
    internal readonly bool IsFileBased;

    private bool _hasVideo;
    internal bool HasVideo { get { return _hasVideo; } private set { _hasVideo = value; } }

    internal string StoredFileName
    {
        get
        {
            // initFromStream assigns Torrent first, so every constructed instance has one.
            return Torrent.Name + ".osz2";
        }
    }

    /// <summary>
    /// Instantiate a new Osz2 Package from a file on disk.
    /// </summary>
    internal BeatmapTorrent(string filename)
    {
        SourcePath = filename;

        IsFileBased = true;

        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            initFromStream(fs, Path.GetFileName(filename));
    }

    /// <summary>
    /// Instantiate a new Osz2 package from an arbital stream of data.
    /// </summary>
    internal BeatmapTorrent(Stream stream)
    {
        IsFileBased = false;

        initFromStream(stream, string.Empty);
    }

    private void initFromStream(Stream stream, string filename)
    {
        // Everything is read through the decrypting wrapper with _key, matching how
        // CreateTorrentPackage writes.
        Stream input = new FastEncryptorStream(stream, EncryptionMethod.Two, _key);
        SerializationReader sr = new SerializationReader(input);

        Torrent = Torrent.Load(sr.ReadByteArray());

        // Whatever trackers the torrent listed are replaced by a single tier holding TrackerUrl.
        Torrent.AnnounceUrls.Clear();
        MonoTorrentCollection<string> uList = new MonoTorrentCollection<string>();

        uList.Add(TrackerUrl);

        MonoTorrentCollection<string> collection = uList;
        Torrent.AnnounceUrls.Add(collection);

        if (Torrent.Files.Length == 0)
            throw new Exception(@"Can't load torrent file because it refers to no files.");

        // The name later becomes a path component under the temp and download directories, so
        // separators, invalid characters, "." and ".." are rejected.
        if (!isPlainFileName(Torrent.Name))
            throw new Exception(@"Can't load torrent file because its name is not a valid file name.");

        _packageSize = Torrent.Files[0].Length;

        // Reads follow exactly the order CreateTorrentPackage wrote them.
        ExpectedBodyHash = sr.ReadByteArray();
        ExpectedMetaHash = sr.ReadByteArray();

        _fileName = Torrent.Name;
        _hashesMatch = true;

        string pathToExpectedPackage = Path.Combine(TorrentService.TempDirectory, FileName);
        try
        {
            package = Osz2Factory.TryOpen(pathToExpectedPackage, false, true);

            // If the package is not open yet, this waits up to 300 ms on the factory's handle. A
            // timeout throws into the catch, which marks the package as not found.
            if (package == null)
            {
                var waitHandle = Osz2Factory.TryGetWaitHandle(pathToExpectedPackage);

                if (waitHandle != null && !waitHandle.WaitOne(300))
                    throw new Exception();

                package = Osz2Factory.TryOpen(pathToExpectedPackage, false, true);
            }

            if (package != null)
            {
                MetaHash = package.hash_meta;
                BodyHash = package.hash_body;

                _packageFound = true;
                // Only the first 16 bytes of each hash are compared, and the first mismatch clears
                // HashesMatch.
                for (int i = 0; i < 16; i++)
                {
                    if (BodyHash[i] != ExpectedBodyHash[i] || MetaHash[i] != ExpectedMetaHash[i])
                    {
                        _hashesMatch = false;
                        break;
                    }
                }
            }
            else
            {
                _hashesMatch = false;
                _packageFound = false;
            }
        }
        catch (Exception)
        {
            _hashesMatch = false;
            _packageFound = false;
        }
        finally
        {
            // The probe package is closed whatever happened, and errors from closing are swallowed
            // so that loading continues.
            if (package != null)
            {
                try
                {
                    Osz2Factory.CloseMapPackage(package);
                    package = null;
                }
                catch { }
            }
        }

        // These values were written as title, beatmap set ID and the markPackage flag, and are
        // read back as Comment, FormatVersion and HasVideo.
        _comment = sr.ReadString();
        _formatVersion = sr.ReadInt32();

        Torrent.Comment = _comment;
        HasVideo = sr.ReadBoolean();

        FileInfos = sr.ReadBList<osu_common.Libraries.Osz2.FileInfo>() as List<osu_common.Libraries.Osz2.FileInfo>;
        _bodyOffset = sr.ReadInt32();
        _videoOffset = sr.ReadInt32();
        _videoSize = sr.ReadInt32();

        // Pieces between those holding the video's start and end are ignored. For example, with
        // PieceLength 512000, offset 1,000,000 and size 3,000,000: extraBeg = 1 + 1 = 2 and
        // extraEnd = 4,000,000 / 512000 − 1 = 7 − 1 = 6. Pieces 2–6 lie fully inside the video and
        // are skipped, while boundary pieces 1 and 7 are still fetched.
        if (HasVideo && _videoOffset != -1)
        {
            //handle file Ignores

            //find piece count
            int overallSize = Torrent.Pieces.Count * Torrent.PieceLength;

            //find sizes of headers/footers
            int extraBeg = (_videoOffset / Torrent.PieceLength) + 1;
            int extraEnd = (_videoOffset + _videoSize) / Torrent.PieceLength - 1;

            //apply ignore
            Torrent.IgnorePiecesRange(extraBeg, extraEnd);
        }
    }

    private void clearTempTorrent()
    {
        _fileName = "";
    }

    /// <summary>
    /// For example, "map.osz2" passes, while "dir/map.osz2" and ".." fail.
    /// </summary>
    private static bool isPlainFileName(string name)
    {
        return !string.IsNullOrEmpty(name)
            && name != "." && name != ".."
            && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && Path.GetFileName(name) == name;
    }

    /// <summary>
    /// Shared by reading and writing, so changing it leaves existing containers unreadable.
    /// </summary>
    private static readonly byte[] _key = { 0, 0, 0, 0, 0, 0, 0, 0 };

    internal static Stream CreateTorrentPackage(string pathToExpectedPackage, bool markPackage)
    {
        // The torrent is built into a memory stream and copied out. That same stream is then
        // truncated and reused as the container's backing store.
        Stream torrentFile = CreateTorrentStream(pathToExpectedPackage);
        byte[] torrentBytes = new byte[torrentFile.Length];
        torrentFile.Read(torrentBytes, 0, (int)torrentFile.Length);
        torrentFile.Flush();
        torrentFile.SetLength(0);

        Stream outputStream = new FastEncryptorStream(torrentFile, EncryptionMethod.Two, _key);

        SerializationWriter writer = new SerializationWriter(outputStream);

        writer.Write(torrentBytes);

        MapPackage package = Osz2Factory.TryOpen(pathToExpectedPackage, false);
        // Throws when the package cannot be opened, so no partial container is returned.
        if (package == null)
            throw new Exception(@"Package could not be opened");

        writer.Write(package.hash_body);
        writer.Write(package.hash_meta);

        // A missing title becomes "" and a missing set ID becomes 0. A non-numeric set ID makes
        // Convert.ToInt32 throw.
        writer.Write(package.GetMetadata(MapMetaType.Title) ?? "");
        writer.Write(Convert.ToInt32(package.GetMetadata(MapMetaType.BeatmapSetID) ?? "0"));
        writer.Write(markPackage);
        writer.Write(package.GetFileInfo());
        writer.Write(package.DataOffset);

        int vo, vs;
        package.getVideoOffset(out vo, out vs);

        writer.Write(vo);
        writer.Write(vs);

        Osz2Factory.CloseMapPackage(package);

        // Rewound so callers read the container from its start.
        torrentFile.Seek(0, SeekOrigin.Begin);
        return torrentFile;
    }

    internal static Stream CreateTorrentStream(string path)
    {
        TorrentCreator c = new TorrentCreator();
        // The fixed 512000-byte assignment below replaces this recommended size.
        c.PieceLength = c.RecommendedPieceSize();
        c.Path = path;
        c.PieceLength = 512000;
        c.Announces.Add(new List<string>() { TrackerUrl });
        Stream outTorrent = new MemoryStream();
        c.Create(outTorrent);
        outTorrent.Seek(0, SeekOrigin.Begin);
        return outTorrent;
    }

    internal void CopyToTarget()
    {
        // Both paths use the torrent name, which loading already checked to be a plain file name.
        string pathToOriginal = Path.Combine(TorrentService.TempDirectory, Torrent.Name);
        string pathToNew = Path.Combine(TorrentService.DownloadDirectory, Torrent.Name);
        //check for existence of file
        if (!File.Exists(pathToOriginal))
        {
            // The message reflects whether the package was seen at load time.
            if (PackageFound)
                throw new Exception(@"The file does not exist!");
            else
                throw new Exception(@"File is not downloaded - extraction aborted");
        }

        package = null;

        // An existing file at the target is replaced.
        if (File.Exists(pathToNew))
            File.Delete(pathToNew);

        File.Copy(pathToOriginal, pathToNew);

        // FileInfos, the body offset and the first file's length from the torrent are passed to
        // MapPackage.Pad.
        MapPackage.Pad(pathToNew, FileInfos, _bodyOffset, _packageSize);
    }
}
