/*
 * Event data for adding a tab: its name, whether it is locked, an untyped control object and a
 * Guid identifier. All are set by the constructor and stay publicly writable.
 */
using System;

namespace ProValLS.BusinessRules
{
    public class cAddTabEventArgs : EventArgs
    {
        public cAddTabEventArgs(string name, bool locked, object control, Guid id)
        {
            Name = name;
            Locked = locked;
            Control = control;
            ID = id;
        }

        public string Name { get; set; }
        public bool Locked { get; set; }
        public object Control { get; set; }
        public Guid ID { get; set; }
    }
}
