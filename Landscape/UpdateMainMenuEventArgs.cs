/*
 * Event data holding a settable list of tree nodes and nothing else.
 */
using System;
using System.Collections.Generic;

namespace Landscape
{
    public class UpdateMainMenuEventArgs : EventArgs
    {
        public virtual List<Plugin.TreeNode> Nodes { get; set; }
    }

}
