/*
 * Wraps a video element as a storyboard object that is persistent and marked as started from
 * construction. Because of that, TryLoad never loads anything, and only the file name is kept as
 * FilePath.
 */
using osu.GameplayElements.Events;
using osu_common;
using System.IO;

internal class StoryboardVideo : StoryboardObject {
    internal VideoElement Target;

    internal StoryboardVideo(VideoElement target, string path, int startTime) {
        Target = target;
        Persistent = true;
        Kind = ElementKind.Video;
        FilePath = Path.GetFileName(path);
        Container = target;
        StartTime = startTime;
        HasStarted = true;
    }

    internal override bool TryLoad() {
        return false;
    }

    internal override void SetStartTime(int time) {
        if (Target != null) {
            // This keeps the video element's own start time in step with the storyboard object's
            // start time.
            Target.StartTime = time;
        }
        StartTime = time;
    }

    internal override void SetEndTime(int time) {
        EndTime = time;
    }

    internal override StoryboardObject Clone() {
        // The clone reuses the same VideoElement, so SetStartTime on either object moves the
        // shared target.
        return new StoryboardVideo(Target, FilePath, StartTime);
    }
}
