/*
 * Shows a SQL editor inside a themed window. Callers construct it, then pass a connection string
 * to Init, which forwards it unchanged to the editor.
 */
using System.Windows;
using Theme.Controls;
using System.Windows.Interop;
using LandscapeHelper;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for DrabetroSqlEditorWindow.xaml
    /// </summary>
    public partial class DrabetroSqlEditorWindow : RootWindow
    {
        public DrabetroSqlEditorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call only after construction, because PART_SqlEditor is assigned by InitializeComponent.
        /// </summary>
        public void Init(string connectionString)
        {
            PART_SqlEditor.Init(connectionString);
        }
    }
}
