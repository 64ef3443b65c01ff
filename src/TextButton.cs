/*
 * Builds a clickable button from three sprites, two end pieces and a middle piece stretched
 * between them, plus a centred text label, all kept in Buttons. Each of the three sprites routes
 * its Completed, Reset and Updated events to the same handlers. So acting on any piece raises
 * Activated, brightens all three to the light colour, or fades them back to the dark one. The two
 * colours come from SetBaseColor, which the constructor calls before Buttons exists. The
 * rightToLeft flag mirrors the layout by sending horizontal offsets leftward from the position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

internal partial class TextButton
{
    /// <summary>
    /// Holds the first end piece, the far end piece, the middle piece and the label, in that order;
    /// the handlers and SetBaseColor reach the first three by index.
    /// </summary>
    internal List<AnimatedSprite2> Buttons;
    /// <summary>
    /// Light is the base colour, shown while highlighted; dark is each channel lowered by 20 and is
    /// the resting colour.
    /// </summary>
    private Color textColourLight, textColourDark;
    internal TextSprite label;

    internal event EventHandler Activated;

    /// <summary>
    /// Defaults to skin textures and left-to-right layout.
    /// </summary>
    internal TextButton(string title, Vector2 position, Vector2 size, float depth, Color col, EventHandler clickAction) : this(title, position, size, depth, col, clickAction, true)
    {
    }

    internal TextButton(string title, Vector2 position, Vector2 size, float depth, Color col, EventHandler clickAction, bool fromSkin) : this(title, position, size, depth, col, clickAction, fromSkin, false)
    {
    }

    internal TextButton(string title, Vector2 position, Vector2 size, float depth, Color col, EventHandler clickAction, bool fromSkin, bool rightToLeft)
    {
        SetBaseColor(col);
        if (clickAction != null)
            Activated += clickAction;

        Buttons = new List<AnimatedSprite2>();

        int multiplier = rightToLeft ? -1 : 1;

        // Font size follows the height: a height of 36 gives 14 * 36 / 18 = 28, halved to 14 when
        // the title has a line break after its first character; a break at index 0 does not halve
        // it.
        label = new TextSprite(title, 14 * size.Y / 18 / (title.IndexOf('\n') > 0 ? 2 : 1), position, depth + 0.002f, true, Color.White);
        if (rightToLeft)
            label.LayoutMode = FieldType.StandardNoScaleSnapRight;
        label.Anchor = Anchor.Centre;

        float textWidth = label.GetInitialOffset().X;
        // A title wider than the requested width widens the button, so the pieces are placed
        // around the real text width.
        if (textWidth > size.X)
            size.X = textWidth;

        // Shifts the label by half the size so its centre anchor lands in the middle of the
        // button; right-to-left, the horizontal shift goes left.
        label.InitialPosition += new Vector2(size.X * multiplier, size.Y) / 2;
        label.Position = label.InitialPosition;
        label.UpdateOrigin();

        FieldType field = rightToLeft ? FieldType.StandardNoScaleSnapRight : FieldType.Standard;

        AnimatedSprite2 t = new AnimatedSprite2(fromSkin ? SkinManager.LoadTexture(Module1.sa<string>(433318561), true, false, true, SkinSource.Osu | SkinSource.Skin) : SkinManager.LoadTexture(Module1.rw<string>(-365601336)), field, Anchor.TopLeft, RestartTarget.Game, position, depth, true, textColourDark, this);

        // Scales the piece so its layout height times 0.625 matches the button height: a layout
        // height of 48 gives 30, so a button height of 30 yields scale 1.
        t.scaleValue = size.Y / (t.layoutHeight * 0.625f);
        t.hasAnimations = true;

        t.Completed += click;
        t.Reset += highlightButton;
        t.Updated += revert;

        Buttons.Add(t);

        // Drawn width of one end piece, reused to place the far end and the middle.
        float edgeWidth = Buttons[0].layoutWidth * 0.625f * Buttons[0].scaleValue;

        // The far end starts edgeWidth before the right edge: width 200 and edgeWidth 20 put it
        // 180 right of the position, or 180 left in right-to-left mode.
        t = new AnimatedSprite2(fromSkin ? SkinManager.LoadTexture(Module1.rw<string>(585574724), true, false, true, SkinSource.Osu | SkinSource.Skin) : SkinManager.LoadTexture(Module1.rz<string>(-1473905482)), field, Anchor.TopLeft, RestartTarget.Game, position + multiplier * new Vector2(size.X - edgeWidth, 0), depth, true, textColourDark, this);

        t.scaleValue = size.Y / (t.layoutHeight * 0.625f);
        t.hasAnimations = true;

        t.Completed += click;
        t.Reset += highlightButton;
        t.Updated += revert;

        Buttons.Add(t);

        // The middle starts just after the first end, at a depth between the end pieces and the
        // label.
        t = new AnimatedSprite2(fromSkin ? SkinManager.LoadTexture(Module1.ry<string>(-778545083), true, false, true, SkinSource.Osu | SkinSource.Skin) : SkinManager.LoadTexture(Module1.rx<string>(-1937618902)), field, Anchor.TopLeft, RestartTarget.Game, position + multiplier * new Vector2(edgeWidth, 0), depth + 0.001f, true, textColourDark, this);

        t.isCulledOnScreen = true;
        t.hasAnimations = true;

        t.Completed += click;
        t.Reset += highlightButton;
        t.Updated += revert;

        // Stretches the middle across the gap between the ends: width 200 and edgeWidth 20 leave
        // 160, divided by the texture width and multiplied by 1.6; its vertical scale copies the
        // far end. Without a texture its scale is left as it was.
        if (t.Texture != null)
            t.Scale = new Vector2((size.X - edgeWidth * 2) / t.Texture.Width * 1.6f, Buttons[1].scaleValue);

        Buttons.Add(t);

        // The label joins the list for fading but gets no event handlers, so only the three
        // sprites react.
        Buttons.Add(label);
    }

    private void click(object sender, EventArgs e)
    {
        if (Activated != null)
            Activated(this, e);
    }

    private void highlightButton(object sender, EventArgs e)
    {
        Buttons[0].ChangeColour(textColourLight, 50, true);
        Buttons[1].ChangeColour(textColourLight, 50, true);
        Buttons[2].ChangeColour(textColourLight, 50, true);
    }

    private void revert(object sender, EventArgs e)
    {
        // Leaves the colour alone while any of the three pieces reports IsFinished.
        if (Buttons[0].IsFinished || Buttons[1].IsFinished || Buttons[2].IsFinished) return;

        Buttons[0].FadeColourTo(textColourDark, 50);
        Buttons[1].FadeColourTo(textColourDark, 50);
        Buttons[2].FadeColourTo(textColourDark, 50);
    }

    public void DisableAll()
    {
        // Clears hasAnimations on every entry, label included, while fading it out over 50.
        Buttons.ForEach(b =>
        {
            b.hasAnimations = false;
            b.FadeOut(50);
        });
    }

    public void EnableAll()
    {
        Buttons.ForEach(b =>
        {
            b.hasAnimations = true;
            b.FadeIn(50);
        });
    }

    public void SetBaseColor(Color col)
    {
        textColourLight = col;

        // Channels are lowered by 20 and clamped at zero: (100, 10, 255) becomes (80, 0, 235).
        textColourDark = new Color(
            (byte)Math.Max(0, textColourLight.R - 20),
            (byte)Math.Max(0, textColourLight.G - 20),
            (byte)Math.Max(0, textColourLight.B - 20));

        // Buttons is still null when the constructor calls this, so only later calls recolour the
        // pieces.
        if (Buttons != null && Buttons.Count >= 3)
        {
            Buttons[0].Colour = textColourDark;
            Buttons[1].Colour = textColourDark;
            Buttons[2].Colour = textColourDark;
        }
    }
}
