/*
 * Event data pairing the name of a changed property with a TreeItemCol. Both values are fixed at
 * construction and exposed through read-only virtual getters.
 */
using Landscape.ProVal;
using LandscapeHelper;
using MibeTo;
using System;

namespace Landscape
{
    public class TreeItemColPropertyChangedEventArgs : EventArgs
    {
        private string _propertyName;
        private TreeItemCol _tic;

        public TreeItemColPropertyChangedEventArgs( string propertyName, TreeItemCol tic )  
        {
            _propertyName = propertyName;
            _tic = tic;
        }

        public virtual string PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        public virtual TreeItemCol TreeItemCol
        {
            get
            {
                return _tic;
            }
        }
    }
}
