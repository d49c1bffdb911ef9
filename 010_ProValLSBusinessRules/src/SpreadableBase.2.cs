using ProValCashflow;
using ProValLS.CashflowImport;
using DRABETRO.BL.Core;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public interface IManualSpreading
    {
        /// <summary>
        /// Loads the manual spreading.
        /// </summary>
        void LoadManualSpreading();
    }

    [XmlInclude(typeof(SpreadableBase))]
    public abstract partial class SpreadableBase: cProValBase, IManualSpreading
    {
        public SpreadableBase(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        { }

        public abstract void LoadManualSpreading();
    }
}
