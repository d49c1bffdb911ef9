/*
 * Keeps an observable list of header/value pairs for a dependency graph and, when a plotter is
 * given, pushes the whole list to that plotter after every change. Each list also holds format
 * strings used to render headers and values.
 */
using System;
using System.Collections.ObjectModel;

namespace ProValLS.BusinessRules
{
    public class DependencyGraphItems : ObservableCollection<ProValLS.BusinessRules.DependencyGraphItem>
    {
        public DependencyGraphItems(DependencyGraphType type, IDependencyPlotter plotter)
        {
            this.Type = type;
            this.Plotter = plotter;
            // Subscribes only when a plotter exists. With null, changes still raise
            // CollectionChanged for other listeners, but nothing is plotted.
            if (plotter != null)
                CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DependencyGraphItems_CollectionChanged);
        }

        void DependencyGraphItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Plotter != null)
                Plotter.SetData(this);
        }

        public DependencyGraphType Type { get; private set; }
        private IDependencyPlotter Plotter { get; set; }
        public string HeaderFormat { get; set; }
        public string ValueFormat { get; set; }

        public string FormatHeader(object header)
        {
            // The inner Format wraps HeaderFormat in a format item, for example "N2" gives
            // "{0:N2}", so a header of 1234.5 prints as 1,234.50 under an English culture.
            return string.Format(string.Format("{{0:{0}}}",HeaderFormat),header);
        }

        public string FormatValue(object value)
        {
            return string.Format(string.Format("{{0:{0}}}", ValueFormat), value);
        }
    }

    public class DependencyGraphItem
    {
        public DependencyGraphItem(object header, object value)
        {
            Header = header;
            Value = value;

        }

        public bool Original { get; set; }
        public object Header { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Converts Value with Convert.ToDecimal. A null Value, or one that fails to convert such
        /// as the text "abc", yields null instead of throwing.
        /// </summary>
        public decimal? DecimalValue
        {
            get
            {
                if (Value == null)
                {
                    return null;
                }
                try
                {
                    return Convert.ToDecimal(Value);
                }
                catch
                {
                    return null;
                }
            }
        }

        public override string ToString()
        {
            return $"{Header} = '{Value}'";
        }
    }
}
