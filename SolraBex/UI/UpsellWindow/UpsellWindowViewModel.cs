/*
 * Backs the upsell web window. It builds the photos upgrade link, opens URLs in the system browser
 * and sets website auth cookies for a URL. EvaluateNavigation sorts each navigation into four
 * outcomes: stay in the window, cancel, close the browser, or cancel and open externally. The last
 * outcome is the default for any address it does not recognise.
 */
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Authentication;
using JetBrains.Annotations;
using NullGuard;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    [ExcludeFromCodeCoverage]
    public sealed class UpsellWindowViewModel : ReactiveLiteObject
    {
        public const string EventTag = "UpsellWindow";
        private readonly ITokenProvider _tokenProvider;
        private readonly IPandaService _pandaService;
        private readonly IDomainProvider _domainProvider;
        private readonly IBrowserLauncher _browserLauncher;
        private readonly ILocalization _localization;
        private readonly IWebCookieManager _cookieManager;

        public UpsellWindowViewModel(
            [NotNull] ITokenProvider tokenProvider,
            [NotNull] IPandaService pandaService,
            [NotNull] IDomainProvider domainProvider,
            [NotNull] IBrowserLauncher browserLauncher,
            [NotNull] IWebCookieManager cookieManager,
            [NotNull] ILocalization localization)
        {
            if (tokenProvider == null) throw new ArgumentNullException(nameof(tokenProvider));
            if (pandaService == null) throw new ArgumentNullException(nameof(pandaService));
            if (domainProvider == null) throw new ArgumentNullException(nameof(domainProvider));
            if (browserLauncher == null) throw new ArgumentNullException(nameof(browserLauncher));
            if (cookieManager == null) throw new ArgumentNullException(nameof(cookieManager));
            if (localization == null) throw new ArgumentNullException(nameof(localization));

            _tokenProvider = tokenProvider;
            _pandaService = pandaService;
            _domainProvider = domainProvider;
            _browserLauncher = browserLauncher;
            _localization = localization;
            _cookieManager = cookieManager;
        }

        /// <summary>
        /// A null link is turned into an InvalidOperationException instead of being returned.
        /// </summary>
        public string GetLink() => _domainProvider.BuildLink(CloudDriveLink.PhotosUpgrade)
            ?? throw new InvalidOperationException("Return value of GetLink is null.");

        public void LaunchUrl([AllowNull] string url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            _browserLauncher.LaunchUrl(url);
        }

        [ItemCanBeNull]
        public async Task<bool> SetWebsiteCookies([AllowNull] string url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            // The cookie manager's result is passed through. ConfigureAwait(false) means the
            // continuation does not return to the calling context.
            return await _cookieManager.SetWebsiteAuthCookies(url).ConfigureAwait(false);
        }

        public NavigationResult EvaluateNavigation([AllowNull] string uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            // The default is to block the load in the window and open it externally. Any URI that
            // none of the checks match keeps this result.
            var result = NavigationResult.Cancel | NavigationResult.LaunchExternal;

            // The loop runs only once, because every path breaks. The first match wins, so a URI
            // containing both quit and upgrade gives Cancel and CloseBrowser.
            while (true)
            {
                if (uri.Contains("/photos/webview/quit"))
                {
                    result = NavigationResult.Cancel | NavigationResult.CloseBrowser;
                    break;
                }

                // Only an exact about:blank matches this check.
                if (uri == "about:blank")
                {
                    result = NavigationResult.Cancel;
                    break;
                }

                if (uri.Contains("/photos/webview/upgrade"))
                {
                    result = NavigationResult.InApp;
                    break;
                }

                // Outside the EU these paths stay in the app. Inside the EU they fall through to
                // the default, so a /dppui/ URI is cancelled and opened externally.
                if (uri.Contains("/dppui/") || uri.Contains("/photos/storage/order"))
                {
                    if (!_localization.IsEuropeanUnion)
                    {
                        result = NavigationResult.InApp;
                        break;
                    }
                }

                // This break is reached when nothing above matched, and the default result stands.
                break;
            }

            return result;
        }
    }
}
