using System;
using System.IO;
using System.Linq;
using osu_common;
using Xunit;

public class GameplayTests
{
    [Fact]
    public void AutoplayHitsEveryObjectAndTheResultsShowTheScore()
    {
        // With a lead-in of 3 s the song's time starts at -3000 and runs up to the track.
        SongSelectionTests.AlphaLeadIn = 3000;
        int start = 0;
        GameMode end;
        try
        {
            end = Play(Mods.Autoplay, () => AudioEngine.PlaybackStatus == TransportState.Playing && (start = Time()) < 1, () => GameHost.CurrentMode != GameMode.Play);
        }
        finally
        {
            SongSelectionTests.AlphaLeadIn = 0;
        }
        Assert.InRange(start, -3000, -2500);

        // Two circles, a slider (its head and end) and a spinner, all hit; how many turns the
        // spinner gets (its grade) follows the frame rate.
        Score score = GameplayComponent.ActiveMods;
        Assert.Equal(GameMode.Rank, end);
        Assert.Equal(4, score.Count300 + score.Count100 + score.Count50);
        Assert.True(score.Count300 >= 3);
        Assert.Equal(0, score.CountMiss);
        Assert.Equal(5, score.MaxCombo);
        Assert.True(score.Perfect);
    }

    // Alpha's track cut to 9 s: its last circle (7000) ends less than 3 s before the track does;
    // the song's time goes on past the track's end, and the play ends on the results.
    [Fact]
    public void APlayWhoseTrackEndsFirstStillEndsOnTheResults()
    {
        SongSelectionTests.AlphaSeconds = 9;
        // A game of this process keeps a loaded track of the same relative path: the track goes
        // before and after.
        AudioEngine.Unload();
        try
        {
            int length = 0;
            Assert.Equal(GameMode.Rank, Play(Mods.Autoplay, () => Time() > 1000 && (length = AudioEngine.AudioLength) > 0, () => GameHost.CurrentMode != GameMode.Play));
            Assert.Equal(9000, length);
        }
        finally
        {
            SongSelectionTests.AlphaSeconds = 20;
            AudioEngine.Unload();
        }
    }

    private static GameMode Play(Mods mods, params Func<bool>[] steps)
    {
        return Play("Alpha", PlayModes.Osu, mods, steps);
    }

