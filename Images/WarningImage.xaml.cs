/*
 * Shows the warning icon and gives every instance an IsImageLoaded property that starts true. Only
 * the first instance built loads its XAML and becomes the shared source, and later instances take
 * its Resources instead.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images
{
    /// <summary>
    /// Interaction logic for WarningImage.xaml
    /// </summary>
    public partial class WarningImage : UserControl
    {
        /// <summary>
        /// Dependency property behind IsImageLoaded. Its default is false until a constructor sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsImageLoadedProperty = DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(WarningImage), new UIPropertyMetadata(false));

        /// <summary>
        /// The first instance created in the process. It is static, so all later instances share
        /// it.
        /// </summary>
        private static WarningImage master;

        public WarningImage()
        {
            IsImageLoaded = true;
            if (master == null)
            {
                this.InitializeComponent();
                master = this;
            }
            else
            {
                this.Resources = master.Resources;
            }
        }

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
