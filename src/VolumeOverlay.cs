/*
 * Shows a volume bar on the right edge and changes the master volume in steps of 5, within 0 to
 * 100. It reacts to the mouse wheel and to the volume-up and volume-down key bindings. The
 * constructor subscribes to static keyboard and wheel events, so UnbindEvents has to be called to
 * detach a discarded instance. Each change calls RefreshVolumeBars, which slides the bar in, sizes
 * the fill, and slides it back out after a delay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;
using osu_common;
using System;
using System.Linq;

internal class VolumeOverlay
{
    private readonly AnimatedSprite2 volumeBackground;

    private readonly AnimatedSprite2 volumeFill;

    /// <summary>
    /// Only gates the key bindings. Wheel input ignores this flag.
    /// </summary>
    internal bool AcceptsKeyBindings = true;

    internal VolumeOverlay(SpriteManager3 spriteManager = null)
    {
        if (spriteManager == null)
        {
            // Uses the global overlay sprite manager when none is passed in.
            spriteManager = GameHost.OverlaySpriteManager;
        }
        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(OnKeyPressed);
        InputManager.OnWheelUp += OnWheelUp;
        InputManager.OnWheelDown += OnWheelDown;
        // Both sprites start fully transparent at x = 0, so nothing is visible until the first
        // refresh.
        volumeBackground = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-522888476), false, false, true, SkinSource.All), new Vector2(0f, -80f), 0.99f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
        volumeBackground.LayoutMode = FieldType.StandardSnapCentreRight;
        volumeFill = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(544279880), false, false, true, SkinSource.All), new Vector2(0f, 55f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
        volumeFill.LayoutMode = FieldType.StandardSnapCentreRight;
        // Flipped vertically so that the fill grows from the bottom of the bar.
        volumeFill.FlipEffects = SpriteEffects.FlipVertically;
        spriteManager.AddSprite(volumeBackground);
        spriteManager.AddSprite(volumeFill);
    }

    private void OnWheelDown(object sender, EventArgs e)
    {
        // The wheel does nothing while chat is active, or during play when the mouse wheel is
        // disabled in the config.
        if (GameHost.CurrentMode == GameMode.Play && ConfigManager.DisableMouseWheel || ChatComponent.IsChatActive)
        {
            return;
        }
        // Lowers the volume by 5 and clamps it at 0, so a volume of 3 becomes 0.
        AudioEngine.SetMasterVolume(Math.Max(0, AudioEngine.MasterVolume - 5));
        RefreshVolumeBars(AudioEngine.MasterVolume);
    }

    private void OnWheelUp(object sender, EventArgs e)
    {
        if (GameHost.CurrentMode == GameMode.Play && ConfigManager.DisableMouseWheel || ChatComponent.IsChatActive)
        {
            return;
        }
        AudioEngine.SetMasterVolume(Math.Min(100, AudioEngine.MasterVolume + 5));
        RefreshVolumeBars(AudioEngine.MasterVolume);
    }

    internal void UnbindEvents()
    {
        KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(OnKeyPressed);
        InputManager.OnWheelUp -= OnWheelUp;
        InputManager.OnWheelDown -= OnWheelDown;
    }

    private void OnKeyPressed(object sender, Keys key, bool repeat)
    {
        if (!AcceptsKeyBindings)
        {
            return;
        }
        osu.Input.Bindings bindings = KeyBindings.GetBindingForKey(key);
        osu.Input.Bindings bindings2 = bindings;
        // Bindings other than volume increase and decrease are ignored.
        if (bindings2 != osu.Input.Bindings.VolumeIncrease)
        {
            if (bindings2 == osu.Input.Bindings.VolumeDecrease)
            {
                AudioEngine.SetMasterVolume(Math.Max(0, AudioEngine.MasterVolume - 5));
                RefreshVolumeBars(AudioEngine.MasterVolume);
            }
        }
        else
        {
            AudioEngine.SetMasterVolume(Math.Min(100, AudioEngine.MasterVolume + 5));
            RefreshVolumeBars(AudioEngine.MasterVolume);
        }
    }

    internal void RefreshVolumeBars(int volume)
    {
        // Clears any pending slide-out first, so repeated changes keep the bar on screen and
        // restart its timer.
        volumeBackground.transformations.Clear();
        volumeFill.transformations.Clear();
        volumeBackground.FadeIn(200);
        volumeBackground.MoveToWithEasing(new Vector2(23.75f, -80f), 200, FadeDirection.In);
        volumeFill.FadeIn(200);
        volumeFill.MoveToWithEasing(new Vector2(23.75f, 55f), 200, FadeDirection.In);
        // Fill height is 209 scaled by the volume fraction. For example, a volume of 45 gives
        // (int)94.05 = 94 and 100 gives 209. The origin's Y is set to the same value.
        volumeFill.layoutHeight = (int)(209f * (volume / 100f));
        volumeFill.Origin2 = new Vector2(-22f, (int)(209f * (volume / 100f)));
        // One second after the change, both sprites slide back to x = 0 over 300 time units.
        volumeBackground.transformations.Add(new Transformation(new Vector2(23.75f, -80f), new Vector2(0f, -80f), GameHost.Time + 1000, GameHost.Time + 1300, FadeDirection.Out));
        volumeFill.transformations.Add(new Transformation(new Vector2(23.75f, 55f), new Vector2(0f, 55f), GameHost.Time + 1000, GameHost.Time + 1300, FadeDirection.Out));
    }
}
