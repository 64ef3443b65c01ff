using System;
using Xunit;

public class MusicTests
{
    // The control behind a key (X play, V next, Z previous, C pause) of this game's overlay; an
    // earlier test's overlay would hear a raised key too.
    private static void Hud(string control)
    {
        typeof(HudOverlay).GetMethod(control, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(GameHost.Hud, new object[] { null, EventArgs.Empty });
    }

    private static bool Next()
    {
        Hud("NextBeatmap");
        return false;
    }

    [Fact]
    public void TheMenusMusicControlsPlayChangeTheSongGoBackAndPauseTheClock()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            BeatmapEntry first = null, next = null, back = null;
            int pausedAt = 0;
            double waitUntil = 0;
            SongSelectionTests.RunSteps(new GameHost(null), 30,
                () => GameHost.CurrentMode == GameMode.Menu,
                // The menu's first showing in a process starts a song once its flash has ended;
                // a pause before that would be undone by it.
                () => !MainMenuScreen.isFirstRun,
                // The menu starts a song on its first showing in a process; later, V loads one.
                () => AudioEngine.IsTrackLoaded || Next(),
                // X: play (again, until the track plays).
                () =>
                {
                    if (!AudioEngine.IsPlaying(AudioEngine.AudioStream))
                        Hud("PlayAudio");
                    return AudioEngine.IsPlaying(AudioEngine.AudioStream);
                },
                () =>
                {
                    // V: the next song, Z: the one before.
                    first = BeatmapLibrary.SelectedBeatmapEntry;
                    Hud("NextBeatmap");
                    next = BeatmapLibrary.SelectedBeatmapEntry;
                    Hud("PreviousBeatmap");
                    back = BeatmapLibrary.SelectedBeatmapEntry;
                    return true;
                },
                () => AudioEngine.IsPlaying(AudioEngine.AudioStream),
                () =>
                {
                    // C: pause.
                    Hud("TogglePause");
                    pausedAt = Clock<int>.Read(AudioEngine.CurrentTime);
                    waitUntil = GameHost.Time + 500;
                    return true;
                },
                () => GameHost.Time > waitUntil);
            Assert.NotEqual(first.Title, next.Title);
            Assert.Same(first, back);
            Assert.True(AudioEngine.IsPaused);
            Assert.Equal(pausedAt, Clock<int>.Read(AudioEngine.CurrentTime));
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }
}
