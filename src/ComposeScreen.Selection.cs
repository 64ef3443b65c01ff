/*
 * Tracks which hit objects are selected in the compose screen and acts on that selection.
 * Selection changes pass through SelectedObjects together with each object's Selected flag, and
 * most of them set isDraggingAnchor to true. Copy stores clones of the selection and puts a
 * formatted time and combo-number text on the clipboard. Paste shifts those clones so the earliest
 * lands at the current audio time. A single selected new-combo object gets a clickable
 * combo-colour picker, and ApplySampleSets mirrors the selection's shared sample sets into two
 * settings controls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;

internal partial class ComposeScreen : ScreenBase
{

    /// <summary>
    /// Editing tool modes; OnFrameEnd switches to Select before selecting every timeline object.
    /// </summary>
    internal enum ComposeTool
    {
        Select,
        Normal,
        Slider,
        Spinner
    }

    /// <summary>
    /// Partly transparent white; alpha 150 out of 255.
    /// </summary>
    private readonly static Color SelectedTint = new Color(255, 255, 255, 150);

    private readonly static Color ShadowColor = new Color(0, 0, 0, 100);

    private readonly static Color WhiteColor = new Color(255, 255, 255, 255);

    private readonly static Color RedColor = new Color(255, 40, 40, 255);

    /// <summary>
    /// Adds the object to the selection and sets its Selected flag only if it is not already
    /// listed, so repeated calls leave no duplicates; the anchor column and isDraggingAnchor are
    /// still updated on every call.
    /// </summary>
    internal void AddObject(HitObject a)
    {
        if (!SelectedObjects.Contains(a)) {
            SelectedObjects.Add(a);
            a.Selected = true;
        }
        if (isFinished)
        {
            // Stores the column of the object's position, so later anchor logic follows the most
            // recently added object.
            anchorIndex = ColumnLayout.GetColumnFromPosition(a.Position, false);
        }
        isDraggingAnchor = true;
    }

    /// <summary>
    /// Removes the object and clears its flag only if it is listed; calling this for an unselected
    /// object changes nothing but isDraggingAnchor.
    /// </summary>
    internal void RemoveObject(HitObject a)
    {
        if (SelectedObjects.Contains(a)) {
            SelectedObjects.Remove(a);
            a.Selected = false;
        }
        isDraggingAnchor = true;
    }

    /// <summary>
    /// True only when the object ends at least 2 ms before ReferenceObject starts: with a start of
    /// 1000, an end of 998 passes and an end of 999 does not.
    /// </summary>
    private bool IsBeforeCutoff(HitObject a)
    {
        return a.EndTime < ReferenceObject.StartTime - 1;
    }

    /// <summary>
    /// Selects every timeline object: clears the current selection through OnUnloadContent,
    /// switches to the Select tool, then appends all timeline objects and flags them.
    /// </summary>
    internal override void OnFrameEnd()
    {
        OnUnloadContent();
        SelectTool(ComposeTool.Select);
        SelectedObjects.AddRange(Timeline.HitObjects);
        MarkAllSelected();
    }

    /// <summary>
    /// Clears the selection only while isDraggingAnchor is false; once cleared, it sets the flag to
    /// true, so a second call returns early.
    /// </summary>
    internal override void OnUnloadContent()
    {
        if (isDraggingAnchor)
        {
            return;
        }
        for (int i = 0; i < SelectedObjects.Count; i++)
        {
            HitObject hitObject = SelectedObjects[i];
            hitObject.Selected = false;
        }
        isDraggingAnchor = true;
        SelectedObjects.Clear();
    }

    internal void MarkAllSelected()
    {
        foreach (HitObject current in SelectedObjects)
        {
            current.Selected = true;
        }
        isDraggingAnchor = true;
    }

    /// <summary>
    /// Copies the selection: it refills CopiedObjects, builds clipboard text from the selection's
    /// start time and combo numbers, then stores clones of the selected objects.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal override void OnCopy()
    {
        if (CopiedObjects == null)
        {
            CopiedObjects = new List<HitObject>();
        }
        else
        {
            CopiedObjects.Clear();
        }
        // Sorting first makes SelectedObjects[0] the earliest object, whose start time goes into
        // the clipboard text, and keeps the clones in that order.
        SelectedObjects.Sort();
        string text = string.Empty;
        // With nothing selected, the clipboard time is the current audio position.
        int num = Clock<int>.Read(AudioEngine.CurrentTime);
        if (SelectedObjects.Count > 0)
        {
            text = Module1.sa<string>(292584075);
            foreach (HitObject current in SelectedObjects)
            {
                // Appends each combo number followed by a separator; trailing and leading commas
                // are trimmed afterwards.
                text = $"{text}{current.ComboNumber}{Module1.rz<string>(-708523298)}";
            }
            text = $"{text.Trim(new char[]
            {
                ','
            })}{Module1.rw<string>(-1946631638)}";
            num = SelectedObjects[0].StartTime;
        }
        // Splits milliseconds into minutes, seconds and milliseconds: 83456 gives 1, 23 and 456.
        string text2 = string.Format(Module1.sa<string>(336636597), num / 60000, num % 60000 / 1000, num % 1000);
        // A clipboard failure only shows a notification; the clones are still stored below, so
        // paste works without the clipboard.
        try
        {
            System.Windows.Forms.Clipboard.SetText(text2 + text + Module1.ry<string>(-547926913));
        }
        catch (Exception)
        {
            NotificationManager.ShowErrorNotification(Module1.rx<string>(-741399749));
        }
        foreach (HitObject current2 in SelectedObjects)
        {
            HitObject item = current2.Clone();
            CopiedObjects.Add(item);
        }
    }

    /// <summary>
    /// Pastes the copies: it commits the edit state, clears the selection, then adds shifted clones
    /// to the timeline and selects them.
    /// </summary>
    internal override void OnSeek()
    {
        if (CopiedObjects == null)
        {
            // Nothing has been copied yet, so there is nothing to paste.
            return;
        }
        Session.CommitEditState();
        OnUnloadContent();
        CopiedObjects.Sort((HitObject x, HitObject y) => x.StartTime.CompareTo(y.StartTime));
        int num = 0;
        if (CopiedObjects.Count > 0)
        {
            // The offset moves the earliest copy to the current time, snapped to the grid while
            // paused: with a current time of 10000 and the earliest copy at 4000, the offset is
            // 6000, so a copy at 4500 lands at 10500.
            num = (AudioEngine.IsPaused ? Session.ObjectToolPanel.SnapTimeToGrid(Clock<int>.Read(AudioEngine.CurrentTime)) : Clock<int>.Read(AudioEngine.CurrentTime)) - CopiedObjects[0].StartTime;
        }
        foreach (HitObject current in CopiedObjects)
        {
            // Cloning again leaves CopiedObjects unchanged, so the same copies can be pasted more
            // than once.
            HitObject hitObject = current.Clone();
            // Sliders shift through their own start-time method; all other objects use
            // SetStartTime.
            if (current is SliderObject)
            {
                ((SliderObject)hitObject).ApplyStartTimeInternal(hitObject.StartTime + num, false);
            }
            else
            {
                hitObject.SetStartTime(hitObject.StartTime + num);
            }
            Timeline.Add(hitObject);
            AddObject(hitObject);
        }
        // Refreshes the timeline once, after all pasted objects are added.
        Timeline.Refresh(true);
    }

    internal void SelectAllObjects()
    {
        ResetSliderState(Timeline.HitObjects);
    }

    private void OnScoreboardCleared(object obj, EventArgs eArgs)
    {
        Scoreboard.transformations.Clear();
        Scoreboard.FadeIn(200);
    }

    /// <summary>
    /// While the picker is active the scoreboard fades in; otherwise it fades to alpha 1/255 over
    /// 50 ms.
    /// </summary>
    private void OnScoreboardChanged(object obj, EventArgs eArgs)
    {
        if (cursorSnapper.IsActive)
        {
            Scoreboard.transformations.Clear();
            Scoreboard.FadeIn(200);
            return;
        }
        Scoreboard.transformations.Clear();
        Scoreboard.FadeTo(1f / 255f, 50, FadeDirection.None);
    }

    /// <summary>
    /// Toggles the picker rows that UpdateComboSelection registers with cursorSnapper.
    /// </summary>
    private void OnEditorButtonClicked(object obj, EventArgs eArgs)
    {
        if (cursorSnapper.IsActive)
        {
            cursorSnapper.DeactivateItems();
            return;
        }
        cursorSnapper.ActivateItems();
    }

    /// <summary>
    /// Hides the combo picker: it fades the scoreboard out, detaches both scoreboard handlers and
    /// resets the first combo label's texture.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void ResetComboSelection()
    {
        Scoreboard.hasAnimations = false;
        Scoreboard.transformations.Clear();
        Scoreboard.FadeOut(50);
        Scoreboard.Reset -= OnScoreboardCleared;
        Scoreboard.Updated -= OnScoreboardChanged;
        ComboLabels[0].Texture = SkinManager.LoadTexture(Module1.ry<string>(-572344255));
    }

    /// <summary>
    /// Builds one picker row at x 570 and y 80 + 20·j from two sprites at 0.15625 scale; the
    /// coloured sprite starts fully transparent, and a click raises OnComboChanged.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void CreateComboRow(Color color, int i, int j, bool highlight, EventHandler handler)
    {
        HighlightOverlay overlay = new HighlightOverlay(cursorSnapper, Canvas, new Point(20, 20), new Point(570, 80 + 20 * j), highlight);
        AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1518587141)), FieldType.Gamefield640x480, Anchor.TopLeft, RestartTarget.Game, new Vector2(570f, (float)(80 + 20 * j)), 2f, true, new Color(color.R, color.G, color.B, 0));
        AnimatedSprite2 sprite2 = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(177605430)), FieldType.Gamefield640x480, Anchor.TopLeft, RestartTarget.Game, new Vector2(570f, (float)(80 + 20 * j)), 3f, true, Color.TransparentWhite);
        sprite.scaleValue = 0.15625f;
        sprite2.scaleValue = 0.15625f;
        Canvas.AddSprite(sprite);
        Canvas.AddSprite(sprite2);
        overlay.children.Add(sprite);
        overlay.children.Add(sprite2);
        overlay.depth = i;
        overlay.Clicked += OnComboChanged;
        cursorSnapper.Items.Add(overlay);
    }

    /// <summary>
    /// Shows the combo-colour picker only when exactly one object is selected and it starts a new
    /// combo; otherwise the picker is reset.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdateComboSelection()
    {
        if (SelectedObjects.Count != 1)
        {
            ResetComboSelection();
            return;
        }
        HitObject hitObject = SelectedObjects[0];
        if (!hitObject.NewCombo)
        {
            ResetComboSelection();
            return;
        }
        ComboLabels[0].Texture = SkinManager.LoadTexture(Module1.rw<string>(-476071530));
        Scoreboard.hasAnimations = true;
        // Each handler is removed before it is added, so repeated calls never attach it twice.
        Scoreboard.Reset -= OnScoreboardCleared;
        Scoreboard.Reset += new EventHandler(OnScoreboardCleared);
        Scoreboard.Updated -= OnScoreboardChanged;
        Scoreboard.Updated += new EventHandler(OnScoreboardChanged);
        Scoreboard.FadeTo(1f / 255f, 0, FadeDirection.None);
        // Old rows are disposed before new rows are created.
        cursorSnapper.DisposeItems();
        int count = BeatmapData.ComboColours.Count;
        // Finds the colour index the combo sequence is based on. A negative value is brought back
        // into range: with 4 colours, -5 becomes -1 and then 3. -4 becomes 4, which the modulo
        // below wraps to 0.
        int num = hitObject.ComboColourIndex - hitObject.ComboOffset;
        if (num < 0)
        {
            num -= num / BeatmapData.ComboColours.Count * BeatmapData.ComboColours.Count;
            num += BeatmapData.ComboColours.Count;
        }
        bool useAllColours = Timeline.UsesAllComboColours(hitObject);
        // Shows every colour, or one fewer when Timeline.UsesAllComboColours returns false.
        int num2 = (!useAllColours) ? (count - 1) : count;
        for (int i = 0; i < num2; i++)
        {
            Color color = BeatmapData.ComboColours[(num + i) % count];
            // Row i shows colour (num + i) mod count, and the row whose index equals the current
            // ComboOffset is highlighted.
            CreateComboRow(color, i, i, i == hitObject.ComboOffset, OnComboChanged);
        }
    }

    /// <summary>
    /// Sets the two sample-set controls from the selection. A null value means the selected items
    /// differ, and that control is then left unchanged.
    /// </summary>
    private void ApplySampleSets()
    {
        if (SelectedObjects.Count == 0)
        {
            // With an empty selection, both controls reset to None only while isDraggingAnchor is
            // true.
            if (isDraggingAnchor)
            {
                gridSnapSettings.SetSelected(SampleSet.None, true);
                distanceSnapSettings.SetSelected(SampleSet.None, true);
            }
        }
        else if (ActiveGroup != null)
        {
            SampleSet? sampleSet = null;
            SampleSet? sampleSet2 = null;
            bool found = false;
            int index = 0;
            if (ActiveGroup.UsesDefaultSamples)
            {
                sampleSet = new SampleSet?(ActiveGroup.SampleSet);
                sampleSet2 = new SampleSet?(ActiveGroup.SampleSetAdditions);
            }
            else
            {
                // Node 0 is the start circle; end circle k uses node k + 1 in both sample-set
                // lists.
                if (ActiveGroup.StartCircle.Selected)
                {
                    sampleSet = new SampleSet?(ActiveGroup.NodeSampleSets[0]);
                    sampleSet2 = new SampleSet?(ActiveGroup.SampleSetsTail[0]);
                    found = true;
                }
                else
                {
                    for (index = 0; index < ActiveGroup.EndCircles.Count; index++)
                    {
                        if (ActiveGroup.EndCircles[index].Selected)
                        {
                            sampleSet = new SampleSet?(ActiveGroup.NodeSampleSets[index + 1]);
                            sampleSet2 = new SampleSet?(ActiveGroup.SampleSetsTail[index + 1]);
                            found = true;
                            break;
                        }
                    }
                }
                // Checks the selected end circles from the found index onward and drops a value
                // that differs from the first selected node. When the start circle was found,
                // index stays 0, so every end circle is checked.
                if (found)
                {
                    for (int i = index; i < ActiveGroup.EndCircles.Count; i++)
                    {
                        if (ActiveGroup.NodeSampleSets[i + 1] != sampleSet && ActiveGroup.EndCircles[i].Selected)
                        {
                            sampleSet = default;
                            break;
                        }
                    }
                    for (int i = index; i < ActiveGroup.EndCircles.Count; i++)
                    {
                        if (ActiveGroup.SampleSetsTail[i + 1] != sampleSet2 && ActiveGroup.EndCircles[i].Selected)
                        {
                            sampleSet2 = default;
                            break;
                        }
                    }
                }
                else
                {
                    // With default samples off but no node selected, the group's overall sets are
                    // used.
                    sampleSet = new SampleSet?(ActiveGroup.SampleSet);
                    sampleSet2 = new SampleSet?(ActiveGroup.SampleSetAdditions);
                }
            }
            if (sampleSet.HasValue)
            {
                gridSnapSettings.SetSelected(sampleSet.Value, true);
            }
            if (sampleSet2.HasValue)
            {
                distanceSnapSettings.SetSelected(sampleSet2.Value, true);
            }
        }
        else
        {
            // Without an active group, a value is kept only if every selected object shares the
            // first object's set; the loop breaks at the first mismatch, so GetValueOrDefault
            // compares only while the value is present.
            SampleSet? sampleSet = new SampleSet?(SelectedObjects[0].SampleSet);
            SampleSet? sampleSet4 = new SampleSet?(SelectedObjects[0].SampleSetAdditions);
            foreach (HitObject current in SelectedObjects)
            {
                SampleSet? sampleSet3 = sampleSet;
                if (current.SampleSet != sampleSet3.GetValueOrDefault())
                {
                    sampleSet = null;
                    break;
                }
            }
            foreach (HitObject current2 in SelectedObjects)
            {
                SampleSet? sampleSet3 = sampleSet4;
                if (current2.SampleSetAdditions != sampleSet3.GetValueOrDefault())
                {
                    sampleSet4 = null;
                    break;
                }
            }
            if (sampleSet.HasValue)
            {
                gridSnapSettings.SetSelected(sampleSet.Value, true);
            }
            if (sampleSet4.HasValue)
            {
                distanceSnapSettings.SetSelected(sampleSet4.Value, true);
            }
        }
    }
}
