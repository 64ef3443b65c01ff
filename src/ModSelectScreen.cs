/*
 * Builds the screen shown after a game, listing each player's score on a scrollable scoreboard and
 * showing the selected score's rank, mods and header details. Every scoreboard entry's background
 * raises Completed into OnEntrySelected, which lays out the board again, nudges that entry and
 * loads its score through LoadScore. CreateHud wires those handlers, then triggers the focused
 * entry so one score is loaded at once. Pause and exit requests are routed to the base pause and
 * resume helpers. QuitToMenu switches the game to match setup, and Dispose calls
 * MultiplayerRoom2.Cleanup before the base disposal.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

internal class ModSelectScreen : GameplayScreen
{
    internal ModSelectScreen(Game game)
        : base(game)
    {
    }

    public override void Draw()
    {
        base.Draw();
        GameplayComponent.GameContext.Draw();
    }

    protected override void Dispose(bool disposing)
    {
        MultiplayerRoom2.Cleanup();
        base.Dispose(disposing);
    }

    protected override void AddModIcons()
    {
        // Each enabled mod gets an icon placed 20 px left of the previous one and starting 500 ms
        // later. The first sits at x 360 and animates from 0 to 400 ms, and the second at x 340
        // from 500 to 900 ms.
        int delay = 0;
        float depthOffset = 0f;
        int x = 360;
        foreach (Mods mod in Enum.GetValues(typeof(Mods)))
        {
            // Every value of the Mods enum is tested against the score's mod flags, so icons
            // follow enum order rather than any order the player chose.
            if (ModFlags.ContainsFlag(currentScore.EnabledMods, mod))
            {
                // The icon grows from double size down to normal while fading in from transparent
                // over 400 ms.
                Transformation scale = new Transformation(TransformationType.Scale, 2f, 1f, GameHost.Time + delay, GameHost.Time + delay + 400);
                Transformation fade = new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time + delay, GameHost.Time + delay + 400);
                scale.Easing = FadeDirection.In;
                fade.Easing = FadeDirection.In;
                AnimatedSprite2 icon = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(70790850) + mod.ToString().ToLower(), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(x, 440f), 0.92f + depthOffset, true, Color.TransparentWhite);
                icon.transformations.Add(scale);
                icon.transformations.Add(fade);
                hudContainer.AddSprite(icon);
                delay += 500;
                // The small depth step gives later icons distinct layer depths: 0.92, 0.92001, and
                // so on.
                depthOffset += 1e-05f;
                x -= 20;
            }
        }
    }

    protected void ShowNotice(string playerName, Score score)
    {
        LoadScore(score);
    }

    private void OnEntrySelected(object sender, EventArgs e)
    {
        // The sender is the entry's background sprite, whose Tag was pointed back at its
        // ScoreEntry in CreateHud.
        ScoreEntry entry = (ScoreEntry)((AnimatedSprite2)sender).Tag;
        GameplayComponent.GameContext.LayoutItems(true);
        // The entry is moved 30 px left of its background's current position.
        entry.Animate(entry.Background.Position - new Vector2(30f, 0f), true, false);
        ShowNotice(entry.PlayerName, entry.Player);
    }

    protected override void AddRankIndicator(int delay)
    {
        // Only ranks ordered before F in the Rankings enum get an indicator.
        if (currentScore.Rank < Rankings.F)
        {
            // The main rank sprite shrinks from 1.4× to normal and fades to 0.4 alpha over the
            // 1000 ms after animationStart plus delay.
            AnimatedSprite2 rank = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(475703395) + currentScore.Rank.ToString(), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(180f, 270f), 0.3f, true, Color.TransparentWhite);
            Transformation t = new Transformation(TransformationType.Scale, 1.4f, 1f, animationStart + delay, animationStart + delay + 1000);
            t.Easing = FadeDirection.Out;
            rank.transformations.Add(t);
            t = new Transformation(TransformationType.Fade, 0f, 0.4f, animationStart + delay, animationStart + delay + 1000);
            t.Easing = FadeDirection.Out;
            rank.transformations.Add(t);
            hudContainer.AddSprite(rank);
            drawableList.Add(rank);

            // Ranks ordered before B also get a second copy at a higher depth. It starts as the
            // first animation ends, growing to 2× and fading from 0.4 to 0 over 400 ms. With a
            // delay of 200, that runs from 1200 to 1600 ms after animationStart.
            if (currentScore.Rank < Rankings.B)
            {
                rank = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1829147068) + currentScore.Rank.ToString(), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(180f, 270f), 0.9f, true, Color.TransparentWhite);
                t = new Transformation(TransformationType.Scale, 1f, 2f, animationStart + delay + 1000, animationStart + delay + 1400);
                t.Easing = FadeDirection.In;
                rank.transformations.Add(t);
                drawableList.Add(rank);
                t = new Transformation(TransformationType.Fade, 0.4f, 0f, animationStart + delay + 1000, animationStart + delay + 1400);
                t.Easing = FadeDirection.In;
                rank.transformations.Add(t);
                hudContainer.AddSprite(rank);
                drawableList.Add(rank);
            }
        }
    }

    protected override void CreateHud()
    {
        GameplayComponent.GameContext.Origin = new Vector2(515f, 120f);
        GameplayComponent.GameContext.Scoreboard.AllowScroll = true;

        TextSprite title;
        AnimatedSprite2 headerBackground;
        TextSprite text;

        // Each entry's background is turned into a clickable sprite. Its Completed event selects
        // the entry, and its loop transformation shifts its colour toward YellowGreen over 100 ms.
        foreach (ScoreEntry entry in GameplayComponent.GameContext.Items)
        {
            entry.Background.Texture = SkinManager.LoadTexture(Module1.sa<string>(-1572868691), true, false, true, SkinSource.All);
            entry.Background.Origin2 = new Vector2(26f, 20f);
            entry.Background.Completed += OnEntrySelected;
            entry.Background.hasAnimations = true;
            entry.Background.Tag = entry;
            entry.Background.LoopTransformation = new Transformation(entry.Background.Colour, Color.YellowGreen, 0, 100);
        }
        GameplayComponent.GameContext.Scoreboard.Alpha = 1f;

        title = new TextSprite(Module1.rx<string>(1478770222), 14f, new Vector2(400f, 60f), new Vector2(240f, 0f), 1f, true, Color.White, false);
        title.AlignCentre = true;
        hudContainer.AddSprite(title);

        // AddRankIndicator uses animationStart as its base time. It is set here before the focused
        // entry's selection is triggered on the next line.
        animationStart = GameHost.Time + 300;
        // Triggering Completed runs OnEntrySelected for the focused entry, so a score is loaded
        // without user input.
        GameplayComponent.GameContext.Focused.Background.TriggerCompleted();

        headerBackground = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 0f), 0.7f, true, Color.Black);
        // A single white pixel scaled to 1024×83 and tinted black forms the header bar behind the
        // three text lines.
        headerBackground.Scale = new Vector2(1024f, 83f);
        headerBackground.isCulledOnScreen = true;
        hudContainer.AddSprite(headerBackground);

        text = new TextSprite(Module1.ry<string>(8160336), 22f, new Vector2(0f, 0f), Vector2.Zero, 0.79f, true, Color.White, false);
        hudContainer.AddSprite(text);
        text = new TextSprite(Module1.sa<string>(-1498079924) + BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle, 16f, new Vector2(1f, 20f), Vector2.Zero, 0.79f, true, Color.White, false);
        hudContainer.AddSprite(text);
        text = new TextSprite(Module1.sa<string>(451352144) + currentScore.Date.ToString(Module1.rz<string>(684884528), GameHost.Culture), 16f, new Vector2(1f, 34f), Vector2.Zero, 0.79f, true, Color.White, false);
        hudContainer.AddSprite(text);

        resumeSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1707141051), true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(520f, 430f), 0.94f, true, new Color(255, 255, 255, 178));
        resumeSprite.Completed += OnResumeClicked;
        resumeSprite.hasAnimations = true;
        // The resume button pulses its alpha between 0.7 and 1 in a 200 ms loop. It starts at
        // about 70% opacity (178 of 255).
        resumeSprite.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1f, 0, 200);
        hudContainer.AddSprite(resumeSprite);

        // The winner frame appears only with at least two entries whose first two scores differ. A
        // single player or a tie at the top shows no winner.
        if (GameplayComponent.GameContext.Items.Count > 1 && GameplayComponent.GameContext.Items[0].Score != GameplayComponent.GameContext.Items[1].Score)
        {
            SkinTexture winnerTexture = ((PlayerSlot2)GameplayComponent.GameContext.Items[0]).Backdrop.Texture;
            AnimatedSprite2 winnerFrame = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1989139186), true, false, true, SkinSource.All), new Vector2(395f, 70f), 0.4f, true, Color.White);
            hudContainer.AddSprite(winnerFrame);
            if (winnerTexture != null)
            {
                AnimatedSprite2 winner = new AnimatedSprite2(winnerTexture, Anchor.Centre, new Vector2(457.5f, 142f), 0.41f, true, Color.White);
                // The backdrop is scaled so its longer side is 185 px. For example, a 370×200
                // texture gets a scale of 0.5.
                winner.scaleValue = 185f / Math.Max(winner.textureWidth, winner.textureHeight);
                hudContainer.AddSprite(winner);
                winner.MoveByWithEasing(new Vector2(0f, 200f), 2000, FadeDirection.In);
                winner.FadeInFromZero(1500);
            }
            winnerFrame.MoveByWithEasing(new Vector2(0f, 200f), 2000, FadeDirection.In);
            winnerFrame.FadeInFromZero(1500);
        }
    }

    protected override void ResolveCurrentScore()
    {
        // Resolving the score is handled here by the pause overlay helper, called with false.
        TryShowPauseOverlay(false);
    }

    protected override void OnExitRequested(object sender, EventArgs e)
    {
        TryResume(false);
    }

    protected override void QuitToMenu()
    {
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        CurrentLobby.ReturnedFromGame = true;
        GameHost.ChangeMode(GameMode.MatchSetup);
    }

    /// <summary>
    /// Left empty, so hiding the pause overlay does nothing on this screen.
    /// </summary>
    protected override void HidePauseOverlay()
    {
    }

    protected override void ShowPauseOverlay()
    {
        // With the score enabled, the base overlay is shown. Otherwise the screen is marked paused
        // while the overlay flag stays false, so nothing is displayed.
        if (currentScore.IsEnabled)
        {
            base.ShowPauseOverlay();
            return;
        }
        isPaused = true;
        pauseOverlayVisible = false;
    }
}
