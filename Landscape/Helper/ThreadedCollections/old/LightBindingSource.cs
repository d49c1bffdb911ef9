using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using LandscapeHelper;

namespace Landscape.Helper.ThreadedCollections.old
{
	/// <summary>
	/// Base of the bindable objects: a property setter calls OnChange(id, value) with the ID of its
	/// [PropID]; this raises PropertyChanged under the property's name, runs the methods marked
	/// [DependsOn(id)] and tells the objects that hold this one (its parent collection, the objects
	/// that keep it in a property) so that their [DependsOn(id)] methods run too.
	/// </summary>
	public class LightBindingSource : ILightBindingSource, IDisposable
	{
		/// <summary>
		/// Per-type caches, filled on first use under their own lock, so reflection runs once per
		/// type.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<int, string>> _propertyNames = new Dictionary<Type, Dictionary<int, string>>();
		private static readonly Dictionary<Type, Dictionary<int, List<MethodInfo>>> _dependents = new Dictionary<Type, Dictionary<int, List<MethodInfo>>>();
		/// <summary>
		/// Shared by all instances on all threads, hence the Interlocked calls.
		/// </summary>
		private static int _calculationsRemaining;
		private static int _notificationsRemaining;
		private static Dispatcher _dispatcher;
		private static Landscape.Helper.Tracer _tracer;

		private readonly List<WeakReference> _holders = new List<WeakReference>();
		private readonly Dictionary<int, LightBindingSource> _held = new Dictionary<int, LightBindingSource>();

		public LightBindingSource()
		{
			// FromThread gives null on a thread without a dispatcher, so a later instance made on
			// the UI thread can still fill this.
			if (_dispatcher == null)
				_dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The collection this object was added to.
		/// </summary>
		public ILightBindingSource ParentElement { get; set; }

		/// <summary>
		/// True while [DependsOn] methods run.
		/// </summary>
		public static bool _IsCalculating
		{
			get { return _calculationsRemaining > 0; }
		}

		/// <summary>
		/// The [DependsOn] methods that changes have started and that have not ended yet.
		/// </summary>
		public static int CalculationsRemaining
		{
			get { return _calculationsRemaining; }
		}

		/// <summary>
		/// The PropertyChanged notifications that have started and not ended yet.
		/// </summary>
		public static int NotificationsRemaining
		{
			get { return _notificationsRemaining; }
		}

		/// <summary>
		/// The dispatcher of the (UI) thread on which the first bindable object was made.
		/// </summary>
		public static Dispatcher Dispatcher
		{
			// CurrentDispatcher creates a dispatcher for the calling thread if that thread has
			// none.
			get { return _dispatcher ?? Dispatcher.CurrentDispatcher; }
		}

		public static Landscape.Helper.Tracer Tracer
		{
			get
			{
				if (_tracer == null)
					Interlocked.CompareExchange(ref _tracer, new Landscape.Helper.Tracer(null, (int)Landscape.Helper.Tracer.Props.MySelf), null);
				return _tracer;
			}
		}

		/// <summary>
		/// Lets go of the objects this one reports to and of those that listen to it.
		/// </summary>
		public virtual void Dispose()
		{
			// Only unlinks: the held objects are not disposed.
			ParentElement = null;
			lock (_holders)
				_holders.Clear();
			LightBindingSource[] held;
			lock (_held)
			{
				// Snapshots under the lock and unlinks outside it, so this object's _held lock is
				// not held while a child's _holders lock is taken.
				held = _held.Values.ToArray();
				_held.Clear();
			}
			foreach (LightBindingSource value in held)
				value.RemoveHolder(this);
			PropertyChanged = null;
		}

		protected void OnChange(int propID, object value)
		{
			// A value that is not bindable empties the slot, releasing whatever the property held
			// before.
			Hold(propID, value as LightBindingSource);

			string name;
			// An ID with no [PropID] property raises no PropertyChanged, but the dependents and
			// holders below still run.
			if (PropertyNames(GetType()).TryGetValue(propID, out name))
				RaisePropertyChanged(name);

			RunDependents(propID);

			// Holders run their own [DependsOn(propID)] methods.
			foreach (ILightBindingSource holder in Holders())
				holder.OnChildChange(this, propID, value);
		}

		/// <summary>
		/// A change of sender's property propID: this object's own change, or that of one of its children.
		/// </summary>
		protected void OnChange(ILightBindingSource sender, int propID, object value)
		{
			if (sender == null || sender == this)
				OnChange(propID, value);
			else
				OnChildChange(sender, propID, value);
		}

		/// <summary>
		/// Goes no further up, so a holder's holders hear nothing unless an override passes the
		/// change on.
		/// </summary>
		public virtual void OnChildChange(ILightBindingSource child, int propID, object value)
		{
			RunDependents(propID);
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler == null)
				return;
			// Counted only while a handler exists, so the counter covers running handlers, nested
			// ones included.
			Interlocked.Increment(ref _notificationsRemaining);
			try
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
			finally
			{
				Interlocked.Decrement(ref _notificationsRemaining);
			}
		}

