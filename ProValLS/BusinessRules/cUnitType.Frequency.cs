/*
 * Adds to the partial cUnitType a Frequency enum of five periods, ordered from shortest to
 * longest.
 */
using DRABETRO.BL.Core;
using ProValCashflow;
using ProValLS.BusinessRules;
using System.Xml.Serialization;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{
  public partial class cUnitType : 
    cPreviewUnitType, 
    Interfaces.IHandoverOffset
  {
    /// <summary>
    /// No values are given, so they run from 0 for Daily to 4 for Yearly.
    /// </summary>
    public enum Frequency {Daily, Weekly, Monthly, Quarterly, Yearly }
  }
}
