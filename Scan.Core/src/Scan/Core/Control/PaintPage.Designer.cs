using Emgu.CV;
using System.Drawing;
using Emgu.CV.Structure;
using System.ComponentModel;
using System;
using System.Linq;
using System.Windows.Forms;
using Scan.Model;

namespace Scan.Core.Control
{
    /// <summary>
    /// 绘图页
    /// </summary>
    public class PaintPage : TabPage
    {
        /// <summary>
        /// 组件
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 绘图框
        /// </summary>
        public PaintBox PaintBox;

        /// <summary>
        /// 右键菜单
        /// </summary>
        private ContextMenuStrip RightMenu;

        /// <summary>
        /// 菜单 - 查看图形
        /// </summary>
        private ToolStripMenuItem tsBtnView;
        /// <summary>
        /// 菜单 - 删除图形
        /// </summary>
        private ToolStripMenuItem tsBtnDel;
        /// <summary>
        /// 菜单 - 分割线
        /// </summary>
        private ToolStripSeparator tssLine1;

        /// <summary>
        /// 绘图事件 - 图形删除
        /// </summary>
        [Category("绘图事件"), Description("当前选中页删除图形定义时候发生")]
        public event EventHandler GraphDeleted;


        /// <summary>
        /// 构造函数
        /// </summary>
        public PaintPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">标签名称</param>
        /// <param name="mode">工作模式，Design：模板设计模式，Distinguish：试卷识别模式</param>
        public PaintPage(string name, PaintTabMode mode = PaintTabMode.Design)
        {
            InitializeComponent();

            this.Name = name;
            if (mode == PaintTabMode.Design)
            {
                this.Text = this.Name.Substring(0, 1) + "卷-第" + this.Name.Substring(1, name.Length - 1) + "页";
            }
            else
            {
                this.Text = "第" + this.Name.Substring(1, name.Length - 1) + "页";
            }
        }

        /// <summary>
        /// 菜单，删除图形功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsBtnDel_Click(object sender, EventArgs e)
        {
            Graph[] graphs = this.PaintBox.Graphs.Selected.ToArray();
            foreach (Graph graph in graphs)
            {
                this.PaintBox.Graphs.Remove(graph);
            }
            this.PaintBox.Invalidate();
            GraphDeleted?.Invoke(graphs, e);
        }

        /// <summary>
        /// 菜单，查看图形功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsBtnView_Click(object sender, EventArgs e)
        {
            if (this.PaintBox.Graphs.Selected.Length == 0)
            {
                return;
            }
            Graph graph = this.PaintBox.Graphs.Selected[0];
            Bitmap bitmap = new Bitmap(graph.Rectangle.Width, graph.Rectangle.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.DrawImage(this.PaintBox.OriginalImage.Bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), graph.Rectangle, GraphicsUnit.Pixel);
            graphics.Dispose();
            Viewer.Instance(new Image<Gray, byte>(bitmap), graph).ShowDialog();
            bitmap.Dispose();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">真值表示应释放托管资源和非托管资源；false 值表示应只释放非托管资源</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.RightMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsBtnView = new System.Windows.Forms.ToolStripMenuItem();
            this.tssLine1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsBtnDel = new System.Windows.Forms.ToolStripMenuItem();
            this.PaintBox = new Scan.Core.Control.PaintBox();
            this.RightMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PaintBox)).BeginInit();
            this.SuspendLayout();
            // 
            // RightMenu
            // 
            this.RightMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsBtnView,
            this.tssLine1,
            this.tsBtnDel});
            this.RightMenu.Name = "RightMenu";
            this.RightMenu.Size = new System.Drawing.Size(142, 54);
            // 
            // tsBtnView
            // 
            this.tsBtnView.Name = "tsBtnView";
            this.tsBtnView.Size = new System.Drawing.Size(141, 22);
            this.tsBtnView.Text = "查看图形(&V)";
            this.tsBtnView.Click += new System.EventHandler(this.tsBtnView_Click);
            // 
            // tssLine1
            // 
            this.tssLine1.Name = "tssLine1";
            this.tssLine1.Size = new System.Drawing.Size(138, 6);
            // 
            // tsBtnDel
            // 
            this.tsBtnDel.Name = "tsBtnDel";
            this.tsBtnDel.Size = new System.Drawing.Size(141, 22);
            this.tsBtnDel.Text = "删除图形(&D)";
            this.tsBtnDel.Click += new System.EventHandler(this.tsBtnDel_Click);
            // 
            // PaintBox
            // 
            this.PaintBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PaintBox.GraphType = null;
            this.PaintBox.Location = new System.Drawing.Point(0, 0);
            this.PaintBox.Name = "PaintBox";
            this.PaintBox.Size = new System.Drawing.Size(0, 0);
            this.PaintBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.PaintBox.TabIndex = 0;
            this.PaintBox.TabStop = false;
            this.PaintBox.ZoomScale = 1F;
            // 
            // PaintPage
            // 
            this.AutoScroll = true;
            this.ContextMenuStrip = this.RightMenu;
            this.Controls.Add(this.PaintBox);
            this.RightMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PaintBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
