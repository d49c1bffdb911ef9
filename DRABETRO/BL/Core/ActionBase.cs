/*
 * Base class for recorded user actions that can be applied and undone. Each action carries the
 * user, a timestamp, a text form of that timestamp, a change description, a property name and a
 * target name, each held as an AnswerLight tagged with a numeric PropID. Subclasses fill these
 * through setValues and override Perform and Revert with the real work.
 */
using System;
using System.Reflection;
using DRABETRO.BL.Core;

namespace DRABETRO.BL.Core
{
    public class ActionBase : CalculatorBase
    {
        public ActionBase(ICalculator parent, PropertyInfo parentProperty, int propID) :
            base(parent, parentProperty, propID)
        {

        }

        [PropID(100000015)]
        public AnswerLight<String> User { get; internal set; }

        [PropID(100000016)]
        public AnswerLight<DateTime> TimeStamp { get; internal set; }

        [PropID(100000017)]
        public AnswerLight<String> TS { get; internal set; }

        [PropID(100000010)]
        public AnswerLight<String> ValueChange { get; internal set; }

        [PropID(100000012)]
        public AnswerLight<String> PropertyName { get; internal set; }

        [PropID(100000014)]
        public AnswerLight<String> TargetName { get; internal set; }

        /// <summary>
        /// Tagged with TimeStamp's PropID. Turns the timestamp into text as day/abbreviated
        /// month/four-digit year with 24-hour time, taking the month name from the current culture.
        /// </summary>
        [DependsOn(100000016)]
        public void UpdateTimeStamp()
        {
            var timeStamp = TimeStamp.GetValue();
            TS.SetValue( timeStamp.ToString("dd/MMM/yyyy HH:mm:ss") );
        }

        /// <summary>
        /// Stores the user and time, then calls UpdateTimeStamp directly so TS matches the new
        /// timestamp at once.
        /// </summary>
        internal void setValues(String user, DateTime ts)
        {
            User.SetValue(user, false);
            TimeStamp.SetValue(ts, false);
            UpdateTimeStamp();
        }

        /// <summary>
        /// The base versions throw, so every concrete action must override both Perform and Revert.
        /// The subclasses here return true on success and false on failure.
        /// </summary>
        public virtual bool Perform()
        {
            throw new NotImplementedException("Override me!");
        }

        public virtual bool Revert()
        {
            throw new NotImplementedException("Override me!");
        }



    }
}
