/*
 * Lets the user choose how fees are handled on a cBusinessAppraisal and edit fee spreading. The
 * radio handlers write "Unit Level", "Combined", "Assumption" or "Scheme Level" into
 * FeesMechanism. UpdateRadioButtons maps the stored value back to visible panels and the checked
 * radio, both at initialisation and, after the WrapPanel loads and subscribes, on property
 * changes. Spread buttons toggle a cLightCashflowSpreadPopup over the button's spreadable. Closing
 * it triggers the combined cashflow calculation and, when the popup carries the fees tuple, copies
 * the assumption spread onto each fee cost and the unit fees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using LandscapeHelper;
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using MibeTo;
using Landscape.Data;


namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction logic for Fees.xaml
    /// </summary>
    public partial class Fees : CustomSection
    {
        const string SECTIONID = "b20176ee-0d58-4178-bb52-ffca0c46ad21";
        public static Guid SectionID
        {
            get
            {
                return new Guid(SECTIONID);
            }
        }

        public Fees()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the popup for a spread toggle button, creating it on first use, and flips it
        /// between open and closed; a null button yields null.
        /// </summary>
        private Popup generateSpreadPopup(ToggleButton button)
        {
            Converter.WriteToLog(() => $"Spread clicked");

            if(button == null)
                return null;

            var spreadable = button.Tag as SpreadableBase;
            var parent = button.Parent as Panel;

            // Check if the popup exists already in the parent container
            Popup spreadPopup = null;
            // Reuses the first Popup already among the parent panel's children, so later clicks in
            // the same panel toggle that popup instead of adding another.
            foreach(var item in parent.Children)
            {
                if(item is Popup)
                {
                    spreadPopup = item as Popup;
                    break;
                }
            }
            
            if(spreadPopup == null)
            {
                // The popup doesn't exist, create it
                spreadPopup = new Popup();

                var spreadablePopup = new MibeTo.cLightCashflowSpreadPopup() { DataContext = spreadable };
                spreadPopup.Child = spreadablePopup;

                // Put the Popup in the parent container
                parent.Children.Add(spreadPopup);
            }

            // Get the VisibilityCondition from the button, if exists
            spreadPopup.Tag = (button.Content as Border)?.Tag;

            // Data is reassigned to this button's spreadable on every call, because a reused popup
            // may have been created for another button in the same panel.
            var popup = (spreadPopup.Child as cLightCashflowSpreadPopup);
            popup.Data = spreadable;

            // Toggle the Open/Closed state
            popup.IsPopupOpen = !popup.IsPopupOpen;

            // The flipped IsPopupOpen drives both IsBeingEdited and the Popup, so a closed popup
            // clicked once opens with IsBeingEdited true; the two-way binding then keeps IsOpen
            // and IsPopupOpen in step when the Popup closes by other means.
            spreadable.IsBeingEdited.SetValue(popup.IsPopupOpen);
            spreadPopup.IsOpen = popup.IsPopupOpen;

            spreadPopup.SetBinding(Popup.IsOpenProperty, new Binding("IsPopupOpen") { Source = spreadPopup.Child, Mode = BindingMode.TwoWay });
            spreadPopup.Closed += Popup_Closed;
            return spreadPopup;
        }

        /// <summary>
        /// When ProVal is not a cBusinessAppraisal the null-conditional call is skipped and nothing
        /// is recalculated.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
            ((ProVal as cBusinessAppraisal) as cAppraisalSharedProperies)?.TriggerCombinedCashflowCalculation();
        }

        public override void InitialiseSection(IProVal proVal, AppraisalSection section)
        {
            base.InitialiseSection(proVal, section);
            UpdateRadioButtons();
            // ProVal must be a cBusinessAppraisal here, because these as-casts are dereferenced
            // unchecked and any other type ends in a NullReferenceException.
            var spreader = (ProVal as cBusinessAppraisal).FeesSpreading;
            
            var costSpreader = (ProVal as cBusinessAppraisal).BusinessFeeCosts;
            var unitSpreader = (ProVal as cBusinessAppraisal).UnitFeesSpreading;

            var spreadbuttton = SpreaderHelper.createSpreadButton(spreader);

            // The tuple holds the assumption spreader, the fee costs and the unit fee spreader in
            // the order SpreadPopup_Closed reads them back as Item1, Item2 and Item3; the toggle's
            // own Tag holds just the spreader that generateSpreadPopup edits.
            spreadbuttton.Tag = new Tuple<SpreadableBase, IEnumerable<cCostBase>, SpreadableBase>(spreader, costSpreader, unitSpreader);
            this.btnSpreadAssumption.Content = spreadbuttton;
            this.btnSpreadAssumption.Tag = spreader;

            // Unlike the assumption button, no tuple is assigned to this content's Tag here.
            var spreadbuttton2 = SpreaderHelper.createSpreadButton(unitSpreader);
            this.btnSpreadUnitFees.Content = spreadbuttton2;
            this.btnSpreadUnitFees.Tag = unitSpreader;
        }

        public static readonly DependencyProperty ListGridProperty = DependencyProperty.Register("ListGrid", typeof(FrameworkElement), typeof(Fees), new UIPropertyMetadata(null));

        public FrameworkElement ListGrid
        {
            get { return (FrameworkElement)GetValue(ListGridProperty); }
            set { SetValue(ListGridProperty, value); }
        }

        /// <summary>
        /// Fees mechanism options changed
        /// </summary>
        private void Unit_Level_Checked(object sender, RoutedEventArgs e)
        {
            // Each radio handler writes one of the strings UpdateRadioButtons compares against;
            // when ProVal is not a cBusinessAppraisal it breaks into the debugger and writes
            // nothing.
            if(!(ProVal is cBusinessAppraisal appraisal)) { Debug.Break(); return; }
            appraisal.FeesMechanism.SetValue("Unit Level");
        }

        /// <summary>
        /// Fees mechanism options changed
        /// </summary>
        private void Combined_Checked(object sender, RoutedEventArgs e)
        {
            if(!(ProVal is cBusinessAppraisal appraisal)) { Debug.Break(); return; }
            appraisal.FeesMechanism.SetValue("Combined");
        }

        /// <summary>
        /// Fees mechanism options changed
        /// </summary>
        private void Assumption_Checked(object sender, RoutedEventArgs e)
        {
            if(!(ProVal is cBusinessAppraisal appraisal)) { Debug.Break(); return; }
            appraisal.FeesMechanism.SetValue("Assumption");
        }

        /// <summary>
        /// Fees mechanism options changed
        /// </summary>
        private void Scheme_Level_Checked(object sender, RoutedEventArgs e)
        {
            if(!(ProVal is cBusinessAppraisal appraisal)) { Debug.Break(); return; }
            appraisal.FeesMechanism.SetValue("Scheme Level");
        }

        /// <summary>
        /// The fees mechanism value has been updated
        /// </summary>
        private void Appraisal_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This overload refreshes only for the FeesMechanism property; the
            // PropertyChangedEventArgs overload below refreshes on any change.
            if (e.Property.Name == nameof(cAppraisalSharedProperies.FeesMechanism))
                UpdateRadioButtons();
        }

        /// <summary>
        /// Update the radio buttons on user interaction
        /// </summary>
        private void UpdateRadioButtons()
        {
            // Everything is collapsed first so that each branch only shows its own panels; when
            // ProVal is not a cBusinessAppraisal they all stay hidden.
            FeesAssumption.Visibility = Visibility.Collapsed;
            UnitPanel.Visibility = Visibility.Collapsed;
            GridContainer.Visibility = Visibility.Collapsed;
            AssumptionPanel.Visibility = Visibility.Collapsed;
            this.tbFeesHidden.Visibility = Visibility.Collapsed;


            if (!(ProVal is cBusinessAppraisal appraisal)) { return; }

            // Values are compared with InvariantCultureIgnoreCase, so "unit level" selects this
            // branch; a value that matches none of the three names falls through to Combined.
            if (Converter.IsEquivalentTo(appraisal.FeesMechanism.GetValue(), "Unit Level", StringComparison.InvariantCultureIgnoreCase))
            {
                UnitPanel.Visibility = Visibility.Visible;
                this.tbFeesHidden.Visibility = Visibility.Visible;
                this.GridContainer.IsEnabled = false;
                // Checking a radio that was unchecked raises its Checked event, which, where that
                // handler is wired, writes the canonical spelling back into FeesMechanism.
                Unit_Level.IsChecked = true;
            }
            else if (Converter.IsEquivalentTo(appraisal.FeesMechanism.GetValue(), "Scheme Level", StringComparison.InvariantCultureIgnoreCase))
            {
                GridContainer.Visibility = Visibility.Visible;
                this.GridContainer.IsEnabled = true;
                Scheme_Level.IsChecked = true;
            }
            else if (Converter.IsEquivalentTo(appraisal.FeesMechanism.GetValue(), "Assumption", StringComparison.InvariantCultureIgnoreCase))
            {
                FeesAssumption.Visibility = Visibility.Visible;
                AssumptionPanel.Visibility = Visibility.Visible;
                this.tbFeesHidden.Visibility = Visibility.Visible;        
                this.GridContainer.IsEnabled = true;
                Assumption.IsChecked = true;
            }
            else
            {
                GridContainer.Visibility = Visibility.Visible;
                this.GridContainer.IsEnabled = true;
                Combined.IsChecked = true;
            }
        }

        private void Appraisal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateRadioButtons();
        }

        private void WrapPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (ProVal is cBusinessAppraisal appraisal)
            {
                // The subscription is made on load and removed in Dispose.
                appraisal.FeesMechanism.Value.PropertyChanged += Appraisal_PropertyChanged;            
            }
        }

        public override void Dispose()
        {
            // With no Appraisal, Dispose returns before unsubscribing and before base.Dispose
            // runs.
            if (Appraisal == null) return;
            Unit_Level.Checked -= Unit_Level_Checked;
            Combined.Checked -= Combined_Checked;
            Scheme_Level.Checked -= Scheme_Level_Checked;
            Appraisal.FeesMechanism.Value.PropertyChanged -= Appraisal_PropertyChanged;
            ListGrid = null;
            base.Dispose();
        }

        private void btnSpread_Click(object sender, RoutedEventArgs e)
        {
            // A sender that is not a ToggleButton yields no popup and no close handler.
            var popup = generateSpreadPopup(sender as ToggleButton);
            if (popup != null)
                popup.Closed += SpreadPopup_Closed;            
        }

        private void SpreadPopup_Closed(object sender, EventArgs e)
        {
            var popup = sender as Popup;
            if (popup == null)
                return;
            
            // Only a popup whose Tag is the fees tuple is acted on: closing with (spreader, [c1,
            // c2], unit) copies spreader into c1, c2 and unit. A null Item1 stops before any copy,
            // and a null Item2 or Item3 is skipped.
            var tag = popup.Tag as Tuple<SpreadableBase, IEnumerable<cCostBase>, SpreadableBase>;
            if (tag == null)
                return;

            var assumptions = tag.Item1;
            var fees = tag.Item2;
            var unitfees = tag.Item3;
            
            if (assumptions == null) return;

            if(fees != null)
            {
                foreach (var f in fees) f.CopyFrom(assumptions);
            }

            if (unitfees != null)
                unitfees.CopyFrom(assumptions);
        }
    }
}
