/*
 * Declares added and removed handler signatures, both taking plain EventArgs.
 */
using System;

namespace MibeTo
{
    public delegate void PropertyPageItemAddedEventHandler(object sender, EventArgs e);
    public delegate void PropertyPageItemRemovedEventHandler(object sender, EventArgs e);
}
