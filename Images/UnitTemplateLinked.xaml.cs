/*
 * Image control whose first instance loads the XAML and then lends its resources to every later
 * instance, with a load flag and a Colour brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images {
    /// <summary>
    /// Interaction logic for UnitTemplateLinked.xaml
    /// </summary>
    public partial class UnitTemplateLinked : UserControl {

        /// <summary>
        /// Registered with false as its default, yet the constructor sets it true as a local value
        /// on each instance.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty =
            DependencyProperty.Register("IsImageLoaded",
                                            typeof(bool), typeof(UnitTemplateLinked),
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
                                            typeof(Brush), typeof(UnitTemplateLinked),
                                            new PropertyMetadata(Brushes.Black));

        public Brush Colour {
            get => (Brush)GetValue(ColourProperty);

            set => SetValue(ColourProperty,
                        value);
        }

        /// <summary>
        /// Holds the first instance constructed; once set it is never cleared here.
        /// </summary>
        private static UnitTemplateLinked master;

        public UnitTemplateLinked() {
            IsImageLoaded = true;

            if (master == null) {
                InitializeComponent();
                master = this;
            } else {
                // Later instances skip InitializeComponent and build none of the XAML content;
                // they hold the master's ResourceDictionary by reference, so one edit reaches all
                // of them.
                Resources = master.Resources;
            }
        }
    }
}
