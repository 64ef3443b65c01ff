/*
 * Fills the song-selection panel's labels and status icon from BeatmapLibrary.SelectedBeatmapEntry
 * and lays out the beatmap list held in BeatmapCollection.Nodes. RefreshTimeLabels writes the
 * title, length, BPM, object counts, creator and online counts, scaling time and BPM by the active
 * speed mod, while ApplyResultTransition animates the icon according to submission status.
 * ArrangeHitResults walks every node once, marking each one shown (Position 1) or hidden (Position
 * 2), colouring it, and counting the shown ones into candidateCount before reporting that count.
 * CommitScoreResults requests the selected entry's remote status and subscribes to its change
 * event, and the page-step methods move currentPage within the remote score list. Most methods
 * read the selected entry as shared state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

internal partial class SongSelectionComponent : DrawableGameComponent
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void RefreshTimeLabels()
    {
        // Once isLayoutDone is set, every label keeps whatever text it already held.
        if (isLayoutDone)
        {
            return;
        }
        int minutes = 0;
        int seconds = 0;
        // Vector2 is a struct, so scaling this local copy below leaves the entry's own BPM range
        // unchanged.
        Vector2 bpm = BeatmapLibrary.SelectedBeatmapEntry.BpmRange;
        headerSprite.Text = BeatmapLibrary.SelectedBeatmapEntry.SearchName;
        // DoubleTime is tested first, so if both speed flags are set the double-time branch is
        // used.
        if (ModFlags.HasActiveMod(Mods.DoubleTime))
        {
            footerSprite.TextColour = new Color(246, 154, 161);
            // Played length is the object time divided by 1.5. For example, 150000 ms becomes
            // 100000 ms, which gives 1 minute and (100000 % 60000) / 1000 = 40 seconds.
            minutes = (int)((double)BeatmapLibrary.SelectedBeatmapEntry.LastObjectTime / 1.5 / 60000.0);
            seconds = (int)(((double)BeatmapLibrary.SelectedBeatmapEntry.LastObjectTime / 1.5 %  60000.0) / 1000.0);
            bpm *= 1.5f;
            footerSprite.Text = string.Format(Messages.SongLengthInfo, minutes, seconds, BeatmapEntry.FormatBpm(bpm), BeatmapLibrary.SelectedBeatmapEntry.HitObjectCount);
        }
        else
        {
            if (ModFlags.HasActiveMod(Mods.HalfTime))
            {
                footerSprite.TextColour = Color.LightBlue;
                // Half time stretches the length. For example, 150000 ms / 0.75 = 200000 ms, which
                // gives 3 minutes and 20 seconds.
                minutes = (int)((double)BeatmapLibrary.SelectedBeatmapEntry.LastObjectTime / 0.75 / 60000.0);
                seconds = (int)(((double)BeatmapLibrary.SelectedBeatmapEntry.LastObjectTime / 0.75 % 60000.0) / 1000.0);
                bpm *= 0.75f;
                footerSprite.Text = string.Format(Messages.SongLengthInfo, minutes, seconds, BeatmapEntry.FormatBpm(bpm), BeatmapLibrary.SelectedBeatmapEntry.HitObjectCount);
            }
            else
            {
                footerSprite.TextColour = Color.White;
                // Integer division truncates. For example, 125999 ms gives 2 minutes and 5999 /
                // 1000 = 5 seconds.
                minutes = BeatmapLibrary.SelectedBeatmapEntry.LastObjectTime / 60000;
                seconds = (BeatmapLibrary.SelectedBeatmapEntry.LastObjectTime %  60000) / 1000;
                footerSprite.Text = string.Format(Messages.SongLengthInfo, minutes, seconds, BeatmapEntry.FormatBpm(bpm), BeatmapLibrary.SelectedBeatmapEntry.HitObjectCount);
            }
        }
        footerSprite.TextBold = true;
        beatmapInfoLabel.Text = string.Format(Messages.ObjectCounts, BeatmapLibrary.SelectedBeatmapEntry.CircleCount, BeatmapLibrary.SelectedBeatmapEntry.SliderCount, BeatmapLibrary.SelectedBeatmapEntry.SpinnerCount);
        // An empty creator name clears the label instead of formatting an empty credit.
        if (BeatmapLibrary.SelectedBeatmapEntry.Creator.Length > 0)
        {
            positionSetter.Text = string.Format(Messages.MappedBy, BeatmapLibrary.SelectedBeatmapEntry.Creator);
        }
        else
        {
            positionSetter.Text = string.Empty;
        }
        // Cleared first, so an entry with neither a play count nor a set id shows no online text
        // at all.
        balanceSetter.Text = string.Empty;
        // Each prefix string is added only when its matching value is positive; otherwise an empty
        // string fills that slot.
        if (BeatmapLibrary.SelectedBeatmapEntry.ServerPlayCount != 0 || BeatmapLibrary.SelectedBeatmapEntry.ServerSetId != 0)
        {
            balanceSetter.Text = string.Format(Messages.OnlineInfo, new object[]
            {
                BeatmapLibrary.SelectedBeatmapEntry.ServerPlayCount > 0 ? Module1.rx<string>(-728100790) : string.Empty, 
                BeatmapLibrary.SelectedBeatmapEntry.ServerPlayCount, 
                BeatmapLibrary.SelectedBeatmapEntry.ServerSetId > 0 ? Module1.rz<string>(287901114) : string.Empty, 
                BeatmapLibrary.SelectedBeatmapEntry.ServerSetId
            });
        }
    }

    private void ApplyResultTransition()
    {
        // The texture starts as the current one, and the comparison after the switch decides
        // whether a swap with a fade from zero is needed.
        SkinTexture texture = bottomSound.Texture;
        ShowStarRating();
        bool fadeIn = true;
        SubmissionStatus status = BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus;
        switch (status)
        {
            // Ranked pops the icon from 0.92 to 1.4 over the first 200 ms, then settles it from
            // 1.4 to 1 over the next 200 ms.
            case SubmissionStatus.Ranked:
                {
                    Transformation grow = new Transformation(TransformationType.Scale, 0.92f, 1.4f, GameHost.Time, GameHost.Time + 200);
                    grow.Easing = FadeDirection.Out;
                    Transformation shrink = new Transformation(TransformationType.Scale, 1.4f, 1f, GameHost.Time + 200, GameHost.Time + 400);
                    shrink.Easing = FadeDirection.Out;
                    bottomSound.transformations.Add(grow);
                    bottomSound.transformations.Add(shrink);
                    texture = exitState;
                    break;
                }
            // Approved rotates the icon from -0.4 to 0 while scaling it from 1.4 to 1, both over
            // the same 400 ms.
            case SubmissionStatus.Approved:
                {
                    texture = enterState;
                    Transformation rotate = new Transformation(TransformationType.Rotation, -0.4f, 0f, GameHost.Time, GameHost.Time + 400);
                    rotate.Easing = FadeDirection.In;
                    Transformation scale = new Transformation(TransformationType.Scale, 1.4f, 1f, GameHost.Time, GameHost.Time + 400);
                    scale.Easing = FadeDirection.In;
                    bottomSound.transformations.Add(rotate);
                    bottomSound.transformations.Add(scale);
                    break;
                }
            // NotSubmitted fades the icon out and shrinks it to 0.8 over 500 ms; fadeIn is cleared
            // so the closing fade-in is skipped and the texture is left unchanged.
            case SubmissionStatus.NotSubmitted:
                {
                    bottomSound.FadeOut(500);
                    Transformation shrinkOut = new Transformation(TransformationType.Scale, 1f, 0.8f, GameHost.Time, GameHost.Time + 500);
                    shrinkOut.Easing = FadeDirection.In;
                    bottomSound.transformations.Add(shrinkOut);
                    fadeIn = false;
                    break;
                }
            default:
                texture = centerIcon;
                break;
        }
        if (fadeIn)
        {
            // Only a real texture change resets the sprite with FadeInFromZero; otherwise
            // FadeIn(400) is used without that reset.
            if (texture != bottomSound.Texture)
            {
                bottomSound.Texture = texture;
                bottomSound.FadeInFromZero(400);
                return;
            }
            bottomSound.FadeIn(400);
        }
    }

    /// <summary>
    /// Passing false gives 300 ms fades instead of immediate changes.
    /// </summary>
    private void ArrangeHitResultsAnimated()
    {
        ArrangeHitResults(false);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void ArrangeHitResults(bool instant)
    {
        // candidateCount counts only the nodes given Position 1 in this pass and is handed to
        // ShowBeatmapCount at the end.
        candidateCount = 0;
        // lastRank and lastGroupIndex hold the rank and list index of the most recent shown node
        // that began a new rank; the index names the node recoloured further down.
        int lastRank = -1;
        int lastGroupIndex = -1;
        // groupColoured limits that recolour to one per shown node and is cleared again whenever a
        // node is shown.
        bool groupColoured = false;
        int fadeTime = instant ? 0 : 300;
        int count = BeatmapCollection.Nodes.Count;
        // setNodes gathers the run of nodes since the last selected node, and hasPermanent records
        // whether any of them has a non-temporary beatmap.
        List<ScoreNode> setNodes = new List<ScoreNode>();
        bool hasPermanent = false;
        for (int i = 0; i < count; i++)
        {
            ScoreNode node = BeatmapCollection.Nodes[i];
            // Nodes without a beatmap are skipped entirely, so their Position is not touched.
            if (node.Beatmap != null)
            {
                bool inGroup = (node.Rank == currentGroup || node.IsSelected);
                bool matchesSearch = (isSearchActive && !node.IsHidden);
                // A selected node closes the previous run. If that run held a permanent beatmap
                // while isPreviewPaused is set, every member is forced to Position 2; the run then
                // restarts with this node.
                if (node.IsSelected)
                {
                    if (setNodes.Count > 0)
                    {
                        if (hasPermanent && isPreviewPaused)
                        {
                            foreach (ScoreNode member in setNodes)
                            {
                                member.Position = 2;
                                member.SetAnimationState(instant);
                            }
                        }
                    }
                    setNodes.Clear();
                    hasPermanent = false;
                }
                setNodes.Add(node);
                if (!node.Beatmap.IsTemporary)
                {
                    hasPermanent = true;
                }
                // The node at lastGroupIndex is recoloured once, when a later permanent,
                // unselected node of a different rank that search does not hide is met. It turns
                // crimson if that later node is highlighted and chocolate otherwise, and its title
                // colour fades only when it is not the selected index.
                if (!groupColoured && !node.IsSelected && !node.Beatmap.IsTemporary && lastGroupIndex >= 0 && node.Rank != currentGroup)
                {
                    if (!(isSearchActive && node.IsHidden))
                    {
                        groupColoured = true;
                        ScoreNode groupNode = BeatmapCollection.Nodes[lastGroupIndex];
                        groupNode.BaseColor = (node.IsHighlighted ? ScoreNode.CrimsonColor : ScoreNode.ChocolateColor);
                        if (lastGroupIndex != selectedIndex)
                        {
                            groupNode.TitleSprite.FadeColourTo(groupNode.BaseColor, fadeTime);
                        }
                    }
                }
                if (instant)
                {
                    for (int j = 0; j < node.Sprites.Count; j++)
                    {
                        node.Sprites[j].isClipped = true;
                    }
                }
                // Only top-level nodes and children of focusedRow can be shown; every other node
                // drops to the hide step at the bottom.
                if (node.Parent == null || node.Parent == focusedRow)
                {
                    // Non-short-circuit & and | are used here. The node needs a positive Position
                    // and either a group match or a search match.
                    if (node.Position > 0 & (inGroup | matchesSearch))
                    {
                        // A node is dropped if search hides it, if isPreviewMuted is set and its
                        // status is below Ranked, or if excludeLowRanks is set and its status is
                        // Ranked or above. It is also dropped if isPreviewPaused is set and its
                        // beatmap is permanent, or if it repeats lastRank outside the group.
                        if (!(isSearchActive && node.IsHidden) && !(isPreviewMuted && node.Beatmap.SubmissionStatus < SubmissionStatus.Ranked) && !(excludeLowRanks && node.Beatmap.SubmissionStatus >= SubmissionStatus.Ranked) && !(isPreviewPaused && !node.Beatmap.IsTemporary) && (node.Rank != lastRank || inGroup))
                        {
                            node.Position = 1;
                            candidateCount++;
                            groupColoured = false;
                            // The first three sprites always fade in, so Sprites must hold at
                            // least three entries; sprites from index 3 on appear only for
                            // highlighted or current-group nodes.
                            for (int j = 0; j < 3; j++)
                            {
                                node.Sprites[j].FadeIn(fadeTime);
                            }
                            node.IsAnimating = false;
                            // The first shown node of a new rank becomes the head that a later
                            // node may recolour.
                            if (node.Rank != lastRank)
                            {
                                lastRank = node.Rank;
                                lastGroupIndex = i;
                            }
                            if (node.IsHighlighted || node.Rank == currentGroup)
                            {
                                for (int j = 3; j < node.Sprites.Count; j++)
                                {
                                    node.Sprites[j].FadeIn(fadeTime);
                                }
                            }
                            else
                            {
                                for (int j = 3; j < node.Sprites.Count; j++)
                                {
                                    node.Sprites[j].FadeOut(fadeTime);
                                }
                            }
                            // The subtitle origin moves to -50 for an expanded node with a mode
                            // sprite and to -20 otherwise, scaled by WindowRatio. At a ratio of
                            // 1.5 these give -75 and -30.
                            node.SubtitleText.Origin2.X = ((node.ModeSprite != null && (node.Rank == currentGroup || node.IsHighlighted)) ? -50 : -20) * GameHost.WindowRatio;
                            if (node.Rank == currentGroup)
                            {
                                // Texts are rewritten only once headers are loaded; until then the
                                // earlier text stays.
                                if (node.Beatmap.HeadersLoaded)
                                {
                                    string keySuffix = string.Empty;
                                    // The key-count suffix is added to Version only in the mania
                                    // play mode, and only for beatmaps whose mode is mania or
                                    // standard.
                                    if (GameplayComponent.PlayMode2 == PlayModes.OsuMania)
                                    {
                                        if (node.Beatmap.Mode == PlayModes.OsuMania || node.Beatmap.Mode == PlayModes.Osu)
                                        {
                                            keySuffix = string.Format(Module1.sa<string>(412283056), ColumnLayout.ResolveKeyCount(node.Beatmap));
                                        }
                                    }
                                    node.SubtitleText.Text = string.Format(Messages.VersionByCreator, node.Beatmap.Version + keySuffix, node.Beatmap.Creator);
                                    node.ArtistText.Text = node.Beatmap.Title + Environment.NewLine + node.Beatmap.Artist;
                                }
                                node.BaseColor = (node.Beatmap.IsTemporary ? ScoreNode.LightBlueAccentColor : ScoreNode.BlueAccentColor);
                                // The node for the selected entry fades to white with bold
                                // highlighted text; other current-group nodes fade to their base
                                // colour.
                                if (BeatmapLibrary.SelectedBeatmapEntry == node.Beatmap)
                                {
                                    node.TitleSprite.FadeColourTo(ScoreNode.WhiteAccentColor, fadeTime);
                                    node.SubtitleText.TextBold = true;
                                    node.ArtistText.TextBold = true;
                                    node.SubtitleText.Colour = ScoreNode.HighlightColor;
                                    node.ArtistText.Colour = ScoreNode.HighlightColor;
                                }
                                else
                                {
                                    node.TitleSprite.FadeColourTo(node.BaseColor, fadeTime);
                                }
                                // continue keeps shown nodes out of the hide step at the end of
                                // the loop body.
                                continue;
                            }
                            else
                            {
                                node.SubtitleText.Text = node.Beatmap.DisplayTitle;
                                node.BaseColor = (!node.Beatmap.IsTemporary ? (node.IsHighlighted ? ScoreNode.CrimsonColor : ScoreNode.ChocolateColor) : ScoreNode.PinkAccentColor);
                                if (node.Beatmap.HeadersLoaded)
                                {
                                    node.ArtistText.Text = string.Format(Messages.CreatorInfo, node.Beatmap.Creator);
                                }
                                else
                                {
                                    node.ArtistText.Text = Messages.BeatmapNotLoaded;
                                }
                                // The node at selectedIndex keeps its present title colour instead
                                // of fading to the base colour.
                                if (i == selectedIndex)
                                {
                                    continue;
                                }
                                node.TitleSprite.FadeColourTo(node.BaseColor, fadeTime);
                                continue;
                            }
                        }
                    }
                }
                // Every node with a beatmap that was not shown above ends up here, set to Position
                // 2 with its animation state updated.
                node.Position = 2;
                node.SetAnimationState(instant);
            }
        }
        ShowBeatmapCount(candidateCount);
    }

    private void CommitScoreResults()
    {
        // Remote status is wanted when either canEdit or isMatchSetup is set.
        bool useRemote = canEdit || isMatchSetup;
        // Nothing happens after hasDetached is set. Otherwise a request is made only when the data
        // is cached or no remote status is wanted, and only if an entry is selected.
        if (!hasDetached)
        {
            if (isCached || !useRemote)
            {
                if (BeatmapLibrary.SelectedBeatmapEntry != null)
                {
                    if (useRemote)
                    {
                        // The retrieving message appears only for remote requests.
                        durationSetter.Text = Messages.RetrievingOnlineData;
                    }
                    BeatmapLibrary.SelectedBeatmapEntry.RequestRemoteStatus(useRemote, false);
                    // DetachSelfHandler is attached only after the request has been issued.
                    BeatmapLibrary.SelectedBeatmapEntry.StatusChanged += new NotifyHandler(DetachSelfHandler);
                }
            }
        }
    }

    private void StepPageBackward()
    {
        // This guard keeps currentPage from dropping below zero.
        if (currentPage > 0)
        {
            currentPage--;
            RebuildPage();
        }
    }

    private void StepPageForward()
    {
        // The page advances only if the next page's first index lies inside remoteScores. With
        // pageSize 10 and 25 scores, page 1 moves to page 2 because 20 < 25, but page 2 stays
        // because 30 is not below 25.
        if ((currentPage + 1) * pageSize < BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Count)
        {
            currentPage++;
            RebuildPage();
        }
    }
}
