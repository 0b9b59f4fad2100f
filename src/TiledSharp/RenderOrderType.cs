namespace TiledSharp
{
    /// <summary>
    /// Tile rendering order, named by horizontal then vertical direction.
    /// </summary>
    public enum RenderOrderType
    {
        RightDown,
        RightUp,
        LeftDown,
        LeftUp
    }
}
