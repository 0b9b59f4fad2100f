namespace TiledSharp
{
    /// <summary>
    /// Axis along which a staggered map shifts alternate rows or columns.
    /// </summary>
    public enum StaggerAxisType
    {
        X,Y
    }
}
