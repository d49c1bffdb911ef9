using System;
using System.Linq;
using LandscapeHelper;
using MibeTo;
using ProValLS.BusinessRules;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// A cell of the funding sheet: the grants of one source for the dwelling types of one product type (in total,
    /// per unit or per person), or the notes of the source. A change the user makes goes back into the grants of
    /// those dwelling types.
    /// </summary>
    public class FundingCell
    {
        /// <summary>
        /// Holds the cell whose LightSubsidy storage both shows the value and reports the user's
        /// edits.
        /// </summary>
        private Cell _cell;
        private AnalysisType _divisor;

        public FundingCell(cBusinessAppraisal appraisal)
        {
            Appraisal = appraisal;
        }

        public cBusinessAppraisal Appraisal { get; private set; }

        public Funding Funding { get; set; }

        public string ProductType { get; set; }

        public string FundingSource { get; set; }

        public Cell Cell
        {
            get { return _cell; }
            set
            {
                _cell = value;
                // Only a LightSubsidy storage is hooked up; a cell with any other storage only
                // displays and never writes back.
                var storage = value == null ? null : value.Storage as LightSubsidy;
                if (storage != null)
                    storage.Changed += (s, e) => WriteBack(storage.Value);
            }
        }

        private LightSubsidy Storage
        {
            get { return Cell == null ? null : Cell.Storage as LightSubsidy; }
        }

        /// <summary>
        /// Shows the funding of the source for the product type, divided as the sheet says.
        /// </summary>
        public void CalculateValue(AnalysisType divisor)
        {
            // Remembered so that WriteBack reads an edit in the same division as the value last
            // shown.
            _divisor = divisor;
            if (Storage == null)
                return;

            if (divisor == AnalysisType.Notes)
            {
                Storage.Show(Funding.GetFundingNotes(FundingSource));
                return;
            }

            decimal? amount = Funding.GetFundingAmount(FundingSource, ProductType);
            // Example: 120000 of funding over 4 units shows 30000 per unit. Total divides by 1.
            decimal by = divisor == AnalysisType.Unit ? Funding.SumUnits(ProductType)
                : divisor == AnalysisType.Person ? Funding.SumPersons(ProductType) : 1;
            // A missing amount or a zero unit or person count shows an empty cell instead of
            // dividing by zero.
            Storage.Show(amount == null || by == 0 ? null : (object)Converter.DivideWithPrecision(amount.Value, by));
        }

        /// <summary>
        /// The grants of the source of the dwelling types of the product type.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Tuple<cUnitType, cSubsidyValue>> Grants()
        {
            return Appraisal.ValidUnits
                .Where(u => u.DrabetroProductTypeObject.GetValue() != null && u.DrabetroProductTypeObject.GetValue().ptName == ProductType)
                .SelectMany(u => u.UnitGrantInput.Where(g => g.Source.GetValue() == FundingSource).Select(g => Tuple.Create(u, g)));
        }

        /// <summary>
        /// Notes go to the comments of the source's grants; an amount is shared out as a grant per unit (the same
        /// for each unit of the product type, or for each person of a dwelling type per person).
        /// </summary>
        private void WriteBack(object value)
        {
            if (_divisor == AnalysisType.Notes)
            {
                // Notes belong to the source as a whole, so every unit is updated, not only the
                // valid units of this product type.
                foreach (cUnitType unit in Appraisal.AllUnits)
                    foreach (cSubsidyValue grant in unit.UnitGrantInput.Where(g => g.Source.GetValue() == FundingSource))
                        grant.Source.Comments.Value = value as string;
                return;
            }

            decimal amount;
            // A value that is empty or not a number (current culture) is ignored and the grants
            // keep their amounts.
            if (value == null || !decimal.TryParse(value.ToString(), out amount))
                return;
            int units = Funding.SumUnits(ProductType);
            foreach (var grant in Grants().ToList())
            {
                switch (_divisor)
                {
                    case AnalysisType.Total:
                        // Grants are stored per unit, so a total is spread evenly: 120000 over 4
                        // units is 30000 each. With no units the grants stay unchanged.
                        if (units != 0)
                            grant.Item2.Amount.SetValue(Converter.DivideWithPrecision(amount, units) ?? 0);
                        break;
                    case AnalysisType.Unit:
                        grant.Item2.Amount.SetValue(amount);
                        break;
                    case AnalysisType.Person:
                        // Example: 500 per person for a dwelling type of 3 persons gives 1500 per
                        // unit. Unknown persons give 0.
                        grant.Item2.Amount.SetValue(amount * (grant.Item1.Persons.GetValue() ?? 0));
                        break;
                }
            }
            // Runs once, after every grant is set.
            Funding.RecalculateAndRebuild();
        }
    }
}
