/*
 * Draws the composer's timeline for this screen: column markers at hit object start and end times,
 * bars for sliders and spinners, and break periods with their lead-in and lead-out gaps. It also
 * covers the screen's lifecycle (resume, pause, shutdown) and a per-frame overlay of curve points.
 * Both drawing passes read the same visible time window from Session.WindowStart and
 * Session.WindowEnd. Both work out a row height from the column index in the same way. When the
 * lane panel is open, every column gets its own row 30 units apart. Otherwise only the column at
 * anchorIndex is drawn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;

internal partial class ComposeScreen : ScreenBase
{
    /// <summary>
    /// Adds backdrop sprites for the start and end of every hit object except ActiveObject. The
    /// start check includes the window edges. An end marker is drawn only when EndTime differs from
    /// StartTime, so plain single-time objects get one marker. Selected objects get a second red
    /// copy of each marker, drawn at a tint depth 0.01 higher than the plain marker.
    /// </summary>
    private void DrawHitObjectEnds()
    {
        for (int i = 0; i < this.Timeline.HitObjects.Count; i++)
        {
            HitObject hitObject = this.Timeline.HitObjects[i];
            if (hitObject != this.ActiveObject)
            {
                // A column outside anchorIndex is skipped while the panel is closed, so closing
                // the panel shows one lane only.
                int column = ColumnLayout.GetColumnFromPosition(hitObject.Position, false);
                if (this.IsPanelOpen || column == this.anchorIndex)
                {
                    bool startVisible = hitObject.StartTime >= Session.WindowStart && hitObject.StartTime <= Session.WindowEnd;
                    bool endVisible = hitObject.EndTime != hitObject.StartTime && hitObject.EndTime >= Session.WindowStart && hitObject.EndTime <= Session.WindowEnd;
                    // Rows start at 60 and step by 30 per column while the panel is open, so
                    // column 2 lands at 60 + 2 * 30 = 120. With the panel closed every drawn
                    // object stays at 60.
                    int rowY = 60;
                    int columnOffset = 0;
                    if (this.IsPanelOpen)
                    {
                        columnOffset = column * 30;
                    }
                    rowY += columnOffset;
                    if (startVisible)
                    {
                        float startX = Session.TimeToTimelineX(hitObject.StartTime);
                        Color white = Color.White;
                        AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[column], true, false, true, SkinSource.Osu | SkinSource.Skin | SkinSource.Beatmap), FieldType.Standard, Anchor.BottomRight, RestartTarget.Audio, new Vector2(startX, (float)rowY), SpriteManager3.ComputeLowTint(hitObject.StartTime), true, white, hitObject);
                        // 1.5707964 radians is a quarter turn, so the column sprite is turned 90
                        // degrees to lie along the horizontal timeline.
                        sprite.rotation = 1.5707964f;
                        sprite.scaleValue = 0.19f;
                        // Start markers get Lifetime 0 and end markers further down get Lifetime
                        // 1, which is the only setting that tells the two kinds apart.
                        sprite.Lifetime = 0;
                        Session.Backdrop.AddSprite(sprite);
                        if (hitObject.Selected)
                        {
                            // The red overlay is built without the hitObject argument, unlike the
                            // base marker.
                            sprite = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[column], true, false, true, SkinSource.Osu | SkinSource.Skin | SkinSource.Beatmap), FieldType.Standard, Anchor.BottomRight, RestartTarget.Audio, new Vector2(startX, (float)rowY), SpriteManager3.ComputeLowTint(hitObject.StartTime) + 0.01f, true, Color.Red);
                            sprite.rotation = 1.5707964f;
                            sprite.scaleValue = 0.19f;
                            Session.Backdrop.AddSprite(sprite);
                        }
                    }
                    if (endVisible)
                    {
                        float endX = Session.TimeToTimelineX(hitObject.EndTime);
                        Color white2 = Color.White;
                        AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[column], true, false, true, SkinSource.Osu | SkinSource.Skin | SkinSource.Beatmap), FieldType.Standard, Anchor.BottomRight, RestartTarget.Audio, new Vector2(endX, (float)rowY), SpriteManager3.ComputeLowTint(hitObject.EndTime), true, white2, hitObject);
                        sprite.Lifetime = 1;
                        sprite.scaleValue = 0.19f;
                        sprite.rotation = 1.5707964f;
                        Session.Backdrop.AddSprite(sprite);
                        if (hitObject.Selected)
                        {
                            sprite = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[column], true, false, true, SkinSource.Osu | SkinSource.Skin | SkinSource.Beatmap), FieldType.Standard, Anchor.BottomRight, RestartTarget.Audio, new Vector2(endX, (float)rowY), SpriteManager3.ComputeLowTint(hitObject.EndTime) + 0.01f, true, Color.Red);
                            sprite.scaleValue = 0.19f;
                            sprite.rotation = 1.5707964f;
                            Session.Backdrop.AddSprite(sprite);
                        }
                    }
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void OnFrameStart()
    {
        // Keeps sliders and spinners, other than ActiveObject, that overlap the window. An object
        // qualifies if its start lies strictly inside the window, or its end does, or it spans the
        // whole window. Objects whose start or end falls exactly on a window edge match none of
        // the three tests.
        List<HitObject> visibleObjects = this.Timeline.HitObjects.FindAll((HitObject candidate) => ((candidate.Type & HitObjectType.Slider) > 0 || (candidate.Type & HitObjectType.Spinner) > 0) && candidate != this.ActiveObject && ((Session.WindowStart < candidate.StartTime && Session.WindowEnd > candidate.StartTime) || (Session.WindowStart < candidate.EndTime && Session.WindowEnd > candidate.EndTime) || (Session.WindowStart > candidate.StartTime && Session.WindowEnd < candidate.EndTime)));
        List<Segment> segments = new List<Segment>();
        // isFinished is set in Resume only for OsuMania beatmaps. It picks column-based body
        // sprites over the flat coloured bars drawn in the else branch.
        if (this.isFinished)
        {
            for (int i = 0; i < visibleObjects.Count; i++)
            {
                HitObject hitObject = visibleObjects[i];
                int column = ColumnLayout.GetColumnFromPosition(hitObject.Position, false);
                if (this.IsPanelOpen || column == this.anchorIndex)
                {
                    int rowY = 60;
                    int columnOffset = 0;
                    if (this.IsPanelOpen)
                    {
                        columnOffset = column * 30;
                    }
                    rowY += columnOffset;
                    float xpos = Session.TimeToTimelineX(hitObject.StartTime);
                    float xpos2 = Session.TimeToTimelineX(hitObject.EndTime);
                    // The body sprite sits at the start X and sits 0.05 below the start marker's
                    // tint depth. It is then stretched along its length to reach the end X.
                    AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadAnimation(ColumnLayout.ColumnSpriteNames[column] + StringTable.Get<string>(-132426111))[0], FieldType.Standard, Anchor.BottomRight, RestartTarget.Audio, new Vector2(xpos, (float)rowY), SpriteManager3.ComputeLowTint(hitObject.StartTime) - 0.05f, true, Color.White, hitObject);
                    sprite.isCulledOnScreen = true;
                    // The stretch is the pixel distance divided by 9.4. For example, xpos 100 and
                    // xpos2 194 give a Y scale of 94 / 9.4 = 10, applied before the quarter-turn
                    // rotation.
                    sprite.Scale = new Vector2(1f, (xpos2 - xpos) / 9.4f);
                    sprite.scaleValue = 0.19f;
                    sprite.rotation = 1.5707964f;
                    Session.Backdrop.AddSprite(sprite);
                }
            }
        }
        else
        {
            for (int j = 0; j < visibleObjects.Count; j++)
            {
                HitObject hitObject2 = visibleObjects[j];
                // offset is always 0 here, so every bar sits on the timeline's vertical centre
                // plus 3 scaled pixels.
                float offset = 0f;
                segments.Clear();
                segments.Add(new Segment(new Vector2(Session.TimeToScreenX(hitObject2.StartTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2 + offset), new Vector2(Session.TimeToScreenX(hitObject2.EndTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2 + offset)));
                // Alpha is 255 for selected objects and 170 otherwise, so selection shows as a
                // more solid bar in the object's own colour.
                GameHost.Renderer.DrawSegments(segments, BeatmapData.SliderTickSpacing / 8 * GameHost.WindowRatio - 1f, new Color(hitObject2.Colour.R, hitObject2.Colour.G, hitObject2.Colour.B, (byte)(hitObject2.Selected ? 255 : 170)), 0f, StringTable.Get<string>(889332752), true);
            }
        }
        // Each break period is drawn as three segments on the timeline's centre line. The break
        // body uses the default colour. The lead-in gap runs from the previous object's end to the
        // break start. The lead-out gap runs from the break end to the next object's start.
        for (int k = 0; k < Session.Notes.BreakPeriods.Count; k++)
        {
            BreakPeriod breakPeriod = Session.Notes.BreakPeriods[k];
            int leadInTime = 0;
            int leadOutTime = 0;
            try
            {
                // If index is 0, reading index - 1 throws ArgumentOutOfRangeException. The catch
                // then falls back to the break's own start, and to its end plus BreakPadding.
                int index = this.Timeline.IndexOfObjectAfter(breakPeriod);
                leadInTime = this.Timeline.HitObjects[index - 1].EndTime;
                // When no object follows the break, the lead-out is padded by BreakPadding past
                // the break end instead.
                if (index < this.Timeline.HitObjectCount)
                {
                    leadOutTime = this.Timeline.HitObjects[index].StartTime;
                }
                else
                {
                    leadOutTime = breakPeriod.EndTime + BeatmapData.BreakPadding;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                leadInTime = breakPeriod.StartTime;
                leadOutTime = breakPeriod.EndTime + BeatmapData.BreakPadding;
            }
            // Unlike the object filter above, these window tests include the edges.
            if ((Session.WindowStart <= leadInTime && Session.WindowEnd >= leadInTime) || (Session.WindowStart <= leadOutTime && Session.WindowEnd >= leadOutTime) || (Session.WindowStart >= leadInTime && Session.WindowEnd <= leadOutTime))
            {
                segments.Clear();
                Color color;
                Color color2;
                // Breaks shorter than 50 time units colour both gaps red at alpha 150. Longer
                // breaks tint the lead-in gap by IsLocked and the lead-out gap by IsDisplayed.
                if (breakPeriod.EndTime - breakPeriod.StartTime < 50)
                {
                    color = new Color(byte.MaxValue, 0, 0, 150);
                    color2 = new Color(byte.MaxValue, 0, 0, 150);
                }
                else
                {
                    color = ((!breakPeriod.IsLocked) ? new Color(100, 100, 100, 100) : new Color(40, 100, 100, 100));
                    color2 = ((!breakPeriod.IsDisplayed) ? new Color(100, 100, 100, 100) : new Color(40, 100, 100, 100));
                }
                segments.Add(new Segment(new Vector2(Session.TimeToScreenX(breakPeriod.StartTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2), new Vector2(Session.TimeToScreenX(breakPeriod.EndTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2)));
                segments.Add(new Segment(new Vector2(Session.TimeToScreenX(breakPeriod.EndTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2), new Vector2(Session.TimeToScreenX(leadOutTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2), 1f, color2));
                segments.Add(new Segment(new Vector2(Session.TimeToScreenX(leadInTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2), new Vector2(Session.TimeToScreenX(breakPeriod.StartTime), Session.TimelineArea.Top + 3f * GameHost.WindowRatio + Session.TimelineArea.Height / 2), 1f, color));
                GameHost.Renderer.DrawSegments(segments, BeatmapData.SliderTickSpacing / 8 * GameHost.WindowRatio - 1f, new Color(100, 100, 100, 150), 0f, StringTable.GetAlternate<string>(-662819669), false);
            }
        }
    }

    /// <summary>
    /// Sets view and layer defaults, then sizes the lane panel and playfield bounds from the column
    /// count, before base.Resume runs.
    /// </summary>
    internal override void Resume()
    {
        GameHost.SetViewScale(1f, false);
        Session.DefaultZoomLevel = 8;
        Session.DefaultBeatLength = 420;
        this.Display.IsEnabled = true;
        Session.Notes.ForegroundLayer.ViewOrigin = new Vector2(0f, -13f);
        Session.Notes.OverlayLayer.ViewOrigin = new Vector2(0f, -13f);
        // Only OsuMania beatmaps set isFinished. For every other mode the block below forces the
        // panel closed and invisible.
        this.isFinished = (BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.OsuMania);
        // The panel height matches the 30-unit row spacing used while drawing. For example, 4
        // columns give 30 * 3 = 90.
        this.LanePanel.Scale.Y = 30 * (ColumnLayout.ColumnCount - 1);
        this.playfieldBounds = new Rectangle(Session.TimelineArea.X, Session.TimelineArea.Y, Session.TimelineArea.Width, (int)((float)Session.TimelineArea.Y + this.LanePanel.Scale.Y * GameHost.WindowRatio));
        if (!this.isFinished)
        {
            this.LanePanel.Opacity = 0f;
            this.IsPanelOpen = false;
        }
        // The panel is shown at 0.7 opacity only when it is still open after the mode check.
        if (!this.IsPanelOpen)
        {
            this.LanePanel.Opacity = 0f;
        }
        else
        {
            this.LanePanel.Opacity = 0.7f;
        }
        base.Resume();
    }

    /// <summary>
    /// Hides the lane panel before handing off to base.Pause. Resume sets the panel's opacity
    /// again.
    /// </summary>
    internal override void Pause()
    {
        this.fyu(true);
        this.fyt();
        this.DisableHitSounds();
        this.LanePanel.Opacity = 0f;
        base.Pause();
    }

    /// <summary>
    /// Writes the distance spacing, distance-snap flag and curve type back to ConfigManager. It
    /// then closes any open snap menus and disposes the cursor snapper, each guarded against null,
    /// before base.Shutdown.
    /// </summary>
    internal override void Shutdown()
    {
        ConfigManager.DistanceSpacing = this.baseSnapDistance;
        bool hasSnapFlags = ComposeScreen.HitSoundEnabled != null;
        if (hasSnapFlags)
        {
            // The distance-snap setting is copied only when the HitSoundEnabled table exists.
            // Otherwise the config keeps its previous value.
            ConfigManager.DistanceSnap = ComposeScreen.HitSoundEnabled[HitObjectFlags2.DistSnap];
        }
        ConfigManager.CurveType = CurveTypes.Bezier;
        bool hasGridMenu = this.gridSnapSettings != null;
        if (hasGridMenu)
        {
            this.gridSnapSettings.Close();
        }
        bool hasDistanceMenu = this.distanceSnapSettings != null;
        if (hasDistanceMenu)
        {
            this.distanceSnapSettings.Close();
        }
        bool hasSnapper = this.cursorSnapper != null;
        if (hasSnapper)
        {
            this.cursorSnapper.Dispose();
        }
        base.Shutdown();
    }

    internal override void OnSpeedChanged()
    {
        // Seeking happens only when something is selected and the user is either dragging with the
        // Select tool or scrubbing. Playback then jumps to the first selected object's start.
        bool shouldSeek = this.SelectedObjects.Count > 0 && ((Session.IsMouseDown && this.objectKind == ComposeTool.Select) || Session.IsScrubbing);
        if (shouldSeek)
        {
            AudioEngine.SeekTo(this.SelectedObjects[0].StartTime);
        }
    }

    internal override void Present()
    {
        base.Present();
        // fadingSegment is drawn for a single Present call and then cleared, so it shows only in
        // frames where it has been set again.
        bool hasFadingSegment = this.fadingSegment != null;
        if (hasFadingSegment)
        {
            GameHost.LineBatch.Begin();
            Color color = Color.White;
            // phase runs back and forth between 0 and 300 over each 600 time units, giving a
            // pulsing start alpha. For example, Time 150 gives |150 - 300| = 150, so alpha is 127.
            // The end vertex always has alpha 0, so the line fades out along its length.
            int phase = Math.Abs(GameHost.Time % 600 - 300);
            byte alpha = (byte)(255f * ((float)phase / 300f));
            GameHost.LineBatch.AddVertex(this.fadingSegment.StartPosition, new Color(color.R, color.G, color.B, alpha));
            GameHost.LineBatch.AddVertex(this.fadingSegment.EndPosition, new Color(color.R, color.G, color.B, 0));
            GameHost.LineBatch.End();
            this.fadingSegment = null;
        }
        bool hasReference = this.ReferenceObject != null;
        if (hasReference)
        {
            for (int i = 0; i < this.ReferenceObject.CurvePoints.Count; i++)
            {
                // A point equal to the one before it is drawn red, so stacked control points stand
                // out. The point at activeObjectIndex is white and the rest use SelectedTint.
                bool isDuplicate = i > 0 && this.ReferenceObject.CurvePoints[i] == this.ReferenceObject.CurvePoints[i - 1];
                Vector2 vector = GameHost.FieldToScreen(this.ReferenceObject.CurvePoints[i]);
                // Each point gets an 8-pixel dark square behind a 6-pixel coloured square, giving
                // a one-pixel outline.
                GameHost.Renderer.DrawBand(vector - Vector2.One * 4f, vector + Vector2.One * 4f, ShadowColor);
                GameHost.Renderer.DrawBand(vector - Vector2.One * 3f, vector + Vector2.One * 3f, isDuplicate ? RedColor : ((i == this.activeObjectIndex) ? WhiteColor : SelectedTint));
            }
            GameHost.LineBatch.Begin();
            // Consecutive points are joined by lines whose ends are coloured separately. The two
            // lines touching the active point shade toward white at that end.
            for (int j = 1; j < this.ReferenceObject.CurvePoints.Count; j++)
            {
                GameHost.LineBatch.AddVertex(GameHost.FieldToScreen(this.ReferenceObject.CurvePoints[j - 1]), (j - 1 == this.activeObjectIndex) ? WhiteColor : SelectedTint);
                GameHost.LineBatch.AddVertex(GameHost.FieldToScreen(this.ReferenceObject.CurvePoints[j]), (j == this.activeObjectIndex) ? WhiteColor : SelectedTint);
            }
            GameHost.LineBatch.End();
        }
    }
}
