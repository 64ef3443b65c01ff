/// <summary>
/// The point of a sprite that its position refers to. Custom keeps whatever origin was set by hand.
/// </summary>
internal enum Anchor
{
    TopLeft,
    TopCentre,
    TopRight,
    CentreLeft,
    Centre,
    CentreRight,
    BottomLeft,
    BottomCentre,
    BottomRight,
    Custom
}
