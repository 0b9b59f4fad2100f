namespace TiledSharp
{
    /// <summary>
    /// Read-only layer settings: opacity, optional offsets, custom properties and visibility flag.
    /// </summary>
    public interface ITmxLayer : ITmxElement
    {
        double Opacity { get; }
        double? OffsetX { get; }
        double? OffsetY { get; }
        PropertyDict Properties { get; }
        bool Visible { get; }
    }
}
