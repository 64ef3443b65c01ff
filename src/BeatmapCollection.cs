using System;
using System.Collections.Generic;
using osu.GameplayElements.Beatmaps;

/// <summary>
/// The beatmaps as song selection shows them: the folder tree the library scans into (Root), and
/// the flat list of panels (Nodes) that BuildTree makes from all beatmaps, grouped and sorted as
/// the screen asks. A group's header panel comes before the panels of its beatmaps, which have it
/// as Parent.
/// </summary>
internal static class BeatmapCollection
{
    /// <summary>
    /// The beatmap folder; its subfolders are the sets. Set by the first FindDirectory.
    /// </summary>
    internal static DirectoryNode Root = new DirectoryNode(string.Empty, null);

    /// <summary>
    /// The panels, in screen order.
    /// </summary>
    internal static List<ScoreNode> Nodes;

    /// <summary>
    /// The sprites of all panels, for the screen's sprite manager.
    /// </summary>
    internal static List<AnimatedSprite2> NodeSprites;

    /// <summary>
    /// How the panels are grouped now; Search while a search is shown.
    /// </summary>
    internal static TreeGroupMode ActiveGroupMode = TreeGroupMode.Show_All;

    /// <summary>
    /// The grouping before the current search, to go back to.
    /// </summary>
    internal static TreeGroupMode LastGroupMode = TreeGroupMode.Show_All;

    internal static TreeSortMode SortMode = TreeSortMode.Title;

    /// <summary>
    /// Draw depth handed to the next panel sprite; NextDepth moves it on so each panel draws over
    /// the one before.
    /// </summary>
    internal static float CurrentDepth = 0.5f;

    /// <summary>
    /// All beatmaps the library knows.
    /// </summary>
    internal static List<BeatmapEntry> Beatmaps
    {
        get
        {
            if (BeatmapLibrary.Beatmaps == null)
                BeatmapLibrary.Beatmaps = new List<BeatmapEntry>();
            return BeatmapLibrary.Beatmaps;
        }
    }

    internal static int TotalCount
    {
        get { return Nodes == null ? 0 : Nodes.Count; }
    }

    internal static void NextDepth()
    {
        CurrentDepth += 0.00001f;
        if (CurrentDepth >= 0.9f)
            CurrentDepth = 0.5f;
    }

    /// <summary>
    /// The folder node of a path under Root, made (with its parents) when missing; null for a
    /// path outside Root.
    /// </summary>
    internal static DirectoryNode FindDirectory(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        path = path.TrimEnd('\\', '/');
        if (Root.FullPath.Length == 0)
            Root = new DirectoryNode(path, null);
        if (string.Equals(path, Root.FullPath, StringComparison.OrdinalIgnoreCase))
            return Root;
        if (!path.StartsWith(Root.FullPath, StringComparison.OrdinalIgnoreCase))
            return null;
        int separator = path.LastIndexOfAny(new[] { '\\', '/' });
        if (separator <= 0)
            return null;
        DirectoryNode parent = FindDirectory(path.Substring(0, separator));
        if (parent == null)
            return null;
        DirectoryNode node = parent.Subdirectories.Find(d => string.Equals(d.FullPath, path, StringComparison.OrdinalIgnoreCase));
        if (node == null)
        {
            node = new DirectoryNode(path, parent);
            parent.Subdirectories.Add(node);
        }
        return node;
    }

