/*
 * Builds a bindable view of one security role as a collection of per-user entries, with one entry
 * for each user in the manager's data context except two excluded admin names. An entry is visible
 * when the user has a UserRole row for this role, or for every user when the role is the "All
 * Users" role. The constructor subscribes to the role's PropertyChanged so RoleName follows
 * renames. DeleteMe removes the role from the database and then from its RolesManager. Each
 * property setter returns early on an equal value; otherwise it stores the value and calls
 * OnChange with its Props id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class RoleData : ThreadSafeCollection<UserData>
    {
        #region constructors
        
        /// <summary>
        /// Per-instance lock held only by DeleteMe, so the delete, submit and removal from the
        /// manager run as one block for this role.
        /// </summary>
        private object myLock = new object();
        
        public RoleData(RolesManager manager, Role role, ILightBindingSource parent)
            :base(parent, (int)Props.MySelf)
        {
            Manager = manager;
            Role = role;
            IsVisible = true;
            RoleName = role.rName;
            // The "All Users" role, matched case-insensitively, never gets CanBeDeleted, so it
            // stays at its default of false.
            if (!string.Equals(role.rName, RolesManager.VirtualRole, StringComparison.InvariantCultureIgnoreCase))
            {
                // A null rIsDeletable counts as deletable, and only an explicit false blocks it:
                // for example, rIsDeletable = false leaves CanBeDeleted false.
                if (!role.rIsDeletable.HasValue || role.rIsDeletable.Value)
                    CanBeDeleted = true;
            }

            //Prepopulate the user list
            foreach (User ur in manager.Context.Users.OrderBy(u => u.uName))
            {
                if (!IsDRABETROAdmin(ur))
                {
                    var ud = new UserData(this, ur);
                    // A user is shown when any of the role's UserRole rows has that user's ID; for
                    // the "All Users" role every listed user is shown regardless of rows.
                    if (role.UserRoles.Where(u => u.urUserID == ur.uID).Any() || string.Equals(role.rName, RolesManager.VirtualRole, StringComparison.InvariantCultureIgnoreCase))
                        ud.IsVisible = true;
                    else ud.IsVisible = false;
                    Add(ud);
                }
            }

            // Keeps RoleName in step with the underlying Role when its rName changes.
            role.PropertyChanged += new PropertyChangedEventHandler(role_PropertyChanged);
        }
        #endregion

        #region properties

        [PropID((int)Props.RoleName)]
        public string RoleName
        {
            get { return _RoleName; }
            set { if (_RoleName == value) return; _RoleName = value; OnChange((int)Props.RoleName, value); }
        }
        private string _RoleName;

        [PropID((int)Props.Manager)]
        public RolesManager Manager
        {
            get { return _Manager; }
            set { if (_Manager == value) return; _Manager = value; OnChange((int)Props.Manager, value); }
        }
        private RolesManager _Manager;

        [PropID((int)Props.Role)]
        public Role Role
        {
            get { return _Role; }
            set { if (_Role == value) return; _Role = value; OnChange((int)Props.Role, value); }
        }
        private Role _Role;

        [PropID((int)Props.IsVisible)]
        public bool IsVisible
        {
            get { return _IsVisible; }
            set { if (_IsVisible == value) return; _IsVisible = value; OnChange((int)Props.IsVisible, value); }
        }
        private bool _IsVisible;

        [PropID((int)Props.CanBeDeleted)]
        public bool CanBeDeleted
        {
            get { return _CanBeDeleted; }
            set { if (_CanBeDeleted == value) return; _CanBeDeleted = value; OnChange((int)Props.CanBeDeleted, value); }
        }
        private bool _CanBeDeleted;
        #endregion
        #region methods
        
        /// <summary>
        /// Compares the user name case-insensitively against two fixed names; a null user is not
        /// excluded.
        /// </summary>
        private bool IsDRABETROAdmin(User user)
        {
            if (user == null) return false;
            return string.Equals(user.uName, "sdsadmin", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(user.uName, "drabetro admin", StringComparison.InvariantCultureIgnoreCase);
        }
        public override string ToString()
        {
            return Role.rName;
        }

        /// <summary>
        /// Returns without change when there is no Role or when rIsDeletable is explicitly false;
        /// the role name itself is not checked here.
        /// </summary>
        public void DeleteMe()
        {
            if (Role == null) return;
            if (Role.rIsDeletable.HasValue && !Role.rIsDeletable.Value) return;
            lock (myLock)
            {
                // The deletion is submitted before the entry is removed from the manager, so the
                // entry only leaves the list after the submit call returns.
                Role.DeleteOnSubmit(Manager.Context);
                Connection.SubmitChanges(Manager.Context, false);
                Manager.Remove(this);
            }
        }
        #endregion

        private void role_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an rName change is copied; the sender is cast to Role, so the handler relies on
            // being attached to Role instances.
            if (e.PropertyName == "rName") RoleName = (sender as Role).rName;
        }

        /// <summary>
        /// Ids passed to the base constructor, to OnChange and to the PropID attributes.
        /// </summary>
        public enum Props
        {
            MySelf = 234756278,
            Manager = 234756279,
            Role = 234756280,
            IsVisible = 234756281,
            CanBeDeleted = 234756282,
            RoleName = 234756283,
        }
    }
}
