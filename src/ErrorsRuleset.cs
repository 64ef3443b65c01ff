/*
 * Scans hit objects in list order for timing errors and adds Unacceptable reports, then checks
 * beatmap-wide conditions. Those are a missing background in the editor notes, more than three
 * distinct beat lengths across all timing points, and a ratio between the longest slider beat
 * length and the total length. Per-object checks compare each object only with the one before it
 * in the list. Each two-object report carries a delegate that re-tests the same condition on the
 * captured objects, so the report can be re-evaluated after edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using osu;
using osu.GameModes.Edit;
using osu.GameModes.Edit.AiMod;
using osu.GameModes.Edit.AiMod.Reports;
using osu.GameplayElements;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;
using osu_common;

internal class ErrorsRuleset : AiModRuleset
{
    private const float SpeedTolerance = 0.05f;

    private const float MinimumSpeed = 0.01f;

    public override AiModType Type
    {
        get
        {
            return AiModType.Errors;
        }
    }

    public ErrorsRuleset()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void RunChecks(List<HitObject> hitObjects)
    {
        if (BeatmapEditorHost.Instance.Notes.Background == null)
        {
            // The delegate re-reads Notes.Background, so this report counts as corrected once a
            // background is set.
            Reports.Add(new AiReport(-1, Severity.Unacceptable, Module1.rx<string>(-238794546), -1, (BeenCorrectedDelegate)(() => BeatmapEditorHost.Instance.Notes.Background != null)));
        }

        // previousWasHold records whether the object at i-1 was a hold and is refreshed at the end
        // of each iteration. longestBeatLength tracks the largest beat length at the start of any
        // slider lasting over 1000 ms.
        bool previousWasHold = false;
        double longestBeatLength = 0d;

        for (int i = 0; i < hitObjects.Count; i++)
        {
            HitObject currentObject = hitObjects[i];

            // An object starting less than 10 ms after the previous one ends is flagged. Example:
            // an end at 5000 and a start at 5005. The re-check tests that the gap is now 10 ms or more.
            if (i > 0 && hitObjects[i].StartTime < hitObjects[i - 1].EndTime + 10)
            {
                // These locals belong to this iteration, so the delegate keeps testing this exact
                // pair after the loop moves on.
                HitObject prevObjectCached = hitObjects[i - 1];
                HitObject currentObjectCached = currentObject;
                BeenCorrectedDelegate beenCorrectedDelegate = delegate
                {
                    return currentObjectCached.StartTime >= prevObjectCached.EndTime + 10;
                };

                AiReportTwoObjects aiReportTwoObjects = new AiReportTwoObjects(hitObjects[i - 1], currentObject, beenCorrectedDelegate, Severity.Unacceptable, Module1.rx<string>(-1452241411), -1);
                Reports.Add(aiReportTwoObjects);

            }

            // A hold followed by a non-hold must end early enough to leave HoldGap before the next
            // start, eased by HoldGapLeniency. With HoldGap 100 and leniency 20, a next start at
            // 2000 allows the hold to end at 1920 at most.
            if (previousWasHold && !(currentObject is HoldObjectBase))
            {
                // The cast holds because previousWasHold being true means i is at least 1 and the
                // object at i-1 is a HoldObjectBase.
                HoldObjectBase cachedPrevObject = (HoldObjectBase)hitObjects[i - 1];
                HitObject cachedCurrentObject = currentObject;
                // The previous hold's end time is compared with the current start minus HoldGap
                // plus HoldGapLeniency.
                if (cachedPrevObject.EndTime > cachedCurrentObject.StartTime - BeatmapData.HoldGap + BeatmapData.HoldGapLeniency)
                {
                    BeenCorrectedDelegate beenCorrectedDelegate2 = delegate
                    {
                        return cachedPrevObject.EndTime <= cachedCurrentObject.StartTime - BeatmapData.HoldGap + BeatmapData.HoldGapLeniency;
                    };

                    AiReportTwoObjects aiReportTwoObjects = new AiReportTwoObjects(cachedPrevObject, currentObject, beenCorrectedDelegate2, Severity.Unacceptable, Module1.rz<string>(1976410681), -1);
                    Reports.Add(aiReportTwoObjects);
                }
            }

            previousWasHold = currentObject is HoldObjectBase;
            if (currentObject is SliderObject)
            {
                var sliderObject = currentObject as SliderObject;
                if (sliderObject.HasCrampedCurve())
                {
                    Reports.Add(new AiReportOneObject(currentObject, null, Severity.Unacceptable, Module1.rz<string>(-1455787101), -1));
                }

                // Only sliders lasting more than 1000 ms contribute, each using the beat length in
                // effect at its start time.
                if (sliderObject.EndTime - 1000 > sliderObject.StartTime)
                {
                    longestBeatLength = Math.Max(longestBeatLength, AudioEngine.BeatLengthAt(sliderObject.StartTime));
                }
            }
        }

        // Distinct values are found by exact double equality, so 500 and 500.0001 count as two
        // beat lengths.
        List<double> list = new List<double>();
        foreach (TimingPoint timingPoint in AudioEngine.TimingPoints)
        {
            if (!list.Contains(timingPoint.BeatLength))
            {
                list.Add(timingPoint.BeatLength);
            }
        }

        // Four or more distinct beat lengths produce a single beatmap-wide report with no re-check
        // delegate.
        if (list.Count > 3)
        {
            Reports.Add(new AiReport(-1, Severity.Unacceptable, Module1.sa<string>(1847465649), -1, null));
        }

        // With no qualifying slider, longestBeatLength stays 0, the ratio is 0 and no report is
        // added.
        if (longestBeatLength / BeatmapLibrary.SelectedBeatmapEntry.TotalLength > 1000.0)
        {
            Reports.Add(new AiReport(Severity.Unacceptable, Module1.rx<string>(933549298)));
        }
    }
}
