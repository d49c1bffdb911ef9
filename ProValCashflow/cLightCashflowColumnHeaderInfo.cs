/*
 * Holds the header cells of a light cashflow grid. cLightCashflowColumnHeaderInfos is a
 * thread-safe collection of cLightCashflowColumnHeaderInfo cells. Each cell exposes its text,
 * top-left text, tooltip, width and visibility as AnswerLight properties tagged with PropID values
 * from its Props enum. The collection constructors only pass the parent calculator to the base
 * collection, optionally with the parent property and an ID. The cell constructors pass their
 * arguments to CalculatorBase and then make the cell visible.
 */
using LandscapeHelper;
using System;
using System.Reflection;
using Newtonsoft.Json;
using System.Xml.Serialization;
using DRABETRO.BL.Core;

namespace ProValCashflow
{
    // ReSharper disable once InconsistentNaming
    public class cLightCashflowColumnHeaderInfos : ThreadSafeCollection<cLightCashflowColumnHeaderInfo>
    {
        public cLightCashflowColumnHeaderInfos(ICalculator parent) : base(parent)
        {

        }

        public cLightCashflowColumnHeaderInfos(ICalculator parent, Int32 myID) : base(parent, myID)
        {

        }

        public cLightCashflowColumnHeaderInfos(ICalculator parent, PropertyInfo parentProperty)
                                                : base(parent, parentProperty)
        {

        }

        public cLightCashflowColumnHeaderInfos(ICalculator parent,
                                                PropertyInfo parentProperty,
                                                Int32 myID) : base(parent, parentProperty, myID)
        {

        }
    }

    // ReSharper disable once InconsistentNaming
    public class cLightCashflowColumnHeaderInfo : CalculatorBase
    {
        #region Props enum

        /// <summary>
        ///Any new properties should be added to the end of this enum and assigned a new number 
        ///The corresponding properties should be decorated with PropID(ENUM_VALUE_GOES_HERE) to enable them to be calced and dependancies made
        /// </summary>
        public enum Props
        {
            // Calc props
            //
            MySelf = 403000,
            Width = 403001,
            Value = 403002,
            Visible = 403003,
            Tooltip = 403004,
            TopLeft = 403005
        }

        #endregion

        #region "Constructors"

        /// <summary>
        /// This overload has no parent property and delegates to the three-argument constructor, so
        /// a header cell built either way starts visible.
        /// </summary>
        public cLightCashflowColumnHeaderInfo(ICalculator parent,
                                              Int32 propID)
            : this(parent, null, propID)
        {
            
        }

        public cLightCashflowColumnHeaderInfo(ICalculator parent,
                                              PropertyInfo parentProperty,
                                              Int32 propID)
            : base(parent,
                   parentProperty,
                   propID,
                   null,
                   null)
        {
            // Visible must already hold an AnswerLight instance when the base constructor returns,
            // because it is dereferenced here at once. A header cell is therefore shown until
            // something later sets Visible to false.
            Visible.SetValue(true);
        }

        #endregion

        #region "Properties"

        [PropID((Int32)Props.Value)]
        public AnswerLight<String> Value
        {
            get;
            // These setters are internal, so code outside this assembly can read and change the
            // answers but cannot replace the AnswerLight instances themselves.
            internal set;
        }

        [PropID((Int32)Props.TopLeft)]
        public AnswerLight<String> TopLeft
        {
            get;
            internal set;
        }

        [PropID((Int32)Props.Tooltip)]
        public AnswerLight<String> Tooltip
        {
            get;
            internal set;
        }

        [PropID((Int32)Props.Width)]
        public AnswerLight<Double> Width
        {
            get;
            internal set;
        }

        [PropID((Int32)Props.Visible)]
        public AnswerLight<Boolean> Visible
        {
            get;
            internal set;
        }


        #endregion
    }
}
