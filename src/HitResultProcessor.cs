/*
 * Processes hit results for a beatmap, adding each slider's nested objects and each hold's items
 * one by one. ProcessHitResult evaluates an object, turns a tick miss into a full Miss under the
 * Perfect mod, and counts misses across the current combo. At the combo's last object it picks one
 * of two rating strings by whether any miss occurred, adds GekiAddition to a clean Hit300 and
 * resets the count, then shows the result.
 */
using System;
using System.Runtime.CompilerServices;
using osu_common;

internal class HitResultProcessor : BeatmapData
{
    internal HitResultProcessor()
    {
    }

    internal override HitObjectFactory CreateHitFactory()
    {
        return new AutoplayHitFactory(this);
    }

    protected override void ApplyHitObject(SliderObjectBase slider)
    {
        slider.UpdateState();
        foreach (var nested in ((HitObjectContainer)slider).NestedObjects)
            Add(nested);
    }

    protected override void ApplyHitObject(HoldObjectBase hold)
    {
        foreach (HitItem item in ((HitItemContainer)hold).Items)
            Add(item);
    }

    protected override void ResetState()
    {
    }

    internal override void UpdateState(bool reload, bool restart)
    {
        base.UpdateState(reload, restart);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override HitResult ProcessHitResult(HitObject ho)
    {
        _ho = ho;
        HitResult result = ho.EvaluateHit();
        if (GameplayComponent.ActiveMods != null && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Perfect) && (result & HitResult.TickMiss) > 0)
        {
            result = HitResult.Miss;
        }
        if (result == HitResult.Miss)
            MissCount++;

        // When ho is not found, BinarySearch returns the complement of its insertion point, and ~
        // turns that back into the index.
        int currentHitIndex = HitObjects.BinarySearch(ho);
        currentHitObject = currentHitIndex < 0 ? ~currentHitIndex : currentHitIndex;
        String currSessRating = String.Empty;
        // An object ends its combo when it is the last object or the next one starts a new combo.
        if (currentHitObject == HitObjectCount - 1 || HitObjects[currentHitObject + 1].NewCombo)
        {
            //This is the last hitobject in the combo
            currSessRating = MissCount == 0
                                 ? StringTable.Lookup<string>(-1448915730)
                                 : StringTable.Lookup<string>(-1664404113);
            if (result == HitResult.Hit300 && MissCount == 0) result |= HitResult.GekiAddition;
            MissCount = 0;

        }
        showResult(result, currSessRating, ho);
        return result;
    }
}
