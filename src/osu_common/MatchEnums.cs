namespace osu_common
{
    /// <summary>
    /// Kind of multiplayer match.
    /// </summary>
    internal enum MatchTypes
    {
        Standard = 0
    }

    /// <summary>
    /// What decides the winner of a multiplayer match.
    /// </summary>
    internal enum MatchScoringTypes
    {
        Score = 0,
        Accuracy = 1
    }

    /// <summary>
    /// How the players of a match are grouped.
    /// </summary>
    internal enum MatchTeamTypes
    {
        HeadToHead = 0,
        TagTeamVs = 1,
        TeamVs = 2
    }

    /// <summary>
    /// The team of a match slot. Neutral is the default of a slot in a match without teams.
    /// </summary>
    internal enum SlotTeams
    {
        Neutral = 0,
        Blue = 1,
        Red = 2
    }
}
