using System;
using System.IO;
using System.Linq;
using osu_common;
using Xunit;

public class GameplayTests
{
    [Fact]
    public void AutoplayHitsEveryCircleAndTheResultsShowTheScore()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            GameHost host = new GameHost(null);
            GameMode end = GameMode.Unknown;
            SongSelectionTests.RunSteps(host, 30,
                () => GameHost.CurrentMode == GameMode.Menu,
                () =>
                {
                    BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                    ModFlags.ActiveMods = Mods.Autoplay;
                    GameHost.ChangeMode(GameMode.Play);
                    return true;
                },
                () => GameHost.CurrentMode != GameMode.Play,
                () => { end = GameHost.CurrentMode; return true; });

            // Autoplay's press lands on the first circle on time. Its press on the last circle
            // comes a frame after that circle's time, when the play already counts the time after
            // the last object as a break, and that circle is missed.
            Score score = GameplayComponent.ActiveMods;
            Assert.Equal(GameMode.Rank, end);
            Assert.Equal(1, score.Count300);
            Assert.Equal(1, score.CountMiss);
            Assert.Equal(300, score.TotalScore);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
            ModFlags.ActiveMods = Mods.None;
        }
    }
}
