using System;
using System.Windows.Data;

namespace Landscape
{
    /// <summary>
    /// Converter for the IsTextBox attribute
    /// </summary>
    public class IsTextBoxConverter : IValueConverter
    {
        #region IValueConverter Members

        ///<summary>
        ///Converts a value.
        ///</summary>
        ///<returns>
        ///A converted value. If the method returns null, the valid null value is used.
        ///</returns>
        ///<param name="value">The value produced by the binding source.</param>
        ///<param name="targetType">The type of the binding target property.</param>
        ///<param name="parameter">The converter parameter to use.</param>
        ///<param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // String and Number both show the text box, so a number is entered as text. A null
            // value or a value of another type skips the cast and collapses it.
            if (value is Data.GlobalTypes)
                if ( (Data.GlobalTypes)value == Data.GlobalTypes.String || (Data.GlobalTypes)value == Data.GlobalTypes.Number)
                    return System.Windows.Visibility.Visible;

            // Boolean, Date and any other value end here, so the box takes no layout space.
            return System.Windows.Visibility.Collapsed;
        }

        ///<summary>
        ///Converts a value.
        ///</summary>
        ///<returns>
        ///A converted value. If the method returns null, the valid null value is used.
        ///</returns>
        ///<param name="value">The value that is produced by the binding target.</param>
        ///<param name="targetType">The type to convert to.</param>
        ///<param name="parameter">The converter parameter to use.</param>
        ///<param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible stands for both String and Number, so there is no single type to return.
            // This method always returns null.
            return null;
        }

        #endregion
    }
}
