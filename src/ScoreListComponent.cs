/*
 * Builds a modal dialog from a darkened full-window backdrop, an optional title and numbered
 * buttons stacked 50 apart. Until FadeInEntries runs, sprites only collect in entries, with
 * animation times relative to zero. FadeInEntries shifts those times to the current time and moves
 * every entry into the layer. After that, AddEntry and AddButtonCore put new sprites straight into
 * the layer. Clicking a popping button or pressing Enter or Escape calls Close. A numpad digit
 * triggers the matching button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Sprites;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal partial class ScoreListComponent : GameComponent
{
    internal float nextY;
    internal bool isLoaded;
    internal List<AnimatedSprite2> entries = new List<AnimatedSprite2>();
    internal bool isHighlighted;
    internal SpriteManager3 layer;
    internal bool isPaused;

    private byte bMode = 0;
    private bool hasDisplayed = false;
    private List<AnimatedSprite2> MenuDraw = new List<AnimatedSprite2>();
    private bool isRightAligned;

    internal AnimatedSprite2 anchor;

    internal Vector2 offset;

    /// <summary>
    /// &amp;&amp; binds tighter than ||. With bMode 0, the opacity test compares against -1/255,
    /// which an opacity of zero or more never falls below.
    /// </summary>
    internal bool IsReady => !isPaused && !GameHost.IsActive2 || anchor.Opacity < (bMode - 1) / 255f;

    /// <summary>
    /// A dialog over a darkened screen, with title at its top and the buttons added below it;
    /// fromSkin takes the buttons' art from the skin.
    /// </summary>
    internal ScoreListComponent(string title, bool fromSkin)
        : base(GameHost.Instance)
    {
        isHighlighted = fromSkin;
        layer = new SpriteManager3();
        // The backdrop is a white pixel scaled to the window with alpha 180 of 255. It is
        // entries[0], which Update reads for the blur threshold.
        anchor = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardNoScale, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0.9f, true, new Color(0, 0, 0, 180))
        {
            Scale = new Vector2(GameHost.WindowWidth, GameHost.WindowHeight)
        };
        entries.Add(anchor);
        // The first button row sits at y 120 and each button adds 50, so the third button sits at
        // 220.
        nextY = 120;
        if (!string.IsNullOrEmpty(title))
        {
            TextSprite caption = new TextSprite(title, 20f, new Vector2(GameHost.ScaledWidth / 2, 70), 0.91f, true, Color.White)
            {
                Anchor = Anchor.Centre,
                TextAlignment = HorizontalAnchor.Centre,
                TextShadow = true
            };
            entries.Add(caption);
        }
    }

    /// <summary>
    /// Closes the dialog (when it is the one shown) and raises Dismissed.
    /// </summary>
    internal virtual void Close()
    {
        // Subclasses see the closing through OnStateChanged before Dismissed listeners run.
        OnStateChanged(false);
        if (GameHost.ActiveDialog == this)
            GameHost.CloseDialog();
        if (Dismissed != null)
            Dismissed(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        // The closed dialog's sprites stop taking the hover and clicks.
        layer.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Called with true when the dialog is shown and with false when it closes.
    /// </summary>
    protected virtual void OnStateChanged(bool shown)
    {
    }

    internal void AddEntry(AnimatedSprite2 sprite)
    {
        entries.Add(sprite);
        // Once the dialog is loaded, FadeInEntries returns early. A sprite added at this point
        // must go to the layer here, or it would never join it.
        if (isLoaded)
            layer.AddSprite(sprite);
    }

    internal virtual void ResetLayer()
    {
        layer.DrawSprites();
    }

    internal int GetRowCount()
    {
        if (!isLoaded)
            return 0;
        return GameHost.Time;
    }

    internal virtual void FadeInEntries()
    {
        // A second call does nothing, so sprites are never added to the layer twice.
        if (isLoaded)
            return;

        if (ChatComponent.InMultiplayerRoom)
        {
            ChatComponent.SwitchModeCore(true);
            hasDisplayed = true;
        }

        for (int i = entries.Count - 1; i > -1; i--)
        {
            entries[i].transformations.ForEach(delegate (Transformation t)
            {
                // Times built from zero become absolute. A delay of 60 added at time 5000 runs
                // from 5060 to 5860.
                t.StartTime += GameHost.Time;
                t.EndTime += GameHost.Time;
            });
            // Sprites without animations, such as the backdrop and the title, fade in over 300
            // unless fully transparent.
            if (entries[i].transformations.Count == 0 && entries[i].Colour != Color.TransparentWhite)
                entries[i].FadeInFromZero(300);
            layer.AddSprite(entries[i]);
        }

        isLoaded = true;
    }

    internal event EventHandler Dismissed;

    internal void AddButton(string title, Color c, EventHandler click)
    {
        AddButtonCore(title, c, click, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void AddButtonCore(string title, Color c, EventHandler click, bool pop)
    {
        // The number comes from the buttons added so far, so the third button reads "3. title". An
        // x of half the window minus 230 centres the 460-wide button.
        TextButton menu = new TextButton((MenuDraw.Count + 1) + ". " + title, new Vector2(GameHost.WindowWidth / 2 - 230, nextY) + offset, new Vector2(460, 40), 0.92f, c, click, isHighlighted);

        ((TextSprite)menu.Buttons[3]).hey_i_get_a_free_click_here_cause_i_cant_draw = true;

        for (int i = 0; i < 4; i++)
        {
            AnimatedSprite2 observer = menu.Buttons[i];
            // The fourth sprite never closes the dialog. Tag lets HideMenu find all parts of the
            // clicked button.
            if (i < 3 && pop)
            {
                observer.Completed += HideMenu;
                observer.Tag = menu;
            }

            if (isLoaded)
                observer.FadeInFromZero(140);
            else
            {
                // Buttons added before loading start 60 apart. Each slides 40 in from alternating
                // sides into its initial position while fading from 0 to 1 over 800. Its position
                // is shifted first, so the first frame matches the slide's start.
                int delay = MenuDraw.Count * 60;
                observer.Opacity = 0;
                observer.transformations.Add(new Transformation(observer.InitialPosition + new Vector2(isRightAligned ? -40 : 40, 0), observer.InitialPosition, delay, delay + 800, FadeDirection.In));
                observer.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, delay, delay + 800, FadeDirection.In));
                observer.Position += new Vector2(isRightAligned ? -40 : 40, 0);
            }
            entries.Add(observer);
        }

        // There is one entry per button, which OnKeyDown triggers by number.
        MenuDraw.Add(menu.Buttons[0]);

        isRightAligned = !isRightAligned;
        nextY += 50;
    }

    private void HideMenu(object sender, EventArgs e)
    {
        // Closes first, then fades out all four sprites of the clicked button over 600.
        Close();
        ((TextButton)((AnimatedSprite2)sender).Tag).Buttons.ForEach(delegate (AnimatedSprite2 o)
        {
            o.FadeOut(600);
        });
    }

    public override void Initialize()
    {
    }

    public override void Update()
    {
        // Blur applies only in play mode after loading, with its threshold following the
        // backdrop's opacity.
        if (GameHost.CurrentMode == GameMode.Play && isLoaded)
        {
            BlurEffectManager.EffectEnabled = true;
            BlurEffectManager.PixelSize = 0.004f;
            BlurEffectManager.UseAdditiveBlend = false;
            BlurEffectManager.UseAlphaMask = true;
            BlurEffectManager.UseAlphaMask = false;
            BlurEffectManager.Threshold = (float)entries[0].Opacity;
        }
        base.Update();
    }

    internal virtual void OnShow()
    {
        OnStateChanged(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual bool OnKeyDown(Keys k)
    {
        if (k == Keys.Enter || k == Keys.Escape)
        {
            Close();
            return true;
        }

        int number;

        // "NumPad3" becomes "3" and selects button 3. Top-row digit keys are named D0 to D9 and do
        // not parse. Numbers outside 1 to the button count are ignored.
        if (int.TryParse(k.ToString().Replace("NumPad", ""), out number) && number < MenuDraw.Count + 1 && number > 0)
        {
            // Raises Completed on the button's first sprite, which runs HideMenu for popping
            // buttons.
            MenuDraw[number - 1].TriggerCompleted();
            return true;
        }
        return false;
    }

    internal virtual void OnExit()
    {
    }

    internal virtual void OnRefresh()
    {
    }
}
