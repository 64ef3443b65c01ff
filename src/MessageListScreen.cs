using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common.Libraries.NetLib;
using osu_common.Helpers;
using osu_common;

internal class MessageListScreen : DrawableGameComponent
{
    private readonly ToggleButton showAllToggle;
    private readonly ContextMenu settingsButton;
    private readonly AnimatedSprite2 loadingSprite;
    private readonly TextSprite sessionInfo;
    private readonly ScrollBar resultsScrollBox;
    private readonly TextSprite statusText;
    private readonly SearchTextBox inputBox;
    private readonly SpriteManager3 resultsContainer;
    private readonly SpriteManager3 menuContainer;
    private bool scrollItems;
    private int inputWait;
    private bool fetchingResults;
    private string inputBuffer, inputCopy;
    private readonly List<BeatmapSet> results = new List<BeatmapSet>();
    private int mode = 4; string userName = string.Empty;

    public string ResponseText
    {
        get { return inputBuffer; }
    }

    public MessageListScreen(Game game)
        : base(game)
    {
        resultsContainer = new SpriteManager3(true);
        menuContainer = new SpriteManager3(true);

        #region Sprites
        AnimatedSprite2 backgroundBoxBorder = new AnimatedSprite2(SkinManager.LoadTexture(@"menu-button-background", true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0, true, Color.White);
        resultsContainer.AddSprite(backgroundBoxBorder);

        statusText = new TextSprite(@"osu!rankings beta", 11, new Vector2(20, 40), 1, true, Color.YellowGreen);
        statusText.BypassLetterboxTransform = true;
        resultsContainer.AddSprite(statusText);

        sessionInfo = new TextSprite(@"", 16, new Vector2(20, 80), 1, true, Color.White);
        resultsContainer.AddSprite(sessionInfo);

        inputBox = new SearchTextBox(18, new Vector2(20, 20), 300);
        resultsContainer.AddSpriteList(inputBox.Sprites);

        loadingSprite = new AnimatedSprite2(SkinManager.LoadTexture(@"loading", false, false, true, SkinSource.All), new Vector2(320, 240), 1, true, Color.TransparentWhite);
        loadingSprite.Anchor = Anchor.Centre;
        loadingSprite.UpdateOrigin();
        GameHost.OverlaySpriteManager.AddSprite(loadingSprite);

        AnimatedSprite2 dimmer = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(0, 52), 0.2f, true, new Color(0, 0, 0, 170));
        dimmer.Scale = new Vector2(640, 380);
        dimmer.scaleValue = 1.6f;
        dimmer.isCulledOnScreen = true;
        resultsContainer.AddSprite(dimmer);
        #endregion
        #region Buttons
        TextButton backButton = new TextButton("", new Vector2(10, 445), new Vector2(250, 30), 0.92F, new Color(235, 160, 62), menuButton_OnClick);
        resultsContainer.AddSpriteList(backButton.Buttons);

        //filter
        TextButton b;
        b = new TextButton("Global", new Vector2(330, 20), new Vector2(100, 20), 1, Color.LightBlue, delegate
        {
            inputBox.Text = "";
            statusText.Text = "";
            results.ForEach(a => a.Dispose()); results.Clear();
            scrollItems = true;
        });
        resultsContainer.AddSpriteList(b.Buttons);

        b = new TextButton("Country", new Vector2(435, 20), new Vector2(100, 20), 1, Color.Orange, delegate
        {
            userName = @"country";
            settingsButton.SetSelected((object)0, false);
        });
        resultsContainer.AddSpriteList(b.Buttons);

        b = new TextButton("Friends", new Vector2(540, 20), new Vector2(100, 20), 1, Color.OrangeRed, delegate
        {
            userName = @"friends";
            settingsButton.SetSelected((object)0, false);
        });
        resultsContainer.AddSpriteList(b.Buttons);

        TextSprite f = new TextSprite(@"Search:", 11, new Vector2(5, 55), 1, true, Color.White);
        f.BypassLetterboxTransform = true;
        resultsContainer.AddSprite(f);

        showAllToggle = new ToggleButton(resultsContainer, @"flat", 0.88f, new Vector2(200, 54), 1, false);
        showAllToggle.ValueChanged += new StatusChangedHandler(showAllToggle_OnStatusChanged);

        settingsButton = new ContextMenu(menuContainer, @"disk", new Vector2(50, 54));
        settingsButton.AddEntry(@"Mode", (object)4);
        settingsButton.AddEntry(@"Login/Logout", (object)0);
        settingsButton.AddEntry(@"Options", (object)2);
        settingsButton.AddEntry(@"Exit Game", (object)5);
        settingsButton.SetSelected((object)4, true);
        settingsButton.Changed += new EventHandler(settingsButton_OnSelect);
        #endregion

        KeyboardHandler.OnKeyPressed += keyboardHandler_OnKeyPressed;

        resultsScrollBox = new ScrollBar(new Rectangle(0, 82, GameHost.WindowWidth - 4 - 120, 350), Vector2.Zero, true);
        GameHost.LoadComplete();
    }

