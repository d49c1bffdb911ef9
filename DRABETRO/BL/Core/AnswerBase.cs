/*
 * Turns text formulas for an answer's value, format, read-only, compulsory, visibility and
 * validation state into compiled delegates. It registers those delegates with the owning
 * calculator so that when a dependency changes, the calculator calls back the matching OnCalc
 * method. Each formula handler resolves literal true/false shortcuts first. Otherwise it reuses a
 * delegate cached on __Question when the formula hash matches, or parses, registers and compiles
 * the formula anew. The OnCalc methods invoke delegates through OnCalcBool, OnCalcString and
 * OnCalcObject, which climb ParentElement until a context the delegate accepts is found. Results
 * land in Bindable properties, and HasErrors and HasWarnings changes are reported to the parent's
 * CalcValidation. Serialize and saxDeserialiseAttribute carry the same state to and from XML
 * attributes, while static caches of reflected methods, bindable properties and parsed expressions
 * are shared by every instance.
 */
using Newtonsoft.Json;
using ProValLS.BusinessRules;
using SelleRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Adds formula-driven state, validation, benchmarking and XML persistence on top of
    /// AnswerLightBase. ReValidate satisfies IRevalidate by running the same guarded Validate path
    /// that the formula handlers use.
    /// </summary>
    public class AnswerBase : AnswerLightBase, IRevalidate
    {
        //-------------------------------------------------------------//
        [JsonIgnore]
        [XmlIgnore]
        public bool Initialized = false;

        //--------------------------------------------------------------//
        [JsonIgnore]
        [XmlIgnore]
        public static bool IThinkImDone = false;

        /// <summary>
        /// Per concrete type, the public properties whose type implements IBindable, filled lazily
        /// by _getBindableProperties. The dictionary is static, so one entry serves every instance
        /// of that type.
        /// </summary>
        private static IDictionary<Type, List<PropertyInfo>> _bindableProperties = new Dictionary<Type, List<PropertyInfo>>();
        /// <summary>
        /// Cache keyed by method name only. The first type that asks for a name fixes the
        /// MethodInfo later returned for that name to every other type.
        /// </summary>
        private static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// When true, Validate returns at once for every answer, leaving HasErrors and HasWarnings
        /// as they are.
        /// </summary>
        public static bool GlobalDisableValidation = false;

        //--------------------------------------------------------------//
        public delegate void FocusHandler();
        /// <summary>
        /// Raised by Focus only when at least one handler is attached.
        /// </summary>
        public event FocusHandler OnFocus;
        /// <summary>
        /// A non-blank value here makes Source return it instead of searching the parent chain.
        /// </summary>
        string overrideSource = null;

        //--------------------------------------------------------------//
        public delegate string AdditionalValidation();

        //--------------------------------------------------------------//
        protected Delegate _formula_delegate = null;
        /// <summary>
        /// These and _formula_delegate hold the compiled delegate for each formula kind. Null means
        /// no compiled formula, and the matching OnCalc method then falls back to its default: no
        /// value change, null format, not read-only, not compulsory, visible, or no formula check.
        /// </summary>
        protected Delegate _format_delegate = null;
        protected Delegate _visibility_delegate = null;
        protected Delegate _readonly_delegate = null;
        protected Delegate _compulsory_delegate = null;
        protected Delegate _validation_delegate = null;

        /// <summary>
        /// Re-entry guards for the OnCalc methods. Each method runs its body only when
        /// Interlocked.Increment returns 1 and always decrements in finally. A nested call made
        /// while the body runs (for example a PropertyChanged handler calling back into
        /// OnCalcFormat) increments to 2 and does nothing.
        /// </summary>
        protected int busyCalcFormula = 0;
        protected int busyCalcFormat = 0;
        protected int busyCalcVisibility = 0;
        protected int busyCalcReadOnly = 0;
        protected int busyCalcCompulsory = 0;
        protected int busyCalcValidation = 0;

        /// <summary>
        /// Backing field for ForceReadOnly. The setter has side effects only when it is set to
        /// true.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        bool _ForceReadOnly = false;

        //--------------------------------------------------------------//
        public bool HasBenchmarkErrorOrWarning = false;

        //----------------------------------------------------------------//
        public bool HasBenchmark = false;
        /// <summary>
        /// Optional answer whose value divides this answer before it is compared with the four
        /// thresholds below. Without it, CheckBenchmark divides by 1.
        /// </summary>
        public AnswerBase BenchmarkDivisor = null;
        /// <summary>
        /// Benchmark thresholds apply to the quotient value / divisor. A null threshold makes every
        /// lifted comparison against it false, so that bound is simply not checked.
        /// </summary>
        public Decimal? BenchmarkHighWarning = null;
        public Decimal? BenchmarkHighError = null;
        public Decimal? BenchmarkLowWarning = null;
        public Decimal? BenchmarkLowError = null;
        public string BenchmarkName = null;
        /// <summary>
        /// Set by CheckBenchmark to "red", "orange" or "green" and written to XML by Serialize.
        /// </summary>
        public string BenchmarkStatus = null;
        /// <summary>
        /// Written to XML whenever HasBenchmark is true, even when it is 0.
        /// </summary>
        public int BenchmarkSequence = 0;
        public string BenchmarkType = null;

        //--------------------------------------------------------------//
        [JsonIgnore]
        public AdditionalValidation ExtraValidation = null;

        //--------------------------------------------------------------//
        public void ReValidate()
        {
            Validate();
        }

        //---------------------------------------------------------------//
        public void Focus()
        {
            // With no subscribers this is a no-op rather than a null-reference call.
            if (OnFocus != null) OnFocus();
        }

        //--------------------------------------------------------------//
        [JsonIgnore]
        [XmlIgnore]
        public bool IgnoreDefault
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public string Source
        {
            get
            {
                // An explicit override wins. Otherwise the nearest ancestor implementing
                // IWarningSource supplies the name, and null is returned when no ancestor does.
                if (!String.IsNullOrWhiteSpace(overrideSource)) return overrideSource;
                var parent = this.ParentElement;
                while (parent != null)
                {
                    if (parent is IWarningSource)
                    {
                        return (parent as IWarningSource).SourceName;
                    }
                    parent = parent.ParentElement;
                }
                return null;
            }
            set
            {
                this.overrideSource = value;
            }
        }
        //-----------------------------------------------------------------//
        public AnswerBase(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {


            // Formula, HasErrors, HasWarnings and IsCompulsory are used here without null checks,
            // so the base constructor must already have created them. The format, read-only,
            // compulsory, visibility and validation formula handlers are not subscribed here; the
            // Set* methods below call their PropertyChanged handlers directly.
            this.EnableValidation = true;
            // Changing fires while the old formula text is still in place, so its dependencies can
            // be unregistered before Changed registers and evaluates the new text.
            this.Formula.PropertyChanging += Formula_PropertyChanging;
            this.Formula.PropertyChanged += Formula_PropertyChanged;
            // These two forward every error or warning flip to the parent's CalcValidation list.
            this.HasErrors.PropertyChanged += HasErrors_PropertyChanged;
            this.HasWarnings.PropertyChanged += HasWarnings_PropertyChanged;
            // A change in compulsoriness reruns Validate, so "Answer is required." appears or
            // clears at once.
            this.IsCompulsory.PropertyChanged += IsCompulsory_PropertyChanged;

        }

        /// <summary>
        /// Recognises the literal constants that need no compilation. Null or empty is neither true
        /// nor false, so callers reach their own empty-formula handling instead.
        /// </summary>
        bool formulaIsTrue(string formula)
        {
            if (String.IsNullOrEmpty(formula)) return false;
            return (HelperFuncs.isEquivalentTo(formula, "=true") || HelperFuncs.isEquivalentTo(formula, "true") || HelperFuncs.isEquivalentTo(formula, "=yes") || HelperFuncs.isEquivalentTo(formula, "yes"));
        }

        bool formulaIsFalse(string formula)
        {
            if (String.IsNullOrEmpty(formula)) return false;
            return (HelperFuncs.isEquivalentTo(formula, "=false") || HelperFuncs.isEquivalentTo(formula, "false") || HelperFuncs.isEquivalentTo(formula, "=no") || HelperFuncs.isEquivalentTo(formula, "no"));
        }

        //--------------------------------------------------------------//
        [JsonIgnore]
        [XmlIgnore]
        public bool EnableValidation
        {
            get;
            set;
        }

        /// <summary>
        /// Setting true forces IsReadOnly on and IsCompulsory off. Setting false only clears the
        /// flag, and the read-only and compulsory values stay as they were until a formula or
        /// setter recomputes them.
        /// </summary>
        public bool ForceReadOnly
        {
            get
            {
                return _ForceReadOnly;
            }
            set
            {
                _ForceReadOnly = value;
                if (value)
                {
                    this.IsReadOnly.Value = true;
                    this.IsCompulsory.Value = false;  // a readonly question is never compulsory

                }
            }
        }

        /// <summary>
        /// Set by SetIsReadOnly. It is true unless the read-only formula is a literal true, and
        /// Serialize writes it as IsInput="true".
        /// </summary>
        public bool IsInput
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<String> Comments
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<bool> IsReadOnly
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public ValueContainer<String> IsReadOnlyFormula
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<String> Format
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public ValueContainer<String> FormatFormula
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<bool> IsCompulsory
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public ValueContainer<String> IsCompulsoryFormula
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<bool> IsVisible
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public ValueContainer<String> IsVisibleFormula
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public ValueContainer<String> ValidationFormula
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Boolean DisableValidation
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<Boolean> HasErrors
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<Boolean> HasWarnings
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public ValueContainer<String> ValidationMessage
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public void SetValidationMessage(String value)
        {
            // Creates the container on first use so callers need not check for null before setting
            // a message.
            if (ValidationMessage == null)
                ValidationMessage = new ValueContainer<string>();

            ValidationMessage.Value = value;
        }
        //--------------------------------------------------------------//
        public Bindable<String> ValidationText
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public Bindable<String> ValidationAnswer
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        [JsonIgnore]
        [XmlIgnore]
        public ValidationReason ValidationReason
        {
            get;
            set;
        }
        //--------------------------------------------------------------//
        public virtual void SetDefaultAnswer(Object value)
        {
            // Typed subclasses must override this and the next three members. Serialize relies on
            // GetDefaultValueForSerialization, and the value-formula handler on GetGenericType, so
            // on a subclass without them those calls throw NotImplementedException.
            throw new NotImplementedException("Override me!");
        }
        //--------------------------------------------------------------//
        internal virtual String GetDefaultValueForSerialization()
        {
            throw new NotImplementedException("Override me!");
        }
        //--------------------------------------------------------------//
        public virtual Type GetGenericType()
        {
            throw new NotImplementedException("Override me!");
        }
        //--------------------------------------------------------------//
        internal virtual object GetFormattedDefaultValue()
        {
            throw new NotImplementedException("Override me!");
        }
        //--------------------------------------------------------------//

        private List<PropertyInfo> _getBindableProperties()
        {
            var type = this.GetType();
            // The list is stored in the dictionary before it is filled. The returned list is the
            // cached instance, shared by every later caller for this type.
            if (_bindableProperties.ContainsKey(type))
            {
                return _bindableProperties[type];
            }
            else
            {
                var properties = new List<PropertyInfo>();
                _bindableProperties.Add(type, properties);
                var iface = typeof(IBindable);
                foreach (var property in this.GetType().GetProperties())
                {
                    if (iface.IsAssignableFrom(property.PropertyType))
                    {
                        properties.Add(property);
                    }
                }
                return properties;
            }
        }

        //-------------------------------------------------------------//
        public override void Serialize(DRABETRO_XmlWriter writer, String nodeName)
        {
            try
            {
                // valueStr comes from the base class. When the writer asks for values to be saved
                // as defaults, the current value is also written as DefaultValue.
                String valueStr = GetValueForSerialization();
                String defaultStr = writer.SerialiseAsDefault ? valueStr : GetDefaultValueForSerialization();
                // An answer with no value, default, formula, comments, error or warning writes no
                // element at all, unless the base serializeZeros flag is set. For example, an
                // untouched empty answer produces nothing.
                if (!serializeZeros && String.IsNullOrEmpty(valueStr) && String.IsNullOrEmpty(defaultStr) && String.IsNullOrEmpty(Formula.Value) && String.IsNullOrEmpty(Comments.Value) && !HasErrors && !HasWarnings)
                    return;

                // The inner finally closes the element even if writing an attribute throws. The
                // outer catch then logs the exception instead of letting it reach the caller.
                try
                {
                    writer.WriteStartElement(nodeName);
                    // Value is always written once the element exists, even when empty.
                    writer.WriteAttributeString("Value", HelperFuncs.Sanitise(valueStr, true));

                    if (IsInput) writer.WriteAttributeString("IsInput", "true");

                    if (!String.IsNullOrEmpty(defaultStr)) writer.WriteAttributeString("DefaultValue", HelperFuncs.Sanitise(defaultStr, true));
                    if (!String.IsNullOrEmpty(Formula.Value)) writer.WriteAttributeString("Formula", HelperFuncs.Sanitise(Formula.Value, true));

                    if (!String.IsNullOrEmpty(Comments.Value)) writer.WriteAttributeString("Comments", HelperFuncs.Sanitise(Comments.Value, true));

                    // Error and Warning both take their text from ValidationText. The Validation
                    // attribute is written only together with a warning.
                    if (HasErrors) writer.WriteAttributeString("Error", HelperFuncs.Sanitise(ValidationText.Value, true));
                    if (HasWarnings)
                    {
                        writer.WriteAttributeString("Warning", HelperFuncs.Sanitise(ValidationText.Value, true));
                        if (!String.IsNullOrEmpty(ValidationAnswer.Value)) writer.WriteAttributeString("Validation", HelperFuncs.Sanitise(ValidationAnswer.Value, true));
                    }

                    // Benchmark attributes are written only when HasBenchmark is set, regardless
                    // of whether any threshold is present.
                    if (HasBenchmark)
                    {
                        writer.WriteAttributeString("HasBenchmark", HelperFuncs.Sanitise(HasBenchmark.ToString(), true));
                        if (BenchmarkDivisor != null)
                        {
                            // The divisor answer's current value is stored, not a reference to the
                            // divisor answer itself.
                            if (BenchmarkDivisor.GetAnswer() != null)
                                writer.WriteAttributeString("BenchmarkDivisor", HelperFuncs.Sanitise(BenchmarkDivisor.GetAnswer().ToString(), true));
                        }
                        // Only one BenchmarkWarning attribute is written, with the high threshold
                        // taking precedence over the low one; BenchmarkError follows the same
                        // rule.
                        if (BenchmarkHighWarning != null) writer.WriteAttributeString("BenchmarkWarning", HelperFuncs.Sanitise(BenchmarkHighWarning.Value.ToString(), true));
                        else if (BenchmarkLowWarning != null) writer.WriteAttributeString("BenchmarkWarning", HelperFuncs.Sanitise(BenchmarkLowWarning.Value.ToString(), true));

                        if (BenchmarkHighError != null) writer.WriteAttributeString("BenchmarkError", HelperFuncs.Sanitise(BenchmarkHighError.Value.ToString(), true));
                        else if (BenchmarkLowError != null) writer.WriteAttributeString("BenchmarkError", HelperFuncs.Sanitise(BenchmarkLowError.Value.ToString(), true));

                        if (!string.IsNullOrEmpty(BenchmarkName)) writer.WriteAttributeString("BenchmarkName", HelperFuncs.Sanitise(BenchmarkName, true));
                        writer.WriteAttributeString("BenchmarkSequence", BenchmarkSequence.ToString());
                        if (!string.IsNullOrEmpty(BenchmarkStatus)) writer.WriteAttributeString("BenchmarkStatus", HelperFuncs.Sanitise(BenchmarkStatus, true));
                        // Only a marker is saved: "pc" when the format contains a percent sign,
                        // otherwise "dp".
                        if (!String.IsNullOrEmpty(Format.Value)) writer.WriteAttributeString("BenchmarkFormat", (Format.Value.Contains("%") ? "pc" : "dp"));
                        if (!string.IsNullOrEmpty(BenchmarkType)) writer.WriteAttributeString("BenchmarkType", HelperFuncs.Sanitise(BenchmarkType, true));
                    }

                }
                finally
                {
                    writer.WriteEndElement();
                }
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
            }
        }
        //-------------------------------------------------------------//
        public override String GetFormat()
        {
            return Format.Value;
        }
        //-------------------------------------------------------------//
        private MethodInfo getMethod(String name)
        {
            // reflection is expensive, so we cache the method
            if (!_methods.ContainsKey(name))
            {
                // Looks the method up by name on this instance's runtime type the first time only.
                // A name missing on that type caches null, which is then handed out for that name.
                _methods.Add(name, this.GetType().GetMethod(name));
            }
            return _methods[name];
        }

        //--------------------------------------------------------------//
        public override void Dispose()
        {
            // Removes this answer from the parent's warning and error lists first, while the
            // parent link still exists. It then drops the compiled delegates and the __Question
            // link and detaches the constructor's handlers before the base disposes.
            if (this.IsDisposed) return;
            var parent = GetParent(this.ParentElement);
            if (parent != null)
            {
                parent.CalcValidation(ValidationAction.Delete, ValidationType.Warning, this);
                parent.CalcValidation(ValidationAction.Delete, ValidationType.Error, this);
            }
            _formula_delegate = null;
            _format_delegate = null;
            _visibility_delegate = null;
            _readonly_delegate = null;
            _compulsory_delegate = null;
            _validation_delegate = null;
            this.__Question = null;



            // Null checks here allow disposal when these containers were never created or have
            // already been cleared.
            if (this.Formula != null)
            {
                this.Formula.PropertyChanging -= Formula_PropertyChanging;
                this.Formula.PropertyChanged -= Formula_PropertyChanged;
            }


            if (this.HasErrors != null)
            {
                this.HasErrors.PropertyChanged -= HasErrors_PropertyChanged;
            }

            if (this.HasWarnings != null)
            {
                this.HasWarnings.PropertyChanged -= HasWarnings_PropertyChanged;
            }

            if (this.IsCompulsory != null)
            {
                this.IsCompulsory.PropertyChanged -= IsCompulsory_PropertyChanged;
            }

            base.Dispose();
        }

        //-----------------------------------------------------------------//
        internal virtual void Validate()
        {

            // Guards run in order: global switch, disposed, per-answer DisableValidation. Each
            // leaves the current flags untouched.
            if (GlobalDisableValidation) return;
            if (this.IsDisposed) return;

            if (DisableValidation)
            {
                return;
            }


            // With validation off and no benchmark, both flags are cleared, so an answer switched
            // to EnableValidation=false loses any earlier error or warning.
            if (!EnableValidation && !HasBenchmark)
            {
                HasErrors.Value = false;
                HasWarnings.Value = false;

                return;
            }

            var val = GetAnswer();
            // A compulsory answer with no defined value is an error, and its warning is cleared.
            // The formula, default and benchmark checks are skipped; for example, an empty
            // compulsory answer shows only "Answer is required.".
            if (IsCompulsory.Value && !HelperFuncs.IsDefined(val))
            {
                ValidationText.Value = International.LocalisedWithComment("Answer is required.", "User must answer this question");
                this.HasErrors.Value = true;
                this.HasWarnings.Value = false;
                return;
            }

            // Only the error flag is reset here. Warnings are decided by OnCalcValidation, which
            // runs next.
            HasErrors.Value = false;

            OnCalcValidation();
        }
        //-----------------------------------------------------------------//
        private void Formula_PropertyChanging(Object sender, PropertyChangingEventArgs e)
        {
            // Reads the outgoing text. Only "="-prefixed formulas were ever registered, so only
            // those have dependencies to remove.
            var formula = Formula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (formula.StartsWith("="))
            {
                UnregisterFormula(formula, typeof(String), new MethodInstance() { method = getMethod("OnCalcFormula"), instance = this });
            }
        }
        //-----------------------------------------------------------------//

        public void Formula_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (Formula == null) return;
            // Clearing first means an empty, blank or literal formula leaves no stale delegate,
            // and OnCalcFormula then leaves the answer unchanged.
            _formula_delegate = null;

            var formula = Formula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;

            if (formula.StartsWith("="))
            {
                if (__Question != null)
                {
                    // Answers of the same __Question share one compiled delegate. Reuse is decided
                    // only by comparing the trimmed formula's GetHashCode with the cached hash.
                    if (__Question._formula_delegate == null || __Question._formula_hash != formula.GetHashCode())
                    {
                        // Only this branch registers dependencies with the calculator, and it
                        // passes this answer's MethodInstance. The reuse branch takes the cached
                        // delegate without registering this instance.
                        _formula_delegate = RegisterFormula(formula, GetGenericType(), new MethodInstance() { method = getMethod("OnCalcFormula"), instance = this, HighPriority = false }, false);
                        __Question._formula_hash = formula.GetHashCode();
                        __Question._formula_delegate = _formula_delegate;
                    }
                    else
                    {
                        _formula_delegate = __Question._formula_delegate;
                    }
                }
                else
                {
                    _formula_delegate = RegisterFormula(formula, GetGenericType(), new MethodInstance() { method = getMethod("OnCalcFormula"), instance = this, HighPriority = false }, false);
                }
                // Evaluates at once so the answer reflects the new formula without waiting for a
                // dependency to change.
                OnCalcFormula();

                // keep track of finished questions as an optimisation
                if (formula.StartsWith("=Finished."))
                {
                    // Answers whose formula starts with "=Finished." are also recorded on the
                    // top-level element, if there is one.
                    TopParentElement?.AddAnswerWithFormula(this);
                }
            }
        }
        //-----------------------------------------------------------------//
        private void FormatFormula_PropertyChanging(Object sender, PropertyChangingEventArgs e)
        {
            // Nothing to undo when no format delegate was compiled. Otherwise the delegate is
            // cleared before the old text is examined.
            if (_format_delegate == null) return;
            _format_delegate = null;

            var formula = FormatFormula?.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            // A literal format has no registration to undo. Format is cleared instead so the
            // outgoing literal does not linger.
            if (!formula.StartsWith("="))
            {
                Format.Value = null;

                return;
            }
            UnregisterFormula(formula, typeof(String), new MethodInstance() { method = getMethod("OnCalcFormat"), instance = this });
        }

        private void FormatFormula_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Needs both the formula container and the Format target. Either one being null makes
            // the handler a no-op.
            if (FormatFormula == null || Format == null) return;
            _format_delegate = null;

            var formula = FormatFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;

            // A format without a leading "=" is used verbatim, for example "0.00%" becomes the
            // Format value directly and no delegate is compiled.
            if (!formula.StartsWith("="))
            {
                Format.Value = formula;
                return;
            }


            if (__Question != null)
            {
                if (__Question._format_formula_delegate == null || __Question._format_formula_hash != formula.GetHashCode())
                {
                    _format_delegate = RegisterFormula(formula, typeof(String), new MethodInstance() { method = getMethod("OnCalcFormat"), instance = this, HighPriority = false }, false);
                    __Question._format_formula_hash = formula.GetHashCode();
                    __Question._format_formula_delegate = _format_delegate;
                }
                else
                {
                    // Unlike the other formula kinds, which share the cached delegate reference,
                    // the format handler takes a shallow Clone of it.
                    _format_delegate = (__Question._format_formula_delegate.Clone() as Delegate);
                }
            }
            else
            {
                _format_delegate = RegisterFormula(formula, typeof(String), new MethodInstance() { method = getMethod("OnCalcFormat"), instance = this, HighPriority = false }, false);
            }
            OnCalcFormat();
        }
        //-----------------------------------------------------------------//
        private void IsReadOnlyFormula_PropertyChanging(Object sender, PropertyChangingEventArgs e)
        {
            // Only a compiled read-only formula needs unregistering. The checks that follow use
            // the same order of precedence as the Changed handler: forced read-only, then a
            // read-only parent, then literal true/false.
            if (_readonly_delegate == null) return;

            var formula = IsReadOnlyFormula?.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (ForceReadOnly)
            {
                IsReadOnly.Value = true;
                return;
            }
            if (ParentElement.GetIsReadOnly() == true)
            {
                IsReadOnly.Value = true;
                return;
            }
            if (formulaIsTrue(formula))
            {
                IsReadOnly.Value = true;
                return;
            }
            if (formulaIsFalse(formula))
            {
                IsReadOnly.Value = false;
                return;
            }
            UnregisterFormula(formula, typeof(Boolean), new MethodInstance() { method = getMethod("OnCalcIsReadOnly"), instance = this });
        }


        /// <summary>
        /// Every answer starts as an input. Only a literal true formula makes it a non-input
        /// read-only answer, and that check comes before ForceReadOnly and the parent test, so
        /// IsInput reflects the formula alone.
        /// </summary>
        public void SetIsReadOnly(string formula)
        {
            this.IsInput = true;

            if (this.formulaIsTrue(formula))
            {
                this.IsInput = false; // readonly not input
                this.IsReadOnly.Value = true;
                return;
            }
            if (this.ForceReadOnly)
            {
                this.IsReadOnly.Value = true;
                return;
            }
            // A read-only parent makes this answer read-only without its formula being stored or
            // compiled.
            if (ParentElement.GetIsReadOnly() == true)
            {
                this.IsReadOnly.Value = true;
                return;
            }
            // An empty or literal-false formula means editable, and nothing is stored.
            if (String.IsNullOrEmpty(formula) || this.formulaIsFalse(formula))
            {
                this.IsReadOnly.Value = false;
                return;
            }
            if (this.IsReadOnlyFormula == null)
            {
                this.IsReadOnlyFormula = new ValueContainer<string>();
            }
            // The handler is called directly rather than through an event, so the formula is
            // compiled and evaluated before this method returns.
            this.IsReadOnlyFormula.Value = formula;
            this.IsReadOnlyFormula_PropertyChanged(null, null);
        }

        public void SetIsVisibleFormula(string formula)
        {

            // Same pattern as SetIsReadOnly, minus the shortcuts: store the text, then run the
            // Changed handler directly, which itself resolves literal true and false.
            if (this.IsVisibleFormula == null)
                this.IsVisibleFormula = new ValueContainer<string>();

            this.IsVisibleFormula.Value = formula;
            this.IsVisibleFormula_PropertyChanged(null, null);

        }

        public void SetValidationFormula(string formula)
        {

            if (this.ValidationFormula == null)
                this.ValidationFormula = new ValueContainer<string>();

            this.ValidationFormula.Value = formula;
            this.ValidationFormula_PropertyChanged(null, null);

        }

        public void SetIsCompulsoryFormula(string formula)
        {

            if (this.IsCompulsoryFormula == null)
                this.IsCompulsoryFormula = new ValueContainer<string>();

            this.IsCompulsoryFormula.Value = formula;
            this.IsCompulsoryFormula_PropertyChanged(null, null);

        }

        public void SetFormat(string formula)
        {
            // The container is created even when the format turns out to be empty, so
            // FormatFormula is non-null after any call.
            if (this.FormatFormula == null)
                this.FormatFormula = new ValueContainer<string>();

            // Empty clears the displayed format but leaves any earlier FormatFormula text in
            // place.
            if (String.IsNullOrEmpty(formula))
            {
                this.Format.Value = null;
                return;
            }

            // "="-prefixed formats are compiled and evaluated through the handler. Literals are
            // copied to both Format and FormatFormula without compilation.
            if (formula.StartsWith("="))
            {

                this.FormatFormula.Value = formula;
                this.FormatFormula_PropertyChanged(null, null);
            }
            else
            {
                this.Format.Value = formula;
                this.FormatFormula.Value = formula;
            }
        }

        public void SetVisibility(string formula)
        {
            // No visibility formula means visible.
            if (String.IsNullOrEmpty(formula))
            {
                IsVisible.Value = true;
                return;
            }

            SetIsVisibleFormula(formula);
        }

        public void SetCompulsory(string formula)
        {
            // Forced read-only wins over everything, so such an answer is never made compulsory
            // here, and the compulsory formula is not even stored.
            if (this.ForceReadOnly)
            {
                this.IsCompulsory.Value = false;
                return;
            }

            // Empty means optional. Literal true and false are applied directly, and only a real
            // expression reaches SetIsCompulsoryFormula.
            if (String.IsNullOrEmpty(formula))
            {
                this.IsCompulsory.Value = false;
                return;
            }
            if (this.formulaIsTrue(formula))
            {
                this.IsCompulsory.Value = true;
                return;

            }
            if (this.formulaIsFalse(formula))
            {
                this.IsCompulsory.Value = false;
                return;
            }

            this.SetIsCompulsoryFormula(formula);
        }

        //--------------------------------------------------------
        private void IsReadOnlyFormula_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clears the delegate first so every early return below leaves no stale compiled
            // formula.
            if (this.IsReadOnlyFormula == null) return;
            _readonly_delegate = null;

            var formula = IsReadOnlyFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;

            if (ForceReadOnly)
            {
                IsReadOnly.Value = true;
                return;
            }
            // Unlike the Changing handler, a missing parent is tolerated here.
            if (ParentElement != null && ParentElement.GetIsReadOnly() == true)
            {
                IsReadOnly.Value = true;
                return;
            }
            if (formulaIsTrue(formula))
            {
                IsReadOnly.Value = true;
                return;
            }
            if (formulaIsFalse(formula))
            {
                IsReadOnly.Value = false;
                return;
            }

            // Shares compiled delegates through __Question, matched by formula hash, exactly as
            // the value-formula handler does. Only the compile branch registers dependencies for
            // this instance.
            if (__Question != null)
            {
                if (__Question._readonly_formula_delegate == null || __Question._readonly_formula_hash != formula.GetHashCode())
                {
                    _readonly_delegate = RegisterFormula(
                        formula
                        , typeof(bool)
                        , new MethodInstance()
                        {
                            method = getMethod("OnCalcIsReadOnly")
                            ,
                            instance = this
                           ,
                            HighPriority = false
                        }
                        , false
                        );
                    __Question._readonly_formula_hash = formula.GetHashCode();
                    __Question._readonly_formula_delegate = _readonly_delegate;
                }
                else
                {
                    _readonly_delegate = __Question._readonly_formula_delegate;
                }
            }
            else
            {
                _readonly_delegate = RegisterFormula(
                    formula
                    , typeof(bool)
                    , new MethodInstance()
                    {
                        method = getMethod("OnCalcIsReadOnly")
                        ,
                        instance = this
                       ,
                        HighPriority = false
                    }
                    , false
                    );
            }
            // Evaluates immediately. OnCalcIsReadOnly still rechecks ForceReadOnly before using
            // the delegate.
            OnCalcIsReadOnly();
        }
        //--------------------------------------------------------
        private void IsCompulsoryFormula_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Only a compiled compulsory formula needs unregistering. Forced read-only and literal
            // formulas set the value directly and skip it.
            if (_compulsory_delegate == null) return;

            var formula = IsCompulsoryFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (ForceReadOnly)
            {
                IsCompulsory.Value = false;
                return;
            }
            if (formulaIsTrue(formula))
            {
                IsCompulsory.Value = true;
                return;
            }
            if (formulaIsFalse(formula))
            {
                IsCompulsory.Value = false;
                return;
            }
            UnregisterFormula(formula, typeof(Boolean), new MethodInstance() { method = getMethod("OnCalcIsCompulsory"), instance = this });
        }
        //--------------------------------------------------------
        private void IsCompulsoryFormula_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsCompulsoryFormula == null) return;
            _compulsory_delegate = null;

            var formula = IsCompulsoryFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;

            // SetCompulsory returns before reaching this handler when ForceReadOnly is set, so
            // this branch is reached only when SetIsCompulsoryFormula is called directly.
            if (ForceReadOnly)
            {
                IsCompulsory.Value = true; // got to force it compulsory... (inappropriate but hey)
                return;
            }

            if (formulaIsTrue(formula))
            {
                IsCompulsory.Value = true;
                return;
            }
            if (formulaIsFalse(formula))
            {
                IsCompulsory.Value = false;
                return;
            }

            // Delegate sharing through __Question, matched by formula hash. Dependencies are
            // registered for this instance only when compiling.
            if (__Question != null)
            {
                if (__Question._compulsory_formula_delegate == null || __Question._compulsory_formula_hash != formula.GetHashCode())
                {
                    _compulsory_delegate = RegisterFormula(
                        formula
                        , typeof(bool)
                        , new MethodInstance()
                        {
                            method = getMethod("OnCalcIsCompulsory")
                            ,
                            instance = this
                           ,
                            HighPriority = false
                        }
                        , false
                        );
                    __Question._compulsory_formula_hash = formula.GetHashCode();
                    __Question._compulsory_formula_delegate = _compulsory_delegate;
                }
                else
                {
                    _compulsory_delegate = __Question._compulsory_formula_delegate;
                }
            }
            else
            {
                _compulsory_delegate = RegisterFormula(
                    formula
                    , typeof(bool)
                    , new MethodInstance()
                    {
                        method = getMethod("OnCalcIsCompulsory")
                        ,
                        instance = this
                       ,
                        HighPriority = false
                    }
                    , false
                    );
            }
            // OnCalcIsCompulsory also runs Validate, so a newly compulsory empty answer is flagged
            // straight away.
            OnCalcIsCompulsory();
        }
        //--------------------------------------------------------
        private void IsVisibleFormula_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Visibility has no read-only or parent overrides. Literal formulas set IsVisible
            // directly and only compiled ones are unregistered.
            if (_visibility_delegate == null) return;

            var formula = IsVisibleFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (formulaIsTrue(formula))
            {
                IsVisible.Value = true;
                return;
            }
            if (formulaIsFalse(formula))
            {
                IsVisible.Value = false;
                return;
            }
            UnregisterFormula(formula, typeof(Boolean), new MethodInstance() { method = getMethod("OnCalcIsVisible"), instance = this });
        }
        //--------------------------------------------------------
        private void IsVisibleFormula_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsVisibleFormula == null) return;
            _visibility_delegate = null;

            var formula = IsVisibleFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;
            // Literal true/false visibility is applied without compiling; for example "=no" hides
            // the answer at once.
            if (formulaIsTrue(formula))
            {
                IsVisible.Value = true;
                return;
            }
            if (formulaIsFalse(formula))
            {
                IsVisible.Value = false;
                return;
            }

            // Delegate sharing through __Question, matched by formula hash. Dependencies are
            // registered for this instance only when compiling.
            if (__Question != null)
            {
                if (__Question._visibility_formula_delegate == null || __Question._visibility_formula_hash != formula.GetHashCode())
                {
                    _visibility_delegate = RegisterFormula(
                        formula
                        , typeof(bool)
                        , new MethodInstance()
                        {
                            method = getMethod("OnCalcIsVisible")
                            ,
                            instance = this
                           ,
                            HighPriority = false
                        }
                        , false
                        );
                    __Question._visibility_formula_hash = formula.GetHashCode();
                    __Question._visibility_formula_delegate = _visibility_delegate;
                }
                else
                {
                    _visibility_delegate = __Question._visibility_formula_delegate;
                }
            }
            else
            {
                _visibility_delegate = RegisterFormula(
                    formula
                    , typeof(bool)
                    , new MethodInstance()
                    {
                        method = getMethod("OnCalcIsVisible")
                        ,
                        instance = this
                       ,
                        HighPriority = false
                    }
                    , false
                    );
            }
            OnCalcIsVisible();
        }
        //--------------------------------------------------------
        private void ValidationFormula_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Validation formulas have no literal shortcuts, so any compiled one is unregistered
            // by its trimmed text.
            if (_validation_delegate == null) return;

            var formula = ValidationFormula.Value;
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            UnregisterFormula(formula, typeof(Boolean), new MethodInstance() { method = getMethod("OnCalcValidation"), instance = this });
        }
        //--------------------------------------------------------
        private void ValidationFormula_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ValidationFormula == null) return;
            _validation_delegate = null;

            var formula = ValidationFormula.Value;
            // Clearing the delegate before these returns means an empty validation formula leaves
            // the later OnCalcValidation pass with no formula check.
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;


            // Delegate sharing through __Question, matched by formula hash. Dependencies are
            // registered for this instance only when compiling.
            if (__Question != null)
            {
                if (__Question._validation_formula_delegate == null || __Question._validation_formula_hash != formula.GetHashCode())
                {
                    _validation_delegate = RegisterFormula(
                        formula
                        , typeof(bool)
                        , new MethodInstance()
                        {
                            method = getMethod("OnCalcValidation")
                            ,
                            instance = this
                           ,
                            HighPriority = false
                        }
                        , false
                        );
                    __Question._validation_formula_hash = formula.GetHashCode();
                    __Question._validation_formula_delegate = _validation_delegate;
                }
                else
                {
                    _validation_delegate = __Question._validation_formula_delegate;
                }
            }
            else
            {
                _validation_delegate = RegisterFormula(
                    formula
                    , typeof(bool)
                    , new MethodInstance()
                    {
                        method = getMethod("OnCalcValidation")
                        ,
                        instance = this
                       ,
                        HighPriority = false
                    }
                    , false
                    );
            }
            // Goes through Validate rather than OnCalcValidation, so the global, disabled and
            // compulsory guards still apply.
            Validate();
        }
        //-------------------------------------------------------------//
        public void OnCalcFormat()
        {
            try
            {
                if (Interlocked.Increment(ref busyCalcFormat) == 1)
                {
                    // Compiles on demand when text exists but no delegate does. The handler's own
                    // nested OnCalcFormat call is absorbed by the busy counter, and evaluation
                    // continues below.
                    if (_format_delegate == null)
                    {
                        if (!String.IsNullOrEmpty(FormatFormula?.Value))
                        {
                            FormatFormula_PropertyChanged(null, null);
                        }
                    }
                    var x = Format.Value;
                    if (_format_delegate != null)
                    {
                        // Evaluated against ParentElement. A null result from OnCalcString, such
                        // as a missing parent, becomes a null format.
                        Format.Value = OnCalcString(_format_delegate, ParentElement);
                    }
                    else
                    {
                        // Without a compiled delegate the format is reset to null.
                        Format.Value = null;
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException x)
            {
                // DynamicInvoke wraps exceptions thrown inside the formula in
                // TargetInvocationException. Here they are logged with the formula text and the
                // current format is kept.
                HelperFuncs.Writeline("Error invoking "+ FormatFormula?.Value + " : " + x.Message);
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
            }
            finally
            {
                Interlocked.Decrement(ref busyCalcFormat);
            }
        }
        //-------------------------------------------------------------//
        public void OnCalcIsReadOnly()
        {
            try
            {
                if (Interlocked.Increment(ref busyCalcReadOnly) == 1)
                {
                    // The return still passes through finally, so the busy counter is always
                    // decremented.
                    if (ForceReadOnly)
                    {
                        IsReadOnly.Value = true;
                        return;
                    }

                    if (_readonly_delegate != null)
                    {
                        // OnCalcBool returns false when no suitable context is found, so such an
                        // answer becomes editable.
                        IsReadOnly.Value = OnCalcBool(_readonly_delegate, ParentElement, this);
                    }
                    else
                    {
                        IsReadOnly.Value = false;
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException x)
            {
                HelperFuncs.Writeline("Error invoking " + IsReadOnlyFormula?.Value + " : " + x.Message);
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
            }
            finally
            {
                Interlocked.Decrement(ref busyCalcReadOnly);
            }
        }
        //-------------------------------------------------------------//
        public void OnCalcIsCompulsory()
        {
            try
            {
                if (Interlocked.Increment(ref busyCalcCompulsory) == 1)
                {
                    // Forced read-only wins over the compulsory formula and makes the answer
                    // optional.
                    if (ForceReadOnly)
                    {
                        IsCompulsory.Value = false;
                        return;
                    }
                    if (_compulsory_delegate != null)
                    {
                        IsCompulsory.Value = OnCalcBool(_compulsory_delegate, ParentElement, this);
                    }
                    else
                    {
                        IsCompulsory.Value = false;
                    }
                    // Validates with the new compulsory value, so an empty compulsory answer is
                    // flagged in the same pass.
                    Validate();
                }
            }
            catch (System.Reflection.TargetInvocationException x)
            {
            	HelperFuncs.Writeline(String.Format("Error invoking {0} : {1}", IsCompulsoryFormula.Value, x.Message));
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
            }
            finally
            {
                Interlocked.Decrement(ref busyCalcCompulsory);
            }
        }
        //-------------------------------------------------------------//
        public void OnCalcIsVisible()
        {
            try
            {
                if (Interlocked.Increment(ref busyCalcVisibility) == 1)
                {
                    if (_visibility_delegate != null)
                    {
                        // A missing context gives false, which hides the answer. With no delegate
                        // the answer is visible.
                        IsVisible.Value = OnCalcBool(_visibility_delegate, ParentElement, this);
                    }
                    else
                    {
                        IsVisible.Value = true;
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException x)
            {
            	HelperFuncs.Writeline(String.Format("Error invoking {0} : {1}", IsVisibleFormula.Value , x.Message));
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
            }
            finally
            {
                Interlocked.Decrement(ref busyCalcVisibility);
            }
        }
        //-------------------------------------------------------------//
        public void OnCalcFormula()
        {
            try
            {
                if (Interlocked.Increment(ref busyCalcFormula) == 1)
                {
                    // With no compiled delegate the answer's value is left untouched rather than
                    // cleared.
                    if (_formula_delegate != null)
                    {
                        SetAnswer(OnCalcObject(_formula_delegate, ParentElement, this));
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException x)
            {
                // Only a failure inside the formula becomes a visible error on the answer. Any
                // other exception is just logged.
                var errorMessage = String.Format("Error invoking {0} : {1}", this.Formula.Value, x.Message);
                HelperFuncs.Writeline(errorMessage);
                this.HasErrors.Value = true;
                this.ValidationText.Value = errorMessage;
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
            }
            finally
            {
                Interlocked.Decrement(ref busyCalcFormula);
            }
        }
        //-------------------------------------------------------------//
        public Decimal? ToDecimal()
        {
            try
            {
                // Null answers give null. An answer that Convert.ToDecimal rejects, such as the
                // text "abc", is caught and also gives null.
                if (GetAnswer() == null) return null;
                return Convert.ToDecimal(GetAnswer());
            }
            catch (Exception)
            {
                return null;
            }
        }
        //-------------------------------------------------------------//
        public virtual void FromDecimal(Decimal? value)
        {
            // Subclasses that support numeric assignment override this; the base version throws.
            throw new NotImplementedException();
        }
        //-------------------------------------------------------------//
        public virtual void CheckDefault()
        {
        }
        //-------------------------------------------------------------//
        internal virtual Boolean CanCheckBenchmark()
        {
            // Subclasses can return false to skip benchmark checks entirely, leaving status and
            // flags unchanged.
            return true;
        }
        //-------------------------------------------------------------//
        internal virtual Boolean CanCheckDefault()
        {
            return true;
        }
        //-------------------------------------------------------------//
        public void CheckBenchmark()
        {
            // early return if universal conditions fail
            if (!HasBenchmark || !CanCheckBenchmark()) return;

            // early return if have no benchmark conditions
            if (
                (!BenchmarkHighError.HasValue)
                && (!BenchmarkHighWarning.HasValue)
                && (!BenchmarkLowError.HasValue)
                && (!BenchmarkLowWarning.HasValue)
               )
            {
                return;
            }

            // The two flags are mutually exclusive. The first threshold crossed decides both the
            // flag and the message.
            bool hasWarning = false;
            bool hasError = false;
            string validationMessage = null;

            var value = GetAnswer();
            // An empty answer sets neither flag and ends with status "green".
            if (value != null && !String.IsNullOrEmpty(value.ToString()))
            {
                // convert from date to decimal year
                if (value is DateTime)
                {
                    // Dates are compared by calendar year only; for example, any date in a given
                    // year compares as that year's number.
                    value = ((DateTime)value).Year;
                }

                var divisor = (object)Decimal.One;
                if (BenchmarkDivisor != null)
                {
                    // The divisor answer may be unanswered, which leads to the "must have a value"
                    // warning below.
                    divisor = BenchmarkDivisor.GetAnswer();
                }

                Decimal value1 = default(decimal);
                if (value != null && divisor != null)
                {
                    try
                    {
                        decimal _divisor = Convert.ToDecimal(divisor);
                        // A zero divisor skips all comparisons, giving no flags and a "green"
                        // status.
                        if (_divisor != Decimal.Zero)
                        {
                            // Example: answer 150 with divisor 100 gives 1.5. With
                            // BenchmarkHighError 1.2 this is an error, and the message shows 1.2 ×
                            // 100 = 120, so the threshold appears in the answer's own units.
                            value1 = Convert.ToDecimal(value) / _divisor;

                            // Checked in order high error, low error, high warning, low warning.
                            // Because lifted comparisons with a null threshold are false, missing
                            // bounds never match.
                            if (value1 > BenchmarkHighError)
                            {
                                hasError = true;
                                validationMessage = String.Format("Answer exceeds error investment criteria of {0:" + Format + "}", BenchmarkHighError * _divisor);
                            }
                            else if (value1 < BenchmarkLowError)
                            {
                                hasError = true;
                                validationMessage = String.Format("Answer is below error investment criteria of {0:" + Format + "}", BenchmarkLowError * _divisor);
                            }
                            else if (value1 > BenchmarkHighWarning)
                            {
                                hasWarning = true;
                                validationMessage = String.Format("Answer exceeds warning investment criteria of {0:" + Format + "}", BenchmarkHighWarning * _divisor);
                            }
                            else if (value1 < BenchmarkLowWarning)
                            {
                                hasWarning = true;
                                validationMessage = String.Format("Answer is below warning investment criteria of {0:" + Format + "}", BenchmarkLowWarning * _divisor);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A value or divisor that cannot be converted to decimal becomes a warning
                        // rather than an exception.
                        hasWarning = true;
                        validationMessage = String.Format("Unable to compare {0}, with investment criteria.", GetAnswer());
                    }
                }
                else
                {
                    hasWarning = true;
                    validationMessage = "Answer must have a value to investment criteria";
                }
            }

            // Status colour follows the worst result: red for an error, orange for a warning,
            // otherwise green.
            HasBenchmarkErrorOrWarning = hasError || hasWarning;

            if (hasError)
            {
                BenchmarkStatus = "red";
            }
            else if (hasWarning)
            {
                BenchmarkStatus = "orange";
            }
            else
            {
                BenchmarkStatus = "green";
            }

            // An existing error is never overwritten by a benchmark result.
            if (!HasErrors.Value)
            {
                // This groups as (!HasWarnings && hasWarning) || hasError. A benchmark error
                // always shows, but as a warning, while a benchmark warning never replaces the
                // text of a warning already present.
                if (!HasWarnings.Value && hasWarning || hasError)
                {
                    HasWarnings.Value = true;
                    ValidationText.Value = validationMessage;
                    ValidationReason = ValidationReason.Benchmark;
                }
                else if (ValidationReason != ValidationReason.Formula)
                {
                    HasWarnings.Value = false;
                }
            }
        }
        //-------------------------------------------------------------//
        public void OnCalcValidation()
        {
            object value;
            try
            {
                // The reason is reset before the busy check, so even a nested call that skips the
                // body clears it.
                ValidationReason = ValidationReason.None;
                value = GetAnswer();
                if (Interlocked.Increment(ref busyCalcValidation) == 1)
                {
                    // Read-only or validation-disabled answers without a benchmark get only the
                    // extra check. Those with a benchmark fall through to the full path.
                    if (!EnableValidation || IsReadOnly.Value)
                    {
                        if (!HasBenchmark)
                        {
                            HasErrors.Value = false;
                            HasWarnings.Value = false;

                            CheckBenchmark();

                            if (ExtraValidation != null)
                            {
                                ValidationText.Value = ExtraValidation();
                                // Any non-null text from ExtraValidation is a warning, and its
                                // reason is recorded so later passes can tell it apart.
                                HasWarnings.Value = (ValidationText.Value != null);
                                if (HasWarnings.Value) this.ValidationReason = ValidationReason.ExtraValidation;
                            }
                            return;
                        }
                    }
                    // Without a validation formula, ExtraValidation runs last, so its result alone
                    // decides HasWarnings and ValidationText on this path.
                    if (ValidationFormula == null || ValidationFormula.Value == null)
                    {
                        CheckDefault();
                        CheckBenchmark();
                        if (ExtraValidation != null)
                        {
                            ValidationText.Value = ExtraValidation();
                            HasWarnings.Value = (ValidationText.Value != null);
                        }
                        return;
                    }
                    bool isValid = true;
                    // A missing delegate or an empty answer counts as valid, so empty answers
                    // never fail their validation formula.
                    if (_validation_delegate != null)
                    {
                        if (value != null)
                        {
                            isValid = OnCalcBool(_validation_delegate, ParentElement, this);

                            HasWarnings.Value = !isValid;

                            if (!isValid)
                            {
                                this.ValidationReason = ValidationReason.Formula;

                                // A custom ValidationMessage wins. Otherwise text is generated
                                // from the formula, for example a CheckRange formula becomes a
                                // range message.
                                if (String.IsNullOrEmpty(ValidationMessage?.Value))
                                {
                                    ValidationText.Value = ParseValidation(ValidationFormula.Value, Format.Value);
                                }
                                else
                                {
                                    ValidationText.Value = ValidationMessage.Value;
                                }
                            }
                            else
                            {
                                ValidationText.Value = null;
                            }
                            // A warning with no text to show is dropped.
                            if (HasWarnings.Value && String.IsNullOrEmpty(ValidationText.Value))
                            {
                                HasWarnings.Value = false;
                            }
                        }
                    }
                    // Defaults are checked only when the formula passed. The benchmark is always
                    // checked.
                    if (isValid)
                    {
                        CheckDefault();
                    }
                    CheckBenchmark();
                    if (ExtraValidation != null)
                    {
                        // Non-null extra text overrides whatever message came before. A null
                        // result clears warnings only when neither the formula nor the benchmark
                        // set a reason.
                        var extraText = ExtraValidation();
                        if (extraText != null)
                        {
                            ValidationText.Value = extraText;
                            HasWarnings.Value = true;
                        }
                        else if (ValidationReason == ValidationReason.None)
                        {
                            HasWarnings.Value = false;
                        }
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException x)
            {
            	HelperFuncs.Writeline(String.Format("Error invoking {0} : {1}", ValidationFormula.Value, x.Message));
                // Any failure while evaluating validation becomes a warning naming the formula,
                // except on read-only answers.
                if (!IsReadOnly)
                {
                    HasWarnings.Value = true;
                    ValidationText.Value = String.Format("Error in validation Formula ({0})", ValidationFormula.Value);
                }
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(x);
                if (!IsReadOnly)
                {
                    HasWarnings.Value = true;
                    ValidationText.Value = String.Format("Error in validation Formula ({0})", ValidationFormula.Value);
                }
            }
            finally
            {
                Interlocked.Decrement(ref busyCalcValidation);
            }
        }

        //-------------------------------------------------------------//
        private Object FindRightContext(ICalculator parent, Type type)
        {
            // Starts the search without an answer, so only the parent chain is considered.
            return FindRightContext(null, parent, type);
        }
        //-------------------------------------------------------------//
        private Object FindRightContext(AnswerBase answer, ICalculator parent, Type type)
        {
            // early return
            if (answer != null && typeof(AnswerBase).IsAssignableFrom(type))
            {
                // When an answer is supplied and the delegate wants an AnswerBase-compatible
                // argument, the answer itself is the context.
                return answer;
            }
            // Parents match only by exact runtime type, not by assignability. The recursion drops
            // the answer, so it is considered at the first level only, and null is returned when
            // the chain runs out.
            if (parent == null || parent.GetType() == type) return parent;
            return FindRightContext(parent.ParentElement, type);
        }
        //-------------------------------------------------------------//
        private string OnCalcString(Delegate del, ICalculator parent)
        {
            try
            {
                // No delegate or no parent yields null.
                if (del == null || parent == null) return null;
                var calcDelegateParams = del.Method.GetParameters();

                // When the delegate's method reports two parameters, the second one's type chooses
                // the context. Otherwise the parent is passed as it is.
                if (calcDelegateParams.Length == 2)
                {
                    Type paramType = calcDelegateParams[1].ParameterType;

                    return (string)del.DynamicInvoke(new Object[] { FindRightContext(this, parent, paramType) });
                }
                return (string)del.DynamicInvoke(new Object[] { parent });
            }
            catch (System.ArgumentException)
            {
                // An ArgumentException from DynamicInvoke means the argument type did not fit, so
                // the call is retried one level up the parent chain; it ends with null once the
                // parent becomes null.
                return OnCalcString(del, parent.ParentElement);
            }
        }
        //-------------------------------------------------------------//
        private bool OnCalcBool(Delegate del, ICalculator parent, AnswerBase answer)
        {
            try
            {
                if (del == null || parent == null) return false;
                var calcDelegateParams = del.Method.GetParameters();

                // The parent is the default argument. A context lookup that finds nothing gives
                // false rather than invoking with null.
                var parameter = (object)parent;

                if (calcDelegateParams.Length == 2)
                {
                    Type paramType = calcDelegateParams[1].ParameterType;

                    parameter = FindRightContext(answer, parent, paramType);
                }
                if (parameter != null)
                {
                    return (bool)del.DynamicInvoke(new Object[] { parameter });
                }
                return false;
            }
            catch (System.ArgumentException)
            {
                // On a type mismatch the answer itself is tried first. If that also mismatches,
                // the search moves one level up without the answer.
                try
                {
                    if (answer != null)
                    {
                        return (bool)del.DynamicInvoke(new Object[] { answer });
                    }
                }
                catch (System.ArgumentException)
                {
                }
                return OnCalcBool(del, parent.ParentElement, null);
            }
        }
        //-------------------------------------------------------------//
        private Object OnCalcObject(Delegate del, ICalculator parent, AnswerBase answer)
        {
            try
            {
                // Same resolution as OnCalcString, except the answer is kept through each retry up
                // the parent chain.
                if (del == null || parent == null) return null;
                var calcDelegateParams = del.Method.GetParameters();

                if (calcDelegateParams.Length == 2)
                {
                    Type paramType = calcDelegateParams[1].ParameterType;

                    return del.DynamicInvoke(new Object[] { FindRightContext(answer, parent, paramType) });
                }
                return del.DynamicInvoke(new Object[] { parent });
            }
            catch (System.ArgumentException)
            {
                return OnCalcObject(del, parent.ParentElement, answer);
            }
        }

        //--------------------------------------------------------
        private void HasWarnings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Adds or removes this answer in the parent's warning list to match the flag. Nothing
            // happens when GetParent finds no parent.
            var parent = GetParent(ParentElement);
            if (parent == null) return;
            if (HasWarnings.Value == true)
            {
                parent.CalcValidation(ValidationAction.Add, ValidationType.Warning, this);
            }
            else
            {
                parent.CalcValidation(ValidationAction.Delete, ValidationType.Warning, this);
            }
        }
        //--------------------------------------------------------
        private void HasErrors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the warning handler for the parent's error list.
            var parent = GetParent(ParentElement);
            if (parent == null) return;
            if (HasErrors.Value == true)
            {
                parent.CalcValidation(ValidationAction.Add, ValidationType.Error, this);
            }
            else
            {
                parent.CalcValidation(ValidationAction.Delete, ValidationType.Error, this);
            }
        }
        //--------------------------------------------------------
        private void IsCompulsory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change of compulsoriness triggers a full Validate.
            Validate();
        }
        //-------------------------------------------------------------//
        public static ICalculator getParent(MethodInstance mi)
        {
            // Without a type, this returns the first calculator found: mi.instance itself if it is
            // one, otherwise its ParentElement.
            return getParent(mi, null);
        }

        public static ICalculator getParent(MethodInstance mi, Type type)
        {
            // ParentElement is read through reflection on ICalculatorBase, so the same lookup
            // works for any object implementing that interface.
            var parentElementProperty = typeof(ICalculatorBase).GetProperty("ParentElement");

            // NB: type can be null
            var potentialInstance = mi.instance as ICalculator;
            if (potentialInstance == null)
            {
                potentialInstance = parentElementProperty.GetValue(mi.instance, null) as ICalculator;
            }

            // When a calculator type is requested, the walk climbs ParentElement until an instance
            // of that type is reached. At a level without a parent, it takes the first property
            // whose type fits and ends with null when nothing fits.
            while (potentialInstance != null && type != null && typeof(ICalculator).IsAssignableFrom(type) && !type.IsAssignableFrom(potentialInstance.GetType()))
            {
                var next_instance = parentElementProperty.GetValue(potentialInstance, null) as ICalculator;
                if (next_instance == null)
                {
                    foreach (var potentialParentProperty in potentialInstance.GetType().GetProperties())
                    {
                        if (type.IsAssignableFrom(potentialParentProperty.PropertyType))
                        {
                            next_instance = potentialParentProperty.GetValue(potentialInstance) as ICalculator;
                            break;
                        }
                    }
                }
                potentialInstance = next_instance;
            }
            return potentialInstance;
        }

        //-------------------------------------------------------------//
        LambdaExpression GetLambda(object parentInstance, object instance, Type type, string formula, out Exception exception)
        {
            // Parses against the instance first and falls back to the parent instance. Failures
            // are logged and reported through exception, with null returned.
            exception = null;
            try
            {
                return GetExpression(instance, type, formula);
            }
            catch (Exception x1)
            {
                try
                {
                    if (parentInstance != null)
                        return GetExpression(parentInstance, type, formula);
                    else
                        exception = x1;
                    Converter.WriteToLog(() => "\r\nFormula parse exception\r\n----------------------------\r\nFormula: " + formula + "\r\nMessage: " + x1.Message + "\r\n----------------------------");
                }
                catch (Exception x2)
                {
                    exception = x2;
                    Converter.WriteToLog(() => "\r\nFormula parse exception\r\n----------------------------\r\nFormula: " + formula + "\r\nMessage: " + x2.Message + "\r\n----------------------------");

                }
            }
            return null;
        }



        //-------------------------------------------------------------//
        void UnregisterFormula(String formula, Type type, MethodInstance mi)
        {
            // Blank formulas were never registered, so there is nothing to undo.
            if (String.IsNullOrEmpty(formula)) return;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return;
            try
            {
                Exception parseError;
                CalculatorBase parent = getParent(mi) as CalculatorBase;
                // Reparsing goes through the expression cache, so the body obtained should match
                // the one registered for the same context, type and text.
                var lambda = GetLambda(parent, mi.instance, type, formula, out parseError);

                if (parent != null && lambda != null)
                {
                    // Dependents are removed from the parent calculator only when both the parent
                    // and the parsed expression are available. Errors are logged, not thrown.
                    parent.UnregisterDependents(lambda.Body, mi);
                }
            }
            catch (ParseException x)
            {
                HelperFuncs.Writeline(
                    String.Format("unable to parse lambda {0}, {1}, {2}: {3}"
                    , this.ParentElement
                    , type
                    , formula
                    , x
                    ));
            }
            catch (Exception x)
            {
                HelperFuncs.Writeline(
                    String.Format("an error occurred unregistering formula {0}, {1}, {2}: {3}"
                    , this.ParentElement
                    , type
                    , formula
                    , x
                    ));
            }
        }
        //-------------------------------------------------------------//
        Delegate RegisterFormula(String formula, Type type, MethodInstance mi, bool highPriority)
        {
            if (String.IsNullOrEmpty(formula)) return null;
            formula = formula.Trim();
            if (String.IsNullOrEmpty(formula)) return null;

            Exception parseError;
            CalculatorBase parent = getParent(mi) as CalculatorBase;
            // The parse result is needed both for dependency registration and for compilation, and
            // a failed parse returns null with nothing registered.
            var lambda = GetLambda(parent, mi.instance, type, formula, out parseError);

            if (lambda != null)
            {
                try
                {
                    if (parent != null)
                    {
                        // Registers mi with every dependency found in the formula body, so a
                        // change to any of them calls the OnCalc method mi names.
                        parent.RegisterDependents(lambda.Body, mi, highPriority, false);
                        // When the parent sits in a thread-safe collection, mi is also tied to the
                        // property holding that parent.
                        if (parent.ParentElement is IThreadSafeCollection)
                        {
                            parent.RegisterDependent(parent.ParentElement.ParentProperty, mi, highPriority, false);
                        }
                    }
                    // A registration or compile failure is swallowed, and the caller gets null,
                    // which the OnCalc methods treat as no formula.
                    return lambda.Compile();
                }
                catch (Exception x)
                {
                    parseError = x;
                }
            }
            return null;
        }

        //-------------------------------------------------------------//
        private LambdaExpression GetExpression(object context, Type prop, string formula)
        {
            // Cache lookups match the context by reference, so a hit requires the same object, the
            // same result type and the exact same formula text.
            if (UseDictionary)
            {
                if (expressionDictionary.Contains(context, prop, formula))
                {
                    return expressionDictionary.GetItem(context, prop, formula).Expression;
                }
                else
                {
                    // Parsed lambdas are added to the static cache, and nothing in this class
                    // removes them.
                    var lambda = DynamicExpression.ParseLambda(context, prop, formula);
                    if (lambda == null) return null;
                    expressionDictionary.Add(new ExpressionDictionaryItem(context, prop, formula, lambda));
                    return lambda;
                }
            }
            else
            {
                return DynamicExpression.ParseLambda(context, prop, formula);
            }
        }

        /// <summary>
        /// One cached parse: the context object, expected result type and formula text that
        /// produced Expression.
        /// </summary>
        private class ExpressionDictionaryItem
        {
            public ExpressionDictionaryItem(object context, Type type, string formula, LambdaExpression expression)
            {
                this.Context = context;
                this.Type = type;
                this.Formula = formula;
                this.Expression = expression;
            }

            public object Context
            {
                get;
                set;
            }

            public Type Type
            {
                get;
                set;
            }

            public string Formula
            {
                get;
                set;
            }

            public LambdaExpression Expression
            {
                get;
                set;
            }
        }

        /// <summary>
        /// A plain list searched linearly, so each lookup costs time in proportion to the number of
        /// formulas parsed so far.
        /// </summary>
        private class ExpressionDictionary : List<ExpressionDictionaryItem>
        {
            public ExpressionDictionary() : base()
            {
            }

            public bool Contains(object context, Type type, string formula)
            {
                return this.GetItem(context, type, formula) != null;
            }

            public ExpressionDictionaryItem GetItem(object context, Type type, string formula)
            {
                foreach (var item in this)
                {
                    // Context is compared by reference and Type by identity; Formula is compared
                    // as a string value.
                    if (item.Context == context && item.Type == type && item.Formula == formula)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Shared by all answers. UseDictionary is private and nothing in this class sets it to
        /// false.
        /// </summary>
        private static ExpressionDictionary expressionDictionary = new ExpressionDictionary();
        private static Boolean UseDictionary = true;

        //-------------------------------------------------------------//
        protected static string ParseValidation(string validationFormula, string format)
        {
            // Example: "=CheckRange(Value,1,10)" splits on commas into "=CheckRange(Value", "1"
            // and "10)". This gives min "1" and max "10 ", and with no format the result is
            // "Expected value between 1 and 10".
            if (!String.IsNullOrEmpty(validationFormula) && validationFormula.Contains("CheckRange"))
            {
                var elements = validationFormula.Split(',');
                if (elements.Length > 2)
                {
                    var minStr = (elements[1].Replace(',', ' ').Replace(')', ' '));
                    var maxStr = (elements[2].Replace(',', ' ').Replace(')', ' '));
                    // Numeric parsing happens only when format is empty. With a format set, the
                    // raw strings are inserted, trailing space included.
                    if (String.IsNullOrEmpty(format))
                    {
                        double min = 0, max = 0;
                        if (Double.TryParse(minStr, out min) && Double.TryParse(maxStr, out max))
                        {
                            return string.Format("Expected value between {0} and {1}", min.ToString(format), max.ToString(format));
                        }
                    }

                    return string.Format("Expected value between {0} and {1}", minStr, maxStr);
                }
                // CheckRange with fewer than three comma-separated parts gives a generic range
                // message.
                return string.Format("Value falls outside the expected range");
            }
            // Other formulas are echoed without their first character, the "=" of a compiled
            // formula.
            return "Validation check failed: " + validationFormula.Substring(1);
        }

        //-------------------------------------------------------------//
        public override int GetUniqueIdentifier()
        {
            // Adds the question's text to the base id before hashing, so answers of different
            // questions with the same base id get different identifiers.
            return String.Format("{0}.{1}", base.GetUniqueIdentifier(), (__Question != null ? __Question.ToString() : "")).GetHashCode();
        }

        //-------------------------------------------------------------//
        private void TrackPropertyChanges(Object newValue, int propID)
        {
            // q is fixed at 0, so the test passes for every propID. A change is logged only when
            // the values differ both as formatted text and by isEquivalentTo.
            int q = 0;
            if (q == 0 || propID == q)
            {
                string propertyName = Enum.GetName(typeof(DataLinkEnum.Questions), propID);
                object oldVal = GetAnswer();
                if (String.Format("{0}", newValue) != String.Format("{0}", oldVal) && !newValue.isEquivalentTo(oldVal))
                {
                    HelperFuncs.Writeline(String.Format("Property {0} changed from {1} to {2}", propertyName, oldVal, newValue));
                }
            }
        }
        //-------------------------------------------------------------//
        protected void Debug(Object newValue, int propID)
        {
        }
        //-------------------------------------------------------------//
        public QueueNode QueueNode_OnCalcValidation
        {
            get;
            set;
        }
        public QueueNode QueueNode_OnCalcFormat
        {
            get;
            set;
        }
        public QueueNode QueueNode_OnCalcIsReadOnly
        {
            get;
            set;
        }
        public QueueNode QueueNode_OnCalcIsCompulsory
        {
            get;
            set;
        }
        public QueueNode QueueNode_OnCalcIsVisible
        {
            get;
            set;
        }
        public QueueNode QueueNode_OnCalcFormula
        {
            get;
            set;
        }
        //-------------------------------------------------------------//
        public override bool saxDeserialiseAttribute(string name, string value)
        {
            // Sanitise runs on every incoming value before the base class gets the first chance to
            // consume the attribute.
            value = DRABETRO.BL.Core.HelperFuncs.Sanitise(value, false);
            
            if (base.saxDeserialiseAttribute(name,value))
            {
                return true;
            }

            if (name == "DefaultValue")
            {
                this.SetDefaultAnswer(value);
                return true;    
            }
            if (name == "Formula")
            {
                // Assigning Formula.Value gives the handlers wired in the constructor the chance
                // to register and evaluate the formula during loading.
                this.Formula.Value = value;
                return true;
            }
            if (name == "Comments")
            {
                this.Comments.Value = value;
                return true;
            }
               
            // Error and Warning restore both the flag and its text. The flag change is reported to
            // the parent's validation lists through the constructor's handlers.
            if (name == "Error")
            {
                this.HasErrors.Value = true;
                this.ValidationText.Value = value;
                return true;
            }

            if (name == "Warning")
            {
                this.HasWarnings.Value = true;
                this.ValidationText.Value = value;
                return true;
            }
            if (name == "Validation")
            {
                this.ValidationAnswer.Value = value;
                return true;
            }

            // Attributes that Serialize writes but this method does not restore are recognised and
            // silently left unconsumed. Any other name is logged before returning false.
            if (name == "HasBenchmark" || name == "BenchmarkWarning" || name == "BenchmarkError" || name == "BenchmarkName" || name == "BenchmarkStatus" || name == "BenchmarkSequence" || name == "BenchmarkType" || name== "__id__" || name=="IsInput" || name=="iscustom" || name == "Value" || name=="BenchmarkFormat")
            {
                return false;
            }
            HelperFuncs.Writeline(string.Format("'{0}' attribute with value '{1}' is ignored for '{2}'.", name, value, this));
            return false;
          
        }
    }
}
