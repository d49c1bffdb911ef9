/*
 * Loads roles (excluding one name, compared in lower case), sites and products, plus the
 * user-role, user-site and user-product link rows, into lists. It then builds one RoleData per
 * role, creating the "All Users" role if it is missing and adding it after all the others. The
 * lists are shared state: RoleData and UserData constructors read them to build per-user role,
 * site and product grids. For that reason they must be filled before any RoleData is created. The
 * remaining methods add roles or users across every RoleData, delete roles or users, and change
 * passwords, all through the same data context.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using LandscapeHelper;
using SelleRia;
using LandscapeHelper.International;
using System.Windows;
using Landscape.Data;
using System.Linq.Expressions;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class RolesManager : ThreadSafeCollection<RoleData>
    {
        #region meta data

        public const string VirtualRole = "All Users";
        /// <summary>
        /// Stays false while the constructor builds entries; UserData.IsVisibleChanged returns
        /// early until it is true, so visibility set during loading writes no UserRole rows.
        /// </summary>
        public bool _HasFinishedLoading = false;

        /// <summary>
        /// Shared lists handed by reference to each UserData; AddNewRole appends to Roles so later
        /// UserData instances see the new role.
        /// </summary>
        public List<Role> Roles { get; set; }
        public List<Site> Sites { get; set; }
        public List<Product> Products { get; set; }

        public List<UserRole> UserRoles { get; set; }
        public List<UserSite> UserSites { get; set; }
        public List<ProductUser> UserProducts { get; set; }

        #endregion
        #region constructor

        public RolesManager(LandscapeDBDataContext context, ILightBindingSource parent)
            :base(parent, (int)Props.MySelf)
        {
            Context = context;
            //Collect all data required for the user role grids
            Roles = Context.Roles.Filter(r => r.rName.ToLower() != "drabetro admin").OrderBy(r => r.rName).ToList();
            Sites = Context.Sites.OrderBy(s => s.sName).ToList();
            Products = Context.Products.OrderBy(p => p.pName).ToList();
            Context.UserRoles.ClearCache();
            // The link rows are loaded before any RoleData is built, because each UserData built
            // inside RoleData reads these lists.
            UserRoles = Context.UserRoles.OrderBy(u => u.Role.rName).ToList();
            Context.UserSites.ClearCache();
            UserSites = Context.UserSites.OrderBy(s => s.User.uName).ToList();
            Context.ProductUsers.ClearCache();
            UserProducts = Context.ProductUsers.OrderBy(p => p.User.uName).ToList();

            //Add roles and their users
            Role r = null;
            // The "All Users" role is held back instead of added, so that it ends up last in the
            // collection; if several roles match, the last one wins.
            foreach (var role in Roles)
            {
                if (string.Equals(role.rName, VirtualRole, StringComparison.InvariantCultureIgnoreCase))
                    r = role;
                else
                {
                    Add(new RoleData(this, role, this));
                }
            }
            if (r == null)
            {
                // The role is created only when the query found none; the submit below runs in
                // both cases.
                r = Role.Create(VirtualRole, context);
            }
            Connection.SubmitChanges(context, false);
            Add(new RoleData(this, r, this));

            // From here on, IsVisible changes on UserData entries write to the database.
            _HasFinishedLoading = true;
        }

        #endregion
        #region properties
        
        [PropID((int)Props.Context)]
        public LandscapeDBDataContext Context
        {
            get { return _Context; } set { if (_Context == value) return; _Context = value; OnChange((int)Props.Context, value); }
        }
        private LandscapeDBDataContext _Context;

        #endregion
        #region methods

        public RoleData AddNewRole() { return AddNewRole(International.LocalisedWithComment("New Role", "Default name for a new security role")); }
        /// <summary>
        /// Creating the RoleData builds a UserData for every user. These users are hidden unless
        /// the new name equals "All Users", since a fresh role has no UserRole rows. The role is
        /// then appended to Roles. Finally, every UserData in every RoleData, including the new
        /// one, gets a RoleDataBasic for it, because they were built before the role was in the
        /// list.
        /// </summary>
        private RoleData AddNewRole(string name)
        {
            var r = Role.Create(name, Context);
            var newroleLock = new RoleData(this, r, this);
            Add(newroleLock);
            Roles.Add(r);
            using (var rl = GetEnumerator())
            {
                while (rl.MoveNext())
                {
                    foreach (var ul in rl.Current)
                    {
                        ul.Roles.Add(new RoleDataBasic(r, ul, Context));
                    }
                }
            }
            return newroleLock;
        }

        /// <summary>
        /// Returns null for a null role. The new user is created disabled with the chosen role and
        /// gets one entry in each RoleData, built without inserting a UserRole row. The entry is
        /// visible only in the chosen role and in "All Users". The returned entry is the one in the
        /// chosen role, or null if that role is not in this manager.
        /// </summary>
        public UserData AddNewUser(RoleData role)
        {
            if (role == null) return null;
            var u = User.Create(International.LocalisedWithComment("New User", "Default name for a new application user"), null, Context, User.Status.Disabled, role.Role);

            UserData result = null;
            using (var rl = GetEnumerator())
            {
                while (rl.MoveNext())
                {
                    var rlr = rl.Current;
                    var ud = new UserData(rlr, u, false);
                    if (rlr == role || rlr.RoleName == VirtualRole)
                        ud.IsVisible = true;
                    if (rlr == role) result = ud;
                    rlr.Add(ud);
                }
            }
            Context.SubmitChanges();
            return result;
        }

        /// <summary>
        /// A role delete first removes the role, then strips the matching RoleDataBasic (by rID)
        /// from every user entry in every RoleData. A user delete is handed to UserData.DeleteMe,
        /// and any other type is ignored.
        /// </summary>
        public void Delete(LightBindingSource data)
        {
            if (data is RoleData)
            {
                (data as RoleData).DeleteMe();
                using (var rl = GetEnumerator())
                {
                    while (rl.MoveNext())
                    {
                        var rlr = rl.Current;
                        foreach (var u in rlr)
                        {
                            var ro = u.Roles.FirstOrDefault(user => user.Role.rID == (data as RoleData).Role.rID);
                            if (ro != null) u.Roles.Remove(ro);
                        }
                    }
                }
            }
            else if (data is UserData)
            {
                (data as UserData).DeleteMe();
            }
        }

        /// <summary>
        /// A null user is ignored; the stored value is the result of User.Scramble on the new
        /// password, not the password itself.
        /// </summary>
        public void ChangeUserPassword(User user, string newPwd)
        {
            if (user == null) return;
            user.uPassword = User.Scramble(newPwd);
            Connection.SubmitChanges(Context, false);
        }

        #endregion

        /// <summary>
        /// Ids used with OnChange and the PropID attributes.
        /// </summary>
        public enum Props
        {
            MySelf = 0,
            Context = 1,
        }
    }
}
