/*
 * Commits the edited timing points to the audio engine and carries the change through the beatmap
 * according to the checked options. It can shift bookmarks, move or snap hit objects and recompute
 * slider velocity, then refreshes timing sections and marks the editor modified.
 */
#region Using Directives


#endregion

partial class AiModSettingsForm : BaseForm
{
    private const decimal halfRatio = 0.5m;

    private const decimal doubleRatio = 2.0m;

    private const decimal tenthRatio = 0.1m;

    private const decimal maxRatio = 2.0m;

    bool IsCompatibleWithSecondary(TimingPoint a) => a.TimingChange || a.BeatLength == lastPoint.BeatLength;

    bool HasSameKeyAsReference(TimingPoint a) => a.SampleSet == currentPoint.SampleSet;

    bool HasSameLaneAsReference(TimingPoint a) => a.CustomSamples == currentPoint.CustomSamples;

    bool HasSameHvpAsReference(TimingPoint a) => a.TimingChange == currentPoint.TimingChange;

    void ApplyChanges()
    {
        if (shiftTimesCheckBox.Checked)
        {
            // This must run before TimingPoints is replaced, because it compares the new first
            // offset with the old one. The result is truncated, so 1050.7 against 1000 shifts each
            // bookmark and the preview time by 50.
            int diff = (int) (points[0].Offset - AudioEngine.TimingPoints[0].Offset);
            for (int i = 0; i < BeatmapData.Bookmarks.Count; i++)
                BeatmapData.Bookmarks[i] += diff;

            BeatmapLibrary.SelectedBeatmapEntry.PreviewTime += diff;
        }

        AudioEngine.TimingPoints = points;
        int snap = 0;

        // Indices 0 to 5 give divisors 1 to 6, index 6 gives 12 and index 7 gives 24. Any other
        // index leaves snap at 0.
        switch (presetPicker.SelectedIndex)
        {
            case 0:
                snap = 1;
                break;
            case 1:
                snap = 2;
                break;
            case 2:
                snap = 3;
                break;
            case 3:
                snap = 4;
                break;
            case 4:
                snap = 5;
                break;
            case 5:
                snap = 6;
                break;
            case 6:
                snap = 12;
                break;
            case 7:
                snap = 24;
                break;
        }

        // D takes precedence, so the C snapping never runs when D is checked.
        if (flagCheckD.Checked)
        {
            editor.ObjectToolPanel.forceMoveNotes = true;
            editor.ObjectToolPanel.hasPendingOffsetNudge = true;
        }
        else if (flagCheckC.Checked)
        {
            editor.ObjectToolPanel.SnapHitObjects(false, snap);
        }

        if (flagCheckB.Checked)
        {
            // SavedRate holds the chosen divisor only during this update and is then restored.
            int previousDivisor = editor.SavedRate;
            editor.SavedRate = snap;
            editor.Beatmap.UpdateSliderVelocity(false);

            AudioEngine.UpdateActiveTimingPoint(true);
            editor.Beatmap.UpdateState(false, true);
            editor.SavedRate = previousDivisor;
        }

        editor.Beatmap.RefreshTimingSections(false);
        editor.ObjectToolPanel.hasPendingSettingChange = true;
        editor.Modified = true;

        AudioEngine.UpdateActiveTimingPoint(true);
    }
}
