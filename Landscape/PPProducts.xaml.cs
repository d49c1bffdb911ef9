/*
 * A WPF user control for editing product types region by region, plus the value converters and
 * region tree node its markup uses. The constructor creates a ProductTypesManager and fills the
 * colour-name and Catalyst product-type lists. Selecting a RegionTreeNode in the tree pushes that
 * node's Region into Manager.CurrentRegion. The add, delete and toggle handlers then change
 * Manager's product types. OK commits through Manager, warns if product types changed, and closes
 * the tab. Every dependency property that has a change callback passes its change to the single
 * PropertyChanged event.
 */
namespace Landscape {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Ink;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using SelleRia;
	using MibeTo;
	using Plugin;
	using Converter = System.Converter;
	using ProValPlugin;
	using System.Windows.Data;
	using System.Globalization;
	using LandscapeData = Landscape.Data;
	using Landscape.Business.Data;

	public partial class PPProducts : UserControl, IClose {

		#region Property handling rubbish
		#region DependencyProperty
		/// <summary>
		/// Names filled once by the constructor from CatalystImporter; there is no change callback,
		/// so setting it never raises PropertyChanged.
		/// </summary>
		public static readonly DependencyProperty CatalystProductTypesProperty =
				DependencyProperty.Register("CatalystProductTypes",
					typeof(List<string>),
					typeof(PPProducts),
					new PropertyMetadata(null));
		#endregion

		#region DependencyProperty
		/// <summary>
		/// Colour names for binding; ColourNameConverter turns each name back into a brush. There
		/// is no change callback, so it does not raise PropertyChanged.
		/// </summary>
		public static readonly DependencyProperty ColoursProperty =
				DependencyProperty.Register("Colours",
					typeof(List<string>),
					typeof(PPProducts),
					new PropertyMetadata(null));
		#endregion

		#region DependencyProperty
		/// <summary>
		/// Changes go through OnManagerChanged to OnManagerChange and then to PropertyChanged.
		/// </summary>
		public static readonly DependencyProperty ManagerProperty =
				DependencyProperty.Register("Manager",
					typeof(ProductTypesManager),
					typeof(PPProducts),
					new FrameworkPropertyMetadata((ProductTypesManager)null,
							FrameworkPropertyMetadataOptions.None,
							new PropertyChangedCallback(OnManagerChanged), null));
		#endregion

		#region DependencyProperty
		public static readonly DependencyProperty CurrentNodeProperty =
				DependencyProperty.Register("CurrentNode",
					typeof(RegionTreeNode),
					typeof(PPProducts),
					new FrameworkPropertyMetadata((RegionTreeNode)null,
							FrameworkPropertyMetadataOptions.None,
							new PropertyChangedCallback(OnCurrentNodeChanged), null));
		#endregion

		#region DependencyProperty
		/// <summary>
		/// Defaults to true, so editing starts switched on; EditProductTypes_Click flips it.
		/// </summary>
		public static readonly DependencyProperty IsProductTypeEditingProperty =
				DependencyProperty.Register("IsProductTypeEditing",
					typeof(bool),
					typeof(PPProducts),
					new FrameworkPropertyMetadata((bool)true,
							FrameworkPropertyMetadataOptions.None,
							new PropertyChangedCallback(OnIsProductTypeEditingChanged), null));
		#endregion

		#region DependencyProperty
		public static readonly DependencyProperty CurrentProductTypeProperty =
				DependencyProperty.Register("CurrentProductType",
					typeof(LandscapeData.ProductType),
					typeof(PPProducts),
					new FrameworkPropertyMetadata((LandscapeData.ProductType)null,
							FrameworkPropertyMetadataOptions.None,
							new PropertyChangedCallback(OnCurrentProductTypeChanged), null));
		#endregion

		#region DependencyProperty
		/// <summary>
		/// The default of true is overwritten in the constructor from Connection.ShowProductModel.
		/// </summary>
		public static readonly DependencyProperty IsModelVisibleProperty =
				DependencyProperty.Register("IsModelVisible",
					typeof(bool),
					typeof(PPProducts),
					new UIPropertyMetadata((bool)true));
		#endregion

		/// <summary>
		/// Raised only for Manager, CurrentNode, IsProductTypeEditing and CurrentProductType, the
		/// four properties registered with change callbacks.
		/// </summary>
		public event DependencyPropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Passes the sender and the original change arguments through unchanged, so handlers see
		/// the property and its old and new values.
		/// </summary>
		private void NotifyPropertyChanged(object o, DependencyPropertyChangedEventArgs e)
		{
			// With no subscribers the change is simply dropped.
			if (PropertyChanged != null)
				PropertyChanged(o, e);
		}
		#endregion

