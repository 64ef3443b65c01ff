using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

/// <summary>
/// One change of a sprite property between two times: a float (fade, scale, rotation, one axis),
/// a vector (movement, vector scale) or a colour. Transformations sort by their start time.
/// </summary>
internal class Transformation : IComparable<Transformation>
{
    internal TransformationType Type;

    internal float StartFloat;

    internal float EndFloat;

    internal Vector2 StartVector;

    internal Vector2 EndVector;

    internal Color StartColour;

    internal Color EndColour;

    internal int StartTime;

    internal int EndTime;

    internal FadeDirection Easing;

    /// <summary>
    /// A looping transformation runs again LoopDelay ms after it ends, while its sprite has
    /// isLooping set.
    /// </summary>
    internal bool Loop;

    internal int LoopDelay;

    /// <summary>
    /// A marker number that sprites use to find their own transformations again.
    /// </summary>
    internal int TagNumeric;

    /// <summary>
    /// Set on transformations made by a trigger, so the sprite can drop and rebuild them.
    /// </summary>
    internal bool FromTrigger;

    internal Transformation()
    {
    }

    internal Transformation(TransformationType type, float startFloat, float endFloat, int startTime, int endTime)
        : this(type, startFloat, endFloat, startTime, endTime, FadeDirection.None)
    {
    }

    internal Transformation(TransformationType type, float startFloat, float endFloat, int startTime, int endTime, FadeDirection easing)
    {
        Type = type;
        StartFloat = startFloat;
        EndFloat = endFloat;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal Transformation(TransformationType type, Vector2 startVector, Vector2 endVector, int startTime, int endTime)
        : this(type, startVector, endVector, startTime, endTime, FadeDirection.None)
    {
    }

    internal Transformation(TransformationType type, Vector2 startVector, Vector2 endVector, int startTime, int endTime, FadeDirection easing)
    {
        Type = type;
        StartVector = startVector;
        EndVector = endVector;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal Transformation(Vector2 startVector, Vector2 endVector, int startTime, int endTime)
        : this(TransformationType.Movement, startVector, endVector, startTime, endTime, FadeDirection.None)
    {
    }

    internal Transformation(Vector2 startVector, Vector2 endVector, int startTime, int endTime, FadeDirection easing)
        : this(TransformationType.Movement, startVector, endVector, startTime, endTime, easing)
    {
    }

    internal Transformation(Color startColour, Color endColour, int startTime, int endTime)
        : this(startColour, endColour, startTime, endTime, FadeDirection.None)
    {
    }

    internal Transformation(Color startColour, Color endColour, int startTime, int endTime, FadeDirection easing)
    {
        Type = TransformationType.Colour;
        StartColour = startColour;
        EndColour = endColour;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal int Duration
    {
        get { return EndTime - StartTime; }
    }

    internal Transformation Clone()
    {
        return (Transformation)MemberwiseClone();
    }

    public int CompareTo(Transformation other)
    {
        return StartTime.CompareTo(other.StartTime);
    }
}
