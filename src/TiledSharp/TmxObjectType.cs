namespace TiledSharp
{
    /// <summary>
    /// Shape kinds a Tmx object can take; Basic is default.
    /// </summary>
    public enum TmxObjectType
    {
        Basic,
        Tile,
        Ellipse,
        Polygon,
        Polyline,
    }
}
