// Stand-in for the sign-in library (Amazon.Auth.Map): sign-in, token refresh and sign-out against the token service.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Auth.Map.Tokens;
using Newtonsoft.Json;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// Token service: POST {BaseUrl}/auth/token (form; grant_type=authorization_code with code, code_verifier,
    /// client_id, or grant_type=refresh_token with refresh_token, client_id) answers
    /// {access_token, refresh_token, token_type, expires_in}; a rejected grant is 400/401 {"error":"invalid_grant"}.
    /// POST {BaseUrl}/auth/deregister (form refresh_token, client_id) on sign-out.
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly IPandaSettings _settings;
        private readonly IClientIdProvider _clientIdProvider;
        private readonly IAuthPortalWindow _authPortalWindow;
        private readonly IInvalidRefreshTokenHandler _invalidRefreshTokenHandler;
        private readonly INetworkDetector _networkDetector;
        private readonly ILogger _logger;
        private readonly Subject<ShowAuthPortalEventArgs> _showingAuthPortal = new Subject<ShowAuthPortalEventArgs>();
        private readonly SemaphoreSlim _renewLock = new SemaphoreSlim(1, 1);
        private readonly HttpClient _httpClient = PandaHttp.CreateClient();

        public AuthService(ITokenProvider tokenProvider, IPandaSettings settings, IClientIdProvider clientIdProvider,
            IAuthPortalWindow authPortalWindow, IInvalidRefreshTokenHandler invalidRefreshTokenHandler, INetworkDetector networkDetector, ILogger logger)
        {
            _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _clientIdProvider = clientIdProvider ?? throw new ArgumentNullException(nameof(clientIdProvider));
            _authPortalWindow = authPortalWindow ?? throw new ArgumentNullException(nameof(authPortalWindow));
            _invalidRefreshTokenHandler = invalidRefreshTokenHandler ?? throw new ArgumentNullException(nameof(invalidRefreshTokenHandler));
            _networkDetector = networkDetector ?? throw new ArgumentNullException(nameof(networkDetector));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal => _showingAuthPortal.AsObservable();

        public async Task<AmazonAccessToken> GetAccessTokenAsync()
        {
            var accessToken = _tokenProvider.GetAccessToken();
            if (IsUsable(accessToken))
            {
                _logger.WritePmetMetric("UseExistingAccessToken", 1);
                return accessToken;
            }

            return await RenewAccessTokenAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes with the stored refresh token, or signs in when there is none. Returns an empty token when sign-in
        /// gave no code or the grant was refused; while the token service gives no answer it waits for the network
        /// (see RequestTokenAsync); throws when the service answers with an error.
        /// </summary>
        public async Task<AmazonAccessToken> RenewAccessTokenAsync()
        {
            var before = _tokenProvider.GetAccessToken();
            await _renewLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Another caller renewed while this one waited.
                var current = _tokenProvider.GetAccessToken();
                if (!ReferenceEquals(current, before) && IsUsable(current))
                {
                    return current;
                }

                var refreshToken = _tokenProvider.GetRefreshToken();
                if (refreshToken != null && refreshToken.HasValue)
                {
                    var refreshed = await RequestTokenAsync(new Dictionary<string, string>
                    {
                        ["grant_type"] = "refresh_token",
                        ["refresh_token"] = refreshToken.Value,
                        ["client_id"] = _clientIdProvider.GetClientId()
                    }).ConfigureAwait(false);
                    if (refreshed != null)
                    {
                        _logger.WritePmetMetric("RefreshAccessTokenSuccess", 1);
                        return Store(refreshed, refreshToken);
                    }

                    _logger.WriteLog("The token service refused the stored refresh token.");
                    _logger.WritePmetMetric("InvalidRefreshToken", 1);
                    if (await _invalidRefreshTokenHandler.Handle().ConfigureAwait(false))
                    {
                        return new AmazonAccessToken();
                    }
                }

                return await SignInAsync().ConfigureAwait(false);
            }
            finally
            {
                _renewLock.Release();
            }
        }

        public async Task SignOutAsync()
        {
            await _renewLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var refreshToken = _tokenProvider.GetRefreshToken();
                if (refreshToken != null && refreshToken.HasValue)
                {
                    try
                    {
                        using (var response = await _httpClient.PostAsync(PandaHttp.Url(_settings, "auth/deregister"),
                                   new FormUrlEncodedContent(new Dictionary<string, string>
                                   {
                                       ["refresh_token"] = refreshToken.Value,
                                       ["client_id"] = _clientIdProvider.GetClientId()
                                   })).ConfigureAwait(false))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                _logger.WriteLog($"Deregister answered {(int)response.StatusCode}.");
                            }
                        }
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                    {
                        _logger.WriteLog("Deregister failed; removing the local tokens anyway.", e);
                    }
                }

                _logger.WritePmetMetric("SignOut", 1);
                // The local tokens go last: the caller acts on the sign-out (a restart) as soon as they are gone.
                _tokenProvider.RemoveStoredTokens();
            }
            finally
            {
                _renewLock.Release();
            }
        }

        private async Task<AmazonAccessToken> SignInAsync()
        {
            AuthPortalResult result;
            if (_showingAuthPortal.HasObservers)
            {
                // Raised off this thread: the app's handler blocks until the sign-in page gives a code.
                var args = new ShowAuthPortalEventArgs();
                _ = Task.Run(() => _showingAuthPortal.OnNext(args));
                result = await args.Result.ConfigureAwait(false);
            }
            else
            {
                result = await _authPortalWindow.ShowAuthPortal().ConfigureAwait(false);
            }

            if (result == null || string.IsNullOrEmpty(result.AuthorizationCode))
            {
                _logger.WriteLog("Sign-in ended without an authorization code.");
                return new AmazonAccessToken();
            }

            var tokens = await RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = result.AuthorizationCode,
                ["code_verifier"] = result.CodeVerifier ?? "",
                ["client_id"] = result.ClientId ?? _clientIdProvider.GetClientId()
            }).ConfigureAwait(false);
            if (tokens == null)
            {
                _logger.WriteLog("The token service refused the authorization code.");
                _logger.WritePmetMetric("AuthCodeExchangeFailure", 1);
                return new AmazonAccessToken();
            }

            _logger.WritePmetMetric("AuthCodeExchangeSuccess", 1);
            return Store(tokens);
        }

        /// <summary>
        /// The token answer, or null when the grant was refused (invalid_grant). Offline it waits until the network
        /// detector sees the network; a request that gets no answer after its retries has the network checked again
        /// and waits likewise.
        /// </summary>
        private async Task<TokenResponse> RequestTokenAsync(Dictionary<string, string> form)
        {
            while (true)
            {
                await _networkDetector.WaitUntilNetworkIsAvailable().FirstAsync();
                try
                {
                    return await PostTokenAsync(form).ConfigureAwait(false);
                }
                catch (Exception e) when (PandaHttp.IsUnanswered(e))
                {
                    _logger.WriteLog("The token service did not answer; waiting for the network.", e);
                    await _networkDetector.CheckAvailabilityAsync(force: true).ConfigureAwait(false);
                }
            }
        }

        private Task<TokenResponse> PostTokenAsync(Dictionary<string, string> form) =>
            PandaHttp.WithBackoffAsync(_settings, _logger, "token request", async () =>
            {
                using (var response = await _httpClient.PostAsync(PandaHttp.Url(_settings, "auth/token"),
                           new FormUrlEncodedContent(form)).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var token = PandaHttp.TryParse<TokenResponse>(body);
                    if (response.IsSuccessStatusCode && !string.IsNullOrEmpty(token?.AccessToken))
                    {
                        return token;
                    }

                    if ((response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                        && token?.Error == "invalid_grant")
                    {
                        return null;
                    }

                    throw new HttpRequestException($"Token service answered {(int)response.StatusCode}: {body}", null, response.StatusCode);
                }
            });

        /// <summary>Keeps the tokens; a refresh that gives no new refresh token leaves the stored one as it is.</summary>
        private AmazonAccessToken Store(TokenResponse tokens, AmazonRefreshToken current = null)
        {
            if (!string.IsNullOrEmpty(tokens.RefreshToken) && tokens.RefreshToken != current?.Value)
            {
                _tokenProvider.SetRefreshToken(new AmazonRefreshToken(tokens.RefreshToken));
            }

            var accessToken = new AmazonAccessToken(tokens.AccessToken, DateTimeOffset.Now.AddSeconds(tokens.ExpiresIn));
            _tokenProvider.SetAccessToken(accessToken);
            return accessToken;
        }

        private static bool IsUsable(AmazonAccessToken token) => token != null && token.HasValue && !token.IsExpired;
    }

    /// <summary>HTTP plumbing shared by the services: URLs under IPandaSettings.BaseUrl and retry with backoff.</summary>
    internal static class PandaHttp
    {
        public static HttpClient CreateClient() => new HttpClient(new AmazonHttpMessageHandler()) { Timeout = TimeSpan.FromSeconds(30) };

        public static string Url(IPandaSettings settings, string path) => settings.BaseUrl.TrimEnd('/') + "/" + path;

        public static T TryParse<T>(string body) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static bool IsTransient(HttpStatusCode code) => (int)code >= 500 || (int)code == 429;

        private static bool IsTransient(Exception e) =>
            IsUnanswered(e) || e is HttpRequestException h && IsTransient(h.StatusCode.Value);

        /// <summary>No HTTP answer at all: connection refused, unreachable, timed out.</summary>
        public static bool IsUnanswered(Exception e) =>
            e is HttpRequestException h ? h.StatusCode == null : e is TaskCanceledException;

        /// <summary>
        /// Runs the call, then up to PandaServiceRetries more times after a network error, a timeout, 5xx or 429
        /// (or when retryResult says so), waiting min(MaxBackOff, BackOffFactor^attempt) seconds in between.
        /// </summary>
        public static async Task<T> WithBackoffAsync<T>(IPandaSettings settings, ILogger logger, string name,
            Func<Task<T>> call, Func<T, bool> retryResult = null)
        {
            for (var attempt = 1; ; attempt++)
            {
                var last = attempt > settings.PandaServiceRetries;
                try
                {
                    var result = await call().ConfigureAwait(false);
                    if (retryResult == null || !retryResult(result) || last)
                    {
                        return result;
                    }

                    logger.WriteLog($"{name}: attempt {attempt} should be retried.");
                }
                catch (Exception e) when (!last && IsTransient(e))
                {
                    logger.WriteLog($"{name}: attempt {attempt} failed.", e);
                }

                var seconds = Math.Min(settings.PandaServiceMaxBackOffInSeconds, Math.Pow(settings.PandaServiceBackOffFactor, attempt));
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, seconds))).ConfigureAwait(false);
            }
        }
    }
}
