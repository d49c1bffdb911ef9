/*
 * Carries the details of one change: the notification name, the changed object and the id of the
 * record behind it. The values are fixed at construction and exposed read-only, though each getter
 * is virtual so a subclass may override it.
 */
using Landscape.Data;
using System;
using System.Data.Linq;

namespace Landscape.Business.Data
{
    public class PPPropertyChangedEventArgs : EventArgs
    {
        private string _propertyName;
        private object _item;
        private Guid _id;
        public PPPropertyChangedEventArgs(string propertyName, object item, Guid id)
        {
            _propertyName = propertyName;
            _item = item;
            _id = id;
        }

        public virtual string PropertyName 
        {
            get { return _propertyName; }
        }

        public virtual object Item
        {
            get { return _item; }
        }

        public virtual Guid ID
        {
            get
            {
                return _id;
            }
        }
    }

}
