/*
 * Builds the sign-in window: a welcome panel on the left and, at x = 500, a 380x528 container that
 * stacks a web view, a loading spinner, a no-network notice and a back-link panel. Network
 * availability callbacks decide when the sign-in page is loaded. A flag set by the web view's load
 * events tells a later callback whether a reload is still needed. The policy delegate built in the
 * constructor watches navigation and completes the task that LoginCompletion hands out once an
 * authorization code appears. Closing the window quits the app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using WebKit;
using Foundation;
using AppKit;
using CoreGraphics;

using Amazon.CloudDrive.Helpers;
using CoreAnimation;

using Amazon.Auth.Map;
using Autofac;
using Newtonsoft.Json.Linq;
using Amazon.Auth.Map.Services.Panda;
using Splat;
using MonoMac.AppKit;

using Serilog.Events;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Login
{
    /// <summary>
    /// This is the final strategy for authcode - We're using a webview login UI
    /// </summary>
    public class LoginWindowController : NSWindowController
    {
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly INetworkDetector _networkDetector;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly IMAPMetadata _mapMetadata;
        private readonly IAppShutdown _appShutdown;

        #region Login properties
        /// <summary>
        /// Computed once in the constructor and reused by every load and by each new policy
        /// delegate, so reloads and Refresh target the same URL and code verifier.
        /// </summary>
        private readonly UrlForAuthCode _urlForAuthCode;
        /// <summary>
        /// Replaced by Refresh; LoginCompletion awaits whichever instance is current at the moment
        /// it is called.
        /// </summary>
        private LoginWebPolicyDelegate _loginWebPolicyDelegate;
        private WebView _webView;
        #endregion

        #region UI Controls
        private NSView _noNetworkView;
        private NSView _backButtonContainerView;
        private NSTextView _backButton;
        private NSView _loadingView;
        private NSView _authPortalWindowContainer;
        private NSView _authPortalWelcomeView;
        private NSImageView _backButtonImageContainerView;
        #endregion

        /// <summary>
        /// False until the first FinishedLoad, so the first callback reporting the network as
        /// available triggers the initial load. Load failures and an unavailable report set it
        /// false again, which makes the next available report reload the page.
        /// </summary>
        private bool _lastWebViewRequestWasASuccess;

        #region Constructors
        /// <summary>
        /// Builds the window at once; the sign-in page loads on the first network availability
        /// callback, since no request has succeeded yet.
        /// </summary>
        public LoginWindowController(IAuthPortalUrl authPortalUrl, INetworkDetector networkDetector,
            IFraudMetadata fraudMetadata, IMAPMetadata mapMetadata, IAppShutdown appShutdown)
            : base(new NSWindow())
        {
            _authPortalUrl = authPortalUrl ?? throw new ArgumentNullException(nameof(authPortalUrl));
            _networkDetector = networkDetector ?? throw new ArgumentNullException(nameof(networkDetector));
            _fraudMetadata = fraudMetadata ?? throw new ArgumentNullException(nameof(fraudMetadata));
            _mapMetadata = mapMetadata ?? throw new ArgumentNullException(nameof(mapMetadata));
            _appShutdown = appShutdown ?? throw new ArgumentNullException(nameof(appShutdown));

            // Must run before the delegate is built, because the delegate reads the client id and
            // code verifier from this object.
            _urlForAuthCode = _authPortalUrl.GetUrlForAuthCode();
            _loginWebPolicyDelegate = new LoginWebPolicyDelegate(_urlForAuthCode);
            InitLoginViews();
        }
        #endregion

        #region Login Views
        /// <summary>
        /// Order matters here. The welcome and container views are created first because the
        /// no-network, loading and web views size themselves from the container frame. The back
        /// panel must exist before HideBackButton touches it. Subviews added later draw above
        /// earlier ones, so the back panel sits on top, the notice covers the spinner, and the
        /// spinner covers the web view. Subscribing to the network detector comes last because its
        /// callback touches these views.
        /// </summary>
        public void InitLoginViews()
        {
            Window.Title = Resources.Strings.clouddrive_desktop_title;
            Window.ReleasedWhenClosed = true;
            Window.StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled
                                                     | NSWindowStyle.Miniaturizable;

            Window.SetContentSize(LoginConstants.AuthPortalWindowSize);

            InitAuthPortalWelcomeView();

            InitAuthPortalContainerView();

            InitNoNetworkView(_authPortalWindowContainer.Frame);

            InitLoadingView(_authPortalWindowContainer.Frame);

            InitWebView(_authPortalWindowContainer.Frame);

            InitBackButtonContainerView();

            _authPortalWindowContainer.AddSubview(_webView);
            _authPortalWindowContainer.AddSubview(_loadingView);
            _authPortalWindowContainer.AddSubview(_noNetworkView);
            _authPortalWindowContainer.AddSubview(_backButtonContainerView);

            // A fresh content view sized to the window replaces the default one. Layer backing is
            // switched on, and CanDrawSubviewsIntoLayer lets the subviews render into this view's
            // single layer.
            Window.ContentView = new NSView(Window.Frame);
            Window.ContentView.WantsLayer = true;
            Window.ContentView.CanDrawSubviewsIntoLayer = true;

            Window.ContentView.AddSubview(_authPortalWelcomeView);
            Window.ContentView.AddSubview(_authPortalWindowContainer);
            // The window starts on the sign-in layout: the panel is hidden and the web view fills
            // the whole 380x528 container.
            HideBackButton(_authPortalWindowContainer.Frame);

            // Closing the window quits the app through HandleShouldClose.
            Window.WindowShouldClose += this.HandleShouldClose;

            _networkDetector.Subscribe(NetworkDetector_AvailabilityChanged);
            // The check is not awaited; the callback subscribed above is what reacts to the
            // availability it reports.
            _networkDetector.CheckAvailabilityAsync(false);
        }

        private void InitAuthPortalWelcomeView()
        {
            // The null check keeps the existing welcome view when InitLoginViews runs again from
            // Refresh, while every other view is rebuilt each time.
            if (_authPortalWelcomeView == null)
            {
                _authPortalWelcomeView = WelcomeView.CreateView();
            }

        }

        private void InitAuthPortalContainerView()
        {
            _authPortalWindowContainer = new NSView();
            _authPortalWindowContainer.SetFrameOrigin(LoginConstants.AuthPortalContainerLocation);
            _authPortalWindowContainer.SetFrameSize(LoginConstants.AuthPortalContainerSize);

            _authPortalWindowContainer.SetBackgroundColor(LoginConstants.White);
        }

        /// <summary>
        /// Builds the hidden notice shown while the network is down: an optional alert icon, a
        /// heading, a description and a Retry button, stacked and centred vertically in the
        /// container. Only the width and height of windowRec are used for layout, and the origin is
        /// reset to (0, 0) so the view sits at the container's corner.
        /// </summary>
        private void InitNoNetworkView(CGRect windowRec)
        {
            _noNetworkView = new NSView(windowRec);
            _noNetworkView.SetFrameOrigin(CGPoint.Empty);
            _noNetworkView.SetFrameSize(LoginConstants.AuthPortalContainerSize);
            _noNetworkView.Hidden = true;

            _noNetworkView.SetBackgroundColor(LoginConstants.White);

            // Add Alert Icon
            var iconImagePath = NSBundle.MainBundle.PathForImageResource(LoginConstants.NoNetworkAlertIconName);
            NSImageView iconImage = null;
            // The icon is skipped when the bundle has no image of that name, and the height total
            // below then leaves it out as well.
            if (iconImagePath != null)
            {
                var amazonImage = new NSImage(iconImagePath);
                amazonImage.Size = LoginConstants.NoNetworkAlertIconSize;
                iconImage = new NSImageView();
                iconImage.SetFrameSize(LoginConstants.NoNetworkAlertIconSize);
                iconImage.SetBackgroundColor(NSColor.Clear.CGColor);
                iconImage.Image = amazonImage;
            }

            // Add Title text
            var labelStr = Resources.Strings.clouddrive_desktop_login_ui_no_network_heading;
            NSTextView title = new NSTextView();
            // Text is first laid out at 90% of the container width, and the 5% left margin set
            // later centres it; for the 380-point container that is 342 points wide starting at x
            // = 19.
            title.SetFrameSize(new CGSize(windowRec.Width * .9f,50));
            title.Editable = false;
            title.Selectable = false;
            title.Alignment = NSTextAlignment.Center;
            title.TextColor = LoginConstants.NoNetworkAuthPortalTitleTextColor;
            title.Font = NSFont.FromFontName(LoginConstants.HelveticaNeue, 16f);
            title.Value = labelStr;
            title.SizeToFit();

            // Add Description text
            labelStr = Resources.Strings.clouddrive_desktop_login_ui_no_network_description;
            var desc = new NSTextView();
            desc.SetFrameSize(new CGSize(windowRec.Width * .9f,50));
            desc.Editable = false;
            desc.Selectable = false;
            // The description uses an attributed string so that line spacing can be set, which the
            // plain Value property used for the heading cannot carry; each attribute covers the
            // full text range.
            desc.TextStorage.SetString(new NSMutableAttributedString(labelStr));
            var stringLength = new NSRange(0, desc.TextStorage.Length);
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle() { LineSpacing = 7f, Alignment = NSTextAlignment.Center };
            desc.TextStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, stringLength);
            desc.TextStorage.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(LoginConstants.HelveticaNeue, 13f), stringLength);
            desc.TextStorage.AddAttribute(NSStringAttributeKey.ForegroundColor, LoginConstants.NoNetworkAuthPortalDescTextColor, stringLength);
            desc.SizeToFit();

            // Add Retry button
            var retryBtn = new NSButton();
            retryBtn.Title =  Resources.Strings.clouddrive_desktop_login_ui_retry_button;
            retryBtn.BezelStyle = NSBezelStyle.ShadowlessSquare;
            // The Return key presses this button.
            retryBtn.KeyEquivalent = "\r";
            retryBtn.SizeToFit();
            retryBtn.Target = this;
            // This selector must match the Export name on NoNetwork_Retry exactly, or the click
            // finds no method to call.
            retryBtn.Action = new ObjCRuntime.Selector("NoNetwork_Retry:");

            // Positions
            var totalHeight = desc.Frame.Height + title.Frame.Height + retryBtn.Frame.Height;
            if (iconImage != null)
            {
                totalHeight += iconImage.Frame.Height;
            }

            retryBtn.SetFrameOrigin(new CGPoint(((windowRec.Width - retryBtn.Frame.Width) / 2), ((windowRec.Height - totalHeight) / 2)));
            desc.SetFrameOrigin(new CGPoint(windowRec.Width * 0.05f, retryBtn.Frame.Bottom + 20));
            title.SetFrameOrigin(new CGPoint(desc.Frame.Left, desc.Frame.Bottom + 10));

            if (iconImage != null)
            {
                iconImage.SetFrameOrigin(new CGPoint(((windowRec.Width - iconImage.Frame.Width) / 2), title.Frame.Bottom + 15));
                _noNetworkView.AddSubview(iconImage);
            }

            _noNetworkView.AddSubview(title);
            _noNetworkView.AddSubview(desc);
            _noNetworkView.AddSubview(retryBtn);
        }

        private void InitLoadingView(CGRect windowRec)
        {
            // Builds a hidden white overlay with a centred spinner; the network callback shows it
            // before a load and FinishedLoad hides it. The spinner animates from creation on its
            // own thread, so it is already moving whenever the overlay is unhidden.
            _loadingView = new NSView(windowRec);
            _loadingView.SetFrameOrigin(CGPoint.Empty);
            _loadingView.SetFrameSize(LoginConstants.AuthPortalContainerSize);
            _loadingView.Hidden = true;
            _loadingView.SetBackgroundColor(LoginConstants.White); // white background

            var spinner = new NSProgressIndicator();
            spinner.Style = NSProgressIndicatorStyle.Spinning;
            spinner.Hidden = false;
            spinner.IsDisplayedWhenStopped = true;
            spinner.Indeterminate = true;
            spinner.UsesThreadedAnimation = true;
            spinner.StartAnimation(null);
            spinner.SizeToFit();
            // Centred in the container: a 32-point spinner in 380x528 lands at (174, 248).
            spinner.SetFrameOrigin(new CGPoint(((windowRec.Width - spinner.Frame.Width) / 2), ((windowRec.Height - spinner.Frame.Height) / 2)));

            _loadingView.AddSubview(spinner);
        }

        private void InitWebView(CGRect windowRec)
        {
            _webView = new WebView();
            _webView.SetFrameOrigin(CGPoint.Empty);
            _webView.SetFrameSize(windowRec.Size);
            // The delegate is attached before any load, so it sees the redirect that carries the
            // authorization code.
            _webView.PolicyDelegate = _loginWebPolicyDelegate;

            // A main-frame load failure is logged and counted in both metrics, and it clears the
            // success flag so the next available-network callback reloads the page.
            _webView.FailedLoadWithError += (object sender, WebFrameErrorEventArgs e) =>
                                                            {
                                                                App.Logger.Fatal(new NSErrorException(e.Error), "Failed to load auth portal");
                                                                App.AddHealthMetric(HealthMetrics.Fatal.LoginPageLoad, 1, level: LogEventLevel.Information);
                                                                App.AddBusinessMetric(BusinessMetrics.LoginScreenLoadFailed, 1, level: LogEventLevel.Information);

                                                                _lastWebViewRequestWasASuccess = false;
                                                            };

            // A failure before the page is committed only clears the flag, without logging or
            // metrics.
            _webView.FailedProvisionalLoad += (object sender, WebFrameErrorEventArgs e) =>
                                                            {
                                                                _lastWebViewRequestWasASuccess = false;
                                                            };


            // A completed load chooses the back-panel layout from the URL now shown, hides the
            // spinner overlay, and marks the page as loaded so that availability callbacks stop
            // reloading it.
            _webView.FinishedLoad += (object sender, WebFrameEventArgs e) =>
                                                            {
                                                                ToggleBackButtonVisibility(_authPortalWindowContainer.Frame, e.ForFrame.WebView.MainFrameUrl);
                                                                _loadingView.Hidden = true;
                                                                _lastWebViewRequestWasASuccess = true;
                                                                return;
                                                            };
            // Every request from this view sends this fixed mobile browser user-agent string
            // instead of WebKit's default one.
            _webView.CustomUserAgent = "Mozilla/5.0 (Linux; Android 4.4; Nexus 5 Build/_BuildID_) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/30.0.0.0 Mobile Safari/537.36";
        }

        /// <summary>
        /// Builds the 380x40 panel anchored at the container's bottom-left corner; HideBackButton
        /// hides it right after InitLoginViews assembles the views.
        /// </summary>
        private void InitBackButtonContainerView()
        {
            _backButtonContainerView = new NSView();
            _backButtonContainerView.SetFrameOrigin(CGPoint.Empty);
            _backButtonContainerView.SetFrameSize(LoginConstants.BackPanelSize);
            _backButtonContainerView.SetBackgroundColor(LoginConstants.BackPanelBackgroundColor.CGColor);

            CALayer border = new CALayer();
            border.BorderColor = LoginConstants.BackPanelBorderColor.CGColor;
            border.BorderWidth = 1;
            // A one-point border layer at y = 39, the panel's top edge in unflipped coordinates,
            // separates the panel from the web view above it.
            border.Frame = new CGRect(0, _backButtonContainerView.Frame.Height - 1, _backButtonContainerView.Frame.Width, 1);
            _backButtonContainerView.Layer.AddSublayer(border);

            // Both constructors read the panel's frame height, so the panel must be sized first;
            // the arrow image is optional and is added only when the bundle contains it.
            ConstructBackButtonImage();

            ConstructBackButton();

            if (_backButtonImageContainerView != null)
            {
                _backButtonContainerView.AddSubview(_backButtonImageContainerView);              
            }

            _backButtonContainerView.AddSubview(_backButton);
        }

        /// <summary>
        /// The view change is queued onto the main thread because it edits views. Any page whose
        /// lowercased URL lacks /ap/signin gets the back panel, so leaving the sign-in page offers
        /// a way back, and returning to it hides the panel again.
        /// </summary>
        private void ToggleBackButtonVisibility(CGRect windowRec, string url)
        {
            BeginInvokeOnMainThread(() =>
            {
                if (_backButtonContainerView != null)
                {
                    if (!url.ToLower().Contains(LoginConstants.AuthPortalSignInUrlPart))
                    {
                        ShowBackButton(windowRec);
                    }
                    else
                    {
                        HideBackButton(windowRec);
                    }
                }
            });
        }
        
        private void ConstructBackButtonImage()
        {
            var imagePath = NSBundle.MainBundle.PathForImageResource(LoginConstants.BackButtonImageName);
            if (imagePath != null)
            {
                _backButtonImageContainerView = new NSImageView();
                _backButtonImageContainerView.SetFrameSize(LoginConstants.BackButtonImageSize);
                // Vertically centred at x = 14: with the 40-point panel and 11-point image, y = 20
                // - 5.5 = 14.5.
                _backButtonImageContainerView.SetFrameOrigin(new CGPoint(14, _backButtonContainerView.Frame.Height / 2 - _backButtonImageContainerView.Frame.Height / 2));

                _backButtonImageContainerView.SetBackgroundColor(LoginConstants.BackPanelBackgroundColor.CGColor);
                _backButtonImageContainerView.Image = new NSImage(imagePath);
                _backButtonImageContainerView.ImageAlignment = NSImageAlignment.Left;
            }
        }

        private void ConstructBackButton()
        {
            // The back link is a read-only text view rather than a button. Marking the whole text
            // with a Link attribute makes clicks raise LinkClicked, and LinkTextAttributes keep
            // the link colour and show a pointing-hand cursor.
            _backButton = new NSTextView();

            _backButton.Editable = false;
            _backButton.TextStorage.SetString(new NSMutableAttributedString(Resources.Strings.clouddrive_desktop_login_back_button));
            var stringLength = new NSRange(0, _backButton.TextStorage.Length);
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Left };
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, stringLength);
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.BackgroundColor, LoginConstants.BackPanelBackgroundColor, stringLength);
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.ForegroundColor, LoginConstants.BackButtonTextColor, stringLength);
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(LoginConstants.HelveticaFont, LoginConstants.BackButtonTextSize), stringLength);
            // The link value is an empty string; only the click event is used, never a link
            // target.
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.Link, NSString.Empty, stringLength);

            _backButton.LinkTextAttributes = new NSStringAttributes().ForegroundColor(LoginConstants.BackButtonTextColor)
                                                                     .Cursor(NSCursor.PointingHandCursor)
                                                                     .Dictionary;

            _backButton.DrawsBackground = false;

            _backButton.SetFrameSize(LoginConstants.BackPanelSize);
            // Positioned at x = 26 while the frame still has the panel's 40-point height, which
            // gives y = 20 - 20 = 0; SizeToFit then fits the frame to the text.
            _backButton.SetFrameOrigin(new CGPoint(26, _backButtonContainerView.Frame.Height / 2 - _backButton.Frame.Height / 2));

            _backButton.SizeToFit();

            _backButton.LinkClicked += BackButtonClickedHandler;
        }

        /// <summary>
        /// Shrinks the web view so the panel does not cover it. windowRec.Y is 0 for the container
        /// frame, so with the 528-point container and the 40-point panel, the web view starts at y
        /// = 40 and is 488 points tall.
        /// </summary>
        private void ShowBackButton(CGRect windowRec)
        {
            _backButtonContainerView.Hidden = false;

            if (_webView != null)
            {
                _webView.SetFrameOrigin(new CGPoint(0, windowRec.Y + _backButtonContainerView.Frame.Height));
                _webView.SetFrameSize(new CGSize(windowRec.Width, windowRec.Height - _backButtonContainerView.Frame.Height));
            }
        }

        /// <summary>
        /// Gives the web view the whole container again, starting at (0, 0).
        /// </summary>
        private void HideBackButton(CGRect windowRec)
        {
            _backButtonContainerView.Hidden = true;

            if (_webView != null)
            {
                _webView.SetFrameOrigin(CGPoint.Empty);
                _webView.SetFrameSize(windowRec.Size);
            }
        }
        #endregion

        #region Login Load WebView Methods
        /// <summary>
        /// Always loads the initial sign-in URL, so both the back link and network recovery restart
        /// sign-in from the beginning. The two cookies are stored first so that the very first
        /// request already carries them.
        /// </summary>
        private void WebView_LoadRequest()
        {
            SetCookie(_fraudMetadata.GetCookie());
            SetCookie(_mapMetadata.GetCookie());

            _webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(_urlForAuthCode.FullUrl)));
        }

        private void SetCookie(WebsiteCookie cookie)
        {
            // The cookie goes into the process-wide shared cookie store, where a cookie with the
            // same name, domain and path replaces the older one.
            var javaScriptCookie = new NSHttpCookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain);
            NSHttpCookieStorage.SharedStorage.SetCookie(javaScriptCookie);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Nothing happens when the network is up and the page has already loaded, so repeated
        /// available reports do not reload a page in the middle of sign-in. Otherwise the update
        /// runs on the main thread. When the network is up, the notice is hidden, the spinner is
        /// shown and the page loads. When it is down, the notice is shown above the spinner and the
        /// flag is cleared so that recovery reloads the page.
        /// </summary>
        private void NetworkDetector_AvailabilityChanged(NetworkAvailabilityEventArgs e)
        {
            if (!e.IsAvailable || !_lastWebViewRequestWasASuccess)
            {
                // Need to switch to the UI thread.
                BeginInvokeOnMainThread(() =>
                    {
                        _noNetworkView.AlphaValue = e.IsAvailable ? 0 : 255;
                        _noNetworkView.Hidden = e.IsAvailable;
                        _loadingView.Hidden = false;

                        if (e.IsAvailable)
                        {
                            WebView_LoadRequest();
                        }
                        else
                        {
                            _lastWebViewRequestWasASuccess = false;
                        }
                    });
            }
        }

        /// <summary>
        /// Closing the login window ends the whole app; returning true lets the window close.
        /// </summary>
        public bool HandleShouldClose(NSObject param)
        {
            if (param == null) throw new ArgumentNullException(nameof(param), "[NullGuard] " + nameof(param) + " is null.");

            _appShutdown.Quit();

            return true;
        }
        
        /// <summary>
        /// Returning true tells the text view the click was handled, so it does not try to open the
        /// empty link itself.
        /// </summary>
        private bool BackButtonClickedHandler(NSTextView textView, NSObject link, nuint charIndex)
        {
            // Need this because it is possible to trigger this handler when there isn't a web window to go back to
            if(_webView != null)
            {
                WebView_LoadRequest();
                return true;
            }

            return false;
        }

        [Export("NoNetwork_Retry:")]
        private void NoNetwork_Retry(NSButton sender)
        {
            // Runs the check on a thread-pool thread so the button action returns at once; the
            // outcome arrives through the subscribed callback, which switches back to the main
            // thread.
            System.Threading.Tasks.Task.Run(() => _networkDetector.CheckAvailabilityAsync(false));
        }
        #endregion

        /// <summary>
        /// Rebuilds the views around a new policy delegate whose task is pending again, then loads
        /// the sign-in page at once without waiting for a network callback. A task taken from
        /// LoginCompletion before this call belongs to the replaced delegate.
        /// </summary>
        public void Refresh()
        {
            _loginWebPolicyDelegate = new LoginWebPolicyDelegate(_urlForAuthCode);
            InitLoginViews();
            WebView_LoadRequest();
        }

        /// <summary>
        /// Completes when the current policy delegate sees an authorization code; nothing shown
        /// here faults or cancels the task, so it stays pending until a code arrives.
        /// </summary>
        public async Task<AuthPortalResult> LoginCompletion()
        {
            return await this._loginWebPolicyDelegate.AuthCodeReceived.Task;
        }
    }// end of class
}
