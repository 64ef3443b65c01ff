/*
 * Holds the in-memory beatmap list, kept in the order that BeatmapEntry's default comparison
 * gives, because every lookup and insert by entry uses BinarySearch; hash and id dictionaries are
 * kept in step by RebuildIndexes, InsertBeatmap and RemoveBeatmap. Initialize loads the list from
 * a serialized cache (or starts empty), builds the directory tree and starts a FileSystemWatcher.
 * Watcher events only collect paths in ChangedDirectories and DeletedFiles; ProcessChanges later
 * turns them into an incremental or full rescan. Scans read loose map files, packages opened
 * through Osz2Factory and bare audio files, and drop entries they no longer find. New or stale
 * entries go to the server in batches of up to 80, and a separate web request flags entries by set
 * id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using osu_common.Libraries.Osz2;

internal static partial class BeatmapLibrary
{
	/// <summary>
	/// Entries still waiting to be sent, or null when no queue run is active; while it is non-null
	/// QueueBeatmapChecks drops new work.
	/// </summary>
	internal static List<BeatmapEntry> PendingBatches;

	/// <summary>
	/// Entries of the batch in flight that were sent by file name; while it is non-null
	/// QueueBeatmapChecks also drops new work.
	/// </summary>
	internal static List<BeatmapEntry> CurrentBatch;

	/// <summary>
	/// Set by the first ProcessChanges call after it queues stale entries; from then on, entries
	/// found by incremental scans are queued directly.
	/// </summary>
	private static bool hasRequestedInfo;

	internal static bool IsFetchingRankings;

	private const int BatchSize = 80;

	internal const string SongsFolder = "Songs\\";

	/// <summary>
	/// Must stay in BinarySearch order; add entries through InsertBeatmap rather than Add.
	/// </summary>
	internal static List<BeatmapEntry> Beatmaps;

	/// <summary>
	/// Keyed by Hash; if two entries share a key, the last one written wins.
	/// </summary>
	private static Dictionary<string, BeatmapEntry> beatmapsByHash;

	private static Dictionary<int, BeatmapEntry> beatmapsById;

	/// <summary>
	/// Read from the first integer of the cache file; SaveCache writes a fixed number there.
	/// </summary>
	internal static int CacheVersion;

	public static int BeatmapCount;

	/// <summary>
	/// Until set, scans never try to reuse existing entries and RescanBeatmaps ignores the
	/// incremental flag.
	/// </summary>
	private static bool isInitialized;

	/// <summary>
	/// Ends up as the last entry a scan added.
	/// </summary>
	internal static BeatmapEntry SelectedBeatmap;

	internal static FileSystemWatcher Watcher;

	internal static int UnpackedCount;

	internal static int BeatmapSetCount;

	internal static BeatmapEntry SelectedBeatmapEntry;

	internal static event EventHandler Updated;

	/// <summary>
	/// Uses the same queue, so the entry is dropped if a batch run is already active.
	/// </summary>
	internal static void AddBeatmap(BeatmapEntry beatmap)
	{
		QueueBeatmapChecks(new List<BeatmapEntry>
		{
			beatmap
		});
	}

	internal static void FindStaleBeatmaps()
	{
		// DateTime ticks are 100 ns each, so 864,000,000,000 ticks is one day; an entry qualifies
		// when it is present, its FileSize value lies more than that below now, and it either has
		// a negative set id or ranking N.
		long now = DateTime.Now.Ticks;
		List<BeatmapEntry> stale = Beatmaps.FindAll((BeatmapEntry beatmap) => beatmap.IsPresent && now - beatmap.FileSize > 864000000000L && (beatmap.BeatmapSetId < 0 || beatmap.Ranking == Rankings.N));
		QueueBeatmapChecks(stale);
	}

	internal static void QueueBeatmapChecks(List<BeatmapEntry> beatmaps)
	{
		// A call made while a run is active is discarded, not merged into the running one.
		if (PendingBatches != null)
		{
			return;
		}
		if (CurrentBatch != null)
		{
			return;
		}
		if (beatmaps == null)
		{
			return;
		}
		// Works on a copy, so the caller's list is neither sorted nor trimmed; entries without a
		// hash are left out.
		List<BeatmapEntry> list = new List<BeatmapEntry>(beatmaps);
		list.Sort((BeatmapEntry first, BeatmapEntry second) => first.FileName.CompareTo(second.FileName));
		list.RemoveAll((BeatmapEntry beatmap) => beatmap.Hash == null);
		PendingBatches = list;
		SendNextBatch();
	}

	private static void SendNextBatch()
	{
		if (PendingBatches == null)
		{
			return;
		}
		bBeatmapInfoRequest request = new bBeatmapInfoRequest(80, 80);
		int num = PendingBatches.Count;
		// Batches are taken from the end of the sorted list. With 200 pending, the first call
		// takes indices 120–199 and leaves 120; the next takes 40–119; the third takes the last 40
		// and sets PendingBatches to null.
		if (num < 80)
		{
			CurrentBatch = new List<BeatmapEntry>(PendingBatches);
			PendingBatches = null;
		}
		else
		{
			CurrentBatch = new List<BeatmapEntry>(PendingBatches.GetRange(num - 80, 80));
			PendingBatches.RemoveRange(num - 80, 80);
		}
		// Entries with a positive id are sent by id; the rest go only by their bare file name.
		foreach (BeatmapEntry current in CurrentBatch)
		{
			if (current.BeatmapId > 0)
			{
				request.ids.Add(current.BeatmapId);
			}
			else
			{
				request.filenames.Add(Path.GetFileName(current.FileName));
			}
		}
		// Leaves in CurrentBatch just the entries sent by file name; nothing here clears
		// CurrentBatch afterwards.
		CurrentBatch.RemoveAll((BeatmapEntry beatmap) => beatmap.BeatmapId > 0);
		BanchoClient.SendRequest(RequestType.Osu_BeatmapInfoRequest, request);
	}

	public static event VoidDelegate Refreshed;

	/// <summary>
	/// Ends a rankings fetch on the main thread: Refreshed is raised once, and its handlers are
	/// dropped, since each fetch subscribes anew. The flag stays set while they run, so they
	/// rebuild the tree without fetching again; a fetched list stands until an import clears the
	/// flag, and a failed fetch clears it so that the next one is tried.
	/// </summary>
	private static void OnRankingsFetched(bool failed)
	{
		GameHost.Scheduler.Add(delegate
		{
			// The handler list is copied and cleared before it is invoked, so a handler that
			// subscribes again while running ends up in the fresh list for the next fetch.
			VoidDelegate refreshed = Refreshed;
			Refreshed = null;
			if (refreshed != null)
			{
				refreshed();
			}
			if (failed)
			{
				IsFetchingRankings = false;
			}
		});
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void FetchRankings()
	{
		// Only one fetch runs at a time; further calls return until the flag is cleared.
		if (IsFetchingRankings)
		{
			return;
		}
		IsFetchingRankings = true;
		NotificationManager.ShowMessage(Module1.ry<string>(-51639376), 1000);
		// The request URL is formatted from the stored username and password hash.
		StringNetRequest stringNetRequest = new StringNetRequest(string.Format(EndpointUrls.ForumUrl, ConfigManager.Username, ConfigManager.PasswordHash));
		stringNetRequest.onFinish += (string result, Exception error) =>
		{
			foreach (string line in result.Split('\n'))
			{
				if (line.Length != 0)
				{
					// Each non-empty line is one set id. int.TryParse accepts trailing whitespace,
					// so "\r\n" line endings still parse; a line of other text is skipped.
					int setId;
					if (!int.TryParse(line, out setId))
					{
						continue;
					}
					// Flags every entry of that set, so all its difficulties change together; an
					// id that matches nothing changes nothing.
					Beatmaps.FindAll((BeatmapEntry beatmap) => beatmap.BeatmapSetId == setId).ForEach(delegate(BeatmapEntry beatmap)
					{
						beatmap.HasSkin = true;
					});
				}
			}
			// Any error counts as a failure, which clears the fetching flag once the handlers have
			// run.
			OnRankingsFetched(error != null);
		};
		NetManager.AddRequest(stringNetRequest);
	}

	internal static void Initialize()
	{
		// A non-empty list means setup already ran; with an empty list, the dictionaries and
		// watcher are made again.
		if (Beatmaps != null && Beatmaps.Count > 0)
		{
			return;
		}
		beatmapsByHash = new Dictionary<string, BeatmapEntry>();
		beatmapsById = new Dictionary<int, BeatmapEntry>();
		// isInitialized is set only by BuildDirectoryTree, so without a cache the first scan
		// treats every file as new.
		if (LoadCache())
		{
			BuildDirectoryTree();
		}
		else
		{
			Beatmaps = new List<BeatmapEntry>();
		}
		StartWatcher();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void StartWatcher()
	{
		// The songs folder is made on first start, so that there is something to watch.
		string songs = Module1.sa<string>(-2043679259);
		Directory.CreateDirectory(songs);
		Watcher = new FileSystemWatcher(songs);
		Watcher.IncludeSubdirectories = true;
		// Only Created, Deleted and Renamed are handled, so edits to an existing file raise
		// nothing here.
		Watcher.Created += OnFileSystemChanged;
		Watcher.Deleted += OnFileSystemChanged;
		Watcher.Renamed += OnFileSystemChanged;
		Watcher.EnableRaisingEvents = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ProcessChanges(bool forceRescan)
	{
		// Pending watcher paths lead to an incremental rescan. Entries found by it are queued only
		// after the first stale check has run.
		bool flag = ChangedDirectories.Count > 0 || DeletedFiles.Count > 0;
		if (flag)
		{
			ReportStatus(Module1.rw<string>(-1019225931));
			RescanBeatmaps(true);
			if (hasRequestedInfo)
			{
				QueueBeatmapChecks(newBeatmaps);
			}
		}
		// A full rescan runs when nothing changed and one is forced, or whenever the list is
		// empty, even right after an incremental pass.
		if (!flag && forceRescan || Beatmaps.Count == 0)
		{
			ReportStatus(Module1.ry<string>(-859134144));
			RescanBeatmaps(false);
		}
		if (!hasRequestedInfo)
		{
			FindStaleBeatmaps();
			hasRequestedInfo = true;
		}
		// Cleared after the scans, so the same paths and new entries are not handled again by a
		// later call.
		ChangedDirectories.Clear();
		DeletedFiles.Clear();
		newBeatmaps.Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void RescanBeatmaps(bool incremental = false)
	{
		// Off while scanning so that files this method moves or renames do not queue more changes;
		// the recursive full rescan at the early return switches it back on.
		Watcher.EnableRaisingEvents = false;
		if (!isInitialized || !incremental)
		{
			// IsFavourite is used here as a "not yet seen" mark: scans clear it on entries they
			// find, and the RemoveAll below drops every entry still marked.
			Beatmaps.ForEach(delegate(BeatmapEntry beatmap)
			{
				beatmap.IsFavourite = true;
				beatmap.IsLoaded = false;
			});
			BeatmapCollection.Root.Subdirectories.Clear();
			BeatmapCollection.Root.Beatmaps.Clear();
			BeatmapSetCount = 0;
			UnpackedCount = 0;
			ScanFolder(Module1.rx<string>(1155689043));
			int num = Beatmaps.RemoveAll((BeatmapEntry beatmap) => beatmap.IsFavourite);
			if (num > 0)
			{
				ReportStatus(Module1.rx<string>(-1287828072) + num.ToString() + Module1.rx<string>(-480878337));
			}
			// RemoveAll bypasses RemoveBeatmap, so the indexes are rebuilt from the remaining
			// list.
			RebuildIndexes();
			ReportStatus(Module1.rz<string>(1621682158) + Beatmaps.Count.ToString() + Module1.rx<string>(-1027609451));
		}
		else
		{
			for (int i = 0; i < DeletedFiles.Count; i++)
			{
				string filePath = DeletedFiles[i];
				// A vanished path removes entries whose Folder equals it; packaged entries store
				// the package path as their Folder. A path that still exists is rescanned into its
				// directory node, and this does not add to BeatmapSetCount.
				if (!File.Exists(filePath))
				{
					List<BeatmapEntry> list = Beatmaps.FindAll((BeatmapEntry beatmap) => beatmap.Folder == filePath);
					list.ForEach(delegate(BeatmapEntry beatmap)
					{
						RemoveBeatmap(beatmap);
					});
					continue;
				}
				DirectoryNode directory = BeatmapCollection.FindDirectory(Path.GetDirectoryName(filePath));
				if (directory != null)
				{
					ScanPackage(filePath, directory);
				}
			}
			for (int j = 0; j < ChangedDirectories.Count; j++)
			{
				string text = ChangedDirectories[j];
				bool flag = Directory.Exists(text);
				// One path without the expected prefix turns the whole pass into a full rescan,
				// and the remaining paths are not looked at.
				if (!text.StartsWith(Module1.ry<string>(1559390994)))
				{
					RescanBeatmaps(false);
					return;
				}
				DirectoryNode node = BeatmapCollection.FindDirectory(text);
				// Only leaf nodes or folders that no longer exist are handled; an existing folder
				// with subfolders is skipped.
				if (node != null && (node.Subdirectories.Count <= 0 || !flag))
				{
					RemoveDirectoryBeatmaps(node);
					if (flag)
					{
						ScanDirectory(node);
					}
					else if (node.Parent != null)
					{
						node.Parent.Subdirectories.Remove(node);
					}
				}
			}
		}
		// Looks the selection up again by file name so it points at the current list object, or
		// becomes null if the map is gone.
		if (SelectedBeatmapEntry != null)
		{
			SelectBeatmap(SelectedBeatmapEntry.FileName);
		}
		isInitialized = true;
		Watcher.EnableRaisingEvents = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void OnFileSystemChanged(object sender, FileSystemEventArgs e)
	{
		string text = e.FullPath;
		// A dot after the first character marks the path as a file, and its folder is recorded
		// instead; a folder name with a dot is treated the same way.
		if (text.IndexOf('.') > 0)
		{
			text = Path.GetDirectoryName(text);
		}
		if (text.Contains(Module1.rx<string>(-220659716)))
		{
			return;
		}
		// A path with this ending that is created directly in the watched folder only starts the
		// import component and is not queued.
		if (e.FullPath.EndsWith(Module1.ry<string>(-1734604535)))
		{
			if (text == Module1.rx<string>(1155689043) && e.ChangeType == WatcherChangeTypes.Created)
			{
				if (!BeatmapImportComponent.IsReady)
				{
					BeatmapImportComponent.Initialize(true);
					GameMode mode = GameHost.CurrentMode;
					if (mode == GameMode.SelectEdit || mode == GameMode.SelectPlay || mode == GameMode.SelectMulti || mode == GameMode.RankingVs)
					{
						NotificationManager.ShowMessage(Module1.sa<string>(601706011), 2000);
					}
				}
				return;
			}
		}
		// Paths with this ending are queued once in DeletedFiles, whatever the event type;
		// RescanBeatmaps then checks whether the file still exists.
		if (e.FullPath.EndsWith(Module1.rz<string>(578803551)) && !DeletedFiles.Contains(e.FullPath))
		{
			if (!BeatmapImportComponent.IsReady)
			{
				BeatmapImportComponent.Initialize(true);
				GameMode mode = GameHost.CurrentMode;
				// Notices appear only in these four selection modes, and here only when
				// ShowNotifications is set.
				if (mode == GameMode.SelectEdit || mode == GameMode.SelectPlay || mode == GameMode.SelectMulti || mode == GameMode.RankingVs)
				{
					if (ShowNotifications)
					{
						NotificationManager.ShowMessage(Module1.rz<string>(2109334492), 2000);
					}
				}
			}
			DeletedFiles.Add(e.FullPath);
			return;
		}
		if (!ChangedDirectories.Contains(text))
		{
			// Unlike the branches above, this one starts the import component without checking
			// IsReady first.
			BeatmapImportComponent.Initialize(true);
			GameMode mode = GameHost.CurrentMode;
			if (mode == GameMode.SelectEdit || mode == GameMode.SelectPlay || mode == GameMode.SelectMulti || mode == GameMode.RankingVs)
			{
				if (ShowNotifications)
				{
					NotificationManager.ShowMessage(Module1.rx<string>(-229424340), 2000);
				}
			}
			ChangedDirectories.Add(text);
		}
	}

	internal static void ScanFolder(string directory)
	{
		ScanDirectory(BeatmapCollection.FindDirectory(directory));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ScanDirectory(DirectoryNode dir)
	{
		// FindDirectory may give null, and then nothing is scanned.
		if (dir == null)
		{
			return;
		}
		// Counts the loose map files in this folder; it decides the set count, the audio fallback
		// and whether to recurse.
		int num = 0;
		string path = dir.FullPath;
		if (dir != BeatmapCollection.Root)
		{
			ReportStatus(path.Replace(Module1.ry<string>(1697395417), ""));
		}
		try
		{
			// Packages are scanned first; the loop stops at a file equal to the given name. A
			// package counts as a set when it yields at least one entry.
			string[] files = Directory.GetFiles(path, Module1.sa<string>(1172547952));
			for (int i = 0; i < files.Length; i++)
			{
				string file = files[i];
				if (file == Module1.rz<string>(1771729030))
				{
					break;
				}
				if (ScanPackage(file, dir))
				{
					BeatmapSetCount++;
				}
			}
			files = Directory.GetFiles(path, Module1.ry<string>(-1858199922));
			foreach (string file in files)
			{
				num++;
				BeatmapEntry beatmap = new BeatmapEntry
				{
					FileName = Path.GetFileName(file)
				};
				// An existing unpackaged entry is reused and marked seen. A packaged match falls
				// through, so a loose copy is inserted beside it, because InsertBeatmap only
				// merges entries with equal IsPackaged.
				if (isInitialized)
				{
					int index = Beatmaps.BinarySearch(beatmap);
					if (index >= 0)
					{
						BeatmapEntry existing = Beatmaps[index];
						if (!existing.IsPackaged)
						{
							existing.IsFavourite = false;
							existing.IsPresent = true;
							existing.Folder = path;
							dir.Beatmaps.Add(existing);
							continue;
						}
					}
				}
				beatmap.Folder = path;
				try
				{
					beatmap.Reload();
				}
				catch (UnauthorizedAccessException)
				{
					// An access error skips just this file; any other exception reaches the outer
					// catch and ends the scan of this folder and its subfolders.
					continue;
				}
				if (beatmap.IsAvailable || beatmap.IsPresent)
				{
					// New entries are marked temporary and collected in newBeatmaps for the info
					// queue.
					newBeatmaps.Add(beatmap);
					beatmap.IsTemporary = true;
					InsertBeatmap(beatmap);
					SelectedBeatmap = beatmap;
					dir.Beatmaps.Add(beatmap);
				}
			}
			// A folder at the root, or one level below it, with no map files is checked for audio
			// by two patterns in turn, and the first match is used.
			if (num == 0 && (dir == BeatmapCollection.Root || dir.Parent == BeatmapCollection.Root))
			{
				string audioFile = null;
				string[] array = Directory.GetFiles(path, Module1.sa<string>(2139493053), SearchOption.TopDirectoryOnly);
				if (array.Length != 0)
				{
					audioFile = array[0];
				}
				else
				{
					array = Directory.GetFiles(path, Module1.rx<string>(-1053903323), SearchOption.TopDirectoryOnly);
					if (array.Length != 0)
					{
						audioFile = array[0];
					}
				}
				string text = GeneralHelper.AsciiOnly(audioFile);
				if (text != audioFile)
				{
					// If the ASCII-only name is shorter than 4 characters, a fixed name replaces
					// it; the new path is used only if the move succeeds.
					if (text.Length < 4)
					{
						text = Module1.ry<string>(-2093034837);
					}
					if (GeneralHelper.FileMove(audioFile, text))
					{
						audioFile = text;
					}
				}
				if (audioFile != null)
				{
					// A placeholder entry built from the audio file, available but not present.
					BeatmapEntry audioEntry = new BeatmapEntry
					{
						AudioFilename = Path.GetFileName(audioFile),
						FileName = Path.GetFileNameWithoutExtension(audioFile) + Module1.rz<string>(-2054715036),
						LongTitle = Path.GetFileName(audioFile),
						ShortName = Path.GetFileName(audioFile),
						DisplayTitle = Path.GetFileName(audioFile),
						FullTitle = Path.GetFileName(audioFile),
						IsAvailable = true,
						IsPresent = false,
						Folder = path
					};
					int num3 = InsertBeatmap(audioEntry);
					// A non-negative result means an equal entry was already listed and nothing
					// was inserted; that entry is marked seen, while the node still receives the
					// new placeholder.
					if (num3 >= 0)
					{
						Beatmaps[num3].IsFavourite = false;
					}
					dir.Beatmaps.Add(audioEntry);
					SelectedBeatmap = audioEntry;
					UnpackedCount++;
				}
			}
			if (num > 0)
			{
				BeatmapSetCount++;
			}
			bool isRoot = path == Module1.rw<string>(415283171);
			// Recurses only from the scan root or from folders with no loose maps, so subfolders
			// of a folder that holds maps are not scanned.
			if (isRoot || num == 0)
			{
				string[] directories = Directory.GetDirectories(path);
				for (int i = 0; i < directories.Length; i++)
				{
					ScanFolder(directories[i]);
				}
			}
		}
		catch (Exception)
		{
			// Each recursive call has its own catch, so a failing folder is logged and its
			// siblings are still scanned.
			Logger.Log(Module1.rz<string>(-1360375008) + path);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool ScanPackage(string file, DirectoryNode dir)
	{
		MapPackage mapPackage = Osz2Factory.TryOpen(file);
		if (mapPackage == null)
		{
			// An unopenable package shows a red notice for 4 seconds and counts as no set.
			NotificationManager.ShowNotification(Module1.ry<string>(-298830150) + Path.GetFileName(file), Color.Red, 4000);
			return false;
		}
		int num = 0;
		string[] mapFiles = mapPackage.MapFiles;
		foreach (string text in mapFiles)
		{
			BeatmapEntry beatmap = new BeatmapEntry
			{
				FileName = text
			};
			// An existing packaged entry with the same key is reused, pointed at this package and
			// marked seen.
			if (isInitialized)
			{
				int index = Beatmaps.BinarySearch(beatmap);
				if (index >= 0)
				{
					BeatmapEntry existing = Beatmaps[index];
					if (existing.IsPackaged)
					{
						existing.IsFavourite = false;
						existing.IsPresent = true;
						existing.Folder = file;
						existing.IsPackaged = true;
						dir.Beatmaps.Add(existing);
						num++;
						continue;
					}
				}
			}
			// The set id is read from the package metadata, and each map gets its own id from the
			// package.
			beatmap.BeatmapSetId = Convert.ToInt32(mapPackage.GetMetadata(MapMetaType.BeatmapSetID));
			beatmap.BeatmapId = mapPackage.GetIDByMap(text);
			beatmap.Folder = file;
			beatmap.IsPackaged = true;
			beatmap.IsAvailable = true;
			beatmap.IsPresent = true;
			beatmap.Reload();
			// Only entries that loaded are kept; each one is also collected for the info queue.
			if (beatmap.IsLoaded)
			{
				beatmap.IsTemporary = true;
				newBeatmaps.Add(beatmap);
				if (beatmap.IsAvailable || beatmap.IsPresent)
				{
					InsertBeatmap(beatmap);
					SelectedBeatmap = beatmap;
					dir.Beatmaps.Add(beatmap);
					num++;
				}
			}
		}
		Osz2Factory.CloseMapPackage(mapPackage);
		// True when at least one entry was added or reused.
		return num > 0;
	}

	internal static double GetDifficultyScale(double difficulty)
	{
		// Mods apply only during play: Easy halves the value (never below 0), then HardRock
		// multiplies it by 1.3 (capped at 10). The result maps 0–10 onto −1 to 1; for example 5
		// gives 0, and 8 with HardRock becomes 10 and gives 1.
		if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
		{
			difficulty = Math.Max(0.0, difficulty / 2.0);
		}
		if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock))
		{
			difficulty = Math.Min(10.0, difficulty * 1.3);
		}
		return (difficulty - 5.0) / 5.0;
	}

	internal static double ComputeApproachRate(double difficulty, double min, double mid, double max)
	{
		if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
		{
			difficulty = Math.Max(0.0, difficulty / 2.0);
		}
		if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock))
		{
			// HardRock uses a factor of 1.4 here, not 1.3.
			difficulty = Math.Min(10.0, difficulty * 1.4);
		}
		// Piecewise linear through min at 0, mid at 5 and max at 10. With min 1800, mid 1200 and
		// max 450, 7 gives 1200 − 750·2/5 = 900; with Easy, 7 becomes 3.5 and gives 1200 −
		// 600·1.5/5 = 1020.
		if (difficulty > 5.0)
		{
			return mid + (max - mid) * (difficulty - 5.0) / 5.0;
		}
		if (difficulty < 5.0)
		{
			return mid - (mid - min) * (5.0 - difficulty) / 5.0;
		}
		return mid;
	}

	/// <summary>
	/// The same curve with no mod adjustment; inputs outside 0–10 extrapolate, so 12 gives mid +
	/// (max − mid)·1.4.
	/// </summary>
	internal static double InterpolateDifficulty(double difficulty, double min, double mid, double max)
	{
		if (difficulty > 5.0)
		{
			return mid + (max - mid) * (difficulty - 5.0) / 5.0;
		}
		if (difficulty < 5.0)
		{
			return mid - (mid - min) * (5.0 - difficulty) / 5.0;
		}
		return mid;
	}

	/// <summary>
	/// Returns whether the name was found; on a miss, SelectedBeatmapEntry becomes null.
	/// </summary>
	internal static bool SelectBeatmap(string fileName)
	{
		SelectedBeatmapEntry = FindBeatmapByName(fileName);
		return SelectedBeatmapEntry != null;
	}

	/// <summary>
	/// Binary-searches with a probe entry whose only field set is FileName; returns null on a miss.
	/// </summary>
	internal static BeatmapEntry FindBeatmapByName(string fileName)
	{
		BeatmapEntry beatmap = new BeatmapEntry
		{
			FileName = fileName
		};
		int num = Beatmaps.BinarySearch(beatmap);
		if (num >= 0)
		{
			return Beatmaps[num];
		}
		return null;
	}

	internal static BeatmapEntry FindBeatmapByHash(string hash)
	{
		if (hash == null)
		{
			return null;
		}
		BeatmapEntry value;
		if (!beatmapsByHash.TryGetValue(hash, out value))
		{
			return null;
		}
		return value;
	}

	/// <summary>
	/// Removes the node's entries from the list and indexes but leaves them in the node.
	/// BeatmapSetCount drops by the number of distinct Folders among available entries, so three
	/// available entries in two folders subtract 2. UnpackedCount drops once per unavailable entry.
	/// </summary>
	private static void RemoveDirectoryBeatmaps(DirectoryNode dir)
	{
		if (dir.Beatmaps.Count > 0)
		{
			dir.Beatmaps.ForEach(delegate(BeatmapEntry beatmap)
			{
				RemoveBeatmap(beatmap);
			});
			Dictionary<string, int> folders = new Dictionary<string, int>();
			foreach (BeatmapEntry current in dir.Beatmaps)
			{
				if (current.IsAvailable)
				{
					folders[current.Folder] = 1;
				}
				else
				{
					UnpackedCount--;
				}
			}
			BeatmapSetCount -= folders.Count;
		}
		if (dir.Subdirectories.Count > 0)
		{
			dir.Subdirectories.ForEach(RemoveDirectoryBeatmaps);
		}
	}

	/// <summary>
	/// Entries without a hash or a positive id are left out of the matching index.
	/// </summary>
	internal static void RebuildIndexes()
	{
		beatmapsByHash.Clear();
		beatmapsById.Clear();
		foreach (BeatmapEntry current in Beatmaps)
		{
			if (current.Hash != null)
			{
				beatmapsByHash[current.Hash] = current;
			}
			if (current.BeatmapId > 0)
			{
				beatmapsById[current.BeatmapId] = current;
			}
		}
	}

	/// <summary>
	/// Returns false and leaves the indexes untouched when the entry is not in the list.
	/// </summary>
	internal static bool RemoveBeatmap(BeatmapEntry beatmap)
	{
		if (!Beatmaps.Remove(beatmap))
		{
			return false;
		}
		if (beatmap.Hash != null)
		{
			beatmapsByHash.Remove(beatmap.Hash);
		}
		if (beatmap.BeatmapId > 0)
		{
			beatmapsById.Remove(beatmap.BeatmapId);
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SaveCache()
	{
		// Writes to a separate file first, then replaces the real one, so a failed write leaves
		// the old cache in place; every exception is swallowed.
		try
		{
			using (Stream serializationStream = File.Open(Module1.sa<string>(-870482799) + DataFileName, FileMode.Create))
			{
				using (SerializationWriter serializationWriter = new SerializationWriter(serializationStream))
				{
					serializationWriter.Write(20121003);
					serializationWriter.Write(BeatmapCount);
					serializationWriter.Write<BeatmapEntry>(Beatmaps);
				}
			}
			File.Delete(DataFileName);
			File.Move(Module1.rw<string>(-980780552) + DataFileName, DataFileName);
		}
		catch (Exception)
		{
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool LoadCache()
	{
		// An unreadable cache is logged and renamed to a backup name, unless a backup already
		// exists, so the next start does not read it again.
		if (File.Exists(DataFileName))
		{
			try
			{
				using (Stream serializationStream = File.Open(DataFileName, FileMode.Open))
				{
					using (SerializationReader serializationReader = new SerializationReader(serializationStream))
					{
						CacheVersion = serializationReader.ReadInt32();
						BeatmapCount = serializationReader.ReadInt32();
						Beatmaps = serializationReader.ReadBList<BeatmapEntry>();
						RebuildIndexes();
					}
				}
			}
			catch (Exception)
			{
				Logger.Log(Module1.rw<string>(-1845664270));
				try
				{
					if (File.Exists(DataFileName) && !File.Exists(DataFileName + Module1.rz<string>(1293516833)))
					{
						File.Move(DataFileName, DataFileName + Module1.rw<string>(1461439401));
					}
				}
				catch
				{
				}
			}
		}
		// A missing or unreadable file gives false unless a list was already loaded.
		return Beatmaps != null;
	}

	private static void BuildDirectoryTree()
	{
		isInitialized = true;
		// Entries whose Folder has its last separator before index 6 are also added straight to
		// the root node.
		BeatmapCollection.Root.Beatmaps.AddRange(Beatmaps.FindAll((BeatmapEntry beatmap) => beatmap.Folder.LastIndexOf(Path.DirectorySeparatorChar) < 6));
		// Caches FindDirectory results so that each folder is looked up once.
		Dictionary<string, DirectoryNode> dictionary = new Dictionary<string, DirectoryNode>();
		foreach (BeatmapEntry current in Beatmaps)
		{
			DirectoryNode value;
			if (!dictionary.TryGetValue(current.Folder, out value))
			{
				value = BeatmapCollection.FindDirectory(current.Folder);
				dictionary.Add(current.Folder, value);
			}
			value.Beatmaps.Add(current);
		}
		UnpackedCount = Beatmaps.FindAll((BeatmapEntry beatmap) => !beatmap.IsAvailable).Count;
	}

	internal static int InsertBeatmap(BeatmapEntry beatmap)
	{
		// An equal entry with the same IsPackaged is not inserted, and its index is returned. An
		// equal entry with different packaging is inserted before it. On a miss, ~num is the
		// insert point: a search result of −3 gives index 2. Returns −1 after inserting.
		int num = Beatmaps.BinarySearch(beatmap);
		if (num >= 0)
		{
			if (Beatmaps[num].IsPackaged == beatmap.IsPackaged)
			{
				return num;
			}
			Beatmaps.Insert(num, beatmap);
		}
		else
		{
			Beatmaps.Insert(~num, beatmap);
		}
		if (beatmap.Hash != null)
		{
			beatmapsByHash[beatmap.Hash] = beatmap;
		}
		if (beatmap.BeatmapId > 0)
		{
			beatmapsById[beatmap.BeatmapId] = beatmap;
		}
		return -1;
	}

	public static BeatmapEntry GetBeatmapById(int beatmapId)
	{
		// Non-positive ids are never indexed, so they return null without a lookup.
		if (beatmapId <= 0)
		{
			return null;
		}
		BeatmapEntry value;
		if (!beatmapsById.TryGetValue(beatmapId, out value))
		{
			return null;
		}
		return value;
	}

	public static BeatmapEntry FindBeatmapByNumber(int setId)
	{
		if (setId <= 0)
		{
			return null;
		}
		// Linear search; returns the first entry of the set in list order.
		return Beatmaps.Find((BeatmapEntry beatmap) => beatmap.BeatmapSetId == setId);
	}

	public static BeatmapEntry FindBeatmapByFolderName(string title)
	{
		// Matches on Title, not on a folder path.
		return Beatmaps.Find((BeatmapEntry beatmap) => beatmap.Title == title);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void DeleteBeatmap(BeatmapEntry beatmap, bool deleteFiles)
	{
		// Watching is paused so that this method's own deletions are not queued as changes.
		Watcher.EnableRaisingEvents = false;
		AudioEngine.Unload();
		if (deleteFiles)
		{
			// Packaged entries close their package before the file is deleted; a Folder ending in
			// the given name keeps the folder and removes only the audio file. Exceptions are
			// ignored, and BeatmapCount drops only when a delete call returns.
			if (!beatmap.IsPresent || beatmap.Folder.EndsWith(Module1.rz<string>(557186147)) || beatmap.IsPackaged)
			{
				try
				{
					if (beatmap.IsPackaged)
					{
						AudioEngine.Stop();
						AudioEngine.Unload();
						Osz2Factory.CloseMapPackage(beatmap.MapPackage);
						FileHelper.DeletePath(beatmap.Folder);
						BeatmapCount--;
					}
					else if (!beatmap.Folder.EndsWith(Module1.rx<string>(1155689043)))
					{
						FileHelper.DeletePath(beatmap.Folder);
						BeatmapCount--;
					}
					else
					{
						beatmap.RemoveStoredFile(beatmap.AudioFilename);
					}
				}
				catch
				{
				}
			}
			else
			{
				try
				{
					FileHelper.DeletePath(beatmap.Folder);
					BeatmapCount--;
				}
				catch (Exception)
				{
				}
			}
			// Every entry sharing the deleted Folder leaves the list, not just the one passed in.
			Beatmaps.FindAll((BeatmapEntry entry) => entry.Folder == beatmap.Folder).ForEach(delegate(BeatmapEntry entry)
			{
				RemoveBeatmap(entry);
			});
		}
		else
		{
			// Without file deletion, only this entry is dropped and its map file is removed.
			RemoveBeatmap(beatmap);
			beatmap.RemoveStoredFile(beatmap.FileName);
		}
		Watcher.EnableRaisingEvents = true;
	}

	public static event Action<string> StatusChanged;

	private static void ReportStatus(string message)
	{
		// Copies the handler first; with no subscribers, nothing happens.
		Action<string> action = StatusChanged;
		if (action != null)
		{
			action(message);
		}
	}

	/// <summary>
	/// Leaves the directory tree and the counters as they are.
	/// </summary>
	internal static void ClearAll()
	{
		Beatmaps.Clear();
		beatmapsByHash.Clear();
		beatmapsById.Clear();
	}

	/// <summary>
	/// Entries added by scans since the last ProcessChanges, which queues them and then clears this
	/// list.
	/// </summary>
	private static List<BeatmapEntry> newBeatmaps = new List<BeatmapEntry>();

	/// <summary>
	/// Filled by watcher events and consumed and cleared by ProcessChanges.
	/// </summary>
	internal static List<string> ChangedDirectories = new List<string>();

	internal static List<string> DeletedFiles = new List<string>();

	internal static List<string> QueuedFolders = new List<string>();

	internal static List<string> ScannedFolders = new List<string>();

	/// <summary>
	/// The process name in lower case plus a suffix; the path is relative, so it resolves against
	/// the current directory.
	/// </summary>
	internal static string DataFileName = string.Concat(Process.GetCurrentProcess().ProcessName.ToLower(), Module1.rx<string>(-1609399061));

	/// <summary>
	/// Controls two of the three watcher notices; the notice for the created path in the watched
	/// folder ignores it.
	/// </summary>
	public static bool ShowNotifications = true;
}
