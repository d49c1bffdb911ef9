/*
 * Builds the top row of the permissions tree, which holds the role names used as column headings
 * rather than any permission data. Its constructor copies the manager's filtered role list into
 * Roles and Headers in the same order, so position i in both refers to the same role.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class PermissionHeader : Permission
    {
        /// <summary>The properties of this class.</summary>
        public enum Props2 { Roles = 0, Headers = 1 };

        /// <summary>See <see cref="Headers"/></summary>
        private ObservableCollection<string> _Headers;
        /// <summary>The role names shown as headers.</summary>
        [PropID((int)Props2.Headers)]
        public ObservableCollection<string> Headers { get { return _Headers; } set { if (_Headers == value) return; _Headers = value; OnChange((int)Props2.Headers, value); } }

        public override string LocalName
        {
            get { return "Permissions"; }
        }

        /// <summary>See <see cref="Roles"/></summary>
        private ThreadSafeCollection<Landscape.Data.Role> _Roles;
        /// <summary>The roles shown as headers.</summary>
        [PropID((int)Props2.Roles)]
        public ThreadSafeCollection<Landscape.Data.Role> Roles { get { return _Roles; } set { if (_Roles == value) return; _Roles = value; OnChange((int)Props2.Roles, value); } }

        public PermissionHeader(PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, Landscape.Data.LandscapeDBDataContext context, int level)

            : base(permissions, parent, level)
        {
            Headers = new ObservableCollection<string>();
            Roles = new ThreadSafeCollection<Landscape.Data.Role>(this, 0);

            // Reading permissions.Roles here needs the manager to have set Roles before building
            // this header. The order, with "All Users" last, carries over to the headings.
            foreach (Landscape.Data.Role role in permissions.Roles)
            {
                Roles.Add(role);
                Headers.Add(role.rName);
            }
        }
    }
}
