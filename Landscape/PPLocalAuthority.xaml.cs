/*
 * Edits local authorities through a LocalAuthorityManager created on the shared
 * Connection.Context. The manager is enumerated as items whose LA record carries laDisplay and
 * laInvRegion. Buttons set laDisplay on every authority, and a context menu selects or deselects
 * all authorities in one region. The region list is built once, on Loaded or on the first menu
 * opening, from the distinct non-blank regions plus an entry for authorities with none, and it
 * fills the SelectMenu and DeselectMenu submenus. Close saves the manager and warns that a restart
 * is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using MibeTo;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Business.Data;
using Landscape.Plugin;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Landscape
{
    /// <summary>
    /// Code behind for the PPLocalAuthority.xaml
    /// </summary>
    public partial class PPLocalAuthority : UserControl, IClose
    {
        #region Public properties

        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager",
                                                                                                typeof(
                                                                                                    LocalAuthorityManager),
                                                                                                typeof(PPLocalAuthority),
                                                                                                new UIPropertyMetadata(null));

        public LocalAuthorityManager Manager
        {
            get { return (LocalAuthorityManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }
        
        #endregion

        #region Member variables

        /// <summary>
        /// Null until the region menus are built. Once it is set, ContextMenu_ContextMenuOpening
        /// skips rebuilding, so regions entered afterwards are not offered.
        /// </summary>
        List<string> Regions = null;
        /// <summary>
        /// Static and localised once. As the first menu entry it stands for authorities whose
        /// region is blank, and SelectRegion recognises it by comparing against this same string.
        /// </summary>
        static string EmptyMenuText = SelleRia.International.LocalisedWithComment("<Empty>", "Text to go in an empty menu selection");

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public PPLocalAuthority()
        {
            InitializeComponent();

            Manager = new LocalAuthorityManager(Connection.Context, null);
        }

        #endregion

        #region Events

        /// <summary>
        /// Hammy button that closes
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));

            Application.App.CloseCurrentTab(false);
        }

        private void AddLA_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "AddLA"));

            Manager.AddLocalAuthority();

            
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the separate header scroller horizontally aligned with the list's content.
            PART_HeaderScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
        }

        #endregion

        #region IClose Members

        public void Close()
        {
            // Saves through the manager before telling the user that the changes take effect only
            // after a restart.
            Manager.Save();
            LandscapeHelper.International.MessageBox.Show("ProVal LS must be re-started for the changes to take effect.");
        }

        #endregion

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "ClearAll"));

            // Clears laDisplay on every authority the manager enumerates, whatever its region.
            // SelectAll_Click does the same with true.
            foreach (var item in Manager)
            {
                item.LA.laDisplay = false;
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "SelectAll"));

            foreach(var item in Manager)
            {
                item.LA.laDisplay = true;
            }
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (Regions == null)
            {
                Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "SelectAll"));
                // build list of available Regions for Local Authorities
                Regions = new List<string>();
                Regions.Add(EmptyMenuText);
                // Regions.Contains uses case-sensitive string equality, so regions such as North
                // and north become two entries, while SelectRegion passes a case-ignoring
                // comparison.
                foreach (var item in Manager)
                {
                    if (!string.IsNullOrWhiteSpace(item.LA.laInvRegion))
                    {
                        if (!Regions.Contains(item.LA.laInvRegion))
                            Regions.Add(item.LA.laInvRegion);
                    }
                }

                // on first load of the menu then it should be empty, so populate the select and deselect menus
                foreach (var i in (sender as ContextMenu).Items)
                {
                    // Only MenuItems named SelectMenu or DeselectMenu get children. Each gets one
                    // child per region in Regions order with the empty entry first, e.g. regions A
                    // and B give the empty entry, A, B.
                    MenuItem mnu = i as MenuItem;
                    if (mnu != null)
                    {
                        if (mnu.Name == "SelectMenu")
                        {
                            foreach (var r in Regions)
                            {
                                // The Header holds the region text itself, which the click
                                // handlers read back with ToString.
                                MenuItem item = new MenuItem() { Header = r };
                                item.Click += SelectRegion_Click;
                                mnu.Items.Add(item);
                            }
                        }

                        if (mnu.Name == "DeselectMenu")
                        {
                            foreach (var r in Regions)
                            {
                                MenuItem item = new MenuItem() { Header = r };
                                item.Click += DeselectRegion_Click;
                                mnu.Items.Add(item);
                            }
                        }
                    }
                }
            }
        }

        private void SelectRegion_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "SelectRegion"));

            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The Header is the region string set when the menu was built.
                string region = item.Header.ToString();
                SelectRegion(region, true);
            }
        }

        private void DeselectRegion_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "DeselectRegion"));

            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                string region = item.Header.ToString();
                SelectRegion(region, false);
            }
        }

        /// <summary>
        /// Sets laDisplay for authorities whose region matches the chosen text. When the empty
        /// entry was chosen, it also sets it for those whose region is null, empty or whitespace.
        /// </summary>
        private void SelectRegion(string region, bool display)
        {
            foreach (var item in Manager)
            {
                if (item.LA.laInvRegion.IsEquivalentTo(region, StringComparison.InvariantCultureIgnoreCase))
                    item.LA.laDisplay = display;
                else if (region == EmptyMenuText && string.IsNullOrWhiteSpace(item.LA.laInvRegion))
                    item.LA.laDisplay = display;
            }
        }

        /// <summary>
        /// Calls the opening handler directly, with a null event argument it never reads, so the
        /// submenus exist before the first right-click. The Regions check keeps a repeated Loaded
        /// from adding the items twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // minor hack to make Region App work
            ContextMenu_ContextMenuOpening(LAGrid.ContextMenu, null);
        }

    }
}
