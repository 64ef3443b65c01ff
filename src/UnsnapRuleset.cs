/*
 * Reports a Warning for every object whose start time lies more than 1 ms from the nearest grid
 * time that ObjectToolPanel.GetNearestGridTime returns for the argument 8. It must also lie more
 * than 1 ms from the grid time returned for the argument 6. Each report's delegate re-runs the
 * same test so the report can be re-evaluated after edits.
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

internal class UnsnapRuleset : AiModRuleset
{
    private const float SpeedTolerance = 0.05f;

    private const float MinimumSpeed = 0.01f;

    public override AiModType Type
    {
        get
        {
            return AiModType.Timing;
        }
    }

    public UnsnapRuleset()
    {
    }

    protected override void RunChecks(List<HitObject> hitObjects)
    {
        CheckUnsnappedObjects(hitObjects);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckUnsnappedObjects(List<HitObject> hitObjects)
    {
        for (int objectIndex = 0; objectIndex < hitObjects.Count; objectIndex++)
        {
            if (IsUnsnapped(hitObjects[objectIndex]))
            {
                // The delegate looks the object up by index when it runs, so it re-tests whatever
                // object then sits at that position in hitObjects.
                int cachedObjectIndex = objectIndex;
                AiReport aiReportOneObject = new AiReportOneObject(hitObjects[objectIndex], delegate
                {
                    return !IsUnsnapped(hitObjects[cachedObjectIndex]);
                }, Severity.Warning, Module1.rz<string>(1845244083), 0);
                Reports.Add(aiReportOneObject);
            }
        }
    }

    private bool IsUnsnapped(HitObject currentObject)
    {
        int eighthSnapTime = BeatmapEditorHost.Instance.ObjectToolPanel.GetNearestGridTime(currentObject.StartTime, 8, currentObject.StartTime);
        int sixthSnapTime = BeatmapEditorHost.Instance.ObjectToolPanel.GetNearestGridTime(currentObject.StartTime, 6, currentObject.StartTime);
        // Example: a start of 1001 with an 8-grid time of 1000 is within 1 ms and counts as
        // snapped, however far the 6-grid time is.
        bool isSnapped = Math.Abs(eighthSnapTime - currentObject.StartTime) <= 1 || !(Math.Abs(sixthSnapTime - currentObject.StartTime) > 1);
        return !isSnapped;
    }

    private static float GetMovementSpeed(HitObject a, HitObject b)
    {
        return Vector2.Distance(a.EndPosition, b.Position) / (b.StartTime - a.EndTime);
    }
}
