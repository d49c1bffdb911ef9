/*
 * The ways an amount can be entered, from a lump sum to per-area and per-person rates, each with a
 * display Description.
 */
using System.ComponentModel;

namespace Interfaces
{
    /// <summary>
    /// Values run 0–7 with LumpSum as zero, so default(InputBasis) is LumpSum.
    /// </summary>
    public enum InputBasis
    {
        [Description("Lump sum")]
        LumpSum = 0,
        
        [Description("% TSC")]
        PercentOfTSC = 1,
        
        [Description("per unit")]
        PerUnit = 2,
        
        [Description("per person")]
        PerPerson = 3,
        
        [Description("per m²")]
        PerSquareMetre = 4,
        
        [Description("per acre")]
        PerAcre = 5,

        [Description("unit cost")]
        UnitCost = 6,

        [Description("actual")]
        Actual = 7,
    }
}
