/*
 * A user control whose first instance loads its XAML and is kept in a static field, while each
 * later instance skips that load and borrows the first one's resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace Images;

/// <summary>
///     Interaction logic for AppraisalImage.xaml
/// </summary>
public partial class Appraisal : UserControl
{
    public static readonly DependencyProperty IsImageLoadedProperty =
        DependencyProperty.Register("IsImageLoaded", typeof(bool), typeof(Appraisal),
                                    new UIPropertyMetadata(false));

    /// <summary>
    /// The first constructed instance; because the field is static, it stays referenced for the
    /// life of the process.
    /// </summary>
    private static Appraisal master;

    public Appraisal()
    {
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
