/*
 * AnswerPanel shows a question's text beside a Cell that edits its answer. Bind ties Format and
 * QuestionText to the question, Value to the answer binding it is given, and the Cell's items to
 * the question's combo items for the appraisal. The Cell's value is bound two-way to Value, so an
 * edit in the Cell reaches the answer, and each Cell value change is also recorded in the
 * appraisal's undo list through RecordEdit. The Cell is read-only when either IsReadOnly or
 * ForceReadOnly is true, and a change to either re-applies this. Dispose clears the panel's
 * bindings.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DRABETRO.BL.Core;
using Landscape.Data;
using MibeTo;
using ProValLS.BusinessRules;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// One question of a section: its text at the left and its answer in a Cell at the right. The Cell edits
    /// Value, which the section binds to the answer of the appraisal that the question's FqName names.
    /// </summary>
    public class AnswerPanel : UserControl
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(AnswerPanel));
        public static readonly DependencyProperty QuestionTextProperty = DependencyProperty.Register("QuestionText", typeof(string), typeof(AnswerPanel));
        /// <summary>
        /// Two-way by default, so a binding handed to Bind without an explicit mode still writes
        /// Cell edits back to the answer.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(AnswerPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// The change callback passes the new type to the Cell; NotSet is never passed on, so the
        /// Cell keeps its own type.
        /// </summary>
        public static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(DRABETROComboBoxTypes), typeof(AnswerPanel),
            new PropertyMetadata(DRABETROComboBoxTypes.NotSet, (d, e) => ((AnswerPanel)d).ShowControlType()));
        /// <summary>
        /// IsReadOnly and ForceReadOnly share one callback, so the Cell's read-only state is always
        /// their OR.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AnswerPanel),
            new PropertyMetadata(false, (d, e) => ((AnswerPanel)d).ShowReadOnly()));
        public static readonly DependencyProperty ForceReadOnlyProperty = DependencyProperty.Register("ForceReadOnly", typeof(bool), typeof(AnswerPanel),
            new PropertyMetadata(false, (d, e) => ((AnswerPanel)d).ShowReadOnly()));

        /// <summary>
        /// A fixed width with wrapping makes long question text take more lines instead of pushing
        /// the Cell to the right.
        /// </summary>
        private readonly TextBlock _text = new TextBlock { Width = 250, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// A NaN width lets the Cell size to its content, but never below 120.
        /// </summary>
        private readonly Cell _cell = new Cell { Width = double.NaN, MinWidth = 120, HorizontalAlignment = HorizontalAlignment.Left };

        public event DRABETROComboChanged DRABETROComboChanged;

        public AnswerPanel()
        {
            _text.SetBinding(TextBlock.TextProperty, new Binding("QuestionText") { Source = this });
            _cell.SetBinding(Cell.FormatProperty, new Binding("Format") { Source = this });
            // The two-way binding carries the Cell's edits into Value, and from there into
            // whatever binding Bind set on Value.
            _cell.SetBinding(DRABETROCombo.ValueProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay });
            _cell.DRABETROComboChanged += Cell_DRABETROComboChanged;
            // The edited object is the source of the panel's Value binding, as read from its
            // binding expression, so the recorded edit names the answer rather than the panel.
            _cell.ValueChanged += (s, e) => RecordEdit(this, new ValueChangedEventArgs(DRABETROCombo.ChangedObject(GetBindingExpression(ValueProperty)), e.OldValue, e.NewValue));

            var panel = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
            // The text is docked left; the Cell, added last, fills the remaining width.
            DockPanel.SetDock(_text, Dock.Left);
            panel.Children.Add(_text);
            panel.Children.Add(_cell);
            Content = panel;
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string QuestionText
        {
            get { return (string)GetValue(QuestionTextProperty); }
            set { SetValue(QuestionTextProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The editor of the answer; NotSet takes the one that suits the question.
        /// </summary>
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

        /// <summary>
        /// Keeps the answer read-only whatever the answer itself says.
        /// </summary>
        public bool ForceReadOnly
        {
            get { return (bool)GetValue(ForceReadOnlyProperty); }
            set { SetValue(ForceReadOnlyProperty, value); }
        }

        /// <summary>
        /// The question whose answer the panel shows.
        /// </summary>
        public AppraisalQuestion Storage { get; set; }

        /// <summary>
        /// Shows the question of appraisal; value is the binding to its answer (none: the panel shows the question only).
        /// </summary>
        public void Bind(AppraisalQuestion question, object appraisal, BindingBase value, BindingBase isReadOnly, bool readOnly)
        {
            // A null question leaves the panel and its Storage untouched.
            if (question == null)
                return;

            Storage = question;
            // AutoSelect, NotSet and DynamicList are replaced by the type derived from the
            // question's AnswerType; any other type set on the panel is kept.
            if (ControlType == DRABETROComboBoxTypes.AutoSelect || ControlType == DRABETROComboBoxTypes.NotSet || ControlType == DRABETROComboBoxTypes.DynamicList)
                ControlType = DRABETROCombo.GetControlType(question.AnswerType);
            SetBinding(FormatProperty, new Binding("aqFormat") { Source = question, Mode = BindingMode.OneWay });
            SetBinding(QuestionTextProperty, new Binding("LocalisedQuestion") { Source = question, Mode = BindingMode.OneWay });
            ToolTip = string.IsNullOrEmpty(question.aqComments) ? null : question.LocalisedHelp;
            // When getComboItems returns something that is not an IEnumerable, the Cell gets null
            // items.
            _cell.ItemsSource = question.getComboItems(appraisal) as IEnumerable;
            if (value != null)
                SetBinding(ValueProperty, value);
            if (isReadOnly != null)
                SetBinding(IsReadOnlyProperty, isReadOnly);
            // ForceReadOnly is only ever raised here, never cleared: a null value binding forces
            // read-only. With readOnly false, a question that is not always read-only and a value
            // binding, the panel keeps its earlier setting.
            ForceReadOnly = ForceReadOnly || readOnly || question.IsAlwaysReadOnly || value == null;
        }

        private void ShowControlType()
        {
            if (ControlType != DRABETROComboBoxTypes.NotSet)
                _cell.ControlType = ControlType;
        }

        private void ShowReadOnly()
        {
            _cell.IsReadOnly = IsReadOnly || ForceReadOnly;
            // The brush follows the combined read-only state; a missing resource gives a null
            // brush.
            _cell.DefaultBackground = _cell.IsReadOnly ? TryFindResource("ReadOnly_Cell_Background") as System.Windows.Media.Brush
                : TryFindResource("Default_Cell_Background") as System.Windows.Media.Brush;
        }

        private void Cell_DRABETROComboChanged(object sender, EventArgs e)
        {
            // The event is raised again with the panel, not the Cell, as sender.
            DRABETROComboChanged?.Invoke(this, e);
        }

        /// <summary>
        /// An edit of an answer (e.Target) goes to the undo list (ActionTracker) of its appraisal.
        /// </summary>
        internal static void RecordEdit(object sender, ValueChangedEventArgs e)
        {
            var answer = e.Target as AnswerLightBase;
            var appraisal = answer?.TopParentElement as cAppraisalSharedProperies;
            // Edits whose target is not an answer, or whose top parent is not an appraisal, are
            // not recorded.
            if (appraisal == null)
                return;
            appraisal.ActionTracker.Do(answer, e.OldValue, e.NewValue);
            // After any recorded edit, the appraisal no longer counts as new.
            appraisal.Appraisal.IsNew = false;
        }

        public void Dispose()
        {
            // Clearing the bindings detaches Value from the answer, so later changes no longer
            // reach the appraisal.
            BindingOperations.ClearAllBindings(this);
            Storage = null;
        }
    }
}
