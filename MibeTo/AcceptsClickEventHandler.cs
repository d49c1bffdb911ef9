/*
 * Handler signature taking a sender and plain EventArgs, with no extra data.
 */
using System;

namespace MibeTo
{
    public delegate void AcceptsClickEventHandler(object sender, EventArgs e);
}
