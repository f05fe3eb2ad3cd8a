/*
 * Hosts a web page in a WebView sized for its own window, shows a spinner while the page loads,
 * and closes the window by posting a notification if loading fails or runs too long. LoadRequest
 * first fetches the link from the view model and sets its cookies on a background task, then loads
 * the page on the main thread. A completion source, set by the load events, tells the timeout
 * continuation whether the page finished. A nested policy delegate asks the view model how to
 * handle each navigation: keep it in the view, open it externally, cancel it, or close the window.
 */
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Foundation;
using NullGuard;
using System;
using System.Threading;
using System.Threading.Tasks;
using WebKit;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under the name "UpsellView".
    /// </summary>
    [Register("UpsellView")]
    public class UpsellView : WebView
    {
        /// <summary>
        /// Notification posted when the upsell view should close, e.g. after a load timeout
        /// </summary>
        public static readonly NSString UpsellViewCloseNotification = new NSString("UpsellViewTimeout");

        /// <summary>
        /// The window service uses these to size the window, and the spinner's position is derived
        /// from them.
        /// </summary>
        public const int WindowWidth = 1002;
        public const int WindowHeight = 740;

        private readonly UpsellWindowViewModel _viewModel;

        public UpsellView(UpsellWindowViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "[NullGuard] viewModel is null.");
            }

            _viewModel = viewModel;
        }

        public void LoadRequest()
        {
            // No back/forward history is kept, so the page cannot be navigated back through.
            SetMaintainsBackForwardList(false);

            PolicyDelegate = new UpsellWebDelegate(_viewModel);

            // 485 = (1002 - 32) / 2 and 354 = (740 - 32) / 2, which centres the 32-point spinner
            // in the window's size.
            var spinner = new NSProgressIndicator(new CoreGraphics.CGRect(485, 354, 32, 32))
            {
                Indeterminate = true,
                Style = NSProgressIndicatorStyle.Spinning,
                IsDisplayedWhenStopped = false
            };

            AddSubview(spinner);
            spinner.StartAnimation(this);

            var viewFrameLoadComplete = new TaskCompletionSource<bool>();

            // attach below two events to handle timeout from webview frame
            FailedLoadWithError += (s, e) => viewFrameLoadComplete.TrySetResult(false);

            // TrySetResult lets only the first of FailedLoadWithError or FinishedLoad set the
            // result, and true marks a successful load.
            FinishedLoad += (s, e) => viewFrameLoadComplete.TrySetResult(true);

            // The spinner goes away once the first content is committed, before the whole load has
            // finished.
            CommitedLoad += (s, e) =>
            {
                // happens on main thread
                spinner.StopAnimation(this);
                spinner.Dispose();
            };

            var cts = new CancellationTokenSource();

            // Cookies for the URL are set before the page is requested, so the first request
            // carries them.
            var loadTask = new Task(async () =>
            {
                var url = _viewModel.GetLink();

                try
                {
                    await _viewModel.SetWebsiteCookies(url).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, "Failed to load upsell web view");
                }
                finally
                {
                    // The page is requested from finally, so it loads even if setting cookies
                    // threw; the WebView is touched only on the main thread.
                    InvokeOnMainThread(() => MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url))));
                }
            }, cts.Token);

            // safety, if the view frame takes too long to load, close the window
            // it may take upto 15 secs in worst case, for the view to load and fire the upsell dialog
            loadTask.StartWithTimeout(viewFrameLoadComplete, TimeSpan.FromSeconds(15))
                .ContinueWith(t =>
                {
                    // The window is closed unless the load finished with true, which covers both a
                    // failed load and a timeout; Result is read only after IsCompleted is checked,
                    // so it never blocks.
                    if (!(viewFrameLoadComplete.Task.IsCompleted && viewFrameLoadComplete.Task.Result))
                    {
                        cts.Cancel();

                        InvokeOnMainThread(() => NSNotificationCenter.DefaultCenter.PostNotificationName(UpsellViewCloseNotification, null));
                    }
                });
        }

        /// <summary>
        /// Holds the view model through a weak reference, so the delegate alone does not keep it
        /// alive.
        /// </summary>
        private sealed class UpsellWebDelegate : WebPolicyDelegate
        {
            private readonly WeakReference<UpsellWindowViewModel> _viewModelRef;

            public UpsellWebDelegate(UpsellWindowViewModel viewModel)
            {
                this._viewModelRef = new WeakReference<UpsellWindowViewModel>(viewModel);
            }

            public override void DecidePolicyForNavigation(
                WebView webView,
                [AllowNull] NSDictionary actionInformation,
                [AllowNull] NSUrlRequest request,
                WebFrame frame,
                [AllowNull] NSObject decisionToken)
            {
                if (webView == null)
                {
                    throw new ArgumentNullException("webView", "[NullGuard] webView is null.");
                }

                if (actionInformation == null)
                {
                    throw new ArgumentNullException(
                        "actionInformation",
                        "[NullGuard] actionInformation is null.");
                }

                if (request == null)
                {
                    throw new ArgumentNullException("request", "[NullGuard] request is null.");
                }

                if (frame == null)
                {
                    throw new ArgumentNullException("frame", "[NullGuard] frame is null.");
                }

                if (decisionToken == null)
                {
                    throw new ArgumentNullException(
                        "decisionToken",
                        "[NullGuard] decisionToken is null.");
                }

                UpsellWindowViewModel viewModel;
                // If the view model has been collected, the method returns without deciding.
                if (!_viewModelRef.TryGetTarget(out viewModel))
                {
                    return;
                }

                // The result is a set of flags, and each set flag is acted on in turn.
                var action = viewModel.EvaluateNavigation(request.Url?.ToString());

                // open the url in another window
                if (action.HasFlag(NavigationResult.LaunchExternal))
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
                }

                if (action.HasFlag(NavigationResult.CloseBrowser))
                {
                    InvokeOnMainThread(() => NSNotificationCenter.DefaultCenter.PostNotificationName(UpsellViewCloseNotification, null));
                }

                // Cancel stops the navigation even when LaunchExternal or CloseBrowser was also
                // acted on above.
                if (action.HasFlag(NavigationResult.Cancel))
                {
                    DecideIgnore(decisionToken);
                    return;
                }

                // Only a value exactly equal to InApp reaches DecideUse; any other value without
                // Cancel reaches neither DecideIgnore nor DecideUse.
                if (action == NavigationResult.InApp)
                {
                    DecideUse(decisionToken);
                }
            }

            /// <summary>
            /// Every request for a new window is opened externally through NSWorkspace.
            /// </summary>
            public override void DecidePolicyForNewWindow(
                WebView webView,
                [AllowNull] NSDictionary actionInformation,
                [AllowNull] NSUrlRequest request,
                [AllowNull] string newFrameName,
                [AllowNull] NSObject decisionToken)
            {
                if (webView == null)
                {
                    throw new ArgumentNullException("webView", "[NullGuard] webView is null.");
                }

                if (actionInformation == null)
                {
                    throw new ArgumentNullException(
                        "actionInformation",
                        "[NullGuard] actionInformation is null.");
                }

                if (request == null)
                {
                    throw new ArgumentNullException("request", "[NullGuard] request is null.");
                }

                if (newFrameName == null)
                {
                    throw new ArgumentNullException(
                        "newFrameName",
                        "[NullGuard] newFrameName is null.");
                }

                if (decisionToken == null)
                {
                    throw new ArgumentNullException(
                        "decisionToken",
                        "[NullGuard] decisionToken is null.");
                }

                NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
            }
        }
    }
}
