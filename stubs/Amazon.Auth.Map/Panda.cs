// Stand-in for the sign-in library (Amazon.Auth.Map.Services.Panda): settings and answers of the profile/cookie service.
using System.Collections.Generic;
using System.Net;

namespace Amazon.Auth.Map.Services.Panda
{
    public interface IPandaSettings
    {
        string BaseUrl { get; }
        int PandaServiceMaxBackOffInSeconds { get; }
        double PandaServiceBackOffFactor { get; }
        int PandaServiceRetries { get; }
        int PandaNetworkTimeoutInSeconds { get; }
    }

    public class WebsiteCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
    }

    public class PandaGetUserProfileResponse
    {
        public string user_id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string mobile_number { get; set; }
        public string postal_code { get; set; }
    }

    /// <summary>Body shape: {"response":{"tokens":{"cookies":[WebsiteCookie…]}}}; status fields are set by the client.</summary>
    public class PandaWebsiteCookiesResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;
        public PandaWebsiteCookiesBody response { get; set; }

        public override string ToString() => $"{nameof(PandaWebsiteCookiesResponse)} {(int)StatusCode} {StatusCode}";
    }

    public class PandaWebsiteCookiesBody
    {
        public PandaWebsiteCookiesTokens tokens { get; set; }
    }

    public class PandaWebsiteCookiesTokens
    {
        public List<WebsiteCookie> cookies { get; set; }
    }
}
