/*
 * Wraps one typed answer value in a Bindable<T> and passes each change of it on to linked answers.
 * AnswerSummary<T> creates its Value with dependent recalculation turned on and subscribes to that
 * value's PropertyChanged. Bindable<T> queues its events, so answers in ListOfAnswers get the new
 * value only when the shared event queue is drained, not during the assignment itself. Reads and
 * writes go through SetValue, SetAnswer and GetValue, and Dispose and UnRegisterChanges detach the
 * subscription.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace DRABETRO.BL.Core
{
	public class AnswerSummaryBase : AnswerBase
	{
		/// <summary>
		/// Each change of this summary's value is pushed to these entries; entries that are not
		/// IAnswerSummaryBase are skipped.
		/// </summary>
		public IList<ICalculatorBase> ListOfAnswers = new ThreadSafeLinkedList<ICalculatorBase>();

		public AnswerSummaryBase(ICalculator parent, PropertyInfo parentProperty, int propID)
			: base(parent, parentProperty, propID)
		{
		}
	}

	public class AnswerSummary<T> : AnswerSummaryBase
	{
		public static AnswerSummary<T> Create(ICalculator parent, PropertyInfo parentProperty,  int propID)
		{
			return new AnswerSummary<T>(parent, parentProperty, propID);
		}
		public Bindable<T> DefaultValue { get; set; }

		public AnswerSummary(ICalculator parent, PropertyInfo parentProperty, int propID)
			: base(parent, parentProperty, propID)
		{
			// Passing true makes each change of Value ask the parent to recalculate the dependents
			// of propID, as long as propID is not negative.
			Value = new Bindable<T>(parent, propID, true);
			Value.PropertyChanged += new PropertyChangedEventHandler(Value_PropertyChanged);
		}
		public void UnRegisterChanges()
		{
			Value.PropertyChanged -= Value_PropertyChanged;
		}

		public override void Clear()
		{
			Formula.Value = null;
			SetValue(default(T));
		}
		public override void Dispose()
		{

			if (Value != null) Value.Dispose();
			if (DefaultValue != null) DefaultValue.Dispose();

			Value.PropertyChanged -= Value_PropertyChanged;
			base.Dispose();
		}

		public override System.Type GetGenericType()
		{
			return typeof(T);
		}
		public void TriggerUpdates()
		{
			Value.TriggerUpdates();
		}

		public override void ApplyDefaultValue()
		{
			if (IgnoreDefault || DefaultValue!=null )
				SetValue(DefaultValue.Value);
		}

		/// <summary>
		/// Reads the property that pi names on this answer. If it is null, a new Bindable&lt;T&gt;
		/// is stored there first; its propID is int.MinValue, so its changes never trigger
		/// dependent recalculation. A value that is not IParseable gives null.
		/// </summary>
		public override IParseable GetBindable(PropertyInfo pi)
		{
			var val = pi.GetValue(this, null);
			if (val == null)
			{
				val = new Bindable<T>(ParentElement, int.MinValue );
				pi.SetValue(this, val, null);
			}
			if (val is IParseable)
				return val as IParseable;
			else 
				return null;
		}
		public Bindable<T> Value { get; set; }


		/// <summary>
		/// With no format, or one starting with "=", dates come back as dd/MM/yyyy text and other
		/// values come back raw. Any other format is wrapped as a composite item, so "N2" becomes
		/// "{0:N2}". A failure while formatting returns the raw default value.
		/// </summary>
		internal override object GetFormattedDefaultValue()
		{
			T val = DefaultValue.Value;
			try
			{
				string myFormat = this.Format.Value;
				if (string.IsNullOrEmpty(myFormat) || myFormat.StartsWith("="))
				{
					System.Type t = typeof(T);

					if (t == typeof(System.DateTime) || t == typeof(System.DateTime?))
					{
						System.DateTime theValue = (System.DateTime)(object)(val);
						return theValue.ToString("dd/MM/yyyy");
					}
					else
						return val;
				}
				else
					return string.Format(string.Format("{{0:{0}}}", myFormat), val);
			}
			catch (System.Exception) { }
			return val;
		}

		public void SetValue(T value)
		{
			this.SetValue(value, true);
		}
		/// <summary>
		/// With notify false the value goes straight into the backing field, skipping change
		/// events, outgoing bindings, dependent recalculation and the extra change action.
		/// </summary>
		public void SetValue(T value, bool notify)
		{
			if (notify)
				this.Value.Value = value;
			else
				this.Value.InternalValue = value;
		}
		public T GetValue()
		{
			return Value.Value;
		}

		public override void Touch()
		{
			Value.TriggerUpdates();
		}

		/// <summary>
		/// A value that is exactly a T is assigned directly; anything else, strings included, goes
		/// through Bindable&lt;T&gt;.Parse, and its false result is ignored here.
		/// </summary>
		override public void SetAnswer(object value)
		{
			if (value is T)
				Value.Value = (T)value;
			else
				Value.Parse(value);
		}

		override public object GetAnswer()
		{
			return GetValue();
		}

		/// <summary>
		/// Compares current values, not identities; a null value on this side gives false, so two
		/// empty answers are never equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			try
			{
				AnswerSummary<T> answer = obj as AnswerSummary<T>;
				if (answer == (AnswerSummary<T>)null)
					return false;

				if (GetValue() == null)
					return false;

				return GetValue().Equals(answer.GetValue());
			}
			catch (System.Exception e) { HelperFuncs.Writeline(e); }
			return false;
		}
		public override int GetHashCode()
		{
			return this.__ID__.GetHashCode();
		}
		public override string ToString()
		{
			return string.Format("{0}", Value.Value);
		}

		/// <summary>
		/// Runs when the queued PropertyChanged event is drained, not at the moment Value is
		/// assigned.
		/// </summary>
		void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			foreach (ICalculatorBase calculatorBase in ListOfAnswers)
				if (calculatorBase is IAnswerSummaryBase)
					(calculatorBase as IAnswerSummaryBase).SetAnswer(Value.Value);
		}
	}
}
