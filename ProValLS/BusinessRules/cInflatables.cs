/*
 * Keeps one cInflatable per InflatableItems category, built only when first asked for and linked
 * to the matching margin on the owning appraisal. GetInflatable creates an entry on first request,
 * sets its Item to the requested category, assigns the appraisal's margin and then returns that
 * same instance on every later call. The appraisal reference is set in PrepareInitialisation, so
 * that must have run with a cAppraisalSharedProperies parent before any entry is requested.
 * RecalculateInflationRates passes the request only to entries already created, so categories
 * never requested are skipped.
 */
using System;
using System.Reflection;
using DRABETRO.BL.Core;
using Interfaces;

namespace ProValLS.BusinessRules
{
    public class cInflatables : cProValBase
    {
        /// <summary>
        /// Cache fields, one per category handled by GetInflatable. Each stays null until its
        /// category is first requested, and RecalculateInflationRates relies on that null to skip
        /// entries that do not exist yet.
        /// </summary>
        private cInflatable _ResidentialRent;
        private cInflatable _CommercialRent;
        private cInflatable _GroundRent;
        private cInflatable _OtherIncome;
        private cInflatable _Services;
        private cInflatable _ResidentialMarketSalesValues;
        private cInflatable _CommercialMarketSalesValues;
        private cInflatable _Management;
        private cInflatable _Maintenence;
        private cInflatable _Reinstatement;
        private cInflatable _AnotherAllowance;
        private cInflatable _MajorRepairs;


        /// <summary>
        /// Local reference to Parent object as 
        /// of type cAppraisalSharedProperties
        /// </summary>
        private cAppraisalSharedProperies Appraisal;
        /// <summary>
        /// Constructor for the inflatables object collection.
        /// </summary>
        public cInflatables(ICalculator parent, int propID)
            : this(parent, null, propID) { }
        
        /// <summary>
        /// Constructor for the inflatables object collection.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="parentProperty"></param>
        /// <param name="propID"></param>
        public cInflatables(ICalculator parent,
                            PropertyInfo parentProperty,
                            int propID)
            : base(parent, parentProperty, propID) { }

        /// <summary>
        /// Records the parent as the appraisal whose margin properties GetInflatable hands to each
        /// new entry. Without this step every GetInflatable call that creates an entry would fail
        /// on the null Appraisal field.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            // The as cast gives null both for a null parent and for a parent of any other type, so
            // the single check below rejects both cases.
            Appraisal = parent as cAppraisalSharedProperies;
            if (Appraisal == null)
            {
                // Failing here with an ArgumentException reports a wrong parent type when the
                // object is set up, instead of as a null reference on a later GetInflatable call.
                throw new ArgumentException("I expected \"parent.ParentElement\" to be a cAppraisalSharedProperies.");
            }
        }

