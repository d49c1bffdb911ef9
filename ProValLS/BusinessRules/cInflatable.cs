using System;
using System.Collections.Concurrent;

using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{
	/// <summary>
	/// A class to represent a inflatable value (value between 0 and 1 that increases with time).
	/// <br/>
	/// Inflatables belong to appraisals and does not represent a set of valid OptionList values but a list of numbers.
	/// <br/>
	/// Depends on BaseRate property of this instance of the appraisal.
	/// </summary>
	public class cInflatable : cProValBase
	{
		/// <summary>
		/// Set only in PrepareInitialisation, from the parent's ParentElement. Used to walk the
		/// appraisal's units after the rates change.
		/// </summary>
		cBusinessAppraisal Appraisal;
		decimal[] _ListOfInflationRates;

		public QueueNode QueueNode_RecalculateInflationRates { get; set; }

		public cInflatable(ICalculator parent, Int32 propID)
			: this(parent, null, propID)
		{
		}

		public object LOCK = new object();
		public cInflatable(ICalculator parent, System.Reflection.PropertyInfo parentProperty, Int32 propID) :
			base(parent, parentProperty, propID)
		{
		}



		protected override void PrepareInitialisation(ICalculator parent)
		{
			Appraisal = parent.ParentElement as cBusinessAppraisal;
			if (Appraisal == null) {
				throw new ArgumentException("I expected \"parent.ParentElement\" to be a cBusinessAppraisal.");
			}
		}
		/// <summary>
		/// THe underlying value could later change if the Inflatable object's owner
		/// changes for whatever reason. It's just a reflection.
		/// </summary>
		public DRABETRO.BL.Core.Answer<Decimal> BaseInflationRate
		{
			get
			{
				return (ParentElement.ParentElement as cBusinessAppraisal).BaseRate;
			}
		}

		/// <summary>
		/// Name of item for which Inflatable Rate/Value is calculated.
		/// </summary>
		[PropID(6430)]
		public Answer<InflatableItems> Item { get; internal set; }

		/// <summary>
		/// The effect of inflation over time, above/below the baseinflation value, i.e. Margin for each year.
		/// The inflatable value applied is the compound growth for each year, plus the base rate.
		/// </summary>
		[PropID(6431)]
		public ToYears Margins { get; set; }

		[PropID(6429)]
		public AnswerLight<Boolean> TriggerBaseRate { get; internal set; }

		public override string ToString()
		{
			string result = Item.ToString() + " ";
			if (Margins.Count == 0) {
				result += "(none)";
			} else if (Margins.Count == 1) {
				result += Margins.First()?.ToString() + "+" + BaseInflationRate?.ToString();
			} else {
				result += Margins.First()?.ToString() + "..." + Margins.Last()?.ToString() + "+" + BaseInflationRate?.ToString();
			}
			return result;
		}

		#region Calculations

		/// <summary>
		/// This method populates _ListOfInflationRates for each instance of cInflatable.
		/// </summary>
		public void RecalculateInflationRates()
		{
			// With no margins there is still one year, so the table holds one entry equal to the
			// base rate. Otherwise its length is the highest margin year, e.g. margins for years 1
			// to 5 give five entries.
			Int32 numOfYears = 1;
			if (Margins != null && Margins.Any())
				numOfYears = Margins.Max(x => x.Year.GetValue());

			using (var lck = Lock.TryLock(LOCK, nameof(RecalculateInflationRates))) {
				bool changed = false;
				Decimal baseInflationRate = BaseInflationRate;
				// A new array counts as a change, so units are recalculated even when every new
				// rate is zero.
				if (_ListOfInflationRates == null || _ListOfInflationRates.Length != numOfYears) {
					_ListOfInflationRates = new Decimal[numOfYears];
					changed = true;
				}
				for (int i = 0; i < numOfYears; i++) {
					// Rates are indexed from year 1. For example, base 0.025 plus a year margin of
					// 0.01 gives 0.035 for that year.
					var newValue = baseInflationRate + Margins.GetValueForYear((Byte)(i + 1));
					if (_ListOfInflationRates[i] != newValue) {
						_ListOfInflationRates[i] = newValue;
						changed = true;
					}
				}
				// Nothing has changed, so the unit recalculation is skipped. When it does run, it
				// runs after the lock is released.
				if (!changed)  // Only do the lock as the following 'PropertyChanged' calls will be quite treacherous
					return; 
			}
			foreach (var unit in Appraisal.ValidUnits) {
				// Only the market sales value items recalculate unit lists here. Every other item
				// leaves the units as they are.
				switch (Item.GetValue()) {
					case InflatableItems.ResidentialRent:
						break;
					case InflatableItems.CommercialRent:
						break;
					case InflatableItems.GroundRent:
						break;
					case InflatableItems.Services:
						break;
					case InflatableItems.ResidentialMarketSalesValues:
						// Since Unit.Reinstatement/Maintenance/Management/Voids/Bad/OtherAllowance/MajorRepairs depend on StaircasingList which depends on CapitalReceiptList we need to call this method on both
						unit.CalculateStaircasingList();
						// Restored to single check as method no longer in RecalculateAndNotify due... because the method to see if there were any major repairs (Unit.HasValidMajorRepairsCycle) called AdjustForDwellingHouseOwnerOccuption which can't be calculated within a RecalculateAndNotify cycle as it calls the property Unit.CapitalReceiptList.
						unit.CalculateCapitalReceiptList();
						break;
					case InflatableItems.CommercialMarketSalesValues:
						unit.CalculateCapitalReceiptList();
						break;
					case InflatableItems.Management:
						break;
					case InflatableItems.Maintenence:
						break;
					case InflatableItems.Reinstatement:
						break;
					case InflatableItems.AnotherAllowance:
						break;
					case InflatableItems.MajorRepairs:
						break;
					case InflatableItems.OtherIncome:
						break;
				}
			}
		}

		/// <summary>
		/// The year is ignored; every year gets the same base rate.
		/// </summary>
		public Decimal GetBaseInflationRate(Int32 year)
		{
			return BaseInflationRate;
		}

		public Decimal GetEffectiveInflationRate(Byte year)
		{
			// Fills the table on first use. This call takes the lock itself, so it has to come
			// before the lock below.
			if (_ListOfInflationRates == null) {
				RecalculateInflationRates();
			}

			using (Lock.TryLock(LOCK, nameof(GetEffectiveInflationRate))) {
				// Year 0 is treated as year 1. Years past the end of the table reuse the last
				// rate, e.g. with five rates, year 8 reads index 4.
				if (year == 0) {
					year = 1;
				}
				Int32 len = this._ListOfInflationRates.Length;
				if (len == 0) {
					return 0.0M;
				}
				return this._ListOfInflationRates[Math.Min(year, len) - 1];
			}
		}

		#endregion

		public override void Dispose()
		{
			Appraisal = null;
			_ListOfInflationRates = null;
			base.Dispose();
		}
	}
}
