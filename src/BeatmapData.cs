using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.Graphics.Sprites;
using osu_common;

/// <summary>
/// The loaded beatmap that play and the editor work on: its hit objects in time order, their
/// combos, colours and stacking, the sprites they draw into, and the per-frame update that shows
/// and judges them. Each mode derives its own kind (BarLinePlayfield, ManiaPlayfield, ...) and
/// overrides the hooks below. BeatmapData.Difficulty.cs holds the values that follow from the
/// difficulty settings, BeatmapData.File.cs the beatmap file reader and writer.
/// </summary>
internal partial class BeatmapData : IDisposable
{
    internal delegate void HitObjectsChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// Raised when objects are added, removed or replaced.
    /// </summary>
    internal event HitObjectsChangedHandler HitObjectsChanged;

    /// <summary>
    /// The beatmaps loaded now (play or editor), most recent last.
    /// </summary>
    internal static List<BeatmapData> LoadedInstances = new List<BeatmapData>();

    /// <summary>
    /// All hit objects, sorted by StartTime.
    /// </summary>
    internal List<HitObject> HitObjects = new List<HitObject>();

    /// <summary>
    /// The objects in or near the current time, as FindVisibleRange leaves them.
    /// </summary>
    internal List<HitObject> cut = new List<HitObject>();

    /// <summary>
    /// The number of objects in cut.
    /// </summary>
    internal int VisibleObjectCount;

    /// <summary>
    /// The sprites of all hit objects and judgements.
    /// </summary>
    internal SpriteManager3 SpriteManager;

    internal HitObjectFactory HitFactory;

    /// <summary>
    /// The beatmap's events: breaks and storyboard.
    /// </summary>
    internal StoryboardController Events;

    /// <summary>
    /// Index in HitObjects of the object judged last; -1 before any.
    /// </summary>
    internal int currentHitObject = -1;

    /// <summary>
    /// The object judged last.
    /// </summary>
    internal HitObject _ho;

    /// <summary>
    /// Misses since the current combo started.
    /// </summary>
    internal int MissCount;

    /// <summary>
    /// Counts of objects passed and judged in this play; the play screen clears both on restart.
    /// </summary>
    internal int cuo;

    internal int cup;

    /// <summary>
    /// How long a judgement sprite shows, in ms.
    /// </summary>
    protected int JudgementDuration = 150;

    protected float drawHeight;

    protected float playfieldMiddle;

    protected float playfieldDistanceMultiplier;

    protected int hitHoldingTolerance;

    protected int hitTolerance;

    protected int hitHardTolerance;

    protected int dashTime;

    protected static Color DimmedWhite = new Color(191, 191, 191, 255);

    private bool loaded;

    internal BeatmapData()
    {
        SpriteManager = new SpriteManager3(false);
        HitFactory = CreateHitFactory();
    }

    /// <summary>
    /// The number of hit objects. It always follows HitObjects, so assigning it changes nothing.
    /// </summary>
    internal int HitObjectCount
    {
        get { return HitObjects.Count; }
        set { }
    }

    /// <summary>
    /// The factory that makes this mode's objects from the beatmap's lines.
    /// </summary>
    internal virtual HitObjectFactory CreateHitFactory()
    {
        return new DefaultRenderState(this);
    }

    protected virtual bool ShowsComboCounter
    {
        get { return true; }
    }

    protected virtual bool ShowsJudgementText
    {
        get { return true; }
    }

    protected virtual bool ShowsHitBurst
    {
        get { return true; }
    }

    protected virtual bool ShowsFooter
    {
        get { return true; }
    }

    protected virtual bool ShowsCounter
    {
        get { return true; }
    }

    protected virtual bool ShowsBackground
    {
        get { return true; }
    }

    #region Adding and removing

    /// <summary>
    /// Adds an object; with refresh, the list is sorted and combos and stacking are recomputed.
    /// </summary>
    internal void Add(HitObject hitObject, bool refresh = true)
    {
        AddObject(hitObject);
        if (refresh)
        {
            Sort(false);
            Refresh(true);
        }
        OnHitObjectsChanged();
    }

    /// <summary>
    /// Puts an object into the list (at its sorted place).
    /// </summary>
    internal virtual void AddObject(HitObject hitObject)
    {
        InsertHitObject(hitObject, false);
    }

