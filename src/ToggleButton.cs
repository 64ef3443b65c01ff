/*
 * A two-state checkbox built from a checkbox sprite and a text label, both kept in Items with the
 * checkbox first. A completed action on either sprite runs toggle, which plays the optional
 * sample, flips the state, swaps the checkbox texture and then raises ValueChanged. Setting IsOn
 * or calling SetToggleState swaps the texture without raising the event. Enabled greys out every
 * item and clears its animations. The items are added to a sprite manager only when one is passed
 * in.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class ToggleButton
{
    private bool isOn;
    private SpriteManager3 spriteManager;
    private SkinTexture textureOn;
    private SkinTexture textureOff;
    private AnimatedSprite2 label;
    private AnimatedSprite2 checkbox;
    private float scale;

    internal bool Enabled
    {
        get { return enabled; }
        set
        {
            // Returns early on no change, so repeated sets leave colours and animation flags as
            // they are.
            if (enabled == value)
                return;

            enabled = value;

            if (enabled)
            {
                foreach (AnimatedSprite2 d in Items)
                {
                    d.Colour = Color.White;
                    d.hasAnimations = true;
                }
            }
            else
            {
                foreach (AnimatedSprite2 d in Items)
                {
                    d.Colour = Color.Gray;
                    d.hasAnimations = false;
                }
            }
        }
    }

    /// <summary>
    /// Passes no sprite manager, so Items is not registered with one.
    /// </summary>
    internal ToggleButton(string text, Vector2 position, float depth, bool initialState)
        : this(null, text, 1, position, depth, initialState)
    {
    }

    internal ToggleButton(string text, float scale, Vector2 position, float depth, bool initialState)
        : this(null, text, scale, position, depth, initialState)
    {
    }

    internal ToggleButton(SpriteManager3 spriteManager, string text, Vector2 position, float depth, bool initialState)
        : this(spriteManager, text, 1, position, depth, initialState)
    {
    }

    internal string Text
    {
        get { return label.Text; }
        set { label.Text = value; }
    }

    internal Vector2 Position
    {
        get { return checkbox.Position; }
        set
        {
            checkbox.Position = value;
            // Keeps the same label offset the constructor uses: at scale 2 the label sits 40 right
            // of and 2 below the checkbox.
            label.Position = value + new Vector2(20, 1) * scale;
        }
    }

    /// <summary>
    /// Initialised before any constructor body runs, so the constructor can fill it and Enabled can
    /// walk it.
    /// </summary>
    internal List<AnimatedSprite2> Items = new List<AnimatedSprite2>();
    private bool enabled = true;

    internal ToggleButton(SpriteManager3 spriteManager, string text, float scale, Vector2 position, float depth, bool initialState)
    {
        this.spriteManager = spriteManager;
        isOn = initialState;
        this.scale = scale;

        textureOn = SkinManager.LoadTexture(Module1.rw<string>(1068500267));
        textureOff = SkinManager.LoadTexture(Module1.rw<string>(1551425810));

        // Picks the starting texture from initialState directly, since SetToggleState would return
        // early on the already-stored state.
        checkbox = new AnimatedSprite2(isOn ? textureOn : textureOff, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, depth, true, Color.White);
        checkbox.hasAnimations = true;
        checkbox.scaleValue = scale;
        checkbox.Completed += toggle;

        label = new TextSprite(text, 15 * scale, position + new Vector2(20, 1) * scale, Vector2.Zero, depth, true, Color.White, true);
        label.hasAnimations = true;
        // The label toggles too, so clicking the text flips the box.
        label.Completed += toggle;

        Items.Add(checkbox);
        Items.Add(label);

        // With a null manager the items are left unregistered.
        if (spriteManager != null)
            spriteManager.AddSpriteList(Items);
    }

    /// <summary>
    /// Set when the toggle must stay on whatever else says.
    /// </summary>
    internal bool Forced;

    internal bool IsOn
    {
        get { return isOn; }
        set { SetToggleState(value); }
    }

    internal void Enable()
    {
        Enabled = true;
    }

    internal void Disable()
    {
        Enabled = false;
    }

    public string Caption
    {
        get { return label.assetName; }
        set
        {
            // Sets the same asset name on both sprites.
            label.assetName = value;
            checkbox.assetName = value;
        }
    }

    public bool HasActiveItem
    {
        // True when any item reports IsFinished.
        get { return Items.Exists(i => i.IsFinished); }
    }

    /// <summary>
    /// The skin sample played when a click toggles the button; none when null.
    /// </summary>
    internal string SoundName;

    private void toggle(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(SoundName))
            AudioEngine.PlaySample(AudioEngine.GetSample(SoundName));
        // The negation always differs from the current state, so the texture always changes here.
        SetToggleState(!IsOn);
        // Only a click tells the listeners; a state set by code does not.
        if (ValueChanged != null)
            ValueChanged(this, IsOn);
    }

    internal void SetToggleState(bool state)
    {
        // Equal states return early, so no texture work is done.
        if (isOn == state)
            return;

        isOn = state;
        updateTexture();
    }

    private void updateTexture()
    {
        // Items[0] is the checkbox, since the constructor adds it first.
        Items[0].Texture = IsOn ? textureOn : textureOff;
    }

    internal event StatusChangedHandler ValueChanged;

    public void RestoreItems()
    {
        SetItemsDim(false);
    }

    public void SetItemsDim(bool dimmed)
    {
        // When dimmed the fade takes duration 0; otherwise it runs over 20.
        Items.ForEach(i => i.FadeOut(dimmed ? 0 : 20));
    }

    public void FadeItems()
    {
        Items.ForEach(i => i.FadeIn(20));
    }
}
