using System;

/// <summary>
/// Extra bits a generated object carries that the beatmap file does not store.
/// </summary>
[Flags]
internal enum HitObjectFlags
{
    None = 0,

    /// <summary>
    /// The object keeps its position when overlapping objects are stacked.
    /// </summary>
    ForceNotStack = 1
}
