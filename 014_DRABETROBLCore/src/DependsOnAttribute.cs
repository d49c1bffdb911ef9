using System;

namespace DRABETRO.BL.Core
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class DependsOnAttribute : Attribute
    {
        readonly int _property;
        readonly int _collection;

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that will 
        /// be triggered when the specified property changes.
        /// </summary>
        /// <param name="propertyID">Property ID reference.</param>
        public DependsOnAttribute(int propertyID)
        {
            _property = propertyID;
        }

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that is watching
        /// the Property ID referenced within a specific collection.
        /// </summary>
        /// <param name="collectionID">Calculator ID of collection.</param>
        /// <param name="propertyID">Property ID of Property watched.</param>
        public DependsOnAttribute(int collectionID, int propertyID)
        {
            _collection = collectionID;
            _property = propertyID;
        }

        public int PropertyID { get { return _property; } }
        public int CollectionID { get { return _collection; } }
    }
}