		private void RunDependents(int propID)
		{
			List<MethodInfo> methods;
			if (!Dependents(GetType()).TryGetValue(propID, out methods))
				return;
			foreach (MethodInfo method in methods)
			{
				Interlocked.Increment(ref _calculationsRemaining);
				try
				{
					method.Invoke(this, null);
				}
				catch (TargetInvocationException ex) when (ex.InnerException != null)
				{
					// Rethrows the method's own exception with its stack. The remaining methods
					// and the holders in OnChange are then skipped.
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
				finally
				{
					Interlocked.Decrement(ref _calculationsRemaining);
				}
			}
		}

		/// <summary>
		/// The object now in property propID reports its changes to this one, the one it replaces no more.
		/// A collection is left out: it reports to the parent it was made with.
		/// </summary>
		private void Hold(int propID, LightBindingSource value)
		{
			// A collection reports through ParentElement instead, and an object is never listed as
			// its own holder.
			if (value is System.Collections.IList || value == this)
				value = null;
			LightBindingSource old;
			lock (_held)
			{
				_held.TryGetValue(propID, out old);
				if (value == null)
					_held.Remove(propID);
				else
					_held[propID] = value;
			}
			// Setting the same object again keeps the link, and AddHolder adds no second entry.
			if (old != null && old != value)
				old.RemoveHolder(this);
			if (value != null)
				value.AddHolder(this);
		}

		private void AddHolder(ILightBindingSource holder)
		{
			lock (_holders)
			{
				// Weak references, so a child never keeps its holders alive. Dead entries are
				// pruned on each add.
				_holders.RemoveAll(w => !w.IsAlive);
				if (!_holders.Any(w => w.Target == holder))
					_holders.Add(new WeakReference(holder));
			}
		}

		private void RemoveHolder(ILightBindingSource holder)
		{
			lock (_holders)
				_holders.RemoveAll(w => !w.IsAlive || w.Target == holder);
		}

		private List<ILightBindingSource> Holders()
		{
			// Built as a copy so the callbacks run outside the lock. The parent comes first, and a
			// holder that is also the parent is called once.
			List<ILightBindingSource> holders = new List<ILightBindingSource>();
			ILightBindingSource parent = ParentElement;
			if (parent != null)
				holders.Add(parent);
			lock (_holders)
			{
				foreach (WeakReference w in _holders)
				{
					ILightBindingSource holder = w.Target as ILightBindingSource;
					if (holder != null && !holders.Contains(holder))
						holders.Add(holder);
				}
			}
			return holders;
		}

		private static Dictionary<int, string> PropertyNames(Type type)
		{
			lock (_propertyNames)
			{
				Dictionary<int, string> names;
				if (!_propertyNames.TryGetValue(type, out names))
				{
					names = new Dictionary<int, string>();
					// Non-public properties count too.
					foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						PropIDAttribute id = (PropIDAttribute)Attribute.GetCustomAttribute(property, typeof(PropIDAttribute), true);
						// the most derived declaration wins (GetProperties lists it first)
						if (id != null && !names.ContainsKey(id.ID))
							names.Add(id.ID, property.Name);
					}
					_propertyNames.Add(type, names);
				}
				return names;
			}
		}

		private static Dictionary<int, List<MethodInfo>> Dependents(Type type)
		{
			lock (_dependents)
			{
				Dictionary<int, List<MethodInfo>> dependents;
				if (!_dependents.TryGetValue(type, out dependents))
				{
					dependents = new Dictionary<int, List<MethodInfo>>();
					HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
					// Walks up from the most derived type, so an override is met before the base
					// method it replaces.
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					{
						foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							// Only parameterless instance methods can be dependents. A marked
							// method with parameters is skipped silently.
							if (method.GetParameters().Length != 0)
								continue;
							MethodInfo baseDefinition = method.GetBaseDefinition();
							if (!seen.Add(baseDefinition))
								continue; // overridden further down: run once, as the override
							// With inherit true, an override also carries the [DependsOn] of the
							// method it overrides.
							foreach (DependsOnAttribute dependsOn in Attribute.GetCustomAttributes(method, typeof(DependsOnAttribute), true))
							{
								foreach (int id in dependsOn.IDs)
								{
									List<MethodInfo> methods;
									if (!dependents.TryGetValue(id, out methods))
										dependents.Add(id, methods = new List<MethodInfo>());
									if (!methods.Contains(method))
										methods.Add(method);
								}
							}
						}
					}
					_dependents.Add(type, dependents);
				}
				return dependents;
			}
		}
	}
}
