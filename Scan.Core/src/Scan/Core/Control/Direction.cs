/*
 * Nine values: None, then the eight compass directions clockwise from North.
 */
namespace Scan.Core.Control
{
    /// <summary>
    /// 调整大小的方向
    /// </summary>
    public enum Direction
    {
        None,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }
}
