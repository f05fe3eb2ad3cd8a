// Stand-in for the sign-in library (Amazon.Auth.Map): the interfaces the app implements or consumes.
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public interface IAppInfo
    {
        bool RegisterDeviceNameWithPanda { get; }
        string DeviceName { get; }
    }

    public interface IDomainProvider
    {
        string GetDomain();
        string GetMarketplaceId();
        string GetAmazonOfficalRegion();
    }

    public interface ILocalization
    {
    }

    public interface IEnvironment
    {
    }

    public interface ILogger
    {
        void WriteLog(string log, Exception ex = null);
        void WritePmetMetric(string counterName, long counterValue);
    }

    public interface ITokenProvider
    {
        AmazonAccessToken GetAccessToken();
        AmazonRefreshToken GetRefreshToken();
        void SetAccessToken(AmazonAccessToken accessToken);
        void SetRefreshToken(AmazonRefreshToken refreshToken);
        void RemoveStoredTokens();
    }

    /// <summary>Shows the sign-in page when nobody handles <see cref="IAuthService.ShowingAuthPortal"/>; null = no result.</summary>
    public interface IAuthPortalWindow
    {
        Task<AuthPortalResult> ShowAuthPortal();
    }

    /// <summary>Called when the token endpoint rejects the stored refresh token. True: the caller retries the refresh later; false: sign in again now.</summary>
    public interface IInvalidRefreshTokenHandler
    {
        Task<bool> Handle();
    }

    public interface IClientIdProvider
    {
        string GetClientId();
    }

    public interface IFraudMetadata
    {
        WebsiteCookie GetCookie();
    }

    public interface IMAPMetadata
    {
        WebsiteCookie GetCookie();
    }

    public interface IAuthPortalUrl
    {
        /// <summary>A sign-in page URL with a fresh PKCE verifier.</summary>
        UrlForAuthCode GetUrlForAuthCode();
    }

    public interface IAuthService
    {
        IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal { get; }
        Task<AmazonAccessToken> GetAccessTokenAsync();
        Task<AmazonAccessToken> RenewAccessTokenAsync();
        Task SignOutAsync();
    }

    public interface INetworkDetector : IObservable<NetworkAvailabilityEventArgs>
    {
        bool IsAvailable { get; }
        Task<bool> CheckAvailabilityAsync(bool force = false, bool isBackground = false);
        IObservable<NetworkAvailabilityEventArgs> WaitUntilNetworkIsAvailable();
        IObservable<NetworkAvailabilityEventArgs> WaitUntilNetworkIsAvailable(TimeSpan timeout);
    }

    public interface IPandaService
    {
        Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken);
        Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken);
    }
}
