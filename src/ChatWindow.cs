/// <summary>
/// What the player is doing, as an instant messenger shows it on its "now playing" line: the
/// activity and, when shared, the last score. Nothing is shown while a part is disabled.
/// </summary>
internal static class ChatWindow
{
    internal static string Presence = string.Empty;

    internal static string ScoreStatus = string.Empty;

    internal static void SetPresence(bool enabled, string activity, string title, string artist, string detail)
    {
        Presence = enabled ? Format(activity, title, artist, detail) : string.Empty;
    }

    internal static void SetScoreStatus(bool enabled, string activity, string title, string artist, string detail)
    {
        ScoreStatus = enabled ? Format(activity, title, artist, detail) : string.Empty;
    }

    private static string Format(string activity, string title, string artist, string detail)
    {
        string text = activity;
        if (!string.IsNullOrEmpty(title))
            text += " " + (string.IsNullOrEmpty(artist) ? title : artist + " - " + title);
        if (!string.IsNullOrEmpty(detail))
            text += " " + detail;
        return text.Trim();
    }
}
