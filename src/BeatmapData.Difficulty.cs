using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameplayElements.HitObjects;
using osu_common;

/// <summary>
/// The values that follow from the selected beatmap's difficulty settings (circle size,
/// approach rate, overall difficulty, slider velocity), shared by every object of the loaded
/// beatmap. UpdateState sets them; mods reach them through BeatmapLibrary.ComputeApproachRate.
/// </summary>
internal partial class BeatmapData
{
    /// <summary>
    /// How long before its time an object appears, in ms.
    /// </summary>
    internal static int PreEmptTime = 1200;

    /// <summary>
    /// How long an object takes to fade in, in ms.
    /// </summary>
    internal static int FadeInTime = 400;

    /// <summary>
    /// How long a hit object takes to fade out after it is hit, in ms.
    /// </summary>
    internal static int FadeOutTime = 240;

    /// <summary>
    /// How long the editor keeps an object visible after its time, in ms.
    /// </summary>
    internal static int EditorFadeOutTime = 600;

    /// <summary>
    /// Hit windows: an error (in ms) below HitWindow300 gives 300, below HitWindow100 gives 100,
    /// below HitWindow50 gives 50. Within HitWindowMiss an object still takes a press (which then
    /// misses); HitWindowPerfect is the key mode's perfect window.
    /// </summary>
    internal static int HitWindow300 = 50;

    internal static int HitWindow100 = 100;

    internal static int HitWindow50 = 150;

    internal static int HitWindowMiss = 400;

    internal static int HitWindowPerfect = 16;

    /// <summary>
    /// Radius of a hit circle on the 512x384 playfield.
    /// </summary>
    internal static float HitObjectRadius = 32;

    /// <summary>
    /// Scale of hit object art (drawn at 128 px for the largest circles) on the playfield.
    /// </summary>
    internal static float SpriteRatio = 0.5f;

    /// <summary>
    /// SpriteRatio in screen pixels, for art drawn straight to the screen.
    /// </summary>
    internal static float SpriteScale = 0.5f;

    /// <summary>
    /// Size in pixels of the hit object art that sliders draw (balls, ends, ticks).
    /// </summary>
    internal static int SliderTickSpacing = 128;

    /// <summary>
    /// Playfield distance between two slider ticks at velocity 1.
    /// </summary>
    internal static double ScoringPointDistance = 100;

    /// <summary>
    /// Playfield distance a slider covers in one beat at velocity 1.
    /// </summary>
    internal static double VelocityBase = 140;

    /// <summary>
    /// Time between slider ticks at the first timing point, in ms.
    /// </summary>
    internal static double TickInterval = 500;

    /// <summary>
    /// How long before a slider's start its ticks appear, in ms.
    /// </summary>
    internal static int TickPreEmpt = 800;

    /// <summary>
    /// Full turns a second a spinner asks for.
    /// </summary>
    internal static double SpinnerRotationRatio = 5;

    /// <summary>
    /// The part of the pre-empt within which objects on the same spot stack.
    /// </summary>
    internal static float StackLeniency = 0.7f;

    /// <summary>
    /// Time before the first object in which the intro can no longer be skipped, in ms.
    /// </summary>
    internal static int IntroDuration = 2000;

    /// <summary>
    /// Time after a break's end before the next object is due, in ms.
    /// </summary>
    internal static int BreakPadding = 1200;

    /// <summary>
    /// Shortest gap (in ms) a key-mode note may leave before the next one in its column, and the
    /// leniency on it.
    /// </summary>
    internal static int HoldGap = 100;

    internal static int HoldGapLeniency = 10;

    /// <summary>
    /// Width of timeline lines in the editor, and the editor's scale for them.
    /// </summary>
    internal static float LineWidth = 3;

    internal static float ScaleFactor = 1;

    /// <summary>
    /// The approach circle and the number draw over the hit circle overlay when false.
    /// </summary>
    internal static bool OverlayAboveNumber;

    internal static Color SliderBodyColour = Color.White;

    /// <summary>
    /// The beatmap's combo colours, or empty for the default ones.
    /// </summary>
    internal static List<Color> ComboColours = new List<Color>();

    internal static readonly List<Color> DefaultComboColours = new List<Color>
    {
        new Color(255, 192, 0),
        new Color(0, 202, 0),
        new Color(18, 124, 255),
        new Color(242, 24, 57)
    };

    /// <summary>
    /// The editor's bookmarks, in ms.
    /// </summary>
    internal static List<int> Bookmarks = new List<int>();

    /// <summary>
    /// Set when bookmarks were added during play, so the editor saves them.
    /// </summary>
    internal static bool BookmarksChanged;

    /// <summary>
    /// The last hit sound played, and when.
    /// </summary>
    internal static HitObjectSoundType LastHitSound;

    internal static int LastHitSoundTime;

