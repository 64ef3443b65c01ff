using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using osu_common.Helpers;

namespace osu_common.Libraries.Osz2
{
    /// <summary>
    /// A beatmap set packed into one file: metadata, a table of the set's beatmap files with their
    /// online ids, and the files themselves. Changes are kept in memory until Save, which writes a
    /// new file next to the old one and then replaces it.
    /// <para>File layout (numbers little-endian; byte arrays and strings as SerializationWriter
    /// writes them):</para>
    /// <list type="table">
    /// <item>0: 4 bytes 4D 50 4B 32, then the format version (1 byte, 1).</item>
    /// <item>5: hash_meta (16 bytes, the MD5 of the metadata block).</item>
    /// <item>21: hash_body (16 bytes, the MD5 of the directory block, which holds the MD5 of every
    /// file, so it stands for the whole content).</item>
    /// <item>37: DataOffset (Int32), where the data section starts.</item>
    /// <item>41: the metadata block as a byte array: Int32 count, then (Int16 MapMetaType, string
    /// value) pairs; Int32 count, then (string file name, Int32 beatmap id) pairs.</item>
    /// <item>then the directory block as a byte array: the FileInfo list (Int32 count, then each
    /// FileInfo).</item>
    /// <item>DataOffset: the data section. A file's entry starts at DataOffset + FileInfo.Offset
    /// and is FileInfo.Length bytes long: the content's length (Int32) and the content.</item>
    /// </list>
    /// Pairs and files are kept in name order (ignoring case), so equal contents give equal bytes.
    /// File names use '/' between folders and are matched without regard to case.
    /// </summary>
    internal class MapPackage
    {
        private static readonly byte[] Magic = { 0x4D, 0x50, 0x4B, 0x32 };
        private const byte FormatVersion = 1;
        private const int FixedHeaderLength = 41;

        private static readonly string[] VideoExtensions = { ".avi", ".flv", ".m4v", ".mkv", ".mov", ".mp4", ".mpeg", ".mpg", ".wmv" };
        private static readonly string[] MusicExtensions = { ".flac", ".m4a", ".mp3", ".ogg", ".wav" };

        private readonly string path;
        private readonly bool readOnly;
        private readonly object io = new object();
        private readonly object userLock = new object();
        private FileStream stream;
        private bool dirty;

        private readonly SortedDictionary<MapMetaType, string> metadata = new SortedDictionary<MapMetaType, string>();
        private readonly SortedDictionary<string, int> mapIds = new SortedDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly SortedDictionary<string, Entry> files = new SortedDictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A file of the package; Pending holds the content of a file added since the last save.
        /// </summary>
        private sealed class Entry
        {
            internal FileInfo Info;
            internal byte[] Pending;
        }

        private struct Header
        {
            internal byte[] HashMeta, HashBody, Meta, Directory;
            internal int DataOffset;
        }

