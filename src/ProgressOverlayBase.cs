using System;

/// <summary>
/// Shows how far the song has played. Progress runs from -1 to 0 before the first object (the
/// lead-in) and from 0 to 1 from the first object to the end of the last.
/// </summary>
internal abstract class ProgressOverlayBase : IDisposable
{
    protected readonly SpriteManager3 layer;

    protected float progress;

    protected ProgressOverlayBase(SpriteManager3 layer)
    {
        this.layer = layer;
    }

    internal void SetProgress(float value)
    {
        progress = value;
    }

    /// <summary>
    /// Brings the sprites up to the current progress; the play screen calls it before drawing.
    /// </summary>
    internal abstract void Draw();

    public abstract void Dispose();
}
