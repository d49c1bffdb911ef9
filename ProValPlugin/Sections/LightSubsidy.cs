using System;
using System.ComponentModel;
using System.Windows.Data;
using MibeTo;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// The value of a cell of the funding sheet, which the cell edits (the cell's Storage). Show sets the value that
    /// the appraisal gives; a change the user makes in the cell raises Changed.
    /// </summary>
    public class LightSubsidy : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the last value shown or edited. Value compares against it, so Show with an equal
        /// value raises nothing.
        /// </summary>
        private object _value;
        private bool _showing;

        public LightSubsidy(Cell cell)
        {
            Cell = cell;
            // Two-way binding, so edits in the cell write Value and raise Changed. Show writes
            // Value, which the binding pushes back into the cell.
            cell.SetBinding(DRABETROCombo.ValueProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Changed;

        public Cell Cell { get; private set; }

        public object Value
        {
            get { return _value; }
            set
            {
                // Skipping equal values keeps a binding write-back of the same value from raising
                // PropertyChanged or Changed again. The static Equals also copes with null on
                // either side.
                if (Equals(_value, value))
                    return;
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                // Only writes made outside Show count as user changes.
                if (!_showing)
                    Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows a value of the appraisal (raises no Changed).
        /// </summary>
        public void Show(object value)
        {
            // Changed stays silent while this flag is set. Callers can then load appraisal values
            // without them looking like edits.
            _showing = true;
            try
            {
                Value = value;
            }
            finally
            {
                // The flag is cleared even if a PropertyChanged handler throws. Otherwise every
                // later user edit would be silenced.
                _showing = false;
            }
        }
    }
}
