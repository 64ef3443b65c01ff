// ReSharper disable InconsistentNaming

namespace osu.Constants
{
	/// <summary>
	/// Build identity strings. As const fields they are copied into each calling assembly at
	/// compile time, so changing a value means rebuilding those callers.
	/// </summary>
	internal static class ModVersion
	{
		internal const string ModName = "ShineBench";
		internal const string Branch = "master";
		internal const string ShortHash = "9f6e3f7";
		internal const string Suffix = "clean";
		internal const string CommitDate = "2025-04-27";
		internal const string BuildDate = "2025-04-27"; 
	}
}
// ReSharper restore InconsistentNaming
