using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common.Bancho.Objects;

/// <summary>
/// The rules of the standard mode: circles, sliders and spinners on the 512x384 field, clicked
/// with either button or key. Health, combo and judging are GameplayObject's.
/// </summary>
internal class ModeBaseB : GameplayObject
{
    /// <summary>
    /// How far ahead of an object the automatic cursor starts to move to it.
    /// </summary>
    private const int MoveTime = 250;

    /// <summary>
    /// How long an automatic click on a circle is held.
    /// </summary>
    private const int ClickTime = 40;

    /// <summary>
    /// The automatic cursor's frames: every 16 ms while it follows a slider or spins a spinner.
    /// </summary>
    private const int FrameInterval = 16;

    private static readonly Vector2 SpinnerCentre = new Vector2(256f, 192f);

    internal ModeBaseB(GameplayComponent gameMode)
        : base(gameMode)
    {
    }

    internal override BeatmapData CreateBeatmapData()
    {
        return new BeatmapData();
    }

    /// <summary>
    /// The full combo: one for each circle and spinner, and a slider's head, ticks, repeats and end.
    /// </summary>
    internal override void ApplyStartOffset()
    {
        MaxCombo = 0;
        foreach (HitObject hitObject in Beatmap.HitObjects)
            MaxCombo += hitObject.ComboValue;
        base.ApplyStartOffset();
    }

    /// <summary>
    /// A slider's head takes a press as a circle does, and scores as one of the slider's nodes
    /// (its final judgement counts the head); after it the slider checks its ball each frame.
    /// </summary>
    internal override void JudgeCurrentHitObject()
    {
        SliderObject slider = Controller.BeatmapState as SliderObject;
        if (slider != null && !slider.IsHeadHit)
        {
            HitResult head = slider.StartCircle.CheckTap(InputManager.MousePosition);
            if (head != HitResult.Ignore)
                ApplyJudgement(head > HitResult.Ignore ? HitResult.SliderEnd : HitResult.MissHpOnly, slider);
        }
        base.JudgeCurrentHitObject();
    }

    /// <summary>
    /// Builds the input of automatic play: the cursor glides to each object and clicks it on
    /// time, follows sliders to their end and circles around the centre through spinners. The
    /// two buttons alternate between objects closer than 150 ms.
    /// </summary>
    internal override void LoadContent()
    {
        List<bReplayFrame> frames = new List<bReplayFrame>();
        InputState.ReplayScore.ReplayFrames = frames;
        // The play's own score gets the same list, and becomes the replay once play starts.
        GameplayComponent.ActiveMods.ReplayFrames = frames;
        frames.Add(new bReplayFrame(-100000, 256f, 500f, pButtonState.None));
        if (Beatmap.HitObjectCount == 0)
            return;
        frames.Add(new bReplayFrame(Beatmap.HitObjects[0].StartTime - 1000, 256f, 500f, pButtonState.None));

        Vector2 last = new Vector2(256f, 500f);
        int lastEnd = Beatmap.HitObjects[0].StartTime - 1000;
        pButtonState button = pButtonState.Left1;
        for (int i = 0; i < Beatmap.HitObjectCount; i++)
        {
            HitObject hitObject = Beatmap.HitObjects[i];
            // Close objects need the other button: the first is still held.
            button = hitObject.StartTime - lastEnd < 150 && button == pButtonState.Left1 ? pButtonState.Right1 : pButtonState.Left1;

            int moveStart = Math.Max(lastEnd + ClickTime, hitObject.StartTime - MoveTime);
            if (moveStart < hitObject.StartTime)
                frames.Add(new bReplayFrame(moveStart, last.X, last.Y, pButtonState.None));

            SliderObject slider = hitObject as SliderObject;
            Spinner spinner = hitObject as Spinner;
            if (slider != null)
            {
                for (int time = hitObject.StartTime; time < hitObject.EndTime; time += FrameInterval)
                {
                    Vector2 position = slider.GetPositionAtTime(time);
                    frames.Add(new bReplayFrame(time, position.X, position.Y, button));
                }
                last = slider.GetPositionAtTime(hitObject.EndTime);
                frames.Add(new bReplayFrame(hitObject.EndTime, last.X, last.Y, button));
                lastEnd = hitObject.EndTime;
            }
            else if (spinner != null)
            {
                // Five turns a second, 50 units from the centre.
                for (int time = hitObject.StartTime; time < hitObject.EndTime; time += FrameInterval)
                {
                    double angle = (time - hitObject.StartTime) / 1000.0 * 5 * 2 * Math.PI;
                    last = SpinnerCentre + new Vector2((float)Math.Cos(angle) * 50f, (float)Math.Sin(angle) * 50f);
                    frames.Add(new bReplayFrame(time, last.X, last.Y, button));
                }
                lastEnd = hitObject.EndTime;
            }
            else
            {
                // The press comes just inside the 300 window, early: a frame reads the input the
                // song has reached (a late frame judges it later), and the time after the last
                // object counts as a break.
                last = hitObject.Position;
                frames.Add(new bReplayFrame(hitObject.StartTime - BeatmapData.HitWindow300 + 1, last.X, last.Y, button));
                lastEnd = hitObject.StartTime;
            }
            frames.Add(new bReplayFrame(lastEnd + ClickTime, last.X, last.Y, pButtonState.None));
        }
    }
}
