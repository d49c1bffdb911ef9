/*
 * Holds records made of a country, a name, five LHA rates and an LHA date stamp, each stored as an
 * Answer tied to a PropID. It also declares a thread-safe collection type for these records, whose
 * four constructors only forward their arguments to the ThreadSafeCollection base.
 */
using System;
using System.Reflection;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public class cBRMAs : ThreadSafeCollection<cBRMA>
    {
        #region Constructors
        public cBRMAs(ICalculator parent)
            : base(parent)
        {
        }

        public cBRMAs(ICalculator parent, int myID)
            : base(parent, myID)
        {
        }

        public cBRMAs(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {
        }

        public cBRMAs(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
        }
        #endregion //Constructors


    }

    /// <summary>
    /// The setters are internal, so code outside this assembly can read these answers but cannot
    /// replace the Answer objects themselves.
    /// </summary>
    public class cBRMA : cProValBase
    {
        #region Constructors
        public cBRMA(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }
        #endregion //Constructors

        #region Answers

        [PropID(5789)]
        public Answer<string> Country { get; internal set; }

        [PropID(5790)]
        public Answer<string> Name { get; internal set; }

        [PropID(5791)]
        public Answer<double> LHARoomRate { get; internal set; }

        [PropID(5792)]
        public Answer<double> LHAOneBedRate { get; internal set; }

        [PropID(5793)]
        public Answer<double> LHATwoBedRate { get; internal set; }

        [PropID(5794)]
        public Answer<double> LHAThreeBedRate { get; internal set; }

        [PropID(5795)]
        public Answer<double> LHAFourBedRate { get; internal set; }

        /// <summary>
        /// This value is nullable, so a record may carry no date stamp at all.
        /// </summary>
        [PropID(5796)]
        public Answer<DateTime?> LHADateStamp { get; internal set; }

        #endregion //Answers

        #region GetString

        /// <summary>
        /// Returns the current value of the Name answer, so anything that formats the record as
        /// text shows its name.
        /// </summary>
        public override string ToString()
        {
            return this.Name.GetValue();
        }
        #endregion //GetString
    }
}
