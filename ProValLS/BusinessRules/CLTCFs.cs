using System.Reflection;
using System.Xml.Serialization;

using DRABETRO.BL.Core;
using Interfaces;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Every item added here is also put into the parent's InternalItems, at most once.
    /// ParentElement must be a cLTCFBase, or the `as` cast gives null and the Add call throws
    /// NullReferenceException.
    /// </summary>
    public class LTCFItems : ThreadSafeCollection<cLTCFItemBase>
    {
        public LTCFItems(ICalculator parent) : base(parent)
        {
            
        }

        public override void Add(cLTCFItemBase item)
        {
            base.Add(item);
            // The Contains check lets items that already came from InternalItems, as in Items
            // below, be re-added without being listed twice.
            if (!(this.ParentElement as cLTCFBase).InternalItems.Contains(item))
                (this.ParentElement as cLTCFBase).InternalItems.Add(item);
        }
    }

    /// <summary>
    /// An unadorned version of cLTCFBase to support saxs export
    /// </summary>
    /// <remarks> There was a problem with saxs export serializing the ultimate ancestor of all ProVal
    /// classes. To overcome this the saxs export includes instance of this simpler version of the 
    /// class instead</remarks> 
    public class cExportableLTCFBase : cLTCFBase
    {
        public cExportableLTCFBase(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }
        public cExportableLTCFBase(ICalculator parent, PropertyInfo parentProperty, int propID) :
            base(parent, parentProperty, propID)
        {

        }
        /// <summary>
        /// The collection of ProVal specific instances corresponding to the internal items
        /// </summary>
        public LTCFItems Items
        {
            get
            {
                // A new collection is built on every read. Items added to it later still reach
                // InternalItems through LTCFItems.Add.
                LTCFItems retVal = new LTCFItems(this);
                foreach (ILTCFItemClassic item in this.InternalItems)
                {
                    retVal.Add(item as cLTCFItemBase);
                }
                return retVal;
            }
            private set { }
        }

        public override string saxGetElementPropertyName(string name)
        {
            return base.saxGetElementPropertyName(name);
        }
    }
}
