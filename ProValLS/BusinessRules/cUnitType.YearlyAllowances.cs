/*
 * Works out a unit type's yearly income and outgoing allowances, and turns a unit cost input into
 * an amount using a base chosen from free-text input-type wording. GetAllowanceForYear sends each
 * Allowances value to its own per-year method. Most of these methods give zero when
 * GetUnsoldEquityShare(year, true) is not positive, inflate a base amount with Inflate, and then
 * write the result into the totalEachAllowance array for that allowance at index year. Some items
 * call others: voids draws on service charges and ground rent, and managing agent draws on voids,
 * so one call can refresh several array slots. Capitalised ground rent sales values the ground
 * rent of the sale year by dividing it by a yield.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using DRABETRO.BL.Core;

using ProValCashflow;
using Interfaces;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        /// <summary>
        /// Picks a base quantity from the normalised input-type text and multiplies unitInput by
        /// it. For example, 0.05 with "% of works" and a TotalWorksCost of 200000 gives 10000.
        /// Because the multiplications use nullable decimals, a null unitInput gives null for every
        /// matched branch.
        /// </summary>
        private decimal? GetUnitCostExVat(decimal? unitInput, string unitInputType)
        {
            decimal? cost = decimal.Zero;
            // Null becomes empty, and the text is trimmed and lowercased before any comparison, so
            // differences in case or surrounding spaces in stored inputs still reach the same
            // branch.
            unitInputType = (unitInputType ?? "").Trim().ToLower();

            if (unitInputType.IsEquivalentTo("% aq & wks") || unitInputType.IsEquivalentTo("% of acq & wks"))
            {
                cost = unitInput * TotalAcqWksCost.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("% of acq & wks ex vat")
                || unitInputType.IsEquivalentTo("% a&w ex vat")
                || unitInputType.IsEquivalentTo("% of acq & wks ex gst")
                || unitInputType.IsEquivalentTo("% a&w ex gst")
                || unitInputType.IsEquivalentTo("% of acq & wks ex tax")
                || unitInputType.IsEquivalentTo("% a&w ex tax")
                )
            {
                // These ex-tax variants add the acquisition and works totals that are already ex
                // VAT, rather than reading TotalAcqWksCost.
                var cost_ex_vat = (TotalAcquisitionCostExVat + TotalWorksCostExVat);

                cost = unitInput * cost_ex_vat;
            }
            else if (unitInputType.IsEquivalentTo("% acq. cost"))
            {
                cost = unitInput * TotalAcquisitionCost.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("% acq ex vat")
                || unitInputType.IsEquivalentTo("% acq ex gst")
                || unitInputType.IsEquivalentTo("% acq ex tax")
                || unitInputType.IsEquivalentTo("% of acquisition ex vat")
                || unitInputType.IsEquivalentTo("% of acquisition ex gst")
                || unitInputType.IsEquivalentTo("% of acquisition ex tax"))
            {
                cost = unitInput * TotalAcquisitionCostExVat;
            }
            else if (unitInputType.IsEquivalentTo("% wks cost")
                || unitInputType.IsEquivalentTo("% of works")
                )
            {
                cost = unitInput * TotalWorksCost.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("% of works ex vat")
                || unitInputType.IsEquivalentTo("% wks ex vat")
                || unitInputType.IsEquivalentTo("% of works ex gst")
                || unitInputType.IsEquivalentTo("% wks ex gst")
                || unitInputType.IsEquivalentTo("% of works ex tax")
                || unitInputType.IsEquivalentTo("% wks ex tax")
                )
            {
                cost = unitInput * TotalWorksCostExVat;
            }
            else if (unitInputType.IsEquivalentTo("% of fees"))
            {
                cost = unitInput * TotalFeesCost.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("% of fees ex vat")
                || unitInputType.IsEquivalentTo("% of fees ex gst")
                || unitInputType.IsEquivalentTo("% of fees ex tax"))
            {
                cost = unitInput * TotalFeesCostExVat;
            }
            else if (unitInputType.IsEquivalentTo("% of tsc"))
            {
                cost = unitInput * TotalSchemeCost.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("% of tsc ex vat")
                || unitInputType.IsEquivalentTo("% of tsc ex gst")
                || unitInputType.IsEquivalentTo("% of tsc ex tax"))
            {
                cost = unitInput * TotalSchemeCostExVat;
            }
            else if (unitInputType.IsEquivalentTo("% res. msv"))
            {
                // Residential market-value percentage is zero for commercial units; otherwise it
                // is a share of MarketValue converted through ConvertToDecimal with zero passed as
                // its argument.
                cost = Commercial.GetValue() ? decimal.Zero
                    : unitInput * MarketValue.GetValue().ConvertToDecimal(decimal.Zero);
            }
            else if (unitInputType.IsEquivalentTo("% com. msv"))
            {
                // Mirror of the residential case: only commercial units get a commercial
                // market-value percentage.
                cost = !Commercial.GetValue() ? decimal.Zero
                    : unitInput * MarketValue.GetValue().ConvertToDecimal(decimal.Zero);
            }
            else if (unitInputType.IsEquivalentTo("% of msv")
                || unitInputType.IsEquivalentTo("% tot. msv") // with period on some test data
                || unitInputType.IsEquivalentTo("% omv"))
            {
                // Whole market-value percentage applies whatever the Commercial flag says.
                decimal prev = MarketValue.GetValue().ConvertToDecimal(decimal.Zero);
                cost = unitInput * prev;
            }
            else if (unitInputType.IsEquivalentTo("per res. m2")
                || unitInputType.IsEquivalentTo("per res. m²")
                || unitInputType.IsEquivalentTo("per res. m?"))
            {
                // Area rates split the same way: residential rates give zero on commercial units,
                // and commercial rates give zero on residential units.
                cost = Commercial.GetValue() ? decimal.Zero : unitInput * GrossArea.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("per com. m²")
                || unitInputType.IsEquivalentTo("per com. m?"))
            {
                cost = !Commercial.GetValue() ? decimal.Zero : unitInput * GrossArea.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("per m2")
                || unitInputType.IsEquivalentTo("per m²")
                || unitInputType.IsEquivalentTo("per m?"))
            {
                // Unqualified area rate applies GrossArea whatever the unit's use.
                cost = unitInput * GrossArea.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("per hab. r'm")
                || unitInputType.IsEquivalentTo("per hab room"))
            {
                cost = unitInput * HabitableRooms;
            }
            else if (unitInputType.IsEquivalentTo("per bedroom"))
            {
                cost = unitInput * Bedrooms;
            }
            else if (unitInputType.IsEquivalentTo("per person"))
            {
                cost = unitInput * Persons.GetValue();
            }
            else if (unitInputType.IsEquivalentTo("per ha")
                || unitInputType.IsEquivalentTo("per hectare")
                || unitInputType.IsEquivalentTo("per ha."))
            {
                // Land-based rates use the hectares or acres allocated to this unit type.
                cost = unitInput * this.AllocatedHectares;
            }
            else if (unitInputType.IsEquivalentTo("per ac.")
                || unitInputType.IsEquivalentTo("per ac")
                || unitInputType.IsEquivalentTo("per acre"))
            {
                cost = unitInput * this.AllocatedAcres;
            }
            else
            {
                // Input types that match no branch, including an empty one, return unitInput
                // unchanged and treat it as an absolute amount.
                cost = unitInput;
            }

            return cost;
        }

        /// <summary>
        /// Yearly service charge income, which is also stored in the ServiceCharges slot of the
        /// per-allowance totals.
        /// </summary>
        public decimal GetServiceChargesForYear(byte year)
        {
            decimal val;
            val = 0;


            // Once the unsold equity share is nothing, the landlord collects no service charge, so
            // the year is zero.
            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else if (MakeServiceChargeEqualCost.GetValue())
            {
                // With this flag set, the charge equals the service cost, and that call also
                // refreshes the ServicesCost slot.
                val = GetServiceCostForYear(year);
            }
            else
            {
                // The stored value is weekly, so it is scaled by weeks per year first; for
                // example, 20 a week over 52 weeks is 1040 before inflation.
                decimal unescalized = Appraisal.WeeksPerYear.GetValue() * ServiceCharges.GetValueForYear(year);
                // The flag picks the Inflate overload that takes an extra argument of 1 instead of
                // the plain year-based one; every allowance in this file makes the same choice.
                if ((bool)Appraisal.UseFirstHandoverForInflation)
                    val = Inflate(unescalized, InflatableItems.Services, 1, year);
                else
                    val = Inflate(unescalized, InflatableItems.Services, year);
            }

            // The result is recorded only when the totals array exists and has a slot for this
            // year; otherwise it is just returned.
            var a = totalEachAllowance.GetAllowance(Allowances.ServiceCharges);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        private decimal GetGroundRentForYear(byte year)
        {
            decimal val = 0;

            // When a sale year X is set, ground rent stops after it: with X = 5, years 6 onwards
            // are zero and year 5 still counts. Unlike most items, there is no unsold-equity
            // check.
            if (GroundRentsSoldAtEndOfYearX.GetValue().GetValueOrDefault() != 0 && year > GroundRentsSoldAtEndOfYearX)
            {
                val = 0;
            }
            else
            {
                decimal unescalized = GroundRentPA.GetValueForYear(year);
                if ((bool)Appraisal.UseFirstHandoverForInflation)
                    val = Inflate(unescalized, InflatableItems.GroundRent, 1, year);
                else
                    val = Inflate(unescalized, InflatableItems.GroundRent, year);
            }

            var a = totalEachAllowance.GetAllowance(Allowances.GroundRent);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Other income is inflated and recorded every year, with no equity or sale cut-off.
        /// </summary>
        private decimal GetOtherIncomeForYear(byte year)
        {
            decimal val = 0;

            decimal unescalized = OtherIncomePerYear.GetValueForYear(year);
            if ((bool)Appraisal.UseFirstHandoverForInflation)
                val = Inflate(unescalized, InflatableItems.OtherIncome, 1, year);
            else
                val = Inflate(unescalized, InflatableItems.OtherIncome, year);

            var a = totalEachAllowance.GetAllowance(Allowances.OtherIncome);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Voids are a percentage of the year's gross income from rent, service charges and ground
        /// rent.
        /// </summary>
        private decimal GetVoidsForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else
            {
                decimal voidsCA = Allowances_VoidsPcGrossRents.GetValueForYear(year);

                // A zero rate returns here, before the record step, so the Voids slot for this
                // year is left as it was.
                if (voidsCA == 0)
                    return 0;

                // Calling these methods also rewrites the ServiceCharges and GroundRent slots. For
                // example, a rate of 0.02 on 10000 rent, 1000 service charges and 200 ground rent
                // gives 224.
                decimal gross = (GetTotalRentForYear(year, false) + GetServiceChargesForYear(year) + GetGroundRentForYear(year));
                val = voidsCA * gross;
            }

            var a = totalEachAllowance.GetAllowance(Allowances.Voids);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Managing agent fee is a percentage of rent net of voids, grossed up by the VAT rate.
        /// </summary>
        private decimal GetManAgentForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else
            {
                decimal manAgtCA = Allowances_ManagingAgent.GetValueForYear(year);

                if (manAgtCA == 0)
                {
                    val = 0;
                }
                else
                {
                    // GetVoidsForYear recomputes rent, service charges and ground rent, and it
                    // also refreshes their slots.
                    decimal incomeSansVoids = GetTotalRentForYear(year, false) - GetVoidsForYear(year);
                    // A VAT rate of 0.2 gives a factor of 1.2. For example, a rate of 0.1 on 10000
                    // rent less 224 voids is 977.6, which becomes 1173.12 with VAT.
                    decimal factorInVAT = 1 + AddVatToMAgt.GetValue();

                    val = (manAgtCA * incomeSansVoids * factorInVAT);
                }
            }

            var a = totalEachAllowance.GetAllowance(Allowances.ManagingAgent);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Management allowance is first brought up to handover from its base year, then inflated
        /// across the cashflow years.
        /// </summary>
        private decimal GetManagementForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else
            {
                decimal unescalized = Allowances_ManagementAllowance.GetValueForYear(year);

                // Pre-handover uplift is skipped when the allowance is zero or the handover
                // inflation rate is zero.
                if (unescalized != 0 && Appraisal.AllowanceInflationToHandover.GetValue() != 0)
                {
                    // Uplift applies only when a base year end is set and handover falls in a
                    // later funding year. For example, base year end 10 and handover funding year
                    // 13 inflate over 3 periods; the difference is cast to short.
                    if (ManagementBaseYearEnd.GetValue() != null && (GetFundingYear(HandoverDate.GetValue()) > ManagementBaseYearEnd.GetValue()))
                    {
                        unescalized = Appraisal.Inflate(unescalized, Appraisal.AllowanceInflationToHandover.GetValue(), (short)(GetFundingYear(HandoverDate.GetValue()) - ManagementBaseYearEnd.GetValue().Value));
                    }
                }

                // The already uplifted amount is then inflated again by year, like the other
                // allowances.
                if ((bool)Appraisal.UseFirstHandoverForInflation)
                    val = Inflate(unescalized, InflatableItems.Management, 1, year);
                else
                    val = Inflate(unescalized, InflatableItems.Management, year);
            }

            var a = totalEachAllowance.GetAllowance(Allowances.RSLManagement);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Maintenance follows the same two-stage pattern as management, using its own base year
        /// end and inflation item.
        /// </summary>
        private decimal GetMaintenenceForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else
            {
                decimal unescalized = Allowances_MaintenanceAllowance.GetValueForYear(year);

                if (unescalized != 0 && Appraisal.AllowanceInflationToHandover.GetValue() != 0)
                {

                    if (MaintenenceBaseYearEnd.GetValue() != null && (GetFundingYear(HandoverDate.GetValue()) > MaintenenceBaseYearEnd.GetValue()))
                    {
                        unescalized = Appraisal.Inflate(unescalized, Appraisal.AllowanceInflationToHandover.GetValue(), (short)(GetFundingYear(HandoverDate.GetValue()) - MaintenenceBaseYearEnd.GetValue().Value));
                    }
                }

                if ((bool)Appraisal.UseFirstHandoverForInflation)
                    val = Inflate(unescalized, InflatableItems.Maintenence, 1, year);
                else
                    val = Inflate(unescalized, InflatableItems.Maintenence, year);
            }

            var a = totalEachAllowance.GetAllowance(Allowances.Maintenence);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Service cost uses the same two-stage inflation. A zero allowance skips inflation but
        /// still records zero for the year.
        /// </summary>
        private decimal GetServiceCostForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) > 0)
            {
                decimal unescalized = Allowances_ServiceCosts.GetValueForYear(year);

                if (unescalized != 0)
                {
                    if (Appraisal.AllowanceInflationToHandover.GetValue() != 0)
                    {
                        if (ServiceCostsBaseYearEnd.GetValue() != null)
                        {
                            // The handover funding year is computed once here, where the other
                            // allowances call GetFundingYear twice.
                            int fundingYear = GetFundingYear(HandoverDate.GetValue());
                            if (fundingYear > ServiceCostsBaseYearEnd.GetValue())
                            {
                                unescalized = Appraisal.Inflate(unescalized, Appraisal.AllowanceInflationToHandover.GetValue(), (short)(fundingYear - ServiceCostsBaseYearEnd.GetValue().Value));
                            }
                        }
                    }

                    if ((bool)Appraisal.UseFirstHandoverForInflation)
                        val = Inflate(unescalized, InflatableItems.Services, 1, year);
                    else
                        val = Inflate(unescalized, InflatableItems.Services, year);
                }
            }

            var a = totalEachAllowance.GetAllowance(Allowances.ServicesCost);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Reinstatement uses the same base-year uplift and yearly inflation, with its own base
        /// year end.
        /// </summary>
        private decimal GetReinstatementForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else
            {
                decimal c = Allowances_Reinstatement.GetValueForYear(year);

                if (c != 0 && Appraisal.AllowanceInflationToHandover.GetValue() != 0)
                {
                    if (ReinstatementBaseYearEnd.GetValue() != null && (GetFundingYear(HandoverDate.GetValue()) > ReinstatementBaseYearEnd.GetValue()))
                    {
                        c = Appraisal.Inflate(c, Appraisal.AllowanceInflationToHandover.GetValue(), (short)(GetFundingYear(HandoverDate.GetValue()) - ReinstatementBaseYearEnd.GetValue().Value));
                    }
                }

                if ((bool)Appraisal.UseFirstHandoverForInflation)
                    val = Inflate(c, InflatableItems.Reinstatement, 1, year);
                else
                    val = Inflate(c, InflatableItems.Reinstatement, year);
            }



            var a = totalEachAllowance.GetAllowance(Allowances.ReinstatementCost);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Other allowance repeats the reinstatement pattern with its own base year end and the
        /// AnotherAllowance inflation item.
        /// </summary>
        private decimal GetOtherAllowanceForYear(byte year)
        {
            decimal val = 0;

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                val = 0;
            }
            else
            {
                decimal c = Allowances_OtherAllowance.GetValueForYear(year);

                if (c != 0 && Appraisal.AllowanceInflationToHandover.GetValue() != 0)
                {
                    if (OtherAllowanceBaseYearEnd.GetValue() != null && (GetFundingYear(HandoverDate.GetValue()) > OtherAllowanceBaseYearEnd.GetValue()))
                    {
                        c = Appraisal.Inflate(c, Appraisal.AllowanceInflationToHandover.GetValue(), (short)(GetFundingYear(HandoverDate.GetValue()) - OtherAllowanceBaseYearEnd.GetValue().Value));
                    }
                }

                if ((bool)Appraisal.UseFirstHandoverForInflation)
                    val = Inflate(c, InflatableItems.AnotherAllowance, 1, year);
                else
                    val = Inflate(c, InflatableItems.AnotherAllowance, year);
            }

            var a = totalEachAllowance.GetAllowance(Allowances.OtherAllowance);
            if (a != null && a.Length > year)
                a[year] = val;
            return val;
        }

        /// <summary>
        /// Routes a request for one allowance and year to its calculation. Each branch also records
        /// the value in the totals array.
        /// </summary>
        internal decimal GetAllowanceForYear(byte year, Allowances allowance)
        {
            switch (allowance)
            {
                case Allowances.ServiceCharges:
                    return GetServiceChargesForYear(year);
                case Allowances.GroundRent:
                    return GetGroundRentForYear(year);
                case Allowances.OtherIncome:
                    return GetOtherIncomeForYear(year);
                case Allowances.Voids:
                    return GetVoidsForYear(year);
                case Allowances.ManagingAgent:
                    return GetManAgentForYear(year);
                case Allowances.RSLManagement:
                    return GetManagementForYear(year);
                case Allowances.Maintenence:
                    return GetMaintenenceForYear(year);
                case Allowances.ServicesCost:
                    return GetServiceCostForYear(year);
                case Allowances.ReinstatementCost:
                    return GetReinstatementForYear(year);
                case Allowances.OtherAllowance:
                    return GetOtherAllowanceForYear(year);
                case Allowances.MajorRepairs:
                    // Major repairs can be null when they cannot be calculated, and that reads
                    // here as zero.
                    return GetMajorRepairsForYear(year).GetValueOrDefault();

                // Allowances without a branch give zero and write nothing to the totals.
                default:
                    return 0;

            }
        }

        /// <summary>
        /// Returns null when no method or input value is set, or when the method text is not
        /// recognised. It returns zero before the deferred start year or when nothing is unsold.
        /// </summary>
        protected decimal? GetMajorRepairsForYear(byte year)
        {
            bool isCurrentValues = true;

            decimal result;
            string CalculationMethod;

            if (MajorRepairsCalculationMethod.GetValue() == null || MajorRepairsInputValue == null)
            {
                return null;
            }

            if (MajorRepairsDeferStartToYear.GetValue() > year)
            {
                return 0;
            }

            if (GetUnsoldEquityShare(year, true) <= 0)
            {
                return 0;
            }

            result = 0;
            // Methods are matched with Contains on lowercased text, so extra words around a phrase
            // still match, and the first phrase found in branch order wins.
            CalculationMethod = MajorRepairsCalculationMethod.GetValue().ToLower();

            if (CalculationMethod.Contains("% of works"))
            {
                result = (TotalWorksCost.GetValue() * MajorRepairsInputValue.GetValueForYear(year));
            }
            else if (CalculationMethod.Contains("% of acquisition"))
            {
                result = (TotalAcquisitionCost.GetValue() * MajorRepairsInputValue.GetValueForYear(year));
            }
            else if (CalculationMethod.Contains("% of acq & wks"))
            {
                result = ((TotalWorksCost.GetValue() + TotalAcquisitionCost.GetValue()) * MajorRepairsInputValue.GetValueForYear(year));
            }
            else if (CalculationMethod.Contains("% of user input sum"))
            {
                result = (MajorRepairsSum.GetValue().GetValueOrDefault() * MajorRepairsInputValue.GetValueForYear(year));
            }
            else if (CalculationMethod.Contains("% of gross rents"))
            {
                // Gross rents for the year are used as they are, so this result skips the
                // inflation applied at the end.
                result = (GetTotalRentForYear(year, false) * MajorRepairsInputValue.GetValueForYear(year));
                isCurrentValues = false;
            }
            else if (CalculationMethod.Contains("per unit, per annum"))
            {
                result = MajorRepairsInputValue.GetValueForYear(year);
            }
            else if (CalculationMethod.Contains("life cycle costings"))
            {
                if (MajorRepairs_LifeCycleCost.GetValue() == null)
                {
                    result = 0;
                }
                else
                {
                    // A missing multiplier defaults to 1, which leaves the life-cycle cost
                    // unchanged.
                    var inflator = MajorRepairs_LifeCycleCostMultiplier.GetValue() ?? 1;

                    var ci = MajorRepairs_LifeCycleCostItem.GetValue();

                    // A non-empty name looks the item up by its trimmed name; an empty name keeps
                    // the item already stored on the unit.
                    if (!string.IsNullOrEmpty(MajorRepairs_LifeCycleCost.GetValue()))
                    {
                        ci = cProValBase.AllLifeCycleCostData[(MajorRepairs_LifeCycleCost.GetValue().Trim())];
                    }

                    // The item found is stored back on the unit, so later calls with an empty name
                    // still have it.
                    if (ci != null)
                        MajorRepairs_LifeCycleCostItem.SetValue(ci);

                    if (ci != null)
                    {
                        var costByYear = ci.GetCostByYear(year);
                        // Life-cycle cost for this year, multiplied by the multiplier. If no item
                        // is found, the result stays zero.
                        result = inflator * costByYear;
                    }
                }
            }
            else if (CalculationMethod.Contains("none"))
            {
                result = 0;
            }
            else
            {
                // Unrecognised methods return null before the record step, so the MajorRepairs
                // slot is not touched.
                return null;
            }

            decimal? retval;
            // Every method except the gross-rent one gives values at current prices, which are
            // inflated to the year.
            if (isCurrentValues)
                retval = Inflate(result, InflatableItems.MajorRepairs, year);
            else
                retval = result;

            // Writes the nullable result into the MajorRepairs slot when the array is long enough.
            var a = totalEachAllowance.GetAllowance(Allowances.MajorRepairs);
            if (a != null && a.Length > year)
                a[year] = retval;
            return retval;
        }

        #region capitalised ground rent sales (enty balanced)

        /// <summary>
        /// Capital received from selling the ground rent, or null when no sale year is set. For
        /// example, ground rent of 500 at a 0.05 yield gives 10000.
        /// </summary>
        public decimal? CapitalisedGroundRentSales
        {
            get
            {
                if (GroundRentsSoldAtEndOfYearX.GetValue().GetValueOrDefault() == 0)
                    return null;

                // The sale year is mapped through Appraisal.GetLongTermYear before the ground rent
                // lookup, and that lookup also writes the GroundRent slot for the mapped year.
                return
                    GetGroundRentForYear(Appraisal.GetLongTermYear(GroundRentsSoldAtEndOfYearX.GetValue().GetValueOrDefault()))
                    .Divide(CapitalisedGroundRentYield.GetValue());
            }
        }

        /// <summary>
        /// Books the capitalised sale only in the year equal to the raw sale year setting: with X =
        /// 5, only year 5 returns the amount and every other year returns 0.
        /// </summary>
        internal decimal GetGrountRentSales(byte year)
        {
            return ((year == GroundRentsSoldAtEndOfYearX.GetValue().GetValueOrDefault()) ? CapitalisedGroundRentSales.GetValueOrDefault() : 0);
        }

        #endregion

    }
}
