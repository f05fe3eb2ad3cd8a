// Stand-in for the sign-in library (Amazon.Auth.Map): tokens and the small result / event types.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Amazon.Auth.Map
{
    public class AmazonAccessToken
    {
        public AmazonAccessToken()
        {
        }

        public AmazonAccessToken(string value, DateTimeOffset expiration)
        {
            Value = value;
            Expiration = expiration;
        }

        public string Value { get; }
        public DateTimeOffset Expiration { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);
        public bool IsExpired => DateTimeOffset.Now >= Expiration;
    }

    public class AmazonRefreshToken
    {
        public AmazonRefreshToken()
        {
        }

        public AmazonRefreshToken(string value)
        {
            Value = value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);
    }

    /// <summary>What the sign-in page gave back: the authorization code and the PKCE verifier of the URL that was shown.</summary>
    public class AuthPortalResult
    {
        public AuthPortalResult(string clientId, string authorizationCode, string codeVerifier)
        {
            ClientId = clientId;
            AuthorizationCode = authorizationCode;
            CodeVerifier = codeVerifier;
        }

        public string ClientId { get; }
        public string AuthorizationCode { get; }
        public string CodeVerifier { get; }
    }

    public class UrlForAuthCode
    {
        public UrlForAuthCode(string fullUrl, string clientId, string codeVerifier)
        {
            FullUrl = fullUrl;
            ClientId = clientId;
            CodeVerifier = codeVerifier;
        }

        public string FullUrl { get; }
        public string ClientId { get; }
        public string CodeVerifier { get; }
    }

    /// <summary>Raised when sign-in is needed; the handler shows the sign-in page and passes its result to SetHandled.</summary>
    public class ShowAuthPortalEventArgs : EventArgs
    {
        private readonly TaskCompletionSource<AuthPortalResult> _result =
            new TaskCompletionSource<AuthPortalResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void SetHandled(AuthPortalResult result) => _result.TrySetResult(result);

        internal Task<AuthPortalResult> Result => _result.Task;
    }

    public class NetworkAvailabilityEventArgs : EventArgs
    {
        public NetworkAvailabilityEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}

namespace Amazon.Auth.Map.Tokens
{
    /// <summary>Answer of the token endpoint.</summary>
    internal class TokenResponse
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
        [JsonProperty("token_type")] public string TokenType { get; set; }
        [JsonProperty("expires_in")] public int ExpiresIn { get; set; }
        [JsonProperty("error")] public string Error { get; set; }
    }
}

namespace Amazon.Auth.Map.Utility
{
    public static class ObfuscationExtensions
    {
        /// <summary>Keeps the first 4 characters of a secret for logs, e.g. "Atza-1234" gives "Atza…(9)".</summary>
        public static string Obfuscate(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "(empty)";
            }

            return value.Length <= 4 ? $"…({value.Length})" : $"{value.Substring(0, 4)}…({value.Length})";
        }
    }
}
