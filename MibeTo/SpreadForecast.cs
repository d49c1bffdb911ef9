/*
 * Edits a curve through points on a 0..1 square drawn onto a canvas. Initialise sorts the points
 * by X, marks the first and last as Start and End, stores them in an observable collection whose
 * changes are re-raised as CollectionChanged, and calls Draw, which rebuilds the canvas: grid
 * lines, a Catmull-Rom curve and one tagged ellipse per point. The mouse handlers find a point
 * through that tag; a drag moves the stored point and redraws at each move, raising
 * PointChangedEvent on release. Adding and deleting only raise events; the collection changes when
 * the owner calls Initialise again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MibeTo
{
    /// <summary>
    /// A point given to a SpreadForecast: its id, the object it comes from, and where it is (0..1 on both axes).
    /// </summary>
    public class PointHelper
    {
        public PointHelper(Guid id, object tag, Point point)
        {
            ID = id;
            Tag = tag;
            Point = point;
        }

        public Guid ID { get; private set; }
        public object Tag { get; private set; }
        public Point Point { get; private set; }
    }

    /// <summary>
    /// A point of the curve of a SpreadForecast. The first and last points (Start, End) only move up and down.
    /// </summary>
    public class BezierPoint
    {
        public BezierPoint(PointHelper helper, PointType type)
        {
            ID = helper.ID;
            Tag = helper.Tag;
            Point = helper.Point;
            Type = type;
            // Only Normal points may move sideways; Start and End keep their X while dragged, so
            // the ends of the curve stay where Initialise put them.
            Movements = type == PointType.Normal ? MovementsAllowed.All : MovementsAllowed.Vertical;
        }

        public Guid ID { get; private set; }
        public object Tag { get; private set; }
        public Point Point { get; set; }
        public PointType Type { get; private set; }
        public MovementsAllowed Movements { get; private set; }
    }

    /// <summary>
    /// The editor of a cost spreading curve: a smooth curve through its points (x: time, y: share, both 0..1) over a grid.
    /// Unless IsReadOnly, a point is dragged with the mouse (PointChangedEvent when it is let go), a double click on
    /// the grid adds a point (AddNewPointEvent, up to MaxNumberPoints) and a right click on a middle point deletes it
    /// (DeletePointEvent). The owner answers by giving the points again to Initialise.
    /// </summary>
    public class SpreadForecast : UserControl, IAddNewPointEvent, IDeletePointEvent, IPointChangedEvent, INotifyCollectionChanged
    {
        /// <summary>
        /// A Transparent background, unlike none at all, makes the empty parts of the canvas answer
        /// to the mouse, which the double click that adds a point needs; ClipToBounds hides
        /// whatever is drawn outside.
        /// </summary>
        private readonly Canvas _canvas = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };
        private readonly ObservableCollection<BezierPoint> _points = new ObservableCollection<BezierPoint>();
        /// <summary>
        /// The point being dragged: set when the left button goes down on an ellipse, cleared on
        /// release and by Initialise; null means no drag is going on.
        /// </summary>
        private BezierPoint _dragged;

        public event AddNewPointEventHandler AddNewPointEvent;
        public event DeletePointEventHandler DeletePointEvent;
        public event PointChangedEventHandler PointChangedEvent;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public SpreadForecast()
        {
            PathStroke = Brushes.Black;
            PathStrokeThickness = 1;
            EllipseFill = Brushes.White;
            EllipseStroke = Brushes.Black;
            EllipseStrokeThickness = 1;
            XAxisDivisions = 1;
            YAxisDivisions = 1;
            MaxNumberPoints = int.MaxValue;

            // Re-raised with the control as sender, so listeners see the SpreadForecast and not
            // its private collection.
            _points.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
            _canvas.SizeChanged += (s, e) => Draw();
            _canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;
            _canvas.MouseRightButtonDown += Canvas_MouseRightButtonDown;
            Content = _canvas;
        }

        public Brush PathStroke { get; set; }
        public double PathStrokeThickness { get; set; }
        public Brush EllipseFill { get; set; }
        public Brush EllipseStroke { get; set; }
        public double EllipseStrokeThickness { get; set; }
        public int XAxisDivisions { get; set; }
        public int YAxisDivisions { get; set; }
        public bool ShowGridLines { get; set; }
        public int MaxNumberPoints { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Shows the curve through these points.
        /// </summary>
        public void Initialise(List<PointHelper> points)
        {
            _dragged = null;
            _points.Clear();
            // OrderBy keeps the given order for equal X. Three points at X 0, 0.4 and 1 become
            // Start, Normal, End; a single point is only Start, and two points have no Normal
            // point between them.
            List<PointHelper> sorted = points.OrderBy(p => p.Point.X).ToList();
            for (int i = 0; i < sorted.Count; i++)
                _points.Add(new BezierPoint(sorted[i], i == 0 ? PointType.Start : i == sorted.Count - 1 ? PointType.End : PointType.Normal));
            Draw();
        }

        private Point ToScreen(Point p)
        {
            // Y is flipped so that 1 is at the top: on a 200 by 100 canvas, (0.25, 0.8) lands at
            // (50, 20).
            return new Point(p.X * _canvas.ActualWidth, (1 - p.Y) * _canvas.ActualHeight);
        }

        private Point FromScreen(Point p)
        {
            // A floor of 1 keeps an unmeasured canvas from dividing by zero, and the result is
            // clamped to 0..1: y = 150 on a height of 100 gives 1 - 1.5 = -0.5, stored as 0.
            double width = Math.Max(_canvas.ActualWidth, 1), height = Math.Max(_canvas.ActualHeight, 1);
            return new Point(Math.Min(1, Math.Max(0, p.X / width)), Math.Min(1, Math.Max(0, 1 - p.Y / height)));
        }

        private void Draw()
        {
            _canvas.Children.Clear();
            double width = _canvas.ActualWidth, height = _canvas.ActualHeight;

            if (ShowGridLines)
            {
                // Divisions + 1 lines, both edges included: 4 divisions on a width of 200 put
                // lines at 0, 50, 100, 150 and 200.
                for (int i = 0; i <= XAxisDivisions; i++)
                    _canvas.Children.Add(new Line { X1 = width * i / XAxisDivisions, X2 = width * i / XAxisDivisions, Y1 = 0, Y2 = height, Stroke = Brushes.LightGray });
                for (int i = 0; i <= YAxisDivisions; i++)
                    _canvas.Children.Add(new Line { X1 = 0, X2 = width, Y1 = height * i / YAxisDivisions, Y2 = height * i / YAxisDivisions, Stroke = Brushes.LightGray });
            }

            // CurveThrough reads points[0] and a curve needs two points, so a single point shows
            // only its ellipse. The curve is added before the ellipses so that they lie on top of
            // it and receive the clicks.
            if (_points.Count > 1)
                _canvas.Children.Add(new Path { Data = CurveThrough(_points.Select(p => ToScreen(p.Point)).ToList()), Stroke = PathStroke, StrokeThickness = PathStrokeThickness });

            foreach (BezierPoint point in _points)
            {
                Point p = ToScreen(point.Point);
                Ellipse ellipse = new Ellipse { Width = 10, Height = 10, Fill = EllipseFill, Stroke = EllipseStroke, StrokeThickness = EllipseStrokeThickness, Tag = point };
                Canvas.SetLeft(ellipse, p.X - 5);
                Canvas.SetTop(ellipse, p.Y - 5);
                _canvas.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// A smooth curve through the points: cubic Bézier segments whose control points follow the neighbours (Catmull-Rom).
        /// </summary>
        private static Geometry CurveThrough(List<Point> points)
        {
            PathFigure figure = new PathFigure { StartPoint = points[0] };
            for (int i = 0; i < points.Count - 1; i++)
            {
                Point p0 = points[Math.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Math.Min(i + 2, points.Count - 1)];
                // Each control point sits one sixth of the neighbours' difference away from its
                // end, which turns a Catmull-Rom segment into a cubic Bézier. In the first segment
                // p0 is p1, so with p1 = (0,0) and p2 = (60,30), c1 = (10,5).
                Point c1 = new Point(p1.X + (p2.X - p0.X) / 6, p1.Y + (p2.Y - p0.Y) / 6);
                Point c2 = new Point(p2.X - (p3.X - p1.X) / 6, p2.Y - (p3.Y - p1.Y) / 6);
                figure.Segments.Add(new BezierSegment(c1, c2, p2, true));
            }
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        private static BezierPoint PointAt(MouseEventArgs e)
        {
            Ellipse ellipse = e.OriginalSource as Ellipse;
            return ellipse == null ? null : ellipse.Tag as BezierPoint;
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly)
                return;

            // A press on an ellipse starts a drag. A double press anywhere else, while there are
            // fewer than MaxNumberPoints points, sends the clamped 0..1 position with Guid.Empty
            // as id; the new point appears only once the owner calls Initialise.
            BezierPoint point = PointAt(e);
            if (point != null)
            {
                _dragged = point;
                // Capturing the mouse keeps move and up events coming to the canvas when the
                // pointer leaves it; FromScreen then clamps the position to the edges.
                _canvas.CaptureMouse();
            }
            else if (e.ClickCount == 2 && _points.Count < MaxNumberPoints)
                AddNewPointEvent?.Invoke(this, new PointEventArgs(Guid.Empty, FromScreen(e.GetPosition(_canvas))));
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragged == null)
                return;

            Point p = FromScreen(e.GetPosition(_canvas));
            // Only Normal points reach the clamp below, and Initialise never puts a Normal point
            // first or last, so index - 1 and index + 1 both exist.
            int index = _points.IndexOf(_dragged);
            double x = _dragged.Point.X;
            if (_dragged.Movements == MovementsAllowed.All)
                x = Math.Min(Math.Max(p.X, _points[index - 1].Point.X), _points[index + 1].Point.X);
            _dragged.Point = new Point(x, _dragged.Movements == MovementsAllowed.Horizontal ? _dragged.Point.Y : p.Y);
            Draw();
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragged == null)
                return;

            BezierPoint point = _dragged;
            _dragged = null;
            _canvas.ReleaseMouseCapture();
            PointChangedEvent?.Invoke(this, new PointEventArgs(point.ID, point.Point));
        }

        private void Canvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            BezierPoint point = PointAt(e);
            // Start and End cannot be deleted, so the curve keeps its two ends.
            if (!IsReadOnly && point != null && point.Type == PointType.Normal)
                DeletePointEvent?.Invoke(this, new PointEventArgs(point.ID, point.Point));
        }
    }
}