    protected void InsertHitObject(HitObject hitObject, bool refresh)
    {
        int index = HitObjects.BinarySearch(hitObject);
        if (index < 0)
            index = ~index;
        else
        {
            // After the objects of the same time, so equal times keep their order of adding.
            while (index < HitObjects.Count && HitObjects[index].StartTime == hitObject.StartTime)
                index++;
        }
        HitObjects.Insert(index, hitObject);
        if (loaded)
            SpriteManager.AddSpriteList(hitObject.SpriteCollection);
        if (refresh)
            Refresh(true);
    }

    internal void RemoveHitObject(HitObject hitObject, bool refresh)
    {
        if (!HitObjects.Remove(hitObject))
            return;
        hitObject.IsRemoved = true;
        SpriteManager.RemoveSpriteList(hitObject.SpriteCollection);
        hitObject.DisposeElements();
        cut.Remove(hitObject);
        VisibleObjectCount = cut.Count;
        if (refresh)
            Refresh(true);
    }

    /// <summary>
    /// Removes an object lying over the given one, where the mode allows only one.
    /// </summary>
    internal virtual void RemoveDuplicate(HitObject hitObject)
    {
    }

    internal void Remove(HitObject[] hitObjects)
    {
        foreach (HitObject hitObject in hitObjects)
            RemoveHitObject(hitObject, false);
        Refresh(true);
        OnHitObjectsChanged();
    }

    /// <summary>
    /// Rebuilds the given objects' sprites after their kind or sounds changed.
    /// </summary>
    internal void RefreshObjects(HitObject[] hitObjects)
    {
        foreach (HitObject hitObject in hitObjects)
            RefreshObject(hitObject);
        Refresh(true);
    }

    internal void RefreshObject(HitObject hitObject)
    {
        SpriteManager.RemoveSpriteList(hitObject.SpriteCollection);
        hitObject.UpdateState();
        if (!hitObject.IsRemoved)
            SpriteManager.AddSpriteList(hitObject.SpriteCollection);
    }

    internal List<HitObject> CloneHitObjects()
    {
        List<HitObject> copy = new List<HitObject>(HitObjects.Count);
        foreach (HitObject hitObject in HitObjects)
            copy.Add(hitObject.Clone());
        return copy;
    }

    internal void ReplaceHitObjects(List<HitObject> hitObjects)
    {
        foreach (HitObject hitObject in HitObjects)
        {
            SpriteManager.RemoveSpriteList(hitObject.SpriteCollection);
            hitObject.DisposeElements();
        }
        HitObjects = new List<HitObject>(hitObjects.Count);
        foreach (HitObject hitObject in hitObjects)
            InsertHitObject(hitObject.Clone(), false);
        Refresh(true);
        OnHitObjectsChanged();
    }

