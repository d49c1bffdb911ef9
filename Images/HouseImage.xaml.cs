/*
 * Image control whose first instance loads the XAML and shares its resources with all later ones.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images {
    /// <summary>
    /// Interaction logic for HouseImage.xaml
    /// </summary>
    public partial class HouseImage : UserControl {
        /// <summary>
        /// Registered default is false, but each instance sets it true in the constructor.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded",
                                            typeof(bool), typeof(HouseImage),
                                            new UIPropertyMetadata(false));

        public bool IsImageLoaded {
            get => (bool)GetValue(IsImageLoadedProperty);

            set => SetValue(IsImageLoadedProperty,
                        value);
        }

        private static HouseImage master;

        public HouseImage() {
            IsImageLoaded = true;

            if (master == null) {
                InitializeComponent();
                master = this;
            } else {
                // Later instances skip InitializeComponent, so they build no XAML content; they
                // hold the master's ResourceDictionary by reference.
                Resources = master.Resources;
            }
        }
    }
}
