/*
 * Drives the song-selection screen's menus and row animations. Beatmap state updates refresh each
 * list node's rank sprite, then queue an index rebuild and an animated rearrange on
 * GameHost.Scheduler. A pair of methods expands or collapses five stacked rows of sprites with
 * staggered timing. Context dialogs built as ScoreListComponent instances hang per-beatmap actions
 * (favourite and collection toggles, delete, clear flag, clear scores, edit) off
 * BeatmapLibrary.SelectedBeatmapEntry. Every handler reads that shared selection at the moment it
 * runs, not when the dialog was built.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Helpers;
using osu.Configuration;
using osu.Graphics;
using osu.Graphics.Notifications;
using osu.GameplayElements;
using osu.GameplayElements.Beatmaps;
using osu.GameModes.Select.Options;
using osu.Online;
using osu.GameModes.Options;
using osu.GameModes.Edit;
using osu.GameModes.Menus.Online;
using osu.GameModes.Edit.Modding;
using osu.GameModes.Options.Main;
using osu.Graphics.Skinning;
using osu.GameplayElements.Scoring;
using osu.GameModes.Download;

internal partial class SongSelectionComponent : DrawableGameComponent
{
    private void MarkIntroFinished()
    {
        this.introFinished = true;
    }

    /// <summary>
    /// Refreshes every list node after beatmap states change; returns at once when
    /// BeatmapCollection.Nodes is null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] 
    private void OnUpdateBeatmapStates(object a, EventArgs b)
    {
        if (BeatmapCollection.Nodes == null)
        {
            return;
        } 
        // Nodes with no beatmap or no value sprite are skipped, so placeholder rows never throw
        // here.
        foreach (ScoreNode h in BeatmapCollection.Nodes)
        {
            if (h.Beatmap == null || h.ValueSprite == null)
            {
                continue;
            }
            // When the ranking's integer value is 7 or less, a skin texture is loaded from a
            // format string keyed by that ranking. Otherwise the texture is set to null, which
            // clears any rank icon left over from a previous update.
            h.ValueSprite.Texture = ((int)h.Beatmap.Ranking <= 7) ? SkinManager.LoadTexture(string.Format(Module1.rw<string>(-480886852), (object)h.Beatmap.Ranking), true, false, true, SkinSource.All) : null;
            // Uses the same 7-or-less test, so any entry that gets a rank texture also loses its
            // temporary flag.
            if ((int)h.Beatmap.Ranking <= 7 && h.Beatmap.IsTemporary)
            {
                h.Beatmap.IsTemporary = false;
            }
        }
        // The index rebuild and the animated rearrange are queued on GameHost.Scheduler, not
        // run here. They are queued only when no batches are pending, and the rebuild is queued
        // first.
        if (BeatmapLibrary.PendingBatches == null)
        {
            GameHost.Scheduler.Add(new VoidDelegate(BeatmapLibrary.RebuildIndexes));
            GameHost.Scheduler.Add(new VoidDelegate(ArrangeHitResultsAnimated));
        }
    }

    /// <summary>
    /// Collapses the five option rows back to their resting positions. Each row still moves with
    /// easing, and durations grow by 80 ms per row (80, 160, 240, 320, 400); the divider takes 480
    /// ms.
    /// </summary>
    private void ArrangeRowsInstant()
    {
        // Cleared before the animations start, so code that checks isExpanded sees the collapsed
        // state right away.
        isExpanded = false;
        dividerSound.MoveToWithEasing(dividerSound.InitialPosition, 480, FadeDirection.In);
        dividerSound.FadeOut(480);
        // Each row's sprites return to InitialPosition and fade out over the same duration, so
        // movement and fade finish together.
        filterState.Items.ForEach((AnimatedSprite2 a) =>
        {
            a.MoveToWithEasing(a.InitialPosition, 80, FadeDirection.In);
            a.FadeOut(80);
        });
        menuRowTwo.Items.ForEach((AnimatedSprite2 a) =>
        {
            a.MoveToWithEasing(a.InitialPosition, 160, FadeDirection.In);
            a.FadeOut(160);
        });
        leftPanel.Items.ForEach((AnimatedSprite2 a) =>
        {
            a.MoveToWithEasing(a.InitialPosition, 240, FadeDirection.In);
            a.FadeOut(240);
        });
        firstOptionToggle.Items.ForEach((AnimatedSprite2 a) =>
        {
            a.MoveToWithEasing(a.InitialPosition, 320, FadeDirection.In);
            a.FadeOut(320);
        });
        menuRowFive.Items.ForEach((AnimatedSprite2 a) =>
        {
            a.MoveToWithEasing(a.InitialPosition, 400, FadeDirection.In);
            a.FadeOut(400);
        });
    }

    /// <summary>
    /// Mirror of ArrangeRowsInstant that expands the rows. It uses the same 80 ms stagger, and each
    /// row is lifted 20 px more than the one before it: 18, 38, 58, 78 and 98 px.
    /// </summary>
    private void ArrangeRowsAnimated(object a, EventArgs b)
    {
        isExpanded = true;
        // The divider goes to the fixed point (274, 310) instead of an offset from its
        // InitialPosition.
        dividerSound.MoveToWithEasing(new Microsoft.Xna.Framework.Vector2(274f, 310f), 480, FadeDirection.In);
        dividerSound.FadeIn(480);
        filterState.Items.ForEach((AnimatedSprite2 e) =>
        {
            // Offsets subtract from Y, so rows move up. For example, a menuRowFive sprite resting
            // at (100, 400) ends at (100, 302) after 400 ms.
            e.MoveToWithEasing(e.InitialPosition - new Microsoft.Xna.Framework.Vector2(0f, 18f), 80, FadeDirection.In);
            e.FadeIn(80);
        });
        menuRowTwo.Items.ForEach((AnimatedSprite2 h) =>
        {
            h.MoveToWithEasing(h.InitialPosition - new Microsoft.Xna.Framework.Vector2(0f, 38f), 160, FadeDirection.In);
            h.FadeIn(160);
        });
        leftPanel.Items.ForEach((AnimatedSprite2 k) =>
        {
            k.MoveToWithEasing(k.InitialPosition - new Microsoft.Xna.Framework.Vector2(0f, 58f), 240, FadeDirection.In);
            k.FadeIn(240);
        });
        firstOptionToggle.Items.ForEach((AnimatedSprite2 s) =>
        {
            s.MoveToWithEasing(s.InitialPosition - new Microsoft.Xna.Framework.Vector2(0f, 78f), 320, FadeDirection.In);
            s.FadeIn(320);
        });
        menuRowFive.Items.ForEach((AnimatedSprite2 u) =>
        {
            u.MoveToWithEasing(u.InitialPosition - new Microsoft.Xna.Framework.Vector2(0f, 98f), 400, FadeDirection.In);
            u.FadeIn(400);
        });
    }

    /// <summary>
    /// Receives the new group mode boxed in the sender argument.
    /// </summary>
    private void OnGroupModeChanged(object a, EventArgs b)
    {
        // Reset before the null check, so even a null sender clears bufferSize.
        bufferSize = -1;
        if (a == null)
        {
            return;
        }
        // Unboxing cast; the sender must be a boxed TreeGroupMode, or this throws.
        TreeGroupMode mode = (TreeGroupMode)a;
        firstSprite.SetSelected(mode, true);
        // The selector sprite is updated first, so reselecting the active mode still refreshes its
        // highlight and then returns without a rebuild.
        if (BeatmapCollection.ActiveGroupMode == mode)
        {
            return;
        }
        // Shuffle is ended before the mode switch. The search panel is hidden only when leaving
        // for a non-search mode, so switching into Search keeps it open.
        EndShuffle(true);
        if (isSearchActive && mode != TreeGroupMode.Search)
        {
            HideSearchPanel(false);
        }
        currentGroupMode = mode;
        ApplyGroupMode(mode, true);
    }

    /// <summary>
    /// Static, because every action works on BeatmapLibrary state and none on this instance.
    /// </summary>
    private static void ShowMainMenu(object a, EventArgs b)
    {
        ScoreListComponent menu = new ScoreListComponent(Messages.SongSelectMenuTitle, true);
        // Handlers are created once and kept in DelegateCache fields through ??=, so later menus
        // reuse the same delegate instances.
        menu.AddButton(Messages.RefreshAction, Color.OrangeRed, DelegateCache.EventHandler1 ?? (DelegateCache.EventHandler1 = new EventHandler(DelegateCache.Instance.RefreshOnClick)));
        menu.AddButton(Messages.FavouriteAction, Color.YellowGreen, delegate(object h, EventArgs k)
        {
            BeatmapLibrary.SelectedBeatmapEntry.ShowFavouriteMessage();
        });
        menu.AddButton(Messages.ReloadAction, Color.YellowGreen, DelegateCache.EventHandler3 ?? (DelegateCache.EventHandler3 = new EventHandler(DelegateCache.Instance.RefreshAfterClose)));
        // A null handler gives a button with no action beyond the dialog's own behaviour.
        menu.AddButton(Messages.Cancel, Color.Gray, null);
        GameHost.ShowDialog(menu);
    }

    /// <summary>
    /// Detects a library with nothing playable and leaves song select.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] 
    private void HandleEmptySelection()
    {
        // Also treated as empty when canEdit is set and every beatmap is counted as unpacked. For
        // example, 5 beatmaps with UnpackedCount 5 gives 5 - 5 = 0, which takes this branch.
        if (BeatmapLibrary.Beatmaps.Count == 0 || (canEdit && BeatmapLibrary.Beatmaps.Count - BeatmapLibrary.UnpackedCount == 0))
        {
            GameHost.StopMusic();
            hasNoBeatmaps = true;
            // Users with the Supporter permission bit go to online selection instead of getting
            // the message box and folder.
            if ((Clock<Permissions>.Read(BanchoClient.UserPermissions) & Permissions.Supporter) > 0)
            {
                GameHost.ChangeMode(GameMode.OnlineSelection);
                return;
            }
            NotificationManager.ShowMessageBox(Messages.NoBeatmapsMessage, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            // Opens a folder under AppConstants.RootDirectory before returning to the main menu.
            GameHost.OpenFolder(AppConstants.RootDirectory + Module1.rz<string>(1679318300));
            GameHost.ChangeMode(GameMode.Menu);
            return;
        }
    }

    /// <summary>
    /// Mouse handler; isFiltered is reset on every call, even when the click is ignored.
    /// </summary>
    private void HandleMouseInput(object a, EventArgs b)
    {
        isFiltered = false;
        if (SpriteManager3.ClickHandled)
        {
            return;
        }
        // Ignored until the component is initialized, and while the chat component is loaded
        // inside a multiplayer room.
        if (!IsInitialized || (ChatComponent.IsLoaded && ChatComponent.InMultiplayerRoom))
        {
            return;
        }
        // A valid selectedIndex is copied into bufferSize and resets beatIndex to 0; -1 leaves
        // both untouched.
        if (selectedIndex >= 0)
        {
            beatIndex = 0;
            bufferSize = selectedIndex;
        }
        // On a left press with holdIndex set, autoPlayOnSelect opens the beatmap menu and returns.
        // Without a press, the menu opens only while isAnimating is true.
        if (InputState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && holdIndex >= 0)
        {
            if (isAnimating)
            {
                ShowBeatmapMenu();
            }
            if (autoPlayOnSelect)
            {
                ShowBeatmapMenu();
                return;
            }
        }
        else if (isAnimating)
        {
            ShowBeatmapMenu();
        }
    }

    /// <summary>
    /// Builds the per-beatmap context dialog and does nothing when no beatmap is selected.
    /// </summary>
    private void ShowBeatmapMenu()
    {
        if (BeatmapLibrary.SelectedBeatmapEntry == null)
        {
            return;
        }
        Color yellowGreen = Color.YellowGreen;
        // A custom purple marks the edit-only actions added below.
        Color color = new Color(208, 125, 216, 255);
        ScoreListComponent menu = new ScoreListComponent(string.Format(Messages.BeatmapMenuTitle, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), true);
        // The label is picked when the dialog is built. The handler rechecks membership when
        // clicked, so the action follows the live state.
        menu.AddButton((BeatmapLibrary.QueuedFolders.Contains(BeatmapLibrary.SelectedBeatmapEntry.Hash)) ? Messages.RemoveFromFavourites : Messages.AddToFavourites, yellowGreen, delegate(object a, EventArgs b)
        {
            // The selected entry's membership sets the direction for the whole group: add if it is
            // absent, remove if it is present.
            bool flag = BeatmapLibrary.QueuedFolders.Contains(BeatmapLibrary.SelectedBeatmapEntry.Hash);
            // The toggle applies to every entry sharing the selected FullTitle, not just the
            // selected one.
            List<BeatmapEntry> all = BeatmapLibrary.Beatmaps.FindAll((BeatmapEntry u)=> u.FullTitle == BeatmapLibrary.SelectedBeatmapEntry.FullTitle);
            // Only entries not already in the target state change. For example, if the selected
            // entry is absent and one sibling is present, both end up present with no duplicate
            // added.
            foreach (BeatmapEntry entry in all)
            {
                if (!BeatmapLibrary.QueuedFolders.Contains(entry.Hash))
                {
                    if (!flag)
                    {
                        BeatmapLibrary.QueuedFolders.Add(entry.Hash);
                    }
                }
                else
                {
                    if (flag)
                    {
                        BeatmapLibrary.QueuedFolders.Remove(entry.Hash);
                    }
                }
            }
            if (flag)
            {
                NotificationManager.ShowNotification(string.Format(Messages.RemovedFromFavourites, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), Color.OrangeRed, 3000);
            }
            else
            {
                NotificationManager.ShowNotification(string.Format(Messages.AddedToFavourites, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), Color.LimeGreen, 3000);
            }
            
            // The list is rebuilt only when it is showing FavouritesA, so the change appears
            // without a mode switch.
            if (TreeGroupMode.FavouritesA == BeatmapCollection.ActiveGroupMode)
            {
                ApplyGroupMode(TreeGroupMode.FavouritesA, false);
            }
        });
        
        // Same toggle pattern as above, applied to ScannedFolders and refreshing when FavouritesB
        // is active.
        menu.AddButton((BeatmapLibrary.ScannedFolders.Contains(BeatmapLibrary.SelectedBeatmapEntry.Hash)) ? Messages.RemoveFromCollection : Messages.AddToCollection, yellowGreen, delegate(object a, EventArgs b)
        {
            bool flag = BeatmapLibrary.ScannedFolders.Contains(BeatmapLibrary.SelectedBeatmapEntry.Hash);
            List<BeatmapEntry> all = BeatmapLibrary.Beatmaps.FindAll((BeatmapEntry u) => u.FullTitle == BeatmapLibrary.SelectedBeatmapEntry.FullTitle);
            foreach (BeatmapEntry entry in all)
            {
                if (!BeatmapLibrary.ScannedFolders.Contains(entry.Hash))
                {
                    if (!flag)
                    {
                        BeatmapLibrary.ScannedFolders.Add(entry.Hash);
                    }
                }
                else
                {
                    if (flag)
                    {
                        BeatmapLibrary.ScannedFolders.Remove(entry.Hash);
                    }
                }
            }
            if (flag)
            {
                NotificationManager.ShowNotification(string.Format(Messages.RemovedFromCollection, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), Color.OrangeRed, 3000);
            }
            else
            {
                NotificationManager.ShowNotification(string.Format(Messages.AddedToCollection, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), Color.LimeGreen, 3000);
            }
            
            if (TreeGroupMode.FavouritesB == BeatmapCollection.ActiveGroupMode)
            {
                ApplyGroupMode(TreeGroupMode.FavouritesB, false);
            }
        });

        menu.AddButton(Messages.DeleteAction, Microsoft.Xna.Framework.Graphics.Color.OrangeRed, new EventHandler(ShowCollectionMenu));

        // Clear flag, clear scores and edit appear only when canEdit is set.
        if (canEdit)
        {
            menu.AddButton(Messages.ClearFlag, color, new EventHandler(ClearBeatmapFlag));
            menu.AddButton(Messages.ClearScores, color, delegate(object a, EventArgs b) 
            {
                ScoreStore.RemoveBeatmapScores(BeatmapLibrary.SelectedBeatmapEntry.Hash);
                NotificationManager.ShowNotification(string.Format(Messages.ScoresCleared, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), Microsoft.Xna.Framework.Graphics.Color.LimeGreen, 3000);
                RebuildPage();
            });
            menu.AddButton(Messages.EditAction, Microsoft.Xna.Framework.Graphics.Color.OrangeRed, new EventHandler(OpenEditor));
        }
        menu.AddButton(Messages.Cancel, Microsoft.Xna.Framework.Graphics.Color.Gray, null);
        GameHost.ShowDialog(menu);
    }

    /// <summary>
    /// Loads ScoreStore. Any exception is swallowed and only a console line is written, so a failed
    /// load does not stop the caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] 
    private void OnLoadGuarded(object a, EventArgs b)
    {
        try
        {
            ScoreStore.EnsureLoaded();
        }
        catch (Exception)
        {
            Console.WriteLine(Module1.sa<string>(-364381398));
        }
    }

    /// <summary>
    /// Switches to the editor, leaving fullscreen first when it is active.
    /// </summary>
    private void OpenEditor(object a, EventArgs b)
    {
        if (GameHost.GraphicsManager.IsFullScreen)
        {
            GameHost.ToggleFullscreen();
        }
        GameHost.ChangeMode(GameMode.Edit);
    }

    /// <summary>
    /// Clears the selected entry's temporary flag, then reapplies the active group mode so any
    /// grouping that depends on the flag is rebuilt.
    /// </summary>
    private void ClearBeatmapFlag(object a, EventArgs b)
    {
        BeatmapLibrary.SelectedBeatmapEntry.IsTemporary = false;
        NotificationManager.ShowNotification(string.Format(Messages.FlagCleared, BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle), Microsoft.Xna.Framework.Graphics.Color.SkyBlue, 3000);
        ApplyGroupMode(BeatmapCollection.ActiveGroupMode, false);
    }

    /// <summary>
    /// Builds the delete confirmation dialog for the selected entry.
    /// </summary>
    private void ShowCollectionMenu(object a, EventArgs b)
    {
        string caption = string.Format(Messages.DeleteConfirmTitle, BeatmapLibrary.SelectedBeatmapEntry.LongTitle);
        ScoreListComponent dialog = new ScoreListComponent(caption, true);

        // Counts library entries matching a cached predicate; more than one match offers a choice
        // of scope.
        bool flag = BeatmapLibrary.Beatmaps.FindAll(DelegateCache.BeatmapPredicate4 ?? (DelegateCache.BeatmapPredicate4 = new Predicate<BeatmapEntry>(DelegateCache.Instance.MatchesSelectedId))).Count > 1;
        // Packaged entries always get the single delete option, even when several match.
        if (flag && !BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
        {
            dialog.AddButton(Messages.DeleteAllDifficulties, Color.OrangeRed, new EventHandler(ExcludeBeatmap));
            dialog.AddButton(Messages.DeleteThisDifficulty, Color.OrangeRed, delegate(object s, EventArgs u) 
            {
                // Deletes only the selected difficulty, passing false where ExcludeBeatmap passes
                // true.
                BeatmapLibrary.DeleteBeatmap(BeatmapLibrary.SelectedBeatmapEntry, false);
                    List<ScoreNode> list = BeatmapCollection.Nodes.FindAll(DelegateCache.ScorePredicate2 ?? (DelegateCache.ScorePredicate2 = new Predicate<ScoreNode>(DelegateCache.Instance.MatchesSelectedHost)));
                    if (list.Count == 0)
                    {
                        return;
                    }
                    // When the selected entry heads the matched nodes and another follows,
                    // selection moves to the second node before removal.
                    if (list[0].Beatmap == BeatmapLibrary.SelectedBeatmapEntry && list.Count > 1)
                    {
                        list[1].IsSelected = true;
                    }
                    // Narrows the list to the selected entry's own nodes, so only those are
                    // removed from the display.
                    list.RemoveAll((ScoreNode h)=> h.Beatmap != BeatmapLibrary.SelectedBeatmapEntry);
                    RemoveBeatmaps(list);
            });
        }
        else
        {
            dialog.AddButton(Messages.DeleteBeatmap, Color.OrangeRed, new EventHandler(ExcludeBeatmap));
        }
        dialog.AddButton(Messages.CancelDelete, Color.Gray, null);
        GameHost.ShowDialog(dialog);
    }

    /// <summary>
    /// Deletes the selected entry with the flag set to true and removes its matching nodes from the
    /// list.
    /// </summary>
    private void ExcludeBeatmap(object a, EventArgs b)
    {
        BeatmapLibrary.DeleteBeatmap(BeatmapLibrary.SelectedBeatmapEntry, true);
        // The title is read after DeleteBeatmap returns, so this relies on SelectedBeatmapEntry
        // still being readable then.
        NotificationManager.ShowNotification(string.Format(Messages.BeatmapDeleted, BeatmapLibrary.SelectedBeatmapEntry.LongTitle), Color.Red, 3000);
        // Uses a different cached predicate from the single-difficulty path; the matched nodes go
        // straight to RemoveBeatmaps without further filtering.
        List<ScoreNode> options = BeatmapCollection.Nodes.FindAll(DelegateCache.ScorePredicate4 ?? (DelegateCache.ScorePredicate4 = new Predicate<ScoreNode>(DelegateCache.Instance.MatchesSelectedHostAlt)));
        RemoveBeatmaps(options);
    }
}
