/*
 * Computes one appraisal summary value per summary item and stores it in this summary's item list.
 * Summarise can call a named public method of the runtime type. Otherwise it reads up to four
 * question properties of cBusinessAppraisal from the supplied data and returns a product, a
 * quotient or a plain value, depending on which names are set. The result (a value, null or the
 * string "Error") is written into the item with the matching ID, which is created on first use if
 * the summary item has display text. Failures are logged and give null instead of an exception.
 */
using Interfaces;
using DRABETRO.BL.Core;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;

namespace ProValLS.BusinessRules
{
    public class cAppraisalSummary : cSummaryBase
    {
        public cAppraisalSummary(ICalculator parent, int myID) : base(parent, myID) { }

        /// <summary>
        /// Passes SummaryKind.Appraisal to the base, which the two-argument constructor does not
        /// do.
        /// </summary>
        public cAppraisalSummary(ICalculator parent, PropertyInfo parentProperty, int myID) : 
            base(parent, parentProperty, myID, cSummaryBase.SummaryKind.Appraisal)
        {
        }        
                
        /// <summary>
        /// Returns the computed value, which is also stored in the item whose ID equals siID. data
        /// is cast with as, so anything other than cAppraisalSharedProperies reaches getValue as
        /// null.
        /// </summary>
        public override object Summarise(ISummaryItem summaryItem, object data)
        {
            var app = data as cAppraisalSharedProperies;
            try
            {
                object value = null;
                var error = false;

                try
                {
                    // A custom function is looked up in this order: the trimmed name as given,
                    // then the name with the CalculateSummary_ prefix, then the prefix with the
                    // untrimmed name. A found method is invoked with no arguments, so one that
                    // takes parameters throws into the inner catch. If no method is found, value
                    // stays null and no error is flagged.
                    var cfName = (summaryItem.siCustomFunction ?? "").Trim();
                    if(!string.IsNullOrEmpty(cfName))
                    {
                        var method = this.GetType().GetMethod(cfName);
                        if(method == null)
                        {
                            cfName = "CalculateSummary_" + cfName;
                            method = this.GetType().GetMethod(cfName);
                        }
                        if(method == null)
                        {
                            method = this.GetType().GetMethod("CalculateSummary_" + summaryItem.siCustomFunction);
                        }

                        if(method != null)
                        {
                            value = method.Invoke(this, new object[] { });
                        }
                    }
                    else
                    {
                        Func<ISummaryItem, string> getNumeratorError = (i) => { return String.Format("Error: Numerator 1 is empty for the summary item {0}", i.siDisplay); };
                        Func<ISummaryItem, string> getDivisorError = (i) => { return String.Format("Error: Divisor 2 requires Divisor 1 for the summary item {0}", i.siDisplay); };

                        // Question names are resolved as public properties of cBusinessAppraisal.
                        // An unset name and a name with no matching property both give null, so a
                        // misspelt Numerator 1 is also reported as empty.
                        var numType = typeof(cBusinessAppraisal);
                        var pn1 = string.IsNullOrEmpty(summaryItem.siNumerator1QuestionName) ? null : numType.GetProperty(summaryItem.siNumerator1QuestionName);
                        var pn2 = string.IsNullOrEmpty(summaryItem.siNumerator2QuestionName) ? null : numType.GetProperty(summaryItem.siNumerator2QuestionName);
                        var pd1 = string.IsNullOrEmpty(summaryItem.siDivisor1QuestionName) ? null : numType.GetProperty(summaryItem.siDivisor1QuestionName);
                        var pd2 = string.IsNullOrEmpty(summaryItem.siDivisor2QuestionName) ? null : numType.GetProperty(summaryItem.siDivisor2QuestionName);

                        // Numerator 1 is required, and Divisor 2 is accepted only together with
                        // Divisor 1. This check ensures pd1 is non-null inside the pd2 branch
                        // below.
                        if (pn1 == null)
                        {
                            Converter.WriteToLog(() => getNumeratorError(summaryItem));
                            error = true;
                        }                        
                        else if (pd1 == null && pd2 != null)
                        {
                            Converter.WriteToLog(() => getDivisorError(summaryItem));
                            error = true;
                        }

                        if (error)
                        {
                            value = "Error";
                        }
                        else
                        {
                            // Only the type of Numerator 1 selects the arithmetic, and every other
                            // operand is read as that same type. For a type no branch handles,
                            // value stays null.
                            var t = getType(pn1);
                            // Example: Numerator 1 = 10, Numerator 2 = 3, Divisor 1 = 2, Divisor 2
                            // = 5 gives Divide(30, 10). A missing Numerator 2 counts as 1. Any
                            // null operand makes the lifted product null before Divide is called.
                            if (pd2 != null)
                            {
                                //(1*2)/(3*4)
                                if (t == typeof(decimal) || t == typeof(Nullable<decimal>))
                                {
                                    var x1 = getValue<decimal?>(pn1,app);
                                    var x2 = pn2 == null ? 1m : getValue<decimal?>(pn2, app);
                                    var y1 = getValue<decimal?>(pd1, app);
                                    var y2 = getValue<decimal?>(pd2, app);

                                    value = Converter.Divide(x1 * x2, y1 * y2);
                                }
                                else if (t == typeof(int) || t == typeof(Nullable<int>))
                                {
                                    var x1 = getValue<int?>(pn1, app);
                                    var x2 = pn2 == null ? 1 : getValue<int?>(pn2, app);
                                    var y1 = getValue<int?>(pd1, app);
                                    var y2 = getValue<int?>(pd2, app);

                                    value = Converter.Divide(x1 * x2, y1 * y2);
                                }
                            }
                            else if (pn2 != null)
                            {
                                //(1*2)
                                if (t == typeof(decimal) || t == typeof(Nullable<decimal>))
                                {
                                    // The product of both numerators is replaced by its quotient
                                    // over Divisor 1 when one is set. For example, 4 * 5 = 20, and
                                    // with Divisor 1 = 8 the result is Divide(20, 8).
                                    var x1 = getValue<decimal?>(pn1, app);
                                    var x2 = getValue<decimal?>(pn2, app);
                                    value = x1 * x2;
                                    if (pd1 != null) value = Converter.Divide(x1 * x2, getValue<decimal?>(pd1, app));
                                }
                                else if (t == typeof(int) || t == typeof(Nullable<int>))
                                {
                                    var x1 = getValue<int?>(pn1, app);
                                    var x2 = getValue<int?>(pn2, app);
                                    value = x1 * x2;
                                    if (pd1 != null) value = Converter.Divide(x1 * x2, getValue<int?>(pd1, app));
                                }
                            }
                            else if (pd1 != null)
                            {
                                if (t == typeof(decimal) || t == typeof(Nullable<decimal>))
                                {
                                    // Plain ratio of Numerator 1 over Divisor 1.
                                    var x1 = getValue<decimal?>(pn1, app);
                                    var x2 = getValue<decimal?>(pd1, app);
                                    value = Converter.Divide(x1, x2);
                                }
                                else if (t == typeof(int) || t == typeof(Nullable<int>))
                                {
                                    var x1 = getValue<int?>(pn1, app);
                                    var x2 = getValue<int?>(pd1, app);
                                    value = Converter.Divide(x1, x2);
                                }
                            }
                            else if (t == typeof(decimal) || t == typeof(Nullable<decimal>))
                            {
                                // With only Numerator 1 named, its value is returned unchanged.
                                // byte and string are handled only in this case.
                                value = getValue<decimal?>(pn1, app);
                            }
                            else if (t == typeof(int) || t == typeof(Nullable<int>))
                            {
                                value = getValue<int?>(pn1, app);
                            }
                            else if (t == typeof(byte) || t == typeof(Nullable<byte>))
                            {
                                value = getValue<byte?>(pn1, app);
                            }
                            else if (t == typeof(string))
                            {
                                value = getValue<string>(pn1, app);
                            }

                        }
                    }
                }
                catch(Exception)
                {
                    // Any exception while resolving or computing, including an ambiguous method
                    // name, clears the value and sets the error flag. As a result, a newly created
                    // item gets no number format.
                    value = null;
                    error = true;
                }
                               
                var item = this.FirstOrDefault(i => i.ID == summaryItem.siID);

                // An item is created only when none matches and the summary item has display text.
                // Otherwise, with no item, the value is returned but not stored.
                if(item == null && !string.IsNullOrWhiteSpace(summaryItem.siDisplay))
                {
                    item = new cSummaryBaseItem(null, -1);

                    this.Add(item);
                    item.ID = summaryItem.siID;
                    item.Display.SetValue(summaryItem.siDisplay);
                    item.ReportName.SetValue(summaryItem.siReportName);
                    item.IsVisible.SetValue(summaryItem.siShow);
                    // Format stays null on error, so "Error" or a null value carries no number
                    // format. An existing item keeps its settings, and only its Value is updated
                    // below.
                    item.Format.SetValue(error ? null : summaryItem.siNumberFormat);
                }            

                if(item != null)
                {
                    item.Value.SetValue(value);
                }

                return value;
            }
            catch (Exception ex)
            {
                // Failures in item lookup or storage end here: they are logged and the method
                // returns null.
                Converter.WriteToLog(() => ex.ToString());
            }

            return null;
        }
    }
}
