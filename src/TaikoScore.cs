/// <summary>
/// Scores a taiko play: each constructor fixes the play mode to taiko, and Accuracy is computed
/// from the 300 and 100 counts.
/// </summary>
internal class TaikoScore : Score
{
    internal TaikoScore()
    {
        PlayMode = osu_common.PlayModes.Taiko;
    }

    internal override float Accuracy
    {
        get
        {
            // No hits yields 0 instead of dividing by zero.
            if (TotalHits <= 0)
            {
                return 0f;
            }
            // A 100 earns half a 300; with three 300s, one 100 and a TotalHits of 4, this gives
            // (150 + 900) / 1200 = 0.875.
            return (float) (Count100 * 150 + Count300 * 300) / (float) (TotalHits * 300);
        }
    }

    internal TaikoScore(osu_common.Bancho.Objects.bScoreFrame a, string b) : base(a, b)
    {
        PlayMode = osu_common.PlayModes.Taiko;
    }

    internal TaikoScore(string a, string b) : base(a, b, 0, 0)
    {
        PlayMode = osu_common.PlayModes.Taiko;
    }

    internal TaikoScore(string a, BeatmapEntry b) : base(a, b)
    {
        PlayMode = osu_common.PlayModes.Taiko;
    }
}
