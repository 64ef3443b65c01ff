/// <summary>
/// A sample that plays once when the track's time passes Time: AudioEngine plays the samples in
/// its list of them as Update finds their time passed.
/// </summary>
internal class SampleEffect
{
    internal readonly int Time;

    /// <summary>
    /// The sample handle that plays.
    /// </summary>
    internal readonly int Sample;

    /// <summary>
    /// In percent of the effect volume.
    /// </summary>
    internal readonly int Volume;

    /// <summary>
    /// A storyboard's sample, heard only while storyboards are shown.
    /// </summary>
    internal readonly bool Storyboard;

    internal SampleEffect(int time, int sample, int volume, bool storyboard)
    {
        Time = time;
        Sample = sample;
        Volume = volume;
        Storyboard = storyboard;
    }
}
