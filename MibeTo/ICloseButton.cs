/*
 * Contract pairing a Show method with a Close event using plain EventHandler.
 */
using System;
using System.Windows.Controls;
namespace MibeTo
{
    public interface
    ICloseButton
    {
        event EventHandler Close;
        void Show();
    }
}
