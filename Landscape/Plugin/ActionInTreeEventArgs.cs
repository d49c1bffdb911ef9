namespace Landscape.Plugin
{
    using System;
    using MibeTo;

    /// <summary>
    /// An action on a node of the tree, handed up to the tree and on to the node that owns it.
    /// </summary>
    public class ActionInTreeEventArgs : EventArgs
    {
        private DRABETROTreeViewItem _Item;
        private TreeActionType _Action;

        /// <summary>
        /// Item and action are fixed here; only Tag can be set afterwards.
        /// </summary>
        public ActionInTreeEventArgs(DRABETROTreeViewItem item, TreeActionType action)
        {
            _Item = item;
            _Action = action;
        }

        /// <summary>
        /// These are virtual so a derived argument can report another item or action.
        /// </summary>
        public virtual DRABETROTreeViewItem Item
        {
            get
            {
                return _Item;
            }
        }

        public virtual TreeActionType Action
        {
            get
            {
                return _Action;
            }
        }

        /// <summary>
        /// What the action works on, e.g. the path of the file to import
        /// </summary>
        public Object Tag { get; set; }
    }
}
