using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu_common.Helpers;
using Un4seen.Bass;
using Un4seen.BassFx;

/// <summary>
/// The game's sound over BASS: the music track of a beatmap (a tempo stream, so the playback rate
/// changes the tempo), the samples of the skin and the beatmap folder, the volumes, and the timing
/// of the playing beatmap: its timing points, the point active at the current time and the beat.
/// The current time is the track's position in milliseconds, read once a frame by Update, plus
/// the audio offset.
/// </summary>
internal static class AudioEngine
{
    private const int SampleChannels = 8;

    private static readonly string[] SampleExtensions = { ".wav", ".ogg", ".mp3" };

    /// <summary>
    /// The music stream: a tempo stream over the decoding stream of the audio file; 0 while none
    /// is loaded.
    /// </summary>
    private static int stream;

    private static string streamPath;

    private static GCHandle trackPin;

    /// <summary>
    /// The track's position in milliseconds as RefreshPosition last read it: once a frame, and
    /// after every seek, pause or stop, so that the time stays the same within a frame.
    /// </summary>
    private static double position;

    /// <summary>
    /// Set by Pause, Stop and TogglePause, cleared by Play: KeepPlaying leaves such a track alone.
    /// </summary>
    private static bool heldByUser;

    private static bool wasPlaying;

    /// <summary>
    /// The game time at which the track ended in play, -1 otherwise: from then on the song's time
    /// goes on past the track's length by the game's clock.
    /// </summary>
    private static int endedAt = -1;

    /// <summary>
    /// In play, how long before the track starts the song's time still is (a chart's lead-in), in
    /// milliseconds; it counts down by the game's clock from leadInTick, -1 while it waits.
    /// </summary>
    private static double leadIn;
    private static int leadInTick = -1;
    private static int lastTime;
    private static int lastBeatIndex;
    private static int musicFade = 100;

    private static double beatLength = 1000;
    private static double beatOffset;
    private static TimeSignature timeSignature = TimeSignature.SimpleQuadruple;
    private static TimingPoint activePoint;
    private static List<TimingPoint> timingPoints = new List<TimingPoint>();
    private static readonly List<TimingPoint> beatTimingPoints = new List<TimingPoint>();

    private static readonly Dictionary<string, int> skinSamples = new Dictionary<string, int>();
    private static readonly Dictionary<string, int> beatmapSamples = new Dictionary<string, int>();
    private static readonly Dictionary<string, int> loopChannels = new Dictionary<string, int>();
    private static readonly List<int> loopedChannels = new List<int>();
    private static readonly Dictionary<int, GCHandle> memoryStreams = new Dictionary<int, GCHandle>();
    private static List<int> samples;

    static AudioEngine()
    {
        Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
        Bass.BASS_SetVolume(MasterVolume / 100f);
    }

    internal static event VoidDelegate PlaybackStarted;

    /// <summary>
    /// Raised with the new active timing point when it changes, and on a forced update.
    /// </summary>
    internal static event RequestHandler TimingPointChanged;

    #region Flags the screens set

    internal static bool KeepMusicPlaying;
    internal static bool FromOptions;

    /// <summary>
    /// Makes KeepPlaying resume the track even after the user paused or stopped it; used once.
    /// </summary>
    internal static bool ResumeMusic;

    /// <summary>
    /// Keeps the next LoadAudio from jumping to the preview point when the track is already the
    /// loaded one; used once.
    /// </summary>
    internal static bool SuppressPreview;

    /// <summary>
    /// Lets the next sample played take a channel of its own instead of one that has stopped;
    /// used once.
    /// </summary>
    internal static bool AllowSampleOverlap;

    /// <summary>
    /// As AllowSampleOverlap, for the sample of a click that also changes the screen.
    /// </summary>
    internal static bool SampleOverride;

    /// <summary>
    /// While cleared, KeepPlaying does not start the track (a download preview is playing).
    /// </summary>
    internal static bool IsReady = true;

    /// <summary>
    /// Hit sounds played from gameplay are heard only while this is set.
    /// </summary>
    internal static bool HitSoundsEnabled = true;

    /// <summary>
    /// Keeps the playback rate as it is when a play ends.
    /// </summary>
    internal static bool IsRateLocked;

    /// <summary>
    /// Nightcore: the playback rate changes the frequency (and so the pitch) instead of the tempo.
    /// </summary>
    internal static bool hfk;

    /// <summary>
    /// The beatmap's default sample set, for hit sounds whose sample set is None.
    /// </summary>
    internal static SampleSet hep = SampleSet.Normal;

    /// <summary>
    /// The beatmap's custom sample setting, given to timing points that the editor adds.
    /// </summary>
    internal static SkinChoice CurrentCustomSamples;

    /// <summary>
    /// The beatmap's local offset in milliseconds, added to the configured one.
    /// </summary>
    internal static int Offset;

    #endregion

    #region The track

    /// <summary>
    /// The entry whose audio is loaded.
    /// </summary>
    internal static BeatmapEntry CurrentTrack;

    /// <summary>
    /// What CurrentTrack holds while no beatmap's audio is loaded.
    /// </summary>
    internal static readonly BeatmapEntry DefaultTrack = null;

    internal static int AudioStream
    {
        get { return stream; }
    }

    internal static bool IsTrackLoaded
    {
        get { return stream != 0; }
    }

    /// <summary>
    /// The track's length in milliseconds.
    /// </summary>
    internal static int AudioLength { get; private set; }

    /// <summary>
    /// How far the track can be played without waiting: the whole of a file stream.
    /// </summary>
    internal static int BufferedTime
    {
        get { return stream == 0 ? 0 : AudioLength; }
    }

    internal static float DefaultFrequency { get; private set; } = 44100;

    internal static string TagTitle { get; private set; } = string.Empty;

