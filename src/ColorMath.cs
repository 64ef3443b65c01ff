using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Colour arithmetic. Lighten and Darken keep the alpha of the colour they are given.
/// </summary>
internal static class ColorMath
{
    /// <summary>
    /// Moves each channel the given fraction of the way to white: 0.5 turns 100 into 178.
    /// </summary>
    internal static Color Lighten(Color colour, float amount)
    {
        amount = MathHelper.Clamp(amount, 0, 1);
        return new Color((byte)(colour.R + (255 - colour.R) * amount), (byte)(colour.G + (255 - colour.G) * amount), (byte)(colour.B + (255 - colour.B) * amount), colour.A);
    }

    /// <summary>
    /// Moves each channel the given fraction of the way to black: 0.1 turns 200 into 180.
    /// </summary>
    internal static Color Darken(Color colour, float amount)
    {
        amount = MathHelper.Clamp(amount, 0, 1);
        return new Color((byte)(colour.R * (1 - amount)), (byte)(colour.G * (1 - amount)), (byte)(colour.B * (1 - amount)), colour.A);
    }

    /// <summary>
    /// The colour the given fraction of the way from first to second, alpha included.
    /// </summary>
    internal static Color Blend(Color first, Color second, float amount)
    {
        return new Color((byte)MathHelper.Lerp(first.R, second.R, amount), (byte)MathHelper.Lerp(first.G, second.G, amount), (byte)MathHelper.Lerp(first.B, second.B, amount), (byte)MathHelper.Lerp(first.A, second.A, amount));
    }

    internal static System.Drawing.Color Blend(System.Drawing.Color first, System.Drawing.Color second, float amount)
    {
        return System.Drawing.Color.FromArgb((int)MathHelper.Lerp(first.A, second.A, amount), (int)MathHelper.Lerp(first.R, second.R, amount), (int)MathHelper.Lerp(first.G, second.G, amount), (int)MathHelper.Lerp(first.B, second.B, amount));
    }
}
