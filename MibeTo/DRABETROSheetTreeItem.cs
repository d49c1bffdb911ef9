using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// A row of a DRABETROSheet: a header, a row of cells (RowContainer) and a total cell, with child rows under it.
    /// The root item of a sheet (DRABETROSheet.Sheet) holds the sheet's rows as its children.
    /// </summary>
    public class DRABETROSheetTreeItem : ContentControl
    {
        private readonly DockPanel _line = new DockPanel();
        /// <summary>
        /// Child rows start collapsed until IsExpanded or Expand shows them.
        /// </summary>
        private readonly StackPanel _children = new StackPanel { Margin = new Thickness(10, 0, 0, 0), Visibility = Visibility.Collapsed };
        private ContentControl _header = new ContentControl { MinWidth = 120, VerticalAlignment = VerticalAlignment.Center };
        private bool _isRowReadOnly;

        public DRABETROSheetTreeItem()
        {
            RowContainer = new DRABETROSheetRowContainer();
            Total = new Cell { IsReadOnly = true };
            Children = new ObservableCollection<DRABETROSheetTreeItem>();
            Children.CollectionChanged += Children_CollectionChanged;

            // The header is docked left and the total right, and the cells, added last, fill the
            // middle.
            DockPanel.SetDock(_header, Dock.Left);
            DockPanel.SetDock(Total, Dock.Right);
            _line.Children.Add(_header);
            _line.Children.Add(Total);
            _line.Children.Add(RowContainer);

            StackPanel panel = new StackPanel();
            panel.Children.Add(_line);
            panel.Children.Add(_children);
            Content = panel;
        }

        /// <summary>
        /// The sheet whose root this item is.
        /// </summary>
        internal DRABETROSheet Owner { get; set; }

        /// <summary>
        /// The row this row is a child of.
        /// </summary>
        internal DRABETROSheetTreeItem ParentRow { get; private set; }

        /// <summary>
        /// The header at the left of the row.
        /// </summary>
        public ContentControl Header
        {
            get { return _header; }
            set
            {
                // The old header is removed and the new one is put back at index 0. DockPanel
                // docks children in order, so the header stays at the far left. A null value
                // throws in DockPanel.SetDock.
                _line.Children.Remove(_header);
                _header = value;
                DockPanel.SetDock(_header, Dock.Left);
                _line.Children.Insert(0, _header);
            }
        }

        public DRABETROSheetRowContainer RowContainer { get; private set; }

        /// <summary>
        /// The total cell at the right of the row.
        /// </summary>
        public Cell Total { get; private set; }

        public ObservableCollection<DRABETROSheetTreeItem> Children { get; private set; }

        /// <summary>
        /// The row's cells can't be changed.
        /// </summary>
        public bool IsRowReadOnly
        {
            get { return _isRowReadOnly; }
            set
            {
                _isRowReadOnly = value;
                RowContainer.IsReadOnly = value;
            }
        }

        /// <summary>
        /// This changes only the cells' state and leaves IsRowReadOnly as it was.
        /// </summary>
        public bool IsRowContainerReadOnly
        {
            get { return RowContainer.IsReadOnly; }
            set { RowContainer.IsReadOnly = value; }
        }

        /// <summary>
        /// Shows the child rows under the row.
        /// </summary>
        public bool DisplayChildrenRange
        {
            get { return _children.Visibility == Visibility.Visible; }
            set { _children.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The child rows show under the row.
        /// </summary>
        public bool IsExpanded
        {
            get { return DisplayChildrenRange; }
            set { DisplayChildrenRange = value; }
        }

        /// <summary>
        /// The user may add child rows to the row.
        /// </summary>
        public bool AllowAddChildren { get; set; }

        /// <summary>
        /// Shows the child rows, and with <paramref name="all"/> theirs too.
        /// </summary>
        public void Expand(bool all)
        {
            // With all false, only this level is expanded, and the child rows keep their own
            // state.
            IsExpanded = true;
            if (all)
                foreach (DRABETROSheetTreeItem row in Children)
                    row.Expand(true);
        }

        /// <summary>
        /// Puts the keyboard focus in the cell of the column, its text selected when asked.
        /// </summary>
        public void SetFocus(int column, bool select)
        {
            // A column outside the row's cells is ignored rather than throwing.
            if (column < 0 || column >= RowContainer.Cells.Count)
                return;
            Cell cell = RowContainer.Cells[column];
            cell.SetFocus();
            // The cell may have no text box, and then nothing is selected.
            if (select && cell.TextBoxControl != null)
                cell.TextBoxControl.SelectAll();
        }

        /// <summary>
        /// The context menu that the row's cells take.
        /// </summary>
        public ContextMenu CellContextMenu { get; set; }

        /// <summary>
        /// The question the row answers.
        /// </summary>
        public object Question { get; set; }

        /// <summary>
        /// The section the row belongs to.
        /// </summary>
        public object Section { get; set; }

        /// <summary>
        /// The number of cells of the rows: the sheet's columns, or those of the parent row.
        /// </summary>
        private int Columns
        {
            get
            {
                // The root returns the sheet's column count. Any other row returns its own cell
                // count, so its children get as many cells as it has.
                if (Owner != null)
                    return Owner.Columns;
                return RowContainer.Cells.Count;
            }
        }

        /// <summary>
        /// Inserts a new row at position among the children and returns it.
        /// </summary>
        public DRABETROSheetTreeItem InsertRowInPosition(int position)
        {
            DRABETROSheetTreeItem row = new DRABETROSheetTreeItem();
            // The new row is fully set up before it is inserted, so the collection-changed handler
            // and Arrange see a complete row.
            row.RowContainer.SetColumns(Columns);
            row.CellContextMenu = CellContextMenu;
            // Only the parent's container read-only state is copied, whether it came from
            // IsRowReadOnly or IsRowContainerReadOnly.
            row.IsRowReadOnly = IsRowContainerReadOnly;
            Children.Insert(position, row);
            return row;
        }

        public DRABETROSheetTreeItem InsertChildren()
        {
            return InsertRowInPosition(Children.Count);
        }

        /// <summary>
        /// Inserts a new child row at position; its header shows the row number until the caller gives it another.
        /// </summary>
        public DRABETROSheetTreeItem InsertChildren(int position, byte rowNumber)
        {
            DRABETROSheetTreeItem row = InsertRowInPosition(position);
            // The label is 1-based, so rowNumber 0 shows 1. The byte is promoted to int, so 255
            // shows 256 without wrapping.
            row.Header.Content = rowNumber + 1;
            return row;
        }

        /// <summary>
        /// Builds the row again: the cells follow the number of columns.
        /// </summary>
        public virtual void RebuildControl()
        {
            // A row with no parent, such as the root, is left as it is.
            if (ParentRow != null)
                RowContainer.SetColumns(ParentRow.Columns);
        }

        public virtual void ForceRebuild()
        {
            RebuildControl();
        }

        /// <summary>
        /// Called before the row's template is applied, to choose it.
        /// </summary>
        public virtual void PreviewApplyTemplate()
        {
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            // Overrides run before base.OnInitialized raises the Initialized event.
            PreviewApplyTemplate();
            base.OnInitialized(e);
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added rows learn their parent so that RebuildControl can read the parent's column
            // count.
            if (e.NewItems != null)
                foreach (DRABETROSheetTreeItem row in e.NewItems)
                    row.ParentRow = this;

            // The root of a sheet hands layout to the sheet's Arrange and leaves its own child
            // panel empty, so each row has only one parent panel.
            if (Owner != null)
            {
                Owner.Arrange();
                return;
            }
            // A non-root row rebuilds its whole child panel on any change, keeping the
            // collection's order.
            _children.Children.Clear();
            foreach (DRABETROSheetTreeItem row in Children)
                _children.Children.Add(row);
        }
    }

    /// <summary>
    /// The cells of a row of a DRABETROSheet.
    /// </summary>
    public class DRABETROSheetRowContainer : StackPanel
    {
        private bool _isReadOnly;

        public DRABETROSheetRowContainer()
        {
            Orientation = Orientation.Horizontal;
            Cells = new List<Cell>();
        }

        public List<Cell> Cells { get; private set; }

        /// <summary>
        /// No cell of the row can be changed.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                // Existing cells are updated here, and cells added later get the state in
                // SetColumns.
                foreach (Cell cell in Cells)
                    cell.IsReadOnly = value;
            }
        }

        internal void SetColumns(int columns)
        {
            // Cells leave the list and the panel together from the end, so Cells[i] stays the i-th
            // cell shown.
            while (Cells.Count > columns)
            {
                Children.Remove(Cells[Cells.Count - 1]);
                Cells.RemoveAt(Cells.Count - 1);
            }
            while (Cells.Count < columns)
            {
                // New cells take the row's current read-only state.
                Cell cell = new Cell { IsReadOnly = _isReadOnly };
                Cells.Add(cell);
                Children.Add(cell);
            }
        }
    }
}
