using System;

/// <summary>
/// The running copy's receiver for the command line of a copy started after it.
/// </summary>
internal class ArgumentForwarder : MarshalByRefObject
{
    internal const string ObjectName = "ArgumentForwarder";

    internal static string ChannelName;

    private static string Url
    {
        get { return "ipc://" + ChannelName + "/" + ObjectName; }
    }

    /// <summary>
    /// Called through the channel; the arguments reach the game on its own thread.
    /// </summary>
    public void Receive(string commands)
    {
        GameHost.Scheduler.Add(delegate { GameHost.HandleArguments(commands); });
    }

    public bool Ping()
    {
        return true;
    }

    public override object InitializeLifetimeService()
    {
        return null;
    }

    private static ArgumentForwarder Connect()
    {
        return (ArgumentForwarder)Activator.GetObject(typeof(ArgumentForwarder), Url);
    }

    internal static bool IsListening()
    {
        return TryCall(forwarder => forwarder.Ping());
    }

    /// <summary>
    /// Hands the command line to the copy that is running; false if none answered.
    /// </summary>
    internal static bool MessageExistingInstance(string commands)
    {
        return TryCall(forwarder =>
        {
            forwarder.Receive(commands);
            return true;
        });
    }

    /// <summary>
    /// Calls the running copy over a client channel of this copy's own; false if none answered.
    /// </summary>
    private static bool TryCall(Func<ArgumentForwarder, bool> call)
    {
        using (IpcChannelRegistration.CreateOrNull())
        {
            try
            {
                return call(Connect());
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
