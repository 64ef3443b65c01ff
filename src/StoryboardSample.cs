/*
 * Stores a sound sample placed at a fixed time on a storyboard layer with a volume, building its
 * sample effect once when constructed.
 */
using System;

internal class StoryboardSample : StoryboardObject
    {
        internal int Volume;
        internal SampleEffect SampleSource;
        internal int SampleSet;

        internal StoryboardSample(int sampleSet, string filename, int time, osu.GameplayElements.Events.StoryLayer sLayer, int volume)
        {
            Volume = volume;
            Kind = ElementKind.Sample;
            FilePath = filename;
            SampleSet = sampleSet;
            StartTime = time;
            Layer = sLayer;
            // The effect is built from the values given to the constructor, so later changes to
            // Volume or SampleSet do not reach it.
            SampleSource = new SampleEffect(StartTime, SampleSet, Volume, true);
        }

        /// <summary>
        /// Samples have no textures to load, so this always returns false.
        /// </summary>
        internal override bool TryLoad()
        {
            return false;
        }

        internal override void SetStartTime(int tm)
        {
            // A sample's time is fixed at construction; both setters throw.
            throw new NotSupportedException();
        }

        internal override void SetEndTime(int tm)
        {
            throw new NotSupportedException();
        }

        internal override StoryboardObject Clone()
        {
            // Going through the constructor gives the clone its own sample effect instead of
            // sharing this one's.
            var toReturn = new StoryboardSample(SampleSet, FilePath, StartTime, Layer, Volume);
            toReturn.zoomSpriteToWidescreen = zoomSpriteToWidescreen;
            return toReturn;
        }
    }
