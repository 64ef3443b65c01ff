/*
 * Holds one player's panel in a multiplayer score column: a background, name, score and combo
 * text, and a rank number. All of these are kept in Sprites so Animate can fade and move them as
 * one group. Score data arrives as frames through QueueUpdate, which schedules ApplyFrame.
 * ApplyFrame builds a Score and hands it to SetPlayer to refresh the text and colour, and on a hit
 * change it may add a reaction sprite to Manager.container. CompareTo orders entries for ranking
 * by team, then pass state, then score or accuracy, then name and creation order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;

/// <summary>
/// Class which represents a Score in the Multiplayer Window.
/// </summary>
internal class ScoreEntry : IComparable<ScoreEntry> {
    protected readonly TextSprite TitleText;
    /// <summary>
    /// Incremented by every constructor call, so each instanceId is a distinct creation number that
    /// serves as CompareTo's final tiebreak.
    /// </summary>
    private static int instanceCounter;
    private readonly int instanceId;
    internal string PlayerName;
    internal Vector2 Position;
    internal int SlotIndex;
    internal int Score;
    internal AnimatedSprite2 Background;
    internal List<AnimatedSprite2> Sprites;
    internal TextSprite ComboText;
    internal TextSprite RankText;
    /// <summary>
    /// Backing field for Team, whose setter also moves the background's origin.
    /// </summary>
    private SlotTeams team;
    internal PlayModes ScoringMode;
    internal bool Visible;
    internal MatchScoringTypes MatchScoring;
    internal Score Player;
    internal bool IsCurrentPlayer;
    /// <summary>
    /// Set after the first visible Animate, so the name is truncated only once.
    /// </summary>
    private bool nameTruncated;
    internal ScoreColumn Manager;
    /// <summary>
    /// The most recent reaction sprite, used to skip same-tick duplicates and to fade out the
    /// previous reaction.
    /// </summary>
    private AnimatedSprite2 reactionSprite;
    public bScoreFrame LastFrame;

    internal SlotTeams Team {
        get => team;
        // Red uses origin x 90, and every other team uses 460, which is also the constructor's
        // default. Background must already exist, which the constructor guarantees.
        set {
            team = value;
            if (team == SlotTeams.Red)
                Background.Origin2 = new Vector2(90f, 20f);
            else
                Background.Origin2 = new Vector2(460f, 20f);
        }
    }

    internal bool IsRedTeam => team == SlotTeams.Red;
    /// <summary>
    /// IsCurrentPlayer is set before SetPlayer, so SetPlayer shows max combo instead of current
    /// combo and leaves the background colour alone.
    /// </summary>
    internal ScoreEntry(int slotIndex, Score score, PlayModes mode)
        : this(slotIndex, score.PlayerName, mode) {
        IsCurrentPlayer = true;
        SetPlayer(score);
    }

    internal bool Passed = true;
    internal bool RankEnabled = true;
    internal float Alpha = 1f;

    internal ScoreEntry(int slotIndex, string playerName, PlayModes mode) {
        SlotIndex = slotIndex;
        ScoringMode = mode;
        // A null name becomes "N/A" here, but TitleText below is built from the raw parameter.
        PlayerName = playerName ?? "N/A";
        instanceId = instanceCounter++;
        Sprites = new List<AnimatedSprite2>();
        // The text sprites sit a few millionths above this background depth, so they draw with it
        // as one layer.
        var depth = 0.92f;
        Background =
            new AnimatedSprite2(
                SkinManager.LoadTexture("ranking-panel", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Position, depth,
                true, new Color(0, 0, 0, 100));
        // Every sprite starts hidden, through zero opacity or a zero-alpha colour, until Animate
        // fades it in to Alpha.
        Background.Opacity = 0;
        Background.scaleValue = 0.6f;
        Background.Origin2 = new Vector2(460f, 20f);
        Sprites.Add(Background);
        TitleText = new TextSprite(playerName, 14f, Position + new Vector2(4f, 1f),
            Vector2.Zero, depth + 0.000003f, true, new Color(255, 255, 255, 0), true);
        Sprites.Add(TitleText);
        ComboText = new TextSprite("", 10f, Position + new Vector2(4f, 15f), new Vector2(150f, 33f),
            depth + 0.000003f, true, new Color(255, 255, 255, 0), true) {Lifetime = 2};
        Sprites.Add(ComboText);


        // Shows the slot index until SetRank replaces it.
        RankText = new TextSprite(slotIndex.ToString(), 30f, Position + new Vector2(90f, 0f),
            Vector2.Zero, depth + 0.000002f, true, new Color(255, 255, 255, 180), false) {
            Opacity = 0,
            Anchor = Anchor.TopRight
        };
        Sprites.Add(RankText);
    }

    /// <summary>
    /// Sorts better entries first. For example, in Score mode with both passed on one team, an
    /// entry with 500000 against one with 300000 gets 300000.CompareTo(500000) = -1, so it comes
    /// first. When either Player is null, Score is used whatever MatchScoring says. Because
    /// instanceId breaks the last tie, two distinct entries never compare equal.
    /// </summary>
    public int CompareTo(ScoreEntry other) {
        if (other == this)
            return 0;

        if (team != other.team)
            return team.CompareTo(other.team);

        // Failed entries sort after passed ones.
        if (Passed != other.Passed) {
            if (Passed == false)
                return 1;
            return -1;
        }

        var result = 0;

        if (Player != null && other.Player != null) {
            switch (MatchScoring) {
                case MatchScoringTypes.Score:
                    result =
                        other.Score.CompareTo(Score);
                    break;
                case MatchScoringTypes.Accuracy:
                    result = other.Player.Accuracy.CompareTo(
                                                  Player.Accuracy);
                    break;
            }
        }
        else result = other.Score.CompareTo(Score);

        if (result != 0)
            return result;
        result = PlayerName.CompareTo(other.PlayerName);
        return
            result == 0
                ? instanceId <= other.instanceId ? -1 : 1
                : result;
    }


    internal void Animate(Vector2 position, bool visible, bool instant) {
        var duration = instant ? 0 : 600;
        // Sprites[0] is the Background, so every sprite moves by the same offset and the layout is
        // kept.
        var delta = position - Sprites[0].Position;

        foreach (var sprite in Sprites) {
            // Fading happens only when the visibility actually changes.
            if (Visible != visible) {
                if (visible)
                    sprite.FadeTo(Alpha,
                        duration, FadeDirection.None);
                else
                    sprite.FadeOut(duration);
            }

            // Pending eased moves are dropped so they cannot pull the sprite away from the instant
            // jump.
            if (instant) {
                ((List<Transformation>) sprite.transformations).RemoveAll(y =>
                    y.Type == TransformationType.Movement);
                sprite.Position +=
                    delta;
            }
            else
                sprite.MoveByWithEasing(
                    delta, duration, FadeDirection.In);
        }

        if (visible && nameTruncated == false) {
            var truncated = false;
            // Removes one character at a time until the text's offset fits within 90, then appends
            // "..." once if anything was cut.
            while (TitleText.GetInitialOffset().X > 90) {
                TitleText.Text =
                    TitleText.Text.Remove(TitleText.Text.Length -
                        1);
                truncated = true;
            }

            if (truncated)
                TitleText.Text += "...";
            nameTruncated = true;
        }

        Visible = visible;
    }


    /// <summary>
    /// In Score mode the text is the culture-formatted total, such as "1,234,567". In Accuracy mode
    /// an accuracy of 0.9876 shows as "98.76%". Either shows "--" while the total is 0, and a
    /// second line appends the combo with "x".
    /// </summary>
    internal virtual void SetPlayer(Score score) {
        Player = score;
        Score = score.TotalScore;
        switch (MatchScoring) {
            case MatchScoringTypes.Score:
                ComboText.Text = score.TotalScore > 0
                    ? score.TotalScore.ToString("N0", GameHost.Culture)
                    : "--";
                break;
            case MatchScoringTypes.Accuracy:
                ComboText.Text =
                    score.TotalScore > 0 ? string.Format("{0:#0.00}%", score.Accuracy * 100.0f) : "--";
                break;
        }

        ComboText.Text += Environment.NewLine +
                                                           (IsCurrentPlayer
                                                               ? score.MaxCombo
                                                               : score.CurrentCombo)
                                                           + "x";

        //Update color
        if (IsCurrentPlayer == false) {
            // For other players who passed with Hp above 0, red is 200 - Hp and blue is Hp, so Hp
            // 150 gives (50, 20, 150). Passed with Hp 0 keeps the current colour, and a fail turns
            // it grey. Alpha is always kept.
            var colour = Background.displayColour;
            if (score.Passed) {
                if (score.Hp > 0)
                    colour = new Color((byte) (200 - score.Hp), 20,
                        (byte) score.Hp, Background.displayColour.A);
            }
            else
                colour = new Color(80, 80, 80, Background.displayColour.A);

            Background.FadeColourTo(colour, 50);
        }
    }

    internal virtual void SetRank(string rank) {
        // When ranks are disabled, the slot index shown at construction stays.
        if (RankEnabled == false)
            return;
        RankText.Text = rank;
    }

    internal void QueueUpdate(bScoreFrame frame) {
        // The frame is applied later from GameHost.Scheduler, not in the caller.
        GameHost.Scheduler.Add(() => ApplyFrame(frame));
    }

    internal void ApplyFrame(bScoreFrame frame) {
        var score =
            ScoreFactory.CreateFromFrame(ScoringMode, frame, null);
        LastFrame = frame;
        var previous = Player;
        SetPlayer(score);
        // Passed is set after SetPlayer, so SetPlayer's colour uses score.Passed, not this field.
        Passed = frame.pass;
        // The first frame only records the score, and a reaction appears only when the total hit
        // count changed since the previous frame.
        if (previous != null && score.TotalHits != previous.TotalHits) {
            // The base name follows the best judgement that rose, in the order 300, 100, 50. If
            // none rose, the bare "reaction-" is treated as a miss, and geki or katu increases add
            // suffixes.
            var reaction = "reaction-";
            if (score.Count300 > previous.Count300)
                reaction = "reaction-perfect";
            else if (score.Count100 > previous.Count100)
                reaction = "reaction-great";
            else if (score.Count50 > previous.Count50)
                reaction = "reaction-good";

            if (score.CountGeki > previous.CountGeki)
                reaction += "-ge";
            if (score.CountKatu > previous.CountKatu)
                reaction += "-geki";

            // No reaction is shown when the combo was zero both before and after this frame.
            if (score.CurrentCombo == 0 &&
                previous.CurrentCombo == 0)
                return;

            var isMiss = reaction == "reaction-";

            // A hit reaction is skipped if the current reaction sprite's first transformation
            // started at this same GameHost.Time.
            if (isMiss == false &&
                reactionSprite != null &&
                reactionSprite.transformations.Count > 0 &&
                reactionSprite.transformations[0].StartTime == GameHost.Time)
                return;

            // A previous hit reaction (Lifetime 0) is moved slightly in front, faded over 100 ms,
            // and removed and added back to the container with its new depth.
            if (reactionSprite != null && reactionSprite.Lifetime == 0) {
                reactionSprite.DrawDepth -= 0.0001f;
                reactionSprite.FadeOut(100);
                Manager.container.RemoveSprite(reactionSprite);
                Manager.container.AddSprite(reactionSprite);
            }

            // It is placed left of a red panel or right of any other. Depth is 0.95 for misses and
            // 0.949 for hits, minus 0.001 per slot; for example, slot 3 with a hit gives 0.946.
            // Lifetime 1 marks misses, which the check above never fades early.
            var sprite = new AnimatedSprite2(
                SkinManager.LoadTexture("score-" + reaction, true, false, true,
                    SkinSource.All),
                Anchor.Centre,
                Background.Position + (IsRedTeam
                    ? new Vector2(-10f, 14f)
                    : new Vector2(110f, 14f)), (isMiss ? 0.95f : 0.949f) - SlotIndex * 0.001f, false,
                Color.White) {Lifetime = isMiss ? 1 : 0};

            reactionSprite = sprite;

            // A miss fades in, shrinks from 0.6 to 0.4, and starts fading out at half the preempt
            // time.
            if (reaction == "reaction-") {
                reactionSprite.transformations.Add(new Transformation(TransformationType.Fade, 0, 1,
                    GameHost.Time,
                    GameHost.Time + BeatmapData.FadeInTime));
                reactionSprite.transformations.Add(new Transformation(TransformationType.Scale, 0.6f, 0.4f,
                    GameHost.Time,
                    (int) (GameHost.Time + BeatmapData.FadeInTime * 1.4)));
                reactionSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0,
                    GameHost.Time + BeatmapData.PreEmptTime / 2,
                    GameHost.Time + BeatmapData.PreEmptTime + BeatmapData.FadeOutTime));
            }
            else {
                // A hit pops from 0.2 to 0.4, then two scale steps from FadeInTime settle it at
                // 0.35, and it fades out from the full preempt time.
                reactionSprite.transformations.Add(new Transformation(TransformationType.Fade, 0, 1,
                    GameHost.Time,
                    GameHost.Time + BeatmapData.FadeInTime));
                reactionSprite.transformations.Add(new Transformation(TransformationType.Scale, 0.2f, 0.4f,
                    GameHost.Time,
                    (int) (GameHost.Time + BeatmapData.FadeInTime * 0.8)));
                reactionSprite.transformations.Add(new Transformation(TransformationType.Scale, 0.4f, 0.3f,
                    GameHost.Time + BeatmapData.FadeInTime,
                    (int) (GameHost.Time + BeatmapData.FadeInTime * 1.2)));
                reactionSprite.transformations.Add(new Transformation(TransformationType.Scale, 0.3f, 0.35f,
                    GameHost.Time + BeatmapData.FadeInTime,
                    (int) (GameHost.Time + BeatmapData.FadeInTime * 1.4)));
                reactionSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0,
                    GameHost.Time + BeatmapData.PreEmptTime,
                    GameHost.Time + BeatmapData.PreEmptTime + BeatmapData.FadeOutTime));
            }

            // Manager must be set by now, or this line throws.
            Manager.container.AddSprite(reactionSprite);
        }
    }

    /// <summary>
    /// Every sprite is hidden at once, but Visible is not changed, so a later Animate fades the
    /// sprites back in only if Visible is false at that time.
    /// </summary>
    internal void ResetVisuals() {
        foreach (var u in Sprites)
            u.FadeOut(0);

        Background.FadeOut(0);
        ComboText.FadeOut(0);
        TitleText.FadeOut(0);
        RankText.FadeOut(0);
    }
}
