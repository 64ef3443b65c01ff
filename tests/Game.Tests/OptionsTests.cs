using System;
using System.IO;
using Xunit;

public class OptionsTests
{
    // Runs a game from the start, in a folder of its own, into the options (O twice on the menu),
    // then the steps, a frame apart; a step that queues input waits for it to be sent, a frame each.
    private static void InOptions(System.Collections.Generic.Queue<Func<bool>> input, params Func<bool>[] steps)
    {
        Func<bool> send = () => Send(input);
        Press(input, System.Windows.Forms.Keys.O);
        Press(input, System.Windows.Forms.Keys.O);
        // The clock goes on from the game before in this process: waits count from this game's menu.
        double menu = -1;
        var all = new System.Collections.Generic.List<Func<bool>>
        {
            () => GameHost.CurrentMode == GameMode.Menu && (menu < 0 ? (menu = GameHost.Time) < 0 : GameHost.Time > menu + 1000),
            () =>
            {
                // The login the options ask for first.
                ConfigManager.Username = "tester";
                ConfigManager.PasswordHash = "5f4dcc3b5aa765d61d8327deb882cf99";
                return send();
            },
            () => GameHost.CurrentMode == GameMode.Options && GameHost.Time > menu + 3000,
        };
        // Each step comes 300 ms after the input before it, once the screen has drawn its result.
        double sent = 0;
        foreach (Func<bool> step in steps)
        {
            all.Add(() => GameHost.Time > sent + 300 && step());
            all.Add(() => send() && (sent = GameHost.Time) > 0);
        }
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            SongSelectionTests.RunSteps(new GameHost(null), 20, all.ToArray());
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    // Sends the next queued input event and says false, or says true once none is left.
    internal static bool Send(System.Collections.Generic.Queue<Func<bool>> input)
    {
        return input.Count == 0 || input.Dequeue()() && false;
    }

    internal static void Press(System.Collections.Generic.Queue<Func<bool>> input, System.Windows.Forms.Keys key)
    {
        input.Enqueue(() => SongSelectionTests.Window("OnKeyDown", new System.Windows.Forms.KeyEventArgs(key)));
        input.Enqueue(() => SongSelectionTests.Window("OnKeyUp", new System.Windows.Forms.KeyEventArgs(key)));
    }

    // A click where the options draw the toggle label, the key list's row, the button or the tab
    // (its art, a blank pixel with the placeholder skin) of that text, once drawn: the mouse moves
    // there, presses and lets go.
    private static bool Click(System.Collections.Generic.Queue<Func<bool>> input, string text)
    {
        return Click(input, s => s is TextSprite && ((TextSprite)s).Text == text ||
            s.Tag is ItemButton && ((ItemButton)s.Tag).label.Text == text || s.Tag is TextButton && ((TextButton)s.Tag).label.Text == text);
    }

    private static bool Click(System.Collections.Generic.Queue<Func<bool>> input, Predicate<AnimatedSprite2> match)
    {
        object screen = GameHost.RunningComponent;
        AnimatedSprite2 sprite = null;
        foreach (System.Reflection.FieldInfo field in screen.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
        {
            object value = field.GetValue(screen);
            // The key list draws in its own scroll bar's track.
            if (value is KeyBindingsScreen)
                value = ((ScrollBar)typeof(KeyBindingsScreen).GetField("scrollBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(value)).Track;
            SpriteManager3 layer = value as SpriteManager3;
            if (layer != null && sprite == null)
                sprite = layer.Sprites.Find(s => s.hasAnimations && s.isFinishedFlag && match(s));
        }
        if (sprite == null)
            return false;
        Click(input, sprite);
        return true;
    }

    // Queues a click in the middle of where the sprite is drawn: the mouse moves there, presses
    // and lets go.
    internal static void Click(System.Collections.Generic.Queue<Func<bool>> input, AnimatedSprite2 sprite)
    {
        FloatRectangle at = sprite.BlendMode;
        Click(input, (int)Math.Ceiling(at.X) + (int)(at.Width / 2), (int)Math.Ceiling(at.Y) + (int)(at.Height / 2));
    }

    // Queues a click at a point of the window.
    internal static void Click(System.Collections.Generic.Queue<Func<bool>> input, int x, int y)
    {
        foreach (string action in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
            input.Enqueue(() => SongSelectionTests.Window(action, new System.Windows.Forms.MouseEventArgs(action == "OnMouseMove" ? System.Windows.Forms.MouseButtons.None : System.Windows.Forms.MouseButtons.Left, 1, x, y, 0)));
    }

    private static string[] ConfigFile()
    {
        return File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConstants.ConfigFile));
    }

    // A click on the label of a toggle (the storyboard's, on the first tab) switches its setting,
    // which the configuration file holds after the game ends.
    [Fact]
    public void AnOptionClickedIsSavedInTheConfigurationFile()
    {
        bool before = true, after = true;
        try
        {
            var input = new System.Collections.Generic.Queue<Func<bool>>();
            InOptions(input,
                () =>
                {
                    // As the configuration file had it at the start.
                    before = after = ConfigManager.ShowStoryboard;
                    return Click(input, Messages.Storyboard);
                },
                () => { after = ConfigManager.ShowStoryboard; return true; });

            Assert.Equal(!before, after);
            Assert.Contains("ShowStoryboard = " + (after ? 1 : 0), ConfigFile());
        }
        finally
        {
            ConfigManager.ShowStoryboard = before;
            ConfigManager.Save();
        }
    }

    // Key bindings from the options' input tab: a click on the pause row of their list opens
    // the prompt (Escape closes it, and the options stay), and the key then pressed (P) becomes
    // the pause key, which the configuration file holds at exit; in a play of the next start P
    // pauses it.
    [Fact]
    public void AKeyBoundInTheOptionsIsSavedAndUsedInPlay()
    {
        try
        {
            var input = new System.Collections.Generic.Queue<Func<bool>>();
            GameMode afterEscape = GameMode.Unknown;
            InOptions(input,
                () => Click(input, Messages.InputTab),
                () => Click(input, KeyBindings.bfs[(int)osu.Input.Bindings.Pause]),
                () =>
                {
                    if (!(GameHost.ActiveDialog is KeyPromptScreen))
                        return false;
                    Press(input, System.Windows.Forms.Keys.Escape);
                    return true;
                },
                () => GameHost.ActiveDialog == null && (afterEscape = GameHost.CurrentMode) != GameMode.Unknown,
                () => Click(input, KeyBindings.bfs[(int)osu.Input.Bindings.Pause]),
                () =>
                {
                    if (!(GameHost.ActiveDialog is KeyPromptScreen))
                        return false;
                    Press(input, System.Windows.Forms.Keys.P);
                    return true;
                });
            string[] file = ConfigFile();

            bool paused = false;
            GameplayTests.Play("Alpha", osu_common.PlayModes.Osu, osu_common.Mods.None,
                () => GameplayTests.Time() > 500, ScoreTests.Tap(System.Windows.Forms.Keys.P),
                () => paused = GameplayComponent.IsAudioReset);

            Assert.Equal(GameMode.Options, afterEscape);
            Assert.Contains("KeyPause = P", file);
            Assert.True(paused);
        }
        finally
        {
            KeyBindings.Bind(osu.Input.Bindings.Pause, Microsoft.Xna.Framework.Input.Keys.Escape);
            ConfigManager.Save();
        }
    }

    // The offset wizard from the options' audio tab (its button): Up raises the offset by one,
    // Ctrl+Up by five, Down lowers it by one; Escape goes back to the options, and the
    // configuration file holds the offset after the game ends.
    [Fact]
    public void TheOffsetWizardStoresTheOffsetItsKeysSet()
    {
        int before = ConfigManager.Offset;
        try
        {
            GameMode back = GameMode.Unknown;
            var input = new System.Collections.Generic.Queue<Func<bool>>();
            InOptions(input,
                () => Click(input, Messages.AudioTab),
                () => Click(input, Messages.OffsetWizard),
                () =>
                {
                    if (GameHost.CurrentMode != GameMode.OptionsOffsetWizard)
                        return false;
                    Press(input, System.Windows.Forms.Keys.Up);
                    input.Enqueue(() => SongSelectionTests.Window("OnKeyDown", new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.ControlKey)));
                    Press(input, System.Windows.Forms.Keys.Up);
                    input.Enqueue(() => SongSelectionTests.Window("OnKeyUp", new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.ControlKey)));
                    Press(input, System.Windows.Forms.Keys.Down);
                    Press(input, System.Windows.Forms.Keys.Escape);
                    return true;
                },
                () => { back = GameHost.CurrentMode; return true; });

            Assert.Equal(GameMode.Options, back);
            Assert.Contains("Offset = " + (before + 5), ConfigFile());
        }
        finally
        {
            // The configuration file as it was, for the games of the tests after this one.
            ConfigManager.Offset = before;
            ConfigManager.Save();
        }
    }

    // A failed download raises a notification that appears and goes (is no longer drawn) after
    // its time: the offset wizard downloads its song, which the library lacks, and no server
    // answers here.
    [Fact]
    public void AFailedDownloadsNotificationAppearsAndGoes()
    {
        TextSprite message = null;
        double found = 0, appeared = 0, gone = 0;
        var input = new System.Collections.Generic.Queue<Func<bool>>();
        InOptions(input,
            () => Click(input, Messages.AudioTab),
            () => Click(input, Messages.OffsetWizard),
            () => (message = (TextSprite)GameHost.OverlaySpriteManager.Sprites.Find(s => s is TextSprite && ((TextSprite)s).Text == "Download failed. Aborting...")) != null && (found = GameHost.Time) > 0,
            // Faded in, 100 ms after it starts (150 ms after the message it replaces).
            () => GameHost.Time > found + 400 && message.isFinishedFlag && message.Opacity == 1 && (appeared = GameHost.Time) > 0,
            () => !message.isFinishedFlag && (gone = GameHost.Time) > 0);

        Assert.InRange(gone - appeared, 3000, 4500);
    }

    // The options' skin button lists the folders of Skins; the keypad's number of one (as its
    // button shows it) makes it the skin, read at once from its skin.ini, and kept in the file.
    [Fact]
    public void ASkinChosenInTheOptionsIsUsedAndSaved()
    {
        string before = ConfigManager.Skin, name = null;
        string folder = Path.Combine(SkinManager.SkinsFolder, "Blue");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "skin.ini"), "[General]\nName: Blue skin\n");
        GameMode back = GameMode.Unknown;
        try
        {
            var input = new System.Collections.Generic.Queue<Func<bool>>();
            InOptions(input,
                () => Click(input, s => Array.Exists(typeof(AnimatedSprite2).GetField("Completed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s) is EventHandler click ? click.GetInvocationList() : new Delegate[0], d => d.Method.Name == "OnSkinClicked")),
                () =>
                {
                    if (GameHost.CurrentMode != GameMode.OptionsSkin)
                        return false;
                    int number = Array.FindIndex(new DirectoryInfo(SkinManager.SkinsFolder).GetDirectories(), d => d.Name == "Blue") + 1;
                    Press(input, System.Windows.Forms.Keys.NumPad0 + number);
                    return true;
                },
                () => GameHost.CurrentMode == GameMode.Options && (name = SkinManager.Current.Name) != null && (back = GameHost.CurrentMode) > 0);

            Assert.Equal(GameMode.Options, back);
            Assert.Equal("Blue skin", name);
            Assert.Contains("Skin = Blue", ConfigFile());
        }
        finally
        {
            ConfigManager.Skin = before;
            ConfigManager.Save();
            Directory.Delete(folder, true);
        }
    }
}
