/*
 * Draws a grid of rows and columns inside a user control: header text, cell backgrounds, centred
 * circles and cell text. It also turns mouse clicks into cell events. Three observable lists hold
 * the fixed columns, the scrolling columns and the top-level rows. A change to either column list
 * moves the horizontal scroll bar and renumbers every column's Index, which DrawContent uses to
 * pick each row's cell. The two scroll bar values give the first scrolling column and the number
 * of flattened rows to skip. Each scroll, wheel turn or expand toggle ends in Invalidate, so Paint
 * redraws from that state.
 */
namespace DwarfManager.Table {
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System;
    using System.Drawing;
    using System.ComponentModel;

    /// <summary>
    /// An Editable table component.
    /// </summary>
    public partial class LaborTable : UserControl
    {
        /// <summary>
        /// Raised on a single click over a cell, with the row's Tag, the column under the pointer
        /// and the original mouse arguments. It is not raised over the header or to the right of
        /// the last visible column.
        /// </summary>
        public event Action<object, TableColumn, MouseEventArgs> ItemClick;
        /// <summary>
        /// Raised on double click with the row's Tag and column, using the same hit test as
        /// ItemClick.
        /// </summary>
        public event Action<object, TableColumn> ItemDoubleClick;  

        #region Constructors

        /// <summary>
        /// Create a new Table.
        /// </summary>
        public LaborTable() {
            GridColor = Color.LightGray;
            CircleColor = Color.Gray;
            this.BackColor = Color.White;
            DoubleBuffered = true;
            InitializeComponent();
            // columns_Modified reads hScrollBar1, so the lists are created and hooked only after
            // InitializeComponent has built the scroll bars.
            fixedColumns = new ObservableList<TableColumn>();
            fixedColumns.Modified += columns_Modified;
            columns = new ObservableList<TableColumn>();
            columns.Modified += columns_Modified;
            // No Modified handler is attached to items, so row changes by themselves neither
            // adjust the scroll bars nor repaint.
            items = new ObservableList<TableItem>();
            //set default sizes
            headerHeight = 80;
            rowHeight = 20;
            // The whole control is repainted on resize because the number of visible columns and
            // rows depends on the content area size.
            this.ResizeRedraw = true;
            this.MouseWheel += LaborTable_MouseWheel;
            this.MouseDoubleClick += LaborTable_MouseDoubleClick;
            this.MouseClick += LaborTable_MouseClick;
            this.Paint += LaborTable_Paint;
            vScrollBar1.ValueChanged += vScrollBar1_ValueChanged;
            hScrollBar1.ValueChanged += hScrollBar1_ValueChanged;
            // Every table starts with one fixed 200-pixel Name column. It gets Index 0, so it is
            // the column whose clicks expand and collapse rows.
            fixedColumns.Add(new TableColumn("Name", 200));
            // The vertical bar is moved to start below the header and shortened by the same
            // amount, so its bottom edge stays put. With the designer's top of 68 and a header of
            // 80, it moves down 12 pixels and loses 12 pixels of height.
            int oldTop = vScrollBar1.Top;
            vScrollBar1.Top = headerHeight;
            vScrollBar1.Height += (oldTop - vScrollBar1.Top);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar1.Location = new System.Drawing.Point(159, 558);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(640, 17);
            this.hScrollBar1.TabIndex = 0;
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar1.Location = new System.Drawing.Point(799, 68);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(17, 490);
            this.vScrollBar1.TabIndex = 1;
            // 
            // LaborTable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.hScrollBar1);
            this.Name = "LaborTable";
            this.Size = new System.Drawing.Size(816, 575);
            this.ResumeLayout(false);

        }

        #endregion

        #region Public Properties

        public Color GridColor {
            // Read only when painting starts, so setting it does not repaint the control.
            get {
                return gridColor;
            }
            set {
                gridColor = value;
            }
        }

        public Color CircleColor {
            get {
                return circleColor;
            }
            set {
                circleColor = value;
            }
        }

        /// <summary>
        /// Fixed columns that will always be seen.
        /// </summary>
        public IList<TableColumn> FixedColumns {
            get {
                return this.fixedColumns;
            }
        }

