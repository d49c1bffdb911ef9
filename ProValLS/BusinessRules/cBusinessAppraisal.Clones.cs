using System;
using System.Collections.Generic;
using System.Collections;
using DRABETRO.BL.Core;
using LandscapeHelper;
using ProValCashflow;
using Interfaces;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, IPhasable, IProVal, IHaveAppraisal, ICalculator, ICalculatorBase, ISerializable, IDisposable, ILogImbalanceError, ICashflowCellChanged
    {
        #region Overrides

        /// <summary>
        /// Gets the specified number of common copies i.e. clone(s) of the element, very efficiently.
        /// </summary>
        /// <param name="numberOfClones">The number of required clones or copies of this element/object.</param>
        /// <param name="parentElement">The parent or owning element of the new clones.</param>
        /// <returns>The new clones.</returns>
        /// <remarks>The clone or copy is deemed adopted by the caller (i.e. the "merging" of guids between same version objects is suppressed)</remarks>
        public override IList<ICalculator> Clones(int numberOfClones, ICalculator parentElement, CalculationWorker calculationWorker = null)
        {
            List<ICalculator> ICloneables = new List<ICalculator>();
            // The object is serialized once and replayed for every clone, so all copies start from
            // the same snapshot and Serialize runs only once. A zero or negative count returns an
            // empty list.
            string serialization = this.Serialize();

            for (int arrayIndex = 0; arrayIndex < numberOfClones; arrayIndex++)
            {
                cBusinessAppraisal newBusinessAppraisal = new cBusinessAppraisal(parentElement, -1, calculationWorker);
                // This passes true where Clone passes false. Per the summaries, that flag
                // separates adopted copies from ones that keep this object's Guid, so keep the two
                // paths distinct.
                newBusinessAppraisal.Deserialize(serialization, true);
                ICloneables.Add(newBusinessAppraisal);
            }

            return ICloneables;
        }

        /// <summary>
        /// Gets a copy i.e. clone of the element.
        /// </summary>
        /// <param name="parentElement">The parent or owning element of the new clone.</param>
        /// <returns>The new clone.</returns>
        /// <remarks>The clone or copy shares the same Guid (taking into account the clones' version number etc.)</remarks>
        public override ICalculator Clone(ICalculator parentElement, CalculationWorker calculationWorker = null)
        {
            string serialization = this.Serialize();

            cBusinessAppraisal clone = new cBusinessAppraisal(parentElement, null, -1, false, calculationWorker);

            clone.Deserialize(serialization, false);

            return clone;
        }


        private static LandscapeHelper.SeriesInfo GetSummaryForLTV(cLoan loan)
        {
            return cBusinessAppraisal.GetSecondaryRatioSummary(
                $"Loan To Value Ratio - {loan.Name}",
                loan.LoanToValueSequence);
        }

        private static LandscapeHelper.SeriesInfo GetSecondaryRatioSummary(
            string displayName, 
            Dictionary<byte, decimal> sequence)
        {
            var info = new LandscapeHelper.SeriesInfo()
            {
                IsVisible = false,
                DisplayName = displayName,
                Type = SeriesType.ltv,
                XFormat = "MM/yyyy",
                YFormat = "%",
                YAxis = YAxis.right,
            };

            byte count = 1;

            // This emits points 1 to sequence.Count but never reaches MAX_LTCF_YEARS. A null
            // sequence yields MAX_LTCF_YEARS - 1 zero points. Keys must run from 1 to Count
            // without gaps, or the indexer throws KeyNotFoundException. A 5-entry sequence gives
            // points 1 to 5.
            while (count <= (sequence != null ? sequence.Count : Helper.MAX_LTCF_YEARS) && 
                count < Helper.MAX_LTCF_YEARS)
            {
                decimal value = sequence != null ? sequence[count] : 0;

                info.Points.Add(new SeriesPoint(count,
                    (double)value));

                count++;
            }

            return info;
        }

        private static Object LocalAuthorityLock = new Object();

        private static int? maxColumns = null;

        private static decimal? _maxIRR = null;

        #endregion

        #region Funding
        private class SubsidyCheckerHelper
        {
            public string Source { get; set; }
            public string Type { get; set; }
        }

        #region Local Variables

        private delegate void LoanUpdater();

        #endregion

        #endregion
    }

    public  class DualCashflowToSingleCashflowConverter
    {
        public static void Convert(IEditableAppraisal appraisal)
        {
            var ba = cBusinessAppraisal.Load(appraisal, appraisal.aID, false, true);
            Convert(ba);
            ba.Save(true);
        }

        /// <summary>
        /// Switches an appraisal to the combined cashflow view, with the long-term and development
        /// cashflows both hidden.
        /// </summary>
        public static void Convert(cBusinessAppraisal ba)
        {
            ba.ShowCombinedCashflow.SetValue(true);
            ba.HideLongTermCashflow.SetValue(true);
            ba.HideDevelopmentCashflow.SetValue(true);

            // Spreading data is copied before RunAllCalculations so that the recalculated figures
            // include it.
            ba.CopySpreadingDataFromDevCashflow(true);
            ba.RunAllCalculations();
        }
    }
}