        /// <summary>
        /// Get the Inflatble object for the specified inflatable.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public cInflatable GetInflatable(InflatableItems category)
        {
            // Each of the twelve cases repeats the same pattern against its own field and its own
            // margin property on the appraisal: build the entry if it is missing, then return the
            // cached one.
            switch (category)
            {
                case InflatableItems.ResidentialRent:
                    // The entry is built only on the first request. For example, a second
                    // GetInflatable(ResidentialRent) call skips this block and returns the first
                    // instance unchanged.
                    if (_ResidentialRent == null)
                    {
                        _ResidentialRent = new cInflatable(this, 6430);
                        _ResidentialRent.Item.SetValue(InflatableItems.ResidentialRent);
                        // Margins is assigned only at creation. If the appraisal later exposes a
                        // different ResRentInflationMargin object, this cached entry keeps the one
                        // it received here.
                        _ResidentialRent.Margins = Appraisal.ResRentInflationMargin;
                    }
                    return _ResidentialRent;

                case InflatableItems.CommercialRent:
                    if (_CommercialRent == null)
                    {
                        _CommercialRent = new cInflatable(this, 6430);
                        _CommercialRent.Item.SetValue(InflatableItems.CommercialRent);
                        _CommercialRent.Margins = Appraisal.ComRentInflationMargin;
                    }
                    return _CommercialRent;
                    
                case InflatableItems.GroundRent:
                    if (_GroundRent == null)
                    {
                        _GroundRent = new cInflatable(this, 6430);
                        _GroundRent.Item.SetValue(InflatableItems.GroundRent);
                        _GroundRent.Margins = Appraisal.GroundRentInflationMargin;
                    }
                    return _GroundRent;
                    
                case InflatableItems.OtherIncome:
                    if (_OtherIncome == null)
                    {
                        _OtherIncome = new cInflatable(this, 6430);
                        _OtherIncome.Item.SetValue(InflatableItems.OtherIncome);
                        _OtherIncome.Margins = Appraisal.OtherIncomeInflationMargin;
                    }
                    return _OtherIncome;
                    
                case InflatableItems.Services:
                    if (_Services == null)
                    {
                        _Services = new cInflatable(this, 6430);
                        _Services.Item.SetValue(InflatableItems.Services);
                        _Services.Margins = Appraisal.ServicesInflationMargin;
                    }
                    return _Services;
                    
                // The two market sales value entries follow the same pattern, but take
                // ResMsvMargin and ComMsvMargin rather than an InflationMargin property.
                case InflatableItems.ResidentialMarketSalesValues:
                    if (_ResidentialMarketSalesValues == null)
                    {
                        _ResidentialMarketSalesValues = new cInflatable(this, 6430);
                        _ResidentialMarketSalesValues.Item.SetValue(InflatableItems.ResidentialMarketSalesValues);
                        _ResidentialMarketSalesValues.Margins = Appraisal.ResMsvMargin;
                    }
                    return _ResidentialMarketSalesValues;
                    
                case InflatableItems.CommercialMarketSalesValues:
                    if (_CommercialMarketSalesValues == null)
                    {
                        _CommercialMarketSalesValues = new cInflatable(this, 6430);
                        _CommercialMarketSalesValues.Item.SetValue(InflatableItems.CommercialMarketSalesValues);
                        _CommercialMarketSalesValues.Margins = Appraisal.ComMsvMargin;
                    }
                    return _CommercialMarketSalesValues;
                    
                case InflatableItems.Management:
                    if (_Management == null)
                    {
                        _Management = new cInflatable(this, 6430);
                        _Management.Item.SetValue(InflatableItems.Management);
                        _Management.Margins = Appraisal.ManagementMargin;
                    }
                    return _Management;
                    
                case InflatableItems.Maintenence:
                    if (_Maintenence == null)
                    {
                        _Maintenence = new cInflatable(this, 6430);
                        _Maintenence.Item.SetValue(InflatableItems.Maintenence);
                        _Maintenence.Margins = Appraisal.MaintenanceMargin;
                    }
                    return _Maintenence;
                    
                case InflatableItems.Reinstatement:
                    if (_Reinstatement == null)
                    {
                        _Reinstatement = new cInflatable(this, 6430);
                        _Reinstatement.Item.SetValue(InflatableItems.Reinstatement);
                        _Reinstatement.Margins = Appraisal.ReinstatementMargin;
                    }
                    return _Reinstatement;
                    
                // AnotherAllowance is paired with the appraisal's OtherAllowanceMargin, so the
                // field name and the margin property name do not match here.
                case InflatableItems.AnotherAllowance:
                    if (_AnotherAllowance == null)
                    {
                        _AnotherAllowance = new cInflatable(this, 6430);
                        _AnotherAllowance.Item.SetValue(InflatableItems.AnotherAllowance);
                        _AnotherAllowance.Margins = Appraisal.OtherAllowanceMargin;
                    }
                    return _AnotherAllowance;
                    
                case InflatableItems.MajorRepairs:
                    if (_MajorRepairs == null)
                    {
                        _MajorRepairs = new cInflatable(this, 6430);
                        _MajorRepairs.Item.SetValue(InflatableItems.MajorRepairs);
                        _MajorRepairs.Margins = Appraisal.MajorRepairsMargin;
                    }
                    return _MajorRepairs;

                // Any category outside the twelve handled above returns null and caches nothing,
                // so callers must check the result before using it.
                default:
                    return null;
            }

        }

        /// <summary>
        /// Recalculates only the entries that already exist. It never creates one, so a category
        /// first requested after this call is not covered by it.
        /// </summary>
        public void RecalculateInflationRates()
        {
            // Each null check skips a category that was never requested. Calling this before any
            // GetInflatable call therefore does nothing, and the entries are always visited in
            // field order.
            if (_ResidentialRent != null) _ResidentialRent.RecalculateInflationRates();
            if (_CommercialRent  != null) _CommercialRent.RecalculateInflationRates();
            if (_GroundRent  != null) _GroundRent.RecalculateInflationRates();
            if (_OtherIncome  != null) _OtherIncome.RecalculateInflationRates();
            if (_Services  != null) _Services.RecalculateInflationRates();
            if (_ResidentialMarketSalesValues  != null) _ResidentialMarketSalesValues.RecalculateInflationRates();
            if (_CommercialMarketSalesValues  != null) _CommercialMarketSalesValues.RecalculateInflationRates();
            if (_Management  != null) _Management.RecalculateInflationRates();
            if (_Maintenence  != null) _Maintenence.RecalculateInflationRates();
            if (_Reinstatement  != null) _Reinstatement.RecalculateInflationRates();
            if (_AnotherAllowance  != null) _AnotherAllowance.RecalculateInflationRates();
            if (_MajorRepairs  != null) _MajorRepairs.RecalculateInflationRates();
        }
    }
}
