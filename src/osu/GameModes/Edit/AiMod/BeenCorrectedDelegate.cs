namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// Checks the beatmap again for the problem of one report; true once it has been mended.
    /// </summary>
    public delegate bool BeenCorrectedDelegate();
}
