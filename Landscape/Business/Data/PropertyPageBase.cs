/*
 * Gives a property page its own cloned data context with an open transaction, so edits can be
 * submitted without being committed until CommitChanges. CommitChanges submits, commits and starts
 * a new transaction so the page can keep working. Dispose closes the connection without
 * committing.
 */
using System;
using Landscape.Data;
using System.Data.Linq;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class PropertyPageBase : LightBindingSource, IDisposable
    {
        LandscapeDBDataContext _Context;

        public enum BProps
        {
            Context = 987624634,
        }

        // Create the Context which we will be connected to
        public PropertyPageBase()
        {
            Initialise();
        }

        void Initialise()
        {
            Context = Connection.CloneContext();
            // The transaction is begun on the clone's own connection right after cloning, so
            // everything submitted through this page runs inside it.
            Context.Transaction = Context.Connection.BeginTransaction();
        }

        [PropIDAttribute((int)BProps.Context)]
        public LandscapeDBDataContext Context
        {
            get { return _Context; }
            set
            {
                if (_Context == value) return;
                _Context = value;
                OnChange((int)BProps.Context, value);
            }
        }

        public void SubmitChanges()
        {
            Context.SubmitChanges();
        }

        public void CommitChanges()
        {
            SubmitChanges();
            // With no transaction attached the commit is skipped, leaving only the submit.
            if (Context.Transaction != null)
            {
                Context.Transaction.Commit();
                Context.Transaction = Context.Connection.BeginTransaction();
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            if (Context != null)
            {
                Context.CloseConnection();
            }
        }

        #endregion
    }
}
