/*
 * A view that fills its bounds with BackgroundColor and, when StrokeWidth is positive, outlines
 * them with StrokeColor. With an empty CornerRadius the path is a plain rectangle; otherwise
 * DrawBezierPath curves each corner by its own amount. The properties are plain auto-properties,
 * so a change shows only on the next redraw.
 */
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls
{
    public class RoundedNSView : NSView
    {
        public LayoutParams CornerRadius { get; set; } = LayoutParams.Empty;
        public float StrokeWidth { get; set; }

        public NSColor StrokeColor { get; set; } = NSColor.Clear;

        public NSColor BackgroundColor { get; set; } = NSColor.Clear;

        public RoundedNSView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            NSGraphicsContext currentGContext = NSGraphicsContext.CurrentContext;
            WantsLayer = true;

            // Saving and restoring the graphics state keeps the fill color, stroke color and line
            // width set here from leaking into later drawing.
            currentGContext.SaveGraphicsState();

            NSBezierPath bezierPath = null;

            if(CornerRadius.IsEmpty)
            {
                bezierPath = NSBezierPath.FromRect(Bounds);
            }
            else
            {
                // CornerRadius.T, L, R and B are passed in that order, so T curves the corner at
                // the origin, L the one at (minX, maxY), R the one at (maxX, minY), and B the one
                // at (maxX, maxY).
                bezierPath = DrawBezierPath(Bounds, CornerRadius.T, CornerRadius.L, CornerRadius.R, CornerRadius.B);
            }

            BackgroundColor.SetFill();
            bezierPath.Fill();

            // The stroke is centered on the path, so half of its width lies outside the filled
            // shape.
            if(StrokeWidth > 0)
            {
                StrokeColor.SetStroke();
                bezierPath.LineWidth = StrokeWidth;
                bezierPath.Stroke();
            }
            currentGContext.RestoreGraphicsState();
        }

        /// <summary>
        /// At each corner a straight edge stops short by that corner's amount, then a cubic curve
        /// with both control points on the corner ends the same distance past it. For a 100x40 rect
        /// with amount 8: start at (8,0), line to (92,0), curve to (100,8), line to (100,32), and
        /// so on until the path closes.
        /// </summary>
        private NSBezierPath DrawBezierPath(CGRect rect,
            float curveTopLeft, float curveBottomLeft,
            float curverTopRight, float curveBottomRight)
        {
            var path = new NSBezierPath();
            CGPoint origin = new CGPoint(rect.GetMinX(), rect.GetMinY());
            path.MoveTo(new CGPoint(origin.X + curveTopLeft, origin.Y));

            CGPoint topright = new CGPoint(rect.GetMaxX(), rect.GetMinY());
            path.LineTo(new CGPoint(topright.X - curverTopRight, topright.Y));
            path.CurveTo(new CGPoint(topright.X, topright.Y + curverTopRight),
                topright, topright);
            CGPoint bottomright = new CGPoint(rect.GetMaxX(), rect.GetMaxY());
            path.LineTo(new CGPoint(bottomright.X, bottomright.Y - curveBottomRight));
            path.CurveTo(new CGPoint(bottomright.X - curveBottomRight, bottomright.Y),
                bottomright, bottomright);

            CGPoint bottomLeft = new CGPoint(rect.GetMinX(), rect.GetMaxY());
            path.LineTo(new CGPoint(bottomLeft.X + curveBottomLeft, bottomLeft.Y));
            path.CurveTo(new CGPoint(bottomLeft.X, bottomLeft.Y - curveBottomLeft),
            bottomLeft, bottomLeft);

            // Upper left
            path.LineTo(new CGPoint(origin.X, origin.Y + curveTopLeft));
            path.CurveTo(new CGPoint(origin.X + curveTopLeft, origin.Y),
            origin, origin);
            return path;
        }
    }
}
