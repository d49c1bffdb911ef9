/*
 * Image control whose first instance loads the XAML and shares its resources with all later ones.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images {
    /// <summary>
    /// Interaction logic for LifeCycleCost.xaml
    /// </summary>
    public partial class LifeCycleCost : UserControl {

        /// <summary>
        /// The constructor overrides the false default, so every instance starts with true.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded",
                                            typeof(bool), typeof(LifeCycleCost),
                                            new UIPropertyMetadata(false));

        public bool IsImageLoaded {
            get => (bool)GetValue(IsImageLoadedProperty);

            set => SetValue(IsImageLoadedProperty,
                        value);
        }

        private static LifeCycleCost master;

        public LifeCycleCost() {
            IsImageLoaded = true;

            if (master == null) {
                InitializeComponent();
                master = this;
            } else {
                // Without InitializeComponent this instance has no XAML content; it shares the
                // master's ResourceDictionary object, so edits reach all instances.
                Resources = master.Resources;
            }
        }
    }
}
