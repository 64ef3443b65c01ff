/// <summary>
/// The kinds of storyboard element. Elements starting at the same time are ordered by kind, in
/// this order.
/// </summary>
internal enum ElementKind
{
    Background,
    Video,
    Break,
    Sprite,
    Animation,
    Sample
}
