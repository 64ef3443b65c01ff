using System;
using System.Collections.Generic;
using osu_common;
using osu_common.Bancho.Objects;
using Xunit;
using Keys = System.Windows.Forms.Keys;

public class DrumTests
{
    [Fact]
    public void AStandardChartPlayedOnTheDrumEndsOnTheResultsWithTheCountsItsStrokesEarned()
    {
        // Alpha in the drum mode: its circles and its short slider become centre notes (2000,
        // 3000, 3250, 7000). X (the centre's left) hits the first; Z (the rim) on the second is a
        // miss; the third passes; eleven strokes changing between centre and rim fill the spinner
        // (nine needed, two more for a 300); C (the centre's right) hits the last.
        List<Func<bool>> steps = new List<Func<bool>> { () => GameplayTests.Time() > 1990, ScoreTests.Tap(Keys.X), () => GameplayTests.Time() > 2990, ScoreTests.Tap(Keys.Z), () => GameplayTests.Time() > 4100 };
        for (int i = 0; i < 11; i++)
            steps.Add(ScoreTests.Tap(i % 2 == 0 ? Keys.X : Keys.Z));
        steps.AddRange(new Func<bool>[] { () => GameplayTests.Time() > 6990, ScoreTests.Tap(Keys.C), () => GameHost.CurrentMode != GameMode.Play });
        GameMode end = GameplayTests.Play("Alpha", PlayModes.Taiko, Mods.NoFail, steps.ToArray());

        Score score = GameplayComponent.ActiveMods;
        Assert.Equal(GameMode.Rank, end);
        Assert.IsType<TaikoScore>(score);
        Assert.Equal(3, score.Count300);
        Assert.Equal(2, score.CountMiss);
        // The spinner and the last note, after the misses.
        Assert.Equal(2, score.MaxCombo);
    }

    // Escape leaves the drum mode's song selection, by the import screen, for the menu (not for
    // song selection again).
    [Fact]
    public void EscapeLeavesTheDrumModesSongSelectionForTheMenu()
    {
        double at = 0;
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            SongSelectionTests.RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu,
                () => { GameplayComponent.PlayMode2 = PlayModes.Taiko; GameHost.ChangeMode(GameMode.SelectPlay); return (at = GameHost.Time) > 0; },
                // Escape closes what song selection has open (its search), then leaves it.
                () =>
                {
                    if (GameHost.CurrentMode == GameMode.SelectPlay && GameHost.Time > at + 1000)
                    {
                        KeyboardHandler.OnKeyPressed.Raise(Microsoft.Xna.Framework.Input.Keys.Escape, true);
                        at = GameHost.Time;
                    }
                    return GameHost.CurrentMode == GameMode.Menu;
                });
            Assert.Equal(GameMode.Menu, GameHost.CurrentMode);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
            GameplayComponent.PlayMode2 = PlayModes.Osu;
        }
    }

    [Fact]
    public void BothHandsOnALargeNoteScoreItTwiceAndTheWrongColourIsAMiss()
    {
        // Charlie is a drum chart, so it plays in the drum mode whatever mode is set. A replay
        // strikes the large centre note with both centre keys, the large rim note with one rim key,
        // the small centre note on the rim and the small rim note on the rim.
        Score score = null;
        PlayModes mode = PlayModes.Osu;
        GameplayTests.Play("Charlie", PlayModes.Osu, Mods.None,
            GameplayTests.Replay(PlayModes.Taiko,
                new bReplayFrame(2000, 0, 0, pButtonState.Left1 | pButtonState.Left2),
                new bReplayFrame(2040, 0, 0, pButtonState.None),
                new bReplayFrame(2500, 0, 0, pButtonState.Right1),
                new bReplayFrame(2540, 0, 0, pButtonState.None),
                new bReplayFrame(3000, 0, 0, pButtonState.Right2),
                new bReplayFrame(3040, 0, 0, pButtonState.None),
                new bReplayFrame(3500, 0, 0, pButtonState.Right1),
                new bReplayFrame(3540, 0, 0, pButtonState.None)),
            () => GameplayTests.Time() > 3800,
            () => { score = GameplayComponent.ActiveMods; mode = GameplayComponent.PlayMode2; return true; });

        Assert.Equal(PlayModes.Taiko, mode);
        Assert.Equal(3, score.Count300);
        Assert.Equal(1, score.CountMiss);
        // 600 for the large note struck with both hands, 300 for each of the other two.
        Assert.Equal(1200, score.TotalScore);
    }
}
