/*
 * Runs sensitivity scenarios against an appraisal and stores each scenario's input and output
 * values. Initialise brings the Scenarios collection in line with the AllScenarios definitions
 * whose product types match the appraisal's unit types. Compute stamps a time and checksum, flags
 * scenarios as active by filter and queues the work on the thread pool. Each active scenario runs
 * on a clone from Appraisal.Clones with its own CalculationWorker. Forward scenarios record
 * outputs at base, minus and plus input values; goal-seek scenarios iterate a single input until
 * one output falls between its bounds. Every step relies on GetAnswerByQuestion returning answers
 * in the same order on each call, because item slots are matched to answers by index.
 */
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cSensitivity : cProValBase
    {
        /// <summary>
        /// Raised from computeScenario's finally block once per computed scenario, whether it
        /// succeeded or failed, so handlers run on a thread-pool thread.
        /// </summary>
        public event EventHandler Changed;

        private void OnChanged()
        {
            Changed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Set by PrepareInitialisation and left out of XML and JSON serialization. Later methods
        /// use it without a null check, so a parent of another type makes Initialise and Compute
        /// fail.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        private cAppraisalSharedProperies Appraisal { get; set; }

        #region Groups
        /// <summary>
        /// Property ID that the PropID attribute on Scenarios refers to.
        /// </summary>
        public enum Props
        {
            Scenarios = 1112111
        }

        /// <summary>
        /// Chooses which of an item's three value slots a step reads or writes: ValueMinusOne,
        /// Value or ValuePlusOne.
        /// </summary>
        private enum ScenarioPosition
        {
            MinusOne = -1,
            Normal = 0,
            PlusOne = 1
        }
        #endregion
        #region Properties

        [PropID((int)Props.Scenarios)]
        public cSensitivityScenarios Scenarios { get; internal set; }

        #endregion
        #region Construction and Init.

        /// <summary>
        /// While this is false, which is the only value it gets here, computeScenarios runs the
        /// active scenarios one after another on a single pool thread. True would queue each
        /// scenario as its own work item.
        /// </summary>
        private bool calcualateInParallel = false;

        public cSensitivity(ICalculator parent, int propID)
            : base(parent, propID, null, null)
        {
        }

        public cSensitivity(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID, null, null)
        {
        }

        /// <summary>
        /// The cast only logs on failure and leaves Appraisal null.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            Appraisal = parent as cAppraisalSharedProperies;

            if (Appraisal == null)
            {
                Converter.WriteToLog(() => "I expected \"parent\" to be a cBusinessAppraisal or a cConsolidation.");
            }
        }

        /// <summary>
        /// Reconciles Scenarios with the definitions. Existing IDs are collected first, and each
        /// qualifying definition that is already present is struck off that list. Qualifying
        /// definitions that are missing get created, and whatever is still on the list at the end
        /// is removed. Example: existing {A,B} and qualifying {A,C} keep A, create C and remove B.
        /// Scenarios that already exist are not refreshed from their definitions. Any exception is
        /// caught and passed to Writeline, so a partial result can remain.
        /// </summary>
        public void Initialise()
        {
            try
            {
                // Get the product types at the moment to figure out which scenarios can be used.
                List<string> acceptedProductTypes = Appraisal.UnitTypes
                    .Where(ut => ut.DrabetroProductTypeObject.GetValue() != null)
                    .Select(ut => ut.DrabetroProductTypeObject.GetValue().ptName)
                    .ToList();

                // After the loop this holds only the IDs that no qualifying definition matched.
                List<Guid> createdScenarios = Scenarios.Select(s => s.ID.GetValue()).ToList();

                // Filter based on the product types. Then initialise each of these.
                foreach (IScenario scenario in AllScenarios.Values.OrderBy(s => s.ssOrder))
                {
                    // A definition qualifies if any of its product types is one of the appraisal's
                    // current types or the literal "Any". Null entries are skipped, so a
                    // definition whose list is empty or all null is never added.
                    bool isValidProductType = false;
                    foreach (string productType in scenario.ValidProductTypes)
                    {
                        if (productType == null)
                        {
                            continue;
                        }
                        else if (acceptedProductTypes.Contains(productType) || productType == "Any")
                        {
                            isValidProductType = true;
                            break;
                        }
                    }

                    if (!isValidProductType)
                    {
                        continue;
                    }

                    if (createdScenarios.Contains(scenario.ssID))
                    {
                        // If so, remove it from the list of scenarios to be removed and continue.
                        createdScenarios.Remove(scenario.ssID);
                        continue;
                    }

                    // The scenario is added to the collection before its fields are filled.
                    // IsComputing starts out false.
                    cSensitivityScenario modelScenario = new cSensitivityScenario(this);
                    Scenarios.Add(modelScenario);
                    modelScenario.ID.SetValue(scenario.ssID);
                    modelScenario.Name.SetValue(scenario.ssName);
                    // ssType is cast straight to the enum. A value other than Forward or GoalSeek
                    // makes computeScenario throw later.
                    modelScenario.Type.SetValue((SensitivityScenarioTypes)scenario.ssType);
                    modelScenario.IsComputing.SetValue(false);

                    foreach (IInputOutput i in scenario.Inputs)
                    {
                        cSensitivityScenarioInputOutput io = new cSensitivityScenarioInputOutput(modelScenario);
                        modelScenario.Inputs.Add(io);
                        io.ID.SetValue(i.ssioID);
                        // First throws when no question has this ID. The outer catch then ends
                        // initialisation: scenarios added so far remain, and the removal step
                        // below does not run.
                        io.Question.SetValue(AllQuestionData.Values.First(q => q.GetID() == i.ssioAppraisalQuestionID));
                        io.Variation.SetValue(i.ssioVariation);
                        io.IsPercentage.SetValue(i.ssioIsPercentage);
                        io.LowerBound.SetValue(i.ssioLowerBound);
                        io.UpperBound.SetValue(i.ssioUpperBound);
                    }

                    foreach (IInputOutput i in scenario.Outputs)
                    {
                        cSensitivityScenarioInputOutput io = new cSensitivityScenarioInputOutput(modelScenario);
                        modelScenario.Outputs.Add(io);
                        io.ID.SetValue(i.ssioID);
                        io.Question.SetValue(AllQuestionData.Values.First(q => q.GetID() == i.ssioAppraisalQuestionID));
                        io.Variation.SetValue(i.ssioVariation);
                        io.IsPercentage.SetValue(i.ssioIsPercentage);
                        io.LowerBound.SetValue(i.ssioLowerBound);
                        io.UpperBound.SetValue(i.ssioUpperBound);
                    }

                    // Every product type is copied, including nulls and "Any". GetAnswerByQuestion
                    // later uses this list to filter unit types.
                    foreach (string productType in scenario.ValidProductTypes)
                    {
                        cSensitivityScenarioProductType modelProductType = new cSensitivityScenarioProductType(modelScenario);
                        modelScenario.ProductTypes.Add(modelProductType);
                        modelProductType.ProductType.SetValue(productType);
                    }
                }

                // Remove unwanted scenarios.
                foreach (var scenarioID in createdScenarios)
                {
                    Scenarios.Remove(Scenarios.FirstOrDefault(s => s.ID.GetValue() == scenarioID));
                }
            }
            catch (Exception ex)
            {
                ex.Writeline();
            }
        }

        #endregion
        #region Load / Save

        public override bool saxIgnoreMe()
        {
            return true;
        }

        /// <summary>
        /// Groups the editable questions by container, meaning those whose aqReadOnlyFormula is
        /// null, empty or "=false". The container is FqNameHeader, or "Appraisal" when that is
        /// empty. Example: headers "UnitType" and "" give the keys "UnitType" and "Appraisal".
        /// Duplicate property names are kept. The grouped names are then passed to the appraisal's
        /// own computeChecksum.
        /// </summary>
        public string computeChecksum()
        {
            Dictionary<string, List<string>> questions = new Dictionary<string, List<string>>();

            //Get all Questions.
            foreach (IQuestion question in AllQuestionData.Values.Where(q => q.aqReadOnlyFormula == null || q.aqReadOnlyFormula == "" || q.aqReadOnlyFormula == "=false"))
            {
                string container = question.FqNameHeader;

                if (string.IsNullOrEmpty(container)) container = "Appraisal";

                if (!questions.ContainsKey(container))
                {
                    questions.Add(container, new List<string>());
                }

                questions[container].Add(question.FqNameProperty);
            }

            return Appraisal.computeChecksum(questions);
        }

        /// <summary>
        /// Returns as soon as the work is queued; results arrive through Changed. A null or blank
        /// filter, or "All Scenarios", activates every scenario. Any other filter activates only
        /// the scenarios whose Name equals it. IsComputing is set on every scenario before the
        /// background work starts.
        /// </summary>
        public void Compute(string scenarioFilter = null)
        {
            // Set the date.
            Appraisal.SensitivityTimestamp.SetValue(DateTime.Now);

            // Set the checksum.
            Appraisal.SensitivityChecksum.SetValue(computeChecksum());

            foreach (cSensitivityScenario scenario in Scenarios)
            {
                if (string.IsNullOrWhiteSpace(scenarioFilter) || scenarioFilter == "All Scenarios")
                {
                    scenario.IsActive = true;
                }
                else
                {
                    scenario.IsActive = scenario.Name == scenarioFilter;
                }

                scenario.IsComputing.SetValue(true);
            }

            // Only one work item is queued here. computeScenarios then decides whether scenarios
            // run inline or are queued further.
            ThreadPool.QueueUserWorkItem(computeScenarios);
        }

        /// <summary>
        /// Skips inactive scenarios. While calcualateInParallel is false, scenarios are computed in
        /// collection order on this one pool thread.
        /// </summary>
        private void computeScenarios(object status)
        {
            foreach (cSensitivityScenario scenario in Scenarios)
            {
                if (!scenario.IsActive)
                {
                    continue;
                }

                if (calcualateInParallel)
                {
                    ThreadPool.QueueUserWorkItem(computeScenario, scenario);
                }
                else
                {
                    computeScenario(scenario);
                }
            }
        }

        /// <summary>
        /// Turns a question's format into a .NET numeric format string. A blank format or a formula
        /// starting with "=" gives "#,##0.00". Only the first ';' section is kept and then trimmed.
        /// Listed forms are widened: "c0;(c0)" becomes "c0" and then "#,##0", and "#,0.0 %" becomes
        /// "#,##0.0%". Other formats with '%' lose their commas, so "0,0.00%" becomes "00.00%".
        /// Anything else is returned trimmed.
        /// </summary>
        public static string sanitiseFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format) || format.StartsWith("="))
            {
                return "#,##0.00";
            }

            string[] split = format.Split(';');
            string fmt = split[0].Trim();

            if (fmt == "c0" || fmt == "#,0")
            {
                fmt = "#,##0";
            }
            else if (fmt == "c1" || fmt == "#,0.0")
            {
                fmt = "#,##0.0";
            }
            else if (fmt == "c2" || fmt == "#,0.00")
            {
                fmt = "#,##0.00";
            }
            else if (fmt == "#,0.0%" || fmt == "#,0.0 %")
            {
                fmt = "#,##0.0%";
            }
            else if (fmt == "#,0.00%" || fmt == "#,0.00 %")
            {
                fmt = "#,##0.00%";
            }
            else if (fmt == "#,0 %")
            {
                fmt = "#,##0%";
            }
            else if (fmt.Contains('%'))
            {
                fmt = fmt.Replace(",", "");
            }

            return fmt;
        }

        /// <summary>
        /// Adapter with the WaitCallback signature. The 'as' cast turns state that is not a
        /// scenario into null.
        /// </summary>
        private void computeScenario(object status)
        {
            computeScenario(status as cSensitivityScenario);
        }

        /// <summary>
        /// Creates a CalculationWorker, takes one clone from Appraisal.Clones bound to that worker,
        /// and dispatches by scenario type. The using blocks dispose the clone and the worker. The
        /// inner finally clears IsComputing even when computing throws. The outer catch logs the
        /// exception, and the outer finally raises Changed, so handlers always see IsComputing
        /// already false.
        /// </summary>
        private void computeScenario(cSensitivityScenario scenario)
        {
            try
            {
                // First, clone the instance.
                using (CalculationWorker calculationWorker = new CalculationWorker())
                {
                    try
                    {
                        using (CalculatorBase clone = Appraisal.Clones(1, null, calculationWorker)[0] as CalculatorBase)
                        {
                            if (clone is cBusinessAppraisal)
                            {
                                // If this is a business appraisal, we need to setup the default data otherwise
                                // we'll be playing with garbage.
                                (clone as cBusinessAppraisal).ApplyDefaultData();
                            }

                            computeScenario(scenario, calculationWorker, clone);
                        }
                    }
                    finally
                    {
                        scenario.IsComputing.SetValue(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
            }
            finally
            {
                OnChanged();
            }
        }

        /// <summary>
        /// Only Forward and GoalSeek are handled. Any other type throws, and the exception is
        /// logged by the caller.
        /// </summary>
        private void computeScenario(cSensitivityScenario scenario, CalculationWorker calculationWorker, CalculatorBase clone)
        {
            switch (scenario.Type.GetValue())
            {
                case SensitivityScenarioTypes.Forward:
                    computeForwardScenario(scenario, calculationWorker, clone);
                    break;
                case SensitivityScenarioTypes.GoalSeek:
                    computeGoalSeekScenario(scenario, calculationWorker, clone);
                    break;
                default:
                    throw new InvalidOperationException("Unknown scenario type");
            }
        }

        /// <summary>
        /// Passes the static inclusive-range check as the stopping test.
        /// </summary>
        private void computeGoalSeekScenario(cSensitivityScenario scenario, CalculationWorker calculationWorker, CalculatorBase clone)
        {
            goalSeek(clone, scenario, validation, calculationWorker);
        }

        /// <summary>
        /// prepareInputs fills the items' three slots but writes nothing to the clone, so the first
        /// recalculation gives the base outputs. Those must be read before any inputs change. The
        /// minus-one input values are then written, recalculated and read, and after that the
        /// plus-one values. The clone is left holding the plus-one inputs.
        /// </summary>
        private void computeForwardScenario(cSensitivityScenario scenario, CalculationWorker calculationWorker, CalculatorBase clone)
        {
            prepareInputs(scenario, clone);
            waitForCalcs(calculationWorker);
            setOutputs(scenario, clone, ScenarioPosition.Normal);

            setInputs(scenario, clone, ScenarioPosition.MinusOne);
            waitForCalcs(calculationWorker);
            setOutputs(scenario, clone, ScenarioPosition.MinusOne);

            setInputs(scenario, clone, ScenarioPosition.PlusOne);
            waitForCalcs(calculationWorker);
            setOutputs(scenario, clone, ScenarioPosition.PlusOne);
        }

        /// <summary>
        /// Takes each input that has a question, fetches its answers from the clone (one per
        /// matching object) and fills that many items by index. For percentage inputs that are one
        /// of the eight delta questions, the starting value comes from the matching gross-total
        /// answer, and isDelta makes SetValues scale the variation by that total. A percentage
        /// input with any other name keeps its own answers.
        /// </summary>
        private void prepareInputs(cSensitivityScenario scenario, CalculatorBase clone)
        {
            foreach (cSensitivityScenarioInputOutput input in scenario.Inputs.Where(q => q.Question.GetValue() != null))
            {
                string fqName = input.Question.GetValue().aqFqName;
                List<AnswerLightBase> answers = GetAnswerByQuestion(clone, fqName, scenario.ProductTypes).ToList();
                List<AnswerLightBase> baseAnswers = answers;

                // Guarantees at least one item, so the IsPercentage flag can be read below through
                // the first item's parent.
                if (input.Count == 0)
                {
                    input.Add(new cSensitivityScenarioInputOutputItem(input));
                }

                bool isDelta = false;

                if (input.Count > 0 && input[0]._Parent_.IsPercentage.GetValue())
                {
                    // Percentage deltas are applied to the matching gross total.
                    string baseFqName = fqName;
                    isDelta = true;

                    switch (fqName)
                    {
                        case "UnitType.UnitAcqCostsDelta":
                            baseFqName = "UnitType.UnitAcquisitionCost_GrossTotal";
                            break;
                        case "UnitType.UnitWorksCostsDelta":
                            baseFqName = "UnitType.UnitWorksCost_GrossTotal";
                            break;
                        case "UnitType.UnitFeesDelta":
                            baseFqName = "UnitType.UnitFeesCost_GrossTotal";
                            break;
                        case "UnitType.UnitOtherCostsDelta":
                            baseFqName = "UnitType.UnitOtherCosts_GrossTotal";
                            break;
                        case "SchemeAcqCostsDelta":
                            baseFqName = "SubTotalAcquisitionCosts_GrossTotal";
                            break;
                        case "SchemeWorksCostsDelta":
                            baseFqName = "SubTotalWorksCosts_GrossTotal";
                            break;
                        case "SchemeFeesDelta":
                            baseFqName = "SubTotalFeesCosts_GrossTotal";
                            break;
                        case "SchemeOtherCostsDelta":
                            baseFqName = "SubTotalOtherCosts_GrossTotal";
                            break;
                        default:
                            isDelta = false;
                            break;
                    }

                    // For names without a mapping, baseFqName is still fqName, so the same answers
                    // are fetched again. An empty result falls back to the input's own answers.
                    baseAnswers = GetAnswerByQuestion(clone, baseFqName, scenario.ProductTypes).ToList();

                    if (baseAnswers.Count == 0)
                    {
                        baseAnswers = answers;
                    }
                }

                // Relies on baseAnswers having at least as many entries as answers, in the same
                // object order. The gross-total lookups must therefore return one entry per unit
                // type, just as the delta lookups do.
                for (int i = 0; i < answers.Count; i++)
                {
                    AnswerLightBase answer = answers[i];
                    AnswerLightBase baseAnswer = baseAnswers[i];

                    if (input.Count <= i)
                    {
                        input.Add(new cSensitivityScenarioInputOutputItem(input));
                    }

                    object initialValue = null;

                    // A null answer is a unit type filtered out by product type. It gives a null
                    // initial value, and SetValues returns early for it, leaving that item's slots
                    // as they were.
                    if (baseAnswer != null)
                    {
                        initialValue = baseAnswer.GetAnswer();
                    }

                    SetValues(initialValue, answer, input[i], scenario.Type.GetValue(), isDelta);
                    input[i].ValueFormat.SetValue(sanitiseFormat(input.Question.GetValue().Format));
                }
            }
        }

        /// <summary>
        /// Writes the chosen slot of each item back into the clone, so the next recalculation uses
        /// the varied inputs.
        /// </summary>
        private void setInputs(cSensitivityScenario scenario, CalculatorBase clone, ScenarioPosition position)
        {
            foreach (cSensitivityScenarioInputOutput input in scenario.Inputs.Where(q => q.Question.GetValue() != null))
            {
                setInput(scenario, clone, position, input);
            }
        }

        private void setInput(cSensitivityScenario scenario, CalculatorBase clone, ScenarioPosition position, cSensitivityScenarioInputOutput input)
        {
            List<AnswerLightBase> answers = GetAnswerByQuestion(clone, input.Question.GetValue().aqFqName, scenario.ProductTypes).ToList();

            for (int i = 0; i < answers.Count; i++)
            {
                setInputAtIndex(position, input, answers, i);
            }
        }

        /// <summary>
        /// Selects the slot's value and format first, then writes the value into the matching clone
        /// answer. It also refreshes the column header from the answer's parent name. A null answer
        /// leaves the clone and the item unchanged.
        /// </summary>
        private static void setInputAtIndex(ScenarioPosition position, cSensitivityScenarioInputOutput input, List<AnswerLightBase> answers, int i)
        {
            AnswerLight<double?> target;
            AnswerLight<string> format;

            switch (position)
            {
                case ScenarioPosition.MinusOne:
                    target = input[i].ValueMinusOne;
                    format = input[i].ValueMinusOneFormat;
                    break;
                case ScenarioPosition.PlusOne:
                    target = input[i].ValuePlusOne;
                    format = input[i].ValuePlusOneFormat;
                    break;
                case ScenarioPosition.Normal:
                default:
                    target = input[i].Value;
                    format = input[i].ValueFormat;
                    break;
            }

            AnswerLightBase answer = answers[i];

            if (input.Count <= i)
            {
                input.Add(new cSensitivityScenarioInputOutputItem(input));
            }

            if (answer != null)
            {
                input[i].Header.SetValue((answer.ParentElement as INamed)?.GetName());
                answer.SetAnswer(target.GetValue());
                format.SetValue(sanitiseFormat(input.Question.GetValue().Format));
            }
        }

        /// <summary>
        /// Copies the clone's current output answers into the chosen slot of each output's items.
        /// </summary>
        private void setOutputs(cSensitivityScenario scenario, CalculatorBase clone, ScenarioPosition position)
        {
            foreach (cSensitivityScenarioInputOutput output in scenario.Outputs.Where(q => q.Question.GetValue() != null))
            {
                setOutput(scenario, clone, position, output);
            }
        }

        private void setOutput(cSensitivityScenario scenario, CalculatorBase clone, ScenarioPosition position, cSensitivityScenarioInputOutput output)
        {
            List<AnswerLightBase> answers = GetAnswerByQuestion(clone, output.Question.GetValue().aqFqName, scenario.ProductTypes).ToList();

            for (int i = 0; i < answers.Count; i++)
            {
                setOutputAtIndex(position, output, answers, i);
            }
        }

        /// <summary>
        /// Grows the item list as needed. A null answer clears the header and writes null into the
        /// slot, through SetValue's null-value path. Otherwise the answer's value is copied without
        /// variation. Non-numeric values are only reported by SetValue and leave the slot as it
        /// was.
        /// </summary>
        private void setOutputAtIndex(ScenarioPosition position, cSensitivityScenarioInputOutput output, List<AnswerLightBase> answers, int i)
        {
            if (output.Count <= i)
            {
                output.Add(new cSensitivityScenarioInputOutputItem(output));
            }

            AnswerLight<double?> target;
            AnswerLight<string> format;

            switch (position)
            {
                case ScenarioPosition.MinusOne:
                    target = output[i].ValueMinusOne;
                    format = output[i].ValueMinusOneFormat;
                    break;
                case ScenarioPosition.PlusOne:
                    target = output[i].ValuePlusOne;
                    format = output[i].ValuePlusOneFormat;
                    break;
                case ScenarioPosition.Normal:
                default:
                    target = output[i].Value;
                    format = output[i].ValueFormat;
                    break;
            }

            AnswerLightBase answer = answers[i];

            if (answer == null)
            {
                output[i].Header.SetValue(null);
                SetValue(target, null, null, false);
                return;
            }

            output[i].Header.SetValue((answer.ParentElement as INamed)?.GetName());
            SetValue(target, answer.GetAnswer(), null, false);
            format.SetValue(sanitiseFormat(output.Question.GetValue().Format));
        }

        private class GoalSeekHelper
        {
            public GoalSeekHelper(double? _low_, double? _high_)
            {
                low = _low_;
                high = _high_;
            }

            public double? low;
            public double? high;
        }

        /// <summary>
        /// Inclusive range test: with bounds 5 and 10, both 5 and 10 pass.
        /// </summary>
        private static Func<double, double, double, bool> validation =
            (double value, double lowerBound, double upperBound) => lowerBound <= value && value <= upperBound;

        /// <summary>
        /// Runs at least one synchronous pass and keeps repeating while the shared
        /// JobPool._IsCalculating flag is set. The caller blocks until every pending calculation
        /// has settled.
        /// </summary>
        private void waitForCalcs(CalculationWorker calculationWorker)
        {
            do
            {
                calculationWorker.ComputeSynchronously();
            } while (JobPool._IsCalculating);
        }

        /// <summary>
        /// True only when each result has a value within [lb, ub]. An empty array gives true.
        /// Example: {5, null} with bounds 0 and 10 gives false.
        /// </summary>
        private bool goalSeekCanStop(double?[] results, Func<double, double, double, bool> validation, double lb, double ub)
        {
            bool valid = true;

            foreach (double? value in results)
            {
                if (!value.HasValue || !validation(value.Value, lb, ub))
                {
                    valid = false;
                    break;
                }
            }

            return valid;
        }

        /// <summary>
        /// Chooses the two starting inputs for goal seek. A format containing '%' gives -0.1 and
        /// 0.1. A format containing 'c' or '£' gives 1 and 10,000,000. Otherwise the guesses are a
        /// tenth of the current value and ten times it: 200 gives 20 and 2000. A current value of 0
        /// gives 0 for both guesses.
        /// </summary>
        private void makeInitialGuess(IQuestion question, double value, ref double? lowGuess, ref double? highGuess)
        {
            if (!string.IsNullOrEmpty(question.Format) && question.Format.Contains("%"))
            {
                lowGuess = -0.1;
                highGuess = 0.1; // -10% to +10%
            }
            else if (!string.IsNullOrEmpty(question.Format) && (question.Format.Contains("c") || question.Format.Contains("£")))
            {
                lowGuess = 1;
                highGuess = 10000000; // between 1 and 10m
            }
            else
            {
                lowGuess = value / 10;
                highGuess = value * 10;
            }
        }

        /// <summary>
        /// Records the clone's current input and output answers into each item's Value slot. New
        /// items get a header and format only when they are created. The variation is 0, so the
        /// percentage path writes value*(1+0): 0.05 stays 0.05. The input slots therefore hold the
        /// inputs last tried, and the output slots the outputs those inputs produced.
        /// </summary>
        private void setAnswers(
            int numInputs,
            cSensitivityScenarioInputOutput input, cSensitivityScenarioInputOutput output,
            List<AnswerLightBase> input_answers, List<AnswerLightBase> output_answers
        )
        {
            for (int i = 0; i < numInputs; i++)
            {
                if (input.Count <= i)
                {
                    input.Add(new cSensitivityScenarioInputOutputItem(input));
                    input[i].Header.SetValue((input_answers[i].ParentElement as INamed)?.GetName());
                    input[i].ValueFormat.SetValue(sanitiseFormat(input.Question.GetValue().Format));
                }

                SetValue(input[i].Value, input_answers[i].GetAnswer(), 0, input.IsPercentage.GetValue());
            }

            for (int i = 0; i < output_answers.Count; i++)
            {
                if (output.Count <= i)
                {
                    output.Add(new cSensitivityScenarioInputOutputItem(output));
                    output[i].Header.SetValue((output_answers[i].ParentElement as INamed)?.GetName());
                    output[i].ValueFormat.SetValue(sanitiseFormat(output.Question.GetValue().Format));
                }

                SetValue(output[i].Value, output_answers[i].GetAnswer(), 0, false);
            }
        }

        private void getAnswers(List<AnswerLightBase> answers, double?[] values)
        {
            if (answers == null || values == null || answers.Count != values.Length)
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < answers.Count; i++)
            {
                try
                {
                    values[i] = Convert.ToDouble(answers[i].GetAnswer());
                }
                catch (Exception)
                {
                    values[i] = null;
                }
            }
        }

        /// <summary>
        /// Same length rule as getAnswers. Each value, including null, is written straight into the
        /// clone's answer.
        /// </summary>
        private void setAnswers(List<AnswerLightBase> answers, double?[] values)
        {
            if (answers == null || values == null || answers.Count != values.Length)
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < answers.Count; i++)
            {
                answers[i].SetAnswer(values[i]);
            }
        }

        /// <summary>
        /// Accepts at most one input and one output definition; with more it only logs. A missing
        /// input or output returns silently. The target is the output's [LowerBound, UpperBound]
        /// range, aimed at its midpoint. The search first checks the current state, then two
        /// initial guesses, then runs up to 20 secant steps. Each step fits a line through the two
        /// kept points and solves it for the midpoint. Whenever the search stops, the clone's
        /// current values are recorded into the items.
        /// </summary>
        private void goalSeek(CalculatorBase clone, cSensitivityScenario scenario, Func<double, double, double, bool> validation, CalculationWorker calculationWorker)
        {
            if (scenario.Inputs.Count > 1 || scenario.Outputs.Count > 1)
            {
                Converter.WriteToLog(() => "Goal seek error. Inputs or Outputs not defined.");
                return;
            }

            cSensitivityScenarioInputOutput input = scenario.Inputs.GetFirst();
            if (input == null)
            {
                return;
            }

            cSensitivityScenarioInputOutput output = scenario.Outputs.GetFirst();
            if (output == null)
            {
                return;
            }

            double? lb = output.LowerBound.GetValue();
            double? ub = output.UpperBound.GetValue();

            if (lb == null || ub == null)
            {
                Converter.WriteToLog(() => "Goal seek error. Lower and Upper bounds are not defined");
                return;
            }

            // Example: bounds 100 and 200 give a midpoint of 150. approximation is an absolute
            // output difference below which the search stops.
            double mid = (lb.Value + ub.Value) / 2;
            double approximation = 0.5;
            List<AnswerLightBase> input_answers = GetAnswerByQuestion(clone, input.Question.GetValue().aqFqName, scenario.ProductTypes).ToList();
            List<AnswerLightBase> output_answers = GetAnswerByQuestion(clone, output.Question.GetValue().aqFqName, scenario.ProductTypes).ToList();

            // One question can resolve to several answers, for example one per unit type. All
            // inputs move together, and every output must be in range.
            int numInputs = input_answers.Count;
            int numOutputs = output_answers.Count;

            double?[] inputs = new double?[numInputs];
            double?[] outputs = new double?[numOutputs];

            getAnswers(output_answers, outputs);
            if (goalSeekCanStop(outputs, validation, lb.Value, ub.Value))
            {
                // Yay. If this is true I'm really surprised. Maybe the user set really odd limits.
                setAnswers(numInputs, input, output, input_answers, output_answers);
                return;
            }

            // We need initial guesses. Goal seek can't work without those.
            double?[] x1 = new double?[numInputs];
            double?[] y1 = new double?[numOutputs];

            double?[] x2 = new double?[numInputs];
            double?[] y2 = new double?[numOutputs];

            double?[] delta = new double?[numInputs];

            for (int i = 0; i < numInputs; i++)
            {
                // A null current answer converts to 0. delta is the stopping gap, 1/100000 of the
                // initial spread: guesses -0.1 and 0.1 give 0.000002.
                makeInitialGuess(input.Question.GetValue(), Convert.ToDouble(input_answers[i].GetAnswer()), ref x1[i], ref x2[i]);
                delta[i] = Math.Abs(x1[i].Value - x2[i].Value) / 100000;
            }

            // Each guess is written to every input at once, and the outputs are then read after
            // recalculating.
            setAnswers(input_answers, x1);
            waitForCalcs(calculationWorker);
            getAnswers(output_answers, y1);

            if (goalSeekCanStop(y1, validation, lb.Value, ub.Value))
            {
                // Yay. If this is true I'm really surprised. Maybe the user set really odd limits.
                setAnswers(numInputs, input, output, input_answers, output_answers);
                return;
            }

            setAnswers(input_answers, x2);
            waitForCalcs(calculationWorker);
            getAnswers(output_answers, y2);

            if (goalSeekCanStop(y2, validation, lb.Value, ub.Value))
            {
                // Yay. If this is true I'm really surprised. Maybe the user set really odd limits.
                setAnswers(numInputs, input, output, input_answers, output_answers);
                return;
            }

            int maxIterations = 20;
            // Each pass stops early if any input's two points are closer than delta, or any
            // output's two values differ by less than approximation. Breaking out skips the range
            // check and goes straight to the final recording.
            for (int i = 1; i <= maxIterations; i++)
            {
                double?[] nextOut = new double?[numOutputs];
                double?[] delta_x = new double?[numInputs];
                bool breakout = false;

                for (int j = 0; j < numInputs; j++)
                {
                    delta_x[j] = x2[j] - x1[j];

                    if (Math.Abs(delta_x[j].Value) < delta[j].Value)
                    {
                        breakout = true;
                        break;
                    }
                }

                for (int j = 0; j < numOutputs; j++)
                {
                    nextOut[j] = y2[j] - y1[j];
                    if (Math.Abs(nextOut[j].Value) < approximation)
                    {
                        breakout = true;
                        break;
                    }
                }

                if (breakout)
                    break;

                double?[] slope = new double?[numInputs];
                // Work out the slope
                for (int j = 0; j < numInputs; j++)
                {
                    // Only the first output's difference is used. Example: points (0,100) and
                    // (10,300) give a slope of 20 and an intercept of 100, so the target 150 gives
                    // the input (150-100)/20 = 2.5.
                    slope[j] = nextOut[0] / delta_x[j];
                }

                double?[] inc = new double?[numInputs];

                for (int j = 0; j < numInputs; j++)
                {
                    inc[j] = y1[0] - x1[j] * slope[j];
                    inputs[j] = (mid - inc[j]) / slope[j];
                }

                setAnswers(input_answers, inputs);
                waitForCalcs(calculationWorker);

                getAnswers(output_answers, outputs);
                if (goalSeekCanStop(outputs, validation, lb.Value, ub.Value))
                {
                    // Yay. If this is true I'm really surprised. Maybe the user set really odd limits.
                    setAnswers(numInputs, input, output, input_answers, output_answers);
                    return;
                }

                // Keeps the point nearer the midpoint and replaces the other with the new one; a
                // null output is replaced first. Example: with a midpoint of 150, y1=100 and
                // y2=300, y1 is nearer, so (x2,y2) takes the new input and output.
                double? prevY1 = y1[0], prevY2 = y2[0];
                for (int j = 0; j < numInputs; j++)
                {
                    if (prevY1 == null)
                    {
                        x1[j] = inputs[j];
                        y1[0] = outputs[0];
                    }
                    else if (prevY2 == null)
                    {
                        x2[j] = inputs[j];
                        y2[0] = outputs[0];
                    }
                    else if (Math.Abs(prevY1.Value - mid) < Math.Abs(prevY2.Value - mid))
                    {
                        x2[j] = inputs[j];
                        y2[0] = outputs[0];
                    }
                    else
                    {
                        x1[j] = inputs[j];
                        y1[0] = outputs[0];
                    }
                }
            }

            // Reached when the iterations run out or a gap becomes too small. The last inputs
            // tried are recorded even if the output is still outside the bounds.
            setAnswers(numInputs, input, output, input_answers, output_answers);
        }

        /// <summary>
        /// For Forward scenarios the slots become value, value minus variation and value plus
        /// variation. With IsPercentage the variation is a fraction: 200 with 0.1 gives 180 and
        /// 220, while a plain variation of 5 gives 195 and 205. For percentage delta questions the
        /// variation is scaled by the gross total and the slots hold offsets: 0.1 on a total of
        /// 50000 gives 0, -5000 and 5000. For GoalSeek the slots hold the lower bound, the midpoint
        /// and the upper bound.
        /// </summary>
        private void SetValues(object initialValue, AnswerLightBase source, cSensitivityScenarioInputOutputItem io, SensitivityScenarioTypes type, bool isDelta)
        {
            if (source == null)
            {
                return;
            }

            io.Header.SetValue((source.ParentElement as INamed)?.GetName());

            switch (type)
            {
                case SensitivityScenarioTypes.Forward:
                    var value = initialValue;
                    bool isPercent = io._Parent_.IsPercentage.GetValue();
                    double variation = io._Parent_.Variation.GetValue() ?? 0;

                    if (isPercent && isDelta)
                    {
                        // A null gross total converts to 0 here, which gives zero offsets.
                        variation *= Convert.ToDouble(initialValue);

                        SetValue(io.Value, 0, 0, false);
                        SetValue(io.ValueMinusOne, -variation, 0, false);
                        SetValue(io.ValuePlusOne, variation, 0, false);
                    }
                    else
                    {
                        SetValue(io.Value, value, null, isPercent);
                        SetValue(io.ValueMinusOne, value, -variation, isPercent);
                        SetValue(io.ValuePlusOne, value, +variation, isPercent);
                    }

                    break;
                case SensitivityScenarioTypes.GoalSeek:
                    // A missing lower or upper bound counts as 0 in the minus-one and middle
                    // slots. The plus-one slot gets the raw upper bound, so null stays null there.
                    SetValue(io.ValueMinusOne, io._Parent_.LowerBound.GetValue().GetValueOrDefault(), null, false);
                    SetValue(io.Value, (io._Parent_.LowerBound.GetValue().GetValueOrDefault() + io._Parent_.UpperBound.GetValue().GetValueOrDefault()) / 2, null, false);
                    SetValue(io.ValuePlusOne, io._Parent_.UpperBound.GetValue(), null, false);
                    break;
                default:
                    throw new InvalidOperationException("Unknown scenario type");
            }
        }

        /// <summary>
        /// A null value writes the variation itself, which may be null. Otherwise double, decimal,
        /// int and byte values are turned into doubles. A percentage applies value*(1+variation),
        /// and anything else applies value+variation: a decimal 1000 with -0.05 as a percentage
        /// gives 950. Other types are not written; only a message is passed to Writeline, and the
        /// target keeps its value.
        /// </summary>
        private void SetValue(AnswerLightBase answer, object value, double? variation, bool isPercent)
        {
            if (value == null)
            {
                answer.SetAnswer(variation);
                return;
            }

            variation = variation ?? 0;

            var type = value.GetType();
            if (type == typeof(double) || type == typeof(double?))
            {
                if (isPercent)
                {
                    answer.SetAnswer((double)value * (1 + variation));
                }
                else
                {
                    answer.SetAnswer((double)value + variation);
                }
            }
            else if (type == typeof(Decimal) || type == typeof(Decimal?))
            {
                if (isPercent)
                {
                    answer.SetAnswer(Convert.ToDouble((Decimal)value) * (1 + variation));
                }
                else
                {
                    answer.SetAnswer(Convert.ToDouble((Decimal)value) + variation);
                }
            }
            else if (type == typeof(int) || type == typeof(int?))
            {
                if (isPercent)
                {
                    answer.SetAnswer(Convert.ToDouble((int)value) * (1 + variation));
                }
                else
                {
                    answer.SetAnswer(Convert.ToDouble((int)value) + variation);
                }
            }
            else if (type == typeof(byte) || type == typeof(byte?))
            {
                if (isPercent)
                {
                    answer.SetAnswer(Convert.ToDouble((byte)value) * (1 + variation));
                }
                else
                {
                    answer.SetAnswer(Convert.ToDouble((byte)value) + variation);
                }
            }
            else
            {
                $"SetValue not implemented for type {type}.".Writeline();
            }
        }

        /// <summary>
        /// Splits the name at its first dot: "UnitType.UnitFeesDelta" gives the prefix "UnitType"
        /// and the suffix "UnitFeesDelta". A name without a dot reads from the instance itself. The
        /// prefix picks the objects to read from, and the suffix names the property read on each.
        /// The results come from a lazy iterator, so callers take ToList to get a fixed, indexable
        /// list.
        /// </summary>
        private IEnumerable<AnswerLightBase> GetAnswerByQuestion(ICalculator instance, string fqname, cSensitivityScenarioProductTypes productTypes)
        {
            string suffix = fqname;
            string prefix = fqname;

            string[] split = fqname.Split(new[] { '.' }, 2);
            if (split.Count() == 2)
            {
                prefix = split[0];
                suffix = split[1];
            }

            var mapping = new Dictionary<string, string>();
            // Prefixes whose property name differs from the prefix itself. Here only
            // "CapitalReceipt" is mapped, to "CapitalReceiptList".
            mapping.Add("CapitalReceipt", "CapitalReceiptList");

            List<ICalculator> instanceToUse = new List<ICalculator>() { instance };
            PropertyInfo propertyInfo = null;

            if (prefix == "DevCashflow")
            {
                // We need a look up here.
                var propInfo = instance.GetType().GetProperty(prefix);
                instanceToUse = new List<ICalculator>() { propInfo.GetValue(instance, null) as cDevCashflow };
            }
            else if (prefix == "InterestOnPositiveBalances" || prefix == "InterestOnNegativeBalances")
            {
                // We need a look up here.
                var propInfo = instance.GetType().GetProperty("DevCashflow");
                instanceToUse = new List<ICalculator>() { propInfo.GetValue(instance, null) as cDevCashflow };
            }
            else if (prefix == "DRABETROLongTermCashflowItem")
            {
                DebugOnlyBase.Break();
                instanceToUse = new List<ICalculator>();
                var ltf = instance.GetType().GetProperty("LTCF").GetValue(instance, null) as cLTCFBase;

                foreach (ICalculator i in ltf.InternalItems)
                {
                    instanceToUse.Add(i);
                }
            }
            else if (prefix != suffix)
            {
                PropertyInfo propInfo = null;

                if (mapping.ContainsKey(prefix))
                {
                    propInfo = instance.GetType().GetProperty(mapping[prefix]);
                }
                else
                {
                    propInfo = instance.GetType().GetProperty(prefix);

                    // Also check for plurals.
                    if (propInfo == null)
                    {
                        propInfo = instance.GetType().GetProperty(prefix + "s");
                    }
                }

                if (propInfo != null)
                {
                    instanceToUse = new List<ICalculator>();
                    var value = propInfo.GetValue(instance, null) as ICalculator;
                    // Collections are expanded item by item. A single calculator value is used as
                    // it is.
                    if (value is IThreadSafeCollection)
                    {
                        foreach (ICalculator item in value as IThreadSafeCollection)
                        {
                            bool isValid = true;

                            // Unit types are filtered by the scenario's product types unless one
                            // of them is "Any", which here is matched case-insensitively. Other
                            // collections are never filtered.
                            if (prefix == "UnitType")
                            {
                                var ut = item as cUnitType;

                                bool anyProduct = false;

                                foreach (var productType in productTypes)
                                {
                                    if (string.Equals(productType.ProductType.GetValue(), "Any", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        anyProduct = true;
                                        break;
                                    }
                                }

                                if (!anyProduct)
                                {
                                    isValid = productTypes.Any(pt => pt.ProductType.GetValue() == ut.DrabetroProductType.GetValue());
                                }
                            }

                            if (isValid)
                            {
                                instanceToUse.Add(item);
                            }
                            else
                            {
                                // A filtered-out unit type yields a null placeholder, so positions
                                // still line up with the collection order.
                                instanceToUse.Add(null);
                            }
                        }
                    }
                    else
                    {
                        instanceToUse.Add(value);
                    }
                }
            }

            if (instanceToUse != null)
            {
                for (int i = 0; i < instanceToUse.Count; i++)
                {
                    // I'm sure for UnitType this doesn't guarantee order of the objects. What if they're deleted / rearranged?
                    var item = instanceToUse[i];
                    if (item == null)
                    {
                        yield return null;
                        continue;
                    }

                    // If the object lacks the suffix property, the nearest ancestor that has it is
                    // used instead. If neither has it, nothing is yielded for that object.
                    propertyInfo = item.GetType().GetProperty(suffix);
                    if (propertyInfo == null)
                    {
                        var parent_instance = getCalculatorWithProperty((item as ICalculatorBase).ParentElement, suffix);
                        if (parent_instance != null)
                        {
                            item = parent_instance;
                            propertyInfo = item.GetType().GetProperty(suffix);
                        }
                    }

                    if (propertyInfo != null)
                    {
                        var value = propertyInfo.GetValue(item, null);

                        // List properties yield one entry per element: cRent gives its Amount,
                        // ToYear gives its Value, and any other element gives null.
                        if (value is IList)
                        {
                            foreach (object listItem in value as IList)
                            {
                                if (listItem is cRent)
                                {
                                    yield return (listItem as cRent).Amount;
                                }
                                else if (listItem is ToYear)
                                {
                                    yield return (listItem as ToYear).Value;
                                }
                                else
                                {
                                    yield return null;
                                }
                            }
                        }
                        else
                        {
                            // A non-list value that is not an AnswerLightBase yields null.
                            yield return value as AnswerLightBase;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the ParentElement chain recursively and returns the first calculator whose type
        /// has a public property with this name. It returns null once the chain ends.
        /// </summary>
        private ICalculator getCalculatorWithProperty(ICalculator parent, string property)
        {
            if (parent == null)
            {
                return null;
            }

            if (parent.GetType().GetProperty(property) != null)
            {
                return parent;
            }

            return getCalculatorWithProperty(((ICalculatorBase)parent).ParentElement, property);
        }
        #endregion
    }
}
