using System;
using System.Windows;

namespace MibeTo
{
    /// <summary>
    /// A control's value changed: Target is the object the value belongs to.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// All three are fixed at construction and read only afterwards.
        /// </summary>
        public ValueChangedEventArgs(object target, object oldValue, object newValue)
        {
            Target = target;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object Target { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// A point of a SpreadForecast curve was added, moved or deleted.
    /// </summary>
    public class PointEventArgs : EventArgs
    {
        /// <summary>
        /// PointID is Guid.Empty for a point still to be added. Point is in curve units (0..1), not
        /// pixels.
        /// </summary>
        public PointEventArgs(Guid pointID, Point point)
        {
            PointID = pointID;
            Point = point;
        }

        public Guid PointID { get; private set; }
        public Point Point { get; private set; }
    }

    /// <summary>
    /// A file was chosen in a DRABETROOpenFile.
    /// </summary>
    public class SelectedItemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// File is the chosen file as a string, fixed at construction.
        /// </summary>
        public SelectedItemChangedEventArgs(string file)
        {
            File = file;
        }

        public string File { get; private set; }
    }

    /// <summary>
    /// The user deleted an option from the list of a DRABETROCombo.
    /// </summary>
    public class OptionDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Option is the text of the deleted option.
        /// </summary>
        public OptionDeletedEventArgs(string option)
        {
            Option = option;
        }

        public string Option { get; private set; }
    }

    /// <summary>
    /// A cashflow item changed; HelpText describes it.
    /// </summary>
    public class ItemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// HelpText is fixed at construction.
        /// </summary>
        public ItemChangedEventArgs(string helpText)
        {
            HelpText = helpText;
        }

        public string HelpText { get; private set; }
    }

    // The arguments of the delegates of MibeTo whose events carry nothing that a handler reads.
    public class CellChangedEventArgs : EventArgs { }
    public class RowChangeEventArgs : EventArgs { }
    public class ColChangeEventArgs : EventArgs { }
    public class InvalidEntryEventArgs : EventArgs { }
    public class DateSelectionChangedEventArgs : EventArgs { }
    public class ChangeMonthYearEventArgs : EventArgs { }
    public class ColorChangedEventArgs : EventArgs { }
    public class DRABETROSheetHeaderClickEventArgs : EventArgs { }
    public class DRABETROSheetKeyPressedEventArgs : EventArgs { }
}
