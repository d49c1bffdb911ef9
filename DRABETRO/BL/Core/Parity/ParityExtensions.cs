namespace DRABETRO.BL.Core.Parity
{
    /// <summary>
    /// Checks on answers as the business rules compare them.
    /// </summary>
    public static class ParityExtensions
    {
        /// <summary>
        /// Whether the answer holds nothing (no answer, or a null value).
        /// </summary>
        public static bool IsNothing(this AnswerLightBase answer)
        {
            // Callable on a null answer because it is an extension method that checks for null
            // first.
            return answer == null || answer.GetAnswer() == null;
        }
    }
}
