/*
 * Handles beatmap selection in the song list. UpdateSearch filters the list by the search text and
 * shows or hides each node; when every match shares one title and creator, it selects the first
 * match through ApplySelection. SelectBeatmap finds the node for a given entry and also calls
 * ApplySelection, which recolours group and beatmap rows, sets
 * BeatmapLibrary.SelectedBeatmapEntry, starts its track and fades the info panels in.
 * TryStartPreview starts a background beatmap load once the playing track is the selected entry,
 * and ResetPlayState clears mainSound so that readiness can be set again. The methods share
 * selectedIndex, hoverIndex, pendingIndex and barIndex, and guard mainSound and the loading flags
 * with syncLock.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameplayElements.Beatmaps;
using osu.Graphics.Sprites;
using osu_common.Helpers;

/// <summary>
/// Song selection on the beatmap level.
/// </summary>
internal partial class SongSelectionComponent : DrawableGameComponent
{
    /// <summary>
    /// Under syncLock, starts a 150 ms fade-out on the current mainSound, resets its flags, drops
    /// the reference and shows the background at once. With markLoading it also sets isLoading and
    /// clears isPlayReady, so TryStartPreview can start a new load.
    /// </summary>
    private void ResetPlayState(bool markLoading)
    {
        lock (syncLock)
        {
            if (mainSound != null)
            {
                backgroundFader.FadeInImmediately();
                mainSound.FadeOut(150);
                mainSound.isFlipped = false;
                mainSound.ownsTexture = true;
                mainSound = null;
            }

            if (markLoading)
            {
                isLoading = true;
                isPlayReady = false;
            }
        }
    }

    /// <summary>
    /// Runs its load step at most once per readiness cycle: after isPlayReady is set, later calls
    /// skip the load until ResetPlayState clears it.
    /// </summary>
    private void TryStartPreview()
    {
        var loadClosure = new BeatmapLoadClosure();
        loadClosure.owner = this;

        // If mainSound's texture has been disposed, ForceRefresh runs under syncLock before any
        // preview work.
        if (mainSound != null && mainSound.Texture != null && mainSound.Texture.IsDisposed)
        {
            lock (syncLock)
            {
                ForceRefresh();
            }
        }

        // Proceeds only when AudioEngine.CurrentTrack is the same object as the selected entry.
        // isPlayReady is set even when there is no background image, and in that case nothing is
        // loaded.
        if (!isPlayReady && BeatmapLibrary.SelectedBeatmapEntry != null && ReferenceEquals(AudioEngine.CurrentTrack, BeatmapLibrary.SelectedBeatmapEntry))
        {
            isPlayReady = true;
            if (BeatmapLibrary.SelectedBeatmapEntry.BackgroundImage != null)
            {
                loadClosure.beatmap = BeatmapLibrary.SelectedBeatmapEntry;
                isLoading = true;
                lock (syncLock)
                {
                    isLoading = false;
                }
                // The closure carries the selected beatmap and this component as owner, and
                // TryLoadBeatmap runs through GameHost.RunInBackground rather than on the calling
                // thread.
                GameHost.RunInBackground(new VoidDelegate(loadClosure.TryLoadBeatmap));
            }
        }
    }

    /// <summary>
    /// Filters the beatmap list by the current search text.
    /// </summary>
    private void UpdateSearch()
    {
        // Search is skipped in a multiplayer room, when the preview state casts to zero, after
        // layout is done, or before initialization. Clearing isHidden here means a later return
        // does not count as the panel being reopened.
        if (ChatComponent.InMultiplayerRoom || (int)GameHost.CurrentPreviewState == 0 || isLayoutDone || !IsInitialized)
        {
            isHidden = false;
            return;
        }

        var searchNeedsUpdate = false;

        // Coming back from a hidden panel with text present forces an update even if the text has
        // not changed; with empty text nothing happens.
        if (isHidden)
        {
            isHidden = false;
            if (overlay.Text.Length == 0) return;
            searchNeedsUpdate = true;
        }

        // pendingIndex2 works as a deadline in GameHost time, and -1 means none is set. blInput is
        // true only once a set deadline has been reached.
        var blInput = ((pendingIndex2 >= 0) && (pendingIndex2 <= GameHost.Time));

        if (overlay.Text.Length > 0)
        {
            // A forced update with no reached deadline sets the deadline to now + 300, shows the
            // panel with a waiting message and returns. Once the deadline has passed and the text
            // differs from lastSearchText, filtering runs and the deadline is cleared.
            if (searchNeedsUpdate || ((lastSearchText != overlay.Text) && blInput))
            {
                pendingIndex2 = GameHost.Time + 300;
                ShowSearchPanel();

                if (!blInput)
                {
                    scrollSetter.Text = Messages.hof;
                    return;
                }

                leftPanel.IsOn = false;
                filterState.IsOn = false;

                // special defaults if first auto mode selection.
                if (groupMode == TreeGroupMode.None)
                    groupMode = BeatmapCollection.ActiveGroupMode;

                var matchCount = 0;
                var firstMatchPosition = -1;
                var matchTitlesAreIdentical = true;
                string matchFirstTitle = null;   // The title of the first match, kept in a variable for matchTitlesAreIdentical.

                #region searchMode and locate a subset of matching maps

                // A one-character query counts as a mode change, so it gets a full refresh instead
                // of the delayed path.
                var modeHasChanged = overlay.Text.Length < 2;
                pendingIndex2 = -1;
                lastSearchText = overlay.Text;

                if (BeatmapCollection.ActiveGroupMode != TreeGroupMode.Search)
                {
                    ApplyGroupMode(TreeGroupMode.Search, false);
                    modeHasChanged = true;
                }

                if (BeatmapCollection.ActiveGroupMode == TreeGroupMode.Search)
                {
                    // A mode change or a very short query sets needsRefresh; otherwise only
                    // delayFrames is set.
                    if (modeHasChanged)
                        needsRefresh = true;
                    else
                        delayFrames = 200;

                    var query = overlay.Text.ToLower();

                    // Each node is hidden with Position 2 if it has no beatmap, is unplayable
                    // while in SelectPlay mode, or matches in none of its four text fields.
                    // Matching nodes get Position 1 and are shown.
                    foreach (ScoreNode beatmapSetTree in BeatmapCollection.Nodes)
                    {
                        if (beatmapSetTree.Beatmap == null)
                        {
                            beatmapSetTree.Position = 2;
                            beatmapSetTree.IsHidden = true;
                            continue;
                        }

                        if (!beatmapSetTree.Beatmap.IsPlayable && (GameHost.CurrentMode == GameMode.SelectPlay))
                        {
                            beatmapSetTree.Position = 2;
                            beatmapSetTree.IsHidden = true;
                            continue;
                        }

                        // Substring test ignoring case under the current culture; for example the
                        // query "mi" matches a creator named "Mika".
                        if (beatmapSetTree.Beatmap.LongTitle.IndexOf(query, System.StringComparison.CurrentCultureIgnoreCase) < 0 && beatmapSetTree.Beatmap.Creator.IndexOf(query, System.StringComparison.CurrentCultureIgnoreCase) < 0 && beatmapSetTree.Beatmap.Source.IndexOf(query, System.StringComparison.CurrentCultureIgnoreCase) < 0 && beatmapSetTree.Beatmap.Tags.IndexOf(query, System.StringComparison.CurrentCultureIgnoreCase) < 0)
                        {
                            beatmapSetTree.IsHidden = true;
                            beatmapSetTree.Position = 2;
                            continue;
                        }

                        beatmapSetTree.Position = 1;
                        matchCount++;
                        // The key joins DisplayTitle and Creator, so several difficulties of one
                        // set by one creator count as identical.
                        var matchTitle = beatmapSetTree.Beatmap.DisplayTitle + beatmapSetTree.Beatmap.Creator;

                        if (matchTitlesAreIdentical)
                        {
                            if (matchFirstTitle == null) matchFirstTitle = matchTitle;
                            else if (matchFirstTitle != matchTitle) matchTitlesAreIdentical = false;
                        }
                        if (firstMatchPosition == -1)
                        {
                            // IndexOf records the first match in Nodes order; it is only looked up
                            // once, while firstMatchPosition is still -1.
                            firstMatchPosition = BeatmapCollection.Nodes.IndexOf(beatmapSetTree);
                        }

                        beatmapSetTree.IsHidden = false;
                    }

                    ArrangeHitResults(modeHasChanged);
                }

                #endregion

                // If all matches share one key, for example three difficulties of one song, the
                // first of them is selected unless it is already selected or is animating. With no
                // match, firstMatchPosition stays -1 and selection is left alone.
                if (matchTitlesAreIdentical && selectedIndex != firstMatchPosition && firstMatchPosition >= 0)
                {
                    if (BeatmapCollection.Nodes[firstMatchPosition].IsAnimating) return;

                    selectedIndex = firstMatchPosition;
                    ApplySelection(false, false);
                    return;
                }
            }
        }
        else
        {
            if (overlay.Text.Length == 0)
            {
                HideSearchPanel(true);
            }
        }
    }

    /// <summary>
    /// Writes the match count only while search is active: the plural message for 2 or more (for
    /// example 5), the singular message for exactly 1, and NoMatches for 0 or below.
    /// </summary>
    private void ShowBeatmapCount(int count)
    {
        if (!isSearchActive)
            return;

        if (count > 1)
        {
            scrollSetter.Text = string.Format(Messages.hno, count);
            return;
        }

        if (count > 0)
        {
            scrollSetter.Text = string.Format(Messages.hnp, count);
            return;
        }

        scrollSetter.Text = Messages.NoMatches;
    }

    internal void SelectBeatmap(BeatmapEntry beatmap, bool instant = false)
    {
        var matcher = new BeatmapMatcher();
        matcher.targetBeatmap = beatmap;
        // FindIndex returns -1 when no node holds the entry. ApplySelection then skips all row
        // work but still handles the current SelectedBeatmapEntry.
        selectedIndex = BeatmapCollection.Nodes.FindIndex(matcher.IsSameBeatmap);
        ApplySelection(false, instant);
    }

    internal void ApplySelection(bool force = false, bool instant = false)
    {
        hasFailed = false;

        BeatmapEntry previousBeatmap = BeatmapLibrary.SelectedBeatmapEntry;
        // Change handlers on the previously selected entry are removed before the selection can
        // move to another one.
        if (previousBeatmap != null)
            previousBeatmap.ClearChangedHandlers();

        if (selectedIndex >= 0 && selectedIndex < BeatmapCollection.Nodes.Count)
        {
            ScoreNode node = BeatmapCollection.Nodes[selectedIndex];
            if (node != null)
            {
                previousStatus = node.Position;
                selectionMode = 2;

                // A node with children is a group. If it is not shown while another group is
                // expanded, it is shown, the expanded group is dimmed to dark blue, pendingIndex
                // is cleared and the method returns before any beatmap handling.
                if (node.Children.Count > 0)
                {
                    if (!node.IsShown && pendingIndex >= 0)
                    {
                        node.ShowAll();
                        ScoreNode collapsed = BeatmapCollection.Nodes[pendingIndex];
                        collapsed.TitleSprite.FadeColourTo(ScoreNode.DarkBlueColor, 200);
                        collapsed.BaseColor = ScoreNode.DarkBlueColor;
                        collapsed.SubtitleText.Colour = ScoreNode.DefaultColor;
                        pendingIndex = -1;
                        return;
                    }

                    // Otherwise this group is highlighted in lime, the previously expanded group
                    // is dimmed, pendingIndex records this group, every node gets ShowAll, and
                    // this node then gets HideAll and becomes focusedRow.
                    needsRefresh = true;
                    node.TitleSprite.FadeColourTo(ScoreNode.LimeColor, 200);
                    node.BaseColor = ScoreNode.LimeColor;
                    node.SubtitleText.Colour = ScoreNode.HighlightColor;

                    if (pendingIndex >= 0)
                    {
                        ScoreNode expanded = BeatmapCollection.Nodes[pendingIndex];
                        expanded.TitleSprite.FadeColourTo(ScoreNode.DarkBlueColor, 200);
                        expanded.BaseColor = ScoreNode.DarkBlueColor;
                        expanded.SubtitleText.Colour = ScoreNode.DefaultColor;
                    }

                    pendingIndex = selectedIndex;

                    foreach (ScoreNode other in BeatmapCollection.Nodes)
                        other.ShowAll();

                    node.HideAll();
                    focusedRow = node;
                }

                // For a beatmap node, the entry becomes the library selection and the page resets
                // to 0.
                if (node.Beatmap != null)
                {
                    isDirty = true;
                    currentGroup = node.Rank;
                    BeatmapLibrary.SelectedBeatmapEntry = node.Beatmap;
                    currentPage = 0;

                    // If the beatmap's parent group is not the focused row, the method recurses on
                    // the parent first and then restores selectedIndex, so the group is expanded
                    // before the beatmap is styled.
                    if (node.Parent != null && !ReferenceEquals(focusedRow, node.Parent))
                    {
                        int savedIndex = selectedIndex;
                        selectedIndex = BeatmapCollection.Nodes.IndexOf(node.Parent);
                        ApplySelection(force, instant);
                        selectedIndex = savedIndex;
                    }
                }

                ArrangeHitResults(instant);

                // Group nodes stop after ArrangeHitResults, so only beatmap rows reach the bar,
                // audio and panel steps.
                if (node.Beatmap == null)
                    return;

                // barIndex remembers the last selected beatmap row; when it changes, the old row
                // fades back to its base colour over 50 ms.
                if (barIndex != selectedIndex && barIndex >= 0)
                {
                    if (barIndex < BeatmapCollection.Nodes.Count)
                    {
                        ScoreNode oldBar = BeatmapCollection.Nodes[barIndex];
                        oldBar.TitleSprite.FadeColourTo(oldBar.BaseColor, 50);
                    }
                    barIndex = selectedIndex;
                }
            }
        }

        if (BeatmapLibrary.SelectedBeatmapEntry == null)
            return;

        // The beatmap counts as changed if it is a different entry object, a change is pending, or
        // force is set.
        bool beatmapChanged = (!ReferenceEquals(previousBeatmap, BeatmapLibrary.SelectedBeatmapEntry) || hasPendingChange) | force;

        if (beatmapChanged || isLayoutDone)
            RefreshTimeLabels();

        // Audio is kept for a pending change when the previous mode is Menu, MatchSetup,
        // BeatmapImport or Special.
        bool keepAudio = hasPendingChange && (GameHost.PreviousMode == GameMode.Menu || GameHost.PreviousMode == GameMode.MatchSetup || GameHost.PreviousMode == GameMode.BeatmapImport || GameHost.PreviousMode == GameMode.Special);

        if (!isLayoutDone && beatmapChanged)
        {
            // Moving between entries in the same folder, with no pending change, suppresses the
            // preview and keeps the current audio.
            bool sameFolder = previousBeatmap != null && BeatmapLibrary.SelectedBeatmapEntry.Folder == previousBeatmap.Folder;
            if (sameFolder && !hasPendingChange)
            {
                AudioEngine.SuppressPreview = true;
                keepAudio = true;
            }

            ApplyResultTransition();

            // An unloaded but playable entry whose Reload fails starts an import and ends the
            // method, skipping audio, panel fades and row styling.
            if (!BeatmapLibrary.SelectedBeatmapEntry.IsLoaded && BeatmapLibrary.SelectedBeatmapEntry.IsPlayable && !BeatmapLibrary.SelectedBeatmapEntry.Reload())
            {
                BeatmapImportComponent.BeginImport(false);
                return;
            }

            // The background is refreshed unless the new entry shares the previous entry's folder
            // and BackgroundImage.
            if (previousBeatmap == null || !sameFolder || previousBeatmap.BackgroundImage != BeatmapLibrary.SelectedBeatmapEntry.BackgroundImage)
                ForceRefresh();

            Color comboColour = BeatmapLibrary.SelectedBeatmapEntry.ComboColour;
            // A transparent-black combo colour, or exactly (163, 162, 255), is replaced with (0,
            // 153, 255) before the 500 ms background fade.
            backgroundFader.FadeColourTo(comboColour == Color.TransparentBlack || comboColour == new Color(163, 162, 255) ? new Color(0, 153, 255) : comboColour, 500);

            // Any exception from PlayTrack shows an error notification and sets hasFailed; the
            // panel fades below still run.
            try
            {
                PlayTrack(BeatmapLibrary.SelectedBeatmapEntry, keepAudio);
            }
            catch
            {
                NotificationManager.ShowErrorNotification(Messages.hna);
                hasFailed = true;
            }

            hasPendingChange = false;

            // Clearing the transformations first stops earlier fades from overlapping. The new
            // fades start staggered relative to now: header 0–400 ms, positionSetter 100–500,
            // footer 200–600, info label 200–700, balanceSetter 300–800.
            headerSprite.transformations.Clear();
            headerSprite.Opacity = 0f;
            positionSetter.transformations.Clear();
            positionSetter.Opacity = 0f;
            footerSprite.transformations.Clear();
            footerSprite.Opacity = 0f;
            beatmapInfoLabel.transformations.Clear();
            beatmapInfoLabel.Opacity = 0f;
            balanceSetter.transformations.Clear();
            balanceSetter.Opacity = 0f;

            headerSprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time, GameHost.Time + 400));
            positionSetter.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + 100, GameHost.Time + 500));
            footerSprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + 200, GameHost.Time + 600));
            beatmapInfoLabel.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + 200, GameHost.Time + 700));
            balanceSetter.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + 300, GameHost.Time + 800));

            RebuildPage();
            frameCount = GameHost.Time;

            highlightSprite.transformations.Clear();
            // The highlight sprite flashes from 0.3 opacity down to 0 over 500 ms.
            highlightSprite.transformations.Add(new Transformation(TransformationType.Fade, 0.3f, 0f, GameHost.Time, GameHost.Time + 500));
        }

        // Restyles rows only when the selection moved off the hovered index. The new row becomes
        // white at alpha 220, immediately once layout is done and otherwise over 200 ms, with bold
        // highlighted text.
        if (hoverIndex != selectedIndex && selectedIndex >= 0 && selectedIndex < BeatmapCollection.Nodes.Count)
        {
            ScoreNode current = BeatmapCollection.Nodes[selectedIndex];
            if (current != null)
            {
                if (current.TitleSprite != null)
                {
                    if (isLayoutDone)
                        current.TitleSprite.Colour = new Color(255, 255, 255, 220);
                    else
                        current.TitleSprite.FadeColourTo(new Color(255, 255, 255, 220), 200);
                }

                if (current.SubtitleText != null)
                {
                    current.SubtitleText.Colour = ScoreNode.HighlightColor;
                    current.SubtitleText.TextBold = true;
                    current.SubtitleText.hasTextChanged = true;
                }

                if (current.ArtistText != null)
                {
                    current.ArtistText.Colour = ScoreNode.HighlightColor;
                    current.ArtistText.TextBold = true;
                    current.ArtistText.hasTextChanged = true;
                }

                if (current.ModeSprite != null)
                    current.ModeSprite.Colour = Color.Black;

                // The row that was previously hovered gets its base colour, normal-weight default
                // text and a white mode sprite. hasTextChanged is set so the changed weight is
                // picked up.
                if (hoverIndex >= 0 && hoverIndex < BeatmapCollection.Nodes.Count)
                {
                    ScoreNode previous = BeatmapCollection.Nodes[hoverIndex];

                    if (previous.TitleSprite != null)
                        previous.TitleSprite.FadeColourTo(previous.BaseColor, 200);

                    if (previous.SubtitleText != null)
                    {
                        previous.SubtitleText.Colour = ScoreNode.DefaultColor;
                        previous.SubtitleText.TextBold = false;
                        previous.SubtitleText.hasTextChanged = true;
                    }

                    if (previous.ArtistText != null)
                    {
                        previous.ArtistText.Colour = ScoreNode.DefaultColor;
                        previous.ArtistText.TextBold = false;
                        previous.ArtistText.hasTextChanged = true;
                    }

                    if (previous.ModeSprite != null)
                        previous.ModeSprite.Colour = Color.White;
                }
            }
        }

        // Recording the index here means the next call restyles rows only if selectedIndex has
        // changed.
        hoverIndex = selectedIndex;
    }
}
