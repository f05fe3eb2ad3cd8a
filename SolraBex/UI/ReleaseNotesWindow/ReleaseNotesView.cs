/*
 * A web view that shows the release notes page at the view model's URI. A spinner sits in the
 * centre until the page commits its load, and a fixed bottom bar holds a close button. Initialize
 * builds the subviews, then the constraints, then the close-button subscription, in that order
 * because the later steps use the views built first. Pressing close publishes a close intent
 * through the event service rather than closing the window here. _scope holds the subscription and
 * is disposed together with the spinner.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using WebKit;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public class ReleaseNotesView : WebView
    {
        #region Fields

        private readonly ReleaseNotesViewModel _viewModel;
        private readonly IEventService _eventService;
        /// <summary>
        /// Height of the bottom bar. It is used both for the bar's height constraint and for the
        /// scroll view's bottom content inset, so the end of the page can scroll clear of the bar.
        /// </summary>
        private readonly nfloat _bottomContainerHeight = 40;
        private NSProgressIndicator _loadingSpinner;
        private NSView _bottomContainerView;
        private Controls.DriveButton _closeButton;
        private CompositeDisposable _scope;

        #endregion

        #region Constructor

        public ReleaseNotesView([NotNull] ReleaseNotesViewModel viewModel, [NotNull] IEventService eventService)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }
            
            _viewModel = viewModel;
            _eventService = eventService;

            _scope = new CompositeDisposable();

            Initialize();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// CreateAndAddViews must run first, because CreateConstraints and WireEvents refer to the
        /// spinner, the bar and the button it creates.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            CreateAndAddViews();
            CreateConstraints();
            WireEvents();

            // The view is made layer-backed so its layer can take the release notes background
            // color.
            WantsLayer = true;
            Layer.BackgroundColor = UIExtensions.ReleaseNotesWindowBackgroundColor.CGColor;
            CanDrawSubviewsIntoLayer = true;
        }

        private void CreateAndAddViews()
        {
            _loadingSpinner = new NSProgressIndicator
            {
                Identifier = "_loadingSpinner",
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            _bottomContainerView = new NSView
            {
                Identifier = "_bottomContainerView",
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            _bottomContainerView.SetBackgroundColor(UIExtensions.ReleaseNotesBottomContainerBackgroundColor);
            // The button is placed inside the bottom bar, so its constraints are set against the
            // bar rather than the web view.
            _closeButton = Controls.DriveButton.PopUpButton(Strings.clouddrive_desktop_releasenotes_close);

            _bottomContainerView.AddSubview(_closeButton);
            AddSubview(_loadingSpinner);
            AddSubview(_bottomContainerView);

            // Start loading as soon as we show the webview.
            _loadingSpinner.StartAnimation(null);
            // Once the page commits, the spinner stops and the document's scroll view gets a
            // bottom inset equal to the bar's height. The scrollers are switched to overlay style
            // so they float over the content.
            CommitedLoad += (sender, args) =>
            {
                // Stop the loading spinner when the document commits the load.
                _loadingSpinner.StopAnimation(this);
                MainFrame.FrameView.DocumentView.EnclosingScrollView.ContentInsets =
                    new NSEdgeInsets(0, 0, _bottomContainerHeight, 0);
                MainFrame.FrameView.DocumentView.EnclosingScrollView.ScrollerStyle = NSScrollerStyle.Overlay;
            };

            // Need to create the request, because a standard LoadFrom call automatically
            // wipes the cache.
            var request = new NSUrlRequest(new NSUrl(_viewModel.ReleaseNotesUri.AbsoluteUri),
                NSUrlRequestCachePolicy.ReloadRevalidatingCacheData, 30);
            // The request uses a 30 second timeout and a cache policy that revalidates cached data
            // with the server before using it.
            MainFrame.LoadRequest(request);
        }

        /// <summary>
        /// The spinner is centred in the view. The bar is pinned to the leading, trailing and
        /// bottom edges with a fixed height, and the button sits 10 points in from the bar's
        /// trailing edge, centred vertically.
        /// </summary>
        private void CreateConstraints()
        {
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_loadingSpinner, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingSpinner, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_closeButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _bottomContainerView, NSLayoutAttribute.Trailing, 1, -10),
                NSLayoutConstraint.Create(_closeButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _bottomContainerView, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_bottomContainerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_bottomContainerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_bottomContainerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_bottomContainerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, _bottomContainerHeight)
            });
        }

        private void WireEvents()
        {
            _closeButton.AsObservable()
                .Subscribe(_ =>
                {
                    // This is not owned by this view, so we don't have the
                    // rights to close it, instead pass a close message to the service.
                    _eventService.Publish(new Intents.CloseReleaseNotesWindowIntent());
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// The spinner is disposed and set to null, and _scope is disposed, which ends the
        /// close-button subscription.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingSpinner?.Dispose();
                _loadingSpinner = null;
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
