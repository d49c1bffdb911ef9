using DRABETRO.BL.Core;
using DRABETRO.Utilities;
using ProValCashflow;
using Logging;
using ProValLS.BusinessRules;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.WarningProvider;

namespace ProValLS.BusinessRules
{
  public partial class cUnitType : 
    cPreviewUnitType, 
    Interfaces.IHandoverOffset
  {
    public enum Frequency {Daily, Weekly, Monthly, Quarterly, Yearly }
  }
}
