using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Scan.Core;
using Scan.Core.Control;
using Xunit;

namespace Scan.Tests
{
    /// <summary>
    /// One page of an answer sheet, drawn with System.Drawing: white paper, three black location
    /// squares, and what is added on it.
    /// </summary>
    internal class Sheet
    {
        public const int Width = 600;
        public const int Height = 800;

        /// <summary>
        /// The location squares: top left, top right, bottom left.
        /// </summary>
        public static readonly Rectangle[] Marks = { new Rectangle(30, 30, 30, 30), new Rectangle(540, 30, 30, 30), new Rectangle(30, 740, 30, 30) };

        private readonly List<Action<Graphics>> strokes = new List<Action<Graphics>>();

        public Sheet(bool marks = true)
        {
            foreach (Rectangle mark in marks ? Marks : new Rectangle[0])
            {
                this.Fill(mark);
            }
        }

        /// <summary>
        /// A bubble or a frame, row by row: column 0 is at x 100, row 0 at y 120.
        /// </summary>
        public static Rectangle Bubble(int column, int row)
        {
            return new Rectangle(100 + 40 * column, 120 + 30 * row, 24, 14);
        }

        public Sheet Copy()
        {
            var copy = new Sheet(false);
            copy.strokes.AddRange(this.strokes);
            return copy;
        }

        public Sheet Box(Rectangle rect)
        {
            this.strokes.Add(g => g.DrawRectangle(Pens.Black, rect));
            return this;
        }

        /// <summary>
        /// Fills the rectangle with a gray level, black by default.
        /// </summary>
        public Sheet Fill(Rectangle rect, int gray = 0)
        {
            this.strokes.Add(g =>
            {
                using (var brush = new SolidBrush(Color.FromArgb(gray, gray, gray)))
                {
                    g.FillRectangle(brush, rect);
                }
            });
            return this;
        }

        public Sheet Barcode(Rectangle rect, string code)
        {
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.CODE_128, Options = { Width = rect.Width, Height = rect.Height, Margin = 10 } };
            Bitmap barcode = writer.Write(code);
            this.strokes.Add(g => g.DrawImage(barcode, rect));
            return this;
        }

        /// <summary>
        /// The page as a scanner gives it: turned by angle degrees about its centre and shifted.
        /// </summary>
        public Bitmap Scan(float angle = 0, float dx = 0, float dy = 0)
        {
            var bitmap = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.TranslateTransform(Width / 2f + dx, Height / 2f + dy);
                g.RotateTransform(angle);
                g.TranslateTransform(-Width / 2f, -Height / 2f);
                foreach (Action<Graphics> stroke in this.strokes)
                {
                    stroke(g);
                }
            }
            return bitmap;
        }
    }

    /// <summary>
    /// A template as a designer makes it: the blank pages in a PaintTab in Design mode, graphs
    /// drawn on them (each bubble and frame also printed on the blank page), the anchors of the
    /// location marks found, and the template saved as JSON and read back.
    /// </summary>
    internal class Layout
    {
        public readonly Sheet[] Pages;

        private readonly List<Action<PaintTab>> graphs = new List<Action<PaintTab>>();

        public Layout(int pages)
        {
            this.Pages = Enumerable.Range(0, pages).Select(i => new Sheet()).ToArray();
        }

        /// <summary>
        /// Adds a graph, printing its outline on the blank page; returns the graph's key.
        /// </summary>
        public string Add(int page, string type, Rectangle rect, int index = 0, string value = null, int singleOrMulti = 0, int blockIndex = 0, int chooseIndex = 0, string parent = null, bool print = true)
        {
            if (print)
            {
                this.Pages[page].Box(rect);
            }
            string name = GraphKey.Create();
            this.graphs.Add(tab =>
            {
                PaintBox box = ((PaintPage)tab.TabPages[page]).PaintBox;
                Graph graph = box.GraphTypes.CreateInstance(type);
                graph.Name = name;
                graph.RectangleF = rect;
                graph.ParentKey = parent;
                graph.Property = new GraphProperty { Index = index, Value = value, Name = index == 0 ? "" : index.ToString(), SingleOrMulti = singleOrMulti, BlockIndex = blockIndex, ChooseIndex = chooseIndex, PageIndex = page };
                box.Graphs.Add(graph);
            });
            return name;
        }

        /// <summary>
        /// Point marks around the three location squares of a page.
        /// </summary>
        public Layout LocationPoints(int page)
        {
            foreach (Rectangle mark in Sheet.Marks)
            {
                this.Add(page, "LocationPoint", Rectangle.Inflate(mark, 20, 20), print: false);
            }
            return this;
        }

        /// <summary>
        /// An image mark in its frame: the mark's rectangle with a margin, the frame around it.
        /// </summary>
        public Layout ImageMark(int page, string type, Rectangle mark, int index = 0, string text = null)
        {
            string frame = this.Add(page, type + "Out", Rectangle.Inflate(mark, 30, 30), print: false);
            this.Add(page, type, Rectangle.Inflate(mark, 6, 6), index, text, parent: frame, print: false);
            return this;
        }

        /// <summary>
        /// Designs the template on a PaintTab and returns it after a JSON round trip.
        /// </summary>
        public Paper Design(int count, int length, Action<Paper> edit = null)
        {
            using (var tab = new PaintTab())
            {
                tab.Init(count, length, this.Pages.Select(p => p.Scan()).ToArray());
                foreach (Action<PaintTab> add in this.graphs)
                {
                    add(tab);
                }
                foreach (PaintPage page in tab.TabPages)
                {
                    PaintBox box = page.PaintBox;
                    Assert.True(ImageProcessing.FindShapeAnchor(box.OriginalImage, box.Graphs.GetGraphsByType("LocationPoint")));
                    ImageProcessing.FindImageAnchor(box.OriginalImage, box.Graphs.Values.Where(g => g.Type == "LocationImage" || g.Type == "TagImage" || g.Type == "AImg" || g.Type == "BImg"), 150);
                }
                edit?.Invoke(tab.Paper);
                return JsonConvert.DeserializeObject<Paper>(JsonConvert.SerializeObject(tab.Paper));
            }
        }
    }
}
