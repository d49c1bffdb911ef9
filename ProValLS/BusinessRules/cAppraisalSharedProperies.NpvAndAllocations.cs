/*
 * Computes the appraisal-level figures that come from per-unit data, and pushes scheme-wide inputs
 * down to each unit. Most methods do one of three things: divide one appraisal total by another
 * through Divide, sum a per-unit amount times that unit's count over ValidUnits, or have every
 * unit recalculate through CalculateAllUnits. The DependsOn and Affects attributes on each method
 * name the questions it reads and the question it writes. Several outputs feed later inputs here,
 * such as TotalRentedNPV feeding the per-rented-unit and per-person ratios. The BRMA methods keep
 * the chosen area name, its matching cBRMA record and each unit's housing allowance in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProVal;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase, IHaveAppraisal, IProVal, IWarningSource
    {
        /// <summary>
        /// The next three methods express a total as a fraction of NetLoan. Divide is applied to
        /// the loan, so the result is whatever Divide yields for that pair; it is stored as is,
        /// with no rounding or scaling to a percentage here.
        /// </summary>
        [DependsOn((int)nQuestion.TotalMarketSalesValue)]
        [DependsOn((int)nQuestion.NetLoan)]
        [Affects((int)nQuestion.MsvAsPercentOfNetLoan)]
        public void CalculateMsvAsPercentOfNetLoan()
        {
            // For example, a total market sales value of 1,200,000 against a net loan of 1,000,000
            // gives 1.2.
            this.MsvAsPercentOfNetLoan.SetValue(this.TotalMarketSalesValue.GetValue().Divide(this.NetLoan.GetValue()));
        }

        [DependsOn((int)nQuestion.NPVOfNetRentOnly)]
        [DependsOn((int)nQuestion.NetLoan)]
        [Affects((int)nQuestion.NPVOfNetRentAsPercentOfNetLoan)]
        public void CalculateNPVOfNetRentAsPercentOfNetLoan()
        {
            this.NPVOfNetRentAsPercentOfNetLoan.SetValue(this.NPVOfNetRentOnly.GetValue().Divide(this.NetLoan.GetValue()));
        }

        [DependsOn((int)nQuestion.UserSpecifiedValueAppraisal)]
        [DependsOn((int)nQuestion.NetLoan)]
        [Affects((int)nQuestion.UserSpecValueAsPercentOfNetLoan)]
        public void CalculateUserSpecValueAsPercentOfNetLoan()
        {
            this.UserSpecValueAsPercentOfNetLoan.SetValue(this.UserSpecifiedValueAppraisal.GetValue().Divide(this.NetLoan.GetValue()));
        }

        /// <summary>
        /// Sums, over ValidUnits, each unit type's affordable loan on rent times the number of
        /// units of that type.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.UnitAffordableLoanOnRent)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [Affects((int)nQuestion.AffordableLoanOnRent)]
        public void CalculateAffordableLoanOnRent()
        {
            // A missing unit count is taken as 0, so that type adds nothing. For example, 3 units
            // at 50,000 plus a type with no count gives 150,000.
            this.AffordableLoanOnRent.SetValue(this.ValidUnits.Sum(unit => unit.AffordableLoanOnRent.GetValue() * (unit.Units.GetValue() ?? 0)));
        }

        /// <summary>
        /// Both affordable-loan methods divide a value by the target value-to-loan ratio. For
        /// example, an NPV of 900,000 with a ratio of 1.5 gives an affordable loan of 600,000.
        /// </summary>
        [DependsOn((int)nQuestion.NPVOfNetRentOnly)]
        [DependsOn((int)nQuestion.TargetValueToLoanRatioAppraisal)]
        [Affects((int)nQuestion.AffordableLoanOnNPVAppraisal)]
        public void CalculateAffordableLoanOnNPV()
        {
            this.AffordableLoanOnNPVAppraisal.SetValue(this.NPVOfNetRentOnly.GetValue().Divide(this.TargetValueToLoanRatioAppraisal.GetValue()));
        }

        [DependsOn((int)nQuestion.UserSpecifiedValueAppraisal)]
        [DependsOn((int)nQuestion.TargetValueToLoanRatioAppraisal)]
        [Affects((int)nQuestion.AffordableLoanOnUserSpecValue)]
        public void CalculateAffordableLoanOnUserSpecValue()
        {
            this.AffordableLoanOnUserSpecValue.SetValue(this.UserSpecifiedValueAppraisal.GetValue().Divide(this.TargetValueToLoanRatioAppraisal.GetValue()));
        }

        /// <summary>
        /// Resolves the BRMA name the user holds into the matching cBRMA record from BRMAS. That
        /// record is stored in BRMAObject, whose change in turn drives CalculateBRMAObject.
        /// </summary>
        [DependsOn(nQuestion.BRMA)]
        public void CalculateBRMA()
        {
            // A blank or whitespace-only name clears the record rather than searching for it.
            if (string.IsNullOrWhiteSpace(this.BRMA))
            {
                this.BRMAObject.SetValue(null);
            }
            else
                this.BRMAObject.SetValue(this.BRMAS.FirstOrDefault(b => b.Name.GetValue() == this.BRMA.GetValue()));
        }

        /// <summary>
        /// Runs whenever the resolved BRMA record changes. It stamps LHADate with today's local
        /// date as a day-month-year string, with two-digit day and month separated by hyphens.
        /// </summary>
        [DependsOn(nQuestion.BRMAObject)]

        public void CalculateBRMAObject()
        {
            this.LHADate.SetValue(DateTime.Now.ToString("dd-MM-yyyy"));
            // Every unit in AllUnits, not just ValidUnits, recomputes its local housing allowance
            // so that each one picks up the new area's rates.
            foreach (var unit in this.AllUnits)
            {
                unit.CalculateLocalHousingAllowance();
            }
        }

        /// <summary>
        /// Re-runs the housing allowance for every unit when any area rate or date stamp changes,
        /// either on the appraisal or on the BRMA. Unlike CalculateBRMAObject, it leaves LHADate
        /// untouched.
        /// </summary>
        [DependsOn(nQuestion.LHARoomRate)]
        [DependsOn(nQuestion.LHAOneBedRate)]
        [DependsOn(nQuestion.LHATwoBedRate)]
        [DependsOn(nQuestion.LHAThreeBedRate)]
        [DependsOn(nQuestion.LHAFourBedRate)]
        [DependsOn(nQuestion.LHADateStamp)]
        [DependsOn(nQuestion.BRMA, nQuestion.LHARoomRate)]
        [DependsOn(nQuestion.BRMA, nQuestion.LHAOneBedRate)]
        [DependsOn(nQuestion.BRMA, nQuestion.LHATwoBedRate)]
        [DependsOn(nQuestion.BRMA, nQuestion.LHAThreeBedRate)]
        [DependsOn(nQuestion.BRMA, nQuestion.LHAFourBedRate)]
        [DependsOn(nQuestion.BRMA, nQuestion.LHADateStamp)]
        [DependsOn(nQuestion.BRMA)]
        public void CalculateUnitLHA()
        {
            foreach (var unit in this.AllUnits)
            {
			    unit.CalculateLocalHousingAllowance();
            }
        }

        /// <summary>
        /// Builds one cBRMA record from the given country, name, four bedroom-size rates plus the
        /// room rate, and optional date stamp, and appends it to the caller's collection. The
        /// record is parented to this appraisal.
        /// </summary>
        protected void SetupBRMA(string country, string brma, double room, double onebed, double twobed, double threebed, double fourbed, ICollection<cBRMA> brmas, DateTime? dateStamp)
        {
            var b = new cBRMA(this, null, -1);
            b.Country.SetValue(country);
            b.Name.SetValue(brma);
            b.LHARoomRate.SetAnswer(room);
            b.LHAOneBedRate.SetAnswer(onebed);
            b.LHATwoBedRate.SetAnswer(twobed);
            b.LHAThreeBedRate.SetAnswer(threebed);
            b.LHAFourBedRate.SetAnswer(fourbed);
            b.LHADateStamp.SetAnswer(dateStamp);
            // The record is only added. There is no check for an existing record with the same
            // name, and a later lookup in CalculateBRMA would pick the first.
            brmas.Add(b);
        }

        /// <summary>
        /// Checks the held BRMA name against the candidate list in BRMAS and sets the BRMA
        /// question's warning text and flag. Each branch returns on its own, so exactly one outcome
        /// applies.
        /// </summary>
        public void CalculateBMRA()
        {
            // With no candidates, it warns and leaves the name as it is.
            if (this.BRMAS.Count == 0)
            {
                this.BRMA.ValidationText.Value = "Unable to find BRMA";
                this.BRMA.HasWarnings.Value = true;
                return;

            }

            // With a single candidate, the name is filled in, compared, or confirmed.
            if (this.BRMAS.Count == 1)
            {
                // When the name is empty, the only candidate's name is adopted. Testing for blank
                // first also keeps Equals below from being called on a null value.
                if (string.IsNullOrWhiteSpace(this.BRMA.GetValue()))
                {

                    this.BRMA.SetValue(this.BRMAS[0].Name.GetValue());


                }
                else if (!this.BRMA.GetValue().Equals(this.BRMAS[0].Name.GetValue()))
                {
                    this.BRMA.ValidationText.Value = "Postcode is in " + this.BRMAS[0].Name.GetValue();
                    this.BRMA.HasWarnings.Value = true;
                }
                else
                {
                    // A matching name clears any earlier warning.
                    this.BRMA.ValidationText.Value = "";
                    this.BRMA.HasWarnings.Value = false;
                }
                return;
            }
            // Two or more candidates always raise this warning, whatever name is held.
            this.BRMA.ValidationText.Value = "BRMA has changed";
            this.BRMA.HasWarnings.Value = true;
        }

        /// <summary>
        /// A change of the final purchase date makes each unit recompute its NPV at scheme
        /// completion.
        /// </summary>
        [DependsOn(nQuestion.FinalPurchaseDate)]
        [Affects(nRepeater.Unit, nQuestion.NetPresentValueAtSchemeCompletion)]
        public void CalculateNetPresentValueAtSchemeCompletion()
        {
            this.CalculateAllUnits((cUnitType unit) => { unit.CalculateNetPresentValueAtSchemeCompletition(); });
        }

        /// <summary>
        /// Rebuilds each unit's capital receipt list and its NPV of capital receipts whenever the
        /// land purchaser, the land-receipt options, the lending choices or the unit and person
        /// totals change.
        /// </summary>
        [DependsOn(nQuestion.LandPurchaser)]
        [DependsOn(nQuestion.LandPurchaser, n.n_Homes_England)]
        [DependsOn(nQuestion.LandPurchaser, n.n_LDA)]
        [DependsOn(nQuestion.LandPurchaser, n.n_Local_Authority)]
        [DependsOn(nQuestion.LandPurchaser, n.n_Other)]
        [DependsOn(nQuestion.LandPurchaser, n.n_Specific_Land_Funder)]
        [DependsOn(nQuestion.DisregardLandATF)]
        [DependsOn(nQuestion.LandPurchaser, nRepeater.OnScreenItem)]
        [DependsOn(nQuestion.DisregardLandMMF)]
        [DependsOn(nQuestion.AmountOfLandReceiptMMF)]
        [DependsOn(nQuestion.InternalLendingOn)]
        [DependsOn(nQuestion.InternalLendingOn, n.n_Yes)]
        [DependsOn(nQuestion.InternalLendingOn, n.n_No)]
        [DependsOn(nQuestion.LandReceiptUsesATF)]
        [DependsOn(nQuestion.LandReceiptUsesATF, n.n_Yes)]
        [DependsOn(nQuestion.LandReceiptUsesATF, n.n_No)]
        [DependsOn(nQuestion.SumUnits)]
        [DependsOn(nQuestion.PurchaserOverride)]
        [DependsOn(nQuestion.TotalPersons)]
        [DependsOn(nQuestion.TotalUnits)]
        [Affects(nRepeater.Unit, nQuestion.NetPresentValueOfCapReceipts)]
        [Affects(nRepeater.Unit, nQuestion.NetPresentValueOfCapReceipts)]
        [Affects(nQuestion.TotalGrant)]
        public void CalculateNpvCapitalReceipts()
        {
            // The list pass runs over all units before the NPV pass starts, so every unit's list
            // is rebuilt before any unit computes its NPV of capital receipts.
            this.CalculateAllUnits((cUnitType unit) => { unit.CalculateCapitalReceiptList(); });
            this.CalculateAllUnits((cUnitType unit) => { unit.CalculateNPVCapitalReceipts(); });
            // This runs last, after every unit has its new receipts NPV.
            this.TriggerLTCFCalculation();
        }

        /// <summary>
        /// Scheme-completion NPV total: each unit type's NPV times its unit count, with a missing
        /// count taken as 0.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [DependsOn(nRepeater.Unit, nQuestion.NetPresentValueAtSchemeCompletion)]
        [Affects((int)nQuestion.TotalNetPresentValueAtSchemeCompletition)]
        public void CalculateTotalNetPresentValueAtSchemeCompletition()
        {
            TotalNetPresentValueAtSchemeCompletition.SetValue(this.ValidUnits.Sum(unit => unit.NetPresentValueAtSchemeCompletition.GetValue() * (unit.Units.GetValue() ?? 0)));

        }

        /// <summary>
        /// Land-acquisition NPV total, summed in an explicit loop.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [DependsOn(nRepeater.Unit, nQuestion.NetPresentValueAtLandAcquisitionDate)]
        [Affects((int)nQuestion.TotalNetPresentValueAtLandAcquisitionDate)]
        public void CalculateTotalNetPresentValueAtLandAcquisitionDate()
        {
            Decimal totalNPVAtLandAcquisition;
            // Starts at 0, so with no valid units the stored total is 0.
            totalNPVAtLandAcquisition = default;

            foreach (var unit in ValidUnits)
            {
                int? units = unit.Units.GetValue();
                // Types with no unit count are skipped outright. For example, 3 units at 10,000
                // plus a type with no count gives 30,000.
                if (units != null)
                {
                    totalNPVAtLandAcquisition = totalNPVAtLandAcquisition + (unit.NetPresentValueAtLandAcquisitionDate.GetValue() * (units ?? 0));

                }


            }

            this.TotalNetPresentValueAtLandAcquisitionDate.SetValue(totalNPVAtLandAcquisition);

        }

        /// <summary>
        /// NPV as a share of total scheme cost. For example, 250,000 over 1,000,000 gives 0.25.
        /// </summary>
        [DependsOn(nQuestion.NPV)]
        [DependsOn(nQuestion.TotalSchemeCost)]
        [Affects(nQuestion.NPVPercentTSC)]
        public void CalculateNPVPercentTSC()
        {
            this.NPVPercentTSC.SetValue(this.NPV.GetValue().Divide(this.TotalSchemeCost.GetValue()));
        }

        /// <summary>
        /// The next two methods spread NPV per unit and per person. The Divide result is stored
        /// without a fallback, unlike the appraisal per-unit and per-person values further down.
        /// </summary>
        [DependsOn(nQuestion.NPV)]
        [DependsOn((int)nQuestion.SumUnits)]
        [Affects((int)nQuestion.NPVPerUnit)]
        public void CalculateNPVPerUnit()
        {
            NPVPerUnit.SetValue(NPV.GetValue().Divide(SumUnits.GetValue()));
        }

        [DependsOn(nQuestion.NPV)]
        [DependsOn(nQuestion.TotalPersons)]
        [Affects((int)nQuestion.NPVPerPerson)]
        public void CalculateNPVPerPerson()
        {
            NPVPerPerson.SetValue(NPV.GetValue().Divide(TotalPersons.GetValue()));
        }

        /// <summary>
        /// Counts units across rented types. It uses each type's SafeUnits rather than reading
        /// Units directly.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [DependsOn(nRepeater.Unit, nQuestion.IsRented)]
        [Affects((int)nQuestion.NumberOfRentedUnits)]
        public void CalculateNumberOfRentedUnits()
        {
            // With no rented types, 0 is stored.
            int sum = 0;
            foreach (var unit in this.ValidUnits)
            {
                if (unit.IsRented.GetValue())
                {
                    sum += unit.SafeUnits;
                }
            }
            this.NumberOfRentedUnits.SetValue(sum);
        }

        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Persons)]
        [DependsOn(nRepeater.Unit, nQuestion.IsRented)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [Affects((int)nQuestion.NumberOfPersonsInRentedUnits)]
        public void CalculateNumberOfPersonsInRentedUnits()
        {
            // Counts occupants of rented types as persons per unit times units of that type.
            int sum = 0;
            foreach (var unit in this.ValidUnits)
            {
                if (unit.IsRented.GetValue())
                {
                    // Types with no unit count are skipped, so Value below is only read when a
                    // count exists.
                    if (unit.Units.GetValue() != null)
                    {
                        // When Persons is missing, the product is null and adds 0. For example, 2
                        // persons and 4 units add 8.
                        sum += (unit.Persons.GetValue() * unit.Units.GetValue().Value) ?? 0;
                    }
                }
            }
            this.NumberOfPersonsInRentedUnits.SetValue(sum);
        }

        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.NetPresentValueOfNetRent)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [Affects(nQuestion.TotalRentedNPV)]
        public void CalculateTotalRentedNPV()
        {
            // Totals the NPV of net rent over rented types only, weighting each type by its unit
            // count. Types with no count are skipped.
            decimal total = 0;
            foreach (var unit in this.ValidUnits)
            {
                if (unit.IsRented.GetValue())
                {
                    if (unit.Units.GetValue() != null)
                    {
                        total = total + unit.NetPresentValueOfNetRent.GetValue() * unit.Units.GetValue().Value;
                    }
                }
            }
            this.TotalRentedNPV.SetValue(total);
        }
        /// <summary>
        /// Average NPV per rented unit. For example, a rented NPV of 300,000 over 6 rented units
        /// gives 50,000.
        /// </summary>
        [DependsOn(nQuestion.TotalRentedNPV)]
        [DependsOn((int)nQuestion.NumberOfRentedUnits)]
        [Affects((int)nQuestion.NPVPerRentedUnit)]
        public void CalculateNPVPerRentedUnit()
        {
            this.NPVPerRentedUnit.SetValue(TotalRentedNPV.GetValue().Divide(NumberOfRentedUnits.GetValue()));
        }

        /// <summary>
        /// Average NPV per occupant of rented units. For example, 300,000 over 20 persons gives
        /// 15,000.
        /// </summary>
        [DependsOn((int)nQuestion.TotalRentedNPV)]
        [DependsOn((int)nQuestion.NumberOfPersonsInRentedUnits)]
        [Affects((int)nQuestion.NPVPerPersonInRentedUnits)]
        public void CalculateNPVPerPersonInRentedUnits()
        {
            this.NPVPerPersonInRentedUnits.SetValue(TotalRentedNPV.GetValue().Divide(NumberOfPersonsInRentedUnits.GetValue()));
        }

        /// <summary>
        /// ConditionalTotal is given a filter that keeps non-commercial types and, for each, the
        /// scheme cost times its unit count, with a missing count taken as 0.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Commercial)]
        [DependsOn(nRepeater.Unit, nQuestion.UnitTotalSchemeCost)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [Affects(nQuestion.TotalResidentialSchemeCost)]
        public void CalculateTotalResidentialSchemeCost()
        {
            this.TotalResidentialSchemeCost.SetValue(this.ConditionalTotal
            (
             unit => !unit.Commercial.GetValue()
            , unit => unit.TotalSchemeCost.GetValue() * (unit.Units.GetValue() ?? 0)
            ));

        }

        /// <summary>
        /// The next two methods split the unit count by the Commercial flag: non-commercial types
        /// go to residential and commercial types to commercial. A missing count adds 0.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [DependsOn(nRepeater.Unit, nQuestion.Commercial)]
        [Affects(nQuestion.TotalResidentialUnits)]
        public void CalculateTotalResidentialUnits()
        {
            this.TotalResidentialUnits.SetValue(this.ConditionalTotal
            (
             unit => !unit.Commercial.GetValue()
            ,unit => unit.Units.GetValue() ?? 0
            ));
        }
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [DependsOn(nRepeater.Unit, nQuestion.Commercial)]
        [Affects(nQuestion.TotalCommercialUnits)]
        public void CalculateTotalCommercialUnits()
        {
            this.TotalCommercialUnits.SetValue(this.ConditionalTotal
            (
             unit => unit.Commercial.GetValue()
            ,unit => unit.Units.GetValue() ?? 0
            ));
        }

        /// <summary>
        /// A missing market value or unit count is taken as 0, so such a type adds nothing to the
        /// residential market sales value.
        /// </summary>
        [DependsOn(nRepeater.Unit)]
        [DependsOn(nRepeater.Unit, nQuestion.Units)]
        [DependsOn(nRepeater.Unit, nQuestion.Type)]
        [DependsOn(nRepeater.Unit, nQuestion.MarketValue)]
        [DependsOn(nRepeater.Unit, nQuestion.Commercial)]
        [Affects(nQuestion.TotalResidentialMSV)]
        public void CalculateTotalResidentialMSV()
        {
            this.TotalResidentialMSV.SetValue(this.ConditionalTotal
            (
            unit => !unit.Commercial.GetValue()
            ,
             unit => (unit.MarketValue.GetValue() ?? 0) * (unit.Units.GetValue() ?? 0)
            ));
        }

        /// <summary>
        /// Copies the NPV of net rent plus capital value minus loan into the appraisal NPV
        /// unchanged.
        /// </summary>
        [DependsOn(nQuestion.NetPresentValueOfNetRentPlusCapValMinusLoan)]
        [Affects(nQuestion.NetPresentValueAppraisal)]
        public void CalculateNetPresentValue()
        {
            this.NetPresentValueAppraisal.SetValue(this.NetPresentValueOfNetRentPlusCapValMinusLoan.GetValue());
        }

        /// <summary>
        /// Per-unit and per-person appraisal NPV.
        /// </summary>
        [DependsOn(nQuestion.NetPresentValueAppraisal)]
        [DependsOn(nQuestion.SumUnits)]
        [Affects(nQuestion.NetPresentValueAppraisalPerUnit)]
        public void CalculateNetPresentValueAppraisalPerUnit()
        {
            // GetValueOrDefault turns an empty Divide result into 0, so this value is stored as 0
            // rather than left empty.
            this.NetPresentValueAppraisalPerUnit.SetValue(this.NetPresentValueAppraisal.GetValue().Divide(this.SumUnits.GetValue()).GetValueOrDefault());
        }

        [DependsOn(nQuestion.NetPresentValueAppraisal)]
        [DependsOn(nQuestion.TotalPersons)]
        [Affects(nQuestion.NetPresentValueAppraisalPerPerson)]
        public void CalculateNetPresentValueAppraisalPerPerson()
        {
            // Same fallback to 0 as the per-unit figure.
            this.NetPresentValueAppraisalPerPerson.SetValue(this.NetPresentValueAppraisal.GetValue().Divide(this.TotalPersons.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// A change of rental offset period makes each unit recompute its market rent.
        /// </summary>
        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.MarketRent)]
        [Affects(nRepeater.Unit, nQuestion.MarketRentWeek)]
        public void CalculateMarketRent()
        {
            // The yield pass runs over all units before the rent pass starts.
            this.CalculateAllUnits((cUnitType u) => { u.CalculateMarketRentYield(); });
            this.CalculateAllUnits((cUnitType u) => { u.CalculateMarketRent(); });
        }

        /// <summary>
        /// Makes every unit recompute its share of the subsidy when the subsidy, the purchaser
        /// override or the unit and person totals change.
        /// </summary>
        [DependsOn(nRepeater.Unit, nQuestion.AllocatedSubsidy)]
        [DependsOn(nQuestion.PurchaserOverride)]
        [DependsOn(nQuestion.SumUnits)]
        [DependsOn(nQuestion.TotalPersons)]
        [DependsOn(nQuestion.OtherSubsidyHidden)]
        [Affects(nRepeater.Unit, nQuestion.AllocatedSubsidy)]
        public void CalculateAllocatedSubsidy()
        {
            CalculateAllUnits((cUnitType u) => { u.CalculateAllocatedSubsidy(); });
        }

        /// <summary>
        /// The next four allocation methods follow one pattern: on any change to the scheme-level
        /// cost, its purchaser or on-screen breakdown, its override or hidden value, or the unit
        /// and person totals, every unit recomputes its allocated share. This one covers land
        /// purchase cost.
        /// </summary>
        [DependsOn(nQuestion.LandPurchaseCost)]
        [DependsOn(nQuestion.LandPurchaseCost, nRepeater.Purchaser)]
        [DependsOn(nQuestion.LandPurchaseCost, nRepeater.OnScreenItem)]
        [DependsOn(nQuestion.TotalLandPc)]
        [DependsOn(nQuestion.PurchaserOverride)]
        [DependsOn(nQuestion.SumUnits)]
        [DependsOn(nQuestion.TotalPersons)]
        [DependsOn(nQuestion.LandPurchaseCostOverride)]
        [DependsOn(nQuestion.LandPurchaseCostHidden)]
        [Affects(nRepeater.Unit, nQuestion.AllocatedAcquisitionCost)]
        public void CalculateAllocatedAcquisitionCost()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateAllocatedAcquisitionCost(); });
        }

        /// <summary>
        /// Works costs, allocated per unit in the same way.
        /// </summary>
        [DependsOn(nQuestion.EstimatedWorksCosts)]
        [DependsOn(nQuestion.EstimatedWorksCosts, nRepeater.Purchaser)]
        [DependsOn(nQuestion.EstimatedWorksCosts, nRepeater.OnScreenItem)]
        [DependsOn(nQuestion.TotalWorksCostIP)]
        [DependsOn(nQuestion.PurchaserOverride)]
        [DependsOn(nQuestion.SumUnits)]
        [DependsOn(nQuestion.TotalPersons)]
        [DependsOn(nQuestion.WorkCostsOverride)]
        [DependsOn(nQuestion.WorkCostsHidden)]
        [Affects(nRepeater.Unit, nQuestion.AllocatedWorkCosts)]
        public void CalculateAllocatedWorksCost()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateAllocatedWorksCost(); });
        }

        /// <summary>
        /// Professional fees, allocated per unit. The contingency percentage and value are also
        /// inputs.
        /// </summary>
        [DependsOn(nQuestion.ProfessionalFees)]
        [DependsOn(nQuestion.ProfessionalFees, nRepeater.Purchaser)]
        [DependsOn(nQuestion.ProfessionalFees, nRepeater.OnScreenItem)]
        [DependsOn(nQuestion.TotalFeesArranger)]
        [DependsOn(nQuestion.PurchaserOverride)]
        [DependsOn(nQuestion.SumUnits)]
        [DependsOn(nQuestion.TotalPersons)]
        [DependsOn(nQuestion.ContingencyPc)]
        [DependsOn(nQuestion.ContingenciesPercentageHide)]
        [DependsOn(nQuestion.ContingencyValue)]
        [DependsOn(nQuestion.ProfessionalFeesOverride)]
        [DependsOn(nQuestion.ProfessionalFeesHidden)]
        [Affects(nRepeater.Unit, nQuestion.AllocatedFeesCost)]
        public void CalculateAllocatedFeesCost()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateAllocatedFeesCost(); });
        }

        /// <summary>
        /// Total scheme cost as a fraction of total market sales value. For example, 800,000 over
        /// 1,000,000 gives 0.8.
        /// </summary>
        [DependsOn(nQuestion.TotalSchemeCost)]
        [DependsOn(nQuestion.TotalMarketSalesValue)]
        [Affects(nQuestion.TotalSchemeCostPcMSV)]
        public void CalculateTotalSchemeCostPcMSV()
        {
            this.TotalSchemeCostPcMSV.SetValue(this.TotalSchemeCost.GetValue().Divide(this.TotalMarketSalesValue.GetValue()));
        }
        /// <summary>
        /// Other costs, allocated per unit in the same way as land, works and fees.
        /// </summary>
        [DependsOn(nQuestion.OtherCosts, nRepeater.Purchaser)]
        [DependsOn(nQuestion.OtherCosts, nRepeater.OnScreenItem)]
        [DependsOn(nQuestion.OtherCostsIP)]
        [DependsOn(nQuestion.PurchaserOverride)]
        [DependsOn(nQuestion.SumUnits)]
        [DependsOn(nQuestion.OtherCostsOverride)]
        [DependsOn(nQuestion.OtherCostsHidden)]
        [DependsOn(nQuestion.TotalPersons)]
        [Affects(nRepeater.Unit, nQuestion.AllocatedOtherCost)]
        public void CalculateAllocatedOtherCost()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateAllocatedOtherCost(); });
        }

        /// <summary>
        /// A change of grant category makes each unit recompute the grant value it received.
        /// </summary>
        [DependsOn(nQuestion.GrantCategory)]
        [Affects(nRepeater.Unit, nQuestion.GrantValRcvd)]
        public void CalculateUnitGrantValRcvd()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateUnitGrantValRcvd(); });
        }

        /// <summary>
        /// The rent methods from here down each forward a scheme-level change, mostly of the rental
        /// offset period, to every unit's own calculation. This one is for target rent, which also
        /// depends on the years rows and the market rent offset.
        /// </summary>
        [DependsOn(nRepeater.YearsRow)]
        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [DependsOn(nQuestion.MarketRentOffSet)]
        [DependsOn(nRepeater.Unit)]
        [Affects(nRepeater.Unit, nQuestion.TargetRent)]
        public void CalculateTargetRent()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateTargetRent(); });
        }

        /// <summary>
        /// Rent cap also follows the subsidy category and the market rent offset.
        /// </summary>
        [DependsOn(nQuestion.SubsidyCategory)]
        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [DependsOn(nQuestion.MarketRentOffSet)]
        [Affects(nRepeater.Unit, nQuestion.RentCap)]
        public void CalculateRentCap()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateRentCap(); });
        }

        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nQuestion.ResidentialCostRentPerWeek)]
        public void CalculateResidentialCostRentPerWeek()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateResidentialCostRentPerWeek(); });
        }

        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.CommercialCostRentPerWeek)]
        public void CalculateCommercialCostRentPerWeek()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateCommercialCostRentPerWeek(); });
        }

        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.RentAtChosenYield)]
        public void CalculateRentAtChosenYield()
        {
            this.CalculateAllUnits((cUnitType u) => { u.CalculateRentAtChosenYield(); });
        }

        /// <summary>
        /// Declared as depending on each unit's own discount rate, so a unit's rate change has
        /// every unit recompute its asset NPV.
        /// </summary>
        [DependsOn(nRepeater.Unit, nQuestion.DiscountRate)]
        [Affects(nRepeater.Unit, nQuestion.NPVAssetValue)]
        public void CalculateNPVAssetValue()
        {
            CalculateAllUnits((cUnitType u) => { u.CalculateNPVAssetValue(); });
        }

        /// <summary>
        /// Calls each unit's CalculateServiceCostPW. The output is declared as ServiceCostPW2.
        /// </summary>
        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.ServiceCostPW2)]
        public void CalculateServiceCostPW2()
        {
            CalculateAllUnits((cUnitType u) => { u.CalculateServiceCostPW(); });

        }

        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.ServiceCost)]
        public void CalculateServiceCharges()
        {
            CalculateAllUnits((cUnitType u) => { u.CalculateServiceCharges(); });
        }

        /// <summary>
        /// The next two methods handle year-one cost rent per week, excluding and including service
        /// costs.
        /// </summary>
        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.Year1CostRentExServiceCostPerWeek)]
        public void CalculateYear1CostRentExServiceCostPerWeek()
        {
            CalculateAllUnits((cUnitType u) => { u.CalculateYear1CostRentExServiceCostPerWeek(); });
        }

        [DependsOn(nQuestion.RentalOffSetPeriod)]
        [Affects(nRepeater.Unit, nQuestion.Year1CostRentIncServiceCostPerWeek)]
        public void CalculateYear1CostRentIncServiceCostPerWeek()
        {
            CalculateAllUnits((cUnitType u) => { u.CalculateYear1CostRentIncServiceCostPerWeek(); });
        }

    }

}
