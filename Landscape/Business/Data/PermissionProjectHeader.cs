/*
 * Builds the projects branch of the permissions tree. The header loads lazily: a null placeholder
 * child makes it look expandable, and the first expansion calls Populate, which swaps the
 * placeholder for the root projects. Each PermissionProject then builds its whole subtree at once,
 * nesting child projects and active appraisals. It also attaches one PermissionRole per managed
 * role, holding that role's stored security for the item, or null.
 */
using System.Collections.Concurrent;
using System.Linq;
using SelleRia;

using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class PermissionProjectHeader : Permission
    {
        private Landscape.Data.LandscapeDBDataContext _context;
        private int _level;
        private bool _loaded;

        public override string LocalName { get { return "Projects"; } }

        public PermissionProjectHeader(PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, Landscape.Data.LandscapeDBDataContext context, int level)
            : base(permissions, parent, level)
        {
            _context = context;
            _level = level;
            Name = International.LocalisedWithComment("Projects / Appraisals", "Security settings");
            // Adding the null placeholder raises Children_CollectionChanged, so HasChildren is
            // true before anything is loaded.
            Children.Add(null);
        }

        internal override void Populate()
        {
            // This guard means expanding, collapsing and expanding again loads only once. Clear
            // below then drops the placeholder, and if there are no root projects the header ends
            // with no children and HasChildren false.
            if (_loaded) return;

            _loaded = true;

            Children.Clear();

            // System folders are listed first and the remaining root projects after them, with
            // each group sorted by name.
            foreach (Landscape.Data.Project project in _context.Projects.Filter(p => p.pParentID == null && p.pIsSystemFolder).OrderBy(p => p.pName))
            {
                Children.Add(new PermissionProject(project, Permissions, this, _level + 1));
            }

            foreach (Landscape.Data.Project project in _context.Projects.Filter(p => p.pParentID == null && p.pIsSystemFolder == false).OrderBy(p => p.pName))
            {
                Children.Add(new PermissionProject(project, Permissions, this, _level + 1));
            }
        }
    }

    public class PermissionProject : Permission
    {
        /// <summary>See <see cref="Project"/></summary>
        private Landscape.Data.Project _Project;
        /// <summary>The Project Permission Meta Data.</summary>
        [PropID((int)Props2.Project)]
        public Landscape.Data.Project Project { get { return _Project; } set { if (_Project == value) return; _Project = value; OnChange((int)Props2.Project, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props2 { Project = 0 }

        public override string LocalName
        {
            get { return Project.pName; }
        }

        public PermissionProject(Landscape.Data.Project project, PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, int level)

            : base(permissions, parent, level)
        {
            Project = project;

            // Unlike the header, a project builds its descendants eagerly in the constructor,
            // going one level deeper for each child project.
            foreach (Landscape.Data.Project childProject in project.Projects)
            {
                Children.Add(new PermissionProject(childProject, permissions, this, level + 1));
            }

            // Only appraisals that are active and not deleted appear, sorted by name. Appraisals
            // have no children of their own.
            foreach (Landscape.Data.Appraisal appraisal in project.Appraisals.Where(ap => ap.aIsActive && !ap.aDeleted).OrderBy(ap => ap.aName))
            {
                Children.Add(new PermissionAppraisal(appraisal, permissions, this, level + 1));
            }

            foreach (Role role in permissions.Roles)
            {
                Security security = null;

                // The cache is keyed by role ID, then by item ID. If either key is missing, the
                // role entry gets a null security.
                if (_Securities.ContainsKey(role.rID) && _Securities[role.rID].ContainsKey(project.pID))
                    security = _Securities[role.rID][project.pID];

                Add(new PermissionRole(this, role, security, project.pID, role.rID));
            }
        }
    }

    public class PermissionAppraisal : Permission
    {
        /// <summary>See <see cref="Appraisal"/></summary>
        private Landscape.Data.Appraisal _Appraisal;
        /// <summary>The Appraisal Permission Meta Data.</summary>
        [PropID((int)Props2.Appraisal)]
        public Landscape.Data.Appraisal Appraisal { get { return _Appraisal; } set { if (_Appraisal == value) return; _Appraisal = value; OnChange((int)Props2.Appraisal, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props2 { Appraisal = 0 }

        public override string LocalName
        {
            get { return Appraisal.aName; }
        }

        /// <summary>
        /// Appraisals are leaves. Their role entries are looked up with the appraisal ID in the
        /// same per-role dictionary that projects use.
        /// </summary>
        public PermissionAppraisal(Landscape.Data.Appraisal appraisal, PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, int level) : base(permissions, parent, level)
        {
            Appraisal = appraisal;

            foreach (Role role in permissions.Roles)
            {
                Security security = null;

                if (_Securities.ContainsKey(role.rID) && _Securities[role.rID].ContainsKey(appraisal.aID))
                    security = _Securities[role.rID][appraisal.aID];

                Add(new PermissionRole(this, role, security, appraisal.aID, role.rID));
            }
        }
    }
}
