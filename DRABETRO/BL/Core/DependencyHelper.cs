using System.Linq;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// The key of a dependency: the PropIDs from the calculator down to the property that changes,
    /// e.g. { collectionID, propertyID } for a property of the items of a collection.
    /// </summary>
    public class DependencyHelper
    {
        public DependencyHelper(params int[] path)
        {
            Path = path;
        }

        public int[] Path { get; private set; }

        public override bool Equals(object obj)
        {
            DependencyHelper other = obj as DependencyHelper;
            // Compares the ids in order, so keys built separately from the same ids match as
            // dictionary keys.
            return other != null && Path.SequenceEqual(other.Path);
        }

        public override int GetHashCode()
        {
            // Order matters: { 1, 2 } hashes to (17*31+1)*31+2 = 16370, while { 2, 1 } hashes to
            // 16400.
            int hash = 17;
            foreach (int id in Path)
                hash = hash * 31 + id;
            return hash;
        }

        public override string ToString()
        {
            return string.Join(".", Path);
        }
    }
}