    protected void OnHitObjectsChanged()
    {
        if (HitObjectsChanged != null)
            HitObjectsChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Adds a circle as the factory made it.
    /// </summary>
    protected virtual void ApplyHitObject(HitJudgementBase circle)
    {
        AddObject(circle);
    }

    protected virtual void ApplyHitObject(SliderObjectBase slider)
    {
        AddObject(slider);
    }

    protected virtual void ApplyHitObject(HoldObjectBase hold)
    {
        AddObject(hold);
    }

    #endregion

    #region Order, combos and stacking

    /// <summary>
    /// Sorts the objects by time; with refresh, combos and stacking follow.
    /// </summary>
    internal void Sort(bool refresh)
    {
        // A stable sort, so objects of equal time keep their order.
        List<HitObject> sorted = new List<HitObject>(HitObjects);
        for (int i = 1; i < sorted.Count; i++)
        {
            HitObject item = sorted[i];
            int j = i - 1;
            while (j >= 0 && sorted[j].StartTime > item.StartTime)
            {
                sorted[j + 1] = sorted[j];
                j--;
            }
            sorted[j + 1] = item;
        }
        HitObjects = sorted;
        if (refresh)
            Refresh(true);
    }

    /// <summary>
    /// Recomputes what follows from the order of the objects: combo numbers and colours, the
    /// last object of each combo and stacking.
    /// </summary>
    internal void Refresh(bool full = false)
    {
        ComputeCombos(0);
        if (full)
            ComputeStacking();
        foreach (HitObject hitObject in HitObjects)
            hitObject.UpdateState();
    }

    /// <summary>
    /// Recomputes combos from the object at the given index on.
    /// </summary>
    internal void cvw(int index)
    {
        ComputeCombos(Math.Max(0, index));
    }

    /// <summary>
    /// Whether a new combo at this object can take any of the combo colours. Only the first object
    /// can: any later new combo moves on from the colour before it, so that colour is not among its
    /// choices.
    /// </summary>
    internal bool UsesAllComboColours(HitObject hitObject)
    {
        return HitObjects.IndexOf(hitObject) <= 0;
    }

    private void ComputeCombos(int from)
    {
        List<Color> colours = ComboColours.Count > 0 ? ComboColours : DefaultComboColours;
        int colourIndex = 0;
        int comboNumber = 1;
        // Start from the combo state of the object before 'from', so a partial pass continues
        // the numbering.
        int start = 0;
        if (from > 0 && from < HitObjects.Count)
        {
            start = from;
            while (start > 0 && !HitObjects[start].NewCombo)
                start--;
            if (start > 0)
            {
                colourIndex = HitObjects[start - 1].ComboColourIndex;
                comboNumber = HitObjects[start - 1].ComboNumber + 1;
            }
        }
        for (int i = start; i < HitObjects.Count; i++)
        {
            HitObject hitObject = HitObjects[i];
            bool spinner = (hitObject.Type & HitObjectType.Spinner) > 0;
            bool previousSpinner = i > 0 && (HitObjects[i - 1].Type & HitObjectType.Spinner) > 0;
            // The first object, an object marked so and the first object after a spinner start
            // a new combo; a spinner shares the colour of its combo but draws no number.
            if (i == 0 || (hitObject.NewCombo && !spinner) || (previousSpinner && !spinner))
            {
                if (i > 0)
                    colourIndex = (colourIndex + 1 + hitObject.ComboOffset) % colours.Count;
                else
                    colourIndex = hitObject.ComboOffset % colours.Count;
                comboNumber = 1;
                if (i > 0)
                    HitObjects[i - 1].LastInCombo = true;
            }
            hitObject.LastInCombo = false;
            hitObject.ComboColourIndex = colourIndex;
            hitObject.ComboNumber = comboNumber;
            hitObject.ApplyColour(colours[colourIndex], true);
            if (!spinner)
                comboNumber++;
        }
        if (HitObjects.Count > 0)
            HitObjects[HitObjects.Count - 1].LastInCombo = true;
    }

    /// <summary>
    /// Objects that start close in time on (nearly) the same spot are shifted up and left, one
    /// step per object under them, so each stays visible.
    /// </summary>
    private void ComputeStacking()
    {
        int count = HitObjects.Count;
        if (count == 0)
            return;
        // Undo earlier stacking first.
        foreach (HitObject hitObject in HitObjects)
        {
            if (hitObject.StackCount != 0)
            {
                hitObject.TranslateTo(hitObject.Position + StackStep * hitObject.StackCount);
                hitObject.StackCount = 0;
            }
        }
        // Only the standard mode draws objects at their playfield positions.
        if (BeatmapLibrary.SelectedBeatmapEntry != null && BeatmapLibrary.SelectedBeatmapEntry.Mode != PlayModes.Osu)
            return;

        int stackTime = (int)(PreEmptTime * StackLeniency);
        for (int i = count - 1; i > 0; i--)
        {
            HitObject upper = HitObjects[i];
            if (upper.StackCount != 0 || (upper.Type & HitObjectType.Spinner) > 0)
                continue;
            for (int n = i - 1; n >= 0; n--)
            {
                HitObject lower = HitObjects[n];
                if ((lower.Type & HitObjectType.Spinner) > 0)
                    continue;
                if (upper.StartTime - lower.EndTime > stackTime)
                    break;
                // A slider's end under a later object pushes that object down and right
                // instead.
                if ((lower.Type & HitObjectType.Slider) > 0 && Vector2.Distance(lower.TailPosition, upper.Position) < StackDistance)
                {
                    int offset = upper.StackCount - lower.StackCount + 1;
                    for (int j = n + 1; j <= i; j++)
                    {
                        if (Vector2.Distance(lower.TailPosition, HitObjects[j].Position) < StackDistance)
                            HitObjects[j].StackCount -= offset;
                    }
                    break;
                }
                if (Vector2.Distance(lower.Position, upper.Position) < StackDistance)
                {
                    lower.StackCount = upper.StackCount + 1;
                    upper = lower;
                }
            }
        }
        foreach (HitObject hitObject in HitObjects)
        {
            if (hitObject.StackCount != 0)
                hitObject.TranslateTo(hitObject.Position - StackStep * hitObject.StackCount);
        }
    }

    /// <summary>
    /// Objects closer than this count as on the same spot for stacking.
    /// </summary>
    private const float StackDistance = 3f;

    private static Vector2 StackStep
    {
        get { return new Vector2(HitObjectRadius / 10f, HitObjectRadius / 10f); }
    }

    #endregion

    #region Lookups

    /// <summary>
    /// Index of the first object starting at or after the break's end.
    /// </summary>
    internal int IndexOfObjectAfter(BreakPeriod breakPeriod)
    {
        int index = HitObjects.BinarySearch(new PlaceholderHitObject(breakPeriod.EndTime));
        if (index < 0)
            index = ~index;
        while (index > 0 && HitObjects[index - 1].StartTime >= breakPeriod.EndTime)
            index--;
        return index;
    }

    /// <summary>
    /// Index of the last object that starts before the break; 0 when none does.
    /// </summary>
    internal int GetObjectIndex(BreakPeriod breakPeriod)
    {
        int index = HitObjects.BinarySearch(new PlaceholderHitObject(breakPeriod.StartTime));
        if (index < 0)
            index = ~index;
        while (index < HitObjects.Count && HitObjects[index].StartTime <= breakPeriod.StartTime)
            index++;
        return Math.Max(0, index - 1);
    }

    /// <summary>
    /// The visible object under the given screen point, the latest first; null if none within
    /// the radius (in playfield units).
    /// </summary>
    internal HitObject FindObjectAt(float x, float y, float radius)
    {
        Vector2 point = GameHost.ScreenToField(new Vector2(x, y));
        for (int i = HitObjects.Count - 1; i >= 0; i--)
        {
            HitObject hitObject = HitObjects[i];
            if (!hitObject.IsWithinDisplayWindow)
                continue;
            if (Vector2.Distance(hitObject.Position, point) <= radius)
                return hitObject;
        }
        return null;
    }

    /// <summary>
    /// The object whose head (or, with ends, also its end) is nearest the screen point, if
    /// within the radius.
    /// </summary>
    internal HitObject FindNearestObject(float x, float y, bool ends, float radius)
    {
        Vector2 point = GameHost.ScreenToField(new Vector2(x, y));
        HitObject nearest = null;
        float best = radius;
        foreach (HitObject hitObject in HitObjects)
        {
            if (!hitObject.IsWithinDisplayWindow)
                continue;
            float distance = Vector2.Distance(hitObject.Position, point);
            if (ends)
                distance = Math.Min(distance, Vector2.Distance(hitObject.TailPosition, point));
            if (distance <= best)
            {
                best = distance;
                nearest = hitObject;
            }
        }
        return nearest;
    }

    #endregion

    #region Per-frame update

    /// <summary>
    /// Before input is handled: finds the objects near the current time, updates them and picks
    /// the current object of the play screen.
    /// </summary>
    internal void UpdatePreHit()
    {
        FindVisibleRange();
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        HitObject current = null;
        HitObject next = null;
        for (int i = 0; i < VisibleObjectCount; i++)
        {
            HitObject hitObject = cut[i];
            UpdateVisibility(hitObject);
            bool lasting = IsLasting(hitObject);
            if (lasting && time >= hitObject.StartTime - PreEmptTime && time <= hitObject.EndTime + FadeOutTime)
                hitObject.UpdateState();
            if (hitObject.isHitFinished)
                continue;
            // A lasting object under way is the current one; otherwise the first one not judged.
            if (current == null && lasting && time >= hitObject.StartTime && time <= hitObject.EndTime)
                current = hitObject;
            if (next == null)
                next = hitObject;
        }
        if (current == null)
            current = next;
        if (GameplayComponent.Instance != null && GameplayComponent.Instance.Beatmap == this)
            GameplayComponent.Instance.BeatmapState = current;
    }

    /// <summary>
    /// After input is handled: judges the objects whose time has passed and quiets sliding
    /// sounds with no slider under them.
    /// </summary>
    internal void UpdatePostHit()
    {
        UpdateHitObjects();
        PauseChannelsWhenIdle();
    }

    /// <summary>
    /// Sets cut to the objects from just before now (pre-empt and 20 ms) to the first object
    /// more than 200 ms ahead.
    /// </summary>
    internal virtual void FindVisibleRange()
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        int count = HitObjects.Count;
        // Long objects stay in range until they end, so the search starts from the earliest
        // object not yet ended.
        int first = 0;
        while (first < count && HitObjects[first].EndTime < time - PreEmptTime - 20 && HitObjects[first].isHitFinished)
            first++;
        if (first == count)
        {
            cut.Clear();
            VisibleObjectCount = 0;
            return;
        }
        int last = first;
        for (; last < count - 1; last++)
        {
            if (HitObjects[last].StartTime > time + PreEmptTime + 200)
                break;
        }
        cut = HitObjects.GetRange(first, last - first + 1);
        VisibleObjectCount = cut.Count;
    }

