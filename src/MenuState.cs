internal partial class MainMenuScreen {
    /// <summary>
    /// Declaration order matters: a lower value counts as going back.
    /// </summary>
    private enum MenuState {
        Main,
        Play
    }
}
