using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using osu_common;
using Xunit;

public class ScoreTests
{
    // A press or release of the left button on the window, at the middle of the playfield.
    private static void Mouse(bool down)
    {
        Vector2 at = GameHost.FieldToScreen(new Vector2(256, 192));
        SongSelectionTests.Window(down ? "OnMouseDown" : "OnMouseUp", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, (int)at.X, (int)at.Y, 0));
    }

    // A step that presses the key on the window in one frame and lets it go in the next.
    internal static Func<bool> Tap(System.Windows.Forms.Keys key)
    {
        bool down = false;
        return () =>
        {
            down = !down;
            SongSelectionTests.Window(down ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(key));
            return !down;
        };
    }

    private static AnimatedSprite2 Field(Type type, string name)
    {
        return (AnimatedSprite2)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.RunningComponent);
    }

    [Fact]
    public void APlayIsStoredWithItsModAndReplayListedAfterARestartAndWatchedToTheSameCounts()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            // Alpha with NoFail, three times: the first circle is clicked (10, 70 and 130 ms late,
            // so each play scores apart unless a slow frame grades two alike, and a play that
            // scores as another is stored once), the rest is missed; closing the results popup
            // stores the score.
            Score played = null;
            var scores = new System.Collections.Generic.List<int>();
            var steps = new System.Collections.Generic.List<Func<bool>> { () => GameHost.CurrentMode == GameMode.Menu };
            foreach (int late in new[] { 130, 70, 10 })
                steps.AddRange(new Func<bool>[]
                {
                    () =>
                    {
                        BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                        ModFlags.ActiveMods = Mods.NoFail;
                        GameHost.ChangeMode(GameMode.Play);
                        return true;
                    },
                    () => GameplayTests.Time() > 2000 + late,
                    () => { Mouse(true); return true; },
                    () => GameplayTests.Time() > 2200,
                    () => { Mouse(false); return true; },
                    () => GameHost.CurrentMode == GameMode.Rank,
                    () => { played = GameplayComponent.ActiveMods; scores.Add(played.TotalScore); return true; },
                    () => GameHost.ActiveDialog is ResultsScreen,
                    () => { KeyboardHandler.OnKeyPressed.Raise(Keys.Escape, true); return true; },
                    () => GameHost.ActiveDialog == null,
                });
            SongSelectionTests.RunSteps(new GameHost(null), 90, steps.ToArray());
            Assert.Equal(1, played.Count300 + played.Count100 + played.Count50);
            Assert.Equal(3, played.CountMiss);
            Assert.False(played.Perfect);

            // After a restart song selection lists it; its row opens it, and its replay plays.
            ScoreStore.scoresByBeatmap = null;
            ModFlags.ActiveMods = Mods.None;
            Score listed = null, watched = null;
            int rows = 0, storedAfterWatching = 0;
            SongSelectionTests.RunSteps(new GameHost(null), 40,
                () => GameHost.CurrentMode == GameMode.Menu,
                () =>
                {
                    BeatmapLibrary.SelectedBeatmap = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                    GameHost.ChangeMode(GameMode.SelectPlay);
                    return true;
                },
                () =>
                {
                    FieldInfo list = typeof(SongSelectionComponent).GetField("animationManager", BindingFlags.NonPublic | BindingFlags.Instance);
                    ScrollBar scores = (ScrollBar)list.GetValue(GameHost.RunningComponent);
                    AnimatedSprite2 row = scores == null ? null : scores.Track.Sprites.Find(sprite => sprite.Tag is Score);
                    if (row == null)
                        return false;
                    rows = scores.Track.Sprites.FindAll(sprite => sprite.Tag is Score).ConvertAll(sprite => sprite.Tag).Distinct().Count();
                    listed = (Score)row.Tag;
                    row.TriggerCompleted();
                    return true;
                },
                () => GameHost.CurrentMode == GameMode.Rank,
                // A click on the replay button may first skip the screen's intro.
                () => { Field(typeof(GameplayScreen), "continueButton").TriggerCompleted(); return GameHost.CurrentMode == GameMode.Play; },
                () => GameHost.CurrentMode == GameMode.Rank,
                () => { watched = GameplayComponent.ActiveMods; return true; },
                // Watching a stored play stores nothing.
                () => GameHost.Time > 0 && (storedAfterWatching = ScoreStore.GetScoresForMode(listed.BeatmapHash, PlayModes.Osu).Count) > 0);
            Assert.Equal(scores.Distinct().Count(), rows);
            Assert.Equal(rows, storedAfterWatching);
            Assert.Equal(Mods.NoFail, listed.EnabledMods);
            Assert.False(listed.Perfect);
            // The best of the three is listed first.
            Assert.Equal(scores.Max(), listed.TotalScore);
            // The press is read again at the frame its time comes, which may grade it apart.
            Assert.Equal(1, watched.Count300 + watched.Count100 + watched.Count50);
            Assert.Equal(3, watched.CountMiss);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
            ModFlags.ActiveMods = Mods.None;
        }
    }

    [Fact]
    public void F1InSongSelectionChoosesModsWhereAChosenModTurnsItsOppositeOffAndThePlayTakesThem()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            Mods chosen = Mods.None, playing = Mods.None;
            SongSelectionTests.RunSteps(new GameHost(null), 30,
                () => GameHost.CurrentMode == GameMode.Menu,
                () => { GameHost.ChangeMode(GameMode.SelectPlay); return true; },
                () => GameHost.Time > 1000,
                () => { KeyboardHandler.OnKeyPressed.Raise(Keys.F1, true); return GameHost.ActiveDialog is ModSelectOverlay; },
                // HardRock, then Easy (which turns HardRock off), then NoFail, typed on the window.
                Tap(System.Windows.Forms.Keys.A),
                Tap(System.Windows.Forms.Keys.Q),
                Tap(System.Windows.Forms.Keys.W),
                () => { chosen = ModFlags.ActiveMods; return true; },
                Tap(System.Windows.Forms.Keys.Escape),
                // Enter plays once the chosen song's preview has loaded.
                () => GameHost.ActiveDialog == null && GameHost.CurrentPreviewState == LoadingState.Idle,
                Tap(System.Windows.Forms.Keys.Enter),
                () => GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null,
                () => { playing = GameplayComponent.ActiveMods.EnabledMods; return true; });
            Assert.Equal(Mods.Easy | Mods.NoFail, chosen);
            Assert.Equal(Mods.Easy | Mods.NoFail, playing);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
            ModFlags.ActiveMods = Mods.None;
        }
    }

    [Fact]
    public void ConflictingModsGiveWayAndMultipliersMultiply()
    {
        try
        {
            // Of two conflicting mods, the lower bit stays.
            ModFlags.ActiveMods = Mods.NoFail | Mods.SuddenDeath | Mods.Easy | Mods.HardRock | Mods.Hidden;
            ModFlags.ResolveModConflicts();
            Assert.Equal(Mods.NoFail | Mods.Easy | Mods.Hidden, ModFlags.ActiveMods);
            Assert.Equal(0.25, ModFlags.GetScoreMultiplier(Mods.NoFail | Mods.Easy), 6);
            Assert.Equal(1.1872, ModFlags.GetScoreMultiplier(Mods.Hidden | Mods.DoubleTime), 6);
        }
        finally
        {
            ModFlags.ActiveMods = Mods.None;
        }
    }
}
