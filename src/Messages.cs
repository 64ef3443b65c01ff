/// <summary>
/// The texts of the interface, in English. The ones ending in Format, and those whose texts hold
/// {0}, are string.Format patterns.
/// </summary>
internal static class Messages
{
    #region Options

    /// <summary>
    /// Every entry is a C# const, so its text is copied into the code that uses it when that code
    /// is compiled; a changed text shows only after that code is built again.
    /// </summary>
    internal const string OptionsTitle = "Options";
    internal const string OptionsSubtitle = "Change the way the game behaves";
    internal const string SkinTitle = "Choose a skin";
    /// <summary>
    /// {0} takes a name and the sentence is built around it: given "Benchmark mode" it reads
    /// "Benchmark mode is not part of this build."; with no argument string.Format throws a
    /// FormatException.
    /// </summary>
    internal const string NotInThisBuild = "{0} is not part of this build.";
    internal const string GraphicsTab = "Graphics";
    internal const string AudioTab = "Audio";
    internal const string InputTab = "Input";
    internal const string InterfaceTab = "Interface";
    internal const string MaintenanceTab = "Maintenance";

    internal const string AccountTitle = "Account";
    internal const string AccountButton = "Log in";
    /// <summary>
    /// {0} takes the account name, giving "Logged in as " followed by it; NotLoggedIn below has no
    /// placeholder and is used as it stands.
    /// </summary>
    internal const string LoggedInAs = "Logged in as {0}";
    internal const string NotLoggedIn = "Not logged in";

    internal const string InterfaceTitle = "Interface";
    /// <summary>
    /// Where a label here has a partner named with a Tooltip suffix, the partner holds its longer
    /// explanation; HighlightWords, ProgressDisplay and ScreenshotFormat have none.
    /// </summary>
    internal const string SkipIntro = "Skip the intro";
    internal const string SkipIntroTooltip = "Start on the main menu without the intro sequence.";
    internal const string ShowWarnings = "Show warnings";
    internal const string ShowWarningsTooltip = "Show warnings about problems with the game or its settings.";
    internal const string ShowFps = "Show the frame rate";
    internal const string ShowFpsTooltip = "Show frames per second in the corner of the screen.";
    internal const string ShowCombo = "Show combo";
    internal const string ShowComboTooltip = "Show the combo counter during play.";
    internal const string ShowNetwork = "Show network status";
    internal const string ShowNetworkTooltip = "Show the state of the connection to the server.";
    internal const string ShowCursor = "Show the cursor";
    internal const string ShowCursorTooltip = "Draw the game's own cursor.";
    internal const string ShowScoreboard = "Show the scoreboard";
    internal const string ShowScoreboardTooltip = "Show the other players' scores beside yours during play.";
    internal const string HitPreview = "Hit preview";
    internal const string HitPreviewTooltip = "Play the hit sounds when an object is hovered in song select.";
    internal const string ShowPreview = "Show preview";
    internal const string ShowPreviewTooltip = "Play a preview of the song in song select.";
    internal const string ChatTitle = "Chat";
    internal const string RichPresence = "Share what you are doing";
    internal const string RichPresenceTooltip = "Let others see the song you are playing.";
    internal const string ShareScoreStatus = "Share score status";
    internal const string ShareScoreStatusTooltip = "Let others see your score while you play.";
    internal const string ChatFilterTitle = "Chat filter";
    internal const string FilterWords = "Filter offensive words";
    internal const string FilterWordsTooltip = "Hide offensive words in chat.";
    internal const string ShowAccuracy = "Show accuracy";
    internal const string ShowAccuracyTooltip = "Show your accuracy during play.";
    internal const string HighlightWords = "Highlight words";
    internal const string IgnoreWords = "Ignore words";
    internal const string IgnoreWordsTooltip = "Chat lines with these words are hidden. Separate the words with spaces.";
    /// <summary>
    /// ProgressDisplay heads the four entries after it: one pie and three bar placements, each a
    /// fixed text.
    /// </summary>
    internal const string ProgressDisplay = "Progress display";
    internal const string ProgressPie = "Pie";
    internal const string ProgressTopRight = "Bar, top right";
    internal const string ProgressBottomRight = "Bar, bottom right";
    internal const string ProgressBottom = "Bar, bottom";
    /// <summary>
    /// ScreenshotFormat ends in Format yet holds no placeholder; it is a plain label for the choice
    /// between FormatPng and FormatJpg, and string.Format would return it unchanged.
    /// </summary>
    internal const string ScreenshotFormat = "Screenshot format";
    internal const string FormatPng = "PNG";
    internal const string FormatJpg = "JPG";

