/*
 * Shows a popup for creating a match, with a name, an optional password and a size. On Create,
 * whether from the button or Enter, it builds a MatchCreateRequest, stores it as
 * CurrentLobby.PendingMatch and sends it with BanchoClient. FadeInEntries must run before
 * sizeChange, OnKeyDown or Dispose, because it creates the text boxes, the toggle and the size
 * menu that they use. The password label and box are listed in passwordElements, so the toggle
 * fades them together; they start hidden. Setting MatchState to PendingCreate stops a second send
 * while a create is pending.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;

class MatchCreateScreen : ScoreListComponent
{
    TextBox2 match_name;
    TextBox2 match_pass;

    ToggleButton match_checkpass;
    ContextMenu match_size;

    /// <summary>
    /// Holds the password label and the password box sprites, which are visible only while
    /// match_checkpass is on.
    /// </summary>
    private List<AnimatedSprite2> passwordElements = new List<AnimatedSprite2>();

    internal MatchCreateScreen() : base(Module1.rz<string>(-1010592279), true)
    {
    }

    internal override void FadeInEntries()
    {

        TextSprite pplayers = new TextSprite("menu-options", 16, new Vector2(30, 100), 0.92f, true, Color.White);
        entries.Add(pplayers);

        // The starting name is the configured username plus a suffix; onNameChanged puts
        // DefaultText back whenever the box is emptied.
        match_name = new TextBox2(ConfigManager.Username + Module1.ry<string>(1950745722), 16, new Vector2(150, 100), 450, 0.92f);
        match_name.OnChange += onNameChanged;
        // Starts true; onNameChanged clears it the first time it is called with ub true.
        match_name.NotificationOnUpdateOnly = true;
        entries.AddRange(match_name.Sprites);

        match_checkpass = new ToggleButton("Password Protected Match", new Vector2(30, 130), 0.92f, false);
        match_checkpass.ValueChanged += delegate(object s, bool i) { if (i) passwordElements.ForEach(delegate(AnimatedSprite2 d) { d.FadeIn(50); }); else passwordElements.ForEach(delegate(AnimatedSprite2 d) { d.FadeOut(50); }); };
        entries.AddRange(match_checkpass.Items);

        TextSprite match_pass_label = new TextSprite("Password:", 16, new Vector2(30, 160), 0.92f, true, Color.White);

        entries.Add(match_pass_label);
        passwordElements.Add(match_pass_label);

        match_pass = new TextBox2("", 16, new Vector2(150, 160), 450, 0.92f);


        entries.AddRange(match_pass.Sprites);
        passwordElements.AddRange(match_pass.Sprites);


        TextSprite match_size_label = new TextSprite("Size:", 16, new Vector2(30, 190), 0.92f, true, Color.White);
        entries.Add(match_size_label);
        // Buttons added after this are laid out from y 250, below the size row at y 190.
        nextY = 250;

        AddButtonCore("Create", Color.LimeGreen, sizeChange, false);

        AddButtonCore("Cancel", Color.LightGray, delegate(object s, EventArgs e)
                                           {
                                               if (MultiplayerLobbyComponent.MatchState == MultiplayerState.PendingJoin) return;
                                               Close();
                                           }, false);

        match_size = new ContextMenu(null, "", new Vector2(150, 190), 200, 0.96f); // dropdown needs to be drawn over everything in the lower section of the popup.
        match_size.AddEntry("2", (object)2);
        match_size.AddEntry("3", (object)3);
        match_size.AddEntry("4", (object)4);
        match_size.AddEntry("5", (object)5);
        match_size.AddEntry("6", (object)6);
        match_size.AddEntry("7", (object)7);
        match_size.AddEntry("8", (object)8);
        // Makes eight slots the default; sizeChange casts PendingTarget to int, which works
        // because each entry's value is a boxed int.
        match_size.SetSelected(8, true);

        match_size.spriteManager = layer;
        entries.AddRange(match_size.Items);


        base.FadeInEntries();

        // Dark backdrop with alpha 200.
        anchor.Colour = new Color(0, 0, 0, 200);

        // Hides the password row at once (duration 0) because the toggle starts off; switching it
        // on fades the row in over 50.
        passwordElements.ForEach(delegate(AnimatedSprite2 s) { s.FadeOut(0); });
    }
    /// <summary>
    /// A cleared name box falls back to the default text, so the request is not built from an empty
    /// name typed here.
    /// </summary>
    private void onNameChanged(TextBox2 tb, bool ub)
    {
        if (match_name.InputDisplay.Text.Length == 0)
        {
            match_name.InputDisplay.Text = match_name.DefaultText;
        }

        if (ub)
            match_name.NotificationOnUpdateOnly = false;
    }

    /// <summary>
    /// Handles Create; the name is kept as it stands.
    /// </summary>
    private void sizeChange(object s, EventArgs e)
    {
        // Ignores the action while a create is pending, so repeated clicks or Enter presses do not
        // send duplicates.
        if (MultiplayerLobbyComponent.MatchState == MultiplayerState.PendingCreate) return;

        // A protected match needs a non-empty password; with the toggle off, the password is sent
        // as null whatever the box holds.
        if (match_checkpass.IsOn && match_pass.InputDisplay.Text.Length == 0)
        {
            NotificationManager.ShowErrorNotification("Please enter a passsword for the match!");
            return;
        }

        NotificationManager.ShowMessage("Creating...", 1600);

        // Set before sending so the guard above blocks a second request.
        MultiplayerLobbyComponent.MatchState = MultiplayerState.PendingCreate;

        // Mode, scoring, team type and mods are fixed; name, password and size come from the form,
        // the beatmap from the library selection, and the host from the local user.
        var q = new MatchCreateRequest(
            osu_common.MatchTypes.Standard,
            osu_common.MatchScoringTypes.Score,
            osu_common.MatchTeamTypes.HeadToHead,
            osu_common.PlayModes.Osu,
            match_name.InputDisplay.Text,
            match_checkpass.IsOn ? match_pass.InputDisplay.Text : null,
            (int)match_size.PendingTarget,
            BeatmapLibrary.SelectedBeatmapEntry.Title,
            BeatmapLibrary.SelectedBeatmapEntry.Hash,
            BeatmapLibrary.SelectedBeatmapEntry.BeatmapId,
            osu_common.Mods.None,
            GameHost.LocalUser.UserId);

        CurrentLobby.PendingMatch = q;

        BanchoClient.SendRequest(RequestType.Osu_MatchCreate, q);

    }

    protected override void Dispose(bool disposing)
    {
        // These fields are set only in FadeInEntries, so disposing before it runs would hit null.
        match_name.Dispose();
        match_pass.Dispose();
        base.Dispose(disposing);
    }

    internal override bool OnKeyDown(Keys k)
    {
        // Keys go no further when the base handler returns false; otherwise Enter acts like
        // Create.
        if (!base.OnKeyDown(k)) return false;
        if (k == Keys.Enter)
            sizeChange(null, null);
        return true;
    }
}
