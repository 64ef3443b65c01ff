using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Text drawn with a skin's number font: one image per character, named after the font prefix
/// ("score-0", "score-comma", ...). Neighbouring characters overlap by Overlap pixels. Sizes are
/// in texture pixels.
/// </summary>
internal class TextSprite2 : AnimatedSprite2
{
    internal string FontName;

    internal int Overlap;

    internal bool TextShadow;

    /// <summary>
    /// Where each character starts, in texture pixels from the text's left edge.
    /// </summary>
    internal List<Vector2> CharacterPositions = new List<Vector2>();

    internal List<SkinTexture> CharacterTextures = new List<SkinTexture>();

    internal TextSprite2(string text, string fontName, int overlap, FieldType layoutMode, Anchor anchor, RestartTarget origin, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : base((SkinTexture)null, layoutMode, anchor, origin, position, depth, alwaysDraw, colour)
    {
        Kind = LayerElementType.SpriteText;
        FontName = fontName;
        Overlap = overlap;
        Text = text;
        hasTextChanged = true;
    }

    /// <summary>
    /// The size of the text in texture pixels, laid out again first when the text changed.
    /// </summary>
    internal override Vector2 GetInitialOffset()
    {
        if (hasTextChanged)
        {
            Layout();
        }
        return layoutOffset;
    }

    internal Vector2 MeasureText()
    {
        return GetInitialOffset();
    }

    /// <summary>
    /// The image name of a character in the font: digits by themselves, a few signs by name.
    /// </summary>
    private static string CharacterName(char c)
    {
        switch (c)
        {
            case ',':
                return "comma";
            case '.':
                return "dot";
            case '%':
                return "percent";
            default:
                return c.ToString();
        }
    }

    private void Layout()
    {
        hasTextChanged = false;
        CharacterPositions.Clear();
        CharacterTextures.Clear();

        string text = Text ?? "";
        float x = 0;
        int height = 0;
        foreach (char c in text)
        {
            SkinTexture texture = SkinManager.LoadTexture(FontName + "-" + CharacterName(c));
            CharacterTextures.Add(texture);
            CharacterPositions.Add(new Vector2(x, 0));
            x += texture.Width - Overlap;
            if (texture.Height > height)
            {
                height = texture.Height;
            }
        }

        int width = text.Length > 0 ? (int)(x + Overlap) : 0;
        textureWidth = width;
        textureHeight = height;
        layoutWidth = width;
        layoutHeight = height;
        layoutOffset = new Vector2(width, height);
    }

    public override AnimatedSprite2 Clone()
    {
        TextSprite2 clone = new TextSprite2(Text, FontName, Overlap, LayoutMode, Anchor, Origin, InitialPosition, DrawDepth, isFlipped, Colour);
        clone.Origin2 = Origin2;
        clone.Position = Position;
        clone.scaleValue = scaleValue;
        clone.Opacity = Opacity;
        clone.isCulled = isCulled;
        clone.TextShadow = TextShadow;
        foreach (Transformation transformation in transformations)
        {
            if (!transformation.FromTrigger)
            {
                clone.transformations.Add(transformation.Clone());
            }
        }
        return clone;
    }
}