    /// <summary>
    /// Makes the panels of all beatmaps for the grouping: a header per group (by the first letter
    /// of artist, creator or title, by folder, or by mode) with its beatmaps sorted by SortMode
    /// under it, or a plain list. With playableOnly, beatmaps whose file could not be read are
    /// left out.
    /// </summary>
    internal static void BuildTree(TreeGroupMode mode, bool playableOnly)
    {
        if (mode != TreeGroupMode.Search)
            LastGroupMode = mode;
        ActiveGroupMode = mode;
        CurrentDepth = 0.5f;

        List<BeatmapEntry> beatmaps = Beatmaps.FindAll(b => b != null && (!playableOnly || b.IsValid));
        beatmaps.Sort(CompareBySortMode);

        Nodes = new List<ScoreNode>();
        Func<BeatmapEntry, string> groupKey = GroupKey(mode);
        if (groupKey == null)
        {
            foreach (BeatmapEntry beatmap in beatmaps)
                Nodes.Add(new ScoreNode(beatmap, Nodes.Count, null));
        }
        else
        {
            SortedDictionary<string, List<BeatmapEntry>> groups = new SortedDictionary<string, List<BeatmapEntry>>(StringComparer.OrdinalIgnoreCase);
            foreach (BeatmapEntry beatmap in beatmaps)
            {
                string key = groupKey(beatmap);
                List<BeatmapEntry> group;
                if (!groups.TryGetValue(key, out group))
                    groups.Add(key, group = new List<BeatmapEntry>());
                group.Add(beatmap);
            }
            foreach (KeyValuePair<string, List<BeatmapEntry>> group in groups)
            {
                ScoreNode header = new ScoreNode(group.Key, Nodes.Count);
                Nodes.Add(header);
                foreach (BeatmapEntry beatmap in group.Value)
                {
                    ScoreNode node = new ScoreNode(beatmap, Nodes.Count, header);
                    header.Children.Add(node);
                    Nodes.Add(node);
                }
            }
        }

        NodeSprites = new List<AnimatedSprite2>();
        foreach (ScoreNode node in Nodes)
            NodeSprites.AddRange(node.Sprites);
    }

    private static Func<BeatmapEntry, string> GroupKey(TreeGroupMode mode)
    {
        switch (mode)
        {
            case TreeGroupMode.Artist:
                return b => FirstLetter(b.Artist);
            case TreeGroupMode.Creator:
                return b => FirstLetter(b.Creator);
            case TreeGroupMode.Title:
                return b => FirstLetter(b.Title);
            case TreeGroupMode.Folder:
                return b => FolderName(b.Folder);
            case TreeGroupMode.Mania_Keys:
                return b => b.Mode.ToString();
            default:
                return null;
        }
    }

    private static string FirstLetter(string text)
    {
        if (string.IsNullOrEmpty(text))
            return "#";
        char c = char.ToUpperInvariant(text[0]);
        return char.IsLetter(c) ? c.ToString() : "#";
    }

    private static string FolderName(string folder)
    {
        if (string.IsNullOrEmpty(folder))
            return string.Empty;
        string trimmed = folder.TrimEnd('\\', '/');
        return trimmed.Substring(trimmed.LastIndexOfAny(new[] { '\\', '/' }) + 1);
    }

    private static int CompareBySortMode(BeatmapEntry a, BeatmapEntry b)
    {
        int result;
        switch (SortMode)
        {
            case TreeSortMode.Artist:
                result = string.Compare(a.Artist, b.Artist, StringComparison.OrdinalIgnoreCase);
                break;
            case TreeSortMode.Creator:
                result = string.Compare(a.Creator, b.Creator, StringComparison.OrdinalIgnoreCase);
                break;
            case TreeSortMode.Date:
                result = b.LastModified.CompareTo(a.LastModified);
                break;
            case TreeSortMode.Difficulty:
                result = a.OverallDifficulty.CompareTo(b.OverallDifficulty);
                break;
            case TreeSortMode.Length:
                result = a.TotalLength.CompareTo(b.TotalLength);
                break;
            default:
                result = string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase);
                break;
        }
        if (result == 0)
            result = string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase);
        if (result == 0)
            result = a.OverallDifficulty.CompareTo(b.OverallDifficulty);
        if (result == 0)
            result = string.Compare(a.Version, b.Version, StringComparison.OrdinalIgnoreCase);
        return result;
    }

    /// <summary>
    /// Drops the panels (their sprites go with the screen).
    /// </summary>
    internal static void Unload()
    {
        Nodes = null;
        NodeSprites = null;
    }
}
