 /*
  * A WPF converter that binds a PermissionType to a set of boolean options, such as radio buttons,
  * chosen by a numeric ConverterParameter. Convert answers whether the value equals the type named
  * by the parameter. ConvertBack casts the parameter number to PermissionType. Any exception is
  * logged, and false is returned.
  */
 namespace Landscape.Plugin
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using LandscapeHelper;

    public class PermissionTypeConverter:IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Parameter 1 means Editable, 2 means ReadOnly and 3 means Hidden. For example,
                // parameter "2" with a ReadOnly value gives true. Matching is done on the names'
                // text, not on numeric values.
                switch (Int32.Parse(parameter.ToString()))
                {
                    case 1:
                        return value.ToString() == PermissionType.Editable.ToString();

                    case 2:
                        return value.ToString() == PermissionType.ReadOnly.ToString();

                    case 3:
                        return value.ToString() == PermissionType.Hidden.ToString();
                }
                // A parameter number other than 1 to 3 reaches this point and yields false.
                DebugOnlyBase.Break();
                return false;
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => ex.ToString());
                return false;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A true value is turned into the PermissionType whose numeric value equals the
                // parameter number.
                if ((Boolean)(value) == true)
                    return (PermissionType)Int32.Parse(parameter.ToString());

                // A false value is handed back unchanged.
                return value;
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => ex.ToString());
                return false;
            }
        }

        #endregion
    }
}
