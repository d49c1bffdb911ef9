/*
 * Progress-bar contract with start, set-value and finish calls. The start and set-value calls each
 * have an overload that also takes a message.
 */
using System;

namespace MibeTo
{
    public interface IProgessBar
    {
        void ProgressBar_SetValue(double value);

        void ProgressBar_SetValue(double value, String message);

        void ProgressBar_Start(double max);

        void ProgressBar_Start(double max, string message);

        void ProgressBar_Finish();
    }
}
