/*
 * Exercises three Scan.Core.Control controls on real forms: a DataGridViewEx fed a DataTable in
 * virtual mode, a ProcedureTimer whose handler runs must not overlap, and a BorderPanel. Header
 * clicks reach the grid by invoking DataGridView's protected OnColumnHeaderMouseClick through
 * reflection. Application.DoEvents lets pending messages run before the asserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Scan.Core.Control;
using Xunit;

namespace Scan.Tests
{
    public class ControlTests
    {
        [Fact]
        public void DataGridViewExShowsSortsAndFollowsAVirtualTable()
        {
            var table = new DataTable();
            foreach (string column in new[] { "Id", "AB卡", "考号", "识别结果", "客观题", "1" })
            {
                table.Columns.Add(column);
            }
            // The rows are in neither ascending nor descending order of the third column, so each
            // sort direction gives an order of its own.
            table.Rows.Add("1", "A", "0203", "0 完成", "1:A", "A");
            table.Rows.Add("2", "B", "0101", "0 完成", "1:B", "B");
            table.Rows.Add("3", "A", "0302", "-6 考号异常", "1:#", "#");
            using (var form = new Form())
            {
                // Name prefixes every column name, as the next assertions show, and Id names the
                // key column, which is expected to be hidden.
                var grid = new DataGridViewEx { Name = "grid", Id = "Id", VirtualMode = true, AllowUserToAddRows = false, Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                grid.VirtualModeDataTable = table;
                Application.DoEvents();

                Assert.Equal(new[] { "gridId", "gridAB卡", "grid考号", "grid识别结果", "grid客观题", "grid1" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
                Assert.Equal(new[] { 50, 75, 65, 35 }, new[] { "AB卡", "识别结果", "客观题", "1" }.Select(c => grid.Columns["grid" + c].Width));
                Assert.False(grid.Columns["gridId"].Visible);
                Assert.Equal(3, grid.RowCount);
                Assert.Equal("3", grid.TopLeftHeaderCell.Value);
                Assert.Equal("0101", grid.Rows[1].Cells["grid考号"].Value);

                MethodInfo headerClick = typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // Column 2 is 考号 and row -1 is the header; sending the same click twice sorts
                // ascending, then descending.
                var click = new DataGridViewCellMouseEventArgs(2, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                headerClick.Invoke(grid, new object[] { click });
                Assert.Equal(new[] { "0101", "0203", "0302" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value));
                headerClick.Invoke(grid, new object[] { click });
                Assert.Equal(new[] { "0302", "0203", "0101" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value));

                // After the descending sort the last row is index 2; column 1 is the first visible
                // column, because gridId is hidden.
                grid.LockedToLastRow();
                Assert.Equal(2, grid.CurrentCell.RowIndex);
                Assert.Equal(1, grid.CurrentCell.ColumnIndex);
            }
        }

        [Fact]
        public void ProcedureTimerNeverOverlapsAndStopsFromItsHandler()
        {
            var calls = new List<Tuple<DateTime, DateTime>>();
            int running = 0;
            bool overlapped = false;
            // Each handler run sleeps 80 ms against an interval of 30, so runs started by the
            // clock alone would overlap and set the flag.
            var timer = new ProcedureTimer { Interval = 30 };
            timer.ProcedureElapsed += (sender, e) =>
            {
                overlapped |= Interlocked.Increment(ref running) > 1;
                DateTime start = DateTime.Now;
                Thread.Sleep(80);
                lock (calls)
                {
                    calls.Add(Tuple.Create(start, DateTime.Now));
                    if (calls.Count == 3)
                    {
                        timer.Stop();
                    }
                }
                Interlocked.Decrement(ref running);
            };
            timer.Start();
            // Each run takes at least 110 ms including the interval, so 800 ms leaves room for
            // about seven; exactly three shows that Stop called inside the handler took effect.
            Thread.Sleep(800);

            Assert.False(overlapped);
            Assert.Equal(3, calls.Count);
            for (int i = 1; i < calls.Count; i++)
            {
                // The gap from one run's end to the next run's start must be at least 20 ms, so
                // the interval is counted from when a run finishes.
                Assert.True(calls[i].Item1 - calls[i - 1].Item2 >= TimeSpan.FromMilliseconds(20));
            }
        }

        [Fact]
        public void BorderPanelDrawsItsBorderColor()
        {
            using (var panel = new BorderPanel { BorderColor = Color.Red, BackColor = Color.White, Size = new Size(50, 30) })
            using (var bitmap = new Bitmap(50, 30))
            {
                panel.DrawToBitmap(bitmap, new Rectangle(0, 0, 50, 30));
                // Both corners of the 50 by 30 panel are border pixels, and the centre shows
                // BackColor.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(49, 29).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(25, 15).ToArgb());
            }
        }
    }
}
