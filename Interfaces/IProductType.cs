/*
 * A product type with a WPF Brush background and flags for sale, rent, commercial use, shared
 * ownership, visibility and caps; only the LHA cap flag is settable.
 */
using System;
using System.Windows.Media;

namespace Interfaces
{
    public interface IProductType
    {
        Guid ptID { get; }
        string ptName { get; }
        Brush BackgroundColour { get; }
        bool ptSale { get; }
        bool ptRented { get; }
        bool ptCommercial { get; }
        bool ptSharedOwnership { get; }
        bool ptIsVisible { get; }
        bool ptCapAtLHA { get; set; }
        bool ptCapAtRentCap { get; }
    }
}
