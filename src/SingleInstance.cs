using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

/// <summary>
/// Holds the name given to it for as long as this copy of the program runs: the first copy
/// listens on an IPC channel of that name, where later copies hand it their arguments.
/// </summary>
internal class SingleInstance : IDisposable
{
    internal readonly bool IsFirstInstance;

    private readonly IpcServerChannel channel;

    internal SingleInstance(string name)
    {
        ArgumentForwarder.ChannelName = name;
        if (ArgumentForwarder.IsListening())
            return;

        // No copy answers, so a channel of this name that is left over from a copy that ended
        // without closing it is stale.
        try
        {
            File.Delete(Path.Combine(Path.GetTempPath(), name));
        }
        catch (Exception)
        {
        }

        try
        {
            channel = new IpcServerChannel(name, name);
            ChannelServices.RegisterChannel(channel, false);
        }
        catch (Exception)
        {
            // Another copy took the name first.
            channel = null;
            return;
        }
        RemotingServices.Marshal(new ArgumentForwarder(), ArgumentForwarder.ObjectName);
        IsFirstInstance = true;
    }

    public void Dispose()
    {
        if (channel == null)
            return;
        channel.StopListening(null);
        ChannelServices.UnregisterChannel(channel);
    }
}
