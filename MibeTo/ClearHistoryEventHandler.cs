/*
 * Handler signature with plain EventArgs, so no data accompanies it.
 */
using System;

namespace MibeTo
{
   public delegate void ClearHistoryEventHandler(object sender, EventArgs e);
}
