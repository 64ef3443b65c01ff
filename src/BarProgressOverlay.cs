/*
 * Puts a dark strip and a bar over it on the layer, at the spot and length the mode picks; Draw
 * stretches and colours the bar from progress, and Dispose takes both sprites off the layer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The song's progress as a thin bar: along the bottom of the screen, at the bottom right, or
/// under the score at the top right, as the progress setting says.
/// </summary>
internal class BarProgressOverlay : ProgressOverlayBase
{
    /// <summary>
    /// Negative progress counts as lead-in and draws the bar in this green.
    /// </summary>
    private static readonly Color LeadInColour = new Color(146, 204, 24, 180);
    private static readonly Color SongColour = new Color(255, 255, 255, 180);

    private readonly AnimatedSprite2 background;
    private readonly AnimatedSprite2 bar;
    /// <summary>
    /// The bar's full length: 100 units at either right-hand spot, the screen's width along the
    /// bottom.
    /// </summary>
    private readonly float width;

    internal BarProgressOverlay(SpriteManager3 layer, HudOverlayMode mode)
        : base(layer)
    {
        Vector2 position;
        switch (mode)
        {
            case HudOverlayMode.TopRight:
                position = new Vector2(540f, 48f);
                width = 100f;
                break;
            case HudOverlayMode.BottomRight:
                position = new Vector2(540f, 474f);
                width = 100f;
                break;
            default:
                position = new Vector2(0f, 476f);
                width = GameHost.ScreenWidth;
                break;
        }
        // Both sprites are the white pixel scaled to 4 units tall; the strip always spans the full
        // width.
        background = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, 0.93f, true, new Color(0, 0, 0, 100));
        background.Scale = new Vector2(width, 4f);
        bar = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, 0.94f, true, SongColour);
        // Empty until the first Draw.
        bar.Scale = new Vector2(0f, 4f);
        layer.AddSprite(background);
        layer.AddSprite(bar);
    }

    internal override void Draw()
    {
        bar.Colour = progress < 0 ? LeadInColour : SongColour;
        // For example, progress -0.25 with width 100 gives a green bar 25 units long; anything
        // beyond ±1 fills the whole width.
        bar.Scale = new Vector2(Math.Min(1f, Math.Abs(progress)) * width, 4f);
    }

    public override void Dispose()
    {
        layer.RemoveSprite(background);
        layer.RemoveSprite(bar);
    }
}
