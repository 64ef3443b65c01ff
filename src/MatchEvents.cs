using System;

/// <summary>
/// Events of the match the local user is in.
/// </summary>
internal static class MatchEvents
{
    /// <summary>
    /// Raised on the game's thread when the current match changed or ended; the sender is the
    /// match (CurrentLobby.Room), null when it ended.
    /// </summary>
    internal static event EventHandler MatchChanged;

    internal static void OnMatchChanged()
    {
        EventHandler handler = MatchChanged;
        if (handler != null)
            handler(CurrentLobby.Room, EventArgs.Empty);
    }
}
