/*
 * Declares one parameterless void method, RunAllCalculations.
 */
namespace DRABETRO.BL.Core
{
    public interface IPhasable
    {
        void RunAllCalculations();
    }
}
