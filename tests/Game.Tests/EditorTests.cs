using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class EditorTests
{
    // Steps that press (or let go of) a key or the left button on the window, at a playfield point.
    internal static Func<bool> Key(System.Windows.Forms.Keys key, bool down)
    {
        return () => SongSelectionTests.Window(down ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(key));
    }

    private static Func<bool> Click(Vector2 field, bool down, System.Windows.Forms.MouseButtons button = System.Windows.Forms.MouseButtons.Left)
    {
        return () =>
        {
            Vector2 at = GameHost.FieldToScreen(field);
            SongSelectionTests.Window("OnMouseMove", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, (int)at.X, (int)at.Y, 0));
            return SongSelectionTests.Window(down ? "OnMouseDown" : "OnMouseUp", new System.Windows.Forms.MouseEventArgs(button, 1, (int)at.X, (int)at.Y, 0));
        };
    }

    private static int Objects()
    {
        return ((BeatmapEditorHost)GameHost.RunningComponent).Beatmap.HitObjectCount;
    }

    // Opens Alpha in the editor from the menu, runs the steps there once it has loaded, ends the
    // game and returns the folder the game ran in.
    private static string EditAlpha(params Func<bool>[] steps)
    {
        string saved = Environment.CurrentDirectory;
        string folder = SongSelectionTests.MakeFolder();
        Environment.CurrentDirectory = folder;
        try
        {
            double until = 0;
            SongSelectionTests.RunSteps(new GameHost(null), 30, new Func<bool>[]
            {
                () => GameHost.CurrentMode == GameMode.Menu,
                () =>
                {
                    BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                    GameHost.ChangeMode(GameMode.Edit);
                    until = GameHost.Time + 1000;
                    return true;
                },
                () => GameHost.Time > until,
            }.Concat(steps).ToArray());
            return folder;
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    [Fact]
    public void ACircleAndASliderPlacedByClicksSnapAndAreUndoneRedoneAndSaved()
    {
        int before = 0, placed = 0, undone = 0, redone = 0;
        double until = 0;
        Func<bool> frame = () => { until = GameHost.Time + 150; return true; };
        Func<bool> wait = () => GameHost.Time > until;
        string folder = EditAlpha(
            // The song stands at its start (a song still playing from an earlier game of this
            // process would move the objects' times).
            () => { AudioEngine.Pause(); AudioEngine.SeekTo(0); return true; }, frame, wait,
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
            Key(System.Windows.Forms.Keys.ControlKey, false), frame, wait,
            // The wheel moves the song on by a beat division; 3 is the slider tool: a click
            // starts a slider, another bends it, a right click ends it.
            () => SongSelectionTests.Window("OnMouseWheel", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 500, 400, -120)), frame, wait,
            Key(System.Windows.Forms.Keys.D3, true), frame, wait, Key(System.Windows.Forms.Keys.D3, false),
            Click(new Vector2(100, 300), true), frame, wait, Click(new Vector2(100, 300), false), frame, wait,
            Click(new Vector2(300, 300), true), frame, wait, Click(new Vector2(300, 300), false), frame, wait,
            Click(new Vector2(300, 300), true, System.Windows.Forms.MouseButtons.Right), frame, wait, Click(new Vector2(300, 300), false, System.Windows.Forms.MouseButtons.Right), frame, wait,
            Key(System.Windows.Forms.Keys.ControlKey, true), frame, wait,
            Key(System.Windows.Forms.Keys.S, true), frame, wait, Key(System.Windows.Forms.Keys.S, false),
            Key(System.Windows.Forms.Keys.ControlKey, false), frame, wait);
        Assert.Equal(before + 1, placed);
        Assert.Equal(before, undone);
        Assert.Equal(placed, redone);
        string[] lines = File.ReadAllLines(Path.Combine(folder, "Songs", "#1155689043", "1 Tester - Alpha", "#-1858199922"));
        // The click at 100,300 lands on the grid at 96,288 at the song's start; the set's
        // other objects stay.
        string[] objects = lines.SkipWhile(line => line != "[HitObjects]").Skip(1).Where(line => line.Length > 0).ToArray();
        Assert.Single(objects, line => line.StartsWith("96,288,") && line.EndsWith(",1,0,0:0:0:0:"));
        Assert.Contains("100,100,3000,2,0,L|200:100,1,70", objects);
        // The slider starts a beat division later, its head spaced from the circle by the
        // distance snap, and ends where the right click was, a whole number of ticks long.
        Assert.Single(objects, line => line.Contains(",125,2,0,B|288:288") && line.EndsWith(",1,175"));
        Assert.Equal(6, objects.Length);
        Assert.Contains("Title:Alpha", lines);
    }

    // Compose > polygon circles replaces the selected objects with a ring of circles; an undo
    // brings the selection back.
    [Fact]
    public void PolygonCirclesReplaceTheSelectionAndAnUndoBringsItBack()
    {
        int before = 0, ring = 0, undone = 0;
        EditAlpha(() =>
        {
            BeatmapEditorHost editor = (BeatmapEditorHost)GameHost.RunningComponent;
            AudioEngine.Pause();
            AudioEngine.SeekTo(0);
            before = Objects();
            editor.Selection.SelectedObjects.Add(editor.Beatmap.HitObjects[0]);
            editor.Selection.ArrangeInCircle(6, 1, 0, ConfigManager.DistanceSpacing);
            ring = Objects();
            editor.Undo();
            undone = Objects();
            return true;
        });
        Assert.Equal(before - 1 + 6, ring);
        Assert.Equal(before, undone);
    }

    [Fact]
    public void TheEditorOpensADifficultyItsTestPlayReturnsToItAndTheGameEndsInIt()
    {
        int objects = 0;
        GameMode testPlay = GameMode.Unknown;
        bool menuFocused = false, windowFocused = false;
        EditAlpha(
            () => { objects = Objects(); return true; },
            // A click on the editor's menu gives it the focus.
            () => { menuFocused = GameHost.EditorMenu.Focus(); return true; },
            // F5 plays the map from the editor, which takes the menu away; the window has the
            // focus back and hears the keys: the pause menu's back row returns to the editor.
            () => { KeyboardHandler.OnKeyPressed.Raise(Keys.F5, true); testPlay = GameHost.CurrentMode; return true; },
            () => GameplayComponent.Instance != null && Clock<int>.Read(AudioEngine.CurrentTime) > 0,
            () => (windowFocused = GameHost.MainWindow.Focused) || Clock<int>.Read(AudioEngine.CurrentTime) > 1500,
            () =>
            {
                foreach (Keys key in new[] { Keys.Escape, Keys.Up, Keys.Enter })
                    KeyboardHandler.OnKeyPressed.Raise(key, true);
                return true;
            },
            () => GameHost.CurrentMode == GameMode.Edit);
        Assert.Equal(4, objects);
        Assert.True(menuFocused);
        Assert.True(windowFocused);
        Assert.Equal(GameMode.Play, testPlay);
        Assert.Equal(GameMode.Edit, GameHost.CurrentMode);
    }

    // A test play started past the first objects (the song at 5 s, in the spinner) ends by itself
    // 3 s after the last one and returns to the editor.
    [Fact]
    public void ATestPlayStartedPastObjectsEndsByItselfInTheEditor()
    {
        GameMode testPlay = GameMode.Unknown;
        int start = 0, combo = 0;
        EditAlpha(
            () => { AudioEngine.Pause(); AudioEngine.SeekTo(5000); return true; },
            () => { KeyboardHandler.OnKeyPressed.Raise(Keys.F5, true); testPlay = GameHost.CurrentMode; return true; },
            () => GameHost.CurrentMode == GameMode.Play && AudioEngine.PlaybackStatus == TransportState.Playing && (start = GameplayTests.Time()) > -1
                && (combo = GameplayComponent.Instance.Health.ComboCounter.TargetCount) > -1,
            () => GameHost.CurrentMode == GameMode.Edit);
        Assert.Equal(GameMode.Play, testPlay);
        // The play's track starts at the editor's time.
        Assert.InRange(start, 5000, 5500);
        // The objects passed over count as played: the first circle and the slider's head and end.
        Assert.Equal(3, combo);
        Assert.Equal(GameMode.Edit, GameHost.CurrentMode);
    }

    // The times of one kind's reports in the check's window (-1 for the whole map).
    private static int[] Reported(osu.GameModes.Edit.AiMod.AiModType type)
    {
        return ((BeatmapEditorHost)GameHost.RunningComponent).HelpOverlay.ReportsByType[type].Select(r => r.Time).ToArray();
    }

    [Fact]
    public void TheModdingCheckReportsEachBrokenRuleAtItsTimeAndNoneOnceMended()
    {
        var broken = new System.Collections.Generic.Dictionary<osu.GameModes.Edit.AiMod.AiModType, int[]>();
        var mended = new System.Collections.Generic.Dictionary<osu.GameModes.Edit.AiMod.AiModType, int[]>();
        var greyed = new System.Collections.Generic.List<int>();
        EditAlpha(
            () =>
            {
                // Alpha has no preview point (a style warning). The last circle moves to 6005,
                // off the beat's sixths and eighths and 5 ms after the spinner's end; a circle
                // at 2500 makes the first combo's spacing uneven.
                BeatmapEditorHost editor = (BeatmapEditorHost)GameHost.RunningComponent;
                HitObject last = editor.Beatmap.HitObjects[editor.Beatmap.HitObjectCount - 1];
                last.SetStartTime(6005);
                HitObject added = editor.Beatmap.HitFactory.CreateHitCircle(new Vector2(300, 192), 2500, false, 0, 0, osu.Audio.SampleSet.None, osu.Audio.SampleSet.None);
                editor.Beatmap.Add(added);
                // File > the automatic modding check.
                editor.fpx();
                foreach (var type in editor.HelpOverlay.ReportsByType.Keys)
                    broken[type] = Reported(type);
                // The window greys a report once its re-check finds it mended: not while the
                // chart is unchanged, and both once the circle is on the beat, clear of the spinner.
                osu.GameModes.Edit.AiMod.AiReport[] moved = editor.HelpOverlay.ReportsByType[osu.GameModes.Edit.AiMod.AiModType.Timing]
                    .Concat(editor.HelpOverlay.ReportsByType[osu.GameModes.Edit.AiMod.AiModType.Errors].Where(r => r.Time == 4000)).ToArray();
                greyed.Add(moved.Count(r => r.HasBeenCorrected));

                last.SetStartTime(7000);
                greyed.Add(moved.Count(r => r.HasBeenCorrected));
                editor.Beatmap.HitObjects.Remove(added);
                editor.Beatmap.Sort(true);
                BeatmapLibrary.SelectedBeatmapEntry.PreviewTime = 2000;
                // Its window's "check again".
                editor.HelpOverlay.RefreshReports();
                foreach (var type in editor.HelpOverlay.ReportsByType.Keys)
                    mended[type] = Reported(type);
                return true;
            });

        Assert.Equal(new[] { 6005 }, broken[osu.GameModes.Edit.AiMod.AiModType.Timing]);
        Assert.Equal(new[] { 2500 }, broken[osu.GameModes.Edit.AiMod.AiModType.Compose]);
        // The pair too close together is reported at its first object, the spinner, twice: under
        // 10 ms apart, and under the gap a hold's end wants; the whole-map error is the missing
        // background image.
        Assert.Equal(new[] { -1, 4000, 4000 }, broken[osu.GameModes.Edit.AiMod.AiModType.Errors].OrderBy(t => t));
        Assert.Equal(new[] { -1 }, broken[osu.GameModes.Edit.AiMod.AiModType.Style]);
        Assert.Equal(new[] { 0, 3 }, greyed);
        Assert.Empty(mended[osu.GameModes.Edit.AiMod.AiModType.Timing]);
        Assert.Empty(mended[osu.GameModes.Edit.AiMod.AiModType.Compose]);
        Assert.Equal(new[] { -1 }, mended[osu.GameModes.Edit.AiMod.AiModType.Errors]);
        Assert.Empty(mended[osu.GameModes.Edit.AiMod.AiModType.Style]);
        // The spinner is shorter than the difficulty's rules want, broken or mended.
        Assert.Contains(4000, mended[osu.GameModes.Edit.AiMod.AiModType.Difficulty]);
    }

    // The timing mode (F3): a timing point added at 10 s gets 150 BPM in the timing dialog,
    // opened modal as the Timing menu opens it; a timer presses the dialog's buttons. Saved, and
    // the test play reads it back from the file.
    [Fact]
    public void ATimingPointAddedInTheTimingModeTakesItsTempoFromTheDialogIsSavedAndPlayed()
    {
        double played = 0;
        double until = 0;
        Func<bool> frame = () => { until = GameHost.Time + 150; return true; };
        Func<bool> wait = () => GameHost.Time > until;
        System.Reflection.BindingFlags field = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        string folder = EditAlpha(
            () => { AudioEngine.Pause(); AudioEngine.SeekTo(10000); return true; },
            Key(System.Windows.Forms.Keys.F3, true), frame, wait, Key(System.Windows.Forms.Keys.F3, false),
            () =>
            {
                BeatmapEditorHost editor = (BeatmapEditorHost)GameHost.RunningComponent;
                editor.ObjectToolPanel.AddTimingPoint(true);
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
                timer.Tick += delegate
                {
                    timer.Stop();
                    AiModSettingsForm dialog = System.Windows.Forms.Application.OpenForms.OfType<AiModSettingsForm>().Single();
                    ((System.Windows.Forms.NumericUpDown)typeof(AiModSettingsForm).GetField("bpmSpin", field).GetValue(dialog)).Value = 150;
                    ((System.Windows.Forms.Button)typeof(AiModSettingsForm).GetField("applyButton", field).GetValue(dialog)).PerformClick();
                };
                timer.Start();
                editor.ObjectToolPanel.ShowTimingDialog(TimingSource.BPM);
                return true;
            }, frame, wait,
            Key(System.Windows.Forms.Keys.ControlKey, true), frame, wait,
            Key(System.Windows.Forms.Keys.S, true), frame, wait, Key(System.Windows.Forms.Keys.S, false),
            Key(System.Windows.Forms.Keys.ControlKey, false), frame, wait,
            // Back to the compose mode (F1), which the next editor opens in, then the test play.
            Key(System.Windows.Forms.Keys.F1, true), frame, wait, Key(System.Windows.Forms.Keys.F1, false),
            () => { KeyboardHandler.OnKeyPressed.Raise(Keys.F5, true); return true; },
            () => GameplayComponent.Instance != null && Clock<int>.Read(AudioEngine.CurrentTime) > 0,
            () => { played = AudioEngine.BeatLengthAt(12000, false); return true; });
        string[] lines = File.ReadAllLines(Path.Combine(folder, "Songs", "#1155689043", "1 Tester - Alpha", "#-1858199922"));
        string[] points = lines.SkipWhile(line => line != "[TimingPoints]").Skip(1).TakeWhile(line => line.Length > 0).ToArray();
        Assert.Equal(new[] { "1000,500,4,1,0,100,1,0", "10000,400,4,1,0,100,1,0" }, points);
        Assert.Equal(400, played);
    }

    // Taps of T in the timing mode set the tempo from the eighth on: whole BPM below 32 taps,
    // nearest to the mean gap, with a missed beat taken out.
    [Fact]
    public void TappedBeatsSetTheTempoOfTheTimingPoint()
    {
        double beat = 0, offset = 0;
        double until = 0;
        Func<bool> frame = () => { until = GameHost.Time + 150; return true; };
        Func<bool> wait = () => GameHost.Time > until;
        EditAlpha(
            Key(System.Windows.Forms.Keys.F3, true), frame, wait, Key(System.Windows.Forms.Keys.F3, false),
            () =>
            {
                // 400 ms apart give or take 5 ms, the beat at 3600 missed.
                foreach (int time in new[] { 2000, 2400, 2805, 3200, 4000, 4395, 4800, 5200, 5600, 6000 })
                {
                    AudioEngine.SeekTo(time);
                    KeyboardHandler.OnKeyPressed.Raise(Keys.T, true);
                }
                beat = AudioEngine.BeatLength;
                offset = AudioEngine.BeatOffset;
                return true;
            });
        Assert.Equal(400, beat);
        // From 1000 halfway towards the newest tap's offset at each estimate, the taps after the
        // missed beat pulled back onto the grid.
        Assert.Equal(1753.75, offset);
    }
}
