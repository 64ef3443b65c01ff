internal partial class AiModSettingsForm : BaseForm
{
    private void DistributeItems(bool a, bool b)
    {
        // Points that fit the flags end up in list1, which becomes this.points, and the rest go to
        // list2, which becomes this.pointBackup. For example, with a true and b false, timing
        // changes are kept in points and every other point is moved to the backup.
        var list1 = new System.Collections.Generic.List<TimingPoint>();
        var list2 = new System.Collections.Generic.List<TimingPoint>();
        foreach (var part in this.points)
        {
            if (part.TimingChange)
            {
                if (a)
                    list1.Add(part);
                else
                    list2.Add(part);
            }
            else if (b)
                list1.Add(part);
            else
                list2.Add(part);
        }
        // Both lists are merged and sorted again, so a point can move between points and
        // pointBackup in either direction.
        foreach (var part in this.pointBackup)
        {
            if (part.TimingChange)
            {
                if (a)
                    list1.Add(part);
                else
                    list2.Add(part);
            }
            else if (b)
                list1.Add(part);
            else
                list2.Add(part);
        }
        // Sort uses TimingPoint's own comparison, and IsFirstItem depends on each list staying in
        // that order.
        list1.Sort();
        list2.Sort();
        this.points = list1;
        this.pointBackup = list2;
    }

    private void ShowFocusedItemStatus(object a, System.EventArgs b)
    {
        if (this.currentPoint == null) return;

        // Truncates the offset to whole units before seeking the audio.
        AudioEngine.SeekTo((int)this.currentPoint.Offset);
    }

    private void OnListKeyDown(object a, System.Windows.Forms.KeyEventArgs b)
    {
        switch (b.KeyCode)
        {
            case System.Windows.Forms.Keys.Delete:
                // Delete only removes points when at least one row is selected.
                if (this.pointList.SelectedIndices.Count > 0)
                    this.OnRemovePointClicked(a, System.EventArgs.Empty);
                break;
            case System.Windows.Forms.Keys.A:
                if (b.Control)
                    this.SelectAllItems();
                break;
            case System.Windows.Forms.Keys.C:
                if (b.Control)
                    this.CopySelectedItems();
                break;
            case System.Windows.Forms.Keys.V:
                if (b.Control)
                    this.PasteItems();
                break;
            case System.Windows.Forms.Keys.X:
                if (b.Control)
                {
                    // Copying runs first so the clipboard text is built from copiedItems before
                    // the removal handler runs.
                    this.CopySelectedItems();
                    this.OnRemovePointClicked(a, System.EventArgs.Empty);
                }
                break;
        }
        // The refresh and refocus run after every key, handled or not, so the list keeps input
        // focus.
        if (this.isLoaded)
            this.RefreshControls(true);

        this.pointList.Focus();
    }

    private void OnListEnter(object a, System.EventArgs b)
    {
        if (this.isLoaded)
            this.RefreshControls(true);

        this.pointList.Focus();
    }

    private void OnListKeyUp(object a, System.Windows.Forms.KeyEventArgs b)
    {
        if (this.isLoaded)
            this.RefreshControls(true);

        this.pointList.Focus();
    }

    private bool IsFirstItem(TimingPoint a)
    {
        // Only the head of each list is compared, so both lists must be sorted. If both are empty,
        // indexing points[0] throws. When the two heads have equal offsets, the strict less-than
        // picks pointBackup[0].
        var part = this.pointBackup.Count == 0
            ? this.points[0]
            : this.points.Count == 0
                ? this.pointBackup[0]
                : this.points[0].Offset < this.pointBackup[0].Offset
                    ? this.points[0]
                    : this.pointBackup[0];
        // The object casts force a reference comparison, so an equal but different point does not
        // count as first.
        return (object)a == (object)part;
    }

    private void SelectAllItems()
    {
        // Clearing first lets the loop add each index once without duplicates.
        this.pointList.SelectedIndices.Clear();
        for (int index = 0; index < this.pointList.Items.Count; ++index)
            this.pointList.SelectedIndices.Add(index);
    }

    private void CopySelectedItems()
    {
        // An empty copiedItems leaves the clipboard unchanged.
        if (this.copiedItems.Count == 0)
            return;
        var text = BeatmapData.cvc(this.copiedItems);
        // The clipboard is cleared so only the text form from BeatmapData.cvc remains.
        System.Windows.Forms.Clipboard.Clear();
        System.Windows.Forms.Clipboard.SetData(System.Windows.Forms.DataFormats.Text, (object)text);
    }

    private bool PasteItems()
    {
        // Returns false, changing nothing, when the clipboard holds no text or BeatmapData.cvd
        // reports that the parse failed.
        if (!System.Windows.Forms.Clipboard.ContainsData(System.Windows.Forms.DataFormats.Text))
            return false;
        bool success;
        var parts = BeatmapData.cvd((string)System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Text), out success, false);
        if (!success)
            return false;
        this.pointList.SelectedIndices.Clear();
        this.copiedItems.Clear();
        // The parsed points are appended to points and also replace copiedItems. After that,
        // BZZXCopBQLIDN_gRubtskPI and LoadSelectedObjects run and the controls are refreshed.
        this.points.AddRange((System.Collections.Generic.IEnumerable<TimingPoint>)parts);
        this.copiedItems.AddRange((System.Collections.Generic.IEnumerable<TimingPoint>)parts);
        this.BZZXCopBQLIDN_gRubtskPI();
        this.LoadSelectedObjects();
        this.RefreshControls(true);
        this.pointList.Focus();
        // Scrolls only when something ended up selected, because indexing an empty selection would
        // throw.
        if (this.pointList.SelectedIndices.Count > 0)
            this.EnsureItemVisible(this.pointList.SelectedIndices[0]);
        return true;
    }

    private void OnEditMenuOpening(object a, System.ComponentModel.CancelEventArgs b)
    {
        // The chained assignment gives copy, cut and the editMenu item one shared state from
        // copiedItems.
        this.copyMenuItem.Enabled = this.editMenu.Enabled = this.cutMenuItem.Enabled = this.copiedItems.Count > 0;
        bool success = false;
        // The clipboard text is parsed with true as the last argument only to learn whether it
        // succeeds. duplicateMenuItem is enabled only when it does.
        if (System.Windows.Forms.Clipboard.ContainsData(System.Windows.Forms.DataFormats.Text))
            BeatmapData.cvd((string)System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Text), out success, true);
        this.duplicateMenuItem.Enabled = success;
        this.selectAllMenuItem.Enabled = this.points.Count > 0;
    }

    private void OnCutClick(object a, System.EventArgs b)
    {
        this.CopySelectedItems();
        this.OnRemovePointClicked(a, System.EventArgs.Empty);
    }

    private void OnCopyClick(object a, System.EventArgs b)
    {
        this.CopySelectedItems();
    }

    private void OnPasteClick(object a, System.EventArgs b)
    {
        this.PasteItems();
    }

    private void OnDeleteClick(object a, System.EventArgs b)
    {
        this.OnRemovePointClicked(a, System.EventArgs.Empty);
    }

    private void OnSelectAllClick(object a, System.EventArgs b)
    {
        this.SelectAllItems();
    }

    private void OnRemoveButtonClick(object a, System.EventArgs b)
    {
        // Forwards to OnAddPointClicked with empty event args.
        this.OnAddPointClicked(a, System.EventArgs.Empty);
    }

    private void OnListMouseDown(object a, System.Windows.Forms.MouseEventArgs b)
    {
        if (this.isLoaded)
            this.RefreshControls(true);
    }

    private void OnFormClick(object a, System.EventArgs b)
    {
        if (this.isLoaded)
            this.RefreshControls(true);
    }

    private void OnOkButtonEnter(object a, System.EventArgs b)
    {
        // Makes Enter trigger whichever of OK or Apply last received focus.
        this.AcceptButton = (System.Windows.Forms.IButtonControl)this.okButton;
    }

    private void OnApplyButtonEnter(object a, System.EventArgs b)
    {
        this.AcceptButton = (System.Windows.Forms.IButtonControl)this.applyButton;
    }

    private void OnOmitFirstBarLineChanged(object a, System.EventArgs b)
    {
        // The guard keeps programmatic checkbox updates from rewriting the point flags.
        if (this.SuppressControlEvents) return;

        foreach (TimingPoint point in this.copiedItems)
        {
            // Only timing-change points receive or lose OmitFirstBarLine. Other selected points
            // keep their flags.
            if (point.TimingChange)
            {
                if (this.autoScrollCheck.Checked)
                    point.EffectFlags |= TimingEffects.OmitFirstBarLine;
                else
                    point.EffectFlags &= ~TimingEffects.OmitFirstBarLine;
            }
        }
        // After an explicit user choice, ThreeState is turned off so the box no longer shows the
        // indeterminate state.
        this.autoScrollCheck.ThreeState = false;
        this.RefreshSelectedRows();
    }

    protected override void Dispose(bool a)
    {
        // Disposes the designer component container only when called with a true argument, then
        // hands off to the base form.
        if (a && this.components != null)
            this.components.Dispose();

        base.Dispose(a);
    }
}
