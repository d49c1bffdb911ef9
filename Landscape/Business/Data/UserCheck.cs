using System;
using Landscape.Data;

namespace Landscape.Business.Data
{
    /// <summary>
    /// Wrapper around the User object which also contains data for whether the user is able to work on a site
    /// </summary>
    public class UserCheck
    {
        /// <summary>
        /// Data for the User object
        /// </summary>
        public User data;
        /// <summary>
        /// Context for the User
        /// </summary>
        private LandscapeDBDataContext context;

        /// <summary>
        /// Constructor for the Wrapper
        /// </summary>
        /// <param name="u"></param>
        /// <param name="ctx"></param>
        /// <param name="siteID"></param>
        public UserCheck(User u, LandscapeDBDataContext ctx, Guid siteID)
        {
            data = u;
            context = ctx;
            SiteID = siteID;
        }

        /// <summary>
        /// Show only the users name
        /// </summary>
        public string Name
        {
            get
            {
                return data.uName;
            }
        }

        /// <summary>
        /// Guid of the site
        /// </summary>
        public Guid SiteID { get; set; }

        /// <summary>
        /// The Checked status for whether the User can work on this site
        /// </summary>
        public bool isChecked
        {
            // whether the user is allowed to work on the site
            get
            {
                // Checked means at least one UserSite row links this user to SiteID; the loop
                // returns on the first match, so duplicate rows still read as true.
                var userSiteQuery = context.UserSites.Filter(us => us.usUserID == data.uID && us.usSiteID == SiteID);
                foreach (var userSite in userSiteQuery)
                {
                    return true;
                }
                return false;
            }
            // or to delete/ create the record of the User working on this site
            set
            {
                // delete records whether a link already exists, and delData keeps only the first
                // match, which is the only row removed when unchecking.
                var delete = false;
                UserSite delData = null;
                var userSiteQuery = context.UserSites.Filter(us => us.usUserID == data.uID && us.usSiteID == SiteID);
                foreach (var userSite in userSiteQuery)
                {
                    delete = true;
                    delData = userSite;
                    break;
                }
                // Setting true when a link exists, or false when none exists, changes nothing, so
                // repeated assignments have no further effect.
                if (value)
                {
                    if (!delete)
                    {
                        // create the relation
                        var locSite =
                            Connection.Context.Sites.SingleEntity(ss => ss.sID == SiteID);
                        // The link is created and submitted through Connection.Context rather than
                        // the context held here, and is saved at once with no separate save step.
                        UserSite.Create(data, locSite, Connection.Context);
                        Connection.SubmitChanges(Connection.Context, false);
                    }
                }
                else
                {
                    if (delete && delData != null)
                    {
                        // delete the relation
                        delData.DeleteOnSubmit(context);
                        // The removal is submitted at once, as on creation.
                        Connection.SubmitChanges(Connection.Context, false);
                    }
                }
            }
        }

        /// <summary>
        /// Wrapper around the User object's name
        /// </summary>
        /// <returns>Landscape.Data.User's Name</returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
