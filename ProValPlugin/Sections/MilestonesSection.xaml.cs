/*
 * WPF code-behind for the appraisal's milestones section, bound to the development cashflow's
 * milestone list. After construction, InitialiseSection sets that list as DataContext, sorts it
 * and, in read-only mode, locks the month combo, each milestone and the add button. The list is
 * re-sorted on request and whenever the mouse leaves the section. On mouse entry, combo edits
 * inside the list are hooked so each change is recorded in the appraisal's ActionTracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using LandscapeHelper;
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using MibeTo;
using Application = System.Windows.Application;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction logic for MilestonesSection.xaml
    /// </summary>
    public partial class MilestonesSection : CustomSection
    {

        #region Constructor
        #endregion

        #region methods
        private void MilestonesSection_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public override void InitialiseSection(IProVal proVal, Landscape.Data.AppraisalSection section)
        {
            base.InitialiseSection(proVal, section);

            var appraisal = proVal as cBusinessAppraisal;
            if (appraisal == null)
            {
                SomethingWentWrong();
            }

            // The list is bound before sorting, so the sorted order is what the bindings show.
            DataContext = appraisal.DevCashflow.Milestones;
            appraisal.DevCashflow.Milestones.Sort();

            if (appraisal.Appraisal.OpenInReadOnlyMode)
            {
                month1.IsReadOnly = true;

                foreach (cMilestone milestone in appraisal.DevCashflow.Milestones)
                {
                    // Each milestone carries its own read-only flag, so every existing row is
                    // locked individually.
                    milestone.IsReadOnlyMilestone.SetValue(true);
                }
                PART_AddNewMilestoneButton.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Fixed identifier for this section type; SectionID parses it into a new Guid on every
        /// read.
        /// </summary>
        private const string SECTIONID = "1e6de96d-8022-471a-8a73-dde12b6f21bb";

        public MilestonesSection()
        {
            InitializeComponent();
            month1.ControlType = DRABETROComboBoxTypes.Month;
        }

        public static Guid SectionID { get { return new Guid(SECTIONID); } }
        #endregion

        private void NewMilestone_Click(object sender, RoutedEventArgs e)
        {
            // The message is built in a lambda, so formatting happens only when the logger
            // evaluates it.
            Debug.WriteToLog(() => { return string.Format("NewMilestone clicked"); });
            (ProVal as cBusinessAppraisal).DevCashflow.Milestones.AddNewMilestone();
            // Forcing layout creates the new row's visual elements, so the following visual-tree
            // search can find and hook its combos.
            lbMilestones.UpdateLayout();
            OnMouseEnter(null);
        }

        private void SortEvents_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (ProVal as cBusinessAppraisal).DevCashflow.Milestones.Sort();
        }

        /// <summary>
        /// Re-sorting on leave reorders milestones whose values changed while the user was editing.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            (ProVal as cBusinessAppraisal).DevCashflow.Milestones.Sort();
        }

        private bool areAlreadyListeningToValueChanged;

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (lbMilestones != null)
            {
                List<DRABETROCombo> combos = new List<DRABETROCombo>(8);
                VisualTreeHelperEx.FindAllVisualChildByType(lbMilestones, combos);
                if (combos.Count > 0)
                {
                    areAlreadyListeningToValueChanged = true;
                    foreach (DRABETROCombo c in combos)
                    {
                        // Only combos whose name contains "PART_Combo_" are hooked; other combos
                        // in the list are ignored.
                        if (c.Name.Contains("PART_Combo_"))
                        {
                            // Mouse entry fires repeatedly, so unsubscribing first keeps a single
                            // handler per combo instead of stacking duplicates.
                            c.ValueChanged -= c_ValueChanged;
                            c.ValueChanged += c_ValueChanged;
                        }
                    }
                }
            }
        }

        void c_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var appraisal = Appraisal;
            if (appraisal == null)
                return;

            AnswerBase answer = e.Target as AnswerBase;
            if (answer == null)
                return;
            // Only answer-backed targets are recorded, with both old and new values so the
            // ActionTracker can track the change.
            appraisal.ActionTracker.Do(answer, e.OldValue, e.NewValue);
            appraisal.Appraisal.IsNew = false;
        }

        private void btnDeleteMilestone_Click(object sender, RoutedEventArgs e)
        {
            // Each delete button's Tag carries its row's milestone, which is passed to the bound
            // collection for removal.
            if (this.DataContext is cMilestones && sender is Button)
            {
                (this.DataContext as cMilestones).DeleteMilestone((sender as Button).Tag as cMilestone);
            }
        }
    }
}
