using System;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Thrown by a calculation that could not finish yet: the worker queues it again.
    /// </summary>
    public class CalculationException : Exception
    {
        public CalculationException() : base("The calculation has to run again.")
        {
        }

        public static void Throw()
        {
            throw new CalculationException();
        }
    }
}
