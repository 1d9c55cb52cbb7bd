/*
 * Models one rectangular annotation on a scanned page image and draws it on a display surface. The
 * rectangle is stored in image coordinates, and every drawing and hit test multiplies it by the
 * scale passed in, so the same object renders at any zoom. A selected graph gets eight square
 * handles on its corners and edge midpoints; BlockContains and GetBlockDirection test a
 * display-space point against those same handles, so the handle order in ZoomBlock fixes which
 * Direction each one means. Properties marked JsonIgnore are left out of Newtonsoft.Json
 * serialization.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using Emgu.CV;
using Newtonsoft.Json;
using Emgu.CV.Util;
using System.ComponentModel;

namespace Scan.Core.Control
{
    public class Graph
    {
        /// <summary>
        /// Centers Text on the rectangle's middle; formatName below anchors the name label at its
        /// top-left corner.
        /// </summary>
        private readonly StringFormat formatText = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        private readonly StringFormat formatName = new StringFormat() { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near };
        /// <summary>
        /// One font per instance, used both to measure and to draw the labels.
        /// </summary>
        private readonly Font font = new Font("微软雅黑", 10.0f, FontStyle.Regular);

        private GraphProperty property = new GraphProperty();

        /// <summary>
        /// PointF.Empty means no marker. Because IsEmpty is true for (0,0), a flag exactly at the
        /// origin is not drawn.
        /// </summary>
        private PointF flag = PointF.Empty;

        /// <summary>
        /// 是否可见
        /// </summary>
        [DefaultValue(true)]
        public bool Visible { get; set; }

        /// <summary>
        /// 是否启用，禁止用户修改
        /// </summary>
        private bool enable = true;

        /// <summary>
        /// 是否启用，禁止用户修改
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        /// <summary>
        /// 识别使用的堆积点
        /// </summary>
        [JsonIgnore]
        public PointF Flag
        {
            get { return flag; }
            set { flag = value; }
        }

        /// <summary>
        /// 父节点名称
        /// </summary>
        public string ParentKey { get; set; }

        /// <summary>
        /// Draw reads Name and NameColor from this object, so it has to stay non-null.
        /// </summary>
        public GraphProperty Property
        {
            get { return property; }
            set { property = value; }
        }


        /// <summary>
        /// 获取选中区域
        /// </summary>
        public RectangleF RectangleF { get; set; }

        /// <summary>
        /// 获取选中区域
        /// </summary>
        [JsonIgnore]
        public Rectangle Rectangle { get { return Rectangle.Round(this.RectangleF); } }

        /// <summary>
        /// 获取选中区域
        /// </summary>
        [JsonIgnore]
        public float X { get { return this.RectangleF.X; } }

        /// <summary>
        /// 获取选中区域
        /// </summary>
        [JsonIgnore]
        public float Y { get { return this.RectangleF.Y; } }

        /// <summary>
        /// 获取选中区域
        /// </summary>
        [JsonIgnore]
        public float Width { get { return this.RectangleF.Width; } }

        /// <summary>
        /// 获取选中区域
        /// </summary>
        [JsonIgnore]
        public float Height { get { return this.RectangleF.Height; } }

        /// <summary>
        /// 面积
        /// </summary>
        public float Square { get; set; }

        /// <summary>
        /// 获取或设置当前标注的轮廓
        /// </summary>
        public VectorOfPoint Contour { get; set; }

        /// <summary>
        /// 图块唯一名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 获取选中状态
        /// </summary>
        [DefaultValue(false)]
        [JsonIgnore]
        public bool Selected { get; set; }

        /// <summary>
        /// 获取是否允许自动缩放，禁止用户修改
        /// </summary>
        [DefaultValue(false)]
        [JsonIgnore]
        public bool AutoResizeable { get; set; }

        /// <summary>
        /// 获取是否填充
        /// </summary>
        [DefaultValue(false)]
        public bool Fill { get; set; }

        /// <summary>
        /// 获取是否绘制在图片上
        /// </summary>
        [DefaultValue(false)]
        public bool IsDrawOnImage { get; set; }

        /// <summary>
        /// 获取标注类型
        /// </summary>
        public string Type { get; set; }

        public PointF Anchor { get; set; }

        /// <summary>
        /// 获取或设置文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 是否可以双击编辑
        /// </summary>
        [DefaultValue(false)]
        public bool CanDoubleClick { get; set; }

        /// <summary>
        /// 是否需要识别
        /// </summary>
        [DefaultValue(true)]
        public bool IsRead { get; set; }

        /// <summary>
        /// 鼠标拖动时X坐标偏移量
        /// </summary>
        [JsonIgnore]
        public float OffsetX { get; set; }

        /// <summary>
        /// 鼠标拖动时Y坐标偏移量
        /// </summary>
        [JsonIgnore]
        public float OffsetY { get; set; }

        /// <summary>
        /// 图片区域截图
        /// </summary>
        public string ImageBase64 { get; set; }

        /// <summary>
        /// 是否为唯一
        /// </summary>
        [DefaultValue(false)]
        [JsonIgnore]
        public bool IsOnly { get; set; }

        /// <summary>
        /// 获取颜色
        /// </summary>
        [DefaultValue(typeof(Color), "Red")]
        public Color Color { get; set; }

        /// <summary>
        /// 获取边框宽度
        /// </summary>
        [DefaultValue(1)]
        public float BorderWidth { get; set; }

        /// <summary>
        /// 填充画刷
        /// </summary>
        public SolidBrush Brush { get; set; }

        /// <summary>
        /// 绘制
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="scale"></param>
        public void Draw(Graphics graphics, float scale)
        {
            // Hidden graphs draw nothing, not even handles or the flag marker. Visible starts
            // false because its DefaultValue attribute sets no value; graphs made by
            // DrawParameterCollection.CreateInstance take it from the template.
            if (!this.Visible)
            {
                return;
            }
            // Everything below is in display coordinates: the stored rectangle times scale, e.g.
            // (10,20,100,50) at scale 2 becomes (20,40,200,100).
            RectangleF rectangle = this.ZoomRectangleF(scale);

            if (this.Fill)
            {
                // Fill uses Brush's color at alpha 60 of 255 so the image stays visible
                // underneath; Brush must be non-null whenever Fill is true.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(60, this.Brush.Color)))
                {
                    graphics.FillRectangle(brush, rectangle);
                }
            }
            else
            {
                // Outline mode uses Color and BorderWidth; the pen width does not change with
                // scale.
                using (Pen pen = new Pen(this.Color, this.BorderWidth))
                {
                    graphics.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                }
            }

            if (!string.IsNullOrEmpty(this.Text))
            {
                // Text is centered on the scaled midpoint: for the example above, (10+50)*2 = 120
                // and (20+25)*2 = 90.
                graphics.DrawString(this.Text, font, Brushes.Red, (this.X + this.Width / 2) * scale, (this.Y + this.Height / 2) * scale, formatText);
            }
            if (!string.IsNullOrEmpty(this.Property.Name))
            {
                // The label box is sized to the measured text in display pixels, so it does not
                // grow with scale.
                SizeF size = graphics.MeasureString(Property.Name, font);
                using (SolidBrush back = new SolidBrush(Color), fore = new SolidBrush(Property.NameColor))
                {
                    // The background uses the graph's own Color at the scaled top-left corner, and
                    // the name is drawn over it in NameColor.
                    graphics.FillRectangle(back, new RectangleF(this.X * scale, this.Y * scale, size.Width, size.Height));
                    graphics.DrawString(this.Property.Name, font, fore, this.X * scale, this.Y * scale, formatName);
                }
            }

            if (this.Selected)
            {
                // Handles appear only on selected graphs, at the positions that BlockContains and
                // GetBlockDirection test.
                graphics.FillRectangles(Brushes.Black, this.ZoomBlock(scale));
            }

            if (!flag.IsEmpty)
            {
                // The marker is a 4×4 square centered on the scaled flag point.
                graphics.FillRectangle(Brushes.Red, new RectangleF(flag.X * scale - 2, flag.Y * scale - 2, 4, 4));
            }
        }

        /// <summary>
        /// Returns eight 8×8 squares centered on the corners and edge midpoints, clockwise from
        /// top-left: NW, N, NE, E, SE, S, SW, W. For (20,40,200,100) the first is (16,36,8,8) and
        /// the East one is (216,86,8,8).
        /// </summary>
        private RectangleF[] ZoomBlock(float scale = 1.0f)
        {
            RectangleF rectangle = this.ZoomRectangleF(scale);
            return new RectangleF[]
            {
                new RectangleF(rectangle.X-4,rectangle.Y-4,8,8),
                new RectangleF(rectangle.X - 4+rectangle.Width / 2, rectangle.Y - 4, 8, 8),
                new RectangleF(rectangle.X - 4+rectangle.Width, rectangle.Y - 4, 8, 8),
                new RectangleF(rectangle.X - 4+rectangle.Width , rectangle.Y - 4+rectangle.Height / 2, 8, 8),
                new RectangleF(rectangle.X - 4+rectangle.Width, rectangle.Y - 4+rectangle.Height, 8, 8),
                new RectangleF(rectangle.X - 4+rectangle.Width / 2, rectangle.Y - 4+rectangle.Height, 8, 8),
                new RectangleF(rectangle.X - 4, rectangle.Y - 4+rectangle.Height, 8, 8),
                new RectangleF(rectangle.X - 4, rectangle.Y - 4 + rectangle.Height / 2, 8, 8)
            };
        }

        /// <summary>
        /// Multiplies position and size by scale, so scale 1 returns RectangleF unchanged;
        /// GraphCollection also uses this as the hit area for dragging.
        /// </summary>
        public RectangleF ZoomRectangleF(float scale = 1.0f)
        {
            return new RectangleF()
            {
                X = this.X * scale,
                Y = this.Y * scale,
                Width = this.Width * scale,
                Height = this.Height * scale
            };
        }

        /// <summary>
        /// 防止drag时候误选中block
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool BlockContains(PointF point, float scale)
        {
            // True when the display point lies in any handle; RectangleF.Contains counts a
            // handle's left and top edges but not its right and bottom ones.
            return this.ZoomBlock(scale).Where(x => x.Contains(point)).ToArray().Length != 0;
        }

        /// <summary>
        /// 获取当前是缩放哪一个block
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Direction GetBlockDirection(PointF point, float scale)
        {
            RectangleF[] blocks = this.ZoomBlock(scale);
            // Handles are checked in ZoomBlock order and the first match wins, so where handles
            // overlap on a small rectangle the lower index takes precedence.
            for (int i = 0; i < blocks.Length; i++)
            {
                if (blocks[i].Contains(point))
                {
                    // This index order must match ZoomBlock's array; reordering either one changes
                    // which edge a handle resizes.
                    switch (i)
                    {
                        case 0:
                            return Direction.NorthWest;
                        case 1:
                            return Direction.North;
                        case 2:
                            return Direction.NorthEast;
                        case 3:
                            return Direction.East;
                        case 4:
                            return Direction.SouthEast;
                        case 5:
                            return Direction.South;
                        case 6:
                            return Direction.SouthWest;
                        case 7:
                            return Direction.West;
                        default:
                            return Direction.None;

                    }
                }
            }
            // The point lies outside every handle.
            return Direction.None;
        }
    }
}
