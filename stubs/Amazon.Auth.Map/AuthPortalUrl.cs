// Stand-in for the sign-in library (Amazon.Auth.Map): the sign-in page URL with PKCE, the client id and the page cookies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Amazon.Auth.Map.Services.Panda;
using Newtonsoft.Json;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// Sign-in page URL: BaseUrl (a subclass may replace it) + Params + return_to, client id and an S256 PKCE
    /// challenge. The page must redirect to return_to with "openid.oa2.authorization_code=CODE".
    /// </summary>
    public class AuthPortalUrl : IAuthPortalUrl
    {
        private readonly IClientIdProvider _clientIdProvider;

        public AuthPortalUrl(ILocalization localization, IDomainProvider domainProvider, IClientIdProvider clientIdProvider)
        {
            if (localization == null) throw new ArgumentNullException(nameof(localization));
            if (domainProvider == null) throw new ArgumentNullException(nameof(domainProvider));
            _clientIdProvider = clientIdProvider ?? throw new ArgumentNullException(nameof(clientIdProvider));
            BaseUrl = $"https://www.{domainProvider.GetDomain()}/ap/signin?";
            Params = new Dictionary<string, string>
            {
                ["openid.mode"] = "checkid_setup",
                ["openid.oa2.response_type"] = "code",
                ["openid.oa2.code_challenge_method"] = "S256"
            };
        }

        public string BaseUrl { get; protected set; }

        protected IDictionary<string, string> Params { get; }

        public UrlForAuthCode GetUrlForAuthCode()
        {
            var clientId = _clientIdProvider.GetClientId();
            var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
            var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            var query = new Dictionary<string, string>(Params)
            {
                ["openid.return_to"] = new Uri(BaseUrl).GetLeftPart(UriPartial.Authority) + "/ap/maplanding",
                ["openid.oa2.client_id"] = clientId,
                ["openid.oa2.code_challenge"] = challenge
            };
            var separator = BaseUrl.EndsWith("?") || BaseUrl.EndsWith("&") ? "" : BaseUrl.Contains('?') ? "&" : "?";
            var fullUrl = BaseUrl + separator
                + string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            return new UrlForAuthCode(fullUrl, clientId, verifier);
        }

        internal static string Base64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public class ClientIdProvider : IClientIdProvider
    {
        /// <summary>Fixed, so a refresh after a restart uses the id the code was issued to.</summary>
        public const string ClientId = "cloud-drive-desktop";

        public string GetClientId() => ClientId;
    }

    /// <summary>Device facts for the sign-in page, as a base64 JSON cookie on the regional domain.</summary>
    public class FraudMetadata : IFraudMetadata
    {
        private readonly IDomainProvider _domainProvider;

        public FraudMetadata(IDomainProvider domainProvider)
        {
            _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        }

        public WebsiteCookie GetCookie() => MetadataCookie.Create("frc", _domainProvider, new
        {
            platform = RuntimeInformation.OSDescription,
            timeZoneOffsetMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes
        });
    }

    /// <summary>Client facts for the sign-in page, as a base64 JSON cookie on the regional domain.</summary>
    public class MAPMetadata : IMAPMetadata
    {
        private readonly IDomainProvider _domainProvider;

        public MAPMetadata(IDomainProvider domainProvider)
        {
            _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        }

        public WebsiteCookie GetCookie() => MetadataCookie.Create("map-md", _domainProvider, new
        {
            os = RuntimeInformation.OSDescription,
            runtime = RuntimeInformation.FrameworkDescription
        });
    }

    internal static class MetadataCookie
    {
        public static WebsiteCookie Create(string name, IDomainProvider domainProvider, object data) => new WebsiteCookie
        {
            Name = name,
            Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data))),
            Domain = "." + domainProvider.GetDomain(),
            Path = "/"
        };
    }
}
