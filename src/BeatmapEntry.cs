/*
 * Holds the stored facts about one beatmap difficulty and keeps them in step with the map text
 * file, the binary library cache and the online score service. Reload resets every parsed field
 * and then reads the map file line by line, section by section; ReadFromStream and WriteToStream
 * move the same fields through the cache and must read and write them in the same order.
 * Difficulty figures are derived on demand from the parsed counts and settings and kept in two
 * cache fields, where zero means "recompute". File access goes through MapPackage, which picks
 * between a plain folder on disk, a package file and, while editing, an extracted resource folder.
 * Online status follows a fixed path: RequestRemoteStatus queues a request through the scheduler,
 * OnStatusResponse parses the reply and raises StatusChanged. The static pendingStatusEntry and
 * AudioEngine.CurrentCustomSamples are shared by all entries, so the last entry to request or
 * reload wins.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common;
using osu_common.Bancho;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;

#endregion

/// <summary>
/// Container for one individual beatmap difficulty.
/// </summary>
internal class BeatmapEntry : bSerializable, IComparable<BeatmapEntry>
{
    /// <summary>
    /// The package handle last returned by MapPackage or handed over by ExportMapPackage;
    /// ReleaseMapPackage closes it and clears the field.
    /// </summary>
    private osu_common.Libraries.Osz2.MapPackage cachedPackage;

    internal bool StoryFireInFront;
    internal string ArtistUnicode;
    internal string AudioFile;
    internal string AudioFilename;
    internal int AudioLeadIn;
    /// <summary>
    /// Set from an Events line that starts with '3', using its third to fifth comma-separated
    /// fields as red, green and blue bytes.
    /// </summary>
    internal Microsoft.Xna.Framework.Graphics.Color ComboColour;
    internal string BackgroundImage;
    /// <summary>
    /// MD5 text of the map file bytes, set by UpdateHashFromFile or read back from the cache. A
    /// null value means no header data was ever loaded: HeadersLoaded is false, ReadFromStream
    /// marks the entry invalid, and HashComparer sorts it last.
    /// </summary>
    private string hash;
    private int beatmapId;
    internal bool IsWidescreen;
    internal bool ServerValid;
    internal bool IsValid;
    internal int FavouriteCount;
    /// <summary>
    /// Taken from the number after the last 'v' of the header line; Reload uses 10 when the file
    /// has no header line.
    /// </summary>
    internal int FormatVersion;
    /// <summary>
    /// Stored relative to the Songs directory; the Folder setter strips everything up to and
    /// including "Songs" plus a separator, and the getter adds "Songs" back.
    /// </summary>
    private string folder;
    internal PlaybackRate Countdown;
    /// <summary>
    /// Filled by Reload from the CountdownOffset key, clamped to 0..3.
    /// </summary>
    internal int ComboBurstLevel;

    // Some stats for statistics generation
    internal ushort CircleCount;
    internal ushort SliderCount;
    internal ushort SpinnerCount;

    internal bool HasCustomColours;
    internal bool IsFavourite;
    internal DateTime ImportedTime;
    internal DateTime LastModified;
    internal osu.Audio.SampleSet DefaultSampleSet;
    internal string LongTitle;
    internal string SearchName;
    internal string ShortName;
    internal int TotalLength;
    /// <summary>
    /// Zero means "not computed"; StarDifficulty recomputes on every read while the value is not
    /// positive, so a map that rates exactly 0 is rated again on each read.
    /// </summary>
    private double starDifficultyCache;
    /// <summary>
    /// Same zero convention as starDifficultyCache; Reload does not clear it, only
    /// ComputeDifficulties does.
    /// </summary>
    private double speedPerformanceCache;
    internal bool IsLoaded;
    internal bool IsSubmitPending;
    internal bool IsPackaged;
    internal bool IsTemporary;
    internal int HitObjectCount;
    internal int ServerSetId;
    internal Score remoteRecord;
    internal float ServerRating;
    internal int ServerPlayCount;

    /// <summary>
    /// Online statistics shown with a submitted score's ranking; nothing fills them in yet.
    /// </summary>
    internal int PerformanceTotal;
    internal float PassRate;
    internal PlayModes Mode;

    /// <summary>
    /// Timestamp specifying the preview position in milliseconds in the audio file.
    /// </summary>
    internal int PreviewTime;

    internal string DisplayTitle;
    /// <summary>
    /// Reload fills this from the StackLeniency key, clamped to 0..1, and uses 0.7 when the key is
    /// absent.
    /// </summary>
    internal float SkinVolume;
    internal SubmissionStatus SubmissionStatus;
    internal string TitleUnicode;
    internal int LastObjectTime;
    internal bool HasVideo;
    /// <summary>
    /// 24 for header versions below 5 while the game is in edit mode, otherwise 0; every timing
    /// point line is parsed with it.
    /// </summary>
    internal int TimingOffset;
    private string resourceFolder;
    internal long FileSize;
    internal bool NeedsUpdate;
    internal bool HasSkin;
    /// <summary>
    /// Set after MapPackage first opens a package; from then on MapPackage returns whatever a fresh
    /// TryOpen of Folder gives, without the ".osz2" fallback.
    /// </summary>
    private bool packageOpened;
    /// <summary>
    /// Non-null from the moment a status request is built until OnStatusResponse runs or the
    /// scheduled delegate drops it; IsLocked reads this.
    /// </summary>
    private StringNetRequest statusRequest;
    /// <summary>
    /// Static and shared by all entries: when a scheduled status request fires, it is sent only if
    /// this still points at the entry that scheduled it, so quick changes of selection send just
    /// the last one.
    /// </summary>
    private static BeatmapEntry pendingStatusEntry;

    public osu.GameplayElements.Beatmaps.OverlayPosition OverlayPosition;
    public const int MaxClampValue = 10;
    public bool EpilepsyWarning;
    public bool IsHitSoundingEnabled;
    public bool ShowBreakStoryboard;
    public bool IsLegacy;

    /// <summary>
    /// Empty-string defaults matter because UpdateDisplayNames reads Length on Artist, Title,
    /// Version, Source and Creator without null checks.
    /// </summary>
    internal string Artist = string.Empty;
    private bool isAvailable = true;
    /// <summary>
    /// Any value of 0 or below counts as unknown; Reload then tries the package metadata and
    /// afterwards the leading number of the folder name.
    /// </summary>
    internal int BeatmapSetId = -1;

    /// <summary>
    /// Creator of the beatmap.
    /// </summary>
    internal string Creator = string.Empty;

    /// <summary>
    /// These four defaults of 5 stay when the map file has no matching Difficulty key; parsed
    /// values are clamped to at most 10.
    /// </summary>
    internal byte HpDrainRate = 5;
    internal byte CircleSize = 5;
    internal byte OverallDifficulty = 5;
    internal byte ApproachRate = 5;

    /// <summary>
    /// Reload clamps SliderMultiplier to 0.4..3.6 and SliderTickRate to 0.5..8.
    /// </summary>
    internal double SliderMultiplier = 1.4;
    internal double SliderTickRate = 1;

    internal string FileName = string.Empty;
    internal string FullTitle = string.Empty;
    internal bool UseSkinSprites = true;
    internal string ServerNotes = string.Empty;
    internal List<Score> remoteScores = new List<Score>();

    /// <summary>
    /// Best rank per play mode; the Ranking property picks one by the current play mode, and
    /// ResetRankings puts all four back to N.
    /// </summary>
    internal Rankings CatchRanking = Rankings.N;
    internal Rankings StandardRanking = Rankings.N;
    internal Rankings TaikoRanking = Rankings.N;
    internal Rankings ManiaRanking = Rankings.N;

    /// <summary>
    /// Filled from the SampleVolume key and passed to every timing point parsed after it, so the
    /// key must come before the TimingPoints section to affect them.
    /// </summary>
    internal int ComboBase = 100;
    internal string Genre = string.Empty;

    /// <summary>
    /// Song source (Series, Tv Show..).
    /// </summary>
    internal string Source = string.Empty;

    internal bool ShowStoryboard = true;
    internal string Tags = string.Empty;
    internal List<TimingPoint> timingPoints = new List<TimingPoint>();
    internal string Title = string.Empty;

    /// <summary>
    /// Difficulty name.
    /// </summary>
    internal string Version = string.Empty;

    /// <summary>
    /// Cache reads clamp this to 30..90, and the cache stores it as a short.
    /// </summary>
    public int NoteSpeed = 30;
    public object BoxedIsEnabled = true;

    /// <summary>
    /// The map file was found by the last scan of the songs folder; an audio file without a map
    /// is listed with this cleared.
    /// </summary>
    internal bool IsPresent = true;

    /// <summary>
    /// The player's own audio offset for this beatmap, in milliseconds.
    /// </summary>
    internal int LocalOffset;

    /// <summary>
    /// Text shown before the first hit object, one line per line break; null for none.
    /// </summary>
    internal string IntroText;

    /// <summary>
    /// The online id of the player's submitted score on this beatmap; 0 when none is known.
    /// </summary>
    internal int OnlineScoreId;

    /// <summary>
    /// The replay of the online score was asked for already.
    /// </summary>
    internal bool ReplayRequested;

    /// <summary>
    /// The playfield's rules revision; the taiko playfield sets 2 before the beatmap is read.
    /// </summary>
    internal int RulesetVersion;

    /// <summary>
    /// Cleared when the background image could not be loaded during play.
    /// </summary>
    internal bool BackgroundLoaded = true;

    /// <summary>
    /// The background colour stays behind a background image.
    /// </summary>
    internal bool KeepBackgroundColour;

    /// <summary>
    /// A background replaced by the storyboard is still drawn.
    /// </summary>
    internal bool KeepReplacedBackground;

    /// <summary>
    /// The beatmap's skin is kept as it is when the song setup closes.
    /// </summary>
    internal bool KeepBeatmapSkin;

    /// <summary>
    /// Shown first in the beatmap line of the test-play overlay.
    /// </summary>
    internal string pRAkfOLRb8ptwcCeN4HGxZU = string.Empty;

    /// <summary>
    /// The map file could be read, so the beatmap can be played.
    /// </summary>
    internal bool IsPlayable
    {
        // IsValid is set by Reload when the map stream opened and by ReadFromStream when the
        // cached hash is non-null.
        get { return IsValid; }
    }

    /// <summary>
    /// Title, version and creator are known, read from the map file now or from the cache.
    /// </summary>
    internal bool HeadersLoaded
    {
        get { return IsLoaded || Hash != null; }
    }

    /// <summary>
    /// The online status is still being fetched, so the values the server sends may change.
    /// </summary>
    internal bool IsLocked
    {
        get { return statusRequest != null; }
    }

    /// <summary>
    /// There is something to rate: timing and hit objects.
    /// </summary>
    internal bool HasDifficulties
    {
        get { return timingPoints.Count > 0 && HitObjectCount > 0; }
    }

    /// <summary>
    /// Rates the beatmap again (star and speed difficulty) from its current values.
    /// </summary>
    internal void ComputeDifficulties()
    {
        // Zeroing both caches first makes the two getters recompute; reading them stores the fresh
        // values back into the caches, and the locals are not used further.
        starDifficultyCache = 0;
        speedPerformanceCache = 0;
        double stars = StarDifficulty;
        double speed = SpeedPerformance;
    }

    /// <summary>
    /// Modified when the map file was written after the library last read it.
    /// </summary>
    internal BeatmapEditState EditState
    {
        get
        {
            // Packaged entries and missing files always count as unmodified; otherwise the file's
            // UTC write time is compared with the LastModified that Reload or the cache recorded.
            if (IsPackaged || !File.Exists(FullFilePath))
                return BeatmapEditState.Unmodified;
            return File.GetLastWriteTimeUtc(FullFilePath) > LastModified ? BeatmapEditState.Modified : BeatmapEditState.Unmodified;
        }
    }

    public BeatmapEntry()
    {
    }

    internal BeatmapEntry(string path)
    {
        // Splits a full path into file name and folder, with the Folder setter stripping the Songs
        // prefix, then parses the file; Reload's result is ignored, so a missing file just leaves
        // IsValid false.
        FileName = Path.GetFileName(path);
        Folder = Path.GetDirectoryName(path);

        Reload();
    }

    internal bool IsAvailable
    {
        get { return isAvailable; }
        set { isAvailable = value; }
    }

    /// <summary>
    /// Hash of the .osu file the last time we read it. Used for quickly detecting changes.
    /// </summary>
    internal string Hash
    {
        get { return hash; }
        set { hash = value; }
    }

    internal int BeatmapId
    {
        get { return beatmapId; }
        set { beatmapId = value; }
    }

    internal bool IsEditing
    {
        // True in edit mode or while a GameplayOverlay is the running component; this gates the
        // use of the extracted resource folder in FullFilePath and HasLocalFile.
        get { return GameHost.CurrentMode == GameMode.Edit || GameHost.RunningComponent is GameplayOverlay; }
    }

    /// <summary>
    /// Directory of this beatmap.
    /// </summary>
    internal string Folder
    {
        get
        {
            // Path.Combine returns the second part unchanged when it is rooted, so a folder stored
            // as an absolute path (such as a package path outside Songs) comes back as it is.
            return Path.Combine("Songs", folder);
        }
        set
        {
            // Example: "C:\Game\Songs\123 Artist - Title" finds "Songs\" and stores "123 Artist -
            // Title", which the getter returns as "Songs\123 Artist - Title"; a value without that
            // part is stored as given.
            int index = value.IndexOf("Songs" + Path.DirectorySeparatorChar);
            if (index >= 0)
            {
                folder = value.Substring(index + "Songs".Length + 1);
                return;
            }

            folder = value;
        }
    }

    /// <summary>
    /// The folder that holds the package file of a packaged beatmap.
    /// </summary>
    internal string htt
    {
        // Parent directory of Folder; for "Songs\123 Title.osz2" this is "Songs".
        get { return Path.GetDirectoryName(Folder); }
    }

    internal string ResourceFolder
    {
        get
        {
            // The directory is checked on every read, and the remembered path is dropped once it
            // no longer exists, so callers get null until EnsureResourceFolder creates it again.
            if (resourceFolder == null)
                return null;

            if (!Directory.Exists(resourceFolder))
            {
                resourceFolder = null;
                return null;
            }

            return resourceFolder;
        }
        set
        {
            resourceFolder = value;
        }
    }

    internal bool IsPendingSubmission
    {
        // Relies on the numeric order of the SubmissionStatus values: only statuses strictly
        // between Unknown and EditableCutoff count.
        get { return SubmissionStatus > SubmissionStatus.Unknown && SubmissionStatus < SubmissionStatus.EditableCutoff; }
    }

    internal bool Reload()
    {
        // Every field the parser can set is reset first, so a key that is missing from the new
        // file does not keep the value from an earlier read.
        timingPoints.Clear();
        AudioEngine.hgp();

        // Stays -1 when the file has no PreviewTime key.
        PreviewTime = -1;
        AudioLeadIn = 0;
        HitObjectCount = 0;
        TotalLength = 0;
        SliderCount = 0;
        CircleCount = 0;
        SpinnerCount = 0;
        FormatVersion = 10;
        TimingOffset = 0;
        SkinVolume = 0.7f;
        Countdown = PlaybackRate.Normal;
        OverlayPosition = osu.GameplayElements.Beatmaps.OverlayPosition.NoChange;
        HasCustomColours = false;
        BackgroundImage = null;
        Mode = PlayModes.Osu;
        DefaultSampleSet = osu.Audio.SampleSet.Normal;
        // The shared AudioEngine.CurrentCustomSamples value is reset here and rewritten by the format version and
        // by CustomSamples. It therefore follows the last file reloaded.
        AudioEngine.CurrentCustomSamples = SkinChoice.Default;
        IsSubmitPending = false;

        // Makes an explicit ApproachRate win whatever its position in the file: OverallDifficulty
        // copies into ApproachRate only until an ApproachRate key has been seen.
        bool approachRateSet = false;

        if (IsPackaged)
        {
            // A packaged entry whose package cannot be opened returns false here, before IsValid
            // is touched.
            if (MapPackage == null)
                return false;

            // The set id comes from package metadata only when it is still unknown.
            if (BeatmapSetId <= 0)
                BeatmapSetId = Convert.ToInt32(MapPackage.GetMetadata(osu_common.Libraries.Osz2.MapMetaType.BeatmapSetID));

            Title = MapPackage.GetMetadata(osu_common.Libraries.Osz2.MapMetaType.Title);
            // Gives the extracted resource folder the name "<set id> <title>" under Data\r; the
            // ResourceFolder getter returns null until that directory exists.
            ResourceFolder = Path.Combine(@"Data\r", BeatmapSetId.ToString() + @" " + Title);
        }

        // Takes the set id from the leading number of the folder name. Example: "Songs\12345
        // Artist - Title" gives start 6 after the separator and end 11 at the first space, so it
        // parses "12345". A failed TryParse sets BeatmapSetId to 0.
        if (BeatmapSetId <= 0 && SubmissionStatus != SubmissionStatus.NotSubmitted)
        {
            int start = Folder.LastIndexOf(Path.DirectorySeparatorChar);
            if (start > 0)
            {
                start++;
                int end = Folder.IndexOf(' ', start);
                if (end > 0)
                {
                    string setId = Folder.Substring(start, end - start);
                    int.TryParse(setId, out BeatmapSetId);
                }
            }
        }

        using (Stream s = OpenOsuFile())
        {
            // A map file that cannot be opened marks the entry invalid and forgets its set id.
            if (s == null)
            {
                IsValid = false;
                BeatmapSetId = -1;
                return false;
            }

            IsValid = true;

            using (StreamReader sr = new StreamReader(s))
            {
                // Hashes the file through a second, separate read, and may move this entry inside
                // the library when the hash changes.
                UpdateHashFromFile();

                // For a packaged map Folder is the package path, so the package file's write time
                // is the one recorded.
                LastModified = File.GetLastWriteTimeUtc(IsPackaged ? Folder : FullFilePath);

                BeatmapSection currentSection = BeatmapSection.Unknown;

                // firstObjectTime and lastObjectTime stay -1 when there are no hit objects;
                // breakOffset totals the break lengths in milliseconds.
                int firstObjectTime = -1;
                int lastObjectTime = -1;
                string lastHitString = string.Empty;
                int breakOffset = 0;
                string[] split;
                char[] comma = new char[] { ',' };

                // The first exception anywhere in the parse ends the whole read; fields parsed up
                // to that point are kept, and the method still finishes and returns true.
                try
                {
                    if (!sr.EndOfStream)
                    {
                        string firstLine = sr.ReadLine();
                        if (firstLine.IndexOf(@"osu file format v") == 0)
                        {
                            // Example: a header ending in "v14" gives 14; a non-number after the
                            // 'v' throws and ends the parse.
                            FormatVersion = int.Parse(firstLine.Remove(0, firstLine.LastIndexOf('v') + 1));
                            AudioEngine.CurrentCustomSamples = FormatVersion < 4 ? SkinChoice.Custom1 : SkinChoice.Default;
                            TimingOffset = (FormatVersion < 5 && GameHost.CurrentMode == GameMode.Edit) ? 24 : 0;
                        }
                    }

                    while (!sr.EndOfStream)
                    {
                        // Lines are trimmed before use, and blank lines are skipped in every
                        // section.
                        string line = sr.ReadLine().Trim();

                        if (line.Length == 0)
                            continue;

                        //line evaluation
                        string key = string.Empty;
                        string value = string.Empty;

                        // Once HitObjects is reached no section header is recognised any more, so
                        // it must be the last section: every later line is parsed as a hit object.
                        if (currentSection != BeatmapSection.HitObjects)
                        {
                            // The split is at the first colon, so "Title:Re: Zero" gives key
                            // "Title" and value "Re: Zero". Lines without a colon, such as event
                            // and timing lines, keep an empty key and value.
                            int colon = line.IndexOf(':');
                            if (colon >= 0)
                            {
                                key = line.Remove(colon).Trim();
                                value = line.Remove(0, colon + 1).Trim();
                            }
                            else if (line[0] == '[') //handle section name
                            {
                                try
                                {
                                    // An unknown section name makes Enum.Parse throw; the
                                    // exception is swallowed and the previous section stays
                                    // current.
                                    currentSection = (BeatmapSection)Enum.Parse(typeof(BeatmapSection), line.Trim(new char[] { '[', ']' }));
                                }
                                catch { }
                                continue;
                            }
                        }

                        switch (currentSection)
                        {
                            case BeatmapSection.TimingPoints:
                                // A null result means the line was not accepted as a timing point
                                // and is skipped.
                                TimingPoint timingPoint = BeatmapData.cve(line, TimingOffset, ComboBase, DefaultSampleSet);
                                if (timingPoint == null)
                                    continue;

                                timingPoints.Add(timingPoint);
                                break;
                            case BeatmapSection.General:
                                if (key == null)
                                    continue;

                                switch (key)
                                {
                                    case @"AudioHash":
                                        AudioFile = value;
                                        break;
                                    case @"Countdown":
                                        Countdown = (PlaybackRate)int.Parse(value);
                                        break;
                                    case @"SampleSet":
                                        // Enum.Parse matches the value by name and throws on an
                                        // unknown name, which ends the parse; the parsed value is
                                        // also assigned to AudioEngine.hep.
                                        DefaultSampleSet = (osu.Audio.SampleSet)Enum.Parse(typeof(osu.Audio.SampleSet), value);
                                        AudioEngine.hep = DefaultSampleSet;
                                        break;
                                    case @"CustomSamples":
                                        // Only the first character is checked; an empty value
                                        // makes value[0] throw and ends the parse, as it also does
                                        // for the other flag keys read this way.
                                        AudioEngine.CurrentCustomSamples = value[0] == '1' ? SkinChoice.Custom1 : SkinChoice.Default;
                                        break;
                                    case @"AudioFilename":
                                        if (value.Length > 0)
                                            AudioFilename = value;
                                        break;
                                    case @"StackLeniency":
                                        // Parsed with GameHost.Culture, then clamped to 0..1; for
                                        // example 1.5 becomes 1.
                                        SkinVolume = Math.Max(0f, Math.Min(1f, float.Parse(value, GameHost.Culture)));
                                        break;
                                    case @"OverlayPosition":
                                        OverlayPosition = (osu.GameplayElements.Beatmaps.OverlayPosition)Enum.Parse(typeof(osu.GameplayElements.Beatmaps.OverlayPosition), value, true);
                                        break;
                                    case @"EpilepsyWarning":
                                        EpilepsyWarning = value[0] == '1';
                                        break;
                                    case @"CountdownOffset":
                                        // Example: 5 becomes 3 and -2 becomes 0.
                                        ComboBurstLevel = Math.Max(Math.Min(int.Parse(value), 3), 0);
                                        break;
                                    case @"AudioLeadIn":
                                        AudioLeadIn = int.Parse(value);
                                        break;
                                    case @"PreviewTime":
                                        PreviewTime = int.Parse(value);
                                        break;
                                    case @"SampleVolume":
                                        ComboBase = int.Parse(value);
                                        break;
                                    case @"Mode":
                                        Mode = (PlayModes)int.Parse(value);
                                        break;
                                    case @"LetterboxInBreaks":
                                        UseSkinSprites = value[0] == '1';
                                        break;
                                    case @"SkinPreference":
                                        Genre = value;
                                        break;
                                    case @"StoryFireInFront":
                                        StoryFireInFront = value[0] == '1';
                                        break;
                                }
                                break;
                            case BeatmapSection.Metadata:
                                if (key == null)
                                    continue;

                                switch (key)
                                {
                                    case @"Artist":
                                        Artist = value;
                                        break;
                                    case @"ArtistUnicode":
                                        ArtistUnicode = value;
                                        break;
                                    case @"Source":
                                        Source = value;
                                        break;
                                    case @"Title":
                                        Title = value;
                                        break;
                                    case @"TitleUnicode":
                                        TitleUnicode = value;
                                        break;
                                    case @"Version":
                                        Version = value;
                                        break;
                                    case @"Creator":
                                        Creator = value;
                                        break;
                                    case @"Tags":
                                        Tags = value;
                                        break;
                                    case @"BeatmapID":
                                        BeatmapId = Convert.ToInt32(value);
                                        break;
                                    case @"BeatmapSetID":
                                        BeatmapSetId = Convert.ToInt32(value);
                                        break;
                                }
                                break;
                            case BeatmapSection.Difficulty:
                                switch (key)
                                {
                                    case @"CircleSize":
                                        // Byte.Parse accepts only whole numbers from 0 to 255, so
                                        // a value such as "5.5" or "-1" throws and ends the parse;
                                        // in-range values above 10 become 10.
                                        CircleSize = Math.Min((byte)10, Math.Max((byte)0, Byte.Parse(value)));
                                        break;
                                    case @"HPDrainRate":
                                        HpDrainRate = Math.Min((byte)10, Math.Max((byte)0, Byte.Parse(value)));
                                        break;
                                    case @"OverallDifficulty":
                                        OverallDifficulty = Math.Min((byte)10, Math.Max((byte)0, Byte.Parse(value)));
                                        if (!approachRateSet)
                                            ApproachRate = OverallDifficulty;
                                        break;
                                    case @"SliderMultiplier":
                                        // Example: a SliderMultiplier of 5.0 becomes 3.6 and 0.2
                                        // becomes 0.4.
                                        SliderMultiplier = Math.Max(0.4, Math.Min(3.6, Double.Parse(value, GameHost.Culture)));
                                        break;
                                    case @"SliderTickRate":
                                        SliderTickRate = Math.Max(0.5, Math.Min(8.0, Double.Parse(value, GameHost.Culture)));
                                        break;
                                    case @"ApproachRate":
                                        ApproachRate = Math.Min((byte)10, Math.Max((byte)0, Byte.Parse(value)));
                                        approachRateSet = true;
                                        break;
                                }
                                break;
                            case BeatmapSection.Events:
                                // Event lines are picked by their first character; all other
                                // events are ignored.
                                switch (line[0])
                                {
                                    case '0':
                                        //background
                                        split = line.Split(new char[] { ',' });
                                        BackgroundImage = split[2].Trim(new char[] { '"' });
                                        break;
                                    case '2':
                                        //break
                                        split = line.Split(new char[] { ',' });
                                        breakOffset += Int32.Parse(split[2]) - Int32.Parse(split[1]); //remove break periods from timing
                                        break;
                                    case '3':
                                        split = line.Split(new char[] { ',' });
                                        ComboColour = new Microsoft.Xna.Framework.Graphics.Color(Byte.Parse(split[2]), Byte.Parse(split[3]), Byte.Parse(split[4]));
                                        break;
                                    case 'S':
                                        // A sprite line gives the background only when none has
                                        // been set yet, so a later '0' line still replaces it.
                                        if (BackgroundImage != null)
                                            break;

                                        split = line.Split(new char[] { ',' });
                                        BackgroundImage = split[3].Trim(new char[] { '"' });
                                        break;
                                }
                                break;
                            case BeatmapSection.HitObjects:
                                // Split into at most five parts so that the comma-rich remainder
                                // stays whole; field 2 is the time and field 3 the type. Example:
                                // 256,192,1500,2,0,B|... gives time 1500 and type 2.
                                split = line.Split(comma, 5);

                                if (firstObjectTime == -1)
                                    firstObjectTime = Int32.Parse(split[2]);

                                // Only bits 1, 2 and 8 are kept, so other flags such as 4 do not
                                // matter: type 6 counts as a slider and 5 as a circle. Other
                                // combinations, such as 3, count only in HitObjectCount.
                                int type = Convert.ToInt32(split[3]) & (1 + 2 + 8);

                                if (type == 8)     // Check if spinner
                                    ++SpinnerCount;
                                else if (type == 1) // Check if circle
                                    ++CircleCount;
                                else if (type == 2) // Check if slider
                                    ++SliderCount;

                                // Only the time text of the latest object is kept; it is parsed
                                // once after the loop.
                                lastHitString = split[2];
                                ++HitObjectCount;
                                break;
                            case BeatmapSection.Colours:
                                // Any line inside the Colours section is enough to set the flag.
                                HasCustomColours = true;
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    NotificationManager.ShowMessage("Unable to parse beatmap file.", 3000);
                }

                UpdateDisplayNames();

                if (lastHitString.Length > 0)
                    lastObjectTime = int.Parse(lastHitString);

                // Length in whole seconds without breaks. Example: first object at 1500, last at
                // 181500, breaks of 20000 give (181500 - 1500 - 20000) / 1000 = 160.
                TotalLength = (lastObjectTime - firstObjectTime - breakOffset) / 1000;
                // Availability follows only the audio file: the map is listed as unavailable when
                // its audio cannot be found.
                IsAvailable = FileExists(AudioFilename);
                LastObjectTime = lastObjectTime;
                // Only the star cache is cleared, so StarDifficulty recomputes from the new values
                // while SpeedPerformance keeps an earlier result until ComputeDifficulties runs.
                ResetStarCache();
                IsLoaded = true;
                return true;
            }
        }
    }

    internal double SkillRating
    {
        get
        {
            // The three settings plus a density term (objects per second times 8, clamped to
            // 0..16), divided by 38 and scaled to 5. Example: CS 4, OD 6, HP 5 and 600 objects
            // over 120 s give 40, clamped to 16, so (4 + 6 + 5 + 16) / 38 * 5 = 4.08.
            return (CircleSize + OverallDifficulty + HpDrainRate + MathHelper.Clamp((float)HitObjectCount / (float)TotalLength * 8f, 0f, 16f)) / 38f * 5f;
        }
    }

    internal int DisplayDifficulty
    {
        get
        {
            // Same formula as SkillRating, rounded to the nearest whole number; 4.08 becomes 4.
            return (int)Math.Round((double)((CircleSize + OverallDifficulty + HpDrainRate + MathHelper.Clamp((float)HitObjectCount / (float)TotalLength * 8f, 0f, 16f)) / 38f * 5f));
        }
    }

    internal double StarDifficulty
    {
        get
        {
            if (starDifficultyCache > 0)
                return starDifficultyCache;

            // Sliders weigh 2 and spinners 3. Example: 300 circles, 100 sliders and 5 spinners
            // give 515; over 160 s the density is 3.22 per second.
            int weightedCount = CircleCount + 2 * SliderCount + 3 * SpinnerCount;
            double density = (double)weightedCount / (double)TotalLength;

            // A map with no objects or no timing points returns 0 without caching it.
            if (weightedCount == 0 || timingPoints.Count == 0)
                return 0;

            double notesDistance;

            // When sliders are under a tenth of the weighted count, only the settings count.
            // Otherwise a slider speed term is added: 1000 / first BeatLength * SliderMultiplier -
            // 1.5, clamped to 0..4, times 2.5, with the sum times 0.75. Example: BeatLength 500,
            // multiplier 1.4 and settings 15 give (15 + 3.25) * 0.75 = 13.69.
            if ((float)SliderCount / (float)weightedCount < 0.1)
            {
                notesDistance = CircleSize + OverallDifficulty + HpDrainRate;
            }
            else
            {
                notesDistance = (CircleSize + OverallDifficulty + HpDrainRate + Math.Max(0d, Math.Min(4d, 1000d / timingPoints[0].BeatLength * SliderMultiplier - 1.5) * 2.5)) * 0.75;
            }

            double result;

            // The curve is picked by settings, then by density. Continuing the example (13.69,
            // density 3.22 ≥ 2.5): 13.69 / 18 * 10 = 7.60 and 40 - 40 / 5^3.5 * (3.22 - 5)^4 =
            // 38.56, so (7.60 + 38.56) / 10 = 4.62.
            if (notesDistance > 21)
            {
                result = (Math.Min(notesDistance, 30) / 3 * 4 + Math.Min(20 - 0.032 * Math.Pow(density - 5, 4), 20)) / 10;
            }
            else if (density >= 2.5)
            {
                result = (Math.Min(notesDistance, 18) / 18 * 10 + Math.Min(40 - 40 / Math.Pow(5, 3.5) * Math.Pow(Math.Min(density, 5) - 5, 4), 40)) / 10;
            }
            else if (density < 1)
            {
                result = Math.Min(notesDistance, 18) / 18 * 10 / 10 + 0.25;
            }
            else
            {
                result = (Math.Min(notesDistance, 18) / 18 * 10 + Math.Min(25 * (density - 1), 40)) / 10;
            }

            // Capped at 5 before caching.
            starDifficultyCache = Math.Min(5, result);
            return starDifficultyCache;
        }
    }

    internal double NormalisedDifficulty
    {
        get
        {
            // Maps stars 0..5 onto 0..5 along a log curve: 5 - 5 * log6(6 - stars). 0 stars gives
            // 0, 5 gives 5, and 4.62 gives 5 - 5 * log6(1.38), about 4.10.
            return 5 - 5 * Math.Log(5 - StarDifficulty + 1, 6);
        }
    }

    internal double SpeedPerformance
    {
        get
        {
            if (speedPerformanceCache > 0)
                return speedPerformanceCache;

            float length;
            // A length of 0 is replaced by 10000 so the density term stays close to zero instead
            // of dividing by zero.
            if (TotalLength == 0)
            {
                length = 10000f;
            }
            else
            {
                length = TotalLength;
            }

            if (Mode == PlayModes.OsuMania)
            {
                // Mania uses circle size and HP; the other modes use circle size and ApproachRate
                // clamped to 4..7. Example for standard: CS 4, AR 9 (clamped to 7), 600 objects in
                // 120 s give ((11 / 1.5 + 45) / 38 * 5) / 1.15, about 5.99.
                speedPerformanceCache = (((CircleSize + HpDrainRate) / 1.5 + Math.Max(HitObjectCount / length * 9f, 0f)) / 38d * 5d) / 1.5;
            }
            else
            {
                speedPerformanceCache = (((CircleSize + MathHelper.Clamp((float)ApproachRate, 4f, 7f)) / 1.5 + Math.Max(HitObjectCount / length * 9f, 0f)) / 38d * 5d) / 1.15;
            }

            // Capped at 12 before being returned and cached.
            speedPerformanceCache = Math.Min(speedPerformanceCache, 12);
            return speedPerformanceCache;
        }
    }

    internal double MaxBpm
    {
        get
        {
            if (timingPoints == null || timingPoints.Count == 0)
            {
                return 0;
            }
            // Starts at 5000 ms per beat, so inherited points are ignored and maps whose timing
            // changes are all 5000 or slower report 12 BPM. Example: a shortest BeatLength of 300
            // gives 60000 / 300 = 200.
            double minBeatLength = 5000;
            for (int i = 0; i < timingPoints.Count; ++i)
            {
                if (timingPoints[i].TimingChange && timingPoints[i].BeatLength < minBeatLength)
                {
                    minBeatLength = timingPoints[i].BeatLength;
                }
            }
            if (minBeatLength == 0)
            {
                return 0;
            }
            return 60000 / minBeatLength;
        }
    }

    internal Vector2 BpmRange
    {
        get
        {
            if (timingPoints == null || timingPoints.Count == 0)
            {
                return Vector2.Zero;
            }
            double minVal = Double.MaxValue;
            double maxVal = Double.MinValue;
            for (int i = 0; i < timingPoints.Count; ++i)
            {
                if (timingPoints[i].TimingChange)
                {
                    if (timingPoints[i].BeatLength < minVal)
                    {
                        minVal = timingPoints[i].BeatLength;
                    }
                    if (timingPoints[i].BeatLength > maxVal)
                    {
                        maxVal = timingPoints[i].BeatLength;
                    }
                }
            }
            // X comes from the longest beat (slowest tempo) and Y from the shortest. Example: beat
            // lengths 500 and 375 give (120, 160).
            return new Vector2((float)Math.Round(60000 / maxVal), (float)Math.Round(60000 / minVal));
        }
    }

    internal string BpmText
    {
        get
        {
            return FormatBpm(BpmRange);
        }
    }

    internal static string FormatBpm(Vector2 range)
    {
        // Equal ends give one number, such as "120"; otherwise "120 ~ 160".
        if (range.X == range.Y)
            return range.X.ToString("0");
        return string.Format("{0} ~ {1}", range.X, range.Y);
    }

    internal Rankings Ranking
    {
        get
        {
            // Getter and setter both follow the current play mode, not this map's Mode; an
            // unlisted mode reads as N and its writes are dropped.
            switch (GameplayComponent.PlayMode2)
            {
                case PlayModes.Osu:
                    return StandardRanking;
                case PlayModes.Taiko:
                    return TaikoRanking;
                case PlayModes.CatchTheBeat:
                    return CatchRanking;
                case PlayModes.OsuMania:
                    return ManiaRanking;
                default:
                    return Rankings.N;
            }
        }
        set
        {
            switch (GameplayComponent.PlayMode2)
            {
                case PlayModes.Osu:
                    StandardRanking = value;
                    break;
                case PlayModes.Taiko:
                    TaikoRanking = value;
                    break;
                case PlayModes.CatchTheBeat:
                    CatchRanking = value;
                    break;
                case PlayModes.OsuMania:
                    ManiaRanking = value;
                    break;
            }
        }
    }

    internal string TitleFolder
    {
        get
        {
            // Works on the library's selected entry, not on this one. Example: "Artist - Title
            // (Mapper) [Hard].osu" loses ".osu", then everything from the last '[', and becomes
            // "Artist - Title (Mapper)\".
            string name = BeatmapLibrary.SelectedBeatmapEntry.FileName.Replace(".osu", "");
            if (name[name.Length - 1] == ']')
                name = name.Remove(name.LastIndexOf('['));
            name = name.Trim() + @"\";
            return name;
        }
    }

    internal osu_common.Libraries.Osz2.MapPackage MapPackage
    {
        get
        {
            if (!IsPackaged)
                return null;

            // TryOpen runs on every read, even when a package is already cached.
            osu_common.Libraries.Osz2.MapPackage package = osu_common.Libraries.Osz2.Osz2Factory.TryOpen(Folder);

            // After one successful open, the fresh TryOpen result replaces the cache as it is,
            // including null.
            if (cachedPackage != null || packageOpened)
            {
                cachedPackage = package;
                return package;
            }

            if (package == null)
            {
                // First-open fallback: Folder with ".osz2" added, such as "Songs\123 Title"
                // becoming "Songs\123 Title.osz2"; on success Folder is pointed at that package.
                string packagePath = Folder.Replace(".osz2", "") + ".osz2";
                if (File.Exists(packagePath))
                {
                    package = osu_common.Libraries.Osz2.Osz2Factory.TryOpen(packagePath);
                    if (package == null)
                    {
                        packageOpened = false;
                        return null;
                    }

                    Folder = packagePath;
                    IsPackaged = true;
                }
                else
                {
                    return null;
                }
            }

            packageOpened = true;
            cachedPackage = package;
            return cachedPackage;
        }
    }

    /// <summary>
    /// Path to this beatmap difficulty.
    /// </summary>
    internal string FullFilePath
    {
        get
        {
            // Plain folders give folder plus file name. Packaged maps give the extracted copy
            // while editing with an existing resource folder, and otherwise only the name inside
            // the package.
            if (!IsPackaged)
                return Folder + Path.DirectorySeparatorChar + FileName;

            if (ResourceFolder != null && IsEditing)
                return ResourceFolder + Path.DirectorySeparatorChar + FileName;

            return FileName;
        }
    }

    /// <summary>
    /// Must read fields in exactly the order WriteToStream writes them. Some fields are read only
    /// when the library's cache version reaches AppConstants.PrimaryLimit or passes a fixed version
    /// number, so older caches load with defaults for those.
    /// </summary>
    public void ReadFromStream(SerializationReader sr)
    {
        Artist = ((BinaryReader)sr).ReadString();
        if (BeatmapLibrary.CacheVersion >= AppConstants.PrimaryLimit)
            ArtistUnicode = ((BinaryReader)sr).ReadString();
        Title = ((BinaryReader)sr).ReadString();
        if (BeatmapLibrary.CacheVersion >= AppConstants.PrimaryLimit)
            TitleUnicode = ((BinaryReader)sr).ReadString();
        Creator = ((BinaryReader)sr).ReadString();
        Version = ((BinaryReader)sr).ReadString();
        AudioFilename = ((BinaryReader)sr).ReadString();
        Hash = ((BinaryReader)sr).ReadString();
        FileName = ((BinaryReader)sr).ReadString();
        SubmissionStatus = (SubmissionStatus)((BinaryReader)sr).ReadByte();

        CircleCount = ((BinaryReader)sr).ReadUInt16();
        SliderCount = ((BinaryReader)sr).ReadUInt16();
        SpinnerCount = ((BinaryReader)sr).ReadUInt16();
        LastModified = sr.ReadDateTime();
        if (BeatmapLibrary.CacheVersion > 20120620)
            ApproachRate = ((BinaryReader)sr).ReadByte();
        HpDrainRate = ((BinaryReader)sr).ReadByte();
        CircleSize = ((BinaryReader)sr).ReadByte();
        OverallDifficulty = ((BinaryReader)sr).ReadByte();
        SliderMultiplier = ((BinaryReader)sr).ReadDouble();
        TotalLength = ((BinaryReader)sr).ReadInt32();
        LastObjectTime = ((BinaryReader)sr).ReadInt32();
        PreviewTime = ((BinaryReader)sr).ReadInt32();
        // The deserialized list replaces timingPoints rather than filling the existing list.
        timingPoints = (List<TimingPoint>)sr.ReadBList<TimingPoint>();
        BeatmapId = ((BinaryReader)sr).ReadInt32();
        BeatmapSetId = ((BinaryReader)sr).ReadInt32();
        FavouriteCount = ((BinaryReader)sr).ReadInt32();
        StandardRanking = (Rankings)((BinaryReader)sr).ReadByte();
        CatchRanking = (Rankings)((BinaryReader)sr).ReadByte();
        TaikoRanking = (Rankings)((BinaryReader)sr).ReadByte();
        if (BeatmapLibrary.CacheVersion >= AppConstants.PrimaryLimit)
            ManiaRanking = (Rankings)((BinaryReader)sr).ReadByte();
        ServerPlayCount = ((BinaryReader)sr).ReadInt16();
        SkinVolume = ((BinaryReader)sr).ReadSingle();
        Mode = (PlayModes)((BinaryReader)sr).ReadByte();
        Source = ((BinaryReader)sr).ReadString();
        Tags = ((BinaryReader)sr).ReadString();
        ServerSetId = ((BinaryReader)sr).ReadInt16();
        ServerNotes = ((BinaryReader)sr).ReadString();
        IsTemporary = ((BinaryReader)sr).ReadBoolean();
        ImportedTime = sr.ReadDateTime();
        IsPackaged = ((BinaryReader)sr).ReadBoolean();
        Folder = ((BinaryReader)sr).ReadString();
        FileSize = ((BinaryReader)sr).ReadInt64();
        if (BeatmapLibrary.CacheVersion > 20120620)
        {
            IsHitSoundingEnabled = ((BinaryReader)sr).ReadBoolean();
            ShowBreakStoryboard = ((BinaryReader)sr).ReadBoolean();
            IsLegacy = ((BinaryReader)sr).ReadBoolean();
            // Clamped to 30..90, so a stored 10 reads as 30.
            NoteSpeed = Math.Min(90, Math.Max(30, (int)((BinaryReader)sr).ReadInt16()));
        }

        // HitObjectCount is derived, not stored; IsValid follows the cached hash, and IsAvailable
        // is set true without checking that the audio file exists.
        HitObjectCount = CircleCount + SpinnerCount + SliderCount;
        IsValid = Hash != null;
        IsAvailable = true;
        UpdateDisplayNames();
    }

    /// <summary>
    /// Always writes the newest layout, including every version-gated field that ReadFromStream may
    /// skip. ServerPlayCount, ServerSetId and NoteSpeed are cast to short, so a value of 40000 is
    /// stored as -25536.
    /// </summary>
    public void WriteToStream(SerializationWriter sw)
    {
        ((BinaryWriter)sw).Write(Artist);
        ((BinaryWriter)sw).Write(ArtistUnicode);
        ((BinaryWriter)sw).Write(Title);
        ((BinaryWriter)sw).Write(TitleUnicode);
        ((BinaryWriter)sw).Write(Creator);
        ((BinaryWriter)sw).Write(Version);
        ((BinaryWriter)sw).Write(AudioFilename);
        ((BinaryWriter)sw).Write(Hash);
        ((BinaryWriter)sw).Write(FileName);
        ((BinaryWriter)sw).Write((byte)SubmissionStatus);

        ((BinaryWriter)sw).Write(CircleCount);
        ((BinaryWriter)sw).Write(SliderCount);
        ((BinaryWriter)sw).Write(SpinnerCount);
        sw.Write(LastModified);
        ((BinaryWriter)sw).Write(ApproachRate);
        ((BinaryWriter)sw).Write(HpDrainRate);
        ((BinaryWriter)sw).Write(CircleSize);
        ((BinaryWriter)sw).Write(OverallDifficulty);
        ((BinaryWriter)sw).Write(SliderMultiplier);
        ((BinaryWriter)sw).Write(TotalLength);
        ((BinaryWriter)sw).Write(LastObjectTime);
        ((BinaryWriter)sw).Write(PreviewTime);
        sw.Write<TimingPoint>(timingPoints);
        ((BinaryWriter)sw).Write(BeatmapId);
        ((BinaryWriter)sw).Write(BeatmapSetId);
        ((BinaryWriter)sw).Write(FavouriteCount);
        ((BinaryWriter)sw).Write((byte)StandardRanking);
        ((BinaryWriter)sw).Write((byte)CatchRanking);
        ((BinaryWriter)sw).Write((byte)TaikoRanking);
        ((BinaryWriter)sw).Write((byte)ManiaRanking);
        ((BinaryWriter)sw).Write((short)ServerPlayCount);
        ((BinaryWriter)sw).Write(SkinVolume);
        ((BinaryWriter)sw).Write((byte)Mode);
        ((BinaryWriter)sw).Write(Source);
        ((BinaryWriter)sw).Write(Tags);
        ((BinaryWriter)sw).Write((short)ServerSetId);
        ((BinaryWriter)sw).Write(ServerNotes);
        ((BinaryWriter)sw).Write(IsTemporary);
        sw.Write(ImportedTime);
        ((BinaryWriter)sw).Write(IsPackaged);
        ((BinaryWriter)sw).Write(Folder);
        ((BinaryWriter)sw).Write(FileSize);
        ((BinaryWriter)sw).Write(IsHitSoundingEnabled);
        ((BinaryWriter)sw).Write(ShowBreakStoryboard);
        ((BinaryWriter)sw).Write(IsLegacy);
        ((BinaryWriter)sw).Write((short)NoteSpeed);
    }

    public int CompareTo(BeatmapEntry other)
    {
        // Orders entries by FileName with string.CompareTo, which is culture-sensitive; a null
        // other throws.
        return FileName.CompareTo(other.FileName);
    }

    internal void RefreshScores(ChecksumHandler callback)
    {
        // Nothing happens, and the callback never runs, when the set id is unknown.
        if (BeatmapSetId > 0)
        {
            BeatmapTools.RequestMetadata(BeatmapSetId, delegate(byte[] bodyHash, byte[] metaHash)
            {
                // A missing hash marks the map invalid on the server and reports nulls to the
                // callback.
                if (bodyHash == null || metaHash == null)
                {
                    ServerValid = false;
                    callback(null, null);
                    return;
                }

                ServerValid = true;

                // For unpackaged maps the callback is not invoked once the server hashes arrive.
                if (!IsPackaged)
                    return;

                // A failed lock only shows an error; the comparison still runs, and Unlock is
                // called only when the lock was actually taken.
                bool locked = MapPackage.AcquireLock(100, false);
                if (!locked)
                {
                    NotificationManager.ShowErrorNotification("Beatmap static vars update lock failure!");
                }

                try
                {
                    // An update is needed when either the body or the metadata hash differs from
                    // the package's.
                    NeedsUpdate = !MonoTorrent.Common.Toolbox.ByteMatch(MapPackage.hash_body, bodyHash) || !MonoTorrent.Common.Toolbox.ByteMatch(MapPackage.hash_meta, metaHash);
                }
                finally
                {
                    if (locked)
                        MapPackage.Unlock();
                }

                callback(bodyHash, metaHash);
            });
        }
    }

    internal void RequestRemoteStatus(bool fromSongSelect, bool force)
    {
        // Unless forced, a request that is already pending wins and this call does nothing.
        if (statusRequest != null && !force)
            return;

        remoteScores.Clear();
        pendingStatusEntry = this;

        // The handler is detached before the abort so that the old request cannot reach
        // OnStatusResponse.
        if (statusRequest != null)
        {
            statusRequest.onFinish -= OnStatusResponse;
            statusRequest.Abort();
        }

        string packageHash = string.Empty;
        if (MapPackage != null)
            packageHash = (BitConverter.ToString(MapPackage.hash_body) + BitConverter.ToString(MapPackage.hash_meta)).Replace("-", "");

        string url = AppConstants.RootDirectory + "web/osu-osz2-getscores.php?s=" + (fromSongSelect ? "1" : "0")
            + "&c=" + Hash
            + "&f=" + GeneralHelper.UrlEncodeParam(Path.GetFileName(FileName))
            + "&u=" + GameHost.LocalUser.UserId.ToString()
            + "&m=" + ((int)(Mode != PlayModes.Osu ? Mode : GameplayComponent.PlayMode2)).ToString()
            + "&i=" + BeatmapSetId.ToString()
            + "&h=" + packageHash;

        statusRequest = new StringNetRequest(url);
        statusRequest.onFinish += OnStatusResponse;

        // The request is deferred (with no delay when forced) and sent only if no other entry has
        // asked since; otherwise this entry's pending request is dropped.
        GameHost.Scheduler.Add(new VoidDelegate(delegate
        {
            if (pendingStatusEntry != this)
            {
                statusRequest = null;
                return;
            }

            NetManager.AddRequest(statusRequest);
        }), force ? 0 : 400);
    }

    /// <summary>
    /// Raised at the end of OnStatusResponse, including after a parse error, but not when the
    /// request failed with an error.
    /// </summary>
    internal event NotifyHandler StatusChanged;

    private void OnStatusResponse(string response, Exception error)
    {
        // Cleared first, so IsLocked turns false even when the reply is an error or fails to
        // parse.
        statusRequest = null;

        if (error != null)
            return;

        IsSubmitPending = false;

        try
        {
            string[] lines = response.Split(new char[] { '\n' });
            remoteScores.Clear();

            if (lines.Length != 0)
            {
                NeedsUpdate = false;

                string[] status = lines[0].Split(new char[] { '|' });
                bool.TryParse(status[1], out ServerValid);

                switch (status[0])
                {
                    case "-1":
                        SubmissionStatus = SubmissionStatus.NotSubmitted;
                        IsSubmitPending = true;
                        break;
                    case "0":
                        SubmissionStatus = SubmissionStatus.Pending;
                        break;
                    case "1":
                        // Status "1" sets the status to Unknown and also flags the map as needing
                        // an update.
                        SubmissionStatus = SubmissionStatus.Unknown;
                        NeedsUpdate = true;
                        break;
                    case "3":
                        SubmissionStatus = SubmissionStatus.Approved;
                        break;
                    default:
                        SubmissionStatus = SubmissionStatus.Ranked;
                        break;
                }

                if (status.Length > 2)
                {
                    int.TryParse(status[2], out beatmapId);
                    int.TryParse(status[3], out BeatmapSetId);
                }
            }

            if (lines.Length > 1 && lines[1].Length > 0)
            {
                int serverValue = int.Parse(lines[1]);
                if (serverValue != ServerSetId && ServerPlayCount != 0)
                {
                    NotificationManager.ShowMessage("Local value " + ServerPlayCount.ToString() + " was reset, the server now reports " + serverValue.ToString() + ".", 2000);
                    ServerPlayCount = 0;
                }

                ServerSetId = serverValue;
                ServerNotes = lines[2].Replace('|', '\n');
                ServerRating = float.Parse(lines[3], GameHost.Culture);
            }

            if (lines.Length > 4)
            {
                if (lines[4].Length > 0)
                {
                    remoteRecord = ScoreFactory.CreateFromSource(Mode != PlayModes.Osu ? Mode : GameplayComponent.PlayMode2, lines[4], this);
                    if (ImportedTime == DateTime.MinValue)
                        ImportedTime = remoteRecord.Date;
                }
                else
                {
                    remoteRecord = null;
                }

                for (int i = 5; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (line.Length == 0)
                        break;

                    Score score = ScoreFactory.CreateFromSource(Mode != PlayModes.Osu ? Mode : GameplayComponent.PlayMode2, lines[i], this);
                    remoteScores.Add(score);
                }
            }
        }
        catch
        {
            NotificationManager.ShowErrorNotification("Error while retrieving online beatmap data.");
        }

        if (StatusChanged != null)
            StatusChanged(this);
    }

    internal void ClearChangedHandlers()
    {
        // Drops every subscriber at once.
        StatusChanged = null;
    }

    internal void UpdateDisplayNames()
    {
        // Example with Artist "A", Title "T", Version "Hard", Source "S", Creator "C":
        // DisplayTitle "A - T", LongTitle "A - T [Hard]", SearchName "S (A) - T [Hard]", ShortName
        // "T [Hard]" and FullTitle "A - TC", since the creator is added with no separator.
        string artist = Artist;

        if (Artist.Length > 0)
            DisplayTitle = artist + " - " + Title;
        else if (Title.Length > 0)
            DisplayTitle = Title;
        else
            DisplayTitle = Path.GetFileName(FileName);

        string version = Version.Length > 0 ? " [" + Version + "]" : "";

        if (Artist.Length > 0)
        {
            LongTitle = artist + " - " + Title + version;
            artist = Source.Length > 0 ? Source + " (" + Artist + ")" : Artist;
            SearchName = artist + " - " + Title + version;
        }
        else if (Title.Length > 0)
        {
            LongTitle = Title + version;
            SearchName = LongTitle;
        }
        else
        {
            LongTitle = Path.GetFileName(FileName);
            SearchName = LongTitle;
        }

        if (Title.Length > 0)
            ShortName = Title + version;
        else
            ShortName = Path.GetFileName(FileName);

        if (Creator.Length > 0)
        {
            FullTitle = DisplayTitle + Creator;
            return;
        }

        FullTitle = DisplayTitle;
    }

    internal void ShowBeatmapIdMessage()
    {
        // Opens the EndpointUrls.FriendsUrl format filled with BeatmapId.
        GameHost.OpenUrl(string.Format(EndpointUrls.FriendsUrl, BeatmapId));
    }

    internal void ShowFavouriteMessage()
    {
        // Opens the EndpointUrls.ReplaysUrl format filled with FavouriteCount.
        GameHost.OpenUrl(string.Format(EndpointUrls.ReplaysUrl, FavouriteCount));
    }

    internal void ShowRankingMessage()
    {
        // Opens the EndpointUrls.UsersUrl format, also filled with FavouriteCount.
        GameHost.OpenUrl(string.Format(EndpointUrls.UsersUrl, FavouriteCount));
    }

    internal void ReplaceWithBackup()
    {
        try
        {
            // The map file is deleted before the ".bak" copy is moved over it; if the move throws,
            // the exception is swallowed after the delete has already happened.
            string path = Folder + Path.DirectorySeparatorChar + FileName;
            File.Delete(path);
            File.Move(path + ".bak", path);

            // The old hash is kept so that, once Reload may have changed Hash, the library's
            // queued and scanned sets can swap the old value for the new one.
            string oldHash = Hash;
            bool queued = BeatmapLibrary.QueuedFolders.Contains(Hash);
            bool scanned = BeatmapLibrary.ScannedFolders.Contains(Hash);

            // The library's selected entry is reloaded, not necessarily this one.
            BeatmapLibrary.SelectedBeatmapEntry.Reload();

            if (queued)
            {
                BeatmapLibrary.QueuedFolders.Remove(oldHash);
                BeatmapLibrary.QueuedFolders.Add(Hash);
            }

            if (scanned)
            {
                BeatmapLibrary.ScannedFolders.Remove(oldHash);
                BeatmapLibrary.ScannedFolders.Add(Hash);
            }
        }
        catch
        {
        }
    }

    public override string ToString()
    {
        // Null until UpdateDisplayNames has run.
        return LongTitle;
    }

    internal void ResetRankings()
    {
        CatchRanking = Rankings.N;
        TaikoRanking = Rankings.N;
        StandardRanking = Rankings.N;
        ManiaRanking = Rankings.N;
    }

    internal bool HasLocalFile(string fileName)
    {
        // Only an extracted copy that exists while editing counts as a local file.
        return IsEditing && ResourceFolder != null && File.Exists(Path.Combine(ResourceFolder, fileName));
    }

    internal Stream OpenFileStream()
    {
        if (!IsAvailable)
            return null;

        // The audio comes from disk when there is no package or an extracted copy exists while
        // editing; otherwise from the package, and a missing entry there marks the map
        // unavailable. The caller owns the returned stream.
        if (MapPackage == null || HasLocalFile(AudioFilename))
            return OpenFile(AudioFilename);

        Stream stream = MapPackage.GetFile(AudioFilename);

        if (stream == null)
        {
            IsAvailable = false;
            return null;
        }

        return stream;
    }

    internal byte[] ReadFileBytes()
    {
        if (!IsAvailable)
            return null;

        // Same source choice as OpenFileStream, but the whole file is returned as a byte array.
        if (MapPackage == null || HasLocalFile(AudioFilename))
            return ReadFileBytesLocked(AudioFilename);

        using (Stream stream = MapPackage.GetFile(AudioFilename))
        {
            if (stream == null)
            {
                IsAvailable = false;
                return null;
            }

            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Close();

            return bytes;
        }
    }

    internal Stream OpenOsuFile()
    {
        return OpenFile(FileName);
    }

    /// <summary>
    /// Open a file stream for the specified map file.
    /// </summary>
    /// <param name="fileName">The filename to open, relative to the beatmap folder root.</param>
    /// <returns>The file stream.</returns>
    internal Stream OpenFile(string fileName)
    {
        if (MapPackage == null)
        {
            // With no package, the name is joined to Folder, and null comes back when the file is
            // missing.
            fileName = Folder + Path.DirectorySeparatorChar + fileName;
            if (!File.Exists(fileName))
                return null;
            return File.OpenRead(fileName);
        }

        // While editing, an extracted copy is preferred over the package entry.
        if (HasLocalFile(fileName))
            return File.OpenRead(Path.Combine(ResourceFolder, fileName));

        return MapPackage.GetFile(fileName);
    }

    /// <summary>
    /// Reads specified map file name as bytes.
    /// </summary>
    /// <param name="fileName">The filename to read, relative to the beatmap folder root.</param>
    /// <returns>Entire content of the file as bytes.</returns>
    internal byte[] ReadFileBytesLocked(string fileName)
    {
        byte[] bytes = null;

        // Only packages are locked; a failed lock returns null, the same as a missing file, and
        // Unlock runs in finally whenever a package is present.
        if (MapPackage != null && !MapPackage.AcquireLock(1, false))
            return null;

        try
        {
            using (Stream stream = OpenFile(fileName))
            {
                if (stream != null)
                {
                    bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    stream.Close();
                }
            }
        }
        finally
        {
            if (MapPackage != null)
                MapPackage.Unlock();
        }

        return bytes;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void CloseMapPackageFile()
    {
        // Packs the folder into Data\r\package_<folder name>.osz2, removing the source folder,
        // then closes the new package. ExportMapPackage throws when the set id is unknown, and
        // that exception passes through here.
        osu_common.Libraries.Osz2.MapPackage package = ExportMapPackage(@"Data\r\package_" + Path.GetFileName(Folder) + ".osz2", true);
        if (package != null)
            osu_common.Libraries.Osz2.Osz2Factory.CloseMapPackage(package);
    }

    /// <summary>
    /// Writes the beatmap folder into a package at the specified location.
    /// </summary>
    internal osu_common.Libraries.Osz2.MapPackage ExportMapPackage(string fileName, bool removeSource)
    {
        osu_common.Libraries.Osz2.MapPackage package = null;

        // An unknown set id throws; an entry that is already packaged returns null.
        if (BeatmapSetId <= 0)
            throw new InvalidOperationException("BeatmapSetID not valid.");

        if (IsPackaged)
            return null;

        // Library notifications and the folder watcher stay off while files move, and the finally
        // block turns both back on, even on the early null returns.
        BeatmapLibrary.ShowNotifications = false;
        try
        {
            BeatmapLibrary.Watcher.EnableRaisingEvents = false;

            // An existing file at the target is deleted, so the package is built from scratch.
            if (File.Exists(fileName))
                File.Delete(fileName);

            package = osu_common.Libraries.Osz2.Osz2Factory.TryOpen(fileName, true, false);
            if (package == null)
                return null;

            if (!package.AcquireLock(50, false))
                return null;

            try
            {
                package.AddDirectory(Folder, true);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.BeatmapSetID, Convert.ToString(BeatmapSetId));
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.Artist, Artist);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.Creator, Creator);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.Source, Source);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.Title, Title);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.TitleUnicode, TitleUnicode);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.ArtistUnicode, ArtistUnicode);
                package.AddMetadata(osu_common.Libraries.Osz2.MapMetaType.Tags, Tags);
            }
            catch
            {
                package.Close();
                // When adding the folder or the metadata fails, the package is closed and null is
                // returned.
                return null;
            }

            // Keeps the source directory, since the loop below may point this entry's Folder at
            // the package.
            string oldFolder = Folder;

            // Every difficulty sharing this folder is handled together; with removeSource each is
            // pointed at the new package, and map ids are always written.
            List<BeatmapEntry> entries = BeatmapLibrary.Beatmaps.FindAll(delegate(BeatmapEntry entry) { return entry.Folder == Folder; });
            entries.ForEach(delegate(BeatmapEntry entry)
            {
                if (removeSource)
                {
                    entry.Folder = fileName;
                    entry.FileName = Path.GetFileName(entry.FileName);
                    entry.AudioFilename = Path.GetFileName(entry.AudioFilename);
                    entry.cachedPackage = package;
                    entry.IsPackaged = true;
                }
                package.SetMapID(entry.FileName, entry.BeatmapId);
            });

            package.Save(false);

            // The source directory is deleted only when removeSource is set and Folder does not
            // end in ".zip"; audio is unloaded first.
            if (!Folder.EndsWith(@".zip") & removeSource)
            {
                AudioEngine.Unload();
                Directory.Delete(oldFolder, true);
            }
        }
        finally
        {
            BeatmapLibrary.ShowNotifications = true;
            BeatmapLibrary.Watcher.EnableRaisingEvents = true;
        }

        return package;
    }

    internal void RemoveStoredFile(string fileName)
    {
        // Packaged maps drop the entry from the package and save; plain folders delete the file
        // from disk.
        if (IsPackaged)
        {
            MapPackage.RemoveFile(fileName);
            MapPackage.Save();
            return;
        }

        FileHelper.DeletePath(Folder + Path.DirectorySeparatorChar + fileName);
    }

    internal void UpdateHashFromFile()
    {
        // Leaves the entry untouched when the hash has not changed.
        string newHash = CryptoHelper.GetMd5String(ReadFileBytesLocked(FileName));
        if (newHash == Hash)
            return;

        // The entry is removed while it still has the old hash and reinserted afterwards, and only
        // an entry that was actually in the library is reinserted.
        bool removed = BeatmapLibrary.RemoveBeatmap(this);
        Hash = newHash;
        if (removed)
            BeatmapLibrary.InsertBeatmap(this);
    }

    internal void ResetStarCache()
    {
        // Clears only the star cache; the speed cache keeps its value.
        starDifficultyCache = 0;
    }

    /// <summary>
    /// Check if the given map file exists.
    /// </summary>
    /// <param name="fileName">The filename to check, relative to the beatmap folder root.</param>
    /// <returns>Exist status.</returns>
    internal bool FileExists(string fileName)
    {
        if (MapPackage == null)
            return File.Exists(Folder + Path.DirectorySeparatorChar + fileName);

        // For packaged maps a file counts when it is in the package or extracted while editing.
        return MapPackage.FileExists(fileName) || HasLocalFile(fileName);
    }

    internal void RequireMapPackage()
    {
        // Throws when no package can be opened; otherwise turns on the package updater.
        if (MapPackage == null)
            throw new Exception("Could not update current mods in this diff");

        MapDownloader.EnablePackageUpdater();
    }

    internal string EnsureResourceFolder()
    {
        // Returns null for maps that are not packaged.
        if (!IsPackaged)
            return null;

        string path = ResourceFolder;
        // Uses the same "<set id> <title>" name under Data\r as Reload, and creates the directory
        // so the ResourceFolder getter keeps it.
        if (path == null)
            path = Path.Combine(@"Data\r", BeatmapSetId.ToString() + @" " + Title);

        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        ResourceFolder = path;
        return ResourceFolder;
    }

    internal string ExtractFile(string fileName, bool overwrite)
    {
        // Reads from the library's selected entry and writes into that entry's resource folder,
        // while the folder is created for this entry.
        byte[] bytes = BeatmapLibrary.SelectedBeatmapEntry.ReadFileBytesLocked(fileName);
        if (bytes == null)
            return null;

        EnsureResourceFolder();
        string path = Path.Combine(BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder, fileName);

        // Refuses names that resolve outside the resource folder, such as "..\x.png".
        if (!IsInsideFolder(BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder, path))
            return null;

        // An existing file is kept unless overwrite is set, and its path is still returned.
        if (File.Exists(path) && !overwrite)
            return path;

        try
        {
            File.WriteAllBytes(path, bytes);
        }
        catch
        {
            // A failed write returns null.
            return null;
        }

        return path;
    }

    internal bool ExtractAll(ConflictPolicy policy = ConflictPolicy.OverwriteIfNewer, bool existingOnly = false)
    {
        bool success = true;

        EnsureResourceFolder();
        // The package lock is held for the whole loop and released in finally; failing to get it
        // returns false without extracting anything.
        if (!MapPackage.AcquireLock(100, false))
            return false;

        try
        {
            List<osu_common.Libraries.Osz2.FileInfo> files = MapPackage.GetFileInfo();

            foreach (osu_common.Libraries.Osz2.FileInfo file in files)
            {
                string name = file.Filename;

                // Video and music files are skipped unless the client is connected and the map's
                // creator is the local user.
                if ((osu_common.Libraries.Osz2.MapPackage.IsVideoFile(name) || osu_common.Libraries.Osz2.MapPackage.IsMusicFile(name)) &&
                    !(BanchoClient.IsConnected && Creator == GameHost.LocalUser.Username))
                    continue;

                string destination = Path.Combine(ResourceFolder, name);
                if (!IsInsideFolder(ResourceFolder, destination))
                    continue;

                string directory = Path.GetDirectoryName(destination);

                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                if (File.Exists(destination))
                {
                    DateTime lastWrite = File.GetLastWriteTimeUtc(destination);
                    System.IO.FileInfo localFile = new System.IO.FileInfo(destination);

                    // If either time cannot be converted, both stay 0, so the time test below
                    // passes and only the length decides.
                    long localTime = 0, packageTime = 0;

                    try
                    {
                        localTime = lastWrite.ToFileTime();
                        packageTime = file.ModifiedTime.ToFileTime();
                    }
                    catch
                    {
                    }

                    // same file
                    if (Math.Abs(packageTime - localTime) < 200000000 && localFile.Length == file.Length - 4)
                        continue;

                    switch (policy)
                    {
                        case ConflictPolicy.Ignore:
                            continue;
                        case ConflictPolicy.Ask:
                            using (OverwriteDialog dialog = new OverwriteDialog(destination, (int)localFile.Length, localFile.LastWriteTime, Folder + Path.DirectorySeparatorChar + name, file.Length, file.ModifiedTime.ToLocalTime()))
                            {
                                if (dialog.ShowDialog(GameHost.MainWindow) == System.Windows.Forms.DialogResult.Ignore)
                                    continue;

                                // No skips this file, NoToAll skips it and switches to Ignore for
                                // the rest, YesToAll switches to Overwrite for the rest, and any
                                // other reply overwrites this file.
                                switch (dialog.hvd)
                                {
                                    case OverwriteDialog.OverwriteReply.No:
                                        continue;
                                    case OverwriteDialog.OverwriteReply.NoToAll:
                                        policy = ConflictPolicy.Ignore;
                                        continue;
                                    case OverwriteDialog.OverwriteReply.YesToAll:
                                        policy = ConflictPolicy.Overwrite;
                                        break;
                                }
                            }
                            break;
                        case ConflictPolicy.OverwriteIfNewer:
                            // Kept when the package copy is older than the local file.
                            if (file.ModifiedTime < lastWrite)
                                continue;
                            break;
                    }
                }
                else if (existingOnly)
                {
                    continue;
                }

                // The whole file is copied in one buffer and written through to disk.
                using (Stream source = MapPackage.GetFile(name))
                using (FileStream target = File.Create(destination, (int)source.Length, FileOptions.WriteThrough))
                {
                    byte[] fileBytes = new byte[source.Length];
                    source.Read(fileBytes, 0, fileBytes.Length);
                    target.Write(fileBytes, 0, fileBytes.Length);
                    target.Flush();
                }

                try
                {
                    // The package timestamps are copied onto the file, so a later OverwriteIfNewer
                    // run compares equal times; failures here are ignored.
                    File.SetCreationTimeUtc(destination, file.CreationTime);
                    File.SetLastWriteTimeUtc(destination, file.ModifiedTime);
                }
                catch
                {
                }
            }
        }
        catch
        {
            // Any other exception stops the loop and reports failure; files written before it
            // stay.
            success = false;
        }
        finally
        {
            MapPackage.Unlock();
        }

        return success;
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // Adding a trailing separator keeps "Data\r\12 T2\x" from matching the root "Data\r\12 T";
        // the comparison ignores case.
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    internal void ReleaseMapPackage()
    {
        if (cachedPackage != null)
        {
            // Closes only the package this entry cached; later MapPackage reads open a new one.
            osu_common.Libraries.Osz2.Osz2Factory.CloseMapPackage(cachedPackage);
            cachedPackage = null;
        }
    }

    internal class HashComparer : IComparer<BeatmapEntry>
    {
        public int Compare(BeatmapEntry itemX, BeatmapEntry itemY)
        {
            // Entries without a hash sort after all others; two null hashes compare equal, and
            // non-null hashes use the culture-sensitive string.CompareTo.
            if (itemX.Hash == null)
            {
                if (itemY.Hash == null)
                    return 0;
                return 1;
            }

            if (itemY.Hash == null)
                return -1;

            return itemX.Hash.CompareTo(itemY.Hash);
        }
    }

    /// <summary>
    /// How ExtractAll treats a file that already exists locally; OverwriteIfNewer is its default.
    /// </summary>
    public enum ConflictPolicy
    {
        Ask,
        Overwrite,
        OverwriteIfNewer,
        Ignore
    }
}
