namespace Landscape.Plugin
{
    using System;

    /// <summary>
    /// Class to service events for the Hidden property of an IPermission interface
    /// </summary>
    public class HiddenElementsEventArgs : EventArgs
    {
        private bool _Hidden;

        /// <summary>
        /// Carries the Hidden value raised with the event; it cannot change after construction
        /// because there is no setter.
        /// </summary>
        public HiddenElementsEventArgs(bool hidden)
        {
            _Hidden = hidden;
        }

        public virtual bool Hidden
        {
            get
            {
                return _Hidden;
            }
        }
    }
}
