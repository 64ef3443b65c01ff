using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;
using Xunit;

public class OnlineTests
{
    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string ServerExe()
    {
        string dir = Path.GetDirectoryName(typeof(OnlineTests).Assembly.Location);
        while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "stubs", "server", "bin", "Debug", "net48", "server.exe");
    }

    /// <summary>
    /// Another user, logged in over the game's wire format.
    /// </summary>
    private static TcpClient LogIn(int port, string name, string passwordHash)
    {
        TcpClient other = null;
        // The server may still be starting.
        for (int tries = 0; other == null; tries++)
        {
            try { other = new TcpClient("127.0.0.1", port); }
            catch (SocketException) when (tries < 50) { System.Threading.Thread.Sleep(100); }
        }
        MemoryStream payload = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(payload);
        new bLoginRequest(name, passwordHash).WriteToStream(writer);
        writer.Flush();
        SerializationWriter packet = new SerializationWriter(other.GetStream());
        packet.Write((ushort)RequestType.Osu_Login);
        packet.Write((int)payload.Length);
        packet.Write(payload.ToArray(), 0, (int)payload.Length);
        packet.Flush();
        return other;
    }

    [Fact]
    public void TheClientLogsInSeesAnotherUserReconnectsAndHandlesARefusal()
    {
        int port = FreePort();
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + ServerExe() + "\" " + port + " \"" + Path.GetTempPath() + "\"") { UseShellExecute = false };
        Process server = Process.Start(start);
        TcpClient other = null;
        try
        {
            GameHost host = new GameHost(null);
            bool sawOther = false, dropped = false, reconnected = false, refused = false;
            EventHandler onLogin = (sender, e) => { if (!(bool)sender) refused = true; };
            BanchoClient._B0iwf8VmswclQ5POpCm9d8 += onLogin;
            Stopwatch clock = Stopwatch.StartNew();
            osu_common.Helpers.VoidDelegate poll = null;
            poll = delegate
            {
                if (other == null)
                {
                    ConfigManager.ServerAddress = "127.0.0.1";
                    ConfigManager.ServerPort = port;
                    ConfigManager.Username = "first";
                    ConfigManager.PasswordHash = "1a1dc91c907325c69271ddf0c944bc72";
                    other = LogIn(port, "second", "9e107d9d372bb6826bd81d3542a419d6");
                    BanchoClient.alw(true);
                }
                else if (!sawOther && BanchoClient.IsConnected && BanchoClient.GetUser("second") != null)
                {
                    sawOther = true;
                    server.Kill();
                    server.WaitForExit();
                }
                else if (sawOther && !dropped && !BanchoClient.IsConnected)
                {
                    dropped = true;
                    server = Process.Start(start);
                }
                else if (dropped && !reconnected && BanchoClient.IsConnected)
                {
                    reconnected = true;
                    // The server keeps the first password a name used; another one is refused.
                    ConfigManager.PasswordHash = "e4d909c290d0fb1ca068ffaddf22cbd0";
                    BanchoClient.alw(true);
                }
                if (refused || clock.ElapsedMilliseconds > 40000)
                {
                    host.Exit();
                    return;
                }
                GameHost.Scheduler.Add(poll, 50);
            };
            GameHost.Scheduler.Add(poll, 500);
            host.Run();
            BanchoClient._B0iwf8VmswclQ5POpCm9d8 -= onLogin;

            Assert.True(sawOther);
            Assert.True(reconnected);
            Assert.True(refused);
            Assert.False(BanchoClient.IsConnected);
        }
        finally
        {
            if (other != null)
                other.Close();
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit();
            // As a new login in the dialog would: the client may try again.
            ConfigManager.ServerPort = 13381;
            BanchoClient.als = false;
        }
    }
}
