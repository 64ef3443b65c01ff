/*
 * Opens beatmap torrent containers from disk, exports new ones from a package, and fetches
 * containers and signed checksums from web endpoints. TryLoadBeatmap and RequestBeatmapDownload
 * both build BeatmapTorrent objects, and the download also writes the received bytes into
 * TorrentService.TorrentFileDirectory under the torrent's own name. ExportTorrents writes its
 * outputs to TorrentService.ImportDirectory through DoExecute. The two request methods hand their
 * result to a callback and pass null on failure instead of throwing.
 */
using System;
using osu_common.Helpers;
using System.IO;

using osu_common.Libraries.NetLib;
using osu_common.Libraries.Osz2;

static class BeatmapTools
{
    private const string TorrentSuffix = ".suffix1";
    private const string NameToReplace = "search";
    private const string NameReplacement = "replacement";
    private const string VideoPackageSuffix = ".suffix2";

    internal static BeatmapTorrent TryLoadBeatmap(string song)
    {
        string basename = Path.GetFileName(song);
        // Files already in the torrent directory are refused, judged by exact string equality of
        // the directory part.
        if (Path.GetDirectoryName(song) == TorrentService.TorrentFileDirectory)
        {
            TorrentService.ReportStatus("This package cannot be loaded from this folder.");
            return null;
        }

        BeatmapTorrent selectedContainer = null;

        // Any failure while parsing the container becomes a status message and a null result.
        try
        {
            selectedContainer = new BeatmapTorrent(song);
        }
        catch (Exception)
        {
            TorrentService.ReportStatus(string.Format("Cannot open {0}.", basename));
            return null;
        }

        return selectedContainer;
    }

    internal static void RequestBeatmapDownload(int beatmap_id, bool publish, MagnetHandler complete)
    {
        DataNetRequest dn = new DataNetRequest(string.Format(EndpointUrls.ProfileUrl, beatmap_id, publish ? 1 : 0, ConfigManager.Username, ConfigManager.PasswordHash));
        dn.onFinish += (data, e) =>
        {
            // A missing body or a network error reaches the caller as a null container.
            if (data == null || e != null)
            {
                complete(null);
                return;
            }

            try
            {
                using (MemoryStream m = new MemoryStream(data, false))
                {
                    // The data is parsed before it is written, so a container that cannot be read
                    // never reaches disk, and the stored name comes from the torrent inside it.
                    BeatmapTorrent c = new BeatmapTorrent(m);
                    string path = Path.Combine(TorrentService.TorrentFileDirectory, c.StoredFileName);

                    using (Stream s = new FileStream(path, FileMode.Create))
                        s.Write(data, 0, data.Length);

                    // The stream constructor leaves SourcePath unset, so it is filled in here once
                    // the file exists.
                    c.SourcePath = path;

                    // Unlike RequestMetadata, complete is called directly from the finish handler
                    // rather than through GameHost.Scheduler.
                    complete(c);
                }
            }
            catch
            {
                complete(null);
            }
        };
        NetManager.AddRequest(dn);
    }

    internal static void ExportTorrents(string path)
    {
        string fullPath = Path.GetFullPath(path);
        MapPackage package = new MapPackage(fullPath, null, false, true);
        bool hasVideo = !string.IsNullOrEmpty(package.GetMetadata(MapMetaType.VideoDataLength));
        string target = Path.Combine(TorrentService.ImportDirectory, Path.GetFileName(path));

        // Outputs share the source file name: the encrypted container with ".osz2" appended and
        // the bare torrent with TorrentSuffix. When the package reports video data, a marked
        // container is also written, with NameToReplace substituted in its name.
        DoExecute(BeatmapTorrent.CreateTorrentPackage(fullPath, false), target + ".osz2");
        DoExecute(BeatmapTorrent.CreateTorrentStream(fullPath), target + TorrentSuffix);

        Console.WriteLine(BitConverter.ToString(package.hash_body));

        if (hasVideo)
            DoExecute(BeatmapTorrent.CreateTorrentPackage(fullPath, true), target.Replace(NameToReplace, NameReplacement) + VideoPackageSuffix);
    }

    static void DoExecute(Stream fs, string filename)
    {
        using (Stream writer = new FileStream(filename, FileMode.Create))
        {
            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            writer.Write(buffer, 0, buffer.Length);
        }
    }

    public static void RequestMetadata(int beatmap_id, ChecksumHandler complete)
    {
        StringNetRequest sn = new StringNetRequest(string.Format(EndpointUrls.NewsUrl, beatmap_id));
        sn.onFinish += delegate (string s, Exception ex)
        {
            // The reply is expected as three '|' separated fields: a leading '1', 32 hex
            // characters, then the signature. A null reply is split as empty so the check below
            // rejects it.
            string[] p = (s ?? string.Empty).Split(new char[] { '|' });
            if (string.IsNullOrEmpty(s) || s[0] != '1' || p.Length != 3 || p[1].Length != 32)
            {
                GameHost.Scheduler.Add(delegate { complete(null, null); });
                return;
            }

            string pub = p[1];
            string sig = p[2];

            byte[] pub_bytes = new byte[16];
            byte[] sig_bytes = new byte[16];

            // Each pair of hex digits becomes one byte. For example, i = 0 reads characters 0–1
            // into byte 0, i = 30 reads characters 30–31 into byte 15, and "a0" gives 160.
            for (int i = 0; i < 32; i += 2)
            {
                pub_bytes[i / 2] = Convert.ToByte(pub.Substring(i, 2), 16);
                sig_bytes[i / 2] = Convert.ToByte(sig.Substring(i, 2), 16);
            }

            // Both success and failure reach complete through GameHost.Scheduler.
            GameHost.Scheduler.Add(delegate
            {
                complete(pub_bytes, sig_bytes);
            });
        };

        NetManager.AddRequest(sn);
    }
}
