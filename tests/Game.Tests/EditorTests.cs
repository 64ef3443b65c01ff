using System;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class EditorTests
{
    [Fact]
    public void TheEditorOpensADifficultyItsTestPlayReturnsToItAndTheGameEndsInIt()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            int objects = 0;
            GameMode testPlay = GameMode.Unknown;
            double until = 0;
            SongSelectionTests.RunSteps(new GameHost(null), 30,
                () => GameHost.CurrentMode == GameMode.Menu,
                () =>
                {
                    BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                    GameHost.ChangeMode(GameMode.Edit);
                    objects = ((BeatmapEditorHost)GameHost.RunningComponent).Beatmap.HitObjectCount;
                    until = GameHost.Time + 1000;
                    return true;
                },
                () => GameHost.Time > until,
                // F5 plays the map from the editor; the pause menu's back row returns to it.
                () => { KeyboardHandler.OnKeyPressed.Raise(Keys.F5, true); testPlay = GameHost.CurrentMode; return true; },
                () => GameplayComponent.Instance != null && Clock<int>.Read(AudioEngine.CurrentTime) > 0,
                () =>
                {
                    foreach (Keys key in new[] { Keys.Escape, Keys.Up, Keys.Enter })
                        KeyboardHandler.OnKeyPressed.Raise(key, true);
                    return true;
                },
                () => GameHost.CurrentMode == GameMode.Edit);
            Assert.Equal(4, objects);
            Assert.Equal(GameMode.Play, testPlay);
            Assert.Equal(GameMode.Edit, GameHost.CurrentMode);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }
}
