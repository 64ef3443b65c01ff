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
        var seen = new System.Collections.Generic.List<Tuple<int, float, Vector2, float, float>>();
        Func<int, Func<bool>> at = time => () =>
        {
            if (GameplayTests.Time() < time)
                return false;
            AnimatedSprite2 sprite = GameplayComponent.Instance.Beatmap.Events.AllElements
                .Single(e => e.Kind == ElementKind.Sprite && e.FilePath == "sb.png").Container;
            seen.Add(Tuple.Create(GameplayTests.Time(), sprite.Opacity, sprite.Position, sprite.scaleValue, sprite.rotation));
            return true;
        };
        // A replay hits the first circle, which fires the hit trigger.
        GameplayTests.Play("Bravo", PlayModes.Osu, Mods.NoFail,
            GameplayTests.Replay(PlayModes.Osu,
                new osu_common.Bancho.Objects.bReplayFrame(1990, 256, 192, osu_common.Bancho.Objects.pButtonState.Left1),
                new osu_common.Bancho.Objects.bReplayFrame(2030, 256, 192, osu_common.Bancho.Objects.pButtonState.None)),
            at(1500), at(2100), at(2500), at(3400), at(3700));

        // A sprite shows the state of the frame before, so each value may be a frame behind.
        Assert.InRange(seen[0].Item2, 0.4f, 0.6f);
        // Eased, the turn is three quarters done halfway (linear would be half).
        Assert.InRange(seen[0].Item5, 0.7f, 0.85f);
        // The hit near 2000 fired the trigger: the sprite is shrinking back from twice its size.
        Assert.InRange(seen[1].Item4, 1.2f, 1.95f);
        Assert.Equal(1f, seen[2].Item4);
        Assert.InRange(seen[2].Item3.X, 240f, 262f);
        Assert.InRange(seen[2].Item3.Y, 170f, 181f);
        Assert.Equal(1f, seen[2].Item2);
        // The loop's first fade is mostly out; its second began again from 1 at 3500.
        Assert.InRange(seen[3].Item2, 0.1f, 0.55f);
        Assert.InRange(seen[4].Item2, 0.5f, 0.95f);
    }

    [Fact]
    public void AStoryboardAnimationReadsEachNumberedFrame()
    {
        int[] widths = null;
        GameplayTests.Play("Bravo", PlayModes.Osu, Mods.NoFail,
            () =>
            {
                if (GameplayTests.Time() < 2000)
                    return false;
                AnimatedSprite sprite = (AnimatedSprite)GameplayComponent.Instance.Beatmap.Events.AllElements
                    .Single(e => e.Kind == ElementKind.Animation).Container;
                widths = sprite.Textures.Select(t => t.Width).ToArray();
                return true;
            });

        Assert.Equal(new[] { 2, 3 }, widths);
    }

    [Fact]
    public void AStoryboardSampleIsLoadedFromTheSetsFolderAndQueuedAtItsTime()
    {
        // Alpha's storyboard plays drum.wav (beside the chart) at 2500.
        SampleEffect queued = null;
        GameplayTests.Play("Alpha", PlayModes.Osu, Mods.NoFail,
            () => { queued = AudioEngine.StoryboardSamples.Find(e => e.Storyboard); return true; });

        Assert.Equal(2500, queued.Time);
        Assert.NotEqual(0, queued.Sample);
        Assert.Equal(80, queued.Volume);
    }
}
