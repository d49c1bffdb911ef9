using System;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Used by CalculatorProperty to define the property's numeric ID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class PropIDAttribute : Attribute
    {
        readonly int _id;

        /// <summary>
        /// The ID is fixed at construction; nothing here checks that IDs are unique.
        /// </summary>
        public PropIDAttribute(int id)
        {
            _id = id;
        }

        public int ID
        {
            get { return _id; }
        }
    }
}
