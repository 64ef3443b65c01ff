using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;

/// <summary>
/// The match setup screen (GameMode.MatchSetup): the slots of the match the local user is in, its
/// beatmap and mods, and buttons to start the match and to choose its beatmap and mods in song
/// selection (the host) and to leave it; a click on an open slot moves the local user there. The
/// static part is the state of that match, which the lobby, the chat and the match screens read
/// while any screen is up.
/// </summary>
internal class CurrentLobby : DrawableGameComponent
{
    private const int SlotCount = 8;

    /// <summary>
    /// The match the local user is in; null outside a match.
    /// </summary>
    internal static MatchCreateRequest Room;

    /// <summary>
    /// The match the create screen asked for, until the server answers.
    /// </summary>
    internal static MatchCreateRequest PendingMatch;

    /// <summary>
    /// True when the local user created the current match, false when they joined it.
    /// </summary>
    internal static bool IsMatchCreator;

    /// <summary>
    /// Set by a screen that hands the match back to the setup screen; cleared when it opens.
    /// </summary>
    internal static bool HaveFocus;

    /// <summary>
    /// Set when the local user left a match game before its end; cleared when the setup screen
    /// opens.
    /// </summary>
    internal static bool ReturnedFromGame;

    /// <summary>
    /// The colour of the local user's team in a team match, for the hit objects; TransparentWhite
    /// in a match without teams.
    /// </summary>
    internal static Color flh = Color.TransparentWhite;

    private SpriteManager3 spriteManager;
    private TextSprite titleText;
    private TextSprite beatmapText;
    private readonly TextSprite[] slotTexts = new TextSprite[SlotCount];
    private TextButton startButton;
    private MatchCreateRequest shownMatch;

    internal CurrentLobby(Game game)
        : base(game)
    {
    }

    /// <summary>
    /// True when the local user hosts the current match.
    /// </summary>
    internal static bool IsHost
    {
        get { return Room != null && Room.hostId == GameHost.LocalUser.UserId; }
    }

    /// <summary>
    /// The server sent the current match again (a player came, went or moved, or the settings
    /// changed).
    /// </summary>
    internal static void OnMatchUpdated(MatchCreateRequest match)
    {
        Room = match;
        flh = TeamColour(match);
        MatchEvents.OnMatchChanged();
    }

    /// <summary>
    /// The current match was disbanded: the local user is back in the lobby.
    /// </summary>
    internal static void OnMatchDisbanded()
    {
        Room = null;
        flh = Color.TransparentWhite;
        MultiplayerLobbyComponent.MatchState = MultiplayerState.Idle;
        MatchEvents.OnMatchChanged();
        if (GameHost.CurrentMode == GameMode.MatchSetup)
            GameHost.ChangeMode(GameMode.Lobby);
    }

    /// <summary>
    /// The server starts the current match: the match's game begins.
    /// </summary>
    internal static void StartGame(MatchCreateRequest match)
    {
        Room = match;
        flh = TeamColour(match);
        // Every player plays the match's beatmap (when it is in their library) with its mods.
        BeatmapEntry beatmap = BeatmapLibrary.FindBeatmapByHash(match.beatmapChecksum);
        if (beatmap != null)
            BeatmapLibrary.SelectedBeatmapEntry = beatmap;
        ModFlags.ActiveMods = match.activeMods;
        MultiplayerLobbyComponent.MatchState = MultiplayerState.Play;
        GameHost.ChangeMode(GameMode.Play);
    }

    /// <summary>
    /// Leaves the current match for the lobby.
    /// </summary>
    internal static void Leave()
    {
        if (Room != null)
            BanchoClient.SendRequest(RequestType.Osu_MatchPart, null);
        Room = null;
        flh = Color.TransparentWhite;
        MultiplayerLobbyComponent.MatchState = MultiplayerState.Idle;
        MatchEvents.OnMatchChanged();
        GameHost.ChangeMode(GameMode.Lobby);
    }

    /// <summary>
    /// The slot the local user holds in match, or -1.
    /// </summary>
    internal static int LocalSlot(bMatch match)
    {
        if (match == null)
            return -1;
        for (int i = 0; i < SlotCount; i++)
        {
            if (match.slotId[i] == GameHost.LocalUser.UserId && (match.slotStatus[i] & (SlotStatus.Open | SlotStatus.Locked)) == 0)
                return i;
        }
        return -1;
    }

    private static Color TeamColour(bMatch match)
    {
        int slot = LocalSlot(match);
        if (slot < 0 || match.matchTeamType == MatchTeamTypes.HeadToHead)
            return Color.TransparentWhite;
        switch (match.slotTeam[slot])
        {
            case SlotTeams.Blue:
                return new Color(56, 117, 255);
            case SlotTeams.Red:
                return new Color(255, 72, 72);
            default:
                return Color.TransparentWhite;
        }
    }

