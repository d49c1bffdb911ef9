/*
 * Holds an item's loans and gives ways to create them, look them up, remove them and copy settings
 * between them. The AddNewLoan overloads chain down to one method that sets up and adds a cLoan.
 * The lookups walk the collection in enumeration order and return the first match or null.
 * GetLoanRepaymentMethod maps free-text method names onto LoanRepaymentMethods, and
 * CopyLoanProperty pushes one named setting from a source loan onto every other loan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValLS;
using SelleRia;
using Newtonsoft.Json;
using Interfaces;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// A list of loan items
    /// </summary>
    [PriorityQueue(PriorityQueues.OnLoanUpdated)]
    public class cLoans : ThreadSafeCollection<cLoan>
    {
        #region constructors

        public cLoans(ICalculator parent, int propID)
            : this(parent, null, propID) { }
        public cLoans(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID) { }
        #endregion constructors

        #region public methods

        /// <summary>
        /// The loan is created with this collection as its parent, flagged as cross-subsidy,
        /// visible and deletable, and given the supplied APR, order and method before it is added,
        /// so it is fully set up by the time it joins the collection.
        /// </summary>
        public cLoan AddNewLoan(string name, LoanRepaymentMethods method, decimal? apr, byte order)
        {
            cLoan newLoan = new cLoan(this, 6375);
            newLoan.CrossSubsidy.SetAnswer(true);
            newLoan.Name.SetValue(name);
            newLoan.IsDeleteVisible.SetValue(true);
            newLoan.IsVisible.SetValue(true);
            newLoan.APR.SetValue(apr);

            newLoan.Order.SetValue(order);
            newLoan.RepaymentMethod.SetValue(method);

            Add(newLoan);
            return newLoan;
        }

        public cLoan AddNewLoan(string name)
        {
            // The defaults are the Overdraft method, no APR and order 0.
            return this.AddNewLoan(name, LoanRepaymentMethods.Overdraft, null, 0);
        }

        public cLoan AddNewLoan()
        {
            // The name is localised, so its text depends on the current language.
            var name = International.LocalisedWithComment("New loan", "Default name for a new loan");
            return this.AddNewLoan(name);
        }

        public static LoanRepaymentMethods GetLoanRepaymentMethod(string name)
        {
            // Null or empty text gives Overdraft, a recognised name is matched ignoring case, and
            // any other text falls through to InterestOnly. For example, "P & I" gives Annuity and
            // "bullet" gives InterestOnly.
            if (string.IsNullOrEmpty(name))
            {
                return LoanRepaymentMethods.Overdraft;
            }
            else if (name.IsEquivalentTo("hybrid", StringComparison.InvariantCultureIgnoreCase))
            {
                return LoanRepaymentMethods.Hybrid;
            }
            else if (name.IsEquivalentTo("capped", StringComparison.InvariantCultureIgnoreCase))
            {
                return LoanRepaymentMethods.Capped;
            }
            else if (
                name.IsEquivalentTo("annuity", StringComparison.InvariantCultureIgnoreCase) ||
                name.IsEquivalentTo("p&i", StringComparison.InvariantCultureIgnoreCase) ||
                name.IsEquivalentTo("p & i", StringComparison.InvariantCultureIgnoreCase) ||
                name.IsEquivalentTo("p and i", StringComparison.InvariantCultureIgnoreCase)
                )
            {
                return LoanRepaymentMethods.Annuity;
            }
            else if (name.IsEquivalentTo("overdraft", StringComparison.InvariantCultureIgnoreCase))
            {
                return LoanRepaymentMethods.Overdraft;
            }
            else if (name.IsEquivalentTo("maturity", StringComparison.InvariantCultureIgnoreCase))
            {
                return LoanRepaymentMethods.Maturity;
            }
            return LoanRepaymentMethods.InterestOnly;
        }

        /// <summary>
        /// Copies the given property from the source to all of the other loans in this collection.
        /// </summary>
        /// <param name="property"></param>
        public void CopyLoanProperty(cLoan source, string property)
        {
            // A null source or a blank property name makes the call do nothing.
            if (source == null || string.IsNullOrEmpty(property))
            {
                return;
            }
            foreach (cLoan loan in this)
            {
                // The source is skipped, so its own values are left as they are.
                if (loan != source)
                {
                    // The name is lower-cased, so "Term" and "TERM" both match, and an unknown
                    // name changes nothing.
                    switch (property.ToLower())
                    {
                        case "repaymentmethod":
                            loan.RepaymentMethod.SetValue(source.RepaymentMethod.GetValue());
                            break;
                        case "term":
                            loan.Term.SetValue(source.Term.GetValue());
                            break;
                        case "loanrates":
                            // Each target's rates are replaced rather than merged. Every source
                            // rate is copied into a new ToYear, so the loans do not share rate
                            // objects afterwards.
                            loan.LoanRates.Clear();
                            foreach (var loanRate in source.LoanRates)
                            {
                                var newLoanRate = new ToYear(this, 6381);
                                newLoanRate.FromYear.SetValue(loanRate.FromYear.GetValue());
                                newLoanRate.Year.SetValue(loanRate.Year.GetValue());
                                newLoanRate.Value.SetValue(loanRate.Value.GetValue());
                                loan.LoanRates.Add(newLoanRate);
                            }
                            break;
                        case "maximumfacility":
                            loan.MaximumFacility.SetValue(source.MaximumFacility.GetValue());
                            break;
                        case "maximumloanval":
                            loan.MaximumLoanVal.SetValue(source.MaximumLoanVal.GetValue());
                            break;
                        case "maximumloancost":
                            loan.MaximumLoanCost.SetValue(source.MaximumLoanCost.GetValue());
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given loan from this collection, if one is given.
        /// </summary>
        /// <param name="loan"></param>
        public void DeleteLoan(cLoan loan)
        {
            // A null loan is ignored rather than passed to the base Remove.
            if (loan != null)
            {
                base.Remove(loan);
            }
        }

        [XmlIgnore, JsonIgnore]
        public override cLoan this[string name]
        {
            get
            {
                // A blank or whitespace name returns null at once. Otherwise the first loan whose
                // name matches ignoring case is returned, so when two loans share a name only the
                // earlier one can be reached this way.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return null;
                }
                foreach (cLoan loan in this)
                {
                    if (name.Equals(loan.Name.GetValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return loan;
                    }
                }
                return null;
            }
        }

        [XmlIgnore, JsonIgnore]
        public cLoan this[Guid id]
        {
            get
            {
                // The ID is compared against each loan in turn, and the result is null when no
                // loan has this Guid.
                foreach (var loan in this)
                {
                    if (id == loan.ID.GetValue())
                        return loan;
                }
                return null;
            }
        }

        [XmlIgnore, JsonIgnore]
        public cLoan Default
        {
            get
            {
                // The loan named with the localised "Other" text is preferred, matched ignoring
                // case.
                string defaultName = International.LocalisedWithComment("Other", "Something else");
                foreach (var loan in this)
                {
                    if (defaultName.Equals(loan.Name.GetValue(), StringComparison.InvariantCultureIgnoreCase))
                        return loan;
                }

                // If no loan has that name, the first loan is returned, and an empty collection
                // gives null.
                foreach (var loan in this)
                {
                    return loan;
                }
                return null;
            }
        }

        #endregion public methods
    }
}
