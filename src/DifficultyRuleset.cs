/*
 * Wraps a DifficultyAnalyzer as a Difficulty-type AI mod ruleset. When checks run, it builds the
 * analyzer for the selected beatmap entry, keeps the resolved difficulty in the public Difficulty
 * field, and appends the analyzer's reports to this ruleset's Reports list.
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

internal class DifficultyRuleset : AiModRuleset
{
    public BeatmapDifficulty Difficulty;

    public override AiModType Type
    {
        get
        {
            return AiModType.Difficulty;
        }
    }

    public DifficultyRuleset()
    {
    }

    protected override void RunChecks(List<HitObject> hitObjects)
    {
        DifficultyAnalyzer difficultyDiffProcessor = new DifficultyAnalyzer(BeatmapLibrary.SelectedBeatmapEntry, true);
        
        // Difficulty is assigned only here, so it holds its default value until RunChecks has run.
        Difficulty = difficultyDiffProcessor.ResolveDifficulty();
        Reports.AddRange(difficultyDiffProcessor.reports.ToArray());
    }
}
