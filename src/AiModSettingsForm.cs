internal partial class AiModSettingsForm : BaseForm
{
    /// <summary>
    /// Host passed to the constructor and kept for the life of the form.
    /// </summary>
    private readonly BeatmapEditorHost editor;
    /// <summary>
    /// Decides which input gets focus and which tab opens in RestoreSelectionAndFocus;
    /// TimingSource.Audio also makes the constructor start on the second tab.
    /// </summary>
    private readonly TimingSource focus;
    /// <summary>
    /// Working list of timing points, one clone per engine point, built in the constructor; each
    /// row of pointList sits at the same index as its point here, so RefreshSelectedRows can use a
    /// selected row index to read points directly.
    /// </summary>
    private System.Collections.Generic.List<TimingPoint> points;
    /// <summary>
    /// Starts empty in the constructor.
    /// </summary>
    private System.Collections.Generic.List<TimingPoint> pointBackup;
    /// <summary>
    /// Points that RebuildItems(true) selects again after a rebuild; when this is null,
    /// RebuildItems drops back to a plain rebuild with no selection.
    /// </summary>
    private System.Collections.Generic.List<TimingPoint> copiedItems;
    private TimingPoint currentPoint;
    private TimingPoint anchorPoint;
    private TimingPoint lastPoint;
    private const double NegativeBeatLarge = -133.333333333333;
    private const double NegativeBeatSmall = -66.6666666666667;
    private const int DefaultGroupSize = 5;
    private const int ExtraSlots = 7;
    private const int SubItemColumns = 6;
    private const int MaxTrackCount = 11;
    /// <summary>
    /// Set while the list or its controls are being filled, and cleared again at the end of each
    /// such method.
    /// </summary>
    private bool isUpdating;

    /// <summary>
    /// The same guard as isUpdating, under the name the control handlers use: set while the
    /// controls are filled from the points, so their change events do not write back.
    /// </summary>
    private bool SuppressControlEvents
    {
        get { return isUpdating; }
        set { isUpdating = value; }
    }
    private bool isDirty;
    private bool isLoaded;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button applyButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.TabControl mainTabs;
    private System.Windows.Forms.TabPage timingTab;
    private System.Windows.Forms.TabPage audioTab;
    private System.Windows.Forms.TabPage offsetTab;
    private System.Windows.Forms.TabPage syncTab;
    private System.Windows.Forms.TabControl subTabs;
    private System.Windows.Forms.TabPage presetTab;
    private System.Windows.Forms.Panel bottomPanel;
    private System.Windows.Forms.TabPage previewTab;
    private System.Windows.Forms.TabPage advancedTab;
    private System.Windows.Forms.GroupBox bpmGroup;
    private System.Windows.Forms.CheckBox inheritCheckBox;
    private System.Windows.Forms.Panel toolbarPanel;
    private System.Windows.Forms.ToolStrip toolStrip;
    private System.Windows.Forms.ToolStripButton addButton;
    private System.Windows.Forms.ToolStripButton removeButton;
    private CustomListView pointList;
    private System.Windows.Forms.ColumnHeader timeHeader;
    private System.Windows.Forms.ColumnHeader valueHeader;
    private System.Windows.Forms.ColumnHeader typeHeader;
    private System.Windows.Forms.ColumnHeader noteHeader;
    private System.Windows.Forms.ColumnHeader flagHeader;
    private System.Windows.Forms.ImageList iconList;
    private System.Windows.Forms.GroupBox offsetGroup;
    private System.Windows.Forms.GroupBox audioGroup;
    private System.Windows.Forms.Button browseButton;
    private System.Windows.Forms.Label bpmLabel;
    private System.Windows.Forms.Label offsetLabel;
    private System.Windows.Forms.Label audioLabel;
    private System.Windows.Forms.NumericUpDown bpmInput;
    private System.Windows.Forms.RadioButton bpmRadioFirst;
    private System.Windows.Forms.RadioButton bpmRadioSecond;
    private System.Windows.Forms.RadioButton bpmRadioThird;
    private System.Windows.Forms.GroupBox presetGroup;
    private System.Windows.Forms.GroupBox timeGroup;
    private System.Windows.Forms.Button resetButton;
    private System.Windows.Forms.Label presetLabel;
    private System.Windows.Forms.NumericUpDown offsetInput;
    private System.Windows.Forms.RadioButton offsetRadioA;
    private System.Windows.Forms.RadioButton offsetRadioB;
    private System.Windows.Forms.RadioButton offsetRadioC;
    private System.Windows.Forms.RadioButton offsetRadioD;
    private System.Windows.Forms.Label trackLabel;
    private System.Windows.Forms.ColumnHeader rowHeader;
    private System.Windows.Forms.TabPage trackTab;
    private System.Windows.Forms.GroupBox trackGroup;
    private System.Windows.Forms.NumericUpDown nudgeSpin;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Label trackNameLabel;
    private System.Windows.Forms.GroupBox stepGroup;
    private System.Windows.Forms.Label stepLabel;
    private System.Windows.Forms.NumericUpDown meterSpin;
    private System.Windows.Forms.RadioButton customMeterRadio;
    private System.Windows.Forms.RadioButton quadrupleMeterRadio;
    private System.Windows.Forms.RadioButton stepRadioC;
    private System.Windows.Forms.GroupBox scaleGroup;
    private System.Windows.Forms.NumericUpDown scaleInput;
    private System.Windows.Forms.RadioButton customVelocityRadio;
    private System.Windows.Forms.RadioButton scaleRadioB;
    private System.Windows.Forms.RadioButton scaleRadioC;
    private System.Windows.Forms.RadioButton scaleRadioD;
    private System.Windows.Forms.GroupBox actionGroup;
    private System.Windows.Forms.Button actionButton;
    private System.Windows.Forms.Button undoButton;
    private System.Windows.Forms.Button sortButton;
    private System.Windows.Forms.Button closeButton;
    private System.Windows.Forms.RadioButton customSampleRadio;
    private System.Windows.Forms.RadioButton defaultSampleRadio;
    private System.Windows.Forms.GroupBox modeGroup;
    private System.Windows.Forms.Label modeLabel;
    private System.Windows.Forms.NumericUpDown shiftInput;
    private System.Windows.Forms.TrackBar volumeTrackBar;
    private System.Windows.Forms.LinkLabel helpLink;
    private System.Windows.Forms.ListBox audioList;
    private System.Windows.Forms.GroupBox flagGroup;
    private System.Windows.Forms.Label flagLabel;
    private System.Windows.Forms.CheckBox flagCheckA;
    private System.Windows.Forms.CheckBox flagCheckB;
    private System.Windows.Forms.CheckBox flagCheckC;
    private System.Windows.Forms.CheckBox flagCheckD;
    private System.Windows.Forms.DomainUpDown presetPicker;
    private System.Windows.Forms.Label offsetNote;
    private System.Windows.Forms.NumericUpDown offsetSpin;
    private System.Windows.Forms.NumericUpDown bpmSpin;
    private System.Windows.Forms.NumericUpDown offsetIntSpin;
    private System.Windows.Forms.ContextMenuStrip pointMenu;
    private System.Windows.Forms.ToolStripMenuItem editMenu;
    private System.Windows.Forms.ToolStripMenuItem copyMenuItem;
    private System.Windows.Forms.ToolStripMenuItem duplicateMenuItem;
    private System.Windows.Forms.ToolStripMenuItem cutMenuItem;
    private System.Windows.Forms.ToolStripSeparator menuSeparatorA;
    private System.Windows.Forms.ToolStripMenuItem selectAllMenuItem;
    private System.Windows.Forms.ToolStripMenuItem selectAllMenuItem2;
    private System.Windows.Forms.ToolStripSeparator menuSeparatorB;
    private System.Windows.Forms.CheckBox shiftTimesCheckBox;
    private System.Windows.Forms.Panel leftPanel;
    private System.Windows.Forms.Panel centerPanel;
    private System.Windows.Forms.Panel rightPanel;
    private System.Windows.Forms.Label valueLabel;
    private System.Windows.Forms.NumericUpDown valueInput;
    private System.Windows.Forms.RadioButton numberedSampleRadio;
    private System.Windows.Forms.CheckBox autoScrollCheck;
    private System.Windows.Forms.Button clapButton;
    private System.Windows.Forms.NumericUpDown customSampleSpin;

    /// <summary>
    /// Chains with uninherited set to true and useActiveIndex set to false.
    /// </summary>
    internal AiModSettingsForm(BeatmapEditorHost host, TimingSource source)
        : this(host, source, true, false) { }
    /// <summary>
    /// Chains with useActiveIndex set to false.
    /// </summary>
    internal AiModSettingsForm(BeatmapEditorHost host, TimingSource source, bool uninherited)
        : this(host, source, uninherited, false) { }

    /// <summary>
    /// Row to select once the form is shown; -1 means no row, and RestoreSelectionAndFocus then
    /// selects nothing.
    /// </summary>
    private int pendingSelection = -1;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal AiModSettingsForm(BeatmapEditorHost host, TimingSource source, bool uninherited, bool useActiveIndex)
    {
        editor = host;
        focus = source;

        // Must come first, because every control used below is created here.
        InitializeComponent();

        // Uses 32-bit icons when visual styles are on, otherwise 24-bit.
        iconList.ColorDepth = (System.Windows.Forms.ColorDepth)(System.Windows.Forms.Application.RenderWithVisualStyles ? 32 : 24);
        iconList.Images.Clear();
        // The order of these two images sets their image indices, 0 and 1, which list items refer
        // to through ImageIndex.
        iconList.Images.Add(ImageResources.PointIcon);
        iconList.Images.Add(ImageResources.InheritedPointIcon);

        // Only controls placed directly on a page are visited, so a TrackBar inside a GroupBox or
        // Panel keeps its own back colour.
        if (System.Windows.Forms.Application.RenderWithVisualStyles)
        {
            foreach (System.Windows.Forms.TabPage page in mainTabs.TabPages)
            {
                page.BackColor = System.Drawing.SystemColors.ControlLightLight;
                foreach (System.Windows.Forms.Control control in page.Controls)
                {
                    if (control is System.Windows.Forms.TrackBar trackBar)
                        trackBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
                }
            }
        }

        DisplayBinder.Bind(pointList, StringTable.Get<string>(588725945));

        // With these two pages removed, SelectedIndex 1 below refers to whichever page is now
        // second.
        mainTabs.TabPages.Remove(audioTab);
        mainTabs.TabPages.Remove(trackTab);
        mainTabs.SelectedIndex = source == TimingSource.Audio ? 1 : 0;

        points = [];
        pointBackup = [];
        // The engine's points are not added directly; each one is cloned into the working list.
        foreach (TimingPoint point in AudioEngine.TimingPoints)
            points.Add((TimingPoint)point.Clone());

        // Maps a SavedRate of 1, 2, 3, 4, 6 or 8 to picker rows 0 to 5, so 6 selects row 4; any
        // other value leaves the picker as the designer set it.
        switch (host.SavedRate)
        {
            case 1:
                presetPicker.SelectedIndex = 0;
                break;
            case 2:
                presetPicker.SelectedIndex = 1;
                break;
            case 3:
                presetPicker.SelectedIndex = 2;
                break;
            case 4:
                presetPicker.SelectedIndex = 3;
                break;
            case 6:
                presetPicker.SelectedIndex = 4;
                break;
            case 8:
                presetPicker.SelectedIndex = 5;
                break;
        }

        // Starts a list update that stays open until RestoreSelectionAndFocus calls
        // EndControlUpdate, so the list is built and selected in one pass.
        BaseForm.BeginControlUpdate(pointList);
        // false means no rows are selected again; the selection comes later from pendingSelection.
        RebuildItems(false);

        // Takes the engine's current index as it stands: BeatTimingIndex for uninherited,
        // ActiveTimingIndex otherwise.
        if (useActiveIndex)
        {
            pendingSelection = uninherited ? AudioEngine.BeatTimingIndex : AudioEngine.ActiveTimingIndex;
            return;
        }

        // Otherwise looks up the point 50 units after the current time, so a time of 1000 is
        // searched at 1050; the two branches differ only in the flag passed, which equals
        // uninherited.
        pendingSelection = uninherited
            ? AudioEngine.TimingPointIndexAt(Clock<int>.Read(AudioEngine.CurrentTime) + 50, true)
            : AudioEngine.TimingPointIndexAt(Clock<int>.Read(AudioEngine.CurrentTime) + 50, false);
    }

    /// <summary>
    /// Runs after the constructor has filled the list, selects the stored row, closes the list
    /// update the constructor opened and then gives focus to the input named by focus.
    /// </summary>
    private void RestoreSelectionAndFocus(object sender, System.EventArgs e)
    {
        // The guard keeps selection and load events from writing control values back while the
        // stored row is selected and loaded.
        isUpdating = true;
        if (pendingSelection >= 0)
            pointList.SelectedIndices.Add(pendingSelection);

        LoadSelectedObjects();
        isUpdating = false;

        BaseForm.EndControlUpdate(pointList);
        RefreshControls(false);

        // Scrolls the first selected row into view once drawing has resumed.
        if (pointList.SelectedIndices.Count > 0)
            EnsureItemVisible(pointList.SelectedIndices[0]);

        // Only the first of the three tab checks that matches runs, because each branch returns or
        // is the last one.
        if (mainTabs.TabPages.Contains(timingTab))
        {
            switch (focus)
            {
                case TimingSource.BPM:
                    ActiveControl = bpmSpin;
                    // Selects the whole text so that typing replaces the value instead of adding
                    // to it.
                    bpmSpin.Select(0, bpmSpin.Text.Length);
                    break;
                case TimingSource.Offset:
                    ActiveControl = offsetSpin;
                    offsetSpin.Select(0, offsetSpin.Text.Length);
                    break;
                case TimingSource.Audio:
                    // Audio always switches to the second page, whichever page set is present.
                    mainTabs.SelectedIndex = 1;
                    ActiveControl = audioList;
                    break;
                case TimingSource.None:
                    ActiveControl = pointList;
                    break;
            }
            return;
        }

        if (mainTabs.TabPages.Contains(audioTab))
        {
            switch (focus)
            {
                case TimingSource.BPM:
                case TimingSource.Offset:
                    ActiveControl = offsetIntSpin;
                    offsetIntSpin.Select(0, offsetIntSpin.Text.Length);
                    break;
                case TimingSource.Audio:
                    mainTabs.SelectedIndex = 1;
                    ActiveControl = audioList;
                    break;
                case TimingSource.None:
                    ActiveControl = pointList;
                    break;
            }
            return;
        }

        if (mainTabs.TabPages.Contains(trackTab))
        {
            switch (focus)
            {
                case TimingSource.BPM:
                case TimingSource.Offset:
                    ActiveControl = nudgeSpin;
                    nudgeSpin.Select(0, nudgeSpin.Text.Length);
                    break;
                case TimingSource.Audio:
                    mainTabs.SelectedIndex = 1;
                    ActiveControl = audioList;
                    break;
                case TimingSource.None:
                    ActiveControl = pointList;
                    break;
            }
        }
    }

    /// <summary>
    /// Redraws the selected rows in place: a fresh item is built for each selected point, and its
    /// sub-item texts, sub-item colours and image are copied into the existing row, so the
    /// selection and scroll position stay as they are.
    /// </summary>
    private void RefreshSelectedRows()
    {
        // Returns before the guard is set, so an empty selection changes nothing.
        if (pointList.SelectedIndices.Count == 0)
            return;

        isUpdating = true;

        var index = ColorMath.Blend(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control),
            System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window), .5f);
        foreach (int selectedIndex in pointList.SelectedIndices)
        {
            System.Windows.Forms.ListViewItem listViewItem = CreateListItem(points[selectedIndex]);
            if (selectedIndex % 2 == 0)
                listViewItem.BackColor = index;
            // Copies the first six sub-items, so both the fresh item and the existing row must
            // have at least six.
            for (int index2 = 0; index2 < 6; ++index2)
            {
                pointList.Items[selectedIndex].SubItems[index2].Text =
                    listViewItem.SubItems[index2].Text;
                pointList.Items[selectedIndex].SubItems[index2].ForeColor =
                    listViewItem.SubItems[index2].ForeColor;
            }

            pointList.Items[selectedIndex].ImageIndex = listViewItem.ImageIndex;
        }

        isUpdating = false;
    }

    /// <summary>
    /// Clears the list and adds one row per point, shading every second row; when skipUpdate is
    /// true, rows whose point is found in copiedItems are selected again.
    /// </summary>
    private void RebuildItems(bool skipUpdate)
    {
        isUpdating = true;

        // Saved before Clear, which loses the top row, so the scroll position can be restored
        // afterwards.
        int lastTopItem = pointList.Items.IndexOf(pointList.TopItem);
        pointList.Items.Clear();

        // Without copiedItems there is nothing to select again, so skipUpdate is turned off
        // instead of calling IndexOf on null.
        if (copiedItems == null)
            skipUpdate = false;

        // Forward search start in copiedItems; it moves up to each match, so both lists must be in
        // the same order.
        int eventIndex = 0;
        bool f = false;
        var color = ColorMath.Blend(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control),
            System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window), 0.5f);
        foreach (var ev in points)
        {
            var item = CreateListItem(ev);

            // f starts false, so row 0 keeps its colour and rows 1, 3, 5 and so on are shaded.
            if (f) item.BackColor = color;
            f = !f;

            if (skipUpdate)
            {
                // Example: with copiedItems holding a and c and points holding a, b and c, a
                // matches at 0, b is not found from 0 onward, and c matches at 1, so rows 0 and 2
                // end up selected.
                var search = copiedItems.IndexOf(ev, eventIndex);
                if (search >= 0)
                {
                    item.Selected = true;
                    eventIndex = search;
                }
            }

            pointList.Items.Add(item);
        }

        // Scrolls back to the row that was on top before the rebuild.
        EnsureItemVisible(lastTopItem);
        isUpdating = false;
    }

    /// <summary>
    /// Restripes the existing rows with the same pattern as RebuildItems, and also sets plain rows
    /// back to the window colour, so it is correct after rows change position.
    /// </summary>
    private void ApplyStripedRows()
    {
        var shadeColor = ColorMath.Blend(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control),
            System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window), .5f);
        var windowColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window);
        var showShades = false;
        foreach (System.Windows.Forms.ListViewItem listViewItem in pointList.Items)
        {
            listViewItem.BackColor = showShades ? shadeColor : windowColor;
            showShades = !showShades;
        }
    }

    /// <summary>
    /// Sorts both lists so that the forward search in RebuildItems can find every copied point,
    /// then rebuilds inside an update block and scrolls back to the former top row; copiedItems is
    /// sorted directly here, so it must not be null.
    /// </summary>
    private void BZZXCopBQLIDN_gRubtskPI()
    {
        var lastTopItem = pointList.Items.IndexOf(pointList.TopItem);

        // Both lists are sorted with TimingPoint's default ordering, which keeps them in the same
        // order.
        points.Sort();
        copiedItems.Sort();

        BaseForm.BeginControlUpdate(pointList);
        RebuildItems(true);
        EnsureLastAndItemVisible(lastTopItem);
        BaseForm.EndControlUpdate(pointList);

        isUpdating = false;
    }
}
