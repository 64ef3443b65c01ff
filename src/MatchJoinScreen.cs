/*
 * Asks for a password before joining a protected match. It keeps the match passed to the
 * constructor and shows one password box. On Lobby or Enter it passes the match and the typed text
 * to MultiplayerLobbyComponent.TryJoinMatch and closes. An empty password gets an error instead,
 * and while MatchState is PendingJoin, both submit and Cancel do nothing. FadeInEntries must run
 * first, because it creates match_pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common.Bancho.Objects;

class MatchJoinScreen : ScoreListComponent
{
    private readonly bMatch match;
    private TextBox2 match_pass;

    private readonly List<AnimatedSprite2> passElements = new List<AnimatedSprite2>();

    internal MatchJoinScreen(bMatch match) : base("pass_prompt",true)
    {
        this.match = match;
    }

    internal override void FadeInEntries()
    {
        TextSprite pplayers = new TextSprite("menu-options", 16, new Vector2(30, 120), 0.92f, true, Color.White);
        entries.Add(pplayers);
        passElements.Add(pplayers);

        match_pass = new TextBox2("", 16, new Vector2(150, 120), 450, 0.92f);

        // Buttons start at y 180, below the password row at y 120.
        nextY = 180;
        entries.AddRange(match_pass.Sprites);

        AddButtonCore("Lobby", Color.LimeGreen, sizeChange, false);
        AddButtonCore("Cancel", Color.LightGray, delegate(object s, EventArgs e)
                                           {
                                               if (MultiplayerLobbyComponent.MatchState == MultiplayerState.PendingJoin) return;
                                               Close();
                                           }, false);
        base.FadeInEntries();

        // Blue-tinted backdrop with alpha 200.
        anchor.Colour = new Color(15, 59, 87, 200);
        match_pass.ReceiveAllKeys();
    }

    /// <summary>
    /// Submits the join; the name is kept as it stands.
    /// </summary>
    private void sizeChange(object s, EventArgs e)
    {
        if (MultiplayerLobbyComponent.MatchState == MultiplayerState.PendingJoin) return;

        if (match_pass.InputDisplay.Text.Length == 0)
        {
            NotificationManager.ShowErrorNotification("Please enter a passsword for the match!");
            return;
        }

        // The popup closes right after handing off, without waiting for the outcome of the join.
        MultiplayerLobbyComponent.TryJoinMatch(match, match_pass.InputDisplay.Text);
        Close();
    }


    protected override void Dispose(bool disposing)
    {
        match_pass.Dispose();
        base.Dispose(disposing);
    }

    internal override bool OnKeyDown(Keys k)
    {
        // Enter submits like the Lobby button, but only when the base handler returned true.
        if (!base.OnKeyDown(k)) return false;
        if (k == Keys.Enter)
            sizeChange(null, null);
        return true;
    }
}
