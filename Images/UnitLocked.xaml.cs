/*
 * Image control whose first instance loads the XAML and then lends its resources to every later
 * instance, with a load flag and a Colour brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images {
    /// <summary>
    /// Interaction logic for UnitLocked.xaml
    /// </summary>
    public partial class UnitLocked : UserControl {
        /// <summary>
        /// Default false from registration is overridden in the constructor, which sets true
        /// locally on each instance.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded",
                                            typeof(bool), typeof(UnitLocked),
                                            new UIPropertyMetadata(false));

        public bool IsImageLoaded {
            get => (bool)GetValue(IsImageLoadedProperty);

            set => SetValue(IsImageLoadedProperty,
                        value);
        }

        /// <summary>
        /// Black is the value until one is set or bound.
        /// </summary>
        public static readonly DependencyProperty ColourProperty =
            DependencyProperty.Register("Colour",
                                            typeof(Brush), typeof(UnitLocked),
                                            new PropertyMetadata(Brushes.Black));

        public Brush Colour {
            get => (Brush)GetValue(ColourProperty);

            set => SetValue(ColourProperty,
                        value);
        }

        private static UnitLocked master;

        public UnitLocked() {
            IsImageLoaded = true;

            if (master == null) {
                InitializeComponent();
                master = this;
            } else {
                // Instances after the master never run InitializeComponent, so they build no XAML
                // content; they share the master's ResourceDictionary by reference, so an edit
                // affects all of them.
                Resources = master.Resources;
            }
        }
    }
}
