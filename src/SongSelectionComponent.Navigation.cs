/*
 * Handles keyboard and button input for the song selection carousel: moving the highlighted bar,
 * applying a selection, showing and hiding the search panel, rebuilding the grouped tree and
 * leaving the screen. Two indices into BeatmapCollection.Nodes are kept apart. barIndex is the
 * highlighted bar and selectedIndex is the applied one, with selectionDelay marking a highlight
 * that has not yet been applied. Key input reaches OnKeyPressed, which goes through MoveSelection
 * and SelectBeatmapIndex to ApplySelection. Tree rebuilds go through ApplyGroupMode, which resets
 * every index before BuildTree replaces the nodes and their sprites.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bindings = osu.Input.Bindings;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using DrawableGameComponent = Microsoft.Xna.Framework.DrawableGameComponent;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Mods = osu_common.Mods;
using PlayModes = osu_common.PlayModes;
using TransformationType = osu.Graphics.Sprites.TransformationType;
using TreeGroupMode = osu.GameplayElements.Beatmaps.TreeGroupMode;
using Vector2 = Microsoft.Xna.Framework.Vector2;

partial class SongSelectionComponent : DrawableGameComponent
{
    /// <summary>
    /// Drops the given nodes from the collection, then either leaves the screen when nothing
    /// remains or walks the selection backwards to a usable node.
    /// </summary>
    private void RemoveBeatmaps(List<ScoreNode> removed)
    {
        HandleEmptySelection();
        if (hasNoBeatmaps)
        {
            return;
        }
        // When the last directory separator in the selected entry's folder sits at index 6 or
        // later, the folder is queued in ChangedDirectories and the game switches to import mode
        // instead of removing anything here.
        if (BeatmapLibrary.SelectedBeatmapEntry.Folder.LastIndexOf(System.IO.Path.DirectorySeparatorChar) >= 6)
        {
            BeatmapLibrary.ChangedDirectories.Add(BeatmapLibrary.SelectedBeatmapEntry.Folder);
            GameHost.ChangeMode(GameMode.BeatmapImport);
            return;
        }
        removed.ForEach(h =>
        {
            // Sprites are detached from audioSample before their node is dropped, so none stay
            // registered after the node is gone.
            audioSample.RemoveSpriteList(h.Sprites);
            BeatmapCollection.Beatmaps.Remove(h.Beatmap);
            BeatmapCollection.Nodes.Remove(h);
        });
        if (BeatmapCollection.Nodes.Count == 0)
        {
            hasNoBeatmaps = true;
            GameHost.ChangeMode(GameMode.Menu);
            return;
        }
        // If no node carries a beatmap, only headers are left, so the tree is rebuilt with Search
        // grouping.
        if (BeatmapCollection.Nodes.Find(k => k.Beatmap != null) == null)
        {
            ApplyGroupMode(TreeGroupMode.Search, false);
        }
        ArrangeHitResults(false);
        int jumpCarouselSetsTo = 0;
        bool firstSet = true;
        // Steps backwards with wrap-around, for example 5 nodes and selectedIndex 0 gives
        // (0+5-1)%5 = 4. The first index visited is recorded, and arriving at it again ends the
        // loop after one full circle, so the loop stops even when no node is playable or idle.
        do
        {
            selectedIndex = (selectedIndex + BeatmapCollection.Nodes.Count - 1) % BeatmapCollection.Nodes.Count;
            if (firstSet)
            {
                firstSet = false;
                jumpCarouselSetsTo = selectedIndex;
            }
            else if (jumpCarouselSetsTo == selectedIndex)
            {
                break;
            }
        }
        while (BeatmapCollection.Nodes[selectedIndex].Beatmap == null || !BeatmapCollection.Nodes[selectedIndex].Beatmap.IsPlayable || BeatmapCollection.Nodes[selectedIndex].IsAnimating);
        if (selectedIndex >= 0 && selectedIndex < BeatmapCollection.Nodes.Count)
        {
            ApplySelection(false, false);
        }
    }

    /// <summary>
    /// Opens the mod selection overlay only while canEdit is set; F1 routes here.
    /// </summary>
    private void RequestFullReload(object sender, EventArgs e)
    {
        if (!canEdit)
        {
            return;
        }
        GameHost.ShowDialog(new ModSelectOverlay(ClientServerScope.All));
    }

    private void OnCloseRequested(object sender, EventArgs e)
    {
        BeginShuffle();
    }

    /// <summary>
    /// Returns early when search is already hidden. The search text and typed characters are
    /// cleared before the filter and left panel are re-enabled.
    /// </summary>
    private void HideSearchPanel(bool reload)
    {
        if (!isSearchActive)
        {
            return;
        }
        lastSearchText = string.Empty;
        InputState.TypedCharacters.Clear();
        filterState.Enabled = true;
        leftPanel.Enabled = true;
        // Outside Search grouping, the stored groupMode is optionally re-applied and then reset to
        // None. In Search grouping, nodes are unhidden instead: those with a playable beatmap, or
        // any beatmap when not in SelectPlay mode.
        if (groupMode != TreeGroupMode.Search)
        {
            if (reload)
            {
                ApplyGroupMode(groupMode, false);
            }
            groupMode = TreeGroupMode.None;
        }
        else
        {
            foreach (ScoreNode node in BeatmapCollection.Nodes)
            {
                if (node.Beatmap != null && (node.Beatmap.IsPlayable || GameHost.CurrentMode != GameMode.SelectPlay))
                {
                    node.Position = 1;
                    node.IsHidden = false;
                }
            }
        }
        needsRefresh = true;
        isSearchActive = false;
        pendingIndex2 = -1;
        ArrangeHitResults(false);
        overlay.ResetText();
        // The overlay fades to 0.4 and slides from y 54 to 46 over 200 ms, the reverse of
        // ShowSearchPanel.
        overlaySprite.transformations.Add(new Transformation(TransformationType.Fade, overlaySprite.Opacity, 0.4f, GameHost.Time, GameHost.Time + 200));
        overlaySprite.transformations.Add(new Transformation(new Vector2(overlaySprite.Position.X, 54f), new Vector2(overlaySprite.Position.X, 46f), GameHost.Time, GameHost.Time + 200, FadeDirection.In));
        scrollSetter.FadeOut(200);
    }

    private void ShowSearchPanel()
    {
        if (isSearchActive)
        {
            return;
        }
        // Fades the overlay to 0.95 over 300 ms and slides it from y 46 down to 54 over 200 ms.
        overlaySprite.transformations.Add(new Transformation(TransformationType.Fade, overlaySprite.Opacity, 0.95f, GameHost.Time, GameHost.Time + 300));
        overlaySprite.transformations.Add(new Transformation(new Vector2(overlaySprite.Position.X, 46f), new Vector2(overlaySprite.Position.X, 54f), GameHost.Time, GameHost.Time + 200, FadeDirection.In));
        scrollSetter.FadeIn(300);
        isSearchActive = true;
    }

    private void ApplyGroupMode(TreeGroupMode mode, bool keepSelection = false)
    {
        TreeGroupMode c = mode;
        // Online_Favourites needs ranking data: a Refreshed handler re-applies this mode with
        // keepSelection true once the fetch completes.
        if (!BeatmapLibrary.IsFetchingRankings && c == TreeGroupMode.Online_Favourites)
        {
            BeatmapLibrary.Refreshed += delegate { ApplyGroupMode(c, true); };
            BeatmapLibrary.FetchRankings();
        }
        // A mode value of 0 is treated as Search.
        if (c == 0)
        {
            c = TreeGroupMode.Search;
        }
        // All carousel indices are reset because BuildTree below replaces the node list they point
        // into.
        selectedIndex = -1;
        barIndex = 0;
        hoverIndex = -1;
        pendingIndex = -1;
        if (c != currentGroupMode)
        {
            currentGroupMode = c;
            centerRenderer.Select(c, true);
            // If firstSprite cannot select the mode, grouping falls back to Search.
            if (!firstSprite.SelectItem(c, true))
            {
                c = TreeGroupMode.Search;
                firstSprite.SelectItem(c, true);
            }
        }
        // The old node sprites are removed before BuildTree creates new ones, then the new list is
        // reordered in audioSample.
        if (BeatmapCollection.NodeSprites != null)
        {
            audioSample.RemoveSpriteList(BeatmapCollection.NodeSprites);
        }
        BeatmapCollection.BuildTree(c, !canEdit && !isMatchSetup);
        audioSample.ReorderSprites(BeatmapCollection.NodeSprites);
        needsRefresh = true;
        beatIndex = 0;
        // keepSelection survives only if an entry is selected and a non-animating node holds it;
        // then SelectBeatmap places the carousel and ArrangeHitResults(true) is skipped.
        if (keepSelection = keepSelection && BeatmapLibrary.SelectedBeatmapEntry != null)
        {
            ScoreNode h = BeatmapCollection.Nodes.Find(k => k.Beatmap == BeatmapLibrary.SelectedBeatmapEntry);
            keepSelection &= h != null && !h.IsAnimating;
        }
        if (keepSelection)
        {
            SelectBeatmap(BeatmapLibrary.SelectedBeatmapEntry, true);
            return;
        }
        ArrangeHitResults(true);
    }

    private void ScrollPanelLeft(object sender, EventArgs e)
    {
        // Paging left or right shifts lastPosition by 7 and flags a resort.
        beatIndex = 0;
        ConfigManager.ResortPending = true;
        lastPosition -= 7;
    }

    private void ScrollPanelRight(object sender, EventArgs e)
    {
        beatIndex = 0;
        ConfigManager.ResortPending = true;
        lastPosition += 7;
    }

    private void OnRefreshRequested(object sender, EventArgs e)
    {
        StepPageBackward();
    }

    private void OnToggleExpand(object sender, EventArgs e)
    {
        // Turning caching on needs a connected BanchoClient, while turning it off is always
        // allowed and resets currentPage to 0.
        if (!isCached && !BanchoClient.IsConnected)
        {
            NotificationManager.ShowErrorNotification(Messages.LoginRequired);
            return;
        }
        isCached = !isCached;
        if (toggleButton != null)
        {
            toggleButton.Texture = isCached ? checkedIcon : rightIcon;
            toggleButton.assetName = isCached ? Messages.CachedLabel : Messages.UncachedLabel;
        }
        if (!isCached)
        {
            currentPage = 0;
        }
        RebuildPage();
    }

    private void OnLogoPressed(object sender, EventArgs e)
    {
        // Ignored unless the preview state is Idle. Otherwise focusSound scales from 0.6 to 2 over
        // 800 ms, two sprites move to (900, 900) and the selected mode opens.
        if (GameHost.CurrentPreviewState != LoadingState.Idle)
        {
            return;
        }
        focusSound.transformations.Clear();
        focusSound.transformations.Add(new Transformation(TransformationType.Scale, 0.6f, 2f, GameHost.Time, GameHost.Time + 800)
        {
            Easing = FadeDirection.In
        });
        focusSound.Opacity = 1f;
        focusSound.hasAnimations = false;
        backgroundSprite.Position = new Vector2(900f, 900f);
        hoverSound.Position = new Vector2(900f, 900f);
        OpenSelectedMode();
    }

    private void OnExitToMenu(object sender, EventArgs e)
    {
        AudioEngine.SuppressPreview = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        IsInitialized = false;
        if (isMatchSetup)
        {
            // In match setup the stored previewMode becomes the selected entry again. Any
            // exception while reloading its audio is discarded, so the return to MatchSetup still
            // happens.
            if (previewMode != null)
            {
                BeatmapLibrary.SelectedBeatmapEntry = previewMode;
                try
                {
                    AudioEngine.LoadAudio(BeatmapLibrary.SelectedBeatmapEntry, false, true);
                }
                catch
                {
                }
            }
            GameHost.ChangeMode(GameMode.MatchSetup);
            return;
        }
        // Returns to the menu in Osu mode and to import mode in every other mode.
        GameHost.ChangeMode(GameplayComponent.PlayMode2 == PlayModes.Osu ? GameMode.Menu : GameMode.BeatmapImport);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AdjustAudioOffset(int amount)
    {
        // Adds amount to ColumnLayout.ScrollSpeed and shows the new value for 1000 ms.
        ColumnLayout.ScrollSpeed += amount;
        NotificationManager.ShowMessage(Module1.rz<string>(-1007372892) + ColumnLayout.ScrollSpeed.ToString(), 1000);
    }

    private void OnKeyPressed(object sender, Keys keys, bool firstPress)
    {
        // Ctrl shortcuts in OsuMania are checked first, on first press only, and they consume the
        // key.
        if (firstPress && KeyboardHandler.ControlPressed && GameplayComponent.PlayMode2 == PlayModes.OsuMania)
        {
            if (keys == KeyBindings.GetKey(Bindings.IncreaseAudioOffset))
            {
                AdjustAudioOffset(1);
                return;
            }
            if (keys == KeyBindings.GetKey(Bindings.DecreaseAudioOffset))
            {
                AdjustAudioOffset(-1);
                return;
            }
        }
        // Navigation keys act on repeats as well as first presses. Left and Right jump 10 nodes,
        // like PageUp and PageDown.
        switch (keys)
        {
        case Keys.PageUp:
        case Keys.Left:
            MoveSelection(-10);
            break;
        case Keys.PageDown:
        case Keys.Right:
            MoveSelection(10);
            break;
        case Keys.F2:
            OnCloseRequested(null, null);
            return;
        case Keys.Up:
            // Up does nothing while Down is held, and Down does nothing while Up is held, so
            // holding both never moves.
            if (!KeyboardHandler.IsKeyDown(Keys.Down))
            {
                MoveSelection(-1);
            }
            return;
        case Keys.Down:
            if (!KeyboardHandler.IsKeyDown(Keys.Up))
            {
                MoveSelection(1);
            }
            return;
        }
        // Commands below act only on the first press. A, R and Delete without their modifier fall
        // through to ProcessTypedKey.
        if (firstPress)
        {
            switch (keys)
            {
            case Keys.F4:
                return;
            case Keys.Escape:
                // Escape has a priority order: end the shuffle layout, then close search, then
                // leave the screen.
                if (isLayoutDone)
                {
                    EndShuffle(false);
                    return;
                }
                if (isSearchActive)
                {
                    HideSearchPanel(true);
                    return;
                }
                OnExitToMenu(null, null);
                return;
            case Keys.A:
                if (!canEdit)
                {
                    return;
                }
                if (KeyboardHandler.ControlPressed && !isMatchSetup)
                {
                    // Ctrl+A toggles Autoplay with XOR, whereas Ctrl+Enter below only sets it with
                    // OR.
                    ModFlags.ActiveMods ^= Mods.Autoplay;
                    return;
                }
                break;
            case Keys.Enter:
                if (KeyboardHandler.ControlPressed && !isMatchSetup && canEdit)
                {
                    ModFlags.ActiveMods |= Mods.Autoplay;
                }
                // A pending highlight, with selectionDelay set to 800 by SelectBeatmapIndex, is
                // applied first, so the first Enter selects and a later one opens. The delay is
                // cleared only when the bar holds a beatmap.
                if (selectionDelay > 0)
                {
                    if (barIndex >= 0 && barIndex < BeatmapCollection.Nodes.Count && BeatmapCollection.Nodes[barIndex].Beatmap != null)
                    {
                        selectionDelay = 0;
                    }
                    selectedIndex = barIndex;
                    ApplySelection(false, false);
                    return;
                }
                OpenSelectedMode();
                return;
            case Keys.R:
                if (KeyboardHandler.ControlPressed)
                {
                    BeginShuffle();
                    return;
                }
                break;
            case Keys.Delete:
                if (KeyboardHandler.ShiftPressed)
                {
                    ShowCollectionMenu(null, null);
                    return;
                }
                break;
            case Keys.F5:
                BeatmapImportComponent.BeginImport(true);
                return;
            case Keys.F1:
                RequestFullReload(null, null);
                return;
            case Keys.F3:
                if (!isLayoutDone)
                {
                    ShowBeatmapMenu();
                }
                return;
            }
        }
        ProcessTypedKey();
    }

    /// <summary>
    /// Counts one step per non-animating node passed, wrapping around, until steps equals amount.
    /// For example, 4 nodes, barIndex 3 and amount 1 give (4+3+1)%4 = 0.
    /// </summary>
    private void MoveSelection(int amount)
    {
        int steps = 0;
        if (BeatmapCollection.Nodes.Count == 0 || (isSearchActive && candidateCount == 0))
        {
            return;
        }
        int i = barIndex;
        while (true)
        {
            i = (BeatmapCollection.Nodes.Count + i + ((amount > 0) ? 1 : -1)) % BeatmapCollection.Nodes.Count;
            if (!BeatmapCollection.Nodes[i].IsAnimating)
            {
                if (amount <= 0)
                {
                    steps--;
                }
                else
                {
                    steps++;
                }
                if (steps == amount)
                {
                    break;
                }
            }
        }
        AudioEngine.PlaySample(AudioEngine.SampleMenuHit);
        SelectBeatmapIndex(i);
    }

    /// <summary>
    /// The previously highlighted bar gets its base colour back, then the new bar is highlighted
    /// with an 800 ms selection delay and beatIndex 2400.
    /// </summary>
    private void SelectBeatmapIndex(int index)
    {
        if (barIndex >= 0)
        {
            BeatmapCollection.Nodes[barIndex].TitleSprite.ChangeColour(BeatmapCollection.Nodes[barIndex].BaseColor, 50, true);
        }
        barIndex = index;
        selectionDelay = 800;
        beatIndex = 2400;
        // When the node's Rank equals currentGroup, it is applied at once and its title turns
        // white with its alpha kept. Otherwise the title is darkened by 0.4 and the selection
        // waits for Enter.
        if (BeatmapCollection.Nodes[barIndex].Rank == currentGroup)
        {
            selectedIndex = barIndex;
            selectionDelay = 0;
            ApplySelection(false, false);
            BeatmapCollection.Nodes[barIndex].TitleSprite.ChangeColour(new Color(255, 255, 255, BeatmapCollection.Nodes[barIndex].TitleSprite.Colour.A), 50, true);
            return;
        }
        BeatmapCollection.Nodes[barIndex].TitleSprite.ChangeColour(ColorMath.Darken(BeatmapCollection.Nodes[barIndex].TitleSprite.Colour, 0.4f), 50, true);
    }
}