        /// <summary>
        /// Opens the package at path, or starts a new one there when there is none and
        /// createIfNotFound is set (it is written by the first Save). The given metadata, if any,
        /// is set on the package. A read-only package cannot be changed or saved. Throws when the
        /// file cannot be read or is not a sound package.
        /// </summary>
        internal MapPackage(string path, Dictionary<MapMetaType, string> metadata, bool createIfNotFound, bool readOnly)
        {
            this.path = Path.GetFullPath(path);
            this.readOnly = readOnly;
            if (File.Exists(this.path))
            {
                stream = new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    Load(ReadHeader(stream));
                }
                catch
                {
                    stream.Dispose();
                    throw;
                }
            }
            else if (createIfNotFound)
            {
                dirty = true;
                hash_meta = CryptoHelper.GetMd5ByteArray(MetaBlock());
                hash_body = CryptoHelper.GetMd5ByteArray(DirectoryBlock(new List<FileInfo>()));
            }
            else
            {
                throw new FileNotFoundException("No package at " + this.path + ".", this.path);
            }
            if (metadata != null)
            {
                foreach (KeyValuePair<MapMetaType, string> pair in metadata)
                    SetMetadata(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// MD5 of the metadata block as last saved (or loaded).
        /// </summary>
        internal byte[] hash_meta { get; private set; }

        /// <summary>
        /// MD5 of the directory block as last saved (or loaded).
        /// </summary>
        internal byte[] hash_body { get; private set; }

        /// <summary>
        /// Where the data section starts in the file; 0 until a new package is saved.
        /// </summary>
        internal int DataOffset { get; private set; }

        /// <summary>
        /// The beatmap files: those given an id with SetMapID.
        /// </summary>
        internal string[] MapFiles
        {
            get
            {
                lock (io)
                    return new List<string>(mapIds.Keys).ToArray();
            }
        }

        /// <summary>
        /// True when the package holds no video file.
        /// </summary>
        internal bool NoVideoVersion
        {
            get
            {
                lock (io)
                {
                    foreach (string name in files.Keys)
                    {
                        if (IsVideoFile(name))
                            return false;
                    }
                    return true;
                }
            }
        }

        internal static bool IsVideoFile(string name)
        {
            return HasExtension(name, VideoExtensions);
        }

        internal static bool IsMusicFile(string name)
        {
            return HasExtension(name, MusicExtensions);
        }

        /// <summary>
        /// Takes the package's lock for the calling thread, waiting at most the given time unless
        /// noTimeout is set. The lock is reentrant and only coordinates callers; the package's own
        /// methods do not take it. Returns false when the time ran out.
        /// </summary>
        internal bool AcquireLock(int millisecondsTimeout, bool noTimeout)
        {
            if (noTimeout)
            {
                Monitor.Enter(userLock);
                return true;
            }
            return Monitor.TryEnter(userLock, millisecondsTimeout);
        }

        /// <summary>
        /// Releases the lock once, if the calling thread holds it.
        /// </summary>
        internal void Unlock()
        {
            if (Monitor.IsEntered(userLock))
                Monitor.Exit(userLock);
        }

        internal void AddMetadata(MapMetaType type, string value)
        {
            CheckWritable();
            SetMetadata(type, value);
        }

        /// <summary>
        /// The metadata value, or null when it is not set.
        /// </summary>
        internal string GetMetadata(MapMetaType type)
        {
            lock (io)
            {
                string value;
                return metadata.TryGetValue(type, out value) ? value : null;
            }
        }

        /// <summary>
        /// Records the online id of a beatmap file, which makes it one of MapFiles.
        /// </summary>
        internal void SetMapID(string name, int id)
        {
            CheckWritable();
            lock (io)
            {
                mapIds[Normalize(name)] = id;
                dirty = true;
            }
        }

        /// <summary>
        /// The online id of a beatmap file, or 0 when it has none.
        /// </summary>
        internal int GetIDByMap(string name)
        {
            lock (io)
            {
                int id;
                return mapIds.TryGetValue(Normalize(name), out id) ? id : 0;
            }
        }

        /// <summary>
        /// Adds a file, or replaces one of the same name when overwrite is set (otherwise an
        /// existing file is kept). Times are stored as given; callers pass UTC.
        /// </summary>
        internal void AddFile(string name, byte[] data, DateTime creationTime, DateTime modifiedTime, bool overwrite)
        {
            CheckWritable();
            name = Normalize(name);
            FileInfo info = new FileInfo(name, 0, data.Length + 4, CryptoHelper.GetMd5ByteArray(data), creationTime, modifiedTime);
            lock (io)
            {
                if (files.ContainsKey(name))
                {
                    if (!overwrite)
                        return;
                    files.Remove(name);
                }
                files.Add(name, new Entry { Info = info, Pending = data });
                dirty = true;
            }
        }

        /// <summary>
        /// Adds every file of a folder (and of its subfolders when recursive is set), named by
        /// their path below it, replacing files of the same name.
        /// </summary>
        internal void AddDirectory(string directory, bool recursive)
        {
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(root, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                string full = Path.GetFullPath(file);
                AddFile(full.Substring(root.Length), File.ReadAllBytes(full), File.GetCreationTimeUtc(full), File.GetLastWriteTimeUtc(full), true);
            }
        }

        /// <summary>
        /// Removes a file, and its beatmap id if it has one.
        /// </summary>
        internal void RemoveFile(string name)
        {
            CheckWritable();
            name = Normalize(name);
            lock (io)
            {
                dirty |= files.Remove(name) | mapIds.Remove(name);
            }
        }

        internal bool FileExists(string name)
        {
            lock (io)
                return files.ContainsKey(Normalize(name));
        }

        /// <summary>
        /// A read-only stream over the file's content, or null when there is no such file.
        /// </summary>
        internal Stream GetFile(string name)
        {
            lock (io)
            {
                Entry entry;
                if (!files.TryGetValue(Normalize(name), out entry))
                    return null;
                return new MemoryStream(entry.Pending ?? ReadStored(entry.Info), false);
            }
        }

        /// <summary>
        /// The files in name order. Offsets are those of the last save; a file added since then
        /// has offset 0.
        /// </summary>
        internal List<FileInfo> GetFileInfo()
        {
            lock (io)
            {
                List<FileInfo> list = new List<FileInfo>(files.Count);
                foreach (Entry entry in files.Values)
                    list.Add(entry.Info);
                return list;
            }
        }

        /// <summary>
        /// Where the first video file's entry lies in the package file (offset from the file's
        /// start) and its length; -1 and 0 when there is no video.
        /// </summary>
        internal void getVideoOffset(out int offset, out int size)
        {
            lock (io)
            {
                foreach (Entry entry in files.Values)
                {
                    if (IsVideoFile(entry.Info.Filename))
                    {
                        offset = DataOffset + entry.Info.Offset;
                        size = entry.Info.Length;
                        return;
                    }
                }
            }
            offset = -1;
            size = 0;
        }

        /// <summary>
        /// Writes the package to its file when it changed since it was opened or saved, or
        /// always when force is set.
        /// </summary>
        internal void Save(bool force = false)
        {
            CheckWritable();
            lock (io)
            {
                if (!dirty && !force)
                    return;

                List<FileInfo> layout = new List<FileInfo>(files.Count);
                int offset = 0;
                foreach (Entry entry in files.Values)
                {
                    FileInfo info = entry.Info;
                    layout.Add(new FileInfo(info.Filename, offset, info.Length, info.Hash, info.CreationTime, info.ModifiedTime));
                    offset += info.Length;
                }
                byte[] meta = MetaBlock();
                byte[] directory = DirectoryBlock(layout);
                byte[] hashMeta = CryptoHelper.GetMd5ByteArray(meta);
                byte[] hashBody = CryptoHelper.GetMd5ByteArray(directory);
                int dataOffset = FixedHeaderLength + 4 + meta.Length + 4 + directory.Length;

                string temporary = path + ".tmp";
                using (FileStream output = new FileStream(temporary, FileMode.Create, FileAccess.Write))
                {
                    SerializationWriter writer = new SerializationWriter(output);
                    writer.Write(Magic, 0, Magic.Length);
                    writer.Write(FormatVersion);
                    writer.Write(hashMeta, 0, 16);
                    writer.Write(hashBody, 0, 16);
                    writer.Write(dataOffset);
                    writer.Write(meta);
                    writer.Write(directory);
                    byte[] buffer = new byte[65536];
                    foreach (Entry entry in files.Values)
                    {
                        if (entry.Pending != null)
                        {
                            writer.Write(entry.Pending.Length);
                            writer.Write(entry.Pending, 0, entry.Pending.Length);
                            continue;
                        }
                        writer.Flush();
                        stream.Position = DataOffset + entry.Info.Offset;
                        for (int left = entry.Info.Length; left > 0;)
                        {
                            int read = stream.Read(buffer, 0, Math.Min(left, buffer.Length));
                            if (read <= 0)
                                throw new EndOfStreamException();
                            output.Write(buffer, 0, read);
                            left -= read;
                        }
                    }
                    writer.Flush();
                }

                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    File.Move(temporary, path);
                }
                finally
                {
                    if (File.Exists(path))
                        stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                int index = 0;
                foreach (Entry entry in files.Values)
                {
                    entry.Info = layout[index++];
                    entry.Pending = null;
                }
                hash_meta = hashMeta;
                hash_body = hashBody;
                DataOffset = dataOffset;
                dirty = false;
            }
        }

        /// <summary>
        /// Closes the file; the package can then no longer read stored files. Osz2Factory forgets
        /// the package and wakes a thread waiting on its handle.
        /// </summary>
        internal void Close()
        {
            lock (io)
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
            Osz2Factory.Release(this);
        }

        /// <summary>
        /// Gives the package file at path the layout of files: each listed file found in the
        /// file's current directory (same name, length and hash) is moved to dataOffset plus its
        /// listed offset, and the file is made totalLength bytes long (or longer, to hold every
        /// listed entry). Entries not found are left as zeros, and the header is left as it is
        /// (callers write the header of the new layout themselves).
        /// </summary>
        internal static void Pad(string path, List<FileInfo> layout, int dataOffset, long totalLength)
        {
            using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                byte[][] contents = new byte[layout.Count][];
                try
                {
                    Header header = ReadHeader(file);
                    Dictionary<string, FileInfo> present = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
                    foreach (FileInfo info in ReadDirectory(header.Directory))
                        present[info.Filename] = info;
                    for (int i = 0; i < layout.Count; i++)
                    {
                        FileInfo wanted = layout[i], have;
                        if (!present.TryGetValue(Normalize(wanted.Filename), out have) || have.Length != wanted.Length || wanted.Hash != null && !SameBytes(have.Hash, wanted.Hash))
                            continue;
                        if (header.DataOffset + (long)have.Offset + have.Length > file.Length)
                            continue;
                        file.Position = header.DataOffset + have.Offset;
                        contents[i] = ReadExactly(file, have.Length);
                    }
                }
                catch (InvalidDataException)
                {
                    // No readable directory: nothing can be moved.
                }
                catch (EndOfStreamException)
                {
                }

                long end = totalLength;
                foreach (FileInfo info in layout)
                    end = Math.Max(end, dataOffset + (long)info.Offset + info.Length);
                file.SetLength(end);
                for (int i = 0; i < layout.Count; i++)
                {
                    if (contents[i] == null)
                        continue;
                    file.Position = dataOffset + (long)layout[i].Offset;
                    file.Write(contents[i], 0, contents[i].Length);
                }
            }
        }

        private void SetMetadata(MapMetaType type, string value)
        {
            lock (io)
            {
                if (value == null)
                    metadata.Remove(type);
                else
                    metadata[type] = value;
                dirty = true;
            }
        }

        private void CheckWritable()
        {
            if (readOnly)
                throw new InvalidOperationException("The package was opened read-only.");
        }

        private void Load(Header header)
        {
            using (SerializationReader reader = new SerializationReader(new MemoryStream(header.Meta)))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    MapMetaType type = (MapMetaType)reader.ReadInt16();
                    metadata[type] = reader.ReadString();
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    string name = reader.ReadString();
                    mapIds[name] = reader.ReadInt32();
                }
            }
            foreach (FileInfo info in ReadDirectory(header.Directory))
                files[info.Filename] = new Entry { Info = info };
            hash_meta = header.HashMeta;
            hash_body = header.HashBody;
            DataOffset = header.DataOffset;
        }

