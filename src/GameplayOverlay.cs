/*
 * Shows a text overlay with play statistics during gameplay and maps a few keys to test and editor
 * actions. Initialize stacks three text sprites on the background layer and turns on pixel
 * counting for the camera's foreground and overlay layers. Update refreshes the clock and pixel
 * line every frame while the host is active, and rebuilds the judgement line only when a later 200
 * ms step is reached. OnHitRecorded feeds the timing figures that Update shows, and Dispose passes
 * the bookmark flag set by HandleKeyPress on to BeatmapData.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;

internal class GameplayOverlay : GameplayComponent
{
    /// <summary>
    /// Set when B adds a bookmark; Dispose raises BeatmapData.BookmarksChanged once from it instead
    /// of on every key press.
    /// </summary>
    private bool bookmarksChanged;

    /// <summary>
    /// Hits recorded more than 20 ms from their object's StartTime; Update divides it by
    /// judgedCount to show a percentage, e.g. 3 of 40 gives 7.5.
    /// </summary>
    private int offTimingCount;

    /// <summary>
    /// Exponential moving average of current time minus StartTime in ms; its sign picks which of
    /// two strings Update appends.
    /// </summary>
    private double averageOffset;

    /// <summary>
    /// Starts at 0 and after n hits equals 1 - 0.95^n, snapped to 1 above 0.99. Dividing
    /// averageOffset by it removes the pull toward the starting 0, e.g. one hit at +40 ms gives 2 /
    /// 0.05 = 40.
    /// </summary>
    private double averageWeight;

    /// <summary>
    /// Clock time divided by 200 at the last infoText rebuild; -1 forces the first rebuild.
    /// </summary>
    private int lastUpdateTick = -1;

    private TextSprite statsText;

    private TextSprite infoText;

    private TextSprite beatmapText;

    /// <summary>
    /// Count50 and Count100 are only formatted into beatmapText once, in Initialize.
    /// </summary>
    internal int Count100;

    internal int Count50;

    /// <summary>
    /// Hits seen by OnHitRecorded; the zero check in Update keeps the percentage at 0 before the
    /// first hit.
    /// </summary>
    internal int judgedCount;

    [MethodImpl (MethodImplOptions.NoInlining)]
    public override void Update()
    {
        // The early return also skips base.Update, so the base component does no per-frame work on
        // a beatmap without objects.
        if (Beatmap.HitObjectCount == 0)
        {
            return;
        }

        // Pixels counted on the two layers, scaled down by SpriteRatio squared and a fixed
        // divisor; above 5.0 the stats line turns red and bold.
        double num = (double) (Camera.ForegroundLayer.PixelCount + Camera.OverlayLayer.PixelCount) / (double) (GameHost.SpriteRatio * GameHost.SpriteRatio) / 786432.0;
        if (GameHost.IsActive2)
        {
            statsText.TextColour = ((num > 5.0) ?
                                          Color.Red : Color.White);
            statsText.TextBold = (num > 5.0);
            // Splits the clock into minutes, seconds and hundredths, e.g. 83456 ms gives 1, 23 and
            // 45.
            statsText.Text = string.Format (Module1.rw<string> (-1853587721), new object[]
            {
                Clock<int>.Read (AudioEngine.CurrentTime) / 1000 / 60,
                Clock<int>.Read (AudioEngine.CurrentTime) % 60000 / 1000,
                Clock<int>.Read (AudioEngine.CurrentTime) % 1000 / 10,
                num
            });
        }

        // Later rebuilds need the current object to have ended over 200 ms ago and the clock to be
        // in a later 200 ms step, so the line is not rebuilt every frame or while an object is in
        // play.
        if (this.lastUpdateTick == -1 || (Beatmap.currentHitObject >= 0 && (Clock<int>.Read (AudioEngine.CurrentTime) - Beatmap.HitObjects[Beatmap.currentHitObject].EndTime) > 200 && Clock<int>.Read (AudioEngine.CurrentTime) / 200 > this.lastUpdateTick))
        {
            this.lastUpdateTick = Clock<int>.Read (AudioEngine.CurrentTime) / 200;
            // The mania format also takes CountGeki and CountKatu; the last three arguments are
            // the same in both branches.
            if (GameplayComponent.PlayMode2 == PlayModes.OsuMania)
            {
                infoText.Text = string.Format (Module1.rx<string> (1593314661), new object[]
                {
                    GameplayComponent.ActiveMods.CountGeki,
                    GameplayComponent.ActiveMods.Count300,
                    GameplayComponent.ActiveMods.CountKatu,
                    GameplayComponent.ActiveMods.Count100,
                    GameplayComponent.ActiveMods.Count50,
                    GameplayComponent.ActiveMods.CountMiss,
                    (this.judgedCount > 0) ?
                        ((float) this.offTimingCount / (float) this.judgedCount * 100f) :
                        0f,
                    (this.averageWeight > 0.0) ?
                        ((int) Math.Abs (this.averageOffset / this.averageWeight)) :
                        0,
                    (this.averageOffset < 0.0) ?
                        Module1.sa<string> (1357763806) :
                        Module1.sa<string> (581099352)
                });
            }
            else
            {
                infoText.Text = string.Format (Module1.sa<string> (-1574155229), new object[]
                {
                    GameplayComponent.ActiveMods.Count300,
                    GameplayComponent.ActiveMods.Count100,
                    GameplayComponent.ActiveMods.Count50,
                    GameplayComponent.ActiveMods.CountMiss,
                    (this.judgedCount > 0) ?
                        ((float) this.offTimingCount / (float) this.judgedCount * 100f) :
                        0f,
                    (this.averageWeight > 0.0) ?
                        ((int) Math.Abs (this.averageOffset / this.averageWeight)) :
                        0,
                    (this.averageOffset < 0.0) ?
                        Module1.rz<string> (976284625) :
                        Module1.sa<string> (581099352)
                });
            }
        }

        base.Update ();
    }

    protected override void Dispose(bool a)
    {
        if (this.bookmarksChanged)
        {
            BeatmapData.BookmarksChanged = true;
        }

        // Replay mode toggled with A is switched off so it does not carry over past this overlay.
        InputState.ReplayMode = false;
        base.Dispose (a);
    }

    [MethodImpl (MethodImplOptions.NoInlining)]
    protected override void HandleKeyPress(object a, Keys b)
   {
       // The base handler runs first for every key, including those not handled below.
       base.HandleKeyPress (a, b);
        switch (b)
       {
       case Keys.A:
            {
                // A only acts in test mode and only before the last object's EndTime.
                if (!GameHost.IsTestMode || Clock<int>.Read (AudioEngine.CurrentTime) >= Beatmap.HitObjects[Beatmap.HitObjectCount - 1].EndTime)
                {
                    return;
                }

                InputState.ReplayMode = !InputState.ReplayMode;
                if (InputState.ReplayMode)
                {
                    // Moves to the first frame at or after the current time, then steps back two
                    // frames, clamped at 0, so playback picks up slightly before now.
                    while (InputState.ReplayScore.ReplayFrames[InputState.ReplayFrameIndex].time < Clock<int>.Read (AudioEngine.CurrentTime))
                    {
                        InputState.ReplayFrameIndex++;
                    }

                    InputState.ReplayFrameIndex -= 2;
                    if (InputState.ReplayFrameIndex < 0)
                    {
                        InputState.ReplayFrameIndex = 0;
                    }

                    // Marks objects that already ended as finished, stopping at the first one that
                    // has not, so any later object is left as it was even if it ended earlier.
                    foreach (HitObject h in Beatmap.HitObjects)
                    {
                        if (h.EndTime >= Clock<int>.Read (AudioEngine.CurrentTime))
                        {
                            break;
                        }

                        h.isHitFinished = true;
                    }
                }

                NotificationManager.ShowMessage (Module1.rx<string> (-1652013527) + (InputState.ReplayMode ?
                                                            Module1.ry<string> (1940479837) :
                                                            Module1.rz<string> (-1205864599)), 2000);
                return;
            }
       case Keys.B:
               BeatmapData.Bookmarks.Add (Clock<int>.Read (AudioEngine.CurrentTime));
               NotificationManager.ShowMessage (Module1.rz<string> (-514743958), 1000);
               this.bookmarksChanged = true;
               return;
       case Keys.F1:
               GameHost.ChangeMode (GameMode.Edit);
               return;
       case Keys.F2:
               // F2 differs from F1 only by storing the current time in ResumeTime before
               // switching to the editor.
               GameHost.ResumeTime = Clock<int>.Read (AudioEngine.CurrentTime);
               GameHost.ChangeMode (GameMode.Edit);
               return;
       }
   }

   [MethodImpl (MethodImplOptions.NoInlining)]
   public override void Initialize()
   {
       base.Initialize ();
       this.statsText = new TextSprite (Module1.rw<string> (1748009907), 10f, new Vector2 (1f, 44f), Vector2.Zero, 1f, true, Color.White, true)
        {
            Multiline = false,
            ClipToBounds = false,
            bwo = true
        };
        BackgroundLayer.AddSprite (this.statsText);
        // i is the stats text height scaled by WindowRatio. infoText starts just below
        // it, and beatmapText sits i * 9 + 6 below infoText.
        int i = (int) (this.statsText.MeasureText ().Y * 1f / GameHost.WindowRatio);
        this.infoText = new TextSprite ("", 10f, new Vector2 (1f,
            (float) (50 + i)), Vector2.Zero, 1f, true, Color.White,
            true)
        {
            Multiline = false,
            ClipToBounds = false,
            bwo = true
        };
        BackgroundLayer.AddSprite (this.infoText);
        // With a measured height of 12 and WindowRatio 1, i is 12, infoText sits at y 62 and
        // beatmapText at 62 + 108 + 6 = 176.
        this.beatmapText = new TextSprite ("", 10f, new Vector2 (1f,
            this.infoText.Position.Y + (float) (i * 9) + 6f), Vector2.Zero, 1f,
            true, new Color ((byte) 231, (byte) 255, (byte) 208),
            true)
        {
            Multiline = false,
            ClipToBounds = false,
            bwo = true
        };
        BackgroundLayer.AddSprite (this.beatmapText);
        this.beatmapText.Text = string.Format (Module1.rx<string> (1289272920), new object[]
        {
            BeatmapLibrary.SelectedBeatmapEntry.pRAkfOLRb8ptwcCeN4HGxZU,
            this.Count50,
            this.Count100,
            BeatmapLibrary.SelectedBeatmapEntry.StarDifficulty
        });
        // IsCursorHidden takes the active timing point's kiai flag; with no timing point it keeps
        // its previous value.
        TimingPoint rn = AudioEngine.ActiveTimingPoint;
        if (rn != null)
        {
            GameplayComponent.IsCursorHidden = rn.KiaiMode;
        }

        if (GameplayComponent.IsCursorHidden)
        {
            Health.OnIntroStart (GameplayComponent.IsCursorHidden);
        }

        // Pixel counting enabled here supplies the PixelCount values Update reads.
        if (this.Camera != null)
        {
            this.Camera.ForegroundLayer.CountPixels = true;
            this.Camera.OverlayLayer.CountPixels = true;
        }
    }

    internal override void OnHitRecorded(HitObject a)
    {
        // Measured when the hit is recorded, so early and late hits both count once they are more
        // than 20 ms away.
        int num = Math.Abs (Clock<int>.Read (AudioEngine.CurrentTime) - a.StartTime);
        if (num > 20)
        {
            this.offTimingCount += 1;
        }

        // Each hit moves the average 5% toward its own offset.
        this.averageOffset = (0.95 * this.averageOffset) + (0.05 *
                                                                (double)
                                                                (Clock<int>.Read (AudioEngine.CurrentTime) - a.StartTime));
        this.averageWeight = 1.0 - ((1.0 - this.averageWeight) * 0.95);
        if (this.averageWeight > 0.99)
        {
            this.averageWeight = 1.0;
        }

        this.judgedCount += 1;
       base.OnHitRecorded (a);
   }

   /// <summary>
   /// Entering the screen does nothing in this overlay.
   /// </summary>
   protected override void OnEnterScreen()
{
}

/// <summary>
/// Low latency mode does nothing in this overlay.
/// </summary>
protected override void EnableLowLatency()
{
}
}
