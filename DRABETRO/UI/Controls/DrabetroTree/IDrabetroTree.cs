/*
 * A contract shared by the tree and its nodes, so either can accept, add and remove dragged nodes.
 */
using System;

namespace DRABETRO.UI.Controls.DrabetroTree
{
    public interface IDrabetroTree
    {
        Boolean IsValidDropTarget(DrabetroTreeNode node);
        void AddNode(DrabetroTreeNode node);
        void RemoveNode(DrabetroTreeNode node);
    }
}
