/*
 * Holds one torrent's displayed state and its MonoTorrent manager. StateChangedHandler starts as
 * an empty delegate, so it can be invoked without a null check.
 */
using System;
using MonoTorrent.Client;
using MonoTorrent.Common;

class TorrentItem
{
    internal TorrentState State;

    internal string Name;
    internal string Location;

    internal double Progress;

    internal int DownloadSpeed;
    internal int Peers;

    internal long Downloaded;
    internal long Uploaded;

    internal bool IsSeeding;

    internal long Size;

    internal TorrentManager Manager;

    internal TorrentStateChangedHandler StateChangedHandler = delegate { };
}
