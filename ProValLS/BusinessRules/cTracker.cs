/*
 * Keeps a thread-safe list of cTrackerItem entries, each holding a timestamp and a user name.
 * AddNew builds, fills and appends one entry per call and returns it.
 */
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cTracker : ThreadSafeCollection<cTrackerItem>
    {
        public cTracker(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }

        public cTracker(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        public cTrackerItem AddNew(DateTime timestamp, string userName)
        {
            // Each entry is created with this tracker as parent and the fixed id 5308. Both
            // answers are set before Add, so an entry added here is already filled when it joins
            // the list.
            cTrackerItem newItem = new cTrackerItem(this, 5308);

            newItem.Timestamp.SetValue(timestamp);
            newItem.UserName.SetValue(userName);
            this.Add(newItem);

            return newItem;
        }
    }

    public class cTrackerItem : cProValBase
    {
        #region Constructors

        public cTrackerItem(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }
        /// <summary>
        /// The constructors chain downward, filling in true for startWorkers and loadBenchmarking,
        /// and all of them end at the base call with null as its fourth argument.
        /// </summary>
        public cTrackerItem(ICalculator parent, PropertyInfo parentProperty, int propID)
            : this(parent, parentProperty, propID, true)
        {
        }

        public cTrackerItem(ICalculator parent, PropertyInfo parentProperty, int propID, bool startWorkers)
            : this(parent, parentProperty, propID, startWorkers, true)
        {
        }

        public cTrackerItem(ICalculator parent, PropertyInfo parentProperty, int propID, bool startWorkers, bool loadBenchmarking)
            : base(parent, parentProperty, propID, null)
        {
        }

        #endregion //Constructors
        #region Answers

        [PropID(12)]
        public AnswerLight<DateTime> Timestamp { get; internal set; }

        [PropID(13)]
        public AnswerLight<string> UserName { get; internal set; }
        #endregion //Answers
    }
}
