/// <summary>
/// Pairs a screen position with a layer number, which defaults to 0 when omitted.
/// </summary>
internal class PlacementInfo {
    public Microsoft.Xna.Framework.Vector2 Position;
    public int Layer;

    public PlacementInfo(Microsoft.Xna.Framework.Vector2 position, int layer = 0) {
        this.Position = position;
        this.Layer = layer;
    }
}
