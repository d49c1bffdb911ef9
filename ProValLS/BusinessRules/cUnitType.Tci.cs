/*
 * Computes a unit type's TCI figures, its rent points and a few derived unit details from lookup
 * tables in cProValBase and from questionnaire answers read through CustomProperties.
 * CalculatePoints runs RecalculatePoints and then RecalculateTCI. RecalculateTCI stores
 * TCIGrossMultiplier, which CalculateAdjustedTCIPerPerson multiplies by the basic cost from
 * CalculateBasicTCI. That adjusted cost then feeds the per-person grant, the total TCI and the
 * total grant. Lookups match only the first character of the appraisal cost group, and each step
 * writes its result with SetValue. The point and multiplier steps also leave a line-by-line
 * explanation in the Comments of the field they set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using DRABETRO.Analysis.Source;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRABETRO.BL.Core;
using Questions;
using ProValCashflow;
using LandscapeHelper;
using SelleRia;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType: cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, Interfaces.IHandoverOffset
    {
        #region Rules
        #region TCI

        /// <summary>
        /// Picks the per-person base cost from AllTCIUnitCosts and stores zero whenever no figure
        /// can be chosen. For example, with cost group "B2", gross area 72 and 'B' rows capped at
        /// 60, 80 and 100, the row capped at 80 is used.
        /// </summary>
        [DependsOn(Controls.TciCostGroup)]
        [DependsOn(Controls.TciGrantAnswer)]
        [ExternalDependency(ExternalDependency.Sources.Questions, 7000040 /*new-build-type*/)]
        public void CalculateBasicTCI()
        {
            // If there is no selected TCI Rate it should return the low default rate and not break on an error checking against ""
            if (string.IsNullOrWhiteSpace(TCIGrantRateType.GetValue()))
            {
                BasicTCIPerPerson.SetValue(decimal.Zero);
                return;
            }

            // Only the first character of the cost group is matched, so "B1" and "B2" share the
            // same unit-cost rows. A null or empty cost group leaves this null and ends with zero.
            char? firstLetter = null;
            string costGroup = Appraisal.CostGroup.GetValue();
            if (costGroup != null && costGroup.Length > 0)
            {
                firstLetter = costGroup[0];
            }
            if (firstLetter == null)
            {
                BasicTCIPerPerson.SetValue(decimal.Zero);
                return;
            }

            // Keeps the rows whose area cap covers the gross area and sorts them ascending, so the
            // first row is the tightest band. A gross area above every cap gives null.
            Interfaces.ITCIUnitCost tucObj =
                cProValBase.AllTCIUnitCosts.Values.Where(tuc =>
                tuc.tucCostGroup == firstLetter && tuc.tucMaxArea >= (double)GrossArea.GetValue())
                    .OrderBy(tuc => tuc.tucMaxArea)
                    .FirstOrDefault();

            if (tucObj is null)
            {
                tucObj = cProValBase.AllTCIUnitCosts.Values.Where(tuc => tuc.tucCostGroup == firstLetter && tuc.tucMaxArea >= (double)GrossArea.GetValue())
                    .OrderBy(tuc => tuc.tucMaxArea)
                    .FirstOrDefault();

                BasicTCIPerPerson.SetValue(decimal.Zero);
            }
            // Reached with null when the cost group has no rows or no band is large enough for the
            // gross area.
            if (tucObj is null)
            {
                BasicTCIPerPerson.SetValue(decimal.Zero);
                return;
            }
            // This per-person figure is what CalculateAdjustedTCIPerPerson scales by the gross
            // multiplier.
            BasicTCIPerPerson.SetValue(Converter.AsDecimal(tucObj.tucCost));
        }

        [DependsOn(Controls.TciGrossMultiplier)]
        [DependsOn(Controls.BasicTCIPerPerson)]
        public void CalculateAdjustedTCIPerPerson()
        {
            // TCIGrossMultiplier comes from RecalculateTCI. For example, 1.15 × 1,000 = 1,150.
            AdjustedTCIPerPerson.SetValue(TCIGrossMultiplier.GetValue() * BasicTCIPerPerson.GetValue());
        }

        /// <summary>
        /// Chooses the grant-rate row that matches the cost group's first character and the
        /// selected build category, taking the smallest multiplier cap that is not below the
        /// current gross multiplier.
        /// </summary>
        [DependsOn(Controls.TciCostGroup)]
        [DependsOn(Controls.TciGrossMultiplier)]
        [ExternalDependency(ExternalDependency.Sources.Questions, 7000032 /*tciGrantAnswer*/)]
        public void CalculateTCIGrantRate()
        {
            #region Derive Cost Group

            // Uses the same first-letter derivation as CalculateBasicTCI. A null letter matches no
            // row and so gives a zero rate.
            char? firstLetter = null;
            string costGroup = Appraisal.CostGroup.GetValue();
            if (costGroup != null && costGroup.Length > 0)
            {
                firstLetter = costGroup[0];
            }

            #endregion Derive Cost Group

            // For example, with gross multiplier 1.04 and caps of 1.0, 1.1 and 1.3, the row capped
            // at 1.1 is used. A multiplier above every cap finds no row.
            Interfaces.ITCIGrantRate grantRate = cProValBase.AllTCIGrantRates.Values.
                Where(tgr => tgr.tgrCostGroup == firstLetter && tgr.tgrMaxMultiplier >= (double)TCIGrossMultiplier.GetValue() && tgr.tgrBuildCategory == TCIGrantRateType.GetValue()).
                OrderBy(tgr => tgr.tgrMaxMultiplier).
                FirstOrDefault();

            if (grantRate is null)
            {
                TCIGrantRate.SetValue(decimal.Zero);
                return;
            }
            // tgrValue is held as a percentage and converted here to a fraction, so 45 becomes
            // 0.45 before it multiplies any cost.
            TCIGrantRate.SetValue(Converter.AsDecimal(grantRate.tgrValue) / 100);
        }

        [DependsOn(Controls.AdjustedTCIPerPerson)]
        [DependsOn(Controls.TciGrantRate)]
        public void CalculateNormalTCIGrantPerPerson()
        {
            // Grant for one person, for example 1,150 × 0.45 = 517.5.
            NormalTCIGrantPerPerson.SetValue(AdjustedTCIPerPerson.GetValue() * TCIGrantRate.GetValue());
        }

        [DependsOn(Controls.NumberPersons)]
        [DependsOn(Controls.AdjustedTCIPerPerson)]
        [DependsOn(Controls.IsSelfContained)]
        public void CalculateTotalTCI()
        {         
            // A self-contained unit counts the adjusted cost once. Other units multiply it by the
            // number of persons, and a missing count counts as one. For example, 1,150 × 3 =
            // 3,450.
            if (this.IsSelfContained)
            {
                this.TotalTCI.SetValue(this.AdjustedTCIPerPerson.GetValue());
            }
            else
            {
                this.TotalTCI.SetValue(this.AdjustedTCIPerPerson.GetValue() * (Persons.GetValue() ?? 1));
            }
        }

        [DependsOn(Controls.TciGrantRate)]
        [DependsOn(Controls.TotalTCI)]
        public void CalculateTCIGrant()
        {
            // Uses TotalTCI, so the person count is already included. For example, 0.45 × 3,450 =
            // 1,552.5.
            TCIGrant.SetValue(TCIGrantRate.GetValue() * TotalTCI.GetValue());
        }

        [DependsOn(Controls.DoubleBedrooms)]
        [DependsOn(Controls.SingleBedrooms)]
        [DependsOn(Controls.OfficialAdjAnswer)]
        [DependsOn(Controls.CostGroup)]
        [DependsOn(Controls.GrossArea)]
        [DependsOn(Controls.TciGrantAnswer)]
        [DependsOn(Controls.CpoGroup)]
        [DependsOn(Controls.Release)]
        [ExternalDependency(ExternalDependency.Sources.Appraisal, 7000005 /*CpoGroup*/)]
        [ExternalDependency(ExternalDependency.Sources.Appraisal, 7000012 /*Release*/)]
        [ExternalDependency(ExternalDependency.Sources.Questions, 7000025 /*OfficialDoubleBedrooms*/)]
        [ExternalDependency(ExternalDependency.Sources.Questions, 7000028 /*BespokeOfficialSize*/)]
        [ExternalDependency(ExternalDependency.Sources.Questions, 7000029 /*UtilityRoomSizeOfficial*/)]
        [ExternalDependency(ExternalDependency.Sources.Questions, 7000030 /*SpecialDesignAdaptionsOfficial*/)]
        public void CalculatePoints()
        {
            // Runs only when the configuration's UseTCI is true; otherwise neither step runs and
            // the stored points and multiplier keep their previous values.
            if (cAppraisalSharedProperies.Configuration.UseTCI == true)
            {
                RecalculatePoints();
                RecalculateTCI();
            }
        }

        /// <summary>
        /// Builds the internal and official point totals from the floor-area band, the
        /// discretionary points and every answered rent-point group. Each total gets a text
        /// breakdown of its additions.
        /// </summary>
        public void RecalculatePoints()
        {
            // An invalid unit leaves every point field unchanged.
            if (!this.IsValid) return;

            #region Floor area points

            // A zero adjustment is treated as unset and reseeded from the configuration default on
            // every run, so only a nonzero entry survives.
            if (OfficialAdjPoints.GetValue() == 0)
            {
                OfficialAdjPoints.SetValue(cAppraisalSharedProperies.Configuration.TCIOfficialAdjPoints);
            }

            // Units under 39 look for "small flat/bedsit" rows, and the rest look for "flat" or
            // "house" by the Flat flag. The test is a case-insensitive substring search. The
            // smallest band whose cap covers the gross area wins, so a house of 85 with bands of
            // 80, 90 and 100 gets the 90 band.
            var sizePoint = LandscapeHelper.Helper.GetFirst(cProValBase.AllSizePoints.Values.Where(
                q => q.spUnitType.IndexOf(GrossArea.Value < 39.0M ? "small flat/bedsit" : (Flat == true ? "flat" : "house"), StringComparison.OrdinalIgnoreCase) > -1
                    && Converter.AsDecimal(q.spMaxArea) >= GrossArea.GetValue()).OrderBy(q => q.spMaxArea));

            // With no band the floor-area points become zero rather than keeping older values.
            if (sizePoint == null)
            {
                InternalFloorAreaPoints.SetValue(0);
                OfficialFloorAreaPoints.SetValue(0);
            }
            else
            {
                InternalFloorAreaPoints.SetValue(Converter.AsDecimal(sizePoint.spInternalPoints));
                OfficialFloorAreaPoints.SetValue(Converter.AsDecimal(sizePoint.spOfficialPoints));
            }

            #endregion

            #region Discretionary points

            StringBuilder sbInternal = new StringBuilder();
            StringBuilder sbOfficial = new StringBuilder();

            // Running totals begin with floor area plus discretionary points. Every later addition
            // appends a matching line, so the stored text explains the final sum.
            decimal internalPoints = InternalFloorAreaPoints.GetValue() + DiscretionaryInternalPoints.GetValue();
            decimal officialPoints = OfficialFloorAreaPoints.GetValue() + DiscretionaryOfficialPoints.GetValue();

            sbInternal.AppendLine(String.Format("  {0} = Floor area", InternalFloorAreaPoints.GetValue()));
            sbInternal.AppendLine(String.Format("+  {0} = Discressionary points", DiscretionaryInternalPoints.GetValue()));

            sbOfficial.AppendLine(String.Format("  {0} = Floor area", OfficialFloorAreaPoints.GetValue()));
            sbOfficial.AppendLine(String.Format("+ {0} = Discressionary points", DiscretionaryOfficialPoints.GetValue()));

            // Groups are taken in pgOrder so the breakdown lines follow that order. An exception
            // is written out and ends only the current group; points it already added stay in the
            // totals.
            foreach (var pointGroup in cProValBase.AllPointGroups.Values.OrderBy(pg => pg.pgOrder))
            {
                try
                {
                    // In a multi-select group each rent point is its own checkbox, answered under
                    // the group key plus "_" plus the point key. A point counts when its answer is
                    // boolean true or the string "True".
                    if (pointGroup.pgMultiSelect)
                    {
                        foreach (var point in cProValBase.AllRentPoints.Values.Where(pt => pt.pCategory == pointGroup.pgName))
                        {
                            var answerLight = CustomProperties.GetAnswer(pointGroup.Key + "_" + point.Key);
                            if (answerLight == null) continue;
                            var val = answerLight.GetAnswer();
                            if (val == null) continue;
                            if (!HelperFuncs.isEquivalentTo(val, true) && val.ToString() != "True") continue;

                            // Points priced per room are scaled by the matching bedroom count, and
                            // all other points count once. For example, 2 points per double room
                            // with 3 double bedrooms adds 6.
                            decimal multiplier = 1;
                            if (point.pPer == "Double Room") multiplier = (decimal)DoubleBedrooms.GetValue();
                            else if (point.pPer == "Single Room") multiplier = (decimal)SingleBedrooms.GetValue();

                            if (point.pInternalPoints != 0)
                            {
                                var txt = String.Format("+ {2} = {0} : {1}", pointGroup.pgName, point.pName, (decimal)point.pInternalPoints * multiplier);
                                sbInternal.AppendLine(txt);
                            }

                            if (point.pOfficialPoints != 0)
                            {
                                var txt = String.Format("+ {2} = {0} : {1}", pointGroup.pgName, point.pName, (decimal)point.pOfficialPoints * multiplier);
                                sbOfficial.AppendLine(txt);
                            }

                            internalPoints += (decimal)point.pInternalPoints * multiplier;
                            officialPoints += (decimal)point.pOfficialPoints * multiplier;
                        }
                        // Skips the single-select handling below for this group.
                        continue;
                    }

                    // In a single-select group the answer under the group key holds the chosen
                    // point name. The first rent point with that name is counted and the loop
                    // breaks, so a group adds at most one point.
                    object selectedRentPointName = null;

                    var answerLight2 = CustomProperties.GetAnswer(pointGroup.Key);
                    if (answerLight2 != null)
                        selectedRentPointName = answerLight2.GetAnswer();

                    foreach (var point in cProValBase.AllRentPoints.Values.Where(p => p.pCategory == pointGroup.pgName))
                    {
                        if (HelperFuncs.isEquivalentTo(point.pName, selectedRentPointName))
                        {
                            decimal multiplier = 1;
                            if (point.pPer == "Double Room") multiplier = (decimal)DoubleBedrooms.GetValue();
                            else if (point.pPer == "Single Room") multiplier = (decimal)SingleBedrooms.GetValue();

                            if (point.pInternalPoints != 0)
                            {
                                var txt = String.Format("+ {2} = {0} : {1}", pointGroup.pgName, point.pName, (decimal)point.pInternalPoints * multiplier);
                                sbInternal.AppendLine(txt);
                            }

                            if (point.pOfficialPoints != 0)
                            {
                                var txt = String.Format("+ {2} = {0} : {1}", pointGroup.pgName, point.pName, (decimal)point.pOfficialPoints * multiplier);
                                sbOfficial.AppendLine(txt);
                            }

                            internalPoints += (decimal)point.pInternalPoints * multiplier;
                            officialPoints += (decimal)point.pOfficialPoints * multiplier;

                            // The chosen dwelling-type point is also kept separately. When no
                            // dwelling-type point matches, the earlier values stay.
                            if (Converter.IsEquivalentTo(pointGroup.pgName, "Dwelling type", StringComparison.InvariantCulture))
                            {
                                DwellingInternalPoints.SetValue(Converter.AsDecimal(point.pInternalPoints));
                                DwellingOfficialPoints.SetValue(Converter.AsDecimal(point.pOfficialPoints));
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HelperFuncs.Writeline(ex);
                }
            }

            // The official adjustment applies only when official points are positive, so a unit
            // with no official points stays at zero. For example, 120 + 5 = 125.
            if (officialPoints > 0)
            {
                officialPoints += OfficialAdjPoints.GetValue();
                sbOfficial.AppendLine(String.Format("+ {0} Official points adjustment", OfficialAdjPoints.GetValue()));
            }

            // Both totals and their breakdowns are written only here, after every group has been
            // processed.
            TotalInternalPoints.SetValue(internalPoints);
            TotalInternalPoints.Comments.Value = sbInternal.ToString();
            TotalOfficialPoints.SetValue(officialPoints);
            TotalOfficialPoints.Comments.Value = sbOfficial.ToString();

            #endregion
        }

        /// <summary>
        /// Multiplies the selected multipliers of every group in mgOrder, applies the grant
        /// adjustment and rounds the result to two places. The result feeds
        /// CalculateAdjustedTCIPerPerson and CalculateTCIGrantRate.
        /// </summary>
        public void RecalculateTCI()
        {
            if (!this.IsValid) return;

            // With TCI turned off only the breakdown text is cleared; the stored multiplier value
            // is left as it was.
            if (cAppraisalSharedProperies.Configuration.UseTCI == false)
            {
                TCIGrossMultiplier.Comments.Value = null;
                return;
            }

            // The category text limits which multiplier rows count: a row is used only when its
            // group name contains this text.
            string multiplierCategory = GetMultiplierCategory();
            var orderedTCIMultiplierGroups = cProValBase.AllMultiplierGroups.Values.OrderBy(mg => mg.mgOrder);

            StringBuilder sbMultiplier = new StringBuilder();

            //Notes generation
            sbMultiplier.AppendLine(multiplierCategory);
            decimal multiplier = this.GetTCIMultiplierFromAnswers(multiplierCategory, orderedTCIMultiplierGroups, sbMultiplier);

            // A zero adjustment is cleared to null, so the null-coalescing step below treats it as
            // 1 instead of zeroing the multiplier.
            if (TCIGrantAdjustment.GetValue() == 0)
            {
                TCIGrantAdjustment.SetValue(null);
            }
            else
            {
                var txt3 = String.Format("{0} = {1}", "Grant adjustment", TCIGrantAdjustment.GetValue());
                sbMultiplier.AppendLine(txt3);
            }

            multiplier *= TCIGrantAdjustment.GetValue() ?? 1;

            // Math.Round without a mode rounds halves to the even digit, so 1.125 becomes 1.12 and
            // 1.135 becomes 1.14.
            multiplier = Math.Round(multiplier, 2);

            TCIGrossMultiplier.SetValue(multiplier);
            TCIGrossMultiplier.Comments.Value = sbMultiplier.ToString();
        }

        /// <summary>
        /// The first group whose name contains "key", ignoring case, decides the category. A
        /// missing group, or one without a works-only or improvements answer, gives the default
        /// category.
        /// </summary>
        private string GetMultiplierCategory()
        {
            Interfaces.IMultiplierGroup keyMultipliersGroup = cProValBase
                .AllMultiplierGroups.Values.FirstOrDefault(group => group.mgName.ToLower().Contains("key"));

            if (keyMultipliersGroup is null)
            {
                return TCI_CATEGORY_ACQ_WORKS_AND_OTS_DEFAULT;
            }

            if (IsKeyMultiplierWorksOnlyOrImprovements(keyMultipliersGroup))
            {
                return TCI_CATEGORY_WORKS_ONLY_AND_IMPROVEMENTS;
            }
            return TCI_CATEGORY_ACQ_WORKS_AND_OTS_DEFAULT;
        }

        /// <summary>
        /// While both checks to see if improvements or works only has been selected the way these two checks we do (one from multiselect, one from single select)
        /// it makes it easier to not have to combine them together.
        /// </summary>
        /// <param name="keyMultipliersGroup"></param>
        /// <returns></returns>
        private bool IsKeyMultiplierWorksOnlyOrImprovements(Interfaces.IMultiplierGroup keyMultipliersGroup)
        {
            // A single-select key group is judged by its answer text. A multi-select group checks
            // each multiplier whose CostGroupString equals the group's mgUnitType. Any exception
            // is logged and counts as false, which gives the default category.
            try
            {
                if (!keyMultipliersGroup.mgMultiSelect)
                    return DoesGroupAnswerContainImprovementsOfWorksOnly(keyMultipliersGroup);

                foreach (Interfaces.ITCIMultiplier keyMultiplier in cProValBase.AllTCIMultipliers.Values.Where(keyMultiplier => keyMultiplier.CostGroupString == keyMultipliersGroup.mgUnitType))
                {
                    if (DoesMultiplierContainImprovementsOrWorksOnlyAndAnswerIsTrue(keyMultipliersGroup, keyMultiplier))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Exception ex = e;
                // The log line holds the exception message, the declaring type and method where it
                // was thrown, and the core assembly name and version.
                Converter.WriteToLog(() => $"{ex.Message}:{Converter.AsString(ex.TargetSite.DeclaringType?.ToString(), true)}.{ex.TargetSite.Name}{Environment.NewLine} ({BaseAppName.Core}.dll {BaseAppVersion.Core})");
            }
            return false;
        }

        private bool DoesMultiplierContainImprovementsOrWorksOnlyAndAnswerIsTrue(Interfaces.IMultiplierGroup keyMultipliersGroup, Interfaces.ITCIMultiplier multiplier)
        {
            // An improvements multiplier is recognised by its key and a works-only one by its
            // feature name, ignoring case. Either counts only when its checkbox answer is true.
            if (multiplier.Key.ToLower().Contains("improvements") || multiplier.FeatureName.ToLower().Contains("works only"))
            {
                var answerLight = CustomProperties.GetAnswer(keyMultipliersGroup.Key + "_" + multiplier.Key);
                if (answerLight == null) return false;
                var val = answerLight.GetAnswer();
                if (val == null) return false;
                if (HelperFuncs.isEquivalentTo(val, true) || val.ToString() == "True")
                {
                    return true;
                }
            }

            return false;
        }

        private bool DoesGroupAnswerContainImprovementsOfWorksOnly(Interfaces.IMultiplierGroup multipliersGroup)
        {
            // A missing answer becomes an empty string and so gives false. Otherwise the answer
            // text is searched, ignoring case, for either phrase.
            var answerLight = CustomProperties.GetAnswer(multipliersGroup.Key);
            if (answerLight == null) return false;
            String a = ((answerLight.GetAnswer() ?? "").ToString()).ToLower();
            return a.Contains("improvements") || a.ToLower().Contains("works only");
        }

        /// <summary>
        /// Groups with nothing selected contribute 1. For example, 1.1 × 1 × 1.05 × 0.9 = 1.0395.
        /// </summary>
        private decimal GetTCIMultiplierFromAnswers(string multiplierCategory, IOrderedEnumerable<Interfaces.IMultiplierGroup> multiplierGroups,
            StringBuilder multiplierNotes)
        {
            decimal tciMultiplier = 1;
            foreach (Interfaces.IMultiplierGroup multiplierGroup in multiplierGroups)
            {
                tciMultiplier *= this.GetAggregateMultiplierAnswers(multiplierCategory, multiplierNotes, multiplierGroup);
            }
            return tciMultiplier;
        }

        /// <summary>
        /// Collects the chosen multipliers by key, multiplies them and notes each one. After an
        /// exception it returns the product reached so far, which is 1 if the failure came while
        /// collecting answers.
        /// </summary>
        private decimal GetAggregateMultiplierAnswers(string multiplierCategory, StringBuilder multiplierNotes, Interfaces.IMultiplierGroup multiplierGroup)
        {
            decimal aggregateMultiplier = 1;
            try
            {
                Dictionary<string, decimal> selectedMultiplierValues = new Dictionary<string, decimal>();
                //Multi select means multiple check boxes that can be checked at the same time
                if (multiplierGroup.mgMultiSelect == true)
                {
                    FindMultiselectMultiplierAnswers(multiplierCategory, multiplierGroup, selectedMultiplierValues);
                }
                //Is Single select only 1 dropdown
                else
                {
                    FindSingleSelectMultiplierAnswer(multiplierCategory, multiplierGroup, selectedMultiplierValues);
                }

                foreach (KeyValuePair<string, decimal> selectedMultiplier in selectedMultiplierValues)
                {
                    aggregateMultiplier = aggregateMultiplier * selectedMultiplier.Value;

                    var txt = string.Format("{0} = {1}", multiplierGroup.Key + "_" + selectedMultiplier.Key, selectedMultiplier.Value);
                    multiplierNotes.AppendLine(txt);
                }
            }
            catch (Exception ex)
            {
                HelperFuncs.Writeline(ex);
            }
            return aggregateMultiplier;
        }

        private void FindMultiselectMultiplierAnswers(string multiplierCategory, Interfaces.IMultiplierGroup multiplierGroup, Dictionary<string, decimal> selectedMultiplierValues)
        {
            // A multiplier row must belong to this group by name, and the group name must contain
            // the category text, ignoring case; otherwise the group adds nothing.
            foreach (var multiplier in cProValBase.AllTCIMultipliers.Values.Where(multiplier => multiplier.mtMultiplierGroup == multiplierGroup.mgName && multiplier.mtMultiplierGroup.ToLower().Contains(multiplierCategory.ToLower())))
            {
                FindMultiplierMultiselectAnswer(multiplierGroup, multiplier, selectedMultiplierValues);
            }
        }
        private void FindSingleSelectMultiplierAnswer(string multiplierCategory, Interfaces.IMultiplierGroup multiplierGroup, Dictionary<string, decimal> selectedMultiplierValues)
        {
            // With no answer the group adds nothing and gives 1. Every multiplier whose feature
            // name equals the answer is passed on, so more than one may match.
            var answerLight = CustomProperties.GetAnswer(multiplierGroup.Key);
            if (answerLight == null) return;
            var val = answerLight.GetAnswer();

            foreach (var multiplier in cProValBase.AllTCIMultipliers.Values.Where(multiplier => multiplier.mtMultiplierGroup == multiplierGroup.mgName && multiplier.mtMultiplierGroup.ToLower().Contains(multiplierCategory.ToLower())))
            {
                if (HelperFuncs.isEquivalentTo(multiplier.FeatureName, val))
                {
                    UpdateMultiplierValue(multiplier, selectedMultiplierValues);
                }
            }
        }

        private void FindMultiplierMultiselectAnswer(Interfaces.IMultiplierGroup multiplierGroup, Interfaces.ITCIMultiplier multiplier, Dictionary<string, decimal> selectedMultiplierValues)
        {
            // The answer key follows the group key plus "_" plus the multiplier key pattern, and
            // only true or "True" selects the multiplier.
            var majorWorks = CustomProperties.GetAnswer(multiplierGroup.Key + "_" + multiplier.Key);
            if (majorWorks == null) return;
            var val = majorWorks.GetAnswer();
            if (val == null) return;
            if (!HelperFuncs.isEquivalentTo(val, true) && val.ToString() != "True") return;
            UpdateMultiplierValue(multiplier, selectedMultiplierValues);
        }

        private void UpdateMultiplierValue(Interfaces.ITCIMultiplier multiplier, Dictionary<string, decimal> selectedMultiplierValues)
        {
            // Rows for "All" or for the exact cost group add or overwrite their key. Rows that
            // only match the first character add a key only when it is absent, so they never
            // replace an exact or "All" value. For cost group "B2", a "B2" row overwrites an
            // earlier "B1" value, but a "B1" row coming later does not.
            if (multiplier.CostGroupString == "All" || Appraisal.CostGroup.GetValue() == multiplier.CostGroupString)
            {
                if (!selectedMultiplierValues.ContainsKey(multiplier.Key))
                {
                    selectedMultiplierValues.Add(multiplier.Key, Converter.AsDecimal(multiplier.tmMultiplier));
                }
                else
                {
                    selectedMultiplierValues[multiplier.Key] = Converter.AsDecimal(multiplier.tmMultiplier);
                }
            }
            else // if the multipliers are not applicable for all cost groups then we will choose multiplier based on match between first character of the cost group strings
            {
                if (Appraisal.CostGroup.GetValue()[0] == multiplier.CostGroupString[0])
                {
                    if (!selectedMultiplierValues.ContainsKey(multiplier.Key))
                    {
                        selectedMultiplierValues.Add(multiplier.Key, Converter.AsDecimal(multiplier.tmMultiplier));
                    }
                }
            }
        }
        #endregion

        [DependsOn(Controls.DwellingDescription)]
        [Affects(Controls.Flat)]
        public void CalculateFlat()
        {
            // An empty description leaves Flat unchanged. The localised "house" test runs second,
            // so text containing both words ends as not a flat, and text with neither leaves Flat
            // unchanged.
            var val = (string)DwellingDescription;
            if (string.IsNullOrEmpty(val)) return;
            if (val.ToLower().Contains(International.LocalisedWithComment("flat", "House or Flat").ToLower()))
            {
                Flat.SetValue(true);
            }
            if (val.ToLower().Contains(International.LocalisedWithComment("house", "House or Flat").ToLower()))
            {
                Flat.SetValue(false);
            }
        }

        [DependsOn(Controls.ProdType)]
        [DependsOn(Controls.Commercial)]
        [Affects(Controls.Commercial)]
        public void CalculateCommercial()
        {
            // A missing product type leaves Commercial unchanged. A product type with ptCommercial
            // false sets it to false. ptCommercial true sets it to true only when the name also
            // contains "commercial", ignoring case, and otherwise leaves it unchanged.
            if (DrabetroProductTypeObject != null && DrabetroProductTypeObject.GetValue() != null)
            {
                if (DrabetroProductTypeObject.GetValue().ptCommercial == false)
                {
                    Commercial.SetValue(false);
                    return;
                }
                if (DrabetroProductTypeObject.GetValue().ptName.ToLower().Contains("commercial") && DrabetroProductTypeObject.GetValue().ptCommercial == true)
                {
                    Commercial.SetValue(true);
                }
            }
        }

        [DependsOn(Controls.NetFloorAreaM2)]
        [Affects(Controls.NetFloorAreaFt2)]
        public void CalculateNetFloorAreaFt2()
        {
            // Converts square metres to square feet by the method's names, so 50 becomes
            // 538.19552.
            NetFloorAreaFt2.SetValue(NetFloorAreaM2.GetValue() * 10.7639104M);
        }

        [DependsOn(Controls.UtilityRoomSizeValue)]
        [DependsOn(Controls.UtilityRoomAnswer)]
        [DependsOn(Controls.DwellingDescription)]
        [DependsOn(Controls.Flat)]
        [DependsOn(Controls.Bedrooms)]
        [Affects(Controls.DwellingDescription)]
        public void CalculateDefaultName()
        {
            // A description that is empty or ends in "?" is replaced by DefaultName, and any other
            // text entered is kept.
            string currentName = DwellingDescription;
            if (string.IsNullOrEmpty(currentName) || currentName.EndsWith("?"))
            {
                DwellingDescription.SetValue(this.DefaultName);
            }
        }
        #endregion
    }
}
