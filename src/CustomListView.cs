using System.Windows.Forms;

/// <summary>
/// A list view that draws through a back buffer, so rebuilding or restriping its rows while the
/// timing dialog is open does not flicker.
/// </summary>
internal class CustomListView : ListView
{
    public CustomListView()
    {
        DoubleBuffered = true;
    }
}
