using System;
using System.Collections.Generic;
using System.Linq;
using DRABETRO.BL.Core;
using Landscape;
using LandscapeHelper;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

/*
 * In this file are cProValBase inheritors i.e. those classes 
 * helpful directly to this implementation of Landscape.
 * 
 * A tool should use cProValBase when it wants to store specific stuff
 * but should use cLocalCalculator when it needs to update "correctly"
 */

namespace ProValLS.BusinessRules
{
    /*
		--------------------------------------------------------------------
		cPrivateFinance
		A finance object e.g. grant
		--------------------------------------------------------------------
	*/

	public class cPrivateFinance : cProValBase
	{
		private cPrivateFinances				PrivateFinances;
		internal int							SumUnits;
		internal bool							IsAppraisal;

        // queue node variables below are used to allow deterministic queued calculations
        // should be named QueueNode_propertyName
        // they require attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.DependsAttribute)] or [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.AffectsAttribute)]
        // if using attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.DependsAttribute)] also requires attribute [DependsOn(nameof(propertyName))] on method which should be queued
        // if using attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.AffectsAttribute)] also requires attribute [AffectsAttribute(nameof(propertyName))] on method which should be queued should be queued
        public QueueNode QueueNode_Month1SalesChanged { get; set; }
        public QueueNode QueueNode_FutureSalesChanged { get; set; }
        public QueueNode QueueNode_SchemeCostAdjustmentChanged { get; set; }
        public QueueNode QueueNode_SchemeCostAdjustmentReasonChanged { get; set; }
        public QueueNode QueueNode_CapitalContributionChanged { get; set; }
        public QueueNode QueueNode_SubsidyChanged { get; set; }
        /// <summary>
        /// SchemeCostAdjustmentChanged2 and CapitalContributionChanged2 depend on the same PropIDs
        /// as their unnumbered methods. Each queued method has its own node, named after the
        /// method.
        /// </summary>
        public QueueNode QueueNode_SchemeCostAdjustmentChanged2 { get; set; }
        public QueueNode QueueNode_CapitalContributionChanged2 { get; set; }
        public QueueNode QueueNode_NetLoanChanged { get; set; }
        public QueueNode QueueNode_SchemeCostChanged { get; set; }
        public QueueNode QueueNode_MarketSalesValueChanged { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public cPrivateFinance(ICalculator parent, int propID) : this(parent, null, propID)
		{
		}

		/// <summary>
		/// ctor - called only by tests, to allow reflection over the method referenced by parentProperty
		/// </summary>
		public cPrivateFinance(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, null, null)
		{
		}

		protected override void PrepareInitialisation(ICalculator parent)
		{
			// The direct parent, not its ParentElement, must be a cPrivateFinances. Any other
			// parent makes construction throw ArgumentException.
			PrivateFinances = parent as cPrivateFinances;
			if (PrivateFinances == null) throw new ArgumentException("I expected \"parent.ParentElement\" to be a cPrivateFinances.");
		}

		//----------------------------------------------------------------
		//		Passed in
		// Setup in  the calling function then pass to calculator - we do not
		// set any of these below unless the user changes values here
		//----------------------------------------------------------------

		/// <summary>Product Type (makes it easier to reference Unit Types so I can sum things)</summary>
		[PropID(6391)]
		public Answer<Interfaces.IProductType> ProductType { get; internal set; }

		/// <summary>Header e.g. Private Sale</summary>
		[PropID(6390)]
		public Answer<string> Header { get; internal set; }

		/// <summary>Colour for graph</summary>
		[PropID(6414)]
		public Bindable<System.Windows.Media.Brush> Colour { get; internal set; }

		/// <summary>MSV</summary>
		[PropID(6392)]
		public Answer<decimal> MarketSalesValue { get; internal set; }

		/// <summary>TSC (actually DRC)</summary>
		[PropID(6393)]
		public Answer<decimal> SchemeCost { get; internal set; }

		/// <summary>Subsidy</summary>
		[PropID(6394)]
		public Answer<decimal> Subsidy { get; internal set; }

		/// <summary>Scheme Cost Adjustment</summary>
		[PropID(6395)]
		public Answer<decimal> SchemeCostAdjustment { get; internal set; }

		/// <summary>Scheme Cost Adjustment Reason</summary>
		[PropID(6396)]
		public Answer<string> SchemeCostAdjustmentReason { get; internal set; }

		/// <summary>Capital Contribution</summary>
		[PropID(6397)]
		public Answer<decimal> CapitalContribution { get; internal set; }

		/// <summary>Mortgage Availability</summary>
		[PropID(6398)]
		public Answer<decimal> NetLoan { get; internal set; }

		/// <summary>Month 1 Share Sales</summary>
		[PropID(6399)]
		public Answer<decimal> Month1Sales { get; internal set; }

		/// <summary>Future Share Sales</summary>
		[PropID(6400)]
		public Answer<decimal> FutureSales { get; internal set; }

		//----------------------------------------------------------------
		//		Calculated

		/// <summary>SchemeCost % MSV</summary>
		[PropID(6401)]
		public Answer<decimal> SchemeCostPcMSV { get; internal set; }

		/// <summary>Subsidy % TSC</summary>
		[PropID(6402)]
		public Answer<decimal> SubsidyPcTSC { get; internal set; }

		/// <summary>Subsidy % MSV</summary>
		[PropID(6403)]
		public Answer<decimal> SubsidyPcMSV { get; internal set; }

		/// <summary>Scheme Cost Adjustment % TSC</summary>
		[PropID(6404)]
		public Answer<decimal> SchemeCostAdjustmentPcTSC { get; internal set; }

		/// <summary>Scheme Cost Adjustment % MSV</summary>
		[PropID(6405)]
		public Answer<decimal> SchemeCostAdjustmentPcMSV { get; internal set; }

		/// <summary>Capital Contribution % TSC</summary>
		[PropID(6406)]
		public Answer<decimal> CapitalContributionPcTSC { get; internal set; }

		/// <summary>Capital Contribution % MSV</summary>
		[PropID(6407)]
		public Answer<decimal> CapitalContributionPcMSV { get; internal set; }

		/// <summary>NetLoan % TSC</summary>
		[PropID(6408)]
		public Answer<decimal> NetLoanPcTSC { get; internal set; }

		/// <summary>NetLoan % MSV</summary>
		[PropID(6409)]
		public Answer<decimal> NetLoanPcMSV { get; internal set; }

		/// <summary>Month1 Share Sales % TSC</summary>
		[PropID(6410)]
		public Answer<decimal> Month1SalesPcTSC { get; internal set; }

		/// <summary>Month1 Share Sales % MSV</summary>
		[PropID(6411)]
		public Answer<decimal> Month1SalesPcMSV { get; internal set; }

		/// <summary>Future Share Sales % TSC</summary>
		[PropID(6412)]
		public Answer<decimal> FutureSalesPcTSC { get; internal set; }

		/// <summary>Future Share Sales % MSV</summary>
		[PropID(6413)]
		public Answer<decimal> FutureSalesPcMSV { get; internal set; }

		//----------------------------------------------------------------
		//		Functions

		/// <summary>
		/// ClearValues
		/// </summary>
		public void ClearValues()
		{
			// Resets the entered amounts and the adjustment reason only. ProductType, Header and
			// Colour keep their values.
			MarketSalesValue.SetValue(0);
			SchemeCostAdjustment.SetValue(0, false);
			SchemeCost.SetValue(0);
			CapitalContribution.SetValue(0, false);
			SchemeCostAdjustmentReason.SetValue(null);
			Subsidy.SetValue(0);
			NetLoan.SetValue(0);
			Month1Sales.SetValue(0);
			FutureSales.SetValue(0);
		}

		/// <summary>
		/// SchemeCostAdjustmentChanged
		/// </summary>
		[DependsOn(6395)]
		public void SchemeCostAdjustmentChanged()
		{
			// Without a ProductType there is no key to pass the change to the parent collection,
			// so it returns without doing anything.
			if (ProductType.GetValue() == null) return;
			PrivateFinances.UpdateSchemeCostAdjustment(ProductType.GetValue(), SchemeCostAdjustment.GetValue());
		}

		/// <summary>
		/// SchemeCostAdjustmentReasonChanged
		/// </summary>
		[DependsOn(6396)]
		public void SchemeCostAdjustmentReasonChanged()
		{
			if (ProductType.GetValue() == null) return;
			PrivateFinances.UpdateSchemeCostAdjustmentReason(ProductType.GetValue(), SchemeCostAdjustmentReason.GetValue());
		}

		/// <summary>
		/// CapitalContributionChanged
		/// </summary>
		[DependsOn(6397)]
		public void CapitalContributionChanged()
		{
			if (ProductType.GetValue() == null) return;
			PrivateFinances.UpdateCapitalContribution(ProductType.GetValue(), CapitalContribution.GetValue());
		}

		/// <summary>
		/// SubsidyChanged
		/// </summary>
		[DependsOn(6394)]
		public void SubsidyChanged()
		{
			// Each percentage is Subsidy divided by its base. When Divide gives null, 0 is stored.
			SubsidyPcTSC.SetValue(Subsidy.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
			SubsidyPcMSV.SetValue(Subsidy.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
		}

		/// <summary>
		/// SchemeCostAdjustmentChanged2
		/// </summary>
		[DependsOn(6395)]
		public void SchemeCostAdjustmentChanged2()
		{
			// Runs on the same PropID 6395 as SchemeCostAdjustmentChanged. That one passes the
			// value up to the parent, and this one refreshes the local percentages.
			SchemeCostAdjustmentPcTSC.SetValue(SchemeCostAdjustment.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
			SchemeCostAdjustmentPcMSV.SetValue(SchemeCostAdjustment.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
		}

		/// <summary>
		/// CapitalContributionChanged2
		/// </summary>
		[DependsOn(6397)]
		public void CapitalContributionChanged2()
		{
			// Runs on the same PropID 6397 as CapitalContributionChanged and keeps only the local
			// percentages up to date.
			CapitalContributionPcTSC.SetValue(CapitalContribution.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
			CapitalContributionPcMSV.SetValue(CapitalContribution.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
		}

		/// <summary>
		/// NetLoanChanged
		/// </summary>
		[DependsOn(6398)]
		public void NetLoanChanged()
		{
			NetLoanPcTSC.SetValue(NetLoan.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
			NetLoanPcMSV.SetValue(NetLoan.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
		}

		/// <summary>
		/// SchemeCostChanged
		/// </summary>
		[DependsOn(6393)]
		[DependsOn(6049)]
		public void SchemeCostChanged()
		{
			// SchemeCost is the divisor of every "% TSC" field and the dividend of
			// SchemeCostPcMSV, so all of them are recomputed here. It also runs on PropID 6049.
			SchemeCostPcMSV.SetValue(SchemeCost.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            SubsidyPcTSC.SetValue(Subsidy.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
            SchemeCostAdjustmentPcTSC.SetValue(SchemeCostAdjustment.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
            CapitalContributionPcTSC.SetValue(CapitalContribution.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
            NetLoanPcTSC.SetValue(NetLoan.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
            Month1SalesPcTSC.SetValue(Month1Sales.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
            FutureSalesPcTSC.SetValue(FutureSales.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
        }

        /// <summary>
        /// MarketSalesValueChanged
        /// </summary>
        [DependsOn(6392)]
        [DependsOn(6049)]
        public void MarketSalesValueChanged()
        {
            // MarketSalesValue is the divisor of every "% MSV" field, so all of them are
            // recomputed here. It also runs on PropID 6049.
            SchemeCostPcMSV.SetValue(SchemeCost.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            SubsidyPcMSV.SetValue(Subsidy.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            SchemeCostAdjustmentPcMSV.SetValue(SchemeCostAdjustment.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            CapitalContributionPcMSV.SetValue(CapitalContribution.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            NetLoanPcMSV.SetValue(NetLoan.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            Month1SalesPcMSV.SetValue(Month1Sales.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
            FutureSalesPcMSV.SetValue(FutureSales.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
        }

		/// <summary>
		/// Month1SalesChanged
		/// </summary>
		[DependsOn(6399)]
		public void Month1SalesChanged()
		{
			Month1SalesPcTSC.SetValue(Month1Sales.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
			Month1SalesPcMSV.SetValue(Month1Sales.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
		}

		/// <summary>
		/// FutureSalesChanged
		/// </summary>
		[DependsOn(6400)]
		public void FutureSalesChanged()
		{
			FutureSalesPcTSC.SetValue(FutureSales.GetValue().Divide(SchemeCost.GetValue()).GetValueOrDefault(0));
			FutureSalesPcMSV.SetValue(FutureSales.GetValue().Divide(MarketSalesValue.GetValue()).GetValueOrDefault(0));
		}

		/// <summary>
		/// ComputeNetLoan
		/// Called by the tool when the loan changes in a unit type
		/// Note that this can be called regardless of where in the cycle we are
		/// </summary>
		public void ComputeNetLoan()
		{
			// Sums NetLoan times SafeUnits over the unit types with the same ptID. Two matching
			// unit types of 50,000 x 4 and 60,000 x 2 give 320,000.
			if (ProductType.GetValue() == null) return;

			decimal l = 0;
			foreach (cUnitType ut in PrivateFinances.Appraisal.UnitTypes)
			{
				Interfaces.IProductType ut_type = ut.DrabetroProductTypeObject.GetValue();
				if (ut_type == null)
				{
					// A missing product type is worked out once before the unit type is skipped.
					ut.CalculateDrabetroProductTypeObject();
					ut_type = ut.DrabetroProductTypeObject.GetValue();
				}
				// we allow ptID to be null, so I can ignore unit types with no data
				if (ut_type == null) continue;
				if (ut_type.ptID != ProductType.GetValue().ptID) continue;
				l += (decimal)ut.NetLoan * (decimal)ut.SafeUnits;
			}

			// NetLoan is set and the parent refreshed only when the total really changes. Repeat
			// calls with the same loans leave everything as it is.
			if (!NetLoan.GetValue().IsEquivalentTo(l))
			{
				NetLoan.SetValue(l);
				PrivateFinances.UpdateValues();
			}
		}

		//----------------------------------------------------------------
		//		Serialisation/DeSerialisation

		/// <summary>
		/// saxDeferDeserilisationAttribute
		/// </summary>
		public override bool saxDeferDeserilisationAttribute(string name)
		{
			// ProductType is read last because its saved value is only a key into AllProductData.
			List<string> names = new List<string>(new string[] { "ProductType" });
			return names.Contains(name);
		}

		/// <summary>
		/// saxFinishDeferredSerialisation
		/// </summary>
		public override void saxFinishDeferredSerialisation(string name, string value)
		{
			if (name == "ProductType")
			{
				// The saved value is the key used to look up the product type object in
				// AllProductData.
				ProductType.SetValue(AllProductData[value]);
			}
		}

		/// <summary>
		/// saxFinishDeferredSerialisation
		/// </summary>
		public override void saxFinishDeferredSerialisation()
		{
			base.saxFinishDeferredSerialisation();
		}

        /// <summary>
        /// dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base.Dispose, so the link to the parent collection is dropped.
            PrivateFinances = null;
        }
    }


    /*
	    --------------------------------------------------------------------
	    toYears
	    --------------------------------------------------------------------
    */
    [PriorityQueue(PriorityQueues.PriorityQueueLevel1Item)]
    public class ToYear : cProValBase
    {
        // queue node variables below are used to allow deterministic queued calculations
        // should be named QueueNode_propertyName
        // they require attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.DependsAttribute)] or [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.AffectsAttribute)]
        // if using attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.DependsAttribute)] also requires attribute [DependsOn(nameof(propertyName))] on method which should be queued
        // if using attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.AffectsAttribute)] also requires attribute [AffectsAttribute(nameof(propertyName))] on method which should be queued should be queued
        public QueueNode QueueNode_CalculateIgnore { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public ToYear(ICalculator parent, int propID) : this(parent, null, propID)
        {
        }

        /// <summary>
        /// Year starts at MAX_LTCF_YEARS. Only ToYearsBase&lt;ToYear&gt; and
        /// ToYearsBase&lt;ToYearMargin&gt; parents get their cache cleared when Year or Value
        /// changes; any other parent gets no hook. The parent must not be null, since GetType is
        /// called on it.
        /// </summary>
        public ToYear(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, null, null)
        {
            Year.Value.Value = (short)Helper.MAX_LTCF_YEARS; // set this so when I add to SET "serializeZeros = false" makes sense
            Value.serializeZeros = true;

            // this is partially here, but also testApp wants to turn off parentArrayUpdates
            // so we do need to make use of it in that test app......
            Type t = parent.GetType();
            if (typeof(ToYearsBase<ToYear>).IsAssignableFrom(t))
            {
                Year.Value.SetExtraWorkOnChange(((ToYearsBase<ToYear>)parent).InvalidateCache);
                Value.Value.SetExtraWorkOnChange(((ToYearsBase<ToYear>)parent).InvalidateCache);
            }
            else if (typeof(ToYearsBase<ToYearMargin>).IsAssignableFrom(t))
            {
                Year.Value.SetExtraWorkOnChange(((ToYearsBase<ToYearMargin>)parent).InvalidateCache);
                Value.Value.SetExtraWorkOnChange(((ToYearsBase<ToYearMargin>)parent).InvalidateCache);
            }
        }

        //----------------------------------------------------------------
        //		PropIDs - don't reset as this object is created with values at the defaults
        //----------------------------------------------------------------

        /// <summary>From (used when saving)</summary>
        [PropID(6382)]
        public AnswerLight<short> FromYear { get; set; }

        /// <summary>Year</summary>
        [PropID(6383)]
        public Answer<short> Year { get; set; }

        /// <summary>Ignore (not saved)</summary>
        [PropID(6385)]
        public AnswerLight<bool> Ignore { get; set; }

        /// <summary>Value</summary>
        [PropID(6384)]
        public Answer<decimal?> Value { get; set; }

        //----------------------------------------------------------------
        //		Functions
        //----------------------------------------------------------------

        /// <summary>
        /// computeIgnore
        /// </summary>
        [DependsOn(6384)]
        public void CalculateIgnore()
        {
            // Ignore is cleared at the first change of Value after it was set, and TriggerUpdates
            // then sends out the updates that were held back.
            if (Ignore.GetValue() == true)
            {
                Ignore.SetValue(false);
                Value.TriggerUpdates(); // update all unupdated values
            }
        }

        public override void saxFinishDeferredSerialisation()
        {
            base.saxFinishDeferredSerialisation();
            // Runs after base deserialisation, so no loaded item keeps Ignore set.
            CalculateIgnore();
        }
    }

    /*
	    --------------------------------------------------------------------
	    cRent
	    --------------------------------------------------------------------
    */
    [PriorityQueue(PriorityQueues.PriorityQueueLevel1Item)]
    public class cRent : ToYear
    {
        // queue node variables below are used to allow deterministic queued calculations
        // should be named QueueNode_propertyName
        // they require attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.DependsAttribute)] or [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.AffectsAttribute)]
        // if using attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.DependsAttribute)] also requires attribute [DependsOn(nameof(propertyName))] on method which should be queued
        // if using attribute [QueueNodeAttribute(QueueNodeAttribute.QueueNodeTypes.AffectsAttribute)] also requires attribute [AffectsAttribute(nameof(propertyName))] on method which should be queued should be queued
        public QueueNode QueueNode_CorrectCalcMethod { get; set; }
        /// <summary>
        /// The node names follow the queued methods CorrectCalcMethod and CheckCalcMethod.
        /// </summary>
        public QueueNode QueueNode_CheckCalcMethod { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public cRent(ICalculator parent, int propID) : this(parent, null, propID)
        {
        }

        public cRent(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            // Makes a zero Amount still be written when saving.
            Amount.serializeZeros = true;
        }

        //----------------------------------------------------------------
        //		PropIDs - don't reset as this object is created with values at the defaults
        //----------------------------------------------------------------

        /// <summary>Amount (still raw i.e. not multiplied by 52/12)</summary>
        [PropID(6667)]
        public Answer<decimal> Amount { get; internal set; }

        /// <summary>Calc Method</summary>
        [PropID(6668)]
        public Answer<string> CalcMethod { get; internal set; }

        /// <summary>After deserialisation</summary>
        public override void AfterDeserialize()
        {
            // Old method names are replaced before base.AfterDeserialize runs, so the base sees
            // only the current names.
            CorrectCalcMethod();
            base.AfterDeserialize();
        }

        /// <summary>
        /// Remove Target and replace with 100% Target because I wasn't being consistent before - grrr
        /// </summary>
        [DependsOn(6668)]
        public void CorrectCalcMethod()
        {
            // The comparisons ignore case, so "target" also becomes "100% Target". A null method
            // or any other name is left as it is.
            if (string.Compare(CalcMethod.GetValue(), "Target", true) == 0)
            {
                CalcMethod.SetValue("100% Target");
                return;
            }
            if (string.Compare(CalcMethod.GetValue(), "Market", true) == 0)
            {
                CalcMethod.SetValue("100% Market");
                return;
            }
            if (string.Compare(CalcMethod.GetValue(), "Rent Cap", true) == 0)
            {
                CalcMethod.SetValue("100% Rent Cap");
                return;
            }
        }

        /// <summary>The format of the calculation used for Amount</summary>
        [JsonIgnore]
        [XmlIgnore]
        [PropID(6669)]
        public AnswerLight<string> AmountFormat { get; internal set; }

        /// <summary>
        /// Sets the calc method to "£ per week" when a value exists but no method was set
        /// </summary>
        [DependsOn(6384)]
        public void CheckCalcMethod()
        {
            // Only the exact, case-sensitive "Not set" is replaced. A null or zero Value keeps it.
            if ((Value.GetValue() != null)
                && (Value.GetValue() != 0)
                && (CalcMethod.GetValue() == "Not set"))
            {
                CalcMethod.SetValue("£ per week");
            }
        }
    }

    /// <summary>
    /// Holds one cSubsidySource per known source, kept unique by ID and by Source name.
    /// </summary>
    public class cSubsidySources : ThreadSafeCollection<cSubsidySource>
    {
        private cAppraisalSharedProperies Appraisal;
        public QueueNode QueueNode_UpdateDetails { get; set; }

        /// <summary>
        /// ctor
        /// Needed to be extra certain this is getting created and did not come back from a SAX ColourData
        /// </summary>
        public cSubsidySources(ICalculator parent, int propID) : this(parent, null, propID)
        {
        }

        public cSubsidySources(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            // Fills the collection from AllSubsidySources on every construction.
            Initialise();
        }

        protected override void PrepareInitialisation(ICalculator parent)
        {
            Appraisal = parent as cAppraisalSharedProperies;
            // A parent of the wrong type is only logged. Appraisal then stays null and
            // UpdateDetails does nothing.
            if (Appraisal == null)
            {
                LandscapeHelper.Helper.WriteToLog(() => { return "I expected \"parent\" to be a cBusinessAppraisal."; });
            }
        }

        public cSubsidySource GetSubsidySourceByID(Guid id)
        {
            // Matches on the linked source's ssID, not on the item's own ID. Items with no linked
            // source are skipped.
            return this.Where(source => source.SubsidySource.GetValue() != null && source.SubsidySource.GetValue().ssID == id).GetFirst();
        }


        [JsonIgnore]
        [XmlIgnore]
        public cSubsidySource this[Guid id]
        {
            get { return GetSubsidySourceByID(id); }
        }

        [JsonIgnore]
        [XmlIgnore]
        public override cSubsidySource this[string sourceName]
        {
            get
            {
                // The match ignores case, and the result is the first match's Unique, not the
                // match itself. A null sourceName throws NullReferenceException at ToLower.
                var objects = this.Where((source) => source.Source.GetValue()?.ToLower() == sourceName.ToLower());
                cSubsidySource obj = objects.GetFirst();
                cSubsidySource unique = obj?.Unique;
                return unique;
            }
        }

        public List<string> GetUniqueListOfSourceNames()
        {
            // Sorted with the default culture-aware string order.
            return UniqueSources.Select(source => source.Source.GetValue()).OrderBy(a => a).ToList();
        }

        /// <summary>
        /// UniqueSources
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public IEnumerable<cSubsidySource> UniqueSources
        {
            // Source can be empty if its not been set which is an anomaly from pre dots tool
            get { return this.Where(source => !string.IsNullOrEmpty(source.Source.GetValue()) && source.DuplicateOf == null); }
        }

        public override void Add(cSubsidySource item)
        {
            // Only add when neither the ID nor the source name is already present
            if (!this.Any((ss) => ss.ID == item.ID)
                && !this.Any((ss) => ss.Source.GetValue() == item.Source.GetValue()))
            {
                base.Add(item);
            }
        }

        /// <summary>
        /// Initialise
        /// </summary>
        private void Initialise()
        {
            // Initialise Source
            lock (this)
            {
                // Sources are read in ssOrder order. Existing items are kept and only missing IDs
                // are appended, so running this again adds only new sources.
                List<Interfaces.ISubsidySource> subsidy_sources = cProValBase.AllSubsidySources.Values.OrderBy((s) => s.ssOrder).ToList();
                foreach (Interfaces.ISubsidySource ss in subsidy_sources)
                {
                    // I don't add here if !ss.ssActive or ss.Defunct anymore
                    // i.e. keep all subsidy sources

                    if (!this.Any((s) => s.ID == ss.ssID))
                    {
                        AddSS(ss);
                    }
                }
            }
        }
		/// <summary>
		/// UpdateSourcesFromDB
		/// </summary>
		public void UpdateSourcesFromDB()
		{
			Initialise();
		}
        private void AddSS(Interfaces.ISubsidySource ss)
        {
            // ID and SubsidySource are set before Add, since Add rejects an item by its ID and its
            // Source.
            cSubsidySource SSource = new cSubsidySource(this, 6416);
            SSource.ID.SetValue(ss.ssID);
            SSource.SubsidySource.SetValue(ss);
            SSource.SubsidySourceChanged();
            this.Add(SSource);
        }

        public void ResetTotals()
        {
            foreach (cSubsidySource source in this)
            {
                source.ResetTotals();
            }
		}
        /// <summary>
        /// UpdateDetails
        /// </summary>
        [Affects(6422)]
        [Affects(6424)]
        [Affects(6425)]
        [Affects(6426)]
        [Affects(6423)]
        public void UpdateDetails()
        {
            // The four ratios divide Total by units, persons, gross area and scheme cost. When
            // Divide gives null, 0 is stored.
            if (Appraisal == null) return;

            foreach (cSubsidySource sr in this)
            {
                sr.TotalPerUnit.SetValue(sr.Total.GetValue().Divide(Appraisal.SumUnits.GetValue()).GetValueOrDefault(0));
                sr.TotalPerPerson.SetValue(sr.Total.GetValue().Divide(Appraisal.TotalPersons.GetValue()).GetValueOrDefault(0));
                sr.TotalPerM2.SetValue(sr.Total.GetValue().Divide(Appraisal.GrossArea.GetValue()).GetValueOrDefault(0));
                sr.TotalPerTSC.SetValue(sr.Total.GetValue().Divide(Appraisal.TotalSchemeCost.GetValue()).GetValueOrDefault(0));
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Appraisal = null;
        }

		/// <summary>
		/// AfterDeserialization
		/// </summary>
		public override void AfterDeserialize()
        {
            base.AfterDeserialize();
        }

        internal void RemoveDuplicates()
        {
            List<string> uniqueNames = new List<string>();

            List<cSubsidySource> duplicates = new List<cSubsidySource>();

            // The first item with each Source name is kept, in enumeration order, and names are
            // compared case-sensitively.
            foreach (cSubsidySource ss in this)
            {
                // have already seen the same name
                if (uniqueNames.Contains(ss.Source))
                {
                    duplicates.Add(ss);
                }
                else
                {
                    uniqueNames.Add(ss.Source);
                }
            }

            // Removal waits until after the scan, because removing during the foreach would
            // invalidate the enumerator.
            foreach (cSubsidySource ss in duplicates)
            {
                this.Remove(ss);
            }
        }
    }
}
