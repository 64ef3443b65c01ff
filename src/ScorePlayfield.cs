/*
 * Builds and runs a column-based playfield. CreatePlayfieldSprites lays out the backdrop, column
 * strips, dividers, judgement line, key sprites, lighting and key labels from the skin settings
 * and ColumnLayout. CheckPlayerFlag then swaps key textures and lighting when a column's key state
 * changes between frames. LoadContent builds replay frames in which mouseX carries a column
 * bitmask. CalculateReplayRate simulates all-300 passes to pick the drain rate that
 * ApplyStartOffset installs. ApplyJudgement keeps a bonus meter clamped to 0..64 that scales bonus
 * score. ApplyMods sets SpeedScale and, under Flashlight, checks a resource's MD5 before creating
 * the overlay that UpdateFlashlight draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using osu.Graphics.Sprites;
using osu.Helpers;
using osu.Ruleset;
using osu.Ruleset.Replay;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu.Audio;
using osu.Configuration;
using osu.Graphics;
using osu.Graphics.Skinning;
using osu.Input;
using osu.Online.Drawable;
using osu.Ruleset.Components.Graph;
using osu.Ruleset.Objects;
using osudata;
using Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common.Helpers;
using osu.GameModes.Play.Components;
using osu.Graphics.UserInterface;
using pButtonState = osu_common.Bancho.Objects.pButtonState;
using Vector2 = Microsoft.Xna.Framework.Vector2;


internal class ScorePlayfield : GameplayObject
{
    /// <summary>
    /// Per-column arrays indexed by column, sized to ColumnLayout.ColumnCount in
    /// CreatePlayfieldSprites; CheckPlayerFlag swaps each key sprite between its two preloaded
    /// textures.
    /// </summary>
    private AnimatedSprite2[] keySprites;
    private SkinTexture[] pressedKeyTextures;
    private SkinTexture[] keyTextures;

    /// <summary>
    /// One looping lighting animation per column, shown on key press and faded out on release.
    /// </summary>
    private AnimatedSprite[] lightingSprites;

    /// <summary>
    /// Judgement-driven meter, kept in 0..64 by ApplyJudgement; its square root scales each bonus
    /// award, and CalculateReplayRate resets it to 0 before and after simulating.
    /// </summary>
    private int bonusMeter;

    public ScorePlayfield(GameplayComponent component) : base(component) { }

    public override void Dispose()
    {
        pressedKeyTextures = null;
        keyTextures = null;
        keySprites = null;

        lightingSprites = null;

        base.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void CreatePlayfieldSprites()
    {
        base.CreatePlayfieldSprites();

        var inputSettings = SkinManager.CurrentSettings;
        // Number of strips comes from the skin settings and may exceed ColumnCount; strips past
        // ColumnCount get their key sprites in the loop further down.
        var num = inputSettings.keyCodes.Count;

        // Black backdrop at y 414, starting 4 units left of the column area and 8 units wider than
        // FullWidth so it covers a 4-unit margin on each side.
        var sprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPadding - 4, 414), 0.805f, true, Color.Black) { isCulledOnScreen = true, Scale = new Vector2(8 + ColumnLayout.FullWidth, 66f), scaleValue = 1.6f };
        Beatmap.SpriteManager.AddSprite(sprite);

        // Running x for the strips, starting in the left margin so the widened first strip covers
        // it.
        var num2 = ColumnLayout.ColumnPadding - 4;
        for (int i = 0; i < num; i++)
        {
            Color col;
            // The colour key is formatted with the 1-based strip index; a strip with no configured
            // colour falls back to black.
            if (!inputSettings.colorsByName.TryGetValue(string.Format(Module1.ry<string>(-1252505252), i + 1), out col))
            {
                col = Color.Black;
            }
            // keyCodes act as widths here; the outer strips gain 4 units to fill the margins, so
            // four strips of width 30 become 34, 30, 30 and 34 (128 in total).
            var num3 = inputSettings.keyCodes[i] + ((i == 0 || i == num - 1) ? 4 : 0);

            sprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(num2, 0f), 0.6f, true, col) { isCulledOnScreen = true, Scale = new Vector2(num3, 414), scaleValue = 1.6f };
            Beatmap.SpriteManager.AddSprite(sprite);
            num2 += num3;
        }
        num2 = 0;
        // There is one divider per column boundary, including both outer edges, so keyStates must
        // hold num+1 entries; x advances only for j < num, which leaves the last divider on the
        // right edge.
        for (int j = 0; j < num + 1; j++)
        {
            sprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPadding + num2, 0), 0.61f, true, Color.White) { Opacity = 0.9f, isCulledOnScreen = true, Scale = new Vector2(0.7f, 414), scaleValue = 1.6f };
            if (inputSettings.keyStates[j])
            {
                Beatmap.SpriteManager.AddSprite(sprite);
            }
            if (j < num)
            {
                num2 += inputSettings.keyCodes[j];
            }
        }

        // Horizontal white line at y 400 across the columns, added only when the skin settings
        // mark it active.
        sprite = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPadding, 400), 0.62f, true, Color.White)
        {
            Opacity = 0.9f,
            isCulledOnScreen = true,
            Scale = new Vector2(ColumnLayout.FullWidth, 0.7f),
            scaleValue = 1.6f
        };

        if (inputSettings.isActive)
        {
            Beatmap.SpriteManager.AddSprite(sprite);
        }

        // Skin lookups include beatmap-supplied textures only when the selected beatmap's mode is
        // OsuMania.
        var destinationSource = BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.OsuMania ? SkinSource.All : SkinSource.ExceptBeatmap;

        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1644645058), destinationSource), FieldType.Standard, Anchor.CentreLeft, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPadding, 400), 0.62f, true, Color.White)
        {
            Opacity = 0.9f,
            isCulledOnScreen = true
        };
        // The x scale stretches the texture to exactly FullWidth whatever its pixel width.
        sprite.Scale = new Vector2((float)ColumnLayout.FullWidth / sprite.textureWidth, 0.9f);
        sprite.scaleValue = 1.6f;

        Beatmap.SpriteManager.AddSprite(sprite);

        // The two end pieces are anchored away from the columns: bottom-right at the left edge and
        // bottom-left at the right edge.
        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-642898076), destinationSource), FieldType.Standard, Anchor.BottomRight, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPadding, 480), 0.9f, true, Color.White);
        Beatmap.SpriteManager.AddSprite(sprite);

        sprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-30960418), destinationSource), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPadding + ColumnLayout.FullWidth, 480), 0.9f, true, Color.White);
        Beatmap.SpriteManager.AddSprite(sprite);

        keySprites = new AnimatedSprite2[ColumnLayout.ColumnCount];
        pressedKeyTextures = new SkinTexture[ColumnLayout.ColumnCount];
        keyTextures = new SkinTexture[ColumnLayout.ColumnCount];
        for (int i = 0; i < ColumnLayout.ColumnCount; i++)
        {
            // The pressed and normal textures are both loaded here, so CheckPlayerFlag only swaps
            // references; the pressed name is the column sprite name plus a fixed suffix.
            pressedKeyTextures[i] = SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[i] + Module1.rz<string>(-1586440636), destinationSource);
            keyTextures[i] = SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[i], destinationSource);
            // The key is centred in its column at position + weight/2 + 0.2, with its bottom at y
            // 480.
            keySprites[i] = new AnimatedSprite2(keyTextures[i], FieldType.Standard, Anchor.BottomCentre, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPositions[i] + ColumnLayout.ColumnWeights[i] / 2f + 0.2f, 480f), 0.92f, true, Color.White);
            keySprites[i].isCulledOnScreen = true;
            // x scale is weight × 1.6 / texture width, so weight 30 on a 48-pixel texture gives
            // 1.0.
            keySprites[i].Scale = new Vector2(ColumnLayout.ColumnWeights[i] * 1.6f / keySprites[i].textureWidth, 1);
            Beatmap.SpriteManager.AddSprite(keySprites[i]);
        }
        // Extra strips start after AccumulatedWidth and reuse the sprite of column 1; they are not
        // stored, so they never react to input.
        var trackPosition = ColumnLayout.ColumnPadding + ColumnLayout.AccumulatedWidth;
        for (int i = ColumnLayout.ColumnCount; i < num; i++)
        {
            sprite = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[1], destinationSource), FieldType.Standard, Anchor.BottomCentre, RestartTarget.Audio, new Vector2(trackPosition + inputSettings.keyCodes[i] / 2f + 0.2f, 480), 0.92f, true, Color.White);
            sprite.isCulledOnScreen = true;
            sprite.Scale = new Vector2(inputSettings.keyCodes[i] * 1.6f / sprite.textureWidth, 1);
            trackPosition += inputSettings.keyCodes[i];
            Beatmap.SpriteManager.AddSprite(sprite);
        }

        lightingSprites = new AnimatedSprite[ColumnLayout.ColumnCount];
        for (int i = 0; i < ColumnLayout.ColumnCount; i++)
        {
            // Lighting starts fully transparent; it becomes visible only through the fades added
            // in CheckPlayerFlag.
            lightingSprites[i] = new AnimatedSprite(SkinManager.LoadAnimation(Module1.rx<string>(602912149), destinationSource, true), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Audio, new Vector2(ColumnLayout.ColumnPositions[i], 413f), 0.72f, true, Color.TransparentWhite);
            // The per-frame delay is 140 divided by the frame count, so a full cycle lasts 140
            // whatever the frame count; 7 frames gives 20 each.
            lightingSprites[i].SetFrameDelay(140f / lightingSprites[i].FrameCount);
            lightingSprites[i].isCulledOnScreen = true;
            lightingSprites[i].IsPaused = false;
            lightingSprites[i].LoopType = LoopMode.LoopForever;
            lightingSprites[i].Scale = new Vector2(ColumnLayout.ColumnWeights[i] * 1.6f / lightingSprites[i].textureWidth, 1);
            Beatmap.SpriteManager.AddSprite(lightingSprites[i]);
        }

        for(int i = 0; i < ColumnLayout.ColumnCount; i++)
        {
            // Label font size is the column weight / 1.5, centred in the column at y 433.
            var keyLabel = new TextSprite(KeyBindings.GetKeyName(ColumnLayout.ColumnKeys[i]), ColumnLayout.ColumnWeights[i] / 1.5f, new Vector2(ColumnLayout.ColumnPositions[i] + ColumnLayout.ColumnWeights[i] / 2f, 433f), 0.93f, true, Color.Black) { TextBold = true };
            keyLabel.Anchor = Anchor.Centre;
            // Labels stay opaque for 500 after creation, then fade to 0 by 3500.
            keyLabel.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 500, GameHost.Time + 3500));
            Beatmap.SpriteManager.AddSprite(keyLabel);
        }
    }

    internal override void CheckPlayerFlag()
    {
        // Does nothing before loading finishes or while audio is being reset, because the sprite
        // arrays may not exist yet.
        if (!IsLoaded || GameplayComponent.IsAudioReset) return;

        for (int i = 0; i < ColumnLayout.ColumnCount; i++)
        {
            // Press edge: the key was up last frame and is down now.
            if (!InputState.LastColumnKeysDown[i] && InputState.ColumnKeysDown[i])
            {
                keySprites[i].Texture = pressedKeyTextures[i];
                lightingSprites[i].IsPaused = false;
                // Restarts the lighting from its first frame and fades it from 0.5 to 1 over 10
                // audio-time units.
                lightingSprites[i].Texture = lightingSprites[i].Textures[0];

                lightingSprites[i].transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.5f, 1f, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 10, FadeDirection.Out));
            }
            else if (InputState.LastColumnKeysDown[i] && !InputState.ColumnKeysDown[i])
            {
                // Release edge: restores the normal key texture, pauses and rewinds the lighting,
                // and fades it out over 140, the length of one lighting cycle.
                keySprites[i].Texture = keyTextures[i];
                lightingSprites[i].IsPaused = true;
                lightingSprites[i].ResetAnimation();

                lightingSprites[i].transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, Clock<int>.Read(AudioEngine.CurrentTime), Clock<int>.Read(AudioEngine.CurrentTime) + 140, FadeDirection.Out));
            }
        }
    }

    internal override void ApplyStartOffset()
    {
        // The simulated drain rate is computed first; HalfTime then scales it to 75%.
        GameplayClock.TrackDrainRate = CalculateReplayRate();

        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.HalfTime))
            GameplayClock.TrackDrainRate *= 0.75d;

        base.ApplyStartOffset();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void ApplyMods()
    {
        // SpeedScale spreads MaxScore over the beatmap's totalHitCount, times the mod multiplier;
        // with 500 hits and multiplier 1, each hit is worth MaxScore/500.
        SpeedScale = (double)GameConstants.MaxScore / (double)(Beatmap as ManiaPlayfield).totalHitCount * ModFlags.GetScoreMultiplier(GameplayComponent.ActiveMods.EnabledMods);

        // Easy without SuddenDeath grants two retries.
        if (!ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.SuddenDeath) && ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Easy))
        {
            RetryCount = 2;
        }

        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Flashlight))
        {
            Storyboard = new SpriteManager3(true);

            // MD5 of the embedded resource is compared byte by byte with a stored 16-byte array;
            // any mismatch sets isCorrupt.
            var data = ResourcesStore.ResourceManager.GetObject(Module1.sa<string>(-320328876)) as byte[];
            var array = CryptoHelper.GetMd5ByteArray(data);

            var array2 = Module1.rw<byte[]>(700624536);
            bool isCorrupt = false;

            for (int i = 0; i < 16; i++)
            {
                if (array[i] != array2[i])
                {
                    isCorrupt = true;
                    break;
                }
            }

            // On mismatch, the flag and the disabling of score submission are queued on the
            // scheduler rather than applied inline.
            if (isCorrupt) GameHost.Scheduler.Add(() =>
              {
                  GameplayComponent.InitialMode |= CheatDetectionFlags.FlashlightChecksumIncorrect;
                  GameplayComponent.AllowScoreSubmission = false;
              }, true);

            // The overlay texture is loaded under the same name as the hashed resource and drawn
            // on the 640x480 field at scale 1.4.
            OverlaySprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-320328876)), FieldType.Gamefield640x480, Anchor.CentreLeft, RestartTarget.Game, new Vector2(0, 220), 1, true, Color.White) { scaleValue = 1.4f };
            Storyboard.AddSprite(OverlaySprite);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void UpdateFlashlight()
    {
        if (ModFlags.ContainsFlag(GameplayComponent.ActiveMods.EnabledMods, Mods.Flashlight))
        {
            // The overlay counts as unusable if it has no texture or no valid texture for the
            // active graphics backend; in that case nothing is drawn.
            if (OverlaySprite.Texture == null ||
                (GameHost.UseOpenGl && !OverlaySprite.Texture.GlTexture.IsValid) || 
                (GameHost.UseDirectX && OverlaySprite.Texture.XnaTexture == null))
            {
                // Score.czr is cleared first, so the message, the request and the exit run once
                // until it is set again.
                if (Score.czr)
                {
                    Score.czr = false;
                    NotificationManager.ShowMessage(Module1.ry<string>(-838455186), 2000);
                    var bMessage = new bMessage(Module1.rw<string>(-338365976), Module1.ry<string>(152324290), Module1.rw<string>(-181985072));
                    BanchoClient.SendRequest(RequestType.Osu_SendIrcMessagePrivate, bMessage);
                    Controller.ExitGameplay();
                }
                return;
            }

            // An empty storyboard exits gameplay; the draw call below still runs in that frame.
            if (Storyboard.Sprites.Count == 0)
            {
                Controller.ExitGameplay();
            }
            Storyboard.DrawSprites();
        }
    }

    internal override void ApplySpunOutRecovery()
    {
        base.ApplySpunOutRecovery();
    }

    /// <summary>
    /// Left empty, so per-object judging does not happen through this override.
    /// </summary>
    internal override void JudgeCurrentHitObject()
    {
    }

    internal override Vector2 SpawnPosition => new Vector2(0, 135);

    internal override void OnPassed()
    {
        base.OnPassed();

        // The flag needs no misses, 50s or 100s and Katu under 10% of TotalHits: 99 of 1000
        // passes, 100 of 1000 fails; with zero TotalHits the division gives NaN, so the flag ends
        // false.
        if (Score.CountMiss + Score.Count50 + Score.Count100 == 0 && Score.CountKatu / (float)Score.TotalHits < 0.1f)
        {
            Score.dab = true;
        }
        else
        {
            Score.dab = false;
        }
    }

    /// <summary>
    /// Health counts as full at 160 or more on the gameplay clock's value.
    /// </summary>
    internal override bool HasFullHealth => GameplayClock.CurrentValue >= 160f;
    internal override bool AcceptsInput => false;
    internal override bool IsPerfect => Score.TotalHits == Beatmap.HitObjectCount;

    internal override bool IsClickHeld()
    {
        // Returns false while the storyboard controller was playing; otherwise true as soon as any
        // column's key changed state since the last frame.
        if (StoryboardController.WasPlaying) return false;
        for (int i = 0; i < ColumnLayout.ColumnCount; i++)
        {
            if (InputState.ColumnKeysDown[i] != InputState.LastColumnKeysDown[i])
                return true;
        }

        return false;
    }

    internal override BeatmapData CreateBeatmapData()
    {
        return new ManiaPlayfield();
    }

    internal override bool IsBreakTime => true;
    internal override void CreateGameClock()
    {
        GameplayClock = new SkinnedScreen(Skin);
    }
    internal override void CreateComboCounter()
    {
        ComboCounter = new ComboFlashScreen(Skin);

    }
    internal override bool IsComboMilestone {
        get {
            // True at every multiple of 100 from 100 upward; 0 is excluded.
            return ComboCounter.TargetCount > 99 && ComboCounter.TargetCount % 100 == 0;
        }
    }
    internal override bool ShowsProgressBar => false;
    internal override void ApplyJudgement(HitResult result, HitObject hitObject)
    {
        // Each result moves the meter and picks base points; a result not listed leaves points at
        // 0 and the meter unchanged.
        Controller.ApplyEnabledState();
        var points = 0;
        switch (result)
        {
            case HitResult.MissBemani:
                bonusMeter -= 32;
                points = 0;
                break;
            case HitResult.BemaniHit50:
                bonusMeter -= 16;
                points = 4;
                break;
            case HitResult.BemaniHit100:
                bonusMeter -= 8;
                points = 8;
                break;
            case HitResult.BemaniHit200:
                bonusMeter -= 4;
                points = 16;
                break;
            case HitResult.BemaniHit300:
                bonusMeter += 1;
                points = 32;
                break;
            case HitResult.BemaniHit300g:
                bonusMeter += 2;
                points = 32;
                break;
        }
        // The meter is clamped before it is used, so the award uses the updated value: at meter 64
        // with 32 points, sqrt gives 8, and 8 × 32 = 256 is scaled by SpeedScale / Points320 and
        // floored.
        bonusMeter = System.Math.Max(0, Math.Min(bonusMeter, 64));
        Score.BonusScore += (int)Math.Floor(Math.Sqrt(bonusMeter) * points * SpeedScale / GameConstants.Points320);

        ProcessedCount++;
        Controller.epa();
        base.ApplyJudgement(result, hitObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void LoadContent()
    {
        // Replaces any existing frame list with a fresh one that starts with an empty-key frame at
        // time 0; each frame's mouseX holds the bitmask of held columns.
        InputState.ReplayScore.ReplayFrames = new List<bReplayFrame>();

        var rawReplayFrames = InputState.ReplayScore.ReplayFrames;

        rawReplayFrames.Add(new bReplayFrame(0, 0, 0, pButtonState.None));

        for (int i = 0; i < Beatmap.HitObjectCount; i++)
        {
            var maniaObject = (ManiaHitObject)Beatmap.HitObjects[i];

            // The column's bit mask comes from ColumnLayout.PowerOfTwo; pressing adds it and a
            // negative mask releases it.
            int keyMask = ColumnLayout.PowerOfTwo(maniaObject.Column);

            AddKeyFrame(rawReplayFrames, maniaObject.StartTime, keyMask);

            if (maniaObject.NoteType == NoteType.Long)
            {
                // AddKeyFrame does not update later frames, so frames strictly between a long
                // note's start and end (inserted by earlier objects) get the bit toggled here to
                // keep the key held; then a release is added at the end.
                rawReplayFrames.ForEach(a => { 
                    if (a.time <= maniaObject.StartTime) return;
                    if (a.time >= maniaObject.EndTime) return;
                    a.mouseX = ToggleKey((int)a.mouseX, keyMask);
                });

                AddKeyFrame(rawReplayFrames, maniaObject.EndTime, -keyMask);
            }
            else
            {
                // Short notes are released 5 time units after being pressed.
                AddKeyFrame(rawReplayFrames, maniaObject.StartTime + 5, -keyMask);
            }
        }

        // The generated frames become the active mods' replay frames.
        GameplayComponent.ActiveMods.ReplayFrames = InputState.ReplayScore.ReplayFrames;
        GameplayComponent.ActiveMods.dac = Module1.rw<string>(-2084337192);
    }

    /// <summary>
    /// A positive m flips its bits in n; a negative m only clears the bits of -m when any are set.
    /// For example, n=5 with m=4 gives 1, n=5 with m=-1 gives 4, and n=4 with m=-1 stays 4.
    /// </summary>
    int ToggleKey(int n, int m)
    {
        if (m > 0)
            if ((n & m) > 0)
                n &= ~m;
            else
                n |= m;
        else
            if ((n & -m) > 0)
                n &= ~-m;
        return n;
    }
    /// <summary>
    /// Keeps the list sorted by time: with no earlier frame, appends a new one built from an empty
    /// mask; on an exact time match, toggles that frame in place; otherwise inserts after the last
    /// earlier frame, copying its mask and toggling it. For example, with frames at 0 and 100 and a
    /// new time of 50, the new frame goes at index 1 with frame 0's mask changed.
    /// </summary>
    void AddKeyFrame(List<bReplayFrame> frame, int time, int mask)
    {
        var _time = time;
        var lastFrameBeforeTime = frame.FindLastIndex(s => s.time <= _time);
        if (lastFrameBeforeTime < 0)
            frame.Add(new bReplayFrame(_time, ToggleKey(0, mask), 0, pButtonState.None));
        else if (frame[lastFrameBeforeTime].time == _time) {
            frame[lastFrameBeforeTime].mouseX = ToggleKey((int)frame[lastFrameBeforeTime].mouseX, mask);
        } else {
            frame.Insert(lastFrameBeforeTime + 1, new bReplayFrame(_time, ToggleKey((int)frame[lastFrameBeforeTime].mouseX, mask), 0, pButtonState.None));
        }
    }

    /// <summary>
    /// This simulates an all-300 run and keeps lowering the drain rate from 0.05 until no check
    /// fails. The map needs at least one hit object, because HitObjects[0] is read before the loop and the
    /// count is a divisor.
    /// </summary>
    internal double CalculateReplayRate()
    {
        double rate = 0.05d;
        // Thresholds interpolated from OverallDifficulty: num is the floor the clock must stay
        // above, num3 the minimum end value, and num4 the minimum average gain per object.
        double num = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 195d, 160d, 60d);
        double num2 = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 198d, 170d, 80d);
        double num3 = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 198d, 180d, 80d);
        double num4 = BeatmapLibrary.ComputeApproachRate(BeatmapLibrary.SelectedBeatmapEntry.OverallDifficulty, 8d, 4d, 0d);
        bool flag;


        do
        {
            // Every attempt resets combo, meter, clock, counter and bonus so that each rate is
            // tested from the same start.
            MaxCombo = 0;
            bonusMeter = 0;
            GameplayClock.OnEnter();
            ComboCounter.TargetCount = 0;
            GameplayComponent.ActiveMods.BonusScore = 0;

            double num5 = GameplayClock.CurrentValue;
            // The first gap runs from the first object's start minus the preempt time.
            var num6 = Beatmap.HitObjects[0].StartTime - BeatmapData.PreEmptTime;
            flag = false;

            var num7 = 0;
            var kStorageLinkCountTotal = Controller.Camera.BreakPeriods.Count;

            for (var j = 0; j < Beatmap.HitObjectCount; j++)
            {
                var hitObject = Beatmap.HitObjects[j];
                var num8 = num6;

                var num9 = 0;
                // Break periods are consumed in order, at most one per gap, and only when the
                // break lies wholly between the previous object's end and this object's start; its
                // duration is then left out of the drain.
                if (kStorageLinkCountTotal > 0 && num7 < kStorageLinkCountTotal)
                {
                    var kStorageLink = Controller.Camera.BreakPeriods[num7];
                    if (kStorageLink.StartTime >= num8 && kStorageLink.EndTime <= hitObject.StartTime)
                    {
                        num9 = kStorageLink.Duration;
                        num7++;
                    }
                }

                // Drain is rate × gap length: a 1000-unit gap with no break at rate 0.05 drains
                // 50.
                GameplayClock.Decrease(rate * (hitObject.StartTime - num6 - num9));
                num6 = hitObject.EndTime;

                if (GameplayClock.CurrentValue < num5) num5 = GameplayClock.CurrentValue;

                // Falling to the floor aborts this attempt and retries with the rate cut to 96%.
                if (GameplayClock.CurrentValue <= num)
                {
                    flag = true;
                    rate *= 0.96;
                    break;
                }

                // Each surviving object is judged a 300, which runs the full ApplyJudgement path,
                // including the bonus meter; the clock value after the judgement is stored on the
                // object.
                ApplyJudgement(HitResult.BemaniHit300, hitObject);
                MaxCombo++;
                hitObject.oUSqxF8giBFLR1Jpb74tGwg = GameplayClock.CurrentValue;
            }

            // The checks run in order, and only the first one that fails adjusts the values for
            // the next attempt; the loop ends once an attempt passes all three.
            if (!flag && GameplayClock.CurrentValue < num3)
            {
                flag = true;
                rate *= 0.94;
                BonusScale *= 1.01;
                HitScale *= 1.01;
            }

            // Average gain per object, counted above a base of 200, must reach num4; otherwise the
            // rate is cut and BonusScale and HitScale rise.
            var value = (GameplayClock.huy - 200d) / Beatmap.HitObjectCount;
            if (!flag && value < num4)
            {
                flag = true;
                rate *= 0.96;
                BonusScale *= 1.02;
                HitScale *= 1.01;
            }
        } while (flag);
        // Clears the meter left over from the simulation so that real play starts at zero.
        bonusMeter = 0;

        if (GameHost.IsTestMode)
        {
            if (Controller is GameplayOverlay overlay)
            {
                // In test mode, the overlay's count fields show the simulated bonus total and the
                // combo count.
                overlay.Count50 = GameplayComponent.ActiveMods.BonusScore;
                overlay.Count100 = ComboCounter.TargetCount;
            }
        }

        return rate;
    }
}