    /// <summary>
    /// Judges objects that can no longer be hit: a circle once its 50 window has passed, a long
    /// object at its end.
    /// </summary>
    internal virtual void UpdateHitObjects()
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        for (int i = 0; i < VisibleObjectCount; i++)
        {
            HitObject hitObject = cut[i];
            if (hitObject.isHitFinished)
                continue;
            int limit = IsLasting(hitObject) ? hitObject.EndTime : hitObject.EndTime + HitWindow50;
            if (time > limit)
            {
                cuo++;
                ProcessHitResult(hitObject);
            }
        }
    }

    /// <summary>
    /// Sliders, spinners and holds: objects that last rather than being hit at one time.
    /// </summary>
    private static bool IsLasting(HitObject hitObject)
    {
        return hitObject.IsLongObject || hitObject.EndTime > hitObject.StartTime;
    }

    /// <summary>
    /// Per-object update of the objects in range, before judging.
    /// </summary>
    protected virtual void UpdateVisibility(HitObject hitObject)
    {
    }

    /// <summary>
    /// Pauses the slider sliding sounds when no slider is under way.
    /// </summary>
    internal virtual void PauseChannelsWhenIdle()
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        for (int i = 0; i < VisibleObjectCount; i++)
        {
            HitObject hitObject = cut[i];
            if ((hitObject.Type & HitObjectType.Slider) > 0 && !hitObject.isHitFinished && time >= hitObject.StartTime && time <= hitObject.EndTime)
                return;
        }
        foreach (HitObject hitObject in cut)
            hitObject.PauseSounds();
    }

    /// <summary>
    /// Judges the object, counts misses in the combo and shows the result.
    /// </summary>
    internal virtual HitResult ProcessHitResult(HitObject hitObject)
    {
        _ho = hitObject;
        HitResult result = hitObject.EvaluateHit();
        hitObject.isHitFinished = true;
        int index = HitObjects.BinarySearch(hitObject);
        currentHitObject = index < 0 ? ~index : index;
        if (result == HitResult.Ignore)
            return result;
        if (result < HitResult.Ignore)
            MissCount++;
        if (currentHitObject >= HitObjects.Count - 1 || HitObjects[currentHitObject + 1].NewCombo)
            MissCount = 0;
        showResult(result, string.Empty, hitObject);
        return result;
    }

    /// <summary>
    /// Hands a judgement to the play screen's rules (score, combo, health) and shows it on the
    /// playfield.
    /// </summary>
    internal void showResult(HitResult result, string text, HitObject hitObject)
    {
        cup++;
        if (GameplayComponent.Instance != null && GameplayComponent.Instance.Health != null && GameplayComponent.Instance.Beatmap == this)
            GameplayComponent.Instance.Health.ApplyJudgement(result, hitObject);
        if (!ShowsJudgementText || result == HitResult.Ignore)
            return;
        HitResult baseResult = result > 0 ? (HitResult)((int)result & 0xFFFF) : result;
        string name;
        switch (baseResult)
        {
            case HitResult.Hit300:
            case HitResult.Hit300g:
            case HitResult.Hit300k:
            case HitResult.Hit300m:
                // A plain 300 shows nothing; a combo-closing one shows its grade.
                if (baseResult == HitResult.Hit300)
                    return;
                name = baseResult == HitResult.Hit300g ? "hit300g" : "hit300k";
                break;
            case HitResult.Hit100:
            case HitResult.Hit100k:
            case HitResult.Hit100m:
                name = baseResult == HitResult.Hit100k ? "hit100k" : "hit100";
                break;
            case HitResult.Hit50:
            case HitResult.Hit50m:
                name = "hit50";
                break;
            case HitResult.Miss:
                name = "hit0";
                break;
            default:
                return;
        }
        SkinTexture[] textures = LoadSampleSets(name);
        if (textures == null || textures.Length == 0)
            return;
        AnimatedSprite2 sprite = new AnimatedSprite2(textures[0], FieldType.Gamefield512x384, Anchor.Centre, RestartTarget.Audio, hitObject.EndPosition, SpriteManager3.ComputeHighTint(hitObject.EndTime), false, Color.White);
        InitializeSprite(sprite);
        if (result > 0)
            ApplyHitTransforms(sprite, ShowsHitBurst);
        else
            ApplyEntranceTransforms(sprite);
        SpriteManager.AddSprite(sprite);
    }

    /// <summary>
    /// The frames of a judgement's art.
    /// </summary>
    protected virtual SkinTexture[] LoadSampleSets(string name)
    {
        return SkinManager.LoadAnimation(name);
    }

    protected virtual void InitializeSprite(AnimatedSprite2 sprite)
    {
    }

    /// <summary>
    /// Animates a miss: it drops in and fades.
    /// </summary>
    protected virtual void ApplyEntranceTransforms(AnimatedSprite2 sprite)
    {
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        sprite.transformations.Add(new Transformation(sprite.Position, sprite.Position + new Vector2(0, 20), now, now + JudgementDuration * 4, FadeDirection.In));
        sprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, now + JudgementDuration * 2, now + JudgementDuration * 4));
    }

    /// <summary>
    /// Animates a hit: it pops (when burst) and fades.
    /// </summary>
    protected virtual void ApplyHitTransforms(AnimatedSprite2 sprite, bool burst = true)
    {
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        if (burst)
            sprite.transformations.Add(new Transformation(TransformationType.Scale, 0.6f, 1.1f, now, now + JudgementDuration / 2));
        sprite.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, now, now + JudgementDuration / 3));
        sprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, now + JudgementDuration * 2, now + JudgementDuration * 3));
    }

    /// <summary>
    /// Per-play state cleared on restart.
    /// </summary>
    protected virtual void ResetState()
    {
        MissCount = 0;
        currentHitObject = -1;
        _ho = null;
        cuo = 0;
        cup = 0;
    }

    /// <summary>
    /// Mode-specific objects laid out once all hit objects are in (bar lines, scroll positions).
    /// </summary>
    protected virtual void LayoutBars()
    {
    }

    protected virtual void LoadComponents()
    {
    }

    #endregion

    #region Drawing and lifetime

    /// <summary>
    /// Puts every object's sprites into the sprite manager for play.
    /// </summary>
    internal void cvy()
    {
        foreach (HitObject hitObject in HitObjects)
        {
            SpriteManager.RemoveSpriteList(hitObject.SpriteCollection);
            SpriteManager.AddSpriteList(hitObject.SpriteCollection);
        }
    }

    /// <summary>
    /// Rebuilds every object's sprites (after the skin changed).
    /// </summary>
    internal void RefreshAllObjects()
    {
        foreach (HitObject hitObject in HitObjects)
            RefreshObject(hitObject);
    }

    /// <summary>
    /// Drops objects that fall outside the song (negative times or overlapping duplicates) and
    /// recomputes the rest.
    /// </summary>
    internal void RemoveInvalidObjects()
    {
        List<HitObject> remove = new List<HitObject>();
        for (int i = 0; i < HitObjects.Count; i++)
        {
            HitObject hitObject = HitObjects[i];
            if (hitObject.StartTime < 0 || (i > 0 && HitObjects[i - 1].StartTime == hitObject.StartTime && HitObjects[i - 1].Position == hitObject.Position))
                remove.Add(hitObject);
        }
        Remove(remove.ToArray());
    }

    internal void Draw()
    {
        for (int i = 0; i < VisibleObjectCount; i++)
        {
            HitObject hitObject = cut[i];
            if ((hitObject.Type & HitObjectType.Slider) > 0 && hitObject.IsWithinDisplayWindow)
                hitObject.RenderBody();
        }
        SpriteManager.DrawSprites();
    }

    internal void Unload()
    {
        LoadedInstances.Remove(this);
        // The objects' editor elements (selection, labels) exist only in the editor.
        if (GameHost.CurrentMode == GameMode.Edit)
            foreach (HitObject hitObject in HitObjects)
                hitObject.DisposeElements();
        HitObjects.Clear();
        cut.Clear();
        VisibleObjectCount = 0;
        loaded = false;
    }

    internal virtual void Dispose()
    {
        Unload();
        if (Events != null)
            ((IDisposable)Events).Dispose();
        if (SpriteManager != null)
            SpriteManager.Dispose();
    }

    void IDisposable.Dispose()
    {
        Dispose();
    }

    #endregion
}
