using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A path renderer's colour set: one texture per colour in Colors, one each for StartColor and
/// EndColor, all edged in TintColor and made
/// for bodies BodyWidth wide.
/// </summary>
internal interface IPathRendererColors
{
    List<Color> Colors { get; set; }

    Color StartColor { get; set; }

    Color EndColor { get; set; }

    Color TintColor { get; set; }

    float BodyWidth { get; set; }

    bool IsEnabled { get; }
}
