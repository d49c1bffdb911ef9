using ProValCashflow;
using DRABETRO.BL.Core;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Implementers load their manual spreading data on demand through this call.
    /// </summary>
    public interface IManualSpreading
    {
        /// <summary>
        /// Loads the manual spreading.
        /// </summary>
        void LoadManualSpreading();
    }
}
