/*
 * Raises Warning reports for several style limits. It checks for combo numbers above 24, a drain
 * span over 240000 ms from the first start to the last end, and more than 100000 ms of audio after
 * the last object. It also checks for kiai covering over a quarter of the drain span, kiai started
 * more often than once per 60000 ms of it, and a negative preview time. The kiai pass reuses
 * lastEndTime from the drain step to close the final timing section.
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

internal class StyleRuleset : AiModRuleset
{
    public override AiModType Type
    {
        get
        {
            return AiModType.Style;
        }
    }

    public StyleRuleset()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void RunChecks(List<HitObject> hitObjects)
    {
        for (int i = 0; i < hitObjects.Count; i++)
        {
            HitObject currentObject = hitObjects[i];

            if (currentObject.ComboNumber > 24)
            {
                // The delegate re-reads ComboNumber, so the warning counts as corrected once the
                // object's combo number is 24 or below.
                var comboReport = new AiReportOneObject(currentObject, () => currentObject.ComboNumber <= 24, Severity.Warning, Module1.rz<string>(1085569586), -1);
                Reports.Add(comboReport);
            }
        }

        int lastEndTime = 0;
        int drainLength = 0;
        // With no objects, lastEndTime and drainLength stay 0, so any kiai time or counted kiai
        // section below triggers a warning.
        if (hitObjects.Count > 0)
        {
            lastEndTime = hitObjects[hitObjects.Count - 1].EndTime;
            drainLength = lastEndTime - hitObjects[0].StartTime;
            if (drainLength > 240000)
            {
                Reports.Add(new AiReport(-1, Severity.Warning, Module1.rx<string>(378053560), -1, null));
            }

            if (AudioEngine.AudioLength - hitObjects[hitObjects.Count - 1].EndTime > 100000)
            {
                Reports.Add(new AiReport(-1, Severity.Warning, Module1.ry<string>(2082958584), -1, null));
            }
        }

        List<TimingPoint> list = AudioEngine.TimingPoints;
        int kiaiSectionCount = 0;
        int kiaiLength = 0;
        for (int j = 0; j < list.Count; j++)
        {
            TimingPoint timingPoint = list[j];
            // Each timing point's section runs to the next point's offset, or for the last point
            // to the final object's end. Sections without a positive length are ignored.
            int approxRealOsuEndTime = (j == list.Count - 1) ? lastEndTime : ((int)list[j + 1].Offset);
            int approxTimingPointTime = (int)timingPoint.Offset;
            if (approxRealOsuEndTime - approxTimingPointTime > 0 && timingPoint.KiaiMode)
            {
                kiaiLength += approxRealOsuEndTime - approxTimingPointTime;
                // A section is counted only where the preceding point is not kiai, so kiai on the
                // first timing point adds length but no count.
                if (j > 0 && !list[j - 1].KiaiMode)
                {
                    kiaiSectionCount++;
                }
            }
        }

        // Integer division is used here: for a 200000 ms drain, kiai lasting over 50000 ms, or
        // more than 3 kiai sections, is reported.
        if (kiaiLength > drainLength / 4)
        {
            Reports.Add(new AiReport(-1, Severity.Warning, Module1.rz<string>(898757486), -1, null));
        }

        if (kiaiSectionCount > drainLength / 60000)
        {
            Reports.Add(new AiReport(-1, Severity.Warning, Module1.sa<string>(1642500828), -1, null));
        }

        if (BeatmapLibrary.SelectedBeatmapEntry.PreviewTime < 0)
        {
            Reports.Add(new AiReport(-1, Severity.Warning, Module1.rw<string>(278520433), -1, null));
        }
    }
}
