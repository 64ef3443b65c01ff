using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Opens the dialogs about other users.
/// </summary>
internal static class WindowManager
{
    /// <summary>
    /// Shows what can be done with a user: chat with them, watch them play, open their profile,
    /// make them a friend or not. fromList is true when the user was clicked in the user list
    /// rather than in a chat line; from a chat line, the chat is already at hand, so the dialog
    /// leaves out starting a chat.
    /// </summary>
    internal static void ShowUserPanel(UserPanel user, bool fromList)
    {
        if (user == null)
            return;

        ScoreListComponent dialog = new ScoreListComponent(user.Username, true);
        if (fromList)
            dialog.AddButton("Start chat", Color.YellowGreen, delegate { ChatComponent.OpenPrivateChannel(user); });
        if (user.IsOsu && user != GameHost.LocalUser)
            dialog.AddButton("Spectate", Color.OrangeRed, delegate { SpectatorManager.StartSpectating(user); });
        dialog.AddButton("View profile", new Color(99, 139, 228), delegate { GameHost.OpenUrl(string.Format(EndpointUrls.UserPageUrl, user.UserId)); });
        if (user != GameHost.LocalUser)
            dialog.AddButton(user.IsDirty ? "Remove friend" : "Add friend", Color.Gray, delegate { ChatComponent.SetSpectating(user, !user.IsDirty); });
        dialog.AddButton("Close", Color.Gray, null);
        GameHost.ShowDialog(dialog);
    }
}
