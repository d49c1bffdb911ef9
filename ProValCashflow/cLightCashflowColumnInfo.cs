/*
 * Represents one cell of a light cashflow row: a decimal Value plus display width, opacity and
 * help text, each held as an AnswerLight tagged with a PropID. The constructor hooks the changing
 * and changed notifications of the object inside Value. The changing handler records the old
 * amount. The changed handler adds the difference to ParentCell and, when the amount really moved,
 * asks the owning row to raise a calculation signal. PrepareInitialisation takes the owning row
 * from the parent, and Dispose unhooks both handlers and drops that reference.
 */
using LandscapeHelper;
using System;
using System.Reflection;
using Newtonsoft.Json;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using System.ComponentModel;
using Interfaces;

namespace ProValCashflow
{
    public class cLightCashflowColumnInfo : CalculatorBase, ICashflowMonth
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
            MySelf = 402000,
            Value = 402001,
            Width = 402002,
            Opacity = 402003,
            HelpText = 402004
        }

        #endregion


        #region "Protected variables"

        /// <summary>
        /// Last amount that raised a calculation signal. It is null until the first change, so the
        /// first change always signals.
        /// </summary>
        private Decimal? _PreviousValue = null;

        /// <summary>
        /// Amount captured just before each change. The changed handler subtracts it from the new
        /// amount to get the delta that is added to ParentCell.
        /// </summary>
        private Decimal _Value = 0;

        [XmlIgnore]
        [JsonIgnore]
        public cLightCashflowItemInfo Item
        {
            get;
            protected set;
        }

        #endregion

        #region "Public variables"

        /// <summary>
        /// Optional aggregate cell that receives each change in this cell as a delta rather than as
        /// an absolute value, so several cells can feed one running total.
        /// </summary>
        public cLightCashflowColumnInfo ParentCell;

        #endregion

        #region "Constructors"

        public cLightCashflowColumnInfo(ICalculator parent,
                                        Int32 propID)
                                        : this(parent, (PropertyInfo)null, propID)
        {
        }

        public cLightCashflowColumnInfo(ICalculator parent,
                                        PropertyInfo parentProperty,
                                        Int32 propID)
                                        : base(parent,
                                        parentProperty,
                                        propID,
                                        null,
                                        null)
        {
            ((BindableBase)(this.Value.Value)).PropertyChanging += Value_PropertyChanging;
            ((BindableBase)(this.Value.Value)).PropertyChanged += Value_PropertyChanged;
        }

        protected override void PrepareInitialisation(ICalculator parent)
        {
            // Item stays null when the parent is not a cLightCashflowItemInfo.
            Item = parent as cLightCashflowItemInfo;
        }

        #endregion

        #region "Public properties"

        public Int32 ColumnNumber
        {
            get;
            set;
        }

        [PropID((Int32)Props.Value)]
        public AnswerLight<Decimal> Value
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((Int32)Props.Width)]
        public AnswerLight<Double> Width
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((Int32)Props.Opacity)]
        public AnswerLight<Double> Opacity
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((Int32)Props.HelpText)]
        public AnswerLight<String> HelpText
        {
            get;
            internal set;
        }

        #endregion

        #region "Private methods"

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Value == null)
            {
                return;
            }

            // Example: the amount goes from 10 to 15, so difference is 5, and a ParentCell holding
            // 100 becomes 105.
            Decimal difference = Value.GetValue() - this._Value;

            if (ParentCell != null)
            {
                ParentCell.Value.SetValue(ParentCell.Value.GetValue() + difference);
            }

            // A notification that leaves the amount equal to _PreviousValue raises no further
            // calculation signal.
            if (_PreviousValue == null || _PreviousValue.Value != (Decimal)Value)
            {
                _PreviousValue = (Decimal)Value;
                Item.SetCalcSignal();
            }
        }

        private void Value_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (Value != null)
            {
                _Value = Value.GetValue();
            }
        }

        #endregion

        #region "Public methods"

        public override void Dispose()
        {
            // Both handlers are removed only while Value and its inner object still exist, so
            // disposing a partly built cell skips the unhooking.
            if (Value != null && Value.Value != null)
            {
                ((BindableBase)(this.Value.Value)).PropertyChanging -= Value_PropertyChanging;
                ((BindableBase)(this.Value.Value)).PropertyChanged -= Value_PropertyChanged;
            }

            Item = null;

            base.Dispose();
        }

        /// <summary>
        /// Cells that stand for a month must override this, because the base cell has no date and
        /// throws.
        /// </summary>
        public virtual DateTime GetDate()
        {
            throw new ApplicationException("This needs to be overridden");
        }

        public Decimal GetValue()
        {
            return Value.GetValue();
        }

        public void SetValue(Decimal value)
        {
            Value.SetValue(value);
        }

        #endregion
    }
}
