/*
 * Creates and deletes VAT categories and regional VAT rates through the base class's context,
 * submitting each change straight away. It also keeps the rates of a chosen region in an
 * observable collection. Setting CurrentRegion rebuilds that collection, so CurrentRegion must be
 * set to a region before CreateRegionalVatRate can append to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Landscape.Data;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;
using System.Data;

namespace Landscape.Business.Data
{
	public class VatCategoriesManager : PropertyPageBase
	{
		public VatCategoriesManager() {
			Initialise();
		}

		void Initialise()
		{}

		public VatCategory CreateVatCategory(string name) {
			var result = new VatCategory() {vcID = Guid.NewGuid(), vcName = name};
			Context.InsertOnSubmit(result);
			SubmitChanges();
			return result;
		}

		public void DeleteVatCategory(VatCategory vc) {
			vc.DeleteOnSubmit(Context);
			SubmitChanges();
		}

		/// <summary>
		/// Uses a rate of 0.175 and the current time for both the effective date and the date.
		/// </summary>
		public RegionalVatRate CreateRegionalVatRate(VatCategory category, Region region)
		{
			return CreateRegionalVatRate(category, region, 0.175f, DateTime.Now, DateTime.Now);
		}

		public RegionalVatRate CreateRegionalVatRate(VatCategory category, Region region, float vatRate, DateTime effectiveDate, DateTime date)
		{
			var result = new RegionalVatRate {
				Region = region,
				VatCategory = category,
				rvrVatRate = vatRate,
				rvrEffectiveDate = effectiveDate,
				rvrDate = date
			};
			Context.InsertOnSubmit(result);
			SubmitChanges();
			// RegionalVatRates is still null until CurrentRegion has first been set to a region.
			RegionalVatRates.Add(result);
			return result;
		}

		public void DeleteRegionalVatRate(RegionalVatRate rvr) {
			rvr.DeleteOnSubmit(Context);
			SubmitChanges();
		}

		/// <summary>
		/// The PropIDAttribute number matches Props.RegionalVatRates, and the setter raises
		/// OnChange with it; both must stay the same.
		/// </summary>
		[PropIDAttribute(93847533)]
		public ObservableCollection<RegionalVatRate> RegionalVatRates {
			get { return _RegionalVatRates; }
			set {
				if (_RegionalVatRates == value)
					return;
				_RegionalVatRates = value;
				OnChange((int)Props.RegionalVatRates, value);
			}
		}
		ObservableCollection<RegionalVatRate> _RegionalVatRates;

		[PropIDAttribute(93847534)]
		public Region CurrentRegion {
			get { return _CurrentRegion; }
			// Rebuilds the rate list before raising OnChange, so listeners see the new region's
			// rates.
			set {
				if (_CurrentRegion == value)
					return;
				_CurrentRegion = value;
				ResetRegionalVatRates();
				OnChange((int)Props.CurrentRegion, value);
			}
		}
		Region _CurrentRegion;

		[PropIDAttribute(93847535)]
		public RegionalVatRate CurrentRegionalVatRate {
			get { return _CurrentRegionalVatRate; }
			set {
				if (_CurrentRegionalVatRate == value)
					return;
				_CurrentRegionalVatRate = value;
				OnChange((int)Props.CurrentRegionalVatRate, value);
			}
		}
		RegionalVatRate _CurrentRegionalVatRate;

		/// <summary>
		/// Replaces the collection first, raising its change, so a null region leaves an empty
		/// collection rather than the old rates. Otherwise it fills the collection with that
		/// region's rates, ordered by category name.
		/// </summary>
		void ResetRegionalVatRates()
		{
			RegionalVatRates = new ObservableCollection<RegionalVatRate>();
			if (CurrentRegion == null)
				return;
			foreach (var rvr in Context.RegionalVatRates.Filter(rvr => rvr.rvrRegionID == CurrentRegion.rID).OrderBy(rvr=>rvr.VatCategory.vcName)) {
				RegionalVatRates.Add(rvr);
			}
		}

		/// <summary>
		/// Each value equals the matching PropIDAttribute number and is cast to int for OnChange.
		/// </summary>
		public enum Props
		{
			RegionalVatRates = 93847533,
			CurrentRegion = 93847534,
			CurrentRegionalVatRate = 93847535
		}
	}
}
