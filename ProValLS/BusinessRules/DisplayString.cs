/*
 * Pairs a stored value with the text shown for it: ToString gives the display text and ToolTip
 * gives the value.
 */
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public class DisplayString : cProValBase
    {
        public enum Props
        {
                StringToDisplay = 85764856,
                StringValue = 85764857
            }	
	
        #region Answers
        [PropID((int)Props.StringToDisplay)]
        public Answer<string> StringToDisplay { get; internal set; }

        [PropID((int)Props.StringValue)]
        public Answer<string> StringValue { get; internal set; }

        public string ToolTip
        {
            get
            {
                return StringValue.GetValue();
            }
        }
        #endregion //Answers

        #region Constructors
        /// <summary>
        /// The arguments run value first and display second, the reverse of the property order
        /// above; swapping them at a call site shows the value and puts the label in the tooltip.
        /// </summary>
        public DisplayString(string value, string display)
            : base(null, -2147483648, null)
        {
            this.StringToDisplay.SetValue(display);
            this.StringValue.SetValue(value);
        }
        #endregion //Constructors

        #region ToString
        public override string ToString()
        {
            return StringToDisplay.GetValue();
        }
        #endregion //ToString
    }
}
