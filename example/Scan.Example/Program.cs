/*
 * Runs a scan-and-recognise loop. Main reads a paper template from the JSON file named by the
 * first argument, and the form opens the TWAIN scanner once it is shown. Each transferred page is
 * copied into a queue. A timer drains that queue one whole sheet (paper.Length pages) at a time,
 * recognises the sheet with the paint tab, appends a result row shown in the grid and echoes it to
 * the console. Closing stops the timer and frees the scanner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using NTwain.Data;
using Scan.Core;
using Scan.Core.Control;
using Scan.Model;

namespace Scan.Example
{
    /// <summary>
    /// 扫描识别示例：扫描试卷，逐份识别，列出结果
    /// </summary>
    public class ScanForm : Form
    {
        private readonly Paper paper;
        private readonly Parameter parameter;
        private readonly PaintTab paintTab = new PaintTab() { Mode = PaintTabMode.Distinguish, Dock = DockStyle.Fill };
        private readonly BorderPanel borderPanel = new BorderPanel() { BorderColor = Color.SteelBlue, Dock = DockStyle.Bottom, Height = 180, Padding = new Padding(1) };
        private readonly DataGridViewEx grid = new DataGridViewEx() { Name = "grid", VirtualMode = true, ReadOnly = true, AllowUserToAddRows = false, Dock = DockStyle.Fill };
        private readonly TwainControl twain = new TwainControl();
        private readonly ProcedureTimer timer = new ProcedureTimer() { Interval = 500 };
        private readonly DataTable table = new DataTable();

        /// <summary>
        /// 已扫描、待识别的图片
        /// </summary>
        private readonly Queue<Bitmap> pages = new Queue<Bitmap>();

        public ScanForm(Paper paper, Parameter parameter)
        {
            this.paper = paper;
            this.parameter = parameter;
            this.Text = "Scan";
            this.Size = new Size(800, 900);
            foreach (string column in new[] { "序号", "AB卡", "考号", "识别结果", "客观题" })
            {
                this.table.Columns.Add(column);
            }
            this.borderPanel.Controls.Add(this.grid);
            this.Controls.Add(this.paintTab);
            this.Controls.Add(this.borderPanel);
            this.timer.SynchronizingObject = this;
            this.timer.ProcedureElapsed += (sender, e) => this.Distinguish();
            this.twain.DataTransferred += (sender, e, image) =>
            {
                // The page is copied into a new Bitmap before the transferred image is disposed,
                // so the queued page stays valid.
                this.pages.Enqueue(new Bitmap(image));
                image.Dispose();
            };
        }

        /// <summary>
        /// 打开扫描仪并开始扫描
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.twain.Init();
            this.twain.Twain.Source.Open();
            var settings = new TwainSettings()
            {
                ICapResolution = this.parameter.Dpi,
                ICapPixelType = this.parameter.ColorSetting == "Colour" ? PixelType.RGB : this.parameter.ColorSetting == "GreyScale" ? PixelType.Gray : PixelType.BlackWhite,
                ShowUI = this.parameter.ShowTwainUI
            };
            this.twain.StartScan(this.Handle, settings);
            this.timer.Start();
        }

        /// <summary>
        /// 每凑齐一份试卷（Length 页）即识别，并添加一行结果
        /// </summary>
        private void Distinguish()
        {
            // Takes as many whole sheets as have queued, and a partial sheet waits for a later
            // tick; for example, Length 2 with 5 pages queued recognises two sheets and leaves one
            // page.
            while (this.pages.Count >= this.paper.Length)
            {
                Bitmap[] sheet = Enumerable.Range(0, this.paper.Length).Select(i => this.pages.Dequeue()).ToArray();
                this.paintTab.Init(this.paper, this.parameter, sheet);
                // The pages are disposed right after Init, so this relies on Init having read all
                // it needs from them before returning.
                Array.ForEach(sheet, page => page.Dispose());
                Result result = this.paintTab.Result;
                // The row number is the count before adding plus one, so rows are numbered from 1;
                // the last column joins the objective answers as index:result pairs separated by
                // commas.
                DataRow row = this.table.Rows.Add(this.table.Rows.Count + 1, result.AB, result.Code, result.Flag + " " + result.ResultMsg,
                    string.Join(",", result.ObjectQuestion.Values.Select(q => q.Index + ":" + q.Result)));
                this.grid.VirtualModeDataTable = this.table;
                this.grid.LockedToLastRow();
                Console.WriteLine(string.Join("\t", row.ItemArray));
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The timer stops before the scanner is freed, so no tick can start recognising while
            // the form is closing.
            this.timer.Stop();
            this.twain.Free();
            base.OnFormClosing(e);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // args[0] must name the template JSON file; with no argument this throws before any
            // window opens, and a default Parameter is used.
            Paper paper = JsonConvert.DeserializeObject<Paper>(File.ReadAllText(args[0]));
            Application.EnableVisualStyles();
            Application.Run(new ScanForm(paper, new Parameter()));
        }
    }
}
