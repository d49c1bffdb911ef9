/*
 * Sets up the permissions tree shown in the UI and the shared state its nodes read. The manager
 * picks which roles become columns, clears the static security cache and adds four level-0 headers
 * whose parent is the manager itself. Every Permission node keeps a Children collection whose
 * changes drive HasChildren, and it loads more children through Populate when IsExpanded turns
 * true. Nodes read stored securities from a static cache keyed by role ID, then item ID, which is
 * built from the database on first use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    /// <summary>PermissionsManager</summary>
    public class PermissionsManager : ThreadSafeCollection<Permission>
    {
        /// <summary>The roles whose permissions are managed.</summary>
        public List<Landscape.Data.Role> Roles { get; set; }

        /// <summary>See <see cref="Context"/></summary>
        private Landscape.Data.LandscapeDBDataContext _Context;
        /// <summary>The data-context.</summary>
        [PropID((int)Props.Context)]
        public Landscape.Data.LandscapeDBDataContext Context { get { return _Context; } set { if (_Context == value) return; _Context = value; OnChange((int)Props.Context, value); } }

        /// <summary>See <see cref="HasChildren"/></summary>
        private bool _HasChildren;
        /// <summary>Indicates whether there are any children.</summary>
        [PropID((int)Props.HasChildren)]
        public bool HasChildren { get { return _HasChildren; } set { if (_HasChildren == value) return; _HasChildren = value; OnChange((int)Props.HasChildren, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props { MySelf = 893275782, HasChildren = 893275783, Context = 893275784 }

        /// <summary>Constructor.</summary>
        /// <param name="context">The data-context</param>
        public PermissionsManager(

            LandscapeDBDataContext context, LandscapeHelper.ILightBindingSource parent)

            : base(parent, (int)Props.MySelf)
        {
            Context = context;
            Initialise();
        }

        private void Initialise()
        {
            // Names are compared in lower case. A role is left out if its name equals "all users"
            // or "virtual role", or contains "admin" anywhere. For example, "Site Admin" and
            // "Administrators" are dropped and "Surveyor" is kept.
            List<string> ignoreList = new List<string> { "All Users".ToLower(), "virtual role" };
            List<Role> temporaryRolesList = new List<Role>();

            foreach (Role role in Context.Roles.OrderBy(r => r.rName))
            {
                if (!ignoreList.Contains(role.rName.ToLower()) && !role.rName.ToLower().Contains("admin"))
                    temporaryRolesList.Add(role);
            }

            // "All Users" is appended after the sorted roles, so it is always the last column.
            // This match is case-sensitive, so only a role named exactly "All Users" is added
            // back.
            if (Context.Roles.Any(r => r.rName == "All Users"))
                temporaryRolesList.Add(Context.Roles.FirstOrDefault(r => r.rName == "All Users"));

            // Roles must be set before the headers below, because their constructors read it.
            Roles = temporaryRolesList;

            // Clearing the cache makes the nodes built next read securities from the database
            // again, instead of values cached by an earlier manager.
            Permission.ResetSecurities();

            // Headers are added in display order: role names, administration, questions, projects.
            Add(new PermissionHeader(this, this, Context, 0));

            Add(new PermissionSecurityElementHeader(this, this, Context, 0));

            Add(new PermissionQuestionHeader(this, this, Context, 0));

            Add(new PermissionProjectHeader(this, this, Context, 0));
        }
    }

    /// <summary>Permission</summary>
    public abstract class Permission : ThreadSafeCollection<PermissionRole>
    {
        /// <summary>See <see cref="ParentPermission"/></summary>
        private Permission _ParentPermission;
        /// <summary>The parent Permission.</summary>
        [PropID((int)Props.ParentPermission)]
        public Permission ParentPermission { get { return _ParentPermission; } set { if (_ParentPermission == value) return; _ParentPermission = value; OnChange((int)Props.ParentPermission, value); } }

        /// <summary>See <see cref="Permissions"/></summary>
        private PermissionsManager _Permissions;
        /// <summary>The Permissions manager.</summary>
        [PropID((int)Props.Permissions)]
        public PermissionsManager Permissions { get { return _Permissions; } set { if (_Permissions == value) return; _Permissions = value; OnChange((int)Props.Permissions, value); } }

        /// <summary>See <see cref="HasChildren"/></summary>
        private bool _HasChildren;
        /// <summary>Whether I have any children.</summary>
        [PropID((int)Props.HasChildren)]
        public bool HasChildren { get { return _HasChildren; } set { if (_HasChildren == value) return; _HasChildren = value; OnChange((int)Props.HasChildren, value); } }

        /// <summary>See <see cref="IsVisible"/></summary>
        private bool _IsVisible;
        /// <summary>Visible?</summary>
        [PropID((int)Props.IsVisible)]
        public bool IsVisible { get { return _IsVisible; } set { if (_IsVisible == value) return; _IsVisible = value; OnChange((int)Props.IsVisible, value); } }

        /// <summary>See <see cref="IsExpanded"/></summary>
        private bool _IsExpanded;
        /// <summary>Whether this permission is expanded or collapsed.</summary>
        [PropID((int)Props.IsExpanded)]
        public bool IsExpanded { get { return _IsExpanded; } set { if (_IsExpanded == value) return; _IsExpanded = value; if (value) Populate(); OnChange((int)Props.IsExpanded, value); } }

        /// <summary>See <see cref="Children"/></summary>
        private ThreadSafeCollection<Permission> _Children;
        /// <summary>The Permission's children.</summary>
        [PropID((int)Props.Children)]
        public ThreadSafeCollection<Permission> Children { get { return _Children; } set { if (_Children == value) return; _Children = value; OnChange((int)Props.Children, value); } }

        /// <summary>See <see cref="Name"/></summary>
        private string _Name;
        /// <summary>The Permission's name.</summary>
        [PropID((int)Props.Name)]
        public string Name { get { return _Name; } set { if (_Name == value) return; _Name = value; OnChange((int)Props.Name, value); } }

        /// <summary>See <see cref="Level"/></summary>
        private int _Level;
        /// <summary>The Permission's level.</summary>
        [PropID((int)Props.Level)]
        public int Level { get { return _Level; } set { if (_Level == value) return; _Level = value; OnChange((int)Props.Level, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props { MySelf = 893275982, HasChildren = 893275983, IsExpanded = 893275984, Children = 893275985, Permissions = 893275986, ParentPermission = 893275987, Name = 893275988, Level = 893275989, IsVisible = 893275990 }

        /// <summary>
        /// Text that identifies the node: a fixed label for headers, or a value taken from the
        /// underlying record.
        /// </summary>
        public abstract string LocalName { get; }

        /// <summary>Constructor.</summary>
        public Permission(PermissionsManager permissions, 

        LandscapeHelper.ILightBindingSource parent, int level)
            
            : base(parent, (int)Props.MySelf)
        {
            // The handler is attached here, before derived constructor bodies run, so their
            // placeholder or child additions already update HasChildren.
            Children = new ThreadSafeCollection<Permission>();
            Children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            // Null for the top-level headers, whose parent is the manager rather than another
            // Permission.
            ParentPermission = parent as Permission;
            Permissions = permissions;
            Level = level;
            IsVisible = true;
        }

        private static Dictionary<Guid, Dictionary<Guid, Security>> __Securities;
        /// <summary>
        /// The cache is static, so all nodes and managers share it until ResetSecurities clears it.
        /// </summary>
        internal static Dictionary<Guid, Dictionary<Guid, Security>> _Securities
        {
            get
            {
                if (__Securities == null)
                {
                    __Securities = new Dictionary<Guid, Dictionary<Guid, Security>>();

                    // Built from Landscape.Data.Connection.Context, not from the context passed to
                    // the manager. The outer key is sWhoID and the inner key sWhatID; if two rows
                    // share both IDs, the first one read is kept.
                    foreach (Security security in Landscape.Data.Connection.Context.Securities)
                    {
                        if (!__Securities.ContainsKey(security.sWhoID))
                            __Securities.Add(security.sWhoID, new Dictionary<Guid, Security>());

                        if (!__Securities[security.sWhoID].ContainsKey(security.sWhatID))
                            __Securities[security.sWhoID].Add(security.sWhatID, security);
                    }
                }

                return __Securities;
            }
        }

        public static void ResetSecurities()
        {
            // The next read of _Securities rebuilds the dictionary from the database.
            __Securities = null;
        }

        void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every add, remove or clear, so HasChildren follows the count. Clearing a
            // placeholder briefly sets it to false until real children arrive.
            if (Children.Count > 0)
                HasChildren = true;
            else
                HasChildren = false;
        }

        /// <summary>
        /// Called from the IsExpanded setter each time it turns true, before the change is
        /// announced. Only the header nodes override it to load children.
        /// </summary>
        internal virtual void Populate() { }
    }
}
