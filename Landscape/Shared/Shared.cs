using System;
using Landscape.Data;

namespace Landscape.Shared
{
    /// <summary>
    /// The permission IDs (Securities.sWhatID) of the tree's "New" menus.
    /// </summary>
    public static class MenusAndTabsPermissions
    {
        /// <summary>
        /// These must equal the sWhatID values of the matching Securities rows. Changing one breaks
        /// the permission lookup for that menu.
        /// </summary>
        public static readonly Guid NEW_FOLDER = new Guid("6B1C2E57-3D1A-4F0B-9B57-0E7C1B4A2F01");
        public static readonly Guid NEW_CONSOLIDATIONS = new Guid("6B1C2E57-3D1A-4F0B-9B57-0E7C1B4A2F02");
        public static readonly Guid NEW_FROM_DWELLING_TYPES = new Guid("6B1C2E57-3D1A-4F0B-9B57-0E7C1B4A2F03");
        public static readonly Guid NEW_FROM_SCHEMES = new Guid("6B1C2E57-3D1A-4F0B-9B57-0E7C1B4A2F04");
    }

    public static class ConstantsValLS
    {
        /// <summary>
        /// The folder of the tenure templates: the Defaults system folder.
        /// </summary>
        public static Guid VALLS_TENURE_TEMPLATES_PROJECT_ID
        {
            // Guid.Empty when no Defaults project is available.
            get { return Connection.DefaultsProject?.pID ?? Guid.Empty; }
        }
    }
}
