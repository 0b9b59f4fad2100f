/*
 * Drawing order for objects; -1 stands for an unrecognized value.
 */
namespace TiledSharp
{
    public enum DrawOrderType
    {
        UnknownOrder = -1,
        TopDown,
        IndexOrder
    }
}
