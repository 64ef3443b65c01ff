using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common.Bancho.Objects;

/// <summary>
/// Prompts for a room text. After closing, submittedText holds what was typed, or after Cancel
/// the name the dialog began with.
/// </summary>
class MatchSetupScreen : ScoreListComponent
{

    TextBox2 match_title;

    private readonly List<AnimatedSprite2> hostElements = new List<AnimatedSprite2>();

    internal string roomName;

    internal string submittedText;

    internal MatchSetupScreen(string name) : base(Module1.rz<string>(-1028974893), true)
    {
        // A null name becomes an empty string, so the text box always starts with a string.
        roomName = name == null ? "" : name;
    }

    internal override void FadeInEntries()
    {
        TextSprite pplayers = new TextSprite("menu-options", 16, new Vector2(30, 120), 0.92f, true, Color.White);
        entries.Add(pplayers);

        hostElements.Add(pplayers);

        match_title = new TextBox2(roomName, 16, new Vector2(150, 120), 450, 0.92f);

        nextY = 180;
        entries.AddRange(match_title.Sprites);

        AddButtonCore("OK", Color.LimeGreen, sizeChange, false);
        AddButtonCore("Cancel", Color.LightGray, delegate { match_title.Text = roomName; Close(); }, false);

        base.FadeInEntries();

        anchor.Colour = new Color(15,59,87,200);

        match_title.ReceiveAllKeys();
    }

    private void sizeChange(object s, EventArgs e)
    {
        Close();
    }

    internal override void Close()
    {
        // OK and Cancel both end here; Cancel has put the first name back in the box.
        submittedText = match_title.Text;
        base.Close();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    internal override bool OnKeyDown(Keys k)
    {
        if (!base.OnKeyDown(k)) return false;

        return true;
    }
}
