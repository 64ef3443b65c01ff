using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

/// <summary>
/// The scoreboard of a tag match: besides the scores, it marks the player of the team whose
/// turn it is, and dims the team's others.
/// </summary>
internal class PlayerSlotDisplay : ScoreColumn
{
    private const float DimmedAlpha = 0.4f;

    private static readonly Color TurnColour = new Color(255, 220, 90, 180);

    private readonly SlotTeams team;

    /// <summary>
    /// The background colour each marked entry had before, to go back to.
    /// </summary>
    private readonly Dictionary<ScoreEntry, Color> normalColours = new Dictionary<ScoreEntry, Color>();

    internal PlayerSlotDisplay(int visibleCount, ScoreEntry focused, Vector2 origin, bool reversed, SlotTeams team)
        : base(visibleCount, focused, origin, reversed)
    {
        this.team = team;
    }

    /// <summary>
    /// Marks entry as the player whose turn it is; null marks nobody and shows every entry as
    /// usual.
    /// </summary>
    internal void ezh(ScoreEntry entry)
    {
        foreach (ScoreEntry item in Items)
        {
            if (item == null || !IsOfTeam(item))
                continue;
            bool marked = entry != null && item == entry;
            SetLook(item, entry == null || marked ? 1f : DimmedAlpha, marked);
        }
    }

    /// <summary>
    /// Marks every player of the team: an object that all of them may hit.
    /// </summary>
    internal void MarkWholeTeam()
    {
        foreach (ScoreEntry item in Items)
        {
            if (item != null && IsOfTeam(item))
                SetLook(item, 1f, true);
        }
    }

    private bool IsOfTeam(ScoreEntry item)
    {
        // Without teams (a team left Neutral) the whole board is one team.
        return team == SlotTeams.Neutral || item.Team == SlotTeams.Neutral || item.Team == team;
    }

    private void SetLook(ScoreEntry item, float alpha, bool marked)
    {
        item.Alpha = alpha;
        if (item.Visible)
        {
            foreach (AnimatedSprite2 sprite in item.Sprites)
                sprite.FadeTo(alpha, 100);
        }
        Color normal;
        if (marked)
        {
            if (!normalColours.ContainsKey(item))
                normalColours[item] = item.Background.Colour;
            item.Background.FadeColourTo(TurnColour, 100);
        }
        else if (normalColours.TryGetValue(item, out normal))
        {
            normalColours.Remove(item);
            item.Background.FadeColourTo(normal, 100);
        }
    }
}
