/*
 * Defines the per-level checks that DifficultyAnalyzer runs. Each concrete rule supplies
 * thresholds, and the shared CheckDifficulty compares against them the beatmap settings, the
 * editor's strain report count, slider velocity and every consecutive pair of hit objects. When
 * reports are off, a check returns true as soon as one threshold is exceeded. When reports are on,
 * it adds an AiReport for each violation and returns whether any occurred. A zero threshold turns
 * off the checks guarded by it, and AlwaysPassRule skips every check by returning true.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using osu.GameModes.Edit.AiMod;
using osu.GameModes.Edit.AiMod.Reports;
using osu.GameplayElements.HitObjects;
using Microsoft.Xna.Framework;

internal abstract class DifficultyRule
{
    internal abstract BeatmapDifficulty Difficulty { get; }
    
	protected abstract int MaxDensityLow { get; }
	protected abstract int MaxDensityMid { get; }
	protected abstract int MaxDensityHigh { get; }
	
	protected abstract float MaxJumpSpeed { get; }
	protected abstract float SpacingFactor { get; }
	protected abstract int MinComboLength { get; }
	
	protected abstract int MinSliderLength { get; }
	protected abstract int MinSpacingTime { get; }
	protected abstract int MinTwoObjectGap { get; }
	protected abstract int StreamGapTime { get; }
	
	protected abstract int MaxSpinnerCount { get; }

    /// <summary>
    /// Runs are flagged only when they hold more than this many objects, so the default 3 means
    /// four or more.
    /// </summary>
    protected virtual int MinStreamLength
    {
        get
        {
            return 3;
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
   internal virtual bool CheckDifficulty(DifficultyAnalyzer analyzer)
	{
	    BeatmapEntry entry = analyzer.beatmap;
	    
	    // Set only in report mode, so every violation gets a report before the method returns.
	    // Without reports, the first violation returns true at once.
	    bool failed = false;
        // Scales speeds to a 120 BPM reference: at MaxBpm 180 the factor is 0.667, so a
        // SliderMultiplier of 1.4 counts as 0.93 against MaxJumpSpeed.
        double tempoFactor = 120d / entry.MaxBpm;

        // Each of the three setting checks is skipped when its limit is zero.
        if (MaxDensityLow > 0)
        {
            if (entry.HpDrainRate > MaxDensityLow)
            {
                if (analyzer.collectReports)
                {
                    analyzer.reports.Add(new AiReportDifficulty(Difficulty,
                        string.Format(Module1.rz<string>(-2082288957), entry.HpDrainRate, MaxDensityLow)));
                    failed = true;
                }
                else return true;
            }
        }

        if (MaxDensityMid > 0)
        {
            if (entry.OverallDifficulty > MaxDensityMid)
            {
                if (analyzer.collectReports)
                {
                    analyzer.reports.Add(new AiReportDifficulty(Difficulty,
                        string.Format(Module1.ry<string>(-2035361896), entry.OverallDifficulty, MaxDensityMid)));
                    failed = true;
                }
                else return true;
            }
        }

        if (MaxDensityHigh > 0)
        {
            if (entry.CircleSize > MaxDensityHigh)
            {
                if (analyzer.collectReports)
                {
                    analyzer.reports.Add(new AiReportDifficulty(Difficulty,
                        string.Format(Module1.rx<string>(1981073889), entry.CircleSize, MaxDensityHigh)));
                    failed = true;
                }
                else return true;
            }
        }

        // Counts the strain reports already gathered by the editor's help overlay. This limit has
        // no zero guard, so a limit of 0 flags any strain report at all.
        int strainCount = BeatmapEditorHost.Instance.HelpOverlay.ReportsByType[AiModType.Strain].Count;
		if (strainCount > MaxSpinnerCount)
		{
		    if (analyzer.collectReports)
		    {
		        analyzer.reports.Add(new AiReportDifficulty(Difficulty,
		            string.Format(Module1.rx<string>(627393040), strainCount, MaxSpinnerCount)));
		        failed = true;
		    }
		    else return true;
		}
		
		// The limit shown in the message is converted back to the beatmap's own scale: Easy's 2 at
		// factor 0.667 shows as 3.
		if (entry.SliderMultiplier * tempoFactor > MaxJumpSpeed)
		{
            if (analyzer.collectReports)
            {
                analyzer.reports.Add(new AiReportDifficulty(Difficulty,
                    string.Format(Module1.rw<string>(-1656239247), entry.SliderMultiplier, Math.Round(MaxJumpSpeed / tempoFactor, 2))));
                failed = true;
            }
            else return true;
        }
        else
        {
            // Reached only when the base multiplier passes. The first timing point with a positive
            // velocity multiplier is tested on top of it, and maps without such a point skip this
            // check.
            TimingPoint timingPoint = AudioEngine.TimingPoints.Find(point => point.VelocityMultiplier > 0);
            if (timingPoint != null && entry.SliderMultiplier * tempoFactor * timingPoint.VelocityMultiplier > MaxJumpSpeed)
            {
                if (analyzer.collectReports)
                {
                    analyzer.reports.Add(new AiReportDifficulty(Difficulty,
                        string.Format(Module1.ry<string>(2103048790), entry.SliderMultiplier, Math.Round(MaxJumpSpeed / tempoFactor, 2), timingPoint.VelocityMultiplier)));
                    failed = true;
                }
                else return true;
            }
        }

        HitObject previous = null;
        List<HitObject> stream = new List<HitObject>();

        // Walks the objects in stored order and compares each with the one before it, held in
        // previous.
        for (int i = 0; i < analyzer.currentObjects.HitObjectCount; i++)
        {
            HitObject current = analyzer.currentObjects.HitObjects[i];

            if (MinComboLength > 0)
            {
                // Checked on the last object of a combo, so with MinComboLength 9 a combo that
                // reaches number 9 or more is flagged.
                if (current.LastInCombo && current.ComboNumber >= MinComboLength)
                {
                    if (analyzer.collectReports)
                    {
                        analyzer.reports.Add(new AiReportDifficultyOneObject(Difficulty,
                            string.Format(Module1.rz<string>(-919425699), current.ComboNumber, MinComboLength), current));
                        failed = true;
                    }
                    else return true;
                }
            }
		    
            if (MinSliderLength > 0)
            {
                // Only hold objects have their Length checked. A limit of zero, as in HardRule and
                // InsaneRule, turns this check off.
                if (current is HoldObjectBase)
                {
                    if (current.Length < MinSliderLength)
                    {
                        if (analyzer.collectReports)
                        {
                            analyzer.reports.Add(new AiReportDifficultyOneObject(Difficulty,
                                string.Format(Module1.rx<string>(63132678), current.Length, MinSliderLength), current));
                            failed = true;
                        }
                        else return true;
                    }
                }
            }

            // The first object has no predecessor, so the gap, stream and spacing checks start
            // from the second object.
            if (previous != null)
            {
                // Time from the end of the previous object to the start of this one. Overlapping
                // objects give a negative gap, which falls under any positive limit.
                int gap = current.StartTime - previous.EndTime;

                if (MinTwoObjectGap != 0)
                {
                    if (gap < MinTwoObjectGap)
                    {
                        if (analyzer.collectReports)
                        {
                            analyzer.reports.Add(new AiReportDifficultyTwoObjects(Difficulty,
                                string.Format(Module1.rx<string>(-483598436), gap, MinTwoObjectGap), previous, current));
                            failed = true;
                        }
                        else return true;
                    }
                }
                
                // Gaps below StreamGapTime grow the current run, which is seeded with previous on
                // its first entry. The last object never joins a run, so a run still open at the
                // end is judged there.
                if (StreamGapTime != 0 && gap < StreamGapTime && i < analyzer.currentObjects.HitObjectCount - 1)
                {
                    if (stream.Count == 0)
                    {
                        stream.Add(previous);
                    }
                    stream.Add(current);
                }
                else
                {
                    // A run is judged when a wide gap ends it: with StreamGapTime 250, gaps of
                    // 200, 200 and 200 followed by 500 give four objects, which is above the
                    // default 3, so the run is flagged.
                    if (stream.Count > MinStreamLength)
                    {
                        if (analyzer.collectReports)
                        {
                            // The message quotes only the first gap of the run, while the report
                            // carries the run's start time and all of its objects.
                            AiReport report = new AiReportDifficulty(Difficulty,
                                string.Format(Module1.rz<string>(-75536459), stream.Count, stream[1].StartTime - stream[0].EndTime, StreamGapTime));
                                
                            report.Time = stream[0].StartTime;
                            
                            foreach (HitObject hitObject in stream)
                            {
                                report.RelatedHitObjects.Add(hitObject);
                            }
                                
                            analyzer.reports.Add(report);
                            failed = true;
                        }
                        else return true;
                    }
                    // Cleared after every wide gap, whether flagged or not, so runs never join
                    // across such a gap.
                    stream.Clear();
                }
                
                if (MinSpacingTime > 0)
                {
                    // This limit applies only to the gap that follows a hold object.
                    if (previous is HoldObjectBase)
                    {
                        if (gap < MinSpacingTime)
                        {
                            if (analyzer.collectReports)
                            {
                                analyzer.reports.Add(new AiReportDifficultyTwoObjects(Difficulty,
                                    string.Format(Module1.ry<string>(-1901463827), gap, MinSpacingTime), previous, current));
                                failed = true;
                            }
                            else return true;
                        }
                    }
                }

                // Measured from the previous object's EndPosition to this object's Position.
                double distance = Vector2.Distance(current.Position, previous.EndPosition);
                // The allowed distance grows with gap, BPM and SpacingFactor: a 500 ms gap at 120
                // BPM under EasyRule allows 0.5 × 100 × 1 × 4.2, about 210.
                double allowedDistance = gap / 1000f * 100f * (1d / tempoFactor) * SpacingFactor;

                // Hold objects are exempt when they are the current object. A distance of 300
                // against about 210 allowed reports an excess of (int)(100 × (1 − 0.7)) = 30
                // percent.
                if (!(current is HoldObjectBase))
                {
                    if (distance > allowedDistance)
                    {
                        if (analyzer.collectReports)
                        {
                            analyzer.reports.Add(new AiReportDifficultyTwoObjects(Difficulty, 
                                string.Format(Module1.rz<string>(-1604076760), (int)(100 * (1 - allowedDistance / distance))), previous, current));
                            failed = true;
                        }
                        else return true;
                    }
                }
			}

			// Set after all the checks, so the next object is measured against this one.
			previous = current;
		}
		
		// In report mode this is true if any check failed. Otherwise, reaching here means none
		// did.
		return failed;
    }
}
/// <summary>
/// Last in the analyzer's list. Because it returns true without any checks, OsuPlayer becomes the
/// fallback level and these zero thresholds are never read.
/// </summary>
internal class AlwaysPassRule : DifficultyRule
{
    internal override BeatmapDifficulty Difficulty
    {
        get
        {
            return BeatmapDifficulty.OsuPlayer;
        }
    }
    
    internal override bool CheckDifficulty(DifficultyAnalyzer analyzer) { return true; }

	protected override int MaxDensityLow
	{
		get
		{
			return 0;
		}
	}

	protected override int MaxDensityMid
	{
		get
		{
			return 0;
		}
	}

	protected override int MaxDensityHigh
	{
		get
		{
			return 0;
		}
	}

	protected override float MaxJumpSpeed
	{
		get
		{
			return 0f;
		}
	}

	protected override float SpacingFactor
	{
		get
		{
			return 0f;
		}
	}

	protected override int MinComboLength
	{
		get
		{
			return 0;
		}
	}

	protected override int MinSliderLength
	{
		get
		{
			return 0;
		}
	}

	protected override int MinSpacingTime
	{
		get
		{
			return 0;
		}
	}

	protected override int MinTwoObjectGap
	{
		get
		{
			return 0;
		}
	}

	protected override int StreamGapTime
	{
		get
		{
			return 0;
		}
	}

	protected override int MaxSpinnerCount
	{
		get
		{
			return 0;
		}
	}
}
/// <summary>
/// Holds the strictest limits of the four graded rules: long sliders, wide gaps after hold objects
/// and at most one strain report.
/// </summary>
internal class EasyRule : DifficultyRule
{
    internal override BeatmapDifficulty Difficulty
    {
        get
        {
            return BeatmapDifficulty.Easy;
        }
    }
    
	protected override int MaxDensityLow
	{
		get
		{
			return 4;
		}
	}

	protected override int MaxDensityMid
	{
		get
		{
			return 4;
		}
	}

	protected override int MaxDensityHigh
	{
		get
		{
			return 4;
		}
	}

	protected override float MaxJumpSpeed
	{
		get
		{
			return 2f;
		}
	}

	protected override float SpacingFactor
	{
		get
		{
			return 4.2f;
		}
	}

	protected override int MinComboLength
	{
		get
		{
			return 9;
		}
	}

	protected override int MinSliderLength
	{
		get
		{
			return 1500;
		}
	}

	protected override int MinSpacingTime
	{
		get
		{
			return 1200;
		}
	}

	protected override int MinTwoObjectGap
	{
		get
		{
			return 200;
		}
	}

	protected override int StreamGapTime
	{
		get
		{
			return 250;
		}
	}

	protected override int MaxSpinnerCount
	{
		get
		{
			return 1;
		}
	}
}
/// <summary>
/// Each limit lies between EasyRule's and HardRule's.
/// </summary>
internal class NormalRule : DifficultyRule
{
    internal override BeatmapDifficulty Difficulty
    {
        get
        {
            return BeatmapDifficulty.Normal;
        }
    }
    
	protected override int MaxDensityLow
	{
		get
		{
			return 5;
		}
	}

	protected override int MaxDensityMid
	{
		get
		{
			return 5;
		}
	}

	protected override int MaxDensityHigh
	{
		get
		{
			return 6;
		}
	}

	protected override float MaxJumpSpeed
	{
		get
		{
			return 2.6f;
		}
	}

	protected override float SpacingFactor
	{
		get
		{
			return 5.6f;
		}
	}

	protected override int MinComboLength
	{
		get
		{
			return 13;
		}
	}

	protected override int MinSliderLength
	{
		get
		{
			return 400;
		}
	}

	protected override int MinSpacingTime
	{
		get
		{
			return 400;
		}
	}

	protected override int MinTwoObjectGap
	{
		get
		{
			return 140;
		}
	}

	protected override int StreamGapTime
	{
		get
		{
			return 180;
		}
	}

	protected override int MaxSpinnerCount
	{
		get
		{
			return 8;
		}
	}
}
/// <summary>
/// Shares MaxDensityMid and MaxDensityHigh with InsaneRule, so those two settings alone never tell
/// the rules apart. Slider length is not checked.
/// </summary>
internal class HardRule : DifficultyRule
{
    internal override BeatmapDifficulty Difficulty
    {
        get
        {
            return BeatmapDifficulty.Hard;
        }
    }
    
	protected override int MaxDensityLow
	{
		get
		{
			return 6;
		}
	}

	protected override int MaxDensityMid
	{
		get
		{
			return 8;
		}
	}

	protected override int MaxDensityHigh
	{
		get
		{
			return 9;
		}
	}

	protected override float MaxJumpSpeed
	{
		get
		{
			return 3.2f;
		}
	}

	protected override float SpacingFactor
	{
		get
		{
			return 8f;
		}
	}

	protected override int MinComboLength
	{
		get
		{
			return 19;
		}
	}

	protected override int MinSliderLength
	{
		get
		{
			return 0;
		}
	}

	protected override int MinSpacingTime
	{
		get
		{
			return 150;
		}
	}

	protected override int MinTwoObjectGap
	{
		get
		{
			return 80;
		}
	}

	protected override int StreamGapTime
	{
		get
		{
			return 100;
		}
	}

	protected override int MaxSpinnerCount
	{
		get
		{
			return 24;
		}
	}
}
/// <summary>
/// First in the analyzer's list, with limits as loose as or looser than HardRule's. Like HardRule,
/// it leaves slider length unchecked.
/// </summary>
internal class InsaneRule : DifficultyRule
{
    internal override BeatmapDifficulty Difficulty
    {
        get
        {
            return BeatmapDifficulty.Insane;
        }
    }
    
	protected override int MaxDensityLow
	{
		get
		{
			return 7;
		}
	}

	protected override int MaxDensityMid
	{
		get
		{
			return 8;
		}
	}

	protected override int MaxDensityHigh
	{
		get
		{
			return 9;
		}
	}

	protected override float MaxJumpSpeed
	{
		get
		{
			return 3.6f;
		}
	}

	protected override float SpacingFactor
	{
		get
		{
			return 9.4f;
		}
	}

	protected override int MinComboLength
	{
		get
		{
			return 23;
		}
	}

	protected override int MinSliderLength
	{
		get
		{
			return 0;
		}
	}

	protected override int MinSpacingTime
	{
		get
		{
			return 100;
		}
	}

	protected override int MinTwoObjectGap
	{
		get
		{
			return 40;
		}
	}

	protected override int StreamGapTime
	{
		get
		{
			return 65;
		}
	}

	protected override int MaxSpinnerCount
	{
		get
		{
			return 40;
		}
	}
}
