/*
 * The first Tick built loads its XAML and becomes a static master, and later instances skip
 * InitializeComponent and reuse the master's Resources. IsImageLoaded is a bool dependency
 * property that defaults to false and is set true by every constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images
{
    public partial class Tick : UserControl
    {
        public Tick()
        {
            this.IsImageLoaded = true;

            if (master == null)
            {
                this.InitializeComponent();
                master = this;
                return;
            }
            else
            {
                // Later instances never call InitializeComponent, so they take the master's
                // resource dictionary instead of loading their own XAML.
                this.Resources = master.Resources;
            }
        }

        static Tick master;

        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded", typeof(bool),
            typeof(Tick), new UIPropertyMetadata(false));

        public bool IsImageLoaded
        {
            get
            {
                return (bool)GetValue(IsImageLoadedProperty);
            }
            set
            {
                SetValue(IsImageLoadedProperty, value);
            }
        }
    }
}
