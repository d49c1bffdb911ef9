/*
 * Carries the new frequency value for an event raised when a question's frequency changes.
 */
namespace Landscape.Plugin
{
    using System;

    public class QuestionFrequencyChangeEventArgs : EventArgs
    {
        private Int32 _NewFrequency;

        public QuestionFrequencyChangeEventArgs(int newFrequency)
        {
            _NewFrequency = newFrequency;
        }

        public virtual Int32 NewFrequency
        {
            get
            {
                return _NewFrequency;
            }
        }
    }
}
