/*
 * An AppKit view that shows one photo in a fixed 400 by 225 area, with a black overlay and year
 * navigation buttons that appear while the mouse is over the photo. LoadState drives each change:
 * it slides the old photo out and the new one in, waits for that animation to finish, then
 * relabels the three year buttons. A tracking area rebuilt in UpdateTrackingAreas sends mouse
 * enter and exit events to UpdateHoverState, which shows or hides the buttons and overlay. An
 * optional centered text overlay can be added with ToggleWecomeView; it fades out on request or is
 * removed at once on hover. Dispose sets a flag that LoadState checks after its await, because the
 * view can be torn down while a slide is running.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.TabControls;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class ThisDayCell : NSView
    {
        /// <summary>
        /// Alpha given to the black overlay while hovering; it is 0 at all other times.
        /// </summary>
        const float MaskOverlayOpacity = 0.3f;

        /// <summary>
        /// Shadow handed to each welcome overlay view; disposed together with the cell.
        /// </summary>
        readonly NSShadow BoxShadow = new NSShadow
        {
            ShadowColor = UIExtensions.WindowChromeColor,
            ShadowBlurRadius = 6f
        };

        /// <summary>
        /// Set at the very start of Dispose so that a LoadState still awaiting its animation stops
        /// before touching the nulled buttons.
        /// </summary>
        bool AlreadyDisposed;

        /// <summary>
        /// Static, so every cell shares the same two arrow images.
        /// </summary>
        static readonly NSImage BackNavIcon = NSImage.ImageNamed("back-nav-arrow-white22");
        static readonly NSImage ForwardNavIcon = NSImage.ImageNamed("forward-nav-arrow-white22");

        NSImageView _thisDayPhotoView;
        /// <summary>
        /// Both transition layers exist only while a slide runs; they sit on top of the photo
        /// view's layer and are detached by RemovePhotoLoadingAnimation.
        /// </summary>
        CALayer _newPhotoLayer;
        CALayer _previousPhotoLayer;
        
        NSView _maskOverlayView;
        ThisDayYearsNavButton _previousYearButton;
        DriveButton _currentYearButton;
        ThisDayYearsNavButton _nextYearButton;
        ThisDayOverlayTextView _welcomeView;
        /// <summary>
        /// Kept so the two centering constraints added with the welcome view can be removed from
        /// this cell when the view goes away.
        /// </summary>
        NSLayoutConstraint[] _welcomeViewConstraints;
        CALayer _welcomeViewAnimationLayer;

        /// <summary>
        /// Replaced on every UpdateTrackingAreas call, so the cell holds at most one area of its
        /// own.
        /// </summary>
        NSTrackingArea _photoViewTrackingArea;

        public ThisDayCell()
        {
            AddViews();
        }

        void AddViews()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            _thisDayPhotoView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_thisDayPhotoView),
                ImageScaling = NSImageScale.ProportionallyDown
            };

            AddSubview(_thisDayPhotoView);

            // Starts fully transparent; added after the photo view so it draws above it, and the
            // buttons are added after it so they stay above the dark tint.
            _maskOverlayView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_maskOverlayView),
                WantsLayer = true,
                AlphaValue = 0
            };

            _maskOverlayView.SetBackgroundColor(NSColor.Black);

            AddSubview(_maskOverlayView);

            // Both navigation buttons start hidden; on hover each is shown only if UpdateButtons
            // left it enabled.
            _previousYearButton = new ThisDayYearsNavButton
            {
                Image = BackNavIcon,
                ImagePosition = NSCellImagePosition.ImageLeft,
                Hidden = true
            };

            _nextYearButton = new ThisDayYearsNavButton
            {
                Image = ForwardNavIcon,
                ImagePosition = NSCellImagePosition.ImageRight,
                Hidden = true
            };

            AddSubview(_previousYearButton);
            AddSubview(_nextYearButton);

            // The title stays empty until the first LoadState sets the current year.
            _currentYearButton = DriveButton.TextButton(string.Empty);
            _currentYearButton.FontSize = 35;
            _currentYearButton.VerticalPadding = _currentYearButton.HorizontalPadding = 40;
            _currentYearButton.Hidden = true;
            _currentYearButton.NormalTextColor = _currentYearButton.ActiveTextColor = UIExtensions.SecondaryButtonTextColor;
            _currentYearButton.HoverTextColor = UIExtensions.SalmonColor;

            AddSubview(_currentYearButton);

            // The photo view has a fixed 400x225 size centered in the cell; the overlay is pinned
            // to all four of its edges, the 53x19 navigation buttons sit 12 points inside its left
            // and right edges at mid height, and the year button is centered on it.
            AddConstraints(
                NSLayoutConstraint.Create(
                    _thisDayPhotoView, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX,
                    multiplier: 1, constant: 0),
                NSLayoutConstraint.Create(
                    _thisDayPhotoView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(
                    _thisDayPhotoView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    multiplier: 1, constant: Convert.ToSingle(225)),
                NSLayoutConstraint.Create(
                    _thisDayPhotoView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    multiplier: 1, constant: Convert.ToSingle(400)),
                NSLayoutConstraint.Create(
                    _maskOverlayView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.Top,
                    1, 0),
                NSLayoutConstraint.Create(
                    _maskOverlayView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.Bottom,
                    1, 0),
                NSLayoutConstraint.Create(
                    _maskOverlayView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.Leading,
                    1, 0),
                NSLayoutConstraint.Create(
                    _maskOverlayView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.Trailing,
                    1, 0),
                NSLayoutConstraint.Create(
                    _previousYearButton, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.CenterY,
                    1, 0),
                NSLayoutConstraint.Create(
                    _previousYearButton, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.Leading,
                    1, 12),
                NSLayoutConstraint.Create(
                    _previousYearButton, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 19),
                NSLayoutConstraint.Create(
                    _previousYearButton, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 53),
                NSLayoutConstraint.Create(
                    _nextYearButton, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.CenterY,
                    1, 0),
                NSLayoutConstraint.Create(
                    _nextYearButton, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.Trailing,
                    1, -12),
                NSLayoutConstraint.Create(
                    _nextYearButton, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 19),
                NSLayoutConstraint.Create(
                    _nextYearButton, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 53),
                NSLayoutConstraint.Create(
                    _currentYearButton, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.CenterX,
                    1, 0),
                NSLayoutConstraint.Create(
                    _currentYearButton, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.CenterY,
                    1, 0));
        }

        /// <summary>
        /// With forced set, the welcome view is torn down at once; otherwise its alpha animates to
        /// 0 over one second and teardown runs in the animation's completion handler.
        /// </summary>
        void RemoveWelcomeView(bool forced)
        {
            // Nothing to remove, so repeated calls, including the one from Dispose, return here.
            if (_welcomeView == null && _welcomeViewAnimationLayer == null)
            {
                return;
            }

            // Detaches the layer, removes and disposes the view, then drops the constraints and
            // nulls every field so the guard above ends later calls early.
            Action removeView = delegate
            {
                _welcomeViewAnimationLayer?.RemoveFromSuperLayer();
                _welcomeViewAnimationLayer?.RemoveAllAnimations();
                _welcomeView?.RemoveFromSuperview();
                _welcomeView?.Dispose();
                _welcomeView = null;
                _welcomeViewAnimationLayer = null;
                if (_welcomeViewConstraints != null)
                {
                    RemoveConstraints(_welcomeViewConstraints);
                }
                _welcomeViewConstraints = null;
            };

            if (forced)
            {
                removeView();
                return;
            }
            _welcomeViewAnimationLayer = null;

            // AllowsImplicitAnimation lets the AlphaValue assignment below animate over the
            // context's one second; removeView is passed as the completion handler.
            NSAnimationContext.RunAnimation(context =>
            {
                context.Duration = 1.0f;
                context.AllowsImplicitAnimation = true;

                // The fade layer is sized to the welcome view's fitting size and carries the
                // FadeOut animation while the alpha change runs.
                _welcomeViewAnimationLayer = new CALayer
                {
                    Bounds = new CGRect(0, 0, _welcomeView.FittingSize.Width, _welcomeView.FittingSize.Height)
                };

                _welcomeView.WantsLayer = true;

                _welcomeView.Layer.AddSublayer(_welcomeViewAnimationLayer);
                _welcomeViewAnimationLayer.AddAnimation(UIExtensions.FadeOut(1.0), null);
                _welcomeView.AlphaValue = 0;
            }, removeView);
        }

        /// <summary>
        /// Detaches both slide layers; the fields keep their references, so a second call repeats
        /// the removal on layers already detached.
        /// </summary>
        void RemovePhotoLoadingAnimation()
        {
            _newPhotoLayer?.RemoveFromSuperLayer();
            _newPhotoLayer?.RemoveAllAnimations();
            _previousPhotoLayer?.RemoveFromSuperLayer();
            _previousPhotoLayer?.RemoveAllAnimations();
        }

        /// <summary>
        /// For the first photo there is nothing to slide, so the image is set directly and the task
        /// completes at once. Otherwise the current image and the new one are drawn as two layers
        /// that slide in the chosen direction, and the returned task completes only after the
        /// completion handler has put the new image into the view.
        /// </summary>
        async Task LoadPhoto(NSImage newPhoto, NavDirection navigationDirection)
        {
            if (_thisDayPhotoView.Image == null)
            {
                _thisDayPhotoView.Image = newPhoto;
                return;
            }

            // Completed by the animation's completion handler, so awaiting the returned task waits
            // for the whole slide.
            var photoLoadingTask = new TaskCompletionSource<Unit>();

            Action animateImageChange = delegate
            {
                _thisDayPhotoView.WantsLayer = true;
                // AnchorPoint at the origin makes Position the layer's lower left corner, which
                // stays at the default of 0 since Position is never set; both layers fill the
                // view's bounds and keep the aspect ratio.
                _previousPhotoLayer = new CALayer
                {
                    Bounds = _thisDayPhotoView.Bounds,
                    Contents = _thisDayPhotoView.Image.CGImage,
                    AnchorPoint = CGPoint.Empty,
                    ContentsGravity = CALayer.GravityResizeAspect
                };

                _newPhotoLayer = new CALayer
                {
                    Bounds = _thisDayPhotoView.Bounds,
                    Contents = newPhoto.CGImage,
                    AnchorPoint = CGPoint.Empty,
                    ContentsGravity = CALayer.GravityResizeAspect
                };

                _thisDayPhotoView.Layer.AddSublayer(_previousPhotoLayer);
                _thisDayPhotoView.Layer.AddSublayer(_newPhotoLayer);

                // Cleared so only the two sliding layers are visible; the real image is put back
                // in completionCleanup.
                _thisDayPhotoView.Image = null;

                CABasicAnimation slideOutAnimation = null;
                CABasicAnimation slideInAnimation = null;

                // Example with a 400 point wide view: Forward moves the old layer from 0 to -400
                // and brings the new one from 400 to 0, so content moves left; Backward mirrors
                // it, old from 0 to 400 and new from -400 to 0.
                switch (navigationDirection)
                {
                    case NavDirection.Forward:
                        slideOutAnimation = UIExtensions.SlideX(
                            from: _previousPhotoLayer.Position.X,
                            to: -_thisDayPhotoView.Frame.Width,
                            duration: 0.4);
                        slideInAnimation = UIExtensions.SlideX(
                            from: _thisDayPhotoView.Frame.Width,
                            to: _previousPhotoLayer.Position.X,
                            duration: 0.4);
                        break;
                    case NavDirection.Backward:
                        slideOutAnimation = UIExtensions.SlideX(
                            from: _previousPhotoLayer.Position.X,
                            to: _thisDayPhotoView.Frame.Width,
                            duration: 0.4);
                        slideInAnimation = UIExtensions.SlideX(
                            from: -_thisDayPhotoView.Frame.Width,
                            to: _previousPhotoLayer.Position.X,
                            duration: 0.4);
                        break;
                }

                _previousPhotoLayer.AddAnimation(slideOutAnimation, null);
                _newPhotoLayer.AddAnimation(slideInAnimation, null);
            };

            // The null check covers Dispose having cleared the photo view before the animation
            // finished; the layers are removed only after the new image is in place, so no frame
            // shows an empty view.
            Action completionCleanup = delegate
            {
                if (_thisDayPhotoView != null)
                {
                    _thisDayPhotoView.Image = newPhoto;
                }

                RemovePhotoLoadingAnimation();
                photoLoadingTask.SafeSetResult(Unit.Default);
            };

            NSAnimationContext.RunAnimation(context =>
            {
                animateImageChange();
            }, completionCleanup);

            // Resumes once completionCleanup has run.
            await photoLoadingTask.Task;
        }

        /// <summary>
        /// Entering force-removes any welcome view, shows the year button always and each arrow
        /// only if enabled, and tints the photo; leaving hides all three buttons and clears the
        /// tint.
        /// </summary>
        void UpdateHoverState(bool isHovering)
        {
            if (isHovering)
            {
                if (_welcomeView != null)
                {
                    RemoveWelcomeView(forced : true);
                }

                _nextYearButton.Hidden = !_nextYearButton.Enabled;
                _currentYearButton.Hidden = false;
                _previousYearButton.Hidden = !_previousYearButton.Enabled;
                _maskOverlayView.AlphaValue = MaskOverlayOpacity;
            }
            else
            {
                _nextYearButton.Hidden = true;
                _currentYearButton.Hidden = true;
                _previousYearButton.Hidden = true;
                _maskOverlayView.AlphaValue = 0;
            }

            NeedsDisplay = true;
        }

        /// <summary>
        /// When all three years are equal, for example 7, 7 and 7, only one year exists, so both
        /// arrows get empty titles and are disabled, which keeps UpdateHoverState from showing
        /// them.
        /// </summary>
        void UpdateButtons(int previousYear, int currentYear, int nextYear)
        {
            if (_currentYearButton != null)
            {
                _currentYearButton.Title = currentYear.ToString();
            }

            if (previousYear == currentYear && currentYear == nextYear)
            {
                _nextYearButton.Title     = string.Empty;
                _nextYearButton.Enabled   = false;
                _previousYearButton.Title = string.Empty;
                _previousYearButton.Enabled = false;
            }
            else
            {
                if (_nextYearButton != null)
                {
                    _nextYearButton.Title = nextYear.ToString();
                    _nextYearButton.Enabled = true;
                }

                if (_previousYearButton != null)
                {
                    _previousYearButton.Title = previousYear.ToString();
                    _previousYearButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// A welcome view is created only when show is true and a notification is given; every
        /// other call, including show true with a null notification, fades out the current one.
        /// </summary>
        public void ToggleWecomeView(bool show, ThisDayNotification thisDayNotification = null)
        {
            if (show && thisDayNotification != null)
            {
                // The new view and its constraints are stored in fields so RemoveWelcomeView can
                // later tear them down.
                _welcomeView = new ThisDayOverlayTextView(thisDayNotification.ThisDayInfo)
                {
                    Shadow = BoxShadow
                };

                _welcomeViewConstraints = new[]
                {
                    NSLayoutConstraint.Create(
                        _welcomeView, NSLayoutAttribute.CenterX,
                        NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.CenterX,
                        1, 0),
                    NSLayoutConstraint.Create(
                        _welcomeView, NSLayoutAttribute.CenterY,
                        NSLayoutRelation.Equal, _thisDayPhotoView, NSLayoutAttribute.CenterY,
                        1, 0)
                };

                AddSubview(_welcomeView);
                AddConstraints(_welcomeViewConstraints);
            }
            else
            {
                RemoveWelcomeView(forced: false);
            }
        }

        /// <summary>
        /// True from the start of LoadState until the buttons have been relabeled; it stays true if
        /// the cell is disposed during the slide.
        /// </summary>
        public bool SuppressNavigation { get; private set; }

        /// <summary>
        /// Each of these reads its button field on every access, so it returns null once Dispose
        /// has cleared the buttons.
        /// </summary>
        public IObservable<Unit> OnNext => _nextYearButton?.AsObservable();

        public IObservable<Unit> OnPrevious => _previousYearButton?.AsObservable();

        public IObservable<Unit> OnOpenThisDay => _currentYearButton?.AsObservable();

        /// <summary>
        /// Order matters: the photo slide is awaited first, then the disposal flag is checked, and
        /// only then are the year labels updated, so labels change after the new photo is in place.
        /// </summary>
        public async Task LoadState(ThisDayCellViewState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            SuppressNavigation = true;
            // ConfigureAwait(true) resumes on the captured context, so the AppKit calls that
            // follow run where they began.
            await LoadPhoto(state.Photo, state.Direction).ConfigureAwait(true);

            if (AlreadyDisposed)
            {
                return;
            }

            UpdateButtons(state.PreviousYear, state.CurrentYear, state.NextYear);
            SuppressNavigation = false;
            NeedsDisplay = true;
        }

        /// <summary>
        /// The area covers only the photo view's frame, so hover starts over the photo and not over
        /// the rest of the cell; ActiveAlways delivers events even when the window is not key.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_photoViewTrackingArea != null)
            {
                RemoveTrackingArea(_photoViewTrackingArea);
            }

            _photoViewTrackingArea = new NSTrackingArea(
                _thisDayPhotoView.Frame,
                NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
                this,
                null);

            AddTrackingArea(_photoViewTrackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Events from tracking areas owned by other objects pass straight to the base class
            // without changing the hover state.
            if (theEvent.TrackingArea.Owner == this)
            {
                UpdateHoverState(isHovering: true);
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Same ownership check as in MouseEntered, so only this cell's own area clears the
            // hover state.
            if (theEvent.TrackingArea.Owner == this)
            {
                UpdateHoverState(isHovering: false);
            }

            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Navigation button style: clear backgrounds in both active and hover states, with minimal
        /// padding.
        /// </summary>
        class ThisDayYearsNavButton : IconTabButton
        {
            public ThisDayYearsNavButton()
            {
                ActiveBackgroundColor = HoverBackgroundColor = NSColor.Clear;
                TextColor = UIExtensions.SecondaryButtonTextColor;
                ContentPadding = 1.0f;
                OuterPadding = 0;
            }
        }

        /// <summary>
        /// The flag is set first so an awaiting LoadState sees it. Managed objects are removed and
        /// disposed only when disposing is true, while the listed fields are nulled in either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            AlreadyDisposed = true;

            if (disposing)
            {
                BoxShadow?.Dispose();
                _photoViewTrackingArea?.Dispose();
                
                // Slide layers and the welcome view go before the subviews that host them are
                // removed and disposed; the forced path skips the fade animation.
                RemovePhotoLoadingAnimation();
                RemoveWelcomeView(forced: true);

                _thisDayPhotoView?.RemoveFromSuperview();
                _maskOverlayView?.RemoveFromSuperview();
                _previousYearButton?.RemoveFromSuperview();
                _nextYearButton?.RemoveFromSuperview();
                _currentYearButton?.RemoveFromSuperview();

                _thisDayPhotoView?.Dispose();
                _maskOverlayView?.Dispose();
                _previousYearButton?.Dispose();
                _nextYearButton?.Dispose();
                _currentYearButton?.Dispose();
            }

            _photoViewTrackingArea = null;
            _thisDayPhotoView = null;
            _previousYearButton = null;
            _nextYearButton = null;
            _currentYearButton = null;
            
            base.Dispose(disposing);
        }
    }
}
