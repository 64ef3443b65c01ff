namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// What a ruleset checks; the report window groups reports by it.
    /// </summary>
    public enum AiModType
    {
        Compose,
        Difficulty,
        Errors,
        Strain,
        Style,
        Timing
    }
}
