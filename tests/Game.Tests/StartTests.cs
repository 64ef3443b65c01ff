/*
 * Runs the game in-process and checks its start-up sequence: a delegate queued on the scheduler
 * records the first mode, re-queues itself while songs import, then switches to Options and
 * schedules exit. A second test launches two copies under mono and checks that the second exits
 * while the first keeps running and logs the forwarded argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using osu_common;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheGameReadsItsSongsThenOpensTheMenuAndEntersTheModeItIsAskedFor()
    {
        GameHost host = new GameHost(null);
        GameMode first = GameMode.Unknown, afterImport = GameMode.Unknown;
        osu_common.Helpers.VoidDelegate check = null;
        check = delegate
        {
            if (first == GameMode.Unknown)
                first = GameHost.CurrentMode;
            // The import screen reads the songs folder on its own thread, then hands over.
            if (GameHost.CurrentMode == GameMode.BeatmapImport)
            {
                // Re-queuing lets the check run again on a later pass; the return keeps
                // BeatmapImport out of afterImport.
                GameHost.Scheduler.Add(check, true);
                return;
            }
            afterImport = GameHost.CurrentMode;
            GameHost.ChangeMode(GameMode.Options);
            GameHost.Scheduler.Add(host.Exit, true);
        };
        // Queued before Run, because Run blocks until Exit.
        GameHost.Scheduler.Add(check, true);
        host.Run();

        Assert.Equal(GameMode.BeatmapImport, first);
        Assert.Equal(GameMode.Menu, afterImport);
        Assert.Equal(GameMode.Options, GameHost.CurrentMode);
    }

    [Fact]
    public void ASecondCopyHandsItsArgumentsToTheFirstAndExits()
    {
        string exe = typeof(GameHost).Assembly.Location;
        string log = Path.Combine(Path.GetDirectoryName(exe), Logger.LogFile);
        // Deleting the old log means any matching line found later comes from this run.
        File.Delete(log);
        Process first = Start(exe, "");
        try
        {
            ArgumentForwarder.ChannelName = OsuCommon.ClientGuid;
            // Waits up to 100 × 200 ms = 20 s for the first copy to listen on that channel.
            for (int i = 0; i < 100 && !ArgumentForwarder.IsListening(); i++)
                Thread.Sleep(200);

            Process second = Start(exe, "handed-on.osz");
            Assert.True(second.WaitForExit(20000));
            Assert.False(first.HasExited);

            string text = "";
            // Polls for up to 50 × 200 ms = 10 s, since the first copy may write the log after the
            // second exits.
            for (int i = 0; i < 50 && !text.Contains("Arguments: handed-on.osz"); i++)
            {
                Thread.Sleep(200);
                text = File.Exists(log) ? File.ReadAllText(log) : "";
            }
            Assert.Contains("Arguments: handed-on.osz", text);
        }
        finally
        {
            // In finally so the first copy never outlives a failed assertion.
            first.Kill();
            first.WaitForExit();
        }
    }

    private static Process Start(string exe, string arguments)
    {
        return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false });
    }
}