		#region Constructor
		public PPProducts()
		{
			// Runs first so the elements declared in the markup exist before any property is set.
			this.InitializeComponent();

			// Sets Manager, which fires OnManagerChanged and so PropertyChanged.
			Initialise();

			IsModelVisible = Landscape.Data.Connection.ShowProductModel;

			Colours = new List<string>();
			var TypeToReflect = typeof(System.Windows.Media.Color);
			// Keeps every public property of Colors whose type can be assigned to Color and
			// records its name, for example "AliceBlue", which ColourNameConverter can look up
			// again.
			foreach (var property in typeof(System.Windows.Media.Colors).GetProperties())
				if (TypeToReflect.IsAssignableFrom(property.PropertyType))
					Colours.Add(property.Name);
			// Sorts the names alphabetically for display; the order of reflected properties is not
			// relied on.
			Colours.Sort();

			CatalystProductTypes = ProValPlugin.CatalystImporter.GetCatalystProductTypes();
		}
		#endregion

		#region Initialise
		private void Initialise()
		{
			Manager = new ProductTypesManager();
		}
		#endregion

		#region List<string> CatalystProductTypes
		public List<string> CatalystProductTypes
		{
			get { return (List<string>)GetValue(CatalystProductTypesProperty); }
			set { SetValue(CatalystProductTypesProperty, value); }
		}
		#endregion

		#region List<string> Colours
		public List<string> Colours
		{
			get { return (List<string>)GetValue(ColoursProperty); }
			set { SetValue(ColoursProperty, value); }
		}
		#endregion

		#region ProductTypesManager Manager
		public ProductTypesManager Manager
		{
			get { return (ProductTypesManager)GetValue(ManagerProperty); }
			set { SetValue(ManagerProperty, value); }
		}
		#endregion

		#region static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPProducts)d).OnManagerChange(e);
		}
		#endregion