    public override void Initialize()
    {
        HaveFocus = false;
        ReturnedFromGame = false;
        PendingMatch = null;

        spriteManager = new SpriteManager3();
        titleText = new TextSprite(string.Empty, 24f, new Vector2(0f, 0f), 0.955f, true, Color.White);
        spriteManager.AddSprite(titleText);
        beatmapText = new TextSprite(string.Empty, 12f, new Vector2(4f, 28f), new Vector2(630f, 0f), 0.955f, true, new Color(255, 215, 109), false);
        spriteManager.AddSprite(beatmapText);

        for (int i = 0; i < SlotCount; i++)
        {
            TextSprite slot = new TextSprite(string.Empty, 14f, new Vector2(20f, 60f + i * 24f), new Vector2(400f, 20f), 0.95f, true, Color.White, false);
            slot.BackgroundColour = new Color(0, 0, 0, 100);
            slot.hasAnimations = true;
            slot.isActive = true;
            slot.Tag = i;
            slot.Completed += OnSlotClicked;
            slotTexts[i] = slot;
            spriteManager.AddSprite(slot);
        }

        startButton = new TextButton("Start game", new Vector2(440f, 60f), new Vector2(180f, 30f), 0.92f, new Color(99, 139, 228), OnStartClicked);
        spriteManager.AddSpriteList(startButton.Buttons);
        TextButton leaveButton = new TextButton("Leave match", new Vector2(440f, 100f), new Vector2(180f, 30f), 0.92f, new Color(235, 160, 62), OnLeaveClicked);
        spriteManager.AddSpriteList(leaveButton.Buttons);
        TextButton beatmapButton = new TextButton("Change beatmap", new Vector2(440f, 140f), new Vector2(180f, 30f), 0.92f, new Color(99, 139, 228), OnBeatmapClicked);
        spriteManager.AddSpriteList(beatmapButton.Buttons);

        // The host is back from song selection: the match takes the beatmap and mods chosen there.
        BeatmapEntry chosen = BeatmapLibrary.SelectedBeatmapEntry;
        if (IsHost && GameHost.PreviousMode == GameMode.SelectMulti && chosen != null &&
            (chosen.Hash != Room.beatmapChecksum || ModFlags.ActiveMods != Room.activeMods))
        {
            Room.beatmapName = chosen.Title;
            Room.beatmapChecksum = chosen.Hash;
            Room.beatmapId = chosen.BeatmapId;
            Room.activeMods = ModFlags.ActiveMods;
            BanchoClient.SendRequest(RequestType.Osu_MatchChangeSettings, Room);
        }

        MultiplayerLobbyComponent.MatchState = Room != null ? MultiplayerState.Setup : MultiplayerState.Idle;
        Refresh();
        base.Initialize();
    }

    public override void Update()
    {
        if (Room == null && GameHost.CurrentMode == GameMode.MatchSetup)
        {
            GameHost.ChangeMode(GameMode.Lobby);
            return;
        }
        if (Room != shownMatch)
            Refresh();
        base.Update();
    }

    public override void Draw()
    {
        spriteManager.DrawSprites();
        base.Draw();
    }

    protected override void Dispose(bool disposing)
    {
        if (spriteManager != null)
            spriteManager.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Shows the current match's name, beatmap and slots.
    /// </summary>
    private void Refresh()
    {
        shownMatch = Room;
        if (Room == null)
            return;

        titleText.Text = Room.gameName ?? string.Empty;
        beatmapText.Text = string.IsNullOrEmpty(Room.beatmapName) ? string.Empty : Room.beatmapName + (Room.activeMods != Mods.None ? " +" + Room.activeMods : string.Empty);
        for (int i = 0; i < SlotCount; i++)
        {
            SlotStatus status = Room.slotStatus[i];
            UserPanel player = Room.slots[i];
            string text;
            if ((status & SlotStatus.Locked) != 0)
                text = "Locked";
            else if ((status & SlotStatus.Open) != 0)
                text = "Open";
            else
            {
                text = (player != null ? player.Username : "?") + (Room.hostId == Room.slotId[i] ? " (host)" : string.Empty);
                if ((status & SlotStatus.Playing) != 0)
                    text += " - playing";
            }
            if (Room.matchTeamType != MatchTeamTypes.HeadToHead && Room.slotTeam[i] != SlotTeams.Neutral)
                text += " [" + Room.slotTeam[i] + "]";
            slotTexts[i].Text = (i + 1) + ". " + text;
            slotTexts[i].Colour = Room.slotId[i] == GameHost.LocalUser.UserId && (status & SlotStatus.Open) == 0 ? Color.YellowGreen : Color.White;
        }
        foreach (AnimatedSprite2 sprite in startButton.Buttons)
            sprite.Opacity = IsHost ? 1f : 0.3f;
    }

    private void OnSlotClicked(object sender, EventArgs e)
    {
        AnimatedSprite2 slot = sender as AnimatedSprite2;
        if (Room == null || slot == null || !(slot.Tag is int))
            return;
        int index = (int)slot.Tag;
        if ((Room.slotStatus[index] & SlotStatus.Open) != 0)
            BanchoClient.SendIntRequest(RequestType.Osu_MatchChangeSlot, index);
    }

    private void OnStartClicked(object sender, EventArgs e)
    {
        if (!IsHost)
        {
            NotificationManager.ShowMessage("Only the host can start the match.", 1500);
            return;
        }
        BanchoClient.SendRequest(RequestType.Osu_MatchStart, null);
    }

    private void OnBeatmapClicked(object sender, EventArgs e)
    {
        if (IsHost)
            GameHost.ChangeMode(GameMode.SelectMulti);
    }

    private void OnLeaveClicked(object sender, EventArgs e)
    {
        Leave();
    }
}
