using System;
using Microsoft.Xna.Framework;

/// <summary>
/// A rectangle with float coordinates: the box a sprite was last drawn in, or a clip area.
/// </summary>
internal struct FloatRectangle
{
    internal float X;

    internal float Y;

    internal float Width;

    internal float Height;

    internal FloatRectangle(float x, float y, float width, float height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    internal float Left
    {
        get { return X; }
    }

    internal float Right
    {
        get { return X + Width; }
    }

    internal float Top
    {
        get { return Y; }
    }

    internal float Bottom
    {
        get { return Y + Height; }
    }

    internal bool Contains(float x, float y)
    {
        return x >= X && x < X + Width && y >= Y && y < Y + Height;
    }

    internal bool Contains(Vector2 point)
    {
        return Contains(point.X, point.Y);
    }

    private bool Intersects(FloatRectangle other)
    {
        return other.X < X + Width && X < other.X + other.Width && other.Y < Y + Height && Y < other.Y + other.Height;
    }

    /// <summary>
    /// Whether a box, turned by rotation around the point origin away from its top-left corner,
    /// overlaps the clip area. A turned box is tested by the bounds of its four corners.
    /// </summary>
    internal static bool Intersects(float rotation, FloatRectangle box, FloatRectangle clip, Vector2 origin)
    {
        if (rotation == 0)
        {
            return box.Intersects(clip);
        }

        float pivotX = box.X + origin.X;
        float pivotY = box.Y + origin.Y;
        float cos = (float)Math.Cos(rotation);
        float sin = (float)Math.Sin(rotation);
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;

        for (int i = 0; i < 4; i++)
        {
            float cornerX = (i & 1) == 0 ? box.X : box.X + box.Width;
            float cornerY = (i & 2) == 0 ? box.Y : box.Y + box.Height;
            float dx = cornerX - pivotX;
            float dy = cornerY - pivotY;
            float x = pivotX + dx * cos - dy * sin;
            float y = pivotY + dx * sin + dy * cos;
            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
            maxX = Math.Max(maxX, x);
            maxY = Math.Max(maxY, y);
        }

        return new FloatRectangle(minX, minY, maxX - minX, maxY - minY).Intersects(clip);
    }
}
