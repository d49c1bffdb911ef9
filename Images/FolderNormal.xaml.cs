/*
 * Image control whose first instance loads the XAML and then lends its resources to every later
 * instance, with a load flag and a Colour brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images {
    /// <summary>
    /// Interaction logic for FolderNormal.xaml
    /// </summary>
    public partial class FolderNormal : UserControl {

        /// <summary>
        /// False is only the registered default; the constructor writes true as a local value on
        /// each instance.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded",
                                            typeof(bool), typeof(FolderNormal),
                                            new UIPropertyMetadata(false));

        public bool IsImageLoaded {
            get => (bool)GetValue(IsImageLoadedProperty);

            set => SetValue(IsImageLoadedProperty,
                        value);
        }

        /// <summary>
        /// Black whenever no value is set or bound.
        /// </summary>
        public static readonly DependencyProperty ColourProperty =
            DependencyProperty.Register("Colour",
                                            typeof(Brush), typeof(FolderNormal),
                                            new PropertyMetadata(Brushes.Black));

        public Brush Colour {
            get => (Brush)GetValue(ColourProperty);

            set => SetValue(ColourProperty,
                        value);
        }

        private static FolderNormal master;

        public FolderNormal() {
            IsImageLoaded = true;

            if (master == null) {
                InitializeComponent();
                master = this;
            } else {
                // Skipping InitializeComponent means this instance builds none of the XAML
                // content; it reuses the master's ResourceDictionary object, so one edit to that
                // dictionary reaches every instance.
                Resources = master.Resources;
            }
        }
    }
}
