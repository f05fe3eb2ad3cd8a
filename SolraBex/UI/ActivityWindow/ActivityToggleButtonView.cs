/*
 * Draws a clickable section header for the activity window: a header label near the leading edge,
 * an info label in the center, and a small triangle caret at the left that points right when
 * inactive and down when active. Activate and Deactivate flip the shared _isActive flag, change
 * font and background, and request a redraw so DrawRect picks the caret shape. A tracking area
 * over the bounds drives MouseEntered and MouseExited, which set _isHovering and rerun
 * ResetCursorRects to apply the hover background to inactive headers and the pointing-hand cursor.
 * MouseUp pushes a Unit through Clicked for subscribers.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AppKit;
using CoreGraphics;
using static Amazon.CloudDrive.Constants;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.PreferencesWindow;
using System.Reactive.Disposables;
using Amazon.CloudDrive.UI.Helpers;
using System.Linq.Expressions;
using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityToggleButtonView : NSView
    {
        /// <summary>
        /// Replaced on every UpdateTrackingAreas call; kept so the previous area can be removed
        /// before the new one is added.
        /// </summary>
        NSTrackingArea _mouseTrackingArea;
        /// <summary>
        /// Backs the public Clicked stream; each MouseUp pushes one Unit into it.
        /// </summary>
        SubjectLite<Unit> _clicked;
        /// <summary>
        /// True between Activate and Deactivate; it selects the caret shape in DrawRect and stops
        /// hover handling from overwriting the active background.
        /// </summary>
        bool _isActive;
        /// <summary>
        /// Set by mouse enter and exit events and read only by ResetCursorRects.
        /// </summary>
        bool _isHovering;
        NSTextField _headerTextView;
        NSTextField _infoTextView;
        private static readonly NSColor CaretColor = FromHex(106, 115, 122, 255);

        public ActivityToggleButtonView()
        {
            Initialize();
        }

        public string HeaderText
        {
            get => _headerTextView.StringValue;
            set => _headerTextView.StringValue = value;
        }

        public string InfoText
        {
            get => _infoTextView.StringValue;
            set => _infoTextView.StringValue = value;
        }

        public void Activate()
        {
            // NeedsDisplay below makes AppKit call DrawRect again, so the caret switches to the
            // downward shape.
            _isActive = true;
            this.SetBackgroundColor(BackupHoverRowColor);
            _headerTextView.Font = NSFont.BoldSystemFontOfSize(12);
            NeedsDisplay = true;
        }

        public void Deactivate()
        {
            // This does not consult _isHovering, so the background turns white even while the
            // pointer is still over the view.
            _isActive = false;
            this.SetBackgroundColor(NSColor.White);
            _headerTextView.Font = NSFont.SystemFontOfSize(12);
            NeedsDisplay = true;
        }

        public IObservable<Unit> Clicked => _clicked;

        void Initialize()
        {
            // Size and position come from constraints set by whoever hosts the view, so
            // autoresizing masks must not add conflicting ones.
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(NSColor.White);
            Layer.BorderWidth = 0.5f;
            Layer.BorderColor = BackButtonHoverColor.CGColor;
            // Created before any mouse event can arrive, so MouseUp never sees a null subject.
            _clicked = new SubjectLite<Unit>();

            CreateAndAddViews();
        }

        void CreateAndAddViews()
        {
            _headerTextView = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(12),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = string.Empty,
                Identifier = nameof(_headerTextView),
                TextColor = NormalFontColor,
            };

            _infoTextView = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(11),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = string.Empty,
                Identifier = nameof(_infoTextView),
                TextColor = LightFontColor,
            };

            AddSubview(_headerTextView);
            AddSubview(_infoTextView);

            // The 34-point leading inset keeps the header label clear of the caret, which DrawRect
            // draws between x = 15 and x = 25 for a full redraw; the info label is centered on
            // both axes.
            AddConstraints(new[] {
                NSLayoutConstraint.Create (_headerTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterY,1,0),

                NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.Leading , NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 34),
               
                NSLayoutConstraint.Create (_infoTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterY,1,0),

                NSLayoutConstraint.Create(_infoTextView, NSLayoutAttribute.CenterX , NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),

            });
        }

        /// <summary>
        /// Right-pointing caret with its tip at (posX, posY) and its flat side 5 points to the
        /// left; for example, tip (20, 20.5) gives the other corners (15, 15.5) and (15, 25.5).
        /// </summary>
        void DrawCollapsedTriangle(nfloat posX, nfloat posY)
        {

            var path = new NSBezierPath();

            path.MoveTo(new CGPoint(posX, posY));
            path.LineTo(new CGPoint(posX - 5, posY - 5));
            path.LineTo(new CGPoint(posX - 5, posY + 5));
            path.LineTo(new CGPoint(posX, posY));

            CaretColor.SetFill();
            path.Fill();
        }

        /// <summary>
        /// Caret with its apex 5 points below posY and a 10-point base at posY, which points down
        /// in the default unflipped coordinates; for example, posX 20 and posY 20.5 give apex (20,
        /// 15.5) and a base from (15, 20.5) to (25, 20.5).
        /// </summary>
        void DrawExpandedTriangle(nfloat posX, nfloat posY)
        {
            var path = new NSBezierPath();

            path.MoveTo(new CGPoint(posX, posY - 5));
            path.LineTo(new CGPoint(posX - 5, posY));
            path.LineTo(new CGPoint(posX + 5, posY));
            path.LineTo(new CGPoint(posX, posY - 5));

            CaretColor.SetFill();
            path.Fill();
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // The caret sits 20 points in from the dirty rectangle's left edge and halfway up it;
            // a full redraw of a 41-point header at origin puts the tip at (20, 20.5).
            var posX = dirtyRect.X + 20;
            var posY = dirtyRect.Y + (dirtyRect.Height / 2);

            // Saving and restoring the context keeps the caret fill color from carrying over into
            // the base drawing.
            NSGraphicsContext.CurrentContext.CGContext.SaveState();

            if (_isActive)
            {
                DrawExpandedTriangle(posX, posY);
            }
            else
            {
                DrawCollapsedTriangle(posX, posY);
            }

            NSGraphicsContext.CurrentContext.CGContext.RestoreState();
            base.DrawRect(dirtyRect);
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // Removing the old area first stops areas from piling up each time AppKit recomputes
            // tracking, for example after a resize.
            if (_mouseTrackingArea != null)
            {
                RemoveTrackingArea(_mouseTrackingArea);
            }

            // Covers the current Bounds; ActiveAlways delivers enter and exit events even when the
            // window is not key.
            _mouseTrackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.ActiveAlways
                | NSTrackingAreaOptions.MouseEnteredAndExited,
                owner: this, userInfo: null);

            AddTrackingArea(_mouseTrackingArea);
        }


        public override void MouseEntered(NSEvent theEvent)
        {
            Guard.RequireArgumentNotNull(nameof(theEvent), theEvent);

            _isHovering = true;

            // Calling ResetCursorRects directly applies the hover background at once instead of
            // waiting for AppKit to rebuild cursor rects.
            ResetCursorRects();
            base.MouseEntered(theEvent);

        }

        public override void MouseExited(NSEvent theEvent)
        {
            Guard.RequireArgumentNotNull(nameof(theEvent), theEvent);

            _isHovering = false;

            ResetCursorRects();
            base.MouseExited(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            Guard.RequireArgumentNotNull(nameof(theEvent), theEvent);
            // Every mouse-up inside the view emits a click, whether or not this header is already
            // active.
            _clicked.OnNext(Unit.Default);
            base.MouseUp(theEvent);
        }

        /// <summary>
        /// Active headers keep the background set by Activate; only inactive ones switch between
        /// the hover color and white, while the pointing-hand cursor rect is added during hover and
        /// removed otherwise.
        /// </summary>
        public override void ResetCursorRects()
        {
            if (_isHovering)
            {
                if (!_isActive)
                {
                    this.SetBackgroundColor(BackupHoverRowColor);
                }
                AddCursorRect(Bounds, NSCursor.PointingHandCursor);
            }
            else
            {
                if (!_isActive)
                {
                    this.SetBackgroundColor(NSColor.White);
                }
                RemoveCursorRect(Bounds, NSCursor.PointingHandCursor);
            }
            base.ResetCursorRects();
        }

        /// <summary>
        /// The text fields are disposed only on explicit disposal, but their references are cleared
        /// in both paths, so HeaderText and InfoText throw afterwards because they dereference
        /// those fields.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _headerTextView?.Dispose();
                _infoTextView?.Dispose();
            }

            _headerTextView = null;
            _infoTextView = null;

            base.Dispose(disposing);
        }
    }
}
