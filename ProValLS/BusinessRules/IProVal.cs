/*
 * Declares the contracts and shared enums for an appraisal calculator. IProVal joins
 * IHaveAppraisal with ICalculator and exposes scheme identity, file and database location, saving,
 * the combined cashflow, unit types and LTCF data, plus error and warning collections. Most of its
 * values are wrapped in Answer or AnswerLight types rather than exposed as plain values. Two
 * delegates carry status-update and add-tab events, and the helper enums name sections, options
 * and categories used elsewhere in the calculation.
 */
#region Usings
using System;
using System.Collections.Generic;
using DRABETRO.BL.Core;
using ProValCashflow;
using Interfaces;

using SelleRia;
using System.Windows;
using LandscapeHelper;
#endregion

namespace ProValLS.BusinessRules
{
    public delegate void UpdateStatusEventHandler(object sender, UpdateStatusEventArgs e);

    public interface IHaveAppraisal
    {
        IEditableAppraisal Appraisal { get; }
        Guid GetID();
        string GetSchemeName();
    }

    public delegate void cAddTabEventHandler(object sender, cAddTabEventArgs e);

    public interface IProVal : IHaveAppraisal, ICalculator
    {
        DRABETRO.BL.Core.Answer<string> SchemeName { get; }
        DRABETRO.BL.Core.AnswerLight<Guid> ID { get; }
        string FilePath { get; set; }
        string DatabaseName { get; set; }

        string Save(bool forceSaveEvenIfReadOnly);

        CombinedCashflow Cashflow { get; }

        bool StartedEditing { get; set; }

        DRABETRO.BL.Core.AnswerLight<string> VersionDescr { get; }

        DRABETRO.BL.Core.Answer<bool> UseCalculatedTCI { get; }

        cUnitTypes UnitTypes { get; }


        ILTCFInfo GetLTCF();

        IEnumerable<cSubsidySource> GetUniqueSubsidySources();
        List<SeriesInfo> GetLTCFChartCollection();

        DRABETRO.BL.Core.AnswerCollection ErrorsCollection { get; }
        DRABETRO.BL.Core.AnswerCollection WarningsCollection { get; }

        /// <summary>
        /// Called to set up the answer properties; NotifyAddTab raises the add-tab event with the
        /// given arguments.
        /// </summary>
        void InitAnswerProperties();

        void NotifyAddTab(cAddTabEventArgs e);
    }

    #region Helpers
    public enum DevCashSections
    {
        /// <summary>
        /// None uses -1, outside the 0-based section numbers, so it never matches a real section.
        /// </summary>
        None = -1,
        Subsidy = 0,
        Sales = 1,
        AcquistionCosts = 2,
        /// <summary>
        /// Both spellings share the value 2 and compare equal; Enum.ToString for 2 may return
        /// either name.
        /// </summary>
        AcquisitionCosts = 2,
        WorksCosts = 3,
        FeeCosts = 4,
        /// <summary>
        /// FeeCosts and FeesCosts share 4 in the same way.
        /// </summary>
        FeesCosts = 4,
        OtherCosts = 5,
        Handovers = 6,
        /// <summary>
        /// CashflowAndInterest is a value separate from Cashflow and Interest, which follow as 8
        /// and 9.
        /// </summary>
        CashflowAndInterest = 7,
        Cashflow=8,
        Interest=9,
        CumulativeCashflow = 10
    }

    [Serializable()]
    public enum NPVCalculationOptions
    {
        /// <summary>
        /// Unknown is 0, so an unset field holds it.
        /// </summary>
        Unknown,
        /// <summary>
        /// The attribute gives a resource key for the option's display text.
        /// </summary>
        [LocalizableDescription("NPVCalculationOption_NetRentPlusCapValMinusLoan")]
        NetRentPlusCapValMinusLoan,
        [LocalizableDescription("NPVCalculationOption_Cashflow")]
        Cashflow
    }

    public enum cConsolidationBehaviourTypes
    {
        /// <summary>
        /// None is 0, the value of an unset field.
        /// </summary>
        None,
        Sum,
        Max,
        Min,
        First,
        Last,
        Average
    }
    public enum AffordabilityDepositChoices
    {
        None,
        PcFullMSV,
        PcEquity,
        UserSum
    }
    public enum Allowances
    {
        ServiceCharges,
        GroundRent,
        Voids,
        ManagingAgent,
        RSLManagement,
        Maintenence,
        ServicesCost,
        ReinstatementCost,
        OtherAllowance,
        MajorRepairs,
        OtherIncome
    }

    public enum InflatableItems
    {
        ResidentialRent,
        CommercialRent,
        GroundRent,
        Services,
        ResidentialMarketSalesValues,
        CommercialMarketSalesValues,
        Management,
        Maintenence,
        Reinstatement,
        AnotherAllowance,
        MajorRepairs,
        OtherIncome,
        KeyItems,
        ExitValueYieldUpToFirstMarketSale,
        ExitValueEarningsUpToFirstMarketSale
    }

    public enum CostCategory
    {
        Acquisition,
        Works,
        Fee,
        Other,
        CapitalReceipts,
        Subsidy
    }

    public enum DependencyGraphType
    {
        Line, Bar
    }
    #endregion
}
