using System;
using System.Linq;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// AllowMultiple lets one method watch several properties. Each constructor fills only its own
    /// fields, and the rest stay 0 or null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class DependsOnAttribute : Attribute
    {
        readonly int _property;
        readonly int _collection;
        readonly int[] _path;
        readonly int[] _properties;
        readonly string[] _names;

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

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that will be triggered
        /// when any of the specified properties changes.
        /// </summary>
        public DependsOnAttribute(int propertyID1, int propertyID2, int propertyID3, params int[] propertyIDs)
        {
            // Three ids are required so that two ids always mean collection and property. For
            // example, (1, 2, 3, 4) watches four single-id paths.
            _properties = new[] { propertyID1, propertyID2, propertyID3 }.Concat(propertyIDs).ToArray();
        }

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that will be triggered
        /// when the specified property changes for one of the <paramref name="reasons"/>
        /// (the engine triggers it on every change of the property).
        /// </summary>
        public DependsOnAttribute(int propertyID, Reasons reasons)
        {
            _property = propertyID;
        }

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that is watching the
        /// PropIDs from a collection (or calculator) of this calculator down to a property.
        /// </summary>
        public DependsOnAttribute(int[] path)
        {
            // The array is kept as given and is not copied.
            _path = path;
        }

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that will be triggered
        /// when the named property (of this calculator, or of <paramref name="associatedType"/>
        /// in one of its collections) changes.
        /// </summary>
        public DependsOnAttribute(string propertyName, bool balanceEffect = true, bool enabledEffect = true, bool behaviorEffect = true, Type associatedType = null, bool includeBindingList = false)
        {
            _names = new[] { propertyName };
            AssociatedType = associatedType;
        }

        /// <summary>
        /// Placed on <see cref="CalculatorBase"/> property that is watching the
        /// named property within the named collection (or calculator).
        /// </summary>
        public DependsOnAttribute(string collectionName, string propertyName)
        {
            _names = new[] { collectionName, propertyName };
        }

        /// <summary>
        /// Stays 0 when the attribute was built from names, a path or three or more ids.
        /// </summary>
        public int PropertyID { get { return _property; } }
        public int CollectionID { get { return _collection; } }
        public Type AssociatedType { get; private set; }

        /// <summary>
        /// The PropIDs from this calculator down to the watched property, or null when the attribute names them.
        /// </summary>
        public int[] Path
        {
            get
            {
                // An explicit path wins. The named and multi-id forms have no single path.
                if (_path != null)
                    return _path;
                if (_names != null || _properties != null)
                    return null;
                // A CollectionID of 0 means a property of this calculator: (5) gives { 5 }, (3, 5)
                // gives { 3, 5 }, and (0, 5) also gives { 5 }.
                return _collection == 0 ? new[] { _property } : new[] { _collection, _property };
            }
        }

        /// <summary>
        /// The PropID paths watched: one for each property of the (id, id, id, ...) form, else <see cref="Path"/>.
        /// </summary>
        public int[][] Paths
        {
            // For example, (1, 2, 3) gives { {1}, {2}, {3} }. This is null when the attribute
            // names its properties.
            get { return _properties != null ? _properties.Select(p => new[] { p }).ToArray() : Path == null ? null : new[] { Path }; }
        }

        /// <summary>
        /// The property names from this calculator down to the watched property, or null.
        /// </summary>
        public string[] Names { get { return _names; } }
    }

    /// <summary>
    /// The changes of a watched property that trigger a <see cref="DependsOnAttribute"/>.
    /// </summary>
    [Flags]
    public enum Reasons
    {
        /// <summary>
        /// These are flags, so Added | Removed is 3.
        /// </summary>
        None = 0,
        Added = 1,
        Removed = 2
    }
}