    private void showAllToggle_OnStatusChanged(object sender, bool status)
    {
        getSpecificResults(true);
    }

    private void settingsButton_OnSelect(object sender, EventArgs e)
    {
        mode = (int)sender;
        getSpecificResults(true);
    }

    protected override void Dispose(bool disposing)
    {
        results.ForEach(r => r.Dispose());
        KeyboardHandler.OnKeyPressed -= keyboardHandler_OnKeyPressed;
        resultsContainer.Dispose();
        menuContainer.Dispose();
        resultsScrollBox.Dispose();
        inputBox.Dispose();
        GameHost.OverlaySpriteManager.RemoveSprite(loadingSprite);
        base.Dispose(disposing);
    }

    private void keyboardHandler_OnKeyPressed(object sender, Keys k, bool first)
    {
        if (!first) return;
        switch (k)
        {
            case Keys.Enter:
                inputWait = GameHost.Time;
                break;
            case Keys.Escape:
                menuButton_OnClick(null, null);
                break;
        }
    }

    private void menuButton_OnClick(object sender, EventArgs e)
    {
        AudioEngine.AllowSampleOverlap = true;
        AudioEngine.PlaySample(AudioEngine.SampleMenuBack);
        GameHost.ChangeMode(GameMode.Menu);
    }

#if CRYPTO
    [MethodImpl(MethodImplOptions.NoInlining)]
#endif
    private void getSpecificResults(bool force)
    {
        if (fetchingResults) return;
        if (force && userName.Length > 0)
        {
            fetchingResults = true;
            StringNetRequest req = new StringNetRequest(string.Format(EndpointUrls.AboutUrl, ConfigManager.Username, ConfigManager.PasswordHash, mode, GeneralHelper.UrlEncodeParam(userName)));
            req.onFinish += (getSpecificResults_onFinish);
            NetManager.AddRequest(req);

            loadingSprite.FadeIn(200);
            results.ForEach(r => r.Hide());
            statusText.Text = "Retrieving results...";
        }
    }
#if CRYPTO
    [MethodImpl(MethodImplOptions.NoInlining)]
#endif
    private void getSpecificResults_onFinish(string result, Exception error)
    {
        lock (results)
        {
            results.ForEach(r => r.Dispose()); results.Clear();
            string[] lines = result.Split('\n');
            try
            {
                int rank = int.Parse(lines[0]);
                inputBuffer = string.Empty;
                if (rank < 0)
                {
                    statusText.Text = @"Unable to retrieve results! " + lines[1];
                }
                else //success
                {
                    for (int i = 1; i < lines.Length; i++)
                    {
                        if (lines[i].Length > 0)
                        {
                            var r = new BeatmapSet(lines[i]);
                            r.OnClick += delegate
                            {
                                lock (results)
                                    results.Remove(r);
                                scrollItems = true;
                                r.Dispose();
                            };
                            if (showAllToggle.IsOn || !r.IsTournamentMatch) results.Add(r);
                        }
                    }
                    statusText.Text = results.Count + @" result" + (results.Count == 1 ? "" : "s") + @" found";
                    if (results.Count >= 100) statusText.Text += @"+";
                }
            }
            catch
            { }
        }
        scrollItems = true;
    }

    public override void Draw()
    {
        resultsContainer.DrawSprites();
        resultsScrollBox.RefreshTrack();
        menuContainer.DrawSprites();
        base.Draw();
    }

    public override void Update()
    {
        inputBox.IsVisible = !ChatComponent.InMultiplayerRoom;

        bool waitElapsed = inputWait >= 0 && !(inputWait > GameHost.Time);
        if (inputCopy != inputBox.Text || (inputCopy != inputBox.Text && waitElapsed))
        {
            inputWait = GameHost.Time + 600;
            inputCopy = inputBox.Text;
        }

        if (!fetchingResults && inputWait < GameHost.Time && inputWait != -1)
        {
            bool changed = inputBox.Text != userName;
            userName = inputBox.Text;
            getSpecificResults(changed);
            inputWait = -1;
        }

        resultsScrollBox.Update();

        if (scrollItems)
        {
            if (fetchingResults) fetchingResults = false;
            loadingSprite.FadeOut(200);
            int drawDisplacement = 0;
            lock (results)
                foreach (BeatmapSet r in results)
                {
                    if (r.PlaceRow(new Vector2(10, (float)drawDisplacement)))
                        resultsScrollBox.Track.AddSpriteList(r.resultsContainer);
                    drawDisplacement += 30;
                }

            resultsScrollBox.SetContentSize(new Vector2(640, drawDisplacement + 30));
            scrollItems = false;
        }

        base.Update();
    }
}
