/*
 * Describes one dated column of a development cashflow. It adds a Date and a Month answer to the
 * light column base and reports Date through GetDate.
 */
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cDevCashflowItemColumn : ProValCashflow.cLightCashflowColumnInfo
    {
        #region Enums

        public enum Props2
        {
            Date = 401700,
            Month = 401701
        }
        #endregion //Enums

        #region Answers

        /// <summary>
        /// Back-reference to the owning cashflow, left out of XML and JSON output.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public cDevCashflow Cashflow;

        #endregion //Answers

        #region Answers

        /// <summary>
        /// Date is excluded from both serializers, while Month below is not.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props2.Date)]
        public AnswerLight<DateTime> Date { get; internal set; }

        [PropID((int)Props2.Month)]
        public AnswerLight<int> Month { get; internal set; }
        #endregion //Answers

        #region Constructors
        public cDevCashflowItemColumn(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
            
        }

        public cDevCashflowItemColumn(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
           
            // This runs after the base constructor, so every new column starts with a width of
            // 100.
            this.Width.SetValue(100);
        }
        #endregion //Constructors


        public override System.DateTime GetDate()
        {
            return Date.GetValue();
        }
    }
}
