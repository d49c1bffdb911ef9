namespace Landscape.Plugin
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// The header of a TreeNode: its image, its state image (locked, linked) and its text,
    /// which a text box replaces while the node is renamed.
    /// </summary>
    public class TreeNodeHeader : StackPanel
    {
        /// <summary>
        /// Raised when the node has been renamed (HeaderText holds the new name)
        /// </summary>
        public event EventHandler HeaderTextChanged;

        private readonly Border _Image = new Border { VerticalAlignment = VerticalAlignment.Center };
        private readonly Border _StateImage = new Border { VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _Text = new TextBlock { Margin = new Thickness(3, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox _Editor = new TextBox { Name = "PART_Editor", Margin = new Thickness(3, 0, 0, 0), MinWidth = 80, Visibility = Visibility.Collapsed };

        public TreeNodeHeader(TreeNode node)
        {
            TreeNode = node;
            Orientation = Orientation.Horizontal;

            _Text.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath(TreeNode.TextProperty), Source = node, Mode = BindingMode.OneWay });

            _Editor.TextChanged += (s, e) => TreeNode.FireTreeNodeChanged(e);
            _Editor.LostFocus += (s, e) => TreeNode.FireEditorLostFocus(e);
            _Editor.PreviewKeyDown += Editor_PreviewKeyDown;

            Children.Add(_Image);
            Children.Add(_StateImage);
            Children.Add(_Text);
            Children.Add(_Editor);
        }

        public TreeNode TreeNode { get; private set; }

        private string _HeaderText;
        /// <summary>
        /// The name the node was last given in the editor, else its text
        /// </summary>
        public string HeaderText
        {
            get { return _HeaderText ?? TreeNode.Text; }
        }

        internal void SetHeaderText(string text)
        {
            _HeaderText = text;
            if (HeaderTextChanged != null)
                HeaderTextChanged(this, EventArgs.Empty);
        }

        internal void Refresh(UIElement image, UIElement stateImage, bool highlighted, bool cut)
        {
            _Image.Child = DetachFromParent(image);
            _StateImage.Child = DetachFromParent(stateImage);
            Background = highlighted ? SystemColors.HighlightBrush : Brushes.Transparent;
            _Text.Foreground = highlighted ? SystemColors.HighlightTextBrush : SystemColors.ControlTextBrush;
            Opacity = cut ? 0.5 : 1.0;
        }

        private static UIElement DetachFromParent(UIElement element)
        {
            var parent = element == null ? null : VisualTreeHelper.GetParent(element) as Border;
            if (parent != null)
                parent.Child = null;
            return element;
        }

        internal void ShowEditor(bool show)
        {
            if (show)
            {
                _Editor.Text = TreeNode.Text;
                _Editor.Visibility = Visibility.Visible;
                _Text.Visibility = Visibility.Collapsed;
                // the editor can take the focus once it has been laid out
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(SetFocus));
            }
            else
            {
                _Editor.Visibility = Visibility.Collapsed;
                _Text.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Puts the keyboard focus into the editor, the text selected
        /// </summary>
        public void SetFocus()
        {
            if (_Editor.Visibility != Visibility.Visible) return;
            _Editor.Focus();
            Keyboard.Focus(_Editor);
            _Editor.SelectAll();
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TreeNode.FireEditorLostFocus(e);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                TreeNode.IsEditing = false;
                e.Handled = true;
            }
        }

        public override string ToString()
        {
            return TreeNode.Text;
        }
    }
}
