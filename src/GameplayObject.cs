/*
 * Runs one play of a beatmap as the base class that each mode's gameplay screen extends.
 * Initialize builds the clock, counters and HUD in a fixed order and sets IsLoaded. UpdateFrame,
 * FinishUpdate and UpdateDisplay do nothing until IsLoaded is set. ApplyJudgement turns each
 * HitResult into points, combo and a change to GameplayClock's value, and adds the points and hit
 * counts to Score. SyncScore takes Score from GameplayComponent.ActiveMods. The static
 * CurrentGameplay, set in the constructor and cleared in Dispose, shares the instance that is
 * running now.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Helpers;
using osu_common.Bancho.Objects;
using osu.Graphics.Sprites;

/// <summary>
/// Subclasses supply the beatmap and content through the abstract members, and change behaviour by
/// overriding the virtual hooks. Most of the state is shared with GameplayComponent's static fields
/// rather than passed in.
/// </summary>
internal abstract class GameplayObject : IDisposable
{
    /// <summary>
    /// Multiplies BonusScale in the Hit300g case of ApplyJudgement. It is added on top of the
    /// HitScale * 6 that a plain Hit300 gives.
    /// </summary>
    internal const double Hit300gWeight = 14d;
    /// <summary>
    /// Multiplies BonusScale for both Hit300k and Hit100k in ApplyJudgement.
    /// </summary>
    internal const double Hit300kWeight = 10d;
    internal const double Hit300Weight = 6d;
    internal const double Hit300mWeight = 6d;
    /// <summary>
    /// Passed twice to BeatmapLibrary.ComputeApproachRate, next to 17.6, for the three Hit100
    /// variants.
    /// </summary>
    internal const double Hit100kWeight = 2.2;
    /// <summary>
    /// Passed twice to BeatmapLibrary.ComputeApproachRate, next to 3.2, for Hit50 and Hit50m.
    /// </summary>
    internal const double Hit50Weight = 0.4;
    internal const double SliderWeight = 4d;
    internal const double FruitTickWeight = 3d;
    /// <summary>
    /// Used in ApplyStartOffset. If the first object's start time times DrainRate is below this
    /// value, DrainRate is rescaled so that the two multiply to this value.
    /// </summary>
    internal const double LeadInThreshold = 200d;

    /// <summary>
    /// ApplyJudgement strips these bits from a positive result to get the base result for the
    /// switch. They include all of BonusFlagsMask and the 0x10000 bit that DoubleScoreFlagsMask
    /// also holds.
    /// </summary>
    private const int AdditionFlagsMask = 0xC10000;
    private const int BonusFlagsMask = 0xC00000;
    /// <summary>
    /// Sits inside both AdditionFlagsMask and BonusFlagsMask. In ApplyJudgement it sets comboOffset
    /// to -1, stops the combo from changing, and lets points count even when the object does not
    /// count toward score.
    /// </summary>
    private const int NoComboFlag = 0x800000;
    /// <summary>
    /// Any of these bits doubles the final points in ApplyJudgement.
    /// </summary>
    private const int DoubleScoreFlagsMask = 0x210000;

    /// <summary>
    /// Points at the controller's ModIconLayer. OnPassed fades its sprites out.
    /// </summary>
    protected readonly SpriteManager3 SpriteLayer;
    protected readonly SpriteManager3 Skin;
    internal CounterBase ComboCounter;
    protected Score Score;
    internal BeatmapData Beatmap;
    internal ClockControl GameplayClock;
    protected bool IsLoaded;
    protected GameplayComponent Controller;
    internal int RetryCount;
    protected internal ScoreCounter Hud;
    protected SpriteManager3 ForegroundLayer;
    protected SpriteManager3 Storyboard;
    /// <summary>
    /// OnPassed compares this against Score.MaxCombo to decide Score.Perfect.
    /// </summary>
    internal int MaxCombo;
    /// <summary>
    /// Position in SampleSprites used by SpawnSampleSprite. It is advanced modulo the array length
    /// after each spawn.
    /// </summary>
    protected int SampleIndex;
    protected SkinTexture[] SampleSprites;
    /// <summary>
    /// Created only by ApplyMods under the Flashlight mod. UpdateFlashlight moves and scales it
    /// each frame.
    /// </summary>
    internal AnimatedSprite2 OverlaySprite;
    /// <summary>
    /// A full-window pixel sprite created under Flashlight. UpdateFlashlight switches its opacity
    /// between 0.8 and 0.
    /// </summary>
    protected AnimatedSprite2 ScoreDisplay;
    /// <summary>
    /// Channel of the pause loop sample that HandlePause started. Dispose stops it.
    /// </summary>
    private int pauseLoopChannel;
    /// <summary>
    /// Set by the constructor and cleared by Dispose, so only the most recently built instance is
    /// reachable through it.
    /// </summary>
    public static GameplayObject CurrentGameplay;
    /// <summary>
    /// Milliseconds the cursor has stayed within 3 pixels. IsCursorStill adds to it and resets it.
    /// </summary>
    protected double StillDuration;
    protected Vector2 LastCursorPosition;
    /// <summary>
    /// Static, so it outlives instances. ShowSkinWarning reloads the beatmap skin only when the
    /// selected entry differs from the one loaded last time.
    /// </summary>
    private static BeatmapEntry lastBeatmapEntry;

    /// <summary>
    /// Incremented once for every judgement that ApplyJudgement handles. This includes
    /// FruitTickTinyMiss, which returns early.
    /// </summary>
    internal int ProcessedCount;
    internal abstract BeatmapData CreateBeatmapData();
    internal abstract void LoadContent();

    internal virtual Vector2 SpawnPosition
    {
        get
        {
            return new Vector2(0, 205);
        }
    }

    /// <summary>
    /// Multiplies the extra health gain that the m, k and g hit variants add in ApplyJudgement.
    /// </summary>
    internal double BonusScale = 1;
    internal double HitScale = 1;
    /// <summary>
    /// Set in ApplyMods to DisplayDifficulty times the mods' score multiplier. It scales combo
    /// points in the default and mania branches of ApplyJudgement.
    /// </summary>
    internal double SpeedScale = 1;

    /// <summary>
    /// Registers the instance as CurrentGameplay, takes three of the controller's layers, and
    /// builds the beatmap data. CreateBeatmapData is a virtual call made from the base constructor,
    /// so a subclass override runs before the subclass constructor body does.
    /// </summary>
    internal GameplayObject(GameplayComponent gameMode)
    {
        CurrentGameplay = this;
        Controller = gameMode;

        SpriteLayer = gameMode.ModIconLayer;
        Skin = gameMode.ScoreLayer;
        ForegroundLayer = gameMode.FollowLayer;

        Beatmap = CreateBeatmapData();

        // Dispose removes this handler again, so the controller keeps no reference to a disposed
        // instance.
        gameMode.ScoreUpdated += OnScoreUpdated;
    }

    internal virtual bool HasFullHealth
    {
        get
        {
            // Reads GameplayClock, which stays null until CreateGameClock runs during Initialize.
            return GameplayClock.CurrentValue >= 100;
        }
    }

    internal virtual bool UsesComboCounter
    {
        get
        {
            return true;
        }
    }

    internal virtual bool UsesScoreCounter
    {
        get
        {
            return true;
        }
    }

    internal virtual Vector2 CursorOffset
    {
        get
        {
            return GameHost.ScreenToField(InputManager.MousePosition);
        }
    }

    internal virtual bool AcceptsInput
    {
        get
        {
            return true;
        }
    }

    internal virtual bool IsBreakTime
    {
        get
        {
            return false;
        }
    }

    internal virtual bool IsPerfect
    {
        get
        {
            // True only when the four judgement counts add up to the beatmap's HitObjectCount.
            // Each counted hit, miss, 50, 100 or 300 adds one of them in ApplyJudgement.
            return Score.Count300 + Score.Count100 + Score.Count50 + Score.CountMiss == Beatmap.HitObjectCount;
        }
    }

    /// <summary>
    /// True once every object is judged or passed over (a play started past it).
    /// </summary>
    internal bool IsFinished
    {
        // TrueForAll returns true for an empty object list, so a beatmap with no objects counts as
        // finished.
        get { return Beatmap.HitObjects.TrueForAll(hitObject => hitObject.isHitFinished); }
    }

    internal virtual bool ShowsAccuracy
    {
        get
        {
            return true;
        }
    }

    internal virtual bool ShowsProgressBar
    {
        get
        {
            return true;
        }
    }

    internal virtual bool ShowsTimeline
    {
        get
        {
            return true;
        }
    }

    internal virtual bool IsCursorStill
    {
        get
        {
            // Each read adds the frame's elapsed time when the cursor has moved less than 3 pixels
            // since the previous read. It therefore has to be read once per frame to measure real
            // time.
            if (Vector2.Distance(InputManager.MousePosition, LastCursorPosition) < 3)
                StillDuration += GameHost.ElapsedTime;
            else
                StillDuration = 0;

            LastCursorPosition = InputManager.MousePosition;
            // After 1000 ms in total without moving 3 pixels, the cursor counts as still.
            return StillDuration > 1000;
        }
    }

    internal virtual bool ShowsHud
    {
        get
        {
            return true;
        }
    }

    internal virtual bool IsComboMilestone
    {
        get
        {
            // True at a combo of 30, at 60, and at each multiple of 50 from 100 up, such as 100,
            // 150 and 200. It is false at 50 and at 90.
            return ComboCounter.TargetCount == 30 || ComboCounter.TargetCount == 60 ||
                   (ComboCounter.TargetCount > 99 && ComboCounter.TargetCount % 50 == 0);
        }
    }

    public virtual void Dispose()
    {
        // Cleared first, so nothing can reach the instance through CurrentGameplay while it is
        // being torn down.
        CurrentGameplay = null;
        AudioEngine.StopChannel(pauseLoopChannel);

        Controller.ScoreUpdated -= OnScoreUpdated;

        // Storyboard exists only when ApplyMods ran with Flashlight, so it is checked for null
        // here.
        if (Storyboard != null)
            Storyboard.Dispose();
    }

    internal virtual void OnScoreUpdated(HitObject hitObject)
    {
    }

    /// <summary>
    /// The order matters. ApplyMods sets SpeedScale, RetryCount and the flashlight sprites before
    /// anything reads them. CreateGameClock must come before ApplyStartOffset, which writes the
    /// clock's offset and drain rate.
    /// </summary>
    internal virtual void Initialize()
    {
        ApplyMods();
        ShowUnrankedWarning();
        CreateGameClock();
        CreateComboCounter();
        CreateHud();
        // Also runs SyncScore, which takes Score. IsLoaded is still false at this point, so
        // SyncScore skips resetting the counter and the clock.
        ApplyStartOffset();
        PreloadSkinAssets();
        CreatePlayfieldSprites();
        // Set last. The per-frame methods return early until this is true, because Hud,
        // ComboCounter and GameplayClock are built in the steps above.
        IsLoaded = true;
    }

    /// <summary>
    /// Builds the mode's own playfield sprites (keys, lanes, mascot), once the clock, counters and
    /// HUD exist. The modes without any add nothing.
    /// </summary>
    internal virtual void CreatePlayfieldSprites()
    {
    }

    /// <summary>
    /// Whether the arrows that warn of a break's end are shown.
    /// </summary>
    internal virtual bool ShowBreakArrows
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Whether the beatmap's intro text is shown before the first object.
    /// </summary>
    internal virtual bool ShowIntroText
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The colour of the song progress pie.
    /// </summary>
    internal virtual Color ProgressColour
    {
        get
        {
            return new Color(255, 255, 255, 150);
        }
    }

    /// <summary>
    /// Per-frame display work after the frame's hits are judged: the combo counter fades out
    /// while the combo is broken and in again with the next hit.
    /// </summary>
    internal virtual void UpdateDisplay()
    {
        // ComboCounter is created during Initialize, so the pulse waits for IsLoaded.
        if (IsLoaded)
            ComboCounter.UpdatePulse();
    }

    protected virtual void CreateHud()
    {
        Hud = new ScoreCounter(Skin);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void PreloadSkinAssets()
    {
        // Loads seven skin textures ahead of play, each with the same flags and from all skin
        // sources.
        SkinManager.LoadTexture(Module1.rz<string>(927342130), true, false, true, SkinSource.All);
        SkinManager.LoadTexture(Module1.rx<string>(-1978117596), true, false, true, SkinSource.All);
        SkinManager.LoadTexture(Module1.rz<string>(-1276409095), true, false, true, SkinSource.All);
        SkinManager.LoadTexture(Module1.sa<string>(-1366617332), true, false, true, SkinSource.All);
        SkinManager.LoadTexture(Module1.ry<string>(683773415), true, false, true, SkinSource.All);
        SkinManager.LoadTexture(Module1.ry<string>(-1413241810), true, false, true, SkinSource.All);
        SkinManager.LoadTexture(Module1.rw<string>(-684400963), true, false, true, SkinSource.All);
    }

    internal virtual void CreateGameClock()
    {
        GameplayClock = new ClockControl(Skin);
    }

    /// <summary>
    /// Example: with AudioLeadIn 1500, InitialOffset becomes -1500. If the first object starts at
    /// 100 and DrainRate is 1, then 100 is below 200, so DrainRate becomes 200 / (100 + 1500) =
    /// 0.125. The method reads HitObjects[0], so the beatmap must have at least one object.
    /// </summary>
    internal virtual void ApplyStartOffset()
    {
        // Takes Score from ActiveMods before anything else uses it.
        SyncScore();

        if (BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn > 0)
            GameplayClock.InitialOffset = -BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn;

        // Only this branch or the next one runs. The next one overwrites any lead-in offset set
        // above: a first object at 25000 sets InitialOffset to 15000.
        if (Beatmap.HitObjects[0].StartTime * GameplayClock.DrainRate < LeadInThreshold)
            GameplayClock.DrainRate = LeadInThreshold / (Beatmap.HitObjects[0].StartTime + BeatmapLibrary.SelectedBeatmapEntry.AudioLeadIn);
        else if (Beatmap.HitObjects[0].StartTime > 10000)
            GameplayClock.InitialOffset = Beatmap.HitObjects[0].StartTime - 10000;

        // Applied last, after any lead-in rescaling, so DoubleTime multiplies whichever DrainRate
        // was chosen above.
        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.DoubleTime))
            GameplayClock.DrainRate *= 1.5;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void ApplyMods()
    {
        // IsPaused follows Relax and IsAutopilotEnabled follows Relax2. ApplyJudgement reads both
        // to keep the combo-break sample silent, and IsClickHeld reads IsPaused.
        GameplayComponent.IsPaused = ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax);
        GameplayComponent.IsAutopilotEnabled = ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax2);
        SpeedScale = BeatmapLibrary.SelectedBeatmapEntry.DisplayDifficulty * ModFlags.GetScoreMultiplier(GameplayComponent.ActiveMods.EnabledMods);

        // Easy without SuddenDeath gives two retries, which HandlePause and HandleRetry use up one
        // at a time.
        if (!ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.SuddenDeath) && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
            RetryCount = 2;
        // Everything the Flashlight mod draws is created here: a separate Storyboard layer with
        // OverlaySprite, and ScoreDisplay on the beatmap's layer. UpdateFlashlight ends the play
        // if OverlaySprite's texture or the Storyboard's sprites are missing.
        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Flashlight))
        {
            Storyboard = new SpriteManager3(true);
            byte[] mapData = osudata.ResourcesStore.ResourceManager.GetObject(Module1.rw<string>(967303839)) as byte[];
            // Hashes a stored resource with MD5 and compares its 16 bytes one by one with a stored
            // 16-byte value. The loop stops at the first byte that differs.
            byte[] mapChecksum = CryptoHelper.GetMd5ByteArray(mapData);
            byte[] realChecksum = Module1.ry<byte[]>(495447757);
            bool checkIsFail = false;
            for (int i = 0; i < 16; i++)
                if (mapChecksum[i] != realChecksum[i])
                {
                    checkIsFail = true;
                    break;
                }
            if (checkIsFail)
                GameHost.Scheduler.Add(new VoidDelegate(MarkChecksumFailed), true);

            OverlaySprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-905811833)),
                                                FieldType.Gamefield640x480,
                                                Anchor.Centre,
                                                RestartTarget.Game,
                                                Vector2.Zero, 1, true,
                                                Color.White);
            Storyboard.AddSprite(OverlaySprite);

            // A white pixel scaled to the whole window and tinted transparent black. It starts
            // hidden, and UpdateFlashlight raises its opacity while a slider is faded in.
            ScoreDisplay = new AnimatedSprite2(GameHost.WhitePixel,
                                               FieldType.StandardNoScale,
                                               Anchor.TopLeft,
                                               RestartTarget.Game,
                                               Vector2.Zero, 0.989f, true,
                                               Color.TransparentBlack);
            ScoreDisplay.isCulledOnScreen = true;
            ScoreDisplay.Scale = new Vector2(GameHost.WindowWidth, GameHost.WindowHeight);
            Beatmap.SpriteManager.AddSprite(ScoreDisplay);
        }
    }

    /// <summary>
    /// Static, so it needs no instance. It ORs the checksum flag into InitialMode and turns off
    /// score submission for the play.
    /// </summary>
    private static void MarkChecksumFailed()
    {
        GameplayComponent.InitialMode |= CheatDetectionFlags.FlashlightChecksumIncorrect;
        GameplayComponent.AllowScoreSubmission = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void ShowSkinWarning()
    {
        // Does nothing while the intro is showing.
        if (GameplayComponent.IsIntroShown)
            return;

        // A non-empty Genre is tried as a background unless the entry sets ShowBreakStoryboard.
        // Both other cases load the default background.
        if (!string.IsNullOrEmpty(BeatmapLibrary.SelectedBeatmapEntry.Genre) && !BeatmapLibrary.SelectedBeatmapEntry.ShowBreakStoryboard)
        {
            // If the background cannot be loaded, a 6000 ms orange-red notification shows the
            // Genre between two stored strings.
            if (!SkinManager.TryLoadBackground(BeatmapLibrary.SelectedBeatmapEntry.Genre) && !GameplayComponent.IsIntroShown)
                NotificationManager.ShowNotification(Module1.rz<string>(883376235) + BeatmapLibrary.SelectedBeatmapEntry.Genre + Module1.rx<string>(-376609967), Color.OrangeRed, 6000);
        }
        else
            SkinManager.LoadDefaultBackground(false);

        // Reloads the beatmap skin only in playing mode. It is skipped when the same entry is
        // played again, for example on a retry.
        if (GameHost.CurrentMode == GameHost.PlayingMode && lastBeatmapEntry != BeatmapLibrary.SelectedBeatmapEntry)
        {
            SkinManager.ReloadBeatmapSkin();
            lastBeatmapEntry = BeatmapLibrary.SelectedBeatmapEntry;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void ShowUnrankedWarning()
    {
        // By operator precedence this reads as (AcceptsInput and the mods are unrankable) or Relax
        // or Relax2. Relax or Relax2 show the warning even when AcceptsInput is false.
        if (AcceptsInput && !ModFlags.IsRankable(GameplayComponent.ActiveMods.EnabledMods)
            || (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax) || ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Relax2)))
        {
            // Placed at (320, 45), centred, and faded in over 2000 ms on the controller's
            // ModIconLayer.
            AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1521075441), true, false, true, SkinSource.All), Anchor.Centre, new Vector2(320, 45), 0, true, Color.White);
            sprite.FadeInFromZero(2000);
            Controller.ModIconLayer.AddSprite(sprite);
        }
    }

    internal virtual void CreateComboCounter()
    {
        ComboCounter = new CounterBase(Skin);
    }

    /// <summary>
    /// Hides the clock and the combo counter. ResetTimingState shows them again.
    /// </summary>
    internal void ResetPlaybackState()
    {
        GameplayClock.Hide();
        ComboCounter.AnimateHide();
    }

    internal void ResetTimingState()
    {
        GameplayClock.Show();
        ComboCounter.AnimateShow();
    }

    /// <summary>
    /// Hud and GameplayClock are null before Initialize finishes, hence the IsLoaded guard.
    /// </summary>
    internal virtual void UpdateFrame()
    {
        if (!IsLoaded)
            return;

        Hud.UpdateDisplay();
        GameplayClock.Update();
        // Runs after the clock update each frame. Under Flashlight it also draws the Storyboard
        // layer.
        UpdateFlashlight();
    }

    internal virtual void UpdateFlashlight()
    {
        // Relies on OverlaySprite, Storyboard and ScoreDisplay, which ApplyMods creates under the
        // same mod flag.
        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Flashlight))
        {
            // With no overlay texture, an empty Storyboard, or a texture invalid for the active
            // renderer (OpenGL or DirectX), scoring is switched off and gameplay is exited before
            // anything is drawn.
            if (OverlaySprite.Texture == null || Storyboard.Sprites.Count == 0
                || (GameHost.UseOpenGl && !OverlaySprite.Texture.GlTexture.IsValid || GameHost.UseDirectX && OverlaySprite.Texture.XnaTexture == null))
            {
                Score.IsEnabled = false;
                Controller.ExitGameplay();
                return;
            }

            if (!GameplayComponent.IsAudioReset)
            {
                // Only while IsFailing2 is set does the overlay follow the next object. Its
                // position is divided by GamefieldRatio and clamped to 0..640 by 0..480.
                if (GameplayComponent.IsFailing2 && Controller.NextHitObject != null)
                    OverlaySprite.Position = new Vector2(Math.Max(0f, Math.Min(640f, Controller.NextHitObject.Position.X / GameHost.GamefieldRatio)),
                                                         Math.Max(0f, Math.Min(480f, Controller.NextHitObject.Position.Y / GameHost.GamefieldRatio)));

                // ScoreDisplay goes to 0.8 opacity while the current object is a slider that has
                // faded in, and back to 0 otherwise. Both changes apply only when its
                // isFinishedFlag allows them.
                SliderObject slider = Controller.BeatmapState as SliderObject;
                if (slider != null && slider.IsFadedIn)
                {
                    if (!ScoreDisplay.isFinishedFlag)
                        ScoreDisplay.Opacity = 0.8f;
                }
                else if (ScoreDisplay.isFinishedFlag)
                    ScoreDisplay.Opacity = 0;

                if (GameHost.IsActive2)
                {
                    // While WasPlaying is set, the overlay grows by 0.1 per frame up to 8.
                    if (StoryboardController.WasPlaying)
                    {
                        if (OverlaySprite.scaleValue < 8f)
                            OverlaySprite.scaleValue += 0.1f;
                    }
                    else if (ComboCounter.TargetCount < 100)
                    {
                        if (OverlaySprite.scaleValue > 3.2f)
                            OverlaySprite.scaleValue -= 0.1f;
                        if (OverlaySprite.scaleValue < 3.2f)
                            OverlaySprite.scaleValue += 0.1f;
                    }
                    else if (ComboCounter.TargetCount < 200)
                    {
                        if (OverlaySprite.scaleValue > 2.6f)
                            OverlaySprite.scaleValue -= 0.1f;
                        if (OverlaySprite.scaleValue < 2.6f)
                            OverlaySprite.scaleValue += 0.1f;
                    }
                    else
                    {
                        if (OverlaySprite.scaleValue > 2f)
                            OverlaySprite.scaleValue -= 0.1f;
                        if (OverlaySprite.scaleValue < 2f)
                            OverlaySprite.scaleValue += 0.1f;
                    }
                }
            }

            // Drawn even while IsAudioReset skips the movement and scaling above.
            Storyboard.DrawSprites();
        }
    }

    /// <summary>
    /// Order per frame: the OnBeforeFrame hook, the SuddenDeath check, drawing the clock, then
    /// refreshing the combo counter.
    /// </summary>
    internal void FinishUpdate()
    {
        if (!IsLoaded)
            return;

        OnBeforeFrame();
        ApplySpunOutRecovery();
        GameplayClock.Draw();
        UpdateComboCounter();
    }

    internal virtual void JudgeCurrentHitObject()
    {
        // Judges the current object with a tap at the mouse position. A result of 0 is ignored by
        // ApplyJudgement.
        if (Controller.BeatmapState != null)
            ApplyJudgement(Controller.BeatmapState.CheckTap(InputManager.MousePosition), Controller.BeatmapState);
    }

    internal virtual void OnBeforeFrame()
    {
    }

    internal virtual void ApplySpunOutRecovery()
    {
        // Reads Score.EnabledMods rather than ActiveMods. Under SuddenDeath, any counted miss sets
        // the clock's value to 0 again every frame.
        if (ModFlags.ContainsFlag(Score.EnabledMods, Mods.SuddenDeath) && Score.CountMiss > 0)
            GameplayClock.SetCurrent(0);
    }

    internal virtual void UpdateComboCounter()
    {
        ComboCounter.RefreshCounter();
    }

    internal virtual void ResetCombo()
    {
        ComboCounter.ResetCounts();
    }

    /// <summary>
    /// Fills InputState.ReplayScore with the mode's own play of the beatmap, as Autoplay plays it:
    /// the replay that a tag match plays back during the other players' turns.
    /// </summary>
    internal virtual void __na8f1e7ca7d9f428bd9f5db28()
    {
        LoadContent();
    }

    internal virtual void CheckPlayerFlag()
    {
    }

    /// <summary>
    /// Returns whether the pause goes ahead. While retries remain, pausing and resuming both use
    /// one retry through HandleRetry and return false.
    /// </summary>
    internal virtual bool HandlePause(bool resuming)
    {
        if (!resuming)
        {
            if (RetryCount > 0)
            {
                HandleRetry(false);
                return false;
            }

            // The first pause of a play pauses every object's sounds and the audio engine, and
            // sets ExitRequested so later calls skip this block. It records the current audio time
            // and appends a replay frame 5 ms later at the cursor with no buttons pressed.
            if (!GameplayComponent.ExitRequested)
            {
                foreach (HitObject hitObject in Beatmap.HitObjects)
                    hitObject.PauseSounds();
                AudioEngine.PauseAll();
                GameplayComponent.ExitRequested = true;
                GameplayComponent.RequestedScoreVersion = Clock<int>.Read(AudioEngine.CurrentTime);
                GameplayComponent.ActiveMods.ReplayFrames.Add(new bReplayFrame(Clock<int>.Read(AudioEngine.CurrentTime) + 5, CursorOffset.X, CursorOffset.Y, pButtonState.None));
                // Under the Perfect mod, pausing restarts the play instead of starting the pause
                // loop sample.
                if (ModFlags.ContainsFlag(Score.EnabledMods, Mods.Perfect))
                    GameplayComponent.Restart();
                else
                    pauseLoopChannel = AudioEngine.PlaySample(AudioEngine.PauseLoopSample, false);
            }
            return true;
        }

        if (RetryCount > 0)
        {
            HandleRetry(true);
            return false;
        }

        // On resume, mania returns without freezing any objects. Other modes set IsFrozen on every
        // object.
        if (GameplayComponent.PlayMode2 == PlayModes.OsuMania)
            return true;

        foreach (HitObject hitObject in Beatmap.HitObjects)
            hitObject.IsFrozen = true;
        return true;
    }

    /// <summary>
    /// Used up by each pause or resume while RetryCount is above zero. With Easy's two retries, the
    /// first two pause calls come here.
    /// </summary>
    internal void HandleRetry(bool end)
    {
        // If the clock's value is below 160, it is raised by 160, forced to drain at 0.08, and
        // flashed red and then white.
        if (GameplayClock.CurrentValue < 160)
        {
            GameplayClock.Increase(160d);
            GameplayClock.ForcedDrain = true;
            GameplayClock.DrainRate = 0.08f;
            GameplayClock.Flash(Color.Red);
            GameplayClock.Flash(Color.White);
        }

        // end is false only when called from a pause. In that case hit errors are shown, the music
        // stops, and the fail sample plays.
        if (!end)
        {
            GameplayComponent.ShowHitErrors = true;
            AudioEngine.Stop();
            AudioEngine.PlaySample(AudioEngine.FailSample, false);
        }
        // Unfreezes every object in both cases, which undoes the freeze that a resume applies.
        foreach (HitObject noteToBeUnfrozen in Beatmap.HitObjects)
            noteToBeUnfrozen.IsFrozen = false;

        RetryCount--;
    }

    /// <summary>
    /// Marks the play as passed. It is perfect when the recorded MaxCombo field is not above
    /// Score.MaxCombo.
    /// </summary>
    internal virtual void OnPassed()
    {
        Controller.IsHealthDraining = true;
        Score.Passed = true;
        Score.Perfect = MaxCombo - Score.MaxCombo <= 0;

        // Runs once only, because IsVisible is cleared at the end. Sprites on both layers fade out
        // over 700 ms.
        if (GameplayClock.IsVisible)
        {
            // Each list is locked while it is enumerated, so code that locks the same list cannot
            // change it during the loop.
            lock (SpriteLayer.Sprites)
            {
                foreach (AnimatedSprite2 sprite in SpriteLayer.Sprites)
                    sprite.FadeOut(700);
            }
            lock (ForegroundLayer.Sprites)
            {
                foreach (AnimatedSprite2 sprite in ForegroundLayer.Sprites)
                    sprite.FadeOut(700);
            }
            GameplayClock.IsVisible = false;
        }
    }

    internal void SyncScore()
    {
        // Score refers to the same object as GameplayComponent.ActiveMods, so score and counts
        // written through either are shared.
        Score = GameplayComponent.ActiveMods;

        // Before Initialize finishes, ComboCounter and GameplayClock may not exist, so only the
        // Score reference is taken.
        if (!IsLoaded)
            return;
        ComboCounter.ResetCounts();
        GameplayClock.Reset();
    }

    internal virtual void UpdateHitAnimation(HitResult type, double healthChange, HitObject note)
    {
        // Only a positive change bulges the clock. Above a value of 180 it also sparkles.
        if (healthChange <= 0)
            return;

        GameplayClock.Bulge();
        if (GameplayClock.CurrentValue > 180)
            GameplayClock.Sparkle();
    }

    /// <summary>
    /// False while WasPlaying is set. In alternate mode with IsPaused set, it is always true.
    /// Otherwise it is true when the window is active and either button is down, or when either
    /// button differs from its state in the last frame.
    /// </summary>
    internal virtual bool IsClickHeld()
    {
        if (!StoryboardController.WasPlaying)
        {
            if (!GameplayComponent.IsAlternateMode || !GameplayComponent.IsPaused)
            {
                if (!GameHost.IsActive2 || InputState.LeftButton != ButtonState.Pressed && InputState.RightButton != ButtonState.Pressed)
                {
                    if (InputState.LeftButton == InputState.LastLeftButton)
                        return InputState.RightButton != InputState.LastRightButton;
                }
            }
            return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void ApplyJudgement(HitResult type, HitObject note)
    {
        // A result of 0 means nothing was judged, and it changes nothing.
        if ((int)type == 0)
            return;

        Controller.ScoreDetails = note;
        // CountsTowardScore decides whether the judgement counters are incremented and, unless
        // NoComboFlag is set, whether the points are added.
        bool flag = note.CountsTowardScore;
        Controller.NotifyHit();
        double hpChange;
        bool increaseCombo = true;
        int basePoint = 0;
        bool comboScoring = false;
        HitResult baseType = type;
        // Only a positive result has its addition bits removed. A result of 0 or below reaches the
        // switch unchanged.
        if ((int)baseType > 0)
            baseType &= (HitResult)(~AdditionFlagsMask);

        switch (baseType)
        {
            case HitResult.MissHpOnlyNoCombo:
                // The health loss is derived from CircleSize and the three values through
                // ComputeApproachRate. The NoCombo variant also leaves the combo alone.
                hpChange = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, -4, -15, -28);
                increaseCombo = false;
                break;
            case HitResult.MissHpOnly:
                hpChange = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, -4, -15, -28);
                break;
            case HitResult.Miss:
                hpChange = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, -6, -25, -40);
                if (flag)
                    Score.CountMiss++;
                break;
            case HitResult.MissBemani:
                // Example: CircleSize 5 gives a loss of 7.
                hpChange = -BeatmapLibrary.SelectedBeatmapEntry.CircleSize * 1.4;
                if (flag)
                    Score.CountMiss++;
                break;
            case HitResult.ComboAddition:
                // Example: CircleSize 5 gives a gain of 1.18 - 0.5 = 0.68.
                hpChange = 1.18 - BeatmapLibrary.SelectedBeatmapEntry.CircleSize * 0.1;
                basePoint = 5;
                break;
            case HitResult.SliderTick:
                basePoint = 10;
                hpChange = HitScale * 3;
                // A tick sprite is added only when the current object is a slider. It appears at
                // the slider ball, rises 10 units over 300 ms, and fades between 300 and 360 ms
                // after now.
                SliderObject tickSlider = Controller.BeatmapState as SliderObject;
                if (tickSlider != null)
                {
                    AnimatedSprite2 tickSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(686626338), true, false, true, SkinSource.All), FieldType.Gamefield512x384,
                                                                     Anchor.Centre,
                                                                     RestartTarget.Audio, tickSlider.BallSprite.Position, 1, false, Color.White);
                    tickSprite.MoveByWithEasing(new Vector2(0, -10), 300, FadeDirection.In);
                    tickSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, Clock<int>.Read(AudioEngine.CurrentTime) + 300, Clock<int>.Read(AudioEngine.CurrentTime) + 360));
                    Beatmap.SpriteManager.AddSprite(tickSprite);
                }
                break;
            case HitResult.SliderRepeat:
                basePoint = 30;
                hpChange = HitScale * 4;
                SliderObject repeatSlider = Controller.BeatmapState as SliderObject;
                if (repeatSlider != null)
                {
                    AnimatedSprite2 repeatSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1555315790), true, false, true, SkinSource.All), FieldType.Gamefield512x384,
                                                                       Anchor.Centre,
                                                                       RestartTarget.Audio, repeatSlider.BallSprite.Position, 1, false, Color.White);
                    repeatSprite.MoveByWithEasing(new Vector2(0, -10), 300, FadeDirection.In);
                    repeatSprite.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, Clock<int>.Read(AudioEngine.CurrentTime) + 300, Clock<int>.Read(AudioEngine.CurrentTime) + 360));
                    Beatmap.SpriteManager.AddSprite(repeatSprite);
                }
                break;
            case HitResult.SliderEnd:
                basePoint = 30;
                hpChange = HitScale * 4;
                break;
            case HitResult.Hit50:
                basePoint = 50;
                // Objects whose Type has bit 2 set do not raise the combo on this hit.
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = HitScale * BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, 3.2, Hit50Weight, Hit50Weight);
                if (flag)
                    Score.Count50++;
                break;
            case HitResult.Hit50m:
                basePoint = 50;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                // The m, k and g variants add BonusScale times their weight on top of the plain
                // hit's gain.
                hpChange = BonusScale * 6 + HitScale * BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, 3.2, Hit50Weight, Hit50Weight);
                if (flag)
                    Score.Count50++;
                break;
            case HitResult.Hit100:
                // Taiko screens value a 100 at 150 base points.
                basePoint = this is TaikoGameplayScreen ? 150 : 100;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = HitScale * BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, 17.6, Hit100kWeight, Hit100kWeight);
                if (flag)
                    Score.Count100++;
                break;
            case HitResult.Hit100m:
                basePoint = 100;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = BonusScale * 6 + HitScale * BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, 17.6, Hit100kWeight, Hit100kWeight);
                if (flag)
                    Score.Count100++;
                break;
            case HitResult.Hit100k:
                basePoint = 100;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = BonusScale * Hit300kWeight + HitScale * BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.CircleSize, 17.6, Hit100kWeight, Hit100kWeight);
                if (flag)
                {
                    Score.Count100++;
                    Score.CountKatu++;
                }
                break;
            case HitResult.Hit300:
                basePoint = 300;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = HitScale * 6;
                if (flag)
                    Score.Count300++;
                break;
            case HitResult.Hit300m:
                basePoint = 300;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = BonusScale * 6 + HitScale * 6;
                if (flag)
                    Score.Count300++;
                break;
            case HitResult.Hit300k:
                basePoint = 300;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = BonusScale * Hit300kWeight + HitScale * 6;
                if (flag)
                {
                    Score.Count300++;
                    Score.CountKatu++;
                }
                break;
            case HitResult.Hit300g:
                basePoint = 300;
                increaseCombo = ((int)note.Type & 2) == 0;
                comboScoring = true;
                hpChange = BonusScale * Hit300gWeight + HitScale * 6;
                if (flag)
                {
                    Score.Count300++;
                    Score.CountGeki++;
                }
                break;
            case HitResult.SpinnerSpin:
                basePoint = 0;
                hpChange = HitScale * 1.7;
                increaseCombo = false;
                break;
            case HitResult.SpinnerSpinPoints:
                basePoint = 100;
                hpChange = HitScale * 1.7;
                increaseCombo = false;
                break;
            case HitResult.SpinnerBonus:
                basePoint = 1100;
                hpChange = HitScale * 2;
                increaseCombo = false;
                break;
            case HitResult.FruitTick:
                basePoint = 100;
                hpChange = HitScale * 3;
                if (flag)
                    Score.Count100++;
                break;
            case HitResult.FruitTickTiny:
                basePoint = 10;
                increaseCombo = false;
                // A tiny fruit tick gains one tenth of a fruit tick's health, HitScale * 0.3.
                hpChange = HitScale * 3 * 0.1f;
                if (flag)
                    Score.Count50++;
                break;
            // Returns before scoring. Only the katu count, when the object counts, and
            // ProcessedCount change, so there are no points, combo, health change or display
            // update.
            case HitResult.FruitTickTinyMiss:
                if (flag)
                    Score.CountKatu++;
                ProcessedCount++;
                return;
            case HitResult.TaikoDrumRoll:
                basePoint = 300;
                increaseCombo = false;
                hpChange = 0.0001;
                // With the cursor hidden, a drum roll is worth (int)(300 * 1.2) = 360.
                if (GameplayComponent.IsCursorHidden)
                    basePoint = (int)(basePoint * 1.2f);
                break;
            case HitResult.TaikoDenDenHit:
                basePoint = 300;
                hpChange = 0;
                increaseCombo = false;
                break;
            case HitResult.TaikoDenDenComplete:
                increaseCombo = false;
                basePoint = 300;
                comboScoring = true;
                hpChange = 0;
                break;
            case HitResult.BemaniHit300g:
                basePoint = GameConstants.Points320;
                increaseCombo = true;
                comboScoring = true;
                // Example: CircleSize 5 gives HitScale * (2.36 - 1.0) = HitScale * 1.36.
                hpChange = HitScale * (2.36 - BeatmapLibrary.SelectedBeatmapEntry.CircleSize * 0.2);
                if (flag)
                    Score.CountGeki++;
                break;
            case HitResult.BemaniHit300:
                basePoint = 300;
                increaseCombo = true;
                comboScoring = true;
                hpChange = HitScale * (2.3 - BeatmapLibrary.SelectedBeatmapEntry.CircleSize * 0.2);
                if (flag)
                    Score.Count300++;
                break;
            case HitResult.BemaniHit200:
                basePoint = 200;
                increaseCombo = true;
                comboScoring = true;
                hpChange = HitScale * (1.15 - BeatmapLibrary.SelectedBeatmapEntry.CircleSize * 0.1);
                if (flag)
                    Score.CountKatu++;
                break;
            case HitResult.BemaniHit100:
                basePoint = 100;
                increaseCombo = true;
                comboScoring = true;
                hpChange = 0;
                if (flag)
                    Score.Count100++;
                break;
            case HitResult.BemaniHit50:
                basePoint = 50;
                increaseCombo = true;
                comboScoring = true;
                // A Bemani 50 loses health, for example 1.0 at CircleSize 5.
                hpChange = -BeatmapLibrary.SelectedBeatmapEntry.CircleSize * 0.2;
                if (flag)
                    Score.Count50++;
                break;
            // Any other result changes neither health nor combo, and scores 0 unless a flag below
            // changes that.
            default:
                hpChange = 0;
                increaseCombo = false;
                break;
        }

        int comboOffset = 0;
        // When addition bits are set, a result that does not raise the combo gains a fifth more,
        // so 300 becomes 360. A result with no base points takes the object's ScoreValue rounded
        // down to a multiple of 50, so 175 becomes 150.
        if ((int)type > 0 && ((int)type & AdditionFlagsMask) > 0)
        {
            if (basePoint > 0)
            {
                if (!increaseCombo)
                    basePoint += basePoint / 5;
            }
            else
                basePoint = note.ScoreValue / 50 * 50;

            // The -1 lowers the combo used by the Taiko multiplier below.
            if (((int)type & NoComboFlag) > 0)
                comboOffset = -1;
        }

        // Stores the value before combo scaling and doubling. The bonus blocks read it back as
        // ScoreValue.
        note.ScoreValue = basePoint;

        if (comboScoring)
        {
            switch (GameplayComponent.PlayMode2)
            {
                case PlayModes.Taiko:
                    // Example: 300 base, DisplayDifficulty 4, multiplier 1, combo 25. 300/35 is 8
                    // in integer division, 8 * 2 * 5 = 80, and 80 * (25/10 = 2) = 160, so the
                    // total is 460. The combo factor stops at 10 from combo 100.
                    basePoint += (int)(basePoint / 35 * 2 * (BeatmapLibrary.SelectedBeatmapEntry.DisplayDifficulty + 1) * ModFlags.GetScoreMultiplier(Score.EnabledMods)) * (Math.Min(100, ComboCounter.TargetCount + comboOffset) / 10);
                    // Kiai, or a completed den-den with the cursor hidden, multiplies the points
                    // by 1.2, so 460 becomes 552.
                    if ((baseType == HitResult.TaikoDenDenComplete && GameplayComponent.IsCursorHidden) || note.IsKiai)
                        basePoint = (int)(basePoint * 1.2f);
                    break;
                case PlayModes.OsuMania:
                    // Scales the points by SpeedScale and divides by Points320, then floors the
                    // result.
                    basePoint = (int)Math.Floor(basePoint * SpeedScale / GameConstants.Points320);
                    break;
                default:
                    // Uses the combo before this hit's increment. Example: 300 base, combo 11,
                    // SpeedScale 2 gives 300/25 = 12, 12 * 2 = 24, 10 * 24 = 240, so the total is
                    // 540.
                    basePoint += (int)(Math.Max(0, ComboCounter.TargetCount - 1) * (basePoint / 25 * SpeedScale));
                    break;
            }
        }

        if ((int)type > 0)
        {
            // Bits in 0xC00000 belong to both this mask and AdditionFlagsMask. For such a result
            // the extra fifth, or the rounded ScoreValue, is applied again here.
            if (((int)type & BonusFlagsMask) > 0)
            {
                if (basePoint > 0)
                {
                    if (!increaseCombo)
                        basePoint += basePoint / 5;
                }
                else
                    basePoint = note.ScoreValue / 50 * 50;

                // NoComboFlag stops the combo from changing only here, after comboOffset has
                // already been used.
                if (((int)type & NoComboFlag) > 0)
                    increaseCombo = false;
            }

            if (((int)type & DoubleScoreFlagsMask) > 0)
                basePoint *= 2;
        }

        // A positive result adds one to the combo and raises Score.MaxCombo if needed. A result of
        // 0 or below that still sets increaseCombo resets the combo instead.
        if (increaseCombo)
        {
            if ((int)type > 0)
            {
                Score.MaxCombo = Math.Max(Score.MaxCombo, ++ComboCounter.TargetCount);
            }
            else
            {
                // The combo-break sample plays only when a combo above 20 breaks, and not with
                // Relax or Relax2.
                if (ComboCounter.TargetCount > 20 && !GameplayComponent.IsPaused && !GameplayComponent.IsAutopilotEnabled)
                    AudioEngine.PlaySample(AudioEngine.ComboBreakSample, false);
                ComboCounter.TargetCount = 0;

                // Under SuddenDeath, a combo break also sets the clock's value to 0.
                if (ModFlags.ContainsFlag(Score.EnabledMods, Mods.SuddenDeath))
                    GameplayClock.SetCurrent(0);
            }
        }

        // The hit animation runs only when the controller's state is not 0.
        if ((int)Controller.CurrentState != 0)
            UpdateHitAnimation(type, hpChange, note);

        // A change of 0 goes to Decrease(0).
        if (hpChange > 0)
            GameplayClock.Increase(hpChange);
        else
            GameplayClock.Decrease(-hpChange);

        // Points are added when the object counts, or when NoComboFlag is set even for an object
        // that does not count.
        if (flag || ((int)type & NoComboFlag) > 0)
            Score.TotalScore += basePoint;

        ProcessedCount++;

        // The score display is refreshed after every judgement except the early-return tiny miss.
        Controller.UpdateScoreDisplay();
    }

    internal virtual void IncreaseHealth()
    {
        GameplayClock.SetHealth(190);
    }

    /// <summary>
    /// Spawns min(16, combo / 6) sparks per side in use: a combo of 30 gives 5, and 96 or more
    /// gives 16. One random draw per call picks the left side (above 0.5) or the right side. From
    /// combo 100, both sides spawn.
    /// </summary>
    internal virtual void SpawnBackgroundSparks()
    {
        double randomobject = GameHost.Random.NextDouble();

        for (int smallBurstAmount = 0; smallBurstAmount < Math.Min(16, ComboCounter.TargetCount / 6); smallBurstAmount++)
        {
            // Each spark lasts from 300 to 999 ms, because Random.Next excludes its upper bound.
            int duration = GameHost.Time + GameHost.Random.Next(300, 1000);
            if (randomobject > 0.5 || ComboCounter.TargetCount >= 100)
            {
                Vector2 pos = new Vector2(-10, GameHost.Random.Next(0, 480));
                AnimatedSprite2 newLight = new AnimatedSprite2(Controller.DifficultyInfo, FieldType.Standard,
                                                               Anchor.Centre,
                                                               RestartTarget.Game, pos, 0.05f, false,
                                                               Color.White);
                // Left sparks start just off the left edge with a positive width, so they stretch
                // rightward. Right sparks use a negative width to mirror them.
                newLight.Scale = new Vector2(GameHost.Random.Next(100, 500), GameHost.Random.Next(-120, 0));
                Transformation s = new Transformation(TransformationType.Scale, 1, (float)(GameHost.Random.NextDouble() * 2 + 1), GameHost.Time, duration);
                Transformation f = new Transformation(TransformationType.Fade, 1, 0, GameHost.Time, duration);
                Transformation r = new Transformation(TransformationType.Rotation, (float)(GameHost.Random.NextDouble() * 4 - 2), (float)(GameHost.Random.NextDouble() * 4 - 2), GameHost.Time, duration);
                s.Easing = FadeDirection.In; f.Easing = FadeDirection.In; r.Easing = FadeDirection.In;
                newLight.transformations.Add(s);
                newLight.transformations.Add(f);
                newLight.transformations.Add(r);
                ForegroundLayer.AddSprite(newLight);
                // Each spark is also handed to the particle physics, which moves it on top of its
                // transformations.
                GameHost.ParticlePhysics.AddParticle(newLight);
            }
            if (randomobject <= 0.5 || ComboCounter.TargetCount >= 100)
            {
                Vector2 pos = new Vector2(GameHost.ScreenWidth + 10, GameHost.Random.Next(0, 480));
                AnimatedSprite2 newLight = new AnimatedSprite2(Controller.DifficultyInfo, FieldType.Standard,
                                                               Anchor.Centre,
                                                               RestartTarget.Game, pos, 0.05f, false,
                                                               Color.White);
                newLight.Scale = new Vector2(GameHost.Random.Next(-500, -100), GameHost.Random.Next(-120, 0));
                Transformation s = new Transformation(TransformationType.Scale, 1, (float)(GameHost.Random.NextDouble() * 1.5 + 1), GameHost.Time, duration);
                Transformation f = new Transformation(TransformationType.Fade, 1, 0, GameHost.Time, duration);
                Transformation r = new Transformation(TransformationType.Rotation, (float)(GameHost.Random.NextDouble() * 4 - 2), (float)(GameHost.Random.NextDouble() * 4 - 2), GameHost.Time, duration);
                s.Easing = FadeDirection.In; f.Easing = FadeDirection.In; r.Easing = FadeDirection.In;
                newLight.transformations.Add(s);
                newLight.transformations.Add(f);
                newLight.transformations.Add(r);
                ForegroundLayer.AddSprite(newLight);
                GameHost.ParticlePhysics.AddParticle(newLight);
            }
        }
    }

    /// <summary>
    /// Picks a sample sprite, slides it in from a random edge, and then always spawns background
    /// sparks, even when no sample sprites exist.
    /// </summary>
    internal virtual void SpawnSampleSprite()
    {
        double side = GameHost.Random.NextDouble();

        if (SampleSprites != null && SampleSprites.Length != 0)
        {
            // With random order the index is chosen at random. It is still advanced by one after
            // the spawn.
            if (SkinManager.Current.RandomSampleOrder)
                SampleIndex = GameHost.Random.Next(0, SampleSprites.Length);

            AnimatedSprite2 sample = new AnimatedSprite2(SampleSprites[SampleIndex], FieldType.Standard, Anchor.BottomLeft, RestartTarget.Game, Vector2.Zero, 1, false, Color.White);

            // The slide distance is 0.625 of the texture width, over 700 ms. Sprites coming from
            // the right are flipped to face inward.
            Vector2 start = side > 0.5
                                ? new Vector2(GameHost.ScreenWidth, 480)
                                : new Vector2(-SampleSprites[SampleIndex].Width * 0.625f, 480);
            Vector2 end = side > 0.5
                              ? new Vector2(GameHost.ScreenWidth - SampleSprites[SampleIndex].Width * 0.625f, 480)
                              : new Vector2(0, 480);

            if (side > 0.5)
                sample.FlipEffects = SpriteEffects.FlipHorizontally;

            Transformation move = new Transformation(start, end, GameHost.Time, GameHost.Time + 700, FadeDirection.In);
            // Fades from full to nothing between 200 and 1200 ms after the spawn.
            sample.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, GameHost.Time + 200, GameHost.Time + 1200, FadeDirection.Out));
            sample.transformations.Add(move);
            Controller.ComboLayer.AddSprite(sample);

            SampleIndex = (SampleIndex + 1) % SampleSprites.Length;
        }

        SpawnBackgroundSparks();
    }

    /// <summary>
    /// Shakes the camera and launches 50 pairs of particles from the bottom corners. Each pair
    /// starts 10 ms after the last, so the burst spans 490 ms.
    /// </summary>
    internal void SpawnIntroParticles()
    {
        Controller.ShakeIntensity = 1;
        Controller.Camera.ApproachTargetScroll(1);

        for (int i = 0; i < 50; i++)
        {
            int time = Clock<int>.Read(AudioEngine.CurrentTime) + i * 10;
            int duration = time + GameHost.Random.Next(300, 1000);
            // Reduced effects cap the scale at 1 to 2.1 instead of 1 to 2.8.
            Transformation s = new Transformation(TransformationType.Scale, 1, (float)(GameHost.Random.NextDouble() * (ConfigManager.ReducedEffects ? 1.1 : 1.8) + 1), time, duration);
            Transformation f = new Transformation(TransformationType.Fade, 1, 0, time, duration);
            Transformation r = new Transformation(TransformationType.Rotation, (float)(GameHost.Random.NextDouble() * 4 - 2), (float)(GameHost.Random.NextDouble() * 4 - 2), time, duration);
            s.Easing = FadeDirection.In; f.Easing = FadeDirection.In; r.Easing = FadeDirection.In;
            Vector2 pos = new Vector2(30, 490);
            AnimatedSprite2 newParticle = new AnimatedSprite2(Controller.DifficultyInfo, FieldType.Standard,
                                                              Anchor.Centre,
                                                              RestartTarget.Audio, pos, 0.05f, false,
                                                              Color.White);
            newParticle.Scale = new Vector2(GameHost.Random.Next(300, 450), GameHost.Random.Next(-800, -700));
            newParticle.Lifetime = 60;
            newParticle.transformations.Add(s);
            newParticle.transformations.Add(f);
            newParticle.transformations.Add(r);
            ForegroundLayer.AddSprite(newParticle);
            GameHost.ParticlePhysics.AddParticle(newParticle);

            pos = new Vector2(GameHost.ScreenWidth - 30, 490);
            AnimatedSprite2 newParticle2 = new AnimatedSprite2(Controller.DifficultyInfo, FieldType.Standard,
                                                               Anchor.Centre,
                                                               RestartTarget.Audio, pos, 0.05f, false,
                                                               Color.White);
            newParticle2.Scale = new Vector2(GameHost.Random.Next(-450, -300), GameHost.Random.Next(-800, -700));
            newParticle2.Lifetime = 60;
            // The second particle of a pair reuses the same three Transformation objects as the
            // first.
            newParticle2.transformations.Add(s);
            newParticle2.transformations.Add(f);
            newParticle2.transformations.Add(r);
            ForegroundLayer.AddSprite(newParticle2);
            GameHost.ParticlePhysics.AddParticle(newParticle2);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void UpdateHitFlashes()
    {
        if (!Controller.IsHudVisible)
            return;

        // Example: BeatLength 500 and PlaybackRate 100 give 500 * 0.75 * 100 / 100 = 375.
        int flashLength = (int)(AudioEngine.BeatLength * 0.75 * 100 / AudioEngine.PlaybackRate);

        foreach (HitObject hitobject in Controller.Beatmap.HitObjects)
        {
            int length = flashLength;
            // Trimmed so the flash ends at the object's end time. A negative result means the
            // object has already ended, and it is skipped.
            if (length + Clock<int>.Read(AudioEngine.CurrentTime) > hitobject.EndTime)
                length = hitobject.EndTime - Clock<int>.Read(AudioEngine.CurrentTime);

            if (length >= 0 && !hitobject.isHitFinished && hitobject.IsWithinDisplayWindow)
            {
                float targetAlpha = 0;
                // Brightens the object's colour by at least 25 per channel, capped at 255. (200,
                // 50, 50) gets 25 and becomes (225, 75, 75). (0, 0, 100) gets 200 and becomes
                // (200, 200, 255).
                int s = Math.Max(25, 300 - hitobject.Colour.R - hitobject.Colour.G - hitobject.Colour.B);
                Color spriteColour = new Color((byte)Math.Min(hitobject.Colour.R + s, 255), (byte)Math.Min(hitobject.Colour.G + s, 255), (byte)Math.Min(hitobject.Colour.B + s, 255));

                if (ConfigManager.ShowHitLighting)
                {
                    // The lighting sprite fades in to 0.5 over 50 ms, then fades to 0 by twice the
                    // flash length.
                    AnimatedSprite2 p = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(2065990824), true, false, true, SkinSource.All), hitobject.SpriteCollection[0].LayoutMode, Anchor.Centre,
                                                            RestartTarget.Audio, hitobject.Position, 0, false, hitobject.Colour);
                    p.scaleValue = 1.2f;
                    p.transformations.Add(new Transformation(TransformationType.Fade, 0, 0.5f, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 50));
                    p.transformations.Add(new Transformation(TransformationType.Fade, 0.5f, targetAlpha, Clock<int>.Read(AudioEngine.CurrentTime) + 50, Clock<int>.Read(AudioEngine.CurrentTime) + length * 2));
                    p.isCulled = true;
                    Controller.Beatmap.SpriteManager.AddSprite(p);
                }

                // Each finished sprite is cloned one step deeper, tinted with the brightened
                // colour, and given only a new fade from 0.3 of its opacity down to 0.
                foreach (AnimatedSprite2 pr in hitobject.RenderedSprites)
                {
                    if (pr != null && pr.isFinishedFlag)
                    {
                        AnimatedSprite2 p2 = pr.Clone();
                        p2.DrawDepth += 0.1f;
                        p2.isCulled = true;
                        p2.isFlipped = false;
                        p2.Colour = spriteColour;
                        p2.transformations.RemoveAll(u => u.Type == TransformationType.Fade);
                        p2.transformations.Add(new Transformation(TransformationType.Fade, pr.Opacity * 0.3f, targetAlpha * pr.Opacity, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + length));
                        Controller.Beatmap.SpriteManager.AddSprite(p2);
                    }
                }
            }
        }
    }

    internal virtual void OnIntroStart(bool quit)
    {
        // The intro particles spawn only when quit is true.
        if (quit)
            SpawnIntroParticles();
    }

    /// <summary>
    /// Ignore: the object has Type bit 1 set and the object before it is stacked, in the display
    /// window and not yet finished. Shake: the first unfinished object still inside the miss window
    /// starts earlier than this one, or this object is 400 ms or more from now. Hit: every other
    /// case.
    /// </summary>
    internal virtual ShakeReaction ClassifyHitObject(HitObject currentNote)
    {
        if (((int)currentNote.Type & 1) > 0)
        {
            // IndexOf returns -1 for an object not in the list, and then the index > 0 test skips
            // the check.
            int index = Beatmap.HitObjects.IndexOf(currentNote);
            if (index > 0 && Beatmap.HitObjects[index - 1].StackCount > 0 && Beatmap.HitObjects[index - 1].IsWithinDisplayWindow && !Beatmap.HitObjects[index - 1].isHitFinished)
                return ShakeReaction.Ignore;
        }

        bool flag = true;
        // Only the first object, in list order, that is unfinished and still inside its miss
        // window is compared. The loop breaks right after it.
        foreach (HitObject hitObject in Beatmap.HitObjects)
            if (hitObject.StartTime + BeatmapData.HitWindowMiss > Clock<int>.Read(AudioEngine.CurrentTime) && !hitObject.isHitFinished)
            {
                if (hitObject.StartTime < currentNote.StartTime && hitObject != currentNote)
                    flag = false;
                break;
            }

        if (!flag || Math.Abs(currentNote.StartTime - Clock<int>.Read(AudioEngine.CurrentTime)) >= 400)
            return ShakeReaction.Shake;

        return ShakeReaction.Hit;
    }

    internal virtual void OnReplayChanged(bool hit)
    {
    }
}
