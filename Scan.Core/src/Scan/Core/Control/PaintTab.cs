/*
 * Hosts one PaintPage per scanned image and keeps a Paper model in step with those pages. In
 * Design mode the Bitmap-only Init lays out Count × Length pages, loads each image and registers a
 * Page whose Graphs is that page's own PaintBox.Graphs, so shapes drawn later already belong to
 * the paper. The template-taking Init overloads in Distinguish mode build one page per Length,
 * load the images, run Distinguish to fill Result and swap in the trimmed images, then show the
 * chosen template's graphs. In other modes they show each page's graphs from Paper.Pages by tab
 * name. Mouse and delete events of each page go to this control's events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using Scan.Model;

namespace Scan.Core.Control
{
    /// <summary>
    /// 绘图选项卡控件
    /// </summary>
    public class PaintTab : TabControl
    {
        #region 属性

        /// <summary>
        /// 标识符
        /// </summary>
        public string Key { get; set; } = "0";

        /// <summary>
        /// 文件
        /// </summary>
        public string File { get; set; } = "";


        /// <summary>
        /// 试卷模板
        /// </summary>
        private Paper paper = new Paper();

        /// <summary>
        /// 试卷识别结果
        /// </summary>
        private Result result = new Result();

        /// <summary>
        /// 试卷识别结果
        /// </summary>
        public Result Result { get { return result; } }

        /// <summary>
        /// 控件工作模式
        /// </summary>
        private PaintTabMode mode = PaintTabMode.Design;

        /// <summary>
        /// 控件工作模式
        /// </summary>
        [Description("控件的工作模式，Design：模板设计模式，Distinguish：试卷识别模式")]
        public PaintTabMode Mode { get => mode; set => mode = value; }

        /// <summary>
        /// 试卷模板
        /// </summary>
        public Paper Paper { get { return paper; } }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Both models are replaced rather than cleared, so objects handed out earlier through
            // Paper or Result keep their old contents.
            this.paper = new Paper();
            this.result = new Result();

            //移除所有绘图Tab
            this.TabPages.Clear();

            //刷新控件
            this.Refresh();
        }

        /// <summary>
        /// 初始化扫描图片
        /// </summary>
        public void Init(int count, int length, Bitmap[] files)
        {
            // Outside Design mode this overload does nothing, and tabs, paper and result stay as
            // they were.
            if (Mode == PaintTabMode.Design)
            {
                this.paper.Count = count;
                this.paper.Length = length ;
                // Pages is emptied so that keys from an earlier layout cannot collide with the
                // names added below.
                this.paper.Pages.Clear();

                //移除所有绘图Tab
                this.TabPages.Clear();

                //添加绘图Tab
                PaintPage[] pages = new PaintPage[count * length];
                // Pages are laid out row by row: paper index i, page j goes to slot i * length +
                // j, so with count 2 and length 3 the pair (1, 2) lands in slot 5. Each page is
                // given the delegates these events hold at this moment, so handlers attached to
                // PaintTab after Init never reach pages already built.
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < length; j++)
                    {
                        //新增绘画Tab
                        pages[i * length + j] = new PaintPage(PageKey.Create(i, j), PaintTabMode.Design);
                        //鼠标在有效区域内双击
                        pages[i * length + j].PaintBox.MouseValidDoubleClick += MouseValidDoubleClick;
                        //鼠标在有效区域内单击
                        pages[i * length + j].PaintBox.MouseValidClick += MouseValidClick;
                        //鼠标绘画结束后发生
                        pages[i * length + j].PaintBox.MouseDrawed += MouseDrawed;
                        //当前选中页删除图形定义时候发生
                        pages[i * length + j].GraphDeleted += GraphDeleted;
                    }
                }
                // AddRange keeps array order, so tab index equals slot index and files[k] must be
                // the image for slot k; files needs at least count * length entries.
                this.TabPages.AddRange(pages);
                for (int i = 0; i < this.TabPages.Count; i++)
                {
                    PaintPage tabPage = this.TabPages[i] as PaintPage;
                    //初始化图像
                    tabPage.PaintBox.LoadImage(new Image<Gray, byte>(files[i]));
                    // Graphs is the PaintBox's own collection rather than a new one, so every
                    // shape drawn on the tab is part of the paper; Size comes from the image just
                    // loaded.
                    Page pg = new Page() { Name = tabPage.Name, Graphs = tabPage.PaintBox.Graphs, Size = tabPage.PaintBox.OriginalImage.Size };
                    // Pages is keyed by tab name, and SelectedPage later reads it by position, so
                    // insertion order has to follow tab order.
                    this.Paper.Pages.Add(tabPage.Name, pg);
                }
            }
        }

        /// <summary>
        /// 初始化扫描的图片
        /// </summary>
        public void Init(Paper templatePaper, Parameter parameter, string[] files)
        {
            // Distinguish mode uses one page per Length of the template; every other mode uses
            // Count × Length pages.
            if (Mode == PaintTabMode.Distinguish)
            {
                //Distinguish模式
                this.paper = templatePaper;
                // Tabs are rebuilt only when the count differs; otherwise the existing tabs, with
                // their names and event hookups, are reused and only get new images.
                if (this.TabPages.Count != this.paper.Length)
                {
                    //移除所有绘图Tab
                    this.TabPages.Clear();

                    //创建绘图Tab
                    PaintPage[] pages = new PaintPage[this.paper.Length];
                    // All pages here are named with first index 0, one per position up to Length.
                    for (int i = 0; i < this.paper.Length; i++)
                    {
                        //新增绘画Tab
                        pages[i] = new PaintPage(PageKey.Create(0, i), Mode);
                        //鼠标在有效区域内双击
                        pages[i].PaintBox.MouseValidDoubleClick += MouseValidDoubleClick;
                        //鼠标在有效区域内单击
                        pages[i].PaintBox.MouseValidClick += MouseValidClick;
                        //鼠标绘画结束后发生
                        pages[i].PaintBox.MouseDrawed += MouseDrawed;
                        //当前选中页删除图形定义时候发生
                        pages[i].GraphDeleted += GraphDeleted;
                    }
                    this.TabPages.AddRange(pages);
                }

                // files is read by tab position and must hold at least as many paths as there are
                // tabs.
                for (int i = 0; i < this.TabPages.Count; i++)
                {
                    PaintPage tabPage = this.TabPages[i] as PaintPage;
                    //初始化图像
                    Image<Gray, byte> image = new Image<Gray, byte>(files[i]);
                    tabPage.PaintBox.LoadImage(image);
                }

                //开始识别
                Distinguish(parameter);

                // Template choice: AB equal to "A" picks TemplateA; any other value picks
                // TemplateB, falling back to TemplateA when TemplateB is empty.
                List<Page> templatePages = this.result.AB == "A" ? this.paper.TemplateA : this.paper.TemplateB.Count == 0 ? this.paper.TemplateA : this.paper.TemplateB;
                // Graphs are matched to tabs by position, so the chosen template list needs at
                // least Length pages.
                for (int i = 0; i < this.paper.Length; i++)
                {
                    //设置图形到绘画Tab页
                    (this.TabPages[i] as PaintPage).PaintBox.Graphs = templatePages.ElementAt(i).Graphs;
                }
            }
            else
            {
                //Design模式&其它模式，
                this.paper = templatePaper;
                // In this branch the reuse check compares the tab count with Count × Length.
                if (this.TabPages.Count != this.paper.Count * this.paper.Length)
                {
                    //移除所有绘图Tab
                    this.TabPages.Clear();

                    //创建绘图Tab
                    PaintPage[] pages = new PaintPage[this.paper.Count * this.paper.Length];
                    // These pages always get Design-mode titles, whatever Mode holds.
                    for (int i = 0; i < this.paper.Count; i++)
                    {
                        for (int j = 0; j < this.paper.Length; j++)
                        {
                            //新增绘画Tab
                            pages[i * this.paper.Length + j] = new PaintPage(PageKey.Create(i, j), PaintTabMode.Design);
                            //鼠标在有效区域内双击
                            pages[i * this.paper.Length + j].PaintBox.MouseValidDoubleClick += MouseValidDoubleClick;
                            //鼠标在有效区域内单击
                            pages[i * this.paper.Length + j].PaintBox.MouseValidClick += MouseValidClick;
                            //鼠标绘画结束后发生
                            pages[i * this.paper.Length + j].PaintBox.MouseDrawed += MouseDrawed;
                            //当前选中页删除图形定义时候发生
                            pages[i * this.paper.Length + j].GraphDeleted += GraphDeleted;
                        }
                    }
                    this.TabPages.AddRange(pages);
                }

                // Each tab name must exist as a key in this paper's Pages or the graph lookup
                // fails; reused tabs keep the names from their earlier build.
                for (int i = 0; i < this.TabPages.Count; i++)
                {
                    PaintPage tabPage = this.TabPages[i] as PaintPage;
                    //初始化图像
                    tabPage.PaintBox.LoadImage(new Image<Gray, byte>(files[i]));
                    //设置当前页图形
                    tabPage.PaintBox.Graphs = this.paper.Pages[tabPage.Name].Graphs;
                }
            }
        }

        /// <summary>
        /// 初始化扫描的图片
        /// </summary>
        public void Init(Paper templatePaper, Parameter parameter, Bitmap[] files)
        {
            // Same flow as the path overload, except the images are built from Bitmaps.
            if (Mode == PaintTabMode.Distinguish)
            {
                //Distinguish模式
                this.paper = templatePaper;
                if (this.TabPages.Count != this.paper.Length)
                {
                    //移除所有绘图Tab
                    this.TabPages.Clear();

                    //创建绘图Tab
                    PaintPage[] pages = new PaintPage[this.paper.Length];
                    for (int i = 0; i < this.paper.Length; i++)
                    {
                        //新增绘画Tab
                        pages[i] = new PaintPage(PageKey.Create(0, i), Mode);
                        //鼠标在有效区域内双击
                        pages[i].PaintBox.MouseValidDoubleClick += MouseValidDoubleClick;
                        //鼠标在有效区域内单击
                        pages[i].PaintBox.MouseValidClick += MouseValidClick;
                        //鼠标绘画结束后发生
                        pages[i].PaintBox.MouseDrawed += MouseDrawed;
                        //当前选中页删除图形定义时候发生
                        pages[i].GraphDeleted += GraphDeleted;
                    }
                    this.TabPages.AddRange(pages);
                }

                for (int i = 0; i < this.TabPages.Count; i++)
                {
                    PaintPage tabPage = this.TabPages[i] as PaintPage;
                    //初始化图像
                    tabPage.PaintBox.LoadImage(new Image<Gray, byte>(files[i]));
                }

                //开始识别
                Distinguish(parameter);

                // Same template choice as the path overload: "A" picks TemplateA, else TemplateB
                // unless it is empty.
                List<Page> templatePages = this.result.AB == "A" ? this.paper.TemplateA : this.paper.TemplateB.Count == 0 ? this.paper.TemplateA : this.paper.TemplateB;
                for (int i = 0; i < this.paper.Length; i++)
                {
                    //设置图形到绘画Tab页
                    (this.TabPages[i] as PaintPage).PaintBox.Graphs = templatePages.ElementAt(i).Graphs;
                }
            }
            else
            {
                //Design模式，
                this.paper = templatePaper;
                if (this.TabPages.Count != this.paper.Count * this.paper.Length)
                {
                    //移除所有绘图Tab
                    this.TabPages.Clear();

                    //创建绘图Tab
                    PaintPage[] pages = new PaintPage[this.paper.Count * this.paper.Length];
                    for (int i = 0; i < this.paper.Count; i++)
                    {
                        for (int j = 0; j < this.paper.Length; j++)
                        {
                            //新增绘画Tab
                            pages[i * this.paper.Length + j] = new PaintPage(PageKey.Create(i, j), PaintTabMode.Design);
                            //鼠标在有效区域内双击
                            pages[i * this.paper.Length + j].PaintBox.MouseValidDoubleClick += MouseValidDoubleClick;
                            //鼠标在有效区域内单击
                            pages[i * this.paper.Length + j].PaintBox.MouseValidClick += MouseValidClick;
                            //鼠标绘画结束后发生
                            pages[i * this.paper.Length + j].PaintBox.MouseDrawed += MouseDrawed;
                            //当前选中页删除图形定义时候发生
                            pages[i * this.paper.Length + j].GraphDeleted += GraphDeleted;
                        }
                    }
                    this.TabPages.AddRange(pages);
                }

                for (int i = 0; i < this.TabPages.Count; i++)
                {
                    PaintPage tabPage = this.TabPages[i] as PaintPage;
                    //初始化图像
                    tabPage.PaintBox.LoadImage(new Image<Gray, byte>(files[i]));
                    // Graphs come from the template's Pages by tab name, so tab names and paper
                    // keys must match.
                    tabPage.PaintBox.Graphs = this.paper.Pages[tabPage.Name].Graphs;
                }
            }
        }

        /// <summary>
        ///  试卷识别
        /// </summary>
        /// <param name="parameter">扫描等识别参数</param>
        public void Distinguish(Parameter parameter)
        {
            // Recognition runs only in Distinguish mode; otherwise Result keeps its previous
            // value.
            if (Mode == PaintTabMode.Distinguish)
            {
                //对所有绘图组件进行试卷识别
                Image<Gray, byte>[] images = OriginalImages();

                //识别结果
                this.result = this.paper.Distinguish(ref images, parameter);

                //对原有识别页尺寸进行调整
                for (int i = 0; i < images.Length; i++)
                {
                    //将修剪后的图片进行赋值。
                    (this.TabPages[i] as PaintPage).PaintBox.LoadImage(images[i]);
                }
            }
        }

        /// <summary>
        /// 获取已经选中的绘画控件
        /// </summary>
        public PaintPage SelectedTab
        {
            // Null when no tab is selected or the selected tab is not a PaintPage.
            get { return base.SelectedTab as PaintPage; }
        }

        /// <summary>
        /// 获取选中的绘图组件
        /// </summary>
        public PaintBox SelectedPaintBox
        {
            get
            {
                if (SelectedTab != null)
                    return SelectedTab.PaintBox;
                return null;
            }
        }

        /// <summary>
        /// 当前选中页
        /// </summary>
        public Page SelectedPage
        {
            get
            {
                // Lookup is by position: it needs a selected tab and Paper.Pages in the same order
                // as TabPages; in Distinguish mode it reads the template's Pages, not the A or B
                // list chosen for display.
                return this.Paper.Pages.ElementAt(this.SelectedIndex).Value;
            }
        }

        /// <summary>
        /// 获取页签中图片
        /// </summary>
        /// <returns>试卷图片集</returns>
        private Image<Gray, byte>[] OriginalImages()
        {
            // One entry per tab in tab order, the same order Distinguish uses when it reloads the
            // returned images.
            Image<Gray, byte>[] images = new Image<Gray, byte>[this.TabPages.Count];
            for (int i = 0; i < images.Length; i++)
            {
                images[i] = (this.TabPages[i] as PaintPage).PaintBox.OriginalImage;
            }
            return images;
        }

        #endregion

        #region 绘图事件

        /// <summary>
        /// 绘图事件 - 在有效区域内双击鼠标
        /// </summary>
        [Category("绘图事件"), Description("鼠标在有效区域内双击时发生")]
        public event MouseEventHandler MouseValidDoubleClick;

        /// <summary>
        /// 绘图事件 - 在有效区域内点击鼠标
        /// </summary>
        [Category("绘图事件"), Description("鼠标在有效区域内单击")]
        public event MouseEventHandler MouseValidClick;

        /// <summary>
        /// 绘图事件 - 图形删除
        /// </summary>
        [Category("绘图事件"), Description("当前选中页删除图形定义时候发生")]
        public event EventHandler GraphDeleted;

        /// <summary>
        /// 绘图事件 - 图形绘制
        /// </summary>
        [Category("绘图事件"), Description("鼠标绘画结束后发生")]
        public event MouseEventHandler MouseDrawed;
        #endregion

        /// <summary>
        /// 重载默认方法禁用 Tab 键
        /// </summary>
        /// <param name="ke"></param>
        protected override void OnKeyDown(KeyEventArgs ke)
        {
            // Every key event reaches the base handler and any KeyDown subscribers already marked
            // as handled.
            ke.Handled = true;
            base.OnKeyDown(ke);
        }

        public PaintTab()
        {
            // Only sets the control font.
            InitializeComponent();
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
        private IContainer components = null;
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PaintTab
            // 
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ResumeLayout(false);
        }
        #endregion
    }

}