    internal static string TagArtist { get; private set; } = string.Empty;

    /// <summary>
    /// Set when the track has started over from its end; ClearLooped clears it.
    /// </summary>
    internal static bool Looped { get; private set; }

    internal static void ClearLooped()
    {
        Looped = false;
    }

    /// <summary>
    /// The configured offset plus the beatmap's local one, in milliseconds.
    /// </summary>
    internal static double AudioOffset
    {
        get { return ConfigManager.Offset + Offset; }
    }

    /// <summary>
    /// The track's position in milliseconds, without the offset.
    /// </summary>
    internal static Clock<int> RawTime
    {
        get { return (int)Math.Round(position); }
    }

    /// <summary>
    /// The track's position in milliseconds with the audio offset applied; 0 without a track.
    /// </summary>
    internal static Clock<int> CurrentTime
    {
        get { return stream == 0 ? 0 : (int)Math.Round(position + AudioOffset); }
    }

    /// <summary>
    /// The current time at the previous Update.
    /// </summary>
    internal static Clock<int> ClickWindowStart
    {
        get { return lastTime; }
    }

    /// <summary>
    /// Until the next Update reads the track again, the current time is the given one (earlier
    /// than the track's).
    /// </summary>
    internal static void HoldTime(int time)
    {
        if (stream != 0)
            position = Math.Min(position, time - AudioOffset);
    }

    private static void RefreshPosition()
    {
        if (stream == 0)
        {
            position = 0;
            return;
        }
        long bytes = Bass.BASS_ChannelGetPosition(stream);
        position = bytes < 0 ? 0 : Bass.BASS_ChannelBytes2Seconds(stream, bytes) * 1000;
        if (GameHost.CurrentMode != GameMode.Play)
            ClearSongTime();
        else if (endedAt >= 0)
            position += (GameHost.Time - endedAt) * PlaybackRate / 100d;
        if (leadIn > 0)
            position = -leadIn;
    }

    internal static TransportState PlaybackStatus
    {
        get { return IsPlaying(stream) || leadInTick >= 0 ? TransportState.Playing : TransportState.Stopped; }
    }

    /// <summary>
    /// True while the track does not play: paused, stopped, ended or not loaded.
    /// </summary>
    internal static bool IsPaused
    {
        get { return PlaybackStatus != TransportState.Playing; }
    }

    /// <summary>
    /// Effects that follow the music are left out while it does not play.
    /// </summary>
    internal static bool SkipEffects
    {
        get { return IsPaused; }
    }

    /// <summary>
    /// The streams playing: the track and any previews.
    /// </summary>
    internal static int ActiveStreams
    {
        get
        {
            int count = IsPlaying(stream) ? 1 : 0;
            foreach (int preview in memoryStreams.Keys)
            {
                if (IsPlaying(preview))
                    count++;
            }
            return count;
        }
    }

    internal static bool IsPlaying(int channel)
    {
        return channel != 0 && Bass.BASS_ChannelIsActive(channel) == BASSActive.BASS_ACTIVE_PLAYING;
    }

    /// <summary>
    /// Loads the audio file of the entry as the track, stopped, unless it is the track already
    /// loaded, and takes the entry's timing points. With preview it is put at the entry's preview
    /// point (unless SuppressPreview is set and the track was already loaded); otherwise at the
    /// start, or where it was when restart is not set and the track was already loaded.
    /// </summary>
    internal static void LoadAudio(BeatmapEntry entry, bool preview, bool restart)
    {
        if (entry == null)
            return;
        bool sameFolder = CurrentTrack != null && CurrentTrack.Folder == entry.Folder;
        string path = entry.AudioFilename == null ? null : LocalPath(Path.Combine(entry.Folder, entry.AudioFilename));
        bool sameTrack = stream != 0 && path == streamPath;
        if (!sameFolder)
            hgp();
        CurrentTrack = entry;
        timingPoints = entry.timingPoints == null ? new List<TimingPoint>() : new List<TimingPoint>(entry.timingPoints);
        UpdateTimingPoints(false);
        if (sameTrack)
        {
            if (preview && !SuppressPreview && entry.PreviewTime > 0)
                SeekTo(entry.PreviewTime);
            else if (restart)
                SeekTo(0);
            SuppressPreview = false;
            return;
        }
        SuppressPreview = false;
        FreeStream();
        int decoder;
        if (entry.IsPackaged && path != null && entry.FileExists(entry.AudioFilename))
        {
            // A package's track is read into memory, which stays pinned while its stream lives.
            byte[] data;
            using (Stream source = entry.OpenFile(entry.AudioFilename))
            using (MemoryStream copy = new MemoryStream())
            {
                source.CopyTo(copy);
                data = copy.ToArray();
            }
            trackPin = GCHandle.Alloc(data, GCHandleType.Pinned);
            decoder = Bass.BASS_StreamCreateFile(trackPin.AddrOfPinnedObject(), 0, data.Length, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
        }
        else if (path == null || !File.Exists(path))
            return;
        else
            decoder = Bass.BASS_StreamCreateFile(path, 0, 0, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
        if (decoder == 0)
            return;
        stream = BassFx.BASS_FX_TempoCreate(decoder, BASSFlag.BASS_FX_FREESOURCE);
        if (stream == 0)
        {
            Bass.BASS_StreamFree(decoder);
            return;
        }
        streamPath = path;
        float frequency = 44100;
        Bass.BASS_ChannelGetAttribute(stream, BASSAttribute.BASS_ATTRIB_FREQ, ref frequency);
        DefaultFrequency = frequency;
        AudioLength = (int)(Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream)) * 1000);
        ReadTags(path);
        ApplyRate(hfk);
        ApplyMusicVolume();
        heldByUser = false;
        wasPlaying = false;
        RefreshPosition();
        if (preview && entry.PreviewTime > 0)
            SeekTo(entry.PreviewTime);
        lastTime = CurrentTime;
    }

