namespace Landscape.Plugin
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// The host (main window) of the plug-ins: its status bar, its document tabs and its tree.
    /// </summary>
    public interface IHost2
    {
        /// <summary>
        /// The text (or panel) shown in the status bar
        /// </summary>
        object Status { get; set; }

        void AddStatus(object newStatus);

        /// <summary>
        /// Whether the user may edit (the documents show their editing parts)
        /// </summary>
        bool IsEditMode { get; }

        /// <summary>
        /// id names the tab; ExistControl, SelectControl and FindControl look it up by the same
        /// Guid. pinned and contextMenu are optional.
        /// </summary>
        void ShowControl(object header, object closeControl, bool closeable, Guid id, Control control, IPlugin plugin, bool pinned = false, ContextMenu contextMenu = null);

        bool ExistControl(Guid id);

        void SelectControl(Guid id);

        IPluginTab FindControl(Guid id);

        void CloseControl(object control);

        /// <summary>
        /// save says whether the current document is saved as it closes.
        /// </summary>
        void CloseCurrentDocument(bool save);

        object GetCurrentDocument(IPlugin plugin);

        IEnumerable<Guid> GetOpenedTabs();

        void Save(List<Guid> ids);

        List<TreeNode> SelectedNodes { get; }

        TreeNode FindNode(Guid id);

        void RefreshTree();

        void UpdateLastEditionTree();

        void DeleteAllSelectedNodes();
    }
}
