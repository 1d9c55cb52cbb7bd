/*
 * Four mouse states, starting from the idle Default and then drawing, dragging and adjusting.
 */
namespace Scan.Core.Control
{
    /// <summary>
    /// 鼠标状态
    /// </summary>
    public enum MouseState
    {
        Default,
        Drawing,
        Dragging,
        Adjusting
    }
}
