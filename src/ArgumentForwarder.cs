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
        using (IpcChannelRegistration.CreateOrNull())
        {
            try
            {
                return Connect().Ping();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Hands the command line to the copy that is running; false if none answered.
    /// </summary>
    internal static bool MessageExistingInstance(string commands)
    {
        using (IpcChannelRegistration.CreateOrNull())
        {
            try
            {
                Connect().Receive(commands);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
