using System;

/// <summary>
/// The chat's channel tabs (see ShineBench.cs for the rest of the class).
/// </summary>
internal partial class PagedItemGrid
{
    /// <summary>
    /// Called every frame while the chat shows.
    /// </summary>
    internal void Refresh()
    {
        UpdateItemsPerRow();
    }

    /// <summary>
    /// A tab's badge was clicked: SelectionChanged is raised with the tab's value as sender.
    /// </summary>
    private void OnItemBadgeClicked(object sender, EventArgs e)
    {
        ItemButton item = sender as ItemButton;
        if (item != null && SelectionChanged != null)
            SelectionChanged(item.tag, EventArgs.Empty);
    }
}
