/*
 * A user control with a brush-valued Colour property that defaults to black. Its first instance
 * loads the XAML, and each later instance only reuses that instance's resource dictionary.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images;

/// <summary>
///     Interaction logic for AppraisalDeleted.xaml
/// </summary>
public partial class AppraisalDeleted : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
        DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(AppraisalDeleted),
                                    new UIPropertyMetadata(false));

    public static readonly DependencyProperty ColourProperty =
        DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalDeleted),
                                    new PropertyMetadata(Brushes.Black));

    private static AppraisalDeleted master;

    public AppraisalDeleted()
    {
        // Overrides the false metadata default, so each instance reads true as soon as it is
        // built.
        IsImageLoaded = true;
        if (master is null)
        {
            InitializeComponent();
            master = this;
        }
        else
        {
            // Later instances skip InitializeComponent, so they get no XAML content of their own,
            // only the same dictionary object the first instance holds.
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
