/*
 * Holds a SpriteManager3 as clock; Dispose suppresses finalization and then calls the virtual
 * ReleaseResources, whose base version disposes clock, while ResetClock makes it draw.
 */
using System;

internal abstract class ManagedResourceBase : System.IDisposable {
    internal virtual void ReleaseResources(bool disposing) {
        clock.Dispose();
    }
    internal virtual void OnReleasing() {

    }
    internal virtual void ResetClock() {
        clock.DrawSprites();
    }
    internal virtual void OnReset() {

    }

    public void Dispose() {
        System.GC.SuppressFinalize(this);
        ReleaseResources(false);
    }

    internal SpriteManager3 clock = new SpriteManager3();

    protected ManagedResourceBase() {
    }
}
