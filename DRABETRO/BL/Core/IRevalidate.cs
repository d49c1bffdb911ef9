/*
 * Declares one parameterless void method, ReValidate.
 */
namespace DRABETRO.BL.Core
{
    public interface IRevalidate
    {
        void ReValidate();
    }
}
