/*
 * Holds the per-year margins under one shared base rate, and refreshes every effective rate when
 * that base rate changes.
 */
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
  [PriorityQueue(PriorityQueues.Valuation)]
  public class ToYearMargins : ToYearsBase<ToYearMargin>
  {
    public QueueNode QueueNode_CalculateEffectiveRates { get; set; }

    public ToYearMargins(ICalculator parent, int propID) : this(parent, null, propID)
    {

    }

    public ToYearMargins(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) 
      : base(parent, parentProperty, propID)
    {
      this.MaxYear = (short)Helper.MAX_LTCF_YEARS;
    }

    protected override ToYearMargin CreateNew()
    {
      // Passing this as the parent lets the item's own CalculateEffectiveRate find BaseRate
      // through ParentElement.
      return new ToYearMargin(this, 6381);
    }

    [PropID(6386)]
    public Answer<decimal> BaseRate { get; set; }

    [DependsOn(6386)]
    public void CalculateEffectiveRates()
    {
      // Uses the same sum as ToYearMargin.CalculateEffectiveRate: a null margin counts as zero,
      // plus BaseRate.
      foreach (var oItem in this)
        oItem.EffectiveRate.SetValue(oItem.Value.GetValue().GetValueOrDefault() + this.BaseRate.GetValue());
    }
         
  }
}
