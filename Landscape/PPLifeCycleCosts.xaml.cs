/*
 * Edits the life cycle costs held in Connection.Context. Initialise copies every LifeCycleCost
 * from the context into the LifeCycleCosts collection and selects the first one. Each change of
 * CurrentLifeCycleCost submits pending changes when a cost was previously selected, then rebuilds
 * Manager, a LifeCycleCostManager for the newly selected cost that backs the detail grid. The add,
 * delete and clone buttons change the collection and the context together. Close submits the
 * context once more and warns that a restart is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MibeTo;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Business.Data;
using Landscape.Plugin;
using System.Windows.Media.Animation;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for PPLifeCycleCosts.xaml
    /// </summary>
    public partial class PPLifeCycleCosts : UserControl, IClose
    {
        #region Local properties

        LandscapeDBDataContext Context { get; set; }

        #endregion

        #region Grid dependency properties

        public static readonly DependencyProperty LifeCycleCostsProperty = DependencyProperty.Register("LifeCycleCosts",
                                                                                                typeof(ObservableCollection<LifeCycleCost>),
                                                                                                typeof(PPLifeCycleCosts),
                                                                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnLifeCycleCostsChanged));

        public ObservableCollection<LifeCycleCost> LifeCycleCosts
        {
            get { return (ObservableCollection<LifeCycleCost>)GetValue(LifeCycleCostsProperty); }
            set { SetValue(LifeCycleCostsProperty, value); }
        }
        /// <summary>
        /// Static callbacks are what the dependency property system accepts, so this one forwards
        /// the change to the instance.
        /// </summary>
        private static void OnLifeCycleCostsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPLifeCycleCosts)d).OnLifeCycleCostsChange(e);
        }

        public void OnLifeCycleCostsChange(DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Selection is the single trigger for saving and for rebuilding Manager. Every assignment,
        /// including null, goes through OnCurrentLifeCycleCostChange.
        /// </summary>
        public static readonly DependencyProperty CurrentLifeCycleCostProperty = DependencyProperty.Register("CurrentLifeCycleCost",
                                                                                                typeof(LifeCycleCost),
                                                                                                typeof(PPLifeCycleCosts),
                                                                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCurrentLifeCycleCostChanged));

        public LifeCycleCost CurrentLifeCycleCost
        {
            get { return (LifeCycleCost)GetValue(CurrentLifeCycleCostProperty); }
            set { SetValue(CurrentLifeCycleCostProperty, value); }
        }
        private static void OnCurrentLifeCycleCostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPLifeCycleCosts)d).OnCurrentLifeCycleCostChange(e);
        }

        public void OnCurrentLifeCycleCostChange(DependencyPropertyChangedEventArgs e)
        {
            // Submits only when moving away from an existing cost. The first selection made in
            // Initialise has a null old value and does not save, while switching, deleting or
            // cloning does.
            if (e.OldValue is LifeCycleCost)
                Connection.SubmitChanges(Connection.Context);

            // Runs even when the new value is null, which gives a manager with no selected cost.
            InitialiseGrid();
        }

        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager",
                                                                                                typeof(
                                                                                                    LifeCycleCostManager),
                                                                                                typeof(PPLifeCycleCosts),
                                                                                                new UIPropertyMetadata(null));

        public LifeCycleCostManager Manager
        {
            get { return (LifeCycleCostManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        #endregion

        #region Constructor

        public PPLifeCycleCosts()
        {
            InitializeComponent();

            Initialise();
        }

        #endregion

        #region Initialise

        private void Initialise()
        {
            LifeCycleCosts = new ObservableCollection<LifeCycleCost>();

            // The collection is filled once from the context table. Later additions and removals
            // are made to both by the button handlers below.
            foreach (var item in Connection.Context.LifeCycleCosts)
                LifeCycleCosts.Add(item);

            // With no costs, nothing is selected, InitialiseGrid never runs and Manager stays
            // null, which Add_MouseLeftButtonDown checks for.
            if (LifeCycleCosts.Count > 0)
                CurrentLifeCycleCost = LifeCycleCosts[0];
        }

        #endregion

        #region Private Methods

        private void InitialiseGrid()
        {
            // A fresh manager replaces the old one on every selection change, so anything bound to
            // Manager sees a new object each time.
            Manager = new LifeCycleCostManager(Connection.Context, CurrentLifeCycleCost, null, 873574844);
        }

        #endregion

        private void AddHeader_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "AddHeader"));
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "Add"));
            var ctrl = sender as Button;
            if (ctrl == null) return;
            // Returns silently unless the sender is a Button whose Tag is a DRABETROSheetTreeItem.
            // The tree item's own Tag is then read as a LifeCycleCostDetail.
            var item = ctrl.Tag as DRABETROSheetTreeItem;
            if (item == null) return;
            var lccD = item.Tag as LifeCycleCostDetail;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "Delete"));
            var ctrl = sender as Button;
            if (ctrl == null) return;
            // Uses the same Button and Tag checks as Add_Click and stops when either fails.
            var item = ctrl.Tag as DRABETROSheetTreeItem;
            if (item == null) return;
        }

        private void PropertyPageLifeCycleCosts_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "PropertyPageLifeCycleCosts_btnCancel"));

            Application.App.CloseCurrentTab(false);
        }

        private void PropertyPageLifeCycleCosts_btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "PropertyPageLifeCycleCosts_btnAdd"));

            // The new cost gets a localised default name and is created against the shared
            // context. It is appended to the list but not selected, so Manager still refers to the
            // previous cost.
            var lcc = LifeCycleCost.Create(SelleRia.International.LocalisedWithComment("New Cost", "Default name for a new life cycle cost"), null, Connection.Context);

            LifeCycleCosts.Add(lcc);
        }

        private void PropertyPageLifeCycleCosts_btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "PropertyPageLifeCycleCosts_btnDelete"));

            if (CurrentLifeCycleCost != null)
            {
                // Deletes from the context first, then removes the cost from the list, then clears
                // the selection. Clearing triggers OnCurrentLifeCycleCostChange, which submits the
                // deletion because the old value was a cost, and rebuilds Manager with no cost.
                CurrentLifeCycleCost.Delete(Connection.Context);
                LifeCycleCosts.Remove(CurrentLifeCycleCost);
                CurrentLifeCycleCost = null;
            }
        }

        private void PropertyPageLifeCycleCosts_btnClone_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "PropertyPageLifeCycleCosts_btnClone"));

            if (CurrentLifeCycleCost != null)
            {
                var newLCC = CurrentLifeCycleCost.Clone(Connection.Context);

                // Submits twice: first directly with ContinueOnConflict, so the remaining changes
                // are still attempted after a conflict, then through Connection.SubmitChanges.
                Connection.Context.SubmitChanges(System.Data.Linq.ConflictMode.ContinueOnConflict);
                Connection.SubmitChanges(Connection.Context);

                // The details table is synched before the costs table. The clone is then added and
                // selected, and the selection submits again and rebuilds Manager for the clone.
                Connection.Context.LifeCycleCostDetails.SynchNow();
                Connection.Context.LifeCycleCosts.SynchNow();

                LifeCycleCosts.Add(newLCC);

                CurrentLifeCycleCost = newLCC;
            }
        }

        private void Add_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Manager is null when no cost has ever been selected.
            if (Manager != null)
                Manager.AddDetail();
        }


        public void Close()
        {
            // Commits whatever the last selection change did not. The message follows the submit.
            Connection.SubmitChanges(Connection.Context);
            LandscapeHelper.International.MessageBox.Show("ProVal LS must be re-started for the changes to take effect.");
        }
        
        private void btnAddNewLifeCycleCost_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the LifeCycleCostData row. Any other sender or Tag is
            // ignored.
            var ctrl = sender as Button;
            if (ctrl == null) return;
            var item = ctrl.Tag as LifeCycleCostData;
            if (item == null) return;

            // add a new 'changed' to the list
            item.AddChanged();
        }
    }
}
