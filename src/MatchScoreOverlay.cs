/*
 * Builds and draws the score screen shown after a multiplayer team match. Initialize sets up a
 * static backdrop, the beatmap title, a team-coloured heading, two player selectors and one score
 * panel per team, then reports that loading is complete. _CreateScoreSet builds each team total
 * once by summing its players' counts and merging their HP graphs. _ShowScores turns either a
 * total or one player's Score into fading text sprites plus a TrailAnimator. Blue is always the
 * left panel and Red the right, offset by 362 pixels, and picking an entry in a selector rebuilds
 * only that side. Dispose removes the event handlers and releases the shared gameplay and room
 * state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu.Graphics.Sprites;

class MatchScoreOverlay : DrawableGameComponent
{
    /// <summary>
    /// Copied from GameplayComponent.PlayMode2 in Initialize before the slideout sprites and team
    /// totals are built. CatchTheBeat drops the geki and katu rows and uses a different set of
    /// slideout sprites.
    /// </summary>
    private PlayModes playMode;
    /// <summary>
    /// Holds every sprite on this screen. It is created in Initialize, drawn in Draw and disposed
    /// in Dispose; score panel sprites are added and removed from it as selections change.
    /// </summary>
    protected SpriteManager3 Sprites;

    /// <summary>
    /// Trail animator for the left (Blue) panel. _ShowScores replaces it on each call for Blue, and
    /// Draw skips it while it is null.
    /// </summary>
    private TrailAnimator _Timing;
    /// <summary>
    /// Blue team total built by _CreateScoreSet and shown when the left selector is on index 0.
    /// </summary>
    private Score _ScoreSetLeft;
    /// <summary>
    /// Left selector: index 0 is the team total and index i+1 is room slot i, filled only for Blue
    /// players.
    /// </summary>
    private GroupSelector _NameLeft;
    /// <summary>
    /// Trail animator for the right (Red) panel, replaced on each call of _ShowScores for Red.
    /// </summary>
    private TrailAnimator _ScoreRight_;
    /// <summary>
    /// Red team total, shown when the right selector is on index 0.
    /// </summary>
    private Score _ScoreSetRight;
    /// <summary>
    /// Right selector, using the same slot+1 index scheme for every player who is not Blue.
    /// </summary>
    private GroupSelector _NameRight;

    /// <summary>
    /// Sprites that currently make up the left panel. _ShowScores removes them from Sprites and
    /// clears this list before adding new ones, so only one panel per side is ever shown.
    /// </summary>
    private readonly List<AnimatedSprite2> _ScoresLeft = new List<AnimatedSprite2>();
    private readonly List<AnimatedSprite2> _ScoresRight = new List<AnimatedSprite2>();

    /// <summary>
    /// Icons and labels for both sides, built by _InitSlideoutSprites in one list. Each pass of
    /// that method shifts only the entries it appended itself.
    /// </summary>
    private readonly List<AnimatedSprite2> _SlideoutSprites = new List<AnimatedSprite2>();

    /// <summary>
    /// Does no setup of its own; every sprite and score set is created in Initialize.
    /// </summary>
    internal MatchScoreOverlay(Game game)
        : base(game)
    {
    }

    /// <summary>
    /// Order matters here: playMode must be set before the slideout sprites and team totals are
    /// built, and both totals must exist before _ShowScores is called with targetPlayer 0, because
    /// it reads _ScoreSetLeft and _ScoreSetRight.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Initialize()
    {
        // Makes the scoreboard fully visible, turns mouse and keyboard input back on and resets
        // the recorded last button to 0 before the screen is built.
        GameplayComponent.GameContext.Scoreboard.Visible = true;
        GameplayComponent.GameContext.Scoreboard.Alpha = 1f;
        InputState.MouseButtonsDisabled = false;
        InputState.KeyboardDisabled = false;
        InputState.LastButton = 0;
        // Both handlers are removed in Dispose by the same method references, so the two
        // registrations must stay paired.
        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyEventHandler(HandleKeyPressed);
        MatchEvents.MatchChanged += OnMatchChanged;

        //create everything
        Sprites = new SpriteManager3();
        // Backdrop centred at (530,170) at depth 0.05. It turns a full 2π radians every 20000 ms,
        // starting now.
        AnimatedSprite2 background = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(961909032)), FieldType.Standard,
            Anchor.Centre, RestartTarget.Game, new Vector2(530, 170), 0.05f, true, Color.White);
        background.isCulled = true;
        background.isLooping = true;
        background.transformations.Add(new Transformation(TransformationType.Rotation, 0, 2*(float)Math.PI, GameHost.Time, GameHost.Time + 20000));
        // Setting Loop on this first transformation makes the rotation start again after each 20 s
        // turn.
        background.transformations[0].Loop = true;
        Sprites.AddSprite(background);

        // A skin-specific texture is loaded only when the current skin's name equals a fixed
        // string. Otherwise a texture is loaded from all skin sources and tinted (146,148,214),
        // while the skin-specific one keeps white.
        SkinTexture creatorIcon = null;
        if (SkinManager.Current.Name == Module1.ry<string>(-1372031082))
            creatorIcon = SkinManager.LoadTexture(Module1.ry<string>(558161648));
        SkinTexture creatorTexture = creatorIcon;
        if (creatorIcon == null)
            creatorTexture = SkinManager.LoadTexture(Module1.rx<string>(-928478488), true, false, true, SkinSource.All);
        AnimatedSprite2 creator = new AnimatedSprite2(creatorTexture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            Vector2.Zero, 0f, true, creatorIcon != null ? Color.White : new Color(146, 148, 214));
        Sprites.AddSprite(creator);

        // Placed at (5,423) with alpha 178 of 255, about 70%. Its looping fade runs from 0.7 to 1
        // over 200 ms. When it raises Completed, HideSlider leaves this screen through
        // OpenMatchSetup.
        AnimatedSprite2 meSlider = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1707141051), true, false, true, SkinSource.All),
            FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(5, 423), 0.94f, true, new Color((byte) 255, (byte) 255, (byte) 255, (byte) 178));
        meSlider.Completed += HideSlider;
        meSlider.hasAnimations = true;
        meSlider.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1, 0, 200);
        Sprites.AddSprite(meSlider);

        // Drawn at (360,0) at depth 0.8, using the same loading flags as the other skin textures.
        AnimatedSprite2 specialBackground = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1119223536), true, false, true, SkinSource.All),
            FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(360, 0), 0.8f, true, Color.White);
        Sprites.AddSprite(specialBackground);

        // One white pixel scaled to 1024x83 and tinted black forms a solid bar across the top. It
        // sits at depth 0.7, below the title text at 0.79.
        AnimatedSprite2 overlay = new AnimatedSprite2(GameHost.WhitePixel,
            FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0, 0), 0.7f, true,
            Color.Black);
        overlay.Scale = new Vector2(1024, 83);
        overlay.isCulledOnScreen = true;
        Sprites.AddSprite(overlay);

        // First line shows the selected beatmap's display title. The variable is then reused for a
        // second line at (1,20), which is a fixed prefix plus the beatmap version in a smaller
        // size.
        TextSprite username = new TextSprite(BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle, 22, new Vector2(0, 0),
            Vector2.Zero, 0.79f, true, Color.White, false);
        Sprites.AddSprite(username);
        username = new TextSprite(Module1.ry<string>(1948618951) + BeatmapLibrary.SelectedBeatmapEntry.Version, 16, new Vector2(1, 20), Vector2.Zero,
            0.79f, true, Color.White, false);
        Sprites.AddSprite(username);

        TextSprite modeDisplay = null;
        // Heading choice: a Blue win takes precedence, then a Red win. If neither team won, the
        // local slot's team picks the blue or red text. Every variant sits at (320,85) in its team
        // colour.
        SlotTeams localTeam = MultiplayerRoom2.LocalSlot.Team;
        if (MultiplayerRoom2.TeamWon(SlotTeams.Blue))
        {
            modeDisplay = new TextSprite(Module1.sa<string>(913401023), 20, new Vector2(320, 85), Vector2.Zero, 1, true,
                Color.Blue, false);
        }
        else if (MultiplayerRoom2.TeamWon(SlotTeams.Red))
        {
            modeDisplay = new TextSprite(Module1.rx<string>(-1836674958), 20, new Vector2(320, 85), Vector2.Zero, 1, true,
                Color.Red, false);
        }
        else
        {
            switch (localTeam)
            {
                case SlotTeams.Blue:
                    modeDisplay = new TextSprite(Module1.rw<string>(512963971), 20, new Vector2(320, 85), Vector2.Zero, 1, true,
                        Color.Blue, false);
                    break;
                case SlotTeams.Red:
                    modeDisplay = new TextSprite(Module1.rz<string>(216112468), 20, new Vector2(320, 85), Vector2.Zero, 1, true,
                        Color.Red, false);
                    break;
            }
        }
        // The heading is bolded and re-anchored to its centre after creation, whichever branch
        // built it.
        modeDisplay.TextBold = true;
        modeDisplay.Anchor = Anchor.Centre;
        Sprites.AddSprite(modeDisplay);

        // The two selectors sit 360 pixels apart at y=113.
        _NameLeft = new GroupSelector(Sprites, 3, new Vector2(46, 113), 0.8f, true,
            Color.BlueViolet, 40);
        _NameRight = new GroupSelector(Sprites, 3, new Vector2(406, 113), 0.8f, true,
            Color.BlueViolet, 40);

        // Index 0 on each selector gets a fixed label and is selected, so both panels open on the
        // team totals.
        _NameLeft.SetText(Module1.rw<string>(527638997), 0);
        _NameRight.SetText(Module1.rz<string>(1969723077), 0);
        _NameLeft.Select(0);
        _NameRight.Select(0);

        // Picking an entry rebuilds that side without animation. The selector id is passed on as
        // targetPlayer, so 0 means the team total and n means MultiplayerRoom2.Players[n-1].
        _NameLeft.SelectionChanged +=
        (ccId, c) => { _ShowScores(SlotTeams.Blue, (int)ccId, false); };
        _NameRight.SelectionChanged +=
        (ccId, c) => { _ShowScores(SlotTeams.Red, (int)ccId, false); };

        //Set player names
        for (int i = 0; i < MultiplayerRoom2.Players.Count; i++)
        {
            // Empty slots are skipped. A Blue player goes to the left selector and any other team
            // to the right, at index slot+1. Selector indexes therefore follow room slot numbers
            // rather than a running count per team.
            ScoreEntry user = MultiplayerRoom2.Players[i];
            if (user == null) continue;

            (user.Team == SlotTeams.Blue ? _NameLeft : _NameRight).SetText(user.PlayerName, i + 1);
        }

        // Both score bars use the same texture at (1,97) and (361,97), scaled 0.715 by 0.77 at
        // full opacity.
        AnimatedSprite2 scorebarLeft = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1932211359), true, false, true, SkinSource.All),
            FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(1, 97), 0.79f, true, Color.White);
        scorebarLeft.Opacity = 1;
        scorebarLeft.isCulledOnScreen = true;
        scorebarLeft.Scale = new Vector2(0.715f, 0.77f);

        AnimatedSprite2 scorebarRight = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1932211359), true, false, true, SkinSource.All),
            FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(361, 97), 0.79f, true, Color.White);
        scorebarRight.Opacity = 1;
        scorebarRight.isCulledOnScreen = true;
        scorebarRight.Scale = new Vector2(0.715f, 0.77f);

        Sprites.AddSprite(scorebarLeft);
        Sprites.AddSprite(scorebarRight);

        // Read here because _InitSlideoutSprites and _CreateScoreSet both branch on playMode.
        playMode = GameplayComponent.PlayMode2;
        _InitSlideoutSprites();

        // Built once. Later selections of index 0 reuse these objects instead of summing again.
        _ScoreSetLeft = _CreateScoreSet(SlotTeams.Blue);
        _ScoreSetRight = _CreateScoreSet(SlotTeams.Red);

        // The first display is animated, so the first row starts fading in 1300 ms from now.
        _ShowScores(SlotTeams.Blue, 0, true);
        _ShowScores(SlotTeams.Red, 0, true);

        // base.Initialize runs only after all sprites and both panels exist.
        base.Initialize();

        // Called last, once the whole screen has been built.
        GameHost.LoadComplete();
    }

    /// <summary>
    /// Completed handler of the sprite at (5,423); it switches to match setup.
    /// </summary>
    private void HideSlider(object sender, EventArgs e)
    {
        OpenMatchSetup();
    }

    private void OnMatchChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Builds a team total for the current mode. Hit counts, TotalScore and MaxCombo are summed
    /// over every player on the team who has a Score. HP graphs are averaged point by point for
    /// TeamVs, or merged by time for TagTeamVs.
    /// </summary>
    Score _CreateScoreSet(SlotTeams team)
    {
        // A fresh Score for the current mode receives the sums, so the players' own Score objects
        // are never written to.
        Score set = ScoreFactory.CreateForMode(playMode);
        int userCtr = 0;
        // HpGraph starts as an empty list, so a team without any graphs still gets a non-null
        // graph.
        set.HpGraph = new List<Vector2>();
        // The dictionary is keyed by X and kept sorted, so merged points come out in ascending X
        // order.
        SortedDictionary<float, float> graphPoints = new SortedDictionary<float, float>();
        for (int i = 0; i < MultiplayerRoom2.Players.Count; i++)
        {
            ScoreEntry user = MultiplayerRoom2.Players[i];
            if (user == null) continue;

            Score userSet = user.Player;
            // Players with no Score, or on the other team, are skipped and do not advance userCtr.
            if (userSet == null || user.Team != team) continue;

            // MaxCombo is summed like the counts, so the total is the sum of the included players'
            // MaxCombo values. _ShowScores shows fixed text instead of this number for index 0.
            set.MaxCombo += userSet.MaxCombo;
            set.TotalScore += userSet.TotalScore;
            set.Count300 += userSet.Count300;
            set.CountGeki += userSet.CountGeki;
            set.Count100 += userSet.Count100;
            set.CountKatu += userSet.CountKatu;
            set.Count50 += userSet.Count50;
            set.CountMiss += userSet.CountMiss;

            if (userSet.HpGraph != null)
            {
                // TeamVs averages the graphs. userCtr counts every included player, including
                // those without a graph, and the running mean weights by that count.
                if (MultiplayerRoom2.eki.matchTeamType == MatchTeamTypes.TeamVs)
                {
                    // The first included player's graph is copied as-is and fixes the X values.
                    if (userCtr == 0)
                    {
                        //first time we include someone
                        set.HpGraph.AddRange(userSet.HpGraph);
                    }
                    else
                    {
                        //average the values point by point
                        for (int k = Math.Min(set.HpGraph.Count, userSet.HpGraph.Count) - 1; k >= 0; k--)
                        {
                            set.HpGraph[k] = new Vector2(set.HpGraph[k].X,
                                (set.HpGraph[k].Y * userCtr + userSet.HpGraph[k].Y) / (userCtr + 1));
                        }
                    }
                }
                else
                {
                    //keep the first value seen for each point
                    foreach (Vector2 point in userSet.HpGraph)
                    {
                        // For any other team type, each X keeps the Y of the first player in slot
                        // order who has a point there. Later players add only the X values not
                        // seen yet.
                        if (!graphPoints.ContainsKey(point.X)) graphPoints.Add(point.X, point.Y);
                    }
                }
            }

            // Counts every included player, with or without a graph.
            userCtr++;
        }

        // The merged points are copied out only for TagTeamVs, in ascending X. Under any team type
        // other than TeamVs and TagTeamVs, HpGraph stays empty.
        if (MultiplayerRoom2.eki.matchTeamType == MatchTeamTypes.TagTeamVs)
        {
            foreach (KeyValuePair<float, float> point in graphPoints)
                set.HpGraph.Add(new Vector2(point.Key, point.Value));
        }

        return set;
    }

    /// <summary>
    /// Rebuilds one side's panel from a Score. Each row fades in right after the previous one: with
    /// animate, d is 400 ms and rows start after a 1300 ms wait; without it, d is 20 ms and there
    /// is no wait. Afterwards every sprite is shrunk toward (40,160) and moved to its team's side.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void _ShowScores(SlotTeams team, int targetPlayer, bool animate)
    {
        // Catch mode leaves out the geki and katu rows and moves the miss row up.
        bool isCatch = playMode == PlayModes.CatchTheBeat;
        // All fades are timed from this moment. targetPlayer 0 shows the team total; any other n
        // shows Players[n-1].Player.
        int timeOffset = GameHost.Time;

        //set stuffs
        Score set = targetPlayer == 0
            ? (team == SlotTeams.Blue ? _ScoreSetLeft : _ScoreSetRight)
            : MultiplayerRoom2.Players[targetPlayer - 1].Player;

        //clear last
        List<AnimatedSprite2> scoreCollection = team == SlotTeams.Blue ? _ScoresLeft : _ScoresRight;
        // Old sprites for this side leave the sprite manager before new ones are added, so
        // repeated selections never stack.
        Sprites.RemoveSpriteList(scoreCollection);
        scoreCollection.Clear();

        TrailAnimator scoreTransform;

        // Animated timing example for a non-catch map: 300s fade from 1300 to 1700 ms, then 100s,
        // 50s, geki, katu, misses, max combo and accuracy follow every 400 ms. The total score
        // starts at 4500 ms and lasts 2d, ending at 5300 ms. Without animation, accuracy runs from
        // 140 to 160 ms and the total from 160 to 200 ms.
        int extraDelay = animate ? 1300 : 0;
        int d = animate ? 400 : 20;

        //COUNT 300's
        AnimatedSprite2 count300 = new TextSprite2(string.Format(Module1.rz<string>(-8957840), set.Count300),
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(80, 135), 0.8f, true, Color.TransparentWhite);
        // The same 1.12 scale is used on every count row, then multiplied by 0.66 in the loop
        // below to give 0.7392.
        count300.scaleValue = 1.12f;
        Transformation count300Transform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
        // Advancing by d right after scheduling a row makes the next row start exactly when this
        // one finishes.
        extraDelay += d;
        count300Transform.Easing = FadeDirection.In;
        count300.transformations.Add(count300Transform);
        scoreCollection.Add(count300);

        //COUNT 100's
        AnimatedSprite2 count100 = new TextSprite2(string.Format(Module1.rw<string>(534976510), set.Count100),
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(80, 195), 0.8f, true, Color.TransparentWhite);
        count100.scaleValue = 1.12f;
        Transformation count100Transform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
        extraDelay += d;
        count100Transform.Easing = FadeDirection.In;
        count100.transformations.Add(count100Transform);
        scoreCollection.Add(count100);

        //COUNT 50's
        AnimatedSprite2 count50 = new TextSprite2(string.Format(Module1.ry<string>(-1796347033), set.Count50),
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(80, 255), 0.8f, true, Color.TransparentWhite);
        count50.scaleValue = 1.12f;
        Transformation count50Transform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
        extraDelay += d;
        count50Transform.Easing = FadeDirection.In;
        count50.transformations.Add(count50Transform);
        scoreCollection.Add(count50);

        // Without catch mode, two extra rows are added in a second column at x=280, each pushing
        // the later rows back by another d.
        if (!isCatch)
        {
            //COUNT GEKI
            AnimatedSprite2 countgeki = new TextSprite2(string.Format(Module1.sa<string>(-577760421), set.CountGeki),
                SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
                new Vector2(280, 135), 0.8f, true, Color.TransparentWhite);
            countgeki.scaleValue = 1.12f;
            Transformation countgekiTransform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
            extraDelay += d;
            countgekiTransform.Easing = FadeDirection.In;
            countgeki.transformations.Add(countgekiTransform);
            scoreCollection.Add(countgeki);

            //COUNT KATU
            AnimatedSprite2 countkatu = new TextSprite2(string.Format(Module1.rx<string>(-240304736), set.CountKatu),
                SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
                new Vector2(280, 195), 0.8f, true, Color.TransparentWhite);
            countkatu.scaleValue = 1.12f;
            Transformation countkatuTransform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
            extraDelay += d;
            countkatuTransform.Easing = FadeDirection.In;
            countkatu.transformations.Add(countkatuTransform);
            scoreCollection.Add(countkatu);
        }

        //COUNT MISSES
        AnimatedSprite2 countmiss = new TextSprite2(string.Format(Module1.ry<string>(-1796347033), set.CountMiss),
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(280, (isCatch ? 160 : 280) - 25), 0.8f, true, Color.TransparentWhite);
        // The row's y is 135 in catch mode and 255 otherwise. After the 0.66 shift this becomes
        // 161.5 or 240.7.
        countmiss.scaleValue = 1.12f;
        Transformation countmissTransform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
        extraDelay += d;
        countmissTransform.Easing = FadeDirection.In;
        countmiss.transformations.Add(countmissTransform);
        scoreCollection.Add(countmiss);

        //MAX COMBO
        AnimatedSprite2 maxCombo = new TextSprite2(targetPlayer == 0 ? Module1.sa<string>(595007193) : string.Format(Module1.rw<string>(534976510), set.MaxCombo),
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(15, 330), 0.8f, true, Color.TransparentWhite);
        // For the team total (targetPlayer 0) a fixed string is shown instead of the summed
        // MaxCombo. A single player shows their own combo.
        maxCombo.scaleValue = 1.12f;
        Transformation maxComboTransform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
        extraDelay += d;
        maxComboTransform.Easing = FadeDirection.In;
        maxCombo.transformations.Add(maxComboTransform);
        scoreCollection.Add(maxCombo);

        //ACCURACY
        AnimatedSprite2 accuracySprite = new TextSprite2(string.Format(Module1.rw<string>(1486152570), set.Accuracy * 100.0f),
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game,
            new Vector2(194, 330), 0.8f, true, Color.TransparentWhite);
        // Accuracy is multiplied by 100 before formatting.
        accuracySprite.scaleValue = 1.12f;
        Transformation accuracyTransform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d);
        accuracyTransform.Easing = FadeDirection.In;
        accuracySprite.transformations.Add(accuracyTransform);
        scoreCollection.Add(accuracySprite);
        // Advanced after the sprite is added, unlike the rows above, but the total-score row still
        // starts when accuracy ends.
        extraDelay += d;

        //TOTAL SCORE
        string totalScoreString = string.Format(Module1.ry<string>(2094872879), set.TotalScore);
        // Centred at (180,94), larger than the rows, and starting at opacity 0. Its fade lasts
        // twice as long as a row's.
        AnimatedSprite2 totalScore = new TextSprite2(totalScoreString,
            SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Game,
            new Vector2(180, 94), 0.8f, true, Color.White);
        totalScore.scaleValue = 1.2f;
        totalScore.Opacity = 0;
        Transformation tsTransform = new Transformation(TransformationType.Fade, 0, 1, timeOffset + extraDelay, timeOffset + extraDelay + d * 2);
        tsTransform.Easing = FadeDirection.In;
        totalScore.transformations.Add(tsTransform);
        scoreCollection.Add(totalScore);

        // Red panels are moved right by 362 pixels, matching the right score bar and the second
        // slideout pass.
        int offset = 0;
        if (team == SlotTeams.Red)
            offset = 362;

        float shift = 0.66f;
        // Every sprite is shrunk by 0.66 about (40,160) and then moved down 18. Example: the 300s
        // row at (80,135) ends up at x = 40+40*0.66 = 66.4 (428.4 for Red) and y = 160-25*0.66+18
        // = 161.5.
        for (int i = 0; i < scoreCollection.Count; i++)
        {
            AnimatedSprite2 s = scoreCollection[i];
            s.scaleValue *= shift;
            s.Position.X = 40f + (s.Position.X - 40f) * shift + offset;
            s.Position.Y = 160f + (s.Position.Y - 160f) * shift + 18f;
            Sprites.AddSprite(s);
        }

        // Replaces the earlier animator for this side. Its rectangle at (61+offset,331), 150 by
        // 68, is given in final screen units and is not put through the shift above.
        scoreTransform = new TrailAnimator(timeOffset, animate ? 2000 : 4000, set, new FloatRectangle(61 + offset, 331, 150, 68));

        // Kept per side so Draw can render both trails.
        if (team == SlotTeams.Blue)
            _Timing = scoreTransform;
        else
            _ScoreRight_ = scoreTransform;
    }

    /// <summary>
    /// Builds the icons and labels for both panels in two passes: left with no offset, then right
    /// with 362. Both passes start timing from the same moment, so the two sides animate in step.
    /// Each pass shrinks and moves only the sprites it added, using the same 0.66 shift about
    /// (40,160) that _ShowScores uses, so the icons line up with the score rows.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void _InitSlideoutSprites()
    {
        // Delay in ms after now before the next sprite starts. It is reset to 1000 at the start of
        // each pass.
        int init = 1000;
        float scale = 0.65f;
        int delay = GameHost.Time;
        AnimatedSprite2 spritecast;
        Transformation transform;
        bool isCatch = playMode == PlayModes.CatchTheBeat;

        // winOffset is 0 for the left pass and 362 for the right. scoreNum is the index of the
        // first sprite added in the current pass.
        int winOffset = 0;
        int scoreNum = 0;

        for (int i = 0; i < 2; i++)
        {
            init = 1000;
            // The catch set has seven sprites, and several share a start time. Starts are 1000,
            // 1000, 1400, 1800, 2200, 2200 and 2200 ms, because only some of them advance init.
            // The two labels after this branch then start at 2600 and 3000 ms.
            if (isCatch)
            {
                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1917715522), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 160), 0.9f, true, Color.Orange);
                spritecast.Opacity = 0;
                // Scales from 1.2*0.65 = 0.78 down to 0.65*0.65 = 0.4225 over 400 ms while fading
                // in.
                transform = new Transformation(TransformationType.Scale, 1.2f * scale, 0.65f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                // Drawn at depth 0.91 on top of the previous sprite at the same spot and started
                // at the same time. Only after it does init move on by 400.
                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(891323392), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 160), 0.91f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1.2f * scale, 0.65f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(778788238), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 220), 0.9f, true, Color.YellowGreen);
                spritecast.Opacity = 0;
                transform = new Transformation(TransformationType.Scale, 1.2f * scale, 0.77f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1752232941), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 280), 0.9f, true, Color.LightBlue);
                spritecast.Opacity = 0;
                spritecast.rotation = 4;
                transform = new Transformation(TransformationType.Scale, 1.15f * scale, 0.57f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                // This sprite and the next two appear together at x=240: two rotated by 0.8, and
                // one shifted by (-20,-20) that scales from 0.585 to 0.2275. Only the last of the
                // three advances init.
                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(666253084), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240, 160), 0.9f, true, Color.LightGray);
                spritecast.Opacity = 0;
                spritecast.rotation = 0.8f;
                transform = new Transformation(TransformationType.Scale, 1.15f * scale, 0.57f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(1691125495), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240, 160), 0.91f, true, Color.TransparentWhite);
                spritecast.rotation = 0.8f;
                transform = new Transformation(TransformationType.Scale, 1.15f * scale, 0.57f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-684400963), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240, 160) - new Vector2(20, 20), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 0.9f * scale, 0.35f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);
            }
            else
            {
                // The non-catch set has six sprites in two columns (x 40 and 240; y 160, 220,
                // 280). Each starts 400 ms after the one before: 1000, 1400, 1800, 2200, 2600 and
                // 3000 ms. Each scales from 0.65 to 0.325.
                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-1366617332), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 160), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1 * scale, 0.5f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1169198543), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 220), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1 * scale, 0.5f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-372982750), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(40, 280), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1 * scale, 0.5f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1232152096), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240, 160), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1 * scale, 0.5f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(433966985), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240, 220), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1 * scale, 0.5f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);

                spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1133021133), true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(240, 280), 0.9f, true, Color.TransparentWhite);
                transform = new Transformation(TransformationType.Scale, 1 * scale, 0.5f * scale, delay + init, delay + init + 400);
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
                init += 400;
                transform.Easing = FadeDirection.Out;
                spritecast.transformations.Add(transform);
                _SlideoutSprites.Add(spritecast);
            }

            // Two labels at (5,312) and (182,312) fade in one after the other once the icons have
            // started. That is 3400 and 3800 ms in the non-catch case.
            spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(403671058), true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(5, 312), 0.81f, true, Color.TransparentWhite);
            transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
            init += 400;
            transform.Easing = FadeDirection.Out;
            spritecast.transformations.Add(transform);
            _SlideoutSprites.Add(spritecast);

            spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(22700915), true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(182, 312), 0.81f, true, Color.TransparentWhite);
            transform = new Transformation(TransformationType.Fade, 0, 1, delay + init, delay + init + 400);
            init += 400;
            transform.Easing = FadeDirection.Out;
            spritecast.transformations.Add(transform);
            _SlideoutSprites.Add(spritecast);

            // Has no transformation and is opaque white, so it shows from the start. Its 1.22
            // scale becomes 0.8052 after the shift.
            spritecast = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(505626458), true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(56, 375), 0.8f, true, Color.White);
            spritecast.scaleValue = 1.22f;
            _SlideoutSprites.Add(spritecast);

            float shift = 0.66f;
            int i2;
            // Starting at scoreNum keeps the second pass from shifting the left-side sprites
            // again.
            for (i2 = scoreNum; i2 < _SlideoutSprites.Count; i2++)
            {
                AnimatedSprite2 s = _SlideoutSprites[i2];
                s.scaleValue *= shift;
                s.Position.X = 40f + (s.Position.X - 40f) * shift + winOffset;
                s.Position.Y = 160f + (s.Position.Y - 160f) * shift + 18f;
                Sprites.AddSprite(s);
            }

            // After the loop, i2 equals the list count, so the next pass begins at the first
            // sprite it adds.
            scoreNum = i2;

            // Only takes effect on the second pass, which builds the Red side.
            winOffset = 362;
        }
    }

    /// <summary>
    /// Only the E key is handled. It toggles the overlay on the main window.
    /// </summary>
    private void HandleKeyPressed(object sender, Keys k)
    {
        switch (k)
        {
            case Keys.E:
                GameHost.ToggleOverlay(GameHost.MainWindow, true);
                break;
        }
    }

    /// <summary>
    /// Sprites are drawn first, then the two trail animators over them, then the gameplay context
    /// last.
    /// </summary>
    public override void Draw()
    {
        base.Draw();
        Sprites.DrawSprites();

        if (_Timing != null) _Timing.Draw();
        if (_ScoreRight_ != null) _ScoreRight_.Draw();

        GameplayComponent.GameContext.Draw();
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Teardown mirrors Initialize: both handlers come off before the gameplay context, room state
    /// and sprite manager are released, and base.Dispose runs last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyEventHandler(HandleKeyPressed);

        MatchEvents.MatchChanged -= OnMatchChanged;

        GameplayComponent.GameContext.Dispose();

        MultiplayerRoom2.Cleanup();

        Sprites.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Pauses the current audio stream and gives the lobby focus before switching to match setup.
    /// </summary>
    protected void OpenMatchSetup()
    {
        AudioEngine.Pause(AudioEngine.AudioStream);
        CurrentLobby.HaveFocus = true;
        GameHost.ChangeMode(GameMode.MatchSetup);
    }
}
