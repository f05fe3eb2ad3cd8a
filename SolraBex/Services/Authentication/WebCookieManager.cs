using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;
using Foundation;

namespace Amazon.CloudDrive.Services.Authentication
{
    /// <summary>
    /// Gets the signed-in user's website cookies (in exchange for the refresh token) and puts them
    /// in the shared cookie store, so web views open the account's pages signed in.
    /// </summary>
    public class WebCookieManager : IWebCookieManager
    {
        private readonly IPandaService _pandaService;
        private readonly ITokenProvider _tokenProvider;
        private readonly Serilog.ILogger _logger;

        public WebCookieManager(IPandaService pandaService, ITokenProvider tokenProvider, Serilog.ILogger logger)
        {
            _pandaService = pandaService ?? throw new ArgumentNullException(nameof(pandaService));
            _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<IEnumerable<WebsiteCookie>> GetAuthCookies()
        {
            var response = await _pandaService.GetAuthCookiesAsync(_tokenProvider.GetRefreshToken()).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.Warning("Could not get the website cookies: {0}", response);
                return Array.Empty<WebsiteCookie>();
            }

            return response.response?.tokens?.cookies ?? new List<WebsiteCookie>();
        }

        /// <summary>
        /// The url is the page about to be opened; the cookies carry their own domains.
        /// </summary>
        public async Task<bool> SetWebsiteAuthCookies(string url)
        {
            try
            {
                var count = 0;
                foreach (var cookie in await GetAuthCookies().ConfigureAwait(false))
                {
                    NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
                    count++;
                }

                return count > 0;
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Could not set the website cookies for {0}", url);
                return false;
            }
        }
    }
}
