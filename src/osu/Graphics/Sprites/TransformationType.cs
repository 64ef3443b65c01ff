using System;

namespace osu.Graphics.Sprites
{
    /// <summary>
    /// What a transformation changes. Movement covers both axes, so a test against Movement with
    /// (type &amp; Movement) also matches MovementX and MovementY.
    /// </summary>
    [Flags]
    internal enum TransformationType
    {
        None = 0,
        MovementX = 1,
        MovementY = 2,
        Movement = MovementX | MovementY,
        Fade = 4,
        Scale = 8,
        VectorScale = 16,
        Rotation = 32,
        Colour = 64,
        ParameterFlipHorizontal = 128,
        ParameterFlipVertical = 256,
        ParameterAdditive = 512
    }
}
