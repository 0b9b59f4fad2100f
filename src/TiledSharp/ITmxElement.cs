/*
 * Minimal contract shared by Tmx elements: each exposes a Name.
 */
namespace TiledSharp
{
    public interface ITmxElement
    {
        string Name { get; }
    }
}
