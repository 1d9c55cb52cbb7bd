using System.Drawing;

namespace Scan.Core.Control
{
    /// <summary>
    /// 图形属性，随图形保存在模板中
    /// </summary>
    public class GraphProperty
    {
        /// <summary>
        /// 题号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 选项值
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 分块序号（跨页主观题）
        /// </summary>
        public int BlockIndex { get; set; }

        /// <summary>
        /// 选做题序号
        /// </summary>
        public int ChooseIndex { get; set; }

        /// <summary>
        /// 页序号
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 单选（0）或多选
        /// </summary>
        public int SingleOrMulti { get; set; }

        /// <summary>
        /// 名称文字颜色，绘制在图形颜色的背景上
        /// </summary>
        public Color NameColor { get; set; } = Color.White;
    }
}
