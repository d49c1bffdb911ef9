/*
 * Builds a dependency graph for one calculated answer: on a thread-pool thread it clones the
 * appraisal, steps a chosen input answer through a range of candidate values on the clone,
 * recalculates after each, and collects each (input, output) pair in a DependencyGraphItems built
 * around the caller's plotter. The candidate values depend on the input's runtime type, and a
 * multiplier widens or narrows the step. The matching answers in the clone are found by recording
 * the property path from the original answer up to this appraisal and replaying it on the clone.
 * The rest of the class body is QueueNode auto-properties, one for each named calculation step,
 * grouped by region.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using System.Security.Policy;
using System.Reflection;
using System.IO.IsolatedStorage;
using System.Threading;
using ProValCashflow;

namespace ProValLS.BusinessRules
{
	public partial class cBusinessAppraisal : cAppraisalSharedProperies, DRABETRO.BL.Core.IPhasable, IProVal, IHaveAppraisal, DRABETRO.BL.Core.ICalculator, ILogImbalanceError, ICashflowCellChanged
	{
		/// <summary>
		/// Caps getTextInputs at the first 20 combo items, so a long drop-down yields at most 20
		/// graph points.
		/// </summary>
		private const int MAX_ITEMS = 20;
		public bool UseParallelUnitExecution = false;
		private List<string> _simpleCostInputTypes = null;

		//local authorities
		public DRABETRO.BL.Core.ThreadSafeLinkedList<string> _LocalAuthorities = null;
		//grant rate types
		public DRABETRO.BL.Core.ThreadSafeLinkedList<string> _TCIGrantRateTypes = null;

		public const string DEPRECIATION_NONE = "None";
		public const string DEPRECIATION_BUILD = "Build Only";
		private string _oldPostcode;
		private int subsidyCalculatorsWaiting;
		private const int yearsInDropDown = 7;
		private const string UNIT_LEVEL = "Unit Level";
		private const string SCHEME_LEVEL = "Scheme Level";
		private const string COMBINED = "Combined";
		private const string ASSUMPTION = "Assumption";
		private Interfaces.IRentCaps _rentCapper;

		#region Dependency Graph
		/// <summary>
		/// Returns at once. The work runs on a thread-pool thread, and the arguments are packed
		/// into a list in the fixed order input, output, plotter, multiplier.
		/// computeGraphicalDependency reads them back by those indexes, so the two must change
		/// together.
		/// </summary>
		public void ComputeGraphicalDependency(DRABETRO.BL.Core.AnswerLightBase inputQuestion, DRABETRO.BL.Core.AnswerLightBase outputQuestion, IDependencyPlotter plotter, int multiplier)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(computeGraphicalDependency), new List<object>() { inputQuestion, outputQuestion, plotter, multiplier });
		}
		/// <summary>
		/// Chooses the chart style from the input question's answer type: Boolean inputs plot as
		/// bars and every other type plots as a line.
		/// </summary>
		private DependencyGraphType getType(Interfaces.IQuestion input)
		{
			switch (input.aqAnswerType)
			{
				case (int)Interfaces.AnswerType.Boolean:
					return DependencyGraphType.Bar;
				default:
					return DependencyGraphType.Line;
			}
		}
		/// <summary>
		/// Thread-pool body of ComputeGraphicalDependency. Every value is set on a disposable
		/// clone, so the answers of this appraisal are not changed by the sweep. The order is:
		/// clone, compute once, map both answers into the clone, capture the original input, then
		/// set each candidate and recompute before reading the output.
		/// </summary>
		private void computeGraphicalDependency(object state)
		{
			DRABETRO.BL.Core.AnswerLightBase input = (state as List<object>)[0] as DRABETRO.BL.Core.AnswerLightBase;
			DRABETRO.BL.Core.AnswerLightBase output = (state as List<object>)[1] as DRABETRO.BL.Core.AnswerLightBase;
			IDependencyPlotter plotter = (state as List<object>)[2] as IDependencyPlotter;
			// Unboxes the multiplier, so the fourth list entry must be a boxed int.
			int multiplier = (int)(state as List<object>)[3];

			Interfaces.IQuestion inputQuestion = input.__Question;
			Interfaces.IQuestion outputQuestion = output.__Question;

			// If either answer has no question, nothing is added to the graph and the method ends.
			if (inputQuestion == null || outputQuestion == null)
			{
				return;
			}
			DependencyGraphItems items = new DependencyGraphItems(getType(inputQuestion), plotter);
			// The clone is registered with this worker through Clones, so every
			// ComputeSynchronously call on it recalculates the clone.
			DRABETRO.BL.Core.CalculationWorker mainWorker = new DRABETRO.BL.Core.CalculationWorker(null);
			// Takes the only clone of a one-element request. The using block disposes it on every
			// exit, including the early returns below.
			using (cBusinessAppraisal clone = this.Clones(1, null, mainWorker)[0] as cBusinessAppraisal)
			{
				// Runs the clone's calculations once before any answer is read from it.
				mainWorker.ComputeSynchronously();
				// The original answers belong to this appraisal, so they are mapped to the clone's
				// equivalents by property path. Null means the path could not be replayed.
				DRABETRO.BL.Core.AnswerLightBase cloneInput = getSameAnswerInClone(this, input, clone);
				DRABETRO.BL.Core.AnswerLightBase cloneOutput = getSameAnswerInClone(this, output, clone); ;
				if (cloneInput == null || cloneOutput == null)
				{
					return;
				}
				// Answers that are not reached through a property are not graphed.
				if (cloneInput.ParentProperty == null || cloneOutput.ParentProperty == null)
				{
					return;
				}
				if (cloneInput is DRABETRO.BL.Core.AnswerBase)
				{
					// The input's format labels the axis headers and the output's format labels
					// the plotted values. The formats are only read from full AnswerBase
					// instances.
					items.HeaderFormat = (cloneInput as DRABETRO.BL.Core.AnswerBase).Format.Value;
				}
				if (cloneOutput is DRABETRO.BL.Core.AnswerBase)
				{
					items.ValueFormat = (cloneOutput as DRABETRO.BL.Core.AnswerBase).Format.Value;
				}

				// Captured before the loop so that the point matching the starting value can be
				// flagged as Original.
				object originalInput = cloneInput.GetAnswer();

				foreach (object input_item in getDependencyInputValues(cloneInput, multiplier))
				{
					// Each candidate is written, then recalculated synchronously before the output
					// is read, so every item pairs an input with the output it produced.
					cloneInput.SetAnswer(input_item);
					mainWorker.ComputeSynchronously();
					// The input is read back from the answer instead of using input_item, so the
					// point records the value the answer actually holds.
					DependencyGraphItem item = new DependencyGraphItem(cloneInput.GetAnswer(), cloneOutput.GetAnswer());
					// object.Equals on boxed values needs both the same type and the same value.
					// With currency inputs, only the unscaled middle entry matches.
					item.Original = object.Equals(input_item, originalInput);
					items.Add(item);
				}
			}
		}
		/// <summary>
		/// Rebuilds the path from originalAnswer to the clone. Walking up through ParentElement,
		/// each step records the ParentProperty of the element above and, when that element is an
		/// IThreadSafeCollection, the index of the current element within it. The path is then
		/// replayed from cloneInstance downward. Example: an answer on item 2 of a collection,
		/// whose owner has no ParentProperty, yields [(answer's property, null), (collection's
		/// property, 2)]. Replaying reads the collection, takes item 2 and returns its answer.
		/// </summary>
		private DRABETRO.BL.Core.AnswerLightBase getSameAnswerInClone(DRABETRO.BL.Core.ICalculator originalInstance, DRABETRO.BL.Core.AnswerLightBase originalAnswer, DRABETRO.BL.Core.ICalculator cloneInstance)
		{
			List<KeyValuePair<PropertyInfo, int?>> propertyInfos = new List<KeyValuePair<PropertyInfo, int?>>();
			propertyInfos.Add(new KeyValuePair<PropertyInfo, int?>(originalAnswer.ParentProperty, null));
			DRABETRO.BL.Core.ICalculator parent = originalAnswer.ParentElement;
			// The walk stops at originalInstance itself, because the clone replay starts from the
			// clone's equivalent of it.
			while (parent != null && parent != originalInstance)
			{
				DRABETRO.BL.Core.ICalculator originalParent = parent.ParentElement;
				// An element above with no ParentProperty ends the recorded path at that point.
				if (originalParent.ParentProperty == null)
				{
					break;
				}
				// For a collection the index matters, because the same property returns the whole
				// list and the element has to be picked by position.
				if (originalParent is DRABETRO.BL.Core.IThreadSafeCollection)
				{
					propertyInfos.Add(new KeyValuePair<PropertyInfo, int?>(originalParent.ParentProperty, (originalParent as DRABETRO.BL.Core.IThreadSafeCollection).IndexOf(parent)));
				}
				else
				{
					propertyInfos.Add(new KeyValuePair<PropertyInfo, int?>(originalParent.ParentProperty, null));
				}
				parent = originalParent;
			}

			DRABETRO.BL.Core.ICalculator cloneParent = cloneInstance;

			// The path was recorded innermost first, so it is replayed from the last entry to the
			// first.
			for (int i = propertyInfos.Count - 1; i >= 0; i--)
			{
				KeyValuePair<PropertyInfo, int?> propertyInfo = propertyInfos[i];
				object value = propertyInfo.Key.GetValue(cloneParent);
				// Returns as soon as a property yields an answer, even if entries remain.
				if (value is DRABETRO.BL.Core.AnswerLightBase)
				{
					return value as DRABETRO.BL.Core.AnswerLightBase;
				}
				cloneParent = value as DRABETRO.BL.Core.ICalculator;
				if (cloneParent == null)
				{
					break;
				}
				// An indexed step requires the property value to be an IThreadSafeCollection; its
				// element at the recorded index becomes the next parent.
				if (propertyInfo.Value != null)
				{
					DRABETRO.BL.Core.IThreadSafeCollection list = cloneParent as DRABETRO.BL.Core.IThreadSafeCollection;
					if (list == null)
					{
						break;
					}
					cloneParent = list[propertyInfo.Value.Value] as DRABETRO.BL.Core.ICalculator;
				}
			}
			// Reached when the path is exhausted or a step yields a value of the wrong kind.
			return null;
		}
		/// <summary>
		/// Chooses the candidate values from the runtime type of the current answer: decimal, int,
		/// DateTime or string. A null answer or any other type gives an empty list, which adds no
		/// points to the graph.
		/// </summary>
		private List<object> getDependencyInputValues(DRABETRO.BL.Core.AnswerLightBase input, int multiplier)
		{
			// The question named WeeksPerYear uses four fixed values, ignoring both the multiplier
			// and the current value. The first three are boxed ints and 52.18 is a double.
			if (input.__Question != null && input.__Question.aqFqName == "WeeksPerYear")
			{
				return new List<object>() { 48, 50, 52, 52.18 };
			}

			object inputValue = input.GetAnswer();
			if (inputValue == null)
			{
				return new List<object>();
			}
			if (inputValue is decimal || inputValue is decimal?)
			{
				return getCurrencyInputs(multiplier, inputValue);
			}
			if (inputValue is int || inputValue is int?)
			{
				return getIntegerInputs(multiplier, inputValue);
			}
			if (inputValue is DateTime || inputValue is DateTime?)
			{
				return getDateInputs(multiplier, inputValue);
			}
			if (inputValue is string)
			{
				return getTextInputs(input);
			}
			return new List<object>();
		}

		/// <summary>
		/// Tries to take the candidates from the question's combo items. If the result is not
		/// enumerable, its ToString text is used as the name of a public property on this
		/// appraisal, read through reflection, and that property's value is enumerated instead. The
		/// list is empty if the question, the items or the named property is missing.
		/// </summary>
		private List<object> getTextInputs(DRABETRO.BL.Core.AnswerLightBase input)
		{
			List<object> inputValues = new List<object>();
			Interfaces.IQuestion question = input.__Question;
			if (question != null)
			{
				object items = question.getComboItems(this);
				if (items != null)
				{
					if (!(items is System.Collections.IEnumerable) && !string.IsNullOrEmpty(items.ToString()))
					{
						PropertyInfo property = this.GetType().GetProperty(items.ToString());
						if (property != null)
						{
							items = property.GetValue(this);
						}
					}
					if (items is System.Collections.IEnumerable)
					{
						foreach (object item in items as System.Collections.IEnumerable)
						{
							// Stops at MAX_ITEMS, keeping the first 20 in enumeration order.
							if (inputValues.Count >= MAX_ITEMS)
							{
								break;
							}
							inputValues.Add(item);
						}
					}
				}
			}
			return inputValues;
		}
		/// <summary>
		/// Returns 11 dates in ascending order: five steps before the current date, the date itself
		/// and five steps after, each step a whole number of months. Example: a multiplier of 2
		/// gives a 4-month step, so the range runs from 20 months before to 20 months after.
		/// </summary>
		private static List<object> getDateInputs(int multiplier, object inputValue)
		{
			List<object> inputValues = new List<object>();
			DateTime? inputDate = (DateTime?)inputValue;
			int monthIncrements = 1;
			if (multiplier > 0)
			{
				monthIncrements *= Convert.ToInt32(Math.Pow(2, multiplier));
			}
			else if (multiplier < 0)
			{
				// Convert.ToInt32 rounds halves to even, so 0.5 becomes 0 and smaller powers also
				// become 0. The Max(1, …) therefore makes every negative multiplier, like zero,
				// step by one month.
				monthIncrements = Math.Max(1, monthIncrements * Convert.ToInt32(Math.Pow(.5, Math.Abs(multiplier))));
			}

			DateTime? oldInputDate = inputDate;
			inputValues.Add(inputDate);
			for (int i = 0; i < 5; i++)
			{
				inputDate = inputDate.Value.AddMonths(-monthIncrements);
				// Inserting each earlier value at the front keeps the list in ascending order.
				inputValues.Insert(0, inputDate);
			}

			// Restores the starting value so the upward steps begin from the original, not from
			// the lowest value.
			inputDate = oldInputDate;
			for (int i = 0; i < 5; i++)
			{
				inputDate = inputDate.Value.AddMonths(monthIncrements);
				inputValues.Add(inputDate);
			}
			return inputValues;
		}
		/// <summary>
		/// Same layout as getDateInputs: 11 integers spaced by 2^multiplier, or by 1 for zero and
		/// negative multipliers. Example: value 10 and multiplier 1 give 0, 2, …, 10, …, 20.
		/// Nothing clamps at zero, so small values produce negative candidates.
		/// </summary>
		private static List<object> getIntegerInputs(int multiplier, object inputValue)
		{
			List<object> inputValues = new List<object>();
			int? inputInteger = (int?)inputValue;
			int integerIncrements = 1;
			if (multiplier > 0)
			{
				integerIncrements *= Convert.ToInt32(Math.Pow(2, multiplier));
			}
			else if (multiplier < 0)
			{
				integerIncrements = Math.Max(1, integerIncrements * Convert.ToInt32(Math.Pow(.5, Math.Abs(multiplier))));
			}

			int? oldInputInteger = inputInteger;
			inputValues.Add(inputInteger);
			for (int i = 0; i < 5; i++)
			{
				inputInteger = inputInteger - integerIncrements;
				inputValues.Insert(0, inputInteger);
			}

			inputInteger = oldInputInteger;
			for (int i = 0; i < 5; i++)
			{
				inputInteger = inputInteger + integerIncrements;
				inputValues.Add(inputInteger);
			}
			return inputValues;
		}
		/// <summary>
		/// Steps geometrically rather than by a fixed amount. The base rate is 5%, doubled for each
		/// positive multiplier and halved for each negative one, with no rounding because the
		/// arithmetic is decimal. Example: 100 with multiplier 0 gives 95, 90.25, … below and 105,
		/// 110.25, … above, so the range is not symmetric. With multiplier 4 the rate is 0.8, so
		/// each lower value is 0.2 of the one above it.
		/// </summary>
		private static List<object> getCurrencyInputs(int multiplier, object inputValue)
		{
			List<object> inputValues = new List<object>();
			decimal? inputValueDouble = (decimal?)inputValue;
			decimal multiplierValue = 0.05M;
			if (multiplier > 0)
			{
				multiplierValue *= Convert.ToDecimal(Math.Pow(2, multiplier));
			}
			else if (multiplier < 0)
			{
				multiplierValue *= Convert.ToDecimal(Math.Pow(.5, Math.Abs(multiplier)));
			}

			decimal? oldInputValueDouble = inputValueDouble;
			inputValues.Add(inputValueDouble);
			for (int i = 0; i < 5; i++)
			{
				// Each downward step multiplies the previous value, not the original, so the rate
				// compounds over the five steps.
				inputValueDouble = inputValueDouble * (1 - multiplierValue);
				inputValues.Insert(0, inputValueDouble);
			}

			inputValueDouble = oldInputValueDouble;
			for (int i = 0; i < 5; i++)
			{
				inputValueDouble = inputValueDouble * (1 + multiplierValue);
				inputValues.Add(inputValueDouble);
			}
			return inputValues;
		}
		#endregion

		#region Business Case
		#region RecalcSensitivity
		/// <summary>
		/// Each QueueNode_ member is a plain auto-property that starts null and holds the
		/// DRABETRO.BL.Core.QueueNode for the step its suffix names. The regions only group them
		/// and add no behaviour.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_RecalcSensitivity { get; set; }
		#endregion

		#region RecalcCashFlow
		/// <summary>
		/// Five cash-flow slots, one per total: acquisition, works, other costs and fees, plus one
		/// for costs overall.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateCashflowAcquisitionTotals { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateCashflowWorksTotals { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateCashflowOtherCostTotals { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateCashflowFeesTotals { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateCashflowCosts { get; set; }
		#endregion

		#region RecalculateSummaryCapContribution_Once_0
		/// <summary>
		/// Slots grouped under the summary capital contribution region, covering the average and
		/// total TCI grant, total TCI and assumed fees.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateAverageTCIGrantRate { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalTCI { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalTCIGrant { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAssumedFees { get; set; }
		#endregion
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTCI { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UseCalculatedTCIChanged { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateTypeOfDevelopment { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_RecalculateSchemeSubsidyTable { get; set; }

		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateYear1GrossRentPlusServiceChargesAndGroundRent { get; set; }

		#region RecalculateAll
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateToStringProperty { get; set; }

		#region RecalculateResults_0
		#region RecalculateResults_0_OnChanged_FirstParty
		/// <summary>
		/// Result slots of the first group: floor-area ratios, then total scheme cost with its
		/// per-unit, per-person, per-M2, per-HabRoom and adjustment variants.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateAcquisitionAndWorksPerGrossFloorArea { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateWorksCostPerNetFloorArea { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateWorksCostPerGrossFloorArea { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWorksAsPercentOfMarketValue { get; set; }

		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCost { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostPerUnit { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostPerPerson { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostPerM2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostPcHabRoom { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostAdjustment { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostAdjustmentPcMSV { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateCapitalContribution2 { get; set; }
		#endregion
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostAdjustmentPcTSC { get; set; }

		#region RecalculateResults_0_OnChanged_SecondParty
		/// <summary>
		/// Second-group result slots: one business total each for acquisition, work, fees and other
		/// costs.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateBusinessAcquisitionCost_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateBusinessWorkCost_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateBusinessFeesCost_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateBusinessOtherCost_Total { get; set; }
		#endregion
		#endregion

		#region RecalculateFinancialProjections_0 - private finance
		/// <summary>
		/// Private-finance slots. The numbered duplicates such as LoansChanged2 and
		/// UpdatePrivateFinance3 are separate properties, each holding its own QueueNode.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_OnUseCompundMonthlyInterestChange { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdateLTCF { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_LoansChanged { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_LoansChanged2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalRemainingBalanceToForecast { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdatePrivateFinance { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_OpeningLoanChanged { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdatePrivateFinance2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_UpdatePrivateFinance3 { get; set; }
		#endregion

		#region RecalculateProducts_NoCancel - subsidy calculators
		/// <summary>
		/// Subsidy-calculator slots: product summary items, subsidy collection changes, the four
		/// Add…Costs steps, one margin slot per rent, income or allowance kind, and a single slot
		/// for all benchmarks.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateProductsSummaryItems { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_Subsidy_CollectionChanged { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_AddSubsidy { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_AddAcquisitionCosts { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_AddWorksCosts { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_AddFeesCosts { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_AddOtherCosts { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateResRentInflationMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateComRentInflationMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGroundRentInflationMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateOtherIncomeInflationMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateServicesInflationMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateResMsvMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateComMsvMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateManagementMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateMaintenanceMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateReinstatementMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateOtherAllowanceMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateMajorRepairsMargin { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateAllBenchmarks { get; set; }
		#endregion
		#region RecalculateCosts_0 - cost calculators
		#region RecalculateCosts_0_FirstParty
		/// <summary>
		/// Acquisition-cost slots have no SubTotal or Allocated…Delta entry, and their unit total
		/// has only Inflated and VatAmount. The grand total has GrossTotal, Total, Inflated and
		/// VatAmount, followed by the PerUnit, PerPerson, PcMSV, PcTSC, PerM2 and PerHabRoom
		/// ratios.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalAcquisitionCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalAcquisitionCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalAcquisitionCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalAcquisitionCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalAcquisitionCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalAcquisitionCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostPerUnit { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostPerPerson { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostPcMSV { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostPcTSC { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostPerM2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostPerHabRoom { get; set; }

		/// <summary>
		/// Works costs follow a pattern repeated for fees and other costs: a SubTotal set, an
		/// Allocated…Delta slot, the rest of the SubTotal set, then UnitTotal and GrandTotal sets
		/// of GrossTotal, Total, Inflated and VatAmount, and the same six ratios as acquisition.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalWorksCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateAllocatedWorksCostsDelta { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalWorksCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalWorksCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalWorksCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalWorksCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalWorksCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalWorksCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalWorksCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalWorksCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalWorksCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalWorksCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalWorksCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostPerUnit { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostPerPerson { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostPcMSV { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostPcTSC { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostPerM2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostPerHabRoom { get; set; }

		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalFeesCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateAllocatedFeesDelta { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalFeesCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalFeesCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalFeesCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalFeesCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalFeesCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalFeesCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalFeesCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalFeesCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalFeesCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalFeesCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalFeesCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostPerUnit { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostPerPerson { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostPcMSV { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostPcTSC { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostPerM2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostPerHabRoom { get; set; }

		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalOtherCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateAllocatedOtherCostsDelta { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalOtherCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalOtherCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSubTotalOtherCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalOtherCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalOtherCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalOtherCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalOtherCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalOtherCosts_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalOtherCosts_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalOtherCosts_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalOtherCosts_VatAmount { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostPerUnit { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostPerPerson { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostPcMSV { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostPcTSC { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostPerM2 { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostPerHabRoom { get; set; }

		/// <summary>
		/// Subsidy slots are narrower: the unit total has GrossTotal, Total and Inflated, and the
		/// grand total has GrossTotal only.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalSubsidy_GrossTotal { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalSubsidy_Total { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateUnitTotalSubsidy_Inflated { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateGrandTotalSubsidy_GrossTotal { get; set; } 

		/// <summary>
		/// Ex-VAT totals for each cost kind and for the whole scheme, plus two combined
		/// acquisition-and-works ratios.
		/// </summary>
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqAndWorksExVat { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqCostExVat { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalWksCostExVat { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalFeesCostExVat { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalOtherCostExVat { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalSchemeCostExVat { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqAndWksCostPcMSV { get; set; }
		public DRABETRO.BL.Core.QueueNode QueueNode_CalculateTotalAcqAndWksCostPcPerson { get; set; }
		#endregion
		#endregion
		#endregion
		#endregion
	}
}
