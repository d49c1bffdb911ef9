using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// The spreadsheet of the ProVal sections: rows (DRABETROSheetTreeItem, each with a header, a row of cells and a
    /// total cell) under a line of column headers. TopFrozenRows and BottomFrozenRows stay in view while the rows between scroll.
    /// </summary>
    public class DRABETROSheet : UserControl
    {
        public static readonly DependencyProperty TotalColumnHeaderTextProperty = DependencyProperty.Register("TotalColumnHeaderText", typeof(string), typeof(DRABETROSheet),
            new PropertyMetadata("Total", (d, e) => ((DRABETROSheet)d)._totalHeader.Content = e.NewValue));

        private readonly StackPanel _columnHeaders = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ContentControl _totalHeader = new ContentControl();
        private readonly StackPanel _top = new StackPanel();
        private readonly StackPanel _middle = new StackPanel();
        private readonly StackPanel _bottom = new StackPanel();
        private readonly List<ContentControl> _columnElements = new List<ContentControl>();
        private int _columns;
        private int _topFrozenRows;
        private int _bottomFrozenRows;

        public DRABETROSheet()
        {
            // With Owner set, the root's collection changes call Arrange instead of filling the
            // root's own child panel.
            Sheet = new DRABETROSheetTreeItem { Owner = this };
            // The change callback doesn't run for the default "Total", so the initial text is set
            // here.
            _totalHeader.Content = TotalColumnHeaderText;

            DockPanel headers = new DockPanel();
            // The total header is docked right before the column headers are added, so the column
            // headers fill the remaining width.
            DockPanel.SetDock(_totalHeader, Dock.Right);
            headers.Children.Add(_totalHeader);
            headers.Children.Add(_columnHeaders);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(headers, Dock.Top);
            DockPanel.SetDock(_top, Dock.Top);
            DockPanel.SetDock(_bottom, Dock.Bottom);
            panel.Children.Add(headers);
            panel.Children.Add(_top);
            panel.Children.Add(_bottom);
            // Added last, the scroller fills the space between the top and bottom frozen rows.
            panel.Children.Add(new ScrollViewer { Content = _middle, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
        }

        /// <summary>
        /// The root of the rows: its children are the rows of the sheet.
        /// </summary>
        public DRABETROSheetTreeItem Sheet { get; private set; }

        public string TotalColumnHeaderText
        {
            get { return (string)GetValue(TotalColumnHeaderTextProperty); }
            set { SetValue(TotalColumnHeaderTextProperty, value); }
        }

        /// <summary>
        /// The number of rows; setting fewer removes the last ones, setting more adds empty ones.
        /// </summary>
        public int Rows
        {
            get { return Sheet.Children.Count; }
            set
            {
                // Rows are removed from the end. New rows go at the end and take the current
                // column count.
                while (Sheet.Children.Count > value)
                    Sheet.Children.RemoveAt(Sheet.Children.Count - 1);
                while (Sheet.Children.Count < value)
                    Sheet.InsertRowInPosition(Sheet.Children.Count);
            }
        }

        /// <summary>
        /// The number of columns of cells of each row.
        /// </summary>
        public int Columns
        {
            get { return _columns; }
            set
            {
                // _columns is stored first, because rows inserted later read it through the root's
                // Columns.
                _columns = value;
                while (_columnElements.Count > value)
                {
                    _columnHeaders.Children.Remove(_columnElements[_columnElements.Count - 1]);
                    _columnElements.RemoveAt(_columnElements.Count - 1);
                }
                while (_columnElements.Count < value)
                {
                    ContentControl header = new ContentControl { Width = Cell.DefaultWidth };
                    _columnElements.Add(header);
                    _columnHeaders.Children.Add(header);
                }
                // Only the top-level rows are resized here.
                foreach (DRABETROSheetTreeItem row in Sheet.Children)
                    row.RowContainer.SetColumns(value);
            }
        }

        public int TopFrozenRows
        {
            get { return _topFrozenRows; }
            // Changing a frozen count rearranges the rows immediately.
            set { _topFrozenRows = value; Arrange(); }
        }

        public int BottomFrozenRows
        {
            get { return _bottomFrozenRows; }
            set { _bottomFrozenRows = value; Arrange(); }
        }

        /// <summary>
        /// The header of a column, to put its title in.
        /// </summary>
        public ContentControl GetColumnElement(int column)
        {
            // A column outside 0 to Columns - 1 throws ArgumentOutOfRangeException.
            return _columnElements[column];
        }

        /// <summary>
        /// Places the rows: the first TopFrozenRows on top, the last BottomFrozenRows at the bottom, the others in the scrolled part.
        /// </summary>
        internal void Arrange()
        {
            // All three panels are emptied first so each row is detached before being added to its
            // new panel.
            _top.Children.Clear();
            _middle.Children.Clear();
            _bottom.Children.Clear();
            ObservableCollection<DRABETROSheetTreeItem> rows = Sheet.Children;
            for (int i = 0; i < rows.Count; i++)
            {
                // The top rows take priority when the frozen counts overlap. For example, 5 rows
                // with 2 top and 2 bottom give rows 0-1 on top, row 2 scrolled, and 3-4 at the
                // bottom. With 4 top and 3 bottom, rows 0-3 go on top and only row 4 goes to the
                // bottom.
                if (i < _topFrozenRows)
                    _top.Children.Add(rows[i]);
                else if (i >= rows.Count - _bottomFrozenRows)
                    _bottom.Children.Add(rows[i]);
                else
                    _middle.Children.Add(rows[i]);
            }
        }
    }
}
