/*
 * A user control that edits a PermissionRoles object and saves it when OK is pressed. The
 * constructor binds the control's DataContext one-way to its own Info property, so the inner
 * bindings see the roles collection. A flag lets btnOK_Click call Save only once per assignment of
 * Info. Clicking OK also closes the optional parent menu item.
 */
namespace Landscape.Plugin
{
    using Images;
    using LandscapeHelper;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PermissionsGrid.xaml
    /// </summary>
    public partial class PermissionsGrid : UserControl
    {
        /// <summary>
        /// Set just before Save runs. It is cleared again when Info changes or the control unloads.
        /// </summary>
        bool alreadyUnloaded = false;

        public PermissionsGrid()
        {
            InitializeComponent();

            this.Unloaded += PermissionsGrid_Unloaded;

            // DataContext follows Info, so assigning a new PermissionRoles rebinds everything
            // inside the control.
            SetBinding(DataContextProperty, new System.Windows.Data.Binding()
            {
                Path = new PropertyPath(InfoProperty.Name),
                Source = this,
                Mode = System.Windows.Data.BindingMode.OneWay,
            });
        }

        /// <summary>
        /// Clearing the flag on unload allows Save to run again if this control is shown again.
        /// </summary>
        void PermissionsGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            alreadyUnloaded = false;
        }

        public MenuItem Menu { get; set; }

        /// <summary>
        /// The change callback clears the save guard, so a newly assigned Info can be saved once.
        /// </summary>
        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register("Info", typeof(PermissionRoles), typeof(PermissionsGrid), new UIPropertyMetadata(null, (d, e) => ((PermissionsGrid)d).alreadyUnloaded = false));
        public PermissionRoles Info
        {
            get { return (PermissionRoles)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // ToString returns "Permissions", so this logs "Permissions.btnOK clicked".
            Converter.WriteToLog(() => String.Format("{0}.{1} clicked", this, "btnOK"));

            if (Menu != null)
                Menu.IsSubmenuOpen = false;

            // The flag is set before Save, so a second click on the same Info does not save again,
            // even if the first Save threw.
            if (Info != null && !alreadyUnloaded)
            {
                alreadyUnloaded = true;
                Info.Save();
            }
        }

        public override string ToString()
        {
            return "Permissions";
        }
    }
}