    /// <summary>
    /// Frees the track (before its folder is changed or deleted).
    /// </summary>
    internal static void Unload()
    {
        FreeStream();
        hgp();
        CurrentTrack = DefaultTrack;
    }

    private static void FreeStream()
    {
        if (stream != 0)
            Bass.BASS_StreamFree(stream);
        if (trackPin.IsAllocated)
            trackPin.Free();
        stream = 0;
        streamPath = null;
        position = 0;
        AudioLength = 0;
        TagTitle = string.Empty;
        TagArtist = string.Empty;
        wasPlaying = false;
        ClearSongTime();
        lastTime = 0;
    }

    internal static void Play()
    {
        heldByUser = false;
        if (stream == 0 || IsPlaying(stream) || leadInTick >= 0)
            return;
        if (leadIn > 0)
            leadInTick = GameHost.Time;
        else
            Bass.BASS_ChannelPlay(stream, false);
        PlaybackStarted?.Invoke();
    }

    internal static void Pause()
    {
        Pause(stream);
    }

    internal static void Pause(int channel)
    {
        if (channel == stream)
        {
            heldByUser = true;
            leadInTick = -1;
        }
        if (IsPlaying(channel))
            Bass.BASS_ChannelPause(channel);
        RefreshPosition();
    }

    /// <summary>
    /// Pauses a playing track, plays one that does not play. Returns whether it is now paused.
    /// </summary>
    internal static bool TogglePause()
    {
        if (!IsPaused)
        {
            Pause();
            return true;
        }
        Play();
        return stream == 0;
    }

    /// <summary>
    /// Stops the track and puts it back to its start.
    /// </summary>
    internal static void Stop()
    {
        heldByUser = true;
        if (stream == 0)
            return;
        Bass.BASS_ChannelStop(stream);
        Bass.BASS_ChannelSetPosition(stream, 0);
        ClearSongTime();
        RefreshPosition();
        GameEvents.OnPlaybackStopped();
    }

    /// <summary>
    /// Pauses the track and every looping sound (the game is paused).
    /// </summary>
    internal static void PauseAll()
    {
        Pause();
        foreach (int channel in loopChannels.Values)
            Pause(channel);
        foreach (int channel in loopedChannels)
            Pause(channel);
    }

    /// <summary>
    /// Starts the track when it does not play, has not ended and nobody paused or stopped it (it
    /// was just loaded). Update decides what follows the end of a track.
    /// </summary>
    internal static void KeepPlaying()
    {
        if (ResumeMusic)
        {
            ResumeMusic = false;
            heldByUser = false;
        }
        if (stream != 0 && IsReady && !heldByUser && !IsPlaying(stream) && position < AudioLength - 1)
            Play();
    }

    /// <summary>
    /// Puts the track at its start; in play at the time a resumed play starts from, or at minus
    /// the chart's lead-in, from which the song's time runs up to 0 before the track plays.
    /// </summary>
    internal static void ResetPosition()
    {
        bool play = GameHost.CurrentMode == GameMode.Play;
        SeekTo(play && GameHost.IsResuming ? GameHost.ResumeTime : 0);
        if (!play || GameHost.IsResuming || CurrentTrack == null || CurrentTrack.AudioLeadIn <= 0)
            return;
        if (IsPlaying(stream))
        {
            Bass.BASS_ChannelPause(stream);
            leadInTick = GameHost.Time;
        }
        leadIn = CurrentTrack.AudioLeadIn;
        RefreshPosition();
        ResetBeatState();
    }

    /// <summary>
    /// Back to the track's own time: no lead-in before it, no time past its end.
    /// </summary>
    private static void ClearSongTime()
    {
        endedAt = -1;
        leadIn = 0;
        leadInTick = -1;
    }

    /// <summary>
    /// Moves the track to the time (in milliseconds, with the audio offset applied).
    /// </summary>
    internal static void SeekTo(int time)
    {
        if (stream == 0)
            return;
        double seconds = Math.Max(0, Math.Min(AudioLength, time - AudioOffset)) / 1000;
        Bass.BASS_ChannelSetPosition(stream, Bass.BASS_ChannelSeconds2Bytes(stream, seconds));
        // A seek during a lead-in that counts (a skip) starts the track there.
        if (leadInTick >= 0)
            Bass.BASS_ChannelPlay(stream, false);
        ClearSongTime();
        RefreshPosition();
        ResetBeatState();
    }

    /// <summary>
    /// Forgets the beat and sample-event state, so that after a jump neither a beat nor a
    /// storyboard sample between the old and the new time counts as passed.
    /// </summary>
    internal static void ResetBeatState()
    {
        lastTime = CurrentTime;
        lastBeatIndex = CurrentBeatIndex();
    }

    #endregion

    #region Playback rate

    /// <summary>
    /// The playback rate in percent (100 is normal speed); hhr or SetPlaybackRate applies it.
    /// </summary>
    internal static int PlaybackRate = 100;

    internal static void SetPlaybackRate(int rate, bool changePitch = false)
    {
        PlaybackRate = rate;
        ApplyRate(changePitch || hfk);
    }

    /// <summary>
    /// Applies PlaybackRate and hfk to the track.
    /// </summary>
    internal static void hhr()
    {
        ApplyRate(hfk);
    }

    /// <summary>
    /// Back to normal speed, without nightcore.
    /// </summary>
    internal static void ResetPlayback()
    {
        PlaybackRate = 100;
        hfk = false;
        ApplyRate(false);
    }

