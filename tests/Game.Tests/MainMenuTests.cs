/*
 * Tests that drive the running game from the main menu: menu keys moving between modes, Ctrl+F1
 * toggling the help panel, sprite interpolation, and a configuration round trip. The two
 * game-driving tests point the current directory at a folder from SongSelectionTests.MakeFolder
 * and set it back afterwards. Each queues delegates on GameHost.Scheduler that reschedule
 * themselves until their condition holds. Results are gathered into locals while the game runs and
 * asserted only after it stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using osu_common;
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void TheMenusKeysLeadWhereTheirButtonsSay()
    {
        string saved = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(SongSelectionTests.MakeFolder());
        GameHost host = new GameHost(null);
        List<GameMode> modes = new List<GameMode>();
        SkinTexture missingArt = null;
        PlayModes playMode = PlayModes.Osu;
        // Started once the menu has run a few frames and the game clock runs, so that the menu's
        // interactions have a time.
        int frames = 0;
        osu_common.Helpers.VoidDelegate start = null;
        // Re-queues itself until 30 frames have passed, the game clock is non-zero and the game is
        // in the menu, so the key presses below have a running menu to land on.
        start = delegate
        {
            if (++frames < 30 || GameHost.Time == 0 || GameHost.CurrentMode != GameMode.Menu)
            {
                GameHost.Scheduler.Add(start, true);
                return;
            }
            // A stored login lets the options open without the login dialog.
            ConfigManager.Username = "tester";
            ConfigManager.PasswordHash = "5f933566e6a228758725650790720349";
            BanchoClient.als = false;
            // A name with no texture behind it still yields a texture; the asserts expect one of
            // width 1.
            missingArt = SkinManager.LoadTexture("no-such-art", true, false, false, SkinSource.All);

            // The mode is recorded after each key: after this wake-up press it is still Menu, then
            // Options after the second O, then Menu again after Escape, as the first three
            // expected entries show.
            KeyboardHandler.OnKeyPressed.Raise(Keys.O, true); // wakes the idle menu
            modes.Add(GameHost.CurrentMode);
            GameHost.Scheduler.Add(delegate
            {
                KeyboardHandler.OnKeyPressed.Raise(Keys.O, true);
                modes.Add(GameHost.CurrentMode);
                KeyboardHandler.OnKeyPressed.Raise(Keys.Escape, true);
                modes.Add(GameHost.CurrentMode);
                // Play, then special: the other modes' picker, where T picks the drum mode.
                Keys[] keys = { Keys.P, Keys.S, Keys.T };
                int next = 0;
                osu_common.Helpers.VoidDelegate press = null;
                // Sends one key every 300 ms. Special is added at most once, when first seen,
                // because the press that leaves it may come a poll later. Once all three keys are
                // sent, the last mode (SelectPlay) is recorded.
                press = delegate
                {
                    if (GameHost.CurrentMode == GameMode.Special && !modes.Contains(GameMode.Special))
                        modes.Add(GameMode.Special);
                    if (next == keys.Length)
                    {
                        modes.Add(GameHost.CurrentMode);
                        playMode = GameplayComponent.PlayMode2;
                        // The chosen mode is read and then set back to Osu, so later games of this
                        // process start in standard mode.
                        GameplayComponent.PlayMode2 = PlayModes.Osu;
                        // Exit makes host.Run below return, so the asserts run after the game loop
                        // ends.
                        host.Exit();
                        return;
                    }
                    KeyboardHandler.OnKeyPressed.Raise(keys[next++], true);
                    GameHost.Scheduler.Add(press, 300);
                };
                GameHost.Scheduler.Add(press, 300);
            }, 100);
        };
        GameHost.Scheduler.Add(start, true);
        host.Run();
        Directory.SetCurrentDirectory(saved);

        Assert.Equal(new[] { GameMode.Menu, GameMode.Options, GameMode.Menu, GameMode.Special, GameMode.SelectPlay }, modes.ToArray());
        Assert.Equal(PlayModes.Taiko, playMode);
        Assert.NotNull(missingArt);
        Assert.Equal(1, missingArt.Width);
    }

    // Ctrl+F1 opens the help panel: its text (a hidden string here) slides in from the left and
    // is drawn; Ctrl+F1 again closes it (it fades out and is no longer drawn).
    [Fact]
    public void CtrlF1OpensAndClosesTheHelpPanel()
    {
        var keys = new System.Collections.Generic.Queue<Func<bool>>();
        Func<bool> send = () => OptionsTests.Send(keys);
        // Ctrl held around F1, a window event a frame.
        Func<bool> press = () =>
        {
            var ctrl = System.Windows.Forms.Keys.ControlKey;
            var f1 = System.Windows.Forms.Keys.F1;
            // Ctrl down, F1 down, F1 up, Ctrl up, each queued separately so that send delivers one
            // per step.
            foreach (var step in new[] { Tuple.Create("OnKeyDown", ctrl), Tuple.Create("OnKeyDown", f1), Tuple.Create("OnKeyUp", f1), Tuple.Create("OnKeyUp", ctrl) })
                keys.Enqueue(() => SongSelectionTests.Window(step.Item1, new System.Windows.Forms.KeyEventArgs(step.Item2)));
            return true;
        };
        TextContainer panel = null;
        float openX = -1, openOpacity = -1;
        bool drawn = false, closed = false;
        int[] turns = null;
        double at = 0;
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            SongSelectionTests.RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu, press, send,
                () => (panel = (TextContainer)GameHost.OverlaySpriteManager.Sprites.FindLast(s => s is TextContainer)) != null && (at = GameHost.Time) > 0,
                () => GameHost.Time > at + 800 && (openX = panel.Position.X) > -1000 && (openOpacity = panel.Opacity) >= 0 && (drawn = panel.isFinishedFlag) | true,
                // The panel's spinner turns once every 1500 ms, each repeat as long as the first.
                () => GameHost.Time > at + 3500 && (turns = Spinner().transformations.Where(t => t.Type == osu.Graphics.Sprites.TransformationType.Rotation).Select(t => t.Duration).ToArray()).Length > 0,
                press, send,
                () => GameHost.Time > at + 4500 && (closed = !panel.isFinishedFlag) | true);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }

        Assert.Equal("#808986682", panel.Text);
        Assert.Equal(0f, openX);
        Assert.Equal(1f, openOpacity);
        Assert.True(drawn);
        Assert.True(closed);
        // Exactly one rotation transformation is expected, lasting 1500 ms.
        Assert.Equal(new[] { 1500 }, turns);
    }

    private static AnimatedSprite2 Spinner()
    {
        System.Reflection.BindingFlags field = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
        // Private members reached by reflection: GameHost's static help field gives the overlay,
        // whose spinnerSprite field is the sprite.
        object help = typeof(GameHost).GetField("help", field).GetValue(null);
        return (AnimatedSprite2)typeof(HelpOverlay).GetField("spinnerSprite", field).GetValue(help);
    }

    [Fact]
    public void TransformationsInterpolateOverTheirTime()
    {
        Assert.Equal(0f, SpriteManager3.InterpolateFloat(0, 1, 100, 100, 300, FadeDirection.None));
        // Value 0 to 1 over times 100 to 300: at time 200, halfway through, the result is 0.5.
        Assert.Equal(0.5f, SpriteManager3.InterpolateFloat(0, 1, 200, 100, 300, FadeDirection.None), 3);
        Assert.Equal(1f, SpriteManager3.InterpolateFloat(0, 1, 300, 100, 300, FadeDirection.None), 3);
        // FadeDirection.In changes the curve, so its midpoint value differs from the plain 0.5.
        Assert.True(SpriteManager3.InterpolateFloat(0, 1, 200, 100, 300, FadeDirection.In) !=
                    SpriteManager3.InterpolateFloat(0, 1, 200, 100, 300, FadeDirection.None));
    }

    [Fact]
    public void TheConfigurationIsReadAndWrittenBack()
    {
        string path = Path.GetTempFileName();
        // The original path is saved so that the finally block can restore it and delete the
        // temporary file.
        string saved = ConfigManager.File.Path;
        try
        {
            // The unknown key checks that loading and then saving carries through lines that no
            // setting reads.
            File.WriteAllText(path, "VolumeMaster = 33\nSomethingUnknown = kept\n");
            ConfigManager.File.Path = path;
            ConfigManager.Load();
            Assert.Equal(33, ConfigManager.VolumeMaster);

            ConfigManager.VolumeMaster = 44;
            ConfigManager.Save();
            string text = File.ReadAllText(path);
            Assert.Contains("VolumeMaster = 44", text);
            Assert.Contains("SomethingUnknown = kept", text);
        }
        finally
        {
            ConfigManager.File.Path = saved;
            File.Delete(path);
        }
    }
}
