using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    /// <summary> A strongly typed Organisations list.</summary>
    public class OrganisationList : List<PPOrg>, System.IDisposable
    {
        public Landscape.Data.LandscapeDBDataContext context;

        /// <summary>Constructor.</summary>
        public OrganisationList()
        {
            // Any exception while loading is caught here, so the list can come back partly filled
            // or empty, and context may still be set or null.
            try
            {
                // When the connection is not initialised, context stays null and the list is
                // empty.
                if (Landscape.Data.Connection.IsInitialised)
                {
                    context = Landscape.Data.Connection.CloneContext();

                    // Every PPOrg below shares this context and this open transaction, so Save
                    // commits all of their edits together.
                    context.Transaction = context.Connection.BeginTransaction();

                    // This may be confusing... it can be read as 
                    // "For every Organisation (from the database) return a new
                    // PPOrg (also from the database)."
                    foreach (Landscape.Data.Organisation org in (from o in context.Organisations select o))
                        this.Add(new PPOrg(org, context));
                }
            }
            catch { }
        }

        /// <summary>Index of this OrganisationList on a list of PPOrgs.</summary>
        /// <param name="name">Name of this organisation.</param>
        /// <returns>The PPOrg with name "name" , else null.</returns>
        public PPOrg this[string name]
        {
            get
            {
                // Linear search; the first exact, case-sensitive name match wins.
                foreach (PPOrg org in this)
                    if (org.Name == name)
                        return org;

                return null;
            }
        }

        public void Save()
        {
            context.SubmitChanges();

            // After a commit a new transaction is begun, so the next Save also runs inside one.
            if (context.Transaction != null)
            {
                context.Transaction.Commit();

                context.Transaction = context.Connection.BeginTransaction();
            }
        }

        #region IDisposable Members

        /// <summary>Dispose</summary>
        public void Dispose()
        {
            // context is null when the connection was never initialised.
            if (context != null)
                context.CloseConnection();
        }

        #endregion
    }

    /// <summary>The binding source.</summary>
    public class OrganisationsAndSites : LightBindingSource
    {
        /// <summary>See <see cref="CurrentOrganisation"/></summary>
        private Landscape.Data.Organisation _CurrentOrganisation;
        /// <summary>The Current Organisation selected in the UI.</summary>
        [PropID((int)Props.CurrentOrganisation)]
        public Landscape.Data.Organisation CurrentOrganisation { get { return _CurrentOrganisation; } set { if (_CurrentOrganisation == value) return; _CurrentOrganisation = value; OnChange((int)Props.CurrentOrganisation, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props { CurrentOrganisation = 348756723 }

        /// <summary>Constructor.</summary>
        public OrganisationsAndSites()
        {
            Initialise();
        }

        private void Initialise()
        {

        }
    }
}
