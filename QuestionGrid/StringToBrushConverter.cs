using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Interfaces;
using Landscape.Data;

namespace QuestionGrid
{
    /// <summary>
    /// A product type (or its name) to the background colour of its cells: the colour of the product type of that name.
    /// </summary>
    public class StringToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Takes a ProductType as it is, or looks one up by the ptName of another IProductType or
        /// by a plain string. Null, an empty name, an unknown name or any other value gives
        /// Brushes.Transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var product = value as ProductType;
            if (product == null)
            {
                string name = value is IProductType ? ((IProductType)value).ptName : value as string;
                if (!string.IsNullOrEmpty(name))
                    product = Connection.Context.ProductTypes.FirstOrDefault(p => p.ptName == name);
            }
            return product == null ? Brushes.Transparent : product.BackgroundColour;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One way only: a brush never maps back, so the source is left as it is.
            return Binding.DoNothing;
        }
    }
}
