/*
 * Wraps curve and curve-point rows from the Landscape data context for editing. CurvesManager
 * works on its inherited Context and submits after every create or delete, so each call is saved
 * at once; setting CurrentCurve raises a change notification. CurvesList instead clones a context,
 * opens a transaction on it and wraps every curve in a PPCurve, whose PPCurvePoint children edit
 * the coordinate fields of the underlying rows in place; those edits reach the database when Save
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landscape.Data;
using System.Windows;

namespace Landscape.Business.Data
{
    public class CurvesManager : PropertyPageBase
    {
        public CurvesManager()
        {
            Initialise();
        }

        private void Initialise()
        {
        }

        /// <summary>
        /// Builds the curve through Curve.Create on Context and gives it two starting points, (0,0)
        /// and (1,0), so a new curve spans x from 0 to 1 at height 0. Each CreateCurvePoint call
        /// submits on its own, then the curve is queued with InsertOnSubmit and submitted again
        /// before being returned.
        /// </summary>
        public Curve CreateCurve(string name)
        {
            Landscape.Data.Curve c = Curve.Create(name, Context);
            Landscape.Data.Curve d = new Landscape.Data.Curve();
            d.cID = Guid.NewGuid();
            d.cName = name;
            CreateCurvePoint(c, new Point(0, 0));
            CreateCurvePoint(c, new Point(1, 0));
            Context.InsertOnSubmit(c);
            this.SubmitChanges();

            return c;
        }

        public void DeleteCurve(Curve c)
        {
            c.DeleteOnSubmit(Context);
            this.SubmitChanges();
        }

        /// <summary>
        /// Creates a point row tied to curve with a fresh Guid and the X and Y of p, queues it on
        /// Context and submits straight away, so the returned point is already saved.
        /// </summary>
        public CurvePoint CreateCurvePoint(Curve curve, System.Windows.Point p)
        {
            CurvePoint cp = new CurvePoint()
            {
                cpID = Guid.NewGuid(),
                Curve = curve,
                cpXCoordinate = p.X,
                cpYCoordinate = p.Y,
            };
            Context.InsertOnSubmit(cp);
            this.SubmitChanges();
            return cp;
        }

        /// <summary>
        /// Looks the point up by id after SynchNow; if no point matches, the call returns without
        /// doing anything, otherwise the overload below deletes it and submits immediately.
        /// </summary>
        public void DeleteCurvePoint(Guid id)
        {
            Context.CurvePoints.SynchNow();
            CurvePoint cp = Context.CurvePoints.SingleEntity(p => p.cpID == id);
            if (cp == null)
                return; //shouldn't happen
            DeleteCurvePoint(cp);
        }

        public void DeleteCurvePoint(CurvePoint cp)
        {
            cp.DeleteOnSubmit(Context);
            this.SubmitChanges();
        }

        /// <summary>
        /// Returns the points of c sorted by ascending X, whatever order they were stored in;
        /// points at x = 1, 0 and 0.5 come back as 0, 0.5, 1. ClearCache and SynchNow run before
        /// the query, and the results are copied into a new List that belongs to the caller.
        /// </summary>
        public List<CurvePoint> getListPointsByCurve(Curve c)
        {
            Context.CurvePoints.ClearCache();
            Context.CurvePoints.SynchNow();
            List<CurvePoint> list = new List<CurvePoint>();
            foreach (var item in Context.CurvePoints.Filter(p => p.cpCurveID == c.cID).OrderBy(p => p.cpXCoordinate))
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Calls SynchNow before the lookup, as DeleteCurvePoint(Guid) does.
        /// </summary>
        public CurvePoint GetCurvePoint(Guid id)
        {
            Context.CurvePoints.SynchNow();
            return Context.CurvePoints.SingleEntity(cp => cp.cpID == id);
        }

        #region Props

        public enum Props
        {
            /// <summary>
            /// This number is the ID passed to OnChange and matches the PropID attribute on
            /// CurrentCurve.
            /// </summary>
            CurrentCurve = 93847533,
        }

        Landscape.Data.Curve _CurrentCurve;
        [Landscape.Helper.ThreadedCollections.old.PropID(93847533)]
        public Landscape.Data.Curve CurrentCurve
        {
            get
            {
                return _CurrentCurve;
            }

            set
            {
                // Assigning the curve already held raises no notification.
                if (_CurrentCurve == value)
                    return;
                _CurrentCurve = value;
                OnChange(
                    (int)Landscape.Business.Data.CurvesManager.Props.CurrentCurve,
                    value
                );
            }
        }
        #endregion
    }

    /// <summary>
    /// Editable view of one curve: Name reads and writes the row's cName directly, and CurvePoints
    /// holds one PPCurvePoint per point row, each tagged with this curve's cID.
    /// </summary>
    public class PPCurve
    {
        #region Constructor

        public PPCurve(Curve cur, LandscapeDBDataContext dc)
        {
            data = cur;
            context = dc;
            // initialise member variables with linked list of points
            this.CurvePoints = new System.Collections.ObjectModel.ObservableCollection<PPCurvePoint>();
            // Points are taken in the order the curve's CurvePoints association yields them, not
            // sorted by X as getListPointsByCurve does.
            foreach (Landscape.Data.CurvePoint cp in cur.CurvePoints)
            {
                this.CurvePoints.Add(new PPCurvePoint(cp, dc, cur.cID));
            }
        }

        #endregion

        #region properties
        public string Name
        {
            get
            {
                return data.cName;
            }
            set
            {
                data.cName = value;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<PPCurvePoint> CurvePoints { get; set; }
        #endregion

        public Landscape.Data.Curve data;
        private LandscapeDBDataContext context;
    }

    /// <summary>
    /// X and Y read and write the point row's coordinates directly, so a change lands in the
    /// database whenever the context holding the row next submits.
    /// </summary>
    public class PPCurvePoint
    {

        #region Constructor

        public PPCurvePoint(Landscape.Data.CurvePoint cp, LandscapeDBDataContext ctx, Guid curveID)
        {
            this.data = cp;
            this.context = ctx;
            this.CurveID = curveID;
        }

        #endregion

        #region Properties
        public Guid CurveID { get; set; }
        public double X
        {
            get { return data.cpXCoordinate; }
            set { data.cpXCoordinate = value; }
        }

        public double Y
        {
            get { return data.cpYCoordinate; }
            set { data.cpYCoordinate = value; }
        }
        #endregion

        public Landscape.Data.CurvePoint data;
        private LandscapeDBDataContext context;
    }

    /// <summary>
    /// A list of PPCurve built over a cloned context. If Connection is not initialised the
    /// constructor returns early, leaving the list empty and context null.
    /// </summary>
    public class CurvesList : List<PPCurve>, IDisposable
    {
        public LandscapeDBDataContext context;
        public CurvesList()
        {
            if (!Connection.IsInitialised)
                return;
            context = Connection.CloneContext();
            // The transaction is opened on the cloned connection before loading, so edits made
            // through the wrappers stay inside it until Save commits.
            context.Transaction = context.Connection.BeginTransaction();
            foreach (Landscape.Data.Curve cur in from c in context.Curves select c)
            {
                this.Add(new PPCurve(cur, context));
            }
        }

        /// <summary>
        /// Linear search returning the first curve whose Name equals name, or null when none does.
        /// </summary>
        public PPCurve this[string name]
        {
            get
            {    // indexer declaration
                foreach (PPCurve p in this)
                {
                    if (p.Name == name)
                        return p;
                }
                return null;
            }
        }

        /// <summary>
        /// Submits the cloned context, commits its transaction and at once begins a new one so
        /// further edits are again inside a transaction, then submits the shared Connection.Context
        /// too. A new transaction is opened only when one existed.
        /// </summary>
        public void Save()
        {
            context.SubmitChanges();
            if (context.Transaction != null)
            {
                context.Transaction.Commit();
                context.Transaction = context.Connection.BeginTransaction();
            }
            Connection.Context.SubmitChanges();
        }

        /// <summary>
        /// Closes the cloned context's connection; a list built before Connection was initialised
        /// has no context and nothing to close.
        /// </summary>
        public void Dispose()
        {
            if (context != null)
            {
                context.CloseConnection();
            }
        }
    }
}
