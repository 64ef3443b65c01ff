/*
 * Builds the screen shown after a play ends. The constructor stores the score through
 * ScoreStore.InsertScore, lays out labels, toggles, background strips, a logo and ten star slots,
 * and, when a username is configured, asks the server for the user's best data; OnUserBestLoaded
 * then either makes the stars clickable (OnBarClicked, OnRateClicked, OnPerformanceFetched,
 * ShowRating) or shows a computed rating. Once score submission has produced a response,
 * OnSubmissionComplete schedules ShowOnlineResults, which parses that response into a comparison
 * grid and then starts LoadThumbnails. Close writes the toggle choices back to BeatmapLibrary and
 * ConfigManager and calls ApplyResults before the base class closes the screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using osu.Graphics.Sprites;
using osu.Helpers;
using osu.Input;
using osu.Audio;
using System.IO;
using osu.Graphics.Drawables;

/// <summary>
/// Everything this screen draws goes into the inherited entries list, either through AddEntry or by
/// adding the sprite lists of composite controls directly. Close is where the user's choices are
/// persisted, so the toggles stay alive for the screen's whole lifetime.
/// </summary>
internal class ResultsScreen : ScoreListComponent
{
    /// <summary>
    /// Close compares this toggle with trackLastScoreInitial and touches
    /// BeatmapLibrary.QueuedFolders only when the user actually flipped it.
    /// </summary>
    private readonly ToggleButton trackLastScoreToggle;

    /// <summary>
    /// Captured once in the constructor from QueuedFolders membership of the selected beatmap's
    /// hash; this is the baseline Close compares against.
    /// </summary>
    private readonly bool trackLastScoreInitial;

    /// <summary>
    /// Same pattern as the last-score toggle, but against BeatmapLibrary.ScannedFolders.
    /// </summary>
    private readonly ToggleButton trackTopToggle;

    /// <summary>
    /// Baseline for trackTopToggle, taken from ScannedFolders membership of the selected beatmap's
    /// hash when the screen is built.
    /// </summary>
    private readonly bool trackTopInitial;

    /// <summary>
    /// Always constructed, but its sprites are added only when the beatmap entry has an
    /// OnlineScoreId above zero and a username is set; Close reads it only when isSubmittable
    /// holds.
    /// </summary>
    private readonly ToggleButton getReplayToggle;

    /// <summary>
    /// Result of the first ScoreStore.InsertScore call; -1 means the score did not get a place, and
    /// ApplyResults does nothing in that case.
    /// </summary>
    private readonly int rank;

    /// <summary>
    /// Prefilled with the configured username; ApplyResults copies its text into score.PlayerName
    /// only when the text is non-empty.
    /// </summary>
    private readonly TextBox2 nameTextBox;

    /// <summary>
    /// Created only when the score is submittable and still uploading, so it is null in every other
    /// case and ShowOnlineResults checks for that before using it.
    /// </summary>
    private readonly TextSprite statusText;

    /// <summary>
    /// Computed once in the constructor: the beatmap must be Ranked or Approved, a username must be
    /// set and score.IsEnabled must be true. It gates the local user panel, the replay request in
    /// Close and the reaction in Update.
    /// </summary>
    private readonly bool isSubmittable;

    /// <summary>
    /// Single status line above the stars; its text is replaced in turn by OnUserBestLoaded,
    /// OnRateClicked and OnPerformanceFetched, so the last of those to run decides what the user
    /// sees.
    /// </summary>
    private readonly TextSprite ratingText;

    private readonly Score score;

    /// <summary>
    /// Vertical layout cursor used only while the constructor places the top rows; being readonly,
    /// nothing changes it afterwards.
    /// </summary>
    private readonly int currentY;

    /// <summary>
    /// True only while the stars accept clicks: OnUserBestLoaded sets it on a success response for
    /// the same play mode, OnRateClicked clears it. While true, Update recolours the stars every
    /// frame.
    /// </summary>
    private bool starsInteractive;

    /// <summary>
    /// When on at close time, ApplyResults also exports the score through ScoreStore.ExportScore.
    /// </summary>
    internal ToggleButton autoSubmitToggle;

    /// <summary>
    /// Update reacts to it once and clears it; ShowOnlineResults also clears it when there is no
    /// response to show.
    /// </summary>
    private bool responsePending;

    /// <summary>
    /// Created lazily on the first star click and reused afterwards, so later clicks only change
    /// its label text.
    /// </summary>
    private TextButton rateButton;

    /// <summary>
    /// Starts from ConfigManager.SaveReplays; Close writes its state back to that setting and
    /// ApplyResults passes it to the second InsertScore call.
    /// </summary>
    internal ToggleButton saveReplayToggle;

    /// <summary>
    /// Guards GameHost.LocalUser.FadeIn so FadeInEntries and Update do not fade the shared user
    /// panel in twice.
    /// </summary>
    private bool panelShown;

    /// <summary>
    /// Placeholder sprites created by LoadThumbnails; each network callback looks its placeholder
    /// up by index and swaps in the downloaded texture.
    /// </summary>
    private List<AnimatedSprite2> thumbnailSprites;

    /// <summary>
    /// Holds ten star sprites. The constructor creates two sprites per slot and the second
    /// overwrites the first here, so the array keeps only the upper sprite; the dim backdrop sprite
    /// lives only in entries.
    /// </summary>
    private readonly AnimatedSprite2[] stars = new AnimatedSprite2[10];

    /// <summary>
    /// -1 until a star is clicked, then the clicked star's Lifetime, which the constructor sets to
    /// 1 through 10.
    /// </summary>
    private int selectedRating = -1;

    public ResultsScreen(GameplayScreen gameplay)
        : base("", true)
    {
        // The score is inserted before any layout because the returned rank decides the text, size
        // and colour of the first label.
        score = gameplay.currentScore;
        rank = ScoreStore.InsertScore(score, true, true);
        // The user-best request is sent only with a username; its reply arrives later through
        // OnUserBestLoaded, which works on stars and ratingText.
        if (ConfigManager.Username.Length > 0)
        {
            // Query values are appended as they are: k carries the username, u the password hash
            // from ConfigManager and h the selected beatmap's hash.
            string url = AppConstants.RootDirectory + "get_user_best.php?k=" + ConfigManager.Username + "&u=" + ConfigManager.PasswordHash + "&h=" + BeatmapLibrary.SelectedBeatmapEntry.Hash;
            StringNetRequest request = new StringNetRequest(url);
            request.onFinish += OnUserBestLoaded;
            NetManager.AddRequest((NetRequest)request);
        }
        currentY = 20;
        // Centre is shifted left by the difference between screen and window width; with
        // ScreenWidth 1280 and WindowWidth 1024, widthDifference is 256 and centreX is (1024 -
        // 256) / 2 = 384. With equal widths it is simply half the window.
        int widthDifference = GameHost.ScreenWidth - GameHost.WindowWidth;
        int centreX = (GameHost.WindowWidth - widthDifference) / 2;
        bool ranked = rank > -1;

        // Ranked scores get a larger YellowGreen line that includes the rank; unranked ones get a
        // smaller OrangeRed line.
        TextSprite label = new TextSprite(ranked ? "Current rank " + rank.ToString() + " on scores.example" : "Unranked offline score", ranked ? 22 : 18, new Vector2((float)centreX, (float)currentY), 0.95f, true, ranked ? Color.YellowGreen : Color.OrangeRed);
        label.Anchor = Anchor.Centre;

        // Fades the rank line from invisible to fully opaque over its first 400 ms.
        Transformation fadeIn = new Transformation(TransformationType.Fade, 0f, 1f, 0, 400);
        label.transformations.Add(fadeIn);
        AddEntry(label);

        currentY += 20;
        // The caption sits 110 px left of centre and the name box starts 10 px left of centre on
        // the same row, so the two read as one line with the 130 px box to the right.
        label = new TextSprite("Elapsed time since score submission: ", 12f, new Vector2((float)(centreX - 110), (float)currentY), 0.95f, true, Color.White);
        nameTextBox = new TextBox2(ConfigManager.Username, 12, new Vector2((float)(centreX - 10), (float)currentY), 130f, 0.95f);
        // The toggles form a column 160 px in from the right edge, stepping down 25 px each: y
        // values 10, 35, 60, 85 and 110.
        int toggleX = GameHost.WindowWidth - 160;
        int toggleY = 10;
        // No sprite manager is passed; the toggles' sprites are instead added to entries below so
        // the screen draws them.
        saveReplayToggle = new ToggleButton((SpriteManager3)null, "Show score profile on scores.example", new Vector2((float)toggleX, (float)toggleY), 0.95f, ConfigManager.SaveReplays);
        toggleY += 25;
        autoSubmitToggle = new ToggleButton((SpriteManager3)null, "Add to favourites", new Vector2((float)toggleX, (float)toggleY), 0.95f, false);
        toggleY += 25;
        // The toggle starts on when the beatmap's hash is already queued, so leaving it unchanged
        // makes Close skip any edit.
        trackLastScoreInitial = BeatmapLibrary.QueuedFolders.Contains(BeatmapLibrary.SelectedBeatmapEntry.Hash);
        trackLastScoreToggle = new ToggleButton((SpriteManager3)null, "Track my last score", new Vector2((float)toggleX, (float)toggleY), 0.95f, trackLastScoreInitial);
        toggleY += 25;
        trackTopInitial = BeatmapLibrary.ScannedFolders.Contains(BeatmapLibrary.SelectedBeatmapEntry.Hash);
        trackTopToggle = new ToggleButton((SpriteManager3)null, "Track user top performance", new Vector2((float)toggleX, (float)toggleY), 0.95f, trackTopInitial);
        toggleY += 25;
        getReplayToggle = new ToggleButton((SpriteManager3)null, "Get replay", new Vector2((float)toggleX, (float)toggleY), 0.95f, BeatmapLibrary.SelectedBeatmapEntry.ReplayRequested);
        // The caption created earlier is added only now, after the toggles were built.
        AddEntry(label);
        // The composite controls expose their sprites as lists, which go straight into entries
        // instead of through AddEntry.
        entries.AddRange((IEnumerable<AnimatedSprite2>)nameTextBox.Sprites);
        entries.AddRange((IEnumerable<AnimatedSprite2>)saveReplayToggle.Items);
        entries.AddRange((IEnumerable<AnimatedSprite2>)autoSubmitToggle.Items);
        entries.AddRange((IEnumerable<AnimatedSprite2>)trackLastScoreToggle.Items);
        entries.AddRange((IEnumerable<AnimatedSprite2>)trackTopToggle.Items);
        // The replay toggle is shown only for a beatmap with an online score and a logged-in user;
        // hidden, it keeps its initial ReplayRequested value, so Close sees no new request from
        // it.
        if (BeatmapLibrary.SelectedBeatmapEntry.OnlineScoreId > 0 && ConfigManager.Username.Length > 0)
        {
            entries.AddRange((IEnumerable<AnimatedSprite2>)getReplayToggle.Items);
        }
        isSubmittable = (BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus == SubmissionStatus.Ranked || BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus == SubmissionStatus.Approved) && ConfigManager.Username.Length > 0 && score.IsEnabled;
        if (isSubmittable)
        {
            // The local user panel is placed 100 px left of centre and 40 px below the name row.
            // Setting Detached to false attaches it here; Close sets it back to true and removes
            // the same sprites.
            currentY += 40;
            GameHost.LocalUser.BuildSprites(new Vector2((float)(centreX - 100), (float)currentY), false, 0);
            GameHost.LocalUser.Detached = false;
            entries.AddRange((IEnumerable<AnimatedSprite2>)GameHost.LocalUser.Sprites);
            // While the upload is in flight the screen waits for SubmissionComplete and shows a
            // pulsing status text; otherwise the response is already there and
            // OnSubmissionComplete is called at once, which still defers the work through the
            // scheduler.
            if (score.IsUploading)
            {
                score.SubmissionComplete += new ChangedHandler(OnSubmissionComplete);
                // The status text runs a timeline: fade in and grow from 0 to 1.2 during 0 to 200
                // ms, settle to 1 by 1200 ms, then pulse to 1.1 and back over 1200 to 3600 ms.
                // Only the two pulse steps are marked Loop with a 1200 ms delay.
                statusText = new TextSprite("REUPLOADED!", 22f, new Vector2((float)(GameHost.WindowWidth / 2), 200f), Vector2.Zero, 1f, true, Color.White, false);
                statusText.isLooping = true;
                statusText.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, 0, 200, FadeDirection.In));
                statusText.transformations.Add(new Transformation(TransformationType.Scale, 0f, 1.2f, 0, 200, FadeDirection.In));
                statusText.transformations.Add(new Transformation(TransformationType.Scale, 1.2f, 1f, 200, 1200, FadeDirection.In));
                statusText.transformations.Add(new Transformation(TransformationType.Scale, 1f, 1.1f, 1200, 2400, FadeDirection.In));
                statusText.transformations[statusText.transformations.Count - 1].Loop = true;
                statusText.transformations[statusText.transformations.Count - 1].LoopDelay = 1200;
                statusText.transformations.Add(new Transformation(TransformationType.Scale, 1.1f, 1f, 2400, 3600, FadeDirection.Out));
                statusText.transformations[statusText.transformations.Count - 1].Loop = true;
                statusText.transformations[statusText.transformations.Count - 1].LoopDelay = 1200;
                statusText.Anchor = Anchor.Centre;
                entries.Add((AnimatedSprite2)statusText);
            }
            else
            {
                OnSubmissionComplete(score);
            }
        }

        // Clips the anchor so the wide background strip cannot draw outside the component area.
        anchor.isClipped = true;
        // White at alpha 220, shared by all three background pieces so they read as one slightly
        // translucent bar.
        Color backgroundColour = new Color((byte)255, (byte)255, (byte)255, (byte)220);
        // The middle strip starts at x 163.75 and is stretched horizontally; for a 1024 px window
        // the scale is (1024 - 338.75) * 1.6 = 1096.4. The left piece sits at x 0 and the right
        // piece snaps to the top-right corner.
        AnimatedSprite2 background = new AnimatedSprite2(SkinManager.LoadTexture("MenuButtonBackground", false, false, true, SkinSource.All), new Vector2(163.75f, 0f), 0.5f, true, backgroundColour);
        background.isCulledOnScreen = true;
        background.Scale = new Vector2(((float)GameHost.WindowWidth - 338.75f) * 1.6f, 1f);
        AddEntry(background);
        AnimatedSprite2 backgroundLeft = new AnimatedSprite2(SkinManager.LoadTexture("MenuButtonBackground2", false, false, true, SkinSource.All), new Vector2(0f, 0f), 0.5f, true, backgroundColour);
        AddEntry(backgroundLeft);
        AnimatedSprite2 backgroundRight = new AnimatedSprite2(SkinManager.LoadTexture("MenuButtonBackground3", false, false, true, SkinSource.All), FieldType.StandardSnapRight, Anchor.TopRight, RestartTarget.Game, new Vector2(0f, 0f), 0.5f, true, backgroundColour);
        AddEntry(backgroundRight);
        // Default text for the rating line; OnUserBestLoaded or the rating callbacks replace it
        // once the server answers.
        ratingText = new TextSprite("It's unranked offline score!", 16f, new Vector2((float)(GameHost.WindowWidth / 2), 375f), 0.98f, true, Color.White);
        ratingText.Anchor = Anchor.Centre;
        ratingText.TextColour = Color.OrangeRed;
        entries.Add((AnimatedSprite2)ratingText);
        // The hint and the logo share y 455, with the logo drawn at depth 0.95 and the hint at
        // 0.96.
        TextSprite hint = new TextSprite("You can reupload it with replay if you want to!", 20f, new Vector2((float)(GameHost.WindowWidth / 2), 455f), Vector2.Zero, 0.96f, true, Color.Black, false);
        hint.Anchor = Anchor.Centre;
        entries.Add((AnimatedSprite2)hint);
        AnimatedSprite2 logo = new AnimatedSprite2(SkinManager.LoadTexture("beatconnect_logo", true, false, true, SkinSource.All), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.WindowWidth / 2), 455f), 0.95f, true, Color.White);
        // Completed is the event this class hooks when a sprite is activated: the stars route it
        // to OnBarClicked and the grid labels open pages from it. Here it closes the screen, but
        // only once the screen is loaded.
        logo.Completed += delegate
        {
            if (isLoaded)
            {
                Close();
            }
        };
        // Logo drawn at 70% size and 70% opacity; its loop transformation shifts its colour
        // between white and PeachPuff.
        logo.scaleValue = 0.7f;
        logo.Opacity = 0.7f;
        logo.hasAnimations = true;
        logo.LoopTransformation = new Transformation(Color.White, Color.PeachPuff, 0, 50);
        entries.Add(logo);
        // Stars sit 35 px below the rating text, 32 px apart, starting 144 px left of centre; for
        // a 1024 px window their x values run from 368 to 656 and the row lies at y 410.
        int starOffset = 35;
        for (int num = 0; num < 10; num++)
        {
            // Each slot first gets a black sprite at alpha 50 and depth 0.98 as the unlit
            // backdrop, then a fully transparent star at depth 0.99 on top; only the top one stays
            // in the array.
            stars[num] = new AnimatedSprite2(SkinManager.LoadTexture("star"), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.WindowWidth / 2 - 144 + 32 * num), ratingText.Position.Y + starOffset), 0.98f, true, new Color((byte)0, (byte)0, (byte)0, (byte)50));
            // Lifetime is reused as the star's rating value, 1 to 10, which OnBarClicked,
            // OnRateClicked and the colour loops compare against selectedRating.
            stars[num].Lifetime = num + 1;
            entries.Add(stars[num]);
            stars[num] = new AnimatedSprite2(SkinManager.LoadTexture("star"), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2((float)(GameHost.WindowWidth / 2 - 144 + 32 * num), ratingText.Position.Y + starOffset), 0.99f, true, Color.TransparentWhite);
            stars[num].Lifetime = num + 1;
            entries.Add(stars[num]);
        }
    }

    /// <summary>
    /// The sender is ignored. ShowOnlineResults is queued on GameHost.Scheduler, with the second
    /// argument true, instead of running directly inside the SubmissionComplete raiser or the
    /// constructor.
    /// </summary>
    private void OnSubmissionComplete(object sender)
    {
        GameHost.Scheduler.Add(new VoidDelegate(ShowOnlineResults), true);
    }

    /// <summary>
    /// When no upload is pending the user panel fades in with the other entries and panelShown is
    /// set; during an upload it stays hidden until ShowOnlineResults or Update fades it in.
    /// </summary>
    internal override void FadeInEntries()
    {
        if (!score.IsUploading)
        {
            GameHost.LocalUser.FadeIn();
            panelShown = true;
        }
        base.FadeInEntries();
    }

    private void ShowOnlineResults()
    {
        // Declared outside the try so the catch block can dump whatever was parsed before the
        // failure.
        Dictionary<string, string> headerFields = new Dictionary<string, string>();
        Dictionary<string, string> currentFields = new Dictionary<string, string>();
        try
        {
            // With no response there is nothing to show; the early return skips the clearing at
            // the end, which is harmless because the value is already null.
            if (score.SubmissionResponse == null)
            {
                responsePending = false;
                return;
            }
            // GetRowCount supplies the base time from which every fade and scale in this method is
            // offset.
            int startTime = GetRowCount();
            if (isLoaded && !panelShown)
            {
                GameHost.LocalUser.FadeIn();
            }
            // The looping pulses are dropped, the scale reset to 1, and the status text fades out
            // over 500 ms from the base time.
            if (statusText != null)
            {
                statusText.transformations.Clear();
                statusText.scaleValue = 1f;
                statusText.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, startTime, startTime + 500));
            }
            SkinTexture modeTexture;
            PlayModes playMode = score.PlayMode;
            // Chooses the logo texture by play mode; any mode other than the three named ones,
            // including the standard one, gets the default logo.
            switch (playMode)
            {
                case PlayModes.CatchTheBeat:
                    modeTexture = SkinManager.LoadTexture("catch-logo", true, false, true, SkinSource.All);
                    break;
                case PlayModes.Taiko:
                    modeTexture = SkinManager.LoadTexture("taiko-logo", true, false, true, SkinSource.All);
                    break;
                case PlayModes.OsuMania:
                    modeTexture = SkinManager.LoadTexture("mania-logo", true, false, true, SkinSource.All);
                    break;
                default:
                    modeTexture = SkinManager.LoadTexture("osu-logo", true, false, true, SkinSource.All);
                    break;
            }
            // The mode logo is snapped to the right at (100, 230), rotates slowly over 5 s and
            // fades only up to 0.1 opacity over 2 s, leaving a faint watermark behind the grid.
            AnimatedSprite2 modeLogo = new AnimatedSprite2(modeTexture, FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(100f, 230f), 0.94f, true, Color.TransparentWhite);
            modeLogo.scaleValue = 0.8f;
            modeLogo.transformations.Add(new Transformation(TransformationType.Rotation, 0f, 0.1f, startTime, startTime + 5000, FadeDirection.In));
            modeLogo.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.1f, startTime, startTime + 2000));
            modeLogo.isCulled = true;
            AddEntry(modeLogo);
            // clearColour has alpha 0, so header cells draw a background that stays invisible;
            // green marks an improvement, red a decline and yellow a score with no previous value.
            Color clearColour = new Color((byte)42, (byte)48, (byte)48, (byte)0);
            Color increaseColour = new Color((byte)103, (byte)157, (byte)17, (byte)255);
            Color decreaseColour = new Color((byte)203, (byte)35, (byte)18, (byte)255);
            Color highlightColour = new Color((byte)246, (byte)233, (byte)25, (byte)255);
            // left centres the grid on windows wider than the base width; a window 160 px wider
            // than the base gives left = 3 + 80 = 83.
            int left = 3 + (GameHost.WindowWidth - GameHost.BaseWidth) / 2;
            // Header labels start 100 px right of left because the first row column, the 99 px
            // user cell, has no header. Header widths match the cells below (69, 69, 69, 109, 109,
            // 99), so columns line up by position rather than by name.
            int rowY = 190;
            int columnX = left;
            columnX += 100;
            TextSprite label = new TextSprite("Score:", 9f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
            label.BackgroundColour = clearColour;
            label.Opacity = 0f;
            label.DrawBackground = true;
            label.TextAlignment = HorizontalAnchor.Centre;
            label.hasAnimations = true;
            // Each cell's fade starts and ends later the further right and down it sits, giving a
            // diagonal sweep. With columnX 183 and rowY 190, columnX + rowY - 150 is 223, so the
            // fade runs from base + 255 to base + 646 ms; every grid label below uses the same
            // formula.
            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
            AddEntry(label);
            columnX += 70;
            label = new TextSprite("Max Combo:", 9f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
            label.BackgroundColour = clearColour;
            label.DrawBackground = true;
            label.Opacity = 0f;
            label.TextAlignment = HorizontalAnchor.Centre;
            label.hasAnimations = true;
            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
            AddEntry(label);
            columnX += 70;
            label = new TextSprite("Accuracy:", 9f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
            label.BackgroundColour = clearColour;
            label.DrawBackground = true;
            label.Opacity = 0f;
            label.TextAlignment = HorizontalAnchor.Centre;
            label.hasAnimations = true;
            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
            AddEntry(label);
            columnX += 70;
            label = new TextSprite("Ratio:", 9f, new Vector2((float)columnX, (float)rowY), new Vector2(109f, 0f), 0.95f, true, Color.White, false);
            label.BackgroundColour = clearColour;
            label.DrawBackground = true;
            label.Opacity = 0f;
            label.TextAlignment = HorizontalAnchor.Centre;
            label.hasAnimations = true;
            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
            AddEntry(label);
            columnX += 110;
            label = new TextSprite("Submitted by:", 9f, new Vector2((float)columnX, (float)rowY), new Vector2(109f, 0f), 0.95f, true, Color.White, false);
            label.BackgroundColour = clearColour;
            label.DrawBackground = true;
            label.Opacity = 0f;
            label.TextAlignment = HorizontalAnchor.Centre;
            label.hasAnimations = true;
            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
            AddEntry(label);
            columnX += 110;
            label = new TextSprite("Last scored on:", 9f, new Vector2((float)columnX, (float)rowY), new Vector2(99f, 0f), 0.95f, true, Color.White, false);
            label.BackgroundColour = clearColour;
            label.DrawBackground = true;
            label.Opacity = 0f;
            label.TextAlignment = HorizontalAnchor.Centre;
            label.hasAnimations = true;
            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
            AddEntry(label);
            // Data rows begin 10 px below the header row and step 24 px each.
            rowY += 10;
            // Gathers the user values of every row; LoadThumbnails receives them after the grid is
            // built.
            List<string> thumbnailIds = new List<string>();
            string[] lines = score.SubmissionResponse.Split(new char[1]
            {
            '\n'
            });
            int headerCount = 0;
            // Header parts are skipped when empty, when they contain "success" or when they have
            // no ':'; duplicate keys keep the last value, while headerCount still counts each
            // accepted part.
            string[] headerParts = lines[0].Split(new char[1]
            {
            '|'
            });
            foreach (string text in headerParts)
            {
                if (text.Length != 0 && !text.Contains("success"))
                {
                    int separator = text.IndexOf(':');
                    if (separator >= 0)
                    {
                        headerCount++;
                        // Only the first ':' splits, so a part such as "time: 12:30" yields key
                        // "time" and value "12:30"; both sides are trimmed.
                        headerFields[text.Remove(separator).Trim()] = text.Substring(separator + 1).Trim();
                    }
                }
            }
            // The summary line needs the keys "date", "count100" and "count300"; a missing key
            // makes the Dictionary indexer throw KeyNotFoundException, which lands in the outer
            // catch.
            if (headerCount > 0)
            {
                DateTime date = DateTime.Now;
                // dateText stays as the literal pattern text unless the header date parses with
                // GameHost.Culture; a parse failure is swallowed and leaves that default.
                string dateText = "yyyy/MM/dd";
                if (!string.IsNullOrEmpty(headerFields["date"]))
                {
                    try
                    {
                        date = DateTime.Parse(headerFields["date"], (IFormatProvider)GameHost.Culture);
                        dateText = date.ToString("dddd, MMMM d yyyy", (IFormatProvider)GameHost.Culture);
                    }
                    catch
                    {
                    }
                }
                // The ratio is count100 divided by count300 as a percentage, truncated to int: 50
                // and 400 give 12.5, shown as 12.
                int ratio = (int)((float)int.Parse(headerFields["count100"]) / (float)int.Parse(headerFields["count300"]) * 100f);
                label = new TextSprite(string.Format("300: {0} - Last scored on {1} on scores.example | PTT: {2} | PR: {3}% ({4}%)", new object[5]
                {
                int.Parse(headerFields["count300"]),
                dateText,
                BeatmapLibrary.SelectedBeatmapEntry.PerformanceTotal,
                BeatmapLibrary.SelectedBeatmapEntry.PassRate,
                ratio
                }), 14f, new Vector2(170f, 321f), 0.951f, true, Color.White);
                // White at alpha 71 keeps the summary faint and in the background.
                label.TextColour = new Color((byte)255, (byte)255, (byte)255, (byte)71);
                label.TextAlignment = HorizontalAnchor.Centre;
                AddEntry(label);
            }
            // Row lines start at index 1; empty lines, such as one after a trailing newline, are
            // skipped. rowIndex is copied because a for-loop variable is shared by every closure
            // created in the loop, and the hover handlers must see their own row.
            for (int i = 1; i < lines.Length; i++)
            {
                int rowIndex = i;
                string line = lines[i];
                if (line.Length != 0)
                {
                    // Each row gets a fresh dictionary. rowFields keeps this row's instance for
                    // the click handlers, while currentFields stays the variable the catch block
                    // reports.
                    currentFields = new Dictionary<string, string>();
                    Dictionary<string, string> rowFields = currentFields;
                    string[] parts = line.Split(new char[1]
                    {
                    '|'
                    });
                    foreach (string part in parts)
                    {
                        if (part.Length != 0)
                        {
                            // Every non-empty row part must contain ':'; otherwise IndexOf returns
                            // -1, Remove throws ArgumentOutOfRangeException and the whole parse
                            // ends in the catch block.
                            int separator = part.IndexOf(':');
                            currentFields[part.Remove(separator).Trim()] = part.Substring(separator + 1).Trim();
                        }
                    }
                    // A non-empty row must supply user, language, beatmap, score, last-score,
                    // max_combo, last_max_combo, accuracy, last_accuracy, rating, last_rating, pp,
                    // last_pp, iscoop and coopname, plus submitted and comments when language is
                    // set; user_id and score_id are read only when a cell is clicked.
                    if (currentFields.Count != 0)
                    {
                        if (currentFields["user"].Length > 0)
                        {
                            // The user value is split on spaces and each piece becomes a thumbnail
                            // id; empty pieces are skipped later in LoadThumbnails.
                            thumbnailIds.AddRange(currentFields["user"].Split(new char[1]
                            {
                            ' '
                            }));
                        }
                        // Rows alternate shades by line parity: even lines get grey 20, odd lines
                        // grey 40.
                        Color rowColour = (i % 2 == 0) ? new Color((byte)20, (byte)20, (byte)20) : new Color((byte)40, (byte)40, (byte)40);
                        columnX = left;
                        // Fades sprites found under the owner name "language_" plus this row to
                        // full opacity and gives the sender a 1 px white border, then refreshes
                        // its texture so the border is drawn.
                        EventHandler hoverHandler = delegate (object sender, EventArgs args)
                        {
                            layer.FindSpritesByOwner("language_" + rowIndex).ForEach(delegate (AnimatedSprite2 sprite)
                            {
                                sprite.FadeTo(1f, 100, FadeDirection.In);
                            });
                            TextSprite hovered = sender as TextSprite;
                            hovered.BorderWidth = 1;
                            hovered.BorderColour = Color.White;
                            hovered.RefreshTexture();
                        };
                        // Fades sprites found under "coop_" plus this row to 0.9 and removes the
                        // sender's border; the two handlers are attached to the Reset and Updated
                        // events respectively.
                        EventHandler unhoverHandler = delegate (object sender, EventArgs args)
                        {
                            layer.FindSpritesByOwner("coop_" + rowIndex).ForEach(delegate (AnimatedSprite2 sprite)
                            {
                                sprite.FadeTo(0.9f, 100, FadeDirection.Out);
                            });
                            TextSprite hovered = sender as TextSprite;
                            hovered.BorderWidth = 0;
                            hovered.RefreshTexture();
                        };
                        // days is submitted minus today, so it is negative for a date in the past,
                        // and exactly 1 selects the singular "day". Because each row came from
                        // splitting on newline, the comments value holds none, commentLines is 1
                        // and the label sits 24 px below the row.
                        if (currentFields["language"].Length > 0)
                        {
                            DateTime submitted = DateTime.Parse(currentFields["submitted"], (IFormatProvider)GameHost.Culture);
                            DateTime today = DateTime.Today;
                            TimeSpan age = submitted - today;
                            int days = age.Days;
                            int commentLines = currentFields["comments"].Split(new char[1]
                            {
                            '\n'
                            }).Length;
                            label = new TextSprite("Map language is " + days + ((days == 1) ? " day" : " days") + " older", 8f, new Vector2((float)(columnX + 2), (float)(rowY + (commentLines + 1) * 12)), new Vector2(95f, 0f), 0.951f, true, Color.White, false);
                            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                            label.Opacity = 0f;
                            label.TextAlignment = HorizontalAnchor.Centre;
                            label.Tag = "language_" + i;
                            AddEntry(label);
                        }
                        // First cell of the row: the user text in orange across the 99 px column;
                        // its Completed handler chooses which page a click opens.
                        label = new TextSprite(currentFields["user"] + " Top Play", 11f, new Vector2((float)columnX, (float)rowY), new Vector2(99f, 0f), 0.95f, true, Color.Orange, false);
                        label.BackgroundColour = rowColour;
                        label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                        label.DrawBackground = true;
                        label.Opacity = 0f;
                        label.TextAlignment = HorizontalAnchor.Centre;
                        label.Reset += hoverHandler;
                        label.Updated += unhoverHandler;
                        label.hasAnimations = true;
                        label.assetName = "view";
                        // Only the exact string "true" counts. In that case an optional beatmap_id
                        // is stored into score.OnlineId and a click opens the beatmaps page;
                        // otherwise a click opens the profile of rowFields["user_id"], looked up
                        // when clicked.
                        if (currentFields["beatmap"] == "true")
                        {
                            if (score != null && currentFields.ContainsKey("beatmap_id"))
                            {
                                score.OnlineId = int.Parse(currentFields["beatmap_id"]);
                            }
                            label.Completed += delegate
                            {
                                GameHost.OpenUrl(AppConstants.RootDirectory + "beatmaps/setOnly");
                            };
                        }
                        else
                        {
                            label.Completed += delegate
                            {
                                GameHost.OpenUrl(AppConstants.RootDirectory + "profile/" + rowFields["user_id"]);
                            };
                        }
                        label.Tag = "rowen_" + i;
                        AddEntry(label);
                        columnX += 100;
                        // Both values go through int.Parse, so they must fit in an int even though
                        // they are held in long variables.
                        long current = int.Parse(currentFields["score"]);
                        long previous = int.Parse(currentFields["last-score"]);
                        // difference is current minus previous here, so it is positive when the
                        // new score is higher.
                        long difference = current - previous;
                        // This branch covers no previous score and an unchanged score. difference
                        // is non-zero here only when previous is 0. For example, previous 0 and
                        // current 500000 gives difference 500000, which triggers the highlight
                        // background and the last constructor flag.
                        if (previous == 0L || difference == 0L)
                        {
                            label = new TextSprite(string.Format("{0:#,###,##0}", current), 17f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, difference != 0L);
                            label.BackgroundColour = ((difference == 0L) ? rowColour : highlightColour);
                            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                            label.Opacity = 0f;
                            label.TextAlignment = HorizontalAnchor.Centre;
                            label.Reset += hoverHandler;
                            label.Updated += unhoverHandler;
                            label.Tag = "rowen_" + i;
                            label.hasAnimations = true;
                            AddEntry(label);
                        }
                        else if (current < previous)
                        {
                            label = new TextSprite(string.Format("{0:#,###,##0}" + ((difference != 0L) ? " ({1}{2:#,###,##0})" : ""), current, (difference > 0L) ? "+" : "", current - previous), 11f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
                            label.BackgroundColour = ((difference > 0L) ? increaseColour : ((difference < 0L) ? decreaseColour : rowColour));
                            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                            label.Opacity = 0f;
                            label.TextAlignment = HorizontalAnchor.Centre;
                            label.Reset += hoverHandler;
                            label.Updated += unhoverHandler;
                            label.Tag = "score" + i;
                            label.hasAnimations = true;
                            AddEntry(label);
                        }
                        else
                        {
                            // Remaining case: an improvement over a non-zero previous score. A
                            // small "Last score" line goes 12 px below the cell and the new score
                            // is drawn grey; previous 450000 and current 500000 show "Last score:
                            // 450,000" over "500,000".
                            label = new TextSprite(string.Format("Last score: {0:#,###,##0}", previous), 8f, new Vector2((float)(columnX + 2), (float)(rowY + 12)), new Vector2(65f, 0f), 0.951f, true, Color.White, false);
                            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                            label.Opacity = 0f;
                            label.TextAlignment = HorizontalAnchor.Centre;
                            label.Tag = "score_prev" + i;
                            AddEntry(label);
                            label = new TextSprite(string.Format("{0:#,###,##0}", current), 11f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
                            label.BackgroundColour = rowColour;
                            label.TextColour = Color.Gray;
                            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                            label.Opacity = 0f;
                            label.TextAlignment = HorizontalAnchor.Centre;
                            label.Reset += hoverHandler;
                            label.Updated += unhoverHandler;
                            label.Tag = "rowen_" + i;
                            label.hasAnimations = true;
                            AddEntry(label);
                        }
                        // assetName and the click handler apply to whichever label the branch
                        // above created last; in the improvement branch that is the current-score
                        // cell, not the small "Last score" line. The URL is built at click time
                        // from the header id and the row's score_id.
                        label.assetName = "show";
                        label.Completed += delegate
                        {
                            GameHost.OpenUrl(AppConstants.RootDirectory + "scores/" + headerFields["id"] + "/" + rowFields["score_id"]);
                        };
                        columnX += 70;
                        // A zero previous combo forces difference to 0, which drops the bracket
                        // and keeps the row colour. 812 against 790 gives "812 (+22)" on green.
                        current = int.Parse(currentFields["max_combo"]);
                        previous = int.Parse(currentFields["last_max_combo"]);
                        difference = ((previous == 0L) ? 0 : (current - previous));
                        label = new TextSprite(string.Format("{0:#,###,##0}" + ((difference != 0L) ? " ({1}{2:#,###,##0})" : ""), current, (difference > 0L) ? "+" : "", current - previous), 11f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
                        label.BackgroundColour = ((difference > 0L) ? increaseColour : ((difference < 0L) ? decreaseColour : rowColour));
                        label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                        label.Opacity = 0f;
                        label.TextAlignment = HorizontalAnchor.Centre;
                        label.Reset += hoverHandler;
                        label.Updated += unhoverHandler;
                        label.Tag = "score" + i;
                        label.hasAnimations = true;
                        AddEntry(label);
                        columnX += 70;
                        // Accuracy arrives as a fraction and is scaled to percent: 0.9712 and
                        // 0.965 become 97.12 and 96.5. The rounded difference 0.62 picks the
                        // colour, and the bracket appears only when the previous value is
                        // non-zero; "#.00" drops the leading zero, giving "97.12% (+.62%)".
                        float accuracy = float.Parse(currentFields["accuracy"], (IFormatProvider)GameHost.Culture) * 100f;
                        float previousAccuracy = float.Parse(currentFields["last_accuracy"], (IFormatProvider)GameHost.Culture) * 100f;
                        float accuracyDifference = (float)Math.Round(accuracy - previousAccuracy, 2);
                        label = new TextSprite(string.Format("{0:#.00}%" + ((accuracyDifference != 0f && previousAccuracy != 0f) ? " ({1}{2:#.00}%)" : ""), accuracy, (accuracyDifference > 0f) ? "+" : "", accuracy - previousAccuracy), 11f, new Vector2((float)columnX, (float)rowY), new Vector2(69f, 0f), 0.95f, true, Color.White, false);
                        label.BackgroundColour = ((accuracyDifference > 0f) ? increaseColour : ((accuracyDifference < 0f) ? decreaseColour : rowColour));
                        label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                        label.Opacity = 0f;
                        label.TextAlignment = HorizontalAnchor.Centre;
                        label.Reset += hoverHandler;
                        label.Updated += unhoverHandler;
                        label.Tag = "rowen_" + i;
                        label.hasAnimations = true;
                        AddEntry(label);
                        columnX += 70;
                        // Rating uses long.Parse and a plain signed difference: 1500 against 1480
                        // gives "1,500 (+20)" on green, and equal values show the number alone on
                        // the row colour.
                        current = long.Parse(currentFields["rating"]);
                        previous = long.Parse(currentFields["last_rating"]);
                        difference = current - previous;
                        label = new TextSprite(string.Format("{0:#,###,##0}" + ((difference != 0L) ? " ({1}{2:#,###,##0})" : ""), current, (difference > 0L) ? "+" : "", current - previous), 11f, new Vector2((float)columnX, (float)rowY), new Vector2(109f, 0f), 0.95f, true, Color.White, false);
                        label.BackgroundColour = ((difference > 0L) ? increaseColour : ((difference < 0L) ? decreaseColour : rowColour));
                        label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                        label.Opacity = 0f;
                        label.TextAlignment = HorizontalAnchor.Centre;
                        label.Reset += hoverHandler;
                        label.Updated += unhoverHandler;
                        label.Tag = "score_prev" + i;
                        label.hasAnimations = true;
                        AddEntry(label);
                        columnX += 110;
                        // Values are whole numbers but the bracket uses two decimals: 250 against
                        // 235 gives "250PP (+15.00)".
                        current = long.Parse(currentFields["pp"]);
                        previous = long.Parse(currentFields["last_pp"]);
                        difference = current - previous;
                        label = new TextSprite(string.Format("{0:#,##0}PP" + ((difference != 0L) ? " ({1}{2:#,###,##0.00})" : ""), current, (difference > 0L) ? "+" : "", current - previous), 11f, new Vector2((float)columnX, (float)rowY), new Vector2(109f, 0f), 0.95f, true, Color.White, false);
                        label.BackgroundColour = ((difference > 0L) ? increaseColour : ((difference < 0L) ? decreaseColour : rowColour));
                        label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                        label.Opacity = 0f;
                        label.TextAlignment = HorizontalAnchor.Centre;
                        label.Reset += hoverHandler;
                        label.Updated += unhoverHandler;
                        label.Tag = "rowen_" + i;
                        label.hasAnimations = true;
                        AddEntry(label);
                        columnX += 110;
                        // iscoop above zero shows "You" followed by the number; zero or less shows
                        // "Solo play". The partner name appears on a small line below only when
                        // coopname is non-empty, tagged "coop_" plus the row so the unhover
                        // handler can find it.
                        current = long.Parse(currentFields["iscoop"]);
                        string coopName = currentFields["coopname"];
                        label = new TextSprite((current > 0) ? string.Format("You {0}", (object)current) : "Solo play", 11f, new Vector2((float)columnX, (float)rowY), new Vector2(99f, 0f), 0.95f, true, Color.White, false);
                        label.BackgroundColour = rowColour;
                        label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                        label.Opacity = 0f;
                        label.TextAlignment = HorizontalAnchor.Centre;
                        label.Reset += hoverHandler;
                        label.Updated += unhoverHandler;
                        label.Tag = "score" + i;
                        label.hasAnimations = true;
                        AddEntry(label);
                        if (coopName.Length > 0)
                        {
                            label = new TextSprite((coopName.Length > 0) ? ("With " + coopName) : "", 8f, new Vector2((float)(columnX + 2), (float)(rowY + 12)), new Vector2(95f, 0f), 0.951f, true, Color.White, false);
                            label.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.9f, startTime + 200 + (columnX + rowY - 150) / 4, startTime + 200 + (columnX + rowY - 150) * 2));
                            label.Opacity = 0f;
                            label.TextAlignment = HorizontalAnchor.Centre;
                            label.Tag = "coop_" + i;
                            AddEntry(label);
                        }
                        // Advances to the next row slot only when a row was drawn, so skipped
                        // lines leave no gaps.
                        rowY += 24;
                    }
                }
            }
            // Called inside the try, so an exception thrown while the requests are set up is
            // reported like a parse failure; the downloads themselves complete later in their own
            // callbacks.
            LoadThumbnails(thumbnailIds.ToArray());
        }
        catch (Exception ex)
        {
            // The report carries the raw response, then the header fields as key=value lines, then
            // the row being parsed or the last one finished as key: value lines, which lets a
            // failing response be reproduced.
            NotificationManager.ShowNotification("Error occured while parsing score!", Color.Red, 5000);
            ErrorReport report = new ErrorReport(ex);
            string details = "captured body:" + score.SubmissionResponse + "\n\n";
            if (headerFields != null)
            {
                foreach (KeyValuePair<string, string> item in headerFields)
                {
                    details = details + item.Key + "=" + item.Value + "\n";
                }
            }
            details += "\n\n";
            if (currentFields != null)
            {
                foreach (KeyValuePair<string, string> item2 in currentFields)
                {
                    details = details + item2.Key + ": " + item2.Value + "\n";
                }
            }
            report.ExtraInfo = details;
            ReportUploader.SubmitReport(report);
        }
        // Clearing the response means any further scheduled call of this method returns early at
        // the null check.
        score.SubmissionResponse = null;
    }

    /// <summary>
    /// Does nothing before the screen has loaded. Otherwise the order matters: clear the response,
    /// play the back sound, apply changed tracking toggles, send any replay request, detach the
    /// shared user panel, save the replay setting, call ApplyResults, and only then let the base
    /// class close.
    /// </summary>
    internal override void Close()
    {
        if (!isLoaded)
        {
            return;
        }
        if (score != null)
        {
            score.SubmissionResponse = null;
        }
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        // Acting only on a changed toggle avoids adding a hash that is already queued or removing
        // one that was never there.
        if (trackLastScoreToggle != null && trackLastScoreToggle.IsOn != trackLastScoreInitial)
        {
            if (trackLastScoreToggle.IsOn)
            {
                BeatmapLibrary.QueuedFolders.Add(BeatmapLibrary.SelectedBeatmapEntry.Hash);
            }
            else
            {
                BeatmapLibrary.QueuedFolders.Remove(BeatmapLibrary.SelectedBeatmapEntry.Hash);
            }
        }
        if (trackTopToggle != null && trackTopToggle.IsOn != trackTopInitial)
        {
            if (trackTopToggle.IsOn)
            {
                BeatmapLibrary.ScannedFolders.Add(BeatmapLibrary.SelectedBeatmapEntry.Hash);
            }
            else
            {
                BeatmapLibrary.ScannedFolders.Remove(BeatmapLibrary.SelectedBeatmapEntry.Hash);
            }
        }
        if (isSubmittable)
        {
            // A replay is requested only once per beatmap entry, because ReplayRequested is set
            // before the request goes out. The URL comes from formatting EndpointUrls.WikiUrl with
            // username, password hash and online score id; a non-empty reply is shown for 2000 ms,
            // an empty one as "Replay request sent." for 1000 ms.
            if (getReplayToggle != null && getReplayToggle.IsOn && !BeatmapLibrary.SelectedBeatmapEntry.ReplayRequested)
            {
                BeatmapLibrary.SelectedBeatmapEntry.ReplayRequested = true;
                StringNetRequest request = new StringNetRequest(string.Format(EndpointUrls.WikiUrl, (object)ConfigManager.Username, (object)ConfigManager.PasswordHash, (object)BeatmapLibrary.SelectedBeatmapEntry.OnlineScoreId));
                request.onFinish += delegate (string result, Exception error)
                {
                    NotificationManager.ShowMessage(result.Length > 0 ? result : "Replay request sent.", result.Length > 0 ? 2000 : 1000);
                };
                NetManager.AddRequest((NetRequest)request);
            }
            // The user panel's sprites belong to GameHost.LocalUser and are shared beyond this
            // screen, so they are marked detached and pulled out of both entries and the layer
            // before the screen closes.
            if (GameHost.LocalUser.Sprites != null)
            {
                GameHost.LocalUser.Detached = true;
                if (entries != null)
                {
                    foreach (AnimatedSprite2 item in GameHost.LocalUser.Sprites)
                    {
                        entries.Remove(item);
                    }
                }
                if (layer != null)
                {
                    layer.RemoveSpriteList(GameHost.LocalUser.Sprites);
                }
            }
        }
        if (saveReplayToggle != null)
        {
            // The toggle is written back to the setting before ApplyResults, which reads the same
            // toggle for the replay flag.
            ConfigManager.SaveReplays = saveReplayToggle.IsOn;
        }
        ApplyResults();
        base.Close();
    }

    /// <summary>
    /// The sender is the clicked star and its Lifetime is the chosen rating. Clicking the seventh
    /// star gives 7: stars 1 to 7 get YellowGreen as their Tag, 8 to 10 get Black, and Update uses
    /// those Tags for stars not under the pointer. Enlarged stars shrink back to scale 1 over 500
    /// ms.
    /// </summary>
    protected void OnBarClicked(object sender, EventArgs e)
    {
        selectedRating = ((AnimatedSprite2)sender).Lifetime;
        AnimatedSprite2[] array = stars;
        foreach (AnimatedSprite2 star in array)
        {
            if (star.Lifetime > selectedRating)
            {
                star.Tag = Color.Black;
            }
            else
            {
                star.Tag = Color.YellowGreen;
            }
            if (star.scaleValue > 1f)
            {
                star.transformations.Add(new Transformation(TransformationType.Scale, star.scaleValue, 1f, GameHost.Time, GameHost.Time + 500));
            }
        }
        // The prompt ends in "s" only for ratings above 1, so a single star reads "1</b> star".
        string prompt = "?n=<b>" + selectedRating + "</b> star" + ((selectedRating > 1) ? "s" : "") + " locally?";
        // The button is created on the first click, placed 32 px right of the tenth star and 11 px
        // above the star row, and added both to entries and to the layer because the screen is
        // already showing.
        if (rateButton == null)
        {
            rateButton = new TextButton(prompt, new Vector2(stars[9].Position.X + 32f, stars[0].Position.Y - 11f), new Vector2(140f, 24f), 0.98f, Color.YellowGreen, OnRateClicked);
            entries.AddRange((IEnumerable<AnimatedSprite2>)rateButton.Buttons);
            layer.AddSpriteList(rateButton.Buttons);
        }
        else
        {
            rateButton.label.Text = prompt;
        }
        // Each click flashes the button's sprites from white back to their own colour over 500 ms.
        rateButton.Buttons.ForEach(delegate (AnimatedSprite2 item)
        {
            item.ChangeColourFromMarker(Color.White, 500);
        });
    }

    /// <summary>
    /// Sends the chosen rating as s alongside the same k, u and h fields as the user-best request,
    /// with the reply going to OnPerformanceFetched. All UI changes happen before the request is
    /// queued: stars stop reacting, fade to their final colour and shrink back, the text says
    /// "Please wait..." and the button is disabled.
    /// </summary>
    private void OnRateClicked(object sender, EventArgs e)
    {
        string url = AppConstants.RootDirectory + "local_star_set.php?k=" + ConfigManager.Username + "&u=" + ConfigManager.PasswordHash + "&h=" + BeatmapLibrary.SelectedBeatmapEntry.Hash + "&s=" + selectedRating;
        StringNetRequest request = new StringNetRequest(url);
        request.onFinish += OnPerformanceFetched;
        // Clearing this stops Update from overwriting the star colours that the loop below fades
        // in.
        starsInteractive = false;
        AnimatedSprite2[] array = stars;
        foreach (AnimatedSprite2 star in array)
        {
            star.hasAnimations = false;
            if (star.Lifetime > selectedRating)
            {
                star.FadeColourTo(Color.Black, 500);
            }
            else
            {
                star.FadeColourTo(Color.YellowGreen, 500);
            }
            if (star.scaleValue > 1f)
            {
                star.transformations.Add(new Transformation(TransformationType.Scale, star.scaleValue, 1f, GameHost.Time, GameHost.Time + 500));
            }
        }
        ratingText.Text = "Please wait...";
        rateButton.DisableAll();
        NetManager.AddRequest((NetRequest)request);
    }

    /// <summary>
    /// Runs only when the first insert gave the score a place. The name box text, when non-empty,
    /// replaces the player name, an export happens if that toggle is on, and the score is inserted
    /// a second time with false as the second argument and the replay toggle as the third.
    /// </summary>
    protected void ApplyResults()
    {
        if (rank > -1)
        {
            if (nameTextBox.InputDisplay.Text.Length > 0)
            {
                score.PlayerName = nameTextBox.InputDisplay.Text;
            }
            if (autoSubmitToggle.IsOn)
            {
                ScoreStore.ExportScore(score);
            }
            ScoreStore.InsertScore(score, false, saveReplayToggle.IsOn);
        }
    }

    /// <summary>
    /// Before loading, or while text input is active, keys are passed on so typing in the name box
    /// is not swallowed. Once loaded, Enter and Escape close the screen and every key, including
    /// ones that do nothing here, is reported as handled.
    /// </summary>
    internal override bool OnKeyDown(Keys key)
    {
        if (!isLoaded || InputState.TextInputActive)
        {
            return false;
        }
        if (key == Keys.Enter || key == Keys.Escape)
        {
            Close();
        }
        return true;
    }

    /// <summary>
    /// A failed request returns silently, leaving "Please wait..." on screen. When a newline
    /// appears after the first character, only the text after the first line is kept, so "ok\n7.5"
    /// becomes "7.5", which is parsed with GameHost.Culture and drawn by ShowRating.
    /// </summary>
    protected void OnPerformanceFetched(string result, Exception error)
    {
        if (error != null)
        {
            return;
        }
        if (result.IndexOf('\n') > 0)
        {
            result = result.Substring(result.IndexOf('\n') + 1);
        }
        ratingText.Text = "This score has now " + result + " stars!";
        ShowRating(float.Parse(result, (IFormatProvider)GameHost.Culture));
    }

    /// <summary>
    /// Two independent jobs: a one-time reaction to a finished submission while responsePending is
    /// set, and a per-frame star highlight while starsInteractive is set.
    /// </summary>
    public override void Update()
    {
        if (isLoaded && responsePending && isSubmittable)
        {
            // A positive Placement shows the raised value in YellowGreen with a 200 ms pop;
            // otherwise the text turns OrangeRed and shakes through rotations 0, 0.1, -0.1 and
            // back to 0 over 200 ms.
            if (score.Placement > 0)
            {
                statusText.Text = "Raised to " + score.Placement + " stars!";
                statusText.transformations.Add(new Transformation(TransformationType.Scale, 1f, 1.1f, GameHost.Time, GameHost.Time + 100, FadeDirection.In));
                statusText.transformations.Add(new Transformation(TransformationType.Scale, 1.1f, 1f, GameHost.Time + 100, GameHost.Time + 200, FadeDirection.Out));
                statusText.TextColour = Color.YellowGreen;
            }
            else
            {
                statusText.Text = "Score err... This score has no stars...";
                statusText.ChangeColourFromMarker(Color.OrangeRed, 400);
                statusText.transformations.Add(new Transformation(TransformationType.Rotation, 0f, 0.1f, GameHost.Time, GameHost.Time + 50));
                statusText.transformations.Add(new Transformation(TransformationType.Rotation, 0.1f, -0.1f, GameHost.Time + 50, GameHost.Time + 150));
                statusText.transformations.Add(new Transformation(TransformationType.Rotation, -0.1f, 0f, GameHost.Time + 150, GameHost.Time + 200));
            }
            if (!panelShown)
            {
                GameHost.LocalUser.FadeIn();
                panelShown = true;
            }
            responsePending = false;
        }
        if (starsInteractive)
        {
            // num is the highest star index whose IsFinished is true, or -1. Every star up to num
            // is drawn white; the rest use their Tag colour, or a default blue before any click
            // has set a Tag. If stars 0 to 4 report finished, the first five turn white.
            int num = -1;
            for (int i = 0; i < 10; i++)
            {
                if (stars[i].IsFinished)
                {
                    num = i;
                }
            }
            for (int j = 0; j < 10; j++)
            {
                AnimatedSprite2 star = stars[j];
                Color newColor = (j <= num) ? Color.White : ((stars[j].Tag == null) ? new Color((byte)35, (byte)162, (byte)255) : ((Color)stars[j].Tag));
                star.FadeColourTo(newColor, 100);
            }
        }
    }

    /// <summary>
    /// Each non-empty id gets an arrow placeholder right away and a download request. On a 1024 px
    /// window with two ids, x positions are 512 - 24 - 42 + i * 84, giving 446 and 530 at y 285.
    /// Depth grows by 0.001 per index so later thumbnails draw over earlier ones.
    /// </summary>
    private void LoadThumbnails(string[] ids)
    {
        if (ids.Length == 0)
        {
            return;
        }
        if (isLoaded)
        {
            NotificationManager.ShowMessage("Loading your recent plays...", 1000);
        }
        thumbnailSprites = new List<AnimatedSprite2>();
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i].Length != 0)
            {
                int startTime = GetRowCount();
                Vector2 position = new Vector2((float)(GameHost.WindowWidth / 2 - 24) - (float)ids.Length * 42f / 2f + (float)i * 84f, 285f);
                AnimatedSprite2 sprite = new AnimatedSprite2(SkinManager.LoadTexture("navarrow_right", true, false, true, SkinSource.All), Anchor.Centre, position, 0.95f + (float)i * 0.001f, true, Color.TransparentWhite);
                sprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, startTime, startTime + 300));
                AddEntry(sprite);
                thumbnailSprites.Add(sprite);
                // index is copied because the callback runs after the loop and must see this
                // iteration's value, not the shared for-loop variable.
                int index = i;
                DataNetRequest request = new DataNetRequest(AppConstants.AltRootDirectory + "/thumb/" + ids[i]);
                // A failed download leaves the arrow in place. On success the bytes become a
                // texture registered with SkinManager under the id, the placeholder takes that
                // texture, and a second copy grows from 1 to 2 and fades out over 400 ms, delayed
                // 200 ms per index so the bursts play one after another.
                request.onFinish += delegate (byte[] data, Exception error)
                {
                    if (error != null)
                    {
                        return;
                    }
                    int loadTime = GetRowCount();
                    MemoryStream stream = new MemoryStream(data);
                    stream.Position = 0L;
                    SkinTexture texture = SkinTexture.FromStream(stream, ids[index]);
                    SkinManager.RegisterTexture(texture);
                    thumbnailSprites[index].Texture = texture;
                    sprite = new AnimatedSprite2(texture, Anchor.Centre, position, 0.96f + (float)index * 0.001f, true, Color.TransparentWhite);
                    sprite.isCulled = true;
                    sprite.transformations.Add(new Transformation(TransformationType.Scale, 1f, 2f, loadTime + index * 200, loadTime + index * 200 + 400));
                    sprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, loadTime + index * 200, loadTime + index * 200 + 400));
                    AddEntry(sprite);
                };
                NetManager.AddRequest((NetRequest)request);
            }
        }
    }

    /// <summary>
    /// The first reply line is a status word. Only "loadstat_success" together with a play mode
    /// equal to the beatmap's mode makes the stars clickable. Any other status, or a mismatched
    /// mode, shows the fallback message, adds a known error line, and then shows the rating from
    /// the second line if there is one.
    /// </summary>
    protected void OnUserBestLoaded(string result, Exception error)
    {
        if (error != null)
        {
            return;
        }
        string[] array = result.Split(new char[1]
        {
            '\n'
        });
        int startTime = GetRowCount();
        // Star i fades in from base + 50i to base + 200i ms, so the first is instant and the tenth
        // runs from 450 to 1800 ms. Each star gets Completed routed to OnBarClicked and a looping
        // 1 to 1.5 scale over 300 ms.
        starsInteractive = (array[0] == "loadstat_success" && score.PlayMode == BeatmapLibrary.SelectedBeatmapEntry.Mode);
        if (starsInteractive && score.PlayMode == BeatmapLibrary.SelectedBeatmapEntry.Mode)
        {
            ratingText.Text = "You are receiving all your star rating data from osu.ppy.sh...";
            for (int i = 0; i < 10; i++)
            {
                stars[i].Completed += OnBarClicked;
                stars[i].FadeColourTo(new Color((byte)66, (byte)173, (byte)255, byte.MaxValue), 100);
                stars[i].transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, startTime + i * 50, startTime + i * 200, FadeDirection.In));
                stars[i].hasAnimations = true;
                Transformation hoverScale = new Transformation(TransformationType.Scale, 1f, 1.5f, 0, 300)
                {
                    Easing = FadeDirection.In
                };
                stars[i].LoopTransformation = hoverScale;
            }
            return;
        }
        else
        {
            ratingText.Text = "This score rating is determined using our system!";
            // Known error codes append one explanatory line; "loadstat_out" and any unrecognised
            // code add nothing.
            string text = array[0];
            if (!(text == "loadstat_out"))
            {
                if (!(text == "loadstat_err_computing"))
                {
                    if (!(text == "loadstat_err_unranked"))
                    {
                        if (text == "loadstat_err_unknown")
                        {
                            ratingText.Text += "\nUnfortunately something bad happened.";
                        }
                    }
                    else
                    {
                        ratingText.Text += "\nNew algorithm only calculates ranked maps!";
                    }
                }
                else
                {
                    ratingText.Text += "\nStill caching other things.. try again later..";
                }
            }
        }
        // With a second line the message is replaced entirely, so any error line added above is
        // lost. "loadstat_err_unranked\n4.567" draws 4.567 stars and ends the text with "4.57".
        if (array.Length > 1)
        {
            ratingText.Text = "We think that your score is ";
            float rating = float.Parse(array[1], (IFormatProvider)GameHost.Culture);
            ShowRating(rating);
            ratingText.Text += Math.Round(rating, 2).ToString();
        }
        ratingText.TextColour = Color.OrangeRed;
    }

    /// <summary>
    /// Star i, counted from 0, lights when rating exceeds i. A rating of 6.4 fully lights stars 0
    /// to 5 in yellow, fades star 6 in orange to opacity 0.4, the fractional part rating -
    /// (int)rating, and leaves stars 7 to 9 dark. Lit stars also shrink from 1.5 to 1 on the same
    /// staggered timing as in OnUserBestLoaded.
    /// </summary>
    private void ShowRating(float rating)
    {
        int startTime = GetRowCount();
        for (int i = 0; i < 10; i++)
        {
            if (rating > (float)i)
            {
                Color newColor = new Color((byte)253, (byte)222, (byte)48, (byte)255);
                stars[i].Opacity = 0f;
                if (rating < (float)(i + 1))
                {
                    newColor = new Color((byte)253, (byte)183, (byte)43, (byte)255);
                    stars[i].transformations.Add(new Transformation(TransformationType.Fade, 0f, rating - (int)rating, startTime + i * 50, startTime + i * 200, FadeDirection.In));
                }
                else
                {
                    stars[i].transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, startTime + i * 50, startTime + i * 200, FadeDirection.In));
                }
                stars[i].transformations.Add(new Transformation(TransformationType.Scale, 1.5f, 1f, startTime + i * 50, startTime + i * 200, FadeDirection.In));
                // Stars with isFinishedFlag set take the new colour through a 100 ms fade; the
                // others get it at once.
                if (stars[i].isFinishedFlag)
                {
                    stars[i].FadeColourTo(newColor, 100);
                }
                else
                {
                    stars[i].Colour = newColor;
                }
            }
            else if (stars[i].isFinishedFlag)
            {
                // An unlit star with isFinishedFlag set fades out over 100 ms; any other unlit
                // star becomes transparent with opacity 1 and a layout width of 0.
                stars[i].FadeOut(100);
            }
            else
            {
                stars[i].Colour = Color.TransparentWhite;
                stars[i].Opacity = 1f;
                stars[i].layoutWidth = 0;
            }
        }
    }
}
