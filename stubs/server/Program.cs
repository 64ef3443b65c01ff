// A stand-in for the game's servers, for playing and testing on one machine. It listens on
// 127.0.0.1 only and keeps everything in memory:
// - the game server (GameServer.cs) on the given port: login, presence and stats, channels and
//   messages, matches, spectator frames, in the game's own wire format (osu_common's RequestType);
// - the web server (WebServer.cs) on the port after it: the addresses of the game's EndpointUrls
//   and the few it names itself (beatmap search and download from a folder, comments, score
//   submission).
// Login: any user name is accepted with any password except an empty one; the first password a
// name logs in with stays its password until the server stops, and another one is refused.
// No real authentication, no accounts on disk.
//
//   mono server.exe [port [beatmap-folder]]
//
// The port defaults to the game's default (13381); the beatmap folder, whose .osz and .osz2
// archives the web server lists and hands out, to the current folder.

using System;
using System.IO;
using System.Threading;

internal static class Program
{
    internal const int DefaultPort = 13381;

    private static int Main(string[] args)
    {
        int port = DefaultPort;
        if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 1 || port > 65534))
        {
            Console.Error.WriteLine("usage: server.exe [port [beatmap-folder]]");
            return 2;
        }
        string beatmapFolder = Path.GetFullPath(args.Length > 1 ? args[1] : ".");

        new GameServer().Start(port);
        new WebServer(beatmapFolder).Start(port + 1);
        Console.WriteLine("Game server on 127.0.0.1:" + port + ", web server on http://127.0.0.1:" + (port + 1) + "/, beatmaps from " + beatmapFolder);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    internal static void Log(string message)
    {
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
    }
}
