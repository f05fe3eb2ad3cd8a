/*
 * Builds and manages the main window's content view. A fixed 70-point header holds the logo, the
 * account button and the pause/resume toggles, and a 50-point footer holds the quota usage;
 * between them sit a navigation menu and the screen area. On top of that layout it adds and
 * removes transient layers: toasts, a feedback panel, a drag-and-drop overlay, a folder picker and
 * a photo overlay. Each layer is kept in its own fields and torn down by a matching close or
 * remove method that nulls them, so the next show starts fresh. Toasts slide up above the footer
 * and stay while a per-second timer counts down, then slide out and are disposed. The picker turns
 * two button streams into one awaited string, and pause/resume clicks leave the view as an
 * observable of booleans.
 */
using System;

using AppKit;

using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.TabControls;
using Amazon.CloudDrive.UI.DriveWindow.DragDrop;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using CoreGraphics;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Foundation;
using NullGuard;
using Splat;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    /// <summary>
    /// Acts as a dragging destination for file drags. At most one toast, one feedback panel, one
    /// drag overlay and one photo overlay are on screen at a time, because each show path first
    /// clears or refuses the existing one.
    /// </summary>
    public class DriveMainView : NSView, INSDraggingDestination
    {
        /// <summary>
        /// Source of every child view model and of the account info; only the view-model
        /// constructor assigns it.
        /// </summary>
        readonly DriveWindowViewModel _viewModel;
        ThisDayPhotoViewController _thisDayPhotoViewController;

        /// <summary>
        /// Fixed toast size in points, used as constants by the constraints in ShowToastView.
        /// </summary>
        const float ToastHeight = 64.0f;
        const float ToastWidth = 320.0f;
        /// <summary>
        /// Counts down the seconds before an automatic toast close; each CloseToastView(int) call
        /// replaces it, and DisposeToastView disposes it with the toast.
        /// </summary>
        System.Timers.Timer _toastTimer = null;
        /// <summary>
        /// The toast now on screen, either a BackupStartedToastView or a GlobalToggleToastView; the
        /// Show methods test its type to choose between refreshing it and replacing it.
        /// </summary>
        ToastView _toastView;

        NSView _header;
        NSBox _divider, _bottomDivider;
        NSImageView _logoImageView;
        Feedback.FeedbackViewController _feedbackViewController;

        DriveAccountButton _driveAccountButton;
        IconTabButton _pauseAllButton, _resumeAllButton;
        /// <summary>
        /// Emits true from the pause button and false from the resume button; outside code sees it
        /// only through OnPauseResumeClick.
        /// </summary>
        System.Reactive.Subjects.Subject<bool> _onPauseResumeClick;

        DriveScreenView _driveScreenView;
        NavMenuWindow.NavMenuView _navMenuView;
        NavMenuWindow.NavMenuViewController _navMenuViewController;
        NSView _footerView;
        QuotaUsageView _quotaUsageView;

        /// <summary>
        /// Kept so that exactly these constraints can be removed again before the overlay is
        /// detached.
        /// </summary>
        NSLayoutConstraint[] _dragDropOverlayViewConstraints;
        NSView _dragDropOverlayView;

        /// <summary>
        /// Groups both picker button subscriptions so that ClosePicker can end them in one call.
        /// </summary>
        System.Reactive.Disposables.CompositeDisposable _cloudPickerScope;
        FolderPickerViewController _folderPickerViewController;
        /// <summary>
        /// Cached picker constraints; ClosePicker clears them so that a new picker view gets its
        /// own.
        /// </summary>
        NSLayoutConstraint[] _cloudPickerViewConstraints;

        /// <summary>
        /// Saved like the drag overlay's constraints, so RemoveThisDayOverlay can take off exactly
        /// what ShowThisDayOverlay added.
        /// </summary>
        NSLayoutConstraint[] _thisDayOverlayViewConstraints;
        NSView _thisDayOverlayView;

        /// <summary>
        /// Rejects a null view model before Initialize builds the child views from it.
        /// </summary>
        public DriveMainView([AllowNull] DriveWindowViewModel viewModel)
        {
            if (ReferenceEquals(viewModel, null)) throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

            _viewModel = viewModel;
            Initialize();
        }

        /// <summary>
        /// Builds the same view tree within the given frame, but never assigns a view model.
        /// </summary>
        public DriveMainView(CGRect frame) : base(frame)
        { 
            Initialize();
        }

        #region Public API

        /// <summary>
        /// Screen switching is owned by the screen view; this only forwards to it.
        /// </summary>
        public void SelectScreen(Screen screenType)
        {
            _driveScreenView.SelectScreen(screenType);
        }

        public void RefreshHomeView()
        {
            _driveScreenView.RefreshHomeView();
        }

        #endregion Public API

        /// <summary>
        /// The order matters. The screen view is pinned to the header's bottom and the footer's
        /// top, and the nav menu's trailing edge to the screen view's leading edge, so header and
        /// footer must exist before the screen view, and the screen view before the menu. The
        /// subject is created first because the header's button handlers push into it.
        /// </summary>
        void Initialize()
        {
            // This view keeps its autoresizing mask, while the header, the footer and their parts
            // switch the flag off and are placed by the constraints added below.
            TranslatesAutoresizingMaskIntoConstraints = true;
            _onPauseResumeClick = new System.Reactive.Subjects.Subject<bool>();

            CreateHeaderView();
            CreateFooterView();
            CreateDriveScreenView();
            CreateNavigationMenuView();

            // Runs one layout pass now, so child frames are resolved from the constraints just
            // added. The toast and feedback animations later read the footer's frame height.
            LayoutSubtreeIfNeeded();
        }

        /// <summary>
        /// On explicit disposal it detaches all subviews and drops the toast without animation,
        /// then disposes the owned children. After that it closes the drag overlay, the picker and
        /// the feedback panel through their own teardown methods. The fields below are cleared on
        /// both the disposing and the non-disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _onPauseResumeClick?.Dispose();

                this.RemoveAllSubviews();
                // Passing false disposes the toast at once instead of running the slide-out
                // animation on a view being torn down.
                CloseToastView(false);

                _header?.Dispose();
                _divider?.Dispose();
                _driveAccountButton?.Dispose();
                _logoImageView?.Dispose();
                _driveScreenView?.Dispose();
                _navMenuViewController?.Dispose();
                _bottomDivider?.Dispose();
                _quotaUsageView?.Dispose();
                _footerView?.Dispose();
                _pauseAllButton?.Dispose();
                _resumeAllButton?.Dispose();
                // These teardown methods check each field for null before using it, so they run
                // whether or not their layer is shown.
                RemoveDragDropOverlay();
                ClosePicker();
                CloseFeedback();
            }
            _onPauseResumeClick = null;
            _header = null;
            _divider = null;
            _logoImageView = null;
            _driveAccountButton = null;
            _navMenuViewController = null;
            _driveScreenView = null;
            _quotaUsageView = null;
            _bottomDivider = null;
            _footerView = null;
            _pauseAllButton = null;
            _resumeAllButton = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Does nothing for an empty message or while the Backup screen is selected. If a backup
        /// toast is already up, its text is refreshed and its five-second countdown starts again,
        /// so no second toast slides in. A toast of the other kind is disposed and replaced.
        /// </summary>
        public void ShowOrRefreshToastView(string message, bool withPrefix)
        {
            if (message == null) throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");

            if (string.IsNullOrEmpty(message) || _driveScreenView.SelectedScreen == Screen.Backup) return;

            // The localized upload-started text goes to Refresh together with the message and
            // withPrefix; the toast decides how to combine them.
            var messageFromCore = Strings.clouddrive_desktop_hometab_uploadstarted_messagetoast;

            if (_toastView != null && _toastView is BackupStartedToastView)
            {
                _toastView.Refresh(message, messageFromCore, withPrefix);
                // The countdown restarts on each refresh. Example: refreshes at 0 s and 3 s keep
                // one toast up until about 8 s.
                CloseToastView(5);
                return;
            }

            // Removes a global toggle toast, if shown, along with its timer before the backup
            // toast is created.
            DisposeToastView();
            _toastView = new BackupStartedToastView();
            _toastView.Refresh(message, messageFromCore, withPrefix);
            ShowToastView();
        }

        /// <summary>
        /// Follows the same refresh-or-replace rule as the backup toast, but for the global toggle
        /// kind and without the Backup screen check. Two calls two seconds apart leave one toast,
        /// which closes about five seconds after the second call.
        /// </summary>
        public void ShowOrRefreshGlobalToggleToastView(string message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");

            if (string.IsNullOrEmpty(message)) return;

            if (_toastView != null && _toastView is GlobalToggleToastView)
            {
                _toastView.Refresh(message);
                CloseToastView(5);
                return;
            }

            DisposeToastView();
            _toastView = new GlobalToggleToastView();
            _toastView.Refresh(message);
            ShowToastView();
        }

        /// <summary>
        /// Passed to the feedback view model as its close callback and also run from Dispose. It
        /// stops the animations, detaches and disposes the view and its controller, and nulls the
        /// field, which lets ShowFeedbackView show the panel again later.
        /// </summary>
        void CloseFeedback()
        {
            var feedbackView = _feedbackViewController?.View;
            feedbackView?.Layer?.RemoveAllAnimations();
            feedbackView?.RemoveFromSuperview();
            feedbackView?.Dispose();
            _feedbackViewController?.Dispose();
            _feedbackViewController = null;
        }

        /// <summary>
        /// Resolves the feedback service and logger from the Splat locator and builds the panel.
        /// The panel is 670 points wide, at least 70 high and centered horizontally. A 0.5-second
        /// animation then slides it up and pins its bottom to the footer's top with a 10-point
        /// offset.
        /// </summary>
        public void ShowFeedbackView([AllowNull] Services.Feedback.FeedbackCampaign feedbackCampaign)
        {
            if (feedbackCampaign == null) throw new ArgumentNullException(nameof(feedbackCampaign), "[NullGuard] feedbackCampaign is null.");

            // Do not show feedback view multiple times
            if (_feedbackViewController != null) return;

            var dependencyResolver = Locator.Current;

            var feedbackService = dependencyResolver.GetService<Services.Feedback.IFeedbackService>();
            var feedbackViewModel = new Feedback.FeedbackViewModel(feedbackCampaign, feedbackService, CloseFeedback, dependencyResolver.GetService<Serilog.ILogger>());
            _feedbackViewController = new Feedback.FeedbackViewController(feedbackViewModel);
            var feedbackView = _feedbackViewController.View;

            AddSubview(feedbackView);

            AddConstraints(new NSLayoutConstraint[]{
                NSLayoutConstraint.Create(feedbackView, NSLayoutAttribute.Height, NSLayoutRelation.GreaterThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1.0f, 70.0f),
                NSLayoutConstraint.Create(feedbackView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 670.0f),
                NSLayoutConstraint.Create(feedbackView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1.0f, 0.0f)
            });

            // Layer backing is turned on for both views here, because the slide is a layer
            // animation and needs a layer on the panel. It starts at this view's y and moves up by
            // the footer's height.
            NSAnimationContext.RunAnimation(context =>
            {
                context.Duration = 0.5;
                WantsLayer = true;
                feedbackView.WantsLayer = true;

                feedbackView.Layer.AddAnimation(UIExtensions.SlideY(Layer.Frame.Y, Layer.Frame.Y + _footerView.Frame.Height, 0.5), "moveUp");
                AddConstraint(NSLayoutConstraint.Create(feedbackView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1.0f, 10.0f));
            });
        }

        /// <summary>
        /// Emits true for pause and false for resume; subscribers decide what the toggle does.
        /// </summary>
        public IObservable<bool> OnPauseResumeClick { get { return _onPauseResumeClick; } }
        /// <summary>
        /// Both buttons sit in the same header slot, so exactly one shows: pause while running,
        /// resume while paused. They always share the same enabled state.
        /// </summary>
        public void RefreshPauseResume(bool enabled, bool paused)
        {
            _pauseAllButton.Hidden = paused;
            _resumeAllButton.Hidden = !paused;
            _pauseAllButton.Enabled = _resumeAllButton.Enabled = enabled;
        }

        /// <summary>
        /// The account button sits 20 points from the right edge, and the logo sits 20 points from
        /// the left at a fixed 57-point width. Pause and resume are both pinned 20 points left of
        /// the account button, centered vertically, so they overlap and RefreshPauseResume picks
        /// which one is visible. A 3-point divider runs along the header's bottom.
        /// </summary>
        void CreateHeaderView()
        {
            _header = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_header"
            };
            _header.SetBackgroundColor(UIExtensions.MainWindowHeaderColor);

            _logoImageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_logoImageView",
                Image = Images.Assets[ImageType.PhotosWhite],
                ImageAlignment = NSImageAlignment.Center,
                ImageFrameStyle = NSImageFrameStyle.None,
            };

            _driveAccountButton = new DriveAccountButton(_viewModel);

            _divider = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_divider",
                BoxType = NSBoxType.NSBoxCustom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.LineBorder,
                FillColor = UIExtensions.NavMenuCloudDriveDarkBlue,
                BorderColor = UIExtensions.NavMenuCloudDriveDarkBlue
            };

            _pauseAllButton = new IconTabButton()
            {
                Image = Images.Assets[ImageType.PauseWhite24],
                ImagePosition = NSCellImagePosition.ImageLeft,
                Title = Strings.clouddrive_desktop_pause_allactivity,
                ContentPadding = 8.0f,
                FontSize = 12.0f,
            };

            _pauseAllButton.Image.Size = new CGSize(18, 18);
            // A pause click emits true to OnPauseResumeClick subscribers.
            _pauseAllButton.AsObservable().Subscribe((unit) =>
            {
                _onPauseResumeClick.OnNext(true);
            });

            _resumeAllButton = new IconTabButton()
            {
                Image = Images.Assets[ImageType.ResumeWhite24],
                ImagePosition = NSCellImagePosition.ImageLeft,
                Title = Strings.clouddrive_desktop_resume_allactivity,
                ContentPadding = 8.0f,
                FontSize = 12.0f,
            };

            _resumeAllButton.Image.Size = new CGSize(18, 18);
            // A resume click emits false to the same subject.
            _resumeAllButton.AsObservable().Subscribe((unit) =>
            {
                _onPauseResumeClick.OnNext(false);
            });

            _header.AddSubview(_divider);
            _header.AddSubview(_logoImageView);
            _header.AddSubview(_driveAccountButton);
            _header.AddSubview(_pauseAllButton);
            _header.AddSubview(_resumeAllButton);

            AddSubview(_header);

            AddConstraints(new NSLayoutConstraint[] {
                NSLayoutConstraint.Create(_header, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_header, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 70.0f),
                NSLayoutConstraint.Create(_header, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_header, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Bottom, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 3.0f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Trailing, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_logoImageView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _header, NSLayoutAttribute.CenterY, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_logoImageView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Leading, 1.0f, 20.0f),
                NSLayoutConstraint.Create(_logoImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 57f),

                NSLayoutConstraint.Create(_driveAccountButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _header, NSLayoutAttribute.CenterY, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_driveAccountButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Trailing, 1.0f, -20.0f),

                NSLayoutConstraint.Create(_pauseAllButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _header, NSLayoutAttribute.CenterY, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_pauseAllButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _driveAccountButton, NSLayoutAttribute.Leading, 1.0f, -20.0f),

                NSLayoutConstraint.Create(_resumeAllButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _header, NSLayoutAttribute.CenterY, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_resumeAllButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _driveAccountButton, NSLayoutAttribute.Leading, 1.0f, -20.0f)
            });
        }

        /// <summary>
        /// A 50-point strip pinned to the bottom edge. The quota view fills it and a 3-point
        /// divider lies along its top. The toast, the feedback panel, the picker and the photo
        /// overlay all use this strip's top or height as their lower bound.
        /// </summary>
        void CreateFooterView()
        {
            _footerView = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_footerView"
            };

            _footerView.SetBackgroundColor(UIExtensions.MainWindowFooterColor);

            _quotaUsageView = new QuotaUsageView(_viewModel.AccountInfo, false);
            _quotaUsageView.SetBackgroundColor(NSColor.Clear);

            _bottomDivider = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_divider",
                BoxType = NSBoxType.NSBoxCustom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.LineBorder,
                FillColor = UIExtensions.NavMenuCloudDriveDarkBlue,
                BorderColor = UIExtensions.NavMenuCloudDriveDarkBlue
            };

            _footerView.AddSubview(_bottomDivider);
            _footerView.AddSubview(_quotaUsageView);

            AddSubview(_footerView);

            AddConstraints(new NSLayoutConstraint[] {
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 50.0f),

                NSLayoutConstraint.Create(_bottomDivider, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_bottomDivider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 3.0f),
                NSLayoutConstraint.Create(_bottomDivider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_bottomDivider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Trailing, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_quotaUsageView,NSLayoutAttribute.Top, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_quotaUsageView,NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Bottom, 1f, 0f),
                NSLayoutConstraint.Create(_quotaUsageView,NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_quotaUsageView,NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Trailing, 1f, 0f),
            });
        }

        /// <summary>
        /// There is no leading constraint. The nav menu's trailing constraint in
        /// CreateNavigationMenuView sets the left edge, so the screen view's width is whatever the
        /// menu leaves.
        /// </summary>
        void CreateDriveScreenView()
        {
            _driveScreenView = new DriveScreenView(_viewModel);

            AddSubview(_driveScreenView);

            AddConstraints(new NSLayoutConstraint[] {
                NSLayoutConstraint.Create(_driveScreenView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Bottom, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_driveScreenView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0),
                NSLayoutConstraint.Create(_driveScreenView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1.0f, 0)
            });
        }

        /// <summary>
        /// Fills the strip between header and footer, from the left edge up to the screen view's
        /// leading edge.
        /// </summary>
        void CreateNavigationMenuView()
        {
            _navMenuViewController = new NavMenuWindow.NavMenuViewController(_viewModel.NavMenuViewModel);
            _navMenuView = _navMenuViewController.View;

            AddSubview(_navMenuView);

            AddConstraints(new NSLayoutConstraint[] {
                NSLayoutConstraint.Create(_navMenuView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _header, NSLayoutAttribute.Bottom, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_navMenuView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0),
                NSLayoutConstraint.Create(_navMenuView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _driveScreenView, NSLayoutAttribute.Leading, 1.0f, 0),
                NSLayoutConstraint.Create(_navMenuView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1.0f, 0)
            });
        }

        /// <summary>
        /// Adds the current toast at 320 by 64 points, 10 points from the left edge. A 0.5-second
        /// animation slides it up and pins it 10 points above the footer. The completion handler
        /// starts the five-second close countdown, so the countdown begins only after the slide-in
        /// finishes.
        /// </summary>
        void ShowToastView()
        {
            // Returns without doing anything if no toast has been set.
            if (_toastView == null) return;

            AddSubview(_toastView);
            AddConstraints(new NSLayoutConstraint[] {
                NSLayoutConstraint.Create(_toastView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, ToastHeight),
                NSLayoutConstraint.Create(_toastView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, ToastWidth),
                NSLayoutConstraint.Create(_toastView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 10.0f)
            });

            NSAnimationContext.RunAnimation(context =>
            {
                context.Duration = 0.5;
                WantsLayer = true;
                _toastView.WantsLayer = true;

                _toastView.Layer.AddAnimation(UIExtensions.SlideY(Layer.Frame.Y, (Layer.Frame.Y + _footerView.Frame.Height) + 10, 0.5), "moveUp");
                AddConstraint(NSLayoutConstraint.Create(_toastView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1.0f, -10.0f));
            }, () => { CloseToastView(5); });
        }

        /// <summary>
        /// Zero closes the toast at once without animation. Otherwise any running countdown is
        /// stopped and replaced by a one-second repeating timer. Example: afterSeconds 5 makes the
        /// count reach zero on the fifth tick, about five seconds after the call, and the animated
        /// close then runs on the main thread.
        /// </summary>
        void CloseToastView(int afterSeconds)
        {
            if (afterSeconds == 0)
            {
                CloseToastView(false);
                return;
            }

            _toastTimer?.Stop();
            _toastTimer?.Dispose();
            _toastTimer = new System.Timers.Timer(1000)
            {
                AutoReset = true,
                Enabled = true
            };

            int timeRemaining = afterSeconds;
            // System.Timers raises Elapsed on a pool thread, which is why the close is marshalled
            // with InvokeOnMainThread. Each call captures its own timeRemaining, so a replaced
            // timer's count never carries over to the new one.
            _toastTimer.Elapsed += (sender, e) =>
            {
                timeRemaining--;
                if (timeRemaining <= 0)
                {
                    InvokeOnMainThread(() => { CloseToastView(true); });
                    _toastTimer.Stop();
                }
            };
        }

        /// <summary>
        /// With animate false, or with no toast present, it goes straight to disposal. Otherwise
        /// the toast slides down by its own height and fades out over 0.2 seconds. DisposeToastView
        /// runs as the animation's completion handler.
        /// </summary>
        void CloseToastView(bool animate)
        {
            animate = animate && _toastView != null;
            if (!animate)
            {
                DisposeToastView();
                return;
            }

            NSAnimationContext.RunAnimation(context =>
            {
                context.Duration = 0.5;
                WantsLayer = true;
                _toastView.WantsLayer = true;

                _toastView.Layer.AddAnimation(UIExtensions.SlideY(_toastView.Layer.Frame.Y, Layer.Frame.Y - _toastView.Layer.Frame.Height, 0.5), "moveDown");
                _toastView.Layer.AddAnimation(UIExtensions.FadeOut(0.2f), "fadeOut");
                // The alpha is set to zero so the toast stays invisible once the layer animations
                // end, until it is disposed.
                _toastView.AlphaValue = 0;
            }, DisposeToastView);
        }

        /// <summary>
        /// The teardown shared by every close path and by the Show methods before they create a new
        /// toast. It disposes the countdown timer, stops the animations, detaches and disposes the
        /// view, and nulls both fields.
        /// </summary>
        void DisposeToastView()
        {
            _toastTimer?.Dispose();
            _toastTimer = null;
            _toastView?.Layer?.RemoveAllAnimations();
            _toastView?.RemoveFromSuperview();
            _toastView?.Dispose();
            _toastView = null;
        }

        /// <summary>
        /// The overlay exists only while a drag is in progress; it is removed here when the drag
        /// session ends.
        /// </summary>
        public override void DraggingEnded([AllowNull] NSDraggingInfo sender)
        {
            if (ReferenceEquals(sender, null)) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            RemoveDragDropOverlay();
        }

        /// <summary>
        /// Decides the operation for a drag entering the view; AcceptsDrag does the work.
        /// </summary>
        public override NSDragOperation DraggingEntered([AllowNull] NSDraggingInfo sender)
        {
            if (ReferenceEquals(sender, null)) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            return AcceptsDrag(sender);
        }

        /// <summary>
        /// Only pasteboards carrying file names are accepted, as a copy, and only those bring up
        /// the overlay. Both metrics are recorded on every entry, accepted or not, with the active
        /// tab and the pasteboard item count. Example: three files dragged in give Copy, the
        /// overlay, and a count of 3 in both metrics.
        /// </summary>
        NSDragOperation AcceptsDrag([AllowNull] NSDraggingInfo sender)
        {
            var pasteboard = sender.DraggingPasteboard;
            var result = (pasteboard.Types.Contains(NSPasteboard.NSFilenamesType)) ? NSDragOperation.Copy : NSDragOperation.None;
            if (result != NSDragOperation.None) ShowDragDropOverlay();

            App.AddHealthMetricWithPivot(HealthMetrics.DragDrop.PathsCount, _viewModel.ActiveTab, pasteboard.PasteboardItems.Length);

            App.AddBusinessMetric(Diagnostics.BusinessMetrics.DragStarted, pasteboard.PasteboardItems.Length, pageName: _viewModel.ActiveTab.ToString());

            return result;
        }

        /// <summary>
        /// Removes any earlier overlay first, so repeated drag entries never stack overlays. The
        /// new overlay covers the whole view edge to edge. The window is then brought to the front
        /// and the app is activated even while another app is active.
        /// </summary>
        void ShowDragDropOverlay()
        {
            RemoveDragDropOverlay();

            _dragDropOverlayView = new DragDropOverlayView(_viewModel.DragDropOverlayViewModel);
            _dragDropOverlayViewConstraints = new[]{
                NSLayoutConstraint.Create(_dragDropOverlayView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_dragDropOverlayView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_dragDropOverlayView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_dragDropOverlayView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1.0f, 0.0f)
            };

            AddSubview(_dragDropOverlayView);
            AddConstraints(_dragDropOverlayViewConstraints);

            Window.MakeKeyAndOrderFront(this);
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            NeedsDisplay = true;
        }

        /// <summary>
        /// Each step checks for null, so this works with no overlay present, as it does when called
        /// from Dispose or from DraggingEnded.
        /// </summary>
        void RemoveDragDropOverlay()
        {
            if (_dragDropOverlayViewConstraints != null) RemoveConstraints(_dragDropOverlayViewConstraints);
            _dragDropOverlayView?.RemoveFromSuperview();
            _dragDropOverlayView?.Dispose();
            _dragDropOverlayView = null;
            _dragDropOverlayViewConstraints = null;
        }

        /// <summary>
        /// Turns the picker's button streams into an awaitable result, with the setup run on the
        /// main thread. The task completes with the view model's SelectedNodeId on the primary
        /// button, or with an empty string on cancel. In both cases the picker is closed before the
        /// result is set.
        /// </summary>
        public async Task<string> ShowPicker([AllowNull] Services.CloudDrive.Model.CloudDrivePickerViewModel pickerViewModel)
        {
            if (ReferenceEquals(pickerViewModel, null)) throw new ArgumentNullException(nameof(pickerViewModel), "[NullGuard] pickerViewModel is null.");

            var tcs = new System.Threading.Tasks.TaskCompletionSource<string>();

            InvokeOnMainThread(() =>
            {
                _cloudPickerScope = new System.Reactive.Disposables.CompositeDisposable();
                // A controller still open from an earlier call is reused. After ClosePicker the
                // field is null, so a new controller is built with the localized title and button
                // text and with folder creation enabled.
                _folderPickerViewController = _folderPickerViewController ?? new FolderPickerViewController(pickerViewModel){
                    PickerTitle = Strings.clouddrive_desktop_clouddrivepicker_selectlocationmessage,
                    PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_selectbutton,
                    CanCreateNewFolders = true
                };
                    
                // Both subscriptions are observed on the main scheduler because ClosePicker
                // removes views. They are added to the scope so that closing the picker ends them.
                _folderPickerViewController.PrimaryButtonClicked.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                    .Subscribe((unit) =>
                    {
                        ClosePicker();
                        tcs.SafeSetResult(pickerViewModel.SelectedNodeId);
                    }).WithScope(_cloudPickerScope);

                _folderPickerViewController.CancelClicked.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).
                    Subscribe((unit) => {
                        ClosePicker();
                        tcs.SafeSetResult(string.Empty);
                    }).WithScope(_cloudPickerScope);

                AddSubview(_folderPickerViewController.View);
                AddConstraints(GetCloudPickerConstraints());
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Disposing the scope ends both button subscriptions before the view is removed. Clearing
        /// the cached constraints ensures the next picker gets constraints bound to its own view,
        /// not to a disposed one.
        /// </summary>
        void ClosePicker()
        {
            _cloudPickerScope?.Dispose();
            _folderPickerViewController?.View.RemoveFromSuperview();
            _folderPickerViewController?.Dispose();
            _cloudPickerScope = null;
            _folderPickerViewController = null;
            _cloudPickerViewConstraints = null;
        }

        /// <summary>
        /// Covers the full width from the top of this view down to the footer's top. The array is
        /// built once and reused until ClosePicker clears it.
        /// </summary>
        NSLayoutConstraint[] GetCloudPickerConstraints()
        {
            _cloudPickerViewConstraints = _cloudPickerViewConstraints ?? new NSLayoutConstraint[]{
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0),
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1.0f, 0),
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0),
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0),
            };
            return _cloudPickerViewConstraints;
        }

        /// <summary>
        /// Replaces any existing photo overlay, then fills the area between header and footer. The
        /// 70-point top inset and the -50 bottom inset match their fixed heights. The screen view
        /// and nav menu are hidden underneath while the overlay is up.
        /// </summary>
        public void ShowThisDayOverlay()
        {
            RemoveThisDayOverlay();
            // instantiate the view Controller

            _thisDayPhotoViewController = new ThisDayPhotoViewController(_viewModel.HomeTabViewModel.ThisDayPhotoViewModel);
            _thisDayOverlayView = _thisDayPhotoViewController.View;

            _thisDayOverlayViewConstraints = new[]{
                _thisDayOverlayView.SameTopAs(this).Plus(70),
                _thisDayOverlayView.SameLeadingAs(this),
                _thisDayOverlayView.SameTrailingAs(this),
                _thisDayOverlayView.SameBottomAs(this).Plus(-50)
            };

            AddSubview(_thisDayOverlayView);
            AddConstraints(_thisDayOverlayViewConstraints);

            // Brings the window to the front and asks for a redraw with the overlay in place.
            Window.MakeKeyAndOrderFront(this);
            NeedsDisplay = true;

            _driveScreenView.Hidden = true;
            _navMenuView.Hidden = true;
        }

        /// <summary>
        /// This is also the first step of ShowThisDayOverlay, so it must work with no overlay
        /// present. It shows the screen view and menu again, removes the saved constraints,
        /// disposes the view and its controller, and nulls all three fields.
        /// </summary>
        public void RemoveThisDayOverlay()
        {
            _driveScreenView.Hidden = false;
            _navMenuView.Hidden = false;

            if (_thisDayOverlayViewConstraints != null) RemoveConstraints(_thisDayOverlayViewConstraints);

            _thisDayOverlayView?.RemoveFromSuperview();
            _thisDayOverlayView?.Dispose();
            _thisDayPhotoViewController?.Dispose();

            _thisDayOverlayView = null;
            _thisDayOverlayViewConstraints = null;
            _thisDayPhotoViewController = null;
        }

    }
}
