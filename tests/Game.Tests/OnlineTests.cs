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

    private static void Send(TcpClient client, RequestType type, osu_common.Bancho.bSerializable payload)
    {
        MemoryStream data = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(data);
        payload.WriteToStream(writer);
        writer.Flush();
        SerializationWriter packet = new SerializationWriter(client.GetStream());
        packet.Write((ushort)type);
        packet.Write((int)data.Length);
        packet.Write(data.ToArray(), 0, (int)data.Length);
        packet.Flush();
    }

    // The chat from the start: Escape closes the first-run question (asked once a process), F8
    // opens the chat, a line typed and Enter go to the channel it opened on; "/pm" opens a
    // private chat, "/mp" sends an action. Another user's messages arrive, a listed word masked.
    [Fact]
    public void ChatMessagesGoToTheChannelAndToOneUserAndArriveFiltered()
    {
        int port = FreePort();
        Process server = Process.Start(new ProcessStartInfo("mono", "\"" + ServerExe() + "\" " + port + " \"" + Path.GetTempPath() + "\"") { UseShellExecute = false });
        TcpClient other = null;
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        // The word list, under the names the filter's hidden strings give it.
        File.WriteAllText("#-256640872", "badword\n");
        File.WriteAllText("#436803423", "badword\n");
        // The channels of the games run before in this process (one game runs per process).
        ChatComponent.Channels.Clear();
        var received = new System.Collections.Generic.List<bMessage>();
        try
        {
            GameHost host = new GameHost(null);
            var keys = new System.Collections.Generic.List<System.Windows.Forms.Keys> { System.Windows.Forms.Keys.F8, System.Windows.Forms.Keys.H, System.Windows.Forms.Keys.I, System.Windows.Forms.Keys.Enter };
            int step = 0;
            Stopwatch clock = Stopwatch.StartNew();
            osu_common.Helpers.VoidDelegate poll = null;
            poll = delegate
            {
                if (clock.ElapsedMilliseconds > 40000)
                {
                    host.Exit();
                    return;
                }
                if (other == null)
                {
                    ConfigManager.ServerAddress = "127.0.0.1";
                    ConfigManager.ServerPort = port;
                    // A name of its own: an earlier game of this process may have logged in as
                    // another with a password of its own before this step.
                    ConfigManager.Username = "chatter";
                    ConfigManager.PasswordHash = "1a1dc91c907325c69271ddf0c944bc72";
                    // The filter switched on, as the options do.
                    ConfigManager.ChatFilter = true;
                    WordFilter.EnsureLoaded();
                    ConfigManager.LogPrivateMessages = true;
                    other = LogIn(port, "second", "9e107d9d372bb6826bd81d3542a419d6");
                    TcpClient reading = other;
                    new System.Threading.Thread(() =>
                    {
                        SerializationReader reader = new SerializationReader(reading.GetStream());
                        try
                        {
                            while (true)
                            {
                                RequestType type = (RequestType)reader.ReadUInt16();
                                byte[] payload = reader.ReadBytes(reader.ReadInt32());
                                if (type == RequestType.Bancho_SendMessage)
                                    lock (received)
                                        received.Add(new bMessage(new SerializationReader(new MemoryStream(payload))));
                            }
                        }
                        catch (Exception) { }
                    }) { IsBackground = true }.Start();
                    BanchoClient.alw(true);
                }
                else if (step == 0 && !(BanchoClient.IsConnected && BanchoClient.GetUser("second") != null))
                {
                }
                else if (step == 0 && GameHost.ActiveDialog != null && keys[0] != System.Windows.Forms.Keys.Escape)
                {
                    keys.Insert(0, System.Windows.Forms.Keys.Escape);
                }
                else if (step < keys.Count * 2)
                {
                    // A key down in one frame, up in a later one.
                    SongSelectionTests.Window(step % 2 == 0 ? "OnKeyDown" : "OnKeyUp", new System.Windows.Forms.KeyEventArgs(keys[step / 2]));
                    step++;
                }
                else if (step == keys.Count * 2)
                {
                    ChatComponent.HandleChatInput("/pm second", true);
                    ChatComponent.HandleChatInput("just you", true);
                    ChatComponent.HandleChatInput("/mp waves", true);
                    Send(other, RequestType.Osu_SendIrcMessage, new bMessage(null, "#-816351357", "no badword here"));
                    Send(other, RequestType.Osu_SendIrcMessagePrivate, new bMessage(null, "chatter", "psst"));
                    step++;
                }
                else if (Lines("#-816351357").Exists(m => m.Body.Contains("here")) && Lines("second").Exists(m => m.Body.Contains("psst")) && received.Count >= 3)
                {
                    host.Exit();
                    return;
                }
                GameHost.Scheduler.Add(poll, 50);
            };
            GameHost.Scheduler.Add(poll, 500);
            host.Run();

            lock (received)
                Assert.Equal(new[] { "chatter #-816351357 hi", "chatter second just you", "chatter second ACTION is waves." }, received.ConvertAll(m => m.sendingClient + " " + m.target + " " + m.message));
            Assert.Contains(Lines("#-816351357"), m => m.Body.Contains("no #2137662473 here"));
            Assert.DoesNotContain(Lines("#-816351357"), m => m.Body.Contains("badword"));
            Assert.Contains(Lines("second"), m => m.Body.Contains("psst"));
            // Private messages, sent and received, are logged a line each in the day's folder.
            string[] log = File.ReadAllLines(Path.Combine("features", "dlm", DateTime.Now.ToString("yy.MM.dd"), "all.log"));
            Assert.Contains(log, line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[\d\d\.\d\d\.\d\d \d\d:\d\d:\d\d\] <chatter> just you$"));
            Assert.Contains(log, line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[\d\d\.\d\d\.\d\d \d\d:\d\d:\d\d\] <second> psst$"));
        }
        finally
        {
            ConfigManager.ChatFilter = false;
            ConfigManager.LogPrivateMessages = false;
            if (other != null)
                other.Close();
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit();
            ConfigManager.ServerPort = 13381;
            BanchoClient.als = false;
            Environment.CurrentDirectory = saved;
            if (ChatComponent.InMultiplayerRoom)
                ChatComponent.SwitchMode();
        }
    }

    // The lines of a channel of the chat (none when it is not open).
    private static System.Collections.Generic.List<ColoredMessage> Lines(string channel)
    {
        ChatChannel found = ChatComponent.Channels.Find(c => c.Name == channel);
        return found == null ? new System.Collections.Generic.List<ColoredMessage>() : found.Messages;
    }
}
