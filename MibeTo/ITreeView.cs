/*
 * Tree-view contract: RemoveItem takes a node and new parent; IsValidDropTarget checks a node.
 */
using System.Windows;

namespace MibeTo
{
    public interface ITreeView
    {
        bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent);

        bool IsValidDropTarget(DRABETROTreeViewItem node);
    }
}
