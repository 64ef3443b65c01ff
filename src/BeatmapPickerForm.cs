/*
 * Shows a modal list of entries by display title, filters it as the user types and returns the
 * chosen entry. The constructor fills Entries with one entry per distinct title and lists those
 * titles. Typing rebuilds the list from Entries, arrow keys move the selection through
 * SelectIndex, and PickEntry maps the selected title back to its entry once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal partial class BeatmapPickerForm : BaseForm
{
    internal List<BeatmapEntry> Entries = new List<BeatmapEntry>();

    public BeatmapPickerForm(List<BeatmapEntry> entries)
    {
        InitializeComponent();

        // Only the first entry with a given title is kept, because PickEntry finds the result by
        // title and would otherwise always return that first entry anyway.
        foreach (BeatmapEntry entry in entries)
            if (Entries.Find(o => o.DisplayTitle == entry.DisplayTitle) == null)
                Entries.Add(entry);

        Entries.ForEach(o => listBox1.Items.Add(o.DisplayTitle));
    }

    private void buttonOk_Click(object s, EventArgs e)
    {
        DialogResult = DialogResult.OK;
        Close();
    }

    private void OnTextFocus(object sender, EventArgs e) { textBox1.Focus(); }

    public BeatmapEntry PickEntry(IWin32Window owner)
    {
        ShowDialog(owner);
        // Null covers a cancel and also Enter pressed while the filter matches nothing, since OK
        // is then set with no selected item.
        if (DialogResult == DialogResult.Cancel || listBox1.SelectedItem == null)
            return null;

        string name = listBox1.SelectedItem.ToString();
        BeatmapEntry entry = Entries.Find(o => o.DisplayTitle == name);
        textBox1.Select();
        textBox1.SelectAll();
        return entry;
    }

    private void textBox1_TextChanged(object s, EventArgs e)
    {
        // The list is rebuilt only while the text box has focus, so text changes made while it is
        // unfocused leave the list unchanged.
        if (textBox1.Focused)
        {
            listBox1.Items.Clear();
            string search = textBox1.Text.ToLower();
            foreach (var v in Entries)
                if (v.DisplayTitle.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    listBox1.Items.Add(v.DisplayTitle);

            // A single match is selected so that Enter accepts it at once.
            if (listBox1.Items.Count == 1)
                listBox1.SelectedIndex = 0;
        }
    }

    private void ListBoxDoubleClicked(object sender, EventArgs e) { buttonOk_Click(sender, e); }

    private void SelectIndex(int index)
    {
        if (index >= 0 && index < listBox1.Items.Count)
            listBox1.SelectedIndex = index;
    }

    private void ButtonCancelClick(object s, EventArgs e) { }
}