        /// <summary>
        /// Columns that can be scrolled.
        /// </summary>
        public IList<TableColumn> Columns {
            get {
                return this.columns;
            }
        }

        /// <summary>
        /// Items (rows) to display.
        /// </summary>
        public IList<TableItem> Items {
            get {
                return this.items;
            }
        }
        #endregion

        #region Pseudo-properties

        public IEnumerable<TableColumn> AllColumns {
            get {
                // Yields fixed columns first, then scrolling columns, in list order. This order
                // defines each column's Index in columns_Modified.
                for (int i = 0; i < fixedColumns.Count; i++) {
                    yield return fixedColumns[i];
                }
                for (int i = 0; i < columns.Count; i++) {
                    yield return columns[i];
                }
            }
        }

        /// <summary>
        /// Enumerates all visible columns.
        /// </summary>
        private IEnumerable<TableColumn> VisibleColumns {
            get {
                // Every fixed column is yielded. Scrolling columns start at the horizontal scroll
                // value, which counts columns, not pixels, and stop once their widths fill the
                // content area. The column that crosses the edge is still yielded and drawn
                // partly. For example, with 300 pixels free and 100-wide columns, three columns
                // are yielded and widthLeft reaches 0.
                Rectangle contentArea = ContentArea;
                for (int i = 0; i < fixedColumns.Count; i++) {
                    yield return fixedColumns[i];
                }
                int widthLeft = contentArea.Width;
                for (int i = this.hScrollBar1.Value; i < columns.Count; i++) {
                    TableColumn c = columns[i];
                    yield return c;
                    widthLeft -= c.Width;
                    if (widthLeft <= 1)
                        break;
                }
            }
        }

        private IEnumerable<TableItem> GetAllRows(IList<TableItem> items) {
            // Flattens the row tree depth first. An item's descendants follow it only while it is
            // expanded, so collapsed subtrees take no rows and do not count toward scrolling.
            foreach (TableItem item in items) {
                yield return item;
                if (item.IsExpanded && item.Children != null) {
                    foreach (TableItem child in GetAllRows(item.Children))
                        yield return child;
                }
            }
        }

        private IEnumerable<TableItem> AllRows {
            get {
                return GetAllRows(items);
            }
        }

        /// <summary>
        /// Enumerates all visible rows
        /// </summary>
        private IEnumerable<TableItem> VisibleRows {
            get {
                // The vertical scroll value is a row count: that many flattened rows are skipped,
                // then rows are yielded until their heights exceed the content height. The check
                // runs after subtracting, so with a height of 100 and rowHeight 20, six rows are
                // yielded.
                Rectangle contentArea = ContentArea;
                int heightLeft = contentArea.Height;
                int verticalScroll = vScrollBar1.Value;
                foreach (TableItem item in AllRows) {
                    if (verticalScroll > 0) {
                        verticalScroll--;
                        continue;
                    }
                    yield return item;
                    heightLeft -= rowHeight;
                    if (heightLeft < 0)
                        break;
                }
            }
        }
        #endregion
        #region Utility

