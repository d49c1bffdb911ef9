/*
 * Shows a summary tree of a shared appraisal's SectionE items and keeps one of them selected.
 * InitialiseSection picks the default item, marks it IsSelected in the data and stores it in
 * CurrentSelectedItem. Tree containers can be regenerated, so SetSelectedItem re-applies that
 * selection when the tree loads and whenever ProductsSummaryItems raises Changed. Format is fixed
 * to "c0", a currency format with no decimals. Dispose clears the held item, the account codes and
 * the data context before the base section runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using Landscape.Data;
using ProValLS.BusinessRules;
using LandscapeHelper;
using DRABETRO.BL.Core;

namespace ProValPlugin.Sections
{
	/// <summary>
	/// Interaction logic for CostSummary.xaml
	/// </summary>
	public partial class CostSummary : CustomSection
	{
		const string SECTIONID = "dd18d2c3-f87b-409f-9ad2-75a0cba212c5";
		public static Guid SectionID
		{
			get
			{
				return new Guid(SECTIONID);
			}
		}

		#region Dependency Properties

		public static readonly DependencyProperty CurrentSelectedItemProperty = DependencyProperty.Register("CurrentSelectedItem", typeof(cUnitSummaryData), typeof(CostSummary), new UIPropertyMetadata(null));
		public cUnitSummaryData CurrentSelectedItem
		{
			get { return (cUnitSummaryData)GetValue(CurrentSelectedItemProperty); }
			set { SetValue(CurrentSelectedItemProperty, value); }
		}

		public static readonly DependencyProperty OffsetMarginProperty = DependencyProperty.Register("OffsetMargin", typeof(double), typeof(CostSummary), new UIPropertyMetadata(25.0));
		public double OffsetMargin
		{
			get { return (double)GetValue(OffsetMarginProperty); }
			set { SetValue(OffsetMarginProperty, value); }
		}

		public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(CostSummary), new UIPropertyMetadata(null));
		public string Format
		{
			get { return (string)GetValue(FormatProperty); }
			set { SetValue(FormatProperty, value); }
		}
		/// <summary>
		/// ContainerFromItem only searches this TreeView's own generated containers, so an item
		/// without a container there leaves the selection unchanged.
		/// </summary>
		public static void SetSelectedItem(ref TreeView control, object item)
		{
			try
			{
				DependencyObject tvItem = control.ItemContainerGenerator.ContainerFromItem(item);
				if (tvItem == null)
					return;

				((TreeViewItem)tvItem).IsSelected = false;

				// Used reflection to toggle IsSelected using a non-public method
				MethodInfo selectMethod =
								typeof(TreeViewItem).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance);
				// Clearing IsSelected and then calling the non-public Select with false and then
				// true forces the selection to be applied again even when the item already counts
				// as selected; any exception, including one from a missing method, is logged and
				// passed to Debug.Break rather than rethrown.
				selectMethod.Invoke(tvItem, new object[] { false });
				selectMethod.Invoke(tvItem, new object[] { true });
			}
            catch (Exception e)
            {
                Converter.WriteToLog(() => $"{e.ToString()}");
                Debug.Break(e);
            }
		}

		#endregion

		public CostSummary()
		{
			InitializeComponent();
		}

		public override void InitialiseSection(IProVal proVal, AppraisalSection section)
		{
			base.InitialiseSection(proVal, section);

            var m_ProVal = proVal as cAppraisalSharedProperies;

            // A ProVal that is not a cAppraisalSharedProperies gets only the base initialisation:
            // no Changed subscription, no Format and no default selection.
            if(m_ProVal == null) return;

            m_ProVal.ProductsSummaryItems.Changed += ProductsSummaryItems_Changed;

			Format = "c0";

			if (m_ProVal.SectionE.Count > 0)
			{
				// Titles are compared with ==, so the match is exact and case-sensitive; with
				// titles "Phase 1" and "Consolidation" the second is chosen, and with neither
				// "Appraisal" nor "Consolidation" present the first item is.
				var csd = m_ProVal.SectionE.FirstOrDefault(u => u.Title.GetValue() == "Appraisal");
				
				if(csd == null)
					csd = m_ProVal.SectionE.FirstOrDefault(u => u.Title.GetValue() == "Consolidation");
				
				if(csd == null)
					csd = m_ProVal.SectionE.First();

				// Setting both the data flag and CurrentSelectedItem lets SetSelectedItem later
				// find this same object in the tree.
				csd.IsSelected.SetValue(true);
				CurrentSelectedItem = csd;
			}
		}

		private void ProductsSummaryItems_Changed(object sender, EventArgs e)
		{
			SetSelectedItem(ref SummaryTree, CurrentSelectedItem);
		}

		public override bool ShowMissingQuestions()
		{
			return true;
		}

		private void SummaryTree_Loaded(object sender, RoutedEventArgs e)
		{
			// Re-applies the stored selection once the tree is loaded; before that
			// ContainerFromItem may find no container.
			SetSelectedItem(ref SummaryTree, CurrentSelectedItem);
		}

        public static readonly DependencyProperty AccountCodesProperty = DependencyProperty.Register("AccountCodes", typeof(ObservableCollection<string>), typeof(CostSummary), new UIPropertyMetadata(null));
        public ObservableCollection<string> AccountCodes
        {
            get { return (ObservableCollection<string>)GetValue(AccountCodesProperty); }
            set { SetValue(AccountCodesProperty, value); }
        }
        
        public override void Dispose()
        {
			CurrentSelectedItem = null;
			AccountCodes = null;
            DataContext = null;
			base.Dispose();
		}
	}
}
