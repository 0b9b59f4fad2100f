namespace TiledSharp
{
    /// <summary>
    /// Whether odd or even rows or columns are shifted when staggering.
    /// </summary>
    public enum StaggerIndexType
    {
        Odd,Even
    }
}
