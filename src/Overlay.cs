using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>
/// Sprites placed at a position plus an offset that follows a point on screen (the chat moves it
/// along with its caret). While IsVisible is false ApplyOffset keeps them transparent.
/// </summary>
internal class Overlay
{
    internal Vector2 Offset;

    internal bool IsVisible = true;

    internal readonly List<AnimatedSprite2> Sprites = new List<AnimatedSprite2>();

    private readonly SpriteManager3 manager;
    private readonly Vector2 position;
    private readonly FieldType fieldType;

    internal Overlay(SpriteManager3 manager, Vector2 position, FieldType fieldType)
    {
        this.manager = manager;
        this.position = position;
        this.fieldType = fieldType;
    }

    /// <summary>
    /// Adds a sprite, placed relative to the overlay's position.
    /// </summary>
    internal void Add(AnimatedSprite2 sprite)
    {
        sprite.LayoutMode = fieldType;
        Sprites.Add(sprite);
        if (manager != null)
            manager.AddSprite(sprite);
        ApplyOffset();
    }

    /// <summary>
    /// Moves the sprites to the position plus Offset, and shows or hides them after IsVisible.
    /// </summary>
    internal void ApplyOffset()
    {
        foreach (AnimatedSprite2 sprite in Sprites)
        {
            sprite.Position = position + Offset;
            sprite.InitialPosition = sprite.Position;
            if (!IsVisible)
                sprite.Opacity = 0f;
        }
    }
}
