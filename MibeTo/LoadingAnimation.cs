/*
 * Builds a spinner in code: a 20 by 20 canvas holding a three-quarter circular arc, which a
 * rotation turns through a full circle every second without end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MibeTo
{
    /// <summary>
    /// A turning arc, shown while something is being computed.
    /// </summary>
    public class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            // Rotating about 10,10, the centre of both the canvas and the arc's circle, keeps the
            // arc spinning in place.
            RotateTransform rotation = new RotateTransform(0, 10, 10);
            Path arc = new Path
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 3,
                Data = Geometry.Parse("M 10,2 A 8,8 0 1 1 2,10"),
                RenderTransform = rotation
            };
            Content = new Canvas { Width = 20, Height = 20, Children = { arc } };
            rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
