using System.Windows.Controls;
using DRABETRO.UI.Controls;
using System;
using System.Collections;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DataGrid = System.Windows.Controls.DataGrid;
 
namespace DRABETRO.UI.Controls
{
    /// <summary>
    /// Container class for the DRABETRO style datagrid.
    /// </summary>
    public class DrabetroDataGrid : DataGrid
    {
        /// <summary>
        /// Users may only resize and sort columns. Columns are never generated automatically;
        /// Rebuild makes them.
        /// </summary>
        public DrabetroDataGrid()
        {
            CanUserReorderColumns = false;
            CanUserDeleteRows = false;
            CanSelectMultipleItems = false;
            CanUserAddRows = false;
            CanUserResizeColumns = true;
            CanUserResizeRows = false;
            CanUserSortColumns = true;
            AutoGenerateColumns = false;
        }
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // The base handles the change first; the columns are then rebuilt from scratch for the
            // new source.
            Rebuild();
        }
        /// <summary>
        /// After grid Loaded event is postponed to be executed later (to allow UI transition),
        /// everything that happens on SelectAll button, happen after grid "Loaded" event.
        /// It is disabled to take away user option to Select All. Resorted to visual tree searches...
        /// to obtain the SelectAll button.
        /// </summary>
        private void DeactivateSelectAllButton()
        {
            DrabetroDataGrid dataGrid = this;
            // Before the template is applied there are no visual children, and nothing is
            // disabled. The casts below follow the default template path Border > ScrollViewer >
            // Grid > Button. If a different element is first at any level, the cast throws.
            if (VisualTreeHelper.GetChildrenCount(dataGrid) == 0)
            {
                return;
            }
            // Border is [0]
            Border border = (Border)VisualTreeHelper.GetChild(dataGrid, 0);
            if (border == null || VisualTreeHelper.GetChildrenCount(border) == 0)
            {
                return;
            }
            // Scroll viewer is [0] for Border
            ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
            if (scrollViewer == null || VisualTreeHelper.GetChildrenCount(scrollViewer) == 0)
            {
                return;
            }
            // Grid for all content is [0] for scroll viewer
            Grid grid = (Grid)VisualTreeHelper.GetChild(scrollViewer, 0);
            if (grid == null || VisualTreeHelper.GetChildrenCount(grid) == 0)
            {
                return;
            }
            // Button is [0]  for grid...
            Button button = (Button)VisualTreeHelper.GetChild(grid, 0);
            if (button != null)
            {
                button.IsEnabled = false;
            }
        }
        private void Rebuild()
        {
            // Columns are cleared first, so a null source leaves an empty grid.
            Columns.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            // Only a DataView source is supported. Any other non-null source throws after the
            // columns have been cleared.
            if (ItemsSource is DataView)
            {
                foreach (DataColumn dataColumn in (ItemsSource as DataView).Table.Columns)
                {
                    // Each table column becomes one delayed text column, 150 wide and resizable
                    // between 100 and 200.
                    var col = new DelayedDataGridTextColumn
                    {
                        MinWidth = 100,
                        MaxWidth = 200,
                        Width = 150,
                        HeaderToDisplay = dataColumn.ColumnName
                    };
                    Columns.Add(col);
                    col.Header = dataColumn.ColumnName;
                    // The path is the column name, so each row view cell shows that column's
                    // value.
                    col.Binding = new Binding()
                    {
                        Path = new PropertyPath(dataColumn.ColumnName)
                    };
                }
            }
            else
            {
                throw new NotImplementedException();
            }

            // This runs after the columns are rebuilt. It does nothing if the template has not
            // been applied yet.
            DeactivateSelectAllButton();
        }
    }
}
