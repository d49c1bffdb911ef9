/*
 * A user control with an IsImageLoaded flag and a Colour brush that defaults to black. The first
 * instance runs the XAML load and is remembered statically, and later instances copy only its
 * resource dictionary reference.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images;

/// <summary>
///     Interaction logic for AppraisalLocked.xaml
/// </summary>
public partial class AppraisalLocked : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
        DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(AppraisalLocked),
                                    new UIPropertyMetadata(false));

    public static readonly DependencyProperty ColourProperty =
        DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalLocked),
                                    new PropertyMetadata(Brushes.Black));

    private static AppraisalLocked master;

    public AppraisalLocked()
    {
        // The registered default is false; this constructor sets it to true before any XAML is
        // loaded.
        IsImageLoaded = true;
        if (master is null)
        {
            InitializeComponent();
            master = this;
        }
        else
        {
            // Only resources are shared here; content from the XAML is not built for this
            // instance.
            Resources = master.Resources;
        }
    }

    public bool IsImageLoaded
    {
        get => (bool)GetValue(IsImageLoadedProperty);

        set => SetValue(IsImageLoadedProperty, value);
    }

    public Brush Colour
    {
        get => (Brush)GetValue(ColourProperty);

        set => SetValue(ColourProperty, value);
    }
}