    internal const string MouseTitle = "Mouse";
    /// <summary>
    /// SensitivityDescription is a sentence of its own rather than a Tooltip partner of
    /// SensitivityTitle, as OffsetDescription is for OffsetTitle.
    /// </summary>
    internal const string SensitivityTitle = "Sensitivity";
    internal const string SensitivityDescription = "How far the cursor moves for a move of the mouse.";
    internal const string DisableWheel = "Disable the mouse wheel in play";
    internal const string DisableWheelTooltip = "The wheel does not change the volume during play.";
    internal const string LockCursor = "Confine the cursor";
    internal const string LockCursorTooltip = "Keep the cursor inside the window.";
    internal const string RawInput = "Raw input";
    internal const string RawInputTooltip = "Read the mouse directly, without the system's acceleration.";
    internal const string InputHelper = "Input helper";
    internal const string InputHelperTooltip = "Smooth the input of tablets and other devices.";
    internal const string DisableMouseButtons = "Disable mouse buttons in play";
    internal const string DisableMouseButtonsTooltip = "Only the keys hit during play.";
    internal const string KeyboardTitle = "Keyboard";

    internal const string AudioTitle = "Audio";
    internal const string MasterVolume = "Master volume";
    internal const string MusicVolume = "Music volume";
    internal const string EffectVolume = "Effect volume";
    internal const string OffsetTitle = "Offset";
    internal const string OffsetDescription = "Move the hits earlier or later to match the sound of your system, in milliseconds.";
    internal const string OffsetWizard = "Offset wizard";

    internal const string GraphicsTitle = "Graphics";
    internal const string StandardMode = "Standard mode";
    internal const string StandardModeTooltip = "Draw with the standard renderer.";
    internal const string BenchmarkMode = "Benchmark mode";
    internal const string BenchmarkModeTooltip = "Run without limits and measure the frame rate.";
    internal const string RestartRequired = "The game must restart for this change.";
    internal const string RestartNow = "Restart now";
    internal const string Cancel = "Cancel";
    /// <summary>
    /// FrameLimiter heads the five Limiter texts after it; Limiter120 spells its number inside the
    /// text, so nothing here reads it as a value.
    /// </summary>
    internal const string FrameLimiter = "Frame limiter";
    internal const string LimiterVSync = "Vertical sync";
    internal const string LimiterLowLatencyVSync = "Vertical sync, low latency";
    internal const string Limiter120 = "120 frames per second";
    internal const string LimiterUnlimited = "Unlimited";
    internal const string LimiterCompletelyUnlimited = "Completely unlimited";
    internal const string DisplayTitle = "Display";
    /// <summary>
    /// Resolution heads four entries: two lists, a custom entry, and NativeResolution, a
    /// parenthesised text with no placeholder that reads as a suffix.
    /// </summary>
    internal const string Resolution = "Resolution";
    internal const string StandardResolutions = "Standard (4:3)";
    internal const string WidescreenResolutions = "Widescreen";
    internal const string CustomResolution = "Custom";
    internal const string NativeResolution = "(native)";
    internal const string Fullscreen = "Fullscreen";
    /// <summary>
    /// Widescreen has the same text as WidescreenResolutions but is a separate constant, so
    /// changing one leaves the other as it is.
    /// </summary>
    internal const string Widescreen = "Widescreen";
    internal const string WidescreenTooltip = "Fill a wide window instead of showing bars at the sides.";
    internal const string LanguageTitle = "Language";
    internal const string Language = "Language";
    internal const string DetailTitle = "Detail";
    internal const string BackgroundVideo = "Background video";
    internal const string BackgroundVideoTooltip = "Play the videos of beatmaps that have one.";
    internal const string Storyboard = "Storyboard";
    internal const string StoryboardTooltip = "Show the storyboards of beatmaps.";
    internal const string ComboBursts = "Combo bursts";
    internal const string ComboBurstsTooltip = "Show a burst at combo milestones.";
    internal const string Blur = "Blur";
    internal const string BlurTooltip = "Blur the background behind menus.";
    internal const string BlurExtra = "Extra blur";
    internal const string BlurExtraTooltip = "Blur the background during play too.";
    /// <summary>
    /// The constant is named VolumeControl but its text says Dynamic volume, so a search for the
    /// shown words will not find this name.
    /// </summary>
    internal const string VolumeControl = "Dynamic volume";
    internal const string VolumeControlTooltip = "Let the volume follow the game's effects.";
    internal const string HitLighting = "Hit lighting";
    internal const string HitLightingTooltip = "Light up the playfield where objects are hit.";
    internal const string LowDetail = "Low detail";
    internal const string LowDetailTooltip = "Turn the costly effects off at once.";

