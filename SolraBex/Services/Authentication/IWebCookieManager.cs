using Amazon.Auth.Map.Services.Panda;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Authentication
{
    /// <summary>
    /// Manages and retrieves cookies (that are used for authentication) for the auth website.
    /// </summary>
    public interface IWebCookieManager
    {
        /// <summary>
        /// Fetches cookies returned from the auth website after an successful authorization.
        /// </summary>
        /// <returns>List of [WebsiteCookie]</returns>
        Task<IEnumerable<WebsiteCookie>> GetAuthCookies();

        /// <summary>
        /// Sets cookies on the auth website that maintain the user's current sesssion.
        /// </summary>
        /// <returns><see langword="true"/> if successful, <see langword="false"/> otherwise.</returns>
        Task<bool> SetWebsiteAuthCookies(string url);
    }
}