        private byte[] MetaBlock()
        {
            using (MemoryStream block = new MemoryStream())
            using (SerializationWriter writer = new SerializationWriter(block))
            {
                writer.Write(metadata.Count);
                foreach (KeyValuePair<MapMetaType, string> pair in metadata)
                {
                    writer.Write((short)pair.Key);
                    writer.Write(pair.Value);
                }
                writer.Write(mapIds.Count);
                foreach (KeyValuePair<string, int> pair in mapIds)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
                writer.Flush();
                return block.ToArray();
            }
        }

        private static byte[] DirectoryBlock(List<FileInfo> layout)
        {
            using (MemoryStream block = new MemoryStream())
            using (SerializationWriter writer = new SerializationWriter(block))
            {
                writer.Write(layout);
                writer.Flush();
                return block.ToArray();
            }
        }

        private static List<FileInfo> ReadDirectory(byte[] directory)
        {
            using (SerializationReader reader = new SerializationReader(new MemoryStream(directory)))
                return reader.ReadBList<FileInfo>() ?? new List<FileInfo>();
        }

        /// <summary>
        /// Reads and checks the header (everything before the data section).
        /// </summary>
        private static Header ReadHeader(Stream file)
        {
            file.Position = 0;
            SerializationReader reader = new SerializationReader(file);
            if (!SameBytes(reader.ReadBytes(Magic.Length), Magic) || reader.ReadByte() != FormatVersion)
                throw new InvalidDataException("Not a package file.");
            Header header;
            header.HashMeta = ReadExactly(file, 16);
            header.HashBody = ReadExactly(file, 16);
            header.DataOffset = reader.ReadInt32();
            if (header.DataOffset < FixedHeaderLength + 8 || header.DataOffset > file.Length)
                throw new InvalidDataException("The package header is damaged.");
            header.Meta = ReadBlock(reader, header.DataOffset);
            header.Directory = ReadBlock(reader, header.DataOffset);
            if (header.DataOffset != FixedHeaderLength + 4 + header.Meta.Length + 4 + header.Directory.Length
                || !SameBytes(CryptoHelper.GetMd5ByteArray(header.Meta), header.HashMeta)
                || !SameBytes(CryptoHelper.GetMd5ByteArray(header.Directory), header.HashBody))
                throw new InvalidDataException("The package header is damaged.");
            return header;
        }

