/*
 * Builds a list of the difficulty files that belong to the currently selected beatmap and lets the
 * user switch the editor to another one. The constructor merges the files from the map's folder or
 * package with any extra ".osu" files in its resource folder, turns each into a MapListItem and
 * fills the list box. Changing the list selection commits or checks pending edits, selects the new
 * file in BeatmapLibrary, and then saves and clears editor history once the selection has really
 * moved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using osu_common.Helpers;

internal class MapSelectionDialog : BaseForm
{
    [Serializable]
    private sealed class MapNameCache
    {
        public static Predicate<MapListItem> cachedPredicate;

        public static readonly MapNameCache Instance;

        static MapNameCache()
        {
            Instance = new MapNameCache();
        }

        public MapNameCache()
        {
        }

        /// <summary>
        /// Used as the FindIndex predicate: a.FileName is compared with the library's current
        /// selection, so the result follows whatever map is selected at call time.
        /// </summary>
        internal bool IsCurrentMap(MapListItem a)
        {
            return a.FileName == BeatmapLibrary.SelectedBeatmapEntry.FileName;
        }
    }

    private sealed class FileNameMatcher
    {
        public string FileName;

        public FileNameMatcher()
        {
        }

        /// <summary>
        /// Compares only the file name part, so "/songs/a.osu" matches a resource file "/res/a.osu"
        /// and the resource copy is not added twice.
        /// </summary>
        internal bool MatchesFileName(string a)
        {
            return a.EndsWith(Path.GetFileName(FileName));
        }
    }

    private pList<MapListItem> mapItems;

    private IContainer components;

    private ListBox beatmapList;

    private Label label1;

    private CheckBox cbMinMaxDeflection;

    private Panel panel1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal MapSelectionDialog()
        : base()
    {
        InitializeComponent();
        base.TopLevel = true;
        mapItems = new pList<MapListItem>();
        List<string> list = new List<string>((BeatmapLibrary.SelectedBeatmapEntry.IsPackaged ? BeatmapLibrary.SelectedBeatmapEntry.MapPackage.MapFiles : Directory.GetFiles(BeatmapLibrary.SelectedBeatmapEntry.Folder, "*.osu")));
        if (BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder != null)
        {
            string[] array = Directory.GetFiles(BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder, "*.osu");
            string[] array2 = array;
            for (int i = 0; i < array2.Length; i++)
            {
                FileNameMatcher matcher = new FileNameMatcher();
                matcher.FileName = array2[i];
                if (!list.Exists(matcher.MatchesFileName))
                {
                    list.Add(matcher.FileName);
                }
            }
        }
        if (BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder != null)
        {
            // The resource folder is scanned before the lookups below, so its files can resolve to
            // library entries instead of falling back to "~" items.
            BeatmapLibrary.ScanFolder(BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder);
        }
        foreach (string item in list)
        {
            MapListItem listItem = new MapListItem();
            BeatmapEntry entry = BeatmapLibrary.FindBeatmapByName(Path.GetFileName(item));
            if (entry == null)
            {
                // A file with no library entry is shown as "~name.osu" and gets key 10.0, while a
                // found entry with star difficulty 4.2 shows "Version (SR: 4.2)" with key 4.2.
                listItem.DisplayText = "~" + Path.GetFileName(item);
                listItem.FileName = Path.GetFileName(item);
                listItem.SortKey = 10.0;
            }
            else
            {
                listItem.Beatmap = entry;
                listItem.FileName = entry.FileName;
                listItem.DisplayText = string.Format("{0} (SR: {1})", entry.Version, entry.StarDifficulty);
                listItem.SortKey = entry.StarDifficulty;
            }
            mapItems.AddInPlace(listItem);
        }
        // List box items are added in mapItems order, so an index into mapItems is also a valid
        // index into beatmapList.
        foreach (MapListItem item2 in mapItems)
        {
            beatmapList.Items.Add(item2);
        }
        SelectCurrentMap();
    }

    private void SelectCurrentMap()
    {
        // The predicate delegate is created once and kept in a static field. If no item matches,
        // FindIndex gives -1 and the selection stays as it was.
        int num = mapItems.FindIndex(MapNameCache.cachedPredicate ?? (MapNameCache.cachedPredicate = new Predicate<MapListItem>(MapNameCache.Instance.IsCurrentMap)));
        if (num >= 0)
        {
            // Setting the index raises SelectedIndexChanged. The handler returns at once because
            // the chosen file is already the current one.
            beatmapList.SelectedIndex = num;
        }
    }

    internal string SelectedFileName
    {
        get
        {
            // Needs a selected item: if there is none, SelectedItem is null and reading FileName
            // throws.
            return ((MapListItem)beatmapList.SelectedItem).FileName;
        }
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        base.DialogResult = DialogResult.OK;
        BeatmapEditorHost.Instance.Selection.SetVolume((float)ConfigManager.DistanceSpacing);
        BeatmapEditorHost.Instance.Selection.ApplySampleSet(ConfigManager.BeatSnapDivisor);
        BeatmapEditorHost.Instance.ApplyGridSize(ConfigManager.EditorGridSize, false);
        BanchoClient.UpdateStatus();
        Close();
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        base.DialogResult = DialogResult.Cancel;
        Close();
    }

    private void BeatmapList_DoubleClick(object sender, EventArgs e)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void BeatmapList_SelectedIndexChanged(object sender, EventArgs e)
    {
        string currentFile = BeatmapLibrary.SelectedBeatmapEntry.FileName;
        string selectedFile = Path.GetFileName(SelectedFileName);
        // This early exit keeps the reselection done by SelectCurrentMap from repeating the commit
        // and select work.
        if (!(currentFile != selectedFile))
        {
            return;
        }
        if (cbMinMaxDeflection.Checked)
        {
            // When the checkbox is ticked, the commit result is ignored and the switch goes ahead.
            BeatmapEditorHost.Instance.TryCommitChanges(false);
        }
        else if (!BeatmapEditorHost.Instance.TryCommitChanges(true))
        {
            // The refused switch is undone by reselecting the current map in the list.
            SelectCurrentMap();
            return;
        }
        if (!BeatmapLibrary.SelectBeatmap(selectedFile))
        {
            // If the first select fails, the library is rescanned once and the same file is tried
            // again.
            BeatmapLibrary.RescanBeatmaps(false);
            BeatmapLibrary.SelectBeatmap(selectedFile);
        }
        if (BeatmapLibrary.SelectedBeatmapEntry != null)
        {
            if (BeatmapLibrary.SelectedBeatmapEntry.FileName != currentFile)
            {
                // The save and history reset run only after the selected file has actually
                // changed.
                BeatmapEditorHost.Instance.SaveBeatmap(false, false);
                BeatmapEditorHost.Instance.ClearHistory();
            }
        }
        else
        {
            // With no entry selected, the previous file is selected again so the editor keeps a
            // beatmap.
            BeatmapLibrary.SelectBeatmap(currentFile);
            MessageBox.Show("You must have beatmaps available in your songs directory in order for ShineBench to run.");
        }
    }

    private void MapSelectionDialog_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            Close();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent()
    {
        beatmapList = new ListBox();
        label1 = new Label();
        cbMinMaxDeflection = new CheckBox();
        panel1 = new Panel();
        panel1.SuspendLayout();
        SuspendLayout();
        beatmapList.Dock = DockStyle.Fill;
        beatmapList.FormattingEnabled = true;
        beatmapList.Location = new Point(0, 0);
        beatmapList.Margin = new Padding(0);
        beatmapList.Name = "beatmapList";
        beatmapList.Size = new Size(165, 116);
        beatmapList.TabIndex = 0;
        beatmapList.SelectedIndexChanged += BeatmapList_SelectedIndexChanged;
        beatmapList.DoubleClick += BeatmapList_DoubleClick;
        label1.Location = new Point(4, 2);
        label1.Name = "label1";
        label1.Size = new Size(159, 18);
        label1.TabIndex = 4;
        label1.Text = "Select a beatmap:";
        cbMinMaxDeflection.AutoSize = true;
        cbMinMaxDeflection.FlatStyle = FlatStyle.System;
        cbMinMaxDeflection.Location = new Point(7, 142);
        cbMinMaxDeflection.Name = "cbMinMaxDeflection";
        cbMinMaxDeflection.Size = new Size(160, 20);
        cbMinMaxDeflection.TabIndex = 1;
        cbMinMaxDeflection.Text = "Display Deflection Lines";
        cbMinMaxDeflection.UseVisualStyleBackColor = true;
        panel1.Controls.Add(beatmapList);
        panel1.Location = new Point(7, 20);
        panel1.Name = "panel1";
        panel1.Size = new Size(165, 116);
        panel1.TabIndex = 5;
        base.AutoScaleDimensions = new SizeF(96f, 96f);
        base.AutoScaleMode = AutoScaleMode.Dpi;
        base.ClientSize = new Size(179, 166);
        base.Controls.Add(panel1);
        base.Controls.Add(label1);
        base.Controls.Add(cbMinMaxDeflection);
        base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        base.KeyPreview = true;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "BaseForm";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.Manual;
        Text = "Settings";
        base.KeyDown += MapSelectionDialog_KeyDown;
        panel1.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}

internal class MapListItem : IComparable<MapListItem>
{
    internal BeatmapEntry Beatmap;

    internal string FileName;

    internal string DisplayText;

    internal double SortKey;

    internal MapListItem()
        : base()
    {
    }

    public override string ToString()
    {
        return DisplayText;
    }

    public int CompareTo(MapListItem other)
    {
        // Orders items by SortKey alone, so 4.2 sorts before 10.0, and items with equal keys
        // compare as equal.
        return SortKey.CompareTo(other.SortKey);
    }
}
