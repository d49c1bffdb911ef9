/*
 * Backs an editing panel for one appraisal taken from a tree node, and lets the user reassign its
 * user, region and appraisal type. The constructor stores the node and host, then Initialise
 * resolves the appraisal from Node.Tag, sets it as DataContext, raises the matching kind flags and
 * copies related names into the Current* properties. The list properties supply name choices from
 * the shared Connection.Context. The OK handler turns the chosen names back into entities, submits
 * the context and closes the document through Host; Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Landscape.Data;
using MibeTo;

namespace Landscape.ProVal
{
    public partial class PPAppraisal : System.Windows.Controls.UserControl, IDisposable
    {
        public PPAppraisal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Node must be assigned before Initialise runs, because Initialise reads Node.Tag.
        /// </summary>
        public PPAppraisal(Landscape.Plugin.TreeNode node, Landscape.Plugin.IHost2 host)
            : this()
        {
            Node = node;
            Host = host;

            Initialise();

            if (Connection.CurrentUser.IsDRABETROAdmin)
                tbXML.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Node supplies the tagged object to edit; Host is used only to close the current
        /// document.
        /// </summary>
        private Landscape.Plugin.TreeNode Node { get; set; }
        private Landscape.Plugin.IHost2 Host { get; set; }

        // Appraisal
        public static readonly DependencyProperty AppraisalProperty =
            DependencyProperty.Register("Appraisal", typeof(Appraisal), typeof(PPAppraisal),
            new UIPropertyMetadata(null));
        public Appraisal Appraisal
        {
            get { return (Appraisal)GetValue(AppraisalProperty); }
            set { SetValue(AppraisalProperty, value); }
        }

        // Regions List
        public IEnumerable<string> RegionsList
        {
            get
            {
                // Each read queries the context again and builds a new list; region names keep the
                // query's order and are not sorted.
                return (from r in Connection.Context.Regions
                        select r.rName).ToList();
            }
        }

        // Users List
        public IEnumerable<string> UsersList
        {
            get
            {
                // Only users whose uStatus equals 65 are offered, sorted by name.
                return (from user in Connection.Context.Users.Filter(user => user.uStatus == 65)
                        select user.uName).OrderBy(t => t).ToList();
            }
        }

        // Appraisal Types
        public IEnumerable<string> AppraisalTypesList
        {
            get
            {
                return (from at in Connection.Context.AppraisalTypes
                        select at.atName).OrderBy(at => at).ToList();
            }
        }

        // Is Appraisal
        public static readonly DependencyProperty IsAppraisalProperty =
            DependencyProperty.Register("IsAppraisal", typeof(bool), typeof(PPAppraisal),
            new UIPropertyMetadata(false));
        /// <summary>
        /// True both for a plain appraisal node and for a tenure node; a consolidation node leaves
        /// it false.
        /// </summary>
        public bool IsAppraisal
        {
            get { return (bool)GetValue(IsAppraisalProperty); }
            set { SetValue(IsAppraisalProperty, value); }
        }

        // Is Consolidation
        public static readonly DependencyProperty IsConsolidationProperty =
            DependencyProperty.Register("IsConsolidation", typeof(bool), typeof(PPAppraisal),
            new UIPropertyMetadata(false));
        public bool IsConsolidation
        {
            get { return (bool)GetValue(IsConsolidationProperty); }
            set { SetValue(IsConsolidationProperty, value); }
        }

        // Is Tenure
        public static readonly DependencyProperty IsTenureProperty =
            DependencyProperty.Register("IsTenure", typeof(bool), typeof(PPAppraisal),
            new UIPropertyMetadata(false));
        /// <summary>
        /// Set only for a tenure node, and always together with IsAppraisal.
        /// </summary>
        public bool IsTenure
        {
            get { return (bool)GetValue(IsTenureProperty); }
            set { SetValue(IsTenureProperty, value); }
        }

        // Current Region
        public static readonly DependencyProperty CurrentRegionProperty =
            DependencyProperty.Register("CurrentRegion", typeof(string), typeof(PPAppraisal),
            new PropertyMetadata(null));
        /// <summary>
        /// Holds the region's name rather than the entity; btnOK_Click maps a name back to a
        /// Region.
        /// </summary>
        public string CurrentRegion
        {
            get { return GetValue(CurrentRegionProperty) as string; }
            set { SetValue(CurrentRegionProperty, value); }
        }

        // Current User
        public static readonly DependencyProperty CurrentUserProperty =
            DependencyProperty.Register("CurrentUser", typeof(string), typeof(PPAppraisal),
            new PropertyMetadata(null));
        public string CurrentUser
        {
            get { return GetValue(CurrentUserProperty) as string; }
            set { SetValue(CurrentUserProperty, value); }
        }
        
        // Current Appraisal Type
        public static readonly DependencyProperty CurrentAppraisalTypeProperty =
            DependencyProperty.Register("CurrentAppraisalType", typeof(string), typeof(PPAppraisal),
            new PropertyMetadata(null));
        public string CurrentAppraisalType
        {
            get { return GetValue(CurrentAppraisalTypeProperty) as string; }
            set { SetValue(CurrentAppraisalTypeProperty, value); }
        }

        /// <summary>
        /// Every property is reset first so that a repeat call cannot keep flags from an earlier
        /// tag; if the tag matches none of the three kinds, Appraisal stays null and DataContext is
        /// not replaced.
        /// </summary>
        public void Initialise()
        {
            Appraisal = null;
            IsAppraisal = false;
            IsConsolidation = false;
            IsTenure = false;
            CurrentRegion = null;
            CurrentUser = null;
            CurrentAppraisalType = null;

            if (Node.Tag is Appraisal)
            {
                Appraisal = Node.Tag as Appraisal;
                DataContext = Appraisal;
                IsAppraisal = true;
            }
            else if (Node.Tag is ConsolidatedAppraisal)
            {
                // A consolidation edits its inner Appraisal, not the consolidation object itself.
                Appraisal = (Node.Tag as ConsolidatedAppraisal).Appraisal;
                DataContext = Appraisal;
                IsConsolidation = true;
            }
            else if (Node.Tag is ProValLS.BusinessRules.cPreviewUnitType)
            {
                var Tenure = (Node.Tag as ProValLS.BusinessRules.cPreviewUnitType);

                // First throws InvalidOperationException when no appraisal has the tenure's
                // AppraisalID.
                Appraisal = (from a in Connection.Context.Appraisals
                             where a.aID == Tenure.AppraisalID
                             select a).First();
                DataContext = Appraisal;
                IsAppraisal = true;
                IsTenure = true;
            }

            // The object casts make these reference comparisons with null, bypassing any
            // overloaded == on the entity types.
            if ((object)Appraisal != null && (object)Appraisal.Region != null)
                CurrentRegion = Appraisal.Region.rName;

            if ((object)Appraisal != null && (object)Appraisal.User != null)
                CurrentUser = Appraisal.User.uName;

            if ((object)Appraisal != null && (object)Appraisal.AppraisalType != null)
                CurrentAppraisalType = Appraisal.AppraisalType.atName;
        }

        #region IDisposable Members

        /// <summary>
        /// Empty because the control holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
        #region Standard Buttons

        /// <summary>
        /// Only combos that have a value are applied. A value that matches no name makes
        /// FirstOrDefault return null, which clears that relation. For example, a cbRegion value
        /// "North" selects the first Region whose rName is "North".
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "btnOK clicked");

            if ((object)cbUser.Value != null)
                Appraisal.User = Connection.Context.Users.FirstOrDefault(u => u.uName == cbUser.Value.ToString());

            if ((object)cbRegion.Value != null)
                Appraisal.Region = Connection.Context.Regions.FirstOrDefault(r => r.rName == cbRegion.Value.ToString());

            if ((object)cbType.Value != null)
                Appraisal.AppraisalType = Connection.Context.AppraisalTypes.FirstOrDefault(at => at.atName == cbType.Value.ToString());

            // Changes are submitted before the document closes, so they are stored before the
            // panel goes away.
            Connection.SubmitChanges(Connection.Context, false);

            Host.CloseCurrentDocument(false);
        }

        /// <summary>
        /// Closes without calling SubmitChanges, so no combo selection is written back.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "btnCancel clicked");
            Host.CloseCurrentDocument(false);
        }
       
        #endregion
    }
}
