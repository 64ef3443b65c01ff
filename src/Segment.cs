using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A straight piece of a drawn path (a slider's body, a trail).
/// </summary>
internal class Segment
{
    internal Vector2 StartPosition;

    internal Vector2 EndPosition;

    /// <summary>
    /// Marks the last piece of a curve part: pieces are never merged across it.
    /// </summary>
    internal bool ForceEnd;

    /// <summary>
    /// The piece was cut from a straight line rather than sampled from a curve.
    /// </summary>
    internal bool IsStraight;

    internal float Depth;

    /// <summary>
    /// The colour this piece is drawn in; the default (all zero) leaves the renderer's colour.
    /// </summary>
    internal Color ColourOuter;

    /// <summary>
    /// Distance from StartPosition to EndPosition, as of the last Recalculate.
    /// </summary>
    internal float LineLength;

    /// <summary>
    /// Direction from StartPosition to EndPosition in radians (atan2), as of the last Recalculate.
    /// </summary>
    internal float AbsoluteAngleStart;

    internal Segment(Vector2 start, Vector2 end)
    {
        StartPosition = start;
        EndPosition = end;
        Recalculate();
    }

    internal Segment(Vector2 start, Vector2 end, float depth, Color colour)
        : this(start, end)
    {
        Depth = depth;
        ColourOuter = colour;
    }

    /// <summary>
    /// Updates length and angle after StartPosition or EndPosition changed.
    /// </summary>
    internal void Recalculate()
    {
        Vector2 delta = EndPosition - StartPosition;
        LineLength = delta.Length();
        AbsoluteAngleStart = (float)Math.Atan2(delta.Y, delta.X);
    }

    /// <summary>
    /// Rotation by the piece's angle, without translation.
    /// </summary>
    internal Matrix UnitRotationMatrix
    {
        get { return Matrix.CreateRotationZ(AbsoluteAngleStart); }
    }

    /// <summary>
    /// Places a shape drawn along the +X axis from the origin onto this piece: rotated by the
    /// piece's angle and moved to StartPosition.
    /// </summary>
    internal Matrix CalculateVectorTransformation()
    {
        return Matrix.CreateRotationZ(AbsoluteAngleStart) * Matrix.CreateTranslation(StartPosition.X, StartPosition.Y, 0);
    }

    /// <summary>
    /// Like CalculateVectorTransformation, but moved to EndPosition (where the end cap goes).
    /// </summary>
    internal Matrix cej()
    {
        return Matrix.CreateRotationZ(AbsoluteAngleStart) * Matrix.CreateTranslation(EndPosition.X, EndPosition.Y, 0);
    }
}
