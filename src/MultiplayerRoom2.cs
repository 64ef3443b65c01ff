using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;

/// <summary>
/// The game of a multiplayer match: the play of GameplayComponent with the match's scoreboard,
/// which shows every player's score as their score frames arrive, and a room state (RoomStateBase)
/// picked by the match's team type for failing, passing and the end. The local score goes to the
/// match once a second. The static part keeps the match and the players' entries after the game,
/// for the ranking screens, until Cleanup.
/// </summary>
internal class MultiplayerRoom2 : GameplayComponent
{
    private const int ScoreFrameInterval = 1000;

    /// <summary>
    /// The match being played.
    /// </summary>
    internal static MatchCreateRequest eki;

    /// <summary>
    /// The players' scoreboard entries by slot (null for a slot without a player): the list of
    /// the game while it runs, kept for the ranking screens afterwards.
    /// </summary>
    internal static List<PlayerSlot2> Players;

    /// <summary>
    /// The local player's entry, kept for the ranking screens.
    /// </summary>
    internal static ScoreEntry LocalSlot;

    /// <summary>
    /// Set when a score frame changed the scoreboard since the last layout.
    /// </summary>
    internal static bool ekj;

    private static MultiplayerRoom2 current;

    /// <summary>
    /// The entries of this game by slot; see Players.
    /// </summary>
    internal List<PlayerSlot2> PlayingSlots = new List<PlayerSlot2>();

    /// <summary>
    /// The local player's slot.
    /// </summary>
    internal int LocalSlotIndex;

    /// <summary>
    /// The local player's place, shown beside the scoreboard.
    /// </summary>
    internal TextSprite StatusText;

    /// <summary>
    /// Set while the local player has failed; the place text then says so.
    /// </summary>
    internal bool HasFailed;

    /// <summary>
    /// Set while the local player has failed and plays on.
    /// </summary>
    internal bool IsFailing;

    private readonly RoomStateBase state;
    private ScoreBattleOverlay battleOverlay;
    private bool completed;
    private int lastScoreFrameTime;

    internal MultiplayerRoom2()
    {
        eki = CurrentLobby.Room;
        LocalSlotIndex = Math.Max(0, CurrentLobby.LocalSlot(eki));
        state = CreateState();
        current = this;
    }

    /// <summary>
    /// True in a match of teams: the teams' totals decide it rather than each player's.
    /// </summary>
    internal static bool IsTeamMatch
    {
        get { return eki != null && eki.matchTeamType != MatchTeamTypes.HeadToHead; }
    }

