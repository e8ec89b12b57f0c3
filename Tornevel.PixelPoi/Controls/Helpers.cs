/*
 * Draws an open circular arc onto a DrawingContext. DrawArc turns a center and radius into a
 * bounding square, and CreateArcDrawing builds the arc between two points on that ellipse as an
 * unfilled StreamGeometry that is only stroked.
 */
using Tornevel.PixelPoi.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tornevel.PixelPoi.Controls
{ 
    internal static class Helpers
    {
        /// <summary>
        /// Angles are in degrees. The geometry is drawn with a null brush, so only the pen outline
        /// appears.
        /// </summary>
        public static void DrawArc(this DrawingContext dc, Pen pen, Point center, double radius, double startDegrees, double sweepDegrees)
        {
            Rect ellipse = new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2);

            GeometryDrawing arc = CreateArcDrawing(ellipse, startDegrees, sweepDegrees);

            dc.DrawGeometry(null, pen, arc.Geometry);
        }

        private static GeometryDrawing CreateArcDrawing(Rect rect, double startDegrees, double sweepDegrees)
        {
            double startRadians = startDegrees * Math.PI / 180;
            double sweepRadians = sweepDegrees * Math.PI / 180;
            double xr = rect.Width / 2;
            double yr = rect.Height / 2;

            // The points come from the parametric ellipse form. WPF's y axis points down, so
            // growing angles move clockwise on screen. For example, rect (5,5,10,10) with start 0
            // and sweep 90 gives a start of (15,10) and an end of (10,15), directly below the
            // center.
            Point startPoint = new Point(rect.X + xr + (Math.Cos(startRadians) * xr), rect.Y + yr + (Math.Sin(startRadians) * yr));
            Point endPoint = new Point(rect.X + xr + (Math.Cos(startRadians + sweepRadians) * xr), rect.Y + yr + (Math.Sin(startRadians + sweepRadians) * yr));

            var geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                // Past 180 degrees, the longer of the two arcs joining the same endpoints has to
                // be chosen.
                bool isLargeArc = Math.Abs(sweepDegrees) > 180;
                SweepDirection sweeping = sweepDegrees < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;

                geometryContext.BeginFigure(startPoint, isFilled: false, isClosed: false);
                geometryContext.ArcTo(
                    endPoint,
                    new Size(xr, yr),
                    0,
                    isLargeArc,
                    sweeping,
                    true,
                    false);
            }

            return new GeometryDrawing { Geometry = geometry };
        }
    }
}
