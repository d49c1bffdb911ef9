/*
 * Represents one user inside one RoleData. It holds the user's roles in a user-specific order,
 * plus sites and products, as bindable collections whose IsVisible flags come from the manager's
 * link rows. Initialise fills three static dictionaries shared by every instance, grouping link
 * rows by role for users and by user for sites and products. It reads them, together with the
 * manager's role, site and product lists, to build the collections. Setting IsVisible adds or
 * removes this user's UserRole row for the owning role and mirrors the flag onto matching role
 * entries of the same user in every RoleData. LogonName and UserName check their input, then write
 * to the User and submit. DeleteMe removes the user from the database, from visible role lists and
 * from license user lists.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Windows;
using SelleRia;
using LandscapeHelper;
using LandscapeHelper.International;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class UserData : LightBindingSource
    {
        #region constructor

        /// <summary>
        /// Per-instance lock taken by the constructor's insert, Initialise, IsVisibleChanged and
        /// DeleteMe.
        /// </summary>
        private object myLock = new object();

        /// <summary>
        /// With addUserRole true, a UserRole row is created and submitted before Initialise runs.
        /// _UserRoles is cleared so that Initialise rebuilds it from the manager's UserRoles list.
        /// </summary>
        public UserData(RoleData role, User user, bool addUserRole)
        {
            lock (myLock)
            {
                //Add to database
                if (addUserRole)
                {
                    UserRole.Create(user, role.Role, role.Manager.Context);
                    Connection.SubmitChanges(role.Manager.Context, true);

                    //Changes need to be applied to security cache in the rolemanager constructor
                    _UserRoles = null;
                }
            }
            
            Initialise(role, user);
        }

        /// <summary>
        /// Shared by every UserData. _UserRoles maps a role ID to user IDs, while _UserSites and
        /// _UserProducts map a user ID to site or product IDs. Each is created on first use and
        /// then only added to, apart from the reset above and removals in IsVisibleChanged.
        /// </summary>
        internal static Dictionary<Guid, List<Guid>> _UserRoles;
        internal static Dictionary<Guid, List<Guid>> _UserSites;
        internal static Dictionary<Guid, List<Guid>> _UserProducts;
        /// <summary>
        /// References to the manager's lists, assigned once per instance; appends to the manager's
        /// lists are therefore seen here.
        /// </summary>
        List<Role> _RoleList;
        List<Site> _SiteList;
        List<Product> _ProductList;

        private void Initialise(RoleData role, User user)
        {
            lock (myLock)
            {
                //Build to UI
                Role = role;
                User = user;

                if (_RoleList == null)
                    _RoleList = role.Manager.Roles;

                if (_SiteList == null)
                    _SiteList = role.Manager.Sites;

                if (_ProductList == null)
                    _ProductList = role.Manager.Products;

                // Every Initialise call merges all rows again; the Contains checks keep each ID
                // list free of duplicates when many UserData instances run this.
                if (_UserRoles == null)
                    _UserRoles = new Dictionary<Guid, List<Guid>>();
                foreach (var ur in role.Manager.UserRoles)
                {
                    if (!_UserRoles.ContainsKey(ur.urRoleID))
                        _UserRoles.Add(ur.urRoleID, new List<Guid>());
                    if (!_UserRoles[ur.urRoleID].Contains(ur.urUserID))
                        _UserRoles[ur.urRoleID].Add(ur.urUserID);
                }

                if (_UserSites == null)
                    _UserSites = new Dictionary<Guid, List<Guid>>();
                foreach (var us in role.Manager.UserSites)
                {
                    if (!_UserSites.ContainsKey(us.usUserID))
                        _UserSites.Add(us.usUserID, new List<Guid>());
                    if (!_UserSites[us.usUserID].Contains(us.usSiteID))
                        _UserSites[us.usUserID].Add(us.usSiteID);
                }

                if (_UserProducts == null)
                    _UserProducts = new Dictionary<Guid, List<Guid>>();
                foreach (var up in role.Manager.UserProducts)
                {
                    if (!_UserProducts.ContainsKey(up.puUserID))
                        _UserProducts.Add(up.puUserID, new List<Guid>());
                    if (!_UserProducts[up.puUserID].Contains(up.puProductID))
                        _UserProducts[up.puUserID].Add(up.puProductID);
                }

                // Roles this user has UserRole rows for come first, in urOrder order, numbered
                // from 1. All other roles follow, numbered on, and "All Users" is skipped in both
                // passes. For example, rows B (urOrder 1) and A (urOrder 2) with roles A, B and C
                // give B=1, A=2, C=3. An entry is visible when _UserRoles lists this user under
                // that role.
                Roles = new ThreadSafeCollection<RoleDataBasic>(this, (int)Props.Roles);
                Int32 order = 1;
                foreach (UserRole ur in role.Manager.UserRoles.Where(u => u.User.uID == User.uID).OrderBy(u => u.urOrder))
                {
                    foreach (var rrr in _RoleList.Where(rr => rr.rID == ur.Role.rID))
                    {
                        if (!string.Equals("All Users", rrr.rName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            var rd = new RoleDataBasic(rrr, this, role.Manager.Context);
                            if (_UserRoles.ContainsKey(rrr.rID) && _UserRoles[rrr.rID].Contains(user.uID))
                                rd.IsVisible = true;
                            rd.Order = order;
                            Roles.Add(rd);
                            order++;
                        }
                    }
                }
                // Adds each role not already added by the first pass, so every role except "All
                // Users" appears once.
                foreach (var rr in _RoleList)
                {
                    if(!string.Equals("All Users", rr.rName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!Roles.Where(rrr => rrr.Role.rID == rr.rID).Any())
                        {
                            var rd = new RoleDataBasic(rr, this, role.Manager.Context);
                            if (_UserRoles.ContainsKey(rr.rID) && _UserRoles[rr.rID].Contains(user.uID))
                                rd.IsVisible = true;
                            rd.Order = order;
                            Roles.Add(rd);
                            order++;
                        }
                    }
                }
                // Moves the entries so their positions match the Order numbers just assigned.
                ReorderRoles();

                // Every site gets an entry, marked visible when this user's site set in _UserSites
                // contains its ID; products below follow the same rule with _UserProducts.
                Sites = new ThreadSafeCollection<SiteData>(this, (int)Props.Sites);
                foreach (var s in _SiteList)
                {
                    var sd = new SiteData(s, user, role.Manager.Context);
                    if (_UserSites.ContainsKey(user.uID) && _UserSites[user.uID].Contains(s.sID))
                        sd._IsVisible = true;
                    Sites.Add(sd);
                }

                Products = new ThreadSafeCollection<ProductData>(this, (int)Props.Products);
                foreach (var p in _ProductList)
                {
                    var pd = new ProductData(p, user, role.Manager.Context);
                    if (_UserProducts.ContainsKey(user.uID) && _UserProducts[user.uID].Contains(p.pID))
                        pd.IsVisible = true;
                    Products.Add(pd);
                }
            }
        }
        /// <summary>
        /// Builds the entry without touching the database; RoleData's constructor uses this
        /// overload.
        /// </summary>
        public UserData(RoleData role, User user)
        {
            Initialise(role, user);
        }

        #endregion

        #region properties
        
        [PropID((int)Props.Role)]
        public RoleData Role
        {
            get { return _Role; }
            set { if (_Role == value) return; _Role = value; OnChange((int)Props.Role, value); }
        }
        private RoleData _Role;

        [PropID((int)Props.User)]
        public User User
        {
            get { return _User; }
            // UserChanged runs before OnChange, so the name fields are already refreshed when the
            // change is signalled.
            set { if (_User == value) return; _User = value; UserChanged(); OnChange((int)Props.User, value); }
        }
        private User _User;

        [PropID((int)Props.IsVisible)]
        public bool IsVisible
        {
            get { return _IsVisible; }
            set { if (_IsVisible == value) return; _IsVisible = value; OnChange((int)Props.IsVisible, value); }
        }
        private bool _IsVisible;

        [PropID((int)Props.Roles)]
        public ThreadSafeCollection<RoleDataBasic> Roles
        {
            get { return _Roles; }
            set { if (_Roles == value) return; _Roles = value; OnChange((int)Props.Roles, value); }
        }
        private ThreadSafeCollection<RoleDataBasic> _Roles;

        [PropID((int)Props.Sites)]
        public ThreadSafeCollection<SiteData> Sites
        {
            get { return _Sites; }
            set { if (_Sites == value) return; _Sites = value; OnChange((int)Props.Sites, value); }
        }
        private ThreadSafeCollection<SiteData> _Sites;

        [PropID((int)Props.Products)]
        public ThreadSafeCollection<ProductData> Products
        {
            get { return _Products; }
            set { if (_Products == value) return; _Products = value; OnChange((int)Props.Products, value); }
        }
        private ThreadSafeCollection<ProductData> _Products;

        [PropID((int)Props.LogonName)]
        public string LogonName
        {
            get { return _LogonName; }
            set
            {
                if (_LogonName == value) return; 
                // The value is accepted only if no user in the context has a lower-cased logon
                // name equal to it. An accepted value is written to User and submitted. A rejected
                // value shows a warning and keeps the old field, but OnChange is still raised with
                // the rejected value.
                var users = Role.Manager.Context.Users.Where(u => u.uLogOnName.ToLower() == value);
                if (!users.Any())
                {
                    _LogonName = value;
                    if (User != null)
                    {
                        User.uLogOnName = LogonName;
                        Connection.SubmitChanges(Role.Manager.Context, false);
                    }
                }
                else LandscapeHelper.International.MessageBox.Show("LogOn Name already in use.", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
                OnChange((int)Props.LogonName, value); 
            }
        }
        private string _LogonName;

        [PropID((int)Props.UserName)]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (_UserName == value) return;
                // Empty or whitespace-only names are refused with a warning; other names are
                // stored, written to User.uName and submitted. OnChange fires in both cases.
                if (string.IsNullOrEmpty(value.Trim()))
                    LandscapeHelper.International.MessageBox.Show("User Name may not be empty.", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                {
                    _UserName = value; 
                    User.uName = UserName;
                    Connection.SubmitChanges(Role.Manager.Context, false);
                }
                OnChange((int)Props.UserName, value);
            }
        }
        private string _UserName;

        [PropID((int)Props.MySelf)]
        public bool MySelf
        {
            get { return _MySelf; }
            set { if (_MySelf == value) return; _MySelf = value; OnChange((int)Props.MySelf, value); }
        }
        private bool _MySelf;
        #endregion
        #region methods

        /// <summary>
        /// Swaps Order with the next entry and re-sorts; the last entry, or one not in Roles, is
        /// left unchanged. For example, r at Order 2 with the next entry at 3 ends at 3 and that
        /// entry at 2.
        /// </summary>
        public void IncreaseOrder(RoleDataBasic r)
        {
            if (r == null) return;
            var index = Roles.IndexOf(r);
            if (index < 0 || Roles.Count <= index + 1) return;
            var r2 = Roles.ElementAt(index + 1);
            r.Order += 1;
            r2.Order -= 1;
            ReorderRoles();
        }

        /// <summary>
        /// Mirror of IncreaseOrder against the previous entry; the first entry, or an absent one,
        /// is left unchanged.
        /// </summary>
        public void DecreaseOrder(RoleDataBasic r)
        {
            if (r == null) return;
            var index = Roles.IndexOf(r);
            if (index < 1) return;
            var r2 = Roles.ElementAt(index - 1);
            r.Order -= 1;
            r2.Order += 1;
            ReorderRoles();
        }

        public void ReorderRoles()
        {
            // OrderBy is stable, so entries with equal Order keep their current relative
            // positions. Each entry is then moved into slot i in sorted order: for example, Orders
            // 2, 1, 3 move the Order 1 entry to index 0.
            var roles = Roles.OrderBy(o => o.Order).ToList();
            for (int i = 0; i < roles.Count; i++)
                Roles.Move(Roles.IndexOf(roles.ElementAt(i)), i);
        }

        private void UserChanged()
        {
            // Writes the backing fields directly, so the LogonName and UserName setters' checks
            // and database writes are skipped. MySelf is only ever set to true here, when this is
            // the current connection user.
            _LogonName = User.uLogOnName;
            _UserName = User.uName;
            if (User != null && User.uID == Connection.CurrentUser.uID) MySelf = true;
        }

        /// <summary>
        /// Forwards the current IsVisible value to the public overload.
        /// </summary>
        [DependsOn((int)Props.IsVisible)]
        private void IsVisibleChanged()
        {
            IsVisibleChanged(IsVisible);
        }

        public void IsVisibleChanged(bool isVisible)
        {
            // Does nothing while the manager is still loading, or when there is no owning role, so
            // flags set during construction cause no database writes.
            if (Role == null || Role.Role == null || !Role.Manager._HasFinishedLoading)
                return;

            lock (myLock)
            {
                if (isVisible)
                {
                    // A UserRole row is inserted only if none exists for this role and user. Then
                    // every role entry for this role, belonging to this user in any RoleData, is
                    // marked visible.
                    if (Role.Manager.Context.UserRoles.FirstOrDefault(u => u.urRoleID == Role.Role.rID && u.urUserID == User.uID) == null)
                    {
                        UserRole.Create(User, Role.Role, Role.Manager.Context);
                        Connection.SubmitChanges(Role.Manager.Context, true);
                    }
                    foreach (var rld in Role.Manager)
                        foreach (var rul in rld)
                            if (rul.User.uID == User.uID)
                                foreach (var uln in rul.Roles.Where(r2 => r2.Role.rID == Role.Role.rID))
                                    uln.IsVisible = true;
                }
                else
                {
                    // Deletes every matching UserRole row, submitting after each one. It then
                    // drops the user from the shared _UserRoles set for the role and clears the
                    // matching flags across all RoleData.
                    foreach (var u in Role.Manager.Context.UserRoles.Where(u => u.urRoleID == Role.Role.rID && u.urUserID == User.uID))
                        if (u != null)
                        {
                            u.DeleteOnSubmit(Role.Manager.Context);
                            Connection.SubmitChanges(Role.Manager.Context, false);
                        }
                    if (_UserRoles.ContainsKey(Role.Role.rID) && _UserRoles[Role.Role.rID].Contains(User.uID))
                        _UserRoles[Role.Role.rID].Remove(User.uID);
                    foreach (var rld in Role.Manager)
                        foreach (var rul in rld)
                            if (rul.User.uID == User.uID)
                                foreach (var uln in rul.Roles.Where(r2 => r2.Role.rID == Role.Role.rID))
                                    uln.IsVisible = false;
                }
            }
        }
        public override string ToString() { return User.uName; }

        public void DeleteMe()
        {
            // Entries are collected before the user is deleted, then removed from their RoleData
            // after the submit. Only visible entries for this user are collected. Each UserData
            // appears once per RoleData, so the dictionary keys do not repeat.
            if (User == null) return;
            lock (myLock)
            {
                var up = new Dictionary<UserData, RoleData>();
                foreach (var r in Role.Manager)
                    foreach (var u in r)
                        if (u.IsVisible && u.User.uID == User.uID)
                            up.Add(u, r);
                User.DeleteOnSubmit(Role.Manager.Context);
                Connection.SubmitChanges(Role.Manager.Context, false);
                foreach (var p in up)
                    p.Value.Remove(p.Key);

                //purge the user licenses
                foreach (var u in Connection.Context.UserSites.Where(us => us.usUserID == User.uID))
                    foreach (var lp in u.Site.Organisation.LicensedProducts)
                    {
                        // Empty license data is skipped, and so are expired licenses. For the
                        // others, this user's ID is removed from the full and read-only user lists
                        // and the license is written back.
                        if (lp.lpLicense.Length > 0)
                        {
                            var lic = LicenseHelper.GetLicence(lp);
                            if (lic.Core.ExpiryDate < DateTime.Now)
                                continue;
                            if (lic.FullUserLicenses.Contains(User.uID))
                                lic.FullUserLicenses.Remove(User.uID);
                            if (lic.ReadOnlyUserLicenses.Contains(User.uID))
                                lic.ReadOnlyUserLicenses.Remove(User.uID);
                            LicenseHelper.SetLicence(lp, lic);
                        }
                    }
            }
        }
        #endregion

        /// <summary>
        /// Ids used with OnChange and the PropID attributes.
        /// </summary>
        public enum Props
        {
            Role = 0,
            User = 1,
            IsVisible = 2,
            Roles = 3,
            Sites = 4,
            Products = 5,
            MySelf = 6,
            LogonName = 7,
            UserName = 8,
            CatalystUsername = 9,
        }
    }
}
