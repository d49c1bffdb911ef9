/*
 * A question with formula text for its read-only, visibility, answer-required and validation
 * rules, along with localised text, an answer type and combo item lookup. It also carries settable
 * slots that hold a delegate and an int hash for each formula kind.
 */
using System;

namespace Interfaces
{
    public interface IQuestion
    {
        /// <summary>
        /// Six delegate-and-hash pairs cover the formula, format, read-only, visibility, compulsory
        /// and validation kinds. They are typed as System.Delegate, so calling one needs a cast to
        /// a concrete delegate type or DynamicInvoke.
        /// </summary>
        Delegate _formula_delegate { get; set; }
        int _formula_hash { get; set; }
        Delegate _format_formula_delegate { get; set; }
        int _format_formula_hash { get; set; }
        Delegate _readonly_formula_delegate { get; set; }
        int _readonly_formula_hash { get; set; }
        Delegate _visibility_formula_delegate { get; set; }
        int _visibility_formula_hash { get; set; }
        Delegate _compulsory_formula_delegate { get; set; }
        int _compulsory_formula_hash { get; set; }
        Delegate _validation_formula_delegate { get; set; }
        int _validation_formula_hash { get; set; }
        /// <summary>
        /// A settable flag, declared apart from the IsValidationEnabled method below.
        /// </summary>
        bool aqEnableValidation { get; set; }

        // ========================================

        string Format { get; }
        string aqReadOnlyFormula { get; set; }
        string aqVisibilityFormula { get; set; }
        string aqAnswerRequiredFormula { get; set; }
        bool aqProtected { get; set; }
        string aqValidationFormula { get; set; }
        string LocalisedValidation { get; }
        string aqFqName { get; set; }
        string aqQuestion { get; set; }
        string LocalisedQuestion { get; }
        string LocalisedHelp { get; }
        /// <summary>
        /// The raw answer type is a nullable byte, declared alongside the enum-typed AnswerType
        /// property.
        /// </summary>
        byte? aqAnswerType { get; set; }
        string FqNameProperty { get; }
        string FqNameHeader { get; }
        AnswerType AnswerType { get; set; }

        // ========================================

        System.Object getComboItems(object itemsSource);

        bool IsValidationEnabled();

        Guid GetID();
    }
}
