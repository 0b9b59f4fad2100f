namespace TiledSharp
{
    /// <summary>
    /// Vertical text alignment choices; Top is zero and the default.
    /// </summary>
    public enum TmxVerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