    private RoomStateBase CreateState()
    {
        if (eki == null)
            return new ScoreThresholdState(this);
        switch (eki.matchTeamType)
        {
            case MatchTeamTypes.TeamVs:
                return new TeamSwitchState(this);
            case MatchTeamTypes.TagTeamVs:
                return new TeamVersusPlayer(this);
            default:
                return new ScoreThresholdState(this);
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        if (eki == null)
            return;

        if (GameContext != null)
            GameContext.Dispose();
        GameContext = state.CreateSlotPanel();
        GameContext.IsTeamMode = IsTeamMatch;
        state.RebuildSlots();
        Players = PlayingSlots;

        StatusText = new TextSprite(string.Empty, 20f, GameContext.Origin - new Vector2(0f, 30f), 1f, true, Color.White);
        StatusText.TextBold = true;
        GameContext.container.AddSprite(StatusText);

        if (IsTeamMatch)
            battleOverlay = new ScoreBattleOverlay(this, GameContext.container);

        state.Start();
        state.UpdateStatusText();
    }

    public override void Update()
    {
        base.Update();
        if (eki == null)
            return;

        state.OnPause();

        // In a match a player whose health runs out plays on, failed, until the room state
        // takes the fail back.
        if (!completed && CurrentState == GamePhase.Playing && Health != null && Health.GameplayClock != null)
        {
            if (!IsFailing && Health.GameplayClock.CurrentValue <= 0)
            {
                state.ClearSlotText(LocalSlotIndex);
                Fail();
            }
            else if (IsFailing)
                state.OnResume();
        }

        if (!completed && GameHost.Time - lastScoreFrameTime >= ScoreFrameInterval)
        {
            lastScoreFrameTime = GameHost.Time;
            bScoreFrame frame = GetScoreFrame();
            frame.id = (byte)LocalSlotIndex;
            frame.pass = frame.pass && !IsFailing;
            BanchoClient.SendRequest(RequestType.Osu_MatchScoreUpdate, frame);
        }

        if (ekj)
        {
            ekj = false;
            if (GameContext != null)
                GameContext.UpdateFocus(false);
            state.UpdateStatusText();
            if (battleOverlay != null)
                battleOverlay.UpdateScores();
        }
    }

    /// <summary>
    /// The local player's map ended: the room state decides what follows, and unless it changed
    /// the screen the match's ranking shows.
    /// </summary>
    protected override void GoToRankingScreen()
    {
        state.OnEnd();
        if (GameHost.CurrentMode != GameMode.Play)
            return;
        CompleteMatch();
        state.ShowRankingMode();
    }

    protected override void Dispose(bool disposing)
    {
        if (current == this)
            current = null;
        Complete();
        state.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The local player failed: they play on, marked failed on the scoreboard and in their score
    /// frames, until the room state recovers them.
    /// </summary>
    internal void Fail()
    {
        if (IsFailing)
            return;
        IsFailing = true;
        HasFailed = true;
        if (ModeWatcher != null)
            ModeWatcher.Passed = false;
        state.UpdateStatusText();
    }

    /// <summary>
    /// Takes back a fail.
    /// </summary>
    internal void Recover()
    {
        IsFailing = false;
        HasFailed = false;
        if (ModeWatcher != null)
            ModeWatcher.Passed = true;
        state.UpdateStatusText();
    }

    /// <summary>
    /// The local game ends: the entries stay for the ranking screens and the match shows its
    /// results.
    /// </summary>
    internal void Complete()
    {
        if (completed)
            return;
        completed = true;
        Players = PlayingSlots;
        LocalSlot = ModeWatcher;
        if (MultiplayerLobbyComponent.MatchState == MultiplayerState.Play)
            MultiplayerLobbyComponent.MatchState = MultiplayerState.Results;
    }

    /// <summary>
    /// Tells the match that the local game ended, and ends it.
    /// </summary>
    internal void CompleteMatch()
    {
        if (!completed)
            BanchoClient.SendRequest(RequestType.Osu_MatchComplete, null);
        Complete();
    }

    /// <summary>
    /// Every player of team failed (and the team has any player).
    /// </summary>
    internal static bool eks(SlotTeams team)
    {
        if (Players == null)
            return false;
        bool any = false;
        foreach (PlayerSlot2 slot in Players)
        {
            if (slot == null || slot.Team != team)
                continue;
            if (slot.Passed)
                return false;
            any = true;
        }
        return any;
    }

    /// <summary>
    /// Whether team won: the other team failed entirely while it did not, or it has the higher
    /// total.
    /// </summary>
    internal static bool TeamWon(SlotTeams team)
    {
        SlotTeams other = team == SlotTeams.Blue ? SlotTeams.Red : SlotTeams.Blue;
        if (eks(team))
            return false;
        if (eks(other))
            return true;
        return TeamScore(team) > TeamScore(other);
    }

    private static long TeamScore(SlotTeams team)
    {
        long total = 0;
        if (Players == null)
            return total;
        foreach (PlayerSlot2 slot in Players)
        {
            if (slot != null && slot.Team == team && slot.Passed)
                total += slot.Score;
        }
        return total;
    }

    /// <summary>
    /// A score frame of another player, from the server: shown on the scoreboard, also after the
    /// game (on the ranking screens).
    /// </summary>
    internal static void HandleScoreFrame(bScoreFrame frame)
    {
        if (current != null && !current.completed)
        {
            // A player whose frame says failed is marked so on the board once; the room state
            // may end the game for a team that failed.
            PlayerSlot2 entry = frame.id < current.PlayingSlots.Count ? current.PlayingSlots[frame.id] : null;
            bool newlyFailed = entry != null && entry.Passed && !frame.pass && frame.id != current.LocalSlotIndex;
            current.state.ApplyScoreFrame(frame);
            if (newlyFailed)
            {
                entry.Passed = false;
                current.state.ClearSlotText(frame.id);
            }
            return;
        }
        if (Players != null && frame.id < Players.Count && Players[frame.id] != null)
        {
            Players[frame.id].ApplyFrame(frame);
            ekj = true;
        }
    }

    /// <summary>
    /// The ranking screen closed: the match's game is over for the local user, who is back in the
    /// match's setup.
    /// </summary>
    internal static void Cleanup()
    {
        if (GameContext != null)
        {
            GameContext.Dispose();
            GameContext = null;
        }
        Players = null;
        LocalSlot = null;
        ekj = false;
        if (MultiplayerLobbyComponent.MatchState == MultiplayerState.Results || MultiplayerLobbyComponent.MatchState == MultiplayerState.Play)
            MultiplayerLobbyComponent.MatchState = CurrentLobby.Room != null ? MultiplayerState.Setup : MultiplayerState.Idle;
    }
}
