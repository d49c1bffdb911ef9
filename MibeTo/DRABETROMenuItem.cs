using System;
using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// A menu item of the program's context menus: made for a security element (its Permissions.WhatID), disabled where
    /// the object is read only; Position is the group of the menu it belongs to.
    /// </summary>
    public class DRABETROMenuItem : MenuItem
    {
        public DRABETROMenuItem()
        {
        }

        /// <summary>
        /// The WhatID goes on the Permissions attached property. A read-only object disables the
        /// item but keeps it shown.
        /// </summary>
        public DRABETROMenuItem(Guid whatID, bool readOnly)
        {
            SetValue(Permissions.WhatIDProperty, whatID);
            IsEnabled = !readOnly;
        }

        public int Position { get; set; }
    }
}
