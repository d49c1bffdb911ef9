using System;
using System.Windows;
using Landscape.Data;
using MibeTo;

namespace Landscape
{
    /// <summary>
    /// A menu item that a permission (its what ID) guards: read-only disables it, hidden hides it.
    /// </summary>
    public class SecuredMenuItem : DRABETROMenuItem
    {
        /// <summary>
        /// Only a true answer makes the item read-only. Permissions are read once, when the item is
        /// made.
        /// </summary>
        public SecuredMenuItem(Guid whatID)
            : base(whatID, Connection.CurrentUser.IsReadOnly(whatID) == true)
        {
            WhatID = whatID;
        }

        public Guid WhatID { get; private set; }

        /// <summary>
        /// The visibility the current user's permissions give the item when nothing else hides it.
        /// </summary>
        public Visibility DefaultVisibility
        {
            // Unlike read-only, this is asked again on every get. Only a true answer hides the
            // item.
            get { return Connection.CurrentUser.IsHidden(WhatID) == true ? Visibility.Collapsed : Visibility.Visible; }
        }
    }
}
