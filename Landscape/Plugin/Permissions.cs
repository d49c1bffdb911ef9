namespace Landscape.Plugin
{
    using MibeTo;
    using Landscape.Data;
    using System;
    using System.Linq.Expressions;
    using LandscapeHelper;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Text;
    using System.Data.Linq;
    using System.Linq;
    using SelleRia;
    using Images;
    using System.Collections.Generic;

    /// <summary>
    /// Builds the admin-only Permissions entry of a context menu, and reads and writes the
    /// Securities rows that make an element read-only or hidden for a user. No row means full
    /// access.
    /// </summary>
    public static class Permissions
    {
        private const string _PERMISSIONS_MENU_NAME = "PART_PermissionsMenu";

        /// <summary>
        /// Adds the permissions context menu to the right-click context menu
        /// </summary>
        public static void AddPermissionsContextMenu(object originalSource)
        {
            // Check there is an object
            // If no object then there is nothing to add the menu to
            if (!(originalSource is DependencyObject)) return;

            // Get the parentObject with the Permission - left click so can be clicked from anywhere
            object parentObject = GetParentPermission(originalSource);

            // Only an element that carries a WhatID itself, or has an ancestor that does, gets the
            // menu; otherwise GetParentPermission returns null.
            if(parentObject is DependencyObject)
            {
                // Get WhatID and the Owner of the image - to pass to the permissions when applying
                var what = (Guid?)(parentObject as DependencyObject).GetValue(MibeTo.Permissions.WhatIDProperty);
                // Only apply the permission on a scrolling image
                if (what == null) return;
                var oriParent = (parentObject as DependencyObject).GetValue(MibeTo.Permissions.OriginalElementProperty);

                // Get the duppet!
                var ctxMenu = MenuHelper.GetContextMenu(originalSource);
                if (ctxMenu == null) return;

                // Remove any left over ones...
                DeletePermissionsMenuItem(ctxMenu);

                // no point continue if the menu can't be changed
                // or the user is hidden from
                // or the user is read only
                if (Connection.CurrentUser.IsReadOnly(new Guid("55AF7392-2A80-432B-B40B-7341E71C5024")).GetValueOrDefault()) return;
                // Null answers count as false. Each return here comes after the stale entry was
                // removed, so the menu is left with no Permissions entry.
                if (Connection.CurrentUser.IsHidden(new Guid("55AF7392-2A80-432B-B40B-7341E71C5024")).GetValueOrDefault()) return;
                if (Connection.CurrentUser.ForceReadOnly) return;

                // Only add the Permissions menu if the currently logged in user is an admin
                if (Connection.CurrentUser.IsAdmin)
                {
                    // There are two items: the header entry named PART_PermissionsMenu, and a
                    // sub-item whose header is the grid. The grid is handed pMenu to reach its
                    // menu.
                    var pMenu = new PermissionMenuItem(false)
                    {
                        FontSize = 10,
                        Name = _PERMISSIONS_MENU_NAME,
                        Header = International.LocalisedWithComment("Permissions", "Main Menu"),
                    };

                    var pmi = new PermissionMenuItem(true) // Override the template - so we dont get the highlight background
                    {
                        FontSize = 10,
                        Header = new PermissionsGrid()
                        {
                            Info = new PermissionRoles(what.Value, parentObject as FrameworkElement, null, Connection.Context),
                            Menu = pMenu,
                        },
                    };

                    pMenu.Items.Add(pmi);
                    ctxMenu.Items.Add(pMenu);
                }

                // This is subscribed on every opening that gets this far, admin or not, so the
                // entry is removed when the menu closes.
                ctxMenu.Closed += ctxMenu_Closed;
            }
        }

        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;

        /// <summary>
        /// One builder per thread is reused by SavePermissionsFor, so each caller must Clear it
        /// before use.
        /// </summary>
        private static StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null) // only the first time for this thread
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }

                return _threadSafeStringBuilder;
            }
        }

        /// <summary>
        /// Returns the first parent with the Permissions WhatID attached to it
        /// </summary>
        private static object GetParentPermission(object child)
        {
            // End of the recursion
            if (child == null) return child;

            // See if this element has the Permission.WhatID - yes, then we have found our child parent
            if (child is DependencyObject)
            {
                // is Guid? is true only for a non-null Guid, so elements with no WhatID are passed
                // over.
                if ((child as DependencyObject).GetValue(MibeTo.Permissions.WhatIDProperty) is Guid?)
                    return child;
            }

            // Else there is no Permission on this element (or no DependencyProperty - wasnt DpObj)
            // Run up the tree
            return GetParentPermission(VisualTreeHelperEx.GetParent(child as FrameworkElement));
        }

        /// <summary>
        /// Loops down the Visual Element Tree Pre-Order setting the Permissions to read-only/
        /// </summary>
        private static void SetChildrenPermission(Guid whoID, PermissionType type, DependencyObject parent, DependencyObject oriParent)
        {
            // Pre-order: an element's own WhatID is applied before its visual children, and
            // oriParent stays the starting element throughout.
            if (parent == null) return;

            // Apply the change
            var whatID = (Guid?)parent.GetValue(MibeTo.Permissions.WhatIDProperty);
            if (whatID != null)
                ApplySecurity(whatID.Value, whoID, type, parent, oriParent);
            
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                SetChildrenPermission(whoID, type, VisualTreeHelper.GetChild(parent, i), oriParent);
            }
        }

        /// <summary>
        /// Applies the DBContext permissions to the database and sets the elements permission property
        /// The 'child' is the element with the WhatID and the 'parent' is the element with the 
        /// original parent for the OrigianlParentContextProperty
        /// </summary>
        private static void ApplySecurity(Guid whatID, Guid whoID, PermissionType type, DependencyObject child, DependencyObject parent)
        {
            // Editable deletes the user's rows for the element, since no row means full access.
            // ReadOnly and Hidden reuse the first row or create one, then set the two flags as
            // opposites (1 and 0).
            switch (type)
            {
                case PermissionType.Editable:
                    foreach (var item in Connection.Context.Securities[whatID][whoID].Items)
                        item.DeleteOnSubmit(Connection.Context);

                    // No point waiting for the timer - the user will do it before a restart
                    Connection.SubmitChanges(Connection.Context);
                    child.SetValue(MibeTo.Permissions.OriginalElementProperty, null);
                    break;

                case PermissionType.ReadOnly:
                    Security rself = Connection.Context.Securities[whatID][whoID].FirstItem() ?? Security.Create(whoID, whatID, Connection.Context);
                    rself.sReadOnly = 1;
                    rself.sHidden = 0;
                    Connection.SubmitChanges(Connection.Context,true);
                    child.SetValue(MibeTo.Permissions.OriginalElementProperty, parent);
                    break;

                case PermissionType.Hidden:
                    Security hself = Connection.Context.Securities[whatID][whoID].FirstItem() ?? Security.Create(whoID, whatID, Connection.Context);
                    hself.sReadOnly = 0;
                    hself.sHidden = 1;
                    Connection.SubmitChanges(Connection.Context,true);
                    child.SetValue(MibeTo.Permissions.OriginalElementProperty,parent);
                    break;
            }
        }

        private static void ctxMenu_Closed(object sender, RoutedEventArgs e)
        {
            DeletePermissionsMenuItem(sender as ContextMenu);
        }

        /// <summary>
        /// After the context menu appears or is closed the menu is no longer needed (e.g. the parent
        /// may change when rebinding datarows
        /// </summary>
        private static void DeletePermissionsMenuItem(ContextMenu ctxMenu)
        {
            // Only the first PermissionMenuItem at the top level is removed; that is the single
            // entry added on opening.
            if (ctxMenu == null) return;
            MenuItem toRemove = null;
            foreach (var item in ctxMenu.Items)
            {
                if (item is PermissionMenuItem)
                {
                    toRemove = item as MenuItem;
                    break;
                }
            }

            ctxMenu.Items.Remove(toRemove);
        }

        public static void SetSecurityToChildren(Guid whoID, PermissionType type, DependencyObject parent)
        {
            SetChildrenPermission(whoID, type, parent, parent);
        }

        public static bool CanLock(DependencyObject This, Guid whoID)
        {
            // An element without a WhatID can never be locked.
            var whatID = (Guid?)This.GetValue(MibeTo.Permissions.WhatIDProperty);
            // not a permissions thingo...
            if (whatID == null) return false;

            return IsFullAccess(whatID.Value, whoID);
        }

        /// <summary>
        /// Returns true if the given element ID is not hidden,
        /// or if the current user is admin, otherwise returns false
        /// </summary>
        public static bool IsVisible(Guid whatID, Guid whoID)
        {
            // Dont actually apply the permissions to the current user (an admin)
			if (Connection.CurrentUser.uID == whoID && Connection.CurrentUser.IsAdmin)
				return true;

            // apply?
            var security = Connection.Context.Securities.SingleEntity(se => se.sWhatID == whatID && se.sWhoID == whoID);

            // sHidden is a byte and Convert.ToByte(true) is 1. No row, or any value but 1, counts
            // as visible.
            return !(security != null && security.sHidden == Convert.ToByte(true));
        }

        /// <summary>
        /// Returns true if the whatID element can be edited
        /// </summary>
        public static bool IsEditable(Guid whatID, Guid whoID)
        {
            // Dont actually apply the permissions to the current user (an admin)
			if (Connection.CurrentUser.uID == whoID && Connection.CurrentUser.IsAdmin)
				return true;

            // apply?
            var security = Connection.Context.Securities.SingleEntity(se => se.sWhatID == whatID && se.sWhoID == whoID);

            // Same rule for sReadOnly: only a row holding 1 makes the element read-only.
            return !(security != null && security.sReadOnly == Convert.ToByte(true));
        }

        /// <summary>
        /// A null whoID means the current user; otherwise whoID must name an existing user. Admins
        /// pass, hidden means no access, and anything else has access unless it is read-only. Null
        /// answers count as neither hidden nor read-only.
        /// </summary>
        public static bool IsFullAccess(Guid whatID, Guid? whoID)
        {
            // the current user is an admin - no restrictions
            if (Connection.CurrentUser.uID == whoID && Connection.CurrentUser.IsAdmin)
                return true;

            var user = (whoID == null) ?
                Connection.CurrentUser : 
                Helper.GetFirst(Connection.Context.Users.Filter<User>(u => u.uID == whoID.Value));

            // The user is an Admin
            if (user.IsAdmin) return true;

            // If it is hidden, the user cannot do anything
            if (user.IsHidden(whatID)??false) return false;

            // if it is not read only - then allow the user
            return !(user.IsReadOnly(whatID) ?? false);
        }

        private static Guid? unlock_other_id = null;
        private const string UNLOCK_OTHER = "Unlock Other";

        /// <summary>
        /// Looked up by name once and then cached. While no element has that name nothing is
        /// cached, Guid.Empty is returned, and the lookup runs again on the next call.
        /// </summary>
        private static Guid UnlockOther_ID
        {
            get
            {
                // This is nasty global context stuff
                if (unlock_other_id == null)
                {
                    // SingleOrDefault throws if two elements share the name.
                    var el = LandscapeDBDataContext.Default.SecurityElements.SingleOrDefault(se => se.seName == UNLOCK_OTHER);
                    if (el != null) unlock_other_id = el.seID;
                }

                return unlock_other_id ?? Guid.Empty;
            }
            set { unlock_other_id = value; }
        }

        public static bool CanUnlockOther(Guid? whoID)
        {
            return IsFullAccess(UnlockOther_ID, whoID);
        }

        /// <summary>
        /// Collects the statements for the whole menu tree and runs them as one command; nothing
        /// runs if no item carries a WhatID.
        /// </summary>
        public static void SavePermissionsFor(ContextMenu menu)
        {
            var sb = threadSafeStringBuilder;
            sb.Clear();

            foreach (var i in menu.Items)
            {
                SavePermissionsFor(i as MenuItem, sb);
            }

            if (sb.Length > 0)
                Connection.Context.ExecuteCommand(sb.ToString());
        }

        private static void SavePermissionsFor(MenuItem item, StringBuilder sb)
        {
            if (item == null) return;
            var id = item.GetValue(MibeTo.Permissions.WhatIDProperty);
            if (id != null)
            {
                if(id is Guid || id is Guid?)
                {
                    var displayName = item.GetValue(MibeTo.Permissions.DisplayNameProperty);
                    // Single quotes are doubled so the name stays inside its SQL string literal.
                    var safeDisplayName = displayName == null ? null : displayName.ToString().Replace("'", "''");

                    // Inserts only elements that are missing, so saving the same menu twice adds
                    // no duplicates. New rows get 2 for both seReadOnly and seHidden.
                    sb.Append(String.Format(@"
If not exists(Select * from SecurityElements where seID='{0}')
    Insert  into    SecurityElements (seID, seName, seParentID, seContextHelp, seType, seReadOnly, seHidden)
    Values ('{0}', '{1}', null, null, null, 2, 2)
    
", id, safeDisplayName));
                }
            }

            // Recurses into sub-items whether or not this item had an id; children that are not
            // MenuItems stop at the null check.
            foreach (var i in item.Items)
            {
                SavePermissionsFor(i as MenuItem, sb);
            }
        }


    }
}
