using System;
using osu_common;
using Xunit;
using Keys = System.Windows.Forms.Keys;

public class CatchTests
{
    [Fact]
    public void TheCatcherWalkedByTheKeysCatchesTheFruitsUnderItAndMissesTheOthers()
    {
        // Alpha in the catching mode: fruits at 2000 (x 256), the slider's head at 3000 (x 100),
        // its tick at 3214 (x 160) and its end at 3250 (x 170), the spinner at 4000 (x 256) and
        // 7000 (x 400). The catcher, starting at 256 and walking half a unit a millisecond, goes
        // left to about 96, right to about 166 and on to about 251, and stays there for the last
        // fruit, with the combo over it.
        Score score = null;
        float catcherX = 0, comboX = 0;
        GameMode end = GameplayTests.Play("Alpha", PlayModes.CatchTheBeat, Mods.None,
            () => GameplayTests.Time() > 2100, EditorTests.Key(Keys.Left, true),
            () => GameplayTests.Time() > 2420, EditorTests.Key(Keys.Left, false),
            () => GameplayTests.Time() > 3050, EditorTests.Key(Keys.Right, true),
            () => GameplayTests.Time() > 3190, EditorTests.Key(Keys.Right, false),
            () => GameplayTests.Time() > 3400, EditorTests.Key(Keys.Right, true),
            () => GameplayTests.Time() > 3570, EditorTests.Key(Keys.Right, false),
            () =>
            {
                ModeBaseC mode = (ModeBaseC)GameplayComponent.Instance.Health;
                catcherX = mode.CatcherX;
                comboX = ((ScoreCounter2)mode.ComboCounter).CounterText.Position.X;
                return true;
            },
            () => GameHost.CurrentMode != GameMode.Play,
            () => { score = GameplayComponent.ActiveMods; return true; });

        Assert.Equal(GameMode.Rank, end);
        Assert.IsType<CatchScore>(score);
        Assert.Equal(4, score.Count300);
        Assert.Equal(1, score.Count100);
        Assert.Equal(1, score.CountMiss);
        Assert.False(score.Perfect);
        // The combo stands over the catcher (the 512-wide field lies 64 in from the 640-wide screen).
        Assert.Equal(catcherX + 64, comboX, 1);
    }

    // A passed catching play's rank by its caught share, each limit strict: exactly 98% is an A
    // and exactly 85% a D.
    [Fact]
    public void ACatchingPlaysRankTakesItsLimitsStrictly()
    {
        Func<int, Rankings> rank = caught => new CatchScore { Count300 = caught, CountMiss = 100 - caught }.Rank;
        Assert.Equal(Rankings.S, rank(99));
        Assert.Equal(Rankings.A, rank(98));
        Assert.Equal(Rankings.D, rank(85));
    }
}
