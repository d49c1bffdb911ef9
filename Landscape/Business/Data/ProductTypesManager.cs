/*
 * Keeps the product types, sorted by name, and the selected region for the products page. Each
 * create or delete is written at once through SubmitChanges on the page's context. The bound list
 * and the restart flag change only after the submit returns, so a submit that throws leaves both
 * as they were.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    /// <summary>
    /// The product types and regions of the products property page, changed in a transaction of its own context.
    /// </summary>
    public class ProductTypesManager : PropertyPageBase
    {
        ObservableCollection<ProductType> _ProductTypes;
        Region _CurrentRegion;

        /// <summary>Set when product types were added or deleted: the program must be restarted to use them.</summary>
        public bool _ProductTypesHaveChanged = false;

        public enum Props
        {
            /// <summary>
            /// Passed to OnChange and to the PropID attributes to tag which property changed.
            /// </summary>
            ProductTypes = 39488901, CurrentRegion = 39488902
        }

        public ProductTypesManager()
        {
            ProductTypes = new ObservableCollection<ProductType>(Context.ProductTypes.OrderBy(pt => pt.ptName));
        }

        [PropIDAttribute((int)Props.ProductTypes)]
        public ObservableCollection<ProductType> ProductTypes
        {
            get { return _ProductTypes; }
            set
            {
                if (_ProductTypes == value) return;
                _ProductTypes = value;
                OnChange((int)Props.ProductTypes, value);
            }
        }

        [PropIDAttribute((int)Props.CurrentRegion)]
        public Region CurrentRegion
        {
            get { return _CurrentRegion; }
            set
            {
                if (_CurrentRegion == value) return;
                _CurrentRegion = value;
                OnChange((int)Props.CurrentRegion, value);
            }
        }

        public ProductType CreateProductType(string name)
        {
            var pt = new ProductType()
            {
                ptID = Guid.NewGuid(),
                ptName = name,
                ptIsVisible = true,
            };
            Context.InsertOnSubmit(pt);
            // Submitted before the list is touched, so the bound list never shows a type whose
            // insert failed.
            SubmitChanges();
            ProductTypes.Add(pt);
            _ProductTypesHaveChanged = true;
            return pt;
        }

        public void DeleteProductType(ProductType pt)
        {
            // A null argument is ignored: nothing is deleted and the restart flag is not set.
            if (pt == null) return;
            pt.DeleteOnSubmit(Context);
            SubmitChanges();
            ProductTypes.Remove(pt);
            _ProductTypesHaveChanged = true;
        }

        public void DeleteRegion(Region region)
        {
            if (region == null) return;
            region.DeleteOnSubmit(Context);
            SubmitChanges();
            // A selected region that was deleted is cleared, so the page does not keep pointing at
            // it. Regions are not held in a list here, so nothing else needs removing.
            if (CurrentRegion == region)
                CurrentRegion = null;
        }
    }
}
