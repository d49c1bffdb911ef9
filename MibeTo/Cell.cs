/*
 * Turns the program's input field into a sheet cell. Static metadata makes a number box the
 * default editor. Change callbacks re-show the text whenever Format, the rent amount or its format
 * changes, and CheckCompulsory runs again whenever Value or IsCompulsory changes. Clear and
 * CopyAcross write values through the base class's Commit and then ShowValue, the same path that
 * typing uses. For the rent type, CreateEditor builds its own text box and list instead of the
 * base editor.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace MibeTo
{
    /// <summary>
    /// A cell of a DRABETROSheet: a DRABETROCombo (a number box by default) that shows its Value in Format, takes the
    /// DefaultBackground, marks a compulsory cell left empty, and raises DRABETROComboChanged when the user changes it.
    /// A CustomComboRent cell holds a percentage or amount (CustomComboRent_ValuePercentage, shown in CustomComboRent_Format)
    /// and the way it is applied, chosen from Items (CustomComboRent_ValueSelection).
    /// The main menu's Edit commands reach the cell that has the focus (Plugin.CurrentFocusedItem): its text box cuts, copies,
    /// pastes; Clear empties it; CopyAcross copies its value into the cells of its row left or right of it.
    /// </summary>
    public class Cell : DRABETROCombo, ISDSComboChanged, Landscape.Plugin.IMenus
    {
        /// <summary>
        /// Width in device-independent units that the constructor gives every new cell.
        /// </summary>
        internal const double DefaultWidth = 90;

        /// <summary>
        /// A new format re-shows the value through the ValueText override. ShowValue sets Text
        /// under the base class's update flag, so the reformatted text is not parsed back into
        /// Value.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(Cell),
            new PropertyMetadata(null, (d, e) => ((Cell)d).ShowValue()));
        /// <summary>
        /// Each new DefaultBackground is copied into Background once. A later direct Background
        /// assignment replaces it until DefaultBackground changes again.
        /// </summary>
        public static readonly DependencyProperty DefaultBackgroundProperty = DependencyProperty.Register("DefaultBackground", typeof(Brush), typeof(Cell),
            new PropertyMetadata(null, (d, e) => ((Cell)d).Background = (Brush)e.NewValue));
        /// <summary>
        /// Turning the flag on or off re-evaluates HasErrors at once, not only on the next value
        /// change.
        /// </summary>
        public static readonly DependencyProperty IsCompulsoryProperty = DependencyProperty.Register("IsCompulsory", typeof(bool), typeof(Cell),
            new PropertyMetadata(false, (d, e) => ((Cell)d).CheckCompulsory()));
        /// <summary>
        /// Two-way by default, so a bound source receives the amount that the rent text box parses
        /// on losing focus. Any change re-formats that text box.
        /// </summary>
        public static readonly DependencyProperty CustomComboRent_ValuePercentageProperty = DependencyProperty.Register("CustomComboRent_ValuePercentage", typeof(object), typeof(Cell),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Cell)d).ShowRentAmount()));
        /// <summary>
        /// The rent editor's list binds its SelectedItem two-way to this, so choosing an option
        /// writes the source.
        /// </summary>
        public static readonly DependencyProperty CustomComboRent_ValueSelectionProperty = DependencyProperty.Register("CustomComboRent_ValueSelection", typeof(string), typeof(Cell),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// A new rent format re-formats the shown amount; it also decides whether typed rent
        /// amounts count as percentages.
        /// </summary>
        public static readonly DependencyProperty CustomComboRent_FormatProperty = DependencyProperty.Register("CustomComboRent_Format", typeof(string), typeof(Cell),
            new PropertyMetadata(null, (d, e) => ((Cell)d).ShowRentAmount()));

        /// <summary>
        /// Set only when CreateEditor builds the rent editor; ShowRentAmount does nothing while it
        /// is null.
        /// </summary>
        private TextBox _rentAmount;
        /// <summary>
        /// Kept so that editors built later (each ControlType change rebuilds) get the same
        /// alignment; numbers default to right-aligned.
        /// </summary>
        private TextAlignment _textAlignment = TextAlignment.Right;

        /// <summary>
        /// Raised for user edits only: a value change while keyboard focus is inside the cell, the
        /// rent text box losing focus, or a list selection made with focus.
        /// </summary>
        public event DRABETROComboChanged DRABETROComboChanged;

        /// <summary>
        /// Raised when one of the cell's dependency properties changes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The base default editor is a combo box. The override makes the base constructor's first
        /// BuildEditor produce a number box for every Cell.
        /// </summary>
        static Cell()
        {
            ControlTypeProperty.OverrideMetadata(typeof(Cell), new PropertyMetadata(DRABETROComboBoxTypes.Numeric));
        }

        public Cell()
        {
            Width = DefaultWidth;
            // The base class raises ValueChanged only after Commit. The focus test keeps commits
            // on unfocused cells, such as the neighbours filled by CopyAcross, from raising
            // DRABETROComboChanged.
            ValueChanged += (s, e) =>
            {
                if (IsKeyboardFocusWithin)
                    DRABETROComboChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public Brush DefaultBackground
        {
            get { return (Brush)GetValue(DefaultBackgroundProperty); }
            set { SetValue(DefaultBackgroundProperty, value); }
        }

        public bool IsCompulsory
        {
            get { return (bool)GetValue(IsCompulsoryProperty); }
            set { SetValue(IsCompulsoryProperty, value); }
        }

        public object CustomComboRent_ValuePercentage
        {
            get { return GetValue(CustomComboRent_ValuePercentageProperty); }
            set { SetValue(CustomComboRent_ValuePercentageProperty, value); }
        }

        public string CustomComboRent_ValueSelection
        {
            get { return (string)GetValue(CustomComboRent_ValueSelectionProperty); }
            set { SetValue(CustomComboRent_ValueSelectionProperty, value); }
        }

        public string CustomComboRent_Format
        {
            get { return (string)GetValue(CustomComboRent_FormatProperty); }
            set { SetValue(CustomComboRent_FormatProperty, value); }
        }

        /// <summary>
        /// The options of the cell's list (its ItemsSource).
        /// </summary>
        public IEnumerable Items
        {
            get { return ItemsSource; }
            set { ItemsSource = value; }
        }

        /// <summary>
        /// The object the cell's value is kept in.
        /// </summary>
        public object Storage { get; set; }

        /// <summary>
        /// The answer the cell is bound to.
        /// </summary>
        public DRABETRO.BL.Core.AnswerBase Answer { get; set; }

        public void SetAutomationID(string id)
        {
            System.Windows.Automation.AutomationProperties.SetAutomationId(this, id);
        }

        /// <summary>
        /// Every dependency property change passes through here. A Value change rechecks the
        /// compulsory state before PropertyChanged forwards the change to listeners.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ValueProperty)
                CheckCompulsory();
            PropertyChanged?.Invoke(this, e);
        }

        public TextAlignment TextAlignment
        {
            get { return _textAlignment; }
            // Stored for editors built later, and applied now if the current editor is a plain
            // text box. A rent editor's inner text box takes the alignment only when it is built.
            set
            {
                _textAlignment = value;
                if (Editor is TextBox)
                    ((TextBox)Editor).TextAlignment = value;
            }
        }

        /// <summary>
        /// Binds a property of the cell one way to path on source.
        /// </summary>
        public void SetOneWayBinding(DependencyProperty property, object source, string path, IValueConverter converter = null)
        {
            SetBinding(property, new Binding(path) { Source = source, Mode = BindingMode.OneWay, Converter = converter });
        }

        /// <summary>
        /// Non-rent types use the base editor with the stored alignment. The rent type gets an
        /// amount box filling the space left of an options list.
        /// </summary>
        protected override Control CreateEditor()
        {
            if (ControlType != DRABETROComboBoxTypes.CustomComboRent)
            {
                Control editor = base.CreateEditor();
                if (editor is TextBox)
                    ((TextBox)editor).TextAlignment = _textAlignment;
                return editor;
            }

            _rentAmount = new TextBox { TextAlignment = _textAlignment, MinWidth = 50 };
            // Parses with the rent format. With format "0.0%", typing "6" stores 0.06, which is
            // shown again as "6.0%". Unparsable text leaves the amount unchanged and the reformat
            // restores the old text. The change event fires on every focus loss.
            _rentAmount.LostFocus += (s, e) =>
            {
                decimal amount;
                if (TryParseNumber(_rentAmount.Text, CustomComboRent_Format, out amount))
                    CustomComboRent_ValuePercentage = amount;
                ShowRentAmount();
                DRABETROComboChanged?.Invoke(this, EventArgs.Empty);
            };
            ComboBox method = new ComboBox();
            // The list's options are the cell's ItemsSource (the Items property).
            method.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
            method.SetBinding(Selector.SelectedItemProperty, new Binding("CustomComboRent_ValueSelection") { Source = this, Mode = BindingMode.TwoWay });
            // Selections that arrive through the binding, without focus in the list, raise
            // nothing.
            method.SelectionChanged += (s, e) => { if (method.IsKeyboardFocusWithin) DRABETROComboChanged?.Invoke(this, EventArgs.Empty); };

            // DockPanel fills with its last child, so the amount box takes the width the
            // right-docked list leaves.
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(method, Dock.Right);
            panel.Children.Add(method);
            panel.Children.Add(_rentAmount);
            ShowRentAmount();
            // Not focusable itself, so Tab moves straight into the amount box and the list.
            return new ContentControl { Content = panel, Focusable = false };
        }

        private void ShowRentAmount()
        {
            if (_rentAmount != null)
                _rentAmount.Text = FormatValue(CustomComboRent_ValuePercentage, CustomComboRent_Format);
        }

        /// <summary>
        /// With Format "N2" and Value 1234.5, shows "1,234.50" under a culture with those
        /// separators.
        /// </summary>
        protected override string ValueText(object value)
        {
            return FormatValue(value, Format);
        }

        /// <summary>
        /// Hands Format to the base parser, so a "%" in Format makes typed numbers count as
        /// percentages.
        /// </summary>
        protected override string NumberFormat
        {
            get { return Format; }
        }

        /// <summary>
        /// Null shows as empty. The format applies only to IFormattable values; any other value, or
        /// an empty format, falls back to ToString.
        /// </summary>
        private static string FormatValue(object value, string format)
        {
            if (value == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(format) && value is IFormattable)
                return ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);
            return value.ToString();
        }

        /// <summary>
        /// Commit raises ValueChanged but leaves the editor's text as it was, because
        /// OnValueChanged refreshes the editor only for values from outside. ShowValue then empties
        /// the editor.
        /// </summary>
        public void Clear()
        {
            if (!IsReadOnly)
            {
                Commit(null);
                ShowValue();
            }
        }

        public void Cut()
        {
            if (!IsReadOnly)
                TextBoxControl?.Cut();
        }

        /// <summary>
        /// Copying does not change the value, so it is allowed on read-only cells too.
        /// </summary>
        public void Copy()
        {
            TextBoxControl?.Copy();
        }

        public void Paste()
        {
            if (!IsReadOnly)
                TextBoxControl?.Paste();
        }

        /// <summary>
        /// Needs the cell to sit directly in a row container; otherwise nothing happens. With five
        /// cells and this one at index 2, copyLeft alone fills cells 0 and 1. Read-only cells are
        /// skipped. Each target is committed and then re-shown, as Clear does.
        /// </summary>
        public void CopyAcross(bool copyLeft, bool copyRight)
        {
            DRABETROSheetRowContainer row = Parent as DRABETROSheetRowContainer;
            if (row == null)
                return;
            int index = row.Cells.IndexOf(this);
            for (int i = 0; i < row.Cells.Count; i++)
                if (((copyLeft && i < index) || (copyRight && i > index)) && !row.Cells[i].IsReadOnly)
                {
                    row.Cells[i].Commit(Value);
                    row.Cells[i].ShowValue();
                }
        }

        /// <summary>
        /// A compulsory cell without a value is marked as an error.
        /// </summary>
        private void CheckCompulsory()
        {
            // An empty string counts as missing, but 0 does not, because its text "0" has length
            // 1.
            HasErrors = IsCompulsory && (Value == null || Value.ToString().Length == 0);
        }
    }
}
