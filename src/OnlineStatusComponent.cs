/*
 * Builds a side panel of per-beatmap play options for the selected beatmap entry: a slider that
 * drives NoteSpeed and StoryboardController.ViewportHeight, plus legacy, storyboard and hit-sound
 * toggles. The constructor must call Initialize before RunChecks, because RunChecks writes to the
 * toggles that Initialize creates. Each handler writes its value back to SelectedBeatmapEntry and
 * sets dirty flags. Dispose reads those flags to copy the settings across the whole beatmap set,
 * reload storyboard or samples, and reset the global settings. Update slides the panel in or out
 * depending on the cursor's X position.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

internal class OnlineStatusComponent : GameComponent
{
    internal const int ActiveFrameLimit = 120;
    private const int sprites_position_x = 270;
    private const int slide_duration = 400;
    private const int starting_x = -118;
    private const int start_sections = 105;
    private readonly SpriteManager3 _column;
    private AnimatedSprite2 _mainSectionsHolder;
    private int _holdupHideTime;
    internal bool isCollapsed;
    private Slider _fps;
    private ToggleButton _legacyToggle;
    private ToggleButton _storyboardToggle;
    private ToggleButton _hitSoundToggle;
    private bool _storyboardChanged;
    private bool _hitSoundsChanged;
    private bool _changed;

    public OnlineStatusComponent(Game game) : base(game)
    {
        _column = new SpriteManager3(true);

        Initialize();

        RunChecks();
    }

    public bool CanSubmitScores
    {
        // Submission counts as allowed when the ranking value, cast to int, is below 8, or when
        // the entry is not submitted or pending.
        get { return (int)BeatmapLibrary.SelectedBeatmapEntry.Ranking < 8 || BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus == SubmissionStatus.NotSubmitted || BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus == SubmissionStatus.Pending; }
    }

    private void RunChecks()
    {
        bool canSubmit = CanSubmitScores;
        // The viewport height is capped at 90 when submission is allowed and at 50 otherwise. For
        // example, NoteSpeed 70 becomes 70 with submission allowed and 50 without it.
        StoryboardController.ViewportHeight = Math.Min(canSubmit ? 90 : 50, BeatmapLibrary.SelectedBeatmapEntry.NoteSpeed);

        // This groups as (!canSubmit && !EpilepsyWarning) || !IsLegacy. The toggle shows the
        // inverse of StoryboardVisible, matching the legacy handler, which sets StoryboardVisible
        // = !e.
        bool hidden = !canSubmit && !BeatmapLibrary.SelectedBeatmapEntry.EpilepsyWarning || !BeatmapLibrary.SelectedBeatmapEntry.IsLegacy;
        StoryboardController.StoryboardVisible = hidden;
        _legacyToggle.SetToggleState(!hidden);

        // Storyboard display and hit sounds are enabled only when submission is allowed and the
        // entry's own flag is set.
        bool storyboard = canSubmit && BeatmapLibrary.SelectedBeatmapEntry.ShowBreakStoryboard;
        SkinManager.ShowStoryboard = storyboard;
        _storyboardToggle.SetToggleState(storyboard);

        bool hitSounds = canSubmit && BeatmapLibrary.SelectedBeatmapEntry.IsHitSoundingEnabled;
        AudioEngine.HitSoundsEnabled = hitSounds;
        _hitSoundToggle.SetToggleState(hitSounds);
    }

    internal void UpdateRankedToggle()
    {
        // Because of &=, this can only switch the toggle off. It stays on only if it is forced or
        // the camera has layer content.
        _legacyToggle.IsOn &= _legacyToggle.Forced || GameplayComponent.Instance.Camera.HasLayerContent;
    }

    protected override void Dispose(bool disposing)
    {
        if (_changed)
        {
            // The four settings are copied to every beatmap that shares the selected entry's
            // BeatmapSetId, the selected entry included.
            BeatmapLibrary.Beatmaps.FindAll(d => d.BeatmapSetId == BeatmapLibrary.SelectedBeatmapEntry.BeatmapSetId).ForEach(d =>
            {
                d.IsHitSoundingEnabled = BeatmapLibrary.SelectedBeatmapEntry.IsHitSoundingEnabled;
                d.ShowBreakStoryboard = BeatmapLibrary.SelectedBeatmapEntry.ShowBreakStoryboard;
                d.IsLegacy = BeatmapLibrary.SelectedBeatmapEntry.IsLegacy;
                d.NoteSpeed = BeatmapLibrary.SelectedBeatmapEntry.NoteSpeed;
            });
        }

        _column.Dispose();
        _fps.Dispose();

        base.Dispose(disposing);

        if (_storyboardChanged)
        {
            // The storyboard reload and the sample reload below run only if the matching toggle
            // handler fired. They happen after base.Dispose.
            SkinManager.ReloadStoryboard();
            GameplayComponent.IsIntroShown = false;
        }

        if (_hitSoundsChanged)
        {
            AudioEngine.ReloadSamples();
        }

        // Whatever was chosen, the global settings go back to these defaults once the panel is
        // gone: storyboard visible, show-storyboard off, hit sounds off, viewport 30.
        StoryboardController.StoryboardVisible = true;
        SkinManager.ShowStoryboard = false;
        AudioEngine.HitSoundsEnabled = false;
        StoryboardController.ViewportHeight = 30;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Initialize()
    {
        // A white pixel scaled to 120 by 270 and tinted black at alpha 180 forms the panel
        // background. It starts at x -118, y 105.
        _mainSectionsHolder = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(starting_x, start_sections), 0.68f, true,
            new Color(0, 0, 0, 180));
        _mainSectionsHolder.isCulledOnScreen = true;
        _mainSectionsHolder.scaleValue = 1.6f;
        _mainSectionsHolder.Scale = new Vector2(120f, 270f);
        _column.AddSprite(_mainSectionsHolder);
        // z is the running Y coordinate for the panel rows. It starts at 105 and each row adds a
        // fixed step.
        var z = start_sections;

        var text = new TextSprite(Module1.rw<string>(1259454044), 14f, new Vector2(starting_x, z), new Vector2(120f, 20f), 0.99f, true, Color.LightBlue, true);
        text.LayoutMode = FieldType.StandardNoScale;
        text.TextShadow = true;
        _column.AddSprite(text);
        z += 9;

        text = new TextSprite(Module1.rx<string>(845601522), 12f, new Vector2(-68f, z), new Vector2(120f, 20f), 1f, true, Color.White, true);
        text.LayoutMode = FieldType.StandardNoScale;
        text.TextShadow = true;
        _column.AddSprite(text);
        z += 15;

        text = new TextSprite(Module1.rw<string>(256915393), 10f, new Vector2(-113f, z), new Vector2(120f, 20f), 1f, true, Color.White, true);
        text.LayoutMode = FieldType.StandardNoScale;
        text.TextShadow = true;
        text.TextBold = false;
        _column.AddSprite(text);

        var canSubmit = CanSubmitScores;

        z += 20;
        // The slider runs from 30 up to 90 when submission is allowed or to 50 otherwise, starting
        // at the entry's NoteSpeed.
        _fps = new Slider(_column, 30d, canSubmit ? 90 : 50, BeatmapLibrary.SelectedBeatmapEntry.NoteSpeed, new Vector2(-113f, z), 110);
        _fps.applyPadding = false;
        _fps.ValueChanged += _fps_OnSetValue;

        z += 15;
        // When submission is not allowed, the label gets an extra suffix and is drawn dark gray
        // instead of white.
        var fpsText = new TextSprite(Module1.sa<string>(708783689) + (!canSubmit ? Module1.rz<string>(1727514305) : string.Empty), 10f, new Vector2(-113f, z), new Vector2(120f, 20f), 1f, true, canSubmit ? Color.White : Color.DarkGray, true);
        fpsText.LayoutMode = FieldType.StandardNoScale;
        fpsText.TextShadow = true;
        fpsText.TextBold = false;
        _column.AddSprite(fpsText);

        z += 20;
        _legacyToggle = new ToggleButton(_column, Module1.sa<string>(899064336), 0.8f, new Vector2(-113f, z), 1f, false);
        // Here IsOn is assigned before the handler is subscribed. For the storyboard and hit-sound
        // toggles below, the order is reversed.
        _legacyToggle.IsOn = canSubmit || BeatmapLibrary.SelectedBeatmapEntry.EpilepsyWarning;
        _legacyToggle.ValueChanged += _legacyToggle_OnStateChange;

        z += 20;
        _storyboardToggle = new ToggleButton(_column, Module1.rz<string>(1502443997), 0.8f, new Vector2(-113f, z), 1f, false);
        _storyboardToggle.ValueChanged += _storyboardToggle_OnStateChange;
        _storyboardToggle.IsOn = canSubmit;

        z += 20;
        _hitSoundToggle = new ToggleButton(_column, Module1.sa<string>(1279625630), 0.8f, new Vector2(-113f, z), 1f, false);
        _hitSoundToggle.ValueChanged += _hitSoundToggle_OnStateChange;
        _hitSoundToggle.IsOn = canSubmit;

        _column.TimeShiftPending = false;
        base.Initialize();
    }

    private void _hitSoundToggle_OnStateChange(object sender, bool e)
    {
        BeatmapLibrary.SelectedBeatmapEntry.IsHitSoundingEnabled = e;
        // This flag makes Dispose reload audio samples, and _changed makes it copy the settings
        // across the beatmap set.
        _hitSoundsChanged = true;
        _changed = true;
        ShowChangeNotice();
    }

    private void _storyboardToggle_OnStateChange(object sender, bool e)
    {
        BeatmapLibrary.SelectedBeatmapEntry.ShowBreakStoryboard = e;
        _storyboardChanged = true;
        _changed = true;
        ShowChangeNotice();
    }

    private void _legacyToggle_OnStateChange(object sender, bool e)
    {
        // Unlike the other two toggles, this one shows no change notice and does not trigger a
        // reload in Dispose.
        BeatmapLibrary.SelectedBeatmapEntry.IsLegacy = e;
        StoryboardController.StoryboardVisible = !e;
        _changed = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void _fps_OnSetValue(object sender, EventArgs e)
    {
        // The slider value is truncated to int, then stored both globally and on the selected
        // entry.
        StoryboardController.ViewportHeight = (int) _fps.currentValue;
        BeatmapLibrary.SelectedBeatmapEntry.NoteSpeed = StoryboardController.ViewportHeight;
        _changed = true;
        // The label is built from the current value, a separator string, the slider maximum and a
        // suffix string.
        _fps.knobSprite.assetName = StoryboardController.ViewportHeight.ToString() + Module1.ry<string>(-109238723) + _fps.maxValue.ToString() + Module1.sa<string>(2056290084);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowChangeNotice()
    {
        NotificationManager.ShowMessage(Module1.ry<string>(1483092272), 1000);
    }

    internal void CollapseDelayed()
    {
        Collapse(false);
    }

    internal void Collapse(bool extended)
    {
        // Initial offsets are captured only on the first call, while _holdupHideTime is still 0,
        // and only for text sprites with no attached Sprite.
        if (_holdupHideTime == 0)
            _column.Sprites.ForEach(find =>
            {
                if (find is TextSprite && find.Sprite == null)
                    find.GetInitialOffset();
            });

        _holdupHideTime = GameHost.Time;
        if (extended)
            _holdupHideTime += 2000;
        // When already collapsed, only the timestamp is refreshed and no new movement starts.
        if (isCollapsed)
            return;
        // Every sprite eases 118 px right of its initial X over 400 ms. The background, for
        // example, moves from -118 to 0.
        _column.Sprites.ForEach(find => find.MoveToWithEasing(new Vector2(find.InitialPosition.X + 120f - 2f, find.InitialPosition.Y), slide_duration, FadeDirection.In));

        isCollapsed = true;
    }

    internal void Expand()
    {
        // Expansion waits until slide_duration has passed since the last Collapse timestamp, so a
        // slide that is still running is not reversed.
        if (!isCollapsed || _holdupHideTime + slide_duration > GameHost.Time) return;
        _column.Sprites.ForEach(find => find.MoveToWithEasing(new Vector2(find.InitialPosition.X, find.InitialPosition.Y), slide_duration, FadeDirection.In));

        _fps.StopTracking();
        isCollapsed = false;
    }

    internal void UpdatePanelPosition()
    {
        // Drawing is skipped only when the panel is expanded and the background has returned
        // exactly to its initial position.
        if (!isCollapsed && _mainSectionsHolder.Position == _mainSectionsHolder.InitialPosition)
            return;

        // The background height works out to 270, or 350 in OnlineSelection mode, once the 20
        // below is added back.
        float height = sprites_position_x + (GameHost.CurrentMode == GameMode.OnlineSelection ? 80 : 0) - 20;

        _mainSectionsHolder.Scale.Y = height + 20;
        _column.DrawSprites();
        // Combo layer alpha falls as the panel moves: 1 at offset 0 and about 0.017 at the full
        // 118 px offset.
        GameplayComponent.Instance.ComboLayer2.Alpha = (1 - (_mainSectionsHolder.Position.X - _mainSectionsHolder.InitialPosition.X) / 120f);
    }

    public override void Update()
    {
        // The edge zone is 120 px wide while collapsed but only 2 px otherwise. The panel
        // therefore opens only at the screen edge, yet stays open while the cursor is anywhere in
        // its width.
        bool nearEdge = InputManager.CursorPosition.X < (isCollapsed ? ActiveFrameLimit : 2);
        // Near the edge with none of these conditions true, neither branch runs and the panel
        // keeps its state.
        if ((GameplayComponent.IsAudioReset || InputState.TextInputActive || StoryboardController.WasPlaying && StoryboardController.CurrentBreak == null) && nearEdge)
            CollapseDelayed();
        else if (!nearEdge)
            Expand();
        base.Update();
    }
}
