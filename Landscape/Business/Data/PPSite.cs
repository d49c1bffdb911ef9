using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Landscape.Data;


namespace Landscape.Business.Data
{
    /// <summary>
    /// Wrapper around a Site object that notifies when changes are made. PPPropertyChanged notifies listeners of changes.
    /// </summary>
	public class PPSite : IPPNotifyPropertyChanged
    {
        /// <summary>
        /// Event that determines the Pre Property Changed event propogates
        /// </summary>
        public event PPPropertyChangedEventHandler PPPropertyChanged;


        /// <summary>
        /// Helper method that notifies or subscribers there has been a change to one of the fields
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="item"></param>
        /// <param name="id"></param>
        private void NotifyPropertyChanged(string propertyName, object item, Guid id)
        {
            // The event is raised only when at least one listener is subscribed; with none, the
            // setter still updates data.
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
        /// Data for the Site object
        /// </summary>
        public Site data;

        /// <summary>
        /// Constructor for object
        /// </summary>
        /// <param name="s"></param>
        /// <param name="ctx"></param>
        public PPSite(Site s, LandscapeDBDataContext ctx)
        {
            // Neither argument is checked; a null s makes every property, including ID, throw on
            // access.
            data = s;
            context = ctx;

        }

        /// <summary>
        /// ID of the Site
        /// </summary>
        private Guid ID
        {
            // Used only as the identifier passed to listeners with each notification.
            get
            {
                return data.sID;
            }
        }
        /// <summary>
        /// Name of the Site
        /// </summary>
        public String Name
        {
            get
            {
                return data.sName;
            }
            set
            {
                data.sName = value;
                // Listeners receive names prefixed with "Site", such as "SiteName" rather than
                // "Name", and must match these strings rather than the property names.
                NotifyPropertyChanged("SiteName", this, ID);
            }
        }
        /// <summary>
        /// Address of the Site
        /// </summary>
        public Guid? AddressID
        {
            get
            {
                return data.sAddressID;
            }
            set
            {
                data.sAddressID = value;
                NotifyPropertyChanged("SiteAddressID", this, ID);
            }
        }
        /// <summary>
        /// Email Server Address for the Site
        /// </summary>
        public String EmailServerAddress
        {
            get
            {
                return data.sEmailServerAddress;
            }
            set
            {
                data.sEmailServerAddress = value;
                NotifyPropertyChanged("SiteEmailServerAddress", this, ID);
            }
        }
        /// <summary>
        /// Email Server Log On Name for the Site
        /// </summary>
        public String EmailServerLogOnName
        {
            get
            {
                return data.sEmailServerLogOnName;
            }
            set
            {
                data.sEmailServerLogOnName = value;
                NotifyPropertyChanged("SiteEmailServerLogOnName", this, ID);
            }
        }
        /// <summary>
        /// Proxy Server Address for the Site
        /// </summary>
        public String ProxyServerAddress
        {
            get
            {
                return data.sProxyServerAddress;
            }
            set
            {
                data.sProxyServerAddress = value;
                NotifyPropertyChanged("SiteProxyServerAddress", this, ID);
            }
        }
        /// <summary>
        /// Proxy Server Log On Name for the Site
        /// </summary>
        public String ProxyServerLogOnName
        {
            get
            {
                return data.sProxyServerLogOnName;
            }
            set
            {
                data.sProxyServerLogOnName = value;
                NotifyPropertyChanged("SiteProxyServerLogOnName", this, ID);
            }
        }

        /// <summary>
        /// Organisation for the Site
        /// </summary>
        public PPOrg Organisation
        {
            get
            {
                // Each read builds a new PPOrg wrapper, so two reads never return the same object
                // reference.
                return new PPOrg(data.Organisation, context);
            }
            set
            {
                // Only the foreign key is assigned, and value must not be null because value.data
                // is dereferenced.
                data.sOrganisationID = value.data.oID;
                NotifyPropertyChanged("SiteOrganisation", this, ID);
            }
        }

        /// <summary>
        /// Returns a list of boolean items that represent all the possible Users of the system 
        /// and whether they are able to work on the current Site
        /// </summary>
        public List<UserCheck> UserCheckList
        {
            // Nothing is cached, so every read queries all users again and builds fresh UserCheck
            // items.
            get
            {
                // Get the Users
                var usersQuery =
                    from u in context.Users
                    select u;

                // Make a checked list of all of the users
                var checkList = new List<UserCheck>();
                foreach (var user in usersQuery)
                {
                    // Each entry carries this site's ID, so its isChecked reads and writes the
                    // user's link to this site only.
                    checkList.Add(new UserCheck(user, context, data.sID));
                }
                return checkList;
            }
        }


        /// <summary>
        /// To String method for the Site
        /// </summary>
        /// <returns> the Name of the Site</returns>
        public override string ToString()
        {
            // Returns null when the site name is null.
            return Name;
        }
    }
}
