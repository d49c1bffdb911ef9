/*
 * A named curve identified by a Guid; its points are a mutable List of WPF Point values.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Interfaces
{
    public interface ICurve
    {
        Guid cID { get; }
        string cName { get; }

        List<Point> Points { get; }
    }
}
