/*
 * Shows a section's LTCF results and switches between a group of cumulative-surplus rows and a
 * group of cumulative-deficit rows, depending on whether the cumulative surplus is above zero.
 * InitialiseSection gets the LTCF data, subscribes to changes of the appraisal's cumulative
 * surplus and sets the rows once. The Loaded event sets them again. Each later change schedules
 * the same update through CalculatorBase.BeginInvoke. Dispose undoes the subscriptions.
 */
using LandscapeHelper;
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Converter = System.Converter;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction with ProVal Appraisals
    /// </summary>
    public partial class LTCFResults : CustomSection
    {

		#region Data Members
		/// <summary>
		/// Parsed by SectionID into a new Guid on every read.
		/// </summary>
		private const string SECTIONID = "aea6fac3-12af-42b7-9670-859d8998cadf";
        #endregion

        #region Properties

        /// <summary>
        /// Dependency property with a null default, so bindings can read the LTCF data.
        /// </summary>
        public static readonly DependencyProperty LTCFProperty = DependencyProperty.Register("LTCF", typeof(Interfaces.ILTCFInfo), typeof(LTCFResults), new UIPropertyMetadata(null));
        public static Guid SectionID
        {
            get { return new Guid(SECTIONID); }
        }

        #endregion

        #region Constructor

        public LTCFResults()
        {
            InitializeComponent();
			Loaded += LTCFResults_Loaded;
        }

		private void LTCFResults_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateSurplusDeficitVisiblity();
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Initialises the section
		/// </summary>
		/// <param name="proVal"></param>
		/// <param name="section"></param>
		public override void InitialiseSection(IProVal proVal, Landscape.Data.AppraisalSection section)
		{
			base.InitialiseSection(proVal, section);
			// Dispose treats a non-null LTCF as the sign that this method ran.
			LTCF = proVal.GetLTCF();

			// This subscription is removed only in Dispose.
			Appraisal.CumulativeSurplus.Value.PropertyChanged += Appraisal_PropertyChanged;
			UpdateSurplusDeficitVisiblity();
		}

		/// <summary>
		/// Refreshes the surplus and deficit rows when the cumulative surplus changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Appraisal_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reuses one delegate and defers the update through CalculatorBase.BeginInvoke.
			if (updater == null)
			{
				// Built once and cached, so repeated changes reuse one delegate.
				updater = new Updater(UpdateSurplusDeficitVisiblity);
			}
			CalculatorBase.BeginInvoke(updater, null);
		}

		private void UpdateSurplusDeficitVisiblity()
		{
			try
			{
				bool result = false;
				// Only these two types are checked; for any other ProVal, result stays false and
				// the deficit rows show.
				if (this.ProVal is ProValLS.BusinessRules.cConsolidation)
				{
					// A null surplus makes the lifted comparison false. Zero also counts as a
					// deficit: 0 shows the deficit rows, 150 shows the surplus rows.
					result = (decimal?)(this.ProVal as ProValLS.BusinessRules.cConsolidation)?.CumulativeSurplus > 0 ? true : false;
				}
				else if (this.ProVal is ProValLS.BusinessRules.cBusinessAppraisal)
				{
					result = (decimal?)(this.ProVal as ProValLS.BusinessRules.cBusinessAppraisal)?.CumulativeSurplus > 0 ? true : false;
				}

				// The four surplus rows and the four deficit rows always get opposite
				// visibilities, so only one group shows.
				CumulativeSurplusHeader.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
				CumulativeSurplus.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
				CumulativeSurplusPerUnit.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
				CumulativeSurplusPerPerson.Visibility = result ? Visibility.Visible : Visibility.Collapsed;

				CumulativeDeficitHeader.Visibility = result ? Visibility.Collapsed : Visibility.Visible;
				CumulativeDeficit.Visibility = result ? Visibility.Collapsed : Visibility.Visible;
				CumulativeDeficitPerUnit.Visibility = result ? Visibility.Collapsed : Visibility.Visible;
				CumulativeDeficitPerPerson.Visibility = result ? Visibility.Collapsed : Visibility.Visible;

			}
			catch (Exception ex)
			{
                // A failure is logged and the rows keep their previous visibility.
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
			}
		}

		public override bool ShowMissingQuestions()
		{
			return false;
		}

		
		/// <summary>
		/// LTCF
		/// </summary>
		public Interfaces.ILTCFInfo LTCF
		{
			get { return (Interfaces.ILTCFInfo)GetValue(LTCFProperty); }
			set { SetValue(LTCFProperty, value); }
		}



        #endregion

        #region Private Members

        // CalculatorBase.BeginInvoke can only execute delegates of this signature
        delegate void Updater();
		Updater updater;
        #endregion

		#region Events

		
		private void MinInterestCoverYear_Loaded(object sender, RoutedEventArgs e)
		{

		}

		
		#endregion

		

		#region IDisposable Members

		public override void Dispose()
		{
			// Returns at once if InitialiseSection never set LTCF. It also returns at once on a
			// second call, because LTCF is cleared below.
			if (LTCF == null)
			{
				return;
			}
			
			Loaded -= LTCFResults_Loaded;
			// Removes the handler added in InitialiseSection, so the surplus value no longer
			// refers to this section.
			Appraisal.CumulativeSurplus.Value.PropertyChanged -= Appraisal_PropertyChanged;

			updater = null;
			LTCF = null;
			base.Dispose();
		}

		#endregion

	}

}
