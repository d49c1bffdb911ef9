/*
 * Code-behind for a control that edits facility point groups, the points inside the selected
 * group, and rent multipliers. The constructor creates both managers, fills the per-room options
 * and reads three display settings from Connection globals, and the button handlers then call
 * those managers directly. Row buttons find their item through their Tag: group actions go to
 * Manager, point actions go to SelectedPointGroup, and the up and down buttons shift an item's
 * Order by 15. Saving is split, with one button for point groups and another for rent multipliers.
 */
using Landscape.Business.Data;
using Landscape.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Landscape
{
	/// <summary>
	/// Interaction logic for TCIFacilityPoints.xaml
	/// </summary>
	public partial class TCIFacilityPoints : UserControl
	{
		/// <summary>
		/// Starts null; the constructor assigns a fresh manager, which the point-group handlers
		/// then call directly, so it must stay set.
		/// </summary>
		public static readonly DependencyProperty ManagerProperty =
			DependencyProperty.Register("Manager", typeof(TCIFacilityPointsManager), typeof(TCIFacilityPoints),
			new UIPropertyMetadata(null));

		/// <summary>
		/// Point add and delete act on this group; its change callback is routed through the static
		/// forwarder to the instance method.
		/// </summary>
		public static readonly DependencyProperty SelectedPointGroupProperty =
			DependencyProperty.Register("SelectedPointGroup", typeof(TCIFacilityPointGroupsData), typeof(TCIFacilityPoints),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSelectedPointGroupChanged));

		/// <summary>
		/// The constructor fills this with a blank entry ahead of the two room types.
		/// </summary>
		public static readonly DependencyProperty PerOptionsProperty = DependencyProperty.Register(
			nameof(PerOptions), typeof(ObservableCollection<String>), typeof(TCIFacilityPoints), new PropertyMetadata(null));

		public static readonly DependencyProperty ManagerRentMultipliersProperty =
			DependencyProperty.Register("ManagerRentMultipliers", typeof(TCIRentMultipliersManager), typeof(TCIFacilityPoints),
			new UIPropertyMetadata(null));

		/// <summary>
		/// These registered defaults are replaced in the constructor by values read from globals.
		/// </summary>
		public static readonly DependencyProperty OfficialPointsNameProperty =
			DependencyProperty.Register(nameof(OfficialPointsName), typeof(string), typeof(TCIFacilityPoints), new PropertyMetadata("Official Points"));
		public static readonly DependencyProperty ShowOfficialPointsProperty =
			DependencyProperty.Register(nameof(ShowOfficialPoints), typeof(bool), typeof(TCIFacilityPoints), new PropertyMetadata(true));
		public static readonly DependencyProperty InternalPointsNameProperty =
			DependencyProperty.Register(nameof(InternalPointsName), typeof(string), typeof(TCIFacilityPoints), new PropertyMetadata("Internal Points"));

		public TCIFacilityPoints()
		{
			InitializeComponent();

			Manager = new TCIFacilityPointsManager();
			ManagerRentMultipliers = new TCIRentMultipliersManager();

			PerOptions = new ObservableCollection<string>(new List<string> { "", "Single Room", "Double Room" });

			// Each global is read with the shown fallback; here ShowOfficialPoints falls back to
			// false, not to the property's registered default of true.
			ShowOfficialPoints = Connection.GetGlobal<Boolean>("Show official points", false);
			InternalPointsName = Connection.GetGlobal<string>("Internal points name", "Internal Points");
			OfficialPointsName = Connection.GetGlobal<string>("Official points name", "Official Points");
		}

		public TCIFacilityPointsManager Manager
		{
			get { return (TCIFacilityPointsManager)GetValue(ManagerProperty); }
			set { SetValue(ManagerProperty, value); }
		}

		public TCIFacilityPointGroupsData SelectedPointGroup
		{
			get { return (TCIFacilityPointGroupsData)GetValue(SelectedPointGroupProperty); }
			set { SetValue(SelectedPointGroupProperty, value); }
		}

		private static void OnSelectedPointGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TCIFacilityPoints)d).OnSelectedPointGroupChange(e);
		}

		public void OnSelectedPointGroupChange(DependencyPropertyChangedEventArgs e)
		{
		}

		public ObservableCollection<string> PerOptions
		{
			get { return (ObservableCollection<string>)GetValue(PerOptionsProperty); }
			set { SetValue(PerOptionsProperty, value); }
		}

		public TCIRentMultipliersManager ManagerRentMultipliers
		{
			get { return (TCIRentMultipliersManager)GetValue(ManagerRentMultipliersProperty); }
			set { SetValue(ManagerRentMultipliersProperty, value); }
		}

		public string OfficialPointsName
		{
			get { return (string)GetValue(OfficialPointsNameProperty); }
			set { SetValue(OfficialPointsNameProperty, value); }
		}

		public Boolean ShowOfficialPoints
		{
			get { return (Boolean)GetValue(ShowOfficialPointsProperty); }
			set { SetValue(ShowOfficialPointsProperty, value); }
		}

		public String InternalPointsName
		{
			get { return (String)GetValue(InternalPointsNameProperty); }
			set { SetValue(InternalPointsNameProperty, value); }
		}

		private void btnAddNewPointGroup_Click(object sender, RoutedEventArgs e)
		{
			Manager.AddNew();
		}

		private void btnDeletePointGroup_Click(object sender, RoutedEventArgs e)
		{
			// The clicked button's Tag carries its row's group, which is passed to the manager for
			// removal.
			TCIFacilityPointGroupsData data = (sender as Button).Tag as TCIFacilityPointGroupsData;
			Manager.Delete(data);
		}

		private void btnUp_Click(object sender, RoutedEventArgs e)
		{
			ISortable d = (sender as Button).Tag as ISortable;
			// Each click lowers Order by 15, e.g. 45 becomes 30; btnDown_Click raises it by the
			// same step.
			d.Order -= 15;
		}

		private void btnDown_Click(object sender, RoutedEventArgs e)
		{
			ISortable d = (sender as Button).Tag as ISortable;
			d.Order += 15;
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			Manager.Save();
		}

		private void btnAddNewPoint_Click(object sender, RoutedEventArgs e)
		{
			// With no group selected the click does nothing.
			SelectedPointGroup?.AddNew();
		}

		private void btnDeletePoint_Click(object sender, RoutedEventArgs e)
		{
			TCIFacilityPointsData data = (sender as Button).Tag as TCIFacilityPointsData;
			// The point is removed from the selected group, not through Manager.
			SelectedPointGroup.Delete(data);
		}

		private void btnSaveRentMultipliers_Click(object sender, RoutedEventArgs e)
		{
			// Saves only rent multipliers; point groups are saved by btnSave_Click.
			ManagerRentMultipliers.Save();
		}

		private void btnDeleteRentMultiplier_Click(object sender, RoutedEventArgs e)
		{
			TCIRentMultiplierData data = (sender as Button).Tag as TCIRentMultiplierData;
			ManagerRentMultipliers.Delete(data);
		}

		private void btnAddNewRentMultiplier_Click(object sender, RoutedEventArgs e)
		{
			ManagerRentMultipliers.AddNew();
		}
	}
}
