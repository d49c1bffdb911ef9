/*
 * A user control that exposes a points manager and three display settings as dependency properties
 * for its markup to bind to. The constructor gives each instance a new manager. It then replaces
 * the settings' registered defaults with values read from the connection's global settings. The
 * add, delete and save buttons only forward to the manager.
 */
using System.Windows;
using System.Windows.Controls;
using Landscape;
using Landscape.Business.Data;
using LandscapeData = Landscape.Data;

namespace Landscape
{
    public partial class SizePoints : UserControl
    {
        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager", typeof(TCISizePointsManager), typeof(SizePoints), new UIPropertyMetadata(null));
        /// <summary>
        /// These defaults last only until the constructor sets all three values locally.
        /// </summary>
        public static readonly DependencyProperty OfficialPointsNameProperty = DependencyProperty.Register("OfficialPointsName", typeof(string), typeof(SizePoints), new PropertyMetadata("Official Points"));
        public static readonly DependencyProperty InternalPointsNameProperty = DependencyProperty.Register("InternalPointsName", typeof(string), typeof(SizePoints), new PropertyMetadata("Internal Points"));
        public static readonly DependencyProperty ShowOfficialPointsProperty = DependencyProperty.Register("ShowOfficialPoints", typeof(bool), typeof(SizePoints), new PropertyMetadata(true));

        public SizePoints()
        {
            InitializeComponent();
            // Set as a local value, so a binding assigned to Manager later replaces this instance.
            Manager = new TCISizePointsManager();

            // The property registers true as its default, but this call passes false, so the start
            // value depends on the connection, not the registration.
            ShowOfficialPoints = LandscapeData.Connection.GetGlobal<bool>("Show official points", false, true);
            InternalPointsName = LandscapeData.Connection.GetGlobal<string>("Internal points name", "Internal Points", true);
            OfficialPointsName = LandscapeData.Connection.GetGlobal<string>("Official points name", "Official Points", true);
        }

        public TCISizePointsManager Manager
        {
            get { return (TCISizePointsManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public string OfficialPointsName
        {
            get { return (string)GetValue(OfficialPointsNameProperty); }
            set { SetValue(OfficialPointsNameProperty, value); }
        }

        public string InternalPointsName
        {
            get { return (string)GetValue(InternalPointsNameProperty); }
            set { SetValue(InternalPointsNameProperty, value); }
        }

        public bool ShowOfficialPoints
        {
            get { return (bool)GetValue(ShowOfficialPointsProperty); }
            set { SetValue(ShowOfficialPointsProperty, value); }
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            Manager.AddNew();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The Button's Tag must hold the row's TCISizePointData. Any other Tag gives null,
            // which is still passed to Delete.
            var item = (sender as Button).Tag as TCISizePointData;

            Manager.Delete(item);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Manager.Save();
        }
    }
}
