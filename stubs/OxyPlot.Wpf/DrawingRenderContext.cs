// Stand-in for the OxyPlot.Wpf package (not served by any registry here): draws OxyPlot.Core's
// render calls into a WPF DrawingContext, for the stand-in Plot control and its PNG export.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal class DrawingRenderContext : ClippingRenderContext
    {
        private const string DefaultFont = "Segoe UI";

        private readonly DrawingContext dc;
        private bool clipped;

        public DrawingRenderContext(DrawingContext dc)
        {
            this.dc = dc;
            this.RendersToScreen = true;
        }

        /// <summary>
        /// This stub ignores edgeRenderingMode in DrawLine and DrawPolygon and always draws
        /// antialiased, unsnapped geometry. OxyPlot's own WPF render contexts use that argument to
        /// choose antialiasing or pixel snapping for edges.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            var pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if (pen != null && points.Count > 1)
            {
                this.dc.DrawGeometry(null, pen, CreateGeometry(points, false));
            }
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            var brush = CreateBrush(fill);
            var pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if ((brush != null || pen != null) && points.Count > 1)
            {
                this.dc.DrawGeometry(brush, pen, CreateGeometry(points, true));
            }
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible()) return;
            var formatted = CreateText(text, fontFamily, fontSize, fontWeight, CreateBrush(fill));
            if (maxSize.HasValue)
            {
                formatted.MaxTextWidth = System.Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = System.Math.Max(1, maxSize.Value.Height);
            }

            var dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            this.dc.PushTransform(new TranslateTransform(p.X, p.Y));
            this.dc.PushTransform(new RotateTransform(rotation));
            this.dc.DrawText(formatted, new Point(dx, dy));
            this.dc.Pop();
            this.dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            var formatted = CreateText(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        protected override void SetClip(OxyRect clippingRectangle)
        {
            this.ResetClip();
            this.dc.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            this.clipped = true;
        }

        /// <summary>
        /// Pops a clip left pushed, so the DrawingContext is balanced when drawing ends.
        /// </summary>
        public override void CleanUp()
        {
            this.ResetClip();
        }

        protected override void ResetClip()
        {
            if (!this.clipped) return;
            this.dc.Pop();
            this.clipped = false;
        }

        private static FormattedText CreateText(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var typeface = new Typeface(new FontFamily(fontFamily ?? DefaultFont), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)System.Math.Max(1, System.Math.Min(999, fontWeight))), FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize > 0 ? fontSize : 12, brush, 1.0);
        }

        private static Brush CreateBrush(OxyColor color)
        {
            return color.IsVisible() ? new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B)) : null;
        }

        private static Pen CreatePen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0) return null;
            var pen = new Pen(CreateBrush(stroke), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter
            };
            if (dashArray != null && dashArray.Length > 0)
            {
                pen.DashStyle = new DashStyle(dashArray, 0);
            }

            return pen;
        }

        private static Geometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                context.PolyLineTo(points.Skip(1).Select(point => new Point(point.X, point.Y)).ToList(), true, false);
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
