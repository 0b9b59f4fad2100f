namespace TiledSharp
{
    /// <summary>
    /// Horizontal text alignment choices; Left is zero and the default.
    /// </summary>
    public enum TmxHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}
