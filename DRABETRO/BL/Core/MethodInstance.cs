using System.Reflection;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A calculation method, and the object it runs on (null: the calculator that holds the dependency).
    /// </summary>
    public class MethodInstance
    {
        public MethodInfo method;
        public object instance;
        public bool HighPriority;

        /// <summary>
        /// Equal only when the methods are equal and the instances are the very same object, so two
        /// calculators holding equal values stay separate keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            MethodInstance other = obj as MethodInstance;
            return other != null && Equals(method, other.method) && ReferenceEquals(instance, other.instance);
        }

        public override int GetHashCode()
        {
            // RuntimeHelpers.GetHashCode hashes by identity, matching the reference test in
            // Equals. HighPriority takes no part in either.
            return (method == null ? 0 : method.GetHashCode()) ^ (instance == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(instance));
        }
    }
}