        /// <summary>
        /// Reads a block of the header (an Int32 length and the bytes), which cannot be longer
        /// than the header.
        /// </summary>
        private static byte[] ReadBlock(SerializationReader reader, int headerLength)
        {
            int length = reader.ReadInt32();
            if (length < 0 || length > headerLength)
                throw new InvalidDataException("The package header is damaged.");
            return ReadExactly(reader.BaseStream, length);
        }

        /// <summary>
        /// The stored content of a file (its entry without the length in front).
        /// </summary>
        private byte[] ReadStored(FileInfo info)
        {
            if (stream == null)
                throw new ObjectDisposedException(path, "The package is closed.");
            stream.Position = DataOffset + info.Offset;
            byte[] entry = ReadExactly(stream, info.Length);
            if (info.Length < 4 || BitConverter.ToInt32(entry, 0) != info.Length - 4)
                throw new InvalidDataException("Damaged entry " + info.Filename + ".");
            byte[] content = new byte[info.Length - 4];
            Buffer.BlockCopy(entry, 4, content, 0, content.Length);
            return content;
        }

        private static byte[] ReadExactly(Stream source, int count)
        {
            byte[] bytes = new byte[count];
            for (int done = 0; done < count;)
            {
                int read = source.Read(bytes, done, count - done);
                if (read <= 0)
                    throw new EndOfStreamException();
                done += read;
            }
            return bytes;
        }

        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        private static string Normalize(string name)
        {
            return name.Replace('\\', '/');
        }

        private static bool HasExtension(string name, string[] extensions)
        {
            int dot = name.LastIndexOf('.');
            if (dot < 0 || dot < name.LastIndexOfAny(new[] { '/', '\\' }))
                return false;
            return Array.IndexOf(extensions, name.Substring(dot).ToLowerInvariant()) >= 0;
        }
    }
}
