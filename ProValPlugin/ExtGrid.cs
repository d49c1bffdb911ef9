using Landscape.Helper;
using System.Windows;
using System.Windows.Controls;

namespace ProValPlugin
{
    public class ExtGrid : Grid
    {
        public double ExtHeight
        {
            get { return (double)GetValue(ExtHeightProperty); }
            set { SetValue(ExtHeightProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ExtHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExtHeightProperty =
            DependencyProperty.Register("ExtHeight", typeof(double), typeof(ExtGrid), new UIPropertyMetadata(0.0));

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // ExtHeight mirrors ActualHeight as a writable dependency property and is refreshed
            // after every layout size change. It stays 0.0 until the first render.
            ExtHeight = ActualHeight;
        }
    }
}
