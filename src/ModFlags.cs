/*
 * Keeps the active mods as one shared static bit mask and offers typed views over it: boolean
 * properties that set or clear single bits, a key-count property over the Key4 to Key8 bits,
 * conflict resolution, score multipliers and text labels. The properties, ResolveModConflicts and
 * GetActiveScoreMultiplier all read or write ActiveMods directly, so a change made through one is
 * seen by the others at once. ResolveModConflicts and GetScoreMultiplier also read
 * GameplayComponent.PlayMode2, and the multiplier reads the selected beatmap entry, so their
 * results depend on that global state at call time. The two string methods work only on the mask
 * passed to them.
 */
using System;

static class ModFlags
{
	/// <summary>
	/// The shared mask. Conflicting bits can sit here together until ResolveModConflicts runs.
	/// </summary>
	internal static osu_common.Mods ActiveMods;

	internal static int KeyCount
	{
		// Checks from Key4 upward and returns the first match. If several key bits are set, such
		// as Key5 and Key7, the result is 5. With none set it returns 0.
		get
		{
			if (HasActiveMod(osu_common.Mods.Key4))
			{
				return 4;
			}
			if (HasActiveMod(osu_common.Mods.Key5))
			{
				return 5;
			}
			if (HasActiveMod(osu_common.Mods.Key6))
			{
				return 6;
			}
			if (HasActiveMod(osu_common.Mods.Key7))
			{
				return 7;
			}
			if (HasActiveMod(osu_common.Mods.Key8))
			{
				return 8;
			}
			return 0;
		}
		set
		{
			// All five key bits are cleared first, so at most one remains. A value outside 4 to 8,
			// such as 0 or 9, leaves no key bit set, and the getter then returns 0.
			ActiveMods &= ~(osu_common.Mods.Key4 | osu_common.Mods.Key5 | osu_common.Mods.Key6 | osu_common.Mods.Key7 | osu_common.Mods.Key8);
			if (value == 4)
			{
				ActiveMods |= osu_common.Mods.Key4;
			}
			else if (value == 5)
			{
				ActiveMods |= osu_common.Mods.Key5;
			}
			else if (value == 6)
			{
				ActiveMods |= osu_common.Mods.Key6;
			}
			else if (value == 7)
			{
				ActiveMods |= osu_common.Mods.Key7;
			}
			else if (value == 8)
			{
				ActiveMods |= osu_common.Mods.Key8;
			}
		}
	}

