/*
 * A user control that loads its XAML only for the first instance and lets each later one reuse
 * that instance's resource dictionary.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images;

/// <summary>
///     Interaction logic for UpImage.xaml
/// </summary>
public partial class UpImage : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
        DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(UpImage),
                                    new UIPropertyMetadata(false));

    private static UpImage master;

    public UpImage()
    {
        // Each constructor sets the flag to true, overriding the false metadata default.
        IsImageLoaded = true;
        if (master is null)
        {
            InitializeComponent();
            master = this;
        }
        else
        {
            Resources = master.Resources;
        }
    }

    public bool IsImageLoaded
    {
        get => (bool)GetValue(IsImageLoadedProperty);

        set => SetValue(IsImageLoadedProperty, value);
    }
}
