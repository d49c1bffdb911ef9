/*
 * Code-behind for an editor of account code categories, account codes and their maps. The
 * constructor sets up the combo boxes, then Initialise creates an AccountCodesManager and fills
 * tvAccountCodes with one root node per category. Selecting a node stores it in CurrentNode and
 * switches a group of visibility flags, and loads Maps when the node is a code. The button
 * handlers create or delete data through the Manager and mirror each change into the tree or the
 * Maps collection. Most dependency properties forward their changes through the control's own
 * PropertyChanged event. Close, from IClose, commits the Manager's changes.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Landscape.Business.Data;
using Landscape.Data;
using Landscape.Plugin;
using MibeTo;
using MibeTo.Converters;
using SelleRia;

namespace Landscape
{
	/// <summary>
	///   Interaction logic for the control
	/// </summary>
	public partial class PPAccountCodes : UserControl, IClose
	{
		public event DependencyPropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged with the dependency property's own change arguments; each
		/// instance-level change handler below calls it.
		/// </summary>
		void NotifyPropertyChanged(object o, DependencyPropertyChangedEventArgs e)
		{
			if (PropertyChanged!=null)
				PropertyChanged(o, e);
		}

		#region Constructor
		public PPAccountCodes()
		{
			InitializeComponent();

			accIsIncome.ControlType = DRABETROComboBoxTypes.YesNo;
			accIsCashItem.ControlType = DRABETROComboBoxTypes.YesNo;
			acIsActive.ControlType = DRABETROComboBoxTypes.YesNo;
			acIsCashItem.ControlType = DRABETROComboBoxTypes.YesNo;
			acIsIncome.ControlType = DRABETROComboBoxTypes.YesNo;
			acIsDevelopment.ControlType = DRABETROComboBoxTypes.YesNo;
			acIncludeInTrafficLights.ControlType = DRABETROComboBoxTypes.YesNo;

			OrganisationField.ControlType = DRABETROComboBoxTypes.Organisation;
			VatCategoryField.ControlType = DRABETROComboBoxTypes.Organisation;
			// Must run after InitializeComponent, because LoadTree fills tvAccountCodes.
			Initialise();
		}
		#endregion

		#region Dependency Properties
		public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager", typeof(AccountCodesManager), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(null, OnManagerChanged));

		public AccountCodesManager Manager {
			get { return (AccountCodesManager)GetValue(ManagerProperty); }
			set { SetValue(ManagerProperty, value); }
		}
		static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnManagerChange(e);
		}
		/// <summary>
		/// Runs whenever Manager is set, including the first set in Initialise. It takes the server
		/// from the connection's DataSource and sets a fixed database name; btnImportACSequel_Click
		/// uses both.
		/// </summary>
		public void OnManagerChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);

			SequelServer = Data.Connection.Context.Connection.DataSource;
			SequelDatabase = "DRABETROSequelWorking";
		}

		public static readonly DependencyProperty CurrentNodeProperty = DependencyProperty.Register("CurrentNode", typeof(DRABETROTreeViewItem), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(null, OnCurrentNodeChanged));

		public DRABETROTreeViewItem CurrentNode {
			get { return (DRABETROTreeViewItem)GetValue(CurrentNodeProperty); }
			set { SetValue(CurrentNodeProperty, value); }
		}
		static void OnCurrentNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnCurrentNodeChange(e);
		}
		public void OnCurrentNodeChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		public static readonly DependencyProperty IsAddCategoryButtonVisibleProperty = DependencyProperty.Register("IsAddCategoryButtonVisible", typeof(bool), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(true, OnIsAddCategoryButtonVisibleChanged));

		public bool IsAddCategoryButtonVisible {
			get { return (bool)GetValue(IsAddCategoryButtonVisibleProperty); }
			set { SetValue(IsAddCategoryButtonVisibleProperty, value); }
		}
		static void OnIsAddCategoryButtonVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnIsAddCategoryButtonVisibleChange(e);
		}
		public void OnIsAddCategoryButtonVisibleChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		public static readonly DependencyProperty IsAddCodeButtonVisibleProperty = DependencyProperty.Register("IsAddCodeButtonVisible", typeof(bool), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(false, OnIsAddCodeButtonVisibleChanged));

		public bool IsAddCodeButtonVisible {
			get { return (bool)GetValue(IsAddCodeButtonVisibleProperty); }
			set { SetValue(IsAddCodeButtonVisibleProperty, value); }
		}
		static void OnIsAddCodeButtonVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnIsAddCodeButtonVisibleChange(e);
		}
		public void OnIsAddCodeButtonVisibleChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		/// <summary>
		/// Registered without a change callback, so PropertyChanged is not raised for it, unlike
		/// the other visibility flags.
		/// </summary>
		public static readonly DependencyProperty IsDeleteButtonVisibleProperty = DependencyProperty.Register("IsDeleteButtonVisible", typeof(bool), typeof(PPAccountCodes),
			new UIPropertyMetadata(false));
		public bool IsDeleteButtonVisible {
			get { return (bool)GetValue(IsDeleteButtonVisibleProperty); }
			set { SetValue(IsDeleteButtonVisibleProperty, value); }
		}

		public static readonly DependencyProperty IsCategoryPanelVisibleProperty = DependencyProperty.Register("IsCategoryPanelVisible", typeof(bool), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(false, OnIsCategoryPanelVisibleChanged));

		public bool IsCategoryPanelVisible {
			get { return (bool)GetValue(IsCategoryPanelVisibleProperty); }
			set { SetValue(IsCategoryPanelVisibleProperty, value); }
		}
		static void OnIsCategoryPanelVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnIsCategoryPanelVisibleChange(e);
		}
		public void OnIsCategoryPanelVisibleChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		public static readonly DependencyProperty IsCodePanelVisibleProperty = DependencyProperty.Register("IsCodePanelVisible", typeof(bool), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(false, OnIsCodePanelVisibleChanged));

		public bool IsCodePanelVisible {
			get { return (bool)GetValue(IsCodePanelVisibleProperty); }
			set { SetValue(IsCodePanelVisibleProperty, value); }
		}
		static void OnIsCodePanelVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnIsCodePanelVisibleChange(e);
		}
		public void OnIsCodePanelVisibleChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		public static readonly DependencyProperty MapsProperty = DependencyProperty.Register("Maps", typeof(ObservableCollection<AccountCodeMap>), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(null, OnMapsChanged));
		public ObservableCollection<AccountCodeMap> Maps {
			get { return (ObservableCollection<AccountCodeMap>)GetValue(MapsProperty); }
			set { SetValue(MapsProperty, value); }
		}
		static void OnMapsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnMapsChange(e);
		}
		public void OnMapsChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		public static readonly DependencyProperty CurrentMapProperty = DependencyProperty.Register("CurrentMap", typeof(AccountCodeMap), typeof(PPAccountCodes),
			new FrameworkPropertyMetadata(null, OnCurrentMapChanged));
		public AccountCodeMap CurrentMap {
			get { return (AccountCodeMap)GetValue(CurrentMapProperty); }
			set { SetValue(CurrentMapProperty, value); }
		}
		static void OnCurrentMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPAccountCodes)d).OnCurrentMapChange(e);
		}
		public void OnCurrentMapChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}

		/// <summary>
		/// SequelServer and SequelDatabase have no change callbacks; OnManagerChange assigns them.
		/// </summary>
		public static readonly DependencyProperty SequelServerProperty = DependencyProperty.Register("SequelServer", typeof(string), typeof(PPAccountCodes), new UIPropertyMetadata(null));
		public string SequelServer {
			get { return (string)GetValue(SequelServerProperty); }
			set { SetValue(SequelServerProperty, value); }
		}
		public static readonly DependencyProperty SequelDatabaseProperty = DependencyProperty.Register("SequelDatabase", typeof(string), typeof(PPAccountCodes), new UIPropertyMetadata(null));
		public string SequelDatabase {
			get { return (string)GetValue(SequelDatabaseProperty); }
			set { SetValue(SequelDatabaseProperty, value); }
		}
		#endregion

		#region Methods
		void Initialise()
		{
			Manager = new AccountCodesManager();
			LoadTree();
		}
		/// <summary>
		/// Clears the tree and adds one root node per category, ordered by accName. Root nodes use
		/// the constructor without a parent.
		/// </summary>
		void LoadTree()
		{
			tvAccountCodes.Items.Clear();
			IOrderedQueryable<AccountCodeCategory> categories = from c in Manager.Context.AccountCodeCategories
					orderby c.accName select c;
			foreach (AccountCodeCategory category in categories)
				tvAccountCodes.Items.Add(new AccountCodeCategoryTreeNode(category, Manager));
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Resets every flag to false first, so nothing shown for the previous selection carries
		/// over. A category node offers add category, add code and its panel. A code node offers
		/// add code, its panel and delete, and reloads Maps. Any other value, including null,
		/// offers only add category.
		/// </summary>
		private void tvAccountCodes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			CurrentNode = e.NewValue as DRABETROTreeViewItem;

			IsAddCategoryButtonVisible = false;
			IsAddCodeButtonVisible = false;
			IsCategoryPanelVisible = false;
			IsCodePanelVisible = false;
			IsDeleteButtonVisible = false;

			if (CurrentNode is AccountCodeCategoryTreeNode) {
				IsAddCategoryButtonVisible = true;
				IsAddCodeButtonVisible = true;
				IsCategoryPanelVisible = true;
				// A category can be deleted only when it has no codes: with 3 codes, Count() is 3
				// and the delete button stays hidden.
				if ((CurrentNode as AccountCodeCategoryTreeNode).Category.AccountCodes.Count()==0)
					IsDeleteButtonVisible = true;
			} else if (CurrentNode is AccountCodeTreeNode) {
				IsAddCodeButtonVisible = true;
				IsCodePanelVisible = true;
				IsDeleteButtonVisible = true;
				Maps = Manager.GetMaps((CurrentNode as AccountCodeTreeNode).Code);
			} else {
				IsAddCategoryButtonVisible = true;
				IsDeleteButtonVisible = false;
			}
		}
		/// <summary>
		/// The new category is appended at the end of the tree, not in accName order; ordering
		/// returns only on the next LoadTree.
		/// </summary>
		void AddCategory_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.AddCategory clicked");

			var cat = Manager.CreateAccountCodeCategory(International.LocalisedWithComment("New Category", "Default name for a new account code category"));
			tvAccountCodes.Items.Add(new AccountCodeCategoryTreeNode(cat, Manager));
		}
		/// <summary>
		/// On a category, the new code is added at top level. On a code node, creation is delegated
		/// to that node. With no selection, nothing happens.
		/// </summary>
		void AddCode_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.AddCode clicked");

			if (CurrentNode is AccountCodeCategoryTreeNode)
				(CurrentNode as AccountCodeCategoryTreeNode).CreateAccountCode();
			else if (CurrentNode is AccountCodeTreeNode)
				(CurrentNode as AccountCodeTreeNode).CreateAccountCode();
		}
		void Delete_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.Delete clicked");

			// The node type is read before DeleteAll runs. Only category nodes are removed from
			// tvAccountCodes.Items here, because categories are the tree's root items.
			var deletingCategory = CurrentNode is AccountCodeCategoryTreeNode;
			CurrentNode.DeleteAll();
			if (deletingCategory)
				tvAccountCodes.Items.Remove(CurrentNode);
		}
		void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.Cancel clicked");

			Application.App.CloseCurrentTab(false);
		}
		/// <summary>
		/// Looks up the vertical scroll bar by its template part name and gives up if the template
		/// has none. Its Visibility is then recomputed by GetVisibilityConverter whenever the
		/// viewer's ExtentHeight or ActualHeight changes.
		/// </summary>
		void PropertyPageAccountCodes_Loaded(object sender, RoutedEventArgs e)
		{
			var sb = ScrollViewer_tvAccountCodes.Template.FindName("PART_VerticalScrollBar", ScrollViewer_tvAccountCodes) as
				System.Windows.Controls.Primitives.ScrollBar;
			if (sb==null)
				return;
			var mb = new MultiBinding() { Converter = new GetVisibilityConverter() };
			mb.Bindings.Add(new Binding("ExtentHeight") { Source = ScrollViewer_tvAccountCodes, Mode = BindingMode.OneWay });
			mb.Bindings.Add(new Binding("ActualHeight") { Source = ScrollViewer_tvAccountCodes, Mode = BindingMode.OneWay });
			sb.SetBinding(VisibilityProperty, mb);
		}
		/// <summary>
		/// Expects CurrentNode to be an account code node, which is the only selection that shows
		/// the map panel. The new map is added both through the Manager and to Maps.
		/// </summary>
		private void AddMap_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.AddMap clicked");

			Maps.Add(Manager.CreateAccountCodeMap((CurrentNode as AccountCodeTreeNode).Code, 
				International.LocalisedWithComment("New Map", "Default name for a new account code mapping")));
		}
		/// <summary>
		/// Does nothing without a selected map. Otherwise it deletes the map through the Manager,
		/// then drops it from Maps so the list matches.
		/// </summary>
		private void DeleteMap_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.DeleteMap clicked");

			if (CurrentMap==null)
				return;
			Manager.DeleteAccountCodeMap(CurrentMap);
			Maps.Remove(CurrentMap);
		}
		/// <summary>
		/// Uses the server and database values set in OnManagerChange, unless they have been
		/// changed since.
		/// </summary>
		private void btnImportACSequel_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.btnImportACSequel clicked");

			Manager.ImportAccountCodes(SequelServer, SequelDatabase);
		}

		/// <summary>
		/// IClose member: commits everything the Manager holds, including categories, codes and
		/// maps added or deleted above.
		/// </summary>
		public void Close()
		{
			Manager.CommitChanges();
		}
		#endregion

		/// <summary>
		/// Per-row delete: the map comes from the clicked button's Tag, not from CurrentMap, so it
		/// works without a selected map. Buttons whose Tag is not a map are ignored.
		/// </summary>
		void Button_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as System.Windows.Controls.Button;
			var map = button.Tag as AccountCodeMap;
			if (map==null)
				return;
			Manager.DeleteAccountCodeMap(map);
			Maps.Remove(map);
		}
	}
}