	internal static bool Nightcore
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Nightcore);
		}
		// Turning this on does not add DoubleTime. ResolveModConflicts adds DoubleTime later when
		// Nightcore is present.
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Nightcore;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Nightcore;
			}
		}
	}

	internal static bool NoFail
	{
		get
		{
			return HasActiveMod(osu_common.Mods.NoFail);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.NoFail;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.NoFail;
			}
		}
	}

	internal static bool Relax
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Relax);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Relax;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Relax;
			}
		}
	}

	internal static bool Autopilot
	{
		// Reads the Relax2 bit, not Relax, which the Relax property above handles.
		get
		{
			return HasActiveMod(osu_common.Mods.Relax2);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Relax2;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Relax2;
			}
		}
	}

	internal static bool Easy
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Easy);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Easy;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Easy;
			}
		}
	}

	internal static bool TouchDevice
	{
		get
		{
			return HasActiveMod(osu_common.Mods.TouchDevice);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.TouchDevice;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.TouchDevice;
			}
		}
	}

	internal static bool Hidden
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Hidden);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Hidden;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Hidden;
			}
		}
	}

	internal static bool HardRock
	{
		get
		{
			return HasActiveMod(osu_common.Mods.HardRock);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.HardRock;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.HardRock;
			}
		}
	}

	internal static bool Flashlight
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Flashlight);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Flashlight;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Flashlight;
			}
		}
	}

	internal static bool SuddenDeath
	{
		get
		{
			return HasActiveMod(osu_common.Mods.SuddenDeath);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.SuddenDeath;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.SuddenDeath;
			}
		}
	}

	internal static bool Perfect
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Perfect);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Perfect;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Perfect;
			}
		}
	}

	internal static bool DoubleTime
	{
		get
		{
			return HasActiveMod(osu_common.Mods.DoubleTime);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.DoubleTime;
			}
			else
			{
				// Clearing DoubleTime also clears Nightcore, so this setter never leaves Nightcore
				// set without DoubleTime.
				ActiveMods &= ~(osu_common.Mods.DoubleTime | osu_common.Mods.Nightcore);
			}
		}
	}

	internal static bool HalfTime
	{
		get
		{
			return HasActiveMod(osu_common.Mods.HalfTime);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.HalfTime;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.HalfTime;
			}
		}
	}

	internal static bool SpunOut
	{
		get
		{
			return HasActiveMod(osu_common.Mods.SpunOut);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.SpunOut;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.SpunOut;
			}
		}
	}

	internal static bool Autoplay
	{
		get
		{
			return HasActiveMod(osu_common.Mods.Autoplay);
		}
		set
		{
			if (value)
			{
				ActiveMods |= osu_common.Mods.Autoplay;
			}
			else
			{
				ActiveMods &= ~osu_common.Mods.Autoplay;
			}
		}
	}

	/// <summary>
	/// Only Autoplay makes a mask unrankable here. Any other combination, None included, returns
	/// true.
	/// </summary>
	public static bool IsRankable(osu_common.Mods a)
	{
		if (ContainsFlag(osu_common.Mods.Autoplay, a))
		{
			return false;
		}
		return true;
	}

	public static bool HasNoAutoplay()
	{
		return !HasActiveMod(osu_common.Mods.Autoplay);
	}

	/// <summary>
	/// Setting the mask to None also drops the key bits, so KeyCount reads 0 afterwards.
	/// </summary>
	internal static void ClearMods()
	{
		ActiveMods = osu_common.Mods.None;
	}

	internal static void ResolveModConflicts()
	{
		// The mode-specific removals run before the pairwise loop, so bits stripped here never
		// trigger their own cases below.
		osu_common.PlayModes playMode = GameplayComponent.PlayMode2;
		switch (playMode)
		{
		case osu_common.PlayModes.Taiko:
			ActiveMods &= ~(osu_common.Mods.SpunOut | osu_common.Mods.Relax2);
			break;
		case osu_common.PlayModes.CatchTheBeat:
			ActiveMods &= ~(osu_common.Mods.SpunOut | osu_common.Mods.Relax2);
			break;
		case osu_common.PlayModes.Osu:
			break;
		case osu_common.PlayModes.OsuMania:
			break;
		}
		// Key bits are kept only in OsuMania. Every other mode loses them, including a mode not
		// listed in the switch.
		if (GameplayComponent.PlayMode2 != osu_common.PlayModes.OsuMania)
		{
			ActiveMods &= ~(osu_common.Mods.Key4 | osu_common.Mods.Key5 | osu_common.Mods.Key6 | osu_common.Mods.Key7 | osu_common.Mods.Key8);
		}
		// Walks single bits by doubling, starting at NoFail and stopping before 1048576 (2^20).
		// Each case therefore matches exactly one bit.
		for (osu_common.Mods bit = osu_common.Mods.NoFail; (int)bit < 1048576; bit = (osu_common.Mods)((int)bit * 2))
		{
			// Reads the current mask at every step, so a bit cleared by an earlier case is
			// skipped. Of two conflicting mods such as Easy and HardRock, the one with the lower
			// bit is met first and removes the other, whose case then never runs.
			osu_common.Mods mods = ActiveMods & bit;
			if (mods == osu_common.Mods.None)
			{
				continue;
			}
			switch (mods)
			{
			case osu_common.Mods.NoFail:
				ActiveMods &= ~osu_common.Mods.SuddenDeath;
				ActiveMods &= ~osu_common.Mods.Perfect;
				ActiveMods &= ~osu_common.Mods.Relax2;
				ActiveMods &= ~osu_common.Mods.Relax;
				break;
			case osu_common.Mods.Easy:
				ActiveMods &= ~osu_common.Mods.HardRock;
				break;
			case osu_common.Mods.HardRock:
				ActiveMods &= ~osu_common.Mods.Easy;
				break;
			case osu_common.Mods.SuddenDeath:
				ActiveMods &= ~osu_common.Mods.NoFail;
				ActiveMods &= ~osu_common.Mods.Autoplay;
				ActiveMods &= ~osu_common.Mods.Relax2;
				ActiveMods &= ~osu_common.Mods.Relax;
				break;
			case osu_common.Mods.DoubleTime:
				ActiveMods &= ~osu_common.Mods.HalfTime;
				break;
			// This case adds DoubleTime rather than removing anything. Whether DoubleTime's own
			// case then runs depends on whether its bit is higher than Nightcore's.
			case osu_common.Mods.Nightcore:
				ActiveMods |= osu_common.Mods.DoubleTime;
				break;
			// HalfTime removes both DoubleTime and Nightcore. For a mask holding Nightcore and
			// HalfTime, which side survives depends on the order in which their bits are met.
			case osu_common.Mods.HalfTime:
				ActiveMods &= ~osu_common.Mods.DoubleTime;
				ActiveMods &= ~osu_common.Mods.Nightcore;
				break;
			case osu_common.Mods.Relax:
				ActiveMods &= ~osu_common.Mods.Relax2;
				ActiveMods &= ~osu_common.Mods.Autoplay;
				ActiveMods &= ~osu_common.Mods.NoFail;
				ActiveMods &= ~osu_common.Mods.SuddenDeath;
				ActiveMods &= ~osu_common.Mods.Perfect;
				break;
			case osu_common.Mods.Relax2:
				ActiveMods &= ~osu_common.Mods.SpunOut;
				ActiveMods &= ~osu_common.Mods.Relax;
				ActiveMods &= ~osu_common.Mods.Autoplay;
				ActiveMods &= ~osu_common.Mods.NoFail;
				ActiveMods &= ~osu_common.Mods.SuddenDeath;
				ActiveMods &= ~osu_common.Mods.Perfect;
				break;
			case osu_common.Mods.SpunOut:
				ActiveMods &= ~osu_common.Mods.Autoplay;
				ActiveMods &= ~osu_common.Mods.Relax2;
				break;
			case osu_common.Mods.Autoplay:
				ActiveMods &= ~osu_common.Mods.SpunOut;
				ActiveMods &= ~osu_common.Mods.Relax;
				ActiveMods &= ~osu_common.Mods.Relax2;
				ActiveMods &= ~osu_common.Mods.SuddenDeath;
				ActiveMods &= ~osu_common.Mods.Perfect;
				break;
			}
		}
	}

	/// <summary>
	/// Returns true when any bit of the argument is set in ActiveMods. Passing several flags at
	/// once therefore asks whether at least one of them is active.
	/// </summary>
	internal static bool HasActiveMod(osu_common.Mods a)
	{
		return ContainsFlag(ActiveMods, a);
	}

	internal static bool ContainsFlag(osu_common.Mods a, osu_common.Mods b)
	{
		// A shared bit gives a nonzero AND, and None on either side gives false. Because AND is
		// symmetric, the order of the arguments does not matter.
		return (int)(a & b) > 0;
	}

	internal static double GetActiveScoreMultiplier()
	{
		return GetScoreMultiplier(ActiveMods);
	}

	internal static double GetScoreMultiplier(osu_common.Mods a)
	{
		// Starts at 1.0 and multiplies in one factor per present mod, so the factors combine. For
		// example, in Osu mode Hidden plus DoubleTime gives 1.0 × 1.06 × 1.12 = 1.1872, and NoFail
		// plus HardRock gives 0.5 × 1.06 = 0.53.
		double num = 1.0;
		// The factors follow the global play mode, not anything in the mask. A mode with no case
		// here returns 1.0.
		switch (GameplayComponent.PlayMode2)
		{
		case osu_common.PlayModes.Osu:
		case osu_common.PlayModes.Taiko:
			if (ContainsFlag(a, osu_common.Mods.NoFail))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.Easy))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.HalfTime))
			{
				num *= 0.3;
			}
			if (ContainsFlag(a, osu_common.Mods.Hidden))
			{
				num *= 1.06;
			}
			if (ContainsFlag(a, osu_common.Mods.HardRock))
			{
				num *= 1.06;
			}
			if (ContainsFlag(a, osu_common.Mods.DoubleTime))
			{
				num *= 1.12;
			}
			if (ContainsFlag(a, osu_common.Mods.Flashlight))
			{
				num *= 1.12;
			}
			if (ContainsFlag(a, osu_common.Mods.SpunOut))
			{
				num *= 0.9;
			}
			// Either Relax bit zeroes the product, so no other mod can raise it above 0.
			if (ContainsFlag(a, osu_common.Mods.Relax) || ContainsFlag(a, osu_common.Mods.Relax2))
			{
				num *= 0.0;
			}
			break;
		case osu_common.PlayModes.CatchTheBeat:
			if (ContainsFlag(a, osu_common.Mods.NoFail))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.Easy))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.HalfTime))
			{
				num *= 0.3;
			}
			if (ContainsFlag(a, osu_common.Mods.Hidden))
			{
				num *= 1.06;
			}
			// Compared with the Osu and Taiko table, CatchTheBeat swaps two factors: HardRock gets
			// 1.12 and DoubleTime gets 1.06.
			if (ContainsFlag(a, osu_common.Mods.HardRock))
			{
				num *= 1.12;
			}
			if (ContainsFlag(a, osu_common.Mods.DoubleTime))
			{
				num *= 1.06;
			}
			if (ContainsFlag(a, osu_common.Mods.Flashlight))
			{
				num *= 1.12;
			}
			if (ContainsFlag(a, osu_common.Mods.SpunOut))
			{
				num *= 0.9;
			}
			if (ContainsFlag(a, osu_common.Mods.Relax) || ContainsFlag(a, osu_common.Mods.Relax2))
			{
				num *= 0.0;
			}
			break;
		case osu_common.PlayModes.OsuMania:
			if (ContainsFlag(a, osu_common.Mods.NoFail))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.Easy))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.HalfTime))
			{
				num *= 0.3;
			}
			if (ContainsFlag(a, osu_common.Mods.Hidden))
			{
				num *= 1.0;
			}
			if (ContainsFlag(a, osu_common.Mods.HardRock))
			{
				num *= 1.0;
			}
			if (ContainsFlag(a, osu_common.Mods.DoubleTime))
			{
				num *= 1.0;
			}
			if (ContainsFlag(a, osu_common.Mods.Flashlight))
			{
				num *= 1.0;
			}
			if (ContainsFlag(a, osu_common.Mods.SpunOut))
			{
				num *= 0.9;
			}
			// In OsuMania, Relax halves the product and only Relax2 zeroes it.
			if (ContainsFlag(a, osu_common.Mods.Relax))
			{
				num *= 0.5;
			}
			if (ContainsFlag(a, osu_common.Mods.Relax2))
			{
				num *= 0.0;
			}
			break;
		}
		// Applies a further 0.86 when the resolved key count differs from the entry's own count.
		// For example, NoFail with a mismatch gives 0.5 × 0.86 = 0.43. This check ignores the mask
		// argument and reads the selected beatmap entry.
		if (GameplayComponent.PlayMode2 == osu_common.PlayModes.OsuMania && ColumnLayout.ResolveKeyCount(BeatmapLibrary.SelectedBeatmapEntry) != ColumnLayout.GetKeyCount(BeatmapLibrary.SelectedBeatmapEntry))
		{
			num *= 0.86;
		}
		// Keeps the result at 0 or above. Every factor in these tables is non-negative, so the
		// product passes through unchanged.
		return System.Math.Max(0.0, num);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static string ToModsString(osu_common.Mods a, bool b)
	{
		// An empty mask skips label building, and b chooses between an empty string and a fixed
		// label.
		if (a == osu_common.Mods.None)
		{
			if (!b)
			{
				return "";
			}
			return Module1.rz<string>(-339860295);
		}
		// Labels are appended in the fixed order below, not in bit order.
		string text = string.Empty;
		if (ContainsFlag(osu_common.Mods.Autoplay, a))
		{
			text += Module1.rw<string>(-1267351058);
		}
		if (ContainsFlag(osu_common.Mods.SpunOut, a))
		{
			text += Module1.rx<string>(1136345559);
		}
		if (ContainsFlag(osu_common.Mods.Easy, a))
		{
			text += Module1.rz<string>(-1847529682);
		}
		if (ContainsFlag(osu_common.Mods.NoFail, a))
		{
			text += Module1.rz<string>(-56407355);
		}
		if (ContainsFlag(osu_common.Mods.Hidden, a))
		{
			text += Module1.rz<string>(2034808716);
		}
		// Nightcore takes the place of the DoubleTime label, so a mask holding both shows only
		// one.
		if (ContainsFlag(osu_common.Mods.Nightcore, a))
		{
			text += Module1.ry<string>(1427398914);
		}
		else if (ContainsFlag(osu_common.Mods.DoubleTime, a))
		{
			text += Module1.rz<string>(56127799);
		}
		if (ContainsFlag(osu_common.Mods.HalfTime, a))
		{
			text += Module1.sa<string>(1351064988);
		}
		if (ContainsFlag(osu_common.Mods.HardRock, a))
		{
			text += Module1.rz<string>(806362159);
		}
		if (ContainsFlag(osu_common.Mods.Relax, a))
		{
			text += Module1.rw<string>(-1779626653);
		}
		if (ContainsFlag(osu_common.Mods.Relax2, a))
		{
			text += Module1.rx<string>(849833066);
		}
		// Perfect likewise takes the place of SuddenDeath.
		if (ContainsFlag(osu_common.Mods.Perfect, a))
		{
			text += Module1.sa<string>(-27525139);
		}
		else if (ContainsFlag(osu_common.Mods.SuddenDeath, a))
		{
			text += Module1.rx<string>(-1571016139);
		}
		if (ContainsFlag(osu_common.Mods.Flashlight, a))
		{
			text += Module1.rw<string>(-813775567);
		}
		// Only the first key bit from Key4 upward gets a label, matching how KeyCount picks one.
		if (ContainsFlag(osu_common.Mods.Key4, a))
		{
			text += Module1.ry<string>(-894148544);
		}
		else if (ContainsFlag(osu_common.Mods.Key5, a))
		{
			text += Module1.rz<string>(656315287);
		}
		else if (ContainsFlag(osu_common.Mods.Key6, a))
		{
			text += Module1.sa<string>(-1406115266);
		}
		else if (ContainsFlag(osu_common.Mods.Key7, a))
		{
			text += Module1.sa<string>(-233347652);
		}
		else if (ContainsFlag(osu_common.Mods.Key8, a))
		{
			text += Module1.rz<string>(937528757);
		}
		// Strips commas from both ends of the joined text only, leaving inner ones in place.
		text = text.Trim(new char[]
		{
			','
		});
		// The text can still be empty for a non-None mask whose bits have no label here, such as
		// TouchDevice alone. In that case b again picks the empty or the fixed result.
		if (text.Length == 0)
		{
			if (!b)
			{
				return "";
			}
			return Module1.ry<string>(325600692);
		}
		return text;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static string ToModsFullString(osu_common.Mods a, bool b, bool e)
	{
		// Unlike ToModsString, an empty mask returns an empty string whatever b is.
		if (a == osu_common.Mods.None)
		{
			return "";
		}
		string text = string.Empty;
		if (ContainsFlag(osu_common.Mods.Autoplay, a))
		{
			text += Module1.rx<string>(329395824);
		}
		if (ContainsFlag(osu_common.Mods.SpunOut, a))
		{
			text += Module1.rx<string>(-901580289);
		}
		if (ContainsFlag(osu_common.Mods.Easy, a))
		{
			text += Module1.rx<string>(-363613799);
		}
		if (ContainsFlag(osu_common.Mods.NoFail, a))
		{
			text += Module1.sa<string>(1413232452);
		}
		if (ContainsFlag(osu_common.Mods.Hidden, a))
		{
			text += Module1.rz<string>(1087575629);
		}
		if (ContainsFlag(osu_common.Mods.Nightcore, a))
		{
			text += Module1.ry<string>(529269982);
		}
		else if (ContainsFlag(osu_common.Mods.DoubleTime, a))
		{
			text += Module1.ry<string>(630206828);
		}
		if (ContainsFlag(osu_common.Mods.HalfTime, a))
		{
			text += Module1.rw<string>(-1113263285);
		}
		if (ContainsFlag(osu_common.Mods.HardRock, a))
		{
			text += Module1.sa<string>(1793793746);
		}
		if (ContainsFlag(osu_common.Mods.Relax, a))
		{
			text += Module1.sa<string>(954961828);
		}
		if (ContainsFlag(osu_common.Mods.Relax2, a))
		{
			text += Module1.rx<string>(-910344913);
		}
		if (ContainsFlag(osu_common.Mods.Perfect, a))
		{
			text += Module1.rx<string>(-372378423);
		}
		else if (ContainsFlag(osu_common.Mods.SuddenDeath, a))
		{
			text += Module1.ry<string>(327396290);
		}
		if (ContainsFlag(osu_common.Mods.Flashlight, a))
		{
			text += Module1.rz<string>(787481885);
		}
		if (ContainsFlag(osu_common.Mods.Key4, a))
		{
			text += Module1.sa<string>(939419962);
		}
		else if (ContainsFlag(osu_common.Mods.Key5, a))
		{
			text += Module1.rx<string>(1110051687);
		}
		else if (ContainsFlag(osu_common.Mods.Key6, a))
		{
			text += Module1.rx<string>(1648018177);
		}
		else if (ContainsFlag(osu_common.Mods.Key7, a))
		{
			text += Module1.rz<string>(581291851);
		}
		else if (ContainsFlag(osu_common.Mods.Key8, a))
		{
			text += Module1.rx<string>(-1439546779);
		}
		text = text.Trim(new char[]
		{
			','
		});
		// The empty check comes before wrapping, so b and e never add pieces to an empty result. A
		// mask holding only unlabeled bits, such as TouchDevice, returns "".
		if (text.Length == 0)
		{
			return "";
		}
		// b wraps the trimmed text in a fixed prefix and suffix. Then e appends one more fixed
		// piece, so with both set the e piece comes after the closing suffix.
		if (b)
		{
			text = Module1.sa<string>(261929189) + text + Module1.rz<string>(2123486996);
		}
		if (e)
		{
			text += Module1.rz<string>(-1261758931);
		}
		return text;
	}
}
