/*
 * Shows an appraisal's chart: a DockPanel with the legend on top, the x-axis title below and the
 * chart in a horizontally scrolling viewer filling the rest. Setting SeriesCollection hands the
 * list to the chart and rebuilds the legend, colouring each entry by its series index through
 * BrushOf, the same brush the chart uses. LightChart sizes itself to ScaleX times the width it is
 * offered. OnRender derives the x range and a y scale for each axis from the visible series, then
 * draws scale labels, bars and lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LandscapeHelper;

namespace ProValPlugin
{
    /// <summary>
    /// The chart tab of an appraisal (its long-term or development cashflow): the series of SeriesCollection drawn
    /// by the chart, a legend above and the title of the x axis below.
    /// </summary>
    public class LightChartUC : UserControl
    {
        private readonly WrapPanel _legend = new WrapPanel { Margin = new Thickness(4) };
        private readonly TextBlock _xTitle = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) };
        private List<SeriesInfo> _series = new List<SeriesInfo>();

        /// <summary>
        /// The chart is created here, before SeriesCollection can be set, because its setter writes
        /// to chart.Series.
        /// </summary>
        public LightChartUC(object appraisal)
        {
            DataContext = appraisal;
            chart = new LightChart();
            DockPanel.SetDock(_legend, Dock.Top);
            DockPanel.SetDock(_xTitle, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(_legend);
            panel.Children.Add(_xTitle);
            // Added last, so it fills the space left between legend and title. Vertical scrolling
            // is disabled, so the chart is measured at the viewer's height, but its width is
            // unbounded, so MeasureOverride falls back to 800.
            panel.Children.Add(new ScrollViewer { Content = chart, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled });
            Content = panel;
        }

        public LightChart chart;

        public string XTitle
        {
            get { return _xTitle.Text; }
            set { _xTitle.Text = value; }
        }

        public List<SeriesInfo> SeriesCollection
        {
            get { return _series; }
            set
            {
                _series = value ?? new List<SeriesInfo>();
                chart.Series = _series;
                _legend.Children.Clear();
                // Hidden series get no legend entry but still use up their index, so each colour
                // stays matched to its series in the chart.
                for (int i = 0; i < _series.Count; i++)
                {
                    if (!_series[i].IsVisible)
                        continue;
                    var item = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 12, 0) };
                    item.Children.Add(new Rectangle { Width = 12, Height = 12, Fill = LightChart.BrushOf(i), Margin = new Thickness(0, 0, 4, 0) });
                    item.Children.Add(new TextBlock { Text = _series[i].DisplayName });
                    _legend.Children.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Draws series of points: bars side by side, lines over them; series on the secondary axis against a scale of
    /// their own at the right. ScaleX times the width of the view is the width of the chart.
    /// </summary>
    public class LightChart : FrameworkElement
    {
        /// <summary>
        /// BrushOf wraps round the eight brushes: series 9 gets 9 % 8 = 1, IndianRed, the same as
        /// series 1.
        /// </summary>
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.Goldenrod, Brushes.MediumPurple, Brushes.DarkOrange, Brushes.Teal, Brushes.SlateGray };
        /// <summary>
        /// Space kept free for the primary-scale labels on the left, the secondary-scale labels on
        /// the right and the x labels below.
        /// </summary>
        private const double Left = 70, Right = 70, Top = 10, Bottom = 24;
        private List<SeriesInfo> _series = new List<SeriesInfo>();
        private double _scaleX = 1;

        public static Brush BrushOf(int index)
        {
            return Palette[index % Palette.Length];
        }

        public List<SeriesInfo> Series
        {
            get { return _series; }
            set { _series = value ?? new List<SeriesInfo>(); InvalidateVisual(); }
        }

        public double ScaleX
        {
            get { return _scaleX; }
            // A zero or negative value becomes 1. InvalidateMeasure is called because
            // MeasureOverride's size depends on this value.
            set { _scaleX = value > 0 ? value : 1; InvalidateMeasure(); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With an unbounded width and a ScaleX of 2, the chart asks for 1600 pixels.
            double width = double.IsInfinity(availableSize.Width) ? 800 : availableSize.Width;
            double height = double.IsInfinity(availableSize.Height) ? 400 : availableSize.Height;
            return new Size(width * ScaleX, height);
        }

        private static bool IsSecondary(SeriesInfo series)
        {
            return series.YAxis == YAxis.Secondary || series.YAxis == YAxis.right || series.Type == SeriesType.ltv;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Series with no points are left out, so Min and Max below never run on an empty
            // sequence.
            var visible = _series.Where(s => s.IsVisible && s.Points.Count > 0).ToList();
            double width = ActualWidth - Left - Right, height = ActualHeight - Top - Bottom;
            if (visible.Count == 0 || width <= 0 || height <= 0)
                return;

            double minX = visible.Min(s => s.Points.Min(p => p.X)), maxX = visible.Max(s => s.Points.Max(p => p.X));
            // Each integer x gets one slot: x from 1 to 10 in 500 pixels gives a step of 50. Lines
            // and labels sit at the centre of the slot (x + 0.5).
            double step = width / (maxX - minX + 1);
            var pen = new Pen(Brushes.Gray, 1);
            dc.DrawLine(pen, new Point(Left, Top + height), new Point(Left + width, Top + height));

            var scales = new Dictionary<bool, Tuple<double, double>>();
            foreach (bool secondary in new[] { false, true })
            {
                var points = visible.Where(s => IsSecondary(s) == secondary).SelectMany(s => s.Points).ToList();
                if (points.Count == 0)
                    continue;
                // The range always includes zero, so bars grow from a zero line. If all values are
                // equal, for example all 0, max becomes 1, so Y never divides by zero.
                double min = Math.Min(0, points.Min(p => p.YValue)), max = Math.Max(0, points.Max(p => p.YValue));
                if (max == min)
                    max = min + 1;
                scales[secondary] = Tuple.Create(min, max);
                string format = visible.First(s => IsSecondary(s) == secondary).YFormat;
                // Five labels at quarters: with a min of -100 and a max of 300 they read -100, 0,
                // 100, 200 and 300.
                for (int i = 0; i <= 4; i++)
                {
                    double value = min + (max - min) * i / 4;
                    var label = Text(value.ToString(format, CultureInfo.CurrentCulture));
                    double y = Y(value, min, max, height) - label.Height / 2;
                    dc.DrawText(label, new Point(secondary ? Left + width + 4 : Left - label.Width - 4, y));
                }
            }

            // Keeps x labels about 30 pixels apart: a step of 12 gives ceil(2.5) = 3, a label
            // every third x.
            int labelEvery = Math.Max(1, (int)Math.Ceiling(30 / step));
            for (double x = minX; x <= maxX; x += labelEvery)
            {
                var label = Text(x.ToString("0", CultureInfo.CurrentCulture));
                dc.DrawText(label, new Point(Left + (x - minX + 0.5) * step - label.Width / 2, Top + height + 4));
            }

            var bars = visible.Where(s => s.Type == SeriesType.Bar || s.Type == SeriesType.Column).ToList();
            foreach (SeriesInfo series in visible)
            {
                // Each visible series has points on its axis, so that axis has an entry in scales.
                var scale = scales[IsSecondary(series)];
                Brush brush = BrushOf(_series.IndexOf(series));
                double zero = Y(0, scale.Item1, scale.Item2, height);
                int bar = bars.IndexOf(series);
                if (bar >= 0)
                {
                    // The bar series share the middle 80% of a slot. With a step of 50 and two bar
                    // series, each bar is 20 wide, and the second starts 5 + 20 pixels into the
                    // slot.
                    double barWidth = step * 0.8 / bars.Count;
                    foreach (SeriesPoint p in series.Points)
                    {
                        double y = Y(p.YValue, scale.Item1, scale.Item2, height);
                        // The rectangle runs between the value and zero, so negative values hang
                        // below the zero line.
                        dc.DrawRectangle(brush, null, new Rect(Left + (p.X - minX) * step + step * 0.1 + bar * barWidth, Math.Min(y, zero), barWidth, Math.Abs(zero - y)));
                    }
                }
                else
                {
                    var line = new Pen(brush, 2);
                    // Sorted by X so that segments join neighbouring points; a series with one
                    // point draws no line.
                    var ordered = series.Points.OrderBy(p => p.X).ToList();
                    for (int i = 1; i < ordered.Count; i++)
                        dc.DrawLine(line,
                            new Point(Left + (ordered[i - 1].X - minX + 0.5) * step, Y(ordered[i - 1].YValue, scale.Item1, scale.Item2, height)),
                            new Point(Left + (ordered[i].X - minX + 0.5) * step, Y(ordered[i].YValue, scale.Item1, scale.Item2, height)));
                }
            }
        }

        private static double Y(double value, double min, double max, double height)
        {
            // Maps min to the bottom of the plot and max to its top: with a height of 100, a scale
            // from 0 to 200 and a value of 50, the point is Top + 75.
            return Top + height - (value - min) / (max - min) * height;
        }

        private FormattedText Text(string text)
        {
            // PixelsPerDip comes from this element's DPI, so the labels are sized to match the
            // display.
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
