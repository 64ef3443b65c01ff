/*
 * Runs a MonoTorrent client engine that downloads beatmap torrents and hands finished downloads
 * over for import. Initialize sets up the folders. It loads saved DHT nodes and fast-resume data,
 * both stored encrypted with encryptionKey, and registers every torrent file found on disk.
 * StartAllTorrents starts the managers and a loop thread that owns scheduler. Imports and removals
 * run as delegates on that scheduler, and results reach the caller through GameHost.Scheduler. A
 * torrent that reaches Seeding is stopped and queued in torrentsToRemove, and the loop then moves
 * its data to TempDirectory and its torrent file to ImportDirectory. Shutdown waits for the loop
 * to finish, then writes the resume data and the DHT nodes back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using MonoTorrent.Common;
using MonoTorrent.Dht;
using MonoTorrent.Dht.Listeners;
using osu_common.Helpers;
using osu_common.Libraries.Osz2;

internal static class TorrentService
{
  private static string dhtNodes;
  private static string baseFolder;
  private static string downloadDirectory;
  private static string fastresumePath;
  internal static string TorrentFileDirectory;
  internal static string ImportDirectory;
  private static string tempDirectory;
  private static ClientEngine clientEngine;
  private static List<TorrentManager> torrents;
  private static List<TorrentManager> torrentsToStart;
  /// <summary>
  /// Starts as the names of matching files in ImportDirectory; names are removed as their torrents
  /// are loaded or imported.
  /// </summary>
  private static List<string> rilevamenti;
  private static List<TorrentManager> torrentsToRemove;
  private static EngineOptions engineOptions;
  private static TorrentStatusTracker catalog;
  private static bool isRunning;
  /// <summary>
  /// Exists only while the loop thread runs; it is created at the start of loop and set to null
  /// when loop ends. Work queued through it must therefore wait until StartAllTorrents has run.
  /// </summary>
  internal static SleepScheduler scheduler;
  /// <summary>
  /// Guards torrentsToRemove, which engine state-change events write and the loop thread reads.
  /// </summary>
  private static readonly object sync = new object();
  private static TorrentSettings torrentSettings = new TorrentSettings();
  private static TorrentSettings newOptions = new TorrentSettings();
  internal static readonly Random RandomSource = new Random();
  private static SleepHandle sleepHandle = new SleepHandle();
  internal static TorrentStateChangedHandler EngineEvents = delegate { };
  internal static EmptyCallback StartupHook = delegate { };
  /// <summary>
  /// Starts as a thread that is never started, so it is not null and IsAlive is false; Shutdown's
  /// wait then returns at once if the loop never ran.
  /// </summary>
  private static Thread loopThread = new Thread(delegate() { });
  /// <summary>
  /// Starts with five null entries; ReportStatus drops one and adds one each time, so the list
  /// always holds five.
  /// </summary>
  private static LinkedList<string> log = new LinkedList<string>(new string[5]);
  private static List<TorrentManager> updatableTorrents = new List<TorrentManager>();
  /// <summary>
  /// The same ARCFOUR key is used to decrypt in InitializeEngine and to encrypt in Shutdown, so
  /// files written by one are readable by the other.
  /// </summary>
  private static readonly uint[] encryptionKey = Module1.rz<uint[]>(1495103512);
  /// <summary>
  /// Set once by Shutdown; from then on a repeat Shutdown returns early and loop refuses to start.
  /// </summary>
  private static bool shutdownStarted = false;

  internal static string DownloadDirectory
  {
    get
    {
      return downloadDirectory;
    }
    private set
    {
      downloadDirectory = value;
    }
  }

  internal static string TempDirectory
  {
    get
    {
      return tempDirectory;
    }
    private set
    {
      tempDirectory = value;
    }
  }

  internal static TorrentStatusTracker Catalog
  {
    get
    {
      return catalog;
    }
    private set
    {
      catalog = value;
    }
  }

  internal static bool IsRunning
  {
    get
    {
      return isRunning;
    }
    private set
    {
      isRunning = value;
    }
  }

  internal static bool HasScheduler
  {
    get
    {
      return scheduler != null;
    }
  }

  /// <summary>
  /// Must run before anything else here: it sets every path and list the other methods use, then
  /// builds the engine.
  /// </summary>
  internal static void Initialize(EngineOptions a)
  {
    baseFolder = Path.Combine(Environment.CurrentDirectory, Module1.ry<string>(337919754));
    string path1 = Path.Combine(Environment.CurrentDirectory, Module1.rw<string>(-1011480919));
    TorrentFileDirectory = Path.Combine(baseFolder, Module1.rx<string>(-947216390));
    ImportDirectory = Path.Combine(baseFolder, Module1.rx<string>(128716590));
    DownloadDirectory = Path.Combine(TorrentFileDirectory, Module1.rx<string>(1028752763));
    fastresumePath = Path.Combine(path1, Module1.sa<string>(-1556040287));
    dhtNodes = Path.Combine(path1, Module1.ry<string>(2099163218));
    TempDirectory = Path.Combine(Environment.CurrentDirectory, Module1.rw<string>(415283171));
    if (!Directory.Exists(ImportDirectory))
      Directory.CreateDirectory(ImportDirectory);
    if (!Directory.Exists(DownloadDirectory))
      Directory.CreateDirectory(DownloadDirectory);
    if (!Directory.Exists(TempDirectory))
      Directory.CreateDirectory(TempDirectory);
    torrents = new List<TorrentManager>();
    torrentsToStart = new List<TorrentManager>();
    torrentsToRemove = new List<TorrentManager>();
    engineOptions = a;
    // TimeSpan(hours, minutes, seconds): 500 seconds, which is 8 min 20 s; the 100 below is 1 min
    // 40 s.
    torrentSettings.TimeToWaitUntilIdle = new TimeSpan(0, 0, 500);
    torrentSettings.EnablePeerExchange = true;
    newOptions.TimeToWaitUntilIdle = new TimeSpan(0, 0, 100);
    IsRunning = false;
    InitializeEngine();
  }

  private static void InitializeEngine()
  {
    Torrent torrent = null;
    FastEncryptionProvider encryptionProvider = new FastEncryptionProvider();
    encryptionProvider.SetKey(encryptionKey, EncryptionMethod.ARCFOUR);
    clientEngine = new ClientEngine(engineOptions.EngineSettings);
    // The engine and the DHT listener created below both use Settings.ListenPort.
    clientEngine.ChangeListenEndpoint(new IPEndPoint(IPAddress.Any, clientEngine.Settings.ListenPort));
    Catalog = new TorrentStatusTracker(torrents, clientEngine);
    byte[] nodes = null;
    // A missing or unreadable node file is reported, and the DHT then starts with whatever nodes
    // holds, which may be null.
    try
    {
      nodes = File.ReadAllBytes(dhtNodes);
      encryptionProvider.Decrypt(nodes);
    }
    catch
    {
      ReportStatus(Module1.rz<string>(1629131655));
    }
    DhtListener dhtListener = new DhtListener(new IPEndPoint(IPAddress.Any, clientEngine.Settings.ListenPort));
    DhtEngine engine = new DhtEngine(dhtListener);
    clientEngine.RegisterDht(engine);
    dhtListener.Start();
    clientEngine.DhtEngine.Start(nodes);
    BEncodedDictionary torrentInfoHashDict;
    // If the fast-resume file fails to read or decode, an empty dictionary is used, so every
    // torrent loads without resume data.
    try
    {
      byte[] buffer = File.ReadAllBytes(fastresumePath);
      encryptionProvider.Decrypt(buffer);
      torrentInfoHashDict = BEncodedValue.Decode<BEncodedDictionary>(buffer);
    }
    catch
    {
      ReportStatus(Module1.sa<string>(-398814539));
      torrentInfoHashDict = new BEncodedDictionary();
    }
    TorrentManager torrentManager = null;
    rilevamenti = new List<string>(Directory.GetFiles(ImportDirectory, Module1.rw<string>(992424507)));
    rilevamenti = rilevamenti.ConvertAll<string>(path => Path.GetFileName(path));
    // Only files whose lowercased name ends with the given suffix are loaded; a file that fails to
    // parse is reported and skipped, and the rest still load.
    foreach (string file in Directory.GetFiles(TorrentFileDirectory))
    {
      if (file.ToLower().EndsWith(Module1.rx<string>(1447338943)))
      {
        try
        {
          torrent = new BeatmapTorrent(file).Torrent;
        }
        catch (Exception)
        {
          ReportStatus(string.Format(Module1.sa<string>(1438046212), file));
          continue;
        }
        torrentManager = new TorrentManager(torrent, DownloadDirectory, torrentSettings);
        // Resume entries are keyed by the hex info hash, which is the same key Shutdown uses when
        // it writes them.
        if (torrentInfoHashDict.ContainsKey(torrent.InfoHash.ToHex()))
        {
          torrentManager.LoadFastResume(new FastResume((BEncodedDictionary) torrentInfoHashDict[torrent.InfoHash.ToHex()]));
        }
        clientEngine.Register(torrentManager);
        torrents.Add(torrentManager);
        rilevamenti.Remove(torrent.Name + Module1.sa<string>(-1889975983));
        Catalog.CreateSnapshot(torrentManager, false);
        torrentManager.PeersFound += new EventHandler<PeersAddedEventArgs>(OnPeersFound);
        NotificationOverlay.AddTracked(new BeatmapDownload(torrent.Name, false));
      }
    }
  }

  /// <summary>
  /// Only swaps the engine settings; registered torrents and the listen endpoint set in
  /// InitializeEngine are left as they are.
  /// </summary>
  public static void ApplySettings(EngineOptions a)
  {
    clientEngine.Settings = a.EngineSettings;
  }

  /// <summary>
  /// Loads the beatmap on the scheduler thread, then hands it to FinishTorrentImport, which queues
  /// further work on the scheduler.
  /// </summary>
  public static void QueueTorrentImport(string path, KeyResultCallback callback)
  {
    scheduler.Add(delegate
    {
      BeatmapTorrent beatmap = BeatmapTools.TryLoadBeatmap(path);
      FinishTorrentImport(beatmap, callback);
    });
  }

  /// <summary>
  /// Every path ends by queuing callback on GameHost.Scheduler, with (true, file name) on success
  /// or (false, "") on failure.
  /// </summary>
  public static void FinishTorrentImport(BeatmapTorrent beatmap, KeyResultCallback callback)
  {
    scheduler.Add(delegate
    {
      if (beatmap == null)
      {
        GameHost.Scheduler.Add(delegate { callback(false, ""); });
        return;
      }
      BeatmapTools.RequestMetadata(beatmap.FormatVersion, delegate(byte[] bodyHash, byte[] metaHash)
      {
        if (bodyHash != null)
        {
          // When the server returns hashes and either one differs from the beatmap's expected
          // hashes, a fresh torrent is downloaded and added in place of the local one.
          if (!Toolbox.ByteMatch(beatmap.ExpectedBodyHash, bodyHash) || !Toolbox.ByteMatch(beatmap.ExpectedMetaHash, metaHash))
          {
            BeatmapTools.RequestBeatmapDownload(beatmap.FormatVersion, beatmap.HasVideo, delegate(BeatmapTorrent downloaded)
            {
              scheduler.Add(delegate
              {
                if (downloaded != null && AddBeatmapTorrent(downloaded, bodyHash) != null)
                {
                  GameHost.Scheduler.Add(delegate { callback(true, downloaded.FileName); });
                  return;
                }
                GameHost.Scheduler.Add(delegate { callback(false, ""); });
              });
            });
            return;
          }
        }
        // Reached when the hashes match or no bodyHash came back; a null bodyHash is reported as a
        // failure.
        if (beatmap == null || bodyHash == null)
        {
          ReportStatus(Module1.sa<string>(-68657098));
          GameHost.Scheduler.Add(delegate { callback(false, ""); });
          return;
        }
        if (beatmap != null && bodyHash != null && AddBeatmapTorrent(beatmap, bodyHash) != null)
        {
          GameHost.Scheduler.Add(delegate { callback(true, beatmap.FileName); });
          return;
        }
        GameHost.Scheduler.Add(delegate { callback(false, ""); });
      });
    });
  }

  /// <summary>
  /// Returns null when the torrent is already loaded (same Torrent object or same name as the
  /// file), when the package exists with matching hashes, or when a copy fails; otherwise it
  /// registers the torrent and returns beatmap.
  /// </summary>
  private static BeatmapTorrent AddBeatmapTorrent(BeatmapTorrent beatmap, byte[] hash)
  {
    bool flag = false;
    if (torrents.Exists(m => m.Torrent == beatmap.Torrent || m.Torrent.Name == beatmap.FileName))
    {
      ReportStatus(Module1.sa<string>(-445440137));
      return null;
    }
    if (beatmap.PackageFound)
    {
      // A package with differing hashes is copied into place, and the torrent is then registered
      // with waitForHash set.
      if (!beatmap.HashesMatch)
      {
        try
        {
          beatmap.CopyToTarget();
          rilevamenti.Remove(rilevamenti.Find(name => name == beatmap.Torrent.Name));
          torrentsToStart.Remove(torrentsToStart.Find(m => m.Torrent == beatmap.Torrent));
          flag = true;
        }
        catch (Exception)
        {
          ReportStatus(Module1.rw<string>(-471027148));
          // On a failed copy, deleting the source file is queued on the scheduler; any error from
          // that delete is ignored.
          scheduler.Add(delegate
          {
            try
            {
              if (File.Exists(beatmap.SourcePath))
                File.Delete(beatmap.SourcePath);
            }
            catch
            {
            }
          }, true);
          return null;
        }
      }
      else
      {
        ReportStatus(Module1.rx<string>(-2058207866));
        return null;
      }
    }
    try
    {
      string target = PathInFolder(TorrentFileDirectory, beatmap.StoredFileName, "");
      // The torrent file is copied into TorrentFileDirectory under StoredFileName, replacing an
      // existing file, unless the source already is that target.
      if (!target.Equals(beatmap.SourcePath))
      {
        if (File.Exists(target))
          File.Delete(target);
        File.Copy(beatmap.SourcePath, target);
      }
    }
    catch
    {
      ReportStatus(Module1.ry<string>(-1971271845));
      return null;
    }
    fileOpenedCallback(beatmap.Torrent, true, flag);
    return beatmap;
  }

  /// <summary>
  /// Throws if the torrent is already tracked in torrents or torrentsToStart. It subscribes state
  /// changes only while running, because StartAllTorrents subscribes torrents added before the
  /// start. It starts the torrent at once only when addingIsImportant is set and the engine is
  /// running.
  /// </summary>
  private static TorrentItem fileOpenedCallback(Torrent torrent, bool addingIsImportant, bool waitForHash)
  {
    TorrentManager torrentManager = new TorrentManager(torrent, DownloadDirectory, torrentSettings);
    if (IsRegistered(torrent))
      throw new Exception(Module1.rx<string>(2078996198));
    torrentManager.PieceHashed += new EventHandler<PieceHashedEventArgs>(OnPieceHashed);
    clientEngine.Register(torrentManager);
    torrents.Add(torrentManager);
    if (IsRunning)
      torrentManager.TorrentStateChanged += new EventHandler<TorrentStateChangedEventArgs>(torrentStateChanged);
    if (addingIsImportant && IsRunning)
      torrentManager.Start();
    return Catalog.CreateSnapshot(torrentManager, waitForHash);
  }

  private static bool IsRegistered(Torrent a)
  {
    return torrents.Exists(b => b.Torrent == a) || torrentsToStart.Exists(b => b.Torrent == a);
  }

  /// <summary>
  /// On the scheduler thread, this blocks that thread in a 1 ms poll until the manager reports
  /// Stopped, then untracks it and deletes its torrent file and, if requested, its data. Delete
  /// errors are ignored, including the IOException from PathInFolder.
  /// </summary>
  internal static void RemoveTorrent(TorrentManager a, bool removeFiles)
  {
    scheduler.Add(delegate
    {
      if (IsRunning || a.State == TorrentState.Paused)
        a.Stop();
      while (a.State != TorrentState.Stopped)
        Thread.Sleep(1);
      if (torrents.Exists(b => b.Torrent == a.Torrent))
      {
        torrents.Remove(a);
        clientEngine.Unregister(a);
        Catalog.RemoveTorrent(a);
      }
      try
      {
        File.Delete(PathInFolder(TorrentFileDirectory, a.Torrent.Name + Module1.rx<string>(856784709), ""));
        if (removeFiles)
          File.Delete(PathInFolder(a.SavePath, a.Torrent.Name, ""));
      }
      catch
      {
      }
    });
  }

  /// <summary>
  /// Returns early if already running, so handlers are never subscribed twice. Otherwise it
  /// subscribes handlers to every tracked manager, starts each one, and starts the loop thread.
  /// </summary>
  internal static void StartAllTorrents()
  {
    if (IsRunning)
      return;
    updatableTorrents.Clear();
    updatableTorrents.AddRange(torrents);
    updatableTorrents.AddRange(torrentsToStart);
    foreach (TorrentManager current in updatableTorrents)
    {
      current.PieceHashed += new EventHandler<PieceHashedEventArgs>(OnPieceHashed);
      current.TorrentStateChanged += new EventHandler<TorrentStateChangedEventArgs>(torrentStateChanged);
      current.Start();
    }
    foreach (TorrentManager current in torrentsToStart)
      current.Start();
    IsRunning = true;
    loopThread = new Thread(new ThreadStart(loop));
    loopThread.Start();
  }

  private static void OnPieceHashed(object obj, PieceHashedEventArgs e)
  {
  }

  /// <summary>
  /// Raised on engine threads. It does nothing while no scheduler exists. For tracked managers it
  /// forwards the change to Catalog through the scheduler. When a tracked torrent reaches Seeding,
  /// it is stopped here, and loop finalizes it once its state becomes Stopped.
  /// </summary>
  private static void torrentStateChanged(object obj, TorrentStateChangedEventArgs e)
  {
    if (!HasScheduler)
      return;
    bool flag = torrents.Contains(e.TorrentManager);
    if (flag)
      scheduler.Add(delegate { Catalog.HandleStateChange(e.TorrentManager.Torrent.Name, e.OldState, e.NewState); });
    if (e.NewState != TorrentState.Seeding || !flag)
      return;
    TorrentManager torrentManager = e.TorrentManager;
    torrentManager.Stop();
    lock (sync)
    {
      torrentsToRemove.Add(torrentManager);
    }
  }

  /// <summary>
  /// If Osz2Factory returns a wait handle for the downloaded file and waitForRelease is false, a
  /// thread-pool retry that blocks on the handle is queued, a 5000 ms message is shown, and the
  /// method returns. Otherwise it moves the data to TempDirectory, replaces any file of that name
  /// in ImportDirectory with the torrent file, and unregisters the manager.
  /// </summary>
  private static void FinalizeTorrent(TorrentManager a, bool waitForRelease)
  {
    TorrentManager manager = a;
    AutoResetEvent handle = Osz2Factory.TryGetWaitHandle(Path.Combine(DownloadDirectory, manager.Torrent.Name));
    if (handle != null)
    {
      if (waitForRelease)
      {
        handle.WaitOne();
      }
      else
      {
        ThreadPool.QueueUserWorkItem(delegate
        {
          try
          {
            FinalizeTorrent(manager, true);
          }
          catch (Exception)
          {
          }
        });
        NotificationManager.ShowMessage(Module1.sa<string>(-84198964), 5000);
        return;
      }
    }
    string file1 = PathInFolder(ImportDirectory, manager.Torrent.Name, Module1.ry<string>(-333623768));
    string file2 = PathInFolder(TorrentFileDirectory, manager.Torrent.Name, Module1.rz<string>(-377620843));
    manager.MoveFiles(TempDirectory, true);
    if (File.Exists(file1))
      File.Delete(file1);
    File.Move(file2, file1);
    clientEngine.Unregister(manager);
  }

  /// <summary>
  /// Rejects any name whose full path leaves folder. With folder C:\data, the name song gives
  /// C:\data\song and is accepted, while ..\evil resolves to C:\evil and throws. The trailing
  /// separator on root stops C:\data2\x from passing as inside C:\data. The comparison ignores
  /// case.
  /// </summary>
  private static string PathInFolder(string folder, string name, string suffix)
  {
    string path = Path.Combine(folder, name) + suffix;
    string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
    if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
      throw new IOException("Path is outside of the target folder.");
    return path;
  }

  internal static void PauseAllTorrents()
  {
    if (loopThread == null)
      return;
    foreach (TorrentManager torrent in torrents)
    {
      // Removing a new delegate for the same static method unsubscribes the one added earlier,
      // because delegate equality compares target and method.
      torrent.TorrentStateChanged -= new EventHandler<TorrentStateChangedEventArgs>(torrentStateChanged);
      torrent.PieceHashed -= new EventHandler<PieceHashedEventArgs>(OnPieceHashed);
      torrent.Pause();
    }
    foreach (TorrentManager torrent in torrentsToStart)
      torrent.Pause();
    IsRunning = false;
  }

  private static void loop()
  {
    if (shutdownStarted)
      return;
    scheduler = new SleepScheduler(sleepHandle);
    StartupHook();
    try
    {
      // Each pass runs the queued work, refreshes Catalog, finalizes seeded torrents that have
      // stopped, and then sleeps for 1000 ms.
      while (IsRunning)
      {
        scheduler.Update();
        Catalog.Refresh();
        List<TorrentManager> torrentManagerList;
        lock (sync)
        {
          // The list is copied and the Stopped entries are removed under the lock. Managers that
          // have not stopped yet stay queued and are checked again on the next pass.
          torrentManagerList = new List<TorrentManager>(torrentsToRemove);
          torrentsToRemove.RemoveAll(m => m.State == TorrentState.Stopped);
        }
        for (int index = torrentManagerList.Count - 1; index >= 0; --index)
        {
          TorrentManager torrentManager = torrentManagerList[index];
          if (torrentManager.State == TorrentState.Stopped)
          {
            try
            {
              Catalog.HandleStateChange(torrentManager.Torrent.Name, TorrentState.Stopping, TorrentState.Stopped);
              torrents.Remove(torrentManager);
              Catalog.RemoveTorrent(torrentManager);
              FinalizeTorrent(torrentManager, false);
            }
            catch (Exception)
            {
              ReportStatus(Module1.rz<string>(-1849769152));
            }
          }
        }
        sleepHandle.Sleep(1000);
      }
      // After IsRunning turns false, Update is called again for as long as it returns true.
      while (scheduler.Update())
        Thread.Sleep(0);
    }
    catch (Exception ex)
    {
      BanchoClient.SendMessage(ex, Module1.rz<string>(-58646825));
      GameHost.Scheduler.Add(delegate { NotificationManager.ShowMessage(Module1.sa<string>(-2002547300), 2000); });
      // Cleared before calling Shutdown, which waits for the thread in this field to end.
      // Otherwise Shutdown, running on this same thread, would spin forever.
      loopThread = null;
      try
      {
        Shutdown();
      }
      catch
      {
      }
    }
    finally
    {
      // Always cleared when the loop ends, so PauseAllTorrents finds no loop to pause.
      loopThread = null;
      scheduler = null;
    }
  }

  private static void OnPeersFound(object obj, PeersAddedEventArgs e)
  {
    ReportStatus(string.Format(Module1.ry<string>(-1207040982), e.NewPeers, e.ExistingPeers));
  }

  /// <summary>
  /// The notification lasts message.Length * 80 + 1000 ms; a 20-character message shows for 2600
  /// ms.
  /// </summary>
  internal static void ReportStatus(string a)
  {
    string message = a;
    log.RemoveLast();
    log.AddFirst(message);
    GameHost.Scheduler.Add(delegate { NotificationManager.ShowNotification(message, Color.Cyan, message.Length * 80 + 1000); });
  }

  internal static void Shutdown()
  {
    if (shutdownStarted)
      return;
    shutdownStarted = true;
    PauseAllTorrents();
    // Waiting for the loop thread ensures the scheduler has finished before the lists are read.
    // When Shutdown is called from the loop's own catch, this field is already null and the wait
    // is skipped.
    Thread waitThread = loopThread;
    while (waitThread != null && waitThread.IsAlive)
      Thread.Sleep(1);
    BEncodedDictionary dictionary = new BEncodedDictionary();
    foreach (TorrentManager torrent in torrents)
      torrent.Stop();
    foreach (TorrentManager torrent in torrentsToStart)
      torrent.Stop();
    int count = torrents.Count + torrentsToStart.Count;
    int stopped = 0;
    // Checks every 500 ms, reporting each torrent that has not stopped yet. A stopped torrent's
    // fast-resume data is written again on every pass, keyed by its hex info hash.
    while (count != stopped)
    {
      stopped = 0;
      for (int index = 0; index < torrents.Count; ++index)
      {
        if (torrents[index].State != TorrentState.Stopped)
        {
          ReportStatus(string.Format(Module1.rz<string>(541540663), torrents[index].Torrent.Name, torrents[index].State));
        }
        else
        {
          ++stopped;
          dictionary[torrents[index].Torrent.InfoHash.ToHex()] = torrents[index].SaveFastResume().Encode();
        }
      }
      foreach (TorrentManager torrent in torrentsToStart)
      {
        if (torrent.State == TorrentState.Stopped)
          ++stopped;
      }
      Thread.Sleep(500);
    }
    // Both files are encrypted with the same key and method that InitializeEngine uses to decrypt
    // them. The engine is disposed only after both writes.
    FastEncryptionProvider encryptionProvider = new FastEncryptionProvider();
    encryptionProvider.SetKey(encryptionKey, EncryptionMethod.ARCFOUR);
    byte[] nodes = clientEngine.DhtEngine.SaveNodes();
    encryptionProvider.Encrypt(nodes);
    File.WriteAllBytes(dhtNodes, nodes);
    byte[] buffer = dictionary.Encode();
    encryptionProvider.Encrypt(buffer);
    File.WriteAllBytes(fastresumePath, buffer);
    clientEngine.Dispose();
  }
}
