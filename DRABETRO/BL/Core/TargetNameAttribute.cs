/*
 * A class-level attribute that holds one string, set by its constructor and read-only from
 * outside.
 */
namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Each class takes at most one, and subclasses do not inherit it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class TargetNameAttribute : System.Attribute
    {
        public TargetNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
