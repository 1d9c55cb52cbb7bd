/*
 * Drives the PaintTab designer with synthetic mouse input from Mouse on pages rendered by Sheet,
 * each page carrying the black rectangle Mark. The tests check how graphs are drawn, fitted to
 * marks, selected, moved, resized, viewed and deleted, and how the page image is zoomed, rotated,
 * inked and straightened. Designer is the shared setup: it shows an 800 by 900 form, initialises
 * the tab with count versions of length pages, and pumps messages so the control is laid out.
 * Mouse points are page pixels at zoom 1, and a test that zooms scales its points to hit the same
 * spot on the page.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Scan.Core.Control;
using Xunit;

namespace Scan.Tests
{
    public class DesignTests
    {
        /// <summary>
        /// Black rectangle on every designer page. The Loss graph is expected to snap to it, and
        /// the ink, view and rotation checks read its pixels.
        /// </summary>
        private static readonly Rectangle Mark = new Rectangle(300, 300, 40, 20);

        /// <summary>
        /// Shows a form with a PaintTab in Design mode on blank pages that carry a black mark.
        /// </summary>
        private static PaintTab Designer(Form form, PaintTab tab, int count, int length)
        {
            form.Size = new Size(800, 900);
            form.Controls.Add(tab);
            form.Show();
            // One blank sheet per version and page, count times length in all, handed over in the
            // order A1, A2, B1, B2 that the first test expects.
            tab.Init(count, length, Enumerable.Range(0, count * length).Select(i => new Sheet().Fill(Mark).Scan()).ToArray());
            Application.DoEvents();
            return tab;
        }

        private static Point Centre(RectangleF rect)
        {
            return Point.Round(new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
        }

        [Fact]
        public void DesignerDrawsTheTemplateOnEveryPage()
        {
            using (var form = new Form())
            {
                var tab = new PaintTab { Dock = DockStyle.Fill };
                var drawn = new List<Graph>();
                tab.MouseDrawed += (sender, e) => drawn.Add((Graph)sender);
                Designer(form, tab, 2, 2);

                Assert.Equal(new[] { "A1", "A2", "B1", "B2" }, tab.Paper.Pages.Keys);
                Assert.Equal(new[] { "A卷-第1页", "A卷-第2页", "B卷-第1页", "B卷-第2页" }, tab.TabPages.Cast<TabPage>().Select(p => p.Text));

                tab.SelectedIndex = 2;
                Application.DoEvents();
                Assert.Same(tab.Paper.Pages["B1"], tab.SelectedPage);
                PaintBox box = tab.SelectedPaintBox;
                Assert.Same(tab.Paper.Pages["B1"].Graphs, box.Graphs);
                Assert.Equal(new Size(Sheet.Width, Sheet.Height), tab.SelectedPage.Size);

                box.GraphType = "Object";
                // In page coordinates at zoom 1, this drag spans 24 by 14 pixels from 100,120.
                Mouse.Drag(box, new Point(100, 120), new Point(124, 134));
                Graph graph = Assert.Single(drawn);
                Assert.Equal("Object", graph.Type);
                Assert.Equal(new RectangleF(100, 120, 24, 14), graph.RectangleF);
                Assert.Same(graph, tab.Paper.Pages["B1"].Graphs.Values.Single());
            }
        }

        [Fact]
        public void MouseDrawsFitsReplacesAndDropsGraphs()
        {
            using (var form = new Form())
            {
                PaintBox box = Designer(form, new PaintTab { Dock = DockStyle.Fill }, 1, 1).SelectedPaintBox;

                // At zoom 2 mouse points are halved onto the page, so 200,240 to 248,268 becomes
                // 100,120 with a size of 24 by 14.
                box.ZoomScale = 2;
                box.ResizeImage();
                box.GraphType = "Object";
                Mouse.Drag(box, new Point(200, 240), new Point(248, 268));
                Assert.Equal(new RectangleF(100, 120, 24, 14), box.Graphs.Values.Single().RectangleF);

                box.InitSize();
                box.GraphType = "Loss";
                // The drag encloses Mark (300..340 by 300..320) with a margin, and the rectangle
                // is expected to shrink onto the mark to within a pixel.
                Mouse.Drag(box, new Point(290, 290), new Point(350, 330));
                Graph loss = box.Graphs.GetGraphsByType("Loss").Single();
                Assert.InRange(loss.X, Mark.X - 1, Mark.X + 1);
                Assert.InRange(loss.Width, Mark.Width - 2, Mark.Width + 1);

                // A second Loss drawn over the same mark replaces the first one instead of being
                // added, leaving only the Object and the new Loss.
                Mouse.Drag(box, new Point(285, 285), new Point(355, 335));
                Assert.NotSame(loss, box.Graphs.GetGraphsByType("Loss").Single());

                // A rectangle that touches the edge of the page cannot be fitted and is dropped.
                box.GraphType = "A";
                Mouse.Drag(box, new Point(0, 0), new Point(40, 20));
                Assert.Equal(2, box.Graphs.Count);
            }
        }

        [Fact]
        public void MouseSelectsDragsResizesAndDoubleClicksGraphs()
        {
            using (var form = new Form())
            {
                var tab = new PaintTab { Dock = DockStyle.Fill };
                var clicked = new List<object>();
                var doubleClicked = new List<object>();
                tab.MouseValidClick += (sender, e) => clicked.Add(sender);
                tab.MouseValidDoubleClick += (sender, e) => doubleClicked.Add(sender);
                PaintBox box = Designer(form, tab, 1, 1).SelectedPaintBox;
                box.GraphType = "Object";
                Mouse.Drag(box, new Point(100, 120), new Point(124, 134));
                Mouse.Drag(box, new Point(140, 120), new Point(164, 134));
                box.GraphType = "Subject";
                Mouse.Drag(box, new Point(100, 400), new Point(300, 500));
                Graph first = box.Graphs.Values.First(g => g.X == 100 && g.Type == "Object");
                Graph second = box.Graphs.Values.First(g => g.X == 140);
                Graph subject = box.Graphs.GetGraphsByType("Subject").Single();

                // A band around both bubbles selects them and not the subjective region.
                box.GraphType = null;
                // The band covers 90..180 by 110..150. The bubbles lie at 100..124 and 140..164 by
                // 120..134, and the subject region starts at row 400.
                Mouse.Drag(box, new Point(90, 110), new Point(180, 150));
                Assert.Equal(new[] { first, second }, box.Graphs.Selected);

                // The point 150,125 lies only in the second bubble, so the click narrows the
                // selection to that bubble. MouseValidClick sends the selection as a Graph array.
                Mouse.Click(box, new Point(150, 125));
                Assert.Equal(new[] { second }, box.Graphs.Selected);
                Assert.Equal(new[] { second }, (Graph[])clicked.Single());

                // Dragging from inside a selected graph moves it by the drag, 10 right and 20
                // down, and keeps its size.
                Mouse.Drag(box, new Point(150, 125), new Point(160, 145));
                Assert.Equal(new RectangleF(150, 140, 24, 14), second.RectangleF);

                // The south-east handle of the selected bubble.
                Mouse.Drag(box, new Point(174, 154), new Point(190, 170));
                // The corner was at 174,154 (150+24, 140+14); moving it 16 each way gives a size
                // of 40 by 30.
                Assert.Equal(new RectangleF(150, 140, 40, 30), second.RectangleF);

                Mouse.Click(box, new Point(500, 700));
                Assert.Empty(box.Graphs.Selected);

                // MouseValidDoubleClick is raised for the Subject region but not for an Object
                // bubble.
                Mouse.DoubleClick(box, new Point(112, 127));
                Assert.Empty(doubleClicked);
                Mouse.DoubleClick(box, new Point(200, 450));
                Assert.Equal(new[] { subject }, (Graph[])doubleClicked.Single());
            }
        }

        /// <summary>
        /// The mean row of the dark pixels of a column, between two rows.
        /// </summary>
        private static double DarkRow(PaintBox box, int column, int top, int bottom)
        {
            // Data is indexed row, column, channel. Average throws on an empty set, so the column
            // must cross a dark pixel between top and bottom.
            byte[,,] data = box.OriginalImage.Data;
            return Enumerable.Range(top, bottom - top).Where(row => data[row, column, 0] < 128).Average();
        }

        [Fact]
        public void PaintBoxZoomsTurnsMovesBurnsAndStraightens()
        {
            using (var form = new Form())
            {
                var tab = new PaintTab { Dock = DockStyle.Fill };
                form.Controls.Add(tab);
                form.Show();
                // A line turned by 2 degrees, to straighten by.
                tab.Init(1, 1, new[] { new Sheet().Fill(Mark).Fill(new Rectangle(100, 600, 400, 4)).Scan(2f) });
                PaintBox box = tab.SelectedPaintBox;
                var display = (PictureBox)box;

                // The page is 600 wide at zoom 1. ZoomIn to 1.1 gives 660, and two ZoomOut steps
                // down to 0.9 give 540.
                box.ZoomIn();
                Assert.Equal(1.1f, box.ZoomScale, 3);
                Assert.Equal(660, display.Image.Width);
                box.ZoomOut();
                box.ZoomOut();
                Assert.Equal(540, display.Image.Width);
                box.InitSize();
                Assert.Equal(1f, box.ZoomScale);
                Assert.Equal(600, display.Image.Width);

                box.GraphType = "Line";
                // The drag encloses the 400 by 4 line at row 600.
                Mouse.Drag(box, new Point(90, 560), new Point(510, 640));
                // Columns 150 and 450 are 300 pixels apart, so a 2 degree tilt shifts the line by
                // 300 × tan 2°, about 10.5 rows, inside the range 8..14.
                Assert.InRange(DarkRow(box, 450, 560, 640) - DarkRow(box, 150, 560, 640), 8, 14);
                box.Correct();
                // After Correct the line is level to within 1.5 rows.
                Assert.InRange(DarkRow(box, 450, 560, 640) - DarkRow(box, 150, 560, 640), -1.5, 1.5);
                // A line graph over blank paper gives no angle, and the page is left as it is.
                box.Graphs.GetGraphsByType("Line").Single().RectangleF = new RectangleF(100, 660, 400, 40);
                box.Correct();
                Assert.InRange(DarkRow(box, 450, 560, 640) - DarkRow(box, 150, 560, 640), -1.5, 1.5);

                box.GraphType = "Black";
                Mouse.Drag(box, new Point(100, 120), new Point(140, 140));
                box.GraphType = "White";
                Mouse.Drag(box, new Point(310, 305), new Point(330, 315));
                Assert.DoesNotContain(box.Graphs.Values, g => g.Fill);
                // Black fills 100..140 by 120..140, so row 130 column 120 becomes 0. White clears
                // 310..330 by 305..315 inside Mark, so row 310 column 320 becomes 255, while row
                // 302 column 302, in Mark but outside the white area, stays 0.
                Assert.Equal(0, box.OriginalImage.Data[130, 120, 0]);
                Assert.Equal(255, box.OriginalImage.Data[310, 320, 0]);
                Assert.Equal(0, box.OriginalImage.Data[302, 302, 0]);

                box.GraphType = "Object";
                Mouse.Drag(box, new Point(200, 200), new Point(220, 210));
                Graph graph = box.Graphs.GetGraphsByType("Object").Single();
                Mouse.Click(box, new Point(210, 205));
                box.KeyAdjusting(new KeyEventArgs(Keys.Up));
                box.KeyAdjusting(new KeyEventArgs(Keys.Right));
                box.KeyAdjusting(new KeyEventArgs(Keys.Add));
                // Up and Right move the graph one pixel, and Add grows width and height by 1
                // around the centre: x is 200+1−0.5, y is 200−1−0.5, and the size becomes 21 by
                // 11.
                Assert.Equal(new RectangleF(200.5f, 198.5f, 21, 11), graph.RectangleF);
                box.KeyAdjusting(new KeyEventArgs(Keys.Subtract));
                box.KeyAdjusting(new KeyEventArgs(Keys.Left));
                box.KeyAdjusting(new KeyEventArgs(Keys.Down));
                Assert.Equal(new RectangleF(200, 200, 20, 10), graph.RectangleF);
                box.KeyAdjusting(new KeyEventArgs(Keys.Oemplus | Keys.Shift));
                // Shift with the plus key grows the graph by 1 around its centre as Add does, and
                // Shift with minus shrinks it back.
                Assert.Equal(new RectangleF(199.5f, 199.5f, 21, 11), graph.RectangleF);
                box.KeyAdjusting(new KeyEventArgs(Keys.OemMinus | Keys.Shift));
                Assert.Equal(new RectangleF(200, 200, 20, 10), graph.RectangleF);

                box.RotateFlip90();
                Assert.Equal(new Size(800, 600), box.OriginalImage.Size);
                // A quarter turn of the 600 by 800 page moves the point at x 301, y 302 inside
                // Mark to row 301, column 800−1−302 = 497.
                Assert.Equal(0, box.OriginalImage.Data[301, 800 - 1 - 302, 0]);
                Assert.Equal(new Size(800, 600), display.Image.Size);
                box.RotateFlip180();
                // The half turn of the 800 by 600 image sends column 497, row 301 to column 302,
                // row 600−1−301 = 298.
                Assert.Equal(0, box.OriginalImage.Data[600 - 1 - 301, 302, 0]);

                box.LoadImage(null);
                Assert.Null(display.Image);
            }
        }

        [Fact]
        public void MenuDeletesOrViewsTheSelectedGraph()
        {
            using (var form = new Form())
            {
                var tab = new PaintTab { Dock = DockStyle.Fill };
                var deleted = new List<object>();
                tab.GraphDeleted += (sender, e) => deleted.Add(sender);
                PaintBox box = Designer(form, tab, 1, 1).SelectedPaintBox;
                // Item 0 opens the selected graph in a Viewer and item 2 deletes it, as the
                // asserts below show.
                ToolStripItemCollection menu = tab.SelectedTab.ContextMenuStrip.Items;
                box.GraphType = "Subject";
                // The Subject rectangle 290..330 by 290..310 overlaps the top-left corner of Mark.
                Mouse.Drag(box, new Point(290, 290), new Point(330, 310));
                Graph graph = box.Graphs.Values.Single();
                Mouse.Click(box, new Point(300, 300));

                Bitmap shown = null;
                var timer = new Timer { Interval = 50 };
                // The test relies on PerformClick returning only after the Viewer closes, so this
                // timer, which ticks on the same message loop, copies the picture and closes the
                // window.
                timer.Tick += (sender, e) =>
                {
                    Form viewer = Application.OpenForms.OfType<Viewer>().FirstOrDefault();
                    if (viewer != null)
                    {
                        timer.Stop();
                        shown = new Bitmap(viewer.Controls.OfType<PictureBox>().Single().Image);
                        viewer.Close();
                    }
                };
                timer.Start();
                menu[0].PerformClick();
                Assert.Equal(new Size(40, 20), shown.Size);
                // The view is the graph's 40 by 20 crop. Pixel 5,5 is page point 295,295, outside
                // Mark and white; pixel 15,15 is 305,305, inside Mark and black.
                Assert.Equal(255, shown.GetPixel(5, 5).R);
                Assert.Equal(0, shown.GetPixel(15, 15).R);

                menu[2].PerformClick();
                Assert.Empty(box.Graphs);
                // GraphDeleted sends the removed graphs as an array.
                Assert.Equal(new[] { graph }, (Graph[])deleted.Single());
            }
        }
    }
}
