/*
 * Provides observable values that calculators bind to. BindableBase keeps duplicate-free handler
 * lists for PropertyChanged and PropertyChanging, plus static routines that drain a shared event
 * queue. Bindable<T> holds one value; on a real change it queues its events in
 * BindableHelper.eventsQueue instead of calling handlers, pushes the value through its outgoing
 * bindings, and asks its parent calculator to recalculate dependents of its property ID. Unless
 * JobPool.Disable is set, a background job started by the first Bindable<T> type to initialise
 * drains that queue on CalculatorBase.Dispatcher; ProcessEventsNow drains it on the calling
 * thread.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System;
using System.Windows;
using System.Windows.Threading;

namespace DRABETRO.BL.Core
{
	public class BindableBase
	{
		public static bool IsLoggingChanges = false;
		/// <summary>
		/// When set, Parse converts text and numbers with the invariant culture instead of the
		/// current one.
		/// </summary>
		public static bool UseInvariantCulture = false;

		/// <summary>
		/// Stays null while nothing is subscribed, so a null check means there are no handlers.
		/// </summary>
		internal List<System.ComponentModel.PropertyChangedEventHandler> delegates;
		internal List<System.ComponentModel.PropertyChangingEventHandler> delegatesChanging;

		/// <summary>
		/// Adding a delegate that is already listed is ignored, so subscribing twice gives one call
		/// per event. Removing the last one sets the list back to null.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				if (delegates == null)
				{
					delegates = new List<System.ComponentModel.PropertyChangedEventHandler>();
				}

				if (!delegates.Contains(value))
				{
					delegates.Add(value);
				}
			}
			remove
			{
				if (delegates != null)
				{
					delegates.Remove(value);
					if (delegates.Count == 0)
					{
						delegates = null;
					}
				}
			}
		}
		/// <summary>
		/// Drops every changed and changing handler at once; events already queued for them stay in
		/// the shared queue.
		/// </summary>
		public virtual void RemoveAllEvents()
		{
			if (this.delegates != null)
			{
				this.delegates.Clear();
				this.delegates = null;
			}

			if (this.delegatesChanging != null)
			{
				this.delegatesChanging.Clear();
				this.delegatesChanging = null;
			}
		}
		public event PropertyChangingEventHandler PropertyChanging
		{
			add
			{
				if (delegatesChanging == null)
				{
					delegatesChanging = new List<System.ComponentModel.PropertyChangingEventHandler>();
				}
				if (!delegatesChanging.Contains(value))
				{
					delegatesChanging.Add(value);
				}
			}
			remove
			{
				if (delegatesChanging != null)
				{
					delegatesChanging.Remove(value);
					if (delegatesChanging.Count == 0)
					{
						delegatesChanging = null;
					}
				}
			}
		}

		public BindableBase()
		{

		}

		/// <summary>
		/// Leaves everything queued while a global update is running, so those events wait for a
		/// later drain. Otherwise it pops until the queue is empty, which includes items added
		/// while draining.
		/// </summary>
		protected static void ProcessEvents(ThreadSafeLinkedList<EventQueueArgs> events)
		{
			if (CalculatorBase.InGlobalUpdate)
				return;

			while (events.Count > 0)
			{
				ProcessEvent(events.Pop());
			}
		}

		/// <summary>
		/// The base class has no value to reset; Bindable&lt;T&gt; overrides this.
		/// </summary>
		public virtual void Clear()
		{
			throw new NotImplementedException();
		}

		public static void ProcessEventsNow()
		{
			ProcessEvents(BindableHelper.eventsQueue as ThreadSafeLinkedList<EventQueueArgs>);
		}

		/// <summary>
		/// Picks the handler type from the kind of event args. Any exception, including one thrown
		/// by a handler, is logged and swallowed so the rest of the queue still drains.
		/// </summary>
		protected static void ProcessEvent(EventQueueArgs item)
		{
			try
			{
				if (item != null)
				{
					if (item.args is PropertyChangedEventArgs)
						(item.eh as PropertyChangedEventHandler).Invoke(item.obj,
							item.args as PropertyChangedEventArgs);

					else if (item.args is PropertyChangingEventArgs)
						(item.eh as PropertyChangingEventHandler).Invoke(item.obj,
							item.args as PropertyChangingEventArgs);
					else
						throw new NotImplementedException();
				}
			}
			catch (Exception ex)
			{
				HelperFuncs.Writeline(ex);
			}
		}

		/// <summary>
		/// Background-job entry point. It polls the dispatcher thread up to ten times, 100 ms
		/// apart, while that thread is blocked. After the tenth sleep i reaches 0 and this round is
		/// abandoned without changing NextInterval. Otherwise the drain runs synchronously on the
		/// dispatcher thread.
		/// </summary>
		protected static void ProcessEvents(JobPool.JobArguments e)
		{
			// Give time for Display thread to be released! - time out after 10 seconds!
			const int maxWaitTime = 1000;
			const int dispatcherTimeout = 10;
			const int slice = 100;
			const int interval = 1000;

			var displayThreadState = CalculatorBase.Dispatcher.Thread.ThreadState;
			var waiting = false;

			int i;
			for (i = maxWaitTime; i > 0 && displayThreadState == ThreadState.WaitSleepJoin; i -= slice, displayThreadState = CalculatorBase.Dispatcher.Thread.ThreadState)
			{
				if (!waiting)
				{
					HelperFuncs.Writeline("Waiting for thread to become available");
					waiting = true;
				}
				Thread.Sleep(slice);
			}
			if (i <= 0)
			{
				HelperFuncs.Writeline(string.Format("Raise Event aborted: {0}", "ProcessEvents"));
				return;
			}
			else
			{
				try
				{
					if (waiting)
					{
						HelperFuncs.Writeline("Thread ready");
					}

					CalculatorBase.Dispatcher.Invoke(
						new Action(
							() =>
							{
								ProcessEvents(BindableHelper.eventsQueue as ThreadSafeLinkedList<EventQueueArgs>);
							}),
						new TimeSpan(0, 0, dispatcherTimeout));
				}
				catch (Exception ex)
				{
					HelperFuncs.Writeline(ex);
				}
			}
			// Asks the job pool to call again after 1000; only reached when the round was not
			// abandoned.
			e.NextInterval = interval;
		}
	}

	[DefaultEvent("PropertyChanged")]
	public class Bindable<T> : BindableBase, IBindable<T>, IDisposable, IParseable, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging
	{
		/// <summary>
		/// When false, OnChange queues no PropertyChanged event but still runs bindings and
		/// recalculation.
		/// </summary>
		public bool ForwardValueChangedStack = true;
		/// <summary>
		/// Runs after each accepted assignment through Value, but not through InternalValue,
		/// TriggerUpdates or RaiseChangedEvent.
		/// </summary>
		private System.Action extraWorkOnChange { get; set; }
		public void SetExtraWorkOnChange(System.Action action)
		{
			extraWorkOnChange = action;
		}

		/// <summary>
		/// Setters created by bind; each gets the new value in OnChange. Created lazily under a
		/// lock.
		/// </summary>
		private List<SetterOfObject<T>> __outgoingBindings;
		private T __value;
		/// <summary>
		/// Only the three-argument constructor sets this, so values built with the other
		/// constructor never ask the parent to recalculate.
		/// </summary>
		protected bool shouldRecalcDependents;
		public Bindable(ICalculator parent, int propID, bool notifyDependents)
		{
			this.__Parent = parent;
			this.__PropID = propID;
			this.shouldRecalcDependents = notifyDependents;
		}
		/// <summary>
		/// The default propID of int.MinValue fails the non-negative check in OnChange, so no
		/// dependent recalculation happens.
		/// </summary>
		public Bindable(ICalculator parent, int propID = int.MinValue)
		{
			this.__Parent = parent;
			this.__PropID = propID;
		}

		[Newtonsoft.Json.JsonIgnore, System.Xml.Serialization.XmlIgnore]
		private ICalculator __Parent { get; set; }
		[Newtonsoft.Json.JsonIgnore, System.Xml.Serialization.XmlIgnore]
		private int __PropID { get; set; }

		public virtual T Value
		{
			get
			{
				return __value;
			}
			set
			{
				// Null to null and equivalent values are treated as no change. Null to non-null
				// always counts as a change. The changing event is queued before the store and the
				// changed processing runs after it.
				if (this.__value == null && value == null)
					return;

				if (this.__value != null && HelperFuncs.isEquivalentTo(this.__value, value))
					return;

				OnChanging(__value, value);
				__value = value;
				OnChange(value);

				if (extraWorkOnChange != null)
				{
					extraWorkOnChange();
				}
			}
		}

		/// <summary>
		/// Raw access to the field: no events, bindings, recalculation or extra work.
		/// </summary>
		internal virtual T InternalValue
		{
			get
			{
				return __value;
			}
			set
			{
				__value = value;
			}
		}

		/// <summary>
		/// One shared args instance is reused for every changing event of this closed type.
		/// </summary>
		static System.ComponentModel.PropertyChangingEventArgs _ValueChangingArgs = new System.ComponentModel.PropertyChangingEventArgs("Value");

		public static implicit operator T(Bindable<T> source) { return source.Value; }
		public bool Parse(object source)
		{
			try
			{
				// Calculator types, and types whose full name starts with "Landscape", are refused
				// with false.
				if (typeof(ICalculator).IsAssignableFrom(typeof(T)) || typeof(T).FullName.StartsWith("Landscape"))
					return false;
				// Formatting a null source gives an empty string, so the text checks below treat
				// null as empty.
				string sourceString = string.Format("{0}", source);

				System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
				if (converter == (System.ComponentModel.TypeConverter)null)
					return false;

				// For bool, "1" becomes true, while "0" or empty text becomes false.
				if (typeof(T) == typeof(bool))
				{
					if (sourceString == "1") source = sourceString = "true";
					else if (sourceString == "0" || string.IsNullOrEmpty(sourceString)) source = sourceString = "false";
				}

				if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
				{
					// Truncates at the first dot with no rounding: "12.7" becomes "12".
					if (sourceString.Contains('.'))
						source = sourceString = sourceString.Substring(0, sourceString.IndexOf('.'));
				}

				if (typeof(T) == typeof(decimal) || typeof(T) == typeof(double) || typeof(T) == typeof(int) || typeof(T) == typeof(byte) || typeof(T) == typeof(short))
				{
					// Empty text for these numeric types returns true and leaves Value unchanged.
					if (string.IsNullOrEmpty(sourceString))
						return true;
				}

				if (typeof(T) == typeof(System.DateTime) || typeof(T) == typeof(System.DateTime?))
				{
					System.DateTime parsedDateTime = System.DateTime.MinValue;
					// Tries a general invariant parse first and then the exact day-first pattern.
					// If both fail, the code falls through to the converter below.
					if (System.DateTime.TryParse(sourceString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDateTime)
						|| System.DateTime.TryParseExact(sourceString, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDateTime))
					{
						Value = (T)(object)parsedDateTime;
						return true;
					}
				}

				// A double source for a decimal target goes through Convert.ToDecimal rather than
				// the type converter.
				if (typeof(T) == typeof(decimal) && source.GetType() == typeof(double))
				{
					if (UseInvariantCulture)
						Value = (T)(object)Convert.ToDecimal(source, System.Globalization.CultureInfo.InvariantCulture);
					else
						Value = (T)(object)Convert.ToDecimal(source);
				}
				else
				{
					try
					{
						// Uses an invariant string conversion when the flag is set or the
						// converter cannot take the source's own type; otherwise the object is
						// converted directly.
						if (UseInvariantCulture || (source != null && !converter.CanConvertFrom(source.GetType())))
							Value = (T)converter.ConvertFromInvariantString(sourceString);
						else
							Value = (T)converter.ConvertFrom(source);
					}
					catch (Exception)
					{
						// Have to handle manually
						if (source is decimal)
						{
							if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
							{
								if (UseInvariantCulture)
									Value = (T)(object)Convert.ToInt32(source, System.Globalization.CultureInfo.InvariantCulture);
								else
									Value = (T)(object)Convert.ToInt32(source);
							}
							else if (typeof(T) == typeof(byte) || typeof(T) == typeof(byte?))
							{
								if (UseInvariantCulture)
									Value = (T)(object)Convert.ToByte(source, System.Globalization.CultureInfo.InvariantCulture);
								else
									Value = (T)(object)Convert.ToByte(source);
							}
							else if (typeof(T) == typeof(short) || typeof(T) == typeof(short?))
							{
								if (UseInvariantCulture)
									Value = (T)(object)Convert.ToInt16(source, System.Globalization.CultureInfo.InvariantCulture);
								else
									Value = (T)(object)Convert.ToInt16(source);
							}
							else if (typeof(T) == typeof(double) || typeof(T) == typeof(double?))
							{
								if (UseInvariantCulture)
									Value = (T)(object)Convert.ToDouble(source, System.Globalization.CultureInfo.InvariantCulture);
								else
									Value = (T)(object)Convert.ToDouble(source);
							}
							else
							{
								return false;
							}
						}
						else
						{
							// A non-decimal source is parsed as a date. A non-string source, or a
							// T that cannot hold a DateTime, ends in the catch and returns false.
							try
							{
								if (UseInvariantCulture)
									Value = (T)(object)System.DateTime.Parse((string)source, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
								else
									Value = (T)(object)System.DateTime.Parse((string)source, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
							}
							catch (Exception ex)
							{
								HelperFuncs.Writeline(ex);
								return false;
							}
						}
					}
				}
				// True means a value was assigned or an accepted empty input was skipped.
				return true;
			}
			catch (Exception e)
			{
				HelperFuncs.Writeline(e);
				return false;
			}
		}

		/// <summary>
		/// Goes through Value, so clearing a non-default value raises the usual change processing.
		/// </summary>
		public override void Clear()
		{
			Value = default(T);
		}
		/// <summary>
		/// Each closed Bindable&lt;T&gt; type gets its own pool. Only the type whose static
		/// constructor finds no queue starts the background job.
		/// </summary>
		private static JobPool jobPool = JobPool.Disable ? null : new JobPool("Event Processors", 1);

		/// <summary>
		/// Runs once per closed generic type; the first such type creates the shared queue, and
		/// later types reuse it.
		/// </summary>
		static Bindable()
		{
			if (JobPool.Disable)
				return;

			if (BindableHelper.eventsQueue == null)
			{
				BindableHelper.eventsQueue = new EventsQueue();
				int startWaitTime = 10;
				int sleepTime = 250;
				int interval = 1000;
				jobPool?.StartBackgroundJob("Event Processor", startWaitTime, sleepTime, interval, ProcessEvents);
			}
		}

		/// <summary>
		/// Queues one entry per handler instead of invoking it, with this bindable as sender in
		/// both branches. The handler list is copied first so subscriptions that change meanwhile
		/// do not break the loop. An entry the queue already reports as present is skipped, so
		/// repeated changes before a drain collapse into one. Args with an empty property name
		/// queue nothing.
		/// </summary>
		private void RaiseEvent(DRABETRO.BL.Core.IBindable<T> sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (JobPool.Disable)
				return;

			try
			{
				if (this.delegates != null &&
				   this.delegates.Count > 0 &&
				   !string.IsNullOrEmpty(e.PropertyName))
				{
					foreach (System.ComponentModel.PropertyChangedEventHandler handler in this.delegates.ToArray())
					{
						if (handler.Target == this)
						{
							var eventarg = new EventQueueArgs(handler, handler.Target, e);
							if (!BindableHelper.eventsQueue.Contains(eventarg))
								BindableHelper.eventsQueue.AddLast(eventarg);
						}
						if (handler.Target != this)
						{
							var eventarg = new EventQueueArgs(handler, this, e);
							if (!BindableHelper.eventsQueue.Contains(eventarg))
								BindableHelper.eventsQueue.AddLast(eventarg);
						}
					}
				}
			}
			catch (ThreadAbortException ex) { HelperFuncs.Writeline(string.Format("Bindable.RaiseEvent() aborted {0}: {1}", this.GetType(), ex)); }
			catch (Exception ex) { HelperFuncs.Writeline(string.Format("Error in {0}: {1}", this.GetType(), ex)); }
		}

		/// <summary>
		/// Same queuing as the changed version, for PropertyChanging handlers.
		/// </summary>
		private void RaiseEvent(IBindable<T> sender, System.ComponentModel.PropertyChangingEventArgs e)
		{
			if (JobPool.Disable)
				return;

			try
			{
				if (this.delegatesChanging != null &&
				   this.delegatesChanging.Count > 0 &&
				   !string.IsNullOrEmpty(e.PropertyName))
				{
					foreach (System.ComponentModel.PropertyChangingEventHandler handler in this.delegatesChanging.ToArray())
					{
						if (handler.Target == this)
						{
							var eventarg = new EventQueueArgs(handler, handler.Target, e);
							if (!BindableHelper.eventsQueue.Contains(eventarg))
								BindableHelper.eventsQueue.AddLast(eventarg);
						}
						if (handler.Target != this)
						{
							var eventarg = new EventQueueArgs(handler, this, e);
							if (!BindableHelper.eventsQueue.Contains(eventarg))
								BindableHelper.eventsQueue.AddLast(eventarg);
						}
					}
				}
			}
			catch (Exception ex) { HelperFuncs.Writeline(string.Format("Error in {0}: {1}", this.GetType(), ex)); }
		}

		/// <summary>
		/// Registers an outgoing binding to the member in the lambda without copying any value now;
		/// later changes flow one way, out of this bindable.
		/// </summary>
		public T BindOneWay(System.Linq.Expressions.Expression<Func<T>> lambda)
		{
			this.bind(lambda);
			return this.Value;
		}
		/// <summary>
		/// Reads the member's current value into this bindable, which runs the full change
		/// processing, and then keeps the binding.
		/// </summary>
		public T BindOneWayAndGetValue(System.Linq.Expressions.Expression<Func<T>> lambda)
		{
			Value = bind(lambda).Get();
			return Value;
		}
		/// <summary>
		/// Writes this bindable's current value into the member immediately, and then keeps the
		/// binding.
		/// </summary>
		public T BindOneWayAndSetValue(System.Linq.Expressions.Expression<Func<T>> lambda)
		{
			bind(lambda).Set(this.Value);
			return this.Value;
		}

		/// <summary>
		/// Binds each side to the other. A change ping-pongs at most once, because the receiving
		/// side finds an equivalent value and stops. onChangeStack caps any deeper recursion.
		/// </summary>
		public T BindTwoWay(IBindable<T> bound)
		{
			this.bind(() => bound.Value);
			bound.BindOneWay(() => this.Value);
			return this.Value;
		}
		/// <summary>
		/// Same as BindTwoWay, but first copies bound's value here.
		/// </summary>
		public T BindTwoWayAndGetValue(IBindable<T> bound)
		{
			this.Value = bound.Value;
			this.bind(() => bound.Value);
			bound.BindOneWay(() => this.Value);
			return this.Value;
		}
		/// <summary>
		/// Same as BindTwoWay, but first copies this value into bound.
		/// </summary>
		public T BindTwoWayAndSetValue(IBindable<T> bound)
		{
			bound.Value = this.Value;
			this.bind(() => bound.Value);
			bound.BindOneWay(() => this.Value);
			return this.Value;
		}

		/// <summary>
		/// Walks a closure chain to its object: a constant yields its value, and a member access
		/// reads the field or property on the object that the inner expression yields. For () =&gt;
		/// bound.Value, the inner bound access on the closure constant yields the bound object. Any
		/// other expression kind throws NotImplementedException.
		/// </summary>
		private object GetSubject(System.Linq.Expressions.Expression ex)
		{
			if (ex is System.Linq.Expressions.ConstantExpression)
				return ((System.Linq.Expressions.ConstantExpression)ex).Value;
			else if (ex is System.Linq.Expressions.MemberExpression)
			{
				System.Linq.Expressions.MemberExpression member = ex as System.Linq.Expressions.MemberExpression;
				object target = this.GetSubject(member.Expression);

				if (member.Member is FieldInfo)
					return ((FieldInfo)member.Member).GetValue(target);
				else if (member.Member is PropertyInfo)
					return ((PropertyInfo)member.Member).GetValue(target, null);
				else
					throw new NotImplementedException();
			}
			else
				throw new NotImplementedException();
		}
		/// <summary>
		/// The lambda body must be a member access; any other body leaves member null and throws.
		/// The setter is returned so callers can read or write the target at once.
		/// </summary>
		private SetterOfObject<T> bind(System.Linq.Expressions.Expression<Func<T>> lambda)
		{
			System.Linq.Expressions.MemberExpression member = lambda.Body as System.Linq.Expressions.MemberExpression;
			MemberInfo memberinfo = member.Member;
			object target = this.GetSubject(member.Expression);

			if (this.__outgoingBindings == null)
				lock (this)
					if (this.__outgoingBindings == null)
						this.__outgoingBindings = new List<SetterOfObject<T>>();
			SetterOfObject<T> bindingObject = new SetterOfObject<T>(memberinfo, target); 			
			lock (this.__outgoingBindings)
			{
				this.__outgoingBindings.Add(bindingObject);
			}
			return bindingObject;
		}

		/// <summary>
		/// Static for each closed type and shared by all instances and threads; it counts nested
		/// OnChange calls so a binding cycle stops after 100 levels.
		/// </summary>
		private static int onChangeStack = 0, maxChangeStack = 100;

		/// <summary>
		/// Queues nothing while there is no parent or the parent is still instantiating.
		/// </summary>
		protected void OnChanging(T oldValue, T newValue)
		{
			if (__Parent == null || __Parent.IsInstantiating)
				return;

			this.RaiseEvent(this, _ValueChangingArgs);
		}


		private void LogChanges(T oldValue, T newValue)
		{
			HelperFuncs.Writeline(string.Format("{0}.{1} changed from {2} to {3}",
				__Parent, this, oldValue, newValue));
		}

		/// <summary>
		/// Re-runs change processing with the current value even though nothing changed;
		/// RaiseChangedEvent does the same.
		/// </summary>
		public void TriggerUpdates()
		{
			OnChange(Value);
		}

		/// <summary>
		/// The early returns still pass through finally, so the counter is always decremented. The
		/// changed event is queued even without a live parent, but bindings and recalculation need
		/// one. Recalculation also needs a non-negative property ID and shouldRecalcDependents.
		/// </summary>
		protected void OnChange(T newValue)
		{
			try
			{
				Interlocked.Increment(ref onChangeStack);
				if (onChangeStack > maxChangeStack)
					return;

				if (ForwardValueChangedStack)
					this.RaiseEvent(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));

				if (__Parent == null || __Parent.IsInstantiating)
					return;

				if (this.__outgoingBindings != null)
					foreach (SetterOfObject<T> so in this.__outgoingBindings)
						so.Set(newValue);

				if (__Parent != null && __PropID >= 0 && shouldRecalcDependents)
					__Parent.RecalcDependents(__PropID);
			}
			finally
			{
				Interlocked.Decrement(ref onChangeStack);
			}
		}

		public void RaiseChangedEvent()
		{
			OnChange(Value);
		}

		/// <summary>
		/// Disposes each outgoing binding, drops all handlers, and resets the value without events.
		/// Clearing the parent means any later change skips bindings and recalculation.
		/// </summary>
		public virtual void Dispose()
		{
			if (this.__outgoingBindings != null)
			{
				this.__outgoingBindings.ForEach(a=>a.Dispose());
				this.__outgoingBindings.Clear();
				this.__outgoingBindings = null;
			}

			if (delegates != null)
			{
				delegates.Clear();
				delegates = null;
			}

			if (delegatesChanging != null)
			{
				delegatesChanging.Clear();
				delegatesChanging = null;
			}

			__value = default(T);
			this.__Parent = null;
		}
	}

	/// <summary>
	/// A subclass whose Value simply forwards to the base implementation.
	/// </summary>
	public class TestBindable<T> : Bindable<T>
	{
		public TestBindable(ICalculator parent, int propID, bool notifyDependents) : base(parent, propID, notifyDependents)
		{
		}

		public TestBindable(ICalculator parent, int propID) : base(parent, propID)
		{
		}

		public override T Value
		{
			get => base.Value;
			set => base.Value = value;
		}
	}
}
