/*
 * Internal date-picker state flags, each a distinct bit so several can combine with bitwise OR.
 */
namespace MibeTo {
    using SelleRia;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    [Flags]
    internal enum DatePickerFlags {
         IsContextMenuOpen     = 0x1,
         IsNormalVisibleMonthChanged    = 0x2,
         IgnoreDateSelectionChanged    = 0x4,
    }
}
