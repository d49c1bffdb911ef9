using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DRABETRO.UI.Controls.DrabetroTree
{
    /// <summary>
    /// The adorner that shows the node being dragged over the tree, painted with the node's brush at an offset.
    /// </summary>
    public class DragDropEffect : Adorner
    {
        /// <summary>
        /// Offsets are in the adorned element's coordinates. The size and brush stay fixed for the
        /// life of the adorner.
        /// </summary>
        private readonly Size _size;
        private readonly Brush _brush;
        private double _left;
        private double _top;

        public DragDropEffect(UIElement adornedElement, Size size, Brush brush)
            : base(adornedElement)
        {
            _size = size;
            _brush = brush;
            // Hit testing passes through the adorner, so the tree under the cursor receives
            // drag-over and drop, not this drawing.
            IsHitTestVisible = false;
        }

        public void SetOffsets(double left, double top)
        {
            _left = left;
            _top = top;
            // Parent is an AdornerLayer only once the adorner has been added. Before that, the
            // offsets are kept and used on the first render.
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
                layer.Update(AdornedElement);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_brush, null, new Rect(new Point(_left, _top), _size));
        }
    }

    /// <summary>
    /// The mouse position relative to a visual, read from the screen (it is right during a drag, when WPF's mouse events stop).
    /// </summary>
    public static class MouseUtilities
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Win32Point point);

        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse;
            GetCursorPos(out mouse);
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
