using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IProVal, IHaveAppraisal ,ICalculator
    {

        #region Area Attributes

        [DependsOn(5502)]
        [Calc]
        [Affects(5503)]
        public void CalculateGrossResFloorAreaFT2()
        {
            // 10.764 is the square-metre to square-foot factor, so 100 m2 is stored as 1076.4 ft2.
            // The same factor is used for the commercial and gross areas below.
            GrossResFloorAreaFT2.SetValue(GrossResFloorArea.GetValue() * 10.764m);
        }

        [DependsOn(5500)]
        [Calc]
        [Affects(5501)]
        public void CalculateGrossComFloorAreaFT2()
        {
            GrossComFloorAreaFT2.SetValue(GrossComFloorArea.GetValue() * 10.764m);
        }

        [DependsOn(5498)]
        [Calc]
        [Affects(5499)]
        public void CalculateGrossAreaFT2()
        {
            GrossAreaFT2.SetValue(GrossArea.GetValue() * 10.764m);
        }

        #endregion // Area Attributes


        #region Aditional Area

        /// <summary>
        /// The DependsOn and Affects IDs declare what this calculation reads and writes. They need
        /// to stay in step with the attributes used in the body.
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5951)]
        [DependsOn(5952)]
        [Affects(t_PropertyTypes.TOTAL_UNITS_ADDITIONAL_AREA)]
        public void CalculateTotalUnitsAdditionalArea()
        {
            // Units with no unit count are skipped rather than counted as zero. With no valid
            // units the total is 0.
            decimal sum = 0.0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                if (oUnit.Units.GetValue().HasValue)
                {
                    sum += (decimal)oUnit.Units.GetValue().Value * oUnit.AdditionalArea.GetValue();
                }
            }

            this.TotalUnitsAdditionalArea.SetValue(sum);
        }

        /// <summary>
        /// Calculates the Total units additional area (%) (Attribute with ID 5220)  using the TotalUnitsAdditionalAreaPercent() method.
        /// Affected by Type of Unit (Attribute with ID 5312), Units (Attribute with ID 5952).
        /// Affects Total units additional area (%) (Attribute with ID 5220).
        /// </summary>
        [Calc]// 5220: Total units additional area (%) | 
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5952)]
        [Affects(t_PropertyTypes.TOTAL_UNITS_ADDITIONAL_AREA_PERCENT)]
        public void CalculateTotalUnitsAdditionalAreaPercent()
        {
            decimal sum = 0.0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                if (oUnit.Units.GetValue().HasValue)
                {
                    // If net floor area or the additional area percent is null, the product is
                    // null and GetValueOrDefault makes that unit add 0. For example, 4 units of 50
                    // m2 at 0.1 add 4 × 50 × 0.1 = 20.
                    sum += ((decimal)oUnit.Units.GetValue().Value * (oUnit.NetFloorAreaM2.GetValue() * oUnit.AdditionalAreaPercent.GetValue())).GetValueOrDefault();
                }
            }

            // The per-unit sum is divided by this object's own net floor area. Any null result
            // from Converter.Divide is stored as 0, not left empty.
            this.TotalUnitsAdditionalAreaPercent.SetValue(
                    Converter.Divide(sum,
                        this.NetFloorAreaM2.GetValue()
                    ).GetValueOrDefault()
            );
        }

        /// <summary>
        /// This writes the same attribute as CalculateTotalUnitsAdditionalAreaPercent, but from the
        /// stored TotalUnitsAdditionalArea instead of per-unit figures. The value that stays is
        /// from whichever of the two ran last.
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.TOTAL_UNITS_ADDITIONAL_AREA)]
        [Affects(t_PropertyTypes.TOTAL_UNITS_ADDITIONAL_AREA_PERCENT)]
        public void CalculateAdditionalAreaPercent()
        {
            this.TotalUnitsAdditionalAreaPercent.SetValue(
                    Converter.Divide(this.TotalUnitsAdditionalArea.GetValue(),
                        this.NetFloorAreaM2.GetValue()
                    ).GetValueOrDefault()
            );
        }

        #endregion // Aditional Area

        #region Totals

        // 5847: Total Bedrooms

        /// <summary>
        /// Calculates the Total Bedrooms (Attribute with ID 5847) using the TotalBedrooms() method. 
        /// Affected by Type of Unit (Attribute with ID 5312), Unit (Attribute with ID 6358).
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5991)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6027)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [Affects(t_PropertyTypes.TOTAL_BEDROOMS)]
        public void CalculateTotalBedrooms()
        {
            // The total is an int, the product of bedrooms and unit count per unit type. Unit
            // types with no unit count add nothing.
            int totalbedrooms = 0;

            foreach (cUnitType u in ValidUnits)
            {
                if (u.Units.GetValue().HasValue)
                {
                    totalbedrooms += u.Bedrooms.GetValue() * u.Units.GetValue().Value;
                }
            }

            this.TotalBedrooms.SetValue(totalbedrooms);
        }

        // 5734: Residential rent hab rooms

        /// <summary>
        /// Calculates the Residential Rent Habitable Rooms (Attribute with ID 5734) using the ResidentialRentHabRooms() method.
        /// Affected by Type of Unit (Attribute with ID 5312), Unit (Attribute with ID 6358).
        /// </summary>

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6013)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5997)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5279)]
        [Affects(t_PropertyTypes.TOTAL_HAB_ROOMS_RES)]
        public void CalculateResidentialRentHabRooms()
        {
            int habrooms = 0;

            foreach (cUnitType oUnit in ValidUnits)
            {
                // Only non-commercial, rented units count here. SafeUnits is used directly, with
                // no HasValue check on Units.
                if (!oUnit.Commercial.GetValue() && oUnit.IsRented.GetValue())
                {
                    habrooms += oUnit.SafeUnits * oUnit.HabitableRooms.GetValue();
                }
            }

            this.ResidentialRentHabRooms.SetValue(habrooms);
        }

        // 5735: Residential sold habitable rooms

        /// <summary>
        /// Calculates the Residential Sold Habitable Rooms (Attribute with ID 5735) using the ResidentialSaleHabRooms() method.
        /// Affected by Type of Unit (Attribute with ID 5312), Unit (Attribute with ID 6358).
        /// </summary>

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6013)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5997)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5279)]
        [Affects(t_PropertyTypes.TOTAL_HAB_ROOMS_RES_SALE)]
        public void CalculateResidentialSaleHabRooms()
        {
            int habrooms = 0;

            foreach (cUnitType oUnit in ValidUnits)
            {
                // This is the same filter as the rented total with IsRented negated, so each
                // non-commercial unit counts in exactly one of the two residential room totals.
                if (!oUnit.Commercial.GetValue() && !oUnit.IsRented.GetValue())
                {
                    habrooms += oUnit.SafeUnits * oUnit.HabitableRooms.GetValue();
                }
            }

            this.ResidentialSaleHabRooms.SetValue(habrooms);
        }
        // 5713: Resi for Sale hab rooms

        /// <summary>
        /// Calculates the Resi for Sale hab rooms (Attribute with ID 5713) using the OtherHabRooms() method.
        /// Affected by Total Habitable Rooms (Attribute with ID 5860), Residential for rent areas (Attribute with ID 5734), Residential for Sale dwellings portion (Attribute with ID 5735).
        /// </summary>

        [Calc]
        [DependsOn(t_PropertyTypes.TOTAL_HAB_ROOMS)]
        [DependsOn(t_PropertyTypes.TOTAL_HAB_ROOMS_RES)]
        [DependsOn(t_PropertyTypes.TOTAL_HAB_ROOMS_RES_SALE)]
        [Affects(t_PropertyTypes.OTHER_HAB_ROOMS)]
        public void CalculateOtherHabRooms()
        {
            // Other rooms are whatever is left of the total after rented and sold residential
            // rooms. For example, 100 − 60 − 30 = 10. Nothing clamps the result, so it goes
            // negative when the two parts exceed the total.
            this.OtherHabRooms.SetValue(this.TotalHabRooms.GetValue() - this.ResidentialRentHabRooms.GetValue() 
                - this.ResidentialSaleHabRooms.GetValue());
        }

        // 5733: Residential market sales value

        /// <summary>
        /// Calculates the Residential market sales value (Attribute with ID 5733) using the ResidentialMarketSalesValue() method. 
        /// Affected by Type of Unit (Attribute with ID 5312), Unit (Attribute with ID 6358), 
        /// Residential dwellings portion (Attribute with ID 6049).
        /// </summary>

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6049)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5997)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5279)]
        [Affects(t_PropertyTypes.TOTAL_RESIDENTIAL_MARKET_SALES_VALUE)]
        public void CalculateResidentialMarketSalesValue()
        {
            decimal totalsalesvalue = 0m;

            foreach (cUnitType u in ValidUnits)
            {
                // Only non-commercial units count here and only commercial ones in the commercial
                // total, so each unit adds to exactly one of the two. A null market value adds 0.
                if (!u.Commercial.GetValue())
                {
                    if (u.Units.GetValue().HasValue)
                    {
                        totalsalesvalue += u.MarketValue.GetValue().GetValueOrDefault() * u.Units.GetValue().Value;
                    }
                }
            }
            
            this.ResidentialMarketSalesValue.SetValue(totalsalesvalue);
        }

        /// <summary>
        /// Calculates the Commercial market sales value (Attribute with ID 5170) using the CommercialMarketSalesValue() method. 
        /// Affected by Type of Unit (Attribute with ID 5312), Unit (Attribute with ID 6358), Residential dwellings portion (Attribute with ID 6049), Directly owned (Attribute with ID 5997).
        /// </summary>

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6049)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5997)]
        [Affects(t_PropertyTypes.COMMERCIAL_MARKET_SALES_VALUE)]
        public void CalculateCommercialMarketSalesValue()
        {
            decimal totalsalesvalue = 0m;

            foreach (cUnitType u in ValidUnits)
            {
                if (u.Commercial.GetValue())
                {
                    if (u.Units.GetValue().HasValue)
                    {
                        totalsalesvalue += u.MarketValue.GetValue().GetValueOrDefault() * u.Units.GetValue().Value;
                    }
                }
            }

            this.CommercialMarketSalesValue.SetValue(totalsalesvalue);
        }

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5235)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [Affects(5882)]
        public void CalculateTotalResSoldEquity()
        {
            decimal totalresidentialsoldequity = 0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                // No commercial or rented filter applies here, so every valid unit with a unit
                // count adds to the equity total.
                if (oUnit.Units.GetValue().HasValue)
                {
                    // The unsold equity and initial commercial sales totals below follow the same
                    // pattern. A unit with a unit count adds its per-unit value times that count.
                    totalresidentialsoldequity += oUnit.ResidentialSoldEquity.GetValue() * (decimal)oUnit.Units.GetValue().Value;
                }
            }

            this.TotalResSoldEquity.SetValue(totalresidentialsoldequity);
        }

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5236)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [Affects(5883)]
        public void CalculateTotalResUnsoldEquity()
        {
            decimal totalresidentialunsoldequity = 0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                if (oUnit.Units.GetValue().HasValue)
                {
                    totalresidentialunsoldequity += oUnit.ResidentialUnsoldEquity.GetValue() * (decimal)oUnit.Units.GetValue().Value;
                }
            }

            this.TotalResUnsoldEquity.SetValue(totalresidentialunsoldequity);
        }

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6021)]
        [Affects(5148)]
        public void CalculateTotalInitComSales()
        {
            decimal totalinitialcommercialsales = 0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                if (oUnit.Units.GetValue().HasValue)
                {
                    totalinitialcommercialsales += oUnit.InitialCommercialSales.GetValue() * (decimal)oUnit.Units.GetValue().Value;
                }
            }

            this.TotalInitComSales.SetValue(totalinitialcommercialsales);
        }

        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6023)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6271)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6272)]
        [Affects(t_PropertyTypes.TOTAL_INITIAL_SALES)]
        public virtual void CalculateTotalInitialSales()
        {
            decimal totalinitialsales = 0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                // The HasValue check is on Units, but the multiplier is SafeUnits. The method is
                // virtual, so a derived class may replace the whole sum.
                if (oUnit.Units.GetValue().HasValue)
                {
                    totalinitialsales += (decimal)oUnit.InitialSales * (decimal)oUnit.SafeUnits;
                }
            }

            TotalInitialSales.SetValue(totalinitialsales);
        }



        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6023)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6025)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6271)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6272)]
        [Affects(t_PropertyTypes.TOTAL_INITIAL_SALES)]
        public void CalculateTotalMonth1Sales()
        {
            decimal totalinitialsales = 0m;

            foreach (cUnitType oUnit in ValidUnits)
            {
                if (oUnit.Units.GetValue().HasValue)
                {
                    totalinitialsales += (decimal)oUnit.Month1Sales * (decimal)oUnit.SafeUnits;
                }
            }

            TotalMonth1Sales.SetValue(totalinitialsales);
        }


        [Calc]
        [DependsOn(t_PropertyTypes.TOTAL_INITIAL_SALES)]
        [DependsOn(5829)]
        [Affects(5907)]
        public void CalculateTotalInitialSalesPerUnit()
        {

            // This gives the average initial sales per unit, for example 1,000,000 / 20 units =
            // 50,000. A null quotient from Converter.Divide is stored as 0.
            this.TotalInitialSalesPerUnit.SetValue(
                Converter.Divide(
                    this.TotalInitialSales.GetValue(),
                    this.SumUnits.GetValue()
                ).GetValueOrDefault());

        }



        [Calc]
        [DependsOn(t_PropertyTypes.TOTAL_INITIAL_SALES)]
        [DependsOn(5876)]
        [Affects(5908)]
        public void CalculateTotalInitialSalesPerPerson()
        {
            this.TotalInitialSalesPerPerson.SetValue(
                Converter.Divide(
                    this.TotalInitialSales.GetValue(),
                    this.TotalPersons.GetValue()
                ).GetValueOrDefault());
        }


        [Calc]
        [DependsOn(t_PropertyTypes.TOTAL_INITIAL_SALES)]
        [DependsOn(5888)]
        [Affects(5864)]
        public void CalculateTotalInitialSalesPcTSC()
        {

            // This is a plain quotient with no scaling by 100 in this method. For example, 250,000
            // / 1,000,000 = 0.25.
            this.TotalInitialSalesPcTSC.SetValue(
                Converter.Divide(
                    this.TotalInitialSales.GetValue(),
                    this.TotalSchemeCost.GetValue()
                ).GetValueOrDefault());

        }


        [Calc]
        [DependsOn(t_PropertyTypes.TOTAL_INITIAL_SALES)]
        [DependsOn(5871)]
        [Affects(5863)]
        public void CalculateTotalInitialSalesPcMSV()
        {

            // Same shape as the scheme cost ratio, with market sales value as the divisor. A null
            // quotient is stored as 0.
            this.TotalInitialSalesPcMSV.SetValue(
                Converter.Divide(
                    this.TotalInitialSales.GetValue(),
                    this.TotalMarketSalesValue.GetValue()
                ).GetValueOrDefault());

        }



        #region Independent calcs

        // 5842: Total Acquisition Costs

        /// <summary>
        /// Calculates the Scheme Acquisition Costs (Attribute with ID 5842) using the CalculateTotalAcqCost() method.
        /// Affected by Acquisition Cost (Attribute with ID 5475).
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.GRAND_TOTAL_ACQ_COSTS)]
        [Affects(t_PropertyTypes.SCHEME_ACQUISITION_COSTS)]
        public void CalculateTotalAcqCost()
        {
            // A null gross total is stored as 0, so the scheme figure is never empty. The same
            // holds for the works, fees and other cost totals below.
            this.TotalAcqCost.SetValue(this.GrandTotalAcquisitionCosts_GrossTotal.GetValue().GetValueOrDefault());
        }

        // 5905: Total Works Costs

        /// <summary>
        /// Calculates the Scheme Works Costs (Attribute with ID 5905) using the CalculateTotalWksCost() method.
        /// Affected by Works Cost (Attribute with ID 5490).
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.GRAND_TOTAL_WORKS_COSTS)]
        [Affects(t_PropertyTypes.SCHEME_WORKS_COSTS)]
        public void CalculateTotalWksCost()
        {
            this.TotalWksCost.SetValue(this.GrandTotalWorksCosts_GrossTotal.GetValue().GetValueOrDefault());
        }

        // 5146: Total Fees

        /// <summary>
        /// Calculates the Scheme Fees Costs (Attribute with ID 5146) using the CalculateTotalFeesCost() method.
        /// Affected by Fees Cost (Attribute with ID 5479).
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.GRAND_TOTAL_FEES_COSTS)]
        [Affects(t_PropertyTypes.SCHEME_FEES_COSTS)]
        public void CalculateTotalFeesCost()
        {
            this.TotalFeesCost.SetValue(this.GrandTotalFeesCosts_GrossTotal.GetValue().GetValueOrDefault());
        }

        // 5149: Total Other Cost

        /// <summary>
        /// Calculates the Scheme Other Costs (attribute with ID 5149) using the CalculateTotalOtherCosts() method.
        /// Affected by Other Costs (Attribute with ID 5483).
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.GRAND_TOTAL_OTHER_COSTS)]
        [Affects(t_PropertyTypes.SCHEME_OTHER_COSTS)]
        public virtual void CalculateTotalOtherCosts()
        {
            this.TotalOtherCost.SetValue(this.GrandTotalOtherCosts_GrossTotal.GetValue().GetValueOrDefault());
        }


        [DependsOn(6248)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [Affects(t_PropertyTypes.TYPE_OF_UNIT, 6277)]
        [Affects(t_PropertyTypes.TYPE_OF_UNIT, 6281)]
        [Affects(t_PropertyTypes.TYPE_OF_UNIT, 6285)]
        [Affects(t_PropertyTypes.TYPE_OF_UNIT, 6288)]
        [Affects(t_PropertyTypes.TYPE_OF_UNIT, 6310)]
        public void CalculateAffordabilityPerWeek()
        {
            // Each valid unit recalculates its own affordability figures in the order listed,
            // monthly mortgage repayment before the weekly one. Nothing is written at this level.
            foreach (cUnitType u in this.ValidUnits)
            {
                u.CalculateAffordabilityMortgageRepaymentPM();
                u.CalculateAffordabilityMortgageRepaymentPW();
                u.CalculateAffordabilityGrossRentPW();
                u.CalculateAffordabilityServiceChargePW();
                u.CalculateAffordabilityPurchaseCostPW();
                u.CalculateAffordabilityOutrightSaleCostPW();
            }
        }

        #endregion // independednt calcs


        #region Dependent calcs

        // 5999: Unit weekly rent (excl service charge)

        /// <summary>
        /// Calculates the Unit weekly rent (excl service charge) (Attribute with ID 5999) using the CalculateCostRentPerWeekExServiceCosts() method.
        /// </summary>
        [DependsOn(6248)]
        [Calc]
        [Affects(t_PropertyTypes.TYPE_OF_UNIT, 5999)]
        public void CalculateCostRentPerWeekExServiceCosts2()
        {
            CalculateAllUnits(u => u.CalculateCostRentPerWeekExServiceCosts());
        }

        #endregion // dependent calcs


        //6422
        [Calc]
        [Affects(t_PropertyTypes.SUBSIDY_SOURCE_DETAIL)]
        [Affects(t_PropertyTypes.SUBSIDY_SOURCE_TOTAL)]
        [Affects(t_PropertyTypes.SUBSIDY_SOURCE_DETAIL)]
        //5346
        public void RecalculateSubsidySourceTotals()
        {
            // Locking on this instance keeps the reset, the accumulation and the detail update as
            // one step, so another caller locking the same object cannot see or add to half-built
            // totals.
            lock (this)
            {
                // reset all totals.
                SubsidySources.ResetTotals();
                // re-calculate totals.
                foreach (cUnitType oUnit in ValidUnits)
                {
                    foreach (cSubsidyValue oInput in oUnit.UnitGrantInput)
                    {
                        // Inputs with an empty ID are skipped and never reach a source total.
                        if (oInput.ID != Guid.Empty)
                        {
                            // An input whose source is not in SubsidySources gives null here and
                            // is left out of every total.
                            cSubsidySource oSource = SubsidySources[oInput.Source.GetValue()];
                            if (oSource != null)
                            {
                                // Totals are added to, not replaced, so this relies on ResetTotals
                                // above; without the reset every run would add the unit inputs on
                                // top of the previous totals.
                                oSource.Total.SetValue(oSource.Total.GetValue() + oInput.Value.GetValue());
                            }
                        }
                    }
                }

                // update the deatils.
                SubsidySources.UpdateDetails();
            }
        }

        #region Site Area is Calculated in cUnitType

        /// <summary>
        /// Recalculates the area costs and the site area costs of every unit.
        /// </summary>
        [Calc]
        [DependsOn(5829)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6358)]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 6223)]
        [DependsOn(5519)]
        [DependsOn(5518)]
        public void RecalculateCalculateSiteAreaCosts()
        {
            // unit level calcs
            CalculateAllUnits(u => u.RecalculateCalculateAreaCosts());

            // Site area costs run as a second full pass, after every unit's area costs have been
            // recalculated, not interleaved unit by unit.
            CalculateAllUnits((cUnitType oUnit) => oUnit.RecalculateSiteAreaCosts());
        }

        #endregion // Site Area in CalclateAreaCosts

        #region Napa related calculations.

        #region Unit level
        /// <summary>
        /// Calculates the NPV Of Development (Attribute with ID 5114) using the NpvOfDevelopment() method.
        /// Affected by Type of Unit (Attribute with ID 5312), NPV Of Development at First Handover (Attribute with ID 5966).
        /// </summary>
        [Calc]
        [DependsOn(t_PropertyTypes.TYPE_OF_UNIT, 5966)]
        [Affects(t_PropertyTypes.PROPERTY_NPV_OF_DEVELOPMENT)]
        public void CalculateNpvOfDevelopment()
        {
            // Enumerable.Sum over no units gives 0. Each unit adds its NPV at first handover
            // multiplied by SafeUnits.
            this.NpvOfDevelopment.SetValue(
                this.ValidUnits.Sum(
                    unit => unit.SafeUnits * unit.NpvOfDevelopmentAtFirstHandover.GetValue()));
        }

        //5966

        #endregion // Unit Level


        #endregion // Napa related calculations.
    }


    #endregion


}
