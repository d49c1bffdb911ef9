/*
 * Declares one read-write string property, SourceName.
 */
namespace DRABETRO.BL.Core
{
    public interface IWarningSource
    {
        string SourceName { get; set; }
    }
}
