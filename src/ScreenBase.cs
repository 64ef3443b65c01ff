/*
 * Abstract base for editor screens. The constructor keeps the host, the host's beatmap and a new
 * sprite manager for the subclass. Run calls OnStart, then the subclass's PrepareContent, then
 * ApplyTimeShift on the canvas. Pause and Resume switch IsRunning and the canvas alpha between 0
 * and 1, and Shutdown pauses a running screen before disposing its canvas. Most other virtual
 * members are empty hooks or return a fixed default for subclasses to override.
 */
using Microsoft.Xna.Framework.Input;

abstract class ScreenBase
{
    /// <summary>
    /// Only Resume and Pause set this here, and it starts false, so Shutdown calls Pause only if
    /// Resume ran at some point.
    /// </summary>
    internal bool IsRunning;
    internal BeatmapEditorHost Session;
    internal BeatmapData Timeline;
    internal SpriteManager3 Canvas;
    abstract internal void LoadContent();
    abstract internal void Update();
    abstract protected void PrepareContent();

    //Initializers
    internal ScreenBase(BeatmapEditorHost host)
    {
        Session = host;
        // The beatmap reference is read from the host once, at construction, and is not read again
        // by this class.
        Timeline = host.Beatmap;
        Canvas = new SpriteManager3();
    }

    //Methods
    internal void Run()
    {
        OnStart();
        PrepareContent();
        // Runs after PrepareContent, so sprites the subclass adds there already exist when the
        // time shift is applied.
        Canvas.ApplyTimeShift();
    }

    virtual protected void OnStart()
    {

    }

    virtual internal void Present()
    {
        Canvas.DrawSprites();
    }

    virtual internal void OnExit()
    {

    }

    virtual internal void OnDeactivate()
    {

    }

    virtual internal void OnGainFocus()
    {

    }

    virtual internal bool IsOverlay()
    {
        return false;
    }

    virtual internal void OnLoseFocus()
    {

    }

    virtual internal void OnResize()
    {

    }

    virtual internal bool OnKeyPressed(Keys key, bool first)
    {
        return false;
    }

    virtual internal void Resume()
    {
        IsRunning = true;
        Canvas.Alpha = 1;
    }

    virtual internal void Pause()
    {
        IsRunning = false;
        Canvas.Alpha = 0;
    }

    virtual internal void Shutdown()
    {
        // Pausing first resets IsRunning and sets the canvas alpha to 0 before the canvas is
        // disposed.
        if (IsRunning)
            Pause();
        Canvas.Dispose();
    }

    virtual internal void OnFrameStart()
    {

    }

    virtual internal bool AllowsInput()
    {
        return true;
    }

    virtual internal void OnFrameEnd()
    {

    }

    virtual internal void OnUnloadContent()
    {

    }

    virtual internal void OnRestart()
    {

    }

    virtual internal void OnSeek()
    {

    }

    virtual internal void OnSpeedChanged()
    {

    }

    virtual internal bool IsFinished()
    {
        return false;
    }

    virtual internal bool HasPendingChanges()
    {
        return false;
    }

    /// <summary>
    /// Copies what is selected, for a later paste (OnSeek).
    /// </summary>
    virtual internal void OnCopy()
    {

    }

    /// <summary>
    /// A press and release of a mouse button that no other handler took.
    /// </summary>
    virtual internal void OnClick()
    {

    }
}
