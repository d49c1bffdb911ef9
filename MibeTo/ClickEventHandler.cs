/*
 * Handler signature with sender and plain EventArgs, carrying no extra data.
 */
using System;

namespace MibeTo
{
   public delegate void ClickEventHandler(object sender, EventArgs e);
}
