/*
 * Keeps display snapshots (TorrentItem) of torrents alongside the engine's total transfer figures.
 * CreateSnapshot registers a snapshot under its torrent's name, keeping _names and _torrentItems
 * at matching indices under list_lock. FindSnapshot and RemoveTorrent locate entries by that name.
 * Refresh runs once from the constructor; it copies the engine totals, updates each snapshot from
 * the TorrentManager at the same position in the torrent list, then raises Refreshed.
 * HandleStateChange sets a snapshot's state and queues its handler on the game scheduler.
 */
using MonoTorrent.Client;
using MonoTorrent.Common;
using System;
using System.Collections.Generic;

/// <summary>
/// Track torrent events
/// </summary>
internal class TorrentStatusTracker
{
	private readonly ClientEngine _clientEngine;
	/// <summary>
	/// Shared with the caller, not copied. Refresh pairs these managers with snapshots by position,
	/// so the i-th manager updates the i-th snapshot.
	/// </summary>
	private List<TorrentManager> _torrents;
	private List<TorrentItem> _torrentItems;
    /// <summary>
    /// Parallel to _torrentItems: the name at index i belongs to the item at index i. Both lists
    /// are only changed together under list_lock.
    /// </summary>
    private List<string> _names;
	private int _downloadSpeed;
	private int _uploadSpeed;
	private int _uploadingTorrents;

	internal bool HasActiveTorrents
	{
		get
		{
			return this._torrents.Exists(delegate (TorrentManager a)
			{
				return a.State != TorrentState.Stopped;
			});
		}
	}

	internal int TotalDownloadSpeed
	{
		get
		{
			return this._downloadSpeed;
		}
		private set
		{
			this._downloadSpeed = value;
		}
	}

	internal int TotalUploadSpeed
	{
		get
		{
			return this._uploadSpeed;
		}
		private set
		{
			this._uploadSpeed = value;
		}
	}

	internal int OpenConnections
	{
		get
		{
			return this._uploadingTorrents;
		}
		private set
		{
			this._uploadingTorrents = value;
		}
	}

	private object list_lock = new object();

	/// <summary>
	/// Starts as an empty delegate so Refresh can invoke it with no null check.
	/// </summary>
	internal SimpleCallback Refreshed = new SimpleCallback(delegate ()
	{
	});

	internal TorrentStatusTracker(List<TorrentManager> torrents, ClientEngine clientEngine)
	{
		this._clientEngine = clientEngine;
		this._torrents = torrents;
		int capacity = torrents.Count;
        this._names = new List<string>(capacity);
        this._torrentItems = new List<TorrentItem>(capacity);
		Refresh();
	}

	/// <summary>
	/// v becomes IsSeeding. Size comes from the first file only, so a torrent with files of 10 and
	/// 20 bytes reports 10.
	/// </summary>
	internal TorrentItem CreateSnapshot(TorrentManager torrent, bool v)
	{
		TorrentItem torrentItem = new TorrentItem();
		torrentItem.State = torrent.State;
		torrentItem.Name = torrent.Torrent.Name;
		torrentItem.Location = torrent.Torrent.Comment;
		torrentItem.Progress = torrent.Progress;
		torrentItem.DownloadSpeed = torrent.Monitor.DownloadSpeed;
		torrentItem.Peers = torrent.OpenConnections;
		torrentItem.Uploaded = torrent.Monitor.DataBytesUploaded;
		torrentItem.Downloaded = torrent.Monitor.DataBytesDownloaded;
		torrentItem.IsSeeding = v;
		torrentItem.Size = torrent.Torrent.Files[0].Length;
		torrentItem.Manager = torrent;
		TorrentItem item = torrentItem;
		lock (list_lock)
		{
			this._names.Add(torrent.Torrent.Name);
            this._torrentItems.Add(item);
		}
		return item;
	}

	internal void RemoveTorrent(TorrentManager torrent)
	{
		lock (list_lock)
		{
			// With duplicate names, IndexOf returns the first match, so the earliest matching
			// entry is removed from both lists.
			int num = _names.IndexOf(torrent.Torrent.Name);
			_names.RemoveAt(num);
            _torrentItems.RemoveAt(num);
		}
	}

	internal TorrentItem FindSnapshot(string name)
	{
        TorrentItem torrentItem = null;
		lock (list_lock)
		{
			int index = this._names.IndexOf(name);
			if (index != -1)
			{
				torrentItem = this._torrentItems[index];
			}
		}
		if (torrentItem == null)
		{
			throw new KeyNotFoundException();
		}
		return torrentItem;
	}

	internal void HandleStateChange(string name, TorrentState newState, TorrentState hasStarted)
	{
		StateChangeNotifier _d = new StateChangeNotifier();
		_d.NewState = newState;
		// Nothing is queued when the third argument is Stopped or Stopping. Otherwise the snapshot
		// takes that state at once, while the handler, run later by the scheduler, receives
		// newState.
		switch (hasStarted)
		{
		case TorrentState.Stopped:
		case TorrentState.Stopping:
			break;
		default:
			_d.Snapshot = this.FindSnapshot(name);
			_d.Snapshot.State = hasStarted;
			GameHost.Scheduler.Add(new osu_common.Helpers.VoidDelegate(_d.RaiseStateChanged));
			break;
		}
	}

	private sealed class StateChangeNotifier
	{
		public TorrentState NewState;
		public TorrentItem Snapshot;

		public StateChangeNotifier()
		{
		}

		internal void RaiseStateChanged()
		{
            this.Snapshot.StateChangedHandler(this.NewState, this.Snapshot);
		}
	}

    internal void Refresh()
    {
        this.TotalDownloadSpeed = this._clientEngine.TotalDownloadSpeed;
        this.TotalUploadSpeed = this._clientEngine.TotalUploadSpeed;
        this.OpenConnections = this._clientEngine.ConnectionManager.OpenConnections;
        List<TorrentItem> list;
        // The items are copied under the lock so the per-item updates below can run without
        // holding it while CreateSnapshot or RemoveTorrent change the stored list.
        lock (list_lock)
        {
            list = new List<TorrentItem>(_torrentItems);
        }
        var count = list.Count;
        for (var i = 0; i < count; i++)
        {
            TorrentItem torrentItem = list[i];
            TorrentManager torrentManager = this._torrents[i];
            torrentItem.Progress = torrentManager.Progress;
            var monitor = torrentManager.Monitor;
            torrentItem.DownloadSpeed = monitor.DownloadSpeed;
            torrentItem.Peers = torrentManager.OpenConnections;
            torrentItem.Uploaded = monitor.DataBytesUploaded;
            torrentItem.Downloaded = monitor.DataBytesDownloaded;
        }
        lock (list_lock)
        {
            // Modify the stored list
            int count2 = this._torrentItems.Count;
            int count3 = list.Count;
            // If the TorrentManager has been added, add the tracker to the list we're currently using
            if (count2 > count3)
            {
                list.Add(this._torrentItems[count2 - 1]);
            }
            // else, if it's been removed, remove the tracker
            else if (count2 < count3)
            {
                list = new List<TorrentItem>(this._torrentItems);
            }
            // The reconciled copy replaces the stored list, so later CreateSnapshot calls add to
            // this instance.
            _torrentItems = list;
        }
        this.Refreshed();
    }
}
