/*
 * Builds a property page entry as a bold name header above a stack of its property rows, followed
 * by its child entries. Each property row is a fixed-width question text beside a DRABETROCombo
 * answer. The panels are rebuilt whole from the collections: Props_CollectionChanged refills the
 * property stack whenever Props is replaced or changes, and ShowChildren refills the indented
 * child stack from Children and then Children2 whenever either one changes. DisplayName and
 * QuestionAnswer bind two-way by default, and the answer combo's Value is bound two-way to
 * QuestionAnswer, so edits in the combo flow back to whatever is bound to the element.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MibeTo
{
    /// <summary>
    /// An entry of a property page (a category, an account code, an organisation, a site...): its name over its
    /// properties (Props), then the entries under it: Children of its own kind, Children2 of the next kind.
    /// Data is the object it shows.
    /// </summary>
    public class DRABETROPropertyPageControlItem : HeaderedContentControl
    {
        /// <summary>
        /// A binding set on DisplayName writes back to its source unless it asks for another mode.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(DRABETROPropertyPageControlItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly StackPanel _props = new StackPanel();
        /// <summary>
        /// The left margin of 15 indents child entries under their parent.
        /// </summary>
        private readonly StackPanel _children = new StackPanel { Margin = new Thickness(15, 0, 0, 0) };
        private ObservableCollection<DRABETROPropertyPageControlPropertyElement> _propList;

        public DRABETROPropertyPageControlItem()
        {
            TextBlock name = new TextBlock { FontWeight = FontWeights.Bold };
            // Source = this makes the header follow the entry's own DisplayName whatever its
            // DataContext is.
            name.SetBinding(TextBlock.TextProperty, new Binding("DisplayName") { Source = this });
            Header = name;

            Children = new ObservableCollection<DRABETROPropertyPageControlItem>();
            Children2 = new ObservableCollection<DRABETROPropertyPageControlItem>();
            // Any change, even a single add or move, rebuilds the whole child panel.
            Children.CollectionChanged += (s, e) => ShowChildren();
            Children2.CollectionChanged += (s, e) => ShowChildren();

            StackPanel panel = new StackPanel();
            panel.Children.Add(_props);
            panel.Children.Add(_children);
            Content = panel;
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public string ToolTipAddButton { get; set; }
        public string ToolTipEditButton { get; set; }
        public string ToolTipRemoveButton { get; set; }
        public bool ShowAddButton { get; set; }

        /// <summary>
        /// The object the entry shows.
        /// </summary>
        public object Data { get; set; }

        public ObservableCollection<DRABETROPropertyPageControlPropertyElement> Props
        {
            get { return _propList; }
            set
            {
                // Unhooking the old list stops its later changes from refilling the panel once it
                // is no longer shown.
                if (_propList != null)
                    _propList.CollectionChanged -= Props_CollectionChanged;
                _propList = value;
                if (_propList != null)
                    _propList.CollectionChanged += Props_CollectionChanged;
                // The handler is called directly so the new list shows at once. Setting Props to
                // null empties the panel.
                Props_CollectionChanged(null, null);
            }
        }

        public ObservableCollection<DRABETROPropertyPageControlItem> Children { get; private set; }

        public ObservableCollection<DRABETROPropertyPageControlItem> Children2 { get; private set; }

        private void Props_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clearing first removes every element from the panel before the loop adds them back.
            // Without it, each element still in the panel would be added a second time.
            _props.Children.Clear();
            if (_propList != null)
                foreach (DRABETROPropertyPageControlPropertyElement prop in _propList)
                    _props.Children.Add(prop);
        }

        private void ShowChildren()
        {
            _children.Children.Clear();
            foreach (DRABETROPropertyPageControlItem item in Children)
                _children.Children.Add(item);
            // Children2 entries always come after all Children entries, whatever order the two
            // lists were changed in.
            foreach (DRABETROPropertyPageControlItem item in Children2)
                _children.Children.Add(item);
        }
    }

    /// <summary>
    /// A property of a property page entry: the question's text beside its answer, edited in a DRABETROCombo of ControlType.
    /// </summary>
    public class DRABETROPropertyPageControlPropertyElement : ContentControl
    {
        public static readonly DependencyProperty QuestionAnswerProperty = DependencyProperty.Register("QuestionAnswer", typeof(object), typeof(DRABETROPropertyPageControlPropertyElement),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly TextBlock _question = new TextBlock { Width = 150, VerticalAlignment = VerticalAlignment.Center };
        private readonly DRABETROCombo _answer = new DRABETROCombo();

        public DRABETROPropertyPageControlPropertyElement()
        {
            // The combo's Value and QuestionAnswer update each other, so a choice made in the
            // combo reaches any binding on QuestionAnswer.
            _answer.SetBinding(DRABETROCombo.ValueProperty, new Binding("QuestionAnswer") { Source = this, Mode = BindingMode.TwoWay });
            DockPanel panel = new DockPanel();
            // The question is docked left at its fixed width of 150. The answer, added last, fills
            // the remaining width.
            DockPanel.SetDock(_question, Dock.Left);
            panel.Children.Add(_question);
            panel.Children.Add(_answer);
            Content = panel;
        }

        public object QuestionAnswer
        {
            get { return GetValue(QuestionAnswerProperty); }
            set { SetValue(QuestionAnswerProperty, value); }
        }

        public string QuestionText
        {
            get { return _question.Text; }
            set { _question.Text = value; }
        }

        public DRABETROComboBoxTypes ControlType
        {
            get { return _answer.ControlType; }
            set { _answer.ControlType = value; }
        }

        public TextAlignment QuestionAnswerTextAlignment
        {
            // Stretch and Left alignments both read back as Left. Setting Justify stores Left.
            get { return _answer.HorizontalContentAlignment == HorizontalAlignment.Right ? TextAlignment.Right : _answer.HorizontalContentAlignment == HorizontalAlignment.Center ? TextAlignment.Center : TextAlignment.Left; }
            set { _answer.HorizontalContentAlignment = value == TextAlignment.Right ? HorizontalAlignment.Right : value == TextAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left; }
        }
    }
}
