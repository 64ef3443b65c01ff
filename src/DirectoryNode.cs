/// <summary>
/// Models one folder in a path tree, holding beatmap entries and child folders. CollectEntries
/// flattens the tree depth-first: each subfolder comes first, followed by its own contents, and
/// this folder's beatmaps come last.
/// </summary>
internal class DirectoryNode
{
    internal System.Collections.Generic.List<BeatmapEntry> Beatmaps;
    internal System.Collections.Generic.List<DirectoryNode> Subdirectories;
    internal int Depth;
    internal string Name;
    internal string FullPath;
    internal DirectoryNode Parent;
    internal DirectoryNode(string Path, DirectoryNode Parent)
    {
        // With a path such as "a\b\c", Name becomes "c". A path with no backslash keeps the whole
        // string.
        var SplitPath = Path.Split('\\');
        Name = SplitPath[SplitPath.Length - 1];

        FullPath = Path;
        Subdirectories = new System.Collections.Generic.List<DirectoryNode>();
        Beatmaps = new System.Collections.Generic.List<BeatmapEntry>();
        this.Parent = Parent;

        // Depth counts parent links, so a root is 0 and a grandchild is 2.
        var Aux = this;
        while (Aux.Parent != null)
        {
            Depth++;
            Aux = Aux.Parent;
        }
    }

    internal System.Collections.Generic.List<ScoreNode> CollectEntries(ScoreNode Parent)
    {
        var Stored = new System.Collections.Generic.List<ScoreNode>();

        foreach (var Dir in Subdirectories)
        {
            Stored.Add(new ScoreNode(Dir, this.Depth));
            // The caller's Parent is passed down unchanged, so beatmaps at every level get that
            // same ScoreNode parent.
            Stored.AddRange(Dir.CollectEntries(Parent));
        }

        foreach (var Blob in Beatmaps)
        {
            Stored.Add(new ScoreNode(Blob, this.Depth, Parent));
        }

        return Stored;
    }
}
