/*
 * Implements IProductType with a caller-given name and a new random Guid per instance; every flag
 * except the rent-cap one reads true and the background is white.
 */
using Interfaces;
using System;
using System.Windows.Media;

namespace Landscape.ProVal.BusinessRules.New
{
    public class TempProduct : IProductType
    {
        private string name;
        private Guid _id = Guid.NewGuid();

        public TempProduct(string name)
        {
            this.name = name;
        }

        public Guid ptID { get { return _id; } }
        public string ptName { get { return name; } }
        public Brush BackgroundColour { get { return Brushes.White; } }
        public bool ptSale { get { return true; } }
        public bool ptRented { get { return true; } }
        public bool ptCommercial { get { return true; } }
        public bool ptSharedOwnership { get { return true; } }
        public bool ptIsVisible { get { return true; } }
        /// <summary>
        /// This is the only settable member, and it stays false until a caller sets it.
        /// </summary>
        public bool ptCapAtLHA { get; set; }
        public bool ptCapAtRentCap { get { return false; } }
    }
}
