/*
 * Draws the editor's timeline guides and playfield grid, and holds editor setting helpers: a save
 * prompt, a suspend switch that moves the chat panel in and out, a volume setter that slides a
 * menu slider texture, and grid size setters. Both draw methods add their shapes in one line
 * batch, opened with Begin and closed with End. DrawGuides fills quads for kiai and break spans
 * before it adds any lines. Every grid size setter funnels into ApplyGridSize, which stores the
 * size, persists it and updates the menu checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal partial class BeatmapEditorHost : DrawableGameComponent
{
    private void DrawGuides()
    {
        List<TimingPoint> timingPoints = AudioEngine.TimingPoints;
        // Returning here skips everything, including break spans and the baseline, not just the
        // timing marks.
        if (timingPoints == null) return;

        for (int i = 0; i < timingPoints.Count; i++)
        {
            TimingPoint point = timingPoints[i];
            if (point.KiaiMode)
            {
                float startX = TimeToX(point.Offset);
                // A kiai span runs to the next timing point's offset, or to the audio length for
                // the last point; with points at 1000 and 5000 and kiai on the first, the band
                // covers 1000 to 5000.
                float endX = TimeToX(i == timingPoints.Count - 1 ? AudioEngine.AudioLength : timingPoints[i + 1].Offset);
                GameHost.QuadBatch.DrawQuad(new Vector2(startX, bounds.Top + bounds.Height * 0.36f), new Vector2(endX, bounds.Top + bounds.Height * 0.64f), AccentColor);
            }
        }

        // Break bands (40% to 60% of the height) are drawn after the wider kiai bands (36% to
        // 64%), so where they overlap the break shows on top.
        foreach (BreakPeriod breakPeriod in Notes.BreakPeriods)
        {
            float startX = TimeToX(breakPeriod.StartTime);
            float endX = TimeToX(breakPeriod.EndTime);
            GameHost.QuadBatch.DrawQuad(new Vector2(startX, bounds.Top + bounds.Height * 0.4f), new Vector2(endX, bounds.Top + bounds.Height * 0.6f), EventColor);
        }

        float centreY = bounds.Top + bounds.Height / 2;

        // Vertices are added in pairs, each pair forming one segment, so every mark below adds
        // exactly two.
        GameHost.LineBatch.Begin();

        GameHost.LineBatch.AddVertex(new Vector2(bounds.Left, centreY), BaselineColor);
        GameHost.LineBatch.AddVertex(new Vector2(bounds.Right, centreY), BaselineColor);

        // A negative preview time means none is set, so no marker is drawn.
        if (BeatmapLibrary.SelectedBeatmapEntry.PreviewTime >= 0)
        {
            float previewX = TimeToX(BeatmapLibrary.SelectedBeatmapEntry.PreviewTime);
            GameHost.LineBatch.AddVertex(new Vector2(previewX, bounds.Top), MarkerColor);
            GameHost.LineBatch.AddVertex(new Vector2(previewX, bounds.Top + bounds.Height), MarkerColor);
        }

        foreach (int bookmark in BeatmapData.Bookmarks)
        {
            float bookmarkX = TimeToX(bookmark);
            // Bookmarks fill the lower half of the timeline while timing marks fill the upper
            // half, so the two never overlap.
            GameHost.LineBatch.AddVertex(new Vector2(bookmarkX, bounds.Top + bounds.Height / 2), BorderBlueColor);
            GameHost.LineBatch.AddVertex(new Vector2(bookmarkX, bounds.Top + bounds.Height), BorderBlueColor);
        }

        for (int i = 0; i < timingPoints.Count; i++)
        {
            TimingPoint point = timingPoints[i];
            float pointX = TimeToX(point.Offset);
            // Points with TimingChange set are drawn red; all other points are drawn lime.
            Color lineColor = point.TimingChange ? DangerRedColor : LimeWarningColor;
            GameHost.LineBatch.AddVertex(new Vector2(pointX, bounds.Top), lineColor);
            GameHost.LineBatch.AddVertex(new Vector2(pointX, bounds.Top + bounds.Height / 2), lineColor);
        }

        GameHost.LineBatch.End();
    }

    private void DrawGrid()
    {
        // Sizes below 1 disable the grid; a size of zero would also give zero spacing and the
        // loops below would never end.
        if (GridSize < 1) return;

        float spacing = GameHost.GamefieldRatio * GridSize;
        Vector2 offset = GameHost.GamefieldOffset;

        GameHost.LineBatch.Begin();

        if (BeatmapLibrary.SelectedBeatmapEntry.Mode == osu_common.PlayModes.OsuMania)
        {
            float columnWidth = GameHost.GamefieldWidth / ColumnLayout.ColumnCount;
            // The +2 slack lets the right-edge divider through despite float rounding; width 512
            // with 4 columns gives dividers at 0, 128, 256, 384 and 512.
            for (float x = 0f; x < GameHost.GamefieldWidth + 2; x += columnWidth)
            {
                GameHost.LineBatch.AddVertex(new Vector2(x, 0f) + offset, GridHighlightColor);
                GameHost.LineBatch.AddVertex(new Vector2(x, GameHost.GamefieldHeight) + offset, GridHighlightColor);
            }

            // These two pairs add the top and bottom borders across the mania columns.
            GameHost.LineBatch.AddVertex(new Vector2(0f, 0f) + offset, GridHighlightColor);
            GameHost.LineBatch.AddVertex(new Vector2(GameHost.GamefieldWidth, 0f) + offset, GridHighlightColor);
            GameHost.LineBatch.AddVertex(new Vector2(0f, GameHost.GamefieldHeight) + offset, GridHighlightColor);
            GameHost.LineBatch.AddVertex(new Vector2(GameHost.GamefieldWidth, GameHost.GamefieldHeight) + offset, GridHighlightColor);
        }
        else
        {
            bool centreDrawn = false;
            for (float x = 0f; x <= GameHost.GamefieldWidth; x += spacing)
            {
                Color lineColor = FaintOverlayColor;
                // Only the first line at or past the centre minus 1 is highlighted; with width 512
                // and spacing 32 that is x = 256, since 256 ≥ 255.
                if (!centreDrawn && x >= GameHost.GamefieldWidth / 2 - 1)
                {
                    centreDrawn = true;
                    lineColor = GridHighlightColor;
                }
                GameHost.LineBatch.AddVertex(new Vector2(x, 0f) + offset, lineColor);
                GameHost.LineBatch.AddVertex(new Vector2(x, GameHost.GamefieldHeight) + offset, lineColor);
            }

            centreDrawn = false;
            for (float y = 0f; y <= GameHost.GamefieldHeight; y += spacing)
            {
                Color lineColor = FaintOverlayColor;
                if (!centreDrawn && y >= GameHost.GamefieldHeight / 2 - 1)
                {
                    centreDrawn = true;
                    lineColor = GridHighlightColor;
                }
                GameHost.LineBatch.AddVertex(new Vector2(0f, y) + offset, lineColor);
                GameHost.LineBatch.AddVertex(new Vector2(GameHost.GamefieldWidth, y) + offset, lineColor);
            }
        }

        // Design mode also outlines the scaled window area; each corner is repeated because every
        // segment needs its own pair.
        if (Mode == EditorMode.Design)
        {
            int width = (int)(GameHost.WindowWidth * GameHost.FieldScale),
                height = (int)(GameHost.WindowHeight * GameHost.FieldScale);
            // The vertical margin takes three quarters of the spare height, so the area sits below
            // centre; a 480 window at scale 0.8 gives height 384, spare 96, and marginY 72 plus
            // OffsetY.
            int marginX = (GameHost.WindowWidth - width) / 2 + GameHost.OffsetX, marginY = (GameHost.WindowHeight - height) / 4 * 3 + GameHost.OffsetY;

            GameHost.LineBatch.AddVertex(new Vector2(marginX, marginY), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX + width, marginY), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX + width, marginY), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX + width, marginY + height), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX + width, marginY + height), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX, marginY + height), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX, marginY + height), FaintOverlayColor);
            GameHost.LineBatch.AddVertex(new Vector2(marginX, marginY), FaintOverlayColor);
        }

        GameHost.LineBatch.End();
    }

    internal void ConfirmSave()
    {
        // Only Yes saves and clears history; No falls through the switch and, like Cancel, changes
        // nothing.
        switch (MessageBox.Show("", "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1))
        {
            case DialogResult.Cancel:
                return;
            case DialogResult.Yes:
                Beatmap.Save();
                ClearHistory();
                return;
        }
    }

    /// <summary>
    /// Setting the current value again does nothing. Switching on records whether chat was in a
    /// multiplayer room, then switches mode and opens chat as needed. Switching off closes chat and
    /// switches the mode back only if it was not in a room before.
    /// </summary>
    internal static bool IsSuspended
    {
        get { return isShuttingDown; }
        set
        {
            if (isShuttingDown == value) return;
            isShuttingDown = value;

            if (value)
            {
                wasInMultiplayerRoom = ChatComponent.InMultiplayerRoom;
                if (!ChatComponent.InMultiplayerRoom) ChatComponent.SwitchMode();
                if (!ChatComponent.IsLoaded) ChatComponent.ToggleChat();
                GameHost.EditorMenu.Enabled = false;
                return;
            }

            if (ChatComponent.IsLoaded) ChatComponent.ToggleChat();
            if (!wasInMultiplayerRoom) ChatComponent.SwitchMode();
            GameHost.EditorMenu.Enabled = true;
        }
    }

    internal void SetVolumePercent(int value)
    {
        // Values outside 25 to 100 are ignored, with no change to volume or the menu.
        if (value < 25 || value > 100) return;
        // A jump of more than 10 gets the slower 300 move instead of 80.
        bool clear = Math.Abs(AudioEngine.Volume - value) > 10;
        AudioEngine.Volume = value;
        if (openMenuItem != null)
        {
            // Maps 25 to x = 567 and 100 to x = 633; for 50, 25 / 75 * 66 = 22, so x = 589.
            float textureX = (float)(value - 25) / 75 * 66 + 567;
            openMenuItem.MoveTo(new Vector2(textureX, 473), clear ? 300 : 80);
            GameHost.EditorMenu.SetVolumeChecks(value);
        }
    }

    internal void SetGridSize(GridSizes size)
    {
        // This overload always shows the notification.
        SetGridSize(size, true);
    }

    internal void SetGridSize(GridSizes size, bool showNotification)
    {
        ApplyGridSize((int)size, showNotification);
    }

    internal void SetGridSizeIndex(int size)
    {
        // The raw index goes straight through, with no check against the defined sizes.
        ApplyGridSize(size, true);
    }

    internal void ApplyGridSize(int size, bool showNotification)
    {
        GridSize = size;

        // The size is written to the config as well as the field, so it persists beyond this
        // editor.
        ConfigManager.EditorGridSize = GridSize;

        // Casting to GridSizes gives the enum member's name in the message, or the number itself
        // if no member matches.
        if (showNotification) NotificationManager.ShowMessage("Grid Size " + ((GridSizes)size).ToString(), 1000);

        GameHost.EditorMenu.SetGridSizeChecks((GridSizes)size);
    }
}
