using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MibeTo
{
    /// <summary>
    /// The popup content in which a spreadable item (Data) is spread over the cashflow: the item, shown through the
    /// data template of its type, and a Close button. IsPopupOpen is bound to the popup that holds it.
    /// </summary>
    public class cLightCashflowSpreadPopup : UserControl
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(cLightCashflowSpreadPopup));
        /// <summary>
        /// Binds two-way by default, so the false set by the Close button reaches the bound popup
        /// without Mode=TwoWay on that binding.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(cLightCashflowSpreadPopup),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public cLightCashflowSpreadPopup()
        {
            ContentPresenter data = new ContentPresenter();
            // The source is the control itself, not its DataContext, so the item shows whatever
            // DataContext the control inherits. The presenter picks the data template by the
            // item's type.
            data.SetBinding(ContentPresenter.ContentProperty, new Binding("Data") { Source = this });
            Button close = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0) };
            close.Click += (s, e) => IsPopupOpen = false;

            StackPanel panel = new StackPanel();
            panel.Children.Add(data);
            panel.Children.Add(close);
            Content = new Border { Background = SystemColors.WindowBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(6), Child = panel };
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }
    }
}
