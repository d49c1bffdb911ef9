/*
 * A user control that loads its XAML once, in the first instance it creates, and gives each later
 * instance that instance's resource dictionary instead.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images;

/// <summary>
///     Interaction logic for DownImage.xaml
/// </summary>
public partial class DownImage : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
        DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(DownImage),
                                    new UIPropertyMetadata(false));

    private static DownImage master;

    public DownImage()
    {
        // Replaces the false default from the registration, so each new instance starts as true.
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
