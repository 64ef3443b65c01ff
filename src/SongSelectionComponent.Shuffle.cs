/*
 * Runs a shuffle mode for the song list, turns mouse releases into selections, leaves selection
 * for play, edit or match setup, and tears the component down. BeginShuffle and EndShuffle toggle
 * isLayoutDone; while it is set, focusSound animations are off and OpenSelectedMode does nothing.
 * A click release copies bufferSize into selectedIndex. It then either applies that selection or,
 * on a repeat click of the hovered node, opens the mode. Dispose removes the static input, library
 * and Bancho handlers before releasing the preview thread, audio, sprites and overlay.
 */
using System;
using Microsoft.Xna.Framework;
using osu_common;

internal partial class SongSelectionComponent : DrawableGameComponent
{
    private void BeginShuffle()
    {
        // Shuffling needs at least two beatmaps and two candidates; with fewer, the call changes
        // nothing.
        if (BeatmapCollection.Beatmaps.Count < 2 || this.candidateCount < 2)
            return;
        // Calling again while shuffling ends the shuffle and applies whatever index was picked, so
        // the method acts as a toggle.
        if (this.isLayoutDone)
        {
            this.EndShuffle(true);
        }
        else
        {
            int num = BeatmapCollection.Nodes.FindIndex(DelegateCache.Instance.HasPendingReplies);
            int last = BeatmapCollection.Nodes.FindLastIndex(DelegateCache.Instance.HasPendingReplaysAlt);
            // If either predicate matches no node, the shuffle does not start and no state is
            // touched.
            if (num < 0 || last < 0)
                return;
            this.ForceRefresh();
            this.minScrollDelta = 1f / 10000f;
            this.isLayoutDone = true;
            this.focusSound.hasAnimations = false;
            // The start index comes from GameHost.Random between the first and last matching
            // nodes; for example, num=3 and last=10 pick a node starting from 3.
            this.selectedIndex = GameHost.Random.Next(num, last);
            BeatmapLibrary.SelectedBeatmapEntry = null;
            this.RebuildPage();
        }
    }

    private void EndShuffle(bool applySelection)
    {
        if (!this.isLayoutDone)
            return;
        // isPlayReady is reset on every real end, whether or not the selection is applied.
        this.isPlayReady = false;
        this.isLayoutDone = false;
        this.focusSound.hasAnimations = true;
        if (!applySelection)
            return;
        this.ApplySelection(true, false);
    }

    private void DetachSelfHandler(object sender)
    {
        // This handler runs once: it records the detach and removes itself from the currently
        // selected entry's StatusChanged.
        this.hasDetached = true;
        BeatmapLibrary.SelectedBeatmapEntry.StatusChanged -= DetachSelfHandler;
    }

    protected override void Dispose(bool disposing)
    {
        KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(this.OnKeyPressed);
        InputManager.OnWheelDown -= new EventHandler(this.ScrollPanelRight);
        InputManager.OnWheelUp -= new EventHandler(this.ScrollPanelLeft);
        InputManager.OnClick -= new EventHandler(this.HandleMouseInput);
        InputManager.OnClickUp -= new EventHandler(this.OnSelectedIndexChanged);
        BeatmapCollection.Unload();
        if (this.previewThread != null)
            this.previewThread.Abort();
        BeatmapLibrary.Updated -= new EventHandler(this.OnUpdateBeatmapStates);
        BanchoClient.Connected -= new BanchoClient.GlobalEventHandler(this.MarkIntroFinished);
        // Restores the cache setting saved in isCached.
        ConfigManager.CacheEnabled = this.isCached;
        if (this.audioSample != null)
            this.audioSample.Dispose();
        if (this.animationManager != null)
            this.animationManager.Dispose();
        if (this.firstSprite != null)
            this.firstSprite.Close();
        if (this.rightLabel != null)
            this.rightLabel.Close();
        this.overlay.Dispose();
        base.Dispose(disposing);
    }

    private void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Each early return leaves selectedIndex and beatIndex unchanged.
            if (this.bufferSize < 0)
                return;
            if (InputManager.IsDragging || !SongSelectionComponent.IsInitialized)
                return;
            if (this.bufferSize > BeatmapCollection.Nodes.Count)
                return;
            // num is 0, meaning act, only when the list is unfiltered, nodes exist, and the cursor
            // lies inside that node's title sprite BlendMode area.
            int num = this.isFiltered ? 1 : (BeatmapCollection.Nodes.Count == 0 ? 1 : (!BeatmapCollection.Nodes[this.bufferSize].TitleSprite.BlendMode.Contains(InputManager.CursorPosition) ? 1 : 0));
            if (num != 0)
                return;
            this.beatIndex = 0;
            this.selectedIndex = this.bufferSize;
            if (this.selectedIndex < 0 || this.selectedIndex > BeatmapCollection.Nodes.Count - 1)
                return;
            // A node at position 0 or different from the hovered one is only selected. A second
            // click on the hovered node opens the mode when autoPlayOnSelect is set.
            if (BeatmapCollection.Nodes[this.selectedIndex].Position == 0)
                this.ApplySelection(false, false);
            else if (this.selectedIndex != this.hoverIndex)
                this.ApplySelection(false, false);
            else if (this.autoPlayOnSelect)
                this.OpenSelectedMode();
        }
        catch
        {
        }
    }

    private void OpenSelectedMode()
    {
        // Nothing opens during a shuffle or while the preview is not Idle.
        if (BeatmapLibrary.SelectedBeatmapEntry == null || this.isLayoutDone || GameHost.CurrentPreviewState != LoadingState.Idle)
            return;
        // Difficulties are computed only for unlocked Ranked or Approved entries that have
        // difficulties, and only when canEdit is set.
        if (!BeatmapLibrary.SelectedBeatmapEntry.IsLocked && this.canEdit && (BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus == SubmissionStatus.Ranked || BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus == SubmissionStatus.Approved) && BeatmapLibrary.SelectedBeatmapEntry.HasDifficulties)
            BeatmapLibrary.SelectedBeatmapEntry.ComputeDifficulties();
        // Clearing IsInitialized makes later click releases return early. Other modes still get
        // this and the click sound, but no mode change.
        SongSelectionComponent.IsInitialized = false;
        AudioEngine.PlaySample(AudioEngine.SampleClick);
        switch (GameHost.CurrentMode)
        {
            case GameMode.SelectPlay:
                GameHost.ChangeMode(GameMode.Play);
                break;
            case GameMode.SelectEdit:
                GameHost.ChangeMode(GameMode.Edit);
                break;
            case GameMode.SelectMulti:
                GameHost.ChangeMode(GameMode.MatchSetup);
                break;
        }
    }
}
