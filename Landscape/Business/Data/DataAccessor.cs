/*
 * Base class that hands subclasses a LINQ to SQL data context through the db property, opening its
 * connection on demand. Each constructor sets the context and whether Dispose should close it: the
 * connection-string constructor builds and opens its own context, while the others reuse one
 * supplied by the caller or Connection.Context and leave it open. Save submits pending changes and
 * returns conflicts instead of throwing, and the static helpers forward logging and compare byte
 * arrays.
 */
using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Linq.Expressions;

using Landscape.Data;

using System.Data;
using System.Data.Linq;
using SelleRia;
using LandscapeHelper;


namespace Landscape.Business.Data
{
    public abstract class DataAccessor : IDisposable
    {
        public bool Dirty { get; set; }
        internal LandscapeDBDataContext _db { get; set; }
        /// <summary>
        /// Message of the last failed open in the db getter, shown by the connection-string
        /// constructor when it gets no context back.
        /// </summary>
        string ConnectionError;

        /// <summary>
        /// Returns the context with an open connection, starting from
        /// LandscapeDBDataContext.Default when none is set. A connection still Connecting is polled
        /// every 100 ms for up to 10 seconds (10000 reduced by 100 per pass, so 100 passes) before
        /// Open is called. If opening throws, the message goes to ConnectionError, _db is cleared
        /// and the getter returns null, so callers must check for null; the next read starts again
        /// from Default.
        /// </summary>
        internal LandscapeDBDataContext db
        {
            get
            {
                try
                {
                    ConnectionError = null;
                    if (_db == null || _db.Connection.State != ConnectionState.Open)
                    {
                        try
                        {
                            if (_db == null)
                                _db = LandscapeDBDataContext.Default;
                            int timeout = 10000;
                            while (_db.Connection.State == ConnectionState.Connecting && timeout > 0)
                            {
                                // in case we've cloned the connection, allow til 10 seconds for the connection to open
                                timeout -= 100;
                                System.Converter.WriteToLog(() => "db_get: still connecting");
                                System.Threading.Thread.Sleep(100);
                            }
                            if (_db.Connection.State != ConnectionState.Open)
                                _db.Connection.Open();
                        }
                        catch (System.Data.SqlClient.SqlException e)
                        {
                            LandscapeHelper.DebugOnlyBase.Break();
                            ConnectionError = e.Message.ToString();
                            _db = null; // default context apparently couldn't connect...
                        }
                        catch (System.Exception e)
                        {
                            LandscapeHelper.DebugOnlyBase.Break();
                            ConnectionError = e.Message.ToString();
                            _db = null;
                        }
                    }
                }

                catch (Exception exc)
                {
                    // Reached only when something outside the inner handlers throws; it retries
                    // with Default and, unlike the inner path, lets any failure from Open
                    // propagate.
                    LandscapeHelper.DebugOnlyBase.Break(exc);

                    _db = LandscapeDBDataContext.Default;
                    int timeout2 = 10000;
                    while (_db.Connection.State == ConnectionState.Connecting && timeout2 > 0)
                    {
                        // in case we've cloned the connection, allow til 10 seconds for the connection to open
                        timeout2 -= 100;
                        System.Converter.WriteToLog(() => "db_get: still connecting (ex)");
                        System.Threading.Thread.Sleep(100);
                    }
                    if (_db.Connection.State != ConnectionState.Open)
                        _db.Connection.Open();
                }

                return _db;
            }

            set
            {
                _db = value;
            }
        }
        internal bool closeOnDispose = true;

        public DataAccessor(string server, string database, string user, string password)
        {
            string conStr = Landscape.Data.Connection.GetConnectionString(server, database, user, password);
            Landscape.Data.Connection.Initialise(conStr);
            // The assignment goes through the setter and the checks below through the getter,
            // which tries to open the connection; a null result means that attempt failed and
            // ConnectionError holds why.
            db = new LandscapeDBDataContext(conStr, true);
            if (db == null)
            {
                throw new InvalidOperationException(String.Format("Unable to connect to the database.\n\n\n{0}", ConnectionError));
            }
            if (db.Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("Unable to open a connection to the database.");
            }
            // Commands on this context may run for 60 seconds before timing out.
            db.CommandTimeout = 60;
        }


        /// <summary>
        /// Wraps a caller's context; closeWhenDone decides whether Dispose closes it.
        /// </summary>
        public DataAccessor(LandscapeDBDataContext ctx, bool closeWhenDone)
        {
            db = ctx;
            closeOnDispose = closeWhenDone;
        }

        public DataAccessor(LandscapeDBDataContext ctx)
        {
            db = ctx;
            closeOnDispose = false;
        }

        /// <summary>
        /// Uses the shared Connection.Context and never closes it on Dispose, since it is shared
        /// through Connection.
        /// </summary>
        public DataAccessor()
        {
            db = Landscape.Data.Connection.Context;
            closeOnDispose = false;
        }

        /// <summary>
        /// Try and save and return null if we do;
        /// Alternative is to do a try-catch, and access ChangeConflicts
        /// </summary>
        public ChangeConflictCollection Save()
        {
            try
            {
                db.SubmitChanges();
                // Dirty is cleared only when the submit succeeds.
                Dirty = false;
            }
            catch
            {
                // Any exception lands here and the context's ChangeConflicts are returned; that
                // collection can be empty when the failure was not a conflict.
                DebugOnlyBase.Break();
                return db.ChangeConflicts;
            }

            return null;
        }

        /// <summary>
        /// Does nothing here; subclasses override it and may use the protected overload to refresh
        /// a single object from the database.
        /// </summary>
        public virtual void Refresh(RefreshMode mode)
        {
        }

        protected virtual void Refresh(RefreshMode mode, object obj)
        {
            db.Refresh(mode, obj);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (closeOnDispose)
                CloseConnection();
        }

        #endregion

        /// <summary>
        /// Works on _db rather than db, because reading db would try to open the connection again
        /// just before closing it. Afterwards _db is null, so a later db read falls back to the
        /// default context.
        /// </summary>
        public void CloseConnection()
        {
            if (_db == null)
                return;
            _db.CloseConnection();
            _db = null;
        }

        public static Guid Log(Guid? projectID, ActionType t, string source, string message)
        {
            return Landscape.Data.Connection.Log(projectID, t, source, message);
        }

        #region static methods

        /// <summary>
        /// Compares 2 byte arrays
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns>True if the 2 byte arrays are the same (all elements the same&gt;; otherwise false</returns>
        public static bool AreEqual(byte[] b1, byte[] b2)
        {
            // Arrays that are the same instance, or both null, count as equal; one null, differing
            // lengths or any differing element make them unequal. For {1,2} and {1,3} the loop
            // stops at index 1 and returns false.
            if (b1 == b2)
                return true;
            if (b1 == null)
                return false;
            if (b2 == null)
                return false;
            if (b1.Length != b2.Length)
                return false;
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }
            return true;
        }
        #endregion

    }
}
