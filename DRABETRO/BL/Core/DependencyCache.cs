using System.Collections.Generic;
using System.Reflection;

namespace DRABETRO.BL.Core
{
	/// <summary>
	/// Dependencies and Affects are keyed by DependencyHelper, which compares paths by value, so
	/// two equal paths share one list of methods.
	/// </summary>
	public class DependencyCache
	{
		public IDictionary<int, PropertyInfo> Properties = new Dictionary<int, PropertyInfo>();
		public IDictionary<DependencyHelper, IThreadSafeLinkedList<MethodInstance>> Dependencies = new Dictionary<DependencyHelper, IThreadSafeLinkedList<MethodInstance>>();
		public IDictionary<DependencyHelper, IThreadSafeLinkedList<MethodInstance>> Affects = new Dictionary<DependencyHelper, IThreadSafeLinkedList<MethodInstance>>();
		public IThreadSafeLinkedList<MethodInstance> Calculations = new ThreadSafeLinkedList<MethodInstance>();
		// the dependencies on a property of the root calculator (its PropID path, or its names): a unit's on its appraisal
		public IList<KeyValuePair<MethodInfo, object>> OnRoot = new List<KeyValuePair<MethodInfo, object>>();
	}

}
