/*
 * Wraps a sequence of BoundaryArgument values; the given reference is stored as is, so later
 * changes to it show through.
 */
namespace ZenveVel
{
    using System.Collections.Generic;

    /// <summary>
    /// Класс BoundaryArguments, спецаргументы для Boundary.
    /// </summary>
    public class BoundaryArguments
    {
        public BoundaryArguments(IEnumerable<BoundaryArgument> boundaries)
        {
            this.boundaries = boundaries;
        }

        public IEnumerable<BoundaryArgument> boundaries { get; private set; }
    }
}
