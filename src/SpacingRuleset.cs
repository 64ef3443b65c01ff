/*
 * Flags changes in movement speed between consecutive objects within a combo and skips the Taiko
 * mode entirely. Speed is the distance from one object's end position to the next object's
 * position, divided by the time between them. The first measured pair of a combo sets a reference
 * speed. Every later pair in that combo is compared with the reference, not with its neighbour. A
 * difference above SpeedTolerance yields a Warning whose delegate recomputes both speeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

internal class SpacingRuleset : AiModRuleset
{
    private const float SpeedTolerance = 0.05f;

    private const float MinimumSpeed = 0.01f;

    public override AiModType Type
    {
        get
        {
            return AiModType.Compose;
        }
    }

    public SpacingRuleset()
    {
    }

    protected override void RunChecks(List<HitObject> hitObjects)
    {
        CheckSpacingConsistency(hitObjects);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckSpacingConsistency(List<HitObject> hitObjects)
    {
        if (BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.Taiko)
        {
            return;
        }

        // The reference speed and the pair it was measured on change only when a combo starts or
        // when the reference is below 0.01.
        float lastDistanceThrough = 0f;
        HitObject precedingObjectToLastDistanceThrough = null;
        HitObject followingObjectToLastDistanceThrough = null;
        for (int i = 0; i < hitObjects.Count; i++)
        {
            int chainIndex = i;
            bool isLastObject = i == hitObjects.Count - 1;

            HitObject firstObjectInChain = hitObjects[chainIndex];
            HitObject secondObjectInChain = isLastObject ? null : hitObjects[chainIndex + 1];
            // Pairs whose second object starts a new combo or is a hold are skipped, so no speed
            // is measured across those boundaries.
            if (!isLastObject && !secondObjectInChain.NewCombo && !(secondObjectInChain is HoldObjectBase))
            {
                float curDistanceThrough = GetMovementSpeed(firstObjectInChain, secondObjectInChain);
                // A new combo on the first object, or a reference below 0.01 as at the very start,
                // replaces the reference with this pair's speed instead of comparing.
                if (firstObjectInChain.NewCombo || lastDistanceThrough < 0.01f)
                {
                    lastDistanceThrough = curDistanceThrough;
                    precedingObjectToLastDistanceThrough = firstObjectInChain;
                    followingObjectToLastDistanceThrough = secondObjectInChain;
                }
                else if (lastDistanceThrough > 0.01f && curDistanceThrough > 0.01f && Math.Abs(curDistanceThrough - lastDistanceThrough) > SpeedTolerance)
                {
                    // Example: a reference of 0.40 and a current speed of 0.47 differ by 0.07,
                    // above the 0.05 tolerance, so a warning is raised, while 0.43 would pass.
                    // Speeds at or below 0.01 are never compared.
                    HitObject cachedFirstObjectInChain = firstObjectInChain;
                    HitObject cachedSecondObjectInChain = secondObjectInChain;
                    HitObject cachedPrecedingObject = precedingObjectToLastDistanceThrough;
                    HitObject cachedFollowingObject = followingObjectToLastDistanceThrough;

                    BeenCorrectedDelegate beenCorrectedDelegate = delegate
                    {
                        return Math.Abs(GetMovementSpeed(cachedFirstObjectInChain, cachedSecondObjectInChain) - GetMovementSpeed(cachedPrecedingObject, cachedFollowingObject)) < SpeedTolerance;
                    };

                    // The message chosen depends on whether this pair moves slower or faster than
                    // the reference pair.
                    AiReportTwoObjects aiReportTwoObjects = new AiReportTwoObjects(firstObjectInChain, secondObjectInChain, beenCorrectedDelegate, Severity.Warning, (curDistanceThrough < lastDistanceThrough) ? Module1.ry<string>(-1639348859) : Module1.rz<string>(1432615185), 82809);
                    Reports.Add(aiReportTwoObjects);
                }
            }
        }
    }

    private static float GetMovementSpeed(HitObject a, HitObject b)
    {
        // Result is distance per millisecond: positions 100 apart with a 200 ms gap between a's
        // end and b's start give 0.5.
        return Vector2.Distance(a.EndPosition, b.Position) / (b.StartTime - a.EndTime);
    }
}
