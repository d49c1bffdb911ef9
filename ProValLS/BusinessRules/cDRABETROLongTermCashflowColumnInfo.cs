/*
 * Describes a long-term cashflow column that takes all its behaviour from the light cashflow
 * column base and changes only its width.
 */
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public class cDRABETROLongTermCashflowColumnInfo : ProValCashflow.cLightCashflowColumnInfo
    {
        public enum PropertyIDs : int
        {
            Instance = 402000
        }

        public cDRABETROLongTermCashflowColumnInfo(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }

        public cDRABETROLongTermCashflowColumnInfo(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
            // Runs after the base constructor, so the width of 70 replaces any width the base set.
            Width.SetValue(70.0);
        }
    }
}
