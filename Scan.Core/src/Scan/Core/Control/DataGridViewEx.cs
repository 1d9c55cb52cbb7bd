/*
 * Extends DataGridView with row numbering, a row count in the top-left header cell and a virtual
 * mode that reads cell values from a DataTable. Assigning VirtualModeDataTable, which works only
 * when VirtualMode is already on, rebuilds the columns from the table and wires CellValueNeeded,
 * which looks values up by row and column position. A column header click sorts that table and
 * swaps in the sorted copy, so the same positional lookup then returns rows in sorted order. Grid
 * columns are named with the control's Name as a prefix, and the sort handler strips that prefix
 * to find the table column.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;


namespace Scan.Core.Control
{
    public class DataGridViewEx : DataGridView
    {
        //绑定datatable
        string currentDataColumn;
        /// <summary>
        /// Source of the virtual-mode values; each header click replaces it with a sorted copy, so
        /// an earlier reference to it does not follow later sorts.
        /// </summary>
        DataTable virtualModeDataTable;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Name of a DataTable column to hide after VirtualModeDataTable is assigned; null or empty
        /// hides nothing.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// DataGridView Control
        /// </summary>
        public DataGridViewEx()
        {

            //双缓冲
            this.SetStyle(
ControlStyles.UserPaint |
ControlStyles.ResizeRedraw |
ControlStyles.SupportsTransparentBackColor |
ControlStyles.AllPaintingInWmPaint |
ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();

            InitializeComponent();
        }

        /// <summary>
        /// 数据完成绑定事件
        /// </summary>
        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            // In bound mode the count comes from Rows; in virtual mode the VirtualModeDataTable
            // setter writes it instead.
            if (!this.VirtualMode && this.Rows.Count != 0)
            {
                this.TopLeftHeaderCell.Value = this.Rows.Count.ToString();
            }
        }

        /// <summary>
        /// 绑定datatable
        /// </summary>
        public DataTable VirtualModeDataTable
        {
            get { return virtualModeDataTable; }
            set
            {
                // The setter does nothing unless VirtualMode is set first, so set VirtualMode
                // before assigning the table.
                if (!this.VirtualMode)
                {
                    return;
                }

                virtualModeDataTable = value;

                // The handler is detached before the rebuild and attached again at the end, so
                // repeated assignments never leave it subscribed twice.
                this.CellValueNeeded -= new DataGridViewCellValueEventHandler(this.DataGridViewEx_CellValueNeeded);

                this.Columns.Clear();
                this.RowCount = 0;
                this.Rows.Clear();
                // A null table leaves the grid empty and the handler detached.
                if (virtualModeDataTable == null)
                {
                    return;
                }

                foreach (DataColumn dataColumn in virtualModeDataTable.Columns)
                {
                    // The column key is the control Name plus the table column name, e.g. Name
                    // "grid" and column "姓名" give "grid姓名"; the header text is the bare column
                    // name.
                    this.Columns.Add(this.Name + dataColumn.ColumnName, dataColumn.ColumnName);
                    this.Columns[this.Name + dataColumn.ColumnName].SortMode = DataGridViewColumnSortMode.Programmatic;
                    int number;
                    // Columns whose names parse as integers, such as "1" or "12", get a 35 px
                    // width; the names in the switch get fixed widths, and any other column keeps
                    // the default width.
                    if (int.TryParse(dataColumn.ColumnName, out number))
                    {
                        this.Columns[this.Name + dataColumn.ColumnName].Width = 35;
                    }
                    else
                    {
                        switch (dataColumn.ColumnName)
                        {
                            case "AB卡":
                                this.Columns[this.Name + dataColumn.ColumnName].Width = 50;
                                break;
                            case "OSSFlag":
                                this.Columns[this.Name + dataColumn.ColumnName].Width = 70;
                                break;
                            case "客观题":
                            case "图片":
                                this.Columns[this.Name + dataColumn.ColumnName].Width = 65;
                                break;
                            case "识别结果":
                            case "姓名":
                            case "OSSPath":
                                this.Columns[this.Name + dataColumn.ColumnName].Width = 75;
                                break;
                        }
                    }

                }
                // The lookup uses the same Name prefix, so Id must name one of the table's
                // columns.
                if (!string.IsNullOrEmpty(this.Id))
                {
                    this.Columns[this.Name + Id].Visible=false;
                }


                this.CellValueNeeded += new DataGridViewCellValueEventHandler(this.DataGridViewEx_CellValueNeeded);
                // Setting RowCount after the handler is attached makes the grid request the
                // visible rows' values through CellValueNeeded.
                this.RowCount = virtualModeDataTable.Rows.Count;
                if (this.RowCount != 0)
                {
                    this.TopLeftHeaderCell.Value = this.RowCount.ToString();
                }
            }
        }

        /// <summary>
        /// 重绘行序号
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            base.OnRowPostPaint(e);
            // The number area spans the row header minus 4 px, so right-aligned text stays off the
            // header's right border.
            Rectangle rectangle = new Rectangle(e.RowBounds.Location.X, e.RowBounds.Location.Y, this.RowHeadersWidth - 4, e.RowBounds.Height);
            // Row numbers are 1-based: RowIndex 0 draws "1".
            TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), this.RowHeadersDefaultCellStyle.Font, rectangle, this.RowHeadersDefaultCellStyle.ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            // Rewrites the count on every row paint, so it follows RowCount changes in both modes.
            this.TopLeftHeaderCell.Value = this.RowCount.ToString();
        }

        /// <summary>
        /// 数据行赋值绑定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridViewEx_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
                // Grid indexes map straight onto the table because columns were added in the
                // table's column order; after a sort this field already holds the sorted copy.
                e.Value = this.virtualModeDataTable.Rows[e.RowIndex][e.ColumnIndex];
        }

        /// <summary>
        /// 自动滚动到底部
        /// </summary>
        public void LockedToLastRow()
        {

            // An empty grid has no last row to move to.
            if (this.Rows.Count == 0)
            {
                return;
            }

            DataGridViewRow row = this.Rows[this.Rows.Count - 1];
            // Making the row's first visible cell current scrolls the last row into view; First
            // throws if that row has no visible cell.
            this.CurrentCell = row.Cells.Cast<DataGridViewCell>().First(cell => cell.Visible);
        }

        public void LockTo(DataGridViewRow row)
        {
            if (this.Rows.Count == 0)
            {
                return;
            }

            // The count check applies to this grid, not to row, so row must belong to this grid
            // and have at least one visible cell.
            this.CurrentCell = row.Cells.Cast<DataGridViewCell>().First(cell => cell.Visible);
        }

        private void DataGridViewEx_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (this.VirtualMode)
            {
                DataGridViewColumn column = this.Columns[e.ColumnIndex];
                // Strips the Name prefix added in the VirtualModeDataTable setter to recover the
                // DataTable column name.
                currentDataColumn = column.Name.Replace(this.Name, "");
                // Toggles from the arrow already shown: Ascending becomes Descending, and None or
                // Descending becomes Ascending.
                SortOrder sortOrder =
                    column.HeaderCell.SortGlyphDirection == SortOrder.Ascending
                           ? SortOrder.Descending
                           : SortOrder.Ascending;
                column.HeaderCell.SortGlyphDirection = sortOrder;
                // Only the sorted column shows an arrow, so another column's next click starts
                // ascending again.
                foreach (DataGridViewColumn other in this.Columns.Cast<DataGridViewColumn>().Where(c => c != column))
                {
                    other.HeaderCell.SortGlyphDirection = SortOrder.None;
                }
                // Builds a DataView sort string such as "[OSSFlag] DESC"; the brackets allow
                // column names that are numbers or contain spaces.
                virtualModeDataTable.DefaultView.Sort = "[" + currentDataColumn + "] " +
                                             (sortOrder == SortOrder.Ascending ? "ASC" : "DESC");
                // ToTable materializes the view in sorted order, so the positional lookup in
                // CellValueNeeded now returns sorted rows.
                virtualModeDataTable = virtualModeDataTable.DefaultView.ToTable();

                // The repaint makes visible cells request their values again, this time from the
                // sorted table.
                this.Refresh();
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 23 px row height and hooks the header-click sort; the constructor calls it after
        /// the paint styles have been applied.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();

            this.RowTemplate.Height = 23;
            this.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridViewEx_ColumnHeaderMouseClick);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