    /// <summary>
    /// Hidden is on in the current play.
    /// </summary>
    internal static bool IsHidden
    {
        get
        {
            return GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Hidden);
        }
    }

    /// <summary>
    /// Maps the window's pixels to the renderer's clip space.
    /// </summary>
    internal static Matrix ViewMatrix
    {
        get { return Matrix.CreateOrthographicOffCenter(0, GameHost.WindowWidth, GameHost.WindowHeight, 0, -1, 1); }
    }

    internal static void RecordHitSound(HitObjectSoundType soundType)
    {
        LastHitSound = soundType;
        LastHitSoundTime = Clock<int>.Read(AudioEngine.CurrentTime);
        StoryboardController.InvokeHitSound(soundType);
    }

    /// <summary>
    /// Slider speed at the time, in playfield pixels a second.
    /// </summary>
    internal static double SliderVelocityAt(int time)
    {
        double beatLength = AudioEngine.BeatLengthAt(time);
        if (beatLength <= 0)
            return VelocityBase;
        return VelocityBase * 1000 / beatLength;
    }

    /// <summary>
    /// Beats a minute at the time.
    /// </summary>
    internal static double BpmAt(int time)
    {
        double beatLength = AudioEngine.BeatLengthAt(time);
        return beatLength <= 0 ? 120 : 60000 / beatLength;
    }

    /// <summary>
    /// Recomputes the difficulty values from the selected beatmap (and mods); with reload the
    /// objects are read again from the file, with restart they are put back to unplayed.
    /// </summary>
    internal virtual void UpdateState(bool reload, bool restart)
    {
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        if (entry != null)
        {
            PreEmptTime = (int)BeatmapLibrary.ComputeApproachRate(entry.ApproachRate, 1800, 1200, 450);
            FadeInTime = Math.Min(400, PreEmptTime * 2 / 3);
            TickPreEmpt = (int)(PreEmptTime * 2 / 3);
            BreakPadding = PreEmptTime;

            HitWindow300 = (int)BeatmapLibrary.ComputeApproachRate(entry.OverallDifficulty, 80, 50, 20);
            HitWindow100 = (int)BeatmapLibrary.ComputeApproachRate(entry.OverallDifficulty, 140, 100, 60);
            HitWindow50 = (int)BeatmapLibrary.ComputeApproachRate(entry.OverallDifficulty, 200, 150, 100);
            HitWindowMiss = 400;
            SpinnerRotationRatio = BeatmapLibrary.ComputeApproachRate(entry.OverallDifficulty, 3, 5, 7.5);

            // Circle size 0 gives the largest circles (radius 54.4), 10 the smallest (9.6).
            double circleSize = entry.CircleSize;
            if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.ActiveMods != null)
            {
                if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HardRock))
                    circleSize = Math.Min(10, circleSize * 1.3);
                if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
                    circleSize = Math.Max(0, circleSize / 2);
            }
            HitObjectRadius = (float)(32 * (1 - 0.7 * (circleSize - 5) / 5));

            VelocityBase = 100 * entry.SliderMultiplier;
            ScoringPointDistance = 100 * entry.SliderMultiplier / entry.SliderTickRate;
            double beatLength = AudioEngine.BeatLengthAt(0);
            TickInterval = (beatLength > 0 ? beatLength : 500) / entry.SliderTickRate;
            OverlayAboveNumber = entry.OverlayPosition == osu.GameplayElements.Beatmaps.OverlayPosition.Above;
        }
        SpriteRatio = HitObjectRadius / 64f;
        SpriteScale = SpriteRatio * GameHost.FieldRatio;

        if (reload)
        {
            Unload();
            ReadHitObjects();
        }
        if (restart)
        {
            ResetState();
            foreach (HitObject hitObject in HitObjects)
                hitObject.ResetState();
        }
    }

    /// <summary>
    /// Reapplies the difficulty values without reading the objects again.
    /// </summary>
    internal void cvk(bool restart)
    {
        UpdateState(false, restart);
        Refresh(true);
    }

    /// <summary>
    /// After a timing change: slider lengths and velocities follow the new timing.
    /// </summary>
    internal void UpdateSliderVelocity(bool refresh)
    {
        foreach (HitObject hitObject in HitObjects)
        {
            SliderObject slider = hitObject as SliderObject;
            if (slider != null)
                slider.RecalculateCurve(true);
        }
        if (refresh)
            Refresh(true);
    }

    internal void RefreshTimingSections(bool refresh)
    {
        foreach (HitObject hitObject in HitObjects)
        {
            TimingPoint timingPoint = AudioEngine.TimingPointAt(hitObject.StartTime + 5);
            hitObject.IsKiai = timingPoint != null && timingPoint.KiaiMode;
        }
        if (refresh)
            Refresh(false);
    }
}
