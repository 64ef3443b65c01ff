using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The song's progress as a pie beside the score: spokes from the centre light up clockwise from
/// the top. The lead-in fills it in green, the song in the given colour.
/// </summary>
internal class PieProgressOverlay : ProgressOverlayBase
{
    private const int SpokeCount = 48;
    private const float Radius = 8f;
    private static readonly Vector2 Centre = new Vector2(560f, 56f);
    private static readonly Color LeadInColour = new Color(146, 204, 24, 150);

    private readonly Color colour;
    private readonly List<AnimatedSprite2> spokes = new List<AnimatedSprite2>();

    internal PieProgressOverlay(SpriteManager3 layer, Color colour)
        : base(layer)
    {
        this.colour = colour;
        for (int i = 0; i < SpokeCount; i++)
        {
            AnimatedSprite2 spoke = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.CentreLeft, RestartTarget.Game, Centre, 0.94f, true, Color.TransparentWhite);
            spoke.Scale = new Vector2(Radius, 1.5f);
            // Angles start at the top and go clockwise.
            spoke.rotation = (float)(i * Math.PI * 2 / SpokeCount - Math.PI / 2);
            spokes.Add(spoke);
        }
        layer.AddSpriteList(spokes);
    }

    internal override void Draw()
    {
        float filled = Math.Abs(progress) * SpokeCount;
        Color fill = progress < 0 ? LeadInColour : colour;
        for (int i = 0; i < SpokeCount; i++)
        {
            spokes[i].Colour = fill;
            spokes[i].Opacity = i < filled ? fill.A / 255f : 0f;
        }
    }

    public override void Dispose()
    {
        layer.RemoveSpriteList(spokes);
        spokes.Clear();
    }
}
