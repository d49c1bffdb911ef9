/*
 * Handler signature with plain EventArgs, used by the ISDSComboChanged event.
 */
using System;

namespace MibeTo
{
    public delegate void DRABETROComboChanged(object sender, EventArgs e);
}
