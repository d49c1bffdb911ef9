/*
 * Shows the folders and files under InitialDirectory as a tree, or the ready drives when
 * InitialDirectory is unset or is not an existing folder, and reports a selected file's path
 * through SelectedItemChanged. Fill rebuilds the top level whenever InitialDirectory changes. Each
 * folder item carries a null placeholder child so that it shows an expander, and its first
 * expansion replaces that placeholder with the real entries through AddChildren. Every item's Tag
 * holds its full path: ExpandFolder matches these paths to open folders level by level, and Choose
 * checks them so that only files raise the event.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// A file chooser: the folders and files under InitialDirectory (or the drives) as a tree whose folders load when
    /// they open. Selecting a file raises SelectedItemChanged with its path.
    /// </summary>
    public class DRABETROOpenFile : UserControl
    {
        /// <summary>
        /// Any change clears the whole tree, so expanded and selected items are lost.
        /// </summary>
        public static readonly DependencyProperty InitialDirectoryProperty = DependencyProperty.Register("InitialDirectory", typeof(string), typeof(DRABETROOpenFile),
            new PropertyMetadata(null, (d, e) => ((DRABETROOpenFile)d).Fill()));

        private readonly TreeView _tree = new TreeView();

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public DRABETROOpenFile()
        {
            _tree.SelectedItemChanged += (s, e) => Choose();
            Content = _tree;
            Fill();
        }

        public string InitialDirectory
        {
            get { return (string)GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }

        /// <summary>
        /// Opens the folders down to path and, if select, selects its item.
        /// </summary>
        public void ExpandFolder(string path, bool select)
        {
            if (string.IsNullOrEmpty(path))
                return;
            // Trailing separators are trimmed on both sides so that "C:\Data\" and "C:\Data"
            // compare equal. For C:\Data\a.txt, the drive item C:\ (trimmed to C:) matches by
            // prefix and is expanded, then C:\Data matches the same way, and then a.txt matches
            // exactly and is selected.
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            ItemsControl level = _tree;
            while (level != null)
            {
                TreeViewItem next = level.Items.OfType<TreeViewItem>().FirstOrDefault(i =>
                {
                    string p = ((string)i.Tag).TrimEnd(Path.DirectorySeparatorChar);
                    return string.Equals(p, full, StringComparison.OrdinalIgnoreCase) || full.StartsWith(p + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
                });
                if (next == null)
                    return;
                if (string.Equals(((string)next.Tag).TrimEnd(Path.DirectorySeparatorChar), full, StringComparison.OrdinalIgnoreCase))
                {
                    next.IsExpanded = true;
                    if (select)
                        next.IsSelected = true;
                    return;
                }
                // Expanding runs the item's Expanded handler, which loads its children, so the
                // next pass of the loop has items to search.
                next.IsExpanded = true;
                level = next;
            }
        }

        private void Fill()
        {
            _tree.Items.Clear();
            string root = InitialDirectory;
            if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
                AddChildren(_tree, root);
            else
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
                    _tree.Items.Add(CreateItem(drive.RootDirectory.FullName, drive.Name, true));
        }

        private static TreeViewItem CreateItem(string path, string name, bool folder)
        {
            TreeViewItem item = new TreeViewItem { Header = name, Tag = path };
            if (folder)
            {
                // The placeholder gives a folder an expander before its contents are read.
                item.Items.Add(null);
                item.Expanded += (s, e) =>
                {
                    // Only the first expansion finds the lone placeholder and loads the folder.
                    // Later expansions keep the items already loaded.
                    if (item.Items.Count == 1 && item.Items[0] == null)
                    {
                        item.Items.Clear();
                        AddChildren(item, path);
                    }
                };
            }
            return item;
        }

        private static void AddChildren(ItemsControl parent, string folder)
        {
            try
            {
                // Folders come first and then files, each group sorted by full path.
                foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d))
                    parent.Items.Add(CreateItem(dir, Path.GetFileName(dir), true));
                foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
                    parent.Items.Add(CreateItem(file, Path.GetFileName(file), false));
            }
            catch (UnauthorizedAccessException)
            {
                // a folder that can't be read shows no children
            }
            catch (IOException)
            {
                // nor one that has gone
            }
        }

        private void Choose()
        {
            TreeViewItem item = _tree.SelectedItem as TreeViewItem;
            // Folder items also carry paths, so the File.Exists check keeps folder selections from
            // raising the event.
            if (item != null && File.Exists((string)item.Tag))
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs((string)item.Tag));
        }
    }
}
