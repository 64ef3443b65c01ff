// Stand-in for the MonoTorrent library (MonoTorrent.Client), not the real one: an engine with no
// peers that transfers nothing. A torrent's state follows Start, Pause and Stop, its progress stays
// where it is, no speed is ever above 0 and PeersFound never fires, so the caller's own handling of
// a stalled torrent runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MonoTorrent.BEncoding;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Common;
using MonoTorrent.Dht;

namespace MonoTorrent.Client.Encryption
{
    public enum EncryptionTypes
    {
        None,
        RC4Full,
        All
    }
}

namespace MonoTorrent.Client
{
    public sealed class EngineSettings
    {
        public EngineSettings(string savePath, int listenPort, int globalMaxConnections, int globalMaxHalfOpenConnections,
            int globalMaxDownloadSpeed, int globalMaxUploadSpeed, EncryptionTypes allowedEncryption)
        {
            SavePath = savePath;
            ListenPort = listenPort;
            GlobalMaxConnections = globalMaxConnections;
            GlobalMaxHalfOpenConnections = globalMaxHalfOpenConnections;
            GlobalMaxDownloadSpeed = globalMaxDownloadSpeed;
            GlobalMaxUploadSpeed = globalMaxUploadSpeed;
            AllowedEncryption = allowedEncryption;
        }

        public string SavePath { get; }
        public int ListenPort { get; set; }
        public int GlobalMaxConnections { get; }
        public int GlobalMaxHalfOpenConnections { get; }
        public int GlobalMaxDownloadSpeed { get; }
        public int GlobalMaxUploadSpeed { get; }
        public EncryptionTypes AllowedEncryption { get; }
        public bool PreferEncryption { get; set; }
        public int MaxReadRate { get; set; }
        public int MaxWriteRate { get; set; }
    }

    public sealed class TorrentSettings
    {
        public bool EnablePeerExchange { get; set; }
        public TimeSpan TimeToWaitUntilIdle { get; set; }
    }

    /// <summary>A torrent's transfer figures: all 0, as nothing moves.</summary>
    public sealed class ConnectionMonitor
    {
        public int DownloadSpeed { get; }
        public int UploadSpeed { get; }
        public long DataBytesDownloaded { get; }
        public long DataBytesUploaded { get; }
    }

    public sealed class ConnectionManager
    {
        public int OpenConnections => 0;
    }

    public sealed class ClientEngine : IDisposable
    {
        private readonly List<TorrentManager> torrents = new List<TorrentManager>();

        public ClientEngine(EngineSettings settings)
        {
            Settings = settings;
        }

        public EngineSettings Settings { get; set; }
        public ConnectionManager ConnectionManager { get; } = new ConnectionManager();
        public DhtEngine DhtEngine { get; private set; }
        public int TotalDownloadSpeed => 0;
        public int TotalUploadSpeed => 0;

        /// <summary>Takes the endpoint's port as the listen port; no socket is opened.</summary>
        public void ChangeListenEndpoint(IPEndPoint endpoint)
        {
            Settings.ListenPort = endpoint.Port;
        }

        public void RegisterDht(DhtEngine engine)
        {
            DhtEngine = engine;
        }

        public void Register(TorrentManager manager)
        {
            if (torrents.Contains(manager))
                throw new InvalidOperationException("This torrent is already registered.");
            torrents.Add(manager);
        }

        public void Unregister(TorrentManager manager)
        {
            torrents.Remove(manager);
        }

        public void Dispose()
        {
            torrents.Clear();
        }
    }

    public sealed class TorrentManager
    {
        public TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
        {
            Torrent = torrent;
            SavePath = savePath;
        }

        public Torrent Torrent { get; }
        public string SavePath { get; private set; }
        public TorrentState State { get; private set; } = TorrentState.Stopped;
        /// <summary>Percent done: no piece is hashed or downloaded, so it stays 0.</summary>
        public double Progress => 0;
        public ConnectionMonitor Monitor { get; } = new ConnectionMonitor();
        /// <summary>Peers connected for this torrent: there are none.</summary>
        public int OpenConnections => 0;

        public event EventHandler<TorrentStateChangedEventArgs> TorrentStateChanged;
        /// <summary>Never raised: no piece is hashed.</summary>
        public event EventHandler<PieceHashedEventArgs> PieceHashed;
        /// <summary>Never raised: there are no peers.</summary>
        public event EventHandler<PeersAddedEventArgs> PeersFound;

        /// <summary>Stopped or paused: goes to Downloading, where it stays.</summary>
        public void Start()
        {
            if (State == TorrentState.Stopped || State == TorrentState.Paused)
                ChangeState(TorrentState.Downloading);
        }

        public void Pause()
        {
            if (State == TorrentState.Downloading)
                ChangeState(TorrentState.Paused);
        }

        /// <summary>Goes through Stopping to Stopped before it returns.</summary>
        public void Stop()
        {
            if (State == TorrentState.Stopped)
                return;
            ChangeState(TorrentState.Stopping);
            ChangeState(TorrentState.Stopped);
        }

        /// <summary>Checks that the data is this torrent's; it holds no pieces to take over.</summary>
        public void LoadFastResume(FastResume data)
        {
            if (!Toolbox.ByteMatch(data.InfoHash, Torrent.InfoHash.Hash))
                throw new ArgumentException("The fast resume data belongs to another torrent.");
        }

        public FastResume SaveFastResume()
        {
            return new FastResume(Torrent.InfoHash.Hash);
        }

        /// <summary>Moves the torrent's files that exist under SavePath to the same places under path.</summary>
        public void MoveFiles(string path, bool overWriteExisting)
        {
            if (State != TorrentState.Stopped)
                throw new InvalidOperationException("The torrent must be stopped to move its files.");
            foreach (TorrentFile file in Torrent.Files)
            {
                string source = Path.Combine(SavePath, file.Path);
                string target = Path.Combine(path, file.Path);
                if (!File.Exists(source))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (overWriteExisting && File.Exists(target))
                    File.Delete(target);
                File.Move(source, target);
            }
            SavePath = path;
        }

        private void ChangeState(TorrentState state)
        {
            TorrentState old = State;
            State = state;
            TorrentStateChanged?.Invoke(this, new TorrentStateChangedEventArgs(this, old, state));
        }
    }

    /// <summary>
    /// What a torrent keeps between runs: here only its info hash, as no piece is ever verified.
    /// </summary>
    public sealed class FastResume
    {
        internal readonly byte[] InfoHash;

        internal FastResume(byte[] infoHash)
        {
            InfoHash = infoHash;
        }

        public FastResume(BEncodedDictionary data)
        {
            InfoHash = data.Get<BEncodedString>("infohash")?.Bytes ?? throw new ArgumentException("Fast resume data without an info hash.");
        }

        public BEncodedDictionary Encode()
        {
            BEncodedDictionary data = new BEncodedDictionary();
            data["infohash"] = new BEncodedString(InfoHash);
            return data;
        }
    }

    public sealed class TorrentStateChangedEventArgs : EventArgs
    {
        internal TorrentStateChangedEventArgs(TorrentManager manager, TorrentState oldState, TorrentState newState)
        {
            TorrentManager = manager;
            OldState = oldState;
            NewState = newState;
        }

        public TorrentManager TorrentManager { get; }
        public TorrentState OldState { get; }
        public TorrentState NewState { get; }
    }

    public sealed class PeersAddedEventArgs : EventArgs
    {
        public int NewPeers { get; }
        public int ExistingPeers { get; }
    }

    public sealed class PieceHashedEventArgs : EventArgs
    {
    }
}
