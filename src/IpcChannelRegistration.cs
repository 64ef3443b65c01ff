/*
 * Registers an IPC client remoting channel when constructed and unregisters it on Dispose, and
 * silently ignores failures of either step.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

internal class IpcChannelRegistration : IpcClientChannel, IDisposable
{
  private bool disposed;

  /// <summary>
  /// Returns null only when construction throws; a failed registration is caught inside the
  /// constructor and still yields an instance.
  /// </summary>
  public static IpcChannelRegistration CreateOrNull()
  {
    IpcChannelRegistration channel = (IpcChannelRegistration) null;
    try
    {
      channel = new IpcChannelRegistration();
    }
    catch
    {
      if (channel != null)
      {
        channel.Dispose();
        channel = (IpcChannelRegistration) null;
      }
    }
    return channel;
  }

  public IpcChannelRegistration()
  {
    try
    {
      ChannelServices.RegisterChannel((IChannel) this, false);
    }
    catch
    {
    }
  }

  public void Dispose()
  {
    if (this.disposed)
      return;
    // The flag is set before unregistering, so a repeated Dispose does nothing even if the first
    // one failed.
    this.disposed = true;
    try
    {
      ChannelServices.UnregisterChannel((IChannel) this);
    }
    catch
    {
    }
  }
}
