/*
 * Keeps one margin for a year and turns it into an effective rate by adding the base rate of its
 * parent ToYearMargins.
 */
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
  [PriorityQueue(PriorityQueues.Valuation)]
  public class ToYearMargin : ToYear
  {
    public QueueNode QueueNode_CalculateEffectiveRate { get; set; }

    public ToYearMargin(ICalculator parent, int propID) : this(parent, null, propID)
    {

    }

    public ToYearMargin(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
    {
      // A new margin starts at the last allowed year, the same bound the parent collection uses as
      // its MaxYear.
      this.Year.SetValue((short)Helper.MAX_LTCF_YEARS);
      // Zeros are still serialized, because a zero margin is a real value and not an empty one.
      this.Value.serializeZeros = true;
    }


    [PropID(6387)]
    public AnswerLight<decimal> EffectiveRate { get; set; }

    [DependsOn(6384)]
    public void CalculateEffectiveRate()
    {
      // A missing margin counts as zero, so a base rate of 2.5 with no margin gives an effective
      // rate of 2.5. Without a ToYearMargins parent, only debug builds break, and the rate is left
      // as it was.
      if (this.ParentElement is ToYearMargins oParent)
        this.EffectiveRate.SetValue(oParent.BaseRate.GetValue() + this.Value.GetValue().GetValueOrDefault());
      else
        LandscapeHelper.DebugOnlyBase.Break();
    }
  }
}
