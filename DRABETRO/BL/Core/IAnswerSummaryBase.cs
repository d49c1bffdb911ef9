/*
 * Declares a single member that takes an untyped answer object.
 */
namespace DRABETRO.BL.Core
{
    public interface IAnswerSummaryBase
    {
        void SetAnswer(object answer);
    }
}