    internal const string CleanUpBeatmaps = "Clean up beatmaps";
    /// <summary>
    /// {0} takes the count: with 3 it reads "Delete 3 beatmaps that you have not played?"; the noun
    /// stays plural even for 1, since no singular form is held here.
    /// </summary>
    internal const string CleanUpConfirm = "Delete {0} beatmaps that you have not played?";
    internal const string ReloadSongs = "Reload songs";
    internal const string ReloadSongsTooltip = "Read the Songs folder again.";
    internal const string SongsReloaded = "The songs have been reloaded.";
    internal const string ClearTemporaryFlags = "Clear temporary flags";
    internal const string ClearTemporaryFlagsTooltip = "Forget the marks set on beatmaps during this session.";
    internal const string TemporaryFlagsCleared = "The temporary flags have been cleared.";

    #endregion

    #region Song select

    internal const string SongSelectMenuTitle = "Songs";
    internal const string RefreshAction = "Refresh";
    internal const string ReloadAction = "Reload";
    internal const string FavouriteAction = "Favourites";
    /// <summary>
    /// The pattern is the placeholder alone, so string.Format returns the text of its one argument
    /// unchanged; with no argument it throws a FormatException.
    /// </summary>
    internal const string BeatmapMenuTitle = "{0}";
    internal const string AddToFavourites = "Add to favourites";
    internal const string RemoveFromFavourites = "Remove from favourites";
    /// <summary>
    /// In these four, {0} takes the name of what was added or removed; for example "Song" gives
    /// "Added Song to favourites."
    /// </summary>
    internal const string AddedToFavourites = "Added {0} to favourites.";
    internal const string RemovedFromFavourites = "Removed {0} from favourites.";
    internal const string AddToCollection = "Add to collection";
    internal const string RemoveFromCollection = "Remove from collection";
    internal const string AddedToCollection = "Added {0} to the collection.";
    internal const string RemovedFromCollection = "Removed {0} from the collection.";
    internal const string DeleteAction = "Delete...";
    internal const string ClearFlag = "Clear flag";
    internal const string FlagCleared = "Cleared the flag of {0}.";
    internal const string ClearScores = "Clear local scores";
    internal const string ScoresCleared = "Cleared the local scores of {0}.";
    internal const string EditAction = "Edit";
    /// <summary>
    /// {0} takes the name of what is to be deleted, so "Song" gives "Delete Song?"; the four texts
    /// after it hold no placeholder.
    /// </summary>
    internal const string DeleteConfirmTitle = "Delete {0}?";
    internal const string DeleteAllDifficulties = "Delete all difficulties";
    internal const string DeleteThisDifficulty = "Delete this difficulty only";
    internal const string DeleteBeatmap = "Delete the beatmap";
    /// <summary>
    /// CancelDelete has the same text as Cancel in the Options region but is its own constant, so
    /// either can change alone.
    /// </summary>
    internal const string CancelDelete = "Cancel";
    internal const string BeatmapDeleted = "Deleted {0}.";
    internal const string NoBeatmapsMessage = "There are no beatmaps. Put some in the Songs folder, which opens now.";
    internal const string BeatmapNotLoaded = "Not loaded yet";
    internal const string CreatorInfo = "by {0}";
    /// <summary>
    /// {0} comes before "by" and {1} after it, so the arguments must be passed in that order:
    /// "Hard" and "Creator" give "Hard by Creator".
    /// </summary>
    internal const string VersionByCreator = "{0} by {1}";
    internal const string MappedBy = "Mapped by {0}";
    /// <summary>
    /// Four arguments: minutes, seconds, BPM and object count. {1:00} pads the seconds to two
    /// digits, so 3, 5, 180 and 400 give "Length: 3:05  BPM: 180  Objects: 400".
    /// </summary>
    internal const string SongLengthInfo = "Length: {0}:{1:00}  BPM: {2}  Objects: {3}";
    /// <summary>
    /// Three counts in the order circles, sliders, spinners: 120, 40 and 2 give "Circles: 120
    /// Sliders: 40  Spinners: 2".
    /// </summary>
    internal const string ObjectCounts = "Circles: {0}  Sliders: {1}  Spinners: {2}";
    /// <summary>
    /// Four placeholders with no words of their own: {0}{1} and {2}{3} are joined directly with two
    /// spaces between the pairs, so any label or unit must be part of the arguments.
    /// </summary>
    internal const string OnlineInfo = "{0}{1}  {2}{3}";
    internal const string RetrievingOnlineData = "Retrieving online data...";
    internal const string LoginRequired = "Log in to use this.";
    internal const string CachedLabel = "Showing saved results";
    internal const string UncachedLabel = "Showing live results";
    internal const string CollapseTooltip = "Collapse";
    internal const string ExpandTooltip = "Expand";
    internal const string NextPageTooltip = "Next page";
    internal const string RefreshTooltip = "Refresh";
    internal const string MainMenuTooltip = "Back to the main menu";
    internal const string CommitResultsTooltip = "Show the results";
    internal const string MutePreviewLabel = "Mute preview";
    internal const string PausePreviewLabel = "Pause preview";
    internal const string ExcludeLowRanksLabel = "Hide low ranks";
    internal const string FirstFilterOptionLabel = "Only ranked";
    internal const string FirstFilterOptionTooltip = "Show only ranked beatmaps.";
    internal const string SecondFilterOptionLabel = "Only unplayed";
    internal const string SecondFilterOptionTooltip = "Show only beatmaps you have not played.";
    internal const string SearchLabel = "Search";
    internal const string SearchPrompt = "Type to search";
    internal const string SearchDefaultText = "Search...";
    internal const string RankingTitle = "Rankings";
    internal const string LocalTitle = "Local scores";
    internal const string LocalScoresText = "Your scores on this computer.";
    /// <summary>
    /// {0} is the page shown and {1} the total, so 2 and 5 give "Page 2 of 5".
    /// </summary>
    internal const string PageFormat = "Page {0} of {1}";
    internal const string SupporterNotice = "Supporters see the rankings of their country and friends.";
    internal const string NoScoreText = "No score yet";
    internal const string PersonalBestLabel = "Personal best";
    /// <summary>
    /// {0:N0} writes the score with group separators and no decimals in the current culture, so
    /// 1234567 and 250 give "Score: 1,234,567 (250x)" where the culture groups with commas.
    /// </summary>
    internal const string ScoreComboFormat = "Score: {0:N0} ({1}x)";
    /// <summary>
    /// Seven arguments; each \n starts a new line, giving three. {5:0.00} rounds to two decimals in
    /// the current culture, so 98.456 shows as 98.46%, and {6} ends the last line.
    /// </summary>
    internal const string TooltipFormat = "{0}\n300: {1}  100: {2}  50: {3}  Miss: {4}\nAccuracy: {5:0.00}%  {6}";
    /// <summary>
    /// Same seven-argument, three-line shape as TooltipFormat, but the second line labels its
    /// counts Max, 300, 200 and Other, so the key mode's counts must be passed in that order.
    /// </summary>
    internal const string ManiaTooltipFormat = "{0}\nMax: {1}  300: {2}  200: {3}  Other: {4}\nAccuracy: {5:0.00}%  {6}";
    internal const string UpdateBeatmapPrompt = "A newer version of this beatmap is available. Update it?";
    internal const string UpdateBeatmapConfirm = "Update";
    internal const string UpdateFailed = "The beatmap could not be updated.";

    /// <summary>
    /// The search's state: matching several beatmaps (hno) or one (hnp), matching none (WBYKR…),
    /// still waiting (hof); hna when a beatmap fails to load.
    /// </summary>
    internal const string hno = "{0} matches";
    /// <summary>
    /// hnp differs from hno only by the plural ending, so the count decides which fits: 1 goes with
    /// "1 match", 4 with "4 matches".
    /// </summary>
    internal const string hnp = "{0} match";
    /// <summary>
    /// NoMatches has no placeholder, so unlike hno and hnp it needs no count.
    /// </summary>
    internal const string NoMatches = "No matches";
    internal const string hof = "Searching...";
    internal const string hna = "The beatmap could not be loaded.";

    /// <summary>
    /// The buttons of the question whether to import the beatmaps again.
    /// </summary>
    internal const string Yes = "Yes";
    /// <summary>
    /// hjr is the other answer beside Yes; both are fixed texts.
    /// </summary>
    internal const string hjr = "No";

    #endregion
}
