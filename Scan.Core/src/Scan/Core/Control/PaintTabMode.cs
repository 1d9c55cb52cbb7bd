/*
 * Selects how the paint tab works; the example runs it in Distinguish to recognise scanned sheets.
 */
namespace Scan.Core.Control
{
    /// <summary>
    /// 控件工作模式，Design：模板设计模式，Distinguish：试卷识别模式
    /// </summary>
    public enum PaintTabMode
    {
        Design,
        Distinguish
    }
}
