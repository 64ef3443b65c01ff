/*
 * Picks a difficulty level for a beatmap by running a fixed, ordered list of rules against its
 * settings and hit objects, and returns the level of the first rule whose check returns true. The
 * rule list is static and built once, on first use. Hit objects come from the first loaded
 * instance, or else from a temporary set that is loaded before the rules run and unloaded after.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using osu.GameModes.Edit.AiMod;
using osu.GameplayElements.HitObjects;

internal class DifficultyAnalyzer
{
    /// <summary>
    /// Shared by every analyzer. Order matters, because the first rule that returns true decides
    /// the result.
    /// </summary>
    internal static List<DifficultyRule> Rules;

    internal BeatmapEntry beatmap;
    internal BeatmapData currentObjects;
    internal bool collectReports;

    internal List<AiReport> reports = new List<AiReport>();

    public DifficultyAnalyzer(BeatmapEntry entry, bool collect)
    {
        beatmap = entry;
        collectReports = collect;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal BeatmapDifficulty ResolveDifficulty()
    {
        if (Rules == null) InitializeRules();

        if (BeatmapData.LoadedInstances.Count > 0) currentObjects = BeatmapData.LoadedInstances[0];

        bool temporary = false;
        // With nothing loaded, the entry is made the selected one before Load, so the temporary
        // object set belongs to this beatmap.
        if (currentObjects == null) { temporary = true; BeatmapLibrary.SelectedBeatmapEntry = beatmap; currentObjects = new FlashingRenderer(); currentObjects.Load(true); }

        BeatmapDifficulty result = BeatmapDifficulty.OsuPlayer;
        if (collectReports) reports.Add(
            new AiReport(Severity.Warning, Module1.ry<string>(1674589688)));

        // The loop ends at AlwaysPassRule at the latest, since that rule returns true without
        // checking anything.
        foreach (DifficultyRule rule in Rules)
        {
            result = rule.Difficulty;
            if (rule.CheckDifficulty(this)) break;
        }
        
        if (temporary) currentObjects.Unload();
        return result;
    }
    
    private static void InitializeRules()
    {
        Rules = new List<DifficultyRule>();
        Rules.Add(new InsaneRule());
        Rules.Add(new HardRule());
        Rules.Add(new NormalRule());
        Rules.Add(new EasyRule());
        Rules.Add(new AlwaysPassRule());
    }
}