    private static void ApplyRate(bool changePitch)
    {
        if (stream == 0)
            return;
        if (changePitch)
        {
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_FREQ, DefaultFrequency * PlaybackRate / 100f);
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_TEMPO, 0);
        }
        else
        {
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_FREQ, DefaultFrequency);
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_TEMPO, PlaybackRate - 100);
        }
    }

    #endregion

    #region Volume

    /// <summary>
    /// The volume of everything, 0 to 100 (the device volume).
    /// </summary>
    internal static int MasterVolume
    {
        get { return ConfigManager.VolumeMaster; }
    }

    internal static int MusicVolume
    {
        get { return ConfigManager.VolumeMusic; }
    }

    /// <summary>
    /// The volume of samples and hit sounds, 0 to 100.
    /// </summary>
    internal static int EffectVolume
    {
        get { return ConfigManager.VolumeEffect; }
    }

    /// <summary>
    /// The volume of hit sounds, in percent of the effect volume; the editor's volume control sets
    /// it and the spinner plays at it.
    /// </summary>
    internal static int Volume = 100;

    internal static void SetMasterVolume(int volume)
    {
        ConfigManager.VolumeMaster = Math.Max(0, Math.Min(100, volume));
        Bass.BASS_SetVolume(MasterVolume / 100f);
    }

    internal static void SetMusicVolume(int volume)
    {
        ConfigManager.VolumeMusic = Math.Max(0, Math.Min(100, volume));
        ApplyMusicVolume();
    }

    internal static void SetEffectVolume(int volume)
    {
        ConfigManager.VolumeEffect = Math.Max(0, Math.Min(100, volume));
    }

    /// <summary>
    /// Plays the track at the percentage of the music volume (a fade level).
    /// </summary>
    internal static void hht(int percent)
    {
        musicFade = Math.Max(0, Math.Min(100, percent));
        ApplyMusicVolume();
    }

    private static void ApplyMusicVolume()
    {
        if (stream != 0)
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, MusicVolume / 100f * musicFade / 100f);
    }

    #endregion

    #region Timing

    /// <summary>
    /// The timing points of the playing beatmap, in order of offset. After a change to the list,
    /// UpdateTimingPoints brings the rest up to date.
    /// </summary>
    internal static List<TimingPoint> TimingPoints
    {
        get { return timingPoints; }
        set
        {
            timingPoints = value ?? new List<TimingPoint>();
            RebuildBeatTimingPoints();
            UpdateActiveTimingPoint(false);
        }
    }

    /// <summary>
    /// The timing changes (uninherited points) of TimingPoints.
    /// </summary>
    internal static List<TimingPoint> BeatTimingPoints
    {
        get { return beatTimingPoints; }
    }

    /// <summary>
    /// The index in TimingPoints of the point active at the current time; -1 if none.
    /// </summary>
    internal static int ActiveTimingIndex = -1;

    /// <summary>
    /// The index in TimingPoints of the timing change active at the current time; -1 if none.
    /// </summary>
    internal static int BeatTimingIndex { get; private set; } = -1;

    internal static TimingPoint ActiveTimingPoint
    {
        get { return activePoint; }
    }

    internal static bool HasTiming
    {
        get { return BeatTimingIndex >= 0 && beatLength > 0; }
    }

    /// <summary>
    /// The beat length in milliseconds of the active timing change. Setting it changes that point
    /// (or, without one, the beat the editor taps out).
    /// </summary>
    internal static double BeatLength
    {
        get { return beatLength; }
        set
        {
            beatLength = value;
            if (BeatTimingIndex >= 0)
                timingPoints[BeatTimingIndex].BeatLength = value;
        }
    }

    /// <summary>
    /// The offset of the active timing change, where its beats start.
    /// </summary>
    internal static double BeatOffset
    {
        get { return beatOffset; }
        set
        {
            beatOffset = value;
            if (BeatTimingIndex >= 0)
                timingPoints[BeatTimingIndex].Offset = value;
        }
    }

    internal static TimeSignature CurrentTimeSignature
    {
        get { return timeSignature; }
        set
        {
            timeSignature = value;
            if (BeatTimingIndex >= 0)
                timingPoints[BeatTimingIndex].TimeSignature = value;
        }
    }

    /// <summary>
    /// The beat length as a float, the length of a beat pulse.
    /// </summary>
    internal static float PulseLength
    {
        get { return (float)beatLength; }
    }

    /// <summary>
    /// The beat length in whole milliseconds, the gap left before pasted objects.
    /// </summary>
    internal static int WholeBeatLength
    {
        get { return (int)beatLength; }
    }

    internal static bool KiaiActive
    {
        get { return activePoint != null && activePoint.KiaiMode; }
    }

    /// <summary>
    /// Beats since the active timing change's offset, counted at the last Update.
    /// </summary>
    internal static int BeatIndex { get; private set; }

    /// <summary>
    /// Set for the Update at which a new beat started while the track plays.
    /// </summary>
    internal static bool IsNewBeat { get; private set; }

    /// <summary>
    /// True while a track with timing plays, so that effects can follow its beat.
    /// </summary>
    internal static bool SyncedToBeat
    {
        get { return HasTiming && IsPlaying(stream); }
    }

    /// <summary>
    /// How far the current beat has gone, from 0 at the beat to 1 at the next.
    /// </summary>
    internal static double hev
    {
        get
        {
            if (!HasTiming)
                return 0;
            double phase = (CurrentTime - beatOffset) % beatLength / beatLength;
            return phase < 0 ? phase + 1 : phase;
        }
    }

    /// <summary>
    /// The strength of the beat pulse: 1 at the beat, falling to 0 at the next; 0 without a synced
    /// beat.
    /// </summary>
    internal static double BeatIntensity
    {
        get { return SyncedToBeat ? 1 - hev : 0; }
    }

    /// <summary>
    /// Sorts TimingPoints and rebuilds BeatTimingPoints and the active point, as after an edit.
    /// force raises TimingPointChanged even when the active point stays the same.
    /// </summary>
    internal static void UpdateTimingPoints(bool force)
    {
        SortStable(timingPoints);
        RebuildBeatTimingPoints();
        UpdateActiveTimingPoint(force);
    }

    /// <summary>
    /// Finds the points active at the current time and takes the beat from the timing change.
    /// </summary>
    internal static void UpdateActiveTimingPoint(bool force)
    {
        int time = CurrentTime;
        BeatTimingIndex = TimingPointIndexAt(time, true);
        ActiveTimingIndex = TimingPointIndexAt(time, false);
        if (BeatTimingIndex >= 0)
        {
            TimingPoint beat = timingPoints[BeatTimingIndex];
            beatLength = beat.BeatLength;
            beatOffset = beat.Offset;
            timeSignature = beat.TimeSignature;
        }
        TimingPoint active = ActiveTimingIndex >= 0 ? timingPoints[ActiveTimingIndex] : null;
        if (active != activePoint || force)
        {
            activePoint = active;
            TimingPointChanged?.Invoke(active);
        }
    }

    /// <summary>
    /// The index in TimingPoints of the point in effect at the time (only timing changes when
    /// uninherited is set): the last one at or before it, or the first one before them all; -1 if
    /// there is none.
    /// </summary>
    internal static int TimingPointIndexAt(int time, bool uninherited)
    {
        return IndexAt(time, uninherited);
    }

    /// <summary>
    /// The point in effect at the time, inherited or not; null without timing points.
    /// </summary>
    internal static TimingPoint TimingPointAt(double time)
    {
        int index = IndexAt(time, false);
        return index < 0 ? null : timingPoints[index];
    }

    /// <summary>
    /// The beat length at the time; with allowMultiplier an inherited point there divides it by
    /// its velocity multiplier. 0 without timing.
    /// </summary>
    internal static double BeatLengthAt(double time, bool allowMultiplier = true)
    {
        int index = IndexAt(time, true);
        if (index < 0)
            return 0;
        double length = timingPoints[index].BeatLength;
        if (allowMultiplier)
            length /= VelocityMultiplierAt(time);
        return length;
    }

    internal static double BeatOffsetAt(double time)
    {
        int index = IndexAt(time, true);
        return index < 0 ? 0 : timingPoints[index].Offset;
    }

    /// <summary>
    /// The slider velocity multiplier of the inherited point in effect at the time, kept within
    /// 0.1 to 10; 1 where a timing change is in effect.
    /// </summary>
    internal static double VelocityMultiplierAt(double time)
    {
        TimingPoint point = TimingPointAt(time);
        if (point == null || point.TimingChange || point.BeatLength >= 0)
            return 1;
        return Math.Max(0.1, Math.Min(10, -100 / point.BeatLength));
    }

    private static int IndexAt(double time, bool uninherited)
    {
        int found = -1;
        int first = -1;
        for (int i = 0; i < timingPoints.Count; i++)
        {
            TimingPoint point = timingPoints[i];
            if (uninherited && !point.TimingChange)
                continue;
            if (first < 0)
                first = i;
            if (point.Offset > time)
                break;
            found = i;
        }
        return found >= 0 ? found : first;
    }

    private static void RebuildBeatTimingPoints()
    {
        beatTimingPoints.Clear();
        foreach (TimingPoint point in timingPoints)
        {
            if (point.TimingChange)
                beatTimingPoints.Add(point);
        }
    }

    private static void SortStable(List<TimingPoint> points)
    {
        List<KeyValuePair<int, TimingPoint>> keyed = new List<KeyValuePair<int, TimingPoint>>(points.Count);
        for (int i = 0; i < points.Count; i++)
            keyed.Add(new KeyValuePair<int, TimingPoint>(i, points[i]));
        keyed.Sort((a, b) =>
        {
            int order = a.Value.CompareTo(b.Value);
            return order != 0 ? order : a.Key.CompareTo(b.Key);
        });
        for (int i = 0; i < keyed.Count; i++)
            points[i] = keyed[i].Value;
    }

    private static int CurrentBeatIndex()
    {
        if (!HasTiming)
            return 0;
        return (int)Math.Floor((CurrentTime - beatOffset) / beatLength);
    }

    #endregion

    /// <summary>
    /// Once a frame: the volume, the track's end, the active timing point, the beat and the
    /// storyboard samples that the time has passed.
    /// </summary>
    internal static void Update()
    {
        Bass.BASS_SetVolume(MasterVolume / 100f);
        if (leadInTick >= 0)
        {
            leadIn -= (GameHost.Time - leadInTick) * PlaybackRate / 100d;
            leadInTick = GameHost.Time;
            if (leadIn <= 0)
                SeekTo(0);
        }
        bool playing = IsPlaying(stream);
        RefreshPosition();
        if (wasPlaying && !playing && !heldByUser && stream != 0 && position >= AudioLength - 1)
            OnTrackEnded();
        playing = IsPlaying(stream);
        wasPlaying = playing;

        int previous = lastTime;
        int now = CurrentTime;
        UpdateActiveTimingPoint(false);

        int beat = CurrentBeatIndex();
        IsNewBeat = playing && HasTiming && beat != lastBeatIndex && now >= beatOffset;
        BeatIndex = beat;
        lastBeatIndex = beat;

        if (playing && now > previous)
        {
            foreach (SampleEffect effect in StoryboardSamples.ToArray())
            {
                if (effect.Time > previous && effect.Time <= now && (!effect.Storyboard || ConfigManager.ShowStoryboard))
                    PlaySample(effect.Sample, effect.Volume * EffectVolume / 100);
            }
        }
        lastTime = now;
    }

    /// <summary>
    /// In the menu the next track follows; in play the song's time goes on; elsewhere, out of the
    /// editor, the track starts over.
    /// </summary>
    private static void OnTrackEnded()
    {
        if (GameHost.CurrentMode == GameMode.Menu)
        {
            GameHost.PlayNextTrack();
            return;
        }
        if (GameHost.CurrentMode == GameMode.Play)
            endedAt = GameHost.Time;
        if (GameHost.CurrentMode == GameMode.Play || GameHost.CurrentMode == GameMode.Edit)
            return;
        Bass.BASS_ChannelPlay(stream, true);
        RefreshPosition();
        Looped = true;
        ResetBeatState();
    }

    #region Samples

    internal static int SampleMenuHit
    {
        get { return SkinSample("menuhit", false); }
    }

    internal static int SampleMenuBack
    {
        get { return SkinSample("menuback", false); }
    }

    internal static int SampleMenuHover
    {
        get { return SkinSample("click-short", false); }
    }

    internal static int SampleClick
    {
        get { return SkinSample("menuclick", false); }
    }

    internal static int FailSample
    {
        get { return SkinSample("failsound", false); }
    }

    internal static int ComboBreakSample
    {
        get { return SkinSample("combobreak", false); }
    }

    internal static int PauseLoopSample
    {
        get { return SkinSample("pause-loop", true); }
    }

    internal static int SampleResultsLoop
    {
        get { return SkinSample("applause", true); }
    }

    internal static int SpinnerBonusSample
    {
        get { return SkinSample("spinnerbonus", false); }
    }

    internal static int MetronomeAccentSample
    {
        get { return SkinSample("metronomehigh", false); }
    }

    internal static int MetronomeTickSample
    {
        get { return SkinSample("metronomelow", false); }
    }

    /// <summary>
    /// The centre drum of taiko.
    /// </summary>
    internal static int DrumCentreSample
    {
        get { return SkinSample("normal-hitnormal", false); }
    }

    /// <summary>
    /// The rim of taiko.
    /// </summary>
    internal static int DrumRimSample
    {
        get { return SkinSample("normal-hitclap", false); }
    }

    /// <summary>
    /// The combo burst samples, played in turn when the skin brings none: "comboburst", then
    /// "comboburst-1" and on while the skin has them. Never empty.
    /// </summary>
    internal static List<int> Samples
    {
        get
        {
            if (samples == null)
            {
                samples = new List<int> { SkinSample("comboburst", false) };
                for (int i = 1; FindFile(SkinFolder, "comboburst-" + i) != null; i++)
                    samples.Add(SkinSample("comboburst-" + i, false));
            }
            return samples;
        }
    }

    /// <summary>
    /// The looping slide of a slider (and of a held note).
    /// </summary>
    internal static int SlideChannel
    {
        get { return LoopChannel("normal-sliderslide"); }
    }

    internal static int WhistleSlideChannel
    {
        get { return LoopChannel("normal-sliderwhistle"); }
    }

    internal static int SpinnerChannel
    {
        get { return LoopChannel("spinnerspin"); }
    }

    /// <summary>
    /// Storyboard samples that play when the time passes theirs.
    /// </summary>
    internal static readonly List<SampleEffect> StoryboardSamples = new List<SampleEffect>();

    /// <summary>
    /// Plays the sample at the effect volume and returns its channel (0 if nothing plays).
    /// </summary>
    internal static int PlaySample(int sample)
    {
        return PlaySample(sample, EffectVolume);
    }

    /// <summary>
    /// As PlaySample(sample); with gameplay set only while HitSoundsEnabled.
    /// </summary>
    internal static int PlaySample(int sample, bool gameplay)
    {
        if (gameplay && !HitSoundsEnabled)
            return 0;
        return PlaySample(sample);
    }

    /// <summary>
    /// Plays the sample at the volume, in percent, and returns its channel.
    /// </summary>
    internal static int PlaySample(int sample, int volume)
    {
        return PlayChannel(sample, volume / 100f, 0);
    }

    /// <summary>
    /// Plays the sample as PlaySample does and keeps it for StopAllLoops.
    /// </summary>
    internal static int PlayLoopedSample(int sample, bool gameplay)
    {
        int channel = PlaySample(sample, gameplay);
        if (channel != 0 && !loopedChannels.Contains(channel))
            loopedChannels.Add(channel);
        return channel;
    }

    internal static void StopChannel(int channel)
    {
        if (channel == 0)
            return;
        Bass.BASS_ChannelStop(channel);
        loopedChannels.Remove(channel);
    }

    /// <summary>
    /// Stops the looped samples and the slide and spinner loops.
    /// </summary>
    internal static void StopAllLoops()
    {
        foreach (int channel in loopedChannels)
            Bass.BASS_ChannelStop(channel);
        loopedChannels.Clear();
        foreach (int channel in loopChannels.Values)
            Bass.BASS_ChannelStop(channel);
    }

    /// <summary>
    /// Plays the skin sample of that name at the effect volume.
    /// </summary>
    internal static void PlaySkinSample(string name)
    {
        PlaySkinSample(name, EffectVolume);
    }

    /// <summary>
    /// Plays the skin sample of that name at the volume, in percent.
    /// </summary>
    internal static void PlaySkinSample(string name, int volume)
    {
        PlaySample(SkinSample(name, false), volume);
    }

    /// <summary>
    /// Plays the hit sounds of the info: the normal sound in the normal sample set, the additions
    /// in the addition set, from the beatmap folder when the info asks for custom samples and the
    /// folder has them, else from the skin. With gameplay set only while HitSoundsEnabled.
    /// </summary>
    internal static void PlayHitSound(HitSoundInfo info, float pan, bool gameplay)
    {
        if (gameplay && !HitSoundsEnabled)
            return;
        // HitSoundInfo's Volume holds the custom sample choice and its SampleIndex the volume.
        SkinChoice custom = info.Volume;
        float volume = info.SampleIndex / 100f * Volume / 100f * EffectVolume / 100f;
        string normal = SampleSetName(info.NormalSampleSet);
        string addition = info.AdditionSampleSet == SampleSet.None ? normal : SampleSetName(info.AdditionSampleSet);
        if ((info.SoundType & HitObjectSoundType.Normal) > 0)
            PlayChannel(HitSample(normal + "-hitnormal", custom), volume, pan);
        if ((info.SoundType & HitObjectSoundType.Whistle) > 0)
            PlayChannel(HitSample(addition + "-hitwhistle", custom), volume, pan);
        if ((info.SoundType & HitObjectSoundType.Finish) > 0)
            PlayChannel(HitSample(addition + "-hitfinish", custom), volume, pan);
        if ((info.SoundType & HitObjectSoundType.Clap) > 0)
            PlayChannel(HitSample(addition + "-hitclap", custom), volume, pan);
    }

    /// <summary>
    /// Plays the slider tick of the info's normal sample set.
    /// </summary>
    internal static void PlayTickSound(HitSoundInfo info, float pan, bool gameplay)
    {
        if (gameplay && !HitSoundsEnabled)
            return;
        PlayChannel(HitSample(SampleSetName(info.NormalSampleSet) + "-slidertick", info.Volume), info.SampleIndex / 100f * Volume / 100f * EffectVolume / 100f, pan);
    }

    /// <summary>
    /// Frees every sample, so that they load again from the skin in use.
    /// </summary>
    internal static void ReloadSamples()
    {
        StopAllLoops();
        foreach (int sample in skinSamples.Values)
        {
            if (sample != 0)
                Bass.BASS_SampleFree(sample);
        }
        skinSamples.Clear();
        loopChannels.Clear();
        samples = null;
        hgp();
    }

    /// <summary>
    /// Frees the samples loaded from the beatmap's folder.
    /// </summary>
    internal static void hgp()
    {
        foreach (int sample in beatmapSamples.Values)
        {
            if (sample != 0)
                Bass.BASS_SampleFree(sample);
        }
        beatmapSamples.Clear();
    }

    /// <summary>
    /// Plays a sound file held in memory (a download's preview) at the volume, in percent, and
    /// returns its stream; StopStream stops it.
    /// </summary>
    internal static int PlayFromMemory(byte[] data, int volume)
    {
        if (data == null || data.Length == 0)
            return 0;
        GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
        int preview = Bass.BASS_StreamCreateFile(pin.AddrOfPinnedObject(), 0, data.Length, BASSFlag.BASS_DEFAULT);
        if (preview == 0)
        {
            pin.Free();
            return 0;
        }
        memoryStreams[preview] = pin;
        Bass.BASS_ChannelSetAttribute(preview, BASSAttribute.BASS_ATTRIB_VOL, Math.Max(0, Math.Min(100, volume)) / 100f);
        Bass.BASS_ChannelPlay(preview, true);
        return preview;
    }

    /// <summary>
    /// Stops a channel; with free, also frees the stream and the memory it played from.
    /// </summary>
    internal static void StopStream(int channel, bool free)
    {
        if (channel == 0)
            return;
        Bass.BASS_ChannelStop(channel);
        if (!free)
            return;
        Bass.BASS_StreamFree(channel);
        if (memoryStreams.TryGetValue(channel, out GCHandle pin))
        {
            pin.Free();
            memoryStreams.Remove(channel);
        }
    }

    private static int PlayChannel(int sample, float volume, float pan)
    {
        if (sample == 0)
            return 0;
        bool ownChannel = AllowSampleOverlap || SampleOverride;
        AllowSampleOverlap = false;
        SampleOverride = false;
        int channel = Bass.BASS_SampleGetChannel(sample, ownChannel);
        if (channel == 0)
            return 0;
        Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_VOL, Math.Max(0, Math.Min(1, volume)));
        Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_PAN, Math.Max(-1, Math.Min(1, pan)));
        Bass.BASS_ChannelPlay(channel, true);
        return channel;
    }

    /// <summary>
    /// The channel that plays the looping skin sample; the same channel every time.
    /// </summary>
    private static int LoopChannel(string name)
    {
        if (loopChannels.TryGetValue(name, out int channel))
            return channel;
        int sample = SkinSample(name, true);
        channel = sample == 0 ? 0 : Bass.BASS_SampleGetChannel(sample, true);
        loopChannels[name] = channel;
        return channel;
    }

    /// <summary>
    /// The sample of the skin in use with that name, loaded once; 0 if the skin has none.
    /// </summary>
    /// <summary>
    /// The skin's sample of that name (0 when the skin has none).
    /// </summary>
    internal static int GetSample(string name)
    {
        return SkinSample(name, false);
    }

    private static int SkinSample(string name, bool loop)
    {
        string key = loop ? name + "|loop" : name;
        if (skinSamples.TryGetValue(key, out int sample))
            return sample;
        sample = LoadSample(FindFile(SkinFolder, name), loop);
        skinSamples[key] = sample;
        return sample;
    }

    /// <summary>
    /// A hit sound sample: with Custom1 or Custom2 the file of the beatmap's folder ("soft-hitclap"
    /// or "soft-hitclap2") when it is there, else the skin's.
    /// </summary>
    private static int HitSample(string name, SkinChoice custom)
    {
        if (custom != SkinChoice.Default && CurrentTrack != null)
        {
            string fileName = custom == SkinChoice.Custom2 ? name + "2" : name;
            if (!beatmapSamples.TryGetValue(fileName, out int sample))
            {
                sample = LoadSample(FindFile(LocalPath(CurrentTrack.Folder), fileName), false);
                beatmapSamples[fileName] = sample;
            }
            if (sample != 0)
                return sample;
        }
        return SkinSample(name, false);
    }

    /// <summary>
    /// A storyboard's sample: the file of the selected beatmap's folder (0 when it is not there).
    /// </summary>
    internal static int GetStoryboardSample(string file)
    {
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        string path = entry == null ? null : Path.Combine(LocalPath(entry.Folder), file);
        return path != null && File.Exists(path) ? LoadSample(path, false) : 0;
    }

    private static int LoadSample(string path, bool loop)
    {
        if (path == null)
            return 0;
        BASSFlag flags = BASSFlag.BASS_SAMPLE_OVER_POS;
        if (loop)
            flags |= BASSFlag.BASS_SAMPLE_LOOP;
        return Bass.BASS_SampleLoad(path, 0, 0, SampleChannels, flags);
    }

    private static string SkinFolder
    {
        get { return Path.Combine("Skins", string.IsNullOrEmpty(ConfigManager.Skin) ? "Default" : ConfigManager.Skin); }
    }

    /// <summary>
    /// The sound file of that name in the folder, of any of the extensions read; null if none.
    /// </summary>
    private static string FindFile(string folder, string name)
    {
        if (folder == null || !Directory.Exists(folder))
            return null;
        foreach (string extension in SampleExtensions)
        {
            string path = Path.Combine(folder, name + extension);
            if (File.Exists(path))
                return path;
        }
        return null;
    }

    private static string SampleSetName(SampleSet set)
    {
        switch (set == SampleSet.None ? hep : set)
        {
            case SampleSet.Soft:
                return "soft";
            case SampleSet.Drum:
                return "drum";
            default:
                return "normal";
        }
    }

    /// <summary>
    /// Beatmap paths are written with backslashes; this makes them a path of this system.
    /// </summary>
    private static string LocalPath(string path)
    {
        return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
    }

    #endregion

    #region Tags

    /// <summary>
    /// Reads title and artist from the file's ID3 tag: version 2 (TIT2, TPE1 frames) at its start,
    /// else version 1 in its last 128 bytes.
    /// </summary>
    private static void ReadTags(string path)
    {
        TagTitle = string.Empty;
        TagArtist = string.Empty;
        try
        {
            using (FileStream file = File.OpenRead(path))
            {
                if (!ReadId3V2(file))
                    ReadId3V1(file);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private static bool ReadId3V2(FileStream file)
    {
        byte[] header = new byte[10];
        if (file.Read(header, 0, 10) < 10 || header[0] != 'I' || header[1] != 'D' || header[2] != '3')
            return false;
        int version = header[3];
        int size = SyncSafe(header, 6);
        byte[] body = new byte[Math.Min(size, (int)Math.Max(0, file.Length - 10))];
        int read = file.Read(body, 0, body.Length);
        int position = 0;
        int frameHeader = version == 2 ? 6 : 10;
        while (position + frameHeader <= read)
        {
            string id;
            int frameSize;
            if (version == 2)
            {
                id = Encoding.ASCII.GetString(body, position, 3);
                frameSize = (body[position + 3] << 16) | (body[position + 4] << 8) | body[position + 5];
            }
            else
            {
                id = Encoding.ASCII.GetString(body, position, 4);
                frameSize = version >= 4 ? SyncSafe(body, position + 4) : (body[position + 4] << 24) | (body[position + 5] << 16) | (body[position + 6] << 8) | body[position + 7];
            }
            if (frameSize <= 0 || id[0] == '\0' || position + frameHeader + frameSize > read)
                break;
            string text = id == "TIT2" || id == "TT2" || id == "TPE1" || id == "TP1" ? FrameText(body, position + frameHeader, frameSize) : null;
            if (id == "TIT2" || id == "TT2")
                TagTitle = text;
            else if (id == "TPE1" || id == "TP1")
                TagArtist = text;
            position += frameHeader + frameSize;
        }
        return TagTitle.Length > 0 || TagArtist.Length > 0;
    }

    private static void ReadId3V1(FileStream file)
    {
        if (file.Length < 128)
            return;
        byte[] tag = new byte[128];
        file.Seek(-128, SeekOrigin.End);
        if (file.Read(tag, 0, 128) < 128 || tag[0] != 'T' || tag[1] != 'A' || tag[2] != 'G')
            return;
        Encoding latin1 = Encoding.GetEncoding(28591);
        TagTitle = latin1.GetString(tag, 3, 30).TrimEnd('\0', ' ');
        TagArtist = latin1.GetString(tag, 33, 30).TrimEnd('\0', ' ');
    }

    /// <summary>
    /// A text frame's content: an encoding byte (0 Latin-1, 1 UTF-16 with BOM, 2 UTF-16BE, 3 UTF-8)
    /// and the text.
    /// </summary>
    private static string FrameText(byte[] data, int offset, int length)
    {
        if (length < 1)
            return string.Empty;
        Encoding encoding;
        switch (data[offset])
        {
            case 1:
                encoding = Encoding.Unicode;
                if (length >= 3 && data[offset + 1] == 0xFE && data[offset + 2] == 0xFF)
                    encoding = Encoding.BigEndianUnicode;
                break;
            case 2:
                encoding = Encoding.BigEndianUnicode;
                break;
            case 3:
                encoding = Encoding.UTF8;
                break;
            default:
                encoding = Encoding.GetEncoding(28591);
                break;
        }
        string text = encoding.GetString(data, offset + 1, length - 1);
        return text.Trim('\uFEFF', '\uFFFE', '\0', ' ');
    }

    private static int SyncSafe(byte[] data, int offset)
    {
        return ((data[offset] & 0x7F) << 21) | ((data[offset + 1] & 0x7F) << 14) | ((data[offset + 2] & 0x7F) << 7) | (data[offset + 3] & 0x7F);
    }

    #endregion
}
