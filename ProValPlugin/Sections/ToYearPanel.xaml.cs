using System;
using System.Windows;
using Landscape.Data;
using MibeTo;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// The header of a row of answers that vary by year: "Year FromValue to ToValue", the last year typed in cb_to
    /// (at most ToMaxValue). PropertyChanged tells the row when FromValue or ToValue change.
    /// </summary>
    public partial class ToYearPanel
    {
        public static readonly DependencyProperty FromValueProperty = DependencyProperty.Register("FromValue", typeof(int), typeof(ToYearPanel),
            new PropertyMetadata(1, (d, e) => ((ToYearPanel)d).PropertyChanged?.Invoke(d, e)));
        public static readonly DependencyProperty ToValueProperty = DependencyProperty.Register("ToValue", typeof(short), typeof(ToYearPanel),
            new FrameworkPropertyMetadata((short)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ToYearPanel)d).OnToValueChanged(e)));

        private bool _showing;

        public event DependencyPropertyChangedEventHandler PropertyChanged;

        public ToYearPanel()
        {
            InitializeComponent();
            cb_to.ControlType = DRABETROComboBoxTypes.Numeric;
            // Until this is set, the only upper bound is the range of short.
            ToMaxValue = short.MaxValue;
            cb_to.ValueChanged += Cb_to_ValueChanged;
        }

        /// <summary>
        /// The question whose answers the row holds.
        /// </summary>
        public AppraisalQuestion Question { get; set; }

        /// <summary>
        /// The sheet row this panel heads.
        /// </summary>
        public DRABETROSheetTreeItem RowItem { get; set; }

        public int FromValue
        {
            get { return (int)GetValue(FromValueProperty); }
            set { SetValue(FromValueProperty, value); }
        }

        public short ToValue
        {
            get { return (short)GetValue(ToValueProperty); }
            set { SetValue(ToValueProperty, value); }
        }

        /// <summary>
        /// The highest last year that may be typed.
        /// </summary>
        public int ToMaxValue { get; set; }

        private bool _forceReadOnly;

        /// <summary>
        /// The last year may not be changed.
        /// </summary>
        public bool ForceReadOnly
        {
            get { return _forceReadOnly; }
            set
            {
                _forceReadOnly = value;
                // This only turns read-only on. Setting false leaves cb_to as it was.
                if (value)
                    cb_to.IsReadOnly = true;
            }
        }

        private void OnToValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // While cb_to is given the new value, Cb_to_ValueChanged ignores its own echo, so the
            // value is not clamped and written back a second time.
            _showing = true;
            try
            {
                cb_to.Value = ToValue;
            }
            finally
            {
                _showing = false;
            }
            PropertyChanged?.Invoke(this, e);
        }

        private void Cb_to_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // An empty or non-numeric entry leaves ToValue unchanged.
            if (_showing || e.NewValue == null)
                return;
            decimal year;
            if (!decimal.TryParse(e.NewValue.ToString(), out year))
                return;
            // The year is clamped to FromValue..ToMaxValue. With FromValue 3 and ToMaxValue 25,
            // typing 40 gives 25 and typing 1 gives 3.
            ToValue = (short)(int)Math.Max(FromValue, Math.Min(ToMaxValue, year));
        }
    }
}
