/*
 * Hosts one swappable editor in a dock panel beside a validation toggle and its popup; BuildEditor
 * replaces the editor whenever ControlType changes. Value is the single source of the entry.
 * Editor events and typed text reach it through Commit, which sets the _updating flag so
 * OnValueChanged raises ValueChanged with the edited object. A value set from outside takes the
 * other branch and is pushed into the editor by ShowValue, which holds the same flag so the
 * editor's echo is not committed back. SelectedValue and Value mirror each other. Subclasses
 * adjust the editor, number format and display text through CreateEditor, NumberFormat and
 * ValueText.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Interfaces;

namespace MibeTo
{
    /// <summary>
    /// The program's input field. ControlType chooses the editor (an editable combo box over ItemsSource, a
    /// yes/no list, a text or number box, a date picker or a check box); the editor's entry is the Value, which
    /// raises ValueChanged when it changes. Shift+Delete on an open list deletes the highlighted option
    /// (DRABETROComboOptionDeleted). A validation button shows ValidationText in a popup.
    /// </summary>
    public class DRABETROCombo : ContentControl
    {
        /// <summary>
        /// Two-way by default, so commits flow back to the bound answer; the callback decides
        /// between showing the value and raising ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DRABETROCombo),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DRABETROCombo)d).OnValueChanged(e.OldValue, e.NewValue)));
        /// <summary>
        /// SetCurrentValue keeps any binding on Value. The mirror stops because setting an equal
        /// value raises no further change. A value arriving here is shown, but raises no
        /// ValueChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(DRABETROCombo),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => d.SetCurrentValue(ValueProperty, e.NewValue)));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DRABETROCombo));
        /// <summary>
        /// Bound two-way to the text or combo editor's text; each change goes through OnTextChanged
        /// unless the update flag is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DRABETROCombo),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DRABETROCombo)d).OnTextChanged()));
        /// <summary>
        /// Every change rebuilds the editor, keeping the current value and error border.
        /// </summary>
        public static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(DRABETROComboBoxTypes), typeof(DRABETROCombo),
            new PropertyMetadata(DRABETROComboBoxTypes.ComboBox, (d, e) => ((DRABETROCombo)d).BuildEditor()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DRABETROCombo));
        public static readonly DependencyProperty ShowValidationButtonProperty = DependencyProperty.Register("ShowValidationButton", typeof(bool), typeof(DRABETROCombo));
        public static readonly DependencyProperty ValidationAnswerProperty = DependencyProperty.Register("ValidationAnswer", typeof(string), typeof(DRABETROCombo));
        public static readonly DependencyProperty ValidationTextProperty = DependencyProperty.Register("ValidationText", typeof(string), typeof(DRABETROCombo));
        public static readonly DependencyProperty HasErrorsProperty = DependencyProperty.Register("HasErrors", typeof(bool), typeof(DRABETROCombo),
            new PropertyMetadata(false, (d, e) => ((DRABETROCombo)d).ShowErrors()));
        public static readonly DependencyProperty IsValidationPopupVisibleProperty = DependencyProperty.Register("IsValidationPopupVisible", typeof(bool), typeof(DRABETROCombo));

        /// <summary>
        /// Holds the validation button docked right, the popup, and the editor added last so it
        /// fills the rest. BuildEditor removes and re-adds the editor, so it stays last.
        /// </summary>
        private readonly DockPanel _panel = new DockPanel();
        private Control _editor;
        /// <summary>
        /// True during Commit, where it marks the change as an edit, and during ShowValue, where it
        /// stops editor echoes from committing.
        /// </summary>
        private bool _updating;

        public event ValueChangedEventHandler ValueChanged;
        public event EventHandler Focused;
        public event DRABETROComboOptionDeleted DRABETROComboOptionDeleted;

        /// <summary>
        /// The toggle's IsChecked and the popup's IsOpen both bind two-way to
        /// IsValidationPopupVisible. A popup that closes on an outside click (StaysOpen false)
        /// therefore also unchecks the button.
        /// </summary>
        public DRABETROCombo()
        {
            ToggleButton validation = new ToggleButton { Foreground = Brushes.Red, Margin = new Thickness(2, 0, 0, 0) };
            validation.SetBinding(ContentProperty, new Binding("ValidationAnswer") { Source = this });
            validation.SetBinding(VisibilityProperty, new Binding("ShowValidationButton") { Source = this, Converter = new BooleanToVisibilityConverter() });
            validation.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsValidationPopupVisible") { Source = this, Mode = BindingMode.TwoWay });
            Popup popup = new Popup { PlacementTarget = validation, StaysOpen = false, Child = new Border { Background = Brushes.LightYellow, BorderBrush = Brushes.Red, BorderThickness = new Thickness(1), Padding = new Thickness(4), Child = new TextBlock() } };
            ((TextBlock)((Border)popup.Child).Child).SetBinding(TextBlock.TextProperty, new Binding("ValidationText") { Source = this });
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsValidationPopupVisible") { Source = this, Mode = BindingMode.TwoWay });
            DockPanel.SetDock(validation, Dock.Right);
            _panel.Children.Add(validation);
            _panel.Children.Add(popup);
            Content = _panel;
            // Built last, after the panel's other children. CreateEditor is virtual, so a subclass
            // override runs here before the subclass constructor body; its field initializers have
            // already run.
            BuildEditor();
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public DRABETROComboBoxTypes ControlType
        {
            get { return (DRABETROComboBoxTypes)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool ShowValidationButton
        {
            get { return (bool)GetValue(ShowValidationButtonProperty); }
            set { SetValue(ShowValidationButtonProperty, value); }
        }

        public string ValidationAnswer
        {
            get { return (string)GetValue(ValidationAnswerProperty); }
            set { SetValue(ValidationAnswerProperty, value); }
        }

        public string ValidationText
        {
            get { return (string)GetValue(ValidationTextProperty); }
            set { SetValue(ValidationTextProperty, value); }
        }

        /// <summary>
        /// The entry is wrong: the field gets a red border.
        /// </summary>
        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            set { SetValue(HasErrorsProperty, value); }
        }

        public bool IsValidationPopupVisible
        {
            get { return (bool)GetValue(IsValidationPopupVisibleProperty); }
            set { SetValue(IsValidationPopupVisibleProperty, value); }
        }

        /// <summary>
        /// The text box the user types in, where the editor has one.
        /// </summary>
        public TextBox TextBoxControl
        {
            // For a combo box the template is applied first so the editable text part can be found
            // by name. The cast yields null when the template has no such text box.
            get
            {
                if (_editor is TextBox)
                    return (TextBox)_editor;
                if (_editor is ComboBox)
                {
                    _editor.ApplyTemplate();
                    return _editor.Template.FindName("PART_EditableTextBox", _editor) as TextBox;
                }
                return null;
            }
        }

        /// <summary>
        /// Prefers the text box so the caret lands where the user types; other editors take focus
        /// themselves.
        /// </summary>
        public void SetFocus()
        {
            if (TextBoxControl != null)
                TextBoxControl.Focus();
            else
                _editor.Focus();
        }

        /// <summary>
        /// The editor that suits the answers of a question.
        /// </summary>
        public static DRABETROComboBoxTypes GetControlType(AnswerType type)
        {
            // Year and YearAndMonth both map to MonthPicker, which CreateEditor builds as a
            // DatePicker like DatePicker. Any answer type not listed gets a number box.
            switch (type)
            {
                case AnswerType.Text: return DRABETROComboBoxTypes.TextBox;
                case AnswerType.Boolean: return DRABETROComboBoxTypes.CheckBox;
                case AnswerType.URI: return DRABETROComboBoxTypes.URI;
                case AnswerType.Year:
                case AnswerType.YearAndMonth: return DRABETROComboBoxTypes.MonthPicker;
                case AnswerType.Date:
                case AnswerType.DateTime: return DRABETROComboBoxTypes.DatePicker;
                case AnswerType.List:
                case AnswerType.Object: return DRABETROComboBoxTypes.ComboBox;
                case AnswerType.Rent: return DRABETROComboBoxTypes.CustomComboRent;
                case AnswerType.Tree: return DRABETROComboBoxTypes.Tree;
                default: return DRABETROComboBoxTypes.Numeric;
            }
        }

        /// <summary>
        /// The old editor is removed first. IsEnabled follows the inverse of IsReadOnly. ShowValue
        /// and ShowErrors bring the new editor up to date with the current value and error state.
        /// </summary>
        private void BuildEditor()
        {
            if (_editor != null)
                _panel.Children.Remove(_editor);

            _editor = CreateEditor();
            _editor.SetBinding(IsEnabledProperty, new Binding("IsReadOnly") { Source = this, Converter = new InverseBooleanConverter() });
            _panel.Children.Add(_editor);
            ShowValue();
            ShowErrors();
        }

        /// <summary>
        /// The editor of the ControlType.
        /// </summary>
        protected virtual Control CreateEditor()
        {
            // Text-like types update Text on every keystroke. Pickers and the check box commit
            // directly. All remaining types, including YesNo and Tree, get a combo box.
            switch (ControlType)
            {
                case DRABETROComboBoxTypes.TextBox:
                case DRABETROComboBoxTypes.Numeric:
                case DRABETROComboBoxTypes.URI:
                    TextBox box = new TextBox();
                    box.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    return box;
                case DRABETROComboBoxTypes.DatePicker:
                case DRABETROComboBoxTypes.MonthPicker:
                    DatePicker date = new DatePicker();
                    // While ShowValue sets SelectedDate, the update flag makes this Commit a
                    // no-op.
                    date.SelectedDateChanged += (s, e) => Commit(date.SelectedDate);
                    return date;
                case DRABETROComboBoxTypes.CheckBox:
                    CheckBox check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                    check.Click += (s, e) => Commit(check.IsChecked);
                    return check;
                default:
                    // YesNo gets a fixed true/false list that cannot be typed in; other lists are
                    // editable and follow ItemsSource.
                    ComboBox combo = new ComboBox { IsEditable = ControlType != DRABETROComboBoxTypes.YesNo };
                    if (ControlType == DRABETROComboBoxTypes.YesNo)
                        combo.ItemsSource = new object[] { true, false };
                    else
                        combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
                    combo.SetBinding(ComboBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    // A cleared selection (null) is skipped, so it does not empty the value; typed
                    // text is handled through Text instead.
                    combo.SelectionChanged += (s, e) => { if (combo.SelectedItem != null) Commit(combo.SelectedItem); };
                    combo.PreviewKeyDown += Combo_PreviewKeyDown;
                    return combo;
            }
        }

        /// <summary>
        /// The editor in use.
        /// </summary>
        protected Control Editor
        {
            get { return _editor; }
        }

        /// <summary>
        /// ClearValue hands the border back to the style or template instead of fixing a colour.
        /// </summary>
        private void ShowErrors()
        {
            if (HasErrors)
                _editor.BorderBrush = Brushes.Red;
            else
                _editor.ClearValue(BorderBrushProperty);
        }

        private void Combo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            // Acts only on Shift+Delete while the list is open; other keys pass through.
            if (e.Key != Key.Delete || (Keyboard.Modifiers & ModifierKeys.Shift) == 0 || !combo.IsDropDownOpen)
                return;

            // While the list is open, the focused item container is the highlighted option.
            // Without one, the selected item is used.
            ComboBoxItem highlighted = Keyboard.FocusedElement as ComboBoxItem;
            object option = highlighted != null ? combo.ItemContainerGenerator.ItemFromContainer(highlighted) : combo.SelectedItem;
            if (option == null || option == DependencyProperty.UnsetValue)
                return;

            // The option is removed only from a list that can grow and shrink. The key is marked
            // handled and the event fires even when the list was left unchanged.
            IList list = ItemsSource as IList;
            if (list != null && !list.IsFixedSize && !list.IsReadOnly)
                list.Remove(option);
            e.Handled = true;
            DRABETROComboOptionDeleted?.Invoke(this, new OptionDeletedEventArgs(option.ToString()));
        }

        /// <summary>
        /// The text typed in a text or combo box becomes the value (a number for a numeric box; the item when
        /// the text is that of the selected item).
        /// </summary>
        private void OnTextChanged()
        {
            // The selected item wins when its text matches, so the item object is stored, not its
            // string. A numeric box with Format "0.0%" turns "6.5" into 0.065. Empty text clears
            // the value, and other unparsable text leaves Value as it was.
            if (_updating)
                return;

            ComboBox combo = _editor as ComboBox;
            if (combo != null && combo.SelectedItem != null && Equals(combo.SelectedItem.ToString(), Text))
                Commit(combo.SelectedItem);
            else if (ControlType == DRABETROComboBoxTypes.Numeric)
            {
                decimal number;
                if (TryParseNumber(Text, NumberFormat, out number))
                    Commit(number);
                else if (string.IsNullOrEmpty(Text))
                    Commit(null);
            }
            else
                Commit(Text);
        }

        protected void Commit(object value)
        {
            // A Commit made during another Commit or during ShowValue is ignored. The finally
            // block resets the flag even if a change callback throws.
            if (_updating)
                return;
            _updating = true;
            try
            {
                SetCurrentValue(ValueProperty, value);
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// A value from the source (the answer, an undo) is shown; an edit in the editor (Commit) raises ValueChanged.
        /// </summary>
        private void OnValueChanged(object oldValue, object newValue)
        {
            // SelectedValue is mirrored first in both branches. Without the flag the value came
            // from outside and is only shown. Otherwise ValueChanged reports the object the
            // binding edits, or the DataContext when Value is unbound.
            SetCurrentValue(SelectedValueProperty, newValue);
            if (!_updating)
            {
                ShowValue();
                return;
            }

            BindingExpression binding = GetBindingExpression(ValueProperty);
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(binding != null ? ChangedObject(binding) : DataContext, oldValue, newValue));
        }

        /// <summary>
        /// The object whose value a binding edits: for a path "….Value.Value" the answer (the binding's own source is the answer's Bindable).
        /// </summary>
        public static object ChangedObject(BindingExpression binding)
        {
            // The leading dot lets a path of exactly "Value.Value" match too. For
            // "Answer.Value.Value", the 12 characters ".Value.Value" are cut, leaving ".Answer",
            // and the result is DataItem.Answer. For "Value.Value" nothing remains, so DataItem
            // itself is returned. A null link anywhere gives null.
            string path = "." + binding.ParentBinding.Path?.Path;
            if (!path.EndsWith(".Value.Value"))
                return binding.ResolvedSource;
            object item = binding.DataItem;
            foreach (string name in path.Substring(0, path.Length - 12).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                item = item?.GetType().GetProperty(name)?.GetValue(item, null);
            return item;
        }

        protected void ShowValue()
        {
            // The previous flag is restored instead of cleared, so a ShowValue inside a Commit
            // keeps the flag set.
            bool updating = _updating;
            _updating = true;
            try
            {
                object value = Value;
                // A DatePicker gets null for anything but a date, and a CheckBox gets null for
                // anything but a bool. A combo box selects the value only if it is among its
                // items. Otherwise Text takes the value's display text, which also fills an
                // editable combo box.
                if (_editor is DatePicker)
                    ((DatePicker)_editor).SelectedDate = value as DateTime?;
                else if (_editor is CheckBox)
                    ((CheckBox)_editor).IsChecked = value as bool?;
                else if (_editor is ComboBox && value != null && ((ComboBox)_editor).Items.Contains(value))
                    ((ComboBox)_editor).SelectedItem = value;
                else
                    SetCurrentValue(TextProperty, ValueText(value));
            }
            finally
            {
                _updating = updating;
            }
        }

        /// <summary>
        /// The format numbers are shown in (a Cell's Format).
        /// </summary>
        protected virtual string NumberFormat
        {
            // Null means no percent handling when parsing.
            get { return null; }
        }

        /// <summary>
        /// The number a typed text stands for; in a percent format "6" and "6%" are both 6% (0.06).
        /// </summary>
        protected static bool TryParseNumber(string text, string format, out decimal number)
        {
            // Every "%" is stripped and any number style is accepted in the current culture. With
            // format "0%", both "6" and "6%" give 0.06. With no format, "6%" gives 6.
            bool percent = format != null && format.Contains("%");
            if (!decimal.TryParse(text.Replace("%", string.Empty), NumberStyles.Any, CultureInfo.CurrentCulture, out number))
                return false;
            if (percent)
                number /= 100;
            return true;
        }

        /// <summary>
        /// The text that shows a value.
        /// </summary>
        protected virtual string ValueText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Raised only when focus enters from outside, not when it moves between the editor's
            // parts.
            if ((bool)e.NewValue)
                Focused?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Anything that is not true, including null, maps to true. Both directions apply the same
        /// negation.
        /// </summary>
        private class InverseBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(value is bool && (bool)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(value is bool && (bool)value);
            }
        }
    }
}