    // Starts the set of that title in the given mode (the mode setting) with the given mods, runs
    // the steps in play and returns the mode it ended on.
    internal static GameMode Play(string title, PlayModes mode, Mods mods, params Func<bool>[] steps)
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            GameMode end = GameMode.Unknown;
            Func<bool> start = () =>
            {
                BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == title);
                ModFlags.ActiveMods = mods;
                GameplayComponent.PlayMode2 = mode;
                GameHost.ChangeMode(GameMode.Play);
                return true;
            };
            SongSelectionTests.RunSteps(new GameHost(null), 30, new Func<bool>[] { () => GameHost.CurrentMode == GameMode.Menu, start }
                .Concat(steps).Concat(new Func<bool>[] { () => { end = GameHost.CurrentMode; return true; } }).ToArray());
            return end;
        }
        finally
        {
            Environment.CurrentDirectory = saved;
            ModFlags.ActiveMods = Mods.None;
            GameplayComponent.PlayMode2 = PlayModes.Osu;
            // A play left before its end leaves a replay on.
            InputState.ReplayMode = false;
        }
    }

    // A step for the play that has just started: it becomes a replay of the given mode with
    // these frames (and a first one, far before the song, with nothing pressed).
    internal static Func<bool> Replay(PlayModes mode, params osu_common.Bancho.Objects.bReplayFrame[] frames)
    {
        return () =>
        {
            GameplayComponent.Restart();
            Score replay = ScoreFactory.CreateNamed(mode, BeatmapLibrary.SelectedBeatmapEntry.Hash);
            replay.ReplayFrames = new System.Collections.Generic.List<osu_common.Bancho.Objects.bReplayFrame> { new osu_common.Bancho.Objects.bReplayFrame(-100000, 256, 500, osu_common.Bancho.Objects.pButtonState.None) };
            replay.ReplayFrames.AddRange(frames);
            InputState.ReplayMode = true;
            InputState.ReplayScore = replay;
            return true;
        };
    }

    internal static int Time()
    {
        return Clock<int>.Read(AudioEngine.CurrentTime);
    }

    private static bool Key(Microsoft.Xna.Framework.Input.Keys key)
    {
        KeyboardHandler.OnKeyPressed.Raise(key, true);
        return true;
    }

    [Fact]
    public void EscapePausesTheSongAndTheMenuContinuesOrRetries()
    {
        int pausedAt = 0;
        GameplayComponent first = null;
        GameMode end = Play(Mods.None,
            () => Time() > 500,
            () => { first = GameplayComponent.Instance; return Key(Microsoft.Xna.Framework.Input.Keys.Escape); },
            () => { pausedAt = Time(); return GameplayComponent.IsAudioReset; },
            () => Time() == pausedAt && AudioEngine.IsPaused,
            // Enter with no row chosen continues.
            () => Key(Microsoft.Xna.Framework.Input.Keys.Enter),
            () => !GameplayComponent.IsAudioReset && Time() > pausedAt,
            () => Key(Microsoft.Xna.Framework.Input.Keys.Escape),
            // Up starts on the last row (back), Up again is retry.
            () => Key(Microsoft.Xna.Framework.Input.Keys.Up) && Key(Microsoft.Xna.Framework.Input.Keys.Up) && Key(Microsoft.Xna.Framework.Input.Keys.Enter),
            () => GameplayComponent.Instance != first && GameplayComponent.Instance != null && !GameplayComponent.IsAudioReset && Time() < pausedAt);
        Assert.Equal(GameMode.Play, end);
    }

    [Fact]
    public void AMissUnderSuddenDeathFailsAndTheFailMenuGoesBack()
    {
        Score score = null;
        GameMode end = Play(Mods.SuddenDeath,
            () => GameplayComponent.IsFailing2,
            // The fail menu comes a moment later.
            () => GameplayComponent.IsAudioReset,
            () => { score = GameplayComponent.ActiveMods; return Key(Microsoft.Xna.Framework.Input.Keys.Up) && Key(Microsoft.Xna.Framework.Input.Keys.Enter); },
            () => GameHost.CurrentMode != GameMode.Play);
        Assert.Equal(GameMode.SelectPlay, end);
        Assert.Equal(1, score.CountMiss);
        Assert.False(score.Passed);
    }

    [Fact]
    public void AReplaysPressesAreJudgedByHowFarTheyAreFromTheirCircle()
    {
        Score watched = null;
        // A replay whose first press comes 70 ms late (a 100 at this difficulty) and whose last
        // comes 150 ms early (a 50).
        GameMode end = Play(Mods.None,
            Replay(PlayModes.Osu,
                new osu_common.Bancho.Objects.bReplayFrame(2070, 256, 192, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(2120, 256, 192, osu_common.Bancho.Objects.pButtonState.None),
                new osu_common.Bancho.Objects.bReplayFrame(6850, 400, 300, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(6920, 400, 300, osu_common.Bancho.Objects.pButtonState.None)),
            () => GameHost.CurrentMode == GameMode.Rank,
            () => { watched = GameplayComponent.ActiveMods; return true; });
        Assert.Equal(GameMode.Rank, end);
        Assert.Equal(0, watched.Count300);
        Assert.Equal(1, watched.Count100);
        Assert.Equal(1, watched.Count50);
        Assert.Equal(2, watched.CountMiss);
    }

    [Fact]
    public void ASliderLetGoBeforeItsEndIsA100AndItsMissedEndBreaksTheCombo()
    {
        // A replay hits the first circle, holds the slider's head (3000) but lets go at 3100,
        // before its end (3250), leaves the spinner and hits the last circle (as autoplay does,
        // a little early: the time after the last object counts as a break).
        Score watched = null;
        Play(Mods.None,
            Replay(PlayModes.Osu,
                new osu_common.Bancho.Objects.bReplayFrame(1990, 256, 192, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(2030, 256, 192, osu_common.Bancho.Objects.pButtonState.None),
                new osu_common.Bancho.Objects.bReplayFrame(2990, 100, 100, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(3050, 125, 100, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(3100, 130, 100, osu_common.Bancho.Objects.pButtonState.None),
                new osu_common.Bancho.Objects.bReplayFrame(6950, 400, 300, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(7030, 400, 300, osu_common.Bancho.Objects.pButtonState.None)),
            () => GameHost.CurrentMode == GameMode.Rank,
            () => { watched = GameplayComponent.ActiveMods; return true; });
        // Head and no end: half the slider's judgements, a 100. The missed end broke the combo of
        // two (the circle and the head), and the spinner is the miss.
        Assert.Equal(2, watched.Count300);
        Assert.Equal(1, watched.Count100);
        Assert.Equal(1, watched.CountMiss);
        Assert.Equal(2, watched.MaxCombo);
    }
}
