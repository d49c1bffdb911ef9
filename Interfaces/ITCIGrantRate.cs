/*
 * A grant rate value for a nullable cost group and a build category.
 */
namespace Interfaces
{
    public interface ITCIGrantRate
    {
        char? tgrCostGroup { get; }
        double tgrMaxMultiplier { get; }
        string tgrBuildCategory { get; }
        double tgrValue { get; }
    }
}
