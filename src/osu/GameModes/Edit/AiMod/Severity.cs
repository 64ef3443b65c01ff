namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// How serious a reported problem is, from the mildest up.
    /// </summary>
    public enum Severity
    {
        Warning,
        Unacceptable
    }
}
