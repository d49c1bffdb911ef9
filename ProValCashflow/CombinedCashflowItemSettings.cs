using System;
using System.ComponentModel;
using DRABETRO.BL.Core;

namespace ProValCashflow
{
    /// <summary>
    /// One line of a combined cashflow: the name of a cost or subsidy line (<c>string</c>), or its value in a period or
    /// its total (<c>decimal</c>). <see cref="Item"/> is the cost or subsidy that is spread over the line.
    /// </summary>
    public class CombinedCashflowItemSettings<T> : INotifyPropertyChanged, IDisposable
    {
        CombinedCashflow _cashflow;
        T _value;
        bool _isEditable;

        public CombinedCashflowItemSettings(CombinedCashflow cashflow, IManualSpreadingItem item)
        {
            _cashflow = cashflow;
            Item = item;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid ID { get; set; }

        public IManualSpreadingItem Item { get; private set; }

        public T Value
        {
            get { return _value; }
            set
            {
                // a value typed into an editable (manually spread) line goes back to its cost or subsidy
                if (SetValueQuietly(value) && _isEditable && Item != null)
                {
                    _cashflow?.OnCellChanged(Item);
                }
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged without reporting an edit to the cashflow.
        /// Returns false and raises nothing when the value is unchanged, and the Value setter
        /// relies on that to skip OnCellChanged.
        /// </summary>
        internal bool SetValueQuietly(T value)
        {
            // This is object.Equals, so two nulls count as equal and boxed decimals compare by
            // value.
            if (Equals(_value, value))
            {
                return false;
            }
            _value = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            return true;
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEditable"));
                }
            }
        }

        public void Serialize(DRABETRO_XmlWriter writer)
        {
            writer.WriteStartElement("Setting");
            writer.WriteAttribute("ID", ID);
            writer.WriteAttribute("Value", Value);
            writer.WriteAttribute("IsEditable", IsEditable);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }

        public void Dispose()
        {
            // After disposal an edit to Value no longer reaches the cashflow, since the setter
            // checks Item and _cashflow for null.
            _cashflow = null;
            Item = null;
        }
    }
}
