/*
 * Builds the administration branch of the permissions tree from security elements. The header
 * fills itself with the root elements on first expansion. Each PermissionSecurityElement then
 * builds its own descendants at once, plus one PermissionRole per managed role holding that role's
 * stored security for the element, or null.
 */
using System.Collections.Concurrent;
using System.Linq;
using SelleRia;

using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class PermissionSecurityElementHeader : Permission
    {
        private Landscape.Data.LandscapeDBDataContext _context;
        private int _level;
        private bool _loaded;

        public override string LocalName { get { return "Administration"; } }

        public PermissionSecurityElementHeader(PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, Landscape.Data.LandscapeDBDataContext context, int level)
            : base(permissions, parent, level)
        {
            _context = context;
            _level = level;
            Name = International.LocalisedWithComment("Administration", "Security settings");
            // The null placeholder keeps HasChildren true until Populate replaces it with the real
            // root elements.
            Children.Add(null);
        }

        internal override void Populate()
        {
            if (_loaded) return;

            _loaded = true;

            Children.Clear();

            // Only root elements, those with no parent, are attached here, sorted by name. Nested
            // elements come from the recursion in PermissionSecurityElement.
            foreach (SecurityElement securityElement in _context.SecurityElements.Filter(e => e.seParentID == null).OrderBy(e => e.seName))
            {
                Children.Add(new PermissionSecurityElement(securityElement, Permissions, this, _level + 1));
            }
        }
    }

    public class PermissionSecurityElement : Permission
    {
        /// <summary>See <see cref="SecurityElement"/></summary>
        private Landscape.Data.SecurityElement _SecurityElement;
        /// <summary>The Security Element.</summary>
        [PropID((int)Props2.SecurityElement)]
        public Landscape.Data.SecurityElement SecurityElement { get { return _SecurityElement; } set { if (_SecurityElement == value) return; _SecurityElement = value; OnChange((int)Props2.SecurityElement, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props2 { SecurityElement = 0 }

        public override string LocalName
        {
            // The displayed name comes from the element's own LocalName.
            get { return SecurityElement.LocalName; }
        }

        public PermissionSecurityElement(Landscape.Data.SecurityElement securityElement, PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, int level)

            : base(permissions, parent, level)
        {
            SecurityElement = securityElement;

            // Children at every depth are sorted by name before going one level deeper.
            foreach (Landscape.Data.SecurityElement childSecurityElement in securityElement.SecurityElements.OrderBy(e => e.seName))
            {
                Children.Add(new PermissionSecurityElement(childSecurityElement, permissions, this, level + 1));
            }

            foreach (Role role in permissions.Roles)
            {
                Security security = null;

                // Looked up by role ID, then by element ID. A missing pair leaves security null.
                if (_Securities.ContainsKey(role.rID) && _Securities[role.rID].ContainsKey(securityElement.seID))
                    security = _Securities[role.rID][securityElement.seID];

                Add(new PermissionRole(this, role, security, securityElement.seID, role.rID));
            }
        }
    }
}
