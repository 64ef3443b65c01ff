/*
 * Builds a single mania object for a span of time and keeps it in ScatterObjects: a plain note if
 * the span is under 100 ms, otherwise a hold to endTime. With 8 columns, sound bit 4 and a span
 * under 1000 ms place it in column 0, and other cases draw a column from 1 upward. With other
 * column counts, a column is drawn from 0.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.GameplayElements.HitObjects;

internal class ScatterPatternObject : HoldObjectBase
{
	internal List<ManiaHitObject> ScatterObjects;

	internal ScatterPatternObject(int startTime, int endTime, HitObjectSoundType soundType) : base(startTime, endTime, soundType)
	{
		ScatterObjects = new List<ManiaHitObject>();
		if (endTime - startTime < 100)
		{
			if (ColumnLayout.ColumnCount == 8)
			{
				if (((int)soundType & 4) > 0 && endTime - startTime < 1000)
				{
					ScatterObjects.Add(new ManiaHitObject(0, startTime, soundType));
				}
				else
				{
					ScatterObjects.Add(new ManiaHitObject(RandomHelper.dil.Next(1, ColumnLayout.ColumnCount), startTime, soundType));
				}
			}
			else
			{
				ScatterObjects.Add(new ManiaHitObject(RandomHelper.dil.Next(0, ColumnLayout.ColumnCount), startTime, soundType));
			}
		}
		else if (ColumnLayout.ColumnCount == 8)
		{
			if (((int)soundType & 4) > 0 && endTime - startTime < 1000)
			{
				ScatterObjects.Add(new HoldNote(0, startTime, endTime, soundType));
			}
			else
			{
				ScatterObjects.Add(new HoldNote(RandomHelper.dil.Next(1, ColumnLayout.ColumnCount), startTime, endTime, soundType));
			}
		}
		else
		{
			ScatterObjects.Add(new HoldNote(RandomHelper.dil.Next(0, ColumnLayout.ColumnCount), startTime, endTime, soundType));
		}
	}
}
