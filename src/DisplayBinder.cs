using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Keeps the column widths of a list view under a name, so a dialog opened again shows its
/// columns as the user last left them in this session.
/// </summary>
internal static class DisplayBinder
{
    private static readonly Dictionary<string, int[]> widths = new Dictionary<string, int[]>();

    internal static void Bind(ListView list, string name)
    {
        int[] saved;
        if (widths.TryGetValue(name, out saved) && saved.Length == list.Columns.Count)
        {
            for (int i = 0; i < saved.Length; i++)
                list.Columns[i].Width = saved[i];
        }
        list.ColumnWidthChanged += delegate
        {
            int[] current = new int[list.Columns.Count];
            for (int i = 0; i < current.Length; i++)
                current[i] = list.Columns[i].Width;
            widths[name] = current;
        };
    }
}
