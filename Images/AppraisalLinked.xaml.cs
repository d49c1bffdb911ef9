/*
 * A user control exposing IsImageLoaded and a Colour brush that defaults to black. Loading of its
 * XAML happens once, in the first instance, and later instances share that instance's resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images;

/// <summary>
///     Interaction logic for AppraisalLinked.xaml
/// </summary>
public partial class AppraisalLinked : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
        DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(AppraisalLinked),
                                    new UIPropertyMetadata(false));

    public static readonly DependencyProperty ColourProperty =
        DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalLinked),
                                    new PropertyMetadata(Brushes.Black));

    private static AppraisalLinked master;

    public AppraisalLinked()
    {
        IsImageLoaded = true;
        // Construction order decides the roles: the first instance becomes master, and every
        // instance built after it takes the second branch.
        if (master == null)
        {
            InitializeComponent();
            master = this;
        }
        else
        {
            // Assigns the same ResourceDictionary reference, so a change made through any
            // instance's Resources shows in all of them.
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
