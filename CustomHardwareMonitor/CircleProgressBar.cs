using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// 円形プログレスバーの描画
    /// </summary>
    internal static class CircleProgressBar
    {
        /// <summary>
        /// Draws the ring into path. front true gives the arc from 12 o'clock clockwise over
        /// percent of the circle, false the rest of the ring. The centre and radius come from the
        /// grid holding the path, less the path's StrokeThickness, so the stroke stays inside.
        /// </summary>
        internal static void SetValue(ref Path path, double percent, bool front)
        {
            FrameworkElement grid = (FrameworkElement)path.Parent;
            double size = Math.Min(grid.ActualWidth, grid.ActualHeight);
            double radius = (size - path.StrokeThickness) / 2;
            percent = Math.Max(0, Math.Min(100, percent));
            if (radius <= 0)
            {
                path.Data = null;
                return;
            }
            Point center = new Point(grid.ActualWidth / 2, grid.ActualHeight / 2);
            double start = front ? 0 : percent;
            double sweep = front ? percent : 100 - percent;
            if (sweep <= 0)
            {
                path.Data = null;
            }
            else if (sweep >= 100)
            {
                path.Data = new EllipseGeometry(center, radius, radius);
            }
            else
            {
                PathFigure figure = new PathFigure { StartPoint = PointOnRing(center, radius, start), IsClosed = false };
                figure.Segments.Add(new ArcSegment(PointOnRing(center, radius, start + sweep), new Size(radius, radius), 0, sweep > 50, SweepDirection.Clockwise, true));
                PathGeometry geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                path.Data = geometry;
            }
        }

        /// <summary>
        /// The point at percent of the way round, clockwise from 12 o'clock.
        /// </summary>
        private static Point PointOnRing(Point center, double radius, double percent)
        {
            double angle = percent / 100 * 2 * Math.PI;
            return new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
        }
    }
}
