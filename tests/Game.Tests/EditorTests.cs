using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class EditorTests
{
    // Steps that press (or let go of) a key or the left button on the window, at a playfield point.
    private static Func<bool> Key(System.Windows.Forms.Keys key, bool down)
    {
        return () => SongSelectionTests.Window(down ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(key));
    }

    private static Func<bool> Click(Vector2 field, bool down)
    {
        return () =>
        {
            Vector2 at = GameHost.FieldToScreen(field);
            SongSelectionTests.Window("OnMouseMove", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, (int)at.X, (int)at.Y, 0));
            return SongSelectionTests.Window(down ? "OnMouseDown" : "OnMouseUp", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, (int)at.X, (int)at.Y, 0));
        };
    }

    private static int Objects()
    {
        return ((BeatmapEditorHost)GameHost.RunningComponent).Beatmap.HitObjectCount;
    }

    [Fact]
    public void ACirclePlacedByAClickSnapsToTheGridIsUndoneRedoneAndSaved()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            int before = 0, placed = 0, undone = 0, redone = 0;
            double until = 0;
            Func<bool> frame = () => { until = GameHost.Time + 150; return true; };
            Func<bool> wait = () => GameHost.Time > until;
            SongSelectionTests.RunSteps(new GameHost(null), 30,
                () => GameHost.CurrentMode == GameMode.Menu,
                () =>
                {
                    BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                    GameHost.ChangeMode(GameMode.Edit);
                    until = GameHost.Time + 1500;
                    return true;
                },
                wait,
                // 2: the circle tool (its circle follows the cursor); a click places one.
                Key(System.Windows.Forms.Keys.D2, true), frame, wait, Key(System.Windows.Forms.Keys.D2, false),
                () => { before = Objects(); return true; },
                Click(new Vector2(100, 300), true), frame, wait, Click(new Vector2(100, 300), false), frame, wait,
                () => { placed = Objects(); return true; },
                Key(System.Windows.Forms.Keys.ControlKey, true), frame, wait,
                Key(System.Windows.Forms.Keys.Z, true), frame, wait, Key(System.Windows.Forms.Keys.Z, false),
                () => { undone = Objects(); return true; },
                Key(System.Windows.Forms.Keys.Y, true), frame, wait, Key(System.Windows.Forms.Keys.Y, false),
                () => { redone = Objects(); return true; },
                Key(System.Windows.Forms.Keys.S, true), frame, wait, Key(System.Windows.Forms.Keys.S, false),
                Key(System.Windows.Forms.Keys.ControlKey, false), frame, wait);
            Assert.Equal(before + 1, placed);
            Assert.Equal(before, undone);
            Assert.Equal(placed, redone);
            string[] lines = File.ReadAllLines(Path.Combine("Songs", "#1155689043", "1 Tester - Alpha", "#-1858199922"));
            // The click at 100,300 lands on the grid at 96,288 (at the editor's time); the set's
            // other objects stay.
            string[] objects = lines.SkipWhile(line => line != "[HitObjects]").Skip(1).Where(line => line.Length > 0).ToArray();
            Assert.Single(objects, line => line.StartsWith("96,288,") && line.EndsWith(",1,0,0:0:0:0:"));
            Assert.Contains("100,100,3000,2,0,L|200:100,1,70", objects);
            Assert.Equal(5, objects.Length);
            Assert.Contains("Title:Alpha", lines);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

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
