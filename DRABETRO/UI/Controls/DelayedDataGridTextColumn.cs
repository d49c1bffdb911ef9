using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
 
namespace DRABETRO.UI.Controls
{
    /// <summary>
    /// This class is needed to delay data generation. Normally the OnLoad of DataGridColumn causes the data to be populated in UI. This
    /// causes high memory during the load and more importantly the fact that data is bound as non-native type causes boxing and unboxing
    /// increases spread loading time to > 5 min. By moving it to dispatcher, columns are presented but data is delayed allowing the UI to transition.
    /// Binding creation is also delayed. This cause the progress bar to continue till spread is fully loaded but load time to reduce to < 1 min.
    /// </summary>
    public class DelayedDataGridTextColumn : DataGridTextColumn
    {
        public int ColumnDisplayIndex { get; set; }
        public string HeaderToDisplay { get; set; }

        /// <summary>
        /// Each cell gets a new non-wrapping TextBlock that trims with an ellipsis.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // Force virtualized datagrid to generate columns only for the view and effectively reducing the number of columns created.
            var textBlock = new TextBlock
            {
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            textBlock.SetValue(FrameworkElement.StyleProperty, ElementStyle);
            // The binding is attached at Loaded priority, after the element is returned. Cells
            // show empty first and fill in as the dispatcher reaches them.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action<TextBlock>(
           x =>
           {
               // Binding is read when this callback runs, not when the element was generated.
               x.SetBinding(TextBlock.TextProperty, Binding);
           }), textBlock);
            return textBlock;
        }
    }
}
