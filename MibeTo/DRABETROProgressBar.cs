using System.Windows;
using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// Extends standard ProgressBar control to easily show. Percentage of items loaded in header
    /// </summary>
    public class DRABETROProgressBar : ProgressBar
    {
        /// <summary>
        /// DependencyProperty which Hides Percentage Value at Left-Top Corner of ProgressBar Default:True means visible
        /// </summary>
        public static readonly DependencyProperty IsPercentageVisibleProperty = DependencyProperty.Register("IsPercentageVisible", typeof(bool), typeof(DRABETROProgressBar), new UIPropertyMetadata(true));
        /// <summary>
        /// DependencyProperty which is Number of sections to load. Default value is 0
        /// </summary>
        public static readonly DependencyProperty NumSectionsProperty = DependencyProperty.Register("NumSections", typeof(int), typeof(DRABETROProgressBar), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, NumSectionsChanged, null));
        /// <summary>
        /// DependencyProperty which is Number of sections which are loaded. Default value is 0.
        /// </summary>
        public static readonly DependencyProperty NumSectionsLoadedProperty = DependencyProperty.Register("NumSectionsLoaded", typeof(int), typeof(DRABETROProgressBar), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, NumSectionsLoadedChanged, null));

        /// <summary>
        /// DependencyProperty to indicate what is being loaded so that we can give the user an easily understable indicator of what is going on.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(DRABETROProgressBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, HeaderTextChanged));

        /// <summary>
        /// Constructor
        /// </summary>
        public DRABETROProgressBar()
        {
        }

        ///<summary>
        ///Hide Percentage Value at Left-Top Corner of ProgressBar the Default value is true indicating value is visible.
        ///</summary>
        public bool IsPercentageVisible
        {
            get { return (bool)GetValue(IsPercentageVisibleProperty); }
            set { SetValue(IsPercentageVisibleProperty, value); }
        }

        /// <summary>
        /// Number of Sections to Load (used to Divide 100) Default Value is 0.
        /// </summary>
        public int NumSections
        {
            get
            {
                return (int)GetValue(NumSectionsProperty);
            }
            set
            {
                SetValue(NumSectionsProperty, value);
            }
        }

        /// <summary>
        /// Number of Sections that are already loaded. Default is 0.
        /// </summary>
        public int NumSectionsLoaded
        {
            get
            {
                return (int)GetValue(NumSectionsLoadedProperty);
            }
            set
            {
                SetValue(NumSectionsLoadedProperty, value);
            }
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }


        public TextBlock HeaderControl
        {
            // This is null before the template is applied, or when the template has no
            // PART_HeaderText.
            get { return (TextBlock)GetTemplateChild("PART_HeaderText"); }
        }


        private static void NumSectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DRABETROProgressBar)d;
            control.NumSectionsHasChanged();
        }

        public void NumSectionsHasChanged()
        {

        }

        private static void NumSectionsLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DRABETROProgressBar)d;
            control.NumSectionsLoadedHasChanged();
        }

        public void NumSectionsLoadedHasChanged()
        {
            // Zero or negative NumSections means there is nothing to divide by, so the bar is left
            // untouched.
            if (NumSections < 1)
                return;

            // A hidden or collapsed bar means a new load is starting. It is made visible again,
            // starting from 0 rather than from the last value shown.
            if (Visibility != Visibility.Visible)
            {
                //control is currently not visible therefore I need to reinitilise the displayed value to 0.
                this.Value = 0;
                this.Visibility = System.Windows.Visibility.Visible;
            }
            // The cast to double keeps the division from truncating, since integer 3 / 4 would
            // give 0. For example, 3 of 4 sections gives 0.75 * 100 = 75. A loaded count above
            // NumSections is coerced down to Maximum by the ProgressBar.
            this.Value = (double)NumSectionsLoaded / NumSections * 100;

            // Resetting NumSectionsLoaded re-enters this method through the property callback
            // while the bar is still visible. That call sets Value to 0 and stops there, because 0
            // is below NumSections.
            if (NumSectionsLoaded >= NumSections)
            {
                //Reset to transparent after Usage by resetting to 0.
                NumSectionsLoaded = 0;
                // Hidden keeps the bar's layout space, unlike Collapsed.
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private static void HeaderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DRABETROProgressBar)d;
            control.HeaderTextHasChanged();
        }

        public void HeaderTextHasChanged()
        {
            // HeaderText set before the template is applied is not pushed to the text block by
            // this call.
            if (HeaderControl == null)
                return;

            // A null or empty HeaderText collapses the header instead of showing a bare prefix.
            if (string.IsNullOrEmpty(HeaderText))
            {
                HeaderControl.Text = "Loading...";
                HeaderControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // For example, "Accounts" shows as "Loading: Accounts".
                HeaderControl.Text = string.Format("Loading: {0}", HeaderText);
                HeaderControl.Visibility = System.Windows.Visibility.Visible;
            }

        }
    }
}
