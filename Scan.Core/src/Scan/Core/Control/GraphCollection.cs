/*
 * Keeps a page's annotations keyed by their Name and answers queries over them, such as by type,
 * by drawn-on-image or by selection. GetStatus decides what a mouse press means: grabbing a handle
 * of a selected graph, dragging a selected graph, or starting a new one. GraphKey produces the
 * random names used as keys, and PageKey produces page labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Scan.Core.Control
{
    public class GraphCollection : Dictionary<string, Graph>
    {

        public void Add(Graph graph)
        {
            // Keyed by graph.Name, so a duplicate or null name throws from Dictionary.Add; names
            // from GraphKey.Create are meant for this key.
            base.Add(graph.Name, graph);
        }

        public bool Remove(Graph graph)
        {
            return base.Remove(graph.Name);
        }

        /// <summary>
        /// 获取指定类型的graph
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Graph[] GetGraphsByType(string type)
        {
            return this.Values.Where(x => x.Type == type).ToArray();
        }

        /// <summary>
        /// 获取指定类型isDrawOnImage
        /// </summary>
        /// <returns></returns>
        public Graph[] GetIsDrawOnImage()
        {
            return this.Values.Where(x => x.IsDrawOnImage).ToArray();
        }

        /// <summary>
        /// 获取选中的Graph数组
        /// </summary>
        public Graph[] Selected { get { return this.Values.Where(x => x.Selected).ToArray(); } }

        /// <summary>
        /// 获取当前是拖动选中集合、放大缩小选中的集合还是绘制
        /// </summary>
        /// <param name="e"></param>
        /// <param name="scale">图片和picturebox的比例</param>
        /// <returns></returns>
        public Graph[] GetStatus(MouseEventArgs e, float scale, out MouseState status)
        {
            // Handles are tested before rectangle bodies, so a press on a handle that also lies
            // inside the rectangle resizes rather than drags. Only selected, visible and enabled
            // graphs count, and e.Location is compared in display coordinates.
            Graph[] graphs = this.Values.Where(x => x.Visible && x.Enable && x.Selected && x.BlockContains(e.Location, scale)).ToArray();
            if (graphs.Length != 0)
            {
                status = MouseState.Adjusting;
                return graphs;
            }

            graphs = this.Values.Where(x => x.Selected && x.Visible && x.Enable && x.ZoomRectangleF(scale).Contains(e.Location)).ToArray();
            if (graphs.Length != 0)
            {
                status = MouseState.Dragging;
                return graphs;
            }
            // On no hit the status is Drawing and the result is null, not an empty array.
            status = MouseState.Drawing;
            return null;
        }
    }

    public static class GraphKey
    {
        public static string Create()
        {
            // Reads the first 8 bytes of a new Guid as a 64-bit integer and writes it in lowercase
            // hex without leading zeros, so the length varies; negative values print as 16 hex
            // digits in two's complement.
            return Convert.ToString(BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0), 16);
        }
    }

    public static class PageKey
    {
        /// <summary>
        /// 页签标识：试卷版本字母（0 为 A，1 为 B）加从 1 开始的页码，如 Create(1, 0) 为 "B1"
        /// </summary>
        /// <param name="paper">试卷版本</param>
        /// <param name="page">页序号</param>
        public static string Create(int paper, int page)
        {
            return (char)('A' + paper) + (page + 1).ToString();
        }
    }
}
