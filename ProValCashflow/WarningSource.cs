/*
 * Implements the warning-source interface with only a settable source name.
 */
using DRABETRO.BL.Core;

namespace ProValCashflow
{
    public class WarningSource: IWarningSource
    {

        #region Properties
        public string SourceName { get; set; }
        #endregion //Properties

    }
}
