namespace TiledSharp
{
    /// <summary>
    /// Map orientation kinds; Unknown is zero and therefore the default.
    /// </summary>
    public enum OrientationType
    {
        Unknown,
        Orthogonal,
        Isometric,
        Staggered,
        Hexagonal
    }
}
