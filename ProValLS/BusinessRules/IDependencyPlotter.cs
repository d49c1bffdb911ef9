/*
 * Declares the one method through which dependency graph data reaches a plotter.
 */
namespace ProValLS.BusinessRules
{
    public interface IDependencyPlotter
    {
        void SetData(DependencyGraphItems data);
    }
}
