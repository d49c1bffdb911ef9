/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Landscape
{
    public class RootNode 
    {
        public RootNode()
        {
        }
    }
}