		#region void OnManagerChange(DependencyPropertyChangedEventArgs e)
		public void OnManagerChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}
		#endregion

		#region RegionTreeNode CurrentNode
		public RegionTreeNode CurrentNode
		{
			get { return (RegionTreeNode)GetValue(CurrentNodeProperty); }
			set { SetValue(CurrentNodeProperty, value); }
		}
		#endregion

		#region static void OnCurrentNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		static void OnCurrentNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPProducts)d).OnCurrentNodeChange(e);
		}
		#endregion

		#region void OnCurrentNodeChange(DependencyPropertyChangedEventArgs e)
		public void OnCurrentNodeChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}
		#endregion

		#region bool IsProductTypeEditing
		public bool IsProductTypeEditing
		{
			get { return (bool)GetValue(IsProductTypeEditingProperty); }
			set { SetValue(IsProductTypeEditingProperty, value); }
		}
		#endregion

		#region static void OnIsProductTypeEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		static void OnIsProductTypeEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PPProducts)d).OnIsProductTypeEditingChange(e);
		}
		#endregion

		#region void OnIsProductTypeEditingChange(DependencyPropertyChangedEventArgs e)
		public void OnIsProductTypeEditingChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}
		#endregion

		#region LandscapeData.ProductType CurrentProductType
		public LandscapeData.ProductType CurrentProductType
		{
			get { return (LandscapeData.ProductType)GetValue(CurrentProductTypeProperty); }
			set { SetValue(CurrentProductTypeProperty, value); }
		}
		#endregion

		#region static void OnCurrentProductTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		static void OnCurrentProductTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{

			((PPProducts)d).OnCurrentProductTypeChange(e);
		}
		#endregion

		#region void OnCurrentProductTypeChange(DependencyPropertyChangedEventArgs e)
		public void OnCurrentProductTypeChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(this, e);
		}
		#endregion

		#region bool IsModelVisible
		public bool IsModelVisible
		{
			get { return (bool)GetValue(IsModelVisibleProperty); }
			set { SetValue(IsModelVisibleProperty, value); }
		}
		#endregion

		#region Handlers

		private void PropertyPageRegions_btnOK_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.{nameof(PropertyPageRegions_btnOK)} clicked");

			// Commits before Close, so the restart warning appears before the tab goes. The Cancel
			// handler is then reused to close the tab.
			Manager.CommitChanges();
			Close();

			PropertyPageRegions_btnCancel_Click(sender, e);
		}

		private void PropertyPageRegions_btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.{nameof(PropertyPageRegions_btnCancel)} clicked");

			Landscape.Application.App.CloseCurrentTab(false);
		}

		/// <summary>
		/// For a selected item that is not a RegionTreeNode, CurrentNode becomes null and
		/// Manager.CurrentRegion keeps its previous region.
		/// </summary>
		private void tvRegions_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			CurrentNode = e.NewValue as RegionTreeNode;
			if (CurrentNode != null)
			{
				Manager.CurrentRegion = CurrentNode.Region;
			}
		}

		private void AddProductType_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.AddProductType clicked");

			// The default name is localised, and the new type is marked editable so it can be
			// renamed at once.
			var productType = Manager.CreateProductType(International.LocalisedWithComment("New Product Type", "Default name for a new product type"));
			productType.IsEditable = true;
		}

		private void DeleteProductType_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.DeleteProductType clicked");

			// The comparison is invariant and case-insensitive, so "OTHER" is blocked as well. A
			// null CurrentProductType skips the check and is passed to DeleteProductType as it is.
			if ((CurrentProductType != null) && CurrentProductType.ptName.IsEquivalentTo("other", StringComparison.InvariantCultureIgnoreCase))
				LandscapeHelper.International.MessageBox.Show("Cannot delete 'Other' Product Type", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
			else
				Manager.DeleteProductType(CurrentProductType);
		}

		private void EditProductTypes_Click(object sender, RoutedEventArgs e)
		{
			Converter.WriteToLog(() => $"{this}.EditProductTypes clicked");

			IsProductTypeEditing = !IsProductTypeEditing;
		}

		#endregion

		#region IClose
		public void Close()
		{
			// Only shows a warning; it neither blocks nor reverses the close.
			if (Manager._ProductTypesHaveChanged)
				LandscapeHelper.International.MessageBox.Show("Product types have changed. Please restart the application for the changes to take effect.", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
		}
		#endregion

		#region private void ToggleButton_Click(object sender, RoutedEventArgs e)
		/// <summary>
		/// Delete custom Product Types - the standard delete doesn't work, need to use DeleteOnSubmit and that
		/// triggers some kind of update of the parent region causing corruption.
		/// </summary>
		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing unless the clicked button's Tag holds a ProductType.
			if (!((sender as ToggleButton).Tag is LandscapeData.ProductType pt))
				return;

			// Registers the deletion on Manager.Context and removes the type from
			// Manager.ProductTypes, so the list updates without a reload.
			pt.DeleteOnSubmit(Manager.Context);
			Manager.ProductTypes.Remove(pt);
		}
		#endregion
	}
	#region ColourConverter
	/// <summary>
	/// Looks up a Colors property by the exact name given and returns a solid brush of that colour.
	/// For example, "Red" gives a red brush, while null, "" or an unknown name such as "Reddish"
	/// gives Transparent.
	/// </summary>
	public class ColourNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var colourName = (value ?? "").ToString();
			if (!String.IsNullOrEmpty(colourName))
			{
				var TypeToReflect = typeof(System.Windows.Media.Color);
				var colour = typeof(System.Windows.Media.Colors).GetProperty(colourName);
				if (colour != null)
					return new SolidColorBrush((System.Windows.Media.Color)colour.GetValue(null));

			}
			return Brushes.Transparent;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; a two-way binding that writes back would throw here.
			throw new NotImplementedException("We do not need to convert back");
		}
	}
	#endregion ColourConverter
	#region Trim Converter

	/// <summary>
	/// Leaves values unchanged on the way to the view and trims them on the way back. For example,
	/// "  Flats " is stored as "Flats", and null stays null.
	/// </summary>
	public class TrimConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value?.ToString().Trim();
		}
	}
	#endregion
	#region RentModel Converter
	/// <summary>
	/// Converts a RentModel value for display by casting it. If the cast fails, the error is logged
	/// and the original value is returned.
	/// </summary>
	public class RentModelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				return (RentModel)value;
			}
			catch (Exception e)
			{
				LandscapeHelper.DebugOnlyBase.Break();
				Converter.WriteToLog(() => e.Message);
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// Maps the three known names onto RentModel values; anything else goes back
				// unchanged.
				if (value.IsEquivalentTo("Intermediate"))
					return RentModel.Intermediate;
				if (value.IsEquivalentTo("Private"))
					return RentModel.Private;
				if (value.IsEquivalentTo("Social"))
					return RentModel.Social;

				return value;
			}
			catch (Exception e)
			{
				LandscapeHelper.DebugOnlyBase.Break();
				Converter.WriteToLog(() => e.Message);
				return value;
			}

		}
	}
	#endregion
	#region RegionTreeNode
	/// <summary>
	/// A tree item for one Region. It loads its child regions from Manager.Context when populated
	/// and supports reparenting by drag and drop.
	/// </summary>
	public class RegionTreeNode : DRABETROTreeViewItem
	{
		#region RegionTreeNode(DRABETROTreeViewItem parent, Region region, ProductTypesManager manager, DRABETROTreeView tree)
		public RegionTreeNode(DRABETROTreeViewItem parent, LandscapeData.Region region, ProductTypesManager manager, DRABETROTreeView tree)
				: base(tree)
		{
			this.Manager = manager;
			ParentItem = parent;
			AllowDragAndDrop = true;
			AllowDrop = true;

			// A placeholder child so the node shows as expandable before Populate has loaded the
			// real children.
			Items.Add(null);

			var txt = new TextBlock()
			{
				Margin = new Thickness(5, 0, 0, 0)
			};
			// The text colour follows the node's IsSelected state through ForegroundConverter.
			txt.SetBinding(TextBlock.ForegroundProperty, new System.Windows.Data.Binding()
			{
				Path = new PropertyPath("IsSelected"),
				Source = this,
				Mode = BindingMode.OneWay,
				Converter = new MibeTo.Converters.ForegroundConverter()
			});
			// One-way binding to the region's rName, so a renamed region updates its header.
			txt.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding()
			{
				Path = new PropertyPath("rName"),
				Source = region,
				Mode = BindingMode.OneWay,
			});
			Header = txt;

			Region = region;
			// The region is kept both in Region and in Tag.
			Tag = region;
		}
		#endregion

		public LandscapeData.Region Region { get; set; }
		public ProductTypesManager Manager { get; set; }
		public DRABETROTreeViewItem ParentItem { get; set; }

		#region Populate
		public override void Populate(bool loadChildren)
		{
			try
			{
				// Removes the placeholder and any earlier children so repeated population does not
				// duplicate nodes.
				Items.Clear();

				// Children are the regions whose rParentID equals this region's rID, sorted by
				// rName. Each becomes a new RegionTreeNode sharing this node's Manager and tree.
				var subRegions = (from r in Manager.Context.Regions
								  where (r.rParentID == Region.rID)
								  orderby r.rName
								  select r);
				foreach (var r in subRegions)
				{
					CreateRegion(r, this);
				}

				// Set only after every child is added; on an exception, Reset is called instead.
				IsNodeLoaded = true;
			}
			catch (System.Exception)
			{
				LandscapeHelper.DebugOnlyBase.Break();
				Reset();
			}
		}
		#endregion

		private void CreateRegion(LandscapeData.Region region, DRABETROTreeViewItem node)
		{
			var n = new RegionTreeNode(node, region, Manager, node.ParentTree);
			node.Items.Add(n);
		}

		#region IsValidDropTarget
		public override bool IsValidDropTarget(DRABETROTreeViewItem node)
		{
			// Only region nodes accept drops.
			return (node is RegionTreeNode);
		}
		#endregion

		#region AddItem
		public override void AddItem(DRABETROTreeViewItem node)
		{
			try
			{
				if (node is RegionTreeNode)
				{
					var region = (node as RegionTreeNode).Region;

					// Reparents the dropped region's data to this node's region. The visual child
					// is added only when this node's children are already loaded; otherwise
					// Populate builds them later.
					region.Region1 = this.Region;

					if (IsNodeLoaded)
						Items.Add(node);
				}
			}
			catch (System.Exception e)
			{
				LandscapeHelper.DebugOnlyBase.Break();
				Converter.WriteToLog(() => e.Message);
			}
		}
		#endregion

		#region RemoveItem
		/// <summary>
		/// Returns true whether or not the node is a RegionTreeNode; false comes only from an
		/// exception.
		/// </summary>
		public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
		{
			try
			{
				if (nodeToRemove is RegionTreeNode)
				{
					var region = (nodeToRemove as RegionTreeNode).Region;

					// Unloaded nodes hold only the placeholder, so there is nothing visual to
					// remove.
					if (IsNodeLoaded)
						Items.Remove(nodeToRemove);

					return true;
				}
			}
			catch (System.Exception e)
			{
				LandscapeHelper.DebugOnlyBase.Break();
				Converter.WriteToLog(() => e.Message);
				return false;
			}

			return true;
		}
		#endregion

		#region CopyItem
		/// <summary>
		/// Copying a region onto another does nothing.
		/// </summary>
		public override void CopyItem(DRABETROTreeViewItem node)
		{
		}
		#endregion

		#region LinkItem
		/// <summary>
		/// Linking likewise does nothing.
		/// </summary>
		public override void LinkItem(DRABETROTreeViewItem node)
		{
		}
		#endregion

		#region DeleteAll
		public override bool DeleteAll()
		{
			// Deletion goes through Manager; the result is true in every case.
			Manager.DeleteRegion(Region);
			return true;
		}
		#endregion

		public override string ToString()
		{
			// The node's text is the Region's own ToString.
			return ((object)Region).ToString();
		}
	}
	#endregion RegionTreeNode
}
