// Stand-in for 10Tec's iGrid (TenTec.Windows.iGridLib), which no registry here serves. Only the
// members that FileSelector and GridHelpers call, on a Windows Forms ListView in Details view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    #region Enumerations

    /// <summary>How rows can be resized.</summary>
    public enum iGRowResizeMode { None }

    /// <summary>How rows can be selected.</summary>
    public enum iGSelectionMode { MultiExtended }

    /// <summary>How parts of the grid are painted.</summary>
    public enum iGControlPaintAppearance { Flat }

    /// <summary>Alignment of content in a cell or header.</summary>
    public enum iGContentAlignment { TopLeft, MiddleCenter }

    /// <summary>A boolean style value.</summary>
    public enum iGBool { True }

    /// <summary>How a column sorts.</summary>
    public enum iGSortType { None }

    #endregion

    #region Styles

    /// <summary>Style of the cells in a column.</summary>
    public class iGCellStyle
    {
        /// <summary>Creates a style.</summary>
        public iGCellStyle(bool global)
        {
        }

        /// <summary>Alignment of the cell text.</summary>
        public iGContentAlignment TextAlign { get; set; }

        /// <summary>Whether the cells can be edited; the grid never edits.</summary>
        public iGBool ReadOnly { get; set; }
    }

    /// <summary>Style of a column header.</summary>
    public class iGColHdrStyle
    {
        /// <summary>Creates a style.</summary>
        public iGColHdrStyle(bool global)
        {
        }

        /// <summary>Alignment of the header text; a ListView aligns a header as its cells.</summary>
        public iGContentAlignment TextAlign { get; set; }
    }

    /// <summary>Styles given to new columns.</summary>
    public class iGDefaultCol
    {
        /// <summary>Cell style of new columns.</summary>
        public iGCellStyle CellStyle { get; set; }

        /// <summary>Header style of new columns.</summary>
        public iGColHdrStyle ColHdrStyle { get; set; }
    }

    /// <summary>Settings of rows.</summary>
    public class iGDefaultRow
    {
        /// <summary>Height of the rows.</summary>
        public int Height { get; set; }
    }

    /// <summary>The row header; the list shows none.</summary>
    public class iGRowHeader
    {
        /// <summary>Whether it is shown.</summary>
        public bool Visible { get; set; }

        /// <summary>How it is painted.</summary>
        public iGControlPaintAppearance Appearance { get; set; }
    }

    /// <summary>The vertical scroll bar.</summary>
    public class iGScrollBar
    {
        /// <summary>Width of the scroll bar.</summary>
        public int Width
        {
            get { return SystemInformation.VerticalScrollBarWidth; }
        }
    }

    #endregion

    #region Columns

    /// <summary>A column, shown as a ListView column header.</summary>
    public class iGCol
    {
        private int _width;
        private bool _visible = true;

        internal iGCol(ColumnHeader header, iGDefaultCol defaultCol)
        {
            Header = header;
            CellStyle = defaultCol.CellStyle;
            ColHdrStyle = defaultCol.ColHdrStyle;
            _width = header.Width;
        }

        internal ColumnHeader Header { get; private set; }

        /// <summary>Style of the column's cells.</summary>
        public iGCellStyle CellStyle { get; set; }

        /// <summary>Style of the column's header.</summary>
        public iGColHdrStyle ColHdrStyle { get; set; }

        /// <summary>How the column sorts.</summary>
        public iGSortType SortType { get; set; }

        /// <summary>Whether the column can be moved.</summary>
        public bool AllowMoving { get; set; }

        /// <summary>Whether the column can be grouped.</summary>
        public bool AllowGrouping { get; set; }

        /// <summary>Whether the column can be resized.</summary>
        public bool AllowSizing { get; set; }

        /// <summary>Smallest width of the column.</summary>
        public int MinWidth { get; set; }

        /// <summary>Width of the column, at least <see cref="MinWidth"/>.</summary>
        public int Width
        {
            get { return _width; }
            set
            {
                _width = Math.Max(value, MinWidth);
                if (_visible) Header.Width = _width;
            }
        }

        /// <summary>Whether the column is shown; a hidden column takes no width.</summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                Header.Width = _visible ? _width : 0;
            }
        }
    }

    /// <summary>The grid's columns.</summary>
    public class iGColCollection
    {
        private readonly iGrid _grid;
        private readonly List<iGCol> _cols = new List<iGCol>();

        internal iGColCollection(iGrid grid)
        {
            _grid = grid;
        }

        /// <summary>Number of columns.</summary>
        public int Count
        {
            get { return _cols.Count; }
        }

        /// <summary>Gets a column by index.</summary>
        public iGCol this[int index]
        {
            get { return _cols[index]; }
        }

        /// <summary>Adds a column with a key and header text.</summary>
        public iGCol Add(string key, string text)
        {
            var header = _grid.Columns.Add(key, text);
            var col = new iGCol(header, _grid.DefaultCol);
            _cols.Add(col);
            return col;
        }
    }

    #endregion

    #region Rows and cells

    /// <summary>A cell of a row.</summary>
    public class iGCell
    {
        private readonly ListViewItem.ListViewSubItem _subItem;
        private object _value;

        internal iGCell(ListViewItem.ListViewSubItem subItem)
        {
            _subItem = subItem;
        }

        /// <summary>The value shown in the cell.</summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _subItem.Text = value == null ? string.Empty : value.ToString();
            }
        }

        /// <summary>A value kept with the cell and not shown.</summary>
        public object AuxValue { get; set; }
    }

    /// <summary>The cells of a row.</summary>
    public class iGCellCollection
    {
        private readonly List<iGCell> _cells = new List<iGCell>();

        internal iGCellCollection(ListViewItem item, int count)
        {
            _cells.Add(new iGCell(item.SubItems[0]));
            for (int i = 1; i < count; i++)
            {
                _cells.Add(new iGCell(item.SubItems.Add(string.Empty)));
            }
        }

        /// <summary>Gets a cell by column index.</summary>
        public iGCell this[int index]
        {
            get { return _cells[index]; }
        }
    }

    /// <summary>A row, shown as a ListView item.</summary>
    public class iGRow
    {
        internal iGRow(ListViewItem item, int cellCount)
        {
            Item = item;
            item.Tag = this;
            Cells = new iGCellCollection(item, cellCount);
        }

        internal ListViewItem Item { get; private set; }

        /// <summary>The row's cells.</summary>
        public iGCellCollection Cells { get; private set; }

        /// <summary>Whether the row is selected.</summary>
        public bool Selected
        {
            get { return Item.Selected; }
        }
    }

    /// <summary>The grid's rows.</summary>
    public class iGRowCollection : IEnumerable<iGRow>
    {
        private readonly iGrid _grid;

        internal iGRowCollection(iGrid grid)
        {
            _grid = grid;
        }

        /// <summary>Number of rows.</summary>
        public int Count
        {
            get { return _grid.Items.Count; }
        }

        /// <summary>Gets a row by index.</summary>
        public iGRow this[int index]
        {
            get { return (iGRow)_grid.Items[index].Tag; }
        }

        /// <summary>Adds an empty row at the end.</summary>
        public iGRow Add()
        {
            var row = new iGRow(new ListViewItem(), _grid.Cols.Count);
            _grid.Items.Add(row.Item);
            return row;
        }

        /// <summary>Removes the row at the index.</summary>
        public void RemoveAt(int index)
        {
            _grid.Items.RemoveAt(index);
        }

        /// <summary>Removes all rows.</summary>
        public void Clear()
        {
            _grid.Items.Clear();
        }

        /// <summary>Enumerates the rows in order.</summary>
        public IEnumerator<iGRow> GetEnumerator()
        {
            foreach (ListViewItem item in _grid.Items)
            {
                yield return (iGRow)item.Tag;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The selected rows.</summary>
    public class iGSelectedRowsCollection
    {
        private readonly iGrid _grid;

        internal iGSelectedRowsCollection(iGrid grid)
        {
            _grid = grid;
        }

        /// <summary>Number of selected rows.</summary>
        public int Count
        {
            get { return _grid.SelectedItems.Count; }
        }
    }

    #endregion

    #region Events

    /// <summary>Asks for the tooltip text of a cell.</summary>
    public class iGRequestCellToolTipTextEventArgs : EventArgs
    {
        /// <summary>Creates the arguments for a cell.</summary>
        public iGRequestCellToolTipTextEventArgs(int rowIndex, int colIndex)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
        }

        /// <summary>Index of the row.</summary>
        public int RowIndex { get; private set; }

        /// <summary>Index of the column.</summary>
        public int ColIndex { get; private set; }

        /// <summary>The tooltip text; null shows none.</summary>
        public string Text { get; set; }
    }

    #endregion

    /// <summary>
    /// A grid of rows and columns on a ListView in Details view, with full-row, multiple
    /// selection.
    /// </summary>
    public class iGrid : ListView, ISupportInitialize
    {
        private readonly ToolTip _toolTip = new ToolTip { ShowAlways = true };
        private ListViewItem.ListViewSubItem _toolTipCell;

        /// <summary>Creates an empty grid.</summary>
        public iGrid()
        {
            View = View.Details;
            FullRowSelect = true;
            MultiSelect = true;
            HideSelection = false;
            DefaultCol = new iGDefaultCol();
            DefaultRow = new iGDefaultRow();
            RowHeader = new iGRowHeader();
            VScrollBar = new iGScrollBar();
            Cols = new iGColCollection(this);
            Rows = new iGRowCollection(this);
            SelectedRows = new iGSelectedRowsCollection(this);
            SelectedIndexChanged += (sender, args) => OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>Occurs when the selection changes.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Occurs when the mouse rests on a cell, to get its tooltip text.</summary>
        public event EventHandler<iGRequestCellToolTipTextEventArgs> RequestCellToolTipText;

        /// <summary>The columns.</summary>
        public iGColCollection Cols { get; private set; }

        /// <summary>The rows.</summary>
        public iGRowCollection Rows { get; private set; }

        /// <summary>The selected rows.</summary>
        public iGSelectedRowsCollection SelectedRows { get; private set; }

        /// <summary>Styles given to new columns.</summary>
        public iGDefaultCol DefaultCol { get; private set; }

        /// <summary>Settings of rows.</summary>
        public iGDefaultRow DefaultRow { get; private set; }

        /// <summary>The row header.</summary>
        public iGRowHeader RowHeader { get; private set; }

        /// <summary>The vertical scroll bar.</summary>
        public iGScrollBar VScrollBar { get; private set; }

        /// <summary>Whether a click selects the whole row.</summary>
        public bool RowMode
        {
            get { return FullRowSelect; }
            set { FullRowSelect = value; }
        }

        /// <summary>How rows can be resized.</summary>
        public iGRowResizeMode RowResizeMode { get; set; }

        /// <summary>How rows can be selected.</summary>
        public iGSelectionMode SelectionMode
        {
            get { return iGSelectionMode.MultiExtended; }
            set { MultiSelect = value == iGSelectionMode.MultiExtended; }
        }

        /// <summary>Height that fits one line of the grid's font.</summary>
        public int GetPreferredRowHeight(bool includeCellText, bool includeRowText)
        {
            return Font.Height + 4;
        }

        /// <summary>Sizes the shown columns to their headers.</summary>
        public void DoAutoResizeCols()
        {
            for (int i = 0; i < Cols.Count; i++)
            {
                if (Cols[i].Visible) Cols[i].Width = TextRenderer.MeasureText(Cols[i].Header.Text, Font).Width + 16;
            }
        }

        /// <summary>Starts initialization.</summary>
        public void BeginInit()
        {
        }

        /// <summary>Ends initialization.</summary>
        public void EndInit()
        {
        }

        /// <summary>Raises <see cref="SelectionChanged"/>.</summary>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            var handler = SelectionChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>Tab is taken as an input key, so the KeyDown handlers see it.</summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Tab) return true;
            return base.IsInputKey(keyData);
        }

        /// <summary>Shows the tooltip text of the cell under the mouse.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var hit = HitTest(e.Location);
            if (hit.SubItem == _toolTipCell) return;
            _toolTipCell = hit.SubItem;
            string text = null;
            var handler = RequestCellToolTipText;
            if (hit.Item != null && hit.SubItem != null && handler != null)
            {
                var args = new iGRequestCellToolTipTextEventArgs(hit.Item.Index, hit.Item.SubItems.IndexOf(hit.SubItem));
                handler(this, args);
                text = args.Text;
            }
            if (string.IsNullOrEmpty(text))
                _toolTip.Hide(this);
            else
                _toolTip.Show(text, this, e.X, e.Y + Cursor.Size.Height, _toolTip.AutoPopDelay);
        }
    }
}
