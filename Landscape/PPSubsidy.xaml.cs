/*
 * A WPF control for editing subsidy sources. It creates a SubsidiesManager and fills the tree with
 * one top-level SubsidyTreeNode per source, ordered by ssOrder. It exposes the manager, the
 * selected node, the current source and an editing flag as dependency properties, and each change
 * to these raises the one shared PropertyChanged event. Click handlers log the click and then act
 * on the manager or the current node. The OK path runs in a fixed order: commit, show the restart
 * warning through Close, then the cancel path closes the tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Landscape.Business.Data;
using Landscape.Data;
using LandscapeHelper;
using MibeTo;
using SelleRia;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for PPSubsidy.xaml
    /// </summary>
    public partial class PPSubsidy : UserControl, Plugin.IClose
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PPSubsidy"/> class.
        /// </summary>
        public PPSubsidy()
        {
            // InitializeComponent must run before Initialise, because Initialise adds nodes to
            // tvSubsidies, which the XAML creates.
            InitializeComponent();

            Initialise();

            // The setting is read only once, at construction, so later changes to
            // Connection.ShowProductModel are not picked up by an open control.
            IsModelVisible = Data.Connection.ShowProductModel;

            // Colours collects the name of every public static property of Colors whose type can
            // be assigned to Color, sorted with the default string comparer.
            Colours = new List<string>();
            var myPropertyInfo = typeof (Colors).GetProperties();
            var t = typeof (Color);
            foreach (var info in myPropertyInfo)
            {
                if (t.IsAssignableFrom(info.PropertyType))
                {
                    Colours.Add(info.Name);
                }
            }

            Colours.Sort();
        }

        /// <summary>
        /// Creates the subsidies manager and populates the tree.
        /// </summary>
        private void Initialise()
        {
            // Load the subsidies manager and create tree nodes for each of the subsidy sources
            Manager = new SubsidiesManager();

            // Sources are sorted by ssOrder, so the node order in the tree follows that field
            // rather than load order.
            var subsidies = Manager.Context.SubsidySources.OrderBy(ss => ss.ssOrder);
            foreach (SubsidySource subsidy in subsidies)
            {
                // Top-level nodes get a null parent; Delete_Click relies on that null to know a
                // node sits directly in tvSubsidies.Items.
                tvSubsidies.Items.Add(new SubsidyTreeNode(null, subsidy, Manager, tvSubsidies));
            }
        }

        #region Dependency Property Notifications

        /// <summary>
        /// Occurs when a dependency property is changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        void NotifyPropertyChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            // The event is null when nothing has subscribed, so raising it without this check
            // would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(o, e);
            }
        }

        #endregion

        #endregion

        #region Dependancy Properties

        /// <summary>
        /// Colours Property
        /// </summary>
        public static readonly DependencyProperty ColoursProperty =
            DependencyProperty.Register("Colours", typeof (List<String>), typeof (PPSubsidy), new PropertyMetadata(null));

        /// <summary>
        /// Colours stays null until the constructor assigns the list built from Colors.
        /// </summary>
        public List<String> Colours
        {
            get { return (List<string>) GetValue(ColoursProperty); }
            set { SetValue(ColoursProperty, value); }
        }
        
        /// <summary>
        /// Manager Property
        /// </summary>
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register("Manager", typeof (SubsidiesManager), typeof (PPSubsidy), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnManagerChanged));

        public SubsidiesManager Manager
        {
            get { return (SubsidiesManager) GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        /// <summary>
        /// The static callback casts the owner back to PPSubsidy so the instance hook can raise
        /// PropertyChanged; the other change callbacks below work the same way.
        /// </summary>
        private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPSubsidy)d).OnManagerChange(e);
        }

        /// <summary>
        /// The DependencyPropertyChangedEventArgs are forwarded unchanged, so listeners see the
        /// property plus its old and new values, with this control as sender.
        /// </summary>
        public void OnManagerChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// CurrentNode Property
        /// </summary>
        public static readonly DependencyProperty CurrentNodeProperty =
            DependencyProperty.Register("CurrentNode", typeof (SubsidyTreeNode), typeof (PPSubsidy), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCurrentNodeChanged));

        public SubsidyTreeNode CurrentNode
        {
            get { return (SubsidyTreeNode) GetValue(CurrentNodeProperty); }
            set { SetValue(CurrentNodeProperty, value); }
        }

        private static void OnCurrentNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPSubsidy)d).OnCurrentNodeChange(e);
        }

        public void OnCurrentNodeChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// IsSubsidyEditing Property
        /// </summary>
        public static readonly DependencyProperty IsSubsidyEditingProperty =
            DependencyProperty.Register("IsSubsidyEditing", typeof (bool), typeof (PPSubsidy), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnIsSubsidyEditingChanged));

        /// <summary>
        /// Defaults to true; EditSubsidySources_Click flips it on each click.
        /// </summary>
        public bool IsSubsidyEditing
        {
            get { return (bool) GetValue(IsSubsidyEditingProperty); }
            set { SetValue(IsSubsidyEditingProperty, value); }
        }

        private static void OnIsSubsidyEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPSubsidy)d).OnIsSubsidyEditingChange(e);
        }

        public void OnIsSubsidyEditingChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// CurrentSubsidy Property
        /// </summary>
        public static readonly DependencyProperty CurrentSubsidyProperty =
            DependencyProperty.Register("CurrentSubsidy", typeof (SubsidySource), typeof (PPSubsidy), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCurrentSubsidyChanged));

        /// <summary>
        /// DeleteSubsidySource_Click reads this value, and it may be null when no source is
        /// current.
        /// </summary>
        public SubsidySource CurrentSubsidy
        {
            get { return (SubsidySource) GetValue(CurrentSubsidyProperty); }
            set { SetValue(CurrentSubsidyProperty, value); }
        }

        private static void OnCurrentSubsidyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPSubsidy)d).OnCurrentSubsidyChange(e);
        }

        public void OnCurrentSubsidyChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// IsModelVisible Property
        /// </summary>
        public static readonly DependencyProperty IsModelVisibleProperty =
            DependencyProperty.Register("IsModelVisible", typeof(bool), typeof(PPSubsidy), new UIPropertyMetadata(true));

        /// <summary>
        /// IsModelVisible has no change callback, so unlike the properties above it does not raise
        /// PropertyChanged.
        /// </summary>
        public bool IsModelVisible
        {
            get { return (bool)GetValue(IsModelVisibleProperty); }
            set { SetValue(IsModelVisibleProperty, value); }
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// Changes are committed first, then Close warns if sources changed, then the cancel
        /// handler is reused to close the tab.
        /// </summary>
        private void PropertyPageSubsidies_btnOK_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "PropertyPageSubsidies_btnOK"));
           
            // Save changes
            Manager.CommitChanges();
            Close();

            // Close this tab
            PropertyPageSubsidies_btnCancel_Click(sender, e);
        }

        private void PropertyPageSubsidies_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "PropertyPageSubsidies_btnCancel"));
            Application.App.CloseCurrentTab(false);
        }

        #endregion

        #region Tree Events

        private void tvSubsidies_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The as cast yields null when nothing is selected or the selection is not a
            // SubsidyTreeNode, so CurrentNode can become null.
            CurrentNode = e.NewValue as SubsidyTreeNode;
        }

        #endregion

        #region Popup Events

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "Delete"));
            
            // DeleteAll runs on the node first; afterwards only a top-level node, one with a null
            // ParentItem, is removed from the tree here.
            CurrentNode.DeleteAll();
            if (CurrentNode.ParentItem == null)
            {
                tvSubsidies.Items.Remove(CurrentNode);
            }
        }

        private void AddSubsidy_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "AddSubsidy"));
            // The new source gets a localised default name; this handler itself adds no tree node.
            Manager.CreateSubsidySource(International.LocalisedWithComment("New Subsidy Source", "Default name for a new subsidy source"));
        }

        private void DeleteSubsidySource_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "DeleteSubsidy"));
           
            // A source named "other" in any casing, for example "OTHER", is refused with a message
            // and the handler returns before DeleteSource.
            if (CurrentSubsidy != null && CurrentSubsidy.ssName.IsEquivalentTo("other", StringComparison.InvariantCultureIgnoreCase))
            {
                LandscapeHelper.International.MessageBox.Show("Cannot delete 'Other' Subsidy Source", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Manager.DeleteSource(CurrentSubsidy);
        }

        #endregion

        private void EditSubsidySources_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "EditSubsidies"));

            // Each click inverts the flag, switching editing on or off.
            IsSubsidyEditing = !IsSubsidyEditing;
        }

        public void Close()
        {
            // Close only warns about a needed restart; it neither saves nor discards changes.
            if (Manager._SubsidySourcesHaveChanged)
            {
                LandscapeHelper.International.MessageBox.Show("Subsidy sources have changed. Please restart the application for the changes to take effect.", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The source to delete is carried in the button's Tag; anything other than a
            // SubsidySource makes the handler do nothing.
            var source = (sender as ToggleButton).Tag as SubsidySource;
            if (source == null) return;

            // The source is marked for deletion in the data context first, then removed from the
            // manager's SubsidySources collection.
            source.DeleteOnSubmit(Manager.Context);
            Manager.SubsidySources.Remove(source);
        }
    }
}
