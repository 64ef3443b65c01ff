/*
 * Runs an offset calibration screen. A reference beatmap's audio plays while circles slide from
 * right to left, and a metronome tick with a flash fires at the centre; the player shifts the
 * global offset with the arrow keys or mouse wheel until sight and sound line up. Initialize wires
 * up input, builds the sprites and either selects the reference beatmap or downloads it. Update
 * turns the audio clock into half-beat indices, spawns circles two beats ahead and ticks on the
 * matching index, with Widthify choosing which indices count. The accurate, drawn and lit flags
 * carry resets from the toggle buttons into Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu.Graphics.Sprites;

class CalibrationScreen : DrawableGameComponent
{
    SpriteManager3 spriteManager;
    TextSprite offsetText;
    ToggleButton buttonAccurate;
    AnimatedSprite2 flash;
    private List<AnimatedSprite2> circles;
    private const float TIME_PER_CIRCLE = 120;
    /// <summary>
    /// Milliseconds a circle takes to cross the screen, four beats; filled in lazily by Update.
    /// </summary>
    int timeB;
    AnimatedSprite2 background;

    /// <summary>
    /// One-shot request for Update to fade out every circle on screen; Update clears it straight
    /// after.
    /// </summary>
    bool accurate;
    /// <summary>
    /// While set, ticks are held back after a reset until one beat after the first new circle.
    /// </summary>
    bool lit;
    /// <summary>
    /// Set when the first circle after a reset spawns; that moment's audio time is kept in timeA.
    /// </summary>
    bool drawn;

    /// <summary>
    /// Equals 560, so the path to x=80 is centred on x=320, where the flash sits.
    /// </summary>
    private const int PLAYFIELD_CENTRE = (640 - 80);

    int timeA;
    /// <summary>
    /// Last half-beat index of the audio time that was checked for a tick.
    /// </summary>
    int timeDirty;
    /// <summary>
    /// Last half-beat index, shifted ahead by clickOffset, that was checked for a spawn.
    /// </summary>
    int beatLoc;
    ToggleButton buttonFast;
    ToggleButton buttonBack;
    /// <summary>
    /// Lead time of two beats by which a circle spawns ahead of its tick.
    /// </summary>
    private int clickOffset;
    /// <summary>
    /// Half the audio beat length, so the indices in Update count half-beats.
    /// </summary>
    double beatLength;

    static bool noTunerWarning;

    /// <summary>
    /// Remembered so Dispose can reselect and reload the beatmap that was active before.
    /// </summary>
    BeatmapEntry beatmapOriginal;

    internal CalibrationScreen(Game game)
        : base(game)
    {
    }

    public override void Initialize()
    {
        // Each of these subscriptions is removed again in Dispose.
        KeyboardHandler.OnKeyPressed += KeyboardHandler_OnKeyPressed;
        InputManager.OnWheelDown += incrementScore_OnClick;
        InputManager.OnWheelUp += incrementScore;

        #region Create Objects

        spriteManager = new SpriteManager3();

        MenuButtons menuButtons = new MenuButtons(new EventHandler(buttonBack_OnClick));
        spriteManager.AddSpriteList(menuButtons.Buttons);

        background = new AnimatedSprite2(SkinManager.LoadTexture(@"Menu/Backgrounds/menu-background", true, false, true, SkinSource.All),
            FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0, true, new Color(25, 25, 25));
        spriteManager.AddSprite(background);

        TextSprite title = new TextSprite("OptionsOffsetWizard", 16, new Vector2(320, 400),
            new Vector2(400, 0), 0.8F, true, Color.White, false);

        title.TextAlignment = HorizontalAnchor.Centre;
        title.Anchor = Anchor.TopCentre;
        spriteManager.AddSprite(title);

        flash = new AnimatedSprite2(SkinManager.LoadTexture(@"lighting", true, false, true, SkinSource.All),
            FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(320, 240), 0.8F, true, Color.White);
        flash.isCulledOnScreen = true;
        flash.Scale = new Vector2(.1f, 2);
        spriteManager.AddSprite(flash);

        offsetText = new TextSprite("Your current arrangement of the stars varies: ",
            30, new Vector2(50, 20), .8f, true, Color.White);
        spriteManager.AddSprite(offsetText);
        // The field is reassigned, so it ends up holding the number sprite that IncreaseOffset
        // rewrites, while the label stays only in the sprite manager.
        offsetText = new TextSprite(ConfigManager.Offset.ToString(), 30, new Vector2(250, 20), .8f, true, Color.YellowGreen);
        offsetText.TextShadow = true;
        spriteManager.AddSprite(offsetText);

        #region Buttons
        buttonAccurate = new ToggleButton(spriteManager, "Accurate", new Vector2(50, 80), .8f, false);
        // Any change only requests a reset: clear the circles, then hold ticks until a new circle
        // appears.
        buttonAccurate.ValueChanged += delegate(object sender, bool status)
        {
            accurate = true;
            drawn = false;
            lit = true;
        };

        buttonBack = new ToggleButton(spriteManager, "Back", new Vector2(50, 60), .8f, false);
        // Turning Back on switches Fast off and disables Accurate, and turning it off re-enables
        // Accurate; either way the same reset as the other toggles follows.
        buttonBack.ValueChanged += delegate(object sender, bool status)
        {
            if (status)
            {
                buttonAccurate.Disable();
                buttonFast.SetToggleState(false);
            }
            else
            {
                buttonAccurate.Enable();
            }

            accurate = true;
            drawn = false;
            lit = true;
        };

        buttonFast = new ToggleButton(spriteManager, "Fast", new Vector2(150, 60), .8f, false);
        buttonFast.ValueChanged += new StatusChangedHandler(buttonFast_OnStatusChanged);

        buttonAccurate.Enable();
        #endregion

        #endregion

        beatmapOriginal = BeatmapLibrary.SelectedBeatmapEntry;
        // The reference beatmap is looked up by a fixed hash and, if present, selected and its
        // audio loaded.
        BeatmapEntry b = BeatmapLibrary.FindBeatmapByHash("ztETE8ym1enzHQhrtBa6qjamfa8h55AyyQOixRIkgCCkxSrEpCpGd9RyTwIMdEc4gT6A");
        if (b != null)
        {
            BeatmapLibrary.SelectedBeatmapEntry = b;
            AudioEngine.LoadAudio(BeatmapLibrary.SelectedBeatmapEntry, false, false);
        }
        else
        {
            // When the beatmap is missing it is queued for download, and the completion and
            // library handlers are attached only if the overlay accepted the entry.
            DownloadEntry m = new DownloadEntry(3756, "2daedcea9fecf670b3252b3baa3f76ff", "rebirth_x_yukkuri_sketch-animation_sp_osu.osz", false, 0);
            if (NotificationOverlay.AddTracked(m))
            {
                m.OnComplete += new ResultHandler(OnDownloadComplete);
                BeatmapLibrary.Updated += BeatmapLibrary_Updated;
                NotificationManager.ShowMessage("Downloading beatmap (required)...", 4000);
            }
        }

        circles = new List<AnimatedSprite2>();

        base.Initialize();

        GameHost.LoadComplete();
    }

    void OnDownloadComplete(bool a)
    {
        // Completion is ignored once the player has left this screen.
        if (GameHost.CurrentMode == GameMode.OptionsOffsetWizard)
        {
            if (a)
            {
                BeatmapImportComponent.BeginImport(false);
            }
            else
            {
                NotificationManager.ShowMessage("Download failed. Aborting...", 4000);
            }
        }
    }

    void BeatmapLibrary_Updated(object sender, EventArgs e)
    {
        // Requests the current mode again whenever the library reports a change, such as after the
        // downloaded beatmap is imported.
        GameHost.ChangeMode(GameHost.CurrentMode, true);
    }

    void incrementScore(object sender, EventArgs e)
    {
        IncreaseOffset(1);
    }

    private void IncreaseOffset(int delta)
    {
        // Writes the shared config value directly, so the change outlasts this screen; delta is
        // negative for downward steps.
        ConfigManager.Offset += delta;
        offsetText.Text = ConfigManager.Offset.ToString();
        offsetText.ChangeColourFromMarker(Color.White, 200);
    }

    void incrementScore_OnClick(object sender, EventArgs e)
    {
        IncreaseOffset(-1);
    }

    /// <summary>
    /// Shared by the menu back button and the Escape key.
    /// </summary>
    static void buttonBack_OnClick(object sender, EventArgs e)
    {
        AudioEngine.FromOptions = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        GameHost.ChangeMode(GameMode.Options);
    }

    void buttonFast_OnStatusChanged(object sender, bool status)
    {
        // Keeps Fast and Back mutually exclusive, mirroring the Back handler.
        buttonBack.SetToggleState(false);
        buttonAccurate.Enable();

        accurate = true;
        drawn = false;
        lit = true;
    }

    void KeyboardHandler_OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key, bool first)
    {
        switch (key)
        {
            case Microsoft.Xna.Framework.Input.Keys.Up:
                // Holding Ctrl moves the offset in steps of 5 instead of 1.
                if (KeyboardHandler.ControlPressed)
                {
                    IncreaseOffset(5);
                }
                else
                {
                    IncreaseOffset(1);
                }
                break;
            case Microsoft.Xna.Framework.Input.Keys.Down:
                if (KeyboardHandler.ControlPressed)
                {
                    IncreaseOffset(-5);
                }
                else
                {
                    IncreaseOffset(-1);
                }
                break;
            case Microsoft.Xna.Framework.Input.Keys.Escape:
                buttonBack_OnClick(sender, null);
                break;
        }
    }

    void CreateCircle()
    {
        int timeMs = GameHost.Time;
        AnimatedSprite2 c = new AnimatedSprite2(SkinManager.LoadTexture(@"Play/osu/hitcircle", true, false, true, SkinSource.All), FieldType.Standard,
            Anchor.Centre, RestartTarget.Game, new Vector2(PLAYFIELD_CENTRE, 240), 0.8f, true, Color.White);

        // The times here use the game clock. With BeatLength 500, timeB is 2000: the circle fades
        // in over 0–300 ms, fades out over 1700–2000 ms, and squashes over 1000–1100 ms as it
        // passes x=320.
        c.transformations.Add(new Transformation(TransformationType.Fade, 0.0f, 1, timeMs, timeMs + 300));
        c.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, timeMs + timeB - 300, timeMs + timeB));
        c.transformations.Add(new Transformation(TransformationType.Movement, new Vector2(PLAYFIELD_CENTRE, 240), new Vector2(80, 240), timeMs, timeMs + timeB));

        c.isCulledOnScreen = true;
        c.Scale = new Vector2(.3f, 1.0f);
        c.transformations.Add(new Transformation(TransformationType.VectorScale, new Vector2(1, 1), new Vector2(.3f, 1), timeMs + timeB / 2, timeMs + timeB / 2 + 100));

        spriteManager.AddSprite(c);
        circles.Add(c);

        // Only the first circle after a reset records its audio time, which Update uses to decide
        // when ticks resume.
        if (!drawn)
        {
            drawn = true;
            timeA = (int)(Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.AudioOffset);
        }
    }

    protected override void Dispose(bool disposeManaged)
    {
        KeyboardHandler.OnKeyPressed -= KeyboardHandler_OnKeyPressed;
        InputManager.OnWheelDown -= incrementScore_OnClick;
        InputManager.OnWheelUp -= incrementScore;
        BeatmapLibrary.Updated -= BeatmapLibrary_Updated;

        if (beatmapOriginal != null)
        {
            // Reloads the earlier beatmap's audio before the sprites go away.
            BeatmapLibrary.SelectedBeatmapEntry = beatmapOriginal;
            AudioEngine.LoadAudio(BeatmapLibrary.SelectedBeatmapEntry, true, false);
        }

        spriteManager.Dispose();

        base.Dispose(disposeManaged);
    }

    public override void Update()
    {
        // After a loop the audio time restarts near zero. Without resetting the indices,
        // currentBeat and currentTime would stay below them and nothing would spawn or tick again.
        if (AudioEngine.Looped)
        {
            AudioEngine.ClearLooped();
            timeDirty = 0;
            beatLoc = 0;
            accurate = true;
        }
        // 4 beats * (max milliseconds per beat=1000) gives the above values.
        if (timeB == 0) timeB = (int)(4 * AudioEngine.BeatLength);
        // These values stay zero until BeatLength is nonzero, and after that they are kept.
        if (clickOffset == 0) clickOffset = (int)(2 * AudioEngine.BeatLength);
        if (beatLength == 0) beatLength = (AudioEngine.BeatLength / 2);

        double nttp = Clock<int>.Read(AudioEngine.CurrentTime) - AudioEngine.AudioOffset;
        // With BeatLength 500, beatLength is 250 and clickOffset is 1000, so at nttp 0 this index
        // is already 4. Spawn index k therefore fires 1000 ms (timeB/2) before tick index k, just
        // as the circle reaches the centre.
        int currentBeat = (int)((nttp + clickOffset) / beatLength);

        if (currentBeat > beatLoc)
        {
            beatLoc = currentBeat;

            if (Widthify(beatLoc))
            {
                CreateCircle();
            }
        }

        int currentTime = (int)(nttp / beatLength);

        if (currentTime > timeDirty)
        {
            timeDirty = currentTime;
            // Ticks only play after a circle exists and the hold-back has ended, and only on
            // indices Widthify accepts; each tick fades the flash from white to black over 80 ms.
            if (drawn && !lit)
            {
                if (Widthify(timeDirty))
                {
                    AudioEngine.PlaySample(AudioEngine.MetronomeTickSample, false);
                    flash.transformations.Add(new Transformation(Color.White, Color.Black, GameHost.Time, GameHost.Time + 80));
                }
            }
            else if (drawn && nttp > timeA + clickOffset / 2)
            {
                // The hold-back ends at the first index change past timeA plus one beat; with
                // timeA 3000 and clickOffset 1000, that is after 3500.
                lit = false;
            }
        }

        for (int i = 0; i < circles.Count; i++)
        {
            // A circle at or left of x=80 has finished its movement and is removed from both the
            // list and the manager.
            if (circles[i].Position.X <= 80)
            {
                spriteManager.RemoveSprite(circles[i]);
                circles.RemoveAt(i);
            }
        }

        if (accurate)
        {
            // Fades out every circle still on screen, so the old pattern does not mix with the new
            // one.
            circles.ForEach(delegate(AnimatedSprite2 c)
            {
                c.FadeOut(300);
                c.isFlipped = false;
            });

            accurate = false;
        }

        base.Update();
    }

    private bool Widthify(int time)
    {
        // The step in half-beats defaults to 2 (every beat); Fast gives 1 (every half-beat) and
        // Back gives 4 (every two beats).
        int fine = 2;
        if (buttonFast.IsOn)
        {
            fine = 1;
        }
        else if (buttonBack.IsOn)
        {
            fine = 4;
        }

        int announce = 0;
        // With Back and Accurate both on, accepted indices move by one beat: index 6 passes while
        // 4 does not.
        if (buttonBack.IsOn && buttonAccurate.IsOn)
        {
            announce = 2;
        }

        // The same rule picks both spawn and tick indices, so each accepted circle has a matching
        // tick.
        return time % fine == announce;
    }

    public override void Draw()
    {
        spriteManager.DrawSprites();

        base.Draw();
    }
}
