// Stand-in for the sign-in library (Amazon.Auth.Map): the profile and website-cookie calls, plain and with retries.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// GET {BaseUrl}/user/profile (headers x-amz-access-token and Authorization: Bearer) answers
    /// {user_id, name, email, mobile_number, postal_code}; POST {BaseUrl}/auth/cookies (form refresh_token, domain)
    /// answers {"response":{"tokens":{"cookies":[{Name, Value, Domain, Path}]}}}.
    /// </summary>
    public class PandaService : IPandaService
    {
        private readonly IPandaSettings _settings;
        private readonly IDomainProvider _domainProvider;
        private readonly HttpClient _httpClient = PandaHttp.CreateClient();

        public PandaService(IPandaSettings settings, IDomainProvider domainProvider)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        }

        /// <summary>Throws HttpRequestException (with the status code) unless the service answers a profile.</summary>
        public async Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken)
        {
            if (accessToken == null || !accessToken.HasValue)
            {
                throw new ArgumentException("An access token is needed.", nameof(accessToken));
            }

            using (var request = new HttpRequestMessage(HttpMethod.Get, PandaHttp.Url(_settings, "user/profile")))
            {
                request.Headers.Add("x-amz-access-token", accessToken.Value);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.Value);
                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var profile = response.IsSuccessStatusCode ? PandaHttp.TryParse<PandaGetUserProfileResponse>(body) : null;
                    return profile?.user_id != null
                        ? profile
                        : throw new HttpRequestException($"Profile service answered {(int)response.StatusCode}: {body}", null, response.StatusCode);
                }
            }
        }

        /// <summary>Any HTTP answer gives a response (check IsSuccessStatusCode); a network failure throws.</summary>
        public async Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken)
        {
            if (refreshToken == null || !refreshToken.HasValue)
            {
                throw new ArgumentException("A refresh token is needed.", nameof(refreshToken));
            }

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["refresh_token"] = refreshToken.Value,
                ["domain"] = _domainProvider.GetDomain()
            });
            using (var response = await _httpClient.PostAsync(PandaHttp.Url(_settings, "auth/cookies"), form).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var cookies = (response.IsSuccessStatusCode ? PandaHttp.TryParse<PandaWebsiteCookiesResponse>(body) : null)
                              ?? new PandaWebsiteCookiesResponse();
                cookies.StatusCode = response.StatusCode;
                return cookies;
            }
        }
    }

    /// <summary>PandaService with a short wait for the network (PandaNetworkTimeoutInSeconds) and retries with backoff.</summary>
    public class RetriablePandaService : IPandaService
    {
        private readonly PandaService _service;
        private readonly IPandaSettings _settings;
        private readonly INetworkDetector _networkDetector;
        private readonly ILogger _logger;

        public RetriablePandaService(PandaService service, IPandaSettings settings, INetworkDetector networkDetector, ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _networkDetector = networkDetector ?? throw new ArgumentNullException(nameof(networkDetector));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken) =>
            RunAsync(nameof(GetUserProfileAsync), () => _service.GetUserProfileAsync(accessToken));

        public Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken) =>
            RunAsync(nameof(GetAuthCookiesAsync), () => _service.GetAuthCookiesAsync(refreshToken),
                r => PandaHttp.IsTransient(r.StatusCode));

        private Task<T> RunAsync<T>(string name, Func<Task<T>> call, Func<T, bool> retryResult = null) =>
            PandaHttp.WithBackoffAsync(_settings, _logger, name, async () =>
            {
                // The call goes ahead even if the network is not seen in time; its own failure is retried.
                await _networkDetector.WaitUntilNetworkIsAvailable(TimeSpan.FromSeconds(_settings.PandaNetworkTimeoutInSeconds)).FirstOrDefaultAsync();
                return await call().ConfigureAwait(false);
            }, retryResult);
    }
}
