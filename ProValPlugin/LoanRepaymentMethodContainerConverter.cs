/*
 * Turns any bound value into a LoanRaymentMethodContainer element whose Header holds the value's
 * text, for use in WPF bindings, while converting back yields null. The container is a
 * FrameworkElement with a Header dependency property, and its ToString returns that header, so it
 * shows as plain text wherever it is displayed.
 */
namespace ProValPlugin
{
    using Landscape;
    using LandscapeHelper;
    using System;
    using System.Globalization;
    using System.Windows;

    public class LoanRepaymentMethodContainerConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // A null value becomes an empty header instead of failing on ToString.
            return new LoanRaymentMethodContainer { Header = (value ?? "").ToString() };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return null;
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());

                DebugOnlyBase.Break();
                return null;
            }
        }
    }



    public class LoanRaymentMethodContainer : System.Windows.FrameworkElement
    {

        /// <summary>
        /// Header defaults to null, so ToString also returns null until a header is set.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(System.String), typeof(LoanRaymentMethodContainer), new UIPropertyMetadata(null));


        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public override string ToString()
        {
            return this.Header;
        }
    }



}
