/*
 * Defines a collection of license assignments and the bindable item it holds. Each item pairs a
 * user with a license type and raises a change notification, tagged with that property's ID, only
 * when the value actually changes.
 */
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;

namespace Landscape
{
    #region ProjectsCol
    public class AssignedLicenses : ThreadSafeCollection<AssignedLicense>
    {
        public AssignedLicenses()
            : base((ILightBindingSource)null, 3)
        {
 
        }
    }


    public class AssignedLicense : LightBindingSource
    {
        public AssignedLicense()
        {
        }

        /// <summary>
        /// Assigns through the properties, so a change notification fires for each argument that
        /// differs from the default.
        /// </summary>
        public AssignedLicense(Data.User u, LicenseType t)
        {
            this.User = u;
            this.LicenseType = t;
        }

        [PropID(1)]
        public Data.User User
        {
            get { return _User; }
            set
            {
                // Assigning the current value again returns early, so no notification fires; the
                // ID passed to OnChange matches the PropID attribute above.
                if (_User == value) return;
                _User = value;
                base.OnChange(1, value);
            }
        }
        private Data.User _User;

        [PropID(2)]
        public LicenseType LicenseType
        {
            get { return _LicenseType; }
            set
            {
                // Same early return for an unchanged license type; 2 matches this property's
                // PropID.
                if (_LicenseType == value) return;
                _LicenseType = value;
                base.OnChange(2, value);
            }
        }
        private LicenseType _LicenseType;
    }
    #endregion
}
