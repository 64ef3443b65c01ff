using System;
using osu_common;
using Xunit;
using Keys = System.Windows.Forms.Keys;

public class KeyModeTests
{
    [Fact]
    public void AStandardChartPlayedWithTheColumnKeysEndsOnTheResultsAndAHoldLetGoEarlyIsAMiss()
    {
        // The mode picker's choice: the key mode with seven columns (A S D F Space J K). Alpha's
        // circles become notes (2000 in column 3, 7000 in column 5), its slider a hold of the
        // slider's length in column 1 and its spinner a hold in column 5. The first note, the
        // first hold (held to its end) and the last note are played; the long hold is let go
        // halfway. The chart's drain leaves the play alive to its end.
        string notes = null;
        Score score = null;
        ColumnLayout.ColumnCount = 7;
        GameMode end = GameplayTests.Play("Alpha", PlayModes.OsuMania, Mods.None,
            () =>
            {
                notes = string.Join(" ", GameplayComponent.Instance.Beatmap.HitObjects.ConvertAll(h => ((ManiaHitObject)h).Column + "@" + h.StartTime + "-" + h.EndTime));
                return GameplayTests.Time() > 1990;
            },
            ScoreTests.Tap(Keys.F),
            () => GameplayTests.Time() > 2990, EditorTests.Key(Keys.S, true),
            () => GameplayTests.Time() > 3260, EditorTests.Key(Keys.S, false),
            () => GameplayTests.Time() > 3990, EditorTests.Key(Keys.J, true),
            () => GameplayTests.Time() > 5000, EditorTests.Key(Keys.J, false),
            () => GameplayTests.Time() > 6990, ScoreTests.Tap(Keys.J),
            () => GameHost.CurrentMode != GameMode.Play,
            () => { score = GameplayComponent.ActiveMods; return true; });

        Assert.Equal("3@2000-2000 1@3000-3250 5@4000-6000 5@7000-7000", notes);
        Assert.Equal(GameMode.Rank, end);
        Assert.IsType<ManiaScore>(score);
        Assert.Equal(3, score.CountGeki + score.Count300 + score.CountKatu + score.Count100 + score.Count50);
        Assert.Equal(1, score.CountMiss);
    }
}
