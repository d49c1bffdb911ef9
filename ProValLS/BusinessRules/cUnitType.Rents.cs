/*
 * Works out the rent a unit type earns in each appraisal year, and turns yearly payments into a
 * dated payment schedule. Residential and commercial rent follow separate formulas, and every
 * per-week, per-month and per-year accessor feeds into one of them. Each result is cached per year
 * in nullable arrays, with separate arrays for net and gross. ClearRentLists creates or empties
 * those arrays, and also the allowance totals, so it has to run before any lookups. GetPaymentList
 * fills ActualAnnualGrossRent, which GetTotalRentForYear later reads for residential units.
 * GetLoanRate resolves a loan rate per year and can fill in a missing final-year rate.
 */
using LandscapeHelper;
using ProValCashflow;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ProValLS.BusinessRules
{
	public partial class cUnitType : cPreviewUnitType, DRABETRO.BL.Core.IPhasable, DRABETRO.BL.Core.IWarningSource, ProValCashflow.IHasCashflow, System.IComparable, System.IComparable<cUnitType>, Interfaces.IHandoverOffset
	{
		public DateTime GetHandoverDate() => HandoverDate.GetValue();

		/// <param name="year">Starts at zero.</param>
		/// <param name="ignoreRentFreePeriod">In Tree this is always called with true, and the rent free will be calc'd when combining.</param>
		private decimal GetRentPerWeek(byte year, bool isNet, bool ignoreRentFreePeriod) => Commercial.GetValue()
			? Helper.Divide(GetCommercialRentForYear(year, isNet, ignoreRentFreePeriod), Appraisal.WeeksPerYear.GetValue()).GetValueOrDefault()
			: Helper.Divide(GetResidentialRentForYear(year, isNet), Appraisal.WeeksPerYear.GetValue()).GetValueOrDefault();

		/// <param name="year">Starts at zero.</param>
		private decimal GetNetRentPerYear(byte year, bool ignoreRentFreePeriod)
				=> GetRentPerYear(year, true, ignoreRentFreePeriod);

		/// <summary>
		/// The net and gross wrappers differ only in the isNet flag they pass through to
		/// GetRentPerMonth or GetRentPerWeek.
		/// </summary>
		private decimal GetNetRentPerMonth(byte year, bool ignoreRentFreePeriod)
				=> GetRentPerMonth(year, true, ignoreRentFreePeriod);

		private decimal GetGrossRentPerMonth(byte year, bool ignoreRentFreePeriod = false)
				=> GetRentPerMonth(year, false, ignoreRentFreePeriod);

		private decimal GetNetRentPerWeek(byte year, bool ignoreRentFreePeriod)
				=> GetRentPerWeek(year, true, ignoreRentFreePeriod);

		private decimal GetGrossRentPerWeek(byte year, bool ignoreRentFreePeriod)
				=> GetRentPerWeek(year, false, ignoreRentFreePeriod);

		/// <param name="year">Starts at zero.</param>
		internal decimal GetRentPerYear(byte year, bool isNet = true, bool ignoreRentFreePeriod = false)
				=> Commercial == true
				? GetCommercialRentForYear(year, isNet, ignoreRentFreePeriod)
				: GetResidentialRentForYear(year, isNet);

		/// <param name="year">Starts at zero.</param>
		private decimal GetRentPerMonth(byte year, bool isNet, bool ignoreRentFreePeriod)
				=> Commercial == true
				? GetCommercialRentForYear(year, isNet, ignoreRentFreePeriod) / 12
				: GetResidentialRentForYear(year, isNet) / 12;

		/// <summary>
		/// Writes the column letter and then up to DiscountPeriod payments to the log, and returns
		/// the same text. A payment of 5.5 is formatted as "005.50".
		/// </summary>
		public string DumpYearlyPayments(List<decimal> yearlyPayments)
		{
			// The shared builder is emptied first so text from an earlier call is not carried into
			// this one.
			var sb = threadSafeStringBuilder;
			sb.Clear();

			sb.AppendFormat("{0}: ", ColumnLetter);

			for (byte year = 0; year < DiscountPeriod && year < yearlyPayments.Count; year++)
				sb.AppendFormat("{0:#000.00}, ", yearlyPayments[year]);

			Helper.WriteToLog(() => sb.ToString());
			return sb.ToString();
		}

		/// <param name="year">Starts at zero.</param>
		internal decimal GetTotalRentForYear(byte year, bool ignoreRentFreePeriod)
		{
			// Commercial units recompute gross rent. Residential units read the totals that
			// GetPaymentList accumulated, so year 1 maps to element 0, and year 0 or years past
			// MAX_LTCF_YEARS give 0.
			if (Commercial)
				return GetCommercialRentForYear(year, false, ignoreRentFreePeriod);

			if (year < 1 || year > Helper.MAX_LTCF_YEARS)
				return 0;

			return ActualAnnualGrossRent[year - 1];
		}

		/// <summary>
		/// Builds a list of gross weekly rent for years 1 to yearsDuration, ignoring any rent-free
		/// period; index 0 holds year 1.
		/// </summary>
		private List<decimal> getYearlyPayments(int yearsDuration)
		{
			var inflations = Appraisal.ProductTypeInflations.DictionaryCache;
			var inflatable = Appraisal.Inflatables.GetInflatable(InflatableItems.ResidentialRent);
			var yearlyPayments = new List<decimal>(yearsDuration);

			for (byte year = 1; year <= yearsDuration; year++)
			{
				Appraisal.GetEffectiveInflationRate(inflatable, year, this, inflations);//no point in checking the result here...
				Inflate(1m, InflatableItems.ResidentialRent, year);

				yearlyPayments.Add(GetGrossRentPerWeek(year, ignoreRentFreePeriod: true));
			}

			return yearlyPayments;
		}

		/// <summary>
		/// New arrays get MAX_LTCF_YEARS + 2 slots so that year indexes 0 through MAX_LTCF_YEARS +
		/// 1 are valid. Existing arrays are cleared in place and keep the same instance.
		/// </summary>
		public void ClearAllowancesList()
		{
			if (totalAllowances == null)
				totalAllowances = new Nullable<decimal>[Helper.MAX_LTCF_YEARS + 2];
			else
				Helper.Clear(totalAllowances);

			totalEachAllowance.Clear();
		}

		/// <summary>
		/// Clearing cascades from gross rents to net rents to allowances, so this one call resets
		/// every cache used in this file.
		/// </summary>
		public void ClearRentLists()
		{
			// resRents is cleared under its own lock because GetResidentialRentForYear locks on it
			// while reading and writing both residential caches.
			if (resRents == null)
				resRents = new Nullable<decimal>[Helper.MAX_LTCF_YEARS + 2];
			else
				lock (resRents)
					Helper.Clear(resRents);

			if (comRents == null)
				comRents = new Nullable<decimal>[Helper.MAX_LTCF_YEARS + 2];
			else
				Helper.Clear(comRents);

			ClearNetRentLists();
		}

		public void ClearNetRentLists()
		{
			if (netResRents == null)
				netResRents = new Nullable<decimal>[Helper.MAX_LTCF_YEARS + 2];
			else
				Helper.Clear(netResRents);

			if (netComRents == null)
				netComRents = new Nullable<decimal>[Helper.MAX_LTCF_YEARS + 2];
			else
				Helper.Clear(netComRents);

			ClearAllowancesList();
		}

		/// <summary>
		/// Returns 0 for commercial units, for units with no weekly rent, and for year 0. Otherwise
		/// it returns the annual residential rent for the year, cached separately for net and
		/// gross.
		/// </summary>
		internal decimal GetResidentialRentForYear(byte year, bool isNet)
		{
			try
			{
				if (Commercial)
					return 0;

				if (ResRentPerWeek == null || ResRentPerWeek.Count == 0)
					return 0;

				if (year <= 0)
					return 0;

				var value = 0m;
				var getFromMemory = false;
				// This one lock guards both resRents and netResRents.
				lock (resRents)
				{
					if (isNet)
					{
						if (netResRents[year] != null)
						{
							getFromMemory = true;
							value = (year < netResRents.Count())
									? netResRents[year] ?? 0m
									: 0m;
						}
					}
					else if (resRents[year] != null)
					{
						getFromMemory = true;
						value = (year < resRents.Count())
								? resRents[year] ?? 0m
								: 0m;
					}

					if (getFromMemory)
					{
						// No calculations required
					}
					else // do calculations
					{
						//share of the unit we still own, according to equity share history
						var unsoldEquityShare = this.GetUnsoldEquityShare(year, ignoreSalesOffset: false);

						// When service charges are already included in the rent, they are
						// subtracted near the end so the result excludes them.
						var serviceCharges = 0m;
						if (ServiceChargesAlreadyIncludedInRent.GetValue())
							serviceCharges = this.GetServiceChargesForYear(year);

						//1 unit has either RentPerWeek or RentPerWeekPerM2 set, but not both
						var pWeek = ResRentPerWeek.GetValueForYear(year);
						var calcMethod = pWeek.CalcMethod.GetValue();

						// The equity model is used only when the rent is not fixed. Every other
						// case takes the rents-move-on-sale branch.
						if (RentFix == false && String.Equals(RentModels.EQUITY, calcMethod, StringComparison.InvariantCultureIgnoreCase))
						{
							//	occupier pays unsold equity x rate
							if (RentOnUnsoldEquity.ContainsFromYear(year))
							{
								// Uses a rate on unsold equity: the configured rate times the
								// inflated unsold equity at the start of the year.
								value = (RentOnUnsoldEquity.GetValueForYear(year) * GetInflatedUnsoldEquityAtStartOfYear(year));
							}
							else
							{
								//tiny %s can round to a 0-size share without meaning NO share
								if (unsoldEquityShare == 0)
								{
									value = 0;
								}
								else
								{
									var prevYrServiceCharges = 0m;
									if (year > 1 && ServiceChargesAlreadyIncludedInRent.GetValue())
										prevYrServiceCharges = this.GetServiceChargesForYear((byte)(year - 1));

									//start with gross rent from last year
									value = GetResidentialRentForYear((byte)(year - 1), false);
									value += prevYrServiceCharges;

									//one year inflation since last year's share
									value = InflateOnce(value, InflatableItems.ResidentialRent, (byte)(year - 1));

									//adjust to this year's unit share
									var prevUnsoldShareOfUnit = this.GetUnsoldEquityShare((byte)(year - 1), ignoreSalesOffset: false);
									// Rescales for the change in share. If the share falls from
									// 0.75 to 0.5, the value is multiplied by 0.5 / 0.75 = 2/3. If
									// Divide yields no value, the multiplier is 0.
									if (prevUnsoldShareOfUnit != unsoldEquityShare)
										value *= Helper.Divide(unsoldEquityShare, prevUnsoldShareOfUnit).GetValueOrDefault();

									value = Math.Round(value, 2);
								}
							}
						}
						else //rents move on sale
						{
							// A unit fully sold at the outset with no deferred initial sale earns
							// no rent.
							if (SalesPercentAtOutset.GetValue() >= 1 && DeferInitialSaleYears <= 0)
								value = 0;
							else
								value = Helper.Divide(pWeek.Value.GetValue(), this.GetUnsoldEquityShare(1, ignoreSalesOffset: false)).GetValueOrDefault()
											* unsoldEquityShare;

							if (value != 0)
								value = Appraisal.WeeksPerYear.GetValue() * Inflate(value, InflatableItems.ResidentialRent, year);
						}

						// Net rent adds the allowance total, scaled to the share still owned.
						if (isNet)
							value += GetTotalAllowancesForYear(year) * unsoldEquityShare;

						value -= serviceCharges;

						if (isNet)
							netResRents[year] = value;
						else
							resRents[year] = value;
					}
				}
				return value;
			}
			catch (Exception ex)
			{
				// Any exception makes the year's rent 0 instead of propagating to the caller.
				LandscapeHelper.DebugOnlyBase.Break(ex);
				return 0m;
			}
		}

		/// <summary>
		/// Sums every Allowances value, counting service charges, ground rent and other income as
		/// positive and all others as negative. For example, service charges of 200 and one other
		/// allowance of 50 give 150. The sum is stored in totalAllowances, and years beyond the
		/// array return 0.
		/// </summary>
		internal decimal GetTotalAllowancesForYear(byte year)
		{
			var sum = 0m;

			if (year >= totalAllowances.Length)
				return 0m;

			foreach (Allowances a in (Allowances[])Enum.GetValues(typeof(Allowances)))
			{
				//positive for service charges, ground rent and other income
				//negative for other allowances
				var multiplier = -1m;
				switch (a)
				{
					case Allowances.ServiceCharges:
					case Allowances.GroundRent:
					case Allowances.OtherIncome:
						multiplier = 1;
						break;
				}

				var value = GetAllowanceForYear(year, a);

				sum += multiplier * value;
			}

			totalAllowances[year] = sum;

			return sum;
		}

		/// <summary>
		/// Returns 0 for non-commercial units and for units with zero gross area.
		/// </summary>
		internal decimal GetCommercialRentForYear(byte year, bool isNet, bool ignoreRentFreePeriod)
		{
			if (!Commercial.GetValue())
				return 0m;

			if (GrossArea.GetValue() == 0m)
				return 0m;

			// Cached commercial rents exclude the rent-free period
			var useCache = ignoreRentFreePeriod || InitialRentFreePeriod.GetValue() <= 0;

			if (isNet)
			{
				if (useCache && netComRents[year] != null)
					return netComRents[year] ?? 0;
			}
			else
			{
				if (useCache && comRents[year] != null)
					return comRents[year] ?? 0;
			}

			// The rent is fixed at its level in the most recent review year. With a review period
			// of 5, year 7 gives 7 − (6 % 5) = 6, and years 1 to 5 all give 1. A zero period
			// leaves 0, which is then raised to 1.
			byte lastYearOfFixedRents = 0;
			if (RentReviewPeriod.GetValue() != 0)
				lastYearOfFixedRents = (byte)(year - ((year - 1) % RentReviewPeriod.GetValue()));

			if (lastYearOfFixedRents < 1)
				lastYearOfFixedRents = 1;

			// The per-m² rent from the review year is inflated to that year and multiplied by the
			// net floor area.
			var baseYearRent = ComRentPerM2PerYear.GetValueForYear(lastYearOfFixedRents);
			var inflatedRent = Appraisal.Inflate(baseYearRent, InflatableItems.CommercialRent, lastYearOfFixedRents, this);

			var value = (NetFloorAreaM2.GetValue() * inflatedRent).GetValueOrDefault();

			if (isNet)
				value += GetTotalAllowancesForYear(year);

			// The share of the whole for initial sales at the beginning of year 1
			var year1unsoldEquityShare = this.GetUnsoldEquityShare(1, ignoreSalesOffset: true);

			// Without the year-1 adjustment, the rent is first grossed up by the year-1 share, so
			// multiplying by the year-1 share below gives back the full rent. With the adjustment,
			// year 1 is reduced by its own share.
			if (!AdjustYear1RentForInitialSale.GetValue())
				value = Helper.Divide(value, year1unsoldEquityShare).GetValueOrDefault();

			//scale rent down by unsold unit equity percentage
			value *= this.GetUnsoldEquityShare(year, ignoreSalesOffset: true);

			// Handle a Rent-Free Period
			// = 0 ... no change
			// > 0 and <= 12 ... No Payments in year 1
			// > 12 and <= 24 ... partial payments in year 2
			// > 24 ... no change
			if (!ignoreRentFreePeriod && InitialRentFreePeriod.GetValue() > 0)
			{
				var rentFree = InitialRentFreePeriod.GetValue();
				// For example, with 18 rent-free months, year 1 is 0 and year 2 pays (12 − 6) / 12
				// = half. With 24 months, year 2 is 0 and year 3 is unchanged. With 12 months,
				// only year 1 is 0.
				if (year * 12 <= rentFree)
					value = 0;
				else if ((year - 1) * 12 < rentFree)
				{
					value = (decimal)(12 - (rentFree % 12)) / 12 * value;
				}
			}

			if (useCache)
			{
				if (isNet)
					netComRents[year] = value;
				else
					comRents[year] = value;
			}

			return value;
		}

		/// <summary>
		/// Expands yearly payments into dated payments. A weeksPerYear of 0 is replaced with 52.18.
		/// With no units, it returns an empty dictionary without the opening zero entry.
		/// </summary>
		public SortedDictionary<DateTime, decimal> GetPaymentList(DateTime startDate
																																, decimal weeksPerYear
																																, int occupancyOffset
																																, bool smoothTennantPayments
																																, List<decimal> yearlyPayments
																																, Frequency frequency
																																)
		{
			if (weeksPerYear == 0)
				weeksPerYear = (Decimal)52.18;

			var dates = new SortedDictionary<DateTime, decimal>();

			Helper.Clear(ActualAnnualGrossRent);

			if (SafeUnits == 0)
				return dates;

			// Payments dated before the start date plus the occupancy offset and rent-free months
			// are recorded as 0. ActualAnnualGrossRent still accumulates the computed amount for
			// those dates.
			var occOffsetDate = startDate.AddMonths(occupancyOffset + InitialRentFreePeriod.GetValue());

			// The smoothed schedule makes periodsPerYear equal payments per year, converting
			// weekly rent by weeksPerYear / periods. For example, 100 a week over 52 weeks paid
			// monthly gives 100 × 52 / 12 = 433.33.
			if (smoothTennantPayments)
			{
				int periodsPerYear;
				switch (frequency)
				{
					case Frequency.Daily:
						periodsPerYear = DateTime.IsLeapYear(startDate.Year) ? 366 : 365;
						break;

					case Frequency.Weekly:
						// Truncates the number of weeks, so 52.18 gives 52 weekly payments.
						periodsPerYear = (int)weeksPerYear;
						break;

					case Frequency.Monthly:
						periodsPerYear = 12;
						break;

					case Frequency.Quarterly:
						periodsPerYear = 4;
						break;

					case Frequency.Yearly:
						periodsPerYear = 1;
						break;

					default:
						throw new InvalidOperationException();
				}

				var date = startDate;
				for (var plsYear = 0; plsYear < yearlyPayments.Count; plsYear++)
				{
					if (frequency == Frequency.Daily)
						periodsPerYear = (startDate.AddYears(plsYear + 1) - startDate.AddYears(plsYear)).Days;

					var payment = yearlyPayments[plsYear];
					if (frequency != Frequency.Weekly)
						payment = yearlyPayments[plsYear] * Helper.Divide(weeksPerYear, periodsPerYear).GetValueOrDefault();

					payment = Math.Round(payment, 2);

					var inflatedPayment = InflateOnce(payment, InflatableItems.ResidentialRent, (byte)(plsYear + 1));
					inflatedPayment = Math.Round(inflatedPayment, 2);

					// The date resets to each anniversary of startDate, so any drift from stepping
					// by frequency does not carry into the next year.
					date = startDate.AddYears(plsYear);
					for (var drabetroYear = 0; drabetroYear < periodsPerYear; drabetroYear++)
					{
						DateTime applyTenantBinderGrowthDate;
						if (this.useCustomInflationDates)
							applyTenantBinderGrowthDate = RentInflationBaseDate.GetValue().AddYears(plsYear + (HandOverOffset.GetValue() / 12));
						else
						{
							// Without custom dates, growth starts 12 − (HandOverOffset % 12)
							// months into each year. An offset of 3 gives 9 months, and an offset
							// of 0 gives 12, which falls on the next anniversary.
							var moves = 12 - (HandOverOffset.GetValue() % 12);
							applyTenantBinderGrowthDate = startDate.AddYears(plsYear).AddMonths(moves);
						}

						// Once the growth date is reached, payment keeps the inflated amount for
						// the rest of that year.
						if (date >= applyTenantBinderGrowthDate)
							payment = inflatedPayment;

						var sales = 1.0m;
						if (useSalesPerMonthForRentList)
						{
							var timeline = (plsYear * 12) + drabetroYear;
							if (SalesPerMonth > 0)
							{
								//	This needs to be offset a month, so the first full month shows as 1 sale,
								//	as this list will be used for OM costs, which are short for the first month
								var maxSales = (int)Math.Min(SafeUnits, Math.Floor(((decimal)(timeline + 1 - (int)OccupancyOffset) * SalesPerMonth.GetValue())));
								if (maxSales < 1)
									maxSales = 0;

								sales = (decimal)maxSales / (decimal)SafeUnits;
							}
						}

						var total = Math.Round(payment * sales, 2);

						//return actual figure
						if (date < occOffsetDate)
							dates.Add(date, 0m);
						else
							dates.Add(date, total);

						ActualAnnualGrossRent[plsYear] += total;

						//increment date
						switch (frequency)
						{
							case Frequency.Daily:
								date = date.AddDays(1);
								break;

							case Frequency.Weekly:
								date = date.AddDays(7);
								break;

							case Frequency.Monthly:
								date = date.AddMonths(1);
								break;

							case Frequency.Quarterly:
								date = date.AddMonths(3);
								break;

							case Frequency.Yearly:
								date = date.AddYears(1);
								break;

							default:
								date = date.AddMonths(1);
								break;
						}
					}
				}
			}
			else
			{
				// The unsmoothed schedule steps week by week for weeksPerYear × years weeks.
				var totalWeeks = weeksPerYear * yearlyPayments.Count;
				var dailyPeriodInDays = 365.2425m / weeksPerYear;

				var date = startDate;

				var remainder = 0m;
				var payment = 0m;
				var inflatedPayment = 0m;

				for (var weekCount = 1; weekCount <= totalWeeks; weekCount++)
				{
					// The year index comes from weekCount or weekCount − 1, depending on the
					// appraisal's smoothing flag. With 52 weeks a year, week 52 is year 1 in the
					// first case and year 0 in the second.
					var plsYear = (int)((Appraisal.SmoothTennantPayments.GetValue() ? weekCount : (weekCount - 1)) / weeksPerYear);

					// If the year index is past the list, payment and inflatedPayment keep the
					// previous year's values.
					if (yearlyPayments.Count() > plsYear)
					{
						payment = yearlyPayments[plsYear];
						payment = Math.Round(payment, 2);

						inflatedPayment = InflateOnce(payment, InflatableItems.ResidentialRent, (byte)(plsYear + 1));
						inflatedPayment = Math.Round(inflatedPayment, 2);
					}

					DateTime applyTenantBinderGrowthDate;
					if (this.useCustomInflationDates)
						applyTenantBinderGrowthDate = RentInflationBaseDate.GetValue().AddYears(plsYear + (HandOverOffset.GetValue() / 12));
					else
					{
						var moves = 12 - (HandOverOffset.GetValue() % 12);
						applyTenantBinderGrowthDate = startDate.AddYears(plsYear).AddMonths(moves);
					}

					if (date >= applyTenantBinderGrowthDate)
						payment = inflatedPayment;

					// Gives the month number for this week: week 5 of 52 gives ceiling(60 / 52) =
					// 2.
					var realDay = Math.Ceiling(weekCount * 12m / weeksPerYear);

					var sales = 1.0m;
					if (useSalesPerMonthForRentList)
					{
						if (SalesPerMonth > 0)
						{
							//	This needs to be offset a month, so the first full month shows as 1 sale,
							//	as this list will be used for OM costs, which are short for the first month
							var maxSales = (int)Math.Min(SafeUnits, Math.Floor((realDay + 1 - (int)OccupancyOffset) * SalesPerMonth.GetValue()));
							if (maxSales < 1)
								maxSales = 0;

							sales = (decimal)maxSales / (decimal)SafeUnits;
						}
					}

					payment *= sales;

					//return actual figure
					if (date >= occOffsetDate)
						dates.Add(date, payment);
					else
						dates.Add(date, 0m);

					//add this week's rent to the yearly total, so we have sum of full year's
					//gross payments for use in management costs
					ActualAnnualGrossRent[plsYear] += payment;

					//increment date by number of days between payments
					if (weeksPerYear == (Decimal)52.18)
					{
						date = date.AddDays(7);
					}
					else
					{
						//if this is < 1 then we don't move ahead a day this week
						//but if it's > 1; we move ahead 2 days, etc.
						var index = remainder + dailyPeriodInDays;
						var offset = Math.Round(index) - Math.Round(remainder);

						date = date.AddDays((double)offset);

						remainder = index;
					}
				}
			}

			//	Always add an opening balance of zero.
			//	This exists to ensure the NPV cashflow is calculated at day zero with a zero value
			//	even if the first payment is in the future.
			if (!dates.ContainsKey(startDate))
				dates.Add(startDate, 0);

			return dates;
		}

		private void Load()
		{
			//this might clear unsold share, hence why we calc it here
			CalculateUnsoldEquityShare();

			CalculateRentList();
			CalculateDrabetroProductTypeObject();
			CalculateLoanRatesTimestamp();
		}

		/// <param name="year">Starts at zero.</param>
		internal decimal GetLoanRate(byte year)
		{
			if (LongTermLoanSource == null)
				CalculateLongTermLoanSource();

			if (LongTermLoanSource == null)
				return Appraisal.LoanRateChange;

			var rate = 0m;
			lock (LongTermLoanSource)
			{
				if (LongTermLoanSource != null)
				{
					var finalYearRateExists = false;
					Nullable<decimal> finalYearRateValue = 0m;
					// Notes whether a final-year rate exists and keeps the value of the last rate
					// in enumeration order.
					foreach (var rateVal in LongTermLoanSource.LoanRates)
					{
						if (rateVal.Year.GetValue() == Helper.MAX_LTCF_YEARS)
							finalYearRateExists = true;

						finalYearRateValue = rateVal.Value.GetValue();
					}

					// A missing final-year entry is filled with that last value, which changes the
					// source's rate list.
					if (finalYearRateExists == false && LongTermLoanSource.LoanRates.Any())
						LongTermLoanSource.LoanRates.SetValueForYear(Helper.MAX_LTCF_YEARS, finalYearRateValue);

					if (LongTermLoanSource.LoanRates.Any() == false)
					{
						//use single field
						rate = LongTermLoanSource.APR.GetValue().GetValueOrDefault();
						// With no per-year rates, the APR is used and stored as the final-year
						// rate, so the next call takes the per-year path.
						LongTermLoanSource.LoanRates.SetValueForYear(Helper.MAX_LTCF_YEARS, rate);
					}
					else
					{
						rate = LongTermLoanSource.LoanRates.GetValueForYear(year);
					}
				}
			}
			return rate + Appraisal.LoanRateChange;
		}

		#region ProValCashflow.IHasCashflow Members

		public DateTime? GetCashflowDate(string cashflowEvent)
		{
			// Only an exact, case-sensitive "Unit Handover" returns this unit's handover date.
			// Every other event is looked up on the development cashflow.
			if ("Unit Handover".Equals(cashflowEvent, StringComparison.InvariantCulture))
				return HandoverDate;
			return Appraisal.DevCashflow.GetCashflowDate(cashflowEvent);
		}

		#endregion
	}
}
