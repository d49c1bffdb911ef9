/*
 * A user control whose first instance runs InitializeComponent and becomes the static master,
 * while later instances only share the master's resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images;

/// <summary>
/// Interaction logic for FolderImage.xaml
/// </summary>
public partial class FolderImage : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
    DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(FolderImage),
        new UIPropertyMetadata(false));

    private static FolderImage master;
    public FolderImage()
    {
        IsImageLoaded = true;
        if (master == null)
        {
            InitializeComponent();
            master = this;
        }
        else
        {
            // Later instances hold the same dictionary object, with no XAML content built for
            // them.
            Resources = master.Resources;
        }
    }
    public bool IsImageLoaded
    {
        get => (bool)GetValue(IsImageLoadedProperty);

        set => SetValue(IsImageLoadedProperty, value);
    }
}
