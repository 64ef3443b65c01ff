using System;
using System.Linq;
using Microsoft.Xna.Framework;
using osu_common;
using Xunit;

public class StoryboardTests
{
    [Fact]
    public void AStoryboardSpriteMovesAndFadesAsItsCommandsSay()
    {
        // Bravo's storyboard (SongSelectionTests.Storyboard), read at given times of its play.
        var seen = new System.Collections.Generic.List<Tuple<int, float, Vector2>>();
        Func<int, Func<bool>> at = time => () =>
        {
            if (GameplayTests.Time() < time)
                return false;
            AnimatedSprite2 sprite = GameplayComponent.Instance.Beatmap.WdCuWKaSrLyXkCA9uz4QAZuYXliyUStjpTXh83_sFdZb.AllElements
                .Single(e => e.Kind == ElementKind.Sprite && e.FilePath == "sb.png").Container;
            seen.Add(Tuple.Create(GameplayTests.Time(), sprite.Opacity, sprite.Position));
            return true;
        };
        GameplayTests.Play("Bravo", PlayModes.Osu, Mods.NoFail, at(1500), at(2500), at(3450), at(3550));

        // A sprite shows the state of the frame before, so each value may be a frame behind.
        Assert.InRange(seen[0].Item2, 0.4f, 0.6f);
        Assert.InRange(seen[1].Item3.X, 235f, 252f);
        Assert.InRange(seen[1].Item3.Y, 167f, 176f);
        Assert.Equal(1f, seen[1].Item2);
        // The loop's first fade is nearly out, its second has just begun again from 1.
        Assert.InRange(seen[2].Item2, 0f, 0.2f);
        Assert.InRange(seen[3].Item2, 0.75f, 1f);
    }

    [Fact]
    public void AStoryboardSampleIsLoadedFromTheSetsFolderAndQueuedAtItsTime()
    {
        // Alpha's storyboard plays drum.wav (beside the chart) at 2500.
        SampleEffect queued = null;
        GameplayTests.Play("Alpha", PlayModes.Osu, Mods.NoFail,
            () => { queued = AudioEngine.rHPAFG4N7NEpoFlb4y2IoFcCP1t4D4gZpP9Rg52B1AY9.Find(e => e.Storyboard); return true; });

        Assert.Equal(2500, queued.Time);
        Assert.NotEqual(0, queued.Sample);
        Assert.Equal(80, queued.Volume);
    }
}
