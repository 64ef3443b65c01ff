using System;
using System.IO;
using Xunit;

public class OptionsTests
{
    // Options from the start: O twice on the menu opens them; a click on the label of a toggle
    // (the storyboard's, on the first tab) switches its setting, which the configuration file
    // holds after the game ends and the next start reads.
    [Fact]
    public void AnOptionClickedIsSavedAndReadAtTheNextStart()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        try
        {
            bool before = ConfigManager.ShowStoryboard, after = before;
            var actions = new System.Collections.Generic.Queue<Func<bool>>();
            foreach (System.Windows.Forms.Keys key in new[] { System.Windows.Forms.Keys.O, System.Windows.Forms.Keys.O })
            {
                actions.Enqueue(() => SongSelectionTests.Window("OnKeyDown", new System.Windows.Forms.KeyEventArgs(key)));
                actions.Enqueue(() => SongSelectionTests.Window("OnKeyUp", new System.Windows.Forms.KeyEventArgs(key)));
            }
            Func<bool> next = () => actions.Count == 0 || actions.Dequeue()() && false;
            SongSelectionTests.RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu && GameHost.Time > 1000,
                () =>
                {
                    // The login the options ask for first.
                    ConfigManager.Username = "tester";
                    ConfigManager.PasswordHash = "5f4dcc3b5aa765d61d8327deb882cf99";
                    return next();
                },
                () => GameHost.CurrentMode == GameMode.Options && GameHost.Time > 3000,
                () =>
                {
                    // The label where the options draw it: the mouse moves there, presses and
                    // lets go, a frame each.
                    object screen = GameHost.RunningComponent;
                    SpriteManager3 section = (SpriteManager3)screen.GetType().GetField("graphicsSection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
                    FloatRectangle label = section.Sprites.Find(s => s is TextSprite && ((TextSprite)s).Text == Messages.Storyboard).BlendMode;
                    foreach (string action in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
                        actions.Enqueue(() => SongSelectionTests.Window(action, new System.Windows.Forms.MouseEventArgs(action == "OnMouseMove" ? System.Windows.Forms.MouseButtons.None : System.Windows.Forms.MouseButtons.Left, 1, (int)(label.X + label.Width / 2), (int)(label.Y + label.Height / 2), 0)));
                    return true;
                },
                next,
                () => { after = ConfigManager.ShowStoryboard; return true; });
            string[] file = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConstants.ConfigFile));

            ConfigManager.ShowStoryboard = before;
            SongSelectionTests.RunSteps(new GameHost(null), 20, () => GameHost.CurrentMode == GameMode.Menu);

            Assert.Equal(!before, after);
            Assert.Contains("ShowStoryboard = " + (after ? 1 : 0), file);
            Assert.Equal(after, ConfigManager.ShowStoryboard);
        }
        finally
        {
            ConfigManager.ShowStoryboard = true;
            Environment.CurrentDirectory = saved;
        }
    }
}
