/*
 * Displays a grayscale Emgu CV image at an adjustable zoom and lets the user draw, select, drag,
 * resize and nudge rectangular graphs over it. A mouse gesture starts in OnMouseDown, where the
 * graph collection's hit test picks the gesture state (drawing, dragging or adjusting) and the hit
 * graphs. OnMouseMove then routes to the matching in-progress handler, and OnMouseUp calls the
 * matching completion handler before InitMouseEvent clears every gesture field. Graph rectangles
 * are kept in unscaled image pixels while mouse positions arrive in zoomed control pixels, so
 * input is divided by ZoomScale and OnPaint passes ZoomScale to each graph's Draw. The control
 * owns the unscaled original image, and ResizeImage rebuilds the zoomed display copy from it after
 * loading, zooming, correcting or saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Scan.Model;

// ReSharper disable All

namespace Scan.Core.Control
{
    /// <summary>
    /// 支持绘图的PictureBox控件
    /// </summary>
    public class PaintBox : PictureBox
    {
        /// <summary>
        /// 创建实例
        /// </summary>
        public PaintBox()
        {
            // Double buffering with all painting done in WM_PAINT keeps the bitmap and its overlay
            // from flickering while graphs are dragged, and ResizeRedraw repaints the whole
            // control when its size changes.
            SetStyle(ControlStyles.UserPaint
               | ControlStyles.ResizeRedraw
               | ControlStyles.SupportsTransparentBackColor
               | ControlStyles.AllPaintingInWmPaint
               | ControlStyles.OptimizedDoubleBuffer, true);
            // UpdateStyles applies the flags set above to the existing window.
            UpdateStyles();
            // Registers the built-in graph types before any drawing can happen, because
            // OnMouseDrawed creates each new graph by looking up GraphType in this collection.
            InitGraphType();
        }

        #region Mouse Event
        /// <summary>
        /// 鼠标正在绘画时
        /// </summary>
        [Description("鼠标正在绘画时发生"), Category("绘图事件")]
        public event MouseEventHandler MouseDrawing;

        /// <summary>
        /// 鼠标正在拖拽时
        /// </summary>
        [Description("鼠标正在拖拽时发生"), Category("绘图事件")]
        public event MouseEventHandler MouseDragging;

        /// <summary>
        /// 鼠标绘画结束后
        /// </summary>
        [Description("鼠标绘画结束后发生"), Category("绘图事件")]
        public event MouseEventHandler MouseDrawed;

        /// <summary>
        /// 鼠标拖拽结束后
        /// </summary>
        [Description("鼠标拖拽结束后发生"), Category("绘图事件")]
        public event MouseEventHandler MouseDragged;

        /// <summary>
        /// 鼠标在无效区域内单击
        /// </summary>
        [Description("鼠标在无效区域内单击"), Category("绘图事件")]
        public event MouseEventHandler MouseInvalidClick;

        /// <summary>
        /// 鼠标在有效区域内单击
        /// </summary>
        [Description("鼠标在有效区域内单击"), Category("绘图事件")]
        public event MouseEventHandler MouseValidClick;

        /// <summary>
        /// 鼠标正在调整大小时
        /// </summary>
        [Description("鼠标正在调整大小时发生"), Category("绘图事件")]
        public event MouseEventHandler MouseAdjusting;

        /// <summary>
        /// 鼠标在调整大小结束后
        /// </summary>
        [Description("鼠标在调整大小结束后发生"), Category("绘图事件")]
        public event MouseEventHandler MouseAdjusted;

        /// <summary>
        /// 鼠标在无效区域内移动时
        /// </summary>
        [Description("鼠标在无效区域内移动时发生"), Category("绘图事件")]
        public event MouseEventHandler MouseInvalidMove;

        /// <summary>
        /// 鼠标在有效区域内移动时
        /// </summary>
        [Description("鼠标在有效区域内移动时发生"), Category("绘图事件")]
        public event MouseEventHandler MouseValidMove;

        /// <summary>
        /// 鼠标在有效区域内双击时
        /// </summary>
        [Description("鼠标在有效区域内双击时发生"), Category("绘图事件")]
        public event MouseEventHandler MouseValidDoubleClick;
        #endregion

        /// <summary>
        /// Unscaled source image owned by the control. Graph rectangles are measured in its pixels,
        /// so it is the image Save paints into and the one passed to FindBoundary and CorrectImage.
        /// </summary>
        private Image<Gray, Byte> originalImage;
        /// <summary>
        /// 显示的图片
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        public Image<Gray, Byte> Image
        {
            // The getter is private, so outside code can only read OriginalImage; inside the class
            // this returns the zoomed copy currently shown.
            private get { return image; }
            set
            {
                // Assignments made during or after disposal are ignored, so once the control is
                // being torn down the setter neither disposes nor stores images.
                if (Disposing || IsDisposed) return;

                // The setter takes ownership: the previous shown image and the base control's
                // bitmap are disposed before the new one is stored. A caller must not keep using
                // an image it has replaced, and the original must not be assigned here directly,
                // which is why InitSize passes a clone.
                image?.Dispose();
                image = value;
                base.Image?.Dispose();
                // The base PictureBox paints this bitmap. With a null value it is left with no
                // image.
                base.Image = image?.Bitmap;
            }
        }
        /// <summary>
        /// 获取原始图片（不会随界面缩放而变化）
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        public Image<Gray, Byte> OriginalImage
        {
            // Read-only; it changes only through LoadImage and the rotate methods, and Save draws
            // into it.
            get { return originalImage; }
        }

        /// <summary>
        /// Zoomed copy of originalImage that the base PictureBox shows; null until an image is
        /// loaded.
        /// </summary>
        private Image<Gray, Byte> image;

        /// <summary>
        /// 缩放比例
        /// </summary>
        [DefaultValue(1)]
        public float ZoomScale
        {
            get { return zoomScale; }
            // Setting the scale does not resize the shown image. ZoomIn and ZoomOut call
            // ResizeImage after changing it, and other callers must do the same so that drawing
            // and hit testing match the bitmap.
            set { zoomScale = value; }
        }

        /// <summary>
        /// 当前绘图类型
        /// </summary>
        [DefaultValue("None")]
        public string GraphType { get; set; }

        /// <summary>
        /// 绘图类型对象
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(CollectionConverter))]
        public GraphCollection Graphs
        {
            get { return graphs; }
            // Replacing the collection swaps every graph at once; the mouse handlers and OnPaint
            // read the field directly, so the new value must not be null.
            set { graphs = value; }
        }

        /// <summary>
        /// 绘图对象类型集合
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(CollectionConverter))]
        public DrawParameterCollection GraphTypes
        {
            // Filled by InitGraphType in the constructor. There is no setter, so types can only be
            // added to the existing collection.
            get { return graphTypes; }
        }

        #region
        /// <summary>
        /// 重绘图片区
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                // The base class paints the zoomed bitmap first, so the rubber band and the graphs
                // are drawn on top of it.
                base.OnPaint(pe);
                // drawingGraph holds the band being drawn in control pixels, so it is drawn as it
                // is, while the graphs receive ZoomScale to map their image-pixel rectangles.
                if (!drawingGraph.IsEmpty)
                    pe.Graphics.DrawRectangle(defaultPen, drawingGraph.X, drawingGraph.Y, drawingGraph.Width, drawingGraph.Height);
                foreach (Graph graph in Graphs.Values)
                    graph.Draw(pe.Graphics, ZoomScale);
            }
            catch (Exception ex)
            {
                // Any exception while painting is shown in a message box instead of leaving the
                // paint message; graphs after the failing one are not drawn in that pass.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 根据按下的鼠标位置来设置当前绘图对象
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The press is kept for the whole gesture: OnMouseDrawing anchors the band on it,
            // OnMouseClick compares the release against it, and OnMouseUp finishes a gesture only
            // when it is set.
            mouseDownEventArgs = e;
            // The collection's hit test decides the gesture for this press and returns the graphs
            // under the cursor; mouseState then stays fixed until InitMouseEvent resets it on
            // release.
            currentGraphs = graphs.GetStatus(e, ZoomScale, out mouseState);
            if (mouseState == MouseState.Adjusting)
            {
                // Records the graph's corners and which handle was pressed, which OnMouseAdjusting
                // needs on every move.
                InitCursorStyleAndPoint(e);
            }
            if (mouseState == MouseState.Dragging)
            {
                // Cursor.Current changes the cursor only until the next mouse message, so
                // OnMouseDragging sets it again on each step.
                Cursor.Current = Cursors.SizeAll;
                foreach (Graph graph in this.currentGraphs)
                {
                    // The offset is the cursor's distance from the graph's zoomed left or top
                    // edge, converted to image pixels, so OnMouseDragging can keep the same grab
                    // point under the cursor. Example at scale 2: a press at X 240 with the zoomed
                    // edge at 200 gives OffsetX 20; moving to X 300 later places the graph at 300
                    // / 2 - 20 = 130.
                    graph.OffsetX = (e.Location.X - graph.ZoomRectangleF(this.ZoomScale).X) / this.ZoomScale;
                    graph.OffsetY = (e.Location.Y - graph.ZoomRectangleF(this.ZoomScale).Y) / this.ZoomScale;
                }
                // Every selected graph gets an offset too, so the whole selection moves with the
                // grabbed graph; a graph in both sets receives the same offset twice.
                foreach (Graph graph in graphs.Selected)
                {
                    graph.OffsetX = (e.Location.X - graph.ZoomRectangleF(this.ZoomScale).X) / this.ZoomScale;
                    graph.OffsetY = (e.Location.Y - graph.ZoomRectangleF(this.ZoomScale).Y) / this.ZoomScale;
                }
            }
        }

        /// <summary>
        /// 调整绘图对象的大小
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // While the left button is held, the gesture chosen at press time continues; the state
            // comes from OnMouseDown, not from where the cursor is now.
            if (e.Button == MouseButtons.Left)
            {
                switch (mouseState)
                {
                    default: break;
                    case MouseState.Drawing: OnMouseDrawing(e); break;
                    case MouseState.Dragging: OnMouseDragging(e); break;
                    case MouseState.Adjusting: OnMouseAdjusting(e); break;
                }
            }
            else
            {
                // Hover hit test: its state is discarded so the recorded gesture state stays as it
                // is, and only currentGraphs is refreshed for the move events and the cursor.
                MouseState curMouseState;
                currentGraphs = graphs.GetStatus(e, ZoomScale, out curMouseState);
                // A null result from the hit test means no graph is under the cursor.
                if (currentGraphs == null) OnMouseInvalidMove(e);
                else OnMouseValidMove(e);
            }
        }

        /// <summary>
        /// 绘图编辑完成
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // A release without a recorded press finishes no gesture, but the state below is still
            // reset.
            if (e.Button == MouseButtons.Left && mouseDownEventArgs != null)
            {
                switch (mouseState)
                {
                    case MouseState.Drawing: OnMouseDrawed(e); break;
                    case MouseState.Dragging: OnMouseDragged(e); break;
                    case MouseState.Adjusting: OnMouseAdjusted(e); break;
                }
            }
            // Every release, for any button, clears the gesture so the next press starts from
            // Default.
            InitMouseEvent();
        }

        /// <summary>
        /// 选择一个绘图对象
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Only a release inside a 4 by 4 box around the press counts as a click;
            // Rectangle.Contains includes the left and top edges and excludes the right and
            // bottom. Example: a press at (100, 50) accepts a release at (101, 51) but rejects
            // (102, 50), so a real drag or band is not also treated as a click.
            if (!new Rectangle(mouseDownEventArgs.X - 2, mouseDownEventArgs.Y - 2, 4, 4).Contains(e.Location)) return;
            // Click selection runs its own hit test over visible graphs by their zoomed
            // rectangles, so it can pick several overlapping graphs at once.
            currentGraphs = graphs.Values.Where(x => x.Visible && x.ZoomRectangleF(ZoomScale).Contains(e.Location)).ToArray();
            if (currentGraphs.Length != 0)
            {
                OnMouseValidClick(e);
            }
            else
            {
                OnMouseInvalidClick(e);
            }
            // Resets the gesture fields the same way OnMouseUp does.
            InitMouseEvent();
        }

        /// <summary>
        /// 双击绘图控件时
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Only visible graphs that allow double-click and contain the cursor count; when none
            // match, no event is raised.
            currentGraphs = graphs.Values.Where(x => x.Visible && x.CanDoubleClick && x.ZoomRectangleF(ZoomScale).Contains(e.Location)).ToArray();
            if (currentGraphs.Length != 0)
            {
                OnMouseValidDoubleClick(e);
            }
        }

        /// <summary>
        /// 鼠标正在绘图时执行
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseDrawing(MouseEventArgs e)
        {
            // Taking the min and max of the press and current points normalises the band, so
            // dragging up or left still gives a positive size. Example: press (50, 40) and cursor
            // (20, 60) give X 20, Y 40, width 30, height 20.
            Point sPoint = new Point(Math.Min(e.X, mouseDownEventArgs.X), Math.Min(e.Y, mouseDownEventArgs.Y));
            Point ePoint = new Point(Math.Max(e.X, mouseDownEventArgs.X), Math.Max(e.Y, mouseDownEventArgs.Y));
            drawingGraph = new RectangleF(sPoint.X, sPoint.Y, ePoint.X - sPoint.X, ePoint.Y - sPoint.Y);
            // The band is stored before this check, so a band reaching past the control's left or
            // top edge still replaces drawingGraph but raises no event and schedules no repaint.
            if (drawingGraph.IsEmpty || drawingGraph.X < 0 || drawingGraph.Y < 0
                || drawingGraph.Width < 0 || drawingGraph.Height < 0) return;
            MouseDrawing?.Invoke(this, e);
            Invalidate();
        }

        /// <summary>
        /// 鼠标正在拖拽时发生
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseDragging(MouseEventArgs e)
        {
            Cursor.Current = Cursors.SizeAll;
            foreach (Graph graph in currentGraphs)
            {
                var width = graph.Width;
                var height = graph.Height;
                // New position in image pixels: the cursor divided by the scale, minus the grab
                // offset from OnMouseDown. Width and height are copied unchanged, so dragging
                // never resizes.
                var x = e.Location.X / ZoomScale - graph.OffsetX;
                var y = e.Location.Y / ZoomScale - graph.OffsetY;
                graph.RectangleF = new RectangleF(x, y, width, height);
            }
            foreach (Graph selectedGraph in graphs.Selected)
            {
                var width = selectedGraph.Width;
                var height = selectedGraph.Height;
                var x = e.Location.X / ZoomScale - selectedGraph.OffsetX;
                var y = e.Location.Y / ZoomScale - selectedGraph.OffsetY;
                selectedGraph.RectangleF = new RectangleF(x, y, width, height);
            }
            // The sender here is the array of hit graphs, not the control as with MouseDrawing;
            // the dragged, adjusting, adjusted, valid click, valid move and valid double-click
            // events pass the same array.
            MouseDragging?.Invoke(currentGraphs, e);
            Invalidate();
        }

        /// <summary>
        /// 鼠标绘图完成时执行
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseDrawed(MouseEventArgs e)
        {
            // A non-empty GraphType creates a new graph of that type from the band; an empty or
            // null type turns the band into a selection box instead.
            if (!string.IsNullOrEmpty(GraphType))
            {
                Graph graph = graphTypes.CreateInstance(GraphType);
                // The band is in control pixels, so each value is divided by the scale to store
                // the graph in image pixels. At scale 0.5 a band of 100, 40, 60, 20 becomes 200,
                // 80, 120, 40.
                graph.RectangleF = new RectangleF(
                    drawingGraph.X / ZoomScale,
                    drawingGraph.Y / ZoomScale,
                    drawingGraph.Width / ZoomScale,
                    drawingGraph.Height / ZoomScale);
                // For a type that allows only one graph, the first existing graph of the same type
                // is removed before the new one is added.
                if (graph.IsOnly)
                {
                    Graph[] sameType = graphs.Values.Where(x => x.Type == graph.Type).ToArray();
                    if (sameType.Length != 0)
                        graphs.Remove(sameType[0]);
                }
                // An auto-resizing graph must lie inside the image both before and after
                // FindBoundary runs on it. If either check fails, the band is cleared and the
                // graph is dropped without being added, reported or saved.
                if (graph.AutoResizeable)
                {
                    if (IsRectangleValid(graph.Rectangle))
                    {
                        ImageProcessing.FindBoundary(this.originalImage, graph);
                        if (!IsRectangleValid(graph.Rectangle))
                        {
                            drawingGraph = RectangleF.Empty;
                            Invalidate();
                            return;
                        }
                    }
                    else
                    {
                        drawingGraph = RectangleF.Empty;
                        Invalidate();
                        return;
                    }
                }
                // Each new graph starts with a property record whose indexes are all zero and
                // whose name and value are empty.
                graph.Property = new GraphProperty() { BlockIndex = 0, ChooseIndex = 0, Index = 0, Name = "", PageIndex = 0, Value = "" ,SingleOrMulti=0 };
                graphs.Add(graph);
                // The sender is the new graph itself.
                MouseDrawed?.Invoke(graph, e);
            }
            else
            {
                // Selection box: the current selection is cleared, then each graph whose zoomed
                // rectangle lies entirely inside the band is selected; a graph that is only partly
                // inside stays unselected.
                foreach (var item in graphs.Selected)
                {
                    item.Selected = false;
                }
                Graph[] inBand = graphs.Values.Where(x => drawingGraph.Contains(x.ZoomRectangleF(ZoomScale))).ToArray();
                foreach (Graph graph in inBand)
                {
                    graph.Selected = true;
                }
            }
            // The band is cleared before Save so the next paint shows no rubber band. Save may
            // burn filled graphs into the original and refresh the shown image.
            drawingGraph = RectangleF.Empty;
            Save();
            Invalidate();
        }

        /// <summary>
        /// 鼠标拖拽结束时执行
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseDragged(MouseEventArgs e)
        {
            // Positions were already updated during OnMouseDragging, so this only reports the end
            // of the drag.
            MouseDragged?.Invoke(currentGraphs, e);
        }

        /// <summary>
        /// 鼠标在无效区域内单击触发
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseInvalidClick(MouseEventArgs e)
        {
            // Clicking empty space clears the whole selection.
            foreach (Graph graph in graphs.Selected)
            {
                graph.Selected = false;
            }
            MouseInvalidClick?.Invoke(this, e);
            Invalidate();
        }

        /// <summary>
        /// 鼠标在有效区域内显示编辑器
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseValidClick(MouseEventArgs e)
        {
            Cursor.Current = Cursors.SizeAll;
            // A valid click replaces the selection with the graphs under the click rather than
            // adding to it.
            foreach (Graph graph in graphs.Selected)
            {
                graph.Selected = false;
            }
            foreach (Graph graph in currentGraphs)
            {
                graph.Selected = true;
            }
            MouseValidClick?.Invoke(currentGraphs, e);
            Invalidate();
        }

        /// <summary>
        /// 鼠标正在调整绘图对象的大小
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseAdjusting(MouseEventArgs e)
        {
            // Only the first hit graph is resized, even when several overlap.
            if (currentGraphs != null && currentGraphs.Length != 0)
            {
                Graph graph = currentGraphs[0];
                // startPoint and endPoint are the graph's top-left and bottom-right corners in
                // image pixels, captured at press. Each handle replaces the corner or edge it
                // moves with the cursor's image position and keeps the opposite side fixed.
                switch (currentDirection)
                {
                    case Direction.NorthWest:
                        graph.RectangleF = Transform(new PointF(e.X / ZoomScale, e.Y / ZoomScale), endPoint);
                        break;
                    case Direction.North:
                        // Edge handles pass the graph's width, so Transform keeps X and width and
                        // changes only the vertical span. Example: corners (10, 20) and (110, 70),
                        // width 100, cursor Y 30 at scale 1 give (10, 30, 100, 40); moving to Y 90
                        // crosses the bottom edge and gives (10, 70, 100, 20).
                        graph.RectangleF = Transform(new PointF(startPoint.X, e.Y / ZoomScale), endPoint, graph.Width);
                        break;
                    case Direction.NorthEast:
                        graph.RectangleF = Transform(new PointF(startPoint.X, e.Y / ZoomScale), new PointF(e.X / ZoomScale, endPoint.Y));
                        break;
                    case Direction.East:
                        // The height argument makes Transform keep Y and height and change only
                        // the horizontal span.
                        graph.RectangleF = Transform(startPoint, new PointF(e.X / ZoomScale, e.Y), 0, graph.Height);
                        break;
                    case Direction.SouthEast:
                        graph.RectangleF = Transform(startPoint, new PointF(e.X / ZoomScale, e.Y / ZoomScale));
                        break;
                    case Direction.South:
                        graph.RectangleF = Transform(startPoint, new PointF(endPoint.X, e.Y / ZoomScale), graph.Width);
                        break;
                    case Direction.SouthWest:
                        graph.RectangleF = Transform(new PointF(e.X / ZoomScale, startPoint.Y), new PointF(endPoint.X, e.Y / ZoomScale));
                        break;
                    case Direction.West:
                        // West passes two points and no size, so the free-form branch of Transform
                        // normalises them.
                        graph.RectangleF = Transform(new PointF(e.X / ZoomScale, graph.Y), endPoint);
                        break;
                    default:
                        break;
                }
            }
            // The event and the repaint happen on every move, even when no graph was hit or no
            // handle matched.
            MouseAdjusting?.Invoke(currentGraphs, e);
            Invalidate();
        }

        /// <summary>
        /// 鼠标调整绘图对象完成后执行
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseAdjusted(MouseEventArgs e)
        {
            // Sizes were applied during OnMouseAdjusting, so this only reports the end.
            MouseAdjusted?.Invoke(currentGraphs, e);
        }

        /// <summary>
        /// 鼠标在无效区域内移动时执行(控制绘图状态的光标)
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseInvalidMove(MouseEventArgs e)
        {
            MouseInvalidMove?.Invoke(this, e);
        }

        /// <summary>
        /// 鼠标在有效区域内移动时执行(控制绘图状态的光标)
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseValidMove(MouseEventArgs e)
        {
            // Hovering over a graph shows the move cursor; InitCursorStyleAndPoint then swaps in a
            // resize cursor when the position is on a handle of a selected graph.
            Cursor.Current = Cursors.SizeAll;
            InitCursorStyleAndPoint(e);
            MouseValidMove?.Invoke(currentGraphs, e);
        }

        /// <summary>
        /// 鼠标在有效区域内双击时调用
        /// </summary>
        /// <param name="e"></param>
        protected void OnMouseValidDoubleClick(MouseEventArgs e)
        {
            MouseValidDoubleClick?.Invoke(currentGraphs, e);
            // Resets the gesture state after the double-click is reported.
            InitMouseEvent();
        }
        #endregion

        /// <summary>
        /// 初始化鼠标事件的各个属性
        /// </summary>
        private void InitMouseEvent()
        {
            // Returns the control to idle: no press, no hit graphs, no handle and empty corner
            // points.
            mouseDownEventArgs = null;
            currentGraphs = null;
            mouseState = MouseState.Default;
            currentDirection = Direction.None;
            endPoint = PointF.Empty;
            startPoint = PointF.Empty;
        }

        /// <summary>
        /// 初始化光标样式
        /// </summary>
        /// <param name="e"></param>
        private void InitCursorStyleAndPoint(MouseEventArgs e)
        {
            if (currentGraphs != null)
            {
                // Only the first hit graph sets the corners and handle, which matches
                // OnMouseAdjusting resizing that same graph.
                Graph graph = currentGraphs[0];
                endPoint = new PointF(graph.X + graph.Width, graph.Y + graph.Height);
                startPoint = new PointF(graph.X, graph.Y);
                // Handles work only on a selected graph. Otherwise currentDirection keeps its
                // value, which is None after a reset, so adjusting changes nothing.
                if (graph.Selected)
                {
                    // The graph maps the control-pixel location and the scale to a direction; the
                    // checks below choose the matching two-way resize cursor for corners and
                    // edges.
                    currentDirection = graph.GetBlockDirection(e.Location, ZoomScale);
                    if (currentDirection == Direction.NorthWest || currentDirection == Direction.SouthEast)
                    {
                        Cursor.Current = Cursors.SizeNWSE;
                    }
                    if (currentDirection == Direction.North || currentDirection == Direction.South)
                    {
                        Cursor.Current = Cursors.SizeNS;
                    }
                    if (currentDirection == Direction.West || currentDirection == Direction.East)
                    {
                        Cursor.Current = Cursors.SizeWE;
                    }
                    if (currentDirection == Direction.NorthEast || currentDirection == Direction.SouthWest)
                    {
                        Cursor.Current = Cursors.SizeNESW;
                    }
                }
            }
        }
        /// <summary>
        /// 获取确定点的矩形
        /// </summary>
        /// <param name="sPoint"></param>
        /// <param name="ePoint"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private static RectangleF Transform(PointF sPoint, PointF ePoint, float width = 0, float height = 0)
        {
            // A width or height below 0.1 counts as not given. With neither given, the result is
            // the box spanned by the two points in either order; for example (30, 10) and (10, 40)
            // give (10, 10, 20, 30).
            if (Math.Abs(width) < 0.1 && Math.Abs(height) < 0.1)
            {
                PointF startPoint = new PointF(Math.Min(sPoint.X, ePoint.X), Math.Min(sPoint.Y, ePoint.Y));
                PointF endPoint = new PointF(Math.Max(sPoint.X, ePoint.X), Math.Max(sPoint.Y, ePoint.Y));
                SizeF size = new SizeF(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y);
                return new RectangleF(startPoint, size);
            }
            // With a width given, X comes from sPoint and the width is kept, and only Y and height
            // follow the two points; this branch wins when both sizes are given.
            if (Math.Abs(width) > 0.1)
            {
                PointF startPoint = new PointF(sPoint.X, Math.Min(sPoint.Y, ePoint.Y));
                PointF endPoint = new PointF(sPoint.X, Math.Max(sPoint.Y, ePoint.Y));
                SizeF size = new SizeF(width, endPoint.Y - startPoint.Y);
                return new RectangleF(startPoint, size);
            }
            // With a height given, Y comes from sPoint and the height is kept, and only X and
            // width follow the two points.
            if (Math.Abs(height) > 0.1)
            {
                PointF startPoint = new PointF(Math.Min(sPoint.X, ePoint.X), sPoint.Y);
                PointF endPoint = new PointF(Math.Max(sPoint.X, ePoint.X), sPoint.Y);
                SizeF size = new SizeF(endPoint.X - startPoint.X, height);
                return new RectangleF(startPoint, size);
            }
            return new RectangleF(0, 0, 0, 0);
        }

        /// <summary>
        /// Registers each named type with its pen colour, pen width, fill brush, a row of flags and
        /// an optional label. The names are the values GraphType and GetGraphsByType use, such as
        /// Line for Correct.
        /// </summary>
        private void InitGraphType()
        {
            GraphTypes.Add("Line", Color.Magenta, 2.0F, new SolidBrush(Color.Magenta), false, false, false, false, false, true, true, null);
            GraphTypes.Add("LocationImage", Color.ForestGreen, 2.0F, new SolidBrush(Color.ForestGreen), false, true, false, false, true, false, false, null);
            GraphTypes.Add("LocationImageOut", Color.Red, 2.0F, new SolidBrush(Color.Red), false, false, false, false, false, true, true, null);
            GraphTypes.Add("LocationPoint", Color.Red, 2.0F, new SolidBrush(Color.Red), false, false, false, false, false, true, false, null);
            GraphTypes.Add("A", Color.Red, 1.0F, new SolidBrush(Color.White), false, true, false, false, false, true, false, "A");
            GraphTypes.Add("B", Color.Red, 1.0F, new SolidBrush(Color.White), false, true, false, false, false, true, false, "B");
            GraphTypes.Add("NumberImage", Color.DarkOrange, 2.0F, new SolidBrush(Color.DarkOrange), false, false, false, false, false, true, true, null);
            GraphTypes.Add("Loss", Color.DarkOrange, 2.0F, new SolidBrush(Color.DarkOrange), false, true, false, false, false, true, true, null);
            GraphTypes.Add("NumberIn", Color.Red, 1.0F, new SolidBrush(Color.Red), false, true, false, false, false, true, true, null);
            GraphTypes.Add("NumberOut", Color.Red, 1.0F, new SolidBrush(Color.Red), false, true, true, false, false, true, true, null);
            GraphTypes.Add("ObjectIn", Color.Blue, 1.0F, new SolidBrush(Color.Blue), false, true, false, false, false, true, true, null);
            GraphTypes.Add("ObjectOut", Color.Blue, 1.0F, new SolidBrush(Color.Blue), false, true, true, false, false, true, true, null);
            GraphTypes.Add("ChooseIn", Color.Red, 1.0F, new SolidBrush(Color.Red), false, true, false, false, false, true, true, null);
            GraphTypes.Add("ChooseOut", Color.Red, 1.0F, new SolidBrush(Color.Red), false, true, true, false, false, true, true, null);
            GraphTypes.Add("Check", Color.Red, 1.0F, new SolidBrush(Color.Red), false, true, false, false, false, true, false, null);
            GraphTypes.Add("Black", Color.Black, 0.0F, new SolidBrush(Color.Black), true, false, false, true, false, true, false, null);
            GraphTypes.Add("White", Color.White, 0.0F, new SolidBrush(Color.White), true, false, false, true, false, true, false, null);
            GraphTypes.Add("Number", Color.Red, 1.0F, new SolidBrush(Color.Red), false, false, false, false, true, true, false, null);
            GraphTypes.Add("Object", Color.Blue, 1.0F, new SolidBrush(Color.Blue), false, false, false, false, true, true, false, null);
            GraphTypes.Add("Subject", Color.Green, 2.0F, new SolidBrush(Color.Blue), false, false, true, false, true, true, false, null);
            GraphTypes.Add("Score", Color.Red, 1.0F, new SolidBrush(Color.Red), false, false, false, false, true, true, false, null);
            GraphTypes.Add("Choose", Color.Red, 1.0F, new SolidBrush(Color.Blue), false, false, false, false, true, true, false, null);
            GraphTypes.Add("ObjectAuto", Color.Red, 2.0F, new SolidBrush(Color.Blue), false, false, true, false, true, true, false, null);
            GraphTypes.Add("NumocrIn", Color.Green, 1.0F, new SolidBrush(Color.Green), false, true, false, false, false, true, true, null);
            GraphTypes.Add("NumocrOut", Color.Green, 1.0F, new SolidBrush(Color.Green), false, true, true, false, false, true, true, null);
            GraphTypes.Add("Numocr", Color.Green, 1.0F, new SolidBrush(Color.Blue), false, false, false, false, true, true, false,null);
            GraphTypes.Add("TagImage", Color.ForestGreen, 2.0F,new SolidBrush(Color.ForestGreen), false, true, false, false, true, false, false, null);
            GraphTypes.Add("TagImageOut", Color.Magenta, 2.0F, new SolidBrush(Color.Purple), false, false, false, false, false, true, true, null);
            GraphTypes.Add("AImg", Color.DodgerBlue, 2.0F,new SolidBrush(Color.White),false,true,false,false,false,true,false,"A");
            GraphTypes.Add("BImg", Color.DodgerBlue, 2.0F, new SolidBrush(Color.White), false, true, false, false, false, true, false,"B");
            GraphTypes.Add("Shadow", Color.Blue, 2.0F, new SolidBrush(Color.Blue), true, false, true, false, true, true, false, null);
        }
        /// <summary>
        /// 缩放图片
        /// </summary>
        public void ResizeImage()
        {
            if (originalImage == null) return;
            // Resize returns a new image scaled by ZoomScale with cubic interpolation, and the
            // Image setter disposes the copy shown before.
            Image = originalImage.Resize(ZoomScale, Inter.Cubic);
        }
        private bool IsRectangleValid(Rectangle rect)
        {
            // A valid rectangle has X and Y above zero, so one touching the image's left or top
            // edge is rejected, and it must fit inside the original. Example for an 800 by 600
            // image: (10, 10, 790, 50) ends at 800 and passes, while (10, 10, 791, 50) fails. A
            // loaded original is required.
            if (rect.X > 0 && rect.Y > 0 && rect.Width > 0 && rect.Height > 0)
                return new Rectangle(new Point(0, 0), originalImage.Size).Contains(rect);
            return false;

        }
        /// <summary>
        /// 翻转180
        /// </summary>
        public void RotateFlip180()
        {
            // Rotates the shown bitmap in place and wraps it in a new image. Graphs are not moved,
            // so their rectangles keep their old image coordinates.
            var scanBitmap = this.Image.Bitmap;
            scanBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            this.Image = new Image<Gray, byte>(scanBitmap);
            // The original is rotated the same way, so later resizing, Save and Correct work on
            // the rotated image.
            var originalBitmap = originalImage.Bitmap;
            originalBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            originalImage.Dispose();
            originalImage = new Image<Gray, byte>(originalBitmap);
        }
        /// <summary>
        /// 翻转90度
        /// </summary>
        public void RotateFlip90()
        {
            var scanBitmap = this.Image.Bitmap;
            scanBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            this.Image = new Image<Gray, byte>(scanBitmap);
            // After a 90 degree turn the original's width and height are swapped, which changes
            // the bounds IsRectangleValid checks against.
            var originalBitmap = originalImage.Bitmap;
            originalBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            originalImage.Dispose();
            originalImage = new Image<Gray, byte>(originalBitmap);
        }
        /// <summary>
        /// 加载图片资源
        /// </summary>
        /// <param name="src"></param>
        public void LoadImage(Image<Gray, Byte> src)
        {
            // Loading a different image first disposes the old original and the shown copy.
            // Passing the current original again, as Save does, keeps it and only rebuilds the
            // shown copy. The control owns src from then on and disposes it later.
            if (originalImage != null && src != originalImage)
            {
                originalImage.Dispose();
                originalImage = null;
                if (Image != null)
                {
                    Image.Dispose();
                    Image = null;
                }
            }
            originalImage = src;
            // Builds the shown copy at the current scale, so a newly loaded image keeps the
            // existing zoom.
            ResizeImage();
        }

        /// <summary>
        /// 放大
        /// </summary>
        public void ZoomIn()
        {
            // The bound is checked before the step, so the scale can end one 0.1 step past it; for
            // example, zooming in from 1.95 gives 2.05. Nothing happens until an image is shown.
            if (ZoomScale >= 2 || Image == null) return;
            ZoomScale += 0.1f;
            this.ResizeImage();
        }

        /// <summary>
        /// 缩小
        /// </summary>
        public void ZoomOut()
        {
            // Zooming out follows the same rule: a step from 0.25 gives 0.15.
            if (ZoomScale <= 0.2 || Image == null) return;
            ZoomScale -= 0.1f;
            this.ResizeImage();
        }

        /// <summary>
        /// 还原图片
        /// </summary>
        public void InitSize()
        {
            if (Image == null) return;
            // Only the scale and the shown image are reset. A clone is shown so that the Image
            // setter, which disposes whatever it replaces, never disposes the original.
            ZoomScale = 1;
            Image = originalImage.Clone();
        }

        /// <summary>
        /// 通过方向键或加减号来调整区域的位置或大小
        /// </summary>
        /// <param name="e"></param>
        public void KeyAdjusting(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                    foreach (Graph graph in Graphs.Selected)
                    {
                        // Arrow keys move every selected graph by one image pixel, which appears
                        // as ZoomScale control pixels on screen.
                        graph.RectangleF = new RectangleF(
                            graph.X,
                            graph.Y - 1,
                            graph.Width,
                            graph.Height);
                    }
                    Invalidate();
                    return;
                case Keys.Down:
                    foreach (Graph graph in Graphs.Selected)
                        graph.RectangleF = new RectangleF(
                            graph.X,
                            graph.Y + 1,
                            graph.Width,
                            graph.Height);
                    Invalidate();
                    return;
                case Keys.Left:
                    foreach (Graph graph in Graphs.Selected)
                        graph.RectangleF = new RectangleF(
                            graph.X - 1,
                            graph.Y,
                            graph.Width,
                            graph.Height);
                    Invalidate();
                    return;
                case Keys.Right:
                    foreach (Graph graph in Graphs.Selected)
                        graph.RectangleF = new RectangleF(
                            graph.X + 1,
                            graph.Y,
                            graph.Width,
                            graph.Height);
                    Invalidate();
                    return;
                default:
                    // Oemplus and OemMinus (187 and 189) are the main-keyboard plus and minus keys,
                    // alongside the numpad keys; KeyCode leaves out the modifiers, such as Shift.
                    if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Oemplus)
                    {
                        // Plus grows each selected graph by one pixel and keeps its centre: (10,
                        // 10, 20, 20) becomes (9.5, 9.5, 21, 21), and the centre stays at (20,
                        // 20).
                        foreach (Graph graph in Graphs.Selected)
                            graph.RectangleF = new RectangleF(
                                graph.X - 0.5f,
                                graph.Y - 0.5f,
                                graph.Width + 1,
                                graph.Height + 1);
                        Invalidate();
                        return;
                    }
                    else if (e.KeyCode == Keys.Subtract || e.KeyCode == Keys.OemMinus)
                    {
                        // Minus shrinks each graph by one pixel around its centre in the same way;
                        // no lower bound on width or height is applied here.
                        foreach (Graph graph in Graphs.Selected)
                            graph.RectangleF = new RectangleF(
                                graph.X + 0.5f,
                                graph.Y + 0.5f,
                                graph.Width - 1,
                                graph.Height - 1);
                        Invalidate();
                    }
                    // Any other key changes nothing.
                    break;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // Only graphs the collection reports for drawing onto the image are considered. The
            // loop below walks this array, so removing items from the collection does not disturb
            // it.
            Graph[] graphs = this.graphs.GetIsDrawOnImage();
            if (graphs.Length == 0) return;
            foreach (var item in graphs.Where(x => x.Fill))
            {
                // A thickness of -1 makes Emgu CV fill the rectangle: black graphs paint 0 and any
                // other colour paints 255. Each filled graph is then removed from the collection.
                this.originalImage.Draw(item.Rectangle, new Gray(item.Color == Color.Black ? 0 : 255), -1);
                this.graphs.Remove(item);
            }
            // Reloading the same original skips disposal and rebuilds the shown copy so the
            // painted pixels appear.
            LoadImage(this.originalImage);
            Invalidate();
        }

        /// <summary>
        /// 校正
        /// </summary>
        public void Correct()
        {
            // Only the first Line graph is used; with none, the image is left as it is.
            Graph[] lines = Graphs.GetGraphsByType("Line");
            if (lines.Length == 0) return;
            ImageProcessing.CorrectImage(originalImage, lines[0], 150);
            // Rebuilds the shown copy from the corrected original.
            ResizeImage();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the shown copy, the original and the base bitmap in turn.
                if (Image != null)
                {
                    Image.Dispose();
                    Image = null;
                }
                if (originalImage != null)
                {
                    originalImage.Dispose();
                    originalImage = null;
                }
                if (base.Image != null)
                {
                    base.Image.Dispose();
                    base.Image = null;
                }
                GC.Collect();
            }
            base.Dispose(disposing);
        }

        #region
        /// <summary>
        /// Top-left and bottom-right corners of the graph being resized, in image pixels; set by
        /// InitCursorStyleAndPoint and cleared by InitMouseEvent.
        /// </summary>
        private PointF startPoint = PointF.Empty;
        private PointF endPoint = PointF.Empty;
        /// <summary>
        /// 绘图集合
        /// </summary>
        private GraphCollection graphs = new GraphCollection();
        private readonly DrawParameterCollection graphTypes = new DrawParameterCollection();
        private float zoomScale = 1.0f;
        /// <summary>
        /// Dashed red pen for the band being drawn. DashPattern values are multiples of the pen
        /// width, so each dash is 7.5 pixels on and 3 off.
        /// </summary>
        private readonly Pen defaultPen = new Pen(Color.Red, 1.5f) { DashStyle = DashStyle.Custom, DashPattern = new[] { 5, 2f } }; //绘图边框画笔
        private RectangleF drawingGraph = RectangleF.Empty; //正在绘图的区域大小
        /// <summary>
        /// The press that began the current gesture; null between gestures.
        /// </summary>
        private MouseEventArgs mouseDownEventArgs;
        /// <summary>
        /// Graphs under the press or the hover; null when the hit test found none.
        /// </summary>
        private Graph[] currentGraphs;
        /// <summary>
        /// Gesture chosen at press time, which drives OnMouseMove and OnMouseUp.
        /// </summary>
        private MouseState mouseState;
        /// <summary>
        /// Handle of the graph being resized; None unless a handle of a selected graph was pressed
        /// or hovered.
        /// </summary>
        private Direction currentDirection;
        #endregion
    }
}
