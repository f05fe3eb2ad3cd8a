/*
 * Draws a small notification icon: a filled cloud outline with a red circle that shows a count.
 * DrawBadge creates an image of the requested size, locks focus on it so it becomes the current
 * graphics context, calls DrawNotiIcon, and then unlocks. DrawNotiIcon draws into whatever context
 * is current, so it only yields the badge when called between the lock and unlock. All shapes use
 * fixed point coordinates that do not depend on the size argument: at a smaller size part of the
 * drawing falls outside the image, and at a larger size the drawing occupies only part of it.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class BadgedIcon
    {
        #region Public Methods

        /// <summary>
        /// LockFocusFlipped(true) makes y grow downward, so the coordinates below are measured from
        /// the image's top-left corner. The int count becomes an nfloat when passed, and the red
        /// badge style is always requested.
        /// </summary>
        public static NSImage DrawBadge(int count, CGSize size)
        {
            var image = new NSImage(size);
            image.LockFocusFlipped(true);
            DrawNotiIcon(showRedNotification: true, numNotifications: count);
            image.UnlockFocus();

            return image;
        }

        #endregion

        #region Drawing Code

        /// <summary>
        /// showRedNotification picks a red badge when true and a blue one when false. The count is
        /// drawn as rounded text.
        /// </summary>
        private static void DrawNotiIcon(bool showRedNotification, nfloat numNotifications)
        {
            // The CoreGraphics context is taken up front so the text step can save state, clip and
            // restore around its drawing.
            CGContext context = NSGraphicsContext.CurrentContext.CGContext;

            // The cloud is white in dark mode and dark gray otherwise. The badge color below does
            // not depend on the appearance.
            NSColor backgroundColor = Amazon.CloudDrive.Helpers.UIExtensions.IsDarkMode()
                ? NSColor.White
                : NSColor.FromRgba(0.2f, 0.2f, 0.2f, 1.0f);
            
                NSColor notificationColor = showRedNotification
                    ? NSColor.FromRgba(0.882f, 0.024f, 0.0f, 1.0f)
                    : NSColor.FromRgba(0f, 0.6f, 0.976f, 1.0f);
            

            string notificationText;

            // Round just to be sure that truncation won't chop off the decimal point
            notificationText = NMath.Round(numNotifications).ToString();

            // Draw cloud
            // Generated from Sketch using PaintCode -> C# -> to_opencv.py

            {

                //// Bezier Drawing
                var bezierPath = new NSBezierPath();
                // The cloud is a single closed path with coordinates spanning roughly x 0 to 20
                // and y 1 to 14. It is filled once with the background color.
                bezierPath.MoveTo(new CGPoint(17.98f, 10.32f));
                bezierPath.CurveTo(new CGPoint(18.33f, 8.9f), new CGPoint(18.2f, 9.89f), new CGPoint(18.33f, 9.41f));
                bezierPath.CurveTo(new CGPoint(15.83f, 4.95f), new CGPoint(18.32f, 5.75f), new CGPoint(15.87f, 4.95f));
                bezierPath.CurveTo(new CGPoint(12.74f, 5.08f), new CGPoint(14.2f, 4.22f), new CGPoint(12.74f, 5.08f));
                bezierPath.CurveTo(new CGPoint(10f, 2.69f), new CGPoint(12.74f, 5.08f), new CGPoint(12.26f, 2.61f));
                bezierPath.CurveTo(new CGPoint(7.24f, 5.84f), new CGPoint(7.01f, 2.88f), new CGPoint(7.24f, 5.84f));
                bezierPath.CurveTo(new CGPoint(5.27f, 6.37f), new CGPoint(7.24f, 5.84f), new CGPoint(6.11f, 5.58f));
                bezierPath.CurveTo(new CGPoint(4.46f, 8.46f), new CGPoint(4.27f, 7.28f), new CGPoint(4.46f, 8.46f));
                bezierPath.CurveTo(new CGPoint(1.67f, 10.45f), new CGPoint(3.71f, 8.13f), new CGPoint(1.67f, 8.46f));
                bezierPath.CurveTo(new CGPoint(3.61f, 12.56f), new CGPoint(1.67f, 12.27f), new CGPoint(3.61f, 12.56f));
                bezierPath.LineTo(new CGPoint(7.84f, 12.56f));
                bezierPath.CurveTo(new CGPoint(7.78f, 13.42f), new CGPoint(7.8f, 12.84f), new CGPoint(7.78f, 13.13f));
                bezierPath.CurveTo(new CGPoint(7.8f, 13.97f), new CGPoint(7.78f, 13.61f), new CGPoint(7.79f, 13.79f));
                bezierPath.LineTo(new CGPoint(3.61f, 13.97f));
                bezierPath.CurveTo(new CGPoint(0f, 10.45f), new CGPoint(2f, 13.97f), new CGPoint(0f, 13.17f));
                bezierPath.CurveTo(new CGPoint(3.34f, 6.93f), new CGPoint(0f, 7.49f), new CGPoint(2.52f, 6.93f));
                bezierPath.CurveTo(new CGPoint(4.01f, 5.34f), new CGPoint(3.34f, 6.93f), new CGPoint(3.34f, 6.03f));
                bezierPath.CurveTo(new CGPoint(5.66f, 4.67f), new CGPoint(4.83f, 4.53f), new CGPoint(5.66f, 4.67f));
                bezierPath.CurveTo(new CGPoint(10f, 1f), new CGPoint(5.66f, 4.67f), new CGPoint(6.37f, 1f));
                bezierPath.CurveTo(new CGPoint(13.89f, 3.4f), new CGPoint(12.62f, 1f), new CGPoint(13.89f, 3.4f));
                bezierPath.CurveTo(new CGPoint(16.67f, 3.54f), new CGPoint(13.89f, 3.4f), new CGPoint(15.33f, 3.04f));
                bezierPath.CurveTo(new CGPoint(20f, 8.9f), new CGPoint(17.38f, 3.82f), new CGPoint(19.99f, 5.08f));
                bezierPath.CurveTo(new CGPoint(18.77f, 12.23f), new CGPoint(20f, 10.34f), new CGPoint(19.48f, 11.44f));
                bezierPath.CurveTo(new CGPoint(17.98f, 10.32f), new CGPoint(18.62f, 11.54f), new CGPoint(18.35f, 10.89f));
                bezierPath.ClosePath();

                // SetFill changes the context's current fill color, so this call must come before
                // Fill for the cloud to use the chosen color.
                backgroundColor.SetFill();
                bezierPath.Fill();
            }

            // Draw notification
            {
                // The circle spans x and y from 8.5 to 18.5, so it is painted over the cloud's
                // lower-right part and hides the cloud beneath it.
                var notificationCircle = NSBezierPath.FromOvalInRect(new CGRect(8.5f, 8.5f, 10f, 10f));
                notificationColor.SetFill();
                notificationCircle.Fill();

                // The text area is inset within the 10-point circle. Inflate with -1 on x trims 1
                // point from each side, turning (9.5, 9, 8, 8) into (10.5, 9, 6, 8).
                var textRect = new CGRect(9.5f, 9.0f, 8f, 8f);
                NSColor.White.SetFill();
                CGRect shrunkRect = CGRect.Inflate(textRect, -1, 0); // There's some unavoidable drawing padding, so scale down a bit more
                NSMutableParagraphStyle centeredPara = new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Center };
                {
                    var attrs = new NSStringAttributes()
                    {
                        Font = NSFont.SystemFontOfSize(8f),
                        ForegroundColor = NSColor.White,
                        ParagraphStyle = centeredPara,
                    };
                    // Measures the text in the 6-point width with unlimited height. Only the
                    // measured height is used, to center the text vertically.
                    var measuredSize = new NSString(notificationText).GetBoundingRect(new CGSize(shrunkRect.Width, nfloat.MaxValue), NSStringDrawingOptions.UsesLineFragmentOrigin, attrs, null);

                    // Can't use NSString.DrawInRect b/c X argument is ignored. Need to embed DrawAtPoint in SaveState -> ClipRect -> RestoreState magic
                    context.SaveState();
                    // Clipping to the shrunk rect cuts off any part of the text that is wider or
                    // taller than the rect, such as a long count; the text is not scaled to fit.
                    context.ClipToRect(shrunkRect);

                    // Vertical centering: y = 9 + (8 - h) / 2. A measured height of 10 gives y =
                    // 8, so the text extends 1 point past each edge of the clip rect and is
                    // trimmed there. Horizontal centering comes from the paragraph style.
                    CGRect paddedDrawingRect = new CGRect(shrunkRect.GetMinX(), shrunkRect.GetMinY() + (shrunkRect.Height - measuredSize.Height) / 2f, shrunkRect.Width, measuredSize.Height);
                    new NSString(notificationText).DrawString(paddedDrawingRect, attrs.Dictionary);

                    // Restoring state removes the clip, so anything drawn afterwards in this
                    // context is not clipped to the badge.
                    context.RestoreState();
                }
            }
        }

        #endregion
    }
}
