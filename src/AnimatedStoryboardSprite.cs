/*
 * Wraps a frame-by-frame animation as a storyboard element whose sprite gets its textures lazily.
 * The main constructor builds one path per frame, adds a skin reference for each path and hooks
 * the sprite's visibility event so those references are released once the sprite hides after
 * loading. TryLoad then fills the sprite's textures once, either from a GIF or from the per-frame
 * paths. Start and end times cannot be set directly, and Clone goes through the lighter
 * constructor that wraps an existing sprite.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class AnimatedStoryboardSprite : StoryboardObject
    {
        private readonly Vector2 position;
        private readonly Anchor origin;
        private int frameCount;
        private readonly bool animateFrames;
        private int depth;

        internal AnimatedSprite Sprite;
        internal double FrameDelay;

        private int initialTime;
        private float layerDepth;
        private string[] framePaths;

        /// <summary>
        /// Wraps an existing sprite as a storyboard element; Sprite is null when the container is
        /// not an AnimatedSprite, and the path is stored relative to the selected beatmap's folder
        /// by cutting that folder and its backslash out of it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal AnimatedStoryboardSprite(AnimatedSprite2 storyboard, string path, int time, int depth)
        {
            Container = storyboard;
            Sprite = storyboard as AnimatedSprite;
            initialTime = time;
            Kind = ElementKind.Animation;
            this.depth = depth;
            FilePath = path.Replace(BeatmapLibrary.SelectedBeatmapEntry.Folder + "\\", "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal AnimatedStoryboardSprite(string filename, Vector2 vect, Anchor src, osu.GameplayElements.Events.StoryLayer sLayer, int frameCount, double FrameDelay, bool Gif, LoopMode loopMode)
        {
            position = vect;
            origin = src;
            this.frameCount = frameCount;
            animateFrames = Gif;
            // Delays below 1 are raised to 1, so the stored delay is never zero or negative.
            this.FrameDelay = Math.Max(1, FrameDelay);
            Layer = sLayer;

            layerDepth = StoryboardController.ComputeLayerDepth(Layer);
            Sprite = new AnimatedSprite((SkinTexture[])null, FieldType.Gamefield640x480, src, RestartTarget.Audio, vect, layerDepth, false, Color.White, null);
            Sprite.LoopType = loopMode;
            if (BeatmapLibrary.SelectedBeatmapEntry != null && BeatmapLibrary.SelectedBeatmapEntry.FormatVersion < 6)
            {
                // Example: a delay of 100 gives Math.Round(1.5) = 2 (round-half-to-even), then 2 *
                // 1.186 = 2.372.
                Sprite.FrameDelay = Math.Round(0.015 * FrameDelay) * 1.186;
            }
            else
            {
                // Expresses the delay in units of 1000/60 ms, so a 100 ms delay becomes 6.
                Sprite.FrameDelay = FrameDelay / (1000d / 60);
            }
            Container = Sprite;

            Kind = ElementKind.Animation;
            FilePath = filename;

            // One path per frame. The "<INDEX>" placeholder becomes the frame index, so frame 0
            // uses "0".
            framePaths = new string[this.frameCount];
            for (int i = 0; i < this.frameCount; i++)
            {
                string path = FilePath.Replace("<INDEX>", i.ToString());
                SkinManager.AddReference(path);
                framePaths[i] = path;
            }

            // Before TryLoad has run, hiding is ignored so the references added above stay in
            // place; after it, a false visibility releases every frame path's reference.
            Sprite.VisibilityStateChanged += delegate(object sender, EventArgs e)
            {
                if (!HasStarted)
                {
                    return;
                }
                // The visibility flag arrives as the sender, boxed as a bool.
                bool visible = (bool)sender;
                if (!visible)
                {
                    for (int i = 0; i < this.frameCount; i++)
                    {
                        SkinManager.RemoveReference(framePaths[i]);
                    }
                }
            };
        }

        internal override void SetStartTime(int tm)
        {
            throw new NotSupportedException();
        }

        internal override void SetEndTime(int tm)
        {
            throw new NotSupportedException();
        }

        internal override bool TryLoad()
        {
            // Only the first call loads anything; later calls return false without touching the
            // textures.
            if (HasStarted)
            {
                return false;
            }
            HasStarted = true;
            SkinTexture[] textures = null;
            if (animateFrames)
            {
                // GIF frames are looked up by the file name with its extension removed.
                textures = SkinManager.LoadGifFrames(Path.GetFileNameWithoutExtension(FilePath));
            }

            // Falls back to one texture per frame path when the file is not a GIF or the GIF
            // frames could not be loaded.
            if (!animateFrames || textures == null)
            {
                textures = new SkinTexture[frameCount];
                for (int i = 0; i < frameCount; i++)
                {
                    textures[i] = SkinManager.LoadTexture(framePaths[i], true, false, true, osu_common.SkinSource.All);
                }
            }

            Sprite.Textures = textures;
            return true;
        }

        internal override StoryboardObject Clone()
        {
            AnimatedSprite sprite = (AnimatedSprite)Sprite.Clone();
            // StartTime and EndTime are also passed in as the lighter constructor's time and depth
            // arguments, and the clone shares this object's path array instead of copying it.
            var toReturn = new AnimatedStoryboardSprite(sprite, FilePath, StartTime, EndTime)
            {
                StartTime = StartTime,
                EndTime = EndTime,
                FrameDelay = FrameDelay,
                frameCount = frameCount,
                framePaths = framePaths,
                zoomSpriteToWidescreen = zoomSpriteToWidescreen,
                Layer = Layer,
                Persistent = Persistent
            };
            return toReturn;
        }
    }
