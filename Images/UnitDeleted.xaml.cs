/*
 * Image control whose first instance loads the XAML and then lends its resources to every later
 * instance, with a load flag and a Colour brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images {
    /// <summary>
    /// Interaction logic for UnitDeleted.xaml
    /// </summary>
    public partial class UnitDeleted : UserControl {

        /// <summary>
        /// Registered with false as its default, yet the constructor sets it true as a local value
        /// on each instance.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded",
                                            typeof(bool), typeof(UnitDeleted),
                                            new UIPropertyMetadata(false));

        public bool IsImageLoaded {
            get => (bool)GetValue(IsImageLoadedProperty);

            set => SetValue(IsImageLoadedProperty,
                        value);
        }

        /// <summary>
        /// Stays black until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty ColourProperty =
            DependencyProperty.Register("Colour",
                                            typeof(Brush), typeof(UnitDeleted),
                                            new PropertyMetadata(Brushes.Black));

        public Brush Colour {
            get => (Brush)GetValue(ColourProperty);

            set => SetValue(ColourProperty,
                        value);
        }

        private static UnitDeleted master;

        public UnitDeleted() {
            IsImageLoaded = true;

            if (master == null) {
                InitializeComponent();
                master = this;
            } else {
                // Later instances skip InitializeComponent and so build none of the XAML content;
                // they hold the master's ResourceDictionary by reference, so one edit reaches all
                // of them.
                Resources = master.Resources;
            }
        }
    }
}
