using System;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class MusicTests
{
    [Fact]
    public void TheMenusMusicKeysChangeTheSongGoBackAndPauseTheClock()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            BeatmapEntry first = null, next = null, back = null;
            int pausedAt = 0;
            double waitUntil = 0;
            SongSelectionTests.RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu && AudioEngine.IsTrackLoaded && !AudioEngine.IsPaused,
                () =>
                {
                    // V: the next song, Z: the one before.
                    first = BeatmapLibrary.SelectedBeatmapEntry;
                    KeyboardHandler.OnKeyPressed.Raise(Keys.V, true);
                    next = BeatmapLibrary.SelectedBeatmapEntry;
                    KeyboardHandler.OnKeyPressed.Raise(Keys.Z, true);
                    back = BeatmapLibrary.SelectedBeatmapEntry;
                    return true;
                },
                () => !AudioEngine.IsPaused,
                () =>
                {
                    // C: pause.
                    KeyboardHandler.OnKeyPressed.Raise(Keys.C, true);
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
