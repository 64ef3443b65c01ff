/*
 * Keeps a beatmap's storyboard. Elements are registered into a flat list, into per-layer, break,
 * video and sample lists, and into one of two sprite layers. The lower layer holds the background
 * colour, the background image, the video and background-layer sprites. The upper layer holds the
 * other layers and the letterbox bars. Update works out whether play is in a break or outside the
 * hit objects, flips the fail and pass layers when GameplayComponent.HasStarted changes, steps the
 * layers' opacity, keeps videos in step with the audio clock, and loads elements ahead of time
 * through ProcessEvents. Many fields are static and shared through Instance, which the constructor
 * sets and Dispose clears. ClearElements must have run before anything is registered; the
 * constructor does this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using osu_common.Helpers;
using System.IO;
using System.Runtime.CompilerServices;
using PlayModes = osu_common.PlayModes;
using SkinSource = osu_common.SkinSource;
using StoryLayer = osu.GameplayElements.Events.StoryLayer;

partial class StoryboardController : System.IDisposable
{
    internal const int ReservedHeight = 30;

    /// <summary>
    /// The controller most recently constructed; static members such as StoryboardVisible reach the
    /// live element lists through it.
    /// </summary>
    internal static StoryboardController Instance;

    /// <summary>
    /// The colour last given to ColourSprite, kept by SetBackgroundColour.
    /// </summary>
    internal static Color CurrentColour;

    /// <summary>
    /// Full-field colour sprite drawn behind the background; UpdateVideos ties its opacity to the
    /// videos' opacity.
    /// </summary>
    internal static AnimatedSprite2 ColourSprite;

    /// <summary>
    /// Set when a background-layer element uses the same file as Background, so ReloadElements can
    /// hide the original.
    /// </summary>
    internal bool BackgroundReplaced;

    /// <summary>
    /// The element built from the beatmap's background image; it is persistent, so clearing and
    /// cloning pass over it.
    /// </summary>
    internal StoryboardObject Background;

    internal static BreakPeriod CurrentBreak;

    internal static bool WasPlaying;

    /// <summary>
    /// Grows by 0.0001 on each ComputeLayerDepth call, so every later depth within a layer's band
    /// is slightly larger.
    /// </summary>
    private static float depthCounter;

    /// <summary>
    /// Grows by 0.001 for each background or video loaded, so later ones get a larger draw depth.
    /// </summary>
    private float backgroundDepth;

    private readonly AnimatedSprite2 bottomLetterbox;

    private readonly AnimatedSprite2 topLetterbox;

    internal List<BreakPeriod> BreakPeriods;

    internal List<StoryboardObject> AllElements;

    internal List<StoryboardSample> Samples;

    private bool isFailing;

    private bool afterLastObject;

    internal SpriteManager3 ForegroundLayer;

    internal SpriteManager3 OverlayLayer;

    /// <summary>
    /// Indexed by (int)StoryLayer; holds only sprites and animations, in draw order.
    /// </summary>
    internal List<StoryboardObject>[] LayerElements;

    /// <summary>
    /// Samples per layer, indexed by (int)StoryLayer, so Update can add or remove a whole layer's
    /// sounds from the audio engine.
    /// </summary>
    internal List<StoryboardObject>[] LayerSamples;

    /// <summary>
    /// A true entry marks a layer whose elements are shown and added to the sprite layers.
    /// ClearElements starts every entry as true, and ToggleLayer flips it.
    /// </summary>
    internal bool[] LayerHidden;

    internal bool IsVideoSeeking;

    internal List<VideoElement> Videos;

    /// <summary>
    /// Latest end time and earliest start time over registered elements; both restart at 0, so
    /// MinStartTime only drops for negative start times.
    /// </summary>
    public int MaxEndTime;

    public int MinStartTime;

    private readonly BeatmapData beatmapData;

    /// <summary>
    /// Static guard that blocks non-forced ProcessEvents calls while an element load is running,
    /// including one on a background thread.
    /// </summary>
    private static bool isLoading;

    public bool HasLayerContent;

    internal static bool PendingVideoSeek;

    /// <summary>
    /// Position in AllElements of the next element that ProcessEvents will consider; it relies on
    /// SortElements having ordered the list.
    /// </summary>
    private int loadIndex;

    internal static bool StoryboardVisible
    {
        get { return storyboardVisible; }
        set
        {
            // Returns on an unchanged value, so the walk over every layer only runs on a real
            // change. Hiding clips every layered element, and showing unclips every one.
            if (value == storyboardVisible)
                return;
            storyboardVisible = value;

            if (Instance != null)
                foreach (List<StoryboardObject> layer in Instance.LayerElements)
                    layer.ForEach(e => e.Container.isClipped = !storyboardVisible);
        }
    }

    private bool isFirstFailToggle = true;
    private bool beforeFirstObject = true;
    private float backgroundOpacity = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal StoryboardController(BeatmapData beatmapData)
    {
        // Set first so static members used during construction and ClearElements see this
        // controller.
        Instance = this;
        this.beatmapData = beatmapData;

        CurrentColour = new Color(163, 162, 255);
        ColourSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1565041336), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, Vector2.Zero, 0, true, CurrentColour, "sb/ranking-clear-passing");

        // Letterbox bars are transparent black strips, each an eighth of the window tall. For a
        // 768-pixel window each bar is 96 pixels high: one at the top and one starting at 87.5% of
        // the base height.
        topLetterbox = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardNoScale, Anchor.TopLeft, RestartTarget.Game, new Vector2(0, 0), 0.9f, true, Color.TransparentBlack);
        topLetterbox.isCulledOnScreen = true;
        topLetterbox.Scale = new Vector2(GameHost.WindowWidth, GameHost.WindowHeight * 0.125f);

        bottomLetterbox = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardNoScale, Anchor.TopLeft, RestartTarget.Game, new Vector2(0, (float)(GameHost.BaseHeight * .875)), 0.9f, true, Color.TransparentBlack);
        bottomLetterbox.isCulledOnScreen = true;
        bottomLetterbox.Scale = new Vector2(GameHost.WindowWidth, GameHost.WindowHeight * 0.125f);

        // First call: AllElements is still null, so this creates the lists and both sprite layers.
        ClearElements();
    }

    /// <summary>
    /// Collects the elements with a container from every layer whose LayerHidden entry is true,
    /// which is the state marking a shown layer.
    /// </summary>
    public List<StoryboardObject> VisibleElements
    {
        get
        {
            List<StoryboardObject> visibleLayers = new List<StoryboardObject>();

            for (int i = 0; i < LayerHidden.Length; i++)
            {
                if (LayerHidden[i])
                    visibleLayers.AddRange(LayerElements[i].FindAll(e => e.Container != null));
            }

            return visibleLayers;
        }
    }

    internal static void SetBackgroundColour(Color colour)
    {
        // Replaces the sprite's first transformation with a constant one from time 0, so only one
        // colour transformation is kept.
        if (ColourSprite.transformations.Count > 0)
            ColourSprite.transformations.RemoveAt(0);
        ColourSprite.transformations.Add(new Transformation(colour, colour, 0, 0));
        StoryboardController.CurrentColour = colour;
    }

    internal void RegisterElement(StoryboardObject element)
    {
        // The element is added to AllElements whatever its layer. It only reaches a sprite layer
        // when it has a container, its layer is shown, and that sprite layer is not processing its
        // queue.
        if (element.EndTime > this.MaxEndTime)
            this.MaxEndTime = element.EndTime;

        if (element.StartTime < this.MinStartTime)
            this.MinStartTime = element.StartTime;

        AllElements.Add(element);

        if (element.Container != null && LayerHidden[(int)element.Layer])
        {
            HasLayerContent = true;

            // A new element is hidden at once while the whole storyboard is hidden, matching what
            // the StoryboardVisible setter did to existing ones.
            if (!storyboardVisible)
                element.Container.isClipped = true;

            if (element.Layer == StoryLayer.Background)
            {
                // A background-layer element that uses the same file as the loaded background
                // replaces it. In Edit mode the old background is only clipped, so it can be
                // brought back. Elsewhere it is removed and its container disposed, with
                // ownsTexture cleared first.
                if (Background != null && element.FilePath == Background.FilePath)
                {
                    BackgroundReplaced = true;
                    if (GameHost.CurrentMode == GameMode.Edit)
                    {
                        if (Background.Container != null)
                            Background.Container.isClipped = true;
                    }
                    else
                    {
                        RemoveElement(Background);
                        Background.Container.ownsTexture = false;
                        Background.Container.Dispose();
                        Background = null;
                    }
                }

                if (!ForegroundLayer.ProcessQueue)
                    ForegroundLayer.AddSprite(element.Container);
            }
            else if (!OverlayLayer.ProcessQueue)
                OverlayLayer.AddSprite(element.Container);
        }

        switch (element.Kind)
        {
            case ElementKind.Break:
                // Re-sorted on each add so BreakPeriods stays in start order for Update and
                // ProcessEvents.
                BreakPeriods.Add((BreakPeriod)element);
                BreakPeriods.Sort();
                break;
            case ElementKind.Video:
                Videos.Add((VideoElement)element.Container);
                break;
            case ElementKind.Sample:
                // A sample goes into three lists: its layer's samples, the audio engine's
                // storyboard samples and Samples. ClearElements and Dispose undo all of them.
                LayerSamples[(int)element.Layer].Add(element);
                StoryboardSample ev = (StoryboardSample)element;
                AudioEngine.StoryboardSamples.Add(ev.SampleSource);
                Samples.Add(ev);
                break;
            case ElementKind.Sprite:
            case ElementKind.Animation:
                LayerElements[(int)element.Layer].Add(element);
                break;
        }
    }

    public void InsertElement(StoryboardObject element, StoryLayer layer, int index)
    {
        // Places an element at a given position in a layer and keeps draw depths increasing along
        // the list.
        if (element.EndTime > this.MaxEndTime)
            this.MaxEndTime = element.EndTime;

        if (element.StartTime < this.MinStartTime)
            this.MinStartTime = element.StartTime;

        element.Layer = layer;
        int layerIndex = (int)layer;
        AllElements.Add(element);
        // An index past the end appends; otherwise the element is inserted before the one now at
        // that index.
        if (index > LayerElements[layerIndex].Count - 1)
            LayerElements[layerIndex].Add(element);
        else
        {
            LayerElements[layerIndex].Insert(index, element);
        }

        int count = LayerElements[layerIndex].Count;

        // Each element from the index onward takes the next one's depth, and the last gets a fresh
        // one. Inserting X at 0 into [A 0.61, B 0.62] gives X 0.61, A 0.62, and B a new depth
        // above both.
        for (int i = index; i < count - 1; i++)
            LayerElements[layerIndex][i].Container.DrawDepth = LayerElements[layerIndex][i + 1].Container.DrawDepth;

        LayerElements[layerIndex][count - 1].Container.DrawDepth = ComputeLayerDepth(element.Layer);

        if (element.Container != null)
        {
            if (layer == StoryLayer.Background)
            {
                // Sprites are re-sorted straight away so the new depths take effect.
                ForegroundLayer.AddSprite(element.Container);
                ForegroundLayer.SortSprites();
            }
            else
            {
                OverlayLayer.AddSprite(element.Container);
                OverlayLayer.SortSprites();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal StoryboardObject LoadStoryboardElement(string path, int time)
    {
        // Raised before loading, so each background or video gets a new, larger depth even when
        // its load fails.
        backgroundDepth += 0.001f;
        try
        {
            // Images become the persistent background and videos become a video element. Any other
            // extension throws, and the outer catch turns that into the generic error notification
            // and a null result.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".jpg":
                case ".png":
                case ".jpeg":
                    {
                        SkinTexture texture = SkinManager.LoadTexture(path, SkinSource.Beatmap);
                        AnimatedSprite2 sprite = null;
                        Vector2 size = new Vector2(GameHost.BaseWidth / 2, GameHost.BaseHeight / 2);
                        // In Play mode outside test mode, a missing texture marks the beatmap's
                        // background as not loaded and no sprite is built.
                        if (texture == null && GameHost.CurrentMode == GameMode.Play && !GameHost.IsTestMode)
                            BeatmapLibrary.SelectedBeatmapEntry.BackgroundLoaded = false;
                        else
                            sprite = new AnimatedSprite2(texture, FieldType.Gamefield640x480, Anchor.Centre, RestartTarget.Audio, size);

                        // Spans from -100000 to the audio length converted to milliseconds, so the
                        // background covers the whole map.
                        StoryboardObject backgroundElement = new StoryboardSprite(sprite, path, -100000, 1000 * AudioEngine.AudioLength);

                        // Scales the texture to the base width. A 1280-pixel-wide image in a 640
                        // base width gets 0.5.
                        backgroundElement.Container.scaleValue = (float)GameHost.BaseWidth / backgroundElement.Container.textureWidth;
                        backgroundElement.Container.isFlipped = true;
                        backgroundElement.Container.DrawDepth = backgroundDepth;
                        backgroundElement.Kind = ElementKind.Background;
                        backgroundElement.zoomSpriteToWidescreen = true;

                        Background = backgroundElement;

                        // The plain colour sprite is dropped once an image background exists,
                        // unless the beatmap asks to keep it.
                        if (!BeatmapLibrary.SelectedBeatmapEntry.KeepBackgroundColour)
                            ForegroundLayer.RemoveSprite(ColourSprite);

                        AllElements.Add(backgroundElement);
                        // Persistent keeps it out of ClearElements, CloneElements and
                        // ReloadElements.
                        backgroundElement.Persistent = true;
                        if (backgroundElement.Container != null)
                            ForegroundLayer.InsertSprite(backgroundElement.Container);
                        return backgroundElement;
                    }
                #region Video/Sample
                case ".avi":
                case ".flv":
                case ".mp4":
                case ".wmv":
                    {
                        // Returns null at once when the beatmap has no such file, so no video
                        // element is made.
                        if (!BeatmapLibrary.SelectedBeatmapEntry.FileExists(path)) return null;
                        VideoElement video = null;
                        // A player is only built when videos are on, the touch-device flag is off,
                        // and the mode is not Edit unless ConfigManager.hch is set.
                        if (ConfigManager.ShowBackgroundVideo && (GameHost.CurrentMode != GameMode.Edit || ConfigManager.hch) && !ModFlags.TouchDevice)
                        {
                            try
                            {
                                video = new VideoElement(path, time);
                                // Scales the video to the base width in the same way as an image
                                // background.
                                video.scaleValue = (float)GameHost.BaseWidth / video.layoutWidth;

                                Videos.Add(video);
                            }
                            catch (Exception)
                            {
                                // A failed video load only notifies; the element below is still
                                // built, with a null video.
                                NotificationManager.ShowErrorNotification("Failed to load Storyboard Video!");
                            }
                        }
                        StoryboardObject videoElement = new StoryboardVideo(video, path, time);

                        if (video != null)
                        {
                            video.DrawDepth = backgroundDepth;
                            // Fades in over the first second from the start time and out over the
                            // last second before the video's end.
                            video.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0, 1f, time, time + 1000));
                            video.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0, video.EndTime - 1000, video.EndTime));

                            ForegroundLayer.InsertSprite(video);
                            videoElement.Container.DrawDepth = backgroundDepth;
                        }
                        videoElement.zoomSpriteToWidescreen = true;
                        AllElements.Add(videoElement);
                        return videoElement;
                    }
                #endregion
                default:
                    throw new Exception("Unknown event type.");
            }
        }
        catch (Exception)
        {
            NotificationManager.ShowErrorNotification("Failed to load Storyboard.");
        }
        return null;
    }

    internal void RemoveElement(StoryboardObject element)
    {
        // Returns early for unknown elements, so the same element can be removed more than once
        // without error.
        if (!AllElements.Contains(element)) return;

        AllElements.Remove(element);

        switch (element.Kind)
        {
            case ElementKind.Background:
            case ElementKind.Sprite:
            case ElementKind.Animation:
                {
                    // Removes the sprite from whichever sprite layer RegisterElement placed it in,
                    // chosen by its layer.
                    if (element.Layer == StoryLayer.Background)
                        ForegroundLayer.RemoveSprite(element.Container);
                    else
                        OverlayLayer.RemoveSprite(element.Container);

                    LayerElements[(int)element.Layer].Remove(element);
                    return;
                }
            case ElementKind.Break:
                {
                    BreakPeriods.Remove((BreakPeriod)element);
                    return;
                }
            case ElementKind.Video:
                {
                    Videos.Remove((VideoElement)element.Container);
                    return;
                }
            case ElementKind.Sample:
                {
                    // Only the Samples list is changed here; ClearElements also removes the sample
                    // from its layer list and from the audio engine.
                    Samples.Remove((StoryboardSample)element);
                    return;
                }
        }
    }

    internal void ResetForeground()
    {
        ForegroundLayer.DrawSprites();
    }

    internal void ResetOverlay()
    {
        OverlayLayer.DrawSprites();
    }

    internal void Update()
    {
        bool breakCurrent = false;

        // The else-if means at most one of the two flags changes per call. beforeFirstObject
        // clears once the clock passes the first object's start minus PreEmptTime. afterLastObject
        // is set once the clock passes the last object's end.
        if (beatmapData.HitObjectCount > 0)
        {
            if (beforeFirstObject && Clock<int>.Read(AudioEngine.CurrentTime) > beatmapData.HitObjects[0].StartTime - BeatmapData.PreEmptTime)
                beforeFirstObject = false;
            else if (!afterLastObject && Clock<int>.Read(AudioEngine.CurrentTime) > beatmapData.HitObjects[beatmapData.HitObjectCount - 1].EndTime)
                afterLastObject = true;
        }
        else
        {
            beforeFirstObject = true;
            afterLastObject = false;
        }

        // In Play mode, time before the first object or after the last counts as a break.
        if (GameHost.CurrentMode == GameMode.Play && (beforeFirstObject || afterLastObject))
            breakCurrent = true;

        for (int i = 0; i < BreakPeriods.Count; i++)
        {
            BreakPeriod breakPeriod = BreakPeriods[i];

            // Break bounds are inclusive. The first matching break becomes CurrentBreak.
            if (Clock<int>.Read(AudioEngine.CurrentTime) >= breakPeriod.StartTime && Clock<int>.Read(AudioEngine.CurrentTime) <= breakPeriod.EndTime)
            {
                breakCurrent = true;
                CurrentBreak = breakPeriod;
                break;
            }
        }

        // Runs only when GameplayComponent.HasStarted differs from the value stored in isFailing.
        // It raises PlayStarted or PlayPaused, then flips the fail layer and its samples.
        if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.HasStarted != isFailing)
        {
            isFailing = GameplayComponent.HasStarted;
            if (isFailing)
            {
                InvokePlayStarted();
            }
            else
            {
                InvokePlayPaused();
            }

            for (int i = 0; i < LayerElements[(int)StoryLayer.Fail].Count; i++)
            {
                StoryboardObject element = LayerElements[(int)StoryLayer.Fail][i];
                // Fail-layer sprites are clipped, and their samples removed from the audio engine,
                // while isFailing is true. They are shown and audible while it is false.
                element.Container.isClipped = isFailing;
            }

            for (int i = 0; i < LayerSamples[(int)StoryLayer.Fail].Count; i++)
            {
                StoryboardObject element = LayerSamples[(int)StoryLayer.Fail][i];
                if (isFailing)
                    AudioEngine.StoryboardSamples.Remove(((StoryboardSample)element).SampleSource);
                else
                    AudioEngine.StoryboardSamples.Add(((StoryboardSample)element).SampleSource);
            }

            // On the first change since ClearElements the pass layer stays as registered. Later
            // changes set it opposite to the fail layer.
            if (!isFirstFailToggle)
            {
                for (int i = 0; i < LayerElements[(int)StoryLayer.Pass].Count; i++)
                {
                    StoryboardObject element = LayerElements[(int)StoryLayer.Pass][i];
                    element.Container.isClipped = !isFailing;
                }

                for (int i = 0; i < LayerSamples[(int)StoryLayer.Pass].Count; i++)
                {
                    StoryboardObject element = LayerSamples[(int)StoryLayer.Pass][i];
                    if (isFailing)
                        AudioEngine.StoryboardSamples.Add(((StoryboardSample)element).SampleSource);
                    else
                        AudioEngine.StoryboardSamples.Remove(((StoryboardSample)element).SampleSource);
                }
            }

            isFirstFailToggle = false;
        }

        // Clears queued messages only when Play mode leaves a break, from true to false.
        if (GameHost.CurrentMode == GameMode.Play && breakCurrent != WasPlaying && !breakCurrent)
            NotificationManager.QueueClearMessage();

        WasPlaying = breakCurrent;

        if (!breakCurrent)
            CurrentBreak = null;

        // UpdateDim reads WasPlaying, so it must run after the assignment above.
        UpdateDim();
        UpdateVideos();

        if (GameHost.IsActive2 && StoryboardVisible)
            ProcessEvents(false);
    }

    private void UpdateVideos()
    {
        IsVideoSeeking = false;

        for (int i = 0; i < this.Videos.Count; i++)
        {
            VideoElement video = this.Videos[i];
            // Each video overwrites the value, so the last video in the list decides the
            // background opacity. With no videos the previous value stays.
            this.backgroundOpacity = 1 - video.Opacity;
            video.bzl();
            double d = Math.Abs(video.bzh.hrx - (Clock<int>.Read(AudioEngine.CurrentTime) - video.StartTime));

            // The drift allowed before seeking is 250 ms scaled by AudioEngine.PlaybackRate as a
            // percentage: 100 gives 250 ms, 150 gives 375 ms.
            if (d > 250 * AudioEngine.PlaybackRate / 100f)
            {
                // The pending-seek flag goes only to the first video whose drift passes the
                // threshold, because it is cleared right after.
                video.bzm(PendingVideoSeek);
                PendingVideoSeek = false;
            }
        }

        // The colour sprite and background image only change when the opacity really changed.
        if (this.backgroundOpacity != ColourSprite.Opacity)
        {
            ColourSprite.Opacity = this.backgroundOpacity;
            if (this.Background != null)
                Background.Container.Opacity = this.backgroundOpacity;
        }
    }

    internal void ApproachTargetScroll(float amount = 1)
    {
        // Moves currentDim toward MinDim by the given fraction, rounded up. From 20 with MinDim 0,
        // an amount of 0.5 gives 10, and 1 or more jumps straight to MinDim.
        currentDim -= (int)Math.Ceiling((currentDim - MinDim) * Math.Min(1f, amount));
    }

    private static int MinDim
    {
        // With the default ViewportHeight of 30 this is 0. A height of 50 gives 20.
        get { return Math.Max(0, ViewportHeight - 30); }
    }

    private static int MaxDim
    {
        // At least MinDim and at most 90. Height 30 gives 30, and height 120 gives 90 (MinDim 90,
        // capped at 90).
        get { return Math.Max(MinDim, Math.Min(90, ViewportHeight)); }
    }

    internal static int ViewportHeight = 30;

    private static int currentDim = 0;

    private void UpdateDim()
    {
        // The dim is frozen in Taiko play and while the game is inactive.
        if ((GameHost.CurrentMode == GameMode.Play && GameplayComponent.PlayMode2 == PlayModes.Taiko) || !GameHost.IsActive2)
            return;

        // Outside a break the dim falls 4 per call while above MaxDim + 4 and rises 1 per call
        // while below MaxDim. Inside a break it moves 1 per call toward MinDim.
        if (currentDim > MaxDim + 4)
        {
            currentDim -= 4;
        }
        else if (!WasPlaying && currentDim < MaxDim)
        {
            currentDim++;

            // The top bar's Lifetime is used as a 0/1 flag for whether the letterbox is shown.
            // Bars fade out when play resumes and fade in during a mid-map break, only in Play
            // mode with skin sprites on.
            if (GameHost.CurrentMode == GameMode.Play && topLetterbox.Lifetime == 1 && BeatmapLibrary.SelectedBeatmapEntry.UseSkinSprites)
            {
                topLetterbox.FadeOut(200);
                bottomLetterbox.FadeOut(200);
            }
            topLetterbox.Lifetime = 0;
        }
        else if (WasPlaying)
        {
            if (currentDim != MinDim || topLetterbox.Lifetime == 0)
            {
                if (currentDim > MinDim)
                    currentDim--;
                else
                    currentDim++;

                if (GameHost.CurrentMode == GameMode.Play && topLetterbox.Lifetime == 0 && !afterLastObject && !beforeFirstObject && BeatmapLibrary.SelectedBeatmapEntry.UseSkinSprites)
                {
                    topLetterbox.FadeIn(200);
                    bottomLetterbox.FadeIn(200);
                }
                topLetterbox.Lifetime = 1;
            }
        }

        // currentDim is a percentage, so 30 gives both sprite layers an opacity of 0.3.
        ForegroundLayer.CurrentOpacity = currentDim / 100f;
        OverlayLayer.CurrentOpacity = currentDim / 100f;
    }

    internal void SortElements()
    {
        // AllElements keeps its order in Edit mode. Elsewhere it is sorted so ProcessEvents can
        // load elements front to back.
        if (GameHost.CurrentMode != GameMode.Edit)
            AllElements.Sort();

        BreakPeriods.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
    }

    internal static float ComputeLayerDepth(StoryLayer layer)
    {
        // Each layer owns a band starting at 0.5 + 0.1 × its value. The third call for layer 2
        // returns 0.5 + 0.2 + 0.0003 = 0.7003.
        depthCounter += 0.0001f;
        return 0.5f + ((int)layer * 0.1f) + depthCounter;
    }

    internal void ToggleLayer(StoryLayer layer)
    {
        int layerNum = (int)layer;

        // A true entry marks a shown layer, so its elements are clipped before the flag turns
        // false. A false entry unclips them before the flag turns true.
        if (LayerHidden[layerNum])
        {
            foreach (StoryboardObject element in LayerElements[layerNum].FindAll(e => e.Container != null))
                element.Container.isClipped = true;
        }
        else
        {
            foreach (StoryboardObject element in LayerElements[layerNum].FindAll(u => u.Container != null))
                element.Container.isClipped = false;
        }

        LayerHidden[layerNum] = !LayerHidden[layerNum];
    }

    /// <summary>
    /// Copies every non-persistent element, leaving the background out.
    /// </summary>
    public List<StoryboardObject> CloneElements()
    {
        List<StoryboardObject> copy = new List<StoryboardObject>();
        foreach (StoryboardObject element in AllElements)
        {
            if (element.Persistent)
                continue;
            copy.Add(element.Clone());
        }
        return copy;
    }

    internal void ReloadElements(List<StoryboardObject> elements)
    {
        ClearElements();
        foreach (StoryboardObject element in elements)
        {
            // Each element is registered before its pending events are applied. Triggers on both
            // sprite layers are refreshed once all are in.
            if (element.Persistent)
                continue;
            RegisterElement(element);
            element.ApplyPendingEvents();
        }
        ForegroundLayer.Sprites.ForEach(h => h.RefreshTriggers());

        OverlayLayer.Sprites.ForEach(h => h.RefreshTriggers());
        // A background replaced by a storyboard element stays hidden unless the beatmap keeps it.
        if (BackgroundReplaced && Background != null && Background.Container != null && !BeatmapLibrary.SelectedBeatmapEntry.KeepReplacedBackground)
            Background.Container.isClipped = true;
    }

    public void ProcessEvents(bool force)
    {
        try
        {
            // Loading looks ahead to the end of the next break that starts after now. At 10000 ms
            // with a break from 15000 to 20000, anything starting by 20000 may load. In Edit mode,
            // in test mode, or with no later break, there is no limit.
            BreakPeriod breakEvent = BreakPeriods.Find(e => e.StartTime > Clock<int>.Read(AudioEngine.CurrentTime));
            int yieldBeforeTime = GameHost.CurrentMode != GameMode.Edit && !GameHost.IsTestMode && breakEvent != null ? breakEvent.EndTime : int.MaxValue;
            if (isLoading && !force) return;

            // A forced call sorts, then loads in order every element with a container that is
            // unclipped and whose first transformation starts within the limit. It stops at the
            // first element that does not qualify.
            if (force)
            {
                SortElements();
                isLoading = true;

                foreach (StoryboardObject element in AllElements)
                {
                    if (element.Container != null)
                    {
                        if (!element.Container.isClipped && (element.Container.transformations.Count == 0 || element.Container.transformations[0].StartTime <= yieldBeforeTime))
                        {
                            element.TryLoad();
                            loadIndex++;
                        }
                        else
                            break;
                    }
                }

                isLoading = false;
            }
            else if (loadIndex < AllElements.Count)
            {
                // An unforced call handles at most one element, at loadIndex. Elements with no
                // container or no transformations are skipped, and one starting after the limit
                // stays at the index until later.
                StoryboardObject element = AllElements[loadIndex];

                if (element.Container == null || element.Container.transformations.Count == 0)
                {
                    loadIndex++;
                    return;
                }

                if (element.StartTime <= yieldBeforeTime)
                {
                    if (!element.HasStarted)
                    {
                        isLoading = true;

                        // The load runs on a background thread, and isLoading blocks further
                        // unforced calls until it finishes. When RunInBackground returns false the
                        // flag is reset at once.
                        bool implicitSkip = GameHost.RunInBackground(delegate
                        {
                            try
                            {
                                element.TryLoad();
                            }
                            catch { }
                            isLoading = false;
                        });

                        if (!implicitSkip)
                            isLoading = false;
                    }

                    loadIndex++;
                }
            }

            // Forced loads advance loadIndex without resetting it first, so it is clamped to the
            // list size.
            loadIndex = Math.Min(loadIndex, AllElements.Count);
        }
        catch
        {
            // Only a forced call resets the guard on failure.
            if (force)
                isLoading = false;
        }
    }

    internal static event ItemHandler BeatmapLoaded;
    internal static event HitSoundHandler ReplayRequested;

    internal static event VoidDelegate PlayStarted;

    /// <summary>
    /// A hit sound played: the storyboard's hit-sound triggers hear it.
    /// </summary>
    internal static void InvokeHitSound(osu.GameplayElements.HitObjects.HitObjectSoundType soundType)
    {
        // Copying the delegate before the null check means an unsubscribe between check and call
        // cannot leave a null to invoke.
        HitSoundHandler copy = ReplayRequested;
        if (copy != null) copy(soundType);
    }

    /// <summary>
    /// An object was judged: the storyboard's hit triggers hear it.
    /// </summary>
    internal static void InvokeHitObjectHit(HitObject hitObject)
    {
        ItemHandler copy = BeatmapLoaded;
        if (copy != null) copy(hitObject);
    }

    private static void InvokePlayStarted()
    {
        VoidDelegate playStartedCopy = PlayStarted;
        if (playStartedCopy != null) playStartedCopy();
    }

    internal static event VoidDelegate PlayPaused;

    private static void InvokePlayPaused()
    {
        VoidDelegate playPausedCopy = PlayPaused;
        if (playPausedCopy != null) playPausedCopy();
    }

    public void ClearBreakPeriods()
    {
        // Iterates over a copy because RemoveElement removes from BreakPeriods.
        new List<BreakPeriod>(BreakPeriods).ForEach(RemoveElement);
    }

    private static bool storyboardVisible = true;

    /// <summary>
    /// Clears the storyboard for its elements to be registered (again). The first call creates the
    /// lists and the two layers: the background colour at the back of the lower one, the
    /// letterbox bars in the upper one. Later calls keep the persistent elements (background and
    /// video) and drop the rest.
    /// </summary>
    private void ClearElements()
    {
        int layerCount = Enum.GetValues(typeof(StoryLayer)).Length;
        if (AllElements == null)
        {
            AllElements = new List<StoryboardObject>();
            BreakPeriods = new List<BreakPeriod>();
            Samples = new List<StoryboardSample>();
            Videos = new List<VideoElement>();
            LayerElements = new List<StoryboardObject>[layerCount];
            LayerSamples = new List<StoryboardObject>[layerCount];
            LayerHidden = new bool[layerCount];
            for (int i = 0; i < layerCount; i++)
            {
                LayerElements[i] = new List<StoryboardObject>();
                LayerSamples[i] = new List<StoryboardObject>();
                // Every layer starts shown.
                LayerHidden[i] = true;
            }
            ForegroundLayer = new SpriteManager3(true);
            OverlayLayer = new SpriteManager3(true);
            // The colour sprite goes in first, at the back of the lower layer. The letterbox bars
            // go into the upper layer.
            ForegroundLayer.AddSprite(ColourSprite);
            OverlayLayer.AddSprite(topLetterbox);
            OverlayLayer.AddSprite(bottomLetterbox);
        }
        else
        {
            // Iterates over a copy because RemoveElement changes AllElements.
            foreach (StoryboardObject element in AllElements.ToArray())
            {
                if (element.Persistent)
                    continue;
                RemoveElement(element);
                if (element.Kind == ElementKind.Sample)
                {
                    LayerSamples[(int)element.Layer].Remove(element);
                    // Removes the sample from the two lists that RemoveElement leaves.
                    AudioEngine.StoryboardSamples.Remove(((StoryboardSample)element).SampleSource);
                }
            }
        }
        // Resets the time range, load position and fail state, so the next registration and the
        // first fail toggle start fresh.
        MaxEndTime = 0;
        MinStartTime = 0;
        HasLayerContent = false;
        loadIndex = 0;
        isFailing = false;
        isFirstFailToggle = true;
    }

    public void Dispose()
    {
        // Takes this storyboard's sounds back out of the audio engine and detaches every element's
        // events before disposing both sprite layers.
        foreach (StoryboardSample sample in Samples)
            AudioEngine.StoryboardSamples.Remove(sample.SampleSource);
        foreach (StoryboardObject element in AllElements)
            element.UnregisterEvents();
        ForegroundLayer.Dispose();
        OverlayLayer.Dispose();
        // Instance is only cleared if it still points here, so a newer controller is left in
        // place.
        if (Instance == this)
            Instance = null;
    }
}
