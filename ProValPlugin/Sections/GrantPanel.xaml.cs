/*
 * Shows and edits one grant's source, type and fixed flag through dependency properties. Those
 * three bind two-way by default, so a binding set without a Mode still writes the user's choice
 * back, while GrantSources and GrantTypes only fill the combos' lists. Edits in either combo and
 * clicks on the fixed checkbox are passed on as DRABETROComboChanged, and the delete button as
 * Deleted, for the owner to act on. MakeMeReadOnly locks all three inputs and hides the delete
 * button.
 */
using System;
using System.Collections;
using System.Windows;
using MibeTo;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// The header of a grant row of the subsidy sheet: the grant's source and type (chosen from GrantSources and
    /// GrantTypes or typed), whether it is fixed, and a button that deletes the row.
    /// </summary>
    public partial class GrantPanel
    {
        /// <summary>
        /// Null by default; the constructor puts the given source and type here before it hooks the
        /// combos' ValueChanged handlers.
        /// </summary>
        public static readonly DependencyProperty GrantSourceProperty = DependencyProperty.Register("GrantSource", typeof(string), typeof(GrantPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty GrantTypeProperty = DependencyProperty.Register("GrantType", typeof(string), typeof(GrantPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty GrantSourcesProperty = DependencyProperty.Register("GrantSources", typeof(IEnumerable), typeof(GrantPanel));
        public static readonly DependencyProperty GrantTypesProperty = DependencyProperty.Register("GrantTypes", typeof(IEnumerable), typeof(GrantPanel));
        /// <summary>
        /// False until a binding or the owner sets it; two-way like the source and type, so ticking
        /// the box also reaches the bound grant.
        /// </summary>
        public static readonly DependencyProperty IsFixedSubsidyProperty = DependencyProperty.Register("IsFixedSubsidy", typeof(bool), typeof(GrantPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public event DRABETROComboChanged DRABETROComboChanged;
        public event EventHandler Deleted;

        public GrantPanel(string source, string type)
        {
            InitializeComponent();
            GrantSource = source;
            GrantType = type;
            cb_source.ValueChanged += Combo_ValueChanged;
            cb_type.ValueChanged += Combo_ValueChanged;
        }

        public string GrantSource
        {
            get { return (string)GetValue(GrantSourceProperty); }
            set { SetValue(GrantSourceProperty, value); }
        }

        public string GrantType
        {
            get { return (string)GetValue(GrantTypeProperty); }
            set { SetValue(GrantTypeProperty, value); }
        }

        public IEnumerable GrantSources
        {
            get { return (IEnumerable)GetValue(GrantSourcesProperty); }
            set { SetValue(GrantSourcesProperty, value); }
        }

        public IEnumerable GrantTypes
        {
            get { return (IEnumerable)GetValue(GrantTypesProperty); }
            set { SetValue(GrantTypesProperty, value); }
        }

        public bool IsFixedSubsidy
        {
            get { return (bool)GetValue(IsFixedSubsidyProperty); }
            set { SetValue(IsFixedSubsidyProperty, value); }
        }

        /// <summary>
        /// The sheet row this panel heads.
        /// </summary>
        public DRABETROSheetTreeItem RowItem { get; set; }

        /// <summary>
        /// Shows the grant without letting it be changed or deleted.
        /// </summary>
        public void MakeMeReadOnly()
        {
            cb_source.IsReadOnly = true;
            cb_type.IsReadOnly = true;
            chkFixed.IsEnabled = false;
            btnDelete.Visibility = Visibility.Collapsed;
        }

        private void Combo_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Only a change made while the user is in the combo counts, so values pushed in from
            // code or a binding while focus is elsewhere don't report the grant as edited.
            if (((DRABETROCombo)sender).IsKeyboardFocusWithin)
                DRABETROComboChanged?.Invoke(sender, EventArgs.Empty);
        }

        private void chkFixed_Click(object sender, RoutedEventArgs e)
        {
            // No focus test here: each click raises the event, with the checkbox as sender, so a
            // handler can't assume the sender is a DRABETROCombo.
            DRABETROComboChanged?.Invoke(sender, EventArgs.Empty);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the panel itself, so a handler can reach its RowItem to remove the
            // row.
            Deleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
