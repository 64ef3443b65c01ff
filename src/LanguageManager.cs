/// <summary>
/// Texts in the language chosen in the options; only English is held, so every language reads
/// English. The editor's snap slider is labelled with these: GridSnap while Alt makes it set the
/// distance spacing, GridSnapDistSnap while it sets the beat divisor.
/// </summary>
internal static class LanguageManager
{
    internal static string Localization(LocalString text)
    {
        switch (text)
        {
            case LocalString.GridSnap:
                return "Distance spacing";
            case LocalString.GridSnapDistSnap:
                return "Beat snap divisor";
            default:
                return text.ToString();
        }
    }
}
