/*
 * A project whose ParentProject link lets projects nest in a hierarchy.
 */
using System;

namespace Interfaces
{
    public interface IProject
    {
        Guid pID { get; }
        string pName { get; }
        
        IProject ParentProject { get; }
    }
}
