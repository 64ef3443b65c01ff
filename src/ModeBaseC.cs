using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Input;
using osu_common.Bancho.Objects;

/// <summary>
/// The rules of the catching mode: a catcher at the bottom of the field moves left and right with
/// the mode's keys (faster while dashing) and catches the objects as they fall. An object is
/// caught when it reaches the catcher's height within half the catcher's width of its centre.
/// </summary>
internal class ModeBaseC : GameplayObject
{
    /// <summary>
    /// The catcher's height on the 512x384 field.
    /// </summary>
    internal const float CatcherY = 340f;

    /// <summary>
    /// Field units a millisecond, walking and dashing.
    /// </summary>
    internal const float WalkSpeed = 0.5f;
    internal const float DashSpeed = 1f;

    /// <summary>
    /// The catcher's width at circle size 0; bigger circles make it narrower.
    /// </summary>
    private const float BaseCatcherWidth = 106.75f;

    internal float CatcherX = 256f;

    private AnimatedSprite2 catcher;
    private int lastFrameTime;

    internal ModeBaseC(GameplayComponent gameMode)
        : base(gameMode)
    {
    }

    /// <summary>
    /// Half the catcher's width: how far from its centre an object can land and be caught.
    /// </summary>
    internal float CatchRange
    {
        get
        {
            return BaseCatcherWidth * (1f - 0.7f * (BeatmapLibrary.SelectedBeatmapEntry.CircleSize - 5f) / 5f) / 2f;
        }
    }

    internal override Vector2 CursorOffset
    {
        get
        {
            return new Vector2(CatcherX, CatcherY);
        }
    }

    internal override BeatmapData CreateBeatmapData()
    {
        return new BeatmapData();
    }

    internal override void CreateComboCounter()
    {
        ComboCounter = new ScoreCounter2(Skin);
    }

    /// <summary>
    /// The full combo: one for each fruit.
    /// </summary>
    internal override void ApplyStartOffset()
    {
        MaxCombo = 0;
        foreach (HitObject hitObject in Beatmap.HitObjects)
            MaxCombo += Fruits(hitObject).Count;
        base.ApplyStartOffset();
    }

    internal override void CreatePlayfieldSprites()
    {
        catcher = new AnimatedSprite2(SkinManager.LoadTexture("fruit-catcher-idle", true, false, true, osu_common.SkinSource.All), FieldType.Gamefield512x384, Anchor.TopCentre, RestartTarget.Audio, new Vector2(CatcherX, CatcherY), 0.9f, true, Color.White);
        Beatmap.SpriteManager.AddSprite(catcher);
        lastFrameTime = Clock<int>.Read(AudioEngine.CurrentTime);
        base.CreatePlayfieldSprites();
    }

    /// <summary>
    /// Catching needs no click: the catcher is moved by the keys each frame, and objects are
    /// judged as they reach it.
    /// </summary>
    internal override bool IsClickHeld()
    {
        return false;
    }

    internal override void OnBeforeFrame()
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        int elapsed = Math.Max(0, time - lastFrameTime);
        lastFrameTime = time;

        // A replay (autoplay among them) moves the catcher itself.
        if (InputManager.ReplayFrame != null)
            CatcherX = InputManager.ReplayFrame.mouseX;
        else if (!InputState.ReplayMode && !GameplayComponent.IsAudioReset)
        {
            float speed = KeyboardHandler.IsKeyDown(KeyBindings.GetKey(Bindings.FruitsDash)) ? DashSpeed : WalkSpeed;
            if (KeyboardHandler.IsKeyDown(KeyBindings.GetKey(Bindings.FruitsLeft)))
                CatcherX -= speed * elapsed;
            if (KeyboardHandler.IsKeyDown(KeyBindings.GetKey(Bindings.FruitsRight)))
                CatcherX += speed * elapsed;
            CatcherX = MathHelper.Clamp(CatcherX, 0f, 512f);
        }
        if (catcher != null)
            catcher.Position = new Vector2(CatcherX, CatcherY);
        // The combo stands over the catcher's plate.
        ((ScoreCounter2)ComboCounter).SetHorizontalPosition((GameHost.FieldToScreenX(CatcherX) - GameHost.OffsetX) / GameHost.WindowRatio);

        // Each fruit that reached the catcher's height since the last frame is judged; a slider's
        // ticks are worth less than its head and end.
        foreach (HitObject hitObject in Beatmap.HitObjects)
        {
            if (hitObject.isHitFinished || hitObject.StartTime > time)
                continue;
            foreach (KeyValuePair<int, float> fruit in Fruits(hitObject))
            {
                if (fruit.Key <= time - elapsed || fruit.Key > time)
                    continue;
                bool tick = fruit.Key != hitObject.StartTime && fruit.Key != hitObject.EndTime;
                ApplyJudgement(IsCaught(fruit.Value, CatcherX, CatchRange) ? (tick ? HitResult.FruitTick : HitResult.Hit300) : HitResult.Miss, hitObject);
            }
            hitObject.isHitFinished = hitObject.EndTime <= time;
        }
        base.OnBeforeFrame();
    }

    /// <summary>
    /// When and where an object's fruits reach the catcher: a circle or spinner is one fruit, a
    /// slider one at its head, one at each tick and one at its end.
    /// </summary>
    private static List<KeyValuePair<int, float>> Fruits(HitObject hitObject)
    {
        List<KeyValuePair<int, float>> fruits = new List<KeyValuePair<int, float>> { new KeyValuePair<int, float>(hitObject.StartTime, hitObject.Position.X) };
        SliderObject slider = hitObject as SliderObject;
        if (slider == null)
            return fruits;
        foreach (int tick in slider.TickTimes)
        {
            if (tick > slider.StartTime && tick < slider.EndTime)
                fruits.Add(new KeyValuePair<int, float>(tick, slider.GetPositionAtTime(tick).X));
        }
        fruits.Add(new KeyValuePair<int, float>(slider.EndTime, slider.EndPosition.X));
        return fruits;
    }

    /// <summary>
    /// An object falling at x is caught by a catcher at catcherX when it lands within range of the
    /// catcher's centre.
    /// </summary>
    internal static bool IsCaught(float x, float catcherX, float range)
    {
        return Math.Abs(x - catcherX) <= range;
    }

    /// <summary>
    /// Automatic play: the catcher walks (or dashes, when walking is too slow) to where each
    /// fruit will land.
    /// </summary>
    internal override void LoadContent()
    {
        List<bReplayFrame> frames = new List<bReplayFrame>();
        InputState.ReplayScore.ReplayFrames = frames;
        // The play's own score gets the same list, and becomes the replay once play starts.
        GameplayComponent.ActiveMods.ReplayFrames = frames;
        float x = 256f;
        int time = -100000;
        frames.Add(new bReplayFrame(time, x, CatcherY, pButtonState.None));
        foreach (HitObject hitObject in Beatmap.HitObjects)
        {
            foreach (KeyValuePair<int, float> fruit in Fruits(hitObject))
            {
                float distance = Math.Abs(fruit.Value - x);
                int available = Math.Max(1, fruit.Key - time);
                pButtonState dash = distance / available > WalkSpeed ? pButtonState.Right1 : pButtonState.None;
                float speed = dash == pButtonState.None ? WalkSpeed : DashSpeed;
                int moveStart = Math.Max(time, fruit.Key - (int)Math.Ceiling(distance / speed));
                frames.Add(new bReplayFrame(moveStart, x, CatcherY, dash));
                x = fruit.Value;
                time = fruit.Key;
                frames.Add(new bReplayFrame(time, x, CatcherY, pButtonState.None));
            }
        }
    }
}
