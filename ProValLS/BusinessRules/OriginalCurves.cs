/*
 * Holds named curves whose points are stored as one text value, and keeps each collection in step
 * with a process-wide curve cache in cProValBase. OriginalCurve exposes the stored ID, name and
 * point text, and Points turns that text into coordinates. OriginalCurves runs CompleteLoading
 * only from its four-argument constructor, under a lock on the shared cache. If the cache already
 * holds curves, each one is re-serialized into a fresh OriginalCurve that replaces any entry here
 * with the same name. If the cache is empty, this collection's own curves are registered into it
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;

using Newtonsoft.Json;

using DRABETRO.BL.Core;
using Interfaces;

namespace ProValLS.BusinessRules
{
    public class OriginalCurve : cProValBase, ICurve
    {
		public cAppraisalSharedProperies Appraisal;

        public OriginalCurve(ICalculator parent, int propID) : this(parent, null, propID) { }
        public OriginalCurve(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID, null, null) { }

        [PropID(5317)]
        public Answer<Guid> ID { get; internal set; }

        [PropID(5318)]
        public Answer<string> Name { get; internal set; }

        [PropID(5319)]
        public Answer<string> PointString { get; internal set; }


        protected override void PrepareInitialisation(ICalculator parent) { }

        #region Curve stuff

        public Guid cID { get { return this.ID.GetValue(); } }
        public string cName { get { return this.Name.GetValue(); } }

        /// <summary>
        /// Parses PointString with the invariant culture: pairs are separated by ';' and
        /// coordinates by ','. For example, "0,1;2.5,3" yields (0,1) and (2.5,3). A null or empty
        /// string yields an empty list. The text is parsed again on every read, so each call
        /// returns a new list.
        /// </summary>
        public List<Point> Points
        {
            get
            {
                List<Point> rtnValue = new List<Point>();
                string pointStuff = PointString.GetValue();
                if (!string.IsNullOrEmpty(pointStuff))
                {
                    string[] Pair = pointStuff.Split(new char[] { ';' });
                    foreach (string item in Pair)
                    {
                        // Each pair must hold at least two comma-separated numbers, and any parts
                        // after the second are ignored.
                        string[] Coords = item.Split(new char[] { ',' });
                        rtnValue.Add(new Point(double.Parse(Coords[0], CultureInfo.InvariantCulture), double.Parse(Coords[1], CultureInfo.InvariantCulture)));
                    }
                }
                return rtnValue;
            }
        }
        #endregion
    } // end class OriginalCurve

    public class OriginalCurves : ThreadSafeCollection<OriginalCurve>
    {
        public OriginalCurves(ICalculator parent) : base(parent) { }
        public OriginalCurves(ICalculator parent, int myID) : base(parent, myID) { }
        public OriginalCurves(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }
        public OriginalCurves(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
            CompleteLoading();
        }

        public void CompleteLoading()
        {
            lock (cProValBase.AllCurveData)
            {
                if (cProValBase.AllCurveData.Any())
                {
                    foreach (var curve in cProValBase.AllCurveData.Values)
                    {
                        OriginalCurve tmp = new OriginalCurve(this, -1);
                        tmp.ID.SetValue(curve.cID);
                        tmp.Name.SetValue(curve.cName);
                        // Writes the points back in the same ';' and ',' format with the invariant
                        // culture, so Points on the copy parses to the same coordinates.
                        string pointString = string.Join(";", curve.Points.Select(point => string.Format(CultureInfo.InvariantCulture, "{0},{1}", point.X, point.Y)));
                        tmp.PointString.SetValue(pointString);
                        var existing = this.FirstOrDefault(item => item.cName == curve.cName);
                        if (existing != null)
                        {
                            this.Remove(existing);
                        }
                        this.Add(tmp);
                    }
                }
                else
                {
                    foreach (var item in this)
                    {
                        cProValBase.AllCurveData.Add(item.cName, item);
                    }
                }
            } // end lock...
        }
    } // end class OriginalCurves
}
