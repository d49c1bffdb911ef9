/*
 * Business rules for a development appraisal: they copy spreading settings from cashflow rows onto
 * costs and subsidies, goal-seek one answer by driving another, load and check benchmarks, and
 * derive unit-weighted averages, rankings and inflated values. The spreading methods form a chain:
 * UpdateChildSpreading and UpdateSubsidyItemSpreading pick a row with DetectBestSpreader and hand
 * it to UpdateSpreader, which overwrites the target unless it already holds its own data. The
 * GoalSeek overloads call each other recursively and share the appraisal's busy flag through
 * WaitUntilFinished, because each write to the source starts a recalculation that must finish
 * before the target is read.
 */
using ProValCashflow;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace ProValLS.BusinessRules
{
	public partial class cBusinessAppraisal
	{
		/// <summary>
		/// A curve row qualifies only with a curve name, a known from-option (an Event needs a
		/// milestone name) and a known to-option (an Event needs a milestone name, a Month needs a
		/// month of at least 1); any other option value fails.
		/// </summary>
		private bool IsValidCurveSpreader(cDevCashflowItem item)
		{
			if (string.IsNullOrEmpty(item.CurrentCurveName.GetValue()))
			{
				return false;
			}
			switch (item.SpreadingFromOption.GetValue())
			{
			case Interfaces.SpreadingDateOptions.Event:
				if (string.IsNullOrWhiteSpace(item.SpreadingFromMilestoneName.GetValue()))
				{
					return false;
				}
				break;
			case Interfaces.SpreadingDateOptions.Month:
				break;
			default:
				return false;
			}
			switch (item.SpreadingToOption.GetValue())
			{
			case Interfaces.SpreadingDateOptions.Event:
				if (string.IsNullOrWhiteSpace(item.SpreadingToMilestoneName.GetValue()))
				{
					return false;
				}
				break;
			case Interfaces.SpreadingDateOptions.Month:
				if ((int)item.SpreadingToMonth < 1)
				{
					return false;
				}
				break;
			default:
				return false;
			}
			return true;
		}
		/// <summary>
		/// The category row wins only when its own settings are complete enough to use: ByPercent
		/// always, Curve when IsValidCurveSpreader passes, Hybrid when IsValidPercentSpreader
		/// passes. The even-spread methods and any other method fall back to the individual child
		/// row.
		/// </summary>
		private cDevCashflowItem DetectBestSpreader(cDevCashflowItem categorySpreader, cDevCashflowItem individualSpreader)
		{
			switch (categorySpreader.GetSpreadMethod())
			{
			case Interfaces.SpreadMethods.InputEvenly:
			case Interfaces.SpreadMethods.EvenlyFromX:
			case Interfaces.SpreadMethods.EvenlyToX:
				break;
			case Interfaces.SpreadMethods.ByPercent:
				return categorySpreader;
			case Interfaces.SpreadMethods.Curve:
				if (IsValidCurveSpreader(categorySpreader))
				{
					return categorySpreader;
				}
				return individualSpreader;
			case Interfaces.SpreadMethods.Hybrid:
				if (IsValidPercentSpreader(categorySpreader))
				{
					return categorySpreader;
				}
				return individualSpreader;
			}
			return individualSpreader;
		}
		/// <summary>
		/// Each child row of the category is matched by its header text, either to the unit-cost
		/// spreader or to every cost in costCollection with the same name, so duplicate cost names
		/// all receive the same settings.
		/// </summary>
		private void UpdateChildSpreading(cDevCashflowItem item, string unitCostName, SpreadableBase unitCostSpreader, IEnumerable<cCostBase> costCollection, bool forceUpdate = false)
		{
			foreach (cDevCashflowItem child in item.Children)
			{
				cDevCashflowItem spreader = DetectBestSpreader(item, child);
				string headerName = child.HeaderValue.GetValue();
				if (headerName == unitCostName)
				{
					UpdateSpreader(unitCostSpreader, spreader, forceUpdate);
				}
				else
				{
					foreach (cCostBase cost in costCollection)
					{
						if (cost.GetName() == headerName)
						{
							UpdateSpreader(cost, spreader, forceUpdate);
						}
					}
				}
			}
		}
		private void UpdateSubsidyItemSpreading(cDevCashflowItem subsidyCategory, cSubsidyTotalPerUnits subsidies, bool forceUpdate = false)
		{
			foreach (cSubsidyTotalPerUnit item in subsidies)
			{
				// Matching falls back in three steps: ID and source name together, then ID alone,
				// then source name alone; the first step that finds a child wins.
				cDevCashflowItem matchingItem = ((from child in subsidyCategory.Children
				where (Guid)child.ID == item.ID && item.Source.GetValue() == child.HeaderValue.GetValue()
				select child).FirstOrDefault() as cDevCashflowItem) ?? ((from child in subsidyCategory.Children
				where item.ID == (Guid)child.ID
				select child).FirstOrDefault() as cDevCashflowItem) ?? ((from child in subsidyCategory.Children
				where item.Source.GetValue() == child.HeaderValue.GetValue()
				select child).FirstOrDefault() as cDevCashflowItem);
				// With no matching child row the subsidy takes the category's settings unchanged.
				cDevCashflowItem spreader = subsidyCategory;
				if (matchingItem != null)
				{
					Interfaces.SpreadMethods spreadMethod = subsidyCategory.GetSpreadMethod();
					// Only these three methods can hold category data that should override the
					// child, so only they go through DetectBestSpreader; for the others the
					// matched child row is used directly.
					if (spreadMethod == Interfaces.SpreadMethods.ByPercent || spreadMethod == Interfaces.SpreadMethods.Curve || spreadMethod == Interfaces.SpreadMethods.Hybrid)
					{
						spreader = DetectBestSpreader(subsidyCategory, matchingItem);
					}
					else
					{
						spreader = matchingItem;
					}
				}
				UpdateSpreader(item, spreader, forceUpdate);
			}
		}
		/// <summary>
		/// A target that already has its own data is left alone unless forceUpdate is set, which
		/// keeps user edits from being overwritten by category defaults.
		/// </summary>
		private void UpdateSpreader(SpreadableBase spreader, cDevCashflowItem cashflowItem, bool forceUpdate = false)
		{
			if (!forceUpdate && spreader.HasDataDefined)
			{
				return;
			}
			spreader.SetSpreadMethod(cashflowItem.GetSpreadMethod());
			spreader.SetSpreadingFromOption(cashflowItem.GetSpreadingFromOption());
			spreader.SetSpreadingToOption(cashflowItem.GetSpreadingToOption());
			spreader.SpreadingFromMilestone.SetValue((cashflowItem.SpreadingFromMilestone).GetValue());
			spreader.SpreadingFromMilestoneName.SetValue((cashflowItem.SpreadingFromMilestoneName).GetValue());
			spreader.SpreadingFromMonth.SetValue((cashflowItem.SpreadingFromMonth).GetValue());
			spreader.SpreadingToMilestone.SetValue((cashflowItem.SpreadingToMilestone).GetValue());
			spreader.SpreadingToMilestoneName.SetValue((cashflowItem.SpreadingToMilestoneName).GetValue());
			spreader.SpreadingToMonth.SetValue((cashflowItem.SpreadingToMonth).GetValue());
			spreader.CurrentCurveName.SetValue(cashflowItem.CurrentCurveName.GetValue());
			// The percentage rows are rebuilt as new objects owned by the target spreader instead
			// of sharing the source row's objects, so later edits to one do not change the other.
			spreader.Percentages.Clear();
			foreach (cDevCashflowItemPercentage percentage in cashflowItem.Percentages)
			{
				cDevCashflowItemPercentage copy = new cDevCashflowItemPercentage((ICalculator)spreader, 6637);
				copy.Percentage.SetValue((percentage.Percentage).GetValue());
				copy.FromMilestone.SetValue((percentage.FromMilestone).GetValue());
				copy.FromMonth.SetValue((percentage.FromMonth).GetValue());
				spreader.Percentages.Add(copy);
			}
			// The derived milestone values and the curve are recalculated only after every field
			// has been copied, so they see the complete new settings.
			spreader.CalculateFromMilestone();
			spreader.CalculateToMilestone();
			spreader.CurrentCurveNameChanged();
		}
		/// <summary>
		/// Searches the whole decimal range (decimal.MinValue to decimal.MaxValue) with a tolerance
		/// of 0.01, built from the decimal constructor's scale of 2.
		/// </summary>
		public decimal? GoalSeek(AnswerBase target, AnswerBase source, decimal targetValue)
		{
			return GoalSeek(target, source, targetValue, new decimal(-1, -1, -1, isNegative: true, 0), new decimal(-1, -1, -1, isNegative: false, 0), goalSeekIterations, new decimal(1, 0, 0, isNegative: false, 2));
		}
		/// <summary>
		/// Probes min, then max, looking for an end whose target answer lies on the other side of
		/// targetValue from the current answer; that pair brackets the goal and bisection starts
		/// between it and the current source value. If neither end brackets it, the range is halved
		/// toward zero and the search restarts. The source is not restored, so it keeps the last
		/// value probed.
		/// </summary>
		public decimal? GoalSeek(AnswerBase target, AnswerBase source, decimal targetValue, decimal min, decimal max, int iterations, decimal tolerance)
		{
			if (iterations < 0)
			{
				return null;
			}
			decimal? currentSource = source.ToDecimal();
			decimal? currentTarget = target.ToDecimal();
			// Returns at once when the current answer is already within tolerance, so no
			// recalculation is started.
			if (currentTarget.HasValue && targetValue.isEquivalentTo(currentTarget.Value, tolerance))
			{
				return currentSource;
			}
			source.FromDecimal(min);
			// A recalculation still running after the timeout ends the search with null instead of
			// reading a half-updated target.
			if (!WaitUntilFinished(msGoalSeekTimeout))
			{
				return null;
			}
			decimal? minTarget = target.ToDecimal();
			if (minTarget.IsEquivalentTo(targetValue))
			{
				return min;
			}
			if (minTarget.HasValue && ((minTarget < targetValue && currentTarget > targetValue) || (minTarget > targetValue && currentTarget < targetValue)))
			{
				return GoalSeek(target, source, targetValue, min, currentSource.Value, iterations - 1, tolerance, (min + currentSource.Value) / 2m, minTarget, currentTarget);
			}
			source.FromDecimal(max);
			if (!WaitUntilFinished(msGoalSeekTimeout))
			{
				return null;
			}
			decimal? maxTarget = target.ToDecimal();
			if (maxTarget.IsEquivalentTo(targetValue))
			{
				return max;
			}
			if (maxTarget.HasValue && ((maxTarget < targetValue && currentTarget > targetValue) || (maxTarget > targetValue && currentTarget < targetValue)))
			{
				// The centre is max/2 + current/2 rather than (max + current)/2 so the sum stays
				// within decimal range when max is near decimal.MaxValue.
				return GoalSeek(target, source, targetValue, currentSource.Value, max, iterations - 1, tolerance, max / 2m + currentSource.Value / 2m, currentTarget, maxTarget);
			}
			// Example: with min and max at the decimal limits and no bracket found, the next call
			// tries half of each limit, and every retry uses one iteration.
			return GoalSeek(target, source, targetValue, min / 2m, max / 2m, iterations - 1, tolerance);
		}
		/// <summary>
		/// Bisection step: sets the source to centre, waits for the recalculation, then keeps
		/// whichever half still has its end answers on opposite sides of targetValue. Each call
		/// uses one iteration, and a negative count yields null.
		/// </summary>
		public decimal? GoalSeek(AnswerBase target, AnswerBase source, decimal targetValue, decimal min, decimal max, int iterations, decimal tolerance, decimal centre, decimal? minAnswer, decimal? maxAnswer)
		{
			if (iterations < 0)
			{
				return null;
			}
			source.FromDecimal(centre);
			if (!WaitUntilFinished(msGoalSeekTimeout))
			{
				return null;
			}
			decimal? centreAnswer = target.ToDecimal();
			if (centreAnswer.IsEquivalentTo(targetValue))
			{
				return centre;
			}
			if (!centreAnswer.HasValue)
			{
				// A centre with no answer gives no sign to compare, so the search restarts from a
				// halved range instead.
				return GoalSeek(target, source, targetValue, min / 2m, max / 2m, iterations - 1, tolerance);
			}
			if (minAnswer < targetValue && centreAnswer > targetValue)
			{
				return GoalSeek(target, source, targetValue, min, centre, iterations - 1, tolerance, (min + centre) / 2m, minAnswer, centreAnswer);
			}
			if (minAnswer > targetValue && centreAnswer < targetValue)
			{
				return GoalSeek(target, source, targetValue, min, centre, iterations - 1, tolerance, (min + centre) / 2m, minAnswer, centreAnswer);
			}
			if (maxAnswer < targetValue && centreAnswer > targetValue)
			{
				// Halving each term before adding keeps the new centre within decimal range near
				// the upper limit.
				return GoalSeek(target, source, targetValue, centre, max, iterations - 1, tolerance, max / 2m + centre / 2m, centreAnswer, maxAnswer);
			}
			if (maxAnswer > targetValue && centreAnswer < targetValue)
			{
				return GoalSeek(target, source, targetValue, centre, max, iterations - 1, tolerance, max / 2m + centre / 2m, centreAnswer, maxAnswer);
			}
			// If neither half brackets the target, for example when an end answer is null, the
			// search falls back to the halved full range.
			return GoalSeek(target, source, targetValue, min / 2m, max / 2m, iterations - 1, tolerance);
		}
		/// <summary>
		/// Polls the busy flag every 100 ms and returns false once the budget is spent while still
		/// busy. Example: 250 ms gives sleeps at 250, 150 and 50 remaining, then fails at -50 after
		/// one more sleep.
		/// </summary>
		private bool WaitUntilFinished(int msTimeout)
		{
			int remaining = msTimeout;
			bool result = true;
			while (result && _IsBusy)
			{
				if (remaining <= 0)
				{
					result = false;
				}
				System.Threading.Thread.Sleep(100);
				remaining -= 100;
			}
			return result;
		}
		private void LoadBenchmarking()
		{
			// Benchmarks are taken in their sequence order, and each one is added to Benchmarks
			// before its proxy is looked up, so a benchmark with no proxy is still listed.
			foreach (Interfaces.IBenchmark item in (from ko in cProValBase.AllBenchmarks.Values
			orderby ko.koBenchmarkingSequence
			select ko).ToList())
			{
				try
				{
					Interfaces.IQuestion question = item.Question;
					Benchmarks.Add(item);
					AnswerBase proxy = GetProxy(question);
					if (proxy != null)
					{
						proxy.HasBenchmark = true;
						proxy.BenchmarkName = question.LocalisedQuestion;
						proxy.BenchmarkSequence = item.koBenchmarkingSequence.GetValueOrDefault();
						AnswerBase divisor = null;
						// The divisor comes from Input, while the benchmark type label below comes
						// from koInputBasis; lump sum leaves the divisor null.
						switch (item.Input)
						{
						case Interfaces.InputBasis.PercentOfTSC:
							divisor = TotalSchemeCost;
							break;
						case Interfaces.InputBasis.PerUnit:
							divisor = SumUnits;
							break;
						case Interfaces.InputBasis.PerPerson:
							divisor = TotalPersons;
							break;
						case Interfaces.InputBasis.PerSquareMetre:
							divisor = GrossArea;
							break;
						case Interfaces.InputBasis.PerAcre:
							divisor = Header.Acres;
							break;
						}
						item.CalculateFormat();
						switch ((Interfaces.InputBasis)item.koInputBasis)
						{
						case Interfaces.InputBasis.LumpSum:
							proxy.BenchmarkType = cProValBase.LUMP_SUM;
							break;
						case Interfaces.InputBasis.PercentOfTSC:
							proxy.BenchmarkType = cProValBase.PC_TSC;
							break;
						case Interfaces.InputBasis.PerUnit:
							proxy.BenchmarkType = cProValBase.PER_UNIT;
							break;
						case Interfaces.InputBasis.PerPerson:
							proxy.BenchmarkType = cProValBase.PER_PERSON;
							break;
						case Interfaces.InputBasis.PerSquareMetre:
							proxy.BenchmarkType = cProValBase.PER_M2;
							break;
						case Interfaces.InputBasis.PerAcre:
							proxy.BenchmarkType = cProValBase.PER_ACRE;
							break;
						}
						proxy.BenchmarkDivisor = divisor;
						// An error level at or above the warning level marks a high-side limit.
						// When several benchmarks hit one proxy, the lowest high limits and the
						// highest low limits are kept, so the strictest band applies.
						if (item.koErrorLevel >= item.koWarnLevel)
						{
							if (!proxy.BenchmarkHighError.HasValue || (decimal)item.koErrorLevel < proxy.BenchmarkHighError.Value)
							{
								proxy.BenchmarkHighError = (decimal)item.koErrorLevel;
							}
							if (!proxy.BenchmarkHighWarning.HasValue || (decimal)item.koWarnLevel < proxy.BenchmarkHighWarning.Value)
							{
								proxy.BenchmarkHighWarning = (decimal)item.koWarnLevel;
							}
						}
						else
						{
							if (!proxy.BenchmarkLowError.HasValue || (decimal)item.koErrorLevel > proxy.BenchmarkLowError.Value)
							{
								proxy.BenchmarkLowError = (decimal)item.koErrorLevel;
							}
							if (!proxy.BenchmarkLowWarning.HasValue || (decimal)item.koWarnLevel > proxy.BenchmarkLowWarning.Value)
							{
								proxy.BenchmarkLowWarning = (decimal)item.koWarnLevel;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A failing benchmark is logged and skipped so the rest still load.
					LandscapeHelper.DebugOnlyBase.Break();
					HelperFuncs.Writeline(ex);
				}
			}
		}
		[DependsOn(5888)]
		[DependsOn(5876)]
		[DependsOn(6319)]
		[DependsOn(5498)]
		[DependsOn(5829)]
		public void CalculateAllBenchmarks()
		{
			// Each benchmark's proxy re-checks its own value against the limits set in
			// LoadBenchmarking; questions without a proxy are skipped.
			foreach (Interfaces.IBenchmark benchmark in Benchmarks)
			{
				Interfaces.IQuestion question = benchmark.Question;
				AnswerBase proxy = GetProxy(question);
				if (proxy != null)
				{
					proxy.CheckBenchmark();
				}
			}
		}
		public static cBusinessAppraisal Load(Interfaces.IEditableAppraisal appraisal, System.Guid? id, bool startWorkers, bool isReadOnly)
		{
			LoadReferenceData();
			string appraisalXml = appraisal.GetAppraisalXml(false);
			System.Collections.Generic.Dictionary<int, object> dictionary = new System.Collections.Generic.Dictionary<int, object>();
			// ShowCombinedCashflow is read from the raw XML before construction because the
			// constructor takes it through the settings dictionary, ahead of full deserialization.
			string firstXMLAttribute = LandscapeHelper.Helper.GetFirstXMLAttribute("cBusinessAppraisal", appraisalXml, "ShowCombinedCashflow");
			if (!string.IsNullOrWhiteSpace(firstXMLAttribute))
			{
				dictionary.Add(3, System.Convert.ToBoolean(firstXMLAttribute));
			}
			cBusinessAppraisal businessAppraisal = new cBusinessAppraisal(null, null, int.MinValue, startWorkers, null, dictionary)
			{
				Appraisal = appraisal,
				StartedEditing = true
			};
			businessAppraisal.Deserialize(appraisalXml, true, 0);
			// A supplied id replaces the deserialized one.
			if (id.HasValue)
			{
				businessAppraisal.ID.SetValue(id.Value);
			}
			// Older or empty XML may carry no summary items, so the defaults are registered after
			// deserialization.
			if (businessAppraisal.SummaryItems.Count == 0)
			{
				businessAppraisal.RegisterSummaryItems();
			}
			businessAppraisal.IsReadOnly.SetValue(isReadOnly);
			businessAppraisal.Sensitivity.Initialise();
			return businessAppraisal;
		}

		public Interfaces.IRentCaps RentCapper
		{
			get
			{
				// Falls back lazily to the loaded appraisal until a different rent capper is
				// assigned.
				if (_rentCapper == null)
				{
					_rentCapper = Appraisal;
				}
				return _rentCapper;
			}
			set
			{
				_rentCapper = value;
			}
		}

		public void CheckSensitivity()
		{
			if (Sensitivity != null)
			{
				// A recalculation is needed when no checksum was stored or the stored one differs
				// from the current sensitivity settings.
				SensitivityNeedsRecalc.SetValue(string.IsNullOrEmpty(SensitivityChecksum.GetValue()) || !string.Equals(Sensitivity.computeChecksum(), SensitivityChecksum.GetValue()));
			}
		}

		public System.Collections.Generic.IEnumerable<string> AllMilestoneAbbrevs
		{
			get
			{
				foreach (cMilestone item in DevCashflow.Milestones)
				{
					yield return (string)item.Abbreviation;
				}
				yield break;
			}
		}

		[XmlIgnore]
		[Newtonsoft.Json.JsonIgnore]
		private System.Collections.Generic.IEnumerable<string> AllMilestoneNames
		{
			get
			{
				foreach (cMilestone item in DevCashflow.Milestones)
				{
					yield return (string)item.EventName;
				}
				yield break;
			}
		}

		public System.Collections.Generic.IEnumerable<string> NpvMilestones
		{
			get
			{
				// The list is filled only while empty, so after milestones change
				// ResetNpvMilestones must be called to pick up new names.
				if (_npvMilestones.Count == 0)
				{
					ResetNpvMilestones();
				}
				return _npvMilestones;
			}
		}

		public void ResetNpvMilestones()
		{
			_npvMilestones.Clear();
			// The list always starts with an empty entry and "Unit Handover", followed by the
			// cashflow's milestone event names in order.
			_npvMilestones.Add("");
			_npvMilestones.Add("Unit Handover");
			foreach (string milestoneName in AllMilestoneNames)
			{
				_npvMilestones.Add(milestoneName);
			}
		}

		/// <summary>
		/// Read-only when the flag is set, and also whenever the appraisal sits under a parent
		/// element.
		/// </summary>
		public override bool GetIsReadOnly()
		{
			if (!IsReadOnly.GetValue())
			{
				return (object)ParentElement != null;
			}
			return true;
		}

		public override void StopThreads()
		{
			// The quit flag is set before the pools are disposed, and both pools are nulled so a
			// second call does nothing.
			base.StopThreads();
			quit = true;
			if (jobPool != null)
			{
				jobPool.Dispose();
			}
			if (savePool != null)
			{
				savePool.Dispose();
			}
			jobPool = null;
			savePool = null;
		}

		public override void Serialize(DRABETRO_XmlWriter writer, string nodeName)
		{
			// Before writing, the cashflow form not in use is dropped: the combined view clears
			// the long-term and development cashflows, while the split view disposes the combined
			// one.
			if (ShowCombinedCashflow)
			{
				LTCF = null;
				DevCashflow.Clear();
			}
			else
			{
				if (Cashflow != null)
				{
					Cashflow.Dispose();
				}
				Cashflow = null;
			}
			// Output is written in default form when the owning appraisal is marked as the
			// default.
			writer.SerialiseAsDefault = ((Appraisal != null && Appraisal.aIsDefault) ?  true : false);
			base.Serialize(writer, nodeName);
		}

		protected override void Serialize(DRABETRO_XmlWriter writer)
		{
			if (ShowCombinedCashflow)
			{
				LTCF = null;
				DevCashflow.Clear();
			}
			else
			{
				if (Cashflow != null)
				{
					Cashflow.Dispose();
				}
				Cashflow = null;
			}
			writer.SerialiseAsDefault = ((Appraisal != null && Appraisal.aIsDefault) ?  true : false);
			base.Serialize(writer);
		}

		/// <summary>
		/// Average of year-1 allowances weighted by unit count, skipping unit types with no units
		/// or no positive allowance. Example: 10 units at 100 and 30 at 200 give (1000 + 6000) / 40
		/// = 175.
		/// </summary>
		internal decimal? GetWeightedAverageYear1(Allowances rentAllowanceIndex)
		{
			int totalUnits = 0;
			decimal weightedTotal = default(decimal);
			using (IEnumerator<cUnitType> enumerator = ValidUnits.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					cUnitType current = enumerator.Current;
					decimal allowanceForYear = current.GetAllowanceForYear(1, rentAllowanceIndex);
					if (current.Units.GetValue().GetValueOrDefault() <= 0 || !(allowanceForYear > 0m))
					{
						continue;
					}
					checked
					{
						totalUnits += current.Units.GetValue().Value;
					}
					weightedTotal += allowanceForYear * current.Units.GetValue().Value;
				}
			}
			return weightedTotal.Divide(totalUnits);
		}

		public decimal? GetYear1AverageLoanRate()
		{
			// Returns null for no valid units instead of averaging an empty sequence; the average
			// is per unit type, not weighted by units.
			if (!ValidUnits.Any())
			{
				return null;
			}
			return ValidUnits.Average((cUnitType u) => u.GetLoanRate(1));
		}

		/// <summary>
		/// Null when there is no development cashflow or no milestone with that short name.
		/// </summary>
		private DateTime? GetDateByMilestone(string shortName)
		{
			if (DevCashflow == null)
			{
				return null;
			}
			cMilestone milestone = DevCashflow.Milestones[shortName];
			if (milestone == null)
			{
				return null;
			}
			return (DateTime?)milestone.Date;
		}

		/// <summary>
		/// Discounts a payment to mid-period: pmt / (1 + rate)^(nPer - 0.5). Example: rate 0.1,
		/// nPer 1, pmt 100 gives 100 / 1.1^0.5 ≈ 95.35.
		/// </summary>
		private decimal DevCashPV(decimal rate, int nPer, decimal pmt)
		{
			return (decimal)(double)pmt.Divide((decimal)Math.Pow(1d + (double)rate, nPer - 0.5)).Value;
		}

		/// <summary>
		/// The rate is written only when it changed, but inflation rates are always recalculated.
		/// </summary>
		public void SetBaseRate(decimal baseRate)
		{
			if (BaseRate.GetValue() != baseRate)
			{
				BaseRate.SetValue(baseRate);
			}
			Inflatables.RecalculateInflationRates();
		}

		/// <summary>
		/// Competition ranking of unit types that have units: equal scores share a rank and the
		/// next distinct score takes its position. Example: descending scores 10, 10, 7 give ranks
		/// 1, 1, 3; types whose function returns null get -1.
		/// </summary>
		internal Dictionary<Guid, int> Rank(Func<cUnitType, decimal?> function, bool reverse)
		{
			Dictionary<Guid, decimal> scores = new Dictionary<Guid, decimal>();
			List<Guid> unscored = new List<Guid>();
			using (IEnumerator<cUnitType> enumerator = AllUnits.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					cUnitType current = enumerator.Current;
					if (current.Units.GetValue().GetValueOrDefault() <= 0)
					{
						continue;
					}
					decimal? score = function(current);
					if (score.HasValue)
					{
						scores.Add(current.ID.GetValue(), score.Value);
					}
					else
					{
						unscored.Add(current.ID.GetValue());
					}
				}
			}
			int rank = 1;
			// previous starts at decimal.MaxValue, so in descending order the first score sets
			// rank to 1, and in ascending order no score can exceed it and rank stays 1.
			decimal previous = new decimal(-1, -1, -1, isNegative: false, 0);
			Dictionary<Guid, int> ranks = new Dictionary<Guid, int>();
			IOrderedEnumerable<KeyValuePair<Guid, decimal>> ordered = reverse ? scores.OrderBy((KeyValuePair<Guid, decimal> v) => v.Value) : scores.OrderByDescending((KeyValuePair<Guid, decimal> v) => v.Value);
			checked
			{
				foreach (KeyValuePair<Guid, decimal> item in ordered)
				{
					if (!reverse ? (item.Value < previous) : (item.Value > previous))
					{
						rank = ranks.Count() + 1;
					}
					previous = item.Value;
					ranks.Add(item.Key, rank);
				}
				foreach (Guid item2 in unscored)
				{
					ranks.Add(item2, -1);
				}
				return ranks;
			}
		}

		public static int FundingYearEndMonth => 3;

		/// <summary>
		/// Funding years end in month 3, so a date in months 1 to 3 of year Y belongs to funding
		/// year Y - 1 and later months to Y.
		/// </summary>
		public static int GetFundingYear(DateTime date)
		{
			checked
			{
				if (date.Month <= FundingYearEndMonth)
				{
					return date.Year - 1;
				}
				return date.Year;
			}
		}

		public override decimal GetNPV()
		{
			return NetPresentValueAppraisal.GetValue();
		}

		public override decimal? GetIRR()
		{
			return IRR.GetValue();
		}

		public decimal CalculateTotalProductCost(string productName)
		{
			// Totals scheme cost times unit count over unit types whose product type name matches;
			// a missing unit count counts as zero.
			return ConditionalTotal((cUnitType u) => u.DrabetroProductTypeObject.GetValue().ptName == productName, (cUnitType u) => u.TotalSchemeCost.GetValue() * (decimal)u.Units.GetValue().GetValueOrDefault());
		}

		/// <summary>
		/// Year 0 returns the value uninflated; other years map to a long-term year before
		/// inflating.
		/// </summary>
		public decimal Inflate(decimal value, decimal rate, short i)
		{
			if (0 == i)
			{
				return value;
			}
			return Inflate(value, rate, GetLongTermYear(i));
		}

		public static decimal Inflate(decimal value, decimal rate, byte i)
		{
			return LandscapeHelper.Inflation.Inflate(value, rate, i);
		}

		public decimal Inflate(decimal valueToInflate, InflatableItems category, short year, cUnitType unit)
		{
			return Inflate(valueToInflate, category, 1, year, unit);
		}

		/// <summary>
		/// Compounds one year at a time from yearFrom + 1 to yearTo, each year at its own effective
		/// rate for the category and unit. A zero value or equal years return early; if the
		/// category has no inflatable, the value is returned unchanged.
		/// </summary>
		internal decimal Inflate(decimal valueToInflate, InflatableItems category, short yearFrom, short yearTo, cUnitType unit)
		{
			if (valueToInflate == 0m)
			{
				return 0m;
			}
			if (yearFrom == yearTo)
			{
				return valueToInflate;
			}
			cInflatable inflatable = Inflatables.GetInflatable(category);
			decimal value = valueToInflate;
			if (inflatable != null)
			{
				Dictionary<string, ProductTypeInflation> dictionaryCache = ProductTypeInflations.DictionaryCache;
				checked
				{
					for (short yr = (short)(yearFrom + 1); yr <= yearTo; yr++)
					{
						decimal rate = GetEffectiveInflationRate(inflatable, yr, unit, dictionaryCache);
						value = Inflate(value, rate, (byte)1);
					}
					return value;
				}
			}
			HelperFuncs.Writeline("Unable to find inflatable");
			return value;
		}

		/// <summary>
		/// The inflatable's lock is held while rates are read. Product-type rates replace the
		/// item's own rate only for the default category or commercial rent, and then a unit is
		/// required.
		/// </summary>
		public decimal GetEffectiveInflationRate(cInflatable item, short year, cUnitType unit, Dictionary<string, ProductTypeInflation> productTypeInflations)
		{
			using (LandscapeHelper.Lock.TryLock(item.LOCK, "GetEffectiveInflationRate", 1))
			{
				byte longTermYear = GetLongTermYear(year);
				bool allowProductTypeRates = AllowProductTypeRates.GetValue();
				InflatableItems inflatableItems = item.Item.GetValue();
				if (allowProductTypeRates && (inflatableItems == default(InflatableItems) || inflatableItems == InflatableItems.CommercialRent))
				{
					if (unit == null)
					{
						throw new ArgumentException("Unit Type is missing");
					}
					string productType = unit.DrabetroProductType.GetValue()?.Trim().ToLower();
					if (!string.IsNullOrEmpty(productType))
					{
						// The product type key is trimmed and lower-cased; an unknown type falls
						// back to the "other" entry, and with neither the rate is 0.
						ProductTypeInflation productTypeInflation = productTypeInflations.ContainsKey(productType) ? productTypeInflations[productType] : (productTypeInflations.ContainsKey("other") ? productTypeInflations["other"] : null);
						if (productTypeInflation != null)
						{
							return productTypeInflation.Rates.GetToYearForYear(longTermYear).EffectiveRate.GetValue();
						}
					}
					return 0m;
				}
				return item.GetEffectiveInflationRate(longTermYear);
			}
		}

		public cInflatable GetInflatable(InflatableItems inflatableItem)
		{
			return Inflatables.GetInflatable(inflatableItem);
		}

		internal decimal GetSales(byte year, bool inflate)
		{
			// Sales use SafeUnits, while the two totals below use the raw unit count with missing
			// values as zero.
			return ValidUnits.Sum((cUnitType unit) => unit.GetSales(year, inflate) * (decimal)unit.SafeUnits);
		}

		internal decimal GetGrountRentSales(byte year)
		{
			return ValidUnits.Sum((cUnitType unit) => unit.GetGrountRentSales(year) * (decimal)unit.Units.GetValue().GetValueOrDefault());
		}

		internal decimal GetStaircasingReceipts(byte year)
		{
			return ValidUnits.Sum((cUnitType unit) => unit.GetStaircasingReceipts(year) * (decimal)unit.Units.GetValue().GetValueOrDefault());
		}
	}
}
