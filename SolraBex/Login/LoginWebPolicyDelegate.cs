/*
 * Acts as the policy delegate for the login web view and inspects each navigation. Inside the
 * sign-in portal it looks for an authorization code in the URL. When a code appears, it completes
 * its task with that code plus the client id and code verifier from the UrlForAuthCode given at
 * construction. Links outside the portal, and requests for new windows, open in the default
 * browser instead of the web view. Each instance owns one task that completes at most once, so a
 * fresh sign-in needs a fresh instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using WebKit;
using Foundation;
using AppKit;

using Amazon.CloudDrive.Helpers;

using Amazon.Auth.Map;
using Autofac;

namespace Amazon.CloudDrive.Login
{
    public class LoginWebPolicyDelegate : WebPolicyDelegate
    {
        private const string AuthCodeParamKey = "openid.oa2.authorization_code";
        /// <summary>
        /// Supplies the client id and code verifier that are paired with the received code; the
        /// controller passes the same object whose URL it loads.
        /// </summary>
        private readonly UrlForAuthCode _urlForAuthCode;
        #region Properties
        /// <summary>
        /// Once the authorization code is received it is set by the authcode received event handler
        /// </summary>
        public TaskCompletionSource<AuthPortalResult> AuthCodeReceived { get; private set; }
        #endregion

        #region Constructors
        public LoginWebPolicyDelegate(UrlForAuthCode urlForAuthCode)
        {
            // Created here so that a caller can await the task before any navigation has happened.
            AuthCodeReceived = new TaskCompletionSource<AuthPortalResult>();
            _urlForAuthCode = urlForAuthCode;

        }
        #endregion

        #region Delegate methods
        /// <summary>
        /// Every branch ends with exactly one DecideUse or DecideIgnore call, which WebKit needs
        /// before the navigation can go on. The /ap/ test runs first, so a URL containing both /ap/
        /// and /gp/ is treated as a portal URL.
        /// </summary>
        public override void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
        {
            if (webView == null) throw new ArgumentNullException(nameof(webView), "[NullGuard] " + nameof(webView) + " is null.");
            if (actionInformation == null) throw new ArgumentNullException(nameof(actionInformation), "[NullGuard] " + nameof(actionInformation) + " is null.");
            if (request == null) throw new ArgumentNullException(nameof(request), "[NullGuard] " + nameof(request) + " is null.");
            if (frame == null) throw new ArgumentNullException(nameof(frame), "[NullGuard] " + nameof(frame) + " is null.");
            if (decisionToken == null) throw new ArgumentNullException(nameof(decisionToken), "[NullGuard] " + nameof(decisionToken) + " is null.");

            // We need to extract the authorization code from the web view. It would be the parameter
            // openid.oa2.authorization_code=xxx
            // in the URL. But we only need the extract the authcode when we received a URL with /ap/ (ie inside AP) 
            // but not when external URL (with /gp/ in it)
            string url = request.Url.ToString();
            if (url.Contains("/ap/"))
            {
                var authCode = request.Url.GetParameterValue(AuthCodeParamKey);

                // A portal page without the parameter, such as the sign-in form itself, loads
                // normally.
                if (!string.IsNullOrEmpty(authCode))
                {
                    var clientId = _urlForAuthCode.ClientId;
                    var codeVerifier = _urlForAuthCode.CodeVerifier;
                    // TrySetResult ignores any later codes, so only the first code reaches the
                    // awaiting caller. Ignoring this navigation keeps the redirect page that
                    // carries the code from loading.
                    AuthCodeReceived.TrySetResult(new AuthPortalResult(clientId, authCode, codeVerifier));
                    WebView.DecideIgnore(decisionToken);
                }
                else
                {
                    WebView.DecideUse(decisionToken);
                }
            }
            else if (url.Contains("/gp/"))
            {
                // Opened in the user's default browser while the web view stays on its current
                // page.
                NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
                WebView.DecideIgnore(decisionToken);
            }
            else
            {
                // Any other URL loads normally, with no code check.
                WebView.DecideUse(decisionToken);
            }
            
        }
        #endregion 

        /// <summary>
        /// A page that asks for a new window has its URL sent to the default browser rather than to
        /// a second web view.
        /// </summary>
        public override void DecidePolicyForNewWindow(WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken)
        {
            if (webView == null) throw new ArgumentNullException(nameof(webView), "[NullGuard] " + nameof(webView) + " is null.");
            if (actionInformation == null) throw new ArgumentNullException(nameof(actionInformation), "[NullGuard] " + nameof(actionInformation) + " is null.");
            if (request == null) throw new ArgumentNullException(nameof(request), "[NullGuard] " + nameof(request) + " is null.");
            if (newFrameName == null) throw new ArgumentNullException(nameof(newFrameName), "[NullGuard] " + nameof(newFrameName) + " is null.");
            if (decisionToken == null) throw new ArgumentNullException(nameof(decisionToken), "[NullGuard] " + nameof(decisionToken) + " is null.");

            NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
        }
    }// end of class
}
