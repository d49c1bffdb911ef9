using System;
using Landscape.Data;

namespace Landscape.Business.Data
{
    /// <summary>
    /// Wrapper around an Organisation object that notifies when changes are made. PPPropertyChanged notifies listeners of changes.
    /// </summary>
    public class PPOrg : IPPNotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the wrapper as Item and the organisation's oID.
        /// </summary>
        public event PPPropertyChangedEventHandler PPPropertyChanged;

        private void NotifyPropertyChanged(string propertyName, object item, Guid id)
        {
            if (PPPropertyChanged != null)
            {
                PPPropertyChanged(this, new PPPropertyChangedEventArgs(propertyName, item, id));
            }
        }

        /// <summary>
        /// Data context for this object
        /// </summary>
        public LandscapeDBDataContext context;
        /// <summary>
        /// Data for the Organisation object
        /// </summary>
        public Organisation data;

        public PPOrg(Organisation o, LandscapeDBDataContext ctx)
        {
            data = o;
            context = ctx;
        }

        /// <summary>
        /// Name of the Organisation
        /// </summary>
        public String Name
        {
            get
            {
                return data.oName;
            }
            // Raises the event even when the name is unchanged. The property name sent is
            // "OrganisationName", not "Name", so listeners must match that string.
            set
            {
                data.oName = value;
                NotifyPropertyChanged("OrganisationName", this, data.oID);
            }
        }

        /// <summary>
        /// Returns null when oName is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
