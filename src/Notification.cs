using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

/// <summary>
/// A message in a coloured panel at the bottom right of the screen, shown by NotificationManager
/// for Duration milliseconds. A click hides it at once.
/// </summary>
internal class Notification
{
    private const float PanelWidth = 200f;

    private const float Margin = 5f;

    internal readonly string Text;

    internal readonly int Duration;

    internal readonly Color Colour;

    /// <summary>
    /// When the panel was made; 0 until then.
    /// </summary>
    internal int StartTime;

    internal readonly List<AnimatedSprite2> Sprites = new List<AnimatedSprite2>();

    internal Notification(string text, int duration, Color colour)
    {
        Text = text ?? string.Empty;
        Duration = duration;
        Colour = colour;
    }

    /// <summary>
    /// Makes the panel, fading in now and out after Duration, and returns its height.
    /// </summary>
    internal float PrepareSprites()
    {
        StartTime = GameHost.Time;

        TextSprite panel = new TextSprite(Text, 12f, Vector2.Zero, new Vector2(PanelWidth, 0f), 0.99f, true, Color.White, false);
        panel.BackgroundColour = new Color(Colour.R, Colour.G, Colour.B, 220);
        panel.BorderColour = Color.White;
        panel.BorderWidth = 1;
        float height = panel.GetInitialOffset().Y;
        panel.Position = new Vector2(GameHost.WindowWidth - PanelWidth - Margin, 480f - height - Margin);
        panel.InitialPosition = panel.Position;
        panel.Tag = Module1.ry<string>(-486037227);
        panel.hasAnimations = true;
        panel.isActive = true;
        panel.Completed += NotificationManager.OnSpriteFadedOut;
        panel.Opacity = 0f;
        panel.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, StartTime, StartTime + 200));
        panel.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, StartTime + Duration, StartTime + Duration + 300));
        Sprites.Add(panel);
        return height;
    }
}
