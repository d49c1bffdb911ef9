using System.Windows.Controls;

namespace Images
{
    /// <summary>
    /// The "add" image (PPLifeCycleCosts). The art is missing: a blank placeholder like its neighbours.
    /// </summary>
    public partial class Add : UserControl
    {
        public Add()
        {
            // Loads the markup of Add.xaml, which this partial class is paired with.
            this.InitializeComponent();
        }
    }
}
