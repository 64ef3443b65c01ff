/*
 * Turns a repeating Bezier slider into mania notes and holds. The constructor works out the time
 * of one span and then picks one generator from the pattern flags, the repeat count, the span
 * length and the selected beatmap's SpeedPerformance. Every generator adds its output through
 * AddNote, which appends to GeneratedObjects and takes each sound from GetSoundTypeAt. The fields
 * flags, segmentDuration and previousColumns are set before any generator runs, because the
 * generators and the sound lookup read them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;

internal class BezierSliderPattern : SliderObject
{
	/// <summary>
	/// Notes and holds built by the constructor, in the order they were generated.
	/// </summary>
	internal List<ManiaHitObject> GeneratedObjects;

	private HitObjectFlags flags;

	private int segmentDuration;

	/// <summary>
	/// Columns taken by earlier objects. GenerateRandomSingles reads it to keep its first note out
	/// of those columns.
	/// </summary>
	private bool[] previousColumns;

	internal BezierSliderPattern(Vector2 position, int startTime, HitObjectSoundType soundType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> pointSoundTypes, BeatmapData beatmap, HitObjectFlags patternFlags, bool[] lastColumns) : base(position, startTime, false, soundType, CurveTypes.Bezier, repeatCount, length, points, pointSoundTypes, beatmap, 0)
	{
		GeneratedObjects = new List<ManiaHitObject>();
		EndTime = CurveEndTime;
		flags = patternFlags;
		// Integer time of one span. For example, a 1200 ms slider with 3 repeats gives 400, which
		// falls past the 200 branch and, not being over 400, reaches GenerateHoldWithNotes.
		segmentDuration = (EndTime - StartTime) / repeatCount;
		int column = ColumnLayout.GetColumnFromPosition(position, false);
		previousColumns = lastColumns;
		// When bit 65536 of the flags is set, the whole slider becomes one object in the column of
		// its position, and no pattern is generated.
		if (((int)flags & 65536) > 0)
		{
			AddNote(column, StartTime, EndTime);
		}
		else if (repeatCount > 1)
		{
			// Shorter spans get denser patterns: a single hold or chord up to 90 ms, random
			// singles up to 120, a zigzag up to 160 and pairs up to 200.
			if (segmentDuration <= 90)
			{
				GenerateChords(1, StartTime, EndTime - StartTime, 1);
			}
			else if (segmentDuration <= 120)
			{
				// Also sets the flag bit that GenerateRandomSingles tests, so its first note
				// avoids previousColumns.
				flags |= (HitObjectFlags.ForceNotStack);
				GenerateRandomSingles(StartTime, segmentDuration, repeatCount);
			}
			else if (segmentDuration <= 160)
			{
				GenerateZigzag(StartTime, segmentDuration, repeatCount);
			}
			else if (segmentDuration <= 200)
			{
				GeneratePairs(StartTime, segmentDuration, repeatCount, RandomHelper.dil.Next(1, ColumnLayout.ColumnCount - 1));
			}
			else
			{
				int duration = EndTime - StartTime;
				if (duration >= 4000)
				{
					GenerateRandomNotes(StartTime, duration, 1, 1f, 1f, 0.77f);
				}
				else if (segmentDuration > 400 && duration < 4000 && repeatCount < ColumnLayout.ColumnCount - 1 - ColumnLayout.SpecialColumnState)
				{
					GenerateStaggeredHolds(repeatCount, startTime, segmentDuration);
				}
				else
				{
					GenerateHoldWithNotes(StartTime, segmentDuration, repeatCount);
				}
			}
		}
		else if (segmentDuration <= 110)
		{
			flags |= (HitObjectFlags.ForceNotStack);
			// From 80 ms up, a second note is added one span later. Below 80 ms there is only one
			// note.
			GenerateRandomSingles(StartTime, segmentDuration, (segmentDuration >= 80) ? 1 : 0);
		}
		else if (BeatmapLibrary.SelectedBeatmapEntry.SpeedPerformance > 6.5)
		{
			// Sound bits 4 and 8 lower the chances passed on to GenerateRandomNotes compared with
			// the plain case.
			if (((int)soundType & 12) > 0)
			{
				GenerateRandomNotes(StartTime, EndTime - StartTime, 1, 0.97f, 0.64f, 0.15f);
			}
			else
			{
				GenerateRandomNotes(StartTime, EndTime - StartTime, 1, 1f, 0.7f, 0.22f);
			}
		}
		else if (BeatmapLibrary.SelectedBeatmapEntry.SpeedPerformance > 4.0)
		{
			GenerateRandomNotes(StartTime, EndTime - StartTime, 1, 1f, 0.92f, 0.57f);
		}
		else
		{
			GenerateRandomNotes(StartTime, EndTime - StartTime, 1, 1f, 1f, 0.83f);
		}
	}

	/// <summary>
	/// Raises the three chances to minimums that depend on the column count (4, 5 or 6 columns). It
	/// then passes them to RandomHelper.dip, and the result is used as the chord size for
	/// GenerateChords.
	/// </summary>
	private void GenerateRandomNotes(int startTime, int duration, int repeats, float firstChance, float secondChance, float thirdChance)
	{
		if (ColumnLayout.ColumnCount == 4)
		{
			firstChance = 1f;
			secondChance = Math.Max(secondChance, 0.96f);
			thirdChance = Math.Max(thirdChance, 0.7f);
		}
		else if (ColumnLayout.ColumnCount == 5)
		{
			firstChance = Math.Max(firstChance, 0.97f);
			secondChance = Math.Max(secondChance, 0.9f);
			thirdChance = Math.Max(thirdChance, 0.66f);
		}
		else if (ColumnLayout.ColumnCount == 6)
		{
			firstChance = Math.Max(firstChance, 0.9f);
			secondChance = Math.Max(secondChance, 0.8f);
			thirdChance = Math.Max(thirdChance, 0.6f);
		}
		GenerateChords(RandomHelper.dip(thirdChance, secondChance, firstChance, 1f, 1f), startTime, duration, repeats);
	}

	/// <summary>
	/// Picks the sound of the span that contains the given time. For example, with segmentDuration
	/// 150, a time 320 ms after StartTime gives index 2. Any index past the end of SoundTypes falls
	/// back to the last entry.
	/// </summary>
	private HitObjectSoundType GetSoundTypeAt(int time)
	{
		if (UsesDefaultSamples)
		{
			return SoundType;
		}
		int index = (time - StartTime) / segmentDuration;
		if (index < SoundTypes.Count)
		{
			return SoundTypes[index];
		}
		return SoundTypes[SoundTypes.Count - 1];
	}

	/// <summary>
	/// Equal times make a plain note. Otherwise it makes a hold whose head sound is taken at the
	/// start and whose HitSoundType is taken at the end. VolumeDivisor records how many objects
	/// share the moment.
	/// </summary>
	private void AddNote(int column, int startTime, int endTime, int siblings = 1, bool playRelease = true)
	{
		if (startTime == endTime)
		{
			GeneratedObjects.Add(new ManiaHitObject(column, startTime, GetSoundTypeAt(startTime))
			{
				VolumeDivisor = siblings
			});
		}
		else
		{
			GeneratedObjects.Add(new HoldNote(column, startTime, endTime, GetSoundTypeAt(startTime))
			{
				HitSoundType = GetSoundTypeAt(endTime),
				ShouldPlayRelease = playRelease,
				VolumeDivisor = siblings
			});
		}
	}

	/// <summary>
	/// Each hold starts one interval after the one before, and all of them end together. For
	/// example, with count 3, interval 500 and start 1000, the holds start at 1000, 1500 and 2000
	/// and all end at 2500, each in a different column.
	/// </summary>
	private void GenerateStaggeredHolds(int count, int startTime, int interval)
	{
		int noteStart = startTime;
		int noteEnd = startTime + interval * count;
		int remaining = count;
		bool[] usedColumns = new bool[ColumnLayout.ColumnCount];
		int column;
		for (column = ColumnLayout.GetColumnFromPosition(Position, true); remaining > 0; remaining--)
		{
			while (usedColumns[column])
			{
				column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
			}
			AddNote(column, noteStart, noteEnd, count);
			usedColumns[column] = true;
			noteStart += interval;
		}
	}

	/// <summary>
	/// Each repeat places a chord of noteCount objects lasting one interval. The count is capped at
	/// the number of free non-special columns. Only the chord for the final repeat plays its
	/// release sound.
	/// </summary>
	private void GenerateChords(int noteCount, int startTime, int interval, int repeats)
	{
		bool[] usedColumns = new bool[ColumnLayout.ColumnCount];
		int freeColumns = ColumnLayout.ColumnCount - ColumnLayout.SpecialColumnState;
		int column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
		while (repeats > 0)
		{
			freeColumns = ColumnLayout.ColumnCount - ColumnLayout.SpecialColumnState;
			for (int i = 0; i < ColumnLayout.ColumnCount; i++)
			{
				freeColumns -= usedColumns[i] ? 1 : 0;
			}
			if (noteCount > freeColumns)
			{
				noteCount = freeColumns;
			}
			for (int j = 0; j < noteCount; j++)
			{
				while (usedColumns[column])
				{
					column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
				}
				AddNote(column, startTime, startTime + interval, noteCount, repeats == 1);
				usedColumns[column] = true;
			}
			repeats--;
			startTime += interval;
			// Rebuilds usedColumns from the chord just added, the last noteCount objects, so the
			// next chord cannot reuse any of its columns.
			usedColumns = new bool[ColumnLayout.ColumnCount];
			for (int index = GeneratedObjects.Count - 1; index > GeneratedObjects.Count - noteCount - 1; index--)
			{
				usedColumns[GeneratedObjects[index].Column] = true;
			}
		}
	}

	/// <summary>
	/// Places repeats+1 single notes, one span apart, and bounces between SpecialColumnState and
	/// the last column. For example, with 4 columns and no special column, starting at column 2 and
	/// going up gives 2, 3, 2, 1, 0, 1.
	/// </summary>
	private void GenerateZigzag(int startTime, int interval, int repeats)
	{
		int column = ColumnLayout.GetColumnFromPosition(Position, true);
		bool increasing = RandomHelper.dil.NextDouble() > 0.5;
		while (repeats >= 0)
		{
			repeats--;
			AddNote(column, startTime, startTime);
			startTime += interval;
			if (increasing)
			{
				if (column >= ColumnLayout.ColumnCount - 1)
				{
					increasing = false;
					column--;
				}
				else
				{
					column++;
				}
			}
			else if (column <= ColumnLayout.SpecialColumnState)
			{
				increasing = true;
				column++;
			}
			else
			{
				column--;
			}
		}
	}

	/// <summary>
	/// Places repeats+1 single notes, one span apart, and no note shares the column of the note
	/// just before it.
	/// </summary>
	private void GenerateRandomSingles(int startTime, int interval, int repeats)
	{
		int column = ColumnLayout.GetColumnFromPosition(Position, true);
		if (((int)flags & 2) > 0)
		{
			while (previousColumns[column])
			{
				column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
			}
		}
		int lastColumn = column;
		while (repeats >= 0)
		{
			AddNote(column, startTime, startTime);
			while (column == lastColumn)
			{
				column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
			}
			lastColumn = column;
			startTime += interval;
			repeats--;
		}
	}

	/// <summary>
	/// Places repeats+1 pairs of notes, one span apart, each marked with VolumeDivisor 2. The
	/// second note of a pair is offset from the first and wraps past the top columns. The first
	/// column of the next pair is drawn again.
	/// </summary>
	private void GeneratePairs(int startTime, int interval, int repeats, int offset)
	{
		int column = ColumnLayout.GetColumnFromPosition(Position, true);
		while (repeats >= 0)
		{
			AddNote(column, startTime, startTime, 2);
			column += offset;
			if (column >= ColumnLayout.ColumnCount - ColumnLayout.SpecialColumnState)
			{
				column = column - ColumnLayout.ColumnCount - ColumnLayout.SpecialColumnState + 1;
			}
			column += ColumnLayout.SpecialColumnState;
			AddNote(column, startTime, startTime, 2);
			column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
			startTime += interval;
			repeats--;
		}
	}

	/// <summary>
	/// A hold in the position's column covers the whole slider. At each of the repeats+1 span
	/// boundaries, noteCount notes are added in other columns. SpeedPerformance of 2.5 or below
	/// gives no extra notes.
	/// </summary>
	private void GenerateHoldWithNotes(int startTime, int interval, int repeats)
	{
		int holdColumn = ColumnLayout.GetColumnFromPosition(Position, true);
		AddNote(holdColumn, startTime, EndTime);
		bool[] usedColumns = new bool[ColumnLayout.ColumnCount];
		int column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
		int noteCount = 1;
		if (BeatmapLibrary.SelectedBeatmapEntry.SpeedPerformance > 6.5)
		{
			noteCount = RandomHelper.dip(0.37f, 1f, 1f, 1f, 1f);
		}
		else if (BeatmapLibrary.SelectedBeatmapEntry.SpeedPerformance > 4.0)
		{
			noteCount = RandomHelper.dip((ColumnLayout.ColumnCount < 6) ? 0.88f : 0.55f, 1f, 1f, 1f, 1f);
		}
		else if (BeatmapLibrary.SelectedBeatmapEntry.SpeedPerformance > 2.5)
		{
			noteCount = RandomHelper.dip((ColumnLayout.ColumnCount < 6) ? 1f : 0.76f, 1f, 1f, 1f, 1f);
		}
		else
		{
			noteCount = 0;
		}
		// When the sound at StartTime has a value of 1 or less, no notes are added at the first
		// boundary.
		bool quietStart = (int)GetSoundTypeAt(startTime) <= 1;
		while (repeats >= 0)
		{
			if (!quietStart || startTime != StartTime)
			{
				for (int i = 0; i < noteCount; i++)
				{
					while (usedColumns[column] || column == holdColumn)
					{
						column = RandomHelper.dil.Next(ColumnLayout.SpecialColumnState, ColumnLayout.ColumnCount);
					}
					// The divisor counts the hold as well as the notes added at this boundary.
					AddNote(column, startTime, startTime, noteCount + 1);
					usedColumns[column] = true;
				}
			}
			startTime += interval;
			repeats--;
			usedColumns = new bool[ColumnLayout.ColumnCount];
		}
	}
}
