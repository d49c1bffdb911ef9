/*
 * Lays out the editor in code: the SQL box and the Run button dock at the top, the status line
 * docks at the bottom, and the grid fills the rest. Run does nothing until Init has supplied a
 * connection string. Each run opens a new connection and loads the reader into a DataTable that
 * the grid shows. The status line then shows a row count, a count of rows changed, or the message
 * of any exception, and an exception also clears the grid.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRABETRO.UI.Controls
{
    /// <summary>
    /// A SQL editor on the program's database: the SQL typed in the box runs with the Run button or F5,
    /// and the rows it returns (or the count of rows it changed, or its error) are shown under it.
    /// </summary>
    public class DrabetroSqlEditor : UserControl
    {
        /// <summary>
        /// AcceptsTab makes Tab indent the SQL instead of moving focus away from the box.
        /// </summary>
        private readonly TextBox _sql = new TextBox { AcceptsReturn = true, AcceptsTab = true, MinHeight = 100, FontFamily = new System.Windows.Media.FontFamily("Consolas"), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly DataGrid _result = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true };
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(2) };
        private string _connectionString;

        public DrabetroSqlEditor()
        {
            Button run = new Button { Content = "Run (F5)", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2) };
            run.Click += (s, e) => Run();

            // Children are added in dock order, and the grid goes last so that DockPanel's default
            // LastChildFill gives it the space that is left.
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_sql, Dock.Top);
            DockPanel.SetDock(run, Dock.Top);
            DockPanel.SetDock(_status, Dock.Bottom);
            panel.Children.Add(_sql);
            panel.Children.Add(run);
            panel.Children.Add(_status);
            panel.Children.Add(_result);
            Content = panel;
        }

        /// <summary>
        /// Points the editor at a database (the session's connection string, as SqlConnection takes it).
        /// </summary>
        public void Init(string connectionString)
        {
            // Clears any message left over from the previous database.
            _connectionString = connectionString;
            _status.Text = string.Empty;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The preview (tunnelling) event reaches this control before the focused text box, so
            // F5 works while typing, and Handled keeps the key from going on to the box.
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.F5)
            {
                Run();
                e.Handled = true;
            }
        }

        private void Run()
        {
            // With text selected only the selection runs, so one statement can be picked out of
            // several in the box.
            string sql = _sql.SelectionLength > 0 ? _sql.SelectedText : _sql.Text;
            if (string.IsNullOrWhiteSpace(sql) || _connectionString == null)
                return;

            try
            {
                // A new connection per run, closed by the using blocks even when the SQL fails.
                using (SqlConnection connection = new SqlConnection(_connectionString))
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    DataTable table = new DataTable();
                    int changed;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Load reads the rows before RecordsAffected is taken.
                        table.Load(reader);
                        changed = reader.RecordsAffected;
                    }
                    _result.ItemsSource = table.DefaultView;
                    // A SELECT has columns, so 12 rows show "12 row(s)". An UPDATE of 3 rows loads
                    // no columns and shows "3 row(s) affected".
                    _status.Text = table.Columns.Count > 0 ? table.Rows.Count + " row(s)" : changed + " row(s) affected";
                }
            }
            catch (Exception ex)
            {
                // The old rows are cleared so they are not shown beside the error.
                _result.ItemsSource = null;
                _status.Text = ex.Message;
            }
        }
    }
}
