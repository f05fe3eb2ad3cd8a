/*
 * Forwards the web view's finished-navigation callback to a .NET event after checking that both
 * arguments are non-null; with no subscribers attached, the callback does nothing beyond that
 * check.
 */
using AppKit;
using WebKit;
using Foundation;
using Amazon.CloudDrive.Helpers;


namespace Amazon.CloudDrive.UI.Webviews
{
    public class NavigationDelegate : WKNavigationDelegate
    {
        public delegate void FinishNavigationHandler(WKWebView webView,WKNavigation args);

        public event FinishNavigationHandler FinishNavigation;

        public NavigationDelegate() { }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            Guard.NotNull(webView, nameof(webView))
                     .NotNull(navigation, nameof(navigation));
            
            FinishNavigation?.Invoke(webView, navigation);
        }
    }
}
