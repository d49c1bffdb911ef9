namespace Landscape.Plugin
{
    /// <summary>
    /// Marks the tree nodes that hold defaults (templates), not live appraisals or projects.
    /// </summary>
    public interface IDefault
    {
    }
}