        /// <summary>
        /// Converts an x coordinate to a column
        /// </summary>
        /// <param name="x">The x coordinate, relative to control</param>
        /// <returns>The current columns, or null if not visible.</returns> 
        private TableColumn GetColumnForX(int x) {
            // Widths are summed from the control's left edge across fixed and then visible
            // scrolling columns, so x matches the first column whose right edge lies past it. With
            // a 200-wide Name column, x 250 falls in the first scrolled column if that column is
            // at least 51 wide.
            int widths = 0;
            foreach (TableColumn column in VisibleColumns) {
                widths += column.Width;
                if (x < widths) {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts an y coordinate to a row
        /// </summary>
        /// <param name="y">The y coordinate, relative to control</param>
        /// <returns>The current row, or null if not visible.</returns>
        private TableItem GetRowForY(int y) {
            // y is made relative to the top of the content area, so clicks on the header turn
            // negative and return null. With rowHeight 20, a y of 45 selects the third visible
            // row.
            y -= headerHeight;
            int heights = 0;
            if (y < 0 || y > ContentArea.Height) {
                return null;
            }
            foreach (TableItem item in VisibleRows) {
                heights += rowHeight;
                if (y < heights) {
                    return item;
                }
            }
            return null;
        }

        #endregion

        #region Events

        private void LaborTable_MouseWheel(object sender, MouseEventArgs e) {
            // Each 120 units of wheel delta move one row, and a positive delta scrolls up. Integer
            // division makes a delta of 60 move nothing. The result is clamped because assigning
            // an out-of-range Value to a ScrollBar throws.
            int scroll = this.vScrollBar1.Value - (e.Delta / 120);
            if (scroll > this.vScrollBar1.Maximum) {
                scroll = this.vScrollBar1.Maximum;
            }
            if (scroll < this.vScrollBar1.Minimum) {
                scroll = this.vScrollBar1.Minimum;
            }
            this.vScrollBar1.Value = scroll;
        }

        private void LaborTable_MouseDoubleClick(object sender, MouseEventArgs e) {
            TableColumn column = GetColumnForX(e.X);
            TableItem item = GetRowForY(e.Y);
            if (item != null && column != null && ItemDoubleClick != null) {
                ItemDoubleClick(item.Tag, column);
            }
        }

        private void LaborTable_MouseClick(object sender, MouseEventArgs e) {
            TableColumn column = GetColumnForX(e.X);
            TableItem item = GetRowForY(e.Y);
            if (item != null) {
                //Notify listeners about the clicked cell
                if (column != null && ItemClick != null) {
                    // The click event fires before the expand toggle below, so handlers see the
                    // row's expansion state as it was before the click.
                    ItemClick(item.Tag, column, e);
                }
                //he expanded a node
                if (column != null && column.Index == 0 && item.Children != null && item.Children.Count > 0) {
                    // Only clicks in the column with Index 0 toggle expansion, and only on rows
                    // with children. Invalidate makes VisibleRows re-flatten the tree on the next
                    // paint.
                    item.IsExpanded = !item.IsExpanded;
                    this.Invalidate();
                }
            }
        }

        private void hScrollBar1_ValueChanged(object sender, EventArgs e) {
            // Scroll values are read only while painting, so a change needs nothing more than a
            // repaint.
            this.Invalidate();
        }

        private void vScrollBar1_ValueChanged(object sender, EventArgs evt) {
            this.Invalidate();
        }

        private void columns_Modified() {
            // Runs for changes to either column list. The horizontal bar is moved to start after
            // the fixed columns, and its width is adjusted so its right edge stays put. Its
            // Maximum is the scrolling column count, because VisibleColumns uses Value as a column
            // index.
            int oldLeft = this.hScrollBar1.Left;
            this.hScrollBar1.Left = FixedColumnsWidth;
            this.hScrollBar1.Width += (oldLeft - this.hScrollBar1.Left);
            this.hScrollBar1.Maximum = columns.Count;
            //Update indices
            int index = 0;
            // Index is the column's position in AllColumns, and DrawContent uses it to index
            // item.Cells. Each row's Cells therefore follow the same fixed-then-scrolling order.
            foreach (TableColumn column in AllColumns) {
                column.Index = index++;
            }
        }

        #endregion
        #region Drawing and calculation

        /// <summary>
        /// The width that the fixed columns will occupy.
        /// </summary>
        private int FixedColumnsWidth {
            get {
                int width = 0;
                foreach (TableColumn column in fixedColumns) {
                    width += column.Width;
                }
                return width;
            }
        }

        /// <summary>
        /// The Area that is used to draw everything except the header.
        /// </summary>
        private Rectangle ContentArea {
            get {
                // The area starts right of the fixed columns and below the header, and excludes
                // both scroll bars. For example, an 816 by 575 control with a 200-wide Name column
                // gives 816 - 200 - 17 = 599 by 575 - 80 - 17 = 478.
                int left = FixedColumnsWidth;
                int top = headerHeight;
                return new Rectangle(
                    left,
                    top,
                    Size.Width - left - vScrollBar1.Width,
                    Size.Height - top - hScrollBar1.Height
                    );
            }
        }

        /// <summary>
        /// Paints the table.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="evt">Graphics area.</param>
        private void LaborTable_Paint(Object sender, PaintEventArgs evt) {
            /*
             * Rendering the table is divided into two methods:
             *  drawHeader: draws the header which shows the column names
             *  drawContent: draws the fixed and visible columns
             *  they each call several methods to draw the actual content.
             */
            DrawHeader(evt.Graphics);
            // Both passes walk VisibleColumns from x 0, so header labels line up with the cells
            // below them.
            DrawContent(evt.Graphics);
        }

        private void DrawHeader(Graphics graphics) {
            int left = 0;
            int top = headerHeight - 10;
            Brush brush = new SolidBrush(ForeColor);
            Pen pen = new Pen(ForeColor);
            foreach (TableColumn column in VisibleColumns) {
                if (column.DrawTilted) {
                    // Tilted headers are drawn around the column's centre. A short tick is drawn
                    // first. Then the text is rotated 45 degrees and shifted back by its own
                    // measured width, so it ends at the centre and extends up and to the left.
                    // ResetTransform clears the transform for the next column.
                    graphics.TranslateTransform(left + column.Width / 2, top);
                    graphics.DrawLine(pen, -5, 3, -2, 10);
                    graphics.RotateTransform(45);
                    graphics.DrawString(column.Text, Font, brush, -graphics.MeasureString(column.Text, Font).Width, 0);
                    graphics.ResetTransform();
                }
                else {
                    if (column.Text != null) {
                        graphics.DrawString(column.Text, Font, brush, left, top - 5);
                    }
                }
                left += column.Width;
            }
            brush.Dispose();
            pen.Dispose();
        }

        private void DrawContent(Graphics graphics) {
            // left restarts at 0 for each row, so x positions include the fixed columns. top
            // starts at the header's bottom.
            int left = 0, top = headerHeight;
            Brush brush = new SolidBrush(this.ForeColor);
            Pen gridPen = new Pen(GridColor);
            Brush circleBrush = new SolidBrush(CircleColor);
            //Loop through all rows and columns
            foreach (TableItem item in VisibleRows) {
                foreach (TableColumn column in VisibleColumns) {
                    // A row needs a cell at every Index that is visible, or this lookup fails.
                    TableCell cell = item.Cells[column.Index];
                    // A cell brush overrides the column background, and with neither the cell
                    // stays unfilled. The fill is inset by one pixel so grid lines remain visible.
                    Brush cellBrush = cell.Brush == null ? column.Background : cell.Brush;
                    if (cellBrush != null) {
                        graphics.FillRectangle(cellBrush, left + 1, top + 1, column.Width - 1, rowHeight - 1);
                    }
                    if (cell.CircleSize > 0) {
                        // The circle is centred in the cell. A 100-wide column at left 200, a row
                        // at top 80, rowHeight 20 and CircleSize 10 give a 10 by 10 ellipse at x
                        // 245, y 85.
                        graphics.FillEllipse(circleBrush, left + column.Width / 2 - cell.CircleSize / 2, top + rowHeight / 2 - cell.CircleSize / 2, cell.CircleSize, cell.CircleSize);
                    }
                    if (cell.Text.Length > 0) {
                        graphics.DrawString(cell.Text, Font, brush, left + 3, top + 3);
                    }
                    left += column.Width;
                }
                //Row end
                graphics.DrawLine(gridPen, 0, top, left, top);
                // The horizontal line at the row's top spans the widths just drawn. left is then
                // reset so the next row starts at x 0.
                left = 0;
                top += rowHeight;
            }
            //Draw last grid markers
            foreach (TableColumn column in VisibleColumns) {
                // left is 0 again here, so a vertical line is drawn at each visible column's left
                // edge, from the header bottom down to the last row's bottom.
                graphics.DrawLine(gridPen, left, headerHeight, left, top);
                left += column.Width;
            }
            brush.Dispose();
            gridPen.Dispose();
            circleBrush.Dispose();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private ObservableList<TableColumn> fixedColumns;
        private ObservableList<TableColumn> columns;
        private ObservableList<TableItem> items;
        private Color gridColor;
        private Color circleColor;
        /// <summary>
        /// Header and row heights are set once in the constructor to 80 and 20. Painting, hit
        /// testing and the vertical bar position all use them.
        /// </summary>
        private int headerHeight;
        private int rowHeight;
    }
}
