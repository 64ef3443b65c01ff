/*
 * Wraps one sprite and a text label as a labelled button. A caller can ask it for the chat channel
 * it was built with. A button with text raises Clicked when its sprite raises Completed. A button
 * with empty text gets a fixed colour and never raises Clicked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal class ItemButton
{
    internal AnimatedSprite2 sprite;
    internal TextSprite label;
    internal object tag;
    internal bool isInteractive;

    internal const int ItemHeight = 74;

    internal List<AnimatedSprite2> children = new List<AnimatedSprite2>();

    /// <summary>
    /// The chat channel the button stands for; null for any other value.
    /// </summary>
    internal ChatChannel Channel
    {
        get { return tag as ChatChannel; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ItemButton(string text, object dim, Vector2 pos, float depth, bool flip, bool fromSkin, Transformation transformation)
    {
        sprite = new AnimatedSprite2(fromSkin ? SkinManager.LoadTexture("menu-back", true, false, true, SkinSource.Osu | SkinSource.Skin | SkinSource.Beatmap) : SkinManager.LoadTexture(""), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, pos, depth, true, transformation.StartColour);
        if (flip)
        {
            sprite.FlipEffects = SpriteEffects.FlipVertically;
        }
        sprite.LoopTransformation = transformation;
        sprite.Origin2 = new Vector2(70, 12);
        sprite.Tag = this;

        // With a null dim, tag holds the button itself, so Channel returns null.
        tag = dim ?? this;

        if (!string.IsNullOrEmpty(text))
        {
            // Text longer than 12 characters keeps its first 12 and gains "...", so a 16-character
            // name becomes 15 characters. Text of exactly 12 characters is left as it is.
            text = text.Length > 12 ? text.Remove(12) + "..." : text;
            sprite.hasAnimations = true;
            // Only buttons with text subscribe, so only they can raise Clicked.
            sprite.Completed += OnInnerClicked;
        }
        else
        {
            sprite.Colour = new Color(160, 8, 42);
        }
        // The label's depth is 0.0001 past the sprite's, so the two sort next to each other.
        label = new TextSprite(text, 12, pos, new Vector2(76, 12), depth + 0.0001f, true, Color.White, false);
        label.TextShadow = true;
        label.Anchor = Anchor.Centre;
        label.TextAlignment = HorizontalAnchor.Centre;
        children.Add(sprite);
        children.Add(label);
    }

    internal event System.EventHandler Clicked;

    protected void OnInnerClicked(object sender, System.EventArgs e)
    {
        if (Clicked != null)
        {
            Clicked(this, null);
        }
    }
}
