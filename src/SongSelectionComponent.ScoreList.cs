/*
 * Builds the score panel on the song selection screen and draws the star rating for the selected
 * beatmap. RebuildPage decides between the server-side ranking list (when isCached is set) and
 * locally stored scores. It updates the paging and banner sprites, then lays out one page of rows
 * through AddEntryRow. AddEntryRow creates the name, score, rank-icon and hover-background sprites
 * for a single row, staggered by index. It adds them either to the scrolling track or to a
 * caller-supplied list that RebuildPage later hands to audioSample. ShowStarRating keeps its
 * sprites in animatedEntries so the next call can reset and discard them before drawing anew.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using osu.Graphics.Sprites;

using osu_common;
using osu_common.Helpers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal partial class SongSelectionComponent : DrawableGameComponent
{
    [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RebuildPage()
    {
        List<Score> scores;
        string s;
        int scoreNum;
        int yPos;
        Vector2 pos;
        // The sprite in currentSound and the sprite held in its Tag are unflipped and faded out
        // together over 200 ms, so the previous highlight disappears as the page is rebuilt.
        if (currentSound != null)
        {
            currentSound.isFlipped = false;
            currentSound.FadeOut (200);
            if (currentSound.Tag != null)
            {
                AnimatedSprite2 tagSprite = (AnimatedSprite2)currentSound.Tag;
                tagSprite.isFlipped = false;
                tagSprite.FadeOut (200);
            }
        }
        // loadSound fades in from whatever opacity it has now, so a half-faded sprite does not
        // jump. A beatmap with no server plays instead resets paging to the first page and fades
        // the sprite out.
        if (BeatmapLibrary.SelectedBeatmapEntry != null && BeatmapLibrary.SelectedBeatmapEntry.ServerPlayCount != 0)
        {
            loadSound.hasAnimations = true;
            ((List<Transformation>)loadSound.transformations).Clear ();
            ((List<Transformation>)loadSound.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, loadSound.Opacity, 1f, GameHost.Time, GameHost.Time + 300));
        }
        else
        {
            currentPage = 0;
            loadSound.hasAnimations = false;
            loadSound.FadeOut (300);
        }
        // With no selection, or when neither editing nor match setup is active, no list is built.
        // The status view is shown after a detach, or for an entry whose submission status is 4 or
        // higher and that has server plays; otherwise the results are committed.
        if (BeatmapLibrary.SelectedBeatmapEntry == null || (!canEdit && !isMatchSetup))
        {
            if (hasDetached || (BeatmapLibrary.SelectedBeatmapEntry != null && (int)BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus >= 4 && BeatmapLibrary.SelectedBeatmapEntry.ServerPlayCount > 0))
            {
                ShowStatus ();
                hasDetached = false;
            }
            else
            {
                CommitScoreResults ();
            }
            ResetSprites ();
            return;
        }
        // Old rows are cleared before either source is read, so even the early return below leaves
        // an empty panel.
        ResetSprites ();
        s = string.Empty;
        if (isCached)
        {
            elapsedSetter.Text = Messages.RankingTitle;
            // The page count is ceil(remote count / pageSize). For example, 23 scores with
            // pageSize 10 give 3 pages, so page index 0 is labelled with 1 and 3. The label is
            // only set when at least one page exists.
            if (Math.Ceiling ((double)BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Count / (double)pageSize) > 0)
            {
                s = string.Format (Messages.PageFormat, new object[2]
                {
                    currentPage + 1,
                    Math.Ceiling ((double)BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Count / (double)pageSize)
                });
            }
            // An empty remote list commits results and returns before the paging arrows, banner or
            // content size are touched.
            if (!hasDetached && BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Count == 0)
            {
                CommitScoreResults ();
                return;
            }
            scores = BeatmapLibrary.SelectedBeatmapEntry.remoteScores;
            // Once remote scores are read, the detach handler is no longer needed. It is
            // unsubscribed and the detach flag is cleared.
            BeatmapLibrary.SelectedBeatmapEntry.StatusChanged -= new NotifyHandler (DetachSelfHandler);
            hasDetached = false;
            int z = 0;
            // Only one notice is appended, however many listed players appear in the pending user
            // set; the loop stops at the first match.
            while (z < scores.Count)
            {
                if (ChatComponent.PendingUserIds.Contains (scores [z].Meta.Id))
                {
                    s += "\n" + Messages.SupporterNotice + Module1.sa<string> (302284815);
                    break;
                }
                z++;
            }
        }
        else
        {
            elapsedSetter.Text = Messages.LocalTitle;
            s = Messages.LocalScoresText;
            // Local scores are looked up by beatmap hash and the current play mode.
            scores = ScoreStore.GetScoresForMode (BeatmapLibrary.SelectedBeatmapEntry.Hash, GameplayComponent.PlayMode2);
        }
        // infoSound is shown only past the first page of a cached list.
        if (currentPage > 0 && isCached)
        {
            infoSound.hasAnimations = true;
            ((List<Transformation>)infoSound.transformations).Clear ();
            ((List<Transformation>)infoSound.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, infoSound.Opacity, 1f, GameHost.Time, GameHost.Time + 300));
        }
        else
        {
            infoSound.hasAnimations = false;
            ((List<Transformation>)infoSound.transformations).Clear ();
            infoSound.FadeOut (300);
        }
        // The next arrow stays visible while pages remain. With 3 pages it shows on page indices 0
        // and 1 and fades out on index 2. The count comes from remoteScores even in local mode,
        // but the isCached test keeps it hidden then.
        if (currentPage < Math.Ceiling ((double)BeatmapLibrary.SelectedBeatmapEntry.remoteScores.Count / (double)pageSize) - 1d && isCached)
        {
            nextPageArrow.hasAnimations = true;
            ((List<Transformation>)nextPageArrow.transformations).Clear ();
            ((List<Transformation>)nextPageArrow.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, nextPageArrow.Opacity, 1f, GameHost.Time, GameHost.Time + 300));
        }
        else
        {
            nextPageArrow.hasAnimations = false;
            nextPageArrow.FadeOut (300);
        }
        if (isCached)
        {
            bannerSprite.hasAnimations = true;
            ((List<Transformation>)bannerSprite.transformations).Clear ();
            ((List<Transformation>)bannerSprite.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, bannerSprite.Opacity, 1f, GameHost.Time, GameHost.Time + 300));
        }
        else
        {
            bannerSprite.hasAnimations = false;
            bannerSprite.FadeOut (300);
        }
        scoreNum = 1;
        // Rows start at y 4 and each takes 33 px.
        yPos = 4;
        pos = new Vector2 (200f, 0f);
        if (scores != null && scores.Count > 0)
        {
            // The loop covers the slice [currentPage*pageSize, min(that + pageSize, Count)), so
            // the last page may be short.
            for (int j = currentPage * pageSize; j < Math.Min (currentPage * pageSize + pageSize, scores.Count); j++)
            {
                // C# evaluates arguments left to right, so colorIndex receives scoreNum before the
                // post-increment in the last argument. On page index 1 with pageSize 10, the first
                // row gets colorIndex 1 and number 11 at y 4. The second row gets colorIndex 2 and
                // number 12 at y 37.
                AddEntryRow (scores [j], yPos, pos, scoreNum, currentPage * pageSize + scoreNum++, null);
                yPos += 33;
            }
            if (isCached)
            {
                TextSprite personalBestLabel = new TextSprite (Messages.PersonalBestLabel, 16f, new Vector2 (0f, 310f), Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, false)
                {
                    TextColour = Microsoft.Xna.Framework.Graphics.Color.White,
                    TextShadow = true
                };
                // The personal-best label and row go into pendingSprites instead of the scrolling
                // track, so they stay fixed below the list.
                pendingSprites.Add (personalBestLabel);
                ((List<Transformation>)personalBestLabel.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, GameHost.Time, GameHost.Time + 600));
                // The personal-best row sits at y 332 with a fixed colorIndex of 7, which sets its
                // animation delay and depth. Its number is the record's placement, or 0 without a
                // record, in which case AddEntryRow draws the no-score text.
                AddEntryRow (BeatmapLibrary.SelectedBeatmapEntry.remoteRecord, 332f, pos, 7, BeatmapLibrary.SelectedBeatmapEntry.remoteRecord != null ? BeatmapLibrary.SelectedBeatmapEntry.remoteRecord.Placement : 0, pendingSprites);
                // A server rank that differs from the stored one is copied onto the entry, and
                // beatmap states are refreshed so the list shows it.
                if (BeatmapLibrary.SelectedBeatmapEntry.remoteRecord != null && BeatmapLibrary.SelectedBeatmapEntry.Ranking != BeatmapLibrary.SelectedBeatmapEntry.remoteRecord.Rank)
                {
                    BeatmapLibrary.SelectedBeatmapEntry.Ranking = BeatmapLibrary.SelectedBeatmapEntry.remoteRecord.Rank;
                    OnUpdateBeatmapStates (null, null);
                }
            }
            // The scroll height covers every score, not just this page: 23 scores give 23 × 33 =
            // 759 px.
            animationManager.SetContentSize (new Vector2 (50f, (float)(scores.Count * 33)));
        }
        else
        {
            ShowStatus ();
            animationManager.SetContentSize (Vector2.Zero);
        }
        durationSetter.Text = s;
        // Pending sprites are handed over only after all rows are built; then the result
        // transition runs.
        audioSample.AddSpriteList (pendingSprites);
        ApplyResultTransition ();
    }

    [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AddEntryRow (Score score, float startY, Vector2 tagFrom, int colorIndex, int num, List<AnimatedSprite2> tempList = null)
    {
        // Each row's animations start colorIndex × 20 ms from now, so rows cascade in one after
        // another.
        int scoreObjectStartTime = colorIndex * 20 + GameHost.Time;
        // This one fade instance is added to the name, score and rank sprites, so they fade in
        // together.
        Transformation transformation = new Transformation (osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, scoreObjectStartTime, scoreObjectStartTime + 200);
        string arg = (score == null) ? Messages.NoScoreText : string.Format (Module1.rz<string> (1341712838), num, score.PlayerName);
        Microsoft.Xna.Framework.Graphics.Color c = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;
        if (score != null && score.Meta != null && ChatComponent.PendingUserIds.Contains (score.Meta.Id))
        {
            // Pending users get a yellow tint with zero alpha, so the row still starts transparent
            // and the fade brings it in.
            c = new Microsoft.Xna.Framework.Graphics.Color (249, 231, 102, 0);
        }
        // With a score the name sits 4 px above the row's baseline to leave space for the second
        // line. Without one, the single line sits 4 px below it instead.
        AnimatedSprite2 drawableGameComponent = new TextSprite (arg, 18f, new Vector2 (30f, (score != null) ? (startY - 4f) : (startY + 4f)), Vector2.Zero, 0.4f, true, c, true);
        // Each sprite slides from its final position minus tagFrom to that position over 230 ms.
        // With the caller's (200, 0), every element glides in 200 px from the left.
        Transformation item = new Transformation (drawableGameComponent.InitialPosition - tagFrom, drawableGameComponent.InitialPosition, scoreObjectStartTime, scoreObjectStartTime + 230)
        {
            Easing = FadeDirection.In
        };
        ((List<Transformation>)drawableGameComponent.transformations).Add (item);
        ((List<Transformation>)drawableGameComponent.transformations).Add (transformation);
        // When a list is supplied the sprite is only collected there for the caller to add;
        // otherwise it goes straight onto the scrolling track. The same rule applies to every
        // sprite below.
        if (tempList != null)
        {
            tempList.Add (drawableGameComponent);
        }
        else
        {
            animationManager.Track.AddSprite (drawableGameComponent);
        }
        if (score != null)
        {
            drawableGameComponent = new TextSprite (string.Format (Messages.ScoreComboFormat, score.TotalScore, score.MaxCombo), 14f, new Vector2 (36f, 14f + startY), Vector2.Zero, 0.4f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, true);
            item = new Transformation (drawableGameComponent.InitialPosition - tagFrom, drawableGameComponent.InitialPosition, scoreObjectStartTime, scoreObjectStartTime + 230)
            {
                Easing = FadeDirection.In
            };
            ((List<Transformation>)drawableGameComponent.transformations).Add (item);
            ((List<Transformation>)drawableGameComponent.transformations).Add (transformation);
            if (tempList != null)
            {
                tempList.Add (drawableGameComponent);
            }
            else
            {
                animationManager.Track.AddSprite (drawableGameComponent);
            }
        }
        if (score != null)
        {
            // A failed rank texture load is swallowed, so the row still appears without its icon.
            try
            {
                drawableGameComponent = new AnimatedSprite2 (SkinManager.LoadTexture (string.Format (Module1.ry<string> (-1283450095), score.Rank), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2 (15f, 14.6f + startY), 0.4f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
                item = new Transformation (drawableGameComponent.InitialPosition - tagFrom, drawableGameComponent.InitialPosition, scoreObjectStartTime, scoreObjectStartTime + 230)
                {
                    Easing = FadeDirection.In
                };
                ((List<Transformation>)drawableGameComponent.transformations).Add (item);
                ((List<Transformation>)drawableGameComponent.transformations).Add (transformation);
                if (tempList != null)
                {
                    tempList.Add (drawableGameComponent);
                }
                else
                {
                    animationManager.Track.AddSprite (drawableGameComponent);
                }
            }
            catch (Exception)
            {
            }
        }
        // The background gets its own fade that stops at 0.3 opacity, unlike the full fade of the
        // text.
        transformation = new Transformation (osu.Graphics.Sprites.TransformationType.Fade, 0f, 0.3f, scoreObjectStartTime, scoreObjectStartTime + 200);
        // Depth is 0.12 plus colorIndex/1000, so later rows layer slightly above earlier ones. The
        // score object is passed to the sprite here.
        drawableGameComponent = new AnimatedSprite2 (SkinManager.LoadTexture (Module1.sa<string> (-1572868691), true, false, true, SkinSource.All), FieldType.Standard, Anchor.CentreLeft, RestartTarget.Game, new Vector2 (-10f, 15f + startY), 0.12f + colorIndex / 1000f, true, new Microsoft.Xna.Framework.Graphics.Color (0, 0, 0, 120), score);
        if (score != null)
        {
            // Mania scores list geki, 300 and katu separately and merge 100, 50 and misses into
            // one count; other modes list 300, 100, 50 and misses. Accuracy is multiplied by 100
            // in both.
            if (score.PlayMode == PlayModes.OsuMania)
            {
                drawableGameComponent.assetName = string.Format (Messages.ManiaTooltipFormat, new object[] { GeneralHelper.PerthToLocalTime (score.Date), score.CountGeki, score.Count300, score.CountKatu, score.Count100 + score.Count50 + score.CountMiss, score.Accuracy * 100f, ModFlags.ToModsString (score.EnabledMods, true) });
            }
            else
            {
                drawableGameComponent.assetName = string.Format (Messages.TooltipFormat, new object[] { GeneralHelper.PerthToLocalTime (score.Date), score.Count300, score.Count100, score.Count50, score.CountMiss, score.Accuracy * 100f, ModFlags.ToModsString (score.EnabledMods, true) });
            }
            // Only rows with a score react to completion through OnRankChosen and carry a looping
            // 0.3→1 fade.
            drawableGameComponent.Completed += new EventHandler (OnRankChosen);
            drawableGameComponent.hasAnimations = true;
            drawableGameComponent.LoopTransformation = new Transformation (osu.Graphics.Sprites.TransformationType.Fade, 0.3f, 1f, 0, 200);
        }
        item = new Transformation (drawableGameComponent.InitialPosition - tagFrom, drawableGameComponent.InitialPosition, scoreObjectStartTime, scoreObjectStartTime + 230)
        {
            Easing = FadeDirection.In
        };
        // Opacity is forced to 0 so the background does not flash before its fade begins.
        drawableGameComponent.Opacity = 0f;
        ((List<Transformation>)drawableGameComponent.transformations).Add (item);
        ((List<Transformation>)drawableGameComponent.transformations).Add (transformation);
        drawableGameComponent.isLooping = true;
        drawableGameComponent.scaleValue = 0.55f;
        // The looping colour pulse from grey to the sprite's own colour starts 200 ms plus
        // colorIndex × 50 ms from now and runs 700 ms, then waits 700 ms before repeating. For
        // colorIndex 2 the first pass runs from 300 to 1000 ms.
        Transformation colourFade = new Transformation (new Microsoft.Xna.Framework.Graphics.Color (70, 70, 70, 150), drawableGameComponent.Colour, GameHost.Time + 200 + colorIndex * 50, GameHost.Time + 900 + colorIndex * 50)
        {
            LoopDelay = 700,
            Loop = true
        };
        ((List<Transformation>)drawableGameComponent.transformations).Add (colourFade);
        if (tempList != null)
        {
            tempList.Add (drawableGameComponent);
        }
        else
        {
            animationManager.Track.AddSprite (drawableGameComponent);
        }
    }
    [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void ShowStarRating()
    {
        // Every sprite from the previous call is reset and the list emptied before anything new is
        // drawn, so stars never pile up.
        animatedEntries.ForEach (DelegateCache.SpriteAction13 ?? (DelegateCache.SpriteAction13 = new Action<AnimatedSprite2> (DelegateCache.Instance.ResetAnimation)));
        animatedEntries.Clear ();
        float starRating = BeatmapLibrary.SelectedBeatmapEntry.ServerRating;
        // No stars are drawn for a zero rating or for a submission status below 4.
        if (starRating == 0f || (int)BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus < 4)
        {
            return;
        }
        // At most 10 stars, 20 px apart. For a rating of 3.4, stars 0 through 3 are drawn and the
        // loop breaks at i = 4 because 3.4 > 4 fails.
        for (int i = 0; i < 10; i++)
        {
            AnimatedSprite2 star = new AnimatedSprite2 (SkinManager.LoadTexture ("element-circle"), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2 (10 + i * 20, 60f), 0.97f, true, Microsoft.Xna.Framework.Graphics.Color.Yellow)
            {
                scaleValue = 0.6f,
                Opacity = 0f
            };
            if (!(starRating > (float)i))
            {
                break;
            }
            // Only the star that holds the fraction is cropped. At 3.4 the fourth star keeps 40%
            // of the texture width, while a whole rating such as 4.0 leaves every drawn star full.
            if (starRating < (float)(i + 1))
            {
                star.layoutWidth = (int)((float)star.textureWidth * (starRating - (float)(int)starRating));
            }
            // Each star fades in and slides 20 px from the left over 200 ms, starting 50 ms after
            // the one before it.
            int a = GameHost.Time + i * 50;
            int b = GameHost.Time + i * 50 + 200;
            ((List<Transformation>)star.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, a, b));
            ((List<Transformation>)star.transformations).Add (new Transformation (star.Position - new Vector2 (20f, 0f), star.Position, a, b, FadeDirection.In));
            animatedEntries.Add (star);
            audioSample.AddSprite (star);
        }
        // The label sits at x = 10 + rating × 20, just past the last drawn star (78 for 3.4).
        TextSprite starLabel = new TextSprite (starRating.ToString (Module1.ry<string> (-1104234944), GameHost.Culture), 10f, new Vector2 (10f + starRating * 20f, 60f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.Yellow)
        {
            Opacity = 0f,
            TextShadow = true,
            Anchor = Anchor.Centre
        };
        ((List<Transformation>)starLabel.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Fade, 0f, 1f, (int)((float)GameHost.Time + starRating * 50f), (int)((float)GameHost.Time + starRating * 50f + 300f), FadeDirection.In));
        ((List<Transformation>)starLabel.transformations).Add (new Transformation (osu.Graphics.Sprites.TransformationType.Scale, 1.5f, 1f, (int)((float)GameHost.Time + starRating * 50f), (int)((float)GameHost.Time + starRating * 50f + 300f), FadeDirection.In));
        // The label is tracked with the stars so the next call resets it too.
        animatedEntries.Add (starLabel);
        audioSample.AddSprite (starLabel);
    }
}
