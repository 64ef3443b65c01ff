/// <summary>
/// Texts of the interface, grouped by where they are shown.
/// </summary>
internal static class TextStorage
{
    internal static class Ui
    {
        internal static class MainMenu
        {
            internal static class Select
            {
                /// <summary>
                /// The title of the picker of a beatmap folder's images and sounds.
                /// </summary>
                internal const string Benchmarkin = "Choose a file from the beatmap's folder";

                /// <summary>
                /// Takes the file picked in the picker.
                /// </summary>
                internal const string SelectSample = "Use the selected file";
            }
        }

        internal static class Select
        {
            /// <summary>
            /// Opens a file dialog to bring a file into the beatmap's folder.
            /// </summary>
            internal const string LoadFile = "Load a file...";
        }
    }
}
