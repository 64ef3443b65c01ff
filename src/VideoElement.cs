using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A storyboard's background video, kept in step with the track: StartTime is when the video
/// starts on the track's clock, and the decoder's position (bzh.hrx) should equal the track time
/// less StartTime. No video decoder is part of this build, so a video that exists cannot be
/// opened and the constructor says so; the storyboard then goes on without it.
/// </summary>
internal class VideoElement : AnimatedSprite2
{
    /// <summary>
    /// The video's length in milliseconds.
    /// </summary>
    internal int Length;

    internal int StartTime;

    internal readonly VideoPosition bzh = new VideoPosition();

    private int lastUpdate;

    internal VideoElement(string path, int startTime)
        : base((SkinTexture)null, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, Vector2.Zero, 0, true, Color.White)
    {
        StartTime = startTime;
        BeatmapEntry beatmap = BeatmapLibrary.SelectedBeatmapEntry;
        if (beatmap == null || !beatmap.FileExists(path))
        {
            throw new FileNotFoundException("The storyboard video is missing.", path);
        }
        throw new NotSupportedException("Videos cannot be played: no video decoder is available.");
    }

    /// <summary>
    /// When the video ends on the track's clock.
    /// </summary>
    internal int EndTime
    {
        get { return StartTime + Length; }
    }

    /// <summary>
    /// Moves the decoder on by the track time passed since the last call.
    /// </summary>
    internal void bzl()
    {
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        if (lastUpdate != 0)
        {
            bzh.hrx = Math.Min(Length, bzh.hrx + Math.Max(0, now - lastUpdate));
        }
        lastUpdate = now;
    }

    /// <summary>
    /// Puts the decoder at the track time less StartTime; with resetClock, the next bzl starts
    /// counting from now.
    /// </summary>
    internal void bzm(bool resetClock)
    {
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        bzh.hrx = Math.Max(0, Math.Min(Length, now - StartTime));
        if (resetClock)
        {
            lastUpdate = now;
        }
    }

    /// <summary>
    /// The position of a video's decoder.
    /// </summary>
    internal sealed class VideoPosition
    {
        /// <summary>
        /// Milliseconds from the video's start.
        /// </summary>
        internal double hrx;
    }
}
