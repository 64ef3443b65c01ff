using System;
using System.IO;
using System.Linq;
using osu_common.Libraries.Osz2;
using Microsoft.Xna.Framework.Input;
using osu.GameplayElements.Beatmaps;
using Xunit;

public class SongSelectionTests
{
    // The library's root and chart-file pattern are hidden strings; the stand-in gives "#<key>"
    // for them, so the folders and files are named after those keys (as the README says).
    private const string Root = "#1155689043", Chart = "#-1858199922", Package = "#1172547952";

    [Fact]
    public void SongSelectionListsTheScannedSetsNarrowsThemBySearchAndPlaysTheChosenOne()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = MakeFolder();
        try
        {
            GameHost host = new GameHost(null);
            string[] listed = null, found = null;
            GameMode afterEnter = GameMode.Unknown;
            double typedAt = 0;
            RunSteps(host, 20,
                () => GameHost.CurrentMode == GameMode.Menu,
                () => { GameHost.ChangeMode(GameMode.SelectPlay); return true; },
                () => GameHost.Time > 1000,
                () =>
                {
                    listed = Versions(false);
                    foreach (Keys key in new[] { Keys.B, Keys.R, Keys.A, Keys.V, Keys.O })
                        KeyboardHandler.OnKeyPressed.Raise(key, true);
                    typedAt = GameHost.Time;
                    return true;
                },
                () => GameHost.Time > typedAt + 4000,
                () =>
                {
                    found = Versions(true);
                    KeyboardHandler.OnKeyPressed.Raise(Keys.Down, true);
                    typedAt = GameHost.Time;
                    return true;
                },
                () => GameHost.Time > typedAt + 1500,
                () =>
                {
                    KeyboardHandler.OnKeyPressed.Raise(Keys.Enter, true);
                    afterEnter = GameHost.CurrentMode;
                    return true;
                });

            Assert.Equal(new[] { "Alpha Normal", "Bravo Easy", "Bravo Hard", "Charlie Insane" }, listed);
            Assert.Equal(new[] { "Bravo Easy", "Bravo Hard" }, found.OrderBy(v => v));
            Assert.Equal(GameMode.Play, afterEnter);
            Assert.Equal("Bravo", BeatmapLibrary.SelectedBeatmapEntry.Title);

            BeatmapCollection.SortMode = TreeSortMode.Difficulty;
            BeatmapCollection.BuildTree(TreeGroupMode.Show_All, true);
            Assert.Equal(new[] { "Bravo Easy", "Alpha Normal", "Bravo Hard", "Charlie Insane" }, Versions(false));
        }
        finally
        {
            Environment.CurrentDirectory = saved;
            BeatmapCollection.SortMode = TreeSortMode.Title;
        }
    }

    // Deleting a chart that is not the selected one, without its files, removes that one; deleting
    // a chart with its files also drops it from the lookups by hash and by id.
    [Fact]
    public void ADeletedChartLeavesTheListAndItsLookups()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = MakeFolder();
        try
        {
            BeatmapEntry hard = null, charlie = null;
            RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu && BeatmapLibrary.Beatmaps.Count == 4,
                () =>
                {
                    hard = BeatmapLibrary.Beatmaps.Find(b => b.Version == "Hard");
                    charlie = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Charlie");
                    BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha");
                    BeatmapLibrary.DeleteBeatmap(hard, false);
                    BeatmapLibrary.DeleteBeatmap(charlie, true);
                    return true;
                });

            Assert.Equal(new[] { "Alpha Normal", "Bravo Easy" }, BeatmapLibrary.Beatmaps.Select(b => b.Title + " " + b.Version));
            Assert.Null(BeatmapLibrary.GetBeatmapById(hard.BeatmapId));
            Assert.Null(BeatmapLibrary.FindBeatmapByHash(charlie.Hash));
            Assert.Null(BeatmapLibrary.GetBeatmapById(charlie.BeatmapId));
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    // Grouping by the online favourites fetches the marked sets once and rebuilds the tree when
    // they come (here the fetch fails, as no server runs): no second fetch waits on the first.
    [Fact]
    public void TheOnlineFavouritesGroupingFetchesOnce()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = MakeFolder();
        try
        {
            System.Reflection.FieldInfo refreshed = typeof(BeatmapLibrary).GetField("Refreshed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object pending = "unread";
            double chosenAt = 0;
            RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu,
                () => { GameHost.ChangeMode(GameMode.SelectPlay); return true; },
                () => GameHost.Time > 1000,
                () =>
                {
                    // The grouping list's choice, as a click on it hands it on.
                    typeof(SongSelectionComponent).GetMethod("HandleSelectionChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(GameHost.RunningComponent, new object[] { TreeGroupMode.Online_Favourites, null });
                    chosenAt = GameHost.Time;
                    return true;
                },
                () => GameHost.Time > chosenAt + 3000,
                () =>
                {
                    pending = refreshed.GetValue(null);
                    return true;
                });

            Assert.Equal(TreeGroupMode.Online_Favourites, BeatmapCollection.ActiveGroupMode);
            Assert.Null(pending);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    private static string[] Versions(bool visibleOnly)
    {
        return BeatmapCollection.Nodes.Where(n => n.Beatmap != null && !(visibleOnly && n.IsHidden))
            .Select(n => n.Beatmap.Title + " " + n.Beatmap.Version).ToArray();
    }

    // Runs each step once a frame until it says it is done, then the next; the game ends after
    // the last one (or after the given seconds).
    internal static void RunSteps(GameHost host, int seconds, params Func<bool>[] steps)
    {
        int index = 0;
        DateTime end = DateTime.Now.AddSeconds(seconds);
        osu_common.Helpers.VoidDelegate next = null;
        next = delegate
        {
            while (index < steps.Length && steps[index]())
                index++;
            if (index == steps.Length || DateTime.Now > end)
                host.Exit();
            else
                GameHost.Scheduler.Add(next, true);
        };
        GameHost.Scheduler.Add(next, true);
        host.Run();
    }

    // Raises one of the game window's own input events (OnKeyDown, OnMouseDown, ...), the path
    // that xdotool's input takes.
    internal static bool Window(string handler, EventArgs args)
    {
        typeof(System.Windows.Forms.Control).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(GameHost.MainWindow, new object[] { args });
        return true;
    }

    internal static string MakeFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "songs-" + Guid.NewGuid().ToString("N"));
        string songs = Path.Combine(dir, "Songs", Root);
        WriteMap(Path.Combine(songs, "1 Tester - Alpha"), "Alpha", "Normal", 1);
        WritePackage(Path.Combine(songs, "2 Tester - Bravo"), "Bravo", 2, "Easy", "Hard");
        WritePackage(Path.Combine(songs, "4 Tester - Charlie"), "Charlie", 4, "Insane");
        Directory.CreateDirectory(Path.Combine(songs, "3 Broken"));
        File.WriteAllText(Path.Combine(songs, "3 Broken", Package), "not a package");
        System.Diagnostics.Process.Start("ln", "-s Songs/" + Root + " " + Path.Combine(dir, Root)).WaitForExit();
        return dir;
    }

    // Several charts of a set come in a package, where each keeps its own name.
    internal static void WritePackage(string folder, string title, int set, params string[] versions)
    {
        Directory.CreateDirectory(folder);
        MapPackage package = new MapPackage(Path.Combine(folder, Package), null, true, false);
        package.AddMetadata(MapMetaType.BeatmapSetID, set.ToString());
        package.AddMetadata(MapMetaType.Title, title);
        for (int i = 0; i < versions.Length; i++)
        {
            string name = "Tester - " + title + " [" + versions[i] + "].osu";
            package.AddFile(name, System.Text.Encoding.UTF8.GetBytes(Map(title, versions[i], set)), DateTime.UtcNow, DateTime.UtcNow, false);
            package.SetMapID(name, set * 10 + i);
        }
        package.AddFile("audio.wav", Wav(20), DateTime.UtcNow, DateTime.UtcNow, false);
        // The frames of Bravo's storyboard animation, 2 and 3 pixels wide.
        for (int i = 0; title == "Bravo" && i < 2; i++)
        {
            MemoryStream png = new MemoryStream();
            new System.Drawing.Bitmap(i + 2, 1).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            package.AddFile("anim" + i + ".png", png.ToArray(), DateTime.UtcNow, DateTime.UtcNow, false);
        }
        package.Save();
        package.Close();
    }

    // Silent 8 kHz 16-bit mono sound of the given length.
    internal static byte[] Wav(int seconds)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        int size = seconds * 16000;
        writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + size);
        writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(8000);
        writer.Write(16000);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
        writer.Write(size);
        writer.Write(new byte[size]);
        return stream.ToArray();
    }

    // The length of Alpha's track in seconds.
    internal static int AlphaSeconds = 20;

    // Alpha's lead-in in milliseconds.
    internal static int AlphaLeadIn;

    internal static void WriteMap(string folder, string title, string version, int set)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, Chart), Map(title, version, set));
        File.WriteAllBytes(Path.Combine(folder, "audio.wav"), Wav(AlphaSeconds));
        // The sample of Alpha's storyboard.
        File.WriteAllBytes(Path.Combine(folder, "drum.wav"), Wav(1));
    }

    // Bravo's storyboard: a sprite fades in from 1000 to 2000, turns a radian slowing toward the
    // end (easing 1) meanwhile and moves from 100,100 to 300,200 between 1000 and 3000, then fades
    // out twice in a loop from 3000 (500 ms each); each hit before 10000 makes it shrink from
    // twice its size over 200 ms. An animation of two frames (anim0.png, anim1.png) shows from
    // 1000 to 3000.
    internal const string Storyboard = "[Events]\nSprite,Foreground,Centre,\"sb.png\",320,240\n F,0,1000,2000,0,1\n R,1,1000,2000,0,1\n M,0,1000,3000,100,100,300,200\n" +
        " L,3000,2\n  F,0,0,500,1,0\n T,HitObjectHit,0,10000\n  S,0,0,200,2,1\n" +
        "Animation,Foreground,Centre,\"anim.png\",320,240,2,100,LoopForever\n F,0,1000,3000,1,1\n\n";

    // Charlie is a chart of the drum mode: a large centre note, a large rim note, a small centre
    // and a small rim note. The others are standard charts: two circles, a slider and a spinner
    // (the last circle starts a new combo).
    private static string Map(string title, string version, int set)
    {
        string objects = title == "Charlie" ? "256,192,2000,1,4\n256,192,2500,1,6\n256,192,3000,1,0\n256,192,3500,1,8\n"
            : "256,192,2000,1,0\n100,100,3000,2,0,L|200:100,1,70\n256,192,4000,12,0,6000\n400,300,7000,5,0\n";
        return "osu file format v14\n\n[General]\nAudioFilename: audio.wav\nAudioLeadIn: " + (title == "Alpha" ? AlphaLeadIn : 0) + "\nMode: " + (title == "Charlie" ? 1 : 0) + "\n\n[Metadata]\n" +
            "Title:" + title + "\nArtist:Tester\nCreator:me\nVersion:" + version + "\nBeatmapSetID:" + set + "\n\n[Difficulty]\n" +
            "HPDrainRate:5\nCircleSize:4\nOverallDifficulty:" + (Array.IndexOf(new[] { "Easy", "Normal", "Hard", "Insane" }, version) * 2 + 2) + "\nApproachRate:5\nSliderMultiplier:1.4\nSliderTickRate:1\n\n" +
            (title == "Bravo" ? Storyboard : title == "Alpha" ? "[Events]\nSample,2500,3,\"drum.wav\",80\n\n" : "") + "[TimingPoints]\n1000,500,4,1,0,100,1,0\n\n[HitObjects]\n" + objects;
    }
}
